/*
 * Edits the universes after the first two in Params.General.Universes through a DataTable bound to
 * grdSource. Initiate loads the table and keeps a text snapshot of it. Cancel rebuilds that
 * snapshot from the table to see whether anything changed, and asks whether to save. Save first
 * checks every Index, then writes the rows back onto the list by position, trims any surplus,
 * clears the saved flag and raises OnClosed. New and Delete change only the table, so nothing
 * reaches the list until Save.
 */
using System.Windows.Controls;
using System.Data;
using System.Windows;
using Xceed.Wpf.Toolkit;
using Params;
using System.Linq;
using System;
using System.Windows.Input;
using System.Windows.Media;

namespace MCTRAN.Pages
{
    public partial class UC_Universe : UserControl, DialogInterface
    {
        #region Properties
        /// <summary>
        /// Created on the first Initiate and refilled on each later one; Index is typed uint and
        /// Color holds a WPF Color.
        /// </summary>
        private DataTable TBL { get; set; }
        #endregion

        /// <summary>
        /// Snapshot of the table as loaded, one index.description.R.G.B line per row, which
        /// btnCancel compares against; Parameter is not part of it.
        /// </summary>
        string initiate = "";
        public UC_Universe()
        {
            InitializeComponent();
        }
        #region Controller
        public void Initiate()
        {
            if (TBL == null)
            {
                TBL = new DataTable();
                TBL.Columns.Add("Index", typeof(uint));
                TBL.Columns.Add("Parameter");
                TBL.Columns.Add("Description");
                TBL.Columns.Add("Color", typeof(System.Windows.Media.Color));
            }
            TBL.Rows.Clear();
            initiate = "";
            // Starts at position 2, so the first two universes are never shown or written back
            // here.
            for (int i = 2; i < Params.General.Universes.Count; i++)
            {
                DataRow row = TBL.NewRow();
                row["Index"] = Params.General.Universes.ElementAt(i).Index;
                row["Parameter"] = Params.General.Universes.ElementAt(i).Parameter ?? "";
                row["Description"] = Params.General.Universes.ElementAt(i).Description ?? "";
                row["Color"] = Params.General.Universes.ElementAt(i).Color;
                initiate += Params.General.Universes.ElementAt(i).Index + "." + Params.General.Universes.ElementAt(i).Description + "." + Params.General.Universes.ElementAt(i).Color.R + "." + Params.General.Universes.ElementAt(i).Color.G + "." + Params.General.Universes.ElementAt(i).Color.B + "\n";
                TBL.Rows.Add(row);
            }
            grdSource.ItemsSource = null;
            grdSource.ItemsSource = TBL.AsDataView();
        }
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            string temp = "";
            for (int i = 0; i < TBL.Rows.Count; i++)
            {
                DataRow row = TBL.Rows[i];
                // Builds the snapshot in the same format as Initiate, so any edit to an index,
                // description or colour makes the two strings differ.
                temp += row["Index"].ToString() + "." + row["Description"].ToString() + "." + ((System.Windows.Media.Color)row["Color"]).R + "." + ((System.Windows.Media.Color)row["Color"]).G + "." + ((System.Windows.Media.Color)row["Color"]).B + "\n";
            }
            if (temp != initiate)
            {
                // Yes saves, and btnSave raises OnClosed; Cancel keeps the dialog open; No falls
                // through, and Initiate reloads the table to drop the edits before closing.
                MessageBoxResult result = Xceed.Wpf.Toolkit.MessageBox.Show(Params.General.GetMessage("univ_edit_cancel"), General.Project, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                if (result == MessageBoxResult.Yes)
                {
                    btnSave_Click(null, null);
                    return;
                }
                else if (result == MessageBoxResult.Cancel) return;
            }
            Initiate();
            if (OnClosed != null) OnClosed(this);
        }
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Every row is checked before anything is written, so a bad index leaves
            // Params.General.Universes unchanged.
            for (int i = 0; i < TBL.Rows.Count; i++)
            {
                DataRow row = TBL.Rows[i];
                // An Index that cannot be parsed, for example an empty one from a new row when
                // the table was empty, is reported like a non-positive one.
                int parsedIndex;
                if (!int.TryParse(row["Index"].ToString(), out parsedIndex) || parsedIndex <= 0)
                {
                    Xceed.Wpf.Toolkit.MessageBox.Show(Params.General.GetMessage("univ_index_error"), General.Project, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                    return;
                }
            }
            // With the two built-in universes plus three more and 2 rows, positions 2 and 3 are
            // overwritten and position 4 is removed; with 4 rows, positions 2 to 4 are overwritten
            // and one universe is added.
            for (int i = 0; i < TBL.Rows.Count; i++)
            {
                DataRow row = TBL.Rows[i];
                Universe univ;
                // Rows overwrite existing universes by position; rows past the end add new ones.
                // Universes past the last row are removed after the loop.
                if (Params.General.Universes.Count > i + 2) univ = Params.General.Universes.ElementAt(i + 2);
                else
                {
                    univ = new Universe();
                    Params.General.Universes.Add(univ);
                }
                univ.Index = int.Parse(row["Index"].ToString());
                if (univ.Index <= 0) { Xceed.Wpf.Toolkit.MessageBox.Show(Params.General.GetMessage("univ_index_error"), General.Project, MessageBoxButton.YesNoCancel, MessageBoxImage.Question); return; }
                univ.Description = row["Description"].ToString();
                try
                {
                    // A row whose Color cannot be cast, such as an empty cell, keeps the
                    // universe's current colour.
                    univ.Color = (System.Windows.Media.Color)row["Color"];
                }
                catch { }
            }
            while (Params.General.Universes.Count > TBL.Rows.Count + 2)
                Params.General.Universes.RemoveAt(Params.General.Universes.Count - 1);
            // Clears Params.General.IsSaved now that the universe list has changed.
            Params.General.IsSaved = false;
            if (OnClosed != null) OnClosed(this);
        }
        private void btnNew_Click(object sender, RoutedEventArgs e)
        {
            DataRow row = TBL.NewRow();
            try
            {
                // The next index is the last row's plus one, so 7 gives 8; on an empty table the
                // lookup throws, the error is swallowed and Index stays empty. Duplicates are not
                // checked.
                row["Index"] = int.Parse(TBL.Rows[TBL.Rows.Count - 1]["Index"].ToString()) + 1;
            }
            catch { }
            row["Description"] = "";
            row["Color"] = System.Windows.Media.Colors.White;
            TBL.Rows.Add(row);
            grdSource.ItemsSource = null;
            grdSource.ItemsSource = TBL.AsDataView();
            // Scrolls to the row just added, which is last in the view.
            if (TBL.Rows.Count > 0) grdSource.ScrollIntoView(grdSource.Items[TBL.Rows.Count - 1]);
        }
        private void btnDeleteSource_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DataRowView selected = grdSource.SelectedItem as DataRowView;
                // IndexOf gives -1 for a row that is not in TBL, which is handled the same as no
                // selection.
                int index = selected == null ? -1 : TBL.Rows.IndexOf(selected.Row);
                // Any row can be deleted; the two built-in universes are not in the table.
                if (index < 0) return;

                TBL.Rows.RemoveAt(index);
                // Rebinding refreshes the grid after the removal, as btnNew does after an
                // addition.
                grdSource.ItemsSource = null;
                grdSource.ItemsSource = TBL.AsDataView();
            }
            catch { }
        }
        #endregion

        #region DialogInterface
        /// <summary>
        /// Returns true; Open and Cancel do nothing, so the dialog's work happens in the button
        /// handlers and OnClosed.
        /// </summary>
        public bool Apply()
        {
            return true;
        }
        public void Open(Border dialog, Border mask, DialogInterface show)
        {
        }
        /// <summary>
        /// Raised by btnSave, and by btnCancel when it closes, with this control as the argument.
        /// </summary>
        public event Closed OnClosed;
        public void Cancel()
        {
        }
        public event Opening OnOpening;
        #endregion

        private void grdSource_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            UIElement keyDownedControl = e.OriginalSource as UIElement;
            if (e.Key == Key.Return && keyDownedControl != null)
            {
                // Enter moves focus to the next element in place of the grid's own Enter handling;
                // Handled stops the grid from also acting on the key.
                e.Handled = true;
                keyDownedControl.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }
    }
}
