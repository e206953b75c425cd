/*
 * Drives the employee and covered-individual editing step. Init wraps each company employee in an
 * EmployeeViewModel inside the shared window view model, and two grids plus an entry tab edit
 * those rows. When the selection in either grid moves away from a row, that row's syncretize
 * handlers and validation run. Guard flags such as m_isResettingSelectedEmployee keep the handlers
 * from reacting to selection changes this code makes itself. Adds and removals keep the company's
 * entity lists, the window view-model collections and the covered-individual counts in step, and
 * under change tracking rows that already existed go through correction removals instead. Column
 * and row menus copy, cut, paste, find, replace, sort and CSV-import values through the selected
 * column's property path, and the Loaded handlers read WindowVm, which only Init sets.
 */
using AcaPreparer.Y2019;
using AcaSupport;
using AcaSupport.F1095B;
using AcaSupport.F1095B.Y2019;
using AcaSupport.Prototypes;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Media;
using System.Linq;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using System.Windows.Threading;


namespace AcaPreparer.F1095B.Y2019
{
   using static PreparerWindow.ViewModel;

   public partial class EmployeeUi : UserControl, IProcessStepUiNew, IEmployeeEditor
   {
      /// <summary>
      /// Document whose Company is validated, used to build the lists and passed to the removal
      /// dialogs; set by Init.
      /// </summary>
      private AcaDoc m_acaDoc;

      /// <summary>
      /// Shared window view model holding the employee and covered-individual collections and the
      /// current selections; nearly every handler reads it, so Init must set it before any grid
      /// event fires.
      /// </summary>
      public PreparerWindow.ViewModel WindowVm { get; set; }
      /// <summary>
      /// Holds the drop-down lists bound by the combo-box columns; each Init call creates a new
      /// one.
      /// </summary>
      public ViewModel Vm { get; set; }

      private List<EmployeeViewModel> m_selectedEmployees = new List<EmployeeViewModel>();

      /// <summary>
      /// Hands this control's grids to the static column managers, so header clicks and column
      /// selection in both grids go through shared state that Cut, Copy, Paste and the column menus
      /// later read.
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
      /// Detaches the PropertyChanged handler that subscribeToEvents attached to each employee in
      /// WindowVm.Employees, then drops the data context so bindings to this control stop updating.
      /// Relies on Init having set WindowVm.
      /// </summary>
      public void Cleanup()
      {
         foreach (var empVm in WindowVm.Employees)
         {
            unsubscribeFromEvents(empVm);
         }

         this.DataContext = null;
      }

      /// <summary>
      /// Runs once the employee grid is in the tree. It starts with splitter shadows hidden because
      /// the grid begins scrolled to the far left, hooks the horizontal scrollbar, highlights the
      /// contact-info columns and selects the first employee, then hides the loading window.
      /// </summary>
      private void employeesGrid_Loaded(object sender, RoutedEventArgs e)
      {
         // The dictionary entry records the shadow state; false here matches
         // employeesGridScrollAtLeftmost starting as true.
         GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[employeesGrid] = false;
         GridViewSplitterManager.FixHeaderRowColumnSplitters(employeesGrid);
         GridViewSplitterManager.CollapseAllRowColumnSplitterShadows(employeesGrid);

         if (employeesGrid.IsLoaded)
         {
            hookupEmployeesGridScrollbars();
         }
         Logger.Log("Initializing view mode...");
         // StepMode has only a setter, and assigning it recomputes the highlighted properties of
         // every employee.
         StepMode = StepModes.ContactInfo;

         if (WindowVm.Employees.Count > 0)
         {
            setSelectedEmployee(WindowVm.Employees[0]);
         }
         IndeterminateLoadingWindow.HideLoading();
      }

      /// <summary>
      /// Looks up the horizontal scrollbar by its template part name; if the template has not
      /// produced it yet, nothing is hooked and the shadows stay as they are.
      /// </summary>
      private void hookupEmployeesGridScrollbars()
      {
         var scrollBar = employeesGrid.ChildrenOfType<ScrollBar>().Where(b => b.Name == "PART_HorizontalScrollBar").FirstOrDefault();
         if (scrollBar != null)
         {
            scrollBar.ValueChanged += horizontalScrollBar1_ValueChanged;
         }
      }

      /// <summary>
      /// Track whether each grid was last seen at the left edge, so shadows change only when that
      /// edge is crossed and not on every scroll tick.
      /// </summary>
      private bool employeesGridScrollAtLeftmost = true;
      private bool coveredIndividualsGridScrollAtLeftmost = true;

      /// <summary>
      /// hasLoaded limits the forced hiding to the first Loaded event. Later Loaded events leave a
      /// visible-shadows state alone and collapse the shadows again only when the dictionary has no
      /// entry or says hidden.
      /// </summary>
      private void coveredIndividualsGrid_Loaded(object sender, RoutedEventArgs e)
      {
         if (!hasLoaded)
         {
            GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[coveredIndividualsGrid] = false;
            GridViewSplitterManager.CollapseAllRowColumnSplitterShadows(coveredIndividualsGrid);
         }
         GridViewSplitterManager.FixHeaderRowColumnSplitters(coveredIndividualsGrid);

         if (!GridViewSplitterManager.AreSplitterShadowsVisibleForGrid.ContainsKey(coveredIndividualsGrid)
             || !GridViewSplitterManager.AreSplitterShadowsVisibleForGrid[coveredIndividualsGrid])
         {
            GridViewSplitterManager.CollapseRowColumnSplitterShadows(coveredIndividualsGrid);
         }

         hasLoaded = true;
      }

      /// <summary>
      /// The hookup is queued at Render priority so the tab's content has been laid out and the
      /// scrollbar template may exist by then.
      /// </summary>
      private void coveredIndividualsTab_Selected(object sender, RoutedEventArgs e)
      {
         // Allow layout to work out scroll extents.
         coveredIndividualsGrid.Dispatcher.BeginInvoke(new Action(() =>
         {
            if (coveredIndividualsGrid.IsLoaded)
            {
               hookupCoveredIndividualsGridScrollbars();

               // ScrollBar isn't in template at this point.  Hook up to ScrollViewer.ScrollChanged instead.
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
      /// Set once a ValueChanged handler is attached to the covered-individual grid's horizontal
      /// scrollbar.
      /// </summary>
      private bool hookedUpCoveredIndividualsGridScrollBars = false;

      /// <summary>
      /// Fallback for when the scrollbar was missing at tab selection. Once the viewer reports a
      /// visible horizontal scrollbar, the scrollbar is looked up and hooked, and later calls
      /// detach this handler because the flag is then true.
      /// </summary>
      private void coveredIndividualsGrid_ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
      {
         var scrollViewer = sender as ScrollViewer;
         if (scrollViewer == null)
         {
            return;
         }

         // No need for this if scrollbar already hooked up.
         if (hookedUpCoveredIndividualsGridScrollBars)
         {
            scrollViewer.ScrollChanged -= coveredIndividualsGrid_ScrollViewer_ScrollChanged;
         }

         if (scrollViewer.ComputedHorizontalScrollBarVisibility == Visibility.Visible)
         {
            hookupCoveredIndividualsGridScrollbars();
         }
      }

      /// <summary>
      /// Set by the first coveredIndividualsGrid_Loaded and gates the one-time shadow reset there.
      /// </summary>
      private bool hasLoaded = false;

      private void hookupCoveredIndividualsGridScrollbars()
      {
         var scrollBar = coveredIndividualsGrid.ChildrenOfType<ScrollBar>().Where(b => b.Name == "PART_HorizontalScrollBar").FirstOrDefault();
         if (scrollBar != null)
         {
            scrollBar.ValueChanged += coveredIndividualsGrid_HorizontalScrollBar_ValueChanged;
            hookedUpCoveredIndividualsGridScrollBars = true;
         }
      }

      /// <summary>
      /// Treats an offset of 1 or less as the left edge. Example: moving from 0 to 40 shows the
      /// shadows and clears the flag, moving on to 80 changes nothing, and returning to 0.5 hides
      /// them again and sets the flag.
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
      /// Same edge-crossing logic as horizontalScrollBar1_ValueChanged, applied to the
      /// covered-individual grid with its own flag.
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
      /// Sets up the step for a document. It resets the window's panel flags, creates the list view
      /// model and loads the drop-down lists, then wraps each company employee in an
      /// EmployeeViewModel, subscribes to it and validates its covered individuals. The lists load
      /// before the rows are built, so the combo-box columns bind to filled lists. The first
      /// employee is selected when any exist.
      /// </summary>
      public void Init(AcaDoc acaDoc, PreparerWindow.ViewModel windowVm)
      {
         WindowVm = windowVm;
         WindowVm.IsSideBarCollapsed = false;
         WindowVm.IsMetaEditEnabled = false;
         WindowVm.IsColumnSelected = false;

         Vm = new ViewModel();

         // XAML bindings resolve against this control, so they reach both Vm and WindowVm through
         // it.
         this.DataContext = this;

         m_acaDoc = acaDoc;

         Logger.Log("Loading lists...");
         loadLists();

         Logger.Log("Preparing employees...");
         var employees = WindowVm.CompanyVm.Company.Employees;
         // The SortBy column with its group-id label and box, and the employee-id column with its
         // label and box, show only when at least one employee has a non-empty value. Example: if
         // no employee has an EmployeeId, that column, label and textbox are all hidden.
         sortByColumn.IsVisible = employees.Any(e => !string.IsNullOrEmpty(e.Get<string>("SortBy")));
         groupIdLabel.Visibility = sortByColumn.IsVisible ? Visibility.Visible : Visibility.Collapsed;
         groupIdTextbox.Visibility = sortByColumn.IsVisible ? Visibility.Visible : Visibility.Collapsed;

         employeeIdColumn.IsVisible = employees.Any(e => !string.IsNullOrEmpty(e.Get<string>("EmployeeId")));
         employeeIdLabel.Visibility = employeeIdColumn.IsVisible ? Visibility.Visible : Visibility.Collapsed;
         employeeIdTextbox.Visibility = employeeIdColumn.IsVisible ? Visibility.Visible : Visibility.Collapsed;

         // New collections replace any earlier ones rather than being cleared.
         WindowVm.Employees = new ObservableCollection<EmployeeViewModel>();
         WindowVm.CoveredIndividuals = new ObservableCollection<CoveredIndividualViewModel>();

         foreach (var emp in employees)
         {
            // CoveredIndividualOriginalCount keeps the starting count next to the live count,
            // which later adds and removals change.
            var employeeVm = new EmployeeViewModel()
            {
               Employee = emp,
               ValidationErrors = ((Entity)emp).PropertyValidationErrors,
               HighlightedProperties = new ObservableCollection<string>(),
               CoveredIndividualCount = emp.CoveredIndividuals.Count,
               CoveredIndividualOriginalCount = emp.CoveredIndividuals.Count,
            };
            // The change flag is reset after the view model is built, so loading itself does not
            // count as a covered-individual change.
            employeeVm.Employee.HaveCoveredIndividualsChanged = false;
            WindowVm.Employees.Add(employeeVm);
            subscribeToEvents(employeeVm);

            // Validation runs per employee during load, so errors show before the user edits
            // anything.
            ValidationManager.Instance.ValidateAllCoveredIndividuals(m_acaDoc.Company, emp);
         }

         if (employees.Count > 0)
         {
            setSelectedEmployee(WindowVm.Employees[0]);
            EmployeeUiShared.ResetCoveredIndividuals();
         }
         PreparerWindow.Instance.Vm.IsSideBarCollapsed = false;
      }

      public void InitUpdate(AcaDoc acaDoc, PreparerWindow.ViewModel windowVm)
      {
      }

      /// <summary>
      /// Computes the global lists (null company) and then the company's lists before reading them.
      /// Every list gets an empty first entry so a field can be left blank.
      /// </summary>
      private void loadLists()
      {
         ListManager.Instance.CalculateLists(null);
         ListManager.Instance.CalculateLists(m_acaDoc.Company);

         Vm.PolicyOriginCodes = createDropdownListWithEmptySelection(ListManager.Instance.Lists["PolicyOriginCodes"]);
         Vm.CountryCodes = createDropdownListWithEmptySelection(GlobalListManager.Instance.Lists["CountryCodes"]);
         Vm.States = createDropdownListWithEmptySelection(GlobalListManager.Instance.Lists["States"]);

         m_coverageProviders = CoverageProvider.GetUniqueCoverageProviders(m_acaDoc.Company);
         // The coverage-provider drop-down lists the GetOcpId value of each unique provider found
         // in the company.
         Vm.CoverageProviders = createDropdownListWithEmptySelection(m_coverageProviders.Select(cp => cp.GetOcpId()));
      }

      private List<AcaSupport.F1095B.CoverageProvider> m_coverageProviders;

      /// <summary>
      /// Puts an empty string ahead of the items. Example: ["A", "B"] becomes ["", "A", "B"], and
      /// an empty input gives just [""].
      /// </summary>
      private ObservableCollection<string> createDropdownListWithEmptySelection(IEnumerable<string> items)
      {
         List<string> list = new List<string>() { "" };
         list.AddRange(items);
         return new ObservableCollection<string>(list);
      }

      /// <summary>
      /// Each employee view model gets this handler when it is added, and Cleanup removes it;
      /// covered individuals get none, as the note below explains.
      /// </summary>
      private void subscribeToEvents(EmployeeViewModel employeeVm)
      {
         employeeVm.Employee.PropertyChanged += EmployeeUiShared.OnPropertyChanged;

         // Don't need CoveredIndividual event subscription because Employee and CoveredIndividual entities are all validated when any property changes anywhere,
         // and that won't scale well.
      }

      private void unsubscribeFromEvents(EmployeeViewModel employeeVm)
      {
         employeeVm.Employee.PropertyChanged -= EmployeeUiShared.OnPropertyChanged;

         // Don't need CoveredIndividual event subscription because Employee and CoveredIndividual entities are all validated when any property changes anywhere,
         // and that won't scale well.
      }

      /// <summary>
      /// Hands this control to the step host as the UI to display.
      /// </summary>
      public UserControl Control
      {
         get
         {
            return this;
         }
      }

      /// <summary>
      /// Guard flags, each true while this code itself changes a grid's selection mode or
      /// selection. While set, the SelectedCellsChanged, tab-change and revalidate handlers ignore
      /// the events those changes raise.
      /// </summary>
      private bool m_isResettingSelectionUnit = false;
      private bool m_isResettingSelectedEmployee = false;
      private bool m_isResettingSelectedCoveredIndividual = false;
      /// <summary>
      /// Row being left on the previous selection change; it keeps syncretize from running twice
      /// for the same row when several change events arrive.
      /// </summary>
      private EmployeeViewModel m_previouslySelectedEmployee;
      private CoveredIndividualViewModel m_previouslySelectedCoveredIndividual;

      /// <summary>
      /// Maps each employee-info step to a highlight mode, the tab to show and the column the
      /// selected row is scrolled to; any other step throws NotImplementedException. Covered
      /// individuals are reset after each handled step.
      /// </summary>
      public void SetStep(ProcessStep step)
      {
         if (step == ProcessStepFlow.EmployeeInfoContactInfoStep)
         {
            StepMode = StepModes.ContactInfo;
            tabControl.SelectedItem = employeeEntryTab;
            var selectedItem = employeesGrid.SelectedItem;
            if (selectedItem != null)
            {
               employeesGrid.ScrollIntoView(selectedItem, ssnColumn);
            }
         }
         else if (step == ProcessStepFlow.EmployeeInfoPolicyOriginCodeStep)
         {
            StepMode = StepModes.PolicyOriginCode;
            tabControl.SelectedItem = employeeEntryTab;
            var selectedItem = employeesGrid.SelectedItem;
            if (selectedItem != null)
            {
               employeesGrid.ScrollIntoView(selectedItem, policyOriginCodeColumn);
            }
         }
         else if (step == ProcessStepFlow.EmployeeInfoCoveredIndividualsStep)
         {
            StepMode = StepModes.CoveredIndividuals;
            tabControl.SelectedItem = coveredIndividualsTab;
            var selectedItem = employeesGrid.SelectedItem;
            if (selectedItem != null)
            {
               employeesGrid.ScrollIntoView(selectedItem, coveredIndividualsColumn);
            }
         }
         else if (step == ProcessStepFlow.EmployeeInfoElectronicDeliveryStep)
         {
            StepMode = StepModes.ElectronicDelivery;
            tabControl.SelectedItem = employeeEntryTab;
            var selectedItem = employeesGrid.SelectedItem;
            if (selectedItem != null)
            {
               employeesGrid.ScrollIntoView(selectedItem, emailAddressColumn);
            }
         }
         else
         {
            throw new NotImplementedException();
         }
         EmployeeUiShared.ResetCoveredIndividuals();
      }

      /// <summary>
      /// Validates every employee and then the company-level data, covering the whole company at
      /// once, unlike the per-row calls elsewhere.
      /// </summary>
      public void Validate()
      {
         ValidationManager.Instance.ValidateAllEmployees(m_acaDoc.Company);
         ValidationManager.Instance.ValidateCompanyData(m_acaDoc.Company);
      }

      private void runEmployeeSyncretize(AcaSupport.Prototypes.Employee employee)
      {
         EntityDefManager.Instance.RunSyncretizeHandlers(employee);
      }

      /// <summary>
      /// Takes the user to a validation error: it selects the owning employee, switches tab,
      /// focuses the first control whose Tag names the property, and scrolls the employee grid to
      /// that column. An error whose EntityId matches no employee is ignored, and more than one
      /// match makes SingleOrDefault throw.
      /// </summary>
      public void SetFocus(EntityValidationError error)
      {
         var empVm = WindowVm.Employees.Where(e => e.Employee.EntityId == error.EntityId).SingleOrDefault();

         if (empVm == null)
         {
            return;
         }

         // Forcing row selection first lets the SelectedEmployee assignment select a row even if
         // the grid was in column selection.
         setToRowSelectionMode();
         WindowVm.SelectedEmployee = empVm;

         // An empty property name has no field to focus, so only the covered-individuals tab is
         // shown.
         if (error.PropertyName == "")
         {
            tabControl.SelectedItem = coveredIndividualsTab;
            return;
         }

         // Each Tag is read as ';'-separated entries of '|'-separated parts, and an entry matches
         // when its first part is PROP and its second equals the property name. Example: a Tag of
         // "PROP|Ssn" matches an error on Ssn, and entries with any other first part are skipped.
         FrameworkElement control = FindVisualChild.GetAllChildren(this).OfType<FrameworkElement>().Where(c =>
         {
            var tag = c.Tag;
            if (tag == null)
            {
               return false;
            }

            foreach (var piece in tag.ToString().Split(";".ToCharArray()))
            {
               string[] parts = piece.Split("|".ToCharArray());
               if (parts.Length == 0)
               {
                  return false;
               }

               if (parts[0] != "PROP")
               {
               }
               else if (parts[1] == error.PropertyName)
               {
                  return true;
               }
            }
            return false;
         }).FirstOrDefault();

         if (control != null)
         {
            control.Focus();
         }
         // The tab follows the entity the error names: Employee errors go to the entry tab,
         // everything else to the covered-individuals tab.
         if (error.EntityName == "Employee")
         {
            tabControl.SelectedItem = employeeEntryTab;
         }
         else
         {
            tabControl.SelectedItem = coveredIndividualsTab;
         }
         setFocusColumn(empVm, error);
      }

      /// <summary>
      /// Scrolls to the first bound column whose property path equals the error's property; if none
      /// matches, the grid is not scrolled.
      /// </summary>
      private void setFocusColumn(EmployeeViewModel employee, EntityValidationError error)
      {
         foreach (var column in employeesGrid.Columns.OfType<GridViewBoundColumnBase>())
         {
            if (column.GetColumnPath() == error.PropertyName)
            {
               employeesGrid.ScrollIntoView(employee, column);
               return;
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

      /// <summary>
      /// Entry point used by menus and buttons: adds a blank employee and puts the cursor in the
      /// SSN box.
      /// </summary>
      public void AddEmployee()
      {
         finishAddEmployee(addEmployee());
      }

      public void AddExistingEmployee(AcaSupport.Prototypes.Employee employee)
      {
         finishAddEmployee(addExistingEmployee((AcaSupport.F1095B.Y2019.Employee)employee));
      }

      /// <summary>
      /// Brings the new row into view and focuses the SSN field on the entry tab.
      /// </summary>
      private void finishAddEmployee(EmployeeViewModel employeeVm)
      {
         employeesGrid.ScrollIntoView(employeeVm);
         tabControl.SelectedItem = employeeEntryTab;
         ssnTextbox.Focus();
      }

      /// <summary>
      /// Creates a new employee, sets an empty country code to US, then registers it.
      /// </summary>
      private EmployeeViewModel addEmployee()
      {
         var employee = new AcaSupport.F1095B.Y2019.Employee();
         if (string.IsNullOrEmpty(employee.CountryCode))
         {
            employee.CountryCode = "US";
         }

         return addExistingEmployee(employee);
      }

      /// <summary>
      /// Registers an employee everywhere it must appear: the company list, a new view model in
      /// WindowVm.Employees that becomes selected, session edits and the syncretize handlers. Under
      /// change tracking the employee and its first covered individual are marked Add. That step
      /// needs ApplySpecialCoveredIndividualBehavior to leave at least one covered individual, or
      /// the [0] index throws.
      /// </summary>
      private EmployeeViewModel addExistingEmployee(global::AcaSupport.F1095B.Y2019.Employee employee)
      {
         if (Entity.IsChangeTrackingEnabled)
         {
            employee.AcdStatus = AcdStatus.Add;
         }
         WindowVm.CompanyVm.Company.Employees.Add(employee);

         var employeeVm = new EmployeeViewModel()
         {
            Employee = employee,
            HighlightedProperties = new ObservableCollection<string>(),
            CoveredIndividualCount = employee.CoveredIndividuals.Count,
            ValidationErrors = ((Entity)employee).PropertyValidationErrors,
         };
         subscribeToEvents(employeeVm);

         WindowVm.Employees.Add(employeeVm);
         WindowVm.SelectedEmployee = employeeVm;
         // Syncretize runs after the view model is added and selected, so derived values are in
         // place when the row first shows.
         runEmployeeSyncretize(employeeVm.Employee);

         AcaSupport.SessionEdits.AddEmployee(employeeVm.Employee);

         EmployeeUiShared.ApplySpecialCoveredIndividualBehavior(employeeVm, true);
         if (global::AcaSupport.Entity.IsChangeTrackingEnabled)
         {
            employeeVm.Employee.CoveredIndividuals[0].AcdStatus = global::AcaSupport.AcdStatus.Add;
         }

         return employeeVm;
      }

      public void AddCoveredIndividual()
      {
         addCoveredIndividual();
      }

      /// <summary>
      /// Appends a blank covered individual to the selected employee and to the view-model list,
      /// selects it, raises the employee's count, and validates the new individual and then the
      /// employee. Needs a selected employee. A new individual is marked Insert under change
      /// tracking, while a new employee is marked Add.
      /// </summary>
      private CoveredIndividualViewModel addCoveredIndividual()
      {
         var coveredIndividual = new AcaSupport.F1095B.Y2019.CoveredIndividual();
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
      /// Gets a count from the dialog and adds that many covered individuals. Only the first one is
      /// scrolled into view, but each addition becomes the selected individual in turn, so the last
      /// one ends up selected.
      /// </summary>
      public void AddMultipleCoveredIndividuals()
      {
         int countToAdd = 0;

         var window = new AddMultipleCoveredIndividualsWindow() { Owner = PreparerWindow.Instance };
         if (!window.ShowDialog(ref countToAdd))
         {
            return;
         }

         CoveredIndividualViewModel indVm = null;

         for (int i = 0; i < countToAdd; i++)
         {
            var newIndVm = addCoveredIndividual();
            if (i == 0)
            {
               indVm = newIndVm;
            }
         }

         coveredIndividualsGrid.ScrollIntoView(indVm);
         tabControl.SelectedItem = coveredIndividualsTab;
      }

      /// <summary>
      /// Removes the selected employee in one of two ways. Under change tracking, an employee not
      /// added in this session goes through RemoveEmployeeForCorrection and stays selected.
      /// Otherwise it leaves both lists and a neighbour is selected. In both cases its aggregated
      /// errors and session edits are cleared.
      /// </summary>
      public void RemoveSelectedEmployee()
      {
         if (WindowVm.SelectedEmployee == null)
         {
            return;   // Should never happen because grid will disable remove links with nothing selected
         }
         EmployeeViewModel originalSelectedEmployee = WindowVm.SelectedEmployee;
         EmployeeViewModel employeeToSelect = null;

         // Ends any cell edit in progress before the row is removed or changed.
         employeesGrid.CancelEdit();

         if (Entity.IsChangeTrackingEnabled && originalSelectedEmployee.Employee.AcdStatus != AcdStatus.Add)
         {
            // The flag keeps the selection and tab handlers from reacting while the correction
            // removal changes the grid.
            m_isResettingSelectedEmployee = true;
            EmployeeUiShared.RemoveEmployeeForCorrection(originalSelectedEmployee.Employee);
            m_isResettingSelectedEmployee = false;
            employeeToSelect = originalSelectedEmployee;
         }
         else
         {
            int removedIndex = WindowVm.Employees.IndexOf(originalSelectedEmployee);

            WindowVm.Employees.Remove(originalSelectedEmployee);

            ObservableCollection<AcaSupport.Prototypes.Employee> employees = WindowVm.CompanyVm.Company.Employees;
            employees.Remove(originalSelectedEmployee.Employee);

            // Picks the row now at the removed position, or the one before it if the last row was
            // removed. Example with 5 employees: removing index 2 selects the old index 3, which
            // is now at 2. Removing index 4 leaves 4 rows, so index 3 is selected. Removing the
            // only employee gives -1, and nothing is selected.
            if (removedIndex >= employees.Count)
            {
               removedIndex -= 1;
            }
            if (removedIndex >= 0)
            {
               employeeToSelect = WindowVm.Employees[removedIndex];
            }
            else
            {
               employeeToSelect = null;
            }
         }

         AggregatedSummaryValidationErrors.Instance.RemoveAll(e => e.EntityId == originalSelectedEmployee.Entity.EntityId);

         AcaSupport.SessionEdits.RemoveEmployee(originalSelectedEmployee.Employee);

         EmployeeUiShared.ResetCoveredIndividuals();

         if (employeeToSelect != null)
         {
            WindowVm.SelectedEmployee = employeeToSelect;
         }
      }

      /// <summary>
      /// Removes the selected covered individual unless it is Deleted or Locked. Under change
      /// tracking, one not added in this session goes through RemoveCoveredIndividualForCorrection.
      /// Otherwise it leaves both collections and the count drops. A new selection is then chosen
      /// by position among the rows that are neither Deleted nor Locked.
      /// </summary>
      public void RemoveSelectedCoveredIndividual()
      {
         // Not sure why HasCoveredIndividuals True when no current covered individual, but just in case,
         // unconditionally exit if no current covered individual, no need to do other stuff.
         if (WindowVm.SelectedCoveredIndividual == null
             || WindowVm.SelectedCoveredIndividual.CoveredIndividual.AcdStatus == AcdStatus.Deleted
             || WindowVm.SelectedCoveredIndividual.CoveredIndividual.AcdStatus == AcdStatus.Lock)
         {
            return;
         }

         var origSelectedIndVm = WindowVm.SelectedCoveredIndividual;
         AggregatedSummaryValidationErrors.Instance.RemoveAll(e => e.EntityId == origSelectedIndVm.Entity.EntityId);
         CoveredIndividualViewModel newSelectedCoveredIndividual = null;

         coveredIndividualsGrid.CancelEdit();

         // This query is deferred, so it is evaluated when ElementAt runs below, after the
         // removal, against the current collection.
         var indVmsNonEmployees = WindowVm.CoveredIndividuals
            .Where(i => i.CoveredIndividual.AcdStatus != AcdStatus.Deleted && i.CoveredIndividual.AcdStatus != AcdStatus.Lock);
         // The removed row's position among visible rows, taken before anything is removed.
         int removedIndex = WindowVm.CoveredIndividuals
            .Where(i => i.CoveredIndividual.AcdStatus != AcdStatus.Deleted && i.CoveredIndividual.AcdStatus != AcdStatus.Lock)
            .FindIndex(i => i == origSelectedIndVm);

         if (Entity.IsChangeTrackingEnabled && origSelectedIndVm.CoveredIndividual.AcdStatus != AcdStatus.Add)
         {
            EmployeeUiShared.RemoveCoveredIndividualForCorrection(origSelectedIndVm.CoveredIndividual);
            newSelectedCoveredIndividual = origSelectedIndVm;
         }
         else
         {
            WindowVm.SelectedCoveredIndividual = null;
            WindowVm.CoveredIndividuals.Remove(origSelectedIndVm);
            WindowVm.SelectedEmployee.Employee.CoveredIndividuals.Remove(origSelectedIndVm.CoveredIndividual);

            // When the count reaches zero, HasCoveredIndividuals is cleared so controls tied to it
            // can react.
            WindowVm.SelectedEmployee.CoveredIndividualCount--;
            if (WindowVm.SelectedEmployee.CoveredIndividualCount == 0)
            {
               WindowVm.HasCoveredIndividuals = false;
            }

            // A first choice by raw collection index; the visible-row pass below replaces it
            // whenever any visible row remains.
            if (removedIndex < WindowVm.CoveredIndividuals.Count)
            {
               newSelectedCoveredIndividual = WindowVm.CoveredIndividuals[removedIndex];
            }
            else if (WindowVm.CoveredIndividuals.Count > 0)
            {
               newSelectedCoveredIndividual = WindowVm.CoveredIndividuals[WindowVm.CoveredIndividuals.Count - 1];
            }
         }

         // Select next individual

         int visibleIndividualCount = WindowVm.CoveredIndividuals
            .Where(i => i.CoveredIndividual.AcdStatus != AcdStatus.Deleted && i.CoveredIndividual.AcdStatus != AcdStatus.Lock)
            .Count();

         // Selects the visible row now at the removed position, or else the last visible row.
         // Example: visible rows A, B, C; removing B (index 1) leaves A, C and selects C. Removing
         // C (index 2) leaves A, B, and since 2 is not below 2, B is selected.
         if (removedIndex > -1 && removedIndex < visibleIndividualCount)
         {
            newSelectedCoveredIndividual = indVmsNonEmployees.ElementAt(removedIndex);
         }
         else if (visibleIndividualCount > 0)
         {
            newSelectedCoveredIndividual = indVmsNonEmployees.ElementAt(visibleIndividualCount - 1);
         }

         ValidationManager.Instance.ValidateAllCoveredIndividuals(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);

         if (newSelectedCoveredIndividual != null)
         {
            // Only an individual still in the collection is selected; otherwise the selection
            // stays as set above.
            if (WindowVm.CoveredIndividuals.IndexOf(newSelectedCoveredIndividual) > -1)
            {
               WindowVm.SelectedCoveredIndividual = newSelectedCoveredIndividual;
            }
         }
         // The rebuild of covered-individual rows runs inside the offset-preserving call so the
         // grid keeps its scroll position; the argument says whether a selection exists.
         EmployeeUiShared.PerformActionWhilePreservingScrollViewerOffsets(coveredIndividualsGrid, () =>
         {
            EmployeeUiShared.ResetCoveredIndividuals(newSelectedCoveredIndividual != null);
         });
      }

      /// <summary>
      /// Write-only. Each mode becomes the column category string that setHighlights compares, and
      /// an unlisted value throws.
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
      /// Gathers the property names of employee-grid columns whose category equals the given one,
      /// keeping only the text after the last dot of each binding path. It then replaces every
      /// employee's HighlightedProperties with that list. Example: a path of Employee.Ssn gives
      /// Ssn, and a path with no dot is kept whole.
      /// </summary>
      private void setHighlights(string columnCategory)
      {
         var properties = new List<string>();

         new Action<RadGridView>((grid) =>
         {
            foreach (var column in grid.Columns)
            {
               string category = "";
               string path = "";
               // Each supported column type exposes ColumnCategory and DataMemberBinding on its
               // own, so the types are tested one by one. Any other column type keeps an empty
               // category and never matches a non-empty category.
               if (column is MyGridViewCheckBoxColumn)
               {
                  MyGridViewCheckBoxColumn boundCol = (MyGridViewCheckBoxColumn)column;
                  category = boundCol.ColumnCategory;
                  path = boundCol.DataMemberBinding.Path.Path;
               }
               else if (column is MyGridViewComboBoxColumn)
               {
                  MyGridViewComboBoxColumn boundCol = (MyGridViewComboBoxColumn)column;
                  category = boundCol.ColumnCategory;
                  path = boundCol.DataMemberBinding.Path.Path;
               }
               else if (column is MyGridViewDataColumn)
               {
                  MyGridViewDataColumn boundCol = (MyGridViewDataColumn)column;
                  category = boundCol.ColumnCategory;
                  path = boundCol.DataMemberBinding.Path.Path;
               }
               else if (column is MyGridViewDataColumn2)
               {
                  MyGridViewDataColumn2 boundCol = (MyGridViewDataColumn2)column;
                  category = boundCol.ColumnCategory;
                  path = boundCol.DataMemberBinding.Path.Path;
               }
               else if (column is SsnDataColumn)
               {
                  SsnDataColumn boundCol = (SsnDataColumn)column;
                  category = boundCol.ColumnCategory;
                  path = boundCol.DataMemberBinding.Path.Path;
               }
               else if (column is ZipCodeDataColumn)
               {
                  ZipCodeDataColumn boundCol = (ZipCodeDataColumn)column;
                  category = boundCol.ColumnCategory;
                  path = boundCol.DataMemberBinding.Path.Path;
               }
               else if (column is EmpShareDataColumn)
               {
                  EmpShareDataColumn boundCol = (EmpShareDataColumn)column;
                  category = boundCol.ColumnCategory;
                  path = boundCol.DataMemberBinding.Path.Path;
               }

               if (category == columnCategory)
               {
                  int idx = path.LastIndexOf(".");
                  properties.Add(path.Substring(idx + 1));
               }
            }
         })(employeesGrid);

         foreach (var empVm in WindowVm.Employees)
         {
            empVm.HighlightedProperties.Clear();
            foreach (var property in properties)
            {
               empVm.HighlightedProperties.Add(property);
            }
         }
      }

      /// <summary>
      /// On each tab change, validates the selected employee and enables covered-individual editing
      /// only on that tab; skipped while this code is changing the selected employee.
      /// </summary>
      private void TabControl_TabChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
      {
         // multiple events may be sent because of switching between grids.
         if (m_isResettingSelectedEmployee)
         {
            return;
         }

         var tabControl = (TabControl)sender;

         validateSelectedEmployee();

         WindowVm.IsCoveredIndividualsEditingAvailable = tabControl.SelectedItem == coveredIndividualsTab;

         EmployeeUiShared.ResetCoveredIndividuals();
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
      /// Handles the user moving to another employee row. Syncretize runs on the row being left
      /// unless it was removed, is locked, is the same row, or was already handled on the previous
      /// event. Selection then returns to single-row mode and SelectedEmployee is set under the
      /// guard flag.
      /// </summary>
      private void employeesGrid_SelectedCellsChanged(object sender, GridViewSelectedCellsChangedEventArgs e)
      {
         if (EmployeeGridColumnManager.Selector.IsSelectingColumn)
         {
            return;
         }

         // multiple events may be sent because of switching between grids.
         if (m_isResettingSelectionUnit)
         {
            return;
         }

         // multiple events may be sent because of switching between grids.
         if (m_isResettingSelectedEmployee)
         {
            return;
         }

         // Fire column events if user selects column via keyboard
         EmployeeGridColumnManager.Selector.SelectedColumns.Clear();
         WindowVm.IsColumnSelected = false;

         EmployeeViewModel newEmployee = null;
         EmployeeViewModel oldEmployee = null;

         // Only the first removed and the first added cells are read; in single selection mode
         // they belong to the old row and the new row.
         if (e.RemovedCells.Count > 0 && e.RemovedCells[0] != null)
         {
            oldEmployee = (EmployeeViewModel)e.RemovedCells[0].Item;
         }
         if (e.AddedCells.Count > 0)
         {
            newEmployee = (EmployeeViewModel)e.AddedCells[0].Item;
         }

         // Employee syncretize
         if (oldEmployee != null
             && WindowVm.Employees.Contains(oldEmployee)
             && newEmployee != oldEmployee
             && oldEmployee != m_previouslySelectedEmployee
             && oldEmployee.Entity.AcdStatus != AcdStatus.Lock)
         {
            runEmployeeSyncretize(oldEmployee.Employee);
         }

         // Recorded after the check, so a repeated event for the same old row does not run
         // syncretize on it again.
         m_previouslySelectedEmployee = oldEmployee;

         m_isResettingSelectedEmployee = true;
         // When the selection mode had to be reset, SelectedEmployee is cleared before being set
         // to the new row.
         if (!setToRowSelectionMode())
         {
            WindowVm.SelectedEmployee = null;
         }
         WindowVm.SelectedEmployee = newEmployee;

         // Have to clear WM data context because of performance issue with syncretize.
         // First line sets data context of tab to null which in turn cascades down the control tree.
         // Old WM data context would have fired syncretize otherwise.  Second line restores too, and also
         // kicks off binding refresh for SelectedEmployee since we set it above.
         employeeEntryTab.DataContext = null;
         employeeEntryTab.DataContext = this;
         m_isResettingSelectedEmployee = false;

         EmployeeUiShared.ResetCoveredIndividuals();
         EmployeeGridColumnManager.EvaluateEditMenus();
      }

      /// <summary>
      /// Puts the employee grid into mixed-unit, single-row selection, raising the guard flag while
      /// the properties change. Returns false if a change was needed and true if the grid was
      /// already set that way.
      /// </summary>
      private bool setToRowSelectionMode()
      {
         bool isSelectionUnitCorrect = true;

         if (employeesGrid.SelectionUnit != GridViewSelectionUnit.Mixed || employeesGrid.SelectionMode != SelectionMode.Single)
         {
            m_isResettingSelectionUnit = true;
            employeesGrid.SelectionUnit = GridViewSelectionUnit.Mixed;
            employeesGrid.SelectionMode = SelectionMode.Single;
            m_isResettingSelectionUnit = false;
            isSelectionUnitCorrect = false;
         }

         return isSelectionUnitCorrect;
      }

      /// <summary>
      /// Starting an edit returns the grid to row selection, marks the edited property on the
      /// selected employee, and drops any covered-individual column selection.
      /// </summary>
      private void employeesGrid_BeginningEdit(object sender, GridViewBeginningEditRoutedEventArgs e)
      {
         setToRowSelectionMode();
         setEditingProperty(e.Cell.DataColumn.DataMemberBinding.Path.Path);
         CoveredIndividualGridColumnManager.Selector.SelectedColumns.Clear();
      }

      /// <summary>
      /// Clears the editing marker on all employees, then stores the last segment of the binding
      /// path on the selected one. Example: Employee.EmailAddress is stored as EmailAddress.
      /// </summary>
      private void setEditingProperty(string propertyName)
      {
         clearEditingProperty();

         int idx = propertyName.LastIndexOf(".");
         propertyName = propertyName.Substring(idx + 1);

         if (WindowVm.SelectedEmployee != null)
         {
            WindowVm.SelectedEmployee.EditingProperty = propertyName;
         }
      }

      /// <summary>
      /// ToList takes a snapshot, so the setter runs over the matching rows without enumerating the
      /// live collection.
      /// </summary>
      private void clearEditingProperty()
      {
         WindowVm.Employees.Where(evm => !string.IsNullOrEmpty(evm.EditingProperty)).ToList().
            ForEach(evm =>
            {
               evm.EditingProperty = "";
            });
      }

      private void employeesGrid_CellEditEnded(object sender, GridViewCellEditEndedEventArgs e)
      {
         clearEditingProperty();
      }

      /// <summary>
      /// Last direction used for each property, true meaning ascending; the next sort on that
      /// property flips it.
      /// </summary>
      private Dictionary<string, bool> m_employeeSortDirections = new Dictionary<string, bool>();

      /// <summary>
      /// Sorts employees by one property, ascending the first time and then alternating. The two
      /// counts compare as numbers, and everything else compares as strings read with Get. The
      /// sorted order replaces both WindowVm.Employees and the company's employee list, so both
      /// keep the same order. Example: sorting LastName twice gives A to Z, then Z to A.
      /// </summary>
      private void sort(string propertyName, Dictionary<string, bool> sortDirections)
      {
         bool isAscending = true;
         if (m_employeeSortDirections.ContainsKey(propertyName))
         {
            isAscending = !m_employeeSortDirections[propertyName];
         }
         m_employeeSortDirections[propertyName] = isAscending;

         var list = WindowVm.Employees.ToList<EmployeeViewModel>();

         list.Sort(delegate(EmployeeViewModel x, EmployeeViewModel y)
         {
            if (propertyName == "CoveredIndividualCount")
            {
               return isAscending ? x.CoveredIndividualCount.CompareTo(y.CoveredIndividualCount) : -x.CoveredIndividualCount.CompareTo(y.CoveredIndividualCount);
            }
            else if (propertyName == nameof(EmployeeViewModel.CoveredIndividualVisibleCount))
            {
               return isAscending ? x.CoveredIndividualVisibleCount.CompareTo(y.CoveredIndividualVisibleCount) : -x.CoveredIndividualVisibleCount.CompareTo(y.CoveredIndividualVisibleCount);
            }

            // Other properties are compared as strings with string.Compare, where a null value
            // sorts before any other value.
            var xValue = x.Entity.Get<string>(propertyName);
            var yValue = y.Entity.Get<string>(propertyName);

            if (isAscending)
            {
               return string.Compare(xValue, yValue);
            }
            else
            {
               return -string.Compare(xValue, yValue);
            }
         });

         // Clearing and refilling keeps the same collection instance, so existing bindings see the
         // new order.
         WindowVm.Employees.Clear();
         foreach (var vm in list)
         {
            WindowVm.Employees.Add(vm);
         }
         var company = WindowVm.CompanyVm.Company;
         company.Employees.Clear();
         foreach (var vm in list)
         {
            company.Employees.Add(vm.Employee);
         }
      }

      #region Employee Column Menu Handlers

      private void EmployeeColumnCut_Click(object sender, RoutedEventArgs e)
      {
         employeeColumnCut();
      }

      /// <summary>
      /// Copies the column to the clipboard first, then blanks the property on every non-locked row
      /// in that grid and revalidates each row. Needs a selected employee column.
      /// </summary>
      private void employeeColumnCut()
      {
         employeeColumnCopy();

         string propertyPath = EmployeeGridColumnManager.Selector.SelectedColumns[0].GetColumnPath();

         foreach (EmployeeViewModel empVm in ((RadGridView)EmployeeGridColumnManager.Selector.SelectedColumns[0].DataControl).Items)
         {
            if (empVm.Entity.AcdStatus != AcdStatus.Lock)
            {
               empVm.Entity.Set(propertyPath, "");
               ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, empVm.Employee);
            }
         }
      }

      /// <summary>
      /// Writes one line per non-locked row holding that row's value for the selected column, and a
      /// null value gives an empty line. The text ends with a line break, so pasting it back yields
      /// one extra empty item.
      /// </summary>
      private void employeeColumnCopy()
      {
         string propertyPath = EmployeeGridColumnManager.Selector.SelectedColumns[0].GetColumnPath();
         RadGridView grid = (RadGridView)EmployeeGridColumnManager.Selector.SelectedColumns[0].DataControl;

         var sb = new StringBuilder();
         foreach (EmployeeViewModel empVm in grid.Items)
         {
            if (empVm.Entity.AcdStatus == AcdStatus.Lock)
            {
               continue;
            }
            sb.AppendLine(empVm.Entity.Get(propertyPath)?.ToString());
         }
         Clipboard.SetDataObject(sb.ToString());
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
      /// Pastes one clipboard line per non-locked row in grid order and blanks rows past the end of
      /// the clipboard, running syncretize and validation on each row written. Example: clipboard
      /// "a\r\nb\r\n" becomes the items a, b and an empty string, so three rows get a, b and empty,
      /// and a fourth row also gets empty.
      /// </summary>
      private void employeeColumnPaste()
      {
         string propertyPath = EmployeeGridColumnManager.Selector.SelectedColumns[0].GetColumnPath();
         RadGridView grid = (RadGridView)EmployeeGridColumnManager.Selector.SelectedColumns[0].DataControl;

         List<string> items = Clipboard.GetText().Replace("\r", "").Split("\n".ToCharArray()).ToList();
         if (items.Count == 0)
         {
            return;
         }

         int idx = 0;
         foreach (EmployeeViewModel empVm in grid.Items)
         {
            if (empVm.Entity.AcdStatus != AcdStatus.Lock)
            {
               if (idx >= items.Count)
               {
                  EmployeeUiShared.SetEmployeeProperty(empVm, propertyPath, "");
               }
               else
               {
                  EmployeeUiShared.SetEmployeeProperty(empVm, propertyPath, items[idx++]);
               }

               EntityDefManager.Instance.RunSyncretizeHandlers(empVm.Employee);
               ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, empVm.Employee);
            }
         }
      }

      private void EmployeeColumnFind_Click(object sender, RoutedEventArgs e)
      {
         columnFind();
      }

      /// <summary>
      /// State of the last find, the column searched and the entity matched. A new search continues
      /// after that row, and a single Replace acts on it.
      /// </summary>
      private GridViewBoundColumnBase m_lastSearchColumn = null;
      private Entity m_lastFoundEntity = null;

      /// <summary>
      /// Opens the find dialog with findText and replaceText as callbacks. m_findDialog makes a
      /// second request do nothing until the dialog's Closed handler clears it.
      /// </summary>
      private void columnFind()
      {
         // If dialog is already open, don't reopen it
         if (m_findDialog != null)
         {
            return;
         }

         FindDialog dlg = new FindDialog() { Owner = PreparerWindow.Instance };
         dlg.Closed += (s, e2) =>
            {
               m_findDialog = null;
            };
         m_findDialog = dlg;
         dlg.Show(false, findText, replaceText);
      }

      /// <summary>
      /// Replace All rewrites the property in the first selected column on every non-locked
      /// employee. A single Replace rewrites only the last found entity in the last searched
      /// column, and does nothing until a find has matched. Null find or replace text counts as
      /// empty.
      /// </summary>
      private void replaceText(string findText, string replaceText, bool matchCase, bool matchEntireCellContents, bool isReplaceAllSelected)
      {
         findText = findText ?? "";
         replaceText = replaceText ?? "";

         if (isReplaceAllSelected)
         {
            if (EmployeeGridColumnManager.Selector.SelectedColumns.Count == 0)
            {
               return;
            }

            // Replace All also becomes the last searched column, so a later single Replace or find
            // uses it.
            m_lastSearchColumn = EmployeeGridColumnManager.Selector.SelectedColumns[0];
            string propertyPath = EmployeeGridColumnManager.Selector.SelectedColumns[0].GetColumnPath();

            // Replace All goes through every employee except locked ones, and does not
            // validate afterwards.
            foreach (var evm in WindowVm.Employees)
            {
               if (evm.Entity.AcdStatus == AcdStatus.Lock)
               {
                  continue;
               }
               var oldValue = evm.Entity.Get<string>(propertyPath);
               evm.Entity.Set(propertyPath, executeReplace(oldValue, findText, replaceText, matchCase, matchEntireCellContents));
            }
         }
         else
         {
            if (m_lastSearchColumn == null)
            {
               return;
            }
            if (m_lastFoundEntity == null)
            {
               return;
            }

            string propertyPath = m_lastSearchColumn.GetColumnPath();

            var oldValue = m_lastFoundEntity.Get<string>(propertyPath);
            m_lastFoundEntity.Set(propertyPath, executeReplace(oldValue, findText, replaceText, matchCase, matchEntireCellContents));
         }
      }

      /// <summary>
      /// Entire-cell mode swaps the whole value only on an exact match, ignoring case under the
      /// current culture unless matchCase is set. Partial mode returns null or empty values, and
      /// any value when the search text is empty, unchanged; otherwise it replaces every
      /// occurrence. Example: "Main main" with find "main" and replace "Oak", ignoring case, gives
      /// "Oak Oak".
      /// </summary>
      private string executeReplace(string value, string findText, string replaceText, bool matchCase, bool matchEntireCellContents)
      {
         if (matchEntireCellContents)
         {
            if (matchCase)
            {
               if (findText == value)
               {
                  return replaceText;
               }
               else
               {
                  return value;
               }
            }
            else
            {
               if (string.Equals(findText, value, StringComparison.CurrentCultureIgnoreCase))
               {
                  return replaceText;
               }
               else
               {
                  return value;
               }
            }
         }
         else
         {
            if (string.IsNullOrEmpty(value) || findText.Length == 0)
            {
               return value;
            }
            if (matchCase)
            {
               return value.Replace(findText, replaceText);
            }
            else
            {
               // The search text is escaped and each $ in the replacement is doubled, so the regex
               // engine takes both literally. Example: a replacement of "$5" stays "$5".
               return System.Text.RegularExpressions.Regex.Replace(value, System.Text.RegularExpressions.Regex.Escape(findText), replaceText.Replace("$", "$$"), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            }
         }
      }

      /// <summary>
      /// Finds the next employee after the last match whose value in the searched column matches,
      /// wrapping to the top, then selects it and opens the cell for editing. Example with 5
      /// employees and the last match at index 3: rows are checked in the order 4, 0, 1, 2, 3, so
      /// the same row is found again only if no other row matches.
      /// </summary>
      private void findText(string findText, bool matchCase, bool matchEntireCellContents)
      {
         // Choosing a different column resets the last match, so a new search in a newly
         // selected column starts from the top.
         if (EmployeeGridColumnManager.Selector.SelectedColumns.Count != 0 &&
             EmployeeGridColumnManager.Selector.SelectedColumns[0] != m_lastSearchColumn)
         {
            m_lastSearchColumn = EmployeeGridColumnManager.Selector.SelectedColumns[0];
            m_lastFoundEntity = null;
         }

         if (m_lastSearchColumn == null)
         {
            return;
         }

         int idxStart = -1;
         string propertyPath = m_lastSearchColumn.GetColumnPath();
         if (m_lastFoundEntity != null)
         {
            var evm = WindowVm.Employees.Where(vm => vm.Entity == m_lastFoundEntity).SingleOrDefault();
            idxStart = WindowVm.Employees.IndexOf(evm);
         }

         // With no earlier match idxStart is -1 and becomes 0, so the search starts at the top; a
         // match in the last row also wraps to 0.
         idxStart++;
         if (idxStart >= WindowVm.Employees.Count)
         {
            idxStart = 0;
         }

         List<int> idxs = Enumerable.Range(idxStart, WindowVm.Employees.Count - idxStart).ToList();
         if (idxStart > 0)
         {
            idxs.AddRange(Enumerable.Range(0, idxStart));
         }
         foreach (int idx in idxs)
         {
            var evm = WindowVm.Employees[idx];
            var value = evm.Entity.Get<string>(propertyPath);
            if (getIsSearchMatch(value, findText, matchCase, matchEntireCellContents))
            {
               // The entity is stored rather than an index, and its position is looked up afresh
               // on the next search, so reordering rows between searches does not lose the place.
               m_lastFoundEntity = evm.Entity;

               setSelectedEmployee(evm);

               RadGridView grid = (RadGridView)m_lastSearchColumn.DataControl;
               // Making the matched cell current and beginning an edit puts the match in the cell
               // editor.
               grid.CurrentCellInfo = new GridViewCellInfo(evm, m_lastSearchColumn);
               grid.BeginEdit();
               break;
            }
         }
      }

      /// <summary>
      /// Entire-cell matching compares whole values and allows nulls. Partial matching needs a
      /// non-null value and uses Contains, lower-casing both sides when case is ignored.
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
               return string.Equals(text, value, StringComparison.CurrentCultureIgnoreCase);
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
               return value.ToLower().Contains(text.ToLower());
            }
         }
      }

      private void EmployeeColumnSort_Click(object sender, RoutedEventArgs e)
      {
         employeeColumnSort();
      }

      /// <summary>
      /// Sorts by the first selected employee column; needs a column selection.
      /// </summary>
      private void employeeColumnSort()
      {
         string propertyPath = EmployeeGridColumnManager.Selector.SelectedColumns[0].GetColumnPath();
         sort(propertyPath, m_employeeSortDirections);
      }

      private void EmployeeColumnImportCsvFile_Click(object sender, RoutedEventArgs e)
      {
         columnImportCsvFile();
      }

      /// <summary>
      /// Imports values for the selected column from lines of the form "ssn,value", matching SSNs
      /// with hyphens removed on both sides. Unmatched SSNs are gathered only after the first
      /// match, so earlier lines such as a header row are skipped silently. If any are gathered,
      /// the errors window decides whether to go on. Matched rows then get the value, syncretize
      /// and validation, and a repeated SSN keeps its last value.
      /// </summary>
      private void columnImportCsvFile()
      {
         var dlg = new Microsoft.Win32.OpenFileDialog();
         dlg.Filter = "All Files|*.*";
         dlg.Title = "Select Import File";
         var result = dlg.ShowDialog(PreparerWindow.Instance);
         if (!result.HasValue || !result.Value)
         {
            return;
         }

         // Any exception while reading or applying the file is reported to the user. Values already
         // applied before the exception stay in place.
         try
         {
            string[] lines = File.ReadAllLines(dlg.FileName);
            string propertyPath = EmployeeGridColumnManager.Selector.SelectedColumns[0].GetColumnPath();
            Dictionary<EmployeeViewModel, string> valids = new Dictionary<EmployeeViewModel, string>();
            Dictionary<string, string> invalidSsns = new Dictionary<string, string>();
            bool haveAnyValidSsn = false;

            foreach (string line in lines)
            {
               // Only the first two comma-separated fields are used; lines with fewer than two are
               // ignored, and further fields are dropped.
               var cells = line.Split(",".ToCharArray());
               if (cells.Length >= 2)
               {
                  var ssn = cells[0].Replace("-", "");
                  // Two employees sharing an SSN make SingleOrDefault throw, and the catch below
                  // reports it.
                  var empVm = WindowVm.Employees.Where(vm => ((AcaSupport.F1095B.Y2019.Employee)vm.Employee).Ssn != null && ((AcaSupport.F1095B.Y2019.Employee)vm.Employee).Ssn.Replace("-", "") == ssn).SingleOrDefault();
                  if (empVm == null)
                  {
                     if (haveAnyValidSsn)
                     {
                        invalidSsns[ssn] = cells[1];
                     }
                  }
                  else
                  {
                     valids[empVm] = cells[1];
                     haveAnyValidSsn = true;
                  }
               }
            }

            if (invalidSsns.Count > 0)
            {
               ImportCsvFileErrorsWindow window = new ImportCsvFileErrorsWindow();
               window.Owner = PreparerWindow.Instance;
               if (!window.ShowDialog(invalidSsns))
               {
                  return;
               }
            }

            foreach (var kvp in valids)
            {
               EmployeeUiShared.SetEmployeeProperty(kvp.Key, propertyPath, kvp.Value);

               EntityDefManager.Instance.RunSyncretizeHandlers(kvp.Key.Employee);
               ValidationManager.Instance.ValidateEmployeeData(WindowVm.CompanyVm.Company, kvp.Key.Employee);
            }
         }
         catch (Exception ex)
         {
            MessageBox.Show(ex.Message, "Import File", MessageBoxButton.OK, MessageBoxImage.Error);
         }
      }

      /// <summary>
      /// Only a header Label can show the column menu. EmployeeGridColumnManager decides from the
      /// header cell and the label text whether it opens, and a false result suppresses it.
      /// </summary>
      private void EmployeeColumnContextMenu_ContextMenuOpening(object sender, System.Windows.Controls.ContextMenuEventArgs e)
      {
         var label = sender as Label;
         if (label == null)
         {
            e.Handled = true;
            return;
         }

         if (!EmployeeGridColumnManager.OnContextMenuOpening((GridViewHeaderCell)label.Parent, label.ContextMenu, label.Content.ToString()))
         {
            e.Handled = true;
         }
      }

      private void EmployeeColumnFindAndReplace_Click(object sender, RoutedEventArgs e)
      {
         columnFindAndReplace();
      }

      private FindDialog m_findDialog = null;

      /// <summary>
      /// Same single-dialog handling as columnFind, except that Show receives true.
      /// </summary>
      private void columnFindAndReplace()
      {
         // If dialog is already open, don't reopen it
         if (m_findDialog != null)
         {
            return;
         }

         FindDialog dlg = new FindDialog() { Owner = PreparerWindow.Instance };
         dlg.Closed += (s, e2) =>
         {
            m_findDialog = null;
         };
         m_findDialog = dlg;
         dlg.Show(true, findText, replaceText);
      }

      #endregion Employee Column Menu Handlers

      #region Employee Copy/Cut/Paste/Find Handling

      /// <summary>
      /// Ctrl+C, V and X act only when the focused element is exactly a grid cell or a column is
      /// selected in either grid; other keys do nothing here.
      /// </summary>
      public void HandleControlKey(Key key)
      {
         if ((Keyboard.FocusedElement.GetType() != typeof(GridViewCell))
             && (EmployeeGridColumnManager.Selector.SelectedColumns.Count == 0)
             && (CoveredIndividualGridColumnManager.Selector.SelectedColumns.Count == 0)
             )
         {
            return;
         }

         switch (key)
         {
            case Key.C:
               Copy();
               return;
            case Key.V:
               Paste();
               return;
            case Key.X:
               Cut();
               return;
         }
      }

      private void EmployeeRowCut_Click(object sender, RoutedEventArgs e)
      {
         employeeRowCut();
      }

      /// <summary>
      /// Copies the selected employee's row, then clears its covered individuals and its data;
      /// locked rows are left unchanged.
      /// </summary>
      private void employeeRowCut()
      {
         var empVm = ((RadGridView)employeesGrid).SelectedItem as EmployeeViewModel;
         var emp = empVm.Employee as global::AcaSupport.F1095B.Y2019.Employee;
         if (emp == null)
         {
            return;
         }

         if (emp.AcdStatus == AcdStatus.Lock)
         {
            return;
         }

         employeeRowCopy();

         emp.CoveredIndividuals.Clear();
         emp.ClearData();
      }

      private void EmployeeRowCopy_Click(object sender, RoutedEventArgs e)
      {
         employeeRowCopy();
      }

      /// <summary>
      /// Writes the selected employee's values tab-separated, one for each employee-grid column
      /// after the first, ending with a tab; null values become empty text. Every column after the
      /// first is cast to a bound column.
      /// </summary>
      private void employeeRowCopy()
      {
         var empVm = ((RadGridView)employeesGrid).SelectedItem as EmployeeViewModel;
         var emp = empVm.Entity;
         if (emp == null)
         {
            return;
         }

         StringBuilder sb = new StringBuilder();

         bool isFirstColumn = false;
         foreach (var column in employeesGrid.Columns)
         {
            if (!isFirstColumn)
            {
               isFirstColumn = true;
            }
            else
            {
               string propertyPath = ((GridViewBoundColumnBase)column).GetColumnPath();
               var val = emp.Get(propertyPath);
               if (val == null)
               {
                  val = "";
               }
               sb.Append(val);
               sb.Append("\t");
            }
         }
         Clipboard.SetDataObject(sb.ToString());
      }

      private void EmployeeRowPaste_Click(object sender, RoutedEventArgs e)
      {
         employeeRowPaste();
      }

      /// <summary>
      /// Writes tab-separated clipboard values into the selected, non-locked employee in column
      /// order, skipping the first column, and stops when the values run out. Example: "a\tb\t"
      /// splits into a, b and an empty item, so the second, third and fourth columns get a, b and
      /// empty. No syncretize or validation runs here.
      /// </summary>
      private void employeeRowPaste()
      {
         var empVm = ((RadGridView)employeesGrid).SelectedItem as EmployeeViewModel;
         var emp = empVm.Entity;
         if (emp == null)
         {
            return;
         }

         if (emp.AcdStatus == AcdStatus.Lock)
         {
            return;
         }

         List<string> items = Clipboard.GetText().Split("\t".ToCharArray()).ToList();
         if (items.Count == 0)
         {
            return;
         }

         int idx = 0;
         bool isFirstColumn = false;
         foreach (var column in employeesGrid.Columns)
         {
            if (!isFirstColumn)
            {
               isFirstColumn = true;
            }
            else
            {
               if (idx >= items.Count)
               {
                  return;
               }
               string propertyPath = ((GridViewBoundColumnBase)column).GetColumnPath();
               emp.Set(propertyPath, items[idx++]);
            }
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

      /// <summary>
      /// Cut, Copy and Paste pick their target in the same order: a selected employee column, then
      /// a selected covered-individual column, then selected covered-individual rows. With none of
      /// these, nothing happens.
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

      /// <summary>
      /// Find, FindAndReplace and Sort act only on a selected employee column.
      /// </summary>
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
      /// The menu sits on the row-number presenter, whose parent cell leads to the row; that row's
      /// employee is selected before any menu item acts.
      /// </summary>
      private void EmployeeRowContextMenu_Opened(object sender, RoutedEventArgs e)
      {
         var rowItem = (((GridViewCell)((RowNumberPresenter)((System.Windows.Controls.ContextMenu)sender).PlacementTarget).Parent).ParentRow).Item;

         setSelectedEmployee((EmployeeViewModel)rowItem);
      }

      #endregion Employee Copy/Cut/Paste/Find Handling

      #region Covered Individual Context Menu Handlers

      private void CoveredIndividualColumnCopy_Click(object sender, RoutedEventArgs e)
      {
         coveredIndividualColumnCopy();
      }

      /// <summary>
      /// Works like employeeColumnCopy, but also leaves out rows where the field is disabled,
      /// writing one line per remaining row.
      /// </summary>
      private void coveredIndividualColumnCopy()
      {
         string propertyPath = CoveredIndividualGridColumnManager.Selector.SelectedColumns[0].GetColumnPath();
         RadGridView grid = (RadGridView)CoveredIndividualGridColumnManager.Selector.SelectedColumns[0].DataControl;

         var sb = new StringBuilder();
         foreach (CoveredIndividualViewModel indVm in grid.Items)
         {
            if (indVm.Entity.GetIsDisabledField(propertyPath) || indVm.Entity.AcdStatus == AcdStatus.Lock)
            {
               continue;
            }
            sb.AppendLine(indVm.Entity.Get(propertyPath)?.ToString());
         }
         Clipboard.SetDataObject(sb.ToString());
      }

      private void CoveredIndividualColumnPaste_Click(object sender, RoutedEventArgs e)
      {
         coveredIndividualColumnPaste();
      }

      /// <summary>
      /// Pastes one clipboard line per editable row, meaning the field is enabled and the row is
      /// not locked. If there are fewer lines than such rows, it shows a message and pastes
      /// nothing. Each written row is validated, then the employee once at the end. Example:
      /// copying three rows gives four items including the trailing empty one, which is enough for
      /// three rows.
      /// </summary>
      private void coveredIndividualColumnPaste()
      {
         string propertyPath = CoveredIndividualGridColumnManager.Selector.SelectedColumns[0].GetColumnPath();
         RadGridView grid = (RadGridView)CoveredIndividualGridColumnManager.Selector.SelectedColumns[0].DataControl;

         List<string> items = Clipboard.GetText().Replace("\r", "").Split("\n".ToCharArray()).ToList();
         if (items.Count == 0)
         {
            return;
         }

         if (items.Count < grid.Items.OfType<CoveredIndividualViewModel>().Where(ci => !ci.Entity.GetIsDisabledField(propertyPath) && ci.Entity.AcdStatus != AcdStatus.Lock).Count())
         {
            MessageBox.Show("The clipboard contains fewer items than the grid.  Unable to paste.", "Paste Clipboard", MessageBoxButton.OK, MessageBoxImage.Hand);
            return;
         }

         int idx = 0;
         foreach (CoveredIndividualViewModel indVm in grid.Items)
         {
            if (!indVm.Entity.GetIsDisabledField(propertyPath) && indVm.Entity.AcdStatus != AcdStatus.Lock)
            {
               indVm.Entity.Set(propertyPath, items[idx++]);
               ValidationManager.Instance.ValidateCoveredIndividualData(WindowVm.CompanyVm.Company, WindowVm.SelectedEmployee.Employee, indVm.CoveredIndividual);
            }
         }
         ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);
         EmployeeUiShared.ResetSelectedEmployeeHasCoveredIndividualErrors();
      }

      private void CoveredIndividualRowCut_Click(object sender, RoutedEventArgs e)
      {
         coveredIndividualRowCut();
      }

      /// <summary>
      /// Copies the selected rows, then blanks every enabled field after the first column in each
      /// of them.
      /// </summary>
      private void coveredIndividualRowCut()
      {
         if (coveredIndividualsGrid.SelectedItems.Count == 0)
         {
            return;
         }

         coveredIndividualRowCopy();

         foreach (CoveredIndividualViewModel indVm in coveredIndividualsGrid.SelectedItems)
         {
            // Don't ever remove first column (isEmployee column)
            bool isFirstColumn = false;
            foreach (var column in coveredIndividualsGrid.Columns)
            {
               if (!isFirstColumn)
               {
                  isFirstColumn = true;
               }
               else
               {
                  string propertyPath = ((GridViewBoundColumnBase)column).GetColumnPath();
                  if (!indVm.Entity.GetIsDisabledField(propertyPath))
                  {
                     indVm.Entity.Set(propertyPath, "");
                  }
               }
            }
         }
      }

      private void CoveredIndividualRowCopy_Click(object sender, RoutedEventArgs e)
      {
         coveredIndividualRowCopy();
      }

      /// <summary>
      /// Walks the grid's Items and keeps the selected ones, so copied rows follow grid order, not
      /// the order they were selected in. Each row is tab-separated, ends with a tab, and is
      /// followed by a newline.
      /// </summary>
      private void coveredIndividualRowCopy()
      {
         var sb = new StringBuilder();
         foreach (CoveredIndividualViewModel indVm in coveredIndividualsGrid.Items)
         {
            if (coveredIndividualsGrid.SelectedItems.Contains(indVm))
            {
               // Don't include first column (isEmployee column)
               bool isFirstColumn = false;
               foreach (var column in coveredIndividualsGrid.Columns)
               {
                  if (!isFirstColumn)
                  {
                     isFirstColumn = true;
                  }
                  else
                  {
                     string propertyPath = ((GridViewBoundColumnBase)column).GetColumnPath();
                     var val = indVm.Entity.Get(propertyPath);
                     if (val == null)
                     {
                        val = "";
                     }
                     sb.Append(val);
                     sb.Append("\t");
                  }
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
      /// Pastes only the first clipboard line into the single selected covered individual, mapping
      /// values to the columns after the first. Blank first lines and locked rows are ignored.
      /// </summary>
      private void coveredIndividualRowPaste()
      {
         List<string> lines = Clipboard.GetText().Replace("\r", "").Split("\n".ToCharArray()).ToList();
         if (lines.Count == 0)
         {
            return;
         }
         string line = lines[0];
         if (line.Trim() == "")
         {
            return;
         }

         var indVm = coveredIndividualsGrid.SelectedItem as CoveredIndividualViewModel;
         if (indVm.Entity.AcdStatus == AcdStatus.Lock)
         {
            return;
         }

         List<string> items = line.Split("\t".ToCharArray()).ToList();
         if (items.Count == 0)
         {
            return;
         }

         int idx = 0;
         bool isFirstColumn = false;
         foreach (var column in coveredIndividualsGrid.Columns)
         {
            if (!isFirstColumn)
            {
               isFirstColumn = true;
            }
            else
            {
               if (idx >= items.Count)
               {
                  return;
               }
               string propertyPath = ((GridViewBoundColumnBase)column).GetColumnPath();
               // Every field consumes a value, as coveredIndividualRowCopy writes one per column,
               // but only enabled fields are written.
               string item = items[idx++];
               if (!indVm.Entity.GetIsDisabledField(propertyPath))
               {
                  indVm.Entity.Set(propertyPath, item);
               }
            }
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
      /// Right-clicking a row that is already part of a multi-row selection keeps that selection;
      /// otherwise the clicked row alone becomes selected.
      /// </summary>
      private void CoveredIndividualRowContextMenu_Opened(object sender, RoutedEventArgs e)
      {
         CoveredIndividualViewModel indVm = (CoveredIndividualViewModel)(((GridViewCell)((RowNumberPresenter)((System.Windows.Controls.ContextMenu)sender).PlacementTarget).Parent).ParentRow).Item;

         if (!coveredIndividualsGrid.SelectedItems.Contains(indVm))
         {
            coveredIndividualsGrid.SelectedItem = indVm;
         }
      }

      private void CoveredIndividualColumnCut_Click(object sender, RoutedEventArgs e)
      {
         coveredIndividualColumnCut();
      }

      /// <summary>
      /// Copies the column, then blanks it on every row that is neither the employee's own row nor
      /// locked, validating each such row and then the employee.
      /// </summary>
      private void coveredIndividualColumnCut()
      {
         coveredIndividualColumnCopy();

         string propertyPath = CoveredIndividualGridColumnManager.Selector.SelectedColumns[0].GetColumnPath();

         foreach (var indVm in ((RadGridView)CoveredIndividualGridColumnManager.Selector.SelectedColumns[0].DataControl).Items.OfType<CoveredIndividualViewModel>())
         {
            if (!(((AcaSupport.F1095B.Y2019.CoveredIndividual)indVm.Entity).IsEmployee) && indVm.Entity.AcdStatus != AcdStatus.Lock)
            {
               indVm.Entity.Set(propertyPath, "");
               ValidationManager.Instance.ValidateCoveredIndividualData(WindowVm.CompanyVm.Company, WindowVm.SelectedEmployee.Employee, indVm.CoveredIndividual);
            }
         }
         ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);
         EmployeeUiShared.ResetSelectedEmployeeHasCoveredIndividualErrors();
      }

      private void EmployeeHeader_Click(object sender, MouseButtonEventArgs e)
      {
         EmployeeGridColumnManager.OnColumnHeaderClick((GridViewHeaderCell)((System.Windows.Controls.Label)sender).Parent);
      }

      private void CoveredIndividualHeader_Click(object sender, MouseButtonEventArgs e)
      {
         CoveredIndividualGridColumnManager.OnColumnHeaderClick((GridViewHeaderCell)((System.Windows.Controls.Label)sender).Parent);
      }

      /// <summary>
      /// Covered-individual version of employeesGrid_SelectedCellsChanged. The row being left gets
      /// syncretize, validation of itself and validation of the employee, under the same repeat and
      /// guard checks, except that locked rows are not excluded here.
      /// </summary>
      private void CoveredIndividualsGrid_SelectedCellsChanged(object sender, GridViewSelectedCellsChangedEventArgs e)
      {
         if (CoveredIndividualGridColumnManager.Selector.IsSelectingColumn)
         {
            return;
         }

         // multiple events may be sent because of switching between grids.
         if (m_isResettingSelectionUnit)
         {
            return;
         }

         // multiple events may be sent because of switching between grids.
         if (m_isResettingSelectedCoveredIndividual)
         {
            return;
         }

         // Fire column events if user selects column via keyboard
         CoveredIndividualGridColumnManager.Selector.SelectedColumns.Clear();

         CoveredIndividualViewModel newIndividual = null;
         CoveredIndividualViewModel oldIndividual = null;

         if (e.RemovedCells.Count > 0 && e.RemovedCells[0] != null)
         {
            oldIndividual = (CoveredIndividualViewModel)e.RemovedCells[0].Item;
         }
         if (e.AddedCells.Count > 0)
         {
            newIndividual = (CoveredIndividualViewModel)e.AddedCells[0].Item;
         }

         // CoveredIndividual syncretize
         if (oldIndividual != null
             && WindowVm.CoveredIndividuals.Contains(oldIndividual)
             && newIndividual != oldIndividual
             && oldIndividual != m_previouslySelectedCoveredIndividual)
         {
            EntityDefManager.Instance.RunSyncretizeHandlers(oldIndividual.CoveredIndividual);
            ValidationManager.Instance.ValidateCoveredIndividualData(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee, oldIndividual.CoveredIndividual);
            ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);
         }

         m_previouslySelectedCoveredIndividual = oldIndividual;

         m_isResettingSelectedCoveredIndividual = true;
         if (!setToRowSelectionMode2())
         {
            WindowVm.SelectedCoveredIndividual = null;
         }
         WindowVm.SelectedCoveredIndividual = newIndividual;
         m_isResettingSelectedCoveredIndividual = false;
      }

      /// <summary>
      /// Works like setToRowSelectionMode but uses Extended selection, so several covered
      /// individuals can be selected for row copy, cut and delete.
      /// </summary>
      private bool setToRowSelectionMode2()
      {
         bool isSelectionUnitCorrect = true;

         if (coveredIndividualsGrid.SelectionUnit != GridViewSelectionUnit.Mixed || coveredIndividualsGrid.SelectionMode != SelectionMode.Extended)
         {
            m_isResettingSelectionUnit = true;
            coveredIndividualsGrid.SelectionUnit = GridViewSelectionUnit.Mixed;
            coveredIndividualsGrid.SelectionMode = SelectionMode.Extended;
            m_isResettingSelectionUnit = false;
            isSelectionUnitCorrect = false;
         }

         return isSelectionUnitCorrect;
      }

      /// <summary>
      /// Selects the clicked column if it is not already selected. Select/Deselect All shows only
      /// when there are covered individuals and the first one's value for that column is a bool.
      /// </summary>
      private void CoveredIndividualColumnContextMenu_ContextMenuOpening(object sender, System.Windows.Controls.ContextMenuEventArgs e)
      {
         var label = (System.Windows.Controls.Label)sender;
         GridViewBoundColumnBase col = ((GridViewHeaderCell)label.Parent).DataColumn;

         // Select column
         if (!CoveredIndividualGridColumnManager.Selector.SelectedColumns.Contains(col))
         {
            CoveredIndividualGridColumnManager.OnColumnHeaderClick((GridViewHeaderCell)label.Parent);
         }

         var selectDeselectAllMenuItem = (System.Windows.Controls.MenuItem)LogicalTreeHelper.FindLogicalNode(label.ContextMenu, "coveredIndividualSelectDeselectMenuItem");

         if (WindowVm.CoveredIndividuals.Count == 0)
         {
            selectDeselectAllMenuItem.Visibility = Visibility.Collapsed;
            return;
         }

         string propertyPath = col.GetColumnPath();
         var val = WindowVm.CoveredIndividuals[0].Entity.Get(propertyPath);

         if (val == null || val.GetType() != typeof(bool))
         {
            selectDeselectAllMenuItem.Visibility = Visibility.Collapsed;
            return;
         }

         selectDeselectAllMenuItem.Visibility = Visibility.Visible;
      }

      #endregion Covered Individual Context Menu Handlers

      #region Employee Navigation Buttons Event Handlers

      /// <summary>
      /// The four navigation buttons do nothing without a selection or without employees; Prev and
      /// Next also stop at the first and last rows.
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

         int pos = WindowVm.Employees.IndexOf(WindowVm.SelectedEmployee);

         if (pos == 0)
         {
            return;
         }

         WindowVm.SelectedEmployee = WindowVm.Employees[pos - 1];
         employeesGrid.ScrollIntoView(WindowVm.SelectedEmployee);
      }

      private void NextEmployeeButton_Click(object sender, RoutedEventArgs e)
      {
         if (WindowVm.SelectedEmployee == null || WindowVm.Employees.Count == 0)
         {
            return;
         }

         int pos = WindowVm.Employees.IndexOf(WindowVm.SelectedEmployee);

         if (pos == WindowVm.Employees.Count - 1)
         {
            return;
         }

         WindowVm.SelectedEmployee = WindowVm.Employees[pos + 1];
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

      #endregion Employee Navigation Buttons Event Handlers

      #region Grid events

      /// <summary>
      /// While Ctrl is held, marks every key except A, C, V, X and Z as handled, so the grids'
      /// other Ctrl shortcuts do not run.
      /// </summary>
      private void grid_PreviewKeyDown(object sender, KeyEventArgs e)
      {
         if ((Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.Control)
         {
            return;
         }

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
      /// Cancels editing on locked rows. Otherwise it notes whether the cell shows an error
      /// background, by comparing its brush with the two error brush resources, and passes that to
      /// the three preparers; each returns at once unless the editor is its type.
      /// </summary>
      private void grid_PreparingCellForEdit(object sender, GridViewPreparingCellForEditEventArgs e)
      {
         bool isErrCell = false;
         GridViewCell parent = e.EditingElement.ParentOfType<GridViewCell>();
         Brush initBkgr = null;

         if (parent != null)
         {
            var entityVm = ((FrameworkElement)parent).DataContext as EntityViewModel;

            // Don't allow editing locked rows
            if (entityVm.Entity.AcdStatus == AcdStatus.Lock)
            {
               e.Cancel = true;
               parent.IsInEditMode = false;
               return;
            }

            initBkgr = parent.Background;
         }
         // The brushes are compared by reference, so a cell counts as an error cell only when its
         // background is the resource instance itself.
         isErrCell = (initBkgr != null) &&
            ((initBkgr == TryFindResource("ErrorBackgroundBrush")) ||
              (initBkgr == TryFindResource("HighlightedErrorBackgroundBrush")));

         e.EditingElement.SnapsToDevicePixels = true;

         _prepareCheckBoxCell(e, e.EditingElement as CheckBox, parent, isErrCell);
         _prepareTextBoxCell(e, e.EditingElement as TextBox, parent, isErrCell);
         _prepareComboBoxCell(e, e.EditingElement as ComboBox, parent, isErrCell);
      }

      /// <summary>
      /// Styles the check box and binds it to the column path with immediate source updates. For an
      /// error cell, a toggle and a forced property-changed notice are queued at Render priority,
      /// and the toggle applies only if the pointer was over the box and the value has not already
      /// changed. The edit is cancelled when the pointer is not over the box. The 1 and X keys
      /// toggle the value, and checking it revalidates the row.
      /// </summary>
      private void _prepareCheckBoxCell(GridViewPreparingCellForEditEventArgs e, CheckBox checkBox, GridViewCell parent, bool isErrCell)
      {
         if (checkBox == null)
         {
            return;
         }

         checkBox.DataContext = ((FrameworkElement)parent).DataContext;
         checkBox.Margin = new Thickness(1.2, 0, 0, 0);
         checkBox.Width = 14.4; // This width works for both 9pt and 11pt fonts
         checkBox.HorizontalAlignment = HorizontalAlignment.Center;
         checkBox.VerticalAlignment = VerticalAlignment.Stretch;

         bool isMouseOver = checkBox.GetIsMouseOverElement(new Thickness(0, 0, -0.4, 0));

         if (isErrCell)
         {
            bool oldValue = checkBox.IsChecked.Value;
            Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() =>
            {
               if (isMouseOver)
               {
                  if (checkBox.IsChecked == oldValue)
                  {
                     checkBox.IsChecked = !checkBox.IsChecked;
                     var bindingExpr = checkBox.GetBindingExpression(CheckBox.IsCheckedProperty);
                     if (bindingExpr != null)
                     {
                        bindingExpr.UpdateSource();
                     }
                  }
               }
               var entity = ((EntityViewModel)((FrameworkElement)e.Row).DataContext);
               entity.Entity.FireForcePropertyChanged(((GridViewBoundColumnBase)((GridViewCellBase)parent).Column).GetColumnPath(), checkBox.IsChecked);
            }));
         }

         if (!isMouseOver)
         {
            e.Cancel = true;
         }

         checkBox.KeyUp += (s, e2) =>
            {
               if (e2.Key == Key.D1 || e2.Key == Key.X)
               {
                  checkBox.IsChecked = !checkBox.IsChecked;
               }
            };

         checkBox.SetBinding(CheckBox.IsCheckedProperty, new Binding(((MyGridViewCheckBoxColumn)e.Column).DataMemberBinding.Path.Path) { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });

         checkBox.Checked += (s2, e2) =>
         {
            if (((RadGridView)e.Column.DataControl) == employeesGrid)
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
      /// For an error cell, sends a forced property-changed notice with the current text.
      /// Right-aligns columns formatted as 0.00 and revalidates the row when focus leaves.
      /// </summary>
      private void _prepareTextBoxCell(GridViewPreparingCellForEditEventArgs e, TextBox textBox, GridViewCell parent, bool isErrCell)
      {
         if (textBox == null)
         {
            return;
         }

         textBox.DataContext = ((FrameworkElement)parent).DataContext;
         if (isErrCell)
         {
            var entity = ((EntityViewModel)((FrameworkElement)e.Row).DataContext);
            entity.Entity.FireForcePropertyChanged(((GridViewBoundColumnBase)((GridViewCellBase)parent).Column).GetColumnPath(), textBox.Text);
         }

         textBox.Padding = new Thickness(1, 4, 0, 0);
         textBox.TextAlignment = ((GridViewBoundColumnBase)e.Column).DataFormatString == "0.00" ? TextAlignment.Right : TextAlignment.Left;
         textBox.FontWeight = FontWeights.Normal;

         textBox.LostFocus += (s2, e2) =>
         {
            if (((RadGridView)e.Column.DataControl) == employeesGrid)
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
      /// Same error-cell notice and revalidation as the text box, using the selected value and
      /// validating on every selection change.
      /// </summary>
      private void _prepareComboBoxCell(GridViewPreparingCellForEditEventArgs e, ComboBox comboBox, GridViewCell parent, bool isErrCell)
      {
         if (comboBox == null)
         {
            return;
         }

         comboBox.DataContext = ((FrameworkElement)parent).DataContext;
         if (isErrCell)
         {
            var entity = ((EntityViewModel)((FrameworkElement)e.Row).DataContext);
            entity.Entity.FireForcePropertyChanged(((GridViewBoundColumnBase)((GridViewCellBase)parent).Column).GetColumnPath(), comboBox.SelectedValue);
         }
         comboBox.Padding = new Thickness(8, 2, 0, 0);
         comboBox.FontWeight = FontWeights.Normal;

         comboBox.SelectionChanged += (s2, e2) =>
         {
            if (((RadGridView)e.Column.DataControl) == employeesGrid)
            {
               validateSelectedEmployee();
            }
            else
            {
               validateSelectedCoveredIndividual();
            }
         };
      }

      #endregion Grid events

      /// <summary>
      /// When an individual is selected, validates it and then its employee, which must also be
      /// selected. The employee's covered-individual error flag is refreshed either way.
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

      /// <summary>
      /// Attaches the help integration once the control has loaded.
      /// </summary>
      private void mainControl_Loaded(object sender, RoutedEventArgs e)
      {
         HelpIntegration.HookUiHelp(this, true);
      }

      private void EmployeeColumnSelectDeselectAll(object sender, RoutedEventArgs e)
      {
         EmployeeUiShared.SelectDeselectAll(EmployeeGridColumnManager.Selector.SelectedColumns[0].GetColumnPath());
      }

      /// <summary>
      /// Sets every covered individual's value in the column to the opposite of the first one's
      /// value. Example: if the first is true, all become false, whatever the others held. Needs at
      /// least one individual and a bool value, which the menu's visibility check ensures.
      /// </summary>
      private void CoveredIndividualColumnSelectDeselectAll(object sender, RoutedEventArgs e)
      {
         string propertyPath = CoveredIndividualGridColumnManager.Selector.SelectedColumns[0].GetColumnPath();
         object val = WindowVm.CoveredIndividuals[0].Entity.Get(propertyPath);
         foreach (var indVm in WindowVm.CoveredIndividuals)
         {
            indVm.Entity.Set(propertyPath, !(bool)val);
            ValidationManager.Instance.ValidateCoveredIndividualData(PreparerWindow.Instance.Vm.CompanyVm.Company, PreparerWindow.Instance.Vm.SelectedEmployee.Employee, indVm.CoveredIndividual);
         }
         validateSelectedEmployee();
         EmployeeUiShared.ResetSelectedEmployeeHasCoveredIndividualErrors();
      }

      /// <summary>
      /// Reformats the SSN when the box loses focus, then revalidates the selected employee.
      /// </summary>
      private void SsnTextbox_LostFocus(object sender, RoutedEventArgs e)
      {
         TextBox textBox = (TextBox)sender;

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
      /// After trimming and removing hyphens, nine digits are formatted in groups of 3, 2 and 4;
      /// anything else is returned unchanged. Example: " 123456789 " gives "123-45-6789", while
      /// "12345" stays "12345".
      /// </summary>
      private string formatSsn(string ssn)
      {
         string value = ssn.Trim().Replace("-", "");

         if (!System.Text.RegularExpressions.Regex.IsMatch(value, "^[0-9]{9}$"))
         {
            return ssn;
         }

         value = value.Substring(0, 3) + "-" + value.Substring(3, 2) + "-" + value.Substring(5);
         return value;
      }

      private void EmpShareTextBox_LostFocus(object sender, RoutedEventArgs e)
      {
         TextBox textBox = (TextBox)sender;

         textBox.Text = formatDollars(textBox.Text);
         validateSelectedEmployee();
      }

      /// <summary>
      /// Truncates to two decimal places instead of rounding; blank or non-numeric text comes back
      /// trimmed. Example: "12.349" scales to 1234.9 and truncates to 1234, giving 12.34. "5"
      /// becomes 5.00, because multiplying by 0.01m keeps two decimal places.
      /// </summary>
      private string formatDollars(string text)
      {
         string formattedValue = text.Trim();
         if (formattedValue == "")
         {
            return formattedValue;
         }

         decimal val = 0;
         if (!decimal.TryParse(formattedValue, out val))
         {
            return formattedValue;
         }

         // Truncate not round
         val = decimal.Truncate(val * 100) * 0.01m;

         return val.ToString();
      }

      private void ZipCodeTextBox_LostFocus(object sender, RoutedEventArgs e)
      {
         TextBox textBox = (TextBox)sender;

         textBox.Text = formatZipCode(textBox.Text);
         validateSelectedEmployee();
      }

      /// <summary>
      /// After trimming and removing hyphens, accepts 5 to 9 digits. Five digits stay as they are,
      /// and longer runs get a hyphen after the fifth digit. Example: "123456789" gives
      /// "12345-6789" and "1234567" gives "12345-67"; other input is returned unchanged.
      /// </summary>
      private string formatZipCode(string zipCode)
      {
         string value = zipCode.Trim().Replace("-", "");

         if (!System.Text.RegularExpressions.Regex.IsMatch(value, "^[0-9]{5,9}$"))
         {
            return zipCode;
         }

         if (value.Length == 5)
         {
            return value;
         }

         return value.Substring(0, 5) + "-" + value.Substring(5);
      }

      /// <summary>
      /// Shows a tooltip only for the first validation error on the column's property that has
      /// hover text and whose step is at or before the current step. Otherwise the event stays
      /// handled, and a single space is set when there is no row or no such error.
      /// </summary>
      private void CoveredIndividualsGrid_ToolTipOpening(object sender, ToolTipEventArgs e)
      {
         e.Handled = true;

         var fe = (FrameworkElement)sender;
         GridViewCell cell = (GridViewCell)fe.TemplatedParent;
         var evm = (EntityViewModel)((FrameworkElement)cell).DataContext;
         if (evm == null)
         {
            fe.ToolTip = " ";
            return;
         }

         GridViewBoundColumnBase col = ((GridViewCellBase)cell).DataColumn;
         string property = col.GetColumnPath();

         var valErr = evm.ValidationErrors.FirstOrDefault(err => err.PropertyName == property && (err.StepIndex <= PreparerWindow.Instance.Vm.CurrentStep.StepIndex));
         if (valErr == null)
         {
            fe.ToolTip = " ";
            return;
         }

         if (!string.IsNullOrEmpty(valErr.HoverText))
         {
            e.Handled = false;
            fe.ToolTip = valErr.HoverText;
         }
      }

      /// <summary>
      /// Starting an edit here drops any employee column selection. On the employee's own row, the
      /// SSN, date of birth and name fields cannot be edited.
      /// </summary>
      private void coveredIndividualsGrid_BeginningEdit(object sender, GridViewBeginningEditRoutedEventArgs e)
      {
         EmployeeGridColumnManager.Selector.SelectedColumns.Clear();

         var indVm = (CoveredIndividualViewModel)e.Cell.DataContext;
         var indv = indVm.CoveredIndividual as global::AcaSupport.F1095B.Y2019.CoveredIndividual;

         // Employee has only limited things editable
         if (indv.IsEmployee)
         {
            string propertyPath = e.Cell.DataColumn.GetColumnPath();
            if (propertyPath == "Ssn" || propertyPath == "Dob" || propertyPath == "FirstName" || propertyPath == "MiddleName" || propertyPath == "LastName" || propertyPath == "Suffix")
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
      /// Revalidates on a routed change from an employee entry control, except while this code is
      /// switching employees.
      /// </summary>
      private void EmployeeControl_Revalidate(object sender, RoutedEventArgs e)
      {
         // multiple events may be sent because of switching between grids.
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
      /// The dialog works on the company directly. Resetting the grid's DataContext afterwards
      /// makes its bindings evaluate again once the dialog closes.
      /// </summary>
      public void RemoveMultipleEmployees()
      {
         var window = new RemoveMultipleEmployeesWindow();
         window.Owner = PreparerWindow.Instance;
         window.ShowDialog(m_acaDoc.Company);

         object dataContext = employeesGrid.DataContext;
         employeesGrid.DataContext = null;
         employeesGrid.DataContext = dataContext;
      }

      /// <summary>
      /// Removes covered individuals of the selected employee through a dialog, then rebuilds the
      /// covered-individual rows; needs a selected employee.
      /// </summary>
      public void RemoveMultipleCoveredIndividuals()
      {
         var window = new RemoveMultipleCoveredIndividualsWindow();
         window.Owner = PreparerWindow.Instance;
         window.ShowDialog(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);
         EmployeeUiShared.ResetCoveredIndividuals();
      }

      private void CoveredIndividualRowDeleteMultiple_Click(object sender, RoutedEventArgs e)
      {
         var window = new RemoveMultipleCoveredIndividualsWindow();
         window.Owner = PreparerWindow.Instance;
         window.ShowDialog(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);
         EmployeeUiShared.ResetCoveredIndividuals();
      }

      public void HandleMenu(System.Windows.Controls.MenuItem menu)
      {
      }

      private void EmployeeRowInsertMultiple_Click(object sender, RoutedEventArgs e)
      {
         AddMultipleEmployees();
      }

      /// <summary>
      /// Adds the requested number of blank employees without scrolling to them, then shows the
      /// entry tab with the SSN box focused; the last one added ends up as the selected employee.
      /// </summary>
      public void AddMultipleEmployees()
      {
         int countToAdd = 0;

         var window = new AddMultipleEmployeesWindow() { Owner = PreparerWindow.Instance };
         if (!window.ShowDialog(ref countToAdd))
         {
            return;
         }

         for (int i = 0; i < countToAdd; i++)
         {
            addEmployee();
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
         EmployeeUiShared.SelectDeselectAll(EmployeeGridColumnManager.Selector.SelectedColumns[0].GetColumnPath());
      }

      /// <summary>
      /// Selects a row in the grid and the view model together without the selection handlers
      /// reacting. The earlier flag value is restored, not cleared, so a caller that already set
      /// the guard keeps it.
      /// </summary>
      private void setSelectedEmployee(EmployeeViewModel employeeVm)
      {
         bool preservedInternalState = m_isResettingSelectedEmployee;

         m_isResettingSelectedEmployee = true;
         employeesGrid.SelectedItem = employeeVm;
         WindowVm.SelectedEmployee = employeeVm;
         EmployeeUiShared.ResetCoveredIndividuals();
         m_isResettingSelectedEmployee = preservedInternalState;
      }

      /// <summary>
      /// Drop-down lists held as dependency properties, so bindings pick up a replaced list.
      /// </summary>
      public class ViewModel : DependencyObject
      {
         public ObservableCollection<string> States
         {
            get { return (ObservableCollection<string>)GetValue(StatesProperty); }
            set { SetValue(StatesProperty, value); }
         }

         public ObservableCollection<string> PolicyOriginCodes
         {
            get { return (ObservableCollection<string>)GetValue(PolicyOriginCodesProperty); }
            set { SetValue(PolicyOriginCodesProperty, value); }
         }

         public ObservableCollection<string> CountryCodes
         {
            get { return (ObservableCollection<string>)GetValue(CountryCodesProperty); }
            set { SetValue(CountryCodesProperty, value); }
         }

         public ObservableCollection<string> CoverageProviders
         {
            get { return (ObservableCollection<string>)GetValue(CoverageProvidersProperty); }
            set { SetValue(CoverageProvidersProperty, value); }
         }

         public static DependencyProperty StatesProperty =
            DependencyProperty.Register("States", typeof(ObservableCollection<string>), typeof(ViewModel));

         public static readonly DependencyProperty PolicyOriginCodesProperty =
            DependencyProperty.Register("PolicyOriginCodes", typeof(ObservableCollection<string>), typeof(ViewModel));

         public static DependencyProperty CountryCodesProperty =
            DependencyProperty.Register("CountryCodes", typeof(ObservableCollection<string>), typeof(ViewModel));

         public static readonly DependencyProperty CoverageProvidersProperty =
            DependencyProperty.Register("CoverageProviders", typeof(ObservableCollection<string>), typeof(ViewModel));
      }

      /// <summary>
      /// Steps in the employee-info flow; StepMode turns each one into the column category whose
      /// columns are highlighted.
      /// </summary>
      public enum StepModes
      {
         ContactInfo = 0,
         PolicyOriginCode = 1,
         CoveredIndividuals = 2,
         ElectronicDelivery = 3,
         CoverageProvider = 4,
      }
   }
}
