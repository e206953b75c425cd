/*
 * Hosts the grids for editing 2020 employees and their covered individuals. The constructor hands
 * the grids to the column managers. Init fills the dropdown lists, shows or hides optional columns
 * based on the company data, wraps each employee in a view model subscribed to shared
 * property-change handling, and selects the first employee. A one-shot dispatcher timer then
 * offers to mark employees self-insured. The grid handlers keep the left and right employee grids
 * scrolling together and toggle splitter shadows by horizontal offset. Cleanup undoes the event
 * subscriptions Init made and clears the DataContext.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using AcaPreparer.Y2020;
using AcaSupport;
using ICSharpCode.SharpZipLib.BZip2;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using WpfCollectionSelectors.Support.CustomControls;
using EmployeeViewModel = AcaPreparer.PreparerWindow.ViewModel.EmployeeViewModel;
using CoveredIndividualViewModel = AcaPreparer.PreparerWindow.ViewModel.CoveredIndividualViewModel;
using Company = AcaSupport.F1095C.Y2020.Company;
using System.Collections.ObjectModel;
using System.Dynamic;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using AcaSupport.F1095C.Y2020;
using AcaSupport.Prototypes;

namespace AcaPreparer.F1095C.Y2020
{
    public partial class EmployeeUi : UserControl, IProcessStepUiNew, IEmployeeEditor
    {
        #region Fields

        #region Private Fields

        AcaDoc m_acaDoc;
        /// <summary>
        /// Set after the first load of the covered-individuals grid, so the initial shadow hiding
        /// for that grid happens only on that first load.
        /// </summary>
        bool hasLoaded;
        /// <summary>
        /// Becomes true once a handler is attached to the covered-individuals grid's horizontal
        /// scrollbar; the ScrollChanged handler then detaches itself.
        /// </summary>
        bool hookedUpCoveredIndividualsGridScrollBars = false;
        private StepModes m_stepMode;
        private bool m_isResettingSelectionUnit = false;
        private static bool m_isResettingSelectedEmployee;
        readonly List<EmployeeViewModel> m_selectedEmployees = new List<EmployeeViewModel>();
        EmployeeViewModel m_previouslySelectedEmployee;
        FindDialog m_findDialog;
        GridViewBoundColumnBase m_lastSearchColumn;
        Entity m_lastFoundEntity;
        private bool m_isResettingSelectedCoveredIndividual;
        private CoveredIndividualViewModel m_previouslySelectedCoveredIndividual;
        private bool m_isLeftGridInEditMode;
        private Dictionary<string, bool> m_employeeSortDirections = new Dictionary<string, bool>();
        
        
        #endregion

        #region Public Fields

        /// <summary>
        /// A new GUID string is generated for each instance when it is constructed.
        /// </summary>
        public string MyGuid = Guid.NewGuid().ToString();
        #endregion

        #endregion
        #region Properties

        /// <summary>
        /// A direct cast, so a company object of any other type throws InvalidCastException here.
        /// </summary>
        Company company { get { return (Company) WindowVm.CompanyVm.Company; } }
        /// <summary>
        /// Casts a prototype employee to the 2020 type; like the other helpers it throws on a
        /// mismatched type instead of returning null.
        /// </summary>
        AcaSupport.F1095C.Y2020.Employee employee(AcaSupport.Prototypes.Employee employee) { return (AcaSupport.F1095C.Y2020.Employee)employee; }
        AcaSupport.F1095C.Y2020.CoveredIndividual coveredIndividual(AcaSupport.Prototypes.CoveredIndividual coveredIndividual) { return (AcaSupport.F1095C.Y2020.CoveredIndividual)coveredIndividual; }
        public PreparerWindow.ViewModel WindowVm { get; set; }
        public ViewModel Vm { get; set; }

        #endregion

        #region Constructors
        public EmployeeUi()
        {
            // Must run before the assignments below, because the grid fields are only populated by
            // InitializeComponent.
            InitializeComponent();
            EmployeeGridColumnManager.LeftGrid = leftGrid;
            EmployeeGridColumnManager.RightGrid = rightGrid;
            EmployeeGridColumnManager.CoveredIndividualsColumn = coveredIndividualsColumn;
            EmployeeGridColumnManager.CoveredIndividualsGrid = coveredIndividualsGrid;
            CoveredIndividualGridColumnManager.Grid = coveredIndividualsGrid;
            CoveredIndividualGridColumnManager.EmployeeLeftGrid = leftGrid;
            CoveredIndividualGridColumnManager.EmployeeRightGrid = rightGrid;
           
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Expects WindowVm to be set and still hold the same employee view models that Init
        /// subscribed, otherwise their PropertyChanged handlers stay attached.
        /// </summary>
        public void Cleanup()
        {
            foreach (EmployeeViewModel employeeVm in WindowVm.Employees)
            {
                unsubscribeFromEvents(employeeVm);
            }
            this.WindowVm.SelectedEmployeeChanged -= this.WindowVm_SelectedEmployeeChanged;
            WindowVm.StateFilingsCheckChanged -= WindowVm_StateFilingsCheckChanged;
            // Clearing the DataContext detaches the XAML bindings that Init set up by pointing it
            // at this control.
            DataContext = null;
        }
        #endregion
        
        #region UI Event Handlers

        /// <summary>
        /// The left and right Loaded handlers each check whether the other grid has loaded, so the
        /// scrollbar hookup runs from whichever grid finishes loading second.
        /// </summary>
        void leftGrid_Loaded(object sender, RoutedEventArgs e)
        {
            GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[leftGrid] = false;
            GridViewSplitterManager.FixHeaderRowColumnSplitters(leftGrid, null);
            GridViewSplitterManager.CollapseAllRowColumnSplitterShadows(leftGrid);
            if (rightGrid.IsLoaded)
                hookupLeftRightGridScrollbars();
            // Removes the loading indicator once the left grid has loaded.
            IndeterminateLoadingWindow.HideLoading();
        }
        private void hookupLeftRightGridScrollbars()
        {
                
            // The vertical bar found here belongs to leftGrid; its movement is mirrored onto
            // rightGrid.
            var right_VScrollBar = leftGrid.ChildrenOfType<ScrollBar>().Where(b => b.Name == "PART_VerticalScrollBar").FirstOrDefault();

            if (right_VScrollBar != null)
                right_VScrollBar.ValueChanged += leftGrid_VerticalScrollBar_ValueChanged;

            // The vertical bar found here belongs to rightGrid; its movement is mirrored back onto
            // leftGrid.
            var left_VScrollBar = rightGrid.ChildrenOfType<ScrollBar>().Where(b => b.Name == "PART_VerticalScrollBar").FirstOrDefault();
            if (left_VScrollBar != null)
                left_VScrollBar.ValueChanged += rightGrid_VerticalScrollBar_ValueChanged;

            // Only the left grid's horizontal bar is watched; it drives that grid's splitter
            // shadows.
            var right_HScrollBar = leftGrid.ChildrenOfType<ScrollBar>().Where(b => b.Name == "PART_HorizontalScrollBar").FirstOrDefault();
            if (right_HScrollBar != null)
                right_HScrollBar.ValueChanged += leftGrid_HorizontalScrollBar_ValueChanged;
            // Max throws InvalidOperationException when a grid has no realized rows; the empty
            // catch then leaves both row heights unchanged.
            try
            {
                var leftHeight = leftGrid.ChildrenOfType<GridViewRow>().Max(x => x.ActualHeight);
                var rightHeight = rightGrid.ChildrenOfType<GridViewRow>().Max(x => x.ActualHeight);

                // Both grids take the taller of the two row heights so their rows line up, e.g.
                // left 24 and right 30 gives 30 for both.
                var height = leftHeight >= rightHeight ? leftHeight : rightHeight;

                rightGrid.RowHeight = height;
                leftGrid.RowHeight = height;
            }
            catch
            {
            }

            
             Logger.Log("Initializing view mode...");
             // Entering the contact-info mode happens only after the scrollbars are hooked up.
             StepMode = StepModes.ContactInfo;
        }

        void coveredIndividualsGrid_Loaded(object sender, RoutedEventArgs e)
        {
            // Shadows are marked hidden and collapsed only on the first load; later loads keep
            // whatever visibility the scroll handler recorded.
            if (!hasLoaded)
            {
                GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[coveredIndividualsGrid] = false;
                GridViewSplitterManager.CollapseAllRowColumnSplitterShadows(coveredIndividualsGrid);
            }
            GridViewSplitterManager.FixHeaderRowColumnSplitters(coveredIndividualsGrid, null);
            // A grid missing from the dictionary counts as having shadows hidden.
            if (!GridViewSplitterManager.AreSplitterShadowsVisibleForGrid.ContainsKey(coveredIndividualsGrid) || !GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[coveredIndividualsGrid])
                GridViewSplitterManager.CollapseRowColumnSplitterShadows(coveredIndividualsGrid, null, true);
            hasLoaded = true;
        }
       
        void coveredIndividualsTab_Selected(object sender, RoutedEventArgs e)
        {
            // Deferred to Render priority so the grid's template parts, such as its scrollbars,
            // exist before they are searched for after the tab switch.
            coveredIndividualsGrid.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (coveredIndividualsGrid.IsLoaded)
                {
                    hookupCoveredIndividualsGridScrollbars();
                    //because the left/right scroll splitter shadow thing is iffy, hook sync for when out of alignment:
                    if (!hookedUpCoveredIndividualsGridScrollBars)
                    {
                        var scrollViewer = coveredIndividualsGrid.ChildrenOfType<ScrollViewer>().FirstOrDefault();
                        if (scrollViewer != null)
                        {
                            scrollViewer.ScrollChanged += coveredIndividualsGrid_ScrollViewer_ScrollChanged;
                        }
                    }
                }
            }), System.Windows.Threading.DispatcherPriority.Render);
        }

        void coveredIndividualsGrid_ScrollViewer_ScrollChanged(object sender, System.Windows.Controls.ScrollChangedEventArgs e)
        {
            var scrollViewer = sender as ScrollViewer;
            if (scrollViewer == null) return;
            // The flag is checked before retrying, so after a successful hookup the handler
            // removes itself on the next scroll change.
            if (hookedUpCoveredIndividualsGridScrollBars)
                scrollViewer.ScrollChanged -= coveredIndividualsGrid_ScrollViewer_ScrollChanged;
            // Retries the hookup only while a horizontal scrollbar is actually shown, since the
            // named bar is looked up by template part.
            if (scrollViewer.ComputedHorizontalScrollBarVisibility == Visibility.Visible)
                hookupCoveredIndividualsGridScrollbars();
        }
        private void hookupCoveredIndividualsGridScrollbars()
        {
            ScrollBar hScrollBar = coveredIndividualsGrid.ChildrenOfType<ScrollBar>().Where(b => b.Name == "PART_HorizontalScrollBar").FirstOrDefault();
            if (hScrollBar != null)
            {
                hScrollBar.ValueChanged += coveredIndividualsGrid_HorizontalScrollBar_ValueChanged;
                hookedUpCoveredIndividualsGridScrollBars = true;
            }
        }

        /// <summary>
        /// Copies the new value of the left grid's vertical bar as the right grid's vertical
        /// offset.
        /// </summary>
        void leftGrid_VerticalScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            (rightGrid.ChildrenOfType<GridViewScrollViewer>().FirstOrDefault()).ScrollToVerticalOffset(e.NewValue);
        }
        
        /// <summary>
        /// Copies the new value of the right grid's vertical bar as the left grid's vertical
        /// offset.
        /// </summary>
        void rightGrid_VerticalScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            (leftGrid.ChildrenOfType<GridViewScrollViewer>().FirstOrDefault()).ScrollToVerticalOffset(e.NewValue);
        }
        /// <summary>
        /// Remembers which side of the threshold the left grid was on, so shadows change only when
        /// the offset crosses 1.
        /// </summary>
        private bool leftGridScrollAtLeftmost = true;

        /// <summary>
        /// Offsets at or below 1 count as leftmost. For example, scrolling 0 to 5 shows the
        /// shadows, 5 to 12 does nothing, and 12 to 0.5 collapses them again.
        /// </summary>
        void leftGrid_HorizontalScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (e.NewValue <= 1 && !leftGridScrollAtLeftmost)
            {
                GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[leftGrid] = false;
                GridViewSplitterManager.CollapseAllRowColumnSplitterShadows(leftGrid);
                leftGridScrollAtLeftmost = true;
            }
            else
            {
                if (e.NewValue > 1 && leftGridScrollAtLeftmost)
                {
                    GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[leftGrid] = true;
                    GridViewSplitterManager.ShowAllRowColumnSplitterShadows(leftGrid);
                    leftGridScrollAtLeftmost = false;
                }
            }
        }
        /// <summary>
        /// Same threshold tracking as leftGridScrollAtLeftmost, for the covered-individuals grid.
        /// </summary>
        private bool coveredIndividualsGridScrollAtLeftmost = true;

        /// <summary>
        /// Mirrors the left-grid shadow toggle and also records visibility, which
        /// coveredIndividualsGrid_Loaded reads on later loads.
        /// </summary>
        void coveredIndividualsGrid_HorizontalScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (e.NewValue <= 1 && !coveredIndividualsGridScrollAtLeftmost)
            {
                GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[coveredIndividualsGrid] = false;
                GridViewSplitterManager.CollapseAllRowColumnSplitterShadows(coveredIndividualsGrid);
                coveredIndividualsGridScrollAtLeftmost = true;
            }
            else
            {
                if (e.NewValue > 1 && coveredIndividualsGridScrollAtLeftmost)
                {
                    GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[coveredIndividualsGrid] = true;
                    GridViewSplitterManager.ShowAllRowColumnSplitterShadows(coveredIndividualsGrid);
                    coveredIndividualsGridScrollAtLeftmost = false;
                }
            }
        }

        void RemoveEmployeeMenuItem_Click(object sender, RoutedEventArgs e)
        {
        }

        void AddEmployeeMenuItem_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Reads WindowVm, so Init must have set it before this grid loads.
        /// </summary>
        void rightGrid_Loaded(object sender, RoutedEventArgs e)
        {
            if (leftGrid.IsLoaded)
                hookupLeftRightGridScrollbars();
            // Selects the first employee when the list is non-empty; an empty list leaves the
            // selection unchanged.
            if (WindowVm.Employees.Count > 0)
            {
                setSelectedEmployee(WindowVm.Employees[0]);
            }
        }

        #endregion

        
        #region Implementation of IProcessStep

        /// <summary>
        /// Order matters: WindowVm and Vm must be assigned before loadLists, because the list
        /// loading writes into Vm and reads WindowVm.
        /// </summary>
        public void Init(AcaDoc acaDoc, PreparerWindow.ViewModel windowVm)
        {
            WindowVm = windowVm;
            WindowVm.IsSideBarCollapsed = false;
            WindowVm.IsMetaEditEnabled = false;
            WindowVm.IsColumnSelected = false;
            this.WindowVm.SelectedEmployeeChanged += this.WindowVm_SelectedEmployeeChanged;
            WindowVm.StateFilingsCheckChanged += WindowVm_StateFilingsCheckChanged;
            Vm = new ViewModel();
            // The XAML binds through this control's properties, such as Vm and WindowVm.
            DataContext = this;
            m_acaDoc = acaDoc;
            Logger.Log("Loading lists...");
            loadLists();
            Logger.Log("Preparing employees...");

            var employees = WindowVm.CompanyVm.Company.Employees;
            // The column is shown only if at least one employee has a non-empty SortBy; with no
            // employees, Any is false and it stays hidden.
            sortByColumn.IsVisible = employees.Any(e => !string.IsNullOrEmpty(e.Get<string>("SortBy", true)));

            groupIdLabel.Visibility = sortByColumn.IsVisible ? Visibility.Visible : Visibility.Collapsed;
            groupIdTextbox.Visibility = sortByColumn.IsVisible ? Visibility.Visible : Visibility.Collapsed;

            employeeIdColumn.IsVisible = employees.Any(e => !string.IsNullOrEmpty(e.Get<string>("EmployeeId", true)));

            employeeIdLabel.Visibility = employeeIdColumn.IsVisible ? Visibility.Visible : Visibility.Collapsed;
            employeeIdTextbox.Visibility = employeeIdColumn.IsVisible ? Visibility.Visible : Visibility.Collapsed;
            // Comparing to true treats a null flag as not self-insured.
            selfInsuredColumn.IsVisible = WindowVm.CompanyVm.Company.Get<bool?>("IsSelfInsuredEmployer", true) == true;
            selfInsuredCheckBox.Visibility = selfInsuredColumn.IsVisible ? Visibility.Visible : Visibility.Collapsed;
           
            // Both collections are rebuilt from scratch; Cleanup later walks this new Employees
            // collection.
            WindowVm.Employees = new ObservableCollection<EmployeeViewModel>();
            WindowVm.CoveredIndividuals = new ObservableCollection<CoveredIndividualViewModel>();
            foreach (var e in employees)
            {
                var employeeVm = new EmployeeViewModel { 
                    Employee = e, 
                    ValidationErrors = e.PropertyValidationErrors, 
                    HighlightedProperties = new ObservableCollection<string>(),
                    CoveredIndividualCount = e.CoveredIndividuals.Count,
                    CoveredIndividualOriginalCount = e.CoveredIndividuals.Count };
                // Starts each employee with its covered-individual change flag cleared.
                employeeVm.Employee.HaveCoveredIndividualsChanged = false;
                WindowVm.Employees.Add(employeeVm);
                subscribeToEvents(employeeVm);
            }
            if (employees.Count > 0)
            {
                setSelectedEmployee(WindowVm.Employees[0]);
                EmployeeUiShared.ResetCoveredIndividuals(false);
                
            }
            // TimeSpan(100) is 100 ticks, or 10 microseconds, so the prompt runs on the dispatcher
            // almost at once, after Init returns.
            var timer = new System.Windows.Threading.DispatcherTimer { Interval = new TimeSpan(100),IsEnabled = false};
            timer.Tick += (s,e) =>
            {
                // Stopping on the first tick makes the timer fire only once.
                timer.Stop();
                //If self-insured is not checked, but there are some Covered Individuals that don't have an OptOut: prompt, asking if self-insured should be checked:
                if (WindowVm.Employees.Any(emp => !employee(emp.Employee).IsEmployerSponsoredSelfInsured && emp.Employee.CoveredIndividuals.Any(ci => ci.AcdStatus != AcdStatus.Rejected)))
                {
                    var cIRejectionAlertWindow = new CoveredIndividualRejectionAlertWindow2 {Owner = PreparerWindow.Instance };
                    bool? result = cIRejectionAlertWindow.ShowDialog();
                    //so for each employee: if there are non-rejected CIs, then check Is Self-Insured
                    if (result == true)
                    {

                        foreach (var employee in WindowVm.Employees)
                        {
                            if (employee.Employee.CoveredIndividuals.Any(ci => ci.AcdStatus != AcdStatus.Rejected))
                            {
                                // The loop variable shadows the employee cast helper, so the
                                // helper is reached through this.
                                this.employee(employee.Employee).IsEmployerSponsoredSelfInsured = true;
                                EmployeeUiShared.ApplySpecialCoveredIndividualBehavior(employee, true);
                                // Re-validates each changed employee, since setting the flag and
                                // applying the covered-individual behavior can change its
                                // validation state.
                                ValidationManager.Instance.ValidateEmployeeData(WindowVm.CompanyVm.Company, employee.Employee);

                            }
                        }
                        // Resets the covered individuals once after the loop, not once per
                        // employee.
                        EmployeeUiShared.ResetCoveredIndividuals(false);
                    }

                }
                
            };
            timer.Start();
        }

        
        public void InitUpdate(AcaSupport.AcaDoc acaDoc, PreparerWindow.ViewModel windowVm)
        {

        }

        private void WindowVm_SelectedEmployeeChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            // Keeps the destination-states entry in step with the newly selected employee.
            updateEmployeeEntryDestinationStatesControl();
        }
      
        private void WindowVm_StateFilingsCheckChanged(object sender, RoutedPropertyChangedEventArgs<bool?> e)
        {
            
            // Reloads the destination-state values whenever the state-filing check changes.
            Vm.LoadDestinationStatesValues(WindowVm);
        }
       

        void loadLists()
        {
            // The company-specific lists are recalculated first, so the offer-of-coverage codes
            // reflect this company; the other lists come from the global manager.
            ListManager.Instance.CalculateLists(m_acaDoc.Company, true);
            Vm.OfferOfCoverageCodes = createDropdownListWithEmptySelection(
                ListManager.Instance.Lists["OfferOfCoverageCodes"]);
            Vm.SafeHarborCodes = createDropdownListWithEmptySelection(
                GlobalListManager.Instance.Lists["EmployeeSafeHarborCodes"]);
            
            Vm.CountryCodes = createDropdownListWithEmptySelection(
                GlobalListManager.Instance.Lists["CountryCodes"]);
            Vm.States = createDropdownListWithEmptySelection(
                GlobalListManager.Instance.Lists["States"]);
            Vm.MonthNumbers = createDropdownListWithEmptySelection(
                GlobalListManager.Instance.Lists["MonthNumbers"]);
            Vm.LoadDestinationStatesValues(WindowVm);
        }
        

        /// <summary>
        /// Returns a new collection with a blank first entry, e.g. ["A","B"] gives ["","A","B"];
        /// the source collection is not changed.
        /// </summary>
        ObservableCollection<string> createDropdownListWithEmptySelection(ObservableCollection<string> items)
        {
            var options = new List<string> { "" };
            options.AddRange(items);
            return new ObservableCollection<string>(options);
        }


        #endregion

        #region Private Methods

        void subscribeToEvents(EmployeeViewModel employeeVm)
        {
            // Uses a shared static handler; unsubscribeFromEvents must remove the same handler for
            // each view model that gets this one.
            employeeVm.Employee.PropertyChanged += EmployeeUiShared.OnPropertyChanged;
        }

        void unsubscribeFromEvents(EmployeeViewModel employeeVm)
        {
            employeeVm.Employee.PropertyChanged -= EmployeeUiShared.OnPropertyChanged;
        }
        #endregion
        #region Implementation of IProcessStepUiNew

        /// <summary>
        /// The process step shows this control itself.
        /// </summary>
        public UserControl Control { get { return this; } }

        #endregion
    }
}
