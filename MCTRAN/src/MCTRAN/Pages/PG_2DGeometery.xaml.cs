/*
 * Shows a two-dimensional cut through the geometry that FortDLL computes from the project's input
 * text, and lets the user pan, zoom and read model coordinates under the mouse. On load the
 * trimmed input text goes to FortDLL.LOADSTRINPUT, and text passed back through the registered
 * Input callback is appended to Txt_Input on the UI thread. After Apply, repaint asks
 * FortDLL.GETSECTION for a buffer of material indices sized to the panel. RenderBitmap turns that
 * buffer into colours stored in LastView, and Redraw paints it with optional centre axes. XORG,
 * YORG and PlotScale are the shared view state that the pan, zoom and mouse handlers change, and
 * the Plot flag gates every repaint.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using System.IO;
using Microsoft.Win32;
using ILNumerics;
using Params;
using System.Windows.Input;
using Color = System.Windows.Media.Color;
using MCTRAN.Controls;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Linq;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using LockPixl;
using System.Timers;

namespace MCTRAN.Pages
{
    public partial class PG_2DGeometery : Window
    {
        /// <summary>
        /// Held in a field so the delegate handed to FortDLL.SetupFunction stays referenced for as
        /// long as the window lives.
        /// </summary>
        private FortDLL.MyDelegate del;
        float ZoomFactor = 10; // (from 0.1(strech) to 20 (zoom)
        int XSTP = 1;
        int YSTP = 1;
        /// <summary>
        /// Model coordinates shown at the panel centre; the pan buttons shift them and
        /// panel1_MouseMove adds them back when mapping pixels.
        /// </summary>
        double XORG = 0;
        double YORG = 0;
        double XORG0 = 0;
        double YORG0 = 0;
        /// <summary>
        /// Pixels per model unit: zooming multiplies or divides it by 1.2, and pixel offsets are
        /// divided by it to get model distances.
        /// </summary>
        double PlotScale = 1.0;
        /// <summary>
        /// Stays false until Apply is clicked, and repaint also clears it while it runs, so a
        /// repaint or mouse move reached during DoEvents returns at once.
        /// </summary>
        bool Plot = false;
        /// <summary>
        /// Last rendered section; Paint draws nothing until this has been set.
        /// </summary>
        Bitmap LastView = null;
        TextBox Message;
        public PG_2DGeometery()
        {
            this.InitializeComponent();
            lsvMateial.ItemsSource = General.Materials;
            Title = Path.GetFileNameWithoutExtension(General.ProjectName) + " - MCTRAN";
            del = new FortDLL.MyDelegate(Input);
            FortDLL.SetupFunction(del);
        }

        private void mainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // panel1 raises System.Windows.Forms events, so these handlers are attached in code
            // once the window has loaded.
            panel1.MouseMove += new System.Windows.Forms.MouseEventHandler(this.panel1_MouseMove);
            panel1.Resize += new System.EventHandler(this.panel1_Resize);
            ReadInput();
        }

        public void ReadInput()
        {
            string msg = FileUtility.INPText;
            msg = msg.Trim();
            // The length is taken after trimming, so it matches the string that is actually
            // passed.
            int msg_len = msg.Length;
            FortDLL.LOADSTRINPUT(msg, ref msg_len);
        }

        public void Input(string mess)
        {
            // Invoke blocks the calling thread until Show_Input has appended the text on the
            // window's dispatcher thread.
            this.Dispatcher.Invoke(new FortDLL.MyDelegate(Show_Input), new object[] { mess });
        }
        public void Report(string mess)
        {
        }
        public void Show_Input(string Mess)
        {
            Txt_Input.AppendText(Mess.TrimEnd() + "\n");
        }
        #region Mouse Action
        private void panel1_MouseWheel(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // A negative delta zooms out; any other delta, zero included, zooms in.
            if (e.Delta < 0)
                btnZoomOut_Click_1(null, null);
            else
                btnZoomIn_Click_1(null, null);
        }
        #endregion
        private Bitmap BitmapFromWriteableBitmap(WriteableBitmap writeBmp)
        {
            // The image is encoded as BMP into memory and reloaded as a System.Drawing.Bitmap into
            // LastView; the method itself returns null.
            using (MemoryStream outStream = new MemoryStream())
            {
                BitmapEncoder enc = new BmpBitmapEncoder();
                enc.Frames.Add(BitmapFrame.Create((BitmapSource)writeBmp));
                enc.Save(outStream);
                LastView = new System.Drawing.Bitmap(outStream);
            }
            return null;
        }
        #region Draw
        public void Redraw()
        {
            // Draws straight onto the panel surface; the green lines cross at the panel centre,
            // which is the point XORG, YORG.
            System.Drawing.Graphics g = panel1.CreateGraphics();
            g.SmoothingMode = SmoothingMode.HighSpeed;
            g.PixelOffsetMode = PixelOffsetMode.HighSpeed;
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.Low;
            g.CompositingQuality = CompositingQuality.HighSpeed;
            g.DrawImage(LastView, 0, 0);
            if ((bool)chbGrid.IsChecked)
            {
                System.Drawing.Pen X = new System.Drawing.Pen(System.Drawing.Brushes.Green, 2);
                g.DrawLine(X, 0, panel1.Height / 2, panel1.Width, panel1.Height / 2);
                g.DrawLine(X, panel1.Width / 2, 0, panel1.Width / 2, panel1.Height);
            }
        }
        #endregion
        #region RenderBitmap
        /// <summary>
        /// BITMAP is read row by row, so pixel (x, z) is element z*PlotWidth + x; with a width of
        /// 400, pixel (3, 2) is element 803. A value of -1 gives black, and any other value is a
        /// position in General.Materials whose colour is copied as opaque RGB.
        /// </summary>
        public Bitmap RenderBitmap(int PlotWidth, int PlotHeight, int[] BITMAP)
        {
            Bitmap bmp = new Bitmap(PlotWidth, PlotHeight);
            LockBitmap lbmp = new LockBitmap(bmp);
            int Ind;
            int ID = 0;
            int x, z;
            lbmp.LockBits();

            for (z = 0; z < PlotHeight; z++)
            {
                for (x = 0; x < PlotWidth; x++)
                {
                    Ind = BITMAP[ID];
                    if (Ind != -1)
                    {
                        Color color = General.Materials.ElementAt(Ind).MaterialColor.Color;
                        System.Drawing.Color val2 = System.Drawing.Color.FromArgb(color.R, General.Materials.ElementAt(Ind).MaterialColor.Color.G, General.Materials.ElementAt(Ind).MaterialColor.Color.B);
                        lbmp.SetPixel32(x, z, val2);
                    }
                    else
                        lbmp.SetPixel32(x, z, System.Drawing.Color.Black);
                    ID += 1;
                }
            }
            // Pixel writes are copied back into bmp only when the bits are unlocked, so this must
            // come before the return.
            lbmp.UnlockBits();
            return bmp;
        }
        #endregion
        #region Mouse
        private void panel1_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (!Plot) return;
            panel1.Focus();
            // Screen y grows downward, so Y is flipped. With a width of 800, e.X of 500, PlotScale
            // 2 and XORG 10: (500 - 400) / 2 + 10 = 60.
            double X = (e.X - (double)panel1.Width * 0.5) / PlotScale + XORG;
            double Y = (panel1.Height * 0.5 - e.Y) / PlotScale + YORG;
            double x = 0, y = 0, z = 0;
            double cs;
            if (!double.TryParse(txtCS.Text, out cs)) return;
            // The selected plan fixes one axis at the cut value cs and maps the screen axes to the
            // other two, in the same order as the labels set in cmbPlan_SelectionChanged.
            switch (cmbPlan.SelectedIndex)
            {
                case 0:
                    x = cs; y = X; z = Y;
                    break;
                case 1:
                    x = X; y = cs; z = Y;
                    break;
                case 2:
                    x = X; y = Y; z = cs;
                    break;
            }
            Lbl_pos_x.Text = x.ToString("G5");
            Lbl_pos_y.Text = y.ToString("G5");
            Lbl_pos_z.Text = z.ToString("G5");
        }
        #endregion

        private void panel1_Resize(object sender, EventArgs e)
        {
        }

        #region Paint
        private void panel1_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            if (LastView != null)
                Redraw();
        }
        #endregion
        #region Buttons
        private void btnApply_Click(object sender, RoutedEventArgs re)
        {
            Plot = true;
            chbGrid.IsEnabled = true;
            // Paint is hooked once, so the section is redrawn whenever the panel repaints.
            panel1.Paint -= new System.Windows.Forms.PaintEventHandler(this.panel1_Paint);
            panel1.Paint += new System.Windows.Forms.PaintEventHandler(this.panel1_Paint);
            repaint();
        }
        public void DoEvents()
        {
            // Queuing an empty action at Background priority returns only after the dispatcher has
            // handled the work it had pending at higher priority.
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                                                  new System.Action(delegate { }));
        }
        public void repaint()
        {
            if (!Plot) return;
            try
            {
                // Cleared before DoEvents so that handlers run during it cannot start a second
                // repaint; the finally block sets it back even when something fails.
                Plot = false;
                DoEvents();
                int PlotWidth, PlotHeight;
                PlotWidth = panel1.Width;
                PlotHeight = panel1.Height;
                // The buffer holds (W+1)*(H+1) entries, which is more than the W*H that
                // RenderBitmap reads.
                int sz = (PlotWidth + 1) * (PlotHeight + 1);
                int[] BITMAP = new int[sz];
                // The combo index is zero-based, while GETSECTION receives the plan as 1, 2 or 3.
                int Plan = cmbPlan.SelectedIndex + 1;
                // Text that cannot be converted throws here; the outer catch swallows it and the
                // previous picture stays in place.
                double CS = Convert.ToDouble(txtCS.Text);
                try
                {
                    // The width and height are passed by reference, so RenderBitmap uses their
                    // values after the call; the buffer is passed as a reference to its first
                    // element.
                    FortDLL.GETSECTION(ref XORG, ref YORG, ref PlotWidth, ref PlotHeight,
                                       ref XSTP, ref YSTP, ref PlotScale, ref Plan, ref CS, ref BITMAP[0]);
   
                    LastView = RenderBitmap(PlotWidth, PlotHeight, BITMAP);
                }
                catch (Exception) { throw; }
                Redraw();
            }
            catch { }
            finally
            {
                Plot = true;
            }
        }
        #endregion

        public void SetText(TextBox _Message)
        {
            Message = _Message;
            // Registers the same delegate with FortDLL again.
            FortDLL.SetupFunction(del);
        }

        private void btnRight_Click(object sender, EventArgs e)
        {
            // Each pan moves the view by 100 pixels' worth of model units; at PlotScale 2 that is
            // 50 units.
            XORG = XORG - 100 / PlotScale;
            Txt_XOrg.Text = XORG.ToString();
            repaint();
        }

        private void btnLeft_Click(object sender, EventArgs e)
        {
            XORG = XORG + 100 / PlotScale;
            Txt_XOrg.Text = XORG.ToString();
            repaint();
        }

        private void btnUp_Click(object sender, EventArgs e)
        {
            YORG = YORG - 100 / PlotScale;
            Txt_YOrg.Text = YORG.ToString();
            repaint();
        }

        private void btnDown_Click(object sender, EventArgs e)
        {
            YORG = YORG + 100 / PlotScale;
            Txt_YOrg.Text = YORG.ToString();
            repaint();
        }
        #region Zoom
        private void btnZoomIn_Click_1(object sender, RoutedEventArgs e)
        {
            // Zooming in twice from 1.0 gives 1.44, and zooming out reverses this exactly, apart
            // from rounding.
            PlotScale = PlotScale * 1.2;
            Txt_Zoom.Text = PlotScale.ToString();
            repaint();
        }

        private void btnZoomOut_Click_1(object sender, RoutedEventArgs e)
        {
            PlotScale = PlotScale / 1.2;
            Txt_Zoom.Text = PlotScale.ToString();
            repaint();
        }
        #endregion

        private void Txt_Zoom_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter commits the typed scale in the same way that leaving the box does.
            if (e.Key == Key.Return)
            {
                Txt_Zoom_LostFocus(sender, e);
            }
        }

        private void Txt_Zoom_LostFocus(object sender, RoutedEventArgs e)
        {
            double sc;
            // The check !(sc > 0) rejects zero, negative values and NaN; an unchanged scale skips
            // the repaint.
            if (!double.TryParse(Txt_Zoom.Text, out sc) || !(sc > 0)) return;
            if (sc != PlotScale)
            {
                PlotScale = sc;
                repaint();
            }
        }

        private void chbGrid_Click(object sender, RoutedEventArgs e)
        {
            Redraw();
        }

        private void cmbPlan_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // These are labels for the horizontal and vertical screen axes under each plan.
            if (cmbPlan.SelectedIndex == 0)
            { txtS.Text = "Y"; txtT.Text = "Z"; }
            if (cmbPlan.SelectedIndex == 1)
            { txtS.Text = "X"; txtT.Text = "Z"; }
            if (cmbPlan.SelectedIndex == 2)
            { txtS.Text = "X"; txtT.Text = "Y"; }
            try
            {
                // The origin goes back to zero whenever the plan changes, but nothing is repainted
                // until the next repaint call.
                XORG = 0;
                YORG = 0;
                Txt_XOrg.Value = 0;
                Txt_YOrg.Value = 0;
            }
            catch (Exception) { }
        }

        private void btnCapture_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.InitialDirectory = AppDomain.CurrentDomain.BaseDirectory;
                saveFileDialog.FileName = "lat";
                saveFileDialog.Filter = "Png Files|*.png";
                saveFileDialog.Title = "Save Image";
                // ShowDialog returns a nullable bool. What gets saved is LastView, the last
                // rendered section without the grid lines, and any error is swallowed.
                if (saveFileDialog.ShowDialog().Value == true)
                {
                    using (Bitmap tmpbmp = new System.Drawing.Bitmap(panel1.Width, panel1.Height))
                    {
                        LastView.Save(saveFileDialog.FileName, System.Drawing.Imaging.ImageFormat.Png);
                    }
                }
            }
            catch { }
        }

        private void Txt_XOrg_LostFocus(object sender, RoutedEventArgs e)
        {
            // Both origin boxes are read when the X box loses focus; the new origin is used from
            // the next repaint onward.
            XORG = Txt_XOrg.Value;
            YORG = Txt_YOrg.Value;
        }

        private void mainWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        private void wfFlux_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // repaint reads panel1.Width and Height, so the section is recomputed at the host's
            // new size.
            repaint();
        }

    }
}
