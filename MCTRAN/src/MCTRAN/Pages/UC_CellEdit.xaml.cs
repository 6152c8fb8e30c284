/*
 * Edits one cell card in a dialog. LoadCell copies a Params.Cell into the controls: universe,
 * description, index, logic expression, material, density and the surface list. Clicking the apply
 * button checks the index and the cell, then writes the control values back to EditingCell. On
 * that path it may create a missing universe, attach a lattice edited in UC_Lattice2, add a new
 * cell to Params.General and raise OnClosed. Key handlers restrict what can be typed into the
 * logic expression and universe boxes. Surface and symbol clicks insert text at the caret. Opening
 * the lattice or universe editor is handed to the host through OnLatticeOpened and
 * OnUniverseOpened, and ucLattice is only set once OpenLatticeDialog has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Xceed.Wpf.Toolkit;
using System.Threading;

namespace MCTRAN.Pages
{
    /// <summary>
    /// cell definition editor
    /// </summary>
    public partial class UC_CellEdit : UserControl, DialogInterface
    {
        #region dialogue interface implementation
        /// <summary>
        /// cell editor is in view status: no REALLY edit operations would be performed
        /// </summary>
        public bool IsView { get; set;}

        /// <summary>
        /// event handler: facilitate the define of changes saving process
        /// </summary>
        /// <remarks>add callback for this event</remarks>
        public event SaveChange OnSaveChanged;
        /// <summary>
        /// delegate for saving changes in currently editing universe
        /// </summary>
        public delegate void SaveChange();

        /// <summary>
        /// event handler: facilitate the define of lattice element opening process
        /// </summary>
        /// <remarks>add callback for this event</remarks>
        public event LatticeOpen OnLatticeOpened;
        /// <summary>
        /// delegate: open lattice related rectangles define in "lattice editing page"
        /// </summary>
        public delegate void LatticeOpen();

        /// <summary>
        /// event handler: facilitate the universe card changed into lattice card or turned back to plain cell card
        /// </summary>
        /// <remarks>add callback for this event</remarks>
        public event UniverseOpen OnUniverseOpened;
        /// <summary>
        /// delegate: switch lattice to universe
        /// </summary>
        public delegate void UniverseOpen();

        /// <summary>
        /// indicates whether there are changes not saved
        /// </summary>
        public bool IsChanged { get; set; }
        #endregion

        /// <summary>
        /// load cell data to page
        /// </summary>
        /// <param name="value"></param>
        public void LoadCell(Params.Cell value)
        {
            startCell = value.ToString();

            EditingCell=value;
            // Only universes whose Index is greater than 0 are offered, so universe 0 never
            // appears in the list.
            cmbUniverse.ItemsSource = null;
            cmbUniverse.ItemsSource = Params.General.Universes.Where(m => m.Index > 0).ToList();
            try
            {
                // Entries are shown by their Index, so the combo text is the universe number that
                // is later parsed on apply.
                cmbUniverse.DisplayMemberPath = "Index";
            }
            catch
            { }

            // The cell stores its universe as text, so it is shown through Text rather than by
            // selecting an item.
            cmbUniverse.Text = value.Universe;

            txtDes.Text = value.Description;
            txtIndex.Text = value.Index + "";
            txtCellLogicExpr.Text = value.LogicExpr;
           
            cmbCellMaterial.SelectedItem = value.Material;

            // The universe box is ticked when the cell has a lattice or a non-empty universe, with
            // a null universe treated as empty through the ?? operator.
            chbRsc.IsChecked = value.Lattice != null || (value.Universe ?? "") != "";
            chbLattice.IsChecked = value.Lattice != null;

            // Clearing ItemsSource first makes the next assignment a real change of value, so the
            // combo rebinds even though the same Materials collection is assigned again.
            cmbCellMaterial.ItemsSource = null;
            cmbCellMaterial.ItemsSource = Params.General.Materials;
            cmbCellMaterial.SelectedItem = value.Material;
            // Set after the material, whose SelectionChanged handler writes a default density.
            txtCellDensity.Text = value.Density+"";

            lsvSurface.ItemsSource = null;
            lsvSurface.ItemsSource = Params.General.Surfaces;

            // Reset last, because the assignments above fire the text and selection handlers that
            // set IsChanged to true.
            IsChanged = false;
        }

        /// <summary>
        /// cell currently being edited
        /// </summary>
        public Params.Cell EditingCell;

        string startCell;

        /// <summary>
        /// constructor for cell card editor
        /// </summary>
        public UC_CellEdit()
        {
            InitializeComponent();
            // The timer is created without a due time, so it does not fire until the surface
            // mouse-up handler arms it with Change.
            timer=new Timer(ToolTipClosingBack);
        }

        /// <summary>
        /// The timer callback runs on a thread-pool thread, and Dispatcher.Invoke moves the tooltip
        /// close onto the UI thread that owns the control.
        /// </summary>
        private void ToolTipClosingBack(object state)
        {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        tlpSurface.IsOpen = false;
                    }));
        }
        Timer timer;
        /// <summary>
        /// Modifier state is shared between PreviewKeyDown, which sets these flags, and
        /// PreviewKeyUp, which clears them.
        /// </summary>
        public bool IsShiftPressed { get; set; }
        public bool IsCtrlPressed { get; set; }
        private bool IsShift;
        private void txtCellLogicExpr_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Space, the arrow keys, Delete and Return return before any modifier check, so they
            // are accepted even while Shift is held.
            if (e.Key == Key.Space || e.Key == Key.Right || e.Key == Key.Left || e.Key == Key.Delete || e.Key == Key.Return)
            {
                return;
            }
            if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
            {
                IsCtrlPressed = true;
            }
            if (e.Key == Key.LeftShift || e.Key == Key.RightShift)
            {
                IsShiftPressed = true;
            }
            // While Shift is held, only Oem1, D9, D0 and D3 get through, which gives ':', '(', ')'
            // and '#' on a US layout; every other key, including the Shift keystroke itself, is
            // swallowed by setting Handled.
            if (IsShiftPressed && e.Key != Key.Oem1 && e.Key != Key.D9 && e.Key != Key.D0 && e.Key != Key.D3)
            {
                e.Handled = true;
                return;
            }
            // Ctrl combinations such as copy and paste pass without further filtering.
            if (IsCtrlPressed)
            {
                return;
            }
            if (!IsShiftPressed)
            {
                // Unshifted period and minus keys, from the main row and the numpad, are allowed.
                if (e.Key == Key.OemPeriod || e.Key == Key.Decimal || e.Key == Key.OemMinus || e.Key == Key.Subtract)
                {
                    return;
                }
                // Anything else must be a main-row digit, a numpad digit or Backspace; for example
                // Key.A falls outside both digit ranges and is not Back, so it is blocked.
                if (e.Key < Key.D0 || e.Key > Key.D9)
                {
                    if (e.Key < Key.NumPad0 || e.Key > Key.NumPad9)
                    {
                        if (e.Key != Key.Back)
                        {
                            e.Handled = true;
                            return;
                        }
                    }
                }
            }
        }

        private void txtCellLogicExpr_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Releasing Shift or Ctrl clears the matching flag, and filtering returns to the
            // unshifted rules.
            if (e.Key == Key.LeftShift || e.Key == Key.RightShift)
            {
                IsShiftPressed = false;
            }
            if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
            {
                IsCtrlPressed = false;
            }
        }
        private void CellTextSymbol_Click(object sender, RoutedEventArgs e)
        {
            // The button's Tag replaces the current selection. The caret lands one place after the
            // insertion point; for example, with text "1 2", the caret at 1 and Tag ":", the
            // result is "1: 2" with the caret at 2.
            var shift = txtCellLogicExpr.SelectionStart;
            var length = txtCellLogicExpr.SelectionLength;
            var str = txtCellLogicExpr.Text.Remove(shift, length);
            txtCellLogicExpr.Text = str.Insert(shift, ((Button)sender).Tag + "");
            txtCellLogicExpr.Focus();
            txtCellLogicExpr.SelectionStart = shift + 1;
        }

        private void lsvSurface_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // A negative SelectionStart is clamped to 0. If no surface is selected, surface is
                // null and the exception is swallowed, leaving the text unchanged.
                var shift = txtCellLogicExpr.SelectionStart < 0 ? 0 : txtCellLogicExpr.SelectionStart;
                var length = txtCellLogicExpr.SelectionLength;
                var surface = lsvSurface.SelectedItem as Params.Surface;
                var str = txtCellLogicExpr.Text.Remove(shift, length);
                txtCellLogicExpr.Text = str.Insert(shift, surface.Index ??"");
                txtCellLogicExpr.Focus();
                // The caret moves past the whole inserted index; for example, inserting "12" at
                // position 2 of "1 3" gives "1 123" with the caret at 4.
                txtCellLogicExpr.SelectionStart = shift + surface.Index.Length;
            }
            catch
            { }
        }

        internal void UpdateMaterial()
        {
            cmbCellMaterial.ItemsSource = null;
            cmbCellMaterial.ItemsSource = Params.General.Materials;
            // Selecting entry 0 after the rebind raises the material SelectionChanged handler,
            // which sets the density to "0" and marks the form as changed.
            cmbCellMaterial.SelectedIndex = 0;
        }

        #region save and cancel
        private void btnApplyCell_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                
                // The position is taken before any edits; a negative result means the cell is not
                // yet in Params.General.Cells and must be added at the end.
                var index = Params.General.Cells.IndexOf(EditingCell);
                if (txtIndex.Text.Trim() == "")
                {
                    Xceed.Wpf.Toolkit.MessageBox.Show(Params.General.GetMessage("cellnoindex"), Params.General.Project, MessageBoxButton.OK, MessageBoxImage.Question);
                    return;
                }
                // Non-numeric index text makes int.Parse throw, the outer catch swallows it and
                // the dialog stays open. Excluding EditingCell lets a cell be saved again under
                // its own number.
                var cellx=Params.General.Cells.FirstOrDefault(m=>m.Index==int.Parse(txtIndex.Text) 
                    && m!=EditingCell);
                if (cellx!=null && cellx!=EditingCell)
                {
                    Xceed.Wpf.Toolkit.MessageBox.Show(Params.General.GetMessage("cellindexexist"), Params.General.Project, MessageBoxButton.OK, MessageBoxImage.Question);
                    return;
                }

                // IsValid and ErrorCode are read from the cell as it stands before the form's
                // values are copied into it.
                if (!EditingCell.IsValid)
                {
                    System.Windows.MessageBox.Show(Params.General.GetMessage(EditingCell.ErrorCode), Params.General.Project, 
                        MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                // The universe is cleared first, so unticking the box removes the cell from its
                // universe.
                EditingCell.Universe = "";
                if (chbRsc.IsChecked.Value)
                {
                    EditingCell.Universe = cmbUniverse.Text;
                    try
                    {
                        // A numeric universe with no matching entry gets a new Universe with a
                        // picked colour. Non-numeric text is still stored on the cell, and its
                        // parse error is caught here without creating a universe.
                        var rsc = int.Parse(cmbUniverse.Text);
                        if (!Params.General.Universes.Any(m => m.Index == rsc))
                        {
                            var universe = new Params.Universe { Index = rsc, Description = "", Color = Params.Universe.PickRandomColor(Params.General.Universes) };
                            Params.General.Universes.Add(universe);
                        }
                    }
                    catch
                    { }
                }
                
                if(ucLattice!=null)
                {
                    // A lattice is attached only if one was opened through OpenLatticeDialog and
                    // is valid. The lattice and the cell then reference each other, the frame is
                    // saved, and EditingLattice is cleared so the lattice is not attached a second
                    // time.
                    if (ucLattice.EditingLattice != null && ucLattice.EditingLattice.IsValid)
                    {
                        ucLattice.EditingLattice.CellFill = EditingCell;
                        EditingCell.Lattice = ucLattice.EditingLattice;
                        ucLattice.SaveFrameInfo();
                        ucLattice.EditingLattice = null;
                    }
                }

                EditingCell.Index = int.Parse(txtIndex.Text);
                EditingCell.Material = cmbCellMaterial.SelectedItem as Params.Material;
                // Density is taken from the numeric Value of the density control, not from its
                // text.
                EditingCell.Density = txtCellDensity.Value;
                EditingCell.Description = txtDes.Text;
                EditingCell.LogicExpr = txtCellLogicExpr.Text;
                
                if (index < 0)
                {
                    Params.General.AddCell(EditingCell);
                }
                // The project is marked unsaved before OnClosed lets the host close the dialog.
                Params.General.IsSaved = false;
                if (OnClosed != null)
                {
                    OnClosed(this);
                }
            }
            catch { }
        }
        #endregion

        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            // Reloading from EditingCell discards any edits that have not been applied.
            LoadCell(EditingCell);
        }

        private void btnLattice_Click(object sender, RoutedEventArgs e)
        {
            if (EditingCell == null)
            {
                System.Windows.MessageBox.Show(Params.General.GetMessage("NoCellSelected"), Params.General.Project, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // The host is asked to open the lattice editor only when the lattice box is ticked.
            if (chbLattice.IsChecked.Value)
            {
                if (OnLatticeOpened != null)
                {
                    OnLatticeOpened();
                }
            }
        }

        UC_Lattice2 ucLattice;
        internal void OpenLatticeDialog(Border dialog, Border mask, UC_Lattice2 lattice)
        {
            // The lattice control is kept so that apply and cancel can read or clear its
            // EditingLattice; the cell's lattice may be null when it is loaded here.
            ucLattice = lattice;
            lattice.LoadLattice(EditingCell.Lattice,true,"0");
            lattice.CellFill = EditingCell;
            lattice.Open(dialog, mask);
        }

        private void lsvSurface_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// These interface members do nothing; applying and closing go through the button handlers
        /// and OnClosed.
        /// </summary>
        public bool Apply()
        {
            return true;
        }

        public void Open(Border dialog, Border mask,DialogInterface show)
        {

        }

        public void Cancel()
        { }

        /// <summary>
        /// on close the dialog
        /// </summary>
        public event Closed OnClosed;
        /// <summary>
        /// during open progress
        /// </summary>
        public event Opening OnOpening;

        private void btnCancel_Click_1(object sender, RoutedEventArgs e)
        {
            // Unsaved edits prompt for a choice. Yes runs the apply handler, which raises OnClosed
            // itself when it succeeds; Cancel keeps the dialog open; No falls through and closes
            // without saving.
            if (!IsView && IsChanged)
            {
                var re = Xceed.Wpf.Toolkit.MessageBox.Show(Params.General.GetMessage("cell_edit_cancel"), Params.General.Project, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                switch (re)
                {
                    case MessageBoxResult.Yes:
                        btnApplyCell_Click(null, null);
                        return;
                    case MessageBoxResult.Cancel:
                        return;
                }
            }
            
            try
            {
                // Drops any lattice still being edited. If no lattice dialog was opened, ucLattice
                // is null and the exception is caught.
                ucLattice.EditingLattice=null;
            }
            catch
            { }
            if (OnClosed != null)
            {
                OnClosed(this);
            }
        }

        private void lsvSurface_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (lsvSurface.SelectedItem != null)
            {
                var s = lsvSurface.SelectedItem as Params.Surface;
                (tlpSurface.Content as TextBlock).Text = s.Text;
                tlpSurface.IsOpen = true;
                timer.Change(2000, Timeout.Infinite);
            }
        }

        private void cmbCellMaterial_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
        {
            // Any material change resets the density to "1", or to "0" when the first entry is
            // chosen.
            IsChanged = true;
            txtCellDensity.Text = "1";
            if (cmbCellMaterial.SelectedIndex == 0)
            {
                txtCellDensity.Text = "0";
            }
        }

        private void btnRedo_Click_1(object sender, RoutedEventArgs e)
        {
            
        }

        private void btnUndo_Click_1(object sender, RoutedEventArgs e)
        {
            // Undo reloads the form from EditingCell, the same as refresh.
            LoadCell(EditingCell);
        }

        private void chbRsc_Checked(object sender, RoutedEventArgs e)
        {
            // The universe controls are enabled only while the universe box is ticked.
            grbRsc.IsEnabled = true;
        }

        private void chbRsc_Unchecked(object sender, RoutedEventArgs e)
        {
            grbRsc.IsEnabled = false;
        }

        private void btnUV_Click(object sender, RoutedEventArgs e)
        {
            // Switching between the lattice and universe forms is left to the host's handler.
            if (OnUniverseOpened != null)
            {
                OnUniverseOpened();
            }
        }

        private void txtIndex_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Editing the index marks the form as changed, so cancelling asks before discarding.
            IsChanged = true;
        }

        private void cmbUniverse_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            IsChanged = true;
        }

        private void TextBlock_MouseRightButtonUp_1(object sender, MouseButtonEventArgs e)
        {
            
        }

        private void TextBlock_PreviewMouseLeftButtonUp_1(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Inserts the clicked TextBlock's Tag at the caret, replacing any selection, and
                // places the caret after the whole tag. A null Tag or sender is caught and leaves
                // the text unchanged.
                var shift = txtCellLogicExpr.SelectionStart < 0 ? 0 : txtCellLogicExpr.SelectionStart;
                var length = txtCellLogicExpr.SelectionLength;
                var str = txtCellLogicExpr.Text.Remove(shift, length);
                txtCellLogicExpr.Text = str.Insert(shift, (sender as TextBlock).Tag.ToString());
                txtCellLogicExpr.Focus();
                txtCellLogicExpr.SelectionStart = shift + (sender as TextBlock).Tag.ToString().Length;
            }
            catch
            { }
        }

        private void cmbUniverse_KeyDown(object sender, KeyEventArgs e)
        {
            // The universe combo accepts only main-row digits, numpad digits and Backspace; all
            // other keys are marked Handled.
            if (e.Key < Key.D0 || e.Key > Key.D9)
            {
                if (e.Key < Key.NumPad0 || e.Key > Key.NumPad9)
                {
                    if (e.Key != Key.Back)
                    {
                        e.Handled = true;
                    }
                }
            }
        }

        private void cmbUniverse_KeyUp(object sender, KeyEventArgs e)
        {
            // Releasing either Shift key clears IsShift.
            if (e.Key == Key.LeftShift || e.Key == Key.RightShift)
            {
                IsShift = false;
            }
        }
        
    }
}
