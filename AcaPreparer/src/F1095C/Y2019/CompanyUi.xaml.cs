/*
 * Edits the company-level part of a yearly filing in a WPF user control: it takes the company
 * entity from the window view model, shows a Federal page plus one page per checked destination
 * state, and re-runs ValidationManager checks after edits. State reporting is driven by two
 * inputs, the nullable DoStateReporting answer on the nested ViewModel and the window's
 * StateFilings check list. Handlers for both can show rejection alert dialogs and, on
 * confirmation, strip state codes from employees' DestinationState and remove state pages.
 * UiStates flags tell nested handlers to skip their own dialogs while the code itself changes
 * answers or check marks. Init sets m_isInitializing, which keeps most validation idle until
 * UserControl_Loaded clears it and validates.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using AcaSupport;
using AcaSupport.F1095C.Y2019;
using Data = AcaSupport.F1095C.Y2019;
using Prototypes = AcaSupport.Prototypes;
using WpfCollectionSelectors.Support.CustomControls;
using AcaPreparer.F1095C.Y2015;
using AcaPreparer.F1095C.Y2023;

namespace AcaPreparer.F1095C.Y2019
{
    /// <summary>
    /// Interaction logic for CompanyUi.xaml
    /// </summary>
    public partial class CompanyUi : UserControl, IProcessStepUiNew
    {
        /// <summary>
        /// Backing field for WindowVm; the property setter also subscribes handlers and reconciles
        /// state checks, so assign through the property.
        /// </summary>
        private PreparerWindow.ViewModel windowVm;
        /// <summary>
        /// Document whose Company is validated, shown in the ALE members dialog and read or written
        /// by the monthly-value helpers; set in Init.
        /// </summary>
        private AcaDoc m_acaDoc;
        /// <summary>
        /// True from the start of Init until UserControl_Loaded; while true, validateAleMembers,
        /// validateStateAleMemberInfos, validateCompanyData and the authoritative-transmittal NO
        /// handler return without doing anything.
        /// </summary>
        private bool m_isInitializing;
        /// <summary>
        /// True while the authoritative-transmittal NO handler wipes company fields, so the
        /// aggregated-group NO handler and validate4980H don't raise their own alert dialogs for
        /// values that are being cleared anyway.
        /// </summary>
        private bool m_isScrubbingAuthoritativeTransmittalInfo;

        /// <summary>
        /// Direct cast to the year-specific company type, so a company of another type throws
        /// InvalidCastException instead of returning null.
        /// </summary>
        private Data.Company GetCompany()
        {
            return (Data.Company) WindowVm.CompanyVm.Company;
        }

        /// <summary>
        /// Direct cast, like GetCompany: a prototype employee of another concrete type throws
        /// rather than yielding null.
        /// </summary>
        private Data.Employee AsEmployee(Prototypes.Employee employee)
        {
            return (Data.Employee) employee;
        }

        private Data.CoveredIndividual AsCoveredIndividual(Prototypes.CoveredIndividual coveredIndividual)
        {
            return (Data.CoveredIndividual) coveredIndividual;
        }

        // BEGIN Vm property
        public static readonly DependencyProperty VmProperty = DependencyProperty.Register(
            "Vm", typeof (CompanyUi.ViewModel),typeof(CompanyUi));

        /// <summary>
        /// Set to a fresh ViewModel in the constructor; the WindowVm setter and the state handlers
        /// dereference it, so it must not be replaced with null.
        /// </summary>
        public CompanyUi.ViewModel Vm
        {
            get { return (CompanyUi.ViewModel)GetValue(VmProperty); }
            set { SetValue(VmProperty, value); }
        }
        // END

        public class ViewModel : DependencyObject
        {
            // BEGIN IsCompanyContactEditable property
            public static DependencyProperty IsCompanyContactEditableProperty =
                DependencyProperty.Register(
                    "IsCompanyContactEditable",
                    typeof(bool),
                    typeof(CompanyUi.ViewModel)
                    , null
                    , null);
            /// <summary>
            /// Registered with no metadata, so it defaults to false until Init sets it to true.
            /// </summary>
            public bool IsCompanyContactEditable
            {
                get { return (bool)GetValue(IsCompanyContactEditableProperty); }
                set { SetValue(IsCompanyContactEditableProperty, value); }
            }
            // END

            // BEGIN CompanySafeHarborCodes property
            public static readonly DependencyProperty CompanySafeHarborCodesProperty = DependencyProperty.Register(
                "CompanySafeHarborCodes", typeof(ObservableCollection<string>), typeof(ViewModel));

            /// <summary>
            /// Safe harbor option list with a leading empty entry, built in Init; each state page
            /// added later gets this list and a two-way binding to it.
            /// </summary>
            public ObservableCollection<string> CompanySafeHarborCodes
            {
                get { return (ObservableCollection<string>)GetValue(CompanySafeHarborCodesProperty); }
                set { SetValue(CompanySafeHarborCodesProperty, value); }
            }
            // END

            public static readonly DependencyProperty DoForeignAddressesExistProperty =
                DependencyProperty.Register(
                    "DoForeignAddressesExist",
                    typeof(bool),
                    typeof(CompanyUi.ViewModel));

            /// <summary>
            /// True when any employee's CountryCode is non-empty and is neither "US" nor "USA"; the
            /// comparison is case-sensitive, so "us" counts as foreign.
            /// </summary>
            public bool DoForeignAddressesExist
            {
                get { return (bool)GetValue(DoForeignAddressesExistProperty); }
                set { SetValue(DoForeignAddressesExistProperty, value); }
            }

            public static readonly DependencyProperty DoCoveredIndividualsExistProperty =
                DependencyProperty.Register(
                    "DoCoveredIndividualsExist",
                    typeof(bool),
                    typeof(CompanyUi.ViewModel));

            /// <summary>
            /// True when any employee is flagged as employer-sponsored self-insured or already has
            /// covered individuals.
            /// </summary>
            public bool DoCoveredIndividualsExist
            {
                get { return (bool)GetValue(DoCoveredIndividualsExistProperty); }
                set { SetValue(DoCoveredIndividualsExistProperty, value); }
            }

            /// <summary>
            /// Nullable answer: true is Yes, false is No, null is unanswered. The change callback
            /// runs only when the effective value actually changes; it raises
            /// DoStateReportingChanged with old and new values, then writes the new value into the
            /// company entity of PreparerWindow.Instance, not of this control's WindowVm.
            /// </summary>
            public static DependencyProperty DoStateReportingProperty =
                DependencyProperty.Register(
                    "DoStateReporting",
                    typeof(bool?),
                    typeof(CompanyUi.ViewModel), 
                    new PropertyMetadata((s, e) => {
                        // The callback receives the DependencyObject whose value changed; the
                        // as-cast skips any object that is not this ViewModel type.
                        var vm = s as CompanyUi.ViewModel;
                        if (vm != null)
                        {
                            vm.DoStateReportingChanged?.Invoke(
                                s, 
                                new RoutedPropertyChangedEventArgs<bool?>(
                                    (bool?)e.OldValue, 
                                    (bool?)e.NewValue));
                            // Keeps the entity's "DoStateReporting" value in step with every
                            // change, including the ones the rejection logic makes when it forces
                            // the answer back to Yes.
                            PreparerWindow.Instance.Vm.CompanyVm.Entity.Set("DoStateReporting", vm.DoStateReporting);
                        }
                    }));
            public bool? DoStateReporting
            {
                get { return (bool?)GetValue(DoStateReportingProperty); }
                set { SetValue(DoStateReportingProperty, value); }
            }

            /// <summary>
            /// Registered as a bubbling routed event owned by ViewModel; the property callback
            /// raises the plain CLR event below.
            /// </summary>
            public static readonly RoutedEvent DoStateReportingChangedEvent =
                EventManager.RegisterRoutedEvent(
                    "DoStateReportingChanged",
                    RoutingStrategy.Bubble,
                    typeof(RoutedEventHandler),
                    typeof(ViewModel));
            /// <summary>
            /// Plain CLR event that the WindowVm setter subscribes to with
            /// Vm_DoStateReportingChanged.
            /// </summary>
            public event RoutedPropertyChangedEventHandler<bool?> DoStateReportingChanged;
        }

        /// <summary>
        /// Holds two re-entrancy flags for this control; ID is a new GUID string per instance, and
        /// the Get/Set helpers read and write the flags under one lock.
        /// </summary>
        internal class UiStates
        {
            public string ID { get; } = Guid.NewGuid().ToString();
            /// <summary>
            /// True only while getCanRemoveIndividualStateValue re-checks a filing itself;
            /// Vm_StateFilingsCheckChanged returns at once while it is set.
            /// </summary>
            public bool ManuallyChangingStateFilingCheck { get; set; }
            /// <summary>
            /// True while a DoStateReporting rejection dialog or the authoritative-transmittal
            /// scrub runs; getCanRemoveIndividualStateValue then treats removal as confirmed
            /// instead of asking per state.
            /// </summary>
            public bool ManuallyChangingStateRejectionAlert { get; set; }

            private readonly object locker = new object();
            internal bool GetManuallyChangingStateFilingCheck() { lock (locker) { return ManuallyChangingStateFilingCheck; } }
            internal void SetManuallyChangingStateFilingCheck(bool newValue) { lock (locker) { ManuallyChangingStateFilingCheck = newValue; } }
            internal bool GetManuallyChangingStateRejectionAlert() { lock (locker) { return ManuallyChangingStateRejectionAlert; } }
            internal void SetManuallyChangingStateRejectionAlert(bool newValue) { lock (locker) { ManuallyChangingStateRejectionAlert = newValue; } }
        }
        /// <summary>
        /// One flag holder per control instance.
        /// </summary>
        internal UiStates UiState { get; set; } = new UiStates();

        /// <summary>
        /// Thirteen prefixes, "AllYear" and the twelve month abbreviations, joined with a suffix to
        /// form company property names: "Jan" + "SafeHarbor" gives "JanSafeHarbor", so each helper
        /// below touches 13 properties.
        /// </summary>
        List<string> monthValuePrefixes = new List<string>
        {
            "AllYear",
            "Jan",
            "Feb",
            "Mar",
            "Apr",
            "May",
            "Jun",
            "Jul",
            "Aug",
            "Sep",
            "Oct",
            "Nov",
            "Dec"
        };

        /// <summary>
        /// Assigned during Init; the setter needs WindowVm.CompanyVm.Entity to be non-null at that
        /// point.
        /// </summary>
        public PreparerWindow.ViewModel WindowVm
        {
            get { return windowVm; }
            set
            {
                windowVm = value;

                // A company that already has state member infos forces the answer to Yes.
                if (((Data.Company)WindowVm.CompanyVm.Entity).StateAleMemberInfos.Count > 0)
                {
                    // Inside this branch the comparison is always true, so this assigns true; the
                    // explicit Set below writes through this WindowVm, while the callback only
                    // writes when the value changes.
                    Vm.DoStateReporting = ((Data.Company)WindowVm.CompanyVm.Entity).StateAleMemberInfos.Count > 0;
                    WindowVm.CompanyVm.Entity.Set("DoStateReporting", Vm.DoStateReporting);
                }
                // Removing before adding keeps one subscription when the setter runs more than
                // once; removing a handler that isn't attached does nothing.
                Vm.DoStateReportingChanged -= Vm_DoStateReportingChanged;
                Vm.DoStateReportingChanged += Vm_DoStateReportingChanged;
                WindowVm.StateFilingsCheckChanged -= Vm_StateFilingsCheckChanged;
                WindowVm.StateFilingsCheckChanged += Vm_StateFilingsCheckChanged;
                // Runs after the handlers are attached, so check marks set by the reconciliation
                // reach Vm_StateFilingsCheckChanged.
                verifyStateFilingChecks();
            }
        }

        // NOTE(Perf):
        // If the destination state checks are stored at the Employee level, verifying this takes quite some time.
        // Optimizations could include
        // - storing destination state checks for each destination state at the Company level, e.g. Company.DestinationStateChecks["CA"]
        
        private void verifyStateFilingChecks()
        {
            // Only checks, never unchecks: a filing outside check scope is checked when some state
            // member info's StateCode contains its code, or failing that when some employee's
            // DestinationState contains it. Matching is a case-insensitive substring test, so "CA,
            // NJ" matches both CA and NJ.
            foreach (var sf in WindowVm.StateFilings)
            {
                if (!sf.IsCheckScope)
                {
                    // A match here checks the filing and skips the slower scan over all employees.
                    if (sf.IsChecked != true && ((Data.Company)WindowVm.CompanyVm.Entity).StateAleMemberInfos.Any(r => ((string)r.Get("StateCode")).IndexOf(sf.DestinationStateCode,StringComparison.InvariantCultureIgnoreCase) >= 0))
                    {
                        sf.IsChecked = true;
                        continue;
                    }
                }
                if (!sf.IsCheckScope)
                {
                    // Fallback scan over employees; Has guards against employees that never had
                    // DestinationState set.
                    if (sf.IsChecked != true && ((Data.Company)WindowVm.CompanyVm.Entity).Employees.Any(e => e.Has("DestinationState") && ((string)e.Get("DestinationState")).IndexOf(sf.DestinationStateCode, StringComparison.InvariantCultureIgnoreCase) >= 0))
                    {
                        sf.IsChecked = true;
                    }
                }
            }
        }
        /// <summary>
        /// Reconciles state pages with the filing check marks: a checked filing without a page gets
        /// one, and an unchecked filing with a page loses it only when
        /// getCanRemoveIndividualStateValue agrees.
        /// </summary>
        private void Vm_StateFilingsCheckChanged(object sender, RoutedPropertyChangedEventArgs<bool?> e)
        {
            // Set while getCanRemoveIndividualStateValue re-checks a filing, so that change does
            // not start another reconciliation.
            if (UiState.GetManuallyChangingStateFilingCheck())
                return;
            foreach (var sfiling in WindowVm.StateFilings)
            {
                // Pages are matched by StateCode; the Federal page has StateCode "Federal", so it
                // never matches a destination state.
                var page = WindowVm.StatePageManager.Pages.FirstOrDefault(p => ((IStatePageUiNew)p).Vm.StateCode == sfiling.DestinationStateCode) as IStatePageUiNew;
                if (sfiling.IsChecked == true && page == null)
                {
                    addStateAleMemberInfoPage(sfiling.DestinationStateCode, sfiling.DestinationStateName, sfiling.DestinationStateDisplayName);
                }
                // The removal test may show a dialog, strip employee destination states or
                // re-check the filing, so it runs only for an unchecked filing that still has a
                // page.
                if (sfiling.IsChecked != true && page != null && getCanRemoveIndividualStateValue(sfiling, page))
                {
                    removeStateAleMemberInfoPage(page);
                }
            }
        }

        /// <summary>
        /// Reacts only to real value changes, because the callback fires only then.
        /// </summary>
        private void Vm_DoStateReportingChanged(object sender, RoutedPropertyChangedEventArgs<bool?> e)
        {
            handleStateReportingChanged(e.NewValue);
        }

        /// <summary>
        /// Decides whether a No or unanswered state-reporting answer may clear state data. If so,
        /// it strips state data; otherwise it forces the answer back to Yes. Example: answering No
        /// with CA checked and an employee listing CA shows the dialog when loaded; OK strips CA
        /// from employees and recomputes checks, Cancel sets DoStateReporting to true again.
        /// </summary>
        private void handleStateReportingChanged(bool?/*!*/ newValue)
        {
            // Starting outcome: only a No or unanswered value can lead to clearing, and only when
            // the helper allows it. A Yes always reaches the else branch below, which reassigns
            // true and so triggers no callback.
            bool doUpdateUi = !newValue.GetValueOrDefault() && DecisionTreeToStateControlEnabledStatusHelpers.GetCanEnableStateControl(null, null); // Returns true if there are no managed States

            // Both snapshots are taken before anything is changed, so the dialog text and the
            // later clearing reflect the data as it was.
            bool anyStatePageHasChanged = WindowVm.StatePageManager.Pages.OfType<IStatePageUiNew>().Any(p => p.Vm.HasChanged); // Using the peek view of the controls for best performance
            bool doesAnyEmployeeHaveDestinationStateSet = ((Data.Company)WindowVm.CompanyVm.Entity).Employees.Any(e => e.Has("DestinationState") && !string.IsNullOrEmpty(e.Get("DestinationState").ToString()));
            try
            {
                if (!newValue.GetValueOrDefault())
                {
                    // The dialog is considered only when a filing outside check scope is checked
                    // and there is real data to lose; otherwise doUpdateUi keeps its starting
                    // value.
                    if (WindowVm.StateFilings.Any(sf => !sf.IsCheckScope && sf.IsChecked.GetValueOrDefault()))
                    {
                        if (doesAnyEmployeeHaveDestinationStateSet || anyStatePageHasChanged)
                        {
                            // When the control is not loaded no dialog is shown and doUpdateUi
                            // keeps the value computed at the start.
                            if (this.IsLoaded)
                            {
                                // The previous flag is captured, then the flag is raised so
                                // per-state removals triggered while this runs don't ask again. If
                                // it was already raised by an outer caller, the dialog is skipped
                                // and the outcome counts as OK.
                                bool manuallyChangingStateRejectionAlert = UiState.GetManuallyChangingStateRejectionAlert();
                                UiState.SetManuallyChangingStateRejectionAlert(true);
                                // The message pieces depend on the two snapshots: with both true
                                // the main text starts "State filing information exists and
                                // employees have Destination States set even though..."; with only
                                // employees it starts "Employees have Destination States set...".
                                doUpdateUi = manuallyChangingStateRejectionAlert || new StateFilingRejectionAlertWindow
                                {
                                    Owner = PreparerWindow.Instance,
                                    MainMessageTextBlock = InlineParser.CreateTextBlockFromShortcuts(
                                        (anyStatePageHasChanged ? "State filing information exists " : "") +
                                        (doesAnyEmployeeHaveDestinationStateSet ? ((anyStatePageHasChanged ? "and e" : "E") + "mployees have Destination States set ") : "") +
                                        "even though you have selected <B>&quot;No&quot;</B> for the question <B>&quot;Are you required to submit a State ACA submission?&quot;</B> " +
                                        "This will cause a State rejection unless " + (doesAnyEmployeeHaveDestinationStateSet ? "they are" : "it is") + " removed."),
                                    OkMessageTextBlock = InlineParser.CreateTextBlockFromShortcuts(
                                        "» Select <BT>&quot;OK&quot;</BT> " +
                                        "to <U>automatically</U> remove " +
                                        (anyStatePageHasChanged ? "<UB>all</UB> <B>Monthly ALE Member Information state pages</B>" : "") +
                                        (doesAnyEmployeeHaveDestinationStateSet ? ((anyStatePageHasChanged ? " and " : "") + "<UB>all</UB> <B>Destination State check mark(s)</B> on all employees") : "") + "."),
                                    CancelMessageTextBlock = InlineParser.CreateTextBlockFromShortcuts(
                                        "» Select <BT>&quot;Cancel&quot;</BT> " +
                                        "to <U>change</U> the answer to &quot;Yes&quot;.")
                                }.ShowDialog().Value;
                            }
                        }
                    }
                }

                // ACA-418: Now clear the monthly values and state filing check marks iff it's safe to do so.
                if (doUpdateUi)
                {
                    // Clears the state pages and resets the monthly values
                    clearAllMonthlyStateValues(doesAnyEmployeeHaveDestinationStateSet);
                }
                else
                {
                    // Rejection has been initiated.
                    Vm.DoStateReporting = true;
                }
                // Runs in both branches so state-level errors reflect the outcome; it does nothing
                // while the control is still initializing.
                validateStateAleMemberInfos();
            }
            finally
            {
                // Always writes the final answer into the entity, which after a cancelled dialog
                // is true.
                WindowVm.CompanyVm.Entity.Set("DoStateReporting", Vm.DoStateReporting);
                // Closing the dropdown here runs on every outcome, including when an exception
                // leaves the try block.
                clcbStateFilings.IsDropDownOpen = false; // Sometimes when the decision tree is first loaded, the clcbStateFilings dropdown is magically already opened. This works around the issue.
                clcbStateFilings.UpdateDisplayText(); // We must refresh the displayed text as we can change the IsChecked flags without updating the displayed text
                // Cleared here regardless of its value on entry; the authoritative-transmittal
                // handler also clears it in its own finally block.
                UiState.SetManuallyChangingStateRejectionAlert(false);
            }
        }

        /// <summary>
        /// For every filing, optionally removes its code from employees' DestinationState, then
        /// sets its check mark from whether any employee still lists it, and finally returns to the
        /// first page. With the default false nothing is stripped, so a filing stays checked while
        /// any employee lists its state.
        /// </summary>
        private void clearAllMonthlyStateValues(bool /*!*/empsHaveRelevantPropertiesSet = false)
        {
            foreach (var sf in WindowVm.StateFilings)
            {
                if (empsHaveRelevantPropertiesSet)
                {
                    // Only employees whose DestinationState contains this filing's code are
                    // rewritten.
                    foreach (var emp in ((Data.Company)WindowVm.CompanyVm.Entity).Employees.Where(e => e.Has("DestinationState") && ((string)e.Get("DestinationState")).IndexOf(sf.DestinationStateCode, StringComparison.InvariantCultureIgnoreCase) >= 0))
                    {
                        var origDSVals = ((string) emp.Get("DestinationState"));
                        // The first value seen is kept; later stripping passes for other states
                        // don't overwrite it.
                        if (!emp.OriginalValueLockOverride.ContainsKey("DestinationState"))
                            emp.OriginalValueLockOverride["DestinationState"] = origDSVals;
                        
                        // Setting the Destination State on the emp here directly hooks into StateFilingDestinationStates_CollectionChanged, clearing the monthly values.
                        string[] states = origDSVals?.Split(new[] {", ", ","}, StringSplitOptions.RemoveEmptyEntries);
                        // Except also drops duplicates: "CA, NJ" becomes ["CA","NJ"], then ["NJ"],
                        // then "NJ"; "NJ, NJ, CA" stripped of CA also becomes "NJ".
                        states = states.Except(new[] { sf.DestinationStateCode }).ToArray();
                        // Rejoined with ", ", which the split above accepts along with a bare
                        // comma.
                        emp.Set("DestinationState", string.Join(", ", states));
                    }
                }

                // Check the flag. This will clear the monthly values as a by-product
                var has = ((Data.Company)WindowVm.CompanyVm.Entity).Employees.Any(e =>
                         e.Has("DestinationState") && ((string) e.Get("DestinationState"))?.IndexOf(sf.DestinationStateCode) > -1);
                // Filings in check scope keep their mark; others are set to the recomputed value,
                // which is false once stripping removed every match.
                if (!sf.IsCheckScope)
                {
                    sf.IsChecked = has;
                }
            }
            // The Federal page is inserted at index 0, so this returns to it after pages may have
            // been removed.
            WindowVm.StatePageManager.FirstPage();
        }

        /// <summary>
        /// Returns true when the page for an unchecked filing may be removed. Returns false without
        /// changes when the helper forbids removal. Otherwise it may ask, strip the code from
        /// employees, and, when data remains, re-check the filing and return false. Example:
        /// unchanged page and no employee listing the state gives true with no dialog.
        /// </summary>
        private bool getCanRemoveIndividualStateValue(DestinationStateData data, IStatePageUiNew page)
        {
            bool doUpdateUi = true;
            if (!DecisionTreeToStateControlEnabledStatusHelpers.GetCanRemoveStatePage(page.Vm.StateCode))
                return false;
            
            bool pageHasChange = page.Vm.HasChanged;
            bool stateIsSet = ((Data.Company)WindowVm.CompanyVm.Entity).Employees.Any(e => e.Has("DestinationState") && ((string)e.Get("DestinationState")).IndexOf(data.DestinationStateCode, StringComparison.InvariantCultureIgnoreCase) >= 0);

            if (!data.IsCheckScope && (pageHasChange || stateIsSet))
            {
                // Without data to lose, doUpdateUi stays true. With data, an unloaded control
                // answers false. A loaded one answers true without a dialog when either flag is
                // set, and otherwise takes the dialog result.
                doUpdateUi = this.IsLoaded
                    && (UiState.GetManuallyChangingStateFilingCheck()
                        || UiState.GetManuallyChangingStateRejectionAlert()
                        || new StateFilingRejectionAlertWindow
                        {
                            Owner = PreparerWindow.Instance,
                            SingleStateDisplayName = page.Vm.StateDisplayName,
                            MainMessageTextBlock = InlineParser.CreateTextBlockFromShortcuts(
                                (pageHasChange ? "State filing information exists " : "") +
                                (stateIsSet ? ((pageHasChange ? "and e" : "E") + "mployees have Destination States set ") : "") +
                                "for <B>" + page.Vm.StateName + "</B> even though you have unchecked <B>" + page.Vm.StateCode +
                                "</B> for the question <B>&quot;Select all states you are required to submit a State filing.&quot;</B> " +
                                "This will cause a State rejection unless " + (stateIsSet ? "they are" : "it is") + " removed."),
                            OkMessageTextBlock = InlineParser.CreateTextBlockFromShortcuts(
                                "» Select <BT>&quot;OK&quot;</BT> to <U>automatically</U> remove " +
                                (pageHasChange ? "the <B>Monthly ALE Member Information state page</B> " : "") +
                                (stateIsSet ? ((pageHasChange ? "and " : "") + "the <B>Destination State check mark(s)</B> on any employees ") : "") +
                                "for <B>" + page.Vm.StateName + "</B>."),
                            CancelMessageTextBlock = InlineParser.CreateTextBlockFromShortcuts(
                                "» Select <BT>&quot;Cancel&quot;</BT> to <U>change</U> the answer to &quot;Yes&quot;.")
                        }.ShowDialog().Value);
            }
            // Strips this state from employees only when removal was accepted; the original value
            // is recorded once per employee.
            if (doUpdateUi && stateIsSet)
            {
                foreach (var emp in ((Data.Company)WindowVm.CompanyVm.Entity).Employees.Where(e => e.Has("DestinationState") && ((string)e.Get("DestinationState")).IndexOf(data.DestinationStateCode, StringComparison.InvariantCultureIgnoreCase) >= 0))
                {
                    var origDSVals = ((string)emp.Get("DestinationState"));
                    if (!emp.OriginalValueLockOverride.ContainsKey("DestinationState"))
                        emp.OriginalValueLockOverride["DestinationState"] = origDSVals;

                    // Setting the Destination State on the emp here directly hooks into StateFilingDestinationStates_CollectionChanged, clearing the monthly values.
                    string[] states = origDSVals?.Split(new[] { ", ", "," }, StringSplitOptions.RemoveEmptyEntries);
                    // Same reduction as in clearAllMonthlyStateValues: "CA, NJ" minus "NJ" gives
                    // "CA".
                    states = states.Except(new[] { data.DestinationStateCode }).ToArray();
                    emp.Set("DestinationState", string.Join(", ", states));
                }
            }

            // Recomputed after stripping; after a cancelled dialog or in an unloaded control
            // employees still list the state, so the page stays.
            stateIsSet = ((Data.Company)WindowVm.CompanyVm.Entity).Employees.Any(e => e.Has("DestinationState") && ((string)e.Get("DestinationState")).IndexOf(data.DestinationStateCode, StringComparison.InvariantCultureIgnoreCase) >= 0);
            // Removal is allowed only when it was accepted and no employee lists the state any
            // more.
            if (doUpdateUi && !stateIsSet)
            {
                return true;
            }

            // The filing is re-checked under the flag so Vm_StateFilingsCheckChanged ignores this
            // change instead of reconciling again.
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

        /// <summary>
        /// Vm is created here because the WindowVm setter, run from Init, dereferences it.
        /// </summary>
        public CompanyUi()
        {
            InitializeComponent();
            Vm = new ViewModel();
        }

        // INTERFACE
        public void Init(AcaDoc acaDoc, PreparerWindow.ViewModel /*!*/ windowVm)
        {
            // Raised first so the validation calls reached during setup return early;
            // UserControl_Loaded lowers it.
            m_isInitializing = true;
            m_acaDoc = acaDoc;
            // The setter runs against the window's existing CompanyVm, before it is replaced just
            // below.
            WindowVm = windowVm;

            // The company is read from the old CompanyVm and then wrapped in a new
            // CompanyViewModel together with its validation errors.
            Data.Company company = GetCompany();
            WindowVm.CompanyVm = new PreparerWindow.ViewModel.CompanyViewModel
            {
                Company = company,
                ValidationErrors = company.PropertyValidationErrors,
                EmployeeCount = acaDoc.Company.Employees.Count(e => e.AcdStatus != AcdStatus.Deleted)
            };

            // Only the sidebar and editing flags are set here; the values come from the literals
            // on these lines.
            WindowVm.IsSideBarCollapsed = true;
            WindowVm.IsCoveredIndividualsEditingAvailable = false; // Omit
            Vm.IsCompanyContactEditable = true; // Omit

            DataContext = this;
            // Disabled during setup so validate4980H, which checks IsEnabled, does nothing until
            // the last line re-enables the control.
            IsEnabled = false;
            // Same test as DoForeignAddressesExist: "MX" counts as foreign; "US", "USA", "" and
            // null do not.
            company.HasForeignAddresses =
                company.Employees.Any(e =>
                {
                    string cnty = (AsEmployee(e)).CountryCode;
                    return cnty != null && cnty != "" && cnty != "US" && cnty != "USA";
                });

            Vm.DoForeignAddressesExist = company.Employees.Any(e =>
            {
                string cnty = (AsEmployee(e)).CountryCode;
                return cnty != "USA" && cnty != "US" && cnty != "" && cnty != null;
            });

            // Either a self-insured flag or any covered individual is enough.
            Vm.DoCoveredIndividualsExist = company.Employees.Any(e =>
                AsEmployee(e).IsEmployerSponsoredSelfInsured || e.CoveredIndividuals.Count > 0);

            // An unanswered value is treated as No, which leaves the stored forms count unchanged.
            updateTotalNumberOfFormsField(company.AreAllEmployeesIncluded ?? false);

            // The page manager gets its frame before the first page is added, and the Federal page
            // comes first.
            WindowVm.StatePageManager.Init(fraStatePages);
            addStateAleMemberInfoPage("Federal");
            // The option list gets a leading empty entry so a blank choice is available.
            Vm.CompanySafeHarborCodes = createDropdownListWithEmptySelection(GlobalListManager.Instance.Lists["CompanySafeHarborCodes"]);

            // Re-enabled only after all setup steps have run.
            IsEnabled = true;
        }

        // We want InitUpdate to only update potentially change-on-undo controls
        public void InitUpdate(AcaDoc acaDoc, PreparerWindow.ViewModel /*!*/windowVm)
        {
            if (WindowVm?.CompanyVm is null)
                return; // This shouldn't happen, but there was a crash log that led us to believe this could happen
            
            // Only the counts are refreshed, and only when the document has a company with an
            // employee collection.
            if (acaDoc?.Company?.Employees != null)
            {
                updateEmployeeCount(acaDoc);
                updateAreAllEMployeesIncluded();
            }
        }

        /// <summary>
        /// Adds the Federal page once, or a page for one state. A state page reuses the existing
        /// member info and view model for that state, or creates and registers new ones. Every page
        /// is then wired to this control's safe harbor list and monthly-change handler, and
        /// validation runs.
        /// </summary>
        private void addStateAleMemberInfoPage(string stateCode, string stateName = null, string stateDisplayName = null)
        {
            bool isFederal = stateCode.Equals("Federal", StringComparison.InvariantCultureIgnoreCase);
            IStatePageUiNew page;

            if (isFederal)
            {
                // A second Federal request is ignored.
                if (WindowVm.StatePageManager.Pages.OfType<StatePageUiFederal>().Any())
                    return;
                page = new StatePageUiFederal();
            }
            else
            {
                // Member info is found by case-insensitive StateCode comparison and created only
                // when missing, so re-checking a state reuses earlier data.
                var stateAleMemberInfo = WindowVm.CompanyVm.Company.StateAleMemberInfos.FirstOrDefault(s
                => stateCode.Equals((string)s.Get("StateCode"), StringComparison.InvariantCultureIgnoreCase));
                if (stateAleMemberInfo == null)
                {
                    stateAleMemberInfo = new Data.StateAleMemberInfo { StateCode = stateCode };
                    WindowVm.CompanyVm.Company.StateAleMemberInfos.Add(stateAleMemberInfo);
                }

                var viewModel = WindowVm.CompanyVm.StatePageUiViewModels.FirstOrDefault(s => ((Data.StateAleMemberInfo)s.StateAleMemberInfo).StateCode == stateCode);
                if (viewModel == null)
                {
                    viewModel = new StatePageUiViewModel
                    {
                        StateAleMemberInfo = stateAleMemberInfo,
                        StateCode = stateCode,
                        StateName = stateName,
                        StateDisplayName = stateDisplayName,
                        ValidationErrors = stateAleMemberInfo.PropertyValidationErrors,
                        IsEnabled = DecisionTreeToStateControlEnabledStatusHelpers.GetCanRemoveStatePage(stateCode),
                    };
                    WindowVm.CompanyVm.StatePageUiViewModels.Add(viewModel);
                }

                page = new StatePageUiBase(viewModel);
            }

            // Init runs first; the code, name and display name set after it replace whatever Init
            // put there, so the Federal page ends up with StateCode "Federal" and null names.
            page.Init(WindowVm);

            page.Vm.StateCode = stateCode;
            page.Vm.StateName = stateName;
            page.Vm.StateDisplayName = stateDisplayName;
            // Monthly edits on the page then trigger syncretize handlers and validation through
            // MonthlyValueChangedHandler.
            page.MonthlyValueChanged += MonthlyValueChangedHandler;
            page.Vm.CompanySafeHarborCodes = Vm.CompanySafeHarborCodes;

            // Bind this state's SafeHarborCodes
            var binding = new Binding("CompanySafeHarborCodes")
            {
                Source = page.Vm,
                Mode = BindingMode.TwoWay
            };
            // SetBinding replaces any earlier binding on this property, so Vm's list is bound only
            // to the most recently added page.
            BindingOperations.SetBinding(Vm, ViewModel.CompanySafeHarborCodesProperty, binding);

            // Federal goes to index 0; state pages go through AddPage with 2 for DC and 3 for any
            // other state.
            if (isFederal)
                WindowVm.StatePageManager.InsertPage(0, (Page)page, insertSelection: true);
            else
                WindowVm.StatePageManager.AddPage((Page)page, stateCode.Equals("DC", StringComparison.InvariantCultureIgnoreCase) ? 2 : 3, insertSelection: true);

            // Check for state-level validation errors
            validateStateAleMemberInfos();
        }

        /// <summary>
        /// Removes the page and its data only when the helper allows it or the page's entity is
        /// New. It deletes the member info, view model, page and summary errors, marking the entity
        /// Deleted under change tracking unless it is DeletedNew. Validation runs either way.
        /// </summary>
        private void removeStateAleMemberInfoPage(IStatePageUiNew /*!*/ page)
        {
            if (DecisionTreeToStateControlEnabledStatusHelpers.GetCanRemoveStatePage(page.Vm.StateCode) || page.Vm.Entity.AcdStatus == AcdStatus.New)
            {
                if (page.Vm.StateAleMemberInfo != null)
                    WindowVm.CompanyVm.Company.StateAleMemberInfos.Remove(page.Vm.StateAleMemberInfo);

                if (page.Vm != null)
                    WindowVm.CompanyVm.StatePageUiViewModels.Remove(page.Vm);

                if (Entity.IsChangeTrackingEnabled && page.Vm.Entity.AcdStatus != AcdStatus.DeletedNew)
                    page.Vm.Entity.AcdStatus = AcdStatus.Deleted;

                WindowVm.StatePageManager.RemovePage((Page)page);

                // The entity id is read after the page is removed; the summary errors stored under
                // it are dropped.
                string entityID = page.Vm.Entity.EntityId;
                ValidationManager.Instance.RemoveEntitySummaryErrors(entityID);
            }
            
            validateStateAleMemberInfos();
        }

        // INTERFACE
        public void Cleanup()
        {
        }

        // INTERFACE
        public void Validate()
        {
            // Runs the ALE member, state and 4980H checks in that order; the first two return
            // early while initializing and the last while disabled.
            validateAleMembers();
            validateStateAleMemberInfos();
            validate4980H();
        }

        // INTERFACE
        public UserControl Control
        {
            // Returns this control itself.
            get { return this; }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Opens the ALE members dialog.
            showAleMembers();
        }

        /// <summary>
        /// The dialog edits the document's company modally, and validation runs after it closes.
        /// </summary>
        private void showAleMembers()
        {
            var window = new OtherAleMembersWindow();

            window.Owner = PreparerWindow.Instance;
            window.ShowDialog(m_acaDoc.Company);
            validateAleMembers();
        }

        private void validateAleMembers()
        {
            if (m_isInitializing)
                return;

            // Member validation runs before company validation.
            ValidationManager.Instance.ValidateAllAleMembers(m_acaDoc.Company);
            ValidationManager.Instance.ValidateCompanyData(m_acaDoc.Company);
        }

        /// <summary>
        /// With a state code, validates only the member info whose StateCode matches exactly;
        /// SingleOrDefault throws when two share the code and passes null when none does. Without
        /// one, it validates every member info. Company data is validated afterwards in both cases.
        /// </summary>
        private void validateStateAleMemberInfos(string stateCode = null)
        {
            if (m_isInitializing)
                return;

            if (!string.IsNullOrEmpty(stateCode))
            {
                var stateMemberEntity = m_acaDoc.Company.StateAleMemberInfos.SingleOrDefault(s => ((string)s.Get("StateCode")).Equals(stateCode));
                ValidationManager.Instance.ValidateStateAleMemberInfoData(m_acaDoc.Company, stateMemberEntity);
            }
            else
            {
                foreach (var stateInfo in m_acaDoc.Company.StateAleMemberInfos)
                {
                    ValidationManager.Instance.ValidateStateAleMemberInfoData(m_acaDoc.Company, stateInfo);
                }
            }

            ValidationManager.Instance.ValidateCompanyData(m_acaDoc.Company);
        }

        // INTERFACE
        public void SetFocus(EntityValidationError error)
        {
            // An error with an empty property name opens the ALE members dialog instead of
            // focusing a control.
            if (error.PropertyName == "")
            {
                showAleMembers();
                return;
            }

            // Tags hold ";"-separated entries of the form "KIND|Name". Only "PROP" entries count:
            // a name containing "State" matches on the part before its first "State", so
            // "PROP|TotalEmpCountStateCA" matches "TotalEmpCount", and otherwise the whole name
            // must match.
            var control = FindVisualChild.GetAllChildren(this)
                .OfType<FrameworkElement>()
                .Where(c =>
                {
                    var tag = c.Tag;
                    if (tag == null)
                        return false;

                    string[] subTags = tag.ToString().Split(";".ToCharArray());
                    foreach (var subTag in subTags)
                    {
                        var parts = subTag.Split("|".ToCharArray());
                        if (parts.Length == 0)
                            return false;
                        if (parts[0] != "PROP")
                            continue;
                        if (parts[1].Contains("State") && parts[1].Split(new[] { "State" }, StringSplitOptions.None)[0] == error.PropertyName)
                            return true;
                        if (parts[1] == error.PropertyName)
                            return true;
                    }

                    return false;
                })
                .FirstOrDefault();

            // The first match in visual-tree order gets focus.
            if (control != null)
            {
                control.Focus();
                // The whole Tag must equal this string; only that combo also has its dropdown
                // opened.
                if (control.Tag.Equals("PROP|DoStateReportingCombo"))
                    ((CheckableListComboBox) control).IsDropDownOpen = true;
            }
        }

        // INTERFACE
        public void SetStep(ProcessStep step)
        {
        }

        /// <summary>
        /// Handles the aggregated-group NO answer. If members or monthly aggregated flags exist and
        /// no scrub is running, it asks: OK clears members and all 13 flags, and Cancel sets
        /// IsAggregatedAleGroupMember back to true. Company data is validated in every case.
        /// </summary>
        private void IsAggregatedAleGroupMemberCheckBoxNO_Checked(object sender, RoutedEventArgs e)
        {
            bool? selected = ((CheckBox)sender).IsChecked;
            // Unchecking does nothing here.
            if (!selected.Value) return;

            var company = WindowVm.CompanyVm.Company;

            if ((company.AleMembers.Count > 0 || isAnyMonthlyChecked("AggregatedGroup")) && !m_isScrubbingAuthoritativeTransmittalInfo)
            {
                var window = new AggregatedGroupRejectionAlertWindow
                {
                    Owner = PreparerWindow.Instance
                };
                if (window.ShowDialog().Value)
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

        /// <summary>
        /// Company-level validation, skipped while initializing.
        /// </summary>
        private void validateCompanyData()
        {
            if (m_isInitializing)
                return;

            ValidationManager.Instance.ValidateCompanyData(m_acaDoc.Company);
        }

        /// <summary>
        /// Only a Yes recomputes the count; the count excludes Deleted and DeletedNew employees and
        /// is stored as text. With 10 employees, one Deleted and one DeletedNew, it becomes "8".
        /// </summary>
        private void updateTotalNumberOfFormsField(bool allEmpsIncluded)
        {
            if (allEmpsIncluded)
            {
                GetCompany().TotalNumberOfFormsFiled
                    = (WindowVm.CompanyVm.Company.Employees.Count - WindowVm.CompanyVm.Company.Employees.Count(e => e.AcdStatus == AcdStatus.Deleted || e.AcdStatus == AcdStatus.DeletedNew))
                        .ToString();
            }
        }

        private void clearAllMonthlyCheckboxes(string valueName)
        {
            // Sets all 13 monthly flags for the suffix to false, e.g. "AllYearAggregatedGroup"
            // through "DecAggregatedGroup".
            monthValuePrefixes.ForEach(p => m_acaDoc.Company.Set(p + valueName, false));
        }

        private void clearAllMonthlyValues(string valueName, object newValue)
        {
            // Sets all 13 monthly values to one value: counts are reset with null and safe harbor
            // codes with "".
            monthValuePrefixes.ForEach(p => m_acaDoc.Company.Set(p + valueName, newValue));
        }

        private bool isAnyMonthlyChecked(string valueName)
        {
            // True as soon as any of the 13 monthly flags is set.
            return monthValuePrefixes.Any(p => m_acaDoc.Company.Get<bool>(p + valueName));
        }

        private bool isAnyMonthlyNotBlank(string valueName)
        {
            // A value counts as filled when it is neither null nor "".
            return monthValuePrefixes.Any(p =>
                !String.IsNullOrEmpty(m_acaDoc.Company.Get<string>(p + valueName)));
        }

        private void IsAuthoritativeTransmittalCheckboxYES_Checked(object sender, RoutedEventArgs e)
        {
            // Only checking YES triggers validation.
            bool? selected = ((CheckBox)sender).IsChecked;
            if (!selected.Value) return;

            Validate();
        }

        private void IsAuthoritativeTransmittalCheckboxNO_Checked(object sender, RoutedEventArgs e)
        {
            // Ignored during Init so loading saved answers doesn't trigger the scrub dialog.
            if (m_isInitializing) return;

            bool? selected = ((CheckBox)sender).IsChecked;
            // Unchecking NO only revalidates.
            if (!selected.Value)
            {
                Validate();
                return;
            }

            Data.Company company = GetCompany();

            // Snapshots taken before any clearing, as in handleStateReportingChanged.
            bool doesAnyStatePageHaveChanges = WindowVm.StatePageManager.Pages.OfType<IStatePageUiNew>().Any(p => p.Vm.HasChanged); // Using the peek view of the controls for best performance
            bool doesAnyEmployeeHaveDestinationState = company.Employees.Any(emp => emp.Has("DestinationState") && !string.IsNullOrEmpty(emp.Get("DestinationState").ToString()));
            // Counts the state data only under the same condition that makes
            // handleStateReportingChanged ask: a checked filing outside check scope plus changed
            // pages or employee destination states.
            bool doesAnyStateFilingCheckHavePositiveIsChecked = WindowVm.StateFilings.Any(sf => !sf.IsCheckScope && sf.IsChecked.GetValueOrDefault())
                                                                && (doesAnyStatePageHaveChanges || doesAnyEmployeeHaveDestinationState);
            // Any filled field asks for confirmation; TotalNumberOfFormsFiled counts as filled
            // whenever it is not exactly "", so null also counts.
            bool shouldShowRejectionWindow = company.TotalNumberOfFormsFiled != ""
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
                                             || doesAnyStateFilingCheckHavePositiveIsChecked;

            if (shouldShowRejectionWindow)
            {
                var window = new AuthoritativeTransmittalRejectionAlertWindow
                {
                    Owner = PreparerWindow.Instance
                };

                if (window.ShowDialog().Value)
                {
                    // Raised so the aggregated-group and 4980H handlers don't ask again for values
                    // cleared below.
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
                        // Raised so nested state handling treats removals as confirmed.
                        // clearAllMonthlyStateValues runs with the default false, so it only
                        // recomputes checks. Setting the answer to null raises the callback when
                        // the value changes, and handleStateReportingChanged then skips its dialog
                        // and strips employee destination states.
                        UiState.SetManuallyChangingStateRejectionAlert(true);
                        if (doesAnyStateFilingCheckHavePositiveIsChecked)
                        {
                            clearAllMonthlyStateValues();
                        }
                        Vm.DoStateReporting = null;
                        // Written to the company directly as well as through the property
                        // callback.
                        company.DoStateReporting = Vm.DoStateReporting;
                        validateStateAleMemberInfos();
                    }
                    finally
                    {
                        UiState.SetManuallyChangingStateRejectionAlert(false);
                    }
                    
                    validateCompanyData();
                    // Lowered only after the scrub and validation have finished.
                    m_isScrubbingAuthoritativeTransmittalInfo = false;
                }
                else
                {
                    // Cancel keeps the company marked as an authoritative transmittal.
                    company.IsAuthoritativeTransmittal = true;
                }
            }
            else
            {
                // With nothing to scrub, the state answer is still reset to unanswered.
                Vm.DoStateReporting = null;
                company.DoStateReporting = Vm.DoStateReporting;
                validateStateAleMemberInfos();
            }

            // Final validation runs on every path that reached the checked branch.
            Validate();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Help is hooked before validation; clearing the flag here is what enables validation
            // for the rest of the control's life.
            HelpIntegration.HookUiHelp(this, true);
            m_isInitializing = false;
            Validate();
        }

        /// <summary>
        /// Prepends one empty entry: ["A","B"] becomes ["","A","B"].
        /// </summary>
        private ObservableCollection<string> createDropdownListWithEmptySelection(ObservableCollection<string> items)
        {
            var l = new List<string> { "" };
            l.AddRange(items);
            return new ObservableCollection<string>(l);
        }

        // Handle Section 4980H checkbox
        private void Section4980HCheckbox_Checked(object sender, RoutedEventArgs e)
        {
            // 4980H check first, so a confirmed clearing is validated by the company check after
            // it.
            validate4980H();
            validateCompanyData();
        }

        /// <summary>
        /// Skipped while the control is disabled during Init. With no 4980H transition relief, any
        /// monthly safe harbor value and no scrub running, it asks whether to clear all 13 safe
        /// harbor values.
        /// </summary>
        private void validate4980H()
        {
            if (!IsEnabled)
                return;

            Data.Company company = GetCompany();

            if (!company.HasCoeSection4980HTransitionRelief && isAnyMonthlyNotBlank("SafeHarbor") && !m_isScrubbingAuthoritativeTransmittalInfo)
            {
                var w = new Section4980HTransitionalReliefRejectionAlertWindow { Owner = PreparerWindow.Instance };
                if (w.ShowDialog().Value) // user clicked on YES to clear monthly safe harbors
                {
                    clearAllMonthlyValues("SafeHarbor", "");
                    Validate();
                }
                else // user clicked cancel...
                {
                    company.HasCoeSection4980HTransitionRelief = true; // ...now, the Section4980H checkbox will be reverted by binding
                }
            }
        }

        /// <summary>
        /// Shared handler for checkboxes that only need company revalidation.
        /// </summary>
        private void DefaultCheckedHandler(object sender, RoutedEventArgs e)
        {
            validateCompanyData();
        }

        /// <summary>
        /// Shared handler for fields that revalidate when focus leaves them.
        /// </summary>
        private void DefaultLostFocusHandler(object sender, RoutedEventArgs e)
        {
            validateCompanyData();
        }

        /// <summary>
        /// Federal edits run the company's syncretize handlers. State edits run them for each
        /// member info whose VisualId equals the code. Then that state's info and the company are
        /// validated.
        /// </summary>
        private void MonthlyValueChangedHandler(bool isFederal, string stateCode)
        {
            // Update dependent fields
            if (isFederal)
            {
                EntityDefManager.Instance.RunSyncretizeHandlers(m_acaDoc.Company);
            }
            else
            {
                foreach (Data.StateAleMemberInfo state in m_acaDoc.Company.StateAleMemberInfos)
                {
                    if (state.VisualId.Equals(stateCode))
                        EntityDefManager.Instance.RunSyncretizeHandlers(state);
                }
            }

            // A null or empty code falls back to validating every state member info.
            validateStateAleMemberInfos(stateCode);
            validateCompanyData();
        }

        /// <summary>
        /// Handles the self-insured NO answer. If any employee has covered individuals or the
        /// self-insured flag, it asks. OK clears the flag on every employee and removes covered
        /// individuals, marking them Deleted under change tracking or clearing the collection
        /// otherwise. Cancel sets IsSelfInsuredEmployer back to true.
        /// </summary>
        private void IsSelfInsuredEmployerNO_Checked(object sender, RoutedEventArgs e)
        {
            bool? selected = ((CheckBox)sender).IsChecked;
            if (!selected.Value)
            {
                Validate();
                return;
            }
            else
            {
                Data.Company company = GetCompany();
                if (company.Employees.Any(emp => AsEmployee(emp).CoveredIndividuals.Any() || AsEmployee(emp).IsEmployerSponsoredSelfInsured))
                {
                    var window = new CoveredIndividualRejectionAlertWindow1
                    {
                        Owner = PreparerWindow.Instance
                    };
                    if (window.ShowDialog().Value)
                    {
                        foreach (Data.Employee emp in company.Employees)
                        {
                            AsEmployee(emp).IsEmployerSponsoredSelfInsured = false;
                            // With change tracking, covered individuals are marked Deleted instead
                            // of removed from the collection.
                            if (Entity.IsChangeTrackingEnabled)
                            {
                                foreach (Prototypes.CoveredIndividual covInd in emp.CoveredIndividuals)
                                {
                                    covInd.AcdStatus = AcdStatus.Deleted;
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
            }
            // Validates after the dialog path and when no data had to be cleared.
            Validate();
        }

        private void AreAllEmployeesIncluded_CheckChanged(object sender, RoutedEventArgs e)
        {
            // Ignored during Init; InitUpdate calls the update method directly.
            if (m_isInitializing)
                return;

            updateAreAllEMployeesIncluded();
        }

        private void updateAreAllEMployeesIncluded()
        {
            // No or unanswered empties the forms count; Yes recomputes it from non-deleted
            // employees.
            if (chkAreAllEmployeesIncludedYES.IsChecked != true)
                GetCompany().TotalNumberOfFormsFiled = "";
            else
            {
                updateTotalNumberOfFormsField(chkAreAllEmployeesIncludedYES.IsChecked ?? false);
            }

            validateCompanyData();
        }

        private void updateEmployeeCount(AcaDoc /*!*/ acaDoc)
        {
            // Recounted without Deleted employees, then the TextBox is told to re-read its bound
            // value; the null check skips this when the TextBox has no binding.
            WindowVm.CompanyVm.EmployeeCount = (acaDoc.Company.Employees.Count(e => e.AcdStatus != AcdStatus.Deleted));
            BindingOperations.GetBindingExpression(txtEmployeeCount, TextBox.TextProperty)?.UpdateTarget();
        }

        private void NavBar_NavigateToFirstEntity(object sender, RoutedEventArgs e)
        {
            // The four navigation handlers delegate to the page manager.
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

        private void ClcbStateFilings_ItemsSourceChanged(DependencyPropertyChangedEventArgs __)
        {
            // Item enablement bindings are refreshed whenever the item source changes and again
            // each time the dropdown opens.
            CheckableListComboBoxHelpers.UpdateClcbItemsIsEnabledBindings(clcbStateFilings);
        }

        private void ClcbStateFilings_DropDownOpened(object sender, EventArgs e)
        {
            CheckableListComboBoxHelpers.UpdateClcbItemsIsEnabledBindings(clcbStateFilings);
        }
    }
}
