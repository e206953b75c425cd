/*
 * A WPF user control for the company step of a form-preparation window. It edits company-level
 * answers, keeps one Monthly ALE Member Information page per checked state filing (plus a federal
 * page), and runs validation through ValidationManager. Init wires the window view model, builds
 * the federal page and fills dropdowns; the WindowVm setter subscribes the state-reporting and
 * state-filing handlers, which add or remove pages and may show confirmation dialogs. The UiStates
 * flags and the m_isScrubbingAuthoritativeTransmittalInfo field tell these handlers that code, not
 * the user, is changing a value, so they skip their own dialogs. Validation is suppressed from
 * Init until the Loaded event clears m_isInitializing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Data;
using System.Windows.Markup;
using AcaSupport;
using AcaSupport.F1095C.Y2022;
using System.Collections.ObjectModel;
using WpfCollectionSelectors.Support.CustomControls;
using AcaPreparer.F1095C.Y2015;
using AcaPreparer.F1095C.Y2023;

namespace AcaPreparer.F1095C.Y2022
{		
	public partial class CompanyUi : UserControl, IProcessStepUiNew 
	{
		#region ViewModel Implementation
		/// <summary>
		/// The control's own view model, kept in a dependency property so XAML can bind to it; the
		/// constructor assigns it, and the WindowVm setter and the handlers dereference it.
		/// </summary>
		public ViewModel Vm
		{
			get { return (ViewModel)GetValue(VmProperty); }
			set { SetValue(VmProperty, value); }
		}

		public static readonly DependencyProperty VmProperty = DependencyProperty.Register(
			"Vm", typeof(ViewModel), typeof(CompanyUi));
		/// <summary>
		/// UI-only state for the company step; apart from DoStateReporting, which is mirrored into
		/// the company entity, its values live only here.
		/// </summary>
		public class ViewModel : DependencyObject
		{
			public static DependencyProperty IsCompanyContactEditableProperty = DependencyProperty.Register(
				"IsCompanyContactEditable", typeof(bool), typeof(ViewModel));
			public bool IsCompanyContactEditable
			{
				get { return (bool)GetValue(IsCompanyContactEditableProperty); }
				set { SetValue(IsCompanyContactEditableProperty, value); }
			}

			/// <summary>
			/// Filled in Init with a leading blank entry, and bound two-way to the
			/// CompanySafeHarborCodes property of a state page's view model in
			/// addStateAleMemberInfoPage.
			/// </summary>
			public static readonly DependencyProperty CompanySafeHarborCodesProperty = DependencyProperty.Register(
				"CompanySafeHarborCodes", typeof(ObservableCollection<string>), typeof(ViewModel));
			public ObservableCollection<string> CompanySafeHarborCodes
			{
				get { return (ObservableCollection<string>)GetValue(CompanySafeHarborCodesProperty); }
				set { SetValue(CompanySafeHarborCodesProperty, value); }
			}

			public static readonly DependencyProperty DoForeignAddressesExistProperty = DependencyProperty.Register(
				"DoForeignAddressesExist", typeof(bool), typeof(ViewModel));
			public bool DoForeignAddressesExist
			{
				get { return (bool)GetValue(DoForeignAddressesExistProperty); }
				set { SetValue(DoForeignAddressesExistProperty, value); }
			}

			public static readonly DependencyProperty DoCoveredIndividualsExistProperty = DependencyProperty.Register(
				"DoCoveredIndividualsExist", typeof(bool), typeof(ViewModel));
			public bool DoCoveredIndividualsExist
			{
				get { return (bool)GetValue(DoCoveredIndividualsExistProperty); }
				set { SetValue(DoCoveredIndividualsExistProperty, value); }
			}

			/// <summary>
			/// Tri-state answer to whether state reporting is required: null is unanswered (set
			/// that way by the authoritative transmittal NO path), false is No, true is Yes. The
			/// change callback raises DoStateReportingChanged and then copies the value to the
			/// company entity.
			/// </summary>
			public static DependencyProperty DoStateReportingProperty = DependencyProperty.Register(
				"DoStateReporting", typeof(bool?), typeof(ViewModel),
				new PropertyMetadata((DependencyObject s, DependencyPropertyChangedEventArgs e) =>
				{
					var vm = s as ViewModel;
					if (vm != null)
					{
						// The event runs first because its handler may set the property back to
						// true. That nested set re-enters this callback, and the outer write below
						// reads vm.DoStateReporting rather than e.NewValue, so the entity ends up
						// with the final value, e.g. true after a cancelled No.
						vm.DoStateReportingChanged?.Invoke(s, new RoutedPropertyChangedEventArgs<bool?>((bool?)e.OldValue, (bool?)e.NewValue));

						PreparerWindow.Instance.Vm.CompanyVm.Entity.Set("DoStateReporting", (object)vm.DoStateReporting);
					}
				}));
			public bool? DoStateReporting
			{
				get { return (bool?)GetValue(DoStateReportingProperty); }
				set { SetValue(DoStateReportingProperty, value); }
			}
			public static readonly RoutedEvent DoStateReportingChangedEvent = EventManager.RegisterRoutedEvent(
				"DoStateReportingChanged", RoutingStrategy.Bubble,
				typeof(RoutedEventHandler), typeof(ViewModel));
			/// <summary>
			/// Plain CLR event subscribed by the WindowVm setter; it carries the old and new
			/// answer.
			/// </summary>
			public event RoutedPropertyChangedEventHandler<bool?> DoStateReportingChanged;
		}
		#endregion

		#region UI states
		/// <summary>
		/// Flags that mark a change made by code: FilingCheck while a state filing check is being
		/// reset programmatically, RejectionAlert while a state rejection dialog is already being
		/// handled. Each accessor reads or writes under the same private lock. ID is a fresh GUID
		/// per instance.
		/// </summary>
		internal class UiStates
		{
			public string ID { get; } = Guid.NewGuid().ToString();
			public bool ManuallyChangingStateFilingCheck { get; set; } = false;
			public bool ManuallyChangingStateRejectionAlert { get; set; } = false;

			private readonly object locker = new object();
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
		internal UiStates UiState { get; set; } = new UiStates();
		#endregion

		private PreparerWindow.ViewModel windowVm;
		private AcaSupport.AcaDoc m_acaDoc;
		/// <summary>
		/// Thirteen prefixes, "AllYear" followed by the twelve months, each prepended to a value
		/// name to form a company property name, e.g. "Jan" + "SafeHarbor" gives "JanSafeHarbor".
		/// </summary>
		private List<String> monthValuePrefixes = new List<string>() 
		{
			"AllYear", "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec"
		};
		/// <summary>
		/// True from the start of Init until UserControl_Loaded; the validate methods and the
		/// authoritative transmittal handler return early while it is set.
		/// </summary>
		private bool m_isInitializing;
		/// <summary>
		/// Set while the authoritative transmittal NO path wipes company data, so the
		/// aggregated-group and section 4980H handlers that those wipes trigger skip their alert
		/// dialogs.
		/// </summary>
		private bool m_isScrubbingAuthoritativeTransmittalInfo = false;

		private Company GetCompany() => (Company)WindowVm.CompanyVm.Company;

		private Employee AsEmployee(AcaSupport.Prototypes.Employee employee) => (Employee)employee;

		private CoveredIndividual AsCoveredIndividual(AcaSupport.Prototypes.CoveredIndividual coveredIndividual) => (CoveredIndividual)coveredIndividual;

		public PreparerWindow.ViewModel WindowVm
		{
			get { return windowVm; }
			// The body reads Vm, which the constructor has already set, and reads
			// CompanyVm.Entity, so the incoming window view model must already carry a CompanyVm.
			// Handlers are removed before they are added so that assigning the property again does
			// not subscribe them twice.
			set
			{
				windowVm = value;

				if (((Company)WindowVm.CompanyVm.Entity).StateAleMemberInfos.Count > 0)
				{
					// The enclosing test makes this always true, so the setter can switch state
					// reporting on but never switches it off.
					Vm.DoStateReporting = ((Company)WindowVm.CompanyVm.Entity).StateAleMemberInfos.Count > 0;
					WindowVm.CompanyVm.Entity.Set("DoStateReporting", Vm.DoStateReporting);
				}

				Vm.DoStateReportingChanged -= Vm_DoStateReportingChanged;
				Vm.DoStateReportingChanged += Vm_DoStateReportingChanged;

				WindowVm.StateFilingsCheckChanged -= Vm_StateFilingsCheckChanged;
				WindowVm.StateFilingsCheckChanged += Vm_StateFilingsCheckChanged;
				verifyStateFilingChecks();
			}
		}
		public CompanyUi()
		{
			InitializeComponent();

			Vm = new ViewModel();
		}

		/// <summary>
		/// Checks each unchecked, non-scope state filing when a state ALE member info's StateCode
		/// or an employee's DestinationState contains the filing's code, ignoring case. For
		/// example, DestinationState "CA, NJ" checks the "nj" filing. It never unchecks a filing,
		/// and continue skips the employee test once the first test has checked it.
		/// </summary>
		private void verifyStateFilingChecks()
		{
			foreach (var sf in WindowVm.StateFilings)
			{
				if (!sf.IsCheckScope)
				{
					if (!sf.IsChecked.GetValueOrDefault())
					{
						if (((Company)WindowVm.CompanyVm.Entity).StateAleMemberInfos.Any(r => r.Get("StateCode").ToString().IndexOf(sf.DestinationStateCode, StringComparison.InvariantCultureIgnoreCase) >= 0))
						{
							sf.IsChecked = true;
							continue;
						}
					}
				}
				if (!sf.IsCheckScope)
				{
					if (!sf.IsChecked.GetValueOrDefault())
					{
						if (((Company)WindowVm.CompanyVm.Entity).Employees.Any(e => e.Has("DestinationState") && (e.Get("DestinationState").ToString().IndexOf(sf.DestinationStateCode, StringComparison.InvariantCultureIgnoreCase) >= 0)))
						{
							sf.IsChecked = true;
						}
					}
				}
			}
		}

		/// <summary>
		/// Ignored while code itself is setting a check. Otherwise it reconciles every filing with
		/// the pages: a checked filing with no page gets one, and an unchecked filing with a page
		/// loses it only if getCanRemoveIndividualStateValue agrees. Pages are matched on an exact
		/// StateCode comparison.
		/// </summary>
		private void Vm_StateFilingsCheckChanged(object sender, RoutedPropertyChangedEventArgs<bool?> e)
		{
			if (UiState.GetManuallyChangingStateFilingCheck()) return;

			foreach (var sfiling in WindowVm.StateFilings)
			{
				var page = WindowVm.StatePageManager.Pages.FirstOrDefault(p => ((IStatePageUiNew)p).Vm.StateCode == sfiling.DestinationStateCode) as IStatePageUiNew;
				if (sfiling.IsChecked.GetValueOrDefault() && page == null)
				{
					addStateAleMemberInfoPage(sfiling.DestinationStateCode, sfiling.DestinationStateName, sfiling.DestinationStateDisplayName);
				}
				if (!sfiling.IsChecked.GetValueOrDefault() && page != null
					&& getCanRemoveIndividualStateValue(sfiling, page))
				{
					removeStateAleMemberInfoPage(page);
				}
			}
		}

		private void Vm_DoStateReportingChanged(object sender, RoutedPropertyChangedEventArgs<bool?> e)
		{
			handleStateReportingChanged(e.NewValue);
		}

		/// <summary>
		/// Reacts to a change of the state reporting answer. Clearing starts out allowed only for a
		/// No or blank answer that the helper permits. If the user leaves Yes while non-scope
		/// filings are checked and state pages or employee destinations hold data, the user
		/// confirms through a dialog. On confirmation everything is cleared; otherwise the answer
		/// is forced back to Yes. A true answer also takes the else branch, which sets true again
		/// and changes nothing.
		/// </summary>
		private void handleStateReportingChanged(bool? newValue)
		{
			var isOKToClearAllMonthlyValues = !newValue.GetValueOrDefault() && DecisionTreeToStateControlEnabledStatusHelpers.GetCanEnableStateControl();

			var doStatesHaveInfo = WindowVm.StatePageManager.Pages.OfType<IStatePageUiNew>()
				.Any(p => p.Vm.HasChanged);
			var empsHaveRelevantPropertySet = ((Company)WindowVm.CompanyVm.Entity).Employees
				.Any(e => e.Has("DestinationState") && !string.IsNullOrEmpty(e.Get("DestinationState").ToString()));
			try
			{
				if (!(newValue ?? false) &&
					WindowVm.StateFilings.Any(sf => !sf.IsCheckScope && (sf.IsChecked ?? false)) &&
					(doStatesHaveInfo || empsHaveRelevantPropertySet) &&
					this.IsLoaded)
				{
					// A caller that set this flag beforehand, such as the authoritative
					// transmittal NO path, has already confirmed, so the previous value makes the
					// result true without showing a second dialog.
					var prevManualFlag = UiState.GetManuallyChangingStateRejectionAlert();
					UiState.SetManuallyChangingStateRejectionAlert(true);
					// ShowDialog returns true for OK, which allows clearing, and false for Cancel,
					// which restores Yes below.
					isOKToClearAllMonthlyValues = prevManualFlag
						? true
						: new StateFilingRejectionAlertWindow()
						{
							Owner = PreparerWindow.Instance,
							MainMessageTextBlock = InlineParser.CreateTextBlockFromShortcuts(""
								+ ((doStatesHaveInfo ? "State filing information exists " : ""))
								+ ((empsHaveRelevantPropertySet ? ((doStatesHaveInfo ? "and e" : "E") + "mployees have Destination States set ") : ""))
								+ ("even though you have selected <B>&quot;No&quot;</B> for the question <B>&quot;Are you required to submit a State ACA submission?&quot;</B> "
									+ "This will cause a State rejection unless " + (empsHaveRelevantPropertySet ? "they are" : "it is") + " removed.")),
							OkMessageTextBlock = InlineParser.CreateTextBlockFromShortcuts(
								"» Select <BT>&quot;OK&quot;</BT> to <U>automatically</U> remove "
								+ ((doStatesHaveInfo ? "<UB>all</UB> <B>Monthly ALE Member Information state pages</B>" : ""))
								+ ((empsHaveRelevantPropertySet ? ((doStatesHaveInfo ? " and " : "") + "<UB>all</UB> <B>Destination State check mark(s)</B> on all employees") : ""))
								+ ("."))
							,
							CancelMessageTextBlock = InlineParser.CreateTextBlockFromShortcuts(
								"» Select <BT>&quot;Cancel&quot;</BT> to <U>change</U> the answer to &quot;Yes&quot;."),

						}.ShowDialog().Value;
				}

				if (isOKToClearAllMonthlyValues)
				{
					clearAllMonthlyStateValues(empsHaveRelevantPropertySet);
				}
				else
				{
					Vm.DoStateReporting = true;
				}
				validateStateAleMemberInfos();
			}
			finally
			{
				// Runs even if a dialog or clearing step throws. It stores the final answer,
				// closes and refreshes the state filing dropdown, and resets the alert flag,
				// including one a caller had set.
				WindowVm.CompanyVm.Entity.Set("DoStateReporting", Vm.DoStateReporting);

				clcbStateFilings.IsDropDownOpen = false;
				clcbStateFilings.UpdateDisplayText();

				UiState.SetManuallyChangingStateRejectionAlert(false);
			}
		}

		/// <summary>
		/// For each filing it can strip the state code from every employee's comma-separated
		/// DestinationState, then sets a non-scope filing's check to whether any employee still
		/// lists that code, and finally returns the pager to the first page. For example, "CA, NJ"
		/// with NJ splits into [CA, NJ], Except leaves [CA], and the join gives "CA".
		/// </summary>
		private void clearAllMonthlyStateValues(bool empsHaveRelevantPropertiesSet = false)
		{
			foreach (var sf in WindowVm.StateFilings)
			{
				if (empsHaveRelevantPropertiesSet)
				{
					foreach (var emp in ((Company)WindowVm.CompanyVm.Entity).Employees
						.Where(e => e.Has("DestinationState") && (e.Get("DestinationState").ToString().IndexOf(sf.DestinationStateCode, StringComparison.InvariantCultureIgnoreCase) >= 0)))
					{
						// Except compares exactly, so an entry that differs from the code only in
						// case stays, and the check below then keeps that filing checked. The test
						// below also uses IndexOf without a case-insensitive comparison, unlike
						// the filter above.
						var splitData = emp.Get("DestinationState").ToString().Split(new string[] { ", ", "," }, StringSplitOptions.RemoveEmptyEntries);
						splitData = splitData.Except(new string[] { sf.DestinationStateCode }).ToArray();
						emp.Set("DestinationState", string.Join(", ", splitData));
					}
				}
				var doEmployeesHaveStateSet = ((Company)WindowVm.CompanyVm.Entity).Employees
					.Any(e => e.Has("DestinationState") && e.Get("DestinationState")?.ToString()?.IndexOf(sf.DestinationStateCode) > -1);

				if (!sf.IsCheckScope)
				{
					sf.IsChecked = doEmployeesHaveStateSet;
				}
			}

			WindowVm.StatePageManager.FirstPage();
		}

		/// <summary>
		/// Returns true when a state page may be removed. A helper veto returns false at once. If a
		/// non-scope filing has page data or employee destinations, a loaded control asks the user
		/// (or answers true when either flag marks a change made by code), while an unloaded one
		/// answers false. On approval the code is stripped from employees; if none still lists it,
		/// the result is true. Otherwise the filing is re-checked and the result is false, e.g.
		/// after Cancel the check comes back and the page stays.
		/// </summary>
		private bool getCanRemoveIndividualStateValue(DestinationStateData data, IStatePageUiNew page)
		{
			var retVal = true;

			if (!DecisionTreeToStateControlEnabledStatusHelpers.GetCanRemoveStatePage(page.Vm.StateCode)) return false;

			var doesPageHaveData = page.Vm.HasChanged;
			var doesEmployeesHaveStateSet = ((Company)WindowVm.CompanyVm.Entity).Employees
				.Any(e => e.Has("DestinationState") && (e.Get("DestinationState").ToString().IndexOf(data.DestinationStateCode, StringComparison.InvariantCultureIgnoreCase) >= 0));
			if (!data.IsCheckScope && (doesPageHaveData || doesEmployeesHaveStateSet))
			{
				retVal = this.IsLoaded
					? UiState.GetManuallyChangingStateFilingCheck() || UiState.GetManuallyChangingStateRejectionAlert()
						? true
						: new StateFilingRejectionAlertWindow()
						{
							Owner = PreparerWindow.Instance,
							SingleStateDisplayName = page.Vm.StateDisplayName,
							MainMessageTextBlock = InlineParser.CreateTextBlockFromShortcuts(""
								+ ((doesPageHaveData ? "State filing information exists " : ""))
								+ ((doesEmployeesHaveStateSet ? ((doesPageHaveData ? "and e" : "E") + "mployees have Destination States set ") : ""))
								+ ("for <B>" + page.Vm.StateName + "</B> even though you have unchecked <B>" + page.Vm.StateCode
									+ "</B> for the question <B>&quot;Select all states you are required to submit a State filing.&quot;</B> "
									+ "This will cause a State rejection unless " + (doesEmployeesHaveStateSet ? "they are" : "it is") + " removed.")),
							OkMessageTextBlock = InlineParser.CreateTextBlockFromShortcuts(
								"» Select <BT>&quot;OK&quot;</BT> to <U>automatically</U> remove "
								+ ((doesPageHaveData ? "the <B>Monthly ALE Member Information state page</B> " : ""))
								+ ((doesEmployeesHaveStateSet ? ((doesPageHaveData ? "and " : "") + "the <B>Destination State check mark(s)</B> on any employees ") : ""))
								+ ("for <B>" + page.Vm.StateName + "</B>."))
							,
							CancelMessageTextBlock = InlineParser.CreateTextBlockFromShortcuts(
								"» Select <BT>&quot;Cancel&quot;</BT> to <U>change</U> the answer to &quot;Yes&quot;."),
						}.ShowDialog().Value
					: false;
			}

			if (retVal && doesEmployeesHaveStateSet)
			{
				foreach (var emp in ((Company)WindowVm.CompanyVm.Entity).Employees
					.Where(e => e.Has("DestinationState") && (e.Get("DestinationState").ToString().IndexOf(data.DestinationStateCode, StringComparison.InvariantCultureIgnoreCase) >= 0)))
				{
					var splitData = emp.Get("DestinationState").ToString().Split(new string[] { ", ", "," }, StringSplitOptions.RemoveEmptyEntries);
					splitData = splitData.Except(new string[] { data.DestinationStateCode }).ToArray();
					emp.Set("DestinationState", string.Join(", ", splitData));
				}
			}
			doesEmployeesHaveStateSet = ((Company)WindowVm.CompanyVm.Entity).Employees
				.Any(e => e.Has("DestinationState") && (e.Get("DestinationState").ToString().IndexOf(data.DestinationStateCode, StringComparison.InvariantCultureIgnoreCase) >= 0));
			if (retVal && !doesEmployeesHaveStateSet) return true;
			try
			{
				// With this flag set, Vm_StateFilingsCheckChanged returns at once, so re-checking
				// the filing cannot start another add or remove pass.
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
		/// Order matters: the initializing flag goes first so that validation stays quiet. The
		/// WindowVm setter runs against the incoming CompanyVm, which is then replaced by a new
		/// CompanyViewModel for the same company whose employee count excludes Deleted records. The
		/// control stays disabled while the federal page and the safe-harbor list are built.
		/// </summary>
		public void Init(AcaDoc acaDoc, PreparerWindow.ViewModel windowVm)
		{
			m_isInitializing = true;

			m_acaDoc = acaDoc;

			WindowVm = windowVm;
			var company = GetCompany();
			WindowVm.CompanyVm = new PreparerWindow.ViewModel.CompanyViewModel()
			{
				Company = company,
				ValidationErrors = company.PropertyValidationErrors,
				EmployeeCount = acaDoc.Company.Employees.Count(x => x.AcdStatus != AcaSupport.AcdStatus.Deleted)
			};
			WindowVm.IsSideBarCollapsed = true;
			WindowVm.IsCoveredIndividualsEditingAvailable = false;

			Vm.IsCompanyContactEditable = true;

			this.DataContext = this;
			this.IsEnabled = false; //disabled until entities are loaded

			// An employee's address counts as foreign when CountryCode is neither null, empty,
			// "US" nor "USA", e.g. "CA" is foreign and "US" is not; the same test fills both the
			// company flag and the view model flag.
			company.HasForeignAddresses = company.Employees.Any(e => { var c = AsEmployee(e).CountryCode; return ((c != null) && (c != "") && (c != "US") && (c != "USA")); });
			Vm.DoForeignAddressesExist = company.Employees.Any(e => { var c = AsEmployee(e).CountryCode; return ((c != "USA") && (c != "US") && (c != "") && (c != null)); });
			Vm.DoCoveredIndividualsExist = company.Employees.Any(e => AsEmployee(e).IsEmployerSponsoredSelfInsured || e.CoveredIndividuals.Count > 0);

			// A null AreAllEmployeesIncluded counts as false, which leaves TotalNumberOfFormsFiled
			// unchanged.
			updateTotalNumberOfFormsField(company.AreAllEmployeesIncluded.GetValueOrDefault());

			WindowVm.StatePageManager.Init(fraStatePages);
			addStateAleMemberInfoPage("Federal");
			// Assigned after the federal page's binding exists; because that binding is two-way,
			// the list flows to the page's view model.
			Vm.CompanySafeHarborCodes = createDropdownListWithEmptySelection(GlobalListManager.Instance.Lists["CompanySafeHarborCodes"]);

			this.IsEnabled = true;

			// Revalidates whenever the dashboard window closes; each call to Init attaches another
			// handler.
			if (DashboardWindow.Instance != null)
				DashboardWindow.Instance.Closed += (sender, ev) =>
				{
					Validate();
				};
		}

		/// <summary>
		/// Refreshes the employee count and the forms total only after Init has created CompanyVm
		/// and when the document has an employee list.
		/// </summary>
		public void InitUpdate(AcaDoc acaDoc, PreparerWindow.ViewModel windowVm)
		{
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
		/// For "Federal" (any case) a federal page is created once and inserted at index 0; a
		/// repeat call returns early, without validating. For a state, the code finds or creates
		/// the company's StateAleMemberInfo (matching the code case-insensitively) and the matching
		/// StatePageUiViewModel (matching it exactly), whose IsEnabled comes from the helper. The
		/// page is then initialized, named, hooked to monthly changes, bound and added. The federal
		/// page gets null names.
		/// </summary>
		private void addStateAleMemberInfoPage(string stateCode, string stateName = null, string stateDisplayName = null)
		{
			var isFederal = stateCode.Equals("Federal", StringComparison.InvariantCultureIgnoreCase);
			IStatePageUiNew page;
			if (isFederal)
			{
				// page already exists
				if (WindowVm.StatePageManager.Pages.OfType<StatePageUiFederal>().Any()) return;

				page = new StatePageUiFederal();
			}
			else
			{
				var statePageAleMemberInfo2 = WindowVm.CompanyVm.Company.StateAleMemberInfos.FirstOrDefault(s => stateCode.Equals((string)s.Get("StateCode"), StringComparison.InvariantCultureIgnoreCase));
				if (statePageAleMemberInfo2 == null)
				{
					statePageAleMemberInfo2 = new StateAleMemberInfo() { StateCode = stateCode };
					WindowVm.CompanyVm.Company.StateAleMemberInfos.Add(statePageAleMemberInfo2);
				}

				var stateAleMemberInfo = WindowVm.CompanyVm.StatePageUiViewModels.FirstOrDefault(s => ((StateAleMemberInfo)s.StateAleMemberInfo).StateCode == stateCode);
				if (stateAleMemberInfo == null)
				{
					stateAleMemberInfo = new StatePageUiViewModel()
					{
						StateAleMemberInfo = statePageAleMemberInfo2,
						StateCode = stateCode,
						StateName = stateName,
						StateDisplayName = stateDisplayName,
						ValidationErrors = statePageAleMemberInfo2.PropertyValidationErrors,
						IsEnabled = DecisionTreeToStateControlEnabledStatusHelpers.GetCanRemoveStatePage(stateCode)
					};
					WindowVm.CompanyVm.StatePageUiViewModels.Add(stateAleMemberInfo);
				}

				page = new StatePageUiBase(stateAleMemberInfo);
			}

			page.Init(WindowVm);
			page.Vm.StateCode = stateCode;
			page.Vm.StateName = stateName;
			page.Vm.StateDisplayName = stateDisplayName;
			page.MonthlyValueChanged += MonthlyValueChangedHandler;

			// Each call rebinds Vm.CompanySafeHarborCodes to the page just added, replacing the
			// previous binding, so the most recent page is the binding source.
			var binding = new Binding()
			{
				Path = new PropertyPath("CompanySafeHarborCodes"),
				Source = page.Vm,
				Mode = BindingMode.TwoWay
			};
			BindingOperations.SetBinding(this.Vm, ViewModel.CompanySafeHarborCodesProperty, binding);

			if (isFederal)
			{
				WindowVm.StatePageManager.InsertPage(0, (Page)page, 1, true);
			}
			else
			{
				// "DC" passes 2 to AddPage where every other state passes 3.
				WindowVm.StatePageManager.AddPage((Page)page, stateCode.Equals("DC", StringComparison.InvariantCultureIgnoreCase) ? 2 : 3);
			}
			validateStateAleMemberInfos();
		}

		/// <summary>
		/// Removal proceeds when the helper allows it or the entity is New. It drops the info from
		/// the company and the view model from the list, marks the entity Deleted under change
		/// tracking unless it is FailedToImport, removes the page and clears the entity's summary
		/// errors. State infos are revalidated whether or not the page was removed.
		/// </summary>
		private void removeStateAleMemberInfoPage(IStatePageUiNew page)
		{
			if (DecisionTreeToStateControlEnabledStatusHelpers.GetCanRemoveStatePage(page.Vm.StateCode)
				|| page.Vm.Entity.AcdStatus == AcdStatus.New)
			{
				if ((AcaSupport.Entity)page.Vm.StateAleMemberInfo != null)
				{
					WindowVm.CompanyVm.Company.StateAleMemberInfos.Remove(page.Vm.StateAleMemberInfo);
				}
				if (page.Vm != null)
				{
					WindowVm.CompanyVm.StatePageUiViewModels.Remove(page.Vm);
				}

				if (AcaSupport.Entity.IsChangeTrackingEnabled)
				{
					if (page.Vm.Entity.AcdStatus != AcaSupport.AcdStatus.FailedToImport)
					{
						page.Vm.Entity.AcdStatus = AcaSupport.AcdStatus.Deleted;
					}
				}

				WindowVm.StatePageManager.RemovePage((Page)page);

				var entityId = page.Vm.Entity.EntityId;
				ValidationManager.Instance.RemoveEntitySummaryErrors(entityId);
			}
			validateStateAleMemberInfos();
		}

		#region IProcessStep Members
		public void Cleanup()
		{
		}

		/// <summary>
		/// Runs the ALE member, state info and section 4980H checks in that order; during
		/// initialization each check returns early.
		/// </summary>
		public void Validate()
		{
			validateAleMembers();
			validateStateAleMemberInfos();
			validate4980H();
		}

		public UserControl Control => this;

		#endregion

		#region UI Event Handlers
		private void Button_Click(object sender, RoutedEventArgs e)
		{
			showAleMembers();
		}
		#endregion

		/// <summary>
		/// The dialog edits the company's other ALE members; validation afterwards picks up
		/// whatever the user changed.
		/// </summary>
		private void showAleMembers()
		{
			var wnd = new OtherAleMembersWindow();
			wnd.Owner = PreparerWindow.Instance;
			wnd.ShowDialog(m_acaDoc.Company);

			validateAleMembers();
		}

		private void validateAleMembers()
		{
			if (m_isInitializing) return;

			ValidationManager.Instance.ValidateAllAleMembers(m_acaDoc.Company);
			ValidationManager.Instance.ValidateCompanyData(m_acaDoc.Company);
		}

		/// <summary>
		/// With a code, it validates only the info whose StateCode equals it; SingleOrDefault
		/// passes null when none matches. A null or empty code validates every info. Company data
		/// is validated in both cases.
		/// </summary>
		private void validateStateAleMemberInfos(string stateCode = null)
		{
			if (m_isInitializing) return;

			if (!string.IsNullOrEmpty(stateCode))
			{
				var info = m_acaDoc.Company.StateAleMemberInfos.SingleOrDefault(s => s.Get("StateCode").Equals(stateCode));
				ValidationManager.Instance.ValidateStateAleMemberInfoData(m_acaDoc.Company, info);
			}
			else
			{
				foreach (var info in m_acaDoc.Company.StateAleMemberInfos)
				{
					ValidationManager.Instance.ValidateStateAleMemberInfoData(m_acaDoc.Company, info);
				}
			}
			ValidationManager.Instance.ValidateCompanyData(m_acaDoc.Company);
		}

		/// <summary>
		/// An empty PropertyName opens the ALE members dialog. Otherwise it focuses the first
		/// element whose Tag, split on ';', holds "PROP|name", where name equals the error's
		/// property or the text before the first "State" in name equals it. For example,
		/// "PROP|XStateY" matches property "X". The state reporting combo also gets its dropdown
		/// opened.
		/// </summary>
		public void SetFocus(EntityValidationError error)
		{
			if (error.PropertyName == "")
			{
				showAleMembers();
				return;
			}

			var tagKey = "PROP|";

			var control = FindVisualChild.GetAllChildren(this)
				.OfType<FrameworkElement>()
				.Where(c =>
				{
					var tags = c.Tag;
					if (tags == null) return false;

					var tagStrings = tags.ToString().Split(";".ToCharArray());
					foreach (var tagString in tagStrings)
					{
						var customTag = tagString.Split("|".ToCharArray());
						if (customTag.Length == 0) return false;

						if (customTag[0] == "PROP")
						{
							if (customTag[1].Contains("State") && customTag[1].Split(new string[] { "State" }, StringSplitOptions.None)[0] == error.PropertyName)
							{
								return true;
							}
							else if (customTag[1] == error.PropertyName)
							{
								return true;
							}
						}
					}
					return false;
				}).FirstOrDefault();

			if (control != null)
			{
				control.Focus();
				if (control.Tag.Equals(tagKey + "DoStateReportingCombo"))
				{
					((CheckableListComboBox)control).IsDropDownOpen = true;
				}
			}
		}

		public void SetStep(ProcessStep step)
		{
		}

		/// <summary>
		/// Acts only when the NO box becomes checked and the company has ALE members or any monthly
		/// AggregatedGroup flag, and it stays silent during the authoritative transmittal wipe. OK
		/// clears the members and the monthly flags; Cancel sets the company back to an aggregated
		/// group member.
		/// </summary>
		private void IsAggregatedAleGroupMemberCheckBoxNO_Checked(object sender, RoutedEventArgs e)
		{
			if (!((CheckBox)sender).IsChecked.Value) return;

			var company = WindowVm.CompanyVm.Company;

			if ((company.AleMembers.Count > 0
				|| isAnyMonthlyChecked("AggregatedGroup"))
				&& !m_isScrubbingAuthoritativeTransmittalInfo)
			{
				var wnd = new AggregatedGroupRejectionAlertWindow();
				wnd.Owner = PreparerWindow.Instance;
				if (wnd.ShowDialog().Value)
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
			if (m_isInitializing) return;

			ValidationManager.Instance.ValidateCompanyData(m_acaDoc.Company);
		}

		/// <summary>
		/// Counts employees that are neither Deleted nor FailedToImport. For example, 10 employees
		/// with 1 deleted and 1 failed give "8". A false argument leaves the field unchanged.
		/// </summary>
		private void updateTotalNumberOfFormsField(bool allEmpsIncluded)
		{
			if (allEmpsIncluded)
			{
				GetCompany().TotalNumberOfFormsFiled =
					(WindowVm.CompanyVm.Company.Employees.Count -
						WindowVm.CompanyVm.Company.Employees.Count(e => e.AcdStatus == AcdStatus.Deleted || e.AcdStatus == AcdStatus.FailedToImport)).ToString();
			}
		}

		/// <summary>
		/// Writes false to all thirteen prefixed properties, e.g. AllYearAggregatedGroup through
		/// DecAggregatedGroup.
		/// </summary>
		private void clearAllMonthlyCheckboxes(string valueName)
		{
			monthValuePrefixes.ForEach(p => { m_acaDoc.Company.Set(p + valueName, false); });
		}

		private void clearAllMonthlyValues(string valueName, object newValue)
		{
			monthValuePrefixes.ForEach(p => { m_acaDoc.Company.Set(p + valueName, newValue); });
		}

		private bool isAnyMonthlyChecked(string valueName)
		{
			return monthValuePrefixes.Any(p => { return m_acaDoc.Company.Get<bool>(p + valueName); });
		}

		/// <summary>
		/// True when any of the thirteen prefixed string properties is neither null nor empty.
		/// </summary>
		private bool isAnyMonthlyNotBlank(string valueName)
		{
			return monthValuePrefixes.Any(p => { return !string.IsNullOrEmpty(m_acaDoc.Company.Get<string>(p + valueName)); });
		}

		private void IsAuthoritativeTransmittalCheckboxYES_Checked(object sender, RoutedEventArgs e)
		{
			if (!((CheckBox)sender).IsChecked.Value) return;

			Validate();
		}

		/// <summary>
		/// Choosing NO to authoritative transmittal checks whether any ALE data exists. If so, OK
		/// wipes it: the scrub flag silences the aggregated-group and 4980H dialogs, and the
		/// rejection-alert flag makes handleStateReportingChanged treat the state clearing as
		/// already confirmed. Cancel sets the company back to authoritative transmittal. With no
		/// data, only the state reporting answer is reset to unanswered. Validation runs at the end
		/// in every case except during initialization.
		/// </summary>
		private void IsAuthoritativeTransmittalCheckboxNO_Checked(object sender, RoutedEventArgs e)
		{
			if (m_isInitializing) return;

			var wasChecked = ((CheckBox)sender).IsChecked;
			if (!wasChecked.Value)
			{
				Validate();
				return;
			}

			var company = GetCompany();
			var doesPageHaveData = WindowVm.StatePageManager.Pages.OfType<IStatePageUiNew>()
				.Any(p => p.Vm.HasChanged);
			var empHasRelevantProperty = company.Employees
				.Any(emp => emp.Has("DestinationState") && !string.IsNullOrEmpty(emp.Get("DestinationState").ToString()));
			var isAnyRelevantStateChecked = WindowVm.StateFilings.Any(sf => !sf.IsCheckScope && (sf.IsChecked ?? false)) && (doesPageHaveData || empHasRelevantProperty);
			if (company.TotalNumberOfFormsFiled != ""
				|| company.IsAggregatedAleGroupMember.HasValue
				|| company.AleMembers.Count > 0
				|| company.AreAllEmployeesIncluded.HasValue
				|| company.HasCoeQualifyingOfferMethod == true
				|| company.HasCoeQualifyingOfferMethodTransitionRelief == true
				|| company.HasCoeSection4980HTransitionRelief == true
				|| company.HasCoe98PctOfferMethod == true
				|| isAnyMonthlyChecked("MinCovOffer")
				|| isAnyMonthlyNotBlank("FullTimeEmpCount")
				|| isAnyMonthlyNotBlank("TotalEmpCount")
				|| isAnyMonthlyChecked("AggregatedGroup")
				|| isAnyMonthlyNotBlank("SafeHarbor")
				|| isAnyRelevantStateChecked
				)
			{
				var wnd = new AuthoritativeTransmittalRejectionAlertWindow();
				wnd.Owner = PreparerWindow.Instance;
				if (wnd.ShowDialog().Value)
				{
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
						// Must be set before DoStateReporting changes below, because the property
						// callback reaches handleStateReportingChanged, which reads this flag to
						// skip its dialog.
						UiState.SetManuallyChangingStateRejectionAlert(true);
						if (isAnyRelevantStateChecked)
						{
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
		/// Ends the initialization phase, so validation and the authoritative transmittal handler
		/// run only once the control is loaded.
		/// </summary>
		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			HelpIntegration.HookUiHelp(this);
			this.m_isInitializing = false;
		}

		/// <summary>
		/// Puts a blank entry first so that no selection is possible, e.g. [A, B] becomes ["", A,
		/// B].
		/// </summary>
		private ObservableCollection<string> createDropdownListWithEmptySelection(ObservableCollection<string> items)
		{
			var list = new List<string> { "" };
			list.AddRange(items);
			return new ObservableCollection<string>(list);
		}

		private void Section4980HCheckbox_Checked(object sender, RoutedEventArgs e)
		{
			validate4980H();
			validateCompanyData();
		}

		/// <summary>
		/// Skipped during initialization, while disabled, or during the authoritative transmittal
		/// wipe. If transition relief is off but any monthly SafeHarbor value is filled, OK blanks
		/// them all and revalidates, and the nested validate4980H then finds nothing to ask about.
		/// Cancel turns transition relief back on.
		/// </summary>
		private void validate4980H()
		{
			if (m_isInitializing) return;
			if (!this.IsEnabled) return;

			var company = GetCompany();

			if (!company.HasCoeSection4980HTransitionRelief
				&& isAnyMonthlyNotBlank("SafeHarbor")
				&& !m_isScrubbingAuthoritativeTransmittalInfo)
			{
				var wnd = new Section4980HTransitionalReliefRejectionAlertWindow();
				wnd.Owner = PreparerWindow.Instance;
				if (wnd.ShowDialog().Value)
				{
					clearAllMonthlyValues("SafeHarbor", "");
					Validate();
				}
				else
				{
					company.HasCoeSection4980HTransitionRelief = true;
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
		/// A federal change runs the syncretize handlers on the company; a state change runs them
		/// on each state info whose VisualId equals the code. The info for that code and the
		/// company data are then revalidated.
		/// </summary>
		private void MonthlyValueChangedHandler(bool isFederal, string stateCode)
		{
			if (isFederal)
			{
				EntityDefManager.Instance.RunSyncretizeHandlers(m_acaDoc.Company);
			}
			else
			{
				foreach (var stateInfo in m_acaDoc.Company.StateAleMemberInfos)
				{
					if (stateInfo.VisualId.Equals(stateCode))
					{
						EntityDefManager.Instance.RunSyncretizeHandlers(stateInfo);
					}
				}
			}
			validateStateAleMemberInfos(stateCode);
			validateCompanyData();
		}
		#region Covered Individual Handling

		private void IsSelfInsuredEmployerNO_Checked(object sender, RoutedEventArgs e)
		{
			// checked: indicates that the company IS NOT self-insured
			var checkedValue = ((CheckBox)sender).IsChecked;
			if (!checkedValue.Value)
			{
				Validate();
				return;
			}

			// Since check indicates that company is not self-insured,
			// we need to see if there are any employee records marked as self-insured.
			// - but this assumes that the selectively shown question about Covered Individuals
			//   is only answered "NO" for a company that has no covered individuals.
			var company = GetCompany();
			if (company.Employees.Any(emp =>
			{
				var emp2 = AsEmployee(emp);
				return emp2.CoveredIndividuals.Any() || emp2.IsEmployerSponsoredSelfInsured;
			}))
			{
				var wnd = new CoveredIndividualRejectionAlertWindow1();
				wnd.Owner = PreparerWindow.Instance;
				if (wnd.ShowDialog().Value)
				{
					// Under change tracking, covered individuals are marked Deleted instead of
					// being removed from the list; without tracking, the list is cleared.
					foreach (Employee employee in company.Employees)
					{
						employee.IsEmployerSponsoredSelfInsured = false;

						if (AcaSupport.Entity.IsChangeTrackingEnabled)
						{
							foreach (var ci in employee.CoveredIndividuals) { ci.AcdStatus = AcaSupport.AcdStatus.Deleted; }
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
		#endregion

		private void AreAllEmployeesIncluded_CheckChanged(object sender, RoutedEventArgs e)
		{
			if (m_isInitializing) return;
			updateAreAllEMployeesIncluded();
		}

		/// <summary>
		/// Reads the YES checkbox: unchecked or indeterminate clears the forms total to an empty
		/// string, checked recomputes it from the employee list.
		/// </summary>
		private void updateAreAllEMployeesIncluded()
		{
			if (!chkAreAllEmployeesIncludedYES.IsChecked.GetValueOrDefault())
			{
				GetCompany().TotalNumberOfFormsFiled = "";
			}
			else
			{
				updateTotalNumberOfFormsField(chkAreAllEmployeesIncludedYES.IsChecked.GetValueOrDefault());
			}

			validateCompanyData();
		}

		private void updateEmployeeCount(AcaDoc acaDoc)
		{
			WindowVm.CompanyVm.EmployeeCount = acaDoc.Company.Employees.Count(e => e.AcdStatus != AcaSupport.AcdStatus.Deleted);
			// UpdateTarget makes the text box re-read the new count from its binding source.
			txtEmployeeCount.GetBindingExpression(TextBox.TextProperty)?.UpdateTarget();
		}

		/// <summary>
		/// Each of the four navigation handlers forwards to the page manager to move between the
		/// federal and state pages.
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
		/// Refreshes the enabled-state bindings of the state filing items whenever the item list
		/// changes and again each time the dropdown opens.
		/// </summary>
		private void ClcbStateFilings_ItemsSourceChanged(DependencyPropertyChangedEventArgs obj)
		{
			CheckableListComboBoxHelpers.UpdateClcbItemsIsEnabledBindings(clcbStateFilings);
		}

		private void ClcbStateFilings_DropDownOpened(object sender, EventArgs e)
		{
			CheckableListComboBoxHelpers.UpdateClcbItemsIsEnabledBindings(clcbStateFilings);
		}
	}
}
