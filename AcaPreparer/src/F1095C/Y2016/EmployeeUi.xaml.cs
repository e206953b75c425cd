/*
 * Edits a company's employees and their covered individuals in a WPF control that pairs a left and
 * a right employee grid, kept scrolling together, with a covered individuals grid and an entry
 * form tab. Init wraps each company employee in an EmployeeViewModel held in WindowVm.Employees,
 * and sorting and removal keep that list aligned with Company.Employees. Grid edits, clipboard
 * commands, find and replace, sorting and CSV import write through EmployeeUiShared or Entity.Set,
 * and most then run syncretize handlers and ValidationManager checks. The flags
 * m_isResettingSelectedEmployee and m_isResettingSelectionUnit make the selection and tab handlers
 * ignore changes this code makes itself.
 */
using AcaPreparer.Y2016;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using Microsoft.Win32;
using Telerik.Windows.Controls.Input;
using AcaSupport;
using System.Windows.Threading;
using AcaSupport.F1095C.Y2016;
using Page = AcaSupport.F1095C.Y2016.Page;
using Employee = AcaSupport.F1095C.Y2016.Employee;
using Company = AcaSupport.F1095C.Y2016.Company;
using CoveredIndividual = AcaSupport.F1095C.Y2016.CoveredIndividual;
using GridViewColumn = Telerik.Windows.Controls.GridViewColumn;
using AcaSupport.Prototypes;
using System.Windows.Media;
using System.Windows.Input;
using AcaPreparer.F1095C.Y2023;

namespace AcaPreparer.F1095C.Y2016
{
	using static PreparerWindow.ViewModel;

	public partial class EmployeeUi : UserControl, IProcessStepUiNew, IEmployeeEditor
	{
		/// <summary>
		/// Document handed to Init; its Company feeds list calculation and much of the validation,
		/// alongside WindowVm.CompanyVm.Company.
		/// </summary>
		private AcaDoc m_acaDoc;
		/// <summary>
		/// Set after the first Loaded event of the covered individuals grid, so the initial hiding
		/// of its splitter shadows happens once even though Loaded fires again whenever the tab is
		/// shown.
		/// </summary>
		private bool hasLoaded;
		/// <summary>
		/// Becomes true once a horizontal scrollbar handler has been attached to the covered
		/// individuals grid; the ScrollChanged handler detaches itself when it sees this true.
		/// </summary>
		private bool hookedUpCoveredIndividualsGridScrollBars;
		/// <summary>
		/// The initializer sets the field without running the StepMode setter, so no highlights
		/// exist until hookupLeftRightGridScrollbars assigns StepMode once both employee grids are
		/// loaded.
		/// </summary>
		private StepModes m_stepMode = StepModes.ContactInfo;
		private List<EmployeeViewModel> m_selectedEmployees = new List<EmployeeViewModel>();

		/// <summary>
		/// True while setToRowSelectionMode or setToRowSelectionMode2 changes a grid's
		/// SelectionUnit or SelectionMode; the SelectedCellsChanged handlers raised by that change
		/// return at once.
		/// </summary>
		private bool m_isResettingSelectionUnit;

		// We need this variable to be static because the the SelectedItem index in MyGrid will be null
		// after going from a worksheet to another EmployeeUi and calling SelectedItem.
		private static bool m_isResettingSelectedEmployee;

		/// <summary>
		/// These helpers cast the shared prototype objects to this form year's concrete types; an
		/// object of another type throws InvalidCastException instead of yielding null.
		/// </summary>
		private Company company() { return (Company)WindowVm.CompanyVm.Company; }
		private Employee employee(AcaSupport.Prototypes.Employee employee) { return (Employee)employee; }
		private CoveredIndividual coveredIndividual(AcaSupport.Prototypes.CoveredIndividual coveredIndividual) { return (CoveredIndividual)coveredIndividual; }

		/// <summary>
		/// A new id for each instance of the control, written to the log on each employee grid
		/// selection change so log lines can be told apart between instances.
		/// </summary>
		public string MyGuid = Guid.NewGuid().ToString();

		public PreparerWindow.ViewModel WindowVm { get; set; }
		/// <summary>
		/// Holds the dropdown source lists; Init creates it before setting DataContext and before
		/// loadLists fills it.
		/// </summary>
		public EmployeeUi.ViewModel Vm { get; set; }

		/// <summary>
		/// Dependency object whose list properties back the dropdowns; all of them stay null until
		/// something assigns them, which loadLists does for most.
		/// </summary>
		public class ViewModel : DependencyObject
		{
			public static DependencyProperty StatesProperty = DependencyProperty.Register("States", typeof(ObservableCollection<string>), typeof(EmployeeUi.ViewModel), null, null);
			public static DependencyProperty CountryCodesProperty = DependencyProperty.Register("CountryCodes", typeof(ObservableCollection<string>), typeof(EmployeeUi.ViewModel), null, null);
			public static DependencyProperty OfferOfCoverageCodesProperty = DependencyProperty.Register("OfferOfCoverageCodes", typeof(ObservableCollection<string>), typeof(EmployeeUi.ViewModel), null, null);
			public static readonly DependencyProperty SafeHarborCodesProperty = DependencyProperty.Register("SafeHarborCodes", typeof(ObservableCollection<string>), typeof(ViewModel));
			public static readonly DependencyProperty MonthsProperty = DependencyProperty.Register("Months", typeof(ObservableCollection<string>), typeof(ViewModel));
			public static readonly DependencyProperty MonthNumbersProperty = DependencyProperty.Register("MonthNumbers", typeof(ObservableCollection<string>), typeof(ViewModel));

			public ObservableCollection<string> States
			{
				get { return (ObservableCollection<string>)GetValue(StatesProperty); }
				set { SetValue(StatesProperty, value); }
			}

			public ObservableCollection<string> CountryCodes
			{
				get { return (ObservableCollection<string>)GetValue(CountryCodesProperty); }
				set { SetValue(CountryCodesProperty, value); }
			}

			public ObservableCollection<string> OfferOfCoverageCodes
			{
				get { return (ObservableCollection<string>)GetValue(OfferOfCoverageCodesProperty); }
				set { SetValue(OfferOfCoverageCodesProperty, value); }
			}

			public ObservableCollection<string> SafeHarborCodes
			{
				get { return (ObservableCollection<string>)GetValue(SafeHarborCodesProperty); }
				set { SetValue(SafeHarborCodesProperty, value); }
			}

			public ObservableCollection<string> Months
			{
				get { return (ObservableCollection<string>)GetValue(MonthsProperty); }
				set { SetValue(MonthsProperty, value); }
			}

			public ObservableCollection<string> MonthNumbers
			{
				get { return (ObservableCollection<string>)GetValue(MonthNumbersProperty); }
				set { SetValue(MonthNumbersProperty, value); }
			}
		}

		/// <summary>
		/// The two column managers receive this control's grids here, so header clicks, column
		/// selection and edit menus act on these instances; InitializeComponent must run first
		/// because it creates the named grid fields.
		/// </summary>
		public EmployeeUi()
		{
			InitializeComponent();

			EmployeeGridColumnManager.LeftGrid = leftGrid;
			EmployeeGridColumnManager.RightGrid = rightGrid;
			EmployeeGridColumnManager.CoveredIndividualsColumn = coveredIndividualsColumn;
			EmployeeGridColumnManager.CoveredIndividualsGrid = coveredIndividualsGrid;

			CoveredIndividualGridColumnManager.Grid = coveredIndividualsGrid;
			CoveredIndividualGridColumnManager.EmployeeLeftGrid = leftGrid;
			CoveredIndividualGridColumnManager.EmployeeRightGrid = rightGrid;
		}

		/// <summary>
		/// Detaches this control from every employee currently in WindowVm.Employees, so it must
		/// run while that collection still holds the employees Init subscribed to; clearing
		/// DataContext then drops the bindings.
		/// </summary>
		public void Cleanup()
		{
			foreach (EmployeeViewModel emp in WindowVm.Employees)
				unsubscribeFromEvents(emp);

			DataContext = null;
		}

		/// <summary>
		/// Whichever of the two employee grids finishes loading second triggers the scrollbar
		/// hookup, because each Loaded handler checks that the other grid is already loaded; the
		/// left grid starts with its splitter shadows hidden.
		/// </summary>
		private void leftGrid_Loaded(object sender, RoutedEventArgs e)
		{
			GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[leftGrid] = false;
			GridViewSplitterManager.FixHeaderRowColumnSplitters(leftGrid);
			GridViewSplitterManager.CollapseAllRowColumnSplitterShadows(leftGrid);

			if (rightGrid.IsLoaded)
				hookupLeftRightGridScrollbars();

			// Loading of the employee view ends here, so the indeterminate loading window is
			// dismissed.
			IndeterminateLoadingWindow.HideLoading();
		}
		/// <summary>
		/// Looks up the named template parts of each grid's ScrollBar; both vertical bars mirror
		/// each other's offset, and only the left grid's horizontal bar drives its splitter
		/// shadows. A part that is not found is skipped.
		/// </summary>
		private void hookupLeftRightGridScrollbars()
		{
			var leftVScroll = leftGrid.ChildrenOfType<ScrollBar>().Where(b => b.Name == "PART_VerticalScrollBar").FirstOrDefault();
			if (leftVScroll != null)
				leftVScroll.ValueChanged += new RoutedPropertyChangedEventHandler<double>(leftGrid_VerticalScrollBar_ValueChanged);

			var rightVScroll = rightGrid.ChildrenOfType<ScrollBar>().Where(b => b.Name == "PART_VerticalScrollBar").FirstOrDefault();
			if (rightVScroll != null)
				rightVScroll.ValueChanged += new RoutedPropertyChangedEventHandler<double>(rightGrid_VerticalScrollBar_ValueChanged);

			var leftHScroll = leftGrid.ChildrenOfType<ScrollBar>().Where(b => b.Name == "PART_HorizontalScrollBar").FirstOrDefault();
			if (leftHScroll != null)
				leftHScroll.ValueChanged += new RoutedPropertyChangedEventHandler<double>(leftGrid_HorizontalScrollBar_ValueChanged);

			// Max over an empty sequence throws InvalidOperationException, so when no rows are
			// realized the catch leaves both row heights unchanged.
			try { // For some reason sometimes it crashes here.
				var leftRowHeight = leftGrid.ChildrenOfType<GridViewRow>().Max(x => x.ActualHeight);
				var rightRowHeight = rightGrid.ChildrenOfType<GridViewRow>().Max(x => x.ActualHeight);
				// The taller realized row wins so paired rows line up across the split, e.g. left
				// 22 and right 26 give both grids a RowHeight of 26.
				var height = leftRowHeight >= rightRowHeight ? leftRowHeight : rightRowHeight;
				rightGrid.RowHeight = height;
				leftGrid.RowHeight = height;
			}
			catch {
			}

			// StepMode is set here, after both grids are loaded, because its setter reads the
			// columns of both grids to build the highlight list.
			Logger.Log("Initializing view mode...");
			// Init to step mode
			StepMode = StepModes.ContactInfo;
		}
		/// <summary>
		/// On the first load the grid is registered with hidden shadows; on later loads the row
		/// shadows are collapsed again unless the grid was scrolled right and its shadows are
		/// marked visible.
		/// </summary>
		private void coveredIndividualsGrid_Loaded(object sender, RoutedEventArgs e)
		{
			if (!hasLoaded)
			{
				GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[coveredIndividualsGrid] = false;
				GridViewSplitterManager.CollapseAllRowColumnSplitterShadows(coveredIndividualsGrid);
			}
			GridViewSplitterManager.FixHeaderRowColumnSplitters(coveredIndividualsGrid);
			// ContainsKey guards the dictionary lookup in case the grid was never registered.
			if (!GridViewSplitterManager.AreSplitterShadowsVisibleForGrid.ContainsKey(coveredIndividualsGrid) || !GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[coveredIndividualsGrid])
				GridViewSplitterManager.CollapseRowColumnSplitterShadows(coveredIndividualsGrid);
			hasLoaded = true;
		}
		/// <summary>
		/// Deferred to Render priority so the grid's template and scrollbars exist after the tab
		/// switch; if no horizontal scrollbar was found yet, a ScrollChanged handler retries the
		/// hookup once the bar becomes visible.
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
								scrollViewer.ScrollChanged += new ScrollChangedEventHandler(coveredIndividualsGrid_ScrollViewer_ScrollChanged);
						}
					}
				}), System.Windows.Threading.DispatcherPriority.Render);
		}
		/// <summary>
		/// Retries the horizontal scrollbar hookup when the bar becomes visible, and unsubscribes
		/// itself once a previous attempt succeeded.
		/// </summary>
		private void coveredIndividualsGrid_ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
		{
			var scrollViewer = sender as ScrollViewer;
			if (scrollViewer == null) return;
			if (hookedUpCoveredIndividualsGridScrollBars)
				scrollViewer.ScrollChanged -= coveredIndividualsGrid_ScrollViewer_ScrollChanged;
			if (scrollViewer.ComputedHorizontalScrollBarVisibility == Visibility.Visible)
			{
				hookupCoveredIndividualsGridScrollbars();
			}
		}
		/// <summary>
		/// The hooked flag is set only when the scrollbar part is found, which lets the
		/// ScrollChanged path keep retrying until then.
		/// </summary>
		private void hookupCoveredIndividualsGridScrollbars()
		{
			var hScroll = coveredIndividualsGrid.ChildrenOfType<ScrollBar>().Where(b => b.Name == "PART_HorizontalScrollBar").FirstOrDefault();
			if (hScroll != null)
			{
				hScroll.ValueChanged += new RoutedPropertyChangedEventHandler<double>(coveredIndividualsGrid_HorizontalScrollBar_ValueChanged);
				hookedUpCoveredIndividualsGridScrollBars = true;
			}
		}

		/// <summary>
		/// Copies the new vertical offset to the other grid's scroll viewer; the right handler does
		/// the reverse, so scrolling either grid keeps the rows of both aligned.
		/// </summary>
		private void leftGrid_VerticalScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			rightGrid.ChildrenOfType<GridViewScrollViewer>().FirstOrDefault().ScrollToVerticalOffset(e.NewValue);
		}
		private void rightGrid_VerticalScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			leftGrid.ChildrenOfType<GridViewScrollViewer>().FirstOrDefault().ScrollToVerticalOffset(e.NewValue);
		}

		/// <summary>
		/// Tracks which side of the one-pixel threshold the left grid was last on, so shadows
		/// change only when the offset crosses it: 0 to 5 shows them, 5 to 20 does nothing, 20 to
		/// 0.5 hides them.
		/// </summary>
		private bool leftGridScrollAtLeftmost = true;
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

		/// <summary>
		/// Same threshold tracking as for the left grid, applied to the covered individuals grid.
		/// </summary>
		private bool coveredIndividualsGridScrollAtLeftmost = true;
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
		/// Maps a property path to the direction of its last sort, true meaning ascending; sort
		/// flips the stored value on each request.
		/// </summary>
		private Dictionary<string, bool> m_employeeSortDirections = new Dictionary<string, bool>();
		/// <summary>
		/// Besides the scrollbar hookup, selects the first employee when there is one, which also
		/// refreshes the covered individuals through setSelectedEmployee.
		/// </summary>
		private void rightGrid_Loaded(object sender, RoutedEventArgs e)
		{
			if (leftGrid.IsLoaded)
				hookupLeftRightGridScrollbars();

			if (WindowVm.Employees.Count > 0)
				setSelectedEmployee(WindowVm.Employees[0]);
		}

		#region IProcessStepUiNew
		/// <summary>
		/// The order matters: WindowVm is needed by everything that follows, Vm must exist before
		/// DataContext binds to it, and the lists are loaded before the employee view models are
		/// built and the first one is selected.
		/// </summary>
		public void Init(AcaSupport.AcaDoc acaDoc, PreparerWindow.ViewModel windowVm)
		{
			this.WindowVm = windowVm;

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
			// The SortBy and EmployeeId columns and their form fields are shown only when at least
			// one employee has a non-empty value for them.
			sortByColumn.IsVisible = employees.Any(e => !String.IsNullOrEmpty(e.Get<string>("SortBy", true)));
			groupIdLabel.Visibility = sortByColumn.IsVisible ? Visibility.Visible : Visibility.Collapsed;
			groupIdTextbox.Visibility = sortByColumn.IsVisible ? Visibility.Visible : Visibility.Collapsed;
			employeeIdColumn.IsVisible = employees.Any(e => !String.IsNullOrEmpty(e.Get<string>("EmployeeId", true)));
			employeeIdLabel.Visibility = employeeIdColumn.IsVisible ? Visibility.Visible : Visibility.Collapsed;
			employeeIdTextbox.Visibility = employeeIdColumn.IsVisible ? Visibility.Visible : Visibility.Collapsed;

			// A null self-insured flag is treated like false, hiding the self-insured column and
			// checkbox.
			var selfInsured = WindowVm.CompanyVm.Company.Get<bool?>("IsSelfInsuredEmployer", true);
			selfInsuredColumn.IsVisible = selfInsured != null && selfInsured.Value;
			selfInsuredCheckBox.Visibility = selfInsuredColumn.IsVisible ? Visibility.Visible : Visibility.Collapsed;

			// Both collections are replaced with fresh instances, so anything still holding the
			// old ones no longer sees changes made here.
			WindowVm.Employees = new ObservableCollection<EmployeeViewModel>();
			WindowVm.CoveredIndividuals = new ObservableCollection<CoveredIndividualViewModel>();
			foreach (AcaSupport.Prototypes.Employee emp in employees)
			{
				// CoveredIndividualOriginalCount records the loaded count; employees added later
				// through addExistingEmployee start from 0 instead.
				var empVm = new EmployeeViewModel()
				{
					Employee = emp,
					ValidationErrors = emp.PropertyValidationErrors,
					HighlightedProperties = new ObservableCollection<string>(),
					CoveredIndividualCount = emp.CoveredIndividuals.Count,
					CoveredIndividualOriginalCount = emp.CoveredIndividuals.Count
				};
				// Cleared after wrapping so loading the employee does not count as a change to its
				// covered individuals.
				emp.HaveCoveredIndividualsChanged = false;

				WindowVm.Employees.Add(empVm);
				subscribeToEvents(empVm);
			}
			// With no employees nothing is selected and the covered individuals are not reset.
			if (employees.Count > 0)
			{
				setSelectedEmployee(WindowVm.Employees[0]);
				EmployeeUiShared.ResetCoveredIndividuals(false);
			}

			// The check runs from a timer so it happens after Init returns and the control is
			// shown; 100 ticks is ten microseconds, and the handler stops the timer first so it
			// fires once.
			var timer = new DispatcherTimer();
			timer.Interval = TimeSpan.FromTicks(100);
			timer.IsEnabled = false;
			timer.Tick += (s, e) =>
			{
				timer.Stop();

				// Check if any of the employees have covered individuals but are not employer self insured
				if (WindowVm.Employees.Any(
						emp => !employee(emp.Employee).IsEmployerSponsoredSelfInsured && emp.Employee.CoveredIndividuals.Any(ci => ci.AcdStatus != AcdStatus.Rejected))
					)
				{
					// Reached when at least one employee not marked IsEmployerSponsoredSelfInsured
					// has a covered individual that is not rejected.
					var win = new CoveredIndividualRejectionAlertWindow2() { Owner = PreparerWindow.Instance };
					bool? res = win.ShowDialog();
					// On confirmation, each employee with a non-rejected covered individual is
					// marked self-insured, given the special covered individual behaviour and
					// revalidated; declining leaves the data as it was.
					if (res == true)
					{
						foreach (EmployeeViewModel emp in WindowVm.Employees)
						{
							if (emp.Employee.CoveredIndividuals.Any(ci => ci.AcdStatus != AcdStatus.Rejected))
							{
								employee(emp.Employee).IsEmployerSponsoredSelfInsured = true;
								EmployeeUiShared.ApplySpecialCoveredIndividualBehavior(emp, true);
								ValidationManager.Instance.ValidateEmployeeData(WindowVm.CompanyVm.Company, emp.Employee);
							}
						}
						EmployeeUiShared.ResetCoveredIndividuals(false);
					}
				}
			};
			timer.Start();
		}
		public void InitUpdate(AcaSupport.AcaDoc acaDoc, PreparerWindow.ViewModel windowVm) { }

		private void loadLists()
		{
			// The company lists are calculated first because OfferOfCoverageCodes comes from the
			// company-specific list manager, while the other lists come from the global one.
			ListManager.Instance.CalculateLists(m_acaDoc.Company);

			// Add empty selection before each combo box selection list
			Vm.OfferOfCoverageCodes = createDropdownListWithEmptySelection(ListManager.Instance.Lists["OfferOfCoverageCodes"]);
			Vm.SafeHarborCodes = createDropdownListWithEmptySelection(GlobalListManager.Instance.Lists["EmployeeSafeHarborCodes"]);
			Vm.CountryCodes = createDropdownListWithEmptySelection(GlobalListManager.Instance.Lists["CountryCodes"]);
			Vm.States = createDropdownListWithEmptySelection(GlobalListManager.Instance.Lists["States"]);
			Vm.MonthNumbers = createDropdownListWithEmptySelection(GlobalListManager.Instance.Lists["MonthNumbers"]);
		}
		/// <summary>
		/// Builds a new list with an empty first entry so a dropdown can be cleared, e.g. ["A",
		/// "B"] becomes ["", "A", "B"]; the source list itself is not modified.
		/// </summary>
		private ObservableCollection<string> createDropdownListWithEmptySelection(ObservableCollection<string> items)
		{
			var list = new List<string>() { "" };
			list.AddRange(items);
			return new ObservableCollection<string>(list);
		}

		/// <summary>
		/// A separately created delegate for the same method compares equal, so the -= in
		/// unsubscribeFromEvents removes the handler added here.
		/// </summary>
		private void subscribeToEvents(EmployeeViewModel employeeViewModel)
		{
			employeeViewModel.Employee.PropertyChanged +=
				new System.ComponentModel.PropertyChangedEventHandler(EmployeeUiShared.OnPropertyChanged);
		}
		private void unsubscribeFromEvents(EmployeeViewModel employeeViewModel)
		{
			employeeViewModel.Employee.PropertyChanged -=
				new System.ComponentModel.PropertyChangedEventHandler(EmployeeUiShared.OnPropertyChanged);
		}

		public UserControl Control { get { return this; } }

		/// <summary>
		/// Navigates the UI from one step to another.
		/// </summary>
		/// <param name="step">The top level step.</param>
		public void SetStep(ProcessStep step)
		{
			// Each branch sets StepMode, which rebuilds the highlighted properties, picks the tab
			// for the step and scrolls the selected employee to the first column that step deals
			// with.
			if (step == ProcessStepFlow.EmployeeInfoContactInfoStep)
			{
				StepMode = StepModes.ContactInfo;
				tabControl.SelectedItem = employeeEntryTab;
				var selectedEmployee = leftGrid.SelectedItem;
				if (selectedEmployee != null)
					leftGrid.ScrollIntoView(selectedEmployee, ssnColumn);
			}
			else if (step == ProcessStepFlow.EmployeeInfoCoveredIndividualsStep)
			{
				StepMode = StepModes.CoveredIndividuals;
				tabControl.SelectedItem = coveredIndividualsTab;
				var selectedEmployee = leftGrid.SelectedItem;
				if (selectedEmployee != null)
					leftGrid.ScrollIntoView(selectedEmployee, coveredIndividualsColumn);
			}
			else if (step == ProcessStepFlow.EmployeeInfoElectronicDeliveryStep)
			{
				StepMode = StepModes.ElectronicDelivery;
				tabControl.SelectedItem = employeeEntryTab;
				var selectedEmployee = leftGrid.SelectedItem;
				if (selectedEmployee != null)
					leftGrid.ScrollIntoView(selectedEmployee, emailAddressColumn);
			}
			else if (step == ProcessStepFlow.EmployeeInfoCoverageStep)
			{
				// The prior mode is captured before StepMode changes so the employee share check
				// below runs only when moving from electronic delivery to coverage.
				var priorStepMode = StepMode;

				StepMode = StepModes.Coverage;
				tabControl.SelectedItem = employeeEntryTab;

				if (priorStepMode == StepModes.ElectronicDelivery)
				{
					// Offer and share property names are formed by prefixing a month name, e.g.
					// "Jan" gives "JanOffer" and "JanEmpShare"; "AllYear" is the thirteenth
					// prefix.
					List<string> validOffers = new List<string>() { "1A", "1F", "1G", "1H", "1I" };
					List<string> monthNames =
						new List<string>() { "AllYear", "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec" };
					List<Tuple<Employee, string>> invalidEmployeeShareMonths = new List<Tuple<Employee, string>>();

					// Collects each employee and month pair where the month's offer is in
					// validOffers and a share is entered, e.g. a JanOffer in the list with
					// JanEmpShare "120.00" adds (employee, "Jan").
					foreach (EmployeeViewModel emp in WindowVm.Employees)
					{
						// Contains<object> compares the boxed value from Get with object equality,
						// so a null or non-string offer never matches.
						foreach (string month in monthNames)
							if (validOffers.Contains<object>((object)emp.Employee.Get(month + "Offer")))
							{
								// An AllYear offer in the list is flagged if any of the thirteen
								// share fields is filled; a single month is flagged only for its
								// own share.
								if (month == "AllYear")
								{
									bool hasAnyMonthShare = false;
									foreach (string m in monthNames)
										if (!String.IsNullOrEmpty(emp.Employee.Get<string>(m + "EmpShare", true)))
										{
											hasAnyMonthShare = true;
											break;
										}

									if (!hasAnyMonthShare)
										continue;
								}
								else
								{
									if (String.IsNullOrEmpty(emp.Employee.Get<string>(month + "EmpShare", true)))
										continue;
								}

								invalidEmployeeShareMonths.Add(new Tuple<Employee, string>(employee(emp.Employee), month));
							}
					}

					if (invalidEmployeeShareMonths.Any())	// Warn
					{
						var win = new EmployeeShareRejectionAlertWindow() { Owner = PreparerWindow.Instance };
						// Any result other than true keeps the shares; true clears them.
						bool res = win.ShowDialog().Value;

						if (res)	// Remove
						{
							foreach (var em in invalidEmployeeShareMonths)
							{
								// An AllYear entry clears all thirteen share fields of that
								// employee; a month entry clears that month's share.
								if (em.Item2 == "AllYear")
								{
									foreach (string m in monthNames)
										em.Item1.Set(m + "EmpShare", "");
								}
								else
									em.Item1.Set(em.Item2 + "EmpShare", "");
							}

							// Distinct makes an employee with several flagged months validated
							// once.
							foreach (Employee p in invalidEmployeeShareMonths.Select(em => em.Item1).Distinct())
								ValidationManager.Instance.ValidateEmployeeData(WindowVm.CompanyVm.Company, p);
						}
					}
				}

				// Runs for the coverage step whether or not the share check took place.
				EmployeeUiShared.ResetCoveredIndividuals(false);
			}
		}

		public void Validate()
		{
			// Employees are validated before the company data.
			ValidationManager.Instance.ValidateAllEmployees(m_acaDoc.Company);
			ValidationManager.Instance.ValidateCompanyData(m_acaDoc.Company);
		}

		private void runEmployeeSyncretize(AcaSupport.Prototypes.Employee employee)
		{
			EntityDefManager.Instance.RunSyncretizeHandlers(employee);
		}

		/// <summary>
		/// Selects the employee that owns the error and brings its field into view; SingleOrDefault
		/// throws if two employees share the EntityId.
		/// </summary>
		public void SetFocus(EntityValidationError error)
		{
			var employee = WindowVm.Employees.Where(e => e.Employee.EntityId == error.EntityId).SingleOrDefault();
			if (employee == null) return;

			// Forces row selection mode before setting SelectedEmployee so the grids show the row
			// as selected.
			setToRowSelectionMode();
			WindowVm.SelectedEmployee = employee;

			// An empty property name opens the covered individuals tab with no field focused.
			if (error.PropertyName == "")
			{
				tabControl.SelectedItem = coveredIndividualsTab;
				return;
			}

			// Finds a form control whose Tag holds entries separated by ";" with parts separated
			// by "|"; an entry whose first part is "PROP" and second part equals the property name
			// matches, e.g. "PROP|Ssn" matches an error on "Ssn".
			var control = this.GetAllChildren().OfType<FrameworkElement>().Where(
				c =>
				{
					var t = c.Tag;
					if (t == null) return false;
					var tags = t.ToString().Split(";".ToCharArray());
					foreach (var tagStr in tags)
					{
						var tag = tagStr.Split("|".ToCharArray());
						if (tag.Length == 0) return false;
						if (tag[0] != "PROP") continue;
						if (tag[1] == error.PropertyName) return true;
					}
					return false;
				}).FirstOrDefault();

			if (control != null) // Try to find the control on the form first
				control.Focus();

			// Errors on any entity other than "Employee" are shown on the covered individuals tab.
			if (error.EntityName == "Employee")
				tabControl.SelectedItem = employeeEntryTab;
			else
				tabControl.SelectedItem = coveredIndividualsTab;

			// The grid column is scrolled into view even when a form control was focused above.
			setFocusColumn(employee, error);
		}

		/// <summary>
		/// Sets the grid's focus to the column project specified by the employee.
		/// </summary>
		private void setFocusColumn(EmployeeViewModel employee, EntityValidationError error)
		{
			// Find the column in the grid based on viewmodel property
			foreach (var column in leftGrid.Columns.OfType<GridViewBoundColumnBase>())
			{
				// The left grid is searched first and returns on a match, so the right grid is
				// used only for columns the left grid lacks.
				if (column.GetColumnPath() == error.PropertyName)
				{
					// Use ScrollIntoView since setting CurrentCellInfo.Column doesn't replicate
					// system behavior of scrolling the cell into view (it only auto-scrolls if the
					// column isn't already visible).
					leftGrid.ScrollIntoView(employee, column);
					return;
				}
			}
			foreach (var column in rightGrid.Columns.OfType<GridViewBoundColumnBase>())
			{
				if (column.GetColumnPath() == error.PropertyName)
				{
					rightGrid.ScrollIntoView(employee, column);
					break;
				}
			}
		}

		private void AddCoveredIndividualLink_Click(object sender, RoutedEventArgs e)
		{
			AddCoveredIndividual();
		}

		private void JumpToCompanyInfoLink_Click(object sender, RoutedEventArgs e)
		{
			// Validation errors are cleared before moving so the company step does not show this
			// view's errors.
			WindowVm.ValidationErrors.Clear();
			PreparerWindow.Instance.Vm.CurrentStep = ProcessStepFlow.CompanyInfoStep;
		}

		private void AddCoveredIndividualMenuItem_Click(object sender, RoutedEventArgs e)
		{
			AddCoveredIndividual();
		}
		#endregion
		#region "Employee/Covered Individual Row Modification"

		public void AddEmployee()
		{
			finishAddEmployee(addEmployee());
		}
		public void AddExistingEmployee(AcaSupport.Prototypes.Employee employee)
		{
			finishAddEmployee(addExistingEmployee((Employee)employee));
		}
		/// <summary>
		/// ssnTextbox lives on the entry tab, so the tab is selected before focusing it.
		/// </summary>
		private void finishAddEmployee(EmployeeViewModel employeeVm)
		{
			// Bring employee into view and select it
			leftGrid.ScrollIntoView(employeeVm);

			// Set focus to the SSN field
			tabControl.SelectedItem = employeeEntryTab;
			ssnTextbox.Focus();
		}
		private EmployeeViewModel addEmployee()
		{
			AcaSupport.F1095C.Y2016.Employee employee = new AcaSupport.F1095C.Y2016.Employee();
			// A new employee defaults to country code "US" unless its constructor already set one.
			if (String.IsNullOrEmpty(employee.CountryCode))
				employee.CountryCode = "US";

			return addExistingEmployee(employee);
		}
		private EmployeeViewModel addExistingEmployee(Employee employee)
		{
			// With change tracking on, the employee is marked Added, which lets
			// RemoveSelectedEmployee delete it outright instead of going through the correction
			// path.
			if (Entity.IsChangeTrackingEnabled)
				employee.AcdStatus = AcdStatus.Added;

			// Update the vm
			WindowVm.CompanyVm.Company.Employees.Add(employee);

			// The employee is added to the company model before the view model list, and
			// CoveredIndividualOriginalCount of 0 marks all of its covered individuals as new.
			var em = new EmployeeViewModel()
			{
				Employee = employee,
				HighlightedProperties = new ObservableCollection<string>(),
				CoveredIndividualCount = employee.CoveredIndividuals.Count,
				ValidationErrors = employee.PropertyValidationErrors,
				CoveredIndividualOriginalCount = 0
			};
			subscribeToEvents(em);
			WindowVm.Employees.Add(em);
			WindowVm.SelectedEmployee = em;
			// Syncretize handlers run after the employee is wrapped and selected, and the session
			// edit log records the addition last.
			runEmployeeSyncretize(em.Employee);
			SessionEdits.AddEmployee(em.Employee);

			return em;
		}
		public void AddCoveredIndividual()
		{
			addCoveredIndividual();
		}
		/// <summary>
		/// Needs WindowVm.SelectedEmployee to be set, since the new covered individual is added to
		/// that employee's model, its covered individual count and the visible collection.
		/// </summary>
		private CoveredIndividualViewModel addCoveredIndividual()
		{
			AcaSupport.F1095C.Y2016.CoveredIndividual coveredIndividual = new AcaSupport.F1095C.Y2016.CoveredIndividual();

			if (Entity.IsChangeTrackingEnabled)
				coveredIndividual.AcdStatus = AcdStatus.Added;

			// Update the vm
			WindowVm.SelectedEmployee.Employee.CoveredIndividuals.Add(coveredIndividual);

			CoveredIndividualViewModel cov = EmployeeUiShared.CreateCoveredIndividualVm(coveredIndividual);
			WindowVm.CoveredIndividuals.Add(cov);
			WindowVm.SelectedCoveredIndividual = cov;
			WindowVm.SelectedEmployee.CoveredIndividualCount++;

			WindowVm.HasCoveredIndividuals = true;

			// The new covered individual is validated before its employee so the employee
			// validation sees its current state.
			ValidationManager.Instance.ValidateCoveredIndividualData(WindowVm.CompanyVm.Company, WindowVm.SelectedEmployee.Employee, coveredIndividual);
			ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);

			return cov;
		}

		/// <summary>
		/// Three cases: in correction mode a saved employee is not removed; with change tracking a
		/// saved employee is handed to the correction removal and stays selected; otherwise the
		/// employee is deleted from both lists.
		/// </summary>
		public void RemoveSelectedEmployee()
		{
			if (WindowVm.SelectedEmployee == null) return;
			EmployeeViewModel empVm = WindowVm.SelectedEmployee;

			if (WindowVm.IsCorrectionMode && empVm.Entity.AcdStatus != AcdStatus.Added)
			{

				// Confirming blanks all thirteen employee share fields and sets AllYearOffer to
				// "1H"; in both outcomes the method returns without removing anything.
				bool? res = new RemoveEmployeeDeniedCorrections().ShowDialog(PreparerWindow.Instance);
				if ((bool)res)
				{
					((Employee)empVm.Entity).AllYearEmpShare = "";
					((Employee)empVm.Entity).JanEmpShare = "";
					((Employee)empVm.Entity).FebEmpShare = "";
					((Employee)empVm.Entity).MarEmpShare = "";
					((Employee)empVm.Entity).AprEmpShare = "";
					((Employee)empVm.Entity).MayEmpShare = "";
					((Employee)empVm.Entity).JunEmpShare = "";
					((Employee)empVm.Entity).JulEmpShare = "";
					((Employee)empVm.Entity).AugEmpShare = "";
					((Employee)empVm.Entity).SepEmpShare = "";
					((Employee)empVm.Entity).OctEmpShare = "";
					((Employee)empVm.Entity).NovEmpShare = "";
					((Employee)empVm.Entity).DecEmpShare = "";
					((Employee)empVm.Entity).AllYearOffer = "1H";
				}
				return;
			}

			EmployeeViewModel nextSelectedEmployee = null;
			
			// Pending cell edits on both grids are cancelled before the row changes.
			leftGrid.CancelEdit();
			rightGrid.CancelEdit();

			if (Entity.IsChangeTrackingEnabled && empVm.Employee.AcdStatus != AcdStatus.Added)
			{
				// The flag is raised around the correction removal so selection and tab handlers
				// ignore the changes it causes.
				m_isResettingSelectedEmployee = true;
				EmployeeUiShared.RemoveEmployeeForCorrection(empVm.Employee);
				m_isResettingSelectedEmployee = false;

				nextSelectedEmployee = empVm;
			}
			else
			{
				// The next selection keeps the removed row's index, or steps back one when it was
				// the last: with 5 employees, removing index 4 leaves 4 and selects index 3;
				// removing the only employee gives -1 and selects nothing. This relies on
				// Company.Employees and WindowVm.Employees holding the same employees.
				int idx = WindowVm.Employees.IndexOf(empVm);
				WindowVm.Employees.Remove(empVm);

				ObservableCollection<AcaSupport.Prototypes.Employee> employeeCollection = WindowVm.CompanyVm.Company.Employees;
				employeeCollection.Remove(empVm.Employee);

				// Set selected employee to next employee
				if (idx >= employeeCollection.Count) idx--;
				if (idx >= 0)
					nextSelectedEmployee = WindowVm.Employees[idx];
				else
					nextSelectedEmployee = null;
			}

			// Remove errors for employee covered individuals
			AggregatedSummaryValidationErrors.Instance.RemoveAll(e => e.EntityId == empVm.Entity.EntityId);

			// Errors for the employee's EntityId are removed whichever path was taken, then the
			// removal is recorded in the session edits.
			SessionEdits.RemoveEmployee(empVm.Employee);

			EmployeeUiShared.ResetCoveredIndividuals(false);
			if (nextSelectedEmployee != null)
				WindowVm.SelectedEmployee = nextSelectedEmployee;
		}
		/// <summary>
		/// Does nothing when no covered individual is selected or the selected one is Rejected or
		/// Validated.
		/// </summary>
		public void RemoveSelectedCoveredIndividual()
		{
			if (WindowVm.SelectedCoveredIndividual == null || WindowVm.SelectedCoveredIndividual.CoveredIndividual.AcdStatus == AcdStatus.Rejected || WindowVm.SelectedCoveredIndividual.CoveredIndividual.AcdStatus == AcdStatus.Validated)
				return;

			CoveredIndividualViewModel empVm = WindowVm.SelectedCoveredIndividual;

			// Remove errors for this covered individual
			AggregatedSummaryValidationErrors.Instance.RemoveAll(e => e.EntityId == empVm.Entity.EntityId);

			CoveredIndividualViewModel nextSelectedCoveredIndividual = null;
			coveredIndividualsGrid.CancelEdit();
			// The index is taken within the rows that are neither Rejected nor Validated, the same
			// filtered view the final selection is chosen from.
			int idx = WindowVm.CoveredIndividuals.Where(i => (i.CoveredIndividual.AcdStatus != AcdStatus.Rejected && i.CoveredIndividual.AcdStatus != AcdStatus.Validated))
				.FindIndex(i => i == empVm);

			// With change tracking, a saved covered individual goes through the correction removal
			// and remains the selection target.
			if (Entity.IsChangeTrackingEnabled && empVm.CoveredIndividual.AcdStatus != AcdStatus.Added)
			{
				EmployeeUiShared.RemoveCoveredIndividualForCorrection(empVm.CoveredIndividual);

				nextSelectedCoveredIndividual = empVm;
			}
			else
			{
				// Selection is cleared before removing from the visible collection, and the model,
				// count and HasCoveredIndividuals flag follow.
				WindowVm.SelectedCoveredIndividual = null;
				WindowVm.CoveredIndividuals.Remove(empVm);

				// Remove the individual from the parent (selected) employee (when working in the covered individuals editor)
				WindowVm.SelectedEmployee.Employee.CoveredIndividuals.Remove(empVm.CoveredIndividual);

				// Update employee count
				WindowVm.SelectedEmployee.CoveredIndividualCount--;
				if (WindowVm.SelectedEmployee.CoveredIndividualCount == 0)
					WindowVm.HasCoveredIndividuals = false;

				if (idx < WindowVm.CoveredIndividuals.Count)
					nextSelectedCoveredIndividual = WindowVm.CoveredIndividuals[idx];
				else if (WindowVm.CoveredIndividuals.Count > 0)
					nextSelectedCoveredIndividual = WindowVm.CoveredIndividuals[WindowVm.CoveredIndividuals.Count - 1];
			}

			// The next selection is chosen again from the filtered rows, replacing the one picked
			// above: removing B at index 1 from [A, B, C] selects C, and removing C at index 2
			// selects B, the new last row.
			var coveredIndividuals = WindowVm.CoveredIndividuals.Where(i => (i.CoveredIndividual.AcdStatus != AcdStatus.Rejected && i.CoveredIndividual.AcdStatus != AcdStatus.Validated));
			int count1 = coveredIndividuals.Count();

			if (idx > -1 && idx < count1)
				nextSelectedCoveredIndividual = coveredIndividuals.ElementAt(idx);
			else if (count1 > 0)
				nextSelectedCoveredIndividual = coveredIndividuals.ElementAt(count1 - 1);

			ValidationManager.Instance.ValidateAllCoveredIndividuals(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);

			// The chosen row is selected only when it is still in WindowVm.CoveredIndividuals.
			if (nextSelectedCoveredIndividual != null && WindowVm.CoveredIndividuals.IndexOf(nextSelectedCoveredIndividual) > -1)
				WindowVm.SelectedCoveredIndividual = nextSelectedCoveredIndividual;

			// The reset runs while the grid's scroll offsets are preserved, and it is told whether
			// a selection exists.
			EmployeeUiShared.PerformActionWhilePreservingScrollViewerOffsets(coveredIndividualsGrid, () =>
				{
					EmployeeUiShared.ResetCoveredIndividuals(nextSelectedCoveredIndividual != null);
				});
		}
		#endregion
			
		#region "UI State and Behavior"

		#region Step Behavior

		public enum StepModes { ContactInfo, CoveredIndividuals, ElectronicDelivery, Coverage }
		/// <summary>
		/// Each mode maps to the ColumnCategory string that setHighlights looks for; a value
		/// outside the enum throws NotImplementedException.
		/// </summary>
		public StepModes StepMode
		{
			get { return m_stepMode; }
			set
			{
				m_stepMode = value;
				switch (value)
				{
					case StepModes.ContactInfo: setHighlights("CONTACTINFO"); break;
					case StepModes.CoveredIndividuals: setHighlights("COVEREDINDIVIDUALS"); break;
					case StepModes.ElectronicDelivery: setHighlights("ELECTRONICDELIVERY"); break;
					case StepModes.Coverage: setHighlights("COVERAGE"); break;
					default: throw new NotImplementedException();
				}
			}
		}
		/// <summary>
		/// Builds the list of property names whose columns belong to the given category, then gives
		/// that list to every employee view model.
		/// </summary>
		private void setHighlights(string columnCategory)
		{
			var properties = new List<string>();
			// Only the listed column types carry a ColumnCategory; other columns keep an empty
			// category and never match, since the category passed in is not empty.
			Action<RadGridView> findHighlightedProperties = (grid) =>
			{
				foreach (GridViewColumn column in grid.Columns)
				{
					string currentColumnCategory = "";
					string columnPath = "";
					if (column is MyGridViewCheckBoxColumn)
					{
						MyGridViewCheckBoxColumn myColumn = (MyGridViewCheckBoxColumn)column;
						currentColumnCategory = myColumn.ColumnCategory;
						columnPath = myColumn.DataMemberBinding.Path.Path;
					}
					else if (column is MyGridViewComboBoxColumn)
					{
						MyGridViewComboBoxColumn myColumn = (MyGridViewComboBoxColumn)column;
						currentColumnCategory = myColumn.ColumnCategory;
						columnPath = myColumn.DataMemberBinding.Path.Path;
					}
					else if (column is MyGridViewDataColumn)
					{
						MyGridViewDataColumn myColumn = (MyGridViewDataColumn)column;
						currentColumnCategory = myColumn.ColumnCategory;
						columnPath = myColumn.DataMemberBinding.Path.Path;
					}
					else if (column is MyGridViewDataColumn2)
					{
						MyGridViewDataColumn2 myColumn = (MyGridViewDataColumn2)column;
						currentColumnCategory = myColumn.ColumnCategory;
						columnPath = myColumn.DataMemberBinding.Path.Path;
					}
					else if (column is SsnDataColumn)
					{
						SsnDataColumn myColumn = (SsnDataColumn)column;
						currentColumnCategory = myColumn.ColumnCategory;
						columnPath = myColumn.DataMemberBinding.Path.Path;
					}
					else if (column is ZipCodeDataColumn)
					{
						ZipCodeDataColumn myColumn = (ZipCodeDataColumn)column;
						currentColumnCategory = myColumn.ColumnCategory;
						columnPath = myColumn.DataMemberBinding.Path.Path;
					}
					else if (column is EmpShareDataColumn)
					{
						EmpShareDataColumn myColumn = (EmpShareDataColumn)column;
						currentColumnCategory = myColumn.ColumnCategory;
						columnPath = myColumn.DataMemberBinding.Path.Path;
					}

					if (currentColumnCategory != columnCategory) continue;

					// The last path segment is kept, e.g. "Employee.Ssn" gives "Ssn".
					int lastIndexOfDot = columnPath.LastIndexOf(".");
					properties.Add(columnPath.Substring(lastIndexOfDot + 1));
				}
			};
			findHighlightedProperties(leftGrid);
			findHighlightedProperties(rightGrid);

			// Each employee's existing HighlightedProperties collection is cleared and refilled
			// rather than replaced.
			foreach (EmployeeViewModel employeeVm in WindowVm.Employees)
			{
				employeeVm.HighlightedProperties.Clear();
				foreach (string property in properties)
					employeeVm.HighlightedProperties.Add(property);
			}
		}
		#endregion

		#region Event Handling

		/// <summary>
		/// SelectionChanged is a routed event, so changes from nested selectors such as dropdowns
		/// also arrive here; the checks keep only real tab switches.
		/// </summary>
		private void TabControl_TabChanged(object sender, SelectionChangedEventArgs e)
		{
			if (m_isResettingSelectedEmployee) return;
			if (e.AddedItems.Count == 0 && e.RemovedItems.Count == 0) return;
			if (e.AddedItems.Count > 0 && !(e.AddedItems[0] is TabItem)) return;
			if (e.RemovedItems.Count > 0 && !(e.RemovedItems[0] is TabItem)) return;
			TabControl tabControl = (TabControl)sender;
			// The selected employee is validated on each tab switch, and covered individual
			// editing is available only on the covered individuals tab.
			validateSelectedEmployee();

			WindowVm.IsCoveredIndividualsEditingAvailable = tabControl.SelectedItem == coveredIndividualsTab;

			EmployeeUiShared.ResetCoveredIndividuals(false);
		}
		#endregion
		#region Employee Button Commands

		private void AddEmployeeButton_Click(object sender, RoutedEventArgs e)
		{
			AddEmployee();
		}
		private void RemoveEmployeeButton_Click(object sender, RoutedEventArgs e)
		{
			RemoveSelectedEmployee();
		}
		#endregion
		#region Covered Individual Button Commands

		private void AddCoveredIndividualButton_Click(object sender, RoutedEventArgs e)
		{
			AddCoveredIndividual();
		}
		private void RemoveSelectedCoveredIndividualButton_Click(object sender, RoutedEventArgs e)
		{
			RemoveSelectedCoveredIndividual();
		}
		#endregion
		#region "Left/Right Grid Key Commands"
		/// <summary>
		/// Handles cell selection in both employee grids: validates the row being left via its
		/// syncretize handlers, moves WindowVm.SelectedEmployee to the new row and refreshes the
		/// dependent views.
		/// </summary>
		private void employeeGrids_SelectedCellsChanged(object sender, GridViewSelectedCellsChangedEventArgs e)
		{
			// Do not process for this event if we're in the midst of selecting a specific column or localized grid selection
			if (EmployeeGridColumnManager.Selector.IsSelectingColumn) return;
			// Selection changes raised by the grid mode reset or by programmatic selection are
			// ignored.
			if (m_isResettingSelectionUnit) return;
			if (m_isResettingSelectedEmployee) return;

			Logger.Log(MyGuid);
            
			// Deselect the column selection if you have clicked a cell in the grid
			EmployeeGridColumnManager.Selector.SelectedColumns.Clear();
			WindowVm.IsColumnSelected = false;

			// Compare from previous selected employee to find which one to validate if any
			EmployeeViewModel newEmp = null;
			EmployeeViewModel oldEmp = null;
			// The removed cell's item is the employee being left, and the added cell's item is the
			// one being entered; either may be absent.
			if (e.RemovedCells.Count > 0 && e.RemovedCells[0] != null)
				oldEmp = (EmployeeViewModel)e.RemovedCells[0].Item;
			if (e.AddedCells.Count > 0)
				newEmp = (EmployeeViewModel)e.AddedCells[0].Item;

			// Syncretize runs for an employee that is still listed, is not being reselected, is
			// not Rejected and was not already the left-behind employee of the previous event.
			if (oldEmp != null && WindowVm.Employees.Contains(oldEmp) && newEmp != oldEmp && oldEmp != m_previouslySelectedEmployee
				&& oldEmp.Employee.AcdStatus != AcdStatus.Rejected)
				runEmployeeSyncretize(oldEmp.Employee);

			m_previouslySelectedEmployee = oldEmp;
			// The flag is raised while SelectedEmployee and the entry tab's DataContext change so
			// handlers reacting to those changes stay quiet.
			m_isResettingSelectedEmployee = true;

			// When the grid selection mode had to be corrected, SelectedEmployee is cleared first
			// so assigning the new employee is a real change.
			if (!setToRowSelectionMode()) WindowVm.SelectedEmployee = null;

			WindowVm.SelectedEmployee = newEmp;

			// Setting DataContext to null and back makes the entry tab's bindings read the newly
			// selected employee again.
			employeeEntryTab.DataContext = null;
			employeeEntryTab.DataContext = this;

			m_isResettingSelectedEmployee = false;

			EmployeeUiShared.ResetCoveredIndividuals(false);

			EmployeeGridColumnManager.EvaluateEditMenus();
		}
		/// <summary>
		/// Puts both employee grids into Mixed selection units with Single selection, raising
		/// m_isResettingSelectionUnit around each change; returns false when either grid had to be
		/// changed.
		/// </summary>
		private bool setToRowSelectionMode()
		{
			bool isGridSelectionCorrect = true;

			if (leftGrid.SelectionUnit != GridViewSelectionUnit.Mixed || leftGrid.SelectionMode != System.Windows.Controls.SelectionMode.Single)
			{
				m_isResettingSelectionUnit = true;
				leftGrid.SelectionUnit = GridViewSelectionUnit.Mixed;
				leftGrid.SelectionMode = System.Windows.Controls.SelectionMode.Single;
				m_isResettingSelectionUnit = false;
				isGridSelectionCorrect = false;
			}
			if (rightGrid.SelectionUnit != GridViewSelectionUnit.Mixed || rightGrid.SelectionMode != System.Windows.Controls.SelectionMode.Single)
			{
				m_isResettingSelectionUnit = true;
				rightGrid.SelectionUnit = GridViewSelectionUnit.Mixed;
				rightGrid.SelectionMode = System.Windows.Controls.SelectionMode.Single;
				m_isResettingSelectionUnit = false;
				isGridSelectionCorrect = false;
			}

			return isGridSelectionCorrect;
		}

		private bool m_isLeftGridInEditMode = false;
		/// <summary>
		/// Marks the edited property on the selected employee and clears any covered individual
		/// column selection before the cell edit starts.
		/// </summary>
		private void leftGrid_BeginningEdit(object sender, GridViewBeginningEditRoutedEventArgs e)
		{
			setToRowSelectionMode();
			setEditingProperty(e.Cell.DataColumn.DataMemberBinding.Path.Path);
			CoveredIndividualGridColumnManager.Selector.SelectedColumns.Clear();
			m_isLeftGridInEditMode = true;
		}
		/// <summary>
		/// Clears the marker from every employee first, so at most one employee carries an
		/// EditingProperty, holding the last path segment of the edited column.
		/// </summary>
		private void setEditingProperty(string propertyName)
		{
			clearEditingProperty();
			int lastIndexOfDot = propertyName.LastIndexOf(".");
			propertyName = propertyName.Substring(lastIndexOfDot + 1);
			if (WindowVm.SelectedEmployee != null)
				WindowVm.SelectedEmployee.EditingProperty = propertyName;
		}
		private void clearEditingProperty()
		{
			WindowVm.Employees.Where(evm => !String.IsNullOrEmpty(evm.EditingProperty)).ToList().ForEach(evm => evm.EditingProperty = "");
		}
		private void leftGrid_CellEditEnded(object sender, GridViewCellEditEndedEventArgs e)
		{
			clearEditingProperty();

			m_isLeftGridInEditMode = false;
		}
		private void rightGrid_BeginningEdit(object sender, GridViewBeginningEditRoutedEventArgs e)
		{
			setToRowSelectionMode();
			setEditingProperty(e.Cell.DataColumn.DataMemberBinding.Path.Path);
			CoveredIndividualGridColumnManager.Selector.SelectedColumns.Clear();
		}
		private void rightGrid_CellEditEnded(object sender, GridViewCellEditEndedEventArgs e)
		{
			clearEditingProperty();
		}
		
		#endregion
		#region "Column Header Commands"

		/// <summary>
		/// Sorts employees by one property, flipping direction on each call for the same path: the
		/// first sort on "LastName" is ascending, the next descending.
		/// </summary>
		private void sort(string propertyName, Dictionary<string, bool> sortDirections)
		{
			bool isAscending = true;
			if (m_employeeSortDirections.ContainsKey(propertyName))
				isAscending = !m_employeeSortDirections[propertyName];
			m_employeeSortDirections[propertyName] = isAscending;

			List<EmployeeViewModel> employees = new List<EmployeeViewModel>(WindowVm.Employees);

			// List.Sort is not stable, so employees with equal keys may change their relative
			// order.
			employees.Sort((x, y) =>
				{
					// The two count properties are compared as numbers; any other property is read
					// as a string, and String.Compare puts null before any string.
					if (propertyName == "CoveredIndividualCount")
					{
						if (isAscending) return x.CoveredIndividualCount.CompareTo(y.CoveredIndividualCount);
						else return -x.CoveredIndividualCount.CompareTo(y.CoveredIndividualCount);
					}
					else if (propertyName == "CoveredIndividualVisibleCount")
					{
						if (isAscending) return x.CoveredIndividualVisibleCount.CompareTo(y.CoveredIndividualVisibleCount);
						else return -x.CoveredIndividualVisibleCount.CompareTo(y.CoveredIndividualVisibleCount);
					}
					else
					{
						string xPropertyValue = x.Entity.Get<string>(propertyName, true);
						string yPropertyValue = y.Entity.Get<string>(propertyName, true);

						if (isAscending) return String.Compare(xPropertyValue, yPropertyValue);
						else return -String.Compare(xPropertyValue, yPropertyValue);
					}
				});

			// Both WindowVm.Employees and Company.Employees are rebuilt in the sorted order so
			// they stay aligned.
			WindowVm.Employees.Clear();
			foreach (EmployeeViewModel employee in employees)
				WindowVm.Employees.Add(employee);

			var comp = WindowVm.CompanyVm.Company;
			comp.Employees.Clear();
			foreach (EmployeeViewModel employee in employees)
				comp.Employees.Add(employee.Employee);
		}

		/// <summary>
		/// The header Label sits inside the header cell, which is what the column manager expects.
		/// </summary>
		private void EmployeeHeader_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			EmployeeGridColumnManager.OnColumnHeaderClick((GridViewHeaderCell)((Label)sender).Parent);
		}
		private void EmployeeColumnCut_Click(object sender, RoutedEventArgs e)
		{
			employeeColumnCut();
		}
		/// <summary>
		/// Copies the selected column first, then blanks it for each non-rejected row and validates
		/// that employee; SelectedColumns[0] is read without a check, so a column must be selected.
		/// </summary>
		private void employeeColumnCut()
		{
			employeeColumnCopy();

			string columnPath = EmployeeGridColumnManager.Selector.SelectedColumns[0].GetColumnPath();
			RadGridView grid = (RadGridView)EmployeeGridColumnManager.Selector.SelectedColumns[0].DataControl;

			foreach (EmployeeViewModel emp in grid.Items)
				if (emp.Entity.AcdStatus != AcdStatus.Rejected)
				{
					EmployeeUiShared.SetEmployeeProperty(emp, columnPath, "");
					ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, emp.Employee);
				}
		}

		private void EmployeeColumnCopy_Click(object sender, RoutedEventArgs e)
		{
			employeeColumnCopy();
		}
		/// <summary>
		/// Writes one line per non-rejected row in the grid's Items order, with null values as
		/// empty lines.
		/// </summary>
		private void employeeColumnCopy()
		{
			string columnPath = EmployeeGridColumnManager.Selector.SelectedColumns[0].GetColumnPath();
			RadGridView grid = (RadGridView)EmployeeGridColumnManager.Selector.SelectedColumns[0].DataControl;

			StringBuilder txt = new StringBuilder();
			foreach (EmployeeViewModel emp in grid.Items)
			{
				if (emp.Entity.AcdStatus == AcdStatus.Rejected) continue;
				txt.AppendLine((emp.Entity.Get(columnPath) ?? "").ToString());
			}

			Clipboard.SetDataObject(txt.ToString());
		}

		private void EmployeeColumnPaste_Click(object sender, RoutedEventArgs e)
		{
			employeeColumnPaste();
		}
		private void employeeColumnPaste()
		{
			string columnPath = EmployeeGridColumnManager.Selector.SelectedColumns[0].GetColumnPath();
			RadGridView grid = (RadGridView)EmployeeGridColumnManager.Selector.SelectedColumns[0].DataControl;

			// Copy writes one line per non-rejected row with a trailing newline, so the split
			// leaves an empty last element. Rows past the clipboard lines are set to "". Rejected
			// rows are skipped and don't consume a line, so lines map only onto non-rejected rows
			// in grid order.
			List<string> txtParts = Clipboard.GetText().Replace("\r", "").Split("\n".ToCharArray()).ToList();
			if (txtParts.Count == 0) return;

			// Each pasted row runs its syncretize handlers and is validated, e.g. text
			// "a\r\nb\r\n" becomes ["a", "b", ""], giving three rows a, b and "" and blanking any
			// further rows.
			int idx = 0;
			foreach (EmployeeViewModel emp in grid.Items)
				if (emp.Entity.AcdStatus != AcdStatus.Rejected)
				{
					if (idx >= txtParts.Count)
						EmployeeUiShared.SetEmployeeProperty(emp, columnPath, "");
					else
						EmployeeUiShared.SetEmployeeProperty(emp, columnPath, txtParts[idx++]);

					EntityDefManager.Instance.RunSyncretizeHandlers(emp.Employee);
					ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, emp.Employee);
				}
		}

		private void EmployeeColumnFind_Click(object sender, RoutedEventArgs e)
		{
			columnFind();
		}
		/// <summary>
		/// At most one find dialog is open; its Closed handler clears this field so another can be
		/// opened.
		/// </summary>
		private FindDialog m_findDialog = null;
		private void columnFind()
		{
			if (m_findDialog != null) return;	// Already opened window

			FindDialog dlg = new FindDialog() { Owner = PreparerWindow.Instance };
			m_findDialog = dlg;
			dlg.Closed += (s, e2) => { m_findDialog = null; };
			// findText and replaceText are handed to the dialog as callbacks; the first argument
			// is false here and true in columnFindAndReplace, the only difference between the two.
			dlg.Show(false, findText, replaceText);
		}
		/// <summary>
		/// Find records the column and entity it last matched here, and a single replace acts on
		/// that pair.
		/// </summary>
		private GridViewBoundColumnBase m_lastSearchColumn = null;
		AcaSupport.Entity m_lastFoundEntity = null;
		private void replaceText(string findText, string replaceText, bool matchCase, bool matchEntireCellContents, bool isReplaceAllSelected)
		{
			// Null search and replacement texts are treated as empty strings.
			findText = findText ?? "";
			replaceText = replaceText ?? "";
			// Replace All works on the selected column across every employee not rejected. A single
			// replace acts only on the row found by the last Find, so Find must run first.
			if (isReplaceAllSelected)
			{
				if (EmployeeGridColumnManager.Selector.SelectedColumns.Count == 0)
					return;	// We need a column that was selected to be able to replace all

				// Replace All walks WindowVm.Employees in model order, not the grid's display
				// order, skipping rejected employees.
				m_lastSearchColumn = EmployeeGridColumnManager.Selector.SelectedColumns[0];
				string columnPath = m_lastSearchColumn.GetColumnPath();

				foreach (EmployeeViewModel vm in WindowVm.Employees)
				{
					if (vm.Entity.AcdStatus == AcdStatus.Rejected) continue;
					string compareValue = vm.Entity.Get<string>(columnPath, true);
					EmployeeUiShared.SetEmployeeProperty(vm, columnPath, executeReplace(compareValue, findText, replaceText, matchCase, matchEntireCellContents));
				}
				return;
			}

			// A single replace needs a prior Find that set both the search column and the found
			// entity.
			if (m_lastSearchColumn == null)
				return;	// The selection may have changed since we opened the window

			if (m_lastFoundEntity == null)
				return; // Entity may have been removed

			string columnPath2 = m_lastSearchColumn.GetColumnPath();
			string compareValue2 = m_lastFoundEntity.Get<string>(columnPath2, true);
			EmployeeUiShared.SetEmployeeProperty(EmployeeUiShared.GetEmployeeVm((Employee)m_lastFoundEntity), columnPath2, executeReplace(compareValue2, findText, replaceText, matchCase, matchEntireCellContents));
		}

		/// <summary>
		/// Whole-cell mode replaces the entire value when it equals the search text, exactly or
		/// ignoring case; partial mode replaces occurrences inside it, and a null value comes back
		/// unchanged.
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
					if (String.Equals(findText, value, StringComparison.CurrentCultureIgnoreCase))
						return replaceText;
					else
						return value;
				}
			}
			else
			{
				if (value == null)
					return value;

				// String.Replace throws on an empty search string, so an empty search leaves the
				// value as it is in case-sensitive mode.
				if (matchCase)
					return findText.Length > 0 ? value.Replace(findText, replaceText) : value;
				else
					return Regex.Replace(value, Regex.Escape(findText), replaceText.Replace("$", "$$"), RegexOptions.IgnoreCase);
			}
		}

		/// <summary>
		/// Searches the chosen column for the next matching employee, wrapping around the list,
		/// then selects that row and opens the matching cell for editing.
		/// </summary>
		private void findText(string findText, bool matchCase, bool matchEntireCellContents)
		{
			// Get search column
			if (EmployeeGridColumnManager.Selector.SelectedColumns.Count != 0)
			{
				// A selected column resets the last match, so the search starts from the first
				// employee; without a selection it continues after the last match.
				m_lastSearchColumn = EmployeeGridColumnManager.Selector.SelectedColumns[0];
				m_lastFoundEntity = null;
			}
			if (m_lastSearchColumn == null) return;

			// Get search index
			int searchStartIdx = -1;
			string columnPath = m_lastSearchColumn.GetColumnPath();
			// If the last matched entity is gone, IndexOf gets null and returns -1, so the search
			// starts at index 0.
			if (m_lastFoundEntity != null)
			{
				EmployeeViewModel lastVm = WindowVm.Employees.Where(vm => vm.Entity == m_lastFoundEntity).SingleOrDefault();
				searchStartIdx = WindowVm.Employees.IndexOf(lastVm);
			}

			searchStartIdx++;
			if (searchStartIdx >= WindowVm.Employees.Count) searchStartIdx = 0;

			// The search order runs from the start index to the end and then wraps: with 5
			// employees and the last match at index 3 the order is 4, 0, 1, 2, 3.
			var searchIndexes = Enumerable.Range(searchStartIdx, WindowVm.Employees.Count - searchStartIdx).ToList();
			if (searchStartIdx > 0) searchIndexes.AddRange(Enumerable.Range(0, searchStartIdx));

			// Search
			foreach (int searchIdx in searchIndexes)
			{
				EmployeeViewModel vm = WindowVm.Employees[searchIdx];

				// Compare
				string compareValue = vm.Entity.Get<string>(columnPath, true);
				if (getIsSearchMatch(compareValue, findText, matchCase, matchEntireCellContents))
				{
					// Move to found one
					m_lastFoundEntity = vm.Entity;
					setSelectedEmployee(vm);
					// The current cell is set in the grid that owns the searched column before
					// editing begins, so the matched cell itself opens.
					var radGrid = (RadGridView)m_lastSearchColumn.DataControl;
					radGrid.CurrentCellInfo = new GridViewCellInfo(vm, m_lastSearchColumn);
					radGrid.BeginEdit();
					break;
				}
			}
		}
		/// <summary>
		/// Whole-cell mode compares for equality; partial mode checks containment, lower-casing
		/// both sides when case is ignored, and a null value never matches in partial mode.
		/// </summary>
		private bool getIsSearchMatch(string value, string text, bool matchCase, bool matchEntireCellContents)
		{
			if (matchEntireCellContents)
			{
				if (matchCase) return text == value;
				else return String.Equals(text, value, StringComparison.CurrentCultureIgnoreCase);
			}
			else
			{
				if (matchCase) return value != null && value.Contains(text);
				else return value != null && value.ToLower().Contains(text.ToLower());
			}
		}

		private void EmployeeColumnSort_Click(object sender, RoutedEventArgs e)
		{
			employeeColumnSort();
		}
		private void employeeColumnSort()
		{
			string columnPath = EmployeeGridColumnManager.Selector.SelectedColumns[0].GetColumnPath();

			sort(columnPath, m_employeeSortDirections);
		}

		private void EmployeeColumnImportCsvFile_Click(object sender, RoutedEventArgs e)
		{
			columnImportCsvFile();
		}
		/// <summary>
		/// Imports values for the selected column from a file of "ssn,value" lines, matching
		/// employees by SSN with dashes removed on both sides.
		/// </summary>
		private void columnImportCsvFile()
		{
			OpenFileDialog dlg = new OpenFileDialog() { Filter = "All Files|*.*", Title = "Select Import File" };
			bool? res = dlg.ShowDialog(PreparerWindow.Instance);
			if (!res.HasValue || !res.Value)
				return;	// No file to import							
			
			try
			{
				string[] lines = System.IO.File.ReadAllLines(dlg.FileName);
				string columnPath = EmployeeGridColumnManager.Selector.SelectedColumns[0].GetColumnPath();
				var resultDict = new Dictionary<EmployeeViewModel, string>();
				var errDict = new Dictionary<string, string>();
				bool first = true;
				foreach (var line in lines)
				{
					string[] parts = line.Split(",".ToCharArray());
					// Lines with fewer than two comma-separated parts are skipped, and parts after
					// the second are ignored.
					if (parts.Length < 2)
						continue;
					
					string ssn = parts[0].Replace("-", "");

					// SingleOrDefault throws when two employees share an SSN; the catch below
					// reports that as an import failure and applies nothing.
					EmployeeViewModel empVm = WindowVm.Employees.Where(vm => ((Employee)vm.Employee).Ssn != null && ((Employee)vm.Employee).Ssn.Replace("-", "") == ssn).SingleOrDefault();
					if (empVm == null)
					{
						// Unmatched lines before the first matched line are skipped silently, so a
						// header row is not reported; later unmatched lines are collected as
						// errors keyed by SSN.
						if (!first)
							errDict[ssn] = parts[1];
						continue;
					}
					
					// A later line for the same employee overwrites the earlier value.
					resultDict[empVm] = (string)ValueCoercion.Coerce(parts[1], typeof(string));
					first = false;
				}

				if (errDict.Count > 0)
				{
					// If the user declines the error list, no values are applied.
					if (!new ImportCsvFileErrorsWindow() { Owner = PreparerWindow.Instance }.ShowDialog(errDict))
						return; // Do not apply any changes			
				}
				
				// Values are applied only after all lines are read, each followed by the
				// employee's syncretize handlers and validation.
				foreach(var r in resultDict)
				{
					EmployeeUiShared.SetEmployeeProperty(r.Key, columnPath, r.Value);
					EntityDefManager.Instance.RunSyncretizeHandlers(r.Key.Employee);
					ValidationManager.Instance.ValidateEmployeeData(WindowVm.CompanyVm.Company, r.Key.Employee);
				}
			}
			catch (Exception ex)
			{
				// File, parse and lookup failures end up here and are shown as a message, with
				// nothing applied.
				MessageBox.Show("Unable to import the file: " + ex.Message, "Import File", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// A sender that is not a Label marks the event handled so the menu does not open;
		/// otherwise the column manager decides.
		/// </summary>
		private void EmployeeColumnContextMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			// Handle the case where we're in the middle of a header drag/select
			Label header = sender as Label;
			if (header == null)
			{
				e.Handled = true;
				return;
			}
			if (!EmployeeGridColumnManager.OnContextMenuOpening((GridViewHeaderCell)header.Parent, header.ContextMenu, header.Content.ToString()))
				e.Handled = true;
		}

		private void EmployeeColumnFindAndReplace_Click(object sender, RoutedEventArgs e)
		{
			columnFindAndReplace();
		}
		private void columnFindAndReplace()
		{
			if (m_findDialog != null) return;	// Already opened window

			FindDialog dlg = new FindDialog() { Owner = PreparerWindow.Instance };
			m_findDialog = dlg;
			dlg.Closed += (s, e2) => { m_findDialog = null; };
			dlg.Show(true, findText, replaceText);
		}
		
		#endregion
		#region "Row Header Commands"

		public void HandleControlKey(Key key)
		{
			// Clipboard keys are ignored unless a grid cell has keyboard focus or a column is
			// selected in either column manager, so typing in a form field is not turned into a
			// column operation.
			if (Keyboard.FocusedElement.GetType() != typeof(GridViewCell) && EmployeeGridColumnManager.Selector.SelectedColumns.Count == 0 && CoveredIndividualGridColumnManager.Selector.SelectedColumns.Count == 0)
				return;	// Prevent the column operations when the user is editing a cell

			switch (key)
			{
				case Key.C: Copy(); break;
				case Key.V: Paste(); break;
				case Key.X: Cut(); break;
			}
		}

		private void EmployeeRowCut_Click(object sender, RoutedEventArgs e)
		{
			employeeRowCut();
		}
		/// <summary>
		/// Copies the row first, then clears its covered individuals and its data; rejected
		/// employees are left untouched.
		/// </summary>
		private void employeeRowCut()
		{
			Employee employee = (Employee)((EmployeeViewModel)leftGrid.SelectedItem).Employee;
			if (employee == null) return;
			if (employee.AcdStatus == AcdStatus.Rejected)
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
		/// Writes the row as tab-terminated values: the left grid's columns after its first, then
		/// the right grid's columns; employeeRowPaste reads values back in the same column order.
		/// </summary>
		private void employeeRowCopy()
		{
			var entity = ((EmployeeViewModel)leftGrid.SelectedItem).Entity;
			if (entity == null) return;

			StringBuilder sb = new StringBuilder();
			bool first = false;
			foreach (GridViewColumn column in leftGrid.Columns)
			{
				if (!first) { first = true; continue; }

				// Each column is cast to GridViewBoundColumnBase, so both grids are expected to
				// hold only bound columns apart from the skipped first one.
				string columnPath = ((GridViewBoundColumnBase)column).GetColumnPath();
				object value = entity.Get(columnPath);
				if (value == null) value = "";
				sb.Append(value);
				sb.Append("\t");
			}

			// Append rightmost column
			foreach (GridViewColumn column in rightGrid.Columns)
			{
				string columnPath = ((GridViewBoundColumnBase)column).GetColumnPath();
				object value = entity.Get(columnPath);
				if (value == null) value = "";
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
		/// Fills the selected employee's columns in the order employeeRowCopy wrote them and stops
		/// when the values run out.
		/// </summary>
		private void employeeRowPaste()
		{
			EmployeeViewModel employee = (EmployeeViewModel)leftGrid.SelectedItem;
			if (employee == null) return;
			if (employee.Entity.AcdStatus == AcdStatus.Rejected)
				return;

			// A trailing tab leaves an empty last element, e.g. "a\tb\tc\t" gives ["a", "b", "c",
			// ""], so a fourth column, if any, is set to "".
			List<string> txtParts = Clipboard.GetText().Split("\t".ToCharArray()).ToList();
			if (txtParts.Count == 0) return;

			int idx = 0;
			bool first = false;
			foreach (GridViewColumn column in leftGrid.Columns)
			{
				if (!first) { first = true; continue; }

				if (idx >= txtParts.Count) break;
				string columnPath = ((GridViewBoundColumnBase)column).GetColumnPath();
				EmployeeUiShared.SetEmployeeProperty(employee, columnPath, txtParts[idx++]);
			}

			// Handle rightmost column
			foreach (GridViewColumn column in rightGrid.Columns)
			{
				if (idx >= txtParts.Count) break;
				string columnPath = ((GridViewBoundColumnBase)column).GetColumnPath();
				EmployeeUiShared.SetEmployeeProperty(employee, columnPath, txtParts[idx++]);
			}
		}

		private void EmployeeRowDelete_Click(object sender, RoutedEventArgs e)
		{
			// Employee
			RemoveSelectedEmployee();
		}

		private void EmployeeRowInsert_Click(object sender, RoutedEventArgs e)
		{
			AddEmployee();
		}

		/// <summary>
		/// Employee column selection takes precedence over covered individual column selection,
		/// which takes precedence over selected covered individual rows.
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
		/// The menu's placement target is a row number presenter inside a cell, whose parent row's
		/// item is the employee the menu was opened on.
		/// </summary>
		private void EmployeeRowContextMenu_Opened(object sender, RoutedEventArgs e)
		{
			ContextMenu menu = (ContextMenu)sender;

			var employeeRow = ((GridViewCell)((RowNumberPresenter)menu.PlacementTarget).Parent).ParentRow.Item;

			// This is necessary because when opening up a right-click menu, no cell is selected, 
			// and any operation (such as insert row, paste, and cut will be performed on the wrong 
			// row (either the last row or row 0).
			setSelectedEmployee((EmployeeViewModel)employeeRow);

			// In correction mode the "Remove Multiple" item is disabled; exactly one menu item
			// starting with that text must exist.
			if (WindowVm.IsCorrectionMode)
				menu.Items.OfType<MenuItem>().Where(m => m.Header.ToString().StartsWith("Remove Multiple")).SingleOrDefault().IsEnabled = false;
		}

		#endregion
		#region "Covered Individual Row Header Commands"

		private void CoveredIndividualColumnCopy_Click(object sender, RoutedEventArgs e)
		{
			coveredIndividualColumnCopy();
		}
		/// <summary>
		/// Skips rows whose field is disabled or that are Rejected, writing one line per remaining
		/// row in grid order.
		/// </summary>
		private void coveredIndividualColumnCopy()
		{
			string columnPath = CoveredIndividualGridColumnManager.Selector.SelectedColumns[0].GetColumnPath();
			RadGridView grid = ((RadGridView)CoveredIndividualGridColumnManager.Selector.SelectedColumns[0].DataControl);

			StringBuilder txt = new StringBuilder();
			foreach (CoveredIndividualViewModel vm in grid.Items)
			{
				if (vm.Entity.GetIsDisabledField(columnPath) || vm.Entity.AcdStatus == AcdStatus.Rejected)
					continue;
				txt.AppendLine((vm.Entity.Get(columnPath) ?? "").ToString());
			}

			Clipboard.SetDataObject(txt.ToString());
		}

		private void CoveredIndividualColumnPaste_Click(object sender, RoutedEventArgs e)
		{
			coveredIndividualColumnPaste();
		}
		private void coveredIndividualColumnPaste()
		{
			string columnPath = CoveredIndividualGridColumnManager.Selector.SelectedColumns[0].GetColumnPath();
			RadGridView grid = (RadGridView)CoveredIndividualGridColumnManager.Selector.SelectedColumns[0].DataControl;

			List<string> txtParts = Clipboard.GetText().Replace("\r", "").Split("\n".ToCharArray()).ToList();
			if (txtParts.Count == 0) return;

			// Paste is refused unless there is at least one line per row whose field is enabled
			// and that is not rejected. The trailing empty element left by a copied block counts
			// toward this total.
			if (txtParts.Count < grid.Items.OfType<CoveredIndividualViewModel>().Where(ci => !ci.Entity.GetIsDisabledField(columnPath) && ci.Entity.AcdStatus != AcdStatus.Rejected).Count())
			{
				MessageBox.Show("The clipboard contains fewer items than the grid.  Unable to paste.", "Paste Clipboard", MessageBoxButton.OK, MessageBoxImage.Hand);
				return;
			}

			// Values are assigned with Entity.Set in grid order to eligible rows, each row then
			// syncretized and validated, and the employee validated once at the end.
			int idx = 0;
			foreach (CoveredIndividualViewModel vm in grid.Items)
			{
				if (vm.Entity.GetIsDisabledField(columnPath) || vm.Entity.AcdStatus == AcdStatus.Rejected)
					continue;
				vm.Entity.Set(columnPath, txtParts[idx++]);

				EntityDefManager.Instance.RunSyncretizeHandlers(vm.CoveredIndividual);
				ValidationManager.Instance.ValidateCoveredIndividualData(WindowVm.CompanyVm.Company, WindowVm.SelectedEmployee.Employee, vm.CoveredIndividual);
			}
			ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);

			// The employee's covered individual error flag is refreshed after the validation
			// above.
			EmployeeUiShared.ResetSelectedEmployeeHasCoveredIndividualErrors();
		}

		private void CoveredIndividualRowCut_Click(object sender, RoutedEventArgs e)
		{
			coveredIndividualRowCut();
		}
		/// <summary>
		/// Copies the selected rows, then blanks the enabled fields after the first column on each
		/// non-rejected selected row.
		/// </summary>
		private void coveredIndividualRowCut()
		{
			if (coveredIndividualsGrid.SelectedItems.Count == 0) return;
			coveredIndividualRowCopy();

			foreach (CoveredIndividualViewModel covVm in coveredIndividualsGrid.SelectedItems)
			{
				if (covVm.Entity.AcdStatus == AcdStatus.Rejected)
					continue;
				bool first = false;
				foreach (GridViewColumn column in coveredIndividualsGrid.Columns)
				{
					if (!first) { first = true; continue; }
					string columnPath = ((GridViewBoundColumnBase)column).GetColumnPath();
					if (!covVm.Entity.GetIsDisabledField(columnPath))
						covVm.Entity.Set(columnPath, "");
				}
			}
		}

		private void CoveredIndividualRowCopy_Click(object sender, RoutedEventArgs e)
		{
			coveredIndividualRowCopy();
		}
		/// <summary>
		/// Walks the grid's Items and keeps the selected ones, so rows come out in display order
		/// rather than selection order, each as tab-terminated values followed by "\n"; rejected
		/// rows are included.
		/// </summary>
		private void coveredIndividualRowCopy()
		{
			StringBuilder sb = new StringBuilder();
			foreach (CoveredIndividualViewModel covVm in coveredIndividualsGrid.Items)
			{
				if (coveredIndividualsGrid.SelectedItems.Contains(covVm))
				{
					bool first = false;
					foreach (GridViewColumn column in coveredIndividualsGrid.Columns)
					{
						if (!first) { first = true; continue; }
						string columnPath = ((GridViewBoundColumnBase)column).GetColumnPath();
						object value = covVm.Entity.Get(columnPath);
						if (value == null) value = "";
						sb.Append(value);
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
		/// Applies only the first clipboard line to the single selected row; TrimEnd drops trailing
		/// tabs, so "A\tB\t\t" fills two columns and leaves the rest untouched.
		/// </summary>
		private void coveredIndividualRowPaste()
		{
			List<string> txtPartsLines = Clipboard.GetText().Replace("\r", "").Split("\n".ToCharArray()).ToList();
			if (txtPartsLines.Count == 0) return;
			string txt = txtPartsLines[0].TrimEnd();
			if (txt == "") return;

			// A row must be selected, since its AcdStatus is read without a null check.
			CoveredIndividualViewModel selectedCoveredIndividual = (CoveredIndividualViewModel)coveredIndividualsGrid.SelectedItem;
			if (selectedCoveredIndividual.Entity.AcdStatus == AcdStatus.Rejected)
				return;

			List<string> txtParts = txt.Split("\t".ToCharArray()).ToList();
			if (txtParts.Count == 0) return;

			int idx = 0;
			bool first = false;
			foreach (GridViewColumn column in coveredIndividualsGrid.Columns)
			{
				if (!first) { first = true; continue; }
				if (idx >= txtParts.Count) return;

				string columnPath = ((GridViewBoundColumnBase)column).GetColumnPath();
				// A disabled field still consumes its value, so later values stay with their own
				// columns.
				if (!selectedCoveredIndividual.Entity.GetIsDisabledField(columnPath))
					selectedCoveredIndividual.Entity.Set(columnPath, txtParts[idx]);
				idx++;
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
			ContextMenu menu = (ContextMenu)sender;

			// The right-clicked row is selected unless it is already part of the selection, so an
			// existing multi-row selection survives.
			CoveredIndividualViewModel covInfo = (CoveredIndividualViewModel)((GridViewCell)((RowNumberPresenter)menu.PlacementTarget).Parent).ParentRow.Item;
			if (!coveredIndividualsGrid.SelectedItems.Contains(covInfo))
				coveredIndividualsGrid.SelectedItem = covInfo;

			// Cut, copy and paste are disabled on the row that represents the employee themself.
			var coveredInd = coveredIndividual(covInfo.CoveredIndividual);

			((MenuItem)LogicalTreeHelper.FindLogicalNode(menu, "coveredIndividualCutMenuItem")).IsEnabled = !coveredInd.IsEmployee;
			((MenuItem)LogicalTreeHelper.FindLogicalNode(menu, "coveredIndividualCopyMenuItem")).IsEnabled = !coveredInd.IsEmployee;
			((MenuItem)LogicalTreeHelper.FindLogicalNode(menu, "coveredIndividualPasteMenuItem")).IsEnabled = !coveredInd.IsEmployee;
		}

		private void CoveredIndividualColumnCut_Click(object sender, RoutedEventArgs e)
		{
			coveredIndividualColumnCut();
		}
		/// <summary>
		/// Blanks the selected column on each row except the employee's own row and rejected rows,
		/// validating each row and then the employee.
		/// </summary>
		private void coveredIndividualColumnCut()
		{
			coveredIndividualColumnCopy();

			string columnPath = CoveredIndividualGridColumnManager.Selector.SelectedColumns[0].GetColumnPath();
			RadGridView grid = (RadGridView)CoveredIndividualGridColumnManager.Selector.SelectedColumns[0].DataControl;

			foreach (CoveredIndividualViewModel vm in grid.Items)
			{
				if (((CoveredIndividual)vm.Entity).IsEmployee || vm.Entity.AcdStatus == AcdStatus.Rejected)
					continue;
				vm.Entity.Set(columnPath, "");
				ValidationManager.Instance.ValidateCoveredIndividualData(WindowVm.CompanyVm.Company, WindowVm.SelectedEmployee.Employee, vm.CoveredIndividual);
			}
			ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);

			EmployeeUiShared.ResetSelectedEmployeeHasCoveredIndividualErrors();
		}

		private void CoveredIndividualHeader_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			CoveredIndividualGridColumnManager.OnColumnHeaderClick((GridViewHeaderCell)((Label)sender).Parent);
		}

		/// <summary>
		/// Suppresses this handler while it changes the selection itself.
		/// </summary>
		private bool m_isResettingSelectedCoveredIndividual;
		/// <summary>
		/// The covered individual left by the previous selection event; one that equals it is not
		/// validated again.
		/// </summary>
		private CoveredIndividualViewModel m_previouslySelectedCoveredIndividual;
		private void CoveredIndividualsGrid_SelectedCellsChanged(object sender, GridViewSelectedCellsChangedEventArgs e)
		{
			// Do not process for this event if we're in the midst of selecting a specific column or localized grid selection
			if (CoveredIndividualGridColumnManager.Selector.IsSelectingColumn) return;
			if (m_isResettingSelectionUnit) return;
			if (m_isResettingSelectedCoveredIndividual) return;
			
			CoveredIndividualGridColumnManager.Selector.SelectedColumns.Clear();

			// Compare from previous selected covered individual to find which one to validate if any
			CoveredIndividualViewModel newCi = null;
			CoveredIndividualViewModel oldCi = null;
			if (e.RemovedCells.Count > 0 && e.RemovedCells[0] != null)
				oldCi = (CoveredIndividualViewModel)e.RemovedCells[0].Item;
			if (e.AddedCells.Count > 0)
				newCi = (CoveredIndividualViewModel)e.AddedCells[0].Item;
			// A covered individual being left is syncretized and validated, followed by its
			// employee, under the same conditions as in the employee grid handler.
			if (oldCi != null && WindowVm.CoveredIndividuals.Contains(oldCi) && newCi != oldCi && oldCi != m_previouslySelectedCoveredIndividual)
			{
				EntityDefManager.Instance.RunSyncretizeHandlers(oldCi.CoveredIndividual);
				ValidationManager.Instance.ValidateCoveredIndividualData(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee, oldCi.CoveredIndividual);
				ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);
			}

			m_previouslySelectedCoveredIndividual = oldCi;
			m_isResettingSelectedCoveredIndividual = true;

			// When the grid's selection settings had to be changed, SelectedCoveredIndividual is
			// cleared first so the assignment below is a real change.
			if (!setToRowSelectionMode2()) WindowVm.SelectedCoveredIndividual = null;

			WindowVm.SelectedCoveredIndividual = newCi;
			
			m_isResettingSelectedCoveredIndividual = false;
		}

		/// <summary>
		/// Puts the covered individuals grid into Mixed units with Extended selection so row cut
		/// and copy can act on several rows; m_isResettingSelectionUnit suppresses the selection
		/// events raised by the change.
		/// </summary>
		private bool setToRowSelectionMode2()
		{
			bool isGridSelectionCorrect = true;

			if (coveredIndividualsGrid.SelectionUnit != GridViewSelectionUnit.Mixed || coveredIndividualsGrid.SelectionMode != System.Windows.Controls.SelectionMode.Single)
			{
				m_isResettingSelectionUnit = true;
				coveredIndividualsGrid.SelectionUnit = GridViewSelectionUnit.Mixed;
				coveredIndividualsGrid.SelectionMode = System.Windows.Controls.SelectionMode.Extended;
				m_isResettingSelectionUnit = false;
				isGridSelectionCorrect = false;
			}

			return isGridSelectionCorrect;
		}

		private void CoveredIndividualColumnContextMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			Label header = (Label)sender;
			var selectedHeader = (GridViewHeaderCell)header.Parent;
			var columnInQuestion = selectedHeader.DataColumn;
			// A right-click on an unselected column header selects that column first, so the menu
			// acts on it.
			if (!CoveredIndividualGridColumnManager.Selector.SelectedColumns.Contains(columnInQuestion))
				CoveredIndividualGridColumnManager.OnColumnHeaderClick((GridViewHeaderCell)header.Parent);

			// If item isn't Boolean, then hide this menu item
			MenuItem item = (MenuItem)LogicalTreeHelper.FindLogicalNode(header.ContextMenu, "coveredIndividualSelectDeselectMenuItem");
			// The select/deselect item is shown only when the first covered individual's value for
			// the column is a bool; no rows, or a null or non-bool value, hides it.
			if (WindowVm.CoveredIndividuals.Count == 0)
			{
				item.Visibility = Visibility.Collapsed;
				return;
			}
			string columnPath = columnInQuestion.GetColumnPath();
			object oValue = WindowVm.CoveredIndividuals[0].Entity.Get(columnPath);

			if (oValue == null || oValue.GetType() != typeof(bool))
			{
				item.Visibility = Visibility.Collapsed;
				return;
			}
			else
				item.Visibility = Visibility.Visible;
		}

		#endregion

		#region "Employee Nav Buttons"

		private void FirstEmployeeButton_Click(object sender, RoutedEventArgs e)
		{
			// Navigation needs a current selection; Prev stops at the first row and Next at the
			// last.
			if (WindowVm.SelectedEmployee == null || WindowVm.Employees.Count == 0) return;
			WindowVm.SelectedEmployee = WindowVm.Employees[0];
			leftGrid.ScrollIntoView(WindowVm.SelectedEmployee);
		}

		private void PrevEmployeeButton_Click(object sender, RoutedEventArgs e)
		{
			if (WindowVm.SelectedEmployee == null || WindowVm.Employees.Count == 0) return;
			int idx = WindowVm.Employees.IndexOf(WindowVm.SelectedEmployee);
			if (idx == 0) return;

			WindowVm.SelectedEmployee = WindowVm.Employees[idx - 1];
			leftGrid.ScrollIntoView(WindowVm.SelectedEmployee);
		}

		private void NextEmployeeButton_Click(object sender, RoutedEventArgs e)
		{
			if (WindowVm.SelectedEmployee == null || WindowVm.Employees.Count == 0) return;
			int idx = WindowVm.Employees.IndexOf(WindowVm.SelectedEmployee);
			if (idx == WindowVm.Employees.Count - 1) return;

			WindowVm.SelectedEmployee = WindowVm.Employees[idx + 1];
			leftGrid.ScrollIntoView(WindowVm.SelectedEmployee);
		}

		private void LastEmployeeButton_Click(object sender, RoutedEventArgs e)
		{
			if (WindowVm.SelectedEmployee == null || WindowVm.Employees.Count == 0) return;
			WindowVm.SelectedEmployee = WindowVm.Employees[WindowVm.Employees.Count - 1];
			leftGrid.ScrollIntoView(WindowVm.SelectedEmployee);
		}
		#endregion
		#region "Grid Edit Bug"

		/// <summary>
		/// This method fixes a bug where multiple clipboard commands (such as ctrl+v)
		/// can be activated incorrectly from a branch menu in the toolbar dropdown.
		/// </summary>
		private void grid_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			// Only ctrl+key combinations are of interest here
			if ((Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.Control)
			{
				return;
			}

			// At this point we are handling ctrl+key combinations, which are allowed.
			// Deal with individual keys here (we want to be specific)
			switch (e.Key)
			{
				// Ctrl with C, X, V, Z or A goes through to the grid; any other Ctrl combination
				// is marked handled during the preview so the grid never sees it.
				case Key.C:
				case Key.X:
				case Key.V:
				case Key.Z:
				case Key.A: return;
			}

			// No other ctrl+key combination is allowed
			e.Handled = true;
		}
		#endregion
		#region "Employee Grid Coloring"

		/// <summary>
		/// Rejected rows cannot be edited; otherwise the editor element is styled by type, and
		/// exactly one of the three preparers acts because each returns when the element is not its
		/// type.
		/// </summary>
		private void grid_PreparingCellForEdit(object sender, GridViewPreparingCellForEditEventArgs e)
		{
			bool isErrCell = false;

			GridViewCell parent = e.EditingElement.ParentOfType<GridViewCell>();
			Brush bg = null;
			if (parent != null)
			{
				if (((EntityViewModel)(parent.DataContext)).Entity.AcdStatus == AcdStatus.Rejected)
				{
					e.Cancel = true;
					parent.IsInEditMode = false;
					return;
				}
				bg = parent.Background;
			}
			// An error cell is recognised by its background being one of the two error brush
			// resources, compared by reference.
			isErrCell = bg != null && (bg == TryFindResource("ErrorBackgroundBrush") || bg == TryFindResource("HighlightedErrorBackgroundBrush"));
			
			e.EditingElement.SnapsToDevicePixels = true;
			_prepareCheckBoxCell(e, e.EditingElement as CheckBox, parent, isErrCell);
			_prepareTextBoxCell(e, e.EditingElement as TextBox, parent, isErrCell);
			_prepareComboBoxCell(e, e.EditingElement as ComboBox, parent, isErrCell);
		}
		private void _prepareCheckBoxCell(GridViewPreparingCellForEditEventArgs e, CheckBox checkBox, GridViewCell parent, bool isErrCell)
		{
			if (checkBox == null)
				return;

			// The check box takes the cell's DataContext so the binding set below resolves against
			// the row's view model.
			checkBox.DataContext = parent.DataContext;
			checkBox.Margin = new Thickness(1.2, 0, 0, 0);
			checkBox.Width = 14.4;
			checkBox.HorizontalAlignment = HorizontalAlignment.Center;
			checkBox.VerticalAlignment = VerticalAlignment.Stretch;

			// An edit that does not start with the mouse over the box is cancelled, so clicking
			// elsewhere in the cell does not toggle it. In an error cell the value is flipped by
			// hand after render if the click did not reach the box, and the error is raised again.
			var isMouseOver = checkBox.GetIsMouseOverElement(new Thickness(0, 0, -0.4, 0));
			if (isErrCell)
			{
				bool oldValue = checkBox.IsChecked.Value;
				Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() =>
				{
					if (isMouseOver && checkBox.IsChecked == oldValue)
					{
						checkBox.IsChecked = !checkBox.IsChecked;
						checkBox.GetBindingExpression(CheckBox.IsCheckedProperty)?.UpdateSource();
					}
					((PreparerWindow.ViewModel.EntityViewModel)e.Row.DataContext).Entity.FireForcePropertyChanged(((GridViewBoundColumnBase)parent.Column).GetColumnPath(), checkBox.IsChecked);
				}));
			}

			if (!isMouseOver)
				e.Cancel = true;

			// The 1 and X keys toggle the box from the keyboard.
			checkBox.KeyUp += (s2, e2) =>
			{
				if (e2.Key == Key.D1 || e2.Key == Key.X)
					checkBox.IsChecked = !checkBox.IsChecked;
			};

			// The binding updates the source as soon as the value changes rather than on focus
			// loss.
			checkBox.SetBinding(CheckBox.IsCheckedProperty, new Binding(((GridViewBoundColumnBase)e.Column).DataMemberBinding.Path.Path) { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });

			// Checking validates the selected employee when the box is in either employee grid,
			// otherwise the selected covered individual; unchecking does not trigger this handler.
			checkBox.Checked += (s2, e2) =>
			{
				var grid = (RadGridView)e.Column.DataControl;
				if (grid == leftGrid || grid == rightGrid)
					validateSelectedEmployee();
				else
					validateSelectedCoveredIndividual();
			};
		}

		private void _prepareTextBoxCell(GridViewPreparingCellForEditEventArgs e, TextBox textBox, GridViewCell parent, bool isErrCell)
		{
			if (textBox == null) return;
			textBox.DataContext = parent.DataContext;
			// In an error cell the current value is pushed again through FireForcePropertyChanged
			// as editing starts.
			if (isErrCell)
				((EntityViewModel)e.Row.DataContext).Entity.FireForcePropertyChanged(
					((GridViewBoundColumnBase)parent.Column).GetColumnPath(),
					textBox.Text);

			textBox.Padding = new Thickness(1, 4, 0, 0);
			// Columns formatted "0.00" are right aligned; all others are left aligned.
			textBox.TextAlignment = ((GridViewBoundColumnBase)e.Column).DataFormatString == "0.00" ? TextAlignment.Right : TextAlignment.Left;
			textBox.FontWeight = FontWeights.Normal;
			// Losing focus validates the employee or the covered individual, depending on which
			// grid owns the column.
			textBox.LostFocus += (s2, e2) =>
				{
					RadGridView column = (RadGridView)e.Column.DataControl;
					if (column == leftGrid || column == rightGrid)
						validateSelectedEmployee();
					else
						validateSelectedCoveredIndividual();
				};
		}
		private void _prepareComboBoxCell(GridViewPreparingCellForEditEventArgs e, ComboBox comboBox, GridViewCell parent, bool isErrCell)
		{
			if (comboBox == null) return;
			comboBox.DataContext = parent.DataContext;
			if (isErrCell)
				((EntityViewModel)e.Row.DataContext).Entity.FireForcePropertyChanged(
					((GridViewBoundColumnBase)parent.Column).GetColumnPath(),
					comboBox.SelectedValue);
			comboBox.Padding = new Thickness(8, 2, 0, 0);
			comboBox.FontWeight = FontWeights.Normal;
			comboBox.SelectionChanged += (s2, e2) =>
				{
					RadGridView column = (RadGridView)e.Column.DataControl;
					if (column == leftGrid || column == rightGrid)
						validateSelectedEmployee();
					else
						validateSelectedCoveredIndividual();
				};
			// Country code items show the code in a 20-unit text block, then " - ", then the name
			// produced by CountryCodeToCountryNameConverter.
			if (parent.DataColumn.GetColumnPath() == "CountryCode")
			{
				FrameworkElementFactory factory = new FrameworkElementFactory(typeof(StackPanel));
				factory.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);

				FrameworkElementFactory controlFactory1 = new FrameworkElementFactory(typeof(TextBlock));
				controlFactory1.SetValue(TextBlock.WidthProperty, 20.0);
				controlFactory1.SetBinding(TextBlock.TextProperty, new Binding());
				factory.AppendChild(controlFactory1);

				FrameworkElementFactory controlFactory2 = new FrameworkElementFactory(typeof(TextBlock));
				controlFactory2.SetValue(TextBlock.TextProperty, " - ");
				factory.AppendChild(controlFactory2);

				FrameworkElementFactory controlFactory3 = new FrameworkElementFactory(typeof(TextBlock));
				controlFactory3.SetBinding(TextBlock.TextProperty, new Binding { Converter = new CountryCodeToCountryNameConverter() });
				factory.AppendChild(controlFactory3);

				DataTemplate descriptionTemplate = new DataTemplate();
				descriptionTemplate.VisualTree = factory;

				comboBox.ItemTemplate = descriptionTemplate;
			}
		}

		/// <summary>
		/// With a covered individual selected, WindowVm.SelectedEmployee must also be set; the
		/// error flag is refreshed in either case.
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

		#endregion

		private void mainControl_Loaded(object sender, RoutedEventArgs e)
		{
			HelpIntegration.HookUiHelp(this, true);
		}

		#region "Employee Column Header Select/Deselect All"

		/// <summary>
		/// Turning the self-insured column over while the first employee's value is true asks for
		/// confirmation first; declining stops before any value changes.
		/// </summary>
		private void EmployeeColumnSelectDeselectAll_Click(object sender, RoutedEventArgs e)
		{
			string columnPath = EmployeeGridColumnManager.Selector.SelectedColumns[0].GetColumnPath();
			bool? emplSelfInsured = null;
			// Cover individual column deletion requires a warning
			if (columnPath == "IsEmployerSponsoredSelfInsured" && (bool)PreparerWindow.Instance.Vm.Employees[0].Entity.Get(columnPath))
			{
				bool? res = new CoveredIndividualRejectionAlertWindow4() { Owner = PreparerWindow.Instance }.ShowDialog();
				if (res == false || res == null)
					return;

				emplSelfInsured = true;
			}

			EmployeeUiShared.SelectDeselectAll(columnPath);

			// After a confirmed change, every employee's covered individuals are marked Rejected
			// under change tracking or removed otherwise, and the counts drop to 0.
			if (emplSelfInsured != null && (bool)emplSelfInsured)
			{
				foreach (EmployeeViewModel empVm in WindowVm.Employees)
				{
					if (Entity.IsChangeTrackingEnabled)
					{
						foreach (AcaSupport.Prototypes.CoveredIndividual cov in empVm.Employee.CoveredIndividuals)
							cov.AcdStatus = AcdStatus.Rejected;
					}
					else
						empVm.Employee.CoveredIndividuals.Clear();
					empVm.CoveredIndividualCount = 0;
				}
				EmployeeUiShared.ResetCoveredIndividuals(false);
				WindowVm.HasCoveredIndividuals = false;
			}
		}

		#endregion
		#region "Covered Individual Column Header Select/Deselect All"

		/// <summary>
		/// Sets every covered individual to the opposite of the first one's value, e.g. a first
		/// value of true makes all false; at least one row with a bool value must exist.
		/// </summary>
		private void CoveredIndividualColumnSelectDeselectAll(object sender, RoutedEventArgs e)
		{
			string columnPath = CoveredIndividualGridColumnManager.Selector.SelectedColumns[0].GetColumnPath();
			object oValue = WindowVm.CoveredIndividuals[0].Entity.Get(columnPath);

			foreach (CoveredIndividualViewModel vm in WindowVm.CoveredIndividuals)
			{
				vm.Entity.Set(columnPath, !(bool)oValue);
				ValidationManager.Instance.ValidateCoveredIndividualData(PreparerWindow.Instance.Vm.CompanyVm.Company, PreparerWindow.Instance.Vm.SelectedEmployee.Employee, vm.CoveredIndividual);
			}
			// Each covered individual is validated inside the loop, then the selected employee
			// once.
			validateSelectedEmployee();

			EmployeeUiShared.ResetSelectedEmployeeHasCoveredIndividualErrors();
		}
		#endregion

		#region "Employee Column Validations"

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
		/// <summary>
		/// Nine digits, ignoring dashes and surrounding spaces, are grouped 3-2-4, e.g. "123456789"
		/// becomes "123-45-6789"; anything else is returned exactly as typed.
		/// </summary>
		private string formatSsn(string ssn)
		{
			string str = ssn.Trim().Replace("-", "");
			if (!Regex.IsMatch(str, @"^[0-9]{9}$"))
				return ssn;

			str = str.Substring(0, 3) + "-" + str.Substring(3, 2) + "-" + str.Substring(5);
			return str;
		}

		private void EmpShareTextBox_LostFocus(object sender, RoutedEventArgs e)
		{
			TextBox tb = (TextBox)sender;
			tb.Text = formatDollars(tb.Text);
			validateSelectedEmployee();
		}
		/// <summary>
		/// Truncates toward zero to two decimal places using the current culture's number format,
		/// e.g. "12.349" gives 12.34 and "5" gives 5.00; empty or unparsable text comes back
		/// trimmed.
		/// </summary>
		private string formatDollars(string text)
		{
			string str = text.Trim();

			// If it is empty, return.
			if (str == "")
				return str;

			// It has some content. Try to parse it as decimal
			decimal num;
			if (!decimal.TryParse(str, out num))
				return str;

			// Multiplying by 0.01m gives the result a scale of two, which is why whole numbers
			// come back with ".00".
			num = decimal.Truncate(num * 100) * 0.01m;

			return num.ToString();
		}

		private void ZipCodeTextBox_LostFocus(object sender, RoutedEventArgs e)
		{
			TextBox tb = (TextBox)sender;
			tb.Text = formatZipCode(tb.Text);
			validateSelectedEmployee();
		}
		/// <summary>
		/// Five to nine digits, ignoring dashes and surrounding spaces, are accepted; five stay as
		/// they are and longer values get a dash after the fifth digit, e.g. "123456789" becomes
		/// "12345-6789" and "123456" becomes "12345-6".
		/// </summary>
		private string formatZipCode(string zipCode)
		{
			string str = zipCode.Trim().Replace("-", "");
			if (!Regex.IsMatch(str, @"^[0-9]{5,9}$"))
				return zipCode;

			if (str.Length == 5)
				return str;

			return str.Substring(0, 5) + "-" + str.Substring(5);
		}		
		#endregion

		/// <summary>
		/// The tooltip is suppressed unless the cell's column has an error with hover text whose
		/// StepIndex is not past the current step; the first such error's hover text is shown.
		/// </summary>
		private void CoveredIndividualsGrid_ToolTipOpening(object sender, ToolTipEventArgs e)
		{
			e.Handled = true;
			FrameworkElement border = (FrameworkElement)sender;
			GridViewCell cell = (GridViewCell)border.TemplatedParent;
			EntityViewModel rowVm = (EntityViewModel)cell.DataContext;
			if (rowVm == null)
			{
				border.ToolTip = " ";
				return;
			}

			var column = cell.DataColumn;
			string property = column.GetColumnPath();
			var validationError = rowVm.ValidationErrors.FirstOrDefault(err => err.PropertyName == property
				&& err.StepIndex <= PreparerWindow.Instance.Vm.CurrentStep.StepIndex);
			if (validationError == null)
			{
				border.ToolTip = " ";
				return;
			}

			if (!String.IsNullOrEmpty(validationError.HoverText))
			{
				e.Handled = false;
				border.ToolTip = validationError.HoverText;
			}
		}

		/// <summary>
		/// On the row that represents the employee, the SSN, date of birth and name fields cannot
		/// be edited here.
		/// </summary>
		private void coveredIndividualsGrid_BeginningEdit(object sender, GridViewBeginningEditRoutedEventArgs e)
		{
			EmployeeGridColumnManager.Selector.SelectedColumns.Clear();
			CoveredIndividualViewModel cov = (CoveredIndividualViewModel)e.Cell.DataContext;
			if (coveredIndividual(cov.CoveredIndividual).IsEmployee)
			{
				string columnPath = e.Cell.DataColumn.GetColumnPath();
				if (columnPath == "Ssn" || columnPath == "Dob" || columnPath == "FirstName" || columnPath == "MiddleName" || columnPath == "LastName" || columnPath == "Suffix")
					e.Cancel = true;
			}
		}

		private void DefaultEmployeeTextbox_LostFocus(object sender, RoutedEventArgs e)
		{
			validateSelectedEmployee();
		}

		/// <summary>
		/// The employee left by the previous selection event; employeeGrids_SelectedCellsChanged
		/// does not syncretize it again.
		/// </summary>
		private EmployeeViewModel m_previouslySelectedEmployee;

		/// <summary>
		/// Revalidation is skipped while a selection change is being applied programmatically.
		/// </summary>
		private void EmployeeControl_Revalidate(object sender, RoutedEventArgs e)
		{
			if (m_isResettingSelectedEmployee) return;
			validateSelectedEmployee();
		}

		private void EmployeeRowDeleteMultiple_Click(object sender, RoutedEventArgs e)
		{
			RemoveMultipleEmployees();
		}

		public void HandleMenu(MenuItem menu)
		{
			// Do nothing
		}


		/// <summary>
		/// Not available in correction mode; after the dialog both employee grids' DataContext is
		/// set to null and back so their bindings read the changed data.
		/// </summary>
		public void RemoveMultipleEmployees()
		{
			if (WindowVm.IsCorrectionMode)
				return;

			new RemoveMultipleEmployeesWindow() { Owner = PreparerWindow.Instance }.ShowDialog(m_acaDoc.Company);

			// Update employee grids
			var dataContext = leftGrid.DataContext;
			leftGrid.DataContext = null;
			leftGrid.DataContext = dataContext;
			rightGrid.DataContext = null;
			rightGrid.DataContext = dataContext;
		}

		/// <summary>
		/// Not available in correction mode; needs a selected employee, and the covered individuals
		/// view is reset after the dialog.
		/// </summary>
		public void RemoveMultipleCoveredIndividuals()
		{
			if (WindowVm.IsCorrectionMode)
				return;

			new RemoveMultipleCoveredIndividualsWindow() { Owner = PreparerWindow.Instance }.ShowDialog(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);

			EmployeeUiShared.ResetCoveredIndividuals(false);
		}

		private void CoveredIndividualRowDeleteMultiple_Click(object sender, RoutedEventArgs e)
		{
			if (WindowVm.IsCorrectionMode)
				return;

			new RemoveMultipleCoveredIndividualsWindow() { Owner = PreparerWindow.Instance }.ShowDialog(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);
			EmployeeUiShared.ResetCoveredIndividuals(false);
		}

		private void EmployeeRowInsertMultiple_Click(object sender, RoutedEventArgs e)
		{
			AddMultipleEmployees();
		}
		/// <summary>
		/// Each new employee is added through addEmployee, which selects it, so the last one ends
		/// up selected while the first is scrolled into view.
		/// </summary>
		public void AddMultipleEmployees()
		{
			int count = 0;
			if (new AddMultipleEmployeesWindow() { Owner = PreparerWindow.Instance }.ShowDialog(ref count) == false)
				return;

			EmployeeViewModel first = null;
			for (int i = 0; i < count; i++)
			{
				EmployeeViewModel vm = addEmployee();
				if (i == 0) first = vm;
			}

			// Scroll into view
			leftGrid.ScrollIntoView(first);

			// Set focus to the SSN field
			tabControl.SelectedItem = employeeEntryTab;
			ssnTextbox.Focus();
		}
		/// <summary>
		/// Needs a selected employee, since addCoveredIndividual adds each new row to that employee
		/// and selects it.
		/// </summary>
		public void AddMultipleCoveredIndividuals()
		{
			int count = 0;
			if (new AddMultipleCoveredIndividualsWindow() { Owner = PreparerWindow.Instance }.ShowDialog(ref count) == false)
				return;

			CoveredIndividualViewModel first = null;
			for (int i = 0; i < count; i++)
			{
				CoveredIndividualViewModel vm = addCoveredIndividual();
				if (i == 0) first = vm;
			}

			// Scroll into view
			coveredIndividualsGrid.ScrollIntoView(first);

			tabControl.SelectedItem = coveredIndividualsTab;
		}

		private void CoveredIndividualRowAddMultiple_Click(object sender, RoutedEventArgs e)
		{
			AddMultipleCoveredIndividuals();
		}
		/// <summary>
		/// Saves and restores the suppression flag instead of clearing it, so a call made while the
		/// flag is already raised keeps it raised for the caller.
		/// </summary>
		private void setSelectedEmployee(EmployeeViewModel employeeVm)
		{
			bool originalResetFlag = m_isResettingSelectedEmployee;
			m_isResettingSelectedEmployee = true;

			leftGrid.SelectedItem = employeeVm;
			WindowVm.SelectedEmployee = employeeVm;
			EmployeeUiShared.ResetCoveredIndividuals(false);

			m_isResettingSelectedEmployee = originalResetFlag;
		}

		/// <summary>
		/// Ignored during programmatic selection; the special covered individual behaviour is
		/// applied here only when change tracking is off.
		/// </summary>
		private void SelfInsuredCheckBox_Checked(object sender, RoutedEventArgs e)
		{
			if (m_isResettingSelectedEmployee) return;

			if (!Entity.IsChangeTrackingEnabled)
				EmployeeUiShared.ApplySpecialCoveredIndividualBehavior(WindowVm.SelectedEmployee, true);

			validateSelectedEmployee();
		}

		private void SelfInsuredCheckBox_Unchecked(object sender, RoutedEventArgs e)
		{
			if (m_isResettingSelectedEmployee) return;

			// Looks for an active covered individual whose SSN, with dashes removed and null read
			// as empty, differs from the employee's own.
			if (WindowVm.SelectedEmployee.Employee.CoveredIndividuals.Any(ci => (coveredIndividual(ci).Ssn ?? "").Replace("-", "") != (employee(WindowVm.SelectedEmployee.Employee).Ssn ?? "").Replace("-", "")
				&& ci.AcdStatus != AcdStatus.Rejected && ci.AcdStatus != AcdStatus.Validated))
			{
				var win = new CoveredIndividualRejectionAlertWindow3() { Owner = PreparerWindow.Instance };
				bool? res = win.ShowDialog();
				// Confirming rejects the covered individuals under change tracking or removes them
				// otherwise, and clears the counts and the visible list; declining sets the
				// employee back to self-insured.
				if (res == true)
				{
					if (Entity.IsChangeTrackingEnabled)
					{
						foreach (AcaSupport.Prototypes.CoveredIndividual cov in WindowVm.SelectedEmployee.Employee.CoveredIndividuals)
							cov.AcdStatus = AcdStatus.Rejected;
					}
					else
						WindowVm.SelectedEmployee.Employee.CoveredIndividuals.Clear();
					WindowVm.SelectedEmployee.CoveredIndividualCount = 0;
					PreparerWindow.Instance.Vm.HasCoveredIndividuals = false;
					WindowVm.CoveredIndividuals.Clear();
					EmployeeUiShared.ResetCoveredIndividuals(false);
				}
				else
					employee(WindowVm.SelectedEmployee.Employee).IsEmployerSponsoredSelfInsured = true;
			}
			else if (!Entity.IsChangeTrackingEnabled)
				EmployeeUiShared.ApplySpecialCoveredIndividualBehavior(WindowVm.SelectedEmployee, false);

			validateSelectedEmployee();
		}
	}
	#endregion
}
