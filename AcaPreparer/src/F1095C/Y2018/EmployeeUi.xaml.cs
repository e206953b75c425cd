using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Threading;
using AcaPreparer.Y2018;
using AcaSupport;
using AcaSupport.F1095C.Y2018;
using Microsoft.Win32;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using static AcaPreparer.PreparerWindow.ViewModel;
using AcaPreparer.F1095C.Y2023;
using CheckBox = System.Windows.Controls.CheckBox;
using ComboBox = System.Windows.Controls.ComboBox;
using ContextMenu = System.Windows.Controls.ContextMenu;
using DataGrid = Telerik.Windows.Controls.RadGridView;
using GridViewColumn = Telerik.Windows.Controls.GridViewColumn;
using Label = System.Windows.Controls.Label;
using MenuItem = System.Windows.Controls.MenuItem;
using Orientation = System.Windows.Controls.Orientation;
using Prototypes = AcaSupport.Prototypes;
using SelectionMode = System.Windows.Controls.SelectionMode;
using TabControl = System.Windows.Controls.TabControl;
using TextBox = System.Windows.Controls.TextBox;

namespace AcaPreparer.F1095C.Y2018 {
    public partial class EmployeeUi : IProcessStepUiNew, IEmployeeEditor {
        
        AcaDoc m_acaDoc;
       
        private Company GetCompany() { return (Company)WindowVm.CompanyVm.Company; }
        private Employee AsEmployee(Prototypes.Employee employee) { return (Employee)employee; }
        private CoveredIndividual AsCoveredIndividual(Prototypes.CoveredIndividual coveredIndividual) { return (CoveredIndividual)coveredIndividual; }
        public PreparerWindow.ViewModel WindowVm { get; set; }

        public class ViewModel : DependencyObject {
            public ObservableCollection<string> States {
                get { return (ObservableCollection<string>)GetValue(StatesProperty); }
                set { SetValue(StatesProperty, value); }
            }

            public static DependencyProperty StatesProperty = DependencyProperty.Register(
                "States",
                typeof(ObservableCollection<string>),
                typeof(ViewModel)
            );

            public ObservableCollection<string> CountryCodes {
                get { return (ObservableCollection<string>)GetValue(CountryCodesProperty); }
                set { SetValue(CountryCodesProperty, value); }
            }

            public static DependencyProperty CountryCodesProperty = DependencyProperty.Register(
                "CountryCodes",
                typeof(ObservableCollection<string>),
                typeof(ViewModel)
            );

            public ObservableCollection<string> OfferOfCoverageCodes {
                get { return (ObservableCollection<string>)GetValue(OfferOfCoverageCodesProperty); }
                set { SetValue(OfferOfCoverageCodesProperty, value); }
            }

            public static DependencyProperty OfferOfCoverageCodesProperty = DependencyProperty.Register(
                "OfferOfCoverageCodes",
                typeof(ObservableCollection<string>),
                typeof(ViewModel)
            );

            public static readonly DependencyProperty SafeHarborCodesProperty = DependencyProperty.Register(
                "SafeHarborCodes",
                typeof(ObservableCollection<string>),
                typeof(ViewModel)
            );

            public ObservableCollection<string> SafeHarborCodes {
                get { return (ObservableCollection<string>)GetValue(SafeHarborCodesProperty); }
                set { SetValue(SafeHarborCodesProperty, value); }
            }

            public static readonly DependencyProperty MonthsProperty = DependencyProperty.Register(
                "Months",
                typeof(ObservableCollection<string>),
                typeof(ViewModel)
            );

            public ObservableCollection<string> Months {
                get { return (ObservableCollection<string>)GetValue(MonthsProperty); }
                set { SetValue(MonthsProperty, value); }
            }

            public static readonly DependencyProperty MonthNumbersProperty = DependencyProperty.Register(
                "MonthNumbers",
                typeof(ObservableCollection<string>),
                typeof(ViewModel)
            );

            public ObservableCollection<string> MonthNumbers {
                get { return (ObservableCollection<string>)GetValue(MonthNumbersProperty); }
                set { SetValue(MonthNumbersProperty, value); }
            }
        }

        public enum StepModes {
            ContactInfo = 0,
            CoveredIndividuals = 1,
            ElectronicDelivery = 2,
            Coverage = 3,
        }

        public ViewModel Vm { get; set; }
        private static bool m_isResettingSelectedEmployee;

        private EmployeeUi.StepModes m_stepMode;
        private bool m_isResettingSelectionUnit;
        private List<EmployeeViewModel> m_selectedEmployees = new List<EmployeeViewModel>();
        public string MyGuid = Guid.NewGuid().ToString();
        private EmployeeViewModel m_previouslySelectedEmployee = null;
        private FindDialog m_findDialog;
        private GridViewBoundColumnBase m_lastSearchColumn;
        private Entity m_lastFoundEntity;
        private bool hasLoaded;
        private bool hookedUpCoveredIndividualsGridScrollBars;
        private bool leftGridScrollAtLeftmost = true;
        private bool coveredIndividualsGridScrollAtLeftmost = true;
        private bool m_isResettingSelectedCoveredIndividual;
        private CoveredIndividualViewModel m_previouslySelectedCoveredIndividual;
        private Dictionary<string, bool> m_employeeSortDirections = new Dictionary<string, bool>();
        private bool m_isLeftGridInEditMode;

        public EmployeeUi() {
            InitializeComponent();
            
            EmployeeGridColumnManager.LeftGrid = leftGrid;
            EmployeeGridColumnManager.RightGrid = rightGrid;
            EmployeeGridColumnManager.CoveredIndividualsColumn = coveredIndividualsColumn;
            EmployeeGridColumnManager.CoveredIndividualsGrid = coveredIndividualsGrid;

            CoveredIndividualGridColumnManager.Grid = coveredIndividualsGrid;
            CoveredIndividualGridColumnManager.EmployeeLeftGrid = leftGrid;
            CoveredIndividualGridColumnManager.EmployeeRightGrid = rightGrid;
        }

        public void Cleanup() {
            foreach (var employeeVm in WindowVm.Employees) {
                unsubscribeFromEvents(employeeVm);
            }
            // Handlers must be detached before DataContext is cleared, or the employee entities
            // keep this screen's shared handler alive.
            DataContext = null;
        }

        private void leftGrid_Loaded(object sender, RoutedEventArgs e) {
            GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[leftGrid] = false;
            GridViewSplitterManager.FixHeaderRowColumnSplitters(leftGrid, null);
            GridViewSplitterManager.CollapseAllRowColumnSplitterShadows(leftGrid);

            // Whichever of the two grids finishes loading last hooks up the shared scrollbars,
            // because both need templates for it to work.
            if (rightGrid.IsLoaded) {
                hookupLeftRightGridScrollbars();
            }

            IndeterminateLoadingWindow.HideLoading();
        }

        private void hookupLeftRightGridScrollbars() {
            var leftVertBar = leftGrid.ChildrenOfType<ScrollBar>().Where(
                b => b.Name == "PART_VerticalScrollBar"
            ).FirstOrDefault();

            if (leftVertBar != null) {
                leftVertBar.ValueChanged += new RoutedPropertyChangedEventHandler<double>(leftGrid_VerticalScrollBar_ValueChanged);
            }

            var rightVertBar = rightGrid.ChildrenOfType<ScrollBar>().Where(
                b => b.Name == "PART_VerticalScrollBar"
            ).FirstOrDefault();

            if (rightVertBar != null) {
                rightVertBar.ValueChanged += new RoutedPropertyChangedEventHandler<double>(rightGrid_VerticalScrollBar_ValueChanged);
            }

            var horzBar = leftGrid.ChildrenOfType<ScrollBar>().Where(
                b => b.Name == "PART_HorizontalScrollBar"
            ).FirstOrDefault();

            if (horzBar != null) {
                horzBar.ValueChanged += new RoutedPropertyChangedEventHandler<double>(leftGrid_HorizontalScrollBar_ValueChanged);
            }

            try {
                var leftGridMaxHeight = leftGrid.ChildrenOfType<GridViewRow>().Max(
                    x => x.ActualHeight
                );

                var rightGridMaxHeight = rightGrid.ChildrenOfType<GridViewRow>().Max(
                    x => x.ActualHeight
                );

                // Both grids use the taller of their tallest rows so the rows in the two
                // side-by-side grids stay aligned while scrolling in sync.
                var maxHeight = (leftGridMaxHeight >= rightGridMaxHeight) ? leftGridMaxHeight : rightGridMaxHeight;
                rightGrid.RowHeight = maxHeight;
                leftGrid.RowHeight = maxHeight;
            }
            catch {
                // can safely ignore exception thrown for a Max() on an empty enum.
            }

            Logger.Log("Initializing view mode...");
            StepMode = StepModes.ContactInfo;
        }

        private void coveredIndividualsGrid_Loaded(object sender, RoutedEventArgs e) {
            if (!hasLoaded) {
                GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[coveredIndividualsGrid] = false;
                GridViewSplitterManager.CollapseAllRowColumnSplitterShadows(coveredIndividualsGrid);
            }

            GridViewSplitterManager.FixHeaderRowColumnSplitters(coveredIndividualsGrid, null);

            // In this block we reconcile the AreSplitterShadowsVisibleForGrid value with what's actually hooked up on the grid.
            if (!GridViewSplitterManager.AreSplitterShadowsVisibleForGrid.ContainsKey(coveredIndividualsGrid)
                || !GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[coveredIndividualsGrid]) {
                GridViewSplitterManager.CollapseRowColumnSplitterShadows(coveredIndividualsGrid, null, true);
            }

            hasLoaded = true;
        }

        private void coveredIndividualsTab_Selected(object sender, RoutedEventArgs e) {
            // This is deferred to render priority so the tab content's template exists before
            // scrollbars are searched for.
            coveredIndividualsGrid.Dispatcher.BeginInvoke(
                DispatcherPriority.Render,
                new Action(
                    () => {
                        if (coveredIndividualsGrid.IsLoaded) {
                            hookupCoveredIndividualsGridScrollbars();

                            if (!hookedUpCoveredIndividualsGridScrollBars) {
                                var covIndGridScroller = coveredIndividualsGrid.ChildrenOfType<ScrollViewer>().FirstOrDefault();
                                if (covIndGridScroller != null) {
                                    covIndGridScroller.ScrollChanged += new ScrollChangedEventHandler(coveredIndividualsGrid_ScrollViewer_ScrollChanged);
                                }
                            }
                        }
                    }
                )
            );
        }

        private void coveredIndividualsGrid_ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e) {
            var viewer = sender as ScrollViewer;
            if (viewer == null) {
                return;
            }

            // Once the horizontal bar has been found, this handler detaches itself. Until then,
            // each scroll change retries the hookup.
            if (hookedUpCoveredIndividualsGridScrollBars) {
                // settled into final template
                viewer.ScrollChanged -= new ScrollChangedEventHandler(coveredIndividualsGrid_ScrollViewer_ScrollChanged);
            }

            if (viewer.ComputedHorizontalScrollBarVisibility == Visibility.Visible) {
                hookupCoveredIndividualsGridScrollbars();
            }
        }

        private void hookupCoveredIndividualsGridScrollbars() {
            var horzBar = coveredIndividualsGrid.ChildrenOfType<ScrollBar>().Where(
                b => b.Name == "PART_HorizontalScrollBar"
            ).FirstOrDefault();

            if (horzBar != null) {
                horzBar.ValueChanged += new RoutedPropertyChangedEventHandler<double>(coveredIndividualsGrid_HorizontalScrollBar_ValueChanged);
                hookedUpCoveredIndividualsGridScrollBars = true;
            }
        }

        /// <summary>
        /// Vertical scrolling is mirrored between the left and right grids so they act as one
        /// table.
        /// </summary>
        private void leftGrid_VerticalScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
            var rightScrollViewer = (ScrollViewer)rightGrid.ChildrenOfType<GridViewScrollViewer>().FirstOrDefault();
            rightScrollViewer.ScrollToVerticalOffset(e.NewValue);
        }

        private void rightGrid_VerticalScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
            var leftScrollViewer = (ScrollViewer)leftGrid.ChildrenOfType<GridViewScrollViewer>().FirstOrDefault();
            leftScrollViewer.ScrollToVerticalOffset(e.NewValue);
        }

        private void leftGrid_HorizontalScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
            // Splitter shadows switch only at the crossing of the leftmost position, with offset 1
            // or less counting as leftmost, so repeated scroll events do not toggle them.
            if (e.NewValue <= 1 && !leftGridScrollAtLeftmost) {
                GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[leftGrid] = false;
                GridViewSplitterManager.CollapseAllRowColumnSplitterShadows(leftGrid);
                leftGridScrollAtLeftmost = true;
                return;
            }
            if (e.NewValue > 1 && leftGridScrollAtLeftmost) {
                // left grid has just scrolled right, turn on collapsed splitter shadows
                GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[leftGrid] = true;
                GridViewSplitterManager.ShowAllRowColumnSplitterShadows(leftGrid);
                leftGridScrollAtLeftmost = false;
            }
        }

        private void coveredIndividualsGrid_HorizontalScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
            if (e.NewValue <= 1 && !coveredIndividualsGridScrollAtLeftmost) {
                GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[coveredIndividualsGrid] = false;
                GridViewSplitterManager.CollapseAllRowColumnSplitterShadows(coveredIndividualsGrid);
                coveredIndividualsGridScrollAtLeftmost = true;
                return;
            }
            if (e.NewValue > 1 && coveredIndividualsGridScrollAtLeftmost) {
                // grid has just scrolled right, turn on collapsed splitter shadows
                GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[coveredIndividualsGrid] = true;
                GridViewSplitterManager.ShowAllRowColumnSplitterShadows(coveredIndividualsGrid);
                coveredIndividualsGridScrollAtLeftmost = false;
            }
        }

        private void RemoveEmployeeMenuItem_Click(object sender, RoutedEventArgs e) { }

        private void AddEmployeeMenuItem_Click(object sender, RoutedEventArgs e) { }

        private void rightGrid_Loaded(object sender, RoutedEventArgs e) {
            if (leftGrid.IsLoaded) {
                hookupLeftRightGridScrollbars();
            }

            if (WindowVm.Employees.Count > 0) {
                setSelectedEmployee(WindowVm.Employees[0]);
            }
        }

        public void Init(AcaDoc acaDoc, PreparerWindow.ViewModel windowVm) {
            WindowVm = windowVm;
            WindowVm.IsSideBarCollapsed = false;
            WindowVm.IsMetaEditEnabled = false;
            WindowVm.IsColumnSelected = false;

            Vm = new ViewModel();
            DataContext = this;

            m_acaDoc = acaDoc;

            Logger.Log("Loading lists...");
            loadLists();

            Logger.Log("Preparing employees...");
            var employees = WindowVm.CompanyVm.Company.Employees;

            // The optional columns and entry fields show only when at least one employee has a
            // value for them, or when the company is flagged self-insured.
            sortByColumn.IsVisible = employees.Any(e => !string.IsNullOrEmpty(e.Get<string>("SortBy")));
            groupIdLabel.Visibility = sortByColumn.IsVisible ? Visibility.Visible : Visibility.Collapsed;
            groupIdTextbox.Visibility = sortByColumn.IsVisible ? Visibility.Visible : Visibility.Collapsed;

            employeeIdColumn.IsVisible = employees.Any(e => !string.IsNullOrEmpty(e.Get<string>("EmployeeId")));
            employeeIdLabel.Visibility = employeeIdColumn.IsVisible ? Visibility.Visible : Visibility.Collapsed;
            employeeIdTextbox.Visibility = employeeIdColumn.IsVisible ? Visibility.Visible : Visibility.Collapsed;

            var isCompanySelfInsured = WindowVm.CompanyVm.Company.Get<bool?>("IsSelfInsuredEmployer");
            selfInsuredColumn.IsVisible = isCompanySelfInsured.HasValue && isCompanySelfInsured.Value;
            selfInsuredCheckBox.Visibility = selfInsuredColumn.IsVisible ? Visibility.Visible : Visibility.Collapsed;
            
            WindowVm.Employees = new ObservableCollection<EmployeeViewModel>();
            WindowVm.CoveredIndividuals = new ObservableCollection<CoveredIndividualViewModel>();

            foreach (var employee in employees) {
                var employeeVm = new EmployeeViewModel() {
                    Employee = employee,
                    ValidationErrors = employee.PropertyValidationErrors,
                    HighlightedProperties = new ObservableCollection<string>(),
                    CoveredIndividualCount = employee.CoveredIndividuals.Count,
                    CoveredIndividualOriginalCount = employee.CoveredIndividuals.Count
                };

                // The covered-individual change flag is cleared after loading, so later edits are
                // the only thing that sets it.
                employeeVm.Employee.HaveCoveredIndividualsChanged = false;

                WindowVm.Employees.Add(employeeVm);
                subscribeToEvents(employeeVm);
            }

            if (employees.Count > 0) {
                setSelectedEmployee(WindowVm.Employees[0]);
                EmployeeUiShared.ResetCoveredIndividuals();
            }
            
            // DispatchTimer used here to display the dialog after the other dialogs for the step are showing.  If we use
            // other techniques (show during Init() or during rendering event, the dialog displays before the other steps.
            var timer = new DispatcherTimer() {
                Interval = new TimeSpan(100),
                IsEnabled = false
            };

            timer.Tick += new EventHandler((s, e) => {
                timer.Stop();

                // Covered individuals that are not deleted, on an employee who is not marked
                // self-insured, raise the alert. Accepting it marks every such employee
                // self-insured and revalidates them.
                if (WindowVm.Employees.Any(emp => !AsEmployee(emp.Employee).IsEmployerSponsoredSelfInsured &&
                        emp.Employee.CoveredIndividuals.Any(ci => ci.AcdStatus != AcdStatus.Deleted))) {
                    var alertWindow = new CoveredIndividualRejectionAlertWindow2() {
                        Owner = PreparerWindow.Instance
                    };

                    var result = alertWindow.ShowDialog();
                    if (result.HasValue && result.Value) {
                        foreach (var empvm in WindowVm.Employees) {
                            if (empvm.Employee.CoveredIndividuals.Any(ci => ci.AcdStatus != AcdStatus.Deleted)) {
                                AsEmployee(empvm.Employee).IsEmployerSponsoredSelfInsured = true;

                                EmployeeUiShared.ApplySpecialCoveredIndividualBehavior(empvm, true);
                                ValidationManager.Instance.ValidateEmployeeData(WindowVm.CompanyVm.Company, empvm.Employee);
                            }
                        }

                        EmployeeUiShared.ResetCoveredIndividuals();
                    }
                }
            });

            timer.Start();
        }

        public void InitUpdate(AcaDoc acaDoc, PreparerWindow.ViewModel windowVm) { }

        private void loadLists() {
            ListManager.Instance.CalculateLists(
                m_acaDoc.Company, true
            );
            Vm.OfferOfCoverageCodes = createDropdownListWithEmptySelection(ListManager.Instance.Lists["OfferOfCoverageCodes"]);
            Vm.SafeHarborCodes = createDropdownListWithEmptySelection(GlobalListManager.Instance.Lists["EmployeeSafeHarborCodes"]);
            Vm.CountryCodes = createDropdownListWithEmptySelection(GlobalListManager.Instance.Lists["CountryCodes"]);
            Vm.States = createDropdownListWithEmptySelection(GlobalListManager.Instance.Lists["States"]);
            Vm.MonthNumbers = createDropdownListWithEmptySelection(GlobalListManager.Instance.Lists["MonthNumbers"]);
        }

        private ObservableCollection<string> createDropdownListWithEmptySelection(ObservableCollection<string> items) {
            var listCopy = new List<string>();
            listCopy.AddRange(items);
            // An empty first entry lets a dropdown be cleared back to no value.
            listCopy.Insert(0, "");
            return new ObservableCollection<string>(listCopy);
        }

        private void subscribeToEvents(EmployeeViewModel employeeVm) {
            employeeVm.Employee.PropertyChanged += new PropertyChangedEventHandler(EmployeeUiShared.OnPropertyChanged);
        }

        private void unsubscribeFromEvents(EmployeeViewModel employeeVm) {
            employeeVm.Employee.PropertyChanged -= new PropertyChangedEventHandler(EmployeeUiShared.OnPropertyChanged);
        }

        public UserControl Control { get { return this; } }
            
        public void SetStep(ProcessStep step) {
            // As we go through the steps for employees (Contact info, dependents, delivery, coverage) we need to switch the UI and highlights.  SetStep
            // is crucial for this.

            if (step == ProcessStepFlow.EmployeeInfoContactInfoStep) {
                StepMode = StepModes.ContactInfo;
                tabControl.SelectedItem = employeeEntryTab;

                var selectedRow = leftGrid.SelectedItem;
                if (selectedRow != null) {
                    leftGrid.ScrollIntoView(selectedRow, ssnColumn);
                }
            }
            else if (step == ProcessStepFlow.EmployeeInfoCoveredIndividualsStep) {
                StepMode = StepModes.CoveredIndividuals;
                tabControl.SelectedItem = coveredIndividualsTab;

                var selectedRow = leftGrid.SelectedItem;
                if (selectedRow != null) {
                    leftGrid.ScrollIntoView(selectedRow, coveredIndividualsColumn);
                }
            }
            else if (step == ProcessStepFlow.EmployeeInfoElectronicDeliveryStep) {
                StepMode = StepModes.ElectronicDelivery;
                tabControl.SelectedItem = employeeEntryTab;

                var selectedRow = leftGrid.SelectedItem;
                if (selectedRow != null) {
                    leftGrid.ScrollIntoView(selectedRow, emailAddressColumn);
                }
            }
            else if (step == ProcessStepFlow.EmployeeInfoCoverageStep) {
                var oldStepMode = StepMode;

                StepMode = StepModes.Coverage;
                tabControl.SelectedItem = employeeEntryTab;

                // This check runs only when moving forward from the electronic delivery step into
                // coverage.
                if (oldStepMode == StepModes.ElectronicDelivery) {
                    var offerCodes = new List<string>() {
                        "1A", "1F", "1G", "1H", "1I"
                    };

                    var months = new List<string>() {
                        "AllYear", "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec"
                    };

                    // collect employees that have an emp share on an offer code that does not allow one
                    var employeesToCheck = new List<Tuple<Employee, string>>();
                    foreach (var emp in WindowVm.Employees) {
                        foreach (var month in months) {
                            var offer = emp.Employee.Get(month + "Offer");
                            if (offerCodes.Contains<object>((object)offer)) {
                                var hasEmpShare = false;

                                if (month == "AllYear") {
                                    foreach (var empShareMonth in months) {
                                        if (!string.IsNullOrEmpty(emp.Employee.Get<string>(empShareMonth + "EmpShare"))) {
                                            hasEmpShare = true;
                                            break;
                                        }
                                    }
                                }
                                else {
                                    hasEmpShare = !string.IsNullOrEmpty(emp.Employee.Get<string>(month + "EmpShare"));
                                }

                                if (hasEmpShare)
                                    employeesToCheck.Add(new Tuple<Employee, string>(AsEmployee(emp.Employee), month));
                            }
                        }
                    }

                    // show the alert (if any) and set the emp share accordingly upon close
                    if (employeesToCheck.Any()) {
                        var alertWindow = new EmployeeShareRejectionAlertWindow {
                            Owner = PreparerWindow.Instance
                        };

                        var result = alertWindow.ShowDialog();
                        // If the dialog closes without a result, Value throws.
                        if (result.Value) {
                            foreach (var empAc in employeesToCheck) {
                                if (empAc.Item2 == "AllYear") {
                                    foreach (var month in months) {
                                        empAc.Item1.Set(month + "EmpShare", "");
                                    }
                                }
                                else {
                                    empAc.Item1.Set(empAc.Item2 + "EmpShare", "");
                                }
                            }

                            // validate
                            foreach (var empAc in employeesToCheck.Select(ea => ea.Item1).Distinct())
                                ValidationManager.Instance.ValidateEmployeeData(WindowVm.CompanyVm.Company, empAc);
                        }
                    }
                }

                // hitting this step changes employees to reflect current covered individuals (but doesn't destroy corrections)
                EmployeeUiShared.ResetCoveredIndividuals();
            }
        }

        public void Validate() {
            ValidationManager.Instance.ValidateAllEmployees(m_acaDoc.Company);
            ValidationManager.Instance.ValidateCompanyData(m_acaDoc.Company);
        }

        private void runEmployeeSyncretize(Prototypes.Employee employee) {
            EntityDefManager.Instance.RunSyncretizeHandlers((Entity)employee);
        }

        public void SetFocus(EntityValidationError error) {
            var employee = WindowVm.Employees.Where(e => e.Employee.EntityId == error.EntityId).SingleOrDefault();
            if (employee == null)
                return;

            setToRowSelectionMode();

            WindowVm.SelectedEmployee = employee;

            // An empty property name selects the covered individuals tab without focusing a field.
            if (error.PropertyName == "") {
                tabControl.SelectedItem = coveredIndividualsTab;
                return;
            }

            var control = FindVisualChild.GetAllChildren(this).OfType<FrameworkElement>().Where(
                c => {
                    var tag = c.Tag;
                    if (tag == null)
                        return false;

                    // Tags are ";"-separated entries of the form "PROP|name". Only PROP entries
                    // are matched against the error's property, and an entry with no "|" throws on
                    // tokens[1].
                    foreach (var split in tag.ToString().Split(";".ToCharArray())) {
                        var tokens = split.Split("|".ToCharArray());
                        if (tokens.Length == 0)
                            return false;

                        if (tokens[0] != "PROP")
                            continue;

                        if (tokens[1] == error.PropertyName)
                            return true;
                    }

                    return false;
                }
            ).FirstOrDefault();

            if (control != null) {
                control.Focus();
            }

            if (error.EntityName == "Employee") {
                tabControl.SelectedItem = employeeEntryTab;
            }
            else {
                tabControl.SelectedItem = coveredIndividualsTab;
            }

            setFocusColumn(employee, error);
        }

        private void setFocusColumn(EmployeeViewModel employee, EntityValidationError error) {
            foreach (var column in leftGrid.Columns.OfType<GridViewBoundColumnBase>()) {
                if (column.GetColumnPath() == error.PropertyName) {
                    leftGrid.ScrollIntoView(employee, column);
                    return;
                }
            }

            foreach (var column in rightGrid.Columns.OfType<GridViewBoundColumnBase>()) {
                if (column.GetColumnPath() == error.PropertyName) {
                    rightGrid.ScrollIntoView(employee, column);
                    return;
                }
            }
        }

        private void AddCoveredIndividualLink_Click(object sender, RoutedEventArgs e) { AddCoveredIndividual(); }

        private void JumpToCompanyInfoLink_Click(object sender, RoutedEventArgs e) {
            WindowVm.ValidationErrors.Clear();
            PreparerWindow.Instance.Vm.CurrentStep = ProcessStepFlow.CompanyInfoStep;
        }

        private void AddCoveredIndividualMenuItem_Click(object sender, RoutedEventArgs e) { AddCoveredIndividual(); }

        public void AddEmployee() {
            finishAddEmployee(addEmployee());
        }

        public void AddExistingEmployee(Prototypes.Employee employee) {
            finishAddEmployee(addExistingEmployee((Employee)employee));
        }

        private void finishAddEmployee(EmployeeViewModel employeeVm) {
            leftGrid.ScrollIntoView(employeeVm);
            tabControl.SelectedItem = employeeEntryTab;
            ssnTextbox.Focus();
        }

        private EmployeeViewModel addEmployee() {
            var newEmployee = new Employee();

            // Default to country code of US, because it's the one they'll almost always want to choose anyway.
            if (string.IsNullOrEmpty(newEmployee.CountryCode))
                newEmployee.CountryCode = "US";

            return addExistingEmployee(newEmployee);
        }

        private EmployeeViewModel addExistingEmployee(Employee employee) {
            if (Entity.IsChangeTrackingEnabled) {
                employee.AcdStatus = AcdStatus.Added;
            }

            WindowVm.CompanyVm.Company.Employees.Add(employee);

            var employeeVm = new EmployeeViewModel() {
                Employee = employee,
                HighlightedProperties = new ObservableCollection<string>(),
                CoveredIndividualCount = employee.CoveredIndividuals.Count,
                ValidationErrors = employee.PropertyValidationErrors
            };

            subscribeToEvents(employeeVm);
            WindowVm.Employees.Add(employeeVm);
            WindowVm.SelectedEmployee = employeeVm;

            runEmployeeSyncretize(employeeVm.Employee);

            SessionEdits.AddEmployee((Entity)employeeVm.Employee);

            return employeeVm;
        }

        public void AddCoveredIndividual() {
            addCoveredIndividual();
        }

        private CoveredIndividualViewModel addCoveredIndividual() {
            var coveredIndividual = new CoveredIndividual();
            if (Entity.IsChangeTrackingEnabled) {
                coveredIndividual.AcdStatus = AcdStatus.Added;
            }

            WindowVm.SelectedEmployee.Employee.CoveredIndividuals.Add(coveredIndividual);

            var coveredIndividualVm = EmployeeUiShared.CreateCoveredIndividualVm(coveredIndividual);
            WindowVm.CoveredIndividuals.Add(coveredIndividualVm);
            WindowVm.SelectedCoveredIndividual = coveredIndividualVm;

            WindowVm.SelectedEmployee.CoveredIndividualCount += 1;
            WindowVm.HasCoveredIndividuals = true;

            ValidationManager.Instance.ValidateCoveredIndividualData(
                WindowVm.CompanyVm.Company, WindowVm.SelectedEmployee.Employee, coveredIndividual
            );

            ValidationManager.Instance.ValidateEmployeeData(
                m_acaDoc.Company, WindowVm.SelectedEmployee.Employee
            );

            return coveredIndividualVm;
        }

        public void RemoveSelectedEmployee() {
            if (WindowVm.SelectedEmployee == null)
                return;

            var selectedEmployee = WindowVm.SelectedEmployee;

            // In correction mode an already-filed employee cannot be removed. If the user
            // confirms, every monthly employee share is cleared and the all-year offer is set to
            // 1H instead, and the employee stays in the list.
            if (WindowVm.IsCorrectionMode && selectedEmployee.Entity.AcdStatus != AcdStatus.Added) {
                // show the denied corrections window, set the emp to Non-Full Year 1H

                var deniedWindow = new RemoveEmployeeDeniedCorrections();
                var result = deniedWindow.ShowDialog(PreparerWindow.Instance);
                if (result.Value) {
                    ((Employee)selectedEmployee.Entity).AllYearEmpShare = "";
                    ((Employee)selectedEmployee.Entity).JanEmpShare = "";
                    ((Employee)selectedEmployee.Entity).FebEmpShare = "";
                    ((Employee)selectedEmployee.Entity).MarEmpShare = "";
                    ((Employee)selectedEmployee.Entity).AprEmpShare = "";
                    ((Employee)selectedEmployee.Entity).MayEmpShare = "";
                    ((Employee)selectedEmployee.Entity).JunEmpShare = "";
                    ((Employee)selectedEmployee.Entity).JulEmpShare = "";
                    ((Employee)selectedEmployee.Entity).AugEmpShare = "";
                    ((Employee)selectedEmployee.Entity).SepEmpShare = "";
                    ((Employee)selectedEmployee.Entity).OctEmpShare = "";
                    ((Employee)selectedEmployee.Entity).NovEmpShare = "";
                    ((Employee)selectedEmployee.Entity).DecEmpShare = "";
                    ((Employee)selectedEmployee.Entity).AllYearOffer = "1H";
                }

                return;
            }


            EmployeeViewModel nextSelectedEmployee = null;

            leftGrid.CancelEdit();
            rightGrid.CancelEdit();

            // Under change tracking, a filed employee is marked for correction and stays selected,
            // not removed from the list.
            if (Entity.IsChangeTrackingEnabled && selectedEmployee.Employee.AcdStatus != AcdStatus.Added) {
                m_isResettingSelectedEmployee = true;
                EmployeeUiShared.RemoveEmployeeForCorrection(selectedEmployee.Employee);
                m_isResettingSelectedEmployee = false;

                nextSelectedEmployee = selectedEmployee;
            }
            else {
                var index = WindowVm.Employees.IndexOf(selectedEmployee);

                WindowVm.Employees.Remove(selectedEmployee);
                var employees = ((Prototypes.Company)GetCompany()).Employees;
                employees.Remove(selectedEmployee.Employee);

                // The same row position is kept after a removal. When the last row was removed the
                // previous row is selected, and when none remain the selection is left alone.
                if (index >= employees.Count)
                    index--;

                if (index >= 0) {
                    nextSelectedEmployee = WindowVm.Employees[index];
                }
                else {
                    nextSelectedEmployee = null;
                }
            }

            // remove the employee from the session and also remove any related validation errors from the summary page
            AggregatedSummaryValidationErrors.Instance.RemoveAll(e => e.EntityId == selectedEmployee.Entity.EntityId);
            SessionEdits.RemoveEmployee((Entity)selectedEmployee.Employee);

            EmployeeUiShared.ResetCoveredIndividuals();

            if (nextSelectedEmployee != null) {
                //select the next employee at the same row as the employee we removed (wherever that was possible)
                WindowVm.SelectedEmployee = nextSelectedEmployee;
            }
        }

        public void RemoveSelectedCoveredIndividual() {
            if (WindowVm.SelectedCoveredIndividual == null
                || WindowVm.SelectedCoveredIndividual.CoveredIndividual.AcdStatus == AcdStatus.Deleted
                || WindowVm.SelectedCoveredIndividual.CoveredIndividual.AcdStatus == AcdStatus.Merged) {
                return;
            }

            var selectedIndividual = WindowVm.SelectedCoveredIndividual;

            // remove the covered individual from the session and also remove any related validation errors from the summary page
            AggregatedSummaryValidationErrors.Instance.RemoveAll(e => e.EntityId == selectedIndividual.Entity.EntityId);
            CoveredIndividualViewModel nextSelectedCoveredIndividual = null;

            coveredIndividualsGrid.CancelEdit();

            // This is the position among visible rows only, with deleted and merged rows excluded.
            // It is computed before removal so the row now at that position can be selected next.
            var selectedIndividualIndex = WindowVm.CoveredIndividuals.Where(
                    i => i.CoveredIndividual.AcdStatus != AcdStatus.Deleted &&
                            i.CoveredIndividual.AcdStatus != AcdStatus.Merged
                )
                .FindIndex(i => i == selectedIndividual);

            if (Entity.IsChangeTrackingEnabled && selectedIndividual.CoveredIndividual.AcdStatus != AcdStatus.Added) {
                EmployeeUiShared.RemoveCoveredIndividualForCorrection(selectedIndividual.CoveredIndividual);
                nextSelectedCoveredIndividual = selectedIndividual;
            }
            else {
                WindowVm.SelectedCoveredIndividual = null;
                WindowVm.CoveredIndividuals.Remove(selectedIndividual);
                AsEmployee(WindowVm.SelectedEmployee.Employee).CoveredIndividuals.Remove(selectedIndividual.CoveredIndividual);

                WindowVm.SelectedEmployee.CoveredIndividualCount -= 1;
                if (WindowVm.SelectedEmployee.CoveredIndividualCount == 0) {
                    WindowVm.HasCoveredIndividuals = false;
                }

                if (selectedIndividualIndex < WindowVm.CoveredIndividuals.Count) {
                    nextSelectedCoveredIndividual = WindowVm.CoveredIndividuals[selectedIndividualIndex];
                }
                else if (WindowVm.CoveredIndividuals.Count > 0) {
                    nextSelectedCoveredIndividual = WindowVm.CoveredIndividuals[WindowVm.CoveredIndividuals.Count - 1];
                }
            }

            var coveredIndividuals = WindowVm.CoveredIndividuals.Where(
                    i => i.CoveredIndividual.AcdStatus != AcdStatus.Deleted &&
                            i.CoveredIndividual.AcdStatus != AcdStatus.Merged
                )
                .ToList();
            
            var coveredIndividualCount = coveredIndividuals.Count();
            // The next row is picked again from the visible list. This overrides the choice made
            // above from the full list, which still contains deleted and merged rows.
            if (selectedIndividualIndex > -1 && selectedIndividualIndex < coveredIndividualCount) {
                nextSelectedCoveredIndividual = coveredIndividuals.ElementAt(selectedIndividualIndex);
            }
            else if (coveredIndividualCount > 0) {
                nextSelectedCoveredIndividual = coveredIndividuals.ElementAt(coveredIndividualCount - 1);
            }

            ValidationManager.Instance.ValidateAllCoveredIndividuals(
                m_acaDoc.Company, WindowVm.SelectedEmployee.Employee
            );

            if (nextSelectedCoveredIndividual != null && WindowVm.CoveredIndividuals.IndexOf(nextSelectedCoveredIndividual) > -1) {
                WindowVm.SelectedCoveredIndividual = nextSelectedCoveredIndividual;
            }

            EmployeeUiShared.PerformActionWhilePreservingScrollViewerOffsets(
                coveredIndividualsGrid, () => EmployeeUiShared.ResetCoveredIndividuals(nextSelectedCoveredIndividual != null)
            );
        }

        public StepModes StepMode {
            get { return m_stepMode; }
            set {
                m_stepMode = value;

                switch (value) {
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
                        throw new ArgumentOutOfRangeException("value");
                }
            }
        }

        private void setHighlights(string columnCategory) {
            var properties = new List<string>();
            Action<RadGridView> process = (grid => {
                foreach (GridViewColumn column in grid.Columns) {
                    var category = "";
                    var path = "";

                    if (column is MyGridViewCheckBoxColumn) {
                        var col = (MyGridViewCheckBoxColumn)column;
                        category = col.ColumnCategory;
                        path = col.DataMemberBinding.Path.Path;
                    }
                    else if (column is MyGridViewComboBoxColumn) {
                        var col = (MyGridViewComboBoxColumn)column;
                        category = col.ColumnCategory;
                        path = col.DataMemberBinding.Path.Path;
                    }
                    else if (column is MyGridViewDataColumn) {
                        var col = (MyGridViewDataColumn)column;
                        category = col.ColumnCategory;
                        path = col.DataMemberBinding.Path.Path;
                    }
                    else if (column is MyGridViewDataColumn2) {
                        var col = (MyGridViewDataColumn2)column;
                        category = col.ColumnCategory;
                        path = col.DataMemberBinding.Path.Path;
                    }
                    else if (column is SsnDataColumn) {
                        var col = (SsnDataColumn)column;
                        category = col.ColumnCategory;
                        path = col.DataMemberBinding.Path.Path;
                    }
                    else if (column is ZipCodeDataColumn) {
                        var col = (ZipCodeDataColumn)column;
                        category = col.ColumnCategory;
                        path = col.DataMemberBinding.Path.Path;
                    }
                    else if (column is EmpShareDataColumn) {
                        var col = (EmpShareDataColumn)column;
                        category = col.ColumnCategory;
                        path = col.DataMemberBinding.Path.Path;
                    }

                    if (category != columnCategory)
                        continue;

                    // Only the segment after the last dot is used, so a binding path like
                    // "Employee.Ssn" highlights "Ssn".
                    var lastIndexOfDot = path.LastIndexOf(".");
                    properties.Add(path.Substring(lastIndexOfDot + 1));
                }
            });

            process(leftGrid);
            process(rightGrid);

            foreach (var employee in WindowVm.Employees) {
                employee.HighlightedProperties.Clear();
                foreach (var property in properties) {
                    employee.HighlightedProperties.Add(property);
                }
            }
        }

        private void TabControl_TabChanged(object sender, SelectionChangedEventArgs e) {
            if (m_isResettingSelectedEmployee)
                return;

            if (e.AddedItems.Count == 0 && e.RemovedItems.Count == 0)
                return;

            if (e.AddedItems.Count > 0 && !(e.AddedItems[0] is TabItem))
                return;

            if (e.RemovedItems.Count > 0 && !(e.RemovedItems[0] is TabItem))
                return;

            var tabControl = (TabControl)sender;

            validateSelectedEmployee();
            WindowVm.IsCoveredIndividualsEditingAvailable = tabControl.SelectedItem == coveredIndividualsTab;

            EmployeeUiShared.ResetCoveredIndividuals();
        }

        private void AddEmployeeButton_Click(object sender, RoutedEventArgs e) { AddEmployee(); }

        private void RemoveEmployeeButton_Click(object sender, RoutedEventArgs e) { RemoveSelectedEmployee(); }

        private void AddCoveredIndividualButton_Click(object sender, RoutedEventArgs e) { AddCoveredIndividual(); }

        private void RemoveSelectedCoveredIndividualButton_Click(object sender, RoutedEventArgs e) { RemoveSelectedCoveredIndividual(); }

        private void employeeGrids_SelectedCellsChanged(object sender, GridViewSelectedCellsChangedEventArgs e) {
            if (EmployeeGridColumnManager.Selector.IsSelectingColumn)
                return;

            if (m_isResettingSelectionUnit)
                return;

            if (m_isResettingSelectedEmployee)
                return;

            EmployeeGridColumnManager.Selector.SelectedColumns.Clear();
            WindowVm.IsColumnSelected = false;

            EmployeeViewModel nextEmployee = null;
            EmployeeViewModel previousEmployee = null;

            if (e.RemovedCells.Count > 0 && e.RemovedCells[0] != null)
                previousEmployee = (EmployeeViewModel)e.RemovedCells[0].Item;

            if (e.AddedCells.Count > 0)
                nextEmployee = (EmployeeViewModel)e.AddedCells[0].Item;

            // run syncretize if we navigated away from an employee that wasn't just deleted
            if (previousEmployee != null
                && WindowVm.Employees.Contains(previousEmployee)
                && nextEmployee != previousEmployee
                && previousEmployee != m_previouslySelectedEmployee
                && previousEmployee.Entity.AcdStatus != AcdStatus.Deleted)
                runEmployeeSyncretize(previousEmployee.Employee);

            m_previouslySelectedEmployee = previousEmployee;

            // The flag suppresses the tab-change, revalidate and self-insured handlers that fire
            // while the selection and DataContext are being swapped.
            m_isResettingSelectedEmployee = true;

            // When a grid's selection unit had to be forced back to full row, the selection is
            // nulled first so that setting it afterwards raises a change.
            if (!setToRowSelectionMode()) {
                WindowVm.SelectedEmployee = null;
            }

            WindowVm.SelectedEmployee = nextEmployee;

            // Make the changes to selected employee event propagate.
            employeeEntryTab.DataContext = null;
            employeeEntryTab.DataContext = this;

            m_isResettingSelectedEmployee = false;

            EmployeeUiShared.ResetCoveredIndividuals();
            EmployeeGridColumnManager.EvaluateEditMenus();
        }

        // SelectionUnit InputType and RadGrid grid - for some reason the cell selection unit property of these grids is getting reset and must be set every time
        //  there is cell selection change.
        private bool setToRowSelectionMode() {
            var isSelected = true;

            if (leftGrid.SelectionUnit != GridViewSelectionUnit.FullRow || leftGrid.SelectionMode != SelectionMode.Single) {
                m_isResettingSelectionUnit = true;
                leftGrid.SelectionUnit = GridViewSelectionUnit.FullRow;
                leftGrid.SelectionMode = SelectionMode.Single;
                m_isResettingSelectionUnit = false;
                isSelected = false;
            }

            if (rightGrid.SelectionUnit != GridViewSelectionUnit.FullRow || rightGrid.SelectionMode != SelectionMode.Single) {
                m_isResettingSelectionUnit = true;
                rightGrid.SelectionUnit = GridViewSelectionUnit.FullRow;
                rightGrid.SelectionMode = SelectionMode.Single;
                m_isResettingSelectionUnit = false;
                isSelected = false;
            }

            return isSelected;
        }

        private void leftGrid_BeginningEdit(object sender, GridViewBeginningEditRoutedEventArgs e) {
            setToRowSelectionMode();
            setEditingProperty(e.Cell.DataColumn.DataMemberBinding.Path.Path);
            CoveredIndividualGridColumnManager.Selector.SelectedColumns.Clear();

            m_isLeftGridInEditMode = true;
        }

        private void setEditingProperty(string propertyName) {
            clearEditingProperty();

            var lastIndexOfDot = propertyName.LastIndexOf(".");
            propertyName = propertyName.Substring(lastIndexOfDot + 1);

            if (WindowVm.SelectedEmployee != null) {
                WindowVm.SelectedEmployee.EditingProperty = propertyName;
            }
        }

        private void clearEditingProperty() {
            var employeeVmsInEditMode = WindowVm.Employees.Where(
                evm => !string.IsNullOrEmpty(evm.EditingProperty)
            ).ToList();

            employeeVmsInEditMode.ForEach(evm => { evm.EditingProperty = ""; });
        }

        private void leftGrid_CellEditEnded(object sender, GridViewCellEditEndedEventArgs e) {
            clearEditingProperty();

            m_isLeftGridInEditMode = false;
        }

        private void rightGrid_BeginningEdit(object sender, GridViewBeginningEditRoutedEventArgs e) {
            setToRowSelectionMode();
            setEditingProperty(e.Cell.DataColumn.DataMemberBinding.Path.Path);
            CoveredIndividualGridColumnManager.Selector.SelectedColumns.Clear();
        }

        private void rightGrid_CellEditEnded(object sender, GridViewCellEditEndedEventArgs e) { clearEditingProperty(); }

        private void sort(string propertyName, Dictionary<string, bool> sortDirections) {
            var isAscending = true;

            if (m_employeeSortDirections.ContainsKey(propertyName)) {
                isAscending = !m_employeeSortDirections[propertyName];
            }

            m_employeeSortDirections[propertyName] = isAscending;

            var list = WindowVm.Employees.ToList();

            // Each header sort flips the remembered direction for that property, so the first sort
            // is ascending, the second descending, and so on. String values are compared with
            // string.Compare, which orders a null before any other value.
            list.Sort((x, y) => {
                if (propertyName == "CoveredIndividualCount") {
                    return isAscending
                        ? x.CoveredIndividualCount.CompareTo(y.CoveredIndividualCount)
                        : -x.CoveredIndividualCount.CompareTo(y.CoveredIndividualCount);
                }
                if (propertyName == "CoveredIndividualVisibleCount") {
                    return isAscending
                        ? x.CoveredIndividualVisibleCount.CompareTo(y.CoveredIndividualVisibleCount)
                        : -x.CoveredIndividualVisibleCount.CompareTo(y.CoveredIndividualVisibleCount);
                }
                var xString = x.Entity.Get<string>(propertyName);
                var yString = y.Entity.Get<string>(propertyName);

                return isAscending ? string.Compare(xString, yString) : -string.Compare(xString, yString);
            });

            // Both the view-model list and the company's entity list are rebuilt in the sorted
            // order so the two stay index-aligned.
            WindowVm.Employees.Clear();
            foreach (var item in list) {
                WindowVm.Employees.Add(item);
            }

            var employees = WindowVm.CompanyVm.Company;
            employees.Employees.Clear();
            foreach (var item in list) {
                employees.Employees.Add(item.Employee);
            }
        }

        private void EmployeeHeader_Click(object sender, MouseButtonEventArgs e) {
            EmployeeGridColumnManager.OnColumnHeaderClick((GridViewHeaderCell)((Label)sender).Parent);
        }
        
        private void EmployeeColumnCut_Click(object sender, RoutedEventArgs e) { employeeColumnCut(); }

        private void employeeColumnCut() {
            employeeColumnCopy();

            // Cut copies first so the clipboard holds the column's non-deleted rows before each
            // of those rows' value is blanked and revalidated.
            var propertyPath = EmployeeGridColumnManager.Selector.SelectedColumns[0].GetColumnPath();
            var grid = (DataGrid)EmployeeGridColumnManager.Selector.SelectedColumns[0].DataControl;

            foreach (EmployeeViewModel vm in grid.Items) {
                if (vm.Entity.AcdStatus != AcdStatus.Deleted) {
                    EmployeeUiShared.SetEmployeeProperty(vm, propertyPath, "");
                    ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, vm.Employee);
                }
            }
        }

        private void employeeColumnCopy() {
            var propertyPath = EmployeeGridColumnManager.Selector.SelectedColumns[0].GetColumnPath();
            var grid = (DataGrid)EmployeeGridColumnManager.Selector.SelectedColumns[0].DataControl;

            var sb = new StringBuilder();
            
            foreach (EmployeeViewModel item in grid.Items) {
                if (item.Entity.AcdStatus == AcdStatus.Deleted) continue;
                sb.AppendLine((item.Entity.Get(propertyPath) ?? "").ToString());
            }

            Clipboard.SetDataObject(sb.ToString());
        }

        private void EmployeeColumnCopy_Click(object sender, RoutedEventArgs e) { employeeColumnCopy(); }

        private void EmployeeColumnPaste_Click(object sender, RoutedEventArgs e) { employeeColumnPaste(); }

        private void employeeColumnPaste() {
            var propertyPath = EmployeeGridColumnManager.Selector.SelectedColumns[0].GetColumnPath();
            var grid = (DataGrid)EmployeeGridColumnManager.Selector.SelectedColumns[0].DataControl;

            // Carriage returns are dropped so text copied with Windows line endings splits into
            // one value per line. A trailing newline still yields a final empty entry, so Split
            // never returns an empty list here.
            var texts = Clipboard.GetText().Replace("\r", "").Split("\n".ToCharArray()).ToList();

            if (texts.Count == 0)
                return;

            // Allow pasting less data over more. Allow pasting excess data over fewer
            var index = 0;
            // Deleted rows are skipped and take no clipboard value. Rows past the end of the
            // clipboard text are set to empty, so pasting 3 values over 5 active rows blanks the
            // last 2, and extra values beyond the row count are ignored.
            foreach (EmployeeViewModel item in grid.Items) {
                if (item.Entity.AcdStatus != AcdStatus.Deleted) {
                    if (index >= texts.Count) {
                        EmployeeUiShared.SetEmployeeProperty(item, propertyPath, "");
                    }
                    else {
                        EmployeeUiShared.SetEmployeeProperty(item, propertyPath, texts[index++]);
                    }
                    
                    EntityDefManager.Instance.RunSyncretizeHandlers((Entity)item.Employee);
                    ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, item.Employee);
                }
            }
        }

        private void EmployeeColumnFind_Click(object sender, RoutedEventArgs e) { columnFind(); }

        private void columnFind() {
            if (m_findDialog != null)
                return;

            var dlg = new FindDialog() {
                Owner = PreparerWindow.Instance,
            };

            dlg.Closed += new EventHandler((s, e2) => { m_findDialog = null; });
            m_findDialog = dlg;
            dlg.Show(false, findText, replaceText);
        }

        private void replaceText(string findText, string replaceText, bool matchCase, bool matchEntireCellContents, bool isReplaceAllSelected) {
            // the find dialog sends nulls when fields are empty and that can break things
            findText = findText ?? "";
            replaceText = replaceText ?? "";

            if (isReplaceAllSelected) {
                if (EmployeeGridColumnManager.Selector.SelectedColumns.Count == 0)
                    return;

                m_lastSearchColumn = EmployeeGridColumnManager.Selector.SelectedColumns[0];
                var propertyPath = m_lastSearchColumn.GetColumnPath();

                foreach (var employee in WindowVm.Employees) {
                    if (employee.Entity.AcdStatus == AcdStatus.Deleted) continue;
                    var value = employee.Entity.Get<string>(propertyPath);
                    EmployeeUiShared.SetEmployeeProperty(employee, propertyPath, executeReplace(value, findText, replaceText, matchCase, matchEntireCellContents));
                }
            }
            else {
                if (m_lastSearchColumn == null)
                    return;

                if (m_lastFoundEntity == null)
                    return;

                var propertyPath = m_lastSearchColumn.GetColumnPath();
                var value = m_lastFoundEntity.Get<string>(propertyPath);
                EmployeeUiShared.SetEmployeeProperty(EmployeeUiShared.GetEmployeeVm((Employee)m_lastFoundEntity), propertyPath, executeReplace(value, findText, replaceText, matchCase, matchEntireCellContents));
            }
        }

        private string executeReplace(string value, string findText, string replaceText, bool matchCase, bool matchEntireCellContents) {
            if (matchEntireCellContents) {
                if (matchCase) {
                    return (findText == value) ? replaceText : value;
                }
                else {
                    return (string.Equals(findText, value, StringComparison.CurrentCultureIgnoreCase)) ? replaceText : value;
                }
            }
            else {
                if (value == null)
                    return value;

                if (matchCase) {
                    return findText.Length > 0 ? value.Replace(findText, replaceText) : value;
                }
                else {
                    // Regex.Escape makes the find text literal, and doubling "$" stops the
                    // replacement text from being read as a group reference, so "$5" is inserted
                    // as typed.
                    return Regex.Replace(value, Regex.Escape(findText), replaceText.Replace("$", "$$"), RegexOptions.IgnoreCase);
                }
            }
        }

        private void findText(string findText, bool matchCase, bool matchEntireCellContents) {
            // A column selected now restarts the search from the top of that column. With no
            // selection, the search continues in the previous column after the last match.
            if (EmployeeGridColumnManager.Selector.SelectedColumns.Count != 0) {
                m_lastSearchColumn = EmployeeGridColumnManager.Selector.SelectedColumns[0];
                m_lastFoundEntity = null;
            }

            if (m_lastSearchColumn == null)
                return;

            // The search starts one past the last match and wraps around. For example, with 5
            // employees and the last match at index 3, rows are tried in the order 4, 0, 1, 2, 3.
            var previousIndex = -1;
            var propertyPath = m_lastSearchColumn.GetColumnPath();

            if (m_lastFoundEntity != null) {
                var employeeVm = WindowVm.Employees.Where(vm => vm.Entity == m_lastFoundEntity).SingleOrDefault();
                previousIndex = WindowVm.Employees.IndexOf(employeeVm);
            }

            // index of next empl to iterate
            previousIndex++;

            // When the last match was the final row, the search wraps to the start instead of
            // building an empty range.
            if (previousIndex >= WindowVm.Employees.Count) {
                previousIndex = 0;
            }

            // get indices of employees in the iteration order.  That is, start at previousIndex and
            // iterate through the end of the collection and then go to the beginning
            var indices = Enumerable.Range(previousIndex, WindowVm.Employees.Count - previousIndex).ToList();
            if (previousIndex > 0) {
                indices.AddRange(Enumerable.Range(0, previousIndex));
            }

            foreach (var index in indices) {
                var employeeVm = WindowVm.Employees[index];

                var value = employeeVm.Entity.Get<string>(propertyPath);
                if (getIsSearchMatch(value, findText, matchCase, matchEntireCellContents)) {
                    m_lastFoundEntity = employeeVm.Entity;
                    setSelectedEmployee(employeeVm);

                    var grid = (DataGrid)m_lastSearchColumn.DataControl;
                    grid.CurrentCellInfo = new GridViewCellInfo(employeeVm, m_lastSearchColumn);
                    grid.BeginEdit();

                    return;
                }
            }
        }

        private bool getIsSearchMatch(string value, string text, bool matchCase, bool matchEntireCellContents) {
            if (matchEntireCellContents) {
                if (matchCase)
                    return text == value;
                else
                    return string.Equals(text, value, StringComparison.CurrentCultureIgnoreCase);
            }
            else {
                if (value == null)
                    return false;

                if (matchCase)
                    return value.Contains(text);
                else
                    return value.ToLower().Contains(text.ToLower());
            }
        }

        private void EmployeeColumnSort_Click(object sender, RoutedEventArgs e) { employeeColumnSort(); }

        private void employeeColumnSort() {
            var propertyPath = EmployeeGridColumnManager.Selector.SelectedColumns[0].GetColumnPath();
            sort(propertyPath, m_employeeSortDirections);
        }

        private void EmployeeColumnImportCsvFile_Click(object sender, RoutedEventArgs e) { columnImportCsvFile(); }

        private void columnImportCsvFile() {
            var ofd = new OpenFileDialog {
                Filter = "All Files|*.*",
                Title = "Select Import File"
            };

            var result = ofd.ShowDialog(PreparerWindow.Instance);
            if (!result.HasValue || !result.Value)
                return;

            try {
                var impContents = File.ReadAllLines(ofd.FileName);
                var propertyPath = EmployeeGridColumnManager.Selector.SelectedColumns[0].GetColumnPath();

                // imports maps <employee -> value>, errors maps <ssn -> value>
                var imports = new Dictionary<EmployeeViewModel, string>();
                var errors = new Dictionary<string, string>();

                // This flag stays true until the first line matching an employee SSN is found.
                // Unmatched lines before that point, such as a header row, are not reported as
                // errors; later unmatched lines are.
                var headerAdded = true;

                foreach (var impLine in impContents) {
                    var values = impLine.Split(",".ToCharArray());

                    if (values.Length >= 2) {
                        // Dashes are removed on both sides so "123-45-6789" and "123456789" match
                        // the same employee.
                        var ssn = values[0].Replace("-", "");
                        var vm = WindowVm.Employees.Where(vm2 => AsEmployee(vm2.Employee).Ssn != null && AsEmployee(vm2.Employee).Ssn.Replace("-", "") == ssn).SingleOrDefault();

                        if (vm == null) {
                            if (!headerAdded) {
                                errors[ssn] = values[1];
                            }
                        }
                        else {
                            // When an SSN appears on more than one line, the last line's value
                            // wins.
                            imports[vm] = (string)ValueCoercion.Coerce(values[1], typeof(string));
                            headerAdded = false;
                        }
                    }
                }

                if (errors.Count > 0) {
                    var alertWindow = new ImportCsvFileErrorsWindow() {
                        Owner = PreparerWindow.Instance,
                    };

                    // When there are unmatched lines, the import goes ahead only if the user
                    // accepts the error window; otherwise nothing is applied.
                    if (!alertWindow.ShowDialog(errors)) {
                        return;
                    }
                }

                foreach (var imp in imports) {
                    EmployeeUiShared.SetEmployeeProperty(imp.Key, propertyPath, imp.Value);

                    EntityDefManager.Instance.RunSyncretizeHandlers((Entity)imp.Key.Employee);
                    ValidationManager.Instance.ValidateEmployeeData(WindowVm.CompanyVm.Company, imp.Key.Employee);
                }
            }
            catch (Exception ex) {
                MessageBox.Show(ex.Message, "Import File", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void EmployeeColumnContextMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e) {
            var headerParent = sender as Label;
            if (headerParent == null) {
                e.Handled = true;
                return;
            }

            if (!EmployeeGridColumnManager.OnContextMenuOpening((GridViewHeaderCell)headerParent.Parent, headerParent.ContextMenu, headerParent.Content.ToString())) {
                e.Handled = true;
            }
        }

        private void EmployeeColumnFindAndReplace_Click(object sender, RoutedEventArgs e) { columnFindAndReplace(); }

        private void columnFindAndReplace() {
            if (m_findDialog != null)
                return;

            var dlg = new FindDialog() {
                Owner = PreparerWindow.Instance,
            };

            dlg.Closed += new EventHandler((s, e2) => { m_findDialog = null; });
            m_findDialog = dlg;
            dlg.Show(true, findText, replaceText);
        }

        public void HandleControlKey(Key key) {
            // Outside a grid cell, the Ctrl shortcuts act only when a column is selected in either
            // grid, so ordinary text boxes keep their own clipboard behaviour.
            if (Keyboard.FocusedElement.GetType() != typeof(GridViewCell)) {
                if (EmployeeGridColumnManager.Selector.SelectedColumns.Count == 0
                    && CoveredIndividualGridColumnManager.Selector.SelectedColumns.Count == 0) {
                    return;
                }
            }

            switch (key) {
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

        private void EmployeeRowCut_Click(object sender, RoutedEventArgs e) { employeeRowCut(); }

        private void employeeRowCut() {
            var employee = AsEmployee(((EmployeeViewModel)((DataGrid)leftGrid).SelectedItem).Employee);
            if (employee == null)
                return;

            if (employee.AcdStatus == AcdStatus.Deleted)
                return;

            employeeRowCopy();

            // Row cut clears the covered individuals and all employee data after copying, but does
            // not revalidate.
            employee.CoveredIndividuals.Clear();
            employee.ClearData();
        }

        private void EmployeeRowCopy_Click(object sender, RoutedEventArgs e) { employeeRowCopy(); }

        private void employeeRowCopy() {
            var employee = ((EmployeeViewModel)((DataGrid)leftGrid).SelectedItem).Entity;
            if (employee == null)
                return;

            var sb = new StringBuilder();

            // skip the first column, as that is ssn and is blank no matter what
            var foundFirstColumn = false;
            // The first left-grid column is skipped on both copy and paste, so a row's values line
            // up when pasted into another row. Values are tab-separated with a trailing tab.
            foreach (GridViewColumn column in leftGrid.Columns) {
                if (!foundFirstColumn) {
                    foundFirstColumn = true;
                    continue;
                }

                var propertyPath = RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)column);
                var value = employee.Get(propertyPath);
                if (value == null)
                    value = "";

                sb.Append(value);
                sb.Append("\t"); //append tab
            }

            foreach (GridViewColumn column in rightGrid.Columns) {
                var propertyPath = RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)column);
                var value = employee.Get(propertyPath);
                if (value == null)
                    value = "";

                sb.Append(value);
                sb.Append("\t"); //append tab
            }

            Clipboard.SetDataObject(sb.ToString());
        }

        private void EmployeeRowPaste_Click(object sender, RoutedEventArgs e) { employeeRowPaste(); }

        private void employeeRowPaste() {
            var employeeVm = (EmployeeViewModel)((DataGrid)leftGrid).SelectedItem;
            if (employeeVm == null)
                return;

            if (employeeVm.Entity.AcdStatus == AcdStatus.Deleted)
                return;

            // The clipboard is split on tabs only, so the trailing tab from a row copy leaves a
            // final empty value. Values are written in column order until they run out.
            var texts = Clipboard.GetText().Split("\t".ToCharArray()).ToList();
            if (texts.Count == 0)
                return;

            var idx = 0;

            // skip the first column, as that is ssn and is blank no matter what on the employee grid
            var foundFirstColumn = false;
            foreach (GridViewColumn column in leftGrid.Columns) {
                if (!foundFirstColumn) {
                    foundFirstColumn = true;
                    continue;
                }

                if (idx >= texts.Count)
                    break;

                var propertyPath = RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)column);
                EmployeeUiShared.SetEmployeeProperty(employeeVm, propertyPath, texts[idx++]);
            }

            foreach (GridViewColumn column in rightGrid.Columns) {
                if (idx >= texts.Count)
                    return;

                var propertyPath = RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)column);
                EmployeeUiShared.SetEmployeeProperty(employeeVm, propertyPath, texts[idx++]);
            }
        }

        private void EmployeeRowDelete_Click(object sender, RoutedEventArgs e) { RemoveSelectedEmployee(); }

        private void EmployeeRowInsert_Click(object sender, RoutedEventArgs e) {
            AddEmployee();
        }

        public void Cut() {
            // prefer to use employee for caching this to figure out what we should be pasting/copying.
            if (EmployeeGridColumnManager.Selector.SelectedColumns.Count > 0) {
                employeeColumnCut();
            }
            else if (CoveredIndividualGridColumnManager.Selector.SelectedColumns.Count > 0) {
                coveredIndividualColumnCut();
            }
            else if (coveredIndividualsGrid.SelectedItems.Count > 0) {
                coveredIndividualRowCut();
            }
        }

        public void Copy() {
            // prefer to use employee for caching this to figure out what we should be pasting/copying.
            if (EmployeeGridColumnManager.Selector.SelectedColumns.Count > 0) {
                employeeColumnCopy();
            }
            else if (CoveredIndividualGridColumnManager.Selector.SelectedColumns.Count > 0) {
                coveredIndividualColumnCopy();
            }
            else if (coveredIndividualsGrid.SelectedItems.Count > 0) {
                coveredIndividualRowCopy();
            }
        }

        public void Paste() {
            // prefer to use employee for caching this to figure out what we should be pasting/copying.
            if (EmployeeGridColumnManager.Selector.SelectedColumns.Count > 0) {
                employeeColumnPaste();
            }
            else if (CoveredIndividualGridColumnManager.Selector.SelectedColumns.Count > 0) {
                coveredIndividualColumnPaste();
            }
            else if (coveredIndividualsGrid.SelectedItems.Count > 0) {
                coveredIndividualRowPaste();
            }
        }
        
        public void Find() {
            if (EmployeeGridColumnManager.Selector.SelectedColumns.Count > 0) {
                columnFind();
            }
        }

        public void FindAndReplace() {
            if (EmployeeGridColumnManager.Selector.SelectedColumns.Count > 0) {
                columnFindAndReplace();
            }
        }

        public void Sort() {
            if (EmployeeGridColumnManager.Selector.SelectedColumns.Count > 0) {
                employeeColumnSort();
            }
        }
        
        public void ImportCsvFile() {
            columnImportCsvFile();
        }
        
        private void EmployeeRowContextMenu_Opened(object sender, RoutedEventArgs e) {
            var menu = (ContextMenu)sender;
            var employeeVm = ((RadRowItem)((GridViewCell)((RowNumberPresenter)menu.PlacementTarget).Parent).ParentRow).Item;

            setSelectedEmployee((EmployeeViewModel)employeeVm);

            // remove is not allowed here, because it will delete corrections without showing the alert.
            if (WindowVm.IsCorrectionMode) {
                // This assumes exactly one menu item whose header starts with "Remove Multiple".
                menu.Items.OfType<MenuItem>().Where(m => m.Header.ToString().StartsWith("Remove Multiple")).SingleOrDefault().IsEnabled = false;
            }
        }

        private void CoveredIndividualColumnCopy_Click(object sender, RoutedEventArgs e) { coveredIndividualColumnCopy(); }

        private void coveredIndividualColumnCopy() {
            var propertyPath = CoveredIndividualGridColumnManager.Selector.SelectedColumns[0].GetColumnPath();
            var grid = ((DataGrid)CoveredIndividualGridColumnManager.Selector.SelectedColumns[0].DataControl);

            var sb = new StringBuilder();

            foreach (CoveredIndividualViewModel item in grid.Items) {
                if (item.Entity.GetIsDisabledField(propertyPath) || item.Entity.AcdStatus == AcdStatus.Deleted) continue;
                sb.AppendLine((item.Entity.Get(propertyPath) ?? "").ToString());
            }

            Clipboard.SetDataObject(sb.ToString());
        }

        private void CoveredIndividualColumnPaste_Click(object sender, RoutedEventArgs e) { coveredIndividualColumnPaste(); }

        private void coveredIndividualColumnPaste() {
            var propertyPath = CoveredIndividualGridColumnManager.Selector.SelectedColumns[0].GetColumnPath();
            var grid = (DataGrid)CoveredIndividualGridColumnManager.Selector.SelectedColumns[0].DataControl;

            var texts = Clipboard.GetText().Replace("\r", "").Split("\n".ToCharArray()).ToList();

            if (texts.Count == 0)
                return;

            // Unlike the employee column paste, this refuses when there are fewer lines than
            // enabled cells. The count leaves out deleted rows, as the loop below skips
            // them.
            if (texts.Count < grid.Items.OfType<CoveredIndividualViewModel>().Count(ci => !ci.Entity.GetIsDisabledField(propertyPath) && ci.Entity.AcdStatus != AcdStatus.Deleted)) {
                MessageBox.Show("The clipboard contains fewer items than the grid.  Unable to paste.", "Paste Clipboard", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            var index = 0;
            foreach (CoveredIndividualViewModel item in grid.Items) {
                if (!item.Entity.GetIsDisabledField(propertyPath) && item.Entity.AcdStatus != AcdStatus.Deleted) {
                    item.Entity.Set(propertyPath, texts[index++]);

                    EntityDefManager.Instance.RunSyncretizeHandlers((Entity)item.CoveredIndividual);
                    ValidationManager.Instance.ValidateCoveredIndividualData(WindowVm.CompanyVm.Company, WindowVm.SelectedEmployee.Employee, item.CoveredIndividual);
                }
            }

            ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);
            EmployeeUiShared.ResetSelectedEmployeeHasCoveredIndividualErrors();
        }

        private void CoveredIndividualRowCut_Click(object sender, RoutedEventArgs e) { coveredIndividualRowCut(); }

        private void coveredIndividualRowCut() {
            if (coveredIndividualsGrid.SelectedItems.Count == 0)
                return;

            coveredIndividualRowCopy();

            foreach (CoveredIndividualViewModel item in coveredIndividualsGrid.SelectedItems) {
                if (item.Entity.AcdStatus != AcdStatus.Deleted) {
                    // skip the first column, as that is ssn and cannot be deleted.  Perform a delete on all the columns besides SSN.
                    var foundFirstColumn = false;
                    foreach (GridViewColumn column in coveredIndividualsGrid.Columns) {
                        if (!foundFirstColumn) {
                            foundFirstColumn = true;
                            continue;
                        }

                        var propertyPath = RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)column);
                        if (!item.Entity.GetIsDisabledField(propertyPath)) {
                            item.Entity.Set(propertyPath, "");
                        }
                    }
                }
            }
        }

        private void CoveredIndividualRowCopy_Click(object sender, RoutedEventArgs e) { coveredIndividualRowCopy(); }

        private void coveredIndividualRowCopy() {
            var sb = new StringBuilder();

            foreach (CoveredIndividualViewModel item in coveredIndividualsGrid.Items) {
                if (coveredIndividualsGrid.SelectedItems.Contains(item)) {
                    // skip the first column, as that is ssn.
                    var foundFirstColumn = false;

                    foreach (GridViewColumn column in coveredIndividualsGrid.Columns) {
                        if (!foundFirstColumn) {
                            foundFirstColumn = true;
                            continue;
                        }

                        var propertyPath = RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)column);
                        var value = item.Entity.Get(propertyPath);
                        if (value == null)
                            value = "";
                        sb.Append(value);
                        sb.Append("\t"); //append tab
                    }
                    sb.Append("\n");
                }
            }

            Clipboard.SetDataObject(sb.ToString());
        }

        private void CoveredIndividualRowPaste_Click(object sender, RoutedEventArgs e) { coveredIndividualRowPaste(); }

        private void coveredIndividualRowPaste() {
            var texts = Clipboard.GetText().Replace("\r", "").Split("\n".ToCharArray()).ToList();

            if (texts.Count == 0)
                return;

            // Only the first line of the clipboard is pasted, into the single selected row.
            // Disabled fields are skipped but still take their value, so each value stays with
            // its own column.
            var firstLineText = texts[0].TrimEnd();

            if (firstLineText == "")
                return;

            var coveredIndividualVm = (CoveredIndividualViewModel)((DataGrid)coveredIndividualsGrid).SelectedItem;
            if (coveredIndividualVm.Entity.AcdStatus == AcdStatus.Deleted)
                return;

            var fieldValues = firstLineText.Split("\t".ToCharArray()).ToList();

            if (fieldValues.Count == 0)
                return;

            var idx = 0;

            // skip the first column, as that is ssn and cannot be updated.
            var foundFirstColumn = false;
            foreach (GridViewColumn column in coveredIndividualsGrid.Columns) {
                if (!foundFirstColumn) {
                    foundFirstColumn = true;
                    continue;
                }

                if (idx >= fieldValues.Count)
                    return;

                var propertyPath = RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)column);
                if (!coveredIndividualVm.Entity.GetIsDisabledField(propertyPath)) {
                    coveredIndividualVm.Entity.Set(propertyPath, fieldValues[idx]);
                }
                idx++;
            }
        }

        private void CoveredIndividualRowInsert_Click(object sender, RoutedEventArgs e) { AddCoveredIndividual(); }

        private void CoveredIndividualRowDelete_Click(object sender, RoutedEventArgs e) { RemoveSelectedCoveredIndividual(); }

        private void CoveredIndividualRowContextMenu_Opened(object sender, RoutedEventArgs e) {
            var menu = (ContextMenu)sender;
            var coveredVm = (CoveredIndividualViewModel)((RadRowItem)((GridViewCell)((RowNumberPresenter)menu.PlacementTarget).Parent).ParentRow).Item;

            //Select the item if not already selected.
            if (!coveredIndividualsGrid.SelectedItems.Contains(coveredVm)) {
                coveredIndividualsGrid.SelectedItem = coveredVm;
            }

            var coveredIndividual = ((CoveredIndividual)coveredVm.CoveredIndividual);

            ((MenuItem)LogicalTreeHelper.FindLogicalNode(menu, "coveredIndividualCutMenuItem")).IsEnabled = !coveredIndividual.IsEmployee;
            ((MenuItem)LogicalTreeHelper.FindLogicalNode(menu, "coveredIndividualCopyMenuItem")).IsEnabled = !coveredIndividual.IsEmployee;
            ((MenuItem)LogicalTreeHelper.FindLogicalNode(menu, "coveredIndividualPasteMenuItem")).IsEnabled = !coveredIndividual.IsEmployee;
        }

        private void CoveredIndividualColumnCut_Click(object sender, RoutedEventArgs e) { coveredIndividualColumnCut(); }

        private void coveredIndividualColumnCut() {
            coveredIndividualColumnCopy();

            var propertyPath = CoveredIndividualGridColumnManager.Selector.SelectedColumns[0].GetColumnPath();
            var grid = (DataGrid)CoveredIndividualGridColumnManager.Selector.SelectedColumns[0].DataControl;

            foreach (CoveredIndividualViewModel item in grid.Items) {
                if (!(item.Entity as CoveredIndividual).IsEmployee && item.Entity.AcdStatus != AcdStatus.Deleted) {
                    item.Entity.Set(propertyPath, "");
                    ValidationManager.Instance.ValidateCoveredIndividualData(WindowVm.CompanyVm.Company, WindowVm.SelectedEmployee.Employee, item.CoveredIndividual);
                }
            }

            ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);
            EmployeeUiShared.ResetSelectedEmployeeHasCoveredIndividualErrors();
        }

        private void CoveredIndividualHeader_Click(object sender, MouseButtonEventArgs e) {
            CoveredIndividualGridColumnManager.OnColumnHeaderClick((GridViewHeaderCell)((Label)sender).Parent);
        }

        private void CoveredIndividualsGrid_SelectedCellsChanged(object sender, GridViewSelectedCellsChangedEventArgs e) {
            if (CoveredIndividualGridColumnManager.Selector.IsSelectingColumn)
                return;

            if (m_isResettingSelectionUnit)
                return;

            if (m_isResettingSelectedCoveredIndividual)
                return;

            CoveredIndividualGridColumnManager.Selector.SelectedColumns.Clear();

            CoveredIndividualViewModel nextCoveredIndividual = null;
            CoveredIndividualViewModel previousCoveredIndividual = null;

            if (e.RemovedCells.Count > 0 && e.RemovedCells[0] != null)
                previousCoveredIndividual = (CoveredIndividualViewModel)e.RemovedCells[0].Item;

            if (e.AddedCells.Count > 0)
                nextCoveredIndividual = (CoveredIndividualViewModel)e.AddedCells[0].Item;

            // run syncretize and validate if we navigated away from a covered individual
            if (previousCoveredIndividual != null
                && WindowVm.CoveredIndividuals.Contains(previousCoveredIndividual)
                && nextCoveredIndividual != previousCoveredIndividual
                && previousCoveredIndividual != m_previouslySelectedCoveredIndividual) {
                EntityDefManager.Instance.RunSyncretizeHandlers((Entity)previousCoveredIndividual.CoveredIndividual);
                ValidationManager.Instance.ValidateCoveredIndividualData(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee, previousCoveredIndividual.CoveredIndividual);
                ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);
            }

            m_previouslySelectedCoveredIndividual = previousCoveredIndividual;
            m_isResettingSelectedCoveredIndividual = true;

            if (!setToRowSelectionMode2()) {
                WindowVm.SelectedCoveredIndividual = null;
            }

            WindowVm.SelectedCoveredIndividual = nextCoveredIndividual;
            m_isResettingSelectedCoveredIndividual = false;
        }

        // SelectionUnit InputType and RadGrid grid - for some reason the cell selection unit property of these grids is getting reset and must be set every time
        //  there is cell selection change.
        private bool setToRowSelectionMode2() {
            var isSelected = true;

            if (coveredIndividualsGrid.SelectionUnit != GridViewSelectionUnit.FullRow || coveredIndividualsGrid.SelectionMode != SelectionMode.Single) {
                m_isResettingSelectionUnit = true;
                coveredIndividualsGrid.SelectionUnit = GridViewSelectionUnit.FullRow;
                // Covered individuals are reset to full-row selection with extended mode, so
                // multi-row cut and copy keep working, while the employee grids use single
                // selection.
                coveredIndividualsGrid.SelectionMode = SelectionMode.Extended;
                m_isResettingSelectionUnit = false;
                isSelected = false;
            }

            return isSelected;
        }

        private void CoveredIndividualColumnContextMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e) {
            var headerCell = (Label)sender;
            var dataColumn = ((GridViewHeaderCell)headerCell.Parent).DataColumn;
            if (!CoveredIndividualGridColumnManager.Selector.SelectedColumns.Contains(dataColumn)) {
                CoveredIndividualGridColumnManager.OnColumnHeaderClick((GridViewHeaderCell)headerCell.Parent);
            }

            var menuItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(headerCell.ContextMenu, "coveredIndividualSelectDeselectMenuItem");

            if (WindowVm.CoveredIndividuals.Count == 0) {
                menuItem.Visibility = Visibility.Collapsed;
                return;
            }

            var path = RadGridViewUtility.GetColumnPath(dataColumn);
            var test = WindowVm.CoveredIndividuals[0].Entity.Get(path);
            if (test == null || test.GetType() != typeof(bool)) {
                // The select/deselect-all item is offered only for bool properties, judged from
                // the first covered individual's value.
                menuItem.Visibility = Visibility.Collapsed;
                return;
            }

            menuItem.Visibility = Visibility.Visible;
        }

        private void FirstEmployeeButton_Click(object sender, RoutedEventArgs e) {
            if (WindowVm.SelectedEmployee == null || WindowVm.Employees.Count == 0)
                return;

            WindowVm.SelectedEmployee = WindowVm.Employees[0];
            leftGrid.ScrollIntoView(WindowVm.SelectedEmployee);
        }

        private void PrevEmployeeButton_Click(object sender, RoutedEventArgs e) {
            if (WindowVm.SelectedEmployee == null || WindowVm.Employees.Count == 0)
                return;

            int index = WindowVm.Employees.IndexOf(WindowVm.SelectedEmployee);
            if (index == 0)
                return;

            WindowVm.SelectedEmployee = WindowVm.Employees[index - 1];
            leftGrid.ScrollIntoView(WindowVm.SelectedEmployee);
        }

        private void NextEmployeeButton_Click(object sender, RoutedEventArgs e) {
            if (WindowVm.SelectedEmployee == null || WindowVm.Employees.Count == 0)
                return;

            int index = WindowVm.Employees.IndexOf(WindowVm.SelectedEmployee);
            if (index == WindowVm.Employees.Count - 1)
                return;

            WindowVm.SelectedEmployee = WindowVm.Employees[index + 1];
            leftGrid.ScrollIntoView(WindowVm.SelectedEmployee);
        }

        private void LastEmployeeButton_Click(object sender, RoutedEventArgs e) {
            if (WindowVm.SelectedEmployee == null || WindowVm.Employees.Count == 0)
                return;
            WindowVm.SelectedEmployee = WindowVm.Employees[WindowVm.Employees.Count - 1];
            leftGrid.ScrollIntoView(WindowVm.SelectedEmployee);
        }

        private void grid_PreviewKeyDown(object sender, KeyEventArgs e) {
            if ((Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.Control)
                return;

            switch (e.Key) {
                case Key.A: // clipboard select all
                case Key.C: // clipboard copy
                case Key.V: // clipboard paste
                case Key.X: // clipboard cut
                case Key.Z: // telerik undo stack
                    return;
                // Any other Ctrl combination is swallowed so the grid does not enter its
                // type-ahead lookup.
                default:
                    // prevents entering into lookup keyboard nav
                    e.Handled = true;
                    return;
            }
        }

        private void grid_PreparingCellForEdit(object sender, GridViewPreparingCellForEditEventArgs e) {
            var isErrCell = false;

            var parent = e.EditingElement.ParentOfType<GridViewCell>();
            if (parent != null) {
                // Deleted rows cannot be edited.
                if (((EntityViewModel)parent.DataContext).Entity.AcdStatus == AcdStatus.Deleted) {
                    e.Cancel = true;
                    parent.IsInEditMode = false;
                    return;
                }

                var background = parent.Background;
                // The editor forces a property change on cells showing an error brush, so the
                // error display is refreshed against the current text.
                isErrCell = background != null && (background == (TryFindResource("ErrorBackgroundBrush") as System.Windows.Media.Brush) || background == (TryFindResource("HighlightedErrorBackgroundBrush") as System.Windows.Media.Brush));
            }

            e.EditingElement.SnapsToDevicePixels = true;

            _prepareCheckBoxCell(e, e.EditingElement as CheckBox, parent, isErrCell);
            _prepareTextBoxCell(e, e.EditingElement as TextBox, parent, isErrCell);
            _prepareComboBoxCell(e, e.EditingElement as ComboBox, parent, isErrCell);
        }

        private void _prepareCheckBoxCell(GridViewPreparingCellForEditEventArgs e, CheckBox checkBox, GridViewCell parent, bool isErrCell) {
            if (checkBox == null)
                return;

            checkBox.DataContext = parent.DataContext;
            checkBox.Margin = new Thickness(1.2, 0, 0, 0);
            checkBox.Width = 14.4;
            checkBox.HorizontalAlignment = HorizontalAlignment.Center;
            checkBox.VerticalAlignment = VerticalAlignment.Stretch;

            // Only a click on the box itself opens the editor and changes the value.
            var isMouseOver = checkBox.GetIsMouseOverElement(new Thickness(0, 0, -0.4, 0));

            if (isErrCell) {
                var oldValue = checkBox.IsChecked.Value;

                Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() => {
                    if (isMouseOver && checkBox.IsChecked == oldValue) {
                        checkBox.IsChecked = !checkBox.IsChecked;
                        checkBox.GetBindingExpression(CheckBox.IsCheckedProperty)?.UpdateSource();
                    }

                    // A forced property change clears the error background of the cell.
                    ((EntityViewModel)e.Row.DataContext).Entity.FireForcePropertyChanged(RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)parent.Column), checkBox.IsChecked);
                }));
            }

            if (!isMouseOver)
                e.Cancel = true;

            checkBox.KeyUp += (s, e2) => {
                if (e2.Key == Key.D1 || e2.Key == Key.X)
                    checkBox.IsChecked = !checkBox.IsChecked;
            };

            // Each toggle updates the entity at once, not only when the cell edit is committed.
            checkBox.SetBinding(CheckBox.IsCheckedProperty, new Binding(((GridViewBoundColumnBase)e.Column).DataMemberBinding.Path.Path) { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });

            checkBox.Checked += (s2, e2) => {
                var currentGrid = (DataGrid)e.Column.DataControl;
                if (currentGrid == leftGrid || currentGrid == rightGrid) {
                    validateSelectedEmployee();
                }
                else {
                    validateSelectedCoveredIndividual();
                }
            };
        }

        private void _prepareTextBoxCell(GridViewPreparingCellForEditEventArgs e, TextBox textBox, GridViewCell parent, bool isErrCell) {
            if (textBox == null)
                return;

            textBox.DataContext = parent.DataContext;
            if (isErrCell) {
                var model = ((EntityViewModel)e.Row.DataContext);
                model.Entity.FireForcePropertyChanged(RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)((GridViewCellBase)parent).Column), textBox.Text);
            }

            textBox.Padding = new Thickness(1, 4, 0, 0);
            textBox.TextAlignment = ((GridViewBoundColumnBase)e.Column).DataFormatString == "0.00" ? TextAlignment.Right : TextAlignment.Left;
            textBox.FontWeight = FontWeights.Normal;
            // Each edit attaches a new handler to the editor, so validation follows the grid that
            // owns the column.
            textBox.LostFocus += (s2, e2) => {
                var currentGrid = (DataGrid)e.Column.DataControl;
                if (currentGrid == leftGrid || currentGrid == rightGrid) {
                    validateSelectedEmployee();
                }
                else {
                    validateSelectedCoveredIndividual();
                }
            };
        }

        private void _prepareComboBoxCell(GridViewPreparingCellForEditEventArgs e, ComboBox comboBox, GridViewCell parent, bool isErrCell) {
            if (comboBox == null)
                return;

            comboBox.DataContext = parent.DataContext;
            if (isErrCell) {
                var model = e.Row.DataContext as EntityViewModel;
                model.Entity.FireForcePropertyChanged(RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)((GridViewCellBase)parent).Column), comboBox.SelectedValue);
            }

            comboBox.Padding = new Thickness(8, 2, 0, 0);
            comboBox.FontWeight = FontWeights.Normal;
            comboBox.SelectionChanged += (s2, e2) => {
                var currentGrid = (DataGrid)e.Column.DataControl;
                if (currentGrid == leftGrid || currentGrid == rightGrid) {
                    validateSelectedEmployee();
                }
                else {
                    validateSelectedCoveredIndividual();
                }
            };

            var columnPath = ((GridViewCellBase)parent).DataColumn.GetColumnPath();
            // Country code items show as the code in a fixed 20-unit column followed by the
            // country name.
            if (columnPath == "CountryCode") {
                var stackPanelFactory = new FrameworkElementFactory(typeof(StackPanel));
                stackPanelFactory.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);

                var codeFactory = new FrameworkElementFactory(typeof(TextBlock));
                codeFactory.SetValue(TextBlock.WidthProperty, 20.0);
                codeFactory.SetBinding(TextBlock.TextProperty, new Binding());
                stackPanelFactory.AppendChild(codeFactory);

                var dashFactory = new FrameworkElementFactory(typeof(TextBlock));
                dashFactory.SetValue(TextBlock.TextProperty, " - ");
                stackPanelFactory.AppendChild(dashFactory);

                var nameFactory = new FrameworkElementFactory(typeof(TextBlock));
                nameFactory.SetBinding(TextBlock.TextProperty, new Binding() {
                    Converter = new CountryCodeToCountryNameConverter()
                });
                stackPanelFactory.AppendChild(nameFactory);

                var dataTemplate = new DataTemplate();
                dataTemplate.VisualTree = stackPanelFactory;
                comboBox.ItemTemplate = dataTemplate;
            }
        }

        private void validateSelectedCoveredIndividual() {
            if (WindowVm.SelectedCoveredIndividual != null) {
                ValidationManager.Instance.ValidateCoveredIndividualData(WindowVm.CompanyVm.Company, WindowVm.SelectedEmployee.Employee,
                    WindowVm.SelectedCoveredIndividual.CoveredIndividual);
                ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);
            }

            EmployeeUiShared.ResetSelectedEmployeeHasCoveredIndividualErrors();
        }

        private void mainControl_Loaded(object sender, RoutedEventArgs e) {
            HelpIntegration.HookUiHelp(this, true);
        }

        private void EmployeeColumnSelectDeselectAll_Click(object sender, RoutedEventArgs e) {
            var path = EmployeeGridColumnManager.Selector.SelectedColumns[0].GetColumnPath();
            var rejectCoveredIndividuals = false;

            // The first employee's value decides the toggle direction. Turning self-insured off
            // for everyone needs confirmation, and afterwards all covered individuals are dropped:
            // marked deleted under change tracking, or cleared otherwise.
            if (path == "IsEmployerSponsoredSelfInsured" && (bool)PreparerWindow.Instance.Vm.Employees[0].Entity.Get(path)) {
                var alertWindow = new CoveredIndividualRejectionAlertWindow4() {
                    Owner = PreparerWindow.Instance
                };

                var result = alertWindow.ShowDialog();
                if (!result.HasValue || !result.Value) {
                    return;
                }

                rejectCoveredIndividuals = true;
            }

            EmployeeUiShared.SelectDeselectAll(path);

            if (rejectCoveredIndividuals) {
                foreach (var employeeVm in WindowVm.Employees) {
                    if (Entity.IsChangeTrackingEnabled) {
                        foreach (var ci in employeeVm.Employee.CoveredIndividuals) {
                            ci.AcdStatus = AcdStatus.Deleted;
                        }
                    }
                    else {
                        employeeVm.Employee.CoveredIndividuals.Clear();
                    }

                    employeeVm.CoveredIndividualCount = 0;
                }

                EmployeeUiShared.ResetCoveredIndividuals();
                WindowVm.HasCoveredIndividuals = false;
            }
        }

        private void CoveredIndividualColumnSelectDeselectAll(object sender, RoutedEventArgs e) {
            var path = CoveredIndividualGridColumnManager.Selector.SelectedColumns[0].GetColumnPath();

            // The toggle inverts the first row's value for every row, and the value is assumed to
            // be a bool.
            var value = (bool)WindowVm.CoveredIndividuals[0].Entity.Get(path);

            foreach (var ci in WindowVm.CoveredIndividuals) {
                ci.Entity.Set(path, !value);
                ValidationManager.Instance.ValidateCoveredIndividualData(PreparerWindow.Instance.Vm.CompanyVm.Company,
                    PreparerWindow.Instance.Vm.SelectedEmployee.Employee, ci.CoveredIndividual);
            }

            validateSelectedEmployee();
            EmployeeUiShared.ResetSelectedEmployeeHasCoveredIndividualErrors();
        }

        private void SsnTextbox_LostFocus(object sender, RoutedEventArgs e) {
            var ssnTextbox = (TextBox)sender;
            ssnTextbox.Text = formatSsn(ssnTextbox.Text);
            validateSelectedEmployee();
        }

        private void validateSelectedEmployee() {
            if (WindowVm.SelectedEmployee == null)
                return;

            ValidationManager.Instance.ValidateEmployeeData(WindowVm.CompanyVm.Company, WindowVm.SelectedEmployee.Employee);
        }

        private string formatSsn(string ssn) {
            var ssnValue = ssn.Trim().Replace("-", "");
            if (!Regex.IsMatch(ssnValue, "^[0-9]{9}$")) {
                return ssn;
            }

            // Nine digits with dashes removed are regrouped 3-2-4, so "123456789" becomes
            // "123-45-6789". Any other input is returned unchanged.
            ssnValue = ssnValue.Substring(0, 3) + "-" + ssnValue.Substring(3, 2) + "-" + ssnValue.Substring(5);
            return ssnValue;
        }

        private void EmpShareTextBox_LostFocus(object sender, RoutedEventArgs e) {
            var empShareTextbox = (TextBox)sender;
            empShareTextbox.Text = formatDollars(empShareTextbox.Text);
            validateSelectedEmployee();
        }

        private string formatDollars(string text) {
            var dollarText = text.Trim();

            if (dollarText == "")
                return dollarText;

            decimal value;
            if (!decimal.TryParse(dollarText, out value)) {
                return dollarText;
            }

            // Cents are truncated, not rounded. For example, 12.349 becomes 12.34 and -1.999
            // becomes -1.99.
            value = decimal.Truncate(value * 100) * 0.01m;
            return value.ToString();
        }

        private void ZipCodeTextBox_LostFocus(object sender, RoutedEventArgs e) {
            var zipCodeTextbox = (TextBox)sender;
            zipCodeTextbox.Text = formatZipCode(zipCodeTextbox.Text);
            validateSelectedEmployee();
        }

        private string formatZipCode(string zipCode) {
            var zipCodeValue = zipCode.Trim().Replace("-", "");
            // Five digits stay as they are, while 6 to 9 digits are split after the fifth. For
            // example, "123456789" becomes "12345-6789" and "123456" becomes "12345-6".
            if (!Regex.IsMatch(zipCodeValue, "^[0-9]{5,9}$")) {
                return zipCode;
            }

            if (zipCodeValue.Length == 5) {
                return zipCodeValue;
            }

            return zipCodeValue.Substring(0, 5) + "-" + zipCodeValue.Substring(5);
        }

        private void CoveredIndividualsGrid_ToolTipOpening(object sender, ToolTipEventArgs e) {
            e.Handled = true;
            var control = (FrameworkElement)sender;

            var cell = (GridViewCell)control.TemplatedParent;

            var evm = (EntityViewModel)cell.DataContext;

            if (evm == null) {
                control.ToolTip = " ";
                return;
            }

            var column = cell.DataColumn;

            var property = column.GetColumnPath();
            // Only errors from the current step or earlier get a tooltip. A single space is set so
            // an empty tooltip does not show.
            var error = evm.ValidationErrors.FirstOrDefault(err => err.PropertyName == property && err.StepIndex <= PreparerWindow.Instance.Vm.CurrentStep.StepIndex);

            if (error == null) {
                control.ToolTip = " ";
                return;
            }

            if (!string.IsNullOrEmpty(error.HoverText)) {
                e.Handled = false;
                control.ToolTip = error.HoverText;
            }
        }

        private void coveredIndividualsGrid_BeginningEdit(object sender, GridViewBeginningEditRoutedEventArgs e) {
            EmployeeGridColumnManager.Selector.SelectedColumns.Clear();

            var coveredIndividualVm = (CoveredIndividualViewModel)e.Cell.DataContext;
            if (AsCoveredIndividual(coveredIndividualVm.CoveredIndividual).IsEmployee) {
                var path = e.Cell.DataColumn.GetColumnPath();
                // The row representing the employee keeps its identity fields locked in the
                // covered individuals grid.
                if (path == "Ssn" || path == "Dob" || path == "FirstName" || path == "MiddleName" || path == "LastName" || path == "Suffix") {
                    e.Cancel = true;
                    return;
                }
            }
        }

        private void DefaultEmployeeTextbox_LostFocus(object sender, RoutedEventArgs e) {
            validateSelectedEmployee();
        }

        private void EmployeeControl_Revalidate(object sender, RoutedEventArgs e) {
            // this if suppresses duplicate validation that happens when the textbox cell is exited out and is also refreshed via propertychanged
            if (m_isResettingSelectedEmployee)
                return;

            validateSelectedEmployee();
        }

        private void EmployeeRowDeleteMultiple_Click(object sender, RoutedEventArgs e) {
            RemoveMultipleEmployees();
        }
        
        public void HandleMenu(MenuItem menu) { }

        public void RemoveMultipleEmployees() {
            if (WindowVm.IsCorrectionMode) return;
            var removeMultipleEmployeesWindow = new RemoveMultipleEmployeesWindow() {
                Owner = PreparerWindow.Instance
            };

            removeMultipleEmployeesWindow.ShowDialog(m_acaDoc.Company);

            // Resetting the DataContext makes both grids rebind after the removal window has
            // changed the employee list.
            var ctx = leftGrid.DataContext;
            leftGrid.DataContext = null;
            leftGrid.DataContext = ctx;

            rightGrid.DataContext = null;
            rightGrid.DataContext = ctx;
        }

        public void RemoveMultipleCoveredIndividuals() {
            if (WindowVm.IsCorrectionMode) return;

            var removeMultipleCoveredIndividualsWindow = new RemoveMultipleCoveredIndividualsWindow() {
                Owner = PreparerWindow.Instance
            };

            removeMultipleCoveredIndividualsWindow.ShowDialog(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);
            EmployeeUiShared.ResetCoveredIndividuals();
        }

        private void CoveredIndividualRowDeleteMultiple_Click(object sender, RoutedEventArgs e) {
            if (WindowVm.IsCorrectionMode) return;

            var removeMultipleCoveredIndividualsWindow = new RemoveMultipleCoveredIndividualsWindow() {
                Owner = PreparerWindow.Instance
            };

            removeMultipleCoveredIndividualsWindow.ShowDialog(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);
            EmployeeUiShared.ResetCoveredIndividuals();
        }

        private void EmployeeRowInsertMultiple_Click(object sender, RoutedEventArgs e) {
            AddMultipleEmployees();
        }

        public void AddMultipleEmployees() {
            int numEmployeeRecs = 0;
            var addMultipleEmployeesWindow = new AddMultipleEmployeesWindow() {
                Owner = PreparerWindow.Instance
            };

            bool? result = addMultipleEmployeesWindow.ShowDialog(ref numEmployeeRecs);
            if (result == false) return;

            EmployeeViewModel employeeVm = null;

            // Only the first new employee is scrolled to and focused. When zero are requested,
            // that row is null.
            for (int c = 0; c < numEmployeeRecs; c++) {
                var vm = addEmployee();

                if (c == 0) {
                    employeeVm = vm;
                }
            }

            leftGrid.ScrollIntoView(employeeVm);
            tabControl.SelectedItem = employeeEntryTab;
            ssnTextbox.Focus();
        }

        public void AddMultipleCoveredIndividuals() {
            int numCoveredIndividualRecs = 0;
            var addMultipleCoveredIndividualsWindow = new AddMultipleCoveredIndividualsWindow() {
                Owner = PreparerWindow.Instance
            };

            bool? result = addMultipleCoveredIndividualsWindow.ShowDialog(ref numCoveredIndividualRecs);
            if (result == false) return;

            CoveredIndividualViewModel coveredVm = null;

            for (int c = 0; c < numCoveredIndividualRecs; c++) {
                var vm = addCoveredIndividual();

                if (c == 0) {
                    coveredVm = vm;
                }
            }

            coveredIndividualsGrid.ScrollIntoView(coveredVm);
            tabControl.SelectedItem = coveredIndividualsTab;
        }

        private void CoveredIndividualRowAddMultiple_Click(object sender, RoutedEventArgs e) {
            AddMultipleCoveredIndividuals();
        }

        private void setSelectedEmployee(EmployeeViewModel employeeVm) {
            // The previous flag value is saved and restored so this can be called from code that
            // has already set the flag without clearing it early.
            var isResettingValue = m_isResettingSelectedEmployee;
            m_isResettingSelectedEmployee = true;
            ((DataGrid)leftGrid).SelectedItem = employeeVm;
            WindowVm.SelectedEmployee = employeeVm;
            EmployeeUiShared.ResetCoveredIndividuals();
            m_isResettingSelectedEmployee = isResettingValue;
        }

        private void SelfInsuredCheckBox_Checked(object sender, RoutedEventArgs e) {
            if (m_isResettingSelectedEmployee)
                return;

            if (!Entity.IsChangeTrackingEnabled) {
                EmployeeUiShared.ApplySpecialCoveredIndividualBehavior(WindowVm.SelectedEmployee, true);
            }

            validateSelectedEmployee();
        }

        private void SelfInsuredCheckBox_Unchecked(object sender, RoutedEventArgs e) {
            if (m_isResettingSelectedEmployee)
                return;

            // Unchecking asks for confirmation only when there are active covered individuals
            // other than the employee, matched by SSN without dashes. Declining restores the
            // self-insured flag.
            if (WindowVm.SelectedEmployee.Employee.CoveredIndividuals.Any(ci => (AsCoveredIndividual(ci).Ssn ?? "").Replace("-", "") != (AsEmployee(WindowVm.SelectedEmployee.Employee).Ssn ?? "").Replace("-", "")
                && ci.AcdStatus != AcdStatus.Deleted
                && ci.AcdStatus != AcdStatus.Merged)) {
                var alertWindow = new CoveredIndividualRejectionAlertWindow3() {
                    Owner = PreparerWindow.Instance
                };

                var result = alertWindow.ShowDialog();

                if (result.HasValue && result.Value) {
                    if (Entity.IsChangeTrackingEnabled) {
                        foreach (var ci in WindowVm.SelectedEmployee.Employee.CoveredIndividuals) {
                            ci.AcdStatus = AcdStatus.Deleted;
                        }
                    }
                    else {
                        WindowVm.SelectedEmployee.Employee.CoveredIndividuals.Clear();
                    }

                    WindowVm.SelectedEmployee.CoveredIndividualCount = 0;
                    PreparerWindow.Instance.Vm.HasCoveredIndividuals = false;
                    
                    WindowVm.CoveredIndividuals.Clear();
                    EmployeeUiShared.ResetCoveredIndividuals();
                }
                else {
                    AsEmployee(WindowVm.SelectedEmployee.Employee).IsEmployerSponsoredSelfInsured = true;
                }
            }
            else if (!Entity.IsChangeTrackingEnabled) {
                EmployeeUiShared.ApplySpecialCoveredIndividualBehavior(WindowVm.SelectedEmployee, false);
            }

            validateSelectedEmployee();
        }
    }
}
