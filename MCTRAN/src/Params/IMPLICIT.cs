/*
 * Holds two doubles that round-trip through a space-separated text form: ToString writes them,
 * Text adds an "IMPL " prefix, and FromString reads back the form without the prefix.
 */
namespace Params
{
    public class IMPLICIT
    {

        public double WEIGT { get; set; }

        public double PARAM { get; set; }

        public static Implicit_Types IMPLICIT_TYPE { get; set; }

        public IMPLICIT()
        {
            PARAM = 0.25;
            WEIGT = 0.5;
        }

        public override string ToString()
        {
            return WEIGT + " " + PARAM;
        }

        public string Text
        {
            get
            {
                return "IMPL " + ToString();
            }
        }

        public static IMPLICIT FromString(string value)
        {
            IMPLICIT res = new IMPLICIT();
            // Tokens after the second are ignored. Fewer than two tokens throws, and so does a
            // value that is not a number.
            string[] arr = value.Split(' ');
            res.WEIGT = double.Parse(arr[0]);
            res.PARAM = double.Parse(arr[1]);
            return res;
        }

    }
}
