using AcaPreparer.Y2025;
using AcaSupport;
using AcaSupport.F1095C.Y2025;
using Microsoft.Win32;
using static AcaPreparer.PreparerWindow.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;


namespace AcaPreparer.F1095C.Y2025
{
    using AcaSupport.F1095C.Y2025;

    public partial class EmployeeUi : UserControl, IProcessStepUiNew, IEmployeeEditor
    {
        private void setHighlights(string columnCategory)
        {
            // Highlight columns that have the same column category as the column that was right-clicked on
            var properties = new List<string>();
            Action<RadGridView> selectColumns = (RadGridView grid) =>
            {
                foreach (var column in grid.Columns)
                {
                    var columnCategoryFound = "";
                    var path = "";

                    if (column is MyGridViewCheckBoxColumn)
                    {
                        var dcCheckBoxColumn = (MyGridViewCheckBoxColumn)column;
                        columnCategoryFound = dcCheckBoxColumn.ColumnCategory;
                        path = dcCheckBoxColumn.DataMemberBinding.Path.Path;
                    }
                    else if (column is MyGridViewCheckableListComboBoxColumn)
                    {
                        var dcCheckableListComboBoxColumn = (MyGridViewCheckableListComboBoxColumn)column;
                        columnCategoryFound = dcCheckableListComboBoxColumn.ColumnCategory;
                        path = dcCheckableListComboBoxColumn.DataMemberBinding.Path.Path;
                    }
                    else if (column is MyGridViewComboBoxColumn)
                    {
                        var dcComboBoxColumn = (MyGridViewComboBoxColumn)column;
                        columnCategoryFound = dcComboBoxColumn.ColumnCategory;
                        path = dcComboBoxColumn.DataMemberBinding.Path.Path;
                    }
                    else if (column is MyGridViewDataColumn)
                    {
                        var dataColumn = (MyGridViewDataColumn)column;
                        columnCategoryFound = dataColumn.ColumnCategory;
                        path = dataColumn.DataMemberBinding.Path.Path;
                    }
                    else if (column is MyGridViewDataColumn2)
                    {
                        var dataColumn = (MyGridViewDataColumn2)column;
                        columnCategoryFound = dataColumn.ColumnCategory;
                        path = dataColumn.DataMemberBinding.Path.Path;
                    }
                    else if (column is SsnDataColumn)
                    {
                        var dataColumn = (SsnDataColumn)column;
                        columnCategoryFound = dataColumn.ColumnCategory;
                        path = dataColumn.DataMemberBinding.Path.Path;
                    }
                    else if (column is ZipCodeDataColumn)
                    {
                        var zipColumn = (ZipCodeDataColumn)column;
                        columnCategoryFound = zipColumn.ColumnCategory;
                        path = zipColumn.DataMemberBinding.Path.Path;
                    }
                    else if (column is EmpShareDataColumn)
                    {
                        var empShareColumn = (EmpShareDataColumn)column;
                        columnCategoryFound = empShareColumn.ColumnCategory;
                        path = empShareColumn.DataMemberBinding.Path.Path;
                    }

                    if (columnCategoryFound != columnCategory) continue; // ignore other categories

                    // Only the last segment of a binding path is kept. For example
                    // "OtherEnrollees.Name" becomes "Name", the property name that
                    // HighlightedProperties expects. A path without a dot is kept whole.
                    int lastPeriodPosition = path.LastIndexOf(".");
                    properties.Add(path.Substring(lastPeriodPosition + 1));
                }
            };
            selectColumns(leftGrid);
            selectColumns(rightGrid);

            // Every employee gets the same set, and the previous highlights are cleared first, so
            // only one category is highlighted at a time.
            foreach (EmployeeViewModel vm in WindowVm.Employees)
            {
                vm.HighlightedProperties.Clear();
                foreach (String property in properties)
                {
                    vm.HighlightedProperties.Add(property);
                }
            }
        }

        private void TabControl_TabChanged(object sender, SelectionChangedEventArgs e)
        {
            if (m_isResettingSelectedEmployee) return;

            // Events that add and remove nothing, or that come from controls inside the tabs
            // rather than from TabItems, bubble up here. They are ignored so that validation and
            // the reset only run on a real tab switch.
            if (e.AddedItems.Count == 0 && e.RemovedItems.Count == 0) return; // sometimes we get initialize messages and we want to ignore them
            if (e.AddedItems.Count > 0 && !(e.AddedItems[0] is TabItem)) return;
            if (e.RemovedItems.Count > 0 && !(e.RemovedItems[0] is TabItem)) return;

            var tabControl = (TabControl)sender;

            validateSelectedEmployee();
            // Editing covered individuals is only enabled while the covered-individuals tab is the
            // one selected.
            WindowVm.IsCoveredIndividualsEditingAvailable = (tabControl.SelectedItem == coveredIndividualsTab);

            // If they switch tabs while having a covered individual selected, this logic will ensure the covered individual gets deselected
            EmployeeUiShared.ResetCoveredIndividuals(false);
        }

        private void AddEmployeeButton_Click(object sender, RoutedEventArgs e)
        {
            AddEmployee();
        }

        private void RemoveEmployeeButton_Click(object sender, RoutedEventArgs e)
        {
            RemoveSelectedEmployee();
        }

        private void AddCoveredIndividualButton_Click(object sender, RoutedEventArgs e)
        {
            AddCoveredIndividual();
        }

        private void RemoveSelectedCoveredIndividualButton_Click(object sender, RoutedEventArgs e)
        {
            RemoveSelectedCoveredIndividual();
        }

        private void employeeGrids_SelectedCellsChanged(object sender, GridViewSelectedCellsChangedEventArgs e)
        {
            // Check if a column was just selected
            if (EmployeeGridColumnManager.Selector.IsSelectingColumn) return;
            if (m_isResettingSelectionUnit) return;

            if (m_isResettingSelectedEmployee) return;

            // Deselect a column if it was previously selected
            EmployeeGridColumnManager.Selector.SelectedColumns.Clear();
            WindowVm.IsColumnSelected = false;

            EmployeeViewModel selectedEvm = null;
            EmployeeViewModel unselectedEvm = null;
            if (e.RemovedCells.Count > 0 && e.RemovedCells[0] != null)
            {
                unselectedEvm = ((EmployeeViewModel)e.RemovedCells[0].Item);
            }
            if (e.AddedCells.Count > 0)
            {
                selectedEvm = ((EmployeeViewModel)e.AddedCells[0].Item);
            }

            // Run synrectize on the employee that was de-selected, if it was marked as deleted, the gui may allow cells to be edited after save ATR-226
            if (unselectedEvm != null && WindowVm.Employees.Contains(unselectedEvm) && selectedEvm != unselectedEvm && unselectedEvm != m_previouslySelectedEmployee && unselectedEvm.Entity.AcdStatus != AcdStatus.Delete)
            {
                runEmployeeSyncretize(unselectedEvm.Employee);
            }
            m_previouslySelectedEmployee = unselectedEvm;

            // This guard is set while SelectedEmployee and the DataContext are reassigned, so the
            // nested selection and tab-change events that follow return early instead of running
            // again.
            m_isResettingSelectedEmployee = true;

            // When the grids had to be switched back to row selection, SelectedEmployee is left as
            // it was before the new value is set below. When they were already in row mode, it is
            // cleared first, so the change from null to the new value makes the grids see a real
            // change.
            if (!setToRowSelectionMode())
            {
                // Tell all of the grids that we didn't have a selected item
                WindowVm.SelectedEmployee = null;
            }

            WindowVm.SelectedEmployee = selectedEvm;

            // HACK - Reset the data context of the employee tab by changing it to null, then reverting it back. This causes rebinds to happen
            this.employeeEntryTab.DataContext = null;
            this.employeeEntryTab.DataContext = this;

            m_isResettingSelectedEmployee = false;

            // If the covered individual panel is visible, reset the UI there
            EmployeeUiShared.ResetCoveredIndividuals(false);

            EmployeeGridColumnManager.EvaluateEditMenus();
        }

        private bool setToRowSelectionMode()
        {
            // Returns true only when both grids were already in Mixed/Single mode. It returns
            // false when either grid had to be changed.
            bool isValueAlreadySet = true;

            // If our left grid isn't in row selection mode, set it to row selection mode
            if (leftGrid.SelectionUnit != GridViewSelectionUnit.Mixed || leftGrid.SelectionMode != SelectionMode.Single)
            {
                // The flag makes employeeGrids_SelectedCellsChanged ignore the selection events
                // that changing SelectionUnit or SelectionMode can raise.
                m_isResettingSelectionUnit = true;
                leftGrid.SelectionUnit = GridViewSelectionUnit.Mixed; // work around for bug where other attr's weren't being set
                leftGrid.SelectionMode = SelectionMode.Single;
                m_isResettingSelectionUnit = false;
                isValueAlreadySet = false;
            }

            // If our right grid isn't in row selection mode, set it to row selection mode
            if (rightGrid.SelectionUnit != GridViewSelectionUnit.Mixed || rightGrid.SelectionMode != SelectionMode.Single)
            {
                m_isResettingSelectionUnit = true;
                rightGrid.SelectionUnit = GridViewSelectionUnit.Mixed; // work around for bug where other attr's weren't being set
                rightGrid.SelectionMode = SelectionMode.Single;
                m_isResettingSelectionUnit = false;
                isValueAlreadySet = false;
            }

            return isValueAlreadySet;
        }

        private void leftGrid_BeginningEdit(object sender, GridViewBeginningEditRoutedEventArgs e)
        {
            setToRowSelectionMode();

            setEditingProperty(e.Cell.DataColumn.DataMemberBinding.Path.Path);

            CoveredIndividualGridColumnManager.Selector.SelectedColumns.Clear();

            m_isLeftGridInEditMode = true;
        }

        private void setEditingProperty(string propertyName)
        {
            clearEditingProperty();

            // Remove the OtherEnrollees prefix
            int lastPeriodPosition = propertyName.LastIndexOf(".");
            propertyName = propertyName.Substring(lastPeriodPosition + 1);

            if (WindowVm.SelectedEmployee != null) WindowVm.SelectedEmployee.EditingProperty = propertyName;
        }

        private void clearEditingProperty()
        {
            // ToList takes a snapshot of the matching rows before they are changed, so setting
            // EditingProperty does not alter the sequence being enumerated.
            WindowVm.Employees.Where((evm) => { return !string.IsNullOrEmpty(evm.EditingProperty); }).ToList().ForEach((evm) => { evm.EditingProperty = ""; });
        }

        private void leftGrid_CellEditEnded(object sender, GridViewCellEditEndedEventArgs e)
        {
            clearEditingProperty();

            m_isLeftGridInEditMode = false;
        }

        private void rightGrid_BeginningEdit(object sender, GridViewBeginningEditRoutedEventArgs e)
        {
            setToRowSelectionMode();

            setEditingProperty(e.Cell.DataColumn.DataMemberBinding.Path.Path);

            CoveredIndividualGridColumnManager.Selector.SelectedColumns.Clear();
        }

        private void rightGrid_CellEditEnded(object sender, GridViewCellEditEndedEventArgs e)
        {
            clearEditingProperty();
        }

        private void sort(String propertyName, Dictionary<string, bool> sortDirections)
        {
            bool isAscending = true;

            // If this is the first time clicking it, sort in ascending order; 
            // otherwise, switch between asc and desc

            if (m_employeeSortDirections.ContainsKey(propertyName))
            {
                var isCoveredIndividualSortDirection = m_employeeSortDirections[propertyName];
                isAscending = !isCoveredIndividualSortDirection;
            }
            // Each property keeps its own direction. The first sort of a property is ascending,
            // and each sort after that flips it. Both the branch above and this line use
            // m_employeeSortDirections, not the sortDirections parameter.
            m_employeeSortDirections[propertyName] = isAscending;

            // Sort the employee view models
            var employees = WindowVm.Employees.ToList();
            employees.Sort((x, y) =>
            {
                if (propertyName == "CoveredIndividualCount")
                {
                    if (isAscending)
                        return x.CoveredIndividualCount.CompareTo(y.CoveredIndividualCount);
                    else
                        return -1 * x.CoveredIndividualCount.CompareTo(y.CoveredIndividualCount);
                }
                else if (propertyName == "CoveredIndividualVisibleCount")
                {
                    // Visible covered individual count
                    if (isAscending)
                        return x.CoveredIndividualVisibleCount.CompareTo(y.CoveredIndividualVisibleCount);
                    else
                        return -1 * x.CoveredIndividualVisibleCount.CompareTo(y.CoveredIndividualVisibleCount);
                }
                else
                {
                    // Employee property
                    var xValue = x.Entity.Get<string>(propertyName, true);
                    // Values come back as strings, so this sort is lexical: "10" sorts before "9".
                    // A null value sorts before any other.
                    var yValue = y.Entity.Get<string>(propertyName, true);
                    if (isAscending)
                        return string.Compare(xValue, yValue);
                    else
                        return -1 * string.Compare(xValue, yValue);
                }
            });

            // The view models and the company's Employees collection are rebuilt in the same
            // order, so the grid order and the saved order stay the same.
            WindowVm.Employees.Clear();
            foreach (var evm in employees)
            {
                WindowVm.Employees.Add(evm);
            }

            var company = WindowVm.CompanyVm.Company;
            company.Employees.Clear();
            foreach (var evm in employees)
            {
                company.Employees.Add(evm.Employee);
            }
        }

        private void EmployeeHeader_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            EmployeeGridColumnManager.OnColumnHeaderClick((GridViewHeaderCell)((Label)sender).Parent);
        }

        private void EmployeeColumnCut_Click(object sender, RoutedEventArgs e)
        {
            employeeColumnCut();
        }
        
        private void employeeColumnCut()
        {
            employeeColumnCopy();

            // Get the column
            var column = EmployeeGridColumnManager.Selector.SelectedColumns[0];
            var columnPath = column.GetColumnPath();

            // Get the rows in the grid to know how many rows there are, not the employee count
            var grid = (RadGridView)column.DataControl;
            var employees = grid.Items;

            foreach (EmployeeViewModel evm in employees)
            {
                // Deleted employees keep their values, so that cells cannot be edited after a
                // save.
                if (evm.Entity.AcdStatus == AcdStatus.Delete) continue;
                
                EmployeeUiShared.SetEmployeeProperty(evm, columnPath, "");
                ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, evm.Employee);
            }
        }

        private void employeeColumnCopy()
        {
            // Get the column
            var column = EmployeeGridColumnManager.Selector.SelectedColumns[0];
            var columnPath = column.GetColumnPath();

            // Get the rows in the grid to know how many rows there are, not the employee count
            var grid = (RadGridView)column.DataControl;
            var employees = grid.Items;

            var sb = new StringBuilder();

            foreach (EmployeeViewModel evm in employees)
            {
                // Deleted rows are skipped, as in cut and paste, so a column copied and then
                // pasted back lines up with the same rows.
                if (evm.Entity.AcdStatus == AcdStatus.Delete) continue;
                sb.AppendLine((evm.Entity.Get(columnPath) ?? "").ToString());
            }

            // Copy the column
            Clipboard.SetDataObject(sb.ToString());
        }

        private void EmployeeColumnCopy_Click(object sender, RoutedEventArgs e)
        {
            employeeColumnCopy();
        }

        private void EmployeeColumnPaste_Click(object sender, RoutedEventArgs e)
        {
            employeeColumnPaste();
        }
        
        private void employeeColumnPaste()
        {
            // Get the column
            var column = EmployeeGridColumnManager.Selector.SelectedColumns[0];
            var columnPath = column.GetColumnPath();

            // Get the rows in the grid to know how many rows there are, not the employee count
            var grid = (RadGridView)column.DataControl;
            var employees = grid.Items;

            // "\r" is removed before splitting on "\n", so CRLF and LF text give the same rows.
            // Text copied with a trailing newline ends in one empty entry, and that entry is
            // pasted into the next row. Split always returns at least one element, so the Count
            // check below never returns; an empty clipboard clears every row.
            var values = Clipboard.GetText().Replace("\r", "").Split("\n".ToCharArray()).ToList();

            // If there's no values to set, break
            if (values.Count == 0) return;

            int i = 0;
            
            foreach (EmployeeViewModel evm in employees)
            {
                // Deleted rows are skipped and do not use up a clipboard value, so values line up
                // only with the rows that are not deleted.
                if (evm.Entity.AcdStatus == AcdStatus.Delete) continue;
                
                // When the clipboard has fewer lines than the grid has rows, the leftover rows are
                // cleared rather than left as they were.
                if (i >= values.Count)
                {
                    // Too many rows, so set the rest to empty
                    EmployeeUiShared.SetEmployeeProperty(evm, columnPath, "");
                }
                else
                {
                    // Have a value, so use it
                    EmployeeUiShared.SetEmployeeProperty(evm, columnPath, values[i++]);
                }
                EntityDefManager.Instance.RunSyncretizeHandlers(evm.Employee);
                ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, evm.Employee);
            }
        }

        private void EmployeeColumnFind_Click(object sender, RoutedEventArgs e)
        {
            columnFind();
        }

        private void columnFind()
        {
            // Only one non-modal find dialog can be open. The Closed handler clears the field so
            // that the dialog can be opened again.
            if (m_findDialog != null) return; // Don't open the dialog if it is already open

            var dlg = new FindDialog() { Owner = PreparerWindow.Instance };
            m_findDialog = dlg;
            dlg.Closed += (s, e2) =>
            {
                m_findDialog = null; // cleanup since this was a non-modal dialog
            };
            dlg.Show(false, findText, replaceText);
        }

        private void replaceText(string findText, string replaceText, bool matchCase, bool matchEntireCellContents, bool isReplaceAllSelected)
        {
            // Null check strings
            if (findText == null) findText = "";
            if (replaceText == null) replaceText = "";

            if (isReplaceAllSelected)
            {
                if (EmployeeGridColumnManager.Selector.SelectedColumns.Count == 0) return; // early break when no column selected

                m_lastSearchColumn = EmployeeGridColumnManager.Selector.SelectedColumns[0];

                var columnPath = m_lastSearchColumn.GetColumnPath();

                foreach (var evm in WindowVm.Employees)
                {
                    if (evm.Entity.AcdStatus == AcdStatus.Delete) continue;
                    var currentValue = evm.Entity.Get<string>(columnPath, true);

                    EmployeeUiShared.SetEmployeeProperty(evm, columnPath, executeReplace(currentValue, findText, replaceText, matchCase, matchEntireCellContents));
                }
            }
            else
            {
                // A single replace works only on the cell found by the last find. Without a find
                // first, nothing happens.
                if (m_lastSearchColumn == null) return;
                if (m_lastFoundEntity == null) return;

                var columnPath = m_lastSearchColumn.GetColumnPath();
                {
                    var currentValue = m_lastFoundEntity.Get<string>(columnPath, true);
                    EmployeeUiShared.SetEmployeeProperty(EmployeeUiShared.GetEmployeeVm((Employee)m_lastFoundEntity), columnPath, executeReplace(currentValue, findText, replaceText, matchCase, matchEntireCellContents));
                }
            }
        }

        private string executeReplace(string value, string findText, string replaceText, bool matchCase, bool matchEntireCellContents)
        {
            if (matchEntireCellContents)
            {
                if (matchCase)
                {
                    // Match case and entire cell value
                    return (findText == value) ? replaceText : value;
                }
                else
                {
                    // Match entire cell value
                    return (string.Equals(findText, value, StringComparison.CurrentCultureIgnoreCase)) ? replaceText : value;
                }
            }
            else
            {
                if (string.IsNullOrEmpty(value) || findText.Length == 0)
                    return value;
                if (matchCase)
                {
                    // Match case
                    return value.Replace(findText, replaceText);
                }
                else
                {
                    // Ignore case
                    return System.Text.RegularExpressions.Regex.Replace(value, System.Text.RegularExpressions.Regex.Escape(findText), replaceText.Replace("$", "$$"),
                        System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                }
            }
        }

        private void findText(string findText, bool matchCase, bool matchEntireCellContents)
        {
            // Handles first find for rich text, and regular text operations
            if (EmployeeGridColumnManager.Selector.SelectedColumns.Count > 0)
            {
                // Picking a new column restarts the search from the top.
                if (m_lastSearchColumn != EmployeeGridColumnManager.Selector.SelectedColumns[0])
                    m_lastFoundEntity = null;
                m_lastSearchColumn = EmployeeGridColumnManager.Selector.SelectedColumns[0];
            }

            if (m_lastSearchColumn == null) return; // early break when no column selected

            var index = -1;

            // Uses the column, and our data context (the employee view model) index to find the next row
            var columnPath = m_lastSearchColumn.GetColumnPath();
            if (m_lastFoundEntity != null)
            {
                // The search resumes at the row after the last hit. If that row has been removed,
                // IndexOf returns -1 and the search starts again at row 0.
                var evm = WindowVm.Employees.Where(vm => vm.Entity == m_lastFoundEntity).SingleOrDefault();
                index = WindowVm.Employees.IndexOf(evm);
            }

            // Start one past the last one that we found (or if we didn't find, start at zero)
            index++;

            if (index >= WindowVm.Employees.Count)
            {
                index = 0;
            }

            // Get a list of indexes that start at the next employee to the end of the employee list, and then start at the beginning of the list
            var indexList = Enumerable.Range(index, WindowVm.Employees.Count - index).ToList();
            if (index > 0)
            {
                indexList.AddRange(Enumerable.Range(0, index));
            }

            // Go through the index list one at a time
            foreach (var i in indexList)
            {
                // Get the view model at the specified index
                var evm = WindowVm.Employees[i];

                var currentValue = evm.Entity.Get<string>(columnPath, true);
                if (getIsSearchMatch(currentValue, findText, matchCase, matchEntireCellContents))
                {
                    m_lastFoundEntity = evm.Entity;

                    setSelectedEmployee(evm);

                    var grid = (RadGridView)m_lastSearchColumn.DataControl;
                    grid.CurrentCellInfo = new GridViewCellInfo(evm, m_lastSearchColumn);

                    grid.BeginEdit();

                    return; // found one, stop looping
                }
            }
        }

        private bool getIsSearchMatch(string value, string text, bool matchCase, bool matchEntireCellContents)
        {
            if (matchEntireCellContents)
            {
                if (matchCase)
                {
                    // Match case and entire cell value
                    return (text == value);
                }
                else
                {
                    // Match entire cell value
                    return (string.Equals(text, value, StringComparison.CurrentCultureIgnoreCase));
                }
            }
            else
            {
                if (value == null)
                    return false;
                if (matchCase)
                {
                    // Match case
                    return (value.Contains(text));
                }
                else
                {
                    // Ignore case
                    return (value.ToLower().Contains(text.ToLower()));
                }
            }
        }

        private void EmployeeColumnSort_Click(object sender, RoutedEventArgs e)
        {
            employeeColumnSort();
        }

        private void employeeColumnSort()
        {
            var columnPath = EmployeeGridColumnManager.Selector.SelectedColumns[0].GetColumnPath();
            sort(columnPath, m_employeeSortDirections);
        }

        private void EmployeeColumnImportCsvFile_Click(object sender, RoutedEventArgs e)
        {
            columnImportCsvFile();
        }

        private void columnImportCsvFile()
        {
            var dialog = new OpenFileDialog() { Filter = "All Files|*.*", Title = "Select Import File" };
            var result = dialog.ShowDialog(PreparerWindow.Instance);
            if (result == null || result == false) return;

            try
            {
                var csvContents = System.IO.File.ReadAllLines(dialog.FileName);
                var statePath = EmployeeGridColumnManager.Selector.SelectedColumns[0].GetColumnPath();

                // Build the list of values, while verifying there are no state abbreviation errors
                var dictionary = new Dictionary<EmployeeViewModel, string>();
                var stateErrors = new Dictionary<string, string>();
                bool isHeader = true;
                foreach (var line in csvContents)
                {
                    // Split into its 2 components (SSN and value)
                    var splitLine = line.Split(",".ToCharArray());
                    // Lines with fewer than two comma-separated fields are skipped. Extra fields
                    // after the second are ignored. The split does not honour quotes, so a quoted
                    // value that contains a comma is cut at that comma.
                    if (splitLine.Length >= 2)
                    {
                        // Find the ssn
                        var ssn = splitLine[0].Replace("-", "");

                        // The SSN match ignores dashes on both sides, so "123-45-6789" in the file
                        // matches a stored "123456789". SingleOrDefault throws when two employees
                        // share an SSN, and that exception is reported by the catch below,
                        // so nothing is imported at all.
                        var evm = WindowVm.Employees.Where((vm) => { return ToY2025(vm.Employee).Ssn != null && ToY2025(vm.Employee).Ssn.Replace("-", "") == ssn; }).SingleOrDefault();
                        if (evm == null)
                        {
                            // Didn't find the ssn, so add it to errors list
                            if (!isHeader) stateErrors[ssn] = splitLine[1];
                        }
                        else
                        {
                            // Found the ssn, so save: evm -> value to possibly set
                            dictionary[evm] = (string)ValueCoercion.Coerce(splitLine[1], typeof(string));
                            // The first match ends header mode. Every later unmatched SSN is
                            // reported, even one that comes before a matched line in a second
                            // block of headers.
                            isHeader = false;
                        }
                    }
                }

                // Show errors if we have any
                if (stateErrors.Count > 0)
                {
                    var window = new ImportCsvFileErrorsWindow() { Owner = PreparerWindow.Instance };
                    // If the user cancels the error window, nothing is written. Matched rows are
                    // only applied after the user accepts the list of unmatched SSNs.
                    if (!window.ShowDialog(stateErrors)) return;
                }

                // Set all of the employee values
                foreach(var employee in dictionary)
                {
                    EmployeeUiShared.SetEmployeeProperty(employee.Key, statePath, employee.Value);
                    EntityDefManager.Instance.RunSyncretizeHandlers(employee.Key.Employee);
                    ValidationManager.Instance.ValidateEmployeeData(this.WindowVm.CompanyVm.Company, employee.Key.Employee);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Import File", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void EmployeeColumnContextMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            var label = sender as Label;
            if (label == null)
            {
                e.Handled = true;
                return;
            }

            if (!EmployeeGridColumnManager.OnContextMenuOpening((GridViewHeaderCell)label.Parent, label.ContextMenu, label.Content.ToString()))
            {
                e.Handled = true;
            }
        }

        private void EmployeeColumnFindAndReplace_Click(object sender, RoutedEventArgs e)
        {
            columnFindAndReplace();
        }

        private void columnFindAndReplace()
        {
            if (m_findDialog != null) return; // Don't open the dialog if it is already open

            var dlg = new FindDialog() { Owner = PreparerWindow.Instance };
            m_findDialog = dlg;
            dlg.Closed += (s, e2) =>
            {
                m_findDialog = null; // cleanup since this was a non-modal dialog
            };
            dlg.Show(true, findText, replaceText);
        }

        public void HandleControlKey(System.Windows.Input.Key key)
        {
            // Certain menu items are disabled
            // Regular cut/copy/paste are disabled when in an employee cell
            // Copy and cut are disabled when an entire column is not selected
            // Paste is disabled when an entire empty column is not selected
            if ((System.Windows.Input.Keyboard.FocusedElement.GetType() != typeof(GridViewCell)) &&
                (EmployeeGridColumnManager.Selector.SelectedColumns.Count == 0) &&
                (CoveredIndividualGridColumnManager.Selector.SelectedColumns.Count == 0)) return;

            switch (key)
            {
                case System.Windows.Input.Key.C:
                    Copy();
                    break;
                case System.Windows.Input.Key.V:
                    Paste();
                    break;
                case System.Windows.Input.Key.X:
                    Cut();
                    break;
            }
        }

        private void EmployeeRowCut_Click(object sender, RoutedEventArgs e)
        {
            employeeRowCut();
        }

        private void employeeRowCut()
        {
            // The cast and the .Employee access throw before this null check if no row is
            // selected.
            var employee = (Employee)((EmployeeViewModel)leftGrid.SelectedItem).Employee;
            if (employee == null) return;
            if (employee.AcdStatus == AcdStatus.Delete) return;

            // The row is copied before it is cleared, so cut keeps the data on the clipboard.
            employeeRowCopy();

            // Go through and clear the employee model
            employee.CoveredIndividuals.Clear();
            employee.ClearData();
        }

        private void EmployeeRowCopy_Click(object sender, RoutedEventArgs e)
        {
            employeeRowCopy();
        }

        private void employeeRowCopy()
        {
            // Get the column
            var entity = ((EmployeeViewModel)leftGrid.SelectedItem).Entity;
            if (entity == null) return;

            var sb = new StringBuilder();

            // Go through each column in the grid, get the path associated with that column, and get the value of the entity (employee or covered individual) at that path
            
            // Don't add data from the first column, it is used to remove rows
            bool isFirstColumn = false;

            foreach (var column in leftGrid.Columns)
            {
                // Don't add data from the first column, it is used to remove rows
                if(isFirstColumn == false)
                {
                    isFirstColumn = true;
                    continue;
                }

                var columnPath = ((GridViewBoundColumnBase)column).GetColumnPath();
                
                var value = entity.Get(columnPath);
                if (value == null)
                {
                    value = "";
                }
                sb.Append(value);
                sb.Append("\t");
            }

            foreach (var column in rightGrid.Columns)
            {
                var columnPath = ((GridViewBoundColumnBase)column).GetColumnPath();
                var value = entity.Get(columnPath);
                if (value == null)
                {
                    value = "";
                }
                sb.Append(value);
                sb.Append("\t");
            }

            // Copy the entity
            Clipboard.SetDataObject(sb.ToString());
        }

        private void EmployeeRowPaste_Click(object sender, RoutedEventArgs e)
        {
            employeeRowPaste();
        }
    }
}
