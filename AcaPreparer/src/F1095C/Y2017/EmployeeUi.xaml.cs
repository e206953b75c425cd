/*
 * Drives the employee step of the form-preparation flow. Each employee is shown as one row split
 * across a left and a right grid, with a covered-individual grid for the selected employee and a
 * detail tab. Init wraps each company employee in an EmployeeViewModel in WindowVm.Employees,
 * hooks the shared property-change handler, selects the first row and queues a one-off check of
 * covered individuals. SetStep switches StepMode, which recomputes which properties each row
 * highlights, from the columns' categories. Edits go through EmployeeUiShared.SetEmployeeProperty
 * or Entity.Set, then syncretize handlers, then ValidationManager, while the re-entrancy flags
 * stop programmatic selection changes from re-running the selection handlers. Column and row cut,
 * copy and paste, find and replace, sort and CSV import all act on the column picked through the
 * column managers' Selector.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Telerik.Windows.Controls.GridView;
using AcaSupport;
using AcaSupport.F1095C.Y2017;
using AcaPreparer.Y2017;
using Prototypes = AcaSupport.Prototypes;
using GridViewColumn = Telerik.Windows.Controls.GridViewColumn;
using Microsoft.Win32;
using Telerik.Windows.Controls;
using System.Text;
using System.Windows.Data;
using System.Text.RegularExpressions;
using System.Timers;
using System.ComponentModel;
using System.Windows.Documents;
using System.Windows.Threading;
using System.IO;
using AcaPreparer.F1095C.Y2023;

namespace AcaPreparer.F1095C.Y2017
{
	public partial class EmployeeUi : UserControl, IProcessStepUiNew, IEmployeeEditor
	{
		#region Member variables

		/// <summary>
		/// Document passed to Init; its Company is the one validated and passed to the lists and
		/// the removal dialogs.
		/// </summary>
		private AcaDoc m_acaDoc;
		private readonly List<PreparerWindow.ViewModel.EmployeeViewModel> m_selectedEmployees = new List<PreparerWindow.ViewModel.EmployeeViewModel>();
		/// <summary>
		/// False until the covered-individual grid has loaded once; only that first load forces its
		/// splitter shadows hidden.
		/// </summary>
		private bool hasLoaded;
		/// <summary>
		/// Becomes true once the covered-individual grid's horizontal scrollbar has been found and
		/// hooked; the ScrollChanged watcher then detaches itself.
		/// </summary>
		private bool hookedUpCoveredIndividualsGridScrollBars;
		/// <summary>
		/// Backing field for StepMode; assign through the property so the highlights are
		/// recomputed.
		/// </summary>
		private StepModes m_stepMode;
		public string MyGuid = Guid.NewGuid().ToString();
		/// <summary>
		/// Raised while a grid's SelectionUnit or SelectionMode is being reset, so the
		/// selected-cells handlers ignore the selection events that the switch raises.
		/// </summary>
		private bool m_isResettingSelectionUnit;
		/// <summary>
		/// Static, so it is shared by every instance. It is raised while the selected employee is
		/// changed in code, and the tab, selection, self-insured and revalidate handlers return
		/// early while it is set.
		/// </summary>
		private static bool m_isResettingSelectedEmployee;
		/// <summary>
		/// Employee that lost selection in the last selection change; a second event for the same
		/// row then skips the syncretize step.
		/// </summary>
		private PreparerWindow.ViewModel.EmployeeViewModel m_previouslySelectedEmployee;
		/// <summary>
		/// Find dialog that is open now; while it is non-null a second one is not opened, and the
		/// Closed handler resets it.
		/// </summary>
		private FindDialog m_findDialog;
		/// <summary>
		/// Column and entity of the last find hit; Find Next resumes after m_lastFoundEntity, and a
		/// single Replace writes into that entity's value in this column.
		/// </summary>
		private GridViewBoundColumnBase m_lastSearchColumn;
		private Entity m_lastFoundEntity;
		private bool m_isResettingSelectedCoveredIndividual;
		private PreparerWindow.ViewModel.CoveredIndividualViewModel m_previouslySelectedCoveredIndividual;
		/// <summary>
		/// Set when a left-grid cell starts editing and cleared when the edit ends.
		/// </summary>
		private bool m_isLeftGridInEditMode;

		/// <summary>
		/// Whether each grid's horizontal scroll is at the far left, so the splitter shadows are
		/// shown or hidden only when the scroll crosses that edge, not on every scroll step.
		/// </summary>
		private bool leftGridScrollAtLeftmost = true;
		private bool coveredIndividualsGridScrollAtLeftmost = true;

		/// <summary>
		/// Last sort direction per property path (true means ascending); each sort of the same
		/// property flips it.
		/// </summary>
		private Dictionary<string, bool> m_employeeSortDirections = new Dictionary<string, bool>();

		#endregion

		#region Helpers

		/// <summary>
		/// Casts the shared company to this form-year Company; the cast throws if the window holds
		/// another type.
		/// </summary>
		private Company get_company()
		{
			return (Company) WindowVm.CompanyVm.Company;
		}

		/// <summary>
		/// Narrows a prototype employee to this form year's Employee type, whose year-specific
		/// members this control reads and writes.
		/// </summary>
		private Employee AsEmployee(Prototypes.Employee employee)
		{
			return (Employee) employee;
		}

		private CoveredIndividual AsCoveredIndividual(Prototypes.CoveredIndividual coveredIndividual)
		{
			return (CoveredIndividual) coveredIndividual;
		}

		#endregion

		#region ViewModel

		public PreparerWindow.ViewModel WindowVm { get; set; }

		public ViewModel Vm { get; set; }

		/// <summary>
		/// Holds the dropdown lists that the XAML binds to. Being a DependencyObject with
		/// registered properties, it lets bindings see a list when loadLists assigns it.
		/// </summary>
		public class ViewModel : DependencyObject
		{
			public static DependencyProperty StatesProperty =
				DependencyProperty.Register("States", typeof(ObservableCollection<string>), typeof(ViewModel));

			public ObservableCollection<string> States
			{
				get { return (ObservableCollection<string>)GetValue(StatesProperty); }
				set { SetValue(StatesProperty, value); }
			}

			public static DependencyProperty CountryCodesProperty =
				DependencyProperty.Register("CountryCodes", typeof(ObservableCollection<string>), typeof(ViewModel));

			public ObservableCollection<string> CountryCodes
			{
				get { return (ObservableCollection<string>)GetValue(CountryCodesProperty); }
				set { SetValue(CountryCodesProperty, value); }
			}

			public static DependencyProperty OfferOfCoverageCodesProperty =
				DependencyProperty.Register("OfferOfCoverageCodes", typeof(ObservableCollection<string>), typeof(ViewModel));

			public ObservableCollection<string> OfferOfCoverageCodes
			{
				get { return (ObservableCollection<string>)GetValue(OfferOfCoverageCodesProperty); }
				set { SetValue(OfferOfCoverageCodesProperty, value); }
			}

			public static readonly DependencyProperty SafeHarborCodesProperty =
				DependencyProperty.Register("SafeHarborCodes", typeof(ObservableCollection<string>), typeof(ViewModel));

			public ObservableCollection<string> SafeHarborCodes
			{
				get { return (ObservableCollection<string>)GetValue(SafeHarborCodesProperty); }
				set { SetValue(SafeHarborCodesProperty, value); }
			}

			public static readonly DependencyProperty MonthsProperty =
				DependencyProperty.Register("Months", typeof(ObservableCollection<string>), typeof(ViewModel));

			public ObservableCollection<string> Months
			{
				get { return (ObservableCollection<string>)GetValue(MonthsProperty); }
				set { SetValue(MonthsProperty, value); }
			}

			public static readonly DependencyProperty MonthNumbersProperty =
				DependencyProperty.Register("MonthNumbers", typeof(ObservableCollection<string>), typeof(ViewModel));

			public ObservableCollection<string> MonthNumbers
			{
				get { return (ObservableCollection<string>)GetValue(MonthNumbersProperty); }
				set { SetValue(MonthNumbersProperty, value); }
			}
		}

		#endregion

		/// <summary>
		/// Hands this control's grids to the two column managers, so column selection, header
		/// clicks and edit menus can act across the left, right and covered-individual grids.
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

		#region IProcessStepUi Members

		/// <summary>
		/// Detaches the shared PropertyChanged handler from each employee so edits made after
		/// leaving the step no longer reach it, then drops the bindings.
		/// </summary>
		public void Cleanup()
		{
			foreach (var employeeVm in WindowVm.Employees)
				unsubscribeFromEvents(employeeVm);

			DataContext = null;
		}

		/// <summary>
		/// The left grid starts scrolled to the far left, so its splitter shadows begin hidden.
		/// Scrollbar syncing needs both grids loaded, so whichever grid loads second hooks it up.
		/// </summary>
		void leftGrid_Loaded(object sender, RoutedEventArgs e)
		{
			GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[leftGrid] = false;
			GridViewSplitterManager.FixHeaderRowColumnSplitters(leftGrid);
			GridViewSplitterManager.CollapseAllRowColumnSplitterShadows(leftGrid);

			if (rightGrid.IsLoaded) hookupLeftRightGridScrollbars();

			IndeterminateLoadingWindow.HideLoading();
		}

		/// <summary>
		/// Finds the template scrollbars by part name and hooks the vertical ones both ways and the
		/// left horizontal one. A part that is missing is skipped.
		/// </summary>
		private void hookupLeftRightGridScrollbars()
		{
			var leftGridVerticalScrollbar = leftGrid.ChildrenOfType<ScrollBar>().Where(b => b.Name == "PART_VerticalScrollBar").FirstOrDefault();
			if (leftGridVerticalScrollbar != null)
			{
				leftGridVerticalScrollbar.ValueChanged += leftGrid_VerticalScrollBar_ValueChanged;
			}

			var rightGridVerticalScrollbar = rightGrid.ChildrenOfType<ScrollBar>().Where(b => b.Name == "PART_VerticalScrollBar").FirstOrDefault();
			if (rightGridVerticalScrollbar != null)
			{
				rightGridVerticalScrollbar.ValueChanged += rightGrid_VerticalScrollBar_ValueChanged;
			}

			var leftGridHorizontalScrollbar = leftGrid.ChildrenOfType<ScrollBar>().Where(b => b.Name == "PART_HorizontalScrollBar").FirstOrDefault();
			if (leftGridHorizontalScrollbar != null)
			{
				leftGridHorizontalScrollbar.ValueChanged += leftGrid_HorizontalScrollBar_ValueChanged;
			}

			// Both grids get the tallest realized row height, so mirrored vertical offsets keep
			// each employee's two halves level. Max throws when a grid has no realized rows, for
			// example with no employees, and the empty catch then leaves the heights as they are.
			try
			{
				var leftGridLargestRowHeight = leftGrid.ChildrenOfType<GridViewRow>().Max(x => x.ActualHeight);
				var rightGridLargestRowHeight = rightGrid.ChildrenOfType<GridViewRow>().Max(x => x.ActualHeight);
				var largestRowHeight = leftGridLargestRowHeight >= rightGridLargestRowHeight
					? leftGridLargestRowHeight
					: rightGridLargestRowHeight;
				rightGrid.RowHeight = largestRowHeight;
				leftGrid.RowHeight = largestRowHeight;
			}
			catch { }

			Logger.Log("Initializing view mode...");

			// Setting StepMode here computes the first highlights, which needs both grids' columns
			// to exist.
			StepMode = StepModes.ContactInfo;
		}

		/// <summary>
		/// Each load fixes the header splitters again. The shadows stay collapsed unless the
		/// splitter-shadow map records them as visible, which happens after the grid is scrolled
		/// right.
		/// </summary>
		void coveredIndividualsGrid_Loaded(object sender, RoutedEventArgs e)
		{
			if (!hasLoaded)
			{
				GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[coveredIndividualsGrid] = false;
				GridViewSplitterManager.CollapseAllRowColumnSplitterShadows(coveredIndividualsGrid);
			}

			GridViewSplitterManager.FixHeaderRowColumnSplitters(coveredIndividualsGrid);

			if (!GridViewSplitterManager.AreSplitterShadowsVisibleForGrid.ContainsKey(coveredIndividualsGrid) ||
				!GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[coveredIndividualsGrid])
			{
				GridViewSplitterManager.CollapseRowColumnSplitterShadows(coveredIndividualsGrid, null, true);
			}

			hasLoaded = true;
		}

		/// <summary>
		/// Runs at Render priority so the grid's template exists once the tab is visible. When no
		/// horizontal scrollbar is found yet, for example because the content fits, it watches
		/// ScrollChanged and hooks the bar once it appears.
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
						{
							scrollViewer.ScrollChanged += coveredIndividualsGrid_ScrollViewer_ScrollChanged;
						}
					}
				}
			}), DispatcherPriority.Render);
		}

		/// <summary>
		/// Detaches itself once the scrollbar has been hooked, and on a change that shows the
		/// horizontal scrollbar it tries to hook it.
		/// </summary>
		private void coveredIndividualsGrid_ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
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
			var horizontalScrollbar = coveredIndividualsGrid.ChildrenOfType<ScrollBar>().Where(b => b.Name == "PART_HorizontalScrollBar").FirstOrDefault();
			if (horizontalScrollbar != null)
			{
				horizontalScrollbar.ValueChanged += coveredIndividualsGrid_HorizontalScrollBar_ValueChanged;
				hookedUpCoveredIndividualsGridScrollBars = true;
			}
		}

		#endregion

		/// <summary>
		/// Copies the left grid's vertical offset to the right grid; the next handler copies it
		/// back, so both halves of each row scroll together.
		/// </summary>
		void leftGrid_VerticalScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			rightGrid.ChildrenOfType<GridViewScrollViewer>().FirstOrDefault().ScrollToVerticalOffset(e.NewValue);
		}

		void rightGrid_VerticalScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			leftGrid.ChildrenOfType<GridViewScrollViewer>().FirstOrDefault().ScrollToVerticalOffset(e.NewValue);
		}

		/// <summary>
		/// Offsets up to 1 count as leftmost. Example: 0 to 5 shows the shadows once, 5 to 12 does
		/// nothing, and 12 to 0.5 hides them again.
		/// </summary>
		void leftGrid_HorizontalScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			if (e.NewValue <= 1f && !leftGridScrollAtLeftmost)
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
		/// Same leftmost tracking as the left grid, for the covered-individual grid's shadows.
		/// </summary>
		void coveredIndividualsGrid_HorizontalScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			if (e.NewValue <= 1f && !coveredIndividualsGridScrollAtLeftmost)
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

		#region Context menu methods



		private void RemoveEmployeeMenuItem_Click(object sender, RoutedEventArgs e)
		{
		}

		private void AddEmployeeMenuItem_Click(object sender, RoutedEventArgs e)
		{
		}

		#endregion

		#region Grids

		/// <summary>
		/// Selects the first employee, if any, once the right grid exists, since that selection
		/// drives the detail tab and the covered-individual list.
		/// </summary>
		void rightGrid_Loaded(object sender, RoutedEventArgs e)
		{
			if (leftGrid.IsLoaded) hookupLeftRightGridScrollbars();

			if (WindowVm.Employees.Count > 0)
				setSelectedEmployee(WindowVm.Employees[0]);
		}

		#endregion

		#region Methods

		/// <summary>
		/// Order matters here: WindowVm and a new ViewModel are set before the lists load, and
		/// DataContext is set to this control so XAML can bind to both Vm and WindowVm. The
		/// employee and covered-individual collections are then replaced with new ones built from
		/// the company.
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

			// show/hide unsupported columns
			sortByColumn.IsVisible = employees.Any(e => !string.IsNullOrEmpty(e.Get<string>("SortBy", true)));
			groupIdLabel.Visibility = sortByColumn.IsVisible ? Visibility.Visible : Visibility.Collapsed;
			groupIdTextbox.Visibility = sortByColumn.IsVisible ? Visibility.Visible : Visibility.Collapsed;

			// As with SortBy, a column and its detail field are shown only when at least one
			// employee has a non-empty value.
			employeeIdColumn.IsVisible = employees.Any(e => !string.IsNullOrEmpty(e.Get<string>("EmployeeId", true)));
			employeeIdLabel.Visibility = employeeIdColumn.IsVisible ? Visibility.Visible : Visibility.Collapsed;
			employeeIdTextbox.Visibility = employeeIdColumn.IsVisible ? Visibility.Visible : Visibility.Collapsed;

			// A null or false company value hides the self-insured column and checkbox.
			bool? isSelfInsured = WindowVm.CompanyVm.Company.Get<bool?>("IsSelfInsuredEmployer", true);
			selfInsuredColumn.IsVisible = isSelfInsured.HasValue && isSelfInsured.Value;
			selfInsuredCheckBox.Visibility = selfInsuredColumn.IsVisible ? Visibility.Visible : Visibility.Collapsed;

			WindowVm.Employees = new ObservableCollection<PreparerWindow.ViewModel.EmployeeViewModel>();
			WindowVm.CoveredIndividuals = new ObservableCollection<PreparerWindow.ViewModel.CoveredIndividualViewModel>();

			foreach (var employee in employees)
			{
				// CoveredIndividualOriginalCount keeps the count found at load, while
				// CoveredIndividualCount changes as rows are added or removed.
				var employeeVm = new PreparerWindow.ViewModel.EmployeeViewModel
				{
					Employee = employee,
					ValidationErrors = employee.PropertyValidationErrors,
					HighlightedProperties = new ObservableCollection<string>(),
					CoveredIndividualCount = employee.CoveredIndividuals.Count,
					CoveredIndividualOriginalCount = employee.CoveredIndividuals.Count
				};

				// Reset after wrapping so loading the employee is not counted as a change to its
				// covered individuals.
				employeeVm.Employee.HaveCoveredIndividualsChanged = false;

				WindowVm.Employees.Add(employeeVm);

				subscribeToEvents(employeeVm);
			}

			// With no employees nothing is selected and the covered-individual list is not reset.
			if (employees.Count > 0)
			{
				setSelectedEmployee(WindowVm.Employees[0]);
				EmployeeUiShared.ResetCoveredIndividuals(false);
			}

			// Evaluate employees with non ESI and CIs
			var timer2 = new DispatcherTimer()
			{
				Interval = new TimeSpan(100),
				IsEnabled = false
			};
			// The interval is 100 ticks, about 10 microseconds, so this runs on an early
			// dispatcher pass after Init returns and the dialog opens over a built screen.
			// Stopping the timer first makes it run once.
			timer2.Tick += (s, e) =>
			{
				timer2.Stop();

				// True when any employee not marked self-insured still has a covered individual
				// that is not deleted.
				var hasCIsForNonESIs = WindowVm.Employees.Any(emp => !AsEmployee(emp.Employee).IsEmployerSponsoredSelfInsured && emp.Employee.CoveredIndividuals.Any(ci => ci.AcdStatus != AcdStatus.Deleted));
				if (hasCIsForNonESIs)
				{
					bool? result = new CoveredIndividualRejectionAlertWindow2 { Owner = PreparerWindow.Instance }.ShowDialog();
					// On Yes, every employee that has non-deleted covered individuals is marked
					// self-insured and revalidated, including any that already were; No or closing
					// the dialog changes nothing.
					if (result.HasValue && result.Value) // yes
					{
						foreach (var employeeVm in WindowVm.Employees)
						{
							if (employeeVm.Employee.CoveredIndividuals.Any(ci => ci.AcdStatus != AcdStatus.Deleted))
							{
								AsEmployee(employeeVm.Employee).IsEmployerSponsoredSelfInsured = true;
								EmployeeUiShared.ApplySpecialCoveredIndividualBehavior(employeeVm, true);
								ValidationManager.Instance.ValidateEmployeeData(WindowVm.CompanyVm.Company, employeeVm.Employee);
							}
						}

						EmployeeUiShared.ResetCoveredIndividuals(false);
					}
				}
			};
			timer2.Start();
		}

		public void InitUpdate(AcaDoc acaDoc, PreparerWindow.ViewModel windowVm)
		{
		}

		/// <summary>
		/// Recomputes the company-specific lists before reading them. Each key must exist in its
		/// Lists map or the lookup throws. Months is not assigned here.
		/// </summary>
		void loadLists()
		{
			ListManager.Instance.CalculateLists(m_acaDoc.Company, true);

			// Export storage collections from ListManager
			Vm.OfferOfCoverageCodes = createDropdownListWithEmptySelection(ListManager.Instance.Lists["OfferOfCoverageCodes"]);
			Vm.SafeHarborCodes = createDropdownListWithEmptySelection(GlobalListManager.Instance.Lists["EmployeeSafeHarborCodes"]);
			Vm.CountryCodes = createDropdownListWithEmptySelection(GlobalListManager.Instance.Lists["CountryCodes"]);
			Vm.States = createDropdownListWithEmptySelection(GlobalListManager.Instance.Lists["States"]);
			Vm.MonthNumbers = createDropdownListWithEmptySelection(GlobalListManager.Instance.Lists["MonthNumbers"]);
		}

		/// <summary>
		/// Puts an empty entry first so a dropdown can be cleared. Example: ["A","B"] becomes
		/// ["","A","B"].
		/// </summary>
		private ObservableCollection<string> createDropdownListWithEmptySelection(ObservableCollection<string> items)
		{
			var dropdownList = new List<string> { "" };
			dropdownList.AddRange(items);
			return new ObservableCollection<string>(dropdownList);
		}

		/// <summary>
		/// Two delegates for the same method compare equal, so the new delegate built in
		/// unsubscribeFromEvents removes the one added here.
		/// </summary>
		void subscribeToEvents(PreparerWindow.ViewModel.EmployeeViewModel employeeVm)
		{
			employeeVm.Employee.PropertyChanged +=
				new PropertyChangedEventHandler(EmployeeUiShared.OnPropertyChanged);
		}

		void unsubscribeFromEvents(PreparerWindow.ViewModel.EmployeeViewModel employeeVm)
		{
			employeeVm.Employee.PropertyChanged -=
				new PropertyChangedEventHandler(EmployeeUiShared.OnPropertyChanged);
		}

		#endregion

		#region IProcessStepUi Members

		public UserControl Control
		{
			get { return this; }
		}

		/// <summary>
		/// Each step sets StepMode, chooses the tab, and scrolls the selected row to a column that
		/// belongs to that step. An unknown step changes nothing.
		/// </summary>
		public void SetStep(ProcessStep step)
		{
			if (step == ProcessStepFlow.EmployeeInfoContactInfoStep)
			{
				StepMode = StepModes.ContactInfo;
				tabControl.SelectedItem = employeeEntryTab;
				var selectedItem = leftGrid.SelectedItem;
				if (selectedItem != null)
				{
					leftGrid.ScrollIntoView(selectedItem, ssnColumn);
				}
			}
			else if (step == ProcessStepFlow.EmployeeInfoCoveredIndividualsStep)
			{
				StepMode = StepModes.CoveredIndividuals;
				tabControl.SelectedItem = coveredIndividualsTab;
				var selectedItem = leftGrid.SelectedItem;
				if (selectedItem != null)
				{
					leftGrid.ScrollIntoView(selectedItem, coveredIndividualsColumn);
				}
			}
			else if (step == ProcessStepFlow.EmployeeInfoElectronicDeliveryStep)
			{
				StepMode = StepModes.ElectronicDelivery;
				tabControl.SelectedItem = employeeEntryTab;
				var selectedItem = leftGrid.SelectedItem;
				if (selectedItem != null)
				{
					leftGrid.ScrollIntoView(selectedItem, emailAddressColumn);
				}
			}
			else if (step == ProcessStepFlow.EmployeeInfoCoverageStep)
			{
				// The old mode is read before it is replaced, because the EmpShare check below
				// runs only when arriving from the ElectronicDelivery step.
				var oldStepMode = StepMode;

				StepMode = StepModes.Coverage;
				tabControl.SelectedItem = employeeEntryTab;

				// check contradictions between *EmpShare and *_OFFER_OF_COV columns
				if (oldStepMode == StepModes.ElectronicDelivery)
				{
					// For each month key and AllYear, the employee is collected when that key's
					// offer is one of these codes and an EmpShare is filled. For AllYear, any of
					// the thirteen EmpShare fields counts; for a month, only that month's does.
					// Example: AllYearOffer in the list with only MarEmpShare set adds (employee,
					// "AllYear").
					var empShareOffers = new List<string>() { "1A", "1F", "1G", "1H", "1I" };
					var months = new List<string>() { "AllYear", "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec" };
					var adjustedEmployees = new List<Tuple<Employee, string>>();
					foreach (var empVm in WindowVm.Employees)
					{
						foreach (string month in months)
						{
							// A non-string value becomes null through the as cast, and null is
							// never in the code list.
							var offer = empVm.Employee.Get(month + "Offer");

							if (empShareOffers.Contains(offer as string))
							{
								if (month == "AllYear")
								{
									bool areAnyEmpShares = false;

									foreach (string m in months)
									{
										if (!String.IsNullOrEmpty(empVm.Employee.Get<string>(m + "EmpShare", true)))
										{
											areAnyEmpShares = true;
											break;
										}
									}

									if (!areAnyEmpShares) continue;
								}
								else
								{
									if (String.IsNullOrEmpty(empVm.Employee.Get<string>(month + "EmpShare", true)))
										continue;
								}

								adjustedEmployees.Add(new Tuple<Employee, string>(AsEmployee(empVm.Employee), month));
							}
						}
					}

					if (adjustedEmployees.Any())
					{
						var result = new EmployeeShareRejectionAlertWindow { Owner = PreparerWindow.Instance }.ShowDialog();
						// On confirmation an AllYear entry clears all thirteen EmpShare fields and
						// a month entry clears only that month's field. Declining leaves the
						// values as they are.
						if (result.Value)
						{
							foreach (var empTuple in adjustedEmployees)
							{
								if (empTuple.Item2 == "AllYear")
								{
									foreach (string m in months)
									{
										empTuple.Item1.Set(m + "EmpShare", "");
									}
								}
								else
								{
									empTuple.Item1.Set(empTuple.Item2 + "EmpShare", "");
								}
							}

							// An employee can appear once per month, so Distinct validates each
							// one once.
							foreach (var emp in adjustedEmployees.Select(em => em.Item1).Distinct())
							{
								ValidationManager.Instance.ValidateEmployeeData(WindowVm.CompanyVm.Company, emp);
							}
						}
					}
				}

				// Runs on every entry to the Coverage step, not only after the EmpShare check.
				EmployeeUiShared.ResetCoveredIndividuals(false);
			}
		}

		/// <summary>
		/// Validates every employee first, then the company.
		/// </summary>
		public void Validate()
		{
			ValidationManager.Instance.ValidateAllEmployees(m_acaDoc.Company);
			ValidationManager.Instance.ValidateCompanyData(m_acaDoc.Company);
		}

		#endregion

		/// <summary>
		/// Runs the syncretize handlers registered for the entity. This happens when a row loses
		/// selection, after adds, and after paste and import.
		/// </summary>
		void runEmployeeSyncretize(Prototypes.Employee employee)
		{
			EntityDefManager.Instance.RunSyncretizeHandlers(employee);
		}

		#region IEmployeeEditor Members

		/// <summary>
		/// Finds the employee that owns the error by EntityId and returns quietly if there is none.
		/// SingleOrDefault throws if two view models share the id. Switching to row selection first
		/// makes the selection assignment take effect.
		/// </summary>
		public void SetFocus(EntityValidationError error)
		{
			var employee = WindowVm.Employees
				.Where(e => e.Employee.EntityId == error.EntityId).SingleOrDefault();
			if (employee == null)
				return;

			setToRowSelectionMode();

			WindowVm.SelectedEmployee = employee;

			// An empty PropertyName names no field, so it only opens the covered-individuals tab.
			if (error.PropertyName == "")
			{
				tabControl.SelectedItem = coveredIndividualsTab;

				return;
			}

			// A matching control carries a Tag of ';'-separated "KEY|VALUE" entries. The first
			// control with the entry "PROP|<property name>" gets focus. Example: Tag "PROP|Ssn"
			// matches an error on Ssn.
			var control = FindVisualChild.GetAllChildren(this)
				.OfType<FrameworkElement>()
				.Where(c =>
				{
					var tag = c.Tag;
					if (tag == null)
						return false;

					foreach (var t in tag.ToString().Split(";".ToCharArray()))
					{
						var kv = t.Split("|".ToCharArray());
						if (kv.Length == 0)
							return false;
						if ((kv[0] == "PROP") && (kv[1] == error.PropertyName))
							return true;
					}
					return false;
				}).FirstOrDefault();

			if (control != null)
				control.Focus();

			// Employee errors open the entry tab; errors on any other entity open the
			// covered-individuals tab.
			if (error.EntityName == "Employee")
				tabControl.SelectedItem = employeeEntryTab;
			else
				tabControl.SelectedItem = coveredIndividualsTab;

			setFocusColumn(employee, error);
		}

		/// <summary>
		/// Scrolls to the first column bound to the error's property, searching the left grid and
		/// then the right grid; it does nothing when neither grid has one.
		/// </summary>
		private void setFocusColumn(PreparerWindow.ViewModel.EmployeeViewModel employee, EntityValidationError error)
		{
			foreach (var column in leftGrid.Columns.OfType<GridViewBoundColumnBase>())
			{
				if (column.GetColumnPath() == error.PropertyName)
				{
					leftGrid.ScrollIntoView(employee, column);
					return;
				}
			}

			foreach (var column in rightGrid.Columns.OfType<GridViewBoundColumnBase>())
			{
				if (column.GetColumnPath() == error.PropertyName)
				{
					rightGrid.ScrollIntoView(employee, column);
					return;
				}
			}
		}

		#endregion

		#region Event handlers

		private void AddCoveredIndividualLink_Click(object sender, RoutedEventArgs e)
		{
			AddCoveredIndividual();
		}

		private void JumpToCompanyInfoLink_Click(object sender, RoutedEventArgs e)
		{
			WindowVm.ValidationErrors.Clear();
			PreparerWindow.Instance.Vm.CurrentStep = ProcessStepFlow.CompanyInfoStep;
		}

		private void AddCoveredIndividualMenuItem_Click(object sender, RoutedEventArgs e)
		{
			AddCoveredIndividual();
		}

		public void AddEmployee()
		{
			finishAddEmployee(addEmployee());
		}

		public void AddExistingEmployee(Prototypes.Employee employee)
		{
			finishAddEmployee(addExistingEmployee(AsEmployee(employee)));
		}

		/// <summary>
		/// Brings the new row into view and focuses the SSN box on the entry tab so typing can
		/// start at once.
		/// </summary>
		private void finishAddEmployee(PreparerWindow.ViewModel.EmployeeViewModel employeeVm)
		{
			leftGrid.ScrollIntoView(employeeVm);
			tabControl.SelectedItem = employeeEntryTab;
			ssnTextbox.Focus();
		}

		/// <summary>
		/// A new employee with no country gets "US" before it is added.
		/// </summary>
		PreparerWindow.ViewModel.EmployeeViewModel addEmployee()
		{
			var employee = new Employee();
			if (String.IsNullOrEmpty(employee.CountryCode))
			{
				employee.CountryCode = "US"; // Set default country to USA (ACA-4284)
			}
			return addExistingEmployee(employee);
		}

		/// <summary>
		/// With change tracking on, the employee is marked New, so removing it later deletes it
		/// outright instead of marking it for correction. It is added to the company list and the
		/// view list in the same order, so the two lists stay aligned by index, and it becomes the
		/// selection.
		/// </summary>
		PreparerWindow.ViewModel.EmployeeViewModel addExistingEmployee(Employee employee)
		{
			if (Entity.IsChangeTrackingEnabled)
				employee.AcdStatus = AcdStatus.New;

			WindowVm.CompanyVm.Company.Employees.Add(employee);

			var employeeVm = new PreparerWindow.ViewModel.EmployeeViewModel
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

			return employeeVm;
		}

		public void AddCoveredIndividual()
		{
			addCoveredIndividual();
		}

		/// <summary>
		/// Requires a selected employee. The count is kept by hand next to the list, and the
		/// employee is validated again after the new covered individual.
		/// </summary>
		PreparerWindow.ViewModel.CoveredIndividualViewModel addCoveredIndividual()
		{
			var coveredIndividual = new CoveredIndividual();

			if (Entity.IsChangeTrackingEnabled)
				coveredIndividual.AcdStatus = AcdStatus.New;

			WindowVm.SelectedEmployee.Employee.CoveredIndividuals.Add(coveredIndividual);

			var coveredIndividualVm = EmployeeUiShared.CreateCoveredIndividualVm(coveredIndividual);

			WindowVm.CoveredIndividuals.Add(coveredIndividualVm);
			WindowVm.SelectedCoveredIndividual = coveredIndividualVm;

			WindowVm.SelectedEmployee.CoveredIndividualCount++;

			WindowVm.HasCoveredIndividuals = true;

			ValidationManager.Instance
				.ValidateCoveredIndividualData(WindowVm.CompanyVm.Company, WindowVm.SelectedEmployee.Employee, coveredIndividual);
			ValidationManager.Instance
				.ValidateEmployeeData(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);

			return coveredIndividualVm;
		}

		/// <summary>
		/// There are three paths. In correction mode an employee that is not New is never removed:
		/// confirming the dialog clears every EmpShare and sets AllYearOffer, and the method
		/// returns either way. Under change tracking a non-New employee is marked for correction
		/// and stays in the list and selected. Any other employee is removed from both lists.
		/// </summary>
		public void RemoveSelectedEmployee()
		{
			if (WindowVm.SelectedEmployee == null)
				return;

			var selectedEmployee = WindowVm.SelectedEmployee;

			if (WindowVm.IsCorrectionMode && selectedEmployee.Entity.AcdStatus != AcdStatus.New)
			{
				if (new RemoveEmployeeDeniedCorrections().ShowDialog(PreparerWindow.Instance).Value)
				{
					// Clear *EmpShare values and set All Year Offer = 1H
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

			PreparerWindow.ViewModel.EmployeeViewModel nextSelectedEmployee = null;

			// Pending cell edits are discarded before the row is changed or removed.
			leftGrid.CancelEdit();
			rightGrid.CancelEdit();

			if (Entity.IsChangeTrackingEnabled && selectedEmployee.Entity.AcdStatus != AcdStatus.New)
			{
				// mark employee as deleted
				m_isResettingSelectedEmployee = true;
				EmployeeUiShared.RemoveEmployeeForCorrection(selectedEmployee.Employee);
				m_isResettingSelectedEmployee = false;

				nextSelectedEmployee = selectedEmployee;
			}
			else
			{
				// remove employee
				var selectedEmployeeIndex = WindowVm.Employees.IndexOf(selectedEmployee);

				WindowVm.Employees.Remove(selectedEmployee);

				var employees2 = get_company().Employees;
				employees2.Remove(selectedEmployee.Employee);

				if (selectedEmployeeIndex >= employees2.Count)
					selectedEmployeeIndex--;

				if (selectedEmployeeIndex >= 0)
					nextSelectedEmployee = WindowVm.Employees[selectedEmployeeIndex];
				else
					nextSelectedEmployee = null;
			}

			// remove validation errors
			AggregatedSummaryValidationErrors.Instance.RemoveAll(e => e.EntityId == selectedEmployee.Entity.EntityId);

			SessionEdits.RemoveEmployee(selectedEmployee.Employee);

			EmployeeUiShared.ResetCoveredIndividuals(false);

			if (nextSelectedEmployee != null)
				WindowVm.SelectedEmployee = nextSelectedEmployee;
		}

		/// <summary>
		/// Deleted and overridden rows are ignored. The position used to choose the next selection
		/// counts only rows that are neither deleted nor overridden.
		/// </summary>
		public void RemoveSelectedCoveredIndividual()
		{
			if (WindowVm.SelectedCoveredIndividual == null
				|| WindowVm.SelectedCoveredIndividual.CoveredIndividual.AcdStatus == AcdStatus.Deleted
				|| WindowVm.SelectedCoveredIndividual.CoveredIndividual.AcdStatus == AcdStatus.Overridden)
			{
				return;
			}

			var selectedCoveredIndividual = WindowVm.SelectedCoveredIndividual;

			// remove validation errors
			AggregatedSummaryValidationErrors.Instance.RemoveAll(e => e.EntityId == selectedCoveredIndividual.Entity.EntityId);

			PreparerWindow.ViewModel.CoveredIndividualViewModel nextSelectedCoveredIndividual = null;

			coveredIndividualsGrid.CancelEdit();

			// get an index of a selected covered individual so we can select the next item
			var selectedCoveredIndividualIndex = WindowVm.CoveredIndividuals
				.Where(i => i.CoveredIndividual.AcdStatus != AcdStatus.Deleted && i.CoveredIndividual.AcdStatus != AcdStatus.Overridden)
				.FindIndex(i => i == selectedCoveredIndividual);

			if (Entity.IsChangeTrackingEnabled && selectedCoveredIndividual.CoveredIndividual.AcdStatus != AcdStatus.New)
			{
				// mark covered individual as deleted
				EmployeeUiShared.RemoveCoveredIndividualForCorrection(selectedCoveredIndividual.CoveredIndividual);

				nextSelectedCoveredIndividual = selectedCoveredIndividual;
			}
			else
			{
				// remove covered individual
				WindowVm.SelectedCoveredIndividual = null;

				WindowVm.CoveredIndividuals.Remove(selectedCoveredIndividual);
				AsEmployee(WindowVm.SelectedEmployee.Employee).CoveredIndividuals.Remove(selectedCoveredIndividual.CoveredIndividual);

				WindowVm.SelectedEmployee.CoveredIndividualCount--;

				if (WindowVm.SelectedEmployee.CoveredIndividualCount == 0)
				{
					WindowVm.HasCoveredIndividuals = false;
				}

				// Chooses a next row by position in the full list, clamped to the last row. The
				// visible-row pass below can then replace it.
				if (selectedCoveredIndividualIndex < WindowVm.CoveredIndividuals.Count)
				{
					nextSelectedCoveredIndividual = WindowVm.CoveredIndividuals[selectedCoveredIndividualIndex];
				}
				else if (WindowVm.CoveredIndividuals.Count > 0)
				{
					nextSelectedCoveredIndividual = WindowVm.CoveredIndividuals[WindowVm.CoveredIndividuals.Count - 1];
				}
			}

			// handle case where nextSelectedCoveredIndividual was deleted but remains in WindowVm.CoveredIndividuals
			var visibleCoveredIndividuals = WindowVm.CoveredIndividuals
				.Where(i => i.CoveredIndividual.AcdStatus != AcdStatus.Deleted && i.CoveredIndividual.AcdStatus != AcdStatus.Overridden);
			var visibleCoveredIndividualsCount = visibleCoveredIndividuals.Count();

			// Example: with visible [A,B,C] and B removed at 1, the visible rows are [A,C] and C
			// is chosen. With C removed at 2, 2 is not below 2, so the last visible row, B, is
			// chosen. This holds whether C was removed or only marked deleted.
			if (selectedCoveredIndividualIndex > -1 && selectedCoveredIndividualIndex < visibleCoveredIndividualsCount)
			{
				nextSelectedCoveredIndividual = visibleCoveredIndividuals.ElementAt(selectedCoveredIndividualIndex);
			}
			else if (visibleCoveredIndividualsCount > 0)
			{
				nextSelectedCoveredIndividual = visibleCoveredIndividuals.ElementAt(visibleCoveredIndividualsCount - 1);
			}

			ValidationManager.Instance
				.ValidateAllCoveredIndividuals(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);

			// The choice is applied only if that view model is still in the list.
			if (nextSelectedCoveredIndividual != null && WindowVm.CoveredIndividuals.IndexOf(nextSelectedCoveredIndividual) > -1)
				WindowVm.SelectedCoveredIndividual = nextSelectedCoveredIndividual;

			// The reset runs inside a helper that keeps the grid's scroll offsets, so the list
			// does not jump after the removal.
			EmployeeUiShared.PerformActionWhilePreservingScrollViewerOffsets(coveredIndividualsGrid, () =>
					EmployeeUiShared.ResetCoveredIndividuals(nextSelectedCoveredIndividual != null));
		}

		#endregion

		#region Properties

		/// <summary>
		/// Each mode maps in the StepMode setter to the column-category string used by
		/// setHighlights.
		/// </summary>
		public enum StepModes
		{
			ContactInfo,
			CoveredIndividuals,
			ElectronicDelivery,
			Coverage
		}

		public StepModes StepMode
		{
			get { return m_stepMode; }
			set
			{
				m_stepMode = value;

				switch (value)
				{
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
				}
			}
		}

		/// <summary>
		/// Collects the property names of the columns, in both employee grids, whose ColumnCategory
		/// equals the given category, and gives each employee the same list. Columns of other types
		/// keep an empty category. A path keeps the part after its last period, so "Employee.Ssn"
		/// gives "Ssn", and a path with no period is kept whole.
		/// </summary>
		void setHighlights(string columnCategory)
		{
			var properties = new List<string>();

			Action<RadGridView> action = (grid) =>
			{
				foreach (GridViewColumn column in grid.Columns)
				{
					var columnCatagory2 = "";
					string columnPath = "";
					if (column is MyGridViewCheckBoxColumn)
					{
						var column2 = (MyGridViewCheckBoxColumn)column;
						columnCatagory2 = column2.ColumnCategory;
						columnPath = column2.DataMemberBinding.Path.Path;
					}
					else if (column is MyGridViewComboBoxColumn)
					{
						var column3 = (MyGridViewComboBoxColumn)column;
						columnCatagory2 = column3.ColumnCategory;
						columnPath = column3.DataMemberBinding.Path.Path;
					}
					else if (column is MyGridViewDataColumn)
					{
						var column4 = (MyGridViewDataColumn)column;
						columnCatagory2 = column4.ColumnCategory;
						columnPath = column4.DataMemberBinding.Path.Path;
					}
					else if (column is MyGridViewDataColumn2)
					{
						var column5 = (MyGridViewDataColumn2)column;
						columnCatagory2 = column5.ColumnCategory;
						columnPath = column5.DataMemberBinding.Path.Path;
					}
					else if (column is SsnDataColumn)
					{
						var column6 = (SsnDataColumn)column;
						columnCatagory2 = column6.ColumnCategory;
						columnPath = column6.DataMemberBinding.Path.Path;
					}
					else if (column is ZipCodeDataColumn)
					{
						var column7 = (ZipCodeDataColumn)column;
						columnCatagory2 = column7.ColumnCategory;
						columnPath = column7.DataMemberBinding.Path.Path;
					}
					else if (column is EmpShareDataColumn)
					{
						var column8 = (EmpShareDataColumn)column;
						columnCatagory2 = column8.ColumnCategory;
						columnPath = column8.DataMemberBinding.Path.Path;
					}

					if (columnCatagory2 == columnCategory)
					{
						int lastPeriodIndex = columnPath.LastIndexOf(".");
						properties.Add(columnPath.Substring(lastPeriodIndex + 1));
					}
				}
			};

			action(leftGrid);
			action(rightGrid);

			// Each employee's list is cleared and refilled in place, not replaced.
			foreach (var employee in WindowVm.Employees)
			{
				employee.HighlightedProperties.Clear();

				foreach (var p in properties)
					employee.HighlightedProperties.Add(p);
			}
		}

		/// <summary>
		/// Ignored while the selection is changed in code. On a real tab switch it validates the
		/// selected employee, allows covered-individual editing only on that tab, and rebuilds the
		/// covered-individual list.
		/// </summary>
		void TabControl_TabChanged(object sender, SelectionChangedEventArgs e)
		{
			if (m_isResettingSelectedEmployee)
				return;

			Action handleSelection = () =>
			{
				if (e.AddedItems.Count == 0 && e.RemovedItems.Count == 0)
					return;

				// this is needed since the unidentified polar bear first parameter of this event 
				// handler appears to send some selection event to our event handler that 
				// should have been handled by the events generated by the tab item control
				if (e.AddedItems.Count > 0 && !(e.AddedItems[0] is TabItem))
					return;
				if (e.RemovedItems.Count > 0 && !(e.RemovedItems[0] is TabItem))
					return;

				var tabControl = (TabControl)sender;

				// Validate Employee or Covered Individual when tab changes
				validateSelectedEmployee();

				WindowVm.IsCoveredIndividualsEditingAvailable =
					tabControl.SelectedItem == coveredIndividualsTab;

				EmployeeUiShared.ResetCoveredIndividuals(false);
			};

			handleSelection();
		}

		#region Button event handlers

		void AddEmployeeButton_Click(object sender, RoutedEventArgs e)
		{
			AddEmployee();
		}

		void RemoveEmployeeButton_Click(object sender, RoutedEventArgs e)
		{
			RemoveSelectedEmployee();
		}

		void AddCoveredIndividualButton_Click(object sender, RoutedEventArgs e)
		{
			AddCoveredIndividual();
		}

		void RemoveSelectedCoveredIndividualButton_Click(object sender, RoutedEventArgs e)
		{
			RemoveSelectedCoveredIndividual();
		}

		#endregion

		#region Grid

		/// <summary>
		/// Skipped while a column is being selected, a selection unit is being reset, or the
		/// employee is being changed in code. The removed employee is syncretized only if it is
		/// still listed, is not the newly added row, is not the one removed last time, and is not
		/// deleted.
		/// </summary>
		void employeeGrids_SelectedCellsChanged(object sender, GridViewSelectedCellsChangedEventArgs e)
		{
			if (EmployeeGridColumnManager.Selector.IsSelectingColumn) return;
			if (m_isResettingSelectionUnit) return;
			if (m_isResettingSelectedEmployee) return;

			// deselect all selected columns when changing rows
			EmployeeGridColumnManager.Selector.SelectedColumns.Clear();
			WindowVm.IsColumnSelected = false;

			// do the following only when changing rows
			PreparerWindow.ViewModel.EmployeeViewModel addedEmployee = null;
			PreparerWindow.ViewModel.EmployeeViewModel removedEmployee = null;

			if (e.RemovedCells.Count > 0 && e.RemovedCells[0] != null)
				removedEmployee = (PreparerWindow.ViewModel.EmployeeViewModel)e.RemovedCells[0].Item;
			if (e.AddedCells.Count > 0)
				addedEmployee = (PreparerWindow.ViewModel.EmployeeViewModel)e.AddedCells[0].Item;

			if ((removedEmployee != null)
				&& (WindowVm.Employees.Contains(removedEmployee))
				&& (removedEmployee != addedEmployee)
				&& (removedEmployee != m_previouslySelectedEmployee)
				&& (removedEmployee.Employee.AcdStatus != AcdStatus.Deleted)
				)
			{
				runEmployeeSyncretize(removedEmployee.Employee);
			}

			// Remembered so a repeat event for the same departing row does not syncretize it
			// again.
			m_previouslySelectedEmployee = removedEmployee;

			// update controls

			m_isResettingSelectedEmployee = true;

			// When the grids had to be switched back to row selection, the selection is cleared
			// first, so assigning addedEmployee counts as a change even when it is the same row.
			if (!setToRowSelectionMode())
				WindowVm.SelectedEmployee = null;

			WindowVm.SelectedEmployee = addedEmployee;

			// Resetting the entry tab's DataContext makes its bindings read the new selection
			// again.
			employeeEntryTab.DataContext = null;
			employeeEntryTab.DataContext = this;

			m_isResettingSelectedEmployee = false;

			EmployeeUiShared.ResetCoveredIndividuals(false);

			EmployeeGridColumnManager.EvaluateEditMenus();
		}

		/// <summary>
		/// Puts both employee grids into Mixed unit with Single mode. It returns true only when
		/// both already were, and raises the reset flag while changing them.
		/// </summary>
		private bool setToRowSelectionMode()
		{
			bool wasModeAlreadySet = true;

			if (leftGrid.SelectionUnit != GridViewSelectionUnit.Mixed || leftGrid.SelectionMode != SelectionMode.Single)
			{
				m_isResettingSelectionUnit = true;
				leftGrid.SelectionUnit = GridViewSelectionUnit.Mixed;
				leftGrid.SelectionMode = SelectionMode.Single;
				m_isResettingSelectionUnit = false;

				wasModeAlreadySet = false;
			}

			if (rightGrid.SelectionUnit != GridViewSelectionUnit.Mixed || rightGrid.SelectionMode != SelectionMode.Single)
			{
				m_isResettingSelectionUnit = true;
				rightGrid.SelectionUnit = GridViewSelectionUnit.Mixed;
				rightGrid.SelectionMode = SelectionMode.Single;
				m_isResettingSelectionUnit = false;

				wasModeAlreadySet = false;
			}

			return wasModeAlreadySet;
		}

		/// <summary>
		/// Returns the grids to row selection, marks the property being edited on the selected row,
		/// and drops any covered-individual column selection.
		/// </summary>
		private void leftGrid_BeginningEdit(object sender, GridViewBeginningEditRoutedEventArgs e)
		{
			setToRowSelectionMode();
			setEditingProperty(e.Cell.DataColumn.DataMemberBinding.Path.Path);

			CoveredIndividualGridColumnManager.Selector.SelectedColumns.Clear();

			m_isLeftGridInEditMode = true;
		}

		/// <summary>
		/// Clears the marker on every other row first, so at most one employee carries an
		/// EditingProperty; the path is cut to its last segment as in setHighlights.
		/// </summary>
		private void setEditingProperty(string propertyName)
		{
			clearEditingProperty();
			var periodIndex = propertyName.LastIndexOf(".");
			propertyName = propertyName.Substring(periodIndex + 1);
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

		/// <summary>
		/// The first sort of a property is ascending and each further sort of it flips the
		/// direction. Counts are compared as numbers and other properties as strings from Get,
		/// where null sorts first. The sorted order is written to the view list and then to the
		/// company list, so the two stay aligned by index.
		/// </summary>
		private void sort(string propertyName, Dictionary<string, bool> sortDirections)
		{
			bool isAscending = true; // x after y

			// find sort direction for the property name requested
			if (m_employeeSortDirections.ContainsKey(propertyName))
				isAscending = !m_employeeSortDirections[propertyName];

			m_employeeSortDirections[propertyName] = isAscending;

			// sort the employee list
			var employees = WindowVm.Employees.ToList();

			// List.Sort is not stable, so rows with equal values may change their relative order.
			employees.Sort((x, y) =>
			{
				if (propertyName == "CoveredIndividualCount")
				{
					if (isAscending)
					{
						var xCount = x.CoveredIndividualCount;
						return xCount.CompareTo(y.CoveredIndividualCount); // x after y
					}
					else
					{
						var xCount = x.CoveredIndividualCount;
						return -xCount.CompareTo(y.CoveredIndividualCount);  // x before y
					}
				}
				else if (propertyName == "CoveredIndividualVisibleCount")
				{
					if (isAscending)
					{
						var xCount = x.CoveredIndividualVisibleCount;
						return xCount.CompareTo(y.CoveredIndividualVisibleCount);
					}
					else
					{
						var xCount = x.CoveredIndividualVisibleCount;
						return -xCount.CompareTo(y.CoveredIndividualVisibleCount);
					}
				}

				var valueX = x.Entity.Get<string>(propertyName, true);
				var valueY = y.Entity.Get<string>(propertyName, true);

				// String.Compare orders a null value before any other.
				if (isAscending)
					return String.Compare(valueX, valueY);
				else
					return -String.Compare(valueX, valueY);
			});

			// update the employee list
			WindowVm.Employees.Clear();

			foreach (var employee in employees)
				WindowVm.Employees.Add(employee);

			// update the company's employees
			var c = WindowVm.CompanyVm.Company;

			c.Employees.Clear();

			foreach (var employee in employees)
				c.Employees.Add(employee.Employee);
		}

		#endregion
		#region Grid header

		/// <summary>
		/// Passes the header cell that holds the clicked label to the column manager, which handles
		/// column selection.
		/// </summary>
		private void EmployeeHeader_Click(object sender, MouseButtonEventArgs e)
		{
			EmployeeGridColumnManager.OnColumnHeaderClick((GridViewHeaderCell)((Label)sender).Parent);
		}

		#endregion

		#region Cut, Copy, Paste

		private void EmployeeColumnCut_Click(object sender, RoutedEventArgs e)
		{
			employeeColumnCut();
		}

		/// <summary>
		/// Copies the column first, then clears it on every row that is not deleted and validates
		/// each of those rows. A column must be selected.
		/// </summary>
		private void employeeColumnCut()
		{
			employeeColumnCopy();

			var propertyName = EmployeeGridColumnManager.Selector.SelectedColumns[0].GetColumnPath();
			var grid = (RadGridView)EmployeeGridColumnManager.Selector.SelectedColumns[0].DataControl;
			foreach (PreparerWindow.ViewModel.EmployeeViewModel employee in grid.Items)
			{
				if (employee.Entity.AcdStatus != AcdStatus.Deleted)
				{
					EmployeeUiShared.SetEmployeeProperty(employee, propertyName, "");

					ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, employee.Employee);
				}
			}
		}

		/// <summary>
		/// DataControl is the grid that owns the selected column, and grid.Items gives that grid's
		/// row order.
		/// </summary>
		private void employeeColumnCopy()
		{
			var propertyName = EmployeeGridColumnManager.Selector.SelectedColumns[0].GetColumnPath();
			var grid = (RadGridView)EmployeeGridColumnManager.Selector.SelectedColumns[0].DataControl;
			var clipboardText = new StringBuilder();
			foreach (PreparerWindow.ViewModel.EmployeeViewModel employee in grid.Items)
			{
				// Every row that is not deleted is copied, one value per line, as paste skips
				// deleted rows. A null value is copied as an empty line.
				if (employee.Entity.AcdStatus == AcdStatus.Deleted) continue;
				clipboardText.AppendLine((employee.Entity.Get(propertyName) ?? "").ToString());
			}
			Clipboard.SetDataObject(clipboardText.ToString());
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
		/// Removing "\r" makes both CRLF and LF text split into lines. A trailing newline adds an
		/// empty last item. Rows beyond the clipboard lines get "". Example: "A\nB\n" gives
		/// ["A","B",""], so three rows get A, B and "", and a fourth also gets "".
		/// </summary>
		private void employeeColumnPaste()
		{
			var propertyName = EmployeeGridColumnManager.Selector.SelectedColumns[0].GetColumnPath();
			var grid = (RadGridView)EmployeeGridColumnManager.Selector.SelectedColumns[0].DataControl;
			var clipboardData = Clipboard.GetText().Replace("\r", "").Split("\n".ToCharArray()).ToList();
			if (clipboardData.Count == 0)
				return;

			var index = 0;
			foreach (PreparerWindow.ViewModel.EmployeeViewModel employee in grid.Items)
			{
				if (employee.Entity.AcdStatus != AcdStatus.Deleted)
				{
					if (index >= clipboardData.Count)
					{
						EmployeeUiShared.SetEmployeeProperty(employee, propertyName, "");
					}
					else
					{
						EmployeeUiShared.SetEmployeeProperty(employee, propertyName, clipboardData[index++]);
					}

					EntityDefManager.Instance.RunSyncretizeHandlers(employee.Employee);

					ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, employee.Employee);
				}
			}
		}

		#endregion

		#region Find, Find and Replace

		private void EmployeeColumnFind_Click(object sender, RoutedEventArgs e)
		{
			columnFind();
		}

		/// <summary>
		/// Only one find dialog is open at a time. Show gets this control's findText and
		/// replaceText as callbacks; the false here opens it without replace, while
		/// columnFindAndReplace passes true.
		/// </summary>
		private void columnFind()
		{
			if (m_findDialog != null)
				return;

			FindDialog dlg = new FindDialog { Owner = PreparerWindow.Instance };
			m_findDialog = dlg;
			dlg.Closed += (s2, e2) => { m_findDialog = null; };
			dlg.Show(false, findText, replaceText);
		}

		/// <summary>
		/// Null find and replace texts become empty strings.
		/// </summary>
		private void replaceText(string findText, string replaceText, bool matchCase, bool matchEntireCellContents, bool isReplaceAllSelected)
		{
			findText = findText ?? "";
			replaceText = replaceText ?? "";

			// Replace All rewrites the column for every employee in the list that is not deleted,
			// and sets m_lastSearchColumn to the selected column.
			if (isReplaceAllSelected)
			{
				if (EmployeeGridColumnManager.Selector.SelectedColumns.Count == 0)
					return;

				m_lastSearchColumn = EmployeeGridColumnManager.Selector.SelectedColumns[0];

				var propertyName = m_lastSearchColumn.GetColumnPath();
				foreach (var employee in WindowVm.Employees)
				{
					if (employee.Entity.AcdStatus == AcdStatus.Deleted) continue;
					var value = employee.Entity.Get<string>(propertyName, true);
					EmployeeUiShared.SetEmployeeProperty(employee, propertyName, executeReplace(value, findText, replaceText, matchCase, matchEntireCellContents));
				}
			}
			else
			{
				// A single Replace needs an earlier find, and it writes only into the entity that
				// find found.
				if (m_lastSearchColumn == null)
					return;

				if (m_lastFoundEntity == null)
					return;

				var propertyName = m_lastSearchColumn.GetColumnPath();

				var value = m_lastFoundEntity.Get<string>(propertyName, true);

				EmployeeUiShared.SetEmployeeProperty(EmployeeUiShared.GetEmployeeVm((Employee)m_lastFoundEntity), propertyName, executeReplace(value, findText, replaceText, matchCase, matchEntireCellContents));
			}
		}

		/// <summary>
		/// In whole-cell mode the value is replaced only if it equals the find text, exactly or
		/// ignoring case. In partial mode a null value is returned as is. A case-sensitive replace
		/// with empty find text changes nothing, and case-insensitive matching uses an escaped
		/// regex pattern.
		/// </summary>
		private string executeReplace(string value, string findText, string replaceText, bool matchCase, bool matchEntireCellContents)
		{
			if (matchEntireCellContents)
			{
				if (matchCase)
				{
					if (findText == value)
						return replaceText;
				}
				else
				{
					if (String.Equals(findText, value, StringComparison.CurrentCultureIgnoreCase))
						return replaceText;
				}

				return value;
			}
			else
			{
				if (value == null)
					return value;

				if (matchCase)
				{
					return findText.Length > 0 ? value.Replace(findText, replaceText) : value;
				}
				else
				{
					// text patterns are case sensitive, must escape any $ char from replaceText
					return Regex.Replace(value, Regex.Escape(findText), replaceText.Replace("$", "$$"), RegexOptions.IgnoreCase);
				}
			}
		}

		/// <summary>
		/// A column selected now restarts the search from the top; otherwise it continues in the
		/// last searched column after the last hit.
		/// </summary>
		private void findText(string findText, bool matchCase, bool matchEntireCellContents)
		{
			if (EmployeeGridColumnManager.Selector.SelectedColumns.Count != 0)
			{
				m_lastSearchColumn = EmployeeGridColumnManager.Selector.SelectedColumns[0];
				m_lastFoundEntity = null;
			}

			if (m_lastSearchColumn == null)
				return;

			var lastFoundEntityIndex = -1;
			var propertyName = m_lastSearchColumn.GetColumnPath();

			if (m_lastFoundEntity != null)
			{
				var lastFoundEmpVm = WindowVm.Employees.Where(vm => vm.Entity == m_lastFoundEntity).SingleOrDefault();
				lastFoundEntityIndex = WindowVm.Employees.IndexOf(lastFoundEmpVm);
			}

			// The search wraps around. Example: with 5 employees and the last hit at 3, the
			// indices are 4, 0, 1, 2, 3. With no earlier hit it starts at 0 and covers 0 to 4.
			// Deleted employees are searched too.
			lastFoundEntityIndex++;
			if (lastFoundEntityIndex >= WindowVm.Employees.Count)
				lastFoundEntityIndex = 0;

			var indices = Enumerable.Range(
				lastFoundEntityIndex, WindowVm.Employees.Count - lastFoundEntityIndex).ToList();
			if (lastFoundEntityIndex > 0) indices.AddRange(Enumerable.Range(0, lastFoundEntityIndex));

			foreach (var index in indices)
			{
				var employeeVm = WindowVm.Employees[index];
				var value = employeeVm.Entity.Get<string>(propertyName, true);
				if (getIsSearchMatch(value, findText, matchCase, matchEntireCellContents))
				{
					m_lastFoundEntity = employeeVm.Entity;

					// A hit selects its row, moves the current cell to the searched column, and
					// opens that cell for editing.
					setSelectedEmployee(employeeVm);

					var grid = (RadGridView)m_lastSearchColumn.DataControl;
					grid.CurrentCellInfo = new GridViewCellInfo(employeeVm, m_lastSearchColumn);
					grid.BeginEdit();

					break;
				}
			}
		}

		/// <summary>
		/// In whole-cell mode, equality either exact or case-insensitive. In partial mode a null
		/// value never matches; case-insensitive matching lowercases both sides.
		/// </summary>
		private bool getIsSearchMatch(string value, string text, bool matchCase, bool matchEntireCellContents)
		{
			if (matchEntireCellContents)
				if (matchCase)
					return text == value;
				else
					return String.Equals(text, value, StringComparison.CurrentCultureIgnoreCase);
			else
				if (matchCase)
				return value != null && value.Contains(text);
			else
				return value != null && value.ToLower().Contains(text.ToLower());
		}

		#endregion

		#region Sort

		private void EmployeeColumnSort_Click(object sender, RoutedEventArgs e)
		{
			employeeColumnSort();
		}

		/// <summary>
		/// Sorts by the first selected employee column; a column must be selected.
		/// </summary>
		private void employeeColumnSort()
		{
			var propertyName = EmployeeGridColumnManager.Selector.SelectedColumns[0].GetColumnPath();
			sort(propertyName, m_employeeSortDirections);
		}

		#endregion

		#region Import CSV File

		private void EmployeeColumnImportCsvFile_Click(object sender, RoutedEventArgs e)
		{
			columnImportCsvFile();
		}

		/// <summary>
		/// Each line is read as "ssn,value"; further fields are ignored and lines with fewer than
		/// two are skipped. Dashes are removed from both SSNs before matching. All changes are
		/// gathered first and applied only after the whole file is read and any unmatched lines are
		/// accepted.
		/// </summary>
		private void columnImportCsvFile()
		{
			var dlg = new OpenFileDialog()
			{
				Filter = "All Files|*.*",
				Title = "Select Import File"
			};

			var result = dlg.ShowDialog(PreparerWindow.Instance);
			if (!result.HasValue || !result.Value)
				return;

			try
			{
				var lines = File.ReadAllLines(dlg.FileName);

				var propertyName = EmployeeGridColumnManager.Selector.SelectedColumns[0].GetColumnPath();

				var employeesToUpdate = new Dictionary<PreparerWindow.ViewModel.EmployeeViewModel, string>();
				var ssnLineErrors = new Dictionary<string, string>();

				bool isFirstLine = true;

				foreach (var line in lines)
				{
					var words = line.Split(",".ToCharArray());
					if (words.Length < 2)
						continue;

					string ssn = words[0].Replace("-", "");

					// If two employees share the same SSN, SingleOrDefault throws. The catch
					// below then ends the whole import without changing anything and shows the error.
					var employeeVm = WindowVm.Employees
						.Where(vm => AsEmployee(vm.Employee).Ssn != null && AsEmployee(vm.Employee).Ssn.Replace("-", "") == ssn)
						.SingleOrDefault();

					// Unmatched lines before the first matched one, such as a header, are skipped
					// without being reported. After that, each unmatched SSN is listed with its
					// value for the errors dialog.
					if (employeeVm == null)
					{
						if (!isFirstLine)
							ssnLineErrors[ssn] = words[1];
						continue;
					}

					// A later line for the same employee replaces the value from an earlier one.
					employeesToUpdate[employeeVm] = (string)ValueCoercion.Coerce(words[1], typeof(string));

					isFirstLine = false;
				}

				if (ssnLineErrors.Count > 0)
				{
					var ssnLineErrorsWindow = new ImportCsvFileErrorsWindow()
					{
						Owner = PreparerWindow.Instance
					};

					// Declining in the errors dialog cancels the whole import, and nothing is
					// written.
					if (ssnLineErrorsWindow.ShowDialog(ssnLineErrors) == false)
						return;
				}

				foreach (var kv in employeesToUpdate)
				{
					EmployeeUiShared.SetEmployeeProperty(kv.Key, propertyName, kv.Value);
					EntityDefManager.Instance.RunSyncretizeHandlers(kv.Key.Employee);

					ValidationManager.Instance.ValidateEmployeeData(WindowVm.CompanyVm.Company, kv.Key.Employee);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(
					"Unable to import the file. " + ex.Message,
					"Import CSV File",
					MessageBoxButton.OK,
					MessageBoxImage.Error);
			}
		}

		#endregion

		#region Context menu

		/// <summary>
		/// Opens only for header labels; the column manager decides whether the menu shows and
		/// which items it holds.
		/// </summary>
		private void EmployeeColumnContextMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			var label = sender as Label;
			if (label == null)
			{
				e.Handled = true;
				return;
			}

			if (!EmployeeGridColumnManager.OnContextMenuOpening((GridViewHeaderCell)label.Parent, label.ContextMenu, label.Content.ToString()))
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

			FindDialog dlg = new FindDialog { Owner = PreparerWindow.Instance };
			m_findDialog = dlg;
			dlg.Closed += (s2, e2) => { m_findDialog = null; };
			dlg.Show(true, findText, replaceText);
		}

		#endregion

		#region Control keys

		/// <summary>
		/// Acts only when a grid cell has keyboard focus or a column is selected in either column
		/// manager; otherwise the key is left alone.
		/// </summary>
		public void HandleControlKey(Key key)
		{
			if (Keyboard.FocusedElement.GetType() != typeof(GridViewCell)
				&& EmployeeGridColumnManager.Selector.SelectedColumns.Count == 0
				&& CoveredIndividualGridColumnManager.Selector.SelectedColumns.Count == 0)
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

		#endregion

		#region Employee grids row functionality

		private void EmployeeRowCut_Click(object sender, RoutedEventArgs e)
		{
			employeeRowCut();
		}

		/// <summary>
		/// Deleted employees are not cut. A cut copies the row, then empties the employee's covered
		/// individuals and clears its data.
		/// </summary>
		private void employeeRowCut()
		{
			var employee = AsEmployee(((PreparerWindow.ViewModel.EmployeeViewModel)leftGrid.SelectedItem).Employee);
			if (employee == null) 
				return;

			// cannot cut a deleted employee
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
		/// Skips the first left-grid column and writes the remaining left-grid columns, then all
		/// right-grid columns, each value followed by a tab, as one line. Null values are written
		/// as empty. employeeRowPaste reads the fields back in the same column order.
		/// </summary>
		private void employeeRowCopy()
		{
			var employee = ((PreparerWindow.ViewModel.EmployeeViewModel)leftGrid.SelectedItem).Entity;
			if (employee == null) 
				return;

			var clipboardData = new StringBuilder();
			var first = false;

			foreach (GridViewColumn col in leftGrid.Columns)
			{
				if (!first)
				{
					first = true;
					continue;
				}

				var propertyName = (col as GridViewBoundColumnBase).GetColumnPath();
				var val = employee.Get(propertyName);
				if (val == null)
					val = "";

				clipboardData.Append(val);
				clipboardData.Append("\t");
			}

			foreach (GridViewColumn col in rightGrid.Columns)
			{
				var propertyName = (col as GridViewBoundColumnBase).GetColumnPath();
				var val = employee.Get(propertyName);
				if (val == null)
					val = "";

				clipboardData.Append(val);
				clipboardData.Append("\t");
			}

			Clipboard.SetDataObject(clipboardData.ToString());
		}

		private void EmployeeRowPaste_Click(object sender, RoutedEventArgs e)
		{
			employeeRowPaste();
		}

		/// <summary>
		/// Values are written to the columns in copy order, so a copied row fits back in. A copy's
		/// trailing tab adds one extra empty item, which is never used. With fewer values the
		/// remaining columns are left unchanged. Unlike a column paste, this runs no syncretize or
		/// validation.
		/// </summary>
		private void employeeRowPaste()
		{
			var employeeVm = (PreparerWindow.ViewModel.EmployeeViewModel)leftGrid.SelectedItem;
			if (employeeVm == null) 
				return;

			// cannot paste into a deleted employee
			if (employeeVm.Entity.AcdStatus == AcdStatus.Deleted)
				return;

			var clipboardData = Clipboard.GetText().Split("\t".ToCharArray()).ToList();
			if (clipboardData.Count == 0)
				return;

			var index = 0;
			bool first = false;

			foreach (GridViewColumn col in leftGrid.Columns)
			{
				if (!first)
				{
					first = true;
					continue;
				}

				if (index >= clipboardData.Count)
					break;

				var propertyName = (col as GridViewBoundColumnBase).GetColumnPath();
				EmployeeUiShared.SetEmployeeProperty(employeeVm, propertyName, clipboardData[index++]);
			}

			foreach (GridViewColumn col in rightGrid.Columns)
			{
				if (index >= clipboardData.Count)
					return;

				var propertyName = (col as GridViewBoundColumnBase).GetColumnPath();
				EmployeeUiShared.SetEmployeeProperty(employeeVm, propertyName, clipboardData[index++]);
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

		#region Interface implementations

		/// <summary>
		/// The order of checks is employee column, then covered-individual column, then selected
		/// covered-individual rows. Employee row operations are reached only through their menu
		/// items.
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

		public void Sort()
		{
			if (EmployeeGridColumnManager.Selector.SelectedColumns.Count > 0)
			{
				employeeColumnSort();
			}
		}

		public void ImportCsvFile()
		{
			columnImportCsvFile();
		}

		/// <summary>
		/// Selects the employee under the row-number cell the menu opened on. In correction mode it
		/// disables the item whose header starts with "Remove Multiple".
		/// </summary>
		private void EmployeeRowContextMenu_Opened(object sender, RoutedEventArgs e)
		{
			var menu = (ContextMenu)sender;
			var row = ((GridViewCell)((RowNumberPresenter)menu.PlacementTarget).Parent).ParentRow;
			var itemVm = (PreparerWindow.ViewModel.EmployeeViewModel)row.Item;

			setSelectedEmployee(itemVm);

			if (WindowVm.IsCorrectionMode)
			{
				var removeMenu = menu.Items.OfType<MenuItem>().Where(m => m.Header.ToString().StartsWith("Remove Multiple")).SingleOrDefault();
				removeMenu.IsEnabled = false;
			}
		}

		#endregion

		#region Covered Individuals

		private void CoveredIndividualColumnCopy_Click(object sender, RoutedEventArgs e)
		{
			coveredIndividualColumnCopy();
		}

		/// <summary>
		/// Disabled fields and deleted rows are left out, matching the rows that
		/// coveredIndividualColumnPaste fills, so a copy pasted back lines up.
		/// </summary>
		private void coveredIndividualColumnCopy()
		{
			var propertyName = CoveredIndividualGridColumnManager.Selector.SelectedColumns[0].GetColumnPath();

			var grid = (RadGridView)CoveredIndividualGridColumnManager.Selector.SelectedColumns[0].DataControl;

			var clipboardText = new StringBuilder();
			foreach (PreparerWindow.ViewModel.CoveredIndividualViewModel coveredIndividual in grid.Items)
			{
				if (coveredIndividual.Entity.GetIsDisabledField(propertyName) || coveredIndividual.Entity.AcdStatus == AcdStatus.Deleted) continue;

				clipboardText.AppendLine((coveredIndividual.Entity.Get(propertyName) ?? "").ToString());
			}

			Clipboard.SetDataObject(clipboardText.ToString());
		}

		private void CoveredIndividualColumnPaste_Click(object sender, RoutedEventArgs e)
		{
			coveredIndividualColumnPaste();
		}

		/// <summary>
		/// Values are written with Entity.Set, and each row is syncretized and validated. The
		/// employee is validated once at the end.
		/// </summary>
		private void coveredIndividualColumnPaste()
		{
			var propertyName = CoveredIndividualGridColumnManager.Selector.SelectedColumns[0].GetColumnPath();

			var grid = (RadGridView)CoveredIndividualGridColumnManager.Selector.SelectedColumns[0].DataControl;

			var clipboardData = Clipboard.GetText().Replace("\r", "").Split("\n".ToCharArray()).ToList();

			if (clipboardData.Count == 0)
				return;

			// The paste is refused unless there is at least one line for each row where this field
			// is enabled. Deleted rows are not counted here, as they are skipped below.
			if (clipboardData.Count < grid.Items.OfType<PreparerWindow.ViewModel.CoveredIndividualViewModel>().Count(ci => !ci.Entity.GetIsDisabledField(propertyName) && ci.Entity.AcdStatus != AcdStatus.Deleted))
			{
				MessageBox.Show(
					"The clipboard contains fewer items than the grid.  Unable to paste.",
					"Paste Clipboard",
					MessageBoxButton.OK,
					MessageBoxImage.Hand);

				return;
			}

			int index = 0;

			foreach (PreparerWindow.ViewModel.CoveredIndividualViewModel coveredIndividual in grid.Items)
			{
				if (coveredIndividual.Entity.GetIsDisabledField(propertyName)) continue;

				// cannot paste into a deleted covered individual
				if (coveredIndividual.Entity.AcdStatus == AcdStatus.Deleted) continue;

				coveredIndividual.Entity.Set(propertyName, clipboardData[index++]);

				EntityDefManager.Instance.RunSyncretizeHandlers(coveredIndividual.CoveredIndividual);

				ValidationManager.Instance.ValidateCoveredIndividualData(WindowVm.CompanyVm.Company,
				WindowVm.SelectedEmployee.Employee, coveredIndividual.CoveredIndividual);
			}

			ValidationManager.Instance
				.ValidateEmployeeData(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);

			EmployeeUiShared.ResetSelectedEmployeeHasCoveredIndividualErrors();
		}

		private void CoveredIndividualRowCut_Click(object sender, RoutedEventArgs e)
		{
			coveredIndividualRowCut();
		}

		/// <summary>
		/// Copies the selected rows, then clears every enabled field except the first column on
		/// each selected row that is not deleted. No validation runs here.
		/// </summary>
		private void coveredIndividualRowCut()
		{
			if (coveredIndividualsGrid.SelectedItems.Count == 0)
				return;

			coveredIndividualRowCopy();

			foreach (PreparerWindow.ViewModel.CoveredIndividualViewModel item in coveredIndividualsGrid.SelectedItems)
			{
				// cannot cut a deleted covered individual
				if (item.Entity.AcdStatus == AcdStatus.Deleted)
					continue;

				bool first = false;
				foreach (GridViewColumn col in coveredIndividualsGrid.Columns)
				{
					if (!first)
					{
						first = true;
						continue;
					}

					var propertyName = (col as GridViewBoundColumnBase).GetColumnPath();
					if (!item.Entity.GetIsDisabledField(propertyName))
						item.Entity.Set(propertyName, "");
				}
			}
		}

		private void CoveredIndividualRowCopy_Click(object sender, RoutedEventArgs e)
		{
			coveredIndividualRowCopy();
		}

		/// <summary>
		/// Walks the rows in grid order and keeps only selected ones, writing each as tab-ended
		/// fields and a "\n". Deleted rows and disabled fields are included, and the first column
		/// is skipped.
		/// </summary>
		private void coveredIndividualRowCopy()
		{
			var clipboardData = new StringBuilder();
			foreach (PreparerWindow.ViewModel.CoveredIndividualViewModel item in coveredIndividualsGrid.Items)
			{
				if (!coveredIndividualsGrid.SelectedItems.Contains(item))
					continue;

				bool first = false;
				foreach (GridViewColumn col in coveredIndividualsGrid.Columns)
				{
					if (!first)
					{
						first = true;
						continue;
					}

					var propertyName = (col as GridViewBoundColumnBase).GetColumnPath();
					object val = item.Entity.Get(propertyName);
					if (val == null)
						val = "";
					clipboardData.Append(val);
					clipboardData.Append("\t");
				}
				clipboardData.Append("\n");
			}

			Clipboard.SetDataObject(clipboardData.ToString());
		}

		private void CoveredIndividualRowPaste_Click(object sender, RoutedEventArgs e)
		{
			coveredIndividualRowPaste();
		}

		/// <summary>
		/// Only the first clipboard line is used, and it goes into the grid's single SelectedItem.
		/// TrimEnd removes trailing tabs too, so trailing empty fields are dropped and their
		/// columns keep their values.
		/// </summary>
		private void coveredIndividualRowPaste()
		{
			var clipboardRows = Clipboard.GetText().Replace("\r", "").Split("\n".ToCharArray()).ToList();
			if (clipboardRows.Count == 0)
				return;

			var clipboardData = clipboardRows[0].TrimEnd();
			if (clipboardData == "")
				return;

			var grid = coveredIndividualsGrid;

			var item = (PreparerWindow.ViewModel.CoveredIndividualViewModel)grid.SelectedItem;

			// cannot paste into a deleted covered individual
			if (item.Entity.AcdStatus == AcdStatus.Deleted)
				return;

			var columnValues = clipboardData.Split("\t".ToCharArray()).ToList();

			if (columnValues.Count == 0)
				return;

			var columnValuesIndex = 0;
			var first = false;

			foreach (GridViewColumn col in grid.Columns)
			{
				if (!first)
				{
					first = true;
					continue;
				}

				if (columnValuesIndex >= columnValues.Count)
					return;

				var propertyName = (col as GridViewBoundColumnBase).GetColumnPath();
				// Disabled fields are skipped but still use up their value, so each value lines
				// up with what a row copy produced.
				if (!item.Entity.GetIsDisabledField(propertyName))
					item.Entity.Set(propertyName, columnValues[columnValuesIndex]);
				columnValuesIndex++;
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
		/// If the clicked row is not already selected, it becomes the only selection. Cut, copy and
		/// paste are disabled when that row is the employee's own covered-individual row.
		/// </summary>
		private void CoveredIndividualRowContextMenu_Opened(object sender, RoutedEventArgs e)
		{
			var menu = (ContextMenu)sender;
			var row = ((GridViewCell)((RowNumberPresenter)menu.PlacementTarget).Parent).ParentRow;
			var itemVm = (PreparerWindow.ViewModel.CoveredIndividualViewModel)row.Item;

			// Force selection of single row (useful when selection was a cell)
			if (!coveredIndividualsGrid.SelectedItems.Contains(itemVm))
				coveredIndividualsGrid.SelectedItem = itemVm;

			var ci = AsCoveredIndividual(itemVm.CoveredIndividual);
			var employee = AsEmployee(WindowVm.SelectedEmployee.Employee);

			// Check in selected CoveredIndividual is the employee
			var cutMenuItem = LogicalTreeHelper.FindLogicalNode(menu, "coveredIndividualCutMenuItem") as MenuItem;
			if (cutMenuItem != null)
				cutMenuItem.IsEnabled = ci.IsEmployee ? false : true;

			// Check in selected CoveredIndividual is the employee
			var copyMenuItem = LogicalTreeHelper.FindLogicalNode(menu, "coveredIndividualCopyMenuItem") as MenuItem;
			if (copyMenuItem != null)
				copyMenuItem.IsEnabled = ci.IsEmployee ? false : true;

			// Check in selected CoveredIndividual is the employee
			var pasteMenuItem = LogicalTreeHelper.FindLogicalNode(menu, "coveredIndividualPasteMenuItem") as MenuItem;
			if (pasteMenuItem != null)
				pasteMenuItem.IsEnabled = ci.IsEmployee ? false : true;
		}

		private void CoveredIndividualColumnCut_Click(object sender, RoutedEventArgs e)
		{
			coveredIndividualColumnCut();
		}

		/// <summary>
		/// Clears the column on rows that are neither the employee's own row nor deleted, and
		/// validates each of them. The copy made first still includes the employee's own row.
		/// </summary>
		private void coveredIndividualColumnCut()
		{
			coveredIndividualColumnCopy();

			var propertyName = CoveredIndividualGridColumnManager.Selector.SelectedColumns[0].GetColumnPath();
			var grid = (RadGridView)CoveredIndividualGridColumnManager.Selector.SelectedColumns[0].DataControl;
			foreach (PreparerWindow.ViewModel.CoveredIndividualViewModel coveredIndividual in grid.Items)
			{
				// check in selected CoveredIndividual is the employee
				if (((CoveredIndividual)coveredIndividual.Entity).IsEmployee)
					continue;

				if (coveredIndividual.Entity.AcdStatus != AcdStatus.Deleted)
				{
					coveredIndividual.Entity.Set(propertyName, "");

					ValidationManager.Instance
						.ValidateCoveredIndividualData(WindowVm.CompanyVm.Company,
							WindowVm.SelectedEmployee.Employee, coveredIndividual.CoveredIndividual);
				}
			}

			ValidationManager.Instance
				.ValidateEmployeeData(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);

			EmployeeUiShared.ResetSelectedEmployeeHasCoveredIndividualErrors();
		}

		void CoveredIndividualHeader_Click(Object sender, MouseButtonEventArgs e)
		{
			CoveredIndividualGridColumnManager.OnColumnHeaderClick(((GridViewHeaderCell)((Label)sender).Parent));
		}

		/// <summary>
		/// Mirrors the employee selection handler: a departing covered individual is syncretized
		/// and validated together with its employee, under the same conditions, before the new one
		/// is selected.
		/// </summary>
		private void CoveredIndividualsGrid_SelectedCellsChanged(object sender, GridViewSelectedCellsChangedEventArgs e)
		{
			if (CoveredIndividualGridColumnManager.Selector.IsSelectingColumn) return;
			if (m_isResettingSelectionUnit) return;
			if (m_isResettingSelectedCoveredIndividual) return;

			// deselect all selected columns when changing rows
			CoveredIndividualGridColumnManager.Selector.SelectedColumns.Clear();

			// do the following only when changing rows

			PreparerWindow.ViewModel.CoveredIndividualViewModel addedCoveredIndividual = null;
			PreparerWindow.ViewModel.CoveredIndividualViewModel removedCoveredIndividual = null;

			if (e.RemovedCells.Count > 0 && e.RemovedCells[0] != null)
				removedCoveredIndividual = (PreparerWindow.ViewModel.CoveredIndividualViewModel)e.RemovedCells[0].Item;
			if (e.AddedCells.Count > 0)
				addedCoveredIndividual = (PreparerWindow.ViewModel.CoveredIndividualViewModel)e.AddedCells[0].Item;

			if ((removedCoveredIndividual != null)
				&& WindowVm.CoveredIndividuals.Contains(removedCoveredIndividual)
				&& (removedCoveredIndividual != addedCoveredIndividual)
				&& (removedCoveredIndividual != m_previouslySelectedCoveredIndividual)
				)
			{
				EntityDefManager.Instance.RunSyncretizeHandlers(removedCoveredIndividual.CoveredIndividual);

				ValidationManager.Instance.ValidateCoveredIndividualData(m_acaDoc.Company,
				WindowVm.SelectedEmployee.Employee, removedCoveredIndividual.CoveredIndividual);
				ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company,
				WindowVm.SelectedEmployee.Employee);
			}

			m_previouslySelectedCoveredIndividual = removedCoveredIndividual;

			m_isResettingSelectedCoveredIndividual = true;

			if (!setToRowSelectionMode2())
				WindowVm.SelectedCoveredIndividual = null;

			WindowVm.SelectedCoveredIndividual = addedCoveredIndividual;

			m_isResettingSelectedCoveredIndividual = false;
		}

		/// <summary>
		/// Switches the covered-individual grid to Mixed unit with Extended mode so several rows
		/// can be selected for row cut and copy. It returns false whenever it had to change the
		/// grid.
		/// </summary>
		private bool setToRowSelectionMode2()
		{
			bool wasModeAlreadySet = true;

			if (coveredIndividualsGrid.SelectionUnit != GridViewSelectionUnit.Mixed || coveredIndividualsGrid.SelectionMode != SelectionMode.Single)
			{
				m_isResettingSelectionUnit = true;
				coveredIndividualsGrid.SelectionUnit = GridViewSelectionUnit.Mixed;
				coveredIndividualsGrid.SelectionMode = SelectionMode.Extended;
				m_isResettingSelectionUnit = false;

				wasModeAlreadySet = false;
			}

			return wasModeAlreadySet;
		}

		/// <summary>
		/// A right-click on an unselected header selects that column first. Select/Deselect All is
		/// hidden when there are no covered individuals, and shown only when the first one's value
		/// in this column is a bool; null hides it too.
		/// </summary>
		private void CoveredIndividualColumnContextMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			var label = (Label)sender;
			var gridHeaderCell = (GridViewHeaderCell)label.Parent;
			var column = gridHeaderCell.DataColumn;

			if (!CoveredIndividualGridColumnManager.Selector.SelectedColumns.Contains(column))
				CoveredIndividualGridColumnManager.OnColumnHeaderClick((GridViewHeaderCell)label.Parent);

			var selectDeselectAllMenuItem = LogicalTreeHelper.FindLogicalNode(label.ContextMenu, "coveredIndividualSelectDeselectMenuItem") as MenuItem;

			if (WindowVm.CoveredIndividuals.Count == 0)
			{
				selectDeselectAllMenuItem.Visibility = Visibility.Collapsed;
				return;
			}

			// enable Select/Deselect All only for boolean columns
			var propertyName = column.GetColumnPath();
			var firstCoveredIndVm = WindowVm.CoveredIndividuals[0];
			var propertyValue = firstCoveredIndVm.Entity.Get(propertyName);
			if (propertyValue == null || propertyValue.GetType() != typeof(bool))
			{
				selectDeselectAllMenuItem.Visibility = Visibility.Collapsed;
				return;
			}

			selectDeselectAllMenuItem.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// The navigation buttons do nothing without a selection. Previous at the first row and
		/// Next at the last row also do nothing, and each move scrolls the new row into view.
		/// </summary>
		private void FirstEmployeeButton_Click(object sender, RoutedEventArgs e)
		{
			if ((WindowVm.SelectedEmployee == null) || (WindowVm.Employees.Count == 0)) return;
			WindowVm.SelectedEmployee = WindowVm.Employees[0];
			leftGrid.ScrollIntoView(WindowVm.SelectedEmployee);
		}

		private void PrevEmployeeButton_Click(object sender, RoutedEventArgs e)
		{
			if ((WindowVm.SelectedEmployee == null) || (WindowVm.Employees.Count == 0)) return;
			var index = WindowVm.Employees.IndexOf(WindowVm.SelectedEmployee);
			if (index == 0) return;
			WindowVm.SelectedEmployee = WindowVm.Employees[index - 1];
			leftGrid.ScrollIntoView(WindowVm.SelectedEmployee);
		}

		private void NextEmployeeButton_Click(object sender, RoutedEventArgs e)
		{
			if ((WindowVm.SelectedEmployee == null) || (WindowVm.Employees.Count == 0)) return;
			var index = WindowVm.Employees.IndexOf(WindowVm.SelectedEmployee);
			if (index == WindowVm.Employees.Count - 1) return;
			WindowVm.SelectedEmployee = WindowVm.Employees[index + 1];
			leftGrid.ScrollIntoView(WindowVm.SelectedEmployee);
		}

		private void LastEmployeeButton_Click(object sender, RoutedEventArgs e)
		{
			if ((WindowVm.SelectedEmployee == null) || (WindowVm.Employees.Count == 0)) return;
			WindowVm.SelectedEmployee = WindowVm.Employees[WindowVm.Employees.Count - 1];
			leftGrid.ScrollIntoView(WindowVm.SelectedEmployee);
		}

		#endregion

		#region both grids

		#region Handle ctrl keys

		/// <summary>
		/// While Ctrl is held, only A, C, V, X and Z reach the grid; any other Ctrl combination is
		/// marked handled and ignored.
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
					return;
				default:
					e.Handled = true;
					return;
			}
		}

		#endregion

		/// <summary>
		/// Edits on deleted rows are cancelled. A cell counts as an error cell when its Background
		/// is one of the two error brushes. Each prepare method returns at once unless the editor
		/// is its own kind.
		/// </summary>
		private void grid_PreparingCellForEdit(object sender, GridViewPreparingCellForEditEventArgs e)
		{
			var checkBox = e.EditingElement as CheckBox;
			var parent = e.EditingElement.ParentOfType<GridViewCell>();

			if (parent != null)
			{
				var vm = (PreparerWindow.ViewModel.EntityViewModel)parent.DataContext;
				if (vm.Entity.AcdStatus == AcdStatus.Deleted)
				{
					e.Cancel = true;
					parent.IsInEditMode = false;
					return;
				}
			}

			// if error cell, restore error or highlighted-error background brush
			var parentBackgroundBrush = parent == null ? null : parent.Background;
			var isErrCell = parentBackgroundBrush != null &&
				(parentBackgroundBrush == TryFindResource("ErrorBackgroundBrush") || parentBackgroundBrush == TryFindResource("HighlightedErrorBackgroundBrush"));

			e.EditingElement.SnapsToDevicePixels = true;

			_prepareCheckBoxCell(e, checkBox, parent, isErrCell);
			prepareTextBoxCell(e, e.EditingElement as TextBox, parent, isErrCell);
			prepareComboBoxCell(e, e.EditingElement as ComboBox, parent, isErrCell);
		}

		/// <summary>
		/// Binds the box with a PropertyChanged trigger, so each toggle is written at once. The 1
		/// and X keys also toggle it. Checking it validates the employee for the employee grids, or
		/// the selected covered individual otherwise.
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

			checkBox.KeyUp += (s2, e2) =>
			{
				if (e2.Key == Key.D1 || e2.Key == Key.X)
					checkBox.IsChecked = !checkBox.IsChecked;
			};

			checkBox.SetBinding(CheckBox.IsCheckedProperty, new Binding(((GridViewBoundColumnBase)e.Column).DataMemberBinding.Path.Path) { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });

			checkBox.Checked += (s2, e2) =>
			{
				var grid = (RadGridView)e.Column.DataControl;
				if (grid == leftGrid || grid == rightGrid)
					validateSelectedEmployee();
				else
					validateSelectedCoveredIndividual();
			};
		}

		/// <summary>
		/// Right-aligns columns formatted "0.00" and validates the employee or the covered
		/// individual when the editor loses focus.
		/// </summary>
		private void prepareTextBoxCell(
			GridViewPreparingCellForEditEventArgs e,
			TextBox textBox,
			GridViewCell parent,
			bool isErrCell)
		{
			if (textBox == null)
				return;

			textBox.DataContext = parent.DataContext;

			// trigger binding to set error highlight styles correctly
			if (isErrCell)
			{
				((PreparerWindow.ViewModel.EntityViewModel)e.Row.DataContext).Entity.FireForcePropertyChanged(
					((GridViewBoundColumnBase)parent.Column).GetColumnPath(), textBox.Text);
			}

			var propertyName = ((GridViewBoundColumnBase)e.Column).GetColumnPath();

			textBox.Padding = new Thickness(1, 4, 0, 0);
			textBox.TextAlignment = ((GridViewBoundColumnBase)e.Column).DataFormatString == "0.00" ?
				TextAlignment.Right : TextAlignment.Left;
			textBox.FontWeight = FontWeights.Normal;
			textBox.LostFocus += (s2, e2) =>
			{
				var grid = (RadGridView)e.Column.DataControl;
				if (grid == leftGrid || grid == rightGrid)
					validateSelectedEmployee();
				else
					validateSelectedCoveredIndividual();
			};
		}

		/// <summary>
		/// Validates on each selection change. CountryCode items are shown as the code in a 20-wide
		/// block, " - ", then the name from the converter.
		/// </summary>
		private void prepareComboBoxCell(
			GridViewPreparingCellForEditEventArgs e,
			ComboBox comboBox,
			GridViewCell parent,
			bool isErrCell)
		{
			if (comboBox == null)
				return;

			comboBox.DataContext = parent.DataContext;

			// trigger binding to set error highlight styles correctly
			if (isErrCell)
			{
				((PreparerWindow.ViewModel.EntityViewModel)e.Row.DataContext).Entity.FireForcePropertyChanged(
					((GridViewBoundColumnBase)parent.Column).GetColumnPath(), comboBox.SelectedValue);
			}

			comboBox.Padding = new Thickness(8, 2, 0, 0);
			comboBox.FontWeight = FontWeights.Normal;
			comboBox.SelectionChanged += (s2, e2) =>
			{
				var grid = (RadGridView)e.Column.DataControl;
				if (grid == leftGrid || grid == rightGrid)
					validateSelectedEmployee();
				else
					validateSelectedCoveredIndividual();
			};

			// Pretty display for CountryCodeToCountryName Converter ACA-4284
			if (((GridViewBoundColumnBase)parent.Column).GetColumnPath() == "CountryCode")
			{
				var frameworkElementFactory = new FrameworkElementFactory(typeof(StackPanel));
				frameworkElementFactory.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);

				var countryCodeFactory = new FrameworkElementFactory(typeof(TextBlock));
				countryCodeFactory.SetValue(TextBlock.WidthProperty, 20.0);
				countryCodeFactory.SetBinding(TextBlock.TextProperty, new Binding());

				frameworkElementFactory.AppendChild(countryCodeFactory);

				var hyphenFactory = new FrameworkElementFactory(typeof(TextBlock));
				hyphenFactory.SetValue(TextBlock.TextProperty, " - ");
				frameworkElementFactory.AppendChild(hyphenFactory);

				var countryNameFactory = new FrameworkElementFactory(typeof(TextBlock));
				countryNameFactory.SetBinding(TextBlock.TextProperty, new Binding() { Converter = new CountryCodeToCountryNameConverter() });

				frameworkElementFactory.AppendChild(countryNameFactory);

				var template = new DataTemplate();
				template.VisualTree = frameworkElementFactory;

				comboBox.ItemTemplate = template;
			}
		}

		/// <summary>
		/// A selected covered individual needs a selected employee, because both are validated
		/// together; the error flag is reset even when none is selected.
		/// </summary>
		private void validateSelectedCoveredIndividual()
		{
			if (WindowVm.SelectedCoveredIndividual != null)
			{
				ValidationManager.Instance
					.ValidateCoveredIndividualData(WindowVm.CompanyVm.Company, WindowVm.SelectedEmployee.Employee, WindowVm.SelectedCoveredIndividual.CoveredIndividual);
				ValidationManager.Instance
					.ValidateEmployeeData(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);
			}

			EmployeeUiShared.ResetSelectedEmployeeHasCoveredIndividualErrors();
		}

		private void mainControl_Loaded(object sender, RoutedEventArgs e)
		{
			HelpIntegration.HookUiHelp(this, true);
		}

		/// <summary>
		/// For the self-insured column the first employee's current value decides the path. If it
		/// is true, a Yes in the alert toggles the column and removes every covered individual
		/// (marked deleted under change tracking, otherwise cleared); No changes nothing, and
		/// either way the method returns. Any other case toggles the column.
		/// </summary>
		private void EmployeeColumnSelectDeselectAll_Click(object sender, RoutedEventArgs e)
		{
			string propertyName = EmployeeGridColumnManager.Selector.SelectedColumns[0].GetColumnPath();

			#region Invalidate all CoveredIndividuals if employer checks self-insured

			if (propertyName == "IsEmployerSponsoredSelfInsured")
			{
				var isEmployerSponsoredSelfInsured =
					(bool)PreparerWindow.Instance.Vm.Employees[0].Entity.Get(propertyName); // use toggle to determine other states

				if (isEmployerSponsoredSelfInsured)
				{
					var alertWindow = new CoveredIndividualRejectionAlertWindow4 { Owner = PreparerWindow.Instance };
					var result = alertWindow.ShowDialog();
					if (result.HasValue && result.Value) // yes
					{
						EmployeeUiShared.SelectDeselectAll(propertyName);

						// clear covered individuals
						foreach (var employeeVm in WindowVm.Employees)
						{
							if (Entity.IsChangeTrackingEnabled)
							{
								foreach (var ci in employeeVm.Employee.CoveredIndividuals)
									ci.AcdStatus = AcdStatus.Deleted;
							}
							else
							{
								employeeVm.Employee.CoveredIndividuals.Clear();
							}

							employeeVm.CoveredIndividualCount = 0;
						}

						EmployeeUiShared.ResetCoveredIndividuals(false);
						WindowVm.HasCoveredIndividuals = false;
					}

					return;
				}
			}

			#endregion

			EmployeeUiShared.SelectDeselectAll(propertyName);
		}

		/// <summary>
		/// Every covered individual gets the opposite of the first one's value. Example: if the
		/// first is true, all become false. The menu item is shown only for bool columns.
		/// </summary>
		private void CoveredIndividualColumnSelectDeselectAll(object sender, RoutedEventArgs e)
		{
			var propertyName = CoveredIndividualGridColumnManager.Selector.SelectedColumns[0].GetColumnPath();

			var firstCi = WindowVm.CoveredIndividuals[0];
			object value = firstCi.Entity.Get(propertyName);

			foreach (var coveredIndividualVm in WindowVm.CoveredIndividuals)
			{
				coveredIndividualVm.Entity.Set(propertyName, !(bool)value);

				ValidationManager.Instance.ValidateCoveredIndividualData(
					PreparerWindow.Instance.Vm.CompanyVm.Company, PreparerWindow.Instance.Vm.SelectedEmployee.Employee,
					coveredIndividualVm.CoveredIndividual);
			}

			validateSelectedEmployee();

			EmployeeUiShared.ResetSelectedEmployeeHasCoveredIndividualErrors();
		}

		private void SsnTextbox_LostFocus(object sender, RoutedEventArgs e)
		{
			var tb = (TextBox)sender;
			tb.Text = formatSsn(tb.Text);
			validateSelectedEmployee();
		}

		void validateSelectedEmployee()
		{
			if (WindowVm.SelectedEmployee == null)
				return;

			ValidationManager.Instance
				.ValidateEmployeeData(WindowVm.CompanyVm.Company, WindowVm.SelectedEmployee.Employee);
		}

		/// <summary>
		/// After trimming and removing dashes, nine digits are grouped 3-2-4. Example: " 123456789"
		/// becomes "123-45-6789". Any other input is returned untouched, without trimming.
		/// </summary>
		string formatSsn(string ssn)
		{
			string rstr = ssn.Trim().Replace("-", "");
			if (!Regex.IsMatch(rstr, "^[0-9]{9}$")) return ssn;
			rstr = rstr.Substring(0, 3) + "-" + rstr.Substring(3, 2) + "-" + rstr.Substring(5);
			return rstr;
		}

		private void EmpShareTextBox_LostFocus(object sender, RoutedEventArgs e)
		{
			var tb = (TextBox)sender;
			tb.Text = formatDollars(tb.Text);
			validateSelectedEmployee();
		}

		/// <summary>
		/// Truncates toward zero to cents. Example: "12.349" becomes 1234.9, then 1234, then
		/// "12.34"; "-1.239" gives "-1.23"; "5" gives "5.00". Text that does not parse is returned
		/// trimmed.
		/// </summary>
		string formatDollars(string text)
		{
			var t = text.Trim();

			if (t == "") return t;

			decimal val;
			if (!decimal.TryParse(t, out val))
				return t;

			val = (((decimal)val) * 100); // in order to truncate instead of round
			val = decimal.Truncate(val);
			val *= (decimal)(0.01);

			return val.ToString();
		}

		private void ZipCodeTextBox_LostFocus(object sender, RoutedEventArgs e)
		{
			var tb = (TextBox)sender;
			tb.Text = formatZipCode(tb.Text);
			validateSelectedEmployee();
		}

		/// <summary>
		/// After removing dashes, 5 to 9 digits are accepted. Five digits stay as they are; longer
		/// ones get a dash after the fifth, so "123456789" becomes "12345-6789" and "123456"
		/// becomes "12345-6". Other input is returned unchanged.
		/// </summary>
		string formatZipCode(string zipCode)
		{
			string rstr = zipCode.Trim().Replace("-", "");
			if (!Regex.IsMatch(rstr, "^[0-9]{5,9}$")) return zipCode;
			if (rstr.Length == 5) return rstr;
			return rstr.Substring(0, 5) + "-" + rstr.Substring(5);
		}

		/// <summary>
		/// Shows a tooltip only for an error on this cell's property from the current step or an
		/// earlier one, and only when it has hover text. Otherwise the tooltip is set to a space
		/// and the event stays handled.
		/// </summary>
		private void CoveredIndividualsGrid_ToolTipOpening(object sender, ToolTipEventArgs e)
		{
			e.Handled = true;

			var grid = (FrameworkElement)sender;
			var cell = (GridViewCell)grid.TemplatedParent;
			var vm = (PreparerWindow.ViewModel.EntityViewModel)cell.DataContext;

			if (vm == null)
			{
				grid.ToolTip = " ";
				return;
			}

			var column = cell.DataColumn;
			var property = column.GetColumnPath();
			var error = vm.ValidationErrors.FirstOrDefault(err => err.PropertyName == property
				&& err.StepIndex <= PreparerWindow.Instance.Vm.CurrentStep.StepIndex);

			if (error == null)
			{
				grid.ToolTip = " ";
				return;
			}

			if (!String.IsNullOrEmpty(error.HoverText))
			{
				e.Handled = false;
				grid.ToolTip = error.HoverText;
			}
		}

		/// <summary>
		/// On the employee's own covered-individual row the identity columns cannot be edited here.
		/// Any employee column selection is cleared first.
		/// </summary>
		private void coveredIndividualsGrid_BeginningEdit(object sender, GridViewBeginningEditRoutedEventArgs e)
		{
			EmployeeGridColumnManager.Selector.SelectedColumns.Clear();

			var evm = (PreparerWindow.ViewModel.CoveredIndividualViewModel)((FrameworkElement)e.Cell).DataContext;
			if (AsCoveredIndividual(evm.CoveredIndividual).IsEmployee)
			{
				var path = e.Cell.DataColumn.GetColumnPath();
				if (path == "Ssn" || path == "Dob" || path == "FirstName"
					|| path == "MiddleName" || path == "LastName" || path == "Suffix")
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

		/// <summary>
		/// Ignored while the selection is being changed in code, so rebinding does not trigger
		/// validation.
		/// </summary>
		private void EmployeeControl_Revalidate(object sender, RoutedEventArgs routedEventArgs)
		{
			if (m_isResettingSelectedEmployee)
				return;

			validateSelectedEmployee();
		}

		private void EmployeeRowDeleteMultiple_Click(object sender, RoutedEventArgs e)
		{
			RemoveMultipleEmployees();
		}

		public void HandleMenu(MenuItem menu)
		{
		}

		/// <summary>
		/// Not available in correction mode. After the dialog closes, both employee grids are
		/// rebound whatever the result, so they show its changes.
		/// </summary>
		public void RemoveMultipleEmployees()
		{
			if (WindowVm.IsCorrectionMode)
				return;

			var win = new RemoveMultipleEmployeesWindow { Owner = PreparerWindow.Instance };
			var result = win.ShowDialog(m_acaDoc.Company);

			var dataContext = leftGrid.DataContext;
			leftGrid.DataContext = null;
			leftGrid.DataContext = dataContext;

			rightGrid.DataContext = null;
			rightGrid.DataContext = dataContext;
		}

		public void RemoveMultipleCoveredIndividuals()
		{
			if (WindowVm.IsCorrectionMode)
				return;

			var win = new RemoveMultipleCoveredIndividualsWindow { Owner = PreparerWindow.Instance };
			var result = win.ShowDialog(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);

			EmployeeUiShared.ResetCoveredIndividuals(false);
		}

		private void CoveredIndividualRowDeleteMultiple_Click(object sender, RoutedEventArgs e)
		{
			if (WindowVm.IsCorrectionMode)
				return;

			var win = new RemoveMultipleCoveredIndividualsWindow { Owner = PreparerWindow.Instance };
			var result = win.ShowDialog(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);

			EmployeeUiShared.ResetCoveredIndividuals(false);
		}

		private void EmployeeRowInsertMultiple_Click(object sender, RoutedEventArgs e)
		{
			AddMultipleEmployees();
		}

		/// <summary>
		/// The dialog returns the count by ref. Each new employee is made through addEmployee, so
		/// it becomes the selection in turn; the view then scrolls back to the first one added.
		/// </summary>
		public void AddMultipleEmployees()
		{
			// Userform to show
			var win = new AddMultipleEmployeesWindow { Owner = PreparerWindow.Instance };
			int count = 0;
			bool? result = win.ShowDialog(ref count);
			if (!result.HasValue || result.Value == false)
				return;

			// Create number of selected employees
			PreparerWindow.ViewModel.EmployeeViewModel firstEmployeeVm = null;

			for (int i = 0; i < count; i++)
			{
				var employeeVm = addEmployee();
				if (i == 0)
					firstEmployeeVm = employeeVm;
			}

			leftGrid.ScrollIntoView(firstEmployeeVm);
			tabControl.SelectedItem = employeeEntryTab;
			ssnTextbox.Focus();
		}

		/// <summary>
		/// Same as adding employees: each new covered individual goes to the selected employee, and
		/// the view scrolls to the first one added.
		/// </summary>
		public void AddMultipleCoveredIndividuals()
		{
			// Userform to show
			var win = new AddMultipleCoveredIndividualsWindow { Owner = PreparerWindow.Instance };
			int count = 0;
			bool? result = win.ShowDialog(ref count);
			if (!result.HasValue || result.Value == false)
				return;

			// Create number of selected covered individuals
			PreparerWindow.ViewModel.CoveredIndividualViewModel firstCoveredIndividualVm = null;

			for (int i = 0; i < count; i++)
			{
				var coveredIndividualVm = addCoveredIndividual();
				if (i == 0)
					firstCoveredIndividualVm = coveredIndividualVm;
			}

			coveredIndividualsGrid.ScrollIntoView(firstCoveredIndividualVm);
			tabControl.SelectedItem = coveredIndividualsTab;
		}

		private void CoveredIndividualRowAddMultiple_Click(object sender, RoutedEventArgs e)
		{
			AddMultipleCoveredIndividuals();
		}

		/// <summary>
		/// Saves and restores the flag instead of clearing it, so a call made while it is already
		/// set leaves it set.
		/// </summary>
		private void setSelectedEmployee(
			PreparerWindow.ViewModel.EmployeeViewModel employeeVm)
		{
			bool isResettingSelectedEmployeeBackup = m_isResettingSelectedEmployee;

			m_isResettingSelectedEmployee = true;

			leftGrid.SelectedItem = employeeVm;
			WindowVm.SelectedEmployee = employeeVm;

			EmployeeUiShared.ResetCoveredIndividuals(false);

			m_isResettingSelectedEmployee = isResettingSelectedEmployeeBackup;
		}

		#region Self-insured check box

		/// <summary>
		/// Without change tracking, checking the box applies the special covered-individual
		/// behaviour before validating.
		/// </summary>
		private void SelfInsuredCheckBox_Checked(object sender, RoutedEventArgs e)
		{
			if (m_isResettingSelectedEmployee)
				return;

			if (!Entity.IsChangeTrackingEnabled)
			{
				EmployeeUiShared.ApplySpecialCoveredIndividualBehavior(WindowVm.SelectedEmployee, true);
			}

			validateSelectedEmployee();
		}

		/// <summary>
		/// Looks for live covered individuals whose SSN, without dashes and with null as empty,
		/// differs from the employee's. If any exist, Yes removes all the covered individuals and
		/// clears the list, while No sets the flag back to true. With none, and without change
		/// tracking, the special behaviour is switched off.
		/// </summary>
		private void SelfInsuredCheckBox_Unchecked(object sender, RoutedEventArgs e)
		{
			if (m_isResettingSelectedEmployee)
				return;

			if (WindowVm.SelectedEmployee.Employee.CoveredIndividuals.Any(ci => (AsCoveredIndividual(ci).Ssn ?? "").Replace("-", "") != (AsEmployee(WindowVm.SelectedEmployee.Employee).Ssn ?? "").Replace("-", "") && ci.AcdStatus != AcdStatus.Deleted && ci.AcdStatus != AcdStatus.Overridden))
			{
				var alertWindow = new CoveredIndividualRejectionAlertWindow3 { Owner = PreparerWindow.Instance };
				var result = alertWindow.ShowDialog();
				if (result.HasValue && result.Value) // yes
				{
					if (Entity.IsChangeTrackingEnabled)
					{
						foreach (var ci in WindowVm.SelectedEmployee.Employee.CoveredIndividuals)
							ci.AcdStatus = AcdStatus.Deleted;
					}
					else
					{
						WindowVm.SelectedEmployee.Employee.CoveredIndividuals.Clear();
					}

					WindowVm.SelectedEmployee.CoveredIndividualCount = 0;

					PreparerWindow.Instance.Vm.HasCoveredIndividuals = false;
					WindowVm.CoveredIndividuals.Clear();

					EmployeeUiShared.ResetCoveredIndividuals(false);
				}
				else // no
				{
					AsEmployee(WindowVm.SelectedEmployee.Employee).IsEmployerSponsoredSelfInsured = true;
				}
			}
			else
			{
				if (!Entity.IsChangeTrackingEnabled)
				{
					EmployeeUiShared.ApplySpecialCoveredIndividualBehavior(WindowVm.SelectedEmployee, false);
				}
			}

			validateSelectedEmployee();
		}

		#endregion

		#endregion
	}
}
