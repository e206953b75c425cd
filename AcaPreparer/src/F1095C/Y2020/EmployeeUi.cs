/*
 * Handles the editing side of the employee screen for one form year: clipboard cut, copy and paste
 * for the employee grids (leftGrid and rightGrid) and the covered-individual grid, context menus,
 * employee navigation buttons, a Ctrl-key filter and the setup of each cell editor. The public
 * Cut, Copy and Paste methods pick one row or column operation from what is selected, and the
 * column operations work on WindowVm and the validation managers. Clipboard text uses tabs between
 * fields and newlines between rows, and the first column of leftGrid and of the covered-individual
 * grid is skipped by every row operation. Three fields (m_isResettingSelectionUnit,
 * m_isResettingSelectedCoveredIndividual and m_previouslySelectedCoveredIndividual) make the
 * selection handler ignore changes that it or the column selector set off. The cell editors are
 * wired so that each edit validates either the selected employee or the selected covered
 * individual, depending on which grid owns the column.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using AcaSupport.F1095C.Y2020;
using AcaPreparer.Y2020;
using static AcaPreparer.PreparerWindow.ViewModel;
using AcaSupport;
using GridViewColumn = Telerik.Windows.Controls.GridViewColumn;

namespace AcaPreparer.F1095C.Y2020 {
    public partial class EmployeeUi {

        // Employee Rows 
        
        private void employeeRowPaste() {

            // Only one clipboard line is pasted into the selected employee. The left-grid columns
            // after the first take values in order, and the right-grid columns go on from the same
            // index. For example, "a\tb\tc" with left columns [first, X, Y] and right columns [Z,
            // W] sets X=a, Y=b and Z=c, and W is left as it was.
            EmployeeViewModel selectedEmployee = (EmployeeViewModel)leftGrid.SelectedItem;
            if(selectedEmployee == null) {
                return;
            }
            // A disabled employee is never written by a paste.
            if(selectedEmployee.Entity.AcdStatus == AcdStatus.DISABLED) {
                return;
            }
            // String.Split never returns an empty list, so this check only guards the form; an
            // empty clipboard still yields one empty value, which is written into the first data
            // column. Line endings and later rows are dropped before splitting.
            List<string> values = Clipboard.GetText().Replace("\r", "").Split("\n".ToCharArray())[0].Split("\t".ToCharArray()).ToList();
            if(values.Count == 0) {
                return;
            }
            // i counts values across both loops, so the right grid takes the values the left grid
            // did not use.
            int i = 0;
            // The first left-grid column is skipped and uses up no value.
            bool firstColumn = false;
            foreach(GridViewColumn column in leftGrid.Columns) {
                if(!firstColumn) {
                    firstColumn = true;
                    continue;
                }
                // Columns beyond the last value keep their contents, and values beyond the last
                // column are dropped.
                if(i >= values.Count) {
                    break;
                }
                // Each column is cast to a bound column to get its path, and SetEmployeeProperty
                // gets the raw clipboard string.
                String fieldPath = ((GridViewBoundColumnBase)column).GetColumnPath();
                EmployeeUiShared.SetEmployeeProperty(selectedEmployee, fieldPath, values[i++]);
            }
            // Unlike the left grid, the right grid's first column takes a value.
            foreach(GridViewColumn column in rightGrid.Columns) {
                if(i >= values.Count) {
                    break;
                }
                String fieldPath = ((GridViewBoundColumnBase)column).GetColumnPath();
                EmployeeUiShared.SetEmployeeProperty(selectedEmployee, fieldPath, values[i++]);
            }
        }

        private void EmployeeRowDelete_Click(object sender, RoutedEventArgs e) {
            RemoveSelectedEmployee();
        }

        private void EmployeeRowInsert_Click(object sender, RoutedEventArgs e) {
            AddEmployee();
        }

        // Column Operations

        public void Cut() {
            // The order of checks is: a selected employee column, then a selected
            // covered-individual column, then selected covered-individual rows. Only the first
            // match acts, and nothing happens if none is selected. Copy and Paste use the same
            // order.
            if(EmployeeGridColumnManager.Selector.SelectedColumns.Count > 0) {
                employeeColumnCut();
            } else if(CoveredIndividualGridColumnManager.Selector.SelectedColumns.Count > 0) {
                coveredIndividualColumnCut();
            } else if(coveredIndividualsGrid.SelectedItems.Count > 0) {
                coveredIndividualRowCut();
            }
        }
        public void Copy() {
            if(EmployeeGridColumnManager.Selector.SelectedColumns.Count > 0) {
                employeeColumnCopy();
            } else if(CoveredIndividualGridColumnManager.Selector.SelectedColumns.Count > 0) {
                coveredIndividualColumnCopy();
            } else if(coveredIndividualsGrid.SelectedItems.Count > 0) {
                coveredIndividualRowCopy();
            }
        }
        public void Paste() {
            if(EmployeeGridColumnManager.Selector.SelectedColumns.Count > 0) {
                employeeColumnPaste();
            } else if(CoveredIndividualGridColumnManager.Selector.SelectedColumns.Count > 0) {
                coveredIndividualColumnPaste();
            } else if(coveredIndividualsGrid.SelectedItems.Count > 0) {
                coveredIndividualRowPaste();
            }
        }

        /// <summary>
        /// Find acts only on a selected employee column, and a covered-individual column selection
        /// is ignored, as it is for FindAndReplace and Sort.
        /// </summary>
        public void Find() {
            if(EmployeeGridColumnManager.Selector.SelectedColumns.Count > 0) {
                columnFind();
            }
        }
        public void FindAndReplace() {
            if(EmployeeGridColumnManager.Selector.SelectedColumns.Count > 0) {
                columnFindAndReplace();
            }
        }

        public void Sort() {
            if(EmployeeGridColumnManager.Selector.SelectedColumns.Count > 0) {
                employeeColumnSort();
            }
        }

        /// <summary>
        /// The CSV import runs whatever is selected.
        /// </summary>
        public void ImportCsvFile() {
            columnImportCsvFile();
        }

        private void EmployeeRowContextMenu_Opened(object sender, RoutedEventArgs e) {
            ContextMenu menu = (ContextMenu)sender;

            // Right-click does not set the selected item.  Need to find it.
            //
            var parent = menu.PlacementTarget;
            // The casts expect the menu to open from a row-number presenter inside a GridViewCell,
            // and any other placement target throws InvalidCastException.
            RowNumberPresenter rowNumberPresenter = (RowNumberPresenter)parent;
            GridViewCell rowNumberCell = (GridViewCell)rowNumberPresenter.Parent;
            RadRowItem row = rowNumberCell.ParentRow;
            object rowSelectedItem = row.Item;
            // The employee under the pointer becomes the selected employee before any menu item
            // runs, so Insert and Delete act on the row that was clicked.
            setSelectedEmployee((EmployeeViewModel)rowSelectedItem);

            // Disable the "Remove Multiple Employees" menu item in correction mode
            //
            if(WindowVm.IsCorrectionMode) {
                // The item is found by the start of its header text, so a change to that header
                // text changes which item this code disables.
                menu.Items
                    .OfType<MenuItem>()
                    .Where(m => m.Header.ToString().StartsWith("Remove Multiple"))
                    .SingleOrDefault().IsEnabled = false;
            }
        }

        // Covered Individuals

        private void CoveredIndividualColumnCopy_Click(object sender, RoutedEventArgs e) {
            coveredIndividualColumnCopy();
        }
        private void coveredIndividualColumnCopy() {
            // Only the first selected column is copied, one line per row that paste writes, in
            // grid order, with an empty line for a null value.
            String fieldPath = CoveredIndividualGridColumnManager.Selector.SelectedColumns[0].GetColumnPath();
            // The owning grid is taken from the column itself, and rows are read in grid.Items
            // order.
            RadGridView grid = (RadGridView)CoveredIndividualGridColumnManager.Selector.SelectedColumns[0].DataControl;
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            foreach(CoveredIndividualViewModel ci in grid.Items) {
                // These skip rules match the ones in coveredIndividualColumnPaste, so copied
                // values line up with the rows that paste writes. A different rule here would
                // shift every later value.
                if(ci.Entity.GetIsDisabledField(fieldPath) || ci.Entity.AcdStatus == AcdStatus.DISABLED) {
                    continue;
                }
                // AppendLine ends each value with Environment.NewLine, and paste removes the "\r",
                // so the text reads back as one value per line plus an empty one at the end.
                sb.AppendLine(ci.Entity.Get(fieldPath)?.ToString());
            }
            Clipboard.SetDataObject(sb.ToString());
        }

        private void CoveredIndividualColumnPaste_Click(object sender, RoutedEventArgs e) {
            coveredIndividualColumnPaste();
        }
        private void coveredIndividualColumnPaste() {
            // Paste writes only into the first selected column.
            string fieldPath = CoveredIndividualGridColumnManager.Selector.SelectedColumns[0].GetColumnPath();
            RadGridView grid = (RadGridView)CoveredIndividualGridColumnManager.Selector.SelectedColumns[0].DataControl;
            // For example, "a\r\nb\r\n" becomes ["a", "b", ""]. With two writable rows the check
            // below passes, a and b are written, and the empty value at the end is not used.
            List<String> values = Clipboard.GetText().Replace("\r", "").Split("\n".ToCharArray()).ToList();
            if(values.Count == 0) {
                return;
            }
            // The count compares against rows whose field is enabled and whose status is not DISABLED,
            // the same rows the loop below writes. The clipboard must hold at least that count,
            // and values are then taken in order only for rows the loop writes.
            if(values.Count < grid.Items.OfType<CoveredIndividualViewModel>().Count(ci => !ci.Entity.GetIsDisabledField(fieldPath) && ci.Entity.AcdStatus != AcdStatus.DISABLED)) {
                MessageBox.Show("The clipboard contains fewer items than the grid.  Unable to paste.", "Paste Clipboard", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            int i = 0;
            foreach(CoveredIndividualViewModel ci in grid.Items) {
                if(ci.Entity.GetIsDisabledField((string)fieldPath) || ci.Entity.AcdStatus == AcdStatus.DISABLED) {
                    continue;
                }
                // Set gets the clipboard string as it is. Each row's syncretize handlers and
                // validation run before the next row is written.
                ci.Entity.Set(fieldPath, values[i++]);
                EntityDefManager.Instance.RunSyncretizeHandlers(ci.CoveredIndividual);
                ValidationManager.Instance.ValidateCoveredIndividualData(WindowVm.CompanyVm.Company, WindowVm.SelectedEmployee.Employee, ci.CoveredIndividual);
            }
            // Employee-level validation runs once, after all rows are written, and then the
            // employee's covered-individual error flag is reset from the new results.
            ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);
            EmployeeUiShared.ResetSelectedEmployeeHasCoveredIndividualErrors();
        }

        private void CoveredIndividualRowCut_Click(object sender, RoutedEventArgs e) {
            coveredIndividualRowCut();
        }
        /// <summary>
        /// Cut copies the selected rows to the clipboard, then blanks every enabled field after the
        /// first column on each selected row that is not disabled. Unlike column cut, it runs no
        /// validation and no syncretize handlers.
        /// </summary>
        private void coveredIndividualRowCut() {
            if(coveredIndividualsGrid.SelectedItems.Count == 0) {
                return;
            }

            // The copy has to run before the fields are cleared, or the clipboard would hold the
            // blanked values.
            coveredIndividualRowCopy();

            foreach(var selectedItem in coveredIndividualsGrid.SelectedItems) {
                CoveredIndividualViewModel ciVm = (CoveredIndividualViewModel)selectedItem;
                if(ciVm.Entity.AcdStatus == AcdStatus.DISABLED) {
                    continue;
                }
                
                // Skipping the first column keeps cut, copy and paste on the same column layout.
                bool firstColumn = false;
                foreach(GridViewColumn column in coveredIndividualsGrid.Columns) {
                    if(!firstColumn) {
                        firstColumn = true;
                        continue;
                    }
                    string fieldPath = ((GridViewBoundColumnBase)column).GetColumnPath();
                    if(ciVm.Entity.GetIsDisabledField(fieldPath)) {
                        continue;
                    }
                    // A cleared field is set to the empty string, not null.
                    ciVm.Entity.Set(fieldPath, "");
                }
            }
            
        }

        private void CoveredIndividualRowCopy_Click(object sender, RoutedEventArgs e) {
            coveredIndividualRowCopy();
        }
        /// <summary>
        /// Rows are written in grid.Items order, not in the order they were selected. Each field is
        /// followed by a tab, so each line ends with a tab and then "\n". For example, the values
        /// "Ann" and null after the first column give "Ann\t\t\n". Unlike column copy, disabled
        /// rows and disabled fields are copied too.
        /// </summary>
        private void coveredIndividualRowCopy() {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            foreach(CoveredIndividualViewModel x in coveredIndividualsGrid.Items) {
                if(!coveredIndividualsGrid.SelectedItems.Contains(x)) {
                    continue;
                }
                bool firstColumn = false;
                foreach(GridViewColumn column in coveredIndividualsGrid.Columns) {
                    if(!firstColumn) {
                        firstColumn = true;
                        continue;
                    }
                    string fieldPath = ((GridViewBoundColumnBase)column).GetColumnPath();
                    Object value = x.Entity.Get(fieldPath);
                    if(value == null) {
                        value = "";
                    }
                    sb.Append(value);
                    sb.Append("\t");
                }
                sb.Append("\n");
            }
            Clipboard.SetDataObject(sb.ToString());
        }

        private void CoveredIndividualRowPaste_Click(object sender, RoutedEventArgs e) {
            coveredIndividualRowPaste();
        }
        private void coveredIndividualRowPaste() {
            // Only the first clipboard row is pasted, even when several rows were copied.
            List<String> clipboardRows = Clipboard.GetText().Replace("\r", "").Split("\n".ToCharArray()).ToList();
            if(clipboardRows.Count == 0) {
                return;
            }
            // TrimEnd removes the tab that row copy adds at the end, and it also removes empty
            // fields at the end. For example, "Ann\t\t" becomes "Ann", so only the first column
            // after the skipped one is written and the rest keep their values.
            string firstClipboardRow = clipboardRows[0].TrimEnd();
            if(firstClipboardRow == "") {
                return;
            }
            // Paste comes here only when SelectedItems is not empty. The value goes into the
            // single SelectedItem.
            CoveredIndividualViewModel selectedCoveredIndividual = (CoveredIndividualViewModel)coveredIndividualsGrid.SelectedItem;
            if(selectedCoveredIndividual.Entity.AcdStatus == AcdStatus.DISABLED) {
                return;
            }

            // Paste first row into selected row
            //
            List<String> values = firstClipboardRow.Split("\t".ToCharArray()).ToList();
            if(values.Count == 0) {
                return;
            }
            int i = 0;
            bool firstColumn = false;
            foreach(GridViewColumn column in coveredIndividualsGrid.Columns) {
                if(!firstColumn) {
                    firstColumn = true;
                    continue;
                }
                // When the values run out, the paste stops and the remaining columns keep their
                // contents. Row paste runs no validation.
                if(i >= values.Count) {
                    return;
                }
                string fieldPath = ((GridViewBoundColumnBase)column).GetColumnPath();
                // A disabled field uses up its value without being set, so each value stays with
                // the column it was copied from.
                if(selectedCoveredIndividual.Entity.GetIsDisabledField(fieldPath)) {
                    i++;
                    continue;
                }
                selectedCoveredIndividual.Entity.Set(fieldPath, values[i++]);
            }
        }

        private void CoveredIndividualRowInsert_Click(object sender, RoutedEventArgs e) {
            AddCoveredIndividual();
        }

        private void CoveredIndividualRowDelete_Click(object sender, RoutedEventArgs e) {
            RemoveSelectedCoveredIndividual();
        }

        private void CoveredIndividualRowContextMenu_Opened(object sender, RoutedEventArgs e) {
            ContextMenu menu = (ContextMenu)sender;

            // Right-click does not set the selected item.  Need to find it.
            //
            var parent = menu.PlacementTarget;
            RowNumberPresenter rowNumberPresenter = (RowNumberPresenter)parent;
            GridViewCell rowNumberCell = (GridViewCell)rowNumberPresenter.Parent;
            RadRowItem row = rowNumberCell.ParentRow;
            CoveredIndividualViewModel ciVm = (CoveredIndividualViewModel)row.Item;

            // Right-clicking a row outside the current selection replaces the selection with that
            // row. Right-clicking inside a multi-row selection keeps the selection, so the menu
            // acts on all of its rows.
            if(!coveredIndividualsGrid.SelectedItems.Contains(ciVm)) {
                coveredIndividualsGrid.SelectedItem = ciVm;
            }

            CoveredIndividual ci = (CoveredIndividual)ciVm.CoveredIndividual;
            Employee employee = (Employee)WindowVm.SelectedEmployee.Employee;

            ((MenuItem)LogicalTreeHelper.FindLogicalNode(menu, "coveredIndividualCutMenuItem")).IsEnabled = !ci.IsEmployee;
            ((MenuItem)LogicalTreeHelper.FindLogicalNode(menu, "coveredIndividualCopyMenuItem")).IsEnabled = !ci.IsEmployee;
            ((MenuItem)LogicalTreeHelper.FindLogicalNode(menu, "coveredIndividualPasteMenuItem")).IsEnabled = !ci.IsEmployee;
        }

        private void CoveredIndividualColumnCut_Click(object sender, RoutedEventArgs e) {
            coveredIndividualColumnCut();
        }
        private void coveredIndividualColumnCut() {
            // The copy runs before the skip rules below, and it does not skip the employee's own
            // row. So the clipboard holds that row's value even though the cut leaves it in place.
            coveredIndividualColumnCopy();
            var col = CoveredIndividualGridColumnManager.Selector.SelectedColumns[0];
            String fieldPath = col.GetColumnPath();
            RadGridView grid = (RadGridView)col.DataControl;
            foreach(CoveredIndividualViewModel ci in grid.Items) {
                // The employee's own row, disabled rows and disabled (computed) fields are left
                // unchanged by a column cut, as in row cut. Column paste checks only disabled
                // status and disabled fields, not IsEmployee.
                if(coveredIndividual(ci.CoveredIndividual).IsEmployee || ci.Entity.GetIsDisabledField(fieldPath) || ci.Entity.AcdStatus == AcdStatus.DISABLED) {
                    continue;
                }
                ci.Entity.Set(fieldPath, "");
                // Each blanked row is validated right away, but no syncretize handlers run, unlike
                // column paste.
                ValidationManager.Instance.ValidateCoveredIndividualData(WindowVm.CompanyVm.Company, WindowVm.SelectedEmployee.Employee, ci.CoveredIndividual);
            }
            ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);
            EmployeeUiShared.ResetSelectedEmployeeHasCoveredIndividualErrors();
        }

        private void CoveredIndividualHeader_Click(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            // The sender is the header Label, and its parent is the header cell the column manager
            // expects.
            CoveredIndividualGridColumnManager.OnColumnHeaderClick((GridViewHeaderCell)((Label)sender).Parent);
        }

        private void CoveredIndividualsGrid_SelectedCellsChanged(object sender, GridViewSelectedCellsChangedEventArgs e) {
            // Selection changes set off by column selection, or by this handler's own resets
            // below, return early. This stops the handler from running inside itself.
            if(CoveredIndividualGridColumnManager.Selector.IsSelectingColumn) {
                return;
            }

            if(m_isResettingSelectionUnit) {
                return;
            }
            if(m_isResettingSelectedCoveredIndividual) {
                return;
            }
            // Any cell selection clears the column selection, so Cut, Copy and Paste then use the
            // row operations.
            CoveredIndividualGridColumnManager.Selector.SelectedColumns.Clear();

            CoveredIndividualViewModel addedCoveredIndividual = null;
            CoveredIndividualViewModel removedCoveredIndividual = null;
            // Only the first removed cell and the first added cell decide which rows were left and
            // entered.
            if(e.RemovedCells.Count > 0 && e.RemovedCells[0] != null) {
                removedCoveredIndividual = (CoveredIndividualViewModel)e.RemovedCells[0].Item;
            }
            if(e.AddedCells.Count > 0) {
                addedCoveredIndividual = (CoveredIndividualViewModel)e.AddedCells[0].Item;
            }
            // The row being left is syncretized and validated only if it is still in the list, is
            // not the row being entered, and was not the removed row of the previous change. For
            // example, moving from A to B validates A and records A, so a later change that
            // removes A again does not validate it twice.
            if(removedCoveredIndividual != null && WindowVm.CoveredIndividuals.Contains(removedCoveredIndividual) && addedCoveredIndividual != removedCoveredIndividual && removedCoveredIndividual != m_previouslySelectedCoveredIndividual) {
                AcaSupport.EntityDefManager.Instance.RunSyncretizeHandlers(removedCoveredIndividual.CoveredIndividual);
                ValidationManager.Instance.ValidateCoveredIndividualData(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee, removedCoveredIndividual.CoveredIndividual);
                ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);
            }
            // This is stored even when it is null, so the next change compares against the latest
            // removal.
            m_previouslySelectedCoveredIndividual = removedCoveredIndividual;

            // While this flag is set, selection changes caused by setting
            // WindowVm.SelectedCoveredIndividual return early at the top of this handler.
            m_isResettingSelectedCoveredIndividual = true;

            if(!setToRowSelectionMode2()) {
                // This keeps the home grid lined up with the covered persons grid.
                WindowVm.SelectedCoveredIndividual = null;
            }

            WindowVm.SelectedCoveredIndividual = addedCoveredIndividual;
            m_isResettingSelectedCoveredIndividual = false;
        }
        // Sets to mixed selection mode and returns whether the grid was already in it.
        //
        private bool setToRowSelectionMode2() {
            // This returns true only when the unit is already Mixed and the mode is Single.
            // Otherwise it sets Mixed with Extended and returns false, and the flag keeps the
            // selection handler quiet during the change.
            bool wasAlreadySet = true;
            if(coveredIndividualsGrid.SelectionUnit != GridViewSelectionUnit.Mixed || coveredIndividualsGrid.SelectionMode != SelectionMode.Single) {
                m_isResettingSelectionUnit = true;
                coveredIndividualsGrid.SelectionUnit = GridViewSelectionUnit.Mixed;
                coveredIndividualsGrid.SelectionMode = SelectionMode.Extended;
                m_isResettingSelectionUnit = false;
                wasAlreadySet = false;
            }
            return wasAlreadySet;
        }

        private void CoveredIndividualColumnContextMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e) {
            // The sender is the header Label, and its parent cell gives the column.
            Label header = (Label)sender;
            GridViewBoundColumnBase column = ((GridViewHeaderCell)header.Parent).DataColumn;
            // Right-clicking a header that is not selected selects its column first, the same as a
            // left click.
            if(!CoveredIndividualGridColumnManager.Selector.SelectedColumns.Contains(column)) {
                CoveredIndividualGridColumnManager.OnColumnHeaderClick((GridViewHeaderCell)header.Parent);
            }
            MenuItem menuItemSelectDeselect = (MenuItem)LogicalTreeHelper.FindLogicalNode(header.ContextMenu, "coveredIndividualSelectDeselectMenuItem");

            // The select/deselect item is shown only for boolean columns. This is judged from the
            // value in the first covered individual, so a null there hides the item.
            if(WindowVm.CoveredIndividuals.Count == 0) {
                menuItemSelectDeselect.Visibility = Visibility.Collapsed;
                return;
            }
            String fieldPath = column.GetColumnPath();
            Object firstCellValue = WindowVm.CoveredIndividuals[0].Entity.Get(fieldPath);
            if(firstCellValue == null || firstCellValue.GetType() != typeof(bool)) {
                menuItemSelectDeselect.Visibility = Visibility.Collapsed;
                return;
            }
            menuItemSelectDeselect.Visibility = Visibility.Visible;
        }

        private void FirstEmployeeButton_Click(object sender, RoutedEventArgs e) {
            // The navigation buttons do nothing when no employee is selected or the list is empty.
            if(WindowVm.SelectedEmployee == null || WindowVm.Employees.Count == 0) {
                return;
            }
            WindowVm.SelectedEmployee = WindowVm.Employees[0];
            // ScrollIntoView keeps the newly selected employee visible in the left grid.
            leftGrid.ScrollIntoView(WindowVm.SelectedEmployee);
        }

        private void PrevEmployeeButton_Click(object sender, RoutedEventArgs e) {
            if(WindowVm.SelectedEmployee == null || WindowVm.Employees.Count == 0) {
                return;
            }
            var i = WindowVm.Employees.IndexOf(WindowVm.SelectedEmployee);
            // Prev does nothing at the first employee, and Next does the same at the last.
            if(i == 0) {
                return;
            }
            WindowVm.SelectedEmployee = WindowVm.Employees[i - 1];
            leftGrid.ScrollIntoView(WindowVm.SelectedEmployee);
        }

        private void NextEmployeeButton_Click(object sender, RoutedEventArgs e) {
            if(WindowVm.SelectedEmployee == null || WindowVm.Employees.Count == 0) {
                return;
            }
            var i = WindowVm.Employees.IndexOf(WindowVm.SelectedEmployee);
            if(i == WindowVm.Employees.Count-1) {
                return;
            }
            WindowVm.SelectedEmployee = WindowVm.Employees[i + 1];
            leftGrid.ScrollIntoView(WindowVm.SelectedEmployee);
        }

        private void LastEmployeeButton_Click(object sender, RoutedEventArgs e) {
            if(WindowVm.SelectedEmployee == null || WindowVm.Employees.Count == 0) {
                return;
            }
            WindowVm.SelectedEmployee = WindowVm.Employees[WindowVm.Employees.Count-1];
            leftGrid.ScrollIntoView(WindowVm.SelectedEmployee);
        }

        private void grid_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
            // The check is bitwise, so Ctrl+Shift combinations count as well. With Control held,
            // only A, C, V, X and Z reach the grid. Other Ctrl keys are marked handled so the
            // grid's own key handling skips them, and keys pressed without Control are not
            // touched.
            if((System.Windows.Input.Keyboard.Modifiers & System.Windows.Input.ModifierKeys.Control) == System.Windows.Input.ModifierKeys.Control) {
                switch(e.Key) {
                    case System.Windows.Input.Key.A:
                    case System.Windows.Input.Key.C:
                    case System.Windows.Input.Key.V:
                    case System.Windows.Input.Key.X:
                    case System.Windows.Input.Key.Z: {
                        break;
                    }
                    default: {
                        e.Handled = true;
                        return;
                    }
                }
            }
        }

        private void grid_PreparingCellForEdit(object sender, GridViewPreparingCellForEditEventArgs e) {

            // A cell is treated as an error cell only when its Background is the same object as
            // one of the two error brush resources.
            bool isErrCell = false;
            GridViewCell cell = (GridViewCell)e.EditingElement.ParentOfType<GridViewCell>();
            Brush background = null;
            if(cell != null) {
                // Rows with a disabled status never enter edit mode.
                if(((EntityViewModel)cell.DataContext).Entity.AcdStatus == AcdStatus.DISABLED) {
                    e.Cancel = true;
                    cell.IsInEditMode = false;
                    return;
                }
                background = cell.Background;
            }
            // When no GridViewCell is found, background stays null and isErrCell is false.
            isErrCell = background != null && (background == TryFindResource("ErrorBackgroundBrush") || background == TryFindResource("HighlightedErrorBackgroundBrush"));
            
            e.EditingElement.SnapsToDevicePixels = true;

            // Each helper returns at once unless the editing element is of its control type, so at
            // most one of the three acts.
            _prepareCheckBoxCell(e, e.EditingElement as CheckBox, cell, isErrCell);
            _prepareTextBoxCell(e, e.EditingElement as TextBox, cell, isErrCell);
            _prepareComboBoxCell(e, e.EditingElement as ComboBox, cell, isErrCell);
        }

        private void _prepareCheckBoxCell(GridViewPreparingCellForEditEventArgs e, CheckBox checkBox, GridViewCell parent, bool isErrCell) {
            if (checkBox == null)
                return;

            // The editor takes the cell's row as its data context so that its bindings resolve
            // against the entity.
            checkBox.DataContext = parent.DataContext;
            checkBox.Margin = new Thickness(1.2, 0, 0, 0);
            checkBox.Width = 14.4;
            checkBox.HorizontalAlignment = HorizontalAlignment.Center;
            checkBox.VerticalAlignment = VerticalAlignment.Stretch;

            // Only a click on the box itself opens the editor and changes the value.
            var isMouseOver = checkBox.GetIsMouseOverElement(new Thickness(0, 0, -0.4, 0));

            // For an error cell, the toggle is done again after render. If the click was on the
            // box and the value has not changed since editing began, it is flipped and pushed to
            // the source, and then a forced property change is fired.
            if (isErrCell) {
                var oldValue = checkBox.IsChecked.Value;

                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new Action(() => {
                    if (isMouseOver && checkBox.IsChecked == oldValue) {
                        checkBox.IsChecked = !checkBox.IsChecked;
                        checkBox.GetBindingExpression(CheckBox.IsCheckedProperty)?.UpdateSource();
                    }

                    // A forced property change clears the error background of the cell.
                    ((EntityViewModel)e.Row.DataContext).Entity.FireForcePropertyChanged(RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)parent.Column), checkBox.IsChecked);
                }));
            }

            // A click off the box cancels the edit, so the value stays as it was.
            if (!isMouseOver)
                e.Cancel = true;

            // While the box has focus, the D1 and X keys toggle it. These handlers are attached
            // again each time the cell is prepared for editing.
            checkBox.KeyUp += (s, e2) => {
                if (e2.Key == System.Windows.Input.Key.D1 || e2.Key == System.Windows.Input.Key.X)
                    checkBox.IsChecked = !checkBox.IsChecked;
            };

            // Each toggle updates the entity at once, not only when the cell edit is committed.
            checkBox.SetBinding(CheckBox.IsCheckedProperty, new System.Windows.Data.Binding(((GridViewBoundColumnBase)e.Column).DataMemberBinding.Path.Path) { UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged });

            // Validation is attached to Checked alone, and it validates the employee or the
            // covered individual depending on which grid owns the column.
            checkBox.Checked += (s2, e2) => {
                var currentGrid = (RadGridView)e.Column.DataControl;
                if (currentGrid == leftGrid || currentGrid == rightGrid) {
                    validateSelectedEmployee();
                }
                else {
                    validateSelectedCoveredIndividual();
                }
            };
        }

        private void _prepareTextBoxCell(GridViewPreparingCellForEditEventArgs e, TextBox textBox, GridViewCell parent, bool isErrCell) {
            if(textBox == null) {
                return;
            }
            textBox.DataContext = parent.DataContext;
            // An error cell fires a forced property change with its current text, which clears its
            // error background.
            if(isErrCell) {
                ((EntityViewModel)e.Row.DataContext).Entity.FireForcePropertyChanged(((GridViewBoundColumnBase)parent.Column).GetColumnPath(), textBox.Text);
            }
            String fieldPath = ((GridViewBoundColumnBase)e.Column).GetColumnPath();
            textBox.Padding = new Thickness(1, 4, 0, 0);
            // Columns with the format "0.00" are right-aligned, and all others are left-aligned.
            textBox.TextAlignment = ((GridViewBoundColumnBase)e.Column).DataFormatString == "0.00" ? TextAlignment.Right : TextAlignment.Left;
            textBox.FontWeight = FontWeights.Normal;
            // Validation runs when the text box loses focus, not on every keystroke.
            textBox.LostFocus += (object s2, RoutedEventArgs e2) => {
                RadGridView grid = (RadGridView)e.Column.DataControl;
                if(grid == leftGrid || grid == rightGrid) {
                    validateSelectedEmployee();
                } else {
                    validateSelectedCoveredIndividual();
                }
            };
        }

        private void _prepareComboBoxCell(GridViewPreparingCellForEditEventArgs e, ComboBox comboBox, GridViewCell parent, bool isErrCell) {
            if(comboBox == null) {
                return;
            }
            comboBox.DataContext = parent.DataContext;
            // An error cell fires a forced property change with the current selected value, which
            // clears its error background.
            if(isErrCell) {
                ((EntityViewModel)e.Row.DataContext).Entity.FireForcePropertyChanged(((GridViewBoundColumnBase)parent.Column).GetColumnPath(), comboBox.SelectedValue);
            }
            comboBox.Padding = new Thickness(8, 2, 0, 0);
            comboBox.FontWeight = FontWeights.Normal;
            // Every selection change validates the employee or the covered individual, depending
            // on the grid that owns the column.
            comboBox.SelectionChanged += (object s2, System.Windows.Controls.SelectionChangedEventArgs e2) => {
                RadGridView grid = (RadGridView)e.Column.DataControl;
                if(grid == leftGrid || grid == rightGrid) {
                    validateSelectedEmployee();
                } else {
                    validateSelectedCoveredIndividual();
                }
            };

            // Items in the CountryCode column show as code, dash, name. The code block has a fixed
            // width so that the names line up, and both bindings have no path, so they bind to the
            // whole item, which the converter turns into a country name.
            if(parent.DataColumn.GetColumnPath() == "CountryCode") {
                FrameworkElementFactory stackPanelFactory = new FrameworkElementFactory(typeof(StackPanel));
                stackPanelFactory.SetValue(StackPanel.OrientationProperty, System.Windows.Controls.Orientation.Horizontal);

                FrameworkElementFactory countryCodeTextFactory = new FrameworkElementFactory(typeof(TextBlock));
                countryCodeTextFactory.SetValue(WidthProperty, (double)20);
                countryCodeTextFactory.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding());
                stackPanelFactory.AppendChild(countryCodeTextFactory);

                FrameworkElementFactory dashTextFactory = new FrameworkElementFactory(typeof(TextBlock));
                dashTextFactory.SetValue(TextBlock.TextProperty, " - ");
                stackPanelFactory.AppendChild(dashTextFactory);

                FrameworkElementFactory countryNameTextFactory = new FrameworkElementFactory(typeof(TextBlock));
                countryNameTextFactory.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding() { Converter = new CountryCodeToCountryNameConverter() });
                stackPanelFactory.AppendChild(countryNameTextFactory);

                DataTemplate dataTemplate = new DataTemplate();
                dataTemplate.VisualTree = stackPanelFactory;
                comboBox.ItemTemplate = dataTemplate;
            }
        }
    }
}
