/*
 * Handles events for the employee and covered-individual grids and the employee entry tab. It
 * reformats SSN, dollar and ZIP text when focus leaves a box, revalidates the selected employee or
 * covered individual through ValidationManager, and toggles whole grid columns. It adds or removes
 * rows in bulk through dialogs, and it may delete covered individuals after the user confirms,
 * when the self-insured flag is turned off. The m_isResettingSelectedEmployee flag is set around
 * selection changes so that revalidation and the self-insured checkbox handlers do nothing during
 * them. The destination-state combo writes to the entity only while its drop-down is open, because
 * its ChecksChanged handler is attached only then.
 */
using AcaPreparer.Y2023;
using AcaSupport;
using AcaSupport.Prototypes;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using WpfCollectionSelectors.Support.CustomControls;
using WpfCollectionSelectors.Support.CustomControls.DataMode;
using static AcaPreparer.PreparerWindow.ViewModel;
using Entity = AcaSupport.Entity;

namespace AcaPreparer.F1095C.Y2023
{
    public partial class EmployeeUi: IProcessStepUiNew, IEmployeeEditor
    {
        /// <summary>
        /// Validates the selected covered individual against the window's company, then revalidates
        /// its employee against m_acaDoc.Company, because a covered individual's errors can affect
        /// its employee's state.
        /// </summary>
        private void validateSelectedCoveredIndividual()
        {
            if( WindowVm.SelectedCoveredIndividual != null )
            {
                ValidationManager.Instance.ValidateCoveredIndividualData( WindowVm.CompanyVm.Company, WindowVm.SelectedEmployee.Employee, WindowVm.SelectedCoveredIndividual.CoveredIndividual );
                ValidationManager.Instance.ValidateEmployeeData( m_acaDoc.Company, WindowVm.SelectedEmployee.Employee );
            }
            // Runs even when no covered individual is selected, so the employee's
            // covered-individual error flag is recomputed on every call.
            EmployeeUiShared.ResetSelectedEmployeeHasCoveredIndividualErrors();
        }

        private void mainControl_Loaded(object sender, RoutedEventArgs e)
        {
            HelpIntegration.HookUiHelp( this, true );
        }

        /// <summary>
        /// Toggles the first selected employee-grid column for every employee. When that column is
        /// the self-insured flag and the first employee has it set, the user must confirm first,
        /// and every employee's covered individuals are then removed.
        /// </summary>
        private void EmployeeColumnSelectDeselectAll_Click( object sender, RoutedEventArgs e )
        {
            string columnName = RadGridViewUtility.GetColumnPath( EmployeeGridColumnManager.Selector.SelectedColumns[0] );
            bool deletingData = false;
            // Only the first employee's value decides whether the confirmation is shown, so other
            // rows do not matter here.
            if( columnName == "IsEmployerSponsoredSelfInsured" && (bool)PreparerWindow.Instance.Vm.Employees[0].Entity.Get( columnName ) )
            {
                var alert = new CoveredIndividualRejectionAlertWindow4() { Owner = PreparerWindow.Instance };
                var dialogResult = alert.ShowDialog();
                // A null dialog result means the window closed without a choice, and it is treated
                // like cancel, so nothing changes.
                if( dialogResult == null || !dialogResult.Value )
                {
                    return;
                }
                deletingData = true;
            }
            // The column is toggled before covered individuals are removed, so the removal happens
            // only after the new flag value is in place.
            EmployeeUiShared.SelectDeselectAll( columnName );
            if( deletingData )
            {
                foreach(PreparerWindow.ViewModel.EmployeeViewModel employeeVm in WindowVm.Employees)
                {
                    // With change tracking on, rows stay in the list but are marked Delete so the
                    // removal can be recorded. Without it, the list is emptied outright.
                    if( Entity.IsChangeTrackingEnabled )
                    {
                        foreach( CoveredIndividual ci in employeeVm.Employee.CoveredIndividuals )
                        {
                            ci.AcdStatus = AcdStatus.Delete;
                        }
                    }
                    else
                    {
                        employeeVm.Employee.CoveredIndividuals.Clear();
                    }
                    employeeVm.CoveredIndividualCount = 0;
                }
                // Rebuilds the covered-individual view after the underlying lists have changed.
                EmployeeUiShared.ResetCoveredIndividuals(false);
                WindowVm.HasCoveredIndividuals = false;
            }
        }

        /// <summary>
        /// Reads the first row's value and sets every row to its negation, so all rows end up
        /// equal. For example, if the first row is true, every row becomes false, including rows
        /// that were already false.
        /// </summary>
        private void CoveredIndividualColumnSelectDeselectAll(object sender, RoutedEventArgs e)
        {
            string columnName = RadGridViewUtility.GetColumnPath(CoveredIndividualGridColumnManager.Selector.SelectedColumns[0]);
            var setValue = WindowVm.CoveredIndividuals[0].Entity.Get(columnName);
            foreach (PreparerWindow.ViewModel.CoveredIndividualViewModel civm in WindowVm.CoveredIndividuals)
            {
                civm.Entity.Set(columnName, !(bool)setValue);
                // Each row is revalidated against the currently selected employee, and the
                // employee is then revalidated once after the loop.
                ValidationManager.Instance.ValidateCoveredIndividualData(PreparerWindow.Instance.Vm.CompanyVm.Company, PreparerWindow.Instance.Vm.SelectedEmployee.Employee, civm.CoveredIndividual );
            }
            validateSelectedEmployee();
            EmployeeUiShared.ResetSelectedEmployeeHasCoveredIndividualErrors();
        }

        /// <summary>
        /// Formats the text before validating, so validation sees the normalized value.
        /// </summary>
        private void SsnTextbox_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            textBox.Text = formatSsn(textBox.Text);
            validateSelectedEmployee();
        }

        private void validateSelectedEmployee()
        {
            if( WindowVm.SelectedEmployee == null )
            {
                return;
            }
            ValidationManager.Instance.ValidateEmployeeData( WindowVm.CompanyVm.Company, WindowVm.SelectedEmployee.Employee );
        }

        /// <summary>
        /// Strips surrounding whitespace and hyphens and reformats only when exactly nine digits
        /// remain. For example, " 987654321" becomes "987-65-4321", while "12-345" fails the match
        /// and comes back as typed, untrimmed.
        /// </summary>
        private string formatSsn(string ssn)
        {
            string str = ssn.Trim().Replace("-", "");
            if (!Regex.IsMatch(str, "^[0-9]{9}$"))
                return ssn;
            str = str.Substring(0, 3) + "-" + str.Substring(3, 2) + "-" + str.Substring(5);
            return str;
        }

        private void EmpShareTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            textBox.Text = formatDollars(textBox.Text);
            validateSelectedEmployee();
        }

        /// <summary>
        /// Trims the text, leaves empty or unparseable input as trimmed text, and otherwise cuts
        /// the value to two decimals without rounding. For example, "5" becomes "5.00".
        /// </summary>
        private string formatDollars(string text)
        {
            string str = text.Trim();
            if (str == "")
                return str;
            decimal result;
            if (!decimal.TryParse(str, out result))
                return str;
            // Decimal.Truncate rounds toward zero. For example, 12.349 becomes 1234.9, then 1234,
            // then 12.34, and -1.239 becomes -1.23.
            decimal cents = Decimal.Truncate(result * 100M) / 100;
            return $"{cents:F2}";  // 'F2' format specifier ensures two decimal places
        }

        /// <summary>
        /// Formats the ZIP code before revalidating, so validation sees the formatted value.
        /// </summary>
        private void ZipCodeTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox textBox = (TextBox) sender;
            textBox.Text = ZipCodeDataColumn.FormatZipCode(textBox.Text);
            validateSelectedEmployee();
        }

        /// <summary>
        /// Suppresses the tooltip by default and shows one only for a validation error on this
        /// cell's column.
        /// </summary>
        private void CoveredIndividualsGrid_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            e.Handled = true;
            FrameworkElement fe = (FrameworkElement) sender;
            GridViewCell cell = (GridViewCell) fe.TemplatedParent;
            PreparerWindow.ViewModel.EntityViewModel vm = (PreparerWindow.ViewModel.EntityViewModel) cell.DataContext;
            if (vm == null)
            {
                fe.ToolTip = " ";
                return;
            }
            GridViewBoundColumnBase dataColumn = cell.DataColumn;
            string property = RadGridViewUtility.GetColumnPath(dataColumn);
            // Only errors whose StepIndex is at or before the current step count, so errors
            // belonging to later steps stay hidden. The first match wins.
            EntityValidationError entityValidationError = vm.ValidationErrors.FirstOrDefault(err =>
                err.PropertyName == property &&
                err.StepIndex <= PreparerWindow.Instance.Vm.CurrentStep.StepIndex);
            if (entityValidationError == null)
            {
                fe.ToolTip = " ";
                return;
            }
            // An error with empty hover text leaves the tooltip suppressed.
            if (!string.IsNullOrEmpty(entityValidationError.HoverText))
            {
                e.Handled = false;
                fe.ToolTip = entityValidationError.HoverText;
            }
        }

        /// <summary>
        /// Clears the employee grid's column selection, then blocks edits to the six identity
        /// columns on the covered-individual row that represents the employee. Other columns and
        /// other rows stay editable.
        /// </summary>
        private void coveredIndividualsGrid_BeginningEdit(object sender, GridViewBeginningEditRoutedEventArgs e)
        {
            EmployeeGridColumnManager.Selector.SelectedColumns.Clear();
            PreparerWindow.ViewModel.CoveredIndividualViewModel dataContext = (PreparerWindow.ViewModel.CoveredIndividualViewModel) e.Cell.DataContext;

            bool isEmployee = this.CoveredIndividual(dataContext.CoveredIndividual).IsEmployee;
            if( isEmployee )
            {
                string columnName = RadGridViewUtility.GetColumnPath(e.Cell.DataColumn);
                if( columnName == "Ssn" ||
                    columnName == "Dob" ||
                    columnName == "FirstName" ||
                    columnName == "MiddleName" ||
                    columnName == "LastName" ||
                    columnName == "Suffix" )
                {
                    //entity cannot be edited by prepaper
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

        /// <summary>
        /// Skips validation while setSelectedEmployee is switching the selection.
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

        public void HandleMenu(System.Windows.Controls.MenuItem menu)
        {

        }

        /// <summary>
        /// Does nothing in correction mode. After the dialog, each grid's DataContext is set to
        /// null and back, which makes WPF re-evaluate its bindings against the changed employee
        /// set. rightGrid receives leftGrid's context.
        /// </summary>
        public void RemoveMultipleEmployees()
        {
            if (!WindowVm.IsCorrectionMode)
            {
                new RemoveMultipleEmployeesWindow() { Owner = PreparerWindow.Instance }.ShowDialog( m_acaDoc.Company );
                object dataContext = leftGrid.DataContext;
                leftGrid.DataContext = null;
                leftGrid.DataContext = dataContext;
                rightGrid.DataContext = null;
                rightGrid.DataContext = dataContext;
            }
        }

        /// <summary>
        /// Removes covered individuals of the selected employee through a dialog, outside
        /// correction mode, then rebuilds the covered-individual view.
        /// </summary>
        public void RemoveMultipleCoveredIndividuals()
        {
            if( WindowVm.IsCorrectionMode )
            {
                return;
            }
            new RemoveMultipleCoveredIndividualsWindow() { Owner = PreparerWindow.Instance }.ShowDialog( m_acaDoc.Company, WindowVm.SelectedEmployee.Employee );
            EmployeeUiShared.ResetCoveredIndividuals(false);
        }

        /// <summary>
        /// Menu entry point with the same behavior as RemoveMultipleCoveredIndividuals.
        /// </summary>
        private void CoveredIndividualRowDeleteMultiple_Click(object sender, RoutedEventArgs e)
        {
            if( WindowVm.IsCorrectionMode )
            {
                return;
            }
            new RemoveMultipleCoveredIndividualsWindow() { Owner = PreparerWindow.Instance }.ShowDialog( m_acaDoc.Company, WindowVm.SelectedEmployee.Employee );
            EmployeeUiShared.ResetCoveredIndividuals(false);
        }

        private void EmployeeRowInsertMultiple_Click(object sender, RoutedEventArgs e)
        {
            AddMultipleEmployees();
        }


        /// <summary>
        /// The dialog writes the requested count into numToAdd, and rows are added only when it
        /// returns true. The first added row is scrolled into view, and the cursor moves to the SSN
        /// box on the entry tab.
        /// </summary>
        public void AddMultipleEmployees()
        {
            int numToAdd = 0;
            if (new AddMultipleEmployeesWindow() { Owner = PreparerWindow.Instance }.ShowDialog( ref numToAdd ))
            {
                PreparerWindow.ViewModel.EmployeeViewModel employeeToFocus = null;
                for (int i = 0; i < numToAdd; ++i)
                {
                    PreparerWindow.ViewModel.EmployeeViewModel newEmployeeVm = addEmployee();
                    if (i == 0)
                    {
                        employeeToFocus = newEmployeeVm;
                    }
                }
                leftGrid.ScrollIntoView(employeeToFocus);

                tabControl.SelectedItem = this.employeeEntryTab;
                ssnTextbox.Focus();
            }
        }

        /// <summary>
        /// Like AddMultipleEmployees, but for covered individuals. It switches to the
        /// covered-individuals tab without moving focus into a field.
        /// </summary>
        public void AddMultipleCoveredIndividuals()
        {
            int numToAdd = 0;
            if (new AddMultipleCoveredIndividualsWindow() { Owner = PreparerWindow.Instance }.ShowDialog( ref numToAdd ))
            {
                PreparerWindow.ViewModel.CoveredIndividualViewModel coveredIndividualToFocus = null;
                for (int i = 0; i < numToAdd; ++i)
                {
                    PreparerWindow.ViewModel.CoveredIndividualViewModel newCoveredIndividualVm = addCoveredIndividual();
                    if (i == 0)
                    {
                        coveredIndividualToFocus = newCoveredIndividualVm;
                    }
                }
                coveredIndividualsGrid.ScrollIntoView(coveredIndividualToFocus);

                tabControl.SelectedItem = this.coveredIndividualsTab;
            }
        }

        private void CoveredIndividualRowAddMultiple_Click(object sender, RoutedEventArgs e)
        {
            AddMultipleCoveredIndividuals();
        }

        /// <summary>
        /// Saves and restores the previous flag instead of clearing it, so a nested call leaves an
        /// outer reset still in effect. While the flag is set, the revalidation and self-insured
        /// handlers return early, so rebinding does not trigger prompts or deletions.
        /// </summary>
        private void setSelectedEmployee( PreparerWindow.ViewModel.EmployeeViewModel employeeVm )
        {
            bool saveResettingSelectedEmployee = m_isResettingSelectedEmployee;
            m_isResettingSelectedEmployee = true;
            leftGrid.SelectedItem = employeeVm;
            WindowVm.SelectedEmployee = employeeVm;
            EmployeeUiShared.ResetCoveredIndividuals(false);
            m_isResettingSelectedEmployee = saveResettingSelectedEmployee;
        }

        /// <summary>
        /// The special covered-individual behavior is applied directly only when change tracking is
        /// off.
        /// </summary>
        private void SelfInsuredCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if( m_isResettingSelectedEmployee )
            {
                return;
            }
            if( !Entity.IsChangeTrackingEnabled )
            {
                EmployeeUiShared.ApplySpecialCoveredIndividualBehavior( WindowVm.SelectedEmployee, true );
            }
            validateSelectedEmployee();
        }

        /// <summary>
        /// Looks for any live covered individual (not Delete or AncestorDelete) whose SSN, ignoring
        /// hyphens, differs from the employee's SSN. For example, "123-45-6789" and "123456789"
        /// count as the same person. If such a person exists, the user must confirm removing all
        /// covered individuals.
        /// </summary>
        private void SelfInsuredCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (m_isResettingSelectedEmployee)
            {
                return;
            }
            if( WindowVm.SelectedEmployee.Employee.CoveredIndividuals.Any( ci => this.CoveredIndividual( ci ).Ssn.Replace( "-", "" ) != this.Employee( WindowVm.SelectedEmployee.Employee ).Ssn.Replace( "-", "" ) &&
                                                                                 ci.AcdStatus != AcdStatus.Delete &&
                                                                                 ci.AcdStatus != AcdStatus.AncestorDelete ) )
            {
                var alert = new CoveredIndividualRejectionAlertWindow3() { Owner = PreparerWindow.Instance };
                var dialogResult = alert.ShowDialog();
                if( dialogResult != null && dialogResult.Value )
                {
                    // On confirmation, every covered individual is removed, including the
                    // employee's own row, and the counts, flags and view are reset.
                    if( Entity.IsChangeTrackingEnabled )
                    {
                        foreach( CoveredIndividual ci in WindowVm.SelectedEmployee.Employee.CoveredIndividuals )
                        {
                            ci.AcdStatus = AcdStatus.Delete;
                        }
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
                    // On cancel, the property is set back to true so the employee stays
                    // self-insured and the data is kept.
                    this.Employee( WindowVm.SelectedEmployee.Employee ).IsEmployerSponsoredSelfInsured = true;
                }
            }
            else if( !Entity.IsChangeTrackingEnabled )
            {
                EmployeeUiShared.ApplySpecialCoveredIndividualBehavior( WindowVm.SelectedEmployee, false );
            }
            validateSelectedEmployee();
        }

        /// <summary>
        /// Returns early unless the drop-down is open, so check changes raised while it is closed
        /// are not written to the entity.
        /// </summary>
        private void handleEmployeeEntryDestinationStatesChecksChanged(
            object sender,
            CheckableListComboBox.ChecksChangedEventArgs e)
        {
            if (WindowVm?.SelectedEmployee?.Entity == null || !clcbEmployeeEntry_DestinationStates.IsDropDownOpen)
            {
                return;
            }

            // The whole save string is stored first. Then each changed item is recorded in
            // SessionEdits, and DestinationState is revalidated once per changed item.
            WindowVm.SelectedEmployee.Entity.Set(
                "DestinationState",
                clcbEmployeeEntry_DestinationStates.GetSaveString());

            foreach (var changedCheckData in e.CheckItems)
            {
                if (changedCheckData.NewValue.GetValueOrDefault())
                {
                    SessionEdits.AddEmployeeDestinationState(
                        WindowVm.SelectedEmployee.Entity,
                        ((DestinationStateData) changedCheckData.CheckItem).DestinationStateCode);
                }
                else
                {
                    SessionEdits.RemoveEmployeeDestinationState(
                        WindowVm.SelectedEmployee.Entity,
                        ((DestinationStateData) changedCheckData.CheckItem).DestinationStateCode);
                }
                ValidationManager.Instance.ValidateSpecificEmployeeData(
                    "DestinationState",
                    PreparerWindow.Instance.Vm.CompanyVm.Company,
                    WindowVm.SelectedEmployee.Employee,
                    true );
            }
        }

        private void ClcbEmployeeEntry_DestinationStates_ItemsSourceChanged(DependencyPropertyChangedEventArgs obj)
        {
            CheckableListComboBoxHelpers.UpdateClcbItemsIsEnabledBindings( clcbEmployeeEntry_DestinationStates );
        }

        /// <summary>
        /// Detaching before attaching keeps exactly one subscription, even if the drop-down opens
        /// more than once. Closing the drop-down detaches the handler again.
        /// </summary>
        private void ClcbEmployeeEntry_DestinationStates_DropDownOpened(object sender, EventArgs e)
        {
            CheckableListComboBoxHelpers.UpdateClcbItemsIsEnabledBindings( clcbEmployeeEntry_DestinationStates );
            clcbEmployeeEntry_DestinationStates.ChecksChanged -= handleEmployeeEntryDestinationStatesChecksChanged;
            clcbEmployeeEntry_DestinationStates.ChecksChanged += handleEmployeeEntryDestinationStatesChecksChanged;
        }

        private void ClcbEmployeeEntry_DestinationStates_DropDownClosed(object sender, EventArgs e)
        {
            clcbEmployeeEntry_DestinationStates.ChecksChanged -= handleEmployeeEntryDestinationStatesChecksChanged;
        }

        /// <summary>
        /// Clears the combo, then loads the employee's saved states. Each listed state is mapped to
        /// whether GetCanEnableStateControl allows it to be enabled.
        /// </summary>
        private void updateEmployeeEntryDestinationStatesControl()
        {
            if (WindowVm?.SelectedEmployee?.Entity == null)
            {
                return;
            }
            string destinationState = (string) WindowVm.SelectedEmployee.Entity.Get("DestinationState");
            clcbEmployeeEntry_DestinationStates.ResetEntries();
            clcbEmployeeEntry_DestinationStates
                .TryLoadFromSaveString(
                    destinationState,
                    allStateDict: ListManager.Instance.Lists["DestinationStates"]
                    .ToDictionary(
                        d => d,
                        d => DecisionTreeToStateControlEnabledStatusHelpers.GetCanEnableStateControl(d, null))
                );
        }

        /// <summary>
        /// Loads the selected employee's saved states when the tab loads, using the same enabled
        /// map but without calling ResetEntries first.
        /// </summary>
        private void EmployeeEntryTab_Loaded(object sender, RoutedEventArgs e)
        {
            Entity entity = WindowVm?.SelectedEmployee?.Entity;
            if (entity == null)
            {
                return;
            }

            clcbEmployeeEntry_DestinationStates
                .LoadFromSaveString(
                    (string) entity.Get("DestinationState"),
                    allStateDict: ListManager.Instance.Lists["DestinationStates"]
                        .ToDictionary(
                            d => d,
                            d => DecisionTreeToStateControlEnabledStatusHelpers.GetCanEnableStateControl(d, null))
                );
        }
    }
}
