using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace AcaPreparer.Y2023
{
    /// <summary>
    /// The whole-column selection of the 2023 covered individuals grid, as EmployeeGridColumnManager
    /// does it for the employee grids. The employee step sets the grids when it is created.
    /// </summary>
    public static class CoveredIndividualGridColumnManager
    {
        public static RadGridView Grid { get; set; }

        public static RadGridView EmployeeLeftGrid { get; set; }

        public static RadGridView EmployeeRightGrid { get; set; }

        public static ColumnSelector Selector { get; } = new ColumnSelector();

        /// <summary>
        /// Selects the header's column (the only selected column of the covered individual and
        /// employee grids from then on); a click on the selected column's header keeps it.
        /// </summary>
        public static void OnColumnHeaderClick(GridViewHeaderCell headerCell)
        {
            GridViewBoundColumnBase column = headerCell?.DataColumn;
            if (column == null || Selector.SelectedColumns.Contains(column))
                return;

            EmployeeGridColumnManager.clearColumns(Selector, Grid);
            EmployeeGridColumnManager.clearColumns(EmployeeGridColumnManager.Selector, EmployeeLeftGrid, EmployeeRightGrid);
            Selector.SelectColumn(column, (RadGridView)column.DataControl, System.Windows.Controls.SelectionMode.Extended);
            EmployeeGridColumnManager.EvaluateEditMenus();
        }
    }
}
