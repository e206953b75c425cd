/*
 * Handles the employee editor's step switching, jumping to a validation error, and adding or
 * removing employees and covered individuals. SetStep picks the tab, the highlight set and the
 * scroll column for each step. When moving from electronic delivery to coverage, it finds share
 * amounts and Jan-one ages that conflict with offer codes and, after a confirming dialog, blanks
 * them and revalidates. Adds and removes keep three things in step: the company model's lists, the
 * window view model's collections, and the current selection. With change tracking on, records not
 * marked Added go to the shared correction helpers instead of being deleted.
 */
namespace AcaPreparer.F1095C.Y2024 {
    using ICSharpCode.SharpZipLib.Zip;
    using Microsoft.CSharp.RuntimeBinder;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Collections.ObjectModel;
    using System.Windows;
    using System.Windows.Controls;
    using Telerik.Windows.Controls;
    using Telerik.Windows.Controls.GridView;
    using AcaSupport;
    using AcaSupport.F1095C.Y2024;
    using CoveredIndividual = AcaSupport.F1095C.Y2024.CoveredIndividual;
    using Employee = AcaSupport.F1095C.Y2024.Employee;
    using AcaPreparer.Y2024;


    public partial class EmployeeUi : UserControl,IProcessStepUiNew,IEmployeeEditor {

#region ApplyVm Methods

        /// <summary>
        /// Each recognized step sets StepMode, which re-highlights fields, and brings the matching
        /// tab forward; any other step changes nothing. When a row is selected, the left grid
        /// scrolls so the column tied to that step is visible.
        /// </summary>
        public void SetStep(ProcessStep step) {
            if (step == ProcessStepFlow.EmployeeInfoContactInfoStep) {
                StepMode = StepModes.ContactInfo;
                tabControl.SelectedItem = employeeEntryTab;
                var item = leftGrid.SelectedItem;
                if (item != null)
                    leftGrid.ScrollIntoView(item, ssnColumn);
            }
            else if (step == ProcessStepFlow.EmployeeInfoCoveredIndividualsStep) {
                StepMode = StepModes.CoveredIndividuals;
                tabControl.SelectedItem = coveredIndividualsTab;
                var item = leftGrid.SelectedItem;
                if (item != null)
                    leftGrid.ScrollIntoView(item, coveredIndividualsColumn);
            }
            else if (step == ProcessStepFlow.EmployeeInfoElectronicDeliveryStep) {
                StepMode = StepModes.ElectronicDelivery;
                tabControl.SelectedItem = employeeEntryTab;
                var item = leftGrid.SelectedItem;
                if (item != null)
                    leftGrid.ScrollIntoView(item, emailAddressColumn);
            }
            else if (step == ProcessStepFlow.EmployeeInfoCoverageStep) {
                // The previous mode is captured before StepMode is overwritten, because the share
                // and age cleanup below runs only when the user arrives from the electronic
                // delivery step.
                var oldMode = StepMode;
                StepMode = StepModes.Coverage;
                tabControl.SelectedItem = employeeEntryTab;

                if (oldMode == StepModes.ElectronicDelivery) {
                    // An employee share entered for a period whose offer is one of these codes is
                    // flagged for clearing.
                    var offerCodesToReject = new List<string> { "1A", "1F", "1G", "1H", "1I" };
                    // These strings double as key prefixes: "AllYear" + "Offer" reads
                    // AllYearOffer, and "Jan" + "EmpShare" reads JanEmpShare.
                    var allShareMonthsOrAllYear = new List<string> { "AllYear", "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec" };
                    var employeeMonthOrAllYearTuples = new List<Tuple<Employee, string>>();


                    // Builds (employee, period) pairs where the period's offer is a rejected code
                    // and a share is present. An employee can appear in several pairs, one per
                    // matching period.
                    foreach (var employee in WindowVm.Employees) {
                        foreach (var shareMonthOrAllYear in allShareMonthsOrAllYear) {
                            var entityValue = employee.Employee.Get(shareMonthOrAllYear + "Offer");
                            if (!offerCodesToReject.Contains(entityValue))
                                continue;

                            // For an all-year offer, a pair is added if any of the thirteen share
                            // fields is non-empty, AllYearEmpShare included. For example,
                            // AllYearOffer "1A" with only MarEmpShare filled still yields
                            // ("AllYear").
                            if (shareMonthOrAllYear == "AllYear") {
                                bool atLeastOneMonthHasAnEntry = false;
                                foreach (var month in allShareMonthsOrAllYear) {
                                    if (!string.IsNullOrEmpty(employee.Employee.Get<string>(month + "EmpShare", true))) {
                                        atLeastOneMonthHasAnEntry = true;
                                        break;
                                    }
                                }
                                if (atLeastOneMonthHasAnEntry)
                                    employeeMonthOrAllYearTuples.Add(Tuple.Create(AsEmployee(employee.Employee), shareMonthOrAllYear));
                            }
                            else {
                                if (!string.IsNullOrEmpty(employee.Employee.Get<string>(shareMonthOrAllYear + "EmpShare", true)))
                                    employeeMonthOrAllYearTuples.Add(Tuple.Create(AsEmployee(employee.Employee), shareMonthOrAllYear));
                            }
                        }
                    }

                    // Nothing is shown or changed when no pair was found; otherwise the alert is
                    // modal and owned by the main window.
                    if (employeeMonthOrAllYearTuples.Any()) {
                        var window = new EmployeeShareRejectionAlertWindow();
                        window.Owner = PreparerWindow.Instance;
                        bool? result = window.ShowDialog();
                        // Shares are cleared only when the dialog returns true; declining leaves
                        // every value as entered.
                        if (result.Value == true) {
                            foreach (var employeeMonthOrAllYearTuple in employeeMonthOrAllYearTuples) {
                                // An "AllYear" pair blanks all thirteen share fields, while a
                                // month pair blanks only that month's field.
                                if (employeeMonthOrAllYearTuple.Item2 == "AllYear") {
                                    foreach (var data in allShareMonthsOrAllYear) {
                                        employeeMonthOrAllYearTuple.Item1[data + "EmpShare"] = "";
                                    }
                                }
                                else {
                                    employeeMonthOrAllYearTuple.Item1[employeeMonthOrAllYearTuple.Item2 + "EmpShare"] = "";
                                }
                            }

                            // Distinct drops repeated entries by default equality, so an employee
                            // listed for several periods is validated once when those entries
                            // compare equal.
                            var employees = employeeMonthOrAllYearTuples.Select(em => em.Item1).Distinct();
                            foreach (var employee in employees)
                                ValidationManager.Instance.ValidateEmployeeData(WindowVm.CompanyVm.Company, employee);
                        }
                    }

                    // Jan 1 Age prompt
                    List<string> offerCodesThatRequireAgeToBeBlank = new List<string> { "1A", "1B", "1C", "1D", "1E", "1F", "1G", "1H", "1I", "1J", "1K" };
                    // Selects employees with a non-empty JanOneAge whose AllYearOffer is in the
                    // list, or whose twelve monthly offers are all non-empty and all in the list.
                    // For example, offer "1E" January through November with December blank is not
                    // selected unless AllYearOffer matches. The query is deferred, so it is
                    // evaluated again when iterated after the dialog.
                    IEnumerable<PreparerWindow.ViewModel.EmployeeViewModel> employeesWithAge = WindowVm.Employees.Where(emp =>
                        emp.Employee.Get<string>("JanOneAge", true) != ""
                        && (offerCodesThatRequireAgeToBeBlank.Contains(emp.Employee.Get("AllYearOffer"))
                        || (
                          offerCodesThatRequireAgeToBeBlank.Contains(emp.Employee.Get("JanOffer")) && emp.Employee.Get<string>("JanOffer", true) != ""
                       && offerCodesThatRequireAgeToBeBlank.Contains(emp.Employee.Get("FebOffer")) && emp.Employee.Get<string>("FebOffer", true) != ""
                       && offerCodesThatRequireAgeToBeBlank.Contains(emp.Employee.Get("MarOffer")) && emp.Employee.Get<string>("MarOffer", true) != ""
                       && offerCodesThatRequireAgeToBeBlank.Contains(emp.Employee.Get("AprOffer")) && emp.Employee.Get<string>("AprOffer", true) != ""
                       && offerCodesThatRequireAgeToBeBlank.Contains(emp.Employee.Get("MayOffer")) && emp.Employee.Get<string>("MayOffer", true) != ""
                       && offerCodesThatRequireAgeToBeBlank.Contains(emp.Employee.Get("JunOffer")) && emp.Employee.Get<string>("JunOffer", true) != ""
                       && offerCodesThatRequireAgeToBeBlank.Contains(emp.Employee.Get("JulOffer")) && emp.Employee.Get<string>("JulOffer", true) != ""
                       && offerCodesThatRequireAgeToBeBlank.Contains(emp.Employee.Get("AugOffer")) && emp.Employee.Get<string>("AugOffer", true) != ""
                       && offerCodesThatRequireAgeToBeBlank.Contains(emp.Employee.Get("SepOffer")) && emp.Employee.Get<string>("SepOffer", true) != ""
                       && offerCodesThatRequireAgeToBeBlank.Contains(emp.Employee.Get("OctOffer")) && emp.Employee.Get<string>("OctOffer", true) != ""
                       && offerCodesThatRequireAgeToBeBlank.Contains(emp.Employee.Get("NovOffer")) && emp.Employee.Get<string>("NovOffer", true) != ""
                       && offerCodesThatRequireAgeToBeBlank.Contains(emp.Employee.Get("DecOffer")) && emp.Employee.Get<string>("DecOffer", true) != "")));

                    if (employeesWithAge.Any()) {

                        // The same confirm pattern is used: ages are cleared and each affected
                        // employee revalidated only when the dialog returns true.
                        var window = new Versioned.F1095C.Y2023.Ui.Dialogs.EmployeeJanOneAgeRejectionAlertWindow();
                        window.Owner = PreparerWindow.Instance;
                        bool? result = window.ShowDialog();
                        if (result.Value == true) {
                            foreach (var employee in employeesWithAge) {
                                employee.Employee.Set("JanOneAge", "");
                                ValidationManager.Instance.ValidateEmployeeData(WindowVm.CompanyVm.Company, employee.Employee);
                            }
                        }
                    }

                }
                // Covered individuals are reset on every entry to the coverage step, whatever mode
                // came before.
                EmployeeUiShared.ResetCoveredIndividuals(false);
            }
        }

        /// <summary>
        /// Revalidates every employee first, then the company-level data, both against the loaded
        /// document's company.
        /// </summary>
        public void Validate() {
            ValidationManager.Instance.ValidateAllEmployees(m_acaDoc.Company);
            ValidationManager.Instance.ValidateCompanyData(m_acaDoc.Company);
        }

#endregion

        /// <summary>
        /// Runs whatever syncretize handlers the entity definitions register for this employee;
        /// called after a new employee is added to the lists.
        /// </summary>
        private void runEmployeeSyncretize(AcaSupport.Prototypes.Employee employee) {
            EntityDefManager.Instance.RunSyncretizeHandlers(employee);
        }

        /// <summary>
        /// Looks up the employee by the error's EntityId and returns quietly if none matches;
        /// SingleOrDefault throws if more than one does. Row selection mode is set before the
        /// employee is selected.
        /// </summary>
        public void SetFocus(EntityValidationError error) {
            var selectEmployee = (from em in WindowVm.Employees
                                  where em.Employee.EntityId == error.EntityId
                                  select em).SingleOrDefault();

            if (selectEmployee == null)
                return;

            setToRowSelectionMode();
            WindowVm.SelectedEmployee = selectEmployee;

            // An error with an empty property name only switches to the covered individuals tab,
            // with no field to focus or column to scroll to.
            if (error.PropertyName == "") {
                tabControl.SelectedItem = coveredIndividualsTab;
                return;
            }

            // Tags hold ';'-separated entries, each split on '|'; an entry "PROP|Name" marks the
            // element bound to Name. For example, Tag "PROP|Ssn;X|Y" matches an error on "Ssn".
            // The first such element in visual-tree order gets focus.
            FrameworkElement focusedElement = (from c in FindVisualChild.GetAllChildren(this).OfType<FrameworkElement>()
                                               where c.Tag != null && c.Tag.ToString().Split(";".ToCharArray()).Select((s) => {
                                                   var ss = s.Split("|".ToCharArray());
                                                   if (ss.Length == 0)
                                                       return false;

                                                   if (ss[0] != "PROP")
                                                       return false;
                                              
                                                   return ss[1] == error.PropertyName;
                                               }).Contains(true)
                                               select c).FirstOrDefault();
            if (focusedElement != null)
                focusedElement.Focus();

            // Employee errors show the entry tab; errors on any other entity show the covered
            // individuals tab.
            if (error.EntityName == "Employee")
                tabControl.SelectedItem = employeeEntryTab;
            else
                tabControl.SelectedItem = coveredIndividualsTab;

            setFocusColumn(selectEmployee, error);
        }

        /// <summary>
        /// Searches the left grid's bound columns, then the right grid's, and scrolls to the first
        /// column whose path equals the error's property; if none matches, no grid scrolls.
        /// </summary>
        private void setFocusColumn(PreparerWindow.ViewModel.EmployeeViewModel employee, EntityValidationError error) {
            foreach (GridViewBoundColumnBase c in leftGrid.Columns.OfType<GridViewBoundColumnBase>()) {
                if (RadGridViewUtility.GetColumnPath(c) == error.PropertyName) {
                    leftGrid.ScrollIntoView(employee, c);
                    return;
                }
            }
            foreach (GridViewBoundColumnBase c in rightGrid.Columns.OfType<GridViewBoundColumnBase>()) {
                if (RadGridViewUtility.GetColumnPath(c) == error.PropertyName) {
                    rightGrid.ScrollIntoView(employee, c);
                    return;
                }
            }
        }

        private void AddCoveredIndividualLink_Click(object sender, RoutedEventArgs e) {
            AddCoveredIndividual();
        }

        /// <summary>
        /// Clears the listed validation errors, then switches the main window to the company info
        /// step.
        /// </summary>
        private void JumpToCompanyInfoLink_Click(object sender, RoutedEventArgs e) {
            WindowVm.ValidationErrors.Clear();
            PreparerWindow.Instance.Vm.CurrentStep = ProcessStepFlow.CompanyInfoStep;
        }

        private void AddCoveredIndividualMenuItem_Click(object sender, RoutedEventArgs e) {
            AddCoveredIndividual();
        }

        /// <summary>
        /// New and existing employees both pass through addExistingEmployee and then
        /// finishAddEmployee, which scrolls to the row, shows the entry tab and focuses the SSN
        /// box.
        /// </summary>
        public void AddEmployee() {
            finishAddEmployee(addEmployee());
        }

        public void AddExistingEmployee(AcaSupport.Prototypes.Employee employee) {
            // The argument must be the Y2024 Employee type; any other subtype makes this cast
            // throw.
            finishAddEmployee(addExistingEmployee((Employee)employee));
        }

        private void finishAddEmployee(PreparerWindow.ViewModel.EmployeeViewModel employeeVm) {
            leftGrid.ScrollIntoView(employeeVm);
            tabControl.SelectedItem = employeeEntryTab;
            ssnTextbox.Focus();
        }

        private PreparerWindow.ViewModel.EmployeeViewModel addEmployee() {
            var employee = new Employee();

            // A blank country code defaults to "US" before the employee joins the lists.
            if (string.IsNullOrEmpty(employee.CountryCode))
                employee.CountryCode = "US";

            return addExistingEmployee(employee);
        }

        /// <summary>
        /// Steps run in this order: the employee is marked Added when tracking is on, added to the
        /// company, wrapped in a view model, subscribed, listed and selected. Syncretize runs after
        /// that, and the add is recorded in SessionEdits. The view model's ValidationErrors is the
        /// employee's own PropertyValidationErrors collection, and the count starts from any
        /// covered individuals it already has.
        /// </summary>
        private PreparerWindow.ViewModel.EmployeeViewModel addExistingEmployee(Employee employee) {
            if (Entity.IsChangeTrackingEnabled)
                employee.AcdStatus = AcdStatus.Added;
            WindowVm.CompanyVm.Company.Employees.Add(employee);

            var employeeVm = new PreparerWindow.ViewModel.EmployeeViewModel() {
                Employee = employee,
                HighlightedProperties = new ObservableCollection<string>(),
                CoveredIndividualCount = employee.CoveredIndividuals.Count,
                ValidationErrors = employee.PropertyValidationErrors
            };

            subscribeToEvents(employeeVm);

            WindowVm.Employees.Add(employeeVm);
            WindowVm.SelectedEmployee = employeeVm;

            runEmployeeSyncretize(employeeVm.Employee);

            SessionEdits.AddEmployee(employeeVm.Employee);

            return employeeVm;
        }

        public void AddCoveredIndividual() {
            addCoveredIndividual();
        }

        /// <summary>
        /// Requires a selected employee, since the new record is added to its list. The model list,
        /// the view model list, the selection, the count and HasCoveredIndividuals are all updated
        /// before the new person and then the employee are validated.
        /// </summary>
        private PreparerWindow.ViewModel.CoveredIndividualViewModel addCoveredIndividual() {
            var ci = new CoveredIndividual();
            if (Entity.IsChangeTrackingEnabled)
                ci.AcdStatus = AcdStatus.Added;

            WindowVm.SelectedEmployee.Employee.CoveredIndividuals.Add(ci);

            var coveredIndividualVm = EmployeeUiShared.CreateCoveredIndividualVm(ci);
            WindowVm.CoveredIndividuals.Add(coveredIndividualVm);
            WindowVm.SelectedCoveredIndividual = coveredIndividualVm;
            WindowVm.SelectedEmployee.CoveredIndividualCount++;
            WindowVm.HasCoveredIndividuals = true;

            ValidationManager.Instance.ValidateCoveredIndividualData(WindowVm.CompanyVm.Company, WindowVm.SelectedEmployee.Employee, ci);
            ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);

            return coveredIndividualVm;
        }

        /// <summary>
        /// There are three paths: a refusal in correction mode, a correction-style removal when
        /// tracking is on, and a real delete otherwise. A null selection does nothing.
        /// </summary>
        public void RemoveSelectedEmployee() {
            if (WindowVm.SelectedEmployee == null)
                return;

            var selectedEmployee = WindowVm.SelectedEmployee;

            // In correction mode, an employee not marked Added cannot be removed. Confirming the
            // dialog instead blanks all thirteen share fields and sets AllYearOffer to "1H". The
            // method returns whichever button is chosen.
            if (WindowVm.IsCorrectionMode && selectedEmployee.Entity.AcdStatus != AcdStatus.Added) {
                var messageWindow = new RemoveEmployeeDeniedCorrections();
                bool? ok = messageWindow.ShowDialog(PreparerWindow.Instance);
                if (ok != null && ok.Value == true) {
                    AsEmployee(selectedEmployee.Employee).AllYearEmpShare = "";
                    AsEmployee(selectedEmployee.Employee).JanEmpShare = "";
                    AsEmployee(selectedEmployee.Employee).FebEmpShare = "";
                    AsEmployee(selectedEmployee.Employee).MarEmpShare = "";
                    AsEmployee(selectedEmployee.Employee).AprEmpShare = "";
                    AsEmployee(selectedEmployee.Employee).MayEmpShare = "";
                    AsEmployee(selectedEmployee.Employee).JunEmpShare = "";
                    AsEmployee(selectedEmployee.Employee).JulEmpShare = "";
                    AsEmployee(selectedEmployee.Employee).AugEmpShare = "";
                    AsEmployee(selectedEmployee.Employee).SepEmpShare = "";
                    AsEmployee(selectedEmployee.Employee).OctEmpShare = "";
                    AsEmployee(selectedEmployee.Employee).NovEmpShare = "";
                    AsEmployee(selectedEmployee.Employee).DecEmpShare = "";
                    AsEmployee(selectedEmployee.Employee).AllYearOffer = "1H";
                }
                return;
            }

            PreparerWindow.ViewModel.EmployeeViewModel nextSelectedEmployee = null;

            // Pending grid edits are cancelled before the lists change underneath them.
            leftGrid.CancelEdit();
            rightGrid.CancelEdit();

            // Tracked removal of an existing employee goes through the shared correction helper
            // with m_isResettingSelectedEmployee raised for its duration. The employee stays in
            // the list and stays selected.
            if (Entity.IsChangeTrackingEnabled && selectedEmployee.Employee.AcdStatus != AcdStatus.Added) {
                m_isResettingSelectedEmployee = true;
                EmployeeUiShared.RemoveEmployeeForCorrection(selectedEmployee.Employee);
                m_isResettingSelectedEmployee = false;
                nextSelectedEmployee = selectedEmployee;
            }
            else {
                // The next selection keeps the removed row's position, clamped to the shortened
                // list. With three employees, removing index 2 leaves two, so index 1 is selected;
                // removing the only one gives -1 and no new selection. The clamp relies on the
                // company list and the view model list having the same count.
                int index = WindowVm.Employees.IndexOf(selectedEmployee);
                WindowVm.Employees.Remove(selectedEmployee);

                var employeeList = WindowVm.CompanyVm.Company.Employees;
                employeeList.Remove(selectedEmployee.Employee);
                if (index >= employeeList.Count)
                    index--;
                if (index >= 0)
                    nextSelectedEmployee = WindowVm.Employees[index];
                else
                    nextSelectedEmployee = null;
            }

            // Summary validation errors for the removed employee are dropped on both paths.
            AggregatedSummaryValidationErrors.Instance.RemoveAll(e => e.EntityId == selectedEmployee.Entity.EntityId);

            SessionEdits.RemoveEmployee(selectedEmployee.Employee);

            EmployeeUiShared.ResetCoveredIndividuals(false);

            // When nothing is left to select, the selection property is not assigned here.
            if (nextSelectedEmployee != null)
                WindowVm.SelectedEmployee = nextSelectedEmployee;
        }

        /// <summary>
        /// Does nothing when no covered individual is selected or the selected one is already
        /// marked deleted or correction-deleted.
        /// </summary>
        public void RemoveSelectedCoveredIndividual() {
            if (WindowVm.SelectedCoveredIndividual == null ||
                WindowVm.SelectedCoveredIndividual.CoveredIndividual.AcdStatus == AcdStatus.Deleted ||
                WindowVm.SelectedCoveredIndividual.CoveredIndividual.AcdStatus == AcdStatus.Corrected_Deleted)
                return;

            var selectedElement = WindowVm.SelectedCoveredIndividual;

            AggregatedSummaryValidationErrors.Instance.RemoveAll(e => e.EntityId == selectedElement.Entity.EntityId);

            var nextSelectedCoveredIndividual = (PreparerWindow.ViewModel.CoveredIndividualViewModel)null;
            coveredIndividualsGrid.CancelEdit();

            // The order matters. Do this before deleting the covered indiv
            var index = WindowVm.CoveredIndividuals.Where(i =>
                i.CoveredIndividual.AcdStatus != AcdStatus.Deleted &&
                i.CoveredIndividual.AcdStatus != AcdStatus.Corrected_Deleted).ToList().FindIndex(i => i == selectedElement);

            // Tracked removal of a record not marked Added is delegated to the correction helper,
            // and the same record is kept as the tentative next selection.
            if (Entity.IsChangeTrackingEnabled && selectedElement.CoveredIndividual.AcdStatus != AcdStatus.Added) {
                EmployeeUiShared.RemoveCoveredIndividualForCorrection(selectedElement.CoveredIndividual);
                nextSelectedCoveredIndividual = selectedElement;
            }
            else {
                // Selection is cleared before the row leaves the collection, and the employee's
                // count drops with it; reaching zero turns HasCoveredIndividuals off.
                WindowVm.SelectedCoveredIndividual = null;

                WindowVm.CoveredIndividuals.Remove(selectedElement);
                WindowVm.SelectedEmployee.Employee.CoveredIndividuals.Remove(selectedElement.CoveredIndividual);
                WindowVm.SelectedEmployee.CoveredIndividualCount--;

                if (WindowVm.SelectedEmployee.CoveredIndividualCount == 0)
                    WindowVm.HasCoveredIndividuals = false;

                // A provisional pick, using the same position or else the last row, computed over
                // the full collection.
                if (index < WindowVm.CoveredIndividuals.Count)
                    nextSelectedCoveredIndividual = WindowVm.CoveredIndividuals[index];
                else if (WindowVm.CoveredIndividuals.Count > 0)
                    nextSelectedCoveredIndividual = WindowVm.CoveredIndividuals[WindowVm.CoveredIndividuals.Count - 1];
            }

            // The final pick uses the rows still not deleted and overrides the provisional one.
            // For example, with [A, B, C] and B removed at index 1, C is chosen; with C removed at
            // index 2 from [A, B, C], B is chosen as the last row.
            var coveredIndividualsNotDeleted = WindowVm.CoveredIndividuals.Where(i =>
                i.CoveredIndividual.AcdStatus != AcdStatus.Deleted &&
                i.CoveredIndividual.AcdStatus != AcdStatus.Corrected_Deleted);
            // The count is taken once, and ElementAt re-runs the filter on the collection as it
            // now stands.
            int notDeletedCount = coveredIndividualsNotDeleted.Count();
            if (index > -1 && index < notDeletedCount) {
                nextSelectedCoveredIndividual = coveredIndividualsNotDeleted.ElementAt(index);
            }
            else if (notDeletedCount > 0) {
                nextSelectedCoveredIndividual = coveredIndividualsNotDeleted.ElementAt(notDeletedCount - 1);
            }

            // All of the employee's remaining covered individuals are revalidated, since removing
            // one can change the others' errors.
            ValidationManager.Instance.ValidateAllCoveredIndividuals(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);

            // The pick is applied only if it is still in the collection.
            if (nextSelectedCoveredIndividual != null && WindowVm.CoveredIndividuals.IndexOf(nextSelectedCoveredIndividual) > -1)
                WindowVm.SelectedCoveredIndividual = nextSelectedCoveredIndividual;

            // Rows are rebuilt while the grid's scroll offsets are kept. The flag passed tells the
            // reset whether a next selection exists.
            EmployeeUiShared.PerformActionWhilePreservingScrollViewerOffsets(coveredIndividualsGrid, 
                () => EmployeeUiShared.ResetCoveredIndividuals(nextSelectedCoveredIndividual != null));
        }

        /// <summary>
        /// Setting the mode stores it and then applies the highlight set named for it. An unknown
        /// value throws ArgumentOutOfRangeException only after the field has already been assigned.
        /// </summary>
        public StepModes StepMode {
            get { return m_stepMode; }
            set {
                m_stepMode = value;
                switch (value) {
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
                        throw new ArgumentOutOfRangeException(nameof(value));
                }
            }
        }
    }
}
