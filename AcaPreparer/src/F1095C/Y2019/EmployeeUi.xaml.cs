using AcaPreparer.Y2019;
using AcaSupport;
using AcaSupport.F1095C.Y2019;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using WpfCollectionSelectors.Support.CustomControls;
using AcaPreparer.F1095C.Y2023;
using GridViewColumn = Telerik.Windows.Controls.GridViewColumn;
using Label = System.Windows.Controls.Label;
using ValueCoercion = AcaSupport.ValueCoercion;

namespace AcaPreparer.F1095C.Y2019
{
	/// <summary>
	/// Interaction logic for EmployeeUi.xaml
	/// </summary>
	public partial class EmployeeUi : UserControl, IProcessStepUiNew, IEmployeeEditor
	{
		public class ViewModel : DependencyObject
		{
			public static DependencyProperty StatesProperty = DependencyProperty.Register("States", typeof(ObservableCollection<string>), typeof(ViewModel));

			public ObservableCollection<string> States
			{
				get { return (ObservableCollection<string>)GetValue(StatesProperty); }
				set { SetValue(StatesProperty, value); }
			}

			public static DependencyProperty CountryCodesProperty = DependencyProperty.Register("CountryCodes", typeof(ObservableCollection<string>), typeof(ViewModel));

			public ObservableCollection<string> CountryCodes
			{
				get { return (ObservableCollection<string>)GetValue(CountryCodesProperty); }
				set { SetValue(CountryCodesProperty, value); }
			}

			public static DependencyProperty OfferOfCoverageCodesProperty = DependencyProperty.Register("OfferOfCoverageCodes", typeof(ObservableCollection<string>), typeof(ViewModel));

			public ObservableCollection<string> OfferOfCoverageCodes
			{
				get { return (ObservableCollection<string>)GetValue(OfferOfCoverageCodesProperty); }
				set { SetValue(OfferOfCoverageCodesProperty, value); }
			}

			public static readonly DependencyProperty SafeHarborCodesProperty = DependencyProperty.Register("SafeHarborCodes", typeof(ObservableCollection<string>), typeof(ViewModel));

			public ObservableCollection<string> SafeHarborCodes
			{
				get { return (ObservableCollection<string>)GetValue(SafeHarborCodesProperty); }
				set { SetValue(SafeHarborCodesProperty, value); }
			}

			public static readonly DependencyProperty MonthsProperty = DependencyProperty.Register("Months", typeof(ObservableCollection<string>), typeof(ViewModel));

			public ObservableCollection<string> Months
			{
				get { return (ObservableCollection<string>)GetValue(MonthsProperty); }
				set { SetValue(MonthsProperty, value); }
			}

			public static readonly DependencyProperty MonthNumbersProperty = DependencyProperty.Register("MonthNumbers", typeof(ObservableCollection<string>), typeof(ViewModel));

			public ObservableCollection<string> MonthNumbers
			{
				get { return (ObservableCollection<string>)GetValue(MonthNumbersProperty); }
				set { SetValue(MonthNumbersProperty, value); }
			}

			public static readonly DependencyProperty DestinationStatesProperty = DependencyProperty.Register("DestinationStates", typeof(ObservableCollection<DestinationStateData>), typeof(ViewModel));

			public ObservableCollection<DestinationStateData> DestinationStates
			{
				get { return (ObservableCollection<DestinationStateData>)GetValue(DestinationStatesProperty); }
				set { SetValue(DestinationStatesProperty, value); }
			}

			public void LoadDestinationStatesValues(PreparerWindow.ViewModel windowVm)
			{
				// Only destination states whose state filing is checked are offered. The code
				// comparison ignores case.
				DestinationStates = new ObservableCollection<DestinationStateData>(
						DestinationStateData.GetDestinationStateDatas(
								ListManager.Instance.Lists["DestinationStates"],
								ListManager.Instance.Lists["DestinationStateNames"],
								ListManager.Instance.Lists["DestinationStateDisplayNames"],
								null
							)
							.Where(dsd => windowVm.StateFilings.Any(sf => sf.IsChecked == true && sf.DestinationStateCode.Equals(dsd.DestinationStateCode, StringComparison.InvariantCultureIgnoreCase)))
					);
			}
		}

		#region Members

		#region Fields

		private AcaDoc m_acaDoc;

		private bool hasLoaded = false;
		private bool hookedUpCoveredIndividualsGridScrollBars = false;

		private StepModes m_stepMode = StepModes.ContactInfo;
		
		private bool m_isResettingSelectionUnit = false;
		private static bool m_isResettingSelectedEmployee = false;
		private PreparerWindow.ViewModel.EmployeeViewModel m_previouslySelectedEmployee;
		private List<PreparerWindow.ViewModel.EmployeeViewModel> m_selectedEmployees = new List<PreparerWindow.ViewModel.EmployeeViewModel>();

		private FindDialog m_findDialog;
		private GridViewBoundColumnBase m_lastSearchColumn;
		private Entity m_lastFoundEntity;

		private bool m_isResettingSelectedCoveredIndividual = false;
		private PreparerWindow.ViewModel.CoveredIndividualViewModel m_previouslySelectedCoveredIndividual;

		public string MyGuid = System.Guid.NewGuid().ToString();

		#endregion Fields

		#region Properties

		#region Company

		private Company GetCompany()
		{
			return (Company)WindowVm.CompanyVm.Company;
		}

		#endregion Company

		#region Employee
		private Employee AsEmployee(AcaSupport.Prototypes.Employee employee)
		{
			return (Employee)employee;
		}

		#endregion Employee

		#region CoveredIndividual
		private CoveredIndividual AsCoveredIndividual(AcaSupport.Prototypes.CoveredIndividual coveredIndividual)
		{
			return (CoveredIndividual)coveredIndividual;
		}
		#endregion CoveredIndividual

		public PreparerWindow.ViewModel WindowVm { get; set; }
		public ViewModel Vm { get; set; }

		#endregion Properties

		#region Constructors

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
		#endregion Constructors

		#region Methods

		#region Overridden methods

		public void Cleanup()
		{
			foreach (var employeeVm in WindowVm.Employees)
				unsubscribeFromEvents(employeeVm);

			WindowVm.SelectedEmployeeChanged -= WindowVm_SelectedEmployeeChanged;
			WindowVm.StateFilingsCheckChanged -= WindowVm_StateFilingsCheckChanged;
			DataContext = null;
		}

		#endregion Overridden methods

		#region Event Handlers

		private void leftGrid_Loaded(object sender, RoutedEventArgs e)
		{
			GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[leftGrid] = false;
			GridViewSplitterManager.FixHeaderRowColumnSplitters(leftGrid);
			GridViewSplitterManager.CollapseAllRowColumnSplitterShadows(leftGrid);

			if (rightGrid.IsLoaded)
				hookupLeftRightGridScrollbars();

			IndeterminateLoadingWindow.HideLoading();
		}

		private void hookupLeftRightGridScrollbars()
		{
			// The two grids keep their vertical scroll positions in step, and the row height is
			// set to the taller of the two so that rows line up.
			var leftVert = leftGrid.ChildrenOfType<ScrollBar>().Where(b => b.Name == "PART_VerticalScrollBar").FirstOrDefault();
			if (leftVert != null)
				leftVert.ValueChanged += leftGrid_VerticalScrollBar_ValueChanged;

			var rightVert = rightGrid.ChildrenOfType<ScrollBar>().Where(b => b.Name == "PART_VerticalScrollBar").FirstOrDefault();
			if (rightVert != null)
				rightVert.ValueChanged += rightGrid_VerticalScrollBar_ValueChanged;

			var leftHoriz = leftGrid.ChildrenOfType<ScrollBar>().Where(b => b.Name == "PART_HorizontalScrollBar").FirstOrDefault();
			if (leftHoriz != null)
				leftHoriz.ValueChanged += leftGrid_HorizontalScrollBar_ValueChanged;

			try
			{
				var leftRowHeight = leftGrid.ChildrenOfType<GridViewRow>().Max(x => x.ActualHeight);
				var rightRowHeight = rightGrid.ChildrenOfType<GridViewRow>().Max(x => x.ActualHeight);
				var greaterHeight = leftRowHeight >= rightRowHeight ? leftRowHeight : rightRowHeight;

				rightGrid.RowHeight = greaterHeight;
				leftGrid.RowHeight = greaterHeight;
			}
			catch { }

			Logger.Log("Initializing view mode...");

			StepMode = StepModes.ContactInfo;
		}

		private void coveredIndividualsGrid_Loaded(object sender, RoutedEventArgs e)
		{
			if (!hasLoaded)
			{
				GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[coveredIndividualsGrid] = false;
				GridViewSplitterManager.CollapseAllRowColumnSplitterShadows(coveredIndividualsGrid);
			}

			GridViewSplitterManager.FixHeaderRowColumnSplitters(coveredIndividualsGrid);

			if (!GridViewSplitterManager.AreSplitterShadowsVisibleForGrid.ContainsKey(coveredIndividualsGrid) || !GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[coveredIndividualsGrid])
			{
				GridViewSplitterManager.CollapseRowColumnSplitterShadows(coveredIndividualsGrid, null, true);
			}

			hasLoaded = true;
		}

		private void coveredIndividualsTab_Selected(object sender, RoutedEventArgs e)
		{
			// Deferred to Render priority so the tab's grid template exists before its scrollbars
			// are looked up.
			this.coveredIndividualsGrid.Dispatcher.BeginInvoke(new Action(() =>
			{
				if (coveredIndividualsGrid.IsLoaded)
				{
					hookupCoveredIndividualsGridScrollbars();

					if (!hookedUpCoveredIndividualsGridScrollBars)
					{
						var scrollViewers = coveredIndividualsGrid.ChildrenOfType<ScrollViewer>();
						var scrollViewer = scrollViewers.FirstOrDefault();

						if (scrollViewer != null)
							scrollViewer.ScrollChanged += coveredIndividualsGrid_ScrollViewer_ScrollChanged;
					}
				}
			}), System.Windows.Threading.DispatcherPriority.Render);
		}

		private void coveredIndividualsGrid_ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
		{
			var scrollViewer = sender as ScrollViewer;
			if (scrollViewer == null)
				return;

			if (hookedUpCoveredIndividualsGridScrollBars)
				scrollViewer.ScrollChanged -= coveredIndividualsGrid_ScrollViewer_ScrollChanged;

			if (scrollViewer.ComputedHorizontalScrollBarVisibility == Visibility.Visible)
			{
				hookupCoveredIndividualsGridScrollbars();
			}
		}

		private void hookupCoveredIndividualsGridScrollbars()
		{
			var coveredHoriz = coveredIndividualsGrid.ChildrenOfType<ScrollBar>().Where(b => b.Name == "PART_HorizontalScrollBar").FirstOrDefault();
			if (coveredHoriz != null)
			{
				coveredHoriz.ValueChanged += coveredIndividualsGrid_HorizontalScrollBar_ValueChanged;
				hookedUpCoveredIndividualsGridScrollBars = true;
			}
		}

		private void leftGrid_VerticalScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			var rightGridViewScrollViewer = rightGrid.ChildrenOfType<GridViewScrollViewer>().FirstOrDefault();
			rightGridViewScrollViewer.ScrollToVerticalOffset(e.NewValue);
		}

		private void rightGrid_VerticalScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			var leftGridViewScrollViewer = leftGrid.ChildrenOfType<GridViewScrollViewer>().FirstOrDefault();
			leftGridViewScrollViewer.ScrollToVerticalOffset(e.NewValue);
		}

		private bool leftGridScrollAtLeftmost = true;
		private bool coveredIndividualsGridScrollAtLeftmost = true;

		private void leftGrid_HorizontalScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			// A threshold of 1.0 rather than 0 allows for small rounding in the offset. The flag
			// ensures shadows change only when crossing the edge.
			if (e.NewValue <= 1.0 && !leftGridScrollAtLeftmost)
			{
				GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[leftGrid] = false;
				GridViewSplitterManager.CollapseAllRowColumnSplitterShadows(leftGrid);
				leftGridScrollAtLeftmost = true;
			}
			else if (e.NewValue > 1.0 && leftGridScrollAtLeftmost)
			{
				GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[leftGrid] = true;
				GridViewSplitterManager.ShowAllRowColumnSplitterShadows(leftGrid);
				leftGridScrollAtLeftmost = false;
			}
		}

		private void coveredIndividualsGrid_HorizontalScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			if (e.NewValue <= 1.0 && !coveredIndividualsGridScrollAtLeftmost)
			{
				GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[coveredIndividualsGrid] = false;
				GridViewSplitterManager.CollapseAllRowColumnSplitterShadows(coveredIndividualsGrid);
				coveredIndividualsGridScrollAtLeftmost = true;
			}
			else if (e.NewValue > 1.0 && coveredIndividualsGridScrollAtLeftmost)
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

		private void rightGrid_Loaded(object sender, RoutedEventArgs e)
		{
			if (leftGrid.IsLoaded)
				hookupLeftRightGridScrollbars();

			if (WindowVm.Employees.Count > 0)
				setSelectedEmployee(WindowVm.Employees[0]);
		}

		#endregion Event Handlers

		#region IProcessStepUi and IEmployeeEditor methods

		public void Init(AcaDoc acaDoc, PreparerWindow.ViewModel windowVm)
		{
			this.WindowVm = windowVm;

			WindowVm.IsSideBarCollapsed = false;
			WindowVm.IsMetaEditEnabled = false;
			WindowVm.IsColumnSelected = false;
			WindowVm.SelectedEmployeeChanged += WindowVm_SelectedEmployeeChanged;
			WindowVm.StateFilingsCheckChanged += WindowVm_StateFilingsCheckChanged;

			Vm = new ViewModel();

			DataContext = this;

			m_acaDoc = acaDoc;

			Logger.Log("Loading lists...");
			loadLists();

			Logger.Log("Preparing employees...");

			var employees = this.WindowVm.CompanyVm.Company.Employees;

			sortByColumn.IsVisible = employees.Any(e => !string.IsNullOrEmpty(e.Get<string>("SortBy")));
			groupIdLabel.Visibility = sortByColumn.IsVisible ? Visibility.Visible : Visibility.Collapsed;
			groupIdTextbox.Visibility = sortByColumn.IsVisible ? Visibility.Visible : Visibility.Collapsed;

			employeeIdColumn.IsVisible = employees.Any(e => !string.IsNullOrEmpty(e.Get<string>("EmployeeId")));
			employeeIdLabel.Visibility = employeeIdColumn.IsVisible ? Visibility.Visible : Visibility.Collapsed;
			employeeIdTextbox.Visibility = employeeIdColumn.IsVisible ? Visibility.Visible : Visibility.Collapsed;

			var isSelfInsuredEmployer = WindowVm.CompanyVm.Company.Get<bool?>("IsSelfInsuredEmployer");

			selfInsuredColumn.IsVisible = isSelfInsuredEmployer != null && (bool)isSelfInsuredEmployer;
			selfInsuredCheckBox.Visibility = selfInsuredColumn.IsVisible ? Visibility.Visible : Visibility.Collapsed;

			this.WindowVm.Employees = new System.Collections.ObjectModel.ObservableCollection<PreparerWindow.ViewModel.EmployeeViewModel>();
			this.WindowVm.CoveredIndividuals = new System.Collections.ObjectModel.ObservableCollection<PreparerWindow.ViewModel.CoveredIndividualViewModel>();

			foreach (var employee in employees)
			{
				var employeeVm = new PreparerWindow.ViewModel.EmployeeViewModel
				{
					Employee = employee,
					ValidationErrors = employee.PropertyValidationErrors,
					HighlightedProperties = new System.Collections.ObjectModel.ObservableCollection<string>(),
					CoveredIndividualCount = employee.CoveredIndividuals.Count,
					CoveredIndividualOriginalCount = employee.CoveredIndividuals.Count
				};
				// Cleared after the view model is built so that loading is not counted as a
				// change.
				employeeVm.Employee.HaveCoveredIndividualsChanged = false;

				WindowVm.Employees.Add(employeeVm);

				subscribeToEvents(employeeVm);
			}

			if (employees.Count > 0)
			{
				setSelectedEmployee(WindowVm.Employees[0]);
				EmployeeUiShared.ResetCoveredIndividuals(false);
			}

			// new TimeSpan(100) is 100 ticks, about 10 microseconds. In effect the alert is
			// deferred until the dispatcher is next idle, after Init returns and the screen has
			// loaded.
			var timer =
				new System.Windows.Threading.DispatcherTimer
				{
					Interval = new TimeSpan(100),
					IsEnabled = false
				};

			timer.Tick += (s, e) =>
			{
				timer.Stop();

				// Covered individuals are allowed only for self-insured employees. If the user
				// agrees, every employee with non-deleted covered individuals is made self-insured
				// rather than having them removed.
				if (WindowVm.Employees.Any(emp => !AsEmployee(emp.Employee).IsEmployerSponsoredSelfInsured && emp.Employee.CoveredIndividuals.Any(ci => ci.AcdStatus != AcaSupport.AcdStatus.Deleted)))
				{
					var cviawResult = new CoveredIndividualRejectionAlertWindow2() { Owner = PreparerWindow.Instance }.ShowDialog();
					if (cviawResult.HasValue && cviawResult.Value)
					{
						foreach (var empVm in this.WindowVm.Employees)
						{
							if (empVm.Employee.CoveredIndividuals.Any(ci => ci.AcdStatus != AcaSupport.AcdStatus.Deleted))
							{
								AsEmployee(empVm.Employee).IsEmployerSponsoredSelfInsured = true;
								EmployeeUiShared.ApplySpecialCoveredIndividualBehavior(empVm, true);
								ValidationManager.Instance.ValidateEmployeeData(WindowVm.CompanyVm.Company, empVm.Employee);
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

		private void WindowVm_SelectedEmployeeChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			updateEmployeeEntryDestinationStatesControl();
		}

		private void WindowVm_StateFilingsCheckChanged(object sender, RoutedPropertyChangedEventArgs<bool?> e)
		{
			Vm.LoadDestinationStatesValues(WindowVm);
		}

		private void loadLists()
		{
			ListManager.Instance.CalculateLists(m_acaDoc.Company, true); // force recalculate...

			Vm.OfferOfCoverageCodes = createDropdownListWithEmptySelection(ListManager.Instance.Lists["OfferOfCoverageCodes"]);
			Vm.SafeHarborCodes = createDropdownListWithEmptySelection(GlobalListManager.Instance.Lists["EmployeeSafeHarborCodes"]);
			Vm.CountryCodes = createDropdownListWithEmptySelection(GlobalListManager.Instance.Lists["CountryCodes"]);
			Vm.States = createDropdownListWithEmptySelection(GlobalListManager.Instance.Lists["States"]);
			
			Vm.MonthNumbers = createDropdownListWithEmptySelection(GlobalListManager.Instance.Lists["MonthNumbers"]);

			Vm.LoadDestinationStatesValues(WindowVm);
		}

		private System.Collections.ObjectModel.ObservableCollection<string> createDropdownListWithEmptySelection(System.Collections.ObjectModel.ObservableCollection<string> items)
		{
			var newList = new List<string>();
			// The leading "" lets a dropdown show no selection.
			newList.Add("");
			newList.AddRange(items);

			return new System.Collections.ObjectModel.ObservableCollection<string>(newList);
		}

		private void subscribeToEvents(PreparerWindow.ViewModel.EmployeeViewModel employeeVm)
		{
			employeeVm.Employee.PropertyChanged += EmployeeUiShared.OnPropertyChanged;
		}

		private void unsubscribeFromEvents(PreparerWindow.ViewModel.EmployeeViewModel employeeVm)
		{
			employeeVm.Employee.PropertyChanged -= EmployeeUiShared.OnPropertyChanged;
		}

		public enum StepModes
		{
			ContactInfo,
			CoveredIndividuals,
			ElectronicDelivery,
			Coverage
		}

		public UserControl Control
		{
			get { return this; }
		}

		public void SetStep(ProcessStep step)
		{
			if (step == ProcessStepFlow.EmployeeInfoContactInfoStep)
			{
				StepMode = StepModes.ContactInfo;
				tabControl.SelectedItem = employeeEntryTab;

				var selectedItem = leftGrid.SelectedItem;
				if (selectedItem != null)
					leftGrid.ScrollIntoView(selectedItem, ssnColumn);
			}
			else if (step == ProcessStepFlow.EmployeeInfoCoveredIndividualsStep)
			{
				StepMode = StepModes.CoveredIndividuals;
				tabControl.SelectedItem = coveredIndividualsTab;

				var selectedItem = leftGrid.SelectedItem;
				if (selectedItem != null)
					leftGrid.ScrollIntoView(selectedItem, coveredIndividualsColumn);
			}
			else if (step == ProcessStepFlow.EmployeeInfoElectronicDeliveryStep)
			{
				StepMode = StepModes.ElectronicDelivery;
				tabControl.SelectedItem = employeeEntryTab;

				var selectedItem = leftGrid.SelectedItem;
				if (selectedItem != null)
					leftGrid.ScrollIntoView(selectedItem, emailAddressColumn);
			}
			else if (step == ProcessStepFlow.EmployeeInfoCoverageStep)
			{
				var prevMode = StepMode;

				StepMode = StepModes.Coverage;
				tabControl.SelectedItem = employeeEntryTab;

				// The employee-share check runs only when moving forward from the electronic
				// delivery step, not on every entry to the coverage step.
				if (prevMode == StepModes.ElectronicDelivery)
				{
					var offerCodes = new List<string> { "1A", "1F", "1G", "1H", "1I" };
					var months = new List<string> { "AllYear", "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec" };

					var badShares = new List<Tuple<Employee, string>>();

					foreach (var employeeVm in WindowVm.Employees)
						foreach (var month in months)
						{
							// For the listed offer codes, any employee share entered is collected
							// for clearing. An AllYear offer marks the employee if a share is
							// present in any month.
							if (offerCodes.Contains<object>((object)employeeVm.Employee.Get(month + "Offer")))
							{
								if (month == "AllYear")
								{
									var foundEmpShare = false;
									foreach (var subMonth in months)
										if (!string.IsNullOrEmpty(employeeVm.Employee.Get<string>(subMonth + "EmpShare")))
										{
											foundEmpShare = true;
											break;
										}

									if (!foundEmpShare)
										continue;
								}	
								else if (string.IsNullOrEmpty(employeeVm.Employee.Get<string>(month + "EmpShare")))
									continue;

								badShares.Add(new Tuple<Employee, string>(AsEmployee(employeeVm.Employee), month));
							}
						}

					if (badShares.Any())
					{
						var answer = new EmployeeShareRejectionAlertWindow { Owner = PreparerWindow.Instance }.ShowDialog();
						if (answer.HasValue && answer.Value)
						{
							foreach (var pair in badShares)
							{
								// An AllYear hit clears the shares for every month as well as
								// AllYear.
								if (pair.Item2 == "AllYear")
									foreach (var subMonth in months)
										pair.Item1.Set(subMonth + "EmpShare", "");
								else
									pair.Item1.Set(pair.Item2 + "EmpShare", "");
							}

							foreach (var employee in badShares.Select(em => em.Item1).Distinct())
								ValidationManager.Instance.ValidateEmployeeData(WindowVm.CompanyVm.Company, employee);
						}
					}
				}

				EmployeeUiShared.ResetCoveredIndividuals(false);
			}
		}

		public void Validate()
		{
			ValidationManager.Instance.ValidateAllEmployees(m_acaDoc.Company);
			ValidationManager.Instance.ValidateCompanyData(m_acaDoc.Company);
		}

		private void runEmployeeSyncretize(AcaSupport.Prototypes.Employee employee)
		{
			EntityDefManager.Instance.RunSyncretizeHandlers(employee);
		}

		public void SetFocus(EntityValidationError error)
		{
			var targetEmployee = WindowVm.Employees.Where(e => e.Employee.EntityId == error.EntityId).SingleOrDefault();
			if (targetEmployee == null)
				return;

			setToRowSelectionMode();

			WindowVm.SelectedEmployee = targetEmployee;

			// An empty property name means the error belongs to the covered-individual list as a
			// whole, so only that tab is shown.
			if (error.PropertyName == "")
			{
				tabControl.SelectedItem = coveredIndividualsTab;
				return;
			}

			var element =
				FindVisualChild.GetAllChildren(this).OfType<FrameworkElement>().Where(c =>
				{
					var tag = c.Tag;
					if (tag == null)
						return false;

					// A Tag is a list of entries separated by ";", each of the form "PROP|name".
					// The first element whose tag names the property gets focus.
					var parts = tag.ToString().Split(";".ToCharArray());
					foreach (var part in parts)
					{
						string[] subParts = part.Split("|".ToCharArray());
						if (subParts.Length == 0)
							return false;

						if (subParts[0] != "PROP")
							continue;

						if (subParts[1] == error.PropertyName)
							return true;
					}

					return false;

				}).FirstOrDefault();

			if (element != null)
				element.Focus();

			if (error.EntityName == "Employee")
				tabControl.SelectedItem = employeeEntryTab;
			else
				tabControl.SelectedItem = coveredIndividualsTab;

			setFocusColumn(targetEmployee, error);
		}

		private void setFocusColumn(PreparerWindow.ViewModel.EmployeeViewModel employee, EntityValidationError error)
		{
			foreach (var col in leftGrid.Columns.OfType<GridViewBoundColumnBase>())
			{
				if (col.GetColumnPath() == error.PropertyName)
				{
					leftGrid.ScrollIntoView(employee, col);
					return;
				}
			}

			foreach (var col in rightGrid.Columns.OfType<GridViewBoundColumnBase>())
			{
				if (col.GetColumnPath() == error.PropertyName)
				{
					rightGrid.ScrollIntoView(employee, col);
					return;
				}
			}
		}

		#endregion IProcessStepUi and IEmployeeEditor methods

		#region Scheduling

		private void AddCoveredIndividualLink_Click(object sender, RoutedEventArgs e)
		{
			AddCoveredIndividual();
		}

		private void JumpToCompanyInfoLink_Click(object sender, RoutedEventArgs e)
		{
			WindowVm.ValidationErrors.Clear();

			PreparerWindow.Instance.Vm.CurrentStep = ProcessStepFlow.CompanyInfoStep;
		}

		#endregion Scheduling

		#region Menu Items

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
			finishAddEmployee(addExistingEmployee((Employee)employee));
		}

		private void finishAddEmployee(PreparerWindow.ViewModel.EmployeeViewModel employeeVm)
		{
			leftGrid.ScrollIntoView(employeeVm);
			tabControl.SelectedItem = employeeEntryTab;

			ssnTextbox.Focus();
		}

		private PreparerWindow.ViewModel.EmployeeViewModel addEmployee()
		{
			var employee = new Employee();
			if (string.IsNullOrEmpty(employee.CountryCode))
				employee.CountryCode = "US";

			return addExistingEmployee(employee);
		}

		private PreparerWindow.ViewModel.EmployeeViewModel addExistingEmployee(Employee employee)
		{
			if (AcaSupport.Entity.IsChangeTrackingEnabled)
				employee.AcdStatus = AcaSupport.AcdStatus.New;

			WindowVm.CompanyVm.Company.Employees.Add(employee);

			var employeeVm = new PreparerWindow.ViewModel.EmployeeViewModel()
			{
				Employee = employee,
				HighlightedProperties = new System.Collections.ObjectModel.ObservableCollection<string>(),
				CoveredIndividualCount = employee.CoveredIndividuals.Count,
				ValidationErrors = employee.PropertyValidationErrors,
			};

			subscribeToEvents(employeeVm);

			WindowVm.Employees.Add(employeeVm);

			WindowVm.SelectedEmployee = employeeVm;

			this.runEmployeeSyncretize(employeeVm.Employee);

			SessionEdits.AddEmployee(employeeVm.Employee);

			return employeeVm;
		}

		public void AddCoveredIndividual()
		{
			addCoveredIndividual();
		}

		private PreparerWindow.ViewModel.CoveredIndividualViewModel addCoveredIndividual()
		{
			var coveredIndividual = new CoveredIndividual();
			if (AcaSupport.Entity.IsChangeTrackingEnabled)
				coveredIndividual.AcdStatus = AcaSupport.AcdStatus.New;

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

		public void RemoveSelectedEmployee()
		{
			if (WindowVm.SelectedEmployee == null)
				return;

			var employeeToRemove = WindowVm.SelectedEmployee;

			// In correction mode, an existing employee cannot be removed. If the user confirms,
			// all employee shares are blanked and the offer code is set to 1H instead.
			if (WindowVm.IsCorrectionMode && employeeToRemove.Entity.AcdStatus != AcaSupport.AcdStatus.New)
			{
				if (new RemoveEmployeeDeniedCorrections().ShowDialog(PreparerWindow.Instance).Value)
				{
					((Employee)employeeToRemove.Entity).AllYearEmpShare = "";
					((Employee)employeeToRemove.Entity).JanEmpShare = "";
					((Employee)employeeToRemove.Entity).FebEmpShare = "";
					((Employee)employeeToRemove.Entity).MarEmpShare = "";
					((Employee)employeeToRemove.Entity).AprEmpShare = "";
					((Employee)employeeToRemove.Entity).MayEmpShare = "";
					((Employee)employeeToRemove.Entity).JunEmpShare = "";
					((Employee)employeeToRemove.Entity).JulEmpShare = "";
					((Employee)employeeToRemove.Entity).AugEmpShare = "";
					((Employee)employeeToRemove.Entity).SepEmpShare = "";
					((Employee)employeeToRemove.Entity).OctEmpShare = "";
					((Employee)employeeToRemove.Entity).NovEmpShare = "";
					((Employee)employeeToRemove.Entity).DecEmpShare = "";
					((Employee)employeeToRemove.Entity).AllYearOffer = "1H";
				}
				return;
			}

			PreparerWindow.ViewModel.EmployeeViewModel nextSelectedEmployee = null;

			leftGrid.CancelEdit();
			rightGrid.CancelEdit();

			// With change tracking enabled, an existing employee is marked for correction rather
			// than removed, and stays selected.
			if (AcaSupport.Entity.IsChangeTrackingEnabled && employeeToRemove.Entity.AcdStatus != AcaSupport.AcdStatus.New)
			{
				m_isResettingSelectedEmployee = true;

				EmployeeUiShared.RemoveEmployeeForCorrection(employeeToRemove.Employee);

				m_isResettingSelectedEmployee = false;

				nextSelectedEmployee = employeeToRemove;
			}
			else
			{
				// When an employee that is new or untracked is removed, selection moves to the row
				// that took its place, or to the previous row if it was the last. Index -1,
				// meaning no rows remain, leaves nothing selected.
				var index = WindowVm.Employees.IndexOf(employeeToRemove);
				WindowVm.Employees.Remove(employeeToRemove);

				var employees = GetCompany().Employees;
				employees.Remove(employeeToRemove.Employee);

				if (index >= employees.Count)
					index--;

				if (index >= 0)
					nextSelectedEmployee = WindowVm.Employees[index];
				else
					nextSelectedEmployee = null;
			}

			AggregatedSummaryValidationErrors.Instance.RemoveAll(e => e.EntityId == employeeToRemove.Entity.EntityId);

			SessionEdits.RemoveEmployee(employeeToRemove.Employee);

			EmployeeUiShared.ResetCoveredIndividuals(false);

			if (nextSelectedEmployee != null)
				WindowVm.SelectedEmployee = nextSelectedEmployee;
		}

		public void RemoveSelectedCoveredIndividual()
		{
			if (WindowVm.SelectedCoveredIndividual == null ||
                WindowVm.SelectedCoveredIndividual.CoveredIndividual.AcdStatus == AcaSupport.AcdStatus.Deleted ||
                WindowVm.SelectedCoveredIndividual.CoveredIndividual.AcdStatus == AcaSupport.AcdStatus.ForDeletion)
				return;

			var coveredIndividualToRemove = WindowVm.SelectedCoveredIndividual;

			AggregatedSummaryValidationErrors.Instance.RemoveAll(e => e.EntityId == coveredIndividualToRemove.Entity.EntityId);

			PreparerWindow.ViewModel.CoveredIndividualViewModel nextSelectedCoveredIndividual = null;

			coveredIndividualsGrid.CancelEdit();

			// Deleted rows and rows marked for deletion are skipped in the list, so the next
			// selection is chosen from rows that are still visible.
			var nonDeletedIndividuals = WindowVm.CoveredIndividuals.Where(i => i.CoveredIndividual.AcdStatus != AcaSupport.AcdStatus.Deleted && i.CoveredIndividual.AcdStatus != AcaSupport.AcdStatus.ForDeletion);

			var prevSelectedIndex = nonDeletedIndividuals.FindIndex(i => i == coveredIndividualToRemove);
			if (AcaSupport.Entity.IsChangeTrackingEnabled && coveredIndividualToRemove.CoveredIndividual.AcdStatus != AcaSupport.AcdStatus.New)
			{
				EmployeeUiShared.RemoveCoveredIndividualForCorrection(coveredIndividualToRemove.CoveredIndividual);
				nextSelectedCoveredIndividual = coveredIndividualToRemove;
			}
			else
			{
				WindowVm.SelectedCoveredIndividual = null;

				WindowVm.CoveredIndividuals.Remove(coveredIndividualToRemove);
				AsEmployee(WindowVm.SelectedEmployee.Employee).CoveredIndividuals.Remove(coveredIndividualToRemove.CoveredIndividual);

				WindowVm.SelectedEmployee.CoveredIndividualCount--;
				if (WindowVm.SelectedEmployee.CoveredIndividualCount == 0)
					WindowVm.HasCoveredIndividuals = false;

				if (prevSelectedIndex < WindowVm.CoveredIndividuals.Count)
					nextSelectedCoveredIndividual = WindowVm.CoveredIndividuals[prevSelectedIndex];
				else if (WindowVm.CoveredIndividuals.Count > 0)
					nextSelectedCoveredIndividual = WindowVm.CoveredIndividuals[WindowVm.CoveredIndividuals.Count - 1];
			}

			// Calculated again after removal. This replaces the earlier choice of next row with
			// the row now at the same visible position, or with the last visible row.
			nonDeletedIndividuals = WindowVm.CoveredIndividuals.Where(i => i.CoveredIndividual.AcdStatus != AcaSupport.AcdStatus.Deleted && i.CoveredIndividual.AcdStatus != AcaSupport.AcdStatus.ForDeletion);
			var nonDeletedCount = nonDeletedIndividuals.Count();

			if (prevSelectedIndex > -1 && prevSelectedIndex < nonDeletedCount)
				nextSelectedCoveredIndividual = nonDeletedIndividuals.ElementAt(prevSelectedIndex);
			else if (nonDeletedCount > 0)
				nextSelectedCoveredIndividual = nonDeletedIndividuals.ElementAt(nonDeletedCount - 1);

			ValidationManager.Instance.ValidateAllCoveredIndividuals(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);

			// Assigned only when the row is still in the list, because a new row that was removed
			// is gone.
			if (nextSelectedCoveredIndividual != null && WindowVm.CoveredIndividuals.IndexOf(nextSelectedCoveredIndividual) > -1)
				WindowVm.SelectedCoveredIndividual = nextSelectedCoveredIndividual;

			EmployeeUiShared.PerformActionWhilePreservingScrollViewerOffsets(coveredIndividualsGrid, () =>
			{
				EmployeeUiShared.ResetCoveredIndividuals(nextSelectedCoveredIndividual != null);
			});
		}

		#endregion Menu Items

		#region Properties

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
					default:
						throw new ArgumentOutOfRangeException(nameof(value));
				}
			}
		}

		private void setHighlights(string columnCategory)
		{
			var properties = new List<string>();

			Action<RadGridView> highlightGrid =
				(grid) =>
				{
					foreach (var col in grid.Columns)
					{
						string category = "";
						string path = "";

						if (col is MyGridViewCheckBoxColumn)
						{
							var myCol = (MyGridViewCheckBoxColumn)col;
							category = myCol.ColumnCategory;
							path = myCol.DataMemberBinding.Path.Path;
						}

						else if (col is MyGridViewCheckableListComboBoxColumn)
						{
							var myCol = (MyGridViewCheckableListComboBoxColumn)col;
							category = myCol.ColumnCategory;
							path = myCol.DataMemberBinding.Path.Path;
						}

						else if (col is MyGridViewComboBoxColumn)
						{
							var myCol = (MyGridViewComboBoxColumn)col;
							category = myCol.ColumnCategory;
							path = myCol.DataMemberBinding.Path.Path;
						}

						else if (col is MyGridViewDataColumn)
						{
							var myCol = (MyGridViewDataColumn)col;
							category = myCol.ColumnCategory;
							path = myCol.DataMemberBinding.Path.Path;
						}
						else if (col is MyGridViewDataColumn2)
						{
							var myCol = (MyGridViewDataColumn2)col;
							category = myCol.ColumnCategory;
							path = myCol.DataMemberBinding.Path.Path;
						}

						else if (col is AcaPreparer.SsnDataColumn)
						{
							var myCol = (AcaPreparer.SsnDataColumn)col;
							category = myCol.ColumnCategory;
							path = myCol.DataMemberBinding.Path.Path;
						}

						else if (col is ZipCodeDataColumn)
						{
							var myCol = (ZipCodeDataColumn)col;
							category = myCol.ColumnCategory;
							path = myCol.DataMemberBinding.Path.Path;
						}

						else if (col is EmpShareDataColumn)
						{
							var myCol = (EmpShareDataColumn)col;
							category = myCol.ColumnCategory;
							path = myCol.DataMemberBinding.Path.Path;
						}

						if (category != columnCategory)
							continue;

						var lastIndexOfPathSep = path.LastIndexOf(".");
						properties.Add(path.Substring(lastIndexOfPathSep + 1));
					}
				};

			highlightGrid(leftGrid);
			highlightGrid(rightGrid);

			foreach (var employeeVm in WindowVm.Employees)
			{
				employeeVm.HighlightedProperties.Clear();

				foreach (var property in properties)
				{
					employeeVm.HighlightedProperties.Add(property);
				}
			}
		}

		#endregion Properties

		#region Events

		private void TabControl_TabChanged(object sender, SelectionChangedEventArgs e)
		{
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

		private void employeeGrids_SelectedCellsChanged(object sender, GridViewSelectedCellsChangedEventArgs e)
		{
			if (EmployeeGridColumnManager.Selector.IsSelectingColumn)
				return;

			if (m_isResettingSelectionUnit)
				return;

			if (m_isResettingSelectedEmployee)
				return;

			EmployeeGridColumnManager.Selector.SelectedColumns.Clear();
			WindowVm.IsColumnSelected = false;

			PreparerWindow.ViewModel.EmployeeViewModel newEmployee = null;
			PreparerWindow.ViewModel.EmployeeViewModel prevEmployee = null;

			if (e.RemovedCells.Count > 0 && e.RemovedCells[0] != null)
				prevEmployee = (PreparerWindow.ViewModel.EmployeeViewModel)e.RemovedCells[0].Item;

			if (e.AddedCells.Count > 0)
				newEmployee = (PreparerWindow.ViewModel.EmployeeViewModel)e.AddedCells[0].Item;

			// Syncretize runs for the previous employee only when it really lost selection.
			// Skipping employees already handled, removed, or marked Deleted avoids repeated runs
			// for one click.
			if (prevEmployee != null && WindowVm.Employees.Contains(prevEmployee) && newEmployee != prevEmployee && prevEmployee != m_previouslySelectedEmployee && prevEmployee.Entity.AcdStatus != AcaSupport.AcdStatus.Deleted)
			{
				this.runEmployeeSyncretize(prevEmployee.Employee);
			}

			m_previouslySelectedEmployee = prevEmployee;

			// Blocks re-entry from this handler, the tab handler and the revalidation handler
			// while the selection is reset.
			m_isResettingSelectedEmployee = true;
			if (!setToRowSelectionMode())
				WindowVm.SelectedEmployee = null;

			WindowVm.SelectedEmployee = newEmployee;

			//square away the data context of the employee entry grid...seems to be destroyed with certain changes
			employeeEntryTab.DataContext = null;
			employeeEntryTab.DataContext = this;

			m_isResettingSelectedEmployee = false;

			EmployeeUiShared.ResetCoveredIndividuals(false);

			EmployeeGridColumnManager.EvaluateEditMenus();
		}

		private bool setToRowSelectionMode()
		{
			var result = true;

			// Column-header selection switches the grids to another selection unit. Any change
			// here sets m_isResettingSelectionUnit so that the change events it raises are
			// ignored. The return value is false if any grid had to be reset.
			if (leftGrid.SelectionUnit != GridViewSelectionUnit.FullRow || leftGrid.SelectionMode != SelectionMode.Single)
			{
				m_isResettingSelectionUnit = true;
				leftGrid.SelectionUnit = GridViewSelectionUnit.FullRow;
				leftGrid.SelectionMode = System.Windows.Controls.SelectionMode.Single;
				m_isResettingSelectionUnit = false;

				result = false;
			}

			if (rightGrid.SelectionUnit != GridViewSelectionUnit.FullRow || rightGrid.SelectionMode != SelectionMode.Single)
			{
				m_isResettingSelectionUnit = true;
				rightGrid.SelectionUnit = GridViewSelectionUnit.FullRow;
				rightGrid.SelectionMode = System.Windows.Controls.SelectionMode.Single;
				m_isResettingSelectionUnit = false;

				result = false;
			}

			return result;
		}

		private void leftGrid_BeginningEdit(object sender, GridViewBeginningEditRoutedEventArgs e)
		{
			setToRowSelectionMode();
			setEditingProperty(e.Cell.DataColumn.DataMemberBinding.Path.Path);

			CoveredIndividualGridColumnManager.Selector.SelectedColumns.Clear();

			m_isLeftGridInEditMode = true;
		}

		private void setEditingProperty(string propertyName)
		{
			clearEditingProperty();

			var prefixSeparatorIndex = propertyName.LastIndexOf(".");
			propertyName = propertyName.Substring(prefixSeparatorIndex + 1);

			if (WindowVm.SelectedEmployee != null)
				WindowVm.SelectedEmployee.EditingProperty = propertyName;
		}

		private void clearEditingProperty()
		{
			WindowVm.Employees.Where(evm => !string.IsNullOrEmpty(evm.EditingProperty)).ToList().ForEach(evm => evm.EditingProperty = "");
		}

		private bool m_isLeftGridInEditMode;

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

		private Dictionary<string, bool> m_employeeSortDirections = new Dictionary<string, bool>();

		private void sort(string propertyName, Dictionary<string, bool> sortDirections)
		{
			// Each sort of the same column flips its direction. The first sort is always
			// ascending.
			var isAscending = true;
			if (m_employeeSortDirections.ContainsKey(propertyName))
				isAscending = !m_employeeSortDirections[propertyName];

			m_employeeSortDirections[propertyName] = isAscending;

			var sortedVms = WindowVm.Employees.ToList();
			sortedVms.Sort((x, y) =>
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
					// String values are compared with string.Compare, which orders a null value
					// before any other.
					var prop1 = x.Entity.Get<string>(propertyName);
					var prop2 = y.Entity.Get<string>(propertyName);

					if (isAscending)
						return string.Compare(prop1, prop2);
					else
						return -string.Compare(prop1, prop2);
				}
			}
			);

			// Both the view-model list and the company's employee list are rebuilt in the same
			// order, keeping the saved order equal to the displayed order.
			WindowVm.Employees.Clear();
			foreach (var vm in sortedVms)
				WindowVm.Employees.Add(vm);

			var company = WindowVm.CompanyVm.Company;
			company.Employees.Clear();
			foreach (var vm in sortedVms)
				company.Employees.Add(vm.Employee);
		}

		private void EmployeeHeader_Click(object sender, MouseButtonEventArgs e)
		{
			EmployeeGridColumnManager.OnColumnHeaderClick((GridViewHeaderCell)((Label)sender).Parent);
		}

		private void EmployeeColumnCut_Click(object sender, RoutedEventArgs e)
		{
			employeeColumnCut();
		}

		private void employeeColumnCut()
		{
			employeeColumnCopy();

			var path = RadGridViewUtility.GetColumnPath(EmployeeGridColumnManager.Selector.SelectedColumns[0]);

			foreach (PreparerWindow.ViewModel.EmployeeViewModel vm in ((RadGridView)((GridViewColumn)EmployeeGridColumnManager.Selector.SelectedColumns[0]).DataControl).Items)
			{
				if (vm.Entity.AcdStatus != AcaSupport.AcdStatus.Deleted)
				{
					EmployeeUiShared.SetEmployeeProperty(vm, path, "");
					ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, vm.Employee);
				}
			}
		}

		private void employeeColumnCopy()
		{
			var path = RadGridViewUtility.GetColumnPath(EmployeeGridColumnManager.Selector.SelectedColumns[0]);
			var employeeGrid = (RadGridView)((GridViewColumn)EmployeeGridColumnManager.Selector.SelectedColumns[0]).DataControl;

			var cells = new System.Text.StringBuilder();
			foreach (PreparerWindow.ViewModel.EmployeeViewModel employeeVm in employeeGrid.Items)
			{
				if (employeeVm.Entity.AcdStatus == AcaSupport.AcdStatus.Deleted)
					continue;
				cells.AppendLine(employeeVm.Entity.Get(path)?.ToString());
			}

			Clipboard.SetDataObject(cells.ToString());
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
			var path = RadGridViewUtility.GetColumnPath(EmployeeGridColumnManager.Selector.SelectedColumns[0]);
			var employeeGrid = (RadGridView)((GridViewColumn)EmployeeGridColumnManager.Selector.SelectedColumns[0]).DataControl;

			// "\r" is removed before splitting on "\n", so CRLF and LF text both produce one entry
			// per line. A trailing newline adds a final empty entry.
			var clipboardLines = Clipboard.GetText().Replace("\r", "").Split("\n".ToCharArray()).ToList();
			if (clipboardLines.Count == 0)
				return;

			var i = 0;
			foreach (PreparerWindow.ViewModel.EmployeeViewModel employeeVm in employeeGrid.Items)
			{
				if (employeeVm.Entity.AcdStatus != AcaSupport.AcdStatus.Deleted)
				{
					// Rows beyond the clipboard's line count are cleared rather than left
					// unchanged. Deleted rows take no line, so lines line up with the non-deleted
					// rows only.
					if (i >= clipboardLines.Count)
						EmployeeUiShared.SetEmployeeProperty(employeeVm, path, "");
					else
						EmployeeUiShared.SetEmployeeProperty(employeeVm, path, clipboardLines[i++]);

					EntityDefManager.Instance.RunSyncretizeHandlers(employeeVm.Employee);
					ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, employeeVm.Employee);
				}
			}
		}

		private void EmployeeColumnFind_Click(object sender, RoutedEventArgs e)
		{
			columnFind();
		}

		private void columnFind()
		{
			if (m_findDialog != null)
				return;

			FindDialog dlg = m_findDialog = new FindDialog { Owner = PreparerWindow.Instance };
			m_findDialog.Closed += (s, e2) => { m_findDialog = null; };

			dlg.Show(false, findText, replaceText);
		}

		private void replaceText(string findText, string replaceText, bool matchCase, bool matchEntireCellContents, bool isReplaceAllSelected)
		{
			findText = findText != null ? findText : "";
			replaceText = replaceText != null ? replaceText : "";

			if (isReplaceAllSelected)
			{
				if (EmployeeGridColumnManager.Selector.SelectedColumns.Count == 0)
					return;

				m_lastSearchColumn = EmployeeGridColumnManager.Selector.SelectedColumns[0];
				var path = m_lastSearchColumn.GetColumnPath();

				foreach (var employeeVm in WindowVm.Employees)
				{
					if (employeeVm.Entity.AcdStatus == AcaSupport.AcdStatus.Deleted)
						continue;
					var value = employeeVm.Entity.Get<string>(path);
					EmployeeUiShared.SetEmployeeProperty(employeeVm, path, executeReplace(value, findText, replaceText, matchCase, matchEntireCellContents));
				}
			}
			else
			{
				if (m_lastSearchColumn == null)
					return;
				if (m_lastFoundEntity == null)
					return;

				var path = m_lastSearchColumn.GetColumnPath();
				var value = m_lastFoundEntity.Get<string>(path);

				EmployeeUiShared.SetEmployeeProperty(EmployeeUiShared.GetEmployeeVm((Employee)m_lastFoundEntity), path, executeReplace(value, findText, replaceText, matchCase, matchEntireCellContents));
			}
		}

		private string executeReplace(string value, string findText, string replaceText, bool matchCase, bool matchEntireCellContents)
		{
			// With matchEntireCellContents, the whole value is swapped only when it equals
			// findText. Otherwise every occurrence inside the value is replaced.
			if (matchEntireCellContents)
				if (matchCase)
					if (findText == value)
						return replaceText;
					else
						return value;
				else if (string.Equals(findText, value, StringComparison.CurrentCultureIgnoreCase))
					return replaceText;
				else
					return value;
			else
			{
				if (value == null)
					return value;

				if (matchCase)
					return findText.Length > 0 ? value.Replace(findText, replaceText) : value;
				else
					return System.Text.RegularExpressions.Regex.Replace(value, System.Text.RegularExpressions.Regex.Escape(findText), replaceText.Replace("$", "$$"), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
			}
		}

		private void findText(string findText, bool matchCase, bool matchEntireCellContents)
		{
			if (EmployeeGridColumnManager.Selector.SelectedColumns.Count != 0)
			{
				m_lastSearchColumn = EmployeeGridColumnManager.Selector.SelectedColumns[0];
				m_lastFoundEntity = null;
			}

			if (m_lastSearchColumn == null)
				return;

			var index = -1;
			var path = m_lastSearchColumn.GetColumnPath();

			if (m_lastFoundEntity != null)
			{
				var lastFoundEmployeeVm = WindowVm.Employees.Where(vm => vm.Entity == m_lastFoundEntity).SingleOrDefault();
				index = WindowVm.Employees.IndexOf(lastFoundEmployeeVm);
			}

			// Search starts one row after the last match and wraps around, so repeated Find steps
			// through every match in turn. With 5 rows and the last match at index 3, the order is
			// 4, 0, 1, 2, 3.
			++index;
			if (index >= WindowVm.Employees.Count)
				index = 0;

			// Gives the rows from index to the end. The wrap-around part is added only when index
			// > 0, so the first pass (index 0) visits each row exactly once.
			var indices = Enumerable.Range(index, WindowVm.Employees.Count - index).ToList();
			if (index > 0)
				indices.AddRange(Enumerable.Range(0, index));

			foreach (var i in indices)
			{
				var employeeVm = WindowVm.Employees[i];
				var value = employeeVm.Entity.Get<string>(path);

				if (getIsSearchMatch(value, findText, matchCase, matchEntireCellContents))
				{
					m_lastFoundEntity = employeeVm.Entity;
					setSelectedEmployee(employeeVm);

					var leftGrid = (RadGridView)m_lastSearchColumn.DataControl;
					leftGrid.CurrentCellInfo = new GridViewCellInfo(employeeVm, m_lastSearchColumn);
					leftGrid.BeginEdit();

					break;
				}
			}
		}

		private bool getIsSearchMatch(string value, string text, bool matchCase, bool matchEntireCellContents)
		{
			if (matchEntireCellContents)
				if (matchCase)
					return text == value;
				else
					return string.Equals(text, value, StringComparison.CurrentCultureIgnoreCase);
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
			employeeColumnSort();
		}

		private void employeeColumnSort()
		{
			var path = RadGridViewUtility.GetColumnPath(EmployeeGridColumnManager.Selector.SelectedColumns[0]);

			sort(path, m_employeeSortDirections);
		}

		private void EmployeeColumnImportCsvFile_Click(object sender, RoutedEventArgs e)
		{
			columnImportCsvFile();
		}

		private void columnImportCsvFile()
		{
			var ofd = new OpenFileDialog();
			ofd.Filter = "All Files|*.*";
			ofd.Title = "Select Import File";

			var userClickedOk = ofd.ShowDialog(PreparerWindow.Instance) ?? false;
			if (!userClickedOk)
				return;

			try
			{
				var lines = System.IO.File.ReadAllLines(ofd.FileName);
				var path = RadGridViewUtility.GetColumnPath(EmployeeGridColumnManager.Selector.SelectedColumns[0]);

				var employees = new Dictionary<PreparerWindow.ViewModel.EmployeeViewModel, string>();
				var bad = new Dictionary<string, string>();
				// The first line that matches no employee is treated as a header and is not
				// reported. After any line matches, every unmatched SSN is collected for the error
				// dialog.
				var isCalledFirstTime = true;

				foreach (var line in lines)
				{
					var parts = line.Split(",".ToCharArray());
					// Lines with no comma are skipped. Only the first two comma-separated fields
					// are used: SSN and value.
					if (parts.Length < 2)
						continue;

					var ssn = parts[0].Replace("-", "");
					var employee = WindowVm.Employees.Where(vm => AsEmployee(vm.Employee).Ssn != null && AsEmployee(vm.Employee).Ssn.Replace("-", "") == ssn).SingleOrDefault();

					if (employee == null)
					{
						if (!isCalledFirstTime)
							bad[ssn] = parts[1];
						continue;
					}

					// If the same SSN appears twice, the later line wins, because the dictionary
					// is keyed by employee.
					employees[employee] = (string)ValueCoercion.Coerce(parts[1], typeof(string));

					isCalledFirstTime = false;
				}

				if (bad.Count > 0)
				{
					// Nothing is written until the user accepts the list of unmatched SSNs.
					// Cancelling leaves every employee unchanged.
					var result = new ImportCsvFileErrorsWindow { Owner = PreparerWindow.Instance }.ShowDialog(bad);
					if (!result)
						return;
				}

				foreach (var pair in employees)
				{
					EmployeeUiShared.SetEmployeeProperty(pair.Key, path, pair.Value);

					EntityDefManager.Instance.RunSyncretizeHandlers(pair.Key.Employee);
					ValidationManager.Instance.ValidateEmployeeData(WindowVm.CompanyVm.Company, pair.Key.Employee);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "Import File", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		#endregion Events

		#region Row Header Event Handlers

		private void EmployeeColumnContextMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			var myLabel = sender as Label;
			if (myLabel == null)
			{
				e.Handled = true;
				return;
			}

			if (!EmployeeGridColumnManager.OnContextMenuOpening((GridViewHeaderCell)myLabel.Parent, myLabel.ContextMenu, myLabel.Content.ToString()))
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

			FindDialog dlg = m_findDialog = new FindDialog { Owner = PreparerWindow.Instance };
			m_findDialog.Closed += (s, e2) =>
			{ m_findDialog = null; };
			dlg.Show(true, findText, replaceText);
		}

		#endregion Row Header Event Handlers

		#region Cell Event Handlers

		#region Keyboard commands

		public void HandleControlKey(Key key)
		{
			// Ctrl shortcuts act only when a grid cell has focus or a column is selected, so text
			// boxes keep their own clipboard behaviour.
			if (Keyboard.FocusedElement.GetType() != typeof(GridViewCell) && EmployeeGridColumnManager.Selector.SelectedColumns.Count == 0 && CoveredIndividualGridColumnManager.Selector.SelectedColumns.Count == 0)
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

		private void EmployeeRowCut_Click(object sender, RoutedEventArgs e)
		{
			employeeRowCut();
		}

		private void employeeRowCut()
		{
			var employee = AsEmployee(((PreparerWindow.ViewModel.EmployeeViewModel)leftGrid.SelectedItem).Employee);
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

		private void employeeRowCopy()
		{
			var employee = ((PreparerWindow.ViewModel.EmployeeViewModel)leftGrid.SelectedItem).Entity;
			if (employee == null)
				return;

			var result = new System.Text.StringBuilder();

			// isFirstCol actually means "first column already skipped". The leading select column
			// has no bound path.
			var isFirstCol = false;
			foreach (GridViewColumn col in leftGrid.Columns)
			{
				if (!isFirstCol)
				{
					isFirstCol = true;
					continue;	// Skip selection checkbox column
				}

				var path = RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)col);
				var value = employee.Get(path);

				if (value == null)
					value = "";

				result.Append(value);
				result.Append("\t");
			}

			foreach (GridViewColumn col in rightGrid.Columns)
			{
				var path = RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)col);
				var value = employee.Get(path);
				
				if (value == null)
					value = "";

				result.Append(value);
				result.Append("\t");
			}

			Clipboard.SetDataObject(result.ToString());
		}

		private void EmployeeRowPaste_Click(object sender, RoutedEventArgs e)
		{
			employeeRowPaste();
		}

		private void employeeRowPaste()
		{
			var employeeVm = (PreparerWindow.ViewModel.EmployeeViewModel)leftGrid.SelectedItem;
			if (employeeVm == null)
				return;
			if (employeeVm.Entity.AcdStatus == AcdStatus.Deleted)
				return;

			// Values are split on tabs and matched to columns in the same left-then-right order as
			// employeeRowCopy, skipping the select column. The copy's trailing tab gives an extra
			// empty entry, which is never used.
			var clipboardParts = Clipboard.GetText().Split("\t".ToCharArray()).ToList();
			if (clipboardParts.Count == 0)
				return;

			var i = 0;

			var isFirstCol = false;
			foreach (GridViewColumn col in leftGrid.Columns)
			{
				if (!isFirstCol)
				{
					isFirstCol = true;
					continue;	// Skip selection checkbox column
				}

				var path = RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)col);

				if (i >= clipboardParts.Count)
					break;
				else
					EmployeeUiShared.SetEmployeeProperty(employeeVm, path, clipboardParts[i++]);
			}

			foreach (GridViewColumn col in rightGrid.Columns)
			{
				if (i >= clipboardParts.Count)
					return;

				var path = RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)col);
				EmployeeUiShared.SetEmployeeProperty(employeeVm, path, clipboardParts[i++]);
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

		#endregion Keyboard commands

		private void EmployeeRowContextMenu_Opened(object sender, RoutedEventArgs e)
		{
			var menu = (ContextMenu)sender;
			var grid = (RowNumberPresenter)menu.PlacementTarget;
			var cell = (GridViewCell)grid.Parent;
			var row = (RadRowItem)cell.ParentRow;
			var vm = (PreparerWindow.ViewModel.EmployeeViewModel)row.Item;

			setSelectedEmployee(vm);

			if (WindowVm.IsCorrectionMode)
				menu.Items.OfType<MenuItem>().Where(m => m.Header.ToString().StartsWith("Remove Multiple")).SingleOrDefault().IsEnabled = false;
		}

		private void CoveredIndividualColumnCopy_Click(object sender, RoutedEventArgs e)
		{
			coveredIndividualColumnCopy();
		}

		private void coveredIndividualColumnCopy()
		{
			var path = RadGridViewUtility.GetColumnPath(CoveredIndividualGridColumnManager.Selector.SelectedColumns[0]);
			var grid = (RadGridView)((GridViewColumn)CoveredIndividualGridColumnManager.Selector.SelectedColumns[0]).DataControl;

			var cells = new System.Text.StringBuilder();
			foreach (PreparerWindow.ViewModel.CoveredIndividualViewModel vm in grid.Items)
			{
				if (vm.Entity.GetIsDisabledField(path) || vm.Entity.AcdStatus == AcaSupport.AcdStatus.Deleted)
					continue;
				cells.AppendLine(vm.Entity.Get(path)?.ToString());
			}

			Clipboard.SetDataObject(cells.ToString());
		}

		private void CoveredIndividualColumnPaste_Click(object sender, RoutedEventArgs e)
		{
			coveredIndividualColumnPaste();
		}

		private void coveredIndividualColumnPaste()
		{
			var path = RadGridViewUtility.GetColumnPath(CoveredIndividualGridColumnManager.Selector.SelectedColumns[0]);
			var grid = (RadGridView)((GridViewColumn)CoveredIndividualGridColumnManager.Selector.SelectedColumns[0]).DataControl;

			var clipboardLines = Clipboard.GetText().Replace("\r", "").Split("\n".ToCharArray()).ToList();
			if (clipboardLines.Count == 0)
				return;

			// The paste is refused when there are fewer lines than editable rows. Extra lines are
			// ignored.
			var availablePasteSlots = grid.Items.OfType<PreparerWindow.ViewModel.CoveredIndividualViewModel>().Count(ci => !ci.Entity.GetIsDisabledField(path) && ci.Entity.AcdStatus != AcaSupport.AcdStatus.Deleted);
			if (clipboardLines.Count < availablePasteSlots)
			{
				MessageBox.Show("The clipboard contains fewer items than the grid.  Unable to paste.", "Paste Clipboard", MessageBoxButton.OK, MessageBoxImage.Hand);
				return;
			}

			var i = 0;
			foreach (PreparerWindow.ViewModel.CoveredIndividualViewModel vm in grid.Items)
			{
				// Deleted rows do not count toward availablePasteSlots above and do not consume a
				// line here.
				if (!vm.Entity.GetIsDisabledField(path) && vm.Entity.AcdStatus != AcaSupport.AcdStatus.Deleted)
				{
					vm.Entity.Set(path, clipboardLines[i++]);

					EntityDefManager.Instance.RunSyncretizeHandlers(vm.CoveredIndividual);
					ValidationManager.Instance.ValidateCoveredIndividualData(
						WindowVm.CompanyVm.Company, 
						WindowVm.SelectedEmployee.Employee, 
						vm.CoveredIndividual);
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

			coveredIndividualRowCopy();

			foreach (PreparerWindow.ViewModel.CoveredIndividualViewModel selected in coveredIndividualsGrid.SelectedItems)
			{
				if (selected.Entity.AcdStatus != AcaSupport.AcdStatus.Deleted)
				{
					var isFirstCol = false;
					foreach (GridViewColumn col in coveredIndividualsGrid.Columns)
					{
						if (!isFirstCol)
						{
							isFirstCol = true;
							continue;	// skip selection checkbox column
						}

						var path = RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)col);
						if (!selected.Entity.GetIsDisabledField(path))
							selected.Entity.Set(path, "");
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
			var result = new System.Text.StringBuilder();

			foreach (PreparerWindow.ViewModel.CoveredIndividualViewModel vm in coveredIndividualsGrid.Items)
			{
				// Rows are written in grid order, not selection order. Each row ends with a tab
				// then "\n".
				if (coveredIndividualsGrid.SelectedItems.Contains(vm))
				{
					var isFirstCol = false;
					foreach (GridViewColumn col in coveredIndividualsGrid.Columns)
					{
						if (!isFirstCol)
						{
							isFirstCol = true;
							continue;	// skip selection checkbox column
						}

						var path = RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)col);
						var value = vm.Entity.Get(path);

						if (value == null)
							value = "";

						result.Append(value);
						result.Append("\t");
					}

					result.Append("\n");
				}
			}

			Clipboard.SetDataObject(result.ToString());
		}

		private void CoveredIndividualRowPaste_Click(object sender, RoutedEventArgs e)
		{
			coveredIndividualRowPaste();
		}

		private void coveredIndividualRowPaste()
		{
			var clipboardRows = Clipboard.GetText().Replace("\r", "").Split("\n".ToCharArray()).ToList();
			if (clipboardRows.Count == 0)
				return;

			// Only the first clipboard line is pasted, into the single selected row.
			var clipboardRow = clipboardRows[0].TrimEnd();
			if (clipboardRow == "")
				return;

			var vm = (PreparerWindow.ViewModel.CoveredIndividualViewModel)coveredIndividualsGrid.SelectedItem;
			if (vm.Entity.AcdStatus == AcaSupport.AcdStatus.Deleted)
				return;

			var clipboardParts = clipboardRow.Split("\t".ToCharArray()).ToList();
			if (clipboardParts.Count == 0)
				return;

			var i = 0;
			var isFirstCol = false;

			foreach (GridViewColumn col in coveredIndividualsGrid.Columns)
			{
				if (!isFirstCol)
				{
					isFirstCol = true;
					continue;	// skip selection checkbox column
				}

				// Disabled fields still consume their clipboard value, so each value stays with
				// its own column.
				if (i >= clipboardParts.Count)
					return;

				var path = RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)col);
				if (!vm.Entity.GetIsDisabledField(path))
					vm.Entity.Set(path, clipboardParts[i]);
				i++;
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
			var menu = (ContextMenu)sender;
			var grid = (RowNumberPresenter)menu.PlacementTarget;
			var cell = (GridViewCell)grid.Parent;
			var row = (RadRowItem)cell.ParentRow;
			var vm = (PreparerWindow.ViewModel.CoveredIndividualViewModel)row.Item;

			if (!coveredIndividualsGrid.SelectedItems.Contains(vm))
				coveredIndividualsGrid.SelectedItem = vm;

			var employee = AsCoveredIndividual(vm.CoveredIndividual);
			var selectedEmployee = AsEmployee(WindowVm.SelectedEmployee.Employee);

			((MenuItem)LogicalTreeHelper.FindLogicalNode(menu, "coveredIndividualCutMenuItem")).IsEnabled = !employee.IsEmployee;
			((MenuItem)LogicalTreeHelper.FindLogicalNode(menu, "coveredIndividualCopyMenuItem")).IsEnabled = !employee.IsEmployee;
			((MenuItem)LogicalTreeHelper.FindLogicalNode(menu, "coveredIndividualPasteMenuItem")).IsEnabled = !employee.IsEmployee;
		}

		private void CoveredIndividualColumnCut_Click(object sender, RoutedEventArgs e)
		{
			coveredIndividualColumnCut();
		}

		private void coveredIndividualColumnCut()
		{
			coveredIndividualColumnCopy();
			var path = RadGridViewUtility.GetColumnPath(CoveredIndividualGridColumnManager.Selector.SelectedColumns[0]);

			foreach (PreparerWindow.ViewModel.CoveredIndividualViewModel vm in ((RadGridView)((GridViewColumn)CoveredIndividualGridColumnManager.Selector.SelectedColumns[0]).DataControl).Items)
			{
				if (!((CoveredIndividual)vm.Entity).IsEmployee && vm.Entity.AcdStatus != AcaSupport.AcdStatus.Deleted)
				{
					vm.Entity.Set(path, "");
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

		#endregion Cell Event Handlers

		#region Selection events

		private void CoveredIndividualsGrid_SelectedCellsChanged(object sender, GridViewSelectedCellsChangedEventArgs e)
		{
			if (CoveredIndividualGridColumnManager.Selector.IsSelectingColumn)
				return;

			if (m_isResettingSelectionUnit)
				return;

			if (m_isResettingSelectedCoveredIndividual)
				return;

			CoveredIndividualGridColumnManager.Selector.SelectedColumns.Clear();

			PreparerWindow.ViewModel.CoveredIndividualViewModel newCoveredIndividual = null;
			PreparerWindow.ViewModel.CoveredIndividualViewModel prevCoveredIndividual = null;

			if (e.RemovedCells.Count > 0 && e.RemovedCells[0] != null)
				prevCoveredIndividual = (PreparerWindow.ViewModel.CoveredIndividualViewModel)e.RemovedCells[0].Item;

			if (e.AddedCells.Count > 0)
				newCoveredIndividual = (PreparerWindow.ViewModel.CoveredIndividualViewModel)e.AddedCells[0].Item;

			// The row being left is synchronised and revalidated only when it is still in the
			// list, was not just handled on the previous change, and differs from the new row.
			// This prevents repeated work when one click raises several cell changes.
			if (prevCoveredIndividual != null && WindowVm.CoveredIndividuals.Contains(prevCoveredIndividual) && newCoveredIndividual != prevCoveredIndividual && prevCoveredIndividual != m_previouslySelectedCoveredIndividual)
			{
				EntityDefManager.Instance.RunSyncretizeHandlers(prevCoveredIndividual.CoveredIndividual);
				ValidationManager.Instance.ValidateCoveredIndividualData(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee, prevCoveredIndividual.CoveredIndividual);
				ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);
			}

			m_previouslySelectedCoveredIndividual = prevCoveredIndividual;

			// The flag blocks this handler from running again while selection mode and
			// SelectedCoveredIndividual are being changed below.
			m_isResettingSelectedCoveredIndividual = true;
			// If the grid had to be switched back to full-row mode, the selection is cleared first
			// so setting it again raises a change notification.
			if (!setToRowSelectionMode2())
				WindowVm.SelectedCoveredIndividual = null;

			WindowVm.SelectedCoveredIndividual = newCoveredIndividual;

			m_isResettingSelectedCoveredIndividual = false;
		}

		private bool setToRowSelectionMode2()
		{
			var result = true;

			if (coveredIndividualsGrid.SelectionUnit != GridViewSelectionUnit.FullRow || coveredIndividualsGrid.SelectionMode != SelectionMode.Single)
			{
				m_isResettingSelectionUnit = true;
				coveredIndividualsGrid.SelectionUnit = GridViewSelectionUnit.FullRow;
				// Unlike the employee grids, this grid returns to Extended mode so that several
				// covered individuals can be cut or copied at once.
				coveredIndividualsGrid.SelectionMode = System.Windows.Controls.SelectionMode.Extended;
				m_isResettingSelectionUnit = false;

				result = false;
			}

			return result;
		}

		#endregion Selection events

		private void CoveredIndividualColumnContextMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			var myLabel = (Label)sender;
			var dataColumn = ((GridViewHeaderCell)myLabel.Parent).DataColumn;

			if (!CoveredIndividualGridColumnManager.Selector.SelectedColumns.Contains(dataColumn))
				CoveredIndividualGridColumnManager.OnColumnHeaderClick((GridViewHeaderCell)myLabel.Parent);

			var selectDeselectLink = (MenuItem)LogicalTreeHelper.FindLogicalNode(myLabel.ContextMenu, "coveredIndividualSelectDeselectMenuItem");

			// The Select/Deselect All option appears only for boolean columns. The first row's
			// value is used as the type sample.
			if (WindowVm.CoveredIndividuals.Count == 0)
			{
				selectDeselectLink.Visibility = Visibility.Collapsed;
				return;
			}

			var path = dataColumn.GetColumnPath();
			var value = WindowVm.CoveredIndividuals[0].Entity.Get(path);
			if (value == null || value.GetType() != typeof(bool))
			{
				selectDeselectLink.Visibility = Visibility.Collapsed;
				return;
			}

			selectDeselectLink.Visibility = Visibility.Visible;
		}

		private void FirstEmployeeButton_Click(object sender, RoutedEventArgs e)
		{
			if (WindowVm.SelectedEmployee == null || WindowVm.Employees.Count == 0)
				return;

			WindowVm.SelectedEmployee = WindowVm.Employees[0];
			leftGrid.ScrollIntoView(WindowVm.SelectedEmployee);
		}

		private void PrevEmployeeButton_Click(object sender, RoutedEventArgs e)
		{
			if (WindowVm.SelectedEmployee == null || WindowVm.Employees.Count == 0)
				return;

			var index = WindowVm.Employees.IndexOf(WindowVm.SelectedEmployee);
			if (index == 0)
				return;

			WindowVm.SelectedEmployee = WindowVm.Employees[index - 1];
			leftGrid.ScrollIntoView(WindowVm.SelectedEmployee);
		}

		private void NextEmployeeButton_Click(object sender, RoutedEventArgs e)
		{
			if (WindowVm.SelectedEmployee == null || WindowVm.Employees.Count == 0)
				return;

			var index = WindowVm.Employees.IndexOf(WindowVm.SelectedEmployee);
			if (index == WindowVm.Employees.Count - 1)
				return;

			WindowVm.SelectedEmployee = WindowVm.Employees[index + 1];
			leftGrid.ScrollIntoView(WindowVm.SelectedEmployee);
		}

		private void LastEmployeeButton_Click(object sender, RoutedEventArgs e)
		{
			if (WindowVm.SelectedEmployee == null || WindowVm.Employees.Count == 0)
				return;

			WindowVm.SelectedEmployee = WindowVm.Employees[WindowVm.Employees.Count - 1];
			leftGrid.ScrollIntoView(WindowVm.SelectedEmployee);
		}

		/// <summary>
		/// Ctrl combinations other than A, C, V, X and Z are swallowed before the grid sees them.
		/// </summary>
		private void grid_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			// If not one of the special RadGridView keyboard commands
			if ((Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.Control)
				return;

			// These are allowed in cell edit mode
			switch (e.Key)
			{
				case Key.A:
				case Key.C:
				case Key.V:
				case Key.X:
				case Key.Z:
					return;
			}

			// Block all other keys:
			// Ctrl+Dash, Ctrl+Delete, Ctrl+End, Ctrl+Equals, Ctrl+PgDown, Ctrl+PgUp, Ctrl+Space, Ctrl+;
			e.Handled = true;
		}

		#region Preparing cell for edit

		private void grid_PreparingCellForEdit(object sender, GridViewPreparingCellForEditEventArgs e)
		{
			// The error check compares against the error brushes by reference, so it detects only
			// cells whose background is one of those resources.
			var isErrCell = false;

			var parent = e.EditingElement.ParentOfType<GridViewCell>();
			System.Windows.Media.Brush parentBrush = null;
			if (parent != null)
			{
				// Deleted rows are never editable.
				if (((PreparerWindow.ViewModel.EntityViewModel)parent.DataContext).Entity.AcdStatus == AcaSupport.AcdStatus.Deleted)
				{
					e.Cancel = true;
					parent.IsInEditMode = false;
					return;
				}

				parentBrush = parent.Background;
			}
			isErrCell = (parentBrush != null) && (parentBrush == this.TryFindResource("ErrorBackgroundBrush") || parentBrush == this.TryFindResource("HighlightedErrorBackgroundBrush"));

			e.EditingElement.SnapsToDevicePixels = true;

			_prepareCheckBoxCell(e, e.EditingElement as CheckBox, parent, isErrCell);
			_prepareTextBoxCell(e, e.EditingElement as TextBox, parent, isErrCell);
			_prepareComboBoxCell(e, e.EditingElement as ComboBox, parent, isErrCell);
		}

		private void _prepareCheckBoxCell(GridViewPreparingCellForEditEventArgs e, CheckBox checkBox, GridViewCell parent, bool isErrCell)
		{
			if (checkBox == null)
				return;

			checkBox.DataContext = parent.DataContext;
			checkBox.Margin = new Thickness(1.2, 0, 0, 0);
			checkBox.Width = 14.4;
			checkBox.HorizontalAlignment = HorizontalAlignment.Center;
			checkBox.VerticalAlignment = VerticalAlignment.Stretch;

			// Only a click on the box itself opens the editor and changes the value.
			bool isMouseOver = checkBox.GetIsMouseOverElement(new Thickness(0, 0, -0.4, 0));

			if (isErrCell)
			{
				var oldValue = checkBox.IsChecked.Value;

				Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new Action(() =>
				{
					if (isMouseOver && checkBox.IsChecked == oldValue)
					{
						checkBox.IsChecked = !checkBox.IsChecked;
						checkBox.GetBindingExpression(CheckBox.IsCheckedProperty)?.UpdateSource();
					}

					// A forced property change clears the error background of the cell.
					((PreparerWindow.ViewModel.EntityViewModel)e.Row.DataContext).Entity.FireForcePropertyChanged(RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)parent.Column), checkBox.IsChecked);
				}));
			}

			if (!isMouseOver)
				e.Cancel = true;

			checkBox.KeyUp += (s, e2) =>
			{
				if (e2.Key == Key.D1 || e2.Key == Key.X)
					checkBox.IsChecked = !checkBox.IsChecked;
			};

			// Each toggle updates the entity at once, not only when the cell edit is committed.
			checkBox.SetBinding(CheckBox.IsCheckedProperty, new Binding(((GridViewBoundColumnBase)e.Column).DataMemberBinding.Path.Path) { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });

			checkBox.Checked += (s2, e2) =>
			{
				var currentGrid = (RadGridView)e.Column.DataControl;
				if (currentGrid == leftGrid || currentGrid == rightGrid)
					validateSelectedEmployee();
				else
					validateSelectedCoveredIndividual();
			};
		}

		private void _prepareTextBoxCell(GridViewPreparingCellForEditEventArgs e, TextBox textBox, GridViewCell parent, bool isErrCell)
		{
			if (textBox == null)
				return;

			// Ensure text box gets same context as cell, i.e. Employee or CIViewModel
			textBox.DataContext = parent.DataContext;

			// This a hack to prevent the validation error from being
			// applied multiple times to the same cell.
			if (isErrCell)
				((PreparerWindow.ViewModel.EntityViewModel)e.Row.DataContext).Entity.FireForcePropertyChanged(RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)parent.Column), textBox.Text);

			textBox.Padding = new Thickness(1, 4, 0, 0);
			// Columns formatted as "0.00" hold money and are right-aligned.
			textBox.TextAlignment = ((GridViewBoundColumnBase)e.Column).DataFormatString == "0.00" ? TextAlignment.Right : TextAlignment.Left;

			textBox.FontWeight = System.Windows.FontWeights.Normal;
			// A handler is added each time a cell is prepared. It revalidates the employee or the
			// covered individual depending on which grid owns the column.
			textBox.LostFocus +=
				(s2, e2) =>
				{
					var myGrid = (RadGridView)e.Column.DataControl;

					if (myGrid == leftGrid || myGrid == rightGrid)
						validateSelectedEmployee();
					else
						validateSelectedCoveredIndividual();
				};
		}

		private void _prepareComboBoxCell(GridViewPreparingCellForEditEventArgs e, ComboBox comboBox, GridViewCell parent, bool isErrCell)
		{
			if (comboBox == null)
				return;

			// Ensure combo box gets same context as cell, i.e. Employee or CIViewModel
			comboBox.DataContext = parent.DataContext;

			// This a hack to prevent the validation error from being
			// applied multiple times to the same cell.
			if (isErrCell)
				((PreparerWindow.ViewModel.EntityViewModel)e.Row.DataContext).Entity.FireForcePropertyChanged(parent.DataColumn.GetColumnPath(), comboBox.SelectedValue);

			comboBox.Padding = new Thickness(8, 2, 0, 0);
			comboBox.FontWeight = System.Windows.FontWeights.Normal;
			comboBox.SelectionChanged += (s2, e2) =>
			{
				var myGrid = (RadGridView)e.Column.DataControl;

				if (myGrid == leftGrid || myGrid == rightGrid)
					validateSelectedEmployee();
				else
					validateSelectedCoveredIndividual();
			};

			// Set custom item template for country combobox to show code and
			// country name when dropdown list is open
			if (parent.DataColumn.GetColumnPath() == "CountryCode")
			{
				var factory = new FrameworkElementFactory(typeof(StackPanel));
				factory.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);

				var textbox = new FrameworkElementFactory(typeof(TextBlock));
				textbox.SetValue(TextBlock.WidthProperty, 20.0);
				textbox.SetBinding(TextBlock.TextProperty, new Binding());
				factory.AppendChild(textbox);

				var dash = new FrameworkElementFactory(typeof(TextBlock));
				dash.SetValue(TextBlock.TextProperty, " - ");
				factory.AppendChild(dash);

				var converter = new FrameworkElementFactory(typeof(TextBlock));
				converter.SetBinding(TextBlock.TextProperty, new Binding { Converter = new CountryCodeToCountryNameConverter() });
				factory.AppendChild(converter);

				var dataTemplate = new DataTemplate();
				dataTemplate.VisualTree = factory;

				comboBox.ItemTemplate = dataTemplate;
			}
		}

		private void validateSelectedCoveredIndividual()
		{
			if (WindowVm.SelectedCoveredIndividual != null)
			{
				ValidationManager.Instance.ValidateCoveredIndividualData(WindowVm.CompanyVm.Company, WindowVm.SelectedEmployee.Employee, WindowVm.SelectedCoveredIndividual.CoveredIndividual);
				ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);
			}

			EmployeeUiShared.ResetSelectedEmployeeHasCoveredIndividualErrors();
		}

		#endregion Preparing cell for edit

		#region Misc event handlers

		private void mainControl_Loaded(object sender, RoutedEventArgs e)
		{
			HelpIntegration.HookUiHelp(this, true);
		}

		private void EmployeeColumnSelectDeselectAll_Click(object sender, RoutedEventArgs e)
		{
			var path = RadGridViewUtility.GetColumnPath(EmployeeGridColumnManager.Selector.SelectedColumns[0]);

			var removeCoveredIndividuals = false;
			if (path == "IsEmployerSponsoredSelfInsured")
			{
				// Reads the first employee's value to decide the direction of the toggle. Turning
				// self-insured off, which is allowed only after confirmation, removes all covered
				// individuals.
				var isSelfInsured = (bool)PreparerWindow.Instance.Vm.Employees[0].Entity.Get(path);
				if (isSelfInsured)
				{
					var result = new CoveredIndividualRejectionAlertWindow4 { Owner = PreparerWindow.Instance }.ShowDialog();
					if (result.HasValue && result.Value)
						removeCoveredIndividuals = true;
					else
						return;
				}
			}

			EmployeeUiShared.SelectDeselectAll(path);

			if (removeCoveredIndividuals)
			{
				foreach (var employeeVm in WindowVm.Employees)
				{
					if (AcaSupport.Entity.IsChangeTrackingEnabled)
					{
						foreach (var coveredIndividual in employeeVm.Employee.CoveredIndividuals)
							coveredIndividual.AcdStatus = AcdStatus.Deleted;
					}
					else
						employeeVm.Employee.CoveredIndividuals.Clear();

					employeeVm.CoveredIndividualCount = 0;
				}

				EmployeeUiShared.ResetCoveredIndividuals(false);
				WindowVm.HasCoveredIndividuals = false;
			}
		}

		private void CoveredIndividualColumnSelectDeselectAll(object sender, RoutedEventArgs e)
		{
			var path = RadGridViewUtility.GetColumnPath(CoveredIndividualGridColumnManager.Selector.SelectedColumns[0]);

			// Invert the first item, set all items to that value

			var invert = WindowVm.CoveredIndividuals[0].Entity.Get(path);

			foreach (var vm in WindowVm.CoveredIndividuals)
			{
				vm.Entity.Set(path, !((bool)invert));
				ValidationManager.Instance.ValidateCoveredIndividualData(PreparerWindow.Instance.Vm.CompanyVm.Company, PreparerWindow.Instance.Vm.SelectedEmployee.Employee, vm.CoveredIndividual);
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

		private void validateSelectedEmployee()
		{
			if (WindowVm.SelectedEmployee == null)
				return;

			ValidationManager.Instance.ValidateEmployeeData(WindowVm.CompanyVm.Company, WindowVm.SelectedEmployee.Employee);
		}

		private string formatSsn(string ssn)
		{
			// Only exactly nine digits, after dashes are removed, are reformatted as 3-2-4.
			// "123456789" becomes "123-45-6789". Any other input is returned exactly as typed.
			var output = ssn.Trim().Replace("-", "");
			if (!System.Text.RegularExpressions.Regex.IsMatch(output, @"^[0-9]{9}$"))
				return ssn;

			output = output.Substring(0, 3) + "-" + output.Substring(3, 2) + "-" + output.Substring(5);

			return output;
		}

		private void EmpShareTextBox_LostFocus(object sender, RoutedEventArgs e)
		{
			var tb = (TextBox)sender;
			tb.Text = formatDollars(tb.Text);

			validateSelectedEmployee();
		}

		private string formatDollars(string text)
		{
			var output = text.Trim();

			if (output == "")
				return output;

			decimal temp;
			if (!decimal.TryParse(output, out temp))
				return output;

			// Cuts to two decimal places without rounding. 12.349 becomes 12.34, and -1.239
			// becomes -1.23. Text that is not a number is returned trimmed but otherwise
			// unchanged.
			temp = decimal.Truncate(temp * 100) * 0.01m;

			return temp.ToString();
		}

		private void ZipCodeTextBox_LostFocus(object sender, RoutedEventArgs e)
		{
			var tb = (TextBox)sender;
			tb.Text = formatZipCode(tb.Text);

			validateSelectedEmployee();
		}

		private string formatZipCode(string zipCode)
		{
			// Accepts 5 to 9 digits. Five digits stay as they are. Longer values get a dash after
			// the fifth digit, so "123456789" becomes "12345-6789" and "1234567" becomes
			// "12345-67".
			var output = zipCode.Trim().Replace("-", "");
			if (!System.Text.RegularExpressions.Regex.IsMatch(output, @"^[0-9]{5,9}$"))
				return zipCode;

			if (output.Length == 5)
				return output;

			output = output.Substring(0, 5) + "-" + output.Substring(5);

			return output;
		}

		private void CoveredIndividualsGrid_ToolTipOpening(object sender, ToolTipEventArgs e)
		{
			e.Handled = true;

			var eventCaller = (FrameworkElement)sender;
			var gridViewCell = (GridViewCell)eventCaller.TemplatedParent;
			var viewModel = (PreparerWindow.ViewModel.EntityViewModel)gridViewCell.DataContext;

			if (viewModel == null)
			{
				eventCaller.ToolTip = " ";
				return;
			}

			var columnType = gridViewCell.DataColumn;
			var property = columnType.GetColumnPath();

			var errRec = (from err in viewModel.ValidationErrors
						  where err.PropertyName == property
								&& err.StepIndex <= PreparerWindow.Instance.Vm.CurrentStep.StepIndex
						  select err).FirstOrDefault();

			if (errRec == null)
			{
				eventCaller.ToolTip = " ";
				return;
			}

			if (!string.IsNullOrEmpty(errRec.HoverText))
			{
				e.Handled = false;
				eventCaller.ToolTip = errRec.HoverText;
			}
		}

		private void coveredIndividualsGrid_BeginningEdit(object sender, GridViewBeginningEditRoutedEventArgs e)
		{
			EmployeeGridColumnManager.Selector.SelectedColumns.Clear();

			var vm = (PreparerWindow.ViewModel.CoveredIndividualViewModel)e.Cell.DataContext;
			// An employee's own row in the covered-individual grid cannot have its identity fields
			// edited.
			if (AsCoveredIndividual(vm.CoveredIndividual).IsEmployee)
			{
				var path = e.Cell.DataColumn.GetColumnPath();
				if (path == "Ssn" || path == "Dob" || path == "FirstName" || path == "MiddleName" || path == "LastName" || path == "Suffix")
					e.Cancel = true;
			}
		}

		private void DefaultEmployeeTextbox_LostFocus(object sender, RoutedEventArgs e)
		{
			validateSelectedEmployee();
		}

		private void EmployeeControl_Revalidate(object sender, RoutedEventArgs e)
		{
			if (!IsLoaded)
				return;

			if (m_isResettingSelectedEmployee)
				return;

			validateSelectedEmployee();
		}

		#endregion Misc event handlers
		#region Quickbar Event Handler

		private void EmployeeRowDeleteMultiple_Click(object sender, RoutedEventArgs e)
		{
			RemoveMultipleEmployees();
		}

		public void HandleMenu(MenuItem menu)
		{
		}

		#region Remove/Add Multiple Menu Item
		public void RemoveMultipleEmployees()
		{
			if (WindowVm.IsCorrectionMode)
				return;

			new RemoveMultipleEmployeesWindow() { Owner = PreparerWindow.Instance }.ShowDialog(m_acaDoc.Company);

			// Resetting DataContext makes both grids bind again after the dialog removes
			// employees.
			var tempDataContext = leftGrid.DataContext;
			leftGrid.DataContext = null;
			leftGrid.DataContext = tempDataContext;

			rightGrid.DataContext = null;
			rightGrid.DataContext = tempDataContext;
		}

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

		public void AddMultipleEmployees()
		{
			var numOfEmployeesToAdd = 0;
			var status = new AddMultipleEmployeesWindow() { Owner = PreparerWindow.Instance }.ShowDialog(ref numOfEmployeesToAdd);
			if (!status)
				return;

			PreparerWindow.ViewModel.EmployeeViewModel firstEmployeeVm = null;

			for (var i = 0; i < numOfEmployeesToAdd; i++)
			{
				var employeeVm = addEmployee();

				if (i == 0)
					firstEmployeeVm = employeeVm;
			}

			leftGrid.ScrollIntoView(firstEmployeeVm);
			tabControl.SelectedItem = employeeEntryTab;

			ssnTextbox.Focus();
		}

		public void AddMultipleCoveredIndividuals()
		{
			var numOfCoveredIndividualsToAdd = 0;
			var status = new AddMultipleCoveredIndividualsWindow() { Owner = PreparerWindow.Instance }.ShowDialog(ref numOfCoveredIndividualsToAdd);
			if (!status)
				return;

			PreparerWindow.ViewModel.CoveredIndividualViewModel firstCoveredIndividualVm = null;

			for (var i = 0; i < numOfCoveredIndividualsToAdd; i++)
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

		#endregion Remove/Add Multiple Menu Item

		private void setSelectedEmployee(PreparerWindow.ViewModel.EmployeeViewModel employeeVm)
		{
			// The previous flag value is restored rather than set to false, so a caller that
			// already set the flag keeps it.
			var prevVal = m_isResettingSelectedEmployee;

			m_isResettingSelectedEmployee = true;
			leftGrid.SelectedItem = employeeVm;
			WindowVm.SelectedEmployee = employeeVm;

			EmployeeUiShared.ResetCoveredIndividuals(false);

			m_isResettingSelectedEmployee = prevVal;
		}

		private void SelfInsuredCheckBox_Checked(object sender, RoutedEventArgs e)
		{
			if (m_isResettingSelectedEmployee)
				return;

			if (!AcaSupport.Entity.IsChangeTrackingEnabled)
				EmployeeUiShared.ApplySpecialCoveredIndividualBehavior(WindowVm.SelectedEmployee, true);

			validateSelectedEmployee();
		}

		private void SelfInsuredCheckBox_Unchecked(object sender, RoutedEventArgs e)
		{
			if (m_isResettingSelectedEmployee)
				return;

			// A covered individual with the employee's own SSN does not count. Declining the
			// prompt sets self-insured back to true.
			if (WindowVm.SelectedEmployee.Employee.CoveredIndividuals.Any(ci => (AsCoveredIndividual(ci).Ssn ?? "").Replace("-", "") != (AsEmployee(WindowVm.SelectedEmployee.Employee).Ssn ?? "").Replace("-", "") && ci.AcdStatus != AcaSupport.AcdStatus.Deleted && ci.AcdStatus != AcaSupport.AcdStatus.ForDeletion))
			{
				var cviawResult = new CoveredIndividualRejectionAlertWindow3 { Owner = PreparerWindow.Instance }.ShowDialog();
				
				if (cviawResult.HasValue && cviawResult.Value)
				{
					if (AcaSupport.Entity.IsChangeTrackingEnabled)
						foreach (var coveredIndividual in WindowVm.SelectedEmployee.Employee.CoveredIndividuals)
							coveredIndividual.AcdStatus = AcdStatus.Deleted;
					else
						WindowVm.SelectedEmployee.Employee.CoveredIndividuals.Clear();
					
					WindowVm.SelectedEmployee.CoveredIndividualCount = 0;
					PreparerWindow.Instance.Vm.HasCoveredIndividuals = false;
					WindowVm.CoveredIndividuals.Clear();

					EmployeeUiShared.ResetCoveredIndividuals(false);
				}
				else
					AsEmployee(WindowVm.SelectedEmployee.Employee).IsEmployerSponsoredSelfInsured = true;
			}
			else if (!AcaSupport.Entity.IsChangeTrackingEnabled)
				EmployeeUiShared.ApplySpecialCoveredIndividualBehavior(WindowVm.SelectedEmployee, false);

			validateSelectedEmployee();
		}

		private void handleEmployeeEntryDestinationStatesChecksChanged(object sender, CheckableListComboBox.ChecksChangedEventArgs e)
		{
			if (WindowVm?.SelectedEmployee?.Entity == null)
				return;
			// Checks are saved only while the dropdown is open, so loading values into the control
			// does not write them back.
			if (!clcbEmployeeEntry_DestinationStates.IsDropDownOpen)
				return;

			WindowVm.SelectedEmployee.Entity.Set("DestinationState", clcbEmployeeEntry_DestinationStates.GetSaveString(ListComboBoxItemData.SaveDataStyles.AllValues));

			foreach (var check in e.CheckItems)
			{
				if (check.NewValue == true)
				{
					SessionEdits.AddEmployeeDestinationState(
							WindowVm.SelectedEmployee.Entity,
							((DestinationStateData)check.CheckItem).DestinationStateCode
						);
				}
				else
				{
					SessionEdits.RemoveEmployeeDestinationState(
							WindowVm.SelectedEmployee.Entity,
							((DestinationStateData)check.CheckItem).DestinationStateCode
						);
				}

			    // validate
			    ValidationManager.Instance.ValidateSpecificEmployeeData(
			        "DestinationState", 
                    PreparerWindow.Instance.Vm.CompanyVm.Company, 
                    (Employee)WindowVm.SelectedEmployee.Entity,
			        true);
			}
		}

		private void ClcbEmployeeEntry_DestinationStates_ItemsSourceChanged(DependencyPropertyChangedEventArgs obj)
		{
			CheckableListComboBoxHelpers.UpdateClcbItemsIsEnabledBindings(clcbEmployeeEntry_DestinationStates);
		}

		private void ClcbEmployeeEntry_DestinationStates_DropDownOpened(object sender, EventArgs e)
		{
			CheckableListComboBoxHelpers.UpdateClcbItemsIsEnabledBindings(clcbEmployeeEntry_DestinationStates);

			// The handler is removed before being added so that repeated opens never attach it
			// twice.
			clcbEmployeeEntry_DestinationStates.ChecksChanged -= handleEmployeeEntryDestinationStatesChecksChanged;
			clcbEmployeeEntry_DestinationStates.ChecksChanged += handleEmployeeEntryDestinationStatesChecksChanged;
		}

		private void ClcbEmployeeEntry_DestinationStates_DropDownClosed(object sender, EventArgs e)
		{
			clcbEmployeeEntry_DestinationStates.ChecksChanged -= handleEmployeeEntryDestinationStatesChecksChanged;
		}

		private void updateEmployeeEntryDestinationStatesControl()
		{
			if (WindowVm?.SelectedEmployee?.Entity == null)
				return;

			string destinationStatesSerialization = (string)WindowVm.SelectedEmployee.Entity.Get("DestinationState");

			clcbEmployeeEntry_DestinationStates.ResetEntries();
			clcbEmployeeEntry_DestinationStates.TryLoadFromSaveString(
				destinationStatesSerialization,
				ListComboBoxItemData.SaveDataStyles.AllValues,
				ListManager.Instance.Lists["DestinationStates"].ToDictionary(
						(d) => d,
						(d) => DecisionTreeToStateControlEnabledStatusHelpers.GetCanEnableStateControl(d, null)
					)
			);
		}

		private void EmployeeEntryTab_Loaded(object sender, RoutedEventArgs e)
		{
			var employee = WindowVm?.SelectedEmployee?.Entity;
			if (employee == null)
				return;
			
			clcbEmployeeEntry_DestinationStates.LoadFromSaveString(
				(string)employee.Get("DestinationState"),
				ListComboBoxItemData.SaveDataStyles.AllValues,
				ListManager.Instance.Lists["DestinationStates"].ToDictionary(
						(d) => d,
						(d) => DecisionTreeToStateControlEnabledStatusHelpers.GetCanEnableStateControl(d, null)
					)
			);
		}
		#endregion Quickbar Event Handlers
		#endregion Methods
		#endregion Members
	}
}
