using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Runtime.InteropServices;

using ILNumerics;
using ILNumerics.Drawing;
using ILNumerics.Drawing.Plotting;
using MCTRAN.Controls;
using System.IO;

namespace MCTRAN.Pages
{
    public partial class PG_RunTime : UserControl, DialogInterface
    {

        public event MeshEditing OnMeshEditing;
        public delegate void MeshEditing();
        public event ZoomPlot OnZoomPlot;
        public delegate void ZoomPlot();
        private DateTime LastTime;
        private double Duration;
        System.Globalization.CultureInfo cultureInfo;

        public PG_RunTime()
        {
            InitializeComponent();
            InitiateOnlineTable();
            cultureInfo = new System.Globalization.CultureInfo("en-us");
        }
        #region DialogInterface Members
        public bool Apply()
        {
            return false;
        }
        public void Open(Border dialog, Border mask, DialogInterface show)
        {
        }
        public void Cancel()
        {
        }
        public event Closed OnClosed;
        public event Opening OnOpening;
        #endregion
        ILArray<float> A;
        private void btnNewMesh_Click_1(object sender, RoutedEventArgs e)
        {
            // The new tally is numbered one past the existing count and uses the first transform.
            EditingMesh = new Params.MeshTally() { Name = "Tally Power 1 (Cartesian)", Index = Params.General.Meshs.Count + 1, Transform = Params.General.Transforms.ElementAt(0) };
            if (OnMeshEditing != null)
                OnMeshEditing();
        }
         private void lsvMesh_MouseDoubleClick_1(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            btnEditMesh_Click_1(null, null);
        }
        private void btnEditMesh_Click_1(object sender, RoutedEventArgs e)
        {
            if (lsvMesh.SelectedItem != null)
            {
                EditingMesh = lsvMesh.SelectedItem as Params.MeshTally;
                if (OnMeshEditing != null)
                    OnMeshEditing();
            }
        }
        private void btnDelMesh_Click_1(object sender, RoutedEventArgs e)
        {
            if (lsvMesh.SelectedItem != null)
            {
                var result = Xceed.Wpf.Toolkit.MessageBox.Show(Params.General.GetMessage("MeshDelete"), Params.General.Project, MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (result == MessageBoxResult.Yes)
                {
                    // The list is rebound afterwards, because Meshs is changed in place.
                    var m = lsvMesh.SelectedItem as Params.MeshTally;
                    Params.General.Meshs.Remove(m);
                    lsvMesh.ItemsSource = null; lsvMesh.ItemsSource = Params.General.Meshs;
                }
            }
        }

        private BackgroundWorker bgw;
        private System.Drawing.Graphics gs;
        private System.Drawing.Bitmap bmp;
        private System.IO.MemoryStream MS;
        private Params.FortDLL.MyDelegate delIn;
        private Params.FortDLL.MyDelegate delOut;
        private TextBox mess;
        private TextBox Message;
        private List<double>[] Keff;
        private string[] KeffDes;

        public Params.MeshTally EditingMesh { get; set; }
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // When a run is active, No stops it and then closes, Yes closes and leaves it running,
            // and Cancel keeps the page open.
            if (Running)
            {
                var result = Xceed.Wpf.Toolkit.MessageBox.Show(Params.General.GetMessage("exit_run"), Params.General.Project, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                if (result == MessageBoxResult.No)
                {
                    btnStop_Click(null, null);
                    this.Visibility = System.Windows.Visibility.Hidden;
                    if (OnClosed != null)
                        OnClosed(this);
                }
                else if (result == MessageBoxResult.Yes)
                {
                    this.Visibility = System.Windows.Visibility.Hidden;
                    if (OnClosed != null)
                        OnClosed(this);
                }
                else
                {
                    return;
                }
            }
            this.Visibility = System.Windows.Visibility.Hidden;
            if (OnClosed != null)
                OnClosed(this);
        }

        private void btnExport_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                // Keff[0] holds the cycle numbers, so an empty list means there is nothing to
                // export yet.
                if (Keff.Count() == 0 || Keff[0].Count == 0)
                    return;
                Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
                saveFileDialog.InitialDirectory = AppDomain.CurrentDomain.BaseDirectory;
                saveFileDialog.FileName = ProjectName + "-Export";
                saveFileDialog.Filter = "Excel Comma Delimited File (csv)|*.csv|Excel File (xlsx)|*.xlsx|Excel 2003 File (xls)|*.xls";
                saveFileDialog.Title = "Export Project File";
                // Process save file dialog box results
                if (saveFileDialog.ShowDialog() != true)
                    return;
                // Save Document
                String ext = System.IO.Path.GetExtension(saveFileDialog.FileName);
                // Any extension other than .csv or .txt, including .xls, goes through the xlsx
                // writer.
                if (ext == ".csv")
                {
                    Params.FileUtility.ExportKeff_csv(saveFileDialog.FileName.Trim(), Keff, KeffDes);
                }
                else if (ext == ".txt")
                {
                    Params.FileUtility.ExportKeff_txt(saveFileDialog.FileName.Trim(), Keff, KeffDes);
                }
                else
                {
                    Params.FileUtility.ExportKeff_xlsx(saveFileDialog.FileName.Trim(), Keff, KeffDes);
                }
            }
            catch
            {
            }
        }
        private void txtOutput_TextChanged_1(object sender, EventArgs e)
        {
        }
        private void btnApplyMesh_Click_1(object sender, RoutedEventArgs ee)
        {
            try
            {
                var err = CheckMeshPlot();
                if (err.Length > 0)
                {
                    MessageBox.Show(Params.General.GetMessage(err), "MCTRAN", MessageBoxButton.OK);
                    return;
                }
                var ta = Cmb_Tal.SelectedItem as Params.MeshTally;
                // The tally number sent to the solver is 1-based. It is made negative when the
                // Error radio button is chosen instead of Value.
                var TALLY_POW = Cmb_Tal.SelectedIndex + 1;
                if (!rdbTallyValue.IsChecked.Value)
                    TALLY_POW = -1 * (Cmb_Tal.SelectedIndex + 1);
                // The dimension indices are 1-based for the native call. FIRST_FIXED_LOC and
                // SECOND_FIXED_LOC stay 0-based bin positions.
                var FIRST_INDEX = Cmb_Axs1.SelectedIndex + 1;
                var SECOND_INDEX = Cmb_Axs2.SelectedIndex + 1;
                var FIRST_FIXED_INDEX = Cmb_Fix1.SelectedIndex + 1;
                var FIRST_FIXED_LOC = Cmb_Fix1_Val.SelectedIndex;
                var SECOND_FIXED_INDEX = Cmb_Fix2.SelectedIndex + 1;
                var SECOND_FIXED_LOC = Cmb_Fix2_Val.SelectedIndex;
                // Each axis buffer holds one more entry than the bin list of its dimension. The
                // native routine writes into these buffers.
                var w = ta[Cmb_Axs1.SelectedIndex].Count+1;
                var h = ta[Cmb_Axs2.SelectedIndex].Count+1;
                float[,] TallyData = new float[w, h];
                float[] fg=new float[w],sg=new float[h];

                // Passing the first element by ref hands the native routine the start of each
                // contiguous array. The sizes w and h must match what it writes.
                Params.FortDLL.GETMSHTAL(ref TALLY_POW, ref FIRST_INDEX, ref SECOND_INDEX, ref FIRST_FIXED_INDEX, ref FIRST_FIXED_LOC, ref SECOND_FIXED_INDEX, ref SECOND_FIXED_LOC, ref fg[0],ref sg[0], ref TallyData[0,0]);

                ILArray<float> xx = ILMath.vec<float>(1, 1, w),
                    yy = ILMath.vec<float>(1, 1, h);
                for (int i = 0; i < xx.Length; i++)
                    xx[i] = (float)fg[i];
                for (int i = 0; i < yy.Length; i++)
                    yy[i] = (float)sg[i];
                ILArray<float> Y = 1f;

                // meshgrid expands the axis vectors to grids. Q then stacks three layers of size
                // yy.Length by xx.Length: the tally values, then the grid layers.
                ILArray<float> V = ILMath.meshgrid(xx, yy, Y);

                ILArray<float> Q = ILMath.zeros<float>( yy.Length, xx.Length,3);
                ILArray<float> Z = TallyData;
                Q[":;:;0"] = Z;
                Q[":;:;1"] = V;
                Q[":;:;2"] = Y;

                // Only one surface is kept in the plot cube, so the previous plot is removed
                // first.
                if (pc.Children.Count > 0)
                    pc.Children.RemoveAt(0);
                pc.Axes.XAxis.Label.Text = Cmb_Axs1.Text;
                pc.Axes.YAxis.Label.Text = Cmb_Axs2.Text;
                var surface = new ILSurface(Q) { UseLighting = false };
                surface.Children.Add(new ILColorbar());
                pc.Children.Add(surface);
                pnTally.Render();
            }
            catch
            {

            }
        }
        private void draw2(ILArray<float> A)
        {
        }
        private void pnTally_Load(object sender, EventArgs e)
        {
            pc = new ILPlotCube(twoDMode: false)
            {
                Axes = {
                    XAxis = {
                        Label = {
                            Text ="X"
                        }
                    },
                    YAxis = {
                        Label = {
                            Text ="Z"
                        }
                    },
                    ZAxis = {
                        Label = {
                            Text ="Phi"
                        }
                    }
                }
            };

            pnTally.Scene = new ILScene() { { pc } };
        }
        private string CheckMeshPlot()
        {
            if (Cmb_Tal.SelectedItem == null)
                return "tally_no_select";
            var ta = Cmb_Tal.SelectedItem as Params.MeshTally;
            if (Cmb_Fix1.Text == "")
                return "fix1_no_select";
            if (Cmb_Fix2.Text == "")
                return "fix2_no_select";
            if (Cmb_Axs1.Text == "")
                return "axs1_no_select";
            if (Cmb_Axs2.Text == "")
                return "axs2_no_select";
            // Axis and fixed choices each index X, Y, Z, Energy as 0 to 3. Four distinct choices
            // add up to 0+1+2+3 = 6. Only the sum is checked here.
            if ((Cmb_Fix1.SelectedIndex + Cmb_Fix2.SelectedIndex + Cmb_Axs1.SelectedIndex + Cmb_Axs2.SelectedIndex) != 6)
                return "tally_vall_error";
            return "";
        }
        #region Backup Plot
        ILPlotCube pc;
        ILScene scene;
        private void AddPoints()
        {
            // Get a reference to the cube
            ILPlotCube cube = pnTally.Scene.First<ILPlotCube>();

            // Create new mesh with additional points - just random numbers here
            var points = ILMath.tosingle(ILMath.rand(3, 1000));
            ILPoints ptList = new ILPoints
            {
                Positions = points,
                Colors = points,
                Size = 2 // point size is in pixels
            };
            cube.Add(ptList);
        }
        #endregion

        private void cmbImpAng_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Roulette and weight cut apply only to Implicit capture, the first item.
                txtRRUP.IsEnabled = txtWCUT.IsEnabled = (cmbImpAng.SelectedIndex == 0);
            }
            catch
            {
            }
        }

        private void grdOnline_ColumnReordering_1(object sender, DataGridColumnReorderingEventArgs e)
        {

        }

        private void grdOnline_CellEditEnding_1(object sender, DataGridCellEditEndingEventArgs e)
        {

        }

        private void grdOnline_Sorting_1(object sender, DataGridSortingEventArgs e)
        {

        }

        private void txtError_TextChanged_1(object sender, EventArgs e)
        {

        }

        private void DataGrid_ColumnReordering_1(object sender, DataGridColumnReorderingEventArgs e)
        {

        }

        #region RUN MCTRAN

        public void btnStart_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                // The delegates are held in fields so the callbacks given to the native code stay
                // alive while it may still call back.
                delIn = new Params.FortDLL.MyDelegate(this.Input);
                delOut = new Params.FortDLL.MyDelegate(this.Output);
                if (Params.General.ProjectLocation == "")
                {
                    Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
                    dlg.Filter = "MCTRAN File (mct)|*.mct|All Files|*.*";
                    dlg.FileName = "mctran";
                    if (dlg.ShowDialog() != true || dlg.FileName.Trim() == "")
                        return;
                    String Mess = "";
                    if (Params.General.SaveAsProject(dlg.FileName.Trim(), ref Mess))
                    {
                        Params.General.ProjectLocation = System.IO.Path.GetDirectoryName(dlg.FileName.Trim());
                        Params.General.ProjectName = System.IO.Path.GetFileName(dlg.FileName.Trim());
                        Params.General.UpdateRecent(dlg.FileName.Trim());
                        Params.General.IsSaved = true;
                    }
                }
                else
                {
                    string Mess = "";
                    Params.General.SaveProject(ref Mess);
                }
                // Input echo goes to the Input handler while the text is loaded. Then SetOutText
                // switches the callback, so run output is parsed as cycle rows.
                SetInText(Txt_Input);
                // The binary path defaults to <project>.bin next to the project. A path typed into
                // txtBinLocation takes precedence.
                Params.General.BIN = (Params.General.ProjectLocation + @"\" + System.IO.Path.GetFileNameWithoutExtension(Params.General.ProjectName) + ".bin");
                if (txtBinLocation.Text.Trim().Length > 0)
                    Params.General.BIN = txtBinLocation.Text;

                String _inp = Params.FileUtility.INPText;
                // The source is either a quoted file reference, or the inline source cards
                // appended after the input text.
                if (rdbSourceFile.IsChecked.Value)
                    _inp = _inp + "sour \"" + txtSourceLocation.Text.Trim() + "\"";
                else
                    _inp = _inp + "\n" + Params.General.SOUR.INP + "\n";
                _inp = _inp.Trim();
                // The native loader takes the text length separately from the string.
                int Len = _inp.Length;
                if (!Params.FortDLL.LOADSTRINPUT(_inp, ref Len))
                    return;
                // An existing binary file is only overwritten after the user confirms.
                if (System.IO.File.Exists(Params.General.BIN))
                    if (MessageBox.Show(Params.General.GetMessage("reset_bin"), "MCTRAN", MessageBoxButton.YesNo) == MessageBoxResult.No)
                        return;
                SetOutText(Txt_Input);
                LastTime = DateTime.Now;
                Duration = 0;

                tbc.SelectedIndex = 1;

                btnStop.IsEnabled = true;
                btnContinue.IsEnabled = false;
                btnStart.IsEnabled = false;
                tbKeff.IsEnabled = false;
                tbTally.IsEnabled = false;
                InitiatResult();

                // Cycle counts every callback message, not only cycle rows.
                Cycle = 0;

                bgw = new System.ComponentModel.BackgroundWorker();
                bgw.DoWork += ((sender1, args) =>
                {
                    // Running is set on the worker thread. The close handler uses it to ask
                    // whether to stop a run in progress.
                    Running = true;
                    Params.FortDLL.MCRUN();
                });
                bgw.RunWorkerCompleted += ((sender1, args) =>
                {
                    Running = false;
                    tbc.SelectedIndex = 0;
                    // btnStop stays enabled only if Stop was not pressed, because btnStop_Click
                    // disables it. That is how a finished run is told apart from a stopped one.
                    if (btnStop.IsEnabled)
                        stpMessage.Children.Add(new TextBlock() { Text = "Finished.", Foreground = new System.Windows.Media.SolidColorBrush() { Color = System.Windows.Media.Colors.Blue } });
                    else
                        stpMessage.Children.Add(new TextBlock() { Text = "Stopped.", Foreground = new System.Windows.Media.SolidColorBrush() { Color = System.Windows.Media.Colors.Blue } });
                    scMessage.ScrollToBottom();
                    if (grdOnline.Items.Count >= 1)
                        tbKeff.IsEnabled = true;
                    btnStart.IsEnabled = true;
                    btnContinue.IsEnabled = true;
                    btnStop.IsEnabled = false;
                    ShowFinalKeff();
                    // Mesh plotting is offered only once more than INACTIVE_CYCLE rows have
                    // arrived and at least one mesh tally exists.
                    if (grdOnline.Items.Count >= Params.General.KCODE.INACTIVE_CYCLE + 1 && Params.General.Meshs.Count > 0)
                    {
                        RefreshMesh(true);
                        tbTally.IsEnabled = true;
                    }
                });
                if (!bgw.IsBusy)
                    bgw.RunWorkerAsync();
            }
            catch
            {
            }
        }
        public void btnStop_Click(object sender, RoutedEventArgs e)
        {
            // Code 2 is the interrupt request passed to the solver. The worker's completion
            // handler resets the buttons once MCRUN returns.
            int inter = 2;
            Params.FortDLL.INTERRUPT(ref inter);
            btnContinue.IsEnabled = true;
            btnStop.IsEnabled = false;
            btnStart.IsEnabled = false;
        }
        /// <summary>
        /// Continue resumes from the binary file with the current cycle settings. The Keff lists
        /// and the online grid are cleared, so only the resumed cycles are shown.
        /// </summary>
        public void btnContinue_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show(Params.General.GetMessage("change_cycles"), "MCTRAN", MessageBoxButton.YesNo) == MessageBoxResult.No)
                return;
            delIn = new Params.FortDLL.MyDelegate(this.Input);
            delOut = new Params.FortDLL.MyDelegate(this.Output);


            // Fifteen lists, one per value in a cycle row. The index matches KeffDes and the
            // OnlineTable columns.
            Keff = new List<double>[15];
            for (int i = 0; i < 15; i++)
                Keff[i] = new List<double>();

            btnStop.IsEnabled = true;
            btnStart.IsEnabled = false;
            btnContinue.IsEnabled = false;
            tbKeff.IsEnabled = false;
            tbTally.IsEnabled = false;
            tbc.SelectedIndex = 1;
            LastTime = DateTime.Now;
            grdOnline.Items.Clear();
            SetOutText(Txt_Input);
            Params.FortDLL.SetupFunction(delOut);
            bgw = new System.ComponentModel.BackgroundWorker();
            bgw.DoWork += ((sender1, args) =>
            {
                // If reading the cycle counts fails, 0 is passed to the solver.
                int inactiveCycle;
                try
                {
                    inactiveCycle = (int)(Params.General.KCODE.INACTIVE_CYCLE);
                }
                catch
                {
                    inactiveCycle = 0;
                }
                int totalCycle;
                try
                {
                    totalCycle = (int)(Params.General.KCODE.TOTAL_CYCLE);
                }
                catch
                {
                    totalCycle = 0;
                }

                string out_loc = Params.General.ProjectLocation + @"\" + System.IO.Path.GetFileNameWithoutExtension(Params.General.ProjectName) + ".out";
                string bin_loc = (Params.General.ProjectLocation + @"\" + System.IO.Path.GetFileNameWithoutExtension(Params.General.ProjectName) + ".bin");
                // A binary path set by the user replaces the default <project>.bin.
                if (Params.General.BIN != "")
                    bin_loc = Params.General.BIN;

                string src_loc = (Params.General.ProjectLocation + @"\" + System.IO.Path.GetFileNameWithoutExtension(Params.General.ProjectName) + ".src");
                if (Params.General.SOUR.IsSrcFile)
                    src_loc = Params.General.SOUR.Location;
                int Length = bin_loc.Length;
                Running = true;
                Params.FortDLL.RE_RUN(ref inactiveCycle, ref totalCycle, bin_loc, ref Length);
            });
            bgw.RunWorkerCompleted += ((sender1, args) =>
            {
                Running = false;
                tbc.SelectedIndex = 0;
                if (btnStop.IsEnabled)
                    stpMessage.Children.Add(new TextBlock() { Text = "Finished.", Foreground = new System.Windows.Media.SolidColorBrush() { Color = System.Windows.Media.Colors.Blue } });
                else
                    stpMessage.Children.Add(new TextBlock() { Text = "Stopped.", Foreground = new System.Windows.Media.SolidColorBrush() { Color = System.Windows.Media.Colors.Blue } });
                scMessage.ScrollToBottom();
                tbKeff.IsEnabled = true;
                btnStart.IsEnabled = true;
                btnContinue.IsEnabled = true;
                btnStop.IsEnabled = false;
                ShowFinalKeff();
                if (grdOnline.Items.Count >= Params.General.KCODE.INACTIVE_CYCLE + 1 && Params.General.Meshs.Count > 0)
                {
                    RefreshMesh(true);
                    tbTally.IsEnabled = true;
                }
            });
            if (!bgw.IsBusy)
                bgw.RunWorkerAsync();
        }
        /// <summary>
        /// Shows the last weighted k(c/a/t) and its deviation d, and the intervals k ± d, 1.96 d
        /// and 2.58 d.
        /// </summary>
        private void ShowFinalKeff()
        {
            if (Keff[13].Count == 0 || Keff[14].Count == 0) return;
            double k = Keff[13].Last(), d = Keff[14].Last();
            Func<double, string> interval = z => (k - z * d).ToString("F5", cultureInfo) + " - " + (k + z * d).ToString("F5", cultureInfo);
            txtTFinalKeff.Text = txtFinalKeff.Text = k.ToString("F5", cultureInfo);
            txtFinalKeff_dev.Text = d.ToString("E05", cultureInfo);
            txtConf60.Text = interval(1);
            txtConf95.Text = interval(1.96);
            txtConf99.Text = interval(2.58);
        }
        private void InitiatForStart()
        {
            Keff = new List<double>[15];
            for (int i = 0; i < 15; i++)
                Keff[i] = new List<double>();

            initiatPlots();

            btnExport.IsEnabled = true;
            btnStop.IsEnabled = false;
            btnContinue.IsEnabled = false;
            btnStart.IsEnabled = true;
            chbAv_abs.IsChecked = chbAv_abs_stdev.IsChecked = chbAv_col.IsChecked = chbAv_col_stdev.IsChecked = chbAv_track.IsChecked = chbAv_track_stdev.IsChecked = chbDev_cat.IsChecked = chbDev_cat_stdev.IsChecked = chbKeff_abs.IsChecked = chbKeff_col.IsChecked = chbKeff_track.IsChecked = false;
            stpMessage.Children.Clear();
            txtConf60.Text = ""; txtConf95.Text = ""; txtConf99.Text = ""; txtFinalKeff.Text = ""; txtFinalKeff_dev.Text = "";
            txtTime.Text = "00:00:00:00";
        }
        public void InitiatResult()
        {
            Keff = new List<double>[15];
            for (int i = 0; i < 15; i++)
                Keff[i] = new List<double>();
            initiatPlots();
            tbTally.IsEnabled = false;
            stpMessage.Children.Clear();
            OnlineTable.Rows.Clear();
            grdOnline.Items.Clear();
            PlotKeff();

            // Descriptions are indexed like Keff. Slots 0 and 1, cycle and histories, are never
            // plotted, so they stay empty.
            KeffDes = new string[15];
            KeffDes[0] = "";//CYCLE
            KeffDes[1] = "";//HISTORY
            KeffDes[2] = "K_eff(col) by Cycle";
            KeffDes[3] = "K_eff(abs) by Cycle";
            KeffDes[4] = "K_eff(track) by Cycle";
            KeffDes[5] = "Average K_eff(col)";
            KeffDes[6] = "K_eff(col) Deviation";
            KeffDes[7] = "Average K_eff(abs)";
            KeffDes[8] = "K_eff(abs) Deviation";
            KeffDes[9] = "Average K_eff(track)";
            KeffDes[10] = "K_eff(track) Deviation";
            KeffDes[11] = "simple k(c/a/t)";
            KeffDes[12] = "simple k(c/a/t) Deviation";
            KeffDes[13] = "weighted k(c/a/t)";
            KeffDes[14] = "weighted k(c/a/t) Deviation";
            Duration = 0;
            LastTime = DateTime.Now;
        }
        private void initiatPlots()
        {
            txtTFinalKeff.Text = txtConf60.Text = txtConf95.Text = txtConf99.Text = txtFinalKeff.Text = txtFinalKeff_dev.Text = "";
            Kefffilter.Clear();
            chbAv_abs.IsChecked = chbAv_abs_stdev.IsChecked = chbAv_col.IsChecked = chbAv_col_stdev.IsChecked = chbAv_track.IsChecked = chbAv_track_stdev.IsChecked = chbDev_cat.IsChecked = chbDev_cat_stdev.IsChecked = chbDev_wgt.IsChecked = chbDev_wgt_stddev.IsChecked = chbKeff_abs.IsChecked = chbKeff_col.IsChecked = chbKeff_track.IsChecked = false;

            pltKeff.Clear();
            pltOnline.Clear();
            pltKeff.Initiate("Cycle Number", "Tahoma", 12, new Thickness(2), "K_eff", "Tahoma", 13, new Thickness(2), ProjectName + "-Keff");

            pltOnline.InitiateOnline();
        }
        #endregion
        private void btnClose_Click_1(object sender, RoutedEventArgs e)
        {
        }
        private void btnTallyCapture_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
                saveFileDialog.InitialDirectory = AppDomain.CurrentDomain.BaseDirectory;
                saveFileDialog.FileName = System.IO.Path.GetFileNameWithoutExtension(Params.General.ProjectName) + "-Geometry";
                saveFileDialog.Filter = "Png Files|*.png";
                saveFileDialog.Title = "Save Image";
                if (saveFileDialog.ShowDialog().Value)
                {
                    // The capture has the panel's current pixel size.
                    var bitmap = new System.Drawing.Bitmap(pnTally.Width, pnTally.Height);
                    pnTally.DrawToBitmap(bitmap, pnTally.Bounds);
                    bitmap.Save(saveFileDialog.FileName);
                }
            }
            catch
            {
            }
        }

        public Grid ParentGrid { get; set; }
        public object Content { get; set; }
        /// <summary>
        /// The plot is taken out of its grid so the zoom host can show it. UnZoom puts it back into
        /// ParentGrid.
        /// </summary>
        private void btnTallyZoom_Click(object sender, RoutedEventArgs e)
        {
            Content = grdTally;
            ParentGrid = grdTallP;
            grdTallP.Children.Remove(grdTally);
            if (OnZoomPlot != null)
                OnZoomPlot();
        }
        /// <summary>
        /// Content and ParentGrid must have been set by one of the zoom buttons before this is
        /// called.
        /// </summary>
        public void UnZoom()
        {
            ParentGrid.Children.Add(Content as UIElement);
        }
        internal void RefreshMesh(bool refresh)
        {
            // Setting ItemsSource to null first forces the list to rebind to the same collection
            // after it was edited in place.
            lsvMesh.ItemsSource = null; lsvMesh.ItemsSource = Params.General.Meshs;
            if (refresh)
            {
                Cmb_Tal.ItemsSource = null; Cmb_Tal.ItemsSource = Params.General.Meshs;
                Cmb_Tal.SelectedIndex = -1;
                // -1 clears every selection, so the tally must be chosen again before plotting.
                Cmb_Fix1.SelectedIndex = Cmb_Fix2.SelectedIndex = Cmb_Fix1_Val.SelectedIndex = Cmb_Fix2_Val.SelectedIndex = Cmb_Axs1.SelectedIndex = Cmb_Axs2.SelectedIndex = -1;
            }
        }
        internal void Initiate()
        {
            RefreshMesh(true);
            tbc.SelectedIndex = 0;
            txtTitle.Text = Params.General.TITLE;
            btnStop.IsEnabled = false;
            btnContinue.IsEnabled = false;
            btnStart.IsEnabled = true;
            txtBIN_CYCLE.Text = "" + Params.General.BIN_CYCLE;
            txtBinLocation.Text = Params.General.BIN;
            txtPower.Text = "" + Params.General.POWER;
            txtNEPBIN.Text = "" + Params.General.NEPB;
            // A null IMPLICIT stands for Analog capture, the second item. Otherwise Implicit is
            // selected and its parameters are shown.
            cmbImpAng.SelectedIndex = (Params.General.IMPLICIT != null) ? 0 : 1;
            if (Params.General.IMPLICIT != null)
            {
                txtRRUP.Text = "" + Params.General.IMPLICIT.PARAM;
                txtWCUT.Text = "" + Params.General.IMPLICIT.WEIGT;
            }
            grdSource.IsEnabled = false;
            if (Params.General.SOUR != null)
            {
                grdSource.IsEnabled = !Params.General.SOUR.IsSrcFile;
                rdbSourceFile.IsChecked = Params.General.SOUR.IsSrcFile;
                txtSourceLocation.Text = Params.General.SOUR.Location;
                grdSource.ItemsSource = null; grdSource.ItemsSource = Params.General.SOUR.Table.AsDataView();
            }
            if (Params.General.KCODE != null)
            {
                txtInitialkeff.Text = "" + Params.General.KCODE.INITIAL_KEFF;
                txtIntractiveCycle.Text = "" + Params.General.KCODE.INACTIVE_CYCLE;
                txtTotalCycle.Text = "" + Params.General.KCODE.TOTAL_CYCLE;
                txtHistory.Text = "" + Params.General.KCODE.N_HISTORY;
                txtMaxHistory.Text = "" + Params.General.KCODE.MAX_HISTORY;
            }

            grdOnline.ItemsSource = null;

            stpMessage.Children.Clear();
            tbTally.IsEnabled = tbKeff.IsEnabled = tbOnline.IsEnabled = false;

            txtTime.Text = "00:00:00:00";

        }

        private void Cmb_Fix1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                var ta = Cmb_Tal.SelectedItem as Params.MeshTally;
                // The value list of a fixed dimension is the bin list of that dimension in the
                // selected tally. The first bin is chosen by default.
                Cmb_Fix1_Val.ItemsSource = null; Cmb_Fix1_Val.ItemsSource = ta[Cmb_Fix1.SelectedIndex];
                Cmb_Fix1_Val.SelectedIndex = 0;
            }
            catch
            {
            }
        }

        private void Cmb_Fix2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                var ta = Cmb_Tal.SelectedItem as Params.MeshTally;
                Cmb_Fix2_Val.ItemsSource = null; Cmb_Fix2_Val.ItemsSource = ta[Cmb_Fix2.SelectedIndex];
                Cmb_Fix2_Val.SelectedIndex = 0;
            }
            catch
            {
            }
        }

        private void Cmb_Tal_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // The default split of Z and Energy as fixed, with X and Y as axes, adds up to 6,
                // so it passes CheckMeshPlot.
                Cmb_Fix1.SelectedIndex = 2;
                Cmb_Fix2.SelectedIndex = 3;
                Cmb_Axs1.SelectedIndex = 0;
                Cmb_Axs2.SelectedIndex = 1;
                // The fixed-bin lists are refilled from this tally even when the indices were
                // already set, in which case no SelectionChanged is raised.
                Cmb_Fix1_SelectionChanged(null, null);
                Cmb_Fix2_SelectionChanged(null, null);
            }
            catch
            {
            }
        }

        internal bool MakeINP(string inp)
        {
            try
            {
                return true;
            }
            catch
            {
                return false;
            }
        }
        #region Run
        public bool ReadInput()
        {
            MakeRunInput();
            MakeINP(Params.General.ProjectLocation + @"\" + System.IO.Path.GetFileNameWithoutExtension(Params.General.ProjectName));

            #region Test Run
            bool result = true;
            SetInText(Txt_Input);

            string inp_loc = (Params.General.ProjectLocation + @"\" + System.IO.Path.GetFileNameWithoutExtension(Params.General.ProjectName));
            string out_loc = Params.General.ProjectLocation + @"\" + System.IO.Path.GetFileNameWithoutExtension(Params.General.ProjectName) + ".out";
            string bin_loc = (Params.General.ProjectLocation + @"\" + System.IO.Path.GetFileNameWithoutExtension(Params.General.ProjectName) + ".bin");
            string src_loc =(Params.General.ProjectLocation + @"\" + System.IO.Path.GetFileNameWithoutExtension(Params.General.ProjectName) + ".src");
            if (Params.General.SOUR.IsSrcFile)
                src_loc = Params.General.SOUR.Location;
            int Leng=inp_loc.Length,Lenu=out_loc.Length,Lenb=bin_loc.Length,Lens=src_loc.Length;
            #endregion
            return result;
        }
        private void MakeRunInput()
        {
            if (Params.General.KCODE == null) Params.General.KCODE = new Params.KCODE();
            Params.General.KCODE.INITIAL_KEFF = txtInitialkeff.Value;
            Params.General.KCODE.INACTIVE_CYCLE = txtIntractiveCycle.Value;
            Params.General.KCODE.N_HISTORY = txtHistory.Value;
            Params.General.KCODE.TOTAL_CYCLE = txtTotalCycle.Value;
            if (Params.General.IMPLICIT == null) Params.General.IMPLICIT = new Params.IMPLICIT();
        }
        #endregion
        #region Run Interface Out
        public void SetInText(TextBox _Message)
        {
            Message = _Message;
            Params.FortDLL.SetupFunction(delIn);
        }
        public void SetOutText(TextBox _Message)
        {
            Message = _Message;
            Params.FortDLL.SetupFunction(delOut);
        }
        /// <summary>
        /// Callbacks arrive on the solver's worker thread. Invoke marshals them onto the UI thread
        /// and blocks until the handler has run.
        /// </summary>
        public void Input(string mess)
        {
            this.Dispatcher.Invoke(new Params.FortDLL.MyDelegate(Show_Input), mess);
        }
        public void Output(string mess)
        {
            this.Dispatcher.Invoke(new Params.FortDLL.MyDelegate(Show_Output), mess);
        }
        public void Show_Input(string Mess)
        {
            stpMessage.Children.Add(new TextBlock() { Text = Mess });
            scMessage.ScrollToBottom();
            // Message is the TextBox chosen by the last SetInText or SetOutText call, so it must
            // be set before input echo arrives.
            Message.AppendText(Mess.TrimEnd() + "\n");
        }
        public void Show_Output(string Mess)
        {
            Cycle++;
            // Lines prefixed "OUT:" carry cycle results. They are parsed into the table and plots
            // instead of being shown as messages.
            if (Mess.StartsWith("OUT:"))
            {
                MakeOnlineTable(Mess.Substring(4));
                return;
            }
            stpMessage.Children.Add(new TextBlock() { Text = Mess });
            scMessage.ScrollToBottom();
        }
        public int Cycle = 0;
        public void Show_BinOutput(string Mess)
        {
            Cycle++;
            if (Mess.StartsWith("OUT:"))
            {
                MakeOnlineTable(Mess.Substring(4));
                return;
            }
            stpMessage.Children.Add(new TextBlock() { Text = Mess });
            scMessage.ScrollToBottom();
        }
        #endregion
        #region Online Table
        public System.Data.DataTable OnlineTable { get; set; }
        public void InitiateOnlineTable()
        {
            OnlineTable = new System.Data.DataTable();
            OnlineTable.Columns.Add(new System.Data.DataColumn("CYCLE"));
            OnlineTable.Columns.Add(new System.Data.DataColumn("History"));
            OnlineTable.Columns.Add(new System.Data.DataColumn("K_C"));
            OnlineTable.Columns.Add(new System.Data.DataColumn("K_A"));
            OnlineTable.Columns.Add(new System.Data.DataColumn("K_T"));
            OnlineTable.Columns.Add(new System.Data.DataColumn("K_CE1"));
            OnlineTable.Columns.Add(new System.Data.DataColumn("K_CE2"));
            OnlineTable.Columns.Add(new System.Data.DataColumn("K_AE1"));
            OnlineTable.Columns.Add(new System.Data.DataColumn("K_AE2"));
            OnlineTable.Columns.Add(new System.Data.DataColumn("K_TE1"));
            OnlineTable.Columns.Add(new System.Data.DataColumn("K_TE2"));
            OnlineTable.Columns.Add(new System.Data.DataColumn("SIM_AVE1"));
            OnlineTable.Columns.Add(new System.Data.DataColumn("SIM_AVE2"));
            OnlineTable.Columns.Add(new System.Data.DataColumn("WIE_AVE1"));
            OnlineTable.Columns.Add(new System.Data.DataColumn("WIE_AVE2"));
        }
        public void MakeOnlineTable(string text)
        {
            try
            {
                // Time is counted only between rows, so the gap since the last row, or since the
                // run started, is added on. LastTime is reset right after.
                TimeSpan tsp = DateTime.Now - LastTime;
                Duration += tsp.TotalMilliseconds;
                // Elapsed time is kept as a running total of milliseconds and shown as
                // hours:minutes:seconds:milliseconds, each part cut, not rounded. For example,
                // 3725500 ms is shown as 01:02:05:500.
                long ms = (long)Duration;
                txtTime.Text = String.Format("{0:00}:{1:00}:{2:00}:{3:000}", ms / 3600000, ms % 3600000 / 60000, ms % 60000 / 1000, ms % 1000);
                LastTime = DateTime.Now;
                tbTally.IsEnabled = false;
                // A row from the solver is a list of numbers split by spaces or '|'. In order they
                // are cycle, histories, the three per-cycle k values, then pairs of value and
                // deviation that match the columns of OnlineTable and the slots of Keff.
                String[] items = text.Replace('|', ' ').Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                int csi = int.Parse(items[0]);
                // Before cycle INACTIVE_CYCLE+2, only the first five values are stored, so the
                // averaged series start two cycles after the inactive ones. For example, with
                // INACTIVE_CYCLE = 30, cycles 1 to 31 fill Keff[0..4], and from cycle 32 all
                // fifteen lists grow.
                if (csi < Params.General.KCODE.INACTIVE_CYCLE+2)
                {
                    csi = 0;
                }
                // The loop also stops at the number of items, so a short row fills only the
                // leading lists.
                for (int i = 0; i < items.Count() && (i < 5 || csi >= Params.General.KCODE.INACTIVE_CYCLE + 2); i++)
                {
                    Keff[i].Add(double.Parse(items[i], cultureInfo));
                }
                pltKeff.UpdatePlot(Keff);
                // A row that carries the averaged values adds its weighted k(c/a/t) and deviation
                // to the online plot, at the cycles of those rows.
                if (csi >= Params.General.KCODE.INACTIVE_CYCLE + 2 && items.Count() > 14)
                    pltOnline.AddLineOnlineGraph(Keff[0].Skip(Keff[0].Count - Keff[13].Count).ToList(), Keff[13], Keff[14], null, KeffDes[13], Visibility.Visible);
                // The row for the grid is built up step by step. If a later field is missing or
                // cannot be parsed, the inner catch keeps the last anonymous object that did
                // build, so inactive cycles still show cycle, histories and the three k values.
                dynamic item = new { CYCLE = items[0], History = items[1], K_C = double.Parse(items[2], cultureInfo).ToString("E05", cultureInfo), K_A = double.Parse(items[3], cultureInfo).ToString("E05", cultureInfo), K_T = double.Parse(items[4], cultureInfo).ToString("E05", cultureInfo) };
                tbKeff.IsEnabled =tbOnline.IsEnabled= true;
                try
                {
                    item = new { CYCLE = items[0], History = items[1], K_C = double.Parse(items[2], cultureInfo).ToString("E05", cultureInfo), K_A = double.Parse(items[3], cultureInfo).ToString("E05", cultureInfo), K_T = double.Parse(items[4], cultureInfo).ToString("E05", cultureInfo), K_CE1 = double.Parse(items[5], cultureInfo).ToString("E05", cultureInfo), K_CE2 = double.Parse(items[6], cultureInfo).ToString("E05", cultureInfo), K_AE1 = double.Parse(items[7], cultureInfo).ToString("E05", cultureInfo), K_AE2 = double.Parse(items[8], cultureInfo).ToString("E05", cultureInfo), K_TE1 = double.Parse(items[9], cultureInfo).ToString("E05", cultureInfo), K_TE2 = double.Parse(items[10], cultureInfo).ToString("E05", cultureInfo) };
                    try
                    {
                        item = new { CYCLE = items[0], History = items[1], K_C = double.Parse(items[2], cultureInfo).ToString("E05", cultureInfo), K_A = double.Parse(items[3], cultureInfo).ToString("E05", cultureInfo), K_T = double.Parse(items[4], cultureInfo).ToString("E05", cultureInfo), K_CE1 = double.Parse(items[5], cultureInfo).ToString("E05", cultureInfo), K_CE2 = double.Parse(items[6], cultureInfo).ToString("E05", cultureInfo), K_AE1 = double.Parse(items[7], cultureInfo).ToString("E05", cultureInfo), K_AE2 = double.Parse(items[8], cultureInfo).ToString("E05", cultureInfo), K_TE1 = double.Parse(items[9], cultureInfo).ToString("E05", cultureInfo), K_TE2 = double.Parse(items[10], cultureInfo).ToString("E05", cultureInfo), SIM_AVE1 = double.Parse(items[11], cultureInfo).ToString("E05", cultureInfo), SIM_AVE2 = double.Parse(items[12], cultureInfo).ToString("E05", cultureInfo), WIE_AVE1 = double.Parse(items[13], cultureInfo).ToString("E05", cultureInfo), WIE_AVE2 = double.Parse(items[14], cultureInfo).ToString("E05", cultureInfo) };
                    }
                    catch
                    {
                    }
                }
                catch
                {
                }
                // Rows go straight into Items, not into OnlineTable. The grid columns bind to the
                // property names of the anonymous object.
                grdOnline.Items.Add(item);
                if (grdOnline.Items.Count > 0)
                    grdOnline.ScrollIntoView(grdOnline.Items[grdOnline.Items.Count - 1]);
            }
            catch (Exception ex)
            {

            }
        }

        private void grdExecute_Sorting(object sender, DataGridSortingEventArgs e)
        {
            e.Handled = true;
        }

        private void grdExecute_ColumnReordering(object sender, DataGridColumnReorderingEventArgs e)
        {
            e.Cancel = false;
        }

        private void grdExecute_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
        }
        #endregion

        private void RunInput_LostFocus(object sender, RoutedEventArgs e)
        {
            if (sender == txtPower)
            {
                if (txtPower.Value == 0)
                {
                    Xceed.Wpf.Toolkit.MessageBox.Show(Params.General.GetMessage("power"), Params.General.Project, MessageBoxButton.OK, MessageBoxImage.Hand);
                    txtPower.Text = "" + Params.General.POWER;
                    return;
                }
                else
                    Params.General.POWER = txtPower.Value;
            }
            if (sender == txtBinLocation)
                Params.General.BIN = txtBinLocation.Text;
            if (sender == txtBIN_CYCLE)
                Params.General.BIN_CYCLE = txtBIN_CYCLE.Value;
            if (sender == txtNEPBIN)
                Params.General.NEPB = txtNEPBIN.Value;
            if (sender == txtPower)
            {
                if (cmbImpAng.SelectedIndex == 0)
                    Params.General.IMPLICIT = new Params.IMPLICIT() { PARAM = txtRRUP.Value, WEIGT = txtWCUT.Value };
                else
                    Params.General.IMPLICIT = null;
            }
            if (sender == cmbImpAng)
            {
                if (cmbImpAng.SelectedIndex == 0)
                    Params.General.IMPLICIT = new Params.IMPLICIT() { PARAM = txtRRUP.Value, WEIGT = txtWCUT.Value };
                else
                    Params.General.IMPLICIT = null;
            }
            // Roulette and weight cut are only stored while Implicit capture is active.
            if (sender == txtRRUP && Params.General.IMPLICIT != null)
                Params.General.IMPLICIT.PARAM = txtRRUP.Value;
            if (sender == txtWCUT && Params.General.IMPLICIT != null)
                Params.General.IMPLICIT.WEIGT = txtWCUT.Value;
            if (sender == txtInitialkeff)
                Params.General.KCODE.INITIAL_KEFF = txtInitialkeff.Value;
            if (sender == txtIntractiveCycle)
                Params.General.KCODE.INACTIVE_CYCLE = txtIntractiveCycle.Value;
            if (sender == txtTotalCycle)
                Params.General.KCODE.TOTAL_CYCLE = txtTotalCycle.Value;
            if (sender == txtHistory)
                Params.General.KCODE.N_HISTORY = txtHistory.Value;
            if (sender == txtMaxHistory)
                Params.General.KCODE.MAX_HISTORY = txtMaxHistory.Value;
        }

        private void grdSource_Sorting(object sender, DataGridSortingEventArgs e)
        {
            e.Handled = true;
        }

        private void grdSource_ColumnReordering(object sender, DataGridColumnReorderingEventArgs e)
        {
            e.Cancel = true;
        }

        private void btnDeleteSource_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var Ex = grdSource.SelectedIndex;
                Params.General.SOUR.Table.Rows.RemoveAt(Ex);
                UpdateSourceRegion();
            }
            catch
            {
            }
        }

        private void btnNewSource_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var Ex = grdSource.SelectedIndex;
                System.Data.DataRow row = Params.General.SOUR.Table.NewRow();
                row["X"] = 0;
                row["Y"] = 0;
                row["Z"] = 0;
                Params.General.SOUR.Table.Rows.Add(row);
                UpdateSourceRegion();
            }
            catch
            {
            }

        }

        private void btnAddSource_Click(object sender, RoutedEventArgs e)
        {
            // New source points start at the origin, and the grid is rebound to show them.
            Params.General.SOUR.Table.Rows.Add();
            Params.General.SOUR.Table.Rows[Params.General.SOUR.Table.Rows.Count - 1]["X"] = 0;
            Params.General.SOUR.Table.Rows[Params.General.SOUR.Table.Rows.Count - 1]["Y"] = 0;
            Params.General.SOUR.Table.Rows[Params.General.SOUR.Table.Rows.Count - 1]["Z"] = 0;
            grdSource.ItemsSource = Params.General.SOUR.Table.AsDataView();
            UpdateSourceRegion();
        }

        private void txtSourceLocation_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (rdbSourceFile.IsChecked.Value)
            {
                Microsoft.Win32.OpenFileDialog OpenDlg = new Microsoft.Win32.OpenFileDialog();
                OpenDlg.Filter = "Source files (*.src)|*.src";
                OpenDlg.ShowDialog();
                if (OpenDlg.FileName.Trim().Length > 0)
                {
                    txtSourceLocation.Text = OpenDlg.FileName;
                    Params.General.SOUR.Location = OpenDlg.FileName;
                }
            }
        }

        private void grdSource_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
        }
        public void UpdateSourceRegion()
        {
            grdSource.ItemsSource = null; grdSource.ItemsSource = Params.General.SOUR.Table.AsDataView();
        }

        private void rdbSOUR_Checked(object sender, RoutedEventArgs e)
        {
            grdSource.IsEnabled = !rdbSourceFile.IsChecked.Value;
            // IsSrcFile follows the source-file box both ways.
            Params.General.SOUR.IsSrcFile = rdbSourceFile.IsChecked.Value;
        }

        private void btnLoadSource_Click(object sender, RoutedEventArgs e)
        {
            txtSourceLocation_MouseDown(null, null);
        }

        private void grdOnline_ScrollChanged_1(object sender, ScrollChangedEventArgs e)
        {
            #region SCROLL ONLINE
            // The separate group header grid is shifted by the same horizontal scroll as the data
            // grid, so the two stay lined up.
            if (e.HorizontalChange != 0)
                grdHeader.Margin = new Thickness() { Bottom = grdHeader.Margin.Bottom, Left = grdHeader.Margin.Left - e.HorizontalChange, Top = grdHeader.Margin.Top, Right = grdHeader.Margin.Right };
            #endregion
        }

        #region Plotting
        Dictionary<int, bool> KeffPloted;
        private void PlotKeff()
        {
            // Keys are the value slots of each plotted series: 2 to 4 for the per-cycle k values,
            // and 5, 7, 9, 11 and 13 for the averages. Each average has its deviation in the next
            // slot.
            KeffPloted = new Dictionary<int, bool>();
            try
            {
                for (int i = 2; i < 2 + 5 - 2; i++)
                    KeffPloted.Add(i, false);
                for (int i = 5; i <= 13; i += 2)
                    KeffPloted.Add(i, false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        List<string> Kefffilter = new List<string>();

        /// <summary>
        /// A Deviation box's bars carry its description as their tag, so it stays in the filter
        /// while the box is ticked and Filter keeps the bars shown.
        /// </summary>
        private void FilterDeviation(CheckBox chb, string description)
        {
            Kefffilter.Remove(description);
            if (chb.IsChecked.Value)
                Kefffilter.Add(description);
        }
       
        private void chbKeff_Click2(object sender, RoutedEventArgs e)
        {
            try
            {
                var chb = sender as CheckBox;
                // A series can only be plotted after at least one cycle has been received.
                // Otherwise the box is unchecked again.
                if (Keff[2].Count == 0)
                { chb.IsChecked = false; return; }

                // The checkbox Tag matches the series description, and Filter uses it to show only
                // the checked series.
                if (chb.IsChecked.Value)
                    Kefffilter.Add(chb.Tag + "");
                else
                    Kefffilter.Remove(chb.Tag + "");

                var rr = new Random();
                var rColor = System.Windows.Media.Color.FromRgb((byte)0, (byte)70, (byte)255);
                pltKeff.AddLineGraphWithDev(Keff[0], Keff[2],null, new System.Windows.Media.Pen(new System.Windows.Media.SolidColorBrush(rColor), 1), KeffDes[2], System.Windows.Visibility.Visible, chb.IsChecked.Value, 2);

                KeffPloted[2] = true;
                pltKeff.Filter(Kefffilter);
            }
            catch
            {
                (sender as CheckBox).IsChecked = false;
            }
        }

         private void chbKeff_Click3(object sender, RoutedEventArgs e)
        {
            var chb = sender as CheckBox;
            if (Keff[3].Count == 0)
            { chb.IsChecked = false; return; }
            try
            {
                if (chb.IsChecked.Value)
                    Kefffilter.Add(chb.Tag + "");
                else
                    Kefffilter.Remove(chb.Tag + "");

                var rr = new Random();
                var rColor = System.Windows.Media.Color.FromRgb((byte)255, (byte)150, (byte)0);
                pltKeff.AddLineGraphWithDev(Keff[0], Keff[3], null, new System.Windows.Media.Pen(new System.Windows.Media.SolidColorBrush(rColor), 1), KeffDes[3], System.Windows.Visibility.Visible, chb.IsChecked.Value, 3);

                KeffPloted[3] = true;
                pltKeff.Filter(Kefffilter);
            }
            catch
            {
                chb.IsChecked = false;
            }
        }

         private void chbKeff_Click4(object sender, RoutedEventArgs e)
         {
             var chb = sender as CheckBox;
             if (Keff[4].Count == 0)
             { chb.IsChecked = false; return; }

             try
             {
                 if (chb.IsChecked.Value)
                     Kefffilter.Add(chb.Tag + "");
                 else
                     Kefffilter.Remove(chb.Tag + "");

                 var rr = new Random();
                 var rColor = System.Windows.Media.Color.FromRgb((byte)50, (byte)120, (byte)0);
                 pltKeff.AddLineGraphWithDev(Keff[0], Keff[4], null, new System.Windows.Media.Pen(new System.Windows.Media.SolidColorBrush(rColor), 1), KeffDes[4], System.Windows.Visibility.Visible, chb.IsChecked.Value, 4);

                 KeffPloted[4] = true;
                 pltKeff.Filter(Kefffilter);
             }
             catch
             {
                 chb.IsChecked = false;
             }
         }
        #endregion
         public string ProjectLocation { get; set; }
         public string ProjectName { get; set; }

         #region Click Show Error
         private void chbVFError_Click(object sender, RoutedEventArgs e)
         {

         }

         private void chbSFError_Click(object sender, RoutedEventArgs e)
         {

         }

         private void chbSCError_Click(object sender, RoutedEventArgs e)
         {

         }

         private void chbPowerError_Checked(object sender, RoutedEventArgs e)
         {

         }
         #endregion
         private void chbAv_col_Click_1(object sender, RoutedEventArgs e)
         {
             var chb = sender as CheckBox;
             if (Keff[5].Count == 0 || Keff[6].Count == 0)
             { chb.IsChecked = false; return; }
             try
             {


                 if (chb.IsChecked.Value)
                     Kefffilter.Add(chb.Tag + "");
                 else
                     Kefffilter.Remove(chb.Tag + "");
                 var rr = new Random();
                 var rColor = System.Windows.Media.Color.FromRgb((byte)120, (byte)0, (byte)30);
                 // The x values are filtered to cycles >= INACTIVE_CYCLE+2, the same cut
                 // MakeOnlineTable uses when it fills Keff[5..10]. This keeps x and y the same
                 // length.
                 pltKeff.AddLineGraphWithDev(Keff[0].Where(m => m >= Params.General.KCODE.INACTIVE_CYCLE + 2).ToList(), Keff[5], null, new System.Windows.Media.Pen(new System.Windows.Media.SolidColorBrush(rColor), 1), KeffDes[5], System.Windows.Visibility.Visible, chb.IsChecked.Value, 5);

                 pltKeff.ErrorPlot(Keff[0].Where(m => m >= Params.General.KCODE.INACTIVE_CYCLE + 2).ToList(), Keff[5], Keff[6], new System.Windows.Media.SolidColorBrush(rColor), 1.0f, 0.1, 0.2, KeffDes[6], chb.IsChecked.Value);

                 KeffPloted[5] = true;
                 // The deviation box follows the average box and is only usable while the average
                 // is shown.
                 chbAv_col_stdev.IsChecked = chb.IsChecked;
                 chbAv_col_stdev.IsEnabled = chb.IsChecked.Value;
                 chbAv_col_stdev_Click_1(null, null);
                 pltKeff.Filter(Kefffilter);
             }
             catch
             {
                 chb.IsChecked = false;
                 chbAv_col_stdev.IsChecked = chb.IsChecked;
                 chbAv_col_stdev.IsEnabled = chb.IsChecked.Value;

             }
         }

         private void chbAv_col_stdev_Click_1(object sender, RoutedEventArgs e)
         {
             var rColor = System.Windows.Media.Color.FromRgb((byte)120, (byte)0, (byte)30);
             pltKeff.ErrorPlot(Keff[0].Where(m => m >= Params.General.KCODE.INACTIVE_CYCLE + 2).ToList(), Keff[5], Keff[6], new System.Windows.Media.SolidColorBrush(rColor), 1.0f, 0.1, 0.2, KeffDes[6], chbAv_col_stdev.IsChecked.Value);
             FilterDeviation(chbAv_col_stdev, KeffDes[6]);
         }

         private void chbAv_abs_Click_1(object sender, RoutedEventArgs e)
         {
             var chb = sender as CheckBox;
             if (Keff[7].Count == 0 || Keff[8].Count == 0)
             { chb.IsChecked = false; return; }
             try
             {


                 if (chb.IsChecked.Value)
                     Kefffilter.Add(chb.Tag + "");
                 else
                     Kefffilter.Remove(chb.Tag + "");
                 var rr = new Random();
                 var rColor = System.Windows.Media.Color.FromRgb((byte)230, (byte)0, (byte)230);
                 pltKeff.AddLineGraphWithDev(Keff[0].Where(m => m >= Params.General.KCODE.INACTIVE_CYCLE + 2).ToList(), Keff[7], null, new System.Windows.Media.Pen(new System.Windows.Media.SolidColorBrush(rColor), 1), KeffDes[7], System.Windows.Visibility.Visible, chb.IsChecked.Value, 7);

                 pltKeff.ErrorPlot(Keff[0].Where(m => m >= Params.General.KCODE.INACTIVE_CYCLE + 2).ToList(), Keff[7], Keff[8], new System.Windows.Media.SolidColorBrush(rColor), 1.0f, 0.1, 0.2, KeffDes[8], chb.IsChecked.Value);

                 KeffPloted[7] = true;
                 chbAv_abs_stdev.IsChecked = chb.IsChecked;
                 chbAv_abs_stdev.IsEnabled = chb.IsChecked.Value;
                 chbAv_abs_stdev_Click_1(null, null);
                 pltKeff.Filter(Kefffilter);
             }
             catch
             {
                 chb.IsChecked = false;
                 chbAv_abs_stdev.IsChecked = chb.IsChecked;
                 chbAv_abs_stdev.IsEnabled = chb.IsChecked.Value;

             }
         }

         private void chbAv_abs_stdev_Click_1(object sender, RoutedEventArgs e)
         {
             var rColor = System.Windows.Media.Color.FromRgb((byte)230, (byte)0, (byte)230);
             pltKeff.ErrorPlot(Keff[0].Where(m => m >= Params.General.KCODE.INACTIVE_CYCLE + 2).ToList(), Keff[7], Keff[8], new System.Windows.Media.SolidColorBrush(rColor), 1.0f, 0.1, 0.2, KeffDes[8], chbAv_abs_stdev.IsChecked.Value);
             FilterDeviation(chbAv_abs_stdev, KeffDes[8]);
  }

         private void chbAv_track_Click_1(object sender, RoutedEventArgs e)
         {
             var chb = sender as CheckBox;
             if (Keff[9].Count == 0 || Keff[10].Count == 0)
             { chb.IsChecked = false; return; }
             try
             {


                 if (chb.IsChecked.Value)
                     Kefffilter.Add(chb.Tag + "");
                 else
                     Kefffilter.Remove(chb.Tag + "");
                 var rr = new Random();
                 var rColor = System.Windows.Media.Color.FromRgb((byte)0, (byte)150, (byte)0);
                 pltKeff.AddLineGraphWithDev(Keff[0].Where(m => m >= Params.General.KCODE.INACTIVE_CYCLE + 2).ToList(), Keff[9], null, new System.Windows.Media.Pen(new System.Windows.Media.SolidColorBrush(rColor), 1), KeffDes[9], System.Windows.Visibility.Visible, chb.IsChecked.Value, 9);

                 pltKeff.ErrorPlot(Keff[0].Where(m => m >= Params.General.KCODE.INACTIVE_CYCLE + 2).ToList(), Keff[9], Keff[10], new System.Windows.Media.SolidColorBrush(rColor), 1.0f, 0.1, 0.2, KeffDes[10], chb.IsChecked.Value);

                 KeffPloted[9] = true;
                 chbAv_track_stdev.IsChecked = chb.IsChecked;
                 chbAv_track_stdev.IsEnabled = chb.IsChecked.Value;
                 chbAv_track_stdev_Click_1(null, null);
                 pltKeff.Filter(Kefffilter);
             }
             catch
             {
                 chb.IsChecked = false;
                 chbAv_track_stdev.IsChecked = chb.IsChecked;
                 chbAv_track_stdev.IsEnabled = chb.IsChecked.Value;

             }
         }

         private void chbAv_track_stdev_Click_1(object sender, RoutedEventArgs e)
         {
             var rColor = System.Windows.Media.Color.FromRgb((byte)0, (byte)150, (byte)0);
             pltKeff.ErrorPlot(Keff[0].Where(m => m >= Params.General.KCODE.INACTIVE_CYCLE + 2).ToList(), Keff[9], Keff[10], new System.Windows.Media.SolidColorBrush(rColor), 1.0f, 0.1, 0.2, KeffDes[10], chbAv_track_stdev.IsChecked.Value);
             FilterDeviation(chbAv_track_stdev, KeffDes[10]);
         }



         private void chbDev_cat_Click_1(object sender, RoutedEventArgs e)
         {
             var chb = sender as CheckBox;
             if (Keff[11].Count == 0 || Keff[12].Count == 0)
             { chb.IsChecked = false; return; }
             try
             {


                 if (chb.IsChecked.Value)
                     Kefffilter.Add(chb.Tag + "");
                 else
                     Kefffilter.Remove(chb.Tag + "");
                 var rr = new Random();
                 var rColor = System.Windows.Media.Color.FromRgb((byte)200, (byte)0, (byte)55);

                 // The combined estimates are plotted from cycle INACTIVE_CYCLE+4, while the
                 // stored lists start at INACTIVE_CYCLE+2. This cut has to match how many leading
                 // values the solver leaves out of Keff[11..14].
                 pltKeff.AddLineGraphWithDev(Keff[0].Where(m => m >= Params.General.KCODE.INACTIVE_CYCLE + 4).ToList(), Keff[11], null, new System.Windows.Media.Pen(new System.Windows.Media.SolidColorBrush(rColor), 1), KeffDes[11], System.Windows.Visibility.Visible, chb.IsChecked.Value, 11);

                 pltKeff.ErrorPlot(Keff[0].Where(m => m >= Params.General.KCODE.INACTIVE_CYCLE + 4).ToList(), Keff[11], Keff[12], new System.Windows.Media.SolidColorBrush(rColor), 1.0f, 0.1, 0.2, KeffDes[12], chb.IsChecked.Value);

                 KeffPloted[11] = true;
                 chbDev_cat_stdev.IsChecked = chb.IsChecked;
                 chbDev_cat_stdev.IsEnabled = chb.IsChecked.Value;
                 chbDev_cat_stdev_Click_1(null, null);
                 pltKeff.Filter(Kefffilter);
             }
             catch
             {
                 chb.IsChecked = false;
                 chbDev_cat_stdev.IsChecked = false;
                 chbDev_cat_stdev.IsEnabled = false;
             }
         }

         private void btnKeffZoom_Click_1(object sender, RoutedEventArgs e)
         {
             Content = pltKeff;
             ParentGrid = grdKeff;
             ParentGrid.Children.Remove(pltKeff);
             if (OnZoomPlot != null)
                 OnZoomPlot();
         }

         private void btnKeffCapture_Click_1(object sender, RoutedEventArgs e)
         {
             pltKeff.Capture();
         }

         private void chbDev_cat_stdev_Click_1(object sender, RoutedEventArgs e)
         {
             var rColor = System.Windows.Media.Color.FromRgb((byte)200, (byte)0, (byte)55);
             pltKeff.ErrorPlot(Keff[0].Where(m => m >= Params.General.KCODE.INACTIVE_CYCLE + 4).ToList(), Keff[11], Keff[12], new System.Windows.Media.SolidColorBrush(rColor), 1.0f, 0.1, 0.2, KeffDes[12], chbDev_cat_stdev.IsChecked.Value);
             FilterDeviation(chbDev_cat_stdev, KeffDes[12]);
         }

         private void chbDev_wgt_Click_1(object sender, RoutedEventArgs e)
         {
             var chb = sender as CheckBox;
             if (Keff[13].Count == 0 || Keff[14].Count == 0)
             { chb.IsChecked = false; return; }
             try
             {


                 if (chb.IsChecked.Value)
                     Kefffilter.Add(chb.Tag + "");
                 else
                     Kefffilter.Remove(chb.Tag + "");
                 var rr = new Random();
                 var rColor = System.Windows.Media.Color.FromRgb((byte)230, (byte)150, (byte)0);

                 pltKeff.AddLineGraphWithDev(Keff[0].Where(m => m >= Params.General.KCODE.INACTIVE_CYCLE + 4).ToList(), Keff[13], null, new System.Windows.Media.Pen(new System.Windows.Media.SolidColorBrush(rColor), 1), KeffDes[13], System.Windows.Visibility.Visible, chb.IsChecked.Value, 13);

                 pltKeff.ErrorPlot(Keff[0].Where(m => m >= Params.General.KCODE.INACTIVE_CYCLE + 4).ToList(), Keff[13], Keff[14], new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red), 1.0f, 0.1, 0.2, KeffDes[14], chb.IsChecked.Value);

                 KeffPloted[13] = true;
                 chbDev_wgt_stddev.IsChecked = chb.IsChecked;
                 chbDev_wgt_stddev.IsEnabled = chb.IsChecked.Value;
                 chbDev_wgt_stddev_Click_1(null, null);
                 pltKeff.Filter(Kefffilter);
             }
             catch
             {
                 chb.IsChecked = false;
                 chbDev_wgt_stddev.IsChecked = false;
                 chbDev_wgt_stddev.IsEnabled = false;
             }
         }

         private void chbDev_wgt_stddev_Click_1(object sender, RoutedEventArgs e)
         {
             var rColor = System.Windows.Media.Color.FromRgb((byte)230, (byte)150, (byte)0);
             pltKeff.ErrorPlot(Keff[0].Where(m => m >= Params.General.KCODE.INACTIVE_CYCLE + 4).ToList(), Keff[13], Keff[14], new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red), 1.0f, 0.1, 0.2, KeffDes[14], chbDev_wgt_stddev.IsChecked.Value);
             FilterDeviation(chbDev_wgt_stddev, KeffDes[14]);

         }

         private void txtTitle_LostFocus(object sender, RoutedEventArgs e)
         {
             Params.General.TITLE = txtTitle.Text.Trim();
         }

         private void btnRefreshPhysic_Click_1(object sender, RoutedEventArgs e)
         {
             cmbImpAng.SelectedIndex = 0;
             txtNEPBIN.Text = "32";
             txtWCUT.Text = "0.5"; txtRRUP.Text = "0.25";
             // These defaults also replace the stored IMPLICIT settings directly, not only the
             // text fields.
             Params.General.IMPLICIT = new Params.IMPLICIT() { WEIGT = 0.5, PARAM = 0.25 };
             Params.General.NEPB = 32;
         }

         private void btnCKODE_Click_1(object sender, RoutedEventArgs e)
         {
             txtHistory.Text = "5000";
             txtMaxHistory.Text = "300000";
             txtIntractiveCycle.Text = "30";
             txtTotalCycle.Text = "100";
             txtInitialkeff.Text = "1";
             txtPower.Text = "1";
             // The stored KCODE values are written directly here alongside the text fields.
             Params.General.KCODE.INACTIVE_CYCLE = 30;
             Params.General.POWER = 1;
             Params.General.KCODE.INITIAL_KEFF = 1;
             Params.General.KCODE.MAX_HISTORY = 300000;
             Params.General.KCODE.N_HISTORY = 5000;
             Params.General.KCODE.TOTAL_CYCLE = 100;
         }

         private void btnExportMesh_Click(object sender, RoutedEventArgs e)
         {
             try
             {
                 var err = CheckMeshPlot();
                 if (err.Length > 0)
                 {
                     MessageBox.Show(Params.General.GetMessage(err), "MCTRAN", MessageBoxButton.OK);
                     return;
                 }
                 #region Outputing mesh data
                 var ta = Cmb_Tal.SelectedItem as Params.MeshTally;
                 var TALLY_POW = Cmb_Tal.SelectedIndex + 1;
                 if (!rdbTallyValue.IsChecked.Value)
                     TALLY_POW = -1 * (Cmb_Tal.SelectedIndex + 1);
                 var FIRST_INDEX = Cmb_Axs1.SelectedIndex + 1;
                 var SECOND_INDEX = Cmb_Axs2.SelectedIndex + 1;
                 var FIRST_FIXED_INDEX = Cmb_Fix1.SelectedIndex + 1;
                 var FIRST_FIXED_LOC = Cmb_Fix1_Val.SelectedIndex;
                 var SECOND_FIXED_INDEX = Cmb_Fix2.SelectedIndex + 1;
                 var SECOND_FIXED_LOC = Cmb_Fix2_Val.SelectedIndex;
                 // This is the same buffer sizing and native call as the Plot button, so an export
                 // matches what would be plotted.
                 var w = ta[Cmb_Axs1.SelectedIndex].Count + 1; var h = ta[Cmb_Axs2.SelectedIndex].Count + 1;
                 float[,] TallyData = new float[w, h];
                 float[] fg = new float[w],
                     sg = new float[h];

                 Params.FortDLL.GETMSHTAL(ref TALLY_POW, ref FIRST_INDEX, ref SECOND_INDEX, ref FIRST_FIXED_INDEX, ref FIRST_FIXED_LOC, ref SECOND_FIXED_INDEX, ref SECOND_FIXED_LOC, ref fg[0], ref sg[0], ref TallyData[0, 0]);
                 #endregion

                 Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
                 saveFileDialog.InitialDirectory = AppDomain.CurrentDomain.BaseDirectory;
                 saveFileDialog.FileName = ProjectName + "-Export";
                 saveFileDialog.Filter = "Excel Comma Delimited File (csv)|*.csv|Excel File (xlsx)|*.xlsx|Excel 2003 File (xls)|*.xls";
                 saveFileDialog.Title = "Export Project File";

                 if (saveFileDialog.ShowDialog() == true && saveFileDialog.FileName.Length > 0)
                 {
                     String ext = System.IO.Path.GetExtension(saveFileDialog.FileName);
                     if (ext == ".csv")
                     {
                         Params.FileUtility.ExportTally_csv(saveFileDialog.FileName.Trim(), TallyData);
                     }
                     else if (ext == ".txt")
                     {
                         Params.FileUtility.ExportTally_txt(saveFileDialog.FileName.Trim(), TallyData);
                     }
                     else
                     {
                         Params.FileUtility.ExportTally_xlsx(saveFileDialog.FileName.Trim(), TallyData);
                     }
                 }
             }
             catch
             {
             }
         }
         #region Save file Allin
         private void SaveAllTally()
         {
         }
         #endregion

         private void grdOnline_SizeChanged_1(object sender, SizeChangedEventArgs e)
         {
             // Header groups cover data columns 0–1 (cycle), 2–4 (per-cycle k), 5–10 (averages
             // with deviations) and 11–14 (combined estimates).
             grdHeader.Columns[0].Width = grdOnline.Columns[0].ActualWidth + grdOnline.Columns[1].ActualWidth;
             grdHeader.Columns[1].Width = grdOnline.Columns[2].ActualWidth + grdOnline.Columns[3].ActualWidth + grdOnline.Columns[4].ActualWidth;
             grdHeader.Columns[2].Width = grdOnline.Columns[5].ActualWidth + grdOnline.Columns[6].ActualWidth + grdOnline.Columns[7].ActualWidth + grdOnline.Columns[8].ActualWidth + grdOnline.Columns[9].ActualWidth + grdOnline.Columns[10].ActualWidth;
             grdHeader.Columns[3].Width = grdOnline.Columns[11].ActualWidth + grdOnline.Columns[12].ActualWidth + grdOnline.Columns[13].ActualWidth + grdOnline.Columns[14].ActualWidth;
         }

         private void grdOnline_PreviewMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
         {
             grdHeader.Columns[0].Width = grdOnline.Columns[0].ActualWidth + grdOnline.Columns[1].ActualWidth;
             grdHeader.Columns[1].Width = grdOnline.Columns[2].ActualWidth + grdOnline.Columns[3].ActualWidth + grdOnline.Columns[4].ActualWidth;
             grdHeader.Columns[2].Width = grdOnline.Columns[5].ActualWidth + grdOnline.Columns[6].ActualWidth + grdOnline.Columns[7].ActualWidth + grdOnline.Columns[8].ActualWidth + grdOnline.Columns[9].ActualWidth + grdOnline.Columns[10].ActualWidth;
             grdHeader.Columns[3].Width = grdOnline.Columns[11].ActualWidth + grdOnline.Columns[12].ActualWidth + grdOnline.Columns[13].ActualWidth + grdOnline.Columns[14].ActualWidth;
         }
         public bool Running { get; set; }

         private void mnuExportInp_Click(object sender, RoutedEventArgs e)
         {
             Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
             saveFileDialog.InitialDirectory = AppDomain.CurrentDomain.BaseDirectory;
             saveFileDialog.FileName = System.IO.Path.GetFileNameWithoutExtension(Params.General.ProjectName) + "-inp";
             if (saveFileDialog.ShowDialog() == true && saveFileDialog.FileName.Length > 0)
             {
                 try
                 {
                     System.IO.StreamWriter output = new System.IO.StreamWriter(saveFileDialog.FileName);
                     try
                     {
                         String _inp = Params.FileUtility.INPText;
                         if (rdbSourceFile.IsChecked.Value)
                             _inp = _inp + "sour \"" + txtSourceLocation.Text.Trim() + "\"";
                         else
                             _inp = _inp + "\n" + Params.General.SOUR.INP + "\n";

                         // Blank lines and mixed line endings are dropped, so every written line
                         // is a non-empty card.
                         var lines = _inp.Split(new char[] {'\n','\r'},StringSplitOptions.RemoveEmptyEntries);
                         for(int k=0;k<lines.Length;k++)
                             output.WriteLine(lines[k]);
                         output.Close();
                     }
                     catch
                     {
                         output.Close();
                     }

                 }
                 catch
                 {
                 }
             }
         }

         private void mnuType_Click(object sender, RoutedEventArgs e)
         {

         }

         private void mnuExportKeff_Click(object sender, RoutedEventArgs e)
         {
             Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
             saveFileDialog.Filter = "Cycles files (*.CYC)|*.CYC";
             saveFileDialog.InitialDirectory = AppDomain.CurrentDomain.BaseDirectory;
             saveFileDialog.FileName = System.IO.Path.GetFileNameWithoutExtension(Params.General.ProjectName) + "-cycle";
             if (saveFileDialog.ShowDialog() == true && saveFileDialog.FileName.Length > 0)
             {
                 string FILE = saveFileDialog.FileName;
                 int LENL = FILE.Length;
                 Params.FortDLL.PRINTCYCLE(FILE, ref LENL);
             }
         }

         private void mnuExportMess_Click(object sender, RoutedEventArgs e)
         {
             Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
             saveFileDialog.Filter = "Messabe files (*.txt)|*.txt";
             saveFileDialog.InitialDirectory = AppDomain.CurrentDomain.BaseDirectory;
             saveFileDialog.FileName = System.IO.Path.GetFileNameWithoutExtension(Params.General.ProjectName) + "-mess";
             if (saveFileDialog.ShowDialog() == true && saveFileDialog.FileName.Length > 0)
             {
                 try
                 {
                     System.IO.StreamWriter output = new System.IO.StreamWriter(saveFileDialog.FileName);
                     try
                     {
                         for (int k = 0; k < stpMessage.Children.Count; k++)
                             output.WriteLine((stpMessage.Children[k] as TextBlock).Text);
                         output.Close();
                     }
                     catch
                     {
                         output.Close();
                     }

                 }
                 catch
                 {
                 }
             }
         }

         private void mnuExportTally_Click(object sender, RoutedEventArgs e)
         {
             Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
             saveFileDialog.Filter = "Tally files (*.MTA)|*.MTA";
             saveFileDialog.InitialDirectory = AppDomain.CurrentDomain.BaseDirectory;
             saveFileDialog.FileName = System.IO.Path.GetFileNameWithoutExtension(Params.General.ProjectName) + "-mta";
             if (saveFileDialog.ShowDialog() == true && saveFileDialog.FileName.Length > 0)
             {
                 string FILE = saveFileDialog.FileName;
                 int LENL = FILE.Length;
                 Params.FortDLL.PRINTMTAL(FILE, ref LENL);
             }
         }

         private void mnuExportSurBin_Click(object sender, RoutedEventArgs e)
         {
             Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
               saveFileDialog.Filter = "Source files (*.SRC)|*.SRC";
             saveFileDialog.InitialDirectory = AppDomain.CurrentDomain.BaseDirectory;
             saveFileDialog.FileName = System.IO.Path.GetFileNameWithoutExtension(Params.General.ProjectName) + "-src";
             if (saveFileDialog.ShowDialog() == true && saveFileDialog.FileName.Length > 0)
             {
                 string FILE = saveFileDialog.FileName;
                 int LENL = FILE.Length;
                 // LIST 0 writes the source in binary form, and the text export passes 1.
                 int LIST = 0;
                 Params.FortDLL.PRINTSRC(FILE, ref LENL, ref LIST);
             }
         }

         private void mnuExportSurTxt_Click(object sender, RoutedEventArgs e)
         {
             Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
             saveFileDialog.Filter = "Source files (*.SRC)|*.SRC";
             saveFileDialog.InitialDirectory = AppDomain.CurrentDomain.BaseDirectory;
             saveFileDialog.FileName = System.IO.Path.GetFileNameWithoutExtension(Params.General.ProjectName) + "-src";
             if (saveFileDialog.ShowDialog() == true && saveFileDialog.FileName.Length > 0)
             {
                 string FILE = saveFileDialog.FileName;
                 int LENL = FILE.Length;
                 int LIST = 1;
                 Params.FortDLL.PRINTSRC(FILE, ref LENL, ref LIST);
             }
         }

         private void mnuExportBin_Click(object sender, RoutedEventArgs e)
         {
             Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
              saveFileDialog.Filter = "Bin files (*.bin)|*.bin";
             saveFileDialog.InitialDirectory = AppDomain.CurrentDomain.BaseDirectory;
             saveFileDialog.FileName = System.IO.Path.GetFileNameWithoutExtension(Params.General.ProjectName) + "-bin";
             if (saveFileDialog.ShowDialog() == true && saveFileDialog.FileName.Length > 0)
             {
                 string FILE = saveFileDialog.FileName;
                 int LENL = FILE.Length;
                 Params.FortDLL.PRINTBINARY(FILE, ref LENL);
             }
         }

         private void btnLoadBin_Click(object sender, RoutedEventArgs e)
         {
             Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
             saveFileDialog.Filter = "Bin files (*.bin)|*.bin";
             saveFileDialog.ShowDialog();
             if (saveFileDialog.FileName.Trim().Length > 0)
             {
                 txtBinLocation.Text = saveFileDialog.FileName;
                 Params.General.BIN = saveFileDialog.FileName;
                 Params.General.BIN_CYCLE = txtBIN_CYCLE.Value;
             }
         }

         private void txtBinLocation_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
         {
             btnLoadBin_Click(null, null);
         }

         internal void ReadyForOpen()
         {
             // This uses the same rule as after a run: the tally tab needs more than
             // INACTIVE_CYCLE rows and at least one mesh tally.
             if (grdOnline.Items.Count >= Params.General.KCODE.INACTIVE_CYCLE + 1 && Params.General.Meshs.Count > 0)
             {
                 RefreshMesh(true);
                 tbTally.IsEnabled = true;
             }
             tbKeff.IsEnabled=tbOnline.IsEnabled = grdOnline.Items.Count > 0;
         }
    }
}
