using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using GridViewColumn = Telerik.Windows.Controls.GridViewColumn;

namespace AcaPreparer.Y2024
{
	/// <summary>
	/// Whole-column selection on the 2024 employee grids (left and right), for the column tools:
	/// cut, copy, paste, find, sort, import and select/deselect all. One column is selected at a
	/// time, and selecting it clears the covered-individual grid's column.
	/// </summary>
	public class EmployeeGridColumnManager
	{
		public static ColumnSelector Selector { get; } = new ColumnSelector();

		public static RadGridView LeftGrid { get; set; }

		public static RadGridView RightGrid { get; set; }

		public static RadGridView CoveredIndividualsGrid { get; set; }

		/// <summary>
		/// The covered-individual count column: not a value of the employee, so it is not selected.
		/// </summary>
		public static GridViewColumn CoveredIndividualsColumn { get; set; }

		public static void OnColumnHeaderClick(GridViewHeaderCell headerCell)
		{
			var column = headerCell.DataColumn;
			if (column == null || column == CoveredIndividualsColumn)
				return;

			CoveredIndividualGridColumnManager.ClearSelection();
			if (!Selector.SelectedColumns.Contains(column))
			{
				ClearSelection();
				Selector.SelectColumn(column, (RadGridView)column.DataControl, SelectionMode.Extended);
			}

			EvaluateEditMenus();
		}

		/// <summary>
		/// Selects the column whose header is right-clicked and fits its menu; false when the column
		/// has no menu.
		/// </summary>
		public static bool OnContextMenuOpening(GridViewHeaderCell headerCell, ContextMenu menu, string header)
		{
			var column = headerCell.DataColumn;
			if (column == null || column == CoveredIndividualsColumn)
				return false;

			OnColumnHeaderClick(headerCell);

			// Select/Deselect All is for check-box columns only.
			foreach (var item in menu.Items.OfType<MenuItem>().Where(m => "Select/Deselect All".Equals(m.Header)))
				item.Visibility = column is GridViewCheckBoxColumn ? Visibility.Visible : Visibility.Collapsed;

			return true;
		}

		/// <summary>
		/// The Edit menu's column tools are on while an employee column is selected.
		/// </summary>
		public static void EvaluateEditMenus()
		{
			PreparerWindow.Instance.Vm.IsColumnSelected = Selector.SelectedColumns.Count > 0;
		}

		internal static void ClearSelection()
		{
			foreach (var column in Selector.SelectedColumns.ToList())
				Selector.DeselectColumn(column, (RadGridView)column.DataControl, SelectionMode.Extended);
		}
	}
}
