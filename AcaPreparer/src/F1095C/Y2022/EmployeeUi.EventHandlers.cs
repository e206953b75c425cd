/*
 * Event handlers for the employee and covered-individual editing screens. Losing focus on an SSN,
 * dollar or ZIP box rewrites the text into a standard form and then revalidates the selected
 * employee. Select/deselect-all on a grid column flips a boolean field across every row and
 * revalidates. Turning off self-insured coverage can empty the covered-individual list after the
 * user confirms. With change tracking on, covered individuals are marked for deletion instead of
 * removed. The m_isResettingSelectedEmployee flag mutes revalidation and checkbox side effects
 * while setSelectedEmployee swaps the selection. The destination-state combo box handles check
 * changes only while its drop-down is open.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

using Bratalin.Environment;

using AcaPreparer.Y2022;
using AcaPreparer.F1095C.Y2023;

using AcaSupport;
using AcaSupport.Prototypes;
using AcaSupport.F1095C.Y2022;

using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using WpfCollectionSelectors.Support.CustomControls;
using IcListManager = AcaSupport.ListManager;

namespace AcaPreparer.F1095C.Y2022
{
    public partial class EmployeeUi : UserControl, IProcessStepUiNew, IEmployeeEditor
    {
        /// <summary>
        /// Validates the selected covered individual, then the employee that owns it. A selected
        /// covered individual is assumed to have a selected employee. The error-flag reset runs
        /// even when nothing is selected, so a stale error marker is cleared either way.
        /// </summary>
        private void validateSelectedCoveredIndividual()
        {
            if (WindowVm.SelectedCoveredIndividual != null)
            {
                ValidationManager.Instance.ValidateCoveredIndividualData(
                                    WindowVm.CompanyVm.Company,
                                    WindowVm.SelectedEmployee.Employee,
                                    WindowVm.SelectedCoveredIndividual.CoveredIndividual);

                ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);
            }

            EmployeeUiShared.ResetSelectedEmployeeHasCoveredIndividualErrors();
        }

        private void mainControl_Loaded(object sender, RoutedEventArgs e)
        {
            HelpIntegration.HookUiHelp(this, true);
        }

        private void EmployeeColumnSelectDeselectAll_Click(object sender, RoutedEventArgs e)
        {
            // Only the first selected column is used to pick the field to toggle; any other
            // selected columns are ignored.
            var columnPath = RadGridViewUtility.GetColumnPath(EmployeeGridColumnManager.Selector.SelectedColumns[0]);

            bool affectsCoveredIndividualsGrid = false;
            // Turning the self-insured column off for every employee empties their
            // covered-individual lists, so the user must confirm first. The first employee's
            // current value is taken as the state being flipped.
            if (columnPath == "IsEmployerSponsoredSelfInsured" &&
                (bool)PreparerWindow.Instance.Vm.Employees[0].Entity.Get(columnPath))
            {
                var window = new CoveredIndividualRejectionAlertWindow4 { Owner = PreparerWindow.Instance };
                bool? dialogResult = window.ShowDialog();
                // Closing the dialog gives a null result, which counts as a cancel just like a
                // false result; nothing is changed.
                if (!dialogResult.HasValue || !dialogResult.Value)
                {
                    return;
                }

                affectsCoveredIndividualsGrid = true;
            }

            EmployeeUiShared.SelectDeselectAll(columnPath);

            if (affectsCoveredIndividualsGrid)
            {
                foreach (var employeeVm in WindowVm.Employees)
                {
                    // With change tracking on, rows are kept but marked for deletion so the
                    // removal can be recorded; without it they are removed outright. The displayed
                    // count drops to zero in both cases.
                    if (Entity.IsChangeTrackingEnabled)
                    {
                        foreach (var coveredIndividual in employeeVm.Employee.CoveredIndividuals)
                        {
                            coveredIndividual.AcdStatus = AcdStatus.Deletion;
                        }
                    }
                    else
                    {
                        employeeVm.Employee.CoveredIndividuals.Clear();
                    }

                    employeeVm.CoveredIndividualCount = 0;
                }

                // Rebuilds the covered-individual grid after the underlying lists were emptied.
                EmployeeUiShared.ResetCoveredIndividuals(false /* isSwitchingCompany */);

                WindowVm.HasCoveredIndividuals = false;
            }
        }

        private void CoveredIndividualColumnSelectDeselectAll(object sender, RoutedEventArgs e)
        {
            var selectedColumns = CoveredIndividualGridColumnManager.Selector.SelectedColumns;
            var columnPath = RadGridViewUtility.GetColumnPath(selectedColumns[0]);

            // The first row's value decides the result: every row gets its negation. For example,
            // if the first row is true, all rows become false, including rows that were already
            // false. At least one row must exist.
            var firstEntity = WindowVm.CoveredIndividuals[0].Entity;
            object checkBoxValue = firstEntity.Get(columnPath);

            foreach (PreparerWindow.ViewModel.CoveredIndividualViewModel viewModel in WindowVm.CoveredIndividuals)
            {
                // The cast assumes the chosen column is bound to a boolean field.
                viewModel.Entity.Set(columnPath, !(bool)checkBoxValue);

                ValidationManager.Instance.ValidateCoveredIndividualData(
                    PreparerWindow.Instance.Vm.CompanyVm.Company,
                    PreparerWindow.Instance.Vm.SelectedEmployee.Employee,
                    viewModel.CoveredIndividual);
            }

            // The owning employee is revalidated after its covered individuals, because their
            // changed data can affect the employee's errors.
            validateSelectedEmployee();

            EmployeeUiShared.ResetSelectedEmployeeHasCoveredIndividualErrors();
        }

        private void SsnTextbox_LostFocus(object sender, RoutedEventArgs e)
        {
            var ssnTextbox = (TextBox)sender;
            ssnTextbox.Text = formatSsn(ssnTextbox.Text);

            validateSelectedEmployee();
        }
        private void validateSelectedEmployee()
        {
            if (WindowVm.SelectedEmployee == null)
            {
                return;
            }

            ValidationManager.Instance.ValidateEmployeeData(WindowVm.CompanyVm.Company, WindowVm.SelectedEmployee.Employee);
        }

        /// <summary>
        /// Normalizes a nine-digit SSN to the dashed form. "123456789" and " 123-45-6789 " both
        /// become "123-45-6789". Any input that is not exactly nine ASCII digits after trimming and
        /// removing dashes, such as "12345678" or "12-AB", is returned unchanged, surrounding
        /// spaces included.
        /// </summary>
        private string formatSsn(string ssn)
        {
            string unformattedSsn = ssn.Trim().Replace("-", "");

            bool isValidNineDigitSsn = Regex.IsMatch(unformattedSsn, "^[0-9]{9}$");
            if (!isValidNineDigitSsn)
            {
                return ssn;
            }

            // Splits the digits 3-2-4. For "123456789" the pieces are "123", "45" and "6789".
            unformattedSsn = unformattedSsn.Substring(0, 3) + "-" + unformattedSsn.Substring(3, 2) + "-" + unformattedSsn.Substring(5);

            return unformattedSsn;
        }

        private void EmpShareTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            var empShareTextBox = (TextBox)sender;
            empShareTextBox.Text = formatDollars(empShareTextBox.Text);

            validateSelectedEmployee();
        }

        /// <summary>
        /// Blank input becomes an empty string, and text that does not parse as a decimal comes
        /// back trimmed but otherwise unchanged. A valid amount is cut down to whole cents.
        /// </summary>
        private string formatDollars(string text)
        {
            string trimmedText = text.Trim();
            if (trimmedText == "")
                return trimmedText;

            decimal dollarAmount;
            if (!decimal.TryParse(trimmedText, out dollarAmount))
                return trimmedText;

            // Truncates toward zero rather than rounding. For 12.349 the steps are 1234.9, then
            // 1234, then 12.34. For -1.239 the result is -1.23. Multiplying by 0.01m gives the
            // result two decimal places, so "5" is shown as 5.00.
            dollarAmount = decimal.Truncate(dollarAmount * 100) * 0.01m;
            return dollarAmount.ToString();
        }

        private void ZipCodeTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            var zipCodeTextBox = (TextBox)sender;
            zipCodeTextBox.Text = ZipCodeDataColumn.FormatZipCode(zipCodeTextBox.Text);

            validateSelectedEmployee();
        }

        /// <summary>
        /// Marks the event handled, which stops the tooltip from showing. Only a cell with an error
        /// that has hover text lets it open again.
        /// </summary>
        private void CoveredIndividualsGrid_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            e.Handled = true;

            var toolTip = (FrameworkElement)sender;
            var cell = (GridViewCell)toolTip.TemplatedParent;
            var viewModel = (PreparerWindow.ViewModel.EntityViewModel)((FrameworkElement)cell).DataContext;
            if (viewModel == null)
            {
                // Overwrites any earlier error text so an old message is not shown for a row
                // without a view model.
                toolTip.ToolTip = " ";
                return;
            }

            GridViewBoundColumnBase column = cell.DataColumn;
            string property = RadGridViewUtility.GetColumnPath(column);
            // Only errors from the current step or earlier count, and the first match for this
            // column's property wins.
            EntityValidationError firstError = viewModel.ValidationErrors.FirstOrDefault(err => err.PropertyName == property &&
                                                                                    err.StepIndex <= PreparerWindow.Instance.Vm.CurrentStep.StepIndex);
            if (firstError == null)
            {
                toolTip.ToolTip = " ";
                return;
            }

            if (!String.IsNullOrEmpty(firstError.HoverText))
            {
                e.Handled = false;
                toolTip.ToolTip = firstError.HoverText;
            }
        }

        /// <summary>
        /// Starting an edit in the covered-individual grid clears the employee grid's column
        /// selection.
        /// </summary>
        private void coveredIndividualsGrid_BeginningEdit(object sender, GridViewBeginningEditRoutedEventArgs e)
        {
            EmployeeGridColumnManager.Selector.SelectedColumns.Clear();

            var viewModel = (PreparerWindow.ViewModel.CoveredIndividualViewModel)((FrameworkElement)e.Cell).DataContext;
            // For the row that stands for the employee, identity fields cannot be edited here. The
            // match is by exact column path, so renaming a bound property would remove it from
            // this list.
            if (AsCoveredIndividual(viewModel.CoveredIndividual).IsEmployee)
            {
                string columnPath = RadGridViewUtility.GetColumnPath(e.Cell.DataColumn);
                switch (columnPath)
                {
                    case "Ssn":
                    case "Dob":
                    case "FirstName":
                    case "MiddleName":
                    case "LastName":
                    case "Suffix":
                        e.Cancel = true;
                        break;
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

        /// <summary>
        /// Skipped while setSelectedEmployee is switching rows, so bindings refreshing for the new
        /// employee do not trigger validation.
        /// </summary>
        private void EmployeeControl_Revalidate(object sender, RoutedEventArgs e)
        {
            if (m_isResettingSelectedEmployee)
            {
                return;
            }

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
            // Removals are not allowed in correction mode.
            if (WindowVm.IsCorrectionMode)
            {
                return;
            }

            var window = new RemoveMultipleEmployeesWindow { Owner = PreparerWindow.Instance };
            window.ShowDialog(m_acaDoc.Company);

            // Setting the DataContext to null and back makes both grids rebind, so employees
            // removed by the dialog drop out of view.
            object datacontext = leftGrid.DataContext;
            leftGrid.DataContext = null;
            leftGrid.DataContext = datacontext;
            rightGrid.DataContext = null;
            rightGrid.DataContext = datacontext;
        }

        /// <summary>
        /// Does nothing in correction mode. Otherwise the dialog acts on the selected employee, and
        /// the grid is rebuilt afterwards.
        /// </summary>
        public void RemoveMultipleCoveredIndividuals()
        {
            if (WindowVm.IsCorrectionMode)
            {
                return;
            }

            var window = new RemoveMultipleCoveredIndividualsWindow { Owner = PreparerWindow.Instance };
            window.ShowDialog(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);

            EmployeeUiShared.ResetCoveredIndividuals(false /* isSwitchingCompany */);
        }

        private void CoveredIndividualRowDeleteMultiple_Click(object sender, RoutedEventArgs e)
        {
            if (WindowVm.IsCorrectionMode)
            {
                return;
            }

            var window = new RemoveMultipleCoveredIndividualsWindow { Owner = PreparerWindow.Instance };
            window.ShowDialog(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);

            EmployeeUiShared.ResetCoveredIndividuals(false /* isSwitchingCompany */);
        }

        private void EmployeeRowInsertMultiple_Click(object sender, RoutedEventArgs e)
        {
            AddMultipleEmployees();
        }

        /// <summary>
        /// The dialog supplies the number of rows through count; a false result means nothing is
        /// added.
        /// </summary>
        public void AddMultipleEmployees()
        {
            int count = 0;

            var window = new AddMultipleEmployeesWindow { Owner = PreparerWindow.Instance };
            if (!window.ShowDialog(ref count))
            {
                return;
            }

            PreparerWindow.ViewModel.EmployeeViewModel firstEmployeeVm = null;
            for (int i = 0; i < count; i++)
            {
                PreparerWindow.ViewModel.EmployeeViewModel employeeVm = addEmployee();
                if (i == 0)
                {
                    firstEmployeeVm = employeeVm;
                }
            }

            // Scrolls to the first new employee, then opens the entry tab with focus on the SSN
            // box so typing can start at once.
            leftGrid.ScrollIntoView(firstEmployeeVm);

            tabControl.SelectedItem = employeeEntryTab;
            ssnTextbox.Focus();
        }

        /// <summary>
        /// Adds the number of covered individuals requested in the dialog to the selected employee,
        /// scrolls to the first new row and opens the covered-individuals tab.
        /// </summary>
        public void AddMultipleCoveredIndividuals()
        {
            int count = 0;

            var window = new AddMultipleCoveredIndividualsWindow { Owner = PreparerWindow.Instance };
            if (!window.ShowDialog(ref count))
            {
                return;
            }

            PreparerWindow.ViewModel.CoveredIndividualViewModel firstCiViewModel = null;
            for (int i = 0; i < count; i++)
            {
                PreparerWindow.ViewModel.CoveredIndividualViewModel ciViewModel = addCoveredIndividual();
                if (i == 0)
                {
                    firstCiViewModel = ciViewModel;
                }
            }

            coveredIndividualsGrid.ScrollIntoView(firstCiViewModel);

            tabControl.SelectedItem = coveredIndividualsTab;
        }

        private void CoveredIndividualRowAddMultiple_Click(object sender, RoutedEventArgs e)
        {
            AddMultipleCoveredIndividuals();
        }

        /// <summary>
        /// Saves the old flag value and restores it instead of setting it to false, so a nested
        /// call does not end an outer call's suppression early. The grid selection is set before
        /// the view model, and the covered-individual list is rebuilt while handlers are still
        /// muted.
        /// </summary>
        private void setSelectedEmployee(PreparerWindow.ViewModel.EmployeeViewModel employeeVm)
        {
            bool oldIsResettingSelectedEmployee = m_isResettingSelectedEmployee;
            m_isResettingSelectedEmployee = true;
            leftGrid.SelectedItem = employeeVm;
            WindowVm.SelectedEmployee = employeeVm;
            EmployeeUiShared.ResetCoveredIndividuals(false /* isSwitchingCompany */);
            m_isResettingSelectedEmployee = oldIsResettingSelectedEmployee;
        }

        private void SelfInsuredCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (m_isResettingSelectedEmployee)
            {
                return;
            }
            
			// The special covered-individual behaviour is applied only when change tracking is
			// off.
			if (!Entity.IsChangeTrackingEnabled)
			{
				EmployeeUiShared.ApplySpecialCoveredIndividualBehavior(WindowVm.SelectedEmployee, /* isSelfInsured: */ true);
			}

            validateSelectedEmployee();
        }

        private void SelfInsuredCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (m_isResettingSelectedEmployee)
            {
                return;
            }

            // Counts covered individuals other than the employee: rows whose SSN without dashes
            // differs from the employee's. Rows marked for deletion or being edited are not
            // counted. Null SSNs count as empty. For example, an employee with "123-45-6789" and a
            // row with "123456789" is the employee's own row, not another person.
            bool hasOtherCoveredIndividuals = WindowVm.SelectedEmployee.Employee.CoveredIndividuals.Any(ci => (AsCoveredIndividual(ci).Ssn ?? "").Replace("-", "") != (AsEmployee(WindowVm.SelectedEmployee.Employee).Ssn ?? "").Replace("-", "") && ci.AcdStatus != AcdStatus.Deletion && ci.AcdStatus != AcdStatus.Editing);
            if (hasOtherCoveredIndividuals)
            {
                var window = new CoveredIndividualRejectionAlertWindow3 { Owner = PreparerWindow.Instance };
                bool? dialogResult = window.ShowDialog();
                // On confirmation, every covered individual is dropped, including the employee's
                // own row, and the shared counters and grid are reset.
                if (dialogResult.HasValue && dialogResult.Value)
                {
                    if (Entity.IsChangeTrackingEnabled)
                    {
                        foreach (var coveredIndividual in WindowVm.SelectedEmployee.Employee.CoveredIndividuals)
                        {
                            coveredIndividual.AcdStatus = AcdStatus.Deletion;
                        }
                    }
                    else
                    {
                        WindowVm.SelectedEmployee.Employee.CoveredIndividuals.Clear();
                    }
                    WindowVm.SelectedEmployee.CoveredIndividualCount = 0;
                    PreparerWindow.Instance.Vm.HasCoveredIndividuals = false;

                    WindowVm.CoveredIndividuals.Clear();
                    EmployeeUiShared.ResetCoveredIndividuals(false /* isSwitchingCompany */);
                }
                else
                {
                    // On cancel, the self-insured flag is set back to true, which undoes the
                    // uncheck.
                    AsEmployee(WindowVm.SelectedEmployee.Employee).IsEmployerSponsoredSelfInsured = true;
                }
            }
            else 
			if (!Entity.IsChangeTrackingEnabled)
			{
				// When there are no other covered individuals and change tracking is off, the
				// non-self-insured behaviour is applied directly without asking the user.
				EmployeeUiShared.ApplySpecialCoveredIndividualBehavior(WindowVm.SelectedEmployee, /* isSelfInsured: */ false);
			}

            validateSelectedEmployee();
        }

        private void handleEmployeeEntryDestinationStatesChecksChanged(object sender, CheckableListComboBox.ChecksChangedEventArgs e)
        {
            // Changes are ignored unless the drop-down is open, so loading check states into the
            // control does not write them back.
            if (WindowVm?.SelectedEmployee?.Entity == null ||
                !clcbEmployeeEntry_DestinationStates.IsDropDownOpen)
                return;
            

            // Stores the whole checked set as one string. Each changed item is then recorded in
            // the session edits as added or removed, and the field is revalidated.
            WindowVm.SelectedEmployee.Entity.Set("DestinationState",
                clcbEmployeeEntry_DestinationStates.GetSaveString(ListComboBoxItemData.SaveDataStyles.State));

            foreach (CheckableListComboBox.ChangedCheckData changedCheckItem in e.CheckItems)
            {
                if (changedCheckItem.NewValue != null && changedCheckItem.NewValue.Value)
                    SessionEdits.AddEmployeeDestinationState(WindowVm.SelectedEmployee.Entity,
                        ((DestinationStateData)changedCheckItem.CheckItem).DestinationStateCode);
                else
                    SessionEdits.RemoveEmployeeDestinationState(WindowVm.SelectedEmployee.Entity,
                        ((DestinationStateData)changedCheckItem.CheckItem).DestinationStateCode);

                ValidationManager.Instance.ValidateSpecificEmployeeData("DestinationState",
                    PreparerWindow.Instance.Vm.CompanyVm.Company,
                    WindowVm.SelectedEmployee.Employee, true);
            }
        }

        private void ClcbEmployeeEntry_DestinationStates_ItemsSourceChanged(DependencyPropertyChangedEventArgs obj)
        {
            CheckableListComboBoxHelpers.UpdateClcbItemsIsEnabledBindings(clcbEmployeeEntry_DestinationStates);
        }

        private void ClcbEmployeeEntry_DestinationStates_DropDownOpened(object sender, EventArgs e)
        {
            CheckableListComboBoxHelpers.UpdateClcbItemsIsEnabledBindings(clcbEmployeeEntry_DestinationStates);

            // Pull a potentially stray event handler add so we don't accidentally double-add
            clcbEmployeeEntry_DestinationStates.ChecksChanged -= handleEmployeeEntryDestinationStatesChecksChanged;
            // This subscription lasts only while the drop-down is open; it is removed again when
            // the drop-down closes.
            clcbEmployeeEntry_DestinationStates.ChecksChanged += handleEmployeeEntryDestinationStatesChecksChanged;
        }

        private void ClcbEmployeeEntry_DestinationStates_DropDownClosed(object sender, EventArgs e)
        {
            clcbEmployeeEntry_DestinationStates.ChecksChanged -= handleEmployeeEntryDestinationStatesChecksChanged;
        }

        /// <summary>
        /// Clears the control and reloads its checks from the stored string. Each available state
        /// is mapped to whether its check can be enabled. State entries must be distinct, since
        /// ToDictionary throws on a duplicate key.
        /// </summary>
        private void updateEmployeeEntryDestinationStatesControl()
        {
            if (WindowVm?.SelectedEmployee?.Entity == null)
                return;

            string dataStateString = (string)WindowVm.SelectedEmployee.Entity.Get("DestinationState");

            clcbEmployeeEntry_DestinationStates.ResetEntries();
            clcbEmployeeEntry_DestinationStates.TryLoadFromSaveString(dataStateString,
                ListComboBoxItemData.SaveDataStyles.State,
                IcListManager.Instance.Lists["DestinationStates"].ToDictionary(d => d, d =>
                    DecisionTreeToStateControlEnabledStatusHelpers.GetCanEnableStateControl(d)));
        }

        /// <summary>
        /// Loads the stored destination states into the control when the entry tab loads. Unlike
        /// updateEmployeeEntryDestinationStatesControl, it does not reset the entries first.
        /// </summary>
        private void EmployeeEntryTab_Loaded(object sender, RoutedEventArgs e)
        {
            var selectedEmployeeEntity = WindowVm?.SelectedEmployee?.Entity;
            if (selectedEmployeeEntity == null)
                return;

            clcbEmployeeEntry_DestinationStates.LoadFromSaveString((string)selectedEmployeeEntity.Get("DestinationState"),
                ListComboBoxItemData.SaveDataStyles.State,
                IcListManager.Instance.Lists["DestinationStates"].ToDictionary(d => d, d =>
                    DecisionTreeToStateControlEnabledStatusHelpers.GetCanEnableStateControl(d)));
        }
    }
}
