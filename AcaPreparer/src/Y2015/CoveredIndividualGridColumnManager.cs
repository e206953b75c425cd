using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace AcaPreparer.Y2015
{
	/// <summary>
	/// Whole-column selection in the covered individuals grid: a click on a column header selects
	/// that column for the column commands and clears the column and cell selection of the
	/// employee grids.
	/// </summary>
	public class CoveredIndividualGridColumnManager
	{
		public static RadGridView Grid { get; set; }
		public static RadGridView EmployeeLeftGrid { get; set; }
		public static RadGridView EmployeeRightGrid { get; set; }

		public static ColumnSelector Selector { get; } = new ColumnSelector();

		/// <summary>
		/// Selects the header's column in place of the columns selected before.
		/// </summary>
		public static void OnColumnHeaderClick(GridViewHeaderCell headerCell)
		{
			GridViewBoundColumnBase column = headerCell?.DataColumn;
			if (column == null)
				return;

			RadGridView grid = (RadGridView)column.DataControl ?? Grid;
			if ((Keyboard.Modifiers & ModifierKeys.Control) == 0)
			{
				foreach (GridViewBoundColumnBase selected in Selector.SelectedColumns.Where(c => c != column).ToList())
					Selector.DeselectColumn(selected, grid, SelectionMode.Extended);
			}

			EmployeeGridColumnManager.Selector.IsSelectingColumn = true;
			EmployeeGridColumnManager.Selector.SelectedColumns.Clear();
			foreach (RadGridView employeeGrid in new[] { EmployeeLeftGrid, EmployeeRightGrid }.Where(g => g != null))
				employeeGrid.SelectedCells.Clear();
			EmployeeGridColumnManager.Selector.IsSelectingColumn = false;

			Selector.SelectColumn(column, grid, SelectionMode.Extended);
			EmployeeGridColumnManager.EvaluateEditMenus();
		}
	}
}
