/*
 * Code-behind for a WPF user control that edits employees and their covered individuals in two
 * Telerik RadGridView grids and an entry tab. Init wraps each company employee in an
 * EmployeeViewModel inside WindowVm.Employees, subscribes its PropertyChanged to
 * EmployeeUiShared.OnPropertyChanged and validates it; SetStep then picks the highlighted column
 * category and the visible tab. Selection changes in both grids pass through SelectedCellsChanged
 * handlers that are guarded by the m_isResetting flags, so that selection changes made by the code
 * itself do not re-enter them. Column and row commands (cut, copy, paste, find, replace, sort, CSV
 * import) act on the column picked through the grid column managers' selectors, write through
 * Entity.Get and Set, and revalidate through ValidationManager. When change tracking is on,
 * removing a record that was not newly added goes through correction helpers instead of taking it
 * out of the collections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using AcaSupport;
using AcaSupport.F1095B;
using AcaSupport.F1095B.Y2017;
using AcaPreparer.Y2017;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using GridViewColumn = Telerik.Windows.Controls.GridViewColumn;
using Microsoft.Win32;
using System.Text;
using System.IO;
using System.Collections.ObjectModel;
using System.Collections;
using System.Text.RegularExpressions;
using System.Windows.Controls.Primitives;

namespace AcaPreparer.F1095B.Y2017
{
	using static PreparerWindow.ViewModel;

	public partial class EmployeeUi : UserControl, IProcessStepUiNew, IEmployeeEditor
	{
		/// <summary>
		/// Holds the dropdown source lists as dependency properties, so bindings in the markup pick
		/// up new lists when loadLists assigns them after Init creates this object.
		/// </summary>
		public class ViewModel : DependencyObject
		{
			public static DependencyProperty StatesProperty = DependencyProperty.Register("States", typeof(ObservableCollection<string>), typeof(EmployeeUi.ViewModel));
			public ObservableCollection<string> States
			{
				get { return (ObservableCollection<string>)GetValue(StatesProperty); }
				set { SetValue(StatesProperty, value); }
			}

			public static readonly DependencyProperty PolicyOriginCodesProperty = DependencyProperty.Register("PolicyOriginCodes", typeof (ObservableCollection<string>),
				typeof (ViewModel));
			public ObservableCollection<string> PolicyOriginCodes
			{
				get { return (ObservableCollection<string>)GetValue(PolicyOriginCodesProperty); }
				set { SetValue(PolicyOriginCodesProperty, value); }
			}

			public static DependencyProperty CountryCodesProperty = DependencyProperty.Register("CountryCodes", typeof(ObservableCollection<string>), typeof(EmployeeUi.ViewModel));
			public ObservableCollection<string> CountryCodes
			{
				get { return (ObservableCollection<string>)GetValue(CountryCodesProperty); }
				set { SetValue(CountryCodesProperty, value); }
			}

			public static readonly DependencyProperty CoverageProvidersProperty = DependencyProperty.Register("CoverageProviders", typeof (ObservableCollection<string>),
				typeof (ViewModel));
			public ObservableCollection<string> CoverageProviders
			{
				get { return (ObservableCollection<string>)GetValue(CoverageProvidersProperty); }
				set { SetValue(CoverageProvidersProperty, value); }
			}
		}

		/// <summary>
		/// Casts the window's company to the Y2017 Company type; any other runtime type throws
		/// InvalidCastException.
		/// </summary>
		private Company COMPANY() { return (Company)WindowVm.CompanyVm.Company; }
		/// <summary>
		/// Casts a prototype employee to the Y2017 Employee. A wrong runtime type throws, so
		/// callers must only pass entities created for this form year.
		/// </summary>
		private static Employee AsEmployee(AcaSupport.Prototypes.Employee employee) { return (Employee)employee; }
		private static CoveredIndividual COVERED_INDIVIDUAL(AcaSupport.Prototypes.CoveredIndividual coveredIndividual) { return (CoveredIndividual)coveredIndividual; }

		/// <summary>
		/// Each value maps to a column category string in the StepMode setter, and that string is
		/// compared against the ColumnCategory of every employee grid column.
		/// </summary>
		public enum StepModes
		{
			ContactInfo,
			PolicyOriginCode,
			CoveredIndividuals,
			ElectronicDelivery,
			CoverageProvider
		}

		private List<EmployeeViewModel> m_selectedEmployees = new List<EmployeeViewModel>();

		private AcaDoc m_acaDoc;
		private bool hasLoaded = false;
		private bool employeesGridScrollAtLeftmost = true;
		private bool coveredIndividualsGridScrollAtLeftmost = true;
		private bool hookedUpCoveredIndividualsGridScrollBars;
		/// <summary>
		/// Remembers the last sort direction used for each property path (true means ascending), so
		/// that repeated sorts on the same column alternate.
		/// </summary>
		private Dictionary<string, bool> m_employeeSortDirections = new Dictionary<string, bool>();
		private List<CoverageProvider> m_coverageProviders;

		public PreparerWindow.ViewModel WindowVm { get; set; }
		public ViewModel Vm { get; set; }

		/// <summary>
		/// Hands both grids to the two column managers so that each can reach the other grid when
		/// it handles column selection.
		/// </summary>
		public EmployeeUi()
		{
			InitializeComponent();
			EmployeeGridColumnManager.LeftGrid = employeesGrid;
			EmployeeGridColumnManager.CoveredIndividualsColumn = (MyGridViewHasChangedColumn)coveredIndividualsColumn;
			EmployeeGridColumnManager.CoveredIndividualsGrid = coveredIndividualsGrid;
			CoveredIndividualGridColumnManager.Grid = coveredIndividualsGrid;
			CoveredIndividualGridColumnManager.EmployeeLeftGrid = employeesGrid;
		}

		/// <summary>
		/// Detaches the shared PropertyChanged handler from every employee loaded by Init or added
		/// later, so that handler stops being called for them, then drops the binding source.
		/// </summary>
		public void Cleanup()
		{
			foreach (EmployeeViewModel employeeVm in WindowVm.Employees) {
				unsubscribeFromEvents(employeeVm);
			}
			DataContext = null;
		}

		/// <summary>
		/// Runs once the employee grid exists. It hides the splitter shadows while the grid is
		/// scrolled to the left edge, applies the ContactInfo highlights, selects the first
		/// employee, and then closes the loading window opened elsewhere.
		/// </summary>
		private void employeesGrid_Loaded(object sender, RoutedEventArgs e)
		{
			GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[employeesGrid] = false;
			GridViewSplitterManager.FixHeaderRowColumnSplitters(employeesGrid);
			GridViewSplitterManager.CollapseAllRowColumnSplitterShadows(employeesGrid);
			if (employeesGrid.IsLoaded) {
				hookupEmployeesGridScrollbars();
			}

			Logger.Log("Initializing view mode...");
			StepMode = StepModes.ContactInfo;
			if (WindowVm.Employees.Count > 0) {
				setSelectedEmployee(WindowVm.Employees[0]);
			}
			IndeterminateLoadingWindow.HideLoading();
		}

		/// <summary>
		/// Finds the horizontal scroll bar in the grid's template by its part name. If the template
		/// has not produced it yet, nothing is attached and the shadows stay in their initial
		/// state.
		/// </summary>
		private void hookupEmployeesGridScrollbars()
		{
			var scrollBar = employeesGrid.ChildrenOfType<ScrollBar>().Where((b) => { return b.Name == "PART_HorizontalScrollBar"; }).FirstOrDefault();
			if (scrollBar != null) {
				scrollBar.ValueChanged += horizontalScrollBar1_ValueChanged;
			}
		}

		/// <summary>
		/// Shadows are forced hidden only on the first load. Later loads recollapse them unless the
		/// shared state records them as visible, so a grid reloaded while scrolled keeps its
		/// shadows.
		/// </summary>
		private void coveredIndividualsGrid_Loaded(object sender, RoutedEventArgs e)
		{
			if (!hasLoaded) {
				GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[coveredIndividualsGrid] = false;
				GridViewSplitterManager.CollapseAllRowColumnSplitterShadows(coveredIndividualsGrid);
			}
			GridViewSplitterManager.FixHeaderRowColumnSplitters(coveredIndividualsGrid);
			if (!GridViewSplitterManager.AreSplitterShadowsVisibleForGrid.ContainsKey(coveredIndividualsGrid) || !GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[coveredIndividualsGrid]) {
				GridViewSplitterManager.CollapseRowColumnSplitterShadows(coveredIndividualsGrid, null, true);
			}
			hasLoaded = true;
		}

		/// <summary>
		/// The work is queued at Render priority so it runs after the newly selected tab has laid
		/// out the grid. The ScrollChanged handler is attached only while the scroll bar hookup has
		/// not yet succeeded.
		/// </summary>
		private void coveredIndividualsTab_Selected(object sender, RoutedEventArgs e)
		{
			coveredIndividualsGrid.Dispatcher.BeginInvoke(new Action(() =>
			{
				if (coveredIndividualsGrid.IsLoaded) {
					hookupCoveredIndividualsGridScrollbars();
					if (!hookedUpCoveredIndividualsGridScrollBars) {
						var scrollViewer = coveredIndividualsGrid.ChildrenOfType<ScrollViewer>().FirstOrDefault();
						if (scrollViewer != null) {
							scrollViewer.ScrollChanged += coveredIndividualsGrid_ScrollViewer_ScrollChanged;
						}
					}
				}
			}), System.Windows.Threading.DispatcherPriority.Render);
		}

		/// <summary>
		/// Acts as a retry for the scroll bar hookup. Once the hookup flag is set, the handler
		/// detaches itself, and it attempts the hookup whenever the viewer reports a visible
		/// horizontal scroll bar.
		/// </summary>
		private void coveredIndividualsGrid_ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
		{
			var scrollViewer = sender as ScrollViewer;
			if(scrollViewer == null) {
				return;
			}
			if (hookedUpCoveredIndividualsGridScrollBars) {
				scrollViewer.ScrollChanged -= coveredIndividualsGrid_ScrollViewer_ScrollChanged;
			}
			if (scrollViewer.ComputedHorizontalScrollBarVisibility == Visibility.Visible) {
				hookupCoveredIndividualsGridScrollbars();
			}
		}

		/// <summary>
		/// The flag is set only when the scroll bar part is actually found, and the ScrollChanged
		/// retry path depends on that.
		/// </summary>
		private void hookupCoveredIndividualsGridScrollbars()
		{
			var scrollBar = coveredIndividualsGrid.ChildrenOfType<ScrollBar>().Where((b) => { return b.Name == "PART_HorizontalScrollBar"; }).FirstOrDefault();
			if (scrollBar != null) {
				scrollBar.ValueChanged += coveredIndividualsGrid_HorizontalScrollBar_ValueChanged;
				hookedUpCoveredIndividualsGridScrollBars = true;
			}
		}

		/// <summary>
		/// Shows the frozen-column splitter shadows once content is scrolled more than 1 unit from
		/// the left and hides them again at 1 or less. The leftmost flag makes only the crossing of
		/// that threshold do any work; for example, going from 0 to 40 to 80 switches the shadows
		/// on once.
		/// </summary>
		private void horizontalScrollBar1_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			if(e.NewValue <= 1 && !employeesGridScrollAtLeftmost) {
				GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[employeesGrid] = false;
				GridViewSplitterManager.CollapseAllRowColumnSplitterShadows(employeesGrid);
				employeesGridScrollAtLeftmost = true;
			} else if(e.NewValue > 1 && employeesGridScrollAtLeftmost) {
				GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[employeesGrid] = true;
				GridViewSplitterManager.ShowAllRowColumnSplitterShadows(employeesGrid);
				employeesGridScrollAtLeftmost = false;
			}
		}

		/// <summary>
		/// Same threshold logic as the employee grid, kept in its own flag so each grid tracks its
		/// own scroll position.
		/// </summary>
		private void coveredIndividualsGrid_HorizontalScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			if(e.NewValue <= 1 && !coveredIndividualsGridScrollAtLeftmost) {
				GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[coveredIndividualsGrid] = false;
				GridViewSplitterManager.CollapseAllRowColumnSplitterShadows(coveredIndividualsGrid);
				coveredIndividualsGridScrollAtLeftmost = true;
			} else if(e.NewValue > 1 && coveredIndividualsGridScrollAtLeftmost) {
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
		/// The order matters. Vm and m_acaDoc must be set before loadLists, which reads
		/// m_acaDoc.Company and assigns Vm's lists. WindowVm's collections are replaced before any
		/// view models are added to them.
		/// </summary>
		public void Init(AcaDoc acaDoc, PreparerWindow.ViewModel windowVm)
		{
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

			// The SortBy column and its matching textbox appear only when at least one employee
			// has a non-empty SortBy value; an empty company hides them.
			sortByColumn.IsVisible = employees.Any(e => !string.IsNullOrEmpty(e.Get<string>("SortBy", true)));
			groupIdLabel.Visibility = sortByColumn.IsVisible ? Visibility.Visible : Visibility.Collapsed;
			groupIdTextbox.Visibility = sortByColumn.IsVisible ? Visibility.Visible : Visibility.Collapsed;

			employeeIdColumn.IsVisible = employees.Any(e => !string.IsNullOrEmpty(e.Get<string>("EmployeeId", true)));
			employeeIdLabel.Visibility = employeeIdColumn.IsVisible ? Visibility.Visible : Visibility.Collapsed;
			employeeIdTextbox.Visibility = employeeIdColumn.IsVisible ? Visibility.Visible : Visibility.Collapsed;

			WindowVm.Employees = new ObservableCollection<EmployeeViewModel>();
			WindowVm.CoveredIndividuals = new ObservableCollection<CoveredIndividualViewModel>();

			foreach (AcaSupport.Prototypes.Employee employee in employees)
			{
				// Both counts start at the model's current number of covered individuals, which
				// lets a later change in CoveredIndividualCount be compared against the loaded
				// value.
				EmployeeViewModel employeeVm = new EmployeeViewModel()
				{
					Employee = employee,
					ValidationErrors = employee.PropertyValidationErrors,
					HighlightedProperties = new ObservableCollection<string>(),
					CoveredIndividualCount = employee.CoveredIndividuals.Count,
					CoveredIndividualOriginalCount = employee.CoveredIndividuals.Count
				};

				/* 
				 * This is true of our ACA objects, no matter what drives this. 
				 * It fires up a property changed event. We want to ensure this
				 * is flagged as "no change". 
				 */
				employeeVm.Employee.HaveCoveredIndividualsChanged = false;

				// Once its all setup throw it into the list.
				WindowVm.Employees.Add(employeeVm);

				// Subscribing only after the HaveCoveredIndividualsChanged reset keeps the view
				// model setup itself from reaching the shared change handler.
				subscribeToEvents(employeeVm);
				ValidationManager.Instance.ValidateAllCoveredIndividuals(m_acaDoc.Company, employee);
			}

			// With no employees nothing is selected, and the covered individual view stays as it
			// is.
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
		/// Both company-independent and company-specific lists are recalculated before they are
		/// read by key; a key missing from either Lists dictionary throws.
		/// </summary>
		private void loadLists()
		{
			ListManager.Instance.CalculateLists();
			ListManager.Instance.CalculateLists(m_acaDoc.Company);

			Vm.PolicyOriginCodes = createDropdownListWithEmptySelection(ListManager.Instance.Lists["PolicyOriginCodes"]);
			Vm.CountryCodes = createDropdownListWithEmptySelection(GlobalListManager.Instance.Lists["CountryCodes"]);
			Vm.States = createDropdownListWithEmptySelection(GlobalListManager.Instance.Lists["States"]);
			
			m_coverageProviders = CoverageProvider.GetUniqueCoverageProviders(m_acaDoc.Company);
			// Coverage providers are reduced to unique entries for the company and shown by their
			// OCP id. The provider objects are kept in m_coverageProviders.
			Vm.CoverageProviders = createDropdownListWithEmptySelection(m_coverageProviders.Select(cp => cp.GetOcpId()));
		}

		/// <summary>
		/// Puts an empty string first so the user can clear a dropdown; for example, ["AL","AK"]
		/// becomes ["","AL","AK"].
		/// </summary>
		private ObservableCollection<string> createDropdownListWithEmptySelection(IEnumerable<string> items)
		{
			var emptySelectionList = new List<string>() { "" };
			emptySelectionList.AddRange(items);
			return new ObservableCollection<string>(emptySelectionList);
		}


		private void subscribeToEvents(EmployeeViewModel employeeVm)
		{
			employeeVm.Employee.PropertyChanged += EmployeeUiShared.OnPropertyChanged;
		}

		private void unsubscribeFromEvents(EmployeeViewModel employeeVm)
		{
			employeeVm.Employee.PropertyChanged -= EmployeeUiShared.OnPropertyChanged;
		}

		public UserControl Control
		{
			get { return this; }
		}

		/// <summary>
		/// For each known step, this sets the highlight category, chooses the tab, and scrolls the
		/// selected row so that the step's key column is in view. Any other step throws
		/// NotImplementedException before the covered individuals are reset.
		/// </summary>
		public void SetStep(ProcessStep step)
		{
			if (step == ProcessStepFlow.EmployeeInfoContactInfoStep) {
				StepMode = StepModes.ContactInfo;
				tabControl.SelectedItem = employeeEntryTab;
				var employee = employeesGrid.SelectedItem;
				if (employee != null) {
					employeesGrid.ScrollIntoView(employee, ssnColumn);
				}
			} else if (step == ProcessStepFlow.EmployeeInfoPolicyOriginCodeStep) {
				StepMode = StepModes.PolicyOriginCode;
				tabControl.SelectedItem = employeeEntryTab;
				var employee = employeesGrid.SelectedItem;
				if (employee != null) {
					employeesGrid.ScrollIntoView(employee, policyOriginCodeColumn);
				}
			} else if (step == ProcessStepFlow.EmployeeInfoCoveredIndividualsStep) {
				StepMode = StepModes.CoveredIndividuals;
				tabControl.SelectedItem = coveredIndividualsTab;
				var employee = employeesGrid.SelectedItem;
				if (employee != null) {
					employeesGrid.ScrollIntoView(employee, coveredIndividualsColumn);
				}
			} else if (step == ProcessStepFlow.EmployeeInfoElectronicDeliveryStep) {
				StepMode = StepModes.ElectronicDelivery;
				tabControl.SelectedItem = employeeEntryTab;
				var employee = employeesGrid.SelectedItem;
				if (employee != null) {
					employeesGrid.ScrollIntoView(employee, emailAddressColumn);
				}
			} else {
				throw new NotImplementedException();
			}
			EmployeeUiShared.ResetCoveredIndividuals(false);
		}

		/// <summary>
		/// Validates every employee first and then the company-level data.
		/// </summary>
		public void Validate()
		{
			ValidationManager.Instance.ValidateAllEmployees(m_acaDoc.Company);
			ValidationManager.Instance.ValidateCompanyData(m_acaDoc.Company);
		}

		/// <summary>
		/// Runs the handlers that EntityDefManager registers for the employee type. They are
		/// triggered when a row is left, pasted, imported or added.
		/// </summary>
		private void runEmployeeSyncretize(AcaSupport.Prototypes.Employee employee)
		{
			EntityDefManager.Instance.RunSyncretizeHandlers(employee);
		}

		/// <summary>
		/// Moves the user to the field named by a validation error. It selects the owning employee,
		/// finds a visible element tagged with the property, picks the tab by entity type, and
		/// scrolls the grid to the matching column. An error whose EntityId matches no employee is
		/// ignored.
		/// </summary>
		public void SetFocus(EntityValidationError error)
		{
			var employee = WindowVm.Employees.Where(e => e.Employee.EntityId == error.EntityId).SingleOrDefault();
			if (employee == null) {
				return;
			}

			setToRowSelectionMode();
			WindowVm.SelectedEmployee = employee;


			// An error with an empty property name only switches to the covered individuals tab;
			// no field is focused.
			if (error.PropertyName == "") {
				tabControl.SelectedItem = coveredIndividualsTab;
				return;
			}

			// The SSN error is harder to handle. It doesnt set is own textbox
			var focusClassFallback = FindVisualChild.GetAllChildren(this).OfType<FrameworkElement>()
				.Where(c =>
				{
					if (c.Tag == null) {
						return false;
					}
					// Tags are ';'-separated entries of the form KIND|Name; for example, the tag
					// "PROP|Ssn" matches an error whose PropertyName is "Ssn". Only PROP entries
					// count, and the first element in visual-tree order that matches gets the
					// focus.
					var tagList = c.Tag.ToString().Split(";".ToCharArray());
					foreach (var tag in tagList) {
						var tagSplit = tag.Split("|".ToCharArray());
						if (tagSplit.Length == 0) {
							return false;
						}
						if (tagSplit[0] == "PROP" && tagSplit[1] == error.PropertyName) {
							return true;
						}
					}
					return false;
				}).FirstOrDefault();
			if(focusClassFallback != null) {
				focusClassFallback.Focus();
			}
			
			if (error.EntityName == "Employee") {
				tabControl.SelectedItem = employeeEntryTab;
			} else {
				tabControl.SelectedItem = coveredIndividualsTab;
			}
			setFocusColumn(employee, error);
    }

		/// <summary>
		/// Column paths are compared exactly with the error's property name; if no bound column has
		/// that path, the grid does not scroll.
		/// </summary>
		private void setFocusColumn(EmployeeViewModel employee, EntityValidationError error)
		{
			foreach(var column in employeesGrid.Columns.OfType<GridViewBoundColumnBase>()) {
				if(RadGridViewUtility.GetColumnPath(column) == error.PropertyName) {
					employeesGrid.ScrollIntoView(employee, column);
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
      finishAddEmployee(addExistingEmployee(AsEmployee(employee)));
    }

    /// <summary>
    /// After the row is added, this scrolls it into view, shows the entry tab and puts the cursor
    /// in the SSN box so typing starts there.
    /// </summary>
    private void finishAddEmployee(EmployeeViewModel employeeVm)
    {
      employeesGrid.ScrollIntoView(employeeVm);
      tabControl.SelectedItem = employeeEntryTab;
      ssnTextbox.Focus();
    }

		/// <summary>
		/// New employees default to country code US when the constructor leaves CountryCode empty.
		/// </summary>
		private EmployeeViewModel addEmployee()
		{
			var employee = new Employee();
			if (string.IsNullOrEmpty(employee.CountryCode)) {
				employee.CountryCode = "US";
			}
			return addExistingEmployee(employee);
		}

		/// <summary>
		/// Adds the employee to the company model and to WindowVm.Employees and selects it before
		/// syncretizing. The syncretize handlers and the special covered individual behavior
		/// therefore see an employee that is already selected.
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

			// Indexes the first covered individual directly, so under change tracking the list
			// must hold at least one entry at this point; an empty list would throw.
			if(Entity.IsChangeTrackingEnabled) {
				employeeVm.Employee.CoveredIndividuals[0].AcdStatus = AcdStatus.Added;
			}

			return employeeVm;
		}

		public void AddCoveredIndividual()
		{
			addCoveredIndividual();
		}

		/// <summary>
		/// Needs a selected employee. The new record is added to the model, the grid list and the
		/// count, and is then validated before the employee, so that employee-level checks can see
		/// it.
		/// </summary>
		private CoveredIndividualViewModel addCoveredIndividual()
		{
			var coveredIndividual = new AcaSupport.F1095B.Y2017.CoveredIndividual();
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

		/// <summary>
		/// The dialog returns the requested count through the ref argument; a cancelled dialog adds
		/// nothing. The grid scrolls to the first of the new rows, for example the first of three.
		/// </summary>
		public void AddMultipleCoveredIndividuals()
		{
			int numberOfNewCoveredIndividuals = 0;

			var addMultipleCoveredIndividualsWindow = new AddMultipleCoveredIndividualsWindow
			{
				Owner = PreparerWindow.Instance
			};
			if (!addMultipleCoveredIndividualsWindow.ShowDialog(ref numberOfNewCoveredIndividuals))
			{
				return;
			}
			CoveredIndividualViewModel civm = null;
			for (int i = 0; i < numberOfNewCoveredIndividuals; i++)
			{
				var newCivm = addCoveredIndividual();
				if (i == 0)
				{
					civm = newCivm;
				}
			}
			coveredIndividualsGrid.ScrollIntoView(civm);
			tabControl.SelectedItem = coveredIndividualsTab;
		}

		/// <summary>
		/// Under change tracking, an employee that existed before this session is handed to
		/// RemoveEmployeeForCorrection and stays selected. Otherwise it is removed from both the
		/// view model and model lists, and the row at the same position, or the new last row, is
		/// selected.
		/// </summary>
		public void RemoveSelectedEmployee()
		{
			if (WindowVm.SelectedEmployee == null)
			{
				return; // no row selected to remove
			}

			EmployeeViewModel employeeVmToSelectLater = null;
			EmployeeViewModel previouslySelectedEmployee = WindowVm.SelectedEmployee;

			// Cancels a pending cell edit first so that it cannot write into a row that is about
			// to be removed.
			employeesGrid.CancelEdit();

			if (Entity.IsChangeTrackingEnabled && previouslySelectedEmployee.Employee.AcdStatus != AcdStatus.Added) {
				// Dont remove the employee during a correction. Set them as deleted.
				m_isResettingSelectedEmployee = true;
				EmployeeUiShared.RemoveEmployeeForCorrection(previouslySelectedEmployee.Employee);
				m_isResettingSelectedEmployee = false;
				employeeVmToSelectLater = previouslySelectedEmployee;
			} else {
				// Remove the employee view model from the grid
				int index = WindowVm.Employees.IndexOf(previouslySelectedEmployee);
				WindowVm.Employees.Remove(previouslySelectedEmployee);

				ObservableCollection<AcaSupport.Prototypes.Employee> modelEmployeeCollection = COMPANY().Employees;
				// Also remove it from the actual model
				modelEmployeeCollection.Remove(previouslySelectedEmployee.Employee);

				// The model list is kept parallel to WindowVm.Employees, so its count serves as
				// the bound. For example, removing index 2 of 3 leaves 2 rows and index 1 is
				// selected; removing the only row gives index -1 and nothing is selected.
				if (index >= modelEmployeeCollection.Count) {
					index--;
				}
				if (index >= 0) {
					// Select a different employee to replace the one that was removed
					employeeVmToSelectLater = WindowVm.Employees[index];
				} else {
					employeeVmToSelectLater = null;
				}
			}

			// Since they are removed, they can't have any errors
			AggregatedSummaryValidationErrors.Instance.RemoveAll((e) => { return e.EntityId == previouslySelectedEmployee.Entity.EntityId; });

			SessionEdits.RemoveEmployee(previouslySelectedEmployee.Employee);
			// Put the covered individuals back in their correct state
			EmployeeUiShared.ResetCoveredIndividuals(false);

			// Update the selection to the new employee
			if(employeeVmToSelectLater != null) {
				WindowVm.SelectedEmployee = employeeVmToSelectLater;
			}
		}

		/// <summary>
		/// Rows already marked Deleted or Duplicate cannot be removed again. The position is
		/// measured among visible rows, meaning those not Deleted or Duplicate, so that after
		/// removal the neighbouring visible row can be selected.
		/// </summary>
		public void RemoveSelectedCoveredIndividual()
		{
			if(WindowVm.SelectedCoveredIndividual == null || WindowVm.SelectedCoveredIndividual.CoveredIndividual.AcdStatus == AcdStatus.Deleted || WindowVm.SelectedCoveredIndividual.CoveredIndividual.AcdStatus == AcdStatus.Duplicate) {
				return;
			}
			CoveredIndividualViewModel civmToRemove = WindowVm.SelectedCoveredIndividual;

			// Remove all errors that match the to-be-removed entity
			AggregatedSummaryValidationErrors.Instance.RemoveAll((e) => { return e.EntityId == civmToRemove.Entity.EntityId; });

			CoveredIndividualViewModel civmToSelectLater = null;

			// cancel whatever the user was last editing
			coveredIndividualsGrid.CancelEdit();

			// Determine the index of the selected covered individual in the displayed list
			int index = WindowVm.CoveredIndividuals.Where(i => i.CoveredIndividual.AcdStatus != AcdStatus.Deleted && i.CoveredIndividual.AcdStatus != AcdStatus.Duplicate).FindIndex(i => i == civmToRemove);
			if (Entity.IsChangeTrackingEnabled && civmToRemove.CoveredIndividual.AcdStatus != AcdStatus.Added)
			{
				EmployeeUiShared.RemoveCoveredIndividualForCorrection(civmToRemove.CoveredIndividual);
				civmToSelectLater = civmToRemove;
			}
			else 
			{
				// erase the selected covered individual from the GRID view model
				WindowVm.SelectedCoveredIndividual = null;
				WindowVm.CoveredIndividuals.Remove(civmToRemove);

				// erase selected covered individual from the MODEL
				AsEmployee(WindowVm.SelectedEmployee.Employee).CoveredIndividuals.Remove(civmToRemove.CoveredIndividual);
				// When the count reaches zero, HasCoveredIndividuals is cleared as well.
				WindowVm.SelectedEmployee.CoveredIndividualCount--;
				if (WindowVm.SelectedEmployee.CoveredIndividualCount == 0)
				{
					WindowVm.HasCoveredIndividuals = false;
				}

				// select the covered individual at the same position
				if (index < WindowVm.CoveredIndividuals.Count)
				{
					// there is a subsequent covered individual, so select it
					civmToSelectLater = WindowVm.CoveredIndividuals[index];
				}
				else if (WindowVm.CoveredIndividuals.Count > 0)
				{
					// no remaining covered individual with the original index, so select the last covered individual
					civmToSelectLater = WindowVm.CoveredIndividuals[WindowVm.CoveredIndividuals.Count - 1];
				}
			}

			// Determine the index of the selected covered individual in the displayed list
			var nonToBeCorrectedPreviouslyRemovedCoveredIndividuals = WindowVm.CoveredIndividuals.Where(i => i.CoveredIndividual.AcdStatus != AcdStatus.Deleted && i.CoveredIndividual.AcdStatus != AcdStatus.Duplicate);
			// Selection is chosen from the rows still visible. For example, with visible [A,B,C],
			// removing B at index 1 selects C; removing C at index 2 selects the new last row, B.
			var visibleCoveredIndividualCount = nonToBeCorrectedPreviouslyRemovedCoveredIndividuals.Count();
			if (index > -1 && index < visibleCoveredIndividualCount)
			{
				// there is a subsequent covered individual, so select it
				civmToSelectLater = nonToBeCorrectedPreviouslyRemovedCoveredIndividuals.ElementAt(index);
			}
			else if (visibleCoveredIndividualCount > 0)
			{
				// no remaining covered individual with the original index, so select the last covered individual
				civmToSelectLater = nonToBeCorrectedPreviouslyRemovedCoveredIndividuals.ElementAt(visibleCoveredIndividualCount - 1);
			}

			/*
			 * Set the contact info errors.
			 */
			ValidationManager.Instance.ValidateAllCoveredIndividuals(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);

			// Have to do more select stuff inside of this function to maintain scroll
			if (civmToSelectLater != null 
				&& WindowVm.CoveredIndividuals.IndexOf(civmToSelectLater) > -1)
			{
				WindowVm.SelectedCoveredIndividual = civmToSelectLater;
			}

			// Put the covered individuals back in their correct state
			EmployeeUiShared.PerformActionWhilePreservingScrollViewerOffsets(coveredIndividualsGrid, new Action(() => EmployeeUiShared.ResetCoveredIndividuals(civmToSelectLater != null)));
		}

		/// <summary>
		/// Write-only: assigning a mode recomputes the highlighted properties of every employee; an
		/// undefined enum value throws.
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
		/// Collects, from the employee grid's columns only, the last path segment of each column
		/// whose ColumnCategory equals the given category; for example, the path "Employee.Ssn"
		/// adds "Ssn". Column types that are not listed keep an empty category and never match.
		/// Every employee's HighlightedProperties is then replaced with that list.
		/// </summary>
		private void setHighlights(string columnCategory)
		{
			var properties = new List<string>();
			new Action<RadGridView>((grid) =>
			{
				foreach (var c in grid.Columns)
				{
					string category = "";
					string path = "";
					if (c is MyGridViewCheckBoxColumn)
					{
						var column = (MyGridViewCheckBoxColumn)c;
						category = column.ColumnCategory;
						path = column.DataMemberBinding.Path.Path;
					}
					else if (c is MyGridViewComboBoxColumn)
					{
						var column = (MyGridViewComboBoxColumn)c;
						category = column.ColumnCategory;
						path = column.DataMemberBinding.Path.Path;
					}
					else if (c is MyGridViewDataColumn)
					{
						var column = (MyGridViewDataColumn)c;
						category = column.ColumnCategory;
						path = column.DataMemberBinding.Path.Path;
					}
					else if (c is MyGridViewDataColumn2)
					{
						var column = (MyGridViewDataColumn2)c;
						category = column.ColumnCategory;
						path = column.DataMemberBinding.Path.Path;
					}
					else if (c is SsnDataColumn)
					{
						var column = (SsnDataColumn)c;
						category = column.ColumnCategory;
						path = column.DataMemberBinding.Path.Path;
					}
					else if (c is ZipCodeDataColumn)
					{
						var column = (ZipCodeDataColumn)c;
						category = column.ColumnCategory;
						path = column.DataMemberBinding.Path.Path;
					}
					else if (c is EmpShareDataColumn)
					{
						var column = (EmpShareDataColumn)c;
						category = column.ColumnCategory;
						path = column.DataMemberBinding.Path.Path;
					}

					if (category == columnCategory)
					{
						int dotIndex = path.LastIndexOf(".");
						properties.Add(path.Substring(dotIndex + 1));
					}
				}
			})(employeesGrid);

			foreach (var vm in WindowVm.Employees)
			{
				vm.HighlightedProperties.Clear();
				foreach (var property in properties)
				{
					vm.HighlightedProperties.Add(property);
				}
			}
		}

		/// <summary>
		/// Ignored while the code itself is resetting the selection. Otherwise it validates the
		/// selected employee, allows covered individual editing only on that tab, and resets the
		/// covered individual view.
		/// </summary>
		private void TabControl_TabChanged(object sender, SelectionChangedEventArgs e)
		{
			if (m_isResettingSelectedEmployee) {
				return;
			}

			var tabControl = (TabControl)sender;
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
		/// Set while the code switches a grid's selection unit or mode, so the selection handlers
		/// ignore the events those changes raise.
		/// </summary>
		private bool m_isResettingSelectionUnit = false;
		private bool m_isResettingSelectedEmployee = false;
		/// <summary>
		/// The employee row most recently left, remembered so the same row is not syncretized again
		/// by the next selection event.
		/// </summary>
		private EmployeeViewModel m_previouslySelectedEmployee = null;
		/// <summary>
		/// Syncretizes the employee row being left when it is still listed, is not the new row or
		/// the row left last time, and is not Deleted. It then selects the new row inside the reset
		/// flag and rebinds the entry tab so it shows that employee.
		/// </summary>
		private void employeesGrid_SelectedCellsChanged(object sender, GridViewSelectedCellsChangedEventArgs e)
		{
			if (EmployeeGridColumnManager.Selector.IsSelectingColumn) {
				return;
			}
			if (m_isResettingSelectionUnit) {
				return;
			}
			if (m_isResettingSelectedEmployee) {
				return;
			}
			EmployeeGridColumnManager.Selector.SelectedColumns.Clear();
			WindowVm.IsColumnSelected = false;

			EmployeeViewModel newEmployee = null;
			EmployeeViewModel removedEmployee = null;
			if (e.RemovedCells.Count > 0 && e.RemovedCells[0] != null) {
				removedEmployee = (EmployeeViewModel)e.RemovedCells[0].Item;
			}
			if (e.AddedCells.Count > 0) {
				newEmployee = (EmployeeViewModel)e.AddedCells[0].Item;
			}

			if (removedEmployee!=null && WindowVm.Employees.Contains(removedEmployee) && newEmployee!=removedEmployee && removedEmployee!=m_previouslySelectedEmployee && removedEmployee.Employee.AcdStatus != AcdStatus.Deleted) {
				runEmployeeSyncretize(removedEmployee.Employee);
			}
			m_previouslySelectedEmployee = removedEmployee;

			m_isResettingSelectedEmployee = true;
			// When the grid had to be switched back to row mode, SelectedEmployee is first set to
			// null, so the assignment that follows raises a change even if the same employee is
			// set again.
			if (!setToRowSelectionMode()) {
				WindowVm.SelectedEmployee = null;
			}
			WindowVm.SelectedEmployee = newEmployee;
			// Setting the DataContext to null and back forces every binding on the entry tab to
			// re-read from the newly selected employee.
			employeeEntryTab.DataContext = null;
			employeeEntryTab.DataContext = this;
			m_isResettingSelectedEmployee = false;
			
			EmployeeUiShared.ResetCoveredIndividuals(false);
			EmployeeGridColumnManager.EvaluateEditMenus();
		}

		// returns true if selectionMode changed
		private bool setToRowSelectionMode()
		{
			// Returns true when the grid already used full-row single selection. It returns false
			// after switching the grid to that mode, which is done under the flag.
			bool didNotChange = true;
			if (employeesGrid.SelectionUnit != GridViewSelectionUnit.FullRow || employeesGrid.SelectionMode != global::System.Windows.Controls.SelectionMode.Single) {
				m_isResettingSelectionUnit = true;

				employeesGrid.SelectionUnit = GridViewSelectionUnit.FullRow;
				employeesGrid.SelectionMode = global::System.Windows.Controls.SelectionMode.Single;

				m_isResettingSelectionUnit = false;
				didNotChange = false;
			}
			return didNotChange;
		}

		/// <summary>
		/// Returns the grid to row mode, records the property being edited on the selected
		/// employee, and clears any column selection in the covered individuals grid.
		/// </summary>
		private void employeesGrid_BeginningEdit(object sender, GridViewBeginningEditRoutedEventArgs e)
		{
			setToRowSelectionMode();

			setEditingProperty(e.Cell.DataColumn.DataMemberBinding.Path.Path);

			CoveredIndividualGridColumnManager.Selector.SelectedColumns.Clear();			
		}

		/// <summary>
		/// Keeps only the last path segment, so "Employee.EmpShare" becomes "EmpShare", and clears
		/// any other employee's editing marker first so at most one employee carries one.
		/// </summary>
		private void setEditingProperty(string propertyName)
		{
			clearEditingProperty();
			var dotIndex = propertyName.LastIndexOf(".");
			propertyName = propertyName.Substring(dotIndex + 1);
			if(WindowVm.SelectedEmployee != null) {
				WindowVm.SelectedEmployee.EditingProperty = propertyName;
			}
		}

		private void clearEditingProperty()
		{
			// The filtered sequence is copied with ToList before ForEach, because assigning
			// EditingProperty changes the condition being filtered on.
			WindowVm.Employees.Where(evm => !string.IsNullOrEmpty(evm.EditingProperty))
				.ToList()
				.ForEach(evm => evm.EditingProperty = "");
		}

		private void employeesGrid_CellEditEnded(object sender, GridViewCellEditEndedEventArgs e)
		{
			clearEditingProperty();
		}

		/// <summary>
		/// The first sort on a property is ascending and later sorts alternate direction. The two
		/// count properties compare as numbers and everything else as strings fetched with Get,
		/// where String.Compare puts null before any text. Both the grid collection and
		/// company.Employees are rebuilt in the same sorted order so the two stay parallel.
		/// </summary>
		private void sort(string propertyName, Dictionary<string, bool> sortDirections)
		{
			bool isAscending = true;
			if (m_employeeSortDirections.ContainsKey(propertyName))
			{
				isAscending = !m_employeeSortDirections[propertyName];
			}
			m_employeeSortDirections[propertyName] = isAscending;

			var l = WindowVm.Employees.ToList();
			l.Sort((x, y) =>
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
					string xValue = x.Entity.Get<string>(propertyName, true);
					string yValue = y.Entity.Get<string>(propertyName, true);
					if (isAscending)
						return String.Compare(xValue, yValue);
					else
						return -String.Compare(xValue, yValue);
				}
			});

			WindowVm.Employees.Clear();
			foreach(var item in l)
			{
				WindowVm.Employees.Add(item);
			}
			AcaSupport.Prototypes.Company company = WindowVm.CompanyVm.Company;
			company.Employees.Clear();
			foreach(var item in l)
			{
				company.Employees.Add(item.Employee);
			}
		}

		private void EmployeeColumnCut_Click(object sender, RoutedEventArgs e)
		{
			employeeColumnCut();
		}

		/// <summary>
		/// Copies the column to the clipboard first, then blanks the column for every row that is
		/// not Deleted and revalidates each one. Unlike paste, cut writes through Entity.Set
		/// directly and runs no syncretize.
		/// </summary>
		private void employeeColumnCut()
		{
			employeeColumnCopy();
			var path = RadGridViewUtility.GetColumnPath(EmployeeGridColumnManager.Selector.SelectedColumns[0]);
			foreach (EmployeeViewModel employee in ((RadGridView)(object)EmployeeGridColumnManager.Selector.SelectedColumns[0].DataControl).Items)
			{
				if (employee.Entity.AcdStatus != AcdStatus.Deleted)
				{
					employee.Entity.Set(path, "");
					ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, employee.Employee);
				}
			}
		}

		/// <summary>
		/// Writes one line per row that is not Deleted, in grid order, with null written as an
		/// empty line, so the text can be pasted back row for row.
		/// </summary>
		private void employeeColumnCopy()
		{
			var path = RadGridViewUtility.GetColumnPath(EmployeeGridColumnManager.Selector.SelectedColumns[0]);
			RadGridView grid = (RadGridView)(object)EmployeeGridColumnManager.Selector.SelectedColumns[0].DataControl;
			StringBuilder strb = new StringBuilder();
			foreach(EmployeeViewModel employee in grid.Items) {
				if (employee.Entity.AcdStatus == AcdStatus.Deleted) continue;
				strb.AppendLine(employee.Entity.Get(path)?.ToString() ?? "");
			}
			Clipboard.SetDataObject(strb.ToString());
			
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
		/// Carriage returns are removed and the text is split on newlines. Lines go to the
		/// non-Deleted rows in order, and rows beyond the last line are set to "". For example,
		/// "a\r\nb\r\n" gives ["a","b",""], which fills rows one to three and blanks any others.
		/// Each row is syncretized and validated.
		/// </summary>
		private void employeeColumnPaste()
		{
			var path = RadGridViewUtility.GetColumnPath(EmployeeGridColumnManager.Selector.SelectedColumns[0]);
			RadGridView grid = (RadGridView)(object)EmployeeGridColumnManager.Selector.SelectedColumns[0].DataControl;
			List<string> lines = Clipboard.GetText().Replace("\r", "").Split("\n".ToCharArray()).ToList();
			if (lines.Count == 0) {
				return;
			}
			int i = 0;
			foreach (EmployeeViewModel employee in grid.Items) {
				if (employee.Entity.AcdStatus != AcdStatus.Deleted) {
					if (i >= lines.Count) {
						EmployeeUiShared.SetEmployeeProperty(employee, path, "");
					} else {
						EmployeeUiShared.SetEmployeeProperty(employee, path, lines[i++]);
					}
					EntityDefManager.Instance.RunSyncretizeHandlers(employee.Employee);

					ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, employee.Employee);
				}
			}
		}

		private void EmployeeColumnFind_Click(object sender, RoutedEventArgs e)
		{
			columnFind();
		}

		/// <summary>
		/// Shared state for find and replace. m_lastSearchColumn is the column being searched and
		/// m_lastFoundEntity is the last match, which a single replace edits and the next find
		/// continues from.
		/// </summary>
		private FindDialog m_findDialog;
		private GridViewBoundColumnBase m_lastSearchColumn;
		private Entity m_lastFoundEntity;

		/// <summary>
		/// Opens the find dialog without its replace section, passing findText and replaceText as
		/// the callbacks.
		/// </summary>
		private void columnFind()
		{
			if (m_findDialog != null) {
				return;
			}

			FindDialog dlg = new FindDialog();
			dlg.Owner = PreparerWindow.Instance;
			dlg.Closed += (s, e2) =>
			{
				dlg = null;
			};
			dlg.Show(false, findText, replaceText);
		}

		/// <summary>
		/// Null texts become empty. Replace-all rewrites the selected column for every non-Deleted
		/// employee. A single replace edits only the entity that the last find matched, so it does
		/// nothing until a find has succeeded.
		/// </summary>
		private void replaceText(string findText, string replaceText, bool matchCase, bool matchEntireCellContents, bool isReplaceAllSelected)
		{
			if (findText == null) {
				findText = "";
			}
			if (replaceText == null) {
				replaceText = "";
			}
			// Replace all covers every employee not marked deleted, in the selected column.
			if (isReplaceAllSelected) {
				if (EmployeeGridColumnManager.Selector.SelectedColumns.Count == 0) {
					return;
				}
				m_lastSearchColumn = EmployeeGridColumnManager.Selector.SelectedColumns[0];
				var path = RadGridViewUtility.GetColumnPath(m_lastSearchColumn);

				foreach (EmployeeViewModel employee in WindowVm.Employees) {
					if (employee.Entity.AcdStatus == AcdStatus.Deleted) continue;
					string value = employee.Entity.Get<string>(path, true);
					employee.Entity.Set(path, executeReplace(value, findText, replaceText, matchCase, matchEntireCellContents));
				}
			} else {
				if (m_lastSearchColumn == null) {
					return;
				}
				if (m_lastFoundEntity == null) {
					return;
				}
				var path = RadGridViewUtility.GetColumnPath(m_lastSearchColumn);
				string value = m_lastFoundEntity.Get<string>(path, true);
				m_lastFoundEntity.Set(path, executeReplace(value, findText, replaceText, matchCase, matchEntireCellContents));
			}
		}

		/// <summary>
		/// When matching the whole cell, the replacement is returned only on an exact match, either
		/// ordinal or current-culture case-insensitive. Otherwise every occurrence is replaced;
		/// without case matching a regex with escaped find text is used, and each '$' in the
		/// replacement is doubled so "a$1" is inserted literally. An empty value or empty find text
		/// returns the value unchanged.
		/// </summary>
		private string executeReplace(string value, string findText, string replaceText, bool matchCase, bool matchEntireCellContents)
		{
			if (matchEntireCellContents) {
				if (matchCase) {
					if (findText == value) {
						return replaceText;
					}
				} else {
					if (String.Equals(findText, value, StringComparison.CurrentCultureIgnoreCase)) {
						return replaceText;
					}
				}
			} else {
				if (String.IsNullOrEmpty(value) || findText.Length == 0) {
					return value;
				}
				if (matchCase) {
					return value.Replace(findText, replaceText);
				} else {
					return Regex.Replace(value, Regex.Escape(findText), replaceText.Replace("$", "$$"), RegexOptions.IgnoreCase);
				}
			}
			return value;
		}

		/// <summary>
		/// Searches the selected column in a wrapping order that starts after the last match. With
		/// 5 employees and the last match at index 3, the order is 4,0,1,2,3; a last match at index
		/// 4 wraps to 0..4. The first match is selected and its cell is opened for editing.
		/// </summary>
		private void findText(string findText, bool matchCase, bool matchEntireCellContents)
		{
			// Selecting a different column starts a new search from the top. Otherwise the
			// search continues in the last searched column.
			if (EmployeeGridColumnManager.Selector.SelectedColumns.Count != 0 &&
				EmployeeGridColumnManager.Selector.SelectedColumns[0] != m_lastSearchColumn) {
				m_lastSearchColumn = EmployeeGridColumnManager.Selector.SelectedColumns[0];
				m_lastFoundEntity = null;
			}
			if (m_lastSearchColumn == null) {
				return;
			}

			int indexToStartSearchingAt = -1;
			var path = RadGridViewUtility.GetColumnPath(m_lastSearchColumn);
			if (m_lastFoundEntity != null) {
				// If the last found entity is no longer in the list, IndexOf returns -1 and the
				// search starts from the top.
				EmployeeViewModel employeeVm = WindowVm.Employees.Where(vm => vm.Entity == m_lastFoundEntity).SingleOrDefault();
				indexToStartSearchingAt = WindowVm.Employees.IndexOf(employeeVm);
			}
			indexToStartSearchingAt++;
			if (indexToStartSearchingAt >= WindowVm.Employees.Count) {
				indexToStartSearchingAt = 0;
			}
			
			List<int> indecies = Enumerable.Range(indexToStartSearchingAt, WindowVm.Employees.Count - indexToStartSearchingAt).ToList();
			if (indexToStartSearchingAt > 0) {
				indecies.AddRange(Enumerable.Range(0, indexToStartSearchingAt));
			}

			foreach(int i in indecies) {
				var employee = WindowVm.Employees[i];
				string value = employee.Entity.Get<string>(path, true);
				if (getIsSearchMatch(value, findText, matchCase, matchEntireCellContents)) {
					m_lastFoundEntity = employee.Entity;
					setSelectedEmployee(employee);
					var grid = (RadGridView)(object)m_lastSearchColumn.DataControl;
					grid.CurrentCellInfo = new GridViewCellInfo(employee, m_lastSearchColumn);
					grid.BeginEdit();
					break;
				}
			}
		}

		/// <summary>
		/// Whole-cell mode compares the full value, so a null value can only match a null text.
		/// Substring mode treats a null value as no match and, without case matching, lowercases
		/// both sides.
		/// </summary>
		private bool getIsSearchMatch(string value, string text, bool matchCase, bool matchEntireCellContents)
		{
			if (matchEntireCellContents) {
				if (matchCase) {
					return (text == value);
				} else {
					return String.Equals(text, value, StringComparison.CurrentCultureIgnoreCase);
				}
			} else {
				if (value == null) {
					return false;
				}
				if (matchCase) {
					return value.Contains(text);
				} else {
					return value.ToLower().Contains(text.ToLower());
				}
			}
		}

		private void EmployeeColumnSort_Click(object sender, RoutedEventArgs e)
		{
			employeeColumnSort();
		}

		/// <summary>
		/// Sorts on the path of the first selected column; with no column selected, indexing the
		/// selection throws.
		/// </summary>
		private void employeeColumnSort()
		{
			var path = RadGridViewUtility.GetColumnPath(EmployeeGridColumnManager.Selector.SelectedColumns[0]);
			sort(path, m_employeeSortDirections);
		}

		private void EmployeeColumnImportCsvFile_Click(object sender, RoutedEventArgs e)
		{
			columnImportCsvFile();
		}

		/// <summary>
		/// Reads the chosen file as lines of "ssn,value". SSNs are compared with dashes removed, so
		/// "123-45-6789" matches 123456789. Lines with fewer than two fields are skipped, and a
		/// later line for the same employee overwrites an earlier one. Any exception, including one
		/// from two employees sharing an SSN, is reported in a message box and nothing further is
		/// applied.
		/// </summary>
		private void columnImportCsvFile()
		{
			var dlg = new Microsoft.Win32.OpenFileDialog();
			dlg.Filter = "All Files|*.*";
			dlg.Title = "Select Import File";
			bool? dlgOpen = dlg.ShowDialog(PreparerWindow.Instance);
			if (dlgOpen == null || dlgOpen == false) {
				return;
			}

			try {
				string[] lines = File.ReadAllLines(dlg.FileName);
				var path = RadGridViewUtility.GetColumnPath(EmployeeGridColumnManager.Selector.SelectedColumns[0]);

				Dictionary<EmployeeViewModel, string> vmsAndValues = new Dictionary<EmployeeViewModel, string>();
				Dictionary<string, string> badSsnsAndValues = new Dictionary<string, string>();
				foreach (string line in lines) {
					var values = line.Split(",".ToCharArray());
					if (values.Length >= 2) {
						string ssn = values[0].Replace("-", "");
						var employeeVm = WindowVm.Employees.Where(vm => AsEmployee(vm.Employee).Ssn != null && AsEmployee(vm.Employee).Ssn.Replace("-", "") == ssn).SingleOrDefault();
						if (employeeVm == null) {
							// An unmatched SSN is recorded only after at least one earlier line
							// has matched, so unmatched lines before the first match, such as a
							// header row, are dropped without notice.
							if (vmsAndValues.Count > 0) {
								badSsnsAndValues[ssn] = values[1];
							}
						} else {
							vmsAndValues[employeeVm] = values[1];
						}
					}
				}

				// Unmatched SSNs are listed for confirmation, and declining cancels the whole
				// import before any value is written.
				if (badSsnsAndValues.Count > 0) {
					var errorsWindow = new ImportCsvFileErrorsWindow
          {
						Owner = PreparerWindow.Instance
					};
					if (!errorsWindow.ShowDialog(badSsnsAndValues)) {
						return;
					}
				}

				foreach (KeyValuePair<EmployeeViewModel, string> kvp in vmsAndValues) {
					EmployeeUiShared.SetEmployeeProperty(kvp.Key, path, kvp.Value);
					EntityDefManager.Instance.RunSyncretizeHandlers(kvp.Key.Employee);

					ValidationManager.Instance.ValidateEmployeeData(WindowVm.CompanyVm.Company, kvp.Key.Employee);
				}
			} catch (Exception ex) {
				MessageBox.Show("Unable to import the file. " + ex.Message, "Import File", MessageBoxButton.OK, MessageBoxImage.Hand);
			}
		}

		/// <summary>
		/// The menu is suppressed by default and opens only when the column manager allows it for
		/// this header.
		/// </summary>
		private void EmployeeColumnContextMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			e.Handled = true;
			var valueLabel = sender as Label;
			if (valueLabel == null) {
				return;
			}
			var parent = (GridViewHeaderCell)valueLabel.Parent;
			var canContinue = EmployeeGridColumnManager.OnContextMenuOpening(parent, valueLabel.ContextMenu, valueLabel.Content.ToString());
			if (canContinue) {
				e.Handled = false;
			}
		}

		private void EmployeeColumnFindAndReplace_Click(object sender, RoutedEventArgs e)
		{
			columnFindAndReplace();
		}

		private void columnFindAndReplace()
		{
			if (m_findDialog != null) {
				return;
			}

			FindDialog dlg = new FindDialog();
			dlg.Owner = PreparerWindow.Instance;
			dlg.Closed += (s, e2) =>
			{
				dlg = null;
			};
			dlg.Show(true, findText, replaceText);
		}

		/// <summary>
		/// Ctrl shortcuts act only when a grid cell has focus or a column is selected in either
		/// grid, so other controls keep their own clipboard behavior.
		/// </summary>
		public void HandleControlKey(Key key)
		{
			if (Keyboard.FocusedElement.GetType() != typeof(GridViewCell) && EmployeeGridColumnManager.Selector.SelectedColumns.Count == 0 && CoveredIndividualGridColumnManager.Selector.SelectedColumns.Count == 0) {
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
		/// Copies the selected row, then clears the employee's covered individuals and data.
		/// Deleted rows are left untouched.
		/// </summary>
		private void employeeRowCut()
		{
			var employee = AsEmployee(((EmployeeViewModel)employeesGrid.SelectedItem).Employee);
			if (employee == null) {
				return;
			}
			if (employee.AcdStatus == AcdStatus.Deleted) {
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
		/// Writes the row as tab-separated values in column order, skipping the first column, with
		/// a tab after every value; for example, values A and B give "A\tB\t".
		/// </summary>
		private void employeeRowCopy()
		{
			var employee = ((EmployeeViewModel)employeesGrid.SelectedItem).Entity;
			if (employee == null) {
				return;
			}
			StringBuilder strb = new StringBuilder();
			bool hasSkippedFirstColumn = false;
			foreach (GridViewColumn cell in employeesGrid.Columns) {
				if (hasSkippedFirstColumn == false) {
					hasSkippedFirstColumn = true;
					continue;
				}
				var path = RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)cell);
				var objValue = employee.Get(path);
				if (objValue == null) {
					objValue = "";
				}
				strb.Append(objValue);
				strb.Append("\t");
			}
			Clipboard.SetDataObject(strb.ToString());
		}

		private void EmployeeRowPaste_Click(object sender, RoutedEventArgs e)
		{
			employeeRowPaste();
		}

		/// <summary>
		/// Splits the clipboard on tabs and writes the pieces into the columns after the first, in
		/// order, stopping when the values run out. A trailing tab yields an empty last piece that
		/// is still written. No syncretize or validation is run here.
		/// </summary>
		private void employeeRowPaste()
		{
			var employee = ((EmployeeViewModel)employeesGrid.SelectedItem).Entity;
			if (employee == null) {
				return;
			}
			if (employee.AcdStatus == AcdStatus.Deleted) {
				return;
			}

			List<string> columns = Clipboard.GetText().Split("\t".ToCharArray()).ToList();
			if (columns.Count == 0) {
				return;
			}
			int i = 0;
			bool hasSkippedFirstColumn = false;
			foreach (GridViewColumn cell in employeesGrid.Columns) {
				if (hasSkippedFirstColumn == false) {
					hasSkippedFirstColumn = true;
					continue;
				}
				if (i >= columns.Count) {
					return;
				}
				var path = RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)cell);
				employee.Set(path, columns[i++]);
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
		/// Chooses the target in a fixed order: a selected employee column, then a selected covered
		/// individual column, then selected covered individual rows. Employee rows are not reached
		/// from here.
		/// </summary>
		public void Cut()
		{
			if (EmployeeGridColumnManager.Selector.SelectedColumns.Count > 0)
			{
				employeeColumnCut();
				return;
			}
			else if (CoveredIndividualGridColumnManager.Selector.SelectedColumns.Count > 0)
			{
				coveredIndividualColumnCut();
				return;
			}
			else if (coveredIndividualsGrid.SelectedItems.Count > 0)
			{
				coveredIndividualRowCut();
				return;
			}
		}

		public void Copy()
		{
			if (EmployeeGridColumnManager.Selector.SelectedColumns.Count > 0)
			{
				employeeColumnCopy();
				return;
			}
			else if (CoveredIndividualGridColumnManager.Selector.SelectedColumns.Count > 0)
			{
				coveredIndividualColumnCopy();
				return;
			}
			else if (coveredIndividualsGrid.SelectedItems.Count > 0)
			{
				coveredIndividualRowCopy();
				return;
			}
		}

		public void Paste()
		{
			if (EmployeeGridColumnManager.Selector.SelectedColumns.Count > 0)
			{
				employeeColumnPaste();
				return;
			}
			else if (CoveredIndividualGridColumnManager.Selector.SelectedColumns.Count > 0)
			{
				coveredIndividualColumnPaste();
				return;
			}
			else if (coveredIndividualsGrid.SelectedItems.Count > 0)
			{
				coveredIndividualRowPaste();
				return;
			}
		}

		/// <summary>
		/// Find, replace and sort act only on an employee column selection.
		/// </summary>
		public void Find()
		{
			if (EmployeeGridColumnManager.Selector.SelectedColumns.Count > 0)
			{
				columnFind();
				return;
			}
		}

		public void FindAndReplace()
		{
			if (EmployeeGridColumnManager.Selector.SelectedColumns.Count > 0)
			{
				columnFindAndReplace();
				return;
			}
		}

		public void Sort()
		{
			if (EmployeeGridColumnManager.Selector.SelectedColumns.Count > 0)
			{
				employeeColumnSort();
				return;
			}
		}

		public void ImportCsvFile()
		{
			columnImportCsvFile();
			return;
		}
		

		/// <summary>
		/// The row number cell's context menu selects that row's employee before the menu is shown,
		/// so the row commands act on the row that was clicked.
		/// </summary>
		private void EmployeeRowContextMenu_Opened(object sender, RoutedEventArgs e)
		{
			var employeeVm = (EmployeeViewModel)(((GridViewCell)((RowNumberPresenter)((ContextMenu)sender).PlacementTarget).Parent).ParentRow.Item);
			setSelectedEmployee(employeeVm);
		}

		private void CoveredIndividualColumnCopy_Click(object sender, RoutedEventArgs e)
		{
			coveredIndividualColumnCopy();
		}

		/// <summary>
		/// Same as the employee column copy, but it also skips rows where the field is disabled.
		/// Paste and cut use that same skip, so their row counts line up.
		/// </summary>
		private void coveredIndividualColumnCopy()
		{
			var path = RadGridViewUtility.GetColumnPath(CoveredIndividualGridColumnManager.Selector.SelectedColumns[0]);
			RadGridView grid = (RadGridView)(object)CoveredIndividualGridColumnManager.Selector.SelectedColumns[0].DataControl;
			StringBuilder strb = new StringBuilder();
			foreach (CoveredIndividualViewModel coveredIndividual in grid.Items)
			{
				if (coveredIndividual.Entity.GetIsDisabledField(path) || coveredIndividual.Entity.AcdStatus == AcdStatus.Deleted) continue;
				strb.AppendLine(coveredIndividual.Entity.Get(path)?.ToString() ?? "");
			}
			Clipboard.SetDataObject(strb.ToString());

		}

		private void CoveredIndividualColumnPaste_Click(object sender, RoutedEventArgs e)
		{
			coveredIndividualColumnPaste();
		}

		private void coveredIndividualColumnPaste()
		{
			var path = RadGridViewUtility.GetColumnPath(CoveredIndividualGridColumnManager.Selector.SelectedColumns[0]);
			RadGridView grid = (RadGridView)(object)CoveredIndividualGridColumnManager.Selector.SelectedColumns[0].DataControl;
			List<string> lines = Clipboard.GetText().Replace("\r", "").Split("\n".ToCharArray()).ToList();
			if (lines.Count == 0) {
				return;
			}
			// Refuses the paste unless the clipboard has at least one line per row filled below. A
			// trailing newline produces an empty last line, and that line counts toward the total.
			if (lines.Count < grid.Items.OfType<CoveredIndividualViewModel>().Where(ci => !ci.Entity.GetIsDisabledField(path) && ci.Entity.AcdStatus != AcdStatus.Deleted).Count()) {
				MessageBox.Show("The clipboard contains fewer items than the grid.  Unable to paste.", "Paste Clipboard", MessageBoxButton.OK, MessageBoxImage.Hand);
				return;
			}
			int i = 0;
			foreach (CoveredIndividualViewModel coveredIndividual in grid.Items) {
				if (coveredIndividual.Entity.GetIsDisabledField(path) || coveredIndividual.Entity.AcdStatus == AcdStatus.Deleted) {
					continue;
				}
        coveredIndividual.Entity.Set(path, lines[i++]);
				ValidationManager.Instance.ValidateCoveredIndividualData(WindowVm.CompanyVm.Company, WindowVm.SelectedEmployee.Employee, coveredIndividual.CoveredIndividual);
			}

			// it is possible that the spouse SSN changed along with the spouse disabled state
			ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);
			EmployeeUiShared.ResetSelectedEmployeeHasCoveredIndividualErrors();
		}


		private void CoveredIndividualRowCut_Click(object sender, RoutedEventArgs e)
		{
			coveredIndividualRowCut();
		}

		/// <summary>
		/// Copies the selected rows, then blanks every enabled field after the first column in each
		/// selected row.
		/// </summary>
		private void coveredIndividualRowCut()
		{
			if (coveredIndividualsGrid.SelectedItems.Count == 0) {
				return;
			}
			coveredIndividualRowCopy();
			foreach (CoveredIndividualViewModel coveredIndividual in coveredIndividualsGrid.SelectedItems) {
				var hasSkippedFirstColumn = false;
				foreach (GridViewColumn cell in coveredIndividualsGrid.Columns) {
					if (hasSkippedFirstColumn == false) {
						hasSkippedFirstColumn = true;
						continue;
					}
					var path = RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)cell);
					if (!coveredIndividual.Entity.GetIsDisabledField(path)) {
            coveredIndividual.Entity.Set(path, "");
					}
				}
			}
		}

		private void CoveredIndividualRowCopy_Click(object sender, RoutedEventArgs e)
		{
			coveredIndividualRowCopy();
		}

		/// <summary>
		/// Walks Items rather than SelectedItems so that the copied rows follow the grid's display
		/// order. Each row is tab-separated with a trailing tab and ends in "\n".
		/// </summary>
		private void coveredIndividualRowCopy()
		{
			StringBuilder strb = new StringBuilder();
			foreach (CoveredIndividualViewModel coveredIndividual in coveredIndividualsGrid.Items) {
				if (coveredIndividualsGrid.SelectedItems.Contains(coveredIndividual)) {
					var hasSkippedFirstColumn = false;
					foreach (GridViewColumn cell in coveredIndividualsGrid.Columns) {
						if (hasSkippedFirstColumn == false) {
							hasSkippedFirstColumn = true;
							continue;
						}
						var path = RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)cell);
						var objValue = coveredIndividual.Entity.Get(path);
						if (objValue == null) {
							objValue = "";
						}
						strb.Append(objValue);
						strb.Append("\t");
					}
					strb.Append("\n");
				}
			}
			Clipboard.SetDataObject(strb.ToString());
		}

		private void CoveredIndividualRowPaste_Click(object sender, RoutedEventArgs e)
		{
			coveredIndividualRowPaste();
		}

		/// <summary>
		/// Only the first clipboard line is used, and it is written into the grid's current
		/// SelectedItem even when several rows were copied. A blank first line or a Deleted target
		/// does nothing.
		/// </summary>
		private void coveredIndividualRowPaste()
		{
			List<string> rowStrings = Clipboard.GetText().Replace("\r", "").Split("\n".ToCharArray()).ToList();
			if (rowStrings.Count == 0) {
				return;
			}
			string rowString = rowStrings[0];
			if (rowString.Trim() == "") {
				return;
			}

			var coveredIndividual = (CoveredIndividualViewModel)coveredIndividualsGrid.SelectedItem;
			if(coveredIndividual.Entity.AcdStatus == AcdStatus.Deleted) {
				return;
			}

			List<string> columns = rowString.Split("\t".ToCharArray()).ToList();
			if (columns.Count == 0) {
				return;
			}
			int i = 0;
			bool hasSkippedFirstColumn = false;
			foreach (GridViewColumn cell in coveredIndividualsGrid.Columns) {
				if (hasSkippedFirstColumn == false) {
					hasSkippedFirstColumn = true;
					continue;
				}
				if (i >= columns.Count) {
					return;
				}
				var path = RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)cell);
				// A disabled field still consumes its value but is not written, so the values stay
				// lined up with the columns that coveredIndividualRowCopy wrote them from.
				string value = columns[i++];
				if (!coveredIndividual.Entity.GetIsDisabledField(path)) {
					coveredIndividual.Entity.Set(path, value);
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

		/// <summary>
		/// Right-clicking a row outside the current selection makes it the only selection; a row
		/// already selected keeps the multi-row selection.
		/// </summary>
		private void CoveredIndividualRowContextMenu_Opened(object sender, RoutedEventArgs e)
		{
			var coveredIndividual = (CoveredIndividualViewModel)(((GridViewCell)((RowNumberPresenter)((ContextMenu)sender).PlacementTarget).Parent).ParentRow.Item);
			if (!coveredIndividualsGrid.SelectedItems.Contains(coveredIndividual)) {
				coveredIndividualsGrid.SelectedItem = coveredIndividual;
			}
			COVERED_INDIVIDUAL(coveredIndividual.CoveredIndividual);
			AsEmployee(WindowVm.SelectedEmployee.Employee);
		}

		private void CoveredIndividualColumnCut_Click(object sender, RoutedEventArgs e)
		{
			coveredIndividualColumnCut();
		}

		/// <summary>
		/// Rows for the employee themselves are skipped along with Deleted rows, so the employee's
		/// own entry keeps its values when a column is cut.
		/// </summary>
		private void coveredIndividualColumnCut()
		{
			coveredIndividualColumnCopy();
			var path = RadGridViewUtility.GetColumnPath(CoveredIndividualGridColumnManager.Selector.SelectedColumns[0]);
			foreach (CoveredIndividualViewModel coveredIndividual in ((RadGridView)(object)CoveredIndividualGridColumnManager.Selector.SelectedColumns[0].DataControl).Items) {
				if(((CoveredIndividual)coveredIndividual.Entity).IsEmployee) {
					continue;
				}
				if (coveredIndividual.Entity.AcdStatus != AcdStatus.Deleted) {
					coveredIndividual.Entity.Set(path, "");
					ValidationManager.Instance.ValidateCoveredIndividualData(WindowVm.CompanyVm.Company, WindowVm.SelectedEmployee.Employee, coveredIndividual.CoveredIndividual);
				}
			}

			// it is possible that the spouse SSN is now blank, so re-run validation on the employee
			ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);
			EmployeeUiShared.ResetSelectedEmployeeHasCoveredIndividualErrors();
		}


		private void EmployeeHeader_Click(object sender, MouseButtonEventArgs e)
		{
			EmployeeGridColumnManager.OnColumnHeaderClick((GridViewHeaderCell)((Label)sender).Parent);
		}

		private void CoveredIndividualHeader_Click(object sender, MouseButtonEventArgs e)
		{
			CoveredIndividualGridColumnManager.OnColumnHeaderClick((GridViewHeaderCell)((Label)sender).Parent);
		}

		/// <summary>
		/// Mirrors the employee selection guards for the covered individuals grid.
		/// </summary>
		private bool m_isResettingSelectedCoveredIndividual = false;
		private CoveredIndividualViewModel m_previouslySelectedCoveredIndividual = null;

		/// <summary>
		/// When a covered individual row is left, it is syncretized and then both that row and the
		/// employee are validated, provided the row is still listed, differs from the new row and
		/// is not the row left last time.
		/// </summary>
		private void CoveredIndividualsGrid_SelectedCellsChanged(object sender, GridViewSelectedCellsChangedEventArgs e)
		{
			if (CoveredIndividualGridColumnManager.Selector.IsSelectingColumn) {
				return;
			}
			if (m_isResettingSelectionUnit) {
				return;
			}
			if (m_isResettingSelectedCoveredIndividual) {
				return;
			}
			CoveredIndividualGridColumnManager.Selector.SelectedColumns.Clear();

			CoveredIndividualViewModel newCoveredIndividual = null;
			CoveredIndividualViewModel removedCoveredIndividual = null;
			if (e.RemovedCells.Count > 0 && e.RemovedCells[0] != null) {
				removedCoveredIndividual = (CoveredIndividualViewModel)e.RemovedCells[0].Item;
			}
			if (e.AddedCells.Count > 0) {
				newCoveredIndividual = (CoveredIndividualViewModel)e.AddedCells[0].Item;
			}

			if (removedCoveredIndividual!=null && WindowVm.CoveredIndividuals.Contains(removedCoveredIndividual) && newCoveredIndividual!=removedCoveredIndividual && removedCoveredIndividual!=m_previouslySelectedCoveredIndividual) {
				EntityDefManager.Instance.RunSyncretizeHandlers(removedCoveredIndividual.CoveredIndividual);
				ValidationManager.Instance.ValidateCoveredIndividualData(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee, removedCoveredIndividual.CoveredIndividual);
				ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);
			}
			m_previouslySelectedCoveredIndividual = removedCoveredIndividual;

			m_isResettingSelectedCoveredIndividual = true;
			if (!setToRowSelectionMode2()) {
				WindowVm.SelectedCoveredIndividual = null;
			}
			WindowVm.SelectedCoveredIndividual = newCoveredIndividual;
			m_isResettingSelectedCoveredIndividual = false;
		}

		// returns true if selectionMode changed
		private bool setToRowSelectionMode2()
		{
			// Switches the grid to full-row, extended selection so that several rows can be picked
			// for row cut and copy. It returns true only when the grid was already full-row with
			// single selection, and false after assigning.
			bool didNotChange = true;
			if (coveredIndividualsGrid.SelectionUnit != GridViewSelectionUnit.FullRow || coveredIndividualsGrid.SelectionMode != global::System.Windows.Controls.SelectionMode.Single) {
				m_isResettingSelectionUnit = true;

				coveredIndividualsGrid.SelectionUnit = GridViewSelectionUnit.FullRow;
				coveredIndividualsGrid.SelectionMode = global::System.Windows.Controls.SelectionMode.Extended;
				
				m_isResettingSelectionUnit = false;
				didNotChange = false;
			}
			return didNotChange;
		}

		/// <summary>
		/// Selects the column if it is not already selected. The select/deselect-all item is shown
		/// only when the first covered individual's value for the column is a bool; with no rows it
		/// is hidden.
		/// </summary>
		private void CoveredIndividualColumnContextMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			var valueLabel = (Label)sender;
			var column = ((GridViewHeaderCell)valueLabel.Parent).DataColumn;
			if (!CoveredIndividualGridColumnManager.Selector.SelectedColumns.Contains(column)) {
				CoveredIndividualGridColumnManager.OnColumnHeaderClick((GridViewHeaderCell)valueLabel.Parent);
			}

			var selectDeselectAllMenuItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(valueLabel.ContextMenu, "coveredIndividualSelectDeselectMenuItem");
			if (WindowVm.CoveredIndividuals.Count == 0) {
				selectDeselectAllMenuItem.Visibility = Visibility.Collapsed;
				return;
			}
			var path = RadGridViewUtility.GetColumnPath(column);
			var value = WindowVm.CoveredIndividuals[0].Entity.Get(path);
			if (value == null || value.GetType() != typeof(bool)) {
				selectDeselectAllMenuItem.Visibility = Visibility.Collapsed;
			} else {
				selectDeselectAllMenuItem.Visibility = Visibility.Visible;
			}
		}

		/// <summary>
		/// Navigation does nothing until an employee is selected. Each move scrolls the new
		/// selection into view.
		/// </summary>
		private void FirstEmployeeButton_Click(object sender, RoutedEventArgs e)
		{
			if (WindowVm.SelectedEmployee == null || WindowVm.Employees.Count == 0) {
				return;
			}
			WindowVm.SelectedEmployee = WindowVm.Employees[0];
			employeesGrid.ScrollIntoView(WindowVm.SelectedEmployee);
		}

		private void PrevEmployeeButton_Click(object sender, RoutedEventArgs e)
		{
			if (WindowVm.SelectedEmployee == null || WindowVm.Employees.Count == 0) {
				return;
			}
			int index = WindowVm.Employees.IndexOf(WindowVm.SelectedEmployee);
			if (index == 0) {
				return;
			}
			WindowVm.SelectedEmployee = WindowVm.Employees[index - 1];
			employeesGrid.ScrollIntoView(WindowVm.SelectedEmployee);
		}

		private void NextEmployeeButton_Click(object sender, RoutedEventArgs e)
		{
			if (WindowVm.SelectedEmployee == null || WindowVm.Employees.Count == 0) {
				return;
			}
			int index = WindowVm.Employees.IndexOf(WindowVm.SelectedEmployee);
			if (index == WindowVm.Employees.Count - 1) {
				return;
			}
			WindowVm.SelectedEmployee = WindowVm.Employees[index + 1];
			employeesGrid.ScrollIntoView(WindowVm.SelectedEmployee);
		}

		private void LastEmployeeButton_Click(object sender, RoutedEventArgs e)
		{
			if (WindowVm.SelectedEmployee == null || WindowVm.Employees.Count == 0) {
				return;
			}
			WindowVm.SelectedEmployee = WindowVm.Employees[WindowVm.Employees.Count - 1];
			employeesGrid.ScrollIntoView(WindowVm.SelectedEmployee);
		}

		/// <summary>
		/// While Ctrl is held, only Ctrl+A, C, V, X and Z reach the grid; every other Ctrl
		/// combination is marked handled and swallowed.
		/// </summary>
		private void grid_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if ((Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.Control) {
				return;
			}
			switch (e.Key)
			{
				case Key.A:
				case Key.C:
				case Key.V:
				case Key.X:
				case Key.Z:
					return;
			}
			e.Handled = true;
		}

		/// <summary>
		/// Refuses edits on Deleted rows. A cell counts as an error cell when its background is the
		/// same brush object as one of the two error resources. Each helper below returns at once
		/// unless the editor is of its own control type.
		/// </summary>
		private void grid_PreparingCellForEdit(object sender, GridViewPreparingCellForEditEventArgs e)
		{
			var parent = e.EditingElement.ParentOfType<GridViewCell>();
			Brush background = null;
			if (parent != null) {
				var vm = (EntityViewModel)parent.DataContext;
				if(vm.Entity.AcdStatus == AcdStatus.Deleted) {
					e.Cancel = true;
					parent.IsInEditMode = false;
					return;
				}
				background = parent.Background;
			}
			var isErrCell = background != null && (
				  background == this.TryFindResource("ErrorBackgroundBrush")
				  || background == this.TryFindResource("HighlightedErrorBackgroundBrush"));

			e.EditingElement.SnapsToDevicePixels = true;
			_prepareCheckBoxCell(e, e.EditingElement as CheckBox, parent, isErrCell);
			_prepareTextBoxCell(e, e.EditingElement as TextBox, parent, isErrCell);
			_prepareComboBoxCell(e, e.EditingElement as ComboBox, parent, isErrCell);
		}
		
		/// <summary>
		/// An edit starts only if the mouse is over the checkbox, with the right edge eased by 0.4.
		/// On an error cell the toggle is checked after render; if the click left the value
		/// unchanged, it is flipped and pushed to the source. A forced property change then
		/// refreshes the error state.
		/// </summary>
		private void _prepareCheckBoxCell(GridViewPreparingCellForEditEventArgs e, CheckBox checkBox, GridViewCell parent, bool isErrCell)
		{
			if (checkBox == null) return;

			// inherit the data context from the underlying row
			checkBox.DataContext = parent.DataContext;

			checkBox.Margin = new Thickness(1.2, 0, 0, 0);
			checkBox.Width = 14.4;
			checkBox.HorizontalAlignment = HorizontalAlignment.Center;
			checkBox.VerticalAlignment = VerticalAlignment.Stretch;

			var isMouseOver = checkBox.GetIsMouseOverElement(new Thickness(0, 0, -0.4, 0));
			if (isErrCell) {
				bool oldValue = checkBox.IsChecked.Value;
				Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() => {
					if (isMouseOver) {
						if (checkBox.IsChecked == oldValue) {
							checkBox.IsChecked = !checkBox.IsChecked;
							var bindingExpression = checkBox.GetBindingExpression(CheckBox.IsCheckedProperty);
							if (bindingExpression != null) {
								bindingExpression.UpdateSource();
							}
						}
					}
					((EntityViewModel)e.Row.DataContext).Entity.FireForcePropertyChanged(RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)parent.Column), checkBox.IsChecked);
				}));
			}

			if (!isMouseOver) {
				e.Cancel = true;
			}

			checkBox.KeyUp += (s, e2) =>
			{
				// Pressing the 1 key or X also toggles the box from the keyboard.
				if (e2.Key == Key.D1 || e2.Key == Key.X) {
					checkBox.IsChecked = !checkBox.IsChecked;
				}
			};

			// UpdateSourceTrigger.PropertyChanged writes each toggle to the entity immediately,
			// not when the editor closes.
			checkBox.SetBinding(CheckBox.IsCheckedProperty, new Binding(((MyGridViewCheckBoxColumn)e.Column).DataMemberBinding.Path.Path)
			{
				UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
			});

			checkBox.Checked += (s2, e2) =>
			{
				if ((RadGridView)e.Column.DataControl == employeesGrid) {
					validateSelectedEmployee();
				} else {
					validateSelectedCoveredIndividual();
				}
			};
		}

		/// <summary>
		/// Text editors for "0.00" formatted columns are right-aligned. Losing focus validates the
		/// employee or the covered individual, depending on which grid owns the column.
		/// </summary>
		private void _prepareTextBoxCell(GridViewPreparingCellForEditEventArgs e, TextBox textBox, GridViewCell parent, bool isErrCell)
		{
			if (textBox == null) return;

			// inherit the data context from the underlying row
			textBox.DataContext = parent.DataContext;

			if (isErrCell) {
				((EntityViewModel)e.Row.DataContext).Entity.FireForcePropertyChanged(RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)parent.Column), textBox.Text);
			}

			textBox.Padding = new Thickness(1, 4, 0, 0);
			textBox.TextAlignment = ((GridViewBoundColumnBase)e.Column).DataFormatString == "0.00" ? TextAlignment.Right : TextAlignment.Left;
			textBox.FontWeight = FontWeights.Normal;

			// hook into the lost focus of the cell to run the lightweight validations
			textBox.LostFocus += (s2, e2) =>
			{

				if ((RadGridView)e.Column.DataControl == employeesGrid) {
					validateSelectedEmployee();
				} else {
					validateSelectedCoveredIndividual();
				}
			};
		}


		private void _prepareComboBoxCell(GridViewPreparingCellForEditEventArgs e, ComboBox comboBox, GridViewCell parent, bool isErrCell)
		{
			if (comboBox == null) return;

			// inherit the data context from the underlying row
			comboBox.DataContext = parent.DataContext;

			if (isErrCell) {
				((EntityViewModel)e.Row.DataContext).Entity.FireForcePropertyChanged(RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)parent.Column), comboBox.SelectedValue);
			}

			comboBox.Padding = new Thickness(8, 2, 0, 0);
			comboBox.FontWeight = FontWeights.Normal;

			// hook into the selection change of the cell to run the lightweight validations
			comboBox.SelectionChanged += (s2, e2) =>
			{
				if ((RadGridView)e.Column.DataControl == employeesGrid) {
					validateSelectedEmployee();
				} else {
					validateSelectedCoveredIndividual();
				}
			};
		}

		/// <summary>
		/// Validating a covered individual requires a selected employee. The employee is validated
		/// after it, and the employee's covered individual error state is always refreshed.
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

		private void EmployeeColumnSelectDeselectAll(object sender, RoutedEventArgs e)
		{
			EmployeeUiShared.SelectDeselectAll(RadGridViewUtility.GetColumnPath(EmployeeGridColumnManager.Selector.SelectedColumns[0]));
		}

		private void CoveredIndividualColumnSelectDeselectAll(object sender, RoutedEventArgs e)
		{
			var path = RadGridViewUtility.GetColumnPath(CoveredIndividualGridColumnManager.Selector.SelectedColumns[0]);
			var value = WindowVm.CoveredIndividuals[0].Entity.Get(path);
			foreach (CoveredIndividualViewModel coveredIndividual in WindowVm.CoveredIndividuals) {
				coveredIndividual.Entity.Set(path, (((bool)value) == true) ? false : true);
				ValidationManager.Instance.ValidateCoveredIndividualData(PreparerWindow.Instance.Vm.CompanyVm.Company, PreparerWindow.Instance.Vm.SelectedEmployee.Employee, coveredIndividual.CoveredIndividual);
			}
			validateSelectedEmployee();
			EmployeeUiShared.ResetSelectedEmployeeHasCoveredIndividualErrors();
		}

		private void SsnTextbox_LostFocus(object sender, RoutedEventArgs e)
		{
			var textbox = (TextBox)sender;
			textbox.Text = formatSsn(textbox.Text);
			validateSelectedEmployee();
		}

		private void validateSelectedEmployee()
		{
			if (WindowVm.SelectedEmployee == null) {
				return;
			}
			ValidationManager.Instance.ValidateEmployeeData(WindowVm.CompanyVm.Company, WindowVm.SelectedEmployee.Employee);
		}

		/// <summary>
		/// Turns exactly nine digits, after trimming and dropping dashes, into 123-45-6789 form;
		/// for example, " 123456789 " becomes "123-45-6789". Any other input is returned unchanged
		/// and untrimmed.
		/// </summary>
		private string formatSsn(string ssn)
		{
			string original = ssn;
			ssn = ssn.Trim().Replace("-", "");
			if (!Regex.IsMatch(ssn, "^[0-9]{9}$")) {
				return original;
			}
			ssn = ssn.Substring(0, 3) + "-" + ssn.Substring(3, 2) + "-" + ssn.Substring(5);
			return ssn;
		}

		private void EmpShareTextBox_LostFocus(object sender, RoutedEventArgs e)
		{
			var textbox = (TextBox)sender;
			textbox.Text = formatDollars(textbox.Text);
			validateSelectedEmployee();
		}

		/// <summary>
		/// Truncates toward zero to whole cents without rounding. For example, "12.345" becomes
		/// 1234 cents and then "12.34", and "5" becomes "5.00" because decimal keeps the scale of
		/// .01. Blank or unparsable text is returned trimmed.
		/// </summary>
		private string formatDollars(string text)
		{
			string original = text;
			text = text.Trim();
			if (text == "") {
				return text;
			}
			decimal number;
			if (!Decimal.TryParse(text, out number)) {
				return text;
			}
			number = Decimal.Truncate(number * 100) * (decimal).01;
			return number.ToString();
		}

		private void ZipCodeTextBox_LostFocus(object sender, RoutedEventArgs e)
		{
			var textbox = (TextBox)sender;
			textbox.Text = formatZipCode(textbox.Text);
			validateSelectedEmployee();
		}

		/// <summary>
		/// Accepts five to nine digits after dropping dashes. Five digits stay as they are; longer
		/// values get a dash after the fifth digit, so "123456789" becomes "12345-6789". Anything
		/// else is returned unchanged.
		/// </summary>
		private string formatZipCode(string zipCode)
		{
			string original = zipCode;
			zipCode = zipCode.Trim().Replace("-", "");
			if (!Regex.IsMatch(zipCode, "^[0-9]{5,9}$")) {
				return original;
			}
			if (zipCode.Length == 5) {
				return zipCode;
			}
			zipCode = zipCode.Substring(0, 5) + "-" + zipCode.Substring(5);
			return zipCode;
		}

		/// <summary>
		/// This serves two purposes. 
		/// 1), this forces the columns to allow tooltip errors to Pop up -- if it is not handled explicitly then the grid itself overrides this.
		/// 2), the errors are stored on the cells themselves now. Also we know that cells hold the value the user sees -- so this works in more cases. 
		/// </summary>
		private void CoveredIndividualsGrid_ToolTipOpening(object sender, ToolTipEventArgs e)
		{
			// Tooltips are suppressed by default. One opens only when the row has an error for
			// this column, raised at or before the current step, that carries hover text;
			// otherwise a single space is left as the tooltip.
			e.Handled = true;
			var cell = (FrameworkElement)sender; // This is the cell
			var cell2 = (GridViewCell)cell.TemplatedParent;
			var vm = (EntityViewModel)cell2.DataContext; // Bound to the GRID CELL
			if(vm == null) {
				cell.ToolTip = " ";
				return;
			}
			var column = cell2.DataColumn;
			var property = RadGridViewUtility.GetColumnPath(column);
			var error = vm.ValidationErrors.FirstOrDefault(err => err.PropertyName == property && err.StepIndex <= PreparerWindow.Instance.Vm.CurrentStep.StepIndex);
			if (error == null) {
				cell.ToolTip = " ";
				return;
			} 
			if (!string.IsNullOrEmpty(error.HoverText)) {
				e.Handled = false;
				cell.ToolTip = error.HoverText;
			}
		}

		private void coveredIndividualsGrid_BeginningEdit(object sender, GridViewBeginningEditRoutedEventArgs e)
		{
			EmployeeGridColumnManager.Selector.SelectedColumns.Clear();
			var ciVm = (CoveredIndividualViewModel)((FrameworkElement)e.Cell).DataContext;
			// On the row for the employee themselves, edits to SSN, date of birth and name fields
			// are cancelled in this grid.
			if (COVERED_INDIVIDUAL(ciVm.CoveredIndividual).IsEmployee) {
				var propertyPath = RadGridViewUtility.GetColumnPath(e.Cell.DataColumn);
				if (propertyPath == "Ssn" || propertyPath == "Dob" || propertyPath == "FirstName" || propertyPath == "MiddleName" || propertyPath == "LastName" || propertyPath == "Suffix") {
					e.Cancel = true;
				}
			}
		}

		private void DefaultEmployeeTextbox_LostFocus(object sender, RoutedEventArgs e)
		{
			validateSelectedEmployee();
		}

		/// <summary>
		/// Ignored while the code is resetting the selected employee, so rebinding the entry tab
		/// does not trigger validation.
		/// </summary>
		private void EmployeeControl_Revalidate(object sender, RoutedEventArgs e)
		{
			if (m_isResettingSelectedEmployee) {
				return;
			}
			validateSelectedEmployee();
		}


		private void EmployeeRowDeleteMultiple_Click(object sender, RoutedEventArgs e)
		{
			RemoveMultipleEmployees();
		}

		/// <summary>
		/// After the bulk deletion dialog, the grid's DataContext is cleared and restored so that
		/// its bindings re-read the changed data.
		/// </summary>
		public void RemoveMultipleEmployees()
		{
			var multipleEmployeesBulkDeletionWindow = new RemoveMultipleEmployeesWindow
			{
				Owner = PreparerWindow.Instance
			};
			multipleEmployeesBulkDeletionWindow.ShowDialog(m_acaDoc.Company);

			// force the grid to refresh
			object passThroughDataContext = employeesGrid.DataContext;
			employeesGrid.DataContext = null;
			employeesGrid.DataContext = passThroughDataContext;
		}

		public void RemoveMultipleCoveredIndividuals()
		{
			var multipleCoveredIndividualsBulkDeletionWindow = new RemoveMultipleCoveredIndividualsWindow
			{
				Owner = PreparerWindow.Instance
			};
			multipleCoveredIndividualsBulkDeletionWindow.ShowDialog(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);
			
			EmployeeUiShared.ResetCoveredIndividuals(false);
		}

		private void CoveredIndividualRowDeleteMultiple_Click(object sender, RoutedEventArgs e)
		{
			var multipleCoveredIndividualsBulkDeletionWindow = new RemoveMultipleCoveredIndividualsWindow
			{
				Owner = PreparerWindow.Instance
			};
			multipleCoveredIndividualsBulkDeletionWindow.ShowDialog(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);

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
		/// Adds the requested number of blank employees through addEmployee; each one becomes the
		/// selection in turn, so the last one added ends up selected.
		/// </summary>
		public void AddMultipleEmployees()
		{
			int numberOfNewEmployees = 0;

			var addMultipleEmployeesWindow = new AddMultipleEmployeesWindow
			{
				Owner = PreparerWindow.Instance
			};
			if (!addMultipleEmployeesWindow.ShowDialog(ref numberOfNewEmployees))
			{
				return;
			}
			for(int i = 0; i < numberOfNewEmployees; i++)
			{
				var newEmployeevm = addEmployee();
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
		/// Saves and restores the reset flag instead of clearing it, so a call made inside another
		/// guarded block leaves that block's flag set.
		/// </summary>
		private void setSelectedEmployee(EmployeeViewModel employeeVm)
		{
			bool oldValue = m_isResettingSelectedEmployee;
			m_isResettingSelectedEmployee = true;
			employeesGrid.SelectedItem = employeeVm;
			WindowVm.SelectedEmployee = employeeVm;
			EmployeeUiShared.ResetCoveredIndividuals(false);
			m_isResettingSelectedEmployee = oldValue;
		}
	}
}
