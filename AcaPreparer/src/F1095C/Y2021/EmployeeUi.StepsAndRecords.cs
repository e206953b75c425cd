/*
 * Drives the 2021 1095-C employee screen through the wizard's employee steps, and adds and removes
 * employees and covered individuals. SetStep maps each process step to a StepMode, whose setter
 * applies field highlights, then picks a tab and scrolls the selected row to a column for that
 * step. Entering the coverage step straight from electronic delivery also runs two company-wide
 * checks, each confirmed by a dialog, that blank conflicting values and revalidate. The add and
 * remove methods keep the company's entity collections, the window view model's collections and
 * selection, and ValidationManager results in step. SetFocus works the other way, taking a
 * validation error back to its employee, tab, tagged control and grid column.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using AcaSupport;
using AcaSupport.Prototypes;
using AcaSupport.F1095C.Y2021;
using AcaPreparer.Y2021;
using static AcaPreparer.PreparerWindow;
using static AcaPreparer.PreparerWindow.ViewModel;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace AcaPreparer.F1095C.Y2021
{
    public partial class EmployeeUi : UserControl, IProcessStepUiNew, IEmployeeEditor
    {
        #region Methods

        /// <summary>
        /// Each step is compared against the fields of ProcessStepFlow in turn, and a step matching
        /// none of the four branches leaves the screen unchanged. The scroll calls are skipped when
        /// no employee row is selected.
        /// </summary>
        public void SetStep(ProcessStep step)
        {
            if (step == ProcessStepFlow.EmployeeInfoContactInfoStep)
            {
                // Assigning StepMode first lets its setter switch the highlight set before the tab
                // changes.
                this.StepMode = StepModes.ContactInfo;
                this.tabControl.SelectedItem = employeeEntryTab;
                if (this.leftGrid.SelectedItem != null)
                {
                    this.leftGrid.ScrollIntoView(leftGrid.SelectedItem, this.ssnColumn);
                }
            }
            else if (step == ProcessStepFlow.EmployeeInfoCoveredIndividualsStep)
            {
                this.StepMode = StepModes.CoveredIndividuals;
                this.tabControl.SelectedItem = this.coveredIndividualsTab;
                if (this.leftGrid.SelectedItem != null)
                {
                    this.leftGrid.ScrollIntoView(leftGrid.SelectedItem, this.coveredIndividualsColumn);
                }
            }
            else if (step == ProcessStepFlow.EmployeeInfoElectronicDeliveryStep)
            {
                this.StepMode = StepModes.ElectronicDelivery;
                this.tabControl.SelectedItem = employeeEntryTab;
                if (this.leftGrid.SelectedItem != null)
                {
                    this.leftGrid.ScrollIntoView(leftGrid.SelectedItem, this.emailAddressColumn);
                }
            }
            else if (step == ProcessStepFlow.EmployeeInfoCoverageStep)
            {
                // The previous mode is captured before it is overwritten, because the cleanup
                // checks below run only on the electronic delivery to coverage transition, not on
                // every entry to coverage.
                StepModes stepModes = this.StepMode;
                this.StepMode = StepModes.Coverage;
                this.tabControl.SelectedItem = employeeEntryTab;
                if (stepModes == StepModes.ElectronicDelivery)
                {
                    // Offer codes for which an employee share value is rejected.
                    List<string> offerCodesThatRequireBlankEmployeeShare = new List<string> { "1A", "1F", "1G", "1H", "1I" };
                    // Yields one (employee, month key) pair for each month whose offer is in the
                    // list and has a share. For "AllYear" the pair is produced if any of the 13
                    // EmpShare fields is non-empty. For example, AllYearOffer "1A" with only
                    // MarEmpShare "50" gives (emp, "AllYear"). ToList fixes the result, so Any,
                    // the reset loop and Distinct all see the same pairs even though the loop
                    // changes the values the query reads.
                    var queryForEmployeesWithEmployeeShares = (from emp in this.WindowVm.Employees
                                                               let monthName = new List<string> { "AllYear", "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec" }
                                                               from m in monthName
                                                               where offerCodesThatRequireBlankEmployeeShare.Contains(emp.Employee.Get(m + "Offer")) &&
                                                                     (m == "AllYear"
                                                                         ? (from yr in monthName
                                                                            where !string.IsNullOrEmpty(emp.Employee.Get<string>(yr + "EmpShare", true))
                                                                            select yr).Count() > 0
                                                                         : !string.IsNullOrEmpty(emp.Employee.Get<string>(m + "EmpShare", true)))
                                                               select new Tuple<AcaSupport.F1095C.Y2021.Employee, string>(Employee(emp.Employee), m)).ToList();

                    if (queryForEmployeesWithEmployeeShares.Any())
                    {
                        // The values are cleared only when the dialog returns true; otherwise the
                        // shares are left as entered.
                        if (new EmployeeShareRejectionAlertWindow { Owner = PreparerWindow.Instance }.ShowDialog().Value)
                        {
                            foreach (Tuple<AcaSupport.F1095C.Y2021.Employee, string> empToReset in queryForEmployeesWithEmployeeShares)
                            {
                                // An "AllYear" match may come from any month's share, so all 13
                                // share fields are blanked, not just AllYearEmpShare.
                                if (empToReset.Item2 == "AllYear")
                                {
                                    foreach (string mon in new List<string> { "AllYear", "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec" })
                                    {
                                        empToReset.Item1.Set(mon + "EmpShare", "");
                                    }
                                }
                                else
                                {
                                    // A monthly match clears only that month's share, e.g. ("Jan")
                                    // clears JanEmpShare.
                                    empToReset.Item1.Set(empToReset.Item2 + "EmpShare", "");
                                }
                            }
                            // Distinct makes sure an employee matched on several months is
                            // validated only once, after all of its shares are cleared.
                            foreach (var employee in queryForEmployeesWithEmployeeShares.Select(em => em.Item1).Distinct())
                            {
                                ValidationManager.Instance.ValidateEmployeeData(this.WindowVm.CompanyVm.Company, employee);
                            }
                        }
                    }
                    // Wider code list than the share check, adding 1B to 1E, 1J and 1K.
                    var offerCodesThatRequireAgeToBeBlank = new List<string> { "1A", "1B", "1C", "1D", "1E", "1F", "1G", "1H", "1I", "1J", "1K" };
                    // Selects employees with a JanOneAge value whose AllYearOffer is in the list,
                    // or whose twelve monthly offers are each non-empty and in the list. Twelve
                    // offers in the list but one blank month does not match. The query is
                    // deferred: it runs for Any and again when the loop below enumerates it.
                    var queryForEmployeesWithOneAgeInJanForAllMonths = from emp in this.WindowVm.Employees
                                                                       let janOneAge = emp.Employee.Get<string>("JanOneAge", true)
                                                                       where janOneAge != "" &&
                                                                             (offerCodesThatRequireAgeToBeBlank.Contains(emp.Employee.Get("AllYearOffer")) ||
                                                                              (offerCodesThatRequireAgeToBeBlank.Contains(emp.Employee.Get("JanOffer")) &&
                                                                               emp.Employee.Get<string>("JanOffer", true) != "" &&
                                                                               offerCodesThatRequireAgeToBeBlank.Contains(
                                                                                   emp.Employee.Get("FebOffer")) && emp.Employee.Get<string>("FebOffer", true) != "" &&
                                                                               offerCodesThatRequireAgeToBeBlank.Contains(
                                                                                   emp.Employee.Get("MarOffer")) && emp.Employee.Get<string>("MarOffer", true) != "" &&
                                                                               offerCodesThatRequireAgeToBeBlank.Contains(
                                                                                   emp.Employee.Get("AprOffer")) && emp.Employee.Get<string>("AprOffer", true) != "" &&
                                                                               offerCodesThatRequireAgeToBeBlank.Contains(
                                                                                   emp.Employee.Get("MayOffer")) && emp.Employee.Get<string>("MayOffer", true) != "" &&
                                                                               offerCodesThatRequireAgeToBeBlank.Contains(
                                                                                   emp.Employee.Get("JunOffer")) && emp.Employee.Get<string>("JunOffer", true) != "" &&
                                                                               offerCodesThatRequireAgeToBeBlank.Contains(
                                                                                   emp.Employee.Get("JulOffer")) && emp.Employee.Get<string>("JulOffer", true) != "" &&
                                                                               offerCodesThatRequireAgeToBeBlank.Contains(
                                                                                   emp.Employee.Get("AugOffer")) && emp.Employee.Get<string>("AugOffer", true) != "" &&
                                                                               offerCodesThatRequireAgeToBeBlank.Contains(
                                                                                   emp.Employee.Get("SepOffer")) && emp.Employee.Get<string>("SepOffer", true) != "" &&
                                                                               offerCodesThatRequireAgeToBeBlank.Contains(
                                                                                   emp.Employee.Get("OctOffer")) && emp.Employee.Get<string>("OctOffer", true) != "" &&
                                                                               offerCodesThatRequireAgeToBeBlank.Contains(
                                                                                   emp.Employee.Get("NovOffer")) && emp.Employee.Get<string>("NovOffer", true) != "" &&
                                                                               offerCodesThatRequireAgeToBeBlank.Contains(
                                                                                   emp.Employee.Get("DecOffer")) && emp.Employee.Get<string>("DecOffer", true) != ""))
                                                                       select emp;



                    if (queryForEmployeesWithOneAgeInJanForAllMonths.Any())
                    {
                        // After confirmation each matching employee has JanOneAge blanked and is
                        // validated right away.
                        if (new Versioned.F1095C.Y2023.Ui.Dialogs.EmployeeJanOneAgeRejectionAlertWindow { Owner = PreparerWindow.Instance }.ShowDialog().Value)
                        {
                            foreach (var emp in queryForEmployeesWithOneAgeInJanForAllMonths)
                            {
                                emp.Employee.Set("JanOneAge", "");
                                ValidationManager.Instance.ValidateEmployeeData(this.WindowVm.CompanyVm.Company, emp.Employee);
                            }
                        }
                    }
                }
                // Runs on every entry to the coverage step, whatever the previous mode was.
                EmployeeUiShared.ResetCoveredIndividuals(false);
            }
        }

        /// <summary>
        /// Employees are validated before the company data, over the whole document's company.
        /// </summary>
        public void Validate()
        {
            ValidationManager.Instance.ValidateAllEmployees(this.m_acaDoc.Company);
            ValidationManager.Instance.ValidateCompanyData(this.m_acaDoc.Company);
        }

        /// <summary>
        /// Runs the syncretize handlers registered with EntityDefManager against the given
        /// employee.
        /// </summary>
        private void runEmployeeSyncretize(AcaSupport.Prototypes.Employee employee)
        {
            EntityDefManager.Instance.RunSyncretizeHandlers(employee);
        }

        /// <summary>
        /// Matches the error to an employee view model by EntityId. SingleOrDefault throws if two
        /// employees share the id, and an unknown id returns without changing anything.
        /// </summary>
        public void SetFocus(EntityValidationError error)
        {
            EmployeeViewModel empViewModel = this.WindowVm.Employees.Where(e => e.Employee.EntityId == error.EntityId).SingleOrDefault();
            if (empViewModel == null)
            {
                return;
            }

            // Row selection mode is set before the selected employee changes.
            setToRowSelectionMode();
            this.WindowVm.SelectedEmployee = empViewModel;

            // An error with an empty property name is not tied to a field, so only the covered
            // individuals tab is shown.
            if (error.PropertyName == "")
            {
                tabControl.SelectedItem = coveredIndividualsTab;
            }
            else
            {
                // Control tags hold entries separated by ';', each a key and value joined by '|'.
                // The first element with a "PROP" entry naming the property is chosen, e.g. Tag
                // "PROP|Ssn;X|y" matches PropertyName "Ssn".
                var target = this.GetAllChildren().OfType<FrameworkElement>().Where(c => c.Tag != null && c.Tag.ToString().Split(";".ToCharArray())
                    .Any(val =>
                    {
                        var pair = val.Split("|".ToCharArray());
                        if (pair.Length == 0)
                        {
                            return false;
                        }

                        return pair[0] == "PROP" && pair[1] == error.PropertyName;
                    })).FirstOrDefault();
                if (target != null)
                {
                    target.Focus();
                }

                // The error's entity name decides the tab: "Employee" errors go to the entry tab,
                // and everything else goes to covered individuals.
                if (error.EntityName == "Employee")
                {
                    tabControl.SelectedItem = employeeEntryTab;
                }
                else
                {
                    tabControl.SelectedItem = coveredIndividualsTab;
                }

                // Also scrolls the grid cell bound to the same property, if a column has one.
                setFocusColumn(empViewModel, error);
            }
        }

        /// <summary>
        /// Searches the left grid's bound columns, then the right grid's, for a binding path equal
        /// to the error's property name. It scrolls that employee's row to the first match and
        /// stops. If nothing matches, neither grid moves.
        /// </summary>
        private void setFocusColumn(EmployeeViewModel employee, EntityValidationError error)
        {
            foreach (GridViewBoundColumnBase col in this.leftGrid.Columns.OfType<GridViewBoundColumnBase>())
            {
                if (RadGridViewUtility.GetColumnPath(col) == error.PropertyName)
                {
                    this.leftGrid.ScrollIntoView(employee, col);
                    return;
                }
            }

            foreach (GridViewBoundColumnBase col in this.rightGrid.Columns.OfType<GridViewBoundColumnBase>())
            {
                if (RadGridViewUtility.GetColumnPath(col) == error.PropertyName)
                {
                    this.rightGrid.ScrollIntoView(employee, col);
                    return;
                }
            }
        }

        #endregion

        /// <summary>
        /// The link and the menu item both go through AddCoveredIndividual, so their behavior stays
        /// identical.
        /// </summary>
        private void AddCoveredIndividualLink_Click(object sender, RoutedEventArgs e)
        {
            this.AddCoveredIndividual();
        }

        /// <summary>
        /// Pending validation errors are cleared before the step changes to company info.
        /// </summary>
        private void JumpToCompanyInfoLink_Click(object sender, RoutedEventArgs e)
        {
            this.WindowVm.ValidationErrors.Clear();
            PreparerWindow.Instance.Vm.CurrentStep = ProcessStepFlow.CompanyInfoStep;
        }

        private void AddCoveredIndividualMenuItem_Click(object sender, RoutedEventArgs e)
        {
            this.AddCoveredIndividual();
        }

        #region IEmployeeEditor Members

        public void AddEmployee()
        {
            this.finishAddEmployee(this.addEmployee());
        }

        /// <summary>
        /// The cast throws InvalidCastException when the employee is not the 2021 1095-C Employee
        /// type.
        /// </summary>
        public void AddExistingEmployee(AcaSupport.Prototypes.Employee employee)
        {
            this.finishAddEmployee(this.addExistingEmployee((AcaSupport.F1095C.Y2021.Employee)employee));
        }
        #endregion

        /// <summary>
        /// Brings the new row into view and opens the entry tab so typing starts in the SSN box.
        /// </summary>
        private void finishAddEmployee(EmployeeViewModel employeeVm)
        {
            this.leftGrid.ScrollIntoView(employeeVm);
            this.tabControl.SelectedItem = this.employeeEntryTab;
            this.ssnTextbox.Focus();
        }

        private EmployeeViewModel addEmployee()
        {
            AcaSupport.F1095C.Y2021.Employee newEmployee = new AcaSupport.F1095C.Y2021.Employee();
            // Only fills the country when the new entity has none, defaulting it to "US".
            if (string.IsNullOrEmpty(newEmployee.CountryCode))
            {
                newEmployee.CountryCode = "US";
            }
            return this.addExistingEmployee(newEmployee);
        }

        /// <summary>
        /// With change tracking on, the employee is flagged New, which later lets removal delete it
        /// outright. The view model copies the covered individual count and shares the entity's
        /// validation error collection. It is subscribed before it joins the list and becomes
        /// selected, and the syncretize handlers and session edit record run last on the attached
        /// employee.
        /// </summary>
        private EmployeeViewModel addExistingEmployee(AcaSupport.F1095C.Y2021.Employee employee)
        {
            if (Entity.IsChangeTrackingEnabled)
            {
                employee.AcdStatus = AcdStatus.New;
            }
            this.WindowVm.CompanyVm.Company.Employees.Add(employee);
            var empViewModel = new EmployeeViewModel
            {
                Employee = employee,
                HighlightedProperties = new ObservableCollection<string>(),
                CoveredIndividualCount = employee.CoveredIndividuals.Count,
                ValidationErrors = employee.PropertyValidationErrors
            };
            this.subscribeToEvents(empViewModel);

            this.WindowVm.Employees.Add(empViewModel);
            this.WindowVm.SelectedEmployee = empViewModel;

            runEmployeeSyncretize(empViewModel.Employee);
            SessionEdits.AddEmployee(empViewModel.Employee);
            return empViewModel;
        }

        public void AddCoveredIndividual()
        {
            this.addCoveredIndividual();
        }

        /// <summary>
        /// Needs a selected employee, otherwise the SelectedEmployee dereference throws. The new
        /// individual goes into both the entity list and the view model list and becomes selected.
        /// </summary>
        private CoveredIndividualViewModel addCoveredIndividual()
        {
            AcaSupport.F1095C.Y2021.CoveredIndividual newCoveredIndividual = new AcaSupport.F1095C.Y2021.CoveredIndividual();
            if (Entity.IsChangeTrackingEnabled)
            {
                newCoveredIndividual.AcdStatus = AcdStatus.New;
            }
            this.WindowVm.SelectedEmployee.Employee.CoveredIndividuals.Add(newCoveredIndividual);
            var vm = EmployeeUiShared.CreateCoveredIndividualVm(newCoveredIndividual);
            this.WindowVm.CoveredIndividuals.Add(vm);
            this.WindowVm.SelectedCoveredIndividual = vm;
            // The count on the view model is a copied number, not computed from the list, so it is
            // kept in step here by hand.
            this.WindowVm.SelectedEmployee.CoveredIndividualCount++;
            this.WindowVm.HasCoveredIndividuals = true;

            ValidationManager.Instance.ValidateCoveredIndividualData(this.WindowVm.CompanyVm.Company,
                this.WindowVm.SelectedEmployee.Employee, newCoveredIndividual);
            // The employee is revalidated too, since its covered individual list has changed.
            ValidationManager.Instance.ValidateEmployeeData(this.m_acaDoc.Company, this.WindowVm.SelectedEmployee.Employee);
            return vm;
        }

        public void RemoveSelectedEmployee()
        {
            if (this.WindowVm.SelectedEmployee == null)
            {
                return;
            }

            var vm = this.WindowVm.SelectedEmployee;

            // In correction mode an already-filed employee is never removed. Confirming the dialog
            // clears all 13 share fields and sets AllYearOffer to "1H". Either way the method
            // returns here.
            if (WindowVm.IsCorrectionMode && vm.Entity.AcdStatus != AcdStatus.New)
            {
                if (new RemoveEmployeeDeniedCorrections().ShowDialog(PreparerWindow.Instance).Value)
                {
                    ((AcaSupport.F1095C.Y2021.Employee)vm.Entity).AllYearEmpShare = "";
                    ((AcaSupport.F1095C.Y2021.Employee)vm.Entity).JanEmpShare = "";
                    ((AcaSupport.F1095C.Y2021.Employee)vm.Entity).FebEmpShare = "";
                    ((AcaSupport.F1095C.Y2021.Employee)vm.Entity).MarEmpShare = "";
                    ((AcaSupport.F1095C.Y2021.Employee)vm.Entity).AprEmpShare = "";
                    ((AcaSupport.F1095C.Y2021.Employee)vm.Entity).MayEmpShare = "";
                    ((AcaSupport.F1095C.Y2021.Employee)vm.Entity).JunEmpShare = "";
                    ((AcaSupport.F1095C.Y2021.Employee)vm.Entity).JulEmpShare = "";
                    ((AcaSupport.F1095C.Y2021.Employee)vm.Entity).AugEmpShare = "";
                    ((AcaSupport.F1095C.Y2021.Employee)vm.Entity).SepEmpShare = "";
                    ((AcaSupport.F1095C.Y2021.Employee)vm.Entity).OctEmpShare = "";
                    ((AcaSupport.F1095C.Y2021.Employee)vm.Entity).NovEmpShare = "";
                    ((AcaSupport.F1095C.Y2021.Employee)vm.Entity).DecEmpShare = "";

                    ((AcaSupport.F1095C.Y2021.Employee)vm.Entity).AllYearOffer = "1H";
                }
                return;
            }

            EmployeeViewModel newSelectedEmployee = null;
            // Pending cell edits in both grids are cancelled before any row is removed.
            this.leftGrid.CancelEdit();
            this.rightGrid.CancelEdit();
            if (Entity.IsChangeTrackingEnabled && (vm.Employee).AcdStatus != AcdStatus.New)
            {
                // The flag is raised only for the duration of the correction call. The same view
                // model stays selected afterward.
                m_isResettingSelectedEmployee = true;
                EmployeeUiShared.RemoveEmployeeForCorrection(vm.Employee);
                m_isResettingSelectedEmployee = false;

                newSelectedEmployee = vm;
            }
            else
            {
                // The index is taken before removal so the row that slides into its place can be
                // selected. For example, removing index 2 of 3 leaves a count of 2, so the index
                // drops to 1. Removing the only employee gives -1 and no selection.
                int vmIndex = this.WindowVm.Employees.IndexOf(vm);
                this.WindowVm.Employees.Remove(vm);
                ObservableCollection<AcaSupport.Prototypes.Employee> employees = this.Company().Employees;
                employees.Remove(vm.Employee);
                if (vmIndex >= employees.Count)
                {
                    vmIndex--;
                }

                if (vmIndex >= 0)
                {
                    newSelectedEmployee = this.WindowVm.Employees[vmIndex];
                }
                else
                {
                    newSelectedEmployee = null;
                }
            }

            // Summary errors for the removed entity are purged and the removal is recorded for the
            // session, whichever path was taken.
            AggregatedSummaryValidationErrors.Instance.RemoveAll(e => e.EntityId == vm.Entity.EntityId);
            SessionEdits.RemoveEmployee(vm.Employee);
            EmployeeUiShared.ResetCoveredIndividuals(false);
            // The selection is set only when there is a replacement, so it is not cleared here.
            if (newSelectedEmployee != null)
            {
                this.WindowVm.SelectedEmployee = newSelectedEmployee;
            }
        }

        /// <summary>
        /// Nothing is done without a selection or when the selected individual is already Deleted
        /// or ToBeDeleted.
        /// </summary>
        public void RemoveSelectedCoveredIndividual()
        {
            if (this.WindowVm.SelectedCoveredIndividual == null ||
                this.WindowVm.SelectedCoveredIndividual.CoveredIndividual.AcdStatus == AcdStatus.Deleted ||
                this.WindowVm.SelectedCoveredIndividual.CoveredIndividual.AcdStatus == AcdStatus.ToBeDeleted)
            {
                return;
            }

            var vm = this.WindowVm.SelectedCoveredIndividual;
            AggregatedSummaryValidationErrors.Instance.RemoveAll(e => e.EntityId == vm.Entity.EntityId);

            CoveredIndividualViewModel newSelectedCovInd = null;

            this.coveredIndividualsGrid.CancelEdit();
            // The index counts only rows that are not Deleted or ToBeDeleted, matching what the
            // grid shows.
            int vmIndex = WindowVm.CoveredIndividuals
                .Where(i => (i.CoveredIndividual.AcdStatus != AcdStatus.Deleted) && (i.CoveredIndividual.AcdStatus != AcdStatus.ToBeDeleted))
                .FindIndex(i => i == vm);

            // Tracked individuals that are not New go through the correction routine and stay
            // selected instead of being removed.
            if (Entity.IsChangeTrackingEnabled
                && (vm.CoveredIndividual).AcdStatus != AcdStatus.New)
            {
                EmployeeUiShared.RemoveCoveredIndividualForCorrection(vm.CoveredIndividual);
                newSelectedCovInd = vm;
            }
            else
            {
                // The selection is cleared before the row leaves the collection, and
                // HasCoveredIndividuals drops to false when the count reaches zero.
                WindowVm.SelectedCoveredIndividual = null;
                WindowVm.CoveredIndividuals.Remove(vm);
                this.WindowVm.SelectedEmployee.Employee.CoveredIndividuals.Remove(vm.CoveredIndividual);
                WindowVm.SelectedEmployee.CoveredIndividualCount--;
                if (WindowVm.SelectedEmployee.CoveredIndividualCount == 0)
                {
                    WindowVm.HasCoveredIndividuals = false;
                }

                if (vmIndex < WindowVm.CoveredIndividuals.Count)
                {
                    newSelectedCovInd = WindowVm.CoveredIndividuals[vmIndex];
                }
                else if (WindowVm.CoveredIndividuals.Count > 0)
                {
                    newSelectedCovInd = WindowVm.CoveredIndividuals[WindowVm.CoveredIndividuals.Count - 1];
                }
            }
            // The choice is recomputed over visible rows and overrides the one above. With visible
            // A, B, C, removing B (index 1) picks C. Removing C (index 2) with two visible left
            // picks the last one, B.
            var temp = WindowVm.CoveredIndividuals
            .Where(i => (i.CoveredIndividual.AcdStatus != AcdStatus.Deleted) && (i.CoveredIndividual.AcdStatus != AcdStatus.ToBeDeleted));
            var x = temp.Count();
            if (vmIndex > -1 && vmIndex < x)
            {
                newSelectedCovInd = temp.ElementAt(vmIndex);
            }
            else if (x > 0)
            {
                newSelectedCovInd = temp.ElementAt(x - 1);
            }

            // All of the employee's covered individuals are revalidated, because removal can
            // change rules that span the list.
            ValidationManager.Instance.ValidateAllCoveredIndividuals(this.m_acaDoc.Company, this.WindowVm.SelectedEmployee.Employee);

            // The pick is applied only if it is still in the collection.
            if (newSelectedCovInd != null && WindowVm.CoveredIndividuals.IndexOf(newSelectedCovInd) > -1)
            {
                WindowVm.SelectedCoveredIndividual = newSelectedCovInd;
            }

            // The covered individual list is reset with the grid's scroll offsets kept, so the
            // view does not jump.
            EmployeeUiShared.PerformActionWhilePreservingScrollViewerOffsets(this.coveredIndividualsGrid, () => EmployeeUiShared.ResetCoveredIndividuals(newSelectedCovInd != null));
        }

        #region Properties

        /// <summary>
        /// Setting the mode re-applies highlights even when the value is unchanged. A mode outside
        /// the four cases throws NotImplementedException after the field is already stored.
        /// </summary>
        public StepModes StepMode
        {
            get { return this.m_stepMode; }
            set
            {
                this.m_stepMode = value;

                switch (value)
                {
                    case StepModes.ContactInfo:
                        setHighlights("CONTACTINFO");
                        break;
                    case StepModes.CoveredIndividuals:
                        setHighlights("COVEREDINDIVIDUALS");
                        break;
                    case StepModes.ElectronicDelivery:
                        setHighlights("ELECTRONICDELIVERY");
                        break;
                    case StepModes.Coverage:
                        setHighlights("COVERAGE");
                        break;
                    default:
                        throw new NotImplementedException();
                }
            }
        }

        #endregion
    }
}
