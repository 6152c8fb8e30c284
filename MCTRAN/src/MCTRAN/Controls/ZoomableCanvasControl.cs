/*
 * A white Canvas that zooms in whole-number steps with the mouse wheel and pans through XTranslate
 * and YTranslate. Zoom scales the canvas with a LayoutTransform and divides stroke thickness and
 * font size by the zoom, so lines and text keep their on-screen size. MeasureOverride reports the
 * bounding extent of the children so a hosting ScrollViewer can size its scroll range.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;


namespace MCTRAN.Controls
{
    public class ZoomableCanvasControl : Canvas
    {
        /// <summary>
        /// Both offsets are kept so that each setter can rebuild a full TranslateTransform without
        /// losing the other axis.
        /// </summary>
        private double xT = 0.0;
        private double yT = 0.0;

        private int zoom = 1;
        public int Zoom
        {
            get { return zoom; }
            set 
            {
                zoom = value;
                // A LayoutTransform scales before layout, so parents see the enlarged size. At
                // Zoom 3, a polyline stroke of 1/3 renders as 1 unit, and a 12/3 = 4 font renders
                // as 12. Only children present at this moment are adjusted.
                this.LayoutTransform = new ScaleTransform { ScaleX = value, ScaleY = value };
                foreach (Object item in this.Children)
                {
                    FrameworkElement element = item as FrameworkElement;

                    if (element is System.Windows.Shapes.Polyline)
                        (element as System.Windows.Shapes.Polyline).StrokeThickness = 1d / Zoom;
                    if (element is MCTRAN.Pages.UC_Frame)
                        (element as MCTRAN.Pages.UC_Frame).StrokeThickness = 1d / Zoom;
                    if (element is TextBlock)
                    {
                        (element as TextBlock).FontSize = 12d / Zoom;
                        (element as TextBlock).Height = 19d / Zoom;
                    }


                }

            }
        }

        public double XTranslate
        {
            get { return xT; }
            set 
            {
                xT = value;
                this.RenderTransform = new TranslateTransform { X = value, Y = yT };
            }
        }
        public double YTranslate
        {
            get { return yT; }
            set
            {
                yT = value;
                this.RenderTransform = new TranslateTransform { X = xT, Y = value };
            }
        }

        static ZoomableCanvasControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ZoomableCanvasControl), new FrameworkPropertyMetadata(typeof(ZoomableCanvasControl)));
        }

        public ZoomableCanvasControl()
        {
            this.Background = new SolidColorBrush { Color = Colors.White };

            this.MouseWheel += new MouseWheelEventHandler(zoomableCanvas_MouseWheel);
            // Goes through the property so the initial transform and child sizes are applied.
            Zoom = 1;


        }

        void zoomableCanvas_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // The wheel never zooms below 1 and has no upper limit. Each event moves exactly one
            // step, whatever its size: Delta 120 gives +1 and Delta -240 gives -1.
            if (e.Delta < 0 && Zoom == 1)
                return;

            Zoom += e.Delta / Math.Abs(e.Delta);
        }



        /// <summary>
        /// Children are measured with the full constraint. The result is the furthest right and
        /// bottom edge of any child, and a NaN Left or Top counts as 0. Example: a child at Left 50
        /// with width 100 makes the width 150.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            double y = 0;
            double x = 0;
            foreach (Object item in this.Children)
            {
                FrameworkElement element = item as FrameworkElement;
                if (element != null)
                {
                    element.Measure(constraint);
                    y = Math.Max(y, (double.IsNaN(Canvas.GetTop(element)) ? 0 : Canvas.GetTop(element)) + element.DesiredSize.Height);
                    x = Math.Max(x, (double.IsNaN(Canvas.GetLeft(element)) ? 0 : Canvas.GetLeft(element)) + element.DesiredSize.Width);
                }

                // Reapplies the polyline thickness so polylines added after the last zoom change
                // also match the current zoom.
                if (element is System.Windows.Shapes.Polyline)
                    (element as System.Windows.Shapes.Polyline).StrokeThickness = 1d / Zoom;

            }
            return new Size(x, y);
        }
    }
}
