/*
 * Edits employees and their covered individuals in two Telerik grids plus an entry tab, with the
 * visible tab and highlights chosen by process step. Init builds an EmployeeViewModel for each
 * company employee into the shared PreparerWindow view model, loads the dropdown lists and selects
 * the first row. SetStep then picks the tab, the column to scroll to and the highlighted
 * properties. Selection, edit, cut/copy/paste, find/replace, sort and CSV import handlers write
 * entity values and then call ValidationManager, usually the covered individual first and its
 * employee second. Flags such as m_isResettingSelectedEmployee and m_isResettingSelectionUnit are
 * raised around programmatic selection changes so the selection handlers skip their own side
 * effects.
 */
using AcaPreparer.Y2022;

using AcaSupport;
using AcaSupport.F1095B;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

using GridViewColumn = Telerik.Windows.Controls.GridViewColumn;

namespace AcaPreparer.F1095B.Y2022
{
	using static PreparerWindow.ViewModel;

	public partial class EmployeeUi : UserControl, IProcessStepUiNew, IEmployeeEditor
	{
		/// <summary>
		/// Holds the dropdown source lists as dependency properties so XAML bindings see each
		/// replacement; loadLists fills all four, each with an empty first entry.
		/// </summary>
		public class ViewModel : DependencyObject
		{
			public static DependencyProperty StatesProperty = DependencyProperty.Register("States", typeof(ObservableCollection<string>), typeof(ViewModel));
			public ObservableCollection<string> States
			{
				get { return (ObservableCollection<string>)GetValue(StatesProperty); }
				set { SetValue(StatesProperty, value); }
			}

			public static readonly DependencyProperty PolicyOriginCodesProperty =
				DependencyProperty.Register("PolicyOriginCodes", typeof(ObservableCollection<string>), typeof(ViewModel));
			public ObservableCollection<string> PolicyOriginCodes
			{
				get { return (ObservableCollection<string>)GetValue(PolicyOriginCodesProperty); }
				set { SetValue(PolicyOriginCodesProperty, value); }
			}

			public static DependencyProperty CountryCodesProperty = DependencyProperty.Register("CountryCodes", typeof(ObservableCollection<string>), typeof(ViewModel));
			public ObservableCollection<string> CountryCodes
			{
				get { return (ObservableCollection<string>)GetValue(CountryCodesProperty); }
				set { SetValue(CountryCodesProperty, value); }
			}

			public static readonly DependencyProperty CoverageProvidersProperty =
				DependencyProperty.Register("CoverageProviders", typeof(ObservableCollection<string>), typeof(ViewModel));
			public ObservableCollection<string> CoverageProviders
			{
				get { return (ObservableCollection<string>)GetValue(CoverageProvidersProperty); }
				set { SetValue(CoverageProvidersProperty, value); }
			}
		}

		/// <summary>
		/// Process sub-steps of employee entry; StepMode maps each to a column category string
		/// whose columns get highlighted.
		/// </summary>
		public enum StepModes
		{
			ContactInfo = 0,
			PolicyOriginCode = 1,
			CoveredIndividuals = 2,
			ElectronicDelivery = 3,
			CoverageProvider = 4
		}

		private List<PreparerWindow.ViewModel.EmployeeViewModel> m_selectedEmployees = new List<PreparerWindow.ViewModel.EmployeeViewModel>();

		/// <summary>
		/// Document whose Company is passed to most validation calls; set by Init, so every handler
		/// that validates assumes Init has run.
		/// </summary>
		AcaDoc m_acaDoc;

		/// <summary>
		/// Casts to the 2022 company type; the cast throws InvalidCastException if the window holds
		/// a company of another type.
		/// </summary>
		private AcaSupport.F1095B.Y2022.Company typedCompany()
		{
			return (AcaSupport.F1095B.Y2022.Company)WindowVm.CompanyVm.Company;
		}

		private AcaSupport.F1095B.Y2022.Employee typedEmployee(AcaSupport.Prototypes.Employee employee)
		{
			return (AcaSupport.F1095B.Y2022.Employee)employee;
		}

		private AcaSupport.F1095B.Y2022.CoveredIndividual typedCoveredIndividual(AcaSupport.Prototypes.CoveredIndividual coveredIndividual)
		{
			return (AcaSupport.F1095B.Y2022.CoveredIndividual)coveredIndividual;
		}

		/// <summary>
		/// Becomes true after the first covered individuals grid load, so the one-time shadow setup
		/// in coveredIndividualsGrid_Loaded runs once.
		/// </summary>
		bool hasLoaded = false;
		/// <summary>
		/// Set once the covered individuals grid's horizontal scroll bar has been found and
		/// subscribed; the ScrollChanged handler uses it to unsubscribe itself.
		/// </summary>
		bool hookedUpCoveredIndividualsGridScrollBars = false;

		private List<CoverageProvider> m_coverageProviders;

		/// <summary>
		/// True while setToRowSelectionMode or setToRowSelectionMode2 changes
		/// SelectionUnit/SelectionMode, so the SelectedCellsChanged events raised by that change
		/// are ignored.
		/// </summary>
		private bool m_isResettingSelectionUnit;
		/// <summary>
		/// True while the selected employee is being set by code; the tab, revalidate and
		/// cell-selection handlers return early while it is set.
		/// </summary>
		private bool m_isResettingSelectedEmployee;
		/// <summary>
		/// The employee that was last left in the grid; SelectedCellsChanged skips syncretizing it
		/// a second time when the same removal comes through again.
		/// </summary>
		private EmployeeViewModel m_previouslySelectedEmployee;
		/// <summary>
		/// The open find dialog, or null; only one find or find-and-replace dialog can be open
		/// because both openers return while this is set.
		/// </summary>
		private FindDialog m_findDialog;
		private bool m_isResettingSelectedCoveredIndividual;
		private CoveredIndividualViewModel m_previouslySelectedCoveredIndividual;
		/// <summary>
		/// Maps a property path to the direction of its last sort (true means ascending), so
		/// repeated sorts on one column alternate.
		/// </summary>
		private Dictionary<string, bool> m_employeeSortDirections = new Dictionary<string, bool>();

		public PreparerWindow.ViewModel WindowVm { get; set; }
		public ViewModel Vm { get; set; }

		/// <summary>
		/// The static column managers are pointed at this control's grids here, before any load or
		/// click handler uses them.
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
		/// Detaches the PropertyChanged handler from every employee so the shared handler stops
		/// receiving changes from this document's entities, then drops the DataContext bindings.
		/// </summary>
		public void Cleanup()
		{
			foreach (var employeeVm in WindowVm.Employees)
			{
				unsubscribeFromEvents(employeeVm);
			}
			this.DataContext = null;
		}

		/// <summary>
		/// Tracks whether the employees grid is scrolled to the left edge, so shadows are toggled
		/// only when the edge is crossed rather than on every scroll value change.
		/// </summary>
		private bool employeesGridScrollAtLeftmost = true;
		private void employeesGrid_Loaded(object sender, RoutedEventArgs e)
		{
			// Shadows start hidden because the grid starts unscrolled.
			GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[employeesGrid] = false;

			// Need FixHeaderRowColumnSplitters call here.
			GridViewSplitterManager.FixHeaderRowColumnSplitters(employeesGrid, null);
			GridViewSplitterManager.CollapseAllRowColumnSplitterShadows(employeesGrid);

			// Scroll bars exist only in a loaded template, so the hookup is tried only when
			// IsLoaded is true.
			if (employeesGrid.IsLoaded)
			{
				hookupEmployeesGridScrollbars();
			}

			Logger.Log("Initializing view mode...");
			// Setting StepMode recomputes HighlightedProperties on every employee, so Init must
			// already have filled WindowVm.Employees.
			StepMode = StepModes.ContactInfo;

			// Selects the first row only when there is one; an empty company leaves no selection.
			if (WindowVm.Employees.Count > 0)
			{
				setSelectedEmployee(WindowVm.Employees[0]);
			}

			IndeterminateLoadingWindow.HideLoading();
		}

		private void hookupEmployeesGridScrollbars()
		{
			// The grid template names its horizontal scroll bar PART_HorizontalScrollBar; if no
			// such bar is found no handler is attached and shadows stay as set on load.
			var scrollBars = employeesGrid.ChildrenOfType<ScrollBar>();
			var horizontalScrollBar = scrollBars.Where(b => b.Name == "PART_HorizontalScrollBar").FirstOrDefault();
			if (horizontalScrollBar != null)
			{
				horizontalScrollBar.ValueChanged += horizontalScrollBar1_ValueChanged;
			}
		}

		/// <summary>
		/// Same edge-tracking flag as employeesGridScrollAtLeftmost, for the covered individuals
		/// grid.
		/// </summary>
		private bool coveredIndividualsGridScrollAtLeftmost = true;
		private void coveredIndividualsGrid_Loaded(object sender, RoutedEventArgs e)
		{
			// The shadow map entry and initial collapse are done on the first load only, so later
			// reloads keep the visibility chosen by scrolling.
			if (!hasLoaded)
			{
				GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[coveredIndividualsGrid] = false;
				GridViewSplitterManager.CollapseAllRowColumnSplitterShadows(coveredIndividualsGrid);
			}

			// Need FixHeaderRowColumnSplitters call here.
			GridViewSplitterManager.FixHeaderRowColumnSplitters(coveredIndividualsGrid, null);
			// On every load, shadows are collapsed again unless the map says they should show; a
			// grid missing from the map counts as not visible.
			if (!GridViewSplitterManager.AreSplitterShadowsVisibleForGrid.ContainsKey(coveredIndividualsGrid) || !GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[coveredIndividualsGrid])
			{
				GridViewSplitterManager.CollapseRowColumnSplitterShadows(coveredIndividualsGrid, null, true);
			}

			hasLoaded = true;
		}

		/// <summary>
		/// The tab's grid is not realized until after layout, so the hookup is deferred to Render
		/// priority on the grid's dispatcher.
		/// </summary>
		private void coveredIndividualsTab_Selected(object sender, RoutedEventArgs e)
		{
			coveredIndividualsGrid.Dispatcher.BeginInvoke(new Action(delegate
			{
				if (coveredIndividualsGrid.IsLoaded)
				{
					hookupCoveredIndividualsGridScrollbars();

					// If no scroll bar was found yet (for example none was visible), a
					// ScrollChanged listener retries the hookup once the scroll viewer changes.
					if (!hookedUpCoveredIndividualsGridScrollBars)
					{
						ScrollViewer scrollViewer = coveredIndividualsGrid.ChildrenOfType<ScrollViewer>().FirstOrDefault();
						if (scrollViewer != null)
							scrollViewer.ScrollChanged += coveredIndividualsGrid_ScrollViewer_ScrollChanged;
					}
				}
			}), System.Windows.Threading.DispatcherPriority.Render);
		}

		/// <summary>
		/// Retry path for the scroll bar hookup; it detaches itself once the hookup flag is set.
		/// </summary>
		private void coveredIndividualsGrid_ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
		{
			ScrollViewer scrollViewer = sender as ScrollViewer;
			if (scrollViewer == null)
				return;

			if (hookedUpCoveredIndividualsGridScrollBars)
			{
				scrollViewer.ScrollChanged -= coveredIndividualsGrid_ScrollViewer_ScrollChanged;
			}

			// Avoid an invalid operation exception.
			if (scrollViewer.ComputedHorizontalScrollBarVisibility == Visibility.Visible)
			{
				hookupCoveredIndividualsGridScrollbars();
			}
		}

		/// <summary>
		/// Finding the bar subscribes it and sets hookedUpCoveredIndividualsGridScrollBars, which
		/// stops the ScrollChanged retries.
		/// </summary>
		private void hookupCoveredIndividualsGridScrollbars()
		{
			var scrollBars = coveredIndividualsGrid.ChildrenOfType<ScrollBar>();
			var horizontalScrollBar = scrollBars.Where(b => b.Name == "PART_HorizontalScrollBar").FirstOrDefault();
			if (horizontalScrollBar != null)
			{
				horizontalScrollBar.ValueChanged += coveredIndividualsGrid_HorizontalScrollBar_ValueChanged;
				hookedUpCoveredIndividualsGridScrollBars = true;
			}
		}

		/// <summary>
		/// A value of 1 or less counts as leftmost; e.g. scrolling from 0 to 40 shows the shadows
		/// once, and scrolling back to 0 hides them once.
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
		/// Same edge logic as horizontalScrollBar1_ValueChanged, applied to the covered individuals
		/// grid.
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
		/// Must run before any other member here, since it sets WindowVm, Vm and m_acaDoc that the
		/// handlers use.
		/// </summary>
		public void Init(AcaDoc acaDoc, PreparerWindow.ViewModel windowVm)
		{
			this.WindowVm = windowVm;

			WindowVm.IsSideBarCollapsed = false;
			WindowVm.IsMetaEditEnabled = false;
			WindowVm.IsColumnSelected = false;

			Vm = new ViewModel();

			// Bindings in the XAML go through this control, so Vm and WindowVm are reached as
			// properties of the DataContext.
			this.DataContext = this;

			m_acaDoc = acaDoc;

			Logger.Log("Loading lists...");
			// Lists are loaded before the employee view models are created so dropdown columns
			// have their sources when rows are built.
			loadLists();

			Logger.Log("Preparing employees...");

			ObservableCollection<AcaSupport.Prototypes.Employee> employees = WindowVm.CompanyVm.Company.Employees;

			// The sort-by column and group id field are shown only if at least one employee has a
			// non-empty SortBy value; the same test on EmployeeId drives the employee id column
			// and field.
			sortByColumn.IsVisible = employees.Any(e => !string.IsNullOrEmpty(e.Get<string>(@"SortBy", true)));

			groupIdLabel.Visibility = sortByColumn.IsVisible ? Visibility.Visible : Visibility.Collapsed;
			groupIdTextbox.Visibility = sortByColumn.IsVisible ? Visibility.Visible : Visibility.Collapsed;

			employeeIdColumn.IsVisible = employees.Any(e => !string.IsNullOrEmpty(e.Get<string>(@"EmployeeId", true)));

			employeeIdLabel.Visibility = employeeIdColumn.IsVisible ? Visibility.Visible : Visibility.Collapsed;
			employeeIdTextbox.Visibility = employeeIdColumn.IsVisible ? Visibility.Visible : Visibility.Collapsed;

			// Both collections are replaced rather than cleared, so any earlier view models are
			// dropped wholesale.
			WindowVm.Employees = new ObservableCollection<PreparerWindow.ViewModel.EmployeeViewModel>();
			WindowVm.CoveredIndividuals = new ObservableCollection<CoveredIndividualViewModel>();

			foreach (var employee in employees)
			{
				var employeeVm = new EmployeeViewModel
				{
					Employee = employee,
					ValidationErrors = employee.PropertyValidationErrors,
					HighlightedProperties = new ObservableCollection<string>(),
					CoveredIndividualCount = employee.CoveredIndividuals.Count,
					CoveredIndividualOriginalCount = employee.CoveredIndividuals.Count,
				};
				// The change flag is reset right after wrapping, so loading does not count as a
				// covered individual change; CoveredIndividualOriginalCount keeps the loaded
				// count.
				employeeVm.Employee.HaveCoveredIndividualsChanged = false;

				WindowVm.Employees.Add(employeeVm);
				subscribeToEvents(employeeVm);

				// Each employee's covered individuals are validated at load so error highlighting
				// is present before the user edits.
				ValidationManager.Instance.ValidateAllCoveredIndividuals(m_acaDoc.Company, employee);
			}

			if (employees.Count > 0)
			{
				setSelectedEmployee(WindowVm.Employees[0]);
				// Called after setSelectedEmployee so the covered individual list is rebuilt for
				// the first employee.
				EmployeeUiShared.ResetCoveredIndividuals(false);
			}

			PreparerWindow.Instance.Vm.IsSideBarCollapsed = false;
		}

		public void InitUpdate(AcaDoc acaDoc, PreparerWindow.ViewModel windowVm)
		{
		}

		/// <summary>
		/// Global lists are calculated first (null company), then company-specific ones, before the
		/// named lists are read.
		/// </summary>
		private void loadLists()
		{
			ListManager.Instance.CalculateLists(null, true);
			ListManager.Instance.CalculateLists(m_acaDoc.Company, true);

			Vm.PolicyOriginCodes = createDropdownListWithEmptySelection(ListManager.Instance.Lists["PolicyOriginCodes"]);
			Vm.CountryCodes = createDropdownListWithEmptySelection(GlobalListManager.Instance.Lists["CountryCodes"]);
			Vm.States = createDropdownListWithEmptySelection(GlobalListManager.Instance.Lists["States"]);

			m_coverageProviders = CoverageProvider.GetUniqueCoverageProviders(m_acaDoc.Company);
			// Coverage providers are reduced to their OCP ids for the dropdown; the full objects
			// stay in m_coverageProviders.
			Vm.CoverageProviders = createDropdownListWithEmptySelection(m_coverageProviders.Select(cp => cp.GetOcpId()));
		}

		/// <summary>
		/// Prepends an empty entry so a dropdown can be cleared; e.g. ["AL","AK"] becomes
		/// ["","AL","AK"].
		/// </summary>
		private ObservableCollection<string> createDropdownListWithEmptySelection(IEnumerable<string> items)
		{
			var emptyListOfItems = new List<string> { string.Empty };
			emptyListOfItems.AddRange(items);
			return new ObservableCollection<string>(emptyListOfItems);
		}

		#region Event helpers

		/// <summary>
		/// Every employee view model added here is subscribed here, and Cleanup undoes it through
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
		#endregion

		public System.Windows.Controls.UserControl Control
		{
			get { return this; }
		}

		/// <summary>
		/// Each recognized step sets the highlight mode, shows the matching tab and scrolls the
		/// selected row to the column for that step; an unrecognized step throws before the covered
		/// individuals are reset.
		/// </summary>
		public void SetStep(ProcessStep step)
		{
			if (step == ProcessStepFlow.EmployeeInfoContactInfoStep)
			{
				StepMode = StepModes.ContactInfo;

				// The contact info, policy origin code and electronic delivery steps all use the
				// employee entry tab and differ only in highlight mode and scroll column.
				tabControl.SelectedItem = employeeEntryTab;

				object selectedItem = employeesGrid.SelectedItem;
				if (selectedItem != null)
				{
					employeesGrid.ScrollIntoView(selectedItem, ssnColumn);
				}
			}
			else if (step == ProcessStepFlow.EmployeeInfoPolicyOriginCodeStep)
			{
				StepMode = StepModes.PolicyOriginCode;

				tabControl.SelectedItem = employeeEntryTab;

				object selectedItem = employeesGrid.SelectedItem;
				if (selectedItem != null)
				{
					employeesGrid.ScrollIntoView(selectedItem, policyOriginCodeColumn);
				}
			}
			else if (step == ProcessStepFlow.EmployeeInfoCoveredIndividualsStep)
			{
				StepMode = StepModes.CoveredIndividuals;

				tabControl.SelectedItem = coveredIndividualsTab;

				object selectedItem = employeesGrid.SelectedItem;
				if (selectedItem != null)
				{
					employeesGrid.ScrollIntoView(selectedItem, coveredIndividualsColumn);
				}
			}
			else if (step == ProcessStepFlow.EmployeeInfoElectronicDeliveryStep)
			{
				StepMode = StepModes.ElectronicDelivery;

				tabControl.SelectedItem = employeeEntryTab;

				object selectedItem = employeesGrid.SelectedItem;
				if (selectedItem != null)
				{
					employeesGrid.ScrollIntoView(selectedItem, emailAddressColumn);
				}
			}
			else
			{
				throw new ArgumentOutOfRangeException("step");
			}

			EmployeeUiShared.ResetCoveredIndividuals(false);
		}

		/// <summary>
		/// Validates every employee before the company-level data.
		/// </summary>
		public void Validate()
		{
			ValidationManager.Instance.ValidateAllEmployees(m_acaDoc.Company);
			ValidationManager.Instance.ValidateCompanyData(m_acaDoc.Company);
		}

		void runEmployeeSyncretize(AcaSupport.Prototypes.Employee employee)
		{
			EntityDefManager.Instance.RunSyncretizeHandlers(employee);
		}

		public void SetFocus(EntityValidationError error)
		{
			// Finds the employee owning the error by entity id; SingleOrDefault throws if two
			// employees share the id, and an unknown id leaves focus unchanged.
			var employeeVm = WindowVm.Employees.Where(e => e.Employee.EntityId == error.EntityId)
				.SingleOrDefault();

			if (employeeVm == null)
			{
				return;
			}

			// Row selection mode is restored first so the assignment of SelectedEmployee behaves
			// as a row selection.
			setToRowSelectionMode();
			WindowVm.SelectedEmployee = employeeVm;
			// An error with an empty property name is taken to belong to the covered individuals,
			// so only that tab is shown.
			if (error.PropertyName == "")
			{
				tabControl.SelectedItem = coveredIndividualsTab;
				return;
			}

			// Try to focus the control.
			var control = FindVisualChild.GetAllChildren(this).OfType<FrameworkElement>()
				.Where(c =>
				{
					if (c.Tag == null)
						return false;

					foreach (var s in c.Tag.ToString().Split(";".ToCharArray()))
					{
						var split = s.Split("|".ToCharArray());
						if (split.Length == 0)
							return false;

						// Entries whose first part is not PROP are skipped rather than failing the
						// control.
						if (split[0] != "PROP")
							continue;

						if (split[1] == error.PropertyName)
							return true;
					}

					return false;
				})
				.FirstOrDefault();
			if (control != null)
			{
				control.Focus();
			}

			// Switch to correct tab.
			if (error.EntityName == "Employee")
			{
				tabControl.SelectedItem = employeeEntryTab;
			}
			else
			{
				tabControl.SelectedItem = coveredIndividualsTab;
			}

			// Try to focus the column.
			setFocusColumn(employeeVm, error);
		}

		/// <summary>
		/// Scrolls the employees grid horizontally to the first bound column whose binding path
		/// equals the error's property name; with no match nothing scrolls.
		/// </summary>
		private void setFocusColumn(EmployeeViewModel employee, EntityValidationError error)
		{
			var columns = employeesGrid.Columns.OfType<GridViewBoundColumnBase>();
			foreach (var column in columns)
			{
				string path = RadGridViewUtility.GetColumnPath(column);
				if (path == error.PropertyName)
				{
					employeesGrid.ScrollIntoView(employee, column);
					break;
				}
			}
		}

		#region Button and toolstrip menu commands

		private void AddCoveredIndividualLink_Click(object sender, RoutedEventArgs e)
		{
			AddCoveredIndividual();
		}

		private void AddCoveredIndividualMenuItem_Click(object sender, RoutedEventArgs e)
		{
			AddCoveredIndividual();
		}

		#endregion

		#region General utilities

		/// <summary>
		/// Adds a blank employee, then scrolls to it and puts the cursor in the SSN box.
		/// </summary>
		public void AddEmployee()
		{
			finishAddEmployee(addEmployee());
		}

		public void AddExistingEmployee(AcaSupport.Prototypes.Employee employee)
		{
			var employeeVm = addExistingEmployee((AcaSupport.F1095B.Y2022.Employee)employee);
			finishAddEmployee(employeeVm);
		}

		/// <summary>
		/// Shared ending for single adds: scroll the new row into view, show the entry tab and
		/// focus SSN entry.
		/// </summary>
		private void finishAddEmployee(EmployeeViewModel employeeVm)
		{
			employeesGrid.ScrollIntoView(employeeVm);

			tabControl.SelectedItem = employeeEntryTab;
			ssnTextbox.Focus();
		}

		/// <summary>
		/// A new employee gets the country code US when its constructor leaves it empty.
		/// </summary>
		private EmployeeViewModel addEmployee()
		{
			var employee = new AcaSupport.F1095B.Y2022.Employee();
			if (string.IsNullOrEmpty(employee.CountryCode))
			{
				employee.CountryCode = "US";
			}
			return addExistingEmployee(employee);
		}

		/// <summary>
		/// Order matters: the entity joins the company before its view model is added and selected,
		/// and syncretize handlers and session tracking run on the selected employee before the
		/// special covered individual behavior.
		/// </summary>
		private EmployeeViewModel addExistingEmployee(AcaSupport.F1095B.Y2022.Employee employee)
		{
			// Under change tracking the new employee is marked New, which lets
			// RemoveSelectedEmployee delete it outright instead of marking it for correction.
			if (Entity.IsChangeTrackingEnabled)
			{
				employee.AcdStatus = AcdStatus.New;
			}

			WindowVm.CompanyVm.Company.Employees.Add(employee);

			var employeeVm = new EmployeeViewModel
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

			// Indexes the first covered individual, so under change tracking at least one must
			// exist after ApplySpecialCoveredIndividualBehavior.
			if (Entity.IsChangeTrackingEnabled)
			{
				employeeVm.Employee.CoveredIndividuals[0].AcdStatus = AcdStatus.New;
			}

			return employeeVm;
		}

		public void AddCoveredIndividual()
		{
			addCoveredIndividual();
		}

		/// <summary>
		/// Appends a blank covered individual to the selected employee, so SelectedEmployee must
		/// not be null; it also selects the new row and bumps the employee's count.
		/// </summary>
		private CoveredIndividualViewModel addCoveredIndividual()
		{
			var coveredIndividual = new AcaSupport.F1095B.Y2022.CoveredIndividual();
			if (Entity.IsChangeTrackingEnabled)
			{
				coveredIndividual.AcdStatus = AcdStatus.New;
			}
			WindowVm.SelectedEmployee.Employee.CoveredIndividuals.Add(coveredIndividual);

			var coveredIndividualVm = EmployeeUiShared.CreateCoveredIndividualVm(coveredIndividual);
			WindowVm.CoveredIndividuals.Add(coveredIndividualVm);
			WindowVm.SelectedCoveredIndividual = coveredIndividualVm;
			WindowVm.SelectedEmployee.CoveredIndividualCount++;
			WindowVm.HasCoveredIndividuals = true;

			// The new covered individual is validated first, then its employee, whose checks can
			// depend on its covered individuals.
			ValidationManager.Instance.ValidateCoveredIndividualData(WindowVm.CompanyVm.Company, WindowVm.SelectedEmployee.Employee, coveredIndividual);
			ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);
			return coveredIndividualVm;
		}

		/// <summary>
		/// Asks for a count, then adds that many covered individuals one at a time; e.g. a count of
		/// 3 makes 3 rows, and the first of them is scrolled into view.
		/// </summary>
		public void AddMultipleCoveredIndividuals()
		{
			int numberToAdd = 0;
			var dlg = new AddMultipleCoveredIndividualsWindow
			{
				Owner = PreparerWindow.Instance
			};
			if (!dlg.ShowDialog(ref numberToAdd))
			{
				return;
			}

			CoveredIndividualViewModel coveredIndividualVm = null;
			for (int i = 0; i < numberToAdd; i++)
			{
				var tempCoveredIndividualVm = addCoveredIndividual();
				if (i == 0)
				{
					coveredIndividualVm = tempCoveredIndividualVm;
				}
			}

			coveredIndividualsGrid.ScrollIntoView(coveredIndividualVm);

			tabControl.SelectedItem = coveredIndividualsTab;
		}

		/// <summary>
		/// Under change tracking, an employee that is not New is handed to
		/// RemoveEmployeeForCorrection and stays selected; otherwise it is removed from both the
		/// view list and the company list.
		/// </summary>
		public void RemoveSelectedEmployee()
		{
			if (WindowVm.SelectedEmployee == null)
			{
				return;
			}

			var employeeToRemove = WindowVm.SelectedEmployee;
			EmployeeViewModel nextSelectedEmployee = null;

			employeesGrid.CancelEdit();

			if (Entity.IsChangeTrackingEnabled
				&& employeeToRemove.Employee.AcdStatus != AcdStatus.New)
			{
				// The reset flag keeps selection and tab handlers quiet while the correction
				// removal changes the grid.
				m_isResettingSelectedEmployee = true;
				EmployeeUiShared.RemoveEmployeeForCorrection(employeeToRemove.Employee);
				m_isResettingSelectedEmployee = false;

				nextSelectedEmployee = employeeToRemove;
			}
			else
			{
				// The index is taken before removal so the row that moves into that position can
				// be selected next.
				int index = WindowVm.Employees.IndexOf(employeeToRemove);
				WindowVm.Employees.Remove(employeeToRemove);

				var employees = ((AcaSupport.Prototypes.Company)typedCompany()).Employees;
				employees.Remove(employeeToRemove.Employee);

				// Try making the employee in the same position active if possible.
				// Useful in the new employee scenario.
				if (index >= employees.Count)
					index--;

				if (index >= 0)
				{
					nextSelectedEmployee = WindowVm.Employees[index];
				}
				else
				{
					nextSelectedEmployee = null;
				}
			}

			// Summary errors for the removed employee are dropped, and session edits are updated,
			// on both removal paths.
			AggregatedSummaryValidationErrors.Instance.RemoveAll(e => e.EntityId == employeeToRemove.Entity.EntityId);
			SessionEdits.RemoveEmployee(employeeToRemove.Employee);
			EmployeeUiShared.ResetCoveredIndividuals(false);

			if (nextSelectedEmployee != null)
			{
				WindowVm.SelectedEmployee = nextSelectedEmployee;
			}
		}

		/// <summary>
		/// Rows already marked DeleteOnly or DeleteAction cannot be removed again, so the method
		/// returns for them as well as for no selection.
		/// </summary>
		public void RemoveSelectedCoveredIndividual()
		{
			if (WindowVm.SelectedCoveredIndividual == null
				|| WindowVm.SelectedCoveredIndividual.CoveredIndividual.AcdStatus == AcdStatus.DeleteOnly
				|| WindowVm.SelectedCoveredIndividual.CoveredIndividual.AcdStatus == AcdStatus.DeleteAction)
			{
				return;
			}

			var coveredIndividualToRemove = WindowVm.SelectedCoveredIndividual;

			AggregatedSummaryValidationErrors.Instance.RemoveAll(e => e.EntityId == coveredIndividualToRemove.Entity.EntityId);

			CoveredIndividualViewModel nextSelectedCoveredIndividual = null;

			coveredIndividualsGrid.CancelEdit();

			// Make most appropriate covered individual in the same position active if possible.
			var filteredCoveredIndividuals = WindowVm.CoveredIndividuals
				.Where(i => i.CoveredIndividual.AcdStatus != AcdStatus.DeleteAction && i.CoveredIndividual.AcdStatus != AcdStatus.DeleteOnly);
			int index = filteredCoveredIndividuals.ToList().FindIndex(i => i == coveredIndividualToRemove);

			// Under change tracking a row that is not New goes to
			// RemoveCoveredIndividualForCorrection and stays in the list; otherwise it is removed
			// from both the view list and the employee's collection.
			if (Entity.IsChangeTrackingEnabled
				&& coveredIndividualToRemove.CoveredIndividual.AcdStatus != AcdStatus.New)
			{
				EmployeeUiShared.RemoveCoveredIndividualForCorrection(coveredIndividualToRemove.CoveredIndividual);
				nextSelectedCoveredIndividual = coveredIndividualToRemove;
			}
			else
			{
				// Selection is cleared before the row leaves the collection so the selected item
				// never points at a removed row.
				WindowVm.SelectedCoveredIndividual = null;
				WindowVm.CoveredIndividuals.Remove(coveredIndividualToRemove);
				((AcaSupport.Prototypes.Employee)typedEmployee(WindowVm.SelectedEmployee.Employee)).CoveredIndividuals.Remove(coveredIndividualToRemove.CoveredIndividual);
				WindowVm.SelectedEmployee.CoveredIndividualCount--;

				// When the employee's count reaches zero, HasCoveredIndividuals is cleared.
				if (WindowVm.SelectedEmployee.CoveredIndividualCount == 0)
				{
					WindowVm.HasCoveredIndividuals = false;
				}

				if (index < WindowVm.CoveredIndividuals.Count)
				{
					nextSelectedCoveredIndividual = WindowVm.CoveredIndividuals[index];
				}
				else if (WindowVm.CoveredIndividuals.Count > 0)
				{
					nextSelectedCoveredIndividual = WindowVm.CoveredIndividuals[WindowVm.CoveredIndividuals.Count - 1];
				}
			}

			// Select the most appropriate list item after deletion
			// Make most appropriate covered individual in the same position active if possible.
			var filteredCoveredIndividualsAfterRemoval = WindowVm.CoveredIndividuals.Where(i => i.CoveredIndividual.AcdStatus != AcdStatus.DeleteAction && i.CoveredIndividual.AcdStatus != AcdStatus.DeleteOnly);
			int filteredCoveredIndividualsCount = filteredCoveredIndividualsAfterRemoval.Count();

			if (index > -1 && index < filteredCoveredIndividualsCount)
			{
				nextSelectedCoveredIndividual = filteredCoveredIndividualsAfterRemoval.ElementAt(index);
			}
			else if (filteredCoveredIndividualsCount > 0)
			{
				nextSelectedCoveredIndividual = filteredCoveredIndividualsAfterRemoval.ElementAt(filteredCoveredIndividualsCount - 1);
			}

			// All covered individuals of the employee are revalidated, since checks on the rest
			// can depend on the one removed.
			ValidationManager.Instance.ValidateAllCoveredIndividuals(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);

			// The choice is applied only if it is still in the collection.
			if (nextSelectedCoveredIndividual != null
				&& WindowVm.CoveredIndividuals.IndexOf(nextSelectedCoveredIndividual) > -1)
			{
				WindowVm.SelectedCoveredIndividual = nextSelectedCoveredIndividual;
			}

			// The list is rebuilt while keeping the grid's scroll offsets, so the view does not
			// jump after a removal.
			EmployeeUiShared.PerformActionWhilePreservingScrollViewerOffsets(coveredIndividualsGrid,
				() => EmployeeUiShared.ResetCoveredIndividuals(nextSelectedCoveredIndividual != null));
		}

		#endregion

		/// <summary>
		/// Write-only: setting it recomputes HighlightedProperties on every employee; an undefined
		/// enum value throws.
		/// </summary>
		public StepModes StepMode
		{
			set
			{
				switch (value)
				{
					case StepModes.ContactInfo:
						setHighlights(@"CONTACTINFO");
						break;
					case StepModes.PolicyOriginCode:
						setHighlights(@"POLICYORIGINCODE");
						break;
					case StepModes.CoveredIndividuals:
						setHighlights(@"COVEREDINDIVIDUALS");
						break;
					case StepModes.ElectronicDelivery:
						setHighlights(@"ELECTRONICDELIVERY");
						break;
					case StepModes.CoverageProvider:
						setHighlights(@"COVERAGEPROVIDER");
						break;

					default:
						throw new ArgumentOutOfRangeException("value");
				}
			}
		}

		/// <summary>
		/// Collects the last path segment of each employees grid column whose ColumnCategory equals
		/// the given category; e.g. a column bound to Employee.Ssn with category CONTACTINFO adds
		/// Ssn for the CONTACTINFO mode.
		/// </summary>
		private void setHighlights(string columnCategory)
		{
			var properties = new List<string>();

			Action<RadGridView> processColumns = delegate(RadGridView grid)
			{
				foreach (GridViewColumn column in grid.Columns)
				{
					// Column types outside the listed custom ones keep an empty category and so
					// never match the non-empty categories StepMode passes.
					string category = "";
					string dataMemberPath = "";
					if (column is MyGridViewCheckBoxColumn)
					{
						var typedColumn = (MyGridViewCheckBoxColumn)column;
						category = typedColumn.ColumnCategory;
						dataMemberPath = typedColumn.DataMemberBinding.Path.Path;
					}
					else if (column is MyGridViewComboBoxColumn)
					{
						var typedColumn = (MyGridViewComboBoxColumn)column;
						category = typedColumn.ColumnCategory;
						dataMemberPath = typedColumn.DataMemberBinding.Path.Path;
					}
					else if (column is MyGridViewDataColumn)
					{
						var typedColumn = (MyGridViewDataColumn)column;
						category = typedColumn.ColumnCategory;
						dataMemberPath = typedColumn.DataMemberBinding.Path.Path;
					}
					else if (column is MyGridViewDataColumn2)
					{
						var typedColumn = (MyGridViewDataColumn2)column;
						category = typedColumn.ColumnCategory;
						dataMemberPath = typedColumn.DataMemberBinding.Path.Path;
					}
					else if (column is SsnDataColumn)
					{
						var typedColumn = (SsnDataColumn)column;
						category = typedColumn.ColumnCategory;
						dataMemberPath = typedColumn.DataMemberBinding.Path.Path;
					}
					else if (column is ZipCodeDataColumn)
					{
						var typedColumn = (ZipCodeDataColumn)column;
						category = typedColumn.ColumnCategory;
						dataMemberPath = typedColumn.DataMemberBinding.Path.Path;
					}
					else if (column is EmpShareDataColumn)
					{
						var typedColumn = (EmpShareDataColumn)column;
						category = typedColumn.ColumnCategory;
						dataMemberPath = typedColumn.DataMemberBinding.Path.Path;
					}

					if (category != columnCategory)
						continue;

					// With no dot, LastIndexOf returns -1 and Substring(0) keeps the whole path.
					var index = dataMemberPath.LastIndexOf(@".");
					properties.Add(dataMemberPath.Substring(index + 1));
				}
			};
			// Only the employees grid is scanned here.
			processColumns(employeesGrid);

			// Every employee gets the same list, replacing the previous one, so highlights never
			// accumulate across modes.
			foreach (var employee in WindowVm.Employees)
			{
				employee.HighlightedProperties.Clear();
				foreach (string property in properties)
				{
					employee.HighlightedProperties.Add(property);
				}
			}
		}

		#region Employee and covered individual UI event handlers

		/// <summary>
		/// Ignored while the selected employee is being set by code, so programmatic selection does
		/// not trigger validation.
		/// </summary>
		private void TabControl_TabChanged(object sender, SelectionChangedEventArgs e)
		{
			if (m_isResettingSelectedEmployee)
			{
				return;
			}

			var tabControl = (TabControl) sender;

			// Make sure the employee is properly validated after the user attempts to leave the tab.
			validateSelectedEmployee();

			// Covered individual editing is available only while the covered individuals tab is
			// showing.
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

		#endregion

		#region Employees grid management code

		/// <summary>
		/// Runs when the user moves between cells; column selection, selection-unit resets and
		/// programmatic employee changes make it return without side effects.
		/// </summary>
		private void employeesGrid_SelectedCellsChanged(object sender, GridViewSelectedCellsChangedEventArgs e)
		{
			if (EmployeeGridColumnManager.Selector.IsSelectingColumn)
			{
				return;
			}

			if (m_isResettingSelectionUnit)
			{
				return;
			}

			if (m_isResettingSelectedEmployee)
			{
				return;
			}

			// Anytime we select a row, clear out any columns that might be selected.
			EmployeeGridColumnManager.Selector.SelectedColumns.Clear();
			WindowVm.IsColumnSelected = false;

			EmployeeViewModel lastFocusedEmployee = null;
			EmployeeViewModel focusedEmployee = null;

			// RemovedCells can contain null entries, so the first one is checked before its item
			// is read.
			if (e.RemovedCells.Count > 0 && e.RemovedCells[0] != null)
			{
				lastFocusedEmployee = (EmployeeViewModel)e.RemovedCells[0].Item;
			}

			if (e.AddedCells.Count > 0)
			{
				focusedEmployee = (EmployeeViewModel)e.AddedCells[0].Item;
			}

			// Syncretize handlers run on the employee being left only if it is still listed, is
			// not the one being entered, was not just handled and is not marked DeleteAction.
			if (lastFocusedEmployee != null
				&& WindowVm.Employees.Contains(lastFocusedEmployee)
				&& focusedEmployee != lastFocusedEmployee
				&& lastFocusedEmployee != m_previouslySelectedEmployee
				&& lastFocusedEmployee.Employee.AcdStatus != AcdStatus.DeleteAction)
			{
				runEmployeeSyncretize(lastFocusedEmployee.Employee);
			}

			m_previouslySelectedEmployee = lastFocusedEmployee;
			// The flag stays set until the entry tab's DataContext has been refreshed, so tab and
			// revalidate handlers stay quiet meanwhile.
			m_isResettingSelectedEmployee = true;
			// When the grid's mode had to be changed, SelectedEmployee is nulled first so the next
			// assignment always differs from the current value.
			if (!setToRowSelectionMode())
			{
				WindowVm.SelectedEmployee = null;
			}
			WindowVm.SelectedEmployee = focusedEmployee;

			// reset employee tab
			employeeEntryTab.DataContext = null;
			employeeEntryTab.DataContext = this;

			m_isResettingSelectedEmployee = false;

			EmployeeUiShared.ResetCoveredIndividuals(false);
			EmployeeGridColumnManager.EvaluateEditMenus();
		}

		/// <summary>
		/// Puts the employees grid into Mixed unit, Single mode; returns true when it was already
		/// in that state and false when it had to change it.
		/// </summary>
		private bool setToRowSelectionMode()
		{
			bool gridUnchanged = true;

			if (employeesGrid.SelectionUnit != GridViewSelectionUnit.Mixed || employeesGrid.SelectionMode != SelectionMode.Single)
			{
				// The flag hides the SelectedCellsChanged events that changing SelectionUnit or
				// SelectionMode raises.
				m_isResettingSelectionUnit = true;
				employeesGrid.SelectionUnit = GridViewSelectionUnit.Mixed;
				employeesGrid.SelectionMode = SelectionMode.Single;
				m_isResettingSelectionUnit = false;
				gridUnchanged = false;
			}

			return gridUnchanged;
		}

		/// <summary>
		/// Editing a cell switches back to row selection, records which property is being edited
		/// and clears any covered individual column selection.
		/// </summary>
		private void employeesGrid_BeginningEdit(object sender, GridViewBeginningEditRoutedEventArgs e)
		{
			setToRowSelectionMode();

			setEditingProperty(e.Cell.DataColumn.DataMemberBinding.Path.Path);

			// reset selected covered ind columns
			CoveredIndividualGridColumnManager.Selector.SelectedColumns.Clear();
		}

		/// <summary>
		/// Only the last segment of the binding path is stored, e.g. Employee.FirstName becomes
		/// FirstName; all other employees are cleared first so at most one employee has an editing
		/// property.
		/// </summary>
		private void setEditingProperty(string propertyName)
		{
			clearEditingProperty();
			var index = propertyName.LastIndexOf(@".");
			propertyName = propertyName.Substring(index + 1);

			if (WindowVm.SelectedEmployee != null)
				WindowVm.SelectedEmployee.EditingProperty = propertyName;
		}

		private void clearEditingProperty()
		{
			WindowVm.Employees.Where(evm => !string.IsNullOrEmpty(evm.EditingProperty)).ToList().ForEach(evm => evm.EditingProperty = @"");
		}

		private void employeesGrid_CellEditEnded(object sender, GridViewCellEditEndedEventArgs e)
		{
			clearEditingProperty();
		}

		#endregion

		/// <summary>
		/// Each call flips direction for the property: the first sort on a property is ascending,
		/// the next descending, and so on.
		/// </summary>
		private void sort(string propertyName, Dictionary<string, bool> sortDirections)
		{
			bool isAscending = true;

			if (m_employeeSortDirections.ContainsKey(propertyName))
			{
				isAscending = !m_employeeSortDirections[propertyName];
			}

			m_employeeSortDirections[propertyName] = isAscending;

			List<EmployeeViewModel> sortedEmployees = WindowVm.Employees.ToList();
			// The two covered individual counts compare as numbers; every other property compares
			// as a string read from the entity, where String.Compare orders null before any
			// string.
			sortedEmployees.Sort((x, y) =>
				{
					if (propertyName == "CoveredIndividualCount")
					{
						return isAscending ? x.CoveredIndividualCount.CompareTo(y.CoveredIndividualCount) : -x.CoveredIndividualCount.CompareTo(y.CoveredIndividualCount);
					}
					else if (propertyName == "CoveredIndividualVisibleCount")
					{
						return isAscending ? x.CoveredIndividualVisibleCount.CompareTo(y.CoveredIndividualVisibleCount) : -x.CoveredIndividualVisibleCount.CompareTo(y.CoveredIndividualVisibleCount);
					}
					else
					{
						string left = x.Entity.Get<string>(propertyName, true);
						string right = y.Entity.Get<string>(propertyName, true);

						return isAscending ? String.Compare(left, right) : -String.Compare(left, right);
					}
				});

			// Both the view list and the company's employee list are rebuilt in the same order,
			// keeping the two aligned by index as the removal code expects.
			WindowVm.Employees.Clear();
			foreach (var employeeVm in sortedEmployees)
			{
				WindowVm.Employees.Add(employeeVm);
			}

			AcaSupport.Prototypes.Company company = WindowVm.CompanyVm.Company;
			company.Employees.Clear();
			foreach (var employeeVm in sortedEmployees)
			{
				company.Employees.Add(employeeVm.Employee);
			}
		}

		#region Employee grid column manager event handlers

		private void EmployeeColumnCut_Click(object sender, RoutedEventArgs e)
		{
			employeeColumnCut();
		}

		/// <summary>
		/// Copies the selected column to the clipboard first, then blanks that property on every
		/// row not marked DeleteAction and revalidates each one.
		/// </summary>
		private void employeeColumnCut()
		{
			employeeColumnCopy();

			string propertyPath = RadGridViewUtility.GetColumnPath(EmployeeGridColumnManager.Selector.SelectedColumns[0]);

			var gridItems = ((EmployeeGridColumnManager.Selector.SelectedColumns[0]).DataControl as RadGridView).Items;
			foreach (EmployeeViewModel employeeVm in gridItems)
			{
				if (employeeVm.Entity.AcdStatus != AcdStatus.DeleteAction)
				{
					employeeVm.Entity.Set(propertyPath, @"");
					ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, employeeVm.Employee);
				}
			}
		}

		/// <summary>
		/// Writes the selected column's values one line per row, skipping rows marked DeleteAction;
		/// a null value becomes an empty line.
		/// </summary>
		private void employeeColumnCopy()
		{
			string propertyPath = RadGridViewUtility.GetColumnPath(EmployeeGridColumnManager.Selector.SelectedColumns[0]);

			var gridItems = ((EmployeeGridColumnManager.Selector.SelectedColumns[0]).DataControl as RadGridView).Items;
			var text = new StringBuilder();
			foreach (EmployeeViewModel employeeVm in gridItems)
			{
				if (employeeVm.Entity.AcdStatus == AcdStatus.DeleteAction)
					continue;
				text.AppendLine((employeeVm.Entity.Get(propertyPath) ?? "").ToString());
			}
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

		/// <summary>
		/// Pastes clipboard lines into the selected column from top to bottom, skipping
		/// DeleteAction rows; rows beyond the last line get an empty value, e.g. 2 lines into 4
		/// rows blank the last 2.
		/// </summary>
		private void employeeColumnPaste()
		{
			string propertyPath = RadGridViewUtility.GetColumnPath(EmployeeGridColumnManager.Selector.SelectedColumns[0]);

			var gridItems = ((EmployeeGridColumnManager.Selector.SelectedColumns[0]).DataControl as RadGridView).Items;

			// Carriage returns are removed and lines split on newline, so text ending in a newline
			// yields a trailing empty line that is pasted as well.
			var lines = Clipboard.GetText().Replace("\r", "").Split("\n".ToCharArray()).ToList();
			if (lines.Count == 0)
				return;

			int index = 0;
			foreach (EmployeeViewModel employeeVm in gridItems)
			{
				if (employeeVm.Entity.AcdStatus != AcdStatus.DeleteAction)
				{
					if (index >= lines.Count)
					{
						EmployeeUiShared.SetEmployeeProperty(employeeVm, propertyPath, @"");
					}
					else
					{
						EmployeeUiShared.SetEmployeeProperty(employeeVm, propertyPath, lines[index++]);
					}

					// Each pasted employee runs its syncretize handlers before validation, so
					// validation sees the derived values.
					EntityDefManager.Instance.RunSyncretizeHandlers(employeeVm.Employee);
					ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, employeeVm.Employee);
				}
			}
		}

		private void EmployeeColumnFind_Click(object sender, RoutedEventArgs e)
		{
			columnFind();
		}

		/// <summary>
		/// Opens a non-modal find dialog unless one is already open; closing it clears m_findDialog
		/// so another can be opened.
		/// </summary>
		private void columnFind()
		{
			if (m_findDialog != null)
			{
				return;
			}

			var dlg = new FindDialog
			{
				Owner = PreparerWindow.Instance
			};
			dlg.Closed += delegate
			{
				m_findDialog = null;
			};
			m_findDialog = dlg;
			dlg.Show(false, findText, replaceText);
		}

		/// <summary>
		/// Remembers the column and entity of the last find, so the next find continues after it
		/// and a single replace targets that cell.
		/// </summary>
		private GridViewBoundColumnBase m_lastSearchColumn = null;
		private Entity m_lastFoundEntity = null;

		/// <summary>
		/// Null find and replace texts are treated as empty.
		/// </summary>
		private void replaceText(string findText, string replaceText, bool matchCase, bool matchEntireCellContents, bool isReplaceAllSelected)
		{
			if (findText == null)
				findText = "";
			if (replaceText == null)
				replaceText = "";

			// Replace-all uses the currently selected employee column and rewrites that property
			// on every employee not marked DeleteAction.
			if (isReplaceAllSelected)
			{
				if (EmployeeGridColumnManager.Selector.SelectedColumns.Count == 0)
					return;

				m_lastSearchColumn = EmployeeGridColumnManager.Selector.SelectedColumns[0];

				var path = RadGridViewUtility.GetColumnPath(m_lastSearchColumn);
				foreach (var employeeVm in WindowVm.Employees)
				{
					if (employeeVm.Entity.AcdStatus == AcdStatus.DeleteAction)
						continue;
					var value = employeeVm.Entity.Get<string>(path, true);
					employeeVm.Entity.Set(path, executeReplace(value, findText, replaceText, matchCase, matchEntireCellContents));
				}

				return;
			}

			// A single replace needs a previous successful find; before that it does nothing.
			if (m_lastSearchColumn == null)
				return;

			if (m_lastFoundEntity == null)
				return;

			string lastSearchPath = RadGridViewUtility.GetColumnPath(m_lastSearchColumn);
			string lastSearchValue = m_lastFoundEntity.Get<string>(lastSearchPath, true);
			m_lastFoundEntity.Set(lastSearchPath, executeReplace(lastSearchValue, findText, replaceText, matchCase, matchEntireCellContents));
		}

		/// <summary>
		/// Whole-cell mode replaces the entire value only on an exact (or case-insensitive) match;
		/// otherwise each occurrence of the text inside the value is replaced.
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
					return String.Equals(findText, value, StringComparison.CurrentCultureIgnoreCase) ? replaceText : value;
				}
			}
			else
			{
				// Null or empty values, and an empty search text, are returned unchanged in
				// substring mode.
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
					// The search text is escaped and each $ in the replacement doubled, so both
					// are matched and inserted literally; e.g. replacing "a" with "$1" yields
					// "$1", not a group reference.
					return Regex.Replace(value, Regex.Escape(findText), replaceText.Replace("$", "$$"), RegexOptions.IgnoreCase);
				}
			}
		}

		private void findText(string findText, bool matchCase, bool matchEntireCellContents)
		{
			// A newly selected column restarts the search from the top; otherwise the previous
			// column and position are reused.
			if (EmployeeGridColumnManager.Selector.SelectedColumns.Count != 0 &&
				EmployeeGridColumnManager.Selector.SelectedColumns[0] != m_lastSearchColumn)
			{
				m_lastSearchColumn = EmployeeGridColumnManager.Selector.SelectedColumns[0];
				m_lastFoundEntity = null;
			}

			// With no column selected and no earlier search there is nothing to search.
			if (m_lastSearchColumn == null)
				return;

			// Search starts after the last found row and wraps around; with 5 employees and the
			// last hit at index 3 the order is 4,0,1,2,3.
			int startIndex = -1;

			string path = RadGridViewUtility.GetColumnPath(m_lastSearchColumn);
			if (m_lastFoundEntity != null)
			{
				var lastFoundEmployeeVm = WindowVm.Employees.Where(vm => vm.Entity == m_lastFoundEntity).SingleOrDefault();
				// If the last found entity is no longer listed, IndexOf returns -1 and the search
				// starts at row 0.
				startIndex = WindowVm.Employees.IndexOf(lastFoundEmployeeVm);
			}

			// Past the end wraps to 0, e.g. a last hit at index 4 of 5 restarts at row 0.
			startIndex++;
			if (startIndex >= WindowVm.Employees.Count)
				startIndex = 0;

			var searchOrder = Enumerable.Range(startIndex, WindowVm.Employees.Count - startIndex).ToList();
			if (startIndex > 0)
				searchOrder.AddRange(Enumerable.Range(0, startIndex));

			foreach (int index in searchOrder)
			{
				var employeeVm = WindowVm.Employees[index];
				var value = employeeVm.Entity.Get<string>(path, true);
				if (getIsSearchMatch(value, findText, matchCase, matchEntireCellContents))
				{
					// The hit is remembered for the next find and for single replace, then the row
					// is selected and its cell opened for editing.
					m_lastFoundEntity = employeeVm.Entity;
					setSelectedEmployee(employeeVm);
					var grid = (RadGridView)m_lastSearchColumn.DataControl;
					grid.CurrentCellInfo = new GridViewCellInfo(employeeVm, m_lastSearchColumn);
					grid.BeginEdit();
					return;
				}
			}
		}

		/// <summary>
		/// In whole-cell mode null compares equal to null; in substring mode a null value never
		/// matches.
		/// </summary>
		private bool getIsSearchMatch(string value, string text, bool matchCase, bool matchEntireCellContents)
		{
			if (matchEntireCellContents)
			{
				if (matchCase)
				{
					return text == value;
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
					// Case-insensitive substring matching lowers both sides with the current
					// culture.
					return value.ToLower().Contains(text.ToLower());
				}
			}
		}

		private void EmployeeColumnSort_Click(object sender, RoutedEventArgs e)
		{
			employeeColumnSort();
		}

		/// <summary>
		/// Sorts by the first selected employee column's path.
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
		/// Each import line is read as SSN,value; the value goes into the selected employee column
		/// for the employee whose SSN matches.
		/// </summary>
		private void columnImportCsvFile()
		{
			var dlg = new Microsoft.Win32.OpenFileDialog
			{
				Filter = "All Files|*.*",
				Title = "Select Import File"
			};
			bool? result = dlg.ShowDialog(PreparerWindow.Instance);
			if (result != true)
			{
				return;
			}

			// Any exception, including file read errors or two employees matching one SSN, is
			// shown in a message box and stops the import.
			try
			{
				string[] lines = System.IO.File.ReadAllLines(dlg.FileName);
				string propertyPath = RadGridViewUtility.GetColumnPath(EmployeeGridColumnManager.Selector.SelectedColumns[0]);

				// Paired set of data from import file that will fill in the grid.
				var employeeShareVmValuePairs = new Dictionary<EmployeeViewModel, string>();
				var employeeSsnFromImportFile = new Dictionary<string, string>();
				bool isFirstFieldPair = true;

				foreach (string line in lines)
				{
					string[] parts = line.Split(",".ToCharArray());
					if (parts.Length < 2)
					{
						continue;
					}

					// We have to strip out the dashes for the match.
					string ssn = parts[0].Replace("-", "");
					var employeeVm = WindowVm.Employees.
						Where(vm => typedEmployee(vm.Employee).Ssn != null && typedEmployee(vm.Employee).Ssn.Replace("-", "") == ssn)
						.SingleOrDefault();
					// Unmatched lines before the first matched line are dropped, so a header such
					// as SSN,Share is never reported; unmatched lines after that are collected for
					// the errors window.
					if (employeeVm == null)
					{
						// Don't keep track of column headers as being invalid employees
						if (!isFirstFieldPair)
							employeeSsnFromImportFile[ssn] = parts[1];
						
						continue;
					}
					else
					{
						// A later line for the same employee overwrites the earlier value.
						employeeShareVmValuePairs[employeeVm] = parts[1];
						isFirstFieldPair = false;
					}
				}

				// There is at least one extraneous employee with no corresponding employee existing in data.
				if (employeeSsnFromImportFile.Count > 0)
				{
					var errorsWindow = new ImportCsvFileErrorsWindow();
					errorsWindow.Owner = PreparerWindow.Instance;
					bool? dlgResult = errorsWindow.ShowDialog(employeeSsnFromImportFile);

					if (dlgResult == false)
						return;
				}

				// Values are written only after all lines are read, each followed by syncretize
				// handlers and validation.
				foreach (var employeeShareVmValuePair in employeeShareVmValuePairs)
				{
					EmployeeUiShared.SetEmployeeProperty(employeeShareVmValuePair.Key, propertyPath, employeeShareVmValuePair.Value);
					EntityDefManager.Instance.RunSyncretizeHandlers(employeeShareVmValuePair.Key.Employee);
					ValidationManager.Instance.ValidateEmployeeData(WindowVm.CompanyVm.Company, employeeShareVmValuePair.Key.Employee);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "Import File", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// The context menu is suppressed when the sender is not a header label or when the column
		/// manager rejects the opening.
		/// </summary>
		private void EmployeeColumnContextMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			var label = sender as Label;
			if (label == null)
			{
				e.Handled = true;
				return;
			}

			if (!EmployeeGridColumnManager.OnContextMenuOpening((GridViewHeaderCell)label.Parent, label.ContextMenu,
				label.Content.ToString()))
				e.Handled = true;
		}

		private void EmployeeColumnFindAndReplace_Click(object sender, RoutedEventArgs e)
		{
			columnFindAndReplace();
		}

		/// <summary>
		/// Same single-dialog rule as columnFind, but opens the dialog in replace mode.
		/// </summary>
		private void columnFindAndReplace()
		{
			if (m_findDialog != null)
			{
				return;
			}

			var dlg = new FindDialog();
			dlg.Owner = PreparerWindow.Instance;
			dlg.Closed += delegate
			{
				m_findDialog = null;
			};
			m_findDialog = dlg;
			dlg.Show(true, findText, replaceText);
		}

		/// <summary>
		/// Ctrl shortcuts act only when a grid cell has focus or a column is selected in either
		/// grid; otherwise the key is left to the focused control.
		/// </summary>
		public void HandleControlKey(Key key)
		{
			// Handle only when focus is inside a RadGridViewCell.
			// If this check is not made, the Ctrl-key handling can mess up going to the next tab control.
			// E.g. the following scenario is not caught :
			//      Enter employee ('ABC' default), go to the next tab, type "one more", tab to employee list, 
			//      click ctrl-v in the list, the last tab gets a "one more" entered.

			Type focusedElement = Keyboard.FocusedElement.GetType();
			if (focusedElement != (typeof(GridViewCell)) && EmployeeGridColumnManager.Selector.SelectedColumns.Count == 0
				&& CoveredIndividualGridColumnManager.Selector.SelectedColumns.Count == 0)
			{
				return;
			}

			// Only C, V and X are acted on here; other keys do nothing.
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
		
		#endregion

		#region Employees grid and covered individual grid row management code

		#region Employees grid's "Edit" context menu event handlers

		#region Edit context menu event handlers for employee 

		private void EmployeeRowCut_Click(object sender, RoutedEventArgs e)
		{
			employeeRowCut();
		}

		/// <summary>
		/// Copies the selected employee's row, then clears its covered individuals and its data;
		/// rows marked DeleteAction are left alone.
		/// </summary>
		private void employeeRowCut()
		{
			var employee = typedEmployee(((EmployeeViewModel)employeesGrid.SelectedItem).Employee);
			if (employee == null)
			{
				return;
			}

			if (employee.AcdStatus == AcdStatus.DeleteAction)
			{
				return;
			}

			this.employeeRowCopy();
			employee.CoveredIndividuals.Clear();
			employee.ClearData();
		}

		private void EmployeeRowCopy_Click(object sender, RoutedEventArgs e)
		{
			employeeRowCopy();
		}

		/// <summary>
		/// Builds one tab-separated line of the employee's values in column order, skipping the
		/// first grid column; each value, the last included, is followed by a tab.
		/// </summary>
		private void employeeRowCopy()
		{
			Entity employee = ((EmployeeViewModel)employeesGrid.SelectedItem).Entity;
			if (employee == null)
			{
				return;
			}

			var text = new StringBuilder();
			bool skipCell = false;
			foreach (GridViewColumn column in employeesGrid.Columns)
			{
				// The first column is skipped so the values line up with the paste routines, which
				// skip it too.
				if (!skipCell)
				{
					skipCell = true;
					continue;
				}

				var columnPath = RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)column);
				var value = employee.Get(columnPath);
				if (value == null)
				{
					value = "";
				}
				text.Append(value);
				text.Append("\t");
			}

			Clipboard.SetDataObject(text.ToString());
		}

		private void EmployeeRowPaste_Click(object sender, RoutedEventArgs e)
		{
			employeeRowPaste();
		}

		/// <summary>
		/// Splits the clipboard on tabs and writes the values into columns in order, again skipping
		/// the first column, and stops when the values run out.
		/// </summary>
		private void employeeRowPaste()
		{
			Entity employee = ((EmployeeViewModel)employeesGrid.SelectedItem).Entity;
			if (employee == null)
			{
				return;
			}

			if (employee.AcdStatus == AcdStatus.DeleteAction)
			{
				return;
			}

			var lines = Clipboard.GetText().Split("\t".ToCharArray()).ToList();
			if (lines.Count == 0)
				return;

			int index = 0;
			var skipCell = false;
			foreach (GridViewColumn column in employeesGrid.Columns)
			{
				if (!skipCell)
				{
					skipCell = true;
					continue;
				}

				if (index >= lines.Count)
				{
					return;
				}

				var columnPath = RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)column);
				employee.Set(columnPath, lines[index++]);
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
		#endregion Edit context menu event handlers for employee 

		/// <summary>
		/// An employee column selection takes priority, then a covered individual column selection,
		/// then selected covered individual rows.
		/// </summary>
		public void Cut()
		{
			if (EmployeeGridColumnManager.Selector.SelectedColumns.Count > 0)
			{
				employeeColumnCut();
				return;
			}
			
			if (CoveredIndividualGridColumnManager.Selector.SelectedColumns.Count > 0)
			{
				coveredIndividualColumnCut();
				return;
			}

			if (coveredIndividualsGrid.SelectedItems.Count > 0)
			{
				coveredIndividualRowCut();
			}
		}

		/// <summary>
		/// Same priority order as Cut.
		/// </summary>
		public void Copy()
		{
			if (EmployeeGridColumnManager.Selector.SelectedColumns.Count > 0)
			{
				employeeColumnCopy();
				return;
			}
			
			if (CoveredIndividualGridColumnManager.Selector.SelectedColumns.Count > 0)
			{
				coveredIndividualColumnCopy();
				return;
			}

			if (coveredIndividualsGrid.SelectedItems.Count > 0)
			{
				coveredIndividualRowCopy();
			}
		}

		/// <summary>
		/// Same priority order as Cut.
		/// </summary>
		public void Paste()
		{
			if (EmployeeGridColumnManager.Selector.SelectedColumns.Count > 0)
			{
				employeeColumnPaste();
				return;
			}
			
			if (CoveredIndividualGridColumnManager.Selector.SelectedColumns.Count > 0)
			{
				coveredIndividualColumnPaste();
				return;
			}

			if (coveredIndividualsGrid.SelectedItems.Count > 0)
			{
				coveredIndividualRowPaste();
			}
		}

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
		}

		#endregion Edit context menu event handlers for employee 

		#region Edit context menu event handlers for covered individual

		/// <summary>
		/// Walks from the row number the menu was opened on up to its row, and selects that row's
		/// employee so menu actions act on it.
		/// </summary>
		private void EmployeeRowContextMenu_Opened(object sender, RoutedEventArgs e)
		{
			object selectedItem = ((RadRowItem)((GridViewCellBase)(GridViewCell)((RowNumberPresenter)((ContextMenu)sender).PlacementTarget).Parent).ParentRow).Item;

			setSelectedEmployee((EmployeeViewModel) selectedItem);
		}

		private void CoveredIndividualColumnCopy_Click(object sender, RoutedEventArgs e)
		{
			coveredIndividualColumnCopy();
		}

		/// <summary>
		/// Copies the selected covered individual column one line per row, skipping rows where that
		/// field is disabled or the row is marked DeleteAction.
		/// </summary>
		private void coveredIndividualColumnCopy()
		{
			string propertyPath = RadGridViewUtility.GetColumnPath(CoveredIndividualGridColumnManager.Selector.SelectedColumns[0]);

			var gridItems = ((CoveredIndividualGridColumnManager.Selector.SelectedColumns[0]).DataControl as RadGridView).Items;
			var text = new StringBuilder();
			foreach (CoveredIndividualViewModel coveredIndividualVm in gridItems)
			{
				if (coveredIndividualVm.Entity.GetIsDisabledField(propertyPath) || coveredIndividualVm.Entity.AcdStatus == AcdStatus.DeleteAction)
					continue;
				text.AppendLine((coveredIndividualVm.Entity.Get(propertyPath) ?? "").ToString());
			}
			Clipboard.SetDataObject(text.ToString());
		}

		private void CoveredIndividualColumnPaste_Click(object sender, RoutedEventArgs e)
		{
			coveredIndividualColumnPaste();
		}

		/// <summary>
		/// Pastes lines into the eligible rows of the selected covered individual column, each line
		/// to the next eligible row.
		/// </summary>
		private void coveredIndividualColumnPaste()
		{
			string propertyPath = RadGridViewUtility.GetColumnPath(CoveredIndividualGridColumnManager.Selector.SelectedColumns[0]);

			var gridItems = ((CoveredIndividualGridColumnManager.Selector.SelectedColumns[0]).DataControl as RadGridView).Items;

			var lines = Clipboard.GetText().Replace("\r", "").Split("\n".ToCharArray()).ToList();
			if (lines.Count == 0)
				return;

			// Make sure grid size match.  If that's not the case, don't paste any data.
			if (lines.Count < gridItems.OfType<CoveredIndividualViewModel>().Count(ci => !ci.Entity.GetIsDisabledField(propertyPath) && ci.Entity.AcdStatus != AcdStatus.DeleteAction))
			{
				MessageBox.Show("The clipboard contains fewer items than the grid.  Unable to paste.", "Paste Clipboard", MessageBoxButton.OK, MessageBoxImage.Hand);
				return;
			}

			int index = 0;
			foreach (CoveredIndividualViewModel coveredIndividualVm in gridItems)
			{
				if (!coveredIndividualVm.Entity.GetIsDisabledField(propertyPath) && coveredIndividualVm.Entity.AcdStatus != AcdStatus.DeleteAction)
				{
					coveredIndividualVm.Entity.Set(propertyPath, lines[index++]);
					// Each written row is validated, then the employee once after the loop, and
					// the employee's error flag is refreshed last.
					ValidationManager.Instance.ValidateCoveredIndividualData(WindowVm.CompanyVm.Company, WindowVm.SelectedEmployee.Employee, coveredIndividualVm.CoveredIndividual);
				}
			}

			ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);
			EmployeeUiShared.ResetSelectedEmployeeHasCoveredIndividualErrors();
		}

		#endregion Edit context menu event handlers for covered individual

		#region Edit context menu event handlers for employee row

		private void CoveredIndividualRowCut_Click(object sender, RoutedEventArgs e)
		{
			coveredIndividualRowCut();
		}

		/// <summary>
		/// Copies the selected rows, then empties every field except the first column and fields
		/// disabled on that row.
		/// </summary>
		private void coveredIndividualRowCut()
		{
			if (coveredIndividualsGrid.SelectedItems.Count == 0)
			{
				return;
			}

			coveredIndividualRowCopy();

			foreach (CoveredIndividualViewModel coveredIndividualVm in coveredIndividualsGrid.SelectedItems)
			{
				bool skipCell = false;
				foreach (GridViewColumn column in coveredIndividualsGrid.Columns)
				{
					if (!skipCell)
					{
						skipCell = true;
						continue;
					}

					var columnPath = RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)column);
					// Do not clear out if set to the main employee
					if (!coveredIndividualVm.Entity.GetIsDisabledField(columnPath))
						coveredIndividualVm.Entity.Set(columnPath, "");
				}
			}
		}

		private void CoveredIndividualRowCopy_Click(object sender, RoutedEventArgs e)
		{
			coveredIndividualRowCopy();
		}

		/// <summary>
		/// Rows are copied in grid order, not selection order, each as tab-separated values ending
		/// in a newline, with the first column skipped.
		/// </summary>
		private void coveredIndividualRowCopy()
		{
			var text = new StringBuilder();
			foreach (CoveredIndividualViewModel coveredIndividualVm in coveredIndividualsGrid.Items)
			{
				if (coveredIndividualsGrid.SelectedItems.Contains(coveredIndividualVm))
				{
					bool skipCell = false;
					foreach (GridViewColumn column in coveredIndividualsGrid.Columns)
					{
						if (!skipCell)
						{
							skipCell = true;
							continue;
						}

						var columnPath = RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)column);
						var value = coveredIndividualVm.Entity.Get(columnPath);
						if (value == null)
						{
							value = "";
						}
						text.Append(value);
						text.Append("\t");
					}
					text.Append("\n");
				}
			}

			Clipboard.SetDataObject(text.ToString());
		}

		private void CoveredIndividualRowPaste_Click(object sender, RoutedEventArgs e)
		{
			coveredIndividualRowPaste();
		}

		/// <summary>
		/// Only the first clipboard line is pasted, into the single selected row; a blank first
		/// line or a row marked DeleteAction cancels it.
		/// </summary>
		private void coveredIndividualRowPaste()
		{
			var lines = Clipboard.GetText().Replace("\r", "").Split("\n".ToCharArray()).ToList();
			if (lines.Count == 0)
				return;

			string data = lines[0];	// first line
			if (data.Trim() == "")
				return;

			var coveredIndividualVm = (CoveredIndividualViewModel)coveredIndividualsGrid.SelectedItem;
			if (coveredIndividualVm.Entity.AcdStatus == AcdStatus.DeleteAction)
			{
				return;
			}

			var parts = data.Split("\t".ToCharArray()).ToList();
			if (parts.Count == 0)
				return;

			int index = 0;
			var skipCell = false;
			foreach (GridViewColumn column in coveredIndividualsGrid.Columns)
			{
				if (!skipCell)
				{
					skipCell = true;
					continue;
				}

				if (index >= parts.Count)
				{
					return;
				}

				// The index advances even for disabled fields, so each value stays aligned with
				// its column.
				var columnPath = RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)column);
				// Do not clear out if set to the main employee
				if (!coveredIndividualVm.Entity.GetIsDisabledField(columnPath))
					coveredIndividualVm.Entity.Set(columnPath, parts[index]);
				index++;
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
		#endregion Edit context menu event handlers for employee row

		/// <summary>
		/// Selects the clicked row unless it is already among the selected rows, so a multi-row
		/// selection survives opening the menu.
		/// </summary>
		private void CoveredIndividualRowContextMenu_Opened(object sender, RoutedEventArgs e)
		{
			CoveredIndividualViewModel covInd = (CoveredIndividualViewModel)((RadRowItem)((GridViewCellBase)(GridViewCell)((RowNumberPresenter)((ContextMenu)sender).PlacementTarget).Parent).ParentRow).Item;
			if (!coveredIndividualsGrid.SelectedItems.Contains(covInd))
			{
				coveredIndividualsGrid.SelectedItem = covInd;
			}

			typedCoveredIndividual(covInd.CoveredIndividual);
			typedEmployee(WindowVm.SelectedEmployee.Employee);
		}

		private void CoveredIndividualColumnCut_Click(object sender, RoutedEventArgs e)
		{
			coveredIndividualColumnCut();
		}

		/// <summary>
		/// Copies the column, then blanks it on every row not flagged IsEmployee and not marked
		/// DeleteAction, validating each row and then the employee.
		/// </summary>
		private void coveredIndividualColumnCut()
		{
			coveredIndividualColumnCopy();

			string propertyPath = RadGridViewUtility.GetColumnPath(CoveredIndividualGridColumnManager.Selector.SelectedColumns[0]);

			var gridItems = ((CoveredIndividualGridColumnManager.Selector.SelectedColumns[0]).DataControl as RadGridView).Items;
			foreach (CoveredIndividualViewModel coveredIndividualVm in gridItems)
			{
				if (!((AcaSupport.F1095B.Y2022.CoveredIndividual)coveredIndividualVm.Entity).IsEmployee && coveredIndividualVm.Entity.AcdStatus != AcdStatus.DeleteAction)
				{
					coveredIndividualVm.Entity.Set(propertyPath, @"");
					ValidationManager.Instance.ValidateCoveredIndividualData(WindowVm.CompanyVm.Company, WindowVm.SelectedEmployee.Employee, coveredIndividualVm.CoveredIndividual);
				}
			}

			ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);
			EmployeeUiShared.ResetSelectedEmployeeHasCoveredIndividualErrors();
		}
		
		#endregion Edit menus

		/// <summary>
		/// Header clicks go to the column manager, which handles column selection.
		/// </summary>
		private void EmployeeHeader_Click(object sender, MouseButtonEventArgs e)
		{
			EmployeeGridColumnManager.OnColumnHeaderClick((GridViewHeaderCell)((Label)sender).Parent);
		}

		private void CoveredIndividualHeader_Click(object sender, MouseButtonEventArgs e)
		{
			CoveredIndividualGridColumnManager.OnColumnHeaderClick((GridViewHeaderCell)((Label)sender).Parent);
		}

		/// <summary>
		/// Mirrors employeesGrid_SelectedCellsChanged for the covered individuals grid, but the row
		/// being left is also validated along with its employee.
		/// </summary>
		private void CoveredIndividualsGrid_SelectedCellsChanged(object sender, GridViewSelectedCellsChangedEventArgs e)
		{
			if (CoveredIndividualGridColumnManager.Selector.IsSelectingColumn)
			{
				return;
			}

			if (m_isResettingSelectionUnit)
			{
				return;
			}

			if (m_isResettingSelectedCoveredIndividual)
			{
				return;
			}

			// Anytime we select a row, clear out any columns that might be selected.
			CoveredIndividualGridColumnManager.Selector.SelectedColumns.Clear();

			CoveredIndividualViewModel lastFocusedCoveredIndividual = null;
			CoveredIndividualViewModel focusedCoveredIndividual = null;

			if (e.RemovedCells.Count > 0 && e.RemovedCells[0] != null)
			{
				lastFocusedCoveredIndividual = (CoveredIndividualViewModel)e.RemovedCells[0].Item;
			}

			if (e.AddedCells.Count > 0)
			{
				focusedCoveredIndividual = (CoveredIndividualViewModel)e.AddedCells[0].Item;
			}

			// The row being left is syncretized and validated only when it is still listed,
			// differs from the row entered and was not just handled.
			if (lastFocusedCoveredIndividual != null && WindowVm.CoveredIndividuals.Contains(lastFocusedCoveredIndividual)
				&& focusedCoveredIndividual != lastFocusedCoveredIndividual
				&& lastFocusedCoveredIndividual != m_previouslySelectedCoveredIndividual)
			{
				EntityDefManager.Instance.RunSyncretizeHandlers(lastFocusedCoveredIndividual.CoveredIndividual);
				ValidationManager.Instance.ValidateCoveredIndividualData(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee, lastFocusedCoveredIndividual.CoveredIndividual);
				ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);
			}

			m_previouslySelectedCoveredIndividual = lastFocusedCoveredIndividual;
			m_isResettingSelectedCoveredIndividual = true;

			// As with employees, a changed grid mode nulls the selection first so the next
			// assignment differs from the current value.
			if (!setToRowSelectionMode2())
			{
				WindowVm.SelectedCoveredIndividual = null;
			}

			WindowVm.SelectedCoveredIndividual = focusedCoveredIndividual;
			m_isResettingSelectedCoveredIndividual = false;
		}

		/// <summary>
		/// Brings the covered individuals grid to Mixed unit with Extended mode, returning false
		/// when it had to change something; the reset flag hides the events that change raises.
		/// </summary>
		private bool setToRowSelectionMode2()
		{
			bool gridUnchanged = true;

			if (coveredIndividualsGrid.SelectionUnit != GridViewSelectionUnit.Mixed || coveredIndividualsGrid.SelectionMode != SelectionMode.Single)
			{
				m_isResettingSelectionUnit = true;
				coveredIndividualsGrid.SelectionUnit = GridViewSelectionUnit.Mixed;
				coveredIndividualsGrid.SelectionMode = SelectionMode.Extended;
				m_isResettingSelectionUnit = false;
				gridUnchanged = false;
			}

			return gridUnchanged;
		}

		/// <summary>
		/// Selects the column under the header if it is not already selected, then shows the
		/// select/deselect-all item only when the column holds booleans.
		/// </summary>
		private void CoveredIndividualColumnContextMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			var label = (Label)sender;
			GridViewBoundColumnBase column = ((GridViewHeaderCell)label.Parent).DataColumn;
			if (!CoveredIndividualGridColumnManager.Selector.SelectedColumns.Contains(column))
			{
				CoveredIndividualGridColumnManager.OnColumnHeaderClick((GridViewHeaderCell)label.Parent);
			}

			var miToggleSelect = (MenuItem)LogicalTreeHelper.FindLogicalNode((DependencyObject)label.ContextMenu, "coveredIndividualSelectDeselectMenuItem");

			// The value type is sampled from the first covered individual, so with no rows the
			// item is hidden.
			if (WindowVm.CoveredIndividuals.Count == 0)
			{
				miToggleSelect.Visibility = Visibility.Collapsed;
				return;
			}
			var path = RadGridViewUtility.GetColumnPath(column);
			var tempValue = WindowVm.CoveredIndividuals[0].Entity.Get(path);

			if (tempValue == null || tempValue.GetType() != typeof(System.Boolean))
			{
				miToggleSelect.Visibility = Visibility.Collapsed;
				return;
			}

			miToggleSelect.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// The four navigation handlers need a current selection and a non-empty list; they select
		/// a new row and scroll it into view.
		/// </summary>
		private void FirstEmployeeButton_Click(object sender, RoutedEventArgs e)
		{
			if (WindowVm.SelectedEmployee == null || WindowVm.Employees.Count == 0)
			{
				return;
			}

			WindowVm.SelectedEmployee = WindowVm.Employees[0];
			employeesGrid.ScrollIntoView(WindowVm.SelectedEmployee);
		}

		private void PrevEmployeeButton_Click(object sender, RoutedEventArgs e)
		{
			if (WindowVm.SelectedEmployee == null || WindowVm.Employees.Count == 0)
			{
				return;
			}

			int index = WindowVm.Employees.IndexOf(WindowVm.SelectedEmployee);
			// At the first row Previous does nothing; at the last row Next does nothing.
			if (index == 0)
			{
				return;
			}

			WindowVm.SelectedEmployee = WindowVm.Employees[index - 1];
			employeesGrid.ScrollIntoView(WindowVm.SelectedEmployee);
		}

		private void NextEmployeeButton_Click(object sender, RoutedEventArgs e)
		{
			if (WindowVm.SelectedEmployee == null || WindowVm.Employees.Count == 0)
			{
				return;
			}

			int index = WindowVm.Employees.IndexOf(WindowVm.SelectedEmployee);
			if (index == WindowVm.Employees.Count -1)
			{
				return;
			}

			WindowVm.SelectedEmployee = WindowVm.Employees[index + 1];
			employeesGrid.ScrollIntoView(WindowVm.SelectedEmployee);
		}

		private void LastEmployeeButton_Click(object sender, RoutedEventArgs e)
		{
			if (WindowVm.SelectedEmployee == null || WindowVm.Employees.Count == 0)
			{
				return;
			}

			WindowVm.SelectedEmployee = WindowVm.Employees[WindowVm.Employees.Count - 1];
			employeesGrid.ScrollIntoView(WindowVm.SelectedEmployee);
		}

		/// <summary>
		/// While Ctrl is held, every key except A, C, V, X and Z is marked handled so the grid does
		/// not act on it; those five are left for the menu shortcuts.
		/// </summary>
		private void grid_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			// When preview key down happens, the control modifier key (ctrl) is on, we need to
			// handle it for all the keys, except the "Select All" A, "Copy" C, "Paste" V, "Cut" X and "Undo" Z keys, 
			// which we use to handle keyboard shortcuts in the file menu.
			if ((Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.Control)
				return;

			var key = e.Key;
			switch (key)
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
		/// Rows marked DeleteAction cannot be edited; for the others the editor is set up by its
		/// type, and only one of the three helpers acts since each returns on a null control.
		/// </summary>
		private void grid_PreparingCellForEdit(object sender, GridViewPreparingCellForEditEventArgs e)
		{
			bool isErrorCell = false;

			var gridViewCell = e.EditingElement.ParentOfType<GridViewCell>();
			Brush cellBackground = gridViewCell != null ? gridViewCell.Background : null;

			if (gridViewCell != null && ((EntityViewModel) gridViewCell.DataContext).Entity.AcdStatus == AcdStatus.DeleteAction)
			{
				e.Cancel = true;
				gridViewCell.IsInEditMode = false;
				return;
			}
			
			// A cell counts as an error cell when its background is the very brush instance of one
			// of the two error resources.
			isErrorCell = cellBackground != null
					&& (ReferenceEquals(cellBackground, this.TryFindResource(@"ErrorBackgroundBrush"))
					|| ReferenceEquals(cellBackground, this.TryFindResource(@"HighlightedErrorBackgroundBrush")));

			e.EditingElement.SnapsToDevicePixels = true;

			_prepareCheckBoxCell(e, e.EditingElement as CheckBox, gridViewCell, isErrorCell);
			_prepareTextBoxCell(e, e.EditingElement as TextBox, gridViewCell, isErrorCell);
			_prepareComboBoxCell(e, e.EditingElement as ComboBox, gridViewCell, isErrorCell);
		}

		/// <summary>
		/// Sizes and binds the check box editor, toggles it on a click over it, and validates when
		/// it becomes checked.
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

			// Editing is kept only when the mouse is over the check box; otherwise the edit is
			// cancelled.
			bool isMouseOver = checkBox.GetIsMouseOverElement(new Thickness(0, 0, -.4, 0), null);

			// For error cells a Render-priority callback toggles the value if the click did not,
			// pushes the binding to the source and forces a property change notification with the
			// final value.
			if (isErrCell)
			{
				bool oldValue = checkBox.IsChecked.Value;
				this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render,
					new Action(() =>
					{
						if (isMouseOver && checkBox.IsChecked == oldValue)
						{
							checkBox.IsChecked = !checkBox.IsChecked;
							var be = checkBox.GetBindingExpression(CheckBox.IsCheckedProperty);
							if (be != null)
							{
								be.UpdateSource();
							}
						}
						((EntityViewModel)e.Row.DataContext).Entity.FireForcePropertyChanged(RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)parent.Column), checkBox.IsChecked);
					}));
			}

			if (!isMouseOver)
			{
				e.Cancel = true;
			}

			// for keyboard handling
			checkBox.KeyUp += delegate(object s, KeyEventArgs e2)
			{
				if (e2.Key == Key.D1 || e2.Key == Key.X)
				{
					checkBox.IsChecked = !checkBox.IsChecked;
				}
			};

			// Bind to the checkbox.
			checkBox.SetBinding(CheckBox.IsCheckedProperty,
				new System.Windows.Data.Binding(((MyGridViewCheckBoxColumn)e.Column).DataMemberBinding.Path.Path)
				{
					UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged
				});

			// Handle the checked event.
			checkBox.Checked +=
				delegate(object s2, RoutedEventArgs e2)
				{
					if (e.Column.DataControl == employeesGrid)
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
		/// Forces a property change notification for error cells, right-aligns columns formatted as
		/// 0.00 and validates the row's owner when the text box loses focus.
		/// </summary>
		private void _prepareTextBoxCell(GridViewPreparingCellForEditEventArgs e, TextBox textBox, GridViewCell parent, bool isErrCell)
		{
			if (textBox == null)
				return;

			textBox.DataContext = parent.DataContext;

			if (isErrCell)
			{
				((EntityViewModel)e.Row.DataContext).Entity.FireForcePropertyChanged(RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)parent.Column), textBox.Text);
			}

			textBox.Padding = new Thickness(1, 4, 0, 0);
			textBox.TextAlignment = ((GridViewBoundColumnBase)e.Column).DataFormatString == @"0.00" ? TextAlignment.Right : TextAlignment.Left;
			textBox.FontWeight = FontWeights.Normal;

			textBox.LostFocus +=
				delegate(object s2, RoutedEventArgs e2)
				{
					if (e.Column.DataControl == employeesGrid)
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
		/// Same setup as the text box, but validation runs on each selection change.
		/// </summary>
		private void _prepareComboBoxCell(GridViewPreparingCellForEditEventArgs e, ComboBox comboBox, GridViewCell parent, bool isErrCell)
		{
			if (comboBox == null)
				return;

			comboBox.DataContext = parent.DataContext;

			if (isErrCell)
			{
				((EntityViewModel)e.Row.DataContext).Entity.FireForcePropertyChanged(RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)parent.Column), comboBox.SelectedValue);
			}

			comboBox.Padding = new Thickness(8, 2, 0, 0);
			comboBox.FontWeight = FontWeights.Normal;
			comboBox.SelectionChanged +=
				delegate(object s2, SelectionChangedEventArgs e2)
				{
					if (e.Column.DataControl == employeesGrid)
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
		/// Validates the selected covered individual and then its employee; the employee's error
		/// flag is refreshed even when no covered individual is selected.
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

		/// <summary>
		/// Toggles the selected boolean employee column through the shared helper.
		/// </summary>
		private void EmployeeColumnSelectDeselectAll(object sender, RoutedEventArgs e)
		{
			EmployeeUiShared.SelectDeselectAll(RadGridViewUtility.GetColumnPath(EmployeeGridColumnManager.Selector.SelectedColumns[0]));
		}

		/// <summary>
		/// Sets every covered individual to the negation of the first row's value, e.g. a true
		/// first row makes all rows false; this assumes at least one row and a bool value.
		/// </summary>
		private void CoveredIndividualColumnSelectDeselectAll(object sender, RoutedEventArgs e)
		{
			string propertyPath = RadGridViewUtility.GetColumnPath(CoveredIndividualGridColumnManager.Selector.SelectedColumns[0]);
			var sample = WindowVm.CoveredIndividuals[0].Entity.Get(propertyPath);

			foreach (var coveredIndividual in WindowVm.CoveredIndividuals)
			{
				coveredIndividual.Entity.Set(propertyPath, !(bool)sample);
				ValidationManager.Instance.ValidateCoveredIndividualData(PreparerWindow.Instance.Vm.CompanyVm.Company, PreparerWindow.Instance.Vm.SelectedEmployee.Employee, coveredIndividual.CoveredIndividual);
			}

			validateSelectedEmployee();
			EmployeeUiShared.ResetSelectedEmployeeHasCoveredIndividualErrors();
		}

		/// <summary>
		/// Reformats the SSN on focus loss before validating, so validation sees the dashed form.
		/// </summary>
		private void SsnTextbox_LostFocus(object sender, RoutedEventArgs e)
		{
			var textBox = (TextBox)sender;
			textBox.Text = formatSsn(textBox.Text);
			validateSelectedEmployee();
		}

		private void validateSelectedEmployee()
		{
			if (WindowVm.SelectedEmployee == null)
			{
				return;
			}

			ValidationManager.Instance.ValidateEmployeeData(WindowVm.CompanyVm.Company, WindowVm.SelectedEmployee.Employee);
		}

		/// <summary>
		/// Nine digits, with dashes ignored, become 123-45-6789 form; anything else, such as 8
		/// digits or a dotted value, is returned untouched.
		/// </summary>
		private string formatSsn(string ssn)
		{
			string tempSsn = ssn.Trim().Replace("-", "");

			// Only format when correct number of digits are present.  Don't want inadvertant
			// period modification, which is treated different from a dash by the replace operation.
			if (!Regex.IsMatch(tempSsn, @"^[0-9]{9}$"))
			{
				return ssn;
			}

			tempSsn = tempSsn.Substring(0, 3) + "-" + tempSsn.Substring(3, 2) + "-" + tempSsn.Substring(5);

			return tempSsn;
		}

		private void EmpShareTextBox_LostFocus(object sender, RoutedEventArgs e)
		{
			var textBox = (TextBox)sender;
			textBox.Text = formatDollars(textBox.Text);
			validateSelectedEmployee();
		}

		/// <summary>
		/// Parses with the current culture and truncates toward zero to cents, e.g. 12.349 becomes
		/// 12.34 and 5.5 becomes 5.50; blank or unparsable text is returned trimmed.
		/// </summary>
		private string formatDollars(string text)
		{
			string amount = text.Trim();
			if (amount == "")
			{
				return amount;
			}

			decimal decimalValue = 0;
			// Only format when dollars can be parsed.
			if (!decimal.TryParse(amount, out decimalValue))
			{
				return amount;
			}

			decimalValue = Decimal.Truncate(decimalValue * 100) * (decimal).01;

			return decimalValue.ToString();
		}

		private void ZipCodeTextBox_LostFocus(object sender, RoutedEventArgs e)
		{
			var textBox = (TextBox)sender;
			textBox.Text = formatZipCode(textBox.Text);
			validateSelectedEmployee();
		}

		/// <summary>
		/// Five to nine digits, with dashes ignored, are accepted: five stay as-is and longer
		/// values get a dash after the fifth digit, e.g. 123456789 becomes 12345-6789.
		/// </summary>
		private string formatZipCode(string zipCode)
		{
			string tempZipCode = zipCode.Trim().Replace("-", "");

			// Only format when correct number of digits are present.  Don't want inadvertant
			// period modification, which is treated different from a dash by the replace operation.
			if (!Regex.IsMatch(tempZipCode, @"^[0-9]{5,9}$"))
			{
				return zipCode;
			}

			if (tempZipCode.Length == 5)
			{
				return tempZipCode;
			}

			tempZipCode = tempZipCode.Substring(0, 5) + "-" + tempZipCode.Substring(5);

			return tempZipCode;
		}

		/// <summary>
		/// Shows a cell's hover text only for errors whose step is at or before the current step;
		/// otherwise the tooltip is suppressed.
		/// </summary>
		private void CoveredIndividualsGrid_ToolTipOpening(object sender, ToolTipEventArgs e)
		{
			// CAREFUL: handled=true means it's done, don't show a tooltip control.
			e.Handled = true;

			var control = (FrameworkElement)sender;

			var gridCell = (GridViewCell) control.TemplatedParent;
			var context = (EntityViewModel)gridCell.DataContext;
			if (context == null)
			{
				// A single space keeps ToolTip non-null so WPF raises ToolTipOpening again next
				// time, while Handled stays true and nothing is shown.
				control.ToolTip = @" ";
				return;
			}

			var column = gridCell.DataColumn;
			var propertyPath = RadGridViewUtility.GetColumnPath(column);
			var error = context.ValidationErrors.FirstOrDefault(err => err.PropertyName == propertyPath && err.StepIndex <= PreparerWindow.Instance.Vm.CurrentStep.StepIndex);
			if (error == null)
			{
				control.ToolTip = @" ";
				return;
			}

			if (!string.IsNullOrEmpty(error.HoverText))
			{
				e.Handled = false;
				control.ToolTip = error.HoverText;
			}
		}

		/// <summary>
		/// On the row that stands for the employee, the identity fields SSN, date of birth and name
		/// parts cannot be edited here.
		/// </summary>
		private void coveredIndividualsGrid_BeginningEdit(object sender, GridViewBeginningEditRoutedEventArgs e)
		{
			// reset selected employee columns
			EmployeeGridColumnManager.Selector.SelectedColumns.Clear();

			var ciVm = (CoveredIndividualViewModel) ((FrameworkElement)e.Cell).DataContext;
			if (typedCoveredIndividual(ciVm.CoveredIndividual).IsEmployee)
			{
				var propertyPath = RadGridViewUtility.GetColumnPath(((GridViewCellBase)e.Cell).DataColumn);
				if (propertyPath == "Ssn" || propertyPath == "Dob" || propertyPath == "FirstName" || propertyPath == "MiddleName"
					|| propertyPath == "LastName" || propertyPath == "Suffix")
				{
					e.Cancel = true;
				}
			}
		}

		private void DefaultEmployeeTextbox_LostFocus(object sender, RoutedEventArgs e)
		{
			validateSelectedEmployee();
		}

		/// <summary>
		/// Ignored during programmatic employee changes, so rebinding the entry tab does not
		/// trigger validation.
		/// </summary>
		private void EmployeeControl_Revalidate(object sender, RoutedEventArgs e)
		{
			if (m_isResettingSelectedEmployee)
			{
				return;
			}
			validateSelectedEmployee();
		}

		private void EmployeeRowDeleteMultiple_Click(object sender, RoutedEventArgs e)
		{
			RemoveMultipleEmployees();
		}

		/// <summary>
		/// After the dialog, the grid's DataContext is cleared and restored so it rebinds to
		/// whatever the dialog changed.
		/// </summary>
		public void RemoveMultipleEmployees()
		{
			var dlg = new RemoveMultipleEmployeesWindow
			{
				Owner = PreparerWindow.Instance
			};
			dlg.ShowDialog(m_acaDoc.Company);

			object tempDataContext = employeesGrid.DataContext;
			employeesGrid.DataContext = null;
			employeesGrid.DataContext = tempDataContext;
		}

		public void RemoveMultipleCoveredIndividuals()
		{
			var dlg = new RemoveMultipleCoveredIndividualsWindow
			{
				Owner = PreparerWindow.Instance
			};
			dlg.ShowDialog(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);
			EmployeeUiShared.ResetCoveredIndividuals(false);
		}

		private void CoveredIndividualRowDeleteMultiple_Click(object sender, RoutedEventArgs e)
		{
			var dlg = new RemoveMultipleCoveredIndividualsWindow
			{
				Owner = PreparerWindow.Instance
			};
			dlg.ShowDialog(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);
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
		/// Adds the requested number of blank employees through addEmployee, which selects each in
		/// turn, then focuses SSN entry on the last one.
		/// </summary>
		public void AddMultipleEmployees()
		{
			int numberToAdd = 0;
			var dlg = new AddMultipleEmployeesWindow
			{
				Owner = PreparerWindow.Instance
			};
			if (!dlg.ShowDialog(ref numberToAdd))
			{
				return;
			}

			for (int i = 0; i < numberToAdd; i++)
			{
				var employeeVm = addEmployee();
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
		/// Selects a row by code with the reset flag raised, then restores the flag's earlier value
		/// so a call from inside another guarded section does not clear that section's guard.
		/// </summary>
		private void setSelectedEmployee(EmployeeViewModel employeeVm)
		{
			bool isResetting = m_isResettingSelectedEmployee;
			m_isResettingSelectedEmployee = true;
			employeesGrid.SelectedItem = employeeVm;
			WindowVm.SelectedEmployee = employeeVm;
			EmployeeUiShared.ResetCoveredIndividuals(false);
			m_isResettingSelectedEmployee = isResetting;
		}
	}
}
