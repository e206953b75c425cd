/*
 * Event handlers for an employee-entry screen in a partial UserControl. They reformat SSN, dollar
 * and ZIP text when a box loses focus, flip boolean columns across all grid rows, add or remove
 * employees and covered individuals in bulk through dialogs, and keep a destination-state
 * checklist in step with the selected employee's entity. Most handlers finish by re-running
 * ValidationManager checks on the selected employee so its errors match the latest edit. The
 * m_isResettingSelectedEmployee flag, set by setSelectedEmployee, stops revalidation and
 * self-insured side effects while the selection changes in code. When
 * Entity.IsChangeTrackingEnabled is on, covered individuals are removed by marking them DELETED;
 * when it is off, the collection is cleared.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using AcaPreparer.F1095C.Y2025;
using static AcaPreparer.PreparerWindow;
using AcaSupport;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using AcaSupport.F1095C.Y2025;
using AcaSupport.Prototypes;
using AcaPreparer.Y2025;
using AcaPreparer.F1095C.Y2023;

namespace AcaPreparer.F1095C.Y2025
{
    public partial class EmployeeUi : UserControl, IProcessStepUiNew, IEmployeeEditor
    {
        /// <summary>
        /// Validates the selected covered individual first and then its employee, and assumes
        /// SelectedEmployee is set whenever a covered individual is selected. The error-flag reset
        /// at the end runs even when no covered individual is selected.
        /// </summary>
        private void validateSelectedCoveredIndividual()
        {
            if (WindowVm.SelectedCoveredIndividual != null)
            {
                ValidationManager.Instance.ValidateCoveredIndividualData(WindowVm.CompanyVm.Company, WindowVm.SelectedEmployee.Employee, WindowVm.SelectedCoveredIndividual.CoveredIndividual);

                ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);
            }

            EmployeeUiShared.ResetSelectedEmployeeHasCoveredIndividualErrors();
        }
        
        
        private void mainControl_Loaded(object sender, RoutedEventArgs e)
        {
            HelpIntegration.HookUiHelp(this, true);
        }

        /// <summary>
        /// Bulk-toggles the employee column selected in the grid. When that column is the
        /// self-insured flag and the first employee has it set, the user must confirm. A false or
        /// null (closed) dialog result aborts before anything changes. A confirmed change then
        /// strips covered individuals from every employee.
        /// </summary>
        private void EmployeeColumnSelectDeselectAll_Click(object sender, RoutedEventArgs e)
        {
            // Requires at least one selected column, because index 0 is read without a check.
            string property = RadGridViewUtility.GetColumnPath(EmployeeGridColumnManager.Selector.SelectedColumns[0]);

            bool alreadyHasCoveredIndividuals = false;

            // Only the first employee's value is checked, so Employees must be non-empty. The cast
            // throws if the property comes back null.
            if (property == "IsEmployerSponsoredSelfInsured" && ((bool)PreparerWindow.Instance.Vm.Employees[0].Entity.Get("IsEmployerSponsoredSelfInsured")))
            {
                bool? result = new CoveredIndividualRejectionAlertWindow4()
                {
                    Owner = PreparerWindow.Instance
                }.ShowDialog();


                if (!result.HasValue || !result.Value)
                    return;

                alreadyHasCoveredIndividuals = true;
            }

            EmployeeUiShared.SelectDeselectAll(property);

            if (alreadyHasCoveredIndividuals)
            {
                // Runs for every employee, not just the selected one, and each employee's count is
                // zeroed to match.
                foreach(PreparerWindow.ViewModel.EmployeeViewModel vm in WindowVm.Employees)
                {
                    if (Entity.IsChangeTrackingEnabled)
                    {
                        foreach (AcaSupport.Prototypes.CoveredIndividual ci in vm.Employee.CoveredIndividuals)
                            ci.AcdStatus = AcdStatus.DELETED;
                    }
                    else
                    {
                        vm.Employee.CoveredIndividuals.Clear();
                    }

                    vm.CoveredIndividualCount = 0;
                }

                // Rebuilds the covered-individual view after the removals, then clears the
                // window-wide flag.
                EmployeeUiShared.ResetCoveredIndividuals(false);
                WindowVm.HasCoveredIndividuals = false;
            }
        }

        /// <summary>
        /// Sets the selected column on every covered individual to the negation of the first row's
        /// value. Example: if row 0 is true, all rows become false, including rows that were
        /// already false, so mixed rows end up uniform. Each row is revalidated, then the employee,
        /// then the error flag is refreshed.
        /// </summary>
        private void CoveredIndividualColumnSelectDeselectAll(object sender, RoutedEventArgs e)
        {
            string property = RadGridViewUtility.GetColumnPath(CoveredIndividualGridColumnManager.Selector.SelectedColumns[0]);

            object value = WindowVm.CoveredIndividuals[0].Entity.Get(property);

            foreach (PreparerWindow.ViewModel.CoveredIndividualViewModel ci in WindowVm.CoveredIndividuals)
            {
                ci.Entity.Set(property, !((bool)value));

                ValidationManager.Instance.ValidateCoveredIndividualData(PreparerWindow.Instance.Vm.CompanyVm.Company, PreparerWindow.Instance.Vm.SelectedEmployee.Employee, ci.CoveredIndividual);
            }

            validateSelectedEmployee();

            EmployeeUiShared.ResetSelectedEmployeeHasCoveredIndividualErrors();
        }

        /// <summary>
        /// Formats the SSN before validating, so validation sees the dashed form.
        /// </summary>
        private void SsnTextbox_LostFocus(object sender, RoutedEventArgs e)
        {
            var tb = (TextBox)sender;

            tb.Text = formatSsn(tb.Text);

            validateSelectedEmployee();
        }

        private void validateSelectedEmployee()
        {
            if (WindowVm.SelectedEmployee == null)
                return;

            ValidationManager.Instance.ValidateEmployeeData(WindowVm.CompanyVm.Company, WindowVm.SelectedEmployee.Employee);
        }

        /// <summary>
        /// Drops surrounding whitespace and every dash, and reformats only when exactly nine ASCII
        /// digits remain. Example: " 123-456789" becomes "123456789" and then "123-45-6789". Any
        /// other input is returned exactly as typed, untrimmed, so validation can flag it.
        /// </summary>
        private string formatSsn(string ssn)
        {
            string s = ssn.Trim().Replace("-", "");

            if (Regex.IsMatch(s, "^[0-9]{9}$"))
                s = s.Substring(0, 3) + "-" + s.Substring(3, 2) + "-" + s.Substring(5);
            else
                return ssn;

            return s;
        }

        private void EmpShareTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            var tb = (TextBox)sender;

            tb.Text = formatDollars(tb.Text);

            validateSelectedEmployee();
        }

        /// <summary>
        /// Truncates toward zero to whole cents rather than rounding. Example: "12.349" gives
        /// Truncate(1234.9) = 1234, then 12.34. "-1.999" gives -1.99. Because the result is
        /// multiplied by 0.01M, it carries two decimal places, so "5" becomes "5.00". Blank input
        /// returns "", and text that does not parse under the current culture comes back trimmed
        /// but otherwise unchanged.
        /// </summary>
        private string formatDollars(string text)
        {
            string s = text.Trim();

            if (s == "")
                return s;

            decimal d;

            if (!decimal.TryParse(s, out d))
                return s;
            else
                d = (decimal.Truncate(d * 100M) * 0.01M);

            return d.ToString();
        }

        private void ZipCodeTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            var tb = (TextBox)sender;

            tb.Text = ZipCodeDataColumn.FormatZipCode(tb.Text);

            validateSelectedEmployee();
        }

        /// <summary>
        /// Suppresses the tooltip by default and lets it open only when this cell's column has a
        /// validation error with hover text. The error must come from a step at or before the
        /// current step, so errors for later steps stay hidden.
        /// </summary>
        private void CoveredIndividualsGrid_ToolTipOpening(object sender, System.Windows.Controls.ToolTipEventArgs e)
        {
            e.Handled = true;

            FrameworkElement gridContainer = (FrameworkElement) sender;

            GridViewCell cell = ((GridViewCell) gridContainer.TemplatedParent);

            PreparerWindow.ViewModel.EntityViewModel ci = (PreparerWindow.ViewModel.EntityViewModel)cell.DataContext;

            if (ci == null)
            {
                // A one-space placeholder is used instead of null, so the cell keeps a tooltip
                // assigned and WPF still raises this opening event on later hovers.
                gridContainer.ToolTip = " ";
                return;
            }

            GridViewBoundColumnBase column = cell.DataColumn;

            string property = RadGridViewUtility.GetColumnPath(column);

            EntityValidationError error = ci.ValidationErrors.FirstOrDefault(err => err.PropertyName == property && ((err.StepIndex <= PreparerWindow.Instance.Vm.CurrentStep.StepIndex)));

            if (error == null)
            {
                gridContainer.ToolTip = " ";
                return;
            }

            // If the error has no hover text, Handled stays true and the tooltip stays suppressed.
            if (!string.IsNullOrEmpty(error.HoverText))
            {
                e.Handled = false;
                gridContainer.ToolTip = error.HoverText;
            }
        }

        /// <summary>
        /// Clears the employee grid's column selection whenever a covered-individual cell starts
        /// editing.
        /// </summary>
        private void coveredIndividualsGrid_BeginningEdit(object sender, Telerik.Windows.Controls.GridViewBeginningEditRoutedEventArgs e)
        {
            EmployeeGridColumnManager.Selector.SelectedColumns.Clear();

            PreparerWindow.ViewModel.CoveredIndividualViewModel vm = (PreparerWindow.ViewModel.CoveredIndividualViewModel)
                ((FrameworkElement)e.Cell).DataContext;

            // On the covered-individual row that represents the employee, edits to the identity
            // columns (SSN, birth date and name parts) are cancelled, so those values cannot be
            // changed from this grid.
            if (ToY2025(vm.CoveredIndividual).IsEmployee)
            {
                string property = RadGridViewUtility.GetColumnPath(((GridViewCellBase)e.Cell).DataColumn);

                if (property == "Ssn" || property == "Dob" || property == "FirstName" || property == "MiddleName" || property == "LastName" || property == "Suffix")
                    e.Cancel = true;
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
        /// Skipped while setSelectedEmployee is changing the selection, so programmatic updates do
        /// not trigger validation.
        /// </summary>
        private void EmployeeControl_Revalidate(object sender, RoutedEventArgs e)
        {
            if (m_isResettingSelectedEmployee)
                return;

            validateSelectedEmployee();
        }
        
        private void EmployeeRowDeleteMultiple_Click(object sender, RoutedEventArgs e)
        {
            this.RemoveMultipleEmployees();
        }

        #region IProcessStepUi
        public void HandleMenu(MenuItem menu)
        {
        }


        /// <summary>
        /// Does nothing in correction mode. After the dialog, both grids get their DataContext set
        /// to null and then back to the same object, which makes WPF re-read every binding and show
        /// the removals. Both grids receive leftGrid's context.
        /// </summary>
        public void RemoveMultipleEmployees()
        {
            if (WindowVm.IsCorrectionMode)
                return;

            new RemoveMultipleEmployeesWindow()
            {
                Owner = PreparerWindow.Instance
            }.ShowDialog(m_acaDoc.Company);

            object backup = leftGrid.DataContext;

            leftGrid.DataContext = null;
            leftGrid.DataContext = backup;

            rightGrid.DataContext = null;
            rightGrid.DataContext = backup;
        }

        /// <summary>
        /// Does nothing in correction mode, and needs a selected employee because its Employee is
        /// passed to the dialog. The covered-individual view is rebuilt afterwards.
        /// </summary>
        public void RemoveMultipleCoveredIndividuals()
        {
            if (WindowVm.IsCorrectionMode)
                return;

            new RemoveMultipleCoveredIndividualsWindow()
            {
                Owner = PreparerWindow.Instance
            }.ShowDialog(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);

            EmployeeUiShared.ResetCoveredIndividuals(false);
        }

        /// <summary>
        /// Same steps as RemoveMultipleCoveredIndividuals, with the same correction-mode guard and
        /// the same rebuild.
        /// </summary>
        private void CoveredIndividualRowDeleteMultiple_Click(object sender, RoutedEventArgs e)
        {
            if (WindowVm.IsCorrectionMode)
                return;

            new RemoveMultipleCoveredIndividualsWindow()
            {
                Owner = PreparerWindow.Instance
            }.ShowDialog(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);

            EmployeeUiShared.ResetCoveredIndividuals(false);
        }

        private void EmployeeRowInsertMultiple_Click(object sender, RoutedEventArgs e)
        {
            this.AddMultipleEmployees();
        }

        /// <summary>
        /// The dialog writes the requested count through ref, and a false dialog result means
        /// nothing is added. Each addEmployee call returns the new row's view model, and the first
        /// one is kept so the grid can scroll to the start of the new block. The method then
        /// switches to the entry tab and focuses the SSN box.
        /// </summary>
        public void AddMultipleEmployees()
        {
            int numToAdd = 0;

            if (!new AddMultipleEmployeesWindow() { Owner = PreparerWindow.Instance }.ShowDialog(ref numToAdd))
                return;

            PreparerWindow.ViewModel.EmployeeViewModel firstEmployeeAdded = null;

            for (int i = 0; i < numToAdd; i++)
            {
                PreparerWindow.ViewModel.EmployeeViewModel newEmployeeVm = addEmployee();

                if (i == 0)
                    firstEmployeeAdded = newEmployeeVm;
            }

            leftGrid.ScrollIntoView(firstEmployeeAdded);
            this.tabControl.SelectedItem = this.employeeEntryTab;
            ssnTextbox.Focus();
        }




        /// <summary>
        /// Works like AddMultipleEmployees but for the selected employee's covered individuals: it
        /// scrolls to the first new row and switches to the covered-individuals tab, without moving
        /// focus.
        /// </summary>
        public void AddMultipleCoveredIndividuals()
        {
            int numToAdd = 0;

            if (!new AddMultipleCoveredIndividualsWindow() { Owner = PreparerWindow.Instance }.ShowDialog(ref numToAdd))
                return;

            PreparerWindow.ViewModel.CoveredIndividualViewModel firstCoveredIndividualAdded = null;

            for (int i = 0; i < numToAdd; i++)
            {
                PreparerWindow.ViewModel.CoveredIndividualViewModel newCoveredIndividualVm = addCoveredIndividual();

                if (i == 0)
                    firstCoveredIndividualAdded = newCoveredIndividualVm;
            }

            coveredIndividualsGrid.ScrollIntoView(firstCoveredIndividualAdded);
            this.tabControl.SelectedItem = this.coveredIndividualsTab;
        }
        #endregion

        private void CoveredIndividualRowAddMultiple_Click(object sender, RoutedEventArgs e)
        {
            AddMultipleCoveredIndividuals();
        }

        /// <summary>
        /// Saves and restores the previous flag value instead of setting it to false, so a nested
        /// call cannot clear a flag an outer caller is still relying on. Grid selection, view-model
        /// selection and the covered-individual rebuild all run under the flag.
        /// </summary>
        private void setSelectedEmployee(PreparerWindow.ViewModel.EmployeeViewModel employeeVm)
        {
            bool old = m_isResettingSelectedEmployee;

            m_isResettingSelectedEmployee = true;

            leftGrid.SelectedItem = employeeVm;
            WindowVm.SelectedEmployee = employeeVm;
            EmployeeUiShared.ResetCoveredIndividuals(false);

            m_isResettingSelectedEmployee = old;
        }

        /// <summary>
        /// Special covered-individual behavior is applied here only when change tracking is off.
        /// Validation runs in both cases.
        /// </summary>
        private void SelfInsuredCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (m_isResettingSelectedEmployee)
                return;

            if (!Entity.IsChangeTrackingEnabled)
                EmployeeUiShared.ApplySpecialCoveredIndividualBehavior(WindowVm.SelectedEmployee, true);

            validateSelectedEmployee();
        }

        private void SelfInsuredCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (m_isResettingSelectedEmployee)
                return;

            // Looks for a covered individual that is not deleted or pending deletion and whose
            // SSN, ignoring dashes, differs from the employee's. Example: "123-45-6789" and
            // "123456789" count as the same person, so the employee's own row alone does not
            // trigger the prompt.
            if (WindowVm.SelectedEmployee.Employee.CoveredIndividuals.Any(ci => ToY2025(ci).Ssn.Replace("-", "") != ToY2025(WindowVm.SelectedEmployee.Employee).Ssn.Replace("-", "") && ci.AcdStatus != AcdStatus.DELETED && ci.AcdStatus != AcdStatus.PENDING_DELETE))
            {
                bool? result = new CoveredIndividualRejectionAlertWindow3()
                {
                    Owner = PreparerWindow.Instance
                }.ShowDialog();

                // On confirmation, every covered individual is removed, the employee's own row
                // included, and the counts, the window flag and the visible list are all reset.
                if (result.HasValue && result.Value)
                {
                    if (Entity.IsChangeTrackingEnabled)
                    {
                        foreach (AcaSupport.Prototypes.CoveredIndividual ci in WindowVm.SelectedEmployee.Employee.CoveredIndividuals)
                            ci.AcdStatus = AcdStatus.DELETED;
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
                    // On refusal, the self-insured flag is set back to true on the entity.
                    ToY2025(WindowVm.SelectedEmployee.Employee).IsEmployerSponsoredSelfInsured = true;
                }
            }
            else if (!Entity.IsChangeTrackingEnabled)
            {
                EmployeeUiShared.ApplySpecialCoveredIndividualBehavior(WindowVm.SelectedEmployee, false);
            }

            validateSelectedEmployee();
        }

        /// <summary>
        /// Ignores events when no employee entity is selected or the dropdown is closed, so check
        /// changes outside an open dropdown are never written to the employee. The whole checklist,
        /// as values only, is saved to DestinationState, and then each changed item is recorded in
        /// SessionEdits as an add or a remove.
        /// </summary>
        private void handleEmployeeEntryDestinationStatesChecksChanged(object sender, WpfCollectionSelectors.Support.CustomControls.CheckableListComboBox.ChecksChangedEventArgs e)
        {
            if (WindowVm?.SelectedEmployee?.Entity == null || clcbEmployeeEntry_DestinationStates.IsDropDownOpen == false)
                return;

            WindowVm.SelectedEmployee.Entity.Set(nameof(AcaSupport.F1095C.Y2025.Employee.DestinationState), clcbEmployeeEntry_DestinationStates.GetSaveString(WpfCollectionSelectors.Support.CustomControls.ListComboBoxItemData.SaveDataStyles.ValueOnly));

            foreach (WpfCollectionSelectors.Support.CustomControls.CheckableListComboBox.ChangedCheckData changed in e.CheckItems)
            {
                if (changed.NewValue == true)
                    SessionEdits.AddEmployeeDestinationState(WindowVm.SelectedEmployee.Entity, ((DestinationStateData)changed.CheckItem).DestinationStateCode);
                else
                    SessionEdits.RemoveEmployeeDestinationState(WindowVm.SelectedEmployee.Entity, ((DestinationStateData)changed.CheckItem).DestinationStateCode);

                // Runs once for each changed item, so one event that changes several checks
                // triggers several validations.
                ValidationManager.Instance.ValidateSpecificEmployeeData("DestinationState", PreparerWindow.Instance.Vm.CompanyVm.Company, (AcaSupport.F1095C.Y2025.Employee)WindowVm.SelectedEmployee.Entity, true);
            }
        }

        private void ClcbEmployeeEntry_DestinationStates_ItemsSourceChanged(DependencyPropertyChangedEventArgs obj)
        {
            CheckableListComboBoxHelpers.UpdateClcbItemsIsEnabledBindings(clcbEmployeeEntry_DestinationStates);
        }

        private void ClcbEmployeeEntry_DestinationStates_DropDownOpened(object sender, EventArgs e)
        {
            // Refreshes which items can be enabled every time the dropdown opens.
            CheckableListComboBoxHelpers.UpdateClcbItemsIsEnabledBindings(clcbEmployeeEntry_DestinationStates);

            // In certain scenarios (tab the entire control, then space the entire control), the ChecksChanged event ends up handled multiple times,
            // because multiple WeakReferences are added by WPF. Remove the reference before adding a new one.
            clcbEmployeeEntry_DestinationStates.ChecksChanged -= this.handleEmployeeEntryDestinationStatesChecksChanged;
            clcbEmployeeEntry_DestinationStates.ChecksChanged += this.handleEmployeeEntryDestinationStatesChecksChanged;
        }


        private void ClcbEmployeeEntry_DestinationStates_DropDownClosed(object sender, EventArgs e)
        {
            // Detaching on close pairs with the attach on open, so the handler is subscribed only
            // while the dropdown is open.
            clcbEmployeeEntry_DestinationStates.ChecksChanged -= this.handleEmployeeEntryDestinationStatesChecksChanged;
        }

        /// <summary>
        /// Clears the old entries before loading, so checks from the previously selected employee
        /// do not carry over. The dictionary maps each destination state to whether its entry can
        /// be enabled.
        /// </summary>
        private void updateEmployeeEntryDestinationStatesControl()
        {
            if (WindowVm?.SelectedEmployee?.Entity == null)
                return;

            string ds = (string)WindowVm.SelectedEmployee.Entity.Get(nameof(AcaSupport.F1095C.Y2025.Employee.DestinationState));

            clcbEmployeeEntry_DestinationStates.ResetEntries();
            clcbEmployeeEntry_DestinationStates.TryLoadFromSaveString(ds, WpfCollectionSelectors.Support.CustomControls.ListComboBoxItemData.SaveDataStyles.ValueOnly, ListManager.Instance.Lists["DestinationStates"].ToDictionary(d => d, d => DecisionTreeToStateControlEnabledStatusHelpers.GetCanEnableStateControl(d)));
        }

        /// <summary>
        /// On tab load, uses the throwing LoadFromSaveString rather than the Try form, with the
        /// same value-only style and enable map.
        /// </summary>
        private void EmployeeEntryTab_Loaded(object sender, RoutedEventArgs e)
        {
            Entity selectedEmployee = WindowVm?.SelectedEmployee?.Entity;
            if (selectedEmployee == null)
                return;

            clcbEmployeeEntry_DestinationStates.LoadFromSaveString((string)selectedEmployee.Get(nameof(AcaSupport.F1095C.Y2025.Employee.DestinationState)), WpfCollectionSelectors.Support.CustomControls.ListComboBoxItemData.SaveDataStyles.ValueOnly, ListManager.Instance.Lists["DestinationStates"].ToDictionary(d => d, d => DecisionTreeToStateControlEnabledStatusHelpers.GetCanEnableStateControl(d)));
        }
    }
}
