/*
 * Hosts an employee editing step, with a left and a right employee grid kept scrolled together and
 * a grid of covered individuals, all bound to the window view model. Init has to run first: it
 * builds one view model per company employee, loads the dropdown lists, shows optional columns
 * only when the data uses them and selects the first employee. A deferred timer then offers to
 * mark employees with active covered individuals as self-insured. Grid Loaded and scroll handlers
 * match row heights and show or hide splitter shadows. Cleanup undoes Init's event subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media.TextFormatting;
using System.Windows.Threading;
using AcaPreparer.Y2025;
using AcaSupport;
using AcaSupport.F1095C.Y2025;
using Newtonsoft.Json;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using WpfCollectionSelectors.Support.CustomControls;
using CoveredIndividual = AcaSupport.Prototypes.CoveredIndividual;
using DataGridColumn = Telerik.Windows.Controls.GridViewColumn;
using ComboBoxItem = Telerik.Windows.Controls.RadComboBoxItem;
using Employee = AcaSupport.Prototypes.Employee;
using GridViewRow = Telerik.Windows.Controls.GridView.GridViewRow;
using ScrollViewer = System.Windows.Controls.ScrollViewer;
using ScrollChangedEventArgs = System.Windows.Controls.ScrollChangedEventArgs;
using UserControl = System.Windows.Controls.UserControl;
using DataGrid = Telerik.Windows.Controls.RadGridView;
using DataGridCell = Telerik.Windows.Controls.GridView.GridViewCell;

namespace AcaPreparer.F1095C.Y2025
{
   public partial class EmployeeUi : UserControl, IProcessStepUiNew, IEmployeeEditor
   {
      #region Private Declarations
      /// <summary>
      /// Set by Init before loadLists runs, because loadLists reads the company from it.
      /// </summary>
      private AcaDoc m_acaDoc;
      /// <summary>
      /// Only the first Loaded of the covered individuals grid collapses its shadows without first
      /// checking the shadow dictionary.
      /// </summary>
      private bool hasLoaded;
      private StepModes m_stepMode;
      private bool m_isResettingSelectionUnit;
      private static bool m_isResettingSelectedEmployee;
      private List<PreparerWindow.ViewModel.EmployeeViewModel> m_selectedEmployees = new List<PreparerWindow.ViewModel.EmployeeViewModel>();
      private PreparerWindow.ViewModel.EmployeeViewModel m_previouslySelectedEmployee = null;
      private FindDialog m_findDialog = null;
      private GridViewBoundColumnBase m_lastSearchColumn = null;
      private Entity m_lastFoundEntity;
      private bool m_isResettingSelectedCoveredIndividual = false;
      private PreparerWindow.ViewModel.CoveredIndividualViewModel m_previouslySelectedCoveredIndividual = null;
      private bool m_isLeftGridInEditMode = false;
      #endregion
      
      #region Public Read/Write Properties

      /// <summary>
      /// These helpers cast the shared prototype objects to their Y2025 types, so they throw if
      /// given an object of another year's type.
      /// </summary>
      private AcaSupport.F1095C.Y2025.Company ToY2025()
      {
         return (AcaSupport.F1095C.Y2025.Company)WindowVm.CompanyVm.Company;
      }

      private AcaSupport.F1095C.Y2025.Employee ToY2025(Employee employee)
      {
         return (AcaSupport.F1095C.Y2025.Employee)employee;
      }

      private AcaSupport.F1095C.Y2025.CoveredIndividual ToY2025(CoveredIndividual coveredIndividual)
      {
         return (AcaSupport.F1095C.Y2025.CoveredIndividual)coveredIndividual;
      }
      
      /// <summary>
      /// Assigned in Init; Cleanup and most handlers dereference it, so they assume Init has
      /// already run.
      /// </summary>
      public PreparerWindow.ViewModel WindowVm { get; set; }
      public ViewModel Vm { get; set; }
      /// <summary>
      /// Each instance gets a new random identifier when it is constructed.
      /// </summary>
      public string MyGuid = Guid.NewGuid().ToString();
      #endregion

      #region Constructors

      public EmployeeUi()
      {
         InitializeComponent();
      
         // The column managers are reached through their type names, so they hold the grids of the
         // most recently constructed control.
         EmployeeGridColumnManager.LeftGrid = leftGrid;
         EmployeeGridColumnManager.RightGrid = rightGrid;
         EmployeeGridColumnManager.CoveredIndividualsColumn = coveredIndividualsColumn;
         EmployeeGridColumnManager.CoveredIndividualsGrid = coveredIndividualsGrid;
         CoveredIndividualGridColumnManager.Grid = coveredIndividualsGrid;
         CoveredIndividualGridColumnManager.EmployeeLeftGrid = leftGrid;
         CoveredIndividualGridColumnManager.EmployeeRightGrid = rightGrid;
      }

      /// <summary>
      /// Subscriptions are removed before DataContext is cleared. Because the PropertyChanged
      /// handler is shared and static, an employee left subscribed would keep invoking it after
      /// this control is gone.
      /// </summary>
      public void Cleanup()
      {
         foreach (var employeeVm in WindowVm.Employees)
            unsubscribeFromEvents(employeeVm);
         WindowVm.SelectedEmployeeChanged -= WindowVm_SelectedEmployeeChanged;
         WindowVm.StateFilingsCheckChanged -= WindowVm_StateFilingsCheckChanged;
         DataContext = null;
      }
      #endregion

      private Dictionary<string, bool> m_employeeSortDirections = new Dictionary<string, bool>();
      /// <summary>
      /// A grid can be loaded before or after its partner. Each Loaded handler checks IsLoaded on
      /// the other, so whichever grid loads second does the scrollbar hookup, and it happens once
      /// both grids exist.
      /// </summary>
      private void leftGrid_Loaded(object sender, RoutedEventArgs e)
      {
         GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[leftGrid] = false;
         GridViewSplitterManager.FixHeaderRowColumnSplitters(leftGrid);
         GridViewSplitterManager.CollapseAllRowColumnSplitterShadows(leftGrid);

         if (rightGrid.IsLoaded)
            hookupLeftRightGridScrollbars();

         // The loading indicator is hidden once the left grid has loaded, even if the right grid
         // has not loaded yet.
         IndeterminateLoadingWindow.HideLoading();
      }

      /// <summary>
      /// The template's scroll bars are found by their part names. Any that are not found are
      /// skipped, and the matching sync then never happens.
      /// </summary>
      private void hookupLeftRightGridScrollbars()
      {
         var leftGridVerticalScrollBar = leftGrid.ChildrenOfType<ScrollBar>().Where(b => b.Name == "PART_VerticalScrollBar").FirstOrDefault();
         if (leftGridVerticalScrollBar != null)
            leftGridVerticalScrollBar.ValueChanged += leftGrid_VerticalScrollBar_ValueChanged;

         var rightGridVerticalScrollBar = rightGrid.ChildrenOfType<ScrollBar>().Where(b => b.Name == "PART_VerticalScrollBar").FirstOrDefault();      
         if (rightGridVerticalScrollBar != null)
            rightGridVerticalScrollBar.ValueChanged += rightGrid_VerticalScrollBar_ValueChanged;

         var leftGridHorizontalScrollBar = leftGrid.ChildrenOfType<ScrollBar>().Where(b => b.Name == "PART_HorizontalScrollBar").FirstOrDefault();
         if (leftGridHorizontalScrollBar != null)
            leftGridHorizontalScrollBar.ValueChanged += leftGrid_HorizontalScrollBar_ValueChanged;

         // Max throws on an empty sequence, so when either grid has no realized rows the catch
         // leaves both RowHeight values as they were. For example, rows of 24 and 30 pixels set
         // both grids to 30, which keeps their rows aligned.
         try
         {
            var leftGridMaxRowHeight = leftGrid.ChildrenOfType<GridViewRow>().Max(x => x.ActualHeight);
            var rightGridMaxRowHeight = rightGrid.ChildrenOfType<GridViewRow>().Max(x => x.ActualHeight);
            var maxRowHeight = leftGridMaxRowHeight >= rightGridMaxRowHeight ? leftGridMaxRowHeight : rightGridMaxRowHeight;

            rightGrid.RowHeight = maxRowHeight;
            leftGrid.RowHeight = maxRowHeight;
         }
         catch { }

         Logger.Log("Initializing view mode...");
         // The step mode is set only after both grids are loaded and their scroll bars are hooked
         // up.
         StepMode = StepModes.ContactInfo;
      }

      private void coveredIndividualsGrid_Loaded(object sender, RoutedEventArgs e)
      {
         // On later loads, such as when the tab is shown again, the header splitters are fixed
         // again. Shadows are collapsed unless the dictionary records them as visible.
         if (!hasLoaded)
         {
            GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[coveredIndividualsGrid] = false;
            GridViewSplitterManager.CollapseAllRowColumnSplitterShadows(coveredIndividualsGrid);
         }

         GridViewSplitterManager.FixHeaderRowColumnSplitters(coveredIndividualsGrid); 
         if (!GridViewSplitterManager.AreSplitterShadowsVisibleForGrid.ContainsKey(coveredIndividualsGrid) || !GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[coveredIndividualsGrid])
            GridViewSplitterManager.CollapseRowColumnSplitterShadows(coveredIndividualsGrid);
         hasLoaded = true;
      }

      /// <summary>
      /// Becomes true once the horizontal scroll bar of the covered individuals grid has a handler.
      /// </summary>
      private bool hookedUpCoveredIndividualsGridScrollBars;
      private void coveredIndividualsTab_Selected(object sender, RoutedEventArgs e)
      {
         // Render priority defers the work until the tab's content has been laid out, so the
         // grid's template parts exist when they are searched for.
         coveredIndividualsGrid.Dispatcher.BeginInvoke((Action)(() =>
                                                                   {
                                                                      if (coveredIndividualsGrid.IsLoaded)
                                                                      {
                                                                         hookupCoveredIndividualsGridScrollbars();

                                                                         // If the horizontal scroll bar was not found yet,
                                                                         // ScrollChanged is watched so the hookup can be
                                                                         // tried again later.
                                                                         if (!hookedUpCoveredIndividualsGridScrollBars)
                                                                         {
                                                                            var scrollViewer = coveredIndividualsGrid.ChildrenOfType<ScrollViewer>().FirstOrDefault();
                                                                            if (scrollViewer != null)
                                                                               scrollViewer.ScrollChanged += coveredIndividualsGrid_ScrollViewer_ScrollChanged;
                                                                         }
                                                                      }
                                                                   }
                                                                ), DispatcherPriority.Render);
      }

      /// <summary>
      /// Once the hookup has succeeded this handler removes itself. It tries the hookup only while
      /// the horizontal scroll bar is actually visible.
      /// </summary>
      private void coveredIndividualsGrid_ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
      {
         var scrollViewer = sender as ScrollViewer;
         if (scrollViewer == null)
            return;

         if (hookedUpCoveredIndividualsGridScrollBars)
            scrollViewer.ScrollChanged -= coveredIndividualsGrid_ScrollViewer_ScrollChanged;

         if (scrollViewer.ComputedHorizontalScrollBarVisibility == Visibility.Visible)
            hookupCoveredIndividualsGridScrollbars();
      }

      private void hookupCoveredIndividualsGridScrollbars()
      {
         var coveredIndividualsGridHorizontalScrollBar = coveredIndividualsGrid.ChildrenOfType<ScrollBar>().Where(b => b.Name == "PART_HorizontalScrollBar").FirstOrDefault();
         if (coveredIndividualsGridHorizontalScrollBar != null)
         {
            coveredIndividualsGridHorizontalScrollBar.ValueChanged += coveredIndividualsGrid_HorizontalScrollBar_ValueChanged;
            hookedUpCoveredIndividualsGridScrollBars = true;
         }
      }

      #region Scroll Event Handlers for the Covered Individuals Grid

      /// <summary>
      /// Vertical offsets are mirrored: scrolling the left grid moves the right grid's scroll
      /// viewer to the same offset, and the reverse handler does the opposite.
      /// </summary>
      private void leftGrid_VerticalScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
      {
         var coveredIndividualsGridScrollViewer = rightGrid.ChildrenOfType<GridViewScrollViewer>().FirstOrDefault();
         coveredIndividualsGridScrollViewer.ScrollToVerticalOffset(e.NewValue);
      }

      private void rightGrid_VerticalScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
      {
         var leftGridScrollViewer = leftGrid.ChildrenOfType<GridViewScrollViewer>().FirstOrDefault();
         leftGridScrollViewer.ScrollToVerticalOffset(e.NewValue);
      }

      /// <summary>
      /// Tracks the current state so the shadow calls run only when the offset crosses the
      /// threshold, not on every scroll tick.
      /// </summary>
      private bool leftGridScrollAtLeftmost = true;
      private void leftGrid_HorizontalScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
      {
         // An offset of 1 or less counts as leftmost. For example, scrolling from 0 to 40 shows
         // the shadows once, and scrolling back to 0.5 hides them again.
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
      /// Follows the same threshold and state logic as the left grid, applied to the covered
      /// individuals grid.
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

      #endregion

      #region Miscellaneous
      private void RemoveEmployeeMenuItem_Click(object sender, RoutedEventArgs e)
      {

      }
      private void AddEmployeeMenuItem_Click(object sender, RoutedEventArgs e)
      {
      }

      /// <summary>
      /// Selects the first employee when any exist, and the guard prevents indexing into an empty
      /// list.
      /// </summary>
      private void rightGrid_Loaded(object sender, RoutedEventArgs e)
      {
         if (leftGrid.IsLoaded)
         {
            hookupLeftRightGridScrollbars();
         }

         if (WindowVm.Employees.Count > 0)
         {
            setSelectedEmployee(WindowVm.Employees[0]);
         }
      }
      #endregion

      #region IProcessStepUiNew Members

      /// <summary>
      /// Order matters here. WindowVm and Vm must be set before loadLists, which writes into Vm and
      /// passes WindowVm on. Setting DataContext to the control itself lets the XAML bind to both
      /// view models.
      /// </summary>
      public void Init(AcaDoc acaDoc, PreparerWindow.ViewModel windowVm)
      {
         WindowVm = windowVm;
         WindowVm.IsSideBarCollapsed = false;
         WindowVm.IsMetaEditEnabled = false;
         WindowVm.IsColumnSelected = false;


         // Cleanup removes these two subscriptions.
         WindowVm.SelectedEmployeeChanged += WindowVm_SelectedEmployeeChanged;
         WindowVm.StateFilingsCheckChanged += WindowVm_StateFilingsCheckChanged;

         Vm = new ViewModel();
         DataContext = this;
         m_acaDoc = acaDoc;

         Logger.Log("Loading lists...");
         loadLists();
         

         Logger.Log("Preparing employees...");
         var employees = WindowVm.CompanyVm.Company.Employees;

         // A column and its detail controls are shown only if at least one employee has a
         // non-empty value. If no employee has a SortBy value, the column and the group id field
         // are both collapsed.
         sortByColumn.IsVisible = employees.Any(e => !string.IsNullOrEmpty(e.Get<string>("SortBy", true)));
         groupIdLabel.Visibility = groupIdTextbox.Visibility
            = sortByColumn.IsVisible ? Visibility.Visible : Visibility.Collapsed;

         employeeIdColumn.IsVisible = employees.Any(e => !string.IsNullOrEmpty(e.Get<string>("EmployeeId", true)));
         employeeIdLabel.Visibility = employeeIdTextbox.Visibility
            = employeeIdColumn.IsVisible ? Visibility.Visible : Visibility.Collapsed;

         // A missing company flag becomes false through GetValueOrDefault, which hides the
         // self-insured controls.
         selfInsuredColumn.IsVisible = WindowVm.CompanyVm.Company.Get<bool?>("IsSelfInsuredEmployer", true).GetValueOrDefault();
         selfInsuredCheckBox.Visibility
            = selfInsuredColumn.IsVisible ? Visibility.Visible : Visibility.Collapsed;

         // Any earlier collections are replaced, so the Employees list Cleanup walks later matches
         // the employees subscribed here.
         WindowVm.Employees = new ObservableCollection<PreparerWindow.ViewModel.EmployeeViewModel>();
         WindowVm.CoveredIndividuals = new ObservableCollection<PreparerWindow.ViewModel.CoveredIndividualViewModel>();
         foreach (var employee in employees)
         {
            // Both counts start at the loaded number of covered individuals, giving later edits a
            // baseline to compare against.
            var employeeVm = new PreparerWindow.ViewModel.EmployeeViewModel
            {
               Employee = employee,
               ValidationErrors = employee.PropertyValidationErrors,
               HighlightedProperties = new ObservableCollection<string>(),
               CoveredIndividualCount = employee.CoveredIndividuals.Count,
               CoveredIndividualOriginalCount = employee.CoveredIndividuals.Count,
            };
            // The changed flag is cleared so that loading does not itself count as a change.
            employeeVm.Employee.HaveCoveredIndividualsChanged = false;
            WindowVm.Employees.Add(employeeVm);

            subscribeToEvents(employeeVm);
         }

         // The guard skips selection and the reset when the company has no employees.
         if (employees.Count > 0)
         {
            setSelectedEmployee(WindowVm.Employees[0]);
            AcaPreparer.Y2025.EmployeeUiShared.ResetCoveredIndividuals(false);
         }

         // A TimeSpan of 100 ticks is 10 microseconds. The timer only defers the check until Init
         // has returned and the dispatcher processes the tick, and the handler stops it so it runs
         // just once.
         DispatcherTimer timer = new DispatcherTimer { Interval = new TimeSpan(100), IsEnabled = false };
         timer.Tick += (s, e) =>
         {
            timer.Stop();
            // The dialog appears only if some employee's self-insured flag equals false while that
            // employee has at least one covered individual whose status is not Rejected.
            if (WindowVm.Employees.Any(emp => ToY2025(emp.Employee).IsEmployerSponsoredSelfInsured == false && emp.Employee.CoveredIndividuals.Any(ci => ci.AcdStatus != AcdStatus.Rejected)))
            {
               var proceed = new CoveredIndividualRejectionAlertWindow2 { Owner = PreparerWindow.Instance }.ShowDialog();

               // ShowDialog returns a nullable bool, and only an explicit true goes ahead. False
               // or null leaves all employees unchanged.
               if (proceed != null && proceed == true)
               {
                  // Every employee with a non-rejected covered individual is updated, including
                  // any already flagged, and each is revalidated right after its flag and behavior
                  // change.
                  foreach (var emp in WindowVm.Employees)
                  {
                     if (emp.Employee.CoveredIndividuals.Any(ci => ci.AcdStatus != AcdStatus.Rejected)) // Employee without any covered individuals do not matter.
                     {
                        ToY2025(emp.Employee).IsEmployerSponsoredSelfInsured = true;
                        AcaPreparer.Y2025.EmployeeUiShared.ApplySpecialCoveredIndividualBehavior(emp, true);
                        ValidationManager.Instance.ValidateEmployeeData(WindowVm.CompanyVm.Company, emp.Employee);
                     }
                  }

                  // The covered individuals are reset once after all employees are updated, not
                  // once per employee.
                  AcaPreparer.Y2025.EmployeeUiShared.ResetCoveredIndividuals(false);
               }
            }
         };
         timer.Start();
      }

      /// <summary>
      /// When the selected employee changes, the destination states control is refreshed to match
      /// it.
      /// </summary>
      private void WindowVm_SelectedEmployeeChanged(object sender, DependencyPropertyChangedEventArgs e)
      {
         updateEmployeeEntryDestinationStatesControl();
      }

      /// <summary>
      /// The destination state values are reloaded from the window view model whenever the state
      /// filings check changes.
      /// </summary>
      private void WindowVm_StateFilingsCheckChanged(object sender, RoutedPropertyChangedEventArgs<bool?> e)
      {
         Vm.LoadDestinationStatesValues(WindowVm);
      }

      public void InitUpdate(AcaDoc acaDoc, PreparerWindow.ViewModel windowVm)
      {
      }
      #endregion

      #region Private Methods
      /// <summary>
      /// CalculateLists must run before Lists is read, because the offer of coverage codes are
      /// computed for this company. The other lists come from the global list manager.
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
      /// Copies into a new collection with a leading empty string so the user can choose no value.
      /// For example, ["A","B"] becomes ["","A","B"], and later changes to the source list are not
      /// reflected.
      /// </summary>
      private ObservableCollection<string> createDropdownListWithEmptySelection(ObservableCollection<string> items)
      {
         var list = new List<string> { "" };
         list.AddRange(items);

         return new ObservableCollection<string>(list);
      }
      #endregion

      #region Event Handlers
      /// <summary>
      /// Each employee is attached to the shared static handler, and unsubscribeFromEvents must
      /// remove exactly this same handler.
      /// </summary>
      private void subscribeToEvents(PreparerWindow.ViewModel.EmployeeViewModel employeeVm)
      {
         employeeVm.Employee.PropertyChanged += AcaPreparer.Y2025.EmployeeUiShared.OnPropertyChanged;
      }

      private void unsubscribeFromEvents(PreparerWindow.ViewModel.EmployeeViewModel employeeVm)
      {
         employeeVm.Employee.PropertyChanged -= AcaPreparer.Y2025.EmployeeUiShared.OnPropertyChanged;
      }


      #endregion

      /// <summary>
      /// Returns the control itself for the step interface, so a host can place it in the window.
      /// </summary>
      public UserControl Control { get { return this; } }
   }
}
