/*
 * Hosts the WPF editor for a company's employees and each employee's covered individuals, shown in
 * two Telerik RadGridView grids plus an entry tab, and keeps them in step with the shared
 * PreparerWindow view model. Init wraps every company employee in an EmployeeViewModel, subscribes
 * it to EmployeeUiShared.OnPropertyChanged and validates it; Cleanup later removes those
 * subscriptions. Selection changes in either grid syncretize the row being left and push the new
 * row into WindowVm.SelectedEmployee or SelectedCoveredIndividual, with the m_isResetting flags
 * muting these handlers while the code itself changes selection. Column and row commands copy, cut
 * and paste through the clipboard as newline- or tab-separated text, search and replace within one
 * column, sort, and import values matched by SSN from a comma-separated file; most of them leave
 * rows whose AcdStatus is Negative alone. Setting StepMode marks the columns of one category as
 * highlighted on every employee row.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using Microsoft.Win32;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using AcaSupport.Prototypes;
using AcaSupport.F1095B.Y2024;
using AcaPreparer.Y2024;
using System.IO;
using System.Windows.Media;
using System.Diagnostics.Eventing.Reader;
using AcaSupport.F1095B;
using System.Windows.Threading;
using static AcaPreparer.PreparerWindow;
using AcaSupport;
using static AcaPreparer.PreparerWindow.ViewModel;
using Prototypes = AcaSupport.Prototypes;
using Employee = AcaSupport.F1095B.Y2024.Employee;
using Company = AcaSupport.F1095B.Y2024.Company;
using CoveredIndividual = AcaSupport.F1095B.Y2024.CoveredIndividual;
using GridViewColumn = Telerik.Windows.Controls.GridViewColumn;

namespace AcaPreparer.F1095B.Y2024   //HAND
{
	/// <summary>
	/// Interaction logic for EmployeeUi.xaml
	/// </summary>
	public partial class EmployeeUi : UserControl, IProcessStepUiNew, IEmployeeEditor
	{
		/// <summary>
		/// Document whose Company is passed to list building and validation. Init sets it, so every
		/// method that reads it needs Init to have run first.
		/// </summary>
		private AcaDoc m_acaDoc;   //HAND

		/// <summary>
		/// Shared window view model that holds the employee and covered-individual collections and
		/// the current selections. Init assigns it, and most handlers use it without a null check.
		/// </summary>
		public PreparerWindow.ViewModel WindowVm { get; set; }
		/// <summary>
		/// Holds the dropdown sources for this control. Init creates it before loadLists fills its
		/// four list properties.
		/// </summary>
		public EmployeeUi.ViewModel Vm { get; set; }

		/// <summary>
		/// Dependency-property holder for the four dropdown lists. Each list is built by
		/// createDropdownListWithEmptySelection, so its first entry is always an empty string that
		/// stands for no selection.
		/// </summary>
		public class ViewModel : DependencyObject
		{
			//HAND
			public static DependencyProperty StatesProperty = DependencyProperty.Register("States", typeof(ObservableCollection<string>), typeof(EmployeeUi.ViewModel));
			public ObservableCollection<string> States { get { return (ObservableCollection<string>)GetValue(StatesProperty); } set { SetValue(StatesProperty, value); } }

			public static readonly DependencyProperty PolicyOriginCodesProperty = DependencyProperty.Register("PolicyOriginCodes", typeof(ObservableCollection<string>), typeof(EmployeeUi.ViewModel));
			public ObservableCollection<string> PolicyOriginCodes { get { return (ObservableCollection<string>)GetValue(PolicyOriginCodesProperty); } set { SetValue(PolicyOriginCodesProperty, value); } }

			public static DependencyProperty CountryCodesProperty = DependencyProperty.Register("CountryCodes", typeof(ObservableCollection<string>), typeof(EmployeeUi.ViewModel));
			public ObservableCollection<string> CountryCodes { get { return (ObservableCollection<string>)GetValue(CountryCodesProperty); } set { SetValue(CountryCodesProperty, value); } }

			public static readonly DependencyProperty CoverageProvidersProperty = DependencyProperty.Register("CoverageProviders", typeof(ObservableCollection<string>), typeof(EmployeeUi.ViewModel));
			public ObservableCollection<string> CoverageProviders { get { return (ObservableCollection<string>)GetValue(CoverageProvidersProperty); } set { SetValue(CoverageProvidersProperty, value); } }
		}

		/// <summary>
		/// Becomes true after the first Loaded event of the covered-individuals grid. Loaded can be
		/// raised more than once, and the one-time shadow reset in that handler depends on this
		/// flag.
		/// </summary>
		private bool hasLoaded = false;
		/// <summary>
		/// Becomes true once a ValueChanged handler is attached to the covered-individuals grid's
		/// horizontal scroll bar. Until then, selecting the tab also attaches a ScrollChanged
		/// handler so that the attach can be tried again once the horizontal scroll bar is visible.
		/// </summary>
		private bool hookedUpCoveredIndividualsGridScrollBars = false;

		/// <summary>
		/// These two flags record whether each grid is scrolled to its left edge. Splitter shadows
		/// are switched only when that state flips, not on every scroll step.
		/// </summary>
		private bool employeesGridScrollAtLeftmost = true;
		private bool coveredIndividualsGridScrollAtLeftmost = true;

		private List<AcaSupport.F1095B.CoverageProvider> m_coverageProviders;   //HAND

		private List<EmployeeViewModel> m_selectedEmployees = new List<EmployeeViewModel>();
        /// <summary>
        /// Keeps the last direction used for each property path, where true means ascending. sort
        /// flips the stored value on each call for the same property, so repeated Sort commands
        /// alternate between ascending and descending.
        /// </summary>
        private Dictionary<string, bool> m_employeeSortDirections = new Dictionary<string, bool>();
		/// <summary>
		/// Raised while setToRowSelectionMode or setToRowSelectionMode2 changes a grid's selection
		/// unit or mode. That change rewrites SelectedCells, and both SelectedCellsChanged handlers
		/// return at once while this flag is set.
		/// </summary>
		private bool m_isResettingSelectionUnit = false;
		/// <summary>
		/// Re-entrancy guard that is set while the code itself changes the selected employee or
		/// marks one removed for a correction. SelectedCellsChanged, TabControl_TabChanged and
		/// EmployeeControl_Revalidate ignore their events while it is true.
		/// </summary>
		private bool m_isResettingSelectedEmployee = false;
		/// <summary>
		/// Row reported as removed by the previous employee selection change. A deselected row
		/// equal to this one is not syncretized again.
		/// </summary>
		private EmployeeViewModel m_previouslySelectedEmployee = null;
		/// <summary>
		/// columnFind and columnFindAndReplace return at once while this is not null.
		/// </summary>
		private FindDialog m_findDialog = null;
		/// <summary>
		/// Column of the last find. A different selected column restarts the search, and the single
		/// replace rewrites this column.
		/// </summary>
		private GridViewBoundColumnBase m_lastSearchColumn = null;
		/// <summary>
		/// Entity of the last match. The next find starts on the row after it, and the single
		/// replace changes only this entity.
		/// </summary>
		private Entity m_lastFoundEntity = null;
        /// <summary>
        /// Covered-individual version of m_isResettingSelectedEmployee. It mutes
        /// CoveredIndividualsGrid_SelectedCellsChanged while that handler assigns the selection
        /// itself.
        /// </summary>
        private bool m_isResettingSelectedCoveredIndividual = false;
		/// <summary>
		/// Covered-individual row reported as removed by the previous selection change. A
		/// deselected row equal to this one is not syncretized or validated again.
		/// </summary>
		private CoveredIndividualViewModel m_previouslySelectedCoveredIndividual = null;

        /// <summary>
        /// These helpers cast the prototype-typed company, employee and covered individual to this
        /// year's concrete types. An object of any other type makes the cast throw
        /// InvalidCastException.
        /// </summary>
        private Company ThisCompanyHand()                                  { return (Company)WindowVm.CompanyVm.Company; }   //HAND
        private Employee ThisEmployeeHand(Prototypes.Employee employee)   { return (Employee)employee; }   //HAND
        private CoveredIndividual ThisCoveredIndividualHand(
            Prototypes.CoveredIndividual coveredIndividual)   { return (CoveredIndividual)coveredIndividual; }   //HAND

        /// <summary>
        /// Chooses which group of columns is highlighted. The StepMode setter maps each value to
        /// the ColumnCategory string that setHighlights compares against.
        /// </summary>
        public enum StepModes
		{
			ContactInfo,
			PolicyOriginCode,
			CoveredIndividuals,
			ElectronicDelivery,
			CoverageProvider
		}

		/// <summary>
		/// Hands the employee grid, its covered-individuals column and the covered-individuals grid
		/// to EmployeeGridColumnManager and CoveredIndividualGridColumnManager. The header clicks
		/// and Selector lookups in this class rely on these references. WindowVm and Vm stay null
		/// until Init is called.
		/// </summary>
		public EmployeeUi() {
			InitializeComponent();
			
			// Grid column hooks
			EmployeeGridColumnManager.LeftGrid = employeesGrid;
			EmployeeGridColumnManager.CoveredIndividualsColumn = coveredIndividualsColumn;
			EmployeeGridColumnManager.CoveredIndividualsGrid = coveredIndividualsGrid;

			CoveredIndividualGridColumnManager.Grid = coveredIndividualsGrid;
			CoveredIndividualGridColumnManager.EmployeeLeftGrid = employeesGrid;
		}

		/// <summary>
		/// Detaches the PropertyChanged handler from each employee still in WindowVm.Employees,
		/// then clears DataContext so the bindings let go of this control.
		/// </summary>
		public void Cleanup() {
			foreach(EmployeeViewModel employeeVm in WindowVm.Employees) {
				unsubscribeFromEvents(employeeVm);
			}

			this.DataContext = null;
		}

		/// <summary>
		/// Hides the splitter shadows at first, because the grid starts scrolled to the left. It
		/// then applies ContactInfo highlighting, selects the first employee if there is one, and
		/// closes the loading indicator. It reads WindowVm, so Init must have run before the grid
		/// loads.
		/// </summary>
		private void employeesGrid_Loaded(object sender, RoutedEventArgs e) {
			GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[employeesGrid] = false;
			GridViewSplitterManager.FixHeaderRowColumnSplitters(employeesGrid);
			GridViewSplitterManager.CollapseAllRowColumnSplitterShadows(employeesGrid);

			if (employeesGrid.IsLoaded) {
				hookupEmployeesGridScrollbars();
			}

			Logger.Log("Initializing view mode...");
			StepMode = StepModes.ContactInfo;
            
			if(WindowVm.Employees.Count > 0) {
				setSelectedEmployee(WindowVm.Employees[0]);
			}
            IndeterminateLoadingWindow.HideLoading();
        }

		/// <summary>
		/// Looks among the grid's visual children for the template part named
		/// PART_HorizontalScrollBar. If that part is not present yet, no handler is attached and
		/// the shadow switching for this grid stays off.
		/// </summary>
		private void hookupEmployeesGridScrollbars() {
			ScrollBar scrollBar = employeesGrid.ChildrenOfType<ScrollBar>().Where(b => b.Name == "PART_HorizontalScrollBar").FirstOrDefault();
			if (scrollBar != null) {
				scrollBar.ValueChanged += new RoutedPropertyChangedEventHandler<double>(horizontalScrollBar1_ValueChanged);
			}
		}

		/// <summary>
		/// The first load hides the shadows. Every load fixes the header splitters again and
		/// collapses the shadows, unless the map records this grid as scrolled away from its left
		/// edge.
		/// </summary>
		private void coveredIndividualsGrid_Loaded(object sender, RoutedEventArgs e) {
			if(!hasLoaded) {
				GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[coveredIndividualsGrid] = false;
				GridViewSplitterManager.CollapseAllRowColumnSplitterShadows(coveredIndividualsGrid);
			}

			GridViewSplitterManager.FixHeaderRowColumnSplitters(coveredIndividualsGrid);

			// A grid that is absent from the map counts as not scrolled, so its shadows are
			// collapsed.
			if(!GridViewSplitterManager.AreSplitterShadowsVisibleForGrid.ContainsKey(coveredIndividualsGrid) ||
				!GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[coveredIndividualsGrid]) {
				GridViewSplitterManager.CollapseRowColumnSplitterShadows(coveredIndividualsGrid, null, true);
			}

			hasLoaded = true;
		}

		/// <summary>
		/// Queued at Render priority so the search for the scroll bars runs after layout work of
		/// higher priority. If the scroll bar is still not hooked after this attempt, a
		/// ScrollChanged handler is added to try again later.
		/// </summary>
		private void coveredIndividualsTab_Selected(object sender, RoutedEventArgs e) {
			coveredIndividualsGrid.Dispatcher.BeginInvoke(new Action(() => {
				if(coveredIndividualsGrid.IsLoaded) {
					hookupCoveredIndividualsGridScrollbars();
					if(!hookedUpCoveredIndividualsGridScrollBars) {
						ScrollViewer scrollViewer = coveredIndividualsGrid.ChildrenOfType<ScrollViewer>().FirstOrDefault();
						if(scrollViewer != null) {
							scrollViewer.ScrollChanged += new ScrollChangedEventHandler(coveredIndividualsGrid_ScrollViewer_ScrollChanged);
						}
					}
				}
			}), DispatcherPriority.Render);
		}

		/// <summary>
		/// Removes itself once the scroll-bar handler is attached. Until then, it tries to attach
		/// whenever the horizontal scroll bar is visible.
		/// </summary>
		private void coveredIndividualsGrid_ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e) {
			ScrollViewer scrollViewer = sender as ScrollViewer;
			if(scrollViewer == null) {
				return;
			}

			if(hookedUpCoveredIndividualsGridScrollBars) {
				// Removing a newly created delegate works because delegates to the same instance
				// method compare equal.
				scrollViewer.ScrollChanged -= new ScrollChangedEventHandler(coveredIndividualsGrid_ScrollViewer_ScrollChanged);
			}
			
			if(scrollViewer.ComputedHorizontalScrollBarVisibility == Visibility.Visible) {
				hookupCoveredIndividualsGridScrollbars();
			}
		}

		/// <summary>
		/// Sets the flag only when the scroll bar is found. That flag is what ends the
		/// ScrollChanged retries.
		/// </summary>
		private void hookupCoveredIndividualsGridScrollbars() {
			ScrollBar scrollBar = coveredIndividualsGrid.ChildrenOfType<ScrollBar>().Where(b => b.Name == "PART_HorizontalScrollBar").FirstOrDefault();
			if(scrollBar != null) {
				scrollBar.ValueChanged += new RoutedPropertyChangedEventHandler<double>(coveredIndividualsGrid_HorizontalScrollBar_ValueChanged);
				hookedUpCoveredIndividualsGridScrollBars = true;
			}
		}

		/// <summary>
		/// Treats a horizontal offset of 1 or less as leftmost. For example, 0.5 after scrolling
		/// right collapses the shadows, and 40 while at the left edge shows them. A move from 30 to
		/// 40 changes nothing, because the flag already says the grid is not leftmost.
		/// </summary>
		private void horizontalScrollBar1_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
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
		/// Uses the same threshold and flag logic as horizontalScrollBar1_ValueChanged, here for
		/// the covered-individuals grid and its own flag.
		/// </summary>
		private void coveredIndividualsGrid_HorizontalScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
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

		private void RemoveEmployeeMenuItem_Click(object sender, RoutedEventArgs e) {

		}

		private void AddEmployeeMenuItem_Click(object sender, RoutedEventArgs e) {

		}

		/// <summary>
		/// Must run before the control is used, because it sets WindowVm, Vm and m_acaDoc, which
		/// nearly every other member reads. It also replaces both WindowVm collections, so view
		/// models from an earlier Init no longer appear in them.
		/// </summary>
		public void Init(AcaDoc acaDoc, PreparerWindow.ViewModel windowVm) {
            WindowVm = windowVm;
			WindowVm.IsSideBarCollapsed = false;
			WindowVm.IsMetaEditEnabled = false;
			WindowVm.IsColumnSelected = false;
			
			Vm = new ViewModel();
			// The control is its own DataContext, so XAML bindings resolve against its properties,
			// such as Vm and WindowVm.
			this.DataContext = this;
            m_acaDoc = acaDoc;   //HAND

            Logger.Log("Loading lists...");
			loadLists();

			Logger.Log("Preparing employees...");

			var employees = WindowVm.CompanyVm.Company.Employees;

			// The SortBy and EmployeeId columns and their entry fields appear only when at least
			// one employee has a non-empty value. With no employees, Any returns false and all of
			// them are hidden.
			sortByColumn.IsVisible = employees.Any(e => !string.IsNullOrEmpty(e.Get<string>("SortBy", true)));
			groupIdLabel.Visibility = sortByColumn.IsVisible ? Visibility.Visible : Visibility.Collapsed;
			groupIdTextbox.Visibility = sortByColumn.IsVisible ? Visibility.Visible : Visibility.Collapsed;

			employeeIdColumn.IsVisible = employees.Any(e => !string.IsNullOrEmpty(e.Get<string>("EmployeeId", true)));
			employeeIdLabel.Visibility = employeeIdColumn.IsVisible ? Visibility.Visible : Visibility.Collapsed;
			employeeIdTextbox.Visibility = employeeIdColumn.IsVisible ? Visibility.Visible : Visibility.Collapsed;
			
			WindowVm.Employees = new ObservableCollection<EmployeeViewModel>();
			WindowVm.CoveredIndividuals = new ObservableCollection<CoveredIndividualViewModel>();

			// CoveredIndividualOriginalCount is set here from the count at load time.
			// CoveredIndividualCount is adjusted later as covered individuals are added and
			// removed.
			foreach(Employee employee in employees) {
				EmployeeViewModel employeeVm = new EmployeeViewModel {
					Employee = employee,
					ValidationErrors = employee.PropertyValidationErrors,
					HighlightedProperties = new ObservableCollection<string>(),
					CoveredIndividualCount = employee.CoveredIndividuals.Count,
                     CoveredIndividualOriginalCount = employee.CoveredIndividuals.Count
				};
				// The changed flag is cleared for each loaded employee, so loading itself is not
				// recorded as a covered-individual change.
				employeeVm.Employee.HaveCoveredIndividualsChanged = false;                
                WindowVm.Employees.Add(employeeVm);
				subscribeToEvents(employeeVm);
				
				// Each employee's covered individuals are validated right after its view model is
				// added and subscribed.
				ValidationManager.Instance.ValidateAllCoveredIndividuals(m_acaDoc.Company, employee);
			}

			// When there is at least one employee, the first one becomes selected and the
			// covered-individual view is refreshed for it.
			if(employees.Count > 0) {
				setSelectedEmployee(WindowVm.Employees[0]);
				EmployeeUiShared.ResetCoveredIndividuals(false);
			}

            PreparerWindow.Instance.Vm.IsSideBarCollapsed = false;
        }

		public void InitUpdate(AcaDoc acaDoc, PreparerWindow.ViewModel windowVm) { }

		/// <summary>
		/// CalculateLists runs twice, first with no argument and then for the company, before the
		/// PolicyOriginCodes list is read. Country and state lists come from GlobalListManager
		/// instead. The coverage providers are kept whole in m_coverageProviders, and only their
		/// GetOcpId values go into the dropdown.
		/// </summary>
		private void loadLists() {
			ListManager.Instance.CalculateLists();
			ListManager.Instance.CalculateLists(m_acaDoc.Company);

            Vm.PolicyOriginCodes = createDropdownListWithEmptySelection(ListManager.Instance.Lists["PolicyOriginCodes"]);
            Vm.CountryCodes = createDropdownListWithEmptySelection(GlobalListManager.Instance.Lists["CountryCodes"]);
			Vm.States = createDropdownListWithEmptySelection(GlobalListManager.Instance.Lists["States"]);

			m_coverageProviders = AcaSupport.F1095B.CoverageProvider.GetUniqueCoverageProviders(m_acaDoc.Company);
			Vm.CoverageProviders = createDropdownListWithEmptySelection(m_coverageProviders.Select(cp => cp.GetOcpId()));
        }

		// Insert an empty entry to allow no selection
		private ObservableCollection<string> createDropdownListWithEmptySelection(IEnumerable<string> items) {
			// For example, items A and B give a collection of three entries: empty, A, B. An empty
			// items sequence still yields the single empty entry.
			List<string> list = new List<string> { "" };
			list.AddRange(items);
			return new ObservableCollection<string>(list);
		}

		/// <summary>
		/// The same static handler is attached to every employee. unsubscribeFromEvents can remove
		/// it with a new delegate, because delegates to the same static method compare equal.
		/// </summary>
		private void subscribeToEvents(EmployeeViewModel employeeVm) {
			employeeVm.Employee.PropertyChanged += new PropertyChangedEventHandler(EmployeeUiShared.OnPropertyChanged);
		}

		private void unsubscribeFromEvents(EmployeeViewModel employeeVm) {
			employeeVm.Employee.PropertyChanged -= new PropertyChangedEventHandler(EmployeeUiShared.OnPropertyChanged);
		}

		public UserControl Control {
			get { return this; }
		}

		/// <summary>
		/// Maps each of the four employee-info steps to a highlight mode and a tab, and scrolls the
		/// selected row to the column that step is about. Any other step throws
		/// NotImplementedException, so this method never selects StepModes.CoverageProvider.
		/// </summary>
		public void SetStep(ProcessStep step) {
			if(step == ProcessStepFlow.EmployeeInfoContactInfoStep) {
				StepMode = StepModes.ContactInfo;
				tabControl.SelectedItem = employeeEntryTab;

				object lastSortedInstance = employeesGrid.SelectedItem;
				if(lastSortedInstance != null) {
					employeesGrid.ScrollIntoView(lastSortedInstance, ssnColumn);
				}
			} else if(step == ProcessStepFlow.EmployeeInfoPolicyOriginCodeStep) {
				StepMode = StepModes.PolicyOriginCode;
				tabControl.SelectedItem = employeeEntryTab;
				
				object lastSortedInstance = employeesGrid.SelectedItem;
				if(lastSortedInstance != null) {
					employeesGrid.ScrollIntoView(lastSortedInstance, policyOriginCodeColumn);
				}
			} else if(step == ProcessStepFlow.EmployeeInfoCoveredIndividualsStep) {
				StepMode = StepModes.CoveredIndividuals;
				tabControl.SelectedItem = coveredIndividualsTab;

				object lastSortedInstance = employeesGrid.SelectedItem;
				if(lastSortedInstance != null) {
					employeesGrid.ScrollIntoView(lastSortedInstance, coveredIndividualsColumn);
				}
			} else if(step == ProcessStepFlow.EmployeeInfoElectronicDeliveryStep) {
				StepMode = StepModes.ElectronicDelivery;
				tabControl.SelectedItem = employeeEntryTab;

				object lastSortedInstance = employeesGrid.SelectedItem;
				if(lastSortedInstance != null) {
					employeesGrid.ScrollIntoView(lastSortedInstance, emailAddressColumn);
				}
			} else {
				throw new NotImplementedException();
			}

			// Runs for every accepted step, after the tab is chosen, so that EmployeeUiShared
			// refreshes the covered individuals shown.
			EmployeeUiShared.ResetCoveredIndividuals(false);
		}

		/// <summary>
		/// Validates all employees first, then the company-level data.
		/// </summary>
		public void Validate() {
			ValidationManager.Instance.ValidateAllEmployees(m_acaDoc.Company);
			ValidationManager.Instance.ValidateCompanyData(m_acaDoc.Company);
		}

		/// <summary>
		/// Runs the syncretize handlers for one employee. It is used when an employee is added and
		/// when the employee grid leaves a row.
		/// </summary>
		private void runEmployeeSyncretize(Prototypes.Employee employee) {
			EntityDefManager.Instance.RunSyncretizeHandlers(employee);
		}

		/// <summary>
		/// Brings a validation error into view. It finds the employee by EntityId, where
		/// SingleOrDefault throws if two employees share an id, forces row selection and selects
		/// that employee. An empty PropertyName only opens the covered-individuals tab. Otherwise
		/// the first element whose Tag names the property gets focus, the tab is chosen by
		/// EntityName, and the grid scrolls to the matching column.
		/// </summary>
		public void SetFocus(EntityValidationError error) {

			EmployeeViewModel employee = WindowVm.Employees.Where(e => e.Employee.EntityId == error.EntityId).SingleOrDefault();
			if (employee == null) {
				return;
			}
			setToRowSelectionMode();
			WindowVm.SelectedEmployee = employee;

            if (error.PropertyName == "")
            {
                tabControl.SelectedItem = coveredIndividualsTab;
                return;
            }
            else
            {
                //find properties with the PROP tag and focus the property
                var fe = (FrameworkElement)FindVisualChild.GetAllChildren(this)
                    .OfType<FrameworkElement>().Where(c =>
                    {
                        // The Tag holds entries separated by semicolons, each split on pipes. For
                        // example, "X|1;PROP|Ssn" has two entries, and the second one starts with
                        // PROP and matches an error whose PropertyName is Ssn.
                        var tag = c.Tag;
                        if (tag == null) return false;
                        var tags = tag.ToString().Split(";".ToCharArray());
                        foreach (var t in tags)
                        {
                            var parts = t.Split("|".ToCharArray());
                            if (parts.Length == 0) return false;
                            if (parts[0] != "PROP") continue;

                            if (parts[1] == error.PropertyName) return true;
                        }
                        return false;
                    }).FirstOrDefault();
                if (fe != null) fe.Focus();
            }

			if(error.EntityName == "Employee") {
				tabControl.SelectedItem = employeeEntryTab;
			} else {
				tabControl.SelectedItem = coveredIndividualsTab;
			}
			setFocusColumn(employee, error);
		}

		/// <summary>
		/// Scrolls only the employees grid, to the first bound column whose path equals the error's
		/// PropertyName. If no column matches, nothing scrolls.
		/// </summary>
		private void setFocusColumn(EmployeeViewModel employee, EntityValidationError error) {
			foreach(var col in employeesGrid.Columns.OfType<GridViewBoundColumnBase>()) {
				if(col.GetColumnPath() == error.PropertyName) {
					employeesGrid.ScrollIntoView(employee, col);
					break;
				}
			}

		}

		private void AddCoveredIndividualLink_Click(object sender, RoutedEventArgs e) {
			AddCoveredIndividual();
		}

		private void AddCoveredIndividualMenuItem_Click(object sender, RoutedEventArgs e) {
			AddCoveredIndividual();
		}

		/// <summary>
		/// Adds a blank employee, then moves to the entry tab with the SSN box focused.
		/// </summary>
		public void AddEmployee() {
			finishAddEmployee(addEmployee());
		}

        /// <summary>
        /// Works like AddEmployee for an employee built elsewhere. The cast to this year's Employee
        /// throws if the object is of any other type.
        /// </summary>
        public void AddExistingEmployee(Prototypes.Employee employee)   //HAND
        { 
            finishAddEmployee(addExistingEmployee((Employee)employee));  //HAND
        }

		private void finishAddEmployee(EmployeeViewModel employeeVm) {
			employeesGrid.ScrollIntoView(employeeVm);
			tabControl.SelectedItem = employeeEntryTab;
			ssnTextbox.Focus();
		}

        /// <summary>
        /// A new employee gets the country code US when its constructor left that field empty.
        /// </summary>
        private EmployeeViewModel addEmployee()
        {
            Employee employee = new AcaSupport.F1095B.Y2024.Employee();   //HAND
            if (string.IsNullOrEmpty(employee.CountryCode)) employee.CountryCode = "US";  //HAND
            return addExistingEmployee(employee); 
        }

        /// <summary>
        /// The order matters here. The employee goes into the company list, then its view model is
        /// created, subscribed, added and selected, and only then do the syncretize handlers and
        /// SessionEdits run. Under change tracking the new employee is marked Positive.
        /// </summary>
        private EmployeeViewModel addExistingEmployee(Employee employee)   //HAND
        {
            if (Entity.IsChangeTrackingEnabled) employee.AcdStatus = AcdStatus.Positive;
            WindowVm.CompanyVm.Company.Employees.Add(employee);

			EmployeeViewModel employeeVm = new EmployeeViewModel {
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

			// Add covered individual
			EmployeeUiShared.ApplySpecialCoveredIndividualBehavior(employeeVm, true);
			if (Entity.IsChangeTrackingEnabled) employeeVm.Employee.CoveredIndividuals[0].AcdStatus = AcdStatus.Positive;

			return employeeVm;
        }

		public void AddCoveredIndividual() {
			addCoveredIndividual();
		}

		/// <summary>
		/// Needs a selected employee. It adds the new covered individual to the employee's list and
		/// to the visible list, selects it, raises the row count and sets HasCoveredIndividuals. It
		/// then validates the new entry first and its employee second.
		/// </summary>
		private CoveredIndividualViewModel addCoveredIndividual() {
			var coveredIndividual = new CoveredIndividual();
			if(Entity.IsChangeTrackingEnabled) coveredIndividual.AcdStatus = AcdStatus.Positive;
			WindowVm.SelectedEmployee.Employee.CoveredIndividuals.Add(coveredIndividual);

			var coveredIndividualVm = EmployeeUiShared.CreateCoveredIndividualVm(coveredIndividual);
			WindowVm.CoveredIndividuals.Add(coveredIndividualVm);
			WindowVm.SelectedCoveredIndividual = coveredIndividualVm;
			// The count on the employee row is kept in step with the employee's list by hand.
			WindowVm.SelectedEmployee.CoveredIndividualCount++;
			WindowVm.HasCoveredIndividuals = true;

			ValidationManager.Instance.ValidateCoveredIndividualData(WindowVm.CompanyVm.Company, WindowVm.SelectedEmployee.Employee, coveredIndividual);
			ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);
			return coveredIndividualVm;
		}

		/// <summary>
		/// The dialog returns the count through ref, and a false result cancels. Each add selects
		/// its own row, so with a count of 3 the third new row ends up selected while the grid
		/// scrolls to the first.
		/// </summary>
		public void AddMultipleCoveredIndividuals() {
			int count = 0;
			if(!new AddMultipleCoveredIndividualsWindow { Owner = PreparerWindow.Instance }.ShowDialog(ref count)) {
				return;
			}

			CoveredIndividualViewModel firstCoveredIndividualVm = null;
			for(int i = 0; i < count; i++) {
				CoveredIndividualViewModel coveredIndividualVm = addCoveredIndividual();
				if(i == 0) {
					firstCoveredIndividualVm = coveredIndividualVm;
				}
			}

			coveredIndividualsGrid.ScrollIntoView(firstCoveredIndividualVm);
			tabControl.SelectedItem = coveredIndividualsTab;
		}

        /// <summary>
        /// Follows one of two paths. Under change tracking, an employee not marked Positive is
        /// kept, marked for the correction by RemoveEmployeeForCorrection with the selection
        /// handlers muted, and stays selected. Otherwise it is taken out of both the view-model
        /// list and the company list. In either case its aggregated errors and its session edits
        /// are removed.
        /// </summary>
        public void RemoveSelectedEmployee()
        {
            if (WindowVm.SelectedEmployee == null) return;

            EmployeeViewModel employeeVmToRemove = WindowVm.SelectedEmployee;
			EmployeeViewModel nextSelection = null;
			employeesGrid.CancelEdit();

			if(Entity.IsChangeTrackingEnabled && employeeVmToRemove.Employee.AcdStatus != AcdStatus.Positive) {
				// Mark it as deleted in the correction
				m_isResettingSelectedEmployee = true;
				EmployeeUiShared.RemoveEmployeeForCorrection(employeeVmToRemove.Employee);
				m_isResettingSelectedEmployee = false;
				nextSelection = employeeVmToRemove;
			} else {
				int employeeIndexToRemove = WindowVm.Employees.IndexOf(employeeVmToRemove);
				WindowVm.Employees.Remove(employeeVmToRemove);

				ObservableCollection<Prototypes.Employee> companyEmployees = ThisCompanyHand().Employees;   //HAND
				companyEmployees.Remove(employeeVmToRemove.Employee);

				// Set next selected employee
				if(employeeIndexToRemove >= companyEmployees.Count) employeeIndexToRemove--;  //HAND
				if (employeeIndexToRemove >= 0) nextSelection = WindowVm.Employees[employeeIndexToRemove];
				else nextSelection = null;
			}
			
			AggregatedSummaryValidationErrors.Instance.RemoveAll(e => e.EntityId == employeeVmToRemove.Entity.EntityId);
			SessionEdits.RemoveEmployee(employeeVmToRemove.Employee);
            EmployeeUiShared.ResetCoveredIndividuals(false);
            if (nextSelection != null) WindowVm.SelectedEmployee = nextSelection;
        }

		/// <summary>
		/// Does nothing when there is no selection or when the selected row is already Negative or
		/// NegativePendingMirror. The index is counted only among rows in neither of those two
		/// states.
		/// </summary>
		public void RemoveSelectedCoveredIndividual() {
			if(WindowVm.SelectedCoveredIndividual == null ||
				WindowVm.SelectedCoveredIndividual.CoveredIndividual.AcdStatus == AcdStatus.Negative ||
				WindowVm.SelectedCoveredIndividual.CoveredIndividual.AcdStatus == AcdStatus.NegativePendingMirror) return;

			CoveredIndividualViewModel coveredIndividualVmToRemove = WindowVm.SelectedCoveredIndividual;

			AggregatedSummaryValidationErrors.Instance.RemoveAll(e => e.EntityId == coveredIndividualVmToRemove.Entity.EntityId);
			CoveredIndividualViewModel nextSelectedCoveredIndividual = null;
			coveredIndividualsGrid.CancelEdit();
			int coveredIndividualIndexToRemove = WindowVm.CoveredIndividuals.Where(
					i => i.CoveredIndividual.AcdStatus != AcdStatus.Negative && i.CoveredIndividual.AcdStatus != AcdStatus.NegativePendingMirror
					).ToList().FindIndex(i => i == coveredIndividualVmToRemove);   //HAND

			// Under change tracking, a row not marked Positive is marked deleted rather than
			// removed, and it stays the candidate for selection. Otherwise it leaves both lists,
			// the employee's row count drops, and HasCoveredIndividuals clears when the count
			// reaches zero.
			if(Entity.IsChangeTrackingEnabled && coveredIndividualVmToRemove.CoveredIndividual.AcdStatus != AcdStatus.Positive) {
				// Mark it as deleted
				EmployeeUiShared.RemoveCoveredIndividualForCorrection(coveredIndividualVmToRemove.CoveredIndividual);
				nextSelectedCoveredIndividual = coveredIndividualVmToRemove;
			} else {
				WindowVm.SelectedCoveredIndividual = null;
				WindowVm.CoveredIndividuals.Remove(coveredIndividualVmToRemove);
				
				ThisEmployeeHand(WindowVm.SelectedEmployee.Employee).CoveredIndividuals.Remove(coveredIndividualVmToRemove.CoveredIndividual);  //HAND

                WindowVm.SelectedEmployee.CoveredIndividualCount--;
                if (WindowVm.SelectedEmployee.CoveredIndividualCount == 0) WindowVm.HasCoveredIndividuals = false;   //HAND

				// Set next selected covered individual
				if(coveredIndividualIndexToRemove < WindowVm.CoveredIndividuals.Count) {
					nextSelectedCoveredIndividual = WindowVm.CoveredIndividuals[coveredIndividualIndexToRemove];
				} else if(WindowVm.CoveredIndividuals.Count > 0) {
					nextSelectedCoveredIndividual = WindowVm.CoveredIndividuals[WindowVm.CoveredIndividuals.Count - 1];
				}
			}

			// Once the data is removed from the visual layer, pick the SelectedCoveredIndividual among the remaining ones
			IEnumerable<CoveredIndividualViewModel> theCIs = WindowVm.CoveredIndividuals.Where(
					i => i.CoveredIndividual.AcdStatus != AcdStatus.Negative&&
					i.CoveredIndividual.AcdStatus != AcdStatus.NegativePendingMirror
				);   //HAND
			// For example, with live rows A, B, C and B removed, the rows left are A and C, and
			// index 1 picks C. Removing C instead leaves A and B; index 2 is past the end, so B,
			// the last row, is picked. This choice overrides the one made from the full list
			// above.
			int countOfCIs = theCIs.Count();   //HAND
			if (coveredIndividualIndexToRemove > -1 && coveredIndividualIndexToRemove < countOfCIs) {
				nextSelectedCoveredIndividual = theCIs.ElementAt(coveredIndividualIndexToRemove);   //HAND
			} else if(countOfCIs > 0) {
				nextSelectedCoveredIndividual = theCIs.ElementAt(countOfCIs - 1);   //HAND
			}

			// Every covered individual of the employee is validated again before the selection is
			// restored.
			ValidationManager.Instance.ValidateAllCoveredIndividuals(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);

			// Update the selected covered individual
			if(nextSelectedCoveredIndividual != null && WindowVm.CoveredIndividuals.IndexOf(nextSelectedCoveredIndividual) > -1) {
				WindowVm.SelectedCoveredIndividual = nextSelectedCoveredIndividual;
			}
			
			// The refresh keeps the grid's scroll offsets in place. Its argument tells
			// ResetCoveredIndividuals whether a next row was chosen.
			EmployeeUiShared.PerformActionWhilePreservingScrollViewerOffsets(coveredIndividualsGrid, () => { EmployeeUiShared.ResetCoveredIndividuals(nextSelectedCoveredIndividual != null); });
		}

        /// <summary>
        /// Write-only property. Setting it recomputes the highlighted properties on every employee
        /// row, and a value outside the enum throws.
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
		/// Collects, from the employees grid only, the property names of columns whose
		/// ColumnCategory equals the given category. Only the part of the binding path after its
		/// last dot is kept. Columns of other classes keep an empty category and so never match the
		/// categories passed by StepMode. Each employee's HighlightedProperties is then cleared and
		/// refilled with that list.
		/// </summary>
		private void setHighlights(string columnCategory) {
			List<string> properties = new List<string>();

			new Action<RadGridView>(grid => {
				foreach (GridViewColumn _col in grid.Columns)
				{
					string category = "";
					string path = "";
					if (_col is MyGridViewCheckBoxColumn) {
						var col = (MyGridViewCheckBoxColumn)_col;
						category = col.ColumnCategory;
						path = col.DataMemberBinding.Path.Path;
					} else if (_col is MyGridViewComboBoxColumn) {
						var col = (MyGridViewComboBoxColumn)_col;
						category = col.ColumnCategory;
						path = col.DataMemberBinding.Path.Path;
					} else if (_col is MyGridViewDataColumn)	{
						var col = (MyGridViewDataColumn)_col;
						category = col.ColumnCategory;
						path = col.DataMemberBinding.Path.Path;
					} else if (_col is MyGridViewDataColumn2) {
						var col = (MyGridViewDataColumn2)_col;
						category = col.ColumnCategory;
						path = col.DataMemberBinding.Path.Path;
					} else if (_col is SsnDataColumn) {
						var col = (SsnDataColumn)_col;
						category = col.ColumnCategory;
						path = col.DataMemberBinding.Path.Path;
					} else if (_col is ZipCodeDataColumn) {
						var col = (ZipCodeDataColumn)_col;
						category = col.ColumnCategory;
						path = col.DataMemberBinding.Path.Path;
					} else if (_col is EmpShareDataColumn) {
						var col = (EmpShareDataColumn)_col;
						category = col.ColumnCategory;
						path = col.DataMemberBinding.Path.Path;
					}

					if (category == columnCategory) {
						// For example, the path Employee.Ssn gives Ssn. A path with no dot gives
						// -1 here, so the whole path is kept.
						int i = path.LastIndexOf(".");
						properties.Add(path.Substring(i + 1));
					}
				}
			})(employeesGrid);

			foreach(EmployeeViewModel employeeVm in WindowVm.Employees) {
				(employeeVm).HighlightedProperties.Clear();
				foreach(string property in properties) {
					(employeeVm).HighlightedProperties.Add(property);
				}
			}
		}

		/// <summary>
		/// Ignored while code changes the selected employee. Otherwise it validates the current
		/// employee, allows covered-individual editing only on that tab, and refreshes the covered
		/// list. SelectionChanged is a bubbling routed event, so selection changes in selectors
		/// inside the tabs also reach this handler.
		/// </summary>
		private void TabControl_TabChanged(object sender, SelectionChangedEventArgs e) {
			if(m_isResettingSelectedEmployee) return;
			TabControl tabControl = (TabControl)sender;
			validateSelectedEmployee();

			WindowVm.IsCoveredIndividualsEditingAvailable = (tabControl.SelectedItem == coveredIndividualsTab);
			
			EmployeeUiShared.ResetCoveredIndividuals(false);
		}

		private void AddEmployeeButton_Click(object sender, RoutedEventArgs e) {
			AddEmployee();
		}

		private void RemoveEmployeeButton_Click(object sender, RoutedEventArgs e) {
			RemoveSelectedEmployee();
		}

		private void AddCoveredIndividualButton_Click(object sender, RoutedEventArgs e) {
			AddCoveredIndividual();
		}

		private void RemoveSelectedCoveredIndividualButton_Click(object sender, RoutedEventArgs e) {
			RemoveSelectedCoveredIndividual();
		}

		/// <summary>
		/// Returns early during column selection, selection-unit resets and code-driven selection
		/// changes. Otherwise it clears the column selection and takes the rows of the first
		/// removed cell and the first added cell. It syncretizes the row being left and forces
		/// single full-row selection. Finally it sets the added row as SelectedEmployee, which can
		/// be null.
		/// </summary>
		private void employeesGrid_SelectedCellsChanged(object sender, GridViewSelectedCellsChangedEventArgs e) {
			if(EmployeeGridColumnManager.Selector.IsSelectingColumn) return;
			if(m_isResettingSelectionUnit) return;
			if(m_isResettingSelectedEmployee) return;
			
			EmployeeGridColumnManager.Selector.SelectedColumns.Clear();
			WindowVm.IsColumnSelected = false;

			EmployeeViewModel addedItem = null;
			EmployeeViewModel removedItem = null;

			if(e.RemovedCells.Count > 0 && e.RemovedCells[0] != null) {
				removedItem = (EmployeeViewModel)e.RemovedCells[0].Item;
			}

			if (e.AddedCells.Count > 0) {
				addedItem = (EmployeeViewModel)e.AddedCells[0].Item;
			}

			// Validate the employee that was deselected, if any
			if(removedItem != null && WindowVm.Employees.Contains(removedItem) && addedItem != removedItem &&
				removedItem != m_previouslySelectedEmployee && removedItem.Employee.AcdStatus != AcdStatus.Negative) {
				runEmployeeSyncretize(removedItem.Employee);
			}
			m_previouslySelectedEmployee = removedItem;

			m_isResettingSelectedEmployee = true;
			// When the selection mode had to be changed, SelectedEmployee is cleared first. The
			// assignment below then sets it starting from null, even when the added row is the
			// same one.
			if(!setToRowSelectionMode()) {
                WindowVm.SelectedEmployee = null;
			}

			WindowVm.SelectedEmployee = addedItem;

			// Setting the entry tab's DataContext to null and back makes its bindings read every
			// value again for the new employee.
			employeeEntryTab.DataContext = null;
			employeeEntryTab.DataContext = this;
			m_isResettingSelectedEmployee = false;

			EmployeeUiShared.ResetCoveredIndividuals(false);
			EmployeeGridColumnManager.EvaluateEditMenus();
		}

		/// <summary>
		/// Returns true when the grid was already in single full-row mode. Otherwise it switches
		/// the grid to that mode with m_isResettingSelectionUnit raised, so the resulting
		/// SelectedCellsChanged is ignored, and returns false.
		/// </summary>
		private bool setToRowSelectionMode() {
			bool wasAlreadyRowSelectionMode = true;

			if(employeesGrid.SelectionUnit != GridViewSelectionUnit.FullRow || employeesGrid.SelectionMode != SelectionMode.Single) {
				// This changes the SelectedCells
				m_isResettingSelectionUnit = true;
				employeesGrid.SelectionUnit = GridViewSelectionUnit.FullRow;
				employeesGrid.SelectionMode = SelectionMode.Single;
				m_isResettingSelectionUnit = false;
				wasAlreadyRowSelectionMode = false;
			}

			return wasAlreadyRowSelectionMode;
		}
        
		/// <summary>
		/// Starting a cell edit puts the grid back into row selection, records the edited property
		/// on the selected employee row, and clears any covered-individual column selection.
		/// </summary>
		private void employeesGrid_BeginningEdit(object sender, GridViewBeginningEditRoutedEventArgs e) {
			setToRowSelectionMode();
			setEditingProperty(e.Cell.DataColumn.DataMemberBinding.Path.Path);
			CoveredIndividualGridColumnManager.Selector.SelectedColumns.Clear();
		}

		/// <summary>
		/// Clears the editing property on every row before setting it on the selected employee. The
		/// binding path Employee.FirstName, for example, is stored as FirstName.
		/// </summary>
		private void setEditingProperty(string propertyName) {
			clearEditingProperty();
			int i = propertyName.LastIndexOf(".");
			propertyName = propertyName.Substring(i + 1);

			var employee = WindowVm.SelectedEmployee;
			if(employee != null) {
				employee.EditingProperty = propertyName;
			}
		}

		private void clearEditingProperty() {
			WindowVm.Employees.Where(evm => !String.IsNullOrEmpty(evm.EditingProperty)).ToList().ForEach(evm => evm.EditingProperty = "");
		}

		private void employeesGrid_CellEditEnded(object sender, GridViewCellEditEndedEventArgs e) {
			clearEditingProperty();
		}
		
		/// <summary>
		/// The direction toggles per property: the first call sorts ascending, the next descending,
		/// and so on. Count columns compare as numbers. Other properties compare as strings from
		/// Entity.Get, where String.Compare places null before any string. For example, the values
		/// 10, 9 and null sort ascending as null, 10, 9, because the comparison is textual.
		/// </summary>
		private void sort(string propertyName, Dictionary<string, bool> sortDirections) {
			bool isAscending = true;
			if(m_employeeSortDirections.ContainsKey(propertyName)) {
				isAscending = !(bool)m_employeeSortDirections[propertyName];
			}
			m_employeeSortDirections[propertyName] = isAscending;

			List<EmployeeViewModel> employees = WindowVm.Employees.ToList();

			employees.Sort(delegate(EmployeeViewModel x, EmployeeViewModel y) {
				if(propertyName == "CoveredIndividualCount") {
					if(isAscending) {
						return x.CoveredIndividualCount.CompareTo(y.CoveredIndividualCount);
					} else {
						return (-x.CoveredIndividualCount.CompareTo(y.CoveredIndividualCount));
					}
				}

				if(propertyName == "CoveredIndividualVisibleCount") {
					if(isAscending) {
						return x.CoveredIndividualVisibleCount.CompareTo(y.CoveredIndividualVisibleCount);
					} else {
						return (-x.CoveredIndividualVisibleCount.CompareTo(y.CoveredIndividualVisibleCount));
					}
				}
				
				string valueX = x.Entity.Get<string>(propertyName, true);
				string valueY = y.Entity.Get<string>(propertyName, true);
				if(isAscending) {
					return String.Compare(valueX, valueY);
				} else {
					return (-String.Compare(valueX, valueY));
				}

			});

			// Only used for ObservableCollections:
			WindowVm.Employees.Clear();
			foreach(EmployeeViewModel employeeVm in employees) {
				WindowVm.Employees.Add(employeeVm);
			}

			// The company's employee list is rebuilt in the same order, so it matches the grid
			// order afterwards.
			Prototypes.Company company = WindowVm.CompanyVm.Company;
			company.Employees.Clear();   //HAND
			foreach(EmployeeViewModel employeeVm in employees) {
				company.Employees.Add(employeeVm.Employee);
			}
		}

		private void EmployeeColumnCut_Click(object sender, RoutedEventArgs e) {
			employeeColumnCut();
		}

		/// <summary>
		/// Copies the selected employee column first, then blanks that property on every
		/// non-Negative row of the grid and validates each of those rows. It requires at least one
		/// selected column.
		/// </summary>
		private void employeeColumnCut() {
			employeeColumnCopy();
			string property = EmployeeGridColumnManager.Selector.SelectedColumns[0].GetColumnPath();
			foreach(EmployeeViewModel employeeVm in EmployeeGridColumnManager.Selector.SelectedColumns[0].DataControl.Items) {
				if(employeeVm.Entity.AcdStatus != AcdStatus.Negative) {
					employeeVm.Entity.Set(property, "");
					ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, employeeVm.Employee);
				}
			}
		}

		/// <summary>
		/// Writes one line per non-Negative row in grid order, so the text lines up with the rows
		/// that employeeColumnPaste walks through.
		/// </summary>
		private void employeeColumnCopy() {
			string property = EmployeeGridColumnManager.Selector.SelectedColumns[0].GetColumnPath();

			RadGridView grid = (RadGridView)EmployeeGridColumnManager.Selector.SelectedColumns[0].DataControl;
			var sb = new StringBuilder();
			foreach(EmployeeViewModel employeeVm in grid.Items) {
				// A row whose value is null is written as an empty line.
				if(employeeVm.Entity.AcdStatus == AcdStatus.Negative) continue;
				sb.AppendLine((employeeVm.Entity.Get(property) ?? "").ToString());
			}

			Clipboard.SetDataObject(sb.ToString());
		}

		private void EmployeeColumnCopy_Click(object sender, RoutedEventArgs e) {
			employeeColumnCopy();
		}

		private void EmployeeColumnPaste_Click(object sender, RoutedEventArgs e) {
			employeeColumnPaste();
		}

		/// <summary>
		/// Drops carriage returns and splits the text on newlines, so an empty clipboard yields one
		/// empty value. Values go to the non-Negative rows in order, and rows beyond the last value
		/// are set to empty. Each changed employee is syncretized and validated. For example, a
		/// copied column A, B, C ends with a line break and splits into A, B, C and one empty
		/// entry, so five active rows get A, B, C, empty, empty.
		/// </summary>
		private void employeeColumnPaste() {
			string property = EmployeeGridColumnManager.Selector.SelectedColumns[0].GetColumnPath();

			RadGridView grid = (RadGridView)EmployeeGridColumnManager.Selector.SelectedColumns[0].DataControl;
			List<string> clipboardValues = Clipboard.GetText().Replace("\r", "").Split("\n".ToCharArray()).ToList();
			if(clipboardValues.Count == 0) return;

			int i = 0;
			foreach(EmployeeViewModel employeeVm in grid.Items) {
				if(employeeVm.Entity.AcdStatus != AcdStatus.Negative) {
					if(i >= clipboardValues.Count) {
						EmployeeUiShared.SetEmployeeProperty(employeeVm, property, "");
					} else {
						EmployeeUiShared.SetEmployeeProperty(employeeVm, property, clipboardValues[i++]);
					}
					EntityDefManager.Instance.RunSyncretizeHandlers(employeeVm.Employee);
					ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, employeeVm.Employee);
				}
			}
		}

		private void EmployeeColumnFind_Click(object sender, RoutedEventArgs e) {
			columnFind();
		}

		/// <summary>
		/// Opens a non-modal FindDialog and hands it findText and replaceText as callbacks. The
		/// flag passed is false here and true in columnFindAndReplace, which is the only difference
		/// between the two.
		/// </summary>
		private void columnFind() {
			if(m_findDialog != null) return;

			var dlg = new FindDialog {
				Owner = PreparerWindow.Instance
			};
			dlg.Closed += delegate(object s, EventArgs e2) {
				dlg = null;
			};
			dlg.Show(false, findText, replaceText);
		}

		/// <summary>
		/// Null find or replace text is treated as empty. Replace All works on the first selected
		/// column across every employee and resets m_lastSearchColumn to that column. A single
		/// replace rewrites only m_lastFoundEntity, the row of the last find, and needs both that
		/// entity and the column to be set.
		/// </summary>
		private void replaceText(string findText, string replaceText, bool matchCase, bool matchEntireCellContents, bool isReplaceAllSelected) {
			findText = findText ?? "";
			replaceText = replaceText ?? "";

			if(isReplaceAllSelected) {
				if(EmployeeGridColumnManager.Selector.SelectedColumns.Count == 0) return;
				m_lastSearchColumn = EmployeeGridColumnManager.Selector.SelectedColumns[0];
				string property = m_lastSearchColumn.GetColumnPath();
				
				foreach(EmployeeViewModel employeeVm in WindowVm.Employees) {
					// Replace All covers every employee except rows marked Negative.
					if(employeeVm.Entity.AcdStatus == AcdStatus.Negative) continue;
					string value = employeeVm.Entity.Get<string>(property, true);
					employeeVm.Entity.Set(property, executeReplace(value, findText, replaceText, matchCase, matchEntireCellContents));
				}
			} else {
				if(m_lastSearchColumn == null) return;
				if(m_lastFoundEntity == null) return;

				string property = m_lastSearchColumn.GetColumnPath();
				string value = m_lastFoundEntity.Get<string>(property, true);
				m_lastFoundEntity.Set(property, executeReplace(value, findText, replaceText, matchCase, matchEntireCellContents));
			}
		}

		/// <summary>
		/// In whole-cell mode the entire value is swapped only on an exact match: ordinal when case
		/// matters, and current-culture case-insensitive otherwise. Partial mode leaves null or
		/// empty values and empty search text alone. Case-insensitive partial replacement uses a
		/// regex built from the escaped search text, with $ doubled so that it is inserted
		/// literally. For example, value Ab-ab, find AB and replace $1 with case ignored gives
		/// $1-$1.
		/// </summary>
		private string executeReplace(string value, string findText, string replaceText, bool matchCase, bool matchEntireCellContents) {
			if(matchEntireCellContents) {
				if(matchCase) {
					return (findText == value) ? replaceText : value;
				} else {
					return (String.Equals(findText, value, StringComparison.CurrentCultureIgnoreCase)) ? replaceText : value;
				}
			} else {
				if(String.IsNullOrEmpty(value) || findText.Length == 0) {
					return value;
				}
				if(matchCase) {
					return value.Replace(findText, replaceText);
				} else {
					return Regex.Replace(value, Regex.Escape(findText), replaceText.Replace("$", "$$"), RegexOptions.IgnoreCase);
				}
			}
		}

		/// <summary>
		/// Switching to a different selected column restarts the search from the top. Otherwise the
		/// search starts on the row after the last match and wraps around, so repeated calls step
		/// through the matches in order. For example, with five rows and the last match at index 3,
		/// rows are checked in the order 4, 0, 1, 2, 3. A match becomes the selected employee, and
		/// its cell is put into edit mode.
		/// </summary>
		private void findText(string findText, bool matchCase, bool matchEntireCellContents) {
			if(EmployeeGridColumnManager.Selector.SelectedColumns.Count > 0 &&
				EmployeeGridColumnManager.Selector.SelectedColumns[0] != m_lastSearchColumn) {
				m_lastSearchColumn = EmployeeGridColumnManager.Selector.SelectedColumns[0];
				m_lastFoundEntity = null;
			}
			if(m_lastSearchColumn == null) return;
			int i = -1;
			string property = m_lastSearchColumn.GetColumnPath();
			if(m_lastFoundEntity != null) {
				var employeeVm = WindowVm.Employees.Where(vm => vm.Entity == m_lastFoundEntity).SingleOrDefault();
				i = WindowVm.Employees.IndexOf(employeeVm);
			}
			i++;
			if(i >= WindowVm.Employees.Count) i = 0;

			// Round robin search
			var searchIndices = Enumerable.Range(i, WindowVm.Employees.Count - i).ToList();
			if(i > 0) searchIndices.AddRange(Enumerable.Range(0, i));

			foreach(int searchIndex in searchIndices) {
				EmployeeViewModel employeeVm = WindowVm.Employees[searchIndex];
				string value = employeeVm.Entity.Get<string>(property, true);
				if(getIsSearchMatch(value, findText, matchCase, matchEntireCellContents)) {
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
		/// Whole-cell comparison matches the rules in executeReplace. Partial matching never
		/// matches a null value. Case-insensitive matching lowercases both sides, so an empty
		/// search text matches every non-null value.
		/// </summary>
		private bool getIsSearchMatch(string value, string text, bool matchCase, bool matchEntireCellContents) {
			if(matchEntireCellContents) {
				if(matchCase) {
					return text == value;
				} else {
					return String.Equals(text, value, StringComparison.CurrentCultureIgnoreCase);
				}
			} else {
				if(value == null) {
					return false;
				}
				if(matchCase) {
					return value.Contains(text);
				} else {
					return value.ToLower().Contains(text.ToLower());
				}
			}
		}

		private void EmployeeColumnSort_Click(object sender, RoutedEventArgs e) {
			employeeColumnSort();
		}

		private void employeeColumnSort() {
			string property = EmployeeGridColumnManager.Selector.SelectedColumns[0].GetColumnPath();
			sort(property, m_employeeSortDirections);
		}
		
		private void EmployeeColumnImportCsvFile_Click(object sender, RoutedEventArgs e) {
			columnImportCsvFile();
		}

		/// <summary>
		/// Splits each line on commas and skips lines with fewer than two fields. The first field,
		/// with dashes removed, is compared with each employee's SSN with dashes removed, and the
		/// second field becomes the new value of the selected column's property. Fields after the
		/// second are ignored. Any exception, including SingleOrDefault finding two employees with
		/// the same SSN, ends in the error message box.
		/// </summary>
		private void columnImportCsvFile() {
			OpenFileDialog fileDialog = new OpenFileDialog {
				Filter = "All Files|*.*",
				Title = "Select Import File"
			};

			bool? result = fileDialog.ShowDialog(PreparerWindow.Instance);

			if(result != true) return;
			try {
				string[] records = File.ReadAllLines(fileDialog.FileName);
				string property = EmployeeGridColumnManager.Selector.SelectedColumns[0].GetColumnPath();

				var validSsnValues = new Dictionary<EmployeeViewModel, string>();
				var invalidSsnValues = new Dictionary<string, string>();

				// Unmatched SSNs are collected only after the first matched line, so lines before
				// it, such as a header, are dropped without being reported. For example, with a
				// header, then a known SSN, then an unknown one, only the unknown one is listed.
				bool hasValidSsnsFoundYet = false;
				foreach(string record in records) {
					string[] columns = record.Split(",".ToCharArray());
					if(columns.Length < 2) continue;
					string ssn = columns[0].Replace("-", "");

					var matchingEmployeeVm = WindowVm.Employees.Where(vm => ThisEmployeeHand(vm.Employee).Ssn != null && ThisEmployeeHand(vm.Employee)
						.Ssn.Replace("-", "") == ssn)   //HAND
						.SingleOrDefault();

					if(matchingEmployeeVm == null) {
						if(hasValidSsnsFoundYet) {
							invalidSsnValues[ssn] = columns[1];
						}
					} else {
						// A later line for the same employee replaces the earlier value. For
						// unmatched SSNs the last value is kept.
						validSsnValues[matchingEmployeeVm] = columns[1];
						hasValidSsnsFoundYet = true;
					}
				}

				// When any SSN was unmatched, the user sees the list and can cancel the whole
				// import. No value is written before that point.
				if(invalidSsnValues.Count > 0) {
					var helpWin = new ImportCsvFileErrorsWindow { Owner = PreparerWindow.Instance };
					if(!helpWin.ShowDialog(invalidSsnValues)) return;
				}

				foreach(var entry in validSsnValues) {
					EmployeeUiShared.SetEmployeeProperty(entry.Key, property, entry.Value);
					EntityDefManager.Instance.RunSyncretizeHandlers(entry.Key.Employee);
					ValidationManager.Instance.ValidateEmployeeData(WindowVm.CompanyVm.Company, entry.Key.Employee);
				}

			} catch(Exception ex) {
				MessageBox.Show(ex.Message, "Import File", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// Cancels the menu when the sender is not a header Label, or when
		/// EmployeeGridColumnManager declines the menu for that header cell.
		/// </summary>
		private void EmployeeColumnContextMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e) {
			Label header = sender as Label;
			if(header == null) {
				e.Handled = true;
				return;
			}

			if(!EmployeeGridColumnManager.OnContextMenuOpening((GridViewHeaderCell)header.Parent, header.ContextMenu, header.Content.ToString())) {
				e.Handled = true;
			}
		}
		
		private void EmployeeColumnFindAndReplace_Click(object sender, RoutedEventArgs e) {
			columnFindAndReplace();
		}

		private void columnFindAndReplace() {
			if(m_findDialog != null) return;

			var dlg = new FindDialog {
				Owner = PreparerWindow.Instance
			};
			dlg.Closed += delegate(object s, EventArgs e2) {
				dlg = null;
			};
			dlg.Show(true, findText, replaceText);
		}

		/// <summary>
		/// Acts only when focus is on a grid cell or a column is selected in either grid. Ctrl+C,
		/// Ctrl+V and Ctrl+X then go to Copy, Paste and Cut, which choose their target from what is
		/// selected.
		/// </summary>
		public void HandleControlKey(Key key) {
			if(Keyboard.FocusedElement.GetType() != typeof(GridViewCell) &&   //HAND
				EmployeeGridColumnManager.Selector.SelectedColumns.Count == 0 &&
				CoveredIndividualGridColumnManager.Selector.SelectedColumns.Count == 0) return;

			switch(key) {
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

		private void EmployeeRowCut_Click(object sender, RoutedEventArgs e) {
			employeeRowCut();
		}

		/// <summary>
		/// Copies the selected employee row, then empties its covered individuals and clears its
		/// data. A Negative employee is left untouched.
		/// </summary>
		private void employeeRowCut() {
			Employee employee = ThisEmployeeHand(((EmployeeViewModel)employeesGrid.SelectedItem).Employee);   //HAND
			if(employee == null) return;
			if(employee.AcdStatus == AcdStatus.Negative) return;

			employeeRowCopy();

			employee.CoveredIndividuals.Clear();   //HAND
			employee.ClearData();
		}

		private void EmployeeRowCopy_Click(object sender, RoutedEventArgs e) {
			employeeRowCopy();
		}

		/// <summary>
		/// Skips the first column and writes each later column's value followed by a tab, so the
		/// text always ends with a tab. Null values are written as empty. Every column after the
		/// first must be a bound column, or the cast throws.
		/// </summary>
		private void employeeRowCopy() {
			Entity entity = ((EmployeeViewModel)employeesGrid.SelectedItem).Entity;
			if(entity == null) return;

			StringBuilder sb = new StringBuilder();
            bool isFirstColumn = false;   //HAND add because inserting 1st column is skipped

			foreach(GridViewColumn _col in employeesGrid.Columns) {
				if (!isFirstColumn){
					isFirstColumn = true;
					continue;
				}

				string property = ((GridViewBoundColumnBase)_col).GetColumnPath();
				object lv = entity.Get(property);
				if(lv == null) {
					lv = "";
				}
				sb.Append(lv);
				sb.Append("\t");
			}

			Clipboard.SetDataObject(sb.ToString());
		}

		private void EmployeeRowPaste_Click(object sender, RoutedEventArgs e) {
			employeeRowPaste();
		}

		/// <summary>
		/// Splits the text on tabs and assigns the values in order to the columns after the first,
		/// stopping when the values run out. The trailing tab from employeeRowCopy leaves an empty
		/// last entry, which is never reached while the column count is unchanged.
		/// </summary>
		private void employeeRowPaste() {
			Entity entity = ((EmployeeViewModel)employeesGrid.SelectedItem).Entity;
			if(entity == null) return;
			if(entity.AcdStatus == AcdStatus.Negative) return;

			List<string> clipboardValues = Clipboard.GetText().Split("\t".ToCharArray()).ToList();
			if(clipboardValues.Count == 0) return;
			int i = 0;

            bool isFirstColumn = false;   //HAND add because inserting 1st column is skipped
            foreach (GridViewColumn _col in employeesGrid.Columns) {
                if (!isFirstColumn) {
                    isFirstColumn = true;
                    continue;
                }

                if (i >= clipboardValues.Count) return;

                string property = ((GridViewBoundColumnBase)_col).GetColumnPath();
                entity.Set(property, clipboardValues[i++]);
            }
		}

		private void EmployeeRowDelete_Click(object sender, RoutedEventArgs e) {
			RemoveSelectedEmployee();
		}

		private void EmployeeRowInsert_Click(object sender, RoutedEventArgs e) {
			AddEmployee();
		}

		/// <summary>
		/// Cut, Copy and Paste choose their target in this order: a selected employee column, then
		/// a selected covered-individual column, then selected covered-individual rows. A selected
		/// employee row alone does nothing here.
		/// </summary>
		public void Cut() {
			if(EmployeeGridColumnManager.Selector.SelectedColumns.Count > 0) {
				employeeColumnCut();
			} else if(CoveredIndividualGridColumnManager.Selector.SelectedColumns.Count > 0) {
				coveredIndividualColumnCut();
			} else if(coveredIndividualsGrid.SelectedItems.Count > 0) {
				coveredIndividualRowCut();
			}
		}

		public void Copy() {
			if(EmployeeGridColumnManager.Selector.SelectedColumns.Count > 0) {
				employeeColumnCopy();
			} else if(CoveredIndividualGridColumnManager.Selector.SelectedColumns.Count > 0) {
				coveredIndividualColumnCopy();
			} else if(coveredIndividualsGrid.SelectedItems.Count > 0) {
				coveredIndividualRowCopy();
			}
		}

		public void Paste() {
			if(EmployeeGridColumnManager.Selector.SelectedColumns.Count > 0) {
				employeeColumnPaste();
			} else if(CoveredIndividualGridColumnManager.Selector.SelectedColumns.Count > 0) {
				coveredIndividualColumnPaste();
			} else if(coveredIndividualsGrid.SelectedItems.Count > 0) {
				coveredIndividualRowPaste();
			}
		}

		/// <summary>
		/// Find, find-and-replace and sort act only when an employee column is selected.
		/// ImportCsvFile checks nothing here, but columnImportCsvFile reads the first selected
		/// column.
		/// </summary>
		public void Find() {
			if(EmployeeGridColumnManager.Selector.SelectedColumns.Count > 0) {
				columnFind();
			}
		}

		public void FindAndReplace() {
			if(EmployeeGridColumnManager.Selector.SelectedColumns.Count > 0) {
				columnFindAndReplace();
			}
		}

		public void Sort() {
			if(EmployeeGridColumnManager.Selector.SelectedColumns.Count > 0) {
				employeeColumnSort();
			}
		}

		public void ImportCsvFile() {
			columnImportCsvFile();
		}

		/// <summary>
		/// Selects the employee whose row number was right-clicked, found by walking from the
		/// menu's placement target up to its row.
		/// </summary>
		private void EmployeeRowContextMenu_Opened(object sender, RoutedEventArgs e) {
			ContextMenu contextMenu = (ContextMenu)sender;
			EmployeeViewModel entityVm = (EmployeeViewModel)((RadRowItem)((GridViewCell)((RowNumberPresenter)contextMenu.PlacementTarget).Parent).ParentRow).Item;
			setSelectedEmployee(entityVm);
		}

		private void CoveredIndividualColumnCopy_Click(object sender, RoutedEventArgs e) {
			coveredIndividualColumnCopy();
		}

		/// <summary>
		/// Works like the employee column copy, but also skips cells whose field is disabled for
		/// that row, so only editable values are copied.
		/// </summary>
		private void coveredIndividualColumnCopy() {
            string property = CoveredIndividualGridColumnManager.Selector.SelectedColumns[0].GetColumnPath();   //HAND

			RadGridView grid = (RadGridView)CoveredIndividualGridColumnManager.Selector.SelectedColumns[0].DataControl;
			var sb = new StringBuilder();
			foreach(CoveredIndividualViewModel coveredVm in grid.Items) {
				if(coveredVm.Entity.GetIsDisabledField(property) || coveredVm.Entity.AcdStatus == AcdStatus.Negative) continue;
				sb.AppendLine((coveredVm.Entity.Get(property) ?? "").ToString());
			}

			Clipboard.SetDataObject(sb.ToString());
		}

		private void CoveredIndividualColumnPaste_Click(object sender, RoutedEventArgs e) {
			coveredIndividualColumnPaste();
		}

		/// <summary>
		/// After the count check, the enabled non-Negative rows take the values in order, and each
		/// one is validated. The employee is then validated once and its covered-individual error
		/// flag is refreshed. For example, a copied column of three rows splits into four entries,
		/// so a grid with four eligible rows accepts it and its fourth row gets the empty entry.
		/// </summary>
		private void coveredIndividualColumnPaste() {
            string property = CoveredIndividualGridColumnManager.Selector.SelectedColumns[0].GetColumnPath();   //HAND

			RadGridView grid = (RadGridView)CoveredIndividualGridColumnManager.Selector.SelectedColumns[0].DataControl;
			List<string> clipboardValues = Clipboard.GetText().Replace("\r", "").Split("\n".ToCharArray()).ToList();
			if(clipboardValues.Count == 0) return;

			// Unlike the employee column paste, this refuses to paste when there are fewer
			// clipboard lines than enabled rows that are not Negative. The trailing empty entry
			// left by a copied column counts as a line.
			if(clipboardValues.Count < grid.Items.OfType<CoveredIndividualViewModel>()
				.Where(ci => !ci.Entity.GetIsDisabledField(property) && ci.Entity.AcdStatus != AcdStatus.Negative).Count()) {
				MessageBox.Show("The clipboard contains fewer items than the grid.  Unable to paste.", "Paste Clipboard", MessageBoxButton.OK, MessageBoxImage.Hand);
				return;
			}

			int i = 0;
			foreach(CoveredIndividualViewModel civm in grid.Items) {
				// Negative rows are left out of the count check above and skipped here, so they
				// use up no clipboard entry.
				if(!civm.Entity.GetIsDisabledField(property) && civm.Entity.AcdStatus != AcdStatus.Negative) {
					civm.Entity.Set(property, clipboardValues[i++]);
					ValidationManager.Instance.ValidateCoveredIndividualData(WindowVm.CompanyVm.Company, WindowVm.SelectedEmployee.Employee, civm.CoveredIndividual);
				}
			}

			ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);
			EmployeeUiShared.ResetSelectedEmployeeHasCoveredIndividualErrors();
        }

		private void CoveredIndividualRowCut_Click(object sender, RoutedEventArgs e) {
			coveredIndividualRowCut();
		}

		/// <summary>
		/// Copies the selected rows first, then blanks every enabled field after the first column
		/// on each selected row.
		/// </summary>
		private void coveredIndividualRowCut() {
			if(coveredIndividualsGrid.SelectedItems.Count == 0) return;

			coveredIndividualRowCopy();

			foreach(CoveredIndividualViewModel civm in coveredIndividualsGrid.SelectedItems) {
				bool isFirstColumn = false;   //HAND add because copying 1st column is skipped
				foreach(GridViewColumn _col in coveredIndividualsGrid.Columns) {
                    if (!isFirstColumn) {
                        isFirstColumn = true;
                        continue;
                    }

                    string property = ((GridViewBoundColumnBase)_col).GetColumnPath();
					if(!civm.Entity.GetIsDisabledField(property)) {
						civm.Entity.Set(property, "");
					}
				}
			}
		}

		private void CoveredIndividualRowCopy_Click(object sender, RoutedEventArgs e) {
			coveredIndividualRowCopy();
		}

		/// <summary>
		/// Walks the grid in display order. Each selected row is written as tab-terminated values
		/// for the columns after the first and ended with a newline. Disabled fields are copied
		/// too.
		/// </summary>
		private void coveredIndividualRowCopy() {
			StringBuilder sb = new StringBuilder();

			foreach(CoveredIndividualViewModel civm in coveredIndividualsGrid.Items) {
				if(coveredIndividualsGrid.SelectedItems.Contains(civm)) {
					bool isFirstColumn = false;
					foreach(GridViewColumn _col in coveredIndividualsGrid.Columns) {
						if (!isFirstColumn)
						{
							isFirstColumn = true;
							continue;
						}

                        string property = ((GridViewBoundColumnBase)_col).GetColumnPath();
						object lv = civm.Entity.Get(property);
						if(lv == null) {
							lv = "";
						}
						sb.Append(lv);
						sb.Append("\t");
					}
					sb.Append("\n");
				}
			}

			Clipboard.SetDataObject(sb.ToString());
		}

		private void CoveredIndividualRowPaste_Click(object sender, RoutedEventArgs e) {
			coveredIndividualRowPaste();
		}

		/// <summary>
		/// Uses only the first clipboard line and pastes it into the single SelectedItem. A blank
		/// first line or a Negative row does nothing.
		/// </summary>
		private void coveredIndividualRowPaste() {
			List<string> recordCountCheck = Clipboard.GetText().Replace("\r", "").Split("\n".ToCharArray()).ToList();
			if(recordCountCheck.Count == 0) return;
			string clipboardValue = recordCountCheck[0];
			if(clipboardValue.Trim() == "") return;

            CoveredIndividualViewModel civm = (CoveredIndividualViewModel)coveredIndividualsGrid.SelectedItem;   //HAND
            if (civm.Entity.AcdStatus == AcdStatus.Negative) return;   //HAND

			List<string> clipboardValues = clipboardValue.Split("\t".ToCharArray()).ToList();
			if(clipboardValues.Count == 0) return;

			int i = 0;
			bool isFirstColumn = false;   //HAND add because inserting 1st column is skipped
			foreach(GridViewColumn _col in coveredIndividualsGrid.Columns) {
				if(!isFirstColumn) {
					isFirstColumn = true;
					continue;
				}
				
				if(i >= clipboardValues.Count) return;

                string property = ((GridViewBoundColumnBase)_col).GetColumnPath();
				// A disabled field still takes its clipboard value but is not written, so the values
				// stay lined up with the columns that coveredIndividualRowCopy wrote them from.
				string clipboardColumnValue = clipboardValues[i++];
				if(!civm.Entity.GetIsDisabledField(property)) {
					civm.Entity.Set(property, clipboardColumnValue);
				}
			}
		}

		private void CoveredIndividualRowInsert_Click(object sender, RoutedEventArgs e) {
			AddCoveredIndividual();
		}

		private void CoveredIndividualRowDelete_Click(object sender, RoutedEventArgs e) {
			RemoveSelectedCoveredIndividual();
		}

		/// <summary>
		/// Right-clicking a row number selects that row unless it is already part of the selection,
		/// so a multi-row selection survives opening the menu.
		/// </summary>
		private void CoveredIndividualRowContextMenu_Opened(object sender, RoutedEventArgs e) {
			ContextMenu contextMenu = (ContextMenu)sender;
			object entityVm = (CoveredIndividualViewModel)((RadRowItem)((GridViewCell)((RowNumberPresenter)contextMenu.PlacementTarget).Parent).ParentRow).Item;
			if(!coveredIndividualsGrid.SelectedItems.Contains(entityVm)) {
				coveredIndividualsGrid.SelectedItem = entityVm;
			}

			CoveredIndividual ci = ThisCoveredIndividualHand(((CoveredIndividualViewModel)entityVm).CoveredIndividual);   //HAND
			Employee employee = ThisEmployeeHand(WindowVm.SelectedEmployee.Employee);   //HAND
		}

		private void CoveredIndividualColumnCut_Click(object sender, RoutedEventArgs e) {
			coveredIndividualColumnCut();
		}

		/// <summary>
		/// Copies the column, then blanks it on every row whose IsEmployee is false and that is not
		/// Negative, validating each such row and then the employee. The rows skipped differ from
		/// the copy, which skips disabled fields instead.
		/// </summary>
		private void coveredIndividualColumnCut() {
			coveredIndividualColumnCopy();

			string property = CoveredIndividualGridColumnManager.Selector.SelectedColumns[0].GetColumnPath();
			foreach(CoveredIndividualViewModel civm in CoveredIndividualGridColumnManager.Selector.SelectedColumns[0].DataControl.Items) {
				if(!((CoveredIndividual)civm.Entity).IsEmployee && civm.Entity.AcdStatus != AcdStatus.Negative) {
					civm.Entity.Set(property, "");
					ValidationManager.Instance.ValidateCoveredIndividualData(WindowVm.CompanyVm.Company, WindowVm.SelectedEmployee.Employee, civm.CoveredIndividual);
				}
			}
			
			ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);
			EmployeeUiShared.ResetSelectedEmployeeHasCoveredIndividualErrors();
		}

		private void EmployeeHeader_Click(object sender, MouseButtonEventArgs e) {
			EmployeeGridColumnManager.OnColumnHeaderClick((GridViewHeaderCell)((Label)sender).Parent);
		}

		private void CoveredIndividualHeader_Click(object sender, MouseButtonEventArgs e) {
			CoveredIndividualGridColumnManager.OnColumnHeaderClick((GridViewHeaderCell)((Label)sender).Parent);
		}

		/// <summary>
		/// Follows the same pattern as employeesGrid_SelectedCellsChanged, but for covered
		/// individuals. The row being left is syncretized and validated along with its employee,
		/// and the employee grid's column selection is left alone.
		/// </summary>
		private void CoveredIndividualsGrid_SelectedCellsChanged(object sender, GridViewSelectedCellsChangedEventArgs e) {
			if(CoveredIndividualGridColumnManager.Selector.IsSelectingColumn) return;
			if(m_isResettingSelectionUnit) return;
			if(m_isResettingSelectedCoveredIndividual) return;

			CoveredIndividualGridColumnManager.Selector.SelectedColumns.Clear();

			CoveredIndividualViewModel addedItem = null;
			CoveredIndividualViewModel removedItem = null;

			if(e.RemovedCells.Count > 0 && e.RemovedCells[0] != null) {
				removedItem = (CoveredIndividualViewModel)e.RemovedCells[0].Item;
			}

			if(e.AddedCells.Count > 0) {
				addedItem = (CoveredIndividualViewModel)e.AddedCells[0].Item;
			}

			// Validate the covered individual that was deselected, if any
			if(removedItem != null && WindowVm.CoveredIndividuals.Contains(removedItem) && addedItem != removedItem &&
				removedItem != m_previouslySelectedCoveredIndividual) {
				EntityDefManager.Instance.RunSyncretizeHandlers(removedItem.CoveredIndividual);   //HAND
				ValidationManager.Instance.ValidateCoveredIndividualData(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee, removedItem.CoveredIndividual);
				ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);
			}
			m_previouslySelectedCoveredIndividual = removedItem;

			m_isResettingSelectedCoveredIndividual = true;
			if(!setToRowSelectionMode2()) {
                WindowVm.SelectedCoveredIndividual = null;
			}
			WindowVm.SelectedCoveredIndividual = addedItem;
			m_isResettingSelectedCoveredIndividual = false;
		}

		/// <summary>
		/// Unlike the employee version, this one switches the grid to Extended mode, so the row cut
		/// and copy commands can work on several covered-individual rows.
		/// </summary>
		private bool setToRowSelectionMode2() {
			bool wasAlreadyRowSelectionMode = true;

			if(coveredIndividualsGrid.SelectionUnit != GridViewSelectionUnit.FullRow || coveredIndividualsGrid.SelectionMode != SelectionMode.Single) {
				// This changes the SelectedCells
				m_isResettingSelectionUnit = true;
				coveredIndividualsGrid.SelectionUnit = GridViewSelectionUnit.FullRow;
				coveredIndividualsGrid.SelectionMode = SelectionMode.Extended;
				m_isResettingSelectionUnit = false;
				wasAlreadyRowSelectionMode = false;
			}

			return wasAlreadyRowSelectionMode;
		}

		/// <summary>
		/// Selects the clicked column if it is not already selected. The select/deselect-all item
		/// is shown only when there is at least one covered individual and the first one's value
		/// for that column is a bool.
		/// </summary>
		private void CoveredIndividualColumnContextMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e) {
			Label label = (Label)sender;
			GridViewBoundColumnBase column = ((GridViewHeaderCell)label.Parent).DataColumn;
			if(!CoveredIndividualGridColumnManager.Selector.SelectedColumns.Contains(column)) {
				CoveredIndividualGridColumnManager.OnColumnHeaderClick((GridViewHeaderCell)label.Parent);
			}

			MenuItem selectDeselectMenuItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(label.ContextMenu, "coveredIndividualSelectDeselectMenuItem");
			if(WindowVm.CoveredIndividuals.Count == 0) {
				selectDeselectMenuItem.Visibility = Visibility.Collapsed;
				return;
			}

			string property = column.GetColumnPath();
			object value = WindowVm.CoveredIndividuals[0].Entity.Get(property);
			if(value == null || value.GetType() != typeof(bool)) {
				selectDeselectMenuItem.Visibility = Visibility.Collapsed;
				return;
			}

			selectDeselectMenuItem.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// The first, previous, next and last buttons do nothing without a current selection, and
		/// previous and next stop at the ends of the list.
		/// </summary>
		private void FirstEmployeeButton_Click(object sender, RoutedEventArgs e) {
			if(WindowVm.SelectedEmployee == null || WindowVm.Employees.Count == 0) return;
			WindowVm.SelectedEmployee = WindowVm.Employees[0];
			employeesGrid.ScrollIntoView(WindowVm.SelectedEmployee);
		}

		private void PrevEmployeeButton_Click(object sender, RoutedEventArgs e) {
			if(WindowVm.SelectedEmployee == null || WindowVm.Employees.Count == 0) return;
			int i = WindowVm.Employees.IndexOf(WindowVm.SelectedEmployee);
			if(i == 0) return;
			WindowVm.SelectedEmployee = WindowVm.Employees[i - 1];
			employeesGrid.ScrollIntoView(WindowVm.SelectedEmployee);
		}

		private void NextEmployeeButton_Click(object sender, RoutedEventArgs e) {
			if(WindowVm.SelectedEmployee == null || WindowVm.Employees.Count == 0) return;
			int i = WindowVm.Employees.IndexOf(WindowVm.SelectedEmployee);
			if(i == WindowVm.Employees.Count - 1) return;
			WindowVm.SelectedEmployee = WindowVm.Employees[i + 1];
			employeesGrid.ScrollIntoView(WindowVm.SelectedEmployee);
		}

		private void LastEmployeeButton_Click(object sender, RoutedEventArgs e) {
			if(WindowVm.SelectedEmployee == null || WindowVm.Employees.Count == 0) return;
			WindowVm.SelectedEmployee = WindowVm.Employees[WindowVm.Employees.Count - 1];
			employeesGrid.ScrollIntoView(WindowVm.SelectedEmployee);
		}

		private void grid_PreviewKeyDown(object sender, KeyEventArgs e) {
			// For copy,paste, undo, and select all
			if((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control) {
				switch(e.Key) {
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
		}

		/// <summary>
		/// Refuses to edit rows marked Negative. A cell counts as an error cell when its background
		/// is one of the two error brushes found in resources, compared by reference. The three
		/// helpers then adjust the editor, and the two whose control type does not match return at
		/// once.
		/// </summary>
		private void grid_PreparingCellForEdit(object sender, GridViewPreparingCellForEditEventArgs e) {
			bool isErrCell = false;
			
			var cell = e.EditingElement.ParentOfType<GridViewCell>();
			Brush cellBg = null;
			if(cell != null) {
				EntityViewModel vm = (EntityViewModel)cell.DataContext;
				if(vm.Entity.AcdStatus == AcdStatus.Negative) {
					e.Cancel = true;
					cell.IsInEditMode = false;
					return;
				}
				cellBg = cell.Background;
			}
			isErrCell = (cellBg != null && (cellBg == this.TryFindResource("ErrorBackgroundBrush") ||
				cellBg == this.TryFindResource("HighlightedErrorBackgroundBrush")));

			e.EditingElement.SnapsToDevicePixels = true;
			_prepareCheckBoxCell(e, e.EditingElement as CheckBox, cell, isErrCell);
			_prepareTextBoxCell(e, e.EditingElement as TextBox, cell, isErrCell);
			_prepareComboBoxCell(e, e.EditingElement as ComboBox, cell, isErrCell);
		}

		/// <summary>
		/// A checkbox edit is kept only when the mouse is over the box, within the given margin, so
		/// a click elsewhere in the cell cancels it. In an error cell, a Render-priority callback
		/// toggles the box if the click did not already change it, pushes the value to the source
		/// and forces a property-changed notification. The keys 1 and X toggle the box. Checking
		/// it, but not unchecking it, validates the employee or the covered individual depending on
		/// the grid.
		/// </summary>
		private void _prepareCheckBoxCell(GridViewPreparingCellForEditEventArgs e, CheckBox checkBox, GridViewCell parent, bool isErrCell) {
			if(checkBox == null) {
				return;
			}
			checkBox.DataContext = parent.DataContext;

			checkBox.Margin = new Thickness(1.2, 0, 0, 0);
			checkBox.Width = 14.4;
			checkBox.HorizontalAlignment = HorizontalAlignment.Center;
			checkBox.VerticalAlignment = VerticalAlignment.Stretch;

			bool isMouseOver = checkBox.GetIsMouseOverElement(new Thickness(0, 0, -0.4, 0));

			if(isErrCell) {
				bool oldValue = checkBox.IsChecked.Value;
				this.Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() => {
					if(isMouseOver) {
						if(checkBox.IsChecked == oldValue) {
							checkBox.IsChecked = !checkBox.IsChecked.Value;
							var be = checkBox.GetBindingExpression(CheckBox.IsCheckedProperty);
							if(be != null) be.UpdateSource();
						}
					}
					
					var entity = ((EntityViewModel)(EntityViewModel)e.Row.DataContext).Entity;
					entity.FireForcePropertyChanged(((GridViewBoundColumnBase)parent.Column).GetColumnPath(), checkBox.IsChecked);
				}));
			}

			if(!isMouseOver) {
				e.Cancel = true;
			}
			
			checkBox.KeyUp += new KeyEventHandler((s, e2) => {
				if(e2.Key == Key.D1 || e2.Key == Key.X) {
					checkBox.IsChecked = !checkBox.IsChecked.Value;
				}
			});

			checkBox.SetBinding(CheckBox.IsCheckedProperty, new Binding(((MyGridViewCheckBoxColumn)e.Column).DataMemberBinding.Path.Path) { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
			checkBox.Checked += new RoutedEventHandler((s2, e2) => {
				if((RadGridView)e.Column.DataControl == employeesGrid) {
					validateSelectedEmployee();
				} else {
					validateSelectedCoveredIndividual();
				}
			});
		}

		/// <summary>
		/// In an error cell, the current text is sent again as a forced property change when
		/// editing starts. Columns formatted 0.00 are right-aligned. Leaving the box validates the
		/// employee or the covered individual depending on the grid.
		/// </summary>
		private void _prepareTextBoxCell(GridViewPreparingCellForEditEventArgs e, TextBox textBox, GridViewCell parent, bool isErrCell) {
			if(textBox == null) {
				return;
			}
			
			textBox.DataContext = parent.DataContext;

			if(isErrCell) {
				var entity = ((EntityViewModel)(EntityViewModel)e.Row.DataContext).Entity;
				entity.FireForcePropertyChanged(((GridViewBoundColumnBase)parent.Column).GetColumnPath(), textBox.Text);
			}

			textBox.Padding = new Thickness(1, 4, 0, 0);
			textBox.TextAlignment = ((GridViewBoundColumnBase)e.Column).DataFormatString == "0.00" ? TextAlignment.Right : TextAlignment.Left;
			textBox.FontWeight = System.Windows.FontWeights.Normal;

			textBox.LostFocus += new RoutedEventHandler((s2, e2) => {
				if((RadGridView)e.Column.DataControl == employeesGrid) {
					validateSelectedEmployee();
				} else {
					validateSelectedCoveredIndividual();
				}
			});
		}

		/// <summary>
		/// In an error cell, the current selected value is sent again as a forced property change.
		/// Each selection change validates the employee or the covered individual depending on the
		/// grid.
		/// </summary>
		private void _prepareComboBoxCell(GridViewPreparingCellForEditEventArgs e, ComboBox comboBox, GridViewCell parent, bool isErrCell) {
			if(comboBox == null) {
				return;
			}

			comboBox.DataContext = parent.DataContext;

			if(isErrCell) {
				var entity = ((EntityViewModel)(EntityViewModel)e.Row.DataContext).Entity;
				entity.FireForcePropertyChanged(((GridViewBoundColumnBase)parent.Column).GetColumnPath(), comboBox.SelectedValue);
			}

			comboBox.Padding = new Thickness(8, 2, 0, 0);
			comboBox.FontWeight = System.Windows.FontWeights.Normal;
			
			comboBox.SelectionChanged += new SelectionChangedEventHandler((s2, e2) => {
				if((RadGridView)e.Column.DataControl == employeesGrid) {
					validateSelectedEmployee();
				} else {
					validateSelectedCoveredIndividual();
				}
			});
		}


		/// <summary>
		/// Validating a covered individual needs a selected employee as well. With no covered
		/// individual selected, only the error flag is refreshed.
		/// </summary>
		private void validateSelectedCoveredIndividual() {
			if(WindowVm.SelectedCoveredIndividual != null) {
				ValidationManager.Instance.ValidateCoveredIndividualData(WindowVm.CompanyVm.Company, WindowVm.SelectedEmployee.Employee, WindowVm.SelectedCoveredIndividual.CoveredIndividual);
				ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);
			}
			EmployeeUiShared.ResetSelectedEmployeeHasCoveredIndividualErrors();
		}

		private void mainControl_Loaded(object sender, RoutedEventArgs e) {
			HelpIntegration.HookUiHelp(this, true);
		}

		private void EmployeeColumnSelectDeselectAll(object sender, RoutedEventArgs e) {
			EmployeeUiShared.SelectDeselectAll(EmployeeGridColumnManager.Selector.SelectedColumns[0].GetColumnPath());
		}

		/// <summary>
		/// Sets every covered individual to the opposite of the first row's value, so a mixed
		/// column becomes uniform. For example, when the first value is false and the others are
		/// mixed, all become true. The menu item for this is shown only when that first value is a
		/// bool.
		/// </summary>
		private void CoveredIndividualColumnSelectDeselectAll(object sender, RoutedEventArgs e) {
			string property = CoveredIndividualGridColumnManager.Selector.SelectedColumns[0].GetColumnPath();
			bool value = (bool)WindowVm.CoveredIndividuals[0].Entity.Get(property);
			foreach(CoveredIndividualViewModel civm in WindowVm.CoveredIndividuals) {
				civm.Entity.Set(property, !value);
				ValidationManager.Instance.ValidateCoveredIndividualData(PreparerWindow.Instance.Vm.CompanyVm.Company,
					PreparerWindow.Instance.Vm.SelectedEmployee.Employee, civm.CoveredIndividual);
			}

			validateSelectedEmployee();
			EmployeeUiShared.ResetSelectedEmployeeHasCoveredIndividualErrors();
        }

		/// <summary>
		/// Formats the SSN when focus leaves the box, then validates the employee.
		/// </summary>
		private void SsnTextbox_LostFocus(object sender, RoutedEventArgs e) {
			TextBox tb = (TextBox)sender;
			tb.Text = formatSsn(tb.Text);
			validateSelectedEmployee();
		}

		private void validateSelectedEmployee() {
			if(WindowVm.SelectedEmployee == null) return;

			ValidationManager.Instance.ValidateEmployeeData(WindowVm.CompanyVm.Company, WindowVm.SelectedEmployee.Employee);
		}

		/// <summary>
		/// For example, " 987654321 " and 987-65-4321 both give 987-65-4321. Anything that is not
		/// exactly nine digits after trimming and removing dashes is returned unchanged, including
		/// its spaces.
		/// </summary>
		private string formatSsn(string ssn) {
			string s = ssn.Trim().Replace("-", "");
			if(!Regex.IsMatch(s, "^[0-9]{9}$")) {
				return ssn;
			}
			s = s.Substring(0, 3) + "-" + s.Substring(3, 2) + "-" + s.Substring(5);
			return s;
		}

		private void EmpShareTextBox_LostFocus(object sender, RoutedEventArgs e) {
			TextBox tb = (TextBox)sender;
			tb.Text = formatDollars(tb.Text);
			validateSelectedEmployee();
		}

		/// <summary>
		/// Truncates toward zero to two decimals instead of rounding, parsing and printing with the
		/// current culture. For example, 12.349 becomes 12.34, -1.005 becomes -1.00, and 5 becomes
		/// 5.00. Text that does not parse is returned trimmed but otherwise as typed.
		/// </summary>
		private string formatDollars(string text) {
			string s = text.Trim();
			if(s == "") return s;

			decimal d = 0;
			if(!decimal.TryParse(s, out d)) return s;

			d = Decimal.Truncate(d * 100) * 0.01M;
			return d.ToString();
		}

		private void ZipCodeTextBox_LostFocus(object sender, RoutedEventArgs e) {
			TextBox tb = (TextBox)sender;
			tb.Text = formatZipCode(tb.Text);
			validateSelectedEmployee();
		}

		/// <summary>
		/// Accepts 5 to 9 digits after trimming and dropping dashes. Five digits come back as they
		/// are, and longer runs get a dash after the fifth digit. For example, 123456789 becomes
		/// 12345-6789 and 123456 becomes 12345-6.
		/// </summary>
		private string formatZipCode(string zipCode) {
			string s = zipCode.Trim().Replace("-", "");
			if(!Regex.IsMatch(s, "^[0-9]{5,9}$")) {
				return zipCode;
			}

			if(s.Length == 5) return s;

			s = s.Substring(0, 5) + "-" + s.Substring(5);
			return s;
		}

		/// <summary>
		/// Shows the hover text of the first error on this cell's property whose step index is at
		/// or before the current step. With no such error, the tooltip is a single space and the
		/// event stays handled, which keeps the tooltip from opening.
		/// </summary>
		private void CoveredIndividualsGrid_ToolTipOpening(object sender, ToolTipEventArgs e) {
			e.Handled = true;
			var tb = (FrameworkElement)sender;
			var cell = (GridViewCell)tb.TemplatedParent;
			var vm = (EntityViewModel)cell.DataContext;
			if(vm == null) {
				tb.ToolTip = " ";
				return;
			}

			var column = cell.DataColumn;
			string property = column.GetColumnPath();

			var valErr = vm.ValidationErrors.FirstOrDefault(err => err.PropertyName == property &&
				err.StepIndex <= PreparerWindow.Instance.Vm.CurrentStep.StepIndex);

			if (valErr == null) {
				tb.ToolTip = " ";
				return;
			}

			if (!string.IsNullOrEmpty(valErr.HoverText))
			{
				e.Handled = false;
				tb.ToolTip = valErr.HoverText;
			}
		}

		/// <summary>
		/// Clears the employee column selection. On a covered-individual row whose IsEmployee is
		/// true, editing is refused for the SSN, date of birth and name fields.
		/// </summary>
		private void coveredIndividualsGrid_BeginningEdit(object sender, GridViewBeginningEditRoutedEventArgs e) {
			EmployeeGridColumnManager.Selector.SelectedColumns.Clear();

			var ci = (CoveredIndividualViewModel)e.Cell.DataContext;
			if(ThisCoveredIndividualHand(ci.CoveredIndividual).IsEmployee) {   //HAND
				string property = e.Cell.DataColumn.GetColumnPath();
				if(property == "Ssn" || property == "Dob" || property == "FirstName" || property == "MiddleName" || property == "LastName" || property == "Suffix") {
					e.Cancel = true;
				}
			}
		}
		
		private void DefaultEmployeeTextbox_LostFocus(object sender, RoutedEventArgs e) {
			validateSelectedEmployee();
		}
		
		/// <summary>
		/// Muted while code changes the selected employee. Otherwise the selected employee is
		/// validated again.
		/// </summary>
		private void EmployeeControl_Revalidate(object sender, RoutedEventArgs e) {
			if(m_isResettingSelectedEmployee) return;
			validateSelectedEmployee();
		}

		private void EmployeeRowDeleteMultiple_Click(object sender, RoutedEventArgs e) {
			RemoveMultipleEmployees();
		}

		/// <summary>
		/// After the dialog, the grid's DataContext is cleared and restored so the grid binds again
		/// to the employee list, which may have changed.
		/// </summary>
		public void RemoveMultipleEmployees() {
			new RemoveMultipleEmployeesWindow { Owner = PreparerWindow.Instance }.ShowDialog(m_acaDoc.Company);
			var context = employeesGrid.DataContext;
			employeesGrid.DataContext = null;
			employeesGrid.DataContext = context;
		}

		/// <summary>
		/// Refreshes the covered-individual list after the dialog, whatever the user chose.
		/// </summary>
		public void RemoveMultipleCoveredIndividuals() {
			new RemoveMultipleCoveredIndividualsWindow { Owner = PreparerWindow.Instance }.ShowDialog(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);
			EmployeeUiShared.ResetCoveredIndividuals(false);
		}

		private void CoveredIndividualRowDeleteMultiple_Click(object sender, RoutedEventArgs e) {
			new RemoveMultipleCoveredIndividualsWindow { Owner = PreparerWindow.Instance }.ShowDialog(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);
			EmployeeUiShared.ResetCoveredIndividuals(false);
		}

		public void HandleMenu(MenuItem menu) {
		}

		private void EmployeeRowInsertMultiple_Click(object sender, RoutedEventArgs e) {
			AddMultipleEmployees();
		}

		/// <summary>
		/// Each add selects its own row, so the last new employee ends up selected. The entry tab
		/// then opens with focus on the SSN box.
		/// </summary>
		public void AddMultipleEmployees() {
			int count = 0;
			if(!new AddMultipleEmployeesWindow { Owner = PreparerWindow.Instance }.ShowDialog(ref count)) {
				return;
			}

			for(int i = 0; i < count; i++) {
				var employee = addEmployee();
			}

			tabControl.SelectedItem = employeeEntryTab;
			ssnTextbox.Focus();
		}

		private void CoveredIndividualRowAddMultiple_Click(object sender, RoutedEventArgs e) {
			AddMultipleCoveredIndividuals();
		}

		private void EmployeeColumnSelectDeselectAll_Click(object sender, RoutedEventArgs e) {
			EmployeeUiShared.SelectDeselectAll(EmployeeGridColumnManager.Selector.SelectedColumns[0].GetColumnPath());
		}

		/// <summary>
		/// Saves and restores the guard flag instead of clearing it. A call made during another
		/// code-driven change therefore leaves the guard raised for that caller. It sets the grid
		/// selection and WindowVm.SelectedEmployee, then refreshes the covered-individual list.
		/// </summary>
		private void setSelectedEmployee(EmployeeViewModel employeeVm) {
			bool wasResettingSelectedEmployee = m_isResettingSelectedEmployee;
			m_isResettingSelectedEmployee = true;
			employeesGrid.SelectedItem = employeeVm;
			WindowVm.SelectedEmployee = employeeVm;
			EmployeeUiShared.ResetCoveredIndividuals(false);
			m_isResettingSelectedEmployee = wasResettingSelectedEmployee;
		}
    }
}
