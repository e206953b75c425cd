/*
 * Runs the company step of the 2024 form as a WPF user control. It edits the company entity held
 * by the window view model and keeps three things in step: the "state reporting" answer, the
 * checked state filings and the per-state ALE member info pages. Init must run first. It sets
 * WindowVm, whose setter subscribes to the state-reporting and state-filing change events and
 * pre-checks states already in use. It then builds the company view model, adds the federal page
 * and fills the safe harbor list. Validation methods return early until the Loaded handler clears
 * m_isInitializing. Each "No" answer that would orphan data shows a rejection alert: OK scrubs the
 * dependent data, and Cancel puts the answer back. The UiState flags suppress nested alerts and
 * re-entrant filing-check handling while the code itself changes values.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using AcaSupport;
using System.Windows.Markup;
using WpfCollectionSelectors.ViewModel;
using AcaSupport.F1095C.Y2024;
using AcaSupport.Prototypes;
using AcaPreparer.F1095C.Y2015;
using AcaPreparer.F1095C.Y2023;

namespace AcaPreparer.F1095C.Y2024
{
    /// <summary>
    /// Interaction logic for CompanyUi.xaml
    /// </summary>
    public partial class CompanyUi : UserControl, IProcessStepUiNew
    {
        /// <summary>
        /// Makes the nested view model reachable from XAML bindings; Init sets DataContext to the
        /// control itself, so bindings go through Vm.
        /// </summary>
        public static readonly DependencyProperty VmProperty = DependencyProperty.Register(
            nameof(Vm), typeof(ViewModel), typeof(CompanyUi));

        /// <summary>
        /// Holds UI-only state for this control as dependency properties so XAML can bind to it;
        /// the constructor creates one instance.
        /// </summary>
        public class ViewModel : DependencyObject
        {
            /// <summary>
            /// Init sets this to true.
            /// </summary>
            public static DependencyProperty IsCompanyContactEditableProperty =
                DependencyProperty.Register(nameof(IsCompanyContactEditable), typeof(bool), typeof(ViewModel), null, null);
            public bool IsCompanyContactEditable
            {
                get => (bool)GetValue(IsCompanyContactEditableProperty);
                set { SetValue(IsCompanyContactEditableProperty, value); }
            }

            /// <summary>
            /// Holds the safe harbor dropdown list, with an empty first entry from
            /// createDropdownListWithEmptySelection. Each added page binds this property two-way to
            /// that page's view model. A new binding on the same target replaces the previous one,
            /// so the list set in Init flows to the federal page added just before it.
            /// </summary>
            public static readonly DependencyProperty CompanySafeHarborCodesProperty =
                DependencyProperty.Register(nameof(CompanySafeHarborCodes), typeof(ObservableCollection<string>),
                    typeof(ViewModel));
            public ObservableCollection<string> CompanySafeHarborCodes
            {
                get => (ObservableCollection<string>)GetValue(CompanySafeHarborCodesProperty);
                set { SetValue(CompanySafeHarborCodesProperty, value); }
            }
            /// <summary>
            /// Init computes this once from the employees' country codes.
            /// </summary>
            public static readonly DependencyProperty DoForeignAddressesExistProperty =
                DependencyProperty.Register(nameof(DoForeignAddressesExist), typeof(bool),
                    typeof(ViewModel));
            public bool DoForeignAddressesExist
            {
                get => (bool)GetValue(DoForeignAddressesExistProperty);
                set { SetValue(DoForeignAddressesExistProperty, value); }
            }

            /// <summary>
            /// Init sets this when any employee is employer-sponsored self-insured or has covered
            /// individuals.
            /// </summary>
            public static readonly DependencyProperty DoCoveredIndividualsExistProperty =
                DependencyProperty.Register(nameof(DoCoveredIndividualsExist), typeof(bool), typeof(ViewModel));
            public bool DoCoveredIndividualsExist
            {
                get => (bool)GetValue(DoCoveredIndividualsExistProperty);
                set { SetValue(DoCoveredIndividualsExistProperty, value); }
            }

            /// <summary>
            /// Tri-state answer: the authoritative transmittal "No" path resets it to null. The
            /// change callback raises DoStateReportingChanged with the old and new values, then
            /// writes the value into the company entity through the window singleton. Every change,
            /// including one made by this class, therefore reaches the entity.
            /// </summary>
            public static DependencyProperty DoStateReportingProperty =
                DependencyProperty.Register(nameof(DoStateReporting), typeof(bool?), typeof(ViewModel), new PropertyMetadata(new PropertyChangedCallback((s, e) =>
                {
                    if (s is ViewModel vm)
                    {
                        // Handlers run before the entity write below. The write reads the current
                        // property rather than e.NewValue, so if handleStateReportingChanged puts
                        // the answer back to true during this call, the entity receives true.
                        vm.DoStateReportingChanged?.Invoke(s, new RoutedPropertyChangedEventArgs<bool?>((bool?)e.OldValue, (bool?)e.NewValue));
                        PreparerWindow.Instance.Vm.CompanyVm.Entity.Set(nameof(DoStateReporting), vm.DoStateReporting);
                    }
                })));
            public bool? DoStateReporting
            {
                get => (bool?)GetValue(DoStateReportingProperty);
                set { SetValue(DoStateReportingProperty, value); }
            }
            public event RoutedPropertyChangedEventHandler<bool?> DoStateReportingChanged;
            public static readonly RoutedEvent DoStateReportingChangedEvent = EventManager.RegisterRoutedEvent(
                name: nameof(DoStateReportingChanged),
                routingStrategy: RoutingStrategy.Bubble,
                handlerType: typeof(RoutedEventHandler),
                ownerType: typeof(ViewModel));
        }

        /// <summary>
        /// Backing field for WindowVm; entity reads through it, so nothing that touches entity
        /// works before WindowVm is set.
        /// </summary>
        private PreparerWindow.ViewModel windowVm;

        /// <summary>
        /// Vm is created here because the WindowVm setter and Init both write to it.
        /// </summary>
        public CompanyUi()
        {
            InitializeComponent();
            this.Vm = new ViewModel();
        }

        /// <summary>
        /// Casts the window's company to the 2024 type; the cast throws if the window holds a
        /// company of another type.
        /// </summary>
        AcaSupport.F1095C.Y2024.Company entity => (AcaSupport.F1095C.Y2024.Company)WindowVm.CompanyVm.Company;

        /// <summary>
        /// Casting through object lets the compiler accept the conversion between the prototype and
        /// 2024 types; it still throws at runtime if the object is not the 2024 type.
        /// </summary>
        AcaSupport.F1095C.Y2024.Employee typed(AcaSupport.Prototypes.Employee employee) => (AcaSupport.F1095C.Y2024.Employee)(object)employee;

        AcaSupport.F1095C.Y2024.CoveredIndividual typed(AcaSupport.Prototypes.CoveredIndividual coveredIndividual) => (AcaSupport.F1095C.Y2024.CoveredIndividual)(object)coveredIndividual;

        public ViewModel Vm
        {
            get { return (ViewModel)GetValue(VmProperty); }
            set { SetValue(VmProperty, value); }
        }

        public PreparerWindow.ViewModel WindowVm
        {
            get => windowVm;
            // Stores the window view model, syncs the state-reporting answer from existing state
            // data, wires the change events and pre-checks filings for states already in use.
            set
            {
                windowVm = value;
                if (entity.StateAleMemberInfos.Count > 0)
                {
                    // When the company already has state ALE member infos, the answer becomes
                    // true. When it has none, the existing answer is left untouched. On the first
                    // assignment this runs before Vm_DoStateReportingChanged is attached, so the
                    // rejection logic does not run.
                    Vm.DoStateReporting = entity.StateAleMemberInfos.Count > 0;
                    WindowVm.CompanyVm.Entity.Set(nameof(Vm.DoStateReporting), Vm.DoStateReporting);
                }

                // Removing before adding keeps exactly one subscription when the setter runs more
                // than once.
                Vm.DoStateReportingChanged -= Vm_DoStateReportingChanged;
                Vm.DoStateReportingChanged += Vm_DoStateReportingChanged;
                WindowVm.StateFilingsCheckChanged -= Vm_StateFilingsCheckChanged;
                WindowVm.StateFilingsCheckChanged += Vm_StateFilingsCheckChanged;

                verifyStateFilingChecks();
            }
        }

        internal UiStates UiState { get; set; } = new UiStates();
        /// <summary>
        /// Holds two flags, each read and written under one lock. ManuallyChangingStateFilingCheck
        /// is set while this code re-checks a filing itself, so Vm_StateFilingsCheckChanged ignores
        /// the resulting event. ManuallyChangingStateRejectionAlert is set while an alert or a
        /// scrub is in progress; further alert checks then skip their dialog and treat it as
        /// accepted.
        /// </summary>
        internal class UiStates
        {
            public string ID { get; } = Guid.NewGuid().ToString();

            private readonly object locker = new object();

            public bool ManuallyChangingStateFilingCheck { get; set; }
            public bool ManuallyChangingStateRejectionAlert { get; set; }

            // Get and set methods:
            internal bool GetManuallyChangingStateFilingCheck() { lock (locker) { return ManuallyChangingStateFilingCheck; } }
            internal void SetManuallyChangingStateFilingCheck(bool newValue) { lock (locker) { ManuallyChangingStateFilingCheck = newValue; } }
            internal bool GetManuallyChangingStateRejectionAlert() { lock (locker) { return ManuallyChangingStateRejectionAlert; } }
            internal void SetManuallyChangingStateRejectionAlert(bool newValue) { lock (locker) { ManuallyChangingStateRejectionAlert = newValue; } }
        }

        /// <summary>
        /// Thirteen prefixes, AllYear plus the twelve months. The monthly helpers prepend each one
        /// to a value name to form a company property name, e.g. "Jan" + "MinCovOffer" gives
        /// "JanMinCovOffer".
        /// </summary>
        private List<string> monthValuePrefixes = new List<string> { "AllYear", "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec" };

        /// <summary>
        /// Checks each non-scope, unchecked filing whose state code appears in a state ALE member
        /// info's StateCode or in any employee's DestinationState. The match is a case-insensitive
        /// substring, so "CA, NJ" matches the NJ filing. Filings are only ever turned on here,
        /// never off.
        /// </summary>
        private void verifyStateFilingChecks()
        {
            foreach (DestinationStateData sf in WindowVm.StateFilings)
            {
                if (!sf.IsCheckScope && !sf.IsChecked.GetValueOrDefault())
                {
                    if (entity.StateAleMemberInfos.Any(r => r.Get<string>("StateCode").ToString().IndexOf(sf.DestinationStateCode, StringComparison.InvariantCultureIgnoreCase) >= 0))
                    {
                        sf.IsChecked = true;
                        continue;
                    }
                }

                // Reached with the filing still unchecked only when the state-info test above
                // found no match, because a match skips to the next filing.
                if (!sf.IsCheckScope && !sf.IsChecked.GetValueOrDefault())
                {
                    if (entity.Employees.Any(e => e.Has("DestinationState") && !(e.Get<string>("DestinationState").ToString().IndexOf(sf.DestinationStateCode, StringComparison.InvariantCultureIgnoreCase) < 0)))
                    {
                        sf.IsChecked = true;
                        continue;
                    }
                }
            }
        }
        /// <summary>
        /// Reconciles pages with filing checks. Each checked state without a page gets one. Each
        /// unchecked state with a page loses it only if getCanRemoveIndividualStateValue agrees;
        /// that method may prompt or re-check the filing instead. Returns at once while the code is
        /// re-checking a filing itself, which stops re-entry.
        /// </summary>
        private void Vm_StateFilingsCheckChanged(object sender, RoutedPropertyChangedEventArgs<bool?> e)
        {
            if (UiState.GetManuallyChangingStateFilingCheck())
                return;

            foreach (DestinationStateData sfiling in WindowVm.StateFilings)
            {
                // Pages are matched to filings by state code; the cast inside the lambda throws if
                // a page does not implement IStatePageUiNew.
                IStatePageUiNew page = WindowVm.StatePageManager.Pages.FirstOrDefault(p => ((IStatePageUiNew)p).Vm.StateCode == sfiling.DestinationStateCode) as IStatePageUiNew;

                if (sfiling.IsChecked.GetValueOrDefault() && page == null)
                    addStateAleMemberInfoPage(sfiling.DestinationStateCode, sfiling.DestinationStateName, sfiling.DestinationStateDisplayName);

                if (!sfiling.IsChecked.GetValueOrDefault() && page != null && getCanRemoveIndividualStateValue(sfiling, page))
                    removeStateAleMemberInfoPage(page);
            }
        }

        // State reporting has been set from ViewModel.DoStateReportingChanged handler above
        private void Vm_DoStateReportingChanged(object sender, RoutedPropertyChangedEventArgs<bool?> e)
        {
            handleStateReportingChanged(e.NewValue);
        }
        /// <summary>
        /// Decides whether to wipe state data after the answer changes. For a No (false or null)
        /// with a checked non-scope filing, plus a changed page or employee destination states, on
        /// a loaded control, the user is asked. If an alert is already in progress, the answer
        /// counts as OK. OK clears the state values. Otherwise the answer is forced back to true,
        /// which re-enters this method through the callback with newValue true.
        /// </summary>
        private void handleStateReportingChanged(bool? newValue)
        {
            // Starting decision: for a No answer, clear only when the helper allows state control.
            // Example: answer null, helper returns false, no data present, so no dialog is shown;
            // this stays false and the else branch below sets the answer back to true.
            bool RemoveAllStateAleAndEmpCheckmarks = !newValue.GetValueOrDefault() && DecisionTreeToStateControlEnabledStatusHelpers.GetCanEnableStateControl();

            bool anyStatePageHasChanged = WindowVm.StatePageManager.Pages.OfType<IStatePageUiNew>().Any(p => p.Vm.HasChanged);
            bool anyEmployeesHaveDestinationStateSet = entity.Employees.Any(e => e.Has("DestinationState") && !string.IsNullOrEmpty(e.Get<string>("DestinationState").ToString()));

            try
            {
                if (!newValue.GetValueOrDefault())
                {
                    if (WindowVm.StateFilings.Any(sf => !sf.IsCheckScope && sf.IsChecked.GetValueOrDefault())
                        && (anyStatePageHasChanged || anyEmployeesHaveDestinationStateSet)
                        && this.IsLoaded)
                    {
                        // Only show the alert once
                        bool manuallyChangingAlert = UiState.GetManuallyChangingStateRejectionAlert();
                        // Raising the flag before the dialog makes nested paths (filing unchecks,
                        // re-entrant calls) skip their own prompts; the finally block lowers it.
                        UiState.SetManuallyChangingStateRejectionAlert(true);

                        // ShowDialog returns true for OK, which selects the clearing path; Cancel
                        // leads to restoring the answer to true below.
                        RemoveAllStateAleAndEmpCheckmarks = manuallyChangingAlert || new StateFilingRejectionAlertWindow
                        {
                            // Each message part is included only for the data that exists, so the
                            // text names changed pages, employee destination states or both.
                            Owner = PreparerWindow.Instance,
                            MainMessageTextBlock = InlineParser.CreateTextBlockFromShortcuts(
                              (anyStatePageHasChanged ? "State filing information exists " : "")
                            + (anyEmployeesHaveDestinationStateSet ? ((anyStatePageHasChanged ? "and e" : "E") + "mployees have Destination States set ") : "")
                            + "even though you have selected <B>&quot;No&quot;</B> for the question <B>&quot;Are you required to submit a State ACA submission?&quot;</B> This will cause a State rejection unless " + (anyEmployeesHaveDestinationStateSet ? "they are" : "it is") + " removed."),
                            OkMessageTextBlock = InlineParser.CreateTextBlockFromShortcuts(
                              "» Select <BT>&quot;OK&quot;</BT> to <U>automatically</U> remove "
                            + (anyStatePageHasChanged ? "<UB>all</UB> <B>Monthly ALE Member Information state pages</B>" : "")
                            + (anyEmployeesHaveDestinationStateSet ? ((anyStatePageHasChanged ? " and " : "") + "<UB>all</UB> <B>Destination State check mark(s)</B> on all employees") : "") + "."),
                            CancelMessageTextBlock = InlineParser.CreateTextBlockFromShortcuts(
                              "» Select <BT>&quot;Cancel&quot;</BT> to <U>change</U> the answer to &quot;Yes&quot;."),

                        }.ShowDialog().Value;
                    }
                }

                if (RemoveAllStateAleAndEmpCheckmarks)
                    clearAllMonthlyStateValues(anyEmployeesHaveDestinationStateSet);
                else
                    Vm.DoStateReporting = true;

                // Skipped while initializing, like the other validation methods.
                validateStateAleMemberInfos();
            }
            finally
            {
                // Runs even if the dialog or validation throws. It writes the final answer to the
                // entity, closes the state filings dropdown and refreshes its summary text.
                WindowVm.CompanyVm.Entity.Set(nameof(Vm.DoStateReporting), Vm.DoStateReporting);
                clcbStateFilings.IsDropDownOpen = false;
                clcbStateFilings.UpdateDisplayText();

                UiState.SetManuallyChangingStateRejectionAlert(false);
            }
        }
        /// <summary>
        /// Handles each filing in turn. When asked, it strips that state code from every employee's
        /// comma-separated DestinationState. It then sets the filing's check to whether any
        /// employee still lists the code, leaving scope entries untouched, and returns to the first
        /// page. With empsHaveRelevantPropertiesSet false the employee strings stay as they are, so
        /// a filing remains checked while any employee lists its state.
        /// </summary>
        private void clearAllMonthlyStateValues(bool empsHaveRelevantPropertiesSet = false)
        {
            foreach (DestinationStateData sf in WindowVm.StateFilings)
            {
                if (empsHaveRelevantPropertiesSet)
                {
                    foreach (var e in entity.Employees.Where(e => e.Has("DestinationState") && !(e.Get<string>("DestinationState").ToString().IndexOf(sf.DestinationStateCode, StringComparison.InvariantCultureIgnoreCase) < 0)))
                    {
                        // Splitting on both ", " and "," accepts either separator; e.g. "CA, NJ"
                        // for the NJ filing becomes [CA, NJ], then [CA], and is saved as "CA".
                        string[] sArrayDestinationState = e.Get<string>("DestinationState").Split(new[] { ", ", "," }, StringSplitOptions.RemoveEmptyEntries);
                        sArrayDestinationState = sArrayDestinationState.Except(new[] { sf.DestinationStateCode }).ToArray();
                        e.Set("DestinationState", string.Join(", ", sArrayDestinationState));
                    }
                }

                bool stateIsStillPresent = entity.Employees.Any(e => e.Has("DestinationState") && e.Get<string>("DestinationState")?.ToString()?.IndexOf(sf.DestinationStateCode) > -1);
                if (!sf.IsCheckScope)
                    sf.IsChecked = stateIsStillPresent;
            }

            WindowVm.StatePageManager.FirstPage();
        }
        /// <summary>
        /// Returns whether the page for an unchecked filing may be removed. Returns false at once
        /// if the helper forbids removal. For a non-scope filing with a changed page or employees
        /// using the state, the result is true only on a loaded control that is already in an alert
        /// or re-check, or where the user picks OK. On success, the state is stripped from
        /// employees. Any failure re-checks the filing and returns false.
        /// </summary>
        private bool getCanRemoveIndividualStateValue(DestinationStateData data, IStatePageUiNew page)
        {
            var result = true;

            // Prevent the removal of the page if control doesn't exist according to the DT trigger
            if (!DecisionTreeToStateControlEnabledStatusHelpers.GetCanRemoveStatePage(page.Vm.StateCode))
                return false;

            bool pageHasChanged = page.Vm.HasChanged;
            bool empHasDestinationStateSet = entity.Employees.Any(e => e.Has("DestinationState") && !(e.Get<string>("DestinationState").ToString().IndexOf(data.DestinationStateCode, StringComparison.InvariantCultureIgnoreCase) < 0));

            // Without changed data or employee use, result stays true and no dialog appears; scope
            // entries never prompt.
            if (!data.IsCheckScope && (pageHasChanged || empHasDestinationStateSet))
            {
                // Short-circuits: on an unloaded control the result is false with no dialog, and
                // while either UiState flag is set the dialog is skipped and counted as accepted.
                result = this.IsLoaded && (UiState.GetManuallyChangingStateFilingCheck() || UiState.GetManuallyChangingStateRejectionAlert() || new StateFilingRejectionAlertWindow
                {
                    Owner = PreparerWindow.Instance,
                    SingleStateDisplayName = page.Vm.StateDisplayName,
                    MainMessageTextBlock = InlineParser.CreateTextBlockFromShortcuts(
                         (pageHasChanged ? "State filing information exists " : "")
                        + (empHasDestinationStateSet ? ((pageHasChanged ? "and e" : "E") + "mployees have Destination States set ") : "")
                        + "for <B>" + page.Vm.StateName + "</B> even though you have unchecked <B>" + page.Vm.StateCode + "</B> for the question <B>&quot;Select all states you are required to submit a State filing.&quot;</B> This will cause a State rejection unless " + (empHasDestinationStateSet ? "they are" : "it is") + " removed."),
                    OkMessageTextBlock = InlineParser.CreateTextBlockFromShortcuts(
                        "» Select <BT>&quot;OK&quot;</BT> to <U>automatically</U> remove "
                    + (pageHasChanged ? "the <B>Monthly ALE Member Information state page</B> " : "")
                    + (empHasDestinationStateSet ? ((pageHasChanged ? "and " : "") + "the <B>Destination State check mark(s)</B> on any employees ") : "")
                    + "for <B>" + page.Vm.StateName + "</B>."),
                    CancelMessageTextBlock = InlineParser.CreateTextBlockFromShortcuts(
                        "» Select <BT>&quot;Cancel&quot;</BT> to <U>change</U> the answer to &quot;Yes&quot;.")

                }.ShowDialog().Value);
            }

            // Always clear whatever is left over
            if (result && empHasDestinationStateSet)
            {
                // Same strip as in clearAllMonthlyStateValues, limited to this filing's state
                // code.
                foreach (var e in entity.Employees.Where(e => e.Has("DestinationState") && !(e.Get<string>("DestinationState").ToString().IndexOf(data.DestinationStateCode, StringComparison.InvariantCultureIgnoreCase) < 0)))
                {
                    string[] sArrayDestinationState = e.Get<string>("DestinationState").Split(new[] { ", ", "," }, StringSplitOptions.RemoveEmptyEntries);
                    sArrayDestinationState = sArrayDestinationState.Except(new[] { data.DestinationStateCode }).ToArray();
                    e.Set("DestinationState", string.Join(", ", sArrayDestinationState));
                }
            }

            // Verify that the DestinationState has actually been cleared, throw a validator error if not, abort the check state filings change
            empHasDestinationStateSet = entity.Employees.Any(e => e.Has("DestinationState") && !(e.Get<string>("DestinationState").ToString().IndexOf(data.DestinationStateCode, StringComparison.InvariantCultureIgnoreCase) < 0));
            // Recomputed after the strip, so removal is allowed only when no employee still lists
            // the state. Example: user unchecks NJ, the page has changed, user picks Cancel;
            // result is false, so NJ is re-checked and the page stays.
            if (result && !empHasDestinationStateSet)
            {
                return true;
            }
            else
            {
                try
                {
                    // The flag makes Vm_StateFilingsCheckChanged ignore the change event that
                    // re-checking may raise; the finally lowers it even on exceptions.
                    UiState.SetManuallyChangingStateFilingCheck(true);
                    data.IsChecked = true;
                }
                finally
                {
                    UiState.SetManuallyChangingStateFilingCheck(false);
                }

                return false;
            }
        }

        /// <summary>
        /// True from Init until Loaded; validation methods and some checkbox handlers return early
        /// while it is set.
        /// </summary>
        bool m_isInitializing;
        /// <summary>
        /// Document captured in Init; validation and the monthly helpers read its Company.
        /// </summary>
        AcaDoc m_acaDoc;
        /// <summary>
        /// Set during the authoritative transmittal scrub so the aggregated group and 4980H checks
        /// skip their alerts for values being cleared.
        /// </summary>
        bool m_isScrubbingAuthoritativeTransmittalInfo;

        #region IProcessStepUi Members

        /// <summary>
        /// Order matters. The WindowVm setter runs first and reads entity from the window's
        /// existing CompanyVm; a new CompanyVm is then built around that same company. The control
        /// stays disabled during setup, which makes validate4980H return early. EmployeeCount
        /// counts employees not marked Deleted.
        /// </summary>
        public void Init(AcaDoc acaDoc, PreparerWindow.ViewModel windowVm)
        {
            m_isInitializing = true;
            m_acaDoc = acaDoc;

            WindowVm = windowVm;

            var company = entity;

            WindowVm.CompanyVm = new PreparerWindow.ViewModel.CompanyViewModel
            {
                Company = company,
                ValidationErrors = company.PropertyValidationErrors,
                EmployeeCount = acaDoc.Company.Employees.Count(e => e.AcdStatus != AcdStatus.Deleted),
            };
            WindowVm.IsSideBarCollapsed = true;
            WindowVm.IsCoveredIndividualsEditingAvailable = false;

            Vm.IsCompanyContactEditable = true;

            this.DataContext = this; // used for bindings
            this.IsEnabled = false;

            // An employee is foreign when the country code is set and is neither "US" nor "USA";
            // e.g. "CA" is foreign, while empty or null is not.
            company.HasForeignAddresses = company.Employees.Any(e => typed(e).CountryCode is string countryCode && countryCode.HasValue() && countryCode != "US" && countryCode != "USA");
            Vm.DoForeignAddressesExist = company.Employees.Any(e => typed(e).CountryCode is string countryCode && countryCode.HasValue() && countryCode != "US" && countryCode != "USA");
            Vm.DoCoveredIndividualsExist = company.Employees.Any(e => typed(e).IsEmployerSponsoredSelfInsured || e.CoveredIndividuals.Count > 0);

            // Fills TotalNumberOfFormsFiled only when AreAllEmployeesIncluded is true; otherwise
            // the stored value is left as it is.
            updateTotalNumberOfFormsField(company.AreAllEmployeesIncluded.GetValueOrDefault());

            // The page manager must be bound to its frame before any page is added; the federal
            // page then goes in first.
            WindowVm.StatePageManager.Init(fraStatePages);
            addStateAleMemberInfoPage(stateCode: "Federal");
            Vm.CompanySafeHarborCodes = createDropdownListWithEmptySelection(GlobalListManager.Instance.Lists["CompanySafeHarborCodes"]);

            this.IsEnabled = true;

            // Re-runs validation when the dashboard window closes.
            if (DashboardWindow.Instance != null)
            {
                DashboardWindow.Instance.Closed += (sender, e) =>
                {
                    Validate();
                    DashboardWindow.Instance.Closed -= null;
                };
            }
        }
        #endregion

        #region 'Update' Process
        /// <summary>
        /// Refreshes the employee count and the forms-filed total after employees change, but only
        /// once Init has built CompanyVm and the document has an employee list.
        /// </summary>
        public void InitUpdate(AcaDoc acaDoc, PreparerWindow.ViewModel windowVm)
        {
            if (WindowVm?.CompanyVm != null
                && acaDoc?.Company?.Employees != null)
            {
                updateEmployeeCount(acaDoc);
                updateAreAllEMployeesIncluded();
            }
        }
        #endregion

        #region State Pages
        /// <summary>
        /// Builds and registers a page. The federal page is added at most once, inserted at index 0
        /// with indent 1. For a state, it reuses or creates the StateAleMemberInfo (matched
        /// case-insensitively) and the page view model (matched by exact StateCode), then adds the
        /// page with indent 2 for DC and 3 otherwise. Validation is skipped while initializing.
        /// </summary>
        private void addStateAleMemberInfoPage(string stateCode, string stateName = null, string stateDisplayName = null)
        {
            bool federal = stateCode.Equals("Federal", StringComparison.InvariantCultureIgnoreCase);
            IStatePageUiNew b;

            if (federal)
            {
                if (WindowVm.StatePageManager.Pages.OfType<StatePageUiFederal>().Any())
                    return;

                b = new StatePageUiFederal();
            }
            else
            {
                AcaSupport.Prototypes.StateAleMemberInfo stateAleMemberInfo = WindowVm.CompanyVm.Company.StateAleMemberInfos.FirstOrDefault(s => stateCode.Equals(s.Get<string>("StateCode"), StringComparison.InvariantCultureIgnoreCase));
                if (stateAleMemberInfo == null)
                {
                    stateAleMemberInfo = new AcaSupport.F1095C.Y2024.StateAleMemberInfo { StateCode = stateCode };
                    WindowVm.CompanyVm.Company.StateAleMemberInfos.Add(stateAleMemberInfo);
                }

                StatePageUiViewModel stateAleMemberInfoViewModel = WindowVm.CompanyVm.StatePageUiViewModels.FirstOrDefault(s => ((AcaSupport.F1095C.Y2024.StateAleMemberInfo)s.StateAleMemberInfo).StateCode == stateCode);
                if (stateAleMemberInfoViewModel == null)
                {
                    stateAleMemberInfoViewModel = new StatePageUiViewModel
                    {
                        StateAleMemberInfo = stateAleMemberInfo,
                        StateCode = stateCode,
                        StateName = stateName,
                        StateDisplayName = stateDisplayName,
                        ValidationErrors = stateAleMemberInfo.PropertyValidationErrors,
                        IsEnabled = DecisionTreeToStateControlEnabledStatusHelpers.GetCanRemoveStatePage(stateCode),
                    };

                    WindowVm.CompanyVm.StatePageUiViewModels.Add(stateAleMemberInfoViewModel);
                }

                b = new StatePageUiBase(stateAleMemberInfoViewModel);
            }

            // Init runs before the state fields are set; those fields are then written on every
            // page, so the federal page gets "Federal" and null names.
            b.Init(WindowVm);

            b.Vm.StateCode = stateCode;
            b.Vm.StateName = stateName;
            b.Vm.StateDisplayName = stateDisplayName;

            // Monthly edits on any page route to MonthlyValueChangedHandler for syncing and
            // validation.
            b.MonthlyValueChanged += MonthlyValueChangedHandler;

            var safeHarborBinding = new Binding
            {
                Path = new PropertyPath(nameof(ViewModel.CompanySafeHarborCodes)),
                Source = b.Vm,
                Mode = BindingMode.TwoWay
            };
            BindingOperations.SetBinding(Vm, ViewModel.CompanySafeHarborCodesProperty, safeHarborBinding);

            if (federal)
                WindowVm.StatePageManager.InsertPage(0, page: (Page)b, indent: 1);
            else
                WindowVm.StatePageManager.AddPage(page: (Page)b, indent: stateCode.Equals("DC", StringComparison.InvariantCultureIgnoreCase) ? 2 : 3);

            validateStateAleMemberInfos();
        }
        /// <summary>
        /// Removes the page only when the helper allows it or the entity was imported from XML.
        /// Removal takes the entity and its view model out of their lists and marks the entity
        /// Deleted under change tracking, unless it is Ignored. It also removes the page and clears
        /// its summary errors. Validation runs either way.
        /// </summary>
        private void removeStateAleMemberInfoPage(IStatePageUiNew page)
        {
            if (DecisionTreeToStateControlEnabledStatusHelpers.GetCanRemoveStatePage(page.Vm.StateCode) || page.Vm.Entity.AcdStatus == AcdStatus.ImportedFromXml)
            {
                if (page.Vm.StateAleMemberInfo != null)
                    WindowVm.CompanyVm.Company.StateAleMemberInfos.Remove(page.Vm.StateAleMemberInfo);

                if (page.Vm != null)
                    WindowVm.CompanyVm.StatePageUiViewModels.Remove(page.Vm);

                if (Entity.IsChangeTrackingEnabled && page.Vm.Entity.AcdStatus != AcdStatus.Ignored)
                    page.Vm.Entity.AcdStatus = AcdStatus.Deleted;

                WindowVm.StatePageManager.RemovePage((Page)page);

                string EntityId = page.Vm.Entity.EntityId;
                ValidationManager.Instance.RemoveEntitySummaryErrors(EntityId);
            }

            validateStateAleMemberInfos();
        }
        #endregion

        public void Cleanup()
        {
        }

        #region IProcessStepUi

        /// <summary>
        /// Runs three validations in order; each returns early while initializing, and
        /// validate4980H may show an alert.
        /// </summary>
        public void Validate()
        {
            validateAleMembers();
            validateStateAleMemberInfos();
            validate4980H();
        }

        public UserControl Control => this;

        #endregion

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            showAleMembers();
        }

        /// <summary>
        /// Opens the ALE members window modally, then revalidates once it closes.
        /// </summary>
        private void showAleMembers()
        {
            var window = new OtherAleMembersWindow { Owner = PreparerWindow.Instance };
            window.ShowDialog(m_acaDoc.Company);
            validateAleMembers();
        }

        private void validateAleMembers()
        {
            if (m_isInitializing)
                return;

            ValidationManager.Instance.ValidateAllAleMembers(m_acaDoc.Company);
            ValidationManager.Instance.ValidateCompanyData(m_acaDoc.Company);
        }

        /// <summary>
        /// With a state code, validates only the info whose StateCode equals it exactly.
        /// SingleOrDefault throws on duplicates and yields null when there is no match. Without a
        /// code it validates every info, and company data is validated either way.
        /// </summary>
        private void validateStateAleMemberInfos(string stateCode = null)
        {
            if (m_isInitializing)
                return;

            if (stateCode.HasValue())
            {
                AcaSupport.Prototypes.StateAleMemberInfo stateAleMemberInfo = m_acaDoc.Company.StateAleMemberInfos.SingleOrDefault(s => s.Get<string>("StateCode").Equals(stateCode));
                ValidationManager.Instance.ValidateStateAleMemberInfoData(m_acaDoc.Company, stateAleMemberInfo);
            }
            else
            {
                foreach (AcaSupport.Prototypes.StateAleMemberInfo stateAleMemberInfo in m_acaDoc.Company.StateAleMemberInfos)
                {
                    ValidationManager.Instance.ValidateStateAleMemberInfoData(m_acaDoc.Company, stateAleMemberInfo);
                }
            }

            ValidationManager.Instance.ValidateCompanyData(m_acaDoc.Company);
        }

        /// <summary>
        /// Sets focus to the location of the E-File error.
        /// </summary>
        /// <param name="error">EntityValidationError object</param>
        public void SetFocus(EntityValidationError error)
        {
            // An empty property name opens the ALE members window instead of focusing a field.
            if (error.PropertyName == "")
            {
                showAleMembers();
                return;
            }

            // Tags hold ";"-separated entries of the form "PROP|Name". An entry matches when Name
            // equals the error's property, or when Name contains "State" and the text before its
            // first "State" equals it; e.g. "PROP|XState" matches property "X".
            var element = FindVisualChild.GetAllChildren(this).OfType<FrameworkElement>().Where(c => {
                var temptag = c.Tag;
                if (temptag == null) return false;
                var typetags = temptag.ToString().Split(";".ToCharArray());

                // find the element with the correct focus tag
                foreach (string typetag in typetags)
                {
                    var tags = typetag.Split("|".ToCharArray());
                    // empty tag -> don't bother checking
                    if (tags.Length == 0) return false;

                    if (tags[0] != "PROP") continue;
                    if (tags[1].Contains("State") && (tags[1].Split(new[] { "State" }, StringSplitOptions.None)[0] == error.PropertyName)) return true;
                    if (tags[1] == error.PropertyName) return true;
                }
                return false;
            }).FirstOrDefault();
            if (element !=null)
            {
                element.Focus();
                // Only the control whose whole tag equals this value also gets its dropdown opened
                // after focusing.
                if (element.Tag.Equals("PROP|DoStateReportingCombo"))
                    ((WpfCollectionSelectors.Support.CustomControls.CheckableListComboBox)element).IsDropDownOpen = true;
            }
        }

        public void SetStep(ProcessStep step)
        {
        }

        /// <summary>
        /// Acts on "No" when ALE members exist or any monthly AggregatedGroup box is checked,
        /// unless a scrub is running. OK clears the members and the monthly boxes, while Cancel
        /// sets the company back to a member. Company data is validated either way.
        /// </summary>
        private void IsAggregatedAleGroupMemberCheckBoxNO_Checked(object sender, RoutedEventArgs e)
        {
            var cb = (CheckBox)sender;
            if (cb.IsChecked != true) return;

            AcaSupport.Prototypes.Company company = WindowVm.CompanyVm.Company;
            if ((company.AleMembers.Count > 0 || isAnyMonthlyChecked("AggregatedGroup")) && !m_isScrubbingAuthoritativeTransmittalInfo)
            {
                var response = new AggregatedGroupRejectionAlertWindow() { Owner = PreparerWindow.Instance }.ShowDialog().Value;
                if (response)
                {
                    company.AleMembers.Clear();
                    clearAllMonthlyCheckboxes("AggregatedGroup");
                    validateAleMembers();
                }
                else
                {
                    company.Set("IsAggregatedAleGroupMember", true);
                }
            }

            validateCompanyData();
        }
        private void validateCompanyData()
        {
            if (m_isInitializing)
                return;

            ValidationManager.Instance.ValidateCompanyData(m_acaDoc.Company);
        }
        /// <summary>
        /// Counts employees not marked Deleted or Ignored, e.g. 10 employees with 2 deleted and 1
        /// ignored gives "7"; nothing changes when the flag is false.
        /// </summary>
        private void updateTotalNumberOfFormsField(bool allEmpsIncluded)
        {
            if (allEmpsIncluded == true)
                entity.TotalNumberOfFormsFiled = (WindowVm.CompanyVm.Company.Employees.Count - WindowVm.CompanyVm.Company.Employees.Count(e => e.AcdStatus == AcdStatus.Deleted || e.AcdStatus == AcdStatus.Ignored)).ToString();
        }
        /// <summary>
        /// Sets every monthly checkbox property for the value name, e.g. AllYearMinCovOffer through
        /// DecMinCovOffer, to false.
        /// </summary>
        private void clearAllMonthlyCheckboxes(string valueName)
        {
            monthValuePrefixes.ForEach(prefix => m_acaDoc.Company.Set($@"{prefix}{valueName}", false));
        }
        private void clearAllMonthlyValues(string valueName, object newValue)
        {
            monthValuePrefixes.ForEach(prefix => m_acaDoc.Company.Set($@"{prefix}{valueName}", newValue));
        }
        /// <summary>
        /// True when any of the thirteen monthly boolean properties is set.
        /// </summary>
        private bool isAnyMonthlyChecked(string valueName)
        {
            return monthValuePrefixes.Any(p => m_acaDoc.Company.Get<bool>($@"{p}{valueName}"));
        }
        /// <summary>
        /// Reads the values as strings, so a count or code counts as filled when its text is
        /// non-empty.
        /// </summary>
        private bool isAnyMonthlyNotBlank(string valueName)
        {
            return monthValuePrefixes.Any(p => !string.IsNullOrEmpty(m_acaDoc.Company.Get<string>($@"{p}{valueName}")));
        }

        private void IsAuthoritativeTransmittalCheckboxYES_Checked(object sender, RoutedEventArgs e)
        {
            if (((CheckBox)sender).IsChecked != true) return;
            Validate();
        }

        /// <summary>
        /// Acts on "No" for authoritative transmittal. If any dependent company data or state
        /// filing data exists, the user is asked. OK scrubs every listed field and resets the
        /// state-reporting answer to null; Cancel restores the answer to Yes. Without such data,
        /// only the state-reporting answer is reset. Validate runs at the end in every path except
        /// the initializing one.
        /// </summary>
        private void IsAuthoritativeTransmittalCheckboxNO_Checked(object sender, RoutedEventArgs e)
        {
            if (m_isInitializing) return;

            var cb = (CheckBox)sender;
            if (cb.IsChecked != true)
            {
                Validate();
                return;
            }
            
            AcaSupport.F1095C.Y2024.Company company = entity;

            bool anyStatePageHasChanged = WindowVm.StatePageManager.Pages.OfType<IStatePageUiNew>().Any(p => p.Vm.HasChanged);
            bool anyEmployeesHaveDestinationStateSet = entity.Employees.Any(emp => emp.Has("DestinationState") && !string.IsNullOrEmpty(emp.Get<string>("DestinationState").ToString()));
            // Counts only when a non-scope filing is checked and there is also a changed page or
            // an employee destination state.
            bool anyStateFilingStateIsChecked = WindowVm.StateFilings.Any(sf => !sf.IsCheckScope && sf.IsChecked.GetValueOrDefault()) && (anyStatePageHasChanged || anyEmployeesHaveDestinationStateSet);

            if (company.TotalNumberOfFormsFiled != ""
                || company.IsAggregatedAleGroupMember != null
                || company.AleMembers.Count > 0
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
                || anyStateFilingStateIsChecked)
            {
                var response = new AuthoritativeTransmittalRejectionAlertWindow() { Owner = PreparerWindow.Instance}.ShowDialog().Value;
                if (response)
                {
                    // Raised before clearing so the aggregated group and 4980H checks that the
                    // cleared values may trigger skip their prompts.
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
                    clearAllMonthlyValues("FullTimeEmpCount", null);
                    clearAllMonthlyValues("TotalEmpCount", null);
                    clearAllMonthlyValues("SafeHarbor", "");

                    try
                    {
                        // With this flag set, the state-reporting change below runs
                        // handleStateReportingChanged through the property callback with its
                        // prompt skipped and counted as OK.
                        UiState.SetManuallyChangingStateRejectionAlert(true);

                        if (anyStateFilingStateIsChecked)
                            clearAllMonthlyStateValues(empsHaveRelevantPropertiesSet: false);

                        // Null marks the question as unanswered; the line after copies whatever
                        // value the callback left into the company.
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
                else // response == false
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
        /// Ends initialization, so validation starts running from here.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            HelpIntegration.HookUiHelp(this);
            m_isInitializing = false;
        }

        /// <summary>
        /// Puts an empty entry first so the dropdown can show no selection; the result is a new
        /// collection and the source list is unchanged.
        /// </summary>
        private ObservableCollection<string> createDropdownListWithEmptySelection(ObservableCollection<string> items)
        {
            var extendedList = new List<string>() { "" };
            extendedList.AddRange(items);
            return new ObservableCollection<string>(extendedList);
        }

        private void Section4980HCheckbox_Checked(object sender, RoutedEventArgs e)
        {
            validate4980H();
            validateCompanyData();
        }

        /// <summary>
        /// Prompts when 4980H transition relief is unchecked but a monthly SafeHarbor code is set,
        /// unless the control is disabled, initializing or scrubbing. OK clears the codes and
        /// revalidates; the nested check then finds no codes and does not prompt again. Cancel
        /// re-checks the relief.
        /// </summary>
        private void validate4980H()
        {
            if (m_isInitializing) return;
            if (!IsEnabled) return;
            var company = entity;
            if (!company.HasCoeSection4980HTransitionRelief && isAnyMonthlyNotBlank("SafeHarbor") && !m_isScrubbingAuthoritativeTransmittalInfo)
            {
                var response = new Section4980HTransitionalReliefRejectionAlertWindow() { Owner = PreparerWindow.Instance }.ShowDialog().Value;
                if (response)
                {
                    clearAllMonthlyValues("SafeHarbor", "");
                    Validate();
                }
                else
                    company.HasCoeSection4980HTransitionRelief = true;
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
        /// A federal edit syncs the company; a state edit syncs each info whose VisualId equals the
        /// code. Validation then runs for that state's info and the company.
        /// </summary>
        private void MonthlyValueChangedHandler(bool isFederal, string stateCode)
        {
            if (isFederal)
            {
                EntityDefManager.Instance.RunSyncretizeHandlers(m_acaDoc.Company);
            }
            else
            {
                foreach (AcaSupport.Prototypes.StateAleMemberInfo stateAleMemberInfo in m_acaDoc.Company.StateAleMemberInfos)
                {
                    if (stateAleMemberInfo.VisualId.Equals(stateCode))
                        EntityDefManager.Instance.RunSyncretizeHandlers(stateAleMemberInfo);
                }
            }

            validateStateAleMemberInfos(stateCode);
            validateCompanyData();
        }

        /// <summary>
        /// Acts on "No" for self-insured employer when any employee has covered individuals or is
        /// employer-sponsored self-insured. OK clears that flag on every employee. It then marks
        /// covered individuals Deleted under change tracking, or empties the list otherwise. Cancel
        /// restores the Yes answer.
        /// </summary>
        private void IsSelfInsuredEmployerNO_Checked(object sender, RoutedEventArgs e)
        {
            var cb = (CheckBox)sender;
            if (cb.IsChecked != true)
            {
                Validate();
                return;
            }

            AcaSupport.F1095C.Y2024.Company company = entity;

            if (company.Employees.Any(emp => { var typedEmployee = typed(emp); return (typedEmployee.CoveredIndividuals.Any() || typedEmployee.IsEmployerSponsoredSelfInsured); }))
            {
                var response = new CoveredIndividualRejectionAlertWindow1 { Owner = PreparerWindow.Instance }.ShowDialog().Value;
                if (response)
                {
                    foreach (AcaSupport.F1095C.Y2024.Employee emp in company.Employees)
                    {
                        emp.IsEmployerSponsoredSelfInsured = false;
                        if (Entity.IsChangeTrackingEnabled)
                        {
                            foreach (var individual in emp.CoveredIndividuals)
                            {
                                individual.AcdStatus = AcdStatus.Deleted;
                            }
                        }
                        else
                        {
                            emp.CoveredIndividuals.Clear();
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
                return;

            updateAreAllEMployeesIncluded();
        }
        /// <summary>
        /// Unless the Yes box is checked, the forms-filed count is blanked; with Yes it is
        /// recomputed from the employees.
        /// </summary>
        private void updateAreAllEMployeesIncluded()
        {
            if (!chkAreAllEmployeesIncludedYES.IsChecked.GetValueOrDefault())
            {
                entity.TotalNumberOfFormsFiled = "";
            }
            else
            {
                updateTotalNumberOfFormsField(chkAreAllEmployeesIncludedYES.IsChecked.GetValueOrDefault());
            }
            validateCompanyData();
        }

        /// <summary>
        /// Recounts non-deleted employees; UpdateTarget then makes the textbox re-read its bound
        /// value.
        /// </summary>
        private void updateEmployeeCount(AcaDoc acaDoc)
        {
            // Update the Employee count field
            WindowVm.CompanyVm.EmployeeCount = acaDoc.Company.Employees.Count(e => e.AcdStatus != AcdStatus.Deleted);
            // Update the Employee count textbox binding
            BindingExpression be = BindingOperations.GetBindingExpression(txtEmployeeCount, TextBox.TextProperty);
            be?.UpdateTarget();
        }
        /// <summary>
        /// The four navigation handlers move through the page manager's pages.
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
        /// Refreshes the enabled bindings of the state filing items whenever the item source
        /// changes, and again each time the dropdown opens.
        /// </summary>
        private void ClcbStateFilings_ItemsSourceChanged(DependencyPropertyChangedEventArgs __)
        {
            CheckableListComboBoxHelpers.UpdateClcbItemsIsEnabledBindings(clcbStateFilings);
        }
        private void ClcbStateFilings_DropDownOpened(object sender, EventArgs e)
        {
            CheckableListComboBoxHelpers.UpdateClcbItemsIsEnabledBindings(clcbStateFilings);
        }
    }
}
