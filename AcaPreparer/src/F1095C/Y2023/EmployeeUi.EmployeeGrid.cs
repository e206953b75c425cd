/*
 * Runs the employee editor's two grids (leftGrid and rightGrid) and its tab control: it keeps the
 * selected employee, the property being edited and the highlighted column category in step with
 * grid and tab events. It also provides column commands (cut, copy, paste, sort, find, replace,
 * CSV import) and row copy and cut over WindowVm.Employees. The m_isResettingSelectedEmployee and
 * m_isResettingSelectionUnit flags let handlers ignore the events their own property changes
 * raise. m_lastSearchColumn and m_lastFoundEntity carry the find position from one call to the
 * next, and m_employeeSortDirections remembers the last direction per property. Column commands
 * act on the first column in EmployeeGridColumnManager.Selector.SelectedColumns, write through
 * SetEmployeeProperty and then revalidate the employee.
 */
namespace AcaPreparer.F1095C.Y2023
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Markup;

    using AcaSupport;
    using AcaSupport.F1095C.Y2023;

    using AcaPreparer.Y2023;

    using Microsoft.Win32;

    using static AcaPreparer.PreparerWindow.ViewModel;

    using Telerik.Windows.Controls;
    using Telerik.Windows.Controls.GridView;

    using Company = AcaSupport.Prototypes.Company;
    using GridViewColumn = Telerik.Windows.Controls.GridViewColumn;
    using SelectionMode = System.Windows.Controls.SelectionMode;

    using static AcaPreparer.Y2023.EmployeeUiShared;

    /// <summary>
    /// Interaction logic for EmployeeUi.xaml
    /// </summary>
    public partial class EmployeeUi
        : UserControl, IProcessStepUiNew, IEmployeeEditor
    {
        /// <summary>
        /// Collects the binding-path property names of every column in both grids whose
        /// ColumnCategory equals columnCategory. It then gives every employee view model that same
        /// list as its HighlightedProperties, replacing whatever list was there before.
        /// </summary>
        private void setHighlights(string columnCategory)
        {
            var properties = new List<string>();

            // A single lambda is used for both grids so that the shared properties list
            // accumulates the matches from the left grid and then the right grid.
            Action<RadGridView> findProperties = (grid) =>
                                             {
                                                 foreach (GridViewColumn column in grid.Columns)
                                                 {
                                                     string thisColumnCategory = "";
                                                     string dataPath = "";
                                                     // Each custom column type is tested and cast in turn
                                                     // to read its ColumnCategory and binding path. A
                                                     // column of any other type keeps the empty category
                                                     // and path set just above.
                                                     if (column is MyGridViewCheckBoxColumn)
                                                     {
                                                         MyGridViewCheckBoxColumn myColumn = (MyGridViewCheckBoxColumn)column;
                                                         thisColumnCategory = myColumn.ColumnCategory;
                                                         dataPath = myColumn.DataMemberBinding.Path.Path;
                                                     }
                                                     else if (column is MyGridViewCheckableListComboBoxColumn)
                                                     {
                                                         MyGridViewCheckableListComboBoxColumn myColumn = (MyGridViewCheckableListComboBoxColumn)column;
                                                         thisColumnCategory = myColumn.ColumnCategory;
                                                         dataPath = myColumn.DataMemberBinding.Path.Path;
                                                     }
                                                     else if (column is MyGridViewComboBoxColumn)
                                                     {
                                                         MyGridViewComboBoxColumn myColumn = (MyGridViewComboBoxColumn)column;
                                                         thisColumnCategory = myColumn.ColumnCategory;
                                                         dataPath = myColumn.DataMemberBinding.Path.Path;
                                                     }
                                                     else if (column is MyGridViewDataColumn)
                                                     {
                                                         MyGridViewDataColumn myColumn = (MyGridViewDataColumn)column;
                                                         thisColumnCategory = myColumn.ColumnCategory;
                                                         dataPath = myColumn.DataMemberBinding.Path.Path;
                                                     }
                                                     else if (column is MyGridViewDataColumn2)
                                                     {
                                                         MyGridViewDataColumn2 myColumn = (MyGridViewDataColumn2)column;
                                                         thisColumnCategory = myColumn.ColumnCategory;
                                                         dataPath = myColumn.DataMemberBinding.Path.Path;
                                                     }
                                                     else if (column is SsnDataColumn)
                                                     {
                                                         SsnDataColumn myColumn = (SsnDataColumn)column;
                                                         thisColumnCategory = myColumn.ColumnCategory;
                                                         dataPath = myColumn.DataMemberBinding.Path.Path;
                                                     }
                                                     else if (column is ZipCodeDataColumn)
                                                     {
                                                         ZipCodeDataColumn myColumn = (ZipCodeDataColumn)column;
                                                         thisColumnCategory = myColumn.ColumnCategory;
                                                         dataPath = myColumn.DataMemberBinding.Path.Path;
                                                     }
                                                     else if (column is EmpShareDataColumn)
                                                     {
                                                         EmpShareDataColumn myColumn = (EmpShareDataColumn)column;
                                                         thisColumnCategory = myColumn.ColumnCategory;
                                                         dataPath = myColumn.DataMemberBinding.Path.Path;
                                                     }

                                                     // Only columns of the requested category contribute
                                                     // a property name.
                                                     if (thisColumnCategory != columnCategory) continue;

                                                     // Keeps only the text after the last dot, so
                                                     // "Employee.Address.Zip" becomes "Zip". With no dot,
                                                     // LastIndexOf returns -1 and Substring(0) keeps the
                                                     // whole path.
                                                     var lastDot = dataPath.LastIndexOf(".");
                                                     properties.Add(dataPath.Substring(lastDot + 1));
                                                 }
                                             };

            findProperties(leftGrid);
            findProperties(rightGrid);

            // The list is cleared before filling so that highlights from a previously chosen
            // category do not remain.
            foreach (var vm in WindowVm.Employees)
            {
                vm.HighlightedProperties.Clear();
                foreach (var property in properties)
                {
                    vm.HighlightedProperties.Add(property);
                }
            }
        }

        /// <summary>
        /// On a real tab switch, validates the selected employee, turns covered-individual editing
        /// on only while the covered individuals tab is selected, and refreshes the covered
        /// individuals.
        /// </summary>
        private void TabControl_TabChanged(object sender, SelectionChangedEventArgs e)
        {
            // Skip this logic if we are in the middle of resetting the SelectedEmployee property.
            if (m_isResettingSelectedEmployee) return;

            // SelectionChanged is a routed event, so selectors nested inside the tabs can raise it
            // too; an event with nothing added and nothing removed has nothing to act on.
            if (e.AddedItems.Count == 0 && e.RemovedItems.Count == 0)
            {
                return;
            }
            if (e.AddedItems.Count > 0)
            {
                // Hack to not allow triggering on the Avatar overlay control.
                if (!(e.AddedItems[0] is TabItem)) return;
            }
            if (e.RemovedItems.Count > 0)
            {
                // Hack to not allow triggering on the Avatar overlay control.
                if (!(e.RemovedItems[0] is TabItem)) return;
            }
            TabControl tabControl = (TabControl)sender;
            this.validateSelectedEmployee();
            // This flag is true only while coveredIndividualsTab is the selected tab, so moving to
            // any other tab turns covered-individual editing off.
            WindowVm.IsCoveredIndividualsEditingAvailable = tabControl.SelectedItem == coveredIndividualsTab;
            ResetCoveredIndividuals(false);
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

        /// <summary>
        /// Turns a cell selection in either employee grid into the window's SelectedEmployee.
        /// Before switching, it syncretizes the employee being left. It then resets the grids to
        /// row selection and refreshes the tab bindings, covered individuals and edit menus.
        /// </summary>
        private void employeeGrids_SelectedCellsChanged(object sender, GridViewSelectedCellsChangedEventArgs e)
        {
            // Returns early while a column is being selected, while setToRowSelectionMode is
            // changing grid modes, or while this handler is already resetting the selected
            // employee, because each of these raises this event again.
            if (EmployeeGridColumnManager.Selector.IsSelectingColumn) return;
            if (this.m_isResettingSelectionUnit) return;
            if (m_isResettingSelectedEmployee) return;

            // A cell selection replaces any column selection, so the column selector and the
            // window's IsColumnSelected flag are both cleared.
            EmployeeGridColumnManager.Selector.SelectedColumns.Clear();
            this.WindowVm.IsColumnSelected = false;

            // In the case of changing the Avatar value, the user has both a SelectedEmployee change and a first tab page data item select
            // in one click.  We need to make sure the instantiation of a new selected employee is not within a bogus context.
            EmployeeViewModel addedEmployee = null;
            EmployeeViewModel removedEmployee = null;
            // Only the first removed cell and the first added cell are read, because in row
            // selection mode all cells of a change belong to a single employee row.
            if (e.RemovedCells.Count > 0)
            {
                if (e.RemovedCells[0] != null)
                {
                    removedEmployee = (EmployeeViewModel)e.RemovedCells[0].Item;
                }
            }
            if (e.AddedCells.Count > 0)
            {
                addedEmployee = (EmployeeViewModel)e.AddedCells[0].Item;
            }

            // Syncretizes the employee being left only when it is still in the list, differs from
            // the one being selected, was not already handled on the previous pass, and is not
            // marked deleted.
            if ((
                    removedEmployee != null
                    && WindowVm.Employees.Contains(removedEmployee)
                    && addedEmployee != removedEmployee 
                    && removedEmployee != m_previouslySelectedEmployee
               ) && removedEmployee.Employee.AcdStatus != AcdStatus.Deleted)
            {
                this.runEmployeeSyncretize(removedEmployee.Employee);
            }
            // Remembering the removed employee keeps the re-fired event described below from
            // syncretizing the same employee a second time.
            m_previouslySelectedEmployee = removedEmployee;

            // While this flag is set, TabChanged and nested calls of this handler return
            // immediately, so the assignments below do not run the selection logic again.
            m_isResettingSelectedEmployee = true;
            
            // When a grid had to be switched back to row selection, SelectedEmployee is first
            // cleared so that the following assignment registers as a change.
            if (!setToRowSelectionMode())
            {
                // NOTE: Setting the SelectionUnit and SelectionMode properites again forces the SelectionChanged event to fire again so a null value gets set here.
                //       But, when it fires again, it has selected the same employee as before, so it is OK.
                WindowVm.SelectedEmployee = null;
            }
            WindowVm.SelectedEmployee = addedEmployee;

            // HACK
            // The TabControl for some reason gets Binding failures because the Name property of the TabItem resets to the label of the tab page.
            // Since the name resets, the bindings are unable to get resolved.
            // The only way to fix this other than completely reloading the TabControl binding data is to simply set the DataContext null and back to 'this'.
            employeeEntryTab.DataContext = null;
            employeeEntryTab.DataContext = this;

            // The flag is cleared before ResetCoveredIndividuals so that selection events raised
            // from that point on are handled normally.
            m_isResettingSelectedEmployee = false;

            ResetCoveredIndividuals(false);
            EmployeeGridColumnManager.EvaluateEditMenus();
        }

        /// <summary>
        /// Puts both grids into Mixed unit and Single mode selection. Returns true when both grids
        /// were already in that state, and false when either one had to be changed.
        /// m_isResettingSelectionUnit is set around each change so that the selection event raised
        /// by the change is ignored.
        /// </summary>
        private bool setToRowSelectionMode()
        {
            bool isFired = true;
            if (this.leftGrid.SelectionUnit != GridViewSelectionUnit.Mixed || this.leftGrid.SelectionMode != SelectionMode.Single)
            {
                m_isResettingSelectionUnit = true;
                this.leftGrid.SelectionUnit = GridViewSelectionUnit.Mixed;
                this.leftGrid.SelectionMode = SelectionMode.Single;
                m_isResettingSelectionUnit = false;
                isFired = false;
            }
            if (this.rightGrid.SelectionUnit != GridViewSelectionUnit.Mixed || this.rightGrid.SelectionMode != SelectionMode.Single)
            {
                m_isResettingSelectionUnit = true;
                this.rightGrid.SelectionUnit = GridViewSelectionUnit.Mixed;
                this.rightGrid.SelectionMode = SelectionMode.Single;
                m_isResettingSelectionUnit = false;
                isFired = false;
            }

            return isFired;
        }

        /// <summary>
        /// When a left-grid cell starts editing, the grid returns to row selection, the employee is
        /// marked with the property being edited, and any covered-individual column selection is
        /// dropped. m_isLeftGridInEditMode records that the left grid is editing.
        /// </summary>
        private void leftGrid_BeginningEdit(object sender, GridViewBeginningEditRoutedEventArgs e)
        {
            setToRowSelectionMode();
            setEditingProperty(e.Cell.DataColumn.DataMemberBinding.Path.Path);
            CoveredIndividualGridColumnManager.Selector.SelectedColumns.Clear();

            m_isLeftGridInEditMode = true;
        }

        /// <summary>
        /// Clears every employee's marker first, so at most one employee carries an
        /// EditingProperty, and stores only the last segment of the binding path. Nothing is stored
        /// when no employee is selected.
        /// </summary>
        private void setEditingProperty(string propertyName)
        {
            this.clearEditingProperty();
            var lastDot = propertyName.LastIndexOf(".");
            propertyName = propertyName.Substring(lastDot + 1);
            if (WindowVm.SelectedEmployee != null)
            {
                WindowVm.SelectedEmployee.EditingProperty = propertyName;
            }
        }

        private void clearEditingProperty()
        {
            // Only employees with a non-empty marker are reset, and ToList materializes the
            // matches before each one is changed.
            WindowVm.Employees.Where(evm => !string.IsNullOrEmpty(evm.EditingProperty)).ToList().ForEach(evm => evm.EditingProperty = "");
        }

        private void leftGrid_CellEditEnded(object sender, GridViewCellEditEndedEventArgs e)
        {
            this.clearEditingProperty();

            m_isLeftGridInEditMode = false;
        }

        /// <summary>
        /// Same as leftGrid_BeginningEdit, except that the right grid does not set
        /// m_isLeftGridInEditMode.
        /// </summary>
        private void rightGrid_BeginningEdit(object sender, GridViewBeginningEditRoutedEventArgs e)
        {
            setToRowSelectionMode();
            setEditingProperty(e.Cell.DataColumn.DataMemberBinding.Path.Path);
            CoveredIndividualGridColumnManager.Selector.SelectedColumns.Clear();
        }

        private void rightGrid_CellEditEnded(object sender, GridViewCellEditEndedEventArgs e)
        {
            this.clearEditingProperty();
        }

        /// <summary>
        /// Toggles the direction for propertyName: the first sort of a property is ascending, and
        /// each later call flips it. For example, sorting LastName three times gives ascending,
        /// descending, ascending. Both WindowVm.Employees and the company's Employees list are
        /// rebuilt in the new order.
        /// </summary>
        private void sort(string propertyName, Dictionary<string, bool> sortDirections)
        {
            bool isAscending = true;
            if (m_employeeSortDirections.ContainsKey(propertyName))
            {
                isAscending = !m_employeeSortDirections[propertyName];
            }
            m_employeeSortDirections[propertyName] = isAscending;

            // The rows are sorted in a copy and the observable collection is then refilled.
            // List.Sort is not stable, so rows with equal values can change their relative order.
            List<EmployeeViewModel> employees = WindowVm.Employees.ToList();
            employees.Sort((x, y) =>
                           {
                               // The two count properties are compared as numbers. Every other
                               // property is read as a string and compared by String.Compare, so
                               // "10" sorts before "9" and a null value sorts first.
                               if (propertyName == "CoveredIndividualCount")
                               {
                                   if (isAscending) return x.CoveredIndividualCount.CompareTo(y.CoveredIndividualCount);
                                   return -x.CoveredIndividualCount.CompareTo(y.CoveredIndividualCount);
                               }
                               if (propertyName == "CoveredIndividualVisibleCount")
                               {
                                   if (isAscending) return x.CoveredIndividualVisibleCount.CompareTo(y.CoveredIndividualVisibleCount);
                                   return -x.CoveredIndividualVisibleCount.CompareTo(y.CoveredIndividualVisibleCount);
                               }

                               var x1 = x.Entity.Get<string>(propertyName, true);
                               var y1 = y.Entity.Get<string>(propertyName, true);
                               if (isAscending) return String.Compare(x1, y1);
                               return -String.Compare(x1, y1);
                           });
            WindowVm.Employees.Clear();
            foreach (var emp in employees)
            {
                WindowVm.Employees.Add(emp);
            }
            // The company's employee list is rewritten in the same order so that the model matches
            // the grid.
            Company company = WindowVm.CompanyVm.Company;
            company.Employees.Clear();
            foreach (var emp in employees)
            {
                company.Employees.Add(emp.Employee);
            }
        }

        /// <summary>
        /// The header content is a Label whose Parent is the header cell that the column manager
        /// expects.
        /// </summary>
        private void EmployeeHeader_Click(object sender, MouseButtonEventArgs e)
        {
            EmployeeGridColumnManager.OnColumnHeaderClick((GridViewHeaderCell)((Label)sender).Parent);
        }

        private void EmployeeColumnCut_Click(object sender, RoutedEventArgs e)
        {
            this.employeeColumnCut();
        }

        /// <summary>
        /// Copies the selected column to the clipboard first, then blanks that column for every
        /// non-deleted row in its grid and revalidates each of those employees.
        /// </summary>
        private void employeeColumnCut()
        {
            employeeColumnCopy();
            var columnPath = RadGridViewUtility.GetColumnPath(EmployeeGridColumnManager.Selector.SelectedColumns[0]);
            foreach (EmployeeViewModel evm in ((RadGridView)EmployeeGridColumnManager.Selector.SelectedColumns[0].DataControl).Items)
            {
                if (evm.Entity.AcdStatus != AcdStatus.Deleted)
                {
                    var employeeVm = evm;
                    SetEmployeeProperty(employeeVm, columnPath, "");
                    ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, employeeVm.Employee);
                }
            }
        }

        /// <summary>
        /// Writes the selected column's values to the clipboard as newline-separated text. For
        /// example, rows "A", null and "C" become "A\r\n\r\nC\r\n", because AppendLine uses
        /// Environment.NewLine.
        /// </summary>
        private void employeeColumnCopy()
        {
            var columnPath = RadGridViewUtility.GetColumnPath(EmployeeGridColumnManager.Selector.SelectedColumns[0]);
            var grid = (RadGridView)EmployeeGridColumnManager.Selector.SelectedColumns[0].DataControl;
            var sb = new StringBuilder();
            // Writes one line per grid item, skipping deleted employees as paste does, and writes
            // an empty line for a null value. This keeps line positions aligned with the rows.
            foreach (EmployeeViewModel evm in grid.Items)
            {
                if (evm.Entity.AcdStatus == AcdStatus.Deleted) continue;
                sb.AppendLine(evm.Entity.Get(columnPath)?.ToString());
            }
            Clipboard.SetDataObject(sb.ToString());
        }

        private void EmployeeColumnCopy_Click(object sender, RoutedEventArgs e)
        {
            this.employeeColumnCopy();
        }

        private void EmployeeColumnPaste_Click(object sender, RoutedEventArgs e)
        {
            this.employeeColumnPaste();
        }

        /// <summary>
        /// Pastes newline-separated clipboard lines into the selected column. Line i goes to the
        /// i-th non-deleted row, and rows beyond the last line are set to "". Text copied by
        /// employeeColumnCopy ends with a newline, so "A\r\nB\r\n" splits into "A", "B" and "", and
        /// a third row would receive "".
        /// </summary>
        private void employeeColumnPaste()
        {
            var columnPath = RadGridViewUtility.GetColumnPath(EmployeeGridColumnManager.Selector.SelectedColumns[0]);
            var grid = (RadGridView)EmployeeGridColumnManager.Selector.SelectedColumns[0].DataControl;
            // Carriage returns are removed before splitting on line feeds, so both Windows and
            // Unix line endings produce the same lines.
            var strs = Clipboard.GetText().Replace("\r", "").Split("\n".ToCharArray()).ToList();
            if (strs.Count == 0) return;
            var strIndex = 0;
            foreach (EmployeeViewModel evm in grid.Items)
            {
                if (evm.Entity.AcdStatus != AcdStatus.Deleted)
                {
                    if (strIndex >= strs.Count)
                    {
                        SetEmployeeProperty(evm, columnPath, "");
                    }
                    else
                    {
                        SetEmployeeProperty(evm, columnPath, strs[strIndex++]);
                    }
                    // Syncretize handlers run before validation so that validation sees the
                    // derived values updated from the pasted text.
                    EntityDefManager.Instance.RunSyncretizeHandlers(evm.Employee);
                    ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, evm.Employee);
                }
            }
        }

        private void EmployeeColumnFind_Click(object sender, RoutedEventArgs e)
        {
            this.columnFind();
        }

        /// <summary>
        /// Opens the find dialog owned by the main window, passing findText and replaceText as
        /// callbacks. It passes false where columnFindAndReplace passes true. Nothing opens while
        /// m_findDialog is set.
        /// </summary>
        private void columnFind()
        {
            if (m_findDialog != null) return;
            var dlg = new FindDialog
                          {
                              Owner = PreparerWindow.Instance
                          };
            dlg.Closed += (s, e2) => { dlg = null; };
            dlg.Show(false, findText, replaceText);
        }

        /// <summary>
        /// Replace All rewrites the first selected column for every non-deleted employee. A single
        /// replace rewrites only the cell last located by findText, in m_lastSearchColumn, and does
        /// nothing if no find has succeeded yet. Null search and replacement texts are treated as
        /// empty.
        /// </summary>
        private void replaceText(string findText, string replaceText, bool matchCase, bool matchEntireCellContents, bool isReplaceAllSelected)
        {
            findText = findText ?? "";
            replaceText = replaceText ?? "";
            if (isReplaceAllSelected)
            {
                if (EmployeeGridColumnManager.Selector.SelectedColumns.Count == 0) return;

                m_lastSearchColumn = EmployeeGridColumnManager.Selector.SelectedColumns[0];
                var columnPath = RadGridViewUtility.GetColumnPath(m_lastSearchColumn);
                foreach (EmployeeViewModel vm in WindowVm.Employees)
                {
                    if (vm.Entity.AcdStatus == AcdStatus.Deleted) continue;
                    var value = vm.Entity.Get<string>(columnPath, true);
                    SetEmployeeProperty(vm, columnPath, executeReplace(value, findText, replaceText, matchCase, matchEntireCellContents));
                }
            }
            else
            {
                if (m_lastSearchColumn == null) return;
                if (m_lastFoundEntity == null) return;
                var columnPath = RadGridViewUtility.GetColumnPath(m_lastSearchColumn);
                var value = m_lastFoundEntity.Get<string>(columnPath, true);
                SetEmployeeProperty(GetEmployeeVm((Employee)m_lastFoundEntity), columnPath, executeReplace(value, findText, replaceText, matchCase, matchEntireCellContents));
            }
        }

        /// <summary>
        /// With matchEntireCellContents, the whole value is swapped only when it equals findText;
        /// otherwise a substring replacement is made. For example, replacing "st" with "Street" in
        /// "Main St" gives "Main Street" when case is ignored, and leaves the value unchanged when
        /// case must match.
        /// </summary>
        private string executeReplace(string value, string findText, string replaceText, bool matchCase, bool matchEntireCellContents)
        {
            if (matchEntireCellContents)
            {
                if (matchCase)
                {
                    if (findText == value) return replaceText;
                }
                else
                {
                    if (String.Equals(findText, value, StringComparison.CurrentCultureIgnoreCase)) return replaceText;
                }
                return value;
            }

            // An empty find text returns the value unchanged, because String.Replace throws on an
            // empty old value.
            if (string.IsNullOrEmpty(value) || findText.Length == 0) return value;
            if (matchCase)
            {
                return value.Replace(findText, replaceText);
            }

            // The find text is regex-escaped, and each "$" in the replacement is doubled so that
            // both are treated literally rather than as pattern or substitution syntax.
            return Regex.Replace(value, Regex.Escape(findText), replaceText.Replace("$", "$$"), RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Searches the column from the row after the last match, wrapping past the end. When a row
        /// matches, that employee is selected, its cell becomes current and the cell enters edit
        /// mode. Only one match is handled per call.
        /// </summary>
        private void findText(string findText, bool matchCase, bool matchEntireCellContents)
        {
            // Selecting a different column restarts the search from the top of that column.
            if (EmployeeGridColumnManager.Selector.SelectedColumns.Count != 0)
            {
                if (m_lastSearchColumn != EmployeeGridColumnManager.Selector.SelectedColumns[0])
                    m_lastFoundEntity = null;
                m_lastSearchColumn = EmployeeGridColumnManager.Selector.SelectedColumns[0];
            }

            if (m_lastSearchColumn == null) return;

            var startIndex = -1;
            var columnPath = RadGridViewUtility.GetColumnPath(m_lastSearchColumn);

            if (m_lastFoundEntity != null)
            {
                // SingleOrDefault expects at most one view model per entity. If the last match is
                // no longer in the list, IndexOf returns -1 and the search restarts at row 0.
                EmployeeViewModel evm = this.WindowVm.Employees.Where(vm => vm.Entity == m_lastFoundEntity).SingleOrDefault();
                startIndex = WindowVm.Employees.IndexOf(evm);
            }

            // Builds a wrapping order. With 5 employees and the last match at index 3, startIndex
            // becomes 4 and the order is 4, 0, 1, 2, 3. With the last match at index 4, startIndex
            // wraps to 0 and the order is 0 through 4. An empty list gives no indices to search.
            startIndex++;
            if (startIndex >= WindowVm.Employees.Count) startIndex = 0;
            var indicesToSearch = Enumerable.Range(startIndex, WindowVm.Employees.Count - startIndex).ToList();
            if (startIndex > 0)
            {
                indicesToSearch.AddRange(Enumerable.Range(0, startIndex));
            }
            foreach (int i in indicesToSearch)
            {
                var evm = (EmployeeViewModel)WindowVm.Employees[i];
                var value = evm.Entity.Get<string>(columnPath, true);
                if (!getIsSearchMatch(value, findText, matchCase, matchEntireCellContents)) continue;

                m_lastFoundEntity = evm.Entity;
                this.setSelectedEmployee(evm);
                var grid = (RadGridView)m_lastSearchColumn.DataControl;
                grid.CurrentCellInfo = new GridViewCellInfo(evm, m_lastSearchColumn);
                grid.BeginEdit();
                return;
            }
        }

        /// <summary>
        /// Whole-cell mode compares by equality, so a null value matches only a null text. Partial
        /// mode never matches a null value and lowercases both strings when case is ignored. An
        /// empty text matches any non-null value, because Contains("") is true.
        /// </summary>
        private bool getIsSearchMatch(string value, string text, bool matchCase, bool matchEntireCellContents)
        {
            if (matchEntireCellContents)
            {
                return matchCase ? text == value : String.Equals(text, value, StringComparison.CurrentCultureIgnoreCase);
            }

            return value != null && (matchCase ? value.Contains(text) : value.ToLower().Contains(text.ToLower()));
        }

        private void EmployeeColumnSort_Click(object sender, RoutedEventArgs e)
        {
            this.employeeColumnSort();
        }

        /// <summary>
        /// Sorts by the binding path of the first selected column, using the same per-property
        /// direction toggle as sort.
        /// </summary>
        private void employeeColumnSort()
        {
            var columnPath = RadGridViewUtility.GetColumnPath(EmployeeGridColumnManager.Selector.SelectedColumns[0]);
            this.sort(columnPath, m_employeeSortDirections);
        }

        private void EmployeeColumnImportCsvFile_Click(object sender, RoutedEventArgs e)
        {
            this.columnImportCsvFile();
        }

        /// <summary>
        /// Imports one column from a comma-separated file. The first field is an SSN, matched
        /// without dashes against each employee's SSN, and the second field is the new value for
        /// the selected column; later fields are ignored. Every value is collected first and
        /// written only after any unmatched-SSN errors have been shown and accepted.
        /// </summary>
        private void columnImportCsvFile()
        {
            var dlg = new OpenFileDialog
                          {
                              Filter = "All Files|*.*",
                              Title = "Select Import File"
                          };
            if (dlg.ShowDialog(PreparerWindow.Instance) != true) return;
            try
            {
                var lines = File.ReadAllLines(dlg.FileName);
                var columnPath = RadGridViewUtility.GetColumnPath(EmployeeGridColumnManager.Selector.SelectedColumns[0]);
                var setData = new Dictionary<EmployeeViewModel, string>();
                var errors = new Dictionary<string, string>();
                var isFirst = true;
                foreach (var line in lines)
                {
                    var values = line.Split(",".ToCharArray());
                    // A line with fewer than two fields, such as a blank line, is skipped.
                    if (values.Length < 2) continue;

                    var projSsn = values[0].Replace("-", "");
                    // SingleOrDefault throws if two employees share an SSN, and the catch below
                    // reports that as an error message.
                    var evm = this.WindowVm.Employees.Where(vm => this.Employee(vm.Employee).Ssn != null && this.Employee(vm.Employee).Ssn.Replace("-", "") == projSsn).SingleOrDefault();
                    if (evm == null)
                    {
                        // Unmatched lines before the first matched line, such as a header row, are
                        // dropped silently. Later unmatched lines are reported, keyed by SSN, and
                        // a repeated SSN keeps only its last value.
                        if (!isFirst)
                        {
                            errors[projSsn] = values[1];
                        }
                        continue;
                    }

                    // When an SSN appears on more than one line, the later line's value replaces
                    // the earlier one before anything is written.
                    setData[evm] = (string)ValueCoercion.Coerce(values[1], typeof(string));
                    isFirst = false;
                }
                if (errors.Count > 0)
                {
                    var errorsDlg = new ImportCsvFileErrorsWindow
                                        {
                                            Owner = PreparerWindow.Instance
                                        };
                    // Closing the errors dialog with anything other than true cancels the whole
                    // import, so no rows are changed.
                    if (errorsDlg.ShowDialog(errors) != true) return;
                }
                foreach (var pair in setData)
                {
                    SetEmployeeProperty(pair.Key, columnPath, pair.Value);
                    EntityDefManager.Instance.RunSyncretizeHandlers(pair.Key.Employee);
                    ValidationManager.Instance.ValidateEmployeeData(this.WindowVm.CompanyVm.Company, pair.Key.Employee);
                }
            }
            catch (Exception ex)
            {
                // Errors from reading the file or matching SSNs are shown to the user rather than
                // propagated.
                MessageBox.Show(PreparerWindow.Instance, ex.Message, "Import File", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Cancels the header context menu when the sender is not a Label, or when the column
        /// manager declines to show it for this header cell and caption.
        /// </summary>
        private void EmployeeColumnContextMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            var label = (sender as Label);
            if ( label == null )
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
            this.columnFindAndReplace();
        }

        private void columnFindAndReplace()
        {
            if (m_findDialog != null) return;
            var dlg = new FindDialog()
            {
                Owner = PreparerWindow.Instance
            };
            dlg.Closed += (s, e2) => { dlg = null; };
            dlg.Show(true, findText, replaceText);
        }

        /// <summary>
        /// Handles Ctrl+C, Ctrl+V and Ctrl+X. When focus is not in a grid cell, these keys act only
        /// if a column is selected in the employee grid or the covered-individual grid. Any other
        /// key is ignored.
        /// </summary>
        public void HandleControlKey(Key key)
        {
            if (Keyboard.FocusedElement.GetType() != typeof(GridViewCell))
            {
                if (EmployeeGridColumnManager.Selector.SelectedColumns.Count == 0 && CoveredIndividualGridColumnManager.Selector.SelectedColumns.Count == 0) return;
            }

            switch (key)
            {
                case Key.C:
                    // Copy
                    this.Copy();
                    break;
                case Key.V:
                    // Paste
                    this.Paste();
                    break;
                case Key.X:
                    this.Cut();
                    break;
            }
        }

        private void EmployeeRowCut_Click(object sender, RoutedEventArgs e)
        {
            this.employeeRowCut();
        }

        /// <summary>
        /// Copies the selected employee row to the clipboard, then clears its covered individuals
        /// and its data. Rows marked deleted are left unchanged.
        /// </summary>
        private void employeeRowCut()
        {
            var employee = (Employee)((EmployeeViewModel)leftGrid.SelectedItem).Employee;
            if (employee == null) return;
            if (employee.AcdStatus == AcdStatus.Deleted) return;

            employeeRowCopy();

            employee.CoveredIndividuals.Clear();
            employee.ClearData();
        }

        private void EmployeeRowCopy_Click(object sender, RoutedEventArgs e)
        {
            this.employeeRowCopy();
        }

        /// <summary>
        /// Copies the selected employee as one tab-separated line of column values: the left grid's
        /// columns after its first, then every right-grid column. Null values are written as empty
        /// text and each value is followed by a tab. For example, the values Ann, 123 and 02134
        /// give "Ann\t123\t02134\t".
        /// </summary>
        private void employeeRowCopy()
        {
            var employee = ((EmployeeViewModel)leftGrid.SelectedItem).Entity;
            if (employee == null) return;

            var sb = new StringBuilder();
            bool isFirst = false;
            foreach (var column in leftGrid.Columns)
            {
                // Despite its name, isFirst starts false and becomes true after the first column,
                // so only the left grid's first column is skipped.
                if (!isFirst)
                {
                    isFirst = true;
                    continue;
                }

                var columnPath = RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)column);
                var value = employee.Get(columnPath);
                if (value == null) value = "";
                sb.Append(value);
                sb.Append("\t");
            }
            foreach (var column in rightGrid.Columns)
            {
                var columnPath = RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)column);
                var value = employee.Get(columnPath);
                if (value == null) value = "";
                sb.Append(value);
                sb.Append("\t");
            }
            Clipboard.SetDataObject(sb.ToString());
        }

        private void EmployeeRowPaste_Click(object sender, RoutedEventArgs e)
        {
            this.employeeRowPaste();
        }
    }
}
