/*
 * Implements the company step of the 2021 form as a WPF user control whose XAML binds to this
 * control (DataContext is set to itself) and to its nested ViewModel of dependency properties.
 * Init must run first: it assigns WindowVm, whose setter hooks the change events and ticks state
 * boxes from saved data, then builds the company view model and adds the Federal page. Handlers
 * keep per-state ALE member pages in step with the state-filing checkboxes and the
 * DoStateReporting answer, and clear dependent data after a confirmation dialog when a "No" answer
 * conflicts with existing entries. Validation is skipped while m_isInitializing is true, which
 * lasts until the Loaded event. The UiStates flags let the code change checkboxes itself, or
 * answer a nested alert, without another dialog or page change being triggered.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using AcaSupport;
using AcaSupport.F1095C.Y2021;
using WpfCollectionSelectors.Support.CustomControls;
using AcaPreparer.F1095C.Y2015;
using AcaPreparer.F1095C.Y2023;

namespace AcaPreparer.F1095C.Y2021
{
  /// <summary>
  /// Interaction logic for CompanyInfo.xaml
  /// </summary>
  public partial class CompanyUi : UserControl, IProcessStepUiNew
  {
    /// <summary>
    /// Backing dependency property for Vm, registered on CompanyUi so the XAML can reach the
    /// ViewModel through the DataContext that Init sets to this control.
    /// </summary>
    public static readonly DependencyProperty VmProperty =
      DependencyProperty.Register("Vm", typeof (ViewModel), typeof (CompanyUi));

    /// <summary>
    /// Backing field for WindowVm; assign through the property, because its setter also hooks
    /// events and reconciles the state checkboxes.
    /// </summary>
    private PreparerWindow.ViewModel windowVm;

    /// <summary>
    /// Re-entrancy flags shared by the state-filing and state-rejection handlers; each flow sets a
    /// flag before changing values itself and clears it afterwards.
    /// </summary>
    internal UiStates UiState { get; set; } = new UiStates();

    /// <summary>
    /// Vm is created after InitializeComponent, so XAML bindings to Vm only resolve once Init sets
    /// DataContext.
    /// </summary>
    public CompanyUi()
    {
      InitializeComponent();

      Vm = new ViewModel();
    }

    /// <summary>
    /// Explicit cast of the window's company to the 2021 type; a company of any other type throws
    /// InvalidCastException.
    /// </summary>
    private AcaSupport.F1095C.Y2021.Company GetCompany()
    {
      return (AcaSupport.F1095C.Y2021.Company)WindowVm.CompanyVm.Company;
    }
    
    /// <summary>
    /// Cast helper used inside the employee lambdas so the 2021 employee properties, such as
    /// CountryCode, can be read.
    /// </summary>
    private AcaSupport.F1095C.Y2021.Employee AsEmployee(AcaSupport.Prototypes.Employee employee)
    {
      return (AcaSupport.F1095C.Y2021.Employee)employee;
    }
    
    /// <summary>
    /// Cast helper that views a prototype covered individual as the 2021 type.
    /// </summary>
    private AcaSupport.F1095C.Y2021.CoveredIndividual AsCoveredIndividual(AcaSupport.Prototypes.CoveredIndividual coveredIndividual)
    {
      return (AcaSupport.F1095C.Y2021.CoveredIndividual)coveredIndividual;
    }
    
    public ViewModel Vm
    {
      get { return (ViewModel)GetValue(VmProperty); }
      set { SetValue(VmProperty, value); }
    }

    public PreparerWindow.ViewModel WindowVm
    {
      get
      {
        return windowVm;
      }
      
      // The setter reads WindowVm.CompanyVm.Entity right away, so the window view model must
      // already have a CompanyVm when it is assigned.
      set
      {
        windowVm = value;
        
        // When the company already holds state ALE member infos, the answer is forced to true and
        // written back to the entity; with none, Vm.DoStateReporting keeps its current value.
        if (((AcaSupport.F1095C.Y2021.Company)WindowVm.CompanyVm.Entity).StateAleMemberInfos.Count > 0)
        {
          Vm.DoStateReporting = ((AcaSupport.F1095C.Y2021.Company)WindowVm.CompanyVm.Entity).StateAleMemberInfos.Count > 0;
          WindowVm.CompanyVm.Entity.Set("DoStateReporting", Vm.DoStateReporting);
        }

        // Unsubscribing before subscribing keeps exactly one handler of each kind when WindowVm is
        // assigned more than once.
        Vm.DoStateReportingChanged -= Vm_DoStateReportingChanged;
        Vm.DoStateReportingChanged += Vm_DoStateReportingChanged;
        WindowVm.StateFilingsCheckChanged -= Vm_StateFilingsCheckChanged;
        WindowVm.StateFilingsCheckChanged += Vm_StateFilingsCheckChanged;
        
        // Runs last, once the handlers are attached, so the boxes it ticks are reconciled against
        // the state pages.
        verifyStateFilingChecks();
      }
    }
    
    /// <summary>
    /// Ticks each unchecked, non-scope state filing that existing data refers to. Entries with
    /// IsCheckScope set are never changed, and already checked entries are left alone. Matching is
    /// a case-insensitive substring test: with DestinationState "CA, NJ", the NJ entry is ticked
    /// because "NJ" is found in the string.
    /// </summary>
    private void verifyStateFilingChecks()
    {
      foreach (DestinationStateData sf in WindowVm.StateFilings)
      {
        // A match on a saved StateAleMemberInfo StateCode is enough; continue skips the employee
        // scan for that filing.
        if (!sf.IsCheckScope && (!sf.IsChecked.GetValueOrDefault() && ((AcaSupport.F1095C.Y2021.Company)WindowVm.CompanyVm.Entity).StateAleMemberInfos.Any((AcaSupport.Prototypes.StateAleMemberInfo r) => { return ((object)r.Get("StateCode")).ToString().IndexOf(sf.DestinationStateCode, StringComparison.InvariantCultureIgnoreCase) >= 0; })))
        {
          sf.IsChecked = true;
          continue;
        }

        // Employees without a DestinationState property are skipped by Has before Get is called.
        if (!sf.IsCheckScope && (!sf.IsChecked.GetValueOrDefault() && ((AcaSupport.F1095C.Y2021.Company)WindowVm.CompanyVm.Entity).Employees.Any((AcaSupport.Prototypes.Employee e) => { return e.Has("DestinationState") && !(((object)e.Get("DestinationState")).ToString().IndexOf(sf.DestinationStateCode, StringComparison.InvariantCultureIgnoreCase) < 0); })))
        {
          sf.IsChecked = true;
        }
      }
    }
    
    /// <summary>
    /// Reconciles pages with checkboxes after any state-filing check change. It returns at once
    /// while getCanRemoveIndividualStateValue is re-checking a box itself, so that change does not
    /// loop back here.
    /// </summary>
    private void Vm_StateFilingsCheckChanged(object sender, RoutedPropertyChangedEventArgs<bool?> e)
    {
      if (UiState.GetManuallyChangingStateFilingCheck())
      {
        return;
      }

      foreach (DestinationStateData sfiling in WindowVm.StateFilings)
      {
        // Each page is matched by exact StateCode; the Federal page carries the code "Federal", so
        // it never matches a state filing.
        IStatePageUiNew page = WindowVm.StatePageManager.Pages.FirstOrDefault(p => { return ((IStatePageUiNew)p).Vm.StateCode == sfiling.DestinationStateCode; }) as IStatePageUiNew;
        
        // A checked state without a page gets a new page, built from the filing's code, name and
        // display name.
        if (sfiling.IsChecked.GetValueOrDefault() && page == null)
        {
          addStateAleMemberInfoPage(sfiling.DestinationStateCode, sfiling.DestinationStateName, sfiling.DestinationStateDisplayName);
        }

        // An unchecked state keeps its page unless getCanRemoveIndividualStateValue agrees. That
        // call may ask the user, strip employee destinations, or tick the box again.
        if (!sfiling.IsChecked.GetValueOrDefault() && page != null && getCanRemoveIndividualStateValue(sfiling, page))
        {
          removeStateAleMemberInfoPage(page);
        }
      }
    }
    
    /// <summary>
    /// The ViewModel raises this from its DoStateReporting property callback; only the new value is
    /// used.
    /// </summary>
    private void Vm_DoStateReportingChanged(object sender, RoutedPropertyChangedEventArgs<bool?> e)
    {
      handleStateReportingChanged(e.NewValue);
    }

    /// <summary>
    /// Decides whether a new DoStateReporting value clears all state data or is reverted to true.
    /// The three facts are gathered before anything is changed, so the dialog text reflects the
    /// state before clearing.
    /// </summary>
    private void handleStateReportingChanged(bool? newValue)
    {
      // Default decision: clear when the new value is false or null and the helper, called here
      // with null arguments, returns true.
      bool clearStateValues = !newValue.GetValueOrDefault() && DecisionTreeToStateControlEnabledStatusHelpers.GetCanEnableStateControl(null, null);
      // True when any state page's view model reports HasChanged, that is, the pages hold entered
      // data.
      bool statesExistedWithChecks = WindowVm.StatePageManager.Pages.OfType<IStatePageUiNew>().Any((IStatePageUiNew p) => { return p.Vm.HasChanged; });
      // True when any employee has a non-empty DestinationState value.
      bool anyEmpsHaveRelevantPropertiesSet = ((AcaSupport.F1095C.Y2021.Company)WindowVm.CompanyVm.Entity).Employees.Any(emp => { return emp.Has("DestinationState") && !string.IsNullOrEmpty(((object)emp.Get("DestinationState")).ToString()); });
      
      try
      {
        if (!newValue.GetValueOrDefault())
        {
          // Only real states (not IsCheckScope entries) that are ticked count as selected.
          bool anyStateForFilingSelected = WindowVm.StateFilings.Any(sf => { return !sf.IsCheckScope && sf.IsChecked.GetValueOrDefault(); });
          
          // The dialog path runs only when a state is selected, data exists, and the control is
          // loaded; otherwise clearStateValues keeps the default from above.
          if (anyStateForFilingSelected && (statesExistedWithChecks || anyEmpsHaveRelevantPropertiesSet) && this.IsLoaded)
          {
            // If another flow already set the alert flag, as the authoritative-transmittal NO
            // handler does, no dialog is shown and the answer counts as OK. The flag is then set
            // so nested handlers do not open a second alert.
            bool wasManuallyChanging = UiState.GetManuallyChangingStateRejectionAlert();
            UiState.SetManuallyChangingStateRejectionAlert(true);
            bool userAnswer;

            if (!wasManuallyChanging)
            {
              StateFilingRejectionAlertWindow rejectionWindow = new StateFilingRejectionAlertWindow { Owner = PreparerWindow.Instance };
              // The text is built from the two facts. When both are true it reads "State filing
              // information exists and employees have Destination States set even though you have
              // selected No …".
              rejectionWindow.MainMessageTextBlock = InlineParser.CreateTextBlockFromShortcuts($"{(statesExistedWithChecks ? "State filing information exists " : "")}{(anyEmpsHaveRelevantPropertiesSet ? $"{(statesExistedWithChecks ? "and e" : "E")}mployees have Destination States set " : "")}even though you have selected <B>&quot;No&quot;</B> for the question <B>&quot;Are you required to submit a State ACA submission?&quot;</B> This will cause a State rejection unless {(anyEmpsHaveRelevantPropertiesSet ? "they are" : "it is")} removed.");
              rejectionWindow.OkMessageTextBlock = InlineParser.CreateTextBlockFromShortcuts($"» Select <BT>&quot;OK&quot;</BT> to <U>automatically</U> remove {(statesExistedWithChecks ? "<UB>all</UB> <B>Monthly ALE Member Information state pages</B>" : "")}{(anyEmpsHaveRelevantPropertiesSet ? $"{(statesExistedWithChecks ? " and " : "")}<UB>all</UB> <B>Destination State check mark(s)</B> on all employees" : "")}.");
              rejectionWindow.CancelMessageTextBlock = InlineParser.CreateTextBlockFromShortcuts($"» Select <BT>&quot;Cancel&quot;</BT> to <U>change</U> the answer to &quot;Yes&quot;.");
              userAnswer = rejectionWindow.ShowDialog().Value;
            }
            else
            {
              userAnswer = true;
            }

            // OK means clear. Cancel leaves clearStateValues false, which sets the answer back to
            // true below.
            clearStateValues = userAnswer;
          }
        }

        // Clearing strips employee destinations only when some were set; the checkbox states are
        // recomputed either way.
        if (clearStateValues)
        {
          clearAllMonthlyStateValues(anyEmpsHaveRelevantPropertiesSet);
        }
        else
        {
          // Every path that does not clear sets the answer to true. A change here re-enters this
          // method through the property callback with true, and that nested call takes this same
          // branch without a further change.
          Vm.DoStateReporting = true;
        }

        // Validates every state info, because the set of pages may have changed.
        validateStateAleMemberInfos();
      }
      finally
      {
        // Runs even if a dialog or clearing step throws: the final answer is stored on the entity,
        // the state dropdown is closed and its text refreshed, and the alert flag is released.
        WindowVm.CompanyVm.Entity.Set("DoStateReporting", Vm.DoStateReporting);
        clcbStateFilings.IsDropDownOpen = false;
        clcbStateFilings.UpdateDisplayText();
        UiState.SetManuallyChangingStateRejectionAlert(false);
      }
    }

    /// <summary>
    /// For each state filing, it optionally removes that state's code from every employee's
    /// DestinationState list. It then leaves the box ticked only while some employee still refers
    /// to the state. Scope entries are not ticked or unticked.
    /// </summary>
    private void clearAllMonthlyStateValues(bool empsHaveRelevantPropertiesSet = false)
    {
      foreach (DestinationStateData sf in WindowVm.StateFilings)
      {
        if (empsHaveRelevantPropertiesSet)
        {
          foreach (AcaSupport.Prototypes.Employee emp in ((AcaSupport.F1095C.Y2021.Company)WindowVm.CompanyVm.Entity).Employees.Where(e => { return e.Has("DestinationState") && !(((object)e.Get("DestinationState")).ToString().IndexOf(sf.DestinationStateCode, StringComparison.InvariantCultureIgnoreCase) < 0); }))
          {
            // The list is split on ", " or ",": "CA, NJ" becomes ["CA", "NJ"]. Removing "NJ" and
            // rejoining with ", " stores "CA". Except also drops duplicate codes.
            string[] ds = ((object)emp.Get("DestinationState")).ToString().Split(new[] { ", ", "," }, StringSplitOptions.RemoveEmptyEntries);
            ds = ds.Except(new[] { sf.DestinationStateCode }).ToArray();
            emp.Set("DestinationState", string.Join(", ", ds));
          }
        }
      
        // This later test uses a case-sensitive IndexOf, and the null-conditional operators treat
        // a null value as no match.
        bool empDestinationStateSet = ((AcaSupport.F1095C.Y2021.Company)WindowVm.CompanyVm.Entity).Employees.Any(e => { return e.Has("DestinationState") && ((object)e.Get("DestinationState"))?.ToString()?.IndexOf(sf.DestinationStateCode) > -1; });
        
        if (!sf.IsCheckScope)
        {
          sf.IsChecked = empDestinationStateSet;
        }
      }
      
      // Returns the page view to the first page after the set of checked states may have changed.
      WindowVm.StatePageManager.FirstPage();
    }
    
    /// Return true if the state page may be removed.
    private bool getCanRemoveIndividualStateValue(DestinationStateData data, IStatePageUiNew page)
    {
      // Starts as allowed; it only becomes false when a prompt is declined or cannot be shown.
      bool success = true;
      
      // States whose page the helper does not allow to be removed are refused at once, and the
      // checkbox is left as the user set it.
      if (!DecisionTreeToStateControlEnabledStatusHelpers.GetCanRemoveStatePage(page.Vm.StateCode))
      {
        return false;
      }
      
      bool pageHasChanged = page.Vm.HasChanged;
      // Case-insensitive substring test, as in verifyStateFilingChecks.
      bool empDestinationStateSet = ((AcaSupport.F1095C.Y2021.Company)WindowVm.CompanyVm.Entity).Employees.Any(e => { return e.Has("DestinationState") && !(((object)e.Get("DestinationState")).ToString().IndexOf(data.DestinationStateCode, StringComparison.InvariantCultureIgnoreCase) < 0); });

      // The user is asked only for a real state that has entered page data or employee references.
      // Otherwise removal proceeds without a prompt.
      if (!data.IsCheckScope && (pageHasChanged || empDestinationStateSet))
      {
        bool userAnswer;

        // Before the control is loaded no dialog can be owned, so the answer is No and the page
        // stays.
        if (this.IsLoaded)
        {
          // While either flag is set the code itself is driving the change, so it is treated as OK
          // without a dialog.
          if (!UiState.GetManuallyChangingStateFilingCheck() && !UiState.GetManuallyChangingStateRejectionAlert())
          {
            StateFilingRejectionAlertWindow rejectionWindow = new StateFilingRejectionAlertWindow { Owner = PreparerWindow.Instance, SingleStateDisplayName = page.Vm.StateDisplayName };
            // With only employee references set, this reads "Employees have Destination States set
            // for <state> even though you have unchecked <code> …".
            rejectionWindow.MainMessageTextBlock = InlineParser.CreateTextBlockFromShortcuts($"{(pageHasChanged ? "State filing information exists " : "")}{(empDestinationStateSet ? $"{(pageHasChanged ? "and e" : "E")}mployees have Destination States set " : "")}for <B>{page.Vm.StateName}</B> even though you have unchecked <B>{page.Vm.StateCode}</B> for the question <B>&quot;Select all states you are required to submit a State filing.&quot;</B> This will cause a State rejection unless {(empDestinationStateSet ? "they are" : "it is")} removed.");
            rejectionWindow.OkMessageTextBlock = InlineParser.CreateTextBlockFromShortcuts($"» Select <BT>&quot;OK&quot;</BT> to <U>automatically</U> remove {(pageHasChanged ? $"the <B>Monthly ALE Member Information state page</B> " : "")}{(empDestinationStateSet ? $"{(pageHasChanged ? "and " : "")}the <B>Destination State check mark(s)</B> on any employees " : "")}for <B>{page.Vm.StateName}</B>.");
            rejectionWindow.CancelMessageTextBlock = InlineParser.CreateTextBlockFromShortcuts($"» Select <BT>&quot;Cancel&quot;</BT> to <U>change</U> the answer to &quot;Yes&quot;.");
            userAnswer = rejectionWindow.ShowDialog().Value;
          }
          else
          {
            userAnswer = true;
          }
        }
        else
        {
          userAnswer = false;
        }

        success = userAnswer;
      }

      // Once confirmed, the state's code is stripped from each employee's DestinationState list,
      // in the same way as clearAllMonthlyStateValues.
      if (success && empDestinationStateSet)
      {
        foreach (AcaSupport.Prototypes.Employee emp in ((AcaSupport.F1095C.Y2021.Company)WindowVm.CompanyVm.Entity).Employees.Where(e => { return e.Has("DestinationState") && !(((object)e.Get("DestinationState")).ToString().IndexOf(data.DestinationStateCode, StringComparison.InvariantCultureIgnoreCase) < 0); }))
        {
          string[] ds = ((object)emp.Get("DestinationState")).ToString().Split(new[] { ", ", "," }, StringSplitOptions.RemoveEmptyEntries);
          ds = ds.Except(new[] { data.DestinationStateCode }).ToArray();
          emp.Set("DestinationState", string.Join(", ", ds));
        }
      }
      
      // Checked again after stripping, so the result reflects what the employees now hold.
      empDestinationStateSet = ((AcaSupport.F1095C.Y2021.Company)WindowVm.CompanyVm.Entity).Employees.Any(e => { return e.Has("DestinationState") && !(((object)e.Get("DestinationState")).ToString().IndexOf(data.DestinationStateCode, StringComparison.InvariantCultureIgnoreCase) < 0); });

      // The page may be removed only when confirmed and no employee still refers to the state.
      if (success && !empDestinationStateSet)
      {
        return true;
      }
      
      // Otherwise the box is ticked again. The flag makes Vm_StateFilingsCheckChanged ignore that
      // change, and finally releases the flag even if the setter throws.
      try
      {
        UiState.SetManuallyChangingStateFilingCheck(true);
        data.IsChecked = true;
      }
      finally
      {
        UiState.SetManuallyChangingStateFilingCheck(false);
      }

      return false;
    }

    #region IProcessStepUi Interface Implementation

    /// <summary>
    /// The document passed to Init; every validation and monthly-value helper reads
    /// m_acaDoc.Company.
    /// </summary>
    private AcaDoc m_acaDoc = null;
    /// <summary>
    /// True from the start of Init until UserControl_Loaded; while true, the validate helpers and
    /// several handlers return early.
    /// </summary>
    private bool m_isInitializing = false;
    /// <summary>
    /// True while the authoritative-transmittal NO handler clears data, so the aggregated-group and
    /// 4980H handlers do not open their own alerts in the middle.
    /// </summary>
    private bool m_isScrubbingAuthoritativeTransmittalInfo = false;

    /// <summary>
    /// Must run before the control is used: it sets the shared state, builds the company view
    /// model, disables the control while computing derived flags, and adds the Federal page.
    /// </summary>
    public void Init(AcaDoc acaDoc, PreparerWindow.ViewModel windowVm)
    {
      m_isInitializing = true;
      m_acaDoc = acaDoc;
      // Runs the WindowVm setter while the window's previous CompanyVm is still in place;
      // GetCompany reads that same CompanyVm on the next line.
      WindowVm = windowVm;
      
      AcaSupport.F1095C.Y2021.Company company = GetCompany();
      
      // A fresh CompanyVm replaces the window's one. EmployeeCount excludes only Deleted
      // employees, so Archived employees are counted.
      WindowVm.CompanyVm = new PreparerWindow.ViewModel.CompanyViewModel
      {
        Company = company,
        ValidationErrors = company.PropertyValidationErrors,
        EmployeeCount = acaDoc.Company.Employees.Count(e => e.AcdStatus != AcdStatus.Deleted),
      };

      WindowVm.IsSideBarCollapsed = true;
      WindowVm.IsCoveredIndividualsEditingAvailable = false;

      Vm.IsCompanyContactEditable = true;
      DataContext = this;

      // Disabled while building; validate4980H returns early while IsEnabled is false.
      IsEnabled = false;

      // A foreign address is any non-empty country code other than "US" or "USA". For example "MX"
      // counts, while null, "" and "US" do not.
      company.HasForeignAddresses = company.Employees.Any(e => { string cc = AsEmployee(e).CountryCode; return cc != null && cc != "" && cc != "US" && cc != "USA"; });
      Vm.DoForeignAddressesExist = company.Employees.Any(e => { string cc = AsEmployee(e).CountryCode; return cc != "USA" && cc != "US" && cc != "" && cc != null; });

      // Set DoCoveredIndividualsExists
      Vm.DoCoveredIndividualsExist = company.Employees.Any(e => { return AsEmployee(e).IsEmployerSponsoredSelfInsured || e.CoveredIndividuals.Count > 0; });

      // Fills TotalNumberOfFormsFiled only when the stored answer is true; null counts as false.
      updateTotalNumberOfFormsField(company.AreAllEmployeesIncluded.GetValueOrDefault());
      // The page manager must be bound to the frame before any page is added; the Federal page
      // always goes first.
      WindowVm.StatePageManager.Init(fraStatePages);
      addStateAleMemberInfoPage("Federal");
      // The list shown starts with an empty entry so no code need be chosen.
      Vm.CompanySafeHarborCodes = createDropdownListWithEmptySelection(GlobalListManager.Instance.Lists["CompanySafeHarborCodes"]);

      IsEnabled = true;

      // When a dashboard window exists, its closing triggers a full revalidation of this step.
      if (DashboardWindow.Instance != null)
      {
        DashboardWindow.Instance.Closed += (sender, e) =>
        {
          this.Validate();
          DashboardWindow.Instance.Closed -= null;
        };
      }
    }

    /// <summary>
    /// Refreshes the employee count and total forms field for an already initialized control. It
    /// does nothing if CompanyVm or the document's employees are null.
    /// </summary>
    public void InitUpdate(AcaDoc acaDoc, PreparerWindow.ViewModel windowVm)
    {
      if (this.WindowVm?.CompanyVm != null)
      {
        if (acaDoc?.Company?.Employees != null)
        {
          updateEmployeeCount(acaDoc);
          updateAreAllEMployeesIncluded();
        }
      }
    }
    
    /// <summary>
    /// Adds one page. The Federal page is created only once and inserted at index 0. A state page
    /// reuses the company's existing info and page view model for that code, creating and
    /// registering each one if missing, so data entered earlier survives removing and re-adding the
    /// page.
    /// </summary>
    private void addStateAleMemberInfoPage(string stateCode, string stateName = null, string stateDisplayName = null)
    {
      bool federal = stateCode.Equals("Federal", StringComparison.InvariantCultureIgnoreCase);
      IStatePageUiNew newPage;
      Binding binding;
      
      if (federal)
      {
        if (WindowVm.StatePageManager.Pages.OfType<StatePageUiFederal>().Any())
        {
          return;
        }
        
        newPage = new StatePageUiFederal();
      }
      else
      {
        // Info lookup is case-insensitive on StateCode; a new info is added to the company so it
        // is saved and validated.
        AcaSupport.Prototypes.StateAleMemberInfo info = WindowVm.CompanyVm.Company.StateAleMemberInfos.FirstOrDefault(s => { return stateCode.Equals((string)s.Get("StateCode"), StringComparison.InvariantCultureIgnoreCase); });
        
        if (info == null)
        {
          info = new StateAleMemberInfo
          {
            StateCode = stateCode
          };
          
          WindowVm.CompanyVm.Company.StateAleMemberInfos.Add(info);
        }

        // The page view model is matched on the info's StateCode with exact comparison.
        StatePageUiViewModel vm = WindowVm.CompanyVm.StatePageUiViewModels.FirstOrDefault(s => { return ((StateAleMemberInfo)s.StateAleMemberInfo).StateCode == stateCode; });
        
        if (vm == null)
        {
          vm = new StatePageUiViewModel
          {
            StateAleMemberInfo = info,
            StateCode = stateCode,
            StateName = stateName,
            StateDisplayName = stateDisplayName,
            ValidationErrors = info.PropertyValidationErrors,
            IsEnabled = DecisionTreeToStateControlEnabledStatusHelpers.GetCanRemoveStatePage(stateCode)
          };
          
          WindowVm.CompanyVm.StatePageUiViewModels.Add(vm);
        }

        newPage = new StatePageUiBase(vm);
      }

      // The page is initialised first, then the state fields are overwritten. For the Federal page
      // the name and display name are null.
      newPage.Init(this.WindowVm);
      
      newPage.Vm.StateCode = stateCode;
      newPage.Vm.StateName = stateName;
      newPage.Vm.StateDisplayName = stateDisplayName;
      // Monthly edits on any page come back to MonthlyValueChangedHandler for syncing and
      // validation.
      newPage.MonthlyValueChanged += MonthlyValueChangedHandler;
      newPage.Vm.CompanySafeHarborCodes = Vm.CompanySafeHarborCodes;

      // A two-way binding ties Vm.CompanySafeHarborCodes to the new page's list. SetBinding
      // replaces any earlier binding on that property, so Vm follows the most recently added page.
      binding = new Binding
      {
        Path = new PropertyPath("CompanySafeHarborCodes", Array.Empty<object>()),
        Source = newPage.Vm,
        Mode = BindingMode.TwoWay
      };
      
      BindingOperations.SetBinding(Vm, ViewModel.CompanySafeHarborCodesProperty, binding);
      
      if (federal)
      {
        WindowVm.StatePageManager.InsertPage(0, (Page)newPage, 1, true);
      }
      else
      {
        // The third argument is 2 for DC and 3 for every other state; the Federal page uses 1.
        WindowVm.StatePageManager.AddPage((Page)newPage, stateCode.Equals("DC", StringComparison.InvariantCultureIgnoreCase) ? 2 : 3, true);
      }
      
      validateStateAleMemberInfos();
    }

    /// <summary>
    /// Removes a page when the helper allows it or the entity is new. Its info and view model are
    /// dropped from the company collections, and it is marked Deleted under change tracking unless
    /// already Archived. Its summary errors are cleared by EntityId. Revalidation runs whether or
    /// not anything was removed.
    /// </summary>
    private void removeStateAleMemberInfoPage(IStatePageUiNew page)
    {
      if (DecisionTreeToStateControlEnabledStatusHelpers.GetCanRemoveStatePage(page.Vm.StateCode) || page.Vm.Entity.AcdStatus == AcdStatus.New)
      {
        if (page.Vm.StateAleMemberInfo != null)
        {
          WindowVm.CompanyVm.Company.StateAleMemberInfos.Remove(page.Vm.StateAleMemberInfo);
        }

        if (page.Vm != null)
        {
          WindowVm.CompanyVm.StatePageUiViewModels.Remove(page.Vm);
        }

        if (Entity.IsChangeTrackingEnabled && page.Vm.Entity.AcdStatus != AcdStatus.Archived)
        {
          page.Vm.Entity.AcdStatus = AcdStatus.Deleted;
        }
        
        WindowVm.StatePageManager.RemovePage((Page)page);
        string key = page.Vm.Entity.EntityId;
        ValidationManager.Instance.RemoveEntitySummaryErrors(key);
      }

      validateStateAleMemberInfos();
    }

    public void Cleanup()
    {
    }

    public void Validate()
    {
      // Important: Keep the validations in the next three lines in this order because aleMemberInfo goes with safe harbor now as well.
      // otherwise it can be initialized with wrong data wrongly providing validation errors on initialization of company UI
      validateAleMembers();
      validateStateAleMemberInfos();
      validate4980H();
    }

    public UserControl Control
    {
      get { return this; }
    }

    #endregion IProcessStepUi Interface Implementation

    /// <summary>
    /// Opens the ALE members dialog.
    /// </summary>
    private void Button_Click(object sender, RoutedEventArgs e)
    {
      showAleMembers();
    }

    /// <summary>
    /// The dialog is modal, so validation runs after the user closes it, on whatever members it
    /// left.
    /// </summary>
    private void showAleMembers()
    {
      new OtherAleMembersWindow { Owner = PreparerWindow.Instance }.ShowDialog(m_acaDoc.Company);
      validateAleMembers();
    }

    /// <summary>
    /// Validates every ALE member and then the company data; it does nothing while initializing.
    /// </summary>
    private void validateAleMembers()
    {
      if (m_isInitializing)
        return;

      ValidationManager.Instance.ValidateAllAleMembers(m_acaDoc.Company);
      ValidationManager.Instance.ValidateCompanyData(m_acaDoc.Company);
    }

    /// <summary>
    /// With a code it validates that state's info, and without one every info, before revalidating
    /// the company. The single lookup uses exact equality. SingleOrDefault passes null when no info
    /// matches, and throws when two infos share the code.
    /// </summary>
    private void validateStateAleMemberInfos(string stateCode = null)
    {
      if (m_isInitializing)
        return;

      if (!string.IsNullOrEmpty(stateCode))
        ValidationManager.Instance.ValidateStateAleMemberInfoData(m_acaDoc.Company,
          m_acaDoc.Company.StateAleMemberInfos.SingleOrDefault(
            s => ((object) s.Get("StateCode")).Equals((object) stateCode)));
      else
      {
        foreach (AcaSupport.Prototypes.StateAleMemberInfo info in m_acaDoc.Company.StateAleMemberInfos)
          ValidationManager.Instance.ValidateStateAleMemberInfoData(m_acaDoc.Company, info);
      }

      ValidationManager.Instance.ValidateCompanyData(m_acaDoc.Company);
    }

    
    /// <summary>
    /// Moves focus to the control for an error. An empty property name refers to the ALE members,
    /// so their dialog opens instead.
    /// </summary>
    public void SetFocus(EntityValidationError error)
    {
      if (error.PropertyName == "")
      {
        showAleMembers();
        return;
      }

      // Searches all visual children for the first element whose Tag names the property.
      FrameworkElement element = FindVisualChild.GetAllChildren(this)
        .OfType<FrameworkElement>()
        .Where(c =>
        {
          object t = c.Tag;

          if (t == null)
          {
            return false;
          }
          
          // A Tag holds entries separated by ";", each "KIND|Name"; only PROP entries are
          // compared.
          string[] itags = t.ToString().Split(";".ToCharArray());
          
          foreach (string tag in itags)
          {
            string[] tags = tag.Split("|".ToCharArray());
            
            if (tags.Length == 0)
            {
              return false;
            }

            if (tags[0] == "PROP")
            {
              // A name containing "State" also matches on the text before it, so a tag PROP|XState
              // matches an error named X. Otherwise the whole name must equal the error's property
              // name.
              if (tags[1].Contains("State") && tags[1].Split(new[] {"State"}, StringSplitOptions.None)[0] == error.PropertyName)
              {
                return true;
              }

              if (tags[1] == error.PropertyName)
              {
                return true;
              }
            }
          }

          return false;
        })
        .FirstOrDefault();

      if (element != null)
      {
        element.Focus();
        
        // Compared against the whole Tag string; the state-filing combo is opened so the list is
        // visible.
        if (element.Tag.Equals("PROP|DoStateReportingCombo"))
        {
          ((CheckableListComboBox)element).IsDropDownOpen = true;
        }
      }
    }

    public void SetStep(ProcessStep step)
    {
    }

    #region Inline Event Handlers

    // Remove from ALE Members
    private void IsAggregatedAleGroupMemberCheckBoxNO_Checked(object sender, RoutedEventArgs e)
    {
      // Runs only when the NO box becomes checked; unchecking it is ignored.
      bool? checkValue = ((CheckBox)sender).IsChecked;
      if (checkValue.Value == true)
      {
        AcaSupport.Prototypes.Company ac = WindowVm.CompanyVm.Company;
        
        // Asks only when there are ALE members or monthly aggregated-group checks, and not while
        // the authoritative-transmittal data is being cleared.
        if ((ac.AleMembers.Count > 0 || this.isAnyMonthlyChecked("AggregatedGroup")) && !m_isScrubbingAuthoritativeTransmittalInfo)
        {
          AggregatedGroupRejectionAlertWindow aChangeWindow = new AggregatedGroupRejectionAlertWindow { Owner = PreparerWindow.Instance };

          if (aChangeWindow.ShowDialog().Value)
          {
            // OK removes all members and clears the 13 monthly AggregatedGroup checks.
            ac.AleMembers.Clear();

            clearAllMonthlyCheckboxes("AggregatedGroup");
            validateAleMembers();
          }
          else
          {
            // Cancel stores true again, which undoes the NO answer.
            ac.Set("IsAggregatedAleGroupMember", true);
          }
        }

        validateCompanyData();
      }
    }

    /// <summary>
    /// Revalidates only the company record; it does nothing while initializing.
    /// </summary>
    private void validateCompanyData()
    {
      if (m_isInitializing)
        return;

      ValidationManager.Instance.ValidateCompanyData(m_acaDoc.Company);
    }

    /// <summary>
    /// Sets the count only when all employees are included. Deleted and Archived employees are
    /// excluded: 10 employees with 1 deleted and 2 archived give "7". A false input leaves the
    /// field as it is.
    /// </summary>
    private void updateTotalNumberOfFormsField(bool allEmpsIncluded)
    {
      if (allEmpsIncluded)
      {
        GetCompany().TotalNumberOfFormsFiled = (WindowVm.CompanyVm.Company.Employees.Count - WindowVm.CompanyVm.Company.Employees.Count(e => e.AcdStatus == AcdStatus.Deleted || e.AcdStatus == AcdStatus.Archived)).ToString();
      }
    }

    /// <summary>
    /// Sets all 13 flags, such as "AllYearAggregatedGroup" and "JanAggregatedGroup", to false.
    /// </summary>
    private void clearAllMonthlyCheckboxes(string valueName)
    {
      monthValuePrefixes.ForEach(p => m_acaDoc.Company.Set(p + valueName, false));
    }

    /// <summary>
    /// Writes the same value to all 13 monthly properties, such as "JanSafeHarbor".
    /// </summary>
    private void clearAllMonthlyValues(string valueName, object newValue)
    {
      monthValuePrefixes.ForEach(p => m_acaDoc.Company.Set(p + valueName, newValue));
    }

    /// <summary>
    /// The prefixes are an all-year field plus the twelve months, and they are combined with a
    /// value name to form property names.
    /// </summary>
    List<string> monthValuePrefixes = new List<string> { "AllYear", "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec" };
    /// <summary>
    /// True if any of the 13 monthly flags for the value name is set.
    /// </summary>
    private bool isAnyMonthlyChecked(string valueName)
    {
      return monthValuePrefixes.Any(p => m_acaDoc.Company.Get<bool>(p + valueName, true));
    }

    /// <summary>
    /// True if any of the 13 monthly strings for the value name is non-empty.
    /// </summary>
    private bool isAnyMonthlyNotBlank(string valueName)
    {
      return monthValuePrefixes.Any(p => !string.IsNullOrEmpty(m_acaDoc.Company.Get<string>(p + valueName, true)));
    }

    /// <summary>
    /// Validates only when the YES box becomes checked.
    /// </summary>
    private void IsAuthoritativeTransmittalCheckboxYES_Checked(object sender, RoutedEventArgs e)
    {
      bool? checkValue = ((CheckBox)sender).IsChecked;
      if (!checkValue.Value)
        return;

      Validate();
    }

    /// <summary>
    /// Answering No to authoritative transmittal clears every field that only applies to an
    /// authoritative one, after the user confirms. Nothing happens during initialization.
    /// </summary>
    private void IsAuthoritativeTransmittalCheckboxNO_Checked(object sender, RoutedEventArgs e)
    {
      if (this.m_isInitializing == true) return;

      bool? checkValue = ((CheckBox)sender).IsChecked;
      if (checkValue.Value == false)
      {
        Validate();
        return;
      }

      AcaSupport.F1095C.Y2021.Company company = GetCompany();
      bool statesExistedWithChecks = WindowVm.StatePageManager.Pages.OfType<IStatePageUiNew>().Any((IStatePageUiNew p) => { return p.Vm.HasChanged; });
      bool anyEmpsHaveRelevantPropertiesSet = company.Employees.Any(emp => { return emp.Has("DestinationState") && !string.IsNullOrEmpty(((object)emp.Get("DestinationState")).ToString()); });
      bool anyStateForFilingSelected = WindowVm.StateFilings.Any(sf => { return !sf.IsCheckScope && sf.IsChecked.GetValueOrDefault(); });
      // State data counts only when a real state is ticked and pages or employees hold values for
      // it.
      bool somethingWasSetThatShouldn = anyStateForFilingSelected && (statesExistedWithChecks || anyEmpsHaveRelevantPropertiesSet);

      // Any filled company field, monthly value or state data leads to the confirmation; with
      // none, only the state answer is reset.
      if (company.TotalNumberOfFormsFiled != "" ||
          company.IsAggregatedAleGroupMember != null || company.AleMembers.Count > 0 ||
          company.AreAllEmployeesIncluded != null ||
          company.HasCoeQualifyingOfferMethod || company.HasCoeQualifyingOfferMethodTransitionRelief ||
          company.HasCoeSection4980HTransitionRelief || company.HasCoe98PctOfferMethod ||
          isAnyMonthlyChecked("MinCovOffer") || isAnyMonthlyNotBlank("FullTimeEmpCount") ||
          isAnyMonthlyNotBlank("TotalEmpCount") || isAnyMonthlyChecked("AggregatedGroup") ||
          isAnyMonthlyNotBlank("SafeHarbor") || somethingWasSetThatShouldn)
      {
        AuthoritativeTransmittalRejectionAlertWindow aChangeWindow = new AuthoritativeTransmittalRejectionAlertWindow { Owner = PreparerWindow.Instance };

        if (aChangeWindow.ShowDialog().Value)
        {
          // Set before clearing so the aggregated-group and 4980H handlers fired by these changes
          // skip their alerts.
          m_isScrubbingAuthoritativeTransmittalInfo = true;

          company.AleMembers.Clear();
          company.TotalNumberOfFormsFiled = "";
          company.IsAggregatedAleGroupMember = null;
          company.AreAllEmployeesIncluded = null;
          company.HasCoeQualifyingOfferMethod = false;
          company.HasCoeQualifyingOfferMethodTransitionRelief = false;
          company.HasCoeSection4980HTransitionRelief = false;
          company.HasCoe98PctOfferMethod = false;

          clearAllMonthlyCheckboxes("AggregatedGroup");
          clearAllMonthlyCheckboxes("MinCovOffer");

          // The counts are cleared to null, while safe harbor codes are cleared to "", matching
          // the empty entry in the dropdown.
          clearAllMonthlyValues("FullTimeEmpCount", null);
          clearAllMonthlyValues("TotalEmpCount", null);
          clearAllMonthlyValues("SafeHarbor", "");

          try
          {
            // With the flag set, the DoStateReporting change below reaches
            // handleStateReportingChanged, which treats its alert as already answered OK.
            UiState.SetManuallyChangingStateRejectionAlert(true);

            if (anyStateForFilingSelected && (statesExistedWithChecks || anyEmpsHaveRelevantPropertiesSet))
            {
              // State values are cleared only when a real state is ticked and has data. Employee
              // destinations are kept because the argument defaults to false.
              clearAllMonthlyStateValues();
            }
            
            Vm.DoStateReporting = null;
            company.DoStateReporting = Vm.DoStateReporting;
            validateStateAleMemberInfos();
          }
          finally
          {
            UiState.SetManuallyChangingStateRejectionAlert(false);
          }
          
          validateCompanyData();
          m_isScrubbingAuthoritativeTransmittalInfo = false;
        }
        else
        {
          // Cancel stores true again, which undoes the No answer.
          company.IsAuthoritativeTransmittal = true;
        }
      }
      else
      {
        // Nothing needed clearing, but the state answer is still reset to unanswered.
        Vm.DoStateReporting = null;
        company.DoStateReporting = Vm.DoStateReporting;
        validateStateAleMemberInfos();
      }

      Validate();
    }

    /// <summary>
    /// Loaded ends initialization, so validation runs for every change after this point.
    /// </summary>
    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
      HelpIntegration.HookUiHelp(this, true);

      m_isInitializing = false;
    }

    /// <summary>
    /// Copies the items into a new collection that begins with "".
    /// </summary>
    private ObservableCollection<string> createDropdownListWithEmptySelection(ObservableCollection<string> items)
    {
      // add "" for dropdownlist - NOT required
      List<string> list = new List<string> { "" };
      list.AddRange(items);
      return new ObservableCollection<string>(list);
    }

    /// <summary>
    /// Checks the 4980H safe harbor rule first, then revalidates the company.
    /// </summary>
    private void Section4980HCheckbox_Checked(object sender, RoutedEventArgs e)
    {
      validate4980H();
      validateCompanyData();
    }

    /// <summary>
    /// Used to handle when "Is safe harbor val 9 used" check box is unchecked and SafeHarbor code has values that need removed.
    /// </summary>
    private void validate4980H()
    {
      // Skipped during initialization and while Init has the control disabled.
      if (m_isInitializing) return;

      if (!this.IsEnabled) return;

      AcaSupport.F1095C.Y2021.Company newCompany = GetCompany();

      // Monthly safe harbor codes without 4980H transition relief prompt the user, except while
      // authoritative-transmittal data is being cleared.
      if (!newCompany.HasCoeSection4980HTransitionRelief && this.isAnyMonthlyNotBlank("SafeHarbor"))
      {
        if (!this.m_isScrubbingAuthoritativeTransmittalInfo)
        {
          Section4980HTransitionalReliefRejectionAlertWindow aChangeWindow = new Section4980HTransitionalReliefRejectionAlertWindow { Owner = PreparerWindow.Instance };
          if (aChangeWindow.ShowDialog().Value)
          {
            // OK blanks all 13 codes. The following Validate calls validate4980H again, which then
            // finds no codes and does nothing.
            clearAllMonthlyValues("SafeHarbor", "");
            Validate();
          }
          else
          {
            // Cancel ticks the relief again, which undoes the change.
            newCompany.HasCoeSection4980HTransitionRelief = true;
          }
        }
      }
    }

    private void DefaultCheckedHandler(object sender, RoutedEventArgs e)
    {
      validateCompanyData();
    }

    private void DefaultLostFocusHandler(object sender, RoutedEventArgs e)
    {
      validateCompanyData();
    }
    
    /// <summary>
    /// Federal edits run the company's syncretize handlers; a state edit runs them only on infos
    /// whose VisualId equals the code. Then that state's info and the company are revalidated.
    /// </summary>
    private void MonthlyValueChangedHandler(bool isFederal, string stateCode)
    {
      if (isFederal)
      {
        EntityDefManager.Instance.RunSyncretizeHandlers(m_acaDoc.Company);
      }
      else
      {
        foreach (AcaSupport.Prototypes.StateAleMemberInfo info in m_acaDoc.Company.StateAleMemberInfos)
        {
          if (info.VisualId.Equals(stateCode))
          {
            EntityDefManager.Instance.RunSyncretizeHandlers(info);
          }
        }
      }

      validateStateAleMemberInfos(stateCode);
      validateCompanyData();
    }
    
    /// <summary>
    /// Answering No to self-insured employer removes all covered-individual data after the user
    /// confirms. Unchecking only revalidates.
    /// </summary>
    private void IsSelfInsuredEmployerNO_Checked(object sender, RoutedEventArgs e)
    {
      bool? checkValue = ((CheckBox)sender).IsChecked;
      if (checkValue.Value == false)
      {
        Validate();
        return;
      }

      AcaSupport.F1095C.Y2021.Company ac = GetCompany();
      
      // The user is asked only if some employee has covered individuals or is flagged
      // self-insured.
      if (ac.Employees
          .Any(emp => 
          { 
            AcaSupport.F1095C.Y2021.Employee f = AsEmployee(emp); return f.CoveredIndividuals.Any() || f.IsEmployerSponsoredSelfInsured; 
          }))
      {
        CoveredIndividualRejectionAlertWindow1 aChangeWindow = new CoveredIndividualRejectionAlertWindow1 { Owner = PreparerWindow.Instance };

        if (aChangeWindow.ShowDialog().Value)
        {
          foreach (AcaSupport.F1095C.Y2021.Employee emp in ac.Employees)
          {
            emp.IsEmployerSponsoredSelfInsured = false;

            // With change tracking on, covered individuals are marked Deleted and stay in the
            // list; otherwise they are removed.
            if (Entity.IsChangeTrackingEnabled)
            {
              foreach (AcaSupport.Prototypes.CoveredIndividual ci in emp.CoveredIndividuals)
                ci.AcdStatus = AcdStatus.Deleted;
            }
            else
              emp.CoveredIndividuals.Clear();
          }

          validateCompanyData();
        }
        else
        {
          // Cancel stores true again, which undoes the No answer.
          ac.IsSelfInsuredEmployer = true;
        }
      }

      Validate();
    }

    /// <summary>
    /// Skipped during initialization, when the stored answer is left as loaded.
    /// </summary>
    private void AreAllEmployeesIncluded_CheckChanged(object sender, RoutedEventArgs e)
    {
      if (m_isInitializing)
        return;

      updateAreAllEMployeesIncluded();
    }
    
    /// <summary>
    /// Reads the YES checkbox directly: unchecked or null clears the total; checked recomputes it.
    /// </summary>
    private void updateAreAllEMployeesIncluded()
    {
      if (!chkAreAllEmployeesIncludedYES.IsChecked.GetValueOrDefault())
      {
        this.GetCompany().TotalNumberOfFormsFiled = "";
      }
      else
      {
        updateTotalNumberOfFormsField(chkAreAllEmployeesIncludedYES.IsChecked.GetValueOrDefault());
      }

      validateCompanyData();
    }

    /// <summary>
    /// Counts employees that are not Deleted, as Init does.
    /// </summary>
    private void updateEmployeeCount(AcaDoc acaDoc)
    {
      // Set Employee count display
      WindowVm.CompanyVm.EmployeeCount = acaDoc.Company.Employees.Count(e => e.AcdStatus != AcdStatus.Deleted);
      // UpdateTarget pushes the new count into the text box through its binding; it does nothing
      // if the box has no Text binding.
      txtEmployeeCount.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty)?.UpdateTarget();
    }

    #endregion Inline Event Handlers

    /// <summary>
    /// The navigation bar buttons move through the state pages by forwarding to the page manager.
    /// </summary>
    private void NavBar_NavigateToFirstEntity(object sender, RoutedEventArgs e)
    {
      WindowVm.StatePageManager.FirstPage();
    }

    private void NavBar_NavigateToPreviousEntity(object sender, RoutedEventArgs e)
    {
      WindowVm.StatePageManager.PreviousPage();
    }

    private void NavBar_NavigateToNextEntity(object sender, RoutedEventArgs e)
    {
      WindowVm.StatePageManager.NextPage();
    }

    private void NavBar_NavigateToLastEntity(object sender, RoutedEventArgs e)
    {
      WindowVm.StatePageManager.LastPage();
    }

    /// <summary>
    /// Per-item IsEnabled bindings are refreshed whenever the list is replaced or the dropdown
    /// opens.
    /// </summary>
    private void ClcbStateFilings_ItemsSourceChanged(DependencyPropertyChangedEventArgs __)
    {
      CheckableListComboBoxHelpers.UpdateClcbItemsIsEnabledBindings(clcbStateFilings);
    }

    private void ClcbStateFilings_DropDownOpened(object sender, EventArgs e)
    {
      CheckableListComboBoxHelpers.UpdateClcbItemsIsEnabledBindings(clcbStateFilings);
    }

    /// <summary>
    /// Holds the values the XAML binds to. DoStateReporting is a nullable three-way answer; null
    /// means unanswered.
    /// </summary>
    public class ViewModel : DependencyObject
    {
      public static DependencyProperty IsCompanyContactEditableProperty =
        DependencyProperty.Register("IsCompanyContactEditable", typeof (bool), typeof (ViewModel), null, null);

      public static readonly DependencyProperty CompanySafeHarborCodesProperty =
        DependencyProperty.Register("CompanySafeHarborCodes", typeof (ObservableCollection<string>), typeof (ViewModel));

      public static readonly DependencyProperty DoForeignAddressesExistProperty =
        DependencyProperty.Register("DoForeignAddressesExist", typeof (bool), typeof (ViewModel));

      public static readonly DependencyProperty DoCoveredIndividualsExistProperty =
        DependencyProperty.Register("DoCoveredIndividualsExist", typeof (bool), typeof (ViewModel));

      /// <summary>
      /// On every change, the callback raises the DoStateReportingChanged event with old and new
      /// values. It then stores the value on the entity of the main window's company view model,
      /// reached through PreparerWindow.Instance.
      /// </summary>
      public static DependencyProperty DoStateReportingProperty =
        DependencyProperty.Register("DoStateReporting", typeof (bool?), typeof (ViewModel), new PropertyMetadata((s, e) =>
        {
          ViewModel vm = s as ViewModel;

          if (vm != null)
          {
            vm.DoStateReportingChanged?.Invoke(s, new RoutedPropertyChangedEventArgs<bool?>((bool?)e.OldValue, (bool?)e.NewValue));
            PreparerWindow.Instance.Vm.CompanyVm.Entity.Set("DoStateReporting", vm.DoStateReporting);
          }
        }));

      /// <summary>
      /// Registered routed event; the property callback raises the plain event declared next.
      /// </summary>
      public static readonly RoutedEvent DoStateReportingChangedEvent =
        EventManager.RegisterRoutedEvent("DoStateReportingChanged", RoutingStrategy.Bubble, typeof (RoutedEventHandler), typeof (ViewModel));

      public event RoutedPropertyChangedEventHandler<bool?> DoStateReportingChanged;

      public bool IsCompanyContactEditable
      {
        get { return (bool)GetValue(IsCompanyContactEditableProperty); }
        set { SetValue(IsCompanyContactEditableProperty, value); }
      }

      public ObservableCollection<string> CompanySafeHarborCodes
      {
        get { return (ObservableCollection<string>)GetValue(CompanySafeHarborCodesProperty); }
        set { SetValue(CompanySafeHarborCodesProperty, value); }
      }

      public bool DoForeignAddressesExist
      {
        get { return (bool)GetValue(DoForeignAddressesExistProperty); }
        set { SetValue(DoForeignAddressesExistProperty, value); }
      }

      public bool DoCoveredIndividualsExist
      {
        get { return (bool)GetValue(DoCoveredIndividualsExistProperty); }
        set { SetValue(DoCoveredIndividualsExistProperty, value); }
      }

      public bool? DoStateReporting
      {
        get { return (bool?)GetValue(DoStateReportingProperty); }
        set { SetValue(DoStateReportingProperty, value); }
      }
    }

    /// <summary>
    /// Holds the two re-entrancy flags behind a lock; ID is a new GUID for each instance.
    /// </summary>
    internal class UiStates
    {
      readonly object locker = new object();
      public bool ManuallyChangingStateFilingCheck { get; set; }
      public bool ManuallyChangingStateRejectionAlert { get; set; }

      public String ID { get; } = Guid.NewGuid().ToString();

      internal bool GetManuallyChangingStateFilingCheck()
      {
        lock (locker)
        {
          return ManuallyChangingStateFilingCheck;
        }
      }

      internal void SetManuallyChangingStateFilingCheck(bool newValue)
      {
        lock (locker)
        {
          ManuallyChangingStateFilingCheck = newValue;
        }
      }

      internal bool GetManuallyChangingStateRejectionAlert()
      {
        lock (locker)
        {
          return ManuallyChangingStateRejectionAlert;
        }
      }

      internal void SetManuallyChangingStateRejectionAlert(bool newValue)
      {
        lock (locker)
        {
          ManuallyChangingStateRejectionAlert = newValue;
        }
      }
    }
  }
}
