/*
 * Runs the employee-entry screen: a Telerik grid of employees beside a tab control that holds an
 * entry form and a grid of the selected employee's covered individuals. Init wraps each company
 * employee in an EmployeeViewModel kept in the shared window view model, hooks
 * EmployeeUiShared.OnPropertyChanged to it and validates it; Cleanup removes those hooks.
 * Selection changes, cell edits, clipboard actions, find and replace, sorting and CSV import all
 * write through Entity.Get/Set and then call syncretize handlers or ValidationManager checks.
 * Several boolean flags stop the selection, tab and revalidate handlers from reacting while the
 * code itself changes selection or selection mode.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Text.RegularExpressions;
using System.Windows.Threading;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Bratalin.Environment;
using AcaPreparer.Y2025;
using AcaSupport;
using AcaSupport.F1095B;
using AcaSupport.F1095B.Y2025;
using AcaSupport.Prototypes;
using static AcaPreparer.PreparerWindow;
using static AcaPreparer.PreparerWindow.ViewModel;
using Employee = AcaSupport.F1095B.Y2025.Employee;
using CoveredIndividual = AcaSupport.F1095B.Y2025.CoveredIndividual;
using Company = AcaSupport.F1095B.Y2025.Company;
using GridViewColumn = Telerik.Windows.Controls.GridViewColumn;
using Microsoft.Win32;
using System.Windows.Data;

namespace AcaPreparer.F1095B.Y2025
{
    public partial class EmployeeUi : UserControl, IProcessStepUiNew, IEmployeeEditor
    {
        /// <summary>
        /// Each value is turned by the StepMode setter into a column category string whose columns
        /// get highlighted; SetStep uses four of the five values.
        /// </summary>
        public enum StepModes
        {
            ContactInfo,
            PolicyOriginCode,
            CoveredIndividuals,
            ElectronicDelivery,
            CoverageProvider
        }

        /// <summary>
        /// Document passed to Init. Its Company is what list calculation, validation and the
        /// remove-multiple dialogs run against, while the employee rows themselves are read from
        /// WindowVm.CompanyVm.Company.
        /// </summary>
        private AcaDoc m_acaDoc;
        /// <summary>
        /// Set after the first Loaded of the covered individuals grid, so its splitter shadows are
        /// forced hidden only on that first load.
        /// </summary>
        private bool hasLoaded = false;
        /// <summary>
        /// Becomes true once a horizontal scrollbar handler is attached to the covered individuals
        /// grid; after that the ScrollChanged handler detaches itself on its next call.
        /// </summary>
        private bool hookedUpCoveredIndividualsGridScrollBars = false;
        /// <summary>
        /// Unique providers found in the company by loadLists; their GetOcpId values fill the
        /// CoverageProviders dropdown.
        /// </summary>
        private List<CoverageProvider> m_coverageProviders;
        /// <summary>
        /// True while setToRowSelectionMode or setToRowSelectionMode2 changes SelectionUnit and
        /// SelectionMode, so both SelectedCellsChanged handlers ignore the events those changes
        /// raise.
        /// </summary>
        private bool m_isResettingSelectionUnit;
        /// <summary>
        /// True while code sets the selected employee or removes one for correction; the
        /// cell-selection, tab-change and revalidate handlers return early while it is set.
        /// </summary>
        private bool m_isResettingSelectedEmployee;
        /// <summary>
        /// Employee that was deselected on the previous SelectedCellsChanged call; if the same
        /// employee is deselected again it is not syncretized a second time.
        /// </summary>
        private EmployeeViewModel m_previouslySelectedEmployee;
        private FindDialog m_findDialog;
        /// <summary>
        /// Column the last find or Replace All ran on; findText restarts from the top when the
        /// selected column differs from it.
        /// </summary>
        private GridViewBoundColumnBase m_lastSearchColumn;
        /// <summary>
        /// Entity of the last find match; the next find starts one row after it, and a single
        /// Replace edits only this entity.
        /// </summary>
        private Entity m_lastFoundEntity;
        /// <summary>
        /// Covered-individual counterpart of m_isResettingSelectedEmployee, raised while
        /// CoveredIndividualsGrid_SelectedCellsChanged sets the selection itself.
        /// </summary>
        private bool m_isResettingSelectedCoveredIndividual;
        /// <summary>
        /// Covered individual deselected on the previous covered individuals selection change, used
        /// to avoid syncretizing and validating it twice in a row.
        /// </summary>
        private CoveredIndividualViewModel m_previouslySelectedCoveredIndividual;

        /// <summary>
        /// Casts the shared company to the Y2025 Company type so year-specific members can be used;
        /// the cast throws if the company is of another type.
        /// </summary>
        private Company Company()
        {
            return (Company)WindowVm.CompanyVm.Company;
        }

        /// <summary>
        /// Narrowing cast so a prototype-typed employee can reach Y2025 members such as Ssn and
        /// CoveredIndividuals.
        /// </summary>
        private Employee Employee(AcaSupport.Prototypes.Employee employee)
        {
            return (Employee)employee;
        }

        /// <summary>
        /// Narrowing cast so a prototype-typed covered individual can reach Y2025 members such as
        /// IsEmployee.
        /// </summary>
        private CoveredIndividual CoveredIndividual(AcaSupport.Prototypes.CoveredIndividual coveredIndividual)
        {
            return (CoveredIndividual)coveredIndividual;
        }

        /// <summary>
        /// Window-wide view model assigned in Init; it holds the employee and covered individual
        /// collections and the current selections that this control reads and replaces.
        /// </summary>
        public PreparerWindow.ViewModel WindowVm { get; set; }
        /// <summary>
        /// Dropdown source lists for this control, created anew on each Init before loadLists fills
        /// them.
        /// </summary>
        public ViewModel Vm { get; set; }

        /// <summary>
        /// Keeps the dropdown sources as dependency properties so bindings see each replacement
        /// collection; loadLists assigns all four, each starting with an empty entry.
        /// </summary>
        public class ViewModel : DependencyObject
        {
            #region States

            /// <summary>
            /// Registered without metadata, so the value stays null until loadLists assigns a list.
            /// </summary>
            public static DependencyProperty StatesProperty = DependencyProperty.Register(
                "States",
                typeof(ObservableCollection<string>),
                typeof(ViewModel));

            public ObservableCollection<string> States
            {
                get { return (ObservableCollection<string>)GetValue(StatesProperty); }
                set { SetValue(StatesProperty, value); }
            }

            #endregion States

            #region PolicyOriginCodes

            public static readonly DependencyProperty PolicyOriginCodesProperty = DependencyProperty.Register(
                "PolicyOriginCodes",
                typeof(ObservableCollection<string>),
                typeof(ViewModel));

            public ObservableCollection<string> PolicyOriginCodes
            {
                get { return (ObservableCollection<string>)GetValue(PolicyOriginCodesProperty); }
                set { SetValue(PolicyOriginCodesProperty, value); }
            }

            #endregion PolicyOriginCodes

            #region CountryCodes

            public static DependencyProperty CountryCodesProperty = DependencyProperty.Register(
                "CountryCodes",
                typeof(ObservableCollection<string>),
                typeof(ViewModel));

            public ObservableCollection<string> CountryCodes
            {
                get { return (ObservableCollection<string>)GetValue(CountryCodesProperty); }
                set { SetValue(CountryCodesProperty, value); }
            }

            #endregion CountryCodes

            #region CoverageProviders

            public static readonly DependencyProperty CoverageProvidersProperty = DependencyProperty.Register(
                "CoverageProviders",
                typeof(ObservableCollection<string>),
                typeof(ViewModel));

            public ObservableCollection<string> CoverageProviders
            {
                get { return (ObservableCollection<string>)GetValue(CoverageProvidersProperty); }
                set { SetValue(CoverageProvidersProperty, value); }
            }

            #endregion CoverageProviders
        }

        /// <summary>
        /// Hands the grids and the covered individuals column to the two column managers right
        /// after InitializeComponent creates them, so header clicks, column selection and edit
        /// menus can find them.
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
        /// Detaches the property-change handler that Init and addExistingEmployee attached to each
        /// employee, then clears DataContext so bindings let go of this control; it has to run
        /// while WindowVm.Employees still holds the same view models.
        /// </summary>
        public void Cleanup()
        {
            foreach (EmployeeViewModel employeeVm in WindowVm.Employees)
            {
                unsubscribeFromEvents(employeeVm);
            }

            DataContext = null;
        }

        #region Local fields

        /// <summary>
        /// Selection list kept as a field of this control.
        /// </summary>
        List<EmployeeViewModel> m_selectedEmployees = new List<EmployeeViewModel>();
        /// <summary>
        /// Whether each grid's horizontal scroll value is at most 1; the scroll handlers toggle
        /// splitter shadows only when a value crosses that threshold.
        /// </summary>
        bool employeesGridScrollAtLeftmost = true;
        bool coveredIndividualsGridScrollAtLeftmost = true;
        /// <summary>
        /// Last direction per property path used by sort, true meaning ascending, so repeated sorts
        /// on one column alternate.
        /// </summary>
        Dictionary<string, bool> m_employeeSortDirections = new Dictionary<string, bool>();

        #endregion Local fields

        #region Event handlers

        /// <summary>
        /// On load: hides splitter shadows, hooks the horizontal scroll handler, applies
        /// ContactInfo highlights, selects the first employee and then closes the indeterminate
        /// loading window.
        /// </summary>
        private void employeesGrid_Loaded(object sender, RoutedEventArgs e)
        {
            // make sure row and column separators are not visible on load
            GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[employeesGrid] = false;
            GridViewSplitterManager.FixHeaderRowColumnSplitters(employeesGrid);
            GridViewSplitterManager.CollapseAllRowColumnSplitterShadows(employeesGrid);

            if (employeesGrid.IsLoaded)
            {
                hookupEmployeesGridScrollbars();
            }

            Logger.Log("Initializing view mode...");
            // Setting StepMode rebuilds HighlightedProperties on every employee, so
            // WindowVm.Employees has to be filled already when this runs.
            StepMode = StepModes.ContactInfo;

            if (WindowVm.Employees.Count > 0)
            {
                setSelectedEmployee(WindowVm.Employees[0]);
            }
            IndeterminateLoadingWindow.HideLoading();
        }

        /// <summary>
        /// Looks for the template part named PART_HorizontalScrollBar among the grid's visual
        /// children; if the template has not produced it yet, nothing is hooked. Each successful
        /// call adds one more subscription.
        /// </summary>
        private void hookupEmployeesGridScrollbars()
        {
            //hookup event handlers for scrollbars
            var hbsb = employeesGrid.ChildrenOfType<ScrollBar>().Where(b => b.Name == "PART_HorizontalScrollBar").FirstOrDefault();
            if (hbsb != null)
            {
                hbsb.ValueChanged += horizontalScrollBar1_ValueChanged;
            }
        }

        /// <summary>
        /// Runs on every Loaded of the covered individuals grid. Shadows are forced off only the
        /// first time; on later loads they are collapsed again only when the grid is not marked as
        /// showing them.
        /// </summary>
        private void coveredIndividualsGrid_Loaded(object sender, RoutedEventArgs e)
        {
            if (hasLoaded == false)
            {
                // make sure row and column separators are not visible on load
                GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[coveredIndividualsGrid] = false;
                GridViewSplitterManager.CollapseAllRowColumnSplitterShadows(coveredIndividualsGrid);
            }

            GridViewSplitterManager.FixHeaderRowColumnSplitters(coveredIndividualsGrid);
            // A grid missing from the map is treated the same as one marked hidden.
            if (!GridViewSplitterManager.AreSplitterShadowsVisibleForGrid.ContainsKey(coveredIndividualsGrid)
                || (GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[coveredIndividualsGrid] == false))
            {
                GridViewSplitterManager.CollapseRowColumnSplitterShadows(coveredIndividualsGrid, null, true);
            }

            hasLoaded = true;
        }

        /// <summary>
        /// Deferred at Render priority so the tab's content has been laid out and its visual
        /// children exist before the scrollbar search.
        /// </summary>
        private void coveredIndividualsTab_Selected(object sender, RoutedEventArgs e)
        {
            coveredIndividualsGrid.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (coveredIndividualsGrid.IsLoaded)
                {
                    // Tries to hook the horizontal scrollbar now; until that has succeeded,
                    // ScrollChanged is watched so hooking can be retried once the scrollbar
                    // becomes visible.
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

        /// <summary>
        /// Retries hooking whenever the horizontal scrollbar is visible. Once hooking has
        /// succeeded, the next call unsubscribes this handler, because the check comes before the
        /// retry.
        /// </summary>
        void coveredIndividualsGrid_ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            var scrollViewer = sender as ScrollViewer;
            if (scrollViewer == null) return;
            if (hookedUpCoveredIndividualsGridScrollBars)
            {
                scrollViewer.ScrollChanged -= coveredIndividualsGrid_ScrollViewer_ScrollChanged;
            }

            if (scrollViewer.ComputedHorizontalScrollBarVisibility == Visibility.Visible)
            {
                hookupCoveredIndividualsGridScrollbars();
            }
        }

        private void hookupCoveredIndividualsGridScrollbars()
        {
            //hookup event handlers for scrollbars
            var hbsb = coveredIndividualsGrid.ChildrenOfType<ScrollBar>().Where(b => b.Name == "PART_HorizontalScrollBar").FirstOrDefault();
            if (hbsb != null)
            {
                hbsb.ValueChanged += coveredIndividualsGrid_HorizontalScrollBar_ValueChanged;
                hookedUpCoveredIndividualsGridScrollBars = true;
            }
        }

        /// <summary>
        /// Offsets of at most 1 count as leftmost. Moving right shows shadows on every row and
        /// column splitter, moving back hides them, and the flag keeps each toggle from repeating.
        /// E.g. 0 to 40 shows them once, 40 to 80 does nothing, and 80 to 0.5 hides them.
        /// </summary>
        void horizontalScrollBar1_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if ((e.NewValue <= 1) && !employeesGridScrollAtLeftmost)
            {
                GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[employeesGrid] = false;
                GridViewSplitterManager.CollapseAllRowColumnSplitterShadows(employeesGrid);
                employeesGridScrollAtLeftmost = true;
            }
            else if ((e.NewValue > 1) && employeesGridScrollAtLeftmost)
            {
                GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[employeesGrid] = true;
                GridViewSplitterManager.ShowAllRowColumnSplitterShadows(employeesGrid);
                employeesGridScrollAtLeftmost = false;
            }
        }

        /// <summary>
        /// Same threshold logic as the employee grid's handler, with its own flag for the covered
        /// individuals grid.
        /// </summary>
        void coveredIndividualsGrid_HorizontalScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if ((e.NewValue <= 1) && !coveredIndividualsGridScrollAtLeftmost)
            {
                GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[coveredIndividualsGrid] = false;
                GridViewSplitterManager.CollapseAllRowColumnSplitterShadows(coveredIndividualsGrid);
                coveredIndividualsGridScrollAtLeftmost = true;
            }
            else if ((e.NewValue > 1) && coveredIndividualsGridScrollAtLeftmost)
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

        #endregion Event handlers

        /// <summary>
        /// Order matters here: Vm and DataContext are set before loadLists fills Vm, and the column
        /// visibility checks read the company's employees before any view model exists. Each view
        /// model starts with CoveredIndividualCount and CoveredIndividualOriginalCount both equal
        /// to the employee's current list size.
        /// </summary>
        public void Init(AcaDoc acaDoc, PreparerWindow.ViewModel windowVm)
        {
            WindowVm = windowVm;
            WindowVm.IsSideBarCollapsed = false;
            WindowVm.IsMetaEditEnabled = false;
            WindowVm.IsColumnSelected = false;
            Vm = new ViewModel();

            DataContext = this;

            this.m_acaDoc = acaDoc;

            Logger.Log("Loading lists...");
            loadLists();

            Logger.Log("Preparing employees...");
            var employees = WindowVm.CompanyVm.Company.Employees;

            // The SortBy column, with its label and textbox, is shown only when at least one
            // employee has a non-empty SortBy value; if every value is empty, the column is hidden
            // and the label and textbox are Collapsed.
            sortByColumn.IsVisible = employees.Any(e => !string.IsNullOrEmpty(e.Get<string>("SortBy")));
            groupIdLabel.Visibility = sortByColumn.IsVisible ? Visibility.Visible : Visibility.Collapsed;
            groupIdTextbox.Visibility = sortByColumn.IsVisible ? Visibility.Visible : Visibility.Collapsed;
            // Same rule for EmployeeId: one non-empty value anywhere shows the column and its form
            // fields.
            employeeIdColumn.IsVisible = employees.Any(e => !string.IsNullOrEmpty(e.Get<string>("EmployeeId")));
            employeeIdLabel.Visibility = employeeIdColumn.IsVisible ? Visibility.Visible : Visibility.Collapsed;
            employeeIdTextbox.Visibility = employeeIdColumn.IsVisible ? Visibility.Visible : Visibility.Collapsed;

            // New collections replace any from an earlier Init, so earlier view models are no
            // longer reachable through WindowVm after this point.
            WindowVm.Employees = new ObservableCollection<EmployeeViewModel>();
            WindowVm.CoveredIndividuals = new ObservableCollection<CoveredIndividualViewModel>();

            foreach (var employee in employees)
            {
                EmployeeViewModel employeeVm = new EmployeeViewModel()
                {
                    Employee = employee,
                    ValidationErrors = employee.PropertyValidationErrors,
                    HighlightedProperties = new ObservableCollection<string>(),
                    CoveredIndividualCount = employee.CoveredIndividuals.Count,
                    CoveredIndividualOriginalCount = employee.CoveredIndividuals.Count
                };
                // Clears the changed flag so that building the view model does not count as a
                // change to the covered individuals.
                employeeVm.Employee.HaveCoveredIndividualsChanged = false;
                WindowVm.Employees.Add(employeeVm);
                subscribeToEvents(employeeVm);

                // Every covered individual of each employee is validated on load, so errors show
                // before any edit.
                ValidationManager.Instance.ValidateAllCoveredIndividuals(m_acaDoc.Company, employee);
            }

            if (employees.Count > 0)
            {
                // Selects the first employee through setSelectedEmployee, which bypasses the
                // cell-selection handler's syncretize and validation path.
                setSelectedEmployee(WindowVm.Employees[0]);
                EmployeeUiShared.ResetCoveredIndividuals();
            }

            PreparerWindow.Instance.Vm.IsSideBarCollapsed = false;
        }

        public void InitUpdate(AcaDoc acaDoc, PreparerWindow.ViewModel windowVm)
        {
        }

        #region Data methods

        /// <summary>
        /// Calculates lists first with no company and then for the document's company, and only
        /// then reads PolicyOriginCodes from ListManager; CountryCodes and States come from
        /// GlobalListManager instead.
        /// </summary>
        private void loadLists()
        {
            ListManager.Instance.CalculateLists(null, true);
            ListManager.Instance.CalculateLists(m_acaDoc.Company, true);
            Vm.PolicyOriginCodes = createDropdownListWithEmptySelection(ListManager.Instance.Lists["PolicyOriginCodes"]);
            Vm.CountryCodes = createDropdownListWithEmptySelection(GlobalListManager.Instance.Lists["CountryCodes"]);
            Vm.States = createDropdownListWithEmptySelection(GlobalListManager.Instance.Lists["States"]);

            m_coverageProviders = CoverageProvider.GetUniqueCoverageProviders(m_acaDoc.Company);
            // The dropdown shows each unique provider by its GetOcpId value, after an empty first
            // entry.
            Vm.CoverageProviders = createDropdownListWithEmptySelection(m_coverageProviders.Select(cp => cp.GetOcpId()));
        }

        /// <summary>
        /// Puts an empty string first so a dropdown can show no selection; e.g. ["A","B"] becomes
        /// ["","A","B"], and an empty input gives a list holding only the empty entry.
        /// </summary>
        private ObservableCollection<string> createDropdownListWithEmptySelection(IEnumerable<string> items)
        {
            List<string> list = new List<string>() { "" };
            list.AddRange(items);
            return new ObservableCollection<string>(list);
        }

        #endregion Data methods

        #region Event Handlers

        /// <summary>
        /// Each employee's PropertyChanged goes to EmployeeUiShared.OnPropertyChanged. Init and
        /// addExistingEmployee subscribe once per new view model, and Cleanup undoes it through
        /// unsubscribeFromEvents.
        /// </summary>
        private void subscribeToEvents(EmployeeViewModel employeeVm)
        {
            employeeVm.Employee.PropertyChanged += EmployeeUiShared.OnPropertyChanged;
        }

        private void unsubscribeFromEvents(EmployeeViewModel employeeVm)
        {
            employeeVm.Employee.PropertyChanged -= EmployeeUiShared.OnPropertyChanged;
        }

        #endregion Event Handlers

        #region Interface Implementation

        /// <summary>
        /// IProcessStepUi
        /// </summary>
        public UserControl Control
        {
            get { return this; }
        }

        /// <summary>
        /// Maps each of the four employee-info steps to a highlight mode, a tab and a column that
        /// the selected row is scrolled to. Any other step throws NotImplementedException before
        /// covered individuals are reset.
        /// </summary>
        public void SetStep(ProcessStep step)
        {
            if (step == ProcessStepFlow.EmployeeInfoContactInfoStep)
            {
                StepMode = StepModes.ContactInfo;
                tabControl.SelectedItem = employeeEntryTab;
                object item = employeesGrid.SelectedItem;
                if (item != null)
                {
                    employeesGrid.ScrollIntoView(item, ssnColumn);
                }
            }
            else if (step == ProcessStepFlow.EmployeeInfoPolicyOriginCodeStep)
            {
                StepMode = StepModes.PolicyOriginCode;
                tabControl.SelectedItem = employeeEntryTab;
                object item = employeesGrid.SelectedItem;
                if (item != null)
                {
                    employeesGrid.ScrollIntoView(item, policyOriginCodeColumn);
                }
            }
            else if (step == ProcessStepFlow.EmployeeInfoCoveredIndividualsStep)
            {
                StepMode = StepModes.CoveredIndividuals;
                tabControl.SelectedItem = coveredIndividualsTab;
                object item = employeesGrid.SelectedItem;
                if (item != null)
                {
                    employeesGrid.ScrollIntoView(item, coveredIndividualsColumn);
                }
            }
            else if (step == ProcessStepFlow.EmployeeInfoElectronicDeliveryStep)
            {
                StepMode = StepModes.ElectronicDelivery;
                tabControl.SelectedItem = employeeEntryTab;
                object item = employeesGrid.SelectedItem;
                if (item != null)
                {
                    employeesGrid.ScrollIntoView(item, emailAddressColumn);
                }
            }
            else
            {
                throw new NotImplementedException();
            }

            EmployeeUiShared.ResetCoveredIndividuals();
        }

        /// <summary>
        /// Runs the all-employee checks before the company-wide data checks.
        /// </summary>
        public void Validate()
        {
            ValidationManager.Instance.ValidateAllEmployees(m_acaDoc.Company);
            ValidationManager.Instance.ValidateCompanyData(m_acaDoc.Company);
        }

        /// <summary>
        /// Runs the entity definition's syncretize handlers for one employee; called after an
        /// employee is added and when selection leaves an employee.
        /// </summary>
        private void runEmployeeSyncretize(AcaSupport.Prototypes.Employee employee)
        {
            EntityDefManager.Instance.RunSyncretizeHandlers(employee);
        }

        /// <summary>
        /// Selects the employee that owns the error, focuses the first control whose Tag names the
        /// property, picks the tab and scrolls the grid to the matching column. Errors whose entity
        /// is not in WindowVm.Employees are ignored, and SingleOrDefault throws if two view models
        /// share an EntityId.
        /// </summary>
        public void SetFocus(EntityValidationError error)
        {
            EmployeeViewModel employee =
                WindowVm.Employees.Where(e => e.Employee.EntityId == error.EntityId)
                    .SingleOrDefault();
            if (employee == null)
            {
                return;
            }

            // Forces single full-row selection first, so setting SelectedEmployee selects a whole
            // row rather than cells.
            setToRowSelectionMode();
            WindowVm.SelectedEmployee = employee;

            // An empty property name only switches to the covered individuals tab; no control is
            // focused and no column is scrolled to.
            if (error.PropertyName == "")
            {
                tabControl.SelectedItem = coveredIndividualsTab;
                return;
            }

            // A Tag holds parts separated by ';', each written as PROP|Name; e.g.
            // "PROP|Ssn;PROP|Dob" matches errors for Ssn or Dob, and parts starting with anything
            // other than PROP are skipped. Every visual child of this control is searched.
            FrameworkElement errorControl = FindVisualChild.GetAllChildren(this).OfType<FrameworkElement>()
                .Where(c =>
                {
                    object tag = c.Tag;
                    if (tag == null)
                        return false;

                    foreach (string tagPart in tag.ToString().Split(";".ToCharArray()))
                    {
                        string[] tags = tagPart.Split("|".ToCharArray());
                        if (tags.Length == 0)
                            return false;
                        if ((tags[0] != "PROP") || (tags[1] != error.PropertyName))
                            continue;
                        return true;
                    }
                    return false;
                }).FirstOrDefault();
            if (errorControl != null)
            {
                errorControl.Focus();
            }

            // switch to the correct tab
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
        /// Scrolls the employee grid to the first bound column whose path equals the error's
        /// property name; if no column matches, nothing scrolls.
        /// </summary>
        private void setFocusColumn(EmployeeViewModel employee, EntityValidationError error)
        {
            foreach (var column in employeesGrid.Columns.OfType<GridViewBoundColumnBase>())
            {
                string propertyPath = RadGridViewUtility.GetColumnPath(column);
                if (propertyPath == error.PropertyName)
                {
                    employeesGrid.ScrollIntoView(employee, column);
                    break;
                }
            }
        }

        #endregion Interface Implementation

        #region Private methods

        private void AddCoveredIndividualLink_Click(object sender, RoutedEventArgs e)
        {
            AddCoveredIndividual();
        }

        private void AddCoveredIndividualMenuItem_Click(object sender, RoutedEventArgs e)
        {
            AddCoveredIndividual();
        }

        /// <summary>
        /// Adds a blank employee, then brings it into view, shows the entry tab and focuses the SSN
        /// box for typing.
        /// </summary>
        public void AddEmployee()
        {
            finishAddEmployee(addEmployee());
        }

        /// <summary>
        /// Same as AddEmployee for an employee created elsewhere; the cast throws if it is not the
        /// Y2025 Employee type.
        /// </summary>
        public void AddExistingEmployee(AcaSupport.Prototypes.Employee employee)
        {
            finishAddEmployee(addExistingEmployee((Employee)employee));
        }

        void finishAddEmployee(EmployeeViewModel employeeVm)
        {
            employeesGrid.ScrollIntoView(employeeVm);
            tabControl.SelectedItem = employeeEntryTab;
            ssnTextbox.Focus();
        }

        /// <summary>
        /// A new employee defaults to country code US when its constructor left the code empty.
        /// </summary>
        private EmployeeViewModel addEmployee()
        {
            Employee employee = new Employee();
            if (string.IsNullOrEmpty(employee.CountryCode))
            {
                employee.CountryCode = "US";
            }
            return addExistingEmployee(employee);
        }

        /// <summary>
        /// The employee enters the company list, and its new view model enters WindowVm.Employees
        /// and becomes selected, before syncretize handlers, SessionEdits and the special covered
        /// individual behavior run. With change tracking on, the employee and its first covered
        /// individual are marked Added, which requires ApplySpecialCoveredIndividualBehavior to
        /// leave at least one covered individual in the list.
        /// </summary>
        private EmployeeViewModel addExistingEmployee(Employee employee)
        {
            if (Entity.IsChangeTrackingEnabled)
            {
                employee.AcdStatus = AcdStatus.Added;
            }

            WindowVm.CompanyVm.Company.Employees.Add(employee);

            EmployeeViewModel employeeVm = new EmployeeViewModel()
            {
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
            EmployeeUiShared.ApplySpecialCoveredIndividualBehavior(employeeVm, true);

            if (Entity.IsChangeTrackingEnabled)
            {
                employeeVm.Employee.CoveredIndividuals[0].AcdStatus = AcdStatus.Added;
            }

            return employeeVm;
        }

        public void AddCoveredIndividual()
        {
            addCoveredIndividual();
        }

        /// <summary>
        /// Requires a selected employee. Adds the new individual to that employee's list and to
        /// WindowVm.CoveredIndividuals, selects it, raises the row count, and validates the
        /// individual and then the employee.
        /// </summary>
        private CoveredIndividualViewModel addCoveredIndividual()
        {
            var coveredIndividual = new CoveredIndividual();
            if (Entity.IsChangeTrackingEnabled)
                coveredIndividual.AcdStatus = AcdStatus.Added;
            WindowVm.SelectedEmployee.Employee.CoveredIndividuals.Add(coveredIndividual);

            var coveredIndividualVm = EmployeeUiShared.CreateCoveredIndividualVm(coveredIndividual);
            WindowVm.CoveredIndividuals.Add(coveredIndividualVm);
            WindowVm.SelectedCoveredIndividual = coveredIndividualVm;
            // The count on the employee row is kept in step with the employee's list by hand.
            WindowVm.SelectedEmployee.CoveredIndividualCount++;
            // After any add the employee has at least one covered individual.
            WindowVm.HasCoveredIndividuals = true;

            ValidationManager.Instance.ValidateCoveredIndividualData(WindowVm.CompanyVm.Company, WindowVm.SelectedEmployee.Employee, coveredIndividual);
            ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);
            return coveredIndividualVm;
        }

        /// <summary>
        /// Asks for a count and adds that many individuals through addCoveredIndividual, each
        /// validated as it is added; only a false dialog result returns early. Only the first one
        /// added is scrolled into view, and the covered individuals tab is shown afterwards.
        /// </summary>
        public void AddMultipleCoveredIndividuals()
        {
            int numToAdd = 0;
            AddMultipleCoveredIndividualsWindow dlg = new AddMultipleCoveredIndividualsWindow();
            dlg.Owner = PreparerWindow.Instance;
            bool? result = dlg.ShowDialog(ref numToAdd);
            if (result == false)
            {
                return;
            }
            CoveredIndividualViewModel firstAdded = null;
            for (int i = 0; i < numToAdd; i++)
            {
                CoveredIndividualViewModel audVm = addCoveredIndividual();
                if (i == 0)
                    firstAdded = audVm;
            }
            coveredIndividualsGrid.ScrollIntoView(firstAdded);

            tabControl.SelectedItem = coveredIndividualsTab;
        }

        /// <summary>
        /// With change tracking on, an employee not added in this session is kept, handed to
        /// RemoveEmployeeForCorrection and left selected. Otherwise it is removed from both lists,
        /// and the row now at the same index, or the previous row if it was last, becomes selected.
        /// </summary>
        public void RemoveSelectedEmployee()
        {
            if (WindowVm.SelectedEmployee == null) return;

            var employee = WindowVm.SelectedEmployee;
            EmployeeViewModel changedVm = null;
            // Pending cell edits are cancelled before the rows change.
            employeesGrid.CancelEdit();

            if (Entity.IsChangeTrackingEnabled && employee.Employee.AcdStatus != AcdStatus.Added)
            {
                // Keeps the selection and tab handlers quiet while the employee is changed for
                // correction.
                m_isResettingSelectedEmployee = true;
                EmployeeUiShared.RemoveEmployeeForCorrection(employee.Employee);
                m_isResettingSelectedEmployee = false;
                changedVm = employee;
            }
            else
            {
                int employeeIndex = WindowVm.Employees.IndexOf(employee);
                WindowVm.Employees.Remove(employee);
                var employees = Company().Employees;
                employees.Remove(employee.Employee);
                // E.g. removing index 4 of 5 leaves 4 employees, so the index drops to 3, the new
                // last row; removing the only employee gives -1, and no employee is selected.
                if (employeeIndex >= employees.Count)
                {
                    employeeIndex--;
                }
                if (employeeIndex >= 0)
                {
                    changedVm = WindowVm.Employees[employeeIndex];
                }
                else
                {
                    changedVm = null;
                }
            }

            // In both branches the employee's summary errors and its session edit record are
            // removed before covered individuals are rebuilt.
            AggregatedSummaryValidationErrors.Instance.RemoveAll((e) => e.EntityId == employee.Entity.EntityId);
            SessionEdits.RemoveEmployee(employee.Employee);
            EmployeeUiShared.ResetCoveredIndividuals();
            if (changedVm != null)
            {
                WindowVm.SelectedEmployee = changedVm;
            }
        }

        /// <summary>
        /// Does nothing when no covered individual is selected or when the selected one is already
        /// Omitted or Deleted.
        /// </summary>
        public void RemoveSelectedCoveredIndividual()
        {
            if (WindowVm.SelectedCoveredIndividual == null ||
                WindowVm.SelectedCoveredIndividual.CoveredIndividual.AcdStatus == AcdStatus.Omitted ||
                WindowVm.SelectedCoveredIndividual.CoveredIndividual.AcdStatus == AcdStatus.Deleted) return;

            var ciVm = WindowVm.SelectedCoveredIndividual;
            AggregatedSummaryValidationErrors.Instance.RemoveAll((e) => e.EntityId == ciVm.Entity.EntityId);


            CoveredIndividualViewModel changedVm = null;
            coveredIndividualsGrid.CancelEdit();

            // Position among the rows that are neither Deleted nor Omitted, taken before anything
            // changes; e.g. visible rows A, B, C with B selected give 1.
            int coveredIndividualIndex = WindowVm.CoveredIndividuals.Where(i => i.CoveredIndividual.AcdStatus != AcdStatus.Deleted && i.CoveredIndividual.AcdStatus != AcdStatus.Omitted).ToList().FindIndex(i => i == ciVm);
            // With change tracking on, an individual not added this session is handed to
            // RemoveCoveredIndividualForCorrection and stays in the lists; otherwise it is removed
            // outright and the employee's count is lowered.
            if (Entity.IsChangeTrackingEnabled && ciVm.CoveredIndividual.AcdStatus != AcdStatus.Added)
            {
                EmployeeUiShared.RemoveCoveredIndividualForCorrection(ciVm.CoveredIndividual);
                changedVm = ciVm;
            }
            else
            {
                // Selection is cleared before the row leaves the collection.
                WindowVm.SelectedCoveredIndividual = null;

                WindowVm.CoveredIndividuals.Remove(ciVm);
                Employee(WindowVm.SelectedEmployee.Employee).CoveredIndividuals.Remove(ciVm.CoveredIndividual);
                WindowVm.SelectedEmployee.CoveredIndividualCount--;
                if (WindowVm.SelectedEmployee.CoveredIndividualCount == 0)
                {
                    WindowVm.HasCoveredIndividuals = false;
                }

                // Picks the row now at the same raw index, or the last row if the removed one was
                // last.
                if (coveredIndividualIndex < WindowVm.CoveredIndividuals.Count)
                {
                    changedVm = WindowVm.CoveredIndividuals[coveredIndividualIndex];
                }
                else if (WindowVm.CoveredIndividuals.Count > 0)
                {
                    changedVm = WindowVm.CoveredIndividuals[WindowVm.CoveredIndividuals.Count - 1];
                }
            }

            // This second pick uses only visible rows and replaces the one above whenever any
            // visible row remains; e.g. removing B from A, B, C gives index 1, which is C, and
            // removing C from A, B, C gives B, the last visible row.
            IEnumerable<CoveredIndividualViewModel> filteredIndividuals = WindowVm.CoveredIndividuals.Where(i => i.CoveredIndividual.AcdStatus != AcdStatus.Deleted && i.CoveredIndividual.AcdStatus != AcdStatus.Omitted);
            int filteredIndividualLength = filteredIndividuals.Count();
            if (coveredIndividualIndex > -1 && coveredIndividualIndex < filteredIndividualLength)
            {
                changedVm = filteredIndividuals.ElementAt(coveredIndividualIndex);
            }
            else if (filteredIndividualLength > 0)
            {
                changedVm = filteredIndividuals.ElementAt(filteredIndividualLength - 1);
            }

            ValidationManager.Instance.ValidateAllCoveredIndividuals(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);

            // Only a row that is still in the collection gets selected.
            if (changedVm != null && WindowVm.CoveredIndividuals.IndexOf(changedVm) > -1)
            {
                WindowVm.SelectedCoveredIndividual = changedVm;
            }

            // Store grid scroll viewer values
            EmployeeUiShared.PerformActionWhilePreservingScrollViewerOffsets(
                coveredIndividualsGrid, () =>
                {
                    // *** ResetCoveredIndividuals forces the grid to reset its max value for 
                    // its ScrollViewer which then messes up the scroll position if a column has
                    // been removed and prior to its removal was scrolled all the way right ***
                    EmployeeUiShared.ResetCoveredIndividuals(changedVm != null);
                });
        }

        #endregion Private methods

        #region Methods

        /// <summary>
        /// Write-only. Each mode picks the column category string for setHighlights, and any value
        /// outside the enum throws.
        /// </summary>
        public EmployeeUi.StepModes StepMode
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
        /// Takes the last path segment of every employee-grid column of the listed custom types
        /// whose ColumnCategory equals the category, then puts that list into each employee's
        /// HighlightedProperties. E.g. a column bound to "Entity.Address.City" with the matching
        /// category adds "City".
        /// </summary>
        private void setHighlights(string columnCategory)
        {
            List<string> properties = new List<string>();

            new Action<RadGridView>(delegate(RadGridView grid)
            {
                foreach (GridViewColumn column in grid.Columns)
                {
                    string columnType = "";
                    string columnPath = "";
                    // Columns of other types keep empty strings and so never match a non-empty
                    // category.
                    if (column is MyGridViewCheckBoxColumn)
                    {
                        var col = (MyGridViewCheckBoxColumn)column;
                        columnType = col.ColumnCategory;
                        columnPath = col.DataMemberBinding.Path.Path;
                    }
                    else if (column is MyGridViewComboBoxColumn)
                    {
                        var col = (MyGridViewComboBoxColumn)column;
                        columnType = col.ColumnCategory;
                        columnPath = col.DataMemberBinding.Path.Path;
                    }
                    else if (column is MyGridViewDataColumn)
                    {
                        var col = (MyGridViewDataColumn)column;
                        columnType = col.ColumnCategory;
                        columnPath = col.DataMemberBinding.Path.Path;
                    }
                    else if (column is MyGridViewDataColumn2)
                    {
                        var col = (MyGridViewDataColumn2)column;
                        columnType = col.ColumnCategory;
                        columnPath = col.DataMemberBinding.Path.Path;
                    }
                    else if (column is SsnDataColumn)
                    {
                        var col = (SsnDataColumn)column;
                        columnType = col.ColumnCategory;
                        columnPath = col.DataMemberBinding.Path.Path;
                    }
                    else if (column is ZipCodeDataColumn)
                    {
                        var col = (ZipCodeDataColumn)column;
                        columnType = col.ColumnCategory;
                        columnPath = col.DataMemberBinding.Path.Path;
                    }
                    else if (column is EmpShareDataColumn)
                    {
                        var col = (EmpShareDataColumn)column;
                        columnType = col.ColumnCategory;
                        columnPath = col.DataMemberBinding.Path.Path;
                    }


                    if (columnType == columnCategory)
                    {
                        // With no dot, LastIndexOf returns -1 and the whole path is kept.
                        int lastDot = columnPath.LastIndexOf(".");
                        properties.Add(columnPath.Substring(lastDot + 1));
                    }
                }
            }).Invoke(employeesGrid);

            // Every employee gets the same list, so highlights follow columns, not rows.
            foreach (EmployeeViewModel employee in WindowVm.Employees)
            {
                employee.HighlightedProperties.Clear();
                foreach (string p in properties)
                {
                    employee.HighlightedProperties.Add(p);
                }
            }
        }

        #endregion Methods

        #region Event handlers

        /// <summary>
        /// Validates the selected employee and allows covered individual editing only while that
        /// tab is selected; does nothing while the code itself is resetting the selected employee.
        /// SelectionChanged is a bubbling routed event, so selection changes in controls inside the
        /// tabs can also reach this handler.
        /// </summary>
        private void TabControl_TabChanged(object sender, SelectionChangedEventArgs e)
        {
            if (m_isResettingSelectedEmployee)
                return;
            var tabControl = (TabControl)sender;
            validateSelectedEmployee();
            WindowVm.IsCoveredIndividualsEditingAvailable = tabControl.SelectedItem == coveredIndividualsTab;
            EmployeeUiShared.ResetCoveredIndividuals();
        }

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

        /// <summary>
        /// When the user moves to another employee, the one left behind is syncretized unless it
        /// was also left on the previous call or is Deleted. The grid is then forced back to
        /// single-row selection and the new employee selected.
        /// </summary>
        private void employeesGrid_SelectedCellsChanged(object sender, GridViewSelectedCellsChangedEventArgs e)
        {
            // Column selection, selection-unit changes and code-driven selection all raise this
            // event, and each is ignored here.
            if (EmployeeGridColumnManager.Selector.IsSelectingColumn) return;
            if (m_isResettingSelectionUnit)
                return;
            if (m_isResettingSelectedEmployee)
                return;

            // Any cell selection ends column selection mode.
            EmployeeGridColumnManager.Selector.SelectedColumns.Clear();

            WindowVm.IsColumnSelected = false;

            EmployeeViewModel addedVm = null;
            EmployeeViewModel removedVm = null;
            // Only the first removed and first added cells are used; in full-row selection all
            // cells of a row share one item.
            if (e.RemovedCells.Count > 0 && e.RemovedCells[0] != null)
            {
                removedVm = (EmployeeViewModel)e.RemovedCells[0].Item;
            }
            if (e.AddedCells.Count > 0)
            {
                addedVm = (EmployeeViewModel)e.AddedCells[0].Item;
            }

            if (removedVm != null)
            {
                if (WindowVm.Employees.Contains(removedVm))
                {
                    if (addedVm != removedVm)
                    {
                        if ((removedVm != m_previouslySelectedEmployee) && (removedVm.Employee.AcdStatus != AcdStatus.Deleted))
                        {
                            runEmployeeSyncretize(removedVm.Employee);
                        }
                    }
                }
            }
            m_previouslySelectedEmployee = removedVm;

            m_isResettingSelectedEmployee = true;
            // If the grid had to be switched to row mode, SelectedEmployee is set to null before
            // addedVm, so the assignment comes from null even when addedVm equals the old
            // selection.
            if (setToRowSelectionMode() == false)
            {
                WindowVm.SelectedEmployee = null;
            }
            WindowVm.SelectedEmployee = addedVm;

            // Setting the entry tab's DataContext to null and back makes its bindings read
            // everything again for the new employee.
            employeeEntryTab.DataContext = null;
            employeeEntryTab.DataContext = this;
            // The flag is lowered before ResetCoveredIndividuals, so handlers it triggers run
            // normally.
            m_isResettingSelectedEmployee = false;
            EmployeeUiShared.ResetCoveredIndividuals();
            EmployeeGridColumnManager.EvaluateEditMenus();
        }

        /// <summary>
        /// Returns false when the grid had to be switched to single full-row selection and true
        /// when it already was; the switch happens under m_isResettingSelectionUnit so the events
        /// it raises are ignored.
        /// </summary>
        private bool setToRowSelectionMode()
        {
            bool isInEditMode = true;

            if ((employeesGrid.SelectionUnit != GridViewSelectionUnit.FullRow) || (employeesGrid.SelectionMode != SelectionMode.Single))
            {
                m_isResettingSelectionUnit = true;
                employeesGrid.SelectionUnit = GridViewSelectionUnit.FullRow;
                employeesGrid.SelectionMode = SelectionMode.Single;
                m_isResettingSelectionUnit = false;
                isInEditMode = false;
            }

            return isInEditMode;
        }

        /// <summary>
        /// Starting a cell edit forces row mode, records which property is being edited, and ends
        /// any covered individual column selection.
        /// </summary>
        private void employeesGrid_BeginningEdit(object sender, GridViewBeginningEditRoutedEventArgs e)
        {
            setToRowSelectionMode();
            setEditingProperty(e.Cell.DataColumn.DataMemberBinding.Path.Path);
            CoveredIndividualGridColumnManager.Selector.SelectedColumns.Clear();
        }

        /// <summary>
        /// Only one employee carries an editing property at a time, so all are cleared first. The
        /// last path segment is kept, e.g. "Employee.Ssn" gives "Ssn"; with no selected employee
        /// only the clearing happens.
        /// </summary>
        private void setEditingProperty(string propertyName)
        {
            clearEditingProperty();
            int lastDot = propertyName.LastIndexOf(".");
            propertyName = propertyName.Substring(lastDot + 1);
            if (WindowVm.SelectedEmployee != null)
            {
                WindowVm.SelectedEmployee.EditingProperty = propertyName;
            }
        }

        /// <summary>
        /// ToList takes a snapshot of the matching view models before they are changed.
        /// </summary>
        private void clearEditingProperty()
        {
            WindowVm.Employees
                .Where(evm => !string.IsNullOrEmpty(evm.EditingProperty))
                .ToList().ForEach(evm =>
                    {
                        evm.EditingProperty = "";
                    });
        }

        private void employeesGrid_CellEditEnded(object sender, GridViewCellEditEndedEventArgs e)
        {
            clearEditingProperty();
        }

        /// <summary>
        /// Flips the stored direction for the property (the first sort is ascending), sorts a copy
        /// of the rows, then rebuilds WindowVm.Employees and the company's Employees in that order
        /// so both lists match. List.Sort is not stable, so rows with equal keys may change places.
        /// </summary>
        private void sort(string propertyName, Dictionary<string, bool> sortDirections)
        {
            bool isAscending = true;
            // E.g. first sort on LastName: no entry yet, so ascending, and true is stored; second
            // sort: the stored true flips to false, so descending.
            if (m_employeeSortDirections.ContainsKey(propertyName))
                isAscending = !m_employeeSortDirections[propertyName];
            m_employeeSortDirections[propertyName] = isAscending;

            var employees = WindowVm.Employees.ToList();
            employees.Sort((x, y) =>
            {
                // The two count properties compare as numbers; every other property compares as a
                // string.
                if (propertyName == "CoveredIndividualCount")
                {
                    if (isAscending)
                    {
                        return x.CoveredIndividualCount.CompareTo(y.CoveredIndividualCount);
                    }
                    return -x.CoveredIndividualCount.CompareTo(y.CoveredIndividualCount);
                }

                if (propertyName == "CoveredIndividualVisibleCount")
                {
                    if (isAscending)
                    {
                        return x.CoveredIndividualVisibleCount.CompareTo(y.CoveredIndividualVisibleCount);
                    }
                    return -x.CoveredIndividualVisibleCount.CompareTo(y.CoveredIndividualVisibleCount);
                }

                else
                {
                    // Other properties are compared as strings read from the entity, using
                    // culture-sensitive String.Compare. A null value sorts before any other value.
                    string xValue = x.Entity.Get<string>(propertyName);
                    string yValue = y.Entity.Get<string>(propertyName);

                    if (isAscending)
                    {
                        return String.Compare(xValue, yValue);
                    }
                    return -String.Compare(xValue, yValue);
                }
            });

            // Clearing and re-adding raises a Reset and then one Add per row on the observable
            // collection.
            WindowVm.Employees.Clear();
            foreach (EmployeeViewModel evm in employees)
            {
                WindowVm.Employees.Add(evm);
            }

            var company = WindowVm.CompanyVm.Company;
            company.Employees.Clear();
            foreach (EmployeeViewModel evm in employees)
            {
                company.Employees.Add(evm.Employee);
            }
        }

        private void EmployeeColumnCut_Click(object sender, RoutedEventArgs e)
        {
            employeeColumnCut();
        }

        /// <summary>
        /// Copies first so the clipboard holds the values before they are cleared. The first
        /// selected column's DataControl supplies the rows in the grid's current order, and the
        /// clear uses Entity.Set rather than SetEmployeeProperty, with no syncretize handlers.
        /// </summary>
        private void employeeColumnCut()
        {
            employeeColumnCopy();

            string propertyName = RadGridViewUtility.GetColumnPath(EmployeeGridColumnManager.Selector.SelectedColumns[0]);
            // Cutting a column copies every row that is not deleted; deleted rows keep their
            // value. Each cleared row is validated right away.
            foreach (EmployeeViewModel eVm in ((RadGridView)EmployeeGridColumnManager.Selector.SelectedColumns[0].DataControl).Items)
            {
                if (eVm.Entity.AcdStatus == AcdStatus.Deleted) continue;

                eVm.Entity.Set(propertyName, "");
                ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, eVm.Employee);
            }
        }

        /// <summary>
        /// Writes one line per non-deleted row in grid order with AppendLine, so the text ends with
        /// a newline and null values give empty lines; e.g. values 1, null, 3 give
        /// "1\r\n\r\n3\r\n".
        /// </summary>
        private void employeeColumnCopy()
        {
            string propertyName = RadGridViewUtility.GetColumnPath(EmployeeGridColumnManager.Selector.SelectedColumns[0]);
            RadGridView grid = (RadGridView)EmployeeGridColumnManager.Selector.SelectedColumns[0].DataControl;
            StringBuilder sb = new StringBuilder();
            foreach (EmployeeViewModel eVm in grid.Items)
            {
                if (eVm.Entity.AcdStatus == AcdStatus.Deleted) continue;
                sb.AppendLine(eVm.Entity.Get(propertyName)?.ToString());
            }
            Clipboard.SetDataObject(sb.ToString());
        }

        private void EmployeeColumnCopy_Click(object sender, RoutedEventArgs e)
        {
            employeeColumnCopy();
        }

        private void EmployeeColumnPaste_Click(object sender, RoutedEventArgs e)
        {
            employeeColumnPaste();
        }

        /// <summary>
        /// Lines go to non-deleted rows in grid order, and rows past the end of the clipboard are
        /// set to empty. E.g. "a\r\nb\r\n" becomes a, b and a trailing empty line, so four rows get
        /// a, b, empty and empty.
        /// </summary>
        private void employeeColumnPaste()
        {
            string propertyName = RadGridViewUtility.GetColumnPath(EmployeeGridColumnManager.Selector.SelectedColumns[0]);
            RadGridView grid = (RadGridView)EmployeeGridColumnManager.Selector.SelectedColumns[0].DataControl;
            // \r is stripped before splitting on \n, so both Windows and bare \n line endings
            // split into the same lines.
            List<string> lines = Clipboard.GetText().Replace("\r", "").Split("\n".ToCharArray()).ToList();
            if (lines.Count == 0)
                return;

            int line = 0;
            foreach (EmployeeViewModel eVm in grid.Items)
            {
                if (eVm.Entity.AcdStatus == AcdStatus.Deleted) continue;

                if (line >= lines.Count)
                {
                    EmployeeUiShared.SetEmployeeProperty(eVm, propertyName, "");
                }
                else
                {
                    EmployeeUiShared.SetEmployeeProperty(eVm, propertyName, lines[line++]);
                }

                // Each pasted row is syncretized and validated right after its value is set.
                EntityDefManager.Instance.RunSyncretizeHandlers(eVm.Employee);
                ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, eVm.Employee);
            }
        }

        private void EmployeeColumnFind_Click(object sender, RoutedEventArgs e)
        {
            columnFind();
        }

        /// <summary>
        /// Opens a modeless find dialog owned by the main window with findText and replaceText as
        /// callbacks; the first argument is false here and true in columnFindAndReplace.
        /// </summary>
        private void columnFind()
        {
            if (m_findDialog != null)
            {
                return;
            }

            var dlg = new FindDialog()
            {
                Owner = PreparerWindow.Instance
            };
            dlg.Closed += delegate
                {
                    dlg = null;
                };
            dlg.Show(false, findText, replaceText);
        }

        private void replaceText(string findText, string replaceText, bool matchCase, bool matchEntireCellContents, bool isReplaceAllSelected)
        {
            // Null texts become empty strings before any matching.
            findText = findText ?? "";
            replaceText = replaceText ?? "";

            // Replace All touches every employee that is not deleted, and runs no validation
            // afterwards. A single Replace acts only on the last found employee.
            if (isReplaceAllSelected)
            {
                // Replace All needs a selected column, which then becomes the last search column.
                if (EmployeeGridColumnManager.Selector.SelectedColumns.Count == 0)
                {
                    return;
                }

                m_lastSearchColumn = EmployeeGridColumnManager.Selector.SelectedColumns[0];

                string propertyName = RadGridViewUtility.GetColumnPath(m_lastSearchColumn);
                foreach (EmployeeViewModel eVm in WindowVm.Employees)
                {
                    if (eVm.Entity.AcdStatus == AcdStatus.Deleted) continue;
                    string value = eVm.Entity.Get<string>(propertyName);
                    eVm.Entity.Set(propertyName, executeReplace(value, findText, replaceText, matchCase, matchEntireCellContents));
                }
            }
            else
            {
                // A single Replace needs both a previous search column and a found entity; if
                // either is missing, nothing changes.
                if (m_lastSearchColumn == null)
                {
                    return;
                }

                if (m_lastFoundEntity == null)
                {
                    return;
                }
                string propertyName = RadGridViewUtility.GetColumnPath(m_lastSearchColumn);
                string value = m_lastFoundEntity.Get<string>(propertyName);
                m_lastFoundEntity.Set(propertyName, executeReplace(value, findText, replaceText, matchCase, matchEntireCellContents));
            }
        }

        /// <summary>
        /// Whole-cell mode swaps in the replacement only when the entire value matches, e.g.
        /// finding "ny" in "NY" without match case gives the replacement. Partial mode replaces
        /// every occurrence; its case-insensitive branch escapes the find text for Regex and
        /// doubles each $ so the replacement is literal, e.g. "a$1" is inserted as "a$1" and not as
        /// group 1.
        /// </summary>
        private string executeReplace(string value, string findText, string replaceText, bool matchCase, bool matchEntireCellContents)
        {
            if (matchEntireCellContents)
            {
                if (matchCase)
                {
                    if (findText == value)
                    {
                        return replaceText;
                    }
                    return value;
                }
                else
                {
                    if (String.Equals(findText, value, StringComparison.CurrentCultureIgnoreCase))
                    {
                        return replaceText;
                    }
                    return value;
                }
            }
            else
            {
                // Null or empty cells and an empty find text are returned unchanged; this also
                // keeps string.Replace from being called with an empty find text, which throws.
                if (String.IsNullOrEmpty(value) || findText.Length == 0)
                {
                    return value;
                }
                if (matchCase)
                {
                    return value.Replace(findText, replaceText);
                }
                else
                {
                    return Regex.Replace(value, Regex.Escape(findText), replaceText.Replace("$","$$"), RegexOptions.IgnoreCase);
                }
            }
        }

        /// <summary>
        /// Searches WindowVm.Employees in wrapping order, starting one row after the last match.
        /// E.g. with 5 employees and the last match at index 3, the order is 4, 0, 1, 2, 3, so the
        /// previous match is checked last. A match selects the row and opens its cell for editing.
        /// </summary>
        private void findText(string findText, bool matchCase, bool matchEntireCellContents)
        {
            // Choosing a different column restarts the search from the top. Otherwise the previous
            // column and position are reused.
            if (EmployeeGridColumnManager.Selector.SelectedColumns.Count != 0 &&
                EmployeeGridColumnManager.Selector.SelectedColumns[0] != m_lastSearchColumn)
            {
                m_lastSearchColumn = EmployeeGridColumnManager.Selector.SelectedColumns[0];
                m_lastFoundEntity = null;
            }

            if (m_lastSearchColumn == null)
            {
                return;
            }

            int startIndex = -1;
            string propertyName = RadGridViewUtility.GetColumnPath(m_lastSearchColumn);

            if (m_lastFoundEntity != null)
            {
                // If the last found entity is no longer listed, IndexOf gives -1 and the search
                // starts again at row 0.
                var lastFoundVm = WindowVm.Employees.Where(vm => vm.Entity == m_lastFoundEntity).SingleOrDefault();
                startIndex = WindowVm.Employees.IndexOf(lastFoundVm);
            }

            startIndex++;

            // Moves back to the first row when the start would be past the end.
            if (startIndex >= WindowVm.Employees.Count)
            {
                startIndex = 0;
            }

            var indexes = Enumerable.Range(startIndex, WindowVm.Employees.Count - startIndex).ToList();
            if (startIndex > 0)
            {
                indexes.AddRange(Enumerable.Range(0, startIndex));
            }

            // Deleted employees are included in the search.
            foreach (int i in indexes)
            {
                EmployeeViewModel eVm = WindowVm.Employees[i];

                string value = eVm.Entity.Get<string>(propertyName);

                if (getIsSearchMatch(value, findText, matchCase, matchEntireCellContents))
                {
                    m_lastFoundEntity = eVm.Entity;

                    setSelectedEmployee(eVm);

                    var grid = (RadGridView)m_lastSearchColumn.DataControl;
                    // The found cell is made current and then put into edit mode.
                    grid.CurrentCellInfo = new GridViewCellInfo(eVm, m_lastSearchColumn);
                    grid.BeginEdit();
                    return;
                }
            }
        }

        /// <summary>
        /// Whole-cell mode compares the entire value; partial mode uses Contains, e.g. "Sm" matches
        /// "Smith" in partial mode but not in whole-cell mode.
        /// </summary>
        private bool getIsSearchMatch(string value, string text, bool matchCase, bool matchEntireCellContents)
        {
            if (matchEntireCellContents)
            {
                if (matchCase)
                {
                    return (text == value);
                }
                else
                {
                    return String.Equals(text, value, StringComparison.CurrentCultureIgnoreCase);
                }
            }
            else
            {
                if (value == null)
                {
                    return false;
                }
                if (matchCase)
                {
                    return value.Contains(text);
                }
                else
                {
                    // Case-insensitive matching uses culture lower-casing here, but culture-aware
                    // equality for whole-cell matches. A null cell value never matches.
                    return (value.ToLower().Contains(text.ToLower()));
                }
            }
        }

        private void EmployeeColumnSort_Click(object sender, RoutedEventArgs e)
        {
            employeeColumnSort();
        }

        /// <summary>
        /// Sorts by the first selected employee column's path, sharing the direction map with every
        /// other column.
        /// </summary>
        private void employeeColumnSort()
        {
            string propertyName = RadGridViewUtility.GetColumnPath(EmployeeGridColumnManager.Selector.SelectedColumns[0]);
            sort(propertyName, m_employeeSortDirections);
        }

        private void EmployeeColumnImportCsvFile_Click(object sender, RoutedEventArgs e)
        {
            columnImportCsvFile();
        }

        /// <summary>
        /// Reads SSN,value lines and sets the first selected column of each employee whose SSN
        /// matches. Lines are split on every comma with no quote handling, so only the first two
        /// cells count and a value cannot contain a comma. Nothing is set until the error dialog,
        /// if shown, has been accepted.
        /// </summary>
        private void columnImportCsvFile()
        {
            OpenFileDialog dlg = new OpenFileDialog();

            dlg.Filter = "All Files|*.*";
            dlg.Title = "Select Import File";

            bool? result = dlg.ShowDialog(PreparerWindow.Instance);
            if (result == true)
            {
                try
                {
                    string[] lines = System.IO.File.ReadAllLines(dlg.FileName);
                    string propertyName = RadGridViewUtility.GetColumnPath(EmployeeGridColumnManager.Selector.SelectedColumns[0]);
                    Dictionary<EmployeeViewModel, string> employeeChanges = new Dictionary<EmployeeViewModel, string>();
                    Dictionary<string, string> ssnMatchingErrors = new Dictionary<string, string>();
                    // Unmatched lines are ignored until the first line whose SSN matches an
                    // employee, so a header line is skipped without a report; after that every
                    // unmatched SSN is reported. E.g. "SSN,Plan", then a matching "123-45-6789,A",
                    // then an unmatched "999-99-9999,B" reports only the last.
                    bool lineOfCallIsIgnored = true;
                    foreach (string line in lines)
                    {
                        string[] cells = line.Split(",".ToCharArray());
                        if (cells.Length >= 2)
                        {
                            string ssn = cells[0].Replace("-", "");
                            // Dashes are stripped on both sides, so "123-45-6789" and "123456789"
                            // match. SingleOrDefault throws if two employees share an SSN, and the
                            // catch below then cancels the whole import and reports the error.
                            var eVm = WindowVm.Employees.Where(vm => Employee(vm.Employee).Ssn != null && Employee(vm.Employee).Ssn.Replace("-", "") == ssn).SingleOrDefault();
                            if (eVm == null)
                            {
                                if (!lineOfCallIsIgnored)
                                {
                                    ssnMatchingErrors[ssn] = cells[1];
                                }
                            }
                            else
                            {
                                // A later line for the same employee overwrites an earlier one, so
                                // the last value wins.
                                employeeChanges[eVm] = cells[1];
                                lineOfCallIsIgnored = false;
                            }
                        }
                    }

                    // A false result from the errors dialog cancels the whole import; any other
                    // result applies the matched changes.
                    if (ssnMatchingErrors.Count > 0)
                    {
                        ImportCsvFileErrorsWindow icefDlg = new ImportCsvFileErrorsWindow();
                        icefDlg.Owner = PreparerWindow.Instance;
                        bool? cancelResult = icefDlg.ShowDialog(ssnMatchingErrors);
                        if (cancelResult == false)
                        {
                            return;
                        }
                    }

                    // Each change goes through SetEmployeeProperty, then the syncretize handlers,
                    // then validation, one employee at a time.
                    foreach (KeyValuePair<EmployeeViewModel, string> changes in employeeChanges)
                    {
                        EmployeeUiShared.SetEmployeeProperty(changes.Key, propertyName, changes.Value);
                        EntityDefManager.Instance.RunSyncretizeHandlers(changes.Key.Employee);
                        ValidationManager.Instance.ValidateEmployeeData(WindowVm.CompanyVm.Company, changes.Key.Employee);
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions from reading, column lookup or SSN matching arrive here before
                    // any value has been set, and are shown as a message.
                    MessageBox.Show(ex.Message, "Import File", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
        }

        private void EmployeeColumnContextMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Setting Handled keeps the menu closed; that happens when the sender is not a Label
            // or when the column manager declines the header, which it gets along with the label's
            // text.
            Label label = sender as Label;

            // make sure label isn't null
            if (label == null)
            {
                e.Handled = true;
                return;
            }

            if (!EmployeeGridColumnManager.OnContextMenuOpening((GridViewHeaderCell)label.Parent, label.ContextMenu, label.Content.ToString()))
            {
                e.Handled = true;
            }
        }

        private void EmployeeColumnFindAndReplace_Click(object sender, RoutedEventArgs e)
        {
            columnFindAndReplace();
        }

        private void columnFindAndReplace()
        {
            if (m_findDialog != null)
            {
                return;
            }

            var dlg = new FindDialog()
            {
                Owner = PreparerWindow.Instance
            };
            dlg.Closed += delegate
                {
                    dlg = null;
                };
            dlg.Show(true, findText, replaceText);
        }

        public void HandleControlKey(Key key)
        {
            // Ctrl+C, V and X are acted on only when a grid cell has keyboard focus or a column is
            // selected in either grid. The focus check compares the exact type, so a subclass of
            // GridViewCell does not count.
            if ((Keyboard.FocusedElement.GetType() != typeof(Telerik.Windows.Controls.GridView.GridViewCell)) && 
                (EmployeeGridColumnManager.Selector.SelectedColumns.Count == 0) &&
                (CoveredIndividualGridColumnManager.Selector.SelectedColumns.Count == 0))
            {
                return;
            }

            switch (key)
            {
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

        private void EmployeeRowCut_Click(object sender, RoutedEventArgs e)
        {
            employeeRowCut();
        }

        /// <summary>
        /// Copies the selected employee's row, then clears all of its covered individuals and its
        /// data; deleted employees are left alone, and no validation runs afterwards.
        /// </summary>
        private void employeeRowCut()
        {
            Employee employee = Employee(((EmployeeViewModel)employeesGrid.SelectedItem).Employee);
            if (employee == null)
            {
                return;
            }

            if (employee.AcdStatus == AcdStatus.Deleted)
            {
                return;
            }

            employeeRowCopy();
            employee.CoveredIndividuals.Clear();
            employee.ClearData();
        }

        private void EmployeeRowCopy_Click(object sender, RoutedEventArgs e)
        {
            employeeRowCopy();
        }

        /// <summary>
        /// Copies the selected employee's values for every column after the first, each followed by
        /// a tab, so the text ends with a tab; e.g. values A, null, C give "A\t\tC\t". Every column
        /// after the first has to be a bound column, since each is cast to GridViewBoundColumnBase.
        /// </summary>
        private void employeeRowCopy()
        {
            Entity entity = ((EmployeeViewModel)employeesGrid.SelectedItem).Entity;
            if (entity == null)
            {
                return;
            }

            StringBuilder sb = new StringBuilder();
            bool first = false;
            foreach (GridViewColumn column in employeesGrid.Columns)
            {
                // The first column is skipped; employeeRowPaste skips it too, so the cells line up
                // with the same columns.
                if (!first)
                {
                    first = true;
                    continue;
                }

                string propertyName = RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)column);
                object columnData = entity.Get(propertyName);
                if (columnData == null)
                    columnData = "";
                sb.Append(columnData);
                sb.Append("\t");
            }
            Clipboard.SetDataObject(sb.ToString());
        }

        private void EmployeeRowPaste_Click(object sender, RoutedEventArgs e)
        {
            employeeRowPaste();
        }

        /// <summary>
        /// Splits the clipboard on tabs only, so pasting a copied row puts cell i into the i-th
        /// column after the first; the empty cell after a copy's final tab is never reached. No
        /// validation runs afterwards.
        /// </summary>
        private void employeeRowPaste()
        {
            Entity entity = ((EmployeeViewModel)employeesGrid.SelectedItem).Entity;
            if (entity == null)
            {
                return;
            }

            if (entity.AcdStatus == AcdStatus.Deleted)
            {
                return;
            }

            List<string> lines = Clipboard.GetText().Split("\t".ToCharArray()).ToList();
            if (lines.Count == 0)
                return;

            int line = 0;
            bool first = false;
            foreach (GridViewColumn column in employeesGrid.Columns)
            {
                if (!first)
                {
                    first = true;
                    continue;
                }

                // Running out of cells stops the paste and leaves the remaining columns unchanged.
                if (line >= lines.Count)
                    return;

                string propertyName = RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)column);
                entity.Set(propertyName, lines[line++]);
            }
        }

        private void EmployeeRowDelete_Click(object sender, RoutedEventArgs e)
        {
            RemoveSelectedEmployee();
        }

        private void EmployeeRowInsert_Click(object sender, RoutedEventArgs e)
        {
            AddEmployee();
        }

   
        /// <summary>
        /// Priority: a selected employee column, then a selected covered individual column, then
        /// selected covered individual rows; employee rows are not cut through this path.
        /// </summary>
        public void Cut()
        {
            if (EmployeeGridColumnManager.Selector.SelectedColumns.Count > 0)
            {
                employeeColumnCut();
            }
            else if (CoveredIndividualGridColumnManager.Selector.SelectedColumns.Count > 0)
            {
                coveredIndividualColumnCut();
            }
            else if (coveredIndividualsGrid.SelectedItems.Count > 0)
            {
                coveredIndividualRowCut();
            }
        }

        /// <summary>
        /// Same priority order as Cut, with the copy methods.
        /// </summary>
        public void Copy()
        {
            if (EmployeeGridColumnManager.Selector.SelectedColumns.Count > 0)
            {
                employeeColumnCopy();
            }
            else if (CoveredIndividualGridColumnManager.Selector.SelectedColumns.Count > 0)
            {
                coveredIndividualColumnCopy();
            }
            else if (coveredIndividualsGrid.SelectedItems.Count > 0)
            {
                coveredIndividualRowCopy();
            }
        }

        /// <summary>
        /// Same priority order as Cut; a selected employee row alone does nothing here.
        /// </summary>
        public void Paste()
        {
            if (EmployeeGridColumnManager.Selector.SelectedColumns.Count > 0)
            {
                employeeColumnPaste();
            }
            else if (CoveredIndividualGridColumnManager.Selector.SelectedColumns.Count > 0)
            {
                coveredIndividualColumnPaste();
            }
            else if (coveredIndividualsGrid.SelectedItems.Count > 0)
            {
                coveredIndividualRowPaste();
            }
        }

        /// <summary>
        /// Acts only when an employee column is selected; covered individual columns are not
        /// searched.
        /// </summary>
        public void Find()
        {
            if (EmployeeGridColumnManager.Selector.SelectedColumns.Count > 0)
            {
                columnFind();
            }
        }

        public void FindAndReplace()
        {
            if (EmployeeGridColumnManager.Selector.SelectedColumns.Count > 0)
            {
                columnFindAndReplace();
            }
        }

        /// <summary>
        /// Sorts only when an employee column is selected.
        /// </summary>
        public void Sort()
        {
            if (EmployeeGridColumnManager.Selector.SelectedColumns.Count > 0)
            {
                employeeColumnSort();
            }
        }

        /// <summary>
        /// No selection check here; columnImportCsvFile reads the first selected column inside its
        /// try block, so a missing selection is shown as an error message after a file is chosen.
        /// </summary>
        public void ImportCsvFile()
        {
            columnImportCsvFile();
        }

        /// <summary>
        /// when the EmployeeRowContextMenu is opened, set WindowVm.SelectedEmployee to the EmployeeViewModel that is targeted 
        /// by the right click menu opening action (EmployeeViewModel.Employee)
        /// </summary>
        private void EmployeeRowContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            ContextMenu cm = (ContextMenu)sender;
            // Walks from the menu's placement target, a row number presenter, up through its cell
            // to the row to get the item; each cast relies on the menu sitting on a row number
            // presenter.
            RowNumberPresenter presenter = (RowNumberPresenter)cm.PlacementTarget;
            GridViewCell cell = (GridViewCell)presenter.Parent;
            RadRowItem row = (RadRowItem)cell.ParentRow;
            object item = row.Item;
            setSelectedEmployee((EmployeeViewModel)item);
        }

        private void CoveredIndividualColumnCopy_Click(object sender, RoutedEventArgs e)
        {
            coveredIndividualColumnCopy();
        }

        /// <summary>
        /// Like the employee column copy, but rows whose field is disabled are skipped too; the
        /// paste skips the same rows, so lines stay lined up with rows.
        /// </summary>
        private void coveredIndividualColumnCopy()
        {
            string propertyName = RadGridViewUtility.GetColumnPath(CoveredIndividualGridColumnManager.Selector.SelectedColumns[0]);
            RadGridView grid = (RadGridView)CoveredIndividualGridColumnManager.Selector.SelectedColumns[0].DataControl;
            StringBuilder sb = new StringBuilder();
            foreach (CoveredIndividualViewModel ciVm in grid.Items)
            {
                if (ciVm.Entity.GetIsDisabledField(propertyName) == true || (ciVm.Entity.AcdStatus == AcdStatus.Deleted))
                    continue;
                sb.AppendLine(ciVm.Entity.Get(propertyName)?.ToString());
            }
            Clipboard.SetDataObject(sb.ToString());
        }

        private void CoveredIndividualColumnPaste_Click(object sender, RoutedEventArgs e)
        {
            coveredIndividualColumnPaste();
        }

        /// <summary>
        /// After the length check, lines fill the enabled, non-deleted rows in grid order and extra
        /// lines are ignored. Each row is validated as it is set, and the selected employee is
        /// validated once at the end.
        /// </summary>
        private void coveredIndividualColumnPaste()
        {
            string propertyName = RadGridViewUtility.GetColumnPath(CoveredIndividualGridColumnManager.Selector.SelectedColumns[0]);
            RadGridView grid = (RadGridView)CoveredIndividualGridColumnManager.Selector.SelectedColumns[0].DataControl;
            List<string> lines = Clipboard.GetText().Replace("\r", "").Split("\n".ToCharArray()).ToList();
            if (lines.Count == 0)
                return;

            var modifiableCis = grid.Items.OfType<CoveredIndividualViewModel>().Where(ci =>
                ci.Entity.GetIsDisabledField(propertyName) == false && ci.Entity.AcdStatus != AcdStatus.Deleted);
            // Pasting is refused unless there is at least one line for every row whose field is
            // enabled and that is not deleted. A trailing newline adds one extra empty line,
            // which counts toward the total.
            if (lines.Count < modifiableCis.Count())
            {
                // Nothing is written when the check fails.
                MessageBox.Show("The clipboard contains fewer items than the grid.  Unable to paste.", "Paste Clipboard", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            int line = 0;
            foreach (CoveredIndividualViewModel ciVm in grid.Items)
            {
                if (ciVm.Entity.GetIsDisabledField(propertyName) == true || (ciVm.Entity.AcdStatus == AcdStatus.Deleted))
                    continue;
                ciVm.Entity.Set(propertyName, lines[line++]);
                ValidationManager.Instance.ValidateCoveredIndividualData(WindowVm.CompanyVm.Company, WindowVm.SelectedEmployee.Employee, ciVm.CoveredIndividual);
            }
            ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);
            EmployeeUiShared.ResetSelectedEmployeeHasCoveredIndividualErrors();
        }

        private void CoveredIndividualRowCut_Click(object sender, RoutedEventArgs e)
        {
            coveredIndividualRowCut();
        }

        /// <summary>
        /// Copies the selected rows, then empties every enabled field after the first column in
        /// each of them; disabled fields keep their values, and nothing is validated afterwards.
        /// </summary>
        private void coveredIndividualRowCut()
        {
            if (coveredIndividualsGrid.SelectedItems.Count == 0)
            {
                return;
            }

            coveredIndividualRowCopy();

            foreach (CoveredIndividualViewModel ciVm in coveredIndividualsGrid.SelectedItems)
            {
                bool first = false;
                foreach (GridViewColumn column in coveredIndividualsGrid.Columns)
                {
                    if (!first)
                    {
                        first = true;
                        continue;
                    }

                    string propertyName = RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)column);
                    if (ciVm.Entity.GetIsDisabledField(propertyName) == true)
                        continue;
                    ciVm.Entity.Set(propertyName, "");
                }
            }
        }

        private void CoveredIndividualRowCopy_Click(object sender, RoutedEventArgs e)
        {
            coveredIndividualRowCopy();
        }

        /// <summary>
        /// Walks Items rather than SelectedItems, so rows are copied in grid order whatever order
        /// they were selected in. Each row becomes tab-terminated cells plus "\n", and disabled
        /// fields are copied too.
        /// </summary>
        private void coveredIndividualRowCopy()
        {
            StringBuilder sb = new StringBuilder();
            foreach (CoveredIndividualViewModel ciVm in coveredIndividualsGrid.Items)
            {
                if (coveredIndividualsGrid.SelectedItems.Contains(ciVm))
                {
                    bool first = false;
                    foreach (GridViewColumn column in coveredIndividualsGrid.Columns)
                    {
                        if (!first)
                        {
                            first = true;
                            continue;
                        }

                        string propertyName = RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)column);
                        object columnData = ciVm.Entity.Get(propertyName);
                        if (columnData == null)
                            columnData = "";
                        sb.Append(columnData);
                        sb.Append("\t");
                    }

                    sb.Append("\n");
                }
            }
            Clipboard.SetDataObject(sb.ToString());
        }

        private void CoveredIndividualRowPaste_Click(object sender, RoutedEventArgs e)
        {
            coveredIndividualRowPaste();
        }

        /// <summary>
        /// Pastes only the first clipboard line, into the single selected row, starting at the
        /// second column; further lines and any cells past the last column are ignored, and a blank
        /// first line does nothing.
        /// </summary>
        private void coveredIndividualRowPaste()
        {
            List<string> lines = Clipboard.GetText().Replace("\r", "").Split("\n".ToCharArray()).ToList();
            if (lines.Count == 0)
                return;

            string firstRow = lines[0];
            if (firstRow.Trim() == "")
                return;

            CoveredIndividualViewModel ciVm = coveredIndividualsGrid.SelectedItem as CoveredIndividualViewModel;
            if (ciVm.Entity.AcdStatus == AcdStatus.Deleted)
            {
                return;
            }

            List<string> cells = firstRow.Split("\t".ToCharArray()).ToList();
            if (cells.Count == 0)
                return;

            int cell = 0;
            bool first = false;
            foreach (GridViewColumn column in coveredIndividualsGrid.Columns)
            {
                if (!first)
                {
                    first = true;
                    continue;
                }

                // Running out of cells leaves the remaining columns unchanged.
                if (cell >= cells.Count)
                    return;

                string propertyName = RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)column);
                // Disabled fields still consume their cell but are not written, so the cells stay
                // lined up with the columns that coveredIndividualRowCopy wrote them from.
                string cellValue = cells[cell++];
                if (ciVm.Entity.GetIsDisabledField(propertyName) == true)
                    continue;
                ciVm.Entity.Set(propertyName, cellValue);
            }
        }

        private void CoveredIndividualRowInsert_Click(object sender, RoutedEventArgs e)
        {
            AddCoveredIndividual();
        }

        private void CoveredIndividualRowDelete_Click(object sender, RoutedEventArgs e)
        {
            RemoveSelectedCoveredIndividual();
        }

        /// <summary>
        /// when the CoveredIndividualRowContextMenu is opened and the targeted row isn't selected,
        /// select the CoveredIndividualViewModel that is targeted by the right click menu opening action
        /// </summary>
        private void CoveredIndividualRowContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            ContextMenu cm = (ContextMenu)sender;
            RowNumberPresenter presenter = (RowNumberPresenter)cm.PlacementTarget;
            GridViewCell cell = (GridViewCell)presenter.Parent;
            RadRowItem row = (RadRowItem)cell.ParentRow;
            object item = row.Item;
            // A right-click on a row that is already part of a multi-row selection keeps that
            // selection, so the menu acts on every selected row.
            if (coveredIndividualsGrid.SelectedItems.Contains((CoveredIndividualViewModel)item) == false)
            {
                coveredIndividualsGrid.SelectedItem = item;
            }
        }

        private void CoveredIndividualColumnCut_Click(object sender, RoutedEventArgs e)
        {
            coveredIndividualColumnCut();
        }

        /// <summary>
        /// Copies first, then clears every row except the employee's own entry and deleted rows.
        /// Rows with a disabled field are left out of the copy but are still cleared here unless
        /// they are the employee's entry.
        /// </summary>
        private void coveredIndividualColumnCut()
        {
            coveredIndividualColumnCopy();

            string propertyName = RadGridViewUtility.GetColumnPath(CoveredIndividualGridColumnManager.Selector.SelectedColumns[0]);
            foreach (CoveredIndividualViewModel ciVm in ((RadGridView)CoveredIndividualGridColumnManager.Selector.SelectedColumns[0].DataControl).Items)
            {
                // Don't clear out data of employees
                if (((CoveredIndividual)ciVm.Entity).IsEmployee || ciVm.Entity.AcdStatus == AcdStatus.Deleted) continue;

                ciVm.Entity.Set(propertyName, "");
                ValidationManager.Instance.ValidateCoveredIndividualData(WindowVm.CompanyVm.Company, WindowVm.SelectedEmployee.Employee, ciVm.CoveredIndividual);
            }

            // The employee is validated once after all rows, then its covered individual error
            // flag is reset.
            ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);
            EmployeeUiShared.ResetSelectedEmployeeHasCoveredIndividualErrors();
        }

        private void EmployeeHeader_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The header label's parent is the header cell, which the column manager uses to
            // select the column.
            EmployeeGridColumnManager.OnColumnHeaderClick((GridViewHeaderCell)((Label)sender).Parent);
        }

        private void CoveredIndividualHeader_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            CoveredIndividualGridColumnManager.OnColumnHeaderClick((GridViewHeaderCell)((Label)sender).Parent);
        }

        /// <summary>
        /// Mirrors the employee handler: leaving a covered individual runs its syncretize handlers
        /// and validates it and the selected employee, unless the same individual was left on the
        /// previous call. Deleted status is not checked here.
        /// </summary>
        private void CoveredIndividualsGrid_SelectedCellsChanged(object sender, GridViewSelectedCellsChangedEventArgs e)
        {
            if (CoveredIndividualGridColumnManager.Selector.IsSelectingColumn) return;
            if (m_isResettingSelectionUnit)
                return;
            if (m_isResettingSelectedCoveredIndividual)
                return;

            CoveredIndividualGridColumnManager.Selector.SelectedColumns.Clear();

            CoveredIndividualViewModel addedVm = null;
            CoveredIndividualViewModel removedVm = null;
            if (e.RemovedCells.Count > 0 && e.RemovedCells[0] != null)
            {
                removedVm = (CoveredIndividualViewModel)e.RemovedCells[0].Item;
            }
            if (e.AddedCells.Count > 0)
            {
                addedVm = (CoveredIndividualViewModel)e.AddedCells[0].Item;
            }

            if (removedVm != null)
            {
                if (WindowVm.CoveredIndividuals.Contains(removedVm))
                {
                    if (addedVm != removedVm)
                    {
                        if (removedVm != m_previouslySelectedCoveredIndividual)
                        {
                            EntityDefManager.Instance.RunSyncretizeHandlers(removedVm.CoveredIndividual);
                            ValidationManager.Instance.ValidateCoveredIndividualData(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee, removedVm.CoveredIndividual);
                            ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);
                        }
                    }
                }
            }
            m_previouslySelectedCoveredIndividual = removedVm;

            // Raised so that the selection assignments below do not run this handler again.
            m_isResettingSelectedCoveredIndividual = true;
            if (setToRowSelectionMode2() == false)
            {
                WindowVm.SelectedCoveredIndividual = null;
            }
            WindowVm.SelectedCoveredIndividual = addedVm;
            m_isResettingSelectedCoveredIndividual = false;
        }

        /// <summary>
        /// Switches the covered individuals grid to full-row, extended selection under the
        /// selection-unit guard, so several rows can be selected for row cut and copy; returns
        /// false when it made the switch.
        /// </summary>
        private bool setToRowSelectionMode2()
        {
            bool isInEditMode = true;

            if ((coveredIndividualsGrid.SelectionUnit != GridViewSelectionUnit.FullRow) || (coveredIndividualsGrid.SelectionMode != SelectionMode.Single))
            {
                m_isResettingSelectionUnit = true;
                coveredIndividualsGrid.SelectionUnit = GridViewSelectionUnit.FullRow;
                coveredIndividualsGrid.SelectionMode = SelectionMode.Extended;
                m_isResettingSelectionUnit = false;
                isInEditMode = false;
            }

            return isInEditMode;
        }

        /// <summary>
        /// Selects the header's column if it is not already selected, then shows the
        /// select/deselect-all item only when the first covered individual's value for that column
        /// is a bool; it stays hidden for an empty list or a null or non-bool value.
        /// </summary>
        private void CoveredIndividualColumnContextMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            Label label = (Label)sender;
            GridViewBoundColumnBase column = ((GridViewHeaderCell)label.Parent).DataColumn;
            if (!CoveredIndividualGridColumnManager.Selector.SelectedColumns.Contains(column))
            {
                CoveredIndividualGridColumnManager.OnColumnHeaderClick((GridViewHeaderCell)label.Parent);
            }

            MenuItem menuItem = (MenuItem)(LogicalTreeHelper.FindLogicalNode(label.ContextMenu, "coveredIndividualSelectDeselectMenuItem"));
            if (WindowVm.CoveredIndividuals.Count == 0)
            {
                menuItem.Visibility = Visibility.Collapsed;
                return;
            }
            string propertyName = RadGridViewUtility.GetColumnPath(column);
            object data = WindowVm.CoveredIndividuals[0].Entity.Get(propertyName);
            if ((data == null) || (data.GetType() != typeof(bool)))
            {
                menuItem.Visibility = Visibility.Collapsed;
                return;
            }

            menuItem.Visibility = Visibility.Visible;
        }

        #endregion Event Handlers

        #region employee movement buttons

        /// <summary>
        /// Each navigation button needs a current selection; it sets SelectedEmployee and scrolls
        /// that row into view.
        /// </summary>
        private void FirstEmployeeButton_Click(object sender, RoutedEventArgs e)
        {
            if ((WindowVm.SelectedEmployee == null) || (WindowVm.Employees.Count == 0))
            {
                return;
            }

            WindowVm.SelectedEmployee = WindowVm.Employees[0];
            employeesGrid.ScrollIntoView(WindowVm.SelectedEmployee);
        }

        private void PrevEmployeeButton_Click(object sender, RoutedEventArgs e)
        {
            if ((WindowVm.SelectedEmployee == null) || (WindowVm.Employees.Count == 0))
            {
                return;
            }

            int i = WindowVm.Employees.IndexOf(WindowVm.SelectedEmployee);
            // At the first row there is no previous row, so nothing changes.
            if (i == 0)
            {
                return;
            }

            WindowVm.SelectedEmployee = WindowVm.Employees[i - 1];
            employeesGrid.ScrollIntoView(WindowVm.SelectedEmployee);
        }

        private void NextEmployeeButton_Click(object sender, RoutedEventArgs e)
        {
            if ((WindowVm.SelectedEmployee == null) || (WindowVm.Employees.Count == 0))
            {
                return;
            }

            int i = WindowVm.Employees.IndexOf(WindowVm.SelectedEmployee);
            // At the last row there is no next row, so nothing changes.
            if (i == (WindowVm.Employees.Count - 1))
            {
                return;
            }

            WindowVm.SelectedEmployee = WindowVm.Employees[i + 1];
            employeesGrid.ScrollIntoView(WindowVm.SelectedEmployee);
        }

        private void LastEmployeeButton_Click(object sender, RoutedEventArgs e)
        {
            if ((WindowVm.SelectedEmployee == null) || (WindowVm.Employees.Count == 0))
            {
                return;
            }

            WindowVm.SelectedEmployee = WindowVm.Employees[WindowVm.Employees.Count - 1];
            employeesGrid.ScrollIntoView(WindowVm.SelectedEmployee);
        }

        #endregion employee movement buttons

        #region Telerik grid manipulation

        /// <summary>
        /// Marks every Ctrl shortcut in the grids as handled except Ctrl+C, V, X, A and Z, which
        /// pass through unhandled.
        /// </summary>
        private void grid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if ((Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.Control)
                return;
            switch (e.Key)
            {
                case Key.C:
                case Key.V:
                case Key.X:
                case Key.A:
                case Key.Z:
                    break;

                default:
                    e.Handled = true;
                    break;
            }
        }

        /// <summary>
        /// Cancels editing of deleted rows, notes whether the cell shows one of the two error
        /// background brushes, then passes the editor to the checkbox, textbox and combobox
        /// helpers; each helper returns at once for the other editor types.
        /// </summary>
        private void grid_PreparingCellForEdit(object sender, GridViewPreparingCellForEditEventArgs e)
        {
            bool isErrCell = false;

            var cell = e.EditingElement.ParentOfType<Telerik.Windows.Controls.GridView.GridViewCell>();
            Brush cellBackgroundBrush = null;
            if (cell != null)
            {
                // The cell's DataContext is expected to be an EntityViewModel.
                var viewModel = cell.DataContext as EntityViewModel;
                if (viewModel.Entity.AcdStatus == AcdStatus.Deleted)
                {
                    e.Cancel = true; // dont allow editing of deleted entities
                    cell.IsInEditMode = false;
                    return;
                }
                cellBackgroundBrush = cell.Background;
            }

            // Brushes are compared by reference to the looked-up resources.
            isErrCell = (cellBackgroundBrush != null) && ((cellBackgroundBrush == TryFindResource("ErrorBackgroundBrush")) || (cellBackgroundBrush == TryFindResource("HighlightedErrorBackgroundBrush")));

            e.EditingElement.SnapsToDevicePixels = true;

            _prepareCheckBoxCell(e, e.EditingElement as CheckBox, cell, isErrCell);

            _prepareTextBoxCell(e, e.EditingElement as TextBox, cell, isErrCell);

            _prepareComboBoxCell(e, e.EditingElement as ComboBox, cell, isErrCell);
        }

        /// <summary>
        /// The edit goes ahead only if the pointer is over the checkbox, tested with a thickness of
        /// -0.4 on the right; otherwise it is cancelled. In an error cell, a click that left the
        /// value unchanged toggles it after render, pushes it to the source and forces a property
        /// change so the grid redraws.
        /// </summary>
        void _prepareCheckBoxCell(Telerik.Windows.Controls.GridViewPreparingCellForEditEventArgs e, CheckBox checkBox, GridViewCell parent, bool isErrCell)
        {
            if (checkBox == null)
                return;

            checkBox.DataContext = parent.DataContext;
            checkBox.Margin = new Thickness(1.2, 0, 0, 0);
            checkBox.Width = 14.4;
            checkBox.HorizontalAlignment = HorizontalAlignment.Center;
            checkBox.VerticalAlignment = VerticalAlignment.Stretch;

            bool isMouseOver = checkBox.GetIsMouseOverElement(new Thickness(0, 0, -.4, 0));

            if (isErrCell)
            {
                // IsChecked.Value needs a non-null state, so the column is expected to hold bool
                // values.
                var oldValue = checkBox.IsChecked.Value;
                Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() =>
                {
                    if (isMouseOver && checkBox.IsChecked == oldValue)
                    {
                        // gives the check in the checkbox the same relative appearance as if the
                        // checkbox didnt recognize it's in an error state
                        checkBox.IsChecked = !checkBox.IsChecked;
                        checkBox.GetBindingExpression(CheckBox.IsCheckedProperty)?.UpdateSource();
                    }

                    // forces refresh of all checkboxes in the grid
                    EntityViewModel vm = (EntityViewModel)e.Row.DataContext;
                    vm.Entity.FireForcePropertyChanged(RadGridViewUtility.GetColumnPath(parent.Column), checkBox.IsChecked);
                }));
            }

            if (!isMouseOver)
            {
                e.Cancel = true;
            }

            // Pressing 1 or X also toggles the checkbox.
            checkBox.KeyUp += (s, e2) =>
            {
                if (e2.Key == Key.D1 ||
                   e2.Key == Key.X)
                {
                    checkBox.IsChecked = !checkBox.IsChecked.Value;
                }
            };

            // Rebinds IsChecked to the column's path with the PropertyChanged trigger, so each
            // toggle reaches the entity at once rather than when the edit is committed.
            checkBox.SetBinding(CheckBox.IsCheckedProperty, new Binding(((MyGridViewCheckBoxColumn)e.Column).DataMemberBinding.Path.Path)
            {
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
            });
            // Only Checked is handled, so unchecking does not revalidate through this handler.
            checkBox.Checked += (s2, e2) =>
            {
                if ((RadGridView)e.Column.DataControl == employeesGrid)
                {
                    validateSelectedEmployee();
                }
                else
                {
                    validateSelectedCoveredIndividual();
                }
            };
        }

        /// <summary>
        /// Right-aligns columns formatted "0.00" and, when the box loses focus, validates the
        /// employee or covered individual, depending on which grid owns the column.
        /// </summary>
        void _prepareTextBoxCell(Telerik.Windows.Controls.GridViewPreparingCellForEditEventArgs e, TextBox textBox, GridViewCell parent, bool isErrCell)
        {
            if (textBox == null)
                return;

            textBox.DataContext = parent.DataContext;

            if (isErrCell)
            {
                // forces refresh of all textboxes in the grid
                EntityViewModel vm = (EntityViewModel)e.Row.DataContext;
                vm.Entity.FireForcePropertyChanged(RadGridViewUtility.GetColumnPath(parent.Column), textBox.Text);
            }

            textBox.Padding = new Thickness(1, 4, 0, 0); // move the text up so that multiple lines are visible
            textBox.TextAlignment = (((GridViewBoundColumnBase)e.Column).DataFormatString == "0.00") ? TextAlignment.Right : TextAlignment.Left;
            textBox.FontWeight = FontWeights.Normal;

            textBox.LostFocus += (s2, e2) =>
            {
                if ((RadGridView)e.Column.DataControl == employeesGrid)
                {
                    validateSelectedEmployee();
                }
                else
                {
                    validateSelectedCoveredIndividual();
                }
            };
        }
        /// <summary>
        /// Validates the employee or covered individual on each selection change, depending on
        /// which grid owns the column.
        /// </summary>
        void _prepareComboBoxCell(Telerik.Windows.Controls.GridViewPreparingCellForEditEventArgs e, ComboBox comboBox, GridViewCell parent, bool isErrCell)
        {
            if (comboBox == null)
                return;

            comboBox.DataContext = parent.DataContext;
            if (isErrCell)
            {
                // forces refresh of all comboboxes in the grid
                EntityViewModel vm = (EntityViewModel)e.Row.DataContext;
                vm.Entity.FireForcePropertyChanged(RadGridViewUtility.GetColumnPath(parent.Column), comboBox.SelectedValue);
            }

            comboBox.Padding = new Thickness(8, 2, 0, 0);
            comboBox.FontWeight = FontWeights.Normal;

            comboBox.SelectionChanged += (s2, e2) =>
            {
                if ((RadGridView)e.Column.DataControl == employeesGrid)
                {
                    validateSelectedEmployee();
                }
                else
                {
                    validateSelectedCoveredIndividual();
                }
            };
        }

        /// <summary>
        /// A selected covered individual requires a selected employee; the error flag is reset even
        /// when no covered individual is selected.
        /// </summary>
        void validateSelectedCoveredIndividual()
        {
            if (WindowVm.SelectedCoveredIndividual != null)
            {
                ValidationManager.Instance.ValidateCoveredIndividualData(WindowVm.CompanyVm.Company, WindowVm.SelectedEmployee.Employee, WindowVm.SelectedCoveredIndividual.CoveredIndividual);
                ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);
            }
            EmployeeUiShared.ResetSelectedEmployeeHasCoveredIndividualErrors();
        }

        #endregion Telerik grid manipulation
        #region Control header menu

        private void mainControl_Loaded(object sender, RoutedEventArgs e)
        {
            HelpIntegration.HookUiHelp(this, true);
        }

        private void EmployeeColumnSelectDeselectAll(object sender, RoutedEventArgs e)
        {
            string propertyName = RadGridViewUtility.GetColumnPath(EmployeeGridColumnManager.Selector.SelectedColumns[0]);
            EmployeeUiShared.SelectDeselectAll(propertyName);
        }

        /// <summary>
        /// Sets every covered individual to the opposite of the first one's value, so a mixed
        /// column becomes uniform; e.g. with the first true, all become false. Needs at least one
        /// covered individual and a bool value in the first.
        /// </summary>
        private void CoveredIndividualColumnSelectDeselectAll(object sender, RoutedEventArgs e)
        {
            string propertyName = RadGridViewUtility.GetColumnPath(CoveredIndividualGridColumnManager.Selector.SelectedColumns[0]);
            object data = WindowVm.CoveredIndividuals[0].Entity.Get(propertyName);
            foreach (CoveredIndividualViewModel ciVm in WindowVm.CoveredIndividuals)
            {
                ciVm.Entity.Set(propertyName, !((bool)data));
                ValidationManager.Instance.ValidateCoveredIndividualData(PreparerWindow.Instance.Vm.CompanyVm.Company, PreparerWindow.Instance.Vm.SelectedEmployee.Employee, ciVm.CoveredIndividual);
            }
            validateSelectedEmployee();
            EmployeeUiShared.ResetSelectedEmployeeHasCoveredIndividualErrors();
        }

        private void SsnTextbox_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox textbox = (TextBox)sender;
            // The SSN is reformatted before validation, so validation sees the dashed form.
            textbox.Text = formatSsn(textbox.Text);
            validateSelectedEmployee();
        }

        void validateSelectedEmployee()
        {
            if (WindowVm.SelectedEmployee == null) return;
            ValidationManager.Instance.ValidateEmployeeData(WindowVm.CompanyVm.Company, WindowVm.SelectedEmployee.Employee);
        }

        /// <summary>
        /// Nine digits left after trimming and removing dashes become NNN-NN-NNNN, e.g. "
        /// 123456789" gives "123-45-6789"; anything else is returned as typed, spacing included.
        /// Expects non-null text.
        /// </summary>
        private string formatSsn(string ssn)
        {
            string s = ssn.Trim().Replace("-", "");
            if (!Regex.IsMatch(s, "^[0-9]{9}$"))
            {
                return ssn;
            }
            s = s.Substring(0, 3) + "-" + s.Substring(3, 2) + "-" + s.Substring(5);
            return s;
        }

        private void EmpShareTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox textbox = (TextBox)sender;
            textbox.Text = formatDollars(textbox.Text);
            validateSelectedEmployee();
        }

        /// <summary>
        /// Truncates toward zero to cents instead of rounding: "12.349" gives 12.34 and "-1.005"
        /// gives -1.00. The product keeps two decimal places, so "12" comes back as "12.00". Blank
        /// or unparsable text is returned trimmed, and parsing and output use the current culture.
        /// </summary>
        private string formatDollars(string text)
        {
            string t = text.Trim();
            if(t == "")
            {
                return t;
            }
            decimal d;
            if (!decimal.TryParse(t, out d))
            {
                return t;
            }
            d = decimal.Truncate(d * (decimal)100) * 0.01m;
            return d.ToString();
        }

        private void ZipCodeTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox textbox = (TextBox)sender;
            textbox.Text = formatZipCode(textbox.Text);
            validateSelectedEmployee();
        }

        /// <summary>
        /// Five to nine digits after trimming and removing dashes: five digits stay as they are,
        /// and longer input gets a dash after the fifth digit. E.g. "123456789" gives "12345-6789"
        /// and "123456" gives "12345-6"; other input is returned unchanged.
        /// </summary>
        private string formatZipCode(string zipCode)
        {
            string s = zipCode.Trim().Replace("-", "");
            if (!Regex.IsMatch(s, "^[0-9]{5,9}$"))
            {
                return zipCode;
            }
            if (s.Length == 5)
            {
                return s;
            }
            s = s.Substring(0, 5) + "-" + s.Substring(5);
            return s;
        }

        /// <summary>
        /// Shows the hover text of the first error for this cell's property whose step index is at
        /// or before the current step; otherwise the tooltip is a single space and the event stays
        /// handled.
        /// </summary>
        private void CoveredIndividualsGrid_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
			// Handled by default; it is cleared only when there is hover text to show.
			e.Handled = true;
			FrameworkElement ctl = (FrameworkElement)sender;
			GridViewCell cell = (GridViewCell)ctl.TemplatedParent;
			EntityViewModel vm = (EntityViewModel)cell.DataContext;

			if (vm == null)
			{
				ctl.ToolTip = " ";
				return;
			}

			GridViewBoundColumnBase column = cell.DataColumn;
			string property = RadGridViewUtility.GetColumnPath(column);

            EntityValidationError e1 = vm.ValidationErrors.FirstOrDefault(err => err.PropertyName == property && err.StepIndex <= PreparerWindow.Instance.Vm.CurrentStep.StepIndex);
			if (e1 == null)
			{
				ctl.ToolTip = " ";
				return;
			}
			if (!string.IsNullOrEmpty(e1.HoverText))
			{
				e.Handled = false;
				ctl.ToolTip = e1.HoverText;
			}
		}

        /// <summary>
        /// Ends any employee column selection; on the row for the employee itself, the Ssn, Dob and
        /// name fields cannot be edited here.
        /// </summary>
        private void coveredIndividualsGrid_BeginningEdit(object sender, GridViewBeginningEditRoutedEventArgs e)
        {
            EmployeeGridColumnManager.Selector.SelectedColumns.Clear();
            CoveredIndividualViewModel vm = (CoveredIndividualViewModel)(e.Cell).DataContext;

            if (CoveredIndividual(vm.CoveredIndividual).IsEmployee)
            {
                string propertyPath = RadGridViewUtility.GetColumnPath(e.Cell.DataColumn);
                if ((propertyPath == "Ssn") || (propertyPath == "Dob") || (propertyPath == "FirstName") || (propertyPath == "MiddleName") || (propertyPath == "LastName") || (propertyPath == "Suffix"))
                {
                    e.Cancel = true;
                    return;
                }
            }
        }

        #endregion Control header menu

        private void DefaultEmployeeTextbox_LostFocus(object sender, RoutedEventArgs e)
        {
            validateSelectedEmployee();
        }

        private void EmployeeControl_Revalidate(object sender, RoutedEventArgs e)
        {
            // Does nothing during code-driven selection changes.
            if (m_isResettingSelectedEmployee)
                return;
            validateSelectedEmployee();
        }

        private void EmployeeRowDeleteMultiple_Click(object sender, RoutedEventArgs e)
        {
            this.RemoveMultipleEmployees();
        }

        /// <summary>
        /// The dialog works on the company directly; setting the grid's DataContext to null and
        /// back makes its bindings read everything again.
        /// </summary>
        public void RemoveMultipleEmployees()
        {
            RemoveMultipleEmployeesWindow dlg = new RemoveMultipleEmployeesWindow();
            dlg.Owner = PreparerWindow.Instance;
            dlg.ShowDialog(m_acaDoc.Company);

            // refresh grid
            object dataContext = employeesGrid.DataContext;
            employeesGrid.DataContext = null;
            employeesGrid.DataContext = dataContext;
        }

        /// <summary>
        /// Needs a selected employee; covered individuals are rebuilt after the dialog closes,
        /// whatever its result.
        /// </summary>
        public void RemoveMultipleCoveredIndividuals()
        {
            RemoveMultipleCoveredIndividualsWindow dlg = new RemoveMultipleCoveredIndividualsWindow();
            dlg.Owner = PreparerWindow.Instance;
            dlg.ShowDialog(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);
            EmployeeUiShared.ResetCoveredIndividuals();
        }

        private void CoveredIndividualRowDeleteMultiple_Click(object sender, RoutedEventArgs e)
        {
            RemoveMultipleCoveredIndividualsWindow dlg = new RemoveMultipleCoveredIndividualsWindow();
            dlg.Owner = PreparerWindow.Instance;
            dlg.ShowDialog(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);
            EmployeeUiShared.ResetCoveredIndividuals();
        }

        public void HandleMenu(MenuItem menu)
        {
        }

        private void EmployeeRowInsertMultiple_Click(object sender, RoutedEventArgs e)
        {
            AddMultipleEmployees();
        }

        /// <summary>
        /// Adds the chosen number of blank employees. Each becomes selected in turn, so the last
        /// one ends up selected, but unlike AddEmployee none is scrolled into view.
        /// </summary>
        public void AddMultipleEmployees()
        {
            int numToAdd = 0;
            AddMultipleEmployeesWindow dlg = new AddMultipleEmployeesWindow();
            dlg.Owner = PreparerWindow.Instance;
            bool? result = dlg.ShowDialog(ref numToAdd);
            if (result == false)
            {
                return;
            }
            for (int i = 0; i < numToAdd; i++)
            {
                EmployeeViewModel eVm = addEmployee();
            }

            tabControl.SelectedItem = employeeEntryTab;
            ssnTextbox.Focus();
        }

        private void CoveredIndividualRowAddMultiple_Click(object sender, RoutedEventArgs e)
        {
            AddMultipleCoveredIndividuals();
        }

        private void EmployeeColumnSelectDeselectAll_Click(object sender, RoutedEventArgs e)
        {
            string propertyName = RadGridViewUtility.GetColumnPath(EmployeeGridColumnManager.Selector.SelectedColumns[0]);
            EmployeeUiShared.SelectDeselectAll(propertyName);
        }

        /// <summary>
        /// Saves and restores the flag rather than clearing it, so a call made inside another
        /// guarded section leaves that section guarded. The grid row and the shared selection are
        /// set together, and covered individuals are rebuilt while the cell-selection handler is
        /// kept quiet.
        /// </summary>
        private void setSelectedEmployee(EmployeeViewModel employeeVm)
        {
            var wasResetting = m_isResettingSelectedEmployee;
            m_isResettingSelectedEmployee = true;
            employeesGrid.SelectedItem = employeeVm;
            WindowVm.SelectedEmployee = employeeVm;
            EmployeeUiShared.ResetCoveredIndividuals();
            m_isResettingSelectedEmployee = wasResetting;
        }

      
	}
}
