/*
 * Handles clipboard, context-menu, navigation and cell-edit work for an editor with two employee
 * grids (leftGrid and rightGrid) and a covered individuals grid. The public Cut, Copy and Paste
 * choose one action in a fixed order: selected employee columns first, then selected covered
 * individual columns, then selected covered individual rows. Column copy writes one line per
 * eligible row, and column paste requires at least that many lines. Row copy writes tab-separated
 * values, and row paste fills one selected row from them. Changed covered individuals go through
 * syncretize handlers and ValidationManager, and then the selected employee is revalidated. The
 * selection handler uses the m_isResetting flags to ignore events raised by its own changes.
 * Cell-edit preparation styles the editor and hooks validation to it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using static AcaPreparer.PreparerWindow.ViewModel;
using AcaSupport;
using AcaSupport.F1095C;
using AcaSupport.F1095C.Y2025;
using AcaPreparer.Y2025;
using Telerik.Windows.Controls;
using EmployeeViewModel = AcaPreparer.PreparerWindow.ViewModel.EmployeeViewModel;

namespace AcaPreparer.F1095C.Y2025
{
    public partial class EmployeeUi : UserControl, IProcessStepUiNew, IEmployeeEditor
    {
        /// <summary>
        /// Fills the selected employee from the first clipboard line, split on tabs. Values go in
        /// order across the leftGrid columns after its first column, then across the rightGrid
        /// columns, and writing stops when the values run out. Example: "a\tb\tc" with a leftGrid
        /// of three columns sets its second and third columns to a and b, and the first rightGrid
        /// column to c.
        /// </summary>
        private void employeeRowPaste()
        {
            EmployeeViewModel selectedEmployeeVm = (EmployeeViewModel)leftGrid.SelectedItem;
            if (selectedEmployeeVm == null)
                return;
            // Deleted employees are left unchanged.
            if (selectedEmployeeVm.Entity.AcdStatus == AcdStatus.Deleted)
                return;
            // Removing \r lets CRLF text split on \n alone. Only the first row is used, and any
            // further rows are ignored.
            List<string> clipboardItems = Clipboard.GetText().Replace("\r", "").Split("\n".ToCharArray())[0].Split("\t".ToCharArray()).ToList();
            if (clipboardItems.Count == 0)
                return;
            int clipboardIdx = 0;
            bool isFirstColumn = false;
            foreach(var column in leftGrid.Columns)
            {
                // The first leftGrid column is skipped and takes no clipboard value.
                if (!isFirstColumn)
                {
                    isFirstColumn = true;
                    continue;
                }
                if (clipboardIdx >= clipboardItems.Count)
                    break;
                string path = RadGridViewUtility.GetColumnPath((Telerik.Windows.Controls.GridViewBoundColumnBase)column);
                EmployeeUiShared.SetEmployeeProperty(selectedEmployeeVm, path, clipboardItems[clipboardIdx]);
                clipboardIdx++;
            }

            // The index carries on from the leftGrid loop and no rightGrid column is skipped, so
            // one clipboard row spans both grids in display order.
            foreach (var column in rightGrid.Columns)
            {
                if (clipboardIdx >= clipboardItems.Count)
                    return;
                string path = RadGridViewUtility.GetColumnPath((Telerik.Windows.Controls.GridViewBoundColumnBase)column);
                EmployeeUiShared.SetEmployeeProperty(selectedEmployeeVm, path, clipboardItems[clipboardIdx]);
                clipboardIdx++;
            }
        }

        /// <summary>
        /// User clicked the delete menu item.  Deletes an item from the employees.
        /// </summary>
        private void EmployeeRowDelete_Click(object sender, RoutedEventArgs e)
        {
            RemoveSelectedEmployee();
        }

        /// <summary>
        /// User clicked the insert menu item.  Adds an item to the employees.
        /// </summary>
        private void EmployeeRowInsert_Click(object sender, RoutedEventArgs e)
        {
            AddEmployee();
        }

        /// <summary>
        /// If neither selector has selected columns and no covered individual rows are selected,
        /// nothing happens. An employee column selection takes precedence over everything else.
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

        /// <summary>
        /// Uses the same precedence as Cut, so a selected employee column wins over any covered
        /// individual selection.
        /// </summary>
        public void Copy()
        {
            if (EmployeeGridColumnManager.Selector.SelectedColumns.Count > 0)
                employeeColumnCopy();
            else if (CoveredIndividualGridColumnManager.Selector.SelectedColumns.Count > 0)
                coveredIndividualColumnCopy();
            else if (coveredIndividualsGrid.SelectedItems.Count > 0)
                coveredIndividualRowCopy();
        }

        /// <summary>
        /// Uses the same precedence as Cut and Copy. Row paste writes only into the grid's single
        /// SelectedItem.
        /// </summary>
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
        /// Acts only when employee columns are selected. A covered individual column selection is
        /// ignored here, as it is in FindAndReplace and Sort.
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

        /// <summary>
        /// Runs whatever the current selection is.
        /// </summary>
        public void ImportCsvFile()
        {
            columnImportCsvFile();
        }

        /// <summary>
        /// Called on right-click of a row.  Makes the new selection before showing the context menu.
        /// </summary>
        private void EmployeeRowContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            // Set the clicked row as the new selection before showing the context window.
            ContextMenu contextMenu = (ContextMenu)sender;
            // The menu's PlacementTarget must be a RowNumberPresenter whose parent is a
            // GridViewCell. The cell's row item gives the employee that was right-clicked.
            object item = ((Telerik.Windows.Controls.GridView.GridViewCell)((RowNumberPresenter)contextMenu.PlacementTarget).Parent).ParentRow.Item;
            setSelectedEmployee((EmployeeViewModel)item);
            // In correction mode, the item whose header starts with "Remove Multiple" is disabled.
            // SingleOrDefault throws if more than one header matches.
            if (WindowVm.IsCorrectionMode)
                contextMenu.Items.OfType<MenuItem>().Where(m => m.Header.ToString().StartsWith("Remove Multiple")).SingleOrDefault().IsEnabled = false;
        }

        /// <summary>
        /// Copies the selected covered individual column to the clipboard.
        /// </summary>
        private void CoveredIndividualColumnCopy_Click(object sender, RoutedEventArgs e)
        {
            coveredIndividualColumnCopy();
        }

        /// <summary>
        /// Copies only the first selected column, even when several are selected. The grid comes
        /// from the column's DataControl, so the copy reads the grid that owns that column.
        /// </summary>
        private void coveredIndividualColumnCopy()
        {
            string path = RadGridViewUtility.GetColumnPath(CoveredIndividualGridColumnManager.Selector.SelectedColumns[0]);
            Telerik.Windows.Controls.RadGridView currentGrid = (Telerik.Windows.Controls.RadGridView)CoveredIndividualGridColumnManager.Selector.SelectedColumns[0].DataControl;
            System.Text.StringBuilder clipboard = new System.Text.StringBuilder();
            foreach (var item in currentGrid.Items)
            {
                // Writes one line per grid item, skipping deleted rows and rows whose field is
                // disabled, as paste does. Convert.ToString turns a null value into an empty line,
                // so the line count always equals the count of rows paste writes.
                if (((CoveredIndividualViewModel)item).Entity.GetIsDisabledField(path) || ((CoveredIndividualViewModel)item).Entity.AcdStatus == AcdStatus.Deleted)
                    continue;
                clipboard.AppendLine(System.Convert.ToString(((CoveredIndividualViewModel)item).Entity.Get(path)));
            }
            // Stores plain text, which GetText reads back in coveredIndividualColumnPaste.
            Clipboard.SetDataObject(clipboard.ToString());
        }

        /// <summary>
        /// Pastes the clipboard data to the selected covered individual column.
        /// </summary>
        private void CoveredIndividualColumnPaste_Click(object sender, RoutedEventArgs e)
        {
            coveredIndividualColumnPaste();
        }

        /// <summary>
        /// Maps clipboard lines in order onto the rows that are neither deleted nor disabled for
        /// this column. Because copy ends every line with a newline, the split adds a trailing
        /// empty item. Example: three eligible rows and the text "A\nB\nC\n" give ["A","B","C",""].
        /// Four items is at least three, so the rows get A, B and C and the extra item is ignored.
        /// The text "A\nB" gives two items and is refused.
        /// </summary>
        private void coveredIndividualColumnPaste()
        {
            string path = RadGridViewUtility.GetColumnPath(CoveredIndividualGridColumnManager.Selector.SelectedColumns[0]);
            Telerik.Windows.Controls.RadGridView currentGrid = (Telerik.Windows.Controls.RadGridView)CoveredIndividualGridColumnManager.Selector.SelectedColumns[0].DataControl;
            List<string> clipboardItems = Clipboard.GetText().Replace("\r", "").Split("\n".ToCharArray()).ToList();
            if (clipboardItems.Count == 0)
                return;
            // A clipboard with more lines than eligible rows is accepted, and the extra lines are
            // dropped.
            if (clipboardItems.Count < currentGrid.Items.OfType<CoveredIndividualViewModel>().Where(ci => !ci.Entity.GetIsDisabledField(path) && ci.Entity.AcdStatus != AcdStatus.Deleted).Count())
            {
                MessageBox.Show("The clipboard contains fewer items than the grid.  Unable to paste.", "Paste Clipboard", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            int clipboardIdx = 0;
            foreach (var item in currentGrid.Items)
            {
                CoveredIndividualViewModel currentVm = (CoveredIndividualViewModel)item;
                // Deleted rows are skipped and are not part of the count checked above.
                if (!currentVm.Entity.GetIsDisabledField(path) && currentVm.Entity.AcdStatus != AcdStatus.Deleted)
                {
                    // The index advances only for rows that are written, so skipped rows do not
                    // use up clipboard lines.
                    currentVm.Entity.Set(path, clipboardItems[clipboardIdx]);
                    clipboardIdx++;
                    // Syncretize handlers run before validation, so the validation sees any values
                    // the handlers derive from the pasted field.
                    EntityDefManager.Instance.RunSyncretizeHandlers(currentVm.CoveredIndividual);
                    ValidationManager.Instance.ValidateCoveredIndividualData(WindowVm.CompanyVm.Company, WindowVm.SelectedEmployee.Employee, currentVm.CoveredIndividual);
                }
            }
            // Revalidate the current employee to update the error rows.
            ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);
            // Runs after the employee revalidation. Column cut ends with the same two calls.
            EmployeeUiShared.ResetSelectedEmployeeHasCoveredIndividualErrors();
        }


        /// <summary>
        /// User clicked the cut menu item.  Cuts the selected covered individuals to the clipboard.
        /// </summary>
        private void CoveredIndividualRowCut_Click(object sender, RoutedEventArgs e)
        {
            coveredIndividualRowCut();
        }

        /// <summary>
        /// Copies the selected rows, then blanks every enabled field after the first column in each
        /// selected row that is not deleted. Unlike column cut, no validation is run here. The row
        /// context menu disables Cut for the employee's own row.
        /// </summary>
        private void coveredIndividualRowCut()
        {
            if (coveredIndividualsGrid.SelectedItems.Count == 0)
                return;
            // The copy must come before the clearing, or the clipboard would receive the blanked
            // values.
            coveredIndividualRowCopy();
            foreach (var item in coveredIndividualsGrid.SelectedItems)
            {
                CoveredIndividualViewModel selectedCovCoveredIndividualVm = (CoveredIndividualViewModel)item;
                if (selectedCovCoveredIndividualVm.Entity.AcdStatus == AcdStatus.Deleted)
                    continue;
                bool isFirstColumn = false;
                // The column walk matches coveredIndividualRowCopy, so a cut can be pasted back
                // column for column.
                foreach (var column in coveredIndividualsGrid.Columns)
                {
                    if (!isFirstColumn)
                    {
                        isFirstColumn = true;
                        continue;
                    }
                    string path = RadGridViewUtility.GetColumnPath((Telerik.Windows.Controls.GridViewBoundColumnBase)column);
                    if (!selectedCovCoveredIndividualVm.Entity.GetIsDisabledField(path))
                        selectedCovCoveredIndividualVm.Entity.Set(path, "");
                }
            }
        }

        private void CoveredIndividualRowCopy_Click(object sender, RoutedEventArgs e)
        {
            coveredIndividualRowCopy();
        }

        /// <summary>
        /// Walks grid.Items rather than SelectedItems, so rows are written in grid order whatever
        /// order they were selected in. Each selected row becomes one line: every column after the
        /// first, each value followed by a tab, then "\n". Example: values "Ann" and null give
        /// "Ann\t\t\n".
        /// </summary>
        private void coveredIndividualRowCopy()
        {
            System.Text.StringBuilder clipboard = new System.Text.StringBuilder();
            foreach (var item in coveredIndividualsGrid.Items)
            {
                CoveredIndividualViewModel currentCoveredIndividualVm = (CoveredIndividualViewModel)item;
                if (coveredIndividualsGrid.SelectedItems.Contains(currentCoveredIndividualVm)) {
                    bool isFirstColumn = false;
                    foreach (var column in coveredIndividualsGrid.Columns)
                    {
                        if (!isFirstColumn)
                        {
                            isFirstColumn = true;
                            continue;
                        }
                        string path = RadGridViewUtility.GetColumnPath((Telerik.Windows.Controls.GridViewBoundColumnBase)column);
                        object obj = currentCoveredIndividualVm.Entity.Get(path);
                        // A null value is written as an empty field, so the fields stay aligned
                        // with the columns.
                        if (obj == null)
                            obj = "";
                        clipboard.Append(obj);
                        clipboard.Append("\t");
                    }
                    // Lines end with \n only. Both paste methods strip \r, so text from other
                    // sources with CRLF endings splits the same way.
                    clipboard.Append("\n");
                }
            }
            Clipboard.SetDataObject(clipboard.ToString());
        }

        private void CoveredIndividualRowPaste_Click(object sender, RoutedEventArgs e)
        {
            coveredIndividualRowPaste();
        }

        /// <summary>
        /// Writes the first clipboard line into the grid's SelectedItem only, even when several
        /// rows are selected. A line from row copy has one field per column after the first plus a
        /// trailing empty field from the final tab. That last field is never reached, because the
        /// loop runs out of columns first.
        /// </summary>
        private void coveredIndividualRowPaste()
        {
            List<string> clipboardRows = Clipboard.GetText().Replace("\r", "").Split("\n".ToCharArray()).ToList();
            if (clipboardRows.Count == 0)
                return;
            string firstClipboardRow = clipboardRows[0];
            // A blank or whitespace-only first line changes nothing.
            if (firstClipboardRow.Trim() == "")
                return;
            CoveredIndividualViewModel selectedCoveredIndividualVm = (CoveredIndividualViewModel)coveredIndividualsGrid.SelectedItem;
            if (selectedCoveredIndividualVm.Entity.AcdStatus == AcdStatus.Deleted)
                return;
            List<string> clipboardColumns = firstClipboardRow.Split("\t".ToCharArray()).ToList();
            if (clipboardColumns.Count == 0)
                return;
            int clipboardIdx = 0;
            bool isFirstColumn = false;
            foreach (var column in coveredIndividualsGrid.Columns)
            {
                if (!isFirstColumn)
                {
                    isFirstColumn = true;
                    continue;
                }
                // When there are fewer values than columns, the remaining columns keep their
                // values.
                if (clipboardIdx >= clipboardColumns.Count)
                    return;
                string path = RadGridViewUtility.GetColumnPath((Telerik.Windows.Controls.GridViewBoundColumnBase)column);
                // Disabled fields consume their clipboard value without being set, so each value
                // stays with its own column, as coveredIndividualRowCopy writes them.
                if (!selectedCoveredIndividualVm.Entity.GetIsDisabledField(path))
                {
                    selectedCoveredIndividualVm.Entity.Set(path, clipboardColumns[clipboardIdx]);
                }
                clipboardIdx++;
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
        /// A right-click on a row outside the current selection makes that row the only selection.
        /// A right-click inside the selection keeps a multi-row selection intact for cut and copy.
        /// </summary>
        private void CoveredIndividualRowContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            // Set the clicked row as the new selection before showing the context window.
            ContextMenu contextMenu = (ContextMenu)sender;
            object item = ((Telerik.Windows.Controls.GridView.GridViewCell)((RowNumberPresenter)contextMenu.PlacementTarget).Parent).ParentRow.Item;
            CoveredIndividualViewModel selectedVm = (CoveredIndividualViewModel)item;
            if (!coveredIndividualsGrid.SelectedItems.Contains(selectedVm))
                coveredIndividualsGrid.SelectedItem = selectedVm;
            // The cast to the Y2025 CoveredIndividual exposes IsEmployee. Cut, Copy and Paste are
            // disabled on the row for which it is true.
            AcaSupport.F1095C.Y2025.CoveredIndividual selectedCoveredIndividual = (AcaSupport.F1095C.Y2025.CoveredIndividual)selectedVm.CoveredIndividual;
            var coveredIndividualCutMenuItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(contextMenu, "coveredIndividualCutMenuItem");
            coveredIndividualCutMenuItem.IsEnabled = !selectedCoveredIndividual.IsEmployee;
            var coveredIndividualCopyMenuItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(contextMenu, "coveredIndividualCopyMenuItem");
            coveredIndividualCopyMenuItem.IsEnabled = !selectedCoveredIndividual.IsEmployee;
            var coveredIndividualPasteMenuItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(contextMenu, "coveredIndividualPasteMenuItem");
            coveredIndividualPasteMenuItem.IsEnabled = !selectedCoveredIndividual.IsEmployee;
        }

        private void CoveredIndividualColumnCut_Click(object sender, RoutedEventArgs e)
        {
            coveredIndividualColumnCut();
        }

        /// <summary>
        /// Copies the column first, then blanks it in every row that is neither deleted nor flagged
        /// IsEmployee, validating each changed row. The copy includes IsEmployee rows, but the cut
        /// leaves their value in place. Disabled fields are not checked here, unlike in copy and
        /// paste.
        /// </summary>
        private void coveredIndividualColumnCut()
        {
            coveredIndividualColumnCopy();
            string path = RadGridViewUtility.GetColumnPath(CoveredIndividualGridColumnManager.Selector.SelectedColumns[0]);
            Telerik.Windows.Controls.RadGridView currentGrid = (Telerik.Windows.Controls.RadGridView)CoveredIndividualGridColumnManager.Selector.SelectedColumns[0].DataControl;
            foreach (var item in currentGrid.Items)
            {
                var currentVm = (CoveredIndividualViewModel)item;
                var currentCoveredIndividual = (AcaSupport.F1095C.Y2025.CoveredIndividual)currentVm.Entity;
                if (!currentCoveredIndividual.IsEmployee && currentVm.Entity.AcdStatus != AcdStatus.Deleted)
                {
                    currentVm.Entity.Set(path, "");
                    ValidationManager.Instance.ValidateCoveredIndividualData(WindowVm.CompanyVm.Company, WindowVm.SelectedEmployee.Employee, currentVm.CoveredIndividual);
                }
            }
            // Revalidate the current employee to update the error rows.
            ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);
            EmployeeUiShared.ResetSelectedEmployeeHasCoveredIndividualErrors();
        }

        /// <summary>
        /// The label must be the direct logical child of the header cell, because the cast of its
        /// Parent passes that cell to the column manager.
        /// </summary>
        private void CoveredIndividualHeader_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            CoveredIndividualGridColumnManager.OnColumnHeaderClick((Telerik.Windows.Controls.GridView.GridViewHeaderCell)((Label)sender).Parent);
        }

        /// <summary>
        /// The 'covered' individuals grid SelectedCellsChanged event handler.
        /// </summary>
        private void CoveredIndividualsGrid_SelectedCellsChanged(object sender, Telerik.Windows.Controls.GridView.GridViewSelectedCellsChangedEventArgs e)
        {
            // These three guards ignore events raised during a column selection, or by this
            // handler's own SelectionUnit and SelectedCoveredIndividual changes, which would
            // otherwise re-enter it.
            if (CoveredIndividualGridColumnManager.Selector.IsSelectingColumn)
                return;
            if (m_isResettingSelectionUnit)
                return;
            if (m_isResettingSelectedCoveredIndividual)
                return;
            // Handle the case where the user selects some colums, then chooses a cell.
            CoveredIndividualGridColumnManager.Selector.SelectedColumns.Clear();
            CoveredIndividualViewModel newSelection = null;
            CoveredIndividualViewModel oldSelection = null;
            if (e.RemovedCells.Count > 0 && e.RemovedCells[0] != null)
                oldSelection = (CoveredIndividualViewModel)e.RemovedCells[0].Item;
            if (e.AddedCells.Count > 0)
                newSelection = (CoveredIndividualViewModel)e.AddedCells[0].Item;

            /// Only revalidate the employee if leaving them, and then only if a value has changed.
            if (oldSelection != null && WindowVm.CoveredIndividuals.Contains(oldSelection) && newSelection != oldSelection && oldSelection != m_previouslySelectedCoveredIndividual)
            {
                // Syncretize handlers run before the row's validation, and the employee is
                // revalidated afterwards so that error rows follow the row's new state. The row
                // must still be in WindowVm.CoveredIndividuals, so a removed row is not validated.
                EntityDefManager.Instance.RunSyncretizeHandlers(oldSelection.CoveredIndividual);
                ValidationManager.Instance.ValidateCoveredIndividualData(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee, oldSelection.CoveredIndividual);
                ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);
            }
            // Remembers the row just left, so a later event that removes the same row again does
            // not validate it a second time.
            m_previouslySelectedCoveredIndividual = oldSelection;

            // The flag covers both assignments, so selection events they raise are dropped by the
            // third guard at the top.
            m_isResettingSelectedCoveredIndividual = true;
            bool stayOnValue = setToRowSelectionMode2();
            // When the selection mode was switched, the value is set to null first. Listeners then
            // see a change even if newSelection equals the previous value.
            if (!stayOnValue)
                WindowVm.SelectedCoveredIndividual = null;
            WindowVm.SelectedCoveredIndividual = newSelection;
            m_isResettingSelectedCoveredIndividual = false;
        }

        /// <summary>
        /// Return: True if not changing selection mode.False if it is and setting the main SelectedValue must be nullified.
        /// </summary>
        private bool setToRowSelectionMode2()
        {
            // Return false if we are switching selection modes.
            bool stayOnValue = true;
            // m_isResettingSelectionUnit covers the two property changes, so SelectedCellsChanged
            // events that they fire are ignored. A false return means the mode was switched.
            if (coveredIndividualsGrid.SelectionUnit != Telerik.Windows.Controls.GridView.GridViewSelectionUnit.Mixed || coveredIndividualsGrid.SelectionMode != System.Windows.Controls.SelectionMode.Single)
            {
                m_isResettingSelectionUnit = true;
                coveredIndividualsGrid.SelectionUnit = Telerik.Windows.Controls.GridView.GridViewSelectionUnit.Mixed;
                coveredIndividualsGrid.SelectionMode = SelectionMode.Extended;
                m_isResettingSelectionUnit = false;
                stayOnValue = false;
            }
            return stayOnValue;
        }

        /// <summary>
        /// A right-click on a header that is not selected selects that column first, so the menu
        /// acts on the clicked column. The select/deselect item is shown only when the first
        /// covered individual's value for the column is a bool. That first row decides for the
        /// whole column, and a null value or an empty list hides the item.
        /// </summary>
        private void CoveredIndividualColumnContextMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            var label = (Label)sender;
            var header = (Telerik.Windows.Controls.GridView.GridViewHeaderCell)label.Parent;
            var gridColumn = header.DataColumn;
            if (!CoveredIndividualGridColumnManager.Selector.SelectedColumns.Contains(gridColumn))
                CoveredIndividualGridColumnManager.OnColumnHeaderClick(label.Parent as Telerik.Windows.Controls.GridView.GridViewHeaderCell);
            var coveredIndividualSelectDeselectMenuItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(label.ContextMenu, "coveredIndividualSelectDeselectMenuItem");
            if (WindowVm.CoveredIndividuals.Count == 0)
            {
                coveredIndividualSelectDeselectMenuItem.Visibility = Visibility.Collapsed;
                return;
            }
            string path = RadGridViewUtility.GetColumnPath(gridColumn);
            var val = WindowVm.CoveredIndividuals[0].Entity.Get(path);
            if (val == null || val.GetType() != typeof(bool))
                coveredIndividualSelectDeselectMenuItem.Visibility = Visibility.Collapsed;
            else
                coveredIndividualSelectDeselectMenuItem.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Click event handler for the first employee(roll) button.
        /// </summary>
        private void FirstEmployeeButton_Click(object sender, RoutedEventArgs e)
        {
            // Every navigation button does nothing when no employee is selected or the list is
            // empty.
            if (WindowVm.SelectedEmployee == null || WindowVm.Employees.Count == 0)
                return;
            // ScrollIntoView keeps the new selection visible in leftGrid.
            WindowVm.SelectedEmployee = WindowVm.Employees[0] as EmployeeViewModel;
            leftGrid.ScrollIntoView(WindowVm.SelectedEmployee);
        }

        /// <summary>
        /// Click event handler for the previous employee(roll) button.
        /// </summary>
        private void PrevEmployeeButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (WindowVm.SelectedEmployee == null || WindowVm.Employees.Count == 0)
                return;
            int idx = WindowVm.Employees.IndexOf(WindowVm.SelectedEmployee);
            // At the first employee (index 0) the button does nothing. Otherwise it selects the
            // entry one place earlier.
            if (idx == 0)
                return;
            WindowVm.SelectedEmployee = WindowVm.Employees[idx - 1] as EmployeeViewModel;
            leftGrid.ScrollIntoView(WindowVm.SelectedEmployee);
        }

        /// <summary>
        /// Click event handler for the next employee(roll) button.
        /// </summary>
        private void NextEmployeeButton_Click(object sender, RoutedEventArgs e)
        {
            if (WindowVm.SelectedEmployee == null || WindowVm.Employees.Count == 0)
                return;
            int idx = WindowVm.Employees.IndexOf(WindowVm.SelectedEmployee);
            // At the last index (Count - 1) the button does nothing. Example: with five employees
            // and index 4 selected, the selection stays put.
            if (idx == WindowVm.Employees.Count - 1)
                return;
            WindowVm.SelectedEmployee = WindowVm.Employees[idx + 1] as EmployeeViewModel;
            leftGrid.ScrollIntoView(WindowVm.SelectedEmployee);
        }

        /// <summary>
        /// Click event handler for the last employee(roll) button.
        /// </summary>
        private void LastEmployeeButton_Click(object sender, RoutedEventArgs e)
        {
            if (WindowVm.SelectedEmployee == null || WindowVm.Employees.Count == 0)
                return;
            WindowVm.SelectedEmployee = WindowVm.Employees[WindowVm.Employees.Count - 1] as EmployeeViewModel;
            leftGrid.ScrollIntoView(WindowVm.SelectedEmployee);
        }

        private void grid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Keys pressed without Ctrl pass through untouched.
            if ((Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.Control)
                return;
            // With Ctrl held, only A, C, V, X and Z reach the grid. Every other Ctrl combination,
            // such as Ctrl+F, is marked handled, so the grid's own handling of it does not run.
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
        /// Cancels editing on deleted rows and marks the cell as an error cell when its background
        /// is one of the two error brushes. It then hands the editor to three preparers. Each
        /// returns at once unless the editor is its type, so at most one of them acts.
        /// </summary>
        private void grid_PreparingCellForEdit(object sender, Telerik.Windows.Controls.GridViewPreparingCellForEditEventArgs e)
        {
            bool isErrCell = false;
            var cell = e.EditingElement.ParentOfType<Telerik.Windows.Controls.GridView.GridViewCell>();
            System.Windows.Media.Brush backColor = null;
            if (cell != null)
            {
                EntityViewModel vm = (EntityViewModel)((FrameworkElement)cell).DataContext;
                var coveredIndividual = vm.Entity;
                var didi = coveredIndividual.AcdStatus;
                if (didi == AcdStatus.Deleted)
                {
                    e.Cancel = true;
                    cell.IsInEditMode = false;
                    return;
                }
                backColor = ((Control)cell).Background as System.Windows.Media.Brush;
            }
            // This is a reference comparison, so it only matches when the background is the same
            // brush instance that TryFindResource returns.
            isErrCell = backColor != null && (backColor == this.TryFindResource("ErrorBackgroundBrush") || backColor == this.TryFindResource("HighlightedErrorBackgroundBrush"));
            e.EditingElement.SnapsToDevicePixels = true;
            _prepareCheckBoxCell(e, e.EditingElement as CheckBox, cell, isErrCell);
            _prepareTextBoxCell(e, e.EditingElement as TextBox, cell, isErrCell);
            _prepareComboBoxCell(e, e.EditingElement as ComboBox, cell, isErrCell);
        }

        private void _prepareCheckBoxCell(Telerik.Windows.Controls.GridViewPreparingCellForEditEventArgs e, CheckBox checkBox, Telerik.Windows.Controls.GridView.GridViewCell parent, bool isErrCell)
        {
            if (checkBox == null)
                return;

            // The editor takes the row's view model as its DataContext, so the binding path set
            // below resolves against that row's data.
            checkBox.DataContext = parent.DataContext;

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
                // The old value is captured now, and the deferred toggle runs only if the box
                // still holds it. A toggle already applied by the click itself is therefore not
                // reversed.
                bool oldValue = checkBox.IsChecked.Value;
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new System.Action(() =>
                {
                    if (isMouseOver && checkBox.IsChecked == oldValue)
                    {
                        checkBox.IsChecked = !checkBox.IsChecked.Value;
                        checkBox.GetBindingExpression(CheckBox.IsCheckedProperty)?.UpdateSource();
                    }

                    ((EntityViewModel)e.Row.DataContext).Entity.FireForcePropertyChanged(RadGridViewUtility.GetColumnPath(parent.DataColumn), checkBox.IsChecked);
                }));
            }

            // Cancelling when the click missed the box leaves the value unchanged.
            if (!isMouseOver)
                e.Cancel = true;

            // The 1 and X keys toggle the box from the keyboard.
            checkBox.KeyUp += (s2, e2) =>
            {
                if (e2.Key == Key.D1 || e2.Key == Key.X)
                    checkBox.IsChecked = !checkBox.IsChecked.Value;
            };

            // Each toggle is written to the entity at once instead of when the edit ends.
            checkBox.SetBinding(CheckBox.IsCheckedProperty, new Binding(((Telerik.Windows.Controls.GridViewBoundColumnBase)e.Column).DataMemberBinding.Path.Path) { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            // Validation runs when the box becomes checked. For leftGrid or rightGrid the selected
            // employee is validated, otherwise the selected covered individual.
            checkBox.Checked += (s2, e2) =>
            {
                var grid = (RadGridView)e.Column.DataControl;
                if (grid == leftGrid || grid == rightGrid)
                    validateSelectedEmployee();
                else
                    validateSelectedCoveredIndividual();
            };
        }

        /// <summary>
        /// In an error cell, a forced property change with the current text is fired so the error
        /// state refreshes. Text is right-aligned only for columns whose DataFormatString is
        /// exactly "0.00". When the editor loses focus, the owning entity is validated: the
        /// selected employee for leftGrid or rightGrid, otherwise the selected covered individual.
        /// </summary>
        private void _prepareTextBoxCell(Telerik.Windows.Controls.GridViewPreparingCellForEditEventArgs e, TextBox textBox, Telerik.Windows.Controls.GridView.GridViewCell parent, bool isErrCell)
        {
            if (textBox == null)
                return;
            textBox.DataContext = ((FrameworkElement)parent).DataContext;
            if (isErrCell)
                ((EntityViewModel)((FrameworkElement)e.Row).DataContext).Entity.FireForcePropertyChanged(RadGridViewUtility.GetColumnPath((Telerik.Windows.Controls.GridViewBoundColumnBase)((Telerik.Windows.Controls.GridView.GridViewCellBase)parent).Column), textBox.Text);
            textBox.Padding = new Thickness(1, 4, 0, 0);
            textBox.TextAlignment = ((Telerik.Windows.Controls.GridViewBoundColumnBase)e.Column).DataFormatString == "0.00" ? TextAlignment.Right : TextAlignment.Left;
            textBox.FontWeight = FontWeights.Normal;
            textBox.LostFocus += (s2, e2) =>
            {
                Telerik.Windows.Controls.RadGridView grid = (Telerik.Windows.Controls.RadGridView)e.Column.DataControl;
                if (grid == leftGrid || grid == rightGrid)
                    validateSelectedEmployee();
                else
                    validateSelectedCoveredIndividual();
            };
        }

        /// <summary>
        /// Like the text box preparer, it fires a forced property change in error cells and
        /// validates the owning entity, here on every selection change.
        /// </summary>
        private void _prepareComboBoxCell(Telerik.Windows.Controls.GridViewPreparingCellForEditEventArgs e, ComboBox comboBox, Telerik.Windows.Controls.GridView.GridViewCell parent, bool isErrCell)
        {
            if (comboBox == null)
                return;
            comboBox.DataContext = ((FrameworkElement)parent).DataContext;
            if (isErrCell)
                ((EntityViewModel)((FrameworkElement)e.Row).DataContext).Entity.FireForcePropertyChanged(RadGridViewUtility.GetColumnPath((Telerik.Windows.Controls.GridViewBoundColumnBase)((Telerik.Windows.Controls.GridView.GridViewCellBase)parent).Column), comboBox.SelectedValue);
            comboBox.Padding = new Thickness(8, 2, 0, 0);
            comboBox.FontWeight = FontWeights.Normal;
            comboBox.SelectionChanged += (s2, e2) =>
            {
                Telerik.Windows.Controls.RadGridView grid = (Telerik.Windows.Controls.RadGridView)e.Column.DataControl;
                if (grid == leftGrid || grid == rightGrid)
                    validateSelectedEmployee();
                else
                    validateSelectedCoveredIndividual();
            };
            // For the CountryCode column, each item shows its code in a 20-unit-wide block, then "
            // - ", then the text that CountryCodeToCountryNameConverter returns for that code.
            if (RadGridViewUtility.GetColumnPath(((Telerik.Windows.Controls.GridView.GridViewCellBase)parent).DataColumn) == "CountryCode")
            {
                FrameworkElementFactory stackPanel = new FrameworkElementFactory(typeof(StackPanel));
                stackPanel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
                FrameworkElementFactory textBlockL = new FrameworkElementFactory(typeof(TextBlock));
                textBlockL.SetValue(TextBlock.WidthProperty, 20d);
                // A Binding with no path binds to the list item itself, here the code value.
                textBlockL.SetBinding(TextBlock.TextProperty, new Binding());
                stackPanel.AppendChild(textBlockL);
                FrameworkElementFactory textBlockM = new FrameworkElementFactory(typeof(TextBlock));
                textBlockM.SetValue(TextBlock.TextProperty, " - ");
                stackPanel.AppendChild(textBlockM);
                FrameworkElementFactory textBlockR = new FrameworkElementFactory(typeof(TextBlock));
                textBlockR.SetBinding(TextBlock.TextProperty, new Binding() { Converter = new CountryCodeToCountryNameConverter() });
                stackPanel.AppendChild(textBlockR);
                DataTemplate template = new DataTemplate();
                template.VisualTree = stackPanel;
                comboBox.ItemTemplate = template;
            }
        }
    }
}
