/*
 * Drives the employee editing step of the preparer window: a grid of employees, a tab of entry
 * fields, and a second grid that shows the covered individuals of whichever employee is selected.
 * Init builds one EmployeeViewModel per company employee into the shared window view model. From
 * then on the grids, tabs and menus act on WindowVm.SelectedEmployee and
 * WindowVm.CoveredIndividuals rather than on the company directly. Edits, cut/copy/paste, find and
 * replace, sorting and CSV import write through entity Set calls, followed by syncretize handlers
 * and ValidationManager checks. A set of m_isResetting flags marks selection changes made by code,
 * so the grid selection handlers return early instead of validating or re-entering.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using AcaPreparer.Y2023;
using AcaSupport;
using AcaSupport.F1095B;
using AcaSupport.Prototypes;
using Microsoft.Win32;
using static AcaPreparer.PreparerWindow.ViewModel;
using Telerik.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Clipboard = System.Windows.Clipboard;
using Label = System.Windows.Controls.Label;
using MsgBox = System.Windows.MessageBox;
using Window = System.Windows.Window;
using MsgBoxBtn = System.Windows.MessageBoxButton;
using MsgBoxImg = System.Windows.MessageBoxImage;

namespace AcaPreparer.F1095B.Y2023
{

    /// <summary>
    /// Interaction logic for EmployeeUi.xaml
    /// </summary>
    public partial class EmployeeUi : UserControl, IProcessStepUiNew, IEmployeeEditor
    {
        /// <summary>
        /// Document whose Company is validated and passed to the list, provider and removal
        /// dialogs; set in Init.
        /// </summary>
        private AcaDoc m_acaDoc;
        /// <summary>
        /// Set after the first Loaded event of the covered individuals grid, so the one-time shadow
        /// setup there runs once even though WPF raises Loaded again each time the element rejoins
        /// the visual tree.
        /// </summary>
        private bool hasLoaded = false;
        /// <summary>
        /// Becomes true once a ValueChanged handler is attached to the covered individuals grid's
        /// horizontal scroll bar; until then a ScrollChanged handler keeps watching for the bar.
        /// </summary>
        private bool hookedUpCoveredIndividualsGridScrollBars = false;
        /// <summary>
        /// Providers gathered from the company in loadLists; their GetOcpId values fill the
        /// CoverageProviders dropdown.
        /// </summary>
        private List<CoverageProvider> m_coverageProviders;
        /// <summary>
        /// Tracks whether the employees grid sits at its left edge, so splitter shadows are shown
        /// or collapsed only when that state flips rather than on every scroll step.
        /// </summary>
        private bool employeesGridScrollAtLeftmost = true;
        /// <summary>
        /// Same left-edge flag for the covered individuals grid.
        /// </summary>
        private bool coveredIndividualsGridScrollAtLeftmost = true;
        private List<EmployeeViewModel> m_selectedEmployees = new List<EmployeeViewModel>();
        /// <summary>
        /// True while this code itself changes a grid's SelectionUnit or SelectionMode; both
        /// SelectedCellsChanged handlers return early while it is set.
        /// </summary>
        private bool m_isResettingSelectionUnit = false;
        /// <summary>
        /// True while code is changing the selected employee; the tab, cell-selection and
        /// revalidate handlers return early so they do not validate or reselect partway through the
        /// change.
        /// </summary>
        private bool m_isResettingSelectedEmployee = false;
        /// <summary>
        /// The employee deselected by the previous SelectedCellsChanged event; a row that shows up
        /// as deselected twice in a row is syncretized only the first time.
        /// </summary>
        private EmployeeViewModel m_previouslySelectedEmployee = null;
        /// <summary>
        /// Maps a property name to the direction it was last sorted in, true meaning ascending;
        /// each sort on the same property flips it.
        /// </summary>
        private Dictionary<string, bool> m_employeeSortDirections = new Dictionary<string, bool>();
        /// <summary>
        /// The open find dialog, or null; the dialog's Closed handler resets it so another can be
        /// opened.
        /// </summary>
        private FindDialog m_findDialog = null;
        /// <summary>
        /// Column the last find or Replace All ran against; a single replace and the next find
        /// reuse it.
        /// </summary>
        private GridViewBoundColumnBase m_lastSearchColumn = null;
        /// <summary>
        /// Entity of the row where the last find matched; the next find starts after it and a
        /// single replace writes only to it.
        /// </summary>
        private Entity m_lastFoundEntity = null;
        /// <summary>
        /// Covered individual counterpart of m_isResettingSelectedEmployee, checked by the covered
        /// individuals selection handler.
        /// </summary>
        private bool m_isResettingSelectedCoveredIndividual = false;
        /// <summary>
        /// Covered individual counterpart of m_previouslySelectedEmployee.
        /// </summary>
        private CoveredIndividualViewModel m_previouslySelectedCoveredIndividual = null;

        /// <summary>
        /// Casts the window's company to the year-specific type; a company of any other type makes
        /// the cast throw InvalidCastException.
        /// </summary>
        AcaSupport.F1095B.Y2023.Company company => (AcaSupport.F1095B.Y2023.Company)WindowVm.CompanyVm.Company;
        /// <summary>
        /// Casts to the year-specific entity types so members such as Ssn and IsEmployee can be
        /// read; an entity of another type makes the cast throw.
        /// </summary>
        AcaSupport.F1095B.Y2023.Employee convert(AcaSupport.Prototypes.Employee employee) { return (AcaSupport.F1095B.Y2023.Employee)employee; }
        AcaSupport.F1095B.Y2023.CoveredIndividual convert(AcaSupport.Prototypes.CoveredIndividual coveredIndividual) { return (AcaSupport.F1095B.Y2023.CoveredIndividual)coveredIndividual; }

        /// <summary>
        /// Shared window view model that holds the employee and covered individual collections and
        /// their selections; assigned in Init and read throughout.
        /// </summary>
        public PreparerWindow.ViewModel WindowVm { get; set; }
        /// <summary>
        /// Holds the dropdown lists that loadLists fills; created in Init.
        /// </summary>
        public ViewModel Vm { get; set; }

        /// <summary>
        /// Hands the two grids and the covered individuals column to the column managers once
        /// InitializeComponent has created them; each manager is given both grids.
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
        /// Detaches the PropertyChanged handler that Init added for each employee, then drops the
        /// data context; WindowVm must already have been set by Init.
        /// </summary>
        public void Cleanup()
        {
            foreach (EmployeeViewModel employeeVm in WindowVm.Employees)
                unsubscribeFromEvents(employeeVm);
            this.DataContext = null;
        }

        #region Load / unload

        /// <summary>
        /// Sets up splitters when the employees grid loads, applies the contact-info highlights,
        /// selects the first employee if there is one, and hides the indeterminate loading window.
        /// </summary>
        private void employeesGrid_Loaded(object sender, RoutedEventArgs e)
        {
            // Hide splitters initially, and hide splitter shadows.
            GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[employeesGrid] = false;
            GridViewSplitterManager.FixHeaderRowColumnSplitters(employeesGrid, null);
            GridViewSplitterManager.CollapseAllRowColumnSplitterShadows(employeesGrid);

            // Kludge - Do not hook up the scrollbar until this grid is fully loaded.  Add the splitter column if needed.
            if (employeesGrid.IsLoaded)
                hookupEmployeesGridScrollbars();

            Logger.Log("Initializing view mode...");
            // Setting StepMode fills HighlightedProperties on each employee view model already in
            // WindowVm.Employees.
            StepMode = StepModes.ContactInfo;
            if (WindowVm.Employees.Count > 0)
                setSelectedEmployee(WindowVm.Employees[0]);

            IndeterminateLoadingWindow.HideLoading();
        }

        /// <summary>
        /// Finds the horizontal bar among the grid's descendants by its template part name and
        /// attaches the shadow-toggling handler; does nothing if the bar is not there.
        /// </summary>
        private void hookupEmployeesGridScrollbars()
        {
            ScrollBar scrollBar = employeesGrid
                .ChildrenOfType<ScrollBar>()
                .Where(b => b.Name == "PART_HorizontalScrollBar").FirstOrDefault();
            if (scrollBar != null)
                scrollBar.ValueChanged += new RoutedPropertyChangedEventHandler<double>(horizontalScrollBar1_ValueChanged);
        }

        /// <summary>
        /// Can run more than once. hasLoaded limits the initial shadow hiding to the first load,
        /// while header splitters are fixed on every load and shadows are collapsed again unless
        /// scrolling has marked them visible.
        /// </summary>
        private void coveredIndividualsGrid_Loaded(object sender, RoutedEventArgs e)
        {
            // Hide splitters initially, and hide splitter shadows.
            if (!hasLoaded)
            {
                GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[coveredIndividualsGrid] = false;
                GridViewSplitterManager.CollapseAllRowColumnSplitterShadows(coveredIndividualsGrid);
            }

            GridViewSplitterManager.FixHeaderRowColumnSplitters(coveredIndividualsGrid, null);

            // ContainsKey guards the dictionary lookup, so a grid that was never registered is
            // treated as having hidden shadows.
            if (!GridViewSplitterManager.AreSplitterShadowsVisibleForGrid.ContainsKey(coveredIndividualsGrid)
                || !GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[coveredIndividualsGrid])
            {
                GridViewSplitterManager.CollapseRowColumnSplitterShadows(coveredIndividualsGrid, null, true);
            }

            hasLoaded = true;
        }

        /// <summary>
        /// Defers the scroll bar hookup to Render priority each time the covered individuals tab is
        /// selected.
        /// </summary>
        private void coveredIndividualsTab_Selected(object sender, RoutedEventArgs e)
        {
            // This needs to run after rendering has completed.  Otherwise, the HorizontalScrollBar was not found.
            coveredIndividualsGrid.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (coveredIndividualsGrid.IsLoaded)
                {
                    hookupCoveredIndividualsGridScrollbars();

                    if (!hookedUpCoveredIndividualsGridScrollBars)
                    {
                        // Hookup the ScrollChanged event.  This will allow the HorizontalScrollBar to be hooked up if it is made
                        // visible later.
                        ScrollViewer scrollViewer = coveredIndividualsGrid.ChildrenOfType<ScrollViewer>().FirstOrDefault();
                        if (scrollViewer != null)
                            scrollViewer.ScrollChanged += new ScrollChangedEventHandler(coveredIndividualsGrid_ScrollViewer_ScrollChanged);
                    }
                }
            }), DispatcherPriority.Render);
        }

        /// <summary>
        /// Tries the hookup whenever the viewer reports its horizontal bar as visible; once
        /// hookedUpCoveredIndividualsGridScrollBars is set, the next call removes this handler from
        /// the viewer.
        /// </summary>
        private void coveredIndividualsGrid_ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            ScrollViewer scrollViewer = sender as ScrollViewer;
            if (scrollViewer == null)
                return;

            if (hookedUpCoveredIndividualsGridScrollBars)
                scrollViewer.ScrollChanged -= new ScrollChangedEventHandler(coveredIndividualsGrid_ScrollViewer_ScrollChanged);

            if (scrollViewer.ComputedHorizontalScrollBarVisibility == Visibility.Visible)
                hookupCoveredIndividualsGridScrollbars();
        }

        /// <summary>
        /// The HorizontalScrollBar may not be available at load time.  Call this method after the grid is
        /// fully rendered (i.e., after coveredIndividualsTab_Selected) to hookup the event handler.
        /// </summary>
        private void hookupCoveredIndividualsGridScrollbars()
        {
            ScrollBar scrollBar = coveredIndividualsGrid.ChildrenOfType<ScrollBar>()
                .Where(b => b.Name == "PART_HorizontalScrollBar").FirstOrDefault();
            if (scrollBar != null)
            {
                scrollBar.ValueChanged += new RoutedPropertyChangedEventHandler<double>(coveredIndividualsGrid_HorizontalScrollBar_ValueChanged);
                hookedUpCoveredIndividualsGridScrollBars = true;
            }
        }

        #endregion

        /// <summary>
        /// Treats an offset of 1 or less as fully left. Shadows appear when the grid scrolls right
        /// and collapse when it returns, and the flag makes each switch happen once per crossing:
        /// scrolling 0, then 40, 80 and 0.5 shows them at 40, does nothing at 80 and collapses them
        /// at 0.5.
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
        /// Same rule as horizontalScrollBar1_ValueChanged, with its own flag, applied to the
        /// covered individuals grid.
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
        /// Sets WindowVm and Vm, which the load handlers read, fills the dropdown lists, then
        /// builds one EmployeeViewModel per company employee into new WindowVm collections,
        /// replacing any collections set before.
        /// </summary>
        public void Init(AcaDoc acaDoc, PreparerWindow.ViewModel windowVm)
        {
            WindowVm = windowVm;

            WindowVm.IsSideBarCollapsed = false;
            WindowVm.IsMetaEditEnabled = false;
            WindowVm.IsColumnSelected = false;

            // Vm exists before DataContext is set, and loadLists then fills it through dependency
            // properties, which notify any bindings when a list is replaced.
            Vm = new ViewModel();
            DataContext = this;

            m_acaDoc = acaDoc;

            Logger.Log("Loading lists...");
            loadLists();

            Logger.Log("Preparing employees...");

            ObservableCollection<Employee> employees = WindowVm.CompanyVm.Company.Employees;

            // The group id column and fields show only if some employee has a non-empty SortBy
            // value, and the employee id ones only if some employee has a non-empty EmployeeId;
            // with no employees, both stay hidden.
            sortByColumn.IsVisible = employees.Any(e => !string.IsNullOrEmpty(e.Get<string>("SortBy", true)));
            groupIdLabel.Visibility = sortByColumn.IsVisible ? Visibility.Visible : Visibility.Collapsed;
            groupIdTextbox.Visibility = sortByColumn.IsVisible ? Visibility.Visible : Visibility.Collapsed;
            employeeIdColumn.IsVisible = employees.Any(e => !string.IsNullOrEmpty(e.Get<string>("EmployeeId", true)));
            employeeIdLabel.Visibility = employeeIdColumn.IsVisible ? Visibility.Visible : Visibility.Collapsed;
            employeeIdTextbox.Visibility = employeeIdColumn.IsVisible ? Visibility.Visible : Visibility.Collapsed;

            WindowVm.Employees = new ObservableCollection<EmployeeViewModel>();
            WindowVm.CoveredIndividuals = new ObservableCollection<CoveredIndividualViewModel>();
            foreach (Employee employee in employees)
            {
                // Both counts start at the current number of covered individuals; later adds and
                // removes in this control change only CoveredIndividualCount.
                EmployeeViewModel employeeVm = new EmployeeViewModel()
                {
                    Employee = employee,
                    ValidationErrors = employee.PropertyValidationErrors,
                    HighlightedProperties = new ObservableCollection<string>(),
                    CoveredIndividualCount = employee.CoveredIndividuals.Count,
                    CoveredIndividualOriginalCount = employee.CoveredIndividuals.Count,
                };
                // Cleared so the change flag starts out false for data just loaded.
                employeeVm.Employee.HaveCoveredIndividualsChanged = false;
                WindowVm.Employees.Add(employeeVm);

                // Routes each employee's PropertyChanged to EmployeeUiShared.OnPropertyChanged;
                // Cleanup removes it again.
                subscribeToEvents(employeeVm);

                // Validates every employee's covered individuals up front, so their errors exist
                // before any row is selected.
                ValidationManager.Instance.ValidateAllCoveredIndividuals(m_acaDoc.Company, employee);
            }
            
            // With no employees, nothing is selected and covered individuals are not reset.
            if (employees.Count > 0)
            {
                setSelectedEmployee(WindowVm.Employees[0]);
                EmployeeUiShared.ResetCoveredIndividuals(false);
            }

            PreparerWindow.Instance.Vm.IsSideBarCollapsed = false;
        }

        public void InitUpdate(AcaDoc acaDoc, PreparerWindow.ViewModel windowVm)
        {
        }

        /// <summary>
        /// Calculates lists first with no company and then for the company, and copies them into Vm
        /// with an empty first entry so a dropdown can show no choice. Coverage provider choices
        /// are the GetOcpId values of the unique providers found in the company.
        /// </summary>
        private void loadLists()
        {
            ListManager.Instance.CalculateLists(null, true);
            ListManager.Instance.CalculateLists(m_acaDoc.Company, true);

            Vm.PolicyOriginCodes = createDropdownListWithEmptySelection(ListManager.Instance.Lists["PolicyOriginCodes"]);
            Vm.CountryCodes = createDropdownListWithEmptySelection(GlobalListManager.Instance.Lists["CountryCodes"]);
            Vm.States = createDropdownListWithEmptySelection(GlobalListManager.Instance.Lists["States"]);

            m_coverageProviders = CoverageProvider.GetUniqueCoverageProviders(m_acaDoc.Company);
            Vm.CoverageProviders = createDropdownListWithEmptySelection(
                m_coverageProviders.Select(cp => cp.GetOcpId()));
        }

        /// <summary>
        /// Puts one empty string before the items: A, B becomes an empty entry followed by A, B.
        /// The empty entry is added even when items is empty.
        /// </summary>
        private ObservableCollection<string> createDropdownListWithEmptySelection(IEnumerable<string> items)
        {
            List<string> list = new List<string>() { "" };
            list.AddRange(items);
            return new ObservableCollection<string>(list);
        }

        /// <summary>
        /// Both methods build a delegate to the same method, and delegates to the same method and
        /// target compare equal, so the -= in unsubscribeFromEvents removes this one.
        /// </summary>
        private void subscribeToEvents(EmployeeViewModel employeeVm)
        {
            employeeVm.Employee.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(EmployeeUiShared.OnPropertyChanged);
        }

        private void unsubscribeFromEvents(EmployeeViewModel employeeVm)
        {
            employeeVm.Employee.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(EmployeeUiShared.OnPropertyChanged);
        }

        public UserControl Control
        {
            get
            {
                return this;
            }
        }

        /// <summary>
        /// Maps each employee process step to a highlight set, a tab and the column the selected
        /// row is scrolled to. Any other step throws NotImplementedException, and covered
        /// individuals are reset after each known step.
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
            {
                throw new NotImplementedException();
            }

            // Coincidence, it's generic.
            EmployeeUiShared.ResetCoveredIndividuals(false);
        }

        /// <summary>
        /// Revalidates every employee and then the company-level data, both against the document's
        /// company.
        /// </summary>
        public void Validate()
        {
            ValidationManager.Instance.ValidateAllEmployees(m_acaDoc.Company);
            ValidationManager.Instance.ValidateCompanyData(m_acaDoc.Company);
        }

        /// <summary>
        /// Runs the entity definition's syncretize handlers on the employee; called when a row is
        /// added or deselected.
        /// </summary>
        private void runEmployeeSyncretize(Employee employee)
        {
            EntityDefManager.Instance.RunSyncretizeHandlers(employee);
        }

        /// <summary>
        /// Moves the UI to a validation error. It selects the employee with the error's EntityId,
        /// picks the tab, focuses the field whose Tag names the property and scrolls the employee
        /// grid to that column. Errors whose EntityId matches no employee are ignored, and
        /// SingleOrDefault throws if two employees share an EntityId.
        /// </summary>
        public void SetFocus(EntityValidationError error)
        {
            EmployeeViewModel employeeVm = WindowVm.Employees
                .Where(e => e.Employee.EntityId == error.EntityId).SingleOrDefault();

            if (employeeVm == null)
                return;

            // Force edit mode off
            setToRowSelectionMode();
            WindowVm.SelectedEmployee = employeeVm;

            if (error.PropertyName == "")
            {
                // No property is associated with the error (e.g., the Employee has no covered individual records).  Switch to the covered individuals tab.
                tabControl.SelectedItem = coveredIndividualsTab;
                return;
            }
            
            // A Tag holds ';'-separated entries of '|'-separated parts, and an entry matches when
            // its first part is PROP and its second is the property name; a Tag of PROP|Ssn;X|Y
            // matches an error on Ssn. The first match in tree order gets focus.
            FrameworkElement element = FindVisualChild.GetAllChildren(this).OfType<FrameworkElement>().Where(
                c =>
            {
                if (c.Tag == null)
                    return false;
                foreach (string tag in c.Tag.ToString().Split(";".ToCharArray()))
                {
                    string[] components = tag.Split("|".ToCharArray());
                    if (components.Length == 0)
                        return false;

                    // The property tag must contain the same error property name.
                    if (components[0] != "PROP")
                        continue;
                    if (components[1] == error.PropertyName)
                        return true;
                }
                return false;
            }).FirstOrDefault();

            if (element != null)
                element.Focus();

            // Only errors whose EntityName is Employee select the entry tab; every other entity
            // name selects the covered individuals tab.
            if (error.EntityName == "Employee")
                tabControl.SelectedItem = employeeEntryTab;
            else
                tabControl.SelectedItem = coveredIndividualsTab;

            setFocusColumn(employeeVm, error);
        }

        /// <summary>
        /// Scrolls to the first bound employee column whose path equals the error's property name;
        /// if no column matches, nothing scrolls.
        /// </summary>
        private void setFocusColumn(EmployeeViewModel employee, EntityValidationError error)
        {
            foreach (GridViewBoundColumnBase col in employeesGrid.Columns.OfType<GridViewBoundColumnBase>())
            {
                if (RadGridViewUtility.GetColumnPath(col) == error.PropertyName)
                {
                    employeesGrid.ScrollIntoView(employee, col);
                    break;
                }
            }
        }

        private void AddCoveredIndividualLink_Click(object sender, RoutedEventArgs e)
        {
            AddCoveredIndividual();
        }

        private void AddCoveredIndividualMenuItem_Click(object sender, RoutedEventArgs e)
        {
            AddCoveredIndividual();
        }

        #region Add employee / covered individual

        /// <summary>
        /// Both add paths end in finishAddEmployee, which scrolls the new row into view, shows the
        /// entry tab and focuses the SSN box.
        /// </summary>
        public void AddEmployee()
        {
            finishAddEmployee(addEmployee());
        }

        public void AddExistingEmployee(AcaSupport.Prototypes.Employee employee)
        {
            finishAddEmployee(addExistingEmployee((AcaSupport.F1095B.Y2023.Employee)employee));
        }

        private void finishAddEmployee(EmployeeViewModel employeeVm)
        {
            employeesGrid.ScrollIntoView(employeeVm);
            tabControl.SelectedItem = employeeEntryTab;
            ssnTextbox.Focus();
        }

        /// <summary>
        /// A new employee gets CountryCode US when the constructor left it empty.
        /// </summary>
        private EmployeeViewModel addEmployee()
        {
            AcaSupport.F1095B.Y2023.Employee employee = new AcaSupport.F1095B.Y2023.Employee();

            if (string.IsNullOrEmpty(employee.CountryCode))
                employee.CountryCode = "US";

            return addExistingEmployee(employee);
        }

        /// <summary>
        /// Registers the employee with the company, the grid collection and the session edits, and
        /// makes it the selected employee. With change tracking on, the employee and its first
        /// covered individual are marked Added, so a later removal takes them out instead of
        /// marking them for correction. That first covered individual is read by index after
        /// ApplySpecialCoveredIndividualBehavior, so the call must leave at least one.
        /// </summary>
        private EmployeeViewModel addExistingEmployee(AcaSupport.F1095B.Y2023.Employee employee)
        {
            if (Entity.IsChangeTrackingEnabled)
                employee.AcdStatus = AcdStatus.Added;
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
                employeeVm.Employee.CoveredIndividuals[0].AcdStatus = AcdStatus.Added;
            return employeeVm;
        }

        /// <summary>
        /// Entry point for the buttons and menus; the created view model is not used here.
        /// </summary>
        public void AddCoveredIndividual()
        {
            addCoveredIndividual();
        }

        /// <summary>
        /// Adds an empty covered individual to the selected employee, which must exist, marking it
        /// Added under change tracking. It then revalidates the new record and the employee, so the
        /// employee's own checks see it.
        /// </summary>
        private CoveredIndividualViewModel addCoveredIndividual()
        {
            AcaSupport.F1095B.Y2023.CoveredIndividual coveredIndividual = new AcaSupport.F1095B.Y2023.CoveredIndividual();
            if (Entity.IsChangeTrackingEnabled)
                coveredIndividual.AcdStatus = AcdStatus.Added;

            // Requires a selected employee. The new individual joins that employee and the grid's
            // rows, and becomes the selected one.
            WindowVm.SelectedEmployee.Employee.CoveredIndividuals.Add(coveredIndividual);
            CoveredIndividualViewModel coveredIndividualVm = EmployeeUiShared.CreateCoveredIndividualVm(coveredIndividual);
            WindowVm.CoveredIndividuals.Add(coveredIndividualVm);
            WindowVm.SelectedCoveredIndividual = coveredIndividualVm;
            // Keeps the count shown for the employee in step with the add;
            // RemoveSelectedCoveredIndividual decrements it.
            WindowVm.SelectedEmployee.CoveredIndividualCount++;
            WindowVm.HasCoveredIndividuals = true;

            ValidationManager.Instance.ValidateCoveredIndividualData(WindowVm.CompanyVm.Company, WindowVm.SelectedEmployee.Employee, coveredIndividual);
            ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);
            return coveredIndividualVm;
        }

        /// <summary>
        /// Asks for a count and adds that many covered individuals one at a time, each becoming
        /// selected in turn. It then scrolls to the first one added and shows the covered
        /// individuals tab. Cancelling the dialog adds nothing.
        /// </summary>
        public void AddMultipleCoveredIndividuals()
        {
            int count = 0;
            if (!new AddMultipleCoveredIndividualsWindow() { Owner = PreparerWindow.Instance }.ShowDialog(ref count))
                return;

            CoveredIndividualViewModel coveredIndividualVmTop = null;
            for (int i = 0; i < count; i++)
            {
                CoveredIndividualViewModel coveredIndividualVm = addCoveredIndividual();
                if (i == 0)
                    coveredIndividualVmTop = coveredIndividualVm;
            }

            coveredIndividualsGrid.ScrollIntoView(coveredIndividualVmTop);
            tabControl.SelectedItem = coveredIndividualsTab;
        }

        /// <summary>
        /// Under change tracking, an employee not marked Added is only passed to
        /// RemoveEmployeeForCorrection and stays in the grid, selected. Any other employee is taken
        /// out of both the grid collection and the company, and selection moves to the row that
        /// took its place.
        /// </summary>
        public void RemoveSelectedEmployee()
        {
            if (WindowVm.SelectedEmployee == null)
                return;

            EmployeeViewModel employeeVm = WindowVm.SelectedEmployee;
            EmployeeViewModel nextSelectedEmployee = null;
            employeesGrid.CancelEdit();

            if (Entity.IsChangeTrackingEnabled && employeeVm.Employee.AcdStatus != AcdStatus.Added)
            {
                // The flag keeps the selection and tab handlers from reacting while
                // RemoveEmployeeForCorrection changes the employee.
                m_isResettingSelectedEmployee = true;
                EmployeeUiShared.RemoveEmployeeForCorrection(employeeVm.Employee);
                m_isResettingSelectedEmployee = false;
                nextSelectedEmployee = employeeVm;
            }
            else
            {
                // Selection stays at the same position, or moves up one when the last row was
                // removed. With rows A, B, C and C removed, index 2 is not below the new count of
                // 2, so B at index 1 is selected; removing the only row gives index -1 and no
                // selection. The check uses the company list, which the add, remove and sort paths
                // here keep the same length and order as WindowVm.Employees.
                int index = WindowVm.Employees.IndexOf(employeeVm);

                WindowVm.Employees.Remove(employeeVm);
                ObservableCollection<Employee> employees = ((AcaSupport.Prototypes.Company)company).Employees;
                employees.Remove(employeeVm.Employee);

                if (index >= employees.Count)
                    index--;
                if (index >= 0)
                    nextSelectedEmployee = WindowVm.Employees[index];
                else
                    nextSelectedEmployee = null;
            }

            // Summary errors of the removed employee are dropped in both paths.
            AggregatedSummaryValidationErrors.Instance.RemoveAll(x => x.EntityId == employeeVm.Entity.EntityId);

            SessionEdits.RemoveEmployee(employeeVm.Employee);

            EmployeeUiShared.ResetCoveredIndividuals(false);

            // Skipped when no employee is left to select.
            if (nextSelectedEmployee != null)
                WindowVm.SelectedEmployee = nextSelectedEmployee;
        }

        /// <summary>
        /// Removes the selected covered individual and ignores rows already marked Deleted or
        /// AddDeleted. Under change tracking, rows not marked Added go to
        /// RemoveCoveredIndividualForCorrection and stay; others are removed from the grid
        /// collection and the employee. Selection then moves to the row now at the same position
        /// among the rows not marked deleted, or to the last such row.
        /// </summary>
        public void RemoveSelectedCoveredIndividual()
        {
            if (WindowVm.SelectedCoveredIndividual == null
                || WindowVm.SelectedCoveredIndividual.CoveredIndividual.AcdStatus == AcdStatus.Deleted
                || WindowVm.SelectedCoveredIndividual.CoveredIndividual.AcdStatus == AcdStatus.AddDeleted)
            {
                return;
            }

            CoveredIndividualViewModel coveredIndividualVm = WindowVm.SelectedCoveredIndividual;

            AggregatedSummaryValidationErrors.Instance.RemoveAll(e => e.EntityId == coveredIndividualVm.Entity.EntityId);

            CoveredIndividualViewModel nextSelectedCoveredIndividual = null;
            coveredIndividualsGrid.CancelEdit();

            // Position of the row among those not marked Deleted or AddDeleted; it decides the
            // next selection below.
            int nonDeletedIndex = WindowVm.CoveredIndividuals
                .Where(i => i.CoveredIndividual.AcdStatus != AcdStatus.Deleted
                && i.CoveredIndividual.AcdStatus != AcdStatus.AddDeleted)
                .FindIndex(i => i == coveredIndividualVm);

            if (Entity.IsChangeTrackingEnabled && coveredIndividualVm.CoveredIndividual.AcdStatus != AcdStatus.Added)
            {
                EmployeeUiShared.RemoveCoveredIndividualForCorrection(coveredIndividualVm.CoveredIndividual);
                nextSelectedCoveredIndividual = coveredIndividualVm;
            }
            else
            {
                WindowVm.SelectedCoveredIndividual = null;

                WindowVm.CoveredIndividuals.Remove(coveredIndividualVm);
                ((AcaSupport.F1095B.Y2023.Employee)WindowVm.SelectedEmployee.Employee).CoveredIndividuals.Remove(coveredIndividualVm.CoveredIndividual);
                WindowVm.SelectedEmployee.CoveredIndividualCount--;
                // HasCoveredIndividuals goes false when the count reaches zero, mirroring the true
                // set in addCoveredIndividual.
                if (WindowVm.SelectedEmployee.CoveredIndividualCount == 0)
                    WindowVm.HasCoveredIndividuals = false;
                
                if (nonDeletedIndex < WindowVm.CoveredIndividuals.Count)
                    nextSelectedCoveredIndividual = WindowVm.CoveredIndividuals[nonDeletedIndex];
                else
                {
                    if (WindowVm.CoveredIndividuals.Count > 0)
                        nextSelectedCoveredIndividual = WindowVm.CoveredIndividuals[WindowVm.CoveredIndividuals.Count - 1];
                }
            }
            
            // Update and re-index
            IEnumerable<CoveredIndividualViewModel> coveredIndividualVms = WindowVm.CoveredIndividuals
                .Where(i => i.CoveredIndividual.AcdStatus != AcdStatus.Deleted
                && i.CoveredIndividual.AcdStatus != AcdStatus.AddDeleted);
            // Recomputes the choice over the visible rows, which also covers the correction path.
            // With visible rows A, B, C, removing B at position 1 selects C. Removing C at
            // position 2 leaves two visible rows, so B, the last, is selected. Removing the only
            // row selects nothing.
            int count = coveredIndividualVms.Count();
            if (nonDeletedIndex > -1 && nonDeletedIndex < count)
                nextSelectedCoveredIndividual = coveredIndividualVms.ElementAt(nonDeletedIndex);
            else if (count > 0)
                nextSelectedCoveredIndividual = coveredIndividualVms.ElementAt(count - 1);

            // Update the error list
            ValidationManager.Instance.ValidateAllCoveredIndividuals(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);

            // Don't fire SelectedCoveredIndividual if the previously selected covered individual was the only one.
            if (nextSelectedCoveredIndividual != null
                && WindowVm.CoveredIndividuals.IndexOf(nextSelectedCoveredIndividual) > -1)
            {
                WindowVm.SelectedCoveredIndividual = nextSelectedCoveredIndividual;
            }

            // Resets the covered individuals display while keeping the grid's scroll offsets,
            // passing true when a next row was chosen.
            EmployeeUiShared.PerformActionWhilePreservingScrollViewerOffsets(coveredIndividualsGrid, new Action(() => { EmployeeUiShared.ResetCoveredIndividuals(nextSelectedCoveredIndividual != null); }));
        }

        #endregion

        #region Step colors

        /// <summary>
        /// Write-only. Each mode names a column category, and setHighlights marks the employee grid
        /// properties in that category; any value without a case throws.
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
        /// Collects the last path segment of each employees grid column whose ColumnCategory equals
        /// the given category; a column bound to Employee.Ssn contributes Ssn. It then replaces
        /// every employee's HighlightedProperties with that list. Only employeesGrid is scanned,
        /// and columns of other types keep an empty category, so they never match these categories.
        /// </summary>
        private void setHighlights(string columnCategory)
        {
            List<string> properties = new List<string>();
            new Action<RadGridView>((grid) =>
            {
                foreach (Telerik.Windows.Controls.GridViewColumn column in grid.Columns)
                {
                    string foundColumnCategory = "";
                    string path = "";

                    if (column is MyGridViewCheckBoxColumn)
                    {
                        MyGridViewCheckBoxColumn col = (MyGridViewCheckBoxColumn)column;
                        foundColumnCategory = col.ColumnCategory;
                        path = col.DataMemberBinding.Path.Path;
                    }
                    else if (column is MyGridViewComboBoxColumn)
                    {
                        MyGridViewComboBoxColumn col = (MyGridViewComboBoxColumn)column;
                        foundColumnCategory = col.ColumnCategory;
                        path = col.DataMemberBinding.Path.Path;
                    }
                    else if (column is MyGridViewDataColumn)
                    {
                        MyGridViewDataColumn col = (MyGridViewDataColumn)column;
                        foundColumnCategory = col.ColumnCategory;
                        path = col.DataMemberBinding.Path.Path;
                    }
                    else if (column is MyGridViewDataColumn2)
                    {
                        MyGridViewDataColumn2 col = (MyGridViewDataColumn2)column;
                        foundColumnCategory = col.ColumnCategory;
                        path = col.DataMemberBinding.Path.Path;
                    }
                    else if (column is SsnDataColumn)
                    {
                        SsnDataColumn col = (SsnDataColumn)column;
                        foundColumnCategory = col.ColumnCategory;
                        path = col.DataMemberBinding.Path.Path;
                    }
                    else if (column is ZipCodeDataColumn)
                    {
                        ZipCodeDataColumn col = (ZipCodeDataColumn)column;
                        foundColumnCategory = col.ColumnCategory;
                        path = col.DataMemberBinding.Path.Path;
                    }
                    else if (column is EmpShareDataColumn)
                    {
                        EmpShareDataColumn col = (EmpShareDataColumn)column;
                        foundColumnCategory = col.ColumnCategory;
                        path = col.DataMemberBinding.Path.Path;
                    }

                    if (foundColumnCategory != columnCategory)
                        continue;

                    // LastIndexOf gives -1 when there is no dot, so Substring(0) keeps the whole
                    // path.
                    int index = path.LastIndexOf(".");
                    properties.Add(path.Substring(index + 1));
                }
            }).Invoke(employeesGrid);

            foreach (EmployeeViewModel employeeVm in WindowVm.Employees)
            {
                employeeVm.HighlightedProperties.Clear();
                foreach (string prop in properties)
                    employeeVm.HighlightedProperties.Add(prop);
            }
        }

        #endregion

        #region Event handlers for buttons and grids

        /// <summary>
        /// Ignored while code is changing the selected employee. Otherwise it validates the current
        /// employee on every tab switch and allows covered individual editing only while that tab
        /// is selected.
        /// </summary>
        private void TabControl_TabChanged(object sender, SelectionChangedEventArgs e)
        {
            if (m_isResettingSelectedEmployee)
                return;

            TabControl tabControl = (TabControl)sender;
            validateSelectedEmployee();

            WindowVm.IsCoveredIndividualsEditingAvailable = tabControl.SelectedItem == coveredIndividualsTab;

            EmployeeUiShared.ResetCoveredIndividuals(false);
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
        /// Clears any selected employee column, syncretizes the row being left, and makes the new
        /// row WindowVm.SelectedEmployee. Only the first added and removed cells are read. The row
        /// being left is syncretized only if it is still in the grid, differs from the new row, was
        /// not the row deselected by the previous event, and is not marked Deleted.
        /// </summary>
        private void employeesGrid_SelectedCellsChanged(object sender, GridViewSelectedCellsChangedEventArgs e)
        {
            // I can't believe I'm doing this!  If we're resetting the employee selection, then don't validate.  When we
            // clear the selection, we wind up seeing this event twice; once with a selected employee being removed, and once with
            // null.  When the last employee is removed, we do not want to run validation on a null employee.
            if (EmployeeGridColumnManager.Selector.IsSelectingColumn)
                return;

            if (m_isResettingSelectionUnit)
                return;

            if (m_isResettingSelectedEmployee)
                return;

            EmployeeGridColumnManager.Selector.SelectedColumns.Clear();
            WindowVm.IsColumnSelected = false;

            EmployeeViewModel selectedEmployee = null;
            EmployeeViewModel deselectedEmployee = null;

            if (e.RemovedCells.Count > 0 && e.RemovedCells[0] != null)
                deselectedEmployee = (EmployeeViewModel)e.RemovedCells[0].Item;
            if (e.AddedCells.Count > 0)
                selectedEmployee = (EmployeeViewModel)e.AddedCells[0].Item;

            if (deselectedEmployee != null
                && WindowVm.Employees.Contains(deselectedEmployee)
                && selectedEmployee != deselectedEmployee
                && deselectedEmployee != m_previouslySelectedEmployee
                && deselectedEmployee.Employee.AcdStatus != AcdStatus.Deleted)
            {
                runEmployeeSyncretize(deselectedEmployee.Employee);
            }

            m_previouslySelectedEmployee = deselectedEmployee;
            // The flag turns away re-entrant selection events raised while SelectedEmployee is
            // assigned. When the grid had to be switched back to single-row selection,
            // SelectedEmployee is first set to null, so the following assignment always changes
            // the value, even for the same row.
            m_isResettingSelectedEmployee = true;

            if (!setToRowSelectionMode())
                WindowVm.SelectedEmployee = null;
            WindowVm.SelectedEmployee = selectedEmployee;

            // Refresh the employee entry tab
            employeeEntryTab.DataContext = null;
            // Setting DataContext to null and back makes the entry tab's bindings read their
            // values again.
            employeeEntryTab.DataContext = this;

            m_isResettingSelectedEmployee = false;

            EmployeeUiShared.ResetCoveredIndividuals(false);

            EmployeeGridColumnManager.EvaluateEditMenus();
        }

        

        /// <summary>
        /// Returns true if the employee grid was already in single full-row selection. Otherwise it
        /// switches the grid back, with m_isResettingSelectionUnit set so the resulting selection
        /// events are ignored, and returns false.
        /// </summary>
        private bool setToRowSelectionMode()
        {
            bool ret = true;
            if (employeesGrid.SelectionUnit != GridViewSelectionUnit.FullRow
                || employeesGrid.SelectionMode != SelectionMode.Single)
            {
                m_isResettingSelectionUnit = true;
                employeesGrid.SelectionUnit = GridViewSelectionUnit.FullRow;
                employeesGrid.SelectionMode = SelectionMode.Single;
                m_isResettingSelectionUnit = false;
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Puts the grid back in row mode and records which property is being edited before the
        /// edit begins.
        /// </summary>
        private void employeesGrid_BeginningEdit(object sender, GridViewBeginningEditRoutedEventArgs e)
        {
            setToRowSelectionMode();
            setEditingProperty(e.Cell.DataColumn.DataMemberBinding.Path.Path);

            // Clear covered individual selection.  We don't want the grid to get into editing mode and start editing
            // the covered individual when the employee is saved.
            CoveredIndividualGridColumnManager.Selector.SelectedColumns.Clear();
        }

        /// <summary>
        /// Keeps only the last segment of the binding path, so Employee.LastName becomes LastName,
        /// and stores it on the selected employee after clearing it from all others, so at most one
        /// employee holds an EditingProperty.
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
            WindowVm.Employees
                .Where(evm => !string.IsNullOrEmpty(evm.EditingProperty))
                .ToList()
                .ForEach(evm => evm.EditingProperty = "");
        }

        /// <summary>
        /// Ending an edit clears the marker on every employee.
        /// </summary>
        private void employeesGrid_CellEditEnded(object sender, GridViewCellEditEndedEventArgs e)
        {
            clearEditingProperty();
        }

        /// <summary>
        /// Sorts WindowVm.Employees by one property, toggling direction per property: the first
        /// sort of a property is ascending, the next descending, and so on. The two covered
        /// individual counts compare as numbers. Any other property is read as a string with
        /// Entity.Get, and string.Compare puts nulls first when ascending. List.Sort is not stable,
        /// so rows with equal keys can change order.
        /// </summary>
        private void sort(string propertyName, Dictionary<string, bool> sortDirections)
        {
            bool isAscending = true;
            if (m_employeeSortDirections.ContainsKey(propertyName))
                isAscending = !m_employeeSortDirections[propertyName];
            m_employeeSortDirections[propertyName] = isAscending;

            List<EmployeeViewModel> employeesList = WindowVm.Employees.ToList();
            employeesList.Sort(new Comparison<EmployeeViewModel>((x, y) =>
            {
                if (propertyName == "CoveredIndividualCount")
                {
                    if (isAscending)
                        return x.CoveredIndividualCount.CompareTo(y.CoveredIndividualCount);
                    return -(x.CoveredIndividualCount.CompareTo(y.CoveredIndividualCount));
                }
                else if (propertyName == "CoveredIndividualVisibleCount")
                {
                    if (isAscending)
                        return x.CoveredIndividualVisibleCount.CompareTo(y.CoveredIndividualVisibleCount);
                    return -(x.CoveredIndividualVisibleCount.CompareTo(y.CoveredIndividualVisibleCount));
                }

                string propertyItemX = x.Entity.Get<string>(propertyName, true);
                string propertyItemY = y.Entity.Get<string>(propertyName, true);
                if (isAscending)
                    return string.Compare(propertyItemX, propertyItemY);
                return -(string.Compare(propertyItemX, propertyItemY));
            }));

            // Update observable collection.
            WindowVm.Employees.Clear();
            foreach (EmployeeViewModel vm in employeesList)
                WindowVm.Employees.Add(vm);

            // Update entity collection.  This is really only needed for cut-and-paste since cut-and-paste is done on the entity layer
            // instead of the view model layer.
            AcaSupport.Prototypes.Company c = WindowVm.CompanyVm.Company;
            // Refilled from the same sorted list as WindowVm.Employees, so each view model keeps
            // the same index as its employee, which RemoveSelectedEmployee's index check relies
            // on.
            c.Employees.Clear();
            foreach (EmployeeViewModel vm in employeesList)
                c.Employees.Add(vm.Employee);
        }

        private void EmployeeHeader_Click(object sender, MouseButtonEventArgs e)
        {
            EmployeeGridColumnManager.OnColumnHeaderClick((GridViewHeaderCell)((Label)sender).Parent);
        }

        private void EmployeeColumnCut_Click(object sender, RoutedEventArgs e)
        {
            employeeColumnCut();
        }

        /// <summary>
        /// Copies the column to the clipboard first, then blanks it on every non-deleted row and
        /// revalidates each one; an employee column must be selected.
        /// </summary>
        private void employeeColumnCut()
        {
            employeeColumnCopy();

            string propertyPath = RadGridViewUtility.GetColumnPath(EmployeeGridColumnManager.Selector.SelectedColumns[0]);
            foreach (EmployeeViewModel vm in ((RadGridView)EmployeeGridColumnManager.Selector.SelectedColumns[0].DataControl).Items)
            {
                if (vm.Entity.AcdStatus != AcdStatus.Deleted)
                {
                    vm.Entity.Set(propertyPath, "");
                    ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, vm.Employee);
                }
            }
        }

        /// <summary>
        /// Writes one line per non-deleted row in grid order; Convert.ToString turns a null value
        /// into an empty line.
        /// </summary>
        private void employeeColumnCopy()
        {
            string propertyPath = RadGridViewUtility.GetColumnPath(EmployeeGridColumnManager.Selector.SelectedColumns[0]);
            RadGridView grid = (RadGridView)EmployeeGridColumnManager.Selector.SelectedColumns[0].DataControl;
            StringBuilder sb = new StringBuilder();
            foreach (EmployeeViewModel vm in grid.Items)
                if (vm.Entity.AcdStatus != AcdStatus.Deleted)
                    sb.AppendLine(Convert.ToString(vm.Entity.Get(propertyPath)));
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
        /// Pastes clipboard lines one per non-deleted row in grid order, and rows past the last
        /// line are set to empty. Clipboard text a\r\nb\r\n gives the lines a, b and an empty one,
        /// so three rows get a, b and empty, and a fourth row also gets empty. Each written row is
        /// syncretized and revalidated.
        /// </summary>
        private void employeeColumnPaste()
        {
            string propertyPath = RadGridViewUtility.GetColumnPath(EmployeeGridColumnManager.Selector.SelectedColumns[0]);
            RadGridView grid = (RadGridView)EmployeeGridColumnManager.Selector.SelectedColumns[0].DataControl;

            List<string> pasteValues = Clipboard.GetText().Replace("\r", "").Split("\n".ToCharArray()).ToList();
            if (pasteValues.Count == 0)
                return;
            int index = 0;
            foreach (EmployeeViewModel vm in grid.Items)
            {
                if (vm.Entity.AcdStatus != AcdStatus.Deleted)
                {
                    if (index >= pasteValues.Count)
                        EmployeeUiShared.SetEmployeeProperty(vm, propertyPath, "");
                    else
                        EmployeeUiShared.SetEmployeeProperty(vm, propertyPath, pasteValues[index++]);
                    EntityDefManager.Instance.RunSyncretizeHandlers(vm.Employee);
                    ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, vm.Employee);
                }
            }
        }

        private void EmployeeColumnFind_Click(object sender, RoutedEventArgs e)
        {
            columnFind();
        }
        
        /// <summary>
        /// Opens the find dialog unless one is already open; the dialog calls back into findText
        /// and replaceText.
        /// </summary>
        private void columnFind()
        {
            if (m_findDialog != null)
                return;

            FindDialog dlg = new FindDialog() { Owner = PreparerWindow.Instance };
            dlg.Closed += new EventHandler((s, e2) =>
            {
                m_findDialog = null;
            });
            m_findDialog = dlg;
            dlg.Show(false,
                new Action<string, bool, bool>(findText),
                new Action<string, string, bool, bool, bool>(replaceText));
        }

        /// <summary>
        /// Null search and replacement texts become empty. Replace All needs a selected employee
        /// column and remembers it for later finds. A single replace needs an earlier find and
        /// changes only the cell found last.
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
                string propertyPath = RadGridViewUtility.GetColumnPath(m_lastSearchColumn);
                // Replace All goes through every employee except deleted rows, and writes back a
                // value even when nothing matched.
                foreach (EmployeeViewModel vm in WindowVm.Employees)
                {
                    if (vm.Entity.AcdStatus == AcdStatus.Deleted)
                        continue;
                    string value = vm.Entity.Get<string>(propertyPath, true);
                    vm.Entity.Set(propertyPath, executeReplace(value, findText, replaceText, matchCase, matchEntireCellContents));
                }
            }
            else
            {
                if (m_lastSearchColumn == null)
                    return;
                if (m_lastFoundEntity == null)
                    return;

                // This replaces found text in only one found cell.  "Replace All" replaces all found text in all cells.
                string propertyPath = RadGridViewUtility.GetColumnPath(m_lastSearchColumn);
                string value = m_lastFoundEntity.Get<string>(propertyPath, true);
                m_lastFoundEntity.Set(propertyPath, executeReplace(value, findText, replaceText, matchCase, matchEntireCellContents));
            }
        }

        /// <summary>
        /// Whole-cell mode replaces the entire value only when it equals findText, compared
        /// ordinally or ignoring case under the current culture. Partial mode leaves null or empty
        /// values, and any value when findText is empty, unchanged. Case-insensitive replacing uses
        /// Regex with the search text escaped and each $ in the replacement doubled, so both are
        /// literal: finding a.b in A.B with replacement $1 gives $1.
        /// </summary>
        private string executeReplace(string value, string findText, string replaceText, bool matchCase, bool matchEntireCellContents)
        {
            if (matchEntireCellContents)
            {
                if (matchCase)
                {
                    if (findText == value)
                        return replaceText;
                    else
                        return value;
                }
                else
                {
                    if (string.Equals(findText, value, StringComparison.CurrentCultureIgnoreCase))
                        return replaceText;
                    else
                        return value;
                }
            }
            else
            {
                if (string.IsNullOrEmpty(value) || findText.Length == 0)
                    return value;
                if (matchCase)
                    return value.Replace(findText, replaceText);
                else
                    return System.Text.RegularExpressions.Regex.Replace(value, System.Text.RegularExpressions.Regex.Escape(findText), replaceText.Replace("$", "$$"), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            }
        }

        /// <summary>
        /// Finds the next row whose value in the search column matches, starting after the last
        /// match and wrapping to the top, then selects that employee and opens the cell for
        /// editing. With five rows and the last match at index 3, the order is 4, 0, 1, 2, 3; a
        /// last match at index 4 wraps to 0 through 4. The row matched last is checked last, so a
        /// lone match is found again.
        /// </summary>
        private void findText(string findText, bool matchCase, bool matchEntireCellContents)
        {
            if (EmployeeGridColumnManager.Selector.SelectedColumns.Count != 0 &&
                EmployeeGridColumnManager.Selector.SelectedColumns[0] != m_lastSearchColumn)
            {
                // If a column is newly selected, use that column.
                m_lastSearchColumn = EmployeeGridColumnManager.Selector.SelectedColumns[0];

                // A different column than the prior search, so clear the last found value
                m_lastFoundEntity = null;
            }

            if (m_lastSearchColumn == null)
                return;

            // Start search at the last found item.  Because an item can be found multiple times, we need to search
            // until the last found row, then start checking again for match.
            int lastFoundItemIndex = -1;
            string propertyPath = RadGridViewUtility.GetColumnPath(m_lastSearchColumn);
            if (m_lastFoundEntity != null)
            {
                // If the last found entity is no longer in the list, IndexOf(null) gives -1, which
                // the increment below turns into a start at the top.
                EmployeeViewModel lastFoundVm = WindowVm.Employees.Where(vm => vm.Entity == m_lastFoundEntity).SingleOrDefault();
                lastFoundItemIndex = WindowVm.Employees.IndexOf(lastFoundVm);
            }
            lastFoundItemIndex++;
            if (lastFoundItemIndex >= WindowVm.Employees.Count)
                lastFoundItemIndex = 0;

            // Start with the last found item.  Wrap around to the beginning of the list if necessary.
            List<int> searchIndexes = Enumerable.Range(lastFoundItemIndex, WindowVm.Employees.Count - lastFoundItemIndex).ToList();
            if (lastFoundItemIndex > 0)
                searchIndexes.AddRange(Enumerable.Range(0, lastFoundItemIndex));
            
            foreach (int i in searchIndexes)
            {
                EmployeeViewModel vm = WindowVm.Employees[i];
                string value = vm.Entity.Get<string>(propertyPath, true);
                if (getIsSearchMatch(value, findText, matchCase, matchEntireCellContents))
                {
                    // The entity is remembered rather than its index, so after a sort the next
                    // search still starts from that row.
                    m_lastFoundEntity = vm.Entity;
                    setSelectedEmployee(vm);
                    RadGridView grid = (RadGridView)m_lastSearchColumn.DataControl;
                    // Setting CurrentCellInfo before BeginEdit makes the found cell the one opened
                    // for editing.
                    grid.CurrentCellInfo = new GridViewCellInfo(vm, m_lastSearchColumn);
                    grid.BeginEdit();
                    break;
                }
            }
        }

        /// <summary>
        /// Whole-cell mode compares exactly, or ignoring case under the current culture. Partial
        /// mode rejects a null value and otherwise tests containment, lower-casing both sides when
        /// case does not matter.
        /// </summary>
        private bool getIsSearchMatch(string value, string text, bool matchCase, bool matchEntireCellContents)
        {
            if (matchEntireCellContents)
            {
                if (matchCase)
                    return text == value;
                else
                    return string.Equals(text, value, StringComparison.CurrentCultureIgnoreCase);
            }
            else
            {
                if (value == null)
                    return false;
                if (matchCase)
                    return value.Contains(text);
                else
                    return value.ToLower().Contains(text.ToLower());
            }
        }

        private void EmployeeColumnSort_Click(object sender, RoutedEventArgs e)
        {
            employeeColumnSort();
        }

        /// <summary>
        /// Sorts by the path of the first selected employee column, so a column must be selected.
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
        /// Imports one column's values from a text file of SSN,value lines. Dashes are stripped
        /// from both sides before SSNs are compared, only the first two comma-separated fields are
        /// read, and lines with fewer than two fields are skipped. Any exception thrown along the
        /// way ends the import and is shown in a message box.
        /// </summary>
        private void columnImportCsvFile()
        {
            // Prompt for CSV file
            OpenFileDialog ofd = new OpenFileDialog()
            {
                Filter = "All Files|*.*",
                Title = "Select Import File"
            };
            bool? dlgResult = ofd.ShowDialog(PreparerWindow.Instance);
            if (dlgResult != true)
                return;

            // Try to read the file.
            try
            {
                string[] lines = File.ReadAllLines(ofd.FileName);
                string propertyPath = RadGridViewUtility.GetColumnPath(EmployeeGridColumnManager.Selector.SelectedColumns[0]);
                Dictionary<EmployeeViewModel, string> importValues = new Dictionary<EmployeeViewModel, string>();
                Dictionary<string, string> ssnsNotFound = new Dictionary<string, string>();
                // Unmatched SSNs are recorded only after some earlier line has matched an
                // employee, so unmatched lines before the first match, such as a header row, are
                // dropped without being reported. A later line for the same employee replaces the
                // earlier value.
                bool hasNotFoundPriorToImportError = true;

                foreach (string line in lines)
                {
                    // Only the first two values of each line (SSN and value) are used.
                    string[] lineParts = line.Split(",".ToCharArray());
                    if (lineParts.Length >= 2)
                    {
                        string ssn = lineParts[0].Replace("-", "");
                        // SingleOrDefault throws if two employees share an SSN once dashes are
                        // removed, and the catch below reports that as an import failure.
                        EmployeeViewModel employeeVm = WindowVm.Employees.Where(vm => convert(vm.Employee).Ssn != null && convert(vm.Employee).Ssn.Replace("-", "") == ssn).SingleOrDefault();
                        if (employeeVm == null)
                        {
                            if (!hasNotFoundPriorToImportError)
                                ssnsNotFound[ssn] = lineParts[1];
                        }
                        else
                        {
                            importValues[employeeVm] = lineParts[1];
                            hasNotFoundPriorToImportError = false;
                        }
                    }
                }

                // Show all SSNs that were not found in the grid but were put into the CSV file.
                if (ssnsNotFound.Count > 0)
                {
                    // The window lists the unmatched SSNs; a false result cancels the whole
                    // import.
                    if (!new ImportCsvFileErrorsWindow() { Owner = PreparerWindow.Instance }.ShowDialog(ssnsNotFound))
                        return;
                }
                
                // Finally, import the data.
                foreach (var kvp in importValues)
                {
                    EmployeeUiShared.SetEmployeeProperty(kvp.Key, propertyPath, kvp.Value);
                    EntityDefManager.Instance.RunSyncretizeHandlers(kvp.Key.Employee);
                    ValidationManager.Instance.ValidateEmployeeData(WindowVm.CompanyVm.Company, kvp.Key.Employee);
                }
            }
            catch (Exception ex)
            {
                MsgBox.Show("Unable to import the file.  " + ex.Message, "Import File", MsgBoxBtn.OK, MsgBoxImg.Hand);
            }
        }

        /// <summary>
        /// Only Label headers get the menu. The column manager decides whether it opens, and a
        /// refusal marks the event handled, which stops the menu from showing.
        /// </summary>
        private void EmployeeColumnContextMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            Label label = sender as Label;
            if (label == null)
            {
                e.Handled = true;
                return;
            }

            bool isAccepted = EmployeeGridColumnManager.OnContextMenuOpening((GridViewHeaderCell)label.Parent, label.ContextMenu, label.Content.ToString());
            if (!isAccepted)
                e.Handled = true;
        }

        private void EmployeeColumnFindAndReplace_Click(object sender, RoutedEventArgs e)
        {
            columnFindAndReplace();
        }

        /// <summary>
        /// Shares m_findDialog with columnFind, so only one find or find-and-replace dialog is open
        /// at a time.
        /// </summary>
        private void columnFindAndReplace()
        {
            if (m_findDialog != null)
                return;

            FindDialog dlg = new FindDialog() { Owner = PreparerWindow.Instance };
            dlg.Closed += new EventHandler((s, e2) =>
            {
                m_findDialog = null;
            });
            m_findDialog = dlg;
            dlg.Show(true,
                new Action<string, bool, bool>(findText),
                new Action<string, string, bool, bool, bool>(replaceText));
        }

        public void HandleControlKey(Key key)
        {
            // Only handle keyboard input when a control in the grid has focus.  This is mainly a fix for
            // WI 85060, but this fix also ensures the buttons in the footer are active.
            if (Keyboard.FocusedElement.GetType() != typeof(GridViewCell)
                && EmployeeGridColumnManager.Selector.SelectedColumns.Count == 0
                && CoveredIndividualGridColumnManager.Selector.SelectedColumns.Count == 0)
            {
                return;
            }

            // C, V and X go to Copy, Paste and Cut; any other key is ignored here.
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
                default:
                    break;
            }
        }

        /// <summary>
        /// Right-clicking a row number selects that row's employee, reached by walking from the
        /// presenter to its cell and row.
        /// </summary>
        private void EmployeeRowContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            RowNumberPresenter presenter = (RowNumberPresenter)((ContextMenu)sender).PlacementTarget;
            GridViewCell cell = (GridViewCell)presenter.Parent;
            RadRowItem rowItem = cell.ParentRow;
            EmployeeViewModel employeeVm = (EmployeeViewModel)rowItem.Item;
            setSelectedEmployee(employeeVm);
        }

        private void EmployeeRowCut_Click(object sender, RoutedEventArgs e)
        {
            employeeRowCut();
        }

        /// <summary>
        /// Copies the selected row, then clears its covered individuals and its data; a deleted row
        /// is left alone. A row must be selected.
        /// </summary>
        private void employeeRowCut()
        {
            Employee employee = convert(((EmployeeViewModel)employeesGrid.SelectedItem).Employee);
            if (employee == null)
                return;

            if (employee.AcdStatus == AcdStatus.Deleted)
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
        /// Builds one line with the value of every column after the first, each followed by a tab
        /// and with nulls written as empty. Two such columns holding A and null give A, a tab, then
        /// a second tab.
        /// </summary>
        private void employeeRowCopy()
        {
            Entity employee = ((EmployeeViewModel)employeesGrid.SelectedItem).Entity;
            if (employee == null)
                return;

            StringBuilder sb = new StringBuilder();
            // isFirst turns true after the first column is passed over, so the loop skips exactly
            // that one column.
            bool isFirst = false;
            foreach (Telerik.Windows.Controls.GridViewColumn column in employeesGrid.Columns)
            {
                if (!isFirst)
                {
                    isFirst = true;
                    continue;
                }

                string path = RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)column);
                object value = employee.Get(path);
                if (value == null)
                    value = "";
                sb.Append(value);
                sb.Append("\t");
            }
            Clipboard.SetDataObject(sb.ToString());
        }

        private void EmployeeRowPaste_Click(object sender, RoutedEventArgs e)
        {
            employeeRowPaste();
        }

        /// <summary>
        /// Splits the clipboard on tabs and writes the values in order into the columns after the
        /// first, stopping when the values run out. Values beyond the last column are ignored,
        /// which takes care of the trailing tab that employeeRowCopy writes. Deleted rows are not
        /// changed.
        /// </summary>
        private void employeeRowPaste()
        {
            Entity employee = ((EmployeeViewModel)employeesGrid.SelectedItem).Entity;
            if (employee == null)
                return;
            if (employee.AcdStatus == AcdStatus.Deleted)
                return;

            List<string> pasteValues = Clipboard.GetText().Split("\t".ToCharArray()).ToList();
            if (pasteValues.Count == 0)
                return;

            int index = 0;
            bool isFirst = false;
            foreach (Telerik.Windows.Controls.GridViewColumn column in employeesGrid.Columns)
            {
                if (!isFirst)
                {
                    isFirst = true;
                    continue;
                }

                if (index >= pasteValues.Count)
                    break;

                string path = RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)column);
                employee.Set(path, pasteValues[index++]);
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
        /// Modifies either employees or covered individuals
        /// </summary>
        public void Cut()
        {
            // The first non-empty selection wins: selected employee columns, then selected covered
            // individual columns, then selected covered individual rows. With none of these,
            // nothing happens.
            if (EmployeeGridColumnManager.Selector.SelectedColumns.Count > 0)
                employeeColumnCut();
            else if (CoveredIndividualGridColumnManager.Selector.SelectedColumns.Count > 0)
                coveredIndividualColumnCut();
            else if (coveredIndividualsGrid.SelectedItems.Count > 0)
                coveredIndividualRowCut();
        }

        /// <summary>
        /// Modifies either employees or covered individuals
        /// </summary>
        public void Copy()
        {
            // Same order of precedence as Cut.
            if (EmployeeGridColumnManager.Selector.SelectedColumns.Count > 0)
                employeeColumnCopy();
            else if (CoveredIndividualGridColumnManager.Selector.SelectedColumns.Count > 0)
                coveredIndividualColumnCopy();
            else if (coveredIndividualsGrid.SelectedItems.Count > 0)
                coveredIndividualRowCopy();
        }

        /// <summary>
        /// Modifies either employees or covered individuals
        /// </summary>
        public void Paste()
        {
            // Same order of precedence as Cut.
            if (EmployeeGridColumnManager.Selector.SelectedColumns.Count > 0)
                employeeColumnPaste();
            else if (CoveredIndividualGridColumnManager.Selector.SelectedColumns.Count > 0)
                coveredIndividualColumnPaste();
            else if (coveredIndividualsGrid.SelectedItems.Count > 0)
                coveredIndividualRowPaste();
        }

        public void Find()
        {
            // Find, find-and-replace and sort act only on a selected employee column.
            if (EmployeeGridColumnManager.Selector.SelectedColumns.Count > 0)
                columnFind();
        }

        public void FindAndReplace()
        {
            if (EmployeeGridColumnManager.Selector.SelectedColumns.Count > 0)
                columnFindAndReplace();
        }

        public void Sort()
        {
            if (EmployeeGridColumnManager.Selector.SelectedColumns.Count > 0)
                employeeColumnSort();
        }

        public void ImportCsvFile()
        {
            // The column path is read after the file is chosen, inside the try, so with no column
            // selected the lookup fails and is reported as an import error.
            columnImportCsvFile();
        }

        private void CoveredIndividualColumnCopy_Click(object sender, RoutedEventArgs e)
        {
            coveredIndividualColumnCopy();
        }

        /// <summary>
        /// Like the employee column copy, but it also skips rows where the field is disabled, so
        /// the lines match the rows coveredIndividualColumnPaste fills.
        /// </summary>
        private void coveredIndividualColumnCopy()
        {
            string propertyPath = RadGridViewUtility.GetColumnPath(CoveredIndividualGridColumnManager.Selector.SelectedColumns[0]);
            RadGridView grid = (RadGridView)CoveredIndividualGridColumnManager.Selector.SelectedColumns[0].DataControl;
            StringBuilder sb = new StringBuilder();
            foreach (CoveredIndividualViewModel vm in grid.Items)
            {
                if (vm.Entity.GetIsDisabledField(propertyPath) || vm.Entity.AcdStatus == AcdStatus.Deleted)
                    continue;
                sb.AppendLine(Convert.ToString(vm.Entity.Get(propertyPath)));
            }
            Clipboard.SetDataObject(sb.ToString());
        }

        private void CoveredIndividualColumnPaste_Click(object sender, RoutedEventArgs e)
        {
            coveredIndividualColumnPaste();
        }

        /// <summary>
        /// Fills the eligible rows, those neither disabled for the field nor deleted, with
        /// clipboard lines in order. It revalidates each row, then the employee, then resets the
        /// employee's covered individual error flag. With three eligible rows, clipboard a\nb\n
        /// gives the lines a, b and empty, so the rows get a, b and empty; clipboard a\nb alone is
        /// refused.
        /// </summary>
        private void coveredIndividualColumnPaste()
        {
            string propertyPath = RadGridViewUtility.GetColumnPath(CoveredIndividualGridColumnManager.Selector.SelectedColumns[0]);
            RadGridView grid = (RadGridView)CoveredIndividualGridColumnManager.Selector.SelectedColumns[0].DataControl;

            List<string> pasteValues = Clipboard.GetText().Replace("\r", "").Split("\n".ToCharArray()).ToList();
            if (pasteValues.Count == 0)
                return;

            // Refuses to paste when the clipboard has fewer lines than the rows filled below. Text
            // copied with a trailing newline gives one extra empty line, which counts toward this
            // total.
            if (pasteValues.Count < grid.Items.OfType<CoveredIndividualViewModel>().Where(ci => !ci.Entity.GetIsDisabledField(propertyPath) && ci.Entity.AcdStatus != AcdStatus.Deleted).Count())
            {
                MsgBox.Show("The clipboard contains fewer items than the grid.  Unable to paste.", "Paste Clipboard", MsgBoxBtn.OK, MsgBoxImg.Hand);
                return;
            }

            int index = 0;
            foreach (CoveredIndividualViewModel vm in grid.Items)
            {
                if (!vm.Entity.GetIsDisabledField(propertyPath) && vm.Entity.AcdStatus != AcdStatus.Deleted)
                {
                    vm.Entity.Set(propertyPath, pasteValues[index++]);
                    ValidationManager.Instance.ValidateCoveredIndividualData(WindowVm.CompanyVm.Company, WindowVm.SelectedEmployee.Employee, vm.CoveredIndividual);
                }
            }

            ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);
            EmployeeUiShared.ResetSelectedEmployeeHasCoveredIndividualErrors();
        }

        private void CoveredIndividualRowCut_Click(object sender, RoutedEventArgs e)
        {
            coveredIndividualRowCut();
        }

        /// <summary>
        /// Copies the selected rows, then blanks every field after the first column that is not
        /// disabled, on each selected row.
        /// </summary>
        private void coveredIndividualRowCut()
        {
            if (coveredIndividualsGrid.SelectedItems.Count == 0)
                return;

            coveredIndividualRowCopy();

            foreach (CoveredIndividualViewModel vm in coveredIndividualsGrid.SelectedItems)
            {
                bool isFirst = false;
                foreach (Telerik.Windows.Controls.GridViewColumn column in coveredIndividualsGrid.Columns)
                {
                    if (!isFirst)
                    {
                        isFirst = true;
                        continue;
                    }

                    string path = RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)column);
                    if (!vm.Entity.GetIsDisabledField(path))
                        vm.Entity.Set(path, "");
                }
            }
        }

        private void CoveredIndividualRowCopy_Click(object sender, RoutedEventArgs e)
        {
            coveredIndividualRowCopy();
        }

        /// <summary>
        /// Walks Items rather than SelectedItems, so rows come out in grid order. Each selected row
        /// becomes a line of values from every column but the first, each followed by a tab, and
        /// the line ends in \n.
        /// </summary>
        private void coveredIndividualRowCopy()
        {
            StringBuilder sb = new StringBuilder();

            foreach (CoveredIndividualViewModel vm in coveredIndividualsGrid.Items)
            {
                if (!coveredIndividualsGrid.SelectedItems.Contains(vm))
                    continue;

                bool isFirst = false;
                foreach (Telerik.Windows.Controls.GridViewColumn column in coveredIndividualsGrid.Columns)
                {
                    if (!isFirst)
                    {
                        isFirst = true;
                        continue;
                    }

                    string path = RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)column);
                    object value = vm.Entity.Get(path);
                    if (value == null)
                        value = "";
                    sb.Append(value);
                    sb.Append("\t");
                }
                sb.Append("\n");
            }
            Clipboard.SetDataObject(sb.ToString());
        }

        private void CoveredIndividualRowPaste_Click(object sender, RoutedEventArgs e)
        {
            coveredIndividualRowPaste();
        }

        private void coveredIndividualRowPaste()
        {
            // Carriage returns are removed before splitting, so Windows line endings leave no \r
            // at the end of a line.
            List<string> tempPasteValues = Clipboard.GetText().Replace("\r", "").Split("\n".ToCharArray()).ToList();
            if (tempPasteValues.Count == 0)
                return;
            string tempFirst = tempPasteValues[0];
            if (tempFirst.Trim() == "")
                return;

            // Only the first clipboard line is used, pasted into the selected row, which must
            // exist; a blank first line or a deleted target row aborts.
            CoveredIndividualViewModel vm = (CoveredIndividualViewModel)coveredIndividualsGrid.SelectedItem;
            if (vm.Entity.AcdStatus == AcdStatus.Deleted)
                return;

            List<string> pasteValues = tempFirst.Split("\t".ToCharArray()).ToList();
            if (pasteValues.Count == 0)
                return;

            int index = 0;
            bool isFirst = false;
            foreach (Telerik.Windows.Controls.GridViewColumn column in coveredIndividualsGrid.Columns)
            {
                if (!isFirst)
                {
                    isFirst = true;
                    continue;
                }

                if (index >= pasteValues.Count)
                    break;

                string path = RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)column);
                // A disabled field still uses up its value but is not written, so the values stay
                // lined up with the columns that coveredIndividualRowCopy wrote them from.
                string pasteValue = pasteValues[index++];
                if (!vm.Entity.GetIsDisabledField(path))
                    vm.Entity.Set(path, pasteValue);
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
        /// The row is selected only if it is not already among the selected rows, so a multi-row
        /// selection survives for the menu's cut and copy.
        /// </summary>
        private void CoveredIndividualRowContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            RowNumberPresenter presenter = (RowNumberPresenter)((ContextMenu)sender).PlacementTarget;
            GridViewCell cell = (GridViewCell)presenter.Parent;
            RadRowItem rowItem = cell.ParentRow;
            CoveredIndividualViewModel vm = (CoveredIndividualViewModel)rowItem.Item;

            if (!coveredIndividualsGrid.SelectedItems.Contains(vm))
                coveredIndividualsGrid.SelectedItem = vm;

            CoveredIndividual ci = convert(vm.CoveredIndividual);
            Employee employee = convert(WindowVm.SelectedEmployee.Employee);
        }

        private void CoveredIndividualColumnCut_Click(object sender, RoutedEventArgs e)
        {
            coveredIndividualColumnCut();
        }

        /// <summary>
        /// Copies, then blanks the column on every row that is neither deleted nor flagged
        /// IsEmployee. Each row is revalidated, then the employee, then the error flag is reset.
        /// </summary>
        private void coveredIndividualColumnCut()
        {
            coveredIndividualColumnCopy();

            string propertyPath = RadGridViewUtility.GetColumnPath(CoveredIndividualGridColumnManager.Selector.SelectedColumns[0]);
            foreach (CoveredIndividualViewModel vm in ((RadGridView)CoveredIndividualGridColumnManager.Selector.SelectedColumns[0].DataControl).Items)
            {
                if (!((AcaSupport.F1095B.Y2023.CoveredIndividual)vm.Entity).IsEmployee &&
                    vm.Entity.AcdStatus != AcdStatus.Deleted)
                {
                    vm.Entity.Set(propertyPath, "");
                    ValidationManager.Instance.ValidateCoveredIndividualData(WindowVm.CompanyVm.Company, WindowVm.SelectedEmployee.Employee, vm.CoveredIndividual);
                }
            }

            ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);
            EmployeeUiShared.ResetSelectedEmployeeHasCoveredIndividualErrors();
        }

        private void CoveredIndividualHeader_Click(object sender, MouseButtonEventArgs e)
        {
            CoveredIndividualGridColumnManager.OnColumnHeaderClick((GridViewHeaderCell)((Label)sender).Parent);
        }

        /// <summary>
        /// Mirrors the employee handler for the covered individuals grid. It clears the column
        /// selection, syncretizes and revalidates the row being left together with the employee,
        /// and moves WindowVm.SelectedCoveredIndividual to the new row.
        /// </summary>
        private void CoveredIndividualsGrid_SelectedCellsChanged(object sender, GridViewSelectedCellsChangedEventArgs e)
        {
            // If we're resetting the covered individual selection, then don't validate.  When we clear the selection,
            // we wind up seeing this event twice; once with a selected covered individual being removed, and once with
            // null.  When the last covered individual is removed, we do not want to run validation on a null covered individual.
            if (CoveredIndividualGridColumnManager.Selector.IsSelectingColumn)
                return;

            if (m_isResettingSelectionUnit)
                return;

            if (m_isResettingSelectedCoveredIndividual)
                return;

            CoveredIndividualGridColumnManager.Selector.SelectedColumns.Clear();

            CoveredIndividualViewModel selectedCoveredIndividual = null;
            CoveredIndividualViewModel deselectedCoveredIndividual = null;

            if (e.RemovedCells.Count > 0 && e.RemovedCells[0] != null)
                deselectedCoveredIndividual = (CoveredIndividualViewModel)e.RemovedCells[0].Item;
            if (e.AddedCells.Count > 0)
                selectedCoveredIndividual = (CoveredIndividualViewModel)e.AddedCells[0].Item;

            if (deselectedCoveredIndividual != null
                && WindowVm.CoveredIndividuals.Contains(deselectedCoveredIndividual)
                && selectedCoveredIndividual != deselectedCoveredIndividual
                && deselectedCoveredIndividual != m_previouslySelectedCoveredIndividual)
            {
                EntityDefManager.Instance.RunSyncretizeHandlers(deselectedCoveredIndividual.CoveredIndividual);
                ValidationManager.Instance.ValidateCoveredIndividualData(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee, deselectedCoveredIndividual.CoveredIndividual);
                ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);
            }

            m_previouslySelectedCoveredIndividual = deselectedCoveredIndividual;
            m_isResettingSelectedCoveredIndividual = true;

            if (!setToRowSelectionMode2())
                WindowVm.SelectedCoveredIndividual = null;
            WindowVm.SelectedCoveredIndividual = selectedCoveredIndividual;

            m_isResettingSelectedCoveredIndividual = false;
        }

        /// <summary>
        /// Puts the covered individuals grid back in full-row selection, in Extended mode so
        /// several rows can be chosen for row cut and copy, with m_isResettingSelectionUnit set
        /// around the change.
        /// </summary>
        private bool setToRowSelectionMode2()
        {
            bool ret = true;
            if (coveredIndividualsGrid.SelectionUnit != GridViewSelectionUnit.FullRow
                || coveredIndividualsGrid.SelectionMode != SelectionMode.Single)
            {
                m_isResettingSelectionUnit = true;
                coveredIndividualsGrid.SelectionUnit = GridViewSelectionUnit.FullRow;
                coveredIndividualsGrid.SelectionMode = SelectionMode.Extended;
                m_isResettingSelectionUnit = false;
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Selects the header's column if it is not already selected. The select/deselect-all item
        /// shows only when there are covered individuals and the first one's value for this column
        /// is a bool; CoveredIndividualColumnSelectDeselectAll relies on both.
        /// </summary>
        private void CoveredIndividualColumnContextMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            Label label = (Label)sender;

            GridViewBoundColumnBase dataColumn = ((GridViewHeaderCell)label.Parent).DataColumn;
            if (!CoveredIndividualGridColumnManager.Selector.SelectedColumns.Contains(dataColumn))
                CoveredIndividualGridColumnManager.OnColumnHeaderClick((GridViewHeaderCell)label.Parent);

            MenuItem menuItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(
                label.ContextMenu, "coveredIndividualSelectDeselectMenuItem");
            
            if (WindowVm.CoveredIndividuals.Count == 0)
            {
                menuItem.Visibility = Visibility.Collapsed;
                return;
            }

            string propertyPath = RadGridViewUtility.GetColumnPath(dataColumn);
            // Only the first row's value is inspected to decide whether the column holds bools.
            object columnValue = WindowVm.CoveredIndividuals[0].Entity.Get(propertyPath);
            if (columnValue == null || columnValue.GetType() != typeof(bool))
            {
                menuItem.Visibility = Visibility.Collapsed;
                return;
            }
            menuItem.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Every navigation button needs a current selection and does nothing without one; Prev and
        /// Next stop at the ends rather than wrapping.
        /// </summary>
        private void FirstEmployeeButton_Click(object sender, RoutedEventArgs e)
        {
            if (WindowVm.SelectedEmployee == null || WindowVm.Employees.Count == 0)
                return;

            WindowVm.SelectedEmployee = WindowVm.Employees[0];
            employeesGrid.ScrollIntoView(WindowVm.SelectedEmployee);
        }

        private void PrevEmployeeButton_Click(object sender, RoutedEventArgs e)
        {
            if (WindowVm.SelectedEmployee == null || WindowVm.Employees.Count == 0)
                return;

            int index = WindowVm.Employees.IndexOf(WindowVm.SelectedEmployee);
            if (index == 0)
                return;

            WindowVm.SelectedEmployee = WindowVm.Employees[index - 1];
            employeesGrid.ScrollIntoView(WindowVm.SelectedEmployee);
        }

        private void NextEmployeeButton_Click(object sender, RoutedEventArgs e)
        {
            if (WindowVm.SelectedEmployee == null || WindowVm.Employees.Count == 0)
                return;

            int index = WindowVm.Employees.IndexOf(WindowVm.SelectedEmployee);
            if (index == (WindowVm.Employees.Count - 1))
                return;

            WindowVm.SelectedEmployee = WindowVm.Employees[index + 1];
            employeesGrid.ScrollIntoView(WindowVm.SelectedEmployee);
        }

        private void LastEmployeeButton_Click(object sender, RoutedEventArgs e)
        {
            if (WindowVm.SelectedEmployee == null || WindowVm.Employees.Count == 0)
                return;

            WindowVm.SelectedEmployee = WindowVm.Employees[WindowVm.Employees.Count - 1];
            employeesGrid.ScrollIntoView(WindowVm.SelectedEmployee);
        }

        private void grid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Only select all, copy, paste, cut and undo shortcuts are passed on to the grid.
            if ((Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.Control)
                return;

            // Keys pressed without Ctrl are never blocked here.
            switch (e.Key)
            {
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

        /// <summary>
        /// Prepares any cell entering edit. Rows marked Deleted never enter edit mode, and a cell
        /// counts as an error cell when its background is the same object as either error brush
        /// resource. Each preparer returns at once when the editing element is not its control
        /// type, so at most one does any work.
        /// </summary>
        private void grid_PreparingCellForEdit(object sender, GridViewPreparingCellForEditEventArgs e)
        {
            bool isErrCell = false;
            GridViewCell parent = e.EditingElement.ParentOfType<GridViewCell>();
            System.Windows.Media.Brush background = null;
            if (parent != null)
            {
                if (((EntityViewModel)parent.DataContext).Entity.AcdStatus == AcdStatus.Deleted)
                {
                    e.Cancel = true;
                    parent.IsInEditMode = false;
                    return;
                }
                background = parent.Background;
            }

            // Brush has no == overload, so this is a reference comparison: a brush of the same
            // colour that is a different object does not count.
            isErrCell = background != null
                && (background == TryFindResource("ErrorBackgroundBrush") || background == TryFindResource("HighlightedErrorBackgroundBrush"));

            e.EditingElement.SnapsToDevicePixels = true;
            _prepareCheckBoxCell(e, e.EditingElement as CheckBox, parent, isErrCell);
            _prepareTextBoxCell(e, e.EditingElement as TextBox, parent, isErrCell);
            _prepareComboBoxCell(e, e.EditingElement as ComboBox, parent, isErrCell);
        }

        /// <summary>
        /// A check box edit starts only from a pointer over the box, tested with a slight negative
        /// right inset; otherwise the edit is cancelled. On error cells, a deferred check toggles
        /// the box if the click did not, writes the value back through the binding and forces a
        /// property change for the column. D1 and X keys also toggle, and checking the box
        /// revalidates the employee or covered individual of that grid.
        /// </summary>
        private void _prepareCheckBoxCell(GridViewPreparingCellForEditEventArgs e, CheckBox checkBox, GridViewCell parent, bool isErrCell)
        {
            if (checkBox == null)
                return;

            checkBox.DataContext = parent.DataContext;
            checkBox.Margin = new Thickness(1.2, 0, 0, 0);
            checkBox.Width = 14.4;
            checkBox.HorizontalAlignment = HorizontalAlignment.Center;
            checkBox.VerticalAlignment = VerticalAlignment.Stretch;

            bool isMouseOver = WpfExtensions.GetIsMouseOverElement(checkBox, new Thickness(0, 0, -0.4, 0), null);
            if (isErrCell)
            {
                // Captured now and compared after rendering to tell whether the click toggled the
                // box.
                bool oldValue = checkBox.IsChecked.Value;
                Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() =>
                {
                    // Toggle the value if the click did not get through to the check box.
                    if (isMouseOver && checkBox.IsChecked == oldValue)
                    {
                        checkBox.IsChecked = !checkBox.IsChecked.Value;
                        BindingExpression bindingExpression = checkBox.GetBindingExpression(ToggleButton.IsCheckedProperty);
                        if (bindingExpression != null)
                            bindingExpression.UpdateSource();
                    }

                    ((EntityViewModel)e.Row.DataContext).Entity.FireForcePropertyChanged(
                        RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)parent.Column), checkBox.IsChecked);
                }));
            }

            if (!isMouseOver)
                e.Cancel = true;

            checkBox.KeyUp += new KeyEventHandler((s, e2) =>
            {
                if (e2.Key == Key.D1 || e2.Key == Key.X)
                    checkBox.IsChecked = !checkBox.IsChecked.Value;
            });
            // UpdateSourceTrigger.PropertyChanged pushes each toggle to the entity at once instead
            // of when the box loses focus.
            checkBox.SetBinding(ToggleButton.IsCheckedProperty, new Binding(((MyGridViewCheckBoxColumn)e.Column).DataMemberBinding.Path.Path)
            {
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });
            checkBox.Checked += new RoutedEventHandler((s2, e2) =>
            {
                if (e.Column.DataControl == employeesGrid)
                    validateSelectedEmployee();
                else
                    validateSelectedCoveredIndividual();
            });
        }

        /// <summary>
        /// On error cells, the current text is sent through FireForcePropertyChanged as editing
        /// starts. Columns formatted 0.00 are right-aligned, and leaving the box revalidates the
        /// employee or the selected covered individual.
        /// </summary>
        private void _prepareTextBoxCell(GridViewPreparingCellForEditEventArgs e, TextBox textBox, GridViewCell parent, bool isErrCell)
        {
            if (textBox == null)
                return;

            textBox.DataContext = parent.DataContext;
            if (isErrCell)
            {
                ((EntityViewModel)e.Row.DataContext).Entity.FireForcePropertyChanged(
                    RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)parent.Column), textBox.Text);
            }

            textBox.Padding = new Thickness(1, 4, 0, 0);
            textBox.TextAlignment = ((GridViewBoundColumnBase)e.Column).DataFormatString == "0.00" ? TextAlignment.Right : TextAlignment.Left;
            textBox.FontWeight = FontWeights.Normal;
            textBox.LostFocus += new RoutedEventHandler((s2, e2) =>
            {
                if (e.Column.DataControl == employeesGrid)
                    validateSelectedEmployee();
                else
                    validateSelectedCoveredIndividual();
            });
        }

        /// <summary>
        /// On error cells, the current selection is sent through FireForcePropertyChanged as
        /// editing starts, and each selection change revalidates the employee or the selected
        /// covered individual.
        /// </summary>
        private void _prepareComboBoxCell(GridViewPreparingCellForEditEventArgs e, ComboBox comboBox, GridViewCell parent, bool isErrCell)
        {
            if (comboBox == null)
                return;

            comboBox.DataContext = parent.DataContext;
            if (isErrCell)
            {
                ((EntityViewModel)e.Row.DataContext).Entity.FireForcePropertyChanged(
                    RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)parent.Column), comboBox.SelectedValue);
            }

            comboBox.Padding = new Thickness(8, 2, 0, 0);
            comboBox.FontWeight = FontWeights.Normal;
            comboBox.SelectionChanged += new SelectionChangedEventHandler((s2, e2) =>
            {
                if (e.Column.DataControl == employeesGrid)
                    validateSelectedEmployee();
                else
                    validateSelectedCoveredIndividual();
            });
        }

        /// <summary>
        /// Validates the selected covered individual and then its employee; an employee must be
        /// selected whenever a covered individual is. The error flag is reset even when no covered
        /// individual is selected.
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

        private void mainControl_Loaded(object sender, RoutedEventArgs e)
        {
            HelpIntegration.HookUiHelp(this, true);
        }

        #endregion

        #region Edit events

        /// <summary>
        /// Removal happens inside the dialog, against the document's company; this method only
        /// rebinds the grid afterwards.
        /// </summary>
        public void RemoveMultipleEmployees()
        {
            new RemoveMultipleEmployeesWindow() { Owner = PreparerWindow.Instance }.ShowDialog(m_acaDoc.Company);
            
            // This forces the employees to redraw.
            object savedContext = employeesGrid.DataContext;
            employeesGrid.DataContext = null;
            employeesGrid.DataContext = savedContext;
        }

        public void RemoveMultipleCoveredIndividuals()
        {
            // The dialog works on the selected employee, which must exist; covered individuals are
            // reset afterwards in every case.
            new RemoveMultipleCoveredIndividualsWindow() { Owner = PreparerWindow.Instance }
                .ShowDialog(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);

            EmployeeUiShared.ResetCoveredIndividuals(false);
        }

        private void CoveredIndividualRowDeleteMultiple_Click(object sender, RoutedEventArgs e)
        {
            new RemoveMultipleCoveredIndividualsWindow() { Owner = PreparerWindow.Instance }
                .ShowDialog(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);

            EmployeeUiShared.ResetCoveredIndividuals(false);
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
        /// one added is selected when focus moves to the SSN box.
        /// </summary>
        public void AddMultipleEmployees()
        {
            int count = 0;
            if (!new AddMultipleEmployeesWindow() { Owner = PreparerWindow.Instance }.ShowDialog(ref count))
                return;

            for (int i = 0; i < count; i++)
            {
                EmployeeViewModel employeeVm = addEmployee();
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
            EmployeeUiShared.SelectDeselectAll(RadGridViewUtility.GetColumnPath(EmployeeGridColumnManager.Selector.SelectedColumns[0]));
        }

        /// <summary>
        /// Selects the employee in both the grid and the window view model with the reset flag set.
        /// It then restores the flag's earlier value rather than false, so a call made during
        /// another reset does not end that reset early.
        /// </summary>
        private void setSelectedEmployee(EmployeeViewModel employeeVm)
        {
            bool oldIsResettingSelectedEmployee = m_isResettingSelectedEmployee;
            m_isResettingSelectedEmployee = true;
            employeesGrid.SelectedItem = employeeVm;
            WindowVm.SelectedEmployee = employeeVm;
            EmployeeUiShared.ResetCoveredIndividuals(false);
            m_isResettingSelectedEmployee = oldIsResettingSelectedEmployee;
        }

        private void EmployeeColumnSelectDeselectAll(object sender, RoutedEventArgs e)
        {
            EmployeeUiShared.SelectDeselectAll(RadGridViewUtility.GetColumnPath(EmployeeGridColumnManager.Selector.SelectedColumns[0]));
        }

        /// <summary>
        /// Sets the column on every covered individual to the opposite of the first one's value, so
        /// if the first is true all become false, even those already false. It revalidates each,
        /// then the employee, then the error flag. It needs at least one covered individual and a
        /// bool column, which the context menu check requires before showing the item.
        /// </summary>
        private void CoveredIndividualColumnSelectDeselectAll(object sender, RoutedEventArgs e)
        {
            string propertyPath = RadGridViewUtility.GetColumnPath(CoveredIndividualGridColumnManager.Selector.SelectedColumns[0]);
            object columnValue = WindowVm.CoveredIndividuals[0].Entity.Get(propertyPath);
            foreach (CoveredIndividualViewModel vm in WindowVm.CoveredIndividuals)
            {
                vm.Entity.Set(propertyPath, !(bool)columnValue);
                ValidationManager.Instance.ValidateCoveredIndividualData(PreparerWindow.Instance.Vm.CompanyVm.Company, PreparerWindow.Instance.Vm.SelectedEmployee.Employee, vm.CoveredIndividual);
            }
            validateSelectedEmployee();
            EmployeeUiShared.ResetSelectedEmployeeHasCoveredIndividualErrors();
        }

        #endregion

        #region Value formatting

        private void SsnTextbox_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox tb = (TextBox)sender;
            tb.Text = formatSsn(tb.Text);
            // The SSN is reformatted before the employee is revalidated.
            validateSelectedEmployee();
        }

        private void validateSelectedEmployee()
        {
            if (WindowVm.SelectedEmployee == null)
                return;
            ValidationManager.Instance.ValidateEmployeeData(WindowVm.CompanyVm.Company, WindowVm.SelectedEmployee.Employee);
        }

        #region Value formatter functions

        /// <summary>
        /// Trims the ends and strips dashes; nine digits are regrouped 3-2-4, so 123456789 with
        /// spaces around it gives 123-45-6789. Any other input is returned as typed, untrimmed.
        /// </summary>
        private string formatSsn(string ssn)
        {
            string strippedSsn = ssn.Trim().Replace("-", "");
            if (!Regex.IsMatch(strippedSsn, @"^[0-9]{9}$"))
                return ssn;

            strippedSsn = strippedSsn.Substring(0, 3) + "-" + strippedSsn.Substring(3, 2) + "-" + strippedSsn.Substring(5);
            return strippedSsn;
        }

        private void EmpShareTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox tb = (TextBox)sender;
            tb.Text = formatDollars(tb.Text);
            validateSelectedEmployee();
        }

        /// <summary>
        /// Truncates toward zero at two decimals by scaling by 100, truncating and multiplying by
        /// new Decimal(1, 0, 0, false, 2), which is 0.01. So 12.345 gives 12.34, -1.239 gives -1.23
        /// and 5 gives 5.00. Blank input becomes empty, and text that does not parse is returned
        /// trimmed.
        /// </summary>
        private string formatDollars(string text)
        {
            string dollarText = text.Trim();
            if (dollarText == "")
                return dollarText;

            decimal val = default(Decimal);
            if (!Decimal.TryParse(dollarText, out val))
                return dollarText;

            val = Decimal.Truncate(val * 100) * (new Decimal(1, 0, 0, false, 2));
            return val.ToString();
        }

        private void ZipCodeTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox tb = (TextBox)sender;
            tb.Text = formatZipCode(tb.Text);
            validateSelectedEmployee();
        }

        /// <summary>
        /// Accepts 5 to 9 digits once trimmed and stripped of dashes. Five digits are returned
        /// alone; longer runs get a dash after the fifth, so 123456789 gives 12345-6789 and 1234567
        /// gives 12345-67. Other input is returned as typed.
        /// </summary>
        private string formatZipCode(string zipCode)
        {
            string strippedZip = zipCode.Trim().Replace("-", "");
            if (!Regex.IsMatch(strippedZip, @"^[0-9]{5,9}$"))
                return zipCode;

            if (strippedZip.Length == 5)
                return strippedZip;
            return strippedZip.Substring(0, 5) + "-" + strippedZip.Substring(5);
        }

        #endregion

        /// <summary>
        /// The tooltip stays suppressed unless the cell's entity has an error for this column whose
        /// StepIndex is not beyond the current step and which has hover text; the first such
        /// error's HoverText is then shown. A single space is set as the tooltip when there is no
        /// entity or no such error.
        /// </summary>
        private void CoveredIndividualsGrid_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            // Suppress the tooltip to determine the item.
            e.Handled = true;

            FrameworkElement element = (FrameworkElement)sender;
            GridViewCell cell = (GridViewCell)element.TemplatedParent;
            EntityViewModel vm = (EntityViewModel)cell.DataContext;
            if (vm == null)
            {
                element.ToolTip = " ";
                return;
            }

            GridViewBoundColumnBase column = cell.DataColumn;
            string property = RadGridViewUtility.GetColumnPath(column);
            EntityValidationError error = vm.ValidationErrors.FirstOrDefault(err => err.PropertyName == property
                && !(err.StepIndex > PreparerWindow.Instance.Vm.CurrentStep.StepIndex));
            if (error == null)
            {
                element.ToolTip = " ";
                return;
            }

            if (!string.IsNullOrEmpty(error.HoverText))
            {
                e.Handled = false;
                element.ToolTip = error.HoverText;
            }
        }

        #endregion

        /// <summary>
        /// Clears the employee column selection. On the row flagged IsEmployee, it refuses edits to
        /// the Ssn, Dob, FirstName, MiddleName, LastName and Suffix columns.
        /// </summary>
        private void coveredIndividualsGrid_BeginningEdit(object sender, GridViewBeginningEditRoutedEventArgs e)
        {
            // Clear selected columns
            EmployeeGridColumnManager.Selector.SelectedColumns.Clear();

            // Cancel edit on set columns
            CoveredIndividualViewModel vm = (CoveredIndividualViewModel)((FrameworkElement)e.Cell).DataContext;
            if (convert(vm.CoveredIndividual).IsEmployee)
            {
                string columnName = RadGridViewUtility.GetColumnPath(e.Cell.DataColumn);
                switch (columnName)
                {
                    case "Ssn":
                    case "Dob":
                    case "FirstName":
                    case "MiddleName":
                    case "LastName":
                    case "Suffix":
                        e.Cancel = true;
                        break;
                }
            }
        }

        private void DefaultEmployeeTextbox_LostFocus(object sender, RoutedEventArgs e)
        {
            validateSelectedEmployee();
        }

        /// <summary>
        /// Revalidation is skipped while code is switching the selected employee.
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
        /// Dropdown lists held as dependency properties, so replacing a list in loadLists notifies
        /// any binding to it.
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

            public static DependencyProperty StatesProperty =
                DependencyProperty.Register("States", typeof(ObservableCollection<string>), typeof(ViewModel), null, null);

            public static readonly DependencyProperty PolicyOriginCodesProperty =
                DependencyProperty.Register("PolicyOriginCodes", typeof(ObservableCollection<string>), typeof(ViewModel));

            public static DependencyProperty CountryCodesProperty =
                DependencyProperty.Register("CountryCodes", typeof(ObservableCollection<string>), typeof(ViewModel), null, null);

            public static readonly DependencyProperty CoverageProvidersProperty =
                DependencyProperty.Register("CoverageProviders", typeof(ObservableCollection<string>), typeof(ViewModel));
        }

        /// <summary>
        /// Highlight sets chosen through the StepMode setter; SetStep selects every mode except
        /// CoverageProvider.
        /// </summary>
        public enum StepModes
        {
            ContactInfo = 0,
            PolicyOriginCode = 1,
            CoveredIndividuals = 2,
            ElectronicDelivery = 3,
            CoverageProvider = 4,
        }
    }
}
