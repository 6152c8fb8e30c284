// Stand-in for the ILNumerics renderer's plot objects: they hold their settings, draw nothing.
namespace ILNumerics.Drawing.Plotting {
    public class ILAxis : ILGroup {
        /// <summary>The tag of the major grid lines of an axis.</summary>
        public const string GridMajorLinesTag = "GridMajorLines";

        public ILLabel Label { get; } = new ILLabel();
    }

    public class ILAxisCollection {
        public ILAxis XAxis { get; } = new ILAxis();
        public ILAxis YAxis { get; } = new ILAxis();
        public ILAxis ZAxis { get; } = new ILAxis();
    }

    public class ILPlotCube : ILGroup {
        public ILPlotCube(string tag = null, bool twoDMode = true) {
            Tag = tag;
            TwoDMode = twoDMode;
        }

        public bool TwoDMode { get; private set; }
        public ILAxisCollection Axes { get; } = new ILAxisCollection();
    }

    public class ILSurface : ILGroup {
        public ILSurface(ILArray<float> data) {
            Data = data;
        }

        public ILArray<float> Data { get; private set; }
        public bool UseLighting { get; set; }
    }

    public class ILColorbar : ILNode { }
}
