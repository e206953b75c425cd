/*
 * Handles clipboard, context-menu, navigation and cell-edit events for an employee editor. Each
 * employee row is split across two grids, leftGrid and rightGrid, and a third grid,
 * coveredIndividualsGrid, holds the selected employee's covered individuals. The public Cut, Copy
 * and Paste commands choose their target in a fixed order: a selected employee column, then a
 * selected covered-individual column, then selected covered-individual rows. Clipboard text is
 * read as newline-separated lines of tab-separated fields, with carriage returns removed. Column
 * paste, column cut and cell editors trigger validation of the changed covered individual and then
 * the selected employee.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Linq;
using System.Text;
using AcaSupport;
using AcaPreparer.Y2024;
using static AcaPreparer.PreparerWindow.ViewModel;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using GridViewColumn = Telerik.Windows.Controls.GridViewColumn;
using Label = System.Windows.Controls.Label;

namespace AcaPreparer.F1095C.Y2024
{
	public partial class EmployeeUi : UserControl, IProcessStepUiNew, IEmployeeEditor
	{
		/// <summary>
		/// Pastes the first clipboard line into the selected employee, one tab-separated field per
		/// column. The fields run through leftGrid's columns and then carry on into rightGrid's
		/// columns, stopping when the fields run out. For example, if leftGrid has a row-number
		/// column and two data columns, "a\tb\tc" sets those two columns to a and b, and c goes to
		/// rightGrid's first column. Nothing happens when no employee is selected or the selected
		/// one is deleted, and no validation runs here.
		/// </summary>
		private void employeeRowPaste()
		{
			EmployeeViewModel employeeVm = (EmployeeViewModel)leftGrid.SelectedItem;

			if (employeeVm == null)
				return;
			else if (employeeVm.Entity.AcdStatus == AcdStatus.Deleted)
				return;

			// Carriage returns are removed so that Windows line endings split on "\n" alone. Only
			// the first line is kept, and it is then split on tabs.
			var data = System.Windows.Clipboard.GetText().Replace("\r", "").Split("\n".ToCharArray())[0].Split("\t".ToCharArray()).ToList();

			if (data.Count == 0)
				return;

			int i = 0;
			bool isFirst = false;
			foreach (GridViewColumn column in leftGrid.Columns)
			{
				// first column is row# column
				if (!isFirst)
				{
					isFirst = true;
					continue;
				}

				if (i >= data.Count)
					break;

				// Every column after the row-number column must be a bound column, because this
				// explicit cast throws for any other column type.
				string columnPath = RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)column);
				EmployeeUiShared.SetEmployeeProperty(employeeVm, columnPath, data[i++]);
			}

			// rightGrid has no row-number column to skip, and i carries on from where leftGrid
			// stopped.
			foreach (GridViewColumn column in rightGrid.Columns)
			{
				if (i >= data.Count)
					return;

				string columnPath = RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)column);
				EmployeeUiShared.SetEmployeeProperty(employeeVm, columnPath, data[i++]);
			}
		}

		private void EmployeeRowDelete_Click(object sender, RoutedEventArgs e)
		{
			RemoveSelectedEmployee();
		}

		private void EmployeeRowInsert_Click(object sender, RoutedEventArgs e)
		{
			AddEmployee();
		}

		/// <summary>
		/// Employee rows are not covered here, so nothing happens when only an employee row is
		/// selected. The same order of checks is used by Copy and Paste.
		/// </summary>
		public void Cut()
		{
			if (EmployeeGridColumnManager.Selector.SelectedColumns.Count > 0)
				employeeColumnCut();
			else if (CoveredIndividualGridColumnManager.Selector.SelectedColumns.Count > 0)
				coveredIndividualColumnCut();
			else if (coveredIndividualsGrid.SelectedItems.Count > 0)
				coveredIndividualRowCut();
		}

		public void Copy()
		{
			if (EmployeeGridColumnManager.Selector.SelectedColumns.Count > 0)
				employeeColumnCopy();
			else if (CoveredIndividualGridColumnManager.Selector.SelectedColumns.Count > 0)
				coveredIndividualColumnCopy();
			else if (coveredIndividualsGrid.SelectedItems.Count > 0)
				coveredIndividualRowCopy();
		}

		public void Paste()
		{
			if (EmployeeGridColumnManager.Selector.SelectedColumns.Count > 0)
				employeeColumnPaste();
			else if (CoveredIndividualGridColumnManager.Selector.SelectedColumns.Count > 0)
				coveredIndividualColumnPaste();
			else if (coveredIndividualsGrid.SelectedItems.Count > 0)
				coveredIndividualRowPaste();
		}

		/// <summary>
		/// Find only acts when an employee column is selected. A selected covered-individual column
		/// does nothing here, and the same holds for FindAndReplace and Sort.
		/// </summary>
		public void Find()
		{
			if (EmployeeGridColumnManager.Selector.SelectedColumns.Count > 0)
				columnFind();
		}

		public void FindAndReplace()
		{
			if (EmployeeGridColumnManager.Selector.SelectedColumns.Count > 0)
				columnFindAndReplace();
		}

		public void Sort()
		{
			if (EmployeeGridColumnManager.Selector.SelectedColumns.Count > 0)
				employeeColumnSort();
		}

		public void ImportCsvFile()
		{
			columnImportCsvFile();
		}

		/// <summary>
		/// The menu opens on a row-number presenter, and the row's item is reached through that
		/// presenter's parent cell. Selecting the employee first makes the menu commands act on the
		/// clicked row. In correction mode, the item whose header starts with "Remove Multiple" is
		/// disabled.
		/// </summary>
		private void EmployeeRowContextMenu_Opened(object sender, RoutedEventArgs e)
		{
			ContextMenu menu = (ContextMenu)sender;
			object rowItem = ((GridViewCell)((RowNumberPresenter)menu.PlacementTarget).Parent).ParentRow.Item;

			setSelectedEmployee((EmployeeViewModel)rowItem);

			if (WindowVm.IsCorrectionMode)
			{
				var removeMult = menu.Items.OfType<MenuItem>().Where(m => m.Header.ToString().StartsWith("Remove Multiple")).SingleOrDefault();
				removeMult.IsEnabled = false;
			}
		}

		private void CoveredIndividualColumnCopy_Click(object sender, RoutedEventArgs e)
		{
			coveredIndividualColumnCopy();
		}

		private void coveredIndividualColumnCopy()
		{
			// Only the first selected column is copied, and its DataControl supplies the grid
			// whose items are listed. At least one column must be selected, or this index throws.
			string columnPath = RadGridViewUtility.GetColumnPath(CoveredIndividualGridColumnManager.Selector.SelectedColumns[0]);
			RadGridView grid = (RadGridView)CoveredIndividualGridColumnManager.Selector.SelectedColumns[0].DataControl;
			StringBuilder sb = new StringBuilder();
			// Writes one line per grid item in grid order, skipping deleted rows and rows whose
			// field is disabled, as paste does. This keeps the line count equal to the count of
			// rows paste writes, and a null value becomes an empty line.
			foreach (CoveredIndividualViewModel individualVm in grid.Items)
			{
				if (individualVm.Entity.GetIsDisabledField(columnPath) || individualVm.Entity.AcdStatus == AcdStatus.Deleted)
					continue;

				object colValue = individualVm.Entity.Get(columnPath);

				if (colValue == null)
					colValue = "";

				sb.AppendLine(colValue.ToString());
			}

			// AppendLine ends each value with Environment.NewLine, which includes "\r". Paste
			// removes that again before splitting.
			System.Windows.Clipboard.SetDataObject(sb.ToString());
		}

		private void CoveredIndividualColumnPaste_Click(object sender, RoutedEventArgs e)
		{
			coveredIndividualColumnPaste();
		}

		/// <summary>
		/// Writes clipboard lines down the first selected column of the covered-individual grid.
		/// Each written row gets syncretize handlers and its own validation. The employee is
		/// validated once at the end, after all rows are written.
		/// </summary>
		private void coveredIndividualColumnPaste()
		{
			string columnPath = RadGridViewUtility.GetColumnPath(CoveredIndividualGridColumnManager.Selector.SelectedColumns[0]);
			RadGridView grid = (RadGridView)CoveredIndividualGridColumnManager.Selector.SelectedColumns[0].DataControl;
			// Lines are split the same way as for row paste, but every line is kept, so line n is
			// meant for the nth enabled, non-deleted row.
			var data = System.Windows.Clipboard.GetText().Replace("\r", "").Split("\n".ToCharArray()).ToList();

			if (data.Count == 0)
				return;

			// The clipboard must have at least as many lines as rows with this field enabled.
			// Deleted rows are skipped below and do not count toward that number. Extra lines, such
			// as the empty entry after a trailing newline, are ignored. For example, three enabled
			// rows and "a\nb\nc\n" give four entries, and the paste proceeds.
			if (data.Count < grid.Items.OfType<CoveredIndividualViewModel>().Count(ci => !ci.Entity.GetIsDisabledField(columnPath) && ci.Entity.AcdStatus != AcdStatus.Deleted))
			{
				MessageBox.Show("The clipboard contains fewer items than the grid.  Unable to paste.", "Paste Clipboard", MessageBoxButton.OK, MessageBoxImage.Hand);
				return;
			}

			// i advances only on rows that are written, so skipped rows use up no clipboard line.
			// This matches the order in which coveredIndividualColumnCopy writes its lines.
			int i = 0;
			foreach (CoveredIndividualViewModel individualVm in grid.Items)
			{
				if (individualVm.Entity.GetIsDisabledField(columnPath) || individualVm.Entity.AcdStatus == AcdStatus.Deleted)
					continue;

				individualVm.Entity.Set(columnPath, data[i++]);
				// Syncretize handlers run on each changed individual before that individual is
				// validated.
				EntityDefManager.Instance.RunSyncretizeHandlers(individualVm.CoveredIndividual);
				ValidationManager.Instance.ValidateCoveredIndividualData(WindowVm.CompanyVm.Company, WindowVm.SelectedEmployee.Employee, individualVm.CoveredIndividual);
			}

			// After the loop, the employee is validated once and the shared covered-individual
			// error state for the selected employee is reset.
			ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);
			EmployeeUiShared.ResetSelectedEmployeeHasCoveredIndividualErrors();
		}

		private void CoveredIndividualRowCut_Click(object sender, RoutedEventArgs e)
		{
			coveredIndividualRowCut();
		}

		/// <summary>
		/// Cut copies the selected rows to the clipboard first, then sets every enabled field of
		/// each selected, non-deleted row to "". The row-number column is skipped. No syncretize
		/// handlers or validation run here, unlike column cut.
		/// </summary>
		private void coveredIndividualRowCut()
		{
			if (coveredIndividualsGrid.SelectedItems.Count == 0)
				return;

			coveredIndividualRowCopy();
			foreach (CoveredIndividualViewModel individualVm in coveredIndividualsGrid.SelectedItems)
			{
				if (individualVm.Entity.AcdStatus == AcdStatus.Deleted)
					continue;

				bool isFirst = false;
				foreach (GridViewColumn column in coveredIndividualsGrid.Columns)
				{
					if (!isFirst)
					{
						isFirst = true;
						continue;
					}

					string columnPath = RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)column);

					if (!individualVm.Entity.GetIsDisabledField(columnPath))
						individualVm.Entity.Set(columnPath, "");
				}
			}
		}

		private void CoveredIndividualRowCopy_Click(object sender, RoutedEventArgs e)
		{
			coveredIndividualRowCopy();
		}

		/// <summary>
		/// Loops over grid.Items and not SelectedItems, so rows come out in grid order whatever
		/// order they were selected in. Every field is followed by a tab, including the last one,
		/// and each row ends with "\n". For example, two columns holding "Ann" and null give
		/// "Ann\t\t\n". Disabled fields and deleted rows are copied as well.
		/// </summary>
		private void coveredIndividualRowCopy()
		{
			StringBuilder sb = new StringBuilder();
			foreach (CoveredIndividualViewModel individualVm in coveredIndividualsGrid.Items)
			{
				if (!coveredIndividualsGrid.SelectedItems.Contains(individualVm))
					continue;

				bool isFirst = false;
				foreach (GridViewColumn column in coveredIndividualsGrid.Columns)
				{
					if (!isFirst)
					{
						isFirst = true;
						continue;
					}

					string columnPath = RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)column);
					object colValue = individualVm.Entity.Get(columnPath);

					if (colValue == null)
						colValue = "";

					sb.Append(colValue);
					sb.Append("\t");
				}

				sb.Append("\n");
			}

			System.Windows.Clipboard.SetDataObject(sb.ToString());
		}

		private void CoveredIndividualRowPaste_Click(object sender, RoutedEventArgs e)
		{
			coveredIndividualRowPaste();
		}

		/// <summary>
		/// Writes one clipboard line into a single row, the grid's SelectedItem, even when several
		/// rows are selected.
		/// </summary>
		private void coveredIndividualRowPaste()
		{
			var data = System.Windows.Clipboard.GetText().Replace("\r", "").Split("\n".ToCharArray()).ToList();

			if (data.Count == 0)
				return;

			// Only the first clipboard line is used. TrimEnd removes the trailing tabs and keeps
			// leading ones, so an empty first field stays in its column.
			string rowData = data[0].TrimEnd();
			if (rowData == "")
				return;

			// A deleted row is left unchanged.
			CoveredIndividualViewModel individualVm = (CoveredIndividualViewModel)coveredIndividualsGrid.SelectedItem;
			if (individualVm.Entity.AcdStatus == AcdStatus.Deleted)
				return;

			// For example, "Ann\t\tSmith" gives three fields, and the empty middle field writes ""
			// to the second data column if that field is enabled.
			var cols = rowData.Split("\t".ToCharArray()).ToList();
			if (cols.Count == 0)
				return;

			int i = 0;
			bool isFirst = false;
			foreach (GridViewColumn column in coveredIndividualsGrid.Columns)
			{
				// first column is row# column
				if (!isFirst)
				{
					isFirst = true;
					continue;
				}

				if (i >= cols.Count)
					return;

				string columnPath = RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)column);

				// A disabled field still consumes a clipboard field, so i advances for every
				// column.
				if (!individualVm.Entity.GetIsDisabledField(columnPath))
					individualVm.Entity.Set(columnPath, cols[i]);
				i++;
			}
		}

		private void CoveredIndividualRowInsert_Click(object sender, RoutedEventArgs e)
		{
			AddCoveredIndividual();
		}

		private void CoveredIndividualRowDelete_Click(object sender, RoutedEventArgs e)
		{
			RemoveSelectedCoveredIndividual();
		}

		/// <summary>
		/// Sets up the row menu for the clicked row. If that row is not already selected, the
		/// selection moves to it alone; otherwise an existing multi-row selection is kept, so the
		/// menu commands act on every selected row.
		/// </summary>
		private void CoveredIndividualRowContextMenu_Opened(object sender, RoutedEventArgs e)
		{
			ContextMenu menu = (ContextMenu)sender;
			var rowVm = (CoveredIndividualViewModel)((GridViewCell)((RowNumberPresenter)menu.PlacementTarget).Parent).ParentRow.Item;

			if (!coveredIndividualsGrid.SelectedItems.Contains(rowVm))
				coveredIndividualsGrid.SelectedItem = rowVm;

			// Cut, copy and paste are disabled for the row whose IsEmployee is true, and enabled
			// for all other rows. The three menu items are found by name in the menu's logical
			// tree.
			var ci = AsCoveredIndividual(rowVm.CoveredIndividual);
			AsEmployee(WindowVm.SelectedEmployee.Employee);
			MenuItem ciCutMenu = (MenuItem)LogicalTreeHelper.FindLogicalNode(menu, "coveredIndividualCutMenuItem");
			MenuItem ciCopyMenu = (MenuItem)LogicalTreeHelper.FindLogicalNode(menu, "coveredIndividualCopyMenuItem");
			MenuItem ciPasteMenu = (MenuItem)LogicalTreeHelper.FindLogicalNode(menu, "coveredIndividualPasteMenuItem");

			if (ci.IsEmployee)
			{
				ciCutMenu.IsEnabled = false;
				ciCopyMenu.IsEnabled = false;
				ciPasteMenu.IsEnabled = false;
			}
			else
			{
				ciCutMenu.IsEnabled = true;
				ciCopyMenu.IsEnabled = true;
				ciPasteMenu.IsEnabled = true;
			}
		}

		private void CoveredIndividualColumnCut_Click(object sender, RoutedEventArgs e)
		{
			coveredIndividualColumnCut();
		}

		/// <summary>
		/// Copies the column first, then clears it on every non-deleted row whose IsEmployee is
		/// false, validating each cleared row. Unlike copy and paste, this loop does not check for
		/// disabled fields.
		/// </summary>
		private void coveredIndividualColumnCut()
		{
			coveredIndividualColumnCopy();

			string columnPath = RadGridViewUtility.GetColumnPath(CoveredIndividualGridColumnManager.Selector.SelectedColumns[0]);
			RadGridView gridView = (RadGridView)CoveredIndividualGridColumnManager.Selector.SelectedColumns[0].DataControl;
			foreach (CoveredIndividualViewModel individualVm in gridView.Items)
			{
				// Entity is cast to the Y2024 CoveredIndividual type, so every item in this grid
				// must wrap that type.
				if (!((AcaSupport.F1095C.Y2024.CoveredIndividual)individualVm.Entity).IsEmployee && individualVm.Entity.AcdStatus != AcdStatus.Deleted)
				{
					individualVm.Entity.Set(columnPath, "");
					ValidationManager.Instance.ValidateCoveredIndividualData(WindowVm.CompanyVm.Company, WindowVm.SelectedEmployee.Employee, individualVm.CoveredIndividual);
				}
			}

			ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);
			EmployeeUiShared.ResetSelectedEmployeeHasCoveredIndividualErrors();
		}

		private void CoveredIndividualHeader_Click(object sender, MouseButtonEventArgs e)
		{
			// The clicked header label's parent is the header cell, which is passed to the column
			// manager.
			CoveredIndividualGridColumnManager.OnColumnHeaderClick((GridViewHeaderCell)((Label)sender).Parent);
		}

		/// <summary>
		/// Returns early while a column is being selected, or while this class is itself changing
		/// the selection unit or the selected covered individual. This keeps its own selection
		/// changes from re-entering the handler. Otherwise it clears any column selection and takes
		/// the first removed cell's row as the old row and the first added cell's row as the new
		/// one.
		/// </summary>
		private void CoveredIndividualsGrid_SelectedCellsChanged(object sender, GridViewSelectedCellsChangedEventArgs e)
		{
			if (CoveredIndividualGridColumnManager.Selector.IsSelectingColumn)
				return;

			if (m_isResettingSelectionUnit)
				return;

			if (m_isResettingSelectedCoveredIndividual)
				return;

			CoveredIndividualGridColumnManager.Selector.SelectedColumns.Clear();

			CoveredIndividualViewModel individualVmSelected = null;
			CoveredIndividualViewModel individualVmOld = null;

			if (e.RemovedCells.Count > 0 && e.RemovedCells[0] != null)
			{
				individualVmOld = (CoveredIndividualViewModel)e.RemovedCells[0].Item;
			}

			if (e.AddedCells.Count > 0)
			{
				individualVmSelected = (CoveredIndividualViewModel)e.AddedCells[0].Item;
			}

			//validate individual if it still exists
			if (individualVmOld != null
				&& WindowVm.CoveredIndividuals.Contains(individualVmOld)
				&& individualVmSelected != individualVmOld
			&& individualVmOld != m_previouslySelectedCoveredIndividual)
			{
				EntityDefManager.Instance.RunSyncretizeHandlers(individualVmOld.CoveredIndividual);
				ValidationManager.Instance.ValidateCoveredIndividualData(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee, individualVmOld.CoveredIndividual);
				ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);
			}

			m_previouslySelectedCoveredIndividual = individualVmOld;

			// While this flag is set, any SelectedCellsChanged raised by the selection-unit reset
			// or by setting SelectedCoveredIndividual returns at the guard above.
			m_isResettingSelectedCoveredIndividual = true;
			bool isResetSelectionUnit = setToRowSelectionMode2();

			// needed for when coveredIndividualsGrid selection units were reset
			// but the previously selected employee's covered individual was one of the
			// 3 covered individuals
			// this needs to force setSelectedCoveredIndividual to completely
			// reset the details window.
			if (!isResetSelectionUnit)
				WindowVm.SelectedCoveredIndividual = null;

			WindowVm.SelectedCoveredIndividual = individualVmSelected;
			m_isResettingSelectedCoveredIndividual = false;
		}

		//this covers the deprecated scenario where there were 3 sets of tabs, one for each covered individuals.
		//unfortunately, the scenario is buried horribly deep in steps that occur when the tab window is switched
		//therefore, we need to reset the grid.
		private bool setToRowSelectionMode2()
		{
			// Returns true when the grid already uses the Mixed unit with Single mode. Otherwise
			// it sets Mixed and Extended and returns false. m_isResettingSelectionUnit makes the
			// selection events raised by these property sets return early.
			bool isSelectionOk = true;

			if (coveredIndividualsGrid.SelectionUnit != GridViewSelectionUnit.Mixed ||
				coveredIndividualsGrid.SelectionMode != SelectionMode.Single)
			{
				m_isResettingSelectionUnit = true;
				coveredIndividualsGrid.SelectionUnit = GridViewSelectionUnit.Mixed;
				coveredIndividualsGrid.SelectionMode = SelectionMode.Extended;
				m_isResettingSelectionUnit = false;
				isSelectionOk = false;
			}

			return isSelectionOk;
		}

		/// <summary>
		/// Right-clicking a header that is not selected selects it first, as a header click would.
		/// The Select/Deselect item is shown only when the first covered individual's value in this
		/// column is a bool, so the first row decides for the whole column. The item is hidden when
		/// that value is null or when there are no covered individuals.
		/// </summary>
		private void CoveredIndividualColumnContextMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			Label menuParent = (Label)sender;
			GridViewBoundColumnBase column = ((GridViewHeaderCell)menuParent.Parent).DataColumn;

			if (!CoveredIndividualGridColumnManager.Selector.SelectedColumns.Contains(column))
				CoveredIndividualGridColumnManager.OnColumnHeaderClick((GridViewHeaderCell)menuParent.Parent);

			MenuItem selectDeselect = (MenuItem)LogicalTreeHelper.FindLogicalNode(menuParent.ContextMenu, "coveredIndividualSelectDeselectMenuItem");
			if (WindowVm.CoveredIndividuals.Count == 0)
			{
				selectDeselect.Visibility = Visibility.Collapsed;
				return;
			}

			string columnPath = RadGridViewUtility.GetColumnPath(column);

			object colValue = WindowVm.CoveredIndividuals[0].Entity.Get(columnPath);

			if (colValue == null || colValue.GetType() != typeof(bool))
				selectDeselect.Visibility = Visibility.Collapsed;
			else
				selectDeselect.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// Each navigation button needs a selected employee and a non-empty list. Each one scrolls
		/// leftGrid to the employee it selects.
		/// </summary>
		private void FirstEmployeeButton_Click(object sender, RoutedEventArgs e)
		{
			if (WindowVm.SelectedEmployee == null || WindowVm.Employees.Count == 0)
				return;

			WindowVm.SelectedEmployee = WindowVm.Employees[0];
			leftGrid.ScrollIntoView(WindowVm.SelectedEmployee);
		}

		private void PrevEmployeeButton_Click(object sender, RoutedEventArgs e)
		{
			if (WindowVm.SelectedEmployee == null || WindowVm.Employees.Count == 0)
				return;

			int index = WindowVm.Employees.IndexOf(WindowVm.SelectedEmployee);

			// Already at the first employee, so there is nothing before it.
			if (index == 0)
				return;

			WindowVm.SelectedEmployee = WindowVm.Employees[index - 1];
			leftGrid.ScrollIntoView(WindowVm.SelectedEmployee);
		}

		private void NextEmployeeButton_Click(object sender, RoutedEventArgs e)
		{
			if (WindowVm.SelectedEmployee == null || WindowVm.Employees.Count == 0)
				return;

			int index = WindowVm.Employees.IndexOf(WindowVm.SelectedEmployee);

			// Already at the last employee, so there is nothing after it.
			if (index == WindowVm.Employees.Count - 1)
				return;

			WindowVm.SelectedEmployee = WindowVm.Employees[index + 1];
			leftGrid.ScrollIntoView(WindowVm.SelectedEmployee);
		}

		private void LastEmployeeButton_Click(object sender, RoutedEventArgs e)
		{
			if (WindowVm.SelectedEmployee == null || WindowVm.Employees.Count == 0)
				return;

			WindowVm.SelectedEmployee = WindowVm.Employees[WindowVm.Employees.Count - 1];
			leftGrid.ScrollIntoView(WindowVm.SelectedEmployee);
		}

		/// <summary>
		/// With Control held, every key except A, C, V, X and Z is marked handled, so the grid
		/// never acts on those shortcuts. The five listed keys pass through, and keys pressed
		/// without Control are not affected.
		/// </summary>
		private void grid_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if ((Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.Control)
				return;

			switch (e.Key)
			{
				case Key.A:
				case Key.C:
				case Key.V:
				case Key.X:
				case Key.Z:
					return;
				default:
					e.Handled = true;
					break;
			}
		}

		/// <summary>
		/// Edits on deleted rows are cancelled before any editor is set up. An error cell is
		/// detected by comparing the cell's background with the ErrorBackgroundBrush and
		/// HighlightedErrorBackgroundBrush resources, by reference.
		/// </summary>
		private void grid_PreparingCellForEdit(object sender, GridViewPreparingCellForEditEventArgs e)
		{
			bool isErrCell = false;

			GridViewCell parent = e.EditingElement.ParentOfType<GridViewCell>();
			Brush cellBg = null;

			if (parent != null)
			{
				var vm = (EntityViewModel)((FrameworkElement)parent).DataContext;

				if (vm.Entity.AcdStatus == AcdStatus.Deleted)
				{
					e.Cancel = true;
					parent.IsInEditMode = false;
					return;
				}

				cellBg = ((Control)parent).Background;
			}

			isErrCell = cellBg != null
				&& (cellBg == TryFindResource("ErrorBackgroundBrush")
				|| cellBg == TryFindResource("HighlightedErrorBackgroundBrush"));

			e.EditingElement.SnapsToDevicePixels = true;

			// Each preparer returns at once unless the editing element is of its type, so at most
			// one of them does any work.
			_prepareCheckBoxCell(e, e.EditingElement as CheckBox, parent, isErrCell);
			_prepareTextBoxCell(e, e.EditingElement as TextBox, parent, isErrCell);
			_prepareComboBoxCell(e, e.EditingElement as ComboBox, parent, isErrCell);
		}

		private void _prepareCheckBoxCell(GridViewPreparingCellForEditEventArgs e, CheckBox checkBox, GridViewCell parent, bool isErrCell)
		{
			if (checkBox == null)
				return;

			// The editor's DataContext is set to the row's view model, so the bindings set up
			// below resolve against that row.
			checkBox.DataContext = ((FrameworkElement)parent).DataContext;

			checkBox.Margin = new Thickness(1.2, 0, 0, 0);
			checkBox.Width = 14.4;
			checkBox.HorizontalAlignment = HorizontalAlignment.Center;
			checkBox.VerticalAlignment = VerticalAlignment.Stretch;

			// The edit is kept only when the click landed on the box itself, so a click elsewhere
			// in the cell does not toggle the value.
			bool isMouseOver = checkBox.GetIsMouseOverElement(new Thickness(0, 0, -0.4, 0));

			// In an error cell the first click only enters edit mode, so the toggle is applied on
			// the next render pass and the forced property change refreshes the error state.
			if (isErrCell)
			{
				bool oldValue = checkBox.IsChecked.Value;
				this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new Action(() =>
				{
					if (isMouseOver && checkBox.IsChecked == oldValue)
					{
						checkBox.IsChecked = !checkBox.IsChecked.Value;
						checkBox.GetBindingExpression(CheckBox.IsCheckedProperty)?.UpdateSource();
					}

					((EntityViewModel)((FrameworkElement)e.Row).DataContext).Entity.FireForcePropertyChanged(RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)parent.Column), checkBox.IsChecked);
				}));
			}

			// Cancelling here keeps a click outside the box from opening the editor at all.
			if (!isMouseOver)
				e.Cancel = true;

			// The 1 and X keys toggle the box from the keyboard.
			checkBox.KeyUp += (s2, e2) =>
			{
				if (e2.Key == Key.D1 || e2.Key == Key.X)
					checkBox.IsChecked = !checkBox.IsChecked.Value;
			};

			// Each toggle is written to the entity at once instead of when the edit ends.
			checkBox.SetBinding(CheckBox.IsCheckedProperty, new Binding(((GridViewBoundColumnBase)e.Column).DataMemberBinding.Path.Path) { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
			// Handlers are chosen by grid: a checkbox in leftGrid or rightGrid validates the
			// selected employee, and any other checkbox validates the selected covered individual.
			checkBox.Checked += delegate (object s2, RoutedEventArgs e2)
			{
				RadGridView rgv = (RadGridView)e.Column.DataControl;

				if (rgv == leftGrid || rgv == rightGrid)
					validateSelectedEmployee();
				else
					validateSelectedCoveredIndividual();
			};
		}

		/// <summary>
		/// In an error cell, the current text is pushed through a forced property change as soon as
		/// editing starts. Validation runs when the text box loses focus, not on each keystroke.
		/// </summary>
		private void _prepareTextBoxCell(GridViewPreparingCellForEditEventArgs e, TextBox textBox, GridViewCell parent, bool isErrCell)
		{
			if (textBox == null)
				return;

			textBox.DataContext = ((FrameworkElement)parent).DataContext;

			if (isErrCell)
				((EntityViewModel)((FrameworkElement)e.Row).DataContext).Entity.FireForcePropertyChanged(RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)parent.Column), textBox.Text);

			string path = RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)e.Column);
			textBox.Padding = new Thickness(1, 4, 0, 0);
			// Columns formatted as "0.00" are right-aligned, and all others are left-aligned.
			textBox.TextAlignment = ((GridViewBoundColumnBase)e.Column).DataFormatString == "0.00" ? TextAlignment.Right : TextAlignment.Left;
			textBox.FontWeight = FontWeights.Normal;

			textBox.LostFocus += delegate (object s2, RoutedEventArgs e2)
			{
				RadGridView rgv = (RadGridView)e.Column.DataControl;

				if (rgv == leftGrid || rgv == rightGrid)
					validateSelectedEmployee();
				else
					validateSelectedCoveredIndividual();
			};
		}

		/// <summary>
		/// Validation runs on each selection change. In an error cell, the current value is first
		/// pushed through a forced property change.
		/// </summary>
		private void _prepareComboBoxCell(GridViewPreparingCellForEditEventArgs e, ComboBox comboBox, GridViewCell parent, bool isErrCell)
		{
			if (comboBox == null)
				return;

			comboBox.DataContext = ((FrameworkElement)parent).DataContext;

			if (isErrCell)
				((EntityViewModel)((FrameworkElement)e.Row).DataContext).Entity.FireForcePropertyChanged(RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)parent.Column), comboBox.SelectedValue);

			comboBox.Padding = new Thickness(8, 2, 0, 0);
			comboBox.FontWeight = FontWeights.Normal;

			comboBox.SelectionChanged += delegate (object s2, SelectionChangedEventArgs e2)
			{
				RadGridView rgv = (RadGridView)e.Column.DataControl;

				if (rgv == leftGrid || rgv == rightGrid)
					validateSelectedEmployee();
				else
					validateSelectedCoveredIndividual();
			};

			// In the CountryCode column, each item is shown as the code in a 20-unit-wide block,
			// then " - ", then the country name produced by CountryCodeToCountryNameConverter from
			// the same item.
			if (RadGridViewUtility.GetColumnPath(parent.DataColumn) == "CountryCode")
			{
				FrameworkElementFactory stack = new FrameworkElementFactory(typeof(StackPanel));
				stack.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);

				FrameworkElementFactory codeText = new FrameworkElementFactory(typeof(TextBlock));
				codeText.SetValue(TextBlock.WidthProperty, (double)20);
				codeText.SetBinding(TextBlock.TextProperty, new Binding());
				stack.AppendChild(codeText);

				FrameworkElementFactory dashText = new FrameworkElementFactory(typeof(TextBlock));
				dashText.SetValue(TextBlock.TextProperty, " - ");
				stack.AppendChild(dashText);

				FrameworkElementFactory nameText = new FrameworkElementFactory(typeof(TextBlock));
				nameText.SetBinding(TextBlock.TextProperty, new Binding() { Converter = new CountryCodeToCountryNameConverter() });
				stack.AppendChild(nameText);

				DataTemplate template = new DataTemplate();
				template.VisualTree = stack;

				comboBox.ItemTemplate = template;
			}
		}

	}
}
