using System.Linq;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using GridViewColumn = Telerik.Windows.Controls.GridViewColumn;

namespace AcaPreparer.Y2018
{
    /// <summary>
    /// Whole-column selection on the employee grids of the employee step (1095-B: one grid,
    /// 1095-C: a left and a right grid). A click on a column header selects that column, for the
    /// column tools of the header menu and the Edit menu (cut, copy, paste, find, replace, sort,
    /// import). The 2019 and 2020 steps use these members through their own year's class.
    /// </summary>
    public class EmployeeGridColumnManager
    {
        protected EmployeeGridColumnManager()
        {
        }

        public static ColumnSelector Selector { get; } = new ColumnSelector();

        public static RadGridView LeftGrid { get; set; }

        public static RadGridView RightGrid { get; set; }

        public static RadGridView CoveredIndividualsGrid { get; set; }

        /// <summary>
        /// The employee column that counts the covered individuals; it holds no value of the
        /// employee, so it is never selected.
        /// </summary>
        public static GridViewColumn CoveredIndividualsColumn { get; set; }

        /// <summary>
        /// Selects the column of the header cell, alone: earlier column selections (also those of
        /// the covered individuals grid) are cleared.
        /// </summary>
        public static void OnColumnHeaderClick(GridViewHeaderCell headerCell)
        {
            var column = headerCell?.DataColumn;
            if (column == null || column == CoveredIndividualsColumn || !(column.DataControl is RadGridView grid))
                return;

            ClearSelectedColumns(CoveredIndividualGridColumnManager.Selector);
            if (CoveredIndividualsGrid != null)
            {
                CoveredIndividualsGrid.SelectionUnit = GridViewSelectionUnit.FullRow;
                CoveredIndividualsGrid.SelectionMode = SelectionMode.Extended;
            }

            ClearSelectedColumns(Selector);
            Selector.SelectColumn(column, grid, SelectionMode.Extended);
            EvaluateEditMenus();
        }

        /// <summary>
        /// Before a column header's menu opens: the column is selected (unless it already is) and
        /// "Select/Deselect All" is offered only for a yes/no column. False when the header has no
        /// menu (the covered individuals count).
        /// </summary>
        public static bool OnContextMenuOpening(GridViewHeaderCell headerCell, ContextMenu menu, string headerText)
        {
            var column = headerCell?.DataColumn;
            if (column == null || column == CoveredIndividualsColumn || menu == null)
                return false;

            if (!Selector.SelectedColumns.Contains(column))
                OnColumnHeaderClick(headerCell);

            bool isYesNo = column.DataMemberBinding != null && PreparerWindow.Instance.Vm.Employees.Count > 0
                && PreparerWindow.Instance.Vm.Employees[0].Entity.Get(column.GetColumnPath()) is bool;
            foreach (var item in menu.Items.OfType<MenuItem>().Where(m => (m.Header as string ?? "").StartsWith("Select/Deselect")))
                item.Visibility = isYesNo ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

            return true;
        }

        /// <summary>
        /// The Edit menu's column tools (find, replace, sort, import) act on a selected employee
        /// column.
        /// </summary>
        public static void EvaluateEditMenus()
        {
            if (PreparerWindow.Instance != null)
                PreparerWindow.Instance.Vm.IsColumnSelected = Selector.SelectedColumns.Count > 0;
        }

        /// <summary>
        /// Deselects every column the selector holds, each in its own grid.
        /// </summary>
        internal static void ClearSelectedColumns(ColumnSelector selector)
        {
            foreach (var column in selector.SelectedColumns.ToList())
            {
                if (column.DataControl is RadGridView grid)
                    selector.DeselectColumn(column, grid, SelectionMode.Extended);
                else
                    selector.SelectedColumns.Remove(column);
            }
        }
    }
}
