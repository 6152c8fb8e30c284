/*
 * Manages a DynamicDataDisplay chart plotter. Initiate sets up a static chart and InitiateOnline
 * sets up a live Keff-per-cycle chart; each clears earlier elements and starts a new color record
 * before graphs are added. The add methods put line, marker and error-bar graphs on the chart, and
 * their colors come from getPen through the shared Count and SelectedColors. Graphs are found
 * again only by their Tag, so Remove, Filter, UpdatePlot and ChangeVisiblity depend on the tag
 * each add method writes: a description, a { description, index } array, a description with
 * "-relative error", or "ErrorBar" with a count. The mouse handlers manage left-button capture and
 * block the wheel, and Capture saves the chart as an image.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.DataSources;
using Microsoft.Research.DynamicDataDisplay.PointMarkers;
using System.Windows.Media;
using Microsoft.Win32;
using System.Windows.Input;

namespace MCTRAN.Pages
{
    /// <summary>
    /// Interaction logic for UC_Ploter.xaml
    /// </summary>
    public partial class UC_Ploter : UserControl
    {
        #region Fields

        /// <summary>
        /// The point where the current left-button capture began. PreviewMouseMove compares the
        /// pointer with it to decide when to end the capture.
        /// </summary>
        Point dragStartPoint;
        /// <summary>
        /// Live series of the online chart, created by InitiateOnline. AddLineOnlineGraph appends
        /// to it, so that method needs InitiateOnline to have run first.
        /// </summary>
        ObservableDataSource<ChartPoint> PointsSource;

        /// <summary>
        /// Used as the default file name when Capture saves a screenshot.
        /// </summary>
        public string PlotName { get; set; }

        /// <summary>
        /// Next palette index for getPen. Initiate resets it to 0, and getPen and ErrorPlot advance
        /// it.
        /// </summary>
        private int Count { get; set; }

        /// <summary>
        /// Palette of 30 colors that getPen hands out in order while Count is below 30.
        /// </summary>
        Color[] ColorList = new Color[] { Colors.Red, Colors.Blue, Colors.Green, Colors.DarkMagenta, Colors.Black, Colors.DarkRed, 
                                                       Colors.Aquamarine, Colors.BlueViolet, Colors.Brown, Colors.Crimson, 
                                                       Colors.DeepPink, Colors.DarkSalmon, Colors.DarkGoldenrod, Colors.DarkGreen,
                                                       Colors.Chocolate, Colors.Coral, Colors.DarkSlateBlue, Colors.Salmon,
                                                       Colors.Goldenrod, Colors.Indigo, Colors.LawnGreen, Colors.Magenta, 
                                                       Colors.Maroon, Colors.DarkBlue, Colors.OliveDrab, Colors.OrangeRed, 
                                                       Colors.Peru, Colors.SeaGreen, Colors.Teal, Colors.Tomato
        };

        /// <summary>
        /// Every color handed out since the last Initiate or InitiateOnline, which getPen checks
        /// random colors against. It stays null until one of those methods runs, so getPen needs
        /// them first.
        /// </summary>
        private List<Color> SelectedColors { get; set; }
        #endregion

        #region Control

        public UC_Ploter()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Ends the capture when the pointer reports the exact point where the press began, and
        /// marks that move handled.
        /// </summary>
        private void plotter_PreviewMouseMove(object sender, MouseEventArgs e)
        {

            if ((plotter.IsMouseCaptured))
            {
                Point endPoint = e.GetPosition(plotter);
                if (endPoint == dragStartPoint)
                {
                    e.Handled = true;
                    plotter.ReleaseMouseCapture();
                }
            }
        }

        /// <summary>
        /// A double click (ClickCount of 2 or more) is marked handled and drops the capture.
        /// Because the capture is then free, the block below stores the new press point and
        /// captures the mouse again.
        /// </summary>
        private void plotter_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            if ((e.ClickCount > 1))
            {
                e.Handled = true;
                plotter.ReleaseMouseCapture();
            }
            if ((!plotter.IsMouseCaptured))
            {
                dragStartPoint = new Point();
                dragStartPoint = e.GetPosition(plotter);
                plotter.CaptureMouse();
            }

        }

        /// <summary>
        /// Marking the preview event handled also marks the bubbling wheel event handled, so
        /// ordinary wheel handlers along the route do not act on it.
        /// </summary>
        private void plotter_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = true;
        }
        /// <summary>
        /// Resets the chart for a new static plot. Call it before the add methods: it restarts the
        /// palette at its first color and creates the SelectedColors list that getPen writes to.
        /// </summary>
        public void Initiate(String Hcontent, string HfontFamily, double HfontSize, Thickness Hmargin, 
                             string Vcontent, string VfontFamily, double VfontSize, Thickness Vmargin,
                             string Name)
        {
            Count = 0;
            // Removes the elements added earlier, so the new titles and graphs start on an empty
            // chart.
            plotter.RemoveUserElements();
           

            Vat = new VerticalAxisTitle() { Content = Vcontent, FontFamily = new FontFamily(VfontFamily), FontSize = 14, Margin = Vmargin, FontWeight = FontWeights.Bold };
            Hat = new HorizontalAxisTitle() { Content = Hcontent, FontFamily = new FontFamily(HfontFamily), FontSize = HfontSize, Margin = Hmargin, FontWeight = FontWeights.Bold };
            plotter.HorizontalAxis = new Microsoft.Research.DynamicDataDisplay.Charts.NumericAxis();
            plotter.VerticalAxis.Placement = Microsoft.Research.DynamicDataDisplay.Charts.AxisPlacement.Left;
            plotter.Children.Add(Hat);
            plotter.Children.Add(Vat);
           
            plotter.Measure(new Size());
            plotter.Arrange(new Rect());
            
            // Clears every viewport restriction so that none applies to later FitToView calls.
            plotter.Viewport.Restrictions.Clear();

            PlotName = Name;
            SelectedColors = new List<Color>();
        }

        #endregion

        #region Ploter

        #region  Frist Ploter
        /// <summary>
        /// Adds one series as a line with circle markers. With draw false it only removes the
        /// graphs tagged with description. The default Tag of -1 marks a series that UpdatePlot
        /// leaves alone.
        /// </summary>
        public void AddLineGraphWithDev(List<double> X, List<double> Y, List<double> Error, Pen pen, string description, Visibility visiblity, bool draw,int Tag =-1)
        {
            try
            {
                if (!draw)
                {
                    Remove(description);
                    return;
                }

                List<ChartPoint> Points = getPoint(X, Y);
                // getPen still uses up one palette entry, but the brush is then replaced by the
                // caller's, and the marker fill below follows it.
                var Pen = getPen(pen.Thickness);
                Pen.Brush = pen.Brush;
                // Two sources over the same point list are built, one mapped to X and one to Y
                // with a tooltip, and then joined into one composite source.
                EnumerableDataSource<ChartPoint> eY = new EnumerableDataSource<ChartPoint>(Points);
                EnumerableDataSource<ChartPoint> eX = new EnumerableDataSource<ChartPoint>(Points);
                eY.SetYMapping(y => y.YData);
                eY.AddMapping(ShapeElementPointMarker.ToolTipTextProperty, y => string.Format("Value is {0}", y.YData));
                eX.SetXMapping(x => x.XData);
                var Datasource = new CompositeDataSource(eX, eY);

                var LineAndMarker = plotter.AddLineGraph(Datasource, Pen,
                                                    new CirclePointMarker { Size = 5.0, Fill = Pen.Brush },
                                                  new PenDescription(description));

                // A blank or whitespace-only description hides the legend entry.
                if (description.Trim().Length == 0)
                    LineAndMarker.LineGraph.Description.LegendItem.Visibility = Visibility.Collapsed;
                // The line Tag pairs the description with the caller's Tag. Remove matches the
                // description held in this array.
                LineAndMarker.LineGraph.Tag = new object[] { description, Tag }; 
                // The marker graph keeps the plain description, which Remove matches by string
                // equality.
                LineAndMarker.MarkerGraph.Tag = description;
                plotter.FitToView();
            }
            catch (Exception ex)
            {
                // Any failure, such as a Y shorter than X in getPoint, is shown in a message box
                // instead of being thrown.
                MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// Redraws indexed series after their lists have grown. Keff[0] supplies the x values, and
        /// Keff[i] is the series stored with index i.
        /// </summary>
        public void UpdatePlot(List<double>[] Keff)
        {
            // Each shown line whose Tag holds its Keff index is drawn again from the grown lists.
            // A series that starts after the inactive cycles is shorter than Keff[0], so its
            // cycles are the last ones of Keff[0].
            foreach (LineGraph lg in plotter.Children.OfType<LineGraph>().Where(m => m.Visibility == Visibility.Visible && m.Tag is object[]).ToList())
            {
                // The loop runs over a ToList copy because Remove and AddLineGraphWithDev change
                // plotter.Children inside it.
                string description = (string)((object[])lg.Tag)[0];
                int i = (int)((object[])lg.Tag)[1];
                // Lines added with the default Tag of -1 are left as drawn.
                if (i < 0)
                    continue;
                // This already drops both this line, whose array Tag holds description, and its
                // marker graph.
                Remove(description);
                plotter.Children.Remove(lg);
                // Example: if Keff[0] has 100 values and Keff[i] has 80, Skip drops 20, so x runs
                // over the last 80 values of Keff[0]. Reusing the old LinePen keeps the line's
                // color, and passing i again lets the next update find the line.
                AddLineGraphWithDev(Keff[0].Skip(Keff[0].Count - Keff[i].Count).ToList(), Keff[i], null, lg.LinePen, description, Visibility.Visible, true, i);
            }
        }
        #endregion

        #region 2nd Ploter
        /// <summary>
        /// Adds a series colored from the palette (only pen.Thickness is read from pen) and tagged
        /// with the plain description. When Error is given, it also adds a hidden relative-error
        /// curve.
        /// </summary>
        public void AddLineGraph(List<double> X, List<double> Y, List<double> Error, Pen pen, string description, Visibility visiblity)
        {
            try
            {

                List<ChartPoint> Points = getPoint(X, Y);
                var Pen = getPen(pen.Thickness);
                EnumerableDataSource<ChartPoint> eY = new EnumerableDataSource<ChartPoint>(Points);
                EnumerableDataSource<ChartPoint> eX = new EnumerableDataSource<ChartPoint>(Points);
                eY.SetYMapping(y => y.YData);
                eY.AddMapping(ShapeElementPointMarker.ToolTipTextProperty, y => string.Format("Value is {0}", y.YData));
                eX.SetXMapping(x => x.XData);
                var Datasource = new CompositeDataSource(eX, eY);

                var LineAndMarker = plotter.AddLineGraph(Datasource, Pen,
                                                    new CirclePointMarker { Size = 5.0, Fill = Pen.Brush },
                                                  new PenDescription(description));
                LineAndMarker.LineGraph.Tag = description;
                LineAndMarker.MarkerGraph.Tag = description;

                LineAndMarker.LineGraph.ToolTip = description;
                LineAndMarker.MarkerGraph.ToolTip = description;
                plotter.FitToView();

                // Without an Error list there is no error curve. An infinite value anywhere in
                // Error also stops here, after the main series has been drawn.
                if (Error == null)
                    return;
                foreach (double item in Error)
                {
                    double item1 = item;
                    if (double.IsInfinity(item1))
                        return;
                }
                // The error curve plots the Error values themselves against X, as a separate
                // series with the next palette color.
                Points = getPoint(X, Error);

                Pen = getPen(pen.Thickness);
                eY = new EnumerableDataSource<ChartPoint>(Points);
                eX = new EnumerableDataSource<ChartPoint>(Points);
                eY.SetYMapping(y => y.YData);
                eY.AddMapping(ShapeElementPointMarker.ToolTipTextProperty, y => string.Format("Value is {0}", y.YData));
                eX.SetXMapping(x => x.XData);
                Datasource = new CompositeDataSource(eX, eY);


                LineAndMarker = plotter.AddLineGraph(Datasource, Pen,
                                                    new CirclePointMarker { Size = 5.0, Fill = Pen.Brush },
                                                  new PenDescription(description + "-relative error"));
                // The curve and its legend entry stay hidden until Filter with ErrorVisible, or
                // ChangeVisiblity, shows them. The "-relative error" suffix lets those methods
                // find the curve from its description.
                LineAndMarker.LineGraph.Description.LegendItem.Visibility = Visibility.Collapsed;
                LineAndMarker.LineGraph.Visibility = Visibility.Collapsed;
                LineAndMarker.LineGraph.Tag = description + "-relative error";
                LineAndMarker.MarkerGraph.Tag = description + "-relative error";
                LineAndMarker.MarkerGraph.Visibility = Visibility.Collapsed;
                plotter.FitToView();
            }
            catch
            {
            }
        }
        /// <summary>
        /// While Count is below 30, returns the palette color at Count and advances Count; for
        /// example, after three pens the fourth is DarkMagenta. After that it draws random RGB
        /// colors, each channel from 0 to 254, until one is not close to any color already given
        /// out. Every color is recorded in SelectedColors.
        /// </summary>
        Pen getPen(double thickness)
        {
            Pen pen;
            if (Count < 30)
            {
                SelectedColors.Add(ColorList[Count]);
                pen = new Pen(new SolidColorBrush(ColorList[Count++]), thickness);

            }
            else
            {
                Random rnd = new Random();
                Color c = Color.FromRgb((byte)rnd.Next(0, 255), (byte)rnd.Next(0, 255), (byte)rnd.Next(0, 255));
                while (SelectedColors.Any(color => Color.AreClose(color, c)))
                    c = Color.FromRgb((byte)rnd.Next(0, 255), (byte)rnd.Next(0, 255), (byte)rnd.Next(0, 255));
                SelectedColors.Add(c);
                pen = new Pen(new SolidColorBrush(c), thickness);
            }
            return pen;
        }
        #endregion

        #region Online Ploter
        /// <summary>
        /// Resets the chart for the live view: an integer cycle axis, a fresh color record, and a
        /// single blue line bound to PointsSource, which AddLineOnlineGraph feeds.
        /// </summary>
        public void InitiateOnline()
        {
            plotter.RemoveUserElements();
            Vat = new VerticalAxisTitle() { Content = "Keff", FontFamily = new FontFamily("Tahoma"), FontSize = 14, Margin = new Thickness(2), FontWeight = FontWeights.Bold };
            Hat = new HorizontalAxisTitle() { Content = "Cycle Number", FontFamily = new FontFamily("Tahoma"), FontSize = 13, Margin = new Thickness(2), FontWeight = FontWeights.Bold };
            plotter.HorizontalAxis = new Microsoft.Research.DynamicDataDisplay.Charts.Axes.HorizontalIntegerAxis();
            plotter.VerticalAxis.Placement = Microsoft.Research.DynamicDataDisplay.Charts.AxisPlacement.Left;
            plotter.Children.Add(Hat);
            plotter.Children.Add(Vat);
            plotter.Measure(new Size());
            plotter.Arrange(new Rect());
            SelectedColors = new List<Color>();
            // A new source is created on each call, so points from an earlier run are not carried
            // over.
            this.PointsSource = new ObservableDataSource<ChartPoint>();
            this.PointsSource.SetXMapping((ci => ci.XData));
            this.PointsSource.SetYMapping((p => p.YData));

            LineAndMarker<MarkerPointsGraph> m = plotter.AddLineGraph(this.PointsSource, new Pen(Brushes.Blue, 0.3), new CirclePointMarker() { Size = 5.0, Fill = Brushes.Blue }, null);
            // The live line has no description, so its legend entry is hidden.
            m.LineGraph.Description.LegendItem.Visibility = Visibility.Collapsed;
            plotter.Viewport.FitToView();
        }

        /// <summary>
        /// Appends the last X, Y point to the live line and draws a vertical error bar from Y -
        /// Error to Y + Error at the last index of Error. That index is also used for X and Y, so
        /// the three lists are expected to grow together. Empty lists make ElementAt throw, and the
        /// message is shown.
        /// </summary>
        public void AddLineOnlineGraph(List<double> X, List<double> Y, List<double> Error, Pen pen, string description, Visibility visiblity)
        {
            try
            {
              
                ChartPoint point = new ChartPoint(X.ElementAt(X.Count - 1), Y.ElementAt(Y.Count - 1));
                // The point is added through the control's Dispatcher rather than directly to the
                // source.
                this.PointsSource.AppendAsync(Dispatcher, point);

                int l = Error.Count - 1;
                List<ChartPoint> Val = new List<ChartPoint>();
                ObservableDataSource<ChartPoint> errorbardataSourcePoint = new ObservableDataSource<ChartPoint>(Val);
                // With dx at 0, both ends share one x value, so the bar is vertical.
                double dx = 0;

                Val.Add(new ChartPoint(X.ElementAt(l) - dx, Y.ElementAt(l) - Error.ElementAt(l)));
                Val.Add(new ChartPoint(X.ElementAt(l) + dx, Y.ElementAt(l) + Error.ElementAt(l)));

                errorbardataSourcePoint.SetXMapping(x => x.XData);
                errorbardataSourcePoint.SetYMapping(y => y.YData);

                LineGraph DoseErrorGraph = plotter.AddLineGraph(errorbardataSourcePoint, Colors.Red, 2);
                errorbardataSourcePoint.AppendAsync(Dispatcher, Val.ElementAt(0));
                errorbardataSourcePoint.AppendAsync(Dispatcher, Val.ElementAt(1));
                // The tag carries X.Count; for example, the 12th point gives "ErrorBar12". Filter
                // treats tags that start with "ErrorBar" as error graphs.
                DoseErrorGraph.Tag = "ErrorBar" + X.Count;
                DoseErrorGraph.Description = new PenDescription("ErrorBar" + X.Count);
                DoseErrorGraph.Description.LegendItem.Visibility = Visibility.Collapsed;
                plotter.FitToView();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion

        /// <summary>
        /// Draws one vertical error bar per point as a separate LineGraph of width 1 in brush. With
        /// draw false it removes the graphs tagged with description instead. Each bar uses the
        /// description as its Tag, so Remove and Filter handle the bars together with their series.
        /// </summary>
        public void ErrorPlot(List<double> X, List<double> Y, List<double> Error, Brush brush, float thickness, double Cap, double Percent, string description, bool draw)
        {
            if (!draw)
            {
                Remove(description);
                return;
            }
            // Error.Max() throws on an empty Error, and nothing here catches it.
            Cap = Error.Count * Math.Min(Error.Max(), 0.005);
            List<Point> Val = new List<Point>();
            EnumerableDataSource<Point> errorbardataSourcePoint = new EnumerableDataSource<Point>(Val);
            for (int j = 0; j < X.Count; j++)
            {
                // Each bar gets its own two-point list and its own source.
                Val = new List<Point>();
                errorbardataSourcePoint = new EnumerableDataSource<Point>(Val);
                Val.Add(new Point(X.ElementAt(j), Y.ElementAt(j) - Error.ElementAt(j)));
                Val.Add(new Point(X.ElementAt(j), Y.ElementAt(j) + Error.ElementAt(j)));
                errorbardataSourcePoint.SetXMapping(x => x.X);
                errorbardataSourcePoint.SetYMapping(y => y.Y);
                LineGraph DoseErrorGraph = new LineGraph(errorbardataSourcePoint);
                DoseErrorGraph.Tag = description;
                Pen pen = new Pen(brush, 1);
                DoseErrorGraph.LinePen = pen;
                DoseErrorGraph.Description = new PenDescription("ErrorBar");

                DoseErrorGraph.Description.LegendItem.Visibility = Visibility.Collapsed;
                plotter.Children.Add(DoseErrorGraph);
            }
            // Advances the palette index without taking a color, so the next getPen skips one
            // palette entry.
            Count += 1;
            plotter.FitToView();
        }

        #region Static Methods

        /// <summary>
        /// Pairs X[i] with Y[i] for each index of X. A Y shorter than X throws; values beyond
        /// X.Count in a longer Y are left out.
        /// </summary>
        private List<ChartPoint> getPoint(List<double> X, List<double> Y)
        {
            List<ChartPoint> Points = new List<ChartPoint>();
            for (int i = 0; i < X.Count; i++)
            {
                Points.Add(new ChartPoint(X.ElementAt(i), Y.ElementAt(i)));
            }
            return Points;
        }
        /// <summary>
        /// By Tag
        /// </summary>
        public void Filter(List<string> Tags, bool ErrorVisible = false)
        {
            // A line from AddLineGraphWithDev carries { description, Tag }; the rest carry the
            // description. Error curves and bars follow their series when ErrorVisible is set.
            Func<object, bool> shown = t =>
            {
                // An array Tag is matched by its first element, and a null Tag becomes an empty
                // string.
                string tag = t is object[] ? ((object[])t)[0] + "" : t + "";
                bool error = tag.Contains("error") || tag.StartsWith("ErrorBar");
                // The Length check stops an empty entry in Tags from matching every error tag,
                // since every string starts with the empty string. Example: with Tags {"A"} and
                // ErrorVisible set, "A-relative error" is shown.
                return Tags.Contains(tag) || (ErrorVisible && error && Tags.Any(m => m.Length > 0 && tag.StartsWith(m)));
            };
            foreach (LineGraph lg in plotter.Children.OfType<LineGraph>())
            {
                lg.Visibility = shown(lg.Tag) ? Visibility.Visible : Visibility.Collapsed;
                // Error bars keep their legend item collapsed.
                if (lg.Tag is object[])
                    lg.Description.LegendItem.Visibility = lg.Visibility;
            }
            // Marker graphs are shown or hidden by the same rule, using their own Tags.
            foreach (MarkerPointsGraph mg in plotter.Children.OfType<MarkerPointsGraph>())
                mg.Visibility = shown(mg.Tag) ? Visibility.Visible : Visibility.Collapsed;
            plotter.FitToView();
        }

        public void Remove(string tag)
        {
            // Tags are compared by string value. A graph is removed when its Tag equals tag.
            // Graphs from AddLineGraphWithDev carry an object[] Tag on the line, which matches
            // when it holds tag.
            List<LineGraph> lGraphs = plotter.Children.OfType<LineGraph>().Where(m => object.Equals(m.Tag, tag) || (m.Tag is object[] && ((object[])m.Tag).Contains(tag))).ToList();
            // The matches were copied by ToList, so removing from plotter.Children here does not
            // disturb the query.
            foreach (LineGraph l in lGraphs)
                plotter.Children.Remove(l);
            // Marker Tags are matched by equality only. AddLineGraphWithDev and AddLineGraph both
            // give markers a plain string Tag.
            List<MarkerPointsGraph> mGraphs = plotter.Children.OfType<MarkerPointsGraph>().Where(m => object.Equals(m.Tag, tag)).ToList();

            foreach (MarkerPointsGraph m in mGraphs)
                plotter.Children.Remove(m);
        }


        /// <summary>
        /// Asks for a file name, starting from PlotName in the application folder, and saves the
        /// plotter's image there. Cancelling saves nothing, and any error is swallowed.
        /// </summary>
        public void Capture()
        {
            try
            {
                SaveFileDialog dialog = new SaveFileDialog();
                dialog.FileName = PlotName;
                dialog.InitialDirectory = AppDomain.CurrentDomain.BaseDirectory;
                dialog.Filter = "Png Files|*.png|GIF Files|*.gif|JPEG Files|*.jpg|BMP Files|*.bmp";
                dialog.Title = "Save Image";
                if (dialog.ShowDialog() == true)
                    plotter.SaveScreenshot(dialog.FileName);
            }
            catch { }

        }
        /// <summary>
        /// Filter All
        /// </summary>
        internal void FilterAll()
        {
            // Hides every line and marker graph and every line legend entry. Filter can show
            // chosen graphs again afterwards.
            List<LineGraph> lGraphs = plotter.Children.OfType<LineGraph>().ToList();
            foreach (LineGraph lg in lGraphs)
            {
                lg.Visibility = Visibility.Collapsed;
                lg.Description.LegendItem.Visibility = Visibility.Collapsed;
            }
            List<MarkerPointsGraph> mGraphs = plotter.Children.OfType<MarkerPointsGraph>().ToList();
            foreach (MarkerPointsGraph mg in mGraphs)
            {
                mg.Visibility = Visibility.Collapsed;
            }
        }

        internal void Clear()
        {
            // Removes only the user-added elements. Count and SelectedColors keep their values
            // until Initiate or InitiateOnline runs.
            plotter.RemoveUserElements();
        }

        /// <summary>
        /// Shows or hides the error curve of each visible series. For each line with a Tag, it
        /// takes the first line whose tag text contains that tag and "error", unless that line is
        /// itself; for example, a visible "A" picks "A-relative error". The picked curves and their
        /// legend entries are then collapsed, and shown again when visible is true.
        /// </summary>
        internal void ChangeVisiblity(bool visible)
        {
            //Get All LineGraph filtered to Visible
            List<LineGraph> lineGraphsVisible = new List<LineGraph>();
            foreach (LineGraph item in plotter.Children.OfType<LineGraph>())
            {
                // string.Concat turns an array Tag into its type name, which no error tag
                // contains, so lines from AddLineGraphWithDev pick nothing. The match is
                // case-sensitive, so "ErrorBar" tags do not count as "error".
                string tag = string.Concat(item.Tag);
                if (item.Tag != null)
                {
                    List<LineGraph> val = plotter.Children.OfType<LineGraph>().Where(m => string.Concat(m.Tag).Contains(tag) && string.Concat(m.Tag).Contains("error")).ToList();
                    if (val.Count > 0)
                        if (item.Visibility == Visibility.Visible)
                            if (val.ElementAt(0) != item)
                                lineGraphsVisible.Add(val.ElementAt(0));

                }
            }

            //Get All Marker Filtered to visible
            List<MarkerPointsGraph> markerPointsGraphsVisible = new List<MarkerPointsGraph>();
            // Marker graphs go through the same search among themselves, without legend entries.
            foreach (MarkerPointsGraph item in plotter.Children.OfType<MarkerPointsGraph>())
            {
                string tag = string.Concat(item.Tag);
                if (item.Tag != null)
                {
                    List<MarkerPointsGraph> val = plotter.Children.OfType<MarkerPointsGraph>().Where(m => string.Concat(m.Tag).Contains(tag) && string.Concat(m.Tag).Contains("error")).ToList();
                    if (val.Count > 0)
                        if (item.Visibility == Visibility.Visible)
                            if (val.ElementAt(0) != item)
                                markerPointsGraphsVisible.Add(val.ElementAt(0));

                }
            }

            // Each picked curve is collapsed first and shown only when visible is true, so it ends
            // in the requested state either way.
            foreach (LineGraph item in lineGraphsVisible)
            {
                item.Visibility = Visibility.Collapsed;
                item.Description.LegendItem.Visibility = Visibility.Collapsed;
                if (visible)
                {
                    item.Visibility = Visibility.Visible;
                    item.Description.LegendItem.Visibility = Visibility.Visible;
                }
            }
            foreach (MarkerPointsGraph item in markerPointsGraphsVisible)
            {
                item.Visibility = Visibility.Collapsed;
                if (visible)
                    item.Visibility = Visibility.Visible;
            }
            plotter.FitToView();
        }
        #endregion
    }

    #endregion
}
