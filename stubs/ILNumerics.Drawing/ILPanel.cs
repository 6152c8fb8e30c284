// Stand-in for the ILNumerics renderer's Windows Forms panel: holds the scene, draws nothing.
namespace ILNumerics.Drawing {
    public class ILPanel : System.Windows.Forms.UserControl {
        public ILScene Scene { get; set; } = new ILScene();

        /// <summary>Would draw the scene; the stand-in has no renderer.</summary>
        public void Render() { }
    }
}
