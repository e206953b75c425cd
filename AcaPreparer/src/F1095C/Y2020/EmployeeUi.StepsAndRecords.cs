/*
 * Runs the employee-intake step of the preparer window. SetStep switches between the contact info,
 * covered individuals, electronic delivery and coverage sub-steps. Each sub-step sets a highlight
 * group, a tab and a grid column to scroll to. Moving from electronic delivery to coverage also
 * scans every employee for offer codes that clash with an entered employee share or January-one
 * age, and clears those values once the user confirms. Adding or removing employees and covered
 * individuals keeps the company's entity collections, the window view-model lists, validation
 * errors and session edits in step. When change tracking is on, records that were not newly
 * inserted go through correction helpers instead of being deleted.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using AcaSupport;
using AcaPreparer.Y2020;
using AcaSupport.F1095C.Y2020;
using AcaPreparer.Versioned.F1095C.Y2023.Ui.Dialogs;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace AcaPreparer.F1095C.Y2020
{
  /// <summary>
  /// Process UI for intake of employee information
  /// </summary>
  public partial class EmployeeUi : UserControl, IProcessStepUiNew, IEmployeeEditor
  {    
    #region Public interface

    /// <summary>
    /// Each recognized step assigns StepMode first, because its setter refreshes the highlighted
    /// fields, and then picks the tab. A step that matches no branch leaves the UI unchanged.
    /// </summary>
    public void SetStep(ProcessStep step)
    {
      if (step == ProcessStepFlow.EmployeeInfoContactInfoStep)
      {
        StepMode = StepModes.ContactInfo;
        this.tabControl.SelectedItem = this.employeeEntryTab;
        // The selection is null when no employee is selected, and then no scrolling is attempted.
        object selectedItem = this.leftGrid.SelectedItem;
        if (selectedItem != null)
        {
          this.leftGrid.ScrollIntoView(selectedItem, this.ssnColumn); // simulate hierarchy grid scrolling - RadGridView doesn't work great with currently selected item if out of view
        }
      }
      else if (step == ProcessStepFlow.EmployeeInfoCoveredIndividualsStep)
      {
        StepMode = StepModes.CoveredIndividuals;
        this.tabControl.SelectedItem = this.coveredIndividualsTab;
        object selectedItem = this.leftGrid.SelectedItem;
        if (selectedItem != null)
        {
          this.leftGrid.ScrollIntoView(selectedItem, this.coveredIndividualsColumn); // simulate hierarchy grid scrolling - RadGridView doesn't work great with currently selected item if out of view
        }
      }
      else if (step == ProcessStepFlow.EmployeeInfoElectronicDeliveryStep)
      {
        StepMode = StepModes.ElectronicDelivery;
        this.tabControl.SelectedItem = this.employeeEntryTab;
        object selectedItem = this.leftGrid.SelectedItem;
        if (selectedItem != null)
        {
          this.leftGrid.ScrollIntoView(selectedItem, this.emailAddressColumn); // simulate hierarchy grid scrolling - RadGridView doesn't work great with currently selected item if out of view
        }
      }
      else if (step == ProcessStepFlow.EmployeeInfoCoverageStep)
      {
        // The previous mode is captured because the share and age checks below run only when
        // arriving from the electronic delivery step. Arriving from any other step skips them and
        // only resets the covered individuals.
        var oldStepMode = StepMode;
        StepMode = StepModes.Coverage;
        this.tabControl.SelectedItem = this.employeeEntryTab;

        if (oldStepMode == StepModes.ElectronicDelivery)
        {
          // For each employee and each entry of monthsWithContribution (AllYear plus twelve
          // months), an offer in this list that coexists with an entered share records an
          // (employee, month) pair for clearing.
          var offersThatRequireContributionToBeBlank = new List<string> {"1A", "1F", "1G", "1H", "1I"};
          var monthsWithContribution = new List<string> { "AllYear", "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec" };
          var employeesWhoseContributionsWillBeBlanked = new List<Tuple<AcaSupport.F1095C.Y2020.Employee, string>>();
          foreach (var employeeVm in WindowVm.Employees)
          {
            foreach (var month in monthsWithContribution)
            {
              var offerValue = employeeVm.Employee.Get(month + "Offer");
              if (offersThatRequireContributionToBeBlank.Contains<object>((object)offerValue))
              {                
                // An AllYear offer conflicts if any of the thirteen share fields has a value. For
                // example, AllYearOffer "1A" with only MarEmpShare filled records the pair
                // (employee, "AllYear"). If no share exists, the month is skipped.
                if (month == "AllYear")
                {
                  var contributionHasValue = false;
                  foreach (var monthCheckedForContribution in monthsWithContribution)
                  {
                    if (!string.IsNullOrEmpty(employeeVm.Employee.Get<string>(monthCheckedForContribution + "EmpShare", true)))
                    {
                      contributionHasValue = true;
                      break;
                    }
                  }
                  if (!contributionHasValue)
                  {
                    continue;
                  }
                }
                else
                {
                  // A monthly offer conflicts only with that same month's share. For example,
                  // JunOffer "1F" with JunEmpShare empty records nothing, even if other months
                  // have shares.
                  if (string.IsNullOrEmpty(employeeVm.Employee.Get<string>(month + "EmpShare", true)))
                  {
                    continue;
                  }
                }
                // One employee can appear in several pairs, once per conflicting month or AllYear
                // entry.
                employeesWhoseContributionsWillBeBlanked.Add(new Tuple<AcaSupport.F1095C.Y2020.Employee, string>((AcaSupport.F1095C.Y2020.Employee)employeeVm.Employee, month));
              }
            }
          }
          if (employeesWhoseContributionsWillBeBlanked.Any())
          {
            // The confirmation dialog is owned by the main window, and nothing is cleared unless
            // ShowDialog returns true.
            var employeeShareRejectionAlertWindow = new EmployeeShareRejectionAlertWindow()
            {
              Owner = PreparerWindow.Instance
            };
            if (employeeShareRejectionAlertWindow.ShowDialog().Value)
            {
              foreach (var tuple in employeesWhoseContributionsWillBeBlanked)
              {                
                // An AllYear pair clears all thirteen share fields, while a monthly pair clears
                // only its own month's share.
                if (tuple.Item2 == "AllYear")
                {
                  foreach (var month in monthsWithContribution)
                  {
                    tuple.Item1.Set(month + "EmpShare", "");
                  }
                }
                else
                {
                  tuple.Item1.Set(tuple.Item2 + "EmpShare", "");
                }
              }
              // Distinct ensures that each affected employee is revalidated once, after all of its
              // pairs have been cleared.
              foreach (var employee in employeesWhoseContributionsWillBeBlanked.Select(em => em.Item1).Distinct())
              {
                ValidationManager.Instance.ValidateEmployeeData(WindowVm.CompanyVm.Company, employee);
              }
            }
          }
          
          // This list is wider than the share list and runs from 1A through 1K.
          var offerCodesThatRequireAgeToBeBlank = new List<string> {"1A", "1B", "1C", "1D", "1E", "1F", "1G", "1H", "1I", "1J", "1K"};
          // An employee qualifies when JanOneAge is not empty and either AllYearOffer is in the
          // list, or all twelve monthly offers are non-empty and in the list. For example, Jan
          // through Nov "1B" with Dec blank qualifies only through AllYearOffer. The query is
          // deferred, so it is evaluated again by Any and by the loop below.
          var employeesWhoseAgeWillBeBlanked = WindowVm.Employees.Where(emp => (
                                                 emp.Employee.Get<string>("JanOneAge", true) != "" &&
                                                 (
                                                   offerCodesThatRequireAgeToBeBlank.Contains<object>((object)emp.Employee.Get("AllYearOffer")) ||
                                                   (
                                                     (
                                                       offerCodesThatRequireAgeToBeBlank.Contains<object>((object)emp.Employee.Get("JanOffer")) &&
                                                       emp.Employee.Get<string>("JanOffer", true) != ""
                                                     ) &&
                                                     (
                                                       offerCodesThatRequireAgeToBeBlank.Contains<object>((object)emp.Employee.Get("FebOffer")) &&
                                                       emp.Employee.Get<string>("FebOffer", true) != ""
                                                     ) &&
                                                     (
                                                       offerCodesThatRequireAgeToBeBlank.Contains<object>((object)emp.Employee.Get("MarOffer")) &&
                                                       emp.Employee.Get<string>("MarOffer", true) != ""
                                                     ) &&
                                                     (
                                                       offerCodesThatRequireAgeToBeBlank.Contains<object>((object)emp.Employee.Get("AprOffer")) &&
                                                       emp.Employee.Get<string>("AprOffer", true) != ""
                                                     ) &&
                                                     (
                                                       offerCodesThatRequireAgeToBeBlank.Contains<object>((object)emp.Employee.Get("MayOffer")) &&
                                                       emp.Employee.Get<string>("MayOffer", true) != ""
                                                     ) &&
                                                     (
                                                       offerCodesThatRequireAgeToBeBlank.Contains<object>((object)emp.Employee.Get("JunOffer")) &&
                                                       emp.Employee.Get<string>("JunOffer", true) != ""
                                                     ) &&
                                                     (
                                                       offerCodesThatRequireAgeToBeBlank.Contains<object>((object)emp.Employee.Get("JulOffer")) &&
                                                       emp.Employee.Get<string>("JulOffer", true) != ""
                                                     ) &&
                                                     (
                                                       offerCodesThatRequireAgeToBeBlank.Contains<object>((object)emp.Employee.Get("AugOffer")) &&
                                                       emp.Employee.Get<string>("AugOffer", true) != ""
                                                     ) &&
                                                     (
                                                       offerCodesThatRequireAgeToBeBlank.Contains<object>((object)emp.Employee.Get("SepOffer")) &&
                                                       emp.Employee.Get<string>("SepOffer", true) != ""
                                                     ) &&
                                                     (
                                                       offerCodesThatRequireAgeToBeBlank.Contains<object>((object)emp.Employee.Get("OctOffer")) &&
                                                       emp.Employee.Get<string>("OctOffer", true) != ""
                                                     ) &&
                                                     (
                                                       offerCodesThatRequireAgeToBeBlank.Contains<object>((object)emp.Employee.Get("NovOffer")) &&
                                                       emp.Employee.Get<string>("NovOffer", true) != ""
                                                     ) &&
                                                     (
                                                       offerCodesThatRequireAgeToBeBlank.Contains<object>((object)emp.Employee.Get("DecOffer")) &&
                                                       emp.Employee.Get<string>("DecOffer", true) != ""
                                                     )
                                                   )
                                                 )
                                               )
                                             );

          // The age is cleared only after the user confirms the alert dialog.
          if (employeesWhoseAgeWillBeBlanked.Any())
          {
            var window = new EmployeeJanOneAgeRejectionAlertWindow()
            {
              Owner = PreparerWindow.Instance
            };
            if (window.ShowDialog().Value)
            {
              foreach (var employeeVm in employeesWhoseAgeWillBeBlanked)
              {
                // Each employee is revalidated right after its age is cleared, so its error list
                // reflects the change.
                employeeVm.Employee.Set("JanOneAge", "");
                ValidationManager.Instance.ValidateEmployeeData(WindowVm.CompanyVm.Company, employeeVm.Employee);
              }
            }
          }
        }

        // Explicitly ensure that no covered individuals show up (no attempt to preserve scroll offsets because it resets when grid elements are added/removed)
        EmployeeUiShared.ResetCoveredIndividuals(false);
      }
    }

    /// <summary>
    /// The employee-wide check runs before the company-level check, so every employee has been
    /// revalidated before the company data is checked.
    /// </summary>
    public void Validate()
    {
      // Global validation of employee data to ensure that page/tabs that weren't accessed by the user don't go unvalidated 
      ValidationManager.Instance.ValidateAllEmployees(this.m_acaDoc.Company);
      ValidationManager.Instance.ValidateCompanyData(this.m_acaDoc.Company);
    }

    /// <summary>
    /// Runs the registered syncretize handlers against the employee. It is called each time an
    /// employee is added.
    /// </summary>
    private void runEmployeeSyncretize(AcaSupport.Prototypes.Employee employee)
    {
      EntityDefManager.Instance.RunSyncretizeHandlers(employee);
    }

    public void SetFocus(AcaSupport.EntityValidationError error)
    {
      // Finds the employee whose entity id matches the error. If none matches, nothing changes.
      // SingleOrDefault throws if more than one employee shares that id.
      var employee = this.WindowVm.Employees.Where(e => e.Employee.EntityId == error.EntityId).SingleOrDefault();

      if (employee == null)
      {
        return;
      }

      // Switches the grid to row selection before selecting the employee, so the error's row
      // becomes the current selection.
      this.setToRowSelectionMode();

      WindowVm.SelectedEmployee = employee;

      // An empty property name carries no field to focus, so only the tab switch happens.
      if (error.PropertyName == "")
      {
        this.tabControl.SelectedItem = this.coveredIndividualsTab; // If PropertyName is an empty string, the error is just to switch to the covered individual step
        return;
      }   

      // Walks every visual child and splits its Tag on ";" into entries, then splits each entry on
      // "|". The first element whose entry reads "PROP|<property name>" wins. For example, Tag
      // "PROP|Name;X|Y" matches an error on property "Name". Elements without a Tag are ignored.
      FrameworkElement field = FindVisualChild.GetAllChildren(this).OfType<FrameworkElement>().Where(c =>
        {
          object tagValue = c.Tag;
          if (tagValue == null)
          {
            return false;
          }
          var tagEntries = tagValue.ToString().Split(";".ToCharArray());

          foreach (string value in tagEntries)
          {
            var tagData = value.Split("|".ToCharArray());

            if (tagData.Length == 0)
            {
              return false; 
            }
            if (tagData[0] == "PROP" && tagData[1] == error.PropertyName)
            {
              return true;
            }
          }

          return false;
        }).FirstOrDefault();

      // When no tagged field matches, focus is left alone, but the tab and column are still set
      // below.
      if (field != null)
      {
        field.Focus();
      }

      // Errors on the Employee entity open the employee entry tab. Any other entity name opens the
      // covered individuals tab.
      if (error.EntityName == "Employee")
      {
        this.tabControl.SelectedItem = this.employeeEntryTab;
      }
      else
      {
        this.tabControl.SelectedItem = this.coveredIndividualsTab;
      }

      setFocusColumn(employee, error);
    }

    /// <summary>
    /// Searches the left grid's bound columns first, then the right grid's, for a column whose path
    /// equals the error's property name. The first match scrolls the employee's row into view at
    /// that column. With no match, scroll position is unchanged.
    /// </summary>
    private void setFocusColumn(PreparerWindow.ViewModel.EmployeeViewModel employee, AcaSupport.EntityValidationError error)
    {
      foreach (GridViewBoundColumnBase column in this.leftGrid.Columns.OfType<GridViewBoundColumnBase>())
      {
        if (column.GetColumnPath() == error.PropertyName)
        {
          this.leftGrid.ScrollIntoView(employee, column);
          return;
        }
      }

      foreach (GridViewBoundColumnBase column in this.rightGrid.Columns.OfType<GridViewBoundColumnBase>())
      {
        if (column.GetColumnPath() == error.PropertyName)
        {
          this.rightGrid.ScrollIntoView(employee, column);
          return;
        }
      }
    }
    #endregion

    #region Event Handlers

    private void AddCoveredIndividualLink_Click(object sender, RoutedEventArgs e)
    {
      this.AddCoveredIndividual();
    }

    /// <summary>
    /// Clears the window's validation errors before moving the process to the company info step.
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

    #endregion

    #region Grid

    /// <summary>
    /// Creates a new employee, then scrolls to it, opens the entry tab and focuses the SSN box so
    /// typing can start at once.
    /// </summary>
    public void AddEmployee()
    {
      finishAddEmployee(addEmployee());
    }

    public void AddExistingEmployee(AcaSupport.Prototypes.Employee employee)
    {
      // The cast throws if the prototype employee is not the 2020 employee type.
      finishAddEmployee(addExistingEmployee((AcaSupport.F1095C.Y2020.Employee)employee));
    }

    private void finishAddEmployee(PreparerWindow.ViewModel.EmployeeViewModel employeeVm)
    {
      this.leftGrid.ScrollIntoView(employeeVm);
      this.tabControl.SelectedItem = this.employeeEntryTab;
      this.ssnTextbox.Focus();
    }

    private PreparerWindow.ViewModel.EmployeeViewModel addEmployee()
    {
      var employee = new AcaSupport.F1095C.Y2020.Employee();

      if (string.IsNullOrEmpty(employee.CountryCode))
      {
        employee.CountryCode = "US"; // default for now
      }
      return addExistingEmployee(employee);
    }

    /// <summary>
    /// Marks the employee as Insert when change tracking is on. Removal later checks that status to
    /// delete new employees outright instead of going through the correction path. The entity is
    /// added to the company before its view model is built, subscribed, listed, selected,
    /// syncretized and recorded in the session edits.
    /// </summary>
    private PreparerWindow.ViewModel.EmployeeViewModel addExistingEmployee(AcaSupport.F1095C.Y2020.Employee employee)
    {
      if (AcaSupport.Entity.IsChangeTrackingEnabled)
      {
        employee.AcdStatus = AcdStatus.Insert;
      }
      WindowVm.CompanyVm.Company.Employees.Add(employee);

      var employeeVm = new PreparerWindow.ViewModel.EmployeeViewModel()
      {
        Employee = employee,
        HighlightedProperties = new ObservableCollection<string>(),
        CoveredIndividualCount = employee.CoveredIndividuals.Count,
        ValidationErrors = employee.PropertyValidationErrors
      };
      subscribeToEvents(employeeVm);

      WindowVm.Employees.Add(employeeVm);
      WindowVm.SelectedEmployee = employeeVm; // should already be selected when added, safeguard nonetheless

      runEmployeeSyncretize(employeeVm.Employee);
      AcaSupport.SessionEdits.AddEmployee(employeeVm.Employee);

      return employeeVm;
    }

    public void AddCoveredIndividual()
    {
      addCoveredIndividual();
    }

    /// <summary>
    /// Requires a selected employee, because the new individual is attached to it. After adding, it
    /// updates the count and the has-individuals flag, then validates the new individual and its
    /// employee.
    /// </summary>
    private PreparerWindow.ViewModel.CoveredIndividualViewModel addCoveredIndividual()
    {
      var coveredIndividual = new AcaSupport.F1095C.Y2020.CoveredIndividual();
      if (AcaSupport.Entity.IsChangeTrackingEnabled)
      {
        coveredIndividual.AcdStatus = AcdStatus.Insert;
      }
      WindowVm.SelectedEmployee.Employee.CoveredIndividuals.Add(coveredIndividual);

      var coveredIndividualVm = EmployeeUiShared.CreateCoveredIndividualVm(coveredIndividual);

      WindowVm.CoveredIndividuals.Add(coveredIndividualVm);
      WindowVm.SelectedCoveredIndividual = coveredIndividualVm;
      WindowVm.SelectedEmployee.CoveredIndividualCount++;
      WindowVm.HasCoveredIndividuals = true;
      ValidationManager.Instance.ValidateCoveredIndividualData(WindowVm.CompanyVm.Company, WindowVm.SelectedEmployee.Employee, coveredIndividual);
      ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);
      return coveredIndividualVm;
    }

    /// <summary>
    /// Does nothing when no employee is selected.
    /// </summary>
    public void RemoveSelectedEmployee()
    {
      if (WindowVm.SelectedEmployee == null)
      {
        return;
      }
      var selectedEmployee = WindowVm.SelectedEmployee;

      // Special case for corrections - we don't allow corrections to be deleted, but we allow 'corrections' to the corrections
      if (WindowVm.IsCorrectionMode && (selectedEmployee.Entity.AcdStatus != AcdStatus.Insert))
      {
        // In correction mode, an employee that is not marked Insert is never removed. Confirming
        // the dialog clears all thirteen share fields and sets AllYearOffer to "1H" instead, then
        // the method returns without touching the collections.
        var removeEmployeeDeniedCorrections = new RemoveEmployeeDeniedCorrections();
        var result = removeEmployeeDeniedCorrections.ShowDialog(PreparerWindow.Instance);
        if (result.Value)
        {
          ((AcaSupport.F1095C.Y2020.Employee)selectedEmployee.Entity).AllYearEmpShare = "";
          ((AcaSupport.F1095C.Y2020.Employee)selectedEmployee.Entity).JanEmpShare      = "";
          ((AcaSupport.F1095C.Y2020.Employee)selectedEmployee.Entity).FebEmpShare      = "";
          ((AcaSupport.F1095C.Y2020.Employee)selectedEmployee.Entity).MarEmpShare      = "";
          ((AcaSupport.F1095C.Y2020.Employee)selectedEmployee.Entity).AprEmpShare      = "";
          ((AcaSupport.F1095C.Y2020.Employee)selectedEmployee.Entity).MayEmpShare      = "";
          ((AcaSupport.F1095C.Y2020.Employee)selectedEmployee.Entity).JunEmpShare      = "";
          ((AcaSupport.F1095C.Y2020.Employee)selectedEmployee.Entity).JulEmpShare      = "";
          ((AcaSupport.F1095C.Y2020.Employee)selectedEmployee.Entity).AugEmpShare      = "";
          ((AcaSupport.F1095C.Y2020.Employee)selectedEmployee.Entity).SepEmpShare      = "";
          ((AcaSupport.F1095C.Y2020.Employee)selectedEmployee.Entity).OctEmpShare      = "";
          ((AcaSupport.F1095C.Y2020.Employee)selectedEmployee.Entity).NovEmpShare      = "";
          ((AcaSupport.F1095C.Y2020.Employee)selectedEmployee.Entity).DecEmpShare      = "";
          ((AcaSupport.F1095C.Y2020.Employee)selectedEmployee.Entity).AllYearOffer     = "1H";
        }
        return;
      }

      // Remove the ACA DOM object and the associated view model object
      PreparerWindow.ViewModel.EmployeeViewModel nextSelectedEmployee = null;
      // Pending edits in both grids are cancelled before the collections change underneath them.
      this.leftGrid.CancelEdit();
      this.rightGrid.CancelEdit();

      // With change tracking on, an employee that is not new goes through the correction removal
      // and stays selected. The resetting flag is raised only for the duration of that call.
      if (AcaSupport.Entity.IsChangeTrackingEnabled && selectedEmployee.Employee.AcdStatus != AcdStatus.Insert)
      {
        m_isResettingSelectedEmployee = true;
        EmployeeUiShared.RemoveEmployeeForCorrection(selectedEmployee.Employee);
        m_isResettingSelectedEmployee = false;
        nextSelectedEmployee = selectedEmployee;
      }
      else
      {
        // The index is taken before removal, then stepped back when it falls past the end. For
        // example, removing index 2 of 3 leaves 2 employees, so index 1 (the new last) is
        // selected. Removing the only employee gives -1, so nothing is selected.
        var selectedIndex = WindowVm.Employees.IndexOf(selectedEmployee);      
        WindowVm.Employees.Remove(selectedEmployee);

        ObservableCollection<AcaSupport.Prototypes.Employee> emps = WindowVm.CompanyVm.Company.Employees;
        emps.Remove(selectedEmployee.Employee);

        if (selectedIndex >= emps.Count)
        {
          selectedIndex--;
        }

        if (selectedIndex >= 0)
        {
          nextSelectedEmployee = WindowVm.Employees[selectedIndex];
        }
        else
        {
          nextSelectedEmployee = null;
        }
      }
      // Summary errors for the employee are dropped on both paths, matched by entity id.
      AcaSupport.AggregatedSummaryValidationErrors.Instance.RemoveAll(e => e.EntityId == selectedEmployee.Entity.EntityId);

      AcaSupport.SessionEdits.RemoveEmployee(selectedEmployee.Employee);
      
      EmployeeUiShared.ResetCoveredIndividuals(false); // Force datacontext to reselect its objects  
  
      // When no next employee exists, the selection is not reassigned here.
      if (nextSelectedEmployee != null)
      {
        WindowVm.SelectedEmployee = nextSelectedEmployee;
      }
    }

    /// <summary>
    /// Returns when nothing is selected or when the selected individual is already marked Delete or
    /// DeleteChild.
    /// </summary>
    public void RemoveSelectedCoveredIndividual()
    {
      if (WindowVm.SelectedCoveredIndividual == null ||
        WindowVm.SelectedCoveredIndividual.CoveredIndividual.AcdStatus == AcdStatus.Delete ||
        WindowVm.SelectedCoveredIndividual.CoveredIndividual.AcdStatus == AcdStatus.DeleteChild)
      {
        return;
      }

      var selectedCoveredIndividual = WindowVm.SelectedCoveredIndividual;

      AcaSupport.AggregatedSummaryValidationErrors.Instance.RemoveAll(e => e.EntityId == selectedCoveredIndividual.Entity.EntityId);

      PreparerWindow.ViewModel.CoveredIndividualViewModel nextSelectedCoveredIndividual = null;
      this.coveredIndividualsGrid.CancelEdit();
      // The position is measured within the visible list, which skips Delete and DeleteChild
      // items, and is taken before anything is removed.
      var selectedIndex = WindowVm.CoveredIndividuals.Where(i => i.CoveredIndividual.AcdStatus != AcdStatus.Delete && i.CoveredIndividual.AcdStatus != AcdStatus.DeleteChild).FindIndex(i => i == selectedCoveredIndividual);

      // With change tracking on, an individual that is not new goes through correction removal and
      // is kept as the provisional next selection.
      if (AcaSupport.Entity.IsChangeTrackingEnabled && selectedCoveredIndividual.CoveredIndividual.AcdStatus != AcdStatus.Insert)
      {
        EmployeeUiShared.RemoveCoveredIndividualForCorrection(selectedCoveredIndividual.CoveredIndividual);
        nextSelectedCoveredIndividual = selectedCoveredIndividual;
      }
      else
      {
        // A new individual, or any individual when tracking is off, has its selection cleared
        // first. It is then removed from both the view model and the employee entity, and the
        // count is decremented. The has-individuals flag turns off at zero.
        WindowVm.SelectedCoveredIndividual = null;
        WindowVm.CoveredIndividuals.Remove(selectedCoveredIndividual);
        WindowVm.SelectedEmployee.Employee.CoveredIndividuals.Remove(selectedCoveredIndividual.CoveredIndividual);
        WindowVm.SelectedEmployee.CoveredIndividualCount--;
        if (WindowVm.SelectedEmployee.CoveredIndividualCount == 0)
        {
          WindowVm.HasCoveredIndividuals = false;
        }      

        // Select the next existing covered individual:
        // 1. If covered individual is still available at same index, select it
        if (selectedIndex < WindowVm.CoveredIndividuals.Count)
        {
          nextSelectedCoveredIndividual = WindowVm.CoveredIndividuals[selectedIndex];
        }
        // 2. Otherwise select the last one in the currently visible list
        else if (WindowVm.CoveredIndividuals.Count > 0)
        {
          nextSelectedCoveredIndividual = WindowVm.CoveredIndividuals[WindowVm.CoveredIndividuals.Count - 1];
        }
      }

      // Handle the case of none being available in the list, both at the given index and at end of list
      var currentIndividuals = WindowVm.CoveredIndividuals.Where(i => i.CoveredIndividual.AcdStatus != AcdStatus.Delete && i.CoveredIndividual.AcdStatus != AcdStatus.DeleteChild);
      var count = currentIndividuals.Count();
      if (selectedIndex > -1 && selectedIndex < count)
      {
        nextSelectedCoveredIndividual = currentIndividuals.ElementAt(selectedIndex);
      }
      else if (count > 0)
      {
        nextSelectedCoveredIndividual = currentIndividuals.ElementAt(count - 1);
      }

      // Every covered individual of the selected employee is revalidated after the removal.
      ValidationManager.Instance.ValidateAllCoveredIndividuals(this.m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);

      // The candidate is selected only if it is still present in the view-model list.
      if (nextSelectedCoveredIndividual != null && WindowVm.CoveredIndividuals.IndexOf(nextSelectedCoveredIndividual) > -1)
      {
        WindowVm.SelectedCoveredIndividual = nextSelectedCoveredIndividual;
      }

      // The reset runs inside a helper that restores the grid's scroll offsets. Its argument is
      // true only when a next individual was chosen.
      EmployeeUiShared.PerformActionWhilePreservingScrollViewerOffsets(this.coveredIndividualsGrid,
        () => EmployeeUiShared.ResetCoveredIndividuals(nextSelectedCoveredIndividual != null)); // Force datacontext to reselect its objects
    }

    /// <summary>
    /// The setter stores the mode before applying its highlight group. Any enum value without a
    /// case throws NotImplementedException after the field has already been assigned.
    /// </summary>
    public StepModes StepMode
    {
      get
      {
        return this.m_stepMode;
      }
      set
      {
        this.m_stepMode = value;

        switch (value)
        {
          case StepModes.ContactInfo:
            this.setHighlights("CONTACTINFO");
            break;
          case StepModes.CoveredIndividuals:
            this.setHighlights("COVEREDINDIVIDUALS");
            break;
          case StepModes.ElectronicDelivery:
            this.setHighlights("ELECTRONICDELIVERY");
            break;
          case StepModes.Coverage:
            this.setHighlights("COVERAGE");
            break;
          default:
            throw new NotImplementedException();
        }
      }
    }

    #endregion
  }
}
