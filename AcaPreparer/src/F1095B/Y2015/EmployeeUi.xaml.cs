/*
 * A WPF user control for editing employees and their covered individuals in two Telerik grids.
 * Init builds one EmployeeViewModel per company employee into the shared WindowVm, and the
 * employee grid's selection decides which covered individuals WindowVm shows, through
 * EmployeeUiShared.ResetCoveredIndividuals. Adds, edits and removals change both the view-model
 * collections and the company's entity lists, then call ValidationManager and, for employees, the
 * syncretize handlers. Clipboard, find and replace, sort and CSV import actions work on whichever
 * column the two column managers report as selected. The m_isResetting flags are set around
 * programmatic selection changes so the grid selection handlers return early instead of reacting
 * to them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using AcaSupport;
using AcaSupport.F1095B;
using AcaSupport.F1095B.Y2015;
using AcaPreparer.Y2015;
using Microsoft.Win32;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Employee = AcaSupport.F1095B.Y2015.Employee;
using CoveredIndividual = AcaSupport.F1095B.Y2015.CoveredIndividual;

namespace AcaPreparer.F1095B.Y2015 {

    using static PreparerWindow.ViewModel;

    /// <summary>
    /// Interaction logic for EmployeeUi.xaml
    /// </summary>
    public partial class EmployeeUi : UserControl, IProcessStepUiNew, IEmployeeEditor {

        /// <summary>
        /// The window-level view model holds the employee and covered individual collections and
        /// the current selections. Init assigns it, and almost every handler below reads it, so
        /// they depend on Init having run.
        /// </summary>
        public PreparerWindow.ViewModel WindowVm { get; set; }
        /// <summary>
        /// Holds the dropdown lists bound by the editors. Init replaces it with a new instance
        /// before loadLists fills it.
        /// </summary>
        public ViewModel Vm { get; set; }

        readonly List<EmployeeViewModel> m_selectedEmployees = new List<EmployeeViewModel>();
        AcaDoc m_acaDoc;
        /// <summary>
        /// Tracks whether the employee grid's horizontal scroll offset is at or near zero. It
        /// starts true to match the hidden splitter shadows, so the scroll handler only acts when
        /// the offset crosses the threshold.
        /// </summary>
        Boolean employeesGridScrollAtLeftmost = true;
        Boolean coveredIndividualsGridScrollAtLeftmost = true;
        /// <summary>
        /// Becomes true after the first coveredIndividualsGrid_Loaded, so the one-time shadow setup
        /// is skipped when the grid loads again.
        /// </summary>
        Boolean hasLoaded;
        /// <summary>
        /// Set once a ValueChanged handler is attached to the covered individuals grid's horizontal
        /// scroll bar. Until then, the grid's ScrollViewer is watched so the bar can be hooked when
        /// it appears.
        /// </summary>
        Boolean hookedUpCoveredIndividualsGridScrollBars;
        /// <summary>
        /// Maps a property path to the direction of its last sort (true means ascending), so
        /// sorting the same column again reverses it. Each property keeps its own entry.
        /// </summary>
        Dictionary<String, Boolean> m_employeeSortDirections = new Dictionary<String, Boolean>();
        List<CoverageProvider> m_coverageProviders;

        /// <summary>
        /// True while setToRowSelectionMode or setToRowSelectionMode2 changes a grid's
        /// SelectionUnit or SelectionMode. Those changes raise SelectedCellsChanged, which both
        /// grid handlers ignore while this is set.
        /// </summary>
        Boolean m_isResettingSelectionUnit;
        /// <summary>
        /// True while selection is changed from code. The employee selection handler, the tab
        /// handler and EmployeeControl_Revalidate return early while it is set.
        /// </summary>
        Boolean m_isResettingSelectedEmployee;

        /// <summary>
        /// The employee that was deselected during the previous employee selection change. The next
        /// change skips syncretizing an employee that equals it, so the same row is not processed
        /// twice in a row.
        /// </summary>
        EmployeeViewModel m_previouslySelectedEmployee;

        /// <summary>
        /// The open find dialog, or null. It is cleared by the dialog's Closed handler, so at most
        /// one dialog from this control is open at a time.
        /// </summary>
        FindDialog m_findDialog;
        /// <summary>
        /// The column in which find and replace last searched. Find-next continues in this column
        /// until a different column is selected.
        /// </summary>
        GridViewBoundColumnBase m_lastSearchColumn;
        /// <summary>
        /// The entity of the last match that findText found. It is the starting point for the next
        /// search and the only target of a single replace.
        /// </summary>
        AcaSupport.Entity m_lastFoundEntity;

        Boolean m_isResettingSelectedCoveredIndividual;

        /// <summary>
        /// The covered individual deselected during the previous covered individual selection
        /// change, used the same way as m_previouslySelectedEmployee.
        /// </summary>
        CoveredIndividualViewModel m_previouslySelectedCoveredIndividual;
        public EmployeeUi() {
            InitializeComponent();

            // Named XAML elements exist only after InitializeComponent, so the column managers are
            // given the grids and the covered individuals column here, after that call.
            EmployeeGridColumnManager.LeftGrid = employeesGrid;
            EmployeeGridColumnManager.CoveredIndividualsColumn = coveredIndividualsColumn;
            EmployeeGridColumnManager.CoveredIndividualsGrid = coveredIndividualsGrid;

            CoveredIndividualGridColumnManager.Grid = coveredIndividualsGrid;
            CoveredIndividualGridColumnManager.EmployeeLeftGrid = employeesGrid;
        }

        /// <summary>
        /// Get rid of all references to loaded objects so that the garbage
        /// collector can reclaim memory.
        /// </summary>
        public void Cleanup() {

            // Detaches the PropertyChanged handler that subscribeToEvents attached to each
            // employee. Any employee view model that is added must go through subscribeToEvents so
            // that this loop detaches it.
            foreach( EmployeeViewModel employeeVm in WindowVm.Employees ) {
                unsubscribeFromEvents(employeeVm);
            }

            DataContext = null;
        }

        #region Grid Loading / Splitter Shadows

        void employeesGrid_Loaded(Object sender, RoutedEventArgs e) {
            // Marks the employee grid's shadows as hidden at first load, which matches
            // employeesGridScrollAtLeftmost starting true.
            GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[employeesGrid] = false;
            GridViewSplitterManager.FixHeaderRowColumnSplitters( employeesGrid, null );
            GridViewSplitterManager.CollapseAllRowColumnSplitterShadows( employeesGrid );

            // The scroll bar is found by walking the grid's visual children, which only works once
            // the grid is loaded.
            if( employeesGrid.IsLoaded ) {
                hookupEmployeesGridScrollbars();
            }

            Logger.Log("Initializing view mode...");
            // Applying the ContactInfo mode fills each employee's HighlightedProperties with the
            // properties of the columns in that category.
            StepMode = StepModes.ContactInfo;

            // With an empty employee list nothing is selected. Otherwise the first row is selected
            // through setSelectedEmployee, which keeps the selection handler from syncretizing
            // anything.
            if( WindowVm.Employees.Count > 0 ) {
                setSelectedEmployee( WindowVm.Employees[0] );
            }

            IndeterminateLoadingWindow.HideLoading();
        }

        void hookupEmployeesGridScrollbars() {
            // Finds the grid's horizontal scroll bar by its template part name. If the template
            // has none, nothing is hooked and the shadows stay as they are.
            var hss = from b in employeesGrid.ChildrenOfType<ScrollBar>()
                      where b.Name == "PART_HorizontalScrollBar"
                      select b;

            ScrollBar horizontalScrollBar = hss.FirstOrDefault();
            if( horizontalScrollBar != null ) {
                horizontalScrollBar.ValueChanged += horizontalScrollBar1_ValueChanged;
            }
        }

        private void coveredIndividualsGrid_Loaded(Object sender, RoutedEventArgs e) {
            
            if( !hasLoaded ) {
                GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[coveredIndividualsGrid] = false;
                GridViewSplitterManager.CollapseAllRowColumnSplitterShadows( coveredIndividualsGrid );
            }

            // On the first load this fixes all headers, on subsequent loads it fixes
            // the headers for columns in the grid that have been scrolled to the right
            GridViewSplitterManager.FixHeaderRowColumnSplitters( coveredIndividualsGrid, null );

            // Show the required row/column splitter shadows.
            if( !GridViewSplitterManager.AreSplitterShadowsVisibleForGrid.ContainsKey( coveredIndividualsGrid ) || !GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[coveredIndividualsGrid] ) {
                GridViewSplitterManager.CollapseRowColumnSplitterShadows( coveredIndividualsGrid, null, true );
            }

            hasLoaded = true;
        }

        private void coveredIndividualsTab_Selected(Object sender, RoutedEventArgs e) {
            
            // We must wait until the app begins a few things after selecting the tab before trying
            // to get a reference to any scrollbars.

            coveredIndividualsGrid.Dispatcher.BeginInvoke(
                DispatcherPriority.Render,
                (System.Action)( () => {
                    if( coveredIndividualsGrid.IsLoaded ) {
                        hookupCoveredIndividualsGridScrollbars();
                        
                        // If no horizontal scroll bar existed yet, for example because every
                        // column fits, the ScrollViewer is watched instead so the bar can be
                        // hooked once it becomes visible.
                        if( !hookedUpCoveredIndividualsGridScrollBars ) {
                            // Monitor this ScrollViewer so that when it's horizontal
                            // scroll bar appears, we can attempt to hook that up, after 
                            // which this ScrollViewer is no longer necessary to monitor.
                            var scroller = coveredIndividualsGrid.ChildrenOfType<ScrollViewer>().FirstOrDefault();
                            if( scroller != null ) {
                                scroller.ScrollChanged += coveredIndividualsGrid_ScrollViewer_ScrollChanged;
                            }
                        }
                    }
                } ));
        }

        /// <summary>
        /// Runs on every scroll change until the hookup succeeds. The handler detaches itself on
        /// the first ScrollChanged after the flag has been set.
        /// </summary>
        private void coveredIndividualsGrid_ScrollViewer_ScrollChanged(Object sender, ScrollChangedEventArgs e) {
            var sv = sender as ScrollViewer;
            if( sv == null ) return;

            if( hookedUpCoveredIndividualsGridScrollBars ) {
                sv.ScrollChanged -= coveredIndividualsGrid_ScrollViewer_ScrollChanged;
            }

            // The scroll bar is only searched for while the ScrollViewer reports it as visible,
            // because before that there is no bar to find.
            if( sv.ComputedHorizontalScrollBarVisibility == Visibility.Visible ) {
                hookupCoveredIndividualsGridScrollbars();
            }
        }

        private void hookupCoveredIndividualsGridScrollbars() {
            var hss = from b in coveredIndividualsGrid.ChildrenOfType<ScrollBar>()
                      where b.Name == "PART_HorizontalScrollBar"
                      select b;

            ScrollBar horizontalScrollBar = hss.FirstOrDefault();
            if( horizontalScrollBar != null ) {
                horizontalScrollBar.ValueChanged += coveredIndividualsGrid_HorizontalScrollBar_ValueChanged;
                // This flag ends the ScrollViewer monitoring started in
                // coveredIndividualsTab_Selected.
                hookedUpCoveredIndividualsGridScrollBars = true;
            }
        }

        void horizontalScrollBar1_ValueChanged( Object sender, RoutedPropertyChangedEventArgs<Double> e ) {
            // An offset of 1 or less counts as leftmost. The flag limits each branch to run once
            // per crossing: scrolling from 0 to 40 shows the shadows once, then returning to 0.5
            // hides them once, and scrolling between 30 and 60 does nothing.
            if( e.NewValue <= 1 && !employeesGridScrollAtLeftmost ) {
                GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[employeesGrid] = false;
                GridViewSplitterManager.CollapseAllRowColumnSplitterShadows( employeesGrid );
                employeesGridScrollAtLeftmost = true;

            } else if( e.NewValue > 1 && employeesGridScrollAtLeftmost ) {
                GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[employeesGrid] = true;
                GridViewSplitterManager.ShowAllRowColumnSplitterShadows( employeesGrid );
                employeesGridScrollAtLeftmost = false;
            }
        }

        private void coveredIndividualsGrid_HorizontalScrollBar_ValueChanged( Object sender, RoutedPropertyChangedEventArgs<Double> e ) {
            // Same threshold and one-time switching as the employee grid handler, applied to the
            // covered individuals grid and its own flag.
            if( e.NewValue <= 1 && !coveredIndividualsGridScrollAtLeftmost ) {
                GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[coveredIndividualsGrid] = false;
                GridViewSplitterManager.CollapseAllRowColumnSplitterShadows( coveredIndividualsGrid );
                coveredIndividualsGridScrollAtLeftmost = true;

            } else if( e.NewValue > 1 && coveredIndividualsGridScrollAtLeftmost ) {
                GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[coveredIndividualsGrid] = true;
                GridViewSplitterManager.ShowAllRowColumnSplitterShadows( coveredIndividualsGrid );
                coveredIndividualsGridScrollAtLeftmost = false;
            }
        }

        #endregion // Grid Loading / Splitter Shadows

        #region Event Handlers

        void RemoveEmployeeMenuItem_Click( Object sender, RoutedEventArgs e ) {
        }

        void AddEmployeeMenuItem_Click( Object sender, RoutedEventArgs e ) {
        }

        #endregion // Event Handlers

        #region IProcessStepUi Methods

        // This method is called after the load task has completed (where the ui is actually loaded).
        public void Init(AcaDoc acaDoc, PreparerWindow.ViewModel windowVm) {
            // WindowVm and m_acaDoc are assigned before anything else, because loadLists and the
            // employee loop below read both.
            WindowVm = windowVm;
            WindowVm.IsSideBarCollapsed = false;
            WindowVm.IsMetaEditEnabled = false;
            WindowVm.IsColumnSelected = false;

            Vm = new ViewModel();
            // The control is its own DataContext, so XAML binds through WindowVm and Vm on this
            // instance.
            DataContext = this;

            m_acaDoc = acaDoc;

            Logger.Log( "Loading lists..." );
            // Must follow the assignment of m_acaDoc, since loadLists reads m_acaDoc.Company.
            loadLists();

            Logger.Log( "Preparing employees..." );
            var employees = WindowVm.CompanyVm.Company.Employees;

            // The sort column, and the group label and textbox that follow it, are shown only if
            // at least one employee has a non-empty SortBy value. With no employees, Any is false
            // and all three stay hidden.
            sortByColumn.IsVisible = employees.Any(e => !String.IsNullOrEmpty(e.Get<String>("SortBy", /*throwOnUnregisteredProperty:*/ true)));
            groupIdLabel.Visibility = sortByColumn.IsVisible ? Visibility.Visible : Visibility.Collapsed;
            groupIdTextbox.Visibility = sortByColumn.IsVisible ? Visibility.Visible : Visibility.Collapsed;

            // Same rule for EmployeeId: one employee with a value is enough to show the column,
            // the label and the textbox.
            employeeIdColumn.IsVisible = employees.Any(e => !String.IsNullOrEmpty(e.Get<String>("EmployeeId", /*throwOnUnregisteredProperty:*/ true)));
            employeeIdLabel.Visibility = employeeIdColumn.IsVisible ? Visibility.Visible : Visibility.Collapsed;
            employeeIdTextbox.Visibility = employeeIdColumn.IsVisible ? Visibility.Visible : Visibility.Collapsed;

            // Fresh collections replace any earlier ones on WindowVm, so rows from an earlier Init
            // are not kept.
            WindowVm.Employees = new ObservableCollection<EmployeeViewModel>();
            WindowVm.CoveredIndividuals = new ObservableCollection<CoveredIndividualViewModel>();

            foreach( var employee in employees ) {
                // CoveredIndividualOriginalCount records the count at load time next to the live
                // CoveredIndividualCount, so the two can be compared after edits.
                EmployeeViewModel employeeVm = new EmployeeViewModel {
                    Employee = employee,
                    ValidationErrors = employee.PropertyValidationErrors,
                    HighlightedProperties = new ObservableCollection<String>(),
                    CoveredIndividualCount = employee.CoveredIndividuals.Count,
                    CoveredIndividualOriginalCount = employee.CoveredIndividuals.Count
                };
                // Clears the change flag at load, so only edits made after this point set it.
                employeeVm.Employee.HaveCoveredIndividualsChanged = false;

                WindowVm.Employees.Add(employeeVm);

                // The handler attached here is detached again in Cleanup and
                // unsubscribeFromEvents.
                subscribeToEvents( employeeVm );

                // When loading the ui, initially validate each employee's covered individual data.
                ValidationManager.Instance.ValidateAllCoveredIndividuals( m_acaDoc.Company, employee );
            }

            // Selects the first employee and refreshes the covered individual rows to show that
            // employee's individuals. With no employees both steps are skipped.
            if( employees.Count > 0 ) {
                setSelectedEmployee( WindowVm.Employees[0] );
                EmployeeUiShared.ResetCoveredIndividuals();
            }

            PreparerWindow.Instance.Vm.IsSideBarCollapsed = false;
        }

        public void InitUpdate(AcaDoc acaDoc, PreparerWindow.ViewModel windowVm) {}

        void loadLists() {
            // Lists are calculated first with no company and then with the document's company,
            // before any of them are read below.
            ListManager.Instance.CalculateLists( null, /*highFrequencyUpdate:*/ true );
            ListManager.Instance.CalculateLists( m_acaDoc.Company, /*highFrequencyUpdate:*/ true );

            // Each dropdown gets a leading empty entry, so a field can be set back to no value.
            Vm.PolicyOriginCodes = createDropdownListWithEmptySelection( ListManager.Instance.Lists["PolicyOriginCodes"] );
            Vm.CountryCodes = createDropdownListWithEmptySelection( GlobalListManager.Instance.Lists["CountryCodes"] );
            Vm.States = createDropdownListWithEmptySelection( GlobalListManager.Instance.Lists["States"] );

            // The coverage providers are kept in a field because OtherCoverageProvidersLink_Click
            // passes the same list to its dialog and rebuilds the dropdown from it afterwards.
            m_coverageProviders = AcaSupport.F1095B.CoverageProvider.GetUniqueCoverageProviders( m_acaDoc.Company );
            Vm.CoverageProviders = createDropdownListWithEmptySelection( m_coverageProviders.Select( cp => cp.GetOcpId() ) );
        }

        private ObservableCollection<String> createDropdownListWithEmptySelection( IEnumerable<String> items ) {
            // For example, items "CA", "NY" give the list "", "CA", "NY". Empty input gives a list
            // holding only "".
            var list = new List<String> { "" };
            list.AddRange( items );
            return new ObservableCollection<String>( list );
        }

        void subscribeToEvents(EmployeeViewModel employeeVm) {
            // Listen for changes to the employee so that we can monitor whether 
            // or not individual covered individuals should be shown on the grid.
            employeeVm.Employee.PropertyChanged += EmployeeUiShared.OnPropertyChanged;
        }

        void unsubscribeFromEvents( EmployeeViewModel employeeVm ) {
            employeeVm.Employee.PropertyChanged -= EmployeeUiShared.OnPropertyChanged;
        }

        public UserControl Control {
            get { return this; }
        }

        public void SetStep( ProcessStep step ) {
            // Each process step chooses a highlight mode, a tab and a column. For the selected
            // employee the grid scrolls to that column, such as the SSN column for contact info. A
            // step not listed here throws.
            if( step == ProcessStepFlow.EmployeeInfoContactInfoStep ) {
                StepMode = StepModes.ContactInfo;
                tabControl.SelectedItem = employeeEntryTab;
                object selectedItem = employeesGrid.SelectedItem;
                if( selectedItem != null ) {
                    employeesGrid.ScrollIntoView( selectedItem, ssnColumn );
                }

            } else if( step == ProcessStepFlow.EmployeeInfoPolicyOriginCodeStep ) {
                StepMode = StepModes.PolicyOriginCode;
                tabControl.SelectedItem = employeeEntryTab;
                object selectedItem = employeesGrid.SelectedItem;
                if( selectedItem != null ) {
                    employeesGrid.ScrollIntoView( selectedItem, policyOriginCodeColumn );
                }

            } else if( step == ProcessStepFlow.EmployeeInfoCoveredIndividualsStep ) {
                StepMode = StepModes.CoveredIndividuals;
                tabControl.SelectedItem = coveredIndividualsTab;
                object selectedItem = employeesGrid.SelectedItem;
                if( selectedItem != null ) {
                    employeesGrid.ScrollIntoView( selectedItem, coveredIndividualsColumn );
                }

            } else if(step == ProcessStepFlow.EmployeeInfoElectronicDeliveryStep ) {
                StepMode = StepModes.ElectronicDelivery;
                tabControl.SelectedItem = employeeEntryTab;
                object selectedItem = employeesGrid.SelectedItem;
                if( selectedItem != null ) {
                    employeesGrid.ScrollIntoView( selectedItem, emailAddressColumn );
                }
            } else {
                throw new NotImplementedException();
            }

            // Runs after every handled step, so the covered individual rows are rebuilt for the
            // tab that was just chosen.
            EmployeeUiShared.ResetCoveredIndividuals();
        }

        public void Validate() {
            // Checks every employee and then the company-level data.
            ValidationManager.Instance.ValidateAllEmployees(m_acaDoc.Company);
            ValidationManager.Instance.ValidateCompanyData(m_acaDoc.Company);
        }

        void runEmployeeSyncretize( AcaSupport.Prototypes.Employee employee ) {
            EntityDefManager.Instance.RunSyncretizeHandlers( employee );
        }

        public void SetFocus( EntityValidationError error ) {
            // Finds the employee view model for the error's entity. SingleOrDefault gives null
            // when nothing matches, which ends the method, and throws if two employees share the
            // EntityId.
            var errEmployee = ( from e in WindowVm.Employees
                                where e.Employee.EntityId == error.EntityId
                                select e ).SingleOrDefault();

            if( errEmployee == null ) {
                return;
            }

            // Switching the grid back to row selection before assigning SelectedEmployee keeps the
            // grid from staying in single-cell mode.
            setToRowSelectionMode();
            WindowVm.SelectedEmployee = errEmployee;

            // An error without a property name only switches to the covered individuals tab,
            // whatever its EntityName is.
            if( error.PropertyName == "") {
                // if there's no property name, then we just want to direct the wizard to the right tab.
                tabControl.SelectedItem = coveredIndividualsTab;
                return;
            }
            
            // Find the UI element that is associated with this validation error
            var uiElement = FindVisualChild.GetAllChildren( this ).OfType<FrameworkElement>().FirstOrDefault( c => {
                var tag = c.Tag;
                if( tag == null ) {
                    return false;
                }

                foreach( String entry in tag.ToString().Split( ';' ) ) {
                    var parts = entry.Split( '|' );
                    if( parts.Length == 0 ) {
                        return false;
                    }
                    if( parts[0] == "PROP" && parts[1] == error.PropertyName ) {
                        return true;
                    }
                }

                return false;
            } );
            if( uiElement != null ) {
                uiElement.Focus();
            }

            // Employee errors go to the entry tab, and any other entity name goes to the covered
            // individuals tab. The tab is chosen after the focus call.
            if( error.EntityName == "Employee" ) {
                tabControl.SelectedItem = employeeEntryTab;
            } else {
                tabControl.SelectedItem = coveredIndividualsTab;
            }
            
            setFocusColumn( errEmployee, error );
        }

        void setFocusColumn( EmployeeViewModel employee, EntityValidationError error ) {
            // Scrolls the employee row into view at the first bound column whose path equals the
            // error's property. If no column matches, the grid is not scrolled.
            foreach( GridViewBoundColumnBase c in employeesGrid.Columns.OfType<GridViewBoundColumnBase>() ) {
                if( c.GetColumnPath() == error.PropertyName ) {
                    employeesGrid.ScrollIntoView( employee, c );
                    return;
                }
            }
        }

        #endregion // IProcessStepUi Methods

        #region IEmployeeEditor Methods

        void AddCoveredIndividualLink_Click( Object sender, RoutedEventArgs e ) {
            AddCoveredIndividual();
        }

        void AddCoveredIndividualMenuItem_Click( Object sender, RoutedEventArgs e ) {
            AddCoveredIndividual();
        }

        public void AddEmployee() {
            finishAddEmployee( addEmployee() );
        }

        public void AddExistingEmployee( AcaSupport.Prototypes.Employee employee ) {
            finishAddEmployee( addExistingEmployee( (AcaSupport.F1095B.Y2015.Employee)employee ) );
        }

        private void finishAddEmployee(EmployeeViewModel employeeVm) {
            // Brings the new row into view, switches to the entry tab and focuses the SSN textbox,
            // so typing starts with the new employee's SSN.
            employeesGrid.ScrollIntoView( employeeVm ); ;
            tabControl.SelectedItem = employeeEntryTab;
            ssnTextbox.Focus();
        }

        private EmployeeViewModel addEmployee() {
            AcaSupport.F1095B.Y2015.Employee employee = new AcaSupport.F1095B.Y2015.Employee();

            // New employees get "US" as their country code unless the constructor already set one.
            if( String.IsNullOrEmpty( employee.CountryCode ) ) {
                employee.CountryCode = "US";
            }

            return addExistingEmployee(employee);
        }

        private EmployeeViewModel addExistingEmployee( AcaSupport.F1095B.Y2015.Employee employee ) {
            // With change tracking on, a new employee is marked Added. RemoveSelectedEmployee uses
            // that mark to delete it outright instead of marking it for correction.
            if( Entity.IsChangeTrackingEnabled ) {
                employee.AcdStatus = AcdStatus.Added;
            }

            // The entity goes into the company list first and its view model into WindowVm, so
            // both lists grow in the same order.
            WindowVm.CompanyVm.Company.Employees.Add(employee);

            var employeeVm = new EmployeeViewModel() {
                Employee = employee,
                HighlightedProperties = new ObservableCollection<String>(),
                CoveredIndividualCount = employee.CoveredIndividuals.Count,
                ValidationErrors = employee.PropertyValidationErrors
            };

            subscribeToEvents(employeeVm);

            WindowVm.Employees.Add( employeeVm );
            // The new employee becomes the selected employee before syncretizing and before its
            // covered individual behavior runs.
            WindowVm.SelectedEmployee = employeeVm;

            runEmployeeSyncretize( employeeVm.Employee );

            SessionEdits.AddEmployee(employeeVm.Employee);
            EmployeeUiShared.ApplySpecialCoveredIndividualBehavior( employeeVm, /*isNewCoveredIndividual:*/ true );

            // Reads CoveredIndividuals[0], so by this point the list must hold at least one entry,
            // after ApplySpecialCoveredIndividualBehavior has run; an empty list makes the index
            // fail.
            if( Entity.IsChangeTrackingEnabled ) {
                employeeVm.Employee.CoveredIndividuals[0].AcdStatus = AcdStatus.Added;
            }

            return employeeVm;
        }

        public void AddCoveredIndividual() {
            addCoveredIndividual();
        }

        private CoveredIndividualViewModel addCoveredIndividual() {
            // Needs WindowVm.SelectedEmployee to be set, since the new individual is added to that
            // employee.
            var coveredIndividual = new CoveredIndividual();
            if( Entity.IsChangeTrackingEnabled ) {
                coveredIndividual.AcdStatus = AcdStatus.Added;
            }

            // The entity is added to the employee, its view model to WindowVm.CoveredIndividuals,
            // and the new row is selected.
            WindowVm.SelectedEmployee.Employee.CoveredIndividuals.Add( coveredIndividual );

            var coveredIndividualVm = EmployeeUiShared.CreateCoveredIndividualVm( coveredIndividual );
            WindowVm.CoveredIndividuals.Add( coveredIndividualVm );
            WindowVm.SelectedCoveredIndividual = coveredIndividualVm;

            // The count on the view model is kept in step by hand. RemoveSelectedCoveredIndividual
            // decrements it when a row is physically removed.
            WindowVm.SelectedEmployee.CoveredIndividualCount++;
            WindowVm.HasCoveredIndividuals = true;
            // The new individual is validated first and then its employee, because employee
            // validation also covers that employee's individuals.
            ValidationManager.Instance.ValidateCoveredIndividualData( WindowVm.CompanyVm.Company, WindowVm.SelectedEmployee.Employee, coveredIndividual );
            ValidationManager.Instance.ValidateEmployeeData( m_acaDoc.Company, WindowVm.SelectedEmployee.Employee );
            return coveredIndividualVm;
        }

        public void AddMultipleCoveredIndividuals() {

            int numCopies = 0;

            AddMultipleCoveredIndividualsWindow win = new AddMultipleCoveredIndividualsWindow() {
                Owner = PreparerWindow.Instance
            };
            
            // numCopies is filled in by the dialog. A false result, such as a cancel, adds
            // nothing.
            bool result = win.ShowDialog( ref numCopies );
            if( !result ) {
                return;
            }

            CoveredIndividualViewModel firstCoveredIndividual = null;

            // Each pass adds one blank individual and selects it, so the last one added ends up
            // selected. The first one is kept so the grid can scroll to the start of the new rows.
            for( int n = 0; n < numCopies; n++ ) {
                var vm = addCoveredIndividual();
                if( n == 0 ) {
                    firstCoveredIndividual = vm;
                }
            }

            coveredIndividualsGrid.ScrollIntoView( firstCoveredIndividual );
            tabControl.SelectedItem = coveredIndividualsTab;
        }

        public void RemoveSelectedEmployee() {
            if( WindowVm.SelectedEmployee == null ) {
                return;
            }

            EmployeeViewModel originalSelection = WindowVm.SelectedEmployee;
            EmployeeViewModel nextSelection = null;

            // Cancels any open cell edit before the row is removed or marked.
            employeesGrid.CancelEdit();

            if( Entity.IsChangeTrackingEnabled && WindowVm.SelectedEmployee.Employee.AcdStatus != AcdStatus.Added ) {
                // If client wants change tracking logic, then when user wishes to delete the selected
                // employee, we need to track what was removed through export.  We can do this
                // by running a method that marks that employee to be exported with an edit ACD status 
                // of Deleted.

                // In addition, each covered individual that was associated with this employee should also
                // be marked with an edit ACD status of Deleted
                m_isResettingSelectedEmployee = true;
                EmployeeUiShared.RemoveEmployeeForCorrection( originalSelection.Employee );
                m_isResettingSelectedEmployee = false;

                // In the correction branch the employee stays in both lists, so the selection
                // stays on it.
                nextSelection = originalSelection;

            } else {
                // For example, with five employees, removing index 2 keeps index 2, which selects
                // the employee that moved up. Removing index 4 gives 4 >= 4, so the index becomes
                // 3, the new last employee. Removing the only employee gives -1, so nothing is
                // selected.
                int employeeIndex = WindowVm.Employees.IndexOf( originalSelection );

                WindowVm.Employees.Remove( originalSelection );
                var employees = WindowVm.CompanyVm.Company.Employees;
                employees.Remove( originalSelection.Employee );

                if( employeeIndex >= employees.Count ) {
                    employeeIndex -= 1;
                }

                if( employeeIndex >= 0 ) {
                    nextSelection = WindowVm.Employees[employeeIndex];
                } else {
                    nextSelection = null;
                }
            }

            // Remove any associated validation errors for this employee from the fixup task summary.
            AggregatedSummaryValidationErrors.Instance.RemoveAll( e => e.EntityId == originalSelection.Entity.EntityId );
            SessionEdits.RemoveEmployee( originalSelection.Employee );

            EmployeeUiShared.ResetCoveredIndividuals();

            // After a removal that empties the list, the old SelectedEmployee value is not
            // reassigned here.
            if( nextSelection != null ) {
                WindowVm.SelectedEmployee = nextSelection;
            }
        }

        public void RemoveSelectedCoveredIndividual() {
            if( WindowVm.SelectedCoveredIndividual == null ) {
                return;
            }

            // Rows already deleted during correction, or already in correction, are not handled
            // again.
            if( WindowVm.SelectedCoveredIndividual.CoveredIndividual.AcdStatus == AcdStatus.DeletedDuringCorrection ||
                WindowVm.SelectedCoveredIndividual.CoveredIndividual.AcdStatus == AcdStatus.InCorrectionde ) {
                return;
            }

            CoveredIndividualViewModel originalSelection = WindowVm.SelectedCoveredIndividual;

            // Remove any associated validation errors for this covered individual from the fixup task summary.
            AggregatedSummaryValidationErrors.Instance.RemoveAll( e => e.EntityId == originalSelection.Entity.EntityId );

            CoveredIndividualViewModel nextSelectedCoveredIndividual = null;

            coveredIndividualsGrid.CancelEdit();

            // This is a lazy query. It is evaluated by FindIndex before anything is removed, so
            // the index is the row's position among the visible rows.
            var visCoveredIndividuals = WindowVm.CoveredIndividuals.Where( i => i.CoveredIndividual.AcdStatus != AcdStatus.DeletedDuringCorrection && i.CoveredIndividual.AcdStatus != AcdStatus.InCorrectionde );
            var originalSelectedIndex = visCoveredIndividuals.FindIndex( i => i == originalSelection );

            // Individuals not marked Added under change tracking are only marked for correction
            // and stay in the list. Other individuals are removed from WindowVm and from the
            // employee.
            if( Entity.IsChangeTrackingEnabled && originalSelection.CoveredIndividual.AcdStatus != AcdStatus.Added ) {

                // If client wants change tracking logic, then when user wishes to delete the selected
                // covered individual, we need to track what was removed through export.  We can do this
                // by running a method that marks that covered individual to be exported with an edit ACD status 
                // of Deleted.
                EmployeeUiShared.RemoveCoveredIndividualForCorrection(originalSelection.CoveredIndividual);

                nextSelectedCoveredIndividual = originalSelection;
            } else {
                // The selection is cleared before the row is removed from the collection the grid
                // shows.
                WindowVm.SelectedCoveredIndividual = null;
                WindowVm.CoveredIndividuals.Remove( originalSelection );
                ( (Employee)WindowVm.SelectedEmployee.Employee ).CoveredIndividuals.Remove( originalSelection.CoveredIndividual );

                WindowVm.SelectedEmployee.CoveredIndividualCount--;
                if( WindowVm.SelectedEmployee.CoveredIndividualCount == 0) {
                    WindowVm.HasCoveredIndividuals = false;
                }

                // Picks the row now at the same index, or the last row if the removed row was at
                // the end. This first guess counts all rows, including hidden ones.
                if( originalSelectedIndex < WindowVm.CoveredIndividuals.Count ) {
                    nextSelectedCoveredIndividual = WindowVm.CoveredIndividuals[originalSelectedIndex];

                } else if( WindowVm.CoveredIndividuals.Count > 0 ) {
                    nextSelectedCoveredIndividual = WindowVm.CoveredIndividuals[WindowVm.CoveredIndividuals.Count - 1];

                }
            }

            // The visible rows are recomputed after the change, and the final choice uses visible
            // positions. For example, with visible A, B, C, removing B (index 1) selects C, and
            // removing C (index 2) finds only two rows left, so it selects B.
            visCoveredIndividuals = WindowVm.CoveredIndividuals.Where( i => i.CoveredIndividual.AcdStatus != AcdStatus.DeletedDuringCorrection && i.CoveredIndividual.AcdStatus != AcdStatus.InCorrectionde );

            int visCICount = visCoveredIndividuals.Count();
            if( ( originalSelectedIndex > -1 ) && ( originalSelectedIndex < visCICount ) ) {
                nextSelectedCoveredIndividual = visCoveredIndividuals.ElementAt(originalSelectedIndex);
            } else if( visCICount > 0 ) {
                nextSelectedCoveredIndividual = visCoveredIndividuals.ElementAt(visCICount - 1);
            }
            
            // This runs whether a covered individual was added, modified or removed since it affects the 
            // whole employee.
            ValidationManager.Instance.ValidateAllCoveredIndividuals( m_acaDoc.Company, WindowVm.SelectedEmployee.Employee );

            // The new row is selected only if it is still in WindowVm.CoveredIndividuals.
            if( nextSelectedCoveredIndividual != null && WindowVm.CoveredIndividuals.IndexOf( nextSelectedCoveredIndividual ) > -1 ) {
                WindowVm.SelectedCoveredIndividual = nextSelectedCoveredIndividual;
            }

            // The rows are rebuilt without losing the grid's scroll position. The argument tells
            // the reset whether a row is to stay selected.
            EmployeeUiShared.PerformActionWhilePreservingScrollViewerOffsets( coveredIndividualsGrid, () => {
                EmployeeUiShared.ResetCoveredIndividuals( nextSelectedCoveredIndividual != null );
            } );
        }

        public enum StepModes {
            ContactInfo,
            PolicyOriginCode,
            CoveredIndividuals,
            ElectronicDelivery,
            CoverageProvider
        }

        /// <summary>
        /// Write-only. Each mode sets the highlight category of the matching column group, and a
        /// value outside the enum throws.
        /// </summary>
        public StepModes StepMode {
            set {
                switch( value ) {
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

        void setHighlights(String columnCategory) {
            List<String> properties = new List<String>();

            // Each supported column type exposes ColumnCategory and a binding path. For a matching
            // column the last path segment is collected, so "Employee.Ssn" gives "Ssn", and a path
            // with no dot is kept whole. Columns of other types keep category "" and are never
            // collected.
            Action<RadGridView> processColumns = (grid) => {
                foreach( Telerik.Windows.Controls.GridViewColumn c in grid.Columns ) {
                    String category = "";
                    String path = "";

                    if( c is MyGridViewCheckBoxColumn ) {
                        var column = (MyGridViewCheckBoxColumn)c;
                        category = column.ColumnCategory;
                        path = column.DataMemberBinding.Path.Path;
                    } else if( c is MyGridViewComboBoxColumn ) {
                        var column = (MyGridViewComboBoxColumn)c;
                        category = column.ColumnCategory;
                        path = column.DataMemberBinding.Path.Path;
                    } else if( c is MyGridViewDataColumn ) {
                        var column = (MyGridViewDataColumn)c;
                        category = column.ColumnCategory;
                        path = column.DataMemberBinding.Path.Path;
                    } else if( c is MyGridViewDataColumn2 ) {
                        var column = (MyGridViewDataColumn2)c;
                        category = column.ColumnCategory;
                        path = column.DataMemberBinding.Path.Path;
                    } else if( c is SsnDataColumn ) {
                        var column = (SsnDataColumn)c;
                        category = column.ColumnCategory;
                        path = column.DataMemberBinding.Path.Path;
                    } else if( c is ZipCodeDataColumn ) {
                        var column = (ZipCodeDataColumn)c;
                        category = column.ColumnCategory;
                        path = column.DataMemberBinding.Path.Path;
                    } else if( c is EmpShareDataColumn ) {
                        var column = (EmpShareDataColumn)c;
                        category = column.ColumnCategory;
                        path = column.DataMemberBinding.Path.Path;
                    }

                    if( category == columnCategory ) {
                        var lastDotIndex = path.LastIndexOf( '.' );
                        properties.Add( path.Substring( lastDotIndex + 1 ) );
                    }
                }
            };

            // Only the employee grid's columns are read. The covered individuals grid does not
            // feed the highlights.
            processColumns(employeesGrid);

            // Each employee's highlighted set is replaced, not merged, so the previous step's
            // highlights disappear.
            foreach( var employee in WindowVm.Employees ) {
                employee.HighlightedProperties.Clear();

                foreach( String property in properties ) {
                    employee.HighlightedProperties.Add( property );
                }
            }
        }

        #endregion // IEmployeeEditor Methods

        #region IEmployeeEditor Event Handlers

        void TabControl_TabChanged( Object sender, System.Windows.Controls.SelectionChangedEventArgs e ) {
            // Programmatic selection changes, during setSelectedEmployee or a correction removal,
            // skip validation and the reset.
            if( m_isResettingSelectedEmployee ) {
                return;
            }

            var tabControl = (TabControl)sender;
            // The selected employee is validated on every tab change, before the editing flag is
            // updated.
            validateSelectedEmployee();
            
            // This turns the flag on and off, causing various parts of the UI 
            // to register when the covered individuals tab has been opened.
            WindowVm.IsCoveredIndividualsEditingAvailable = tabControl.SelectedItem == coveredIndividualsTab;
            EmployeeUiShared.ResetCoveredIndividuals();
        }

        void AddEmployeeButton_Click( Object sender, RoutedEventArgs e ) {
            AddEmployee();
        }

        void RemoveEmployeeButton_Click( Object sender, RoutedEventArgs e ) {
            RemoveSelectedEmployee();
        }

        void AddCoveredIndividualButton_Click( Object sender, RoutedEventArgs e ) {
            AddCoveredIndividual();
        }

        void RemoveSelectedCoveredIndividualButton_Click( Object sender, RoutedEventArgs e ) {
            RemoveSelectedCoveredIndividual();
        }

        #endregion // IEmployeeEditor Event Handlers

        #region IndividualsDataGrid Event Handlers

        void employeesGrid_SelectedCellsChanged( Object sender, GridViewSelectedCellsChangedEventArgs e ) {

            // Clicking a column header selects cells too, so while the column manager is selecting
            // a column this handler must not treat it as a row change.
            if( EmployeeGridColumnManager.Selector.IsSelectingColumn ) {
                return;
            }

            if( m_isResettingSelectionUnit ) {
                return;
            }

            if( m_isResettingSelectedEmployee ) {
                return;
            }

            // Choosing a row clears any column selection and the window's column-selected state.
            EmployeeGridColumnManager.Selector.SelectedColumns.Clear();
            WindowVm.IsColumnSelected = false;

            EmployeeViewModel newEmployee = null;
            EmployeeViewModel oldEmployee = null;
            // Only the first removed and first added cells are read. Each cell's Item is the
            // EmployeeViewModel of its row.
            if( e.RemovedCells.Count > 0 && e.RemovedCells[0] != null ) {
                oldEmployee = (EmployeeViewModel)e.RemovedCells[0].Item;
            }
            if( e.AddedCells.Count > 0 ) {
                newEmployee = (EmployeeViewModel)e.AddedCells[0].Item;
            }

            // The employee being left is syncretized only if it is still in the list, is not the
            // new row, is not the employee left during the previous change, and is not marked
            // deleted during correction.
            if( 
                oldEmployee != null && 
                WindowVm.Employees.Contains( oldEmployee ) && // This may not be true when employees are deleted
                oldEmployee != newEmployee && 
                oldEmployee != m_previouslySelectedEmployee && // This should prevent the grid from being selected multiple times
                oldEmployee.Employee.AcdStatus != AcdStatus.DeletedDuringCorrection
            ) {
                runEmployeeSyncretize( oldEmployee.Employee );
            }

            // There is weird behavior that makes the grid sometimes go into single-cell
            // selection mode instead of row selection mode without this code.
            m_previouslySelectedEmployee = oldEmployee;

            // The flag keeps the SelectedEmployee assignments below from coming back into this
            // handler.
            m_isResettingSelectedEmployee = true;
            // When the grid had to be switched back to row mode, SelectedEmployee is cleared
            // first, so the next assignment is a change from null even if newEmployee is the
            // employee already selected.
            if( !setToRowSelectionMode() ) {
                WindowVm.SelectedEmployee = null;
            }
            WindowVm.SelectedEmployee = newEmployee;

            // Force a refresh so that the IsFocusable properties are updated correctly
            employeeEntryTab.DataContext = null;
            employeeEntryTab.DataContext = this;

            m_isResettingSelectedEmployee = false;
            
            EmployeeUiShared.ResetCoveredIndividuals();
            EmployeeGridColumnManager.EvaluateEditMenus();
        }

        Boolean setToRowSelectionMode() {
            Boolean isRowSelectionModeEnabled = true;

            // Row mode here means Mixed units with Single selection. Anything else is switched
            // back, and false reports that a switch happened.
            if( employeesGrid.SelectionUnit != GridViewSelectionUnit.Mixed || employeesGrid.SelectionMode != System.Windows.Controls.SelectionMode.Single ) {
                // Causes a grid selection event to get fired
                m_isResettingSelectionUnit = true;
                employeesGrid.SelectionUnit = GridViewSelectionUnit.Mixed;
                employeesGrid.SelectionMode = System.Windows.Controls.SelectionMode.Single;
                m_isResettingSelectionUnit = false;

                isRowSelectionModeEnabled = false;
            } 

            return isRowSelectionModeEnabled;
        }
        
        /// <summary>
        /// Records which property of the selected employee is being edited, using the cell's
        /// binding path. Any column selection in the covered individuals grid is cleared.
        /// </summary>
        void employeesGrid_BeginningEdit( Object sender, GridViewBeginningEditRoutedEventArgs e ) {
            setToRowSelectionMode();
            var columnName = e.Cell.DataColumn.DataMemberBinding.Path.Path;
            setEditingProperty( columnName );

            // Deselect any covered individuals that are selected
            CoveredIndividualGridColumnManager.Selector.SelectedColumns.Clear();
        }

        void setEditingProperty( String propertyName ) {
            // Clears the property on every employee first, so at most one employee has a non-empty
            // EditingProperty.
            clearEditingProperty();
            
            // Keeps only the last path segment, so "Employee.FirstName" becomes "FirstName".
            var lastDotIndex = propertyName.LastIndexOf( '.' );
            propertyName = propertyName.Substring( lastDotIndex + 1 );
            
            if( WindowVm.SelectedEmployee != null ) {
                WindowVm.SelectedEmployee.EditingProperty = propertyName;
            }
        }

        void clearEditingProperty() {
            // Materialized with ToList before changing the view models, so the Where query is not
            // read while its items are being changed.
            WindowVm.Employees.Where(evm => !String.IsNullOrEmpty(evm.EditingProperty)).ToList().ForEach(evm => evm.EditingProperty = "");
        }

        void employeesGrid_CellEditEnded( Object sender, GridViewCellEditEndedEventArgs e ) {
            clearEditingProperty();
        }
    

        void sort( String propertyName, Dictionary<String, Boolean> sortDirections ) {
            var isAscending = true;

            // Determine the sort direction
            if( m_employeeSortDirections.ContainsKey( propertyName ) ) {
                isAscending = !m_employeeSortDirections[propertyName];
            }
            m_employeeSortDirections[propertyName] = isAscending;

            var sortedEmployeeVms = WindowVm.Employees.ToList();
            sortedEmployeeVms.Sort( (x, y) => {

                // Special case for sorting the covered individual count column
                if( propertyName == "CoveredIndividualCount" ) {
                    if( isAscending ) {
                        return x.CoveredIndividualCount.CompareTo(y.CoveredIndividualCount);
                    }
                    return -x.CoveredIndividualCount.CompareTo( y.CoveredIndividualCount );
                }

                // Special case for sorting the covered individual visible count column
                if( propertyName == "CoveredIndividualVisibleCount" ) {
                    if( isAscending ) {
                        return x.CoveredIndividualVisibleCount.CompareTo(y.CoveredIndividualVisibleCount);
                    }
                    return -x.CoveredIndividualVisibleCount.CompareTo(y.CoveredIndividualVisibleCount);
                }

                // Any other property is read as a string and compared with String.Compare, where a
                // null value sorts before any non-null value. Descending order negates the result.
                var xVal = x.Entity.Get<string>( propertyName, /*throwOnUnregisteredProperty:*/ true );
                var yVal = y.Entity.Get<string>( propertyName, /*throwOnUnregisteredProperty:*/ true );

                if( isAscending ) {
                    return String.Compare( xVal, yVal );
                } else {
                    return -String.Compare( xVal, yVal );
                }
            } );

            // WindowVm.Employees is refilled in place, so bindings to that collection stay
            // attached.
            WindowVm.Employees.Clear();

            foreach( var evm in sortedEmployeeVms ) {
                WindowVm.Employees.Add( evm );
            }

            // The company's employee list is rebuilt in the same order, so the document follows
            // the order shown in the grid.
            var company = WindowVm.CompanyVm.Company;
            company.Employees.Clear();

            foreach( var evm in sortedEmployeeVms ) {
                company.Employees.Add( evm.Employee );
            }
        }

        #endregion // IndividualsDataGrid Event Handlers

        #region EmployeeGridColumnManager.xaml.cs Event Handlers

        void EmployeeColumnCut_Click( Object sender, RoutedEventArgs e ) {
            employeeColumnCut();
        }

        void employeeColumnCut() {
            // Copies the column to the clipboard before clearing it.
            employeeColumnCopy();

            // Needs at least one selected column and uses the first one.
            var property = ((GridViewBoundColumnBase)EmployeeGridColumnManager.Selector.SelectedColumns[0]).GetColumnPath();

            var grid = (RadGridView)EmployeeGridColumnManager.Selector.SelectedColumns[0].DataControl;
            // Blanks the property for every grid row not deleted during correction and validates
            // each employee. Syncretize handlers are not run here.
            foreach( EmployeeViewModel evm in grid.Items ) {
                if( evm.Entity.AcdStatus != AcdStatus.DeletedDuringCorrection ) {
                    evm.Entity.Set( property, "" );
                    ValidationManager.Instance.ValidateEmployeeData( m_acaDoc.Company, evm.Employee);
                }
            }
        }

        void employeeColumnCopy() {
            var property = ((GridViewBoundColumnBase)EmployeeGridColumnManager.Selector.SelectedColumns[0]).GetColumnPath();

            RadGridView grid = (RadGridView)EmployeeGridColumnManager.Selector.SelectedColumns[0].DataControl;

            StringBuilder sb = new StringBuilder();
            foreach( EmployeeViewModel evm in grid.Items ) {
                // One line per grid item not removed during correction, in grid order, so a later
                // column paste, which skips those rows too, lines up row for row.
                if( evm.Entity.AcdStatus == AcdStatus.DeletedDuringCorrection ) { continue; }
                // A null value writes an empty line. AppendLine also ends the last row with a
                // newline, so copying three rows gives four lines when split, the last one empty.
                sb.AppendLine( evm.Entity.Get( property )?.ToString() );
            }

            Clipboard.SetDataObject( sb.ToString() );
        }

        void EmployeeColumnCopy_Click( Object sender, RoutedEventArgs e ) {
            employeeColumnCopy();
        }

        void EmployeeColumnPaste_Click( Object sender, RoutedEventArgs e ) {
            employeeColumnPaste();
        }

        void employeeColumnPaste() {
            var property = ( (GridViewBoundColumnBase)EmployeeGridColumnManager.Selector.SelectedColumns[0] ).GetColumnPath();

            var grid = (RadGridView)EmployeeGridColumnManager.Selector.SelectedColumns[0].DataControl;

            // Line breaks of "\r\n" or "\n" both become single splits. For example, "a\r\nb\r\n"
            // gives "a", "b", "".
            List<String> lines = Clipboard.GetText().Replace( "\r", "" ).Split( '\n' ).ToList();
            if( lines.Count == 0 ) {
                return;
            }

            int i = 0;
            // Lines are used in order, and each row not deleted during correction takes one. Rows
            // left over once the lines run out are set to "". For example, two lines pasted into
            // four rows give a, b, "", "".
            foreach( EmployeeViewModel evm in grid.Items ) {
                if( evm.Entity.AcdStatus != AcdStatus.DeletedDuringCorrection ) {
                    if( i >= lines.Count ) {
                        EmployeeUiShared.SetEmployeeProperty( evm, property, "" );
                    } else {
                        EmployeeUiShared.SetEmployeeProperty( evm, property, lines[i++] );
                    }

                    // After each pasted value, the employee's syncretize handlers run and the
                    // employee is validated.
                    EntityDefManager.Instance.RunSyncretizeHandlers( evm.Employee );
                    ValidationManager.Instance.ValidateEmployeeData( m_acaDoc.Company, evm.Employee );
                }
            }
        }

        void EmployeeColumnFind_Click( Object sender, RoutedEventArgs e ) {
            columnFind();
        }

        void columnFind() {
            // Only one find dialog is opened at a time. A second request while one is open does
            // nothing.
            if( m_findDialog != null ) {
                return;
            }

            FindDialog dlg = new FindDialog {
                Owner = PreparerWindow.Instance
            };
            // Clearing the field when the dialog closes lets the next request open a new one.
            dlg.Closed += ( s, e2 ) => { m_findDialog = null; };
            m_findDialog = dlg;
            // The dialog is modeless and calls back into findText and replaceText. Replace All is
            // turned off in this find-only mode.
            dlg.Show( /*replaceAllEnabled:*/ false, findText, replaceText );
        }

        void replaceText( String findText, String replaceText, Boolean matchCase, Boolean matchEntireCellContents, Boolean isReplaceAllSelected ) {
            // Null from the dialog is treated as empty text.
            findText = findText ?? "";
            replaceText = replaceText ?? "";

            // Replace All rewrites the first selected column for every employee in the list not
            // removed during correction. A single replace only changes the cell found last, and
            // does nothing until a find has succeeded.
            if( isReplaceAllSelected ) {
                if( EmployeeGridColumnManager.Selector.SelectedColumns.Count == 0 ) {
                    return;
                }

                // Replace All also becomes the last search column, so a following find-next
                // searches the same column.
                m_lastSearchColumn = EmployeeGridColumnManager.Selector.SelectedColumns[0];
                var property = m_lastSearchColumn.GetColumnPath();

                foreach( var evm in WindowVm.Employees ) {
                    if( evm.Entity.AcdStatus == AcdStatus.DeletedDuringCorrection ) { continue; }
                    // Rows are processed in WindowVm.Employees order, and every eligible row is
                    // written back even when nothing in it changed.
                    var value = evm.Entity.Get<string>( property, true );
                    evm.Entity.Set( property, executeReplace( value, findText, replaceText, matchCase, matchEntireCellContents ) );
                }
            } else {
                if( m_lastSearchColumn == null ) {
                    return;
                }
                if( m_lastFoundEntity == null ) {
                    return;
                }

                var property = m_lastSearchColumn.GetColumnPath();
                // The last found cell is replaced using the current dialog options. If the cell no
                // longer matches, executeReplace returns its value unchanged.
                var value = m_lastFoundEntity.Get<string>( property, true );
                m_lastFoundEntity.Set( property, executeReplace( value, findText, replaceText, matchCase, matchEntireCellContents ) );
            }
        }

        string executeReplace( string value, string findText, string replaceText, bool matchCase, bool matchEntireCellContents ) {
            // In whole-cell mode the entire value is replaced only on an exact match, or on a
            // match ignoring case under the current culture. Otherwise the value comes back
            // unchanged.
            if( matchEntireCellContents ) {
                if( matchCase ) {
                    if( findText == value ) {
                        return replaceText;
                    }
                    return value;
                } else {
                    if( String.Equals(findText, value, StringComparison.CurrentCultureIgnoreCase) ) {
                        return replaceText;
                    }
                    return value;
                }
            } else {
                // A null or empty value, or empty find text, is returned as is. This also avoids
                // running Replace with an empty pattern.
                if( String.IsNullOrEmpty( value ) || findText.Length == 0 ) {
                    return value;
                }
                if( matchCase ) {
                    // Case-sensitive replacement uses String.Replace, so every occurrence is
                    // replaced.
                    return value.Replace( findText, replaceText );

                } else {
                    // The escaped pattern matches the find text literally, and doubling "$" keeps
                    // the replacement text literal. For example, "Main St" with find "st" and
                    // replacement "Street", ignoring case, becomes "Main Street".
                    return Regex.Replace( value, Regex.Escape( findText ), replaceText.Replace( "$", "$$" ), RegexOptions.IgnoreCase );
                }
            }
        }

        void findText( String findText, Boolean matchCase, Boolean matchEntireCellContents ) {

            // Selecting a different column restarts the search from the top of that column.
            // Otherwise "find next" continues in the column searched last.
            if( EmployeeGridColumnManager.Selector.SelectedColumns.Count != 0 &&
                EmployeeGridColumnManager.Selector.SelectedColumns[0] != m_lastSearchColumn ) {
                m_lastSearchColumn = EmployeeGridColumnManager.Selector.SelectedColumns[0];
                m_lastFoundEntity = null;
            }
            if( m_lastSearchColumn == null ) {
                return;
            }

            // startIndex stays -1 when there is no previous match, so the search starts at row 0.
            int startIndex = -1;
            var property = m_lastSearchColumn.GetColumnPath();
            // Search again
            if( m_lastFoundEntity != null ) {
                // If the last match is no longer in the list, the lookup gives null, IndexOf gives
                // -1, and the search starts at row 0.
                var evm = WindowVm.Employees.Where(vm => vm.Entity == m_lastFoundEntity).SingleOrDefault();

                startIndex = WindowVm.Employees.IndexOf(evm);
            }
            // Starts one row after the last match, wrapping to 0 after the final row.
            startIndex += 1;
            if( startIndex >= WindowVm.Employees.Count ) {
                startIndex = 0;
            }

            // Visits each row once, from the start index to the end and then from 0 up to the
            // start. For example, with five employees and the last match at index 3, the order is
            // 4, 0, 1, 2, 3.
            var indices = Enumerable.Range(startIndex, WindowVm.Employees.Count - startIndex);
            var indicesList = indices.ToList();
            if( startIndex > 0 ) { 
                indicesList.AddRange(Enumerable.Range(0, startIndex));
            }

            foreach( int index in indicesList ) {
                var evm = WindowVm.Employees[index];
                var value = evm.Entity.Get<string>( property, true );
                if( getIsSearchMatch( value, findText, matchCase, matchEntireCellContents ) ) {
                    // A match becomes the next search start and the replace target, gets selected,
                    // and has its cell opened for editing.
                    m_lastFoundEntity = evm.Entity;

                    // Selecting through setSelectedEmployee keeps the selection handler from
                    // syncretizing the employee that was selected before.
                    setSelectedEmployee( evm );

                    var grid = (RadGridView)m_lastSearchColumn.DataControl;
                    grid.CurrentCellInfo = new GridViewCellInfo( evm, m_lastSearchColumn );
                    grid.BeginEdit();

                    break;
                } 
            }
        }

        Boolean getIsSearchMatch( string value, string text, bool matchCase, bool matchEntireCellContents ) {
            // Whole-cell matching compares exactly or ignores case under the current culture. A
            // null cell therefore matches neither mode for non-null text.
            if( matchEntireCellContents ) {
                if( matchCase ) {
                    return text == value;
                } else {
                    return String.Equals(text, value, StringComparison.CurrentCultureIgnoreCase);
                }
            } else {
                // Partial matching skips null cells. Empty search text is contained in every
                // string, so it matches any non-null cell.
                if( value == null ) {
                    return false;
                }
                if( matchCase ) {
                    return value.Contains( text );
                } else {
                    // Ignoring case here means lowercasing both strings under the current culture
                    // before the Contains test.
                    return value.ToLower().Contains( text.ToLower() );
                }
            }
        }

        void EmployeeColumnSort_Click( Object sender, RoutedEventArgs e ) {
            employeeColumnSort();
        }

        void employeeColumnSort() {
            // Sorts by the first selected column's path.
            var property = ((GridViewBoundColumnBase)EmployeeGridColumnManager.Selector.SelectedColumns[0]).GetColumnPath();
            sort( property, m_employeeSortDirections );
        }

        void EmployeeColumnImportCsvFile_Click( Object sender, RoutedEventArgs e ) {
            columnImportCsvFile();
        }

        void columnImportCsvFile() {
            OpenFileDialog selectFileDlg = new OpenFileDialog();
            selectFileDlg.Filter = "All Files|*.*";
            selectFileDlg.Title = "Select Import File";

            bool? result = selectFileDlg.ShowDialog(PreparerWindow.Instance);
            if( result != true ) {
                return;
            }

            try {
                // All lines are read before the column is looked up, and every exception in the
                // import is shown as an error message instead of being thrown.
                var lines = System.IO.File.ReadAllLines( selectFileDlg.FileName );

                var property = ((GridViewBoundColumnBase)EmployeeGridColumnManager.Selector.SelectedColumns[0]).GetColumnPath();

                Dictionary<EmployeeViewModel, String> valuesToSet = new Dictionary<EmployeeViewModel, String>();
                Dictionary<String, String> notFoundSsnsAndNames = new Dictionary<String, String>();
                bool firstSsnFound = true;

                foreach( var line in lines ) {
                    // Each line is split on commas. Lines with fewer than two fields are skipped,
                    // field 0 is the SSN, field 1 is the value, and further fields are ignored.
                    var split = line.Split( ',' );
                    if( split.Length < 2 ) {
                        continue;
                    }

                    var ssn = split[0].Replace( "-", "" );
                    // SSNs are compared with dashes removed on both sides, so "123-45-6789"
                    // matches "123456789". SingleOrDefault throws if two employees share an SSN,
                    // and the catch below reports that.
                    var evm = WindowVm.Employees.Where(vm => (vm.Employee as Employee).Ssn != null && (vm.Employee as Employee).Ssn.Replace( "-", "" ) == ssn ).SingleOrDefault();
                        
                    if( evm == null ) {
                        // Unmatched SSNs are reported only after the first match. Lines before it,
                        // such as a header line, are dropped silently. The name map keeps the last
                        // value per SSN.
                        if( !firstSsnFound ) {
                            notFoundSsnsAndNames[ssn] = split[1];
                        }

                    } else {
                        // A later line for the same employee overwrites an earlier value.
                        valuesToSet[evm] = split[1];

                        firstSsnFound = false;
                    }
                }

                // Unmatched SSNs are listed in a dialog. Unless it returns true, nothing is
                // written and the import stops.
                if( notFoundSsnsAndNames.Count > 0 ) {
                    ImportCsvFileErrorsWindow win = new ImportCsvFileErrorsWindow(){ Owner = PreparerWindow.Instance};
                    if( win.ShowDialog( notFoundSsnsAndNames ) != true ) {
                        return;
                    }
                }

                // Values are applied only after the whole file has been read, each followed by
                // syncretize and validation.
                foreach( var kvp in valuesToSet ) {
                    EmployeeUiShared.SetEmployeeProperty( kvp.Key, property, kvp.Value );
                    EntityDefManager.Instance.RunSyncretizeHandlers( kvp.Key.Employee as Employee );
                    ValidationManager.Instance.ValidateEmployeeData( WindowVm.CompanyVm.Company, kvp.Key.Employee as Employee );
                }
            } catch( Exception ex ) {
                MessageBox.Show( ex.Message, "Import File", MessageBoxButton.OK, MessageBoxImage.Error );
            }
        }

        void EmployeeColumnContextMenu_ContextMenuOpening( Object sender, ContextMenuEventArgs e ) {
            var lbl = sender as System.Windows.Controls.Label;
            // A menu opened from anything other than a Label is suppressed.
            if( lbl == null ) {
                e.Handled = true;
                return;
            }

            // The column manager decides whether the menu opens for this header cell, and false
            // suppresses it.
            if( !EmployeeGridColumnManager.OnContextMenuOpening((GridViewHeaderCell)lbl.Parent, lbl.ContextMenu, lbl.Content.ToString()) ) {
                e.Handled = true;
            }
        }

        void EmployeeColumnFindAndReplace_Click( Object sender, RoutedEventArgs e ) {
            columnFindAndReplace();
        }

        void columnFindAndReplace() {
            if( m_findDialog != null ) {
                return;
            }

            FindDialog dlg = new FindDialog {
                Owner = PreparerWindow.Instance
            };
            dlg.Closed += ( s, e2 ) => { m_findDialog = null; };
            m_findDialog = dlg;
            dlg.Show( /*replaceAllEnabled:*/ true, findText, replaceText );
        }

        #endregion // EmployeeGridColumnManager.xaml.cs Event Handlers

        #region EditingActions

        public void HandleControlKey( Key key ) {

            // Shortcuts act only when a grid cell has keyboard focus (the exact type GridViewCell)
            // or a column is selected in either grid.
            if( Keyboard.FocusedElement.GetType() != typeof(GridViewCell) && 
                EmployeeGridColumnManager.Selector.SelectedColumns.Count == 0 && 
                CoveredIndividualGridColumnManager.Selector.SelectedColumns.Count == 0 ) {
                return;
            }

            switch( key ) {
                case Key.C:
                    Copy();
                    break;
                case Key.V:
                    Paste();
                    break;
                case Key.X:
                    Cut();
                    break;
            }
        }

        void EmployeeRowCut_Click( Object sender, RoutedEventArgs e ) {
            employeeRowCut();
        }

        void employeeRowCut() {

            var employee = (Employee)((EmployeeViewModel)employeesGrid.SelectedItem).Employee;
            if(employee == null) {
                return;
            }

            // Rows deleted during correction cannot be cut.
            if(employee.AcdStatus == AcdStatus.DeletedDuringCorrection ) { 
                return; 
            }

            // The row is copied first. Then the employee's covered individuals are cleared along
            // with its own data.
            employeeRowCopy();

            employee.CoveredIndividuals.Clear();
            employee.ClearData();
        }

        void EmployeeRowCopy_Click( Object sender, RoutedEventArgs e ) {
            employeeRowCopy();
        }

        void employeeRowCopy() {

            var employee = ((EmployeeViewModel)employeesGrid.SelectedItem).Entity;
            if( employee == null ) {
                return;
            }

            StringBuilder sb = new StringBuilder();

            // The flag skips only the first column in the grid.
            Boolean firstColumn = false;
            foreach( var column in employeesGrid.Columns ) {
                if( !firstColumn ) {
                    // ignore the first column, which is the marker
                    firstColumn = true;
                    continue;
                }

                String path = ((GridViewBoundColumnBase)column).GetColumnPath();
                var val = employee.Get( path );
                // Null values are written as empty cells. Each value is followed by a tab, so
                // three data columns give "a\tb\tc\t".
                if( val == null ) {
                    val = "";
                }
                sb.Append( val );
                sb.Append( '\t' );
            }

            Clipboard.SetDataObject( sb.ToString() );
        }

        void EmployeeRowPaste_Click( Object sender, RoutedEventArgs e ) {
            employeeRowPaste();
        }

        void employeeRowPaste() {

            var employee = ( (EmployeeViewModel)employeesGrid.SelectedItem ).Entity;
            if(employee == null ) {
                return;
            }

            if(employee.AcdStatus == AcdStatus.DeletedDuringCorrection ) {
                return;
            }

            // Split on tabs. A copied row ends with a tab, so its cells are followed by one extra
            // empty cell.
            var cells = Clipboard.GetText().Split( '\t' ).ToList();
            if( cells.Count == 0 ) {
                return;
            }

            int i = 0;
            Boolean firstColumn = false;
            foreach( var column in employeesGrid.Columns ) {
                if( !firstColumn ) {
                    // ignore the first column, which is the marker
                    firstColumn = true;
                    continue;
                }

                // Cells are assigned to the columns after the first, in order. Pasting stops when
                // the cells run out, and extra cells are ignored.
                if( i >= cells.Count ) {
                    return;
                }

                string path = ( (GridViewBoundColumnBase)column ).GetColumnPath();
                employee.Set( path, cells[i++] );
            }
        }

        void EmployeeRowDelete_Click( Object sender, RoutedEventArgs e ) {
            RemoveSelectedEmployee();
        }

        void EmployeeRowInsert_Click( Object sender, RoutedEventArgs e ) {
            AddEmployee();
        }

        public void Cut() {

            // An employee column selection comes first, then a covered individual column
            // selection, then selected covered individual rows. With none of these, nothing
            // happens.
            if( EmployeeGridColumnManager.Selector.SelectedColumns.Count > 0 ) {
                employeeColumnCut();
            } else if( CoveredIndividualGridColumnManager.Selector.SelectedColumns.Count > 0 ) {
                coveredIndividualColumnCut();
            } else if( coveredIndividualsGrid.SelectedItems.Count > 0 ) {
                coveredIndividualRowCut();
            }
        }

        public void Copy() {
            if( EmployeeGridColumnManager.Selector.SelectedColumns.Count > 0 ) {
                employeeColumnCopy();
            } else if( CoveredIndividualGridColumnManager.Selector.SelectedColumns.Count > 0 ) {
                coveredIndividualColumnCopy();
            } else if( coveredIndividualsGrid.SelectedItems.Count > 0 ) {
                coveredIndividualRowCopy();
            }
        }

        public void Paste() {
            if( EmployeeGridColumnManager.Selector.SelectedColumns.Count > 0 ) {
                employeeColumnPaste();
            } else if( CoveredIndividualGridColumnManager.Selector.SelectedColumns.Count > 0 ) {
                coveredIndividualColumnPaste();
            } else if( coveredIndividualsGrid.SelectedItems.Count > 0 ) {
                coveredIndividualRowPaste();
            }
        }

        public void Find() {
            // Only supports columns now
            if( EmployeeGridColumnManager.Selector.SelectedColumns.Count > 0 ) {
                columnFind();
            }
        }

        public void FindAndReplace() {
            // Only supports columns now
            if( EmployeeGridColumnManager.Selector.SelectedColumns.Count > 0 ) {
                columnFindAndReplace();
            }
        }

        public void Sort() {
            // Only supports columns now
            if( EmployeeGridColumnManager.Selector.SelectedColumns.Count > 0 ) {
                employeeColumnSort();
            }
        }

        public void ImportCsvFile() {
            // Only supports columns now
            columnImportCsvFile();
        }

        #endregion // EditingActions

        #region EmployeeRowContextMenu.xaml.cs Event Handlers

        void EmployeeRowContextMenu_Opened( Object sender, RoutedEventArgs e ) {
            // The context menu sits on a row-number presenter. Walking up from it through its cell
            // and row reaches the employee view model, which is then selected without triggering
            // the selection handler.
            var grid = ((System.Windows.Controls.ContextMenu)sender).PlacementTarget;
            var row = (GridViewCell)((RowNumberPresenter)grid).Parent;
            var obj = (RadRowItem)row.ParentRow;
            var item = obj.Item;
            var evm = (EmployeeViewModel)item;
            setSelectedEmployee( evm );
        }

        #endregion // EmployeeRowContextMenu.xaml.cs Event Handlers

        #region CoveredIndividualGridColumnManager.xaml.cs Event Handlers

        void CoveredIndividualColumnCopy_Click( Object sender, RoutedEventArgs e ) {
            coveredIndividualColumnCopy();
        }

        void coveredIndividualColumnCopy() {
            var property = ( (GridViewBoundColumnBase)CoveredIndividualGridColumnManager.Selector.SelectedColumns[0] );
            string path = property.GetColumnPath();

            RadGridView grid = (RadGridView)CoveredIndividualGridColumnManager.Selector.SelectedColumns[0].DataControl;

            StringBuilder sb = new StringBuilder();
            foreach( CoveredIndividualViewModel civm in grid.Items ) {
                // Rows whose field is disabled, or that were deleted during correction, are
                // skipped. Each remaining row adds one line in grid order.
                if( civm.Entity.GetIsDisabledField( path ) || civm.Entity.AcdStatus == AcdStatus.DeletedDuringCorrection ) { continue; }
                sb.AppendLine( civm.CoveredIndividual.Get( path )?.ToString());
            }

            Clipboard.SetDataObject( sb.ToString() );
        }


        void CoveredIndividualColumnPaste_Click( Object sender, RoutedEventArgs e ) {
            coveredIndividualColumnPaste();
        }

        void coveredIndividualColumnPaste() {
            var property = ( (GridViewBoundColumnBase)CoveredIndividualGridColumnManager.Selector.SelectedColumns[0] );
            string path = property.GetColumnPath();

            RadGridView grid = (RadGridView)CoveredIndividualGridColumnManager.Selector.SelectedColumns[0].DataControl;

            List<String> lines = Clipboard.GetText().Replace( "\r", "" ).Split( '\n' ).ToList();
            if( lines.Count == 0 ) {
                return;
            }

            // Refuses to paste when the clipboard has fewer lines than the rows filled below,
            // so no enabled row is left half-filled.
            if( lines.Count <  grid.Items.OfType<CoveredIndividualViewModel>().Count( ci => !ci.Entity.GetIsDisabledField( path ) && ci.Entity.AcdStatus != AcdStatus.DeletedDuringCorrection ) ) {
                MessageBox.Show( "The clipboard contains fewer items than the grid.  Unable to paste.", "Paste Clipboard", MessageBoxButton.OK, MessageBoxImage.Hand );
                return;
            }
            
            int i = 0;
            foreach( CoveredIndividualViewModel civm in grid.Items ) {
                // The same filter as the count check above, so lines are used one per eligible row
                // in grid order.
                if( !civm.Entity.GetIsDisabledField( path ) && civm.Entity.AcdStatus != AcdStatus.DeletedDuringCorrection ) {

                    civm.Entity.Set( path, lines[i++] );
                    // Each changed individual is validated, then the employee once, then the
                    // employee's covered individual error state is reset.
                    ValidationManager.Instance.ValidateCoveredIndividualData( WindowVm.CompanyVm.Company, WindowVm.SelectedEmployee.Employee, civm.CoveredIndividual );
                }
            }

            ValidationManager.Instance.ValidateEmployeeData( m_acaDoc.Company, WindowVm.SelectedEmployee.Employee );
            EmployeeUiShared.ResetSelectedEmployeeHasCoveredIndividualErrors();
        }

        void CoveredIndividualRowCut_Click( Object sender, RoutedEventArgs e ) {
            coveredIndividualRowCut();
        }

        void coveredIndividualRowCut() {
            if( coveredIndividualsGrid.SelectedItems.Count == 0 ) {
                return;
            }

            // Hold reference copy of selected items
            coveredIndividualRowCopy();

            // Every enabled field except the first column is blanked in each selected row.
            // Disabled fields keep their values, and no validation runs here.
            foreach( CoveredIndividualViewModel civm in coveredIndividualsGrid.SelectedItems ) {
                var firstColumn = false;
                foreach( var column in coveredIndividualsGrid.Columns ) {
                    if( !firstColumn ) {
                        // ignore the first column, which is the marker
                        firstColumn = true;
                        continue;
                    }

                    string path = ( (GridViewBoundColumnBase)column ).GetColumnPath();
                    if( !civm.Entity.GetIsDisabledField( path ) ) {
                        civm.Entity.Set( path, "" );
                    }
                } 
            }
        }

        void CoveredIndividualRowCopy_Click( Object sender, RoutedEventArgs e ) {
            coveredIndividualRowCopy();
        }

        void coveredIndividualRowCopy() {
            StringBuilder dataObjectText = new StringBuilder();

            // Walks Items and checks each against SelectedItems, so rows come out in grid order
            // whatever order SelectedItems uses.
            foreach (CoveredIndividualViewModel civm in coveredIndividualsGrid.Items)
            {
                if (coveredIndividualsGrid.SelectedItems.Contains(civm))
                {
                    Boolean firstColumn = false;
                    foreach (var column in coveredIndividualsGrid.Columns) {
                        if (!firstColumn) {
                            // ignore the first column, which is the marker
                            firstColumn = true;
                            continue;
                        }

                        string path = ((GridViewBoundColumnBase)column).GetColumnPath();
                        // Unlike the column copy, disabled fields are included, so each row has
                        // one cell per column after the first, ends with a tab, and is followed by
                        // "\n".
                        var val = civm.Entity.Get(path);
                        if (val == null) {
                            val = "";
                        }
                        dataObjectText.Append(val);
                        dataObjectText.Append('\t');
                    }
                    dataObjectText.Append( "\n" );
                }
            }

            Clipboard.SetDataObject( dataObjectText.ToString() );
        }

        void CoveredIndividualRowPaste_Click( Object sender, RoutedEventArgs e ) {
            coveredIndividualRowPaste();
        }

        void coveredIndividualRowPaste() {
            // Only the first line is pasted, into the single SelectedItem. A blank first line
            // pastes nothing, and two copied rows paste only the first.
            List<string> lines = Clipboard.GetText().Replace( "\r", "" ).Split( '\n' ).ToList();
            if( lines.Count == 0 ) return;

            var line = lines[0];
            if( line.Trim() == "" ) return;

            CoveredIndividualViewModel selectedItem = (CoveredIndividualViewModel)coveredIndividualsGrid.SelectedItem;
            if(selectedItem.Entity.AcdStatus == AcdStatus.DeletedDuringCorrection ) { return; }

            List<String> cells = line.Split( '\t' ).ToList();
            if( cells.Count == 0 ) return;

            int i = 0;
            var firstColumn = false;
            foreach( var column in coveredIndividualsGrid.Columns ) {
                if( !firstColumn ) {
                    // ignore the first column, which is the marker
                    firstColumn = true;
                    continue;
                }

                if( i >= cells.Count ) {
                    return;
                }

                string path = ((GridViewBoundColumnBase)column).GetColumnPath();
                // A disabled field still uses up its cell but is not written, so the cells stay
                // lined up with the columns that coveredIndividualRowCopy wrote them from.
                string cell = cells[i++];
                if( !selectedItem.Entity.GetIsDisabledField( path ) ) {
                    selectedItem.Entity.Set( path, cell );
                }
            }
        }

        void CoveredIndividualRowInsert_Click( Object sender, RoutedEventArgs e ) {
            AddCoveredIndividual();
        }
        
        void CoveredIndividualRowDelete_Click( Object sender, RoutedEventArgs e ) {
            RemoveSelectedCoveredIndividual();
        }
        
        void CoveredIndividualRowContextMenu_Opened( Object sender, RoutedEventArgs e ) {
            var grid = ((System.Windows.Controls.ContextMenu)sender).PlacementTarget;
            var row = (GridViewCell)((RowNumberPresenter)grid).Parent;
            var obj = (RadRowItem)row.ParentRow;
            var item = obj.Item;
            var civm = (CoveredIndividualViewModel)item;

            // If the selected item isn't highlighted, then select it.
            if( !coveredIndividualsGrid.SelectedItems.Contains( civm ) ) {
                coveredIndividualsGrid.SelectedItem = civm;
            }
        }

        void CoveredIndividualColumnCut_Click( Object sender, RoutedEventArgs e ) {
            coveredIndividualColumnCut();
        }

        void coveredIndividualColumnCut() {
            coveredIndividualColumnCopy();

            var property = ((GridViewBoundColumnBase)CoveredIndividualGridColumnManager.Selector.SelectedColumns[0]).GetColumnPath();

            var grid = (RadGridView)CoveredIndividualGridColumnManager.Selector.SelectedColumns[0].DataControl;
            foreach( CoveredIndividualViewModel civm in grid.Items ) {
                // Fields on the row that represents the employee are not cleared, and neither are
                // rows deleted during correction. Each cleared individual is validated, then the
                // employee.
                if( !((CoveredIndividual)civm.Entity).IsEmployee && civm.Entity.AcdStatus != AcdStatus.DeletedDuringCorrection) {
                    civm.Entity.Set( property, "" );
                    ValidationManager.Instance.ValidateCoveredIndividualData( WindowVm.CompanyVm.Company, WindowVm.SelectedEmployee.Employee, civm.CoveredIndividual );
                }
            }

            ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);
            EmployeeUiShared.ResetSelectedEmployeeHasCoveredIndividualErrors();
        }

        void EmployeeHeader_Click( Object sender, MouseButtonEventArgs e ) {
            EmployeeGridColumnManager.OnColumnHeaderClick( (GridViewHeaderCell)((System.Windows.Controls.Label)sender).Parent );
        }

        void CoveredIndividualHeader_Click( Object sender, MouseButtonEventArgs e ) {
            CoveredIndividualGridColumnManager.OnColumnHeaderClick( (GridViewHeaderCell)((System.Windows.Controls.Label)sender).Parent );
        }

        void CoveredIndividualsGrid_SelectedCellsChanged( Object sender, GridViewSelectedCellsChangedEventArgs e ) {

            if( CoveredIndividualGridColumnManager.Selector.IsSelectingColumn ) {
                return;
            }

            if( m_isResettingSelectionUnit ) {
                return;
            }

            if( m_isResettingSelectedCoveredIndividual ) {
                return;
            }

            CoveredIndividualGridColumnManager.Selector.SelectedColumns.Clear();

            CoveredIndividualViewModel newCoveredIndividual = null;
            CoveredIndividualViewModel oldCoveredIndividual = null;
            // Same pattern as the employee handler: the first removed and first added cells give
            // the old and new covered individual.
            if( e.RemovedCells.Count > 0 && e.RemovedCells[0] != null ) {
                oldCoveredIndividual = (CoveredIndividualViewModel)e.RemovedCells[0].Item;
            }
            if( e.AddedCells.Count > 0 ) {
                newCoveredIndividual = (CoveredIndividualViewModel)e.AddedCells[0].Item;
            }

            // The individual being left is syncretized and validated, then its employee, under the
            // same list, identity and repeat checks as for employees. There is no deletion check
            // here.
            if( oldCoveredIndividual != null &&
                WindowVm.CoveredIndividuals.Contains( oldCoveredIndividual ) && // This may not be true when covered individuals are deleted
                oldCoveredIndividual != newCoveredIndividual &&
                oldCoveredIndividual != m_previouslySelectedCoveredIndividual // This should prevent the grid from being selected multiple times
            ) {
                EntityDefManager.Instance.RunSyncretizeHandlers( oldCoveredIndividual.CoveredIndividual );
                ValidationManager.Instance.ValidateCoveredIndividualData( m_acaDoc.Company, WindowVm.SelectedEmployee.Employee, oldCoveredIndividual.CoveredIndividual );
                ValidationManager.Instance.ValidateEmployeeData( m_acaDoc.Company, WindowVm.SelectedEmployee.Employee );
            }

            // There is weird behavior that makes the grid sometimes go into single-cell
            // selection mode instead of row selection mode without this code.
            m_previouslySelectedCoveredIndividual = oldCoveredIndividual;

            m_isResettingSelectedCoveredIndividual = true;
            // When the grid was switched back to row mode, the selection is cleared before the new
            // row is assigned.
            if( !setToRowSelectionMode2() ) {
                WindowVm.SelectedCoveredIndividual = null;
            }
            WindowVm.SelectedCoveredIndividual = newCoveredIndividual;
            m_isResettingSelectedCoveredIndividual = false;
        }

        Boolean setToRowSelectionMode2() {
            Boolean isRowSelectionModeEnabled = true;

            // The properties are switched with m_isResettingSelectionUnit set, so the selection
            // events they raise are ignored. Extended selection lets several covered individuals
            // be selected at once.
            if( coveredIndividualsGrid.SelectionUnit != GridViewSelectionUnit.Mixed || coveredIndividualsGrid.SelectionMode != System.Windows.Controls.SelectionMode.Single ) {
                // Causes a grid selection event to get fired
                m_isResettingSelectionUnit = true;
                coveredIndividualsGrid.SelectionUnit = GridViewSelectionUnit.Mixed;
                coveredIndividualsGrid.SelectionMode = System.Windows.Controls.SelectionMode.Extended;
                m_isResettingSelectionUnit = false;

                isRowSelectionModeEnabled = false;
            }

            return isRowSelectionModeEnabled;
        }

        void CoveredIndividualColumnContextMenu_ContextMenuOpening( Object sender, ContextMenuEventArgs e ) {
            var lbl = (System.Windows.Controls.Label)sender;
            var column = ((GridViewHeaderCell)lbl.Parent).DataColumn;

            // The column wasn't already selected, so select it similar to how 
            // it is already selected when you click on the header.
            if( !CoveredIndividualGridColumnManager.Selector.SelectedColumns.Contains( column ) ) {
                CoveredIndividualGridColumnManager.OnColumnHeaderClick( (GridViewHeaderCell)lbl.Parent );
            }

            var menu = (MenuItem)LogicalTreeHelper.FindLogicalNode( lbl.ContextMenu, "coveredIndividualSelectDeselectMenuItem" );
            // The select or deselect all item is shown only when there are rows and the first
            // row's value for this column is a Boolean. CoveredIndividualColumnSelectDeselectAll
            // relies on that.
            if( WindowVm.CoveredIndividuals.Count == 0 ) {
                menu.Visibility = Visibility.Collapsed;
                return;
            } else {
                var path = column.GetColumnPath();
                
                var val = WindowVm.CoveredIndividuals[0].Entity.Get( path );
                if( val == null || val.GetType() != typeof( Boolean ) ) {
                    menu.Visibility = Visibility.Collapsed;
                    return;
                }

                menu.Visibility = Visibility.Visible;
            }
        }

        #endregion // CoveredIndividualGridColumnManager.xaml.cs Event Handlers

        #region EmployeesDataNavPanel.xaml.cs Event Handlers

        void FirstEmployeeButton_Click( Object sender, RoutedEventArgs e ) {
            // Navigation needs a current selection. Each button selects an employee by position
            // and scrolls it into view.
            if( WindowVm.SelectedEmployee == null || WindowVm.Employees.Count == 0 ) {
                return;
            }

            WindowVm.SelectedEmployee = WindowVm.Employees[0];
            employeesGrid.ScrollIntoView( WindowVm.SelectedEmployee );
        }

        void PrevEmployeeButton_Click( Object sender, RoutedEventArgs e ) {
            if( WindowVm.SelectedEmployee == null || WindowVm.Employees.Count == 0 ) {
                return;
            }

            int index = WindowVm.Employees.IndexOf( WindowVm.SelectedEmployee );
            // On the first row Previous does nothing, and on the last row Next does nothing.
            if( index == 0 ) {
                return;
            }

            WindowVm.SelectedEmployee = WindowVm.Employees[index - 1];
            employeesGrid.ScrollIntoView( WindowVm.SelectedEmployee );
        }

        void NextEmployeeButton_Click( Object sender, RoutedEventArgs e ) {
            if( WindowVm.SelectedEmployee == null || WindowVm.Employees.Count == 0 ) {
                return;
            }

            int index = WindowVm.Employees.IndexOf( WindowVm.SelectedEmployee );
            if( index == WindowVm.Employees.Count - 1 ) {
                return;
            }

            WindowVm.SelectedEmployee = WindowVm.Employees[index + 1];
            employeesGrid.ScrollIntoView( WindowVm.SelectedEmployee );
        }

        void LastEmployeeButton_Click( Object sender, RoutedEventArgs e ) {
            if( WindowVm.SelectedEmployee == null || WindowVm.Employees.Count == 0 ) {
                return;
            }

            WindowVm.SelectedEmployee = WindowVm.Employees[WindowVm.Employees.Count - 1];
            employeesGrid.ScrollIntoView( WindowVm.SelectedEmployee );
        }

        #endregion // EmployeesDataNavPanel.xaml.cs Event Handlers

        #region IndividualsDataGrid Previewers

        void grid_PreviewKeyDown( Object sender, KeyEventArgs e ) {
            // With Control held, only A, C, V, X and Z reach the grid. Any other Control shortcut
            // is marked handled in the preview phase, so the grid's own handling of it does not
            // run.
            if( ( Keyboard.Modifiers & ModifierKeys.Control ) != ModifierKeys.Control ) {
                return;
            }

            switch( e.Key ) {
                case Key.A:
                case Key.C:
                case Key.V:
                case Key.X:
                case Key.Z:
                    break;
                default:
                    e.Handled = true;
                    break;
            }
        }

        void grid_PreparingCellForEdit( Object sender, GridViewPreparingCellForEditEventArgs e ) {
            var isErrCell = false;
            var parent = e.EditingElement.ParentOfType<GridViewCell>();
            if( parent != null ) {
                // Rows deleted during correction are read-only: the edit is cancelled and the cell
                // leaves edit mode.
                var mod = ( (EntityViewModel)parent.DataContext ).Entity;
                if( mod.AcdStatus == AcdStatus.DeletedDuringCorrection ) {
                    e.Cancel = true;
                    parent.IsInEditMode = false;
                    return;
                }

                var backColor = parent.Background;
                // An error cell is recognized by checking whether its background is the same
                // object as either error brush resource.
                isErrCell = backColor != null && (backColor == this.TryFindResource("ErrorBackgroundBrush") || backColor == this.TryFindResource( "HighlightedErrorBackgroundBrush" ) );
            }

            e.EditingElement.SnapsToDevicePixels = true;

            // Each helper returns at once unless the editor is of its type, because the as-cast
            // gives null. So only one of the three does any work.
            _prepareCheckBoxCell( e, e.EditingElement as CheckBox, parent, isErrCell );
            _prepareTextBoxCell( e, e.EditingElement as TextBox, parent, isErrCell );
            _prepareComboBoxCell( e, e.EditingElement as ComboBox, parent, isErrCell );
        }

        void _prepareCheckBoxCell( GridViewPreparingCellForEditEventArgs e, CheckBox checkBox, GridViewCell parent, Boolean isErrCell ) {
            if( checkBox == null ) {
                return;
            }

            checkBox.DataContext = parent.DataContext;
            checkBox.Margin = new Thickness( 1.2, 0, 0, 0 );
            checkBox.Width = 14.4; // Required for non-0 height of rows. "Auto" doesn't work.
            checkBox.HorizontalAlignment = HorizontalAlignment.Center;
            checkBox.VerticalAlignment = VerticalAlignment.Stretch;

            // Records whether the mouse is over the checkbox, slightly enlarged by the thickness
            // given, at the moment editing starts.
            Boolean isMouseOver = checkBox.GetIsMouseOverElement(new Thickness(0, 0, -0.4, 0), null);
            if( isErrCell ) {
                Boolean oldValue = checkBox.IsChecked.Value;
                // Deferred to Render priority so the click has been processed first. If the value
                // did not change, it is toggled and written to the source, then a property change
                // is forced with the final value.
                Dispatcher.BeginInvoke( DispatcherPriority.Render, (System.Action)(() => {
                    
                    // If the CheckBox cell is an error cell and the mouse is floating over it,
                    // cycle between the old and new values if the current value hasn't otherwise changed.
                    if( isMouseOver && checkBox.IsChecked == oldValue) {
                        checkBox.IsChecked = !checkBox.IsChecked;
                        checkBox.GetBindingExpression( ToggleButton.IsCheckedProperty )?.UpdateSource();
                    }

                    var mod = ( (EntityViewModel)e.Row.DataContext ).Entity;

                    mod.FireForcePropertyChanged( ( (GridViewBoundColumnBase)parent.Column ).GetColumnPath(), checkBox.IsChecked );
                } ) );
            }

            // Entering edit without the mouse over the checkbox is cancelled, so clicking
            // elsewhere in the cell does not start an edit.
            if( !isMouseOver ) {
                e.Cancel = true;
            }

            checkBox.KeyUp += delegate( Object s, KeyEventArgs e2 ) {
                // The "1" key or X toggles the checkbox while it is being edited.
                if( e2.Key == Key.D1 || e2.Key == Key.X ) {
                    checkBox.IsChecked = !checkBox.IsChecked;
                }
            };

            // The binding updates the source on every change, so a toggle reaches the entity at
            // once, not only when the cell is committed.
            checkBox.SetBinding( ToggleButton.IsCheckedProperty, new Binding( ( (MyGridViewCheckBoxColumn)e.Column ).DataMemberBinding.Path.Path ) {
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            } );

            // Only Checked is handled. The editor's grid decides whether the employee or the
            // covered individual is validated.
            checkBox.Checked += delegate {
                // Run the validator to revalidate the errors that we just entered
                if( ((RadGridView)e.Column.DataControl) == employeesGrid ) {
                    validateSelectedEmployee();
                } else {
                    validateSelectedCoveredIndividual();
                }
            };
        }

        void _prepareTextBoxCell( GridViewPreparingCellForEditEventArgs e, TextBox textBox, GridViewCell parent, Boolean isErrCell ) {
            if( textBox == null ) {
                return;
            }

            textBox.DataContext = parent.DataContext;

            // For an error cell a property change is forced with the current text, so the entity
            // sees its value again when editing starts.
            if( isErrCell ) {
                var mod = ( (EntityViewModel)e.Row.DataContext ).Entity;

                mod.FireForcePropertyChanged( ( ( GridViewBoundColumnBase )parent.Column ).GetColumnPath(), textBox.Text );
            }

            textBox.Padding = new Thickness( 1, 4, 0, 0 );

            // Columns formatted "0.00" edit right-aligned, and all other columns edit
            // left-aligned.
            textBox.TextAlignment = ( (GridViewBoundColumnBase)e.Column ).DataFormatString == "0.00" ? System.Windows.TextAlignment.Right : System.Windows.TextAlignment.Left;

            // Wasn't working in XAML
            textBox.FontWeight = FontWeights.Normal;

            // Validation runs when the textbox loses focus, for whichever grid the column belongs
            // to.
            textBox.LostFocus += delegate {
                // Run the validator to revalidate the errors that we just entered
                if( ( (RadGridView)e.Column.DataControl ) == employeesGrid ) {
                    validateSelectedEmployee();
                } else {
                    validateSelectedCoveredIndividual();
                }
            };
        }

        void _prepareComboBoxCell( GridViewPreparingCellForEditEventArgs e, ComboBox comboBox, GridViewCell parent, Boolean isErrCell ) {
            if( comboBox == null ) {
                return;
            }

            comboBox.DataContext = parent.DataContext;
            if( isErrCell ) {
                var mod = ( (EntityViewModel)e.Row.DataContext ).Entity;

                mod.FireForcePropertyChanged( ( (GridViewBoundColumnBase)parent.Column ).GetColumnPath(), comboBox.SelectedValue );
            }

            comboBox.Padding = new Thickness( 8, 2, 0, 0 );
            comboBox.FontWeight = FontWeights.Normal;

            // Validation runs after every selection change in the combo box.
            comboBox.SelectionChanged += delegate {
                // Run the validator to revalidate the errors that we just entered
                if( ( (RadGridView)e.Column.DataControl ) == employeesGrid ) {
                    validateSelectedEmployee();
                } else {
                    validateSelectedCoveredIndividual();
                }
            };
        }

        void validateSelectedCoveredIndividual() {
            // Needs SelectedEmployee whenever a covered individual is selected. With no covered
            // individual selected, only the error state is reset.
            if( WindowVm.SelectedCoveredIndividual != null ) {
                ValidationManager.Instance.ValidateCoveredIndividualData( WindowVm.CompanyVm.Company, WindowVm.SelectedEmployee.Employee, WindowVm.SelectedCoveredIndividual.CoveredIndividual );
                ValidationManager.Instance.ValidateEmployeeData( m_acaDoc.Company, WindowVm.SelectedEmployee.Employee );
            }

            EmployeeUiShared.ResetSelectedEmployeeHasCoveredIndividualErrors();
        }

        #endregion // IndividualsDataGrid Previewers

        #region HelpIntegration Hook

        private void mainControl_Loaded( Object sender, RoutedEventArgs e ) {
            // Hooked once the control has loaded, so the elements to attach help to exist.
            HelpIntegration.HookUiHelp( this, true );
        }

        #endregion // HelpIntegration Hook

        #region SelectDeselectAll Columns

        void EmployeeColumnSelectDeselectAll( Object sender, RoutedEventArgs e ) {
            var path = ((GridViewBoundColumnBase)(EmployeeGridColumnManager.Selector.SelectedColumns[0])).GetColumnPath();
            EmployeeUiShared.SelectDeselectAll( path );
        }

        void CoveredIndividualColumnSelectDeselectAll( Object sender, RoutedEventArgs e ) {
            var path = ( (GridViewBoundColumnBase)(CoveredIndividualGridColumnManager.Selector.SelectedColumns[0]) ).GetColumnPath();
            // The first row's value decides the new value for every row. If it is true, every row
            // becomes false, including rows that were already false. The value must be a Boolean
            // and at least one row must exist, as the context menu check ensures.
            var entityVal = WindowVm.CoveredIndividuals[0].Entity.Get(path);

            foreach( var civm in WindowVm.CoveredIndividuals ) {
                civm.Entity.Set( path, !(Boolean)entityVal );
                ValidationManager.Instance.ValidateCoveredIndividualData( PreparerWindow.Instance.Vm.CompanyVm.Company, PreparerWindow.Instance.Vm.SelectedEmployee.Employee as Employee, civm.CoveredIndividual as CoveredIndividual );
            }

            // Each individual was validated inside the loop. The employee and the error state are
            // updated once at the end.
            validateSelectedEmployee();
            EmployeeUiShared.ResetSelectedEmployeeHasCoveredIndividualErrors();
        }

        void SsnTextbox_LostFocus( Object sender, RoutedEventArgs e ) {
            var ssnTextbox = (TextBox)sender;
            ssnTextbox.Text = formatSsn(ssnTextbox.Text);
            validateSelectedEmployee();
        }

        void validateSelectedEmployee() {
            if( WindowVm.SelectedEmployee == null ) {
                return;
            }
            
            // This validator already exists and validates the covered individuals as well as the employee data.
            ValidationManager.Instance.ValidateEmployeeData(WindowVm.CompanyVm.Company, WindowVm.SelectedEmployee.Employee);
        }



        String formatSsn( String ssn ) {
            // Dashes and surrounding spaces are removed. Exactly nine digits are reformatted, so "
            // 123456789 " becomes "123-45-6789". Anything else is returned exactly as entered,
            // untrimmed.
            String result = ssn.Trim().Replace( "-", "" );
            if( !Regex.IsMatch( result, @"^[0-9]{9}$" ) ) {
                return ssn;
            }

            result = result.Substring(0, 3) + "-" + result.Substring(3, 2) + "-" + result.Substring(5);
            return result;
        }

        void EmpShareTextBox_LostFocus( Object sender, RoutedEventArgs e ) {
            var empShareTextBox = (TextBox)sender;
            empShareTextBox.Text = formatDollars(empShareTextBox.Text);
            validateSelectedEmployee();
        }

        String formatDollars( String text ) {
            var result = text.Trim();

            // Blank input becomes "". Text that does not parse as a decimal under the current
            // culture is returned trimmed but otherwise unchanged.
            if( result == "" ) {
                return result;
            }

            Decimal amt = new Decimal();
            if( !Decimal.TryParse( result, out amt ) ) {
                return result;
            }

            // Truncates toward zero to whole cents. "12.345" gives 1234 cents, so "12.34", and "5"
            // gives "5.00" because multiplying by 0.01 gives the result two decimal places.
            amt = Decimal.Truncate( amt * 100 ) * (Decimal)0.01;

            return amt.ToString();
        }

        void ZipCodeTextBox_LostFocus( Object sender, RoutedEventArgs e ) {
            var zipTextBox = (TextBox)sender;
            zipTextBox.Text = formatZipCode(zipTextBox.Text);
            validateSelectedEmployee();
        }

        String formatZipCode( String zipCode ) {
            // Five to nine digits, after removing dashes and spaces, are accepted. Five digits
            // stay as they are, and longer input gets a dash after the fifth digit, so "123456789"
            // becomes "12345-6789". Anything else is returned exactly as entered.
            String result = zipCode.Trim().Replace( "-", "" );
            if( !Regex.IsMatch( result, @"^[0-9]{5,9}$" ) ) {
                return zipCode;
            }

            if( result.Length == 5 ) {
                return result;
            }

            result = result.Substring(0, 5) + "-" + result.Substring(5);
            return result;
        }

        void CoveredIndividualsGrid_ToolTipOpening( Object sender, ToolTipEventArgs e ) {
            // The tooltip is suppressed by default and allowed only when an error with hover text
            // is found. A single space is set otherwise.
            e.Handled = true;

            var elem = (FrameworkElement)sender;
            var cell = (GridViewCell)elem.TemplatedParent;
            var evm = (EntityViewModel)cell.DataContext;
            
            if( evm == null ) {
                elem.ToolTip = " ";
                return;
            }
            var column = cell.DataColumn;
            
            var property = column.GetColumnPath();
            // Only errors for this cell's property whose step index is at or before the current
            // step show, so errors belonging to later steps stay hidden.
            var error = evm.ValidationErrors.FirstOrDefault(err =>  err.PropertyName == property && err.StepIndex <= PreparerWindow.Instance.Vm.CurrentStep.StepIndex);
            if( error == null ) {
                elem.ToolTip = " ";
                return;
            }

            if( !String.IsNullOrEmpty( error.HoverText ) ) {
                e.Handled = false;
                elem.ToolTip = error.HoverText;
            }
        }

        void coveredIndividualsGrid_BeginningEdit( Object sender, GridViewBeginningEditRoutedEventArgs e ) {
            // Deselect columns when editing a cell
            EmployeeGridColumnManager.Selector.SelectedColumns.Clear();

            var evm = (CoveredIndividualViewModel)(e.Cell.DataContext);
            // On the row that represents the employee, identity fields (SSN, date of birth, the
            // name parts and suffix) cannot be edited here.
            if( ( evm.CoveredIndividual as CoveredIndividual ).IsEmployee ) {
                var columnName = e.Cell.DataColumn.GetColumnPath();
                if( 
                    columnName == "Ssn" || 
                    columnName == "Dob" ||
                    columnName == "FirstName" ||
                    columnName == "MiddleName" ||
                    columnName == "LastName" ||
                    columnName == "Suffix" 
                ) {
                    e.Cancel = true;
                    return;
                }
            }
        }

        void DefaultEmployeeTextbox_LostFocus( Object sender, RoutedEventArgs e ) {
            validateSelectedEmployee();
        }

        /// <summary>
        /// Opens the list of other coverage providers; what it changes reaches the employees' Ocp
        /// fields and the coverage provider choices.
        /// </summary>
        void OtherCoverageProvidersLink_Click( Object sender, RoutedEventArgs e ) {
            // The coverage provider dropdown is rebuilt from m_coverageProviders only when the
            // dialog returns true. It keeps its leading empty entry, and the selected employee is
            // revalidated.
            if( new OtherCoverageProvidersWindow { Owner = PreparerWindow.Instance }.ShowDialog( m_coverageProviders, m_acaDoc.Company ) ) {
                Vm.CoverageProviders = createDropdownListWithEmptySelection( m_coverageProviders.Select( cp => cp.GetOcpId() ) );
                validateSelectedEmployee();
            }
        }

        void EmployeeControl_Revalidate( Object sender, RoutedEventArgs e ) {
            // Skipped while selection is being changed from code, like the other selection-driven
            // handlers.
            if( m_isResettingSelectedEmployee ) {
                return;
            }

            validateSelectedEmployee();
        }

        #endregion // SelectDeselectAll Columns

        #region Bulk Add And Remove Employees And Covered Individuals

        void EmployeeRowDeleteMultiple_Click( Object sender, RoutedEventArgs e ) {
            RemoveMultipleEmployees();
        }

        public void RemoveMultipleEmployees() {
            RemoveMultipleEmployeesWindow win = new RemoveMultipleEmployeesWindow(){ Owner = PreparerWindow.Instance};
            // The dialog's result is not checked. The grid is rebound afterwards in every case.
            win.ShowDialog( m_acaDoc.Company);
            
            // This incorrectly hooks everything up again
            var dataContext = employeesGrid.DataContext;
            // Setting the DataContext to null and back makes the employee grid evaluate its
            // bindings again after the dialog may have changed the employees.
            employeesGrid.DataContext = null;
            employeesGrid.DataContext = dataContext;
        }

        public void RemoveMultipleCoveredIndividuals() {
            RemoveMultipleCoveredIndividualsWindow win = new RemoveMultipleCoveredIndividualsWindow(){ Owner = PreparerWindow.Instance};
            // Works on the selected employee, then rebuilds the rows with the newly loaded flag
            // false.
            win.ShowDialog( m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);

            EmployeeUiShared.ResetCoveredIndividuals( /*newlyLoaded:*/ false );
        }

        void CoveredIndividualRowDeleteMultiple_Click( Object sender, RoutedEventArgs e ) {
            RemoveMultipleCoveredIndividualsWindow win = new RemoveMultipleCoveredIndividualsWindow(){ Owner = PreparerWindow.Instance};
            win.ShowDialog( m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);

            EmployeeUiShared.ResetCoveredIndividuals( /*newlyLoaded:*/ false );
        }

        public void HandleMenu(MenuItem menu) {
        }

        void EmployeeRowInsertMultiple_Click( Object sender, RoutedEventArgs e ) {
            AddMultipleEmployees();
        }

        public void AddMultipleEmployees() {
            int numCopies = 0;

            AddMultipleEmployeesWindow win = new AddMultipleEmployeesWindow(){ Owner = PreparerWindow.Instance};
            bool result = win.ShowDialog( ref numCopies );
            if( !result ) {
                return;
            }

            // Each addEmployee call adds and selects one new employee, so the last one added ends
            // up selected. Unlike finishAddEmployee, the grid is not scrolled to it.
            for( int n = 0; n < numCopies; n++ ) {
                var vm = addEmployee();
            }

            tabControl.SelectedItem = employeeEntryTab;
            ssnTextbox.Focus();
        }

        void CoveredIndividualRowAddMultiple_Click( Object sender, RoutedEventArgs e ) {
            AddMultipleCoveredIndividuals();
        }

        void EmployeeColumnSelectDeselectAll_Click( Object sender, RoutedEventArgs e ) {
            var path = ((GridViewBoundColumnBase)(EmployeeGridColumnManager.Selector.SelectedColumns[0])).GetColumnPath();
            EmployeeUiShared.SelectDeselectAll( path );
        }

        #endregion // Bulk Add And Remove Employees And Covered Individuals

        void setSelectedEmployee( EmployeeViewModel employeeVm ) {
            // The earlier flag value is saved and restored rather than cleared, so a call made
            // while the flag is already set leaves it set.
            var previouslyResettingEmployee = m_isResettingSelectedEmployee;

            m_isResettingSelectedEmployee = true;

            // Both the grid and WindowVm are set while the flag is on, so the selection handler
            // returns early and does not syncretize the employee being left.
            employeesGrid.SelectedItem = employeeVm;
            WindowVm.SelectedEmployee = employeeVm;

            EmployeeUiShared.ResetCoveredIndividuals();

            m_isResettingSelectedEmployee = previouslyResettingEmployee;
        }

        /// <summary>
        /// Dropdown sources as dependency properties: assigning a new collection, as loadLists and
        /// OtherCoverageProvidersLink_Click do, updates bound combo boxes. Each list starts with an
        /// empty entry.
        /// </summary>
        public class ViewModel : DependencyObject {

            public ObservableCollection<String> States {
                get { return (ObservableCollection<String>)GetValue( StatesProperty ); }
                set { SetValue( StatesProperty, value ); }
            }

            public ObservableCollection<String> PolicyOriginCodes {
                get { return (ObservableCollection<String>)GetValue( PolicyOriginCodesProperty ); }
                set { SetValue( PolicyOriginCodesProperty, value ); }
            }

            public ObservableCollection<String> CountryCodes {
                get { return (ObservableCollection<String>)GetValue( CountryCodesProperty ); }
                set { SetValue( CountryCodesProperty, value ); }
            }

            public ObservableCollection<String> CoverageProviders {
                get { return (ObservableCollection<String>)GetValue( CoverageProvidersProperty ); }
                set { SetValue( CoverageProvidersProperty, value ); }
            }

            public static DependencyProperty StatesProperty = DependencyProperty.Register( "States", typeof( ObservableCollection<String> ), typeof( ViewModel ) );
            public static readonly DependencyProperty PolicyOriginCodesProperty = DependencyProperty.Register( "PolicyOriginCodes", typeof( ObservableCollection<String> ), typeof( ViewModel ) );
            public static DependencyProperty CountryCodesProperty = DependencyProperty.Register( "CountryCodes", typeof( ObservableCollection<String> ), typeof( ViewModel ) );
            public static readonly DependencyProperty CoverageProvidersProperty = DependencyProperty.Register( "CoverageProviders", typeof( ObservableCollection<String> ), typeof( ViewModel ) );
        }
    }
}
