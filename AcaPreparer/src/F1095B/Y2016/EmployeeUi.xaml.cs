using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using AcaPreparer.Y2016;
using AcaSupport;
using AcaSupport.F1095B;
using AcaSupport.F1095B.Y2016;
using AcaSupport.Prototypes;
using Microsoft.Win32;
using Telerik.Windows.Controls;
using static AcaPreparer.PreparerWindow.ViewModel;
using Company = AcaSupport.F1095B.Y2016.Company;
using Employee = AcaSupport.F1095B.Y2016.Employee;
using CoveredIndividual = AcaSupport.F1095B.Y2016.CoveredIndividual;

namespace AcaPreparer
{
    namespace F1095B.Y2016
    {
        public partial class EmployeeUi : UserControl, IProcessStepUiNew, IEmployeeEditor
        {
            private Company Company() { return (Company)WindowVm.CompanyVm.Company; }
            private Employee Employee(AcaSupport.Prototypes.Employee employee) { return (Employee)employee; }
            private CoveredIndividual CoveredIndividual(AcaSupport.Prototypes.CoveredIndividual coveredIndividual) { return (CoveredIndividual)coveredIndividual; }

            public enum StepModes
            {
                ContactInfo,
                PolicyOriginCode,
                CoveredIndividuals,
                ElectronicDelivery,
                CoverageProvider
            }

            private AcaDoc m_acaDoc;
            private List<CoverageProvider> m_coverageProviders;
            private bool m_isResettingSelectionUnit = false;

            List<EmployeeViewModel> m_selectedEmployees = new List<EmployeeViewModel>();
            bool employeesGridScrollAtLeftmost = true;
            bool coveredIndividualsGridScrollAtLeftmost = true;

            public PreparerWindow.ViewModel WindowVm { get; set; }

            public class ViewModel : DependencyObject
            {
                public static DependencyProperty StatesProperty = DependencyProperty.Register("States", typeof(System.Collections.ObjectModel.ObservableCollection<string>), typeof(ViewModel));
                public static readonly DependencyProperty PolicyOriginCodesProperty = DependencyProperty.Register("PolicyOriginCodes", typeof(System.Collections.ObjectModel.ObservableCollection<string>), typeof(ViewModel));
                public static DependencyProperty CountryCodesProperty = DependencyProperty.Register("CountryCodes", typeof(System.Collections.ObjectModel.ObservableCollection<string>), typeof(ViewModel));
                public static readonly DependencyProperty CoverageProvidersProperty = DependencyProperty.Register("CoverageProviders", typeof(System.Collections.ObjectModel.ObservableCollection<string>), typeof(ViewModel));

                public System.Collections.ObjectModel.ObservableCollection<string> States
                {
                    get { return (System.Collections.ObjectModel.ObservableCollection<string>)GetValue(StatesProperty); }
                    set { SetValue(StatesProperty, value); }
                }
                public System.Collections.ObjectModel.ObservableCollection<string> PolicyOriginCodes
                {
                    get { return (System.Collections.ObjectModel.ObservableCollection<string>)GetValue(PolicyOriginCodesProperty); }
                    set { SetValue(PolicyOriginCodesProperty, value); }
                }
                public System.Collections.ObjectModel.ObservableCollection<string> CountryCodes
                {
                    get { return (System.Collections.ObjectModel.ObservableCollection<string>)GetValue(CountryCodesProperty); }
                    set { SetValue(CountryCodesProperty, value); }
                }
                public System.Collections.ObjectModel.ObservableCollection<string> CoverageProviders
                {
                    get { return (System.Collections.ObjectModel.ObservableCollection<string>)GetValue(CoverageProvidersProperty); }
                    set { SetValue(CoverageProvidersProperty, value); }
                }
            }
            public ViewModel Vm { get; set; }

            public EmployeeUi()
            {
                InitializeComponent();

                // Set up column selection managers
                EmployeeGridColumnManager.LeftGrid = employeesGrid;
                EmployeeGridColumnManager.CoveredIndividualsColumn = coveredIndividualsColumn;
                EmployeeGridColumnManager.CoveredIndividualsGrid = coveredIndividualsGrid;
                CoveredIndividualGridColumnManager.Grid = coveredIndividualsGrid;
                CoveredIndividualGridColumnManager.EmployeeLeftGrid = employeesGrid;
            }

            public void Cleanup()
            {
                foreach (EmployeeViewModel employeeVm in WindowVm.Employees)
                    unsubscribeFromEvents(employeeVm);

                DataContext = null;
            }

            private void employeesGrid_Loaded(object sender, RoutedEventArgs e)
            {
                // Hide and collapse all the row-column splitter shadows.
                GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[employeesGrid] = false;
                GridViewSplitterManager.FixHeaderRowColumnSplitters(employeesGrid, null);
                GridViewSplitterManager.CollapseAllRowColumnSplitterShadows(employeesGrid);

                if (employeesGrid.IsLoaded)
                    hookupEmployeesGridScrollbars();

                Logger.Log("Initializing view mode...");
                StepMode = StepModes.ContactInfo;

                if (WindowVm.Employees.Count > 0)
                    setSelectedEmployee(WindowVm.Employees[0]);

                IndeterminateLoadingWindow.HideLoading();
            }

            private void hookupEmployeesGridScrollbars()
            {
                // Only the template part named PART_HorizontalScrollBar is hooked. If the template
                // has not been applied yet, nothing is attached.
                var hsb = employeesGrid.ChildrenOfType<System.Windows.Controls.Primitives.ScrollBar>().Where(b => b.Name == "PART_HorizontalScrollBar").FirstOrDefault();
                if (hsb != null)
                    hsb.ValueChanged += horizontalScrollBar1_ValueChanged;
            }

            private void coveredIndividualsGrid_Loaded(object sender, RoutedEventArgs e)
            {
                if (!hasLoaded)
                {
                    // Hide and collapse all the row-column splitter shadows.
                    GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[coveredIndividualsGrid] = false;
                    GridViewSplitterManager.CollapseAllRowColumnSplitterShadows(coveredIndividualsGrid);
                }

                GridViewSplitterManager.FixHeaderRowColumnSplitters(coveredIndividualsGrid, null);

                // Shadows are collapsed unless the horizontal scroll handler has already marked
                // them visible for this grid.
                if (!GridViewSplitterManager.AreSplitterShadowsVisibleForGrid.ContainsKey(coveredIndividualsGrid) || !GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[coveredIndividualsGrid])
                    GridViewSplitterManager.CollapseRowColumnSplitterShadows(coveredIndividualsGrid, null, true);

                hasLoaded = true;
            }

            private bool hasLoaded = false;
            private bool hookedUpCoveredIndividualsGridScrollBars = false;

            private void coveredIndividualsTab_Selected(object sender, RoutedEventArgs e)
            {
                // There's an issue where the grid is selected but the underlying grid still says IsLoaded = false.
                // I'm just using a Dispatcher to get around this.
                coveredIndividualsGrid.Dispatcher.BeginInvoke(new Action(delegate
                {
                    if (coveredIndividualsGrid.IsLoaded)
                    {
                        hookupCoveredIndividualsGridScrollbars();
                        if (!hookedUpCoveredIndividualsGridScrollBars)
                        {
                            var sv = coveredIndividualsGrid.ChildrenOfType<ScrollViewer>().FirstOrDefault();
                            if (sv != null)
                                sv.ScrollChanged += coveredIndividualsGrid_ScrollViewer_ScrollChanged;
                        }
                    }
                }), DispatcherPriority.Render);
            }

            private void coveredIndividualsGrid_ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
            {
                ScrollViewer scrollViewer = sender as ScrollViewer;
                if (scrollViewer == null)
                    return;

                // Once the scroll bar has been hooked, this one-off handler removes itself.
                if (hookedUpCoveredIndividualsGridScrollBars)
                    scrollViewer.ScrollChanged -= coveredIndividualsGrid_ScrollViewer_ScrollChanged;

                // If horizontal scrolling is not disabled, then the horizontal scroll bar is ready
                if (scrollViewer.ComputedHorizontalScrollBarVisibility == Visibility.Visible)
                    hookupCoveredIndividualsGridScrollbars();
            }

            private void hookupCoveredIndividualsGridScrollbars()
            {
                var hsb = coveredIndividualsGrid.ChildrenOfType<System.Windows.Controls.Primitives.ScrollBar>().Where(b => b.Name == "PART_HorizontalScrollBar").FirstOrDefault();
                if (hsb != null)
                {
                    hsb.ValueChanged += coveredIndividualsGrid_HorizontalScrollBar_ValueChanged;
                    hookedUpCoveredIndividualsGridScrollBars = true;
                }
            }

            private void horizontalScrollBar1_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
            {
                // A scroll offset of 1 or less counts as leftmost. The state flag changes the
                // splitter shadows only when the side changes, not on every scroll tick.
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

            public void Init(AcaDoc acaDoc, PreparerWindow.ViewModel windowVm)
            {
                WindowVm = windowVm;

                WindowVm.IsSideBarCollapsed = false;
                WindowVm.IsMetaEditEnabled = false;
                WindowVm.IsColumnSelected = false;

                // Create my view model
                Vm = new ViewModel();
                DataContext = this;

                m_acaDoc = acaDoc;

                Logger.Log("Loading lists...");
                loadLists();

                Logger.Log("Preparing employees...");

                var employees = WindowVm.CompanyVm.Company.Employees;

                // Does this company have SortBy?
                sortByColumn.IsVisible = employees.Any(e => !string.IsNullOrEmpty(e.Get<string>("SortBy", true)));
                groupIdLabel.Visibility = sortByColumn.IsVisible ? Visibility.Visible : Visibility.Collapsed;
                groupIdTextbox.Visibility = sortByColumn.IsVisible ? Visibility.Visible : Visibility.Collapsed;

                // Does this company have EmployeeId?
                employeeIdColumn.IsVisible = employees.Any(e => !string.IsNullOrEmpty(e.Get<string>("EmployeeId", true)));
                employeeIdLabel.Visibility = employeeIdColumn.IsVisible ? Visibility.Visible : Visibility.Collapsed;
                employeeIdTextbox.Visibility = employeeIdColumn.IsVisible ? Visibility.Visible : Visibility.Collapsed;

                WindowVm.Employees = new System.Collections.ObjectModel.ObservableCollection<EmployeeViewModel>();
                WindowVm.CoveredIndividuals = new System.Collections.ObjectModel.ObservableCollection<CoveredIndividualViewModel>();

                foreach (var employee in employees)
                {
                    EmployeeViewModel employeeVm = new EmployeeViewModel()
                    {
                        Employee = employee,
                        ValidationErrors = employee.PropertyValidationErrors,
                        HighlightedProperties = new System.Collections.ObjectModel.ObservableCollection<string>(),
                        CoveredIndividualCount = employee.CoveredIndividuals.Count,
                        CoveredIndividualOriginalCount = employee.CoveredIndividuals.Count
                    };

                    // Reset this value since we are adding them onpurpose
                    employeeVm.Employee.HaveCoveredIndividualsChanged = false;

                    WindowVm.Employees.Add(employeeVm);
                    subscribeToEvents(employeeVm);

                    // Validate all CoveredIndividuals to get proper indicator color
                    ValidationManager.Instance.ValidateAllCoveredIndividuals(m_acaDoc.Company, employee);
                }

                if (employees.Count > 0)
                {
                    setSelectedEmployee(WindowVm.Employees[0]);
                    EmployeeUiShared.ResetCoveredIndividuals(false);
                }

                PreparerWindow.Instance.Vm.IsSideBarCollapsed = false;
            }

            public void InitUpdate(AcaDoc acaDoc, PreparerWindow.ViewModel windowVm) { }

            private void loadLists()
            {
                // Go ahead and calc for global and company because it's likely we will need them at some point.
                ListManager.Instance.CalculateLists(null, true);
                ListManager.Instance.CalculateLists(m_acaDoc.Company, true);

                Vm.PolicyOriginCodes = createDropdownListWithEmptySelection(ListManager.Instance.Lists["PolicyOriginCodes"]);
                Vm.CountryCodes = createDropdownListWithEmptySelection(GlobalListManager.Instance.Lists["CountryCodes"]);
                Vm.States = createDropdownListWithEmptySelection(GlobalListManager.Instance.Lists["States"]);
                m_coverageProviders = CoverageProvider.GetUniqueCoverageProviders(m_acaDoc.Company);
                Vm.CoverageProviders = createDropdownListWithEmptySelection(m_coverageProviders.Select(cp => cp.GetOcpId()));
            }

            private System.Collections.ObjectModel.ObservableCollection<string> createDropdownListWithEmptySelection(IEnumerable<string> items)
            {
                // An empty first entry lets a dropdown be cleared back to no value.
                List<string> retVal = new List<string>() { "" };
                retVal.AddRange(items);
                return new System.Collections.ObjectModel.ObservableCollection<string>(retVal);
            }

            private void subscribeToEvents(EmployeeViewModel employeeVm)
            {
                employeeVm.Employee.PropertyChanged += EmployeeUiShared.OnPropertyChanged;
            }

            private void unsubscribeFromEvents(EmployeeViewModel employeeVm)
            {
                employeeVm.Employee.PropertyChanged -= EmployeeUiShared.OnPropertyChanged;
            }

            #region IProcessStepUi Members

            public UserControl Control { get { return this; } }

            public void SetStep(ProcessStep step)
            {
                if (step == ProcessStepFlow.EmployeeInfoContactInfoStep)
                {
                    StepMode = EmployeeUi.StepModes.ContactInfo;
                    tabControl.SelectedItem = employeeEntryTab;
                    object selectedItem = employeesGrid.SelectedItem;
                    if (selectedItem != null)
                        employeesGrid.ScrollIntoView(selectedItem, ssnColumn);
                }
                else if (step == ProcessStepFlow.EmployeeInfoPolicyOriginCodeStep)
                {
                    StepMode = EmployeeUi.StepModes.PolicyOriginCode;
                    tabControl.SelectedItem = employeeEntryTab;
                    object selectedItem = employeesGrid.SelectedItem;
                    if (selectedItem != null)
                        employeesGrid.ScrollIntoView(selectedItem, policyOriginCodeColumn);
                }
                else if (step == ProcessStepFlow.EmployeeInfoCoveredIndividualsStep)
                {
                    StepMode = EmployeeUi.StepModes.CoveredIndividuals;
                    tabControl.SelectedItem = coveredIndividualsTab;
                    object selectedItem = employeesGrid.SelectedItem;
                    if (selectedItem != null)
                        employeesGrid.ScrollIntoView(selectedItem, coveredIndividualsColumn);
                }
                else if (step == ProcessStepFlow.EmployeeInfoElectronicDeliveryStep)
                {
                    StepMode = EmployeeUi.StepModes.ElectronicDelivery;
                    tabControl.SelectedItem = employeeEntryTab;
                    object selectedItem = employeesGrid.SelectedItem;
                    if (selectedItem != null)
                        employeesGrid.ScrollIntoView(selectedItem, emailAddressColumn);
                }
                else
                    throw new NotImplementedException();

                EmployeeUiShared.ResetCoveredIndividuals(false);
            }

            #endregion

            #region IProcessStepValidate Members

            public void Validate()
            {
                ValidationManager.Instance.ValidateAllEmployees(m_acaDoc.Company);
                ValidationManager.Instance.ValidateCompanyData(m_acaDoc.Company);
            }

            #endregion

            private void runEmployeeSyncretize(AcaSupport.Prototypes.Employee employee)
            {
                EntityDefManager.Instance.RunSyncretizeHandlers(employee);
            }

            public void SetFocus(EntityValidationError error)
            {
                EmployeeViewModel employee = WindowVm.Employees.Where(e => e.Employee.EntityId == error.EntityId).SingleOrDefault();
                if (employee == null)
                    return;

                setToRowSelectionMode();
                WindowVm.SelectedEmployee = employee;

                // An empty property name marks a covered-individual error. Only the tab is
                // switched.
                if (error.PropertyName == "")
                {
                    // We found a covered individual error.  I will just have to set to the tab, because the result
                    // of returning a grid is that the wizard will know that the employee for the covered individual
                    // has an error.
                    tabControl.SelectedItem = coveredIndividualsTab;
                    return;
                }

                // The name of the property could be on either the Employee or the CoveredIndividual.
                // The control is tagged with the information needed such as PROP|PropertyName.

                var container = FindVisualChild.GetAllChildren(this).OfType<FrameworkElement>().Where(c =>
                {
                    var tag = c.Tag;
                    if (tag == null)
                        return false;

                    // Tags hold ';'-separated entries of the form "KIND|value". The first
                    // "PROP|<name>" that matches the error's property wins.
                    string[] s = tag.ToString().Split(";".ToCharArray());
                    foreach (string t in s)
                    {
                        string[] splits = t.Split("|".ToCharArray());
                        if (splits.Length == 0)
                            return false;

                        switch (splits[0])
                        {
                            case "PROP":
                                if (splits[1] == error.PropertyName)
                                    return true;
                                break;
                        }
                    }
                    return false;
                }).FirstOrDefault();

                if (container != null)
                    container.Focus();

                if (error.EntityName == "Employee")
                {
                    // We found an employee error so I need to set the tab back to the employee.
                    tabControl.SelectedItem = employeeEntryTab;
                }
                else
                    tabControl.SelectedItem = coveredIndividualsTab;

                setFocusColumn(employee, error);
            }

            private void setFocusColumn(EmployeeViewModel employee, EntityValidationError error)
            {
                foreach (var c in employeesGrid.Columns.OfType<Telerik.Windows.Controls.GridViewBoundColumnBase>())
                {
                    // Scrolls to the column whose bound path equals the property name. If no
                    // column matches, nothing scrolls.
                    string columnPath = RadGridViewUtility.GetColumnPath(c);
                    if (columnPath == error.PropertyName)
                    {
                        employeesGrid.ScrollIntoView(employee, c);
                        return;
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

            public void AddEmployee()
            {
                finishAddEmployee(addEmployee());
            }

            public void AddExistingEmployee(AcaSupport.Prototypes.Employee employee)
            {
                finishAddEmployee(addExistingEmployee(Employee(employee)));
            }

            private void finishAddEmployee(EmployeeViewModel employeeVm)
            {
                employeesGrid.ScrollIntoView(employeeVm);
                tabControl.SelectedItem = employeeEntryTab;
                ssnTextbox.Focus();
            }

            private EmployeeViewModel addEmployee()
            {
                Employee employee = new Employee();

                // Default to U.S.
                if (string.IsNullOrEmpty(employee.CountryCode))
                    employee.CountryCode = "US";

                return addExistingEmployee(employee);
            }

            private EmployeeViewModel addExistingEmployee(Employee employee)
            {
                // Track change.
                if (Entity.IsChangeTrackingEnabled)
                    employee.AcdStatus = AcdStatus.Added;

                // Add the employee to the employees collection.
                WindowVm.CompanyVm.Company.Employees.Add(employee);

                EmployeeViewModel employeeVm = new EmployeeViewModel()
                {
                    Employee = employee,
                    HighlightedProperties = new System.Collections.ObjectModel.ObservableCollection<string>(),
                    CoveredIndividualCount = employee.CoveredIndividuals.Count,
                    ValidationErrors = employee.PropertyValidationErrors
                };

                subscribeToEvents(employeeVm);
                WindowVm.Employees.Add(employeeVm);
                WindowVm.SelectedEmployee = employeeVm;

                // Syncretize when employee added
                runEmployeeSyncretize(employeeVm.Employee);

                // Add to session edits
                SessionEdits.AddEmployee(employeeVm.Employee);

                EmployeeUiShared.ApplySpecialCoveredIndividualBehavior(employeeVm, true);

                // Track change.
                if (Entity.IsChangeTrackingEnabled)
                    employeeVm.Employee.CoveredIndividuals[0].AcdStatus = AcdStatus.Added;

                return employeeVm;
            }

            public void AddCoveredIndividual()
            {
                addCoveredIndividual();
            }

            private CoveredIndividualViewModel addCoveredIndividual()
            {
                var coveredIndividual = new CoveredIndividual();
                if (Entity.IsChangeTrackingEnabled)
                    coveredIndividual.AcdStatus = AcdStatus.Added;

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

            public void AddMultipleCoveredIndividuals()
            {
                int count = 0;

                AddMultipleCoveredIndividualsWindow dlg = new AddMultipleCoveredIndividualsWindow();
                dlg.Owner = PreparerWindow.Instance;

                // Nothing is added if the dialog is cancelled. The grid then scrolls to the first
                // covered individual that was added.
                if (!dlg.ShowDialog(ref count))
                    return;

                CoveredIndividualViewModel firstCoveredIndVm = null;

                for (int i = 0; i < count; i++)
                {
                    CoveredIndividualViewModel coveredIndVm = addCoveredIndividual();
                    if (i == 0)
                        firstCoveredIndVm = coveredIndVm;
                }

                coveredIndividualsGrid.ScrollIntoView(firstCoveredIndVm);
                tabControl.SelectedItem = coveredIndividualsTab;
            }

            public void RemoveSelectedEmployee()
            {
                if (WindowVm.SelectedEmployee == null)
                    return;

                EmployeeViewModel employeeVm = WindowVm.SelectedEmployee;
                EmployeeViewModel nextSelectedEmployee = null;
                employeesGrid.CancelEdit();

                // If change tracking is on, I will put the employee on the suspended edits collection.
                if (Entity.IsChangeTrackingEnabled && employeeVm.Employee.AcdStatus != AcdStatus.Added)
                {
                    // Suppresses selection and tab handlers while the correction removal changes
                    // state.
                    m_isResettingSelectedEmployee = true;
                    EmployeeUiShared.RemoveEmployeeForCorrection(employeeVm.Employee);
                    m_isResettingSelectedEmployee = false;

                    nextSelectedEmployee = employeeVm;
                }
                else
                {
                    int driverIndex = WindowVm.Employees.IndexOf(employeeVm);

                    WindowVm.Employees.Remove(employeeVm);
                    System.Collections.ObjectModel.ObservableCollection<AcaSupport.Prototypes.Employee> companyEmployees = WindowVm.CompanyVm.Company.Employees;
                    companyEmployees.Remove(employeeVm.Employee);

                    // After removal, the same index points at the following employee. If the last
                    // one was removed, step back one. For example, removing index 4 of 5 leaves 4
                    // entries, so index 3 is selected. Removing the only employee gives -1 and
                    // nothing is selected.
                    if (driverIndex >= companyEmployees.Count)
                        driverIndex--;

                    if (driverIndex >= 0)
                        nextSelectedEmployee = WindowVm.Employees[driverIndex];
                    else
                        nextSelectedEmployee = null;
                }

                // Remove all validation errors on the employee
                AggregatedSummaryValidationErrors.Instance.RemoveAll(e => e.EntityId == employeeVm.Entity.EntityId);

                // Remove added employee from session edits
                SessionEdits.RemoveEmployee(employeeVm.Employee);

                EmployeeUiShared.ResetCoveredIndividuals(false);

                if (nextSelectedEmployee != null)
                    WindowVm.SelectedEmployee = nextSelectedEmployee;

            }

            public void RemoveSelectedCoveredIndividual()
            {
                // Rows already marked Deleted or DeletedOriginal cannot be removed again.
                if (WindowVm.SelectedCoveredIndividual == null || WindowVm.SelectedCoveredIndividual.CoveredIndividual.AcdStatus==AcdStatus.DeletedOriginal || WindowVm.SelectedCoveredIndividual.CoveredIndividual.AcdStatus == AcdStatus.Deleted)
                    return;

                CoveredIndividualViewModel coveredIndVm = WindowVm.SelectedCoveredIndividual;

                // Remove validation errors such that when checking if employee has change we get a correct answer.
                AggregatedSummaryValidationErrors.Instance.RemoveAll(e => e.EntityId == coveredIndVm.Entity.EntityId);

                CoveredIndividualViewModel nextSelectedCoveredIndividual = null;

                // End edits on the grid to make sure any pending changes are committed
                coveredIndividualsGrid.CancelEdit();

                // Where the next selected covered individual will drive off of as though the deleted individuals were
                // visible.
                int driverIndex = WindowVm.CoveredIndividuals.Where(i => i.CoveredIndividual.AcdStatus != AcdStatus.DeletedOriginal && i.CoveredIndividual.AcdStatus!=AcdStatus.Deleted).FindIndex(i => i == coveredIndVm);

                // If change tracking is on, I will put the covered individual on the suspended edits collection.
                if (Entity.IsChangeTrackingEnabled && coveredIndVm.CoveredIndividual.AcdStatus != AcdStatus.Added)
                {
                    EmployeeUiShared.RemoveCoveredIndividualForCorrection(coveredIndVm.CoveredIndividual);
                    nextSelectedCoveredIndividual = coveredIndVm;
                }
                else
                {
                    // Selection is cleared before removal, so the grid does not react to a
                    // selected item disappearing from its source.
                    WindowVm.SelectedCoveredIndividual = null;
                    WindowVm.CoveredIndividuals.Remove(coveredIndVm);
                    Employee(WindowVm.SelectedEmployee.Employee).CoveredIndividuals.Remove(coveredIndVm.CoveredIndividual);

                    // Adjust the employee covered individual count indicators
                    WindowVm.SelectedEmployee.CoveredIndividualCount--;
                    if (WindowVm.SelectedEmployee.CoveredIndividualCount == 0)
                        WindowVm.HasCoveredIndividuals = false;

                    // Tries the row that moved into the removed slot first. If the last row was
                    // removed, it falls back to the new last row.
                    if (driverIndex < WindowVm.CoveredIndividuals.Count)
                        nextSelectedCoveredIndividual = WindowVm.CoveredIndividuals[driverIndex];
                    else if (WindowVm.CoveredIndividuals.Count > 0)
                        nextSelectedCoveredIndividual = WindowVm.CoveredIndividuals[WindowVm.CoveredIndividuals.Count - 1];
                }

                // Now factor in deleted items to get true next selected item.
                var visibleCoveredIndividuals = WindowVm.CoveredIndividuals.Where(i => i.CoveredIndividual.AcdStatus != AcdStatus.DeletedOriginal && i.CoveredIndividual.AcdStatus!=AcdStatus.Deleted);
                int visibleCoveredIndividualCount = visibleCoveredIndividuals.Count();
                // Recomputes the choice against the visible rows only, which overrides the choice
                // made above. If driverIndex is past the end, the last visible row is taken. If
                // nothing is visible, the earlier choice stands.
                if (driverIndex > -1 && driverIndex < visibleCoveredIndividualCount)
                    nextSelectedCoveredIndividual = visibleCoveredIndividuals.ElementAt(driverIndex);
                else if (visibleCoveredIndividualCount > 0)
                    nextSelectedCoveredIndividual = visibleCoveredIndividuals.ElementAt(visibleCoveredIndividualCount - 1);

                // Now that a covered individual was possibly removed, go ahead and revalidate the employee.
                ValidationManager.Instance.ValidateAllCoveredIndividuals(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);

                // Selects only a view model that is still in the collection, because the chosen
                // one may have just been removed.
                if (nextSelectedCoveredIndividual != null && WindowVm.CoveredIndividuals.IndexOf(nextSelectedCoveredIndividual) > -1)
                    WindowVm.SelectedCoveredIndividual = nextSelectedCoveredIndividual;

                EmployeeUiShared.PerformActionWhilePreservingScrollViewerOffsets(coveredIndividualsGrid, new Action(()=>{
                    EmployeeUiShared.ResetCoveredIndividuals(nextSelectedCoveredIndividual != null);
                }));
            }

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

            private void setHighlights(string columnCategory)
            {
                List<string> properties = new List<string>();
                Action<Telerik.Windows.Controls.RadGridView> getProperties = (grid) =>
                {
                    foreach (var col in (IEnumerable)grid.Columns)
                    {
                        // Hope Telerik is nice enough to provide a base class for column types I care about.
                        string category = "";
                        string path = "";
                        if (col is MyGridViewCheckBoxColumn)
                        {
                            MyGridViewCheckBoxColumn column = (MyGridViewCheckBoxColumn)col;
                            category = column.ColumnCategory;
                            path = column.DataMemberBinding.Path.Path;
                        }
                        else if (col is MyGridViewComboBoxColumn)
                        {
                            MyGridViewComboBoxColumn column = (MyGridViewComboBoxColumn)col;
                            category = column.ColumnCategory;
                            path = column.DataMemberBinding.Path.Path;
                        }
                        else if (col is MyGridViewDataColumn)
                        {
                            MyGridViewDataColumn column = (MyGridViewDataColumn)col;
                            category = column.ColumnCategory;
                            path = column.DataMemberBinding.Path.Path;
                        }
                        else if (col is MyGridViewDataColumn2)
                        {
                            MyGridViewDataColumn2 column = (MyGridViewDataColumn2)col;
                            category = column.ColumnCategory;
                            path = column.DataMemberBinding.Path.Path;
                        }
                        else if (col is SsnDataColumn)
                        {
                            SsnDataColumn column = (SsnDataColumn)col;
                            category = column.ColumnCategory;
                            path = column.DataMemberBinding.Path.Path;
                        }
                        else if (col is ZipCodeDataColumn)
                        {
                            ZipCodeDataColumn column = (ZipCodeDataColumn)col;
                            category = column.ColumnCategory;
                            path = column.DataMemberBinding.Path.Path;
                        }
                        else if (col is EmpShareDataColumn)
                        {
                            EmpShareDataColumn column = (EmpShareDataColumn)col;
                            category = column.ColumnCategory;
                            path = column.DataMemberBinding.Path.Path;
                        }

                        if (category != columnCategory)
                            continue;

                        // Only the last path segment is kept. For example, "Employee.Ssn" becomes
                        // "Ssn", which is the name HighlightedProperties holds.
                        int lastDot = path.LastIndexOf(".");
                        properties.Add(path.Substring(lastDot + 1));
                    }
                };

                // Gather the properties to highlight.
                getProperties(employeesGrid);

                // Apply to view models
                foreach (EmployeeViewModel employee in WindowVm.Employees)
                {
                    // Each step replaces, rather than adds to, every employee's highlighted set.
                    // Only employee grid columns are scanned.
                    employee.HighlightedProperties.Clear();
                    foreach (string property in properties)
                        employee.HighlightedProperties.Add(property);
                }
            }

            private void TabControl_TabChanged(object sender, SelectionChangedEventArgs e)
            {
                if (m_isResettingSelectedEmployee)
                    return;

                TabControl tabControl = (TabControl)sender;
                validateSelectedEmployee();

                WindowVm.IsCoveredIndividualsEditingAvailable = (tabControl.SelectedItem == coveredIndividualsTab);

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

            #region Employees Grid

            private void employeesGrid_SelectedCellsChanged(object sender, Telerik.Windows.Controls.GridView.GridViewSelectedCellsChangedEventArgs e)
            {
                // Pretty sure this handler is fired before the column is selected (the column
                // selection is triggered by ALT-MouseLeftButtonDown().  The _PreviewCellSelect
                // handler sets this value such that newly added rows can be automatically
                // selected via the Add Employee button as well as adding it to the grid.  If
                // we don't have this check here, then any change goes back to row selection
                // mode such that the column can never be selected.
                if (EmployeeGridColumnManager.Selector.IsSelectingColumn)
                    return;

                if (m_isResettingSelectionUnit)
                    return;

                if (m_isResettingSelectedEmployee)
                    return;

                EmployeeGridColumnManager.Selector.SelectedColumns.Clear();
                WindowVm.IsColumnSelected = false;

                EmployeeViewModel newSelectedEmployee = null;
                EmployeeViewModel previousSelectedEmployee = null;

                // Get the currently selected item which is in the removed grid cells list.
                if (e.RemovedCells.Count > 0 && e.RemovedCells[0] != null)
                    previousSelectedEmployee = (EmployeeViewModel)e.RemovedCells[0].Item;

                // Get the next selection item which is in the addeded grid cells list.
                if (e.AddedCells.Count > 0)
                    newSelectedEmployee = (EmployeeViewModel)e.AddedCells[0].Item;

                // Run employee syncretize for updating fields on changed employees.
                // The WindowVm.Employees.Contains(previousSelectedEmployee) check guards against a deselect of an
                // employee that is no longer in the collection.
                if (previousSelectedEmployee != null && WindowVm.Employees.Contains(previousSelectedEmployee) && newSelectedEmployee != previousSelectedEmployee && previousSelectedEmployee != m_previouslySelectedEmployee && previousSelectedEmployee.Employee.AcdStatus!=AcdStatus.Deleted)
                    runEmployeeSyncretize(previousSelectedEmployee.Employee);

                m_previouslySelectedEmployee = previousSelectedEmployee;

                // set this boolean so that don't reenter when set to null.
                m_isResettingSelectedEmployee = true;

                // Enable or disable the grid editing such that when implicit binding updates
                // SelectedEmployee, the editing is in a consistent state.  (i.e. can't have
                // two Employee property can't have different editing styles compared to last
                // employee selected).  This flags gets the trigger to go back to the Employee tab
                // whenever an employee is selected.
                if (!setToRowSelectionMode())
                    WindowVm.SelectedEmployee = null;

                WindowVm.SelectedEmployee = newSelectedEmployee;

                // Reset the employee data context.
                employeeEntryTab.DataContext = null;
                employeeEntryTab.DataContext = this;

                // Clear the flag
                m_isResettingSelectedEmployee = false;

                EmployeeUiShared.ResetCoveredIndividuals(false);

                // Check whether or not column menus need to be enabled or disabled.
                EmployeeGridColumnManager.EvaluateEditMenus();
            }

            private bool setToRowSelectionMode()
            {
                bool isInRowSelectionMode = true;

                // If the grid is not in row selection mode, then put it in that mode.
                if (employeesGrid.SelectionUnit != Telerik.Windows.Controls.GridView.GridViewSelectionUnit.FullRow || employeesGrid.SelectionMode != System.Windows.Controls.SelectionMode.Single)
                {
                    // Changing SelectionUnit or SelectionMode raises SelectedCellsChanged. The
                    // flag makes those handlers ignore these programmatic changes.
                    m_isResettingSelectionUnit = true;
                    employeesGrid.SelectionUnit = Telerik.Windows.Controls.GridView.GridViewSelectionUnit.FullRow;
                    employeesGrid.SelectionMode = System.Windows.Controls.SelectionMode.Single;
                    m_isResettingSelectionUnit = false;

                    isInRowSelectionMode = false;
                }

                return isInRowSelectionMode;
            }

            private void employeesGrid_BeginningEdit(object sender, Telerik.Windows.Controls.GridViewBeginningEditRoutedEventArgs e)
            {
                setToRowSelectionMode();
                setEditingProperty(((Telerik.Windows.Controls.GridView.GridViewCellBase)e.Cell).DataColumn.DataMemberBinding.Path.Path);
                CoveredIndividualGridColumnManager.Selector.SelectedColumns.Clear();
            }

            private void setEditingProperty(string propertyName)
            {
                clearEditingProperty();

                // Keeps only the last path segment so the value matches the property names used
                // elsewhere. Any previous editing marker on another employee is cleared first.
                int lastDot = propertyName.LastIndexOf(".");
                propertyName = propertyName.Substring(lastDot + 1);

                if (WindowVm.SelectedEmployee != null)
                    WindowVm.SelectedEmployee.EditingProperty = propertyName;
            }

            private void clearEditingProperty()
            {
                var q = WindowVm.Employees.Where(evm => !string.IsNullOrEmpty(evm.EditingProperty));
                q.ToList().ForEach(evm => evm.EditingProperty = "");
            }

            private void employeesGrid_CellEditEnded(object sender, Telerik.Windows.Controls.GridViewCellEditEndedEventArgs e)
            {
                clearEditingProperty();
            }

            private void sort(string propertyName, Dictionary<string, bool> sortDirections)
            {
                bool isAscending = true;
                // The first sort on a column is ascending, and each later sort on it flips
                // direction. Directions are remembered per path.
                if (m_employeeSortDirections.ContainsKey(propertyName))
                    isAscending = !m_employeeSortDirections[propertyName];
                m_employeeSortDirections[propertyName] = isAscending;

                var employees = WindowVm.Employees.ToList();

                // Sort can't handle null (throws exception if left side is null, just returns if right side is null)
                employees.Sort(delegate (EmployeeViewModel x, EmployeeViewModel y)
                {
                    if (propertyName == "CoveredIndividualCount")
                    {
                        if (isAscending)
                            return x.CoveredIndividualCount.CompareTo(y.CoveredIndividualCount);
                        else
                            return -x.CoveredIndividualCount.CompareTo(y.CoveredIndividualCount);
                    }
                    else if (propertyName == "CoveredIndividualVisibleCount")
                    {
                        if (isAscending)
                            return x.CoveredIndividualVisibleCount.CompareTo(y.CoveredIndividualVisibleCount);
                        else
                            return -x.CoveredIndividualVisibleCount.CompareTo(y.CoveredIndividualVisibleCount);
                    }
                    else
                    {
                        // String comparison is used for any other column. A null value sorts
                        // before any other value.
                        string l = x.Entity.Get<string>(propertyName, true);
                        string r = y.Entity.Get<string>(propertyName, true);
                        if (isAscending)
                            return string.Compare(l, r);
                        else
                            return -string.Compare(l, r);
                    }
                });

                // Both the view collection and the company's Employees are rewritten in the sorted
                // order, so saved data keeps the order shown.
                WindowVm.Employees.Clear();
                foreach (var employee in employees)
                    WindowVm.Employees.Add(employee);

                // I can't sort ->Employees since it's an ObservableCollection, so I have to create a list for the sort
                // then go back and write out each employee to the real structure.
                var companyVm = WindowVm.CompanyVm;
                AcaSupport.Prototypes.Company company = companyVm.Company;
                company.Employees.Clear();
                foreach (var employeeVm in employees)
                    company.Employees.Add(employeeVm.Employee);

            }

            private void EmployeeColumnCut_Click(object sender, RoutedEventArgs e)
            {
                employeeColumnCut();
            }

            private void employeeColumnCut()
            {
                employeeColumnCopy();

                string path = RadGridViewUtility.GetColumnPath(EmployeeGridColumnManager.Selector.SelectedColumns[0]);
                foreach (EmployeeViewModel employeeVm in ((Telerik.Windows.Controls.RadGridView)EmployeeGridColumnManager.Selector.SelectedColumns[0].DataControl).Items)
                {
                    if (employeeVm.Entity.AcdStatus != AcdStatus.Deleted)
                    {
                        employeeVm.Entity.Set(path, "");
                        ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, employeeVm.Employee);
                    }
                }
            }

            private void employeeColumnCopy()
            {
                string path = RadGridViewUtility.GetColumnPath(EmployeeGridColumnManager.Selector.SelectedColumns[0]);

                var grid = (Telerik.Windows.Controls.RadGridView)EmployeeGridColumnManager.Selector.SelectedColumns[0].DataControl;
                StringBuilder text = new StringBuilder();
                // Deleted rows are skipped, as in cut and paste, so a column copied and then
                // pasted back lines up with the same rows.
                foreach (EmployeeViewModel employee in grid.Items)
                    if (employee.Entity.AcdStatus != AcdStatus.Deleted)
                        text.AppendLine((employee.Entity.Get(path) ?? "").ToString());

                Clipboard.SetDataObject(text.ToString());
            }

            private void EmployeeColumnCopy_Click(object sender, RoutedEventArgs e)
            {
                employeeColumnCopy();
            }

            private void EmployeeColumnPaste_Click(object sender, RoutedEventArgs e)
            {
                employeeColumnPaste();
            }

            private void employeeColumnPaste()
            {
                string path = RadGridViewUtility.GetColumnPath(EmployeeGridColumnManager.Selector.SelectedColumns[0]);

                var grid = (Telerik.Windows.Controls.RadGridView)EmployeeGridColumnManager.Selector.SelectedColumns[0].DataControl;
                // Lines are split on '\n' after removing '\r'. Copy ends with a newline, so a
                // copied column has one more, empty, element than there are rows.
                var cells = Clipboard.GetText().Replace("\r", "").Split("\n".ToCharArray()).ToList();
                if (cells.Count == 0)
                    return;

                int count = 0;

                // Remark: Even though the count for good cells propagates through the loop, I am not sure what the intended
                // requirement should be at this point given that the cells are strings and not the bound types (i.e. ints to strings).
                foreach (EmployeeViewModel employeeVm in grid.Items)
                {
                    if (employeeVm.Entity.AcdStatus != AcdStatus.Deleted)
                    {
                        // Rows beyond the clipboard lines are set to empty. Rows marked Deleted
                        // are skipped and do not use up a line.
                        if (count >= cells.Count)
                            EmployeeUiShared.SetEmployeeProperty(employeeVm, path, "");
                        else
                            EmployeeUiShared.SetEmployeeProperty(employeeVm, path, cells[count++]);

                        // Need to readd syncretize calls.
                        EntityDefManager.Instance.RunSyncretizeHandlers(employeeVm.Employee);

                        ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, employeeVm.Employee);
                    }
                }
            }

            private void EmployeeColumnFind_Click(object sender, RoutedEventArgs e)
            {
                columnFind();
            }

            FindDialog m_findDialog = null;
            Telerik.Windows.Controls.GridViewBoundColumnBase m_lastSearchColumn = null;
            Entity m_lastFoundEntity = null;

            private void columnFind()
            {
                // If there is a dialog box active, cancel this request
                if (m_findDialog != null)
                    return;

                FindDialog dlg = new FindDialog();
                dlg.Owner = PreparerWindow.Instance;
                m_findDialog = dlg;
                // The reference is cleared on close, so only one find dialog can be open at a
                // time.
                dlg.Closed += delegate { m_findDialog = null; };
                dlg.Show(false, findText, replaceText);
            }

            private void replaceText(string findText, string replaceText, bool matchCase, bool matchEntireCellContents, bool isReplaceAllSelected)
            {
                findText = findText ?? "";
                replaceText = replaceText ?? "";

                if (isReplaceAllSelected)
                {
                    // Just do the replace all here.
                    if (EmployeeGridColumnManager.Selector.SelectedColumns.Count == 0)
                        return;

                    m_lastSearchColumn = EmployeeGridColumnManager.Selector.SelectedColumns[0];
                    var columnPath = RadGridViewUtility.GetColumnPath(m_lastSearchColumn);

                    // Search all of the employees and do a replace.
                    foreach (var employeeVm in WindowVm.Employees)
                    {
                        // Replace All goes through every employee in the list that is not
                        // marked Deleted. Cells with no match are written back unchanged.
                        if (employeeVm.Entity.AcdStatus == AcdStatus.Deleted)
                            continue;
                        string value = employeeVm.Entity.Get<string>(columnPath, true);
                        employeeVm.Entity.Set(columnPath, executeReplace(value, findText, replaceText, matchCase, matchEntireCellContents));
                    }
                }
                else
                {
                    // A single replace needs an earlier find. It writes only to the entity last
                    // found in the last searched column.
                    if (m_lastSearchColumn == null)
                        return;
                    if (m_lastFoundEntity == null)
                        return;

                    var columnPath = RadGridViewUtility.GetColumnPath(m_lastSearchColumn);
                    string value = m_lastFoundEntity.Get<string>(columnPath, true);
                    m_lastFoundEntity.Set(columnPath, executeReplace(value, findText, replaceText, matchCase, matchEntireCellContents));
                }
            }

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
                        // Whole-cell, case-insensitive match uses the current culture, the same
                        // comparison getIsSearchMatch uses, so find and replace agree on what
                        // matches.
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
                        return System.Text.RegularExpressions.Regex.Replace(value, System.Text.RegularExpressions.Regex.Escape(findText), replaceText.Replace("$", "$$"), RegexOptions.IgnoreCase);
                }
            }

            private void findText(string findText, bool matchCase, bool matchEntireCellContents)
            {
                if (EmployeeGridColumnManager.Selector.SelectedColumns.Count != 0)
                {
                    // Choosing a different column restarts the search, so "Find Next" state never
                    // carries over from a different column.
                    if (m_lastSearchColumn != EmployeeGridColumnManager.Selector.SelectedColumns[0])
                        m_lastFoundEntity = null;
                    m_lastSearchColumn = EmployeeGridColumnManager.Selector.SelectedColumns[0];
                }

                if (m_lastSearchColumn == null)
                    return;

                int revolveIndex = -1;
                var columnPath = RadGridViewUtility.GetColumnPath(m_lastSearchColumn);

                // First see if we did a "Find Next" if so, get the index of where we are.
                if (m_lastFoundEntity != null)
                {
                    EmployeeViewModel lastFoundEmployeeVm = WindowVm.Employees.Where(vm => vm.Entity == m_lastFoundEntity).SingleOrDefault();
                    // If the last found entity is no longer in the list, IndexOf returns -1. The
                    // increment below then starts the search at 0.
                    revolveIndex = WindowVm.Employees.IndexOf(lastFoundEmployeeVm);
                }

                // Always advance the revolveIndex.
                revolveIndex++;

                // Wraps past the last row back to the first. A "Find Next" from the last employee
                // therefore continues at index 0.
                if (revolveIndex >= WindowVm.Employees.Count)
                    revolveIndex = 0;

                // Now setup a single iteration so there is no infinite loop.
                // This list will start from the revolveIndex and extend to the end, then start from 0 and go until the revolveIndex.
                // Once this list is traversed, the find is concluded.
                List<int> indexes = Enumerable.Range(revolveIndex, WindowVm.Employees.Count - revolveIndex).ToList();
                if (revolveIndex > 0)
                    indexes.AddRange(Enumerable.Range(0, revolveIndex));

                // Search all of the employees starting with the one after the last one found.
                foreach (int index in indexes)
                {
                    EmployeeViewModel employeeVm = WindowVm.Employees[index];
                    string value = employeeVm.Entity.Get<string>(columnPath, true);

                    if (getIsSearchMatch(value, findText, matchCase, matchEntireCellContents))
                    {
                        m_lastFoundEntity = employeeVm.Entity;
                        setSelectedEmployee(employeeVm);

                        var grid = (Telerik.Windows.Controls.RadGridView)m_lastSearchColumn.DataControl;
                        grid.CurrentCellInfo = new Telerik.Windows.Controls.GridViewCellInfo(employeeVm, m_lastSearchColumn);
                        // Puts the found cell into edit mode so the match can be changed right
                        // away.
                        grid.BeginEdit();
                        break;
                    }
                }
            }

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

            private void employeeColumnSort()
            {
                string path = RadGridViewUtility.GetColumnPath(EmployeeGridColumnManager.Selector.SelectedColumns[0]);
                sort(path, m_employeeSortDirections);
            }

            private Dictionary<string, bool> m_employeeSortDirections = new Dictionary<string, bool>();

            private void EmployeeColumnImportCsvFile_Click(object sender, RoutedEventArgs e)
            {
                columnImportCsvFile();
            }

            private void columnImportCsvFile()
            {
                // Ask the user for the import file
                OpenFileDialog openFileDialog = new OpenFileDialog();
                openFileDialog.Filter = "All Files|*.*";
                openFileDialog.Title = "Select Import File";
                var dr = openFileDialog.ShowDialog(PreparerWindow.Instance);
                if (!dr.HasValue || !dr.Value)
                    return;    // Cancelled the dialog.

                try
                {
                    var lines = System.IO.File.ReadAllLines(openFileDialog.FileName);
                    string path = RadGridViewUtility.GetColumnPath(EmployeeGridColumnManager.Selector.SelectedColumns[0]);

                    Dictionary<EmployeeViewModel, string> importItems = new Dictionary<EmployeeViewModel, string>();
                    Dictionary<string, string> errors = new Dictionary<string, string>();

                    bool isFirstLine = true;
                    foreach (string line in lines)
                    {
                        // Get the SSN and the value.  Then find the SSN in the employee page.  If found, then set the value.
                        // If not found, then alert the user from the list of SSNs in the error, unless it's the first line,
                        // in that case, we'll just assume that there was an error reading the SSN and skip the value.
                        string[] nv = line.Split(",".ToCharArray());
                        // Each line needs at least "ssn,value". Columns after the second are
                        // ignored, and so are commas inside the value, since only nv[1] is used.
                        if (nv.Length >= 2)
                        {
                            string ssn = nv[0].Replace("-", "");
                            // The SSN is compared with dashes removed on both sides, and an
                            // employee with no SSN yet matches no line. SingleOrDefault throws if
                            // two employees share an SSN, and the catch below then reports it and
                            // ends the import with nothing applied.
                            EmployeeViewModel employeeVm = WindowVm.Employees.Where(vm => Employee(vm.Employee).Ssn != null && Employee(vm.Employee).Ssn.Replace("-", "") == ssn).SingleOrDefault();
                            if (employeeVm == null)
                            {
                                // Unmatched SSNs are reported only after at least one line has
                                // matched. A header line, or any unmatched lines before the first
                                // match, are dropped silently.
                                if(!isFirstLine)
                                    errors[ssn] = nv[1];
                            }
                            else
                            {
                                // If a later line has the same SSN, it replaces the earlier value
                                // for that employee.
                                importItems[employeeVm] = nv[1];
                                isFirstLine = false;
                            }
                        }
                    }

                    if (errors.Count > 0)
                    {
                        ImportCsvFileErrorsWindow dlg = new ImportCsvFileErrorsWindow();
                        dlg.Owner = PreparerWindow.Instance;
                        // The user can cancel after seeing the unmatched SSNs. Nothing has been
                        // written yet, because values are applied only after every line has been
                        // read.
                        if (!dlg.ShowDialog(errors))
                            return;
                    }

                    // Now go back and set everything.
                    foreach (var kvp in importItems)
                    {
                        EmployeeUiShared.SetEmployeeProperty(kvp.Key, path, kvp.Value);

                        // Need to readd syncretize calls.
                        EntityDefManager.Instance.RunSyncretizeHandlers(kvp.Key.Employee);

                        ValidationManager.Instance.ValidateEmployeeData(WindowVm.CompanyVm.Company, kvp.Key.Employee);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Import File", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }

            private void EmployeeColumnContextMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e)
            {
                System.Windows.Controls.Label header = sender as System.Windows.Controls.Label;
                if (header == null)
                {
                    e.Handled = true;
                    return;
                }

                if (!EmployeeGridColumnManager.OnContextMenuOpening((Telerik.Windows.Controls.GridView.GridViewHeaderCell)header.Parent, header.ContextMenu, header.Content.ToString()))
                    e.Handled = true;
            }

            private void EmployeeColumnFindAndReplace_Click(object sender, RoutedEventArgs e)
            {
                columnFindAndReplace();
            }

            private void columnFindAndReplace()
            {
                // If there is a dialog box active, cancel this request
                if (m_findDialog != null)
                    return;

                FindDialog dlg = new FindDialog();
                dlg.Owner = PreparerWindow.Instance;
                m_findDialog = dlg;
                dlg.Closed += delegate { m_findDialog = null; };
                dlg.Show(true, findText, replaceText);
            }

            #endregion

            #region Interface IClipboardItemHandler

            public void HandleControlKey(Key key)
            {
                // Clipboard hotkeys work only from a grid cell or while a column is selected. In
                // text boxes, the control keeps its own copy and paste.
                if (Keyboard.FocusedElement.GetType() != typeof(Telerik.Windows.Controls.GridView.GridViewCell)
                    && EmployeeGridColumnManager.Selector.SelectedColumns.Count == 0 && CoveredIndividualGridColumnManager.Selector.SelectedColumns.Count == 0)
                    return;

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

            #endregion

            #region Employee Grid Context Menu


            private void EmployeeRowCut_Click(object sender, RoutedEventArgs e)
            {
                employeeRowCut();
            }

            private void employeeRowCut()
            {
                Employee employee = Employee(((EmployeeViewModel)employeesGrid.SelectedItem).Employee);
                if (employee == null)
                    return;

                // Rule: Once put in deleted state, no longer allow modification.
                if (employee.AcdStatus == AcdStatus.Deleted)
                    return;

                // Copy to clipboard
                employeeRowCopy();

                // In addition to copy, empty out all the data.
                employee.CoveredIndividuals.Clear();
                employee.ClearData();
            }

            private void EmployeeRowCopy_Click(object sender, RoutedEventArgs e)
            {
                employeeRowCopy();
            }

            private void employeeRowCopy()
            {
                Entity entity = ((EmployeeViewModel)employeesGrid.SelectedItem).Entity;
                if (entity == null)
                    return;

                StringBuilder text = new StringBuilder();

                // Skips the first grid column, the row numbers. Copy and paste both
                // skip it, so the tab-separated cells line up.
                bool firstTime = false;

                foreach (var column in employeesGrid.Columns)
                {
                    if (!firstTime)
                        firstTime = true;
                    else
                    {
                        string path = RadGridViewUtility.GetColumnPath((Telerik.Windows.Controls.GridViewBoundColumnBase)column);
                        object value = entity.Get(path);
                        if (value == null)
                            value = "";

                        text.Append(value);
                        // Every value is followed by a tab, including the last one. A copied row
                        // therefore pastes back as its columns plus one trailing empty cell.
                        text.Append("\t");
                    }
                }

                Clipboard.SetDataObject(text.ToString());
            }

            private void EmployeeRowPaste_Click(object sender, RoutedEventArgs e)
            {
                employeeRowPaste();
            }

            private void employeeRowPaste()
            {
                Entity entity = ((EmployeeViewModel)employeesGrid.SelectedItem).Entity;
                if (entity == null)
                    return;

                // Rule: Once put in deleted state, no longer allow modification.
                if (entity.AcdStatus == AcdStatus.Deleted)
                    return;

                // Only the first row's cells are pasted. Line endings and later rows are dropped
                // before splitting.
                var cells = Clipboard.GetText().Replace("\r", "").Split("\n".ToCharArray())[0].Split("\t".ToCharArray()).ToList();
                if (cells.Count == 0)
                    return;

                // Remark: Even though the count for good cells propagates through the loop, I am not sure what the intended
                // requirement should be at this point given that the cells are strings and not the bound types (i.e. ints to strings).
                int count = 0;
                bool firstTime = false;

                foreach (var column in employeesGrid.Columns)
                {
                    if (!firstTime)
                        firstTime = true;
                    else
                    {
                        // Stops at the first column with no clipboard cell left, so the remaining
                        // columns keep their values.
                        if (count >= cells.Count)
                            return;

                        string path = RadGridViewUtility.GetColumnPath((Telerik.Windows.Controls.GridViewBoundColumnBase)column);
                        entity.Set(path, cells[count++]);
                    }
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

            #endregion

            #region Employees Grid HotKey Operations

            public void Cut()
            {
                // Priority order: a selected employee column, then a selected covered-individual
                // column, then selected covered-individual rows.
                if (EmployeeGridColumnManager.Selector.SelectedColumns.Count > 0)
                    employeeColumnCut();
                else if (CoveredIndividualGridColumnManager.Selector.SelectedColumns.Count > 0)
                    coveredIndividualColumnCut();
                else if (coveredIndividualsGrid.SelectedItems.Count > 0)
                    coveredIndividualRowCut();
            }

            public void Copy()
            {
                if (EmployeeGridColumnManager.Selector.SelectedColumns.Count > 0)
                    employeeColumnCopy();
                else if (CoveredIndividualGridColumnManager.Selector.SelectedColumns.Count > 0)
                    coveredIndividualColumnCopy();
                else if (coveredIndividualsGrid.SelectedItems.Count > 0)
                    coveredIndividualRowCopy();
            }

            public void Paste()
            {
                if (EmployeeGridColumnManager.Selector.SelectedColumns.Count > 0)
                    employeeColumnPaste();
                else if (CoveredIndividualGridColumnManager.Selector.SelectedColumns.Count > 0)
                    coveredIndividualColumnPaste();
                else if (coveredIndividualsGrid.SelectedItems.Count > 0)
                    coveredIndividualRowPaste();
            }

            public void Find()
            {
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
                columnImportCsvFile();
            }

            #endregion

            #region Covered Individual Grid Context Menu

            private void EmployeeRowContextMenu_Opened(object sender, RoutedEventArgs e)
            {
                Telerik.Windows.Controls.RadRowItem rowItem = (Telerik.Windows.Controls.RadRowItem)((Telerik.Windows.Controls.GridView.GridViewCell)((RowNumberPresenter)((ContextMenu)sender).PlacementTarget).Parent).ParentRow;
                object rowItemObj = rowItem.Item;
                setSelectedEmployee((EmployeeViewModel)rowItemObj);
            }

            private void CoveredIndividualColumnCopy_Click(object sender, RoutedEventArgs e)
            {
                coveredIndividualColumnCopy();
            }

            private void coveredIndividualColumnCopy()
            {
                string path = RadGridViewUtility.GetColumnPath(CoveredIndividualGridColumnManager.Selector.SelectedColumns[0]);

                var grid = (Telerik.Windows.Controls.RadGridView)CoveredIndividualGridColumnManager.Selector.SelectedColumns[0].DataControl;
                StringBuilder text = new StringBuilder();
                foreach (CoveredIndividualViewModel coveredInd in grid.Items)
                {
                    if (coveredInd.Entity.GetIsDisabledField(path) || coveredInd.Entity.AcdStatus == AcdStatus.Deleted)
                        continue;
                    text.AppendLine((coveredInd.Entity.Get(path) ?? "").ToString());
                }

                Clipboard.SetDataObject(text.ToString());
            }

            private void CoveredIndividualColumnPaste_Click(object sender, RoutedEventArgs e)
            {
                coveredIndividualColumnPaste();
            }

            private void coveredIndividualColumnPaste()
            {
                string path = RadGridViewUtility.GetColumnPath(CoveredIndividualGridColumnManager.Selector.SelectedColumns[0]);

                var grid = (Telerik.Windows.Controls.RadGridView)CoveredIndividualGridColumnManager.Selector.SelectedColumns[0].DataControl;
                var cells = Clipboard.GetText().Replace("\r", "").Split("\n".ToCharArray()).ToList();
                if (cells.Count == 0)
                    return;

                // Refuses to paste when there are fewer lines than the rows filled below.
                // The trailing empty element from a copy counts toward this total.
                if (cells.Count < grid.Items.OfType<CoveredIndividualViewModel>().Where(ci=> !ci.Entity.GetIsDisabledField(path) && ci.Entity.AcdStatus != AcdStatus.Deleted).Count())
                {
                    MessageBox.Show("The clipboard contains fewer items than the grid.  Unable to paste.", "Paste Clipboard", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                int count = 0;

                foreach (CoveredIndividualViewModel coveredInd in grid.Items)
                {
                    // Disabled fields and Deleted rows are skipped and do not use up a line. Lines
                    // that are not used are ignored.
                    if (!coveredInd.Entity.GetIsDisabledField(path) && coveredInd.Entity.AcdStatus != AcdStatus.Deleted)
                    {
                        coveredInd.Entity.Set(path, cells[count++]);
                        ValidationManager.Instance.ValidateCoveredIndividualData(WindowVm.CompanyVm.Company, WindowVm.SelectedEmployee.Employee, coveredInd.CoveredIndividual);
                    }
                }

                ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);

                EmployeeUiShared.ResetSelectedEmployeeHasCoveredIndividualErrors();
            }

            private void CoveredIndividualRowCut_Click(object sender, RoutedEventArgs e)
            {
                coveredIndividualRowCut();
            }

            private void coveredIndividualRowCut()
            {
                if (coveredIndividualsGrid.SelectedItems.Count == 0)
                    return;

                // Copy to clipboard
                coveredIndividualRowCopy();

                foreach (CoveredIndividualViewModel coveredInd in coveredIndividualsGrid.SelectedItems)
                {
                    bool firstTime = false;

                    foreach (var column in coveredIndividualsGrid.Columns)
                    {
                        if (!firstTime)
                            firstTime = true;
                        else
                        {
                            string path = RadGridViewUtility.GetColumnPath((Telerik.Windows.Controls.GridViewBoundColumnBase)column);
                            if (!coveredInd.Entity.GetIsDisabledField(path))
                                    coveredInd.Entity.Set(path, "");
                        }
                    }
                }
            }

            private void CoveredIndividualRowCopy_Click(object sender, RoutedEventArgs e)
            {
                coveredIndividualRowCopy();
            }

            private void coveredIndividualRowCopy()
            {
                StringBuilder text = new StringBuilder();

                foreach (CoveredIndividualViewModel selectedCoveredInd in coveredIndividualsGrid.Items)
                {
                    // since the order of the selected eployees can be different than the order that they are presented in the collection
                    // we'll iterate thru all the employees and add the selections to the stringbuilder
                    if (coveredIndividualsGrid.SelectedItems.Contains(selectedCoveredInd))
                    {

                        //iterate thru each field (except the first)
                        bool firstTime = false;

                        foreach (var column in coveredIndividualsGrid.Columns)
                        {
                            if (!firstTime)
                                firstTime = true;
                            else
                            {
                                string path = RadGridViewUtility.GetColumnPath((Telerik.Windows.Controls.GridViewBoundColumnBase)column);
                                object value = selectedCoveredInd.Entity.Get(path);
                                if (value == null)
                                    value = "";

                                text.Append(value);
                                text.Append("\t");
                            }
                        }

                        // Rows are written in grid order, not selection order, so a multi-row copy
                        // keeps the displayed order.
                        text.Append("\n");
                    }
                }

                Clipboard.SetDataObject(text.ToString());
            }

            private void CoveredIndividualRowPaste_Click(object sender, RoutedEventArgs e)
            {
                coveredIndividualRowPaste();
            }

            private void coveredIndividualRowPaste()
            {
                var cells = Clipboard.GetText().Replace("\r", "").Split("\n".ToCharArray()).ToList();
                if (cells.Count == 0)
                    return;

                // Remark: I wouldn't expect an empty line to ever get to the else statment given the multiline edit
                // changes to the grid for the Covered Individual list.  I did see it once on the clipboard header named
                // a "string []" type so I didn't really know what to do on it.  If an empty line is expected to getinto the
                // clipboard then take off the if/else of this statement to force a row paste.
                string firstTrimmed = cells[0].TrimEnd();
                // Only the first clipboard line is pasted, into the single selected row. An empty
                // first line pastes nothing. TrimEnd keeps a leading tab of an empty first field.
                if (firstTrimmed.Trim() == "")
                    return;

                CoveredIndividualViewModel coveredInd = (CoveredIndividualViewModel)coveredIndividualsGrid.SelectedItem;
                if (coveredInd.Entity.AcdStatus == AcdStatus.Deleted)
                    return;

                var row = firstTrimmed.Split("\t".ToCharArray()).ToList();
                if (row.Count == 0)
                    return;

                int count = 0;
                bool firstTime = false;

                foreach (var column in coveredIndividualsGrid.Columns)
                {
                    if (!firstTime)
                        firstTime = true;
                    else
                    {
                        if (count >= row.Count)
                            return;

                        string path = RadGridViewUtility.GetColumnPath((Telerik.Windows.Controls.GridViewBoundColumnBase)column);

                        // Don't allow change on disabled fields. A disabled field still uses up
                        // its value, as coveredIndividualRowCopy writes one for every column.
                        string value = row[count++];
                        if (!coveredInd.Entity.GetIsDisabledField(path))
                            coveredInd.Entity.Set(path, value);
                    }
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

            private void CoveredIndividualRowContextMenu_Opened(object sender, RoutedEventArgs e)
            {
                Telerik.Windows.Controls.RadRowItem rowItem = (Telerik.Windows.Controls.RadRowItem)((Telerik.Windows.Controls.GridView.GridViewCell)((RowNumberPresenter)((ContextMenu)sender).PlacementTarget).Parent).ParentRow;
                object rowItemObj = rowItem.Item;
                CoveredIndividualViewModel coveredInd = (CoveredIndividualViewModel)rowItemObj;

                //  Account for right clicking a non-selected row
                if (!coveredIndividualsGrid.SelectedItems.Contains(coveredInd))
                    coveredIndividualsGrid.SelectedItem = coveredInd;

                CoveredIndividual(coveredInd.CoveredIndividual);
                Employee(WindowVm.SelectedEmployee.Employee);
            }

            private void CoveredIndividualColumnCut_Click(object sender, RoutedEventArgs e)
            {
                coveredIndividualColumnCut();
            }

            private void coveredIndividualColumnCut()
            {
                // First copy to clipboard
                coveredIndividualColumnCopy();

                // Now wipe out the data in this column
                string path = RadGridViewUtility.GetColumnPath(CoveredIndividualGridColumnManager.Selector.SelectedColumns[0]);

                // The first covered individual row should always be the employee (IsEmployeeCoveredIndividual).
                foreach (CoveredIndividualViewModel coveredInd in ((Telerik.Windows.Controls.RadGridView)CoveredIndividualGridColumnManager.Selector.SelectedColumns[0].DataControl).Items)
                {
                    // The row flagged IsEmployee is skipped, because its identifying fields come
                    // from the employee itself. Disabled fields are kept, as in row cut.
                    if (!((CoveredIndividual)coveredInd.Entity).IsEmployee && !coveredInd.Entity.GetIsDisabledField(path) && coveredInd.Entity.AcdStatus!=AcdStatus.Deleted)
                    {
                        coveredInd.Entity.Set(path, "");
                        ValidationManager.Instance.ValidateCoveredIndividualData(WindowVm.CompanyVm.Company, WindowVm.SelectedEmployee.Employee, coveredInd.CoveredIndividual);
                    }
                }

                ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);
                EmployeeUiShared.ResetSelectedEmployeeHasCoveredIndividualErrors();
            }

            private void EmployeeHeader_Click(object sender, MouseButtonEventArgs e)
            {
                EmployeeGridColumnManager.OnColumnHeaderClick((Telerik.Windows.Controls.GridView.GridViewHeaderCell)((System.Windows.Controls.Label)sender).Parent);
            }

            private void CoveredIndividualHeader_Click(object sender, MouseButtonEventArgs e)
            {
                CoveredIndividualGridColumnManager.OnColumnHeaderClick((Telerik.Windows.Controls.GridView.GridViewHeaderCell)((System.Windows.Controls.Label)sender).Parent);
            }

            #endregion

            #region Covered Individuals Grid

            bool m_isResettingSelectedCoveredIndividual = false;
            CoveredIndividualViewModel m_previouslySelectedCoveredIndividual = null;

            private void CoveredIndividualsGrid_SelectedCellsChanged(object sender, Telerik.Windows.Controls.GridView.GridViewSelectedCellsChangedEventArgs e)
            {
                // Pretty sure this handler is fired before the column is selected (the column
                // selection is triggered by ALT-MouseLeftButtonDown().  If we don't have this
                // check here, then any change goes back to row selection mode such that the
                // column can never be selected.
                if (CoveredIndividualGridColumnManager.Selector.IsSelectingColumn)
                    return;

                if (m_isResettingSelectionUnit)
                    return;

                if (m_isResettingSelectedCoveredIndividual)
                    return;

                CoveredIndividualGridColumnManager.Selector.SelectedColumns.Clear();

                CoveredIndividualViewModel newSelectedCoveredIndividual = null;
                CoveredIndividualViewModel previousSelectedCoveredIndividual = null;

                // Get the currently selected item which is in the removed grid cells list.
                if (e.RemovedCells.Count > 0 && e.RemovedCells[0] != null)
                    previousSelectedCoveredIndividual = (CoveredIndividualViewModel)e.RemovedCells[0].Item;

                // Get the next selection item which is in the addeded grid cells list.
                if (e.AddedCells.Count > 0)
                    newSelectedCoveredIndividual = (CoveredIndividualViewModel)e.AddedCells[0].Item;

                // Run syncretize for updating fields on changed covered individuals.
                if (previousSelectedCoveredIndividual != null && WindowVm.CoveredIndividuals.Contains(previousSelectedCoveredIndividual) && newSelectedCoveredIndividual != previousSelectedCoveredIndividual && previousSelectedCoveredIndividual != m_previouslySelectedCoveredIndividual)
                {
                    // Run the syncretize on the fields of this covered individual.
                    EntityDefManager.Instance.RunSyncretizeHandlers(previousSelectedCoveredIndividual.CoveredIndividual);

                    // Validate the fields on this covered individual.
                    ValidationManager.Instance.ValidateCoveredIndividualData(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee, previousSelectedCoveredIndividual.CoveredIndividual);
                    ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);
                }

                m_previouslySelectedCoveredIndividual = previousSelectedCoveredIndividual;

                // set this boolean so that we don't reenter when set to null.
                m_isResettingSelectedCoveredIndividual = true;

                // When setting to null, set the selection unit, selection mode.
                if (!setToRowSelectionMode2())
                    WindowVm.SelectedCoveredIndividual = null;

                WindowVm.SelectedCoveredIndividual = newSelectedCoveredIndividual;

                // Clear the flag
                m_isResettingSelectedCoveredIndividual = false;
            }

            private bool setToRowSelectionMode2()
            {
                bool isInRowSelectionMode = true;

                // If the grid is not in row selection mode, then put it in that mode.
                if (coveredIndividualsGrid.SelectionUnit != Telerik.Windows.Controls.GridView.GridViewSelectionUnit.FullRow || coveredIndividualsGrid.SelectionMode != System.Windows.Controls.SelectionMode.Single)
                {
                    m_isResettingSelectionUnit = true;
                    coveredIndividualsGrid.SelectionUnit = Telerik.Windows.Controls.GridView.GridViewSelectionUnit.FullRow;
                    // The covered individuals grid goes back to Extended mode so multiple rows can
                    // be selected for row cut and copy. The employees grid always returns to
                    // Single.
                    coveredIndividualsGrid.SelectionMode = System.Windows.Controls.SelectionMode.Extended;
                    m_isResettingSelectionUnit = false;

                    isInRowSelectionMode = false;
                }

                return isInRowSelectionMode;
            }

            private void CoveredIndividualColumnContextMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e)
            {
                System.Windows.Controls.Label header = (System.Windows.Controls.Label)sender;
                Telerik.Windows.Controls.GridViewBoundColumnBase column = ((Telerik.Windows.Controls.GridView.GridViewHeaderCell)header.Parent).DataColumn;

                // Right-clicking an unselected header selects that column first, so menu actions
                // use the column that was clicked.
                if (!CoveredIndividualGridColumnManager.Selector.SelectedColumns.Contains(column))
                    CoveredIndividualGridColumnManager.OnColumnHeaderClick((Telerik.Windows.Controls.GridView.GridViewHeaderCell)header.Parent);

                // Figure out if this is a checkbox header item.  If so hide the Select Deselect All menu item.
                var menu = (MenuItem)LogicalTreeHelper.FindLogicalNode(header.ContextMenu, "coveredIndividualSelectDeselectMenuItem");

                // With no rows there is nothing to inspect, so the menu item is hidden.
                if (WindowVm.CoveredIndividuals.Count == 0)
                {
                    menu.Visibility = Visibility.Collapsed;
                    return;
                }

                string path = RadGridViewUtility.GetColumnPath(column);
                object value = WindowVm.CoveredIndividuals[0].Entity.Get(path);
                // The select/deselect menu is shown only when the first row's value in the column
                // is a bool. A null or non-bool value hides it.
                if (value == null || value.GetType() != typeof(bool))
                {
                    menu.Visibility = Visibility.Collapsed;
                    return;
                }

                menu.Visibility = Visibility.Visible;
            }

            #endregion

            #region Employee Navigation

            private void FirstEmployeeButton_Click(object sender, RoutedEventArgs e)
            {
                // Error check.
                if (WindowVm.SelectedEmployee == null || WindowVm.Employees.Count == 0)
                    return;

                WindowVm.SelectedEmployee = WindowVm.Employees[0];
                employeesGrid.ScrollIntoView(WindowVm.SelectedEmployee);
            }

            private void PrevEmployeeButton_Click(object sender, RoutedEventArgs e)
            {
                // Error check.
                if (WindowVm.SelectedEmployee == null || WindowVm.Employees.Count == 0)
                    return;

                // Go back one.
                int i = WindowVm.Employees.IndexOf(WindowVm.SelectedEmployee);

                // Can't go back at first one.
                if (i == 0)
                    return;

                WindowVm.SelectedEmployee = WindowVm.Employees[--i];
                employeesGrid.ScrollIntoView(WindowVm.SelectedEmployee);
            }

            private void NextEmployeeButton_Click(object sender, RoutedEventArgs e)
            {
                // Error check.
                if (WindowVm.SelectedEmployee == null || WindowVm.Employees.Count == 0)
                    return;

                // Advance one.
                int i = WindowVm.Employees.IndexOf(WindowVm.SelectedEmployee);

                // Can't advance at last one.
                if (i == (WindowVm.Employees.Count - 1))
                    return;

                WindowVm.SelectedEmployee = WindowVm.Employees[++i];
                employeesGrid.ScrollIntoView(WindowVm.SelectedEmployee);
            }

            private void LastEmployeeButton_Click(object sender, RoutedEventArgs e)
            {
                // Error check.
                if (WindowVm.SelectedEmployee == null || WindowVm.Employees.Count == 0)
                    return;

                WindowVm.SelectedEmployee = WindowVm.Employees[WindowVm.Employees.Count - 1];
                employeesGrid.ScrollIntoView(WindowVm.SelectedEmployee);
            }

            #endregion

            #region Grid Control

            private void grid_PreviewKeyDown(object sender, KeyEventArgs e)
            {
                // Make sure a control key is depressed first.
                if ((Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.Control)
                    return;

                // Ignore all of these control combinations.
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

            private void grid_PreparingCellForEdit(object sender, Telerik.Windows.Controls.GridViewPreparingCellForEditEventArgs e)
            {
                // If the parent cell has an error background, it is an error cell.
                // In that case the textboxes will not know that they are in an error condition.
                // We are converting the value of the invalid property to itself in this case by the use of
                // FireForcePropertyChanged.
                bool err = false;
                Telerik.Windows.Controls.GridView.GridViewCell parent = e.EditingElement.ParentOfType<Telerik.Windows.Controls.GridView.GridViewCell>();
                if (parent != null)
                {
                    // The cell containing the editing element has the data context of the row entity.
                    EntityViewModel entVM = (EntityViewModel)parent.DataContext;
                    if(entVM.Entity.AcdStatus==AcdStatus.Deleted)
                    {
                        // Rows marked Deleted are never editable.
                        e.Cancel = true;
                        parent.IsInEditMode = false;
                        return;
                    }

                    Brush bg = parent.Background;
                    // The error state is read from the cell background by comparing brush
                    // references with the named resources. A brush that looks the same but is a
                    // different instance does not count.
                    err = bg != null && ((bg == (Brush)TryFindResource("ErrorBackgroundBrush")) || (bg == (Brush)TryFindResource("HighlightedErrorBackgroundBrush")));
                }

                // There is a chance that entering edit mode causes the size of the cell to change.  When that happens,
                // the edit element can become blurry.  This gets the edit element to snap to the pixel boundary so that
                // is not blurry.  There are still some blurry issues, but this at least takes care of when the text is
                // about to start in edit mode.  It doesn't take care of the issues where it expands slightly mid edit (such
                // as when the control bar is visible and normally hidden).
                e.EditingElement.SnapsToDevicePixels = true;

                _prepareCheckBoxCell(e, e.EditingElement as CheckBox, parent, err);
                _prepareTextBoxCell(e, e.EditingElement as TextBox, parent, err);
                _prepareComboBoxCell(e, e.EditingElement as ComboBox, parent, err);
            }

            private void _prepareCheckBoxCell(Telerik.Windows.Controls.GridViewPreparingCellForEditEventArgs e, CheckBox checkBox, Telerik.Windows.Controls.GridView.GridViewCell parent, bool isErrCell)
            {
                if (checkBox == null)
                    return;

                // Apply the data context from parent to allow for binding
                checkBox.DataContext = parent.DataContext;

                // Hack the appearance
                checkBox.Margin = new Thickness(1.2, 0, 0, 0);
                checkBox.Width = 14.4;
                checkBox.HorizontalAlignment = HorizontalAlignment.Center;
                checkBox.VerticalAlignment = VerticalAlignment.Stretch;

                // If the mouse is over the check box, I can apply the mouse logic and optionally flip the checkbox
                // value for an error cell.
                bool isMouseOver = checkBox.GetIsMouseOverElement(new Thickness(0, 0, -0.4, 0), null);
                if (isErrCell)
                {
                    // The checked state is captured before the deferred check. If the click on an
                    // error cell did not toggle the box, it is flipped here and pushed to the
                    // source. FireForcePropertyChanged then refreshes the error highlight.
                    bool oldValue = checkBox.IsChecked.Value;
                    Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(delegate
                    {
                        if (isMouseOver)
                        {
                            if (checkBox.IsChecked == oldValue)
                            {
                                // This is a click
                                checkBox.IsChecked = !checkBox.IsChecked;

                                var be = checkBox.GetBindingExpression(CheckBox.IsCheckedProperty);
                                if (be != null)
                                    be.UpdateSource();
                            }
                        }

                        // This will allow for validation highlight colors to update based on apparent the change in checkbox value.
                        ((EntityViewModel)e.Row.DataContext).Entity.FireForcePropertyChanged(RadGridViewUtility.GetColumnPath((Telerik.Windows.Controls.GridViewBoundColumnBase)parent.Column), checkBox.IsChecked);
                    }));
                }

                // Can't have the checkbox start editing if not a mouse over.
                if (!isMouseOver)
                    e.Cancel = true;

                checkBox.KeyUp += delegate(object s, KeyEventArgs e2)
                {
                    // The "1" and "X" keys also toggle the box.
                    if (e2.Key == Key.D1 || e2.Key == Key.X)
                        checkBox.IsChecked =!checkBox.IsChecked;
                };

                // Get bindings applied
                checkBox.SetBinding(CheckBox.IsCheckedProperty, new Binding(((MyGridViewCheckBoxColumn)e.Column).DataMemberBinding.Path.Path) { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });

                checkBox.Checked += delegate(object s2, RoutedEventArgs e2)
                {
                    // Revalidate whenever the checkbox is checked, since dependent fields (such as the middle
                    // name on the covered individuals grid) act on this flag.
                    if (e.Column.DataControl == employeesGrid)
                        validateSelectedEmployee();
                    else
                        validateSelectedCoveredIndividual();
                };
            }

            private void _prepareTextBoxCell(Telerik.Windows.Controls.GridViewPreparingCellForEditEventArgs e, TextBox textBox, Telerik.Windows.Controls.GridView.GridViewCell parent, bool isErrCell)
            {
                if (textBox == null)
                    return;

                textBox.DataContext = parent.DataContext;
                // Forcing a property change with the current value lets the editor pick up the
                // error state its cell already shows.
                if (isErrCell)
                {
                    ((EntityViewModel)e.Row.DataContext).Entity.FireForcePropertyChanged(RadGridViewUtility.GetColumnPath((Telerik.Windows.Controls.GridViewBoundColumnBase)parent.Column), textBox.Text);
                }

                textBox.Padding = new Thickness(1, 4, 0, 0);
                // Columns formatted "0.00" are amounts and are right-aligned while editing. All
                // other columns are left-aligned.
                textBox.TextAlignment = ((Telerik.Windows.Controls.GridViewBoundColumnBase)e.Column).DataFormatString == "0.00" ? TextAlignment.Right : TextAlignment.Left;

                // Danger: I can't believe I have to revert back to normal.  Apparently these cells inherited bold from the
                // header cell and is not reverting.  Do not change this to inherit because inherit does not work here.
                textBox.FontWeight = System.Windows.FontWeights.Normal;

                textBox.LostFocus += delegate(object s2, RoutedEventArgs e2)
                {
                    if (e.Column.DataControl == employeesGrid)
                        validateSelectedEmployee();
                    else
                        validateSelectedCoveredIndividual();
                };
            }

            private void _prepareComboBoxCell(Telerik.Windows.Controls.GridViewPreparingCellForEditEventArgs e, ComboBox comboBox, Telerik.Windows.Controls.GridView.GridViewCell parent, bool isErrCell)
            {
                if (comboBox == null)
                    return;

                comboBox.DataContext = parent.DataContext;
                if (isErrCell)
                {
                    ((EntityViewModel)e.Row.DataContext).Entity.FireForcePropertyChanged(RadGridViewUtility.GetColumnPath((Telerik.Windows.Controls.GridViewBoundColumnBase)parent.Column), comboBox.SelectedValue);
                }

                // Needed to fine tune spacing on these controls
                comboBox.Padding = new Thickness(8, 2, 0, 0);

                // Danger: I can't believe I have to revert back to normal.  Apparently these cells inherited bold from the
                // header cell and is not reverting.  Do not change this to inherit because inherit does not work here.
                comboBox.FontWeight = System.Windows.FontWeights.Normal;

                comboBox.SelectionChanged += delegate(object s2, SelectionChangedEventArgs e2)
                {
                    if (e.Column.DataControl == employeesGrid)
                        validateSelectedEmployee();
                    else
                        validateSelectedCoveredIndividual();
                };
            }

            private void validateSelectedCoveredIndividual()
            {
                // Validate that this covered individual has good data.
                if (WindowVm.SelectedCoveredIndividual != null)
                {
                    ValidationManager.Instance.ValidateCoveredIndividualData(WindowVm.CompanyVm.Company,
                        WindowVm.SelectedEmployee.Employee, WindowVm.SelectedCoveredIndividual.CoveredIndividual);

                    // Now revalidate the employee
                    ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);
                }

                // Thou shalt have error on employee if covered individual fails validation.
                EmployeeUiShared.ResetSelectedEmployeeHasCoveredIndividualErrors();
            }

            private void mainControl_Loaded(object sender, RoutedEventArgs e)
            {
                HelpIntegration.HookUiHelp(this, true);
            }

            #endregion

            #region Ribbon Wizard - Context Menu

            private void EmployeeColumnSelectDeselectAll(object sender, RoutedEventArgs e)
            {
                EmployeeUiShared.SelectDeselectAll(RadGridViewUtility.GetColumnPath(EmployeeGridColumnManager.Selector.SelectedColumns[0]));
            }

            private void CoveredIndividualColumnSelectDeselectAll(object sender, RoutedEventArgs e)
            {
                string path = RadGridViewUtility.GetColumnPath(CoveredIndividualGridColumnManager.Selector.SelectedColumns[0]);

                //iterate though all covered inds
                object firstObj = WindowVm.CoveredIndividuals[0].Entity.Get(path);
                foreach (CoveredIndividualViewModel coveredIndVM in WindowVm.CoveredIndividuals)
                {
                    // Every row is set to the opposite of the first row's value. For example, with
                    // values (true, false, true), all three become false. The value is assumed to
                    // be a bool, which the header menu checks before showing this item.
                    coveredIndVM.Entity.Set(path, !(bool)firstObj);
                    ValidationManager.Instance.ValidateCoveredIndividualData(PreparerWindow.Instance.Vm.CompanyVm.Company, PreparerWindow.Instance.Vm.SelectedEmployee.Employee, coveredIndVM.CoveredIndividual);
                }

                // Validate the selected employee
                validateSelectedEmployee();
                EmployeeUiShared.ResetSelectedEmployeeHasCoveredIndividualErrors();
            }

            #endregion

            #region Event Handlers

            private void SsnTextbox_LostFocus(object sender, RoutedEventArgs e)
            {
                TextBox tb = (TextBox)sender;
                tb.Text = formatSsn(tb.Text);
                validateSelectedEmployee();
            }

            private void validateSelectedEmployee()
            {
                if (WindowVm.SelectedEmployee == null)
                    return;

                ValidationManager.Instance.ValidateEmployeeData(WindowVm.CompanyVm.Company, WindowVm.SelectedEmployee.Employee);
            }

            private string formatSsn(string ssn)
            {
                string text = ssn.Trim().Replace("-", "");

                // Check if it is possible to format.
                if (!Regex.IsMatch(text, @"^[0-9]{9}$"))
                    return ssn;

                // Inserts dashes in the 3-2-4 layout. For example, "123456789" becomes
                // "123-45-6789". Input that already has dashes is stripped first, so reformatting
                // gives the same result.
                text = text.Substring(0, 3) + "-" + text.Substring(3, 2) + "-" + text.Substring(5);
                return text;

            }

            private void EmpShareTextBox_LostFocus(object sender, RoutedEventArgs e)
            {
                TextBox tb = (TextBox)sender;
                tb.Text = formatDollars(tb.Text);
                validateSelectedEmployee();
            }

            private string formatDollars(string text1)
            {
                string text = text1.Trim();
                if (text == "")
                    return text;

                decimal data = 0;
                if (!decimal.TryParse(text, out data))
                    return text;

                // Truncates toward zero to whole cents rather than rounding. For example, 12.349
                // becomes 1234.9, truncates to 1234, then times 0.01 gives 12.34. For -12.349 the
                // result is -12.34. The result keeps the scale the multiplication produces, so
                // ToString may show extra trailing zeros.
                data = decimal.Truncate(data * 100) * (decimal).01;

                return data.ToString();
            }

            private void ZipCodeTextBox_LostFocus(object sender, RoutedEventArgs e)
            {
                TextBox tb = (TextBox)sender;
                tb.Text = formatZipCode(tb.Text);
                validateSelectedEmployee();

            }

            private string formatZipCode(string zipCode)
            {
                string text = zipCode.Trim().Replace("-", "");

                // Check if it is possible to format.
                if (!Regex.IsMatch(text, @"^[0-9]{5,9}$"))
                    return zipCode;

                // A plain 5-digit code gets no dash.
                if (text.Length == 5)
                    return text;

                // Everything after the fifth digit goes after a dash. For example, "123456789"
                // becomes "12345-6789", and a 7-digit "1234567" becomes "12345-67".
                text = text.Substring(0, 5) + "-" + text.Substring(5);
                return text;

            }

            private void CoveredIndividualsGrid_ToolTipOpening(object sender, ToolTipEventArgs e)
            {
                // This is not a true centralized event handler because for some reason the tooltip events don't bubble up.
                e.Handled = true;
                FrameworkElement elem = (FrameworkElement)sender;
                var cell = (Telerik.Windows.Controls.GridView.GridViewCell)elem.TemplatedParent;
                EntityViewModel entVM = (EntityViewModel)cell.DataContext;

                // A data context of null indicates the cell is in edit mode
                // so I won't bother with a tooltip (as error cells show a red border).
                if (entVM == null)
                {
                    // A single space replaces the tooltip instead of null, so no text is shown.
                    elem.ToolTip = " ";
                    return;
                }

                Telerik.Windows.Controls.GridViewBoundColumnBase column = cell.DataColumn;
                string property = RadGridViewUtility.GetColumnPath(column);
                // Only errors belonging to the current step or an earlier one produce a tooltip.
                // Errors for later steps stay hidden.
                var error = entVM.ValidationErrors.FirstOrDefault(err => err.PropertyName == property && err.StepIndex <= PreparerWindow.Instance.Vm.CurrentStep.StepIndex);
                if (error == null)
                {
                    elem.ToolTip = " ";
                    return;
                }

                if (!string.IsNullOrEmpty(error.HoverText))
                {
                    e.Handled = false;
                    elem.ToolTip = error.HoverText;
                }
            }

            private void coveredIndividualsGrid_BeginningEdit(object sender, Telerik.Windows.Controls.GridViewBeginningEditRoutedEventArgs e)
            {
                // We are beginning an edit of a covered individual grid.  At this point I am taking this opportunity to
                // deselect the columns on the employee grid.
                EmployeeGridColumnManager.Selector.SelectedColumns.Clear();

                // If IsEmployee, the identifying properties of CoveredIndividual are bound to the same memory address as Employee.
                // Return and don't allow those columns to be edited.
                CoveredIndividualViewModel ci = (CoveredIndividualViewModel)((FrameworkElement)e.Cell).DataContext;
                if (CoveredIndividual(ci.CoveredIndividual).IsEmployee)
                {
                    // If these are equal true, then this is an employee.
                    string columnPath = RadGridViewUtility.GetColumnPath(e.Cell.DataColumn);
                    // For the employee's own covered-individual row these columns show the
                    // employee's data, so editing them here is cancelled.
                    if (columnPath == "Ssn" || columnPath == "Dob" || columnPath == "FirstName" || columnPath == "MiddleName" || columnPath == "LastName" || columnPath == "Suffix")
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

            private bool m_isResettingSelectedEmployee = false;
            private EmployeeViewModel m_previouslySelectedEmployee = null;

            private void EmployeeControl_Revalidate(object sender, RoutedEventArgs e)
            {
                if (m_isResettingSelectedEmployee)
                    return;

                validateSelectedEmployee();
            }

            #endregion

            #region Interface IDeleteMultipleEntitiesHandler

            private void EmployeeRowDeleteMultiple_Click(object sender, RoutedEventArgs e)
            {
                RemoveMultipleEmployees();
            }

            public void RemoveMultipleEmployees()
            {
                RemoveMultipleEmployeesWindow dlg = new RemoveMultipleEmployeesWindow();
                dlg.Owner = PreparerWindow.Instance;

                dlg.ShowDialog(m_acaDoc.Company);

                // Since the employee grid editor might be in an edit mode on the SSN cell, this removal could cause it to fail on the
                // VERIFY_TEXT event because it can't find a currently selected employee which should be obvious it can't, but the
                // Telerik editing doesn't release until forced (or more properly a new employee selected or the editing element
                // goes out of scope in a visible way).
                object dataContext = employeesGrid.DataContext;
                // Resetting the DataContext forces the grid to drop an editor that is still
                // attached to an employee the dialog may have removed.
                employeesGrid.DataContext = null;
                employeesGrid.DataContext = dataContext;
            }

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

            #endregion

            public void HandleMenu(MenuItem menu)
            {
            }

            #region Interface IAddMultipleEntitiesHandler

            private void EmployeeRowInsertMultiple_Click(object sender, RoutedEventArgs e)
            {
                AddMultipleEmployees();
            }

            public void AddMultipleEmployees()
            {
                int count = 0;

                AddMultipleEmployeesWindow dlg = new AddMultipleEmployeesWindow();
                dlg.Owner = PreparerWindow.Instance;
                if (!dlg.ShowDialog(ref count))
                    return;

                // Each addition selects the new employee, so the last one added stays selected.
                for (int i = 0; i < count; i++)
                {
                    addEmployee();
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

            #endregion

            private void setSelectedEmployee(EmployeeViewModel employeeVm)
            {
                // The previous flag value is saved and restored rather than cleared. A call nested
                // inside another reset therefore does not re-enable the selection handlers too
                // early.
                bool memberIsResetingSelectedEmployee = m_isResettingSelectedEmployee;
                m_isResettingSelectedEmployee = true;

                employeesGrid.SelectedItem = employeeVm;
                WindowVm.SelectedEmployee = employeeVm;
                EmployeeUiShared.ResetCoveredIndividuals(false);

                m_isResettingSelectedEmployee = memberIsResetingSelectedEmployee;
            }
        }
    }
}
