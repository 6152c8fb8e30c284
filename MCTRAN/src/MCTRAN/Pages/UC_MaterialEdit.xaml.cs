/*
 * Edits one material in place: its name, index, description, colour, fissionable flag, and a set
 * of numeric tables shown one at a time in grdLegendre. Tab 0 is the sigma table and tabs 1..N are
 * the Legendre tables. LoadMaterial must run first: it keeps a serialized snapshot in
 * startMaterial, builds the tab strip and binds the sigma table. Cell edits, pastes and order
 * changes push Params.Action entries onto UndoList, and Undo and Redo move entries between the two
 * stacks. Save writes the fields back and records a project-level action; cancel restores the
 * snapshot. Both then raise OnClosed.
 */
using Microsoft.Win32;
using MCTRAN.Controls;
using Params;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Xceed.Wpf.Toolkit;

namespace MCTRAN.Pages
{
    /// <summary>
    /// Interaction logic for UC_MaterialEdit.xaml
    /// </summary>
    public partial class UC_MaterialEdit : UserControl, DialogInterface
    {
        public delegate void SaveChange();
        public event SaveChange OnSaveChanged;

        /// <summary>
        /// Entries are either "LEGS", with Index "tab,row,col" and Value the cell's earlier value,
        /// or "LEG_OR", with Value "order!serialized material". Pop returns the most recent entry
        /// first.
        /// </summary>
        Stack<Params.Action> UndoList = new Stack<Params.Action>();
        Stack<Params.Action> RedoList = new Stack<Params.Action>();
        /// <summary>
        /// Serialized state of the material at LoadMaterial time. Reload uses it to roll back, and
        /// btnSave_Click stores it in the Edit action.
        /// </summary>
        String startMaterial;
        /// <summary>
        /// 0 means the sigma table and k means LegOrder.Legendres[k-1]. It is also the first field
        /// of every "LEGS" index, so undo can switch back to the right tab.
        /// </summary>
        public int SelectedLegendreIndex;
        
        /// <summary>
        /// Load-time copies that btnCancel_Click_1 writes back. The index is kept as text and
        /// parsed again with int.Parse.
        /// </summary>
        private string sName, sDes, sIndex;
        private Params.Material EditingMaterial;
        #region Undo and Redo
        //Undo an action of the material
        internal bool Undo()
        {
            try
            {
                Params.Action undo = UndoList.Pop();
                switch (undo.Source.ToString().ToString())
                {
                    case "LEGS":
                        // Example: Index "2,5,3" selects tab 2 (Legendres[1]), then row 5, column
                        // 3.
                        String[] data = undo.Index.ToString().Split(',');
                        int legrow = int.Parse(data[0]), row = int.Parse(data[1]), col = int.Parse(data[2]);
                        // The matching tab must be selected first, so that grdLegendre and
                        // SelectedLegendre point at the table the action was recorded on before
                        // the cell is read and written.
                        LegendreSelect(stpLegList.Children[legrow], null);
                        // The value now in the cell goes onto RedoList before it is overwritten,
                        // so Redo can put it back. Redo does the same in the other direction.
                        RedoList.Push(new Params.Action("LEGS", undo.Index, grdLegendre.GetCellValue(row, col)));
                        grdLegendre.SetCellValue(row, col, undo.Value.ToString());
                        // The old value is written to the grid cell and also straight into the
                        // table behind the selected tab.
                        this.SelectedLegendre.Rows[row][col] = undo.Value.ToString();
                        break;
                    case "LEG_OR":
                        // The current order and material text are saved joined by '!'. The popped
                        // Value is split the same way: part 0 goes back into txtLegendre and part
                        // 1 is passed to Reload.
                        RedoList.Push(new Params.Action("LEG_OR", null, txtLegendre.Text + "!" + EditingMaterial.ToString()));
                        data = undo.Value.ToString().Split('!');
                        // Reload replaces the tables, so the tab strip is rebuilt and tab 0 is
                        // selected as a click would: the grid, SelectedLegendreIndex and the sigma
                        // table's row check all return to the sigma table.
                        EditingMaterial.Reload(data[1]);
                        txtLegendre.Text = data[0];
                        this.EditLegendreList(EditingMaterial);
                        LegendreSelect(stpLegList.Children[0], null);
                        break;
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
        //Redo an action of the material
        internal bool Redo()
        {
            try
            {
                Params.Action redo = RedoList.Pop();
                switch (redo.Source.ToString().ToString())
                {
                    case "LEGS":
                        String[] data = redo.Index.ToString().Split(',');
                        int legrow = int.Parse(data[0]), row = int.Parse(data[1]), col = int.Parse(data[2]);
                        LegendreSelect(stpLegList.Children[legrow], null);
                        UndoList.Push(new Params.Action("LEGS", redo.Index, grdLegendre.GetCellValue(row, col)));
                        grdLegendre.SetCellValue(row, col, redo.Value.ToString());
                        this.SelectedLegendre.Rows[row][col] = redo.Value.ToString();
                        break;
                    case "LEG_OR":
                        UndoList.Push(new Params.Action("LEG_OR", null, txtLegendre.Text + "!" + EditingMaterial.ToString()));
                        data = redo.Value.ToString().Split('!');
                        EditingMaterial.Reload(data[1]);
                        txtLegendre.Text = data[0];
                        this.EditLegendreList(EditingMaterial);
                        LegendreSelect(stpLegList.Children[0], null);
                        break;
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
        #endregion
        #region Proterties
        //************************** : SelectedLegendre : **********************\\
        public DataTable SelectedLegendre
        {
            get
            {
                // Returns the table behind the grid's DataView, or null when nothing is bound yet.
                if (grdLegendre.ItemsSource != null) return (grdLegendre.ItemsSource as DataView).Table;
                else return null;
            }
            set
            {
                grdLegendre.BeginInit();
                // Clearing ItemsSource before assigning the new view makes the grid regenerate its
                // rows. That reruns grdLegendre_LoadingRow, so row headers and fission-row
                // visibility match the new table.
                grdLegendre.ItemsSource = null;
                grdLegendre.ItemsSource = value.AsDataView();
                grdLegendre.EndInit();
            }
        }
        #endregion
        public UC_MaterialEdit()
        {
            InitializeComponent();
        }
        #region Edit Part
        //Editing functions and event controls         
        public void LoadMaterial(Params.Material value)
        {

            try
            {
                // The sigma table is the one bound below, so its row rule is installed here, as
                // LegendreSelect does for tab 0.
                grdLegendre.RowValidationRules.Clear();
                grdLegendre.RowValidationRules.Add(new CourseValidationRule());
                this.startMaterial = value.ToString();
                sName = value.Name;
                sDes = value.Description;
                sIndex = value.Index + "";

                EditingMaterial = value;
                txtLegendre.Text = value.Legendre + "";
                txtIndex.Text = value.Index + "";
                txtName.Text = value.Name;
                _colorPicker.SelectedColor = (value.MaterialColor as SolidColorBrush).Color;
                txtDescription.Text = value.Description;
                chbFission.IsChecked = value.Fissionable;
                // AcceptChanges makes the loaded values the baseline; btnCancel_Click_1 reloads
                // startMaterial.
                foreach (Legendre l in value.LegOrder.Legendres)
                    l.LegenreTable.AcceptChanges();
                txtWarning.Text = "";
                value.LegOrder.SigmaLeg.AcceptChanges();

                EditLegendreList(value);
                SelectedLegendre = value.LegOrder.SigmaLeg;
                SelectedLegendreIndex = 0;

                string error = "";
                // IsValidCrossection reports an error key. The warning is shown only when the
                // check fails, and the key is turned into text by GetMessage.
                if (value.IsValidCrossection((bool)chbFission.IsChecked, out error))
                    txtWarning.Visibility = Visibility.Collapsed;
                else
                    txtWarning.Visibility = Visibility.Visible;

                txtWarning.Text = Params.General.GetMessage(error);
                // Stacks from a previously loaded material would hold indexes into other tables,
                // so both are emptied.
                UndoList.Clear(); RedoList.Clear();
                // Setting txtName.Text above fires txtName_TextChanged_1, which sets IsChanged.
                // The reset has to come last so a fresh load counts as unchanged.
                IsChanged = false;
            }
            catch
            {
                // Fallback material used when loading fails.
                EditingMaterial = new Params.Material(Params.Material.GetMaterialName(Params.General.Materials), "", Params.Material.PickRandomColor(Params.General.Materials),
                    Params.General.Group, Params.General.Legendre, true, Params.General.Materials.Count + 1);
            }
        }
        //Cancel editing and return to the previous state 
        public void btnCancelSave_Click(object sender, RoutedEventArgs e)
        {
            // Restores the tables from the snapshot only. Name, description and index are left as
            // they are, and OnClosed is not raised.
            EditingMaterial.Reload(startMaterial);
        }
        private void chbFission_Click_1(object sender, RoutedEventArgs e)
        {
        }
        //grid user controls
        private void grdLegendre_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Enter commits a cell edit, so the material is checked again and the warning
            // refreshed.
            if (e.Key == Key.Return)
            {
                string error = "";
                if (EditingMaterial.IsValidCrossection((bool)chbFission.IsChecked, out error))
                    txtWarning.Visibility = Visibility.Collapsed;
                else
                    txtWarning.Visibility = Visibility.Visible;
                txtWarning.Text = Params.General.GetMessage(error);
            }
        }
        //Check Select Value 
        private void LegendreSelect(object sender, System.Windows.Input.MouseEventArgs e)
        {
            try
            {
                foreach (DataGridColumn col in grdLegendre.Columns) col.IsReadOnly = false;
                // The cast assumes every child is a TextBlock, which holds for the strip that
                // EditLegendreList builds.
                foreach (TextBlock txt in stpLegList.Children)
                {
                    txt.Background = new SolidColorBrush(Colors.Wheat);
                }
                TextBlock selected = (TextBlock)sender;
                selected.Background = new SolidColorBrush(Colors.Gold);
                int Legendre = int.Parse(selected.Tag + "");
                grdLegendre.RowValidationRules.Clear();
                if (Legendre == 0)
                {
                    grdLegendre.RowValidationRules.Add(new CourseValidationRule());
                    this.SelectedLegendre = EditingMaterial.LegOrder.SigmaLeg;
                    SelectedLegendreIndex = 0;
                }
                else
                {
                    SelectedLegendreIndex = Legendre;
                    this.SelectedLegendre = EditingMaterial.LegOrder.Legendres[Legendre - 1].LegenreTable;
                }
            }
            catch
            {                
            }
        }
        //Save The new material 
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {   
            // Another material with the same index blocks the save. Matching the material being
            // edited is allowed.
            Params.Material m1 = Params.General.Materials.FirstOrDefault(m => m.Index == txtIndex.Value);
            if (m1 != null && m1 != EditingMaterial)
            {
                Xceed.Wpf.Toolkit.MessageBox.Show(Params.General.GetMessage("material_index_exist"), Params.General.Project, MessageBoxButton.OK, MessageBoxImage.Question);
                return;
            }
            EditingMaterial.Fissionable = (bool)chbFission.IsChecked;
            // A material marked fissionable can be saved only when LegOrder.FissError is empty.
            // The flag is assigned before this check either way.
            if (chbFission.IsChecked==true && EditingMaterial.LegOrder.FissError.Length>0)
            {
                Xceed.Wpf.Toolkit.MessageBox.Show(Params.General.GetMessage(EditingMaterial.LegOrder.FissError), Params.General.Project, MessageBoxButton.OK, MessageBoxImage.Stop);
                return;
            }
            //Change Material For Save
            foreach (Legendre l in EditingMaterial.LegOrder.Legendres)
                l.LegenreTable.AcceptChanges();
            EditingMaterial.LegOrder.SigmaLeg.AcceptChanges();
            EditingMaterial.Index = (int)txtIndex.Value;
            EditingMaterial.Name = txtName.Text.Trim();
            EditingMaterial.Description = txtDescription.Text.Trim();
            EditingMaterial.MaterialColor = new SolidColorBrush(_colorPicker.SelectedColor);
            // A material not yet in Params.General.Materials is new: it is appended, and an Add
            // action points at its last position. Otherwise an Edit action keeps startMaterial, so
            // the project can undo the whole edit.
            int id = Params.General.Materials.IndexOf(EditingMaterial);
            if (id < 0)
            {
                Params.General.Materials.Add(EditingMaterial);
                Params.General.AddAction(new Params.Action(Params.ActionTypes.Add, Params.General.Materials, Params.General.Materials.Count - 1, ""));
            }
            else
            {
                Params.General.AddAction(new Params.Action(Params.ActionTypes.Edit, Params.General.Materials, id, startMaterial));
            }
            Params.General.IsSaved = false;
            // Lets the host close the dialog. The early returns above skip this, so the editor
            // stays open after a failed check.
            if (OnClosed != null)
                OnClosed(this);         
        }
        #endregion
        #region Grid Menu
        //menu item click
        private void mnuPasteFromXLS_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                List<String[]> dataPaste = CopyFromExcle();
                int r1 = grdLegendre.Items.IndexOf(grdLegendre.SelectedCells[0].Item);
                int r2 = grdLegendre.Items.IndexOf(grdLegendre.CurrentItem);
                DataGridCellInfo c = grdLegendre.SelectedCells[0];
                int c1 = c.Column.DisplayIndex;
                int c2 = grdLegendre.SelectedCells[grdLegendre.SelectedCells.Count - 1].Column.DisplayIndex;
                int colm = (Math.Abs(c1 - c2) + 1);
                colm = Math.Min(dataPaste.ElementAt(0).Count(), colm);
                string coldata;

                DataTable dt = this.SelectedLegendre;
                for (int row = Math.Min(r1, r2), rowindx = 0; row <= Math.Max(r1, r2); row++)
                {
                    // On the "XS" table with fission off, rows 1–3 are hidden and skipped. Because
                    // `continue` jumps past rowindx++, they use no clipboard line.
                    if (row == 1 || row == 2 || row == 3)
                    {
                        if (SelectedLegendre.TableName == "XS")
                        {
                            if (chbFission.IsChecked == false) continue;
                        }
                    }
                    for (int col = Math.Min(c1, c2), colindx = 0; col < Math.Min(c1, c2) + colm; col++)
                    {
                        coldata = dataPaste.ElementAt(rowindx)[colindx++];
                        UndoList.Push(new Params.Action("LEGS", SelectedLegendreIndex + "," + row + "," + col, dt.Rows[row][col]));
                        // A field that is not a number, or too few clipboard lines, throws and
                        // ends the paste. Cells already written keep their new values and undo
                        // entries.
                        dt.Rows[row][col] = double.Parse(coldata);
                    }
                    rowindx++;
                }
                // Rebinding the table makes the grid show the values written directly into its
                // rows.
                this.SelectedLegendre = dt;
            }
            catch
            {
            }
        }
        /// <summary>
        /// Copies the same rectangle as paste but includes every selected column. Each value is
        /// followed by a tab and each row by CRLF, so a 2×2 selection gives "a\tb\t\r\nc\td\t\r\n".
        /// Hidden fission rows of the "XS" table are left out.
        /// </summary>
        private void mnuCopyToXLS_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string Copiedata = "";
                int r1 = grdLegendre.Items.IndexOf(grdLegendre.SelectedCells[0].Item);
                int r2 = grdLegendre.Items.IndexOf(grdLegendre.CurrentItem);
                DataGridCellInfo c = grdLegendre.SelectedCells[0];
                int c1 = c.Column.DisplayIndex;
                int c2 = grdLegendre.SelectedCells[grdLegendre.SelectedCells.Count - 1].Column.DisplayIndex;
                DataTable dt = this.SelectedLegendre;
                for (int row = Math.Min(r1, r2); row <= Math.Max(r1, r2); row++)
                {
                    if (row == 1 || row == 2 || row == 3)
                    {
                        if (SelectedLegendre.TableName == "XS")
                        {
                            if (chbFission.IsChecked == false) continue;
                        }
                    }
                    for (int col = Math.Min(c1, c2); col <= Math.Max(c1, c2); col++)
                    {
                        Copiedata = Copiedata + dt.Rows[row][col].ToString() + "\t";
                    }
                    Copiedata += "\r\n";
                }
                Clipboard.SetText(Copiedata);
            }
            catch
            {

            }
        }
        private void grdLegendre_RowEditEnding(object sender, DataGridRowEditEndingEventArgs e)
        {
        }

        private void txtName_TextChanged_1(object sender, TextChangedEventArgs e)
        {
            // Any text change marks the edit unsaved, so cancel asks before dropping it.
            IsChanged = true;
        }
        //Load Legendres
        public void EditLegendreList(Params.Material material)
        {
            stpLegList.Children.Clear();
            TextBlock sigma = new TextBlock();
            sigma.Background = new SolidColorBrush(Colors.Wheat);
            sigma.Cursor = System.Windows.Input.Cursors.Hand;
            sigma.Text = "0";
            sigma.Tag = "0";
            sigma.Padding = new Thickness(5, 2, 5, 2);
            sigma.MouseDown += new System.Windows.Input.MouseButtonEventHandler(LegendreSelect);
            stpLegList.Children.Add(sigma);
            for (int i = 1; i <= material.Legendre; i++)
            {
                sigma = new TextBlock();
                sigma.Background = new SolidColorBrush(Colors.Wheat);
                sigma.Padding = new Thickness(5, 2, 5, 2);
                sigma.Cursor = System.Windows.Input.Cursors.Hand;
                sigma.Text = i + "";
                sigma.Tag = i + "";
                sigma.MouseDown += new System.Windows.Input.MouseButtonEventHandler(LegendreSelect);
                stpLegList.Children.Add(sigma);
            }
            TextBlock txt = (TextBlock)stpLegList.Children[0];
            txt.Background = new SolidColorBrush(Colors.Gold);
        }
        /// <summary>
        /// Splits the clipboard text into lines, dropping empty lines, and splits each line on
        /// spaces, commas and tabs, dropping empty fields. Example: "1.2\t3.4\r\n5,6" gives
        /// [["1.2","3.4"],["5","6"]]. With no text on the clipboard the list is empty, so the
        /// paste's ElementAt(0) throws and is caught there.
        /// </summary>
        private List<String[]> CopyFromExcle()
        {
            List<String[]> dataPaste = new List<String[]>();
            try
            {
                String clipboardData = "";
                if (Clipboard.ContainsText())
                {
                    clipboardData = Clipboard.GetText(TextDataFormat.CommaSeparatedValue);
                    clipboardData = Clipboard.GetText(TextDataFormat.UnicodeText);
                }

                String[] splitData = clipboardData.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);

                int rowCount = splitData.Length;
                string[] trimData = new string[1];
                dataPaste.Clear();
                for (int j = 0; j < rowCount; j++)
                {
                    trimData = new String[1];
                    trimData = splitData[j].Split(new[] { " ", ",", "\t" }, StringSplitOptions.RemoveEmptyEntries);
                    dataPaste.Add(trimData);
                }
            }
            catch
            {

            }

            return dataPaste;
        }
        private List<String[]> PasteToExcle()
        {
            List<String[]> dataPaste = new List<String[]>();
            return dataPaste;
        }

        private void mnuCopy_Click(object sender, RoutedEventArgs e)
        {
        }
        //Add row headers
        private void grdLegendre_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            try
            {
                if (SelectedLegendre.TableName == "XS")
                    switch (e.Row.GetIndex())
                    {
                        case 0:
                            e.Row.Header = new LegendreCHeader() { X = "tg", L = "g", LV = false, Width = 66, Height = 25 };
                            break;
                        case 1:
                            e.Row.Header = new LegendreCHeader() { F = "χ", X = "g", L = "y", LV = false, CV = false, Height = 25 };
                            if (chbFission.IsChecked == true) e.Row.Visibility = System.Windows.Visibility.Visible; else e.Row.Visibility = System.Windows.Visibility.Collapsed;
                            break;
                        case 2:
                            e.Row.Header = new LegendreCHeader() { X = "fg", LV = false, L = "y", Width = 66, Height = 25 };
                            if (chbFission.IsChecked == true) e.Row.Visibility = System.Windows.Visibility.Visible; else e.Row.Visibility = System.Windows.Visibility.Collapsed;
                            break;
                        case 3:
                            e.Row.Header = new LegendreCHeader() { F = "ν", X = "g", L = "y", LV = false, CV = false, Height = 25 };
                            if (chbFission.IsChecked == true) e.Row.Visibility = System.Windows.Visibility.Visible; else e.Row.Visibility = System.Windows.Visibility.Collapsed;
                            break;
                        default:
                            e.Row.Header = new LegendreCHeader() { G = "(" + (e.Row.GetIndex() - 3) + "→g)", X = "s", LV = false, Height = 25 };
                            break;
                    }
                else
                    e.Row.Header = new LegendreCHeader() { G = "(" + (e.Row.GetIndex() + 1) + "→g)", X = "s", LV = false, Height = 25 };
            }
            catch
            {
            }
        }

        private void grdLegendre_Sorting(object sender, DataGridSortingEventArgs e)
        {
            // Sorting is blocked because row positions carry meaning: headers are chosen by index,
            // and undo and paste use grid row indexes as table row indexes.
            e.Handled = true;
        }

        private void grdLegendre_ColumnReordering(object sender, DataGridColumnReorderingEventArgs e)
        {
            // Paste and copy use a column's DisplayIndex as the table column index, so columns
            // must stay in their original order.
            e.Cancel = true;
        }

        public bool IsSaved
        {
            get;
            set;
        }

        public bool Apply()
        {
            return false;
        }

        public void Open(Border dialog, Border mask, DialogInterface show)
        {
        }

        public event Closed OnClosed;

        public void Cancel()
        { 
        }

        public event Opening OnOpening;

        /// <summary>
        /// With unsaved changes, the user chooses Yes to save, Cancel to keep editing, or No to
        /// discard. Yes hands off to btnSave_Click, which raises OnClosed only if its checks pass.
        /// No, or no changes at all, restores name, description and index from the load-time
        /// copies, reloads the tables from startMaterial and closes.
        /// </summary>
        private void btnCancel_Click_1(object sender, RoutedEventArgs e)
        {
            if (IsChanged)
            {
                MessageBoxResult r = Xceed.Wpf.Toolkit.MessageBox.Show(Params.General.GetMessage("material_edit_cancel"), Params.General.Project, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                if (r == MessageBoxResult.Yes)
                {
                    btnSave_Click(null, null);
                    return;
                }
                else if (r == MessageBoxResult.Cancel) return;
            }
            EditingMaterial.Name = sName;
            EditingMaterial.Description = sDes;
            EditingMaterial.Index = int.Parse(sIndex);
            EditingMaterial.Reload(startMaterial);
            if (OnClosed != null)
                OnClosed(this);
        }

        /// <summary>
        /// On the sigma table a negative entry is replaced by its absolute value in the edit box:
        /// "-2.5" becomes "2.5". The method then returns without pushing an undo entry. Text that
        /// is not a number throws inside the try and is ignored, and the commit goes on as usual.
        /// </summary>
        private void grdLegendre_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            if (SelectedLegendreIndex == 0)
            {
                try
                {
                    var editedTextbox = (e.EditingElement as TextBox);
                    Double d = Convert.ToDouble(editedTextbox.Text);
                    if (d < 0)
                    {
                        editedTextbox.Text = (Math.Abs(d)).ToString();
                        return;
                    }
                }
                catch (Exception) { }
            }
            // A committed edit empties RedoList, because redo entries belong to the history the
            // new edit replaces. It also records the cell's earlier value, captured in
            // grdLegendre_BeginningEdit.
            if (e.EditAction == DataGridEditAction.Commit)
            {
                IsChanged = true;
                RedoList.Clear();
                UndoList.Push(new Params.Action("LEGS", SelectedLegendreIndex + "," + editRow + "," + editCol, cellPrevValue));               
            }
        }
        /// <summary>
        /// Filled by grdLegendre_BeginningEdit and read by grdLegendre_CellEditEnding; together
        /// they describe the one cell being edited.
        /// </summary>
        int editRow, editCol;
        string cellPrevValue = "";
        private void grdLegendre_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            editRow = grdLegendre.Items.IndexOf(grdLegendre.CurrentItem);
            editCol = grdLegendre.Columns.IndexOf(e.Column);
            // The earlier value is the text the cell displays. For columns added by UpdateGroup
            // that is the E05-formatted string, and undo writes back exactly that text.
            cellPrevValue = (grdLegendre.GetCell(e.Row, editCol).Content as TextBlock).Text;
         }

        string prevName, prevDes, prevIndex;
        private void txtDescription_GotFocus_1(object sender, RoutedEventArgs e)
        {
            if (sender == this.txtIndex) 
                this.prevIndex = txtIndex.Text;
            if (sender == this.txtName) 
                this.prevName = txtName.Text;
            if (sender == this.txtDescription) 
                this.prevDes = txtDescription.Text;
        }

        private void txtDescription_LostFocus_1(object sender, RoutedEventArgs e)
        {
        }

        private void _colorPicker_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Color> e)
        { }
        Color prevColor;
        private void _colorPicker_GotFocus_1(object sender, RoutedEventArgs e)
        {
            prevColor = _colorPicker.SelectedColor;
        }
        #endregion
        #region DataGrid Group
        /// <summary>
        /// Adds columns until there are `group` of them, then trims any extra from the end;
        /// existing columns are kept. Each new column binds to the table column "Σs→G" plus its
        /// number, so those names must exist in the bound table. Example: 2 columns and group 4 add
        /// "g=3" and "g=4"; numbers 10 and up are 100 wide instead of 95.
        /// </summary>
        public void UpdateGroup(int group)
        {
            for (int i = grdLegendre.Columns.Count; i < group; i++)
            {
                DataGridTextColumn c = new DataGridTextColumn();
                c.Binding = new System.Windows.Data.Binding("Σs→G" + (i + 1)) { StringFormat = "E05" };
                c.Header = new TextBlock() { Text = "g=" + (i + 1), TextAlignment = TextAlignment.Center, Width = 80 };
                c.MinWidth = 60;
                c.Width = i + 1 >= 10 ? 100 : 95;
                grdLegendre.Columns.Add(c);
            }
            while (grdLegendre.Columns.Count > group)
            {
                grdLegendre.Columns.RemoveAt(grdLegendre.Columns.Count - 1);
            }
        }
        #endregion       

        private void btnUndo_Click_1(object sender, RoutedEventArgs e)
        {
            Undo();
        }

        private void btnRedo_Click_1(object sender, RoutedEventArgs e)
        {
            Redo();
        }

        /// <summary>
        /// On the "XS" table, shows fission rows 1–3, then rebinds the sigma table so the rows
        /// regenerate through grdLegendre_LoadingRow. Then it checks the material again. With
        /// nothing bound, the null table throws and the whole handler, validation included, is
        /// skipped.
        /// </summary>
        private void chbFission_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (SelectedLegendre.TableName == "XS")
                {
                    this.grdLegendre.GetRow(1).Visibility = System.Windows.Visibility.Visible;
                    this.grdLegendre.GetRow(2).Visibility = System.Windows.Visibility.Visible;
                    this.grdLegendre.GetRow(3).Visibility = System.Windows.Visibility.Visible;
                }
                DataView v = grdLegendre.ItemsSource as DataView;
                if (v.Table.TableName == "XS")
                {
                    this.grdLegendre.ItemsSource = null;
                    this.grdLegendre.ItemsSource = EditingMaterial.LegOrder.SigmaLeg.AsDataView();
                }
                string error = "";
                if (EditingMaterial.IsValidCrossection((bool)chbFission.IsChecked, out error))
                    txtWarning.Visibility = Visibility.Collapsed;
                else
                    txtWarning.Visibility = Visibility.Visible;
                txtWarning.Text = Params.General.GetMessage(error);
            }
            catch
            { }
        }

        /// <summary>
        /// Mirror of chbFission_Checked that hides rows 1–3 instead.
        /// </summary>
        private void chbFission_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (SelectedLegendre.TableName == "XS")
                {
                    this.grdLegendre.GetRow(1).Visibility = System.Windows.Visibility.Collapsed;
                    this.grdLegendre.GetRow(2).Visibility = System.Windows.Visibility.Collapsed;
                    this.grdLegendre.GetRow(3).Visibility = System.Windows.Visibility.Collapsed;
                }
                DataView v = grdLegendre.ItemsSource as DataView;
                if (v.Table.TableName == "XS")
                {
                    this.grdLegendre.ItemsSource = null;
                    this.grdLegendre.ItemsSource = EditingMaterial.LegOrder.SigmaLeg.AsDataView();
                }
                string error = "";
                if (EditingMaterial.IsValidCrossection((bool)chbFission.IsChecked, out error))
                    txtWarning.Visibility = Visibility.Collapsed;
                else
                    txtWarning.Visibility = Visibility.Visible;
                txtWarning.Text = Params.General.GetMessage(error);
            }
            catch
            { }
        }

        /// <summary>
        /// Clicking the grid checks the material again with the current fission flag.
        /// </summary>
        private void grdLegendre_MouseDown(object sender, MouseButtonEventArgs e)
        {
            string error = "";
            if (EditingMaterial.IsValidCrossection((bool)chbFission.IsChecked, out error))
                txtWarning.Visibility = Visibility.Collapsed;
            else
                txtWarning.Visibility = Visibility.Visible;
            txtWarning.Text = Params.General.GetMessage(error);
        }

        private void grdLegendre_KeyDown(object sender, KeyEventArgs e)
        {
            // Remembers that Ctrl is held. The same flag is set at the control level by
            // UserControl_PreviewKeyDown_1.
            if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
                Ctrl = true;
        }

        /// <summary>
        /// Orders above 14 are refused with a message. The current order and serialized material
        /// are pushed before Legendre_Changed rebuilds the tables, so one undo restores both. The
        /// tab strip is then rebuilt for the new order.
        /// </summary>
        private void btnLegendre_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                IsChanged = true;
                if (txtLegendre.Value > 14)
                {
                    Xceed.Wpf.Toolkit.MessageBox.Show(Params.General.GetMessage("legendre_val"), Params.General.Project, MessageBoxButton.OK, MessageBoxImage.Stop);
                    return;
                }
                int ll = int.Parse(txtLegendre.Text.Trim());
                UndoList.Push(new Params.Action("LEG_OR", null, EditingMaterial.Legendre + "!" + EditingMaterial.ToString()));
                EditingMaterial.Legendre_Changed(ll);
                EditLegendreList(EditingMaterial);
            }
            catch
            { }
        }
        /// <summary>
        /// The Preview events fire for any focused child, so the shortcuts work outside the grid
        /// too.
        /// </summary>
        private void UserControl_PreviewKeyDown_1(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
                Ctrl = true;
        }

        private void UserControl_PreviewKeyUp_1(object sender, KeyEventArgs e)
        {
            // Releasing Ctrl clears the flag first. Shortcuts act when Z, Y, C or V is released
            // while Ctrl is still down: undo, redo, copy and paste.
            if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl) Ctrl = false;
            if (Ctrl && e.Key == Key.Z)
                Undo();
            if (Ctrl && e.Key == Key.Y)
                Redo();
            if (Ctrl && e.Key == Key.C)
            {
                mnuCopyToXLS_Click(null, null);
            }
            if (Ctrl && e.Key == Key.V)
            {
                mnuPasteFromXLS_Click(null, null);
            }
        }

        /// <summary>
        /// True between a Ctrl key-down and that key's release.
        /// </summary>
        bool Ctrl = false;

        /// <summary>
        /// Set by name changes, committed cell edits and order changes, and reset by LoadMaterial.
        /// btnCancel_Click_1 reads it to decide whether to ask before discarding.
        /// </summary>
        public bool IsChanged { get; set; }

        private void grdLegendre_TextInput(object sender, TextCompositionEventArgs e)
        {
        }
    }
}
