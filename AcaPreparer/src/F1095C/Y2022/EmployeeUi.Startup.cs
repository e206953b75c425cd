using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Threading;
using AcaSupport;
using AcaSupport.Prototypes;
using Telerik.Windows.Controls;
using AcaPreparer.F1095C.Y2022;
using AcaPreparer.Y2022;
using Telerik.Windows.Controls.GridView;

namespace AcaPreparer.F1095C.Y2022 {
  public partial class EmployeeUi : System.Windows.Controls.UserControl, IProcessStepUiNew, IEmployeeEditor
      {
        private AcaSupport.AcaDoc m_acaDoc;
        private EmployeeUi.StepModes m_stepMode;
        private bool m_isResettingSelectedCoveredIndividual;
        private PreparerWindow.ViewModel.CoveredIndividualViewModel m_previouslySelectedCoveredIndividual;
        private bool m_isLeftGridInEditMode;

        private AcaSupport.F1095C.Y2022.Company GetCompany() {
  return (AcaSupport.F1095C.Y2022.Company)WindowVm.CompanyVm.Company;
}

private AcaSupport.F1095C.Y2022.Employee AsEmployee(AcaSupport.Prototypes.Employee employee) {
  return (AcaSupport.F1095C.Y2022.Employee)employee;
}

private AcaSupport.F1095C.Y2022.CoveredIndividual AsCoveredIndividual(AcaSupport.Prototypes.CoveredIndividual coveredIndividual) {  
  return (AcaSupport.F1095C.Y2022.CoveredIndividual)coveredIndividual;
}

        #region INIT

        public PreparerWindow.ViewModel WindowVm { get; set; }
        public ViewModel Vm { get; set; }

        public string MyGuid = Guid.NewGuid().ToString();

        public EmployeeUi() {
          InitializeComponent();

          // Short hand these static variables. Not elegant, but most straightforward way to use in other classes.
          EmployeeGridColumnManager.LeftGrid = this.leftGrid;
          EmployeeGridColumnManager.RightGrid = this.rightGrid;
          EmployeeGridColumnManager.CoveredIndividualsColumn = this.coveredIndividualsColumn;
          EmployeeGridColumnManager.CoveredIndividualsGrid = this.coveredIndividualsGrid;

          CoveredIndividualGridColumnManager.Grid = this.coveredIndividualsGrid;
          CoveredIndividualGridColumnManager.EmployeeLeftGrid = this.leftGrid;
          CoveredIndividualGridColumnManager.EmployeeRightGrid = this.rightGrid;
        }

        public void Cleanup() {
          foreach(PreparerWindow.ViewModel.EmployeeViewModel employeeVm in WindowVm.Employees)
            unsubscribeFromEvents(employeeVm); 
          WindowVm.SelectedEmployeeChanged -= WindowVm_SelectedEmployeeChanged;
          WindowVm.StateFilingsCheckChanged -= WindowVm_StateFilingsCheckChanged;
          
          this.DataContext = null;
        }

        bool leftGridScrollAtLeftmost = true;
        bool coveredIndividualsGridScrollAtLeftmost = true;

        // NOTE: At the moment this gets called once each time user switches to the
        // Employees step.
        private void leftGrid_Loaded(object sender, RoutedEventArgs e) {
          // Reset shadow splitter visibilities.
          GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[leftGrid] = false;
          GridViewSplitterManager.FixHeaderRowColumnSplitters(this.leftGrid, null);
          GridViewSplitterManager.CollapseAllRowColumnSplitterShadows(this.leftGrid);          

          // NOTE: The reference to "rightGrid" used to be "main_grid", but what is meant here is the right grid of the two side-by-side screen,
          // not the grid nested within the "right grid".
          if(rightGrid.IsLoaded)
            hookupLeftRightGridScrollbars();

          IndeterminateLoadingWindow.HideLoading();
        }

        // Synchronize scroll bars - although at different column widths, they're looking at the same bit of data.
        private void hookupLeftRightGridScrollbars() {
          // Looks up the Telerik template parts by name. If a scroll bar is not found, that
          // direction is left unsynchronised without an error.
          ScrollBar leftVerticalScrollBar = this.leftGrid.ChildrenOfType<ScrollBar>().Where(b => b.Name == "PART_VerticalScrollBar").FirstOrDefault();          
          if(leftVerticalScrollBar != null)
            leftVerticalScrollBar.ValueChanged += leftGrid_VerticalScrollBar_ValueChanged;

          ScrollBar rightVerticalScrollBar = this.rightGrid.ChildrenOfType<ScrollBar>().Where(b => b.Name == "PART_VerticalScrollBar").FirstOrDefault();
          if(rightVerticalScrollBar != null)
            rightVerticalScrollBar.ValueChanged += rightGrid_VerticalScrollBar_ValueChanged;

          ScrollBar leftHorizontalScrollBar = this.leftGrid.ChildrenOfType<ScrollBar>().Where(b => b.Name == "PART_HorizontalScrollBar").FirstOrDefault();
          if(leftHorizontalScrollBar != null)
            leftHorizontalScrollBar.ValueChanged += leftGrid_HorizontalScrollBar_ValueChanged;

          // Telling rows in grids to be the same height.
          try {        
            // Max throws on an empty sequence, which happens when a grid has no realised rows; the
            // catch then leaves both row heights unchanged.
            double leftGridMaxHeight = this.leftGrid.ChildrenOfType<GridViewRow>().Max(x => x.ActualHeight);
            double rightGridMaxHeight = this.rightGrid.ChildrenOfType<GridViewRow>().Max(x => x.ActualHeight);
            // The taller of the two is used; for example, 22 on the left and 28 on the right sets
            // both grids to 28 so the rows line up side by side.
            double maxHeight = leftGridMaxHeight >= rightGridMaxHeight ? leftGridMaxHeight : rightGridMaxHeight;

            rightGrid.RowHeight = maxHeight;
            leftGrid.RowHeight = maxHeight;
          } catch(Exception e) { }          

          // We will initalize the view mode here instead of in the xaml so we don't have to wait until the changes can be
          // seen in the UI to load the base data needed (such as companies, lists and company meta).
          Logger.Log("Initializing view mode...");
          // Every call to this method resets the step mode to ContactInfo, including each time the
          // grids load again.
          StepMode = StepModes.ContactInfo;
        }

        private void coveredIndividualsGrid_Loaded(object sender, RoutedEventArgs e) {
          // Shadows are reset only on the first load; on later loads the stored visibility for
          // this grid is kept.
          if(!hasLoaded) {
            // Only want the grid splitter shadows when there's a horizontal scroll bar to avoid confusion.
            GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[this.coveredIndividualsGrid] = false;
            GridViewSplitterManager.CollapseAllRowColumnSplitterShadows(this.coveredIndividualsGrid);
          }

          GridViewSplitterManager.FixHeaderRowColumnSplitters(this.coveredIndividualsGrid, null);

          // Reset splitter shadow visibilities for grid.
          if(!GridViewSplitterManager.AreSplitterShadowsVisibleForGrid.ContainsKey(this.coveredIndividualsGrid) || !GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[this.coveredIndividualsGrid])
            GridViewSplitterManager.CollapseRowColumnSplitterShadows(this.coveredIndividualsGrid, null, true);

          hasLoaded = true;
        }

        private bool hasLoaded = false;

        private void coveredIndividualsTab_Selected(object sender, RoutedEventArgs e) {
          // This code sequence needs to run after the tab soaks in so that hooking up the scroll bars works.
          this.coveredIndividualsGrid.Dispatcher.BeginInvoke((Action)(() => {
            if(this.coveredIndividualsGrid.IsLoaded) {
              // Get grids registered that were XAML-hidden tabs.
              hookupCoveredIndividualsGridScrollbars();

              // The screen doesn't allow the user to change the window size.  If that gets changed there will be a bizarre
              // issue with repeated shadow registrations.
              if(!hookedUpCoveredIndividualsGridScrollBars) {
                ScrollViewer selectedTabContentControl = this.coveredIndividualsGrid.ChildrenOfType<ScrollViewer>().FirstOrDefault();
                if(selectedTabContentControl != null)
                  selectedTabContentControl.ScrollChanged += coveredIndividualsGrid_ScrollViewer_ScrollChanged;
              }
            }
          }), DispatcherPriority.Render);
        }

        private bool hookedUpCoveredIndividualsGridScrollBars = false;

        void coveredIndividualsGrid_ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e) {
          ScrollViewer scrollViewer = sender as ScrollViewer;
          if(scrollViewer == null)
            return;

          // Want this initialization to occur only once.
          if(hookedUpCoveredIndividualsGridScrollBars)
            scrollViewer.ScrollChanged -= coveredIndividualsGrid_ScrollViewer_ScrollChanged;

          if(scrollViewer.ComputedHorizontalScrollBarVisibility == Visibility.Visible)
            hookupCoveredIndividualsGridScrollbars();
        }

        private void hookupCoveredIndividualsGridScrollbars() {
          ScrollBar coveredIndHorizontalScrollBar = this.coveredIndividualsGrid.ChildrenOfType<ScrollBar>().Where(b => b.Name == "PART_HorizontalScrollBar").FirstOrDefault();
          if(coveredIndHorizontalScrollBar != null) {
            coveredIndHorizontalScrollBar.ValueChanged += coveredIndividualsGrid_HorizontalScrollBar_ValueChanged;
            // The flag is set only when the bar is actually found, so a later scroll change can
            // retry. Each successful call adds another ValueChanged handler.
            hookedUpCoveredIndividualsGridScrollBars = true;
          }
        }

        void leftGrid_VerticalScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
          // Assumes the grid template already contains a scroll viewer; FirstOrDefault returning
          // null would throw here. Setting the right grid's offset raises its scroll bar event,
          // which sets the left grid to the same value, so the echo stops there.
          ScrollViewer rightScrollViewer = this.rightGrid.ChildrenOfType<GridViewScrollViewer>().FirstOrDefault() as ScrollViewer;
          rightScrollViewer.ScrollToVerticalOffset(e.NewValue);
        }

        void rightGrid_VerticalScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
          ScrollViewer leftScrollViewer = this.leftGrid.ChildrenOfType<GridViewScrollViewer>().FirstOrDefault() as ScrollViewer;
          leftScrollViewer.ScrollToVerticalOffset(e.NewValue);
        }

        void leftGrid_HorizontalScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
          // A threshold of 1 rather than 0 absorbs small offsets. The flag makes the shadows
          // change only when the scroll position crosses the threshold, not on every value change.
          if(e.NewValue <= 1 && !leftGridScrollAtLeftmost) {
            GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[this.leftGrid] = false;
            GridViewSplitterManager.CollapseAllRowColumnSplitterShadows(this.leftGrid);
            leftGridScrollAtLeftmost = true;
          } else if(e.NewValue > 1 && leftGridScrollAtLeftmost) {
            GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[this.leftGrid] = true;
            GridViewSplitterManager.ShowAllRowColumnSplitterShadows(this.leftGrid);
            leftGridScrollAtLeftmost = false;
          }
        }

        void coveredIndividualsGrid_HorizontalScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
          if(e.NewValue <= 1 && !coveredIndividualsGridScrollAtLeftmost) {
            GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[this.coveredIndividualsGrid] = false;
            GridViewSplitterManager.CollapseAllRowColumnSplitterShadows(this.coveredIndividualsGrid);
            coveredIndividualsGridScrollAtLeftmost = true;
          } else if(e.NewValue > 1 && coveredIndividualsGridScrollAtLeftmost) {
            GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[this.coveredIndividualsGrid] = true;
            GridViewSplitterManager.ShowAllRowColumnSplitterShadows(this.coveredIndividualsGrid);
            coveredIndividualsGridScrollAtLeftmost = false;
          }
        }

        private void RemoveEmployeeMenuItem_Click(object sender, RoutedEventArgs e) {

        }
        private void AddEmployeeMenuItem_Click(object sender, RoutedEventArgs e) {

        }

        private void rightGrid_Loaded(object sender, RoutedEventArgs e) {
          if(leftGrid.IsLoaded)
            hookupLeftRightGridScrollbars();        

          // Want to avoid the "No current item in collection" exception.
          if(WindowVm.Employees.Count > 0)
            setSelectedEmployee(WindowVm.Employees[0]);
        }

        private Dictionary<string, bool> m_employeeSortDirections = new Dictionary<string, bool>();

        private bool m_isResettingSelectionUnit = false;

        public void Init(AcaSupport.AcaDoc acaDoc, PreparerWindow.ViewModel windowVm) {
          WindowVm = windowVm;

          // Always expand the Sidebar.
          WindowVm.IsSideBarCollapsed = false;
          // Do not allow editing of meta info.
          WindowVm.IsMetaEditEnabled = false;

          // No column being selected on entry.
          WindowVm.IsColumnSelected = false;

          // Set up events
          WindowVm.SelectedEmployeeChanged += WindowVm_SelectedEmployeeChanged;
          WindowVm.StateFilingsCheckChanged += WindowVm_StateFilingsCheckChanged;

          // Set up ViewModel
          Vm = new ViewModel();

          // The control is its own DataContext, so bindings reach Vm and WindowVm through these
          // properties; Cleanup sets it back to null.
          this.DataContext = this;

          m_acaDoc = acaDoc;

          Logger.Log("Loading lists...");

          // Must run after Vm is created and WindowVm is assigned, because loadLists writes into
          // Vm and passes WindowVm on.
          loadLists();        

          Logger.Log("Preparing employees...");

          // Convert the employee list in the company into employee view models.
          ObservableCollection<AcaSupport.Prototypes.Employee> employees = WindowVm.CompanyVm.Company.Employees;

          // Display sortBy column only when there are employees with that property populated.
          this.sortByColumn.IsVisible = employees.Any(e => !String.IsNullOrEmpty(e.Get<string>("SortBy")));
          this.groupIdLabel.Visibility = this.sortByColumn.IsVisible ? Visibility.Visible : Visibility.Collapsed;
          this.groupIdTextbox.Visibility = this.sortByColumn.IsVisible ? Visibility.Visible : Visibility.Collapsed;

          this.employeeIdColumn.IsVisible = employees.Any(e => !String.IsNullOrEmpty(e.Get<string>("EmployeeId")));
          this.employeeIdLabel.Visibility = this.employeeIdColumn.IsVisible ? Visibility.Visible : Visibility.Collapsed;
          this.employeeIdTextbox.Visibility = this.employeeIdColumn.IsVisible ? Visibility.Visible : Visibility.Collapsed;

          // Disable columns depending on company data.
          this.selfInsuredColumn.IsVisible = WindowVm.CompanyVm.Company.Get<bool?>("IsSelfInsuredEmployer") ?? false;
          this.selfInsuredCheckBox.Visibility = this.selfInsuredColumn.IsVisible ? Visibility.Visible : Visibility.Collapsed;

          // Both collections are replaced rather than cleared, so anything bound to the old
          // instances stops seeing updates. Cleanup iterates this new Employees list to
          // unsubscribe.
          WindowVm.Employees = new ObservableCollection<PreparerWindow.ViewModel.EmployeeViewModel>();
          WindowVm.CoveredIndividuals = new ObservableCollection<PreparerWindow.ViewModel.CoveredIndividualViewModel>();

          foreach(AcaSupport.Prototypes.Employee employee in employees) {
            // The reason for creating an EmployeeViewModel instead of using employee is because imported employees don't have
            // all the information as base data employees. Create an EmployeeViewModel here so we can have all the base data
            // and show it in the UI.
            PreparerWindow.ViewModel.EmployeeViewModel employeeVm = new PreparerWindow.ViewModel.EmployeeViewModel() {
              Employee = employee,
              ValidationErrors = employee.PropertyValidationErrors,
              HighlightedProperties = new ObservableCollection<string>(),
              CoveredIndividualCount = employee.CoveredIndividuals.Count,
              CoveredIndividualOriginalCount = employee.CoveredIndividuals.Count
            };

            // Cleared after the view model is built so that loading the screen does not by itself
            // count as a change to the covered individuals.
            employeeVm.Employee.HaveCoveredIndividualsChanged = false;

            WindowVm.Employees.Add(employeeVm);

            // Each subscription made here is removed in Cleanup; an employee added to
            // WindowVm.Employees without subscribing would be unsubscribed there without harm, but
            // one subscribed twice would keep a handler.
            subscribeToEvents(employeeVm);
          }

          // Show first employee's covered individuals on entry.
          if(employees.Count > 0) {
            // Selecting the first employee here fills the covered-individuals grid before the user
            // picks anyone; guarded because WindowVm.Employees is empty when the company has no
            // employees.
            setSelectedEmployee(WindowVm.Employees[0]);

            // Because of the setSelectedEmployee above we were unable to set the selected dates correctly because the covered individual grid was
            // never done loading. Calling the reset button in the employee ui class will allows us to set the selected dates for all covered individuals.
            EmployeeUiShared.ResetCoveredIndividuals();
          }
          
          // Created disabled and only started once Init has finished building the employee list,
          // so the self-insured check runs on a later dispatcher pass. The interval is 100 ticks
          // (10 microseconds), so the delay comes from the dispatcher queue, not from the time
          // span.
          DispatcherTimer timer = new DispatcherTimer {
            Interval = new TimeSpan(100),
            IsEnabled = false
          };

          // Finding out if any employee was already flagged for "rejection" so we can prompt the user for Self Insured.
          timer.Tick += (s, e) => {
            // Stop before anything else so the modal dialog below is shown once; ShowDialog pumps
            // messages, and a running timer would tick again while the dialog is open.
            timer.Stop();

            // If there's at least one covered Individual that wasn't rejected.
            bool shouldPrompt = WindowVm.Employees.Any(emp => !AsEmployee(emp.Employee).IsEmployerSponsoredSelfInsured && emp.Employee.CoveredIndividuals.Any(ci => ci.AcdStatus != AcdStatus.Rejected));
            if(shouldPrompt) {
              // If at least one employee is not checkbox'ed Self Insured and there is at least one CI that IS NOT pending canceling, inform the user
              // they should do so.
              CoveredIndividualRejectionAlertWindow2 alertWindow = new CoveredIndividualRejectionAlertWindow2() { Owner = PreparerWindow.Instance };
              bool? apply = alertWindow.ShowDialog();
              // ShowDialog returns null or false when the window is closed without confirming;
              // only an explicit true applies the change.
              if(apply.HasValue && apply.Value) {
                // OS-394
                // If the user has clicked yes to our "Are you sure?" dialog box then we loop through all the employees and ensure that
                // no CIs are marked for removal and that SI is marked true.
                foreach(PreparerWindow.ViewModel.EmployeeViewModel employee in WindowVm.Employees) {
                  // Only employees with a non-rejected covered individual are changed; this
                  // condition does not check the self-insured flag, so employees already flagged
                  // are processed again.
                  if(employee.Employee.CoveredIndividuals.Any(ci => ci.AcdStatus != AcdStatus.Rejected)) {
                    AsEmployee(employee.Employee).IsEmployerSponsoredSelfInsured = true;
                    EmployeeUiShared.ApplySpecialCoveredIndividualBehavior(employee, true);
                    // Revalidate after changing the flag and the covered individuals so the
                    // employee's validation errors match the new values.
                    ValidationManager.Instance.ValidateEmployeeData(WindowVm.CompanyVm.Company, employee.Employee);
                  }
                }

                // Runs once after the loop rather than per employee, so the covered-individual
                // grid is reset a single time.
                EmployeeUiShared.ResetCoveredIndividuals();
              }
            }
          };

          timer.Start();
        }

        public void InitUpdate(AcaSupport.AcaDoc acaDoc, PreparerWindow.ViewModel windowVm) {

        }

        public System.Windows.Controls.UserControl Control {
          get {
            return this;
          }
        }

        // Update Destination State control when the selected employee changes.
        void WindowVm_SelectedEmployeeChanged(object sender, DependencyPropertyChangedEventArgs e) {
          updateEmployeeEntryDestinationStatesControl();
        }

        void WindowVm_StateFilingsCheckChanged(object sender, RoutedPropertyChangedEventArgs<bool?> e) {
          Vm.LoadDestinationStatesValues(WindowVm);
        }

        private void loadLists() {
          ListManager.Instance.CalculateLists(m_acaDoc.Company);

          Vm.OfferOfCoverageCodes = createDropdownListWithEmptySelection(ListManager.Instance.Lists["OfferOfCoverageCodes"]);
          Vm.SafeHarborCodes = createDropdownListWithEmptySelection(GlobalListManager.Instance.Lists["EmployeeSafeHarborCodes"]);
          Vm.CountryCodes = createDropdownListWithEmptySelection(GlobalListManager.Instance.Lists["CountryCodes"]);
          Vm.States = createDropdownListWithEmptySelection(GlobalListManager.Instance.Lists["States"]);
          Vm.MonthNumbers = createDropdownListWithEmptySelection(GlobalListManager.Instance.Lists["MonthNumbers"]);
          Vm.LoadDestinationStatesValues(WindowVm);
        }

        private ObservableCollection<string> createDropdownListWithEmptySelection(ObservableCollection<string> items) {
          // The leading empty string gives every dropdown a blank first choice, for example ["",
          // "A", "B"] from ["A", "B"]. An empty source list yields just [""].
          var result = new List<string>() { "" };
          result.AddRange(items);
          return new ObservableCollection<string>(result);
        }

        private  List<PreparerWindow.ViewModel.EmployeeViewModel> m_selectedEmployees = new List<PreparerWindow.ViewModel.EmployeeViewModel>();

        private  Telerik.Windows.Controls.GridViewBoundColumnBase m_lastSearchColumn;

        private FindDialog m_findDialog;

        #endregion INIT

        #region SEARCH

        // This variable is used to determine if we actually have a entity we 
        // found through our search. It is initialized to null and remains so if
        // we don't find a match. If it does have a value then we should attempt
        // to select the entity.
        private AcaSupport.Entity m_lastFoundEntity;

        #endregion SEARCH

        #region EMPLOYEEADC EVENT HANDLERS

        /// <summary>
        /// Subscribe to the employee's property change events.
        /// </summary>
        private void subscribeToEvents(PreparerWindow.ViewModel.EmployeeViewModel employeeVm) {
          employeeVm.Employee.PropertyChanged += EmployeeUiShared.OnPropertyChanged;
        }

        /// <summary>
        /// Unsubscribe from single event
        /// </summary>
        private void unsubscribeFromEvents(PreparerWindow.ViewModel.EmployeeViewModel employeeVm) {
          employeeVm.Employee.PropertyChanged -= EmployeeUiShared.OnPropertyChanged;
        }

        #endregion EMPLOYEEADC EVENT HANDLERS

        private PreparerWindow.ViewModel.EmployeeViewModel m_previouslySelectedEmployee;

        private static bool m_isResettingSelectedEmployee = false;
    }
}
