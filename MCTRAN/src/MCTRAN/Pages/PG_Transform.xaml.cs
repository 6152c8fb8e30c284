/*
 * Lists the transforms held in Params.General.Transforms and lets the user create, edit,
 * duplicate, delete, import and export them. New, edit and duplicate only set EditingTransform and
 * raise OnTransformEditing, leaving the editing itself to whoever handles that event. Delete and
 * import change the shared list, rebind the ListView and raise OnTransformChanged. Initiate puts
 * the global transform at position 0, and the edit, delete and duplicate handlers skip the item at
 * that position.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Win32;
using Params;
using System.Linq;

namespace MCTRAN.Pages
{
    public partial class PG_Transform : UserControl
    {
        #region Properties
        /// <summary>
        /// The transform handed to whoever handles OnTransformEditing; btnNew, btnEdit,
        /// btnDuplicate and Refresh set it.
        /// </summary>
        public Transform EditingTransform { get; set; }
        /// <summary>
        /// Refresh treats any value of 0 or more as a position in Params.General.Transforms and
        /// loads EditingTransform from it.
        /// </summary>
        int EditingTransformIndex { get; set; }
        bool IsSaved { get; set; }
        #endregion

        #region Events
        public delegate void TransformChange();
        /// <summary>
        /// Raised after a delete or an import has changed Params.General.Transforms and the list
        /// has been rebound.
        /// </summary>
        public event TransformChange OnTransformChanged;
        public delegate void TransformEditing();
        /// <summary>
        /// Raised once EditingTransform holds the transform to edit, whether it is new, selected or
        /// duplicated.
        /// </summary>
        public event TransformEditing OnTransformEditing;
        #endregion

        #region Constructor
        public PG_Transform()
        {
            InitializeComponent();
        }
        #endregion

        #region Controller
        private void Page_Loaded_1(object sender, RoutedEventArgs e)
        {
        }
        private void lsvTransform_SizeChanged_1(object sender, SizeChangedEventArgs e)
        {
            try
            {
                GridView gridView = lsvTransform.View as GridView;
                // The third column takes the list width minus 300, so a list 800 wide gives it
                // 500; any exception, such as when the view is not a GridView, is swallowed.
                gridView.Columns[2].Width = e.NewSize.Width - 300;
            }
            catch { }
        }
        private void lsvTransform_MouseDoubleClick_1(object sender, MouseButtonEventArgs e)
        {
            // A double-click goes through the edit path; the null sender and arguments are never
            // read there.
            btnEdit_Click(null, null);
        }
        public void btnNew_Click(object sender, RoutedEventArgs e)
        {
            // The name counts the existing transforms, so with three in the list it becomes
            // Transform3; it is not checked for clashes.
            EditingTransform = new Transform() { Name = "Transform" + Params.General.Transforms.Count };
            int i = 1;
            while (i < Params.General.Transforms.Count) if (Params.General.Transforms.FirstOrDefault(m => m.Index == i) == null) break; else i++;
            EditingTransform.Index = i;
            // The new transform is not added to Params.General.Transforms here; only
            // OnTransformEditing is raised.
            if (OnTransformEditing != null) OnTransformEditing();
        }
        public void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Position 0 holds the global transform that Initiate inserts, so it is never
                // opened for editing; btnDel and btnDuplicate use the same guard.
                if (this.lsvTransform.SelectedIndex == 0) return;
                if (this.lsvTransform.SelectedItem != null)
                {
                    EditingTransform = this.lsvTransform.SelectedItem as Params.Transform;
                    if (OnTransformEditing != null) OnTransformEditing();
                }
            }
            catch { }
        }
        public void btnDel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.lsvTransform.SelectedIndex == 0) return;
                if (this.lsvTransform.SelectedItem != null)
                {
                    MessageBoxResult result = Xceed.Wpf.Toolkit.MessageBox.Show(Params.General.GetMessage("TransformDelete"), Params.General.Project, MessageBoxButton.YesNo, MessageBoxImage.Question);
                    if (result == MessageBoxResult.Yes)
                    {
                        // Items with Index 0 are skipped, so the global transform survives even
                        // when a multi-selection that does not start at position 0 includes it.
                        foreach (var x in lsvTransform.SelectedItems)
                            if ((x as Transform).Index != 0)
                                Params.General.DeleteTransform(x as Transform);
                        // Setting ItemsSource to null and then back makes the list rebuild from
                        // the collection; import, Refresh and Initiate use the same pair.
                        lsvTransform.ItemsSource = null;
                        lsvTransform.ItemsSource = Params.General.Transforms;
                        if (OnTransformChanged != null) OnTransformChanged();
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
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = "Transform files (*.trf)|*.trf|Excel files (*.xlsx)|*.xlsx";
            dlg.ShowDialog();
            // The dialog result is not read here: a cancelled dialog leaves FileName empty, and
            // this check catches that.
            if (dlg.FileName.Trim() == "") return;
            Params.General.ImportTransform(dlg.FileName);
            lsvTransform.ItemsSource = null;
            lsvTransform.ItemsSource = Params.General.Transforms;
            if (OnTransformChanged != null) OnTransformChanged();
        }
        public void btnExport_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Filter = "Transform files (*.trf)|*.trf|Excel files (*.xlsx)|*.xlsx";
            dlg.FileName = Params.General.ProjectName + "-Transforms";
            if (dlg.ShowDialog() != true) return;
            // A cancelled dialog keeps the suggested name, so the dialog result is checked above;
            // this check stops an empty name.
            if (dlg.FileName.Trim() == "") return;
            // The .xlsx test ignores case; any other extension, .trf included, goes to
            // ExportToFile.
            if (System.IO.Path.GetExtension(dlg.FileName.Trim()).ToLower() == ".xlsx") Transform.ExportToExcel(Params.General.Transforms, dlg.FileName.Trim());
            else Transform.ExportToFile(Params.General.Transforms, dlg.FileName.Trim());
        }
        private void txta2_TextChanged_1(object sender, TextChangedEventArgs e)
        {

        }
        private void txtTransformChanged(object sender, TextChangedEventArgs e)
        {

        }
        internal void Refresh()
        {
            try
            {
                // A position past the end makes ElementAt throw, which is swallowed and leaves
                // EditingTransform as it was; the list is rebound either way.
                if (EditingTransformIndex >= 0)
                    EditingTransform = Params.General.Transforms.ElementAt(EditingTransformIndex);
            }
            catch { }
            lsvTransform.ItemsSource = null;
            lsvTransform.ItemsSource = Params.General.Transforms;
        }

        /// <summary>
        /// Puts Transform.Global, the identity transform (Index 0) that global surfaces use, at
        /// position 0, so calling this twice adds it a second time.
        /// </summary>
        internal void Initiate()
        {
            Params.General.Transforms.Insert(0, Transform.Global);
            lsvTransform.ItemsSource = null;
            lsvTransform.ItemsSource = Params.General.Transforms;
        }

        #endregion

        private void scroll_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Subtracting Delta makes an upward wheel turn, where Delta is positive and often 120,
            // scroll up, so an offset of 300 becomes 180; Handled stops the inner list from
            // scrolling too.
            scroll.ScrollToVerticalOffset(scroll.VerticalOffset - e.Delta);
            e.Handled = true;
        }

        private void btnDuplicate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.lsvTransform.SelectedIndex == 0) return;
                if (this.lsvTransform.SelectedItem != null)
                {
                    // The round trip through ToString and FromString builds a new object from the
                    // text form, so edits to the copy do not touch the selected transform.
                    Transform tr = Transform.FromString((this.lsvTransform.SelectedItem as Params.Transform).ToString());
                    EditingTransform = tr;
                    int i = 1;
                    while (i < Params.General.Transforms.Count) if (Params.General.Transforms.FirstOrDefault(m => m.Index == i) == null) break; else i++;
                    EditingTransform.Index = i;
                    if (OnTransformEditing != null) OnTransformEditing();
                }
            }
            catch { }
        }
    }
}
