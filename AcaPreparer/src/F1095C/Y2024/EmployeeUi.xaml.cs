/*
 * Code-behind for a WPF control that edits 2024 1095-C employees in two Telerik grids shown side
 * by side, plus a covered-individuals grid. Init must run first: it wires this control to the
 * shared window view model, fills the dropdown lists, shows optional columns only when some
 * employee has data for them, and wraps each company employee in a view model that feeds a shared
 * property-changed handler. Once both employee grids have loaded, their vertical scroll bars are
 * linked to each other and their row heights are made equal. Horizontal scrolling of the left grid
 * and the covered-individuals grid shows or hides splitter shadows. Cleanup reverses the event
 * subscriptions that Init made.
 */
using AcaPreparer.Y2024;
using AcaSupport;
using AcaSupport.F1095C.Y2024;
using AcaSupport.Prototypes;
using static AcaPreparer.PreparerWindow.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using Telerik.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;
using WpfCollectionSelectors.Support;
using AcaDoc = AcaSupport.AcaDoc;
using Company = AcaSupport.F1095C.Y2024.Company;
using CheckBox = System.Windows.Controls.CheckBox;
using ComboBox = System.Windows.Controls.ComboBox;
using Control = System.Windows.Controls.Control;
using Employee = AcaSupport.F1095C.Y2024.Employee;
using Page = System.Windows.Controls.Page;
using PreparerWindow = AcaPreparer.PreparerWindow;
using TabControl = System.Windows.Controls.TabControl;
using TextBox = System.Windows.Controls.TextBox;
using UserControl = System.Windows.Controls.UserControl;

namespace AcaPreparer.F1095C.Y2024
{
	/// <summary>
	/// Interaction logic for EmployeeUi.xaml
	/// </summary>
	public partial class EmployeeUi : UserControl, IProcessStepUiNew, IEmployeeEditor
	{
		/// <summary>
		/// Replaced with a new instance on each Init call and holds the dropdown lists that the
		/// bindings read.
		/// </summary>
		public ViewModel Vm { get; set; }
		/// <summary>
		/// Set by Init. Cleanup and rightGrid_Loaded dereference it, so Init must run before either
		/// of them.
		/// </summary>
		public PreparerWindow.ViewModel WindowVm { get; set; }

		private AcaSupport.F1095C.Y2024.Company GetCompany() { return (AcaSupport.F1095C.Y2024.Company)WindowVm.CompanyVm.Company; }
		/// <summary>
		/// A direct cast, so an employee of any other concrete type throws InvalidCastException
		/// here.
		/// </summary>
		private AcaSupport.F1095C.Y2024.Employee AsEmployee(AcaSupport.Prototypes.Employee employee) { return (AcaSupport.F1095C.Y2024.Employee)employee; }
		private AcaSupport.F1095C.Y2024.CoveredIndividual AsCoveredIndividual(AcaSupport.Prototypes.CoveredIndividual coveredIndividual) { return (AcaSupport.F1095C.Y2024.CoveredIndividual)coveredIndividual; }

		private List<EmployeeViewModel> m_selectedEmployees = new List<EmployeeViewModel>();

		/// <summary>
		/// A new GUID string is generated for each control instance when it is constructed.
		/// </summary>
		public string MyGuid = Guid.NewGuid().ToString();

		public EmployeeUi()
		{
			InitializeComponent();

			// These assignments must come after InitializeComponent, because the named grid fields
			// are null until it runs.
			EmployeeGridColumnManager.LeftGrid = leftGrid;
			EmployeeGridColumnManager.RightGrid = rightGrid;
			EmployeeGridColumnManager.CoveredIndividualsColumn = coveredIndividualsColumn;
			EmployeeGridColumnManager.CoveredIndividualsGrid = coveredIndividualsGrid;

			CoveredIndividualGridColumnManager.Grid = coveredIndividualsGrid;
			CoveredIndividualGridColumnManager.EmployeeLeftGrid = leftGrid;
			CoveredIndividualGridColumnManager.EmployeeRightGrid = rightGrid;

		}

		/// <summary>
		/// Runs through the same WindowVm.Employees collection that Init filled, so each
		/// PropertyChanged subscription is removed. Clearing DataContext detaches this control's
		/// bindings.
		/// </summary>
		public void Cleanup()
		{
			foreach (var empVm in WindowVm.Employees)
			{
				unsubscribeFromEvents(empVm);
			}

			WindowVm.SelectedEmployeeChanged -= WindowVm_SelectedEmployeeChanged;
			WindowVm.StateFilingsCheckChanged -= WindowVm_StateFilingsCheckChanged;

			DataContext = null;
		}

		private void leftGrid_Loaded(object sender, RoutedEventArgs e)
		{
			// The grid starts at its leftmost scroll position, so shadows start hidden;
			// leftGrid_HorizontalScrollBar_ValueChanged toggles them later.
			GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[leftGrid] = false;
			GridViewSplitterManager.FixHeaderRowColumnSplitters(leftGrid);
			GridViewSplitterManager.CollapseAllRowColumnSplitterShadows(leftGrid);

			// if the other grid is already loaded, attempt to hook up scrollbar scrolling events
			if (rightGrid.IsLoaded)
			{
				hookupLeftRightGridScrollbars();
			}

			IndeterminateLoadingWindow.HideLoading();
		}

		private void hookupLeftRightGridScrollbars()
		{
			// Scroll bars are found by their template part names. Only the left grid's horizontal
			// bar is watched, since only the left grid shows shadows in this pair.
			ScrollBar leftVerticalScrollBar = leftGrid.ChildrenOfType<ScrollBar>().Where(b => b.Name == "PART_VerticalScrollBar").FirstOrDefault() as ScrollBar;
			if (leftVerticalScrollBar != null) { leftVerticalScrollBar.ValueChanged += leftGrid_VerticalScrollBar_ValueChanged; }
			ScrollBar rightVerticalScrollBar = rightGrid.ChildrenOfType<ScrollBar>().Where(b => b.Name == "PART_VerticalScrollBar").FirstOrDefault() as ScrollBar;
			if (rightVerticalScrollBar != null) { rightVerticalScrollBar.ValueChanged += rightGrid_VerticalScrollBar_ValueChanged; }
			ScrollBar leftHorizontalScrollBar = leftGrid.ChildrenOfType<ScrollBar>().Where(b => b.Name == "PART_HorizontalScrollBar").FirstOrDefault() as ScrollBar;
			if (leftHorizontalScrollBar != null) { leftHorizontalScrollBar.ValueChanged += leftGrid_HorizontalScrollBar_ValueChanged; }

			// set row heights to max of both grids
			try
			{
				// Max throws InvalidOperationException when a grid has no realized rows; the empty
				// catch swallows it and leaves row heights as they are.
				double leftMax = leftGrid.ChildrenOfType<GridViewRow>().Max(x => x.ActualHeight);
				double rightMax = rightGrid.ChildrenOfType<GridViewRow>().Max(x => x.ActualHeight);
				// For example, a left max of 24 and a right max of 30 give 30 to both grids, so
				// the rows line up across them.
				double max = leftMax >= rightMax ? leftMax : rightMax;
				rightGrid.RowHeight = max;
				leftGrid.RowHeight = max;
			}
			catch { }

			Logger.Log("Initializing view mode...");
			StepMode = StepModes.ContactInfo;
		}

		#region EmployeeGrid

		private bool hasLoaded = false;
		private void coveredIndividualsGrid_Loaded(object sender, RoutedEventArgs e)
		{
			// The shadow reset runs only on the first load. Later Loaded events, for example when
			// the tab is shown again, keep whatever shadow state scrolling has set.
			if (!hasLoaded)
			{
				GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[coveredIndividualsGrid] = false;
				GridViewSplitterManager.CollapseAllRowColumnSplitterShadows(coveredIndividualsGrid);
			}

			GridViewSplitterManager.FixHeaderRowColumnSplitters(coveredIndividualsGrid);

			// Shadows are collapsed when the grid has no entry in the map or its entry is false.
			if (!GridViewSplitterManager.AreSplitterShadowsVisibleForGrid.ContainsKey(coveredIndividualsGrid) || !GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[coveredIndividualsGrid])
			{
				GridViewSplitterManager.CollapseRowColumnSplitterShadows(coveredIndividualsGrid, null, true);
			}

			hasLoaded = true;
		}

		private void coveredIndividualsTab_Selected(object sender, RoutedEventArgs e)
		{
			// The work is queued at Render priority so the grid can build its visual tree before
			// the code searches it for scroll bars.
			coveredIndividualsGrid.Dispatcher.BeginInvoke(new Action(() =>
			{
				if (coveredIndividualsGrid.IsLoaded)
				{
					hookupCoveredIndividualsGridScrollbars();

					if (!hookedUpCoveredIndividualsGridScrollBars)
					{
						// hook up a listener to the scrollviewer since if the tab is selected before the grid loads and fully generates its columns, then the below hookup can fail
						// once scrollviewer measures to show horizontal scroll bar, try to hookup the grid's scrollbars
						ScrollViewer coveredIndividualsGridScrollViewer = coveredIndividualsGrid.ChildrenOfType<ScrollViewer>().FirstOrDefault();
						if (coveredIndividualsGridScrollViewer != null)
						{
							coveredIndividualsGridScrollViewer.ScrollChanged += coveredIndividualsGrid_ScrollViewer_ScrollChanged;
						}
					}
				}
			}), DispatcherPriority.Render);
		}

		private void coveredIndividualsGrid_ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
		{
			// Once a hookup has succeeded, the handler removes itself on its next call. Until
			// then, each scroll change that shows a horizontal bar retries the hookup.
			ScrollViewer scrollViewer = sender as ScrollViewer;
			if (scrollViewer == null) { return; }

			if (hookedUpCoveredIndividualsGridScrollBars) { scrollViewer.ScrollChanged -= coveredIndividualsGrid_ScrollViewer_ScrollChanged; }

			if (scrollViewer.ComputedHorizontalScrollBarVisibility == Visibility.Visible)
			{
				hookupCoveredIndividualsGridScrollbars();
			}
		}

		bool hookedUpCoveredIndividualsGridScrollBars = false;
		/// <summary>
		/// The flag is set only when the horizontal bar is found, which lets callers tell whether
		/// they need to retry.
		/// </summary>
		private void hookupCoveredIndividualsGridScrollbars()
		{
			ScrollBar coveredIndividualsGridHorizontalScrollBar = coveredIndividualsGrid.ChildrenOfType<ScrollBar>().Where(b => b.Name == "PART_HorizontalScrollBar").FirstOrDefault() as ScrollBar;
			if (coveredIndividualsGridHorizontalScrollBar != null)
			{
				coveredIndividualsGridHorizontalScrollBar.ValueChanged += coveredIndividualsGrid_HorizontalScrollBar_ValueChanged;
				hookedUpCoveredIndividualsGridScrollBars = true;
			}
		}

		private void leftGrid_VerticalScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			// The two vertical handlers feed each other, but a ScrollBar raises ValueChanged only
			// when its value actually changes, so the echo stops once both offsets match.
			var rightScroller = rightGrid.ChildrenOfType<GridViewScrollViewer>().FirstOrDefault() as ScrollViewer;
			rightScroller.ScrollToVerticalOffset(e.NewValue);
		}

		private void rightGrid_VerticalScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			var leftScroller = leftGrid.ChildrenOfType<GridViewScrollViewer>().FirstOrDefault() as ScrollViewer;
			leftScroller.ScrollToVerticalOffset(e.NewValue);
		}

		bool leftGridScrollAtLeftmost = true;
		/// <summary>
		/// Crossing 1 pixel flips the state, and the flag makes the manager calls happen only on a
		/// crossing. Going from 0 to 5 shows the shadows once, 5 to 40 does nothing, and 40 to 0.5
		/// hides them again.
		/// </summary>
		private void leftGrid_HorizontalScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			if (e.NewValue <= 1 && !leftGridScrollAtLeftmost)
			{
				GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[leftGrid] = false;
				GridViewSplitterManager.CollapseAllRowColumnSplitterShadows(leftGrid);
				leftGridScrollAtLeftmost = true;
			}
			else if (e.NewValue > 1 && leftGridScrollAtLeftmost)
			{
				GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[leftGrid] = true;
				GridViewSplitterManager.ShowAllRowColumnSplitterShadows(leftGrid);
				leftGridScrollAtLeftmost = false;
			}
		}

		bool coveredIndividualsGridScrollAtLeftmost = true;
		/// <summary>
		/// Same threshold and toggle logic as the left grid, applied to the covered-individuals
		/// grid's own flag and map entry.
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

		#endregion

		#region Employee Search

		Dictionary<string, bool> m_employeeSortDirections = new Dictionary<string, bool>();
		private FindDialog m_findDialog = null;
		private GridViewBoundColumnBase m_lastSearchColumn;
		private Entity m_lastFoundEntity;

		#endregion

		private void RemoveEmployeeMenuItem_Click(object sender, RoutedEventArgs e)
		{
		}

		private void AddEmployeeMenuItem_Click(object sender, RoutedEventArgs e)
		{
		}

		private void rightGrid_Loaded(object sender, RoutedEventArgs e)
		{
			if (leftGrid.IsLoaded)
			{
				hookupLeftRightGridScrollbars();
			}

			// Selects the first employee only when the list is not empty.
			if (WindowVm.Employees.Count > 0)
				setSelectedEmployee(WindowVm.Employees[0]);
		}

		private bool m_isResettingSelectionUnit = false;

		private static bool m_isResettingSelectedEmployee = false;
		private AcaDoc m_acaDoc;
		private EmployeeViewModel m_previouslySelectedEmployee;
		private StepModes m_stepMode;
		private bool m_isResettingSelectedCoveredIndividual;
		private CoveredIndividualViewModel m_previouslySelectedCoveredIndividual;
		private bool m_isLeftGridInEditMode;

		public void Init(AcaSupport.AcaDoc acaDoc, PreparerWindow.ViewModel windowVm)
		{
			// WindowVm is assigned before loadLists, which passes it to
			// Vm.LoadDestinationStatesValues.
			WindowVm = windowVm;
			WindowVm.IsSideBarCollapsed = false;
			WindowVm.IsMetaEditEnabled = false;
			WindowVm.IsColumnSelected = false;

			WindowVm.SelectedEmployeeChanged += WindowVm_SelectedEmployeeChanged;
			WindowVm.StateFilingsCheckChanged += WindowVm_StateFilingsCheckChanged;

			Vm = new ViewModel();
			DataContext = this;
			// m_acaDoc must be set before loadLists, which reads m_acaDoc.Company.
			m_acaDoc = acaDoc;

			Logger.Log("Loading lists...");
			loadLists();

			Logger.Log("Preparing employees...");
			var employees = WindowVm.CompanyVm.Company.Employees;

			// The column appears only if at least one employee has a non-empty SortBy value. The
			// group label and textbox follow the column's visibility.
			sortByColumn.IsVisible = employees.Any(e => !string.IsNullOrEmpty(e.Get<string>("SortBy")));
			groupIdLabel.Visibility = sortByColumn.IsVisible ? Visibility.Visible : Visibility.Collapsed;
			groupIdTextbox.Visibility = sortByColumn.IsVisible ? Visibility.Visible : Visibility.Collapsed;
			employeeIdColumn.IsVisible = employees.Any(e => !string.IsNullOrEmpty(e.Get<string>("EmployeeId")));
			employeeIdLabel.Visibility = employeeIdColumn.IsVisible ? Visibility.Visible : Visibility.Collapsed;
			employeeIdTextbox.Visibility = employeeIdColumn.IsVisible ? Visibility.Visible : Visibility.Collapsed;

			var selfInsured = WindowVm.CompanyVm.Company.Get<bool?>("IsSelfInsuredEmployer");
			// A null setting counts as not self-insured.
			selfInsuredColumn.IsVisible = selfInsured != null && selfInsured == true;
			selfInsuredCheckBox.Visibility = selfInsuredColumn.IsVisible ? Visibility.Visible : Visibility.Collapsed;

			// Fresh collections replace the old ones, so Cleanup later unsubscribes exactly the
			// view models created in this loop.
			WindowVm.Employees = new ObservableCollection<EmployeeViewModel>();
			WindowVm.CoveredIndividuals = new ObservableCollection<CoveredIndividualViewModel>();

			foreach (var employee in employees)
			{
				// Both counts start at the employee's current number of covered individuals, and
				// HaveCoveredIndividualsChanged is reset to false for each loaded employee.
				var employeeVm = new EmployeeViewModel()
				{
					Employee = employee,
					ValidationErrors = employee.PropertyValidationErrors,
					HighlightedProperties = new ObservableCollection<string>(),
					CoveredIndividualCount = employee.CoveredIndividuals.Count,
					CoveredIndividualOriginalCount = employee.CoveredIndividuals.Count,
				};
				employeeVm.Employee.HaveCoveredIndividualsChanged = false;

				WindowVm.Employees.Add(employeeVm);
				subscribeToEvents(employeeVm);
			}

			if (employees.Count > 0)
			{
				setSelectedEmployee(WindowVm.Employees[0]);

				// The covered individuals are reset only when at least one employee exists.
				EmployeeUiShared.ResetCoveredIndividuals();
			}

			System.Windows.Threading.DispatcherTimer timer = new System.Windows.Threading.DispatcherTimer();
			// TimeSpan(100) is 100 ticks, which is 10 microseconds. The tick therefore runs as
			// soon as the dispatcher gets to it after Init returns.
			timer.Interval = new TimeSpan(100);
			timer.IsEnabled = false;

			timer.Tick += (s, e) =>
			{
				// The timer is stopped first so the dialog appears at most once.
				timer.Stop();

				// The prompt is shown only if some employee is not self-insured and has at least
				// one covered individual whose AcdStatus is not EXCLUDE.
				if (WindowVm.Employees.Any(emp => !AsEmployee(emp.Employee).IsEmployerSponsoredSelfInsured && emp.Employee.CoveredIndividuals.Any(ci => ci.AcdStatus != AcdStatus.EXCLUDE)))
				{
					var result = new CoveredIndividualRejectionAlertWindow2() { Owner = PreparerWindow.Instance }.ShowDialog();

					// ShowDialog returns bool?. Only true applies the change; false or null leaves
					// every employee unchanged.
					if (result.HasValue && result.Value)
					{
						foreach (var emp in WindowVm.Employees)
						{
							// Every employee with a non-excluded covered individual is marked
							// self-insured, including one that already was, and is then
							// revalidated against the company.
							if (emp.Employee.CoveredIndividuals.Any(ci => ci.AcdStatus != AcdStatus.EXCLUDE))
							{
								AsEmployee(emp.Employee).IsEmployerSponsoredSelfInsured = true;
								EmployeeUiShared.ApplySpecialCoveredIndividualBehavior(emp, true);
								ValidationManager.Instance.ValidateEmployeeData(WindowVm.CompanyVm.Company, emp.Employee);
							}
						}

						EmployeeUiShared.ResetCoveredIndividuals();
					}

				}
			};

			timer.Start();


		}

		public void InitUpdate(AcaDoc acaDoc, PreparerWindow.ViewModel windowVm)
		{
		}

		private void WindowVm_SelectedEmployeeChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Refreshes the destination-states control for the newly selected employee.
			updateEmployeeEntryDestinationStatesControl();
		}

		private void WindowVm_StateFilingsCheckChanged(object sender, RoutedPropertyChangedEventArgs<bool?> e)
		{
			Vm.LoadDestinationStatesValues(WindowVm);
		}

		/// <summary>
		/// Only the offer-of-coverage codes come from the company-specific ListManager, after
		/// CalculateLists runs. The other lists are global. A missing key throws
		/// KeyNotFoundException.
		/// </summary>
		private void loadLists()
		{
			ListManager.Instance.CalculateLists(m_acaDoc.Company, true);

			Vm.OfferOfCoverageCodes = createDropdownListWithEmptySelection(ListManager.Instance.Lists["OfferOfCoverageCodes"]);
			Vm.SafeHarborCodes = createDropdownListWithEmptySelection(GlobalListManager.Instance.Lists["EmployeeSafeHarborCodes"]);
			Vm.CountryCodes = createDropdownListWithEmptySelection(GlobalListManager.Instance.Lists["CountryCodes"]);
			Vm.States = createDropdownListWithEmptySelection(GlobalListManager.Instance.Lists["States"]);
			Vm.MonthNumbers = createDropdownListWithEmptySelection(GlobalListManager.Instance.Lists["MonthNumbers"]);

			Vm.LoadDestinationStatesValues(WindowVm);
		}

		/// <summary>
		/// Puts an empty string at the front so a dropdown can show no selection. For example,
		/// ["X","Y"] becomes ["","X","Y"]. The source collection is not modified.
		/// </summary>
		private ObservableCollection<string> createDropdownListWithEmptySelection(ObservableCollection<string> items)
		{
			var empty = new List<string>() { "" };

			empty.AddRange(items);

			return new ObservableCollection<string>(empty);
		}

		/// <summary>
		/// Must use the same handler as unsubscribeFromEvents so that the -= in Cleanup actually
		/// removes it.
		/// </summary>
		private void subscribeToEvents(EmployeeViewModel employeeVm)
		{
			employeeVm.Employee.PropertyChanged += EmployeeUiShared.OnPropertyChanged;
		}

		private void unsubscribeFromEvents(EmployeeViewModel employeeVm)
		{
			employeeVm.Employee.PropertyChanged -= EmployeeUiShared.OnPropertyChanged;
		}

		#region IProcessStepUi Interface

		/// <summary>
		/// Gives the process-step interface this control itself.
		/// </summary>
		public System.Windows.Controls.UserControl Control { get { return this; } }

		#endregion

	}
}
