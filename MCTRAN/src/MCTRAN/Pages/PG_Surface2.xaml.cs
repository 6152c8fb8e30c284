/*
 * Lists the project's surfaces and lets the user create, edit, duplicate, delete, import and
 * export them, with all data kept in the shared list Params.General.Surfaces. The page does not
 * edit surfaces itself: New, Edit and Duplicate put the target in EditingSurface and raise
 * OnSurfaceEditing, while Delete and Import change the list and raise OnSurfaceChanged. After each
 * change the ListView is rebound by clearing and resetting ItemsSource. A one-shot timer closes
 * the tooltip that a click on the list opens.
 */
using ILNumerics;
using ILNumerics.Drawing;
using ILNumerics.Drawing.Plotting;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Xceed.Wpf.Toolkit;
using TextBlock = System.Windows.Controls.TextBlock;

namespace MCTRAN.Pages
{
    /// <summary>
    /// Interaction logic for PG_Surface2.xaml
    /// </summary>
    public partial class PG_Surface2 : UserControl, DialogInterface
    {
        public delegate void SurfaceChange();
        /// <summary>
        /// Raised after surfaces are deleted or imported, so listeners can react to the new
        /// contents of Params.General.Surfaces.
        /// </summary>
        public event SurfaceChange OnSurfaceChanged;

        public delegate void SurfaceEditing();
        /// <summary>
        /// Raised when EditingSurface has been set to a surface to edit; listeners read the
        /// property rather than receiving an argument.
        /// </summary>
        public event SurfaceEditing OnSurfaceEditing;

        private ILPlotCube plot { get; set; }
        public Params.Surface EditingSurface { get; set; }
        /// <summary>
        /// Created with infinite due time and period, so it never fires until Change schedules a
        /// single callback.
        /// </summary>
        private Timer timer;

        private int EditingSurfaceIndex { get; set; }
        private bool IsSaved { get; set; }
        public PG_Surface2()
        {
            InitializeComponent();
            // Starts each page instance with an empty shared surface list, replacing any list
            // already held by Params.General.
            Params.General.Surfaces = new System.Collections.Generic.List<Params.Surface>();

            timer = new Timer(ToolTipClosingBack, null, System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
        }

        private void ToolTipClosingBack(object state)
        {
            // The timer callback runs on a thread-pool thread, so closing the WPF tooltip must be
            // marshalled to the page's dispatcher thread.
            this.Dispatcher.Invoke(new Action(() =>
            {
                tlpList.IsOpen = false;
            }));
        }

        private void Page_Loaded_1(object sender, RoutedEventArgs e)
        {
        }

        private void lsvSurface_SizeChanged_1(object sender, SizeChangedEventArgs e)
        {
            try
            {
                var grid = lsvSurface.View as GridView;

                // The fifth column takes the width left over after 400 pixels. Any exception, for
                // example when the view is not a GridView with at least five columns, is ignored.
                grid.Columns[4].Width = e.NewSize.Width - 400;
            }
            catch { }
        }

        private void lsvSurface_MouseDoubleClick_1(object sender, MouseButtonEventArgs e)
        {
            btnEdit_Click(null, null);
        }
        private void LoadSurfaces()
        {
            // Params.General.Surfaces is a plain List, so the ListView only picks up changes when
            // ItemsSource is cleared and set again.
            lsvSurface.ItemsSource = null;
            lsvSurface.ItemsSource = Params.General.Surfaces;
        }
        public void btnNew_Click(object sender, RoutedEventArgs e)
        {
            // The new surface is not added to Params.General.Surfaces here; subscribers to
            // OnSurfaceEditing get it through EditingSurface.
            EditingSurface = new Params.SRF_P(0, 0, 0, 0);
            var i = 1;
            var ind = $"{i}";
            // Finds the smallest positive integer not yet used as an index. With indices
            // "1","2","4" the search stops at 3. With "1","2","3" the loop runs out and i ends at
            // Count + 1, giving "4".
            for (; i < Params.General.Surfaces.Count + 1; i++)
            {
                ind = $"{i}";
                if (Params.General.Surfaces.FirstOrDefault(m => m.Index == ind) == null)
                {
                    break;
                }
            }
            EditingSurface.Index = $"{i}";
            OnSurfaceEditing?.Invoke();
        }

        public void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (lsvSurface.SelectedItem != null)
                {
                    // EditingSurface refers to the listed object itself, not a copy. Surfaces
                    // whose index contains a dot are never passed on for editing.
                    EditingSurface = lsvSurface.SelectedItem as Params.Surface;
                    if (EditingSurface.Index.Contains(".")) return;
                    OnSurfaceEditing?.Invoke();
                }
            }
            catch { }
        }

        public void btnDel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (lsvSurface.SelectedItem != null)
                {
                    var dr = Xceed.Wpf.Toolkit.MessageBox.Show(Params.General.GetMessage("SurfaceDelete"), Params.General.Project, MessageBoxButton.YesNo, MessageBoxImage.Question);
                    if (dr == MessageBoxResult.Yes)
                    {
                        // One confirmation covers every selected surface. Dotted indices are
                        // skipped here too, so those surfaces stay in the list.
                        foreach (var item in lsvSurface.SelectedItems)
                        {
                            if (!(item as Params.Surface).Index.Contains("."))
                            {
                                Params.General.DeleteSurface(item as Params.Surface);
                            }
                        }
                        lsvSurface.ItemsSource = null;
                        lsvSurface.ItemsSource = Params.General.Surfaces;
                        OnSurfaceChanged?.Invoke();
                    }
                }
            }
            catch { }
        }

        private void txtName_MouseDown_1(object sender, MouseButtonEventArgs e)
        {
        }

        public void btnImport_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new System.Windows.Forms.OpenFileDialog();
            dlg.Filter = "Surface files (*.srf)|*.srf|Excel files (*.xlsx)|*.xlsx";
            // The dialog result is ignored; a cancelled dialog leaves FileName empty, which the
            // next line handles.
            dlg.ShowDialog();
            if (dlg.FileName.Trim() == "") return;
            Params.General.ImportSurface(dlg.FileName);
            lsvSurface.ItemsSource = null;
            lsvSurface.ItemsSource = Params.General.Surfaces;
            OnSurfaceChanged?.Invoke();
        }

        public void btnExport_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new System.Windows.Forms.SaveFileDialog();
            dlg.Filter = "Surface files (*.srf)|*.srf|Excel files (*.xlsx)|*.xlsx";
            dlg.FileName = Params.General.ProjectName + "-Surfaces";
            if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;
            if (dlg.FileName.Trim() == "") return;
            // Only an .xlsx extension selects Excel output; every other name, whatever its
            // extension, is written in the surface file format.
            if (System.IO.Path.GetExtension(dlg.FileName.Trim()).ToLower() == ".xlsx") Params.Surface.ExportToExcel(Params.General.Surfaces, dlg.FileName.Trim());
            else Params.Surface.ExportToFile(Params.General.Surfaces, dlg.FileName.Trim());
        }


        private void btnSave_KeyUp_1(object sender, KeyEventArgs e)
        {

        }

        internal void Refresh()
        {
            lsvSurface.ItemsSource = null;
            lsvSurface.ItemsSource = Params.General.Surfaces;
        }
        internal void Initiate()
        {
            Params.General.SrfIndex = new List<int>();
            foreach (var srf in Params.General.Surfaces)
            {
                // A TransformIndex of 0 means the surface uses the global transform.
                srf.Transform = (srf.TransformIndex == 0) ? Params.Transform.Global : srf.Transform;
                // SrfIndex is rebuilt from the integer indices only. A non-dotted index that is
                // not an integer makes int.Parse throw, which stops this method.
                if (!srf.Index.Contains(".")) Params.General.SrfIndex.Add(int.Parse(srf.Index));
            }
            lsvSurface.ItemsSource = null;
            lsvSurface.ItemsSource = Params.General.Surfaces;
        }

        public bool Apply()
        {
            // Always returns false.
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

        private void lsvSurface_MouseMove(object sender, MouseEventArgs e)
        {

        }


        private void lsvSurface_MouseDown(object sender, MouseButtonEventArgs e)
        {

        }

        private void lsvSurface_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void lsvSurface_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // This runs in the preview phase, so SelectedItem is the selection as it was before
            // this click is handled.
            if (lsvSurface.SelectedItem != null)
            {
                var srf = lsvSurface.SelectedItem as Params.Surface;
                (tlpList.Content as TextBlock).Text = srf.Text;

                tlpList.IsOpen = true;
                // Each click reschedules the single close callback, so the tooltip stays open
                // until 2000 ms after the last click.
                timer.Change(2000, Timeout.Infinite);
            }
        }

        private void scroll_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Marking the wheel event handled stops it from reaching the elements below, so the
            // wheel does not scroll them.
            e.Handled = true;
        }

        private void btnDuplicate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (lsvSurface.SelectedItem != null)
                {
                    EditingSurface = lsvSurface.SelectedItem as Params.Surface;
                    // Round-tripping through the text form gives a separate Surface object, so
                    // editing the copy does not change the selected one.
                    var tmp = Params.Surface.FromString(EditingSurface.ToString());
                    // Links the copy to the shared transform with the same Index in
                    // Params.General.Transforms; if none matches, Transform becomes null.
                    tmp.Transform = Params.General.Transforms.FirstOrDefault(m => m.Index == EditingSurface.Transform.Index);
                    EditingSurface = tmp;
                    var i = 1;
                    var ind = $"{i}";
                    // Uses the same free-index search as btnNew_Click, so the duplicate gets the
                    // lowest unused integer index.
                    for (; i < Params.General.Surfaces.Count + 1; i++)
                    {
                        ind = $"{i}";
                        if (Params.General.Surfaces.FirstOrDefault(m => m.Index == ind) == null)
                        {
                            break;
                        }
                    }
                    EditingSurface.Index = $"{i}";
                    if (EditingSurface.Index.Contains(".")) return;
                    OnSurfaceEditing?.Invoke();
                }
            }
            catch { }
        }
    }
}
