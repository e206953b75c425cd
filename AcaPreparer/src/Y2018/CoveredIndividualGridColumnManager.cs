using System.Windows.Controls;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace AcaPreparer.Y2018
{
    /// <summary>
    /// Whole-column selection on the covered individuals grid of the employee step, for its
    /// column menu and the Edit menu's cut, copy and paste. The 2019 and 2020 steps use these
    /// members through their own year's class.
    /// </summary>
    public class CoveredIndividualGridColumnManager
    {
        protected CoveredIndividualGridColumnManager()
        {
        }

        public static ColumnSelector Selector { get; } = new ColumnSelector();

        public static RadGridView Grid { get; set; }

        public static RadGridView EmployeeLeftGrid { get; set; }

        public static RadGridView EmployeeRightGrid { get; set; }

        /// <summary>
        /// Selects the column of the header cell, alone: a selected employee column is cleared and
        /// the employee grids go back to selecting their (selected) employee row.
        /// </summary>
        public static void OnColumnHeaderClick(GridViewHeaderCell headerCell)
        {
            var column = headerCell?.DataColumn;
            if (column == null || Grid == null)
                return;

            EmployeeGridColumnManager.ClearSelectedColumns(EmployeeGridColumnManager.Selector);
            foreach (var employeeGrid in new[] { EmployeeLeftGrid, EmployeeRightGrid })
            {
                if (employeeGrid == null)
                    continue;
                employeeGrid.SelectionUnit = GridViewSelectionUnit.FullRow;
                employeeGrid.SelectionMode = SelectionMode.Single;
            }

            EmployeeGridColumnManager.ClearSelectedColumns(Selector);
            Selector.SelectColumn(column, Grid, SelectionMode.Extended);
            EmployeeGridColumnManager.EvaluateEditMenus();
        }
    }
}
