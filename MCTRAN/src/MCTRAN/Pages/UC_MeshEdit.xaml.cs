/*
 * Edits one mesh tally in a WPF panel. LoadMesh copies a mesh's name, index, transform, type
 * selections and dimension flags into the controls, and binds its Tally table to a grid whose
 * columns are built in the constructor. Editing a cell in a grid row ticks the dimension checkbox
 * for that row. The Apply button writes the controls back into the same mesh object, marks the
 * settings unsaved, adds the mesh to the global list if it is missing and raises OnClosed. Refresh
 * and Cancel roll the table back with RejectChanges, so LoadMesh must run before any button is
 * used.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using MCTRAN.Controls;
using System.Data;

namespace MCTRAN.Pages
{
    /// <summary>
    /// UC_MeshEdit.xaml の相互作用ロジック
    /// </summary>
    public partial class UC_MeshEdit : UserControl, DialogInterface
    {
        /// <summary>
        /// The mesh being edited, stored by LoadMesh; Apply changes this object in place, so any
        /// list already holding it sees the new values.
        /// </summary>
        Params.MeshTally EditingMesh;
        Params.MeshTally prevMesh;
        public UC_MeshEdit()
        {
            InitializeComponent();
            // Columns are built in code: one "Initial" column, then 28 pairs of n{i} and UB{i+1},
            // which makes 57 columns; i=0 gives n0 and UB1, and i=27 gives n27 and UB28.
            DataGridTextColumn c = new DataGridTextColumn();
            c.Binding = new Binding("Initial");
            c.Header = "Initial";
            c.MinWidth = 45;
            c.Width = 45;
            this.grdTally.Columns.Add(c);

            for (int i = 0; i < 28; i++)
            {
                c = new DataGridTextColumn();
                var cheader = new LegendreCHeader();
                c.Binding = new Binding("n" + i);
                cheader.F = "n";
                cheader.X = "" + i;
                cheader.LV = false;
                cheader.CV = false;
                c.Header = cheader;
                c.MinWidth = 45;
                c.Width = 45;
                this.grdTally.Columns.Add(c);


                c = new DataGridTextColumn();
                c.Binding = new Binding("UB" + (i+1));
                cheader = new LegendreCHeader();
                cheader.F = "UB";
                cheader.X = "" + (i + 1);
                cheader.LV = false;
                cheader.CV = false;
                c.Header = cheader;
                c.MinWidth = 45;
                c.Width = 45;
                this.grdTally.Columns.Add(c);
            }
        }

        public void LoadMesh(Params.MeshTally mesh)
        {
            this.txtTitle.Text = mesh.Name;
            this.txtIndex.Text = "" + mesh.Index;
            // Clearing ItemsSource before setting it again makes the combo rebuild from the
            // Transforms list even when it is the same collection object.
            this.cmbTransform.ItemsSource = null;
            this.cmbTransform.ItemsSource = Params.General.Transforms;
            this.cmbTransform.SelectedItem = mesh.Transform;
            // The combo indices are the enum values cast to int, so item order must follow the
            // enum's declaration order; Apply casts the indices back the same way.
            this.cmbTallyType.SelectedIndex = (int)mesh.MeshTallyType;
            this.cmbMeshTallyType.SelectedIndex = (int)mesh.MeshType;
            // Committing the table here makes it the baseline that later RejectChanges calls from
            // Refresh or Cancel return to.
            mesh.Tally.AcceptChanges();

            this.grdTally.ItemsSource = null;
            this.grdTally.ItemsSource = mesh.Tally.AsDataView();

            chbDim1.IsChecked = mesh.Dim[0];
            chbDim2.IsChecked = mesh.Dim[1];
            chbDim3.IsChecked = mesh.Dim[2];
            chbDim4.IsChecked = mesh.Dim[3];

            EditingMesh = mesh;
        }

        private void grdTally_LoadingRow_1(object sender, DataGridRowEventArgs e)
        {
            try
            {
                // The header depends on row position: rows 0, 1 and 2 read X, Y and Z, and every
                // later row reads E; any exception from this is swallowed.
                switch (e.Row.GetIndex())
                {
                    case 0:
                        e.Row.Header = " X ";
                        break;
                    case 1:
                        e.Row.Header = " Y ";
                        break;
                    case 2:
                        e.Row.Header = " Z ";
                        break;
                    default:
                        e.Row.Header = " E ";
                        break;

                }
            }
            catch
            {

            }
        }

        private void grdTally_Sorting_1(object sender, DataGridSortingEventArgs e)
        {
            // Marking the sort handled stops sorting, which keeps row order fixed; the headers and
            // the dimension checkboxes depend on that order.
            e.Handled = true;

        }

        private void grdTally_ColumnReordering_1(object sender, DataGridColumnReorderingEventArgs e)
        {
            // Column reordering is always cancelled, so the n/UB columns keep the order they were
            // built in.
            e.Cancel = true;
        }

        private void grdTally_RowEditEnding_1(object sender, DataGridRowEditEndingEventArgs e)
        {
           
        }

        private void grdTally_CellEditEnding_1(object sender, DataGridCellEditEndingEventArgs e)
        {
            // The edited row picks the checkbox to tick: row 1 ticks chbDim2, and rows 3 and up
            // all tick chbDim4; boxes are only ever set, never cleared.
            switch (e.Row.GetIndex())
            {
                case 0:
                    chbDim1.IsChecked = true;
                    break;
            case 1:
                chbDim2.IsChecked = true;
                    break;
            case 2:
                chbDim3.IsChecked = true;
                    break;
                default:
                    chbDim4.IsChecked = true;
                    break;

            }
        }

        private void grdTally_BeginningEdit_1(object sender, DataGridBeginningEditEventArgs e)
        {

        }

        private void btnApply_Click_1(object sender, RoutedEventArgs e)
        {
            // An empty or non-numeric index leaves the mesh and its table untouched.
            int meshIndex;
            if (!int.TryParse(txtIndex.Text, out meshIndex)) return;
            // Commits the grid edits made since the last load, so a later Cancel or Refresh no
            // longer reverts them.
            EditingMesh.Tally.AcceptChanges();
            // A result of -1 means the mesh is not yet in the global list; it is appended only
            // after all its fields are written.
            var index = Params.General.Meshs.IndexOf(
                            EditingMesh);

            EditingMesh.Dim[0] = chbDim1.IsChecked.Value;
            EditingMesh.Dim[1] = chbDim2.IsChecked.Value;
            EditingMesh.Dim[2] = chbDim3.IsChecked.Value;
            EditingMesh.Dim[3] = chbDim4.IsChecked.Value;

            EditingMesh.Name = txtTitle.Text;
            EditingMesh.Index = meshIndex;
            EditingMesh.Transform = cmbTransform.SelectedItem as Params.Transform;
            EditingMesh.MeshType = (Params.MeshType)(cmbMeshTallyType.SelectedIndex);
            EditingMesh.MeshTallyType = (Params.MeshTallyType)cmbTallyType.SelectedIndex;
            Params.General.IsSaved = false;
            if (index < 0)
            {
                Params.General.Meshs.Add(EditingMesh);
            }
            // Closed listeners receive this panel; unlike Cancel, Apply leaves the panel visible.
            if (ex != null)
            {
                ex(this);
            }
        }

        private void btnRefresh_Click_1(object sender, RoutedEventArgs e)
        {
            // Table edits are rolled back first, then LoadMesh refills every control from the
            // stored mesh, which also discards control changes that were not applied.
            EditingMesh.Tally.RejectChanges();
            LoadMesh(EditingMesh);
        }

        private void btnCancel_Click_1(object sender, RoutedEventArgs e)
        {
            // Closed listeners are told before the panel hides itself; the mesh fields are left
            // as they are, and the row edits made since the last Apply are discarded.
            Cancel();
            if (ex != null)
            {
                ex(this);
            }
            this.Visibility = System.Windows.Visibility.Collapsed;
        }



        /// <summary>
        /// Reports success without reading the controls; the write-back happens in the Apply button
        /// handler.
        /// </summary>
        public bool Apply()
        {
            return true;
        }

        public void Open(System.Windows.Controls.Border dialog, System.Windows.Controls.Border mask, DialogInterface show)
        {
            
        }

        public void Cancel()
        {
            EditingMesh.Tally.RejectChanges();
        }
        /// <summary>
        /// Backing delegate for OnClosed; the accessors combine handlers into it, and the button
        /// handlers invoke it directly.
        /// </summary>
        Closed ex;
        public event Closed OnClosed
        {
            add
            {
                ex += value;
            }

            remove
            {
                ex -= value;
            }
        }

        Opening ey;
        public event Opening OnOpening
        {
            add
            {
                ey += value;
            }

            remove
            {
                ey -= value;
            }
        }


        #region Converter

        private void grdTally_PreviewKeyUp_1(object sender, KeyEventArgs e)
        {
            // When Enter is released, focus moves from the element that got the key to the next
            // one, and the key is marked handled.
            UIElement element = e.OriginalSource as UIElement;
            if (e.Key == Key.Enter && element != null)
            {
                e.Handled = true;
                element.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }



        #endregion
    }
}
