/*
 * Extension helpers that find the row and cell containers of a WPF DataGrid and read or write the
 * text shown in a cell. GetCellValue and SetCellValue call GetRow, then GetCell, and GetCell finds
 * the row's cells presenter with GetVisualChild. Because rows and cells can be virtualized, GetRow
 * and GetCell scroll the grid to create the missing containers, so these calls can move the user's
 * scroll position.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace MCTRAN.Controls
{
    public static class DataGridUtility
    {

        /// <summary>
        /// Searches depth first and returns the first match. Each child is tested before the search
        /// goes into its own children. Returns default(T), which is null, when no descendant
        /// matches.
        /// </summary>
        public static T GetVisualChild<T>(Visual parrent) where T : Visual
        {
            T child = default(T);
            int numVisuals = VisualTreeHelper.GetChildrenCount(parrent);
            for (int i = 0; i < numVisuals; i++)
            {
                Visual v = (Visual)VisualTreeHelper.GetChild(parrent, i);
                child = v as T;
                if (child != null)
                {
                    break;
                }
                child = GetVisualChild<T>(v);
                if (child != null)
                {
                    break;
                }
            }
            return child;
        }

        public static DataGridRow GetSelectedRow(this DataGrid grid)
        {
            return (DataGridRow)grid.ItemContainerGenerator.ContainerFromIndex(grid.SelectedIndex);
        }

        public static DataGridRow GetRow(this DataGrid grid, int index)
        {
            DataGridRow row = (DataGridRow)grid.ItemContainerGenerator.ContainerFromIndex(index);
            // A null container usually means the row is virtualized. UpdateLayout and
            // ScrollIntoView let the generator create it, but the second lookup can still return
            // null.
            if (row == null)
            {
                // may be virtualized, bring into view and try again
                grid.UpdateLayout();
                grid.ScrollIntoView(grid.Items[index]);
                row = (DataGridRow)grid.ItemContainerGenerator.ContainerFromIndex(index);
            }
            return row;
        }

        public static DataGridCell GetCell(this DataGrid grid, DataGridRow row, int column)
        {
            if (row != null)
            {
                DataGridCellsPresenter presenter = GetVisualChild<DataGridCellsPresenter>(row);

                // The presenter only exists once the row's template has been applied. Scrolling to
                // the row and column gives WPF the chance to build it.
                if (presenter == null)
                {
                    // may be virtualized, bring into view and try again
                    grid.ScrollIntoView(row, grid.Columns[column]);
                    presenter = GetVisualChild<DataGridCellsPresenter>(row);
                }

                DataGridCell cell = (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(column);
                return cell;
            }
            return null;
        }

        /// <summary>
        /// Convenience overload that resolves the row by index, then looks up the cell.
        /// </summary>
        public static DataGridCell GetCell(this DataGrid grid, int rowIndex, int columnIndex)
        {
            DataGridRow row = grid.GetRow(rowIndex);
            return grid.GetCell(row, columnIndex);
        }

        public static string GetCellValue(this DataGrid grid, int rowIndex, int columnIndex)
        {
            DataGridRow row = grid.GetRow(rowIndex);
            DataGridCell cell = grid.GetCell(row, columnIndex);
            // Only TextBlock and TextBox content is read. Any other cell content, such as a
            // CheckBox, gives an empty string.
            if (cell.Content is TextBlock)
                return (cell.Content as TextBlock).Text;
            else if (cell.Content is TextBox)
                return (cell.Content as TextBox).Text;

            return "";
        }

        public static void SetCellValue(this DataGrid grid, int rowIndex, int columnIndex,string value)
        {
            DataGridRow row = grid.GetRow(rowIndex);
            DataGridCell cell = grid.GetCell(row, columnIndex);
            // Cells holding any other content are left unchanged, and no error is reported.
            if (cell.Content is TextBlock)
                (cell.Content as TextBlock).Text = value;
            else if (cell.Content is TextBox)
                (cell.Content as TextBox).Text = value;
        }
    }
}
