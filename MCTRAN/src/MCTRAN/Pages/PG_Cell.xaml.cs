/*
 * Lists the project's cells from Params.General.Cells in the lsvCell view and handles importing,
 * exporting, deleting and creating them, while the actual editing is handed to the host through
 * events. New, edit and duplicate all set EditingCell first and then raise OnCellEditing, so a
 * handler reads EditingCell to learn what to edit. Import and delete change the shared cell list,
 * rebind the view and then raise OnCellChanged. Initiate links each cell to its material and binds
 * the list sorted by Index, and Refresh rebinds it without the material step. Several handlers
 * swallow any exception.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Params;
using ILNumerics;
using Xceed.Wpf.Toolkit;

namespace MCTRAN.Pages
{
    /// <summary>
    /// Interaction logic for PG_Cell.xaml
    /// </summary>
    public partial class PG_Cell : UserControl,DialogInterface
    {
        #region delegates and events

        public delegate void CellChange();
        /// <summary>
        /// Raised after import or delete has changed the shared cell list, so listeners can refresh
        /// their own views.
        /// </summary>
        public event CellChange OnCellChanged;

        public delegate void CellEditing();
        /// <summary>
        /// Raised once EditingCell holds the target, which may be a new cell, a copy, or null when
        /// editing with no selection.
        /// </summary>
        public event CellEditing OnCellEditing;

        public delegate void UniverseOpening();
        public event UniverseOpening OnUniverseOpening;

        #endregion

        #region public members

        /// <summary>
        /// New and duplicated cells put here are not added to Params.General.Cells by this control.
        /// </summary>
        public Cell EditingCell { get; set; }

        #endregion

        #region private members

        private bool IsSaved { get; set; }

        #endregion

        #region public functions

        public PG_Cell( )
        {
            InitializeComponent();
        }

        #endregion

        #region the page control functions

        private void Grid_SizeChanged_1(object sender, SizeChangedEventArgs e)
        {
        }

        private void Page_Loaded_1(object sender, RoutedEventArgs e)
        {
        }


        private void lsvCell_SizeChanged_1(object sender, SizeChangedEventArgs e)
        {
            try
            {
                GridView gridView = lsvCell.View as GridView;
                // Column 5 takes whatever width is left after a fixed 400; for example, a view
                // 1000 wide gives it 600. If the view is not a GridView, has fewer than six
                // columns, or rejects the width, the exception is ignored.
                gridView.Columns[5].Width = e.NewSize.Width - 400;
            }
            catch { }
        }

        private void btnUndoCell_Click(object sender, RoutedEventArgs e)
        {
        }

        public void btnExportCell_Click_1(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog();
            dialog.Filter = "Cell files (*.cel)|*.cel|Excel files (*.xlsx)|*.xlsx";
            dialog.FileName = Params.General.ProjectName + "-Cells";
            bool? dialogResult = dialog.ShowDialog();

            // A cancelled dialog or a blank file name ends the export with nothing written.
            if (dialogResult != true || dialog.FileName.Trim() == "") return;

            // Only a .xlsx extension, in any letter case, goes to the Excel writer; every other
            // name, .cel or not, is written in the cell file format.
            if (System.IO.Path.GetExtension(dialog.FileName.Trim()).ToLower() == ".xlsx") Cell.ExportToExcel(Params.General.Cells, dialog.FileName.Trim());
            else Cell.ExportToFile(Params.General.Cells, dialog.FileName.Trim());
        }

        public void btnImportCell_Click_1(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.Filter = "Cell files (*.cel)|*.cel|Excel files (*.xlsx)|*.xlsx";
            // A cancelled dialog leaves without importing.
            if (dialog.ShowDialog() != true) return;

            Params.General.ImportCell(dialog.FileName);

            // Clearing ItemsSource before assigning the collection again forces the view to reread
            // it. Here the list is bound in its stored order, not sorted by Index as Initiate and
            // Refresh do.
            lsvCell.ItemsSource = null;
            lsvCell.ItemsSource = Params.General.Cells;

            if (this.OnCellChanged != null)
                this.OnCellChanged();
        }

        public void btnDelCell_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only the presence of a selection is checked, but once the user confirms, every
                // selected item is passed to DeleteCell.
                if (lsvCell.SelectedItem != null)
                {
                    MessageBoxResult result = Xceed.Wpf.Toolkit.MessageBox.Show(Params.General.GetMessage("CellDelete"), Params.General.Project, MessageBoxButton.YesNo, MessageBoxImage.Question);

                    if (result == MessageBoxResult.Yes)
                    {
                        foreach (object m in lsvCell.SelectedItems)
                        {
                            Params.General.DeleteCell(m as Cell);
                        }

                        lsvCell.ItemsSource = null;
                        lsvCell.ItemsSource = Params.General.Cells;

                        if (this.OnCellChanged != null)
                            this.OnCellChanged();
                    }
                }
            }
            catch { }
        }

        public void btnEditCell_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                // With no selection, EditingCell becomes null and OnCellEditing still fires, so
                // listeners receive null.
                EditingCell = lsvCell.SelectedItem as Cell;

                if (this.OnCellEditing != null)
                    this.OnCellEditing();
            }
            catch { }
        }

        public void btnNewCell_Click_1(object sender, RoutedEventArgs e)
        {
            EditingCell = new Cell();

            // Picks the smallest positive Index not in use: with cells indexed 1, 2 and 4 the loop
            // stops at 3, and with 1, 2 and 3 it runs out and ends at 4. Count cells cannot fill
            // all of 1 to Count+1, so the result is always unused.
            int index = 1;
            for (; index < Params.General.Cells.Count + 1; index++)
            {
                if (Params.General.Cells.FirstOrDefault(m => m.Index == index) == null)
                {
                    break;
                }
            }
            EditingCell.Index = index;

            if (this.OnCellEditing != null)
                this.OnCellEditing();
        }

        private void lsvCell_MouseDoubleClick_1(object sender, MouseButtonEventArgs e)
        {
            // Reuses the edit button's logic; that handler reads neither the sender nor the event
            // args, so passing null is harmless.
            this.btnEditCell_Click_1(null, null);
        }

        #endregion


        /// <summary>
        /// Links every cell to its Material object through MatIndex, then binds the list sorted by
        /// Index.
        /// </summary>
        internal void Initiate()
        {
            foreach (Cell cell in Params.General.Cells)
            {
                // MatIndex 0 always maps to the vacuum material; any other value is looked up by
                // the material's Index, and gives null when no material has it.
                cell.Material = cell.MatIndex == 0 ? Material.Vaccum : Params.General.Materials.FirstOrDefault(m => m.Index == cell.MatIndex);
            }

            lsvCell.ItemsSource = null;
            lsvCell.ItemsSource = Params.General.Cells.OrderBy(m => m.Index);
        }

        internal void Refresh()
        {
            lsvCell.ItemsSource = null;
            lsvCell.ItemsSource = Params.General.Cells.OrderBy(m => m.Index); ;
        }
        public int EditingCellIndex { get; set; }
        private void txtCellLogicExpr_KeyDown(object sender, KeyEventArgs e)
        {

        }
        private void txtCellLogicExpr_KeyUp_1(object sender, KeyEventArgs e)
        {

        }
        #region DialogInterface Implementation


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

        private void lsvCell_MouseWheel(object sender, MouseWheelEventArgs e)
        {
        }

        private void lsvCell_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void scroll_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Marking the preview event handled keeps the wheel event from reaching the elements
            // beneath, so this area does not scroll by wheel.
            e.Handled = true;
        }

        private void btnUniverse_Click_1(object sender, RoutedEventArgs e)
        {
            if (this.OnUniverseOpening != null)
                this.OnUniverseOpening();
        }

        private void btnDuplicate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                EditingCell = lsvCell.SelectedItem as Cell;
                // The copy is made by a text round trip through ToString and FromString. With no
                // selection this call throws, the catch swallows it, and EditingCell is left null
                // without OnCellEditing firing.
                Cell cell = Cell.FromString(EditingCell.ToString());
                if (EditingCell.Lattice != null)
                {
                    // The lattice goes through the same text round trip, then takes CellFrame and
                    // CellFill directly from the source lattice.
                    cell.Lattice = Lattice.FromString(EditingCell.Lattice.ToString());
                    cell.Lattice.CellFrame = EditingCell.Lattice.CellFrame;
                    cell.Lattice.CellFill = EditingCell.Lattice.CellFill;
                }
                // The material is found by its Index property, as in Initiate; the result is null
                // when no material has that index.
                cell.Material = Params.General.Materials.FirstOrDefault(m => m.Index == cell.MatIndex);

                EditingCell = cell;
                // Uses the same smallest-free-Index search as a new cell, so the copy never keeps
                // the source's Index.
                int index = 1;
                for (; index < Params.General.Cells.Count + 1; index++)
                {
                    if (Params.General.Cells.FirstOrDefault(m => m.Index == index) == null)
                    {
                        break;
                    }
                }
                EditingCell.Index = index;


                if (this.OnCellEditing != null)
                    this.OnCellEditing();

                // The copy counts as an unsaved change to the project even before it is edited.
                Params.General.IsSaved = false;
            }
            catch { }
        }

    }
}
