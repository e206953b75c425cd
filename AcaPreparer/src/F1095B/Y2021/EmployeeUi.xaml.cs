/*
 * Drives the employee step of the preparer window: one grid lists the company's employees and a
 * second lists the selected employee's covered individuals, both bound to the shared window view
 * model. Init builds one EmployeeViewModel per company employee, subscribes to its property
 * changes and validates its covered individuals, and Cleanup undoes those subscriptions. Selection
 * handlers, row and column clipboard commands, find and replace, sorting and CSV import change
 * entities through WindowVm and then call ValidationManager, usually validating a covered
 * individual before its employee. Reentrancy flags such as m_isResettingSelectedEmployee and
 * m_isResettingSelectionUnit make the selection and tab handlers ignore changes this code makes
 * itself. Each process step picks a highlight category, a tab and a column to scroll to.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using AcaSupport;
using AcaSupport.Prototypes;
using System.Linq;
using AcaPreparer.Controls;
using AcaPreparer.Y2021;
using System.Windows.Threading;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using System.Text;
using GridViewColumn = Telerik.Windows.Controls.GridViewColumn;
using Label = System.Windows.Controls.Label;

namespace AcaPreparer.F1095B.Y2021
{
    public partial class EmployeeUi : UserControl, IProcessStepUiNew, IEmployeeEditor
    {
        /// <summary>
        /// Document whose Company is passed to the list, validation and removal calls; Init sets it
        /// before loadLists, which reads it.
        /// </summary>
        AcaDoc m_acaDoc;
        /// <summary>
        /// Holds the dropdown lists the XAML binds to; each Init call creates a new one.
        /// </summary>
        public ViewModel Vm { get; set; }
        
        // ----------------------------------------------------------------------
        // IProcessStepUiNew...
        public PreparerWindow.ViewModel WindowVm { get; set; }

        // ----------------------------------------------------------------------
        // Data...
        private List<PreparerWindow.ViewModel.EmployeeViewModel> m_selectedEmployees = new List<PreparerWindow.ViewModel.EmployeeViewModel>();
        /// <summary>
        /// Coverage providers found for the company in loadLists; only their GetOcpId values go
        /// into the CoverageProviders dropdown, in the same order.
        /// </summary>
        private List<AcaSupport.F1095B.CoverageProvider> m_coverageProviders;
        /// <summary>
        /// Set while this control changes the employee selection itself, so
        /// employeesGrid_SelectedCellsChanged, TabControl_TabChanged and EmployeeControl_Revalidate
        /// return early on the events that change raises.
        /// </summary>
        private bool m_isResettingSelectedEmployee = false;
        /// <summary>
        /// Row reported as deselected by the previous employee SelectedCellsChanged event; a row is
        /// not syncretized again when the next event reports that same row as deselected.
        /// </summary>
        private PreparerWindow.ViewModel.EmployeeViewModel m_previouslySelectedEmployee = null;

        /// <summary>
        /// Casts to the 2021 company type; a company of any other type throws InvalidCastException.
        /// </summary>
        private AcaSupport.F1095B.Y2021.Company getCompany()
        {
            return (AcaSupport.F1095B.Y2021.Company)WindowVm.CompanyVm.Company;
        }

        /// <summary>
        /// Same cast rule for employees: anything but the 2021 employee type throws.
        /// </summary>
        private AcaSupport.F1095B.Y2021.Employee getEmployee(Employee employee)
        {
            return (AcaSupport.F1095B.Y2021.Employee)employee;
        }

        /// <summary>
        /// Same cast rule for covered individuals.
        /// </summary>
        private AcaSupport.F1095B.Y2021.CoveredIndividual getCoveredIndividual(AcaSupport.Prototypes.CoveredIndividual coveredIndividual)
        {
            return (AcaSupport.F1095B.Y2021.CoveredIndividual)coveredIndividual;
        }

        // ----------------------------------------------------------------------
        // Initialization...
        public EmployeeUi()
        {
            InitializeComponent();

            // Tell the various column/cell selector classes about our controls...//
            EmployeeGridColumnManager.LeftGrid = this.employeesGrid;
            EmployeeGridColumnManager.CoveredIndividualsColumn = this.coveredIndividualsColumn;
            EmployeeGridColumnManager.CoveredIndividualsGrid = this.coveredIndividualsGrid;
            CoveredIndividualGridColumnManager.Grid = this.coveredIndividualsGrid;
            CoveredIndividualGridColumnManager.EmployeeLeftGrid = this.employeesGrid;
        }

        /// <summary>
        /// Detaches the PropertyChanged handler that subscribeToEvents attached for every employee
        /// still in WindowVm.Employees, then clears DataContext so the XAML bindings no longer
        /// point at this control.
        /// </summary>
        public void Cleanup()
        {
            foreach (PreparerWindow.ViewModel.EmployeeViewModel evm in WindowVm.Employees)
            {
                unsubscribeFromEvents(evm);
            }
            this.DataContext = null;
        }

        /// <summary>
        /// True while the employee grid's horizontal scroll value is at or below 1; splitter
        /// shadows are changed only when this flips.
        /// </summary>
        private bool employeesGridScrollAtLeftmost = true;
        /// <summary>
        /// Same flag for the covered individuals grid.
        /// </summary>
        private bool coveredIndividualsGridScrollAtLeftmost = true;

        /// <summary>
        /// Resets the employee grid's splitter shadows to hidden, hooks its horizontal scrollbar,
        /// starts in ContactInfo mode and selects the first employee, then calls
        /// IndeterminateLoadingWindow.HideLoading last.
        /// </summary>
        private void employeesGrid_Loaded(object sender, RoutedEventArgs e)
        {
            //// Fix up columns so that proper splitter shadows will appear in event of horizontal scrollbar...//
            GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[employeesGrid] = false;
            GridViewSplitterManager.FixHeaderRowColumnSplitters(employeesGrid);
            GridViewSplitterManager.CollapseAllRowColumnSplitterShadows(employeesGrid);

            // The scrollbar is looked up among the grid's visual children, which is only attempted
            // once the grid reports IsLoaded.
            if( employeesGrid.IsLoaded == true )
            {
                hookupEmployeesGridScrollbars();
            }

            Logger.Log("Initializing view mode...");
            // Setting StepMode fills every employee's HighlightedProperties with the columns of
            // the ContactInfo category.
            this.StepMode = StepModes.ContactInfo;

            // With no employees nothing is selected.
            if (WindowVm.Employees.Count > 0)
            {
                setSelectedEmployee(WindowVm.Employees[0]);
            }

            IndeterminateLoadingWindow.HideLoading();
        }

        /// <summary>
        /// Attaches the shadow toggle to the employee grid's horizontal scrollbar, found by its
        /// template part name; if the template has no such part, nothing is hooked and shadows
        /// never toggle.
        /// </summary>
        private void hookupEmployeesGridScrollbars()
        {
            //Look for a scroll bar directly under the grid...//
            var scrollBar = employeesGrid.ChildrenOfType<ScrollBar>().Where(b => b.Name == "PART_HorizontalScrollBar").FirstOrDefault();
                
            if(scrollBar != null)
            {
                //We hook it up here, directly to our event...//
                scrollBar.ValueChanged += horizontalScrollBar1_ValueChanged;
            }
        }

        /// <summary>
        /// False until coveredIndividualsGrid_Loaded first runs; only that first run forces all of
        /// this grid's shadows hidden.
        /// </summary>
        private bool hasLoaded = false;

        /// <summary>
        /// Set once the covered individuals grid's horizontal scrollbar has been found and hooked;
        /// until then a ScrollChanged handler keeps trying.
        /// </summary>
        private bool hookedUpCoveredIndividualsGridScrollBars;

        /// <summary>
        /// On the first load the shadow state is recorded as hidden and all shadows are collapsed;
        /// later loads keep whatever state was recorded by the scroll handler.
        /// </summary>
        private void coveredIndividualsGrid_Loaded(object sender, RoutedEventArgs e)
        {
            //// Fix up columns so that proper splitter shadows will appear in event of horizontal scrollbar...//
            if (hasLoaded == false)
            {
                GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[coveredIndividualsGrid] = false;
                GridViewSplitterManager.CollapseAllRowColumnSplitterShadows(coveredIndividualsGrid);
            }
            // Header splitters are fixed on every load, not only the first.
            GridViewSplitterManager.FixHeaderRowColumnSplitters(coveredIndividualsGrid);

            // Row shadows are collapsed again unless the recorded state for this grid says they
            // are visible, for example after a reload while the grid is scrolled to the right.
            if (GridViewSplitterManager.AreSplitterShadowsVisibleForGrid.ContainsKey(coveredIndividualsGrid)==false
                || GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[coveredIndividualsGrid] == false)
            {
                GridViewSplitterManager.CollapseRowColumnSplitterShadows(coveredIndividualsGrid);
            }
            hasLoaded = true;
        }

        /// <summary>
        /// The work is queued at Render priority so it runs after the newly shown tab has laid out
        /// the grid and its template parts exist.
        /// </summary>
        private void coveredIndividualsTab_Selected(object sender, RoutedEventArgs e)
        {
            this.coveredIndividualsGrid.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (this.coveredIndividualsGrid.IsLoaded)
                {
                    // If no scrollbar is found here, a ScrollChanged handler is attached to the
                    // grid's first ScrollViewer to try again once a horizontal scrollbar appears.
                    hookupCoveredIndividualsGridScrollbars();
                    if (!hookedUpCoveredIndividualsGridScrollBars)
                    {
                        var scrollViewer = coveredIndividualsGrid.ChildrenOfType<ScrollViewer>().FirstOrDefault();
                        if (scrollViewer != null)
                        {
                            scrollViewer.ScrollChanged += coveredIndividualsGrid_ScrollViewer_ScrollChanged;
                        }
                    }
                }
            }), DispatcherPriority.Render, null);
        }

        // Grid scrollbars are hidden unless needed...
        private void coveredIndividualsGrid_ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Once the scrollbar has been hooked, the next ScrollChanged event detaches this
            // handler, so the retries stop.
            var scrollViewer = sender as ScrollViewer;
            if (scrollViewer == null) return;

            if (hookedUpCoveredIndividualsGridScrollBars)
            {
                scrollViewer.ScrollChanged -= coveredIndividualsGrid_ScrollViewer_ScrollChanged;
            }

            // The scrollbar part is only searched for while the viewer reports its horizontal
            // scrollbar as visible.
            if (scrollViewer.ComputedHorizontalScrollBarVisibility == Visibility.Visible)
            {
                hookupCoveredIndividualsGridScrollbars();
            }
        }

        /// <summary>
        /// Attaches the shadow toggle to the covered individuals grid's horizontal scrollbar part
        /// and records success in hookedUpCoveredIndividualsGridScrollBars.
        /// </summary>
        private void hookupCoveredIndividualsGridScrollbars()
        {
            var scrollbar = coveredIndividualsGrid.ChildrenOfType<ScrollBar>().Where(b => b.Name == "PART_HorizontalScrollBar").FirstOrDefault();

            if (scrollbar != null)
            {
                scrollbar.ValueChanged += coveredIndividualsGrid_HorizontalScrollBar_ValueChanged;
                hookedUpCoveredIndividualsGridScrollBars = true;
            }
        }

        /// <summary>
        /// Shows the splitter shadows when the employee grid scrolls past 1 and hides them at 1 or
        /// below, acting only when the side changes: scrolling 0 to 30 shows them once, 30 to 60
        /// does nothing, and back to 0.5 hides them. The state is also recorded in
        /// AreSplitterShadowsVisibleForGrid.
        /// </summary>
        private void horizontalScrollBar1_ValueChanged(object sender,
            RoutedPropertyChangedEventArgs<double> e)
        {
            if(e.NewValue<=1 && employeesGridScrollAtLeftmost == false)
            {
                GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[employeesGrid] = false;
                GridViewSplitterManager.CollapseAllRowColumnSplitterShadows(employeesGrid);
                employeesGridScrollAtLeftmost = true;
            }
            else if(e.NewValue>1 && employeesGridScrollAtLeftmost == true)
            {
                GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[employeesGrid] = true;
                GridViewSplitterManager.ShowAllRowColumnSplitterShadows(employeesGrid);
                employeesGridScrollAtLeftmost = false;
            }
        }

        /// <summary>
        /// Same threshold logic for the covered individuals grid; the state recorded here is what
        /// coveredIndividualsGrid_Loaded checks on a reload.
        /// </summary>
        private void coveredIndividualsGrid_HorizontalScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (e.NewValue <= 1 && coveredIndividualsGridScrollAtLeftmost == false)
            {
                GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[coveredIndividualsGrid] = false;
                GridViewSplitterManager.CollapseAllRowColumnSplitterShadows(coveredIndividualsGrid);
                coveredIndividualsGridScrollAtLeftmost = true;
            }
            else if (e.NewValue > 1 && coveredIndividualsGridScrollAtLeftmost == true)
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
        /// Rebuilds this step from the document: sets window flags, creates a new Vm with its
        /// dropdown lists, builds one EmployeeViewModel per company employee and selects the first.
        /// m_acaDoc must be assigned before loadLists, which reads its Company.
        /// </summary>
        public void Init(AcaDoc acaDoc, PreparerWindow.ViewModel windowVm)
        {
            this.WindowVm = windowVm;
            WindowVm.IsSideBarCollapsed = false;
            WindowVm.IsMetaEditEnabled = false;
            WindowVm.IsColumnSelected = false;

            this.Vm = new ViewModel();
            this.DataContext = this; // With this approach, the process step must be constructed each time you create a new Preparer ViewModel...
            this.m_acaDoc = acaDoc;

            Logger.Log("Loading lists...");
            this.loadLists();

            Logger.Log("Preparing employees...");

            var employeesList = this.WindowVm.CompanyVm.Company.Employees;
            
            // The SortBy column, with its label and textbox, is shown only if at least one
            // employee has a non-empty SortBy value; EmployeeId below follows the same rule.
            this.sortByColumn.IsVisible = employeesList.Any(e => !string.IsNullOrEmpty(e.Get<string>("SortBy")));
            this.groupIdLabel.Visibility = !this.sortByColumn.IsVisible ? Visibility.Collapsed : Visibility.Visible;
            this.groupIdTextbox.Visibility = !this.sortByColumn.IsVisible ? Visibility.Collapsed : Visibility.Visible;

            this.employeeIdColumn.IsVisible = employeesList.Any(e => !string.IsNullOrEmpty(e.Get<string>("EmployeeId")));
            this.employeeIdLabel.Visibility = !this.employeeIdColumn.IsVisible ? Visibility.Collapsed : Visibility.Visible;
            this.employeeIdTextbox.Visibility = !this.employeeIdColumn.IsVisible ? Visibility.Collapsed : Visibility.Visible;

            // New collections replace any left from an earlier Init.
            WindowVm.Employees = new ObservableCollection<PreparerWindow.ViewModel.EmployeeViewModel>();
            WindowVm.CoveredIndividuals = new System.Collections.ObjectModel.ObservableCollection<PreparerWindow.ViewModel.CoveredIndividualViewModel>();

            foreach (Employee employee in employeesList)
            {
                // Both counts start from the employee's current covered individuals; employees
                // added later through addExistingEmployee get no CoveredIndividualOriginalCount.
                var employeeVm = new PreparerWindow.ViewModel.EmployeeViewModel
                {
                    Employee = employee,
                    ValidationErrors = employee.PropertyValidationErrors,
                    HighlightedProperties = new ObservableCollection<string>(),
                    CoveredIndividualCount = employee.CoveredIndividuals.Count,
                    CoveredIndividualOriginalCount = employee.CoveredIndividuals.Count,
                };
                employeeVm.Employee.HaveCoveredIndividualsChanged = false;
                this.WindowVm.Employees.Add(employeeVm);
                // Each subscription made here is undone in Cleanup.
                subscribeToEvents(employeeVm);

                // Only covered individuals are validated while loading; employees themselves are
                // validated by Validate.
                ValidationManager.Instance.ValidateAllCoveredIndividuals(this.m_acaDoc.Company, employee);
            }

            // The first employee is selected, then the covered individual list is rebuilt for it.
            if (employeesList.Count > 0)
            {
                this.setSelectedEmployee(WindowVm.Employees[0]);
                EmployeeUiShared.ResetCoveredIndividuals(false);
            }

            PreparerWindow.Instance.Vm.IsSideBarCollapsed = false;
        }

        public void InitUpdate(AcaDoc acaDoc, PreparerWindow.ViewModel windowVm)
        {
        }
        
        #region Data service calls...
        /// <summary>
        /// Lists are calculated without a company first and then for the document's company, after
        /// which each dropdown gets an empty first entry.
        /// </summary>
        private void loadLists()
        {
            // Lists...
            ListManager.Instance.CalculateLists(null);
            ListManager.Instance.CalculateLists(m_acaDoc.Company);
            
            this.Vm.PolicyOriginCodes = createDropdownListWithEmptySelection(ListManager.Instance.Lists["PolicyOriginCodes"]);
            this.Vm.CountryCodes = createDropdownListWithEmptySelection(GlobalListManager.Instance.Lists["CountryCodes"]);
            this.Vm.States = createDropdownListWithEmptySelection(GlobalListManager.Instance.Lists["States"]);
            // Coverage providers are kept as objects while the dropdown receives their GetOcpId
            // values.
            this.m_coverageProviders = AcaSupport.F1095B.CoverageProvider.GetUniqueCoverageProviders(m_acaDoc.Company);
            this.Vm.CoverageProviders = createDropdownListWithEmptySelection(this.m_coverageProviders.Select(cp => cp.GetOcpId()));
        }

        /// <summary>
        /// Returns a new collection with an empty string in front of the items: for A, B the result
        /// is "", A, B, and for no items just the single empty entry.
        /// </summary>
        private ObservableCollection<string> createDropdownListWithEmptySelection(IEnumerable<string> items)
        {
            var list = new List<string>();
            list.Add(""); // Give the user a blank selection option...//
            list.AddRange(items);
            return new ObservableCollection<string>(list);
        }
        #endregion

        #region Work methods...
        /// <summary>
        /// Routes every property change of the employee entity to
        /// EmployeeUiShared.OnPropertyChanged; subscribing the same view model twice attaches the
        /// handler twice, so calls are paired with unsubscribeFromEvents.
        /// </summary>
        private void subscribeToEvents(PreparerWindow.ViewModel.EmployeeViewModel employeeVm)
        {
            employeeVm.Employee.PropertyChanged += EmployeeUiShared.OnPropertyChanged;
        }
        private void unsubscribeFromEvents(PreparerWindow.ViewModel.EmployeeViewModel employeeVm)
        {
            employeeVm.Employee.PropertyChanged -= EmployeeUiShared.OnPropertyChanged;
        }
        #endregion

        public UserControl Control
        {
            get { return this; }
        }

        /// <summary>
        /// Maps a process step to a StepMode, which sets the highlighted columns, to the tab
        /// showing them, and to the column the selected row scrolls to. Any step not listed throws
        /// NotImplementedException before the covered individual list is reset.
        /// </summary>
        public void SetStep(ProcessStep step)
        {
            if (step == ProcessStepFlow.EmployeeInfoContactInfoStep)
            {
                this.StepMode = StepModes.ContactInfo;
                this.tabControl.SelectedItem = this.employeeEntryTab;
                // Without a selected row nothing scrolls; the mode and tab still change.
                var selectedItem = this.employeesGrid.SelectedItem;
                if (selectedItem != null)
                {
                    this.employeesGrid.ScrollIntoView(selectedItem, this.ssnColumn);
                }
            }
            else if (step == ProcessStepFlow.EmployeeInfoPolicyOriginCodeStep)
            {
                this.StepMode = StepModes.PolicyOriginCode;
                this.tabControl.SelectedItem = this.employeeEntryTab;
                var selectedItem = this.employeesGrid.SelectedItem;
                if (selectedItem != null)
                {
                    this.employeesGrid.ScrollIntoView(selectedItem, this.policyOriginCodeColumn);
                }
            }
            else if (step == ProcessStepFlow.EmployeeInfoCoveredIndividualsStep)
            {
                this.StepMode = StepModes.CoveredIndividuals;
                this.tabControl.SelectedItem = this.coveredIndividualsTab;
                var selectedItem = this.employeesGrid.SelectedItem;
                if (selectedItem != null)
                {
                    this.employeesGrid.ScrollIntoView(selectedItem, this.coveredIndividualsColumn);
                }
            }
            else if (step == ProcessStepFlow.EmployeeInfoElectronicDeliveryStep)
            {
                this.StepMode = StepModes.ElectronicDelivery;
                this.tabControl.SelectedItem = this.employeeEntryTab;
                var selectedItem = this.employeesGrid.SelectedItem;
                if (selectedItem != null)
                {
                    this.employeesGrid.ScrollIntoView(selectedItem, this.emailAddressColumn);
                }
            }
            else
            {
                throw new NotImplementedException();
            }
            EmployeeUiShared.ResetCoveredIndividuals(false);
        }

        /// <summary>
        /// Validates every employee first, then the company data.
        /// </summary>
        public void Validate()
        {
            ValidationManager.Instance.ValidateAllEmployees(this.m_acaDoc.Company);

            ValidationManager.Instance.ValidateCompanyData(this.m_acaDoc.Company);
        }

        /// <summary>
        /// Runs the entity definitions' syncretize handlers on one employee; called when an
        /// employee is added and when a row loses the selection.
        /// </summary>
        private void runEmployeeSyncretize(Employee employee)
        {
            EntityDefManager.Instance.RunSyncretizeHandlers(employee);
        }

        /// <summary>
        /// Takes the user to a validation error: finds the employee by EntityId, selects it in row
        /// mode, focuses the control whose Tag names the property, chooses the tab by entity name
        /// and scrolls to the matching column. An error for an employee not in the list does
        /// nothing.
        /// </summary>
        public void SetFocus(EntityValidationError error)
        {
            var errorEmployee = this.WindowVm.Employees.Where(e => e.Employee.EntityId == error.EntityId).SingleOrDefault();
            if (errorEmployee == null) return;

            setToRowSelectionMode();
            this.WindowVm.SelectedEmployee = errorEmployee;

            // An error with an empty property name only opens the covered individuals tab; no
            // control or column gets focus.
            if (error.PropertyName == "")
            {
                this.tabControl.SelectedItem = this.coveredIndividualsTab;
                return;
            }

            // A Tag is a semicolon-separated list of prefix|name pairs and only PROP pairs count,
            // so Tag "PROP|Ssn;X|Foo" matches an error on Ssn. The first match in visual tree
            // order gets focus.
            var errorControl = FindVisualChild
                .GetAllChildren(this)
                .OfType<FrameworkElement>()
                .Where(c =>
                {
                    if (c.Tag == null) return false;
                    foreach (var item in c.Tag.ToString().Split(";".ToCharArray()))
                    {
                        var prefixProp = item.Split("|".ToCharArray());
                        if (prefixProp.Length == 0) return false;
                        if (prefixProp[0] != "PROP") continue;
                        if (prefixProp[1] == error.PropertyName) return true;
                    }
                    return false;
                })
                .FirstOrDefault();

            if (errorControl != null) errorControl.Focus();

            // Errors whose EntityName is Employee open the entry tab; every other entity name
            // opens the covered individuals tab.
            if (error.EntityName == "Employee")
            {
                this.tabControl.SelectedItem = this.employeeEntryTab;
            }
            else
            {
                this.tabControl.SelectedItem = this.coveredIndividualsTab;
            }

            setFocusColumn(errorEmployee, error);
        }

        /// <summary>
        /// Scrolls to the first bound employee column whose binding path equals the error's
        /// property name; if no column matches, nothing scrolls.
        /// </summary>
        private void setFocusColumn(PreparerWindow.ViewModel.EmployeeViewModel employee, EntityValidationError error)
        {
            foreach (var column in this.employeesGrid.Columns.OfType<GridViewBoundColumnBase>())
            {
                if (RadGridViewUtility.GetColumnPath(column) == error.PropertyName)
                {
                    this.employeesGrid.ScrollIntoView(employee, column);
                    return;
                }
            }
        }

        #region Controls events...
        private void AddCoveredIndividualLink_Click(object sender, RoutedEventArgs e)
        {
            this.AddCoveredIndividual();
        }

        private void AddCoveredIndividualMenuItem_Click(object sender, RoutedEventArgs e)
        {
            this.AddCoveredIndividual();
        }
        #endregion

        // ----------------------------------------------------------------------
        public void AddEmployee()
        {
            // Adds a blank employee, then scrolls to it, opens the entry tab and focuses the SSN
            // box.
            this.finishAddEmployee(addEmployee());
        }
        
        // ----------------------------------------------------------------------
        public void AddExistingEmployee(Employee employee)
        {
            // The cast throws for an employee that is not the 2021 type.
            this.finishAddEmployee(addExistingEmployee((AcaSupport.F1095B.Y2021.Employee)employee));
        }

        /// <summary>
        /// Scrolls to the new row and focuses the SSN box; AddMultipleEmployees skips this per row
        /// and focuses the box once at the end.
        /// </summary>
        private void finishAddEmployee(PreparerWindow.ViewModel.EmployeeViewModel employeeVm)
        {
            this.employeesGrid.ScrollIntoView(employeeVm);
            this.tabControl.SelectedItem = this.employeeEntryTab;
            this.ssnTextbox.Focus();
        }

        private PreparerWindow.ViewModel.EmployeeViewModel addEmployee()
        {
            // A new employee gets CountryCode US when it has none.
            var employee = new AcaSupport.F1095B.Y2021.Employee();
            if (string.IsNullOrEmpty(employee.CountryCode)) employee.CountryCode = "US";
            return addExistingEmployee(employee);
        }

        /// <summary>
        /// Adds the employee to the company list and a matching view model to WindowVm.Employees,
        /// selects it, runs its syncretize handlers, records it in SessionEdits and adds its main
        /// covered individual. With change tracking on, the employee and that first covered
        /// individual are marked Inserted, which later lets removal delete them outright instead of
        /// through the correction path.
        /// </summary>
        private PreparerWindow.ViewModel.EmployeeViewModel addExistingEmployee(AcaSupport.F1095B.Y2021.Employee employee)
        {
            if (Entity.IsChangeTrackingEnabled) employee.AcdStatus = AcdStatus.Inserted;
            WindowVm.CompanyVm.Company.Employees.Add(employee);

            var employeeVm = new PreparerWindow.ViewModel.EmployeeViewModel
                {
                    Employee = employee,
                    HighlightedProperties = new ObservableCollection<string>(),
                    CoveredIndividualCount = employee.CoveredIndividuals.Count,
                    ValidationErrors = employee.PropertyValidationErrors,
                };
            subscribeToEvents(employeeVm);
            this.WindowVm.Employees.Add(employeeVm);
            this.WindowVm.SelectedEmployee = employeeVm;

            runEmployeeSyncretize(employeeVm.Employee);

            SessionEdits.AddEmployee(employeeVm.Employee);

            // Add a "main covered individual" as well...//
            EmployeeUiShared.ApplySpecialCoveredIndividualBehavior(employeeVm, true);

            // Relies on ApplySpecialCoveredIndividualBehavior having put at least one covered
            // individual in the list.
            if (Entity.IsChangeTrackingEnabled) employeeVm.Employee.CoveredIndividuals[0].AcdStatus = AcdStatus.Inserted;

            return employeeVm;
        }

        // ----------------------------------------------------------------------
        public void AddCoveredIndividual()
        {
            this.addCoveredIndividual();
        }

        /// <summary>
        /// Requires a selected employee. Adds a new covered individual to that employee's entity
        /// and a view model to WindowVm.CoveredIndividuals, selects it, raises
        /// CoveredIndividualCount by one and sets HasCoveredIndividuals.
        /// </summary>
        private PreparerWindow.ViewModel.CoveredIndividualViewModel addCoveredIndividual()
        {
            var coveredIndividual = new AcaSupport.F1095B.Y2021.CoveredIndividual();
            if (Entity.IsChangeTrackingEnabled) coveredIndividual.AcdStatus = AcdStatus.Inserted;
            this.WindowVm.SelectedEmployee.Employee.CoveredIndividuals.Add(coveredIndividual);

            var coveredIndividualVm = EmployeeUiShared.CreateCoveredIndividualVm(coveredIndividual);
            this.WindowVm.CoveredIndividuals.Add(coveredIndividualVm);
            this.WindowVm.SelectedCoveredIndividual = coveredIndividualVm;
            this.WindowVm.SelectedEmployee.CoveredIndividualCount++;
            this.WindowVm.HasCoveredIndividuals = true;

            // The new covered individual is validated first, then its employee, whose checks can
            // depend on its covered individuals.
            ValidationManager.Instance.ValidateCoveredIndividualData(this.WindowVm.CompanyVm.Company, this.WindowVm.SelectedEmployee.Employee, coveredIndividual);
            ValidationManager.Instance.ValidateEmployeeData(this.m_acaDoc.Company, this.WindowVm.SelectedEmployee.Employee);
            return coveredIndividualVm;
        }

        // ----------------------------------------------------------------------
        public void AddMultipleCoveredIndividuals()
        {
            // numToAdd is filled in by the dialog; a false result cancels without adding anything.
            var numToAdd = 0;
            var window = new AddMultipleCoveredIndividualsWindow { Owner = PreparerWindow.Instance };
            if (window.ShowDialog(ref numToAdd) == false) return;

            PreparerWindow.ViewModel.CoveredIndividualViewModel coveredIndividualVmToScrollTo = null;
            // Asking for 3 adds three rows, each becoming the selected covered individual in turn
            // and each validated as it is added; the grid then scrolls to the first of them.
            for (var i = 0; i < numToAdd; i++)
            {
                var coveredIndividualVm = this.addCoveredIndividual();
                if (i == 0) coveredIndividualVmToScrollTo = coveredIndividualVm;
            }

            this.coveredIndividualsGrid.ScrollIntoView(coveredIndividualVmToScrollTo);
            this.tabControl.SelectedItem = this.coveredIndividualsTab;
        }

        // ----------------------------------------------------------------------
        public void RemoveSelectedEmployee()
        {
            // With no employee selected nothing happens; otherwise any open cell edit is cancelled
            // before the row is touched.
            if (WindowVm.SelectedEmployee == null) return;

            var selectedEmployeeVM = WindowVm.SelectedEmployee;
            PreparerWindow.ViewModel.EmployeeViewModel nextSelectedEmployeeVm = null;

            this.employeesGrid.CancelEdit();

            // Under change tracking, an employee not inserted this session goes through
            // RemoveEmployeeForCorrection and stays selected; m_isResettingSelectedEmployee is
            // held during that call so the selection and tab handlers ignore what it triggers.
            if (Entity.IsChangeTrackingEnabled && selectedEmployeeVM.Employee.AcdStatus != AcdStatus.Inserted)
            {
                this.m_isResettingSelectedEmployee = true;
                EmployeeUiShared.RemoveEmployeeForCorrection(selectedEmployeeVM.Employee);
                this.m_isResettingSelectedEmployee = false;
                nextSelectedEmployeeVm = selectedEmployeeVM;
            }
            else
            {
                // Otherwise the view model and entity are removed and the row now at the same
                // position is selected. With three employees, removing index 2 leaves two, so
                // index drops to 1; removing the only employee gives -1 and selects nothing new.
                var index = WindowVm.Employees.IndexOf(selectedEmployeeVM);
                WindowVm.Employees.Remove(selectedEmployeeVM);
                var employees = this.getCompany().Employees;
                employees.Remove(selectedEmployeeVM.Employee);

                if (index >= employees.Count)
                    index--;
                if (index >= 0)
                    nextSelectedEmployeeVm = WindowVm.Employees[index];
                else
                    nextSelectedEmployeeVm = null;
            }

            // Remove all validation errors on the emploee, and the employee's covered individuals too...//
            AggregatedSummaryValidationErrors.Instance.RemoveAll(e => e.EntityId == selectedEmployeeVM.Entity.EntityId);
            // In both branches the removal is recorded in SessionEdits and the covered individual
            // list is rebuilt.
            SessionEdits.RemoveEmployee(selectedEmployeeVM.Employee);

            EmployeeUiShared.ResetCoveredIndividuals(false);

            // When no next employee was found, SelectedEmployee is left as it is.
            if (nextSelectedEmployeeVm != null) WindowVm.SelectedEmployee = nextSelectedEmployeeVm;
        }

        // ----------------------------------------------------------------------
        public void RemoveSelectedCoveredIndividual()
        {
            // Nothing happens when no covered individual is selected or the selected one is
            // already Deleted or InsertedThenDeleted.
            if (WindowVm.SelectedCoveredIndividual == null || WindowVm.SelectedCoveredIndividual.CoveredIndividual.AcdStatus == AcdStatus.Deleted || WindowVm.SelectedCoveredIndividual.CoveredIndividual.AcdStatus == AcdStatus.InsertedThenDeleted)
                return;

            var selectedCoveredIndividualVm = WindowVm.SelectedCoveredIndividual;
            // Errors for this covered individual leave the summary before it is removed.
            AggregatedSummaryValidationErrors.Instance.RemoveAll(e => e.EntityId == selectedCoveredIndividualVm.Entity.EntityId);
            PreparerWindow.ViewModel.CoveredIndividualViewModel nextSelectedCoveredIndividual = null;
            this.coveredIndividualsGrid.CancelEdit();

            // index is the row's position among rows that are neither Deleted nor
            // InsertedThenDeleted, taken before the removal changes that list.
            var index = WindowVm.CoveredIndividuals.Where(i => i.CoveredIndividual.AcdStatus != AcdStatus.Deleted && i.CoveredIndividual.AcdStatus != AcdStatus.InsertedThenDeleted)
                .FindIndex(i => i == selectedCoveredIndividualVm);
            // Under change tracking, a row not inserted this session goes through
            // RemoveCoveredIndividualForCorrection and stays in the collection; otherwise it
            // leaves both the view model list and the employee entity.
            if (Entity.IsChangeTrackingEnabled && selectedCoveredIndividualVm.CoveredIndividual.AcdStatus != AcdStatus.Inserted)
            {
                EmployeeUiShared.RemoveCoveredIndividualForCorrection(selectedCoveredIndividualVm.CoveredIndividual);
                nextSelectedCoveredIndividual = selectedCoveredIndividualVm;
            }
            else
            {
                // Selection is cleared before the row leaves the collection.
                WindowVm.SelectedCoveredIndividual = null;
                WindowVm.CoveredIndividuals.Remove(selectedCoveredIndividualVm);
                this.getEmployee(WindowVm.SelectedEmployee.Employee).CoveredIndividuals.Remove(selectedCoveredIndividualVm.CoveredIndividual);
                WindowVm.SelectedEmployee.CoveredIndividualCount--;
                if (WindowVm.SelectedEmployee.CoveredIndividualCount == 0)
                    WindowVm.HasCoveredIndividuals = false;

                //Select the next one in the list that is visible...//
                if (index < WindowVm.CoveredIndividuals.Count)
                {
                    nextSelectedCoveredIndividual = WindowVm.CoveredIndividuals[index];
                }
                else if (WindowVm.CoveredIndividuals.Count > 0)
                {
                    nextSelectedCoveredIndividual = WindowVm.CoveredIndividuals[WindowVm.CoveredIndividuals.Count - 1];
                }
            }

            //Now if our next selected item is not visible, pick the last visible one...//
            var visibleItems = WindowVm.CoveredIndividuals.Where(i => i.CoveredIndividual.AcdStatus != AcdStatus.Deleted && i.CoveredIndividual.AcdStatus != AcdStatus.InsertedThenDeleted);
            // The choice made above is replaced by the row now at the same visible position, or
            // the last visible row when that position is past the end. Visible rows A, B, C with B
            // removed leave A, C, so index 1 picks C; removing C leaves A, B and picks B.
            var visibleCount = visibleItems.Count();
            if (index > -1 && index < visibleCount)
            {
                nextSelectedCoveredIndividual = visibleItems.ElementAt(index);
            }
            else if (visibleCount > 0)
            {
                nextSelectedCoveredIndividual = visibleItems.ElementAt(visibleCount - 1);
            }
            

            // All of the employee's covered individuals are revalidated after the removal.
            ValidationManager.Instance.ValidateAllCoveredIndividuals(this.m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);

            // The next row is selected only if it is still in the collection.
            if (nextSelectedCoveredIndividual != null && WindowVm.CoveredIndividuals.IndexOf(nextSelectedCoveredIndividual) > -1)
            {
                WindowVm.SelectedCoveredIndividual = nextSelectedCoveredIndividual;
            }

            // ResetCoveredIndividuals runs inside PerformActionWhilePreservingScrollViewerOffsets,
            // with an argument telling it whether a next row was chosen.
            EmployeeUiShared.PerformActionWhilePreservingScrollViewerOffsets(coveredIndividualsGrid, () =>
                {
                    EmployeeUiShared.ResetCoveredIndividuals(nextSelectedCoveredIndividual != null);
                });
        }
        
        // ----------------------------------------------------------------------
        public StepModes StepMode
        {
            // Write-only: each mode maps to one column category passed to setHighlights, and a
            // value outside the enum throws NotImplementedException.
            set
            {
                switch (value)
                {
                    case StepModes.ContactInfo:
                        this.setHighlights("CONTACTINFO");
                        break;
                    case StepModes.PolicyOriginCode:
                        this.setHighlights("POLICYORIGINCODE");
                        break;
                    case StepModes.CoveredIndividuals:
                        this.setHighlights("COVEREDINDIVIDUALS");
                        break;
                    case StepModes.ElectronicDelivery:
                        this.setHighlights("ELECTRONICDELIVERY");
                        break;
                    case StepModes.CoverageProvider:
                        this.setHighlights("COVERAGEPROVIDER");
                        break;
                    default:
                        throw new NotImplementedException();
                }
            }
        }

        /// <summary>
        /// Collects the properties of employee grid columns whose ColumnCategory equals
        /// columnCategory, then makes that list the HighlightedProperties of every employee view
        /// model. Only the column types listed below carry a category; any other column keeps ""
        /// and never matches, since every caller passes a non-empty category.
        /// </summary>
        private void setHighlights(string columnCategory)
        {
            var properties = new List<string>();

            // Set highlight fields...//
            new Action<RadGridView>(grid =>
            {
                foreach (GridViewColumn column in grid.Columns)
                {
                    var currentCategory = "";
                    var currentPath = "";

                    if (column is MyGridViewCheckBoxColumn)
                    {
                        var col = (MyGridViewCheckBoxColumn)column;
                        currentCategory = col.ColumnCategory;
                        currentPath = col.DataMemberBinding.Path.Path;
                    }
                    else if (column is MyGridViewComboBoxColumn)
                    {
                        var col = (MyGridViewComboBoxColumn)column;
                        currentCategory = col.ColumnCategory;
                        currentPath = col.DataMemberBinding.Path.Path;
                    }
                    else if (column is MyGridViewDataColumn)
                    {
                        var col = (MyGridViewDataColumn)column;
                        currentCategory = col.ColumnCategory;
                        currentPath = col.DataMemberBinding.Path.Path;
                    }
                    else if (column is MyGridViewDataColumn2)
                    {
                        var col = (MyGridViewDataColumn2)column;
                        currentCategory = col.ColumnCategory;
                        currentPath = col.DataMemberBinding.Path.Path;
                    }
                    else if (column is SsnDataColumn)
                    {
                        var col = (SsnDataColumn)column;
                        currentCategory = col.ColumnCategory;
                        currentPath = col.DataMemberBinding.Path.Path;
                    }
                    else if (column is ZipCodeDataColumn)
                    {
                        var col = (ZipCodeDataColumn)column;
                        currentCategory = col.ColumnCategory;
                        currentPath = col.DataMemberBinding.Path.Path;
                    }
                    else if (column is EmpShareDataColumn)
                    {
                        var col = (EmpShareDataColumn)column;
                        currentCategory = col.ColumnCategory;
                        currentPath = col.DataMemberBinding.Path.Path;
                    }

                    if (currentCategory != columnCategory)
                        continue;

                    // Only the part after the last period is kept, so path Employee.Ssn gives Ssn;
                    // a path with no period is kept whole because LastIndexOf returns -1.
                    var lastPeriod = currentPath.LastIndexOf(".");
                    properties.Add(currentPath.Substring(lastPeriod + 1));
                }
            })(employeesGrid);
            foreach (var employee in WindowVm.Employees)
            {
                // Each employee's collection is cleared and refilled in place rather than
                // replaced, so existing bindings to it stay attached.
                employee.HighlightedProperties.Clear();
                foreach (var property in properties)
                {
                    employee.HighlightedProperties.Add(property);
                }
            }
        }

        /// <summary>
        /// Ignored while this control is changing the employee selection. Otherwise validates the
        /// selected employee, allows covered individual editing only when the covered individuals
        /// tab is selected, and rebuilds that list.
        /// </summary>
        private void TabControl_TabChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.m_isResettingSelectedEmployee == true) return;

            var tabControl = (TabControl)sender;

            this.validateSelectedEmployee();
            WindowVm.IsCoveredIndividualsEditingAvailable = tabControl.SelectedItem == coveredIndividualsTab;
            EmployeeUiShared.ResetCoveredIndividuals(false);
        }

        private void AddEmployeeButton_Click(object sender, RoutedEventArgs e)
        {
            this.AddEmployee();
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
        #region Employees Grid events...
        /// <summary>
        /// Handles a user change of employee row; ignored while a column is being selected or while
        /// either reentrancy flag is set. Clears any column selection, syncretizes the row being
        /// left, then sets SelectedEmployee with m_isResettingSelectedEmployee held so the handlers
        /// that triggers return early.
        /// </summary>
        private void employeesGrid_SelectedCellsChanged(object sender, Telerik.Windows.Controls.GridView.GridViewSelectedCellsChangedEventArgs e)
        {
            if (EmployeeGridColumnManager.Selector.IsSelectingColumn)
                return;

            if (this.m_isResettingSelectionUnit) return;
            if (this.m_isResettingSelectedEmployee) return;
            
            // De-select any column cells...//
            EmployeeGridColumnManager.Selector.SelectedColumns.Clear();
            WindowVm.IsColumnSelected = false;

            PreparerWindow.ViewModel.EmployeeViewModel newlySelectedEmployeeVm = null;
            PreparerWindow.ViewModel.EmployeeViewModel previouslySelectedEmployeeVm = null;

            // Only the first removed and the first added cell are used; each cell's Item is the
            // row's view model.
            if (e.RemovedCells.Count > 0 && e.RemovedCells[0] != null) previouslySelectedEmployeeVm = (PreparerWindow.ViewModel.EmployeeViewModel)e.RemovedCells[0].Item;

            if (e.AddedCells.Count > 0) newlySelectedEmployeeVm = (PreparerWindow.ViewModel.EmployeeViewModel)e.AddedCells[0].Item;

            // Perform syncretize on row that lost focus, if it is different from the newly selected...//
            if (previouslySelectedEmployeeVm != null && this.WindowVm.Employees.Contains(previouslySelectedEmployeeVm) == true &&
                newlySelectedEmployeeVm != previouslySelectedEmployeeVm &&
                previouslySelectedEmployeeVm != this.m_previouslySelectedEmployee
                && previouslySelectedEmployeeVm.Employee.AcdStatus != AcdStatus.Deleted)
            {
                // The row being left is syncretized only if it is still listed, differs from the
                // new row, is not Deleted and was not also the row deselected in the previous
                // event.
                this.runEmployeeSyncretize(previouslySelectedEmployeeVm.Employee);
            }

            // Remembered for that last check on the next event.
            this.m_previouslySelectedEmployee = previouslySelectedEmployeeVm;

            this.m_isResettingSelectedEmployee = true;
            // If the grid had to be switched back to single full-row selection, SelectedEmployee
            // is set to null first, so the assignment below sets it from null.
            if (this.setToRowSelectionMode() == false) this.WindowVm.SelectedEmployee = null;
            
            this.WindowVm.SelectedEmployee = newlySelectedEmployeeVm;
            this.employeeEntryTab.DataContext = null; // Force a binding update...//
            this.employeeEntryTab.DataContext = this;

            this.m_isResettingSelectedEmployee = false;
            EmployeeUiShared.ResetCoveredIndividuals(false);
            // Edit menus are re-evaluated once the new selection and its covered individuals are
            // in place.
            EmployeeGridColumnManager.EvaluateEditMenus();
        }

        /// <summary>
        /// Puts the employee grid into single full-row selection. Returns false when it had to
        /// switch and true when it already was; m_isResettingSelectionUnit is held during the
        /// switch so both SelectedCellsChanged handlers ignore the events it raises.
        /// </summary>
        private bool setToRowSelectionMode()
        {
            var isOkay = true;

            if (this.employeesGrid.SelectionUnit != GridViewSelectionUnit.FullRow || this.employeesGrid.SelectionMode != System.Windows.Controls.SelectionMode.Single)
            {
                this.m_isResettingSelectionUnit = true;
                this.employeesGrid.SelectionUnit = GridViewSelectionUnit.FullRow;
                this.employeesGrid.SelectionMode = System.Windows.Controls.SelectionMode.Single;
                this.m_isResettingSelectionUnit = false;
                isOkay = false;
            }

            return isOkay;
        }

        /// <summary>
        /// Starting an edit returns the grid to row mode, records the edited property on the
        /// selected employee and clears any covered individual column selection.
        /// </summary>
        private void employeesGrid_BeginningEdit(object sender, Telerik.Windows.Controls.GridViewBeginningEditRoutedEventArgs e)
        {
            this.setToRowSelectionMode();
            this.setEditingProperty(e.Cell.DataColumn.DataMemberBinding.Path.Path);

            CoveredIndividualGridColumnManager.Selector.SelectedColumns.Clear();
        }

        /// <summary>
        /// Clears EditingProperty on every employee view model, then stores the last path segment
        /// on the selected employee, so at most one employee has one set. A path
        /// Employee.Address.Zip would store Zip.
        /// </summary>
        private void setEditingProperty(string propertyName)
        {
            this.clearEditingProperty();

            var lastPeriod = propertyName.LastIndexOf(".");
            propertyName = propertyName.Substring(lastPeriod + 1);

            if (this.WindowVm.SelectedEmployee != null)
            {
                this.WindowVm.SelectedEmployee.EditingProperty = propertyName;
            }
        }

        private void clearEditingProperty()
        {
            this.WindowVm.Employees.Where(evm => !string.IsNullOrEmpty(evm.EditingProperty)).ToList().ForEach(evm =>
            {
                evm.EditingProperty = "";
            });
        }

        /// <summary>
        /// Ending a cell edit clears EditingProperty on all employees.
        /// </summary>
        private void employeesGrid_CellEditEnded(object sender, Telerik.Windows.Controls.GridViewCellEditEndedEventArgs e)
        {
            this.clearEditingProperty();
        }

        /// <summary>
        /// Sorts by one property, toggling direction per property in m_employeeSortDirections: the
        /// first sort of a property is ascending, the next descending, and so on.
        /// CoveredIndividualCount and CoveredIndividualVisibleCount compare as numbers; any other
        /// property is read as a string and compared with string.Compare in the current culture.
        /// </summary>
        private void sort(string propertyName, Dictionary<string, bool> sortDirections)
        {
            var isAscending = true;
            if (this.m_employeeSortDirections.ContainsKey(propertyName))
            {
                isAscending = !this.m_employeeSortDirections[propertyName];
            }
            this.m_employeeSortDirections[propertyName] = isAscending;

            var viewModels = this.WindowVm.Employees.ToList();
            // List.Sort is not a stable sort, so rows with equal values may change their relative
            // order.
            viewModels.Sort((x, y) =>
            {
                if (propertyName == "CoveredIndividualCount")
                {
                    return isAscending ? x.CoveredIndividualCount.CompareTo(y.CoveredIndividualCount) : -x.CoveredIndividualCount.CompareTo(y.CoveredIndividualCount);
                }
                else if (propertyName == "CoveredIndividualVisibleCount")
                {
                    return isAscending ? x.CoveredIndividualVisibleCount.CompareTo(y.CoveredIndividualVisibleCount) : -x.CoveredIndividualVisibleCount.CompareTo(y.CoveredIndividualVisibleCount);
                }
                var xValue = x.Entity.Get<string>(propertyName);
                var yValue = y.Entity.Get<string>(propertyName);
                // A null value sorts before any other value.
                return isAscending ? string.Compare(xValue, yValue) : -string.Compare(xValue, yValue);
            });

            // Push the sorted view models to the gui...//
            this.WindowVm.Employees.Clear();
            foreach (var vm in viewModels)
            {
                this.WindowVm.Employees.Add(vm);
            }

            // Update the viewmodels to the underlying model...//
            var company = this.WindowVm.CompanyVm.Company;
            // The company list is rebuilt in the same order, so the employee order in the model
            // matches the grid.
            company.Employees.Clear();
            foreach (var vm in viewModels)
            {
                company.Employees.Add(vm.Employee);
            }
        }
        #endregion

        #region Columns context menu events...
        private void EmployeeColumnCut_Click(object sender, RoutedEventArgs e)
        {
            this.employeeColumnCut();
        }

        /// <summary>
        /// Copies the selected column to the clipboard, then blanks it in every non-Deleted row and
        /// revalidates each changed employee; assumes a column is selected.
        /// </summary>
        private void employeeColumnCut()
        {
            // Copy first...//
            this.employeeColumnCopy();

            // Then clear fields...//
            var path = RadGridViewUtility.GetColumnPath(EmployeeGridColumnManager.Selector.SelectedColumns[0]);
            foreach (PreparerWindow.ViewModel.EmployeeViewModel item in EmployeeGridColumnManager.Selector.SelectedColumns[0].DataControl.Items)
            {
                if (item.Entity.AcdStatus != AcdStatus.Deleted)
                {
                    item.Entity.Set(path, "");
                    ValidationManager.Instance.ValidateEmployeeData(this.m_acaDoc.Company, item.Employee);
                }
            }
        }

        /// <summary>
        /// Copies the first selected employee column to the clipboard as text.
        /// </summary>
        private void employeeColumnCopy()
        {
            var path = RadGridViewUtility.GetColumnPath(EmployeeGridColumnManager.Selector.SelectedColumns[0]);
            var grid = (RadGridView)EmployeeGridColumnManager.Selector.SelectedColumns[0].DataControl;
            var copiedStringBuilder = new StringBuilder();
            foreach (PreparerWindow.ViewModel.EmployeeViewModel item in grid.Items)
            {
                // Values are written one per line in grid order, skipping deleted rows as paste
                // does. A null value is written as an empty line.
                if (item.Entity.AcdStatus == AcdStatus.Deleted) continue;
                copiedStringBuilder.AppendLine(Convert.ToString(item.Entity.Get(path)));
            }
            System.Windows.Clipboard.SetDataObject(copiedStringBuilder.ToString());
        }

        private void EmployeeColumnCopy_Click(object sender, RoutedEventArgs e)
        {
            this.employeeColumnCopy();
        }

        private void EmployeeColumnPaste_Click(object sender, RoutedEventArgs e)
        {
            this.employeeColumnPaste();
        }

        /// <summary>
        /// Pastes clipboard lines down the selected column: \r is removed, the text is split on \n,
        /// and each non-Deleted row takes the next line, then is syncretized and validated; rows
        /// past the last line are set to empty. A copy of three rows is "a\r\nb\r\nc\r\n", which
        /// splits into a, b, c and a final empty entry, so pasting into three rows writes a, b, c.
        /// </summary>
        private void employeeColumnPaste()
        {
            var path = RadGridViewUtility.GetColumnPath(EmployeeGridColumnManager.Selector.SelectedColumns[0]);
            var grid = (RadGridView)EmployeeGridColumnManager.Selector.SelectedColumns[0].DataControl;
            var copiedItems = System.Windows.Clipboard.GetText().Replace("\r", "").Split("\n".ToCharArray()).ToList();
            if (copiedItems.Count == 0) return;

            var copiedItemIndex = 0;
            foreach (PreparerWindow.ViewModel.EmployeeViewModel item in grid.Items)
            {
                if (item.Entity.AcdStatus != AcdStatus.Deleted)
                {
                    if (copiedItemIndex >= copiedItems.Count)
                    {
                        EmployeeUiShared.SetEmployeeProperty(item, path, "");
                    }
                    else
                    {
                        EmployeeUiShared.SetEmployeeProperty(item, path, copiedItems[copiedItemIndex++]);
                    }
                    EntityDefManager.Instance.RunSyncretizeHandlers(item.Employee);
                    ValidationManager.Instance.ValidateEmployeeData(this.m_acaDoc.Company, item.Employee);
                }
            }
        }
        #endregion

        #region Columns header context menu events...
        private void EmployeeColumnFind_Click(object sender, RoutedEventArgs e)
        {
            this.columnFind();
        }
        private FindDialog m_findDialog;

        /// <summary>
        /// Opens a FindDialog owned by the main window, passing findText and replaceText as its
        /// callbacks; columnFindAndReplace differs only in passing true as the first argument.
        /// </summary>
        private void columnFind()
        {
            if (this.m_findDialog != null) return;

            var dlg = new FindDialog { Owner = PreparerWindow.Instance };
            dlg.Closed += delegate { dlg = null; };
            dlg.Show(false, findText, this.replaceText);
        }

        /// <summary>
        /// Callback for the dialog's replace actions; null texts count as empty. Replace All needs
        /// a selected column, makes it the last search column and rewrites every non-Deleted
        /// employee's value there. A single replace changes only the last found employee and does
        /// nothing until a find has matched.
        /// </summary>
        private void replaceText(string findText, string replaceText, bool matchCase, bool matchEntireCellContents, bool isReplaceAllSelected)
        {
            if (findText == null) findText = "";
            if (replaceText == null) replaceText = "";

            if (isReplaceAllSelected == true)
            {
                if (EmployeeGridColumnManager.Selector.SelectedColumns.Count == 0)
                    return;
                this.m_lastSearchColumn = EmployeeGridColumnManager.Selector.SelectedColumns[0];
                var path = RadGridViewUtility.GetColumnPath(this.m_lastSearchColumn);

                // Replace All runs over every employee that is not deleted, and does not check
                // the values again afterwards.
                foreach (PreparerWindow.ViewModel.EmployeeViewModel found in WindowVm.Employees)
                {
                    if (found.Entity.AcdStatus == AcdStatus.Deleted) continue;
                    // A null cell value is treated as empty before replacing.
                    var foundValue = found.Entity.Get<string>(path) ?? "";
                    found.Entity.Set(path, this.executeReplace(foundValue, findText, replaceText, matchCase, matchEntireCellContents));
                }
            }
            else
            {
                if (this.m_lastSearchColumn == null) return;
                if (this.m_lastFoundEntity == null) return;

                var path = RadGridViewUtility.GetColumnPath(this.m_lastSearchColumn);
                var foundValue = this.m_lastFoundEntity.Get<string>(path);
                this.m_lastFoundEntity.Set(path, this.executeReplace(foundValue, findText, replaceText, matchCase, matchEntireCellContents));
            }
        }

        /// <summary>
        /// Whole-cell mode swaps the entire value only when it equals findText, with or without
        /// case. Otherwise every occurrence is replaced, and an empty value or findText comes back
        /// unchanged. The case-insensitive path escapes findText and doubles each $ in the
        /// replacement so both are taken literally: Main St with find st and replacement Street
        /// gives Main Street.
        /// </summary>
        private string executeReplace(string value, string findText, string replaceText, bool matchCase, bool matchEntireCellContents)
        {
            if (matchEntireCellContents)
            {
                if (matchCase)
                {
                    return findText == value ? replaceText : value;
                }
                else
                {
                    return string.Compare(findText, value, true) == 0 ? replaceText : value;
                }
            }
            else
            {
                if (string.IsNullOrEmpty(value) || findText.Length == 0)
                {
                    return value;
                }
                if (matchCase)
                {
                    return value.Replace(findText, replaceText);
                }
                else
                {
                    return Regex.Replace(value, Regex.Escape(findText), replaceText.Replace("$", "$$"), RegexOptions.IgnoreCase);
                }
            }
        }

        /// <summary>
        /// Column and employee entity of the last find match; the next find starts after this
        /// entity, and a single replace writes to it.
        /// </summary>
        private GridViewBoundColumnBase m_lastSearchColumn;
        private Entity m_lastFoundEntity;

        /// <summary>
        /// Searches the last search column for the next match after the last found employee,
        /// wrapping to the start, then selects that employee and starts editing the matching cell.
        /// Choosing a different column restarts the search from the top.
        /// </summary>
        private void findText(string findText, bool matchCase, bool matchEntireCellContents)
        {
            if (EmployeeGridColumnManager.Selector.SelectedColumns.Count != 0 &&
                EmployeeGridColumnManager.Selector.SelectedColumns[0] != this.m_lastSearchColumn)
            {
                this.m_lastSearchColumn = EmployeeGridColumnManager.Selector.SelectedColumns[0];
                this.m_lastFoundEntity = null;
            }
            if (this.m_lastSearchColumn == null) return;

            var sourceIndex = -1;
            var path = RadGridViewUtility.GetColumnPath(this.m_lastSearchColumn);
            if (this.m_lastFoundEntity != null)
            {
                var lastFoundViewModel = this.WindowVm.Employees.Where(vm => vm.Entity == this.m_lastFoundEntity).SingleOrDefault();
                sourceIndex = this.WindowVm.Employees.IndexOf(lastFoundViewModel);
            }

            // With five employees and the last match at index 3 the order is 4, 0, 1, 2, 3; with
            // the match at 4, or none yet, it is 0 to 4. A last match no longer in the list gives
            // IndexOf -1, so the search starts at 0.
            sourceIndex++;
            if (sourceIndex >= this.WindowVm.Employees.Count) sourceIndex = 0;

            var searchItemIndexes = Enumerable.Range(sourceIndex, this.WindowVm.Employees.Count - sourceIndex).ToList();
            if (sourceIndex > 0) searchItemIndexes.AddRange(Enumerable.Range(0, sourceIndex));

            foreach (var itemIndex in searchItemIndexes)
            {
                var item = this.WindowVm.Employees[itemIndex];
                var value = item.Entity.Get<string>(path);
                if (this.getIsSearchMatch(value, findText, matchCase, matchEntireCellContents))
                {
                    this.m_lastFoundEntity = item.Entity;
                    this.setSelectedEmployee(item);

                    var grid = (RadGridView)this.m_lastSearchColumn.DataControl;
                    grid.CurrentCellInfo = new GridViewCellInfo(item, this.m_lastSearchColumn);
                    grid.BeginEdit();
                    return;
                }
            }
        }

        /// <summary>
        /// Partial mode matches when value contains text, lower-casing both when case is ignored,
        /// so Smith matches mi; a null value never matches.
        /// </summary>
        private bool getIsSearchMatch(string value, string text, bool matchCase, bool matchEntireCellContents)
        {
            if (matchEntireCellContents)
            {
                // The ignore-case path uses ToLower in the current culture. A null cell value
                // does not match.
                return matchCase ? text == value : string.Compare(text, value, true) == 0;
            }
            else
            {
                return value != null && (matchCase ? value.Contains(text) : value.ToLower().Contains(text.ToLower()));
            }
        }


        /// <summary>
        /// Direction of the last sort per property name, true meaning ascending.
        /// </summary>
        private Dictionary<string, bool> m_employeeSortDirections = new Dictionary<string, bool>();


        private void EmployeeColumnSort_Click(object sender, RoutedEventArgs e)
        {
            this.employeeColumnSort();
        }

        /// <summary>
        /// Sorts by the first selected employee column; assumes one is selected.
        /// </summary>
        private void employeeColumnSort()
        {
            var path = RadGridViewUtility.GetColumnPath(EmployeeGridColumnManager.Selector.SelectedColumns[0]);
            this.sort(path, this.m_employeeSortDirections);
        }

        private void EmployeeColumnImportCsvFile_Click(object sender, RoutedEventArgs e)
        {
            this.columnImportCsvFile();
        }

        /// <summary>
        /// Reads lines of the form ssn,value and writes value into the selected employee column for
        /// the employee with that SSN, dashes ignored on both sides.
        /// </summary>
        private void columnImportCsvFile()
        {
            var dlg = new OpenFileDialog { Filter = "All Files|*.*", Title = "Select Import File" };
            var result = dlg.ShowDialog(PreparerWindow.Instance);
            if (!result.HasValue || !result.Value) return;

            try
            {
                var lines = System.IO.File.ReadAllLines(dlg.FileName);
                var path = RadGridViewUtility.GetColumnPath(EmployeeGridColumnManager.Selector.SelectedColumns[0]);
                var resultDict = new Dictionary<PreparerWindow.ViewModel.EmployeeViewModel, string>();
                var errorsDict = new Dictionary<string, string>(); // <ssn, error message>...//
                var isFirstValueFound = true;

                foreach (var line in lines)
                {
                    var split = line.Split(",".ToCharArray());
                    // Lines without a comma are skipped, and fields after the second are ignored,
                    // so a value containing a comma is cut at it.
                    if (split.Length < 2) continue;
                    
                    var ssn = split[0].Replace("-", "");

                    // SingleOrDefault throws if two employees share the same SSN once dashes are
                    // removed. The catch below then reports it and drops the whole import without
                    // applying any values.
                    var employeeSvm = this.WindowVm.Employees.Where(vm => this.getEmployee(vm.Employee).Ssn != null && this.getEmployee(vm.Employee).Ssn.Replace("-", "") == ssn).SingleOrDefault();
                    // Unmatched SSNs before the first matched line are skipped silently, as a
                    // header line would be; after that each one is collected for the error window,
                    // a later line for the same SSN replacing the earlier value.
                    if (employeeSvm == null)
                    {
                        if (isFirstValueFound == false)
                        {
                            errorsDict[ssn] = split[1];
                        }
                        continue;
                    }

                    // If an employee appears on several lines, the last value wins.
                    resultDict[employeeSvm] = split[1];
                    isFirstValueFound = false;
                }

                // The errors are shown before anything is written; a false result from the window
                // cancels the whole import.
                if (errorsDict.Count > 0)
                {
                    var window = new ImportCsvFileErrorsWindow { Owner = PreparerWindow.Instance };
                    if (window.ShowDialog(errorsDict) == false) return;
                }

                // Each value is written, then syncretized and validated for its employee.
                foreach (var kvp in resultDict)
                {
                    EmployeeUiShared.SetEmployeeProperty(kvp.Key, path, kvp.Value);
                    EntityDefManager.Instance.RunSyncretizeHandlers(kvp.Key.Employee);
                    ValidationManager.Instance.ValidateEmployeeData(this.WindowVm.CompanyVm.Company, kvp.Key.Employee);
                }
            }
            catch (Exception ex)
            {
                // Any exception, such as a failure reading the file, is shown in a message box.
                MessageBox.Show(ex.Message, "Import File", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Cancels the column header menu when the sender is not a Label, or when
        /// EmployeeGridColumnManager.OnContextMenuOpening returns false for its header cell.
        /// </summary>
        private void EmployeeColumnContextMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            var visual = sender as Label;

            if (visual == null)
            {
                e.Handled = true;
                return;
            }

            if (EmployeeGridColumnManager.OnContextMenuOpening((GridViewHeaderCell)visual.Parent, visual.ContextMenu, visual.Content.ToString()) == false)
            {
                e.Handled = true;
                return;
            }
        }

        private void EmployeeColumnFindAndReplace_Click(object sender, RoutedEventArgs e)
        {
            this.columnFindAndReplace();
        }

        private void columnFindAndReplace()
        {
            if (this.m_findDialog != null) return;

            var dlg = new FindDialog { Owner = PreparerWindow.Instance };
            dlg.Closed += delegate { dlg = null; };
            dlg.Show(true, findText, this.replaceText);
        }

        #endregion

        /// <summary>
        /// Handle Control-[x/c/v] events...
        /// </summary>
        public void HandleControlKey(Key key)
        {
            // Only if focus is within grid...//
            if (Keyboard.FocusedElement.GetType() != typeof(Telerik.Windows.Controls.GridView.GridViewCell)
                && EmployeeGridColumnManager.Selector.SelectedColumns.Count == 0
                && CoveredIndividualGridColumnManager.Selector.SelectedColumns.Count == 0)
                return;

            // Ctrl+C, V and X map to Copy, Paste and Cut; other keys do nothing. The check above
            // lets them through only when a grid cell has keyboard focus or a column is selected
            // in either grid.
            switch (key)
            {
                case Key.C:
                    this.Copy();
                    break;
                case Key.V:
                    this.Paste();
                    break;
                case Key.X:
                    this.Cut();
                    break;
            }
        }



        #region Rows context menu events...
        private void EmployeeRowCut_Click(object sender, RoutedEventArgs e)
        {
            this.employeeRowCut();
        }

        /// <summary>
        /// Copies the selected employee row, then clears its covered individuals and its data; a
        /// Deleted employee is left unchanged.
        /// </summary>
        private void employeeRowCut()
        {
            var viewModel = (PreparerWindow.ViewModel.EmployeeViewModel)this.employeesGrid.SelectedItem;
            var employee = this.getEmployee(viewModel.Employee);
            if (employee == null) return;
            if (employee.AcdStatus == AcdStatus.Deleted) return;

            this.employeeRowCopy();
            employee.CoveredIndividuals.Clear();
            employee.ClearData();
        }

        private void EmployeeRowCopy_Click(object sender, RoutedEventArgs e)
        {
            this.employeeRowCopy();
        }

        /// <summary>
        /// Writes the selected row's values as one tab-separated line, skipping the first grid
        /// column and ending with a tab; null values become empty. Every column after the first
        /// must be a bound column, since each is cast to GridViewBoundColumnBase.
        /// </summary>
        private void employeeRowCopy()
        {
            var viewModel = (PreparerWindow.ViewModel.EmployeeViewModel)this.employeesGrid.SelectedItem;
            var entity = viewModel.Entity;
            if (entity == null) return;

            var copiedStringBuilder = new StringBuilder();
            var isFirstRow = false;
            foreach (var column in this.employeesGrid.Columns)
            {
                if (isFirstRow == false)
                {
                    isFirstRow = true;
                }
                else
                {
                    var path = RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)column);
                    var value = entity.Get(path);
                    if (value == null)
                        value = "";
                    copiedStringBuilder.Append(value);
                    copiedStringBuilder.Append("\t");
                }
            }
            System.Windows.Clipboard.SetDataObject(copiedStringBuilder.ToString());
        }

        private void EmployeeRowPaste_Click(object sender, RoutedEventArgs e)
        {
            this.employeeRowPaste();
        }

        /// <summary>
        /// Splits the clipboard on tabs and writes the values into the selected row's columns in
        /// order, again skipping the first column. It stops when the values run out, and extra
        /// values, such as the empty one after the copy's trailing tab, are ignored. A Deleted row
        /// is not changed.
        /// </summary>
        private void employeeRowPaste()
        {
            var viewModel = (PreparerWindow.ViewModel.EmployeeViewModel)this.employeesGrid.SelectedItem;
            var entity = viewModel.Entity;
            if (entity == null) return;
            if (entity.AcdStatus == AcdStatus.Deleted) return;

            var copiedItems = System.Windows.Clipboard.GetText().Split("\t".ToCharArray()).ToList();
            if (copiedItems.Count == 0) return;

            var copiedItemIndex = 0;
            var isFirstRow = false;
            foreach (var column in this.employeesGrid.Columns)
            {
                if (isFirstRow == false)
                {
                    isFirstRow = true;
                }
                else
                {
                    if (copiedItemIndex >= copiedItems.Count) return;
                    var path = RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)column);
                    entity.Set(path, copiedItems[copiedItemIndex++]);
                }
            }
        }

        private void EmployeeRowDelete_Click(object sender, RoutedEventArgs e)
        {
            this.RemoveSelectedEmployee();
        }

        private void EmployeeRowInsert_Click(object sender, RoutedEventArgs e)
        {
            this.AddEmployee();
        }
        #endregion

        /// <summary>
        /// Acts on the first selection that applies: an employee column, a covered individual
        /// column, or selected covered individual rows. Employee rows are cut only from their
        /// context menu.
        /// </summary>
        public void Cut()
        {
            if (EmployeeGridColumnManager.Selector.SelectedColumns.Count > 0)
            {
                this.employeeColumnCut();
            }
            else if (CoveredIndividualGridColumnManager.Selector.SelectedColumns.Count > 0)
            {
                this.coveredIndividualColumnCut();
            }
            else if (this.coveredIndividualsGrid.SelectedItems.Count > 0)
            {
                this.coveredIndividualRowCut();
            }
        }

        /// <summary>
        /// Same order of precedence as Cut.
        /// </summary>
        public void Copy()
        {
            if (EmployeeGridColumnManager.Selector.SelectedColumns.Count > 0)
            {
                this.employeeColumnCopy();
            }
            else if (CoveredIndividualGridColumnManager.Selector.SelectedColumns.Count > 0)
            {
                this.coveredIndividualColumnCopy();
            }
            else if (this.coveredIndividualsGrid.SelectedItems.Count > 0)
            {
                this.coveredIndividualRowCopy();
            }
        }

        public void Paste()
        {
            if (EmployeeGridColumnManager.Selector.SelectedColumns.Count > 0)
            {
                this.employeeColumnPaste();
            }
            else if (CoveredIndividualGridColumnManager.Selector.SelectedColumns.Count > 0)
            {
                this.coveredIndividualColumnPaste();
            }
            else if (this.coveredIndividualsGrid.SelectedItems.Count > 0)
            {
                this.coveredIndividualRowPaste();
            }
        }

        /// <summary>
        /// Find, FindAndReplace and Sort act only when an employee column is selected.
        /// </summary>
        public void Find()
        {
            if (EmployeeGridColumnManager.Selector.SelectedColumns.Count > 0)
            {
                this.columnFind();
            }
        }

        public void FindAndReplace()
        {
            if (EmployeeGridColumnManager.Selector.SelectedColumns.Count > 0)
            {
                this.columnFindAndReplace();
            }
        }

        public void Sort()
        {
            if (EmployeeGridColumnManager.Selector.SelectedColumns.Count > 0)
            {
                this.employeeColumnSort();
            }
        }

        /// <summary>
        /// No selection check here; columnImportCsvFile reads the first selected column after the
        /// file has been chosen.
        /// </summary>
        public void ImportCsvFile()
        {
            this.columnImportCsvFile();
        }

        /// <summary>
        /// Selects the row whose row-number cell opened the menu, so the row commands act on the
        /// clicked employee.
        /// </summary>
        private void EmployeeRowContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            var parentObj = ((sender as ContextMenu).PlacementTarget as RowNumberPresenter).Parent;
            var dataContext = ((parentObj as GridViewCell).ParentRow as RadRowItem).Item;
            this.setSelectedEmployee((PreparerWindow.ViewModel.EmployeeViewModel)dataContext);
        }

        #region Covered Individuals Columns Menu
        private void CoveredIndividualColumnCopy_Click(object sender, RoutedEventArgs e)
        {
            this.coveredIndividualColumnCopy();
        }

        /// <summary>
        /// Copies one line per row, skipping Deleted rows and rows where this field is disabled,
        /// which are the same rows coveredIndividualColumnPaste fills.
        /// </summary>
        private void coveredIndividualColumnCopy()
        {
            var path = RadGridViewUtility.GetColumnPath(CoveredIndividualGridColumnManager.Selector.SelectedColumns[0]);
            var grid = (RadGridView)CoveredIndividualGridColumnManager.Selector.SelectedColumns[0].DataControl;
            var copiedStringBuilder = new StringBuilder();
            foreach (PreparerWindow.ViewModel.CoveredIndividualViewModel item in grid.Items)
            {
                if (item.Entity.GetIsDisabledField(path) || item.Entity.AcdStatus == AcdStatus.Deleted) continue;
                copiedStringBuilder.AppendLine(Convert.ToString(item.Entity.Get(path)));
            }
            System.Windows.Clipboard.SetDataObject(copiedStringBuilder.ToString());
        }

        private void CoveredIndividualColumnPaste_Click(object sender, RoutedEventArgs e)
        {
            this.coveredIndividualColumnPaste();
        }

        /// <summary>
        /// Each pasted row is validated as it is filled, then the employee is validated and its
        /// covered individual error flag reset.
        /// </summary>
        private void coveredIndividualColumnPaste()
        {
            var path = RadGridViewUtility.GetColumnPath(CoveredIndividualGridColumnManager.Selector.SelectedColumns[0]);
            var grid = (RadGridView)CoveredIndividualGridColumnManager.Selector.SelectedColumns[0].DataControl;
            var copiedItems = System.Windows.Clipboard.GetText().Replace("\r", "").Split("\n".ToCharArray()).ToList();
            if (copiedItems.Count == 0) return;

            // Only rows whose field is editable, and not deleted, are counted. A clipboard with fewer
            // lines than that is refused outright, so the column is never partly pasted. Extra
            // lines are ignored.
            if (copiedItems.Count < grid.Items.OfType<PreparerWindow.ViewModel.CoveredIndividualViewModel>().Count(ci=>ci.Entity.GetIsDisabledField(path) == false && ci.Entity.AcdStatus != AcdStatus.Deleted))
            {
                MessageBox.Show("The clipboard contains fewer items than the grid.  Unable to paste.", "Paste Clipboard", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            var copiedItemIndex = 0;
            foreach (PreparerWindow.ViewModel.CoveredIndividualViewModel item in grid.Items)
            {
                // A deleted row that is still enabled is neither counted in the check above nor
                // filled here, so the clipboard index simply stays on the next editable row.
                if (item.Entity.GetIsDisabledField(path) == false && item.Entity.AcdStatus != AcdStatus.Deleted)
                {
                    item.Entity.Set(path, copiedItems[copiedItemIndex++]);
                    ValidationManager.Instance.ValidateCoveredIndividualData(this.WindowVm.CompanyVm.Company, this.WindowVm.SelectedEmployee.Employee, item.CoveredIndividual);
                }
            }

            ValidationManager.Instance.ValidateEmployeeData(this.m_acaDoc.Company, this.WindowVm.SelectedEmployee.Employee);
            EmployeeUiShared.ResetSelectedEmployeeHasCoveredIndividualErrors();
        }

        private void CoveredIndividualRowCut_Click(object sender, RoutedEventArgs e)
        {
            this.coveredIndividualRowCut();
        }

        /// <summary>
        /// Copies the selected rows, then empties every enabled field in them, skipping the first
        /// column; disabled fields keep their values.
        /// </summary>
        private void coveredIndividualRowCut()
        {
            if (this.coveredIndividualsGrid.SelectedItems.Count == 0) return;

            this.coveredIndividualRowCopy();

            foreach (PreparerWindow.ViewModel.CoveredIndividualViewModel item in this.coveredIndividualsGrid.SelectedItems)
            {
                var isFirstRow = false;
                foreach (var column in this.coveredIndividualsGrid.Columns)
                {
                    if (isFirstRow == false)
                    {
                        isFirstRow = true;
                    }
                    else
                    {
                        var path = RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)column);
                        if (item.Entity.GetIsDisabledField(path) == false)
                        {
                            item.Entity.Set(path, "");
                        }
                    }
                }
            }
        }

        private void CoveredIndividualRowCopy_Click(object sender, RoutedEventArgs e)
        {
            this.coveredIndividualRowCopy();
        }

        /// <summary>
        /// Walks the grid's items rather than SelectedItems, so rows reach the clipboard in grid
        /// order whatever order they were selected in. Each row is tab-separated values, skipping
        /// the first column, with a trailing tab and then \n.
        /// </summary>
        private void coveredIndividualRowCopy()
        {
            var copiedStringBuilder = new StringBuilder();
            foreach (PreparerWindow.ViewModel.CoveredIndividualViewModel item in this.coveredIndividualsGrid.Items)
            {
                if (!this.coveredIndividualsGrid.SelectedItems.Contains(item)) continue;
                var isFirstRow = false;
                foreach (var column in this.coveredIndividualsGrid.Columns)
                {
                    if (isFirstRow == false)
                    {
                        isFirstRow = true;
                    }
                    else
                    {
                        var path = RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)column);
                        var value = item.Entity.Get(path);
                        if (value == null)
                            value = "";
                        copiedStringBuilder.Append(value);
                        copiedStringBuilder.Append("\t");
                    }
                }
                copiedStringBuilder.Append("\n");
            }
            System.Windows.Clipboard.SetDataObject(copiedStringBuilder.ToString());
        }

        private void CoveredIndividualRowPaste_Click(object sender, RoutedEventArgs e)
        {
            this.coveredIndividualRowPaste();
        }

        /// <summary>
        /// Only the first clipboard line is used, and only on the row in SelectedItem; an empty
        /// first line or a Deleted row stops it.
        /// </summary>
        private void coveredIndividualRowPaste()
        {
            var copy = System.Windows.Clipboard.GetText().Replace("\r", "");
            var copiedLines = copy.Split("\n".ToCharArray()).ToList();
            if (copiedLines.Count == 0) return;

            var copiedLine = copiedLines[0];
            if (copiedLine.Trim() == "") return;

            var item = (PreparerWindow.ViewModel.CoveredIndividualViewModel)this.coveredIndividualsGrid.SelectedItem;
            if (item.Entity.AcdStatus == AcdStatus.Deleted) return;

            var copiedItems = copiedLine.Split("\t".ToCharArray()).ToList();
            if (copiedItems.Count == 0) return;

            var copiedItemIndex = 0;
            var isFirstRow = false;
            foreach (var column in this.coveredIndividualsGrid.Columns)
            {
                if (isFirstRow == false)
                {
                    isFirstRow = true;
                }
                else
                {
                    if (copiedItemIndex >= copiedItems.Count) return;
                    var path = RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)column);
                    // Disabled fields use up their clipboard value but are not written, so the
                    // values stay lined up with the copy, which writes one value per column.
                    var copiedItem = copiedItems[copiedItemIndex++];
                    if (item.Entity.GetIsDisabledField(path) == false)
                    {
                        item.Entity.Set(path, copiedItem);
                    }
                }
            }
        }

        private void CoveredIndividualRowInsert_Click(object sender, RoutedEventArgs e)
        {
            this.AddCoveredIndividual();
        }

        private void CoveredIndividualRowDelete_Click(object sender, RoutedEventArgs e)
        {
            this.RemoveSelectedCoveredIndividual();
        }

        /// <summary>
        /// Selects the clicked row only if it is not already selected, so an existing multi-row
        /// selection survives for cut, copy and delete.
        /// </summary>
        private void CoveredIndividualRowContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            var parentObj = ((sender as ContextMenu).PlacementTarget as RowNumberPresenter).Parent;
            var item = (PreparerWindow.ViewModel.CoveredIndividualViewModel)((parentObj as GridViewCell).ParentRow as RadRowItem).Item;

            // Select row...//
            if (!this.coveredIndividualsGrid.SelectedItems.Contains(item))
            {
                this.coveredIndividualsGrid.SelectedItem = item;
            }

            var coveredIndividual = this.getCoveredIndividual(item.CoveredIndividual);
            var employee = this.getEmployee(this.WindowVm.SelectedEmployee.Employee);
        }

        private void CoveredIndividualColumnCut_Click(object sender, RoutedEventArgs e)
        {
            this.coveredIndividualColumnCut();
        }

        /// <summary>
        /// Copies the column, then blanks it in every non-Deleted row except the one marked
        /// IsEmployee, validating each changed row; the employee is validated last.
        /// </summary>
        private void coveredIndividualColumnCut()
        {
            this.coveredIndividualColumnCopy();

            var path = RadGridViewUtility.GetColumnPath(CoveredIndividualGridColumnManager.Selector.SelectedColumns[0]);
            foreach (PreparerWindow.ViewModel.CoveredIndividualViewModel item in CoveredIndividualGridColumnManager.Selector.SelectedColumns[0].DataControl.Items)
            {
                if (((AcaSupport.F1095B.Y2021.CoveredIndividual)item.Entity).IsEmployee == false && item.Entity.AcdStatus != AcdStatus.Deleted)
                {
                    item.Entity.Set(path, "");
                    ValidationManager.Instance.ValidateCoveredIndividualData(this.WindowVm.CompanyVm.Company, this.WindowVm.SelectedEmployee.Employee, item.CoveredIndividual);
                }
            }

            ValidationManager.Instance.ValidateEmployeeData(this.m_acaDoc.Company, this.WindowVm.SelectedEmployee.Employee);
            EmployeeUiShared.ResetSelectedEmployeeHasCoveredIndividualErrors();
        }
        #endregion

        #region Grid commands events...
        /// <summary>
        /// For the header control to reflect the column selection state of the grid...
        /// </summary>
        private void EmployeeHeader_Click(object sender, MouseButtonEventArgs e)
        {
            // Send event to employees column selector...
            EmployeeGridColumnManager.OnColumnHeaderClick((GridViewHeaderCell)((Label)sender).Parent);
        }

        /// <summary>
        /// Both header handlers pass the header cell holding the clicked Label to the matching
        /// column manager's OnColumnHeaderClick.
        /// </summary>
        private void CoveredIndividualHeader_Click(object sender, MouseButtonEventArgs e)
        {
            // Send event to covered individuals column selector...
            CoveredIndividualGridColumnManager.OnColumnHeaderClick((GridViewHeaderCell)((Label)sender).Parent);
        }

        /// <summary>
        /// Shared by both grids while their selection mode is being reset, so neither
        /// SelectedCellsChanged handler reacts to that change.
        /// </summary>
        private bool m_isResettingSelectionUnit = false;
        /// <summary>
        /// Covered individual counterpart of m_isResettingSelectedEmployee.
        /// </summary>
        private bool m_isResettingSelectedCoveredIndividual = false;
        /// <summary>
        /// Covered individual counterpart of m_previouslySelectedEmployee.
        /// </summary>
        private PreparerWindow.ViewModel.CoveredIndividualViewModel m_previouslySelectedCoveredIndividual = null;

        /// <summary>
        /// Mirrors employeesGrid_SelectedCellsChanged for covered individuals: the row being left
        /// is syncretized and validated together with the selected employee, then
        /// SelectedCoveredIndividual is set with m_isResettingSelectedCoveredIndividual held.
        /// </summary>
        private void CoveredIndividualsGrid_SelectedCellsChanged(object sender, GridViewSelectedCellsChangedEventArgs e)
        {
            if (CoveredIndividualGridColumnManager.Selector.IsSelectingColumn)
                return;

            // Don't fire the event when these flags are set...//
            if (this.m_isResettingSelectionUnit) return;
            if (this.m_isResettingSelectedCoveredIndividual) return;
            
            // De-select any column cells...//
            CoveredIndividualGridColumnManager.Selector.SelectedColumns.Clear();

            PreparerWindow.ViewModel.CoveredIndividualViewModel newlySelectedCoveredIndividualVm = null;
            PreparerWindow.ViewModel.CoveredIndividualViewModel previouslySelectedCoveredIndividualVm = null;
            
            if (e.RemovedCells.Count > 0 && e.RemovedCells[0] != null) previouslySelectedCoveredIndividualVm = (PreparerWindow.ViewModel.CoveredIndividualViewModel)e.RemovedCells[0].Item;

            if (e.AddedCells.Count > 0) newlySelectedCoveredIndividualVm = (PreparerWindow.ViewModel.CoveredIndividualViewModel)e.AddedCells[0].Item;

            // Perform syncretize and validation on row that lost focus, if it is different from the newly selected...//
            if (previouslySelectedCoveredIndividualVm != null && this.WindowVm.CoveredIndividuals.Contains(previouslySelectedCoveredIndividualVm) == true &&
                newlySelectedCoveredIndividualVm != previouslySelectedCoveredIndividualVm &&
                previouslySelectedCoveredIndividualVm != this.m_previouslySelectedCoveredIndividual)
            {
                EntityDefManager.Instance.RunSyncretizeHandlers(previouslySelectedCoveredIndividualVm.CoveredIndividual);
                ValidationManager.Instance.ValidateCoveredIndividualData(this.m_acaDoc.Company, this.WindowVm.SelectedEmployee.Employee, previouslySelectedCoveredIndividualVm.CoveredIndividual);
                ValidationManager.Instance.ValidateEmployeeData(this.m_acaDoc.Company, this.WindowVm.SelectedEmployee.Employee);
            }

            this.m_previouslySelectedCoveredIndividual = previouslySelectedCoveredIndividualVm;

            this.m_isResettingSelectedCoveredIndividual = true;
            if (this.setToRowSelectionMode2() == false) this.WindowVm.SelectedCoveredIndividual = null;
            this.WindowVm.SelectedCoveredIndividual = newlySelectedCoveredIndividualVm;
            this.m_isResettingSelectedCoveredIndividual = false;
        }

        /// <summary>
        /// Like setToRowSelectionMode, but uses Extended selection so several covered individual
        /// rows can be chosen for the row cut, copy and delete commands.
        /// </summary>
        private bool setToRowSelectionMode2()
        {
            var isOkay = true;

            if (this.coveredIndividualsGrid.SelectionUnit != GridViewSelectionUnit.FullRow || this.coveredIndividualsGrid.SelectionMode != System.Windows.Controls.SelectionMode.Extended)
            {
                this.m_isResettingSelectionUnit = true;
                this.coveredIndividualsGrid.SelectionUnit = GridViewSelectionUnit.FullRow;
                this.coveredIndividualsGrid.SelectionMode = System.Windows.Controls.SelectionMode.Extended;
                this.m_isResettingSelectionUnit = false;
                isOkay = false;
            }

            return isOkay;
        }

        /// <summary>
        /// Fired when a column context menu is opened...
        /// </summary>
        private void CoveredIndividualColumnContextMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // The Select All/Deselect All item is shown only when covered individuals exist and
            // the first one's value for this column is a bool; the first row stands for the whole
            // column.
            var visual = (Label)sender;
            var column = ((GridViewHeaderCell)visual.Parent).DataColumn;

            // If the column is not currently selected then we make it so,
            // because we don't want invisible selected columns when clicking things like
            // cut, copy, paste...//
            if (CoveredIndividualGridColumnManager.Selector.SelectedColumns.Contains(column) == false)
            {
                CoveredIndividualGridColumnManager.OnColumnHeaderClick((GridViewHeaderCell)visual.Parent);
            }

            var selectDeselectMenuItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(visual.ContextMenu, "coveredIndividualSelectDeselectMenuItem");
            if (this.WindowVm.CoveredIndividuals.Count == 0)
            {
                selectDeselectMenuItem.Visibility = Visibility.Collapsed;
                return;
            };

            // Dynamically show/hide the "Select All | Deselect All menu item"...
            var propertyName = RadGridViewUtility.GetColumnPath(column);
            var val = this.WindowVm.CoveredIndividuals[0].Entity.Get(propertyName);
            if (val == null || val.GetType() != typeof(bool))
            {
                selectDeselectMenuItem.Visibility = Visibility.Collapsed;
                return;
            };

            selectDeselectMenuItem.Visibility = Visibility.Visible;
        }
        #endregion

        #region Toolbar events...
        private void FirstEmployeeButton_Click(object sender, RoutedEventArgs e)
        {
            // The four navigation buttons do nothing when no employee is selected or the list is
            // empty.
            if (this.WindowVm.SelectedEmployee == null || this.WindowVm.Employees.Count == 0) return;
            this.WindowVm.SelectedEmployee = this.WindowVm.Employees[0];
            this.employeesGrid.ScrollIntoView(this.WindowVm.SelectedEmployee);
        }

        private void PrevEmployeeButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.WindowVm.SelectedEmployee == null || this.WindowVm.Employees.Count == 0) return;
            var index = this.WindowVm.Employees.IndexOf(this.WindowVm.SelectedEmployee);
            // Already at the first row; Next stops the same way at the last.
            if (index == 0) return;

            this.WindowVm.SelectedEmployee = this.WindowVm.Employees[index - 1];
            this.employeesGrid.ScrollIntoView(this.WindowVm.SelectedEmployee);
        }

        private void NextEmployeeButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.WindowVm.SelectedEmployee == null || this.WindowVm.Employees.Count == 0) return;
            var index = this.WindowVm.Employees.IndexOf(this.WindowVm.SelectedEmployee);
            if (index == this.WindowVm.Employees.Count - 1) return;

            this.WindowVm.SelectedEmployee = this.WindowVm.Employees[index + 1];
            this.employeesGrid.ScrollIntoView(this.WindowVm.SelectedEmployee);
        }

        private void LastEmployeeButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.WindowVm.SelectedEmployee == null || this.WindowVm.Employees.Count == 0) return;
            this.WindowVm.SelectedEmployee = this.WindowVm.Employees[this.WindowVm.Employees.Count - 1];
            this.employeesGrid.ScrollIntoView(this.WindowVm.SelectedEmployee);
        }
        #endregion

        #region Misc...
        /// <summary>
        /// With Ctrl held, only Ctrl+A, C, V, X and Z reach the grid; any other Ctrl combination is
        /// marked handled so the grid ignores it. Keys without Ctrl pass through.
        /// </summary>
        private void grid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if ((Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.Control) return;

            switch (e.Key)
            {
                case Key.A:
                case Key.C:
                case Key.V:
                case Key.X:
                case Key.Z:
                    // Allow...//
                    break;
                default:
                    e.Handled = true;
                    break;
            }
        }

        /// <summary>
        /// Cancels editing on Deleted rows. Otherwise notes whether the cell shows one of the two
        /// error brushes, compared by reference with the resources, and hands the editor to the
        /// three helpers; each returns at once unless the editor is its control type.
        /// </summary>
        private void grid_PreparingCellForEdit(object sender, GridViewPreparingCellForEditEventArgs e)
        {
            var isErrCell = false;
            var gridCell = e.EditingElement.ParentOfType<GridViewCell>();
            Brush bg = null;
            if (gridCell != null)
            {
                if(((PreparerWindow.ViewModel.EntityViewModel)gridCell.DataContext).Entity.AcdStatus == AcdStatus.Deleted)
                {
                    e.Cancel =true;
                    gridCell.IsInEditMode = false;
                    return;
                }
                bg = gridCell.Background;
            }

            isErrCell = bg != null && (bg == this.TryFindResource("ErrorBackgroundBrush") || bg == this.TryFindResource("HighlightedErrorBackgroundBrush"));
            e.EditingElement.SnapsToDevicePixels = true;

            this._prepareCheckBoxCell(e, e.EditingElement as CheckBox, gridCell, isErrCell);

            this._prepareTextBoxCell(e, e.EditingElement as TextBox, gridCell, isErrCell);

            this._prepareComboBoxCell(e, e.EditingElement as ComboBox, gridCell, isErrCell);
        }

        
        private void _prepareCheckBoxCell(GridViewPreparingCellForEditEventArgs e, CheckBox checkBox, GridViewCell parent, bool isErrCell)
        {
            if (checkBox == null) return;

            checkBox.DataContext = parent.DataContext;
            checkBox.Margin = new Thickness(1.2, 0, 0, 0);
            checkBox.Width = 14.4;
            checkBox.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            checkBox.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;

            // Determining if the mouse is over the checkbox causes a significant performance hit when the grid cells switch to box edit mode (like when a tab is selected/deselected)...
            // So if the mouse is over the checkbox when it is changing to edit mode, don't cancel it...
            bool isMouseOver = checkBox.GetIsMouseOverElement(new Thickness(0, 0, -0.4, 0));

            // On an error cell, after rendering, a click that has not yet flipped the box flips it
            // and pushes the value to the source, and FireForcePropertyChanged is raised with the
            // final value either way.
            if (isErrCell)
            {
                var oldValue = checkBox.IsChecked.Value;
                this.Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() =>
                {
                    if (isMouseOver)
                    {
                        if (checkBox.IsChecked == oldValue)
                        {
                            checkBox.IsChecked = !checkBox.IsChecked;
                            var bindingExpression = checkBox.GetBindingExpression(CheckBox.IsCheckedProperty);
                            if (bindingExpression != null) bindingExpression.UpdateSource();
                        }
                    }
                    ((PreparerWindow.ViewModel.EntityViewModel)e.Row.DataContext).Entity.FireForcePropertyChanged(
                        RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)parent.Column),
                        checkBox.IsChecked);
                }));
            }

            // Entering edit mode without the mouse over the box is cancelled.
            if (isMouseOver == false) e.Cancel = true;

            checkBox.KeyUp += new KeyEventHandler((s, e2) =>
            {
                // Ctrl-X does not work, but Ctrl-(1) does...
                if (e2.Key == Key.D1 || e2.Key == Key.X)
                {
                    checkBox.IsChecked = !(checkBox.IsChecked.Value);
                }
            });

            // Rebinding with PropertyChanged sends every toggle to the source at once instead of
            // when the edit ends.
            checkBox.SetBinding(CheckBox.IsCheckedProperty, new Binding(((MyGridViewCheckBoxColumn)e.Column).DataMemberBinding.Path.Path) { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });

            // Checking the box validates the selected employee or covered individual, depending on
            // which grid owns the column.
            checkBox.Checked += new RoutedEventHandler((s2, e2) =>
            {
                if ((RadGridView)e.Column.DataControl == this.employeesGrid)
                {
                    this.validateSelectedEmployee();
                }
                else
                {
                    this.validateSelectedCoveredIndividual();
                }
            });
        }

        /// <summary>
        /// An error cell raises FireForcePropertyChanged with the current text as editing starts;
        /// values formatted "0.00" are right-aligned, and losing focus validates the owning grid's
        /// selected entity.
        /// </summary>
        private void _prepareTextBoxCell(GridViewPreparingCellForEditEventArgs e, TextBox textBox, GridViewCell parent, bool isErrCell)
        {
            if (textBox == null) return;

            textBox.DataContext = parent.DataContext;

            if (isErrCell)
            {
                ((PreparerWindow.ViewModel.EntityViewModel)e.Row.DataContext).Entity.FireForcePropertyChanged(
                    RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)parent.Column),
                    textBox.Text);
            }

            textBox.Padding = new Thickness(1, 4, 0, 0);
            textBox.TextAlignment = ((GridViewBoundColumnBase)e.Column).DataFormatString == "0.00" ? TextAlignment.Right : TextAlignment.Left;
            textBox.FontWeight = FontWeights.Normal;

            textBox.LostFocus += new RoutedEventHandler((s2, e2) =>
            {
                if ((RadGridView)e.Column.DataControl == this.employeesGrid)
                {
                    this.validateSelectedEmployee();
                }
                else
                {
                    this.validateSelectedCoveredIndividual();
                }
            });
        }

        /// <summary>
        /// Same pattern as the text box: an error cell raises FireForcePropertyChanged with the
        /// selected value, and each selection change validates the owning grid's selected entity.
        /// </summary>
        private void _prepareComboBoxCell(GridViewPreparingCellForEditEventArgs e, ComboBox comboBox, GridViewCell parent, bool isErrCell)
        {
            if (comboBox == null) return;

            comboBox.DataContext = parent.DataContext;

            if (isErrCell)
            {
                ((PreparerWindow.ViewModel.EntityViewModel)e.Row.DataContext).Entity.FireForcePropertyChanged(
                    RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)parent.Column),
                    comboBox.SelectedValue);
            }

            comboBox.Padding = new Thickness(8, 2, 0, 0);
            comboBox.FontWeight = FontWeights.Normal;

            comboBox.SelectionChanged += new SelectionChangedEventHandler((s2, e2) =>
            {
                if ((RadGridView)e.Column.DataControl == this.employeesGrid)
                {
                    this.validateSelectedEmployee();
                }
                else
                {
                    this.validateSelectedCoveredIndividual();
                }
            });
        }


        /// <summary>
        /// Validates the selected covered individual and then its employee, and resets the
        /// employee's covered individual error flag even when none is selected; needs a selected
        /// employee whenever a covered individual is selected.
        /// </summary>
        private void validateSelectedCoveredIndividual()
        {
            if (this.WindowVm.SelectedCoveredIndividual != null)
            {
                ValidationManager.Instance.ValidateCoveredIndividualData(this.WindowVm.CompanyVm.Company, this.WindowVm.SelectedEmployee.Employee, this.WindowVm.SelectedCoveredIndividual.CoveredIndividual);
                ValidationManager.Instance.ValidateEmployeeData(this.m_acaDoc.Company, this.WindowVm.SelectedEmployee.Employee);
            }
            EmployeeUiShared.ResetSelectedEmployeeHasCoveredIndividualErrors();
        }

        private void mainControl_Loaded(object sender, RoutedEventArgs e)
        {
            HelpIntegration.HookUiHelp(this, true);
        }

        private void EmployeeColumnSelectDeselectAll(object sender, RoutedEventArgs e)
        {
            EmployeeUiShared.SelectDeselectAll(RadGridViewUtility.GetColumnPath(EmployeeGridColumnManager.Selector.SelectedColumns[0]));
        }

        /// <summary>
        /// Sets every covered individual's value in the column to the negation of the first row's
        /// value, so if the first row is true all become false. Each row is validated, then the
        /// employee.
        /// </summary>
        private void CoveredIndividualColumnSelectDeselectAll(object sender, RoutedEventArgs e)
        {
            var propertyName = RadGridViewUtility.GetColumnPath(CoveredIndividualGridColumnManager.Selector.SelectedColumns[0]);

            var val = this.WindowVm.CoveredIndividuals[0].Entity.Get(propertyName);
            foreach (var child in this.WindowVm.CoveredIndividuals)
            {
                child.Entity.Set(propertyName, !(bool)val);
                ValidationManager.Instance.ValidateCoveredIndividualData(PreparerWindow.Instance.Vm.CompanyVm.Company, PreparerWindow.Instance.Vm.SelectedEmployee.Employee, child.CoveredIndividual);
            }
            this.validateSelectedEmployee();
            EmployeeUiShared.ResetSelectedEmployeeHasCoveredIndividualErrors();
        }
        #endregion

        #region TextBox formatting...
        /// <summary>
        /// Reformats the SSN, then validates the selected employee.
        /// </summary>
        private void SsnTextbox_LostFocus(object sender, RoutedEventArgs e)
        {
            var tb = (TextBox)sender;
            tb.Text = this.formatSsn(tb.Text);
            this.validateSelectedEmployee();
        }

        /// <summary>
        /// Does nothing without a selected employee.
        /// </summary>
        private void validateSelectedEmployee()
        {
            if (this.WindowVm.SelectedEmployee == null) return;
            ValidationManager.Instance.ValidateEmployeeData(this.WindowVm.CompanyVm.Company, this.WindowVm.SelectedEmployee.Employee);
        }

        /// <summary>
        /// Removes dashes and surrounding spaces and, for exactly nine digits, inserts dashes as
        /// 3-2-4, so " 123456789 " becomes 123-45-6789. Anything else comes back as typed, spaces
        /// included.
        /// </summary>
        private string formatSsn(string ssn)
        {
            var result = ssn.Trim().Replace("-", "");
            if (Regex.IsMatch(result, "^[0-9]{9}$") == false) return ssn;

            result = result.Substring(0, 3) + "-" + result.Substring(3, 2) + "-" + result.Substring(5);
            return result;
        }

        private void EmpShareTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            var tb = (TextBox)sender;
            tb.Text = this.formatDollars(tb.Text);
            this.validateSelectedEmployee();
        }

        /// <summary>
        /// Trims, and for text decimal.TryParse accepts in the current culture, keeps two decimals
        /// by truncating toward zero: 12.345 becomes 12.34, 12 becomes 12.00 and -1.239 becomes
        /// -1.23. Unparsable text comes back trimmed.
        /// </summary>
        private string formatDollars(string text)
        {
            var result = text.Trim();
            if (result == "") return result;

            decimal parsed;
            if (decimal.TryParse(result, out parsed) == false) return result;

            result = (decimal.Truncate(parsed * 100) * 0.01m).ToString();
            return result;
        }

        private void ZipCodeTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            var tb = (TextBox)sender;
            tb.Text = this.formatZipCode(tb.Text);
            this.validateSelectedEmployee();
        }

        /// <summary>
        /// Removes dashes and surrounding spaces; five to nine digits are accepted, five returned
        /// as they are and longer ones split after the fifth digit, so 123456789 becomes 12345-6789
        /// and 1234567 becomes 12345-67. Anything else comes back as typed.
        /// </summary>
        private string formatZipCode(string zipCode)
        {
            var result = zipCode.Trim().Replace("-", "");
            if (Regex.IsMatch(result, "^[0-9]{5,9}$") == false) return zipCode;
            if (result.Length == 5) return result;

            result = result.Substring(0, 5) + "-" + result.Substring(5);
            return result;
        }
        #endregion

        #region Misc...
        /// <summary>
        /// Suppresses the default tooltip and shows only the hover text of the cell's first error
        /// whose StepIndex is not past the current step. No view model or no such error sets a
        /// single space with the event handled; an error without hover text leaves the tooltip as
        /// it was, still handled.
        /// </summary>
        private void CoveredIndividualsGrid_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            // Only errors up to the current step's index are shown...//
            e.Handled = true;

            var control = (FrameworkElement)sender;
            var cell = (Telerik.Windows.Controls.GridView.GridViewCell)control.TemplatedParent;
            var vm = (PreparerWindow.ViewModel.EntityViewModel)cell.DataContext;
            if (vm == null)
            {
                control.ToolTip = " ";
                return;
            }

            var column = cell.DataColumn;
            var property = RadGridViewUtility.GetColumnPath(column);

            var firstError = vm.ValidationErrors.FirstOrDefault(err => err.PropertyName == property && err.StepIndex <= PreparerWindow.Instance.Vm.CurrentStep.StepIndex);

            // NOTE: An empty string is not enough to set to cause this off after handled is set to true, must be a whitespace...
            if (firstError == null)
            {
                control.ToolTip = " ";
                return;
            }

            if (!string.IsNullOrEmpty(firstError.HoverText))
            {
                e.Handled = false;
                control.ToolTip = firstError.HoverText;
                return;
            }
        }

        /// <summary>
        /// Clears any employee column selection, and on the covered individual row marked
        /// IsEmployee cancels edits to Ssn, Dob, the name fields and Suffix.
        /// </summary>
        private void coveredIndividualsGrid_BeginningEdit(object sender, GridViewBeginningEditRoutedEventArgs e)
        {
            EmployeeGridColumnManager.Selector.SelectedColumns.Clear();

            var vm = (PreparerWindow.ViewModel.CoveredIndividualViewModel)e.Cell.DataContext;
            if (this.getCoveredIndividual(vm.CoveredIndividual).IsEmployee == true)
            {
                var path = RadGridViewUtility.GetColumnPath(e.Cell.DataColumn);
                if (path == "Ssn" || path == "Dob" || path == "FirstName" || path == "MiddleName" || path == "LastName" || path == "Suffix")
                {
                    e.Cancel = true;
                    return;
                }
            }
        }

        private void DefaultEmployeeTextbox_LostFocus(object sender, RoutedEventArgs e)
        {
            this.validateSelectedEmployee();
        }

        /// <summary>
        /// Skipped while this control changes the employee selection.
        /// </summary>
        private void EmployeeControl_Revalidate(object sender, RoutedEventArgs e)
        {
            if (this.m_isResettingSelectedEmployee == true) return;
            
            this.validateSelectedEmployee();
        }
        #endregion

        #region Handle "Add Multiple" and "Remove Multiple" events...
        private void EmployeeRowDeleteMultiple_Click(object sender, RoutedEventArgs e)
        {
            this.RemoveMultipleEmployees();
        }

        /// <summary>
        /// Shows the removal window for the company whatever its result, then sets the employee
        /// grid's DataContext to null and back to refresh its bindings.
        /// </summary>
        public void RemoveMultipleEmployees()
        {
            var window = new RemoveMultipleEmployeesWindow { Owner = PreparerWindow.Instance };
            window.ShowDialog(this.m_acaDoc.Company);
            var context = this.employeesGrid.DataContext;
            this.employeesGrid.DataContext = null;
            this.employeesGrid.DataContext = context;
        }

        /// <summary>
        /// After the window closes the covered individual list is rebuilt;
        /// CoveredIndividualRowDeleteMultiple_Click does the same.
        /// </summary>
        public void RemoveMultipleCoveredIndividuals()
        {
            var window = new RemoveMultipleCoveredIndividualsWindow { Owner = PreparerWindow.Instance };
            window.ShowDialog(this.m_acaDoc.Company, this.WindowVm.SelectedEmployee.Employee);
            EmployeeUiShared.ResetCoveredIndividuals(false);
        }

        /// <summary>
        /// Remove [x] covered individuals (or dependents) from the Company list....//
        /// </summary>
        private void CoveredIndividualRowDeleteMultiple_Click(object sender, RoutedEventArgs e)
        {
            var window = new RemoveMultipleCoveredIndividualsWindow { Owner = PreparerWindow.Instance };
            window.ShowDialog(this.m_acaDoc.Company, this.WindowVm.SelectedEmployee.Employee);
            EmployeeUiShared.ResetCoveredIndividuals(false);
        }

        public void HandleMenu(MenuItem menu)
        {
        }

        private void EmployeeRowInsertMultiple_Click(object sender, RoutedEventArgs e)
        {
            this.AddMultipleEmployees();
        }

        /// <summary>
        /// Adds numToAdd employees through addEmployee, each becoming the selected one, so the last
        /// added ends selected; a false dialog result adds none.
        /// </summary>
        public void AddMultipleEmployees()
        {
            var numToAdd = 0;
            var window = new AddMultipleEmployeesWindow { Owner = PreparerWindow.Instance };
            if (window.ShowDialog(ref numToAdd) == false) return;

            for (var i = 0; i < numToAdd; i++)
            {
                this.addEmployee();
            }

            this.tabControl.SelectedItem = this.employeeEntryTab;
            this.ssnTextbox.Focus();
        }

        /// <summary>
        /// Add [x] covered individuals to the selected employee....//
        /// </summary>
        private void CoveredIndividualRowAddMultiple_Click(object sender, RoutedEventArgs e)
        {
            this.AddMultipleCoveredIndividuals();
        }

        private void EmployeeColumnSelectDeselectAll_Click(object sender, RoutedEventArgs e)
        {
            var path = RadGridViewUtility.GetColumnPath(EmployeeGridColumnManager.Selector.SelectedColumns[0]);
            EmployeeUiShared.SelectDeselectAll(path);
        }
        #endregion

        /// <summary>
        /// Selects the row in the grid and in WindowVm and rebuilds the covered individual list
        /// with m_isResettingSelectedEmployee held, then restores the caller's value, so a call
        /// made while the flag is already set leaves it set.
        /// </summary>
        private void setSelectedEmployee(PreparerWindow.ViewModel.EmployeeViewModel employeeVm)
        {
            var isResettingSelectedEmployee = this.m_isResettingSelectedEmployee;
            this.m_isResettingSelectedEmployee = true;
            this.employeesGrid.SelectedItem = employeeVm;
            this.WindowVm.SelectedEmployee = employeeVm;
            EmployeeUiShared.ResetCoveredIndividuals(false);
            this.m_isResettingSelectedEmployee = isResettingSelectedEmployee;
        }

        /// <summary>
        /// SetStep produces the first four modes; CoverageProvider is reached only by setting
        /// StepMode directly.
        /// </summary>
        public enum StepModes { ContactInfo, PolicyOriginCode, CoveredIndividuals, ElectronicDelivery, CoverageProvider };

        #region ViewModel...
        /// <summary>
        /// Dependency properties holding the dropdown lists built by loadLists; assigning a new
        /// list notifies bindings through the dependency property system.
        /// </summary>
        public class ViewModel : DependencyObject
        {
            public static DependencyProperty StatesProperty = DependencyProperty.Register("States", typeof(ObservableCollection<string>), typeof(ViewModel), new PropertyMetadata(null));
            public ObservableCollection<string> States
            {
                get { return (ObservableCollection<string>)GetValue(StatesProperty); }
                set { SetValue(StatesProperty, value); }
            }

            public static readonly DependencyProperty PolicyOriginCodesProperty = DependencyProperty.Register("PolicyOriginCodes", typeof(ObservableCollection<string>), typeof(ViewModel));
            public ObservableCollection<string> PolicyOriginCodes
            {
                get { return (ObservableCollection<string>)GetValue(PolicyOriginCodesProperty); }
                set { SetValue(PolicyOriginCodesProperty, value); }
            }

            public static DependencyProperty CountryCodesProperty = DependencyProperty.Register("CountryCodes", typeof(ObservableCollection<string>), typeof(ViewModel), new PropertyMetadata(null));
            public ObservableCollection<string> CountryCodes
            {
                get { return (ObservableCollection<string>)GetValue(CountryCodesProperty); }
                set { SetValue(CountryCodesProperty, value); }
            }

            public static readonly DependencyProperty CoverageProvidersProperty = DependencyProperty.Register("CoverageProviders", typeof(ObservableCollection<string>), typeof(ViewModel));
            public ObservableCollection<string> CoverageProviders
            {
                get { return (ObservableCollection<string>)GetValue(CoverageProvidersProperty); }
                set { SetValue(CoverageProvidersProperty, value); }
            }
        }
        #endregion
    }
}
