/*
 * Event handlers for the employee and covered-individual grids of the 2021 1095-C editor: they
 * tidy text the user typed, change the selected employee's covered individuals and re-run
 * validation through ValidationManager on the records involved. Most edits end in
 * validateSelectedEmployee or validateSelectedCoveredIndividual, so error markers and tooltips
 * follow the data. The m_isResettingSelectedEmployee flag, set while setSelectedEmployee switches
 * rows, stops the revalidate and self-insured handlers from acting on changes that selection
 * causes. The destination-state combo box is tracked only while its drop-down is open, because its
 * ChecksChanged handler is attached on open and detached on close.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using AcaSupport;
using AcaSupport.Prototypes;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using AcaSupport.F1095C.Y2021;
using PreparerWindow = AcaPreparer.PreparerWindow;
using CoveredIndividual = AcaSupport.Prototypes.CoveredIndividual;
using AcaPreparer.Y2021;
using AcaPreparer.F1095C.Y2023;

namespace AcaPreparer.F1095C.Y2021
{
    /// <summary>
    /// Interaction logic for EmployeeUi.xaml
    /// </summary>
    public partial class EmployeeUi : UserControl, IProcessStepUiNew, IEmployeeEditor
    {
        /// <summary>
        /// Validates the selected covered individual and then its employee, since the employee's
        /// result can depend on its covered individuals; the covered-individual error flag is reset
        /// even when nothing is selected.
        /// </summary>
        private void validateSelectedCoveredIndividual()
        {
            if (WindowVm.SelectedCoveredIndividual != null)
            {
                ValidationManager.Instance.ValidateCoveredIndividualData(WindowVm.CompanyVm.Company,
                                                                         WindowVm.SelectedEmployee.Employee,
                                                                         WindowVm.SelectedCoveredIndividual.CoveredIndividual);
                ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company,
                                                                WindowVm.SelectedEmployee.Employee);
            }

            EmployeeUiShared.ResetSelectedEmployeeHasCoveredIndividualErrors();
        }

        #region UI event handlers

        private void mainControl_Loaded(object sender, RoutedEventArgs e)
        {
            HelpIntegration.HookUiHelp(this, true);
        }

        private void EmployeeColumnSelectDeselectAll_Click(object sender, RoutedEventArgs e)
        {
            // The column picked in the employee grid's column selector names the property to
            // toggle for every employee.
            string propertyName = RadGridViewUtility.GetColumnPath(EmployeeGridColumnManager.Selector.SelectedColumns[0]);
            bool itBegan = false;
            // Only the self-insured column needs confirmation, and only when the first employee's
            // value is true; the toggle then sets it false for all, which takes away every
            // employee's covered individuals.
            if (propertyName == "IsEmployerSponsoredSelfInsured" &&
                (bool)PreparerWindow.Instance.Vm.Employees[0].Entity.Get(propertyName))
            {
                var result = new CoveredIndividualRejectionAlertWindow4 { Owner = PreparerWindow.Instance }.ShowDialog();

                // Closing or cancelling the dialog (null or false) leaves every employee
                // unchanged.
                if (!result.HasValue || !result.Value)
                    return;

                itBegan = true;
            }

            EmployeeUiShared.SelectDeselectAll(propertyName);

            if (itBegan)
            {
                foreach (var employeeVm in WindowVm.Employees)
                {
                    // With change tracking on, rows are marked PermanentDelete rather than
                    // removed, so the deletion can still be recorded; without tracking the list is
                    // simply emptied.
                    if (Entity.IsChangeTrackingEnabled)
                    {
                        foreach (CoveredIndividual covInd in employeeVm.Employee.CoveredIndividuals)
                        {
                            covInd.AcdStatus = AcdStatus.PermanentDelete;
                        }
                    }
                    else
                    {
                        employeeVm.Employee.CoveredIndividuals.Clear();
                    }

                    employeeVm.CoveredIndividualCount = 0;
                }

                EmployeeUiShared.ResetCoveredIndividuals();
                WindowVm.HasCoveredIndividuals = false;
            }
        }

        /// <summary>
        /// Flips the chosen column for every covered individual of the selected employee, using the
        /// inverse of the first row as the new value: if row 0 is true, all rows become false, even
        /// rows that were already false.
        /// </summary>
        private void CoveredIndividualColumnSelectDeselectAll(object sender, RoutedEventArgs e)
        {
            string propertyName = RadGridViewUtility.GetColumnPath(CoveredIndividualGridColumnManager.Selector.SelectedColumns[0]);
            bool value = !(bool)WindowVm.CoveredIndividuals[0].Entity.Get(propertyName);
            foreach (var coveredIndividualVm in WindowVm.CoveredIndividuals)
            {
                coveredIndividualVm.Entity.Set(propertyName, value);
                // Each row is validated right after its change, so the per-row error state matches
                // the new value before the employee is checked.
                AcaSupport.ValidationManager.Instance.ValidateCoveredIndividualData(PreparerWindow.Instance.Vm.CompanyVm.Company,
                    PreparerWindow.Instance.Vm.SelectedEmployee.Employee,
                    coveredIndividualVm.CoveredIndividual);
            }
            validateSelectedEmployee();

            EmployeeUiShared.ResetSelectedEmployeeHasCoveredIndividualErrors();
        }

        private void SsnTextbox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Reformats the SSN before validating, so the check sees the dashed form.
            TextBox textBox = (TextBox)sender;
            textBox.Text = formatSsn(textBox.Text);

            validateSelectedEmployee();
        }

        /// <summary>
        /// Does nothing when no employee is selected; otherwise checks the employee against the
        /// company's data.
        /// </summary>
        private void validateSelectedEmployee()
        {
            if (WindowVm.SelectedEmployee == null)
                return;

            ValidationManager.Instance.ValidateEmployeeData(WindowVm.CompanyVm.Company,
                                                                     WindowVm.SelectedEmployee.Employee);
        }

        /// <summary>
        /// Accepts only exactly nine digits once spaces at the ends and dashes are removed; for
        /// example " 123456789 " becomes "123-45-6789", while "12345678" or "12345678A" is returned
        /// unchanged, untrimmed and dashes intact.
        /// </summary>
        private string formatSsn(string ssn)
        {
            string formatted = ssn.Trim().Replace("-", "");
            if (!System.Text.RegularExpressions.Regex.IsMatch(formatted, @"^[0-9]{9}$"))
                return ssn;

            formatted = formatted.Substring(0, 3) + "-" + formatted.Substring(3, 2) + "-" + formatted.Substring(5);
            return formatted;
        }

        private void EmpShareTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox textBox = (TextBox)sender;

            textBox.Text = formatDollars(textBox.Text);

            validateSelectedEmployee();
        }

        /// <summary>
        /// Blank input stays blank and text that will not parse as a decimal is returned trimmed
        /// but otherwise unchanged.
        /// </summary>
        private string formatDollars(string text)
        {
            string formatted = text.Trim();
            if (formatted == "") return formatted;

            decimal money;

            if (!decimal.TryParse(formatted, out money))
                return formatted;

            // Cuts, not rounds, to two decimal places: 12.349 gives 1234.9, truncated to 1234,
            // times 0.01 gives 12.34; a negative value such as -1.239 also moves toward zero, to
            // -1.23.
            money = (decimal.Truncate(money * 100) * 0.01m);
            return money.ToString();
        }

        private void ZipCodeTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            textBox.Text = ZipCodeDataColumn.FormatZipCode(textBox.Text);
            validateSelectedEmployee();
        }

        private void CoveredIndividualsGrid_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            // Marked handled up front so no tooltip shows unless an error with hover text is found
            // below.
            e.Handled = true;

            FrameworkElement fe = (FrameworkElement)sender;
            GridViewCell cell = (GridViewCell)fe.TemplatedParent;
            PreparerWindow.ViewModel.EntityViewModel viewModel = (PreparerWindow.ViewModel.EntityViewModel)cell.DataContext;

            if (viewModel == null)
            {
                // A single space is assigned in place of clearing, so the element keeps a
                // non-empty tooltip value.
                fe.ToolTip = " ";
                return;
            }

            GridViewBoundColumnBase column = cell.DataColumn;
            string property = RadGridViewUtility.GetColumnPath(column);

            // Only errors for this cell's column that belong to the current step or an earlier one
            // count, so checks from later steps do not show yet.
            EntityValidationError firstCurrentError = viewModel.ValidationErrors.FirstOrDefault(err =>
                            err.PropertyName == property &&
                            err.StepIndex <= PreparerWindow.Instance.Vm.CurrentStep.StepIndex);

            if (firstCurrentError == null)
            {
                fe.ToolTip = " ";
                return;
            }

            // An error with empty hover text still suppresses the tooltip, because Handled stays
            // true.
            if (!string.IsNullOrEmpty(firstCurrentError.HoverText))
            {
                e.Handled = false;
                fe.ToolTip = firstCurrentError.HoverText;
            }
        }

        private void coveredIndividualsGrid_BeginningEdit(object sender, GridViewBeginningEditRoutedEventArgs e)
        {
            // Clears the employee grid's column selection so its select-all action is not left
            // aimed at a column while a covered-individual cell is edited.
            EmployeeGridColumnManager.Selector.SelectedColumns.Clear();

            PreparerWindow.ViewModel.CoveredIndividualViewModel coveredIndividualViewModel =
                (PreparerWindow.ViewModel.CoveredIndividualViewModel)((FrameworkElement)e.Cell).DataContext;

            // The row standing for the employee themself keeps its identity fields read-only here;
            // cancelling the edit leaves SSN, birth date and name parts as they are, while other
            // columns stay editable.
            if (CoveredIndividual(coveredIndividualViewModel.CoveredIndividual).IsEmployee)
            {
                string columnName = RadGridViewUtility.GetColumnPath(e.Cell.DataColumn);
                if (columnName == "Ssn" ||
                    columnName == "Dob" ||
                    columnName == "FirstName" ||
                    columnName == "MiddleName" ||
                    columnName == "LastName" ||
                    columnName == "Suffix")
                {
                    e.Cancel = true;
                    return;
                }
            }
        }

        private void DefaultEmployeeTextbox_LostFocus(object sender, RoutedEventArgs e)
        {
            validateSelectedEmployee();
        }

        private void DefaultEmployeeCombobox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            validateSelectedEmployee();
        }

        private void EmployeeControl_Revalidate(object sender, RoutedEventArgs e)
        {
            // Skipped while setSelectedEmployee is switching rows, so bindings refreshed by the
            // switch do not trigger validation on the way.
            if (m_isResettingSelectedEmployee)
                return;

            validateSelectedEmployee();
        }

        private void EmployeeRowDeleteMultiple_Click(object sender, RoutedEventArgs e)
        {
            RemoveMultipleEmployees();
        }

        public void HandleMenu(MenuItem menu)
        {
        }

        public void RemoveMultipleEmployees()
        {
            // Bulk removal is not offered in correction mode.
            if (WindowVm.IsCorrectionMode)
                return;

            new RemoveMultipleEmployeesWindow { Owner = PreparerWindow.Instance }.ShowDialog(m_acaDoc.Company);

            // Setting each grid's DataContext to null and back makes the bindings read the
            // employee list again after the dialog may have removed rows.
            object dataContext = leftGrid.DataContext;
            leftGrid.DataContext = null;
            leftGrid.DataContext = dataContext;
            rightGrid.DataContext = null;
            rightGrid.DataContext = dataContext;
        }

        public void RemoveMultipleCoveredIndividuals()
        {
            if (WindowVm.IsCorrectionMode)
                return;

            // Needs a selected employee, since the dialog works on that employee's covered
            // individuals; the grid is rebuilt afterwards.
            new RemoveMultipleCoveredIndividualsWindow { Owner = PreparerWindow.Instance }.ShowDialog(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);

            EmployeeUiShared.ResetCoveredIndividuals();
        }

        private void CoveredIndividualRowDeleteMultiple_Click(object sender, RoutedEventArgs e)
        {
            if (WindowVm.IsCorrectionMode)
                return;

            new RemoveMultipleCoveredIndividualsWindow { Owner = PreparerWindow.Instance }.ShowDialog(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);

            EmployeeUiShared.ResetCoveredIndividuals();
        }

        private void EmployeeRowInsertMultiple_Click(object sender, RoutedEventArgs e)
        {
            AddMultipleEmployees();
        }

        public void AddMultipleEmployees()
        {
            int count = 0;
            // The dialog reports through the ref argument how many employees to add and returns
            // false if the user cancels.
            if (!new AddMultipleEmployeesWindow { Owner = PreparerWindow.Instance }.ShowDialog(ref count))
                return;

            PreparerWindow.ViewModel.EmployeeViewModel firstEmployee = null;
            for (int i = 0; i < count; i++)
            {
                PreparerWindow.ViewModel.EmployeeViewModel employeeViewModel = addEmployee();
                // Keeps the first new row so the grid scrolls to the start of the added block, not
                // its end.
                if (i == 0)
                {
                    firstEmployee = employeeViewModel;
                }
            }

            leftGrid.ScrollIntoView(firstEmployee);

            // Switches to the entry tab and puts the cursor in the SSN box so the user can start
            // typing the first new employee.
            tabControl.SelectedItem = employeeEntryTab;

            ssnTextbox.Focus();
        }

        public void AddMultipleCoveredIndividuals()
        {
            int count = 0;
            // Same flow as AddMultipleEmployees, but adds to the selected employee and opens the
            // covered-individuals tab.
            if (!new AddMultipleCoveredIndividualsWindow { Owner = PreparerWindow.Instance }.ShowDialog(ref count))
                return;

            PreparerWindow.ViewModel.CoveredIndividualViewModel firstCoveredIndividual = null;
            for (int i = 0; i < count; i++)
            {
                PreparerWindow.ViewModel.CoveredIndividualViewModel coveredIndividualViewModel = addCoveredIndividual();
                if (i == 0)
                {
                    firstCoveredIndividual = coveredIndividualViewModel;
                }
            }

            coveredIndividualsGrid.ScrollIntoView(firstCoveredIndividual);

            tabControl.SelectedItem = coveredIndividualsTab;
        }

        private void CoveredIndividualRowAddMultiple_Click(object sender, RoutedEventArgs e)
        {
            AddMultipleCoveredIndividuals();
        }

        /// <summary>
        /// Sets the given employee vm as the one selected in the grid.
        /// </summary>
        /// <param name="employeeVm"></param>
        private void setSelectedEmployee(PreparerWindow.ViewModel.EmployeeViewModel employeeVm)
        {
            // The earlier flag value is saved and put back, not cleared, so a call made while
            // another reset is running does not end that reset too soon.
            bool wasIgnore = m_isResettingSelectedEmployee;
            m_isResettingSelectedEmployee = true;

            leftGrid.SelectedItem = employeeVm;
            WindowVm.SelectedEmployee = employeeVm;

            // Rebuilds the covered-individual list for the new selection while the flag still
            // blocks the handlers.
            EmployeeUiShared.ResetCoveredIndividuals();

            m_isResettingSelectedEmployee = wasIgnore;
        }

        private void SelfInsuredCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (m_isResettingSelectedEmployee)
                return;

            // Without change tracking the special covered-individual behaviour for a self-insured
            // employee is applied right away; with tracking it is not applied here.
            if (!Entity.IsChangeTrackingEnabled)
            {
                EmployeeUiShared.ApplySpecialCoveredIndividualBehavior(WindowVm.SelectedEmployee, true);
            }

            validateSelectedEmployee();
        }

        private void SelfInsuredCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (m_isResettingSelectedEmployee)
                return;

            // Looks for a covered individual still in force whose SSN, with dashes removed and
            // null read as empty, differs from the employee's; for example "123-45-6789" and
            // "123456789" count as the same person, so such a row alone does not trigger the
            // prompt.
            if (WindowVm.SelectedEmployee.Employee.CoveredIndividuals.Any(ci =>
                (CoveredIndividual(ci).Ssn ?? "").Replace("-", "") != (Employee(WindowVm.SelectedEmployee.Employee).Ssn ?? "").Replace("-", "") &&
                ci.AcdStatus != AcdStatus.PermanentDelete &&
                ci.AcdStatus != AcdStatus.TestPermanentDelete))
            {
                var result = new CoveredIndividualRejectionAlertWindow3 { Owner = PreparerWindow.Instance }.ShowDialog();
                if (result.HasValue && result.Value)
                {
                    // On confirmation every covered individual is deleted, marked PermanentDelete
                    // under change tracking or else cleared, and the counts and flags are zeroed.
                    if (Entity.IsChangeTrackingEnabled)
                    {
                        foreach (CoveredIndividual covInd in WindowVm.SelectedEmployee.Employee.CoveredIndividuals)
                        {
                            covInd.AcdStatus = AcdStatus.PermanentDelete;
                        }
                    }
                    else
                    {
                        WindowVm.SelectedEmployee.Employee.CoveredIndividuals.Clear();
                    }

                    WindowVm.SelectedEmployee.CoveredIndividualCount = 0;
                    PreparerWindow.Instance.Vm.HasCoveredIndividuals = false;

                    WindowVm.CoveredIndividuals.Clear();
                    EmployeeUiShared.ResetCoveredIndividuals();
                }
                else
                {
                    // Declining puts the self-insured flag back on the model, undoing the uncheck.
                    Employee(WindowVm.SelectedEmployee.Employee).IsEmployerSponsoredSelfInsured = true;
                }
            }
            else if (!Entity.IsChangeTrackingEnabled)
            {
                EmployeeUiShared.ApplySpecialCoveredIndividualBehavior(WindowVm.SelectedEmployee, false);
            }

            validateSelectedEmployee();
        }

        private void handleEmployeeEntryDestinationStatesChecksChanged(object sender, WpfCollectionSelectors.Support.CustomControls.CheckableListComboBox.ChecksChangedEventArgs e)
        {
            // Acts only while the drop-down is open, so loading saved states into the control does
            // not count as a user edit.
            if (WindowVm?.SelectedEmployee?.Entity == null || 
                !clcbEmployeeEntry_DestinationStates.IsDropDownOpen)
                return;

            // The whole selection is saved as one string first, then each changed state is logged
            // one by one as an addition or a removal.
            WindowVm.SelectedEmployee.Entity.Set("DestinationState", clcbEmployeeEntry_DestinationStates.GetSaveString());
            foreach (var item in e.CheckItems)
            {
                if (item.NewValue ?? false)
                {
                    SessionEdits.AddEmployeeDestinationState(WindowVm.SelectedEmployee.Entity, ((DestinationStateData)item.CheckItem).DestinationStateCode);
                }
                else
                {
                    SessionEdits.RemoveEmployeeDestinationState(WindowVm.SelectedEmployee.Entity, ((DestinationStateData)item.CheckItem).DestinationStateCode);
                }

                // Destination state is validated again after each changed item.
                ValidationManager.Instance.ValidateSpecificEmployeeData(
                                        "DestinationState",
                                        PreparerWindow.Instance.Vm.CompanyVm.Company,
                                        (AcaSupport.F1095C.Y2021.Employee)WindowVm.SelectedEmployee.Entity,
                                        true);
            }
        }

        private void ClcbEmployeeEntry_DestinationStates_ItemsSourceChanged(System.Windows.DependencyPropertyChangedEventArgs obj)
        {
            CheckableListComboBoxHelpers.UpdateClcbItemsIsEnabledBindings(clcbEmployeeEntry_DestinationStates);
        }

        private void ClcbEmployeeEntry_DestinationStates_DropDownOpened(object sender, EventArgs e)
        {
            CheckableListComboBoxHelpers.UpdateClcbItemsIsEnabledBindings(clcbEmployeeEntry_DestinationStates);
            // Removing before adding keeps one subscription even if the drop-down opens twice
            // without closing.
            clcbEmployeeEntry_DestinationStates.ChecksChanged -= handleEmployeeEntryDestinationStatesChecksChanged;
            clcbEmployeeEntry_DestinationStates.ChecksChanged += handleEmployeeEntryDestinationStatesChecksChanged;
        }

        private void ClcbEmployeeEntry_DestinationStates_DropDownClosed(object sender, EventArgs e)
        {
            clcbEmployeeEntry_DestinationStates.ChecksChanged -= handleEmployeeEntryDestinationStatesChecksChanged;
        }

        private void updateEmployeeEntryDestinationStatesControl()
        {
            if (WindowVm?.SelectedEmployee?.Entity == null)
                return;

            // Clears the control and reloads it from the employee's saved string; each known state
            // is paired with whether it may be enabled, so states that cannot be enabled appear
            // but stay disabled.
            string destinationStateString = (string)WindowVm.SelectedEmployee.Entity.Get("DestinationState");
            clcbEmployeeEntry_DestinationStates.ResetEntries();
            clcbEmployeeEntry_DestinationStates.TryLoadFromSaveString(destinationStateString,
                allStateDict: ListManager.Instance.Lists["DestinationStates"]
                .ToDictionary(d => d, d => DecisionTreeToStateControlEnabledStatusHelpers.GetCanEnableStateControl(d)));
        }

        private void EmployeeEntryTab_Loaded(object sender, RoutedEventArgs e)
        {
            if (WindowVm?.SelectedEmployee?.Entity == null)
                return;

            // Loads the selected employee's saved states once the tab appears, with the same
            // enable map as the update method but without clearing entries first.
            clcbEmployeeEntry_DestinationStates.LoadFromSaveString((string)WindowVm.SelectedEmployee.Entity.Get("DestinationState"),
                allStateDict: ListManager.Instance.Lists["DestinationStates"]
                .ToDictionary(d => d, d => DecisionTreeToStateControlEnabledStatusHelpers.GetCanEnableStateControl(d)));
        }

        #endregion
    }
}
