using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Text.RegularExpressions;
using AcaSupport;
using AcaPreparer.Y2015;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Microsoft.Win32;
using WpfCollectionSelectors;
using AcaSupport.F1095C.Y2015;
using AcaPreparer.F1095C.Y2023;

namespace AcaPreparer.F1095C.Y2015
{
	using EmployeeVm = PreparerWindow.ViewModel.EmployeeViewModel;
	using CoveredIndividualVm = PreparerWindow.ViewModel.CoveredIndividualViewModel;
	using EmployeeViewModel = PreparerWindow.ViewModel.EmployeeViewModel;
	using CoveredIndividualViewModel = PreparerWindow.ViewModel.CoveredIndividualViewModel;
	using EntityViewModel = PreparerWindow.ViewModel.EntityViewModel;
	using GridViewColumn = Telerik.Windows.Controls.GridViewColumn;
	using ScrollBar = System.Windows.Controls.Primitives.ScrollBar;

	public partial class EmployeeUi : UserControl, IProcessStepUiNew, IEmployeeEditor
	{
		/// <summary>
		/// The document handed to Init. Validation, list calculation and the remove-multiple
		/// dialogs use its Company, while loading, adding and sorting use
		/// WindowVm.CompanyVm.Company. It stays null until Init runs, so nothing that reads it may
		/// be called earlier.
		/// </summary>
		private AcaDoc m_acaDoc;

		/// <summary>
		/// Shared window view model: the Employees and CoveredIndividuals collections the grids
		/// display, the current selections, and flags such as IsCorrectionMode. Init replaces its
		/// two collections, so they hold only what this control built.
		/// </summary>
		public PreparerWindow.ViewModel WindowVm { get; set; }
		/// <summary>
		/// Holds the dropdown lists for the entry controls. Init creates it just before the control
		/// becomes its own DataContext, and loadLists fills it afterwards. Its properties are
		/// dependency properties, so the bound dropdowns pick up each list when it is set.
		/// </summary>
		public ViewModel Vm { get; set; }

		/// <summary>
		/// A random id for each instance. employeeGrids_SelectedCellsChanged writes it to the log,
		/// so log lines from different instances of this control can be told apart.
		/// </summary>
		public string MyGuid = Guid.NewGuid().ToString();

		/// <summary>
		/// The column managers are static, so whichever EmployeeUi was constructed last owns the
		/// grids they select, copy and paste columns in. This must run after InitializeComponent,
		/// which creates the grid fields.
		/// </summary>
		public EmployeeUi()
		{
			this.InitializeComponent();

			// Which grids will be supporting copy/paste, cut/paste, etc?
			EmployeeGridColumnManager.LeftGrid = this.leftGrid;
			EmployeeGridColumnManager.RightGrid = this.rightGrid;
			EmployeeGridColumnManager.CoveredIndividualsColumn = this.coveredIndividualsColumn;
			EmployeeGridColumnManager.CoveredIndividualsGrid = this.coveredIndividualsGrid;
			CoveredIndividualGridColumnManager.Grid = this.coveredIndividualsGrid;
			CoveredIndividualGridColumnManager.EmployeeLeftGrid = this.leftGrid;
			CoveredIndividualGridColumnManager.EmployeeRightGrid = this.rightGrid;
		}

		/// <summary>
		/// Detaches EmployeeUiShared.OnPropertyChanged from the model of each employee still in
		/// WindowVm.Employees. It then drops DataContext, so the XAML bindings stop reading this
		/// control and its view models.
		/// </summary>
		public void Cleanup()
		{
			foreach (EmployeeViewModel employeeVm in this.WindowVm.Employees)
				this.unsubscribeFromEvents(employeeVm);

			this.DataContext = null;
		}

		#region Grids

		/// <summary>
		/// The left grid starts scrolled fully left, so its column splitter shadows start hidden;
		/// leftGrid_HorizontalScrollBar_ValueChanged turns them on once the grid scrolls right.
		/// Scroll bars are hooked up only when both employee grids are loaded, and rightGrid_Loaded
		/// carries the same check, so whichever grid loads second does the hookup. The loading
		/// window is closed here.
		/// </summary>
		private void leftGrid_Loaded(object sender, RoutedEventArgs e)
		{
			GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[this.leftGrid] = false;
			GridViewSplitterManager.FixHeaderRowColumnSplitters(this.leftGrid, null);
			GridViewSplitterManager.CollapseAllRowColumnSplitterShadows(this.leftGrid);

			//
			// TOGETHER SCROLL BARS
			//
			if (this.rightGrid.IsLoaded)
				this.hookupLeftRightGridScrollbars();

			IndeterminateLoadingWindow.HideLoading();
		}

		/// <summary>
		/// Links the two employee grids. Each grid's vertical scroll bar moves the other grid's
		/// scroll viewer, and the left grid's horizontal bar switches the splitter shadows.
		/// Template parts are looked up by name, and a missing part just leaves that link out. At
		/// the end the StepMode setter runs, which computes the highlighted columns for the
		/// contact-info mode.
		/// </summary>
		private void hookupLeftRightGridScrollbars()
		{
			ScrollBar leftVerticalScrollBar = leftGrid.ChildrenOfType<ScrollBar>().Where(b => (b.Name == "PART_VerticalScrollBar")).FirstOrDefault();
			if (leftVerticalScrollBar != null)
				leftVerticalScrollBar.ValueChanged += this.leftGrid_VerticalScrollBar_ValueChanged;
			ScrollBar rightVerticalScrollBar = rightGrid.ChildrenOfType<ScrollBar>().Where(b => (b.Name == "PART_VerticalScrollBar")).FirstOrDefault();
			if (rightVerticalScrollBar != null)
				rightVerticalScrollBar.ValueChanged += this.rightGrid_VerticalScrollBar_ValueChanged;
			ScrollBar leftHorizontalScrollBar = leftGrid.ChildrenOfType<ScrollBar>().Where(b => (b.Name == "PART_HorizontalScrollBar")).FirstOrDefault();
			if (leftHorizontalScrollBar != null)
				leftHorizontalScrollBar.ValueChanged += this.leftGrid_HorizontalScrollBar_ValueChanged;

			try
			{
				// Gives both grids the height of the tallest realized row so their rows line up
				// side by side; for example, left rows of 22 and right rows of 26 set both grids
				// to 26. Max throws when a grid has no realized rows, and the catch then leaves
				// both row heights unchanged.
				double leftMax = leftGrid.ChildrenOfType<GridViewRow>().Max(x => x.ActualHeight);
				double rightMax = rightGrid.ChildrenOfType<GridViewRow>().Max(x => x.ActualHeight);
				double max = ((leftMax >= rightMax) ? leftMax : rightMax);
				this.rightGrid.RowHeight = max;
				this.leftGrid.RowHeight = max;
			}
			catch
			{ }

			Logger.Log("Initializing view mode...");
			this.StepMode = StepModes.ContactInfo;
		}

		/// <summary>
		/// Can run more than once as the tab is shown again. hasLoaded limits the initial shadow
		/// reset to the first load, while the header splitters are fixed on every load. The shadows
		/// are then collapsed unless the horizontal scroll handler has recorded them as visible for
		/// this grid.
		/// </summary>
		void coveredIndividualsGrid_Loaded(object sender, RoutedEventArgs e)
		{
			if (!this.hasLoaded)
			{
				GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[this.coveredIndividualsGrid] = false;
				GridViewSplitterManager.CollapseAllRowColumnSplitterShadows(this.coveredIndividualsGrid);
			}

			GridViewSplitterManager.FixHeaderRowColumnSplitters(this.coveredIndividualsGrid, null);

			//
			// TOGETHER SCROLL BARS
			//
			if ((!GridViewSplitterManager.AreSplitterShadowsVisibleForGrid.ContainsKey(this.coveredIndividualsGrid)) || (!GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[this.coveredIndividualsGrid]))
				GridViewSplitterManager.CollapseRowColumnSplitterShadows(this.coveredIndividualsGrid, null, true);

			this.hasLoaded = true;
		}

		/// <summary>
		/// Set once the covered-individuals horizontal scroll bar has a ValueChanged handler. It
		/// tells coveredIndividualsTab_Selected whether to watch for ScrollChanged, and tells the
		/// ScrollChanged handler to detach itself.
		/// </summary>
		private bool hookedUpCoveredIndividualsGridScrollBars = false;
		/// <summary>
		/// The work is queued on the dispatcher at Render priority and runs after the Selected
		/// event has returned. If the horizontal scroll bar is still not found, the grid's
		/// ScrollViewer is watched, and coveredIndividualsGrid_ScrollViewer_ScrollChanged retries
		/// once the bar becomes visible.
		/// </summary>
		void coveredIndividualsTab_Selected(object sender, RoutedEventArgs e)
		{
			this.coveredIndividualsGrid.Dispatcher.BeginInvoke(new Action(() =>
				{
					if (this.coveredIndividualsGrid.IsLoaded)
					{
						this.hookupCoveredIndividualsGridScrollbars();

						//
						// Hack to fix column splitter shadows - if the horizontal scroll bar isn't available yet,
						// wait for the scroll viewer to report it
						//
						if (!this.hookedUpCoveredIndividualsGridScrollBars)
						{
							ScrollViewer scrollViewer = this.coveredIndividualsGrid.ChildrenOfType<ScrollViewer>().FirstOrDefault();
							if (scrollViewer != null)
								scrollViewer.ScrollChanged += this.coveredIndividualsGrid_ScrollViewer_ScrollChanged;
						}
					}
				}), DispatcherPriority.Render);
		}

		/// <summary>
		/// Retries the hookup whenever the horizontal scroll bar is visible. The detach test runs
		/// before the retry, so after a successful hookup the handler stays attached until the next
		/// ScrollChanged event, which removes it.
		/// </summary>
		void coveredIndividualsGrid_ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
		{
			ScrollViewer scrollViewer = sender as ScrollViewer;
			if (scrollViewer == null)
				return;

			if (this.hookedUpCoveredIndividualsGridScrollBars)
				scrollViewer.ScrollChanged -= this.coveredIndividualsGrid_ScrollViewer_ScrollChanged;

			if (scrollViewer.ComputedHorizontalScrollBarVisibility == Visibility.Visible)
				this.hookupCoveredIndividualsGridScrollbars();
		}

		/// <summary>
		/// The flag is set only when the bar is found, so a failed attempt leaves the ScrollChanged
		/// fallback in place.
		/// </summary>
		private void hookupCoveredIndividualsGridScrollbars()
		{
			ScrollBar horizontalScrollBar = this.coveredIndividualsGrid.ChildrenOfType<ScrollBar>().Where(b => (b.Name == "PART_HorizontalScrollBar")).FirstOrDefault();
			if (horizontalScrollBar != null)
			{
				horizontalScrollBar.ValueChanged += this.coveredIndividualsGrid_HorizontalScrollBar_ValueChanged;

				this.hookedUpCoveredIndividualsGridScrollBars = true;
			}
		}

		/// <summary>
		/// Mirrors the left grid's vertical offset into the right grid. The right grid's own
		/// ValueChanged then sets the same offset back on the left, and that ends there because a
		/// scroll bar raises ValueChanged only when its value changes.
		/// </summary>
		private void leftGrid_VerticalScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			this.rightGrid.ChildrenOfType<GridViewScrollViewer>().FirstOrDefault().ScrollToVerticalOffset(e.NewValue);
		}

		/// <summary>
		/// Same as the left handler with the grids swapped; together the two keep the rows of both
		/// grids at the same vertical offset.
		/// </summary>
		private void rightGrid_VerticalScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			this.leftGrid.ChildrenOfType<GridViewScrollViewer>().FirstOrDefault().ScrollToVerticalOffset(e.NewValue);
		}

		/// <summary>
		/// True while the left grid is within one unit of its leftmost horizontal position, so the
		/// handler acts only when that threshold is crossed. For example, moving from 0 to 0.5 does
		/// nothing, 0.5 to 30 shows the shadows, and 30 back to 0 hides them again.
		/// </summary>
		bool leftGridScrollAtLeftmost = true;
		void leftGrid_HorizontalScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			if ((e.NewValue <= 1) && (!this.leftGridScrollAtLeftmost))
			{
				GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[this.leftGrid] = false;
				GridViewSplitterManager.CollapseAllRowColumnSplitterShadows(this.leftGrid);

				this.leftGridScrollAtLeftmost = true;
			}
			else if ((e.NewValue > 1) && (this.leftGridScrollAtLeftmost))
			{
				GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[this.leftGrid] = true;
				GridViewSplitterManager.ShowAllRowColumnSplitterShadows(this.leftGrid);

				this.leftGridScrollAtLeftmost = false;
			}
		}

		/// <summary>
		/// Same crossing rule as for the left grid, applied to the covered-individuals grid. The
		/// map entry it sets is what coveredIndividualsGrid_Loaded reads on a reload to decide
		/// whether to collapse the shadows.
		/// </summary>
		bool coveredIndividualsGridScrollAtLeftmost = true;
		void coveredIndividualsGrid_HorizontalScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			if ((e.NewValue <= 1) && (!this.coveredIndividualsGridScrollAtLeftmost))
			{
				GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[this.coveredIndividualsGrid] = false;
				GridViewSplitterManager.CollapseAllRowColumnSplitterShadows(this.coveredIndividualsGrid);

				this.coveredIndividualsGridScrollAtLeftmost = true;
			}
			else if ((e.NewValue > 1) && (this.coveredIndividualsGridScrollAtLeftmost))
			{
				GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[this.coveredIndividualsGrid] = true;
				GridViewSplitterManager.ShowAllRowColumnSplitterShadows(this.coveredIndividualsGrid);

				this.coveredIndividualsGridScrollAtLeftmost = false;
			}
		}

		private void RemoveEmployeeMenuItem_Click(object sender, RoutedEventArgs e)
		{
		}

		private void AddEmployeeMenuItem_Click(object sender, RoutedEventArgs e)
		{
		}

		#endregion

		
		/// <summary>
		/// Completes the shared scroll hookup when the left grid loaded first. It then selects the
		/// first employee, if there is one, through setSelectedEmployee, which raises the reset
		/// flag so the selection handlers ignore the change.
		/// </summary>
		private void rightGrid_Loaded(object sender, RoutedEventArgs e)
		{
			//
			// TOGETHER SCROLL BARS
			//
			if (this.leftGrid.IsLoaded)
				this.hookupLeftRightGridScrollbars();

			if (this.WindowVm.Employees.Count > 0)
				this.setSelectedEmployee(this.WindowVm.Employees[0]);
		}

		/// <summary>
		/// The order matters: WindowVm and Vm must exist before DataContext is set, and m_acaDoc
		/// must be set before loadLists, which reads its Company. For this step the side bar is
		/// shown, and meta edit and column selection are switched off.
		/// </summary>
		public void Init(AcaDoc acaDoc, PreparerWindow.ViewModel windowVm)
		{
			this.WindowVm = windowVm;
			this.WindowVm.IsSideBarCollapsed = false;
			this.WindowVm.IsMetaEditEnabled = false;
			this.WindowVm.IsColumnSelected = false;

			this.Vm = new ViewModel();
			this.DataContext = this;

			this.m_acaDoc = acaDoc;

			Logger.Log("Loading lists...");
			this.loadLists();
			Logger.Log("Preparing employees...");

			AcaSupport.Prototypes.Company company = this.WindowVm.CompanyVm.Company;

			// Optional columns appear only when the data uses them. The SortBy column and its
			// group-id label and box show if at least one employee has a non-empty SortBy, and the
			// same rule applies to EmployeeId below.
			this.sortByColumn.IsVisible = company.Employees.Any(e => !String.IsNullOrEmpty(((Entity)e).Get<String>("SortBy", true)));
			this.groupIdLabel.Visibility = ((this.sortByColumn.IsVisible) ? Visibility.Visible : Visibility.Collapsed);
			this.groupIdTextbox.Visibility = ((this.sortByColumn.IsVisible) ? Visibility.Visible : Visibility.Collapsed);

			this.employeeIdColumn.IsVisible = company.Employees.Any(e => !String.IsNullOrEmpty(((Entity)e).Get<String>("EmployeeId", true)));
			this.employeeIdLabel.Visibility = ((this.employeeIdColumn.IsVisible) ? Visibility.Visible : Visibility.Collapsed);
			this.employeeIdTextbox.Visibility = ((this.employeeIdColumn.IsVisible) ? Visibility.Visible : Visibility.Collapsed);

			// A null IsSelfInsuredEmployer on the company counts as false, which hides the
			// self-insured column and check box.
			bool? isSelfInsuredEmployer = ((Entity)this.WindowVm.CompanyVm.Company).Get<bool?>("IsSelfInsuredEmployer", true);
			this.selfInsuredColumn.IsVisible = ((isSelfInsuredEmployer.HasValue) && (isSelfInsuredEmployer.Value));
			this.selfInsuredCheckBox.Visibility = ((this.selfInsuredColumn.IsVisible) ? Visibility.Visible : Visibility.Collapsed);

			// Fresh collections replace whatever the window held, so repeated Init calls do not
			// stack view models. Each view model shares the employee's PropertyValidationErrors
			// collection, and CoveredIndividualOriginalCount records the count found at load.
			this.WindowVm.Employees = new ObservableCollection<EmployeeViewModel>();
			this.WindowVm.CoveredIndividuals = new ObservableCollection<CoveredIndividualViewModel>();
			foreach (AcaSupport.Prototypes.Employee employee in company.Employees)
			{
				EmployeeViewModel employeeVm = new EmployeeViewModel()
				{
					Employee = employee,
					ValidationErrors = employee.PropertyValidationErrors,
					HighlightedProperties = new ObservableCollection<string>(),
					CoveredIndividualCount = employee.CoveredIndividuals.Count,
					CoveredIndividualOriginalCount = employee.CoveredIndividuals.Count
				};
				// Clears the covered-individuals changed flag on each loaded employee, so a change
				// is recorded only for edits made after loading.
				employeeVm.Employee.HaveCoveredIndividualsChanged = false;
				this.WindowVm.Employees.Add(employeeVm);

				this.subscribeToEvents(employeeVm);
			}

			// Select the first employee
			if (company.Employees.Count > 0)
			{
				this.setSelectedEmployee(this.WindowVm.Employees[0]);
				EmployeeUiShared.ResetCoveredIndividuals(false);
			}

			// Alert when covered individuals are listed for employees that are not self insured
			DispatcherTimer timer = new DispatcherTimer() { Interval = new TimeSpan(100), IsEnabled = false };
			// The interval is 100 ticks (10 microseconds), so the check runs on the dispatcher
			// soon after Init returns rather than inside it. The timer stops itself first, so the
			// alert appears once. The check looks for any employee that is not marked
			// employer-sponsored self-insured yet has a covered individual whose status is not
			// Inactive.
			timer.Tick += (s, e) =>
				{
					timer.Stop();

					if (this.WindowVm.Employees.Any(emp => ((!((AcaSupport.F1095C.Y2015.Employee)emp.Employee).IsEmployerSponsoredSelfInsured) && emp.Employee.CoveredIndividuals.Any(ci => (ci.AcdStatus != AcdStatus.Inactive)))))
					{
						CoveredIndividualRejectionAlertWindow2 window = new CoveredIndividualRejectionAlertWindow2() { Owner = PreparerWindow.Instance };
						bool? showAgain = window.ShowDialog();
						// When the dialog returns true, every employee with a covered individual
						// that is not Inactive is marked self-insured, including employees already
						// marked. Each such employee gets the self-insured covered-individual
						// behavior and is revalidated, and the grid is rebuilt once at the end.
						// Any other answer leaves the data as loaded.
						if ((showAgain.HasValue) && (showAgain.Value))
						{
							foreach (EmployeeViewModel employeeVm in this.WindowVm.Employees)
							{
								if (employeeVm.Employee.CoveredIndividuals.Any(ci => (ci.AcdStatus != AcdStatus.Inactive)))
								{
									((AcaSupport.F1095C.Y2015.Employee)employeeVm.Employee).IsEmployerSponsoredSelfInsured = true;
									EmployeeUiShared.ApplySpecialCoveredIndividualBehavior(employeeVm, true);

									ValidationManager.Instance.ValidateEmployeeData(this.WindowVm.CompanyVm.Company, employeeVm.Employee);
								}
							}

							EmployeeUiShared.ResetCoveredIndividuals(false);
						}
					}
				};

			timer.Start();
		}

		public void InitUpdate(AcaDoc acaDoc, PreparerWindow.ViewModel windowVm)
		{
		}

		/// <summary>
		/// CalculateLists must run before the offer-of-coverage codes are read, because that list
		/// is computed from the company; the other lists come from GlobalListManager. The Months
		/// list is not filled here.
		/// </summary>
		private void loadLists()
		{
			ListManager.Instance.CalculateLists(this.m_acaDoc.Company, true);
			this.Vm.OfferOfCoverageCodes = this.createDropdownListWithEmptySelection(ListManager.Instance.Lists["OfferOfCoverageCodes"]);
			this.Vm.SafeHarborCodes = this.createDropdownListWithEmptySelection(GlobalListManager.Instance.Lists["EmployeeSafeHarborCodes"]);
			this.Vm.CountryCodes = this.createDropdownListWithEmptySelection(GlobalListManager.Instance.Lists["CountryCodes"]);
			this.Vm.States = this.createDropdownListWithEmptySelection(GlobalListManager.Instance.Lists["States"]);
			this.Vm.MonthNumbers = this.createDropdownListWithEmptySelection(GlobalListManager.Instance.Lists["MonthNumbers"]);
		}

		/// <summary>
		/// Copies the list behind a leading empty entry so a dropdown can clear its value; for
		/// example, ["1A", "1B"] becomes ["", "1A", "1B"]. The result is a new collection, so later
		/// changes to the source list do not show in it.
		/// </summary>
		private ObservableCollection<String> createDropdownListWithEmptySelection(ObservableCollection<String> items)
		{
			List<String> ret = new List<String>() { "" };
			ret.AddRange(items);
			return new ObservableCollection<String>(ret);
		}

		/// <summary>
		/// Paired with unsubscribeFromEvents, which Cleanup calls. Each view model built in Init or
		/// addExistingEmployee is subscribed once.
		/// </summary>
		private void subscribeToEvents(EmployeeViewModel employeeVm)
		{
			((Entity)employeeVm.Employee).PropertyChanged += EmployeeUiShared.OnPropertyChanged;
		}

		private void unsubscribeFromEvents(EmployeeViewModel employeeVm)
		{
			((Entity)employeeVm.Employee).PropertyChanged -= EmployeeUiShared.OnPropertyChanged;
		}

		#region IProcessStepUiNew Members

		/// <summary>
		/// The process window hosts this control through the IProcessStepUiNew interface.
		/// </summary>
		public UserControl Control
		{
			get { return this; }
		}

		/// <summary>
		/// Each step sets StepMode, which recomputes the highlighted columns. It then shows the
		/// matching tab and scrolls the selected employee's row to the column that starts that
		/// step. Steps not listed here change nothing.
		/// </summary>
		public void SetStep(ProcessStep step)
		{
			//
			// CONTACT INFO
			//
			if (step == ProcessStepFlow.EmployeeInfoContactInfoStep)
			{
				this.StepMode = StepModes.ContactInfo;
				this.tabControl.SelectedItem = this.employeeEntryTab;

				// Scroll to employee selection, if any employee selected
				Object selected = this.leftGrid.SelectedItem;
				if (selected != null)
					this.leftGrid.ScrollIntoView(selected, this.ssnColumn);
			}
			//
			// COVERED INDIVIDUALS
			//
			else if (step == ProcessStepFlow.EmployeeInfoCoveredIndividualsStep)
			{
				this.StepMode = StepModes.CoveredIndividuals;
				this.tabControl.SelectedItem = this.coveredIndividualsTab;

				Object selected = this.leftGrid.SelectedItem;
				if (selected != null)
					this.leftGrid.ScrollIntoView(selected, this.coveredIndividualsColumn);
			}
			//
			// ELECTRONIC DELIVERY
			//
			else if (step == ProcessStepFlow.EmployeeInfoElectronicDeliveryStep)
			{
				this.StepMode = StepModes.ElectronicDelivery;
				this.tabControl.SelectedItem = this.employeeEntryTab;

				Object selected = this.leftGrid.SelectedItem;
				if (selected != null)
					this.leftGrid.ScrollIntoView(selected, this.emailAddressColumn);
			}
			//
			// COVERAGE
			//
			else if (step == ProcessStepFlow.EmployeeInfoCoverageStep)
			{
				// The previous mode is read before the setter runs, because the employee-share
				// check below applies only when moving to coverage from electronic delivery.
				StepModes oldStepMode = this.StepMode;
				this.StepMode = StepModes.Coverage;
				this.tabControl.SelectedItem = this.employeeEntryTab;

				if (oldStepMode == StepModes.ElectronicDelivery)
				{
					// For each employee and each of the thirteen prefixes, a share is flagged when
					// that period's offer code is in this list and a share is present. An AllYear
					// offer flags the employee if any of the thirteen share fields is filled; a
					// monthly offer flags only that month's share. For example, AllYearOffer "1A"
					// with MarEmpShare "50" records (employee, "AllYear"), and MarOffer "1H" with
					// MarEmpShare "10" records (employee, "Mar").
					List<String> validOfferOfCoverages = new List<String>() { "1A", "1F", "1G", "1H", "1I" };
					List<String> months = new List<String>() { "AllYear", "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec" };
					List<Tuple<AcaSupport.F1095C.Y2015.Employee, String>> badEmployeeShares = new List<Tuple<AcaSupport.F1095C.Y2015.Employee, string>>();

					// Offer of coverage code as a pre-condition for employee share clear logic
					foreach (EmployeeViewModel vm in this.WindowVm.Employees)
					{
						foreach (String monthPrefix in months)
						{
							Object offerOfCoverage = ((Entity)vm.Employee).Get(monthPrefix + "Offer");
							// A null offer, or one not in the list, does not match; the list holds
							// strings, which are compared by value.
							if (validOfferOfCoverages.Contains<Object>(offerOfCoverage))
							{
								if (monthPrefix == "AllYear")
								{
									bool hasAValue = false;
									foreach (String monthShares in months)
									{
										if (!String.IsNullOrEmpty(((Entity)vm.Employee).Get<String>(monthShares + "EmpShare", true)))
										{
											hasAValue = true;
											break;
										}
									}
									if (!hasAValue)
										continue;
								}
								else
								{
									if (String.IsNullOrEmpty(((Entity)vm.Employee).Get<String>(monthPrefix + "EmpShare", true)))
										continue;
								}
								badEmployeeShares.Add(new Tuple<AcaSupport.F1095C.Y2015.Employee, string>(((AcaSupport.F1095C.Y2015.Employee)vm.Employee), monthPrefix));
							}
						}
					}

					// On confirmation, an AllYear entry clears all thirteen share fields and a
					// month entry clears only that month's. Each affected employee is then
					// revalidated once, because Distinct removes employees recorded for several
					// periods.
					if (badEmployeeShares.Any())
					{
						EmployeeShareRejectionAlertWindow window = new EmployeeShareRejectionAlertWindow() { Owner = PreparerWindow.Instance };
						bool? showAgain = window.ShowDialog();
						if (showAgain.Value)
						{
							foreach (var tuple in badEmployeeShares)
							{
								if (tuple.Item2 == "AllYear")
								{
									foreach (String monthPrefix in months)
										((Entity)tuple.Item1).Set(monthPrefix + "EmpShare", "");
								}
								else
									((Entity)tuple.Item1).Set(tuple.Item2 + "EmpShare", "");
							}

							foreach(var employee in badEmployeeShares.Select(em => em.Item1).Distinct())
								ValidationManager.Instance.ValidateEmployeeData(this.WindowVm.CompanyVm.Company, employee);
						}
					}
				}

				// Runs on every entry to the coverage step, whether or not any share was cleared.
				EmployeeUiShared.ResetCoveredIndividuals(false);
			}
		}

		/// <summary>
		/// Employee data is validated before company data.
		/// </summary>
		public void Validate()
		{
			ValidationManager.Instance.ValidateAllEmployees(this.m_acaDoc.Company);  // also validates each employee's covered individuals
			ValidationManager.Instance.ValidateCompanyData(this.m_acaDoc.Company);
		}

		private void runEmployeeSyncretize(AcaSupport.Prototypes.Employee employee)
		{
			EntityDefManager.Instance.RunSyncretizeHandlers(employee);
		}

		/// <summary>
		/// Errors are matched to an employee view model by EntityId. SingleOrDefault throws if two
		/// view models share the id, and no match ends the method. An empty property name means the
		/// error is not tied to a field, so only the covered-individuals tab is shown.
		/// </summary>
		public void SetFocus(EntityValidationError error)
		{
			#region Translate the error info to a viewmodel reference

			EmployeeVm employee = this.WindowVm.Employees
				.Where(e => (e.Employee.EntityId == error.EntityId))
				.SingleOrDefault();

			if (employee == null)
				return;

			#endregion

			// Revert back to row-selection mode in employee grids, if not there already
			this.setToRowSelectionMode();

			// Select the row with the error
			this.WindowVm.SelectedEmployee = employee;

			if (error.PropertyName == "")
			{
				this.tabControl.SelectedItem = this.coveredIndividualsTab;
				return;
			}

			// Locate and focus on the invalid control
			FrameworkElement control = FindVisualChild.GetAllChildren(this)
				.OfType<FrameworkElement>()
				.Where(c =>
					{
						Object tag = c.Tag;
						if (tag == null)
							return false;

						// A control's Tag holds entries separated by ";", each made of parts
						// separated by "|", and a "PROP" entry names the property the control
						// edits. For example, Tag "PROP|Ssn" matches an error on "Ssn". The first
						// matching control found in the visual tree gets focus.
						String[] entries = tag.ToString().Split(";".ToCharArray());
						foreach (String entry in entries)
						{
							String[] parts = entry.Split("|".ToCharArray());
							if (parts.Length == 0)
								return false;

							if (parts[0] == "PROP")
							{
								if (parts[1] == error.PropertyName)
									return true;
							}
						}
						return false;
					})
				.FirstOrDefault();

			if (control != null)
				control.Focus();

			// Errors on the Employee entity go to the entry tab; errors on any other entity name
			// go to the covered-individuals tab.
			if (error.EntityName == "Employee")
				this.tabControl.SelectedItem = this.employeeEntryTab;
			else
				this.tabControl.SelectedItem = this.coveredIndividualsTab;
			
			// If the error is on a grid column, scroll to that column

			this.setFocusColumn(employee, error);
		}

		/// <summary>
		/// Scrolls the left grid when one of its bound columns has the error's property path, and
		/// otherwise checks the right grid. A property with no column in either grid leaves the
		/// scroll position alone.
		/// </summary>
		private void setFocusColumn(EmployeeVm employee, EntityValidationError error)
		{
			foreach (GridViewBoundColumnBase column in leftGrid.Columns.OfType<GridViewBoundColumnBase>())
			{
				if (RadGridViewUtility.GetColumnPath(column) == error.PropertyName)
				{
					this.leftGrid.ScrollIntoView(employee, column);
					return;
				}
			}

			foreach (GridViewBoundColumnBase column in rightGrid.Columns.OfType<GridViewBoundColumnBase>())
			{
				if (RadGridViewUtility.GetColumnPath(column) == error.PropertyName)
				{
					this.rightGrid.ScrollIntoView(employee, column);
					return;
				}
			}
		}

		#endregion

		#region Event Handlers

		private void AddCoveredIndividualLink_Click(object sender, RoutedEventArgs e)
		{
			this.AddCoveredIndividual();
		}

		/// <summary>
		/// Clearing the window's validation errors first means the company step opens without this
		/// step's error list.
		/// </summary>
		private void JumpToCompanyInfoLink_Click(object sender, RoutedEventArgs e)
		{
			this.WindowVm.ValidationErrors.Clear();
			PreparerWindow.Instance.Vm.CurrentStep = ProcessStepFlow.CompanyInfoStep;
		}

		private void AddCoveredIndividualMenuItem_Click(object sender, RoutedEventArgs e)
		{
			this.AddCoveredIndividual();
		}

		#endregion

		#region Employee Data

		// Caller = File menu new item
		public void AddEmployee()
		{
			// Adds a blank employee, then scrolls to it, opens the entry tab and focuses the SSN
			// box.
			this.finishAddEmployee(this.addEmployee());
		}

		// Caller = File menu open item
		public void AddExistingEmployee(AcaSupport.Prototypes.Employee employee)
		{
			// The cast requires the 2015 employee type; any other employee type throws
			// InvalidCastException before anything is added.
			this.finishAddEmployee(this.addExistingEmployee((AcaSupport.F1095C.Y2015.Employee)employee));
		}

		private void finishAddEmployee(EmployeeVm employeeVm)
		{
			this.leftGrid.ScrollIntoView(employeeVm);

			// So the user can dive right in, jump to the employee entry tab
			this.tabControl.SelectedItem = this.employeeEntryTab;

			// START IMPROVEMENT - Put focus on the Ssn textbox
			this.ssnTextbox.Focus();
			// END IMPROVEMENT
		}

		/// <summary>
		/// New employees go through addExistingEmployee, so a blank employee gets the same status,
		/// selection, syncretize and session bookkeeping as one opened from a file.
		/// </summary>
		private EmployeeVm addEmployee()
		{
			// The employee will need prefilled values - country code will help the list population to come up with the correct list
			AcaSupport.F1095C.Y2015.Employee employee = new AcaSupport.F1095C.Y2015.Employee();

			// Must be here so PendingChanges shows the default
			if (String.IsNullOrEmpty(employee.CountryCode))
				employee.CountryCode = "US";

			return this.addExistingEmployee(employee);
		}

		/// <summary>
		/// Steps run in this order: the change-tracking status is set before the company collection
		/// changes, and the company collection is updated before the view model exists. The view
		/// model is then subscribed, listed and selected before the syncretize handlers run and
		/// SessionEdits records the addition. CoveredIndividualOriginalCount is not set here,
		/// unlike in Init.
		/// </summary>
		private EmployeeVm addExistingEmployee(AcaSupport.F1095C.Y2015.Employee employee)
		{
			// Needs to be flagged for pending changes saying added item
			if (Entity.IsChangeTrackingEnabled)
				employee.AcdStatus = AcdStatus.PendingAdd;

			// Consolidate adding an employee, in particular setting the selecting of so the clone manager knows what to clone in undo
			this.WindowVm.CompanyVm.Company.Employees.Add(employee);    // Clone Manager must be subscribed to this event before adding the employee

			// Yup, EmployeeVm must be separate from employee model
			EmployeeVm employeeVm = new EmployeeVm()
			{
				Employee = employee,
				HighlightedProperties = new ObservableCollection<string>(),
				CoveredIndividualCount = employee.CoveredIndividuals.Count,
				ValidationErrors = employee.PropertyValidationErrors
			};
			this.subscribeToEvents(employeeVm);
			this.WindowVm.Employees.Add(employeeVm);

			// To support insertion, need to explicitly select the employee that has been inserted
			this.WindowVm.SelectedEmployee = employeeVm;

			this.runEmployeeSyncretize(employeeVm.Employee);
            SessionEdits.AddEmployee(employeeVm.Employee);

			return employeeVm;
		}

		public void AddCoveredIndividual()
		{
			this.addCoveredIndividual();
		}

		/// <summary>
		/// Needs a selected employee. The new individual is added to that employee's model, wrapped
		/// by EmployeeUiShared into a view model, listed and selected, and the employee's count
		/// goes up by one. The new individual is validated first, then the employee it was added
		/// to.
		/// </summary>
		private CoveredIndividualVm addCoveredIndividual()
		{
			AcaSupport.F1095C.Y2015.CoveredIndividual coveredIndividual = new AcaSupport.F1095C.Y2015.CoveredIndividual();

			if (Entity.IsChangeTrackingEnabled)
				coveredIndividual.AcdStatus = AcdStatus.PendingAdd;

			this.WindowVm.SelectedEmployee.Employee.CoveredIndividuals.Add(coveredIndividual);
			CoveredIndividualVm coveredIndividualVm = EmployeeUiShared.CreateCoveredIndividualVm(coveredIndividual);
			this.WindowVm.CoveredIndividuals.Add(coveredIndividualVm);

			// To support insertion, need to explicitly select the covered individual that has been inserted
			this.WindowVm.SelectedCoveredIndividual = coveredIndividualVm;

			this.WindowVm.SelectedEmployee.CoveredIndividualCount++;
			this.WindowVm.HasCoveredIndividuals = true;

			//
			// Trigger validation for the new covered individual
			//
			ValidationManager.Instance.ValidateCoveredIndividualData(this.WindowVm.CompanyVm.Company, this.WindowVm.SelectedEmployee.Employee, coveredIndividual);
			ValidationManager.Instance.ValidateEmployeeData(this.m_acaDoc.Company, this.WindowVm.SelectedEmployee.Employee);

			return coveredIndividualVm;
		}

		/// <summary>
		/// There are three paths. In correction mode, this method does not remove an employee that
		/// is not PendingAdd: if the dialog is confirmed, its thirteen share fields are blanked and
		/// AllYearOffer becomes "1H", and either way the method returns. With change tracking on
		/// and an employee that is not PendingAdd, the row is marked for removal and stays
		/// selected. Otherwise the employee is taken out of both lists and a neighbouring row is
		/// selected.
		/// </summary>
		public void RemoveSelectedEmployee()
		{
			if (this.WindowVm.SelectedEmployee == null)
				return;

			EmployeeVm removedEmployeeVm = this.WindowVm.SelectedEmployee;    // so save the employee that will be deleted

			if ((this.WindowVm.IsCorrectionMode) && (removedEmployeeVm.Entity.AcdStatus != AcdStatus.PendingAdd))
			{
				if (new RemoveEmployeeDeniedCorrections().ShowDialog(PreparerWindow.Instance).Value)
				{
					((AcaSupport.F1095C.Y2015.Employee)removedEmployeeVm.Entity).AllYearEmpShare = "";
					((AcaSupport.F1095C.Y2015.Employee)removedEmployeeVm.Entity).JanEmpShare = "";
					((AcaSupport.F1095C.Y2015.Employee)removedEmployeeVm.Entity).FebEmpShare = "";
					((AcaSupport.F1095C.Y2015.Employee)removedEmployeeVm.Entity).MarEmpShare = "";
					((AcaSupport.F1095C.Y2015.Employee)removedEmployeeVm.Entity).AprEmpShare = "";
					((AcaSupport.F1095C.Y2015.Employee)removedEmployeeVm.Entity).MayEmpShare = "";
					((AcaSupport.F1095C.Y2015.Employee)removedEmployeeVm.Entity).JunEmpShare = "";
					((AcaSupport.F1095C.Y2015.Employee)removedEmployeeVm.Entity).JulEmpShare = "";
					((AcaSupport.F1095C.Y2015.Employee)removedEmployeeVm.Entity).AugEmpShare = "";
					((AcaSupport.F1095C.Y2015.Employee)removedEmployeeVm.Entity).SepEmpShare = "";
					((AcaSupport.F1095C.Y2015.Employee)removedEmployeeVm.Entity).OctEmpShare = "";
					((AcaSupport.F1095C.Y2015.Employee)removedEmployeeVm.Entity).NovEmpShare = "";
					((AcaSupport.F1095C.Y2015.Employee)removedEmployeeVm.Entity).DecEmpShare = "";
					((AcaSupport.F1095C.Y2015.Employee)removedEmployeeVm.Entity).AllYearOffer = "1H";
				}
				return;
			}

			EmployeeVm nextSelectedEmployeeVm = null;

			// Will end edit mode if currently editing
			this.leftGrid.CancelEdit();
			this.rightGrid.CancelEdit();

			// The reset flag is raised so the tab and selection handlers ignore events raised
			// while the employee is marked for removal.
			if ((Entity.IsChangeTrackingEnabled) && (removedEmployeeVm.Employee.AcdStatus != AcdStatus.PendingAdd))
			{
				// Need to mark as PendingDelete so that the pending change window associated with file open/close (or other chosen feature) flags changes properly
				m_isResettingSelectedEmployee = true;
				EmployeeUiShared.RemoveEmployeeForCorrection(removedEmployeeVm.Employee);
				m_isResettingSelectedEmployee = false;
				nextSelectedEmployeeVm = removedEmployeeVm;
			}
			else
			{
				// The row that slides into the removed position becomes the next selection. For
				// example, with five employees and the last one removed, index 4 is no longer
				// below the remaining count of 4, so index 3 is selected. Removing the only
				// employee gives -1, and no new selection is made. The bound is checked against
				// the company list, which shrinks together with the window list here.
				int indexToRemove = this.WindowVm.Employees.IndexOf(removedEmployeeVm);

				// Verify the view model in fact exists in the observable collection.  Otherwise, this field will be set to -1
				this.WindowVm.Employees.Remove(removedEmployeeVm);

				ObservableCollection<AcaSupport.Prototypes.Employee> employees = this.WindowVm.CompanyVm.Company.Employees;

				employees.Remove(removedEmployeeVm.Employee);    // note: Clone Manager must be listening to the employees collection changed event so can properly delete the employee in DeleteSelected
				if (indexToRemove >= employees.Count)
					indexToRemove--;

				if (indexToRemove >= 0)
					nextSelectedEmployeeVm = this.WindowVm.Employees[indexToRemove];
				else
					nextSelectedEmployeeVm = null;
			}

			// Remove without regard so it will be removed even if there are no validation errors.
			AggregatedSummaryValidationErrors.Instance.RemoveAll(e => (e.EntityId == removedEmployeeVm.Entity.EntityId));

			SessionEdits.RemoveEmployee(removedEmployeeVm.Employee);

			// The covered-individuals grid is rebuilt before the next employee is selected.
			EmployeeUiShared.ResetCoveredIndividuals(false);
			if (nextSelectedEmployeeVm != null)
				this.WindowVm.SelectedEmployee = nextSelectedEmployeeVm;
		}

		/// <summary>
		/// Nothing happens without a selection, or when the selection is already Inactive or
		/// PendingDelete.
		/// </summary>
		public void RemoveSelectedCoveredIndividual()
		{
			if ((this.WindowVm.SelectedCoveredIndividual == null) || (this.WindowVm.SelectedCoveredIndividual.CoveredIndividual.AcdStatus == AcdStatus.Inactive) || (this.WindowVm.SelectedCoveredIndividual.CoveredIndividual.AcdStatus == AcdStatus.PendingDelete))
				return;

			CoveredIndividualVm removedCoveredIndividualVm = this.WindowVm.SelectedCoveredIndividual;    // so save the covered individual that will be deleted

			// Remove without regard so it will be removed even if there are no validation errors.
			AggregatedSummaryValidationErrors.Instance.RemoveAll(e => (e.EntityId == removedCoveredIndividualVm.Entity.EntityId));

			// Determine the correct selection after removing the selected covered individual	
			CoveredIndividualVm nextSelectedCoveredIndividual = null;

			// Will end edit mode if currently editing
			this.coveredIndividualsGrid.CancelEdit();

			// The position is measured among the rows still shown (neither Inactive nor
			// PendingDelete), and is -1 if the selection is not among them.
			List<CoveredIndividualVm> sortedCoveredIndividuals = this.WindowVm.CoveredIndividuals.Where(i => (i.CoveredIndividual.AcdStatus != AcdStatus.Inactive) && (i.CoveredIndividual.AcdStatus != AcdStatus.PendingDelete)).ToList();
			int indexToRemove = LinqExtensions.FindIndex(sortedCoveredIndividuals, (i => i == removedCoveredIndividualVm));


			// A tracked individual that is not PendingAdd is marked for removal and stays the
			// candidate selection. Otherwise it is removed from both the view-model list and the
			// employee's model, and the count and the HasCoveredIndividuals flag are updated to
			// match.
			if ((Entity.IsChangeTrackingEnabled) && (removedCoveredIndividualVm.CoveredIndividual.AcdStatus != AcdStatus.PendingAdd))
			{
				// Need to mark as PendingDelete so that the pending change window associated with file open/close (or other chosen feature) flags changes properly
				EmployeeUiShared.RemoveCoveredIndividualForCorrection(removedCoveredIndividualVm.CoveredIndividual);
				nextSelectedCoveredIndividual = removedCoveredIndividualVm;
			}
			else
			{
				this.WindowVm.SelectedCoveredIndividual = null;
				this.WindowVm.CoveredIndividuals.Remove(removedCoveredIndividualVm);
				((Employee)this.WindowVm.SelectedEmployee.Employee).CoveredIndividuals.Remove(removedCoveredIndividualVm.CoveredIndividual);
				this.WindowVm.SelectedEmployee.CoveredIndividualCount--;
				if (this.WindowVm.SelectedEmployee.CoveredIndividualCount == 0)
					this.WindowVm.HasCoveredIndividuals = false;

				if (indexToRemove < this.WindowVm.CoveredIndividuals.Count)
					nextSelectedCoveredIndividual = this.WindowVm.CoveredIndividuals[indexToRemove];
				else if (this.WindowVm.CoveredIndividuals.Count > 0)
					nextSelectedCoveredIndividual = this.WindowVm.CoveredIndividuals[this.WindowVm.CoveredIndividuals.Count - 1];
			}

			// Prefer a selection among the covered individuals that are still visible
			List<CoveredIndividualVm> visibleCoveredIndividuals = this.WindowVm.CoveredIndividuals.Where(i => (i.CoveredIndividual.AcdStatus != AcdStatus.Inactive) && (i.CoveredIndividual.AcdStatus != AcdStatus.PendingDelete)).ToList();
			// When any rows are still shown, this replaces the choice made above: it picks the row
			// now at the removed position among the shown rows, or the last shown row if the
			// removed one was last. For example, shown rows [A, B, C] with B removed leave [A, C]
			// and select C; with C removed, index 2 is not below 2, so B is selected.
			int visibleCount = visibleCoveredIndividuals.Count;
			if ((indexToRemove > -1) && (indexToRemove < visibleCount))
				nextSelectedCoveredIndividual = visibleCoveredIndividuals.ElementAt(indexToRemove);
			else if (visibleCount > 0)
				nextSelectedCoveredIndividual = visibleCoveredIndividuals.ElementAt(visibleCount - 1);
			
			//
			// Revalidate the remaining covered individuals
			//
			ValidationManager.Instance.ValidateAllCoveredIndividuals(this.m_acaDoc.Company, this.WindowVm.SelectedEmployee.Employee);

			// The selection is set only if the chosen view model is still listed. The grid is then
			// rebuilt with its scroll offsets kept, and it is told whether a row was chosen.
			if ((nextSelectedCoveredIndividual != null) && (this.WindowVm.CoveredIndividuals.IndexOf(nextSelectedCoveredIndividual) > -1))
				this.WindowVm.SelectedCoveredIndividual = nextSelectedCoveredIndividual;

			EmployeeUiShared.PerformActionWhilePreservingScrollViewerOffsets(this.coveredIndividualsGrid, () => { EmployeeUiShared.ResetCoveredIndividuals(nextSelectedCoveredIndividual != null); });
		}

		#endregion

		#region Grid Editing

		private bool hasLoaded = false;

		public enum StepModes
		{
			ContactInfo,
			CoveredIndividuals,
			ElectronicDelivery,
			Coverage
		}

		/// <summary>
		/// Setting the mode recomputes the highlights at once. Each mode maps to the ColumnCategory
		/// text that setHighlights compares against, and an undefined value throws.
		/// </summary>
		public StepModes StepMode
		{
			get { return this.m_stepMode; }
			set
			{
				this.m_stepMode = value;
				switch (value)
				{
					case StepModes.ContactInfo:
						this.setHighlights("CONTACTINFO");
						break;
					case StepModes.CoveredIndividuals:
						this.setHighlights("COVEREDINDIVIDUALS");
						break;
					case StepModes.ElectronicDelivery:
						this.setHighlights("ELECTRONICDELIVERY");
						break;
					case StepModes.Coverage:
						this.setHighlights("COVERAGE");
						break;
					default:
						throw new ArgumentOutOfRangeException("value");
				}
			}
		}

		private StepModes m_stepMode;

		/// <summary>
		/// Collects the last segment of each column binding path in both employee grids whose
		/// category equals the given one. It then replaces every employee view model's
		/// HighlightedProperties with that list.
		/// </summary>
		private void setHighlights(string columnCategory)
		{
			List<String> properties = new List<string>();

			Action<RadGridView> findProperties = new Action<RadGridView>(grid =>
			{
				foreach (GridViewColumn columnBase in grid.Columns)
				{
					String category = "";
					String path = "";

					if (columnBase is MyGridViewCheckBoxColumn)
					{
						MyGridViewCheckBoxColumn column = (MyGridViewCheckBoxColumn)columnBase;
						category = column.ColumnCategory;
						path = column.DataMemberBinding.Path.Path;
					}
					else if (columnBase is MyGridViewComboBoxColumn)
					{
						MyGridViewComboBoxColumn column = (MyGridViewComboBoxColumn)columnBase;
						category = column.ColumnCategory;
						path = column.DataMemberBinding.Path.Path;
					}
					else if (columnBase is MyGridViewDataColumn)
					{
						MyGridViewDataColumn column = (MyGridViewDataColumn)columnBase;
						category = column.ColumnCategory;
						path = column.DataMemberBinding.Path.Path;
					}
					else if (columnBase is MyGridViewDataColumn2)
					{
						MyGridViewDataColumn2 column = (MyGridViewDataColumn2)columnBase;
						category = column.ColumnCategory;
						path = column.DataMemberBinding.Path.Path;
					}
					else if (columnBase is SsnDataColumn)
					{
						SsnDataColumn column = (SsnDataColumn)columnBase;
						category = column.ColumnCategory;
						path = column.DataMemberBinding.Path.Path;
					}
					else if (columnBase is ZipCodeDataColumn)
					{
						ZipCodeDataColumn column = (ZipCodeDataColumn)columnBase;
						category = column.ColumnCategory;
						path = column.DataMemberBinding.Path.Path;
					}
					else if (columnBase is EmpShareDataColumn)
					{
						EmpShareDataColumn column = (EmpShareDataColumn)columnBase;
						category = column.ColumnCategory;
						path = column.DataMemberBinding.Path.Path;
					}

					// Only the column types tested above carry a category. Any other column keeps
					// category "" and is skipped, because no mode maps to an empty category.
					if (category != columnCategory)
						continue;

					// Is a relative path
					int dotIndex = path.LastIndexOf(".");
					// A path without a dot gives LastIndexOf -1 and keeps the whole path, so
					// "AllYearOffer" stays "AllYearOffer", and "Employee.AllYearOffer" also
					// becomes "AllYearOffer".
					properties.Add(path.Substring(dotIndex + 1));
				}
			});

			findProperties(this.leftGrid);
			findProperties(this.rightGrid);

			foreach (EmployeeVm vm in this.WindowVm.Employees)
			{
				vm.HighlightedProperties.Clear();
				foreach (String relativePath in properties)
					vm.HighlightedProperties.Add(relativePath);
			}
		}

		#endregion

		//
		// Employee/covered individuals tabs
		//
		void TabControl_TabChanged(object sender, SelectionChangedEventArgs e)
		{
			// Ignored while code is changing the selected employee.
			if (m_isResettingSelectedEmployee)
				return;

			// SelectionChanged is a routed event that bubbles up from inner selectors such as
			// combo boxes and grids, so events that do not carry TabItems are ignored. A real tab
			// change validates the selected employee, records whether the covered-individuals tab
			// is showing, and rebuilds that grid.
			if ((e.AddedItems.Count == 0) && (e.RemovedItems.Count == 0))
				return;

			if ((e.AddedItems.Count > 0) && (!(e.AddedItems[0] is TabItem)))
				return;

			if ((e.RemovedItems.Count > 0) && (!(e.RemovedItems[0] is TabItem)))
				return;

			// Do this in case clicking to the covered individuals tab with an incomplete entry
			// had no validation triggered by the tab click itself
			this.validateSelectedEmployee();

			// Leaving covered individual mode - return to employee entry mode
			this.WindowVm.IsCoveredIndividualsEditingAvailable = (this.tabControl.SelectedItem == this.coveredIndividualsTab);

			// Set the covered individuals to be the employee's covered individuals, or just the employee
			EmployeeUiShared.ResetCoveredIndividuals(false);
		}

		private void AddEmployeeButton_Click(object sender, RoutedEventArgs e)
		{
			this.AddEmployee();
		}
		private void RemoveEmployeeButton_Click(object sender, RoutedEventArgs e)
		{
			this.RemoveSelectedEmployee();
		}
		private void AddCoveredIndividualButton_Click(object sender, RoutedEventArgs e)
		{
			this.AddCoveredIndividual();
		}
		private void RemoveSelectedCoveredIndividualButton_Click(object sender, RoutedEventArgs e)
		{
			this.RemoveSelectedCoveredIndividual();
		}

		//
		// Employee grids
		//

		// Selected cell and selected employee - when the user navigates the employee grid, this event fires
		void employeeGrids_SelectedCellsChanged(object sender, GridViewSelectedCellsChangedEventArgs e)
		{
			// IMPORTANT!  This method should never handle the column header click event - the grids have independent column
			// header contexts (i.e. refer to the grid's current column index, not a specific column)
			if (EmployeeGridColumnManager.Selector.IsSelectingColumn)
				return;

			// Selection events raised by setToRowSelectionMode, or by code that is setting the
			// selected employee, are ignored.
			if (m_isResettingSelectionUnit)
				return;

			if (m_isResettingSelectedEmployee)
				return;

			Logger.Log(this.MyGuid);

			//
			// Here we have a column selection, so clear any selected columns, but don't reset selection unit back to cell --
			// it's still needed in copy/paste methods - the user might be copy a column, for example.
			//
			EmployeeGridColumnManager.Selector.SelectedColumns.Clear();
			// A cell selection ends any column selection. The grids' selection unit is left as it
			// is, because the copy and paste methods read it.
			this.WindowVm.IsColumnSelected = false;

			EmployeeViewModel addedEmployeeVm = null;
			EmployeeViewModel removedEmployeeVm = null;
			// The first removed cell gives the row being left, and the first added cell gives the
			// row being entered; either can be null.
			if ((e.RemovedCells.Count > 0) && (e.RemovedCells[0] != null))
				removedEmployeeVm = (EmployeeViewModel)e.RemovedCells[0].Item;
			if (e.AddedCells.Count > 0)
				addedEmployeeVm = (EmployeeViewModel)e.AddedCells[0].Item;

			// Validate any type of selection change
			if ((removedEmployeeVm != null) && (this.WindowVm.Employees.Contains(removedEmployeeVm)) && (addedEmployeeVm != removedEmployeeVm) && (removedEmployeeVm != m_previouslySelectedEmployee) && (removedEmployeeVm.Employee.AcdStatus != AcdStatus.Inactive))
			{
				// The row being left is syncretized only when it is still listed, differs from the
				// new row, is not the row left on the previous event, and is not Inactive.
				this.runEmployeeSyncretize(removedEmployeeVm.Employee);
			}

			// Recording the row means that if the same row is left on two consecutive events, it
			// is syncretized only on the first.
			m_previouslySelectedEmployee = removedEmployeeVm;

			m_isResettingSelectedEmployee = true;

			// When the grids had to be switched back to row selection, the selection is cleared
			// first, so the assignment that follows is a change even if the same employee is
			// selected again.
			if (!this.setToRowSelectionMode())
				this.WindowVm.SelectedEmployee = null;

			this.WindowVm.SelectedEmployee = addedEmployeeVm;

			//
			// Since the employee entry tab doesn't bind directly to the selected employee, the binding must be forced
			//
			this.employeeEntryTab.DataContext = null;  // force binding expressions to reevaluate
			this.employeeEntryTab.DataContext = this;  // force binding expressions to reevaluate

			m_isResettingSelectedEmployee = false;

			// Get the covered individuals grid in sync
			EmployeeUiShared.ResetCoveredIndividuals(false);

			// The edit menu state is re-evaluated for the new selection.
			EmployeeGridColumnManager.EvaluateEditMenus();
		}

		/// <summary>
		/// Sets the grids' selection unit and mode, if not already; returns true if they were already set
		/// </summary>
		/// <returns></returns>
		private bool setToRowSelectionMode()
		{
			// Target grid selection mode
			bool selectionModeConfigured = true;
			// The flag makes both SelectedCellsChanged handlers ignore the selection events that
			// switching the unit or mode raises. The method returns false if either employee grid
			// needed switching.
			if ((this.leftGrid.SelectionUnit != GridViewSelectionUnit.Mixed) || (this.leftGrid.SelectionMode != System.Windows.Controls.SelectionMode.Single))
			{
				m_isResettingSelectionUnit = true;
				this.leftGrid.SelectionUnit = GridViewSelectionUnit.Mixed;
				this.leftGrid.SelectionMode = System.Windows.Controls.SelectionMode.Single;
				m_isResettingSelectionUnit = false;
				selectionModeConfigured = false;
			}

			// Attached grid
			if ((this.rightGrid.SelectionUnit != GridViewSelectionUnit.Mixed) || (this.rightGrid.SelectionMode != System.Windows.Controls.SelectionMode.Single))
			{
				m_isResettingSelectionUnit = true;
				this.rightGrid.SelectionUnit = GridViewSelectionUnit.Mixed;
				this.rightGrid.SelectionMode = System.Windows.Controls.SelectionMode.Single;
				m_isResettingSelectionUnit = false;
				selectionModeConfigured = false;
			}

			return selectionModeConfigured;
		}

		// Employee grid
		private void leftGrid_BeginningEdit(object sender, GridViewBeginningEditRoutedEventArgs e)
		{
			this.setToRowSelectionMode();
			// Records which property is being edited, taken from the cell's binding path, for the
			// header display.
			this.setEditingProperty(e.Cell.DataColumn.DataMemberBinding.Path.Path);

			CoveredIndividualGridColumnManager.Selector.SelectedColumns.Clear();	// Only one column will be selected while editing in this grid;

			m_isLeftGridInEditMode = true;
		}

		private void setEditingProperty(String propertyName)
		{
			this.clearEditingProperty();

			// Set the property name for oversized column rotate header display
			int dotIndex = propertyName.LastIndexOf(".");
			// Only the last path segment is kept, so "Employee.Zip" becomes "Zip". The edited
			// property is held on the selected employee only, because every other employee is
			// cleared first.
			propertyName = propertyName.Substring(dotIndex + 1);
			if (this.WindowVm.SelectedEmployee != null)
				this.WindowVm.SelectedEmployee.EditingProperty = propertyName;
		}

		private void clearEditingProperty()
		{
			// The matching rows are copied with ToList before they are changed.
			this.WindowVm.Employees.Where(evm => (!String.IsNullOrEmpty(evm.EditingProperty))).ToList().ForEach(evm => evm.EditingProperty = "");
		}

		private bool m_isLeftGridInEditMode = false;

		private void leftGrid_CellEditEnded(object sender, GridViewCellEditEndedEventArgs e)
		{
			// Ending an edit clears the edited property on every employee.
			this.clearEditingProperty();
			m_isLeftGridInEditMode = false;
		}

		// Attached employee grid
		private void rightGrid_BeginningEdit(object sender, GridViewBeginningEditRoutedEventArgs e)
		{
			// Can switch from any grid, but need to ensure that we are using the correct selection mode
			this.setToRowSelectionMode();
			// Does the same as the left grid's handler, except that it does not set
			// m_isLeftGridInEditMode.
			this.setEditingProperty(e.Cell.DataColumn.DataMemberBinding.Path.Path);

			CoveredIndividualGridColumnManager.Selector.SelectedColumns.Clear();	// Only one column will be selected while editing in this grid;

		}

		private void rightGrid_CellEditEnded(object sender, GridViewCellEditEndedEventArgs e)
		{
			this.clearEditingProperty();
		}

		private void sort(string propertyName, Dictionary<String, bool> sortDirections)
		{
			bool isAscending = true;
			// Each property remembers its last direction and flips it, so the first sort of a
			// column is ascending, the next descending, and so on.
			if (m_employeeSortDirections.ContainsKey(propertyName))
				isAscending = !m_employeeSortDirections[propertyName];

			m_employeeSortDirections[propertyName] = isAscending;

			List<EmployeeViewModel> sortedView = this.WindowVm.Employees.ToList();
			sortedView.Sort((x, y) =>
				{
					// The two count columns are compared as numbers. Every other property is read
					// as a string and compared with String.Compare, which orders a null first.
					if (propertyName == "CoveredIndividualCount")
						return (isAscending ? x.CoveredIndividualCount.CompareTo(y.CoveredIndividualCount) : -x.CoveredIndividualCount.CompareTo(y.CoveredIndividualCount));
					else if (propertyName == "CoveredIndividualVisibleCount")
						return (isAscending ? x.CoveredIndividualVisibleCount.CompareTo(y.CoveredIndividualVisibleCount) : -x.CoveredIndividualVisibleCount.CompareTo(y.CoveredIndividualVisibleCount));

					String xx = x.Entity.Get<String>(propertyName, true);
					String yy = y.Entity.Get<String>(propertyName, true);

					if (isAscending)
						return String.Compare(xx, yy);
					else
						return -String.Compare(xx, yy);
				});

			// The sorted order is written back by clearing and refilling both WindowVm.Employees
			// and the company's Employees, so the company data keeps the displayed order.
			// List.Sort is not stable, so rows with equal keys may change order.
			this.WindowVm.Employees.Clear();
			foreach (EmployeeViewModel employeeVm in sortedView)
				this.WindowVm.Employees.Add(employeeVm);

			// Apply the sort to the complete list
			AcaSupport.Prototypes.Company company = this.WindowVm.CompanyVm.Company;
			company.Employees.Clear();
			foreach (EmployeeViewModel employeeVm in sortedView)
				company.Employees.Add(employeeVm.Employee);

			// Selected item is not lost through this way of applying the sort
		}

		#region Employee Context Menus

		//
		// Selected column operations
		//
		private void EmployeeHeader_Click(object sender, MouseButtonEventArgs e)  // Column header left-button up - copy on click
		{
			// A column header click is passed to the manager as the header cell that holds the
			// clicked label.
			EmployeeGridColumnManager.OnColumnHeaderClick(((Label)sender).Parent as GridViewHeaderCell);
		}

		private void EmployeeColumnCut_Click(object sender, RoutedEventArgs e)
		{
			this.employeeColumnCut();
		}

		/// <summary>
		/// Copies the column first, then blanks that column on every row that is not Inactive and
		/// revalidates each changed employee. Needs a selected column.
		/// </summary>
		private void employeeColumnCut()
		{
			this.employeeColumnCopy();

			string columnPath = RadGridViewUtility.GetColumnPath(EmployeeGridColumnManager.Selector.SelectedColumns[0]);
			foreach (EmployeeViewModel employeeVm in ((RadGridView)EmployeeGridColumnManager.Selector.SelectedColumns[0].DataControl).Items)    // all items, show
			{
				if (employeeVm.Entity.AcdStatus != AcdStatus.Inactive)
				{
					EmployeeUiShared.SetEmployeeProperty(employeeVm, columnPath, "");
					ValidationManager.Instance.ValidateEmployeeData(this.m_acaDoc.Company, employeeVm.Employee);
				}
			}
		}

		/// <summary>
		/// One line is written per grid item that is not Inactive, in display order, as paste
		/// skips Inactive rows. AppendLine also ends the text with a newline.
		/// </summary>
		private void employeeColumnCopy()
		{
			string columnPath = RadGridViewUtility.GetColumnPath(EmployeeGridColumnManager.Selector.SelectedColumns[0]);
			RadGridView rgv = (RadGridView)EmployeeGridColumnManager.Selector.SelectedColumns[0].DataControl;
			StringBuilder sb = new StringBuilder();
			foreach (EmployeeViewModel employeeVm in rgv.Items)    // all items, show
				if (employeeVm.Entity.AcdStatus != AcdStatus.Inactive)
					sb.AppendLine((employeeVm.Entity.Get(columnPath) ?? "").ToString());

			Clipboard.SetDataObject(sb.ToString());
		}

		private void EmployeeColumnCopy_Click(object sender, RoutedEventArgs e)
		{
			this.employeeColumnCopy();
		}

		private void EmployeeColumnPaste_Click(object sender, RoutedEventArgs e)
		{
			this.employeeColumnPaste();
		}

		private void employeeColumnPaste()
		{
			string columnPath = RadGridViewUtility.GetColumnPath(EmployeeGridColumnManager.Selector.SelectedColumns[0]);
			RadGridView rgv = (RadGridView)EmployeeGridColumnManager.Selector.SelectedColumns[0].DataControl;

			// The text is split on line feeds after carriage returns are removed. Text from
			// employeeColumnCopy ends with a newline, so "a\r\nb\r\n" gives ["a", "b", ""]: the
			// first two rows shown get "a" and "b", a third row would get "", and rows past the
			// end of the list get "" as well.
			List<String> clipboardLines = Clipboard.GetText().Replace("\r", "").Split("\n".ToCharArray()).ToList();

			// An empty clipboard will do nothing
			if (clipboardLines.Count == 0)
				return;

			// Inactive rows are skipped without using up a line, which keeps the lines aligned
			// with the rows employeeColumnCopy wrote.
			int counter = 0;
			foreach (EmployeeViewModel employeeVm in rgv.Items)
			{
				if (employeeVm.Entity.AcdStatus != AcdStatus.Inactive)
				{
					if (counter >= clipboardLines.Count)
						EmployeeUiShared.SetEmployeeProperty(employeeVm, columnPath, "");
					else
						EmployeeUiShared.SetEmployeeProperty(employeeVm, columnPath, clipboardLines[counter++]);

					// Run the syncretize handlers on each pasted-to row
					EntityDefManager.Instance.RunSyncretizeHandlers(employeeVm.Employee);
					ValidationManager.Instance.ValidateEmployeeData(this.m_acaDoc.Company, employeeVm.Employee);
				}
			}
		}

		private void EmployeeColumnFind_Click(object sender, RoutedEventArgs e)
		{
			this.columnFind();
		}

		/// <summary>
		/// Opens a modeless find dialog whose callbacks are findText and replaceText.
		/// columnFindAndReplace passes true as the first argument where this method passes false.
		/// </summary>
		private void columnFind()
		{
			if (m_findDialog != null)
				return;

			FindDialog dlg = new FindDialog() { Owner = PreparerWindow.Instance };
			dlg.Closed += (s, e2) => { dlg = null; };
			dlg.Show(false, this.findText, this.replaceText);
		}

		private void replaceText(string findText, string replaceText, bool matchCase, bool matchEntireCellContents, bool isReplaceAllSelected)
		{
			// Null texts are treated as empty.
			findText = findText ?? "";
			replaceText = replaceText ?? "";

			//
			// Replace All
			//
			if (isReplaceAllSelected)
			{
				// User may have selected the full row (i.e. no column selected) - that's OK
				if (EmployeeGridColumnManager.Selector.SelectedColumns.Count == 0)
					return;

				// Procedure is to read the full list and find then replace
				m_lastSearchColumn = EmployeeGridColumnManager.Selector.SelectedColumns[0];
				// Replace All takes the search column from the current column selection. It
				// rewrites the value of every employee that is not Inactive, in the window list's
				// order, without revalidating.
				String propertyPath = RadGridViewUtility.GetColumnPath(m_lastSearchColumn);

				foreach (EmployeeViewModel vm in this.WindowVm.Employees)
				{
					if (vm.Entity.AcdStatus == AcdStatus.Inactive)
						continue;
					String value = vm.Entity.Get<String>(propertyPath, true);
					EmployeeUiShared.SetEmployeeProperty(vm, propertyPath, executeReplace(value, findText, replaceText, matchCase, matchEntireCellContents));
				}
			}
			//
			// Replace
			//
			else
			{
				// The user may have closed the search column
				if (m_lastSearchColumn == null)
					return;

				// The user may have closed the search entity
				if (m_lastFoundEntity == null)
					return;

				// A single replace acts on the cell last found by findText, in the column last
				// searched.
				String propertyPath = RadGridViewUtility.GetColumnPath(m_lastSearchColumn);
				String value = m_lastFoundEntity.Get<String>(propertyPath, true);

				EmployeeUiShared.SetEmployeeProperty(EmployeeUiShared.GetEmployeeVm((Employee)m_lastFoundEntity), propertyPath, executeReplace(value, findText, replaceText, matchCase, matchEntireCellContents));
			}
		}

		/// <summary>
		/// Whole-cell mode swaps the entire value when it equals the search text, compared
		/// ordinally or ignoring case in the current culture. Part mode returns null values
		/// unchanged. When case matters it uses String.Replace, which throws on empty search text,
		/// hence the length check; otherwise it uses a case-insensitive Regex with the search text
		/// escaped and each "$" doubled so the replacement is inserted literally. For example,
		/// value "Fee $5", find "$5" and replace "$10" give pattern "\$5", replacement "$$10" and
		/// result "Fee $10".
		/// </summary>
		private String executeReplace(String value, String findText, String replaceText, bool matchCase, bool matchEntireCellContents)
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

				if (matchCase)
					return findText.Length > 0 ? value.Replace(findText, replaceText) : value;
				else
					return Regex.Replace(value, Regex.Escape(findText), replaceText.Replace("$", "$$"), RegexOptions.IgnoreCase);
			}
		}

		/// <summary>
		/// Selecting a column restarts the search in it from the top; otherwise the search
		/// continues after the last match.
		/// </summary>
		private void findText(string findText, bool matchCase, bool matchEntireCellContents)
		{
			// Look in a newly selected column, if a column has been selected
			if (EmployeeGridColumnManager.Selector.SelectedColumns.Count > 0)
			{
				m_lastSearchColumn = EmployeeGridColumnManager.Selector.SelectedColumns[0];
				m_lastFoundEntity = null;
			}

			if (m_lastSearchColumn == null)
				return;

			int startIndex = -1;
			String propertyName = RadGridViewUtility.GetColumnPath(m_lastSearchColumn);
			if (m_lastFoundEntity != null)
			{
				EmployeeViewModel lastEmployeeVm = this.WindowVm.Employees.Where(vm => (vm.Entity == m_lastFoundEntity)).SingleOrDefault();
				startIndex = this.WindowVm.Employees.IndexOf(lastEmployeeVm);
			}

			// The search starts after the last match and wraps around, ending on the last match
			// itself, so a single match is found again. For example, with five employees and the
			// last match at index 3 the order is 4, 0, 1, 2, 3; a match at index 4 wraps to 0, 1,
			// 2, 3, 4; no previous match, or one no longer listed, starts at 0.
			startIndex++;
			if (startIndex >= this.WindowVm.Employees.Count)
				startIndex = 0;

			List<int> currentBatch = Enumerable.Range(startIndex, this.WindowVm.Employees.Count - startIndex).ToList();
			if (startIndex > 0)
				currentBatch.AddRange(Enumerable.Range(0, startIndex));

			foreach (int index in currentBatch)
			{
				EmployeeViewModel employeeVm = this.WindowVm.Employees[index];
				String value = employeeVm.Entity.Get<string>(propertyName, true);
				// A match becomes the selected employee, and its cell in the search column opens
				// for editing. Inactive rows are searched like any other.
				if (this.getIsSearchMatch(value, findText, matchCase, matchEntireCellContents))
				{
					m_lastFoundEntity = employeeVm.Entity;
					this.setSelectedEmployee(employeeVm);
					RadGridView grid = (RadGridView)m_lastSearchColumn.DataControl;
					grid.CurrentCellInfo = new GridViewCellInfo(employeeVm, m_lastSearchColumn);
					grid.BeginEdit();
					return;		// found
				}
			}
		}

		/// <summary>
		/// Whole-cell matching compares the entire value, ordinally or ignoring case in the current
		/// culture. Part matching looks for the text inside the value, lowering both sides in the
		/// current culture when case does not matter, and a null value does not match. For example,
		/// "Smith" with "MIT" matches only when case is ignored.
		/// </summary>
		private Boolean getIsSearchMatch(String value, String text, bool matchCase, bool matchEntireCellContents)
		{
			if (matchEntireCellContents)
			{
				if (matchCase)
					return (text == value);
				else
					return String.Equals(text, value, StringComparison.CurrentCultureIgnoreCase);
			}
			else
			{
				if (matchCase)
					return value != null && value.Contains(text);
				else
					return value != null && value.ToLower().Contains(text.ToLower());
			}
		}

		private void EmployeeColumnSort_Click(object sender, RoutedEventArgs e)
		{
			this.employeeColumnSort();
		}

		/// <summary>
		/// Sorts by the first selected employee column.
		/// </summary>
		private void employeeColumnSort()
		{
			string columnPath = RadGridViewUtility.GetColumnPath(EmployeeGridColumnManager.Selector.SelectedColumns[0]);
			this.sort(columnPath, m_employeeSortDirections);
		}

		// Import text file
		private void EmployeeColumnImportCsvFile_Click(object sender, RoutedEventArgs e)
		{
			this.columnImportCsvFile();
		}

		/// <summary>
		/// Each line is split on commas. A line with at least two fields gives an SSN in the first
		/// field and the new value in the second; fields after the second are ignored, and no
		/// quoting is recognised. Reading and matching finish before any value is written.
		/// </summary>
		private void columnImportCsvFile()
		{
			OpenFileDialog dlg = new OpenFileDialog() { Filter = "All Files|*.*", Title = "Select Import File" };
			bool? showIt = dlg.ShowDialog(PreparerWindow.Instance);
			if ((!showIt.HasValue) || (!showIt.Value))
				return;

			try
			{
				String[] allLines = File.ReadAllLines(dlg.FileName);
				String columnPath = RadGridViewUtility.GetColumnPath(EmployeeGridColumnManager.Selector.SelectedColumns[0]);

				Dictionary<EmployeeVm, String> importMap = new Dictionary<EmployeeVm, string>();
				Dictionary<String, String> failureList = new Dictionary<string, string>();

				bool isFirstEmployee = true;
				foreach (var lineEnding in allLines)
				{
					String[] tokens = lineEnding.Split(",".ToCharArray());
					if (tokens.Length >= 2)
					{
						String ssn = tokens[0].Replace("-", "");
						// SSNs are compared with dashes removed, so "123-45-6789" matches
						// "123456789". If two employees share an SSN, SingleOrDefault throws and
						// the outer catch shows the error and drops the whole import before
						// anything is applied.
						EmployeeVm importEmployee = this.WindowVm.Employees.Where(vm => (((Employee)vm.Employee).Ssn != null && ((Employee)vm.Employee).Ssn.Replace("-", "") == ssn)).SingleOrDefault();
						if (importEmployee == null)
						{
							// Lines before the first matching employee (e.g. a header line) are not reported
							if (!isFirstEmployee)
								failureList[ssn] = tokens[1];
						}
						else
						{
							// A later line for the same employee replaces an earlier one, and an
							// unmatched SSN listed twice keeps its last value.
							importMap[importEmployee] = (String)ValueCoercion.Coerce(tokens[1], typeof(string));
							isFirstEmployee = false;
						}
					}
				}

				// Unmatched lines are listed for the user, and the import stops if the window
				// returns false.
				if (failureList.Count > 0)
				{
					if (!new ImportCsvFileErrorsWindow() { Owner = PreparerWindow.Instance }.ShowDialog(failureList))
						return;
				}

				// Each imported value is set, syncretized and validated in the same way as a
				// column paste.
				foreach (KeyValuePair<EmployeeVm, String> importEntry in importMap)
				{
					EmployeeUiShared.SetEmployeeProperty(importEntry.Key, columnPath, importEntry.Value);

					// Run the syncretize handlers on each pasted-to row
					EntityDefManager.Instance.RunSyncretizeHandlers(importEntry.Key.Employee);
					ValidationManager.Instance.ValidateEmployeeData(this.WindowVm.CompanyVm.Company, importEntry.Key.Employee);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "Import File", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// A sender other than a Label cancels the menu; otherwise the column manager decides
		/// whether it opens.
		/// </summary>
		private void EmployeeColumnContextMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			Label label = sender as Label;
			if (label == null)
			{
				e.Handled = true;
				return;
			}

			if (!EmployeeGridColumnManager.OnContextMenuOpening(label.Parent as GridViewHeaderCell, label.ContextMenu, label.Content.ToString()))
				e.Handled = true;
		}

		private void EmployeeColumnFindAndReplace_Click(object sender, RoutedEventArgs e)
		{
			this.columnFindAndReplace();
		}

		private void columnFindAndReplace()
		{
			if (m_findDialog != null)
				return;

			FindDialog dlg = new FindDialog() { Owner = PreparerWindow.Instance };
			dlg.Closed += (s, e2) => { dlg = null; };
			dlg.Show(true, this.findText, this.replaceText);
		}

		#endregion

		#region Control Key

		/// <summary>
		/// Shortcuts are ignored unless focus is on a grid cell itself (the exact type, not a
		/// subclass) or a column is selected in either manager. In that case C, V and X go to Copy,
		/// Paste and Cut.
		/// </summary>
		public void HandleControlKey(Key key)
		{
			if (Keyboard.FocusedElement.GetType() != typeof(GridViewCell))
			{
				if (EmployeeGridColumnManager.Selector.SelectedColumns.Count == 0)
				{
					if (CoveredIndividualGridColumnManager.Selector.SelectedColumns.Count == 0)
						return;
				}
			}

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

		// Selection operations
		private void EmployeeRowCut_Click(object sender, RoutedEventArgs e)
		{
			this.employeeRowCut();
		}

		/// <summary>
		/// Copies the selected employee's row first, then removes all of its covered individuals
		/// and clears its data. Inactive employees are left as they are.
		/// </summary>
		private void employeeRowCut()
		{
			Employee employee = (Employee)((EmployeeVm)this.leftGrid.SelectedItem).Employee;
			if (employee == null)
				return;

			if (employee.AcdStatus == AcdStatus.Inactive)
				return;

			this.employeeRowCopy();

			// Identify the employee's covered individuals (not including the employee) and remove them
			employee.CoveredIndividuals.Clear();

			// Clear the employee data
			employee.ClearData();
		}

		private void EmployeeRowCopy_Click(object sender, RoutedEventArgs e)
		{
			this.employeeRowCopy();
		}

		/// <summary>
		/// Builds one tab-separated line from the selected employee: the left grid's columns after
		/// the first, then every right-grid column, with each value followed by a tab and null
		/// written as empty. For example, left columns SSN, A and B plus a right column C give
		/// "A\tB\tC\t" with those columns' values.
		/// </summary>
		private void employeeRowCopy()
		{
			Entity entity = ((EmployeeVm)this.leftGrid.SelectedItem).Entity;
			if (entity == null)
				return;

			StringBuilder sb = new StringBuilder();

			bool isFirst = false;
			foreach (GridViewColumn column in this.leftGrid.Columns)
			{
				// Skip the first column - it contains the SSN, which is expected to stay the same in a paste
				if (!isFirst)
				{
					isFirst = true;
					continue;
				}

				String colPath = RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)column);
				Object value = entity.Get(colPath);
				if (value == null)
					value = "";
				sb.Append(value);
				sb.Append("\t");
			}

			// If there are additional columns on the right grid, add them to the copy
			foreach (GridViewColumn column in this.rightGrid.Columns)
			{
				String colPath = RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)column);
				Object value = entity.Get(colPath);
				if (value == null)
					value = "";
				sb.Append(value);
				sb.Append("\t");
			}

			Clipboard.SetDataObject(sb.ToString()); // put the line on the clipboard
		}

		private void EmployeeRowPaste_Click(object sender, RoutedEventArgs e)
		{
			this.employeeRowPaste();
		}

		private void employeeRowPaste()
		{
			EmployeeVm empVm = (EmployeeVm)this.leftGrid.SelectedItem;
			if (empVm == null)
				return;

			if (empVm.Entity.AcdStatus == AcdStatus.Inactive)
				return;

			// The clipboard is split on tabs, in the same column order that employeeRowCopy
			// writes. "A\tB\tC\t" gives ["A", "B", "C", ""], and with three columns the trailing
			// empty value is not used. With fewer values, pasting stops at the last one and later
			// columns keep their data. Line breaks are not split out.
			List<String> values = Clipboard.GetText().Split("\t".ToCharArray()).ToList();

			// An empty clipboard will do nothing
			if (values.Count == 0)
				return;

			// index counts values used, not columns, and the left grid's first column takes no
			// value.
			int index = 0;
			bool isFirst = false;
			foreach (GridViewColumn column in this.leftGrid.Columns)
			{
				if (!isFirst)
				{
					isFirst = true;
					continue;
				}

				// If the clipboard has fewer values than columns, stop when the values run out
				if (index >= values.Count)
					break;

				String colPath = RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)column);
				EmployeeUiShared.SetEmployeeProperty(empVm, colPath, values[index++]);
			}

			// If there are additional columns on the right grid, paste those additional columns too
			foreach (GridViewColumn column in this.rightGrid.Columns)
			{
				if (index >= values.Count)
					return;

				String colPath = RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)column);
				EmployeeUiShared.SetEmployeeProperty(empVm, colPath, values[index++]);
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

		#region Keypress Management

		/// <summary>
		/// Cut, Copy and Paste each pick their target in the same order: a selected employee
		/// column, then a selected covered-individual column, then selected covered-individual
		/// rows.
		/// </summary>
		public void Cut()
		{
			if (EmployeeGridColumnManager.Selector.SelectedColumns.Count > 0)
				this.employeeColumnCut();
			else if (CoveredIndividualGridColumnManager.Selector.SelectedColumns.Count > 0)
				this.coveredIndividualColumnCut();
			else if (this.coveredIndividualsGrid.SelectedItems.Count > 0)
				this.coveredIndividualRowCut();
		}
		public void Copy()
		{
			if (EmployeeGridColumnManager.Selector.SelectedColumns.Count > 0)
				this.employeeColumnCopy();
			else if (CoveredIndividualGridColumnManager.Selector.SelectedColumns.Count > 0)
				this.coveredIndividualColumnCopy();
			else if (this.coveredIndividualsGrid.SelectedItems.Count > 0)
				this.coveredIndividualRowCopy();
		}
		public void Paste()
		{
			if (EmployeeGridColumnManager.Selector.SelectedColumns.Count > 0)
				this.employeeColumnPaste();
			else if (CoveredIndividualGridColumnManager.Selector.SelectedColumns.Count > 0)
				this.coveredIndividualColumnPaste();
			else if (this.coveredIndividualsGrid.SelectedItems.Count > 0)
				this.coveredIndividualRowPaste();
		}

		public void Find()
		{
			// Find, find-and-replace and sort act only when an employee column is selected.
			if (EmployeeGridColumnManager.Selector.SelectedColumns.Count > 0)
				this.columnFind();
		}

		public void FindAndReplace()
		{
			if (EmployeeGridColumnManager.Selector.SelectedColumns.Count > 0)
				this.columnFindAndReplace();
		}

		public void Sort()
		{
			if (EmployeeGridColumnManager.Selector.SelectedColumns.Count > 0)
				this.employeeColumnSort();
		}

		public void ImportCsvFile()
		{
			this.columnImportCsvFile();
		}

		#endregion

		private void EmployeeRowContextMenu_Opened(object sender, RoutedEventArgs e)
		{
			ContextMenu contextMenu = ((ContextMenu)sender);
			// The row is found from the row-number cell the menu opened on, and it becomes the
			// selected employee. In correction mode the "Remove Multiple" item is disabled; the
			// lookup assumes exactly one item with that header.
			EmployeeVm dataContext = (EmployeeVm)((GridViewCell)((RowNumberPresenter)contextMenu.PlacementTarget).Parent).ParentRow.Item;

			this.setSelectedEmployee(dataContext);
			
			// Disable the menu selection option that removes multiple rows
			if (this.WindowVm.IsCorrectionMode)
				contextMenu.Items.OfType<MenuItem>().Where(m => (m.Header.ToString().StartsWith("Remove Multiple"))).SingleOrDefault().IsEnabled = false;
		}

		#endregion

		#region Covered Individual Context Menus
		private void CoveredIndividualColumnCopy_Click(object sender, RoutedEventArgs e)
		{
			this.coveredIndividualColumnCopy();
		}

		/// <summary>
		/// Skips disabled cells and Inactive rows, the same filter the column paste uses, so a copy
		/// and paste within one grid line up row for row.
		/// </summary>
		private void coveredIndividualColumnCopy()
		{
			String columnPath = RadGridViewUtility.GetColumnPath(CoveredIndividualGridColumnManager.Selector.SelectedColumns[0]);
			RadGridView rgv = (RadGridView)CoveredIndividualGridColumnManager.Selector.SelectedColumns[0].DataControl;
			StringBuilder sb = new StringBuilder();
			foreach (CoveredIndividualVm coveredIndividualVm in rgv.Items)    // only the items paste fills
			{
				if ((coveredIndividualVm.Entity.GetIsDisabledField(columnPath)) || (coveredIndividualVm.Entity.AcdStatus == AcdStatus.Inactive))
					continue;
				sb.AppendLine((coveredIndividualVm.Entity.Get(columnPath) ?? "").ToString());
			}

			Clipboard.SetDataObject(sb.ToString());
		}

		private void CoveredIndividualColumnPaste_Click(object sender, RoutedEventArgs e)
		{
			this.coveredIndividualColumnPaste();
		}

		private void coveredIndividualColumnPaste()
		{
			String columnPath = RadGridViewUtility.GetColumnPath(CoveredIndividualGridColumnManager.Selector.SelectedColumns[0]);
			RadGridView rgv = (RadGridView)CoveredIndividualGridColumnManager.Selector.SelectedColumns[0].DataControl;

			// The paste is refused when there are fewer lines than editable cells. Text copied
			// from three cells, "a\nb\nc\n", splits into four lines and passes; "a\nb" gives two
			// lines and is refused.
			List<String> clipboardLines = Clipboard.GetText().Replace("\r", "").Split("\n".ToCharArray()).ToList();

			// An empty clipboard will do nothing
			if (clipboardLines.Count == 0)
				return;

			// Clipboard must hold at least as many lines as there are editable cells in the column
			if (clipboardLines.Count < rgv.Items.OfType<CoveredIndividualVm>().Where(ci => (!ci.Entity.GetIsDisabledField(columnPath)) && (ci.Entity.AcdStatus != AcdStatus.Inactive)).Count())
			{
				MessageBox.Show("The clipboard contains fewer items than the grid.  Unable to paste.", "Paste Clipboard", MessageBoxButton.OK, MessageBoxImage.Hand);
				return;
			}

			int counter = 0;
			foreach (CoveredIndividualVm coveredIndividualVm in rgv.Items)
			{
				if ((coveredIndividualVm.Entity.GetIsDisabledField(columnPath)) || (coveredIndividualVm.Entity.AcdStatus == AcdStatus.Inactive))
					continue;

				// Values are set directly on the entity. Each row pasted into is syncretized and
				// validated, and then the employee is validated once.
				coveredIndividualVm.Entity.Set(columnPath, clipboardLines[counter++]);

				//
				// Run the syncretize handlers on each pasted-in row
				//
				EntityDefManager.Instance.RunSyncretizeHandlers(coveredIndividualVm.CoveredIndividual);
				ValidationManager.Instance.ValidateCoveredIndividualData(this.WindowVm.CompanyVm.Company, this.WindowVm.SelectedEmployee.Employee, coveredIndividualVm.CoveredIndividual);
			}

			ValidationManager.Instance.ValidateEmployeeData(this.m_acaDoc.Company, this.WindowVm.SelectedEmployee.Employee);
			EmployeeUiShared.ResetSelectedEmployeeHasCoveredIndividualErrors();
		}
		
		private void CoveredIndividualRowCut_Click(object sender, RoutedEventArgs e)
		{
			this.coveredIndividualRowCut();
		}

		/// <summary>
		/// After copying, every enabled column other than the first is blanked on each selected row
		/// that is not Inactive.
		/// </summary>
		private void coveredIndividualRowCut()
		{
			if (this.coveredIndividualsGrid.SelectedItems.Count == 0)
				return;

			this.coveredIndividualRowCopy();

			foreach (CoveredIndividualVm coveredIndividualVm in this.coveredIndividualsGrid.SelectedItems)
			{
				if (coveredIndividualVm.Entity.AcdStatus != AcdStatus.Inactive)
				{
					bool isFirst = false;
					foreach (GridViewColumn column in this.coveredIndividualsGrid.Columns)
					{
						// Skip the first (SSN) column - it will never be empty, and must stay the same through a paste
						if (!isFirst)
						{
							isFirst = true;
							continue;
						}

						String colPath = RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)column);

						if (!coveredIndividualVm.Entity.GetIsDisabledField(colPath))
							coveredIndividualVm.Entity.Set(colPath, "");
					}
				}
			}
		}

		private void CoveredIndividualRowCopy_Click(object sender, RoutedEventArgs e)
		{
			this.coveredIndividualRowCopy();
		}

		/// <summary>
		/// Rows follow the grid's order, not the order they were selected in. Each row becomes a
		/// line of the columns after the first, with every value followed by a tab and the line
		/// ended by "\n".
		/// </summary>
		private void coveredIndividualRowCopy()
		{
			StringBuilder sb = new StringBuilder();

			foreach (CoveredIndividualVm coveredIndividualVm in this.coveredIndividualsGrid.Items)
			{
				if (!this.coveredIndividualsGrid.SelectedItems.Contains(coveredIndividualVm))
					continue;

				bool isFirst = false;
				foreach (GridViewColumn column in this.coveredIndividualsGrid.Columns)
				{
					// Skip the first column - it contains the SSN, which is expected to stay the same in a paste
					if (!isFirst)
					{
						isFirst = true;
						continue;
					}

					String colPath = RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)column);
					Object value = coveredIndividualVm.Entity.Get(colPath);
					if (value == null)
						value = "";
					sb.Append(value);
					sb.Append("\t");
				}
				sb.Append("\n");
			}

			Clipboard.SetDataObject(sb.ToString()); // put the line on the clipboard
		}

		private void CoveredIndividualRowPaste_Click(object sender, RoutedEventArgs e)
		{
			this.coveredIndividualRowPaste();
		}

		private void coveredIndividualRowPaste()
		{
			// Grab the first row only
			List<String> lines = Clipboard.GetText().Replace("\r", "").Split("\n".ToCharArray()).ToList();
			if (lines.Count == 0)
				return;
			// Only the first line is used, and TrimEnd drops its trailing tabs and spaces. So
			// "A\t\t" pastes "A" into the column after the first and leaves the rest of the row
			// alone.
			String clipboardLine = lines[0].TrimEnd();

			if (clipboardLine == "")
				return;

			CoveredIndividualVm coveredIndividualVm = (CoveredIndividualVm)this.coveredIndividualsGrid.SelectedItem;
			if (coveredIndividualVm.Entity.AcdStatus == AcdStatus.Inactive)
				return;

			// Values map in order to the columns after the first.
			List<String> values = clipboardLine.Split("\t".ToCharArray()).ToList();
			if (values.Count == 0)
				return;


			int index = 0;
			bool isFirst = false;
			foreach (GridViewColumn column in this.coveredIndividualsGrid.Columns)
			{
				if (!isFirst)
				{
					isFirst = true;
					continue;
				}

				String colPath = RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)column);

				// If we've run out of values (end of clipboard), assume we've pasted everything needed
				if (index >= values.Count)
					return;

				// A disabled column does not take a value. That value is skipped, so later
				// values stay with their own columns.
				if (!coveredIndividualVm.Entity.GetIsDisabledField(colPath))
					coveredIndividualVm.Entity.Set(colPath, values[index]);
				index++;
			}
		}

		private void CoveredIndividualRowInsert_Click(object sender, RoutedEventArgs e)
		{
			this.AddCoveredIndividual();
		}

		private void CoveredIndividualRowDelete_Click(object sender, RoutedEventArgs e)
		{
			this.RemoveSelectedCoveredIndividual();
		}

		private void CoveredIndividualRowContextMenu_Opened(object sender, RoutedEventArgs e)
		{
			ContextMenu contextMenu = ((ContextMenu)sender);
			CoveredIndividualVm dataContext = (CoveredIndividualVm)((GridViewCell)((RowNumberPresenter)contextMenu.PlacementTarget).Parent).ParentRow.Item;

			// Right-clicking a row outside the current selection makes it the only selected row;
			// right-clicking a row that is already selected keeps the multi-row selection.
			if (!this.coveredIndividualsGrid.SelectedItems.Contains(dataContext))
				this.coveredIndividualsGrid.SelectedItem = dataContext;

			CoveredIndividual coveredIndividual = (CoveredIndividual)((CoveredIndividualVm)dataContext).CoveredIndividual;
			Employee employee = (Employee)this.WindowVm.SelectedEmployee.Employee;

			// Employee cut/copy/paste disabler
			MenuItem cutMenuItem = LogicalTreeHelper.FindLogicalNode(contextMenu, "coveredIndividualCutMenuItem") as MenuItem;
			// Cut, copy and paste are disabled for the row that represents the employee.
			cutMenuItem.IsEnabled = (!coveredIndividual.IsEmployee);
			MenuItem copyMenuItem = LogicalTreeHelper.FindLogicalNode(contextMenu, "coveredIndividualCopyMenuItem") as MenuItem;
			copyMenuItem.IsEnabled = (!coveredIndividual.IsEmployee);
			MenuItem pasteMenuItem = LogicalTreeHelper.FindLogicalNode(contextMenu, "coveredIndividualPasteMenuItem") as MenuItem;
			pasteMenuItem.IsEnabled = (!coveredIndividual.IsEmployee);
		}

		private void CoveredIndividualColumnCut_Click(object sender, RoutedEventArgs e)
		{
			this.coveredIndividualColumnCut();
		}

		private void coveredIndividualColumnCut()
		{
			this.coveredIndividualColumnCopy();

			// Blanks the column on every row except the employee's own row and Inactive rows,
			// validates each changed individual, and then validates the employee once.
			String propertyPath = RadGridViewUtility.GetColumnPath(CoveredIndividualGridColumnManager.Selector.SelectedColumns[0]);
			foreach (CoveredIndividualVm coveredIndividualVm in ((RadGridView)CoveredIndividualGridColumnManager.Selector.SelectedColumns[0].DataControl).Items)    // all items, show
			{
				if ((((CoveredIndividual)coveredIndividualVm.Entity).IsEmployee) || (coveredIndividualVm.Entity.AcdStatus == AcdStatus.Inactive))
					continue;

				coveredIndividualVm.Entity.Set(propertyPath, "");
				ValidationManager.Instance.ValidateCoveredIndividualData(this.WindowVm.CompanyVm.Company, this.WindowVm.SelectedEmployee.Employee, coveredIndividualVm.CoveredIndividual);
			}

			ValidationManager.Instance.ValidateEmployeeData(this.m_acaDoc.Company, this.WindowVm.SelectedEmployee.Employee);
			EmployeeUiShared.ResetSelectedEmployeeHasCoveredIndividualErrors();
		}
		#endregion


		//
		// Covered Individuals Grid
		//

		private void CoveredIndividualHeader_Click(object sender, MouseButtonEventArgs e)  // Column header left-button up - copy on click
		{
			CoveredIndividualGridColumnManager.OnColumnHeaderClick(((Label)sender).Parent as GridViewHeaderCell);
		}

		// Cell selection changed
		private void CoveredIndividualsGrid_SelectedCellsChanged(object sender, GridViewSelectedCellsChangedEventArgs e)
		{
			// IMPORTANT!  This method should never handle the column header click event - the grids have independent column
			// header contexts (i.e. refer to the grid's current column index, not a specific column)
			if (CoveredIndividualGridColumnManager.Selector.IsSelectingColumn)
			{
				return;
			}

			// Same guards as the employee grids, using this grid's own reset flag.
			if (m_isResettingSelectionUnit)
				return;

			if (m_isResettingSelectedCoveredIndividual)
				return;

			// Clear column selection - don't also do employee grid, since we don't know which type of emp grid may have. 
			// User must click on the column header to indicate which grid and which column
			CoveredIndividualGridColumnManager.Selector.SelectedColumns.Clear();

			CoveredIndividualVm addedCoveredIndividualVm = null;
			CoveredIndividualVm removedCoveredIndividualVm = null;
			if ((e.RemovedCells.Count > 0) && (e.RemovedCells[0] != null))
				removedCoveredIndividualVm = (CoveredIndividualVm)e.RemovedCells[0].Item;
			if (e.AddedCells.Count > 0)
				addedCoveredIndividualVm = (CoveredIndividualVm)e.AddedCells[0].Item;

			// Validate any type of selection change
			if ((removedCoveredIndividualVm != null) && (this.WindowVm.CoveredIndividuals.Contains(removedCoveredIndividualVm)) && (addedCoveredIndividualVm != removedCoveredIndividualVm) && (removedCoveredIndividualVm != m_previouslySelectedCoveredIndividual))
			{
				// Leaving a row syncretizes and validates it, then the employee. The row tests are
				// the same as in the employee grids, except that Inactive rows are not excluded.
				EntityDefManager.Instance.RunSyncretizeHandlers(removedCoveredIndividualVm.CoveredIndividual);

				ValidationManager.Instance.ValidateCoveredIndividualData(this.m_acaDoc.Company, this.WindowVm.SelectedEmployee.Employee, removedCoveredIndividualVm.CoveredIndividual);
				ValidationManager.Instance.ValidateEmployeeData(this.m_acaDoc.Company, this.WindowVm.SelectedEmployee.Employee);
			}

			m_previouslySelectedCoveredIndividual = removedCoveredIndividualVm;

			m_isResettingSelectedCoveredIndividual = true;

			//
			// Revert back to row-selection mode in the covered individuals grid, if not there already
			//
			if (!this.setToRowSelectionMode2())
				this.WindowVm.SelectedCoveredIndividual = null;

			this.WindowVm.SelectedCoveredIndividual = addedCoveredIndividualVm;
			
			m_isResettingSelectedCoveredIndividual = false;
		}

		/// <summary>
		/// Unlike the employee grids, this grid goes back to Extended mode, so several rows can be
		/// selected for row cut and copy. Returns false when it had to switch, which makes the
		/// caller clear the selection before setting it.
		/// </summary>
		private bool setToRowSelectionMode2()
		{
			// Target grid selection mode
			bool selectionModeConfigured = true;
			if ((this.coveredIndividualsGrid.SelectionUnit != GridViewSelectionUnit.Mixed) || (this.coveredIndividualsGrid.SelectionMode != System.Windows.Controls.SelectionMode.Single))
			{
				m_isResettingSelectionUnit = true;
				this.coveredIndividualsGrid.SelectionUnit = GridViewSelectionUnit.Mixed;
				this.coveredIndividualsGrid.SelectionMode = System.Windows.Controls.SelectionMode.Extended;
				m_isResettingSelectionUnit = false;
				selectionModeConfigured = false;
			}

			return selectionModeConfigured;
		}

		//
		// Covered individuals context menu
		//
		private void CoveredIndividualColumnContextMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			// Right-clicking an unselected column header selects that column, as a left click
			// would.
			Label label = (Label)sender;

			GridViewBoundColumnBase clickedColumn = ((GridViewHeaderCell)label.Parent).DataColumn;
			if (!CoveredIndividualGridColumnManager.Selector.SelectedColumns.Contains(clickedColumn))
				CoveredIndividualGridColumnManager.OnColumnHeaderClick(label.Parent as GridViewHeaderCell);   // as opposed to right up

			// Selected columns should be handled in the outcome of OnColumnHeaderClick
			MenuItem selectDeselectMenuItem = LogicalTreeHelper.FindLogicalNode(label.ContextMenu, "coveredIndividualSelectDeselectMenuItem") as MenuItem;
			// The select/deselect item is shown only when the first covered individual holds a
			// Boolean in this column; an empty grid, or a null or non-Boolean value, hides it.
			if (this.WindowVm.CoveredIndividuals.Count == 0)
			{
				selectDeselectMenuItem.Visibility = Visibility.Collapsed;
				return;
			}

			String path = RadGridViewUtility.GetColumnPath(clickedColumn);
			Object checkedValue = this.WindowVm.CoveredIndividuals[0].Entity.Get(path);

			if ((checkedValue == null) || (checkedValue.GetType() != typeof(Boolean)))
			{
				selectDeselectMenuItem.Visibility = Visibility.Collapsed;
				return;
			}
			else
				selectDeselectMenuItem.Visibility = Visibility.Visible;
		}

		#region Changing Employees

		private void FirstEmployeeButton_Click(object sender, RoutedEventArgs e)
		{
			if ((this.WindowVm.SelectedEmployee == null) || (this.WindowVm.Employees.Count == 0))
				return;

			this.WindowVm.SelectedEmployee = this.WindowVm.Employees[0];
			this.leftGrid.ScrollIntoView(this.WindowVm.SelectedEmployee);
		}

		private void PrevEmployeeButton_Click(object sender, RoutedEventArgs e)
		{
			if ((this.WindowVm.SelectedEmployee == null) || (this.WindowVm.Employees.Count == 0))
				return;

			// Previous does nothing on the first row, and Next does nothing on the last. Both move
			// the selection and scroll the left grid to it.
			int index = this.WindowVm.Employees.IndexOf(this.WindowVm.SelectedEmployee);
			if (index == 0)
				return;

			this.WindowVm.SelectedEmployee = this.WindowVm.Employees[index-1];
			this.leftGrid.ScrollIntoView(this.WindowVm.SelectedEmployee);
		}

		private void NextEmployeeButton_Click(object sender, RoutedEventArgs e)
		{
			if ((this.WindowVm.SelectedEmployee == null) || (this.WindowVm.Employees.Count == 0))
				return;

			int index = this.WindowVm.Employees.IndexOf(this.WindowVm.SelectedEmployee);
			if (index == this.WindowVm.Employees.Count-1)
				return;

			this.WindowVm.SelectedEmployee = this.WindowVm.Employees[index + 1];
			this.leftGrid.ScrollIntoView(this.WindowVm.SelectedEmployee);
		}

		private void LastEmployeeButton_Click(object sender, RoutedEventArgs e)
		{
			if ((this.WindowVm.SelectedEmployee == null) || (this.WindowVm.Employees.Count == 0))
				return;

			this.WindowVm.SelectedEmployee = this.WindowVm.Employees[this.WindowVm.Employees.Count-1];
			this.leftGrid.ScrollIntoView(this.WindowVm.SelectedEmployee);
		}
		#endregion

		#region Better Control Over Radgridview

		private void grid_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			// With Ctrl held, only A, C, V, X and Z reach the grid; every other Ctrl shortcut is
			// marked handled here.
			if ((Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.Control)		// Control key not modifier
				return;

			switch (e.Key)
			{
				case Key.A:		// Select all
				case Key.C:		// Copy
				case Key.V:		// Paste
				case Key.X:		// Cut
				case Key.Z:		// Undo
					break;

				default:
					e.Handled = true;
					break;
			}
		}

		void grid_PreparingCellForEdit(object sender, GridViewPreparingCellForEditEventArgs e)
		{
			bool isMouseOver = false;

			GridViewCell parent = e.EditingElement.ParentOfType<GridViewCell>();
			Brush background = null;
			if (parent != null)
			{
				// Editing an Inactive row is cancelled before the editor is set up.
				if (((EntityViewModel)parent.DataContext).Entity.AcdStatus == AcdStatus.Inactive)
				{
					e.Cancel = true;
					parent.IsInEditMode = false;
					return;
				}

				background = parent.Background;
			}

			// A cell counts as an error cell when its background is the same brush object as
			// either error resource. The flag is passed to the three prepare methods as isErrCell.
			isMouseOver = ((background != null) && ((background == this.TryFindResource("ErrorBackgroundBrush")) || (background == this.TryFindResource("HighlightedErrorBackgroundBrush"))));

			e.EditingElement.SnapsToDevicePixels = true;
			// Each prepare method returns at once unless the editor is of its type, so at most one
			// of them acts.
			this._prepareCheckBoxCell(e, e.EditingElement as CheckBox, parent, isMouseOver);
			this._prepareTextBoxCell(e, e.EditingElement as TextBox, parent, isMouseOver);
			this._prepareComboBoxCell(e, e.EditingElement as ComboBox, parent, isMouseOver);
		}

		private void _prepareCheckBoxCell(GridViewPreparingCellForEditEventArgs e, CheckBox checkBox, GridViewCell parent, bool isErrCell)
		{
			if (checkBox == null)
				return;

			// The editor takes the cell's data context, so the IsChecked binding set below
			// resolves against the row's view model; it also gets a fixed size and centred
			// alignment.
			checkBox.DataContext = parent.DataContext;
			checkBox.Margin = new Thickness(1.2, 0, 0, 0);
			checkBox.Width = 14.4;
			checkBox.HorizontalAlignment = HorizontalAlignment.Center;
			checkBox.VerticalAlignment = VerticalAlignment.Stretch;

			// An edit that does not start with the mouse over the box is cancelled, so clicking
			// elsewhere in the cell does not toggle it. In an error cell the value is flipped by
			// hand after render if the click did not reach the box, and the error is raised again.
			bool isMouseOver = checkBox.GetIsMouseOverElement(new Thickness(0, 0, -0.4, 0));
			if (isErrCell)
			{
				// The value before the click is captured, so the deferred check can tell whether
				// the click already toggled the box.
				bool oldValue = checkBox.IsChecked.Value;
				this.Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() =>
				{
					if ((isMouseOver) && (checkBox.IsChecked == oldValue))
					{
						checkBox.IsChecked = !checkBox.IsChecked;
						checkBox.GetBindingExpression(CheckBox.IsCheckedProperty)?.UpdateSource();
					}
					((EntityViewModel)e.Row.DataContext).Entity.FireForcePropertyChanged(RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)parent.Column), checkBox.IsChecked);
				}));
			}

			if (!isMouseOver)
				e.Cancel = true;

			// Pressing 1 or X toggles the box from the keyboard.
			checkBox.KeyUp += (s2, e2) =>
			{
				if ((e2.Key == Key.D1) || (e2.Key == Key.X))
					checkBox.IsChecked = !checkBox.IsChecked;
			};

			// The binding is replaced with one that writes on every change, so a toggle reaches
			// the entity at once.
			checkBox.SetBinding(CheckBox.IsCheckedProperty, new Binding(((GridViewBoundColumnBase)e.Column).DataMemberBinding.Path.Path) { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });

			// Validation - see EntityDefManager
			checkBox.Checked += (s2, e2) =>
			{
				// Checking the box revalidates the selected employee in the employee grids, and
				// the selected covered individual in the other grid.
				RadGridView rgv = (RadGridView)e.Column.DataControl;
				if ((rgv == this.leftGrid) || (rgv == this.rightGrid))
					this.validateSelectedEmployee();
				else
					this.validateSelectedCoveredIndividual();
			};
		}

		private void _prepareTextBoxCell(GridViewPreparingCellForEditEventArgs e, TextBox textBox, GridViewCell parent, bool isErrCell)
		{
			if (textBox == null)
				return;

			textBox.DataContext = parent.DataContext;						// Same as for check boxes - a binding just has to be established
			if (isErrCell)
			{
				// Explicitly fire the entity's property changed event for the error
				EntityViewModel evm = ((EntityViewModel)e.Row.DataContext);
				// In an error cell, the current text is pushed through FireForcePropertyChanged as
				// soon as editing starts.
				evm.Entity.FireForcePropertyChanged(RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)parent.Column), textBox.Text);
			}

			String dataMemberBindingPath = RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)e.Column);

			// Text box
			textBox.Padding = new Thickness(1, 4, 0, 0);
			// Columns formatted "0.00" are right-aligned.
			textBox.TextAlignment = (((GridViewBoundColumnBase)e.Column).DataFormatString == "0.00" ? TextAlignment.Right : TextAlignment.Left);
			textBox.FontWeight = FontWeights.Normal;

			// Validation - see EntityDefManager
			textBox.LostFocus += new RoutedEventHandler((s2, e2) =>
			{
				// Leaving the box revalidates, with the grid choosing the target as for check
				// boxes.
				RadGridView rgv = (RadGridView)e.Column.DataControl;
				if ((rgv == this.leftGrid) || (rgv == this.rightGrid))
					this.validateSelectedEmployee();
				else
					this.validateSelectedCoveredIndividual();
			});
		}

		private void _prepareComboBoxCell(GridViewPreparingCellForEditEventArgs e, ComboBox comboBox, GridViewCell parent, bool isErrCell)
		{
			if (comboBox == null)
				return;

			comboBox.DataContext = parent.DataContext;											// Same as for check boxes - a binding just has to be established
			if (isErrCell)
			{
				// Explicitly fire the error so it remains displayed after the value has changed
				EntityViewModel evm = ((EntityViewModel)e.Row.DataContext);
				evm.Entity.FireForcePropertyChanged(RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)parent.Column), comboBox.SelectedValue);
			}

			comboBox.Padding = new Thickness(8, 2, 0, 0);
			comboBox.FontWeight = FontWeights.Normal;

			// Validation - see EntityDefManager
			comboBox.SelectionChanged += new SelectionChangedEventHandler((s2, e2) =>
			{
				RadGridView rgv = (RadGridView)e.Column.DataControl;
				if ((rgv == this.leftGrid) || (rgv == this.rightGrid))
					this.validateSelectedEmployee();
				else
					this.validateSelectedCoveredIndividual();
			});

			// Country-code items show as the code in a fixed 20-unit block, then " - ", then the
			// converter's name for the code.
			if (RadGridViewUtility.GetColumnPath(parent.DataColumn) == "CountryCode")
			{
				FrameworkElementFactory stackPanel = new FrameworkElementFactory(typeof(StackPanel));
				stackPanel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);

				FrameworkElementFactory factory = new FrameworkElementFactory(typeof(TextBlock));
				factory.SetValue(TextBlock.WidthProperty, (Double)20);
				factory.SetBinding(TextBlock.TextProperty, new Binding());
				stackPanel.AppendChild(factory);

				FrameworkElementFactory factory2 = new FrameworkElementFactory(typeof(TextBlock));
				factory2.SetValue(TextBlock.TextProperty, " - ");
				stackPanel.AppendChild(factory2);

				FrameworkElementFactory factory4 = new FrameworkElementFactory(typeof(TextBlock));
				factory4.SetBinding(TextBlock.TextProperty, new Binding() { Converter = new CountryCodeToCountryNameConverter() });
				stackPanel.AppendChild(factory4);

				DataTemplate template2 = new DataTemplate();
				template2.VisualTree = stackPanel;
				comboBox.ItemTemplate = template2;
			}
		}

		private void validateSelectedCoveredIndividual()
		{
			// A selected covered individual requires a selected employee. The error flag is reset
			// whether or not anything was validated.
			if (this.WindowVm.SelectedCoveredIndividual != null)
			{
				ValidationManager.Instance.ValidateCoveredIndividualData(this.WindowVm.CompanyVm.Company, this.WindowVm.SelectedEmployee.Employee, this.WindowVm.SelectedCoveredIndividual.CoveredIndividual);
				ValidationManager.Instance.ValidateEmployeeData(this.m_acaDoc.Company, this.WindowVm.SelectedEmployee.Employee);
			}

			EmployeeUiShared.ResetSelectedEmployeeHasCoveredIndividualErrors();
		}

		#endregion

		#region Tooltips And Help

		private void mainControl_Loaded(object sender, RoutedEventArgs e)
		{
			HelpIntegration.HookUiHelp(this, true);
		}

		#endregion

		#region Select and Deselect All Dropdown Menu Item
		private void EmployeeColumnSelectDeselectAll_Click(object sender, RoutedEventArgs e)
		{
			String path = RadGridViewUtility.GetColumnPath(EmployeeGridColumnManager.Selector.SelectedColumns[0]);

			bool employerSelfInsured = false;

			// For the IsEmployerSponsoredSelfInsured column, an alert is shown first when the
			// first employee's current value is true. Confirming continues; any other answer
			// returns before any value changes.
			if (path == "IsEmployerSponsoredSelfInsured" && (bool)PreparerWindow.Instance.Vm.Employees[0].Entity.Get(path) == true)
			{
				CoveredIndividualRejectionAlertWindow4 window = new CoveredIndividualRejectionAlertWindow4() { Owner = PreparerWindow.Instance };
				bool? showAgain = window.ShowDialog();
				if (!showAgain.HasValue || !showAgain.Value)
					return;

				employerSelfInsured = true;
			}

			EmployeeUiShared.SelectDeselectAll(path);

			// After confirmation, every employee's covered individuals are set Inactive when
			// change tracking is on, or removed when it is off, and each count drops to zero.
			if (employerSelfInsured)
			{
				foreach (EmployeeVm empVm in this.WindowVm.Employees)
				{
					if (Entity.IsChangeTrackingEnabled)
					{
						foreach (AcaSupport.Prototypes.CoveredIndividual ci in empVm.Employee.CoveredIndividuals)
							ci.AcdStatus = AcdStatus.Inactive;
					}
					else
						empVm.Employee.CoveredIndividuals.Clear();

					empVm.CoveredIndividualCount = 0;
				}
				EmployeeUiShared.ResetCoveredIndividuals(false);
				this.WindowVm.HasCoveredIndividuals = false;
			}
		}

		private void CoveredIndividualColumnSelectDeselectAll(object sender, RoutedEventArgs e)
		{
			String path = RadGridViewUtility.GetColumnPath(CoveredIndividualGridColumnManager.Selector.SelectedColumns[0]);

			// Every covered individual gets the opposite of the first one's value, whatever its
			// own value is: a first value of true sets all to false, and false sets all to true.
			Object currentValue = this.WindowVm.CoveredIndividuals[0].Entity.Get(path);
			foreach (CoveredIndividualVm coveredIndividualVm in this.WindowVm.CoveredIndividuals)
			{
				coveredIndividualVm.Entity.Set(path, !((bool)currentValue));

				AcaSupport.Prototypes.Company company = PreparerWindow.Instance.Vm.CompanyVm.Company;
				AcaSupport.Prototypes.Employee employee = PreparerWindow.Instance.Vm.SelectedEmployee.Employee;
				ValidationManager.Instance.ValidateCoveredIndividualData(company, employee, coveredIndividualVm.CoveredIndividual);
			}

			this.validateSelectedEmployee();  // to clear error on checkbox error
			EmployeeUiShared.ResetSelectedEmployeeHasCoveredIndividualErrors();
		}
		#endregion

		#region SSN, DOB, Zip, EFFECTIVE DATE, EMPLOYEE/COVERAGING INDIVIDUAL FILTER

		private void SsnTextbox_LostFocus(object sender, RoutedEventArgs e)
		{
			// Clean it up
			TextBox ssn = (TextBox)sender;
			// Each LostFocus handler in this region reformats the box's text before validating the
			// selected employee.
			if (ssn != null)
				ssn.Text = this.formatSsn(ssn.Text);

			// Fire the change event
			this.validateSelectedEmployee();
		}

		private void validateSelectedEmployee()
		{
			if (this.WindowVm.SelectedEmployee == null)
				return;

			ValidationManager.Instance.ValidateEmployeeData(this.WindowVm.CompanyVm.Company, this.WindowVm.SelectedEmployee.Employee);
		}

		private String formatSsn(String ssn)
		{
			// Dashes and surrounding spaces are ignored, and nine digits are regrouped 3-2-4, so
			// "123456789" becomes "123-45-6789". Anything else is returned exactly as typed.
			String ret = ssn.Trim().Replace("-", "");
			if (!Regex.IsMatch(ret, "^[0-9]{9}$"))
				return ssn;

			ret = ret.Substring(0, 3) + "-" + ret.Substring(3, 2) + "-" + ret.Substring(5);
			return ret;
		}

		private void EmpShareTextBox_LostFocus(object sender, RoutedEventArgs e)
		{
			// Clean it up
			TextBox empShare = (TextBox)sender;
			if (empShare != null)
				empShare.Text = this.formatDollars(empShare.Text);

			// Fire the change event
			this.validateSelectedEmployee();
		}

		private String formatDollars(String text)
		{
			// Empty or non-numeric text comes back trimmed. Numbers, parsed in the current
			// culture, are cut toward zero to two places: "12.349" gives Truncate(1234.9) = 1234,
			// times 0.01 is "12.34"; "5" gives "5.00"; "-1.999" gives "-1.99".
			String ret = text.Trim();
			if (ret == "")
				return ret;

			Decimal decValue;
			if (!Decimal.TryParse(ret, out decValue))
				return ret;

			decValue = (Decimal.Truncate(decValue * 100) * 0.01m);
			return decValue.ToString();
		}

		private void ZipCodeTextBox_LostFocus(object sender, RoutedEventArgs e)
		{
			// Clean it up
			TextBox zipCode = (TextBox)sender;
			if (zipCode != null)
				zipCode.Text = this.formatZipCode(zipCode.Text);

			// Fire the change event
			this.validateSelectedEmployee();
		}

		private String formatZipCode(String zipCode)
		{
			// Surrounding spaces and all dashes are removed, and five to nine digits are accepted.
			// Five digits stay as they are; longer input gets a dash after the fifth digit, so
			// "123456789" becomes "12345-6789" and "1234567" becomes "12345-67". Other input is
			// returned as typed.
			String ret = zipCode.Trim().Replace("-", "");
			if (!Regex.IsMatch(ret, "^[0-9]{5,9}$"))
				return zipCode;

			if (ret.Length == 5)
				return ret;

			ret = ret.Substring(0, 5) + "-" + ret.Substring(5);
			return ret;
		}
		#endregion

		#region Tool Tips

		// For the covered individuals grid check boxes
		private void CoveredIndividualsGrid_ToolTipOpening(object sender, ToolTipEventArgs e)
		{
			// The default tooltip is suppressed unless an error on this cell's property belongs to
			// the current step or an earlier one and has hover text; in the other cases a single
			// space is set as the tooltip.
			e.Handled = true;   // Don't show the standard tooltip

			Grid grid = (Grid)sender;
			GridViewCell parent = (GridViewCell)grid.TemplatedParent;
			EntityViewModel entityVm = (EntityViewModel)parent.DataContext;
			if (entityVm == null)
			{
				grid.ToolTip = " ";    // Hack - shows just the error and not that space
				return;
			}

			// Ok, need to error check against the specific screen only
			GridViewBoundColumnBase column = parent.DataColumn;
			String property = RadGridViewUtility.GetColumnPath(column);
			EntityValidationError error = entityVm.ValidationErrors.Where(err => ((err.PropertyName == property) && (err.StepIndex <= PreparerWindow.Instance.Vm.CurrentStep.StepIndex))).FirstOrDefault();
			if (error == null)
			{
				grid.ToolTip = " ";    // Hack - shows just the error and not that space
				return;
			}

			if (!String.IsNullOrEmpty(error.HoverText))
			{
				e.Handled = false;
				grid.ToolTip = error.HoverText;
			}
		}

		#endregion

		private void coveredIndividualsGrid_BeginningEdit(object sender, GridViewBeginningEditRoutedEventArgs e)
		{
			EmployeeGridColumnManager.Selector.SelectedColumns.Clear();

			// Don't let the user even start to edit the SSN for the employee itself; essentially converts the covered individual to the employee
			CoveredIndividualVm civm = (CoveredIndividualVm)e.Cell.DataContext;
			// For the covered-individual row that is the employee, the identity columns cannot be
			// edited; the other columns of that row can.
			if (((CoveredIndividual)civm.CoveredIndividual).IsEmployee)
			{
				String path = RadGridViewUtility.GetColumnPath(e.Cell.DataColumn);
				if ((path == "Ssn") || (path == "Dob") || (path == "FirstName") || (path == "MiddleName") || (path == "LastName") || (path == "Suffix"))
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

		#region Code Cannot be Cleaned Up - Doesn't Keep Selected Behavior Very Well

		/// <summary>
		/// Ignored while code is changing the selected employee.
		/// </summary>
		private void EmployeeControl_Revalidate(object sender, RoutedEventArgs e)
		{
			if (m_isResettingSelectedEmployee)
				return;

			this.validateSelectedEmployee();
		}
		#endregion

		/// <summary>
		/// Last sort direction for each property, where true means ascending.
		/// </summary>
		private Dictionary<String, bool> m_employeeSortDirections = new Dictionary<string, bool>();
		/// <summary>
		/// The row left on the most recent selection change; see
		/// employeeGrids_SelectedCellsChanged.
		/// </summary>
		private EmployeeVm m_previouslySelectedEmployee = null;
		private FindDialog m_findDialog = null;
		/// <summary>
		/// Column and entity of the last find, shared by findText and replaceText. Both are reset
		/// when a new column is selected.
		/// </summary>
		private GridViewBoundColumnBase m_lastSearchColumn = null;
		private Entity m_lastFoundEntity = null;
	
		/// <summary>
		/// Raised while CoveredIndividualsGrid_SelectedCellsChanged sets the selected covered
		/// individual, so events from that change are ignored.
		/// </summary>
		private bool m_isResettingSelectedCoveredIndividual = false;
		private CoveredIndividualVm m_previouslySelectedCoveredIndividual = null;

		/// <summary>
		/// Raised while setToRowSelectionMode or setToRowSelectionMode2 changes a grid's selection
		/// unit or mode.
		/// </summary>
		private bool m_isResettingSelectionUnit = false;
		/// <summary>
		/// Static, so one flag is shared by every EmployeeUi. setSelectedEmployee saves and
		/// restores it, so nested calls keep the outer value.
		/// </summary>
		private static bool m_isResettingSelectedEmployee = false;

		public void HandleMenu(MenuItem menu)
		{
		}

		#region Multiple Employees/Covered Individuals

		private void EmployeeRowDeleteMultiple_Click(object sender, RoutedEventArgs e)
		{
			this.RemoveMultipleEmployees();
		}

		public void RemoveMultipleEmployees()
		{
			// Refused in correction mode. After the dialog, both employee grids are rebound by
			// clearing and restoring DataContext; the right grid receives the left grid's context.
			if (this.WindowVm.IsCorrectionMode)
				return;

			new RemoveMultipleEmployeesWindow() { Owner = PreparerWindow.Instance }.ShowDialog(this.m_acaDoc.Company);

			// Force refresh of grids
			Object itemsSource = this.leftGrid.DataContext;
			this.leftGrid.DataContext = null;
			this.leftGrid.DataContext = itemsSource;

			this.rightGrid.DataContext = null;
			this.rightGrid.DataContext = itemsSource;
		}

		public void RemoveMultipleCoveredIndividuals()
		{
			if (this.WindowVm.IsCorrectionMode)
				return;

			// After the dialog, the covered-individuals grid is rebuilt.
			new RemoveMultipleCoveredIndividualsWindow() { Owner = PreparerWindow.Instance }.ShowDialog(this.m_acaDoc.Company, this.WindowVm.SelectedEmployee.Employee);
			EmployeeUiShared.ResetCoveredIndividuals(false);
		}

		private void CoveredIndividualRowDeleteMultiple_Click(object sender, RoutedEventArgs e)
		{
			if (this.WindowVm.IsCorrectionMode)
				return;

			new RemoveMultipleCoveredIndividualsWindow() { Owner = PreparerWindow.Instance }.ShowDialog(this.m_acaDoc.Company, this.WindowVm.SelectedEmployee.Employee);
			EmployeeUiShared.ResetCoveredIndividuals(false);
		}

		private void EmployeeRowInsertMultiple_Click(object sender, RoutedEventArgs e)
		{
			this.AddMultipleEmployees();
		}

		public void AddMultipleEmployees()
		{
			int count = 0;

			// The dialog returns the count through ref. Each new employee becomes the selection as
			// it is added, so the last one ends up selected while the grid scrolls to the first.
			if (!new AddMultipleEmployeesWindow() { Owner = PreparerWindow.Instance }.ShowDialog(ref count))
				return;

			EmployeeVm firstAdd = null;

			for (int index = 0; index < count; index++)
			{
				EmployeeVm newVm = this.addEmployee();
				if (index == 0)
					firstAdd = newVm;
			}

			this.leftGrid.ScrollIntoView(firstAdd);

			// So the user can dive right in, jump to the employee entry tab
			this.tabControl.SelectedItem = this.employeeEntryTab;

			// START IMPROVEMENT - Put focus on the Ssn textbox
			this.ssnTextbox.Focus();
			// END IMPROVEMENT
		}

		public void AddMultipleCoveredIndividuals()
		{
			int count = 0;

			// Each new individual is validated as it is added, and the grid scrolls to the first
			// one.
			if (!new AddMultipleCoveredIndividualsWindow() { Owner = PreparerWindow.Instance }.ShowDialog(ref count))
				return;

			CoveredIndividualVm firstAdd = null;

			for (int index = 0; index < count; index++)
			{
				CoveredIndividualVm newVm = this.addCoveredIndividual();
				if (index == 0)
					firstAdd = newVm;
			}

			this.coveredIndividualsGrid.ScrollIntoView(firstAdd);

			// So the user can dive right in, jump to the covered individual tab
			this.tabControl.SelectedItem = this.coveredIndividualsTab;
		}

		private void CoveredIndividualRowAddMultiple_Click(object sender, RoutedEventArgs e)
		{
			this.AddMultipleCoveredIndividuals();
		}

		#endregion

		private void setSelectedEmployee(EmployeeViewModel employeeVm)
		{
			// The previous flag value is restored rather than cleared, so a caller that had raised
			// the flag keeps it raised.
			bool mine = m_isResettingSelectedEmployee;
			m_isResettingSelectedEmployee = true;

			this.leftGrid.SelectedItem = employeeVm;
			this.WindowVm.SelectedEmployee = employeeVm;

			EmployeeUiShared.ResetCoveredIndividuals(false);

			m_isResettingSelectedEmployee = mine;
		}

		private void SelfInsuredCheckBox_Checked(object sender, RoutedEventArgs e)
		{
			// Checking the box applies the self-insured covered-individual behavior only when
			// change tracking is off, then revalidates.
			if (m_isResettingSelectedEmployee)
				return;

			// Also, apply the self insured employee rules onto the covered individuals
			if (!Entity.IsChangeTrackingEnabled)
				EmployeeUiShared.ApplySpecialCoveredIndividualBehavior(this.WindowVm.SelectedEmployee, true);

			this.validateSelectedEmployee();
		}
		private void SelfInsuredCheckBox_Unchecked(object sender, RoutedEventArgs e)
		{
			if (m_isResettingSelectedEmployee)
				return;

			// Covered individuals other than the employee are not permitted when the employee is not self insured
			if (this.WindowVm.SelectedEmployee.Employee.CoveredIndividuals.Where(ci => (((((AcaSupport.F1095C.Y2015.CoveredIndividual)ci).Ssn ?? "").Replace("-", "") != (((AcaSupport.F1095C.Y2015.Employee)this.WindowVm.SelectedEmployee.Employee).Ssn ?? "").Replace("-", "")) && (ci.AcdStatus != AcdStatus.Inactive) && (ci.AcdStatus != AcdStatus.PendingDelete))).Any())
			{
				// An alert is shown when the employee has covered individuals other than itself
				// that are not Inactive or PendingDelete, matched by SSN with dashes removed and
				// null read as empty. Confirming deactivates or removes all of them, the
				// employee's own row included, and empties the grid; any other answer sets the
				// employee back to self-insured.
				CoveredIndividualRejectionAlertWindow3 window = new CoveredIndividualRejectionAlertWindow3() { Owner = PreparerWindow.Instance };
				bool? showAgain = window.ShowDialog();
				if (showAgain.HasValue && showAgain.Value)
				{
					if (Entity.IsChangeTrackingEnabled)
					{
						foreach (AcaSupport.Prototypes.CoveredIndividual ci in this.WindowVm.SelectedEmployee.Employee.CoveredIndividuals)
							ci.AcdStatus = AcdStatus.Inactive;
					}
					else
						this.WindowVm.SelectedEmployee.Employee.CoveredIndividuals.Clear();

					this.WindowVm.SelectedEmployee.CoveredIndividualCount = 0;
					PreparerWindow.Instance.Vm.HasCoveredIndividuals = false;

					this.WindowVm.CoveredIndividuals.Clear();

					EmployeeUiShared.ResetCoveredIndividuals(false);
				}
				else
					((Employee)this.WindowVm.SelectedEmployee.Employee).IsEmployerSponsoredSelfInsured = true;
			}
			else
			{
				// When there are no other individuals, the non-self-insured behavior is applied
				// only if change tracking is off.
				if (!Entity.IsChangeTrackingEnabled)
					EmployeeUiShared.ApplySpecialCoveredIndividualBehavior(this.WindowVm.SelectedEmployee, false);
			}

			this.validateSelectedEmployee();
		}

		/// <summary>
		/// Holds the dropdown lists as dependency properties, so replacing a list updates every
		/// control bound to it.
		/// </summary>
		public class ViewModel : DependencyObject
		{
			public ObservableCollection<String> States
			{
				get { return (ObservableCollection<String>)GetValue(StatesProperty); }
				set { SetValue(StatesProperty, value); }
			}

			public ObservableCollection<String> CountryCodes
			{
				get { return (ObservableCollection<String>)GetValue(CountryCodesProperty); }
				set { SetValue(CountryCodesProperty, value); }
			}

			public ObservableCollection<String> OfferOfCoverageCodes
			{
				get { return (ObservableCollection<String>)GetValue(OfferOfCoverageCodesProperty); }
				set { SetValue(OfferOfCoverageCodesProperty, value); }
			}

			public ObservableCollection<String> SafeHarborCodes
			{
				get { return (ObservableCollection<String>)GetValue(SafeHarborCodesProperty); }
				set { SetValue(SafeHarborCodesProperty, value); }
			}

			public ObservableCollection<String> Months
			{
				get { return (ObservableCollection<String>)GetValue(MonthsProperty); }
				set { SetValue(MonthsProperty, value); }
			}

			public ObservableCollection<String> MonthNumbers
			{
				get { return (ObservableCollection<String>)GetValue(MonthNumbersProperty); }
				set { SetValue(MonthNumbersProperty, value); }
			}

			/// <summary>
			/// Registered without default values, so each list is null until loadLists sets it.
			/// </summary>
			public static DependencyProperty StatesProperty = DependencyProperty.Register("States", typeof(ObservableCollection<String>), typeof(ViewModel), null, null);
			public static DependencyProperty CountryCodesProperty = DependencyProperty.Register("CountryCodes", typeof(ObservableCollection<String>), typeof(ViewModel), null, null);
			public static DependencyProperty OfferOfCoverageCodesProperty = DependencyProperty.Register("OfferOfCoverageCodes", typeof(ObservableCollection<String>), typeof(ViewModel), null, null);
			public static readonly DependencyProperty SafeHarborCodesProperty = DependencyProperty.Register("SafeHarborCodes", typeof(ObservableCollection<String>), typeof(ViewModel));
			public static readonly DependencyProperty MonthsProperty = DependencyProperty.Register("Months", typeof(ObservableCollection<String>), typeof(ViewModel));
			public static readonly DependencyProperty MonthNumbersProperty = DependencyProperty.Register("MonthNumbers", typeof(ObservableCollection<String>), typeof(ViewModel));
		}
	}
}
