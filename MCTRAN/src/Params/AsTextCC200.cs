/*
 * An empty base class with a parameterless constructor; Cell derives from it.
 */
namespace Params
{
    public class AsTextCC200
    {
        public AsTextCC200()
        {            
        }
    }
}
