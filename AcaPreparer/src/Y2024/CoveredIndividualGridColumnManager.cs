using System.Linq;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace AcaPreparer.Y2024
{
	/// <summary>
	/// Whole-column selection on the 2024 covered-individual grid (cut, copy, paste and
	/// select/deselect all); selecting a column here clears the employee grids' column.
	/// </summary>
	public class CoveredIndividualGridColumnManager
	{
		public static ColumnSelector Selector { get; } = new ColumnSelector();

		public static RadGridView Grid { get; set; }

		public static RadGridView EmployeeLeftGrid { get; set; }

		public static RadGridView EmployeeRightGrid { get; set; }

		public static void OnColumnHeaderClick(GridViewHeaderCell headerCell)
		{
			var column = headerCell.DataColumn;
			if (column == null)
				return;

			EmployeeGridColumnManager.ClearSelection();
			if (!Selector.SelectedColumns.Contains(column))
			{
				ClearSelection();
				Selector.SelectColumn(column, Grid, SelectionMode.Extended);
			}

			EmployeeGridColumnManager.EvaluateEditMenus();
		}

		internal static void ClearSelection()
		{
			foreach (var column in Selector.SelectedColumns.ToList())
				Selector.DeselectColumn(column, Grid, SelectionMode.Extended);
		}
	}
}
