/*
 * Tracks a single selected grid column and mirrors it as cell selections in a Telerik RadGridView.
 * SelectColumn replaces the tracked column and selects each of its cells, and DeselectColumn
 * removes the column and unselects its cells. IsSelectingColumn is true only while either method
 * is editing the grid's selected cells.
 */
using System.Collections.ObjectModel;

using Telerik.Windows.Controls;

namespace AcaPreparer
{
	public class ColumnSelector
	{
		#region EventHandlers
		public delegate void SelectedColumnsChangedHandler();
		public event SelectedColumnsChangedHandler SelectedColumnsChanged;
		#endregion

		#region Properties
		private ObservableCollection<GridViewBoundColumnBase> m_selectedColumns = new ObservableCollection<GridViewBoundColumnBase>();
		public ObservableCollection<GridViewBoundColumnBase> SelectedColumns
		{
			get => m_selectedColumns;
			set
			{
				// The field initializer bypasses this setter, so SelectedColumnsChanged is raised
				// only for a collection that has been assigned through it.
				m_selectedColumns = value;
				m_selectedColumns.CollectionChanged += (s, e) =>
				{
					SelectedColumnsChanged?.Invoke();
				};
			}
		}

		public bool IsSelectingColumn { get; set; } = false;
		#endregion

		#region Methods
		public void DeselectColumn(GridViewBoundColumnBase column, RadGridView grid, System.Windows.Controls.SelectionMode selectionMode)
		{
			if (!SelectedColumns.Contains(column))
			{
				return;
			}

			SelectedColumns.Remove(column);

			IsSelectingColumn = true;
			// The selection is expressed as one GridViewCellInfo per row of the column, so the
			// grid must select by cell.
			grid.SelectionUnit = Telerik.Windows.Controls.GridView.GridViewSelectionUnit.Cell;
			grid.SelectionMode = selectionMode;
			foreach (var item in grid.Items)
			{
				// Builds the cell at this row and column to look it up in SelectedCells.
				GridViewCellInfo cell = new GridViewCellInfo(item, column, grid);
				if (grid.SelectedCells.Contains(cell))
				{
					grid.SelectedCells.Remove(cell);
				}
			}
			IsSelectingColumn = false;
		}

		public void SelectColumn(GridViewBoundColumnBase column, RadGridView grid, System.Windows.Controls.SelectionMode selectionMode)
		{
			if (SelectedColumns.Contains(column))
			{
				return;
			}

			// Clear then Add keeps at most one column in the list. With a handler attached, this
			// raises SelectedColumnsChanged twice.
			SelectedColumns.Clear();
			SelectedColumns.Add(column);

			IsSelectingColumn = true;
			grid.SelectionUnit = Telerik.Windows.Controls.GridView.GridViewSelectionUnit.Cell;
			grid.SelectionMode = selectionMode;
			// Clears cells from any earlier selection, so only cells of the new column remain
			// selected, and SelectedColumns lists only the new column.
			grid.SelectedCells.Clear();
			foreach (var item in grid.Items)
			{
				GridViewCellInfo cell = new GridViewCellInfo(item, column, grid);
				if (!grid.SelectedCells.Contains(cell))
				{
					grid.SelectedCells.Add(cell);
				}
			}
			IsSelectingColumn = false;

			// Set only after the cells are added. DeselectColumn does not reset this flag.
			PreparerWindow.Instance.Vm.IsColumnSelected = true;
		}
		#endregion
	}
}
