/*
 * Lets the user edit employee records in two side-by-side grids that share one employee list
 * (WindowVm.Employees), with a separate tab for covered individuals. When the selected row
 * changes, the employee being left is syncretized, and the entry tab is rebound to the new
 * selection. Column commands (cut, copy, paste, find, replace, sort, CSV import) act on the first
 * column in EmployeeGridColumnManager's selection, so one must be selected first. Guard flags
 * (m_isResettingSelectedEmployee, m_isResettingSelectionUnit) make handlers ignore the events that
 * this code raises itself. Between calls, find and replace keep their place in m_lastSearchColumn
 * and m_lastFoundEntity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Input;
using AcaSupport;
using AcaSupport.F1095C.Y2022;
using AcaSupport.Prototypes;
using AcaPreparer.Y2022;
using Microsoft.Win32;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace AcaPreparer.F1095C.Y2022 {
	public partial class EmployeeUi : UserControl, IProcessStepUiNew, IEmployeeEditor {
		#region Highlighting
		/// <summary>
		/// Collects the last binding-path segment of each column in either grid whose
		/// ColumnCategory equals columnCategory, then replaces every employee's
		/// HighlightedProperties with that list. For example, a path "A.B.C" contributes "C".
		/// </summary>
		private void setHighlights(string columnCategory) {
			List<string> properties = new List<string>();

			// Only the listed column types expose ColumnCategory and DataMemberBinding, so each is
			// cast separately; any other column keeps an empty category and path.
			Action<RadGridView> setFunc = delegate(RadGridView grid) {
				foreach (Telerik.Windows.Controls.GridViewColumn column in grid.Columns) {
					string category = "";
					string propertyPath = "";
					if (column is MyGridViewCheckBoxColumn) {
						category = ((MyGridViewCheckBoxColumn)column).ColumnCategory;
						propertyPath = ((MyGridViewCheckBoxColumn)column).DataMemberBinding.Path.Path;
					} else if (column is MyGridViewCheckableListComboBoxColumn) {
						category = ((MyGridViewCheckableListComboBoxColumn)column).ColumnCategory;
						propertyPath = ((MyGridViewCheckableListComboBoxColumn)column).DataMemberBinding.Path.Path;
					} else if (column is MyGridViewComboBoxColumn) {
						category = ((MyGridViewComboBoxColumn)column).ColumnCategory;
						propertyPath = ((MyGridViewComboBoxColumn)column).DataMemberBinding.Path.Path;
					} else if (column is MyGridViewDataColumn) {
						category = ((MyGridViewDataColumn)column).ColumnCategory;
						propertyPath = ((MyGridViewDataColumn)column).DataMemberBinding.Path.Path;
					} else if (column is MyGridViewDataColumn2) {
						category = ((MyGridViewDataColumn2)column).ColumnCategory;
						propertyPath = ((MyGridViewDataColumn2)column).DataMemberBinding.Path.Path;
					} else if (column is SsnDataColumn) {
						category = ((SsnDataColumn)column).ColumnCategory;
						propertyPath = ((SsnDataColumn)column).DataMemberBinding.Path.Path;
					} else if (column is ZipCodeDataColumn) {
						category = ((ZipCodeDataColumn)column).ColumnCategory;
						propertyPath = ((ZipCodeDataColumn)column).DataMemberBinding.Path.Path;
					} else if (column is EmpShareDataColumn) {
						category = ((EmpShareDataColumn)column).ColumnCategory;
						propertyPath = ((EmpShareDataColumn)column).DataMemberBinding.Path.Path;
					}

					if (category != columnCategory) {
						continue;
					}
					int index = propertyPath.LastIndexOf(".");
					properties.Add(propertyPath.Substring(index + 1));
				}
			};

			setFunc(leftGrid);
			setFunc(rightGrid);

			// The list is cleared first, so highlights from an earlier category don't carry over.
			foreach (PreparerWindow.ViewModel.EmployeeViewModel employeeVm in this.WindowVm.Employees) {
				employeeVm.HighlightedProperties.Clear();
				foreach (string property in properties) {
					employeeVm.HighlightedProperties.Add(property);
				}
			}
		}
		#endregion

		/// <summary>
		/// SelectionChanged is a routed event, so selection changes in controls inside the tabs
		/// bubble up here too; the TabItem checks below drop those.
		/// </summary>
		private void TabControl_TabChanged(object sender, SelectionChangedEventArgs e) {
			// Set while the selected employee is being reset, so changes made by that reset are
			// not handled again.
			if (m_isResettingSelectedEmployee) {
				return;
			}

			if (e.AddedItems.Count == 0 && e.RemovedItems.Count == 0) {
				return;
			}

			if (e.AddedItems.Count > 0 && !(e.AddedItems[0] is TabItem)) {
				return;
			}

			if (e.RemovedItems.Count > 0 && !(e.RemovedItems[0] is TabItem)) {
				return;
			}

			TabControl tabControl = (TabControl)sender;
			validateSelectedEmployee();
			// Covered-individual editing is turned on only while the covered-individuals tab is
			// the selected one.
			WindowVm.IsCoveredIndividualsEditingAvailable = (tabControl.SelectedItem == coveredIndividualsTab);
			EmployeeUiShared.ResetCoveredIndividuals(false);
		}

		private void AddEmployeeButton_Click(object sender, System.Windows.RoutedEventArgs e) {
			AddEmployee();
		}

		private void RemoveEmployeeButton_Click(object sender, System.Windows.RoutedEventArgs e) {
			RemoveSelectedEmployee();
		}

		private void AddCoveredIndividualButton_Click(object sender, System.Windows.RoutedEventArgs e) {
			AddCoveredIndividual();
		}

		private void RemoveSelectedCoveredIndividualButton_Click(object sender, System.Windows.RoutedEventArgs e) {
			RemoveSelectedCoveredIndividual();
		}

		/// <summary>
		/// Runs when the cell selection changes in either employee grid. It syncretizes the
		/// employee being left, switches both grids back to single full-row selection, and
		/// publishes the new SelectedEmployee.
		/// </summary>
		private void employeeGrids_SelectedCellsChanged(object sender, GridViewSelectedCellsChangedEventArgs e) {
			// Ignore selection change if a column is being selected since the cell changes are due to column selection.
			if (EmployeeGridColumnManager.Selector.IsSelectingColumn) {
				return;
			}

			// Ignore selection change if we're resetting the grid unit.
			if (m_isResettingSelectionUnit) {
				return;
			}

			// Ignore selection change if we're resetting the selected employee from tab switching.
			if (m_isResettingSelectedEmployee) {
				return;
			}

			// A cell selection replaces any column selection, so the column selection is dropped
			// and the edit menus are updated at the end.
			EmployeeGridColumnManager.Selector.SelectedColumns.Clear();
			this.WindowVm.IsColumnSelected = false;

			PreparerWindow.ViewModel.EmployeeViewModel addedEmployee = null;
			PreparerWindow.ViewModel.EmployeeViewModel removedEmployee = null;

			// Only the first added and first removed cell are read, so the employee is taken from
			// the row of the first cell.
			if (e.RemovedCells.Count > 0 && e.RemovedCells[0] != null) {
				removedEmployee = (PreparerWindow.ViewModel.EmployeeViewModel)e.RemovedCells[0].Item;
			}
			if (e.AddedCells.Count > 0) {
				addedEmployee = (PreparerWindow.ViewModel.EmployeeViewModel)e.AddedCells[0].Item;
			}

			// The employee being left is syncretized only if it is still in the list, is not the
			// row being selected, was not the one just handled, and is not InputOgAced.
			if ((removedEmployee != null) && this.WindowVm.Employees.Contains(removedEmployee) && (addedEmployee != removedEmployee) && (removedEmployee != m_previouslySelectedEmployee)
			    && (removedEmployee.Employee.AcdStatus != AcdStatus.InputOgAced)) {

				runEmployeeSyncretize(removedEmployee.Employee);
			}

			m_previouslySelectedEmployee = removedEmployee;
			// Keeps this handler and TabControl_TabChanged from reacting to the selection and
			// DataContext changes made below until the flag is cleared.
			m_isResettingSelectedEmployee = true;
			if (!setToRowSelectionMode()) {
				// If the selection mode is changed, that means that the cell selection events were triggered.  Clear the SelectedEmployee
				// in case it wasn't actually null.
				this.WindowVm.SelectedEmployee = null;
			}
			this.WindowVm.SelectedEmployee = addedEmployee;
			// Setting DataContext to null and then back to this makes the entry tab rebind to the
			// newly selected employee.
			this.employeeEntryTab.DataContext = null;
			this.employeeEntryTab.DataContext = this;
			m_isResettingSelectedEmployee = false;
			EmployeeUiShared.ResetCoveredIndividuals(false);

			EmployeeGridColumnManager.EvaluateEditMenus();
		}

		/// <summary>
		/// Returns true if both grids were already in single full-row selection, and false if
		/// either had to be switched. The flag set around each switch makes
		/// employeeGrids_SelectedCellsChanged ignore the selection events the switch raises.
		/// </summary>
		private bool setToRowSelectionMode() {
			bool retval = true;

			if ((leftGrid.SelectionUnit != GridViewSelectionUnit.FullRow) || (leftGrid.SelectionMode != System.Windows.Controls.SelectionMode.Single)) {
				m_isResettingSelectionUnit = true;
				leftGrid.SelectionUnit = GridViewSelectionUnit.FullRow;
				leftGrid.SelectionMode = System.Windows.Controls.SelectionMode.Single;
				m_isResettingSelectionUnit = false;
				retval = false;
			}

			if ((rightGrid.SelectionUnit != GridViewSelectionUnit.FullRow) || (rightGrid.SelectionMode != System.Windows.Controls.SelectionMode.Single)) {
				m_isResettingSelectionUnit = true;
				rightGrid.SelectionUnit = GridViewSelectionUnit.FullRow;
				rightGrid.SelectionMode = System.Windows.Controls.SelectionMode.Single;
				m_isResettingSelectionUnit = false;
				retval = false;
			}

			return retval;
		}

		private void leftGrid_BeginningEdit(object sender, GridViewBeginningEditRoutedEventArgs e) {
			setToRowSelectionMode();
			// Records which property is being edited, so the row's view model can mark that field.
			setEditingProperty(e.Cell.DataColumn.DataMemberBinding.Path.Path);
			CoveredIndividualGridColumnManager.Selector.SelectedColumns.Clear();

			// Only the left grid keeps this flag; it is cleared again in leftGrid_CellEditEnded.
			m_isLeftGridInEditMode = true;
		}

		/// <summary>
		/// Clears the marker on all employees, then sets it to the last path segment on the
		/// selected employee. For example, "X.Y" gives "Y"; a path with no dot is kept whole,
		/// because LastIndexOf returns -1 and Substring(0) returns the whole string.
		/// </summary>
		private void setEditingProperty(string propertyName) {
			clearEditingProperty();
			int index = propertyName.LastIndexOf(".");
			propertyName = propertyName.Substring(index + 1);
			if (this.WindowVm.SelectedEmployee != null) {
				this.WindowVm.SelectedEmployee.EditingProperty = propertyName;
			}
		}

		private void clearEditingProperty() {
			// The matches are copied to a list so List.ForEach can be used.
			this.WindowVm.Employees.Where(
				evm => !string.IsNullOrEmpty(evm.EditingProperty)
			).ToList()
				.ForEach(evm => {
					evm.EditingProperty = "";
				});
		}

		private void leftGrid_CellEditEnded(object sender, GridViewCellEditEndedEventArgs e) {
			clearEditingProperty();
			m_isLeftGridInEditMode = false;
		}

		private void rightGrid_BeginningEdit(object sender, GridViewBeginningEditRoutedEventArgs e) {
			setToRowSelectionMode();
			setEditingProperty(e.Cell.DataColumn.DataMemberBinding.Path.Path);
			CoveredIndividualGridColumnManager.Selector.SelectedColumns.Clear();
		}

		private void rightGrid_CellEditEnded(object sender, GridViewCellEditEndedEventArgs e) {
			clearEditingProperty();
		}

		/// <summary>
		/// Toggles the direction stored for propertyName: the first sort of a property is
		/// ascending, the next descending, and so on. The direction is kept in
		/// m_employeeSortDirections.
		/// </summary>
		private void sort(string propertyName, Dictionary<string, bool> sortDirections) {
			bool isAscending = true;
			if (m_employeeSortDirections.ContainsKey(propertyName)) {
				isAscending = !m_employeeSortDirections[propertyName];
			}
			m_employeeSortDirections[propertyName] = isAscending;

			List<PreparerWindow.ViewModel.EmployeeViewModel> sortedEmployees = this.WindowVm.Employees.ToList();

			sortedEmployees.Sort(delegate(PreparerWindow.ViewModel.EmployeeViewModel x, PreparerWindow.ViewModel.EmployeeViewModel y) {
				// The two count columns are compared as numbers. Every other property is compared
				// as its string value, so "10" sorts before "9"; string.Compare orders a null value
				// first.
				if (propertyName == "CoveredIndividualCount") {
					return isAscending ? x.CoveredIndividualCount.CompareTo(y.CoveredIndividualCount) : -(x.CoveredIndividualCount.CompareTo(y.CoveredIndividualCount));
				}
				if (propertyName == "CoveredIndividualVisibleCount") {
					return isAscending ? x.CoveredIndividualVisibleCount.CompareTo(y.CoveredIndividualVisibleCount) : -(x.CoveredIndividualVisibleCount.CompareTo(y.CoveredIndividualVisibleCount));
				}

				string valueX = x.Entity.Get<string>(propertyName, true);
				string valueY = y.Entity.Get<string>(propertyName, true);
				return isAscending ? string.Compare(valueX, valueY) : -(string.Compare(valueX, valueY));
			});

			// The view-model list and the company's Employees are both rebuilt in the sorted
			// order, so the two stay in the same order.
			this.WindowVm.Employees.Clear();
			foreach (PreparerWindow.ViewModel.EmployeeViewModel vm in sortedEmployees) {
				this.WindowVm.Employees.Add(vm);
			}
			AcaSupport.Prototypes.Company company = this.WindowVm.CompanyVm.Company;
			company.Employees.Clear();
			foreach (PreparerWindow.ViewModel.EmployeeViewModel vm in sortedEmployees) {
				company.Employees.Add(vm.Employee);
			}
		}

		private void EmployeeHeader_Click(object sender, MouseButtonEventArgs e) {
			EmployeeGridColumnManager.OnColumnHeaderClick((GridViewHeaderCell)((System.Windows.Controls.Label)sender).Parent);
		}

		private void EmployeeColumnCut_Click(object sender, System.Windows.RoutedEventArgs e) {
			employeeColumnCut();
		}

		/// <summary>
		/// Copies the selected column to the clipboard, then blanks that property on every row in
		/// the column's grid except InputOgAced rows, and revalidates each row it blanks.
		/// </summary>
		private void employeeColumnCut() {
			employeeColumnCopy();

			string propertyName = RadGridViewUtility.GetColumnPath(EmployeeGridColumnManager.Selector.SelectedColumns[0]);
			foreach (PreparerWindow.ViewModel.EmployeeViewModel employeeVm in ((RadGridView)EmployeeGridColumnManager.Selector.SelectedColumns[0].DataControl).Items) {
				if (employeeVm.Entity.AcdStatus != AcdStatus.InputOgAced) {
					EmployeeUiShared.SetEmployeeProperty(employeeVm, propertyName, "");
					ValidationManager.Instance.ValidateEmployeeData(this.m_acaDoc.Company, employeeVm.Employee);
				}
			}
		}

		/// <summary>
		/// Writes the selected column to the clipboard as one value per line; a null value is
		/// written as an empty line.
		/// </summary>
		private void employeeColumnCopy() {
			string propertyName = RadGridViewUtility.GetColumnPath(EmployeeGridColumnManager.Selector.SelectedColumns[0]);
			RadGridView grid = (RadGridView)EmployeeGridColumnManager.Selector.SelectedColumns[0].DataControl;

			StringBuilder sb = new StringBuilder();

			foreach (PreparerWindow.ViewModel.EmployeeViewModel employeeVm in grid.Items) {
				// One line is written per grid row in display order, matching the order
				// employeeColumnPaste reads them back; InputOgAced rows are skipped, as there.
				if (employeeVm.Entity.AcdStatus == AcdStatus.InputOgAced) {
					continue;
				}
				sb.AppendLine((employeeVm.Entity.Get(propertyName) ?? "").ToString());
			}

			System.Windows.Clipboard.SetDataObject(sb.ToString());
		}

		private void EmployeeColumnCopy_Click(object sender, System.Windows.RoutedEventArgs e) {
			employeeColumnCopy();
		}

		private void EmployeeColumnPaste_Click(object sender, System.Windows.RoutedEventArgs e) {
			employeeColumnPaste();
		}

		/// <summary>
		/// Writes the clipboard lines into the selected column, one per eligible row in grid order,
		/// skipping InputOgAced rows. For example, "a\r\nb\r\n" becomes ["a","b",""]. With four
		/// eligible rows they get "a", "b", "", and "" (the last from the else branch), and extra
		/// lines are ignored.
		/// </summary>
		private void employeeColumnPaste() {
			string propertyName = RadGridViewUtility.GetColumnPath(EmployeeGridColumnManager.Selector.SelectedColumns[0]);
			RadGridView grid = (RadGridView)EmployeeGridColumnManager.Selector.SelectedColumns[0].DataControl;

			string clipboardText = System.Windows.Clipboard.GetText();
			// Carriage returns are removed so that both CRLF and LF line endings split the same
			// way; copied text ends with a newline, so the last element is empty.
			List<string> clipboardValues = clipboardText.Replace("\r", "").Split("\n".ToCharArray()).ToList();

			if (clipboardValues.Count == 0) {
				// Don't do anything if nothing is on the clipboard.
				return;
			}

			int valueIndex = 0;
			foreach (PreparerWindow.ViewModel.EmployeeViewModel employeeVm in grid.Items) {
				if (employeeVm.Entity.AcdStatus != AcdStatus.InputOgAced) {
					if (valueIndex < clipboardValues.Count) {
						EmployeeUiShared.SetEmployeeProperty(employeeVm, propertyName, clipboardValues[valueIndex++]);
					} else {
						EmployeeUiShared.SetEmployeeProperty(employeeVm, propertyName, "");
					}
					// Each changed row runs its syncretize handlers before validation, so
					// validation sees the derived values.
					EntityDefManager.Instance.RunSyncretizeHandlers(employeeVm.Employee);
					ValidationManager.Instance.ValidateEmployeeData(this.m_acaDoc.Company, employeeVm.Employee);
				}
			}
		}

		private void EmployeeColumnFind_Click(object sender, System.Windows.RoutedEventArgs e) {
			columnFind();
		}

		/// <summary>
		/// Opens a FindDialog that doesn't block the window, and passes findText and replaceText as
		/// callbacks. columnFindAndReplace differs only in passing true as the first argument.
		/// </summary>
		private void columnFind() {
			if (m_findDialog != null) {
				return;
			}

			FindDialog dlg = new FindDialog();
			dlg.Owner = PreparerWindow.Instance;
			dlg.Closed += delegate(object s, System.EventArgs e2) {
				dlg = null;
			};
			dlg.Show(false, this.findText, this.replaceText);
		}

		/// <summary>
		/// Empty find or replace text from the dialog is treated as "".
		/// </summary>
		private void replaceText(string findText, string replaceText, bool matchCase, bool matchEntireCellContents, bool isReplaceAllSelected) {
			if (findText == null) {
				findText = "";
			}

			if (replaceText == null) {
				replaceText = "";
			}

			// Replace All works on the selected column across every employee not InputOgAced. A
			// single replace changes only the cell of the last find match.
			if (isReplaceAllSelected) {
				if (EmployeeGridColumnManager.Selector.SelectedColumns.Count == 0) {
					return;
				}

				// Replace All also makes the selected column the last-searched column, so a later
				// single replace or find carries on in it. It walks WindowVm.Employees in list
				// order, not the grid's display order.
				m_lastSearchColumn = EmployeeGridColumnManager.Selector.SelectedColumns[0];
				string propertyName = RadGridViewUtility.GetColumnPath(m_lastSearchColumn);

				foreach (PreparerWindow.ViewModel.EmployeeViewModel employeeVm in this.WindowVm.Employees) {
					if (employeeVm.Entity.AcdStatus == AcdStatus.InputOgAced) {
						continue;
					}
					string cellText = employeeVm.Entity.Get<string>(propertyName, true);
					EmployeeUiShared.SetEmployeeProperty(employeeVm, propertyName, executeReplace(cellText, findText, replaceText, matchCase, matchEntireCellContents));
				}
			} else {
				// A single replace needs an earlier find that set both the column and the matched
				// employee; without them it does nothing.
				if (m_lastSearchColumn == null) {
					return;
				}

				if (m_lastFoundEntity == null) {
					return;
				}

				string propertyName = RadGridViewUtility.GetColumnPath(m_lastSearchColumn);

				string cellText = m_lastFoundEntity.Get<string>(propertyName, true);
				EmployeeUiShared.SetEmployeeProperty(
					EmployeeUiShared.GetEmployeeVm((AcaSupport.F1095C.Y2022.Employee)m_lastFoundEntity),
					propertyName,
					executeReplace(cellText, findText, replaceText, matchCase, matchEntireCellContents)
				);
			}
		}

		/// <summary>
		/// With matchEntireCellContents, the whole value is swapped only when it equals findText,
		/// compared exactly or ignoring case in the current culture. Otherwise every occurrence
		/// inside the value is replaced.
		/// </summary>
		private string executeReplace(string value, string findText, string replaceText, bool matchCase, bool matchEntireCellContents) {
			if (matchEntireCellContents) {
				if (matchCase) {
					return (findText == value ? replaceText : value);
				} else {
					if (string.Equals(findText, value, StringComparison.CurrentCultureIgnoreCase)) {
						return replaceText;
					} else {
						return value;
					}
				}
			}
			// An empty findText returns the value unchanged; string.Replace would throw on an
			// empty old value.
			if (value == null || findText.Length == 0) {
				return value;
			}
			if (matchCase) {
				return value.Replace(findText, replaceText);
			} else {
				// The find text is escaped so it matches literally, and each "$" in the
				// replacement is doubled so it is inserted as is rather than read as a group
				// reference. For example, find "ab" and replace "$1" turn "xAby" into "x$1y".
				return Regex.Replace(value, Regex.Escape(findText), replaceText.Replace("$", "$$"), RegexOptions.IgnoreCase);
			}
		}

		private void findText(string findText, bool matchCase, bool matchEntireCellContents) {
			// Choosing a different column starts a new search from the top. Otherwise the search
			// continues in the last column searched.
			if (EmployeeGridColumnManager.Selector.SelectedColumns.Count != 0) {
				if (m_lastSearchColumn != EmployeeGridColumnManager.Selector.SelectedColumns[0]) {
					m_lastFoundEntity = null;
				}
				m_lastSearchColumn = EmployeeGridColumnManager.Selector.SelectedColumns[0];
			}

			if (m_lastSearchColumn == null) {
				return;
			}

			// The search starts just after the last match and wraps around, so each employee is
			// checked once. For example, with 5 employees and the last match at index 3, the order
			// is 4, 0, 1, 2, 3. With no earlier match, or one no longer in the list (IndexOf
			// returns -1), it starts at 0.
			int startingIndex = -1;
			string propertyName = RadGridViewUtility.GetColumnPath(m_lastSearchColumn);

			if (m_lastFoundEntity != null) {
				PreparerWindow.ViewModel.EmployeeViewModel foundEvm = this.WindowVm.Employees.Where(
					vm => (vm.Entity == m_lastFoundEntity)
				).SingleOrDefault();

				startingIndex = this.WindowVm.Employees.IndexOf(foundEvm);
			}
			startingIndex++;
			if (startingIndex >= this.WindowVm.Employees.Count) {
				startingIndex = 0;
			}

			List<int> loopIndexes = Enumerable.Range(startingIndex, this.WindowVm.Employees.Count - startingIndex).ToList();
			if (startingIndex > 0) {
				loopIndexes.AddRange(Enumerable.Range(0, startingIndex));
			}

			foreach (int index in loopIndexes) {
				PreparerWindow.ViewModel.EmployeeViewModel evm = this.WindowVm.Employees[index];
				string cellText = evm.Entity.Get<string>(propertyName, true);
				if (getIsSearchMatch(cellText, findText, matchCase, matchEntireCellContents)) {
					// On a match, that employee is selected, the grid moves to the matched cell
					// and opens it for editing. If nothing matches, the search state is left as it
					// was.
					m_lastFoundEntity = evm.Entity;

					setSelectedEmployee(evm);
					RadGridView grid = (RadGridView)m_lastSearchColumn.DataControl;
					grid.CurrentCellInfo = new GridViewCellInfo(evm, m_lastSearchColumn);
					grid.BeginEdit();
					break;
				}
			}
		}

		/// <summary>
		/// A whole-cell match is plain equality, so a null value matches only a null search text. A
		/// partial match needs a non-null value; an empty search text matches any non-null value,
		/// because Contains("") is true.
		/// </summary>
		private bool getIsSearchMatch(string value, string text, bool matchCase, bool matchEntireCellContents) {
			if (matchEntireCellContents) {
				if (matchCase) {
					return (text == value);
				} else {
					return string.Equals(text, value, StringComparison.CurrentCultureIgnoreCase);
				}
			}
			if (value == null) {
				return false;
			}
			if (matchCase) {
				return value.Contains(text);
			} else {
				return value.ToLower().Contains(text.ToLower());
			}
		}

		private void EmployeeColumnSort_Click(object sender, System.Windows.RoutedEventArgs e) {
			employeeColumnSort();
		}

		private void employeeColumnSort() {
			string propertyName = RadGridViewUtility.GetColumnPath(EmployeeGridColumnManager.Selector.SelectedColumns[0]);
			sort(propertyName, m_employeeSortDirections);
		}

		private void EmployeeColumnImportCsvFile_Click(object sender, System.Windows.RoutedEventArgs e) {
			columnImportCsvFile();
		}

		/// <summary>
		/// Reads a chosen file of "SSN,value" lines and sets the selected column for each employee
		/// whose SSN matches with dashes removed. The file is split on plain commas, fields after
		/// the second are ignored, and lines with fewer than two fields are skipped.
		/// </summary>
		private void columnImportCsvFile() {
			OpenFileDialog dlg = new OpenFileDialog();
			dlg.Filter = "All Files|*.*";
			dlg.Title = "Select Import File";

			bool? dlgResult = dlg.ShowDialog(PreparerWindow.Instance);
			if (!dlgResult.HasValue || !dlgResult.Value) {
				return;
			}

			try {
				List<string> lines = System.IO.File.ReadAllLines(dlg.FileName).ToList();

				string propertyName = RadGridViewUtility.GetColumnPath(EmployeeGridColumnManager.Selector.SelectedColumns[0]);

				Dictionary<PreparerWindow.ViewModel.EmployeeViewModel, string> modifiers = new Dictionary<PreparerWindow.ViewModel.EmployeeViewModel, string>();
				Dictionary<string, string> errors = new Dictionary<string, string>();

				bool isFirstEmployee = true;
				foreach (string line in lines) {
					string[] lineParts = line.Split(",".ToCharArray());

					if (lineParts.Length >= 2) {
						string ssn = lineParts[0].Replace("-", "");
						// If two employees share an SSN, SingleOrDefault throws; the catch below
						// then shows the error in a message box.
						PreparerWindow.ViewModel.EmployeeViewModel employeeVm = this.WindowVm.Employees.Where(
							vm => AsEmployee(vm.Employee).Ssn != null && AsEmployee(vm.Employee).Ssn.Replace("-", "") == ssn
						).SingleOrDefault();

						// Unmatched lines are dropped without notice until the first line that
						// matches, so a header row is skipped. After that, each unmatched SSN is
						// listed as an error.
						if (employeeVm == null) {
							// Could not find the employee.  Add an error message
							// Skip the error if this is the first employee.  We want to skip the header row if it's present
							if (!isFirstEmployee) {
								errors[ssn] = lineParts[1];
							}
						} else {
							// Values are keyed by employee, so when an SSN appears more than once,
							// its last line wins.
							modifiers[employeeVm] = (string)ValueCoercion.Coerce(lineParts[1], typeof(string));
							isFirstEmployee = false;
						}
					}
				}

				if (errors.Count > 0) {
					ImportCsvFileErrorsWindow errorsWindow = new ImportCsvFileErrorsWindow();
					errorsWindow.Owner = PreparerWindow.Instance;
					// When there are errors, nothing is applied unless the errors window returns
					// true.
					if (!errorsWindow.ShowDialog(errors)) {
						return;
					}
				}

				// Changes are applied only after the whole file is read, each followed by
				// syncretize and then validation. An exception part way through leaves earlier
				// rows changed.
				foreach (var pair in modifiers) {
					EmployeeUiShared.SetEmployeeProperty(pair.Key, propertyName, pair.Value);
					EntityDefManager.Instance.RunSyncretizeHandlers(pair.Key.Employee);
					ValidationManager.Instance.ValidateEmployeeData(this.WindowVm.CompanyVm.Company, pair.Key.Employee);
				}
			} catch (Exception ex) {
				System.Windows.MessageBox.Show(ex.Message, "Import File", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// The menu is suppressed when the sender is not a Label, or when the column manager
		/// returns false for this header.
		/// </summary>
		private void EmployeeColumnContextMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e) {
			System.Windows.Controls.Label label = sender as System.Windows.Controls.Label;
			if (label == null) {
				e.Handled = true;
				return;
			}
			if (!EmployeeGridColumnManager.OnContextMenuOpening((GridViewHeaderCell)label.Parent, label.ContextMenu, label.Content.ToString())) {
				e.Handled = true;
			}
		}

		#region Keyboard shortcut handler
		/// <summary>
		/// Acts only when the focused element's type is exactly GridViewCell, or a column is
		/// selected in either grid. C, V and X go to Copy, Paste and Cut; any other key is ignored.
		/// </summary>
		public void HandleControlKey(Key key) {
			if (Keyboard.FocusedElement.GetType() != typeof(GridViewCell)
				&& EmployeeGridColumnManager.Selector.SelectedColumns.Count == 0
				&& CoveredIndividualGridColumnManager.Selector.SelectedColumns.Count == 0) {

				return;
			}

			switch (key) {
				case Key.C:
					this.Copy();
					break;
				case Key.V:
					this.Paste();
					break;
				case Key.X:
					this.Cut();
					break;
			}
		}
		#endregion


		private void EmployeeColumnFindAndReplace_Click(object sender, System.Windows.RoutedEventArgs e) {
			columnFindAndReplace();
		}

		private void columnFindAndReplace() {
			if (m_findDialog != null) {
				return;
			}

			FindDialog dlg = new FindDialog();
			dlg.Owner = PreparerWindow.Instance;
			dlg.Closed += delegate(object s, System.EventArgs e2) {
				dlg = null;
			};

			dlg.Show(true, this.findText, this.replaceText);
		}

		#region Editing Cut/Copy/Paste
		private void EmployeeRowCut_Click(object sender, System.Windows.RoutedEventArgs e) {
			employeeRowCut();
		}

		/// <summary>
		/// Does nothing for InputOgAced employees. Otherwise it copies the selected row to the
		/// clipboard first, then removes its covered individuals and clears its data.
		/// </summary>
		private void employeeRowCut() {
			AcaSupport.F1095C.Y2022.Employee employee = (AcaSupport.F1095C.Y2022.Employee)(((PreparerWindow.ViewModel.EmployeeViewModel)leftGrid.SelectedItem).Employee);
			if (employee == null) {
				return;
			}
			if (employee.AcdStatus == AcdStatus.InputOgAced) {
				return;
			}

			employeeRowCopy();

			employee.CoveredIndividuals.Clear();
			employee.ClearData();
		}

		private void EmployeeRowCopy_Click(object sender, System.Windows.RoutedEventArgs e) {
			employeeRowCopy();
		}

		/// <summary>
		/// Builds one tab-separated line: the left grid's columns after the first, then every
		/// right-grid column, each value followed by a tab. For example, "A", null, "B" gives
		/// "A\t\tB\t". Every column is cast to GridViewBoundColumnBase, so all columns must be
		/// bound columns.
		/// </summary>
		private void employeeRowCopy() {
			Entity employee = ((PreparerWindow.ViewModel.EmployeeViewModel)leftGrid.SelectedItem).Entity;
			if (employee == null) {
				return;
			}

			StringBuilder sb = new StringBuilder();

			bool isFirstColumn = false;
			foreach (Telerik.Windows.Controls.GridViewColumn uiColumn in leftGrid.Columns) {
				if (!isFirstColumn) {
					// Skip the first column.  It's either "Add" or "Remove"
					isFirstColumn = true;
					continue;
				}

				string propertyName = RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)uiColumn);
				object value = employee.Get(propertyName);
				if (value == null) {
					value = "";
				}
				sb.Append(value);
				sb.Append("\t");
			}

			foreach (Telerik.Windows.Controls.GridViewColumn uiColumn in rightGrid.Columns) {
				string propertyName = RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)uiColumn);
				object value = employee.Get(propertyName);
				if (value == null) {
					value = "";
				}
				sb.Append(value);
				sb.Append("\t");
			}

			System.Windows.Clipboard.SetDataObject(sb.ToString());
		}

		private void EmployeeRowPaste_Click(object sender, System.Windows.RoutedEventArgs e) {
			employeeRowPaste();
		}
		#endregion
	}
}
