/*
 * Drives the per-employee editing step for the 2021 1095-C form. It shows a split employee grid,
 * whose left and right halves scroll together, and a covered-individuals grid on a second tab.
 * Init has to run first: it wires the window view-model events, builds the dropdown lists and
 * decides which optional columns appear. It then wraps each company employee in a view model,
 * selects the first one, and schedules a deferred check that may offer to mark employees as
 * employer-sponsored self-insured. The grids' Loaded handlers hook scrollbar events, equalize row
 * heights, show or hide splitter shadows on horizontal scrolling and set the initial step mode.
 * Cleanup reverses the subscriptions made in Init.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using AcaPreparer;
using AcaPreparer.Y2021;
using AcaSupport;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Company = AcaSupport.F1095C.Y2021.Company;
using Employee = AcaSupport.F1095C.Y2021.Employee;
using CoveredIndividual = AcaSupport.F1095C.Y2021.CoveredIndividual;

namespace AcaPreparer.F1095C.Y2021 {
    public partial class EmployeeUi : UserControl, IProcessStepUiNew, IEmployeeEditor {
        #region Fields

        private AcaDoc m_acaDoc;
        /// <summary>
        /// Becomes true after the covered-individuals grid first loads, so the initial collapse of
        /// its splitter shadows happens only once even if Loaded fires again.
        /// </summary>
        private bool hasLoaded;
        /// <summary>
        /// Set only once the covered-individuals horizontal scrollbar has been found and
        /// subscribed; until then, tab selection and scroll events keep retrying the lookup.
        /// </summary>
        private bool hookedUpCoveredIndividualsGridScrollBars;
        private StepModes m_stepMode;
        private bool m_isResettingSelectionUnit;
        /// <summary>
        /// Static, so this flag is shared by every EmployeeUi instance rather than held per
        /// control.
        /// </summary>
        private static bool m_isResettingSelectedEmployee;
        private PreparerWindow.ViewModel.EmployeeViewModel m_previouslySelectedEmployee;
        private FindDialog m_findDialog;
        private Telerik.Windows.Controls.GridViewBoundColumnBase m_lastSearchColumn;
        private Entity m_lastFoundEntity;
        private bool m_isResettingSelectedCoveredIndividual;
        private PreparerWindow.ViewModel.CoveredIndividualViewModel m_previouslySelectedCoveredIndividual;
        private bool m_isLeftGridInEditMode;
        private List<PreparerWindow.ViewModel.EmployeeViewModel> m_selectedEmployees = new List<PreparerWindow.ViewModel.EmployeeViewModel>();
        public string MyGuid = Guid.NewGuid().ToString();
        /// <summary>
        /// Remembers which side of the 1-pixel threshold the left grid's horizontal offset was last
        /// on, so shadows are toggled only when the offset crosses it, not on every scroll step.
        /// </summary>
        private bool leftGridScrollAtLeftmost = true;
        /// <summary>
        /// Same transition tracking as the left-grid flag, for the covered-individuals grid.
        /// </summary>
        private bool coveredIndividualsGridScrollAtLeftmost = true;
        private Dictionary<string, bool> m_employeeSortDirections = new Dictionary<string, bool>();

        #endregion

        #region Properties

        public PreparerWindow.ViewModel WindowVm { get; set; }

        public EmployeeUi.ViewModel Vm { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Registers this control's grids with the column managers. Those members are reached
        /// through the type name, so they are static and point at the grids of the most recently
        /// constructed EmployeeUi.
        /// </summary>
        public EmployeeUi() {
            InitializeComponent();
            AcaPreparer.Y2021.EmployeeGridColumnManager.LeftGrid = leftGrid;
            AcaPreparer.Y2021.EmployeeGridColumnManager.RightGrid = rightGrid;
            AcaPreparer.Y2021.EmployeeGridColumnManager.CoveredIndividualsColumn = coveredIndividualsColumn;
            AcaPreparer.Y2021.EmployeeGridColumnManager.CoveredIndividualsGrid = coveredIndividualsGrid;
            AcaPreparer.Y2021.CoveredIndividualGridColumnManager.Grid = coveredIndividualsGrid;
            AcaPreparer.Y2021.CoveredIndividualGridColumnManager.EmployeeLeftGrid = leftGrid;
            AcaPreparer.Y2021.CoveredIndividualGridColumnManager.EmployeeRightGrid = rightGrid;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Unsubscribes by walking the current WindowVm.Employees, so it must run while that
        /// collection still holds the view models Init subscribed. Otherwise the earlier ones keep
        /// their PropertyChanged handler. Clearing DataContext detaches the bindings that Init
        /// pointed at this control.
        /// </summary>
        public void Cleanup() {
            foreach (PreparerWindow.ViewModel.EmployeeViewModel employeeVm in WindowVm.Employees)
                unsubscribeFromEvents(employeeVm);
            WindowVm.SelectedEmployeeChanged -= WindowVm_SelectedEmployeeChanged;
            WindowVm.StateFilingsCheckChanged -= WindowVm_StateFilingsCheckChanged;
            DataContext = null;
        }

        #region Events

        /// <summary>
        /// Records in the shared dictionary that the left grid's shadows are hidden before
        /// collapsing them, so later scroll handling starts from the leftmost state.
        /// </summary>
        private void leftGrid_Loaded(object sender, RoutedEventArgs e) {
            // Start off with the left splitter collapsed.
            GridViewSplitterManager
				.AreSplitterShadowsVisibleForGrid[
					this.leftGrid as Telerik.Windows.Controls.RadGridView] = false;
            GridViewSplitterManager.FixHeaderRowColumnSplitters(leftGrid);
            GridViewSplitterManager.CollapseAllRowColumnSplitterShadows(leftGrid);

            // The scrollbar hookup needs both grids in the visual tree, so whichever of leftGrid
            // or rightGrid loads second performs it.
            if (rightGrid.IsLoaded)
                hookupLeftRightGridScrollbars();

            IndeterminateLoadingWindow.HideLoading();
        }

        /// <summary>
        /// Looks up scrollbars by their template part names in the grids' visual trees; a part that
        /// is not found is simply skipped. Vertical movement is mirrored both ways, but only the
        /// left grid's horizontal bar is watched.
        /// </summary>
        private void hookupLeftRightGridScrollbars() {
            ScrollBar leftGridVerticalScrollbar =
                leftGrid.ChildrenOfType<ScrollBar>().Where(b => (b.Name == "PART_VerticalScrollBar")).FirstOrDefault();
            if (leftGridVerticalScrollbar != null)
                leftGridVerticalScrollbar.ValueChanged += leftGrid_VerticalScrollBar_ValueChanged;

            ScrollBar rightGridVerticalScrollbar =
                rightGrid.ChildrenOfType<ScrollBar>().Where(b => (b.Name == "PART_VerticalScrollBar")).FirstOrDefault();
            if (rightGridVerticalScrollbar != null)
                rightGridVerticalScrollbar.ValueChanged += rightGrid_VerticalScrollBar_ValueChanged;

            ScrollBar leftGridHorizontalScrollbar =
                leftGrid.ChildrenOfType<ScrollBar>().Where(b => (b.Name == "PART_HorizontalScrollBar")).FirstOrDefault();
            if (leftGridHorizontalScrollbar != null)
                leftGridHorizontalScrollbar.ValueChanged += leftGrid_HorizontalScrollBar_ValueChanged;

			// Max throws when a grid has no realized rows, and the catch then leaves both row
			// heights unchanged. For example, left rows of 22 and right rows of 26 set both grids
			// to 26, keeping the two halves of each employee row aligned.
			try {
				// Force the same row height in the two grids. Use the larger of the row heights in the grids.
				double lgHeight = leftGrid.ChildrenOfType<GridViewRow>().Max(x => x.ActualHeight);
				double rgHeight = rightGrid.ChildrenOfType<GridViewRow>().Max(x => x.ActualHeight);
				double maxHeight = (lgHeight >= rgHeight) ? lgHeight : rgHeight;

				rightGrid.RowHeight = maxHeight;
				leftGrid.RowHeight = maxHeight;
			} catch {
			}

			Logger.Log("Initializing view mode...");
            // Runs only after both grids are hooked up, because it is reached only from the second
            // grid's Loaded handler.
            StepMode = StepModes.ContactInfo;
        }

        private void coveredIndividualsGrid_Loaded(object sender, RoutedEventArgs e) {
            if (!hasLoaded) {
				// Start with the left splitter collapsed.
				GridViewSplitterManager
					.AreSplitterShadowsVisibleForGrid[
						this.coveredIndividualsGrid as Telerik.Windows.Controls.RadGridView] = false;
				GridViewSplitterManager.CollapseAllRowColumnSplitterShadows(coveredIndividualsGrid);
			}

			// Runs on every load, unlike the block above. The header shadows are collapsed when
			// the grid has no dictionary entry or its entry is false, so a grid already scrolled
			// right keeps its shadows across reloads.
			GridViewSplitterManager.FixHeaderRowColumnSplitters(coveredIndividualsGrid);

			if (!GridViewSplitterManager
					.AreSplitterShadowsVisibleForGrid.ContainsKey(
						this.coveredIndividualsGrid as Telerik.Windows.Controls.RadGridView) 
				|| !GridViewSplitterManager
						.AreSplitterShadowsVisibleForGrid[
							this.coveredIndividualsGrid as Telerik.Windows.Controls.RadGridView])

			    GridViewSplitterManager
					.CollapseRowColumnSplitterShadows(coveredIndividualsGrid, null, fromHeader:true);

            hasLoaded = true;
        }

        private void coveredIndividualsTab_Selected(object sender, RoutedEventArgs e) {
            // The scrollbar of the coveredIndividualsGrid is normally checked when the employeeUi loaded, but the 
            // coveredIndivualsGrid is on tab 2 and not visible at first, which prevents detecting the vertival scrollbar at 
            // that time. 
            //
            // The following uses a Dispatcher to delay looking for the column box until after the parent grid, etc.
            // has rendered -- at which point the grid within the user control is actually drawn and ready to be 
            // examined and manipulated.
            this.coveredIndividualsGrid.Dispatcher.BeginInvoke(
                new Action(
                    () => {
                        // If the horizontal scrollbar exists yet, it is hooked directly. If not,
                        // for example because the columns still fit, the first ScrollViewer's
                        // ScrollChanged event is used to retry once a scrollbar appears.
                        if (coveredIndividualsGrid.IsLoaded) {
                            hookupCoveredIndividualsGridScrollbars();
                            if (!hookedUpCoveredIndividualsGridScrollBars) {
                                ScrollViewer viewer = coveredIndividualsGrid.ChildrenOfType<ScrollViewer>().FirstOrDefault();
                                if (viewer != null)
                                    viewer.ScrollChanged += coveredIndividualsGrid_ScrollViewer_ScrollChanged;
                            }
                        }
                    }
                ),
                DispatcherPriority.Render);
        }

        /// <summary>
        /// Retries the scrollbar hookup whenever the horizontal bar is visible. The hooked flag is
        /// checked before the retry, so the call that performs the hookup leaves this handler
        /// attached until the following ScrollChanged removes it.
        /// </summary>
        private void coveredIndividualsGrid_ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e) {
            ScrollViewer viewer = sender as ScrollViewer;
            if (viewer == null) return;

            if (hookedUpCoveredIndividualsGridScrollBars) {
                // Remove ourselves from the event handler (so it only handles one event.)
                viewer.ScrollChanged -= coveredIndividualsGrid_ScrollViewer_ScrollChanged;
            }
            if (viewer.ComputedHorizontalScrollBarVisibility == Visibility.Visible)
                hookupCoveredIndividualsGridScrollbars();
        }

        /// <summary>
        /// Searches the covered-individuals grid for its horizontal scrollbar part, whatever the
        /// local variable is called, and raises the flag only when one is found.
        /// </summary>
        private void hookupCoveredIndividualsGridScrollbars() {
            ScrollBar coveredIndividualsVerticalScrollbar =
                coveredIndividualsGrid.ChildrenOfType<ScrollBar>().Where(b => (b.Name == "PART_HorizontalScrollBar")).FirstOrDefault();
            if (coveredIndividualsVerticalScrollbar != null) {
                coveredIndividualsVerticalScrollbar.ValueChanged += coveredIndividualsGrid_HorizontalScrollBar_ValueChanged;
                hookedUpCoveredIndividualsGridScrollBars = true;
            }
        }

        /// <summary>
        /// Copies the left grid's vertical offset to the right grid's scroll viewer. The right
        /// grid's own ValueChanged then echoes the same offset back, which raises no further
        /// change, so the pair does not loop.
        /// </summary>
        private void leftGrid_VerticalScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
            ((ScrollViewer)rightGrid.ChildrenOfType<GridViewScrollViewer>().FirstOrDefault()).ScrollToVerticalOffset(
                e.NewValue);
        }

        /// <summary>
        /// Mirror of the left-to-right sync, so dragging either half scrolls both.
        /// </summary>
        private void rightGrid_VerticalScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
            ((ScrollViewer)leftGrid.ChildrenOfType<GridViewScrollViewer>().FirstOrDefault()).ScrollToVerticalOffset(
                e.NewValue);
        }

        /// <summary>
        /// Treats offsets of 1 pixel or less as leftmost. Moving from 40 back to 0.5 hides the
        /// shadows, and moving from 0 to 40 shows them; moves that stay on the same side do
        /// nothing.
        /// </summary>
        private void leftGrid_HorizontalScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
            if (e.NewValue <= 1 && !leftGridScrollAtLeftmost) {
                GridViewSplitterManager
					.AreSplitterShadowsVisibleForGrid[
						this.leftGrid as Telerik.Windows.Controls.RadGridView] = false;

                GridViewSplitterManager.CollapseAllRowColumnSplitterShadows(leftGrid);
                leftGridScrollAtLeftmost = true;
                return;
            }
            if (e.NewValue > 1 && leftGridScrollAtLeftmost) {
				GridViewSplitterManager
					.AreSplitterShadowsVisibleForGrid[
						this.leftGrid as Telerik.Windows.Controls.RadGridView] = true;
				GridViewSplitterManager.ShowAllRowColumnSplitterShadows(leftGrid);
                leftGridScrollAtLeftmost = false;
            }
        }

        /// <summary>
        /// Same threshold and transition logic as the left grid, applied to the covered-individuals
        /// grid and its own flag.
        /// </summary>
        private void coveredIndividualsGrid_HorizontalScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<Double> e) {
            if (e.NewValue <= 1 && !coveredIndividualsGridScrollAtLeftmost) {
				GridViewSplitterManager
					.AreSplitterShadowsVisibleForGrid[
						this.coveredIndividualsGrid as Telerik.Windows.Controls.RadGridView] = false;
                GridViewSplitterManager.CollapseAllRowColumnSplitterShadows(coveredIndividualsGrid);
                coveredIndividualsGridScrollAtLeftmost = true;
                return;
            }
            if (e.NewValue > 1 && coveredIndividualsGridScrollAtLeftmost) {
                GridViewSplitterManager
					.AreSplitterShadowsVisibleForGrid[
						this.coveredIndividualsGrid as Telerik.Windows.Controls.RadGridView] = true;
				GridViewSplitterManager.ShowAllRowColumnSplitterShadows(coveredIndividualsGrid);
                coveredIndividualsGridScrollAtLeftmost = false;
            }
        }

        private void RemoveEmployeeMenuItem_Click(object sender, RoutedEventArgs e) {
        }

        private void AddEmployeeMenuItem_Click(object sender, RoutedEventArgs e) {
        }

        private void rightGrid_Loaded(object sender, RoutedEventArgs e) {
            // Counterpart of the check in leftGrid_Loaded.
            if (leftGrid.IsLoaded)
                hookupLeftRightGridScrollbars();
            // Force the first employee in the list to be selected, if appropriate.
            // The simplistic method of relying on the datagrid load event to select
            // the first employee doesn't work when the grid is sorted by some column
            // other than employee name.
            if (WindowVm.Employees.Count > 0)
                setSelectedEmployee(WindowVm.Employees[0]);
        }

        #endregion

        #endregion

        #region Private methods

        /// <summary>
        /// The as cast yields null when the company is not the 2021 1095-C type.
        /// </summary>
        private Company Company() {
            return WindowVm.CompanyVm.Company as Company;
        }

        /// <summary>
        /// Narrows a prototype employee to the 2021 type with an as cast, returning null for any
        /// other type.
        /// </summary>
        private Employee Employee(AcaSupport.Prototypes.Employee employee) {
            return employee as Employee;
        }

        /// <summary>
        /// Narrows a prototype covered individual to the 2021 type the same way.
        /// </summary>
        private CoveredIndividual CoveredIndividual(AcaSupport.Prototypes.CoveredIndividual coveredIndividual) {
            return coveredIndividual as CoveredIndividual;
        }

        #endregion

        #region Private routines

        #region Startup

        /// <summary>
        /// WindowVm, Vm and m_acaDoc are all assigned before loadLists, because that method reads
        /// the document's company and writes into Vm. The employee view models are built only after
        /// the lists exist.
        /// </summary>
        public void Init(AcaDoc acaDoc, PreparerWindow.ViewModel windowVm) {
            WindowVm = windowVm;
			WindowVm.IsSideBarCollapsed = false;
			WindowVm.IsMetaEditEnabled = false;
			WindowVm.IsColumnSelected = false;
            WindowVm.SelectedEmployeeChanged += WindowVm_SelectedEmployeeChanged;
            WindowVm.StateFilingsCheckChanged += WindowVm_StateFilingsCheckChanged;
            Vm = new EmployeeUi.ViewModel();
            DataContext = this;

			m_acaDoc = acaDoc;
            Logger.Log("Loading lists...");
            loadLists();
            Logger.Log("Preparing employees...");

            // Show special grid columns and related input controls only if necessary.
            var employees = WindowVm.CompanyVm.Company.Employees;
            // A column is shown only if at least one employee has a non-empty value for it, so a
            // company with no employees hides both optional columns and their edit controls.
            sortByColumn.IsVisible = employees.Any(e => !String.IsNullOrEmpty(e.Get<String>("SortBy")));
            groupIdLabel.Visibility = sortByColumn.IsVisible ? Visibility.Visible : Visibility.Collapsed;
            groupIdTextbox.Visibility = sortByColumn.IsVisible ? Visibility.Visible : Visibility.Collapsed;
            employeeIdColumn.IsVisible = employees.Any(e => !String.IsNullOrEmpty(e.Get<String>("EmployeeId")));
            employeeIdLabel.Visibility = employeeIdColumn.IsVisible ? Visibility.Visible : Visibility.Collapsed;
            employeeIdTextbox.Visibility = employeeIdColumn.IsVisible ? Visibility.Visible : Visibility.Collapsed;
            // The nullable flag must be exactly true; both null and false hide the self-insured
            // column and checkbox.
            selfInsuredColumn.IsVisible = (WindowVm.CompanyVm.Company.Get<Boolean?>("IsSelfInsuredEmployer") == true);
            selfInsuredCheckBox.Visibility = selfInsuredColumn.IsVisible ? Visibility.Visible : Visibility.Collapsed;

			// Now that the lists are setup, load the employees and covered individuals.
            WindowVm.Employees = new System.Collections.ObjectModel.ObservableCollection<PreparerWindow.ViewModel.EmployeeViewModel>();
            WindowVm.CoveredIndividuals = new System.Collections.ObjectModel.ObservableCollection<PreparerWindow.ViewModel.CoveredIndividualViewModel>();

            foreach (AcaSupport.Prototypes.Employee employee in employees) {
                PreparerWindow.ViewModel.EmployeeViewModel employeeVm = new PreparerWindow.ViewModel.EmployeeViewModel();
                employeeVm.Employee = employee;
                employeeVm.ValidationErrors = employee.PropertyValidationErrors;
                employeeVm.HighlightedProperties = new System.Collections.ObjectModel.ObservableCollection<string>();
                // The current and original counts start equal and the change flag is cleared,
                // giving later edits a clean baseline.
                employeeVm.CoveredIndividualCount = employee.CoveredIndividuals.Count;
                employeeVm.CoveredIndividualOriginalCount = employee.CoveredIndividuals.Count;
                employeeVm.Employee.HaveCoveredIndividualsChanged = false;
                WindowVm.Employees.Add(employeeVm);
                subscribeToEvents(employeeVm);
            }

			// With no employees, nothing is selected and the covered-individual reset is skipped.
			if (employees.Count > 0) {
                setSelectedEmployee(WindowVm.Employees[0]);
                EmployeeUiShared.ResetCoveredIndividuals();
            }

            // 100 ticks is 10 microseconds, and a default DispatcherTimer runs at Background
            // priority. The check therefore runs on a later dispatcher pass, after Init returns
            // and higher-priority work such as loading and rendering. Stopping inside Tick makes
            // it fire only once.
            var timer = new DispatcherTimer {Interval = new TimeSpan(100), IsEnabled = false};
            timer.Tick += (s, e) => {
                              timer.Stop();
                              // The prompt appears only when some employee not yet marked
                              // employer-sponsored self-insured has a covered individual whose
                              // status is not Canceled.
                              if (WindowVm.Employees.Any(emp => !Employee(emp.Employee).IsEmployerSponsoredSelfInsured &&
								                                     emp.Employee.CoveredIndividuals.Any(
											                             ci => ci.AcdStatus != AcdStatus.Canceled))) {
                                  var rejectionAlertWindow = new CoveredIndividualRejectionAlertWindow2 {Owner = PreparerWindow.Instance};
                                  bool? result = rejectionAlertWindow.ShowDialog();
                                  // ShowDialog returns a nullable bool; only an explicit true
                                  // applies the change, while false or null leave the data
                                  // untouched.
                                  if (result.HasValue && result.Value) {
                                      // The update loop selects every employee with a non-canceled
                                      // covered individual, including those already flagged. Each
                                      // one is marked, has the special covered-individual behavior
                                      // applied, and is revalidated.
                                      foreach (PreparerWindow.ViewModel.EmployeeViewModel employeeModel in
                                          WindowVm.Employees.Where(emp => emp.Employee.CoveredIndividuals.Any(
									                                               ci => ci.AcdStatus !=
										                                               AcdStatus.Canceled))) {
                                          Employee(employeeModel.Employee).IsEmployerSponsoredSelfInsured = true;
                                          EmployeeUiShared.ApplySpecialCoveredIndividualBehavior(employeeModel, true);
                                          ValidationManager.Instance.ValidateEmployeeData(
										      WindowVm.CompanyVm.Company, employeeModel.Employee);
                                      }
                                      // Called once after the loop, so the covered-individual view
                                      // refreshes after all employees are updated.
                                      EmployeeUiShared.ResetCoveredIndividuals();
                                  }
                              }
                          };
            timer.Start();
        }

        public void InitUpdate(AcaDoc acaDoc, PreparerWindow.ViewModel windowVm) {
        }

        #endregion

        #region WindowVm events

        /// <summary>
        /// Refreshes the destination-states control for the newly selected employee.
        /// </summary>
        private void WindowVm_SelectedEmployeeChanged(object sender, DependencyPropertyChangedEventArgs e) {
            updateEmployeeEntryDestinationStatesControl();
        }

        /// <summary>
        /// Reloads the destination-state values into Vm whenever the window's state-filing check
        /// changes.
        /// </summary>
        private void WindowVm_StateFilingsCheckChanged(object sender, RoutedPropertyChangedEventArgs<bool?> e) {
            Vm.LoadDestinationStatesValues(WindowVm);
        }

        #endregion
        #region Load stuff

        /// <summary>
        /// CalculateLists runs first because the offer-of-coverage codes are computed from this
        /// document's company. The other lists come from the global manager.
        /// </summary>
        private void loadLists() {
            ListManager.Instance.CalculateLists(m_acaDoc.Company);
            // Each list is copied with a leading blank entry, so a dropdown can show no selection.
            Vm.OfferOfCoverageCodes = createDropdownListWithEmptySelection(ListManager.Instance.Lists["OfferOfCoverageCodes"]);
            Vm.SafeHarborCodes = createDropdownListWithEmptySelection(GlobalListManager.Instance.Lists["EmployeeSafeHarborCodes"]);
            Vm.CountryCodes = createDropdownListWithEmptySelection(GlobalListManager.Instance.Lists["CountryCodes"]);
            Vm.States = createDropdownListWithEmptySelection(GlobalListManager.Instance.Lists["States"]);
            Vm.MonthNumbers = createDropdownListWithEmptySelection(GlobalListManager.Instance.Lists["MonthNumbers"]);
            Vm.LoadDestinationStatesValues(WindowVm);
        }

        /// <summary>
        /// Builds a new collection rather than inserting into the source, so the shared list
        /// manager's lists stay unmodified. For example, a source of A and B becomes an empty
        /// string, A, B.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<string> createDropdownListWithEmptySelection(
            System.Collections.ObjectModel.ObservableCollection<string> items) {
            var list = new List<string> {
                                            ""
                                        };
            list.AddRange(items);
            return new System.Collections.ObjectModel.ObservableCollection<string>(list);
        }
        #endregion

        #endregion
        #region Event Handlers

        /// <summary>
        /// All employees share one handler method in EmployeeUiShared. Because the same method
        /// group is used in unsubscribeFromEvents, removal matches and detaches it.
        /// </summary>
        private void subscribeToEvents(PreparerWindow.ViewModel.EmployeeViewModel employeeVm) {
            employeeVm.Employee.PropertyChanged += EmployeeUiShared.OnPropertyChanged;
        }

        private void unsubscribeFromEvents(PreparerWindow.ViewModel.EmployeeViewModel employeeVm) {
            employeeVm.Employee.PropertyChanged -= EmployeeUiShared.OnPropertyChanged;
        }

        #endregion

        /// <summary>
        /// Returns the control itself so the hosting step can place it in the window.
        /// </summary>
        public UserControl Control {
            get { return this; }
        }
    }
}
