/*
 * A WPF user control for editing a lattice: its X, Y and Z index ranges, its frame cell, and its
 * fill, which is either a pattern of universe indices with one DataTable per Z level or one
 * universe repeated across a fixed 7×7 view. LoadLattice copies the lattice into the private range
 * fields and the input controls, builds one grid column per Y value and lists the Z levels.
 * DrawFrame and DrawFrameInFinite then lay UC_Frame tiles on zoomableCanvas, tagging each tile
 * "x,y,z" so that mouse clicks and drags can write a universe index back into the table for that
 * level. Save validates through UpdateCordinate before copying the frame settings, while Cancel
 * compares the lattice with a text snapshot taken at load. The Draw flag blocks redraws while
 * LoadLattice is updating controls.
 */
namespace MCTRAN.Pages
{
    using Controls;
    using Microsoft.Win32;
    using Params;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Windows.Media.Media3D;
    using Xceed.Wpf.Toolkit;
    using XCMessageBox = Xceed.Wpf.Toolkit.MessageBox;

    public partial class UC_Lattice2 : UserControl, DialogInterface
    {
        /// <summary>
        /// Signature of OnApplyed, which Apply raises with no arguments once the dialog is hidden.
        /// </summary>
        public delegate void Applyed();

        public Params.Cell CellFill { get; set; }
        public Params.Cell CellFrame { get; set; }
        public Params.FillTypes FillType { get; set; }
        /// <summary>
        /// XStart, YStart and ZStart are the offsets that turn lattice coordinates into table row,
        /// column and level indices in DrawFrame, setUniverse and removeUniverse. LoadLattice
        /// refreshes them from the lattice, and Apply, a tab switch or an import refreshes them
        /// from the text boxes.
        /// </summary>
        private int XStart { get; set; }
        private int XEnd { get; set; }
        private int YStart { get; set; }
        private int YEnd { get; set; }
        private int ZStart { get; set; }
        private int ZEnd { get; set; }
        /// <summary>
        /// Z value that DrawFrameInFinite writes into the tags and labels of its tiles.
        /// </summary>
        private int ZLevel { get; set; }

        private List<Params.Cell> CellFrames;
        /// <summary>
        /// Text of the lattice taken by LoadLattice on a fresh open. It is empty for a new lattice,
        /// and btnCancel_Click compares against it and restores from it.
        /// </summary>
        private string startLattice;
        public Params.Lattice EditingLattice;
        /// <summary>
        /// False while LoadLattice sets controls, so that any redraw they trigger returns early in
        /// DrawFrame or DrawFrameInFinite.
        /// </summary>
        private bool Draw;

        /// <summary>
        /// Table shown in grdLattice. The getter returns null until a source is bound, and the
        /// setter clears ItemsSource first so the grid rebinds even when the same table is set
        /// again.
        /// </summary>
        DataTable SelectedTable
        {
            get
            {
                if (this.grdLattice.ItemsSource != null)
                {
                    return (this.grdLattice.ItemsSource as DataView).Table;
                }
                else
                    return null;

            }
            set
            {
                grdLattice.ItemsSource = null;
                grdLattice.ItemsSource = value.AsDataView();
            }
        }

        Params.Universe SelectedUniverse { get; set; }

        /// <summary>
        /// With start true this is a fresh open. A null value creates a new lattice with CellFill,
        /// level text "0" and an empty snapshot. Otherwise the given lattice is edited in place,
        /// its tables are marked unchanged, and its text is kept as the snapshot, with a failing
        /// ToString leaving the earlier snapshot. With start false only the controls are reloaded
        /// from the current EditingLattice, keeping the given level text, which is how Apply
        /// refreshes after the ranges change.
        /// </summary>
        public void LoadLattice(Lattice value, bool start, string index)
        {
            this.Draw = false;
            if (start)
            {
                if (value == null)
                {
                    EditingLattice = new Lattice();
                    EditingLattice.CellFill = CellFill;
                    index = "0";
                    startLattice = "";
                }
                else
                {
                    EditingLattice = value;
                    foreach (DataTable t in EditingLattice.Universes)
                        t.AcceptChanges();
                    try { startLattice = value.ToString(); }
                    catch { }
                }
            }

            // This only enables the index group. Nothing here disables it for an infinite lattice.
            if (EditingLattice.FillType == FillTypes.Pattern)
                this.gbIndex.IsEnabled = true;
            ucFrame.Source = Params.General.Cells.Where(m => m.IsFrame).ToList();
            ucFrame.Clear();
            ucFrame.Cell = EditingLattice.CellFrame;
            // The combo index is the enum value minus one, so a FrameType of value 1 selects the
            // first item.
            ucFrame.cmbLatticeType.SelectedIndex = (int)EditingLattice.FrameType - 1;
            cmbUniverse.ItemsSource = null;
            cmbUniverse.ItemsSource = Params.General.Universes;


            XStart = EditingLattice.X_Start;
            XEnd = EditingLattice.X_End;
            YStart = EditingLattice.Y_Start;
            YEnd = EditingLattice.Y_End;
            ZStart = EditingLattice.Z_Start;
            ZEnd = EditingLattice.Z_End;
            // Columns must exist before the table is bound, because each column binds to the table
            // column named by its Y value. For Y from -2 to 2 that gives columns bound to "-2"
            // through "2".
            MakeGrid(YStart, YEnd);
            // Table 0 belongs to the lowest level, ZStart, matching the index k = z - ZStart used
            // in setUniverse.
            if (EditingLattice.Universes.Any())
                this.SelectedTable = EditingLattice.Universes.ElementAt(0);
            this.txtStartX.Text = EditingLattice.X_Start.ToString();
            this.txtEndX.Text = EditingLattice.X_End.ToString();
            this.txtStartY.Text = EditingLattice.Y_Start.ToString();
            this.txtEndY.Text = EditingLattice.Y_End.ToString();
            this.txtStartZ.Text = EditingLattice.Z_Start.ToString();
            this.txtEndZ.Text = EditingLattice.Z_End.ToString();
            cmbZlevel.Items.Clear();
            // One item is added per Z value, so Z from -1 to 1 gives items -1, 0 and 1. An item's
            // position equals the index of its table, which cmbZlevel_SelectionChanged_1 relies
            // on.
            for (long i = ZStart; i <= ZEnd; i++)
            {
                cmbZlevel.Items.Add(i);
            }
            // Setting the text selects the level whose value matches. For a new lattice this is
            // "0".
            cmbZlevel.Text = index;

            rdbPattern.IsChecked = (EditingLattice.FillType == FillTypes.Pattern);
            rdbInfinite.IsChecked = (EditingLattice.FillType == FillTypes.Infinite);
            cmbUniverse1.ItemsSource = null;
            cmbUniverse1.ItemsSource = Params.General.Universes;
            cmbUniverse1.Text = EditingLattice.UniverseInfinit;
            this.tabControl.SelectedIndex = 0;
            // The old tiles are dropped so the canvas is rebuilt on the next draw. Draw becomes
            // true only after every control above is set.
            zoomableCanvas.Children.Clear();
            this.Draw = true;
        }

        private void MakeGrid(int YStart, int YEnd)
        {
            // Columns are rebuilt on every call, one per Y value from YStart to YEnd inclusive.
            grdLattice.Columns.Clear();
            for (int i = YStart; i <= YEnd; i++)
            {
                var ctl = new DataGridTextColumn();
                ctl.Binding = new Binding(i.ToString());
                ctl.Header = i.ToString(); ;
                ctl.MinWidth = 20;
                ctl.Width = 25;
                grdLattice.Columns.Add(ctl);

            }
        }

        public UC_Lattice2()
        {
            InitializeComponent();
            // Every construction replaces the shared lattice and universe lists with new empty
            // lists.
            Params.General.Lattices = new List<Params.Lattice>();
            Params.General.Universes = new List<Params.Universe>();
            cmbUniverse.ItemsSource = Params.General.Universes;
        }

        /// <summary>
        /// If a frame cell is chosen and the lattice text differs from the snapshot, the user is
        /// asked. Yes saves, and the save closes the dialog only when valid. Cancel keeps the
        /// dialog open. No falls through and discards the edits. Any exception is swallowed, which
        /// leaves the dialog open.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (ucFrame.Cell != null)
                    if (EditingLattice.ToString().Trim() != startLattice.Trim())
                    {
                        MessageBoxResult rslt = XCMessageBox.Show(Params.General.GetMessage("lattice_edit_cancel"), Params.General.Project, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                        if (rslt == MessageBoxResult.Yes)
                        {
                            this.btnSave_Click(null, null);
                            return;
                        }
                        else if (rslt == MessageBoxResult.Cancel)
                            return;

                    }
                // A null or empty snapshot (a new lattice) drops the edited lattice. Otherwise the
                // lattice is rebuilt from the snapshot text, and its tables are reset to unchanged.
                if (string.IsNullOrEmpty(startLattice))
                    EditingLattice = null;
                else
                {
                    EditingLattice.Reload(startLattice);
                    foreach (DataTable t in EditingLattice.Universes)
                        t.AcceptChanges();
                }

               
                // This only hides the dialog. The restored or null EditingLattice is what callers
                // see.
                Cancel();
            }
            catch { }
        }
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // The flag is cleared first, so every early return below leaves the lattice marked
            // invalid.
            EditingLattice.IsValid = false;
            if (ucFrame.Cell == null)
                return;
            if (!ucFrame.Frame.IsValid)
            {
                System.Windows.MessageBox.Show(General.GetMessage("invalidframe"), General.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            string errorcode = "";
            // The new ranges come from the text boxes, and the fill type comes from this control's
            // FillType, which rdbFillBy_Checked_1 sets.
            bool isValid = EditingLattice.UpdateCordinate(FillType, (int)txtStartX.Value, (int)txtEndX.Value, (int)txtStartY.Value, (int)txtEndY.Value, (int)txtStartZ.Value, (int)txtEndZ.Value, ref errorcode);
            if (isValid)
            {
                EditingLattice.SaveUniverseChange();
                try
                {
                    // Only an infinite lattice keeps a universe name. A pattern lattice stores an
                    // empty string.
                    EditingLattice.UniverseInfinit = FillType == FillTypes.Infinite ? cmbUniverse1.Text : "";
                }
                catch
                { }
                EditingLattice.CellFrame = ucFrame.Cell;
                EditingLattice.FrameType = ucFrame.FrameType;
                EditingLattice.IsValid = true;
                // Marks the project as having unsaved changes.
                General.IsSaved = false;
                Cancel();
            }
            else
                System.Windows.MessageBox.Show(General.GetMessage(EditingLattice.ErrorCode), General.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Error);
            return;
        }
        public void SaveFrameInfo()
        {
            ucFrame.SaveCellInfo();
        }

        /// <summary>
        /// Toggles the button between tag "0" and tag "1", with a blue border and reduced opacity
        /// when it is "1". Any tag other than "0", including a null tag that Convert.ToString turns
        /// into "", switches it back to "0".
        /// </summary>
        private void btnSelectUniverse_Click_1(object sender, RoutedEventArgs e)
        {
            string Selected = Convert.ToString(this.btnSelectUniverse.Tag);
            if (Selected == "0")
            {
                this.btnSelectUniverse.Tag = "1";
                this.btnSelectUniverse.Opacity = 0.8;
                this.btnSelectUniverse.BorderBrush = new SolidColorBrush(Colors.Blue);
                this.btnSelectUniverse.BorderThickness = new Thickness(10);
            }
            else
            {
                this.btnSelectUniverse.Tag = "0";
                this.btnSelectUniverse.Opacity = 1;
                this.btnSelectUniverse.BorderBrush = null;
                this.btnSelectUniverse.BorderThickness = new Thickness(0);
            }
        }

        /// <summary>
        /// Needs Open to have run first, because Dialog is set only there. It always returns true.
        /// </summary>
        public bool Apply()
        {
            Dialog.Visibility = Visibility.Collapsed;
            Visibility = Visibility.Collapsed;
            if (OnApplyed != null)
                OnApplyed();
            return true;
        }

        Border Dialog;
        Border Mask;

        /// <summary>
        /// Stores the dialog and mask for Apply and Cancel and shows them. Neither Apply nor Cancel
        /// hides the mask.
        /// </summary>
        public void Open(Border dialog, Border mask)
        {
            Visibility = Visibility.Visible;
            dialog.Visibility = Visibility.Visible;
            Dialog = dialog;
            Mask = mask;
            if (mask != null)
                mask.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Hides the dialog and this control. It needs Open to have run first.
        /// </summary>
        public void Cancel()
        {
            Dialog.Visibility = Visibility.Collapsed;
            Visibility = Visibility.Collapsed;
        }

        public event UC_Lattice2.Applyed OnApplyed;

        /// <summary>
        /// The apply step needs a chosen, valid frame. In pattern mode it caches the ranges,
        /// validates them, reloads the controls for the current level and redraws. Infinite mode
        /// redraws the fixed 7×7 view. Any exception, including one from an empty numeric box,
        /// shows the invalid-frame message.
        /// </summary>
        private void btnApply_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
            
                if (ucFrame.Cell == null || !ucFrame.Frame.IsValid)
                {
                    System.Windows.MessageBox.Show(General.GetMessage("invalidframe"), General.Project, MessageBoxButton.OK);
                    return;
                }
                if (rdbPattern.IsChecked.Value)
                {
                    this.Draw = false;
                    this.XStart = (int)txtStartX.Value;
                    this.XEnd = (int)txtEndX.Value;
                    this.YStart = (int)txtStartY.Value;
                    this.YEnd = (int)txtEndY.Value;
                    this.ZStart = (int)txtStartZ.Value;
                    this.ZEnd = (int)txtEndZ.Value;
                    string errorcode = "";
                    bool isValid = EditingLattice.UpdateCordinate(FillType, (int)txtStartX.Value, (int)txtEndX.Value, (int)txtStartY.Value, (int)txtEndY.Value, (int)txtStartZ.Value, (int)txtEndZ.Value, ref errorcode);
                    if (!isValid)
                    {
                        System.Windows.MessageBox.Show(General.GetMessage(errorcode), General.Project, MessageBoxButton.OK);
                        return;
                    }
                    EditingLattice.CellFrame = ucFrame.Cell;
                    // LoadLattice clears the canvas and switches to the first tab. The DrawFrame
                    // call after it switches to the drawing tab again.
                    this.LoadLattice(EditingLattice, false, this.cmbZlevel.Text);
                    this.Draw = true;
                    DrawFrame(ucFrame.Frame, XStart, XEnd, YStart, YEnd, ZStart, ZEnd);
                }
                else
                {
                    DrawFrameInFinite(ucFrame.Frame);
                }
            }
            catch
            {
                System.Windows.MessageBox.Show(General.GetMessage("invalidframe"), General.Project, MessageBoxButton.OK);
            }
        }
        /// <summary>
        /// Draws a fixed 7×7 block for X and Y from -3 to 3, which is 49 tiles, all labelled with
        /// the universe text in cmbUniverse1. The outer loop runs once. Exceptions are swallowed,
        /// leaving any tiles already added.
        /// </summary>
        private void DrawFrameInFinite(Params.Frame frame)
        {
            try
            {
                if (!Draw)
                    return;
                tabControl.SelectedIndex = 1;

                zoomableCanvas.Zoom = 1;

                double startLeft, startTop;
                int x1 = -3, x2 = 3, y1 = -3, y2 = 3;
                List<Point3D> Points = frame.Points();
                // The start offsets keep negative lattice vectors from pushing tiles off the left
                // or top edge.
                getStartLeftTop(x1, x2, y1, y2, frame, out startLeft, out startTop);

                double cw = zoomableCanvas.ActualWidth;
                double w = frame.Width;
                double ah = zoomableCanvas.ActualHeight;
                double h = frame.Height;
                // Both spans here are 6, so gw and ss1 are 0. A canvas of 700 by 700 with a 20 by
                // 20 frame then gives ww = hh = 7 × 20 = 140, and the scale zz = min(700/140,
                // 700/140) = 5.
                double gw = ((x2 - x1) > (y2 - y1)) ? Math.Abs(frame.YX) * ((x2 - x1) - (y2 - y1)) : Math.Abs(frame.XX) * ((y2 - y1) - (x2 - x1));
                double ww = Math.Min(x2 - x1 + 1, y2 - y1 + 1) * w + gw;
                double ss1 = ((x2 - x1) > (y2 - y1)) ? Math.Abs(frame.YY) * ((x2 - x1) - (y2 - y1)) : Math.Abs(frame.XY) * ((y2 - y1) - (x2 - x1));
                double hh = Math.Min(x2 - x1 + 1, y2 - y1 + 1) * h + ss1;
                double zz = Math.Min(cw / ww, ah / hh);
                List<System.Windows.Point> P = new List<System.Windows.Point>();
                for (int i = 0; i < Points.Count; i++)
                    P.Add(new Point() { X = Points.ElementAt(i).X * zz, Y = -1 * Points.ElementAt(i).Y * zz });

                UC_Frame fr;
                double cX1 = startLeft, cY1 = startTop, cX2 = startLeft, cY2 = startTop;
                zoomableCanvas.Children.Clear();
                for (int i = 0; i <= 0; i++)
                {
                    for (int j = x1; j <= x2; j++)
                    {
                        // Each step in X moves by (XX, -XY) and each step in Y by (YX, -YY),
                        // starting from the offsets. The sum is scaled by zz when the tile is
                        // placed.
                        cX1 = startLeft + (j - x1) * frame.XX;
                        cY1 = startTop + (j - x1) * frame.XY * -1;
                        for (int k = y1; k <= y2; k++)
                        {
                            cX2 = cX1 + (k - y1) * frame.YX;
                            cY2 = cY1 + (k - y1) * frame.YY * -1;

                            fr = new UC_Frame();

                            fr.MouseLeftButtonDown += new MouseButtonEventHandler(uFrame_MouseLeftDown);
                            fr.MouseEnter += new MouseEventHandler(uFrame_MouseEnter);
                            fr.MouseRightButtonDown += new MouseButtonEventHandler(uFrame_MouseRightDown);
                            fr.MouseEnter += new MouseEventHandler(uFrame_MouseEnter);
                            fr.Points = P;
                            // The tag is "x,y,z", and setUniverse parses it to find the table
                            // cell.
                            fr.Tag = (j) + "," + (k) + "," + ZLevel;
                            fr.Univ = cmbUniverse1.Text;
                            fr.Height = frame.Height * zz;
                            fr.Width = frame.Width * zz;
                            fr.Label = "(" + j + "," + k + "," + ZLevel + ")";

                            Canvas.SetLeft(fr, cX2 * zz);
                            Canvas.SetTop(fr, cY2 * zz);
                            zoomableCanvas.Children.Add(fr);

                        }
                    }
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Draws one tile per (x, y) for the level chosen in cmbZlevel, reading each tile's
        /// universe from SelectedTable. Rows are indexed by x - XStart and columns by y - YStart,
        /// so the XStart and YStart fields must match x1 and y1; every caller passes those fields.
        /// Exceptions are swallowed, leaving any tiles already added.
        /// </summary>
        private void DrawFrame(Params.Frame frame, int x1, int x2, int y1, int y2, int z1, int z2)
        {
            try
            {

                if (!Draw)
                    return;
                tabControl.SelectedIndex = 1;

                zoomableCanvas.Zoom = 1;

                double startLeft, startTop;
                List<Point3D> Points = frame.Points();
                getStartLeftTop(x1, x2, y1, y2, frame, out startLeft, out startTop);


                double cw = zoomableCanvas.ActualWidth;
                double w = frame.Width;
                double ah = zoomableCanvas.ActualHeight;
                double h = frame.Height;

                double H2 = frame.Height;
                double W2 = frame.Width;
                double XX = frame.XX;

                double XY = frame.XY;
                double YX = frame.YX;
                double YY = frame.YY;

                // Example: with X from 0 to 4 and Y from 0 to 2, the X span of 4 exceeds the Y
                // span of 2, so gw = |YX|·2 and ww = 3·w + 2·|YX|. The scale zz is the smaller of
                // the width and height ratios, so the whole lattice fits on the canvas.
                double gw = ((x2 - x1) > (y2 - y1)) ? Math.Abs(YX) * ((x2 - x1) - (y2 - y1)) : Math.Abs(XX) * ((y2 - y1) - (x2 - x1));
                double ww = Math.Min(x2 - x1 + 1, y2 - y1 + 1) * w + gw;
                double ss1 = ((x2 - x1) > (y2 - y1)) ? Math.Abs(YY) * ((x2 - x1) - (y2 - y1)) : Math.Abs(XY) * ((y2 - y1) - (x2 - x1));
                double hh = Math.Min(x2 - x1 + 1, y2 - y1 + 1) * h + ss1;
                double zz = Math.Min(cw / ww, ah / hh);
                List<System.Windows.Point> P = new List<System.Windows.Point>();
                for (int i = 0; i < Points.Count; i++)
                    P.Add(new Point() { X = Points.ElementAt(i).X * zz, Y = -1 * Points.ElementAt(i).Y * zz });

                UC_Frame fr;
                double cX1 = startLeft, cY1 = startTop, cX2 = startLeft, cY2 = startTop;
                zoomableCanvas.Children.Clear();
                // Tiles are added with X in the outer loop and Y in the inner loop.
                // grdLattice_CellEditEnding relies on this order to find a tile from its grid
                // cell.
                for (int i = x1; i <= x2; i++)
                {
                    cX1 = startLeft + (i - x1) * XX;
                    cY1 = startTop + (i - x1) * XY * -1;
                    for (int j = y1; j <= y2; j++)
                    {
                        cX2 = cX1 + (j - y1) * YX;
                        cY2 = cY1 + (j - y1) * YY * -1;
                        fr = new UC_Frame();

                        fr.MouseLeftButtonDown += new MouseButtonEventHandler(uFrame_MouseLeftDown);
                        fr.MouseRightButtonDown += new MouseButtonEventHandler(uFrame_MouseRightDown);
                        fr.MouseEnter += new MouseEventHandler(uFrame_MouseEnter);
                        fr.Points = P;
                        // The level part of the tag is the Z value itself, so setUniverse
                        // subtracts ZStart to get the table index.
                        fr.Tag = (i) + "," + (j) + "," + (cmbZlevel.SelectedItem);
                        // With XStart 2, lattice x = 2 reads table row 0.
                        fr.Univ = SelectedTable.Rows[i - XStart][j - YStart].ToString();
                        fr.Height = H2 * zz;
                        fr.Width = W2 * zz;
                        fr.Label = "(" + i + "," + j + "," + cmbZlevel.SelectedItem + ")";
                        fr.ShowLabel = this.chbLabel.IsChecked.Value ? Visibility.Visible : Visibility.Collapsed;


                        Canvas.SetLeft(fr, cX2 * zz);
                        Canvas.SetTop(fr, cY2 * zz);
                        zoomableCanvas.Children.Add(fr);

                    }
                }
            }
            catch
            {
            }
        }

        private void uFrame_MouseRightDown(object sender, MouseButtonEventArgs e)
        {
        }
        /// <summary>
        /// Writes "0" both to the tile and to the table cell that the tile's "x,y,z" tag points to.
        /// </summary>
        private void removeUniverse(UC_Frame uframe)
        {
            uframe.Univ = "0";
            string[] co = uframe.Tag.ToString().Split(',');
            int i = int.Parse(co[0]) - XStart;
            int j = int.Parse(co[1]) - YStart;
            int k = int.Parse(co[2]) - ZStart;
            EditingLattice.Universes.ElementAt(k).Rows[i][j] = "0";
        }
        /// <summary>
        /// Example: tag "3,-1,0" with XStart 1, YStart -2 and ZStart 0 gives table 0, row 2, column
        /// 1, which receives the selected universe's Index. If no universe is selected or the tag
        /// cannot be parsed, the exception is swallowed and nothing changes.
        /// </summary>
        private void setUniverse(UC_Frame uframe)
        {
            try
            {
                string[] co = uframe.Tag.ToString().Split(',');
                int i = int.Parse(co[0]) - XStart;
                int j = int.Parse(co[1]) - YStart;
                int k = int.Parse(co[2]) - ZStart;
                EditingLattice.Universes.ElementAt(k).Rows[i][j] = (cmbUniverse.SelectedItem as Params.Universe).Index;
                uframe.Univ = (cmbUniverse.SelectedItem as Params.Universe).Index.ToString();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Clicking a tile assigns the selected universe only in pattern mode.
        /// </summary>
        private void uFrame_MouseLeftDown(object sender, MouseButtonEventArgs e)
        {

            if (FillType == FillTypes.Pattern)
                setUniverse(sender as UC_Frame);
            return;

        }
        /// <summary>
        /// Moving into a tile with the left button held also assigns the universe, so a drag paints
        /// a run of tiles.
        /// </summary>
        private void uFrame_MouseEnter(object sender, MouseEventArgs e)
        {
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                if (FillType == FillTypes.Pattern)
                    setUniverse(sender as UC_Frame);
            }
        }

        /// <summary>
        /// Computes how far the origin must shift so that no tile lands at negative coordinates.
        /// Example: XX = -10 over X from 0 to 4 gives startLeft = 40, so the last column lands at
        /// 0. Because screen Y is negated, a positive XY moves tiles up, and XY = 5 over the same
        /// span gives startTop = 20, bringing the last column's top back to 0.
        /// </summary>
        private void getStartLeftTop(int x1, int x2, int y1, int y2, Params.Frame frame, out double startLeft, out double startTop)
        {
            startLeft = 0;
            if (frame.XX < 0)
                startLeft = Math.Abs(frame.XX) * (x2 - x1);
            if (frame.YX < 0)
                startLeft += Math.Abs(frame.YX) * (y2 - y1);

            startTop = 0;
            if (frame.XY > 0)
                startTop = Math.Abs(frame.XY) * (x2 - x1);
            if (frame.YY > 0)
                startTop += Math.Abs(frame.YY) * (y2 - y1);
        }

        private void cmbZlevel_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // The level at the same position in the combo is bound to the grid. The canvas is
                // redrawn only while the drawing tab is showing.
                this.SelectedTable = this.EditingLattice.Universes.ElementAt(cmbZlevel.SelectedIndex);

                if (this.tabControl.SelectedIndex == 1)
                {
                    if (rdbPattern.IsChecked.Value)
                    {
                        this.Draw = true;
                        DrawFrame(ucFrame.Frame, XStart, XEnd, YStart, YEnd, ZStart, ZEnd);
                    }
                    else
                    {
                        this.Draw = true;
                        DrawFrameInFinite(this.ucFrame.Frame);
                    }
                }
            }
            catch
            {
            }
        }

        private void grdLattice_LoadingRow_1(object sender, DataGridRowEventArgs e)
        {
            try
            {
                // In pattern mode the header is the X value, so start 2 labels row 0 as " 2". In
                // infinite mode rows 0 to 6 are labelled -3 to 3.
                if (rdbPattern.IsChecked.Value)
                    e.Row.Header = " "+ (txtStartX.Value + e.Row.GetIndex());
                else
                    e.Row.Header = " "+(e.Row.GetIndex() - 3);
            }
            catch
            {
            }
        }
        private void rdbFillBy_Checked_1(object sender, RoutedEventArgs e)
        {
            try
            {
                RadioButton cmp = sender as RadioButton;
                // Infinite mode disables the pattern controls and fills all 49 cells of the shared
                // Lattice.InFiniteTBL with the cmbUniverse1 text, using an empty string when there
                // is none. The grid then shows columns -3 to 3.
                if (cmp == rdbInfinite)
                {
                    this.gbx.IsEnabled = false;
                    this.cmbUniverse1.IsEnabled = true;
                    this.gbIndex.IsEnabled = false;
                    this.grdLattice.IsEnabled = false;
                    FillType = FillTypes.Infinite;
                    rdbPattern.IsChecked = false;
                    cmbUniverse.IsEnabled = false;
                    cmbZlevel.IsEnabled = false;
                    for (int i = 0; i < 7; i++)
                        for (int j = 0; j < 7; j++)
                            Lattice.InFiniteTBL.Rows[i][j] = cmbUniverse1.Text == null ? "" : cmbUniverse1.Text;
                    MakeGrid(-3, 3);
                    SelectedTable = Lattice.InFiniteTBL;
                }
                else
                {
                    this.gbx.IsEnabled = true;
                    this.cmbUniverse1.IsEnabled = false;
                    // Pattern mode re-enables the editing controls, rebuilds the columns from the
                    // Y text boxes and shows level 0.
                    FillType = FillTypes.Pattern;
                    this.grdLattice.IsEnabled = true;
                    gbIndex.IsEnabled = true;
                    cmbUniverse.IsEnabled = true;
                    rdbInfinite.IsChecked = false;
                    cmbUniverse.IsEnabled = true;
                    cmbZlevel.IsEnabled = true;
                    MakeGrid((int)txtStartY.Value, (int)txtEndY.Value);
                    SelectedTable = EditingLattice.Universes.ElementAt(0);
                }
            }
            catch { }
        }

        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Each tab shows its own tool panel. txtG is visible only on the grid tab.
                st0.Visibility = tabControl.SelectedIndex == 0 ? Visibility.Visible : Visibility.Collapsed;
                st1.Visibility = tabControl.SelectedIndex == 1 ? Visibility.Visible : Visibility.Collapsed;
                txtG.Visibility = Visibility.Hidden;
                if (tabControl.SelectedIndex == 0)
                {
                    try
                    {
                        txtG.Visibility = Visibility.Visible;
                        SelectedTable = EditingLattice.Universes.ElementAt(cmbZlevel.SelectedIndex);
                    }
                    catch
                    {
                    }
                }
                if (tabControl.SelectedIndex == 1)
                {
                    try
                    {
                        // The drawing tab reloads the ranges from the text boxes before drawing,
                        // but it draws only in pattern mode.
                        XStart = (int)txtStartX.Value;
                        XEnd = (int)txtEndX.Value;
                        YStart = (int)txtStartY.Value;
                        YEnd = (int)txtEndY.Value;
                        ZStart = (int)txtStartZ.Value;
                        ZEnd = (int)txtEndZ.Value;

                        if (rdbPattern.IsChecked.Value)
                            DrawFrame(ucFrame.Frame, XStart, XEnd, YStart, YEnd, ZStart, ZEnd);
                    }
                    catch { }
                }
            }
            catch
            {
            }
        }

        private void grdLattice_KeyDown(object sender, KeyEventArgs e)
        {

        }

        /// <summary>
        /// Enter is handled here and moves focus to the next element, replacing the grid's own
        /// Enter handling.
        /// </summary>
        private void grdLattice_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            UIElement focusedControl = e.OriginalSource as UIElement;
            if (e.Key == Key.Return && focusedControl != null)
            {
                e.Handled = true;
                focusedControl.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }

        private void btnNewFrame_Click_1(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// This overload is not supported. Callers must use Open(dialog, mask).
        /// </summary>
        public void Open(Border dialog, Border mask, DialogInterface show)
        {
            throw new NotSupportedException();
        }

        public event Closed OnClosed;
        public event Opening OnOpening;

        /// <summary>
        /// Sorting is cancelled so that row order stays the X order, which the row headers and the
        /// tile lookup in grdLattice_CellEditEnding depend on.
        /// </summary>
        private void grdLattice_Sorting_1(object sender, DataGridSortingEventArgs e)
        {
            e.Handled = true;
        }

        private void chbLabel_Checked(object sender, RoutedEventArgs e)
        {
            // The cast requires every canvas child to be a UC_Frame, which both drawing methods
            // ensure.
            foreach (UC_Frame fr in this.zoomableCanvas.Children)
                fr.ShowLabel = Visibility.Visible;
        }

        private void chbLabel_Unchecked(object sender, RoutedEventArgs e)
        {
            foreach (UC_Frame fr in this.zoomableCanvas.Children)
                fr.ShowLabel = Visibility.Collapsed;
        }

        private void btnCapture_Click_1(object sender, RoutedEventArgs e)
        {
            var dialog = new SaveFileDialog();
            dialog.InitialDirectory = AppDomain.CurrentDomain.BaseDirectory;
            dialog.FileName = "lat";
            dialog.Filter = "Png Files|*.png";
            dialog.Title = "Save Image";

            if (dialog.ShowDialog().Value)
            {
                // The output size is the canvas render size times its zoom. With dpi 1 the bitmap
                // is rendered at 96 DPI, one pixel per unit.
                double ActualHeight = zoomableCanvas.RenderSize.Height * zoomableCanvas.Zoom;
                double ActualWidth = zoomableCanvas.RenderSize.Width * zoomableCanvas.Zoom;

                double dpi = 1;
                double renderHeight = ActualHeight * dpi;
                double renderWidth = ActualWidth* dpi;
                var renderBitmap = new RenderTargetBitmap((int)renderWidth, (int)renderHeight, dpi * 96, dpi * 96, PixelFormats.Pbgra32);
                var sourceBrush = new VisualBrush(zoomableCanvas);

                var drawingVisual = new DrawingVisual();
                using (System.Windows.Media.DrawingContext drawingContext = drawingVisual.RenderOpen())
                {
                    drawingContext.PushTransform(new ScaleTransform(1, 1));
                    // The canvas is painted through a VisualBrush into a rectangle of that size,
                    // so the bitmap captures it from its top-left corner.
                    drawingContext.DrawRectangle(sourceBrush, null, new Rect(new System.Windows.Point(0, 0), new System.Windows.Point(ActualWidth, ActualHeight)));
                }
                renderBitmap.Render(drawingVisual);

                var pngEncoder = new PngBitmapEncoder();
                pngEncoder.Frames.Add(BitmapFrame.Create(renderBitmap));

                using (var fileStream = new System.IO.FileStream(dialog.FileName, System.IO.FileMode.OpenOrCreate))
                {
                    pngEncoder.Save(fileStream);
                }
            }
        }

        private void TabItem_Loaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Draws once, when a lattice is loaded and the canvas is still empty. It leaves Draw
        /// false, so a tab switch or import does not draw until LoadLattice, Apply or a level
        /// change sets Draw to true again.
        /// </summary>
        private void zoomableCanvas_Loaded(object sender, RoutedEventArgs e)
        {
            if (EditingLattice != null)
            {
                if (this.zoomableCanvas.Children.Count > 0)
                    return;
                Draw = true;
                if (rdbPattern.IsChecked.Value)
                    DrawFrame(ucFrame.Frame, XStart, XEnd, YStart, YEnd, ZStart, ZEnd);
                else
                {
                    DrawFrameInFinite(this.ucFrame.Frame);
                }

                Draw = false;
            }
        }

        private void sc_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
        }

        /// <summary>
        /// Reads one line per table row, split on spaces, and writes the values left to right into
        /// the current level. A short line leaves the rest of its row unchanged. A long line or too
        /// few lines throws, which is swallowed, and rows already read stay changed. After a
        /// successful read the ranges are refreshed and the canvas is redrawn.
        /// </summary>
        private void btnImport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var dialog = new OpenFileDialog();
                dialog.Filter = "Lattice File (txt)|*.txt";
                dialog.FileName = "lattice";
                if (dialog.ShowDialog() != true)
                    return;

                if (dialog.FileName.Trim() == "")
                    return;

                var TBL = SelectedTable;

                StreamReader sr = new StreamReader(dialog.FileName);

                string[] row;
                for (int i = 0; i < SelectedTable.Rows.Count; i++)
                {
                    row = sr.ReadLine().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    for (int j = 0; j < row.Length; j++)
                    {
                        TBL.Rows[i][j] = row[j];

                    }
                }
                sr.Close();

                this.XStart = (int)txtStartX.Value;
                this.XEnd = (int)txtEndX.Value;
                this.YStart = (int)txtStartY.Value;
                this.YEnd = (int)txtEndY.Value;
                this.ZStart = (int)txtStartZ.Value;
                this.ZEnd = (int)txtEndZ.Value;
                DrawFrame(ucFrame.Frame, XStart, XEnd, YStart, YEnd, ZStart, ZEnd);
            }
            catch
            {

            }

        }

        /// <summary>
        /// Writes the current level only, one line per row with each value followed by a space.
        /// This is the format btnImport_Click reads.
        /// </summary>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var dialog = new SaveFileDialog();
                dialog.Filter = "Lattice File (txt)|*.txt";
                dialog.FileName = "lattice";
                if (dialog.ShowDialog() != true)
                    return;

                if (dialog.FileName.Trim() == "")
                    return;

                StreamWriter sr = new StreamWriter(dialog.FileName);

                string row = "";
                for (int i = 0; i < SelectedTable.Rows.Count; i++)
                {
                    for (int j = 0; j < SelectedTable.Columns.Count; j++)
                    {
                        row += SelectedTable.Rows[i][j].ToString() + " ";

                    }
                    sr.WriteLine(row);
                    row = "";
                }
                sr.Close();

            }
            catch
            {

            }
        }

        /// <summary>
        /// After confirmation, every tile on the canvas gets the universe selected in cmbUniverse,
        /// using the same path as a click.
        /// </summary>
        private void btnFill_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult result = XCMessageBox.Show(General.GetMessage("lattic_fill"), General.Project, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes);

            if (result == MessageBoxResult.Yes)
                foreach (UC_Frame fr in zoomableCanvas.Children)
                    setUniverse(fr);
        }

        /// <summary>
        /// In infinite mode all 49 cells get the selected universe's Index, and the table is
        /// rebound so the grid shows the change.
        /// </summary>
        private void cmbUniverse1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (rdbInfinite.IsChecked.Value)
            {
                for (int i = 0; i < 7; i++)
                    for (int j = 0; j < 7; j++)
                        if (cmbUniverse1.SelectedItem != null)
                            Lattice.InFiniteTBL.Rows[i][j] = (cmbUniverse1.SelectedItem as Universe).Index;
                SelectedTable = Lattice.InFiniteTBL;
            }

        }

        /// <summary>
        /// Finds the tile for the edited cell at child index row × columns + column, which matches
        /// DrawFrame's X-outer, Y-inner order. With 3 columns, row 1 and column 2 give child 5. The
        /// edited cell normally holds a TextBox; if reading it fails, a TextBlock is tried instead.
        /// Failures in both are swallowed.
        /// </summary>
        private void grdLattice_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            try
            {
                string value = (DataGridUtility.GetCell(this.grdLattice, e.Row, e.Column.DisplayIndex).Content as TextBox).Text;
                UC_Frame fr = zoomableCanvas.Children[SelectedTable.Columns.Count * e.Row.GetIndex() + e.Column.DisplayIndex] as UC_Frame;
                fr.Univ = value;
            }
            catch
            {
                try
                {
                    string value1 = (DataGridUtility.GetCell(this.grdLattice, e.Row, e.Column.DisplayIndex).Content as TextBlock).Text;
                    UC_Frame fr1 = zoomableCanvas.Children[SelectedTable.Columns.Count * e.Row.GetIndex() + e.Column.DisplayIndex] as UC_Frame;
                    fr1.Univ = value1;
                }
                catch
                {
                }
            }
        }
    }
}
