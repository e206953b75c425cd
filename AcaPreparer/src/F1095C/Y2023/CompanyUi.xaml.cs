/*
 * Company page for the 2023 form year, a WPF user control. It loads the company into the window
 * view model and builds the federal page and the per-state monthly ALE member information pages.
 * It keeps three things in step: the "do state reporting" answer, the window's state-filing
 * checkboxes, and the Destination State lists stored on employees. Init must run first; it sets
 * m_isInitializing, which makes every validate helper return at once until UserControl_Loaded
 * clears it. Checkbox handlers show rejection alert dialogs, where OK clears dependent data and
 * Cancel sets the earlier answer back. UiState flags let the state handlers ignore changes this
 * code makes itself.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using AcaSupport;
using AcaSupport.F1095C.Y2023;
using AcaSupport.Prototypes;
using AcaPreparer.F1095C.Y2015;

#endregion

namespace AcaPreparer.F1095C.Y2023
{
    #region

    using CheckableListComboBoxHelpers = AcaPreparer.CheckableListComboBoxHelpers;
    using Company = AcaSupport.F1095C.Y2023.Company;
    using Employee = AcaSupport.F1095C.Y2023.Employee;
    using CoveredIndividual = AcaSupport.F1095C.Y2023.CoveredIndividual;
    using StateAleMemberInfo = AcaSupport.F1095C.Y2023.StateAleMemberInfo;
    using Res = AcaPreparer.Properties.Resources;

    #endregion

    /// <summary>
    ///     Custom UI for the <see cref="Company"/> system.
    /// </summary>
    public partial class CompanyUi : UserControl, IProcessStepUiNew
    {
        #region State

        /// <summary>
        /// Instances non-entity state (user actions) for this page across all instances.
        /// </summary>
        internal UiStates UiState { get; set; } = new UiStates();

        /// <summary>
        /// Represents the state (mostly user actions) of specific tasks occuring across all instances.
        /// </summary>
        internal class UiStates
        {
            #region ctor

            /// <summary>
            /// Represents the state (mostly user actions) of specific tasks occuring across all instances.
            /// </summary>
            public UiStates()
            { }

            #endregion

            #region State Control

            /// <summary>
            /// A unique name for this UiState.
            /// </summary>
            public string ID { get; } = Guid.NewGuid().ToString();

            /// <summary>
            /// Used to ensure that the ManuallyChangingStateFilingCheck state is not entered across threads leading
            /// to logic circularity and/or undeterministic behavior.
            /// </summary>
            private readonly object locker = new object();
            #endregion

            #region Corrective Actions

            #region ManuallyChangingStateFilingCheck

            /// <summary>
            /// Used to prevent circular logic while state filing checks are changed in code.
            /// </summary>
            public bool ManuallyChangingStateFilingCheck { get; set; }

            /// <summary>
            /// Thread safely checks the ManuallyChangingStateFilingCheck and returns results.
            /// </summary>
            /// <returns></returns>
            internal bool GetManuallyChangingStateFilingCheck()
            {
                // Both flags are read and written under the same locker object, so get and set
                // calls for either flag from different threads never overlap.
                lock (locker)
                    return ManuallyChangingStateFilingCheck;
            }

            /// <summary>
            /// Thread safely sets the ManuallyChangingStateFilingCheck.
            /// </summary>
            /// <param name="newValue"> The new value to set it to. </param>
            internal void SetManuallyChangingStateFilingCheck(bool newValue)
            {
                lock (locker)
                    ManuallyChangingStateFilingCheck = newValue;
            }
            #endregion

            #region ManuallyChangingStateRejectionAlert

            /// <summary>
            /// Used to prevent circular logic while the state rejection alert is being handled.
            /// </summary>
            public bool ManuallyChangingStateRejectionAlert { get; set; }

            /// <summary>
            /// Thread safely checks the ManuallyChangingStateRejectionAlert and returns results.
            /// </summary>
            /// <returns></returns>
            internal bool GetManuallyChangingStateRejectionAlert()
            {
                    lock (locker)
                        return ManuallyChangingStateRejectionAlert;
            }

            /// <summary>
            /// Thread safely sets the ManuallyChangingStateRejectionAlert.
            /// </summary>
            /// <param name="newValue">The new value to set it to.</param>
            internal void SetManuallyChangingStateRejectionAlert(bool newValue)
            {
                lock (locker)
                    ManuallyChangingStateRejectionAlert = newValue;
            }
            #endregion

            #endregion
        }

        #endregion
        
        #region Entity access methods

        /// <summary>
        /// Reads the company of whatever CompanyVm the window view model holds now. In Init it is
        /// read before CompanyVm is replaced, so the window must already carry a 2023 Company at
        /// that point, or the cast throws InvalidCastException.
        /// </summary>
        private Company company
        {
            get { return (Company) WindowVm.CompanyVm.Company; }
        }

        /// <summary>
        /// Downcasts a prototype employee to the 2023 type; an object of any other type throws
        /// InvalidCastException.
        /// </summary>
        private Employee employee(AcaSupport.Prototypes.Employee employee)
        {
            return (Employee) employee;
        }

        private CoveredIndividual coveredIndividual(AcaSupport.Prototypes.CoveredIndividual coveredIndividual)
        {
            return (CoveredIndividual) coveredIndividual;
        }

        #endregion

        #region Fields

        /// <summary>
        /// Document passed to Init. The validate and monthly-value helpers read the company from
        /// here rather than through WindowVm.
        /// </summary>
        private AcaDoc m_acaDoc;
        /// <summary>
        /// True from the start of Init until UserControl_Loaded. While it is set, the validate
        /// helpers, the authoritative-transmittal NO handler and the all-employees handler return
        /// without doing anything.
        /// </summary>
        private bool m_isInitializing;
        /// <summary>
        /// Raised only while the authoritative-transmittal NO handler clears company data. While it
        /// is up, the aggregated-group and 4980H checks do not open their own alerts.
        /// </summary>
        private bool m_isScrubbingAuthoritativeTransmittalInfo;

        /// <summary>
        /// Created in the constructor. It must exist before WindowVm is assigned, because the
        /// WindowVm setter reads it and subscribes to its event.
        /// </summary>
        public ViewModel Vm
        {
            get { return (ViewModel) GetValue(VmProperty); }
            set { SetValue(VmProperty, value); }
        }

        public static readonly DependencyProperty VmProperty = DependencyProperty.Register(
            "Vm", typeof(ViewModel), typeof(CompanyUi));

        private PreparerWindow.ViewModel windowVm;

        public PreparerWindow.ViewModel WindowVm
        {
            get
            {
                return windowVm;
            }
            set
            {
                // Assigning this does more than store a reference. It copies existing state
                // filings into DoStateReporting, re-subscribes both change handlers and brings the
                // filing checkboxes in line with stored data.
                windowVm = value;

                // If any State Filings exist, automatically select "yes" for the doStateReporting question.
                if (((Company)WindowVm.CompanyVm.Entity).StateAleMemberInfos.Count > 0)
                {
                    // Can only set true here. When the company has no state infos, the stored
                    // answer is left as it was.
                    Vm.DoStateReporting = (((Company)WindowVm.CompanyVm.Entity).StateAleMemberInfos.Count > 0);
                    WindowVm.CompanyVm.Entity.Set(nameof(ViewModel.DoStateReporting), Vm.DoStateReporting);
                }

                // Wire up listeners for changes.
                Vm.DoStateReportingChanged -= Vm_DoStateReportingChanged;
                Vm.DoStateReportingChanged += Vm_DoStateReportingChanged;
                // The handlers are removed before they are added, for this event and the one
                // above. Assigning WindowVm more than once, once per Init call for example,
                // therefore never leaves duplicate subscriptions.
                WindowVm.StateFilingsCheckChanged -= Vm_StateFilingsCheckChanged;
                WindowVm.StateFilingsCheckChanged += Vm_StateFilingsCheckChanged;

                // Runs after both handlers are attached.
                verifyStateFilingChecks();
            }
        }

        #endregion

        #region Added to support monthly agg code check changes

        /// <summary>
        /// Prefixes joined with a value name to form company property names. For example, "Jan" +
        /// "SafeHarbor" gives "JanSafeHarbor". The monthly helpers loop over all thirteen entries,
        /// the all-year one included.
        /// </summary>
        private List<string> monthValuePrefixes = new List<string> { "AllYear", "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec" };

        #endregion

        #region Init

        public CompanyUi()
        {
            InitializeComponent();
            // The view model is created here so the WindowVm setter, reached through Init, finds
            // it.
            Vm = new ViewModel();
        }

        #endregion

        #region State Reporting and State Indicators

        /// <summary>
        /// Checks the State Filings checkboxes for any that have Destination State checkmarks set or
        /// monthly ALE member info pages set for the individual state.
        /// </summary>
        private void verifyStateFilingChecks()
        {
            // Check State Filings checkboxes on employees.
            foreach (var sf in WindowVm.StateFilings)
            {
                // Scope entries are never touched. An unchecked filing is checked when any stored
                // state info's StateCode contains its destination code as a substring, ignoring
                // case.
                if (!sf.IsCheckScope)
                {
                    if (!sf.IsChecked.GetValueOrDefault() && ((Company)WindowVm.CompanyVm.Entity).StateAleMemberInfos.Any(r => r.Get("StateCode").ToString().IndexOf(sf.DestinationStateCode, (StringComparison.InvariantCultureIgnoreCase)) >= 0))
                    {
                        sf.IsChecked = true;
                        continue;
                    }
                }
                // Second source for unchecked filings: employee DestinationState strings, such as
                // "CA, NJ", matched by case-insensitive substring. "CA, NJ" checks both the CA and
                // the NJ filings.
                if (!sf.IsCheckScope && !sf.IsChecked.GetValueOrDefault())
                {
                    if (((Company)WindowVm.CompanyVm.Entity).Employees.Any(e => e.Has("DestinationState") && e.Get("DestinationState").ToString().IndexOf(sf.DestinationStateCode, (StringComparison.InvariantCultureIgnoreCase)) >= 0))
                    {
                        sf.IsChecked = true;
                        continue;
                    }
                }
            }
        }

        /// <summary>
        /// Watches for decision tree state filter changes.
        /// </summary>
        private void Vm_StateFilingsCheckChanged(object sender, RoutedPropertyChangedEventArgs<bool?> e)
        {
            // Returns at once while getCanRemoveIndividualStateValue re-checks a filing in code,
            // so that change does not start another add/remove pass.
            if (UiState.GetManuallyChangingStateFilingCheck())
                return;

            // Reconciles every filing, not just the one that changed. A checked filing with no
            // page gets one. An unchecked filing with a page loses it only if
            // getCanRemoveIndividualStateValue returns true.
            foreach (var sfiling in WindowVm.StateFilings)
            {
                // Matches the page by exact, case-sensitive StateCode. The explicit cast throws
                // InvalidCastException for any page that does not implement IStatePageUiNew.
                var pm = WindowVm.StatePageManager.Pages.FirstOrDefault(p => ((IStatePageUiNew) p).Vm.StateCode == sfiling.DestinationStateCode) as IStatePageUiNew;
                if (sfiling.IsChecked.GetValueOrDefault() && pm == null)
                    addStateAleMemberInfoPage(sfiling.DestinationStateCode, sfiling.DestinationStateName, sfiling.DestinationStateDisplayName);
                if (!sfiling.IsChecked.GetValueOrDefault() && pm != null &&
                    getCanRemoveIndividualStateValue(sfiling, pm))
                    removeStateAleMemberInfoPage(pm);
            }
        }

        private void Vm_DoStateReportingChanged(object sender, RoutedPropertyChangedEventArgs<bool?> e)
        {
            handleStateReportingChanged(e.NewValue);
        }

        /// <summary>
        /// Handles the care and feeding of state reporting changed events.
        /// </summary>
        /// <param name="newValue"></param>
        private void handleStateReportingChanged(bool? newValue)
        {
            // Starting outcome: true means clear the state data, false means force the answer back
            // to Yes. A null answer counts as No here. A No starts true only when the state
            // control can be enabled; otherwise the else branch below turns it back into Yes. A
            // Yes starts false, and setting Yes again changes nothing.
            var rejectionAlertRemainsVis = (!newValue.GetValueOrDefault() && DecisionTreeToStateControlEnabledStatusHelpers.GetCanEnableStateControl());

            // These variables need to be acquired here, and only here so they are up-to-date.
            var monthlyStateValuesExist = WindowVm.StatePageManager.Pages.OfType<IStatePageUiNew>().Any(p => p.Vm.HasChanged);
            // Any employee with a non-empty DestinationState counts, whichever states it names.
            var empsHaveRelevantStatesSet = ((Company)WindowVm.CompanyVm.Entity).Employees.Any(e => e.Has("DestinationState") && !string.IsNullOrEmpty(e.Get("DestinationState").ToString()
                ));
            
            // Whatever happens inside, including an exception, the finally block writes the final
            // answer to the entity, closes the filings dropdown, refreshes its text and lowers the
            // rejection-alert flag.
            try
            {
                // If they say state reporting is NO, alert them that everything will be deleted.

                // If the value is No.
                if (!newValue.GetValueOrDefault())
                {
                    {
                        // Ignore the Yes-defaulted Scopes key.
                        if (WindowVm.StateFilings.Any(sf => !sf.IsCheckScope && sf.IsChecked.GetValueOrDefault()) && 
                            (monthlyStateValuesExist || empsHaveRelevantStatesSet) && this.IsLoaded)
                        {
                            // The earlier flag value shows whether this call is nested inside
                            // another alert. Setting DoStateReporting in code re-enters this
                            // method through the property callback. A nested call skips the dialog
                            // and acts as if OK had been chosen, as happens during the
                            // authoritative-transmittal scrub.
                            bool wasManuallyChangingStateRejectionAlert = UiState.GetManuallyChangingStateRejectionAlert();
                            UiState.SetManuallyChangingStateRejectionAlert(true);

                            if (!wasManuallyChangingStateRejectionAlert)
                            {
                                var msgValue = new StateFilingRejectionAlertWindow
                                {
                                    Owner = PreparerWindow.Instance,

                                    MainMessageTextBlock = InlineParser.CreateTextBlockFromShortcuts((monthlyStateValuesExist ? "State filing information exists " : "") +
                                                                                                     ((empsHaveRelevantStatesSet) ? ((monthlyStateValuesExist ? "and e" : "E") + "mployees have Destination States set ") : "") +
                                                                                                     "even though you have selected <B>&quot;No&quot;</B> for the question <B>&quot;Are you required to submit a State ACA submission?&quot;</B> This will cause a State rejection " +
                                                                                                     "unless " + ((empsHaveRelevantStatesSet) ? "they are" : "it is") + " removed."),
                                    OkMessageTextBlock     = InlineParser.CreateTextBlockFromShortcuts("» Select <BT>&quot;OK&quot;</BT> to <U>automatically</U> remove " +
                                                                                                        ((monthlyStateValuesExist) ? "<UB>all</UB> <B>Monthly ALE Member Information state pages</B>" : "") +
                                                                                                         ((empsHaveRelevantStatesSet) ? ((monthlyStateValuesExist ? " and " : "") + "<UB>all</UB> <B>Destination State check mark(s)</B> on all employees") : "") + "."),
                                    CancelMessageTextBlock = InlineParser.CreateTextBlockFromShortcuts("» Select <BT>&quot;Cancel&quot;</BT> to <U>change</U> the answer to &quot;Yes&quot;."),
                                };

                                // OK makes the result true, so state data is cleared below. Cancel
                                // gives false, which sets the answer back to Yes.
                                rejectionAlertRemainsVis = msgValue.ShowDialog().Value;
                            }
                            else
                                rejectionAlertRemainsVis = true;
                        }
                    }
                }

                // Example: No is chosen while NJ is checked and an employee lists "NJ"; OK strips
                // NJ from employees and unchecks that filing. On Cancel, setting DoStateReporting
                // to true re-enters this method through the property callback with a Yes value,
                // which only revalidates.
                if (rejectionAlertRemainsVis)
                    clearAllMonthlyStateValues(empsHaveRelevantStatesSet);
                else
                    Vm.DoStateReporting = true;

                // Validate the inputs to alert errors.
                validateStateAleMemberInfos();
            }
            finally
            {
                // Also written here so the entity matches Vm on paths where the property callback
                // did not fire, for example when the answer was set to the value it already had.
                WindowVm.CompanyVm.Entity.Set(nameof(ViewModel.DoStateReporting), Vm.DoStateReporting);
                clcbStateFilings.IsDropDownOpen = false;
                clcbStateFilings.UpdateDisplayText();

                UiState.SetManuallyChangingStateRejectionAlert(false);
            }
        }

        /// <summary>
        /// Removes all references to Monthly ALE Member Information UI pages and Destination State check marks on Employees.
        /// </summary>
        /// <param name="empsHaveRelevantPropertiesSet"></param>
        private void clearAllMonthlyStateValues(bool empsHaveRelevantPropertiesSet = false)
        {
            // For each filing, when asked, it strips that code from every employee's
            // DestinationState list. It then sets each non-scope filing's IsChecked to whether any
            // employee still lists the code. State pages are not removed here directly.
            foreach (var sf in WindowVm.StateFilings)
            {
                // Grab all employees with checked states.
                if (empsHaveRelevantPropertiesSet)
                    foreach (var migEmp in ((Company)WindowVm.CompanyVm.Entity).Employees.Where(e => e.Has("DestinationState") 
                        && e.Get("DestinationState").ToString().IndexOf(sf.DestinationStateCode, (StringComparison.InvariantCultureIgnoreCase)) >= 0))
                    {
                        // Remove the state code.
                        var initialRecordDests = migEmp.Get("DestinationState").ToString().Split(new[] {", ", ","}, StringSplitOptions.RemoveEmptyEntries);
                        // Example: "CA, NJ,TX" splits on ", " or "," into CA, NJ and TX. Except
                        // removes NJ, also dropping repeated entries, and the join gives "CA, TX".
                        initialRecordDests = initialRecordDests.Except(new[] {sf.DestinationStateCode}).ToArray();

                        migEmp.Set("DestinationState", string.Join(", ", initialRecordDests));
                    }
                // Recomputed after stripping. This check is case-sensitive and tolerates a null
                // DestinationState through the null-conditional calls.
                var empsHaveRelevantStatesSet = ((Company)WindowVm.CompanyVm.Entity).Employees.Any(e => e.Has("DestinationState") && e.Get("DestinationState")?.ToString()?.IndexOf(sf.DestinationStateCode) > -1);

                if (!sf.IsCheckScope)
                    sf.IsChecked = empsHaveRelevantStatesSet;
            }
            
            // Go back to the first state page.
            WindowVm.StatePageManager.FirstPage();
        }

        /// <summary>
        /// Handles all decision tree and employee checkbox dependencies on data existence on this page and removes.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="page"></param>
        /// <returns></returns>
        private bool getCanRemoveIndividualStateValue(DestinationStateData data, IStatePageUiNew page)
        {
            // Returns true only when the page may go: the decision tree allows removal, any
            // existing data was confirmed for removal or none existed, and no employee still lists
            // the state. Every false result after the decision-tree check re-checks the filing in
            // code.
            bool monthlyDataReset = true;

            // If Decision Tree Text visibility and disabled logic allows removal of this state data entity.
            if (!DecisionTreeToStateControlEnabledStatusHelpers.GetCanRemoveStatePage(page.Vm.StateCode))
                return false;

            // Only this page's changes count, unlike handleStateReportingChanged, which looks at
            // every state page.
            var monthlyStateValuesExist = page.Vm.HasChanged;
            var empsHaveRelevantStatesSet = ((Company)WindowVm.CompanyVm.Entity).Employees.Any(e => e.Has("DestinationState") && !(e.Get("DestinationState").ToString().IndexOf(data.DestinationStateCode, (StringComparison.InvariantCultureIgnoreCase)) < 0));

            // Ignore the Yes-defaulted Scopes key.
            if (!data.IsCheckScope && (monthlyStateValuesExist || empsHaveRelevantStatesSet))
            {
                // When the control is not loaded, no dialog is shown. Existing data is kept and
                // the filing is re-checked below.
                if (IsLoaded)
                {
                    // While either flag is set, no dialog appears and monthlyDataReset stays true,
                    // so data is removed without asking.
                    if (!UiState.GetManuallyChangingStateFilingCheck() && !UiState.GetManuallyChangingStateRejectionAlert())
                    {
                        StateFilingRejectionAlertWindow sfiAlert = new StateFilingRejectionAlertWindow
                        {
                            Owner = PreparerWindow.Instance,
                            SingleStateDisplayName = page.Vm.StateDisplayName,
                            MainMessageTextBlock =
                                InlineParser.CreateTextBlockFromShortcuts(
                                    (monthlyStateValuesExist ? "State filing information exists " : "") +
                                    ((empsHaveRelevantStatesSet)
                                        ? ((monthlyStateValuesExist ? "and e" : "E") + "mployees have Destination States set ")
                                        : "") + "for <B>" + page.Vm.StateName + "</B>" +
                                    " even though you have unchecked <B>" + page.Vm.StateCode +
                                    "</B> for the question <B>&quot;Select all states you are required to submit a State filing.&quot;</B> This will cause " +
                                    "a State rejection unless " + ((empsHaveRelevantStatesSet) ? "they are" : "it is") +
                                    " removed."),
                            OkMessageTextBlock =
                                InlineParser.CreateTextBlockFromShortcuts(
                                    "» Select <BT>&quot;OK&quot;</BT> to <U>automatically</U> remove " +
                                    ((monthlyStateValuesExist)
                                        ? "the <B>Monthly ALE Member Information state page</B> "
                                        : "") +
                                    ((empsHaveRelevantStatesSet) ? ((monthlyStateValuesExist ? "and " : "") +
                                                                    "the <B>Destination State check mark(s)</B> on any employees ") : "") +
                                    "for <B>" + page.Vm.StateName + "</B>."),
                            CancelMessageTextBlock =
                                InlineParser.CreateTextBlockFromShortcuts(
                                    "» Select <BT>&quot;Cancel&quot;</BT> to <U>change</U> the answer to &quot;Yes&quot;."),
                        };

                        // OK allows removal. Cancel keeps the data and re-checks the filing below.
                        monthlyDataReset = sfiAlert.ShowDialog().Value;
                    }
                }
                else
                    monthlyDataReset = false;
            }

            // If they say yes to deleting the monthly data or want to override the Yes they already checked, keep it that way.
            if (monthlyDataReset && empsHaveRelevantStatesSet)
            {
                // The same stripping as in clearAllMonthlyStateValues, limited to this one state
                // code.
                foreach (var migEmp in ((Company)WindowVm.CompanyVm.Entity).Employees.Where(e => e.Has("DestinationState") && !(e.Get("DestinationState").ToString().IndexOf(data.DestinationStateCode, (StringComparison.InvariantCultureIgnoreCase)) < 0)))
                {
                    // Remove the state code.
                    var initialRecordDests = migEmp.Get("DestinationState").ToString().Split(new[] { ", ", "," }, StringSplitOptions.RemoveEmptyEntries);
                    initialRecordDests = initialRecordDests.Except(new[] { data.DestinationStateCode }).ToArray();

                    migEmp.Set("DestinationState", string.Join(", ", initialRecordDests));
                }
            }

            // Recounted after stripping, so the result depends on what remains on the employees.
            empsHaveRelevantStatesSet = ((Company)WindowVm.CompanyVm.Entity).Employees.Any(e => e.Has("DestinationState") && !(e.Get("DestinationState").ToString().IndexOf(data.DestinationStateCode, (StringComparison.InvariantCultureIgnoreCase)) < 0));
            if (monthlyDataReset && !empsHaveRelevantStatesSet)
            {
                return true;
            }
            else
            {
                try
                {
                    // The filing-check flag is raised around the re-check, so
                    // Vm_StateFilingsCheckChanged returns early if the change raises
                    // StateFilingsCheckChanged. The finally block lowers it even on error.
                    UiState.SetManuallyChangingStateFilingCheck(true);
                    data.IsChecked = true;
                }
                finally
                {
                    UiState.SetManuallyChangingStateFilingCheck(false);
                }
            }
            return false;
        }

        #endregion

        #region IProcessStepUiNew Members

        /// <summary>
        /// Must run before the control is used. It sets the initializing flag, which only
        /// UserControl_Loaded clears, and assigns WindowVm, which subscribes handlers and checks
        /// filings. It then replaces CompanyVm, computes the foreign-address and covered-individual
        /// flags, fills the forms count and adds the federal page.
        /// </summary>
        public void Init(AcaSupport.AcaDoc acaDoc, PreparerWindow.ViewModel windowVm)
        {
            m_isInitializing = true;
            m_acaDoc = acaDoc;
            WindowVm = windowVm;

            // company here still reads the previous CompanyVm, so the new view model keeps the
            // same Company object. EmployeeCount leaves out Deleted employees but counts Inactive
            // ones, unlike TotalNumberOfFormsFiled.
            var onWindowVm = new PreparerWindow.ViewModel.CompanyViewModel
            {
                Company = company,
                ValidationErrors = company.PropertyValidationErrors,
                EmployeeCount = acaDoc.Company.Employees.Count(e => !e.AcdStatus.Equals(AcdStatus.Deleted))
            };

            WindowVm.CompanyVm = onWindowVm;

            WindowVm.IsSideBarCollapsed = true;
            WindowVm.IsCoveredIndividualsEditingAvailable = false;

            Vm.IsCompanyContactEditable = true;
            DataContext = this;

            // Kept disabled while the derived values are computed. validate4980H returns early
            // while IsEnabled is false.
            this.IsEnabled = false;
            // An employee counts as foreign when CountryCode is non-empty and is neither "US" nor
            // "USA". The comparison is case-sensitive, so "us" counts as foreign.
            company.HasForeignAddresses = 
                company.Employees.Any(e => (employee(e).CountryCode != null && employee(e).CountryCode != "" && 
                    employee(e).CountryCode != "US" && employee(e).CountryCode != "USA"));
            Vm.DoForeignAddressesExist = company.Employees.Any(e =>
            {
                var cc = this.employee(e).CountryCode;
                return cc != "USA" && cc != "US" && cc != "" && cc != null;
            });

            // True when any employee is self-insured or has at least one covered individual,
            // whatever that individual's status.
            Vm.DoCoveredIndividualsExist = company.Employees.Any(e => this.employee(e).IsEmployerSponsoredSelfInsured ||
                    e.CoveredIndividuals.Count > 0);
            
            // Only writes the count when AreAllEmployeesIncluded is true. A null answer counts as
            // false and leaves the field as it was.
            updateTotalNumberOfFormsField(company.AreAllEmployeesIncluded.GetValueOrDefault());

            // Binds the page manager to the fraStatePages frame before the federal page is added
            // to it.
            WindowVm.StatePageManager.Init(fraStatePages);
            addStateAleMemberInfoPage("Federal");
            // An empty string goes first, so the dropdown can show no selection.
            Vm.CompanySafeHarborCodes = createDropdownListWithEmptySelection(GlobalListManager.Instance.Lists["CompanySafeHarborCodes"]); // CompanySafeHarborCodes list gets swapped out in code.

            IsEnabled = true;

            // Revalidate once the dashboard closes.
            if (DashboardWindow.Instance != null)
                DashboardWindow.Instance.Closed += (sender, e) =>
                {
                    Validate();
                };
        }

        public void InitUpdate(AcaDoc acaDoc, PreparerWindow.ViewModel windowVm)
        {
            // Refresh path for later visits. It does nothing unless Init has already set CompanyVm
            // and the document has an employee list. Otherwise it recounts employees and
            // recomputes the forms count.
            if (WindowVm?.CompanyVm != null)
            {
                if (acaDoc?.Company?.Employees != null)
                {
                    updateEmployeeCount(acaDoc);
                    updateAreAllEMployeesIncluded();
                }
            }
        }

        /// <summary>
        ///     Add a State Filing on the existing panel.
        /// </summary>
        /// <param name="stateName"> State name corresponding to the new State Filing. </param>
        private void addStateAleMemberInfoPage(string stateCode, string stateName = null, string stateDisplayName = null)
        {
            IStatePageUiNew statePage;
            Binding companySafeHarborCodesBinding;
            // "Federal", in any case, selects the federal page. A second federal request returns
            // before doing anything.
            var isFederal = stateCode.Equals("Federal", (StringComparison.InvariantCultureIgnoreCase));

            if (isFederal)
            {
                if (WindowVm.StatePageManager.Pages.OfType<StatePageUiFederal>().Any())
                    return;
                else
                    statePage = new StatePageUiFederal();
            }
            else
            {
                // Reuses the stored state info whose StateCode matches case-insensitively;
                // otherwise it creates one and adds it to the company. Re-checking a state whose
                // data was kept therefore brings that data back.
                AcaSupport.Prototypes.StateAleMemberInfo stateInfo = WindowVm.CompanyVm.Company.StateAleMemberInfos.FirstOrDefault(s => stateCode.Equals((string)s.Get("StateCode"), (StringComparison.InvariantCultureIgnoreCase)));
                if (stateInfo == null)
                {
                    stateInfo = new StateAleMemberInfo { StateCode = stateCode };
                    WindowVm.CompanyVm.Company.StateAleMemberInfos.Add(stateInfo);
                }

                // Page view models are cached on CompanyVm and matched by exact StateCode. A new
                // one starts enabled only when the decision tree allows removing that state.
                var vm = WindowVm.CompanyVm.StatePageUiViewModels.FirstOrDefault(s => ((StateAleMemberInfo)s.StateAleMemberInfo).StateCode == stateCode);
                if (vm == null)
                {
                    vm = new StatePageUiViewModel
                    {
                        StateAleMemberInfo = stateInfo,
                        StateCode = stateCode,
                        StateName = stateName,
                        StateDisplayName = stateDisplayName,
                        ValidationErrors = stateInfo.PropertyValidationErrors,
                        IsEnabled = DecisionTreeToStateControlEnabledStatusHelpers.GetCanRemoveStatePage(stateCode),
                    };

                    WindowVm.CompanyVm.StatePageUiViewModels.Add(vm);
                }

                statePage = new StatePageUiBase(vm);
            }

            // Code, name and display name are written again after Init, overwriting the view
            // model's values. For the federal page the names are null.
            statePage.Init(WindowVm);
            statePage.Vm.StateCode = stateCode;
            statePage.Vm.StateName = stateName;
            statePage.Vm.StateDisplayName = stateDisplayName;

            // Every page added, federal or state, reports monthly edits to
            // MonthlyValueChangedHandler.
            statePage.MonthlyValueChanged += MonthlyValueChangedHandler;

            // Bind a Binding from the child VM to the parent VM.
            companySafeHarborCodesBinding = new Binding()
            {
                Path = new PropertyPath(nameof(ViewModel.CompanySafeHarborCodes)),
                Source = statePage.Vm,
                Mode = BindingMode.TwoWay
            };

            // Every page binds the same target property. Each call replaces the earlier binding,
            // so Vm.CompanySafeHarborCodes follows the page added most recently.
            BindingOperations.SetBinding(Vm, ViewModel.CompanySafeHarborCodesProperty, companySafeHarborCodesBinding);

            // Federal is inserted at index 0 so it stays first. State pages are appended with a
            // last argument of 2 for DC and 3 for other states; the federal page gets 1.
            if (isFederal)
                WindowVm.StatePageManager.InsertPage(0, (Page)statePage, 1);
            else
                WindowVm.StatePageManager.AddPage((Page)statePage, stateCode.Equals("DC", (StringComparison.InvariantCultureIgnoreCase)) ? 2 : 3);

            // Revalidates every state info. During Init this returns at once.
            validateStateAleMemberInfos();
        }

        private void removeStateAleMemberInfoPage(IStatePageUiNew page)
        {
            // Removal goes ahead when the decision tree allows it or when the entity's status is
            // Added. Otherwise the page stays and only validation runs.
            if (DecisionTreeToStateControlEnabledStatusHelpers.GetCanRemoveStatePage(page.Vm.StateCode)
                || page.Vm.Entity.AcdStatus == AcdStatus.Added)
            {
                if (page.Vm.StateAleMemberInfo != null)
                    WindowVm.CompanyVm.Company.StateAleMemberInfos.Remove(page.Vm.StateAleMemberInfo);
                if (page.Vm != null)
                {
                    WindowVm.CompanyVm.StatePageUiViewModels.Remove(page.Vm);
                }

                if (AcaSupport.Entity.IsChangeTrackingEnabled && page.Vm.Entity.AcdStatus != AcdStatus.Inactive) // Set the change flag.  This lets it be removed it on deserialization.
                    page.Vm.Entity.AcdStatus = AcdStatus.Deleted;

                // The page leaves the manager before its summary errors, looked up by entity id,
                // are dropped.
                WindowVm.StatePageManager.RemovePage((Page)page);

                // Remove the validation summary errors of this state.
                var id = page.Vm.Entity.EntityId;
                ValidationManager.Instance.RemoveEntitySummaryErrors(id);
            }
            validateStateAleMemberInfos();
        }

        public void Cleanup()
        {
            // Nothing to clean up yet.
        }

        /// <summary>
        /// Runs ALE members, then state infos, then 4980H. On OK, validate4980H clears Safe Harbor
        /// codes and calls Validate again; that second pass finds no codes and shows no dialog.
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

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            showAleMembers();
        }

        private void showAleMembers()
        {
            var win = new OtherAleMembersWindow();
            win.Owner = PreparerWindow.Instance;
            win.ShowDialog(m_acaDoc.Company);

            // Runs after the dialog closes, whatever the user did in it.
            validateAleMembers();
        }

        private void validateAleMembers()
        {
            // Skipped during initialization, like every validate helper here.
            if (m_isInitializing)
            {
                return;
            }
            ValidationManager.Instance.ValidateAllAleMembers(m_acaDoc.Company);
            ValidationManager.Instance.ValidateCompanyData(m_acaDoc.Company);
        }

        private void validateStateAleMemberInfos(string stateCode = null)
        {
            if (m_isInitializing)
            {
                return;
            }
            // With a code, only the state info whose StateCode equals it exactly is validated.
            // SingleOrDefault throws if two infos share the code and passes null when none
            // matches. With a null or empty code, every state info is validated. Company data is
            // validated in either case.
            if (!string.IsNullOrEmpty(stateCode))
            {
                var state = m_acaDoc.Company.StateAleMemberInfos.SingleOrDefault(s => ((object) s.Get("StateCode")).Equals(stateCode));
                ValidationManager.Instance.ValidateStateAleMemberInfoData(m_acaDoc.Company, state);
            }
            else
            {
                foreach (var state in m_acaDoc.Company.StateAleMemberInfos)
                {
                    ValidationManager.Instance.ValidateStateAleMemberInfoData(m_acaDoc.Company, state);
                }
            }
            ValidationManager.Instance.ValidateCompanyData(m_acaDoc.Company);
        }

        public void SetFocus(EntityValidationError error)
        {
            // An error with an empty PropertyName opens the other-ALE-members dialog instead of
            // focusing a control.
            if (error.PropertyName == "")
            {
                showAleMembers();
                return;
            }

            // Searches every visual child for a Tag of ';'-separated tokens shaped like
            // "PROP|Name". A token matches when its name equals PropertyName, or when the name
            // contains "State" and the part before the first "State" equals it. Example:
            // "PROP|SafeHarborState" matches "SafeHarbor".
            var item =
                FindVisualChild.GetAllChildren(this).OfType<FrameworkElement>().Where(c =>
                    {
                        var c1 = c.Tag;
                        if (c1 == null)
                            return false;

                        var tokens = c1.ToString().Split(";".ToCharArray());
                        foreach (var token in tokens)
                        {
                            var pieces = token.Split("|".ToCharArray());

                            // Ill formed TokenData.
                            if (pieces.Length == 0)
                                return false;

                            if (pieces[0] != "PROP") continue;
                            if (pieces[1].Contains("State") && pieces[1].Split(new[] { "State" }, StringSplitOptions.None)[0] == error.PropertyName)
                                return true;
                            if (pieces[1] == error.PropertyName)
                                return true;
                        }
                        return false;
                    }).FirstOrDefault();
            if (item != null)
            {
                item.Focus();
                // Tag Equals matches only when the whole tag is exactly this one string; the state
                // reporting combo then also opens its dropdown.
                if (item.Tag.Equals("PROP|DoStateReportingCombo"))
                    ((WpfCollectionSelectors.Support.CustomControls.CheckableListComboBox)item).IsDropDownOpen = true;
            }
        }

        public void SetStep(ProcessStep step)
        {
        }

        private void IsAggregatedAleGroupMemberCheckBoxNO_Checked(object sender, RoutedEventArgs e)
        {
            AcaSupport.Prototypes.Company comp;
            var cb = sender as CheckBox;
            // Only the checked transition matters; an unchecking event returns here.
            if (!cb.IsChecked.Value)
                return;

            comp = WindowVm.CompanyVm.Company;
            // When other ALE members or any monthly aggregated-group box exist, the alert asks
            // before clearing them. Cancel sets the company back to an aggregated group member. No
            // alert appears during the authoritative-transmittal scrub.
            if ((comp.AleMembers.Count > 0 || isAnyMonthlyChecked("AggregatedGroup")) && !m_isScrubbingAuthoritativeTransmittalInfo)
            {
                if (new AggregatedGroupRejectionAlertWindow {Owner = PreparerWindow.Instance}.ShowDialog().Value)
                {
                    comp.AleMembers.Clear();
                    clearAllMonthlyCheckboxes("AggregatedGroup");
                    validateAleMembers();
                }
                else
                    comp.Set(nameof(Company.IsAggregatedAleGroupMember), true);
            }
            // Company data is revalidated on every checked path, whatever the dialog result.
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

        private void updateTotalNumberOfFormsField(bool allEmpsIncluded)
        {
            // Counts employees that are neither Deleted nor Inactive. Example: 50 employees with 3
            // deleted and 2 inactive gives "45". Nothing is written when the argument is false.
            if (allEmpsIncluded)
                company.TotalNumberOfFormsFiled = (WindowVm.CompanyVm.Company.Employees.Count - WindowVm.CompanyVm.Company.Employees.Count(e => e.AcdStatus == AcdStatus.Deleted || e.AcdStatus == AcdStatus.Inactive)).ToString();
        }

        private void clearAllMonthlyCheckboxes(string valueName)
        {
            // Writes false to all thirteen properties, from AllYear+valueName through
            // Dec+valueName.
            monthValuePrefixes.ForEach(p => m_acaDoc.Company.Set(p + valueName, false));
        }

        private void clearAllMonthlyValues(string valueName, object newValue)
        {
            monthValuePrefixes.ForEach(p => m_acaDoc.Company.Set(p + valueName, newValue));
        }

        private bool isAnyMonthlyChecked(string valueName)
        {
            // True when any of the thirteen month properties reads true.
            return monthValuePrefixes.Any(p => m_acaDoc.Company.Get<bool>(p + valueName, true));
        }

        private bool isAnyMonthlyNotBlank(string valueName)
        {
            // True when any of the thirteen month properties holds a non-null, non-empty string.
            return monthValuePrefixes.Any(p => !string.IsNullOrEmpty(m_acaDoc.Company.Get<string>(p + valueName, true)));
        }

        private void IsAuthoritativeTransmittalCheckboxYES_Checked(object sender, RoutedEventArgs e)
        {
            // Only the checked transition triggers validation.
            if (!((CheckBox)sender).IsChecked.Value)
                return;
            Validate();
        }

        private void IsAuthoritativeTransmittalCheckboxNO_Checked(object sender, RoutedEventArgs e)
        {
            // Returns while initializing, so no alert opens before the control has loaded.
            if (m_isInitializing)
                return;

            var cb = sender as CheckBox;
            if (!cb.IsChecked.Value)
            {
                Validate();
                return;
            }

            var comp = company;
            var monthlyStateValuesExist = WindowVm.StatePageManager.Pages.OfType<IStatePageUiNew>().Any(p => p.Vm.HasChanged);
            var empsHaveRelevantStatesSet = comp.Employees.Any(emp => emp.Has("DestinationState") && !string.IsNullOrEmpty(emp.Get("DestinationState").ToString()));
            // Uses the same test as handleStateReportingChanged: a non-scope filing is checked,
            // and either a state page has changes or an employee has a Destination State.
            var destStatesChecked = WindowVm.StateFilings.Any(sf => !sf.IsCheckScope && sf.IsChecked.GetValueOrDefault()) && (monthlyStateValuesExist || empsHaveRelevantStatesSet);

            // Any company-level answer, monthly value or checked state filing counts as data to
            // lose. If none exists, the state reporting answer is reset to null in the else branch
            // below.
            if (comp.TotalNumberOfFormsFiled != "" ||
                comp.IsAggregatedAleGroupMember != null ||
                comp.AleMembers.Count > 0 ||
                comp.AreAllEmployeesIncluded != null ||
                comp.HasCoeQualifyingOfferMethod || comp.HasCoeQualifyingOfferMethodTransitionRelief || comp.HasCoeSection4980HTransitionRelief || comp.HasCoe98PctOfferMethod ||
                isAnyMonthlyChecked("MinCovOffer") ||
                isAnyMonthlyNotBlank("FullTimeEmpCount") ||
                isAnyMonthlyNotBlank("TotalEmpCount") ||
                isAnyMonthlyChecked("AggregatedGroup") ||
                isAnyMonthlyNotBlank("SafeHarbor")
                || destStatesChecked
                )
            {
                // OK scrubs the listed data. Cancel sets IsAuthoritativeTransmittal back to true.
                if (new AuthoritativeTransmittalRejectionAlertWindow { Owner = PreparerWindow.Instance }.ShowDialog().Value)
                {
                    // Raised before anything is cleared. If these changes fire the
                    // aggregated-group or 4980H checks, those checks skip their alerts. It is
                    // lowered after validation.
                    m_isScrubbingAuthoritativeTransmittalInfo = true;

                    comp.AleMembers.Clear();
                    comp.TotalNumberOfFormsFiled = "";
                    comp.IsAggregatedAleGroupMember = null;
                    comp.AreAllEmployeesIncluded = null;

                    comp.HasCoeQualifyingOfferMethod = false;
                    comp.HasCoeQualifyingOfferMethodTransitionRelief = false;
                    comp.HasCoeSection4980HTransitionRelief = false;
                    comp.HasCoe98PctOfferMethod = false;

                    clearAllMonthlyCheckboxes("AggregatedGroup");
                    clearAllMonthlyCheckboxes("MinCovOffer");
                    clearAllMonthlyValues("FullTimeEmpCount", null);
                    clearAllMonthlyValues("TotalEmpCount", null);
                    clearAllMonthlyValues("SafeHarbor", "");

                    try
                    {
                        // With this flag up, a handleStateReportingChanged call raised by the
                        // assignment below skips its dialog and clears state data as if OK had
                        // been chosen.
                        UiState.SetManuallyChangingStateRejectionAlert(true);
                        if (destStatesChecked)
                            clearAllMonthlyStateValues();
                        // null leaves the state reporting question unanswered; the company entity
                        // gets the same value.
                        Vm.DoStateReporting = null;
                        comp.DoStateReporting = Vm.DoStateReporting;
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
                    comp.IsAuthoritativeTransmittal = true;
                }
            }
            else
            {
                Vm.DoStateReporting = null;
                comp.DoStateReporting = Vm.DoStateReporting;
                validateStateAleMemberInfos();
            }

            // Runs on every path, including after Cancel.
            Validate();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            HelpIntegration.HookUiHelp(this);
            // Loaded marks the end of initialization; from here on, the validate helpers and
            // guarded handlers do their work.
            m_isInitializing = false;
        }

        private ObservableCollection<string> createDropdownListWithEmptySelection(ObservableCollection<string> items)
        {
            // Builds a new collection with "" first; for example [A, B] becomes ["", A, B]. The
            // source collection is not changed.
            var list = new List<string>();
            list.Add("");
            list.AddRange(items);
            return new ObservableCollection<string>(list);
        }

        private void Section4980HCheckbox_Checked(object sender, RoutedEventArgs e)
        {
            validate4980H();
            validateCompanyData();
        }

        private void validate4980H()
        {
            if (m_isInitializing)
                return;
            // Also skipped while the control is disabled, which covers the stretch of Init when
            // the derived values are computed.
            if (!this.IsEnabled)
                return;

            var comp = company;
            // Here a monthly Safe Harbor code requires the 4980H transition relief box. When the
            // box is clear and any month has a code, OK clears all codes and revalidates, and
            // Cancel checks the box again. No alert appears during the authoritative-transmittal
            // scrub.
            if (!comp.HasCoeSection4980HTransitionRelief && isAnyMonthlyNotBlank("SafeHarbor") && !m_isScrubbingAuthoritativeTransmittalInfo)
            {
                if (new Section4980HTransitionalReliefRejectionAlertWindow { Owner = PreparerWindow.Instance }.ShowDialog().Value)
                {
                    clearAllMonthlyValues("SafeHarbor", "");
                    Validate();
                }
                else
                {
                    comp.HasCoeSection4980HTransitionRelief = true;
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

        private void MonthlyValueChangedHandler(bool isFederal, string stateCode)
        {
            // Federal edits run the syncretize handlers on the company. State edits run them on
            // each state info whose VisualId equals the code.
            if (isFederal)
            {
                EntityDefManager.Instance.RunSyncretizeHandlers(m_acaDoc.Company);
            }
            else
            {
                foreach (var state in m_acaDoc.Company.StateAleMemberInfos)
                {
                    if (state.VisualId.Equals(stateCode))
                    {
                        EntityDefManager.Instance.RunSyncretizeHandlers(state);
                    }
                }
            }
            // Validates only the named state, or every state when stateCode is null or empty, and
            // then the company.
            validateStateAleMemberInfos(stateCode);
            validateCompanyData();
        }

        private void IsSelfInsuredEmployerNO_Checked(object sender, RoutedEventArgs e)
        {
            var cb = sender as CheckBox;
            if (!cb.IsChecked.Value)
            {
                Validate();
                return;
            }
            var comp = company;
            // Covered individuals or a self-insured flag on any employee open the alert. Cancel
            // sets IsSelfInsuredEmployer back to true.
            if (comp.Employees.Any(emp => employee(emp).CoveredIndividuals.Any() || employee(emp).IsEmployerSponsoredSelfInsured))
            {
                if (new CoveredIndividualRejectionAlertWindow1 {Owner = PreparerWindow.Instance}.ShowDialog().Value)
                {
                    // The foreach casts each employee to the 2023 type; any other type throws
                    // InvalidCastException.
                    foreach (Employee emp in comp.Employees)
                    {
                        emp.IsEmployerSponsoredSelfInsured = false;
                        // With change tracking on, covered individuals are marked Deleted and stay
                        // in the list. Without tracking, the list is emptied.
                        if (AcaSupport.Entity.IsChangeTrackingEnabled)
                        {
                            foreach (var coveredIndividual in employee(emp).CoveredIndividuals)
                            {
                                coveredIndividual.AcdStatus = AcdStatus.Deleted;
                            }
                        }
                        else
                        {
                            employee(emp).CoveredIndividuals.Clear();
                        }
                    }
                    validateCompanyData();
                }
                else
                    comp.IsSelfInsuredEmployer = true;
            }

            Validate();
        }

        private void AreAllEmployeesIncluded_CheckChanged(object sender, RoutedEventArgs e)
        {
            // Ignored during Init, which computes the forms count itself.
            if (m_isInitializing)
                return;

            updateAreAllEMployeesIncluded();
        }

        private void updateAreAllEMployeesIncluded()
        {
            // Reads the YES checkbox rather than the entity. Unchecked or indeterminate clears the
            // count to "", and checked recomputes it.
            if (chkAreAllEmployeesIncludedYES.IsChecked.GetValueOrDefault() == false)
                company.TotalNumberOfFormsFiled = "";
            else
                updateTotalNumberOfFormsField(chkAreAllEmployeesIncludedYES.IsChecked.GetValueOrDefault());

            validateCompanyData();
        }

        private void updateEmployeeCount(AcaDoc acaDoc)
        {
            // Leaves out only Deleted employees. UpdateTarget then makes txtEmployeeCount re-read
            // the new value.
            WindowVm.CompanyVm.EmployeeCount = acaDoc.Company.Employees.Count(e => !e.AcdStatus.Equals(AcdStatus.Deleted));
            BindingExpression expression = BindingOperations.GetBindingExpression(txtEmployeeCount, TextBox.TextProperty);
            if (expression != null)
                expression.UpdateTarget();
        }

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

        private void ClcbStateFilings_ItemsSourceChanged(DependencyPropertyChangedEventArgs _)
        {
            // Item IsEnabled bindings are refreshed both when the item list changes and each time
            // the dropdown opens.
            CheckableListComboBoxHelpers.UpdateClcbItemsIsEnabledBindings(clcbStateFilings);
        }

        private void ClcbStateFilings_DropDownOpened(object sender, EventArgs e)
        {
            CheckableListComboBoxHelpers.UpdateClcbItemsIsEnabledBindings(clcbStateFilings);
        }

        /// <summary>
        /// ViewModel for CompanyUi.
        /// </summary>
        public class ViewModel : DependencyObject
        {
            public bool IsCompanyContactEditable { get { return (bool)GetValue(IsCompanyContactEditableProperty); } set { SetValue(IsCompanyContactEditableProperty, value); } }
            public static DependencyProperty IsCompanyContactEditableProperty = DependencyProperty.Register("IsCompanyContactEditable", typeof(bool), typeof(ViewModel), null);

            public static readonly DependencyProperty CompanySafeHarborCodesProperty = DependencyProperty.Register("CompanySafeHarborCodes", typeof(ObservableCollection<string>), typeof(ViewModel));
            public ObservableCollection<string> CompanySafeHarborCodes
            {
                get { return (ObservableCollection<string>)GetValue(CompanySafeHarborCodesProperty); }
                set { SetValue(CompanySafeHarborCodesProperty, value); }
            }

            public static readonly DependencyProperty DoForeignAddressesExistProperty = DependencyProperty.Register("DoForeignAddressesExist", typeof(bool), typeof(ViewModel));
            public bool DoForeignAddressesExist
            {
                get { return (bool)GetValue(DoForeignAddressesExistProperty); }
                set { SetValue(DoForeignAddressesExistProperty, value); }
            }

            public static readonly DependencyProperty DoCoveredIndividualsExistProperty = DependencyProperty.Register("DoCoveredIndividualsExist", typeof(bool), typeof(ViewModel));
            public bool DoCoveredIndividualsExist
            {
                get { return (bool)GetValue(DoCoveredIndividualsExistProperty); }
                set { SetValue(DoCoveredIndividualsExistProperty, value); }
            }

            /// <summary>
            /// The callback raises DoStateReportingChanged with the old and new values. It then
            /// writes the new value to the company entity reached through the static
            /// PreparerWindow.Instance, not this page's WindowVm. Every real change, including
            /// assignments made in code, reaches handleStateReportingChanged, while assigning an
            /// equal value fires nothing.
            /// </summary>
            public static DependencyProperty DoStateReportingProperty = DependencyProperty.Register("DoStateReporting", typeof(bool?), typeof(ViewModel),
                new PropertyMetadata((s, e) =>
                {
                    var vm = s as ViewModel;

                    // Raise the state reporting event.
                    if (vm != null)
                    {
                        vm.DoStateReportingChanged?.Invoke(s, new RoutedPropertyChangedEventArgs<bool?>((bool?)e.OldValue, (bool?)e.NewValue));
                        PreparerWindow.Instance.Vm.CompanyVm.Entity.Set(nameof(Company.DoStateReporting), vm.DoStateReporting);
                    }
                }));
            public bool? DoStateReporting { get { return (bool?)GetValue(DoStateReportingProperty); } set { SetValue(DoStateReportingProperty, value); } }

            #region DoStateReporting
            public static readonly RoutedEvent DoStateReportingChangedEvent = EventManager.RegisterRoutedEvent("DoStateReportingChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ViewModel));
            /// <summary>
            /// Handlers attach to this plain C# event, which the DoStateReporting property callback
            /// invokes.
            /// </summary>
            public event RoutedPropertyChangedEventHandler<bool?> DoStateReportingChanged;
            #endregion
        }
    }
}
