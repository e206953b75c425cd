/*
 * Handles clipboard, row and column commands, context menus, navigation and cell editing for the
 * two employee grids (leftGrid and rightGrid) and the covered-individuals grid of an employee
 * editor. Public Cut, Copy and Paste choose an action from what is selected. Clipboard text is
 * tab-separated within a row and newline-separated across rows, with carriage returns stripped,
 * and row operations skip the first column of leftGrid and of the covered-individuals grid.
 * Deleted entities are never written by the paste and cut paths here, and edits on covered
 * individuals are followed by validation of the individual and then of the selected employee.
 * Several m_ flags keep the selection handler from acting on events raised while those flags are
 * set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using AcaPreparer.Y2022;
using AcaSupport;
using AcaSupport.F1095C.Y2022;
using static AcaPreparer.PreparerWindow.ViewModel;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using GridViewColumn = Telerik.Windows.Controls.GridViewColumn;

namespace AcaPreparer.F1095C.Y2022
{
    public partial class EmployeeUi : UserControl, IProcessStepUiNew, IEmployeeEditor
    {
        /// <summary>
        /// Pastes the first clipboard line into the selected employee as one row. Values fill
        /// leftGrid's columns after its first, then continue into rightGrid from its first column;
        /// the paste stops when values run out, and extra values are ignored. Example: "a\tb\tc"
        /// with leftGrid columns [C0, X, Y] sets X=a, Y=b, and the first rightGrid column to c.
        /// </summary>
        void employeeRowPaste()
        {
            EmployeeViewModel emp = (EmployeeViewModel)leftGrid.SelectedItem;
            if (emp == null)
                return;
            // Deleted employees are not edited, so nothing is pasted into them.
            if (emp.Entity.AcdStatus == AcdStatus.Deleted)
                return;
            // Only the first line is used as a row, split on tabs. Line endings and later rows
            // are dropped before splitting.
            List<string> values = Clipboard.GetText().Replace("\r", "").Split("\n".ToCharArray())[0].Split("\t".ToCharArray()).ToList();

            if (values.Count == 0)
                return;

            int nValuesUsed = 0;
            // The flag becomes true once the first column has been passed over, so only that one
            // column is skipped.
            bool isFirstColumn = false;

            foreach (GridViewColumn oCol in leftGrid.Columns)
            {
                if (!isFirstColumn)
                {
                    isFirstColumn = true;
                    continue;
                }
                if (nValuesUsed >= values.Count)
                    break;

                string columnPath = RadGridViewUtility.GetColumnPath(oCol as GridViewBoundColumnBase);
        
                EmployeeUiShared.SetEmployeeProperty(emp, columnPath, values[nValuesUsed++]);
            }
            // nValuesUsed carries over from leftGrid, so rightGrid receives whatever values
            // leftGrid's columns did not take; no rightGrid column is skipped.
            foreach (GridViewColumn oCol in rightGrid.Columns)
            {
                if (nValuesUsed >= values.Count)
                    return;

                string columnPath = RadGridViewUtility.GetColumnPath(oCol as GridViewBoundColumnBase);
   
                EmployeeUiShared.SetEmployeeProperty(emp, columnPath, values[nValuesUsed++]);
            }
        }



        void EmployeeRowDelete_Click(object sender, RoutedEventArgs e)
        {
            RemoveSelectedEmployee();
        }

        void EmployeeRowInsert_Click(object sender, RoutedEventArgs e)
        {
            AddEmployee();
        }


        /// <summary>
        /// A selected employee column wins over a selected covered-individual column, which wins
        /// over selected covered-individual rows; with none of these, nothing happens. Copy and
        /// Paste use the same order.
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
        /// Find, find-and-replace and sort act only when an employee column is selected.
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
        /// Runs the CSV import with no selection check.
        /// </summary>
        public void ImportCsvFile()
        {
            columnImportCsvFile();
        }

        /// <summary>
        /// Finds the row whose row-number cell was right-clicked by walking from the menu's
        /// placement target up to its row, and makes that employee the selected one before the menu
        /// shows.
        /// </summary>
        void EmployeeRowContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            ContextMenu cm = (ContextMenu)sender;

            RowNumberPresenter presenter = (RowNumberPresenter)cm.PlacementTarget;
            GridViewCell cell = (GridViewCell)presenter.Parent;
            RadRowItem row = cell.ParentRow;
            object selectedEmployee = row.Item;

            setSelectedEmployee((EmployeeViewModel)selectedEmployee);

            // In correction mode the Remove Multiple item is disabled; the lookup expects exactly
            // one item whose header starts with that text.
            if (WindowVm.IsCorrectionMode)
                cm.Items.OfType<MenuItem>().Where(m => m.Header.ToString().StartsWith("Remove Multiple")).SingleOrDefault().IsEnabled = false;
        }

        void CoveredIndividualColumnCopy_Click(object sender, RoutedEventArgs e)
        {
            coveredIndividualColumnCopy();
        }
        /// <summary>
        /// Copies the first selected covered-individual column, one line per row in grid order,
        /// skipping rows whose field is disabled and deleted rows. It expects at least one selected
        /// column. AppendLine ends every line with a newline, including the last.
        /// </summary>
        void coveredIndividualColumnCopy()
        {
            string columnPath = RadGridViewUtility.GetColumnPath(CoveredIndividualGridColumnManager.Selector.SelectedColumns[0]);

            // The grid is read from the selected column, so the rows walked are those of the grid
            // that owns it.
            RadGridView grid = (RadGridView)CoveredIndividualGridColumnManager.Selector.SelectedColumns[0].DataControl;

            StringBuilder sb = new StringBuilder();

            foreach (CoveredIndividualViewModel vm in grid.Items)
            {
                if (vm.Entity.GetIsDisabledField(columnPath) || vm.Entity.AcdStatus == AcdStatus.Deleted)
                    continue;
                sb.AppendLine(Convert.ToString(vm.Entity.Get(columnPath)));
            }

            Clipboard.SetDataObject(sb.ToString());
        }

        void CoveredIndividualColumnPaste_Click(object sender, RoutedEventArgs e)
        {
            coveredIndividualColumnPaste();
        }
        /// <summary>
        /// Pastes clipboard lines down the selected covered-individual column, one line per
        /// enabled, non-deleted row in grid order. A copied column ends with a newline, so
        /// splitting gives an extra empty last value: three rows copied as "a\nb\nc\n" split into
        /// four values, which passes the count check and leaves the fourth unused.
        /// </summary>
        void coveredIndividualColumnPaste()
        {
            string columnPath = RadGridViewUtility.GetColumnPath(CoveredIndividualGridColumnManager.Selector.SelectedColumns[0]);


            RadGridView grid = (RadGridView)CoveredIndividualGridColumnManager.Selector.SelectedColumns[0].DataControl;

            List<string> values = Clipboard.GetText().Replace("\r", "").Split("\n".ToCharArray()).ToList();

            if (values.Count == 0)
                return;

            // Rows with a disabled field are not counted, since the paste skips them. Deleted rows
            // are not counted either, as they are skipped too, so the clipboard must hold at least
            // one line per enabled, non-deleted row. Extra lines are ignored.
            if (values.Count < grid.Items.OfType<CoveredIndividualViewModel>().Where(ci => !ci.Entity.GetIsDisabledField(columnPath) && ci.Entity.AcdStatus != AcdStatus.Deleted).Count())
            {
                MessageBox.Show("The clipboard contains fewer items than the grid.  Unable to paste.", "Paste Clipboard", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            // n advances only for rows that receive a value, so skipped rows do not use up
            // clipboard lines.
            int n = 0;
            foreach (CoveredIndividualViewModel ci in grid.Items)
            {
                if (ci.Entity.GetIsDisabledField(columnPath))
                    continue;
                else if (ci.Entity.AcdStatus == AcdStatus.Deleted)
                    continue;

                ci.Entity.Set(columnPath, values[n++]);

                // Syncretize handlers run on each individual after its value is set and before it
                // is validated.
                EntityDefManager.Instance.RunSyncretizeHandlers(ci.CoveredIndividual);
                ValidationManager.Instance.ValidateCoveredIndividualData(WindowVm.CompanyVm.Company, WindowVm.SelectedEmployee.Employee, ci.CoveredIndividual);
            }


            // After all rows, the employee is validated once and the covered-individual error flag
            // is recomputed.
            ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);
            EmployeeUiShared.ResetSelectedEmployeeHasCoveredIndividualErrors();
        }

        void CoveredIndividualRowCut_Click(object sender, RoutedEventArgs e)
        {
            coveredIndividualRowCut();
        }
        /// <summary>
        /// Copies the selected rows to the clipboard, then blanks each enabled field after the
        /// first column in every selected, non-deleted row. No syncretize handlers or validation
        /// run here.
        /// </summary>
        void coveredIndividualRowCut()
        {
            if (coveredIndividualsGrid.SelectedItems.Count == 0)
                return;

            // Copying comes first, so the clipboard holds the values from before they are cleared;
            // deleted rows are copied but not cleared.
            coveredIndividualRowCopy();

            foreach (CoveredIndividualViewModel vm in coveredIndividualsGrid.SelectedItems)
            {
                if (vm.Entity.AcdStatus == AcdStatus.Deleted)
                    continue;

                bool isFirstColumn = false;
                foreach (GridViewColumn oCol in coveredIndividualsGrid.Columns)
                {
                    if (!isFirstColumn)
                    {
                        isFirstColumn = true;
                        continue;
                    }
                    string columnPath = RadGridViewUtility.GetColumnPath(oCol as GridViewBoundColumnBase);

                    if (vm.Entity.GetIsDisabledField(columnPath))
                        continue;

                    vm.Entity.Set(columnPath, "");
                }
            }
        }

        void CoveredIndividualRowCopy_Click(object sender, RoutedEventArgs e)
        {
            coveredIndividualRowCopy();
        }
        /// <summary>
        /// Writes each selected row as the values of every column after the first, each followed by
        /// a tab, with a newline ending the row. Rows follow grid order, not selection order, and
        /// null values are written as empty text. Example: columns [C0, Name, Ssn] holding "Ann"
        /// and null give "Ann\t\t\n".
        /// </summary>
        void coveredIndividualRowCopy()
        {
            StringBuilder sb = new StringBuilder();

            foreach (CoveredIndividualViewModel vm in coveredIndividualsGrid.Items)
            {
                if (!coveredIndividualsGrid.SelectedItems.Contains(vm)) continue;

                bool isFirstColumn = false;
                foreach (GridViewColumn oCol in coveredIndividualsGrid.Columns)
                {
                    if (!isFirstColumn)
                    {
                        isFirstColumn = true;
                        continue;
                    }

                    string columnPath = RadGridViewUtility.GetColumnPath(oCol as GridViewBoundColumnBase);
                    object value = vm.Entity.Get(columnPath);
                    if (value == null)
                        value = "";

                    sb.Append(value);
                    sb.Append("\t");
                }
                sb.Append("\n");
            }

            Clipboard.SetDataObject(sb.ToString());
        }

        void CoveredIndividualRowPaste_Click(object sender, RoutedEventArgs e)
        {
            coveredIndividualRowPaste();
        }
        /// <summary>
        /// Pastes the first clipboard line into the selected covered individual, matching values in
        /// order to the columns after the first. TrimEnd drops the trailing tab that row copy
        /// writes, and any trailing empty values with it; columns past the last remaining value
        /// keep their contents.
        /// </summary>
        void coveredIndividualRowPaste()
        {
            List<string> lines = Clipboard.GetText().Replace("\r", "").Split("\n".ToCharArray()).ToList();
            if (lines.Count == 0)
                return;

            string clipboardText = lines[0].TrimEnd();
            // An empty or whitespace-only first line leaves the row unchanged.
            if (clipboardText == "")
                return;

            // Only SelectedItem receives the paste, even when several rows are selected.
            CoveredIndividualViewModel vm = (CoveredIndividualViewModel)coveredIndividualsGrid.SelectedItem;
            if (vm.Entity.AcdStatus == AcdStatus.Deleted)
                return;

            List<string> values = clipboardText.Split("\t".ToCharArray()).ToList();

            if (values.Count == 0)
                return;

            int nValuesUsed = 0;
            bool isFirstColumn = false;

            foreach (GridViewColumn oCol in coveredIndividualsGrid.Columns)
            {
                if (!isFirstColumn)
                {
                    isFirstColumn = true;
                    continue;
                }
                if (nValuesUsed >= values.Count)
                    return;

                string columnPath = RadGridViewUtility.GetColumnPath(oCol as GridViewBoundColumnBase);

                // A disabled field uses up its value without being set, so each value stays with
                // the column it was copied from.
                if (vm.Entity.GetIsDisabledField(columnPath))
                {
                    nValuesUsed++;
                    continue;
                }

                vm.Entity.Set(columnPath, values[nValuesUsed++]);
            }
        }

        void CoveredIndividualRowInsert_Click(object sender, RoutedEventArgs e)
        {
            AddCoveredIndividual();
        }

        void CoveredIndividualRowDelete_Click(object sender, RoutedEventArgs e)
        {
            RemoveSelectedCoveredIndividual();
        }

        /// <summary>
        /// Right-clicking a row outside the current selection selects that row alone;
        /// right-clicking inside the selection keeps all selected rows, so row commands act on each
        /// of them.
        /// </summary>
        void CoveredIndividualRowContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            ContextMenu cm = (ContextMenu)sender;

            RowNumberPresenter presenter = (RowNumberPresenter)cm.PlacementTarget;
            GridViewCell cell = (GridViewCell)presenter.Parent;
            RadRowItem row = cell.ParentRow;
            CoveredIndividualViewModel civm = (CoveredIndividualViewModel)row.Item;

            if (!coveredIndividualsGrid.SelectedItems.Contains(civm))
                coveredIndividualsGrid.SelectedItem = civm;

            CoveredIndividual ci = AsCoveredIndividual(civm.CoveredIndividual);
            Employee emp = AsEmployee(WindowVm.SelectedEmployee.Employee);

            ((MenuItem)LogicalTreeHelper.FindLogicalNode(cm, "coveredIndividualCutMenuItem")).IsEnabled = !ci.IsEmployee;
            ((MenuItem)LogicalTreeHelper.FindLogicalNode(cm, "coveredIndividualCopyMenuItem")).IsEnabled = !ci.IsEmployee;
            ((MenuItem)LogicalTreeHelper.FindLogicalNode(cm, "coveredIndividualPasteMenuItem")).IsEnabled = !ci.IsEmployee;
        }

        void CoveredIndividualColumnCut_Click(object sender, RoutedEventArgs e)
        {
            coveredIndividualColumnCut();
        }
        /// <summary>
        /// Copies the column first, then blanks it and validates each cleared individual; unlike
        /// column paste, no syncretize handlers run.
        /// </summary>
        void coveredIndividualColumnCut()
        {
            coveredIndividualColumnCopy();

            string columnPath = RadGridViewUtility.GetColumnPath(CoveredIndividualGridColumnManager.Selector.SelectedColumns[0]);

            RadGridView grid = (RadGridView)CoveredIndividualGridColumnManager.Selector.SelectedColumns[0].DataControl;

            foreach (CoveredIndividualViewModel vm in grid.Items)
            {
                // The row for the employee themself is never cleared by a column cut, nor is a
                // disabled (computed) field, as in row cut.
                if (((CoveredIndividual)(object)vm.Entity).IsEmployee)
                    continue;
                else if (vm.Entity.GetIsDisabledField(columnPath))
                    continue;
                else if (vm.Entity.AcdStatus == AcdStatus.Deleted)
                    continue;

                vm.Entity.Set(columnPath, "");

                ValidationManager.Instance.ValidateCoveredIndividualData(WindowVm.CompanyVm.Company, WindowVm.SelectedEmployee.Employee, vm.CoveredIndividual);

            }


            ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);
            EmployeeUiShared.ResetSelectedEmployeeHasCoveredIndividualErrors();
        }


        /// <summary>
        /// A click on the header label is passed to the column manager as a click on the header
        /// cell that contains it.
        /// </summary>
        void CoveredIndividualHeader_Click(object sender, MouseButtonEventArgs e)
        {
            CoveredIndividualGridColumnManager.OnColumnHeaderClick((GridViewHeaderCell)((Label)sender).Parent);
        }

        /// <summary>
        /// Handles a change of selected cell in the covered-individuals grid. It returns early
        /// while a column is being selected, while setToRowSelectionMode2 changes the selection
        /// settings, or while this handler is assigning SelectedCoveredIndividual, so events raised
        /// during those steps are ignored.
        /// </summary>
        void CoveredIndividualsGrid_SelectedCellsChanged(object sender, GridViewSelectedCellsChangedEventArgs e)
        {
            if (CoveredIndividualGridColumnManager.Selector.IsSelectingColumn)
                return;


            if (m_isResettingSelectionUnit)
                return;

            if (m_isResettingSelectedCoveredIndividual)
                return;

            // A cell selection ends any column selection.
            CoveredIndividualGridColumnManager.Selector.SelectedColumns.Clear();

            CoveredIndividualViewModel civmSelected = null;
            CoveredIndividualViewModel civmUnselected = null;

            if (e.RemovedCells.Count > 0 && e.RemovedCells[0] != null)
                civmUnselected = (CoveredIndividualViewModel)e.RemovedCells[0].Item;
            if (e.AddedCells.Count > 0)
                civmSelected = (CoveredIndividualViewModel)e.AddedCells[0].Item;

            // A row being left is syncretized and validated, together with the employee, only if
            // it is still in the collection, is not the row being selected, and is not the row
            // recorded as left on the previous change.
            if (civmUnselected != null)
            {
                if (WindowVm.CoveredIndividuals.Contains(civmUnselected) && civmSelected != civmUnselected && civmUnselected != m_previouslySelectedCoveredIndividual)
                {
                    EntityDefManager.Instance.RunSyncretizeHandlers(civmUnselected.CoveredIndividual);
                    ValidationManager.Instance.ValidateCoveredIndividualData(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee, civmUnselected.CoveredIndividual);
                    ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);
                }
            }

            // Records the row just left; on the next change it is not validated again if it is
            // reported as left once more.
            m_previouslySelectedCoveredIndividual = civmUnselected;
            m_isResettingSelectedCoveredIndividual = true;

            // When the selection settings had to change, SelectedCoveredIndividual is set to null
            // first, so the assignment below is a change even if civmSelected equals the old
            // value.
            if (!setToRowSelectionMode2())
                WindowVm.SelectedCoveredIndividual = null;
            WindowVm.SelectedCoveredIndividual = civmSelected;

            m_isResettingSelectedCoveredIndividual = false;
        }

        /// <summary>
        /// Returns true only when the grid already uses Mixed units with Single mode. Otherwise it
        /// sets Mixed units with Extended mode, with m_isResettingSelectionUnit raised around the
        /// two setters so the selection handler ignores events they cause, and returns false.
        /// </summary>
        bool setToRowSelectionMode2()
        {
            bool ret = true;
            if (coveredIndividualsGrid.SelectionUnit != GridViewSelectionUnit.Mixed || coveredIndividualsGrid.SelectionMode != System.Windows.Controls.SelectionMode.Single)
            {
                m_isResettingSelectionUnit = true;
                coveredIndividualsGrid.SelectionUnit = GridViewSelectionUnit.Mixed;
                coveredIndividualsGrid.SelectionMode = System.Windows.Controls.SelectionMode.Extended;
                m_isResettingSelectionUnit = false;
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Right-clicking a column header selects that column unless it is already selected, then
        /// shows the select/deselect item only for bool columns. The type is judged from the first
        /// covered individual alone; the item is hidden when there are none or when that value is
        /// null or not a bool.
        /// </summary>
        void CoveredIndividualColumnContextMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            Label colHeader = (Label)sender;

            GridViewBoundColumnBase column = ((GridViewHeaderCell)colHeader.Parent).DataColumn;

            if (!CoveredIndividualGridColumnManager.Selector.SelectedColumns.Contains(column))
                CoveredIndividualGridColumnManager.OnColumnHeaderClick((GridViewHeaderCell)colHeader.Parent);

            MenuItem selectDeselectItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(colHeader.ContextMenu, "coveredIndividualSelectDeselectMenuItem");

            if (WindowVm.CoveredIndividuals.Count == 0)
            {
                selectDeselectItem.Visibility = Visibility.Collapsed;
                return;
            }
            string columnPath = RadGridViewUtility.GetColumnPath(column);
            object oValue = WindowVm.CoveredIndividuals[0].Entity.Get(columnPath);

            if (oValue == null || oValue.GetType() != typeof(bool))
            {
                selectDeselectItem.Visibility = Visibility.Collapsed;
                return;
            }

            selectDeselectItem.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Each navigation button does nothing when no employee is selected or the list is empty;
        /// otherwise it moves SelectedEmployee and scrolls leftGrid to it.
        /// </summary>
        void FirstEmployeeButton_Click(object sender, RoutedEventArgs e)
        {
            if (WindowVm.SelectedEmployee == null || WindowVm.Employees.Count == 0)
                return;

            WindowVm.SelectedEmployee = WindowVm.Employees[0];
            leftGrid.ScrollIntoView(WindowVm.SelectedEmployee);
        }
        void PrevEmployeeButton_Click(object sender, RoutedEventArgs e)
        {
            if (WindowVm.SelectedEmployee == null || WindowVm.Employees.Count == 0)
                return;
            int prevIndex = WindowVm.Employees.IndexOf(WindowVm.SelectedEmployee);
            // Previous stops at the first employee.
            if (prevIndex == 0)
                return;

            WindowVm.SelectedEmployee = WindowVm.Employees[prevIndex - 1];
            leftGrid.ScrollIntoView(WindowVm.SelectedEmployee);
        }

        void NextEmployeeButton_Click(object sender, RoutedEventArgs e)
        {
            if (WindowVm.SelectedEmployee == null || WindowVm.Employees.Count == 0)
                return;
            int nextIndex = WindowVm.Employees.IndexOf(WindowVm.SelectedEmployee);
            // Next stops at the last one; with 5 employees, index 4 stays where it is.
            if (nextIndex == WindowVm.Employees.Count - 1)
                return;

            WindowVm.SelectedEmployee = WindowVm.Employees[nextIndex + 1];
            leftGrid.ScrollIntoView(WindowVm.SelectedEmployee);
        }

        void LastEmployeeButton_Click(object sender, RoutedEventArgs e)
        {
            if (WindowVm.SelectedEmployee == null || WindowVm.Employees.Count == 0)
                return;

            WindowVm.SelectedEmployee = WindowVm.Employees[WindowVm.Employees.Count - 1];
            leftGrid.ScrollIntoView(WindowVm.SelectedEmployee);
        }

        /// <summary>
        /// With Ctrl held, only Ctrl+A, C, V, X and Z reach the grid; every other Ctrl shortcut is
        /// marked handled so the grid does not act on it. Keys pressed without Ctrl pass through
        /// untouched.
        /// </summary>
        void grid_PreviewKeyDown(object sender, KeyEventArgs e)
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
                    break;
                default:
                    e.Handled = true;
                    break;
            }
        }


        /// <summary>
        /// Runs as a cell enters edit mode, and cancels editing on deleted rows. A cell counts as
        /// an error cell when its background is the same brush object as one of the two error
        /// resources. Each _prepare method returns at once unless the editor is of its type, so
        /// only the matching one acts.
        /// </summary>
        void grid_PreparingCellForEdit(object sender, GridViewPreparingCellForEditEventArgs e)
        {
            bool isErrCell = false;

            GridViewCell parent = e.EditingElement.ParentOfType<GridViewCell>();
            Brush cellBackground = null;

            if (parent != null)
            {
                if ((parent.DataContext as EntityViewModel).Entity.AcdStatus == AcdStatus.Deleted)
                {
                    e.Cancel = true;
                    parent.IsInEditMode = false;
                    return;
                }
                cellBackground = parent.Background;
            }

            isErrCell = cellBackground != null && (cellBackground == TryFindResource("ErrorBackgroundBrush") || cellBackground == TryFindResource("HighlightedErrorBackgroundBrush"));

            e.EditingElement.SnapsToDevicePixels = true;

            _prepareCheckBoxCell(e, e.EditingElement as CheckBox, parent, isErrCell);
            _prepareTextBoxCell(e, e.EditingElement as TextBox, parent, isErrCell);
            _prepareComboBoxCell(e, e.EditingElement as ComboBox, parent, isErrCell);
        }

        // The check box editor is prepared by CheckBoxGrid_PreparingCellForEdit.
        void _prepareCheckBoxCell(GridViewPreparingCellForEditEventArgs e, CheckBox checkBox, GridViewCell parent, bool isErrCell)
        {
            if (checkBox == null) return;
            CheckBoxGrid_PreparingCellForEdit(parent, e);
        }

        /// <summary>
        /// Binds the editor to the cell's data, sets padding and weight, right-aligns columns whose
        /// format string is "0.00" and left-aligns the rest, and adds validation on focus loss.
        /// </summary>
        void _prepareTextBoxCell(GridViewPreparingCellForEditEventArgs e, TextBox textBox, GridViewCell parent, bool isErrCell)
        {
            if (textBox == null)
                return;

            textBox.DataContext = parent.DataContext;

            if (isErrCell)
            {
                // For Validation rule violations, databinding will incorrectly sync up with the 'Text' property when in edit mode.  Here we forcibly sync it.
                (e.Row.DataContext as EntityViewModel).Entity.FireForcePropertyChanged(RadGridViewUtility.GetColumnPath(parent.Column as GridViewBoundColumnBase), textBox.Text);
            }
            
            string columnPath = RadGridViewUtility.GetColumnPath(e.Column as GridViewBoundColumnBase);

            textBox.Padding = new Thickness(1, 4, 0, 0);
            textBox.TextAlignment = ((GridViewBoundColumnBase)e.Column).DataFormatString == "0.00" ? TextAlignment.Right : TextAlignment.Left;
            textBox.FontWeight = FontWeights.Normal;

            // The employee is validated when the column belongs to leftGrid or rightGrid;
            // otherwise the selected covered individual is.
            textBox.LostFocus += (object s2, RoutedEventArgs e2) =>
            {
                var grid = (RadGridView)e.Column.DataControl;
                if (grid == leftGrid || grid == rightGrid)
                    validateSelectedEmployee();
                else
                    validateSelectedCoveredIndividual();
            };
        }
        /// <summary>
        /// Works like the text-box preparer, but validation runs on every selection change instead
        /// of on focus loss.
        /// </summary>
        void _prepareComboBoxCell(GridViewPreparingCellForEditEventArgs e, ComboBox comboBox, GridViewCell parent, bool isErrCell)
        {
            if (comboBox == null)
                return;

            comboBox.DataContext = parent.DataContext;

            if (isErrCell)
            {
                // For Validation rule violations, databinding will incorrectly sync up with the 'Text' property when in edit mode.  Here we forcibly sync it.
                (e.Row.DataContext as EntityViewModel).Entity.FireForcePropertyChanged(RadGridViewUtility.GetColumnPath(parent.Column as GridViewBoundColumnBase), comboBox.SelectedValue);
            }

            comboBox.Padding = new Thickness(8, 2, 0, 0);
            comboBox.FontWeight = FontWeights.Normal;

            comboBox.SelectionChanged += (object s2, SelectionChangedEventArgs e2) =>
            {
                var grid = (RadGridView)e.Column.DataControl;
                if (grid == leftGrid || grid == rightGrid)
                    validateSelectedEmployee();
                else
                    validateSelectedCoveredIndividual();
            };

            // In the CountryCode column each item shows the code in a 20-unit-wide block, then " -
            // ", then the name from CountryCodeToCountryNameConverter. Both bindings have no path,
            // so each binds to the item itself.
            if (RadGridViewUtility.GetColumnPath(parent.DataColumn) == "CountryCode")
            {
                var sp = new FrameworkElementFactory(typeof(StackPanel));

                sp.SetValue(StackPanel.OrientationProperty, System.Windows.Controls.Orientation.Horizontal);

                var txtCC = new FrameworkElementFactory(typeof(TextBlock));
                txtCC.SetValue(FrameworkElement.WidthProperty, 20.0);
                txtCC.SetBinding(TextBlock.TextProperty, new Binding());
                sp.AppendChild(txtCC);

                var dash = new FrameworkElementFactory(typeof(TextBlock));
                dash.SetValue(TextBlock.TextProperty, " - ");
                sp.AppendChild(dash);

                var txtCN = new FrameworkElementFactory(typeof(TextBlock));
                txtCN.SetBinding(TextBlock.TextProperty, new Binding() { Converter = new CountryCodeToCountryNameConverter() }); 
                sp.AppendChild(txtCN);


                var template = new DataTemplate();
                template.VisualTree = sp;

                comboBox.ItemTemplate = template;
            }

        }
    }
}
