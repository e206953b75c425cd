/*
 * Runs when a grid row's data-cells presenter loads: it moves up the visual tree to the row and
 * its RadGridView and realigns the row's frozen-columns splitter. The shadow is then faded out
 * unless the grid is marked as showing shadows.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using static AcaPreparer.PreparerWindow.ViewModel;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace AcaPreparer
{
	/// <summary>
	/// Interaction logic for GridRowTemplate.xaml
	/// </summary>
	public partial class GridRowTemplate : ResourceDictionary
	{
		public GridRowTemplate()
		{
			InitializeComponent();
		}

		private void PART_DataCellsPresenter_Loaded(object sender, RoutedEventArgs e)
		{
			var dataCellsPre = sender as DataCellsPresenter;
			if (dataCellsPre == null)
				return;

			// Each step up the tree may fail when the presenter is not inside a grid row, so the
			// handler quietly does nothing.
			var row = dataCellsPre.GetVisualParent<GridViewRow>();
			if (row == null)
				return;

			var grid = row.GetVisualParent<RadGridView>();
			if (grid == null)
				return;

			// Header rows take the header variant, which also applies the header border brush.
			if (row.GetType() == typeof(GridViewHeaderRow))
				GridViewSplitterManager.FixHeaderRowColumnSplitters(grid, row);
			else
				GridViewSplitterManager.FixRowColumnSplitters(grid, row);

			// A grid with no entry in the shared dictionary is treated as having shadows hidden.
			if (!GridViewSplitterManager.AreSplitterShadowsVisibleForGrid.ContainsKey(grid) || !GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[grid])
				GridViewSplitterManager.CollapseRowColumnSplitterShadows(grid, row);
		}
	}
}
