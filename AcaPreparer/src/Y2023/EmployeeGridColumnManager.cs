using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace AcaPreparer.Y2023
{
    /// <summary>
    /// The whole-column selection of the 2023 employee grids (a click on a column header selects the
    /// column for the Edit menu and the header's context menu: cut, copy, paste, find, sort, import).
    /// The employee step sets the grids when it is created.
    /// </summary>
    public static class EmployeeGridColumnManager
    {
        public static RadGridView LeftGrid { get; set; }

        /// <summary>
        /// The second employee grid (the coverage columns of the 1095-C step; the 1095-B step has one grid).
        /// </summary>
        public static RadGridView RightGrid { get; set; }

        public static Telerik.Windows.Controls.GridViewColumn CoveredIndividualsColumn { get; set; }

        public static RadGridView CoveredIndividualsGrid { get; set; }

        public static ColumnSelector Selector { get; } = new ColumnSelector();

        /// <summary>
        /// Selects the header's column (the only selected column of the employee and covered
        /// individual grids from then on); a click on the selected column's header keeps it.
        /// </summary>
        public static void OnColumnHeaderClick(GridViewHeaderCell headerCell)
        {
            GridViewBoundColumnBase column = headerCell?.DataColumn;
            if (column == null || Selector.SelectedColumns.Contains(column))
                return;

            clearColumns(Selector, LeftGrid, RightGrid);
            clearColumns(CoveredIndividualGridColumnManager.Selector, CoveredIndividualsGrid);
            Selector.SelectColumn(column, (RadGridView)column.DataControl, SelectionMode.Extended);
            EvaluateEditMenus();
        }

        /// <summary>
        /// The header's context menu acts on its column, so the column is selected first; Select/Deselect
        /// All is offered for check box columns only. False when the menu has no column to act on.
        /// </summary>
        public static bool OnContextMenuOpening(GridViewHeaderCell headerCell, ContextMenu contextMenu, string header)
        {
            GridViewBoundColumnBase column = headerCell?.DataColumn;
            if (column == null || contextMenu == null)
                return false;

            OnColumnHeaderClick(headerCell);
            foreach (MenuItem item in contextMenu.Items.OfType<MenuItem>().Where(i => "Select/Deselect All".Equals(i.Header)))
                item.Visibility = column is GridViewCheckBoxColumn ? Visibility.Visible : Visibility.Collapsed;
            return true;
        }

        /// <summary>
        /// The Edit menu's column commands (find, sort, import) follow whether a column is selected.
        /// </summary>
        public static void EvaluateEditMenus()
        {
            if (PreparerWindow.Instance != null)
                PreparerWindow.Instance.Vm.IsColumnSelected = Selector.SelectedColumns.Count > 0 || CoveredIndividualGridColumnManager.Selector.SelectedColumns.Count > 0;
        }

        /// <summary>
        /// Forgets the selector's columns and the cells they selected in the grids.
        /// </summary>
        internal static void clearColumns(ColumnSelector selector, params RadGridView[] grids)
        {
            selector.SelectedColumns.Clear();
            selector.IsSelectingColumn = true;
            foreach (RadGridView grid in grids.Where(g => g != null))
                grid.SelectedCells.Clear();
            selector.IsSelectingColumn = false;
        }
    }
}
