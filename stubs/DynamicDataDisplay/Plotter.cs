// Stand-in for DynamicDataDisplay's chart plotter: it holds its children, axes and data
// sources and draws nothing.
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Research.DynamicDataDisplay.Charts;
using Microsoft.Research.DynamicDataDisplay.Common;
using Microsoft.Research.DynamicDataDisplay.DataSources;
using Microsoft.Research.DynamicDataDisplay.PointMarkers;
using Microsoft.Research.DynamicDataDisplay.ViewportRestrictions;

[assembly: XmlnsDefinition("http://research.microsoft.com/DynamicDataDisplay/1.0", "Microsoft.Research.DynamicDataDisplay")]
[assembly: XmlnsDefinition("http://research.microsoft.com/DynamicDataDisplay/1.0", "Microsoft.Research.DynamicDataDisplay.Charts")]

namespace Microsoft.Research.DynamicDataDisplay.Common {
    public class PlotterChildrenCollection : ObservableCollection<object> { }
}

namespace Microsoft.Research.DynamicDataDisplay.ViewportRestrictions {
    public interface IViewportRestriction {
        Rect Apply(Rect oldVisible, Rect newVisible, Viewport2D viewport);
        event EventHandler Changed;
    }

    public class RestrictionCollection : Collection<IViewportRestriction> { }
}

namespace Microsoft.Research.DynamicDataDisplay.Charts {
    public enum AxisPlacement { Left, Right, Top, Bottom }

    public class GeneralAxis : ContentControl {
        public AxisPlacement Placement { get; set; }
    }

    public class NumericAxis : GeneralAxis { }
}

namespace Microsoft.Research.DynamicDataDisplay.Charts.Axes {
    public class HorizontalIntegerAxis : GeneralAxis { }
}

namespace Microsoft.Research.DynamicDataDisplay.PointMarkers {
    public abstract class PointMarker { }

    public abstract class ShapePointMarker : PointMarker {
        public Brush Fill { get; set; }
        public double Size { get; set; }
    }

    public class CirclePointMarker : ShapePointMarker { }

    public abstract class ShapeElementPointMarker : PointMarker {
        public static readonly DependencyProperty ToolTipTextProperty =
            DependencyProperty.RegisterAttached("ToolTipText", typeof(string), typeof(ShapeElementPointMarker));
    }
}

namespace Microsoft.Research.DynamicDataDisplay {
    /// <summary>The visible area of a plotter, limited by its restrictions.</summary>
    public class Viewport2D {
        private readonly Plotter2D m_plotter;

        internal Viewport2D(Plotter2D plotter) { m_plotter = plotter; }

        public RestrictionCollection Restrictions { get; } = new RestrictionCollection();
        public Rect Visible { get; private set; }

        /// <summary>Makes the visible area the bounds of every graph's points, then applies the restrictions.</summary>
        public void FitToView() {
            Rect bounds = Rect.Empty;
            foreach (object child in m_plotter.Children) {
                var graph = child as PointsGraphBase;
                if (graph != null && graph.DataSource != null)
                    foreach (Point p in graph.DataSource.GetPoints()) bounds.Union(p);
            }
            Rect visible = bounds;
            foreach (IViewportRestriction restriction in Restrictions)
                visible = restriction.Apply(Visible, visible, this);
            Visible = visible;
        }
    }

    [ContentProperty("Children")]
    public class Plotter2D : Control {
        public Plotter2D() {
            Viewport = new Viewport2D(this);
        }

        public PlotterChildrenCollection Children { get; } = new PlotterChildrenCollection();
        public Viewport2D Viewport { get; private set; }

        public void FitToView() { Viewport.FitToView(); }

        /// <summary>Removes the graphs and titles added by the user.</summary>
        public void RemoveUserElements() { Children.Clear(); }

        /// <summary>Saves the plotter as an image; the encoder follows the file's extension.</summary>
        public void SaveScreenshot(string path) {
            var bitmap = new RenderTargetBitmap(Math.Max(1, (int)ActualWidth), Math.Max(1, (int)ActualHeight), 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(this);
            BitmapEncoder encoder;
            switch (Path.GetExtension(path).ToLowerInvariant()) {
                case ".gif": encoder = new GifBitmapEncoder(); break;
                case ".jpg": case ".jpeg": encoder = new JpegBitmapEncoder(); break;
                case ".bmp": encoder = new BmpBitmapEncoder(); break;
                default: encoder = new PngBitmapEncoder(); break;
            }
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using (var stream = File.Create(path)) encoder.Save(stream);
        }
    }

    public class ChartPlotter : Plotter2D {
        public GeneralAxis HorizontalAxis { get; set; } = new NumericAxis { Placement = AxisPlacement.Bottom };
        public GeneralAxis VerticalAxis { get; set; } = new NumericAxis { Placement = AxisPlacement.Left };
    }

    public class HorizontalAxisTitle : ContentControl { }
    public class VerticalAxisTitle : ContentControl { }

    public class LegendItem : ContentControl { }

    public abstract class Description {
        public LegendItem LegendItem { get; } = new LegendItem();
    }

    public class PenDescription : Description {
        public PenDescription(string text) { Text = text; }
        public string Text { get; private set; }
    }

    public abstract class PointsGraphBase : FrameworkElement {
        public IPointDataSource DataSource { get; set; }
        public Description Description { get; set; } = new PenDescription("");
    }

    public class LineGraph : PointsGraphBase {
        public LineGraph() { }
        public LineGraph(IPointDataSource dataSource) { DataSource = dataSource; }
        public Pen LinePen { get; set; }
    }

    public class MarkerPointsGraph : PointsGraphBase {
        public PointMarker Marker { get; set; }
    }

    public class LineAndMarker<T> {
        public LineGraph LineGraph { get; set; }
        public T MarkerGraph { get; set; }
    }

    public static class Plotter2DExtensions {
        /// <summary>Adds a line and a marker graph of the same source.</summary>
        public static LineAndMarker<MarkerPointsGraph> AddLineGraph(this Plotter2D plotter, IPointDataSource dataSource, Pen linePen, PointMarker marker, Description description) {
            var line = new LineGraph(dataSource) { LinePen = linePen, Description = description ?? new PenDescription("") };
            var markers = new MarkerPointsGraph { DataSource = dataSource, Marker = marker, Description = line.Description };
            plotter.Children.Add(line);
            plotter.Children.Add(markers);
            return new LineAndMarker<MarkerPointsGraph> { LineGraph = line, MarkerGraph = markers };
        }

        public static LineGraph AddLineGraph(this Plotter2D plotter, IPointDataSource dataSource, Color color, double thickness) {
            var line = new LineGraph(dataSource) { LinePen = new Pen(new SolidColorBrush(color), thickness) };
            plotter.Children.Add(line);
            return line;
        }
    }
}
