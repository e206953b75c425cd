/*
 * Event handlers and helpers for an employee entry screen. Text-box lost-focus handlers normalize
 * SSN, dollar and ZIP input and then revalidate the selected employee. Grid handlers bulk-toggle a
 * selected column, block identity edits on employee-as-covered-individual rows and show error
 * tooltips. Dialog-driven methods add or remove several employees or covered individuals at once,
 * and the self-insured checkbox handlers reconcile the selected employee's covered individuals.
 * The m_isResettingSelectedEmployee flag, set by setSelectedEmployee, makes revalidation and
 * checkbox handlers skip work during a selection change. The destination-state checks handler is
 * attached only while its drop-down is open.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using AcaPreparer.Y2024;
using AcaPreparer.F1095C.Y2023;
using AcaSupport;
using AcaSupport.F1095C.Y2024;
using EntityA = AcaSupport.F1095C.Y2024.Employee;
using Prototype = AcaSupport.Prototypes.Employee;
using Telerik.Windows.Controls.GridView;
using WpfCollectionSelectors.Support.CustomControls;
using Telerik.Windows.Controls;

namespace AcaPreparer.F1095C.Y2024
{
    public partial class EmployeeUi : UserControl, IProcessStepUiNew, IEmployeeEditor
    {
        #region Private Methods
        //----------------------------------------------------------
        private void validateSelectedCoveredIndividual()
        {
            // The covered individual is validated first and then its employee is revalidated, the
            // latter against m_acaDoc.Company rather than the view model's company; the
            // covered-individual error flag is reset even when nothing is selected.
            if (this.WindowVm.SelectedCoveredIndividual != null)
            {
                ValidationManager.Instance.ValidateCoveredIndividualData(
                    this.WindowVm.CompanyVm.Company,
                    this.WindowVm.SelectedEmployee.Employee,
                    this.WindowVm.SelectedCoveredIndividual.CoveredIndividual);
                ValidationManager.Instance.ValidateEmployeeData(
                    m_acaDoc.Company,
                    this.WindowVm.SelectedEmployee.Employee);
            }

            EmployeeUiShared.ResetSelectedEmployeeHasCoveredIndividualErrors();
        }


        private void mainControl_Loaded(object sender, RoutedEventArgs e)
        {
            HelpIntegration.HookUiHelp(this, true);
        }
        private void EmployeeColumnSelectDeselectAll_Click(object sender, RoutedEventArgs e)
        {
            // Only the first selected column is used, so at least one column must be selected when
            // this runs.
            var columnName = RadGridViewUtility.GetColumnPath(EmployeeGridColumnManager.Selector.SelectedColumns[0]);
            bool resetCoveredIndividuals = false;
            // The first employee's current value stands for the whole column: only when the
            // self-insured column reads true there must the user confirm the rejection alert, and
            // a cancelled or closed dialog (false or null result) aborts before any value changes.
            if (columnName == "IsEmployerSponsoredSelfInsured" && (bool)PreparerWindow.Instance.Vm.Employees[0].Entity.Get(columnName))
            {
                var window = new CoveredIndividualRejectionAlertWindow4
                {
                    Owner = PreparerWindow.Instance
                };
                bool? dialogResult = window.ShowDialog();
                if (!dialogResult.HasValue || dialogResult.Value == false)
                {
                    return;
                }
                resetCoveredIndividuals = true;
            }
            // Covered individuals are dropped only after the column change has been applied, and
            // only when the alert was confirmed.
            EmployeeUiShared.SelectDeselectAll(columnName);
            if (resetCoveredIndividuals)
            {
                foreach (var vm in this.WindowVm.Employees)
                {
                    // With change tracking on, rows are kept but marked Removed so the removal
                    // stays recorded; otherwise the list is emptied outright.
                    if (Entity.IsChangeTrackingEnabled)
                    {
                        foreach (var ci in vm.Employee.CoveredIndividuals)
                            ci.AcdStatus = AcdStatus.Removed;
                    }
                    else vm.Employee.CoveredIndividuals.Clear();
                    vm.CoveredIndividualCount = 0;
                }
                // After the per-employee reset, the covered individual views are refreshed and the
                // window-wide flag is cleared to match the zeroed counts.
                EmployeeUiShared.ResetCoveredIndividuals(false);
                this.WindowVm.HasCoveredIndividuals = false;
            }
        }
        private void CoveredIndividualColumnSelectDeselectAll(object sender, RoutedEventArgs e)
        {
            // The column value must be boolean, and the first covered individual's value decides
            // the new value for all: if row 0 is true, every row becomes false whatever its own
            // value was.
            var columnName = RadGridViewUtility.GetColumnPath(CoveredIndividualGridColumnManager.Selector.SelectedColumns[0]);
            object selectedVal = this.WindowVm.CoveredIndividuals[0].Entity.Get(columnName);
            foreach (var vm in this.WindowVm.CoveredIndividuals)
            {
                vm.Entity.Set(columnName, !(bool)selectedVal);
                // Each row is validated against the currently selected employee, because the
                // covered individual grid lists only that employee's rows.
                ValidationManager.Instance.ValidateCoveredIndividualData(
                    PreparerWindow.Instance.Vm.CompanyVm.Company,
                    PreparerWindow.Instance.Vm.SelectedEmployee.Employee,
                    vm.CoveredIndividual);
            }
            // Once all rows have changed, the employee is revalidated and its covered-individual
            // error flag is reset.
            validateSelectedEmployee();
            EmployeeUiShared.ResetSelectedEmployeeHasCoveredIndividualErrors();
        }
        private void SsnTextbox_LostFocus(object sender, RoutedEventArgs e)
        {
            var textbox = (TextBox)sender;
            textbox.Text = formatSsn(textbox.Text);
            validateSelectedEmployee();
        }
        private void validateSelectedEmployee()
        {
            if (this.WindowVm.SelectedEmployee == null) return;
            ValidationManager.Instance.ValidateEmployeeData(
                this.WindowVm.CompanyVm.Company,
                this.WindowVm.SelectedEmployee.Employee);
        }
        private string formatSsn(string ssn)
        {
            // Trims the text and removes dashes, then reformats exactly nine digits as 3-2-4: "
            // 123456789" and "123-45-6789" both become "123-45-6789"; anything else, such as
            // "12345", is returned unchanged, untrimmed.
            string formatted = ssn.Trim().Replace("-", "");
            if (!Regex.IsMatch(formatted, "^[0-9]{9}$"))
            {
                return ssn;
            }
            formatted = formatted.Substring(0, 3) + "-" + formatted.Substring(3, 2) + "-" + formatted.Substring(5);
            return formatted;
        }
        private void EmpShareTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            var textbox = (TextBox)sender;
            textbox.Text = formatDollars(textbox.Text);
            validateSelectedEmployee();
        }
        private string formatDollars(string text)
        {
            // An empty or unparseable entry is returned trimmed but otherwise as typed, leaving it
            // to validation to flag.
            string formatted = text.Trim();
            if (formatted == "")
            {
                return formatted;
            }
            decimal tmp;
            // decimal.TryParse uses the current culture, so group and decimal separators follow
            // the user's settings.
            if (!decimal.TryParse(formatted, out tmp))
            {
                return formatted;
            }
            // Truncates toward zero to whole cents rather than rounding: 12.349 gives 1234 cents,
            // then 12.34; -1.239 gives -1.23. Multiplying by 0.01m keeps two decimal places, so
            // "5" shows as "5.00".
            tmp = decimal.Truncate(tmp * 100) * 0.01m;
            return tmp.ToString();
        }
        private void ZipCodeTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            var textbox = (TextBox)sender;
            textbox.Text = ZipCodeDataColumn.FormatZipCode(textbox.Text);
            validateSelectedEmployee();
        }

        private void CoveredIndividualsGrid_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            // The tooltip is suppressed by default and released further down only when a matching
            // error has hover text.
            e.Handled = true;
            var fe = (FrameworkElement)sender;
            var cell = (GridViewCell)fe.TemplatedParent;
            var vm = (PreparerWindow.ViewModel.EntityViewModel)cell.DataContext;
            if (vm == null)
            {
                fe.ToolTip = " ";
                return;
            }
            var column = cell.DataColumn;
            var propName = RadGridViewUtility.GetColumnPath(column);
            // Only errors on this cell's column whose step index is at or before the current step
            // count, so errors belonging to later steps are not shown yet.
            var error = vm.ValidationErrors.FirstOrDefault(err => 
                err.PropertyName == propName && 
                err.StepIndex <= PreparerWindow.Instance.Vm.CurrentStep.StepIndex);
            if (error == null)
            {
                fe.ToolTip = " ";
                return;
            }
            if (!String.IsNullOrEmpty(error.HoverText))
            {
                e.Handled = false;
                fe.ToolTip = error.HoverText;
            }
        }

        private void coveredIndividualsGrid_BeginningEdit(object sender, GridViewBeginningEditRoutedEventArgs e)
        {
            // Clears the employee grid's column selection when a covered individual cell starts
            // editing.
            EmployeeGridColumnManager.Selector.SelectedColumns.Clear();
            var vm = (PreparerWindow.ViewModel.CoveredIndividualViewModel)((FrameworkElement)e.Cell).DataContext;

            // For a covered individual row that is the employee, the SSN, birth date and name
            // fields cannot be edited here; every other column stays editable.
            if (AsCoveredIndividual(vm.CoveredIndividual).IsEmployee)
            {
                string prop = RadGridViewUtility.GetColumnPath(e.Cell.DataColumn);
                if (prop == "Ssn" || prop == "Dob" || prop == "FirstName" || prop == "MiddleName" || prop == "LastName" || prop == "Suffix")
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
            // Revalidating the highlighted employee forces all of the control's bindings to evaluate
            // so that the error tooltips appear.

            // The revalidation event will also occur when the Employee screen's selection is changed, 
            // so, during the selection, we want to ignore all revalidation of the previous employee, 
            // who changed or lost some information and caused the revalidation event.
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
        #endregion
        #region Public Methods


        public void HandleMenu(MenuItem menu)
        {
        }
        public void RemoveMultipleEmployees()
        {
            // Bulk removal is blocked in correction mode.
            if (this.WindowVm.IsCorrectionMode)
                return;
            var window = new RemoveMultipleEmployeesWindow
            {
                Owner = PreparerWindow.Instance
            };
            window.ShowDialog(m_acaDoc.Company);

            // When the active window changes data contexts of the grid view, the grid view items
            // forget their validation rule errors.  Forcing the datacontext to update fixes this.
            var tempDataContext = leftGrid.DataContext;
            leftGrid.DataContext = null;
            leftGrid.DataContext = tempDataContext;
            rightGrid.DataContext = null;
            rightGrid.DataContext = tempDataContext;
        }


        public void RemoveMultipleCoveredIndividuals()
        {
            if (this.WindowVm.IsCorrectionMode)
                return;
            var window = new RemoveMultipleCoveredIndividualsWindow
            {
                Owner = PreparerWindow.Instance
            };
            // The dialog works on the selected employee, so one must be selected; the covered
            // individual views are refreshed afterwards.
            window.ShowDialog(m_acaDoc.Company, this.WindowVm.SelectedEmployee.Employee);

            EmployeeUiShared.ResetCoveredIndividuals(false);
        }

        private void CoveredIndividualRowDeleteMultiple_Click(object sender, RoutedEventArgs e)
        {
            // Same flow as RemoveMultipleCoveredIndividuals: blocked in correction mode, dialog
            // for the selected employee, then a refresh.
            if (this.WindowVm.IsCorrectionMode)
                return;
            var window = new RemoveMultipleCoveredIndividualsWindow
            {
                Owner = PreparerWindow.Instance
            };
            window.ShowDialog(m_acaDoc.Company, this.WindowVm.SelectedEmployee.Employee);
            EmployeeUiShared.ResetCoveredIndividuals(false);
        }

        private void EmployeeRowInsertMultiple_Click(object sender, RoutedEventArgs e)
        {
            AddMultipleEmployees();
        }


        public void AddMultipleEmployees()
        {
            int count = 0;
            var window = new AddMultipleEmployeesWindow()
            {
                Owner = PreparerWindow.Instance
            };
            // A false return means the dialog was cancelled and nothing is added; otherwise count
            // holds how many blank employees to create.
            if (!window.ShowDialog(ref count))
            {
                return;
            }
            PreparerWindow.ViewModel.EmployeeViewModel firstNewEmployee = null;
            // Only the first new employee is remembered so the grid can scroll to the start of the
            // added block; the entry tab is then shown and the SSN box focused for typing.
            for (int i = 0; i < count; i++)
            {
                var vm = this.addEmployee();
                if (i == 0)
                {
                    firstNewEmployee = vm;
                }
            }
            leftGrid.ScrollIntoView(firstNewEmployee);
            tabControl.SelectedItem = employeeEntryTab;
            ssnTextbox.Focus();
        }


        public void AddMultipleCoveredIndividuals()
        {
            int count = 0;
            var window = new AddMultipleCoveredIndividualsWindow()
            {
                Owner = PreparerWindow.Instance
            };
            // Same pattern as AddMultipleEmployees: the new covered individuals are added one by
            // one, the grid scrolls to the first, and the covered individuals tab is shown.
            if (!window.ShowDialog(ref count))
            {
                return;
            }
            PreparerWindow.ViewModel.CoveredIndividualViewModel firstCoveredIndividual = null;
            for (int i = 0; i < count; i++)
            {
                var vm = this.addCoveredIndividual();
                if (i == 0)
                {
                    firstCoveredIndividual = vm;
                }
            }
            coveredIndividualsGrid.ScrollIntoView(firstCoveredIndividual);
            tabControl.SelectedItem = coveredIndividualsTab;
        }
        private void CoveredIndividualRowAddMultiple_Click(object sender, RoutedEventArgs e)
        {
            AddMultipleCoveredIndividuals();
        }


        private void setSelectedEmployee(PreparerWindow.ViewModel.EmployeeViewModel employeeVm)
        {
            // The previous flag value is restored instead of being set to false, so a call nested
            // inside another reset keeps the outer reset's true value.
            var previousresettingEmployeeTrackingBool = m_isResettingSelectedEmployee;
            m_isResettingSelectedEmployee = true;
            // While the flag is set, the checkbox and revalidation handlers return early, so
            // loading the new employee's values into the controls is not treated as user edits.
            this.leftGrid.SelectedItem = employeeVm;
            this.WindowVm.SelectedEmployee = employeeVm;
            EmployeeUiShared.ResetCoveredIndividuals(false);
            m_isResettingSelectedEmployee = previousresettingEmployeeTrackingBool;
        }
        private void SelfInsuredCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (m_isResettingSelectedEmployee)
            {
                return;
            }
            // Without change tracking, the special covered-individual behavior for self-insured is
            // applied directly; with change tracking only validation runs.
            if (!Entity.IsChangeTrackingEnabled)
                EmployeeUiShared.ApplySpecialCoveredIndividualBehavior(WindowVm.SelectedEmployee, true);
            validateSelectedEmployee();
        }
        private void SelfInsuredCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (m_isResettingSelectedEmployee)
            {
                return;
            }
            // A warning is needed only if some covered individual has an SSN that differs from the
            // employee's (dashes ignored) and is not already Removed or ExistingToBeRejected; the
            // employee's own row does not count.
            if (WindowVm.SelectedEmployee.Employee.CoveredIndividuals
                .Any(ci => AsCoveredIndividual(ci).Ssn.Replace("-", "") != AsEmployee(WindowVm.SelectedEmployee.Employee).Ssn.Replace("-", "") &&
                           ci.AcdStatus != AcdStatus.Removed && ci.AcdStatus != AcdStatus.ExistingToBeRejected))
            {
                var window = new CoveredIndividualRejectionAlertWindow3
                {
                    Owner = PreparerWindow.Instance
                };
                bool? dialogResult = window.ShowDialog();
                // On confirmation the covered individuals are marked Removed or cleared, and the
                // counts, flags and lists are reset to empty.
                if (dialogResult.HasValue && dialogResult.Value)
                {
                    if (Entity.IsChangeTrackingEnabled)
                    {
                        foreach (var ci in WindowVm.SelectedEmployee.Employee.CoveredIndividuals)
                            ci.AcdStatus = AcdStatus.Removed;
                    }
                    else
                    {
                        WindowVm.SelectedEmployee.Employee.CoveredIndividuals.Clear();
                    }
                    WindowVm.SelectedEmployee.CoveredIndividualCount = 0;
                    PreparerWindow.Instance.Vm.HasCoveredIndividuals = false;
                    WindowVm.CoveredIndividuals.Clear();
                    EmployeeUiShared.ResetCoveredIndividuals(false);
                }
                else
                {
                    // On cancel or close the employee's self-insured flag is restored to true,
                    // undoing the uncheck.
                    AsEmployee(WindowVm.SelectedEmployee.Employee).IsEmployerSponsoredSelfInsured = true;
                }
            }
            else if (!Entity.IsChangeTrackingEnabled)
            {
                EmployeeUiShared.ApplySpecialCoveredIndividualBehavior(WindowVm.SelectedEmployee, false);
            }
            validateSelectedEmployee();
        }

        #endregion

        private void handleEmployeeEntryDestinationStatesChecksChanged(
            object sender, CheckableListComboBox.ChecksChangedEventArgs e)
        {
            // Acts only while the drop-down is open, so check changes made programmatically while
            // it is closed are ignored.
            if (WindowVm?.SelectedEmployee?.Entity is null || !clcbEmployeeEntry_DestinationStates.IsDropDownOpen)
                return;

            // The full selection is stored first as one bracketed, comma-separated string; each
            // changed check is then recorded as a single added or removed state in the session
            // edits.
            WindowVm.SelectedEmployee.Entity.Set("DestinationState",
                clcbEmployeeEntry_DestinationStates.GetSaveString(ListComboBoxItemData.SaveDataStyles.CommasInBrackets));

            foreach (var changedCheck in e.CheckItems)
            {
                if (changedCheck.NewValue ?? false)
                    SessionEdits.AddEmployeeDestinationState(
                        WindowVm.SelectedEmployee.Entity,
                        ((DestinationStateData)changedCheck.CheckItem).DestinationStateCode);
                else
                    SessionEdits.RemoveEmployeeDestinationState(
                        WindowVm.SelectedEmployee.Entity,
                        ((DestinationStateData)changedCheck.CheckItem).DestinationStateCode);

                // Destination-state validation runs once for each changed check, with
                // property-changed notification so the control's error display updates.
                ValidationManager.Instance.ValidateSpecificEmployeeData(
                    "DestinationState", 
                    PreparerWindow.Instance.Vm.CompanyVm.Company, 
                    (Prototype)(EntityA)WindowVm.SelectedEmployee.Entity,
                    shouldNotifyPropertyChangedForValidation: true);
            }
        }

        private void ClcbEmployeeEntry_DestinationStates_ItemsSourceChanged(DependencyPropertyChangedEventArgs obj)
        {
            // Recomputes which state entries can be enabled whenever the list of items changes.
            CheckableListComboBoxHelpers.UpdateClcbItemsIsEnabledBindings(clcbEmployeeEntry_DestinationStates);
        }

        private void ClcbEmployeeEntry_DestinationStates_DropDownOpened(object sender, EventArgs e)
        {
            CheckableListComboBoxHelpers.UpdateClcbItemsIsEnabledBindings(clcbEmployeeEntry_DestinationStates);

            // Detaching before attaching keeps exactly one subscription even if the drop-down
            // opens again without closing first.
            clcbEmployeeEntry_DestinationStates.ChecksChanged 
                -= handleEmployeeEntryDestinationStatesChecksChanged;
            clcbEmployeeEntry_DestinationStates.ChecksChanged 
                += handleEmployeeEntryDestinationStatesChecksChanged;
        }

        private void ClcbEmployeeEntry_DestinationStates_DropDownClosed(object sender, EventArgs e)
        {
            // Detaching on close means check changes made while the drop-down is closed, such as
            // loading another employee's states, never reach the handler.
            clcbEmployeeEntry_DestinationStates.ChecksChanged
                -= handleEmployeeEntryDestinationStatesChecksChanged;
        }

        private void updateEmployeeEntryDestinationStatesControl()
        {
            if (WindowVm?.SelectedEmployee?.Entity is null)
                return;

            // Clears the entries and reloads the employee's saved string, mapping each destination
            // state to whether its control can be enabled; Try suggests a bad string is tolerated
            // rather than thrown.
            string employeeSaveString = (string)WindowVm.SelectedEmployee.Entity.Get("DestinationState");

            clcbEmployeeEntry_DestinationStates.ResetEntries();
            clcbEmployeeEntry_DestinationStates.TryLoadFromSaveString(
                employeeSaveString,
                ListComboBoxItemData.SaveDataStyles.CommasInBrackets,
                ListManager.Instance.Lists["DestinationStates"].ToDictionary(
                    d => d,
                    d => DecisionTreeToStateControlEnabledStatusHelpers.GetCanEnableStateControl(d, null)));
        }

        private void EmployeeEntryTab_Loaded(object sender, RoutedEventArgs e)
        {
            // When the tab loads, the control is filled from the selected employee's saved string
            // with the same enable map, but without resetting the entries first.
            var selectedEmployeeEntity = WindowVm?.SelectedEmployee?.Entity;

            if (selectedEmployeeEntity is null)
                return;

            clcbEmployeeEntry_DestinationStates.LoadFromSaveString(
                (string)selectedEmployeeEntity.Get("DestinationState"),
                ListComboBoxItemData.SaveDataStyles.CommasInBrackets,
                ListManager.Instance.Lists["DestinationStates"].ToDictionary(
                    d => d,
                    d => DecisionTreeToStateControlEnabledStatusHelpers.GetCanEnableStateControl(d, null)));
        }
    }
}
