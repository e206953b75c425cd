/*
 * Drives a WPF editor for the employees of a 1095-B 2020 company and for the covered individuals
 * of the selected employee, using two RadGridView grids and a detail tab. Init must run first: it
 * builds WindowVm.Employees from the company's employees, subscribes to each employee's changes
 * and loads the dropdown lists, and the Loaded handlers then rely on that state. Selection
 * handlers keep WindowVm.SelectedEmployee and SelectedCoveredIndividual in step with the grids,
 * and reentrancy flags stop programmatic selection changes from re-running their logic. Add,
 * remove, sort, clipboard, find/replace and CSV import all change the view-model collections and
 * the company model together, then run syncretize handlers and validation. StepMode and the
 * cell-edit preparation decide which columns are highlighted and how editors behave.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using AcaSupport;
using AcaSupport.F1095B;
using AcaSupport.F1095B.Y2020;
using AcaSupport.Prototypes;
using AcaPreparer.Y2020;
using System.Windows.Data;
using Microsoft.Win32;
using System.IO;
using System.Text.RegularExpressions;
using GridViewColumn = Telerik.Windows.Controls.GridViewColumn;

namespace AcaPreparer.F1095B.Y2020
{
	using EmployeeViewModel = PreparerWindow.ViewModel.EmployeeViewModel;
	using CoveredIndividualViewModel = PreparerWindow.ViewModel.CoveredIndividualViewModel;
	using EntityViewModel = PreparerWindow.ViewModel.EntityViewModel;

	public partial class EmployeeUi : UserControl, IProcessStepUiNew, IEmployeeEditor
	{
		/// <summary>
		/// Casts the window's company to the 2020 1095-B type; an explicit cast throws
		/// InvalidCastException if the company is of another type.
		/// </summary>
		private AcaSupport.F1095B.Y2020.Company Company()
		{
			return (AcaSupport.F1095B.Y2020.Company) this.WindowVm.CompanyVm.Company;
		}

		/// <summary>
		/// Casts a prototype employee to the 2020 type; null passes through as null, and any other
		/// type throws InvalidCastException.
		/// </summary>
		private AcaSupport.F1095B.Y2020.Employee Employee(AcaSupport.Prototypes.Employee employee)
		{
			return (AcaSupport.F1095B.Y2020.Employee) employee;
		}

		/// <summary>
		/// Same cast pattern for covered individuals: null stays null, and a different runtime type
		/// throws.
		/// </summary>
		private AcaSupport.F1095B.Y2020.CoveredIndividual CoveredIndividual(AcaSupport.Prototypes.CoveredIndividual coveredIndividual)
		{
			return (AcaSupport.F1095B.Y2020.CoveredIndividual) coveredIndividual;
		}

		/// <summary>
		/// Set by Init; its Company is the target of most validation calls, while other calls reach
		/// the company through WindowVm.CompanyVm.
		/// </summary>
		private AcaDoc m_acaDoc;
		private List<PreparerWindow.ViewModel.EmployeeViewModel> m_selectedEmployees = new List<EmployeeViewModel>();
		/// <summary>
		/// Filled by loadLists from the company's unique coverage providers; their GetOcpId values
		/// feed the CoverageProviders dropdown.
		/// </summary>
		private List<CoverageProvider> m_coverageProviders;

		/// <summary>
		/// Shared window view model that holds the employee and covered-individual collections and
		/// the current selections; nearly every method reads it, so it must be set (by Init) first.
		/// </summary>
		public PreparerWindow.ViewModel WindowVm { get; set; }
		/// <summary>
		/// Holds the dropdown lists; because DataContext is this control, XAML bindings reach the
		/// lists through Vm.
		/// </summary>
		public EmployeeUi.ViewModel Vm { get; set; }

		/// <summary>
		/// Hands the grids to the column managers right after InitializeComponent creates them,
		/// before any header click, selection or context-menu handler asks those managers for a
		/// grid.
		/// </summary>
		public EmployeeUi()
		{
			this.InitializeComponent();

			EmployeeGridColumnManager.LeftGrid = employeesGrid;
			EmployeeGridColumnManager.CoveredIndividualsColumn = coveredIndividualsColumn;
			EmployeeGridColumnManager.CoveredIndividualsGrid = coveredIndividualsGrid;
			CoveredIndividualGridColumnManager.Grid = coveredIndividualsGrid;
			CoveredIndividualGridColumnManager.EmployeeLeftGrid = employeesGrid;
		}

		/// <summary>
		/// Detaches the shared PropertyChanged handler from every employee now in
		/// WindowVm.Employees, including those added after Init, and clears DataContext so the
		/// bindings let go of this control.
		/// </summary>
		public void Cleanup()
		{
			foreach (var employeeVm in WindowVm.Employees)
				unsubscribeFromEvents(employeeVm);

			DataContext = null;
		}

		/// <summary>
		/// Each flag records whether its grid's horizontal scroll sits at the left edge, so
		/// splitter shadows are toggled only when the scroll crosses that edge. Both start true
		/// because the Loaded handlers hide the shadows.
		/// </summary>
		bool employeesGridScrollAtLeftmost = true;
		bool coveredIndividualsGridScrollAtLeftmost = true;

		/// <summary>
		/// Hides the splitter shadows, hooks the horizontal scrollbar, applies ContactInfo
		/// highlighting, selects the first employee and closes the loading window. It reads
		/// WindowVm, so Init must already have run.
		/// </summary>
		private void employeesGrid_Loaded(object sender, RoutedEventArgs e)
		{
			GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[employeesGrid] = false;
			GridViewSplitterManager.FixHeaderRowColumnSplitters(employeesGrid, null);
			GridViewSplitterManager.CollapseAllRowColumnSplitterShadows(employeesGrid);

			// The scrollbar exists only after the grid's template has been applied, so hooking is
			// attempted only once the grid reports itself loaded.
			if (employeesGrid.IsLoaded)
				hookupEmployeesGridScrollbars();

			Logger.Log("Initializing view mode...");
			// The StepMode setter fills HighlightedProperties for every employee view model, so it
			// has to come after Init has built WindowVm.Employees.
			this.StepMode = StepModes.ContactInfo;

			if (WindowVm.Employees.Count > 0)
				setSelectedEmployee(WindowVm.Employees[0]);

			IndeterminateLoadingWindow.HideLoading();
		}

		/// <summary>
		/// Looks for the template part named PART_HorizontalScrollBar. If it is not found, no
		/// handler is attached and the shadows of this grid never follow the scroll position.
		/// </summary>
		private void hookupEmployeesGridScrollbars()
		{
			var scrollBar = employeesGrid.ChildrenOfType<ScrollBar>()
				.Where(b => b.Name == "PART_HorizontalScrollBar")
				.FirstOrDefault();
			if (scrollBar != null)
				scrollBar.ValueChanged += horizontalScrollBar1_ValueChanged;
		}

		/// <summary>
		/// The covered-individuals grid can raise Loaded more than once, so the shadow-visibility
		/// entry is forced to false only the first time.
		/// </summary>
		bool hasLoaded = false;

		private void coveredIndividualsGrid_Loaded(object sender, RoutedEventArgs e)
		{
			if (!hasLoaded)
			{
				GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[coveredIndividualsGrid] = false;
				GridViewSplitterManager.CollapseAllRowColumnSplitterShadows(coveredIndividualsGrid);
			}
			GridViewSplitterManager.FixHeaderRowColumnSplitters(coveredIndividualsGrid, null);
			// On each later load the shadows are collapsed again, unless a scroll past the left
			// edge has marked them visible for this grid.
			if (!GridViewSplitterManager.AreSplitterShadowsVisibleForGrid.ContainsKey(coveredIndividualsGrid) || !GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[coveredIndividualsGrid])
				GridViewSplitterManager.CollapseRowColumnSplitterShadows(coveredIndividualsGrid, null, true);

			hasLoaded = true;
		}

		/// <summary>
		/// Becomes true once the covered grid's horizontal scrollbar has a ValueChanged handler.
		/// Until then, the ScrollChanged listener keeps trying.
		/// </summary>
		bool hookedUpCoveredIndividualsGridScrollBars = false;

		/// <summary>
		/// Runs at Render priority so the tab's grid has been laid out and templated before its
		/// scrollbar is searched for. If the bar is not there yet, a ScrollChanged listener retries
		/// later, once it appears.
		/// </summary>
		private void coveredIndividualsTab_Selected(object sender, RoutedEventArgs e)
		{
			coveredIndividualsGrid.Dispatcher.BeginInvoke(new Action(() =>
			{
				if (coveredIndividualsGrid.IsLoaded)
				{
					hookupCoveredIndividualsGridScrollbars();

					if (!hookedUpCoveredIndividualsGridScrollBars)
					{
						var scrollViewer = coveredIndividualsGrid.ChildrenOfType<ScrollViewer>().FirstOrDefault();
						if (scrollViewer != null)
							scrollViewer.ScrollChanged += coveredIndividualsGrid_ScrollViewer_ScrollChanged;
					}
				}
			}), DispatcherPriority.Render);
		}

		/// <summary>
		/// The listener removes itself on the first scroll event after the scrollbar has been
		/// hooked. Before that, it tries to hook whenever the horizontal bar is actually visible.
		/// </summary>
		private void coveredIndividualsGrid_ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
		{
			ScrollViewer scroller = sender as ScrollViewer;
			if (scroller == null)
				return;

			if (hookedUpCoveredIndividualsGridScrollBars)
				scroller.ScrollChanged -= coveredIndividualsGrid_ScrollViewer_ScrollChanged;

			if (scroller.ComputedHorizontalScrollBarVisibility == Visibility.Visible)
				hookupCoveredIndividualsGridScrollbars();
		}

		/// <summary>
		/// The flag is set only when the scrollbar is found, so a failed search leaves the
		/// ScrollChanged retry in place.
		/// </summary>
		private void hookupCoveredIndividualsGridScrollbars()
		{
			var scrollBar = coveredIndividualsGrid.ChildrenOfType<ScrollBar>()
				.Where(b => b.Name == "PART_HorizontalScrollBar")
				.FirstOrDefault();
			if (scrollBar != null)
			{
				scrollBar.ValueChanged += coveredIndividualsGrid_HorizontalScrollBar_ValueChanged;
				hookedUpCoveredIndividualsGridScrollBars = true;
			}
		}

		/// <summary>
		/// Values up to 1, not only 0, count as leftmost. For example, scrolling from 0 to 40 shows
		/// the shadows once; 40 to 80 changes nothing because the flag is already false; going back
		/// to 0.5 hides them again.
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
		/// Same edge logic as the employees grid, but it uses the covered-individuals grid's own
		/// flag and shadow entry.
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
		/// Sets up state in order: WindowVm first, because the setters and later steps read it;
		/// then Vm, because loadLists writes into it; then the lists; then the employee view
		/// models; and finally the first selection.
		/// </summary>
		public void Init(AcaDoc acaDoc, PreparerWindow.ViewModel windowVm)
		{
			this.WindowVm = windowVm;
			this.WindowVm.IsSideBarCollapsed = false;
			this.WindowVm.IsMetaEditEnabled = false;
			this.WindowVm.IsColumnSelected = false;

			this.Vm = new EmployeeUi.ViewModel();
			this.DataContext = this;

			m_acaDoc = acaDoc;

			Logger.Log("Loading lists...");
			loadLists();

			Logger.Log("Preparing employees...");

			var prototypeEmployees = WindowVm.CompanyVm.Company.Employees;

			// The SortBy and EmployeeId columns, and their detail label and textbox, are shown
			// only when at least one employee has a non-empty value for that field.
			sortByColumn.IsVisible = prototypeEmployees.Any(e => !String.IsNullOrEmpty(e.Get<string>("SortBy", true)));
			groupIdLabel.Visibility = sortByColumn.IsVisible ? Visibility.Visible : Visibility.Collapsed;
			groupIdTextbox.Visibility = sortByColumn.IsVisible ? Visibility.Visible : Visibility.Collapsed;
			employeeIdColumn.IsVisible = prototypeEmployees.Any(e => !String.IsNullOrEmpty(e.Get<string>("EmployeeId", true)));
			employeeIdLabel.Visibility = employeeIdColumn.IsVisible ? Visibility.Visible : Visibility.Collapsed;
			employeeIdTextbox.Visibility = employeeIdColumn.IsVisible ? Visibility.Visible : Visibility.Collapsed;

			// Fresh collections replace the ones on WindowVm, so the grids bound to WindowVm's
			// collection properties show only this company's employees.
			WindowVm.Employees = new ObservableCollection<PreparerWindow.ViewModel.EmployeeViewModel>();
			WindowVm.CoveredIndividuals = new ObservableCollection<CoveredIndividualViewModel>();

			foreach (var prototypeEmployee in prototypeEmployees)
			{
				// Both counts start at the loaded number of covered individuals, which keeps the
				// load-time count next to the current one.
				var employeeVm = new PreparerWindow.ViewModel.EmployeeViewModel()
				{
					Employee = prototypeEmployee,
					ValidationErrors = prototypeEmployee.PropertyValidationErrors,
					HighlightedProperties = new ObservableCollection<string>(),
					CoveredIndividualCount = prototypeEmployee.CoveredIndividuals.Count,
					CoveredIndividualOriginalCount = prototypeEmployee.CoveredIndividuals.Count,
				};

				// Resets the change flag, so loading an employee does not count as a change to its
				// covered individuals.
				employeeVm.Employee.HaveCoveredIndividualsChanged = false;
				WindowVm.Employees.Add(employeeVm);

				// Subscribed before validation runs, so property changes raised during validation
				// already reach the shared handler.
				subscribeToEvents(employeeVm);

				ValidationManager.Instance.ValidateAllCoveredIndividuals(m_acaDoc.Company, prototypeEmployee);
			}

			// With no employees nothing is selected, and the covered-individual list is not reset
			// here.
			if (prototypeEmployees.Count > 0)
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
		/// Lists are calculated first with no company and then for this company, before the
		/// dropdowns read ListManager.Instance.Lists.
		/// </summary>
		private void loadLists()
		{
			ListManager.Instance.CalculateLists(null, true);
			ListManager.Instance.CalculateLists(m_acaDoc.Company, true);

			Vm.PolicyOriginCodes = createDropdownListWithEmptySelection(ListManager.Instance.Lists["PolicyOriginCodes"]);
			Vm.CountryCodes = createDropdownListWithEmptySelection(GlobalListManager.Instance.Lists["CountryCodes"]);
			Vm.States = createDropdownListWithEmptySelection(GlobalListManager.Instance.Lists["States"]);

			m_coverageProviders = CoverageProvider.GetUniqueCoverageProviders(m_acaDoc.Company);
			// Each provider contributes its GetOcpId value, in the order
			// GetUniqueCoverageProviders returns them.
			Vm.CoverageProviders = createDropdownListWithEmptySelection(m_coverageProviders.Select(cp => cp.GetOcpId()));
		}

		/// <summary>
		/// Puts an empty string first so a dropdown can be cleared back to no value; for example,
		/// ["A","B"] becomes ["","A","B"].
		/// </summary>
		private ObservableCollection<string> createDropdownListWithEmptySelection(IEnumerable<string> items)
		{
			var list = new List<string>() { "" };
			list.AddRange(items);
			return new ObservableCollection<string>(list);
		}

		/// <summary>
		/// Subscribe and unsubscribe must stay paired; an employee subscribed twice would run the
		/// shared handler twice per change.
		/// </summary>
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
		/// Each of the four flow steps sets its highlight mode, picks the tab, and scrolls the
		/// selected row to the column that step is about. Any other step throws before the
		/// covered-individual reset.
		/// </summary>
		public void SetStep(ProcessStep step)
		{
			if (step == ProcessStepFlow.EmployeeInfoContactInfoStep)
			{
				StepMode = StepModes.ContactInfo;
				tabControl.SelectedItem = employeeEntryTab;

				var selectedItem = employeesGrid.SelectedItem;
				if (selectedItem != null)
					employeesGrid.ScrollIntoView(selectedItem, ssnColumn);
			}
			else if (step == ProcessStepFlow.EmployeeInfoPolicyOriginCodeStep)
			{
				StepMode = StepModes.PolicyOriginCode;
				tabControl.SelectedItem = employeeEntryTab;

				var selectedItem = employeesGrid.SelectedItem;
				if (selectedItem != null)
					employeesGrid.ScrollIntoView(selectedItem, policyOriginCodeColumn);
			}
			else if (step == ProcessStepFlow.EmployeeInfoCoveredIndividualsStep)
			{
				StepMode = StepModes.CoveredIndividuals;
				tabControl.SelectedItem = coveredIndividualsTab;

				var selectedItem = employeesGrid.SelectedItem;
				if (selectedItem != null)
					employeesGrid.ScrollIntoView(selectedItem, coveredIndividualsColumn);
			}
			else if (step == ProcessStepFlow.EmployeeInfoElectronicDeliveryStep)
			{
				StepMode = StepModes.ElectronicDelivery;
				tabControl.SelectedItem = employeeEntryTab;

				var selectedItem = employeesGrid.SelectedItem;
				if (selectedItem != null)
					employeesGrid.ScrollIntoView(selectedItem, emailAddressColumn);
			}
			else
				throw new NotImplementedException();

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
		/// Runs whatever syncretize handlers the entity definitions register for this employee;
		/// callers do this when they leave or change an employee.
		/// </summary>
		private void runEmployeeSyncretize(AcaSupport.Prototypes.Employee employee)
		{
			EntityDefManager.Instance.RunSyncretizeHandlers(employee);
		}

		/// <summary>
		/// Goes to an employee by the error's EntityId; SingleOrDefault throws if two view models
		/// share that id, and an unknown id does nothing. Row selection mode is restored before the
		/// employee is selected.
		/// </summary>
		public void SetFocus(AcaSupport.EntityValidationError error)
		{
			var employeeVm = WindowVm.Employees.Where(e => e.Employee.EntityId == error.EntityId).SingleOrDefault();
			if (employeeVm == null)
				return;

			setToRowSelectionMode();
			WindowVm.SelectedEmployee = employeeVm;

			// An empty property name is taken as an error about the covered individuals as a
			// whole, so only the tab changes.
			if (error.PropertyName == "")
			{
				tabControl.SelectedItem = coveredIndividualsTab;
				return;
			}

			// Searches every descendant element for a Tag holding a "PROP|PropertyName" entry and
			// focuses the first one that matches.
			FrameworkElement element = FindVisualChild.GetAllChildren(this)
				.OfType<FrameworkElement>()
				.Where(c =>
				{
					var tag = c.Tag;
					if (tag == null)
						return false;

					// A Tag can hold several entries separated by semicolons; for example,
					// "PROP|Ssn;X|Y" matches an error whose PropertyName is Ssn.
					var tags = tag.ToString().Split(";".ToCharArray());
					foreach (var tagPart in tags)
					{
						var tagItems = tagPart.Split("|".ToCharArray());
						if (tagItems.Length == 0)
							return false;

						if (tagItems[0] == "PROP" && tagItems[1] == error.PropertyName)
							return true;
					}
					return false;
				})
				.FirstOrDefault();

			if (element != null)
				element.Focus();

			// Errors on the Employee entity open the detail tab; errors on any other entity open
			// the covered-individuals tab.
			if (error.EntityName == "Employee")
				tabControl.SelectedItem = employeeEntryTab;
			else
				tabControl.SelectedItem = coveredIndividualsTab;

			setFocusColumn(employeeVm, error);
		}

		/// <summary>
		/// Scrolls the error's employee row to the first bound column whose path equals the
		/// property name; if no column matches, no column scroll happens.
		/// </summary>
		private void setFocusColumn(EmployeeViewModel employee, EntityValidationError error)
		{
			var cols = employeesGrid.Columns.OfType<GridViewBoundColumnBase>();

			foreach (var col in cols)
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

		public void AddEmployee()
		{
			finishAddEmployee(addEmployee());
		}

		/// <summary>
		/// The prototype employee is cast to the 2020 type before being added, so a different
		/// employee type throws here.
		/// </summary>
		public void AddExistingEmployee(AcaSupport.Prototypes.Employee employee)
		{
			finishAddEmployee(addExistingEmployee(Employee(employee)));
		}

		/// <summary>
		/// After an add, brings the new row into view and puts the caret in the SSN box of the
		/// detail tab.
		/// </summary>
		private void finishAddEmployee(EmployeeViewModel employeeVm)
		{
			employeesGrid.ScrollIntoView(employeeVm);

			tabControl.SelectedItem = employeeEntryTab;
			ssnTextbox.Focus();
		}

		/// <summary>
		/// A new employee gets country code "US" when its constructor leaves the code empty.
		/// </summary>
		private EmployeeViewModel addEmployee()
		{
			var employee = new AcaSupport.F1095B.Y2020.Employee();

			if (String.IsNullOrEmpty(employee.CountryCode))
				employee.CountryCode = "US";

			return addExistingEmployee(employee);
		}

		/// <summary>
		/// Order matters here: the employee goes into the company list and then into
		/// WindowVm.Employees, so both lists keep the same order; it is selected before syncretize
		/// and session recording run on it.
		/// </summary>
		private EmployeeViewModel addExistingEmployee(AcaSupport.F1095B.Y2020.Employee employee)
		{
			if (Entity.IsChangeTrackingEnabled)
				employee.AcdStatus = AcdStatus.Added;

			WindowVm.CompanyVm.Company.Employees.Add(employee);

			var employeeVm = new EmployeeViewModel()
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

			// With change tracking on, the step after this call marks the first covered individual
			// as Added, so it expects this call to leave at least one in the list.
			EmployeeUiShared.ApplySpecialCoveredIndividualBehavior(employeeVm, true);

			if (Entity.IsChangeTrackingEnabled)
				employeeVm.Employee.CoveredIndividuals[0].AcdStatus = AcdStatus.Added;

			return employeeVm;
		}

		public void AddCoveredIndividual()
		{
			addCoveredIndividual();
		}

		/// <summary>
		/// Needs a selected employee. The new individual is added to the model list and to the
		/// window list, becomes selected, raises the count, and is validated before the employee,
		/// whose checks can depend on its covered individuals.
		/// </summary>
		private CoveredIndividualViewModel addCoveredIndividual()
		{
			var coveredIndividual = new AcaSupport.F1095B.Y2020.CoveredIndividual();
			if (Entity.IsChangeTrackingEnabled)
				coveredIndividual.AcdStatus = AcdStatus.Insert;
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
		/// Asks for a count and then adds that many individuals one by one. For example, a count of
		/// 3 adds three rows, scrolls to the first and opens the covered-individuals tab.
		/// </summary>
		public void AddMultipleCoveredIndividuals()
		{
			int count = 0;
			var dialog = new AddMultipleCoveredIndividualsWindow()
			{
				Owner = PreparerWindow.Instance
			};
			// A false result cancels; the count is only used after the dialog has been accepted.
			if (dialog.ShowDialog(ref count) == false)
				return;

			PreparerWindow.ViewModel.CoveredIndividualViewModel firstAdded = null;

			for (int i = 0; i < count; i++)
			{
				var result = addCoveredIndividual();
				if (i == 0)
					firstAdded = result;
			}

			coveredIndividualsGrid.ScrollIntoView(firstAdded);
			tabControl.SelectedItem = coveredIndividualsTab;
		}

		/// <summary>
		/// Does nothing with no selection. Any cell edit in progress is cancelled first, so pending
		/// input is not written into the row being removed.
		/// </summary>
		public void RemoveSelectedEmployee()
		{
			if (WindowVm.SelectedEmployee == null)
				return;

			EmployeeViewModel selectedEmployeeVm = WindowVm.SelectedEmployee;
			EmployeeViewModel nextSelectedEmployeeVm = null;

			employeesGrid.CancelEdit();

			// With change tracking on, an employee that was loaded rather than added in this
			// session is only marked for correction and stays selected. The flag keeps the tab and
			// selection handlers from reacting while this happens.
			if (Entity.IsChangeTrackingEnabled && selectedEmployeeVm.Employee.AcdStatus != AcdStatus.Added)
			{
				m_isResettingSelectedEmployee = true;
				EmployeeUiShared.RemoveEmployeeForCorrection(selectedEmployeeVm.Employee);
				m_isResettingSelectedEmployee = false;

				nextSelectedEmployeeVm = selectedEmployeeVm;
			}
			else
			{
				var index = WindowVm.Employees.IndexOf(selectedEmployeeVm);

				WindowVm.Employees.Remove(selectedEmployeeVm);

				var employees = Company().Employees;
				employees.Remove(selectedEmployeeVm.Employee);

				// The employee lists are kept the same size and order, so the company count also
				// bounds WindowVm.Employees. For example, removing index 4 of 5 selects index 3,
				// removing index 2 selects the row that moved up into 2, and removing the only row
				// selects nothing.
				if (index >= employees.Count)
					index--;

				if (index >= 0)
					nextSelectedEmployeeVm = WindowVm.Employees[index];
				else
					nextSelectedEmployeeVm = null;
			}

			// Errors for the removed entity are dropped from the aggregated summary in both paths,
			// even when the row stays visible for correction.
			AggregatedSummaryValidationErrors.Instance.RemoveAll(
				e => e.EntityId == selectedEmployeeVm.Entity.EntityId);

			SessionEdits.RemoveEmployee(selectedEmployeeVm.Employee);
			EmployeeUiShared.ResetCoveredIndividuals(false);

			if (nextSelectedEmployeeVm != null)
				WindowVm.SelectedEmployee = nextSelectedEmployeeVm;
		}

		/// <summary>
		/// Does nothing when nothing is selected or the selection is already RemovePending or
		/// Removed.
		/// </summary>
		public void RemoveSelectedCoveredIndividual()
		{
			if (WindowVm.SelectedCoveredIndividual == null ||
				WindowVm.SelectedCoveredIndividual.CoveredIndividual.AcdStatus == AcdStatus.RemovePending ||
				WindowVm.SelectedCoveredIndividual.CoveredIndividual.AcdStatus == AcdStatus.Removed)
				return;

			var coveredIndividualVm = WindowVm.SelectedCoveredIndividual;
			AggregatedSummaryValidationErrors.Instance.RemoveAll(e => e.EntityId == coveredIndividualVm.Entity.EntityId);

			CoveredIndividualViewModel nextSelectedCoveredIndividualVm = null;

			coveredIndividualsGrid.CancelEdit();

			// Position among visible rows only, meaning rows that are neither RemovePending nor
			// Removed; -1 if the selection is not among them.
			var currentIndex = WindowVm.CoveredIndividuals
				.Where(i => i.CoveredIndividual.AcdStatus != AcdStatus.RemovePending && i.CoveredIndividual.AcdStatus != AcdStatus.Removed)
				.ToList()
				.FindIndex(i => i == coveredIndividualVm);

			// With change tracking on, a loaded individual is only marked for correction and stays
			// selected; otherwise it leaves both lists, and at zero rows HasCoveredIndividuals
			// turns off.
			if (Entity.IsChangeTrackingEnabled && coveredIndividualVm.CoveredIndividual.AcdStatus != AcdStatus.Added)
			{
				EmployeeUiShared.RemoveCoveredIndividualForCorrection(coveredIndividualVm.CoveredIndividual);
				nextSelectedCoveredIndividualVm = coveredIndividualVm;
			}
			else
			{
				WindowVm.SelectedCoveredIndividual = null;
				WindowVm.CoveredIndividuals.Remove(coveredIndividualVm);
				Employee(WindowVm.SelectedEmployee.Employee).CoveredIndividuals.Remove(coveredIndividualVm.CoveredIndividual);
				WindowVm.SelectedEmployee.CoveredIndividualCount--;

				if (WindowVm.SelectedEmployee.CoveredIndividualCount == 0)
					WindowVm.HasCoveredIndividuals = false;

				if (currentIndex < WindowVm.CoveredIndividuals.Count)
					nextSelectedCoveredIndividualVm = WindowVm.CoveredIndividuals[currentIndex];
				else if (WindowVm.CoveredIndividuals.Count > 0)
					nextSelectedCoveredIndividualVm = WindowVm.CoveredIndividuals[WindowVm.CoveredIndividuals.Count - 1];
			}

			// When visible rows remain, this choice overrides the branch's: the same visible
			// position, or the last visible row. For example, removing B from A,B,C selects C, and
			// removing C selects B. When no visible row remains, the branch's choice stands.
			var visibleIndividuals = WindowVm.CoveredIndividuals.Where(i => i.CoveredIndividual.AcdStatus != AcdStatus.RemovePending && i.CoveredIndividual.AcdStatus != AcdStatus.Removed);
			var visibleCount = visibleIndividuals.Count();

			if (currentIndex > -1 && currentIndex < visibleCount)
				nextSelectedCoveredIndividualVm = visibleIndividuals.ElementAt(currentIndex);
			else if (visibleCount > 0)
				nextSelectedCoveredIndividualVm = visibleIndividuals.ElementAt(visibleCount - 1);

			ValidationManager.Instance.ValidateAllCoveredIndividuals(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);

			// The next selection is applied only if it is still in the window list, and the reset
			// keeps the grid's scroll offsets.
			if (nextSelectedCoveredIndividualVm != null && WindowVm.CoveredIndividuals.IndexOf(nextSelectedCoveredIndividualVm) > -1)
				WindowVm.SelectedCoveredIndividual = nextSelectedCoveredIndividualVm;

			EmployeeUiShared.PerformActionWhilePreservingScrollViewerOffsets(
				coveredIndividualsGrid, () => EmployeeUiShared.ResetCoveredIndividuals(nextSelectedCoveredIndividualVm != null));
		}

		/// <summary>
		/// Write-only; each mode maps to the ColumnCategory string that setHighlights matches, and
		/// any other value throws NotImplementedException.
		/// </summary>
		public EmployeeUi.StepModes StepMode
		{
			set
			{
				if (value == StepModes.ContactInfo)
				{
					setHighlights("CONTACTINFO");
				}
				else if (value == StepModes.PolicyOriginCode)
				{
					setHighlights("POLICYORIGINCODE");
				}
				else if (value == StepModes.CoveredIndividuals)
				{
					setHighlights("COVEREDINDIVIDUALS");
				}
				else if (value == StepModes.ElectronicDelivery)
				{
					setHighlights("ELECTRONICDELIVERY");
				}
				else if (value == StepModes.CoverageProvider)
				{
					setHighlights("COVERAGEPROVIDER");
				}
				else
					throw new NotImplementedException();
			}
		}

		/// <summary>
		/// Collects the last path segment of each employee-grid column whose ColumnCategory equals
		/// the requested one; for example, a binding path "Employee.Address.Zip" adds "Zip".
		/// </summary>
		private void setHighlights(string columnCategory)
		{
			var properties = new List<string>();

			Action<RadGridView> setHighlightForGrid = grid =>
			{
				foreach (var baseCol in grid.Columns)
				{
					string category = "";
					string path = "";

					// Only these column types supply a category and path; any other column keeps
					// an empty category, so it never matches a mode string.
					if (baseCol is MyGridViewCheckBoxColumn)
					{
						var col = (MyGridViewCheckBoxColumn)baseCol;
						category = col.ColumnCategory;
						path = col.DataMemberBinding.Path.Path;
					}
					else if (baseCol is MyGridViewComboBoxColumn)
					{
						var col = (MyGridViewComboBoxColumn)baseCol;
						category = col.ColumnCategory;
						path = col.DataMemberBinding.Path.Path;
					}
					else if (baseCol is MyGridViewDataColumn)
					{
						var col = (MyGridViewDataColumn)baseCol;
						category = col.ColumnCategory;
						path = col.DataMemberBinding.Path.Path;
					}
					else if (baseCol is MyGridViewDataColumn2)
					{
						var col = (MyGridViewDataColumn2)baseCol;
						category = col.ColumnCategory;
						path = col.DataMemberBinding.Path.Path;
					}
					else if (baseCol is SsnDataColumn)
					{
						var col = (SsnDataColumn)baseCol;
						category = col.ColumnCategory;
						path = col.DataMemberBinding.Path.Path;
					}
					else if (baseCol is ZipCodeDataColumn)
					{
						var col = (ZipCodeDataColumn)baseCol;
						category = col.ColumnCategory;
						path = col.DataMemberBinding.Path.Path;
					}
					else if (baseCol is EmpShareDataColumn)
					{
						var col = (EmpShareDataColumn)baseCol;
						category = col.ColumnCategory;
						path = col.DataMemberBinding.Path.Path;
					}

					if (category != columnCategory)
						continue;

					var lastDotIndex = path.LastIndexOf(".");
					properties.Add(path.Substring(lastDotIndex + 1));
				}
			};

			setHighlightForGrid(employeesGrid);

			// Every employee gets the same highlighted property names. Employees added later start
			// with an empty set until StepMode is set again.
			foreach (var e in WindowVm.Employees)
			{
				e.HighlightedProperties.Clear();
				foreach (var property in properties)
					e.HighlightedProperties.Add(property);
			}
		}

		/// <summary>
		/// Ignored while the selected employee is being reset. Otherwise it revalidates the
		/// selected employee and enables covered-individual editing only while that tab is
		/// selected. SelectionChanged is a bubbling routed event, so selectors nested inside the
		/// tabs can raise it too.
		/// </summary>
		private void TabControl_TabChanged(object sender, SelectionChangedEventArgs e)
		{
			if (m_isResettingSelectedEmployee)
				return;

			var tabControl = (TabControl) sender;

			this.validateSelectedEmployee();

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

		/// <summary>
		/// Guards both grids' SelectedCellsChanged handlers while setToRowSelectionMode or
		/// setToRowSelectionMode2 changes a grid's selection unit.
		/// </summary>
		private bool m_isResettingSelectionUnit = false;
		/// <summary>
		/// Set while this control changes the employee selection itself, so the tab, revalidate and
		/// selection handlers skip their work.
		/// </summary>
		private bool m_isResettingSelectedEmployee = false;
		/// <summary>
		/// Last row the user left; a row is syncretized only when it differs from this one, so
		/// leaving the same row twice in a row runs the handlers once.
		/// </summary>
		private EmployeeViewModel m_previouslySelectedEmployee;

		/// <summary>
		/// Skipped during column-selection gestures and during programmatic resets. Any cell
		/// selection clears the selected columns and makes the row under the first added cell the
		/// selected employee.
		/// </summary>
		private void employeesGrid_SelectedCellsChanged(object sender, GridViewSelectedCellsChangedEventArgs e)
		{
			if (EmployeeGridColumnManager.Selector.IsSelectingColumn)
				return;

			if (m_isResettingSelectionUnit)
				return;

			if (m_isResettingSelectedEmployee)
				return;

			EmployeeGridColumnManager.Selector.SelectedColumns.Clear();
			WindowVm.IsColumnSelected = false;

			EmployeeViewModel selectedEmployeeVm = null;
			EmployeeViewModel previouslySelectedEmployeeVm = null;

			if (e.RemovedCells.Count > 0 && e.RemovedCells[0] != null)
				previouslySelectedEmployeeVm = (EmployeeViewModel)e.RemovedCells[0].Item;

			if (e.AddedCells.Count > 0)
				selectedEmployeeVm = (EmployeeViewModel)e.AddedCells[0].Item;

			// Syncretize handlers run for the employee being left only when it is still in the
			// list, differs from both the new selection and the last row left, and is not pending
			// removal.
			if (previouslySelectedEmployeeVm != null && WindowVm.Employees.Contains(previouslySelectedEmployeeVm) &&
				selectedEmployeeVm != previouslySelectedEmployeeVm && previouslySelectedEmployeeVm != m_previouslySelectedEmployee &&
				previouslySelectedEmployeeVm.Employee.AcdStatus != AcdStatus.RemovePending)
			{
				runEmployeeSyncretize(previouslySelectedEmployeeVm.Employee);
			}

			m_previouslySelectedEmployee = previouslySelectedEmployeeVm;

			m_isResettingSelectedEmployee = true;
			// If the grid had to be switched back to row selection mode, SelectedEmployee is
			// cleared first, so the following assignment starts from null.
			if (!setToRowSelectionMode())
				WindowVm.SelectedEmployee = null;

			WindowVm.SelectedEmployee = selectedEmployeeVm;

			// Setting the detail tab's DataContext to null and back makes all of its bindings
			// re-read the newly selected employee.
			employeeEntryTab.DataContext = null;
			employeeEntryTab.DataContext = this;
			m_isResettingSelectedEmployee = false;

			EmployeeUiShared.ResetCoveredIndividuals(false);
			EmployeeGridColumnManager.EvaluateEditMenus();
		}

		/// <summary>
		/// Returns true if the grid is already in Mixed unit with Single mode. Otherwise it
		/// switches the grid under m_isResettingSelectionUnit, because that change can raise
		/// SelectedCellsChanged, and returns false.
		/// </summary>
		private bool setToRowSelectionMode()
		{
			bool isAlreadyInRowSelectionMode = true;

			if (employeesGrid.SelectionUnit != GridViewSelectionUnit.Mixed ||
				employeesGrid.SelectionMode != SelectionMode.Single)
			{
				m_isResettingSelectionUnit = true;
				employeesGrid.SelectionUnit = GridViewSelectionUnit.Mixed;
				employeesGrid.SelectionMode = SelectionMode.Single;
				m_isResettingSelectionUnit = false;
				isAlreadyInRowSelectionMode = false;
			}

			return isAlreadyInRowSelectionMode;
		}

		/// <summary>
		/// Editing a cell also returns the grid to row selection, marks which property is being
		/// edited and clears any column selection in the covered-individuals grid.
		/// </summary>
		private void employeesGrid_BeginningEdit(object sender, GridViewBeginningEditRoutedEventArgs e)
		{
			setToRowSelectionMode();
			setEditingProperty(e.Cell.DataColumn.DataMemberBinding.Path.Path);
			CoveredIndividualGridColumnManager.Selector.SelectedColumns.Clear();
		}

		/// <summary>
		/// Only one employee carries an EditingProperty at a time; the path is cut to its last
		/// segment, so "Employee.FirstName" is stored as "FirstName".
		/// </summary>
		private void setEditingProperty(string propertyName)
		{
			clearEditingProperty();

			var lastDotIndex = propertyName.LastIndexOf(".");
			propertyName = propertyName.Substring(lastDotIndex + 1);

			if (WindowVm.SelectedEmployee != null)
				WindowVm.SelectedEmployee.EditingProperty = propertyName;
		}

		private void clearEditingProperty()
		{
			WindowVm.Employees
				.Where(evm => !String.IsNullOrEmpty(evm.EditingProperty))
				.ToList()
				.ForEach(evm => evm.EditingProperty = "");
		}

		private void employeesGrid_CellEditEnded(object sender, GridViewCellEditEndedEventArgs e)
		{
			clearEditingProperty();
		}

		/// <summary>
		/// Last direction used for each sorted property; it persists across sorts, so each click on
		/// a column alternates its direction.
		/// </summary>
		Dictionary<string, bool> m_employeeSortDirections = new Dictionary<string, bool>();

		private void sort(string propertyName, Dictionary<string, bool> sortDirections)
		{
			bool isAscending = true;

			if (m_employeeSortDirections.ContainsKey(propertyName))
				isAscending = !m_employeeSortDirections[propertyName];

			m_employeeSortDirections[propertyName] = isAscending;

			// Sorting works on a copy, and the result is then written back into both the window
			// list and the company list.
			var employeeViewModels = WindowVm.Employees.ToList();

			// Each click on a column flips its direction; the first sort of a column is ascending.
			// Text values are compared with String.Compare, so a null value sorts before any
			// other value.
			employeeViewModels.Sort((x, y) =>
			{
				// The two count columns compare as numbers, so 9 sorts before 10; every other
				// column compares as text, where "10" sorts before "9".
				if (propertyName == "CoveredIndividualCount")
					return isAscending ? x.CoveredIndividualCount.CompareTo(y.CoveredIndividualCount) : -x.CoveredIndividualCount.CompareTo(y.CoveredIndividualCount);
				else if (propertyName == "CoveredIndividualVisibleCount")
					return isAscending ? x.CoveredIndividualVisibleCount.CompareTo(y.CoveredIndividualVisibleCount) : -x.CoveredIndividualVisibleCount.CompareTo(y.CoveredIndividualVisibleCount);

				var xValue = x.Entity.Get<string>(propertyName, true);
				var yValue = y.Entity.Get<string>(propertyName, true);
				return isAscending ? String.Compare(xValue, yValue) : -String.Compare(xValue, yValue);
			});

			// Both lists are rebuilt in the same order, which keeps index-based code such as
			// removal and first/prev/next/last navigation consistent. List.Sort is not stable, so
			// rows with equal keys may change their relative order.
			WindowVm.Employees.Clear();
			foreach(var employeeVm in employeeViewModels)
				WindowVm.Employees.Add(employeeVm);

			var company = WindowVm.CompanyVm.Company;
			company.Employees.Clear();
			foreach(var employeeVm in employeeViewModels)
				company.Employees.Add(employeeVm.Employee);
		}

		private void EmployeeColumnCut_Click(object sender, RoutedEventArgs e)
		{
			employeeColumnCut();
		}

		/// <summary>
		/// Copies the first selected column, then blanks that field on every row not pending
		/// removal and revalidates each changed employee. At least one column must be selected.
		/// </summary>
		private void employeeColumnCut()
		{
			employeeColumnCopy();

			var path = RadGridViewUtility.GetColumnPath(EmployeeGridColumnManager.Selector.SelectedColumns[0]);
			var grid = (RadGridView)EmployeeGridColumnManager.Selector.SelectedColumns[0].DataControl;

			foreach (var itemVm in grid.Items.OfType<EmployeeViewModel>())
			{
				if (itemVm.Entity.AcdStatus != AcdStatus.RemovePending)
				{
					itemVm.Entity.Set(path, "");
					ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, itemVm.Employee);
				}
			}
		}

		/// <summary>
		/// Writes one line per row not pending removal, with null written as an empty line; for
		/// example, values A, null, C give "A", "", "C", each followed by a newline.
		/// </summary>
		private void employeeColumnCopy()
		{
			var path = RadGridViewUtility.GetColumnPath(EmployeeGridColumnManager.Selector.SelectedColumns[0]);
			var grid = (RadGridView)EmployeeGridColumnManager.Selector.SelectedColumns[0].DataControl;

			var sb = new StringBuilder();

			foreach (var itemVm in grid.Items.OfType<EmployeeViewModel>())
				if (itemVm.Entity.AcdStatus != AcdStatus.RemovePending)
					sb.AppendLine((itemVm.Entity.Get(path) ?? "").ToString());

			System.Windows.Clipboard.SetDataObject(sb.ToString());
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
		/// Strips carriage returns and splits on newlines, then gives lines in order to the rows
		/// that are not pending removal; rows beyond the last line are set to "". Text copied from
		/// three rows ends with a newline, so it splits into four lines, the last one empty.
		/// </summary>
		private void employeeColumnPaste()
		{
			var path = RadGridViewUtility.GetColumnPath(EmployeeGridColumnManager.Selector.SelectedColumns[0]);
			var grid = (RadGridView)EmployeeGridColumnManager.Selector.SelectedColumns[0].DataControl;

			var lines = Clipboard.GetText().Replace("\r", "").Split("\n".ToCharArray()).ToList();
			if (lines.Count == 0)
				return;

			int lineIndex = 0;

			foreach (var itemVm in grid.Items.OfType<EmployeeViewModel>())
			{
				if (itemVm.Entity.AcdStatus != AcdStatus.RemovePending)
				{
					if (lineIndex >= lines.Count)
						EmployeeUiShared.SetEmployeeProperty(itemVm, path, "");
					else
						EmployeeUiShared.SetEmployeeProperty(itemVm, path, lines[lineIndex++]);

					// Each row is syncretized and revalidated right after its value is set.
					EntityDefManager.Instance.RunSyncretizeHandlers(itemVm.Employee);
					ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, itemVm.Employee);
				}
			}
		}

		private void EmployeeColumnFind_Click(object sender, RoutedEventArgs e)
		{
			columnFind();
		}

		/// <summary>
		/// The find state lives across dialog callbacks: the column last searched and the entity
		/// last matched give the starting point for "find next" and the target of a single replace.
		/// </summary>
		private FindDialog m_findDialog = null;
		private GridViewBoundColumnBase m_lastSearchColumn = null;
		private AcaSupport.Entity m_lastFoundEntity = null;

		/// <summary>
		/// Opens a modeless find dialog and passes findText and replaceText as its callbacks; false
		/// is passed here and true from columnFindAndReplace.
		/// </summary>
		private void columnFind()
		{
			if (m_findDialog != null)
				return;

			FindDialog dlg = new FindDialog()
			{
				Owner = PreparerWindow.Instance
			};

			dlg.Closed += new EventHandler((s, e2) =>
			{
				dlg = null;
			});

			dlg.Show(false, findText, replaceText);
		}

		/// <summary>
		/// Null texts are treated as empty. Replace All needs a selected column and makes it the
		/// last searched column.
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
				var path = RadGridViewUtility.GetColumnPath(m_lastSearchColumn);

				// Replace All covers every employee not pending removal, and does not run
				// validation afterward.
				foreach (var employeeVm in WindowVm.Employees)
				{
					if (employeeVm.Entity.AcdStatus == AcdStatus.RemovePending)
						continue;
					var oldText = employeeVm.Entity.Get<string>(path, true);
					employeeVm.Entity.Set(path, executeReplace(oldText, findText, replaceText, matchCase, matchEntireCellContents));
				}
			}
			else
			{
				// A single replace acts only on the last match in the last searched column, so it
				// does nothing until a find has succeeded.
				if (m_lastSearchColumn == null)
					return;

				if (m_lastFoundEntity == null)
					return;

				var path = RadGridViewUtility.GetColumnPath(m_lastSearchColumn);
				var oldText = m_lastFoundEntity.Get<string>(path, true);
				m_lastFoundEntity.Set(path, executeReplace(oldText, findText, replaceText, matchCase, matchEntireCellContents));
			}
		}

		/// <summary>
		/// Whole-cell mode returns the replacement only when the entire value equals the find text,
		/// either exactly or case-insensitively under the current culture.
		/// </summary>
		private string executeReplace(string value, string findText, string replaceText, bool matchCase, bool matchEntireCellContents)
		{
			if (matchEntireCellContents)
			{
				if (matchCase)
					return value == findText ? replaceText : value;
				else
					return String.Equals(findText, value, StringComparison.CurrentCultureIgnoreCase) ? replaceText : value;
			}
			else
			{
				// A null or empty value, or empty find text, is returned unchanged; String.Replace
				// would throw on an empty search string.
				if (String.IsNullOrEmpty(value) || findText.Length == 0)
					return value;
				// Case-insensitive replacement uses an escaped pattern and doubles each "$", so
				// both texts act literally. For example, "Main St" with find "st" and replacement
				// "$5" gives "Main $5", and "$5" is not read as a group reference.
				if (matchCase)
					return value.Replace(findText, replaceText);
				else
					return Regex.Replace(value, Regex.Escape(findText), replaceText.Replace("$", "$$"), RegexOptions.IgnoreCase);
			}
		}

		private void findText(string findText, bool matchCase, bool matchEntireCellContents)
		{
			// Selecting a different column starts a new search from the top; otherwise "find next"
			// goes on from the last match in the last searched column.
			if (EmployeeGridColumnManager.Selector.SelectedColumns.Count != 0 &&
				EmployeeGridColumnManager.Selector.SelectedColumns[0] != m_lastSearchColumn)
			{
				m_lastSearchColumn = EmployeeGridColumnManager.Selector.SelectedColumns[0];
				m_lastFoundEntity = null;
			}

			if (m_lastSearchColumn == null)
				return;

			// Searching starts at the row after the last match and wraps around. With 5 rows and
			// the last match at index 3, rows are tried in the order 4,0,1,2,3; after a match at
			// 4, or with no previous match, the order is 0 to 4.
			var lastFoundEmployeeIndex = -1;
			var path = RadGridViewUtility.GetColumnPath(m_lastSearchColumn);

			if (m_lastFoundEntity != null)
			{
				// If the last matched entity is no longer in the list, IndexOf returns -1 and the
				// search starts at row 0.
				var empVm = WindowVm.Employees.Where(vm => vm.Entity == m_lastFoundEntity).SingleOrDefault();
				lastFoundEmployeeIndex = WindowVm.Employees.IndexOf(empVm);
			}

			lastFoundEmployeeIndex++;
			if (lastFoundEmployeeIndex >= WindowVm.Employees.Count)
				lastFoundEmployeeIndex = 0;

			var range = Enumerable.Range(lastFoundEmployeeIndex, WindowVm.Employees.Count - lastFoundEmployeeIndex).ToList();
			if (lastFoundEmployeeIndex > 0)
				range.AddRange(Enumerable.Range(0, lastFoundEmployeeIndex));

			foreach (var employeeIndex in range)
			{
				var employeeVm = WindowVm.Employees[employeeIndex];
				var entityValue = employeeVm.Entity.Get<string>(path, true);

				if (getIsSearchMatch(entityValue, findText, matchCase, matchEntireCellContents))
				{
					// On a match, the entity is remembered for the next search and for replace,
					// the row is selected, and the matched cell is made current and opened for
					// editing.
					m_lastFoundEntity = employeeVm.Entity;
					setSelectedEmployee(employeeVm);

					var grid = (RadGridView)m_lastSearchColumn.DataControl;
					grid.CurrentCellInfo = new GridViewCellInfo(employeeVm, m_lastSearchColumn);
					grid.BeginEdit();
					break;
				}
			}
		}

		/// <summary>
		/// Whole-cell mode compares the full value; partial mode never matches a null value, and
		/// for case-insensitive matching it lowercases both sides with the current culture.
		/// </summary>
		private bool getIsSearchMatch(string value, string text, bool matchCase, bool matchEntireCellContents)
		{
			bool isMatch;

			if (matchEntireCellContents)
			{
				if (matchCase)
					isMatch = (text == value);
				else
					isMatch = String.Equals(text, value, StringComparison.CurrentCultureIgnoreCase);
			}
			else
			{
				if (value == null)
					isMatch = false;
				else if (matchCase)
					isMatch = value.Contains(text);
				else
					isMatch = value.ToLower().Contains(text.ToLower());
			}

			return isMatch;
		}

		private void EmployeeColumnSort_Click(object sender, RoutedEventArgs e)
		{
			employeeColumnSort();
		}

		/// <summary>
		/// Sorts by the first selected column and needs at least one selected column.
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
		/// Reads the file as lines of "ssn,value"; only the first two comma-separated fields count,
		/// and lines with fewer are skipped. The value goes into the first selected column of every
		/// employee whose SSN matches once dashes are removed.
		/// </summary>
		private void columnImportCsvFile()
		{
			var dialog = new OpenFileDialog()
			{
				Filter = "All Files|*.*",
				Title = "Select Import File"
			};

			var result = dialog.ShowDialog(PreparerWindow.Instance);
			if (result == null || result == false)
				return;

			try
			{
				var lines = File.ReadAllLines(dialog.FileName);
				var path = RadGridViewUtility.GetColumnPath(EmployeeGridColumnManager.Selector.SelectedColumns[0]);

				var dictValid = new Dictionary<EmployeeViewModel, string>();
				var dictInvalid = new Dictionary<string, string>();
				bool haveValidSsn = false;
				foreach (var line in lines)
				{
					var tokens = line.Split(",".ToCharArray());
					if (tokens.Length < 2)
						continue;

					var ssn = tokens[0].Replace("-", "");
					// SingleOrDefault throws when two employees match the same SSN; that
					// exception, like a read error, ends in the message box below.
					var employeeVm = WindowVm.Employees.Where(vm => Employee(vm.Employee).Ssn != null && Employee(vm.Employee).Ssn.Replace("-", "") == ssn).SingleOrDefault();
					if (employeeVm == null)
					{
						// Unmatched SSNs before the first matched one are ignored, so a header
						// line such as "SSN,Amount" is skipped silently; unmatched ones after it
						// are collected and shown for confirmation.
						if (haveValidSsn)
							dictInvalid[ssn] = tokens[1];
					}
					else
					{
						// If one employee appears on several lines, the last value wins, because
						// the dictionary indexer overwrites earlier entries.
						dictValid[employeeVm] = tokens[1];
						haveValidSsn = true;
					}
				}

				if (dictInvalid.Count > 0)
				{
					var dialog2 = new ImportCsvFileErrorsWindow()
					{
						Owner = PreparerWindow.Instance
					};

					// Declining the error dialog cancels the whole import, and nothing is written.
					if (dialog2.ShowDialog(dictInvalid) == false)
						return;
				}

				foreach (var pair in dictValid)
				{
					EmployeeUiShared.SetEmployeeProperty(pair.Key, path, pair.Value);
					EntityDefManager.Instance.RunSyncretizeHandlers(pair.Key.Employee);
					ValidationManager.Instance.ValidateEmployeeData(WindowVm.CompanyVm.Company, pair.Key.Employee);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "Import File", MessageBoxButton.OK, MessageBoxImage.Hand);
			}
		}

		/// <summary>
		/// Only labels in column headers may open this menu; the menu is suppressed when the column
		/// manager returns false.
		/// </summary>
		private void EmployeeColumnContextMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			var label = sender as Label;
			if (label == null)
			{
				e.Handled = true;
				return;
			}
			if (EmployeeGridColumnManager.OnContextMenuOpening((GridViewHeaderCell)label.Parent,
				label.ContextMenu, label.Content.ToString()) == false)
				e.Handled = true;
		}

		private void EmployeeColumnFindAndReplace_Click(object sender, RoutedEventArgs e)
		{
			columnFindAndReplace();
		}

		private void columnFindAndReplace()
		{
			if (m_findDialog != null)
				return;

			FindDialog dlg = new FindDialog()
			{
				Owner = PreparerWindow.Instance
			};

			dlg.Closed += new EventHandler((s, e2) =>
			{
				dlg = null;
			});

			dlg.Show(true, findText, replaceText);
		}

		/// <summary>
		/// Works only when a grid cell has keyboard focus or a column is selected in either grid;
		/// otherwise Ctrl+C, V and X are left to the focused control.
		/// </summary>
		public void HandleControlKey(Key key)
		{
			if (Keyboard.FocusedElement.GetType() != typeof(GridViewCell) &&
				EmployeeGridColumnManager.Selector.SelectedColumns.Count == 0 &&
				CoveredIndividualGridColumnManager.Selector.SelectedColumns.Count == 0)
				return;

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

		private void EmployeeRowCut_Click(object sender, RoutedEventArgs e)
		{
			employeeRowCut();
		}

		/// <summary>
		/// Needs a selected row and skips rows pending removal. The row is copied first, then its
		/// covered individuals and its data are cleared.
		/// </summary>
		private void employeeRowCut()
		{
			var employee = Employee(((EmployeeViewModel)employeesGrid.SelectedItem).Employee);
			if (employee == null)
				return;
			if (employee.AcdStatus == AcdStatus.RemovePending)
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
		/// Skips the first grid column and writes each remaining column's value followed by a tab,
		/// hidden columns included. For example, columns #, Ssn and FirstName give
		/// "111-22-3333\tAnn\t". Every column after the first must be a bound column.
		/// </summary>
		private void employeeRowCopy()
		{
			var entity = ((EmployeeViewModel)employeesGrid.SelectedItem).Entity;
			if (entity == null)
				return;

			var sb = new StringBuilder();

			var firstColumn = false;
			foreach (GridViewColumn column in employeesGrid.Columns)
			{
				if (!firstColumn)
				{
					firstColumn = true;
					continue;
				}

				var path = RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)column);
				var str = entity.Get(path);
				if (str == null)
					str = "";
				sb.Append(str);
				sb.Append("\t");
			}

			Clipboard.SetDataObject(sb.ToString());
		}

		private void EmployeeRowPaste_Click(object sender, RoutedEventArgs e)
		{
			employeeRowPaste();
		}

		/// <summary>
		/// Splits on tabs and fills the columns after the first in order, stopping when values run
		/// out; the trailing tab of a copied row adds an empty value that goes unused. No
		/// syncretize or validation runs here.
		/// </summary>
		private void employeeRowPaste()
		{
			var entity = ((EmployeeViewModel)employeesGrid.SelectedItem).Entity;
			if (entity == null)
				return;
			if (entity.AcdStatus == AcdStatus.RemovePending)
				return;

			var values = Clipboard.GetText().Split("\t".ToCharArray()).ToList();
			if (values.Count == 0)
				return;

			int valueIndex = 0;

			var firstColumn = false;
			foreach (GridViewColumn column in employeesGrid.Columns)
			{
				if (!firstColumn)
				{
					firstColumn = true;
					continue;
				}

				if (valueIndex >= values.Count)
					break;

				var path = RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)column);
				entity.Set(path, values[valueIndex++]);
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

		/// <summary>
		/// Priority: a selected employee column, then a selected covered-individual column, then
		/// selected covered-individual rows. Employee rows are reached only through their context
		/// menu.
		/// </summary>
		public void Cut()
		{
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

		/// <summary>
		/// Walks from the row-number presenter the menu opened on up to its row, and selects that
		/// employee so the menu commands act on the clicked row.
		/// </summary>
		private void EmployeeRowContextMenu_Opened(object sender, RoutedEventArgs e)
		{
			var item = ((GridViewCell)((RowNumberPresenter)((ContextMenu)sender).PlacementTarget).Parent).ParentRow.Item;
			var employeeVm = (EmployeeViewModel)item;
			this.setSelectedEmployee(employeeVm);
		}

		private void CoveredIndividualColumnCopy_Click(object sender, RoutedEventArgs e)
		{
			coveredIndividualColumnCopy();
		}

		/// <summary>
		/// Writes one line per row, skipping rows where the field is disabled or the row is pending
		/// removal.
		/// </summary>
		private void coveredIndividualColumnCopy()
		{
			var path = RadGridViewUtility.GetColumnPath(CoveredIndividualGridColumnManager.Selector.SelectedColumns[0]);
			var grid = (RadGridView)CoveredIndividualGridColumnManager.Selector.SelectedColumns[0].DataControl;

			var sb = new StringBuilder();

			foreach (var itemVm in grid.Items.OfType<CoveredIndividualViewModel>())
			{
				if (itemVm.Entity.GetIsDisabledField(path) || itemVm.Entity.AcdStatus == AcdStatus.RemovePending)
					continue;
				sb.AppendLine((itemVm.Entity.Get(path) ?? "").ToString());
			}

			System.Windows.Clipboard.SetDataObject(sb.ToString());
		}

		private void CoveredIndividualColumnPaste_Click(object sender, RoutedEventArgs e)
		{
			coveredIndividualColumnPaste();
		}

		/// <summary>
		/// Lines go in order to rows whose field is enabled and that are not pending removal.
		/// Copied text with three rows splits into four lines, the last one empty, so it pastes
		/// onto three rows and the extra line is ignored.
		/// </summary>
		private void coveredIndividualColumnPaste()
		{
			var path = RadGridViewUtility.GetColumnPath(CoveredIndividualGridColumnManager.Selector.SelectedColumns[0]);
			var grid = (RadGridView)CoveredIndividualGridColumnManager.Selector.SelectedColumns[0].DataControl;

			var lines = Clipboard.GetText().Replace("\r", "").Split("\n".ToCharArray()).ToList();
			if (lines.Count == 0)
				return;
			// Covered-individual paste refuses to run when there are fewer lines than editable
			// rows. Rows with the field disabled, or RemovePending, neither use nor count a line.
			if (lines.Count < grid.Items.OfType<CoveredIndividualViewModel>().Where(ci => !ci.Entity.GetIsDisabledField(path) && ci.Entity.AcdStatus != AcdStatus.RemovePending).Count())
			{
				MessageBox.Show("The clipboard contains fewer items than the grid.  Unable to paste.",
					"Paste Clipboard", MessageBoxButton.OK, MessageBoxImage.Hand);
				return;
			}

			int lineIndex = 0;

			foreach (var itemVm in grid.Items.OfType<CoveredIndividualViewModel>())
			{
				if (!itemVm.Entity.GetIsDisabledField(path) && itemVm.Entity.AcdStatus != AcdStatus.RemovePending)
				{
					itemVm.Entity.Set(path, lines[lineIndex++]);
					ValidationManager.Instance.ValidateCoveredIndividualData(WindowVm.CompanyVm.Company, WindowVm.SelectedEmployee.Employee, itemVm.CoveredIndividual);
				}
			}

			// After every row has been validated, the employee is validated once and its
			// covered-individual error flag is refreshed.
			ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);
			EmployeeUiShared.ResetSelectedEmployeeHasCoveredIndividualErrors();
		}

		private void CoveredIndividualRowCut_Click(object sender, RoutedEventArgs e)
		{
			coveredIndividualRowCut();
		}

		/// <summary>
		/// Copies the selected rows, then blanks every enabled field in each column after the first
		/// for each selected row.
		/// </summary>
		private void coveredIndividualRowCut()
		{
			if (coveredIndividualsGrid.SelectedItems.Count == 0)
				return;

			coveredIndividualRowCopy();

			var coveredIndividualsGridCustom = (RadGridView)coveredIndividualsGrid;
			foreach (CoveredIndividualViewModel itemVm in coveredIndividualsGridCustom.SelectedItems)
			{
				var firstColumn = false;
				foreach (GridViewColumn column in coveredIndividualsGridCustom.Columns)
				{
					if (!firstColumn)
					{
						firstColumn = true;
						continue;
					}

					var path = RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)column);
					if (!itemVm.Entity.GetIsDisabledField(path))
						itemVm.Entity.Set(path, "");
				}
			}
		}

		private void CoveredIndividualRowCopy_Click(object sender, RoutedEventArgs e)
		{
			coveredIndividualRowCopy();
		}

		/// <summary>
		/// Rows are written in grid order, not selection order; each selected row ends with "\n",
		/// and its fields are tab-separated with a trailing tab.
		/// </summary>
		private void coveredIndividualRowCopy()
		{
			var sb = new StringBuilder();

			var coveredIndividualsGridCustom = (RadGridView)coveredIndividualsGrid;
			foreach (CoveredIndividualViewModel itemVm in coveredIndividualsGridCustom.Items)
			{
				if (!coveredIndividualsGridCustom.SelectedItems.Contains(itemVm))
					continue;

				var firstColumn = false;
				foreach (GridViewColumn column in coveredIndividualsGridCustom.Columns)
				{
					if (!firstColumn)
					{
						firstColumn = true;
						continue;
					}

					var path = RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)column);
					var str = itemVm.Entity.Get(path);
					if (str == null)
						str = "";
					sb.Append(str);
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

		/// <summary>
		/// Pastes only the first clipboard line into the single SelectedItem; a blank first line or
		/// a row pending removal stops it.
		/// </summary>
		private void coveredIndividualRowPaste()
		{
			var lines = Clipboard.GetText().Replace("\r", "").Split("\n".ToCharArray()).ToList();
			if (lines.Count == 0)
				return;

			var line = lines[0];
			if (line.Trim() == "")
				return;

			var itemVm = (CoveredIndividualViewModel)coveredIndividualsGrid.SelectedItem;
			if (itemVm.Entity.AcdStatus == AcdStatus.RemovePending)
				return;

			var values = line.Split("\t".ToCharArray()).ToList();
			if (values.Count == 0)
				return;

			int valueIndex = 0;

			var coveredIndividualsGridCustom = (RadGridView)coveredIndividualsGrid;
			var firstColumn = false;
			foreach (GridViewColumn column in coveredIndividualsGridCustom.Columns)
			{
				if (!firstColumn)
				{
					firstColumn = true;
					continue;
				}

				if (valueIndex >= values.Count)
					break;

				var path = RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)column);
				// Every column uses up a value, as coveredIndividualRowCopy writes one per column,
				// but only an enabled field is written.
				var value = values[valueIndex++];
				if (!itemVm.Entity.GetIsDisabledField(path))
					itemVm.Entity.Set(path, value);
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
		/// Right-clicking a row outside the current selection makes that row the only selection;
		/// right-clicking inside a multi-row selection keeps it.
		/// </summary>
		private void CoveredIndividualRowContextMenu_Opened(object sender, RoutedEventArgs e)
		{
			var coveredIndividualsGridCustom = (RadGridView)coveredIndividualsGrid;
			var item = ((GridViewCell)((RowNumberPresenter)((ContextMenu)sender).PlacementTarget).Parent).ParentRow.Item;
			var coveredIndividualVm = (CoveredIndividualViewModel)item;

			if (!coveredIndividualsGridCustom.SelectedItems.Contains(coveredIndividualVm))
				coveredIndividualsGrid.SelectedItem = coveredIndividualVm;

			CoveredIndividual(coveredIndividualVm.CoveredIndividual);
			Employee(WindowVm.SelectedEmployee.Employee);
		}

		private void CoveredIndividualColumnCut_Click(object sender, RoutedEventArgs e)
		{
			coveredIndividualColumnCut();
		}

		/// <summary>
		/// Copies the column, then blanks it on every row that is not the employee's own entry and
		/// not pending removal, validating each changed row and then the employee.
		/// </summary>
		private void coveredIndividualColumnCut()
		{
			coveredIndividualColumnCopy();

			var path = RadGridViewUtility.GetColumnPath(CoveredIndividualGridColumnManager.Selector.SelectedColumns[0]);
			var grid = (RadGridView)CoveredIndividualGridColumnManager.Selector.SelectedColumns[0].DataControl;

			foreach (var itemVm in grid.Items.OfType<CoveredIndividualViewModel>())
			{
				if (!CoveredIndividual(itemVm.CoveredIndividual).IsEmployee && itemVm.Entity.AcdStatus != AcdStatus.RemovePending)
				{
					itemVm.Entity.Set(path, "");
					ValidationManager.Instance.ValidateCoveredIndividualData(WindowVm.CompanyVm.Company, WindowVm.SelectedEmployee.Employee, itemVm.CoveredIndividual);
				}
			}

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
		/// Same guard and last-row roles as the employee-grid fields, applied to the
		/// covered-individuals grid.
		/// </summary>
		private bool m_isResettingSelectedCoveredIndividual = false;
		private CoveredIndividualViewModel m_previouslySelectedCoveredIndividual;

		/// <summary>
		/// Leaving a row runs syncretize handlers and validation for it and then for the employee,
		/// under the same conditions as the employee grid except the RemovePending check; a
		/// selected employee is required.
		/// </summary>
		private void CoveredIndividualsGrid_SelectedCellsChanged(object sender, GridViewSelectedCellsChangedEventArgs e)
		{
			if (CoveredIndividualGridColumnManager.Selector.IsSelectingColumn)
				return;

			if (m_isResettingSelectionUnit)
				return;

			if (m_isResettingSelectedCoveredIndividual)
				return;

			CoveredIndividualGridColumnManager.Selector.SelectedColumns.Clear();

			CoveredIndividualViewModel selectedCoveredIndividualVm = null;
			CoveredIndividualViewModel previouslySelectedCoveredIndividualVm = null;

			if (e.RemovedCells.Count > 0 && e.RemovedCells[0] != null)
				previouslySelectedCoveredIndividualVm = (CoveredIndividualViewModel)e.RemovedCells[0].Item;

			if (e.AddedCells.Count > 0)
				selectedCoveredIndividualVm = (CoveredIndividualViewModel)e.AddedCells[0].Item;

			if (previouslySelectedCoveredIndividualVm != null && WindowVm.CoveredIndividuals.Contains(previouslySelectedCoveredIndividualVm) &&
				selectedCoveredIndividualVm != previouslySelectedCoveredIndividualVm && previouslySelectedCoveredIndividualVm != m_previouslySelectedCoveredIndividual)
			{
				EntityDefManager.Instance.RunSyncretizeHandlers(previouslySelectedCoveredIndividualVm.CoveredIndividual);
				ValidationManager.Instance.ValidateCoveredIndividualData(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee, previouslySelectedCoveredIndividualVm.CoveredIndividual);
				ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);
			}

			m_previouslySelectedCoveredIndividual = previouslySelectedCoveredIndividualVm;

			m_isResettingSelectedCoveredIndividual = true;

			if (!setToRowSelectionMode2())
				WindowVm.SelectedCoveredIndividual = null;

			WindowVm.SelectedCoveredIndividual = selectedCoveredIndividualVm;

			m_isResettingSelectedCoveredIndividual = false;
		}

		/// <summary>
		/// Restores Mixed unit with Extended mode, which lets the row cut and copy commands act on
		/// several selected rows. Returns false when it had to change the grid.
		/// </summary>
		private bool setToRowSelectionMode2()
		{
			bool isAlreadyInRowSelectionMode = true;

			if (coveredIndividualsGrid.SelectionUnit != GridViewSelectionUnit.Mixed ||
				coveredIndividualsGrid.SelectionMode != SelectionMode.Single)
			{
				m_isResettingSelectionUnit = true;
				coveredIndividualsGrid.SelectionUnit = GridViewSelectionUnit.Mixed;
				coveredIndividualsGrid.SelectionMode = SelectionMode.Extended;
				m_isResettingSelectionUnit = false;
				isAlreadyInRowSelectionMode = false;
			}

			return isAlreadyInRowSelectionMode;
		}

		/// <summary>
		/// Right-clicking a header selects its column if needed. The select/deselect item is shown
		/// only when the first covered individual's value for that column is a bool, and it is
		/// hidden for an empty list.
		/// </summary>
		private void CoveredIndividualColumnContextMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			var label = (Label)sender;
			var column = ((GridViewHeaderCell)label.Parent).DataColumn;

			if (!CoveredIndividualGridColumnManager.Selector.SelectedColumns.Contains(column))
				CoveredIndividualGridColumnManager.OnColumnHeaderClick((GridViewHeaderCell)label.Parent);

			var menu = (MenuItem)LogicalTreeHelper.FindLogicalNode(label.ContextMenu, "coveredIndividualSelectDeselectMenuItem");
			if (WindowVm.CoveredIndividuals.Count == 0)
			{
				menu.Visibility = Visibility.Collapsed;
				return;
			}

			var path = RadGridViewUtility.GetColumnPath(column);
			var value = WindowVm.CoveredIndividuals[0].Entity.Get(path);

			if (value == null || value.GetType() != typeof(bool))
			{
				menu.Visibility = Visibility.Collapsed;
				return;
			}

			menu.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// The four navigation buttons do nothing without a current selection and stop at the list
		/// ends instead of wrapping.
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

			var currentIndex = WindowVm.Employees.IndexOf(WindowVm.SelectedEmployee);
			if (currentIndex == 0)
				return;

			WindowVm.SelectedEmployee = WindowVm.Employees[currentIndex - 1];
			employeesGrid.ScrollIntoView(WindowVm.SelectedEmployee);
		}

		private void NextEmployeeButton_Click(object sender, RoutedEventArgs e)
		{
			if (WindowVm.SelectedEmployee == null || WindowVm.Employees.Count == 0)
				return;

			var currentIndex = WindowVm.Employees.IndexOf(WindowVm.SelectedEmployee);
			if (currentIndex == WindowVm.Employees.Count - 1)
				return;

			WindowVm.SelectedEmployee = WindowVm.Employees[currentIndex + 1];
			employeesGrid.ScrollIntoView(WindowVm.SelectedEmployee);
		}

		private void LastEmployeeButton_Click(object sender, RoutedEventArgs e)
		{
			if (WindowVm.SelectedEmployee == null || WindowVm.Employees.Count == 0)
				return;

			WindowVm.SelectedEmployee = WindowVm.Employees[WindowVm.Employees.Count - 1];
			employeesGrid.ScrollIntoView(WindowVm.SelectedEmployee);
		}

		/// <summary>
		/// While Ctrl is held, every key except A, C, V, X and Z is marked handled, so the grid's
		/// other Ctrl shortcuts do not run; keys pressed without Ctrl pass through.
		/// </summary>
		private void grid_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if ((Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.Control)
				return;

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
		/// Rows pending removal cannot be edited. A cell counts as an error cell when its
		/// background is the very resource brush used for errors or highlighted errors.
		/// </summary>
		private void grid_PreparingCellForEdit(object sender, GridViewPreparingCellForEditEventArgs e)
		{
			bool isErrCell = false;
			var parent = e.EditingElement.ParentOfType<GridViewCell>();
			if (parent != null)
			{
				var entityVm = (EntityViewModel)parent.DataContext;
				if (entityVm.Entity.AcdStatus == AcdStatus.RemovePending)
				{
					e.Cancel = true;
					parent.IsInEditMode = false;
					return;
				}

				var bg = parent.Background;
				isErrCell = bg != null && (bg == this.TryFindResource("ErrorBackgroundBrush") || bg == this.TryFindResource("HighlightedErrorBackgroundBrush"));
			}

			e.EditingElement.SnapsToDevicePixels = true;

			// Each helper returns at once unless the editing element is of its type, so exactly
			// one of them configures the editor.
			_prepareCheckBoxCell(e, e.EditingElement as CheckBox, parent, isErrCell);
			_prepareTextBoxCell(e, e.EditingElement as TextBox, parent, isErrCell);
			_prepareComboBoxCell(e, e.EditingElement as ComboBox, parent, isErrCell);
		}

		private void _prepareCheckBoxCell(GridViewPreparingCellForEditEventArgs e, CheckBox checkBox, GridViewCell parent, bool isErrCell)
		{
			if (checkBox == null)
				return;

			checkBox.DataContext = ((FrameworkElement)parent).DataContext;
			checkBox.Margin = new Thickness(1.2, 0.0, 0.0, 0.0);
			checkBox.Width = 14.4;
			checkBox.HorizontalAlignment = HorizontalAlignment.Center;
			checkBox.VerticalAlignment = VerticalAlignment.Stretch;

			// The hit test on the box, with a small right inset, decides whether the edit began
			// with the mouse on the box; if not, the edit is cancelled.
			var isMouseOver = checkBox.GetIsMouseOverElement(new Thickness(0, 0, -0.4, 0));

			// For error cells the check runs after rendering: if the click did not already flip
			// the value, it is flipped and written to the source. Then a forced property change is
			// raised with the current value.
			if (isErrCell)
			{
				var oldValue = checkBox.IsChecked.Value;

				this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new Action(() =>
				{
					if (isMouseOver && checkBox.IsChecked == oldValue)
					{
						checkBox.IsChecked = !checkBox.IsChecked;

						var bindingExpr = checkBox.GetBindingExpression(CheckBox.IsCheckedProperty);
						if (bindingExpr != null)
							bindingExpr.UpdateSource();
					}

					((EntityViewModel)((FrameworkElement)e.Row).DataContext).Entity.FireForcePropertyChanged(
						RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)parent.Column), checkBox.IsChecked);
				}));
			}

			if (!isMouseOver)
				e.Cancel = true;

			// Keys 1 and X toggle the box while it is being edited.
			checkBox.KeyUp += (s, e2) =>
			{
				if (e2.Key == Key.D1 || e2.Key == Key.X)
					checkBox.IsChecked = !checkBox.IsChecked;
			};

			// The binding is rebuilt with the PropertyChanged trigger, so each toggle writes to
			// the source at once. Checked fires only on a change to true.
			checkBox.SetBinding(CheckBox.IsCheckedProperty, new System.Windows.Data.Binding((((MyGridViewCheckBoxColumn)e.Column)).DataMemberBinding.Path.Path)
			{
				UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged
			});
			checkBox.Checked += (s2, e2) =>
			{
				if ((RadGridView)e.Column.DataControl == employeesGrid)
					validateSelectedEmployee();
				else
					validateSelectedCoveredIndividual();
			};
		}

		/// <summary>
		/// For error cells, a forced property change is raised with the current text as editing
		/// begins; losing focus validates the selected entity of whichever grid owns the column.
		/// </summary>
		private void _prepareTextBoxCell(GridViewPreparingCellForEditEventArgs e, TextBox textBox, GridViewCell parent, bool isErrCell)
		{
			if (textBox == null)
				return;

			textBox.DataContext = ((FrameworkElement)parent).DataContext;

			if (isErrCell)
			{
				((EntityViewModel)((FrameworkElement)e.Row).DataContext).Entity.FireForcePropertyChanged(
					RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)parent.Column), textBox.Text);
			}

			textBox.Padding = new Thickness(1.0, 4.0, 0.0, 0.0);
			// Columns formatted "0.00" are right-aligned in the editor; all others are
			// left-aligned.
			textBox.TextAlignment = (((GridViewBoundColumnBase)e.Column).DataFormatString == "0.00") ? TextAlignment.Right : TextAlignment.Left;
			textBox.FontWeight = System.Windows.FontWeights.Normal;
			textBox.LostFocus += (s2, e2) =>
			{
				if ((RadGridView)e.Column.DataControl == employeesGrid)
					validateSelectedEmployee();
				else
					validateSelectedCoveredIndividual();
			};
		}

		/// <summary>
		/// Mirrors the text-box setup, but validation runs on each selection change instead of on
		/// focus loss.
		/// </summary>
		private void _prepareComboBoxCell(GridViewPreparingCellForEditEventArgs e, ComboBox comboBox, GridViewCell parent, bool isErrCell)
		{
			if (comboBox == null)
				return;

			comboBox.DataContext = ((FrameworkElement)parent).DataContext;

			if (isErrCell)
			{
				((EntityViewModel)((FrameworkElement)e.Row).DataContext).Entity.FireForcePropertyChanged(
					RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)parent.Column),
					(object)comboBox.SelectedValue);
			}

			comboBox.Padding = new Thickness(8.0, 2.0, 0.0, 0.0);
			comboBox.FontWeight = System.Windows.FontWeights.Normal;
			comboBox.SelectionChanged += (s2, e2) =>
			{
				if ((RadGridView)e.Column.DataControl == employeesGrid)
					validateSelectedEmployee();
				else
					validateSelectedCoveredIndividual();
			};
		}

		/// <summary>
		/// Validates the selected covered individual and then the employee, and refreshes the
		/// employee's covered-individual error flag even when nothing is selected.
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

		/// <summary>
		/// Sets every row to the opposite of the first row's value. For example, if the first row
		/// is true and the rest are mixed, all become false. Needs a non-empty list and a bool
		/// field, which the context menu checks before showing this item.
		/// </summary>
		private void CoveredIndividualColumnSelectDeselectAll(object sender, RoutedEventArgs e)
		{
			var path = RadGridViewUtility.GetColumnPath(CoveredIndividualGridColumnManager.Selector.SelectedColumns[0]);

			var value = (bool)WindowVm.CoveredIndividuals[0].Entity.Get(path);
			foreach (var coveredIndividualVm in WindowVm.CoveredIndividuals)
			{
				coveredIndividualVm.Entity.Set(path, !value);
				ValidationManager.Instance.ValidateCoveredIndividualData(PreparerWindow.Instance.Vm.CompanyVm.Company,
					PreparerWindow.Instance.Vm.SelectedEmployee.Employee, coveredIndividualVm.CoveredIndividual);
			}

			validateSelectedEmployee();
			EmployeeUiShared.ResetSelectedEmployeeHasCoveredIndividualErrors();
		}

		private void SsnTextbox_LostFocus(object sender, RoutedEventArgs e)
		{
			var textBox = (TextBox)sender;
			textBox.Text = formatSsn(textBox.Text);
			validateSelectedEmployee();
		}

		private void validateSelectedEmployee()
		{
			if (WindowVm.SelectedEmployee == null)
				return;

			ValidationManager.Instance.ValidateEmployeeData(WindowVm.CompanyVm.Company, WindowVm.SelectedEmployee.Employee);
		}

		/// <summary>
		/// Formats nine digits as ###-##-####; for example, " 12-345-6789 " becomes "123-45-6789".
		/// Any other input is returned unchanged, untrimmed.
		/// </summary>
		private string formatSsn(string ssn)
		{
			var newSsn = ssn.Trim().Replace("-", "");
			if (!Regex.IsMatch(newSsn, @"^[0-9]{9}$"))
				return ssn;

			newSsn = newSsn.Substring(0, 3) + "-" + newSsn.Substring(3, 2) + "-" + newSsn.Substring(5);
			return newSsn;
		}

		private void EmpShareTextBox_LostFocus(object sender, RoutedEventArgs e)
		{
			var textBox = (TextBox)sender;
			textBox.Text = formatDollars(textBox.Text);
			validateSelectedEmployee();
		}

		/// <summary>
		/// Truncates toward zero at cents instead of rounding. "12.349" becomes 12.34, "-1.999"
		/// becomes -1.99, and "12" becomes "12.00" because the decimal keeps two places. Parsing
		/// uses the current culture, and unparseable text is returned trimmed.
		/// </summary>
		private string formatDollars(string text)
		{
			var newValue = text.Trim();
			if (newValue == "")
				return newValue;

			decimal num = 0.0m;
			if (!Decimal.TryParse(newValue, out num))
				return newValue;

			num = System.Decimal.Truncate(num * 100) * 0.01m;

			return num.ToString();
		}

		private void ZipCodeTextBox_LostFocus(object sender, RoutedEventArgs e)
		{
			var textBox = (TextBox)sender;
			textBox.Text = formatZipCode(textBox.Text);
			validateSelectedEmployee();
		}

		/// <summary>
		/// Keeps five digits as they are and puts a dash after the fifth digit for six to nine
		/// digits; "123456789" gives "12345-6789" and "1234567" gives "12345-67". Non-matching
		/// input is returned untrimmed.
		/// </summary>
		private string formatZipCode(string zipCode)
		{
			string newZipCode = zipCode.Trim().Replace("-", "");
			if (!Regex.IsMatch(newZipCode, @"^[0-9]{5,9}$"))
				return zipCode;

			if (newZipCode.Length == 5)
				return newZipCode;
			newZipCode = newZipCode.Substring(0, 5) + "-" + newZipCode.Substring(5);
			return newZipCode;
		}

		/// <summary>
		/// Suppresses the tooltip unless the cell has a validation error for its property at or
		/// before the current step and that error has hover text; only the first such error is
		/// shown.
		/// </summary>
		private void CoveredIndividualsGrid_ToolTipOpening(object sender, System.Windows.Controls.ToolTipEventArgs e)
		{
			e.Handled = true;

			var uiElem = (FrameworkElement)sender;

			var gridCell = (GridViewCell)uiElem.TemplatedParent;
			var viewModel = (EntityViewModel)gridCell.DataContext;
			if (viewModel == null)
			{
				uiElem.ToolTip = " ";
				return;
			}

			var column = gridCell.DataColumn;
			var property = RadGridViewUtility.GetColumnPath(column);

			var validationError = viewModel.ValidationErrors.Where(err => err.PropertyName == property &&
				err.StepIndex <= PreparerWindow.Instance.Vm.CurrentStep.StepIndex).FirstOrDefault();
			if (validationError == null)
			{
				uiElem.ToolTip = " ";
				return;
			}

			if (!String.IsNullOrEmpty(validationError.HoverText))
			{
				e.Handled = false;
				uiElem.ToolTip = validationError.HoverText;
			}
		}

		/// <summary>
		/// On the row that represents the employee, the identity fields Ssn, Dob and the name parts
		/// cannot be edited; editing any covered cell also clears the employee-grid column
		/// selection.
		/// </summary>
		private void coveredIndividualsGrid_BeginningEdit(object sender, Telerik.Windows.Controls.GridViewBeginningEditRoutedEventArgs e)
		{
			EmployeeGridColumnManager.Selector.SelectedColumns.Clear();
			var vm = (CoveredIndividualViewModel)((FrameworkElement)e.Cell).DataContext;

			if (CoveredIndividual(vm.CoveredIndividual).IsEmployee)
			{
				var path = RadGridViewUtility.GetColumnPath(e.Cell.DataColumn);
				if (path == "Ssn" || path == "Dob" || path == "FirstName" ||
					path == "MiddleName" || path == "LastName" || path == "Suffix")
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
		/// Ignored while the selection is being reset programmatically, so rebinding the detail tab
		/// does not trigger validation.
		/// </summary>
		private void EmployeeControl_Revalidate(object sender, RoutedEventArgs e)
		{
			if (m_isResettingSelectedEmployee)
				return;

			this.validateSelectedEmployee();
		}

		private void EmployeeRowDeleteMultiple_Click(object sender, RoutedEventArgs e)
		{
			RemoveMultipleEmployees();
		}

		/// <summary>
		/// After the modal dialog closes, the grid's DataContext is set to null and back so it
		/// re-reads its bindings.
		/// </summary>
		public void RemoveMultipleEmployees()
		{
			new RemoveMultipleEmployeesWindow()
			{
				Owner = PreparerWindow.Instance
			}.ShowDialog(m_acaDoc.Company);

			var savedDataContext = employeesGrid.DataContext;
			employeesGrid.DataContext = null;
			employeesGrid.DataContext = savedDataContext;
		}

		/// <summary>
		/// After the modal dialog closes, the covered-individual view is rebuilt for the selected
		/// employee, which must exist.
		/// </summary>
		public void RemoveMultipleCoveredIndividuals()
		{
			new RemoveMultipleCoveredIndividualsWindow()
			{
				Owner = PreparerWindow.Instance
			}.ShowDialog(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);

			EmployeeUiShared.ResetCoveredIndividuals(false);
		}

		private void CoveredIndividualRowDeleteMultiple_Click(object sender, RoutedEventArgs e)
		{
			new RemoveMultipleCoveredIndividualsWindow()
			{
				Owner = PreparerWindow.Instance
			}.ShowDialog(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);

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
		/// Each added employee becomes selected in turn, so the last one added ends up selected;
		/// then the SSN box gets focus.
		/// </summary>
		public void AddMultipleEmployees()
		{
			int count = 0;
			var dialog = new AddMultipleEmployeesWindow()
			{
				Owner = PreparerWindow.Instance
			};
			if (!dialog.ShowDialog(ref count))
				return;

			for (int i = 0; i < count; i++)
			{
				var result = addEmployee();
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
		/// Saves and restores the flag instead of clearing it, so a call inside a section that is
		/// already guarded keeps that guard. While the flag is set, setting the grid's SelectedItem
		/// does not trigger syncretize for the row left behind.
		/// </summary>
		private void setSelectedEmployee(EmployeeViewModel employeeVm)
		{
			var oldResettingValue = m_isResettingSelectedEmployee;
			m_isResettingSelectedEmployee = true;
			employeesGrid.SelectedItem = employeeVm;
			WindowVm.SelectedEmployee = employeeVm;
			EmployeeUiShared.ResetCoveredIndividuals(false);
			m_isResettingSelectedEmployee = oldResettingValue;
		}

		/// <summary>
		/// Each value maps to a category string in the StepMode setter; SetStep never selects
		/// CoverageProvider.
		/// </summary>
		public enum StepModes
		{
			ContactInfo,
			PolicyOriginCode,
			CoveredIndividuals,
			ElectronicDelivery,
			CoverageProvider,
		};

		/// <summary>
		/// Holds the dropdown lists as dependency properties, so bindings follow when loadLists
		/// replaces a list; the two registration forms used here behave the same.
		/// </summary>
		public class ViewModel : DependencyObject
		{
			public static DependencyProperty StatesProperty = DependencyProperty.Register("States", typeof(ObservableCollection<string>), typeof(EmployeeUi.ViewModel), (PropertyMetadata)null, (ValidateValueCallback)null);
			public ObservableCollection<string> States
			{
				get { return (ObservableCollection<string>)this.GetValue(ViewModel.StatesProperty); }
				set { this.SetValue(ViewModel.StatesProperty, value); }
			}

			public static readonly DependencyProperty PolicyOriginCodesProperty = DependencyProperty.Register("PolicyOriginCodes", typeof(ObservableCollection<string>), typeof(EmployeeUi.ViewModel));
			public ObservableCollection<string> PolicyOriginCodes
			{
				get { return (ObservableCollection<string>)this.GetValue(ViewModel.PolicyOriginCodesProperty); }
				set { this.SetValue(ViewModel.PolicyOriginCodesProperty, value); }
			}

			public static DependencyProperty CountryCodesProperty = DependencyProperty.Register("CountryCodes", typeof(ObservableCollection<string>), typeof(EmployeeUi.ViewModel), (PropertyMetadata)null, (ValidateValueCallback)null);
			public ObservableCollection<string> CountryCodes
			{
				get { return (ObservableCollection<string>)this.GetValue(ViewModel.CountryCodesProperty); }
				set { this.SetValue(ViewModel.CountryCodesProperty, value); }
			}

			public static readonly DependencyProperty CoverageProvidersProperty = DependencyProperty.Register("CoverageProviders", typeof(ObservableCollection<string>), typeof(EmployeeUi.ViewModel));
			public ObservableCollection<string> CoverageProviders
			{
				get { return (ObservableCollection<string>)this.GetValue(ViewModel.CoverageProvidersProperty); }
				set { this.SetValue(ViewModel.CoverageProvidersProperty, value); }
			}
		}
	}
}
