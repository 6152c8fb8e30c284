/*
 * Lets the user type or load project input text and open it as a project. Text comes from the
 * keyboard, from a text file, or, for ".bin" files, from messages sent back by FortDLL. Each
 * FortDLL callback is moved to the UI thread with Dispatcher.Invoke before it touches the text box
 * or the error buffer. Apply sends the text to FileUtility.OpenProjectText and, on success, raises
 * OnClosed with OpenProject set to true. Holding Ctrl while turning the mouse wheel changes the
 * font size.
 */
using Params;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.IO.Ports;
using System.Linq.Expressions;
using Microsoft.Win32;

namespace MCTRAN.Pages
{
    /// <summary>
    /// Interaction logic for UC_Editor.xaml
    /// </summary>
    public partial class UC_Editor : UserControl, DialogInterface
    {
        /// <summary>
        /// Created once in the constructor and passed to FortDLL.SetupFunction to choose where
        /// library messages go: delIn replaces the text, delIn1 appends to error, and delOut
        /// ignores them.
        /// </summary>
        FortDLL.MyDelegate delIn, delIn1, delOut;
        public UC_Editor()
        {
            InitializeComponent();

            //The event handler delegate for string msg
            this.delIn = new FortDLL.MyDelegate(Input);
            this.delIn1 = new FortDLL.MyDelegate(Input1);
            this.delOut = new FortDLL.MyDelegate(Output);
        }
      
        private void btnClose_Click_1(object sender, RoutedEventArgs e)
        {
            OpenProject = false;
            if (OnClosed != null)
                OnClosed(this);
        }

        /// <summary>
        /// Collects the FortDLL messages routed through Show_Input1 while Apply runs; it is reset
        /// at the start of each Apply.
        /// </summary>
        string error = "";
        private void btnApply_Click_1(object sender, RoutedEventArgs e)
        {
            error = "";
            // From here on, FortDLL messages are appended to error rather than written into the
            // text box.
            FortDLL.SetupFunction(delIn1);
            if (!ReadInput())
            {
                MessageBox.Show(error, General.Project, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                return;
            }

            string content = txt.Text;
            string error1 = "";
            // On failure the reason comes back in error1 and is shown below; the host reads
            // OpenProject after OnClosed to know whether the project opened.
            OpenProject = FileUtility.OpenProjectText(txt.Text, ref error1);

            // With no OnClosed subscriber, a successful open leaves the control showing, with
            // OpenProject true.
            if (OpenProject && OnClosed != null)
            {
                OnClosed(this);
                return;
            }

            if (OpenProject == false)
            {
                MessageBox.Show(error1);
            }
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

        /// <summary>
        /// The getter trims the text, so leading and trailing blank lines are dropped.
        /// </summary>
        public string Text
        {
            get { return txt.Text.Trim(); }
            set { txt.Text = value; }
        }

        public bool OpenProject { get; set; }

        private void btnUpload_Click_1(object sender, RoutedEventArgs e)
        {          
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = "All Files|*.*";
            dlg.ShowDialog();
            // Cancelling the dialog leaves FileName empty, so nothing is loaded.
            if (dlg.FileName.Trim() == "")
                return;

            if (System.IO.Path.GetExtension(dlg.FileName.Trim()) == ".bin")
            {

                // Every ".bin" in the path is removed, not only the extension, so "C:\run\a.bin"
                // becomes "C:\run\a" with len 8. GETINPUT then sends the text back through delIn.
                string str = dlg.FileName.Replace(".bin", "");
                int len = str.Length;
                FortDLL.SetupFunction(delIn);
                FortDLL.READBINARY(str, ref len);
                FortDLL.GETINPUT();
            }
            else
            {
                // Any read error is swallowed and leaves the current text unchanged.
                StreamReader sr = null;
                try
                {
                    sr = new StreamReader(dlg.FileName.Trim());
                    txt.Text = sr.ReadToEnd();
                    sr.Close();
                }
                catch
                {
                    try { sr.Close(); }
                    catch { }
                }
            }
        }

        public void SetOutText(TextBox _Message)
        {
            FortDLL.SetupFunction(delOut);
        }

        public void Input(string mess)
        {
            // Invoke runs Show_Input synchronously on the UI thread, so the caller waits until the
            // text box is updated.
            Dispatcher.Invoke(new FortDLL.MyDelegate(Show_Input), mess);
        }

        public void Input1(string mess)
        {
            Dispatcher.Invoke(new FortDLL.MyDelegate(Show_Input1), mess);
        }

        public void Output(string mess)
        {
            Dispatcher.Invoke(new FortDLL.MyDelegate(Show_Output), mess);
        }

        public void Show_Input(string Mess)
        {
            // Each message replaces the whole text rather than appending to it.
            txt.Text = Mess.TrimEnd() + "\n";
        }

        public void Show_Input1(string Mess)
        {
            error += Mess + "\n";
        }

        public void Show_Output(string Mess)
        {
        }

        public bool ReadInput()
        {
            try
            {
                string str = txt.Text;
                int l = str.Length;
            }
            catch (Exception Err)
            {

            }
            return true;
        }

        private void UserControl_KeyDown_1(object sender, KeyEventArgs e)
        {
            // The KeyDown and KeyUp handlers keep Ctrl current so the wheel handler can check it.
            if(e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
            {
                Ctrl = true;

            }
        }

        public bool Ctrl { get; set; }

        private void UserControl_KeyUp_1(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
            {
                Ctrl = false;

            }
        }

        private void UserControl_MouseWheel_1(object sender, MouseWheelEventArgs e)
        {
           
        }

        private void txt_MouseWheel(object sender, MouseWheelEventArgs e)
        {

        }

        private void txt_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if(Ctrl)
            {
                // Delta is 120 per notch, and integer division turns each notch into a 1-point
                // step, so 12 with Delta -240 gives 10. Deltas smaller than 120 change nothing,
                // and sizes below 1 are rejected.
                double size = txt.FontSize + (e.Delta / 120);
                if (size >= 1)
                    txt.FontSize = size;
                // Marking the event handled stops the text box from also scrolling while Ctrl is
                // held.
                e.Handled = true;
            }
            
        }        
    }
}
