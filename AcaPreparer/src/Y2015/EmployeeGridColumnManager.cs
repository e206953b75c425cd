using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using GridViewColumn = Telerik.Windows.Controls.GridViewColumn;

namespace AcaPreparer.Y2015
{
	/// <summary>
	/// Whole-column selection in the employee grids (the left and right grid of the 1095-C page,
	/// the one grid of the 1095-B page): a click on a column header selects that column for the
	/// column commands (cut, copy, paste, find, sort, import) and clears any column or cells
	/// selected in the other grids.
	/// </summary>
	public class EmployeeGridColumnManager
	{
		public static RadGridView LeftGrid { get; set; }
		public static RadGridView RightGrid { get; set; }
		public static GridViewColumn CoveredIndividualsColumn { get; set; }
		public static RadGridView CoveredIndividualsGrid { get; set; }

		public static ColumnSelector Selector { get; } = new ColumnSelector();

		/// <summary>
		/// Selects the header's column in place of the columns selected before.
		/// </summary>
		public static void OnColumnHeaderClick(GridViewHeaderCell headerCell)
		{
			GridViewBoundColumnBase column = headerCell?.DataColumn;
			if (column == null)
				return;

			RadGridView grid = (RadGridView)column.DataControl;
			if ((Keyboard.Modifiers & ModifierKeys.Control) == 0)
			{
				foreach (GridViewBoundColumnBase selected in Selector.SelectedColumns.Where(c => c != column).ToList())
					Selector.DeselectColumn(selected, (RadGridView)selected.DataControl, SelectionMode.Extended);
			}

			// Only one grid holds a selection at a time.
			Selector.IsSelectingColumn = true;
			foreach (RadGridView other in new[] { LeftGrid, RightGrid }.Where(g => (g != null) && (g != grid)))
				other.SelectedCells.Clear();
			Selector.IsSelectingColumn = false;
			ClearCoveredIndividualColumns();

			Selector.SelectColumn(column, grid, SelectionMode.Extended);
			EvaluateEditMenus();
		}

		/// <summary>
		/// Before a column header's menu opens: the column is selected if it is not already, the
		/// commands that write are offered only on an editable column and Select/Deselect All only
		/// on a check box column. False when the menu belongs to no column.
		/// </summary>
		public static bool OnContextMenuOpening(GridViewHeaderCell headerCell, ContextMenu menu, string header)
		{
			GridViewBoundColumnBase column = headerCell?.DataColumn;
			if ((column == null) || (menu == null))
				return false;

			if (!Selector.SelectedColumns.Contains(column))
				OnColumnHeaderClick(headerCell);

			bool isEditable = !column.IsReadOnly && (column != CoveredIndividualsColumn);
			foreach (MenuItem item in menu.Items.OfType<MenuItem>())
			{
				string command = (item.Header ?? "").ToString();
				if (command.StartsWith("Select/Deselect"))
					item.Visibility = ((isEditable && (column is GridViewCheckBoxColumn)) ? Visibility.Visible : Visibility.Collapsed);
				else if (command.StartsWith("Cut") || command.StartsWith("Paste") || command.StartsWith("Import") || command.Contains("Replace"))
					item.IsEnabled = isEditable;
			}
			return true;
		}

		/// <summary>
		/// The Edit menu's column commands follow whether any column is selected, and its
		/// covered-individual removals whether the selected employee has any.
		/// </summary>
		public static void EvaluateEditMenus()
		{
			PreparerWindow.ViewModel vm = PreparerWindow.Instance.Vm;
			vm.IsColumnSelected = (Selector.SelectedColumns.Count > 0) || (CoveredIndividualGridColumnManager.Selector.SelectedColumns.Count > 0);
			vm.HasCoveredIndividuals = (vm.CoveredIndividuals != null) && (vm.CoveredIndividuals.Count > 0);
		}

		/// <summary>
		/// Drops the column and cell selection of the covered individuals grid.
		/// </summary>
		internal static void ClearCoveredIndividualColumns()
		{
			CoveredIndividualGridColumnManager.Selector.IsSelectingColumn = true;
			CoveredIndividualGridColumnManager.Selector.SelectedColumns.Clear();
			(CoveredIndividualsGrid ?? CoveredIndividualGridColumnManager.Grid)?.SelectedCells.Clear();
			CoveredIndividualGridColumnManager.Selector.IsSelectingColumn = false;
		}
	}
}
