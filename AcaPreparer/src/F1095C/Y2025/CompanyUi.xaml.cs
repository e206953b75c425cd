/*
 * Runs the company step of the 2025 1095-C preparer: it binds the company's fields, keeps the
 * state filing pages in line with the checked state filings, and runs company, ALE member and
 * state validation through ValidationManager. Init assigns WindowVm, which hooks the state events
 * and pre-checks state filings; it then builds CompanyVm and adds the federal page, and the Loaded
 * event ends the initialization phase so validation starts running. When an answer conflicts with
 * data already entered, a handler shows a rejection alert. OK clears the conflicting data, and
 * Cancel puts the previous answer back. UiState flags and
 * m_isScrubbingAuthoritativeTransmittalInfo mark changes made by the code itself, so nested
 * handlers skip their own dialogs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using AcaSupport;
using AcaSupport.Prototypes;
using AcaPreparer.F1095C.Y2015;
using AcaPreparer.F1095C.Y2023;
using Prototypes = AcaSupport.Prototypes;
using Company = AcaSupport.F1095C.Y2025.Company;
using Employee = AcaSupport.F1095C.Y2025.Employee;
using StateAleMemberInfo = AcaSupport.F1095C.Y2025.StateAleMemberInfo;
using CoveredIndividual = AcaSupport.F1095C.Y2025.CoveredIndividual;

namespace AcaPreparer.F1095C.Y2025
{
    /// <summary>
    /// Interaction logic for CompanyUi.xaml
    /// </summary>
    public partial class CompanyUi : UserControl, IProcessStepUiNew
    {
        /// <summary>
        /// Backing field for WindowVm; assign it through the property so the state events get
        /// hooked.
        /// </summary>
        private PreparerWindow.ViewModel windowVm;
        private AcaDoc m_acaDoc;
        /// <summary>
        /// True from Init until UserControl_Loaded; while set, the validate methods and some
        /// checkbox handlers return early, so bindings that fire during setup raise no validation
        /// or dialogs.
        /// </summary>
        private bool m_isInitializing;
        /// <summary>
        /// Set while the authoritative-transmittal NO handler clears company fields, so the
        /// aggregated group and 4980H checks triggered by those changes don't show their own alert
        /// dialogs.
        /// </summary>
        private bool m_isScrubbingAuthoritativeTransmittalInfo;
        /// <summary>
        /// Thirteen prefixes joined to a value name to form company property names, e.g. "Jan" +
        /// "SafeHarbor" gives "JanSafeHarbor"; the clear and check helpers below walk all of them.
        /// </summary>
        List<string> monthValuePrefixes = new List<string> { "AllYear", "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec" };


        /// <summary>
        /// Direct cast to the 2025 Company type, so a company object of another type throws
        /// InvalidCastException here.
        /// </summary>
        private Company GetCompany() => (Company)WindowVm.CompanyVm.Company;
        /// <summary>
        /// Direct casts from the shared prototype types to the 2025 types; they throw
        /// InvalidCastException on any other runtime type.
        /// </summary>
        private Employee AsEmployee(Prototypes.Employee employee) => (Employee)employee;
        private CoveredIndividual AsCoveredIndividual(Prototypes.CoveredIndividual coveredIndividual) => (CoveredIndividual)coveredIndividual;

        #region Ui Variables
        /// <summary>
        /// The control's own view model, created in the constructor and used by the XAML through
        /// DataContext = this.
        /// </summary>
        public CompanyUi.ViewModel Vm
        {
            get { return (CompanyUi.ViewModel)GetValue(VmProperty); }
            set { SetValue(VmProperty, value); }
        }

        public static readonly DependencyProperty VmProperty = DependencyProperty.Register(
            nameof(Vm), typeof(CompanyUi.ViewModel), typeof(CompanyUi));

        /// <summary>
        /// UI-only state for this control: dropdown contents, visibility flags and the state
        /// reporting answer.
        /// </summary>
        public class ViewModel : DependencyObject
        {
            public static readonly DependencyProperty CompanySafeHarborCodesProperty =
                DependencyProperty.Register(nameof(CompanySafeHarborCodes), typeof(ObservableCollection<string>), typeof(ViewModel));

            /// <summary>
            /// Set to true in Init so the company contact fields can be edited.
            /// </summary>
            public static DependencyProperty IsCompanyContactEditableProperty = DependencyProperty.Register(
                nameof(IsCompanyContactEditable),
                typeof(bool), typeof(ViewModel), null, null);

            public bool IsCompanyContactEditable
            {
                get { return (bool)GetValue(IsCompanyContactEditableProperty); }
                set { SetValue(IsCompanyContactEditableProperty, value); }
            }

            /// <summary>list of company safe harbor codes for dropdown</summary>
            public ObservableCollection<string> CompanySafeHarborCodes
            {
                get { return (ObservableCollection<string>)GetValue(CompanySafeHarborCodesProperty); }
                set { SetValue(CompanySafeHarborCodesProperty, value); }
            }

            public static readonly DependencyProperty DoForeignAddressesExistProperty = DependencyProperty.Register(
                nameof(DoForeignAddressesExist), typeof(bool), typeof(ViewModel));

            public bool DoForeignAddressesExist
            {
                get { return (bool)GetValue(DoForeignAddressesExistProperty); }
                set { SetValue(DoForeignAddressesExistProperty, value); }
            }

            public static readonly DependencyProperty DoCoveredIndividualsExistProperty = DependencyProperty.Register(
                nameof(DoCoveredIndividualsExist), typeof(bool), typeof(ViewModel));

            public bool DoCoveredIndividualsExist
            {
                get { return (bool)GetValue(DoCoveredIndividualsExistProperty); }
                set { SetValue(DoCoveredIndividualsExistProperty, value); }
            }

            /// <summary>
            /// The change callback first raises DoStateReportingChanged and then writes the new
            /// value into the window's company entity. Any assignment therefore reaches the handler
            /// and the entity, including assignments made by this control's own code.
            /// </summary>
            public static DependencyProperty DoStateReportingProperty = DependencyProperty.Register(
                nameof(DoStateReporting),
                typeof(bool?), typeof(ViewModel), new PropertyMetadata((s, e) =>
                {
                    var vm = s as ViewModel;
                    if (vm != null)
                    {
                        vm.DoStateReportingChanged?.Invoke(s, new RoutedPropertyChangedEventArgs<bool?>((bool?)e.OldValue, (bool?)e.NewValue));
                        PreparerWindow.Instance.Vm.CompanyVm.Entity.Set(nameof(DoStateReporting), vm.DoStateReporting);
                    }
                }));

            /// <summary>
            /// Nullable: null means unanswered. The authoritative-transmittal NO path resets it to
            /// null.
            /// </summary>
            public bool? DoStateReporting
            {
                get => (bool?)GetValue(DoStateReportingProperty);
                set => SetValue(DoStateReportingProperty, value);
            }

            public static readonly RoutedEvent DoStateReportingChangedEvent = EventManager.RegisterRoutedEvent(
                nameof(DoStateReportingChanged),
                RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(ViewModel));

            /// <summary>
            /// Plain CLR event raised from the DoStateReporting callback; CompanyUi subscribes to
            /// it in the WindowVm setter.
            /// </summary>
            public event RoutedPropertyChangedEventHandler<bool?> DoStateReportingChanged;
        }

        /// <summary>
        /// Flags that mark changes made by the code itself, so the change handlers can tell them
        /// apart from user edits.
        /// </summary>
        internal UiStates UiState { get; set; } = new UiStates();
        internal class UiStates
        {
            public String ID { get; } = System.Guid.NewGuid().ToString();

            /// <summary>
            /// True while getCanRemoveIndividualStateValue re-checks a filing.
            /// Vm_StateFilingsCheckChanged returns at once in that case, so the re-check doesn't
            /// start another round of adding or removing pages.
            /// </summary>
            public bool ManuallyChangingStateFilingCheck { get; set; }
            internal bool GetManuallyChangingStateFilingCheck()
            {
                lock(locker)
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

            /// <summary>
            /// True while a bulk state-reporting prompt or scrub runs.
            /// getCanRemoveIndividualStateValue then skips its per-state dialog, and
            /// handleStateReportingChanged treats its own prompt as accepted.
            /// </summary>
            public bool ManuallyChangingStateRejectionAlert { get; set; }
            internal bool GetManuallyChangingStateRejectionAlert()
            {
                lock(locker)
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

            /// <summary>
            /// Guards the two flags through the Get/Set methods; the public auto-property setters
            /// don't take this lock.
            /// </summary>
            readonly object locker = new object();
        }
        #endregion

        public CompanyUi()
        {
            InitializeComponent();

            // Created before Init so XAML bindings have a target; window data arrives later in
            // Init.
            Vm = new ViewModel();
        }

        #region VM Events / Helpers

        public PreparerWindow.ViewModel WindowVm
        {
            get { return windowVm; }
            // Reads the CompanyVm already on the incoming window view model; Init replaces
            // CompanyVm only after this assignment.
            set
            {
                windowVm = value;

                // A company that already has state ALE member infos answers state reporting with
                // Yes. On the first assignment the handler isn't subscribed yet, so this doesn't
                // run handleStateReportingChanged.
                if(((Company)WindowVm.CompanyVm.Entity).StateAleMemberInfos.Count > 0)
                {
                    Vm.DoStateReporting = ((Company)WindowVm.CompanyVm.Entity).StateAleMemberInfos.Count > 0;
                    WindowVm.CompanyVm.Entity.Set(nameof(Vm.DoStateReporting), Vm.DoStateReporting);
                }
                // Removing before adding leaves exactly one subscription when WindowVm is assigned
                // more than once; the same holds for the window event below.
                Vm.DoStateReportingChanged -= Vm_DoStateReportingChanged;
                Vm.DoStateReportingChanged += Vm_DoStateReportingChanged;

                WindowVm.StateFilingsCheckChanged -= Vm_StateFilingsCheckChanged;
                WindowVm.StateFilingsCheckChanged += Vm_StateFilingsCheckChanged;
                verifyStateFilingChecks();
            }
        }

        /// <summary>
        /// Checks each unchecked, non-scope filing whose code appears in a StateAleMemberInfo
        /// StateCode, or else in an employee's DestinationState. The match is a case-insensitive
        /// substring test, so an employee with "CA, NJ" checks both CA and NJ.
        /// </summary>
        private void verifyStateFilingChecks()
        {
            foreach(var sf in WindowVm.StateFilings)
            {
                if(!sf.IsCheckScope)
                {
                    if(sf.IsChecked != true)
                    {
                        if(((Company)WindowVm.CompanyVm.Entity).StateAleMemberInfos.Any(r => r.Get("StateCode").ToString().IndexOf(sf.DestinationStateCode, StringComparison.InvariantCultureIgnoreCase) >= 0))
                        {
                            sf.IsChecked = true;
                            // Already checked from the member infos, so the employee test below is
                            // skipped for this filing.
                            continue;
                        }
                    }
                }
                if(!sf.IsCheckScope)
                {
                    if(sf.IsChecked != true)
                    {
                        if(((Company)WindowVm.CompanyVm.Entity).Employees.Any(e => e.Has("DestinationState") && e.Get("DestinationState").ToString().IndexOf(sf.DestinationStateCode, StringComparison.InvariantCultureIgnoreCase) >= 0))
                        {
                            sf.IsChecked = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reconciles pages against every filing, not only the one that changed. It adds a page for
        /// each checked filing that has none, and removes the page of each unchecked filing when
        /// getCanRemoveIndividualStateValue agrees.
        /// </summary>
        void Vm_StateFilingsCheckChanged(object sender, RoutedPropertyChangedEventArgs<bool?> e)
        {
            // Skips the run while the code itself is re-checking a filing; otherwise that re-check
            // would come back into this method.
            if (UiState.GetManuallyChangingStateFilingCheck())
            {
                return;
            }
            foreach (var sfiling in WindowVm.StateFilings)
            {
                // Finds the page by an exact, case-sensitive comparison of StateCode with the
                // filing code.
                var existingPage = WindowVm.StatePageManager.Pages.FirstOrDefault(p => ((IStatePageUiNew)p).Vm.StateCode == sfiling.DestinationStateCode) as IStatePageUiNew;
                if (sfiling.IsChecked == true)
                {
                    if (existingPage == null)
                    {
                        addStateAleMemberInfoPage(sfiling.DestinationStateCode, sfiling.DestinationStateName, sfiling.DestinationStateDisplayName);
                    }
                }
                if (sfiling.IsChecked != true)
                {
                    if (existingPage != null && getCanRemoveIndividualStateValue(sfiling, existingPage))
                    {
                        removeStateAleMemberInfoPage(existingPage);
                    }
                }
            }
        }

        private void Vm_DoStateReportingChanged(object sender, RoutedPropertyChangedEventArgs<bool?> e)
        {
            handleStateReportingChanged(e.NewValue);
        }

        /// <summary>
        /// Runs when the state reporting answer changes. An answer other than Yes clears state data
        /// if the decision-tree helper allows it, after a confirmation when data exists; otherwise
        /// the answer is forced back to Yes. Example: No is chosen, NJ is checked and one employee
        /// lists NJ; Cancel leaves clearStates false, so DoStateReporting returns to true.
        /// </summary>
        private void handleStateReportingChanged(bool? newValue)
        {
            var clearStates = newValue != true && DecisionTreeToStateControlEnabledStatusHelpers.GetCanEnableStateControl();
            // Counts a state page as holding data when its view model reports HasChanged.
            var pageValsExist = WindowVm.StatePageManager.Pages.OfType<IStatePageUiNew>().Any(p => p.Vm.HasChanged);
            var destStatesExist = ((Company)WindowVm.CompanyVm.Entity).Employees.Any(e => e.Has("DestinationState") && !string.IsNullOrEmpty(e.Get("DestinationState").ToString()));
            try
            {
                // The prompt appears only once the control is loaded, and only when a non-scope
                // filing is checked and a state page has changes or some employee has a
                // Destination State.
                if (newValue != true && WindowVm.StateFilings.Any(sf => !sf.IsCheckScope && sf.IsChecked == true) && (pageValsExist || destStatesExist) && this.IsLoaded)
                {
                    // When an outer caller has already set the rejection-alert flag, result is
                    // true without a dialog, so the clear goes ahead.
                    var saveValue = UiState.GetManuallyChangingStateRejectionAlert();
                    UiState.SetManuallyChangingStateRejectionAlert(true);
                    // With both conditions true, the message reads "State filing information
                    // exists and employees have Destination States set even though ... unless they
                    // are removed."
                    var result = saveValue || new StateFilingRejectionAlertWindow()
                    {
                        Owner = PreparerWindow.Instance,
                        MainMessageTextBlock = InlineParser.CreateTextBlockFromShortcuts(
                            (pageValsExist ? "State filing information exists " : "")
                            + (destStatesExist ? (pageValsExist ? "and e" : "E") + "mployees have Destination States set " : "")
                            + "even though you have selected <B>&quot;No&quot;</B> for the question <B>&quot;Are you required to submit a State ACA submission?&quot;</B> This will cause a State rejection unless " + (destStatesExist ? "they are" : "it is") + " removed."
                        ),
                        OkMessageTextBlock = InlineParser.CreateTextBlockFromShortcuts("» Select <BT>&quot;OK&quot;</BT> to <U>automatically</U> remove "
                            + (pageValsExist ? "<UB>all</UB> <B>Monthly ALE Member Information state pages</B>" : "")
                            + (destStatesExist ? (pageValsExist ? " and " : "") + "<UB>all</UB> <B>Destination State check mark(s)</B> on all employees" : "")
                            + "."
                        ),
                        CancelMessageTextBlock = InlineParser.CreateTextBlockFromShortcuts("» Select <BT>&quot;Cancel&quot;</BT> to <U>change</U> the answer to &quot;Yes&quot;.")
                    }.ShowDialog().Value;
                    // OK clears the state data and Cancel forces the answer back to Yes; without
                    // the prompt, clearStates keeps its helper-based value.
                    clearStates = result;
                }
                if(clearStates)
                {
                    clearAllMonthlyStateValues(destStatesExist);
                }
                else
                {
                    // Sets the answer to true. When it was No, the callback fires again with true,
                    // and that nested run only validates, because clearStates is false and the
                    // value no longer changes.
                    Vm.DoStateReporting = true;
                }
                validateStateAleMemberInfos();
            }
            finally
            {
                // Runs even when the dialog path throws: it stores the final answer, closes the
                // state dropdown, refreshes its text and clears the rejection-alert flag,
                // including a flag that a caller set beforehand.
                WindowVm.CompanyVm.Entity.Set(nameof(Vm.DoStateReporting), Vm.DoStateReporting);
                clcbStateFilings.IsDropDownOpen = false;
                clcbStateFilings.UpdateDisplayText();
                UiState.SetManuallyChangingStateRejectionAlert(false);
            }
        }

        /// <summary>
        /// For each filing, it can strip the filing's code from every employee's Destination State
        /// list. A non-scope filing then stays checked only if some employee still lists the code.
        /// </summary>
        private void clearAllMonthlyStateValues(bool empsHaveRelevantPropertiesSet = false)
        {
            foreach(var sf in WindowVm.StateFilings)
            {
                if(empsHaveRelevantPropertiesSet)
                {
                    foreach (var emp in ((Company)WindowVm.CompanyVm.Entity).Employees.Where(e => e.Has("DestinationState") && e.Get("DestinationState").ToString().IndexOf(sf.DestinationStateCode, StringComparison.InvariantCultureIgnoreCase) >= 0))
                    {
                        // Splitting on ", " and "," accepts both separators, and the list is
                        // joined back with ", ". For example "CA, NJ" minus NJ gives ["CA"],
                        // stored as "CA"; Except also drops duplicate codes.
                        var oldDstStates = emp.Get("DestinationState").ToString().Split(new[] { ", ", "," }, StringSplitOptions.RemoveEmptyEntries);
                        oldDstStates = oldDstStates.Except(new[] { sf.DestinationStateCode }).ToArray();
                        emp.Set("DestinationState", string.Join(", ", oldDstStates));
                    }
                }
                // This recount uses a case-sensitive IndexOf, unlike the case-insensitive matches
                // elsewhere in this method.
                var destStatesExist = ((Company)WindowVm.CompanyVm.Entity).Employees.Any(e => e.Has("DestinationState") && e.Get("DestinationState")?.ToString()?.IndexOf(sf.DestinationStateCode) > -1);
                if (!sf.IsCheckScope)
                {
                    sf.IsChecked = destStatesExist;
                }
            }
            // Moves back to the first page, which is the federal page inserted at index 0.
            WindowVm.StatePageManager.FirstPage();
        }

        /// <summary>
        /// Returns true when the state page may be removed. On the way it can strip the state from
        /// employees, and when it refuses, it re-checks the filing under the filing-check flag.
        /// </summary>
        private bool getCanRemoveIndividualStateValue(DestinationStateData data, IStatePageUiNew page)
        {
            var result = true;

            // A state the decision tree won't let go is refused at once, and the filing is left as
            // the user set it.
            if(!DecisionTreeToStateControlEnabledStatusHelpers.GetCanRemoveStatePage(page.Vm.StateCode))
            {
                return false;
            }

            var pageHasVals = page.Vm.HasChanged;
            var destStatesExist = ((Company)WindowVm.CompanyVm.Entity).Employees.Any(e => e.Has("DestinationState") && e.Get("DestinationState").ToString().IndexOf(data.DestinationStateCode, StringComparison.InvariantCultureIgnoreCase) >= 0);

            // Asks only when the page has data or employees list the state. The dialog is skipped,
            // and counted as accepted, when either UiState flag is set. An unloaded control gives
            // false with no dialog. Scope filings skip the prompt and keep result true.
            if (!data.IsCheckScope && (pageHasVals || destStatesExist))
            {
                result = this.IsLoaded && (UiState.GetManuallyChangingStateFilingCheck() || UiState.GetManuallyChangingStateRejectionAlert() || new StateFilingRejectionAlertWindow()
                {
                    Owner = PreparerWindow.Instance,
                    SingleStateDisplayName = page.Vm.StateDisplayName,
                    MainMessageTextBlock = InlineParser.CreateTextBlockFromShortcuts((pageHasVals ? "State filing information exists " : "")
                        + (destStatesExist ? (pageHasVals ? "and e" : "E") + "mployees have Destination States set " : "")
                        + "for <B>" + page.Vm.StateName + "</B> even though you have unchecked <B>" + page.Vm.StateCode + "</B> for the question <B>&quot;Select all states you are required to submit a State filing.&quot;</B> This will cause a State rejection unless " + (destStatesExist ? "they are" : "it is") + " removed."
                    ),
                    OkMessageTextBlock = InlineParser.CreateTextBlockFromShortcuts("» Select <BT>&quot;OK&quot;</BT> to <U>automatically</U> remove "
                        + (pageHasVals ? "the <B>Monthly ALE Member Information state page</B> " : "")
                        + (destStatesExist ? (pageHasVals ? "and " : "") + "the <B>Destination State check mark(s)</B> on any employees " : "")
                        + "for <B>" + page.Vm.StateName + "</B>."
                    ),
                    CancelMessageTextBlock = InlineParser.CreateTextBlockFromShortcuts("» Select <BT>&quot;Cancel&quot;</BT> to <U>change</U> the answer to &quot;Yes&quot;.")
                }.ShowDialog().Value);
            }

            // On acceptance, every employee that lists the state loses that code from its
            // comma-separated Destination State list.
            if(result && destStatesExist)
            {
                foreach(var emp in ((Company)WindowVm.CompanyVm.Entity).Employees.Where(e => e.Has("DestinationState") && e.Get("DestinationState").ToString().IndexOf(data.DestinationStateCode, StringComparison.InvariantCultureIgnoreCase) >= 0))
                {
                    var oldDstStates = emp.Get("DestinationState").ToString().Split(new[] { ", ", "," }, StringSplitOptions.RemoveEmptyEntries);
                    oldDstStates = oldDstStates.Except(new[] { data.DestinationStateCode }).ToArray();
                    emp.Set("DestinationState", string.Join(", ", oldDstStates));
                }
            }
            // Recounted after stripping, so the decision below reflects the employees that still
            // list the state.
            destStatesExist = ((Company)WindowVm.CompanyVm.Entity).Employees.Any(e => e.Has("DestinationState") && e.Get("DestinationState").ToString().IndexOf(data.DestinationStateCode, StringComparison.InvariantCultureIgnoreCase) >= 0);

            // Example: an unchanged page and no employees listing the state give true here with no
            // dialog.
            if (result && !destStatesExist)
            {
                return true;
            }
            // The refusal re-checks the filing with the flag set, so Vm_StateFilingsCheckChanged
            // ignores the change and the page stays.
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
#endregion

        #region IProcessStepUi implementation
        /// <summary>
        /// Order matters here. m_isInitializing comes first so validation during setup returns
        /// early, and IsEnabled stays false until the pages exist, which also keeps validate4980H
        /// quiet.
        /// </summary>
        public void Init(AcaDoc acaDoc, PreparerWindow.ViewModel windowVm)
        {
            m_isInitializing = true;
            m_acaDoc = acaDoc;

            //* WindowVM links the various UI elements and is the ViewModel for the PreparerWindow window
            WindowVm = windowVm;

            var company = GetCompany();
            // Replaces CompanyVm with one built on the 2025 company; the employee count leaves out
            // Deleted employees.
            WindowVm.CompanyVm = new PreparerWindow.ViewModel.CompanyViewModel
            {
                Company = company,
                ValidationErrors = company.PropertyValidationErrors,
                EmployeeCount = acaDoc.Company.Employees.Count(e => e.AcdStatus != AcdStatus.Deleted),
            };
            //* Hide the side bar and employee navigation UI
            WindowVm.IsSideBarCollapsed = true;
            WindowVm.IsCoveredIndividualsEditingAvailable = false;
            Vm.IsCompanyContactEditable = true;

            DataContext = this;

            IsEnabled = false;

            // An employee counts as foreign when its CountryCode is non-empty and is neither "US"
            // nor "USA" (case-sensitive). The line below stores the same test on Vm for the UI.
            company.HasForeignAddresses = company.Employees.Any(e =>
            {
                var countryCode = AsEmployee(e).CountryCode;
                return countryCode != null && countryCode != "" && countryCode != "US" && countryCode != "USA";
            });

            Vm.DoForeignAddressesExist = company.Employees.Any(e => AsEmployee(e).CountryCode != "USA" && AsEmployee(e).CountryCode != "US" && AsEmployee(e).CountryCode != "" && AsEmployee(e).CountryCode != null);

            // Covered individual UI applies when any employee is employer-sponsored self-insured
            // or has at least one covered individual.
            Vm.DoCoveredIndividualsExist = company.Employees.Any(e => AsEmployee(e).IsEmployerSponsoredSelfInsured || e.CoveredIndividuals.Count > 0);

            // Recomputes the forms count only when AreAllEmployeesIncluded is exactly true; null
            // or false leaves the stored value alone.
            updateTotalNumberOfFormsField(company.AreAllEmployeesIncluded == true);

            // The page manager must be bound to the fraStatePages frame before any page is added.
            WindowVm.StatePageManager.Init(fraStatePages);
            addStateAleMemberInfoPage("Federal");
            // The safe harbor dropdown gets a leading blank entry.
            Vm.CompanySafeHarborCodes = createDropdownListWithEmptySelection(GlobalListManager.Instance.Lists["CompanySafeHarborCodes"]);

            IsEnabled = true;

            if (DashboardWindow.Instance != null)
            {
                // Validates again once the dashboard window closes.
                DashboardWindow.Instance.Closed += (sender, e) =>
                {
                    Validate();
                    DashboardWindow.Instance.Closed -= null;
                };
            }
        }

        /// <summary>
        /// Refreshes the employee count and the forms-filed field when the step is shown again; it
        /// does nothing until CompanyVm and the employee list exist.
        /// </summary>
        public void InitUpdate(AcaDoc acaDoc, PreparerWindow.ViewModel windowVm)
        {
            //* Update the employee count on the UI from the current AcaDoc object passed in
            if(WindowVm?.CompanyVm != null && acaDoc?.Company?.Employees != null)
            {
                updateEmployeeCount(acaDoc);
                updateAreAllEMployeesIncluded();
            }
        }

        public void Cleanup()
        {
        }

        /// <summary>
        /// Runs all three validations; each returns early during initialization.
        /// </summary>
        public void Validate()
        {
            validateAleMembers();
            validateStateAleMemberInfos();
            validate4980H();
        }

        public UserControl Control
        {
            get { return this; }
        }
        #endregion

        #region UI Related Functionality + Events
        /// <summary>
        /// Adds at most one federal page. For a state, it reuses the company's StateAleMemberInfo
        /// with a matching code (case-insensitive) or creates and adds one. It also reuses or
        /// creates the page view model, which is enabled only when the decision tree allows
        /// removing that state.
        /// </summary>
        private void addStateAleMemberInfoPage(string stateCode, string stateName = null, string stateDisplayName = null)
        {
            var isFederal = stateCode.Equals("Federal", StringComparison.InvariantCultureIgnoreCase);
            IStatePageUiNew page;
            if(isFederal)
            {
                if(WindowVm.StatePageManager.Pages.OfType<StatePageUiFederal>().Any())
                {
                    return;
                }
                page = new StatePageUiFederal();
            }
            else
            {
                var stateAleMemberInfo = WindowVm.CompanyVm.Company.StateAleMemberInfos.FirstOrDefault(s => stateCode.Equals((string)s.Get("StateCode"), StringComparison.InvariantCultureIgnoreCase));
                if (stateAleMemberInfo == null)
                {
                    stateAleMemberInfo = new StateAleMemberInfo { StateCode = stateCode };
                    WindowVm.CompanyVm.Company.StateAleMemberInfos.Add(stateAleMemberInfo);
                }
                // The view model lookup compares StateCode case-sensitively, unlike the member
                // info lookup above.
                var stateAleMemberInfoVm = WindowVm.CompanyVm.StatePageUiViewModels.FirstOrDefault(s => ((StateAleMemberInfo)s.StateAleMemberInfo).StateCode == stateCode);
                if(stateAleMemberInfoVm == null)
                {
                    stateAleMemberInfoVm = new StatePageUiViewModel
                    {
                        StateAleMemberInfo = stateAleMemberInfo,
                        StateCode = stateCode,
                        StateName = stateName,
                        StateDisplayName = stateDisplayName,
                        ValidationErrors = stateAleMemberInfo.PropertyValidationErrors,
                        IsEnabled = DecisionTreeToStateControlEnabledStatusHelpers.GetCanRemoveStatePage(stateCode)
                    };
                    WindowVm.CompanyVm.StatePageUiViewModels.Add(stateAleMemberInfoVm);
                }
                page = new StatePageUiBase(stateAleMemberInfoVm);
            }
            page.Init(WindowVm);
            page.Vm.StateCode = stateCode;
            page.Vm.StateName = stateName;
            page.Vm.StateDisplayName = stateDisplayName;
            page.MonthlyValueChanged += MonthlyValueChangedHandler;
            // Binds this control's CompanySafeHarborCodes two-way to the page's view model. Each
            // new page replaces the previous binding on the same target property, so the most
            // recently added page is the source.
            var binding = new Binding()
            {
                Path = new PropertyPath(nameof(ViewModel.CompanySafeHarborCodes)),
                Source = page.Vm,
                Mode = BindingMode.TwoWay,
            };
            BindingOperations.SetBinding(Vm, ViewModel.CompanySafeHarborCodesProperty, binding);
            if(isFederal)
            {
                // Federal goes at index 0; states are appended with 2 passed for DC and 3 for
                // every other state.
                WindowVm.StatePageManager.InsertPage(0, (Page)page, 1);
            }
            else
            {
                WindowVm.StatePageManager.AddPage((Page)page, stateCode.Equals("DC", StringComparison.InvariantCultureIgnoreCase) ? 2 : 3);
            }
            validateStateAleMemberInfos();
        }

        /// <summary>
        /// Removes the page only when the decision tree allows it or its entity is still New. It
        /// takes the member info out of the company and the view model out of the list, marks the
        /// entity Deleted under change tracking unless it is NotLoaded, and drops the entity's
        /// summary errors. Validation runs either way.
        /// </summary>
        private void removeStateAleMemberInfoPage(IStatePageUiNew page)
        {
            if (DecisionTreeToStateControlEnabledStatusHelpers.GetCanRemoveStatePage(page.Vm.StateCode)
                || page.Vm.Entity.AcdStatus == AcdStatus.New)
            {
                if (page.Vm.StateAleMemberInfo != null)
                {
                    WindowVm.CompanyVm.Company.StateAleMemberInfos.Remove(page.Vm.StateAleMemberInfo);
                }

                if (page.Vm != null)
                {
                    WindowVm.CompanyVm.StatePageUiViewModels.Remove(page.Vm);
                }

                if (Entity.IsChangeTrackingEnabled)
                {
                    if(page.Vm.Entity.AcdStatus != AcdStatus.NotLoaded)
                    {
                        page.Vm.Entity.AcdStatus = AcdStatus.Deleted;
                    }
                }

                WindowVm.StatePageManager.RemovePage((Page)page);

                var entityId = page.Vm.Entity.EntityId;
                ValidationManager.Instance.RemoveEntitySummaryErrors(entityId);
            }
            validateStateAleMemberInfos();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            showAleMembers();
        }

        /// <summary>
        /// Edits the company's other ALE members in a modal window, then validates again, since
        /// deleting members can add or clear aggregated group errors.
        /// </summary>
        private void showAleMembers()
        {
            OtherAleMembersWindow aw = new OtherAleMembersWindow();
            aw.Owner = PreparerWindow.Instance;
            aw.ShowDialog(m_acaDoc.Company);
            validateAleMembers();
        }

        private void validateAleMembers()
        {
            if(m_isInitializing)
            {
                return;
            }

            //* Validate all ALE members since we may have deleted them, which could cause an aggregated group information error to appear/disappear
            ValidationManager.Instance.ValidateAllAleMembers(m_acaDoc.Company);
            ValidationManager.Instance.ValidateCompanyData(m_acaDoc.Company);
        }

        /// <summary>
        /// With a state code, only the StateAleMemberInfo whose StateCode equals it is validated;
        /// SingleOrDefault throws if two infos share that code. A null or empty code validates
        /// every state. Company data is validated afterwards in both cases.
        /// </summary>
        private void validateStateAleMemberInfos(string stateCode = null)
        {
            if (m_isInitializing)
            {
                return;
            }

            if (!string.IsNullOrEmpty(stateCode))
            {
                var stateAleMemberInfo = m_acaDoc.Company.StateAleMemberInfos.SingleOrDefault(s => s.Get("StateCode").Equals(stateCode));
                ValidationManager.Instance.ValidateStateAleMemberInfoData(m_acaDoc.Company, stateAleMemberInfo);
            }
            else
            {
                foreach (var stateAleMemberInfo in (m_acaDoc.Company.StateAleMemberInfos))
                {
                    ValidationManager.Instance.ValidateStateAleMemberInfoData(m_acaDoc.Company, stateAleMemberInfo);
                }
            }
            ValidationManager.Instance.ValidateCompanyData(m_acaDoc.Company);
        }

        /// <summary>
        /// An error with an empty property name opens the ALE members window. Otherwise focus goes
        /// to the first element whose Tag, a ";"-separated list of "PROP|name" entries, names the
        /// error's property.
        /// </summary>
        public void SetFocus(EntityValidationError error)
        {
            if (error.PropertyName == "")
            {
                showAleMembers();
                return;
            }

            var child = FindVisualChild.GetAllChildren(this).OfType<FrameworkElement>()
                .Where(c =>
                {
                    var rawTag = c.Tag;
                    if (rawTag == null)
                    {
                        return false;
                    }

                    var tags = rawTag.ToString().Split(";".ToCharArray());

                    foreach (var tag in tags)
                    {
                        var pieces = tag.Split("|".ToCharArray());
                        if (pieces.Length == 0)
                        {
                            return false;
                        }

                        if (pieces[0] == "PROP")
                        {
                            // A tagged name that contains "State" also matches on its part before
                            // the first "State", so "PROP|FooStateBar" matches an error on "Foo".
                            if (pieces[1].Contains("State") && pieces[1].Split(new string[] { "State" }, StringSplitOptions.None)[0] == error.PropertyName)
                            {
                                return true;
                            }
                            if (pieces[1] == error.PropertyName)
                            {
                                return true;
                            }
                        }
                    }
                    return false;
                }).FirstOrDefault();

            if (child != null)
            {
                child.Focus();
                // Only an element whose Tag is exactly this string also opens its drop-down so the
                // state choices are visible.
                if (child.Tag.Equals("PROP|DoStateReportingCombo") )
                {
                    (child as WpfCollectionSelectors.Support.CustomControls.CheckableListComboBox).IsDropDownOpen = true;
                }
            }
        }

        public void SetStep(ProcessStep step)
        {
        }

        /// <summary>
        /// Answering No to aggregated group membership while members or monthly aggregated group
        /// checks exist asks for confirmation. OK clears the members and all 13 monthly checks, and
        /// Cancel sets the answer back to true. The prompt is skipped during the
        /// authoritative-transmittal scrub.
        /// </summary>
        private void IsAggregatedAleGroupMemberCheckBoxNO_Checked(object sender, RoutedEventArgs e)
        {
            var cb = sender as CheckBox;
            var isChecked = cb.IsChecked;
            if (!isChecked.Value)
            {
                return;
            }

            var company = WindowVm.CompanyVm.Company;
            if ((company.AleMembers.Count > 0 || isAnyMonthlyChecked("AggregatedGroup")) && !m_isScrubbingAuthoritativeTransmittalInfo)
            {
                var result = new AggregatedGroupRejectionAlertWindow()
                {
                    Owner = PreparerWindow.Instance
                }.ShowDialog();
                if (result.Value)
                {
                    company.AleMembers.Clear();
                    clearAllMonthlyCheckboxes("AggregatedGroup");
                    validateAleMembers();
                }
                else
                {
                    company.Set(nameof(Company.IsAggregatedAleGroupMember), true);
                }
            }
            validateCompanyData();
        }

        private void validateCompanyData()
        {
            if (m_isInitializing)
            {
                return;
            }
            ValidationManager.Instance.ValidateCompanyData(m_acaDoc.Company);
        }

        /// <summary>
        /// Counts employees that are neither Deleted nor NotLoaded and stores the count as a
        /// string; e.g. 10 employees, 2 deleted and 1 not loaded give "7". It does nothing when
        /// false is passed.
        /// </summary>
        private void updateTotalNumberOfFormsField(bool allEmpsIncluded)
        {
            if (allEmpsIncluded)
            {
                GetCompany().TotalNumberOfFormsFiled = (WindowVm.CompanyVm.Company.Employees.Count - WindowVm.CompanyVm.Company.Employees.Count(e => e.AcdStatus == AcdStatus.Deleted || e.AcdStatus == AcdStatus.NotLoaded)).ToString();
            }
        }

        /// <summary>
        /// Sets all 13 monthly flags, "AllYearX" through "DecX", to false.
        /// </summary>
        private void clearAllMonthlyCheckboxes(string valueName)
        {
            for (var i = 0; i < monthValuePrefixes.Count; i += 1)
            {
                m_acaDoc.Company.Set(monthValuePrefixes[i] + valueName, false);
            }
        }

        private void clearAllMonthlyValues(string valueName, Object newValue)
        {
            for (var i = 0; i < monthValuePrefixes.Count; i += 1)
            {
                m_acaDoc.Company.Set(monthValuePrefixes[i] + valueName, newValue);
            }
        }

        private bool isAnyMonthlyChecked(string valueName)
        {
            // True when any of the 13 monthly flags for the value name is set.
            return monthValuePrefixes.Any(p => m_acaDoc.Company.Get<bool>(p + valueName, true));
        }

        private bool isAnyMonthlyNotBlank(string valueName)
        {
            // True when any of the 13 monthly values for the value name is neither null nor empty.
            return monthValuePrefixes.Any(p => !string.IsNullOrEmpty(m_acaDoc.Company.Get<string>(p + valueName, true)));
        }

        /// <summary>
        /// Validates only when YES becomes checked.
        /// </summary>
        private void IsAuthoritativeTransmittalCheckboxYES_Checked(object sender, RoutedEventArgs e)
        {
            if (!(sender as CheckBox).IsChecked.Value)
            {
                return;
            }

            Validate();
        }

        /// <summary>
        /// Answering No to authoritative transmittal while any federal detail is filled in, or
        /// while state data exists alongside checked filings, asks for confirmation. OK scrubs all
        /// of it and resets state reporting to unanswered, and Cancel puts
        /// IsAuthoritativeTransmittal back to true. When nothing is filled in, only the state
        /// reporting answer is reset.
        /// </summary>
        private void IsAuthoritativeTransmittalCheckboxNO_Checked(object sender, RoutedEventArgs e)
        {
            if (m_isInitializing) { return; }
            var cb = sender as CheckBox;
            var isChecked = cb.IsChecked;
            if (!isChecked.Value)
            {
                Validate();
                return;
            }

            var company = GetCompany();
            var pageValsExist = WindowVm.StatePageManager.Pages.OfType<IStatePageUiNew>().Any(p => p.Vm.HasChanged);
            var destStatesExist = ((AcaSupport.Prototypes.Company)company).Employees.Any(emp => emp.Has("DestinationState") && !string.IsNullOrEmpty(emp.Get("DestinationState").ToString()));
            var monthlyStateCheckboxExist = WindowVm.StateFilings.Any(sf => !sf.IsCheckScope && sf.IsChecked == true);
            // State data counts only when a non-scope filing is checked and a page has changes or
            // an employee has a Destination State.
            var clrStates = (pageValsExist || destStatesExist) && monthlyStateCheckboxExist;
            if (company.TotalNumberOfFormsFiled != ""
                || company.IsAggregatedAleGroupMember != null
                || ((AcaSupport.Prototypes.Company)company).AleMembers.Count > 0
                || company.AreAllEmployeesIncluded != null
                || company.HasCoeQualifyingOfferMethod
                || company.HasCoeQualifyingOfferMethodTransitionRelief
                || company.HasCoeSection4980HTransitionRelief
                || company.HasCoe98PctOfferMethod
                || isAnyMonthlyChecked("MinCovOffer")
                || isAnyMonthlyNotBlank("FullTimeEmpCount")
                || isAnyMonthlyNotBlank("TotalEmpCount")
                || isAnyMonthlyChecked("AggregatedGroup")
                || isAnyMonthlyNotBlank("SafeHarbor")
                || clrStates)
            {
                var result = new AuthoritativeTransmittalRejectionAlertWindow()
                {
                    Owner = PreparerWindow.Instance
                }.ShowDialog();
                if (result.Value)
                {
                    // Makes the aggregated group and 4980H handlers, triggered by the field resets
                    // below, skip their own dialogs.
                    m_isScrubbingAuthoritativeTransmittalInfo = true;

                    ((AcaSupport.Prototypes.Company)company).AleMembers.Clear();
                    company.TotalNumberOfFormsFiled = "";
                    company.IsAggregatedAleGroupMember = null;
                    company.AreAllEmployeesIncluded = null;
                    company.HasCoeQualifyingOfferMethod = false;
                    company.HasCoeQualifyingOfferMethodTransitionRelief = false;
                    company.HasCoeSection4980HTransitionRelief = false;
                    company.HasCoe98PctOfferMethod = false;
                    clearAllMonthlyCheckboxes("AggregatedGroup");
                    clearAllMonthlyCheckboxes("MinCovOffer");
                    clearAllMonthlyValues("FullTimeEmpCount", null);
                    clearAllMonthlyValues("TotalEmpCount", null);
                    clearAllMonthlyValues("SafeHarbor", "");
                    try
                    {
                        // If resetting DoStateReporting changes it, handleStateReportingChanged
                        // runs with this flag set and accepts without a dialog; the finally clears
                        // the flag even on failure.
                        UiState.SetManuallyChangingStateRejectionAlert(true);
                        if(clrStates)
                        {
                            // Called without employee stripping, so employees keep their
                            // Destination States and filings stay checked for the states they
                            // list.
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
                    company.IsAuthoritativeTransmittal = true;
                }
            }
            else
            {
                Vm.DoStateReporting = null;
                company.DoStateReporting = Vm.DoStateReporting;
                validateStateAleMemberInfos();
            }

            Validate();
        }

        /// <summary>
        /// From this point the validation methods and checkbox handlers are active.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            HelpIntegration.HookUiHelp(this, true);
            m_isInitializing = false;
        }

        /// <summary>
        /// Prepends a blank choice so the dropdown can hold no selection; e.g. ["A","B"] becomes
        /// ["","A","B"].
        /// </summary>
        private ObservableCollection<string> createDropdownListWithEmptySelection(ObservableCollection<string> items)
        {
            var companySafeHarborCodes = new List<string> { "" };
            companySafeHarborCodes.AddRange(items);
            return new ObservableCollection<string>(companySafeHarborCodes);
        }

        private void Section4980HCheckbox_Checked(object sender, RoutedEventArgs e)
        {
            validate4980H();
            validateCompanyData();
        }

        /// <summary>
        /// Runs only after initialization, while enabled and outside the authoritative-transmittal
        /// scrub. When 4980H transition relief is off but a monthly SafeHarbor value exists, it
        /// asks for confirmation. Cancel turns relief back on; OK blanks all 13 SafeHarbor values
        /// and validates.
        /// </summary>
        private void validate4980H()
        {
            if (m_isInitializing)
            {
                return;
            }

            if(!IsEnabled)
            {
                return;
            }

            var company = GetCompany();
            if (!company.HasCoeSection4980HTransitionRelief && isAnyMonthlyNotBlank("SafeHarbor") && !m_isScrubbingAuthoritativeTransmittalInfo)
            {
                var result = new Section4980HTransitionalReliefRejectionAlertWindow()
                {
                    Owner = PreparerWindow.Instance
                }.ShowDialog();
                if (!result.Value)
                {
                    company.HasCoeSection4980HTransitionRelief = true;
                }
                else
                {
                    clearAllMonthlyValues("SafeHarbor", "");
                    // Validate calls this method again, but the SafeHarbor values are blank by
                    // then, so no second dialog appears.
                    Validate();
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
        /// A federal page change runs the syncretize handlers on the company. A state change runs
        /// them on each member info whose VisualId equals the state code. That state, or every
        /// state when the code is null or empty, is then validated along with company data.
        /// </summary>
        private void MonthlyValueChangedHandler(bool isFederal, string stateCode)
        {
            if (isFederal)
            {
                EntityDefManager.Instance.RunSyncretizeHandlers(m_acaDoc.Company);
            }
            else
            {
                foreach (var stateAleMemberInfo in (m_acaDoc.Company.StateAleMemberInfos))
                {
                    if (stateAleMemberInfo.VisualId.Equals(stateCode))
                    {
                        EntityDefManager.Instance.RunSyncretizeHandlers(stateAleMemberInfo);
                    }
                }
            }

            validateStateAleMemberInfos(stateCode);
            validateCompanyData();
        }

        /// <summary>
        /// Answering No to self-insured employer while covered data exists asks for confirmation.
        /// OK clears each employee's self-insured flag and removes its covered individuals: under
        /// change tracking they are marked Deleted and stay in the list, otherwise the list is
        /// emptied. Cancel sets the answer back to true.
        /// </summary>
        private void IsSelfInsuredEmployerNO_Checked(object sender, RoutedEventArgs e)
        {
            var cb = sender as CheckBox;
            var isChecked = cb.IsChecked;
            if (!isChecked.Value)
            {
                Validate();
                return;
            }

            var company = GetCompany();
            var hasCoveredIndividuals = company.Employees.Any(emp => AsEmployee(emp).CoveredIndividuals.Any() || AsEmployee(emp).IsEmployerSponsoredSelfInsured);
            if (hasCoveredIndividuals)
            {
                var result = new CoveredIndividualRejectionAlertWindow1()
                {
                    Owner = PreparerWindow.Instance
                }.ShowDialog();
                if (result.Value)
                {
                    // The explicit foreach type casts each prototype employee to the 2025 Employee
                    // type.
                    foreach (Employee employee in company.Employees)
                    {
                        employee.IsEmployerSponsoredSelfInsured = false;
                        if (Entity.IsChangeTrackingEnabled)
                        {
                            foreach (var coveredIndividual in employee.CoveredIndividuals)
                            {
                                coveredIndividual.AcdStatus = AcdStatus.Deleted;
                            }
                        }
                        else
                        {
                            employee.CoveredIndividuals.Clear();
                        }
                    }
                    validateCompanyData();
                }
                else
                {
                    company.IsSelfInsuredEmployer = true;
                }
            }

            Validate();
        }

        private void AreAllEmployeesIncluded_CheckChanged(object sender, RoutedEventArgs e)
        {
            if (m_isInitializing)
            {
                return;
            }

            updateAreAllEMployeesIncluded();
        }

        /// <summary>
        /// Reads the YES checkbox directly, with an unset state counting as false. Not-all-included
        /// blanks the forms-filed count; all-included recomputes it.
        /// </summary>
        private void updateAreAllEMployeesIncluded()
        {
            var areAllEmployeesIncluded = chkAreAllEmployeesIncludedYES.IsChecked.GetValueOrDefault();
            if (areAllEmployeesIncluded == false)
            {
                GetCompany().TotalNumberOfFormsFiled = "";
            }
            else
            {
                updateTotalNumberOfFormsField(chkAreAllEmployeesIncludedYES.IsChecked.GetValueOrDefault());
            }

            validateCompanyData();
        }

        /// <summary>
        /// Recounts employees that are not Deleted, then refreshes the count text box from its
        /// binding so the new value shows.
        /// </summary>
        private void updateEmployeeCount(AcaDoc acaDoc)
        {
            WindowVm.CompanyVm.EmployeeCount = acaDoc.Company.Employees.Count(e => e.AcdStatus != AcdStatus.Deleted);
            var be = BindingOperations.GetBindingExpression(txtEmployeeCount, TextBox.TextProperty);
            be?.UpdateTarget();
        }

        #region NavBar handlers
        /// <summary>
        /// The four navigation buttons move through the federal and state pages held by the page
        /// manager.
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
        #endregion

        /// <summary>
        /// Re-evaluates each item's IsEnabled binding when the state list changes or the drop-down
        /// opens, so item availability follows the current decision-tree state.
        /// </summary>
        private void ClcbStateFilings_ItemsSourceChanged(DependencyPropertyChangedEventArgs _)
        {
            CheckableListComboBoxHelpers.UpdateClcbItemsIsEnabledBindings(clcbStateFilings);
        }

        private void ClcbStateFilings_DropDownOpened(object sender, EventArgs e)
        {
            CheckableListComboBoxHelpers.UpdateClcbItemsIsEnabledBindings(clcbStateFilings);
        }
        #endregion
    }
}
