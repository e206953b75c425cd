using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Telerik.Windows.Controls;
using AcaSupport;
using Telerik.Windows.Controls.GridView;
using AcaSupport.F1095C.Y2023;
using static AcaPreparer.PreparerWindow.ViewModel;
using AcaPreparer.Y2023;

namespace AcaPreparer.F1095C.Y2023
{
    /// <summary>
    /// Interaction logic for EmployeeUi.xaml
    /// </summary>
    public partial class EmployeeUi : UserControl, IProcessStepUiNew, IEmployeeEditor
    {
        void employeeRowPaste()
        {
            var employeeVm = (EmployeeViewModel)leftGrid.SelectedItem;
            if (employeeVm == null)
                return;

            if (employeeVm.Entity.AcdStatus == AcdStatus.Corrected)
                return;

            var clipboard = Clipboard.GetText();
            // Only the first row is used: line endings and later rows are dropped before the
            // split on tabs. An empty clipboard still gives one empty value, so Count is never 0
            // here.
            List<string> vals = clipboard.Replace("\r", "").Split("\n".ToCharArray())[0].Split("\t".ToCharArray()).ToList();
            if (vals.Count == 0)
                return;

            int count = 0;
            bool first = false;
            // The first left-grid column is skipped. Clipboard values then fill the remaining left
            // columns and continue into the right-grid columns, in column order.
            foreach (var col in leftGrid.Columns)
            {
                if (!first)
                {
                    first = true;
                    continue;
                }

                if (count >= vals.Count)
                    break;

                string path = RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)col);
                EmployeeUiShared.SetEmployeeProperty(employeeVm, path, vals[count++]);
            }
            foreach (var col in rightGrid.Columns)
            {
                // Pasting stops as soon as the values run out, so fewer values than columns leave
                // the trailing columns unchanged.
                if (count >= vals.Count)
                    return;

                string path = RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)col);
                EmployeeUiShared.SetEmployeeProperty(employeeVm, path, vals[count++]);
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

        void EmployeeRowContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            var menu = (ContextMenu)sender;
            var parentRow = ((GridViewCell)((RowNumberPresenter)menu.PlacementTarget).Parent).ParentRow;
            var employeeVm = (EmployeeViewModel)parentRow.Item;
            setSelectedEmployee(employeeVm);

            // For "Remove Multiple" menu items: if we're correcting a previous tax year,
            // disable the menu items.  We don't want a user to be able to remove multiple
            // employees from a previous year.
            if (WindowVm.IsCorrectionMode)
            {
                // SingleOrDefault throws if two items start with "Remove Multiple". If none does,
                // it returns null and the next line throws.
                var mi = menu.Items.OfType<MenuItem>().Where(m => m.Header.ToString().StartsWith("Remove Multiple")).SingleOrDefault();
                mi.IsEnabled = false;
            }
        }

        void CoveredIndividualColumnCopy_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            coveredIndividualColumnCopy();
        }

        void coveredIndividualColumnCopy()
        {
            var col = CoveredIndividualGridColumnManager.Selector.SelectedColumns[0];
            string path = RadGridViewUtility.GetColumnPath(col);
            var grid = (RadGridView)col.DataControl;

            var sb = new StringBuilder();
            foreach (CoveredIndividualViewModel ci in grid.Items)
            {
                if (ci.Entity.GetIsDisabledField(path) || ci.Entity.AcdStatus == AcdStatus.Corrected)
                    continue;

                // Each value is written on its own line, in grid order, matching the newline split
                // used by coveredIndividualColumnPaste. A null value is written as an empty line.
                sb.AppendLine(ci.Entity.Get(path)?.ToString());
            }

            Clipboard.SetDataObject(sb.ToString());
        }

        void CoveredIndividualColumnPaste_Click(object sender, RoutedEventArgs e)
        {
            coveredIndividualColumnPaste();
        }

        private void coveredIndividualColumnPaste()
        {
            var col = CoveredIndividualGridColumnManager.Selector.SelectedColumns[0];
            string path = RadGridViewUtility.GetColumnPath(col);
            var grid = (RadGridView)col.DataControl;

            // Carriage returns are stripped so CRLF text splits on LF alone. A trailing newline
            // yields one more, empty, entry, so copied text from a 3-row column splits into 4
            // values.
            var clipboard = Clipboard.GetText().Replace("\r", "");
            List<string> vals = clipboard.Split("\n".ToCharArray()).ToList();
            if (vals.Count == 0)
                return;

            // If there are too few cells in the clipboard, abort.
            if (vals.Count < grid.Items.OfType<CoveredIndividualViewModel>().Where(ci => !ci.Entity.GetIsDisabledField(path) && ci.Entity.AcdStatus != AcdStatus.Corrected).Count())
            {
                MessageBox.Show("The clipboard contains fewer items than the grid.  Unable to paste.", "Paste Clipboard", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            int count = 0;
            foreach (CoveredIndividualViewModel ci in grid.Items)
            {
                if (ci.Entity.GetIsDisabledField(path))
                    continue;

                if (ci.Entity.AcdStatus == AcdStatus.Corrected)
                    continue;

                // Values are consumed in order, only by rows that are written. Disabled and
                // corrected rows do not use up a clipboard line.
                ci.Entity.Set(path, vals[count++]);
                // Syncretize handlers run before validation, so the validator sees derived fields
                // that match the value just pasted.
                EntityDefManager.Instance.RunSyncretizeHandlers(ci.CoveredIndividual);
                ValidationManager.Instance.ValidateCoveredIndividualData(WindowVm.CompanyVm.Company, WindowVm.SelectedEmployee.Employee, ci.CoveredIndividual);
            }

            // Employee-level validation runs once, after every covered individual has been
            // updated, because its result depends on the covered individuals' data.
            ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);
            EmployeeUiShared.ResetSelectedEmployeeHasCoveredIndividualErrors();
        }

        void CoveredIndividualRowCut_Click(object sender, RoutedEventArgs e)
        {
            coveredIndividualRowCut();
        }

        private void coveredIndividualRowCut()
        {
            if (coveredIndividualsGrid.SelectedItems.Count == 0)
                return;

            // The copy is taken before clearing so the clipboard holds the original values. The
            // copy also includes corrected rows, which are then left uncleared.
            coveredIndividualRowCopy();

            foreach (CoveredIndividualViewModel ci in coveredIndividualsGrid.SelectedItems)
            {
                if (ci.Entity.AcdStatus == AcdStatus.Corrected)
                    continue;

                // The first column is skipped, as in copy and paste, so cut, copy and paste all
                // cover the same set of columns.
                bool first = false;
                foreach (var col in coveredIndividualsGrid.Columns)
                {
                    if (first == false)
                    {
                        first = true;
                        continue;
                    }


                    string path = RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)col);
                    if (!ci.Entity.GetIsDisabledField(path))
                        ci.Entity.Set(path, "");
                }
            }
        }

        void CoveredIndividualRowCopy_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            coveredIndividualRowCopy();
        }

        void coveredIndividualRowCopy()
        {
            var sb = new StringBuilder();
            foreach (CoveredIndividualViewModel ci in coveredIndividualsGrid.Items)
            {
                // The loop goes through Items rather than SelectedItems so copied rows keep their
                // grid order whatever order they were selected in.
                if (coveredIndividualsGrid.SelectedItems.Contains(ci))
                {
                    bool first = false;
                    foreach (var col in coveredIndividualsGrid.Columns)
                    {
                        if (first == false)
                        {
                            first = true;
                            continue;
                        }

                        string path = RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)col);
                        object val = ci.Entity.Get(path);
                        // A null value is written as an empty string so every row keeps the same
                        // number of tab-separated fields. Each field, including the last, is
                        // followed by a tab.
                        if (val == null)
                            val = "";
                        sb.Append(val);
                        sb.Append("\t");
                    }
                    sb.Append("\n");
                }
            }

            Clipboard.SetDataObject(sb.ToString());
        }

        void CoveredIndividualRowPaste_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            coveredIndividualRowPaste();
        }

        void coveredIndividualRowPaste()
        {
            var clipboard = Clipboard.GetText().Replace("\r", "");
            List<string> vals = clipboard.Split("\n".ToCharArray()).ToList();
            if (vals.Count == 0)
                return;
            // Only the first clipboard line is pasted, and only into the one SelectedItem. TrimEnd
            // also removes the trailing tab added by coveredIndividualRowCopy.
            string val = vals[0].TrimEnd();
            if (val == "")
                return;

            var ci = (CoveredIndividualViewModel)coveredIndividualsGrid.SelectedItem;

            if (ci.Entity.AcdStatus == AcdStatus.Corrected)
                return;

            List<string> fields = val.Split("\t".ToCharArray()).ToList();
            if (fields.Count == 0)
                return;

            int count = 0;
            bool first = false;
            foreach (var col in coveredIndividualsGrid.Columns)
            {
                if (!first)
                {
                    first = true;
                    continue;
                }

                if (count >= fields.Count)
                    break;

                string path = RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)col);
                // A value is consumed for every column, matching coveredIndividualRowCopy, but
                // only written when the field is editable.
                string field = fields[count++];
                if (!ci.Entity.GetIsDisabledField(path))
                    ci.Entity.Set(path, field);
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

        void CoveredIndividualRowContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            var menu = (ContextMenu)sender;
            var parentRow = ((GridViewCell)((RowNumberPresenter)menu.PlacementTarget).Parent).ParentRow;
            var ciVm = (CoveredIndividualViewModel)parentRow.Item;

            // Right-clicking outside the current selection replaces the selection. Right-clicking
            // inside it keeps a multi-row selection for cut or copy.
            if (!coveredIndividualsGrid.SelectedItems.Contains(ciVm))
                coveredIndividualsGrid.SelectedItem = ciVm;

            var ci = (AcaSupport.F1095C.Y2023.CoveredIndividual)ciVm.CoveredIndividual;
            var emp = (AcaSupport.F1095C.Y2023.Employee)WindowVm.SelectedEmployee.Employee;

            var mi = (MenuItem)LogicalTreeHelper.FindLogicalNode(menu, "coveredIndividualCutMenuItem");
            // Cut, copy and paste are disabled on the employee's own covered-individual row, the
            // same row that coveredIndividualColumnCut skips.
            mi.IsEnabled = !ci.IsEmployee;

            mi = (MenuItem)LogicalTreeHelper.FindLogicalNode(menu, "coveredIndividualCopyMenuItem");
            mi.IsEnabled = !ci.IsEmployee;

            mi = (MenuItem)LogicalTreeHelper.FindLogicalNode(menu, "coveredIndividualPasteMenuItem");
            mi.IsEnabled = !ci.IsEmployee;
        }

        void CoveredIndividualColumnCut_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            coveredIndividualColumnCut();
        }

        void coveredIndividualColumnCut()
        {
            coveredIndividualColumnCopy();

            var col = CoveredIndividualGridColumnManager.Selector.SelectedColumns[0];
            string path = RadGridViewUtility.GetColumnPath(col);
            var grid = (RadGridView)col.DataControl;

            foreach (CoveredIndividualViewModel ci in grid.Items)
            {
                var ci2 = (AcaSupport.F1095C.Y2023.CoveredIndividual)ci.Entity;
                // The row marked IsEmployee is never cleared by a column cut, although the copy
                // step before this still includes its value.
                if (ci2.IsEmployee)
                    continue;

                if (ci.Entity.AcdStatus == AcdStatus.Corrected)
                    continue;

                ci.Entity.Set(path, "");
                ValidationManager.Instance.ValidateCoveredIndividualData(WindowVm.CompanyVm.Company, WindowVm.SelectedEmployee.Employee, ci.CoveredIndividual);
            }

            ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);
            EmployeeUiShared.ResetSelectedEmployeeHasCoveredIndividualErrors();
        }

        void CoveredIndividualHeader_Click(object sender, MouseButtonEventArgs e)
        {
            var colLabel = (System.Windows.Controls.Label)sender;
            var gridCell = (GridViewHeaderCell)colLabel.Parent;
            CoveredIndividualGridColumnManager.OnColumnHeaderClick(gridCell);
        }

        void CoveredIndividualsGrid_SelectedCellsChanged(object sender, GridViewSelectedCellsChangedEventArgs e)
        {
            // Don't do any logic if we're in column selection mode.
            if (CoveredIndividualGridColumnManager.Selector.IsSelectingColumn)
                return;

            // Don't do any logic if we're changing the selection unit.
            if (m_isResettingSelectionUnit)
                return;

            // Don't do anything if we're actually just switching to a different covered individual.  The only
            // processing we can do at that point is to validate the previously selected covered individual.
            if (m_isResettingSelectedCoveredIndividual)
                return;

            // Reset the selected columns.
            CoveredIndividualGridColumnManager.Selector.SelectedColumns.Clear();


            // Identify the current & previous selected covered individuals.
            // - current: wherever the user is now clicking
            // - previous: wherever the user previously clicked
            CoveredIndividualViewModel ciVm = null;
            CoveredIndividualViewModel prevCiVm = null;
            if (e.RemovedCells.Count > 0)
            {
                // On first row click (or whenever coming from a different window),
                // e.RemovedCells[0] is actually NULL.
                //
                // If first cell is NULL, don't assign.
                if (e.RemovedCells[0] != null)
                    prevCiVm = (CoveredIndividualViewModel)e.RemovedCells[0].Item;
            }
            if (e.AddedCells.Count > 0)
                ciVm = (CoveredIndividualViewModel)e.AddedCells[0].Item;


            // When we switch from the old row to the new, perform validation on the data
            // in the old row. (No need to validate on new.)
            // For performance reasons, this is how data validation can occur. We "turn off"
            // realtime validation as the data loads into the program, then turn it back on
            // at "old covered individual lose focus" or explicit user save.  This emulates
            // what happens on the Employee grid, which is validated on Loaded event.
            if (prevCiVm != null && 
                WindowVm.CoveredIndividuals.Contains(prevCiVm) && 
                ciVm != prevCiVm &&
                prevCiVm != m_previouslySelectedCoveredIndividual)  // We want to switch to a different covered individual.
            {
                EntityDefManager.Instance.RunSyncretizeHandlers(prevCiVm.CoveredIndividual);
                ValidationManager.Instance.ValidateCoveredIndividualData(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee, prevCiVm.CoveredIndividual);
                ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);
            }
            // This records the row being left, not the one being entered. The next event compares
            // its own previous row against it.
            m_previouslySelectedCoveredIndividual = prevCiVm;


            // If the selected cell changes when we are in Column Selection splay
            // format, we want to reestablish Row Selection mode.
            // Explicitly avoid have a "m_isResettingSelectedCoveredIndividual"
            // here.  If we try to click on a non highlighted cell, the triggered
            // SelectionChanged event is ignored (NULL, I think); meaning the
            // next click (on a Covered Individual) will actually be two events.
            m_isResettingSelectedCoveredIndividual = true;  // Want this here!!!
            // A false result means the grid was just switched back to Mixed/Extended selection.
            // Nulling the selected item first makes the later assignment a real change, so its
            // property-changed notification fires even when the same row is reselected.
            if (!setToRowSelectionMode2())
            {
                // Want to clear/null the covered individual because the code internally
                // calls (via Employee) an OnPropertyChanged ViewModel event for
                // selected CI.  By nulling it out here, we force things to fire.
                WindowVm.SelectedCoveredIndividual = null;
            }

            // Assign and reset flag
            WindowVm.SelectedCoveredIndividual = ciVm;
            // The flag is cleared only on this path. An exception thrown above would leave it set,
            // and every later selection change would then be ignored.
            m_isResettingSelectedCoveredIndividual = false;
        }

        private bool setToRowSelectionMode2()
        {
            bool isInRowSelectionMode = true;

            // Column selection leaves the grid in a different unit or in Single mode, and either
            // one counts as "not in row mode". The grid is always restored to Mixed plus Extended,
            // so after that Single mode is never in use.
            if (coveredIndividualsGrid.SelectionUnit != GridViewSelectionUnit.Mixed ||
                coveredIndividualsGrid.SelectionMode != SelectionMode.Single)
            {
                // Changing SelectionUnit and SelectionMode raises selection events of its own.
                // This flag makes CoveredIndividualsGrid_SelectedCellsChanged ignore them while
                // the switch happens.
                m_isResettingSelectionUnit = true;
                coveredIndividualsGrid.SelectionUnit = GridViewSelectionUnit.Mixed;
                coveredIndividualsGrid.SelectionMode = SelectionMode.Extended;
                m_isResettingSelectionUnit = false;

                isInRowSelectionMode = false;
            }

            return isInRowSelectionMode;
        }

        void CoveredIndividualColumnContextMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            var colLabel = (System.Windows.Controls.Label)sender;
            var col = ((GridViewHeaderCell)colLabel.Parent).DataColumn;

            if (!CoveredIndividualGridColumnManager.Selector.SelectedColumns.Contains(col))
                CoveredIndividualGridColumnManager.OnColumnHeaderClick(colLabel.Parent as GridViewHeaderCell);

            var menuItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(colLabel.ContextMenu, "coveredIndividualSelectDeselectMenuItem");
            // With no covered individuals there is no row to inspect, so the select/deselect item
            // is hidden.
            if (WindowVm.CoveredIndividuals.Count == 0)
            {
                menuItem.Visibility = Visibility.Collapsed;
                return;
            }

            string path = RadGridViewUtility.GetColumnPath(col);
            // The first row decides the column type. The item is shown only for bool values, and a
            // null first value hides it.
            var val = WindowVm.CoveredIndividuals[0].Entity.Get(path);
            if (val == null || val.GetType() != typeof(bool))
            {
                menuItem.Visibility = Visibility.Collapsed;
                return;
            }

            menuItem.Visibility = Visibility.Visible;
        }

        void FirstEmployeeButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if ((WindowVm.SelectedEmployee == null) || (WindowVm.Employees.Count == 0))
                return;

            WindowVm.SelectedEmployee = WindowVm.Employees[0];
            leftGrid.ScrollIntoView(WindowVm.SelectedEmployee);
        }

        void PrevEmployeeButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if ((WindowVm.SelectedEmployee == null) || (WindowVm.Employees.Count == 0))
                return;

            int index = WindowVm.Employees.IndexOf(WindowVm.SelectedEmployee);
            // IndexOf returns -1 for an employee not in the list. That value passes this check and
            // the -2 index throws.
            if (index == 0)
                return;

            WindowVm.SelectedEmployee = WindowVm.Employees[index - 1];
            leftGrid.ScrollIntoView(WindowVm.SelectedEmployee);
        }

        void NextEmployeeButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if ((WindowVm.SelectedEmployee == null) || (WindowVm.Employees.Count == 0))
                return;

            int index = WindowVm.Employees.IndexOf(WindowVm.SelectedEmployee);
            // If the selected employee is not found (-1) and the list has more than one entry,
            // index + 1 selects the first employee.
            if (index == WindowVm.Employees.Count - 1)
                return;

            WindowVm.SelectedEmployee = WindowVm.Employees[index + 1];
            leftGrid.ScrollIntoView(WindowVm.SelectedEmployee);
        }

        void LastEmployeeButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if ((WindowVm.SelectedEmployee == null) || (WindowVm.Employees.Count == 0))
                return;

            WindowVm.SelectedEmployee = WindowVm.Employees[WindowVm.Employees.Count - 1];
            leftGrid.ScrollIntoView(WindowVm.SelectedEmployee);
        }

        private void grid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Every Ctrl combination except Ctrl+A, C, V, X and Z is swallowed, so the grid's
            // other built-in Ctrl shortcuts never run.
            if ((Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.Control)
                return;

            // Let these go through.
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

        private void grid_PreparingCellForEdit(object sender, GridViewPreparingCellForEditEventArgs e)
        {
            // We need the validation color to persist across cell edit.  By default, that color goes away.
            // We don't want to "blank out" section 3 of the form, which points out what's wrong.  We also
            // don't want to have to keep reprocessing the data we already did to leave the cell and end edit 
            // mode. 
            bool isErrCell = false;

            // If this cell belongs to a corrected record, cancel the edit.
            var cell = e.EditingElement.ParentOfType<GridViewCell>();
            Brush background = null;
            if (cell != null)
            {
                var entityVm = (EntityViewModel)cell.DataContext;
                // Edits to corrected records are refused here, matching the paste and cut paths
                // that skip Corrected entities.
                if (entityVm.Entity.AcdStatus == AcdStatus.Corrected)
                {
                    e.Cancel = true;
                    cell.IsInEditMode = false;
                    return;
                }
                background = cell.Background;
            }
            // Brushes are compared by reference against the resources, so only cells whose
            // background is that same brush instance count as error cells.
            isErrCell = (background != null && 
                            (background == TryFindResource("ErrorBackgroundBrush") || background == TryFindResource("HighlightedErrorBackgroundBrush")));

            e.EditingElement.SnapsToDevicePixels = true;

            // Because of how the Grid element works, we must set the editing element's data context here.
            // Without this NULL setting, the underlying binding will not work properly.
            _prepareCheckBoxCell(e, e.EditingElement as CheckBox, cell, isErrCell);
            // Each prepare method returns at once unless the editor is of its type, so at most one
            // of the three takes effect.
            _prepareTextBoxCell(e, e.EditingElement as TextBox, cell, isErrCell);
            _prepareComboBoxCell(e, e.EditingElement as ComboBox, cell, isErrCell);
        }

        private void _prepareCheckBoxCell(GridViewPreparingCellForEditEventArgs e, CheckBox checkBox, GridViewCell parent, bool isErrCell)
        {
            if (checkBox == null)
                return;

            checkBox.DataContext = parent.DataContext;
            checkBox.Margin = new Thickness(1.2, 0, 0, 0);
            checkBox.Width = 14.4;
            checkBox.HorizontalAlignment = HorizontalAlignment.Center;
            checkBox.VerticalAlignment = VerticalAlignment.Stretch;

            bool isMouseOver = checkBox.GetIsMouseOverElement(new Thickness(0, 0, -0.4, 0), null);
            if (isErrCell)
            {
                bool oldValue = checkBox.IsChecked.Value;
                // Runs after rendering so the click has had its chance to toggle the box. If it
                // did not, the value is toggled here and the binding is pushed.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new Action(() =>
                {
                    if (isMouseOver && checkBox.IsChecked == oldValue)
                    {
                        checkBox.IsChecked = !checkBox.IsChecked.Value;
                        BindingExpression bindingExpression = checkBox.GetBindingExpression(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty);
                        if (bindingExpression != null)
                            bindingExpression.UpdateSource();
                    }

                    ((EntityViewModel)e.Row.DataContext).Entity.FireForcePropertyChanged(
                        RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)parent.Column), checkBox.IsChecked);
                }));
            }

            // Edit mode opens only when the pointer is over the check box.
            if (!isMouseOver)
                e.Cancel = true;

            checkBox.KeyUp += (s, e2) =>
            {
                // The 1 and X keys also toggle the box.
                if (e2.Key == Key.D1 || e2.Key == Key.X)
                    checkBox.IsChecked = !checkBox.IsChecked.Value;
            };
            checkBox.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, new Binding(((GridViewBoundColumnBase)e.Column).DataMemberBinding.Path.Path)
            {
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });
            checkBox.Checked += (s2, e2) =>
            {
                RadGridView grid = (RadGridView)e.Column.DataControl;
                if (grid == leftGrid || grid == rightGrid)
                    validateSelectedEmployee();
                else
                    validateSelectedCoveredIndividual();
            };
        }

        private void _prepareTextBoxCell(GridViewPreparingCellForEditEventArgs e, TextBox textBox, GridViewCell parent, bool isErrCell)
        {
            if (textBox == null)
                return;

            textBox.DataContext = parent.DataContext;

            // This will cause the Text value to stick around if the background color (which shows error)
            // is set.
            if (isErrCell)
            {
                var entityVm = (EntityViewModel)e.Row.DataContext;
                // The property change is forced with the editor's current text so the error
                // background set by validation is reapplied during editing.
                entityVm.Entity.FireForcePropertyChanged(RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)parent.Column), textBox.Text);
            }

            // Set the padding for textbox.
            string path = RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)e.Column);

            textBox.Padding = new Thickness(1, 4, 0, 0);
            // Columns formatted "0.00" are right-aligned as amounts. Every other column is
            // left-aligned.
            textBox.TextAlignment = ((GridViewBoundColumnBase)e.Column).DataFormatString == "0.00" ? TextAlignment.Right : TextAlignment.Left;
            textBox.FontWeight = FontWeights.Normal;

            // Validate whenever the cell loses focus.
            textBox.LostFocus += (s2, e2) =>
            {
                RadGridView grid = (RadGridView)e.Column.DataControl;
                // The employee grids (left and right) validate the selected employee. Any other
                // grid validates the selected covered individual.
                if (grid == leftGrid || grid == rightGrid)
                    validateSelectedEmployee();
                else
                    validateSelectedCoveredIndividual();
            };
        }

        private void _prepareComboBoxCell(GridViewPreparingCellForEditEventArgs e, ComboBox comboBox, GridViewCell parent, bool isErrCell)
        {
            if (comboBox == null)
                return;

            comboBox.DataContext = parent.DataContext;

            // This will cause the SelectedValue to stick around if the background color (which shows error)
            // is set.
            if (isErrCell)
            {
                var entityVm = (EntityViewModel)e.Row.DataContext;
                entityVm.Entity.FireForcePropertyChanged(RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)parent.Column), comboBox.SelectedValue);
            }

            // Set the padding for combobox.
            comboBox.Padding = new Thickness(8, 2, 0, 0);
            comboBox.FontWeight = FontWeights.Normal;
            // Validation runs on every selection change, not only when the combo box loses focus.
            comboBox.SelectionChanged += (s2, e2) =>
            {
                RadGridView grid = (RadGridView)e.Column.DataControl;
                if (grid == leftGrid || grid == rightGrid)
                    validateSelectedEmployee();
                else
                    validateSelectedCoveredIndividual();
            };

            // Set country code combobox representing ListOfCountry.
            if (RadGridViewUtility.GetColumnPath(parent.DataColumn) == "CountryCode")
            {

                var factory3 = new FrameworkElementFactory(typeof(StackPanel));
                factory3.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);

                var factory3_1 = new FrameworkElementFactory(typeof(TextBlock));
                factory3_1.SetValue(WidthProperty, 20.0);
                factory3_1.SetBinding(TextBlock.TextProperty, new Binding());
                factory3.AppendChild(factory3_1);

                var factory3_2 = new FrameworkElementFactory(typeof(TextBlock));
                factory3_2.SetValue(TextBlock.TextProperty, " - ");
                factory3.AppendChild(factory3_2);

                var factory3_3 = new FrameworkElementFactory(typeof(TextBlock));
                factory3_3.SetBinding(TextBlock.TextProperty, new Binding() { Converter = new CountryCodeToCountryNameConverter() });
                factory3.AppendChild(factory3_3);

                var itemTmpl = new DataTemplate();
                itemTmpl.VisualTree = factory3;

                comboBox.ItemTemplate = itemTmpl;
            }
        }

    }
}
