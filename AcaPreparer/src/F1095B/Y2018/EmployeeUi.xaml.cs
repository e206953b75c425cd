/*
 * Presents the employee step of a preparer workflow as two Telerik grids: one row per employee,
 * and the covered individuals of the selected employee, with an entry tab for the selected
 * employee. Init wraps each company employee in an EmployeeViewModel held in WindowVm.Employees,
 * attaches the shared property-changed handler, validates the data and selects the first row. Grid
 * events, column and row menus (cut, copy, paste, find and replace, sort, CSV import) and entry
 * fields write to the entities, usually followed by syncretize handlers and ValidationManager
 * checks. The m_isResetting flags stop selection and tab handlers from reacting to the control's
 * own selection changes. With change tracking on, new records are marked Insert, and records that
 * were not new are removed through the correction path instead of being dropped from the lists.
 */
using AcaPreparer;
using AcaPreparer.Y2018;
using AcaSupport;
using AcaSupport.F1095B;
using AcaSupport.F1095B.Y2018;
using static AcaPreparer.PreparerWindow.ViewModel;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using System.Collections.ObjectModel;

namespace AcaPreparer.F1095B.Y2018
{
   public partial class EmployeeUi : UserControl, IProcessStepUiNew, IEmployeeEditor
   {
      #region Constructor, Initializers, Cleanups
      /// <summary>
      /// Hands the XAML-named grids and the covered-individuals column to the static column
      /// managers, so that column selection and header menus in those managers act on this
      /// control's grids.
      /// </summary>
      public EmployeeUi()
      {
         InitializeComponent();

         EmployeeGridColumnManager.LeftGrid = employeesGrid;
         EmployeeGridColumnManager.CoveredIndividualsColumn = coveredIndividualsColumn;
         EmployeeGridColumnManager.CoveredIndividualsGrid = coveredIndividualsGrid;
         CoveredIndividualGridColumnManager.Grid = coveredIndividualsGrid;
         CoveredIndividualGridColumnManager.EmployeeLeftGrid = employeesGrid;
      }

      /// <summary>
      /// Removes the handler that subscribeToEvents added to each employee in WindowVm.Employees,
      /// then drops the DataContext. WindowVm must already be set by Init.
      /// </summary>
      public void Cleanup()
      {
         foreach (EmployeeViewModel employeeVm in WindowVm.Employees)
            unsubscribeFromEvents(employeeVm);
         DataContext = null;
      }

      public PreparerWindow.ViewModel WindowVm { get; set; }
      public EmployeeUi.ViewModel Vm { get; set; }

      /// <summary>
      /// The grid starts scrolled to the far left, which matches employeesGridScrollAtLeftmost
      /// starting true, so the row splitter shadows start hidden. The first row is selected and the
      /// loading window is closed only after the grid has loaded.
      /// </summary>
      private void employeesGrid_Loaded(object sender, RoutedEventArgs e)
      {
         GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[employeesGrid] = false;
         GridViewSplitterManager.FixHeaderRowColumnSplitters(employeesGrid, null);
         GridViewSplitterManager.CollapseAllRowColumnSplitterShadows(employeesGrid);

         // The horizontal scrollbar is looked up in the grid's visual tree, which exists only
         // after the template is applied.
         if (employeesGrid.IsLoaded)
            hookupEmployeesGridScrollbars();

         Logger.Log("Initializing view mode...");
         // The StepMode setter highlights the CONTACTINFO columns in every employee row.
         StepMode = StepModes.ContactInfo;

         if (WindowVm.Employees.Count > 0)
            setSelectedEmployee(WindowVm.Employees[0]);

         IndeterminateLoadingWindow.HideLoading();
      }

      /// <summary>
      /// Finds the horizontal scrollbar by its template part name. If none is found, no handler is
      /// attached and the shadows keep the state set in employeesGrid_Loaded.
      /// </summary>
      private void hookupEmployeesGridScrollbars()
      {
         var scrollBar = employeesGrid.ChildrenOfType<System.Windows.Controls.Primitives.ScrollBar>().Where(b => b.Name == "PART_HorizontalScrollBar").FirstOrDefault();
         if (scrollBar != null)
            scrollBar.ValueChanged += horizontalScrollBar1_ValueChanged;
      }

      /// <summary>
      /// hasLoaded limits the first-time shadow reset to the first load, so later loads (for
      /// example after switching tabs) keep whatever shadow state the scrollbar handler set. Header
      /// splitters are fixed on every load. Row shadows are collapsed again when the grid has no
      /// entry in the dictionary or the entry is false.
      /// </summary>
      private void coveredIndividualsGrid_Loaded(object sender, RoutedEventArgs e)
      {
         if (!hasLoaded)
         {
            GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[coveredIndividualsGrid] = false;
            GridViewSplitterManager.CollapseAllRowColumnSplitterShadows(coveredIndividualsGrid);
         }

         GridViewSplitterManager.FixHeaderRowColumnSplitters(coveredIndividualsGrid, null);

         if (!GridViewSplitterManager.AreSplitterShadowsVisibleForGrid.ContainsKey(coveredIndividualsGrid) || !GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[coveredIndividualsGrid])
            GridViewSplitterManager.CollapseRowColumnSplitterShadows(coveredIndividualsGrid, null, true);

         hasLoaded = true;
      }

      /// <summary>
      /// Runs at Render priority so the tab content and the grid template exist before the visual
      /// tree is searched. If the horizontal bar is not found yet, a ScrollChanged listener is
      /// attached so the bar can be hooked up once it appears.
      /// </summary>
      private void coveredIndividualsTab_Selected(object sender, RoutedEventArgs e)
      {
         coveredIndividualsGrid.Dispatcher.BeginInvoke(new Action(() =>
         {
            if (coveredIndividualsGrid.IsLoaded)
            {
               hookupCoveredIndividualsGridScrollbars();

               if (!hookedUpCoveredIndividualsGridScrollBars)
               {
                  var scrollViewer = coveredIndividualsGrid.ChildrenOfType<ScrollViewer>().FirstOrDefault();
                  if (scrollViewer != null)
                     scrollViewer.ScrollChanged += coveredIndividualsGrid_ScrollViewer_ScrollChanged;
               }
            }
         }), System.Windows.Threading.DispatcherPriority.Render);
      }

      /// <summary>
      /// Hooks up the scrollbar once the horizontal bar becomes visible. The listener removes
      /// itself only on an event that arrives after a hookup has already succeeded.
      /// </summary>
      private void coveredIndividualsGrid_ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
      {
         ScrollViewer viewer = sender as ScrollViewer;
         if (viewer == null)
            return;

         if (hookedUpCoveredIndividualsGridScrollBars)
            viewer.ScrollChanged -= coveredIndividualsGrid_ScrollViewer_ScrollChanged;

         if (viewer.ComputedHorizontalScrollBarVisibility == Visibility.Visible)
            hookupCoveredIndividualsGridScrollbars();
      }

      /// <summary>
      /// On success it sets hookedUpCoveredIndividualsGridScrollBars, which both
      /// coveredIndividualsTab_Selected and the ScrollChanged listener check.
      /// </summary>
      private void hookupCoveredIndividualsGridScrollbars()
      {
         var scrollBar = coveredIndividualsGrid.ChildrenOfType<System.Windows.Controls.Primitives.ScrollBar>().Where(b => b.Name == "PART_HorizontalScrollBar").FirstOrDefault();
         if (scrollBar != null)
         {
            scrollBar.ValueChanged += coveredIndividualsGrid_HorizontalScrollBar_ValueChanged;
            hookedUpCoveredIndividualsGridScrollBars = true;
         }
      }

      /// <summary>
      /// Acts only when the offset crosses the 1-unit threshold; the flag prevents repeated work
      /// while the user keeps scrolling. Example: 0 to 40 shows the shadows and clears the flag, 40
      /// to 80 does nothing, and 80 to 0.5 hides them again.
      /// </summary>
      private void horizontalScrollBar1_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
      {
         if (e.NewValue <= 1 && !employeesGridScrollAtLeftmost)
         {
            GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[employeesGrid] = false;
            GridViewSplitterManager.CollapseAllRowColumnSplitterShadows(employeesGrid);
            employeesGridScrollAtLeftmost = true;
         }
         else if (e.NewValue > 1 && employeesGridScrollAtLeftmost)
         {
            GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[employeesGrid] = true;
            GridViewSplitterManager.ShowAllRowColumnSplitterShadows(employeesGrid);
            employeesGridScrollAtLeftmost = false;
         }
      }

      /// <summary>
      /// Same threshold logic as for the employees grid, but driven by its own flag and its own
      /// dictionary entry for the covered individuals grid.
      /// </summary>
      private void coveredIndividualsGrid_HorizontalScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
      {
         if (e.NewValue <= 1 && !coveredIndividualsGridScrollAtLeftmost)
         {
            GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[coveredIndividualsGrid] = false;
            GridViewSplitterManager.CollapseAllRowColumnSplitterShadows(coveredIndividualsGrid);
            coveredIndividualsGridScrollAtLeftmost = true;
         }
         else if (e.NewValue > 1 && coveredIndividualsGridScrollAtLeftmost)
         {
            GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[coveredIndividualsGrid] = true;
            GridViewSplitterManager.ShowAllRowColumnSplitterShadows(coveredIndividualsGrid);
            coveredIndividualsGridScrollAtLeftmost = false;
         }
      }

      private void RemoveEmployeeMenuItem_Click(object sender, RoutedEventArgs e)
      {
      }

      private void AddEmployeeMenuItem_Click(object sender, RoutedEventArgs e)
      {
      }

      /// <summary>
      /// Must run before any other member that uses WindowVm or m_acaDoc. It resets the window
      /// flags, builds the dropdown lists, wraps every company employee in a view model, validates
      /// each employee's covered individuals and selects the first employee.
      /// </summary>
      public void Init(AcaDoc acaDoc, PreparerWindow.ViewModel windowVm)
      {
         WindowVm = windowVm;

         WindowVm.IsSideBarCollapsed = false;
         WindowVm.IsMetaEditEnabled = false;
         WindowVm.IsColumnSelected = false;

         Vm = new EmployeeUi.ViewModel();
         // The binding source is the control itself, not Vm.
         this.DataContext = this;

         m_acaDoc = acaDoc;

         Logger.Log("Loading lists...");
         // loadLists reads m_acaDoc.Company, so it has to come after the assignment above.
         loadLists();

         Logger.Log("Preparing employees...");
         var employees = WindowVm.CompanyVm.Company.Employees;

         // The SortBy column and the group id field appear only if at least one employee has a
         // non-empty SortBy. With no employees, all three stay hidden.
         sortByColumn.IsVisible = employees.Any(e => !string.IsNullOrEmpty(e.Get<string>("SortBy")));
         groupIdLabel.Visibility = sortByColumn.IsVisible ? Visibility.Visible : Visibility.Collapsed;
         groupIdTextbox.Visibility = sortByColumn.IsVisible ? Visibility.Visible : Visibility.Collapsed;

         // The same rule applies to EmployeeId: the column, label and textbox show only when some
         // employee has a value.
         employeeIdColumn.IsVisible = employees.Any(e => !string.IsNullOrEmpty(e.Get<string>("EmployeeId")));
         employeeIdLabel.Visibility = employeeIdColumn.IsVisible ? Visibility.Visible : Visibility.Collapsed;
         employeeIdTextbox.Visibility = employeeIdColumn.IsVisible ? Visibility.Visible : Visibility.Collapsed;

         // New collections replace any earlier ones, so calling Init again does not add employees
         // twice.
         WindowVm.Employees = new ObservableCollection<EmployeeViewModel>();
         WindowVm.CoveredIndividuals = new ObservableCollection<CoveredIndividualViewModel>();

         foreach (var employee in employees)
         {
            // CoveredIndividualCount and CoveredIndividualOriginalCount both start from the loaded
            // count.
            var employeeVm = new EmployeeViewModel
            {
               Employee = employee,
               ValidationErrors = employee.PropertyValidationErrors,
               HighlightedProperties = new ObservableCollection<string>(),
               CoveredIndividualCount = employee.CoveredIndividuals.Count,
               CoveredIndividualOriginalCount = employee.CoveredIndividuals.Count
            };

            // Clears the change flag so that loading does not count as an edit to the covered
            // individuals.
            employeeVm.Employee.HaveCoveredIndividualsChanged = false;

            WindowVm.Employees.Add(employeeVm);
            subscribeToEvents(employeeVm);

            ValidationManager.Instance.ValidateAllCoveredIndividuals(m_acaDoc.Company, employee);
         }

         // With no employees nothing is selected and the covered individuals list is not reset.
         if (employees.Count > 0)
         {
            setSelectedEmployee(WindowVm.Employees[0]);
            EmployeeUiShared.ResetCoveredIndividuals(false);
         }

         PreparerWindow.Instance.Vm.IsSideBarCollapsed = false;
      }

      public void InitUpdate(AcaDoc acaDoc, PreparerWindow.ViewModel windowVm)
      { }

      /// <summary>
      /// Loads the lists for the co-combos
      /// </summary>
      private void loadLists()
      {
         // Computes the lists twice: first with a null company, then for the current company, both
         // times with true.
         ListManager.Instance.CalculateLists(null, true);
         ListManager.Instance.CalculateLists(m_acaDoc.Company, true);

         // Every dropdown starts with an empty entry so a field can be set back to blank.
         Vm.PolicyOriginCodes = createDropdownListWithEmptySelection(ListManager.Instance.Lists["PolicyOriginCodes"]);
         Vm.CountryCodes = createDropdownListWithEmptySelection(GlobalListManager.Instance.Lists["CountryCodes"]);
         Vm.States = createDropdownListWithEmptySelection(GlobalListManager.Instance.Lists["States"]);

         m_coverageProviders = CoverageProvider.GetUniqueCoverageProviders(m_acaDoc.Company);
         // m_coverageProviders keeps the unique providers. The dropdown shows each provider's
         // GetOcpId value in the same order.
         Vm.CoverageProviders = createDropdownListWithEmptySelection(m_coverageProviders.Select(cp => { return cp.GetOcpId(); }));
      }

      /// <summary>
      /// Example: ["A","B"] becomes ["", "A", "B"]. An empty input gives [""].
      /// </summary>
      private ObservableCollection<string> createDropdownListWithEmptySelection(IEnumerable<string> items)
      {
         List<string> list = new List<string>() { "" };
         list.AddRange(items);
         return new ObservableCollection<string>(list);
      }

      /// <summary>
      /// The same static handler is added here and removed in unsubscribeFromEvents. The two calls
      /// must stay paired for each employee.
      /// </summary>
      private void subscribeToEvents(EmployeeViewModel employeeVm)
      {
         employeeVm.Employee.PropertyChanged += EmployeeUiShared.OnPropertyChanged;
      }

      private void unsubscribeFromEvents(EmployeeViewModel employeeVm)
      {
         employeeVm.Employee.PropertyChanged -= EmployeeUiShared.OnPropertyChanged;
      }
      #endregion

      #region Step Management
      public UserControl Control
      {
         get { return this; }
      }

      /// <summary>
      /// Maps each of the four employee steps to a StepMode, a tab and a column, and scrolls the
      /// selected row (if any) to that column. Any other step throws NotImplementedException, so
      /// this method never selects StepModes.CoverageProvider. The covered individuals list is
      /// reset after every handled step.
      /// </summary>
      public void SetStep(ProcessStep step)
      {
         if (step == ProcessStepFlow.EmployeeInfoContactInfoStep)
         {
            StepMode = StepModes.ContactInfo;
            tabControl.SelectedItem = employeeEntryTab;
            object item = employeesGrid.SelectedItem;
            if (item != null)
               employeesGrid.ScrollIntoView(item, ssnColumn);
         }
         else if (step == ProcessStepFlow.EmployeeInfoPolicyOriginCodeStep)
         {
            StepMode = StepModes.PolicyOriginCode;
            tabControl.SelectedItem = employeeEntryTab;
            object item = employeesGrid.SelectedItem;
            if (item != null)
               employeesGrid.ScrollIntoView(item, policyOriginCodeColumn);
         }
         else if (step == ProcessStepFlow.EmployeeInfoCoveredIndividualsStep)
         {
            StepMode = StepModes.CoveredIndividuals;
            tabControl.SelectedItem = coveredIndividualsTab;
            object item = employeesGrid.SelectedItem;
            if (item != null)
               employeesGrid.ScrollIntoView(item, coveredIndividualsColumn);
         }
         else if (step == ProcessStepFlow.EmployeeInfoElectronicDeliveryStep)
         {
            StepMode = StepModes.ElectronicDelivery;
            tabControl.SelectedItem = employeeEntryTab;
            object item = employeesGrid.SelectedItem;
            if (item != null)
               employeesGrid.ScrollIntoView(item, emailAddressColumn);
         }
         else
            throw new System.NotImplementedException();

         EmployeeUiShared.ResetCoveredIndividuals(false);
      }

      /// <summary>
      /// Validates all employees first, then the company-level data.
      /// </summary>
      public void Validate()
      {
         ValidationManager.Instance.ValidateAllEmployees(m_acaDoc.Company);
         ValidationManager.Instance.ValidateCompanyData(m_acaDoc.Company);
      }

      private void runEmployeeSyncretize(AcaSupport.Prototypes.Employee employee)
      {
         EntityDefManager.Instance.RunSyncretizeHandlers(employee);
      }
      #endregion

      #region SetFocus
      /// <summary>
      /// Finds the row whose EntityId matches the error; SingleOrDefault throws if two rows match,
      /// and no match returns quietly. It then selects the row in row-selection mode, focuses the
      /// first element tagged with the error's property name, and picks the tab from the error's
      /// EntityName.
      /// </summary>
      public void SetFocus(EntityValidationError error)
      {
         EmployeeViewModel employeeVm = (from e in WindowVm.Employees where e.Employee.EntityId == error.EntityId select e).SingleOrDefault();
         if (employeeVm == null)
            return;

         setToRowSelectionMode();
         WindowVm.SelectedEmployee = employeeVm;

         //set focus to the header,
         if (error.PropertyName == "")
         {
            tabControl.SelectedItem = coveredIndividualsTab;
            return;
         }

         //by property name,
         FrameworkElement field = FindVisualChild.GetAllChildren(this).OfType<FrameworkElement>().Where(c =>
         {
            object tag = c.Tag;
            if (tag == null)
               return false;

            foreach (string tag2Elem in tag.ToString().Split(";".ToCharArray()))
            {
               string[] pair = tag2Elem.Split("|".ToCharArray());
               if (pair.Length == 0)
                  return false;

               if (pair[0] != "PROP")
                  continue;

               if (pair[1] == error.PropertyName)
                  return true;
            }

            return false;
         }
        ).FirstOrDefault();

         if (null != field)
            field.Focus();

         // Any EntityName other than "Employee" opens the covered individuals tab.
         if (error.EntityName == "Employee")
            tabControl.SelectedItem = employeeEntryTab;
         else
            tabControl.SelectedItem = coveredIndividualsTab;

         setFocusColumn(employeeVm, error);
      }

      /// <summary>
      /// Scrolls to the first employee grid column whose binding path equals the error's property
      /// name. If no column matches, nothing scrolls.
      /// </summary>
      private void setFocusColumn(EmployeeViewModel employee, EntityValidationError error)
      {
         foreach (var column in this.employeesGrid.Columns.OfType<GridViewBoundColumnBase>())
            if (RadGridViewUtility.GetColumnPath(column) == error.PropertyName)
            {
               employeesGrid.ScrollIntoView(employee, column);
               break;
            }
      }
      #endregion

      #region Employee Management
      private void AddCoveredIndividualLink_Click(object sender, RoutedEventArgs e)
      {
         AddCoveredIndividual();
      }

      private void AddCoveredIndividualMenuItem_Click(object sender, RoutedEventArgs e)
      {
         AddCoveredIndividual();
      }

      /// <summary>
      /// Adds a new employee to the company.
      /// </summary>
      public void AddEmployee()
      {
         finishAddEmployee(addEmployee());
      }

      /// <summary>
      /// Used when forced corrections restores an employee.
      /// </summary>
      public void AddExistingEmployee(AcaSupport.Prototypes.Employee employee)
      {
         finishAddEmployee(addExistingEmployee((AcaSupport.F1095B.Y2018.Employee)employee));
      }

      /// <summary>
      /// Scrolls to the row and focuses the SSN textbox.
      /// </summary>
      private void finishAddEmployee(EmployeeViewModel employeeVm)
      {
         employeesGrid.ScrollIntoView(employeeVm);
         tabControl.SelectedItem = employeeEntryTab;
         ssnTextbox.Focus();
      }

      /// <summary>
      /// A blank CountryCode defaults to "US" before the employee is registered.
      /// </summary>
      private EmployeeViewModel addEmployee()
      {
         var employee = new AcaSupport.F1095B.Y2018.Employee();

         if (string.IsNullOrEmpty(employee.CountryCode))
            employee.CountryCode = "US";

         return addExistingEmployee(employee);
      }

      /// <summary>
      /// The order matters: the employee goes into the company before its view model is created and
      /// selected, syncretize runs before the session edit is recorded, and
      /// ApplySpecialCoveredIndividualBehavior runs before the Insert mark on covered individual 0.
      /// With change tracking on, the employee must have at least one covered individual at that
      /// point.
      /// </summary>
      private EmployeeViewModel addExistingEmployee(AcaSupport.F1095B.Y2018.Employee employee)
      {
         if (Entity.IsChangeTrackingEnabled)
            employee.AcdStatus = AcdStatus.Insert;

         WindowVm.CompanyVm.Company.Employees.Add(employee);

         var employeeVM = new EmployeeViewModel
         {
            Employee = employee,
            HighlightedProperties = new ObservableCollection<string>(),
            CoveredIndividualCount = employee.CoveredIndividuals.Count,
            ValidationErrors = employee.PropertyValidationErrors
         };

         subscribeToEvents(employeeVM);
         WindowVm.Employees.Add(employeeVM);

         WindowVm.SelectedEmployee = employeeVM;

         runEmployeeSyncretize(employeeVM.Employee);
         SessionEdits.AddEmployee(employeeVM.Employee);

         EmployeeUiShared.ApplySpecialCoveredIndividualBehavior(employeeVM, true);

         if (Entity.IsChangeTrackingEnabled)
            employeeVM.Employee.CoveredIndividuals[0].AcdStatus = AcdStatus.Insert;

         return employeeVM;
      }

      /// <summary>
      /// Adds a new covered individual to the employee
      /// </summary>
      public void AddCoveredIndividual()
      {
         addCoveredIndividual();
      }

      /// <summary>
      /// Needs WindowVm.SelectedEmployee to be set. The new individual goes into the model, the
      /// grid list and the selection, and the row count goes up. The individual is validated first,
      /// then the employee, so the employee-level checks see the added row.
      /// </summary>
      private CoveredIndividualViewModel addCoveredIndividual()
      {
         var coveredIndividual = new AcaSupport.F1095B.Y2018.CoveredIndividual();
         if (Entity.IsChangeTrackingEnabled)
            coveredIndividual.AcdStatus = AcdStatus.Insert;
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
      /// Adds a multiple new covered individuals
      /// </summary>
      public void AddMultipleCoveredIndividuals()
      {
         int count = 0;
         AddMultipleCoveredIndividualsWindow dlg = new AddMultipleCoveredIndividualsWindow();
         dlg.Owner = PreparerWindow.Instance;
         if (!dlg.ShowDialog(ref count))
            return;

         CoveredIndividualViewModel coveredIndividualVm = null;
         for (int i = 0; i < count; i++)
         {
            CoveredIndividualViewModel tempCoveredIndividualVm = addCoveredIndividual();
            if (i == 0)
               coveredIndividualVm = tempCoveredIndividualVm;
         }

         coveredIndividualsGrid.ScrollIntoView(coveredIndividualVm);
         tabControl.SelectedItem = coveredIndividualsTab;
      }

      /// <summary>
      /// Remove employee with option for undo in forced corrections.
      /// </summary>
      public void RemoveSelectedEmployee()
      {
         if (WindowVm.SelectedEmployee == null)
            return;

         EmployeeViewModel selectedEmployeeVm = WindowVm.SelectedEmployee;

         EmployeeViewModel nextSelectedEmployeeVm = null;
         // Cancels a pending cell edit before the row goes away.
         employeesGrid.CancelEdit();

         if (Entity.IsChangeTrackingEnabled && selectedEmployeeVm.Employee.AcdStatus != AcdStatus.Insert)
         {
            // The flag stops the tab-change and selection handlers from reacting while the
            // correction removal runs.
            m_isResettingSelectedEmployee = true;
            EmployeeUiShared.RemoveEmployeeForCorrection(selectedEmployeeVm.Employee);
            m_isResettingSelectedEmployee = false;
            nextSelectedEmployeeVm = selectedEmployeeVm;
         }
         else
         {
            //rembmer the desired selected index of the grid
            int selectedEmployeeVmIndex = WindowVm.Employees.IndexOf(selectedEmployeeVm);

            WindowVm.Employees.Remove(selectedEmployeeVm);

            //remove from the Company
            ObservableCollection<AcaSupport.Prototypes.Employee> employees = GetCompany().Employees;
            employees.Remove(selectedEmployeeVm.Employee);

            //restablish the desired selected index of the grid
            if (selectedEmployeeVmIndex >= employees.Count)
               --selectedEmployeeVmIndex;

            if (selectedEmployeeVmIndex >= 0)
               nextSelectedEmployeeVm = WindowVm.Employees[selectedEmployeeVmIndex];
            else
               nextSelectedEmployeeVm = null;
         }

         // Summary errors for the employee are cleared on both paths.
         AggregatedSummaryValidationErrors.Instance.RemoveAll(e => e.EntityId == selectedEmployeeVm.Entity.EntityId);
         SessionEdits.RemoveEmployee(selectedEmployeeVm.Employee);

         EmployeeUiShared.ResetCoveredIndividuals(false);
         if (nextSelectedEmployeeVm != null)
            WindowVm.SelectedEmployee = nextSelectedEmployeeVm;
      }

      /// <summary>
      /// Remove covered individual with option for undo in forced corrections.
      /// </summary>
      public void RemoveSelectedCoveredIndividual()
      {
         if (WindowVm.SelectedCoveredIndividual == null ||
             WindowVm.SelectedCoveredIndividual.CoveredIndividual.AcdStatus == AcdStatus.Delete ||
             WindowVm.SelectedCoveredIndividual.CoveredIndividual.AcdStatus == AcdStatus.DeleteInsert)
            return;

         CoveredIndividualViewModel selectedCoveredIndividualVm = WindowVm.SelectedCoveredIndividual;
         AggregatedSummaryValidationErrors.Instance.RemoveAll(e => e.EntityId == selectedCoveredIndividualVm.Entity.EntityId);

         CoveredIndividualViewModel nextSelectedCoveredIndividualVm = null;
         coveredIndividualsGrid.CancelEdit();

         //remember the desired selected index of the grid
         int selectedCoveredIndividualVmIndex =
             WindowVm.CoveredIndividuals
             .Where(i => i.CoveredIndividual.AcdStatus != AcdStatus.Delete && i.CoveredIndividual.AcdStatus != AcdStatus.DeleteInsert)
             .FindIndex(i => i == selectedCoveredIndividualVm);

         // Change-tracked rows that were not inserted go through
         // RemoveCoveredIndividualForCorrection and are not dropped from the lists. New or
         // untracked rows are removed from both the grid list and the employee.
         if (Entity.IsChangeTrackingEnabled && selectedCoveredIndividualVm.CoveredIndividual.AcdStatus != AcdStatus.Insert)
         {
            EmployeeUiShared.RemoveCoveredIndividualForCorrection(selectedCoveredIndividualVm.CoveredIndividual);
            nextSelectedCoveredIndividualVm = selectedCoveredIndividualVm;
         }
         else
         {
            //clear out the grid
            WindowVm.SelectedCoveredIndividual = null;
            WindowVm.CoveredIndividuals.Remove(selectedCoveredIndividualVm);

            //remove from the Company
            AsEmployee(WindowVm.SelectedEmployee.Employee).CoveredIndividuals.Remove(selectedCoveredIndividualVm.CoveredIndividual);
            WindowVm.SelectedEmployee.CoveredIndividualCount--;
            if (WindowVm.SelectedEmployee.CoveredIndividualCount == 0)
               WindowVm.HasCoveredIndividuals = false;

            //restablish the desired selected index of the grid
            if (selectedCoveredIndividualVmIndex < WindowVm.CoveredIndividuals.Count)
               nextSelectedCoveredIndividualVm = WindowVm.CoveredIndividuals[selectedCoveredIndividualVmIndex];
            else if (WindowVm.CoveredIndividuals.Count > 0)
               nextSelectedCoveredIndividualVm = WindowVm.CoveredIndividuals[WindowVm.CoveredIndividuals.Count - 1];
         }

         // Example: rows A, B and C are not deleted, and B (position 1) is removed. What remains
         // is A and C, so C is selected. Removing C at position 2 leaves A and B, so B, the last
         // one, is selected.
         var notDelete = WindowVm.CoveredIndividuals.Where(i => i.CoveredIndividual.AcdStatus != AcdStatus.Delete && i.CoveredIndividual.AcdStatus != AcdStatus.DeleteInsert);
         int count = notDelete.Count();
         if (selectedCoveredIndividualVmIndex > -1 && selectedCoveredIndividualVmIndex < count)
            nextSelectedCoveredIndividualVm = notDelete.ElementAt(selectedCoveredIndividualVmIndex);
         else if (count > 0)
            nextSelectedCoveredIndividualVm = notDelete.ElementAt(count - 1);

         ValidationManager.Instance.ValidateAllCoveredIndividuals(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);
         // The chosen row is selected only if it is still in WindowVm.CoveredIndividuals.
         if (nextSelectedCoveredIndividualVm != null)
            if (WindowVm.CoveredIndividuals.IndexOf(nextSelectedCoveredIndividualVm) > -1) //remains in list (not deleted)
               WindowVm.SelectedCoveredIndividual = nextSelectedCoveredIndividualVm;

         // Rebuilds the covered list while keeping the grid's scroll offsets, and tells
         // ResetCoveredIndividuals whether a next row was found.
         EmployeeUiShared.PerformActionWhilePreservingScrollViewerOffsets(coveredIndividualsGrid,
             () => EmployeeUiShared.ResetCoveredIndividuals(nextSelectedCoveredIndividualVm != null));
      }
      #endregion

      #region Step Management
      /// <summary>
      /// The property can only be set. Each mode maps to the column category whose columns are
      /// highlighted, and an unknown value throws NotImplementedException.
      /// </summary>
      public StepModes StepMode
      {
         set
         {
            switch (value)
            {
               case StepModes.ContactInfo:
                  setHighlights("CONTACTINFO");
                  break;
               case StepModes.PolicyOriginCode:
                  setHighlights("POLICYORIGINCODE");
                  break;
               case StepModes.CoveredIndividuals:
                  setHighlights("COVEREDINDIVIDUALS");
                  break;
               case StepModes.ElectronicDelivery:
                  setHighlights("ELECTRONICDELIVERY");
                  break;
               case StepModes.CoverageProvider:
                  setHighlights("COVERAGEPROVIDER");
                  break;
               default:
                  throw new NotImplementedException();
            }
         }
      }

      /// <summary>
      /// Collects the last binding-path segment of every employee grid column whose ColumnCategory
      /// equals the requested category, then replaces every employee's HighlightedProperties with
      /// that same list. Example: the path "Employee.Ssn" adds "Ssn".
      /// </summary>
      private void setHighlights(string columnCategory)
      {
         var properties = new List<string>();

         // Only the employees grid is scanned. A column of a type not listed keeps the category
         // "", which never equals any category StepMode passes.
         new Action<RadGridView>(grid =>
         {
            foreach (var column in grid.Columns)
            {
               string gridColumnCategory = "";
               string dataMemberBindingPath = "";

               if (column is MyGridViewCheckBoxColumn)
               {
                  MyGridViewCheckBoxColumn localColumn = (MyGridViewCheckBoxColumn)column;
                  gridColumnCategory = localColumn.ColumnCategory;
                  dataMemberBindingPath = localColumn.DataMemberBinding.Path.Path;
               }
               else if (column is MyGridViewComboBoxColumn)
               {
                  MyGridViewComboBoxColumn localColumn = (MyGridViewComboBoxColumn)column;
                  gridColumnCategory = localColumn.ColumnCategory;
                  dataMemberBindingPath = localColumn.DataMemberBinding.Path.Path;
               }
               else if (column is MyGridViewDataColumn)
               {
                  MyGridViewDataColumn localColumn = (MyGridViewDataColumn)column;
                  gridColumnCategory = localColumn.ColumnCategory;
                  dataMemberBindingPath = localColumn.DataMemberBinding.Path.Path;
               }
               else if (column is MyGridViewDataColumn2)
               {
                  MyGridViewDataColumn2 localColumn = (MyGridViewDataColumn2)column;
                  gridColumnCategory = localColumn.ColumnCategory;
                  dataMemberBindingPath = localColumn.DataMemberBinding.Path.Path;
               }
               else if (column is SsnDataColumn)
               {
                  SsnDataColumn localColumn = (SsnDataColumn)column;
                  gridColumnCategory = localColumn.ColumnCategory;
                  dataMemberBindingPath = localColumn.DataMemberBinding.Path.Path;
               }
               else if (column is ZipCodeDataColumn)
               {
                  ZipCodeDataColumn localColumn = (ZipCodeDataColumn)column;
                  gridColumnCategory = localColumn.ColumnCategory;
                  dataMemberBindingPath = localColumn.DataMemberBinding.Path.Path;
               }
               else if (column is EmpShareDataColumn)
               {
                  EmpShareDataColumn localColumn = (EmpShareDataColumn)column;
                  gridColumnCategory = localColumn.ColumnCategory;
                  dataMemberBindingPath = localColumn.DataMemberBinding.Path.Path;
               }

               if (gridColumnCategory != columnCategory)
                  continue;

               var path = dataMemberBindingPath;
               int index = path.LastIndexOf(".");
               properties.Add(path.Substring(index + 1));
            }
         }).Invoke(employeesGrid);

         foreach (var employeeVm in WindowVm.Employees)
         {
            employeeVm.HighlightedProperties.Clear();

            foreach (var prop in properties)
               employeeVm.HighlightedProperties.Add(prop);
         }
      }
      #endregion

      #region Events: TabControl
      /// <summary>
      /// Revalidates the selected employee when the tab changes and enables
      /// covered individual editing while the covered individuals tab is shown.
      /// </summary>
      private void TabControl_TabChanged(object sender, SelectionChangedEventArgs e)
      {
         if (m_isResettingSelectedEmployee)
            return;

         TabControl tabControl = (TabControl)sender;

         validateSelectedEmployee();

         // Covered individual editing is available only while the covered individuals tab is
         // selected.
         WindowVm.IsCoveredIndividualsEditingAvailable = tabControl.SelectedItem == coveredIndividualsTab;
         EmployeeUiShared.ResetCoveredIndividuals(false);
      }
      #endregion

      #region Events: Buttons
      private void AddEmployeeButton_Click(object sender, RoutedEventArgs e)
      {
         AddEmployee();
      }

      private void RemoveEmployeeButton_Click(object sender, RoutedEventArgs e)
      {
         RemoveSelectedEmployee();
      }

      private void AddCoveredIndividualButton_Click(object sender, RoutedEventArgs e)
      {
         AddCoveredIndividual();
      }

      private void RemoveSelectedCoveredIndividualButton_Click(object sender, RoutedEventArgs e)
      {
         RemoveSelectedCoveredIndividual();
      }
      #endregion

      #region Employee Header Events
      /// <summary>
      /// Reacts only to the user's own cell selections: column selection, selection-unit switches
      /// and code-driven employee resets are all skipped. Any column selection is cleared.
      /// Syncretize runs on the employee being left, then the new employee is selected.
      /// </summary>
      private void employeesGrid_SelectedCellsChanged(object sender, GridViewSelectedCellsChangedEventArgs e)
      {
         if (EmployeeGridColumnManager.Selector.IsSelectingColumn)
            return;

         if (m_isResettingSelectionUnit)
            return;

         if (m_isResettingSelectedEmployee)
            return;

         EmployeeGridColumnManager.Selector.SelectedColumns.Clear();

         WindowVm.IsColumnSelected = false;

         EmployeeViewModel newEmployeeVm = null;
         EmployeeViewModel oldEmployeeVm = null;

         if (e.RemovedCells.Count > 0 && e.RemovedCells[0] != null)
            oldEmployeeVm = (EmployeeViewModel)e.RemovedCells[0].Item;

         if (e.AddedCells.Count > 0)
            newEmployeeVm = (EmployeeViewModel)e.AddedCells[0].Item;

         // The employee being left is syncretized only if it is still listed, is not the new
         // selection, was not the employee left on the previous change, and is not marked Delete.
         if (oldEmployeeVm != null && WindowVm.Employees.Contains(oldEmployeeVm) &&
             newEmployeeVm != oldEmployeeVm && oldEmployeeVm != m_previouslySelectedEmployee &&
             oldEmployeeVm.Employee.AcdStatus != AcdStatus.Delete)
            runEmployeeSyncretize(oldEmployeeVm.Employee);

         m_previouslySelectedEmployee = oldEmployeeVm;

         // While the flag is set, the selection assignments below do not re-enter this handler or
         // the tab handler.
         m_isResettingSelectedEmployee = true;
         // If the grid had to be switched to row selection, the selection is first set to null and
         // then assigned.
         if (!setToRowSelectionMode())
            WindowVm.SelectedEmployee = null;

         WindowVm.SelectedEmployee = newEmployeeVm;
         // Setting the DataContext to null and back makes the entry tab's bindings read the new
         // employee again.
         employeeEntryTab.DataContext = null;
         employeeEntryTab.DataContext = this;
         m_isResettingSelectedEmployee = false;

         EmployeeUiShared.ResetCoveredIndividuals(false);
         EmployeeGridColumnManager.EvaluateEditMenus();
      }

      /// <summary>
      /// Returns true when the grid is already in full-row, single selection. Otherwise it switches
      /// the grid and returns false, with m_isResettingSelectionUnit set so that the selection
      /// events raised by the switch are ignored.
      /// </summary>
      private bool setToRowSelectionMode()
      {
         bool result = true;

         if (employeesGrid.SelectionUnit != GridViewSelectionUnit.FullRow || employeesGrid.SelectionMode != System.Windows.Controls.SelectionMode.Single)
         {
            m_isResettingSelectionUnit = true;
            employeesGrid.SelectionUnit = GridViewSelectionUnit.FullRow;
            employeesGrid.SelectionMode = System.Windows.Controls.SelectionMode.Single;
            m_isResettingSelectionUnit = false;
            result = false;
         }

         return result;
      }

      /// <summary>
      /// Editing a cell forces row selection, marks the edited property on the selected employee,
      /// and clears any covered individuals column selection.
      /// </summary>
      private void employeesGrid_BeginningEdit(object sender, GridViewBeginningEditRoutedEventArgs e)
      {
         setToRowSelectionMode();

         setEditingProperty(e.Cell.DataColumn.DataMemberBinding.Path.Path);
         CoveredIndividualGridColumnManager.Selector.SelectedColumns.Clear();
      }

      /// <summary>
      /// Other employees are cleared first, so at most one employee has a non-empty
      /// EditingProperty. Example: the path "Employee.Ssn" is stored as "Ssn".
      /// </summary>
      private void setEditingProperty(string propertyName)
      {
         clearEditingProperty();

         int index = propertyName.LastIndexOf(".");
         propertyName = propertyName.Substring(index + 1);

         if (WindowVm.SelectedEmployee != null)
            WindowVm.SelectedEmployee.EditingProperty = propertyName;
      }

      private void clearEditingProperty()
      {
         WindowVm.Employees.Where(evm => !string.IsNullOrEmpty(evm.EditingProperty)).ToList().ForEach(evm => evm.EditingProperty = "");
      }

      private void employeesGrid_CellEditEnded(object sender, GridViewCellEditEndedEventArgs e)
      {
         clearEditingProperty();
      }
      #endregion

      #region Employee Column Menu Events
      /// <summary>
      /// Each call flips the direction for that property: the first sort is ascending, the next
      /// descending, and so on. The sorted order is written back to both WindowVm.Employees and the
      /// company's employee list so the two stay in the same order.
      /// </summary>
      private void sort(string propertyName, Dictionary<string, bool> sortDirections)
      {
         bool isAscending = true;

         if (m_employeeSortDirections.ContainsKey(propertyName))
            isAscending = !m_employeeSortDirections[propertyName];

         m_employeeSortDirections[propertyName] = isAscending;

         var lst = WindowVm.Employees.ToList();
         // List.Sort is not stable, so rows that compare equal may change places.
         lst.Sort(delegate(EmployeeViewModel x, EmployeeViewModel y)
         {
            // Count columns are compared as numbers. Every other property is compared as a string
            // from the entity, and a null value sorts before any other value.
            if (propertyName == "CoveredIndividualCount")
               if (isAscending) return x.CoveredIndividualCount.CompareTo(y.CoveredIndividualCount);
               else return -x.CoveredIndividualCount.CompareTo(y.CoveredIndividualCount);
            if (propertyName == "CoveredIndividualVisibleCount")
               if (isAscending) return x.CoveredIndividualVisibleCount.CompareTo(y.CoveredIndividualVisibleCount);
               else return -x.CoveredIndividualVisibleCount.CompareTo(y.CoveredIndividualVisibleCount);

            string s1 = x.Entity.Get<string>(propertyName);
            string s2 = y.Entity.Get<string>(propertyName);

            if (isAscending) return (String.Compare(s1, s2));
            else return -(String.Compare(s1, s2));
         });

         // Clearing and refilling keeps the same ObservableCollection instance, so existing
         // bindings stay attached.
         WindowVm.Employees.Clear();
         foreach (var employeeVm in lst)
            WindowVm.Employees.Add(employeeVm);

         AcaSupport.Prototypes.Company company = WindowVm.CompanyVm.Company;
         company.Employees.Clear();
         foreach (var employeeVm in lst)
            company.Employees.Add(employeeVm.Employee);
      }
      #endregion

      #region Employee Column Menu Events: Cut and Copy
      private void EmployeeColumnCut_Click(object sender, RoutedEventArgs e)
      {
         employeeColumnCut();
      }

      /// <summary>
      /// Needs a selected employee column. The column is copied to the clipboard first, then
      /// cleared and revalidated in every row that is not marked Delete, in the grid's Items order.
      /// </summary>
      private void employeeColumnCut()
      {
         employeeColumnCopy();

         string path = RadGridViewUtility.GetColumnPath(EmployeeGridColumnManager.Selector.SelectedColumns[0]);
         var grid = ((RadGridView)EmployeeGridColumnManager.Selector.SelectedColumns[0].DataControl);
         foreach (EmployeeViewModel employeeVm in grid.Items)
         {
            if (employeeVm.Entity.AcdStatus == AcdStatus.Delete)
               continue;

            employeeVm.Entity.Set(path, "");
            ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, employeeVm.Employee);
         }
      }

      /// <summary>
      /// Writes one line per non-deleted row in grid order, with null written as empty. Example:
      /// the values A, null and C give "A\r\n\r\nC\r\n".
      /// </summary>
      private void employeeColumnCopy()
      {
         string path = RadGridViewUtility.GetColumnPath(EmployeeGridColumnManager.Selector.SelectedColumns[0]);

         RadGridView grid = (RadGridView)EmployeeGridColumnManager.Selector.SelectedColumns[0].DataControl;
         StringBuilder buffer = new StringBuilder();

         foreach (EmployeeViewModel employeeVm in grid.Items)
            if (employeeVm.Entity.AcdStatus != AcdStatus.Delete)
               buffer.AppendLine((employeeVm.Entity.Get(path) ?? "").ToString());

         Clipboard.SetDataObject(buffer.ToString());
      }
      #endregion

      #region Employee Column Menu Events: Copy and Paste
      private void EmployeeColumnCopy_Click(object sender, RoutedEventArgs e)
      {
         employeeColumnCopy();
      }

      private void EmployeeColumnPaste_Click(object sender, RoutedEventArgs e)
      {
         employeeColumnPaste();
      }

      /// <summary>
      /// Carriage returns are removed and the text is split on line feeds. Lines are given in order
      /// to the non-deleted rows, and rows left over after the lines run out are set to "".
      /// Example: the copy "A\r\nB\r\nC\r\n" gives A, B, C and a trailing empty line, so five rows
      /// receive A, B, C, "" and "". Each row is then syncretized and validated.
      /// </summary>
      private void employeeColumnPaste()
      {
         string path = RadGridViewUtility.GetColumnPath(EmployeeGridColumnManager.Selector.SelectedColumns[0]);

         RadGridView grid = (RadGridView)EmployeeGridColumnManager.Selector.SelectedColumns[0].DataControl;

         List<string> lines = Clipboard.GetText().Replace("\r", "").Split("\n".ToCharArray()).ToList();
         if (lines.Count == 0)
            return;

         int lineIndex = 0;

         foreach (EmployeeViewModel employeeVm in grid.Items)
         {
            if (employeeVm.Entity.AcdStatus == AcdStatus.Delete)
               continue;

            if (lineIndex >= lines.Count)
               EmployeeUiShared.SetEmployeeProperty(employeeVm, path, "");
            else
               EmployeeUiShared.SetEmployeeProperty(employeeVm, path, lines[lineIndex++]);

            //run syncretize
            EntityDefManager.Instance.RunSyncretizeHandlers(employeeVm.Employee);
            ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, employeeVm.Employee);
         }
      }
      #endregion

      #region Employee Column Menu Events: Find and Find & Replace
      private void EmployeeColumnFind_Click(object sender, RoutedEventArgs e)
      {
         columnFind();
      }

      /// <summary>
      /// Only one find dialog can be open at a time; the Closed handler clears the field so another
      /// can be opened. This call passes false and columnFindAndReplace passes true, with the same
      /// findText and replaceText callbacks.
      /// </summary>
      private void columnFind()
      {
         if (m_findDialog != null)
            return;

         m_findDialog = new AcaPreparer.FindDialog();
         m_findDialog.Owner = PreparerWindow.Instance;
         m_findDialog.Closed += (s, e2) => { m_findDialog = null; };
         m_findDialog.Show(false, findText, replaceText);
      }

      /// <summary>
      /// Null inputs become empty strings. Replace All makes the selected column the new search
      /// column and rewrites that column in every employee that is not deleted. A single replace
      /// changes only the entity that findText last found.
      /// </summary>
      private void replaceText(string findText, string replaceText, bool matchCase, bool matchEntireCellContents, bool isReplaceAllSelected)
      {
         findText = findText ?? "";
         replaceText = replaceText ?? "";

         if (isReplaceAllSelected)
         {
            if (EmployeeGridColumnManager.Selector.SelectedColumns.Count == 0)
               return;

            m_lastSearchColumn = EmployeeGridColumnManager.Selector.SelectedColumns[0];
            string path = RadGridViewUtility.GetColumnPath(m_lastSearchColumn);

            // Replace All runs over every employee in the list that is not deleted, and unlike
            // paste it does not revalidate.
            foreach (var employeeVm in WindowVm.Employees)
            {
               if (employeeVm.Entity.AcdStatus == AcdStatus.Delete)
                  continue;
               string value = employeeVm.Entity.Get<string>(path);
               employeeVm.Entity.Set(path, executeReplace(value, findText, replaceText, matchCase, matchEntireCellContents));
            }
         }
         else
         {
            if (m_lastSearchColumn == null)
               return;

            // Nothing is replaced until a find has succeeded.
            if (m_lastFoundEntity == null)
               return;

            string path = RadGridViewUtility.GetColumnPath(m_lastSearchColumn);
            string value = m_lastFoundEntity.Get<string>(path);
            m_lastFoundEntity.Set(path, executeReplace(value, findText, replaceText, matchCase, matchEntireCellContents));
         }
      }

      /// <summary>
      /// In whole-cell mode the entire value must equal the search text, exactly or ignoring case,
      /// to be replaced. Otherwise every occurrence inside the value is replaced. An empty value or
      /// an empty search text is returned unchanged, because String.Replace throws on an empty
      /// search string.
      /// </summary>
      private string executeReplace(string value, string findText, string replaceText, bool matchCase, bool matchEntireCellContents)
      {
         if (matchEntireCellContents)
         {
            if (matchCase)
               return (findText == value) ? replaceText : value;
            else
               return (String.Equals(findText, value, StringComparison.CurrentCultureIgnoreCase)) ? replaceText : value;
         }
         else
         {
            if (String.IsNullOrEmpty(value) || findText.Length == 0)
               return value;
            if (matchCase)
               return value.Replace(findText, replaceText);
            else
               return Regex.Replace(value, Regex.Escape(findText), replaceText.Replace("$", "$$"), RegexOptions.IgnoreCase);
         }
      }

      /// <summary>
      /// Searches the column for the next match, starting after the last match and wrapping around
      /// to the top. On a match it selects the employee, moves the current cell there and starts
      /// editing it. A different selected column starts a new search from the top.
      /// </summary>
      private void findText(string findText, bool matchCase, bool matchEntireCellContents)
      {
         if (EmployeeGridColumnManager.Selector.SelectedColumns.Count != 0 &&
             EmployeeGridColumnManager.Selector.SelectedColumns[0] != m_lastSearchColumn)
         {
            // A new search
            m_lastSearchColumn = EmployeeGridColumnManager.Selector.SelectedColumns[0];
            m_lastFoundEntity = null;
         }

         if (m_lastSearchColumn == null)
            return;

         int index = -1;
         string path = RadGridViewUtility.GetColumnPath(m_lastSearchColumn);

         // More of a previous search
         if (m_lastFoundEntity != null)
         {
            var employeeVm = WindowVm.Employees.Where(vm => vm.Entity == m_lastFoundEntity).SingleOrDefault();
            index = WindowVm.Employees.IndexOf(employeeVm);
         }

         // Example: with five employees and the last match at index 3, the order is 4, 0, 1, 2, 3.
         // A last match at index 4 wraps to 0, 1, 2, 3, 4. With no previous match, the index goes
         // from -1 to 0.
         index++;
         if (index >= WindowVm.Employees.Count)
            index = 0;

         var list = Enumerable.Range(index, WindowVm.Employees.Count - index).ToList();
         if (index > 0)
            list.AddRange(Enumerable.Range(0, index));

         foreach (int i in list)
         {
            EmployeeViewModel employeeVm = WindowVm.Employees[i];
            var value = employeeVm.Entity.Get<string>(path);
            if (getIsSearchMatch(value, findText, matchCase, matchEntireCellContents))
            {
               m_lastFoundEntity = employeeVm.Entity;
               setSelectedEmployee(employeeVm);

               RadGridView grid = (RadGridView)m_lastSearchColumn.DataControl;
               grid.CurrentCellInfo = new GridViewCellInfo(employeeVm, m_lastSearchColumn);
               grid.BeginEdit();
               break;
            }
         }
      }

      /// <summary>
      /// In whole-cell mode a null value never equals a string. In substring mode null is treated
      /// as "", and ignoring case lowercases both sides before the Contains test.
      /// </summary>
      private bool getIsSearchMatch(string value, string text, bool matchCase, bool matchEntireCellContents)
      {
         if (matchEntireCellContents)
         {
            if (matchCase)
               return text == value;
            else
               return String.Equals(text, value, StringComparison.CurrentCultureIgnoreCase);
         }
         else
         {
            if (matchCase)
               return (value ?? "").Contains(text);
            else
               return (value ?? "").ToLower().Contains(text.ToLower());
         }
      }
      #endregion

      #region Employee Column Menu Events: Sort
      private void EmployeeColumnSort_Click(object sender, RoutedEventArgs e)
      {
         employeeColumnSort();
      }

      /// <summary>
      /// Needs a selected employee column; it sorts by that column's path.
      /// </summary>
      private void employeeColumnSort()
      {
         string path = RadGridViewUtility.GetColumnPath(EmployeeGridColumnManager.Selector.SelectedColumns[0]);
         sort(path, m_employeeSortDirections);
      }
      #endregion

      #region Employee Column Menu Events: Import
      private void EmployeeColumnImportCsvFile_Click(object sender, RoutedEventArgs e)
      {
         columnImportCsvFile();
      }

      /// <summary>
      /// Reads every line as "ssn,value". Dashes are removed from the SSN, which is matched against
      /// each employee's SSN with its dashes also removed. Terms after the second are ignored, and
      /// lines with fewer than two terms are skipped. Any exception, including a missing column
      /// selection or two employees with the same SSN in SingleOrDefault, is reported in a message
      /// box.
      /// </summary>
      private void columnImportCsvFile()
      {
         OpenFileDialog dlg = new OpenFileDialog();
         dlg.Filter = "All Files|*.*";
         dlg.Title = "Select Import File";

         bool? result = dlg.ShowDialog(PreparerWindow.Instance);
         if ((result == null) || (result == false))
            return;

         try
         {
            string[] lines = File.ReadAllLines(dlg.FileName);

            string path = RadGridViewUtility.GetColumnPath(EmployeeGridColumnManager.Selector.SelectedColumns[0]);

            Dictionary<EmployeeViewModel, string> assignments = new Dictionary<EmployeeViewModel, string>();
            Dictionary<string, string> errors = new Dictionary<string, string>();
            // Unmatched lines are not reported until the first match, so a header line at the top
            // is skipped. Example: "SSN,Value" followed by "123-45-6789,X" records only the
            // assignment.
            bool first = true;
            foreach (string line in lines)
            {
               string[] terms = line.Split(",".ToCharArray());

               // too many terms or not enough?
               if (terms.Length < 2)
                  continue;

               string ssn = terms[0].Replace("-", "");
               EmployeeViewModel match = WindowVm.Employees.Where(vm => AsEmployee(vm.Employee).Ssn != null && AsEmployee(vm.Employee).Ssn.Replace("-", "") == ssn).SingleOrDefault();
               if (match == null)
               {
                  if (!first) // Since it's a header line, don't want to record that as an error
                     errors[ssn] = terms[1];
               }
               else
               {
                  // If several lines match the same employee, the last one wins.
                  assignments[match] = terms[1];
                  first = false;
               }
            }

            // The user can cancel the whole import from the errors dialog. Otherwise only the
            // matched rows are applied.
            if (errors.Count > 0)
            {
               ImportCsvFileErrorsWindow errorsDlg = new ImportCsvFileErrorsWindow();
               errorsDlg.Owner = PreparerWindow.Instance;
               if (!errorsDlg.ShowDialog(errors))
                  return;
            }

            foreach (var item in assignments)
            {
               EmployeeUiShared.SetEmployeeProperty(item.Key, path, item.Value);

               //run syncretize
               EntityDefManager.Instance.RunSyncretizeHandlers(item.Key.Employee);
               ValidationManager.Instance.ValidateEmployeeData(WindowVm.CompanyVm.Company, item.Key.Employee);
            }
         }
         catch (Exception ex)
         {
            MessageBox.Show(ex.Message, "Import CSV File", MessageBoxButton.OK, MessageBoxImage.Hand);
         }
      }
      #endregion

      #region Employee Column Menu Events: Context Menu
      /// <summary>
      /// The menu opens only for a Label header, and only when the column manager agrees; otherwise
      /// the event is marked handled and no menu appears.
      /// </summary>
      private void EmployeeColumnContextMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e)
      {
         Label header = sender as Label;
         if (header == null)
         {
            e.Handled = true;
            return;
         }

         bool result = EmployeeGridColumnManager.OnContextMenuOpening((GridViewHeaderCell)header.Parent, header.ContextMenu, header.Content.ToString());
         if (!result)
            e.Handled = true;
      }

      /// <summary>
      /// Last sort direction per property path: true means ascending. sort reads and flips these
      /// values.
      /// </summary>
      Dictionary<string, bool> m_employeeSortDirections = new Dictionary<string, bool>();
      #endregion

      private void EmployeeColumnFindAndReplace_Click(object sender, RoutedEventArgs e)
      {
         columnFindAndReplace();
      }

      /// <summary>
      /// Same guard as columnFind, but the dialog is opened with true.
      /// </summary>
      private void columnFindAndReplace()
      {
         if (m_findDialog != null)
            return;

         m_findDialog = new AcaPreparer.FindDialog();
         m_findDialog.Owner = PreparerWindow.Instance;
         m_findDialog.Closed += (s, e2) => { m_findDialog = null; };
         m_findDialog.Show(true, findText, replaceText);
      }
      #region Employee Header Cut, Copy, Paste
      /// <summary>
      /// Handles control key presses to perform cut, copy and paste on content
      /// </summary>
      /// <param name="key">Currently pressed</param>
      public void HandleControlKey(Key key)
      {
         if (Keyboard.FocusedElement.GetType() == typeof(GridViewCell) ||
             EmployeeGridColumnManager.Selector.SelectedColumns.Count > 0 ||
             CoveredIndividualGridColumnManager.Selector.SelectedColumns.Count > 0)
         {
            switch (key)
            {
               case Key.C: Copy(); break;
               case Key.V: Paste(); break;
               case Key.X: Cut(); break;
            }
         }
      }

      private void EmployeeRowCut_Click(object sender, RoutedEventArgs e)
      {
         employeeRowCut();
      }

      /// <summary>
      /// Copies the row first, then empties the employee's covered individuals and its data. A row
      /// marked Delete is left as it is.
      /// </summary>
      private void employeeRowCut()
      {
         Employee employee = AsEmployee(((EmployeeViewModel)employeesGrid.SelectedItem).Employee);
         if ((Employee)employee == null)
            return;

         if (employee.AcdStatus == AcdStatus.Delete)
            return;

         employeeRowCopy();

         employee.CoveredIndividuals.Clear();
         employee.ClearData();
      }
      private void EmployeeRowCopy_Click(object sender, RoutedEventArgs e)
      {
         employeeRowCopy();
      }

      /// <summary>
      /// The first grid column is skipped. Every other column must be a bound column, because it is
      /// cast to GridViewBoundColumnBase. A tab follows each value, including the last. Example:
      /// the values A and null give "A\t\t".
      /// </summary>
      private void employeeRowCopy()
      {
         Entity entity = ((EmployeeViewModel)employeesGrid.SelectedItem).Entity;
         if (entity == null)
            return;

         StringBuilder buffer = new StringBuilder();
         bool first = false;
         foreach (var column in employeesGrid.Columns)
         {
            if (!first)
            {
               first = true;
               continue;
            }

            string path = RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)column);
            object value = entity.Get(path);
            if (value == null)
               value = "";
            buffer.Append(value);
            buffer.Append("\t");
         }

         Clipboard.SetDataObject(buffer.ToString());
      }

      private void EmployeeRowPaste_Click(object sender, RoutedEventArgs e)
      {
         employeeRowPaste();
      }

      /// <summary>
      /// Tab-separated values go to the columns after the first, in order, and the loop stops when
      /// the values run out; extra values are ignored. Unlike the column paste, this does not
      /// syncretize or validate. Deleted rows are left unchanged.
      /// </summary>
      private void employeeRowPaste()
      {
         Entity entity = ((EmployeeViewModel)employeesGrid.SelectedItem).Entity;
         if (entity == null)
            return;

         if (entity.AcdStatus == AcdStatus.Delete)
            return;

         List<string> values = Clipboard.GetText().Split("\t".ToCharArray()).ToList();
         if (values.Count == 0)
            return;

         int valueIndex = 0;

         bool first = false;
         foreach (var column in employeesGrid.Columns)
         {
            if (!first)
            {
               first = true;
               continue;
            }

            if (valueIndex >= values.Count)
               return;

            string path = RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)column);
            entity.Set(path, values[valueIndex++]);
         }
      }

      private void EmployeeRowDelete_Click(object sender, RoutedEventArgs e)
      {
         RemoveSelectedEmployee();
      }
      #endregion
      #region Covered Individual Header Cut, Copy, Paste
      private void EmployeeRowInsert_Click(object sender, RoutedEventArgs e)
      {
         AddEmployee();
      }

      /// <summary>
      /// Cuts the current object
      /// </summary>
      public void Cut()
      {
         if (EmployeeGridColumnManager.Selector.SelectedColumns.Count > 0)
            employeeColumnCut();
         else if (CoveredIndividualGridColumnManager.Selector.SelectedColumns.Count > 0)
            coveredIndividualColumnCut();
         else if (coveredIndividualsGrid.SelectedItems.Count > 0)
            coveredIndividualRowCut();
      }

      /// <summary>
      /// Copies the current object
      /// </summary>
      public void Copy()
      {
         if (EmployeeGridColumnManager.Selector.SelectedColumns.Count > 0)
            employeeColumnCopy();
         else if (CoveredIndividualGridColumnManager.Selector.SelectedColumns.Count > 0)
            coveredIndividualColumnCopy();
         else if (coveredIndividualsGrid.SelectedItems.Count > 0)
            coveredIndividualRowCopy();
      }

      /// <summary>
      /// Pastes data into the current object
      /// </summary>
      public void Paste()
      {
         if (EmployeeGridColumnManager.Selector.SelectedColumns.Count > 0)
            employeeColumnPaste();
         else if (CoveredIndividualGridColumnManager.Selector.SelectedColumns.Count > 0)
            coveredIndividualColumnPaste();
         else if (coveredIndividualsGrid.SelectedItems.Count > 0)
            coveredIndividualRowPaste();
      }

      /// <summary>
      /// Search down the grid for the search text
      /// </summary>
      public void Find()
      {
         if (EmployeeGridColumnManager.Selector.SelectedColumns.Count > 0)
            columnFind();
      }

      /// <summary>
      /// Find and Replace on the grid for the search text
      /// </summary>
      public void FindAndReplace()
      {
         if (EmployeeGridColumnManager.Selector.SelectedColumns.Count > 0)
            columnFindAndReplace();
      }

      /// <summary>
      /// Sorts on the selcted column
      /// </summary>
      public void Sort()
      {
         if (EmployeeGridColumnManager.Selector.SelectedColumns.Count > 0)
            employeeColumnSort();
      }

      /// <summary>
      /// Imports a CSV file into the grid
      /// </summary>
      public void ImportCsvFile()
      {
         columnImportCsvFile();
      }
      #endregion
      #region Employee Row Context Menu
      /// <summary>
      /// The menu's placement target is the row number presenter inside a cell. Its row item
      /// becomes the selected employee, so the menu acts on the row that was right-clicked.
      /// </summary>
      private void EmployeeRowContextMenu_Opened(object sender, RoutedEventArgs e)
      {
         RowNumberPresenter row = (RowNumberPresenter)((ContextMenu)sender).PlacementTarget;
         var selectedEmployee = ((GridViewCell)row.Parent).ParentRow.Item;

         setSelectedEmployee((EmployeeViewModel)selectedEmployee);
      }
      #endregion

      #region Covered Individual Columns
      private void CoveredIndividualColumnCopy_Click(object sender, RoutedEventArgs e)
      {
         coveredIndividualColumnCopy();
      }

      /// <summary>
      /// Rows whose field is disabled for this path, and deleted rows, are left out, so the copied
      /// lines cover only the editable rows.
      /// </summary>
      private void coveredIndividualColumnCopy()
      {
         string path = RadGridViewUtility.GetColumnPath(CoveredIndividualGridColumnManager.Selector.SelectedColumns[0]);

         RadGridView grid = (RadGridView)CoveredIndividualGridColumnManager.Selector.SelectedColumns[0].DataControl;
         StringBuilder buffer = new StringBuilder();

         foreach (CoveredIndividualViewModel coveredIndividualVm in grid.Items)
         {
            if (coveredIndividualVm.Entity.GetIsDisabledField(path) || coveredIndividualVm.Entity.AcdStatus == AcdStatus.Delete)
               continue;
            buffer.AppendLine((coveredIndividualVm.Entity.Get(path) ?? "").ToString());
         }

         Clipboard.SetDataObject(buffer.ToString());
      }

      private void CoveredIndividualColumnPaste_Click(object sender, RoutedEventArgs e)
      {
         coveredIndividualColumnPaste();
      }

      /// <summary>
      /// Refuses the paste when there are fewer lines than editable rows. Example: three editable
      /// rows and the clipboard "A\r\nB\r\n" give the lines A, B and "", which is three lines, so
      /// the third row is set to "". The employee is validated once, after all rows.
      /// </summary>
      private void coveredIndividualColumnPaste()
      {
         string path = RadGridViewUtility.GetColumnPath(CoveredIndividualGridColumnManager.Selector.SelectedColumns[0]);

         RadGridView grid = (RadGridView)CoveredIndividualGridColumnManager.Selector.SelectedColumns[0].DataControl;

         var lines = Clipboard.GetText().Replace("\r", "").Split("\n".ToCharArray()).ToList();
         if (lines.Count == 0)
            return;

         // Pasting needs at least one line per editable row. Rows whose field is disabled, and
         // deleted rows, do not count, as they are skipped below without using a line.
         if (lines.Count < grid.Items.OfType<CoveredIndividualViewModel>().Where(v => !v.Entity.GetIsDisabledField(path) && v.Entity.AcdStatus != AcdStatus.Delete).Count())
         {
            MessageBox.Show("The clipboard contains fewer items than the grid.  Unable to paste.", "Paste Clipboard", MessageBoxButton.OK, MessageBoxImage.Hand);
            return;
         }

         int lineIndex = 0;

         foreach (CoveredIndividualViewModel coveredIndividualVm in grid.Items)
         {
            if (coveredIndividualVm.Entity.GetIsDisabledField(path) || coveredIndividualVm.Entity.AcdStatus == AcdStatus.Delete)
               continue;

            coveredIndividualVm.Entity.Set(path, lines[lineIndex++]);
            ValidationManager.Instance.ValidateCoveredIndividualData(WindowVm.CompanyVm.Company, WindowVm.SelectedEmployee.Employee, coveredIndividualVm.CoveredIndividual);
         }

         ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);
         EmployeeUiShared.ResetSelectedEmployeeHasCoveredIndividualErrors();
      }
      #endregion

      #region Covered Individual Header Cut, Copy, Paste
      private void CoveredIndividualRowCut_Click(object sender, RoutedEventArgs e)
      {
         coveredIndividualRowCut();
      }

      /// <summary>
      /// Copies the selected rows, then blanks every enabled field after the first column in each
      /// selected row. No validation runs here.
      /// </summary>
      private void coveredIndividualRowCut()
      {
         if (coveredIndividualsGrid.SelectedItems.Count == 0)
            return;

         coveredIndividualRowCopy();

         foreach (CoveredIndividualViewModel coveredIndividualVm in coveredIndividualsGrid.SelectedItems)
         {
            bool first = false;
            foreach (var column in coveredIndividualsGrid.Columns)
            {
               if (!first)
               {
                  first = true;
                  continue;
               }

               string path = RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)column);
               if (!coveredIndividualVm.Entity.GetIsDisabledField(path))
                  coveredIndividualVm.Entity.Set(path, "");
            }
         }
      }

      private void CoveredIndividualRowCopy_Click(object sender, RoutedEventArgs e)
      {
         coveredIndividualRowCopy();
      }

      /// <summary>
      /// Walks Items rather than SelectedItems so the output keeps grid order. Each selected row
      /// becomes tab-separated values ending with "\n". Example: two rows with two columns after
      /// the first give "a\tb\t\nc\td\t\n".
      /// </summary>
      private void coveredIndividualRowCopy()
      {
         StringBuilder buffer = new StringBuilder();

         foreach (CoveredIndividualViewModel coveredIndividualVm in coveredIndividualsGrid.Items)
            if (coveredIndividualsGrid.SelectedItems.Contains(coveredIndividualVm))
            {
               bool first = false;
               foreach (var column in coveredIndividualsGrid.Columns)
               {
                  if (!first)
                  {
                     first = true;
                     continue;
                  }

                  string path = RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)column);
                  object value = coveredIndividualVm.Entity.Get(path);
                  if (value == null)
                     value = "";
                  buffer.Append(value);
                  buffer.Append("\t");
               }

               buffer.Append("\n");
            }

         Clipboard.SetDataObject(buffer.ToString());
      }

      private void CoveredIndividualRowPaste_Click(object sender, RoutedEventArgs e)
      {
         coveredIndividualRowPaste();
      }

      /// <summary>
      /// Only the first clipboard line is pasted, and only into the single SelectedItem; a blank
      /// first line does nothing. Disabled fields still use up a value, so the columns stay aligned
      /// with the copied text.
      /// </summary>
      private void coveredIndividualRowPaste()
      {
         List<string> lines = Clipboard.GetText().Replace("\r", "").Split("\n".ToCharArray()).ToList();
         if (lines.Count == 0)
            return;

         string lineToPaste = lines[0];
         if (lineToPaste.Trim() == "")
            return;

         var coveredIndividualVm = (CoveredIndividualViewModel)coveredIndividualsGrid.SelectedItem;
         if (coveredIndividualVm.Entity.AcdStatus == AcdStatus.Delete)
            return;

         List<string> values = lineToPaste.Split("\t".ToCharArray()).ToList();
         if (values.Count == 0)
            return;

         int valueIndex = 0;

         bool first = false;
         foreach (var column in coveredIndividualsGrid.Columns)
         {
            if (!first)
            {
               first = true;
               continue;
            }

            if (valueIndex >= values.Count)
               return;

            string path = RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)column);
            string value = values[valueIndex++];
            if (!coveredIndividualVm.Entity.GetIsDisabledField(path))
               coveredIndividualVm.Entity.Set(path, value);
         }
      }
      #endregion
      #region Covered Individual Header Context Menu
      private void CoveredIndividualRowInsert_Click(object sender, RoutedEventArgs e)
      {
         AddCoveredIndividual();
      }

      private void CoveredIndividualRowDelete_Click(object sender, RoutedEventArgs e)
      {
         RemoveSelectedCoveredIndividual();
      }
      #endregion
      #region Covered Indivdual Column Cut, Copy, Paste Context Menu
      /// <summary>
      /// Right-clicking a row outside the current selection selects that row alone; right-clicking
      /// inside keeps a multi-row selection.
      /// </summary>
      private void CoveredIndividualRowContextMenu_Opened(object sender, RoutedEventArgs e)
      {
         RowNumberPresenter row = (RowNumberPresenter)((ContextMenu)sender).PlacementTarget;
         var selectedCoveredIndividual = (CoveredIndividualViewModel)((GridViewCell)row.Parent).ParentRow.Item;

         if (!coveredIndividualsGrid.SelectedItems.Contains(selectedCoveredIndividual))
            coveredIndividualsGrid.SelectedItem = selectedCoveredIndividual;

         AsCoveredIndividual(selectedCoveredIndividual.CoveredIndividual);
         AsEmployee(WindowVm.SelectedEmployee.Employee);
      }

      private void CoveredIndividualColumnCut_Click(object sender, RoutedEventArgs e)
      {
         coveredIndividualColumnCut();
      }

      /// <summary>
      /// Copies the column first. The employee's own row (IsEmployee) and deleted rows keep their
      /// values; every other row is cleared and revalidated, then the employee is validated once.
      /// </summary>
      private void coveredIndividualColumnCut()
      {
         coveredIndividualColumnCopy();

         string path = RadGridViewUtility.GetColumnPath(CoveredIndividualGridColumnManager.Selector.SelectedColumns[0]);

         RadGridView grid = (RadGridView)CoveredIndividualGridColumnManager.Selector.SelectedColumns[0].DataControl;
         foreach (CoveredIndividualViewModel coveredIndividualVm in grid.Items)
         {
            if (((AcaSupport.F1095B.Y2018.CoveredIndividual)coveredIndividualVm.Entity).IsEmployee)
               continue;

            if (coveredIndividualVm.Entity.AcdStatus == AcdStatus.Delete)
               continue;

            coveredIndividualVm.Entity.Set(path, "");
            ValidationManager.Instance.ValidateCoveredIndividualData(WindowVm.CompanyVm.Company, WindowVm.SelectedEmployee.Employee, coveredIndividualVm.CoveredIndividual);
         }

         ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);
         EmployeeUiShared.ResetSelectedEmployeeHasCoveredIndividualErrors();
      }

      /// <summary>
      /// The header Label sits inside a GridViewHeaderCell, which the column manager uses to select
      /// the column.
      /// </summary>
      private void EmployeeHeader_Click(object sender, MouseButtonEventArgs e)
      {
         EmployeeGridColumnManager.OnColumnHeaderClick((GridViewHeaderCell)((Label)sender).Parent);
      }

      private void CoveredIndividualHeader_Click(object sender, MouseButtonEventArgs e)
      {
         CoveredIndividualGridColumnManager.OnColumnHeaderClick((GridViewHeaderCell)((Label)sender).Parent);
      }
      #endregion

      #region Covered Individual Grid Events
      /// <summary>
      /// Mirrors employeesGrid_SelectedCellsChanged for covered individuals. The row being left is
      /// syncretized and validated, and the employee after it, before the new row is selected. No
      /// Delete check applies here.
      /// </summary>
      private void CoveredIndividualsGrid_SelectedCellsChanged(object sender, GridViewSelectedCellsChangedEventArgs e)
      {
         if (CoveredIndividualGridColumnManager.Selector.IsSelectingColumn)
            return;

         if (m_isResettingSelectionUnit)
            return;

         if (m_isResettingSelectedCoveredIndividual)
            return;

         CoveredIndividualGridColumnManager.Selector.SelectedColumns.Clear();

         CoveredIndividualViewModel newCoveredIndividualVm = null;
         CoveredIndividualViewModel oldCoveredIndividualVm = null;

         if (e.RemovedCells.Count > 0 && e.RemovedCells[0] != null)
            oldCoveredIndividualVm = (CoveredIndividualViewModel)e.RemovedCells[0].Item;

         if (e.AddedCells.Count > 0)
            newCoveredIndividualVm = (CoveredIndividualViewModel)e.AddedCells[0].Item;

         if (oldCoveredIndividualVm != null && WindowVm.CoveredIndividuals.Contains(oldCoveredIndividualVm) &&
             newCoveredIndividualVm != oldCoveredIndividualVm && oldCoveredIndividualVm != m_previouslySelectedCoveredIndividual)
         {
            EntityDefManager.Instance.RunSyncretizeHandlers(oldCoveredIndividualVm.CoveredIndividual);
            ValidationManager.Instance.ValidateCoveredIndividualData(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee, oldCoveredIndividualVm.CoveredIndividual);
            ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);
         }

         m_previouslySelectedCoveredIndividual = oldCoveredIndividualVm;

         m_isResettingSelectedCoveredIndividual = true;
         if (!setToRowSelectionMode2())
            WindowVm.SelectedCoveredIndividual = null;

         WindowVm.SelectedCoveredIndividual = newCoveredIndividualVm;
         m_isResettingSelectedCoveredIndividual = false;
      }

      /// <summary>
      /// Returns true when the grid is already in full-row mode and in Single mode. Otherwise it
      /// switches to full-row selection with Extended mode, which allows several rows, and returns
      /// false.
      /// </summary>
      private bool setToRowSelectionMode2()
      {
         bool result = true;

         if (coveredIndividualsGrid.SelectionUnit != GridViewSelectionUnit.FullRow || coveredIndividualsGrid.SelectionMode != System.Windows.Controls.SelectionMode.Single)
         {
            m_isResettingSelectionUnit = true;
            coveredIndividualsGrid.SelectionUnit = GridViewSelectionUnit.FullRow;
            coveredIndividualsGrid.SelectionMode = System.Windows.Controls.SelectionMode.Extended;
            m_isResettingSelectionUnit = false;
            result = false;
         }

         return result;
      }

      /// <summary>
      /// Selects the clicked column if it is not already selected. The select/deselect-all item is
      /// shown only when the first covered individual's value for the column is a bool; an empty
      /// list or a null value hides it.
      /// </summary>
      private void CoveredIndividualColumnContextMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e)
      {
         Label header = (Label)sender;

         GridViewBoundColumnBase column = ((GridViewHeaderCell)header.Parent).DataColumn;
         if (!CoveredIndividualGridColumnManager.Selector.SelectedColumns.Contains(column))
            CoveredIndividualGridColumnManager.OnColumnHeaderClick((GridViewHeaderCell)header.Parent);

         MenuItem menuItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(header.ContextMenu, "coveredIndividualSelectDeselectMenuItem");
         if (WindowVm.CoveredIndividuals.Count == 0)
         {
            menuItem.Visibility = Visibility.Collapsed;
            return;
         }

         string path = RadGridViewUtility.GetColumnPath(column);
         object value = WindowVm.CoveredIndividuals[0].Entity.Get(path);
         if ((value == null) || (value.GetType() != typeof(bool)))
         {
            menuItem.Visibility = Visibility.Collapsed;
            return;
         }

         menuItem.Visibility = Visibility.Visible;
      }
      #endregion

      #region Button Events
      /// <summary>
      /// All four navigation buttons do nothing without a selected employee or with an empty list.
      /// </summary>
      private void FirstEmployeeButton_Click(object sender, RoutedEventArgs e)
      {
         if (WindowVm.SelectedEmployee == null)
            return;

         if (WindowVm.Employees.Count == 0)
            return;

         WindowVm.SelectedEmployee = WindowVm.Employees[0];
         employeesGrid.ScrollIntoView(WindowVm.SelectedEmployee);
      }

      /// <summary>
      /// At the first row it stays put; otherwise it moves up one row and scrolls to it.
      /// </summary>
      private void PrevEmployeeButton_Click(object sender, RoutedEventArgs e)
      {
         if (WindowVm.SelectedEmployee == null)
            return;

         if (WindowVm.Employees.Count == 0)
            return;

         int index = WindowVm.Employees.IndexOf(WindowVm.SelectedEmployee);
         if (index == 0)
            return;

         WindowVm.SelectedEmployee = WindowVm.Employees[--index];
         employeesGrid.ScrollIntoView(WindowVm.SelectedEmployee);
      }

      /// <summary>
      /// At the last row it stays put. Example: with four employees and index 3 selected, nothing
      /// happens.
      /// </summary>
      private void NextEmployeeButton_Click(object sender, RoutedEventArgs e)
      {
         if (WindowVm.SelectedEmployee == null)
            return;

         if (WindowVm.Employees.Count == 0)
            return;

         int index = WindowVm.Employees.IndexOf(WindowVm.SelectedEmployee);
         if (index == WindowVm.Employees.Count - 1)
            return;

         WindowVm.SelectedEmployee = WindowVm.Employees[++index];
         employeesGrid.ScrollIntoView(WindowVm.SelectedEmployee);
      }

      private void LastEmployeeButton_Click(object sender, RoutedEventArgs e)
      {
         if (WindowVm.SelectedEmployee == null)
            return;

         if (WindowVm.Employees.Count == 0)
            return;

         WindowVm.SelectedEmployee = WindowVm.Employees[WindowVm.Employees.Count - 1];
         employeesGrid.ScrollIntoView(WindowVm.SelectedEmployee);
      }
      #endregion

      #region Grid Editing Events
      /// <summary>
      /// Intention here is to disallow ctrl keystrokes on a grid cell being edited. 
      /// Allowing [ctrl+X] means [ctrl+C] is overridden. This method does not work 
      /// to control that.  What is being prohibited is from the menus being shown. The 
      /// menus are also being disabled as a result of this, but control is set by 
      /// other methods. The two agree except when an edit box has focus and the 
      /// intention of the ctrl+key is not meant for the menu.  But without this method, 
      /// such an attempt also opens the menus, so the menus need to be closed. The 
      /// two are consistent in terms of only allowing the ctrl+key if allowed by a row 
      /// or a column being selected.
      /// </summary>
      private void grid_PreviewKeyDown(object sender, KeyEventArgs e)
      {
         // Ctrl combined with A, C, V, X or Z passes through; any other Ctrl key is marked handled
         // so it goes no further.
         if ((Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.Control)
            return;

         switch (e.Key)
         {
            case Key.A: // Select all
            case Key.C: // Copy
            case Key.V: // Paste
            case Key.X: // Cut
            case Key.Z: // Undo

               break;

            default: // Everything else
               e.Handled = true;
               break;
         }
      }

      /// <summary>
      /// Used to disable editing over cancelled records.
      /// </summary>
      private void grid_PreparingCellForEdit(object sender, GridViewPreparingCellForEditEventArgs e)
      {
         bool isErrCell = false;

         GridViewCell cell = e.EditingElement.ParentOfType<GridViewCell>();
         Brush cellBackground = null;

         if (cell != null)
         {
            if (((EntityViewModel)cell.DataContext).Entity.AcdStatus == AcdStatus.Delete)
            {
               e.Cancel = true;
               cell.IsInEditMode = false;
               return;
            }

            cellBackground = cell.Background;
         }

         isErrCell = cellBackground != null &&
            ((cellBackground == this.TryFindResource("ErrorBackgroundBrush") as Brush) ||
            (cellBackground == this.TryFindResource("HighlightedErrorBackgroundBrush") as Brush));

         e.EditingElement.SnapsToDevicePixels = true;

         //<Chekcbox>
         _prepareCheckBoxCell(e, e.EditingElement as CheckBox, cell, isErrCell);

         //<TextBox>
         _prepareTextBoxCell(e, e.EditingElement as TextBox, cell, isErrCell);

         //<ComboBox>
         _prepareComboBoxCell(e, e.EditingElement as ComboBox, cell, isErrCell);
      }

      /// <summary>
      /// Editing starts only if the mouse is over the checkbox, with a slightly widened hit area.
      /// For error cells, a deferred step toggles the value if the click has not already done so,
      /// pushes it to the source, and fires a forced property change so the error background can be
      /// cleared.
      /// </summary>
      private void _prepareCheckBoxCell(GridViewPreparingCellForEditEventArgs e, CheckBox checkBox, GridViewCell parent, bool isErrCell)
      {
         if (checkBox == null)
            return;

         checkBox.DataContext = parent.DataContext;
         checkBox.Margin = new Thickness(1.2, 0, 0, 0);
         checkBox.Width = 14.4; // A small modification is needed to get the checkboxes to align horizontally
         checkBox.HorizontalAlignment = HorizontalAlignment.Center;
         checkBox.VerticalAlignment = VerticalAlignment.Stretch;

         // Determine if the mouse is over the checkbox
         bool isMouseOver = checkBox.GetIsMouseOverElement(new Thickness(0, 0, -0.4, 0)); // A small modification is needed to get the checkboxes to align horizontally

         if (isErrCell)
         {
            // Record the value of the checkbox before make the fake click, which forces a property
            // change for the erroneous checkbox made by it's parent, the entity.
            var oldValue = checkBox.IsChecked.Value;

            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new Action(() =>
            {
               // Record the the checkbox value
               if (isMouseOver)
                  if (checkBox.IsChecked == oldValue)
                  {
                     // Would be using BindingExpressionBase, but it serves no purpose
                     checkBox.IsChecked = !checkBox.IsChecked;
                     var a = checkBox.GetBindingExpression(CheckBox.IsCheckedProperty);
                     if (a != null)
                        a.UpdateSource();
                  }

               // Force a property change to initiate clearing the check box's background color 
               ((EntityViewModel)e.Row.DataContext).Entity.FireForcePropertyChanged(RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)parent.Column), checkBox.IsChecked);
            }));
         }

         if (!isMouseOver)
            e.Cancel = true;

         // The 1 key and the X key also toggle the box while it is being edited.
         checkBox.KeyUp += (s, e2) =>
         {
            if (e2.Key == Key.D1 || e2.Key == Key.X)
               checkBox.IsChecked = !checkBox.IsChecked;
         };

         // Rebinds to the column's path with the PropertyChanged trigger, so each toggle is
         // written to the entity at once.
         checkBox.SetBinding(CheckBox.IsCheckedProperty, new Binding(((MyGridViewCheckBoxColumn)e.Column).DataMemberBinding.Path.Path) { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });

         // Validation runs only on Checked; unchecking does not trigger it here.
         checkBox.Checked += (s2, e2) =>
         {
            if ((RadGridView)e.Column.DataControl == employeesGrid)
               validateSelectedEmployee();
            else
               validateSelectedCoveredIndividual();
         };
      }

      /// <summary>
      /// For error cells a forced property change fires with the current text. Columns formatted
      /// "0.00" are right-aligned. Validation runs when the box loses focus.
      /// </summary>
      private void _prepareTextBoxCell(GridViewPreparingCellForEditEventArgs e, TextBox textBox, GridViewCell parent, bool isErrCell)
      {
         if (textBox == null)
            return;

         textBox.DataContext = parent.DataContext;

         if (isErrCell)
            ((EntityViewModel)e.Row.DataContext).Entity.FireForcePropertyChanged(RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)parent.Column), textBox.Text);

         textBox.Padding = new Thickness(1, 4, 0, 0);
         textBox.TextAlignment = (((GridViewBoundColumnBase)e.Column).DataFormatString == "0.00" ? System.Windows.TextAlignment.Right : System.Windows.TextAlignment.Left);
         textBox.FontWeight = FontWeights.Normal;

         textBox.LostFocus += (s2, e2) =>
         {
            if ((RadGridView)e.Column.DataControl == employeesGrid)
               validateSelectedEmployee();
            else
               validateSelectedCoveredIndividual();
         };
      }

      /// <summary>
      /// For error cells a forced property change fires with the current SelectedValue. Validation
      /// runs on every selection change.
      /// </summary>
      private void _prepareComboBoxCell(GridViewPreparingCellForEditEventArgs e, ComboBox comboBox, GridViewCell parent, bool isErrCell)
      {
         if (comboBox == null)
            return;

         comboBox.DataContext = parent.DataContext;

         if (isErrCell)
            ((EntityViewModel)e.Row.DataContext).Entity.FireForcePropertyChanged(RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)parent.Column), comboBox.SelectedValue);

         comboBox.Padding = new Thickness(8, 2, 0, 0);
         comboBox.FontWeight = FontWeights.Normal;

         comboBox.SelectionChanged += (s2, e2) =>
         {
            if ((RadGridView)e.Column.DataControl == employeesGrid)
               validateSelectedEmployee();
            else
               validateSelectedCoveredIndividual();
         };
      }
      #endregion

      /// <summary>
      /// When a covered individual is selected, WindowVm.SelectedEmployee must be set too. The
      /// error flag is reset even when no covered individual is selected.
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

      #region Control Events
      /// <summary>
      /// Attaches help to the whole control once it has loaded.
      /// </summary>
      private void mainControl_Loaded(object sender, RoutedEventArgs e)
      {
         HelpIntegration.HookUiHelp(this, true);
      }

      private void EmployeeColumnSelectDeselectAll(object sender, RoutedEventArgs e)
      {
         EmployeeUiShared.SelectDeselectAll(RadGridViewUtility.GetColumnPath(EmployeeGridColumnManager.Selector.SelectedColumns[0]));
      }

      /// <summary>
      /// Sets every covered individual to the opposite of the first row's value. Example: if the
      /// first row is true, all rows become false, whatever they held. The cast needs a bool, which
      /// the context menu check in CoveredIndividualColumnContextMenu_ContextMenuOpening ensures
      /// before showing the item.
      /// </summary>
      private void CoveredIndividualColumnSelectDeselectAll(object sender, RoutedEventArgs e)
      {
         string path = RadGridViewUtility.GetColumnPath(CoveredIndividualGridColumnManager.Selector.SelectedColumns[0]);
         object value = WindowVm.CoveredIndividuals[0].Entity.Get(path);
         foreach (CoveredIndividualViewModel coveredIndividualVm in WindowVm.CoveredIndividuals)
         {
            coveredIndividualVm.Entity.Set(path, !(bool)value);
            ValidationManager.Instance.ValidateCoveredIndividualData(PreparerWindow.Instance.Vm.CompanyVm.Company, PreparerWindow.Instance.Vm.SelectedEmployee.Employee, coveredIndividualVm.CoveredIndividual);
         }

         validateSelectedEmployee();
         EmployeeUiShared.ResetSelectedEmployeeHasCoveredIndividualErrors();
      }

      /// <summary>
      /// Formats the SSN and then validates the selected employee.
      /// </summary>
      private void SsnTextbox_LostFocus(object sender, RoutedEventArgs e)
      {
         TextBox textBox = (TextBox)sender;
         textBox.Text = formatSsn(textBox.Text);
         validateSelectedEmployee();
      }

      private void validateSelectedEmployee()
      {
         if (WindowVm.SelectedEmployee == null)
            return;

         ValidationManager.Instance.ValidateEmployeeData(WindowVm.CompanyVm.Company, WindowVm.SelectedEmployee.Employee);
      }

      /// <summary>
      /// Only nine digits, after trimming and removing dashes, are reformatted. Example: "
      /// 123456789 " becomes "123-45-6789". Any other input is returned as typed, without trimming.
      /// </summary>
      private string formatSsn(string ssn)
      {
         var ssn2 = ssn.Trim().Replace("-", "");
         if (!Regex.IsMatch(ssn2, "^[0-9]{9}$"))
            return ssn;

         ssn2 = ssn2.Substring(0, 3) + "-" + ssn2.Substring(3, 2) + "-" + ssn2.Substring(5);
         return ssn2;
      }

      private void EmpShareTextBox_LostFocus(object sender, RoutedEventArgs e)
      {
         TextBox textBox = (TextBox)sender;
         textBox.Text = formatDollars(textBox.Text);
         validateSelectedEmployee();
      }

      /// <summary>
      /// Truncates toward zero to whole cents using the current culture. Example: "12.349" gives
      /// 1234.9, then 1234, then "12.34"; "5" gives "5.00"; "-1.239" gives "-1.23". Text that does
      /// not parse comes back trimmed but otherwise unchanged.
      /// </summary>
      private string formatDollars(string text)
      {
         string text2 = text.Trim();
         if (text2 == "")
            return text2;

         decimal amt;
         if (!decimal.TryParse(text2, out amt))
            return text2;

         amt = decimal.Truncate(amt * 100) * 0.01m;
         return amt.ToString();
      }

      private void ZipCodeTextBox_LostFocus(object sender, RoutedEventArgs e)
      {
         TextBox textBox = (TextBox)sender;
         textBox.Text = formatZipCode(textBox.Text);
         validateSelectedEmployee();
      }

      /// <summary>
      /// Needs 5 to 9 digits after removing dashes. Five digits are returned as they are; longer
      /// input gets a dash after the fifth digit. Example: "123456789" becomes "12345-6789" and
      /// "1234567" becomes "12345-67". Any other input is returned as typed.
      /// </summary>
      private string formatZipCode(string zipCode)
      {
         var zipCode2 = zipCode.Trim().Replace("-", "");
         if (!Regex.IsMatch(zipCode2, "^[0-9]{5,9}$"))
            return zipCode;

         if (zipCode2.Length == 5)
            return zipCode2;

         zipCode2 = zipCode2.Substring(0, 5) + "-" + zipCode2.Substring(5);
         return zipCode2;
      }

      /// <summary>
      /// Marked handled by default, which stops the tooltip. It is allowed only when the cell has
      /// an error for its column, in a step up to the current one, that has hover text. Otherwise
      /// the tooltip is set to a single space.
      /// </summary>
      private void CoveredIndividualsGrid_ToolTipOpening(object sender, ToolTipEventArgs e)
      {
         e.Handled = true;

         var toolTip = (FrameworkElement)sender;
         var element = (GridViewCell)toolTip.TemplatedParent;
         var vm = (EntityViewModel)element.DataContext;
         if (vm == null)
         {
            toolTip.ToolTip = " ";
            return;
         }

         GridViewBoundColumnBase column = element.DataColumn;
         string property = RadGridViewUtility.GetColumnPath(column);
         EntityValidationError e2 = vm.ValidationErrors.FirstOrDefault(err => err.PropertyName == property && err.StepIndex <= PreparerWindow.Instance.Vm.CurrentStep.StepIndex);
         if (e2 == null)
         {
            toolTip.ToolTip = " ";
            return;
         }

         if (!string.IsNullOrEmpty(e2.HoverText))
         {
            e.Handled = false;
            toolTip.ToolTip = e2.HoverText;
         }
      }

      /// <summary>
      /// Clears any employee column selection. On the row that stands for the employee
      /// (IsEmployee), the identity fields Ssn, Dob, FirstName, MiddleName, LastName and Suffix
      /// cannot be edited.
      /// </summary>
      private void coveredIndividualsGrid_BeginningEdit(object sender, GridViewBeginningEditRoutedEventArgs e)
      {
         EmployeeGridColumnManager.Selector.SelectedColumns.Clear();
         var cie = (CoveredIndividualViewModel)e.Cell.DataContext;
         if (AsCoveredIndividual(cie.CoveredIndividual).IsEmployee)
         {
            string path = RadGridViewUtility.GetColumnPath(e.Cell.DataColumn);
            if (path == "Ssn" || path == "Dob" ||
                path == "FirstName" || path == "MiddleName" || path == "LastName" || path == "Suffix")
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

      /// <summary>
      /// Skipped while the selected employee is being reset in code.
      /// </summary>
      private void EmployeeControl_Revalidate(object sender, RoutedEventArgs e)
      {
         if (m_isResettingSelectedEmployee)
            return;

         validateSelectedEmployee();
      }

      private void EmployeeRowDeleteMultiple_Click(object sender, RoutedEventArgs e)
      {
         RemoveMultipleEmployees();
      }

      /// <summary>
      /// Removes multiple employees
      /// </summary>
      public void RemoveMultipleEmployees()
      {
         RemoveMultipleEmployeesWindow dlg = new RemoveMultipleEmployeesWindow();
         dlg.Owner = PreparerWindow.Instance;
         dlg.ShowDialog(m_acaDoc.Company);

         var dataContext = employeesGrid.DataContext;
         employeesGrid.DataContext = null;
         employeesGrid.DataContext = dataContext;
      }

      /// <summary>
      /// Removes multiple covered individuals
      /// </summary>
      public void RemoveMultipleCoveredIndividuals()
      {
         RemoveMultipleCoveredIndividualsWindow dlg = new RemoveMultipleCoveredIndividualsWindow();
         dlg.Owner = PreparerWindow.Instance;
         dlg.ShowDialog(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);

         EmployeeUiShared.ResetCoveredIndividuals(false);
      }

      private void CoveredIndividualRowDeleteMultiple_Click(object sender, RoutedEventArgs e)
      {
         RemoveMultipleCoveredIndividualsWindow dlg = new RemoveMultipleCoveredIndividualsWindow();
         dlg.Owner = PreparerWindow.Instance;
         dlg.ShowDialog(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);

         EmployeeUiShared.ResetCoveredIndividuals(false);
      }

      public void HandleMenu(MenuItem menu)
      { }

      private void EmployeeRowInsertMultiple_Click(object sender, RoutedEventArgs e)
      {
         AddMultipleEmployees();
      }

      /// <summary>
      /// Add multiple employees
      /// </summary>
      public void AddMultipleEmployees()
      {
         var count = 0;
         AddMultipleEmployeesWindow dlg = new AddMultipleEmployeesWindow();
         dlg.Owner = PreparerWindow.Instance;
         if (!dlg.ShowDialog(ref count))
            return;

         for (int i = 0; i < count; i++)
         {
            EmployeeViewModel employeeVm = addEmployee();
         }

         tabControl.SelectedItem = employeeEntryTab;
         ssnTextbox.Focus();
      }
      #endregion

      private void CoveredIndividualRowAddMultiple_Click(object sender, RoutedEventArgs e)
      {
         AddMultipleCoveredIndividuals();
      }

      private void EmployeeColumnSelectDeselectAll_Click(object sender, RoutedEventArgs e)
      {
         EmployeeUiShared.SelectDeselectAll(RadGridViewUtility.GetColumnPath(EmployeeGridColumnManager.Selector.SelectedColumns[0]));
      }

      /// <summary>
      /// The previous flag value is saved and restored rather than cleared, so a call made during
      /// another reset does not end that reset early. Grid selection and window selection are both
      /// set while handlers are suppressed.
      /// </summary>
      private void setSelectedEmployee(EmployeeViewModel employeeVm)
      {
         bool currentIsResettingSelectedEmployee = m_isResettingSelectedEmployee;
         m_isResettingSelectedEmployee = true;

         employeesGrid.SelectedItem = employeeVm;
         WindowVm.SelectedEmployee = employeeVm;
         EmployeeUiShared.ResetCoveredIndividuals(false);

         m_isResettingSelectedEmployee = currentIsResettingSelectedEmployee;
      }

      /// <summary>
      /// Set after the first load of the covered individuals grid so that later loads skip the
      /// first-time shadow reset.
      /// </summary>
      bool hasLoaded;
      /// <summary>
      /// True once a ValueChanged handler is attached to the covered individuals grid's horizontal
      /// scrollbar.
      /// </summary>
      bool hookedUpCoveredIndividualsGridScrollBars = false;

      /// <summary>
      /// Set by Init; used by validation and the multi-row dialogs.
      /// </summary>
      private AcaDoc m_acaDoc;
      List<AcaSupport.F1095B.CoverageProvider> m_coverageProviders;
      /// <summary>
      /// Both start true, matching the shadows hidden at load, so the first scroll to the right
      /// shows them.
      /// </summary>
      bool employeesGridScrollAtLeftmost = true;
      bool coveredIndividualsGridScrollAtLeftmost = true;

      /// <summary>
      /// Set while code changes selection settings or selection, so the selection, tab and
      /// revalidate handlers ignore the events this raises.
      /// </summary>
      bool m_isResettingSelectionUnit;
      bool m_isResettingSelectedEmployee;
      /// <summary>
      /// The row left on the previous selection change, used to avoid syncretizing the same row
      /// twice in a row.
      /// </summary>
      EmployeeViewModel m_previouslySelectedEmployee;
      bool m_isResettingSelectedCoveredIndividual;
      CoveredIndividualViewModel m_previouslySelectedCoveredIndividual;

      /// <summary>
      /// Find state: the open dialog, the column being searched, and the entity that last matched.
      /// </summary>
      private AcaPreparer.FindDialog m_findDialog;
      private GridViewBoundColumnBase m_lastSearchColumn;
      private Entity m_lastFoundEntity;

      /// <summary>
      /// Casts the window's company to the 2018 F1095B type; any other type throws
      /// InvalidCastException. AsEmployee and AsCoveredIndividual below follow the same rule.
      /// </summary>
      AcaSupport.F1095B.Y2018.Company GetCompany()
      {
         return (AcaSupport.F1095B.Y2018.Company)this.WindowVm.CompanyVm.Company;
      }

      AcaSupport.F1095B.Y2018.Employee AsEmployee(AcaSupport.Prototypes.Employee employee)
      {
         return (AcaSupport.F1095B.Y2018.Employee)employee;
      }

      AcaSupport.F1095B.Y2018.CoveredIndividual AsCoveredIndividual(AcaSupport.Prototypes.CoveredIndividual coveredIndividual)
      {
         return (AcaSupport.F1095B.Y2018.CoveredIndividual)coveredIndividual;
      }

      /// <summary>
      /// Holds the dropdown lists filled by loadLists. They are dependency properties, so replacing
      /// a list updates the bound controls.
      /// </summary>
      public class ViewModel : DependencyObject
      {
         public ObservableCollection<string> States
         {
            get { return (ObservableCollection<string>)GetValue(StatesProperty); }
            set { SetValue(StatesProperty, value); }
         }

         public ObservableCollection<string> PolicyOriginCodes
         {
            get { return (ObservableCollection<string>)GetValue(PolicyOriginCodesProperty); }
            set { SetValue(PolicyOriginCodesProperty, value); }
         }

         public ObservableCollection<string> CountryCodes
         {
            get { return (ObservableCollection<string>)GetValue(CountryCodesProperty); }
            set { SetValue(CountryCodesProperty, value); }
         }

         public ObservableCollection<string> CoverageProviders
         {
            get { return (ObservableCollection<string>)GetValue(CoverageProvidersProperty); }
            set { SetValue(CoverageProvidersProperty, value); }
         }

         /// <summary>
         /// Each registration links a property name to its accessor above, with
         /// ObservableCollection&lt;string&gt; as the value type.
         /// </summary>
         public static DependencyProperty StatesProperty = DependencyProperty.Register("States", typeof(ObservableCollection<string>), typeof(EmployeeUi.ViewModel), null, null);
         public static readonly DependencyProperty PolicyOriginCodesProperty = DependencyProperty.Register("PolicyOriginCodes", typeof(ObservableCollection<string>), typeof(EmployeeUi.ViewModel));
         public static DependencyProperty CountryCodesProperty = DependencyProperty.Register("CountryCodes", typeof(ObservableCollection<string>), typeof(EmployeeUi.ViewModel), null, null);
         public static readonly DependencyProperty CoverageProvidersProperty = DependencyProperty.Register("CoverageProviders", typeof(ObservableCollection<string>), typeof(EmployeeUi.ViewModel));
      }

      /// <summary>
      /// One mode per highlight category. StepMode maps each mode to its category string, and
      /// SetStep sets every mode except CoverageProvider.
      /// </summary>
      public enum StepModes
      {
         ContactInfo,
         PolicyOriginCode,
         CoveredIndividuals,
         ElectronicDelivery,
         CoverageProvider
      }
   }
}
