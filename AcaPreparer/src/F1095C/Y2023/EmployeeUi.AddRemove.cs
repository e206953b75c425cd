/*
 * Drives the employee-entry control. For each process step it sets the shown tab, the field
 * highlights and the grid column to scroll to. It also adds and removes employees and covered
 * individuals, and moves focus to the field behind a validation error. Each data change updates
 * two layers together, the company's model collections and the window view model's lists, and then
 * reruns validation through ValidationManager. When change tracking is on, records that are not
 * New are handed to EmployeeUiShared's correction routines instead of being deleted. Entering the
 * Coverage step straight from ElectronicDelivery can prompt the user to clear employee shares and
 * January-one ages tied to certain offer codes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using AcaPreparer;
using AcaPreparer.Y2023;
using AcaSupport;
using AcaSupport.F1095C.Y2023;
using AcaSupport.Y2023;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;

namespace AcaPreparer.F1095C.Y2023
{
    /// <summary>
    /// Interaction logic for EmployeeUi.xaml
    /// </summary>
    public partial class EmployeeUi : UserControl, IProcessStepUiNew, IEmployeeEditor
    {
        #region Public methods

        /// <summary>
        /// Sets the UI to the specified step. This method is only meaningful for steps in which this
        /// UI is shown.
        /// </summary>
        public void SetStep(ProcessStep step)
        {
            // Each branch sets StepMode first, which reapplies the highlights through its setter,
            // then picks the tab and scrolls the current grid row to a column tied to that step; a
            // step outside these four changes nothing.
            if (step == ProcessStepFlow.EmployeeInfoContactInfoStep)
            {
                StepMode = StepModes.ContactInfo;
                tabControl.SelectedItem = employeeEntryTab;

                var selectedEmployee = leftGrid.SelectedItem; // grid row, not employee model
                if (selectedEmployee != null)
                {
                    leftGrid.ScrollIntoView(selectedEmployee, ssnColumn);
                }
            }
            else if (step == ProcessStepFlow.EmployeeInfoCoveredIndividualsStep)
            {
                StepMode = StepModes.CoveredIndividuals;
                tabControl.SelectedItem = coveredIndividualsTab;

                var selectedEmployee = leftGrid.SelectedItem; // grid row, not employee model
                if (selectedEmployee != null)
                {
                    leftGrid.ScrollIntoView(selectedEmployee, coveredIndividualsColumn);
                }
            }
            else if (step == ProcessStepFlow.EmployeeInfoElectronicDeliveryStep)
            {
                StepMode = StepModes.ElectronicDelivery;
                tabControl.SelectedItem = employeeEntryTab;

                var selectedEmployee = leftGrid.SelectedItem; // grid row, not employee model
                if (selectedEmployee != null)
                {
                    leftGrid.ScrollIntoView(selectedEmployee, emailAddressColumn);
                }
            }
            else if (step == ProcessStepFlow.EmployeeInfoCoverageStep)
            {
                // Read before StepMode is reassigned below; after that assignment the old mode is
                // gone and the ElectronicDelivery test could never pass.
                var previousStepMode = StepMode;

                StepMode = StepModes.Coverage;
                tabControl.SelectedItem = employeeEntryTab;

                // If all of the following conditions are true...
                //
                // 1. The previous step mode is ElectronicDelivery
                //
                // 2. At least one of the months that has an applicable offer code on the Coverage step has an employee share amount.
                //
                // ...then show the employee share alert.

                if (previousStepMode == StepModes.ElectronicDelivery)
                {
                    // Offer codes for which a filled employee share puts the employee into the
                    // first alert.
                    var applicableOfferCodes = new List<string> {
                        "1A",
                        "1F",
                        "1G",
                        "1H", 
                        "1I" 
                    };

                    // AllYear comes first and is scanned like a month, so its own EmpShare field
                    // also counts in the any-share test below.
                    var applicableMonths = new List<string> {
                        "AllYear",
                        "Jan",
                        "Feb",
                        "Mar",
                        "Apr",
                        "May",
                        "Jun",
                        "Jul",
                        "Aug",
                        "Sep",
                        "Oct",
                        "Nov",
                        "Dec"
                    };

                    // Each pair holds an employee and the month whose share is to be cleared; the
                    // month "AllYear" stands for all thirteen share fields.
                    var listOfOfferMonthPairs = new List<Tuple<Employee, string>>();

                    foreach (var e in WindowVm.Employees)
                    {
                        foreach (var month in applicableMonths)
                        {
                            // Property names are built from the month prefix, for example "Mar"
                            // gives "MarOffer" and "MarEmpShare".
                            object offerCode = e.Employee.Get(month + "Offer");
                            // Contains<object> compares the returned object with each string code
                            // by equality, so only a value equal to one of these strings matches.
                            if (applicableOfferCodes.Contains<object>(offerCode))
                            {
                                // An applicable all-year code counts if any of the thirteen share
                                // fields is filled, while a monthly code counts only if that same
                                // month's share is filled. Example: AllYearOffer 1A with only
                                // JunEmpShare set adds (employee, "AllYear").
                                if (month == "AllYear")
                                {
                                    var hasAnyShare = false;

                                    foreach (var m in applicableMonths)
                                    {
                                        if (!string.IsNullOrEmpty(e.Employee.Get<string>(m + "EmpShare", excludePropertiesFromEdits: true)))
                                        {
                                            hasAnyShare = true;
                                            break;
                                        }
                                    }

                                    if (!hasAnyShare)
                                    {
                                        continue;
                                    }
                                }
                                else
                                {
                                    if (string.IsNullOrEmpty(e.Employee.Get<string>(month + "EmpShare", excludePropertiesFromEdits: true)))
                                    {
                                        continue;
                                    }
                                }

                                // One employee can be added once per matching month, so it may
                                // appear in several pairs.
                                listOfOfferMonthPairs.Add(new Tuple<Employee, string>(e.Employee as Employee, month));
                            }
                        }
                    }

                    if (listOfOfferMonthPairs.Any())
                    {
                        var attn = new EmployeeShareRejectionAlertWindow()
                        {
                            Owner = PreparerWindow.Instance
                        };

                        var result = attn.ShowDialog();

                        // Only a true dialog result clears the shares; a false result leaves all
                        // of them in place.
                        if (result.Value)
                        {
                            foreach (var t in listOfOfferMonthPairs)
                            {
                                // An AllYear pair blanks all thirteen share fields, while a
                                // monthly pair blanks only its own month.
                                if (t.Item2 == "AllYear")
                                {
                                    foreach (var m in applicableMonths)
                                    {
                                        t.Item1.Set(m + "EmpShare", "");
                                    }
                                }
                                else
                                {
                                    t.Item1.Set(t.Item2 + "EmpShare", "");
                                }
                            }

                            // Distinct makes validation run once per employee even when that
                            // employee appears in several pairs.
                            foreach (var em in listOfOfferMonthPairs.Select(em => em.Item1).Distinct())
                            {
                                ValidationManager.Instance.ValidateEmployeeData(WindowVm.CompanyVm.Company, em);
                            }

                        }
                    }

                    // A wider code list than the one above. An employee whose AllYear code, or
                    // every one of the twelve monthly codes, is in this list must have a blank
                    // JanOneAge.
                    var offerCodesThatRequireAgeToBeBlank = new List<string> {
                        "1A",
                        "1B",
                        "1C",
                        "1D",
                        "1E", 
                        "1F",
                        "1G",
                        "1H", 
                        "1I",
                        "1J",
                        "1K"
                    };

                    // Because && binds tighter than ||, the test reads: JanOneAge not empty and
                    // (AllYear code in the list, or all twelve monthly codes in the list and
                    // non-empty). The query is deferred, so Any and the foreach below each
                    // evaluate it again.
                    var employeesForShareAgeAlert = WindowVm.Employees.Where(emp =>
                    {
                        return
                            emp.Employee.Get<string>("JanOneAge", excludePropertiesFromEdits: true) != "" &&
                            (
                                offerCodesThatRequireAgeToBeBlank.Contains<object>((object)emp.Employee.Get("AllYearOffer")) // AllYear overrides monthly codes!
                                ||
                            (offerCodesThatRequireAgeToBeBlank.Contains<object>((object)emp.Employee.Get("JanOffer")) && emp.Employee.Get<string>("JanOffer", excludePropertiesFromEdits: true) != "") &&
                                (offerCodesThatRequireAgeToBeBlank.Contains<object>((object)emp.Employee.Get("FebOffer")) && emp.Employee.Get<string>("FebOffer", excludePropertiesFromEdits: true) != "") &&
                                (offerCodesThatRequireAgeToBeBlank.Contains<object>((object)emp.Employee.Get("MarOffer")) && emp.Employee.Get<string>("MarOffer", excludePropertiesFromEdits: true) != "") &&
                                (offerCodesThatRequireAgeToBeBlank.Contains<object>((object)emp.Employee.Get("AprOffer")) && emp.Employee.Get<string>("AprOffer", excludePropertiesFromEdits: true) != "") &&
                                (offerCodesThatRequireAgeToBeBlank.Contains<object>((object)emp.Employee.Get("MayOffer")) && emp.Employee.Get<string>("MayOffer", excludePropertiesFromEdits: true) != "") &&
                                (offerCodesThatRequireAgeToBeBlank.Contains<object>((object)emp.Employee.Get("JunOffer")) && emp.Employee.Get<string>("JunOffer", excludePropertiesFromEdits: true) != "") &&
                                (offerCodesThatRequireAgeToBeBlank.Contains<object>((object)emp.Employee.Get("JulOffer")) && emp.Employee.Get<string>("JulOffer", excludePropertiesFromEdits: true) != "") &&
                                (offerCodesThatRequireAgeToBeBlank.Contains<object>((object)emp.Employee.Get("AugOffer")) && emp.Employee.Get<string>("AugOffer", excludePropertiesFromEdits: true) != "") &&
                                (offerCodesThatRequireAgeToBeBlank.Contains<object>((object)emp.Employee.Get("SepOffer")) && emp.Employee.Get<string>("SepOffer", excludePropertiesFromEdits: true) != "") &&
                                (offerCodesThatRequireAgeToBeBlank.Contains<object>((object)emp.Employee.Get("OctOffer")) && emp.Employee.Get<string>("OctOffer", excludePropertiesFromEdits: true) != "") &&
                                (offerCodesThatRequireAgeToBeBlank.Contains<object>((object)emp.Employee.Get("NovOffer")) && emp.Employee.Get<string>("NovOffer", excludePropertiesFromEdits: true) != "") &&
                                (offerCodesThatRequireAgeToBeBlank.Contains<object>((object)emp.Employee.Get("DecOffer")) && emp.Employee.Get<string>("DecOffer", excludePropertiesFromEdits: true) != "")
                            )
                            ;
                    });

                    if (employeesForShareAgeAlert.Any())
                    {
                        var attn = new AcaPreparer.Versioned.F1095C.Y2023.Ui.Dialogs.EmployeeJanOneAgeRejectionAlertWindow()
                        {
                            Owner = PreparerWindow.Instance
                        };

                        var result = attn.ShowDialog();

                        if (result.Value)
                        {
                            foreach (var em in employeesForShareAgeAlert)
                            {
                                // Each employee is revalidated right after its age is cleared, so
                                // its error list reflects the change.
                                em.Employee.Set("JanOneAge", "");
                                ValidationManager.Instance.ValidateEmployeeData(WindowVm.CompanyVm.Company, em.Employee);
                            }
                        }
                    }
                }

                // Runs on every entry to the Coverage step, whether or not either alert was shown.
                EmployeeUiShared.ResetCoveredIndividuals(false);
            }
        }

        /// <summary>
        /// Performs input validation.
        /// </summary>
        public void Validate()
        {
            // Employees are validated before the company data.
            ValidationManager.Instance.ValidateAllEmployees(this.m_acaDoc.Company);
            ValidationManager.Instance.ValidateCompanyData(this.m_acaDoc.Company);
        }

        private void runEmployeeSyncretize(AcaSupport.Prototypes.Employee employee)
        {
            // Hands the employee to the handlers registered with EntityDefManager;
            // addExistingEmployee calls this for every employee it adds.
            EntityDefManager.Instance.RunSyncretizeHandlers(employee);
        }

        /// <summary>
        /// Puts the cursor in the UI to focus the specified error.
        /// </summary>
        public void SetFocus(EntityValidationError error)
        {
            // SingleOrDefault returns null when no view model has the error's EntityId, and throws
            // if more than one does.
            var employee = WindowVm.Employees.Where(e => e.Employee.EntityId == error.EntityId).SingleOrDefault();

            if (employee == null)
            {
                return;
            }

            setToRowSelectionMode();
            WindowVm.SelectedEmployee = employee;

            // An error with an empty property name is treated as belonging to the covered
            // individuals, so only that tab is shown and no control or column is focused.
            if (error.PropertyName == "")
            {
                tabControl.SelectedItem = coveredIndividualsTab;
                return; 
            }

            // Searches every visual child for a control whose Tag names the property. A Tag holds
            // items separated by ';', and each item is split on '|'. An item PROP|name matches
            // when name equals the error's property; for example, Tag "PROP|FirstName;X|Y" matches
            // "FirstName". Items not starting with PROP are skipped, and the first matching
            // control wins.
            var fe = FindVisualChild.GetAllChildren(this).OfType<FrameworkElement>().Where(c =>
            {
                var tag = c.Tag;
                if (tag == null) return false;

                foreach (string item in tag.ToString().Split(";".ToCharArray()))
                {
                    string[] parts = item.Split("|".ToCharArray());

                    if (parts.Length == 0) return false;

                    if (parts[0] != "PROP") continue;

                    if (parts[1] == error.PropertyName) return true;
                }

                return false;
            }).FirstOrDefault();

            // If no tagged control matches, nothing is focused, but the tab and column steps below
            // still run.
            if (fe != null)
            {
                fe.Focus();
            }

            // Errors whose entity name is Employee go to the entry tab; all others go to the
            // covered individuals tab.
            if (error.EntityName == "Employee")
            {
                tabControl.SelectedItem = employeeEntryTab;
            }
            else
            {
                tabControl.SelectedItem = coveredIndividualsTab;
            }

            setFocusColumn(employee, error);
        }

        /// <summary>
        /// Scrolls the employee's row to the first column whose binding path equals the error's
        /// property, trying leftGrid before rightGrid; if neither grid has such a column, nothing
        /// scrolls.
        /// </summary>
        private void setFocusColumn(PreparerWindow.ViewModel.EmployeeViewModel employee, EntityValidationError error)
        {
            foreach (var column in leftGrid.Columns.OfType<GridViewBoundColumnBase>())
            {
                string columnBindingPath = RadGridViewUtility.GetColumnPath(column);

                if (columnBindingPath == error.PropertyName)
                {
                    leftGrid.ScrollIntoView(employee, column);
                    return;
                }
            }

            foreach (var column in rightGrid.Columns.OfType<GridViewBoundColumnBase>())
            {
                string columnBindingPath = RadGridViewUtility.GetColumnPath(column);

                if (columnBindingPath == error.PropertyName)
                {
                    rightGrid.ScrollIntoView(employee, column);
                    return;
                }
            }
        }

        #endregion

        #region Event handlers

        private void AddCoveredIndividualLink_Click(object sender, RoutedEventArgs e)
        {
            AddCoveredIndividual();
        }

        private void JumpToCompanyInfoLink_Click(object sender, RoutedEventArgs e)
        {
            WindowVm.ValidationErrors.Clear();
            PreparerWindow.Instance.Vm.CurrentStep = ProcessStepFlow.CompanyInfoStep;
        }

        #endregion

        #region Nudge menu event handlers

        private void AddCoveredIndividualMenuItem_Click(object sender, RoutedEventArgs e)
        {
            AddCoveredIndividual();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Creates a fresh employee, registers it in the model and view model, then scrolls to it
        /// and focuses the SSN box.
        /// </summary>
        public void AddEmployee()
        {
            finishAddEmployee(addEmployee());
        }

        /// <summary>
        /// The cast throws if the prototype is not an Employee.
        /// </summary>
        public void AddExistingEmployee(AcaSupport.Prototypes.Employee employee)
        {
            finishAddEmployee(addExistingEmployee((Employee)employee));
        }

        /// <summary>
        /// Runs after the view model has been added to WindowVm.Employees and selected, so the grid
        /// scrolls to its row by that object before the SSN box takes focus on the entry tab.
        /// </summary>
        private void finishAddEmployee(PreparerWindow.ViewModel.EmployeeViewModel employeeVm)
        {
            leftGrid.ScrollIntoView(employeeVm);

            tabControl.SelectedItem = employeeEntryTab;
            ssnTextbox.Focus();
        }

        private PreparerWindow.ViewModel.EmployeeViewModel addEmployee()
        {
            var employee = new Employee();

            // A new Employee may already carry a country; US is filled in only when it is null or
            // empty.
            if (string.IsNullOrEmpty(employee.CountryCode))
            {
                employee.CountryCode = "US";
            }

            return addExistingEmployee(employee);
        }

        private PreparerWindow.ViewModel.EmployeeViewModel addExistingEmployee(Employee employee)
        {
            // Under change tracking the employee is marked New, so RemoveSelectedEmployee later
            // deletes it outright instead of sending it through the correction path.
            if (Entity.IsChangeTrackingEnabled)
            {
                employee.AcdStatus = AcdStatus.New;
            }

            WindowVm.CompanyVm.Company.Employees.Add(employee);

            // CoveredIndividualCount starts from the employee's current list, so an existing
            // employee brought in with individuals shows its real count; ValidationErrors is the
            // employee's own error collection.
            var employeeVm = new PreparerWindow.ViewModel.EmployeeViewModel
            {
                Employee = employee,
                HighlightedProperties = new ObservableCollection<string>(),
                CoveredIndividualCount = employee.CoveredIndividuals.Count,
                ValidationErrors = employee.PropertyValidationErrors
            };

            // Events are hooked before the view model enters the list and becomes selected.
            subscribeToEvents(employeeVm);

            WindowVm.Employees.Add(employeeVm);
            WindowVm.SelectedEmployee = employeeVm;
            runEmployeeSyncretize(employeeVm.Employee);

            // Records the addition in SessionEdits; RemoveSelectedEmployee records the matching
            // removal.
            AcaSupport.SessionEdits.AddEmployee(employeeVm.Employee);

            return employeeVm;
        }

        public void AddCoveredIndividual()
        {
            addCoveredIndividual();
        }

        /// <summary>
        /// Precondition: WindowVm.SelectedEmployee must be set, since it is dereferenced here. The
        /// new individual goes into that employee's model list and the view model list and becomes
        /// selected; then it and its employee are revalidated.
        /// </summary>
        private PreparerWindow.ViewModel.CoveredIndividualViewModel addCoveredIndividual()
        {
            var coveredIndividual = new CoveredIndividual();

            if (Entity.IsChangeTrackingEnabled)
            {
                coveredIndividual.AcdStatus = AcdStatus.New;
            }

            WindowVm.SelectedEmployee.Employee.CoveredIndividuals.Add(coveredIndividual);

            var coveredIndividualVm = EmployeeUiShared.CreateCoveredIndividualVm(coveredIndividual);

            WindowVm.CoveredIndividuals.Add(coveredIndividualVm);
            WindowVm.SelectedCoveredIndividual = coveredIndividualVm;
            // The count is kept by hand alongside the model list, and
            // RemoveSelectedCoveredIndividual decrements it.
            WindowVm.SelectedEmployee.CoveredIndividualCount++;
            WindowVm.HasCoveredIndividuals = true;

            ValidationManager.Instance.ValidateCoveredIndividualData(WindowVm.CompanyVm.Company, WindowVm.SelectedEmployee.Employee, coveredIndividual);
            ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);

            return coveredIndividualVm;
        }

        public void RemoveSelectedEmployee()
        {
            if (WindowVm.SelectedEmployee == null)
            {
                return; // Empty list.
            }

            // If the employee is not "new" and correction mode is on, the employee is not removed;
            // instead the employee shares are cleared and the all-year offer is set to 1H.

            var selectedEmployee = WindowVm.SelectedEmployee;

            // Either way this branch returns, so no grid edit is cancelled and neither the summary
            // errors nor the session edits are touched.
            if (WindowVm.IsCorrectionMode && selectedEmployee.Entity.AcdStatus != AcdStatus.New)
            {
                var removeEmployeeDenied = new RemoveEmployeeDeniedCorrections();

                var result = removeEmployeeDenied.ShowDialog(PreparerWindow.Instance);
                if (result.Value)
                {
                    ((Employee)(selectedEmployee.Entity)).AllYearEmpShare = "";
                    ((Employee)(selectedEmployee.Entity)).JanEmpShare = "";
                    ((Employee)(selectedEmployee.Entity)).FebEmpShare = "";
                    ((Employee)(selectedEmployee.Entity)).MarEmpShare = "";
                    ((Employee)(selectedEmployee.Entity)).AprEmpShare = "";
                    ((Employee)(selectedEmployee.Entity)).MayEmpShare = "";
                    ((Employee)(selectedEmployee.Entity)).JunEmpShare = "";
                    ((Employee)(selectedEmployee.Entity)).JulEmpShare = "";
                    ((Employee)(selectedEmployee.Entity)).AugEmpShare = "";
                    ((Employee)(selectedEmployee.Entity)).SepEmpShare = "";
                    ((Employee)(selectedEmployee.Entity)).OctEmpShare = "";
                    ((Employee)(selectedEmployee.Entity)).NovEmpShare = "";
                    ((Employee)(selectedEmployee.Entity)).DecEmpShare = "";

                    ((Employee)(selectedEmployee.Entity)).AllYearOffer = "1H";
                }
                return; // Do not continue to edit data
            }

            PreparerWindow.ViewModel.EmployeeViewModel employeeToSelect = null;
            // Pending cell edits in both grids are cancelled before any collection changes.
            leftGrid.CancelEdit();
            rightGrid.CancelEdit();

            // With change tracking on, a non-New employee is reset in place by EmployeeUiShared
            // rather than removed, and it stays selected.
            if (Entity.IsChangeTrackingEnabled
                    && selectedEmployee.Employee.AcdStatus != AcdStatus.New)
            {
                // m_isResettingSelectedEmployee is true only while RemoveEmployeeForCorrection
                // runs and is cleared straight after.
                m_isResettingSelectedEmployee = true;

                EmployeeUiShared.RemoveEmployeeForCorrection(selectedEmployee.Employee);

                m_isResettingSelectedEmployee = false;
                
                employeeToSelect = selectedEmployee; // Select myself since my entity was just reset
            }
            else
            {
                // The position is read before removal so a neighbour can be selected. Example with
                // three employees in both lists: removing index 1 selects the one that moved into
                // index 1. Removing index 2 leaves a count of 2, so the index drops to 1, the new
                // last row. Removing the only employee gives -1, and nothing is selected.
                var index = WindowVm.Employees.IndexOf(selectedEmployee);

                WindowVm.Employees.Remove(selectedEmployee);

                var employees = WindowVm.CompanyVm.Company.Employees;
                employees.Remove(selectedEmployee.Employee);

                if (index >= employees.Count)
                {
                    index--;
                }

                if (index >= 0)
                {
                    employeeToSelect = WindowVm.Employees[index];
                }
                else
                {
                    // Empty list.
                    employeeToSelect = null;
                }
            }

            // Runs on both paths: summary errors for this entity id are dropped whether the
            // employee was reset or removed.
            AggregatedSummaryValidationErrors.Instance.RemoveAll(
                e => e.EntityId == selectedEmployee.Entity.EntityId);

            AcaSupport.SessionEdits.RemoveEmployee(selectedEmployee.Employee);

            // Covered individuals are rebuilt before the next employee is selected; when no
            // employee is left, SelectedEmployee is not reassigned here.
            EmployeeUiShared.ResetCoveredIndividuals(false);

            if (employeeToSelect != null)
            {
                WindowVm.SelectedEmployee = employeeToSelect;
            }
        }

        public void RemoveSelectedCoveredIndividual()
        {
            // Nothing happens when there is no selection, or when the selected individual is
            // Inactivated or ActiveOriginallyInactivated; only individuals with other statuses are
            // removed.
            if (WindowVm.SelectedCoveredIndividual == null
                || WindowVm.SelectedCoveredIndividual.CoveredIndividual.AcdStatus == AcdStatus.Inactivated
                || WindowVm.SelectedCoveredIndividual.CoveredIndividual.AcdStatus == AcdStatus.ActiveOriginallyInactivated
                    )
            {
                return; // Empty list.
            }

            var selectedCoveredIndividual = WindowVm.SelectedCoveredIndividual;

            // Summary errors are dropped first, on every path past the guard.
            AggregatedSummaryValidationErrors.Instance.RemoveAll(
                e => e.EntityId == selectedCoveredIndividual.Entity.EntityId);

            PreparerWindow.ViewModel.CoveredIndividualViewModel nextSelectedCoveredIndividual = null;
            coveredIndividualsGrid.CancelEdit();

            // The index counts only visible individuals, those whose status is neither Inactivated
            // nor ActiveOriginallyInactivated, because the next selection is picked from that same
            // visible set below.
            var index = WindowVm.CoveredIndividuals
                .Where(i => i.CoveredIndividual.AcdStatus != AcdStatus.Inactivated && i.CoveredIndividual.AcdStatus != AcdStatus.ActiveOriginallyInactivated)
                .FindIndex(i => i == selectedCoveredIndividual);

            // Under change tracking a non-New individual goes to the correction routine and stays
            // the candidate. Otherwise it is deselected and removed from both lists, and the
            // employee's count drops, clearing HasCoveredIndividuals at zero.
            if (AcaSupport.Entity.IsChangeTrackingEnabled
                    && selectedCoveredIndividual.CoveredIndividual.AcdStatus != AcdStatus.New)
            {
                EmployeeUiShared.RemoveCoveredIndividualForCorrection(selectedCoveredIndividual.CoveredIndividual);
                nextSelectedCoveredIndividual = selectedCoveredIndividual;
            }
            else
            {
                WindowVm.SelectedCoveredIndividual = null;
                WindowVm.CoveredIndividuals.Remove(selectedCoveredIndividual);

                WindowVm.SelectedEmployee.Employee.CoveredIndividuals.Remove(
                    selectedCoveredIndividual.CoveredIndividual);

                WindowVm.SelectedEmployee.CoveredIndividualCount--;

                if (WindowVm.SelectedEmployee.CoveredIndividualCount == 0)
                {
                    WindowVm.HasCoveredIndividuals = false;
                }

                // First guess by position in the full list: the item that moved into the removed
                // slot, otherwise the last item.
                if (index < WindowVm.CoveredIndividuals.Count)
                {
                    nextSelectedCoveredIndividual = WindowVm.CoveredIndividuals[index];
                }
                else if (WindowVm.CoveredIndividuals.Count > 0)
                {
                    nextSelectedCoveredIndividual = WindowVm.CoveredIndividuals[WindowVm.CoveredIndividuals.Count - 1];
                }
            }

            // Whenever any visible individual remains, this pass replaces the choice above with
            // the visible one at the same position, or with the last visible one. Example: with
            // visible A, B, C, removing B (index 1) selects C, while removing C (index 2) leaves
            // two and selects B.
            var visibleCoveredIndividuals = WindowVm.CoveredIndividuals
                .Where(i => i.CoveredIndividual.AcdStatus != AcdStatus.Inactivated && i.CoveredIndividual.AcdStatus != AcdStatus.ActiveOriginallyInactivated);

            var visibleCoveredIndividualCount = visibleCoveredIndividuals.Count();

            if (index > -1 && index < visibleCoveredIndividualCount)
            {
                nextSelectedCoveredIndividual = visibleCoveredIndividuals.ElementAt(index);
            }
            else if (visibleCoveredIndividualCount > 0)
            {
                nextSelectedCoveredIndividual = visibleCoveredIndividuals.ElementAt(visibleCoveredIndividualCount - 1);
            }

            ValidationManager.Instance.ValidateAllCoveredIndividuals(
                m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);

            // The candidate is selected only if it is still in the list.
            if (nextSelectedCoveredIndividual != null
                    && WindowVm.CoveredIndividuals.IndexOf(nextSelectedCoveredIndividual) > -1)
            {
                WindowVm.SelectedCoveredIndividual = nextSelectedCoveredIndividual;
            }

            // The reset runs inside a helper that keeps the grid's scroll offsets, and it is told
            // whether a next selection was found.
            EmployeeUiShared.PerformActionWhilePreservingScrollViewerOffsets(coveredIndividualsGrid, () =>
            {
                EmployeeUiShared.ResetCoveredIndividuals(nextSelectedCoveredIndividual != null);
            });
        }

        #endregion

        #region Class properties

        /// <summary>
        /// Gets or sets a value indicating what is displayed to the user.
        /// </summary>
        public StepModes StepMode
        {
            get { return m_stepMode; }

            set
            {
                // The field is stored before the switch, so an unknown mode is kept even though
                // the setter then throws NotImplementedException.
                m_stepMode = value;

                // Each mode maps to an upper-case key for setHighlights; SetStep relies on this
                // setter to refresh the highlights whenever the step changes.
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
