/*
 * Drives the per-employee editing screen of a step-by-step preparer. SetStep maps each process
 * step to a StepMode, which sets field highlights, and also to a tab and a grid column to scroll
 * to. On the move from electronic delivery to coverage, it scans employees for offer codes that
 * clash with an entered employee share or a January 1 age, asks the user through dialogs, then
 * clears the values and revalidates. Adding and removing employees and covered individuals keeps
 * the company entity collections, the window view-model lists and selection, and validation state
 * in step. When change tracking is on and an entity was not newly added, removal goes through
 * EmployeeUiShared correction helpers instead of deleting it outright.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using AcaPreparer.Y2022;
using AcaSupport;
using AcaPreparer.F1095C.Y2022;


namespace AcaPreparer.F1095C.Y2022
{
    public partial class EmployeeUi : UserControl, IProcessStepUiNew, IEmployeeEditor
    {
        #region IProcessStepUi Members

        /// <summary>
        /// Each branch sets StepMode first, which applies the highlights. It then picks the tab and
        /// scrolls leftGrid to the selected employee at the column that fits the step. With no
        /// selected row the scroll is skipped, and a step matching none of the four branches
        /// changes nothing.
        /// </summary>
        public void SetStep(ProcessStep step) {
            if (step == ProcessStepFlow.EmployeeInfoContactInfoStep) {
                StepMode = StepModes.ContactInfo;

                tabControl.SelectedItem = employeeEntryTab;

                var employee = leftGrid.SelectedItem;
                if (employee != null) {
                    leftGrid.ScrollIntoView(employee, ssnColumn);
                }
            }
            else if (step == ProcessStepFlow.EmployeeInfoCoveredIndividualsStep) {
                StepMode = StepModes.CoveredIndividuals;

                tabControl.SelectedItem = coveredIndividualsTab;

                var employee = leftGrid.SelectedItem;
                if (employee != null) {
                    leftGrid.ScrollIntoView(employee, coveredIndividualsColumn);
                }
            }
            else if (step == ProcessStepFlow.EmployeeInfoElectronicDeliveryStep) {
                StepMode = StepModes.ElectronicDelivery;

                tabControl.SelectedItem = employeeEntryTab;

                var employee = leftGrid.SelectedItem;
                if (employee != null) {
                    leftGrid.ScrollIntoView(employee, emailAddressColumn);
                }
            }
            else if (step == ProcessStepFlow.EmployeeInfoCoverageStep) {
                // The previous mode is captured before it is overwritten, so the rejection checks
                // below run only when arriving from the electronic delivery step; arriving from
                // any other step skips straight to the reset at the end.
                var originalStepMode = StepMode;

                StepMode = StepModes.Coverage;

                tabControl.SelectedItem = employeeEntryTab;

                if (originalStepMode == StepModes.ElectronicDelivery) {
                    // Offer codes that may not be paired with an employee share; a share only
                    // counts as a conflict when it sits beside one of these codes.
                    var rejectionCodes = new List<string>() { "1A", "1F", "1G", "1H", "1I" };
                    // Key prefixes that are joined with an "Offer" or "EmpShare" suffix to form
                    // property names read through Get, e.g. "Mar" + "Offer" gives "MarOffer".
                    var monthModels = new List<string>() { "AllYear", "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec" };
                    var rejections = new List<Tuple<AcaSupport.F1095C.Y2022.Employee, string>>();
                    foreach (var employeeVm in WindowVm.Employees) {
                        foreach (var monthModel in monthModels) {
                            string combinedKeyOffer = monthModel + "Offer";

                            var value = employeeVm.Employee.Get(combinedKeyOffer);
                            if (rejectionCodes.Contains(value)) {
                                bool containsEmpShare = false;
                                // An AllYear offer conflicts if any of the thirteen share fields,
                                // AllYear included, is non-empty, while a monthly offer conflicts
                                // only with its own month's share. For example, AllYearOffer "1H"
                                // with only JunEmpShare filled is recorded as (employee,
                                // "AllYear"), whereas JanOffer "1A" with an empty JanEmpShare is
                                // skipped.
                                if (monthModel == "AllYear") {
                                    foreach (var month in monthModels) {
                                        if (!string.IsNullOrEmpty(employeeVm.Employee.Get<string>(month + "EmpShare"))) {
                                            containsEmpShare = true;
                                            break;
                                        }
                                    }
                                    if (!containsEmpShare) {
                                        continue;
                                    }
                                }
                                else if (string.IsNullOrEmpty(employeeVm.Employee.Get<string>(monthModel + "EmpShare"))) {
                                    continue;
                                }

                                // One tuple is recorded per conflicting offer slot, so the same
                                // employee can appear several times; the Distinct call below
                                // relies on this.
                                rejections.Add(new Tuple<AcaSupport.F1095C.Y2022.Employee, string>((AcaSupport.F1095C.Y2022.Employee)employeeVm.Employee, monthModel));
                            }
                        }
                    }

                    if (rejections.Any()) {
                        var dialog = new EmployeeShareRejectionAlertWindow();

                        dialog.Owner = PreparerWindow.Instance;

                        // Only a true dialog result clears values; any other result leaves the
                        // data as entered.
                        var result = dialog.ShowDialog().Value;
                        if (result) {
                            foreach (var rejection in rejections) {
                                // An AllYear conflict was detected across all share fields, so all
                                // thirteen are cleared, not only AllYearEmpShare.
                                if (rejection.Item2 == "AllYear") {
                                    foreach (var month in monthModels) {
                                        rejection.Item1.Set(month + "EmpShare", "");
                                    }
                                }
                                else {
                                    rejection.Item1.Set(rejection.Item2 + "EmpShare", "");
                                }
                            }

                            // Each affected employee is revalidated once, after every one of its
                            // share fields has been cleared.
                            var rejectedEmployees = rejections.Select(em => em.Item1).Distinct();
                            foreach (var rejectedEmployee in rejectedEmployees) {
                                ValidationManager.Instance.ValidateEmployeeData(WindowVm.CompanyVm.Company, rejectedEmployee);
                            }
                        }
                    }

                    // Offer codes with which a non-empty JanOneAge is rejected.
                    var offerCodesThatRequireAgeToBeBlank = new List<string>() { "1A", "1B", "1C", "1D", "1E", "1F", "1G", "1H", "1I", "1J", "1K" };
                    // An employee is flagged when JanOneAge is non-empty and either AllYearOffer
                    // is in the list or all twelve monthly offers are non-empty codes from it. A
                    // single blank month, e.g. an empty DecOffer, means the employee is not
                    // flagged. The query is lazy, so it is evaluated once by Any and again by the
                    // foreach. Both run after the share clearing above, which touches none of the
                    // fields read here.
                    var janOneRejections = WindowVm.Employees.Where(emp => emp.Employee.Get<string>("JanOneAge") != "" && (offerCodesThatRequireAgeToBeBlank.Contains(emp.Employee.Get("AllYearOffer"))
                                         || (offerCodesThatRequireAgeToBeBlank.Contains(emp.Employee.Get("JanOffer")) && emp.Employee.Get<string>("JanOffer") != ""
                                         && offerCodesThatRequireAgeToBeBlank.Contains(emp.Employee.Get("FebOffer")) && emp.Employee.Get<string>("FebOffer") != ""
                                         && offerCodesThatRequireAgeToBeBlank.Contains(emp.Employee.Get("MarOffer")) && emp.Employee.Get<string>("MarOffer") != ""
                                         && offerCodesThatRequireAgeToBeBlank.Contains(emp.Employee.Get("AprOffer")) && emp.Employee.Get<string>("AprOffer") != ""
                                         && offerCodesThatRequireAgeToBeBlank.Contains(emp.Employee.Get("MayOffer")) && emp.Employee.Get<string>("MayOffer") != ""
                                         && offerCodesThatRequireAgeToBeBlank.Contains(emp.Employee.Get("JunOffer")) && emp.Employee.Get<string>("JunOffer") != ""
                                         && offerCodesThatRequireAgeToBeBlank.Contains(emp.Employee.Get("JulOffer")) && emp.Employee.Get<string>("JulOffer") != ""
                                         && offerCodesThatRequireAgeToBeBlank.Contains(emp.Employee.Get("AugOffer")) && emp.Employee.Get<string>("AugOffer") != ""
                                         && offerCodesThatRequireAgeToBeBlank.Contains(emp.Employee.Get("SepOffer")) && emp.Employee.Get<string>("SepOffer") != ""
                                         && offerCodesThatRequireAgeToBeBlank.Contains(emp.Employee.Get("OctOffer")) && emp.Employee.Get<string>("OctOffer") != ""
                                         && offerCodesThatRequireAgeToBeBlank.Contains(emp.Employee.Get("NovOffer")) && emp.Employee.Get<string>("NovOffer") != ""
                                         && offerCodesThatRequireAgeToBeBlank.Contains(emp.Employee.Get("DecOffer")) && emp.Employee.Get<string>("DecOffer") != "")));

                    if (janOneRejections.Any()) {
                        // The dialog only asks; the clearing below happens only on a true result,
                        // and each employee is revalidated right after its age is cleared.
                        var dialog = new AcaPreparer.Versioned.F1095C.Y2023.Ui.Dialogs.EmployeeJanOneAgeRejectionAlertWindow();

                        dialog.Owner = PreparerWindow.Instance;

                        var result = dialog.ShowDialog().Value;
                        if (result) {
                            foreach (var janOneRejection in janOneRejections) {
                                janOneRejection.Employee.Set("JanOneAge", "");
                                ValidationManager.Instance.ValidateEmployeeData(WindowVm.CompanyVm.Company, janOneRejection.Employee);
                            }
                        }
                    }
                }

                // Runs on every entry into the coverage step, after any values the dialogs
                // cleared, whether or not the checks above ran.
                EmployeeUiShared.ResetCoveredIndividuals(false);
            }

        }
        /// <summary>
        /// Revalidates every employee of the loaded company and then the company record itself.
        /// </summary>
        public void Validate() {
            ValidationManager.Instance.ValidateAllEmployees(m_acaDoc.Company);

            // even if there are no employees, we need to validate the Employer Identification Number (EIN) at the company level
            // the possibility exists that the EIN error has already been washed out (e.g., a nonconforming EIN will first show an error,
            // but after a runtime validation is performed once Syncretize() removes nonconforming characters, the error of nonconforming
            // characters within the EIN will no longer exist)
            ValidationManager.Instance.ValidateCompanyData(m_acaDoc.Company);
        }


        /// <summary>
        /// Hands the employee to the registered syncretize handlers; called from
        /// addExistingEmployee once the new row is already listed and selected.
        /// </summary>
        void runEmployeeSyncretize(AcaSupport.Prototypes.Employee employee) {
            EntityDefManager.Instance.RunSyncretizeHandlers(employee);
        }


        /// <summary>
        /// The error's entity id is matched against employee view models. An id that matches none
        /// returns early with nothing changed, and SingleOrDefault throws if two view models share
        /// the id.
        /// </summary>
        public void SetFocus(AcaSupport.EntityValidationError error) {
            var employee = WindowVm.Employees.Where(e => e.Employee.EntityId == error.EntityId).SingleOrDefault();
            if (employee == null) { return; }


            // Row selection mode is applied before the selected employee changes.
            setToRowSelectionMode();

            WindowVm.SelectedEmployee = employee;

            // if the error is an Employee Main error (indicated by
            // the empty property name), then switch to the Covered
            // Individuals tab, since there's nothing to focus on
            // for the Employee itself.
            if (error.PropertyName == "") {
                tabControl.SelectedItem = coveredIndividualsTab;

                return;
            }



            // Walks every visual descendant and keeps FrameworkElements whose Tag names the
            // error's property; only the first match receives keyboard focus, and having no match
            // is allowed.
            var targets =
                from c in FindVisualChild.GetAllChildren(this).OfType<FrameworkElement>()
                where c.Tag != null && hasPropertyTag(c.Tag.ToString(), error.PropertyName)
                select c;

            var target = targets.FirstOrDefault();
            if (target != null) {
                target.Focus();
            }

            // Errors on the "Employee" entity go to the entry tab; any other entity name goes to
            // the covered individuals tab. Focus is set before the tab changes.
            if (error.EntityName == "Employee") {
                tabControl.SelectedItem = employeeEntryTab;
            }
            else {
                tabControl.SelectedItem = coveredIndividualsTab;
            }

            // Finally scrolls a grid to the column bound to the same property name.
            setFocusColumn(employee, error);
        }

        /// <summary>
        /// The tag is a semicolon-separated list of entries, each split on "|". An entry matches
        /// when its first part is "PROP" and its second equals the property name, e.g.
        /// "PROP|Ssn;PROP|Email" matches "Email" on its second entry.
        /// </summary>
        static bool hasPropertyTag(string tag, string propertyName) {
            foreach (var entry in tag.Split(";".ToCharArray())) {
                var parts = entry.Split("|".ToCharArray());
                if (parts.Length == 0) {
                    return false;
                }
                if (parts[0] == "PROP" && parts[1] == propertyName) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Set focus to column based on error
        /// </summary>
        /// <param name="employee"></param>
        /// <param name="error"></param>
        private void setFocusColumn(PreparerWindow.ViewModel.EmployeeViewModel employee, AcaSupport.EntityValidationError error) {
            // leftGrid is searched first, and the first bound column whose path equals the
            // property name wins without rightGrid being checked; with no match in either grid
            // nothing scrolls.
            foreach (GridViewBoundColumnBase column in leftGrid.Columns.OfType<GridViewBoundColumnBase>()) {
                if (RadGridViewUtility.GetColumnPath(column) == error.PropertyName) {
                    leftGrid.ScrollIntoView(employee, column);
                    return;
                }
            }

            foreach (GridViewBoundColumnBase column in rightGrid.Columns.OfType<GridViewBoundColumnBase>()) {
                if (RadGridViewUtility.GetColumnPath(column) == error.PropertyName) {
                    rightGrid.ScrollIntoView(employee, column);
                    return;
                }
            }
        }

        #endregion






        #region This employee's covered individuals

        /// <summary>
        /// The link and the context menu item both route to the same add path.
        /// </summary>
        private void AddCoveredIndividualLink_Click(object sender, RoutedEventArgs e) {
            AddCoveredIndividual();
        }

        private void JumpToCompanyInfoLink_Click(object sender, RoutedEventArgs e) {
            // Validation errors are cleared before the step switches to company info.
            WindowVm.ValidationErrors.Clear();
            PreparerWindow.Instance.Vm.CurrentStep = ProcessStepFlow.CompanyInfoStep;
        }
        #endregion This employee's covered individuals



        private void AddCoveredIndividualMenuItem_Click(object sender, RoutedEventArgs e) {
            AddCoveredIndividual();
        }



        #region Adding/Removing Employees and CoveredIndividuals

        /// <summary>
        /// The setter stores the mode and then passes the matching keyword to setHighlights. An
        /// unlisted enum value throws NotImplementedException after the field has already been
        /// stored.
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
                        throw new NotImplementedException();
                }
            }
        }



        /// <summary>
        /// Creates a blank employee, then scrolls to it, shows the entry tab and puts the cursor in
        /// the SSN box.
        /// </summary>
        public void AddEmployee() {
            finishAddEmployee(addEmployee());
        }

        public void AddExistingEmployee(AcaSupport.Prototypes.Employee employee) {
            // The argument must be the 2022 F1095C employee type; any other prototype makes the
            // cast throw InvalidCastException.
            finishAddEmployee(addExistingEmployee((AcaSupport.F1095C.Y2022.Employee) employee));
        }

        void finishAddEmployee(PreparerWindow.ViewModel.EmployeeViewModel employeeVm) {
            leftGrid.ScrollIntoView(employeeVm);

            tabControl.SelectedItem = employeeEntryTab;

            ssnTextbox.Focus();
        }

        PreparerWindow.ViewModel.EmployeeViewModel addEmployee() {
            var employee = new AcaSupport.F1095C.Y2022.Employee();

            // A new employee with no country code defaults to "US".
            if (string.IsNullOrEmpty(employee.CountryCode)) {
                employee.CountryCode = "US";
            }

            return addExistingEmployee(employee);
        }

        PreparerWindow.ViewModel.EmployeeViewModel addExistingEmployee(AcaSupport.F1095C.Y2022.Employee employee) {
            // The Added status, set only while change tracking is on, is what later lets
            // RemoveSelectedEmployee and the correction checks delete this employee outright.
            if (Entity.IsChangeTrackingEnabled) {
                employee.AcdStatus = AcdStatus.Added;
            }

            WindowVm.CompanyVm.Company.Employees.Add(employee);

            // CoveredIndividualCount is a snapshot taken here, which is why the add and remove
            // paths adjust it by hand; ValidationErrors uses the entity's own
            // PropertyValidationErrors collection.
            var employeeVm = new PreparerWindow.ViewModel.EmployeeViewModel() {
                Employee = employee,
                HighlightedProperties = new System.Collections.ObjectModel.ObservableCollection<string>(),
                CoveredIndividualCount = employee.CoveredIndividuals.Count,
                ValidationErrors = employee.PropertyValidationErrors
            };

            subscribeToEvents(employeeVm);

            WindowVm.Employees.Add(employeeVm);

            // The employee is listed and selected before syncretize handlers run and before it is
            // recorded in SessionEdits.
            WindowVm.SelectedEmployee = employeeVm;

            runEmployeeSyncretize(employeeVm.Employee);

            SessionEdits.AddEmployee(employeeVm.Employee);

            return employeeVm;
        }


        /// <summary>
        /// Requires a selected employee, because WindowVm.SelectedEmployee is dereferenced without
        /// a null check.
        /// </summary>
        public void AddCoveredIndividual() {
            addCoveredIndividual();
        }

        PreparerWindow.ViewModel.CoveredIndividualViewModel addCoveredIndividual() {
            var item = new AcaSupport.F1095C.Y2022.CoveredIndividual();

            if (Entity.IsChangeTrackingEnabled) {
                item.AcdStatus = AcdStatus.Added;
            }

            // The entity goes into the employee's collection, and its view model into the window
            // list, where it becomes the selection.
            WindowVm.SelectedEmployee.Employee.CoveredIndividuals.Add(item);

            var vm = EmployeeUiShared.CreateCoveredIndividualVm(item);

            WindowVm.CoveredIndividuals.Add(vm);

            WindowVm.SelectedCoveredIndividual = vm;

            // Keeps the snapshot count from addExistingEmployee in step with the entity
            // collection.
            ++WindowVm.SelectedEmployee.CoveredIndividualCount;
            WindowVm.HasCoveredIndividuals = true;

            // The new individual is validated first, then its employee.
            ValidationManager.Instance.ValidateCoveredIndividualData(
                WindowVm.CompanyVm.Company,
                WindowVm.SelectedEmployee.Employee,
                item
            );

            ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);

            return vm;
        }


        public void RemoveSelectedEmployee() {
            // With no selected employee, nothing happens.
            if (WindowVm.SelectedEmployee == null) {
                return;
            }

            var employee = WindowVm.SelectedEmployee;

            // In correction mode, an employee that was not newly added is never removed. If the
            // user accepts the dialog, every share is cleared and AllYearOffer becomes "1H"
            // instead, and the employee stays in both lists. Either way the method returns here.
            if (WindowVm.IsCorrectionMode && employee.Entity.AcdStatus != AcdStatus.Added) {
                #region Show user a message if any employee, covered individual, or highlighted field cannot be removed

                var dialog = new RemoveEmployeeDeniedCorrections();

                var result = dialog.ShowDialog(PreparerWindow.Instance).Value;
                if (result) {
                    var uiEmp = (AcaSupport.F1095C.Y2022.Employee)employee.Entity;
                    uiEmp.AllYearEmpShare = "";
                    uiEmp.JanEmpShare = "";
                    uiEmp.FebEmpShare = "";
                    uiEmp.MarEmpShare = "";
                    uiEmp.AprEmpShare = "";
                    uiEmp.MayEmpShare = "";
                    uiEmp.JunEmpShare = "";
                    uiEmp.JulEmpShare = "";
                    uiEmp.AugEmpShare = "";
                    uiEmp.SepEmpShare = "";
                    uiEmp.OctEmpShare = "";
                    uiEmp.NovEmpShare = "";
                    uiEmp.DecEmpShare = "";
                    uiEmp.AllYearOffer = "1H";
                }

                #endregion Show user a message if any employee, covered individual, or highlighted field cannot be removed
                return;
            }

            PreparerWindow.ViewModel.EmployeeViewModel newEmployee = null;

            // Pending edits in both grids are cancelled before the collections change.
            leftGrid.CancelEdit();
            rightGrid.CancelEdit();

            if (Entity.IsChangeTrackingEnabled && employee.Employee.AcdStatus != AcdStatus.Added) {
                // If the employee was added, we can safely remove her immediately. Those actions won't result
                // in requests to the SKY API.

                // If the employee is being corrected, removing her immediately may result in a failure being
                // returned from BulkOperations() during Submit(). We need to wait until Submit() is facilitating
                // API requests before we remove her.

                m_isResettingSelectedEmployee = true;

                EmployeeUiShared.RemoveEmployeeForCorrection(employee.Employee);

                m_isResettingSelectedEmployee = false;

                // The same view model is reselected, since it stays in the list.
                newEmployee = employee;
            }
            else {
                // The index is captured before removal. If it now points past the end it steps
                // back one, and -1 means nothing is left to select. For example, removing the
                // third of three moves the selection to the new last one, and removing the only
                // employee leaves newEmployee null.
                int index = WindowVm.Employees.IndexOf(employee);

                WindowVm.Employees.Remove(employee);
                var company = (AcaSupport.Prototypes.Company)WindowVm.CompanyVm.Company;
                company.Employees.Remove(employee.Employee);

                if (index >= company.Employees.Count) index--;
                if (index >= 0)
                    newEmployee = WindowVm.Employees[index];
                else
                    newEmployee = null;
            }

            // Aggregated summary errors for the removed entity are dropped in both branches.
            AggregatedSummaryValidationErrors.Instance.RemoveAll(e => e.EntityId == employee.Entity.EntityId);

            SessionEdits.RemoveEmployee(employee.Employee);

            EmployeeUiShared.ResetCoveredIndividuals(false);

            // When newEmployee is null, SelectedEmployee is not reassigned.
            if (newEmployee != null) WindowVm.SelectedEmployee = newEmployee;
        }



        public void RemoveSelectedCoveredIndividual() {
            // don't even try to remove a selected Covered Individual if there isn't one,
            // or they've been marked for correction or deletion
            if (WindowVm.SelectedCoveredIndividual == null
                || WindowVm.SelectedCoveredIndividual.CoveredIndividual.AcdStatus == AcdStatus.Deleted
                || WindowVm.SelectedCoveredIndividual.CoveredIndividual.AcdStatus == AcdStatus.Updated) {
                // Only active individuals, neither Deleted nor Updated, can be removed.
                return;
            }

            var coveredIndividual = WindowVm.SelectedCoveredIndividual;

            AggregatedSummaryValidationErrors.Instance.RemoveAll(e => e.EntityId == coveredIndividual.Entity.EntityId);

            PreparerWindow.ViewModel.CoveredIndividualViewModel nextSelectedCoveredIndividual = null;

            coveredIndividualsGrid.CancelEdit();

            // The position is taken among active individuals only. The selected one has passed the
            // status check, so it is found unless it is absent from CoveredIndividuals, which
            // gives -1.
            int index = WindowVm.CoveredIndividuals
                .Where(i => i.CoveredIndividual.AcdStatus != AcdStatus.Deleted && i.CoveredIndividual.AcdStatus != AcdStatus.Updated)
                .ToList()
                .FindIndex(i => i == coveredIndividual);

            if (Entity.IsChangeTrackingEnabled && coveredIndividual.CoveredIndividual.AcdStatus != AcdStatus.Added) {
                // If the CI is marked as added, we can safely remove her immediately. Those actions won't result
                // in requests to the SKY API.

                // If the CI is being corrected, removing her immediately may result in a failure being
                // returned from BulkOperations() during Submit(). We need to wait until Submit() is facilitating
                // API requests before we remove her.

                EmployeeUiShared.RemoveCoveredIndividualForCorrection(coveredIndividual.CoveredIndividual);

                // In the correction branch the same view model is kept as the candidate selection.
                nextSelectedCoveredIndividual = coveredIndividual;
            }
            else {
                // remove it from the SelectedEmployee's CoveredIndividuals VM collection, thereby
                // instantly reflecting the removal in the UI
                WindowVm.SelectedCoveredIndividual = null;
                // Selection is cleared before the item leaves the collection, then the entity is
                // removed from the employee.
                WindowVm.CoveredIndividuals.Remove(coveredIndividual);
                var employee = (AcaSupport.F1095C.Y2022.Employee)WindowVm.SelectedEmployee.Employee;
                employee.CoveredIndividuals.Remove(coveredIndividual.CoveredIndividual);

                // Keeps the snapshot count in step; reaching zero turns HasCoveredIndividuals off.
                --WindowVm.SelectedEmployee.CoveredIndividualCount;

                if (WindowVm.SelectedEmployee.CoveredIndividualCount == 0) {
                    WindowVm.HasCoveredIndividuals = false;
                }

                // Candidate is the item now at the removed position, or else the last one.
                if (index < WindowVm.CoveredIndividuals.Count) {
                    nextSelectedCoveredIndividual = WindowVm.CoveredIndividuals[index];
                }
                else if (WindowVm.CoveredIndividuals.Count > 0) {
                    nextSelectedCoveredIndividual = WindowVm.CoveredIndividuals[WindowVm.CoveredIndividuals.Count - 1];
                }
            }

            // Recomputed over active items, and this choice replaces the branch's candidate
            // whenever any active item remains. For example, removing B from [A, B, C] in the
            // direct branch gives index 1 and the list [A, C], so C is selected; removing C gives
            // index 2, which is out of range, so the last active item, B, is picked.
            var activeCoveredIndividuals = WindowVm.CoveredIndividuals
                .Where(i => i.CoveredIndividual.AcdStatus != AcdStatus.Deleted && i.CoveredIndividual.AcdStatus != AcdStatus.Updated);
            var activeCoveredIndividualsCount = activeCoveredIndividuals.Count();

            if (index > -1 && index < activeCoveredIndividualsCount) {
                nextSelectedCoveredIndividual = activeCoveredIndividuals.ElementAt(index);
            }
            else if (activeCoveredIndividualsCount > 0) {
                nextSelectedCoveredIndividual = activeCoveredIndividuals.ElementAt(activeCoveredIndividualsCount - 1);
            }

            // re-run all covered individual validators for selected employee
            ValidationManager.Instance.ValidateAllCoveredIndividuals(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);

            // this refreshes the datagrids so that they don't show deleted covered individuals
            if (nextSelectedCoveredIndividual != null && WindowVm.CoveredIndividuals.IndexOf(nextSelectedCoveredIndividual) > -1) {
                // The candidate is applied only if it is still in the collection.
                WindowVm.SelectedCoveredIndividual = nextSelectedCoveredIndividual;
            }

            // cannot use this method after assigned WindowVm.SelectedCoveredIndividual to a new item,
            // else we get the "current item is not in the collection" NotSupportedException
            EmployeeUiShared.PerformActionWhilePreservingScrollViewerOffsets(
                coveredIndividualsGrid,
                () => EmployeeUiShared.ResetCoveredIndividuals(nextSelectedCoveredIndividual != null)
            );
        }

        #endregion
    }
}
