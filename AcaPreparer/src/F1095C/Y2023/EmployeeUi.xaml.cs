/*
 * Hosts the employee-editing step: it turns the company's employees into view models on WindowVm,
 * fills the dropdown lists, and shows or hides optional columns depending on whether any employee
 * or the company has data for them. Init must run first, because it sets WindowVm, Vm, DataContext
 * and the event subscriptions that the Loaded handlers and Cleanup rely on; Cleanup removes those
 * subscriptions again. When both employee grids have loaded, their scroll bars are wired so
 * vertical scrolling stays in step and their rows share one height. Horizontal scrolling turns
 * splitter shadows on or off through GridViewSplitterManager, which keeps a visibility flag for
 * each grid. Once Init returns, a one-shot timer checks covered individuals and may ask the user
 * to mark the affected employees as self-insured.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Threading;
using AcaSupport;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using WpfCollectionSelectors.Support.CustomControls;

namespace AcaPreparer.F1095C.Y2023
{
    /// <summary>
    /// Interaction logic for EmployeeUi.xaml
    /// </summary>
    public partial class EmployeeUi : UserControl, IProcessStepUiNew, IEmployeeEditor
    {
        /// <summary>
        /// Set in Init before loadLists runs, which reads its Company to calculate the per-company
        /// lists.
        /// </summary>
        private AcaDoc m_acaDoc;
        /// <summary>
        /// False until the covered individuals grid first loads, so its shadows are collapsed only
        /// on that first load.
        /// </summary>
        private bool hasLoaded;
        /// <summary>
        /// Becomes true once the covered individuals grid's horizontal scroll bar has a
        /// ValueChanged handler; until then a ScrollChanged handler keeps retrying.
        /// </summary>
        private bool hookedUpCoveredIndividualsGridScrollBars = false;

        private StepModes m_stepMode;

        /// <summary>
        /// Direct cast of the window's company to the 2023 type; any other concrete type throws
        /// InvalidCastException instead of returning null.
        /// </summary>
        private AcaSupport.F1095C.Y2023.Company Company { get { return ((AcaSupport.F1095C.Y2023.Company)WindowVm.CompanyVm.Company); } }

        /// <summary>
        /// Direct cast helper used where 2023-only members such as IsEmployerSponsoredSelfInsured
        /// are needed; a different concrete employee type throws.
        /// </summary>
        private AcaSupport.F1095C.Y2023.Employee Employee(AcaSupport.Prototypes.Employee employee)
        {
            return (AcaSupport.F1095C.Y2023.Employee)employee;
        }

        /// <summary>
        /// Direct cast helper for the 2023 covered individual type; like Employee, it throws on any
        /// other concrete type.
        /// </summary>
        private AcaSupport.F1095C.Y2023.CoveredIndividual CoveredIndividual(AcaSupport.Prototypes.CoveredIndividual coveredIndividual)
        {
            return (AcaSupport.F1095C.Y2023.CoveredIndividual)coveredIndividual;
        }

        private bool m_isResettingSelectionUnit;
        private List<PreparerWindow.ViewModel.EmployeeViewModel> m_selectedEmployees = new List<PreparerWindow.ViewModel.EmployeeViewModel>();
        public PreparerWindow.ViewModel WindowVm { get; set; }
        public ViewModel Vm { get; set; }
        /// <summary>
        /// Each control instance gets its own freshly generated GUID string when it is constructed.
        /// </summary>
        public string MyGuid = Guid.NewGuid().ToString();
        /// <summary>
        /// Starts true because a newly loaded grid is unscrolled, which matches the shadows being
        /// collapsed in leftGrid_Loaded.
        /// </summary>
        private bool leftGridScrollAtLeftmost = true;
        /// <summary>
        /// Same starting state as leftGridScrollAtLeftmost, but for the covered individuals grid.
        /// </summary>
        private bool coveredIndividualsGridScrollAtLeftmost = true;
        private static bool m_isResettingSelectedEmployee;
        private PreparerWindow.ViewModel.EmployeeViewModel m_previouslySelectedEmployee = null;
        private Dictionary<string, bool> m_employeeSortDirections = new Dictionary<string, bool>();

        public EmployeeUi()
        {
            InitializeComponent();

            // Required for the Employee data control extensions - adding and removing covered individuals
            AcaPreparer.Y2023.EmployeeGridColumnManager.LeftGrid = this.leftGrid;
            // These are plain assignments, so each newly constructed EmployeeUi replaces the grid
            // references set by any earlier one.
            AcaPreparer.Y2023.EmployeeGridColumnManager.RightGrid = this.rightGrid;
            AcaPreparer.Y2023.EmployeeGridColumnManager.CoveredIndividualsColumn = this.coveredIndividualsColumn;
            AcaPreparer.Y2023.EmployeeGridColumnManager.CoveredIndividualsGrid = this.coveredIndividualsGrid;

            // Required for the covered individual data control extensions - adding covered individuals and filling in defaults for employee fields (e.g. Name, SSN, etc. )
            AcaPreparer.Y2023.CoveredIndividualGridColumnManager.Grid = this.coveredIndividualsGrid;
            // The covered individual manager gets both employee grids as well as its own grid.
            AcaPreparer.Y2023.CoveredIndividualGridColumnManager.EmployeeLeftGrid = this.leftGrid;
            AcaPreparer.Y2023.CoveredIndividualGridColumnManager.EmployeeRightGrid = this.rightGrid;
        }

        public void Cleanup()
        {
            // Only unsubscribes the employees currently in WindowVm.Employees; these match the
            // ones Init subscribed as long as that collection has not been replaced since.
            foreach (PreparerWindow.ViewModel.EmployeeViewModel employeeVm in WindowVm.Employees)
            {
                this.unsubscribeFromEvents(employeeVm);
            }
            this.WindowVm.SelectedEmployeeChanged -= WindowVm_SelectedEmployeeChanged;
            this.WindowVm.StateFilingsCheckChanged -= WindowVm_StateFilingsCheckChanged;
            // Clearing DataContext detaches the XAML bindings from this control, its Vm and its
            // WindowVm.
            this.DataContext = null;
        }

        private void leftGrid_Loaded(object sender, RoutedEventArgs e)
        {
            // Recording false first keeps the stored flag in step with the collapse call below it,
            // and it matches leftGridScrollAtLeftmost starting true.
            GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[this.leftGrid] = false;

            GridViewSplitterManager.FixHeaderRowColumnSplitters(this.leftGrid);
            GridViewSplitterManager.CollapseAllRowColumnSplitterShadows(this.leftGrid);

            // Whichever of the two grids loads second calls the scroll bar hookup, because the
            // scroll bars of both grids must exist by then.
            if (rightGrid.IsLoaded)
            {
                hookupLeftRightGridScrollbars();
            }

            // The loading indicator is dismissed once the left grid has rendered.
            IndeterminateLoadingWindow.HideLoading();
        }

        void hookupLeftRightGridScrollbars()
        {
            // Finds the Telerik template part by name inside the visual tree; if the template has
            // not produced it, the handler is silently skipped.
            var leftGridVerticalScrollBar = leftGrid.ChildrenOfType<ScrollBar>().Where(b => b.Name == "PART_VerticalScrollBar").FirstOrDefault();
            if (leftGridVerticalScrollBar != null)
            {
                leftGridVerticalScrollBar.ValueChanged += leftGrid_VerticalScrollBar_ValueChanged;
            }

            var rightGridVerticalScrollBar = rightGrid.ChildrenOfType<ScrollBar>().Where(b => b.Name == "PART_VerticalScrollBar").FirstOrDefault();
            if (rightGridVerticalScrollBar != null)
            {
                rightGridVerticalScrollBar.ValueChanged += rightGrid_VerticalScrollBar_ValueChanged;
            }

            // Only the left grid's horizontal bar is watched here, to toggle its splitter shadows.
            var leftGridHorizontalScrollBar = leftGrid.ChildrenOfType<ScrollBar>().Where(b => b.Name == "PART_HorizontalScrollBar").FirstOrDefault();
            if (leftGridHorizontalScrollBar != null)
            {
                leftGridHorizontalScrollBar.ValueChanged += leftGrid_HorizontalScrollBar_ValueChanged;
            }

            // match row heights across grids
            try
            {
                // Max throws on an empty sequence, so a grid with no generated rows lands in the
                // empty catch and both grids keep their current row heights.
                var leftRowHeight = leftGrid.ChildrenOfType<GridViewRow>().Max(x => x.ActualHeight);
                var rightRowHeight = rightGrid.ChildrenOfType<GridViewRow>().Max(x => x.ActualHeight);
                // Both grids take the taller height so their rows line up, e.g. left 24 and right
                // 30 gives 30 for both.
                var rh = leftRowHeight >= rightRowHeight ? leftRowHeight : rightRowHeight;
                rightGrid.RowHeight = rh;
                leftGrid.RowHeight = rh;
            }
            catch
            {
            }

            // initialize the mode
            Logger.Log("Initializing view mode...");
            // Sets the initial mode only after the scroll bars and row heights are in place.
            this.StepMode = StepModes.ContactInfo;
        }

        private void coveredIndividualsGrid_Loaded(object sender, RoutedEventArgs e)
        {
            // Shadows are collapsed only on the first load; later reloads keep whatever the scroll
            // handler last set.
            if (!hasLoaded)
            {
                GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[this.coveredIndividualsGrid] = false;
                GridViewSplitterManager.CollapseAllRowColumnSplitterShadows(this.coveredIndividualsGrid);
            }
            GridViewSplitterManager.FixHeaderRowColumnSplitters(this.coveredIndividualsGrid);

            // When the 'SelectionMode' of the 'coveredIndividualsGrid' is set to 'MultiSelect', it causes issues with GridViewSplitterManager when the data in the DataGrid is
            // bound to the UI (via XAML bindings). When the default SelectionMode 'Extended' is used, the all RowColumnSplitterShadows are initially shown. We need them initially hidden.
            if (!GridViewSplitterManager.AreSplitterShadowsVisibleForGrid.ContainsKey(this.coveredIndividualsGrid) || !GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[this.coveredIndividualsGrid])
            {
                GridViewSplitterManager.CollapseRowColumnSplitterShadows(this.coveredIndividualsGrid, null, true);
            }

            this.hasLoaded = true;
        }

        private void coveredIndividualsTab_Selected(object sender, RoutedEventArgs e)
        {
            // Deferred to Render priority so the newly selected tab's grid has built its template
            // before its scroll bars are searched for.
            this.coveredIndividualsGrid.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (this.coveredIndividualsGrid.IsLoaded)
                {
                    hookupCoveredIndividualsGridScrollbars();
                    // If the horizontal bar is not available yet, the ScrollChanged event of the
                    // grid's first ScrollViewer is used to retry later.
                    if (!this.hookedUpCoveredIndividualsGridScrollBars) // If the ScrollBars could not be hooked up, try again when it renders.
                    {
                        ScrollViewer coveredIndividualsGridScrollViewer = this.coveredIndividualsGrid.ChildrenOfType<ScrollViewer>().FirstOrDefault();
                        if (coveredIndividualsGridScrollViewer != null)
                            coveredIndividualsGridScrollViewer.ScrollChanged += new ScrollChangedEventHandler(coveredIndividualsGrid_ScrollViewer_ScrollChanged);
                    }
                }
            }), System.Windows.Threading.DispatcherPriority.Render);
        }

        /// <summary>
        /// Retry path for hooking the horizontal scroll bar, fired on each scroll or layout change
        /// of the viewer.
        /// </summary>
        private void coveredIndividualsGrid_ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            ScrollViewer coveredIndividualsGridScrollViewer = sender as ScrollViewer;
            if (coveredIndividualsGridScrollViewer == null)
                return;

            // If an earlier attempt already succeeded, this handler detaches itself from the
            // viewer.
            if (this.hookedUpCoveredIndividualsGridScrollBars)
                coveredIndividualsGridScrollViewer.ScrollChanged -= coveredIndividualsGrid_ScrollViewer_ScrollChanged;

            // A hookup attempt is made only while the horizontal bar is computed as visible.
            if ((coveredIndividualsGridScrollViewer.ComputedHorizontalScrollBarVisibility == System.Windows.Visibility.Visible))
                hookupCoveredIndividualsGridScrollbars();
        }

        void hookupCoveredIndividualsGridScrollbars()
        {
            var coveredIndividualsGridHorizontalScrollBar = this.coveredIndividualsGrid.ChildrenOfType<ScrollBar>().Where(b => b.Name == "PART_HorizontalScrollBar").FirstOrDefault();
            if (coveredIndividualsGridHorizontalScrollBar != null)
            {
                coveredIndividualsGridHorizontalScrollBar.ValueChanged += this.coveredIndividualsGrid_HorizontalScrollBar_ValueChanged;
                // Marks success so the tab handler and the ScrollChanged retry know the handler is
                // attached.
                hookedUpCoveredIndividualsGridScrollBars = true;
            }
        }

        
        /// <summary>
        /// Mirrors the left grid's vertical offset onto the right grid. Setting the offset raises
        /// the right bar's ValueChanged, which writes the same value back, so the exchange stops
        /// once both offsets are equal.
        /// </summary>
        private void leftGrid_VerticalScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            ((ScrollViewer)(rightGrid.ChildrenOfType<GridViewScrollViewer>().FirstOrDefault())).ScrollToVerticalOffset(e.NewValue); 
        }
        

        
        /// <summary>
        /// Counterpart of the left handler, so scrolling either grid keeps the other in step.
        /// </summary>
        private void rightGrid_VerticalScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            ((ScrollViewer)(leftGrid.ChildrenOfType<GridViewScrollViewer>().FirstOrDefault())).ScrollToVerticalOffset(e.NewValue);
        }
        

        
        /// <summary>
        /// Treats an offset of 1 or less as the left edge. The flag makes the shadow call run only
        /// when that state changes, e.g. scrolling from 0 to 40 shows the shadows once and
        /// returning to 0.5 collapses them once.
        /// </summary>
        private void leftGrid_HorizontalScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Besides toggling shadows, the stored dictionary flag is what
            // coveredIndividualsGrid_Loaded reads to decide on collapsing.
            if (e.NewValue <= 1 && !leftGridScrollAtLeftmost)
            {
                GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[this.leftGrid] = false;
                GridViewSplitterManager.CollapseAllRowColumnSplitterShadows(this.leftGrid);
                leftGridScrollAtLeftmost = true;
            }
            else if (e.NewValue > 1 && leftGridScrollAtLeftmost)
            {
                GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[this.leftGrid] = true;
                GridViewSplitterManager.ShowAllRowColumnSplitterShadows(this.leftGrid);
                leftGridScrollAtLeftmost = false;
            }
        }

        /// <summary>
        /// Same edge rule and one-call-per-change flag as the left grid handler, applied to the
        /// covered individuals grid.
        /// </summary>
        private void coveredIndividualsGrid_HorizontalScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (e.NewValue <= 1 && !coveredIndividualsGridScrollAtLeftmost)
            {
                GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[this.coveredIndividualsGrid] = false;
                GridViewSplitterManager.CollapseAllRowColumnSplitterShadows(this.coveredIndividualsGrid);
                coveredIndividualsGridScrollAtLeftmost = true;
            }
            else if (e.NewValue > 1 && coveredIndividualsGridScrollAtLeftmost)
            {
                GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[this.coveredIndividualsGrid] = true;
                GridViewSplitterManager.ShowAllRowColumnSplitterShadows(this.coveredIndividualsGrid);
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
        /// Its scroll bar check mirrors leftGrid_Loaded, so the hookup runs no matter which grid
        /// loads first.
        /// </summary>
        private void rightGrid_Loaded(object sender, RoutedEventArgs e)
        {
            if (leftGrid.IsLoaded)
            {
                hookupLeftRightGridScrollbars();
            }

            // Selects the first employee again once the right grid exists, since Init's selection
            // happened before the grids were loaded.
            if (this.WindowVm.Employees.Count > 0)
                this.setSelectedEmployee(this.WindowVm.Employees[0]);
        }

        /********************************************************
         *  Implementation of IProcessStepUiNew
         ********************************************************/
        #region IProcessStepUiNew implementation
        public void Init(AcaDoc acaDoc, PreparerWindow.ViewModel windowVm)
        {
            // WindowVm must be set before anything else, because the list loading and the employee
            // view models below read it.
            this.WindowVm = windowVm;
            this.WindowVm.IsSideBarCollapsed = false;
            this.WindowVm.IsMetaEditEnabled = false;
            this.WindowVm.IsColumnSelected = false;
            // These subscriptions are the ones Cleanup removes.
            this.WindowVm.SelectedEmployeeChanged += WindowVm_SelectedEmployeeChanged;
            this.WindowVm.StateFilingsCheckChanged += WindowVm_StateFilingsCheckChanged;

            // Vm is created before DataContext is set and before loadLists, which fills Vm's
            // lists.
            this.Vm = new ViewModel();
            // Bindings resolve against the control itself, so the XAML reaches the view models
            // through its Vm and WindowVm properties.
            this.DataContext = this;

            this.m_acaDoc = acaDoc;

            Logger.Log("Loading lists...");
            loadLists();

            Logger.Log("Preparing employees...");
            var employees = WindowVm.CompanyVm.Company.Employees;

            // If there are any employees in the system with a SortBy value, show the SortBy column and field.
            // Otherwise, hide it. SortBy is not required or part of the IRS specifications.
            sortByColumn.IsVisible = employees.Any(e => false == string.IsNullOrEmpty(e.Get<string>("SortBy")));
            // The group id label and textbox follow the SortBy column; for example, a single
            // employee with a SortBy value shows all three.
            this.groupIdLabel.Visibility = (sortByColumn.IsVisible) ? Visibility.Visible : Visibility.Collapsed;
            this.groupIdTextbox.Visibility = (sortByColumn.IsVisible) ? Visibility.Visible : Visibility.Collapsed;

            // If there are any employees in the system with a EmployeeId value, show the EmployeeId column.
            // Otherwise, hide it. EmployeeId is not required or part of the IRS specifications.
            employeeIdColumn.IsVisible = employees.Any(e => false == string.IsNullOrEmpty(e.Get<string>("EmployeeId")));
            // The employee id label and textbox follow the EmployeeId column's visibility in the
            // same way.
            this.employeeIdLabel.Visibility = (employeeIdColumn.IsVisible) ? Visibility.Visible : Visibility.Collapsed;
            this.employeeIdTextbox.Visibility = (employeeIdColumn.IsVisible) ? Visibility.Visible : Visibility.Collapsed;

            // A null value is treated like false, so the self-insured column and checkbox show
            // only when the value is explicitly true.
            bool? IsSelfInsuredEmployer = WindowVm.CompanyVm.Company.Get<bool?>("IsSelfInsuredEmployer");
            selfInsuredColumn.IsVisible = (IsSelfInsuredEmployer != null && IsSelfInsuredEmployer == true);
            this.selfInsuredCheckBox.Visibility = (selfInsuredColumn.IsVisible) ? Visibility.Visible : Visibility.Collapsed;
            
            // Fresh collections replace any left from a previous step before they are refilled
            // from the company's employees.
            this.WindowVm.Employees = new ObservableCollection<PreparerWindow.ViewModel.EmployeeViewModel>();
            this.WindowVm.CoveredIndividuals = new ObservableCollection<PreparerWindow.ViewModel.CoveredIndividualViewModel>();

            foreach (var employee in employees)
            {
                // Both covered individual counts start from the current list size, e.g. 3 and 3
                // for an employee with three covered individuals.
                var employeeVM = new PreparerWindow.ViewModel.EmployeeViewModel()
                {
                    Employee = employee,
                    ValidationErrors = employee.PropertyValidationErrors,
                    HighlightedProperties = new ObservableCollection<string>(), // associates fully qualified property names to custom property names that can be put into a WYSWYG document for highlighting purposes
                    CoveredIndividualCount = employee.CoveredIndividuals.Count,
                    CoveredIndividualOriginalCount = employee.CoveredIndividuals.Count,
                };
                employeeVM.Employee.HaveCoveredIndividualsChanged = false; // Flag used to know whether or not to mark Employee as Deleted (for an Update Filing)

                this.WindowVm.Employees.Add(employeeVM);
                // Each employee's PropertyChanged is routed to the shared handler;
                // unsubscribeFromEvents removes it again in Cleanup.
                this.subscribeToEvents(employeeVM);            
            }
            
            // Selecting an employee and resetting covered individuals happen only when there is at
            // least one employee.
            if (this.WindowVm.Employees.Count > 0)
            {
                this.setSelectedEmployee(this.WindowVm.Employees[0]);

                AcaPreparer.Y2023.EmployeeUiShared.ResetCoveredIndividuals();
            }

            // Handle the "No Coverage" rejection for XML v2022v2.0
            var timer = new DispatcherTimer { Interval = new TimeSpan(100), IsEnabled = false};

            timer.Tick += (s, e) =>
            {
                // Stopping first makes the check run only once.
                timer.Stop();

                // Triggers when any employee that is not flagged as self-insured has at least one
                // covered individual whose status is not Rejected.
                if (this.WindowVm.Employees.Any(emp => !this.Employee(emp.Employee).IsEmployerSponsoredSelfInsured && emp.Employee.CoveredIndividuals.Any(ci => ci.AcdStatus != AcdStatus.Rejected)))
                {
                    var coveredIndividualRejectionAlertWindow = new CoveredIndividualRejectionAlertWindow2() { Owner = PreparerWindow.Instance };
                    // Nothing changes unless the dialog returns true; closing or cancelling leaves
                    // all employees as they were.
                    if (coveredIndividualRejectionAlertWindow.ShowDialog() == true)
                    {
                        foreach (var employee in this.WindowVm.Employees)
                        {
                            // The update covers every employee with a non-rejected covered
                            // individual, including employees already flagged as self-insured, and
                            // each affected employee is revalidated right away.
                            if (employee.Employee.CoveredIndividuals.Any(ci => ci.AcdStatus != AcdStatus.Rejected))
                            {
                                this.Employee(employee.Employee).IsEmployerSponsoredSelfInsured = true;
                                AcaPreparer.Y2023.EmployeeUiShared.ApplySpecialCoveredIndividualBehavior(employee);
                                ValidationManager.Instance.ValidateEmployeeData(WindowVm.CompanyVm.Company, employee.Employee);
                            }
                        }
                        // Reset runs once after all employees have been updated, not once per
                        // employee.
                        AcaPreparer.Y2023.EmployeeUiShared.ResetCoveredIndividuals();
                    }
                }
            };

            timer.Start();
        }
        

        /**
         *  Currently not in use..
         */ 
        public void InitUpdate(AcaDoc acaDoc, PreparerWindow.ViewModel windowVm)
        {
        }

        /// <summary>
        /// Hands the host this control as the step's visual element.
        /// </summary>
        public UserControl Control
        {
            get { return this; }
        }

        #endregion

        /// <summary>
        /// Refreshes the destination states entry whenever the window's selected employee changes.
        /// </summary>
        private void WindowVm_SelectedEmployeeChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            updateEmployeeEntryDestinationStatesControl();
        }

        /// <summary>
        /// Reloads the destination state values whenever the state filings check box changes.
        /// </summary>
        private void WindowVm_StateFilingsCheckChanged(object sender, RoutedPropertyChangedEventArgs<bool?> e)
        {
            Vm.LoadDestinationStatesValues(WindowVm);
        }

        private void loadLists()
        {
            // Make sure the list of durations is calculated based off of the current employee's data
            ListManager.Instance.CalculateLists(this.m_acaDoc.Company);

            // Load the dropdown list options using the lists defined in List Manager
            this.Vm.OfferOfCoverageCodes = createDropdownListWithEmptySelection(ListManager.Instance.Lists["OfferOfCoverageCodes"]);
            this.Vm.SafeHarborCodes = createDropdownListWithEmptySelection(GlobalListManager.Instance.Lists["EmployeeSafeHarborCodes"]);
            this.Vm.CountryCodes = createDropdownListWithEmptySelection(GlobalListManager.Instance.Lists["CountryCodes"]);
            this.Vm.States = createDropdownListWithEmptySelection(GlobalListManager.Instance.Lists["States"]);
            this.Vm.MonthNumbers = createDropdownListWithEmptySelection(GlobalListManager.Instance.Lists["MonthNumbers"]);

            // Also runs whenever StateFilingsCheckChanged fires, so the destination states stay
            // current.
            Vm.LoadDestinationStatesValues(WindowVm);
        }

        /// <summary>
        /// Copies the source into a new collection with a blank first entry, e.g. [A, B] becomes
        /// ["", A, B], so later changes to the source are not reflected.
        /// </summary>
        private ObservableCollection<string> createDropdownListWithEmptySelection(ObservableCollection<string> items)
        {
            var emptySelectionList = new List<string>() { "" };
            emptySelectionList.AddRange(items);
            return new ObservableCollection<string>(emptySelectionList);
        }

        private void subscribeToEvents(AcaPreparer.PreparerWindow.ViewModel.EmployeeViewModel employeeVm)
        {
            employeeVm.Employee.PropertyChanged += new PropertyChangedEventHandler(AcaPreparer.Y2023.EmployeeUiShared.OnPropertyChanged);
        }

        private void unsubscribeFromEvents(AcaPreparer.PreparerWindow.ViewModel.EmployeeViewModel employeeVm)
        {
            // Removing through a new delegate works because delegates to the same static method
            // compare equal.
            employeeVm.Employee.PropertyChanged -= new PropertyChangedEventHandler(AcaPreparer.Y2023.EmployeeUiShared.OnPropertyChanged);
        }

        /********************************************************
         *  Implementation of IEmployeeEditor
         ********************************************************/
        #region IEmployeeEditor implementation


        private bool m_isResettingSelectedCoveredIndividual;
        private PreparerWindow.ViewModel.CoveredIndividualViewModel m_previouslySelectedCoveredIndividual = null;


        private FindDialog m_findDialog = null;
        private GridViewBoundColumnBase m_lastSearchColumn = null;
        private AcaSupport.Entity m_lastFoundEntity = null;

        
        

        /*****************************************
         *  Data Control Extensions
         *****************************************/
        #region Data Control Extensions

        #region Employee

        private bool m_isLeftGridInEditMode = false;

        #endregion // Employee

        #region CoveredIndividual

        #endregion // CoveredIndividual

        #endregion // Data Control Extensions
        #endregion // IEmployeeEditor implementation
    }
}
