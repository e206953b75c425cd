using AcaSupport;
using AcaSupport.F1095C.Y2020;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using AcaPreparer.F1095C.Y2015;
using AcaPreparer.F1095C.Y2023;

namespace AcaPreparer.F1095C.Y2020
{
	/// <summary>
	/// The user control that represents the Company section interface screen in a New UI.
	/// </summary>
	public partial class CompanyUi : UserControl, IProcessStepUiNew
	{
		/// <summary>
		/// This value represents the class instance viewModel object.
		/// </summary>
		public ViewModel Vm
		{
			get { return (ViewModel) GetValue(VmProperty); }
			set { SetValue(VmProperty, value); }
		}
		/// <summary>
		/// This value represents the PG Base class instance viewModel object.
		/// </summary>
		public PreparerWindow.ViewModel WindowVm
		{
			get { return windowVm; }
			set
			{
				windowVm = value;
				// State reporting is forced on only when state ALE member infos already exist.
				// With none, the stored answer is left alone, never forced off here.
				if (((Company)WindowVm.CompanyVm.Entity).StateAleMemberInfos.Count > 0)
				{
					Vm.DoStateReporting = ((Company)WindowVm.CompanyVm.Entity).StateAleMemberInfos.Count > 0;
					WindowVm.CompanyVm.Entity.Set("DoStateReporting", Vm.DoStateReporting);
				}

				// Unsubscribing before subscribing keeps one handler per event when WindowVm is
				// set more than once, so a single change never runs the handler twice.
				Vm.DoStateReportingChanged -= Vm_DoStateReportingChanged;
				Vm.DoStateReportingChanged += Vm_DoStateReportingChanged;
				WindowVm.StateFilingsCheckChanged -= Vm_StateFilingsCheckChanged;
				WindowVm.StateFilingsCheckChanged += Vm_StateFilingsCheckChanged;
				// Runs after the handlers are attached, so any box it checks also goes through
				// Vm_StateFilingsCheckChanged.
				verifyStateFilingChecks();
			}
		}

		/// <summary>
		/// This value represents the viewModel object for preparer window.
		/// </summary>
		private PreparerWindow.ViewModel windowVm;
		/// <summary>
		/// This value represents the class instance viewModel object.
		/// </summary>
		private AcaSupport.AcaDoc m_acaDoc;
		/// <summary>
		/// This value represents the state of the screen.
		/// </summary>
		private bool m_isInitializing;
		/// <summary>
		/// This value represents if the authoritative transmittal information is clean or not.
		/// </summary>
		private bool m_isScrubbingAuthoritativeTransmittalInfo;

		/// <summary>
		/// This value represents the company dependency property.
		/// </summary>
		public static readonly DependencyProperty VmProperty = DependencyProperty.Register(
			"Vm", typeof(ViewModel), typeof(CompanyUi));

		/// <summary>
		/// This code represents the company class instance.
		/// </summary>
		private Company Company
		{
			get { return (Company)WindowVm.CompanyVm.Company; }
		}
		/// <summary>
		/// This code retrieves the current employee.
		/// </summary>
		/// <param name="employee">Specifies the current employee.</param>
		/// <returns>The employee value.</returns>
		private Employee AsEmployee(AcaSupport.Prototypes.Employee employee)
		{
			return (Employee)employee;
		}
		/// <summary>
		/// This code retrieves the current covered individual.
		/// </summary>
		/// <param name="coveredIndividual">Specifies the current covered individual.</param>
		/// <returns>The covered individual return value.</returns>
		private CoveredIndividual AsCoveredIndividual(AcaSupport.Prototypes.CoveredIndividual coveredIndividual)
		{
			return (CoveredIndividual)coveredIndividual;
		}

		/// <summary>
		/// Handles the verification of state filing checkbox status.
		/// </summary>
		private void verifyStateFilingChecks()
		{
			foreach (var sf in WindowVm.StateFilings)
			{
				if (!sf.IsCheckScope)
				{
					// This is a substring match, case-insensitive. A stored state code of "CA, NJ"
					// matches a filing for "NJ". Once the box is checked, continue skips the
					// employee test below.
					if (!sf.IsChecked.GetValueOrDefault() && ((Company)WindowVm.CompanyVm.Entity).StateAleMemberInfos.Any(r => r.Get("StateCode").ToString().IndexOf(sf.DestinationStateCode, StringComparison.InvariantCultureIgnoreCase) >= 0))
					{
						sf.IsChecked = true;
						continue;
					}
				}

				if (!sf.IsCheckScope)
				{
					// An employee's DestinationState may list several codes, e.g. "CA, NJ". Any
					// employee naming this state checks its filing box.
					if (!sf.IsChecked.GetValueOrDefault() && ((Company)WindowVm.CompanyVm.Entity).Employees.Any(e => e.Has("DestinationState") && !(e.Get("DestinationState").ToString().IndexOf(sf.DestinationStateCode, StringComparison.InvariantCultureIgnoreCase) < 0)))
					{
						sf.IsChecked = true;
					}
				}
			}
		}

		/// <summary>
		/// This value represents the ui state properties.
		/// </summary>
		internal UiStates UiState { get; set; } = new UiStates();

		/// <summary>
		/// This value represents the monthly value prefixes.
		/// </summary>
		private List<string> monthValuePrefixes = new List<string>()
		{
			"AllYear", "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec"
		};

		/// <summary>
		/// Initializes a new instance of the <see cref="CompanyUi"/> class.
		/// </summary>
		public CompanyUi()
		{
			InitializeComponent();

			Vm = new ViewModel();
		}

		/// <summary>
		/// Event handler for when state filing checks are changed.
		/// </summary>
		/// <param name="sender">The checkbox within the state filing control.</param>
		/// <param name="e">The routed event data of the check event trigger.</param>
		private void Vm_StateFilingsCheckChanged(object sender, RoutedPropertyChangedEventArgs<bool?> e)
		{
			// getCanRemoveIndividualStateValue raises this flag while it re-checks a box. This
			// return stops that re-check from re-entering the add/remove loop.
			if (UiState.GetManuallyChangingStateFilingCheck())
			{
				return;
			}

			foreach (var sfiling in WindowVm.StateFilings)
			{
				// Pages are matched to filings by state code. The federal page is skipped only
				// when its state code differs from every DestinationStateCode.
				var sfPage = WindowVm.StatePageManager.Pages.FirstOrDefault(p => ((IStatePageUiNew)p).Vm.StateCode == sfiling.DestinationStateCode) as IStatePageUiNew;

				if (sfiling.IsChecked.GetValueOrDefault() && sfPage == null)
				{
					addStateAleMemberInfoPage(sfiling.DestinationStateCode, sfiling.DestinationStateName, sfiling.DestinationStateDisplayName);
				}

				// A page is removed only after the user confirms or nothing would be lost.
				// Otherwise getCanRemoveIndividualStateValue checks the box again and the page
				// stays.
				if (!sfiling.IsChecked.GetValueOrDefault() && sfPage != null && getCanRemoveIndividualStateValue(sfiling, sfPage))
				{
					removeStateAleMemberInfoPage(sfPage);
				}
			}
		}

		/// <summary>
		/// Event handler for what happens when the state command is checked.
		/// </summary>
		/// <param name="sender">The property that initiates the event.</param>
		/// <param name="e">The arguments of the event metadata.</param>
		private void Vm_DoStateReportingChanged(object sender, RoutedPropertyChangedEventArgs<bool?> e)
		{
			handleStateReportingChanged(e.NewValue);
		}

		/// <summary>
		/// Handles what happens when the state value is changed.
		/// </summary>
		/// <param name="newValue">Determines if the new value is checked or not.</param>
		private void handleStateReportingChanged(bool? newValue)
		{
			// Proceeding starts true only for a "No" or unanswered (null) answer the helper
			// allows. For "Yes", proceed stays false and the else branch reasserts true.
			var proceed = !(newValue ?? false) && DecisionTreeToStateControlEnabledStatusHelpers.GetCanEnableStateControl(null);
			var hasInfoToLose = WindowVm.StatePageManager.Pages.OfType<IStatePageUiNew>().Any(p => p.Vm.HasChanged);
			var hasEmployeesToLose = ((Company)WindowVm.CompanyVm.Entity).Employees.Any(e => e.Has("DestinationState") && !string.IsNullOrEmpty(e.Get("DestinationState").ToString()));

			try
			{
				if (!(newValue ?? false))
				{
					// The dialog appears only when a real (non-scope) state is checked, there is
					// page data or employee destination data to lose, and the control is loaded.
					if (WindowVm.StateFilings.Any(sf => !sf.IsCheckScope && (sf.IsChecked ?? false)) && ((hasInfoToLose || hasEmployeesToLose) && this.IsLoaded))
					{
						var isManuallyChangingStateRejectionAlert = UiState.GetManuallyChangingStateRejectionAlert();
						UiState.SetManuallyChangingStateRejectionAlert(true);

						// The flag is already set when the transmittal "No" handler clears data.
						// In that nested case the dialog is skipped and the clearing proceeds as
						// confirmed.
						proceed = isManuallyChangingStateRejectionAlert || new StateFilingRejectionAlertWindow()
						{
							Owner = PreparerWindow.Instance,
							MainMessageTextBlock = InlineParser.CreateTextBlockFromShortcuts(string.Format("{0}{1}even though you have selected <B>&quot;No&quot;</B> for the question <B>&quot;Are you required to submit a State ACA submission?&quot;</B> This will cause a State rejection unless {2} removed.", (hasInfoToLose ? "State filing information exists " : ""), (hasEmployeesToLose ? (hasInfoToLose ? "and e" : "E") + "mployees have Destination States set " : ""), (hasEmployeesToLose ? "they are" : "it is"))),
							OkMessageTextBlock = InlineParser.CreateTextBlockFromShortcuts(string.Format("» Select <BT>&quot;OK&quot;</BT> to <U>automatically</U> remove {0}{1}.", (hasInfoToLose ? "<UB>all</UB> <B>Monthly ALE Member Information state pages</B>" : ""), (hasEmployeesToLose ? (hasInfoToLose ? " and " : "") + "<UB>all</UB> <B>Destination State check mark(s)</B> on all employees" : ""))),
							CancelMessageTextBlock = InlineParser.CreateTextBlockFromShortcuts("» Select <BT>&quot;Cancel&quot;</BT> to <U>change</U> the answer to &quot;Yes&quot;.")
						}.ShowDialog().Value;
					}
				}

				if (proceed)
				{
					clearAllMonthlyStateValues(hasEmployeesToLose);
				}
				else
				{
					// Cancel, or a "Yes" answer, leaves state reporting on. This set re-enters the
					// property callback with true.
					Vm.DoStateReporting = true;
				}

				validateStateAleMemberInfos();
			}
			finally
			{
				// The finally block writes the answer to the entity, closes the combo and resets
				// the alert flag even if the dialog or clearing throws. A nested caller's flag is
				// reset here as well.
				WindowVm.CompanyVm.Entity.Set("DoStateReporting", Vm.DoStateReporting);
				clcbStateFilings.IsDropDownOpen = false;
				clcbStateFilings.UpdateDisplayText();
				UiState.SetManuallyChangingStateRejectionAlert(false);
			}
		}

		/// <summary>
		/// This method resets all monthly state values possibly including employee destination state values.
		/// </summary>
		/// <param name="empsHaveRelevantPropertiesSet">Determines if the employees have their destination states set as not null.</param>
		private void clearAllMonthlyStateValues(bool empsHaveRelevantPropertiesSet = false)
		{
			foreach (var sf in WindowVm.StateFilings)
			{
				bool anyFiport;

				// Employee destination codes are stripped only when the caller says employees have
				// them set. Otherwise only the check boxes are recomputed.
				if (empsHaveRelevantPropertiesSet)
				{
					foreach (var emp in ((Company)WindowVm.CompanyVm.Entity).Employees.Where(e => e.Has("DestinationState") && !(e.Get("DestinationState").ToString().IndexOf(sf.DestinationStateCode, StringComparison.InvariantCultureIgnoreCase) < 0)))
					{
						// Splitting on both ", " and "," then rejoining with ", " normalises the
						// list. Removing "NJ" from "CA,NJ, NY" leaves "CA, NY".
						var destStates = emp.Get("DestinationState").ToString().Split(new[] { ", ", "," }, StringSplitOptions.RemoveEmptyEntries);
						destStates = destStates.Except(new[] { sf.DestinationStateCode }).ToArray();
						emp.Set("DestinationState", string.Join(", ", destStates));
					}
				}

				// Recomputed after stripping, so a state stays checked while any employee still
				// names it. This is the case when employee data was not cleared.
				anyFiport = ((Company)WindowVm.CompanyVm.Entity).Employees.Any(e => e.Has("DestinationState") && e.Get("DestinationState")?.ToString()?.IndexOf(sf.DestinationStateCode) > -1);

				// Scope entries are never changed here; only real state filings follow the
				// employee data.
				if (!sf.IsCheckScope)
				{
					sf.IsChecked = anyFiport;
				}
			}

			// Returns the page frame to the first page, which is the federal page inserted at
			// index 0.
			WindowVm.StatePageManager.FirstPage();
		}

		/// <summary>
		/// Gathers all individualized state values.
		/// </summary>
		/// <param name="data">The state filing state data structure to be checked.</param>
		/// <param name="page">The page view model to be cleared.</param>
		/// <returns>Boolean value that is true or false</returns>
		private bool getCanRemoveIndividualStateValue(DestinationStateData data, IStatePageUiNew page)
		{
			var proceed = true;

			// A page the helper will not let go is kept, and the box is left unchecked without a
			// prompt.
			if (!DecisionTreeToStateControlEnabledStatusHelpers.GetCanRemoveStatePage(page.Vm.StateCode))
			{
				return false;
			}

			var hasInfoToLose = page.Vm.HasChanged;
			var hasEmployeesToLose = ((Company)WindowVm.CompanyVm.Entity).Employees.Any(e => e.Has("DestinationState") && !(e.Get("DestinationState").ToString().IndexOf(data.DestinationStateCode, StringComparison.InvariantCultureIgnoreCase) < 0));

			if (!data.IsCheckScope && (hasInfoToLose || hasEmployeesToLose))
			{
				// An unloaded control never removes data. When either manual flag is set, the
				// dialog is skipped and removal counts as confirmed.
				proceed = this.IsLoaded && ((UiState.GetManuallyChangingStateFilingCheck() || UiState.GetManuallyChangingStateRejectionAlert()) || new StateFilingRejectionAlertWindow()
				{
					Owner = PreparerWindow.Instance,
					SingleStateDisplayName = page.Vm.StateDisplayName,
					MainMessageTextBlock = InlineParser.CreateTextBlockFromShortcuts(string.Format("{0}{1}for <B>{2}</B> even though you have unchecked <B>{3}</B> for the question <B>&quot;Select all states you are required to submit a State filing.&quot;</B> This will cause a State rejection unless {4} removed.", (hasInfoToLose ? "State filing information exists " : ""), (hasEmployeesToLose ? (hasInfoToLose ? "and e" : "E") + "mployees have Destination States set " : ""), page.Vm.StateName, page.Vm.StateCode, (hasEmployeesToLose ? "they are" : "it is"))),
					OkMessageTextBlock = InlineParser.CreateTextBlockFromShortcuts(string.Format("» Select <BT>&quot;OK&quot;</BT> to <U>automatically</U> remove {0}{1}{2}<B>{3}</B>.", (hasInfoToLose ? "the <B>Monthly ALE Member Information state page</B> " : ""), (hasEmployeesToLose ? (hasInfoToLose ? "and " : "") + "the <B>Destination State check mark(s)</B> on any employees " : ""), "for ", page.Vm.StateName)),
					CancelMessageTextBlock = InlineParser.CreateTextBlockFromShortcuts("» Select <BT>&quot;Cancel&quot;</BT> to <U>change</U> the answer to &quot;Yes&quot;.")
				}.ShowDialog().Value);
			}

			// Only codes equal to this state are dropped from each employee list. Other states
			// listed for the same employee are kept.
			if (proceed && hasEmployeesToLose)
			{
				foreach (var emp in ((Company)WindowVm.CompanyVm.Entity).Employees.Where(e => e.Has("DestinationState") && !(e.Get("DestinationState").ToString().IndexOf(data.DestinationStateCode, StringComparison.InvariantCultureIgnoreCase) < 0)))
				{
					var destStates = emp.Get("DestinationState").ToString().Split(new[] { ", ", "," }, StringSplitOptions.RemoveEmptyEntries);
					destStates = destStates.Except(new[] { data.DestinationStateCode }).ToArray();
					emp.Set("DestinationState", string.Join(", ", destStates));
				}
			}

			// Re-tested after stripping. If employees still name the state, the page cannot go and
			// the box is checked again below.
			hasEmployeesToLose = ((Company)WindowVm.CompanyVm.Entity).Employees.Any(e => e.Has("DestinationState") && !(e.Get("DestinationState").ToString().IndexOf(data.DestinationStateCode, StringComparison.InvariantCultureIgnoreCase) < 0));
			if (proceed && !hasEmployeesToLose)
			{
				return true;
			}

			try
			{
				// The flag suppresses Vm_StateFilingsCheckChanged while the box is re-checked, so
				// this path cannot recurse. The finally block always clears it.
				UiState.SetManuallyChangingStateFilingCheck(true);
				data.IsChecked = true;

			}
			finally
			{
				UiState.SetManuallyChangingStateFilingCheck(false);
			}

			// False tells the caller to keep the page.
			return false;
		}

		/// <summary>
		/// This code initializes all of the screen data.
		/// </summary>
		/// <param name="acaDoc">The acaDoc value parameter.</param>
		/// <param name="windowVm">The window vm.</param>
		public void Init(AcaDoc acaDoc, PreparerWindow.ViewModel windowVm)
		{
			// Validation helpers return early while this is true. It is cleared in
			// UserControl_Loaded, so the first validation runs only once the screen is shown.
			m_isInitializing = true;

			// Create a viewmodel to back the view
			m_acaDoc = acaDoc;
			// The setter runs before CompanyVm is replaced below, so it reads the CompanyVm
			// already on the window view model.
			WindowVm = windowVm;
			var company = Company;
			WindowVm.CompanyVm = new PreparerWindow.ViewModel.CompanyViewModel
			{
				Company = company,
				ValidationErrors = company.PropertyValidationErrors,
				EmployeeCount = acaDoc.Company.Employees.Count(e => e.AcdStatus != AcdStatus.RuleDelete)
			};

			WindowVm.IsSideBarCollapsed = true;
			WindowVm.IsCoveredIndividualsEditingAvailable = false;

			Vm.IsCompanyContactEditable = true;

			// Set the data context on the UI.
			DataContext = this;

			// While disabled, validate4980H returns at once, so no 4980H dialog can fire or clear
			// data during setup.
			IsEnabled = false;
			// An empty country code counts as domestic, as do "US" and "USA". Any other code marks
			// a foreign address.
			company.HasForeignAddresses = Company.Employees.Any(e => { var countryCode = AsEmployee(e).CountryCode; return !string.IsNullOrEmpty(countryCode) && countryCode != "US" && countryCode != "USA"; });
			Vm.DoForeignAddressesExist = company.Employees.Any(e => { var countryCode = AsEmployee(e).CountryCode; return countryCode != "USA" && countryCode != "US" && !string.IsNullOrEmpty(countryCode); });
			Vm.DoCoveredIndividualsExist = company.Employees.Any(e => AsEmployee(e).IsEmployerSponsoredSelfInsured || e.CoveredIndividuals.Count > 0);

			// Only a "Yes" answer recalculates the form total. Null or false leaves the stored
			// total untouched on load.
			updateTotalNumberOfFormsField(company.AreAllEmployeesIncluded ?? false);

			// To avoid changing the user's data, diable validation on the initial load of this screen
			WindowVm.StatePageManager.Init(fraStatePages);
			// The federal page is always added. A second call returns early because one already
			// exists.
			addStateAleMemberInfoPage("Federal");
			Vm.CompanySafeHarborCodes = createDropdownListWithEmptySelection(GlobalListManager.Instance.Lists["CompanySafeHarborCodes"]);

			IsEnabled = true;
		}

		/// <summary>
		/// Updates the instance of the data in the user interface.
		/// </summary>
		/// <param name="acaDoc">The acaDoc instance.</param>
		/// <param name="windowVm">The window view model instance.</param>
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
		/// Adds the monthly ALE member information page for the given state, or the federal page.
		/// </summary>
		/// <param name="stateCode">The state code, or "Federal" for the federal page.</param>
		/// <param name="stateName">The state name.</param>
		/// <param name="stateDisplayName">The state display name.</param>
		private void addStateAleMemberInfoPage(string stateCode, string stateName = null, string stateDisplayName = null)
		{
			// "Federal" is matched case-insensitively. Every other code is treated as a state.
			var isFederal = stateCode.Equals("Federal", StringComparison.InvariantCultureIgnoreCase);
			IStatePageUiNew page;

			if (isFederal)
			{
				if (WindowVm.StatePageManager.Pages.OfType<StatePageUiFederal>().Any())
				{
					return;
				}

				page = new StatePageUiFederal();
			}
			else
			{
				// An existing state info is reused, so re-adding a page never duplicates the state
				// record.
				var stateInfo = WindowVm.CompanyVm.Company.StateAleMemberInfos.FirstOrDefault(s => stateCode.Equals((string)s.Get("StateCode"), StringComparison.InvariantCultureIgnoreCase));
				if (stateInfo == null)
				{
					stateInfo = new StateAleMemberInfo { StateCode = stateCode };
					WindowVm.CompanyVm.Company.StateAleMemberInfos.Add(stateInfo);
				}

				// The page view model is reused when present, so unsaved page edits survive a
				// remove-and-re-add cycle within the session.
				var pageVm = WindowVm.CompanyVm.StatePageUiViewModels.FirstOrDefault(s => ((StateAleMemberInfo)s.StateAleMemberInfo).StateCode == stateCode);
				if (pageVm == null)
				{
					pageVm = new StatePageUiViewModel
					{
						StateAleMemberInfo = stateInfo,
						StateCode = stateCode,
						StateName = stateName,
						StateDisplayName = stateDisplayName,
						ValidationErrors = stateInfo.PropertyValidationErrors,
						IsEnabled = DecisionTreeToStateControlEnabledStatusHelpers.GetCanRemoveStatePage(stateCode)
					};
					WindowVm.CompanyVm.StatePageUiViewModels.Add(pageVm);
				}

				page = new StatePageUiBase(pageVm);
			}

			page.Init(WindowVm);
			// These values are written again after Init, so they overwrite what Init set. For the
			// federal page, name and display name become null.
			page.Vm.StateCode = stateCode;
			page.Vm.StateName = stateName;
			page.Vm.StateDisplayName = stateDisplayName;
			page.MonthlyValueChanged += MonthlyValueChangedHandler;

			var binding = new Binding
			{
				Path = new PropertyPath("CompanySafeHarborCodes"),
				Source = page.Vm,
				Mode = BindingMode.TwoWay
			};
			// The screen's safe harbor list is bound two-way to the newest page. Each added page
			// replaces the previous binding.
			BindingOperations.SetBinding(Vm, ViewModel.CompanySafeHarborCodesProperty, binding);

			if (isFederal)
			{
				// The federal page is always inserted first. State pages are appended after it.
				WindowVm.StatePageManager.InsertPage(0, (Page)page, 1, true);
			}
			else
			{
				// DC passes a different value to AddPage than other states.
				WindowVm.StatePageManager.AddPage((Page)page, stateCode.Equals("DC", StringComparison.InvariantCultureIgnoreCase) ? 2 : 3, true);
			}

			validateStateAleMemberInfos();
		}

		/// <summary>
		/// Removes the given state page together with its state ALE member information.
		/// </summary>
		/// <param name="page">The state page to remove.</param>
		private void removeStateAleMemberInfoPage(IStatePageUiNew page)
		{
			// Pages the helper forbids removing can still go when their entity was added in this
			// session.
			if (DecisionTreeToStateControlEnabledStatusHelpers.GetCanRemoveStatePage(page.Vm.StateCode) || page.Vm.Entity.AcdStatus == AcdStatus.Add)
			{
				if (page.Vm.StateAleMemberInfo != null)
				{
					WindowVm.CompanyVm.Company.StateAleMemberInfos.Remove(page.Vm.StateAleMemberInfo);
				}

				if (page.Vm != null)
				{
					WindowVm.CompanyVm.StatePageUiViewModels.Remove(page.Vm);
				}

				// With change tracking, the entity is marked RuleDelete instead of vanishing,
				// unless it is already marked Delete.
				if (Entity.IsChangeTrackingEnabled && page.Vm.Entity.AcdStatus != AcdStatus.Delete)
				{
					page.Vm.Entity.AcdStatus = AcdStatus.RuleDelete;
				}

				WindowVm.StatePageManager.RemovePage((Page)page);
				var entityId = page.Vm.Entity.EntityId;
				// Stale summary errors for the removed state are dropped so they no longer point
				// at a page that is gone.
				ValidationManager.Instance.RemoveEntitySummaryErrors(entityId);
			}

			// Runs whether or not the page was removed, so company-level errors reflect the
			// current state list.
			validateStateAleMemberInfos();
		}

		/// <summary>
		/// Releases the resources of the screen.
		/// </summary>
		public void Cleanup()
		{
		}

		/// <summary>
		/// Event handler for monthly value changed handler event.
		/// </summary>
		/// <param name="isFederal">Checks if the value is in state control.</param>
		/// <param name="stateCode">The code to use checking with.</param>
		private void MonthlyValueChangedHandler(bool isFederal, string stateCode)
		{
			// Federal monthly edits change company values, so the company-level syncretize
			// handlers are run.
			if (isFederal)
			{
				// Run syncretize handlers for relevant changes, as they are only run on save by default.
				EntityDefManager.Instance.RunSyncretizeHandlers(m_acaDoc.Company);
			}
			else
			{
				foreach (var item in m_acaDoc.Company.StateAleMemberInfos)
				{
					// Only the matching state's info is syncretized. The match is exact and
					// case-sensitive on VisualId.
					if (item.VisualId.Equals(stateCode))
					{
						EntityDefManager.Instance.RunSyncretizeHandlers(item);
					}
				}
			}

			validateStateAleMemberInfos(stateCode);
			validateCompanyData();
		}

		/// <summary>
		/// Event handler for default checked events.
		/// </summary>
		/// <param name="sender">The checkbox in checked event.</param>
		/// <param name="e">The routed event data for the event.</param>
		private void DefaultCheckedHandler(object sender, RoutedEventArgs e)
		{
			validateCompanyData();
		}

		/// <summary>
		/// Event handler for default lost focu handler events.
		/// </summary>
		/// <param name="sender">The object that calls the method.</param>
		/// <param name="e">The routed event data of the trigger.</param>
		private void DefaultLostFocusHandler(object sender, RoutedEventArgs e)
		{
			validateCompanyData();
		}

		/// <summary>
		/// This value clears all monthly properties.
		/// </summary>
		private void clearAllMonthlyCheckboxes(string valueName)
		{
			// Thirteen keys are written per call. For "MinCovOffer" these are
			// "AllYearMinCovOffer", then "JanMinCovOffer" through "DecMinCovOffer".
			monthValuePrefixes.ForEach(p => m_acaDoc.Company.Set(p + valueName, false));
		}

		/// <summary>
		/// This value clears all monthly ccount properties.
		/// </summary>
		private void clearAllMonthlyValues(string valueName, Object newValue)
		{
			monthValuePrefixes.ForEach(p => m_acaDoc.Company.Set(p + valueName, newValue));
		}

		/// <summary>
		/// Determines if any monthly property is checked.
		/// </summary>
		/// <param name="valueName">Determines the name of the property.</param>
		/// <returns>A boolean value that is true or false.</returns>
		private bool isAnyMonthlyChecked(string valueName)
		{
			// True if the all-year key or any single month is set.
			return monthValuePrefixes.Any(p => m_acaDoc.Company.Get<bool>(p + valueName, true));
		}

		/// <summary>
		/// Determines if checkbox is checked.
		/// </summary>
		/// <param name="valueName">The value found.</param>
		/// <returns>A boolean value of true or false.</returns>
		private bool isAnyMonthlyNotBlank(string valueName)
		{
			// Null and empty string both count as blank.
			return monthValuePrefixes.Any(p => !string.IsNullOrEmpty(m_acaDoc.Company.Get<string>(p + valueName, true)));
		}

		/// <summary>
		/// Handles the Authoritative Transmittal check YES checked event.
		/// </summary>
		/// <param name="sender">The authoritative transmittal checkbox that invokes the event.</param>
		/// <param name="e">The routed event data.</param>
		private void IsAuthoritativeTransmittalCheckboxYES_Checked(object sender, RoutedEventArgs e)
		{
			if (!((CheckBox)sender).IsChecked.Value)
			{
				return;
			}

			// Show validation for the other ALE members.
			Validate();
		}

		/// <summary>
		/// Handles the authoritative transmittal answer checking after a YES question.
		/// </summary>
		/// <param name="sender">The checkbox that is changed.</param>
		/// <param name="e">The routed event data.</param>
		private void IsAuthoritativeTransmittalCheckboxNO_Checked(object sender, RoutedEventArgs e)
		{
			// Checkbox events fired while bindings load are ignored, so opening the screen never
			// triggers the clearing prompt.
			if (m_isInitializing)
			{
				return;
			}

			// Unchecking "No" only revalidates; no data is cleared.
			if (!((CheckBox)sender).IsChecked.Value)
			{
				Validate();
				return;
			}

			Company company = Company;
			bool hasInfoToLose = WindowVm.StatePageManager.Pages.OfType<IStatePageUiNew>().Any(p => p.Vm.HasChanged);
			bool hasEmployeesToLose = company.Employees.Any(emp => emp.Has("DestinationState") && !string.IsNullOrEmpty(emp.Get("DestinationState").ToString()));
			// State data counts as something to lose only when a real state filing is checked and
			// pages or employees hold state data.
			bool fipSelected = WindowVm.StateFilings.Any(sf => !sf.IsCheckScope && (sf.IsChecked ?? false)) && ((hasInfoToLose || hasEmployeesToLose));

			// The prompt appears only when some group, offer, monthly or state data exists.
			// Otherwise the state answer is simply reset below.
			if (company.TotalNumberOfFormsFiled != "" || company.IsAggregatedAleGroupMember != null || company.AleMembers.Count > 0 || company.AreAllEmployeesIncluded != null || company.HasCoeQualifyingOfferMethod || company.HasCoeQualifyingOfferMethodTransitionRelief || company.HasCoeSection4980HTransitionRelief || company.HasCoe98PctOfferMethod || isAnyMonthlyChecked("MinCovOffer") || isAnyMonthlyNotBlank("FullTimeEmpCount") || isAnyMonthlyNotBlank("TotalEmpCount") || isAnyMonthlyChecked("AggregatedGroup") || isAnyMonthlyNotBlank("SafeHarbor") || fipSelected)
			{

				// Show confirmation message for clearing data
				if (new AuthoritativeTransmittalRejectionAlertWindow()
				{
					Owner = PreparerWindow.Instance
				}.ShowDialog().Value)
				{
					// This flag stops the aggregated-group and 4980H handlers from showing their
					// own prompts while these fields are cleared.
					m_isScrubbingAuthoritativeTransmittalInfo = true;
					// Clear other data related to this group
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
					// Safe harbor values are cleared to an empty string; the counts are cleared to
					// null.
					clearAllMonthlyValues("SafeHarbor", "");
					try
					{
						// With this flag set, the state-reporting change below, and any page
						// removal it causes, proceed without further dialogs.
						UiState.SetManuallyChangingStateRejectionAlert(true);
						if (fipSelected)
						{
							clearAllMonthlyStateValues();
						}
						// Null marks the question as unanswered. The property callback then runs
						// handleStateReportingChanged with null, which is treated as "No".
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
					// Cancel puts the answer back to "Yes", leaving all data as it was.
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
		/// Handles the aggregated check status.
		/// </summary>
		/// <param name="sender">The aggregated group member no check.</param>
		/// <param name="e">The routed event data regarding the user control.</param>
		private void IsAggregatedAleGroupMemberCheckBoxNO_Checked(object sender, RoutedEventArgs e)
		{
			// Determine if the user is clearing the flag
			if (((CheckBox)sender).IsChecked != true)
			{
				return;
			}

			var company = WindowVm.CompanyVm.Company;
			// No prompt appears while transmittal data is being cleared, because that path empties
			// these values itself.
			if ((company.AleMembers.Count > 0 || isAnyMonthlyChecked("AggregatedGroup")) && !m_isScrubbingAuthoritativeTransmittalInfo)
			{
				// Show confirmation message for clearing data
				if (new AggregatedGroupRejectionAlertWindow()
				{
					Owner = PreparerWindow.Instance
				}.ShowDialog().Value)
				{
					// Clear the AleMembers and clear the monthly checkboxes
					company.AleMembers.Clear();
					clearAllMonthlyCheckboxes("AggregatedGroup");
					validateAleMembers();
				}
				else
				{
					// Cancel restores "Yes" for the group-member question.
					company.Set("IsAggregatedAleGroupMember", true);
				}
			}

			validateCompanyData();
		}

		/// <summary>
		/// This method handles validation of the company data.
		/// </summary>
		private void validateCompanyData()
		{
			if (m_isInitializing)
			{
				return;
			}
			ValidationManager.Instance.ValidateCompanyData(m_acaDoc.Company);
		}

		/// <summary>
		/// This code updates the total number of forms reported value.
		/// </summary>
		/// <param name="allEmpsIncluded">Determines if all employees are included.</param>
		private void updateTotalNumberOfFormsField(bool allEmpsIncluded)
		{
			if (allEmpsIncluded)
			{
				// Counts only employees marked neither RuleDelete nor Delete. For 12 employees
				// with 2 deleted, the total is "10".
				Company.TotalNumberOfFormsFiled = (WindowVm.CompanyVm.Company.Employees.Count - WindowVm.CompanyVm.Company.Employees.Count(e => e.AcdStatus == AcdStatus.RuleDelete || e.AcdStatus == AcdStatus.Delete)).ToString();
			}
		}

		/// <summary>
		/// Handles the value of the 4980H transition relief.
		/// </summary>
		/// <param name="sender">The YES/NO checkbox for the status.</param>
		/// <param name="e">The routed evant data from this method.</param>
		private void Section4980HCheckbox_Checked(object sender, RoutedEventArgs e)
		{
			validate4980H();
			validateCompanyData();
		}

		/// <summary>
		/// Performs a final check on the 4980H user data.
		/// </summary>
		private void validate4980H()
		{
			// This also covers the whole of Init, which holds IsEnabled false.
			if (!IsEnabled)
			{
				// Only show validation errors if the control is enabled. This prevents it from clearing data
				// that must be maintained until the control is made active again.
				return;
			}

			var company = Company;
			// Safe harbor codes need 4980H relief. Answering "No" while any are entered prompts to
			// clear them, unless transmittal data is being cleared.
			if (!company.HasCoeSection4980HTransitionRelief && isAnyMonthlyNotBlank("SafeHarbor") && !m_isScrubbingAuthoritativeTransmittalInfo)
			{
				if (new Section4980HTransitionalReliefRejectionAlertWindow()
				{
					Owner = PreparerWindow.Instance
				}.ShowDialog().Value)
				{
					clearAllMonthlyValues("SafeHarbor", "");
					Validate();
				}
				else
				{
					// Cancel restores relief to "Yes" and keeps the codes.
					company.HasCoeSection4980HTransitionRelief = true;
				}
			}
		}

		/// <summary>
		/// This method handles validation of the aleMembers.
		/// </summary>
		private void validateAleMembers()
		{
			if (m_isInitializing)
			{
				return;
			}
			ValidationManager.Instance.ValidateAllAleMembers(m_acaDoc.Company);
			ValidationManager.Instance.ValidateCompanyData(m_acaDoc.Company);
		}

		/// <summary>
		/// This method handles validation of the statAleMemberInfos.
		/// </summary>
		private void validateStateAleMemberInfos(string stateCode = null)
		{
			if (m_isInitializing)
			{
				return;
			}
			if (!string.IsNullOrEmpty(stateCode))
			{
				// SingleOrDefault passes null when no state info has this code. It throws if two
				// share the code.
				var saMemInfo = m_acaDoc.Company.StateAleMemberInfos.SingleOrDefault(s => s.Get("StateCode").Equals(stateCode));
				ValidationManager.Instance.ValidateStateAleMemberInfoData(m_acaDoc.Company, saMemInfo);
			}
			else
			{
				foreach (var smi in m_acaDoc.Company.StateAleMemberInfos)
				{
					ValidationManager.Instance.ValidateStateAleMemberInfoData(m_acaDoc.Company, smi);
				}
			}
			// Company data is revalidated after every state validation, because state answers feed
			// company-level rules.
			ValidationManager.Instance.ValidateCompanyData(m_acaDoc.Company);
		}

		/// <summary>
		/// Occurs immediately after the entity validation error for the aca document item has been selected.
		/// </summary>
		/// <param name="error">The error value for the error variable.</param>
		public void SetFocus(EntityValidationError error)
		{
			// An empty property name is routed to the other ALE members window.
			if (error.PropertyName == "")
			{
				// Open the other ALE members window
				showAleMembers();
				return;
			}

			// Find the control we need to focus and give it focus
			var control = FindVisualChild.GetAllChildren(this).OfType<FrameworkElement>().Where(c =>
			{
				if (c.Tag == null) { return false; }
				// Tags may hold several "PROP|Name" entries separated by ";".
				foreach (var tagEntry in c.Tag.ToString().Split(";".ToCharArray()))
				{
					var tagParts = tagEntry.Split("|".ToCharArray());
					if (tagParts.Length == 0)
					{
						return false;
					}
					if (tagParts[0] == "PROP")
					{
						// Find the child control by its name.
						if (tagParts[1].Contains("State"))
						{
							// Only the text before the first "State" is compared.
							// "DoStateReportingCombo" matches an error on a property named "Do".
							if (tagParts[1].Split(new[] { "State" }, StringSplitOptions.None)[0] == error.PropertyName)
							{
								return true;
							}
						}
						if (tagParts[1] == error.PropertyName)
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

				// The state filing combo opens its list so the user can see the flagged choices.
				if (control.Tag.Equals("PROP|DoStateReportingCombo"))
				{
					((WpfCollectionSelectors.Support.CustomControls.CheckableListComboBox)control).IsDropDownOpen = true;
				}
			}
		}

		/// <summary>
		/// Prepares the step.
		/// </summary>
		/// <param name="step">The specified step of the user control.</param>
		public void SetStep(ProcessStep step)
		{

		}

		/// <summary>
		/// Returns the actual UserControl containing the UI Visuals .
		/// </summary>
		public UserControl Control { get { return this; } }

		/// <summary>
		/// Shows AleMembers window.
		/// </summary>
		/// <param name="sender">The object thta invokes the event.</param>
		/// <param name="e">The routed event data of the trigger event.</param>
		private void Button_Click(object sender, RoutedEventArgs e)
		{
			showAleMembers();
		}

		/// <summary>
		/// Shows the ALE members window and performs validation.
		/// </summary>
		private void showAleMembers()
		{
			new OtherAleMembersWindow()
			{
				Owner = PreparerWindow.Instance
			}.ShowDialog(m_acaDoc.Company);

			// Members may change in the dialog, so members and company data are revalidated after
			// it closes.
			validateAleMembers();
		}

		/// <summary>
		/// Performs validation on this code.
		/// </summary>
		public void Validate()
		{
			validateAleMembers();
			validateStateAleMemberInfos();
			// Runs last. With data on the screen, it can raise the 4980H prompt, whose confirm
			// runs Validate again.
			validate4980H();
		}

		/// <summary>
		/// Hooks up the help and validates the screen once it has been loaded.
		/// </summary>
		/// <param name="sender">The user control that was loaded.</param>
		/// <param name="e">The routed event data.</param>
		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			HelpIntegration.HookUiHelp(this, true);
			// Validation is enabled here, so this Validate is the first run for the screen.
			m_isInitializing = false;
			Validate();
		}

		/// <summary>
		/// Event handler for state report.
		/// </summary>
		/// <param name="sender">The checkbox that calls the event.</param>
		/// <param name="e">The routed event data of the trigger method.</param>
		private void IsSelfInsuredEmployerNO_Checked(object sender, RoutedEventArgs e)
		{
			if (((CheckBox)sender).IsChecked != true)
			{
				Validate();
				return;
			}

			var company = Company;
			// A prompt is needed only when some employee has covered individuals or is marked
			// self-insured.
			if (company.Employees.Any(emp => AsEmployee(emp).CoveredIndividuals.Any() || AsEmployee(emp).IsEmployerSponsoredSelfInsured))
			{
				// Show confirmation message for clearing IsEmployerSponsoredSelfInsured  and  the covered individuals.
				var alertResult = new CoveredIndividualRejectionAlertWindow1()
				{
					Owner = PreparerWindow.Instance
				}.ShowDialog();

				if (alertResult.Value)
				{
					foreach (Employee emp in company.Employees)
					{

						emp.IsEmployerSponsoredSelfInsured = false;

						// With change tracking, covered individuals are marked RuleDelete and stay
						// in the list. Otherwise they are removed outright.
						if (Entity.IsChangeTrackingEnabled)
						{
							foreach (var ci in emp.CoveredIndividuals)
							{
								ci.AcdStatus = AcdStatus.RuleDelete;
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
					// Cancel restores "Yes" and keeps employee data.
					company.IsSelfInsuredEmployer = true;
				}
			}
			Validate();
		}

		/// <summary>
		/// Setup bone for handling all employee check value changes.
		/// </summary>
		/// <param name="sender">The caller of this method.</param>
		/// <param name="e">The routed event data thrown by the checkbox.</param>
		private void AreAllEmployeesIncluded_CheckChanged(object sender, RoutedEventArgs e)
		{
			if (m_isInitializing)
			{
				return;
			}
			updateAreAllEMployeesIncluded();
		}

		/// <summary>
		/// Update all total number of forms controls.
		/// </summary>
		private void updateAreAllEMployeesIncluded()
		{
			// Any state other than checked, null included, clears the total.
			if (chkAreAllEmployeesIncludedYES.IsChecked != true)
			{
				Company.TotalNumberOfFormsFiled = "";
			}
			else
			{
				updateTotalNumberOfFormsField(chkAreAllEmployeesIncludedYES.IsChecked ?? false);

			}
			validateCompanyData();
		}

		/// <summary>
		/// Creates a dropdown list with an empty selection item.
		/// </summary>
		/// <param name="items">The items to add to the list.</param>
		/// <returns>An observable collection of string objects.</returns>
		private System.Collections.ObjectModel.ObservableCollection<string> createDropdownListWithEmptySelection(System.Collections.ObjectModel.ObservableCollection<string> items)
		{
			List<string> tempItems = new List<string>();
			// The empty first entry lets the user leave the safe harbor code unselected.
			tempItems.Add("");
			tempItems.AddRange(items);

			return new System.Collections.ObjectModel.ObservableCollection<string>(tempItems);
		}

		/// <summary>
		/// Updates the view in the user interface.
		/// </summary>
		/// <param name="acaDoc">The instance of the ACA document object.</param>
		private void updateEmployeeCount(AcaDoc acaDoc)
		{
			WindowVm.CompanyVm.EmployeeCount = acaDoc.Company.Employees.Count(e => e.AcdStatus != AcdStatus.RuleDelete);

			var bindingExpr = txtEmployeeCount.GetBindingExpression(TextBox.TextProperty);
			// Refreshes the read-only one-way box after the count is replaced.
			bindingExpr?.UpdateTarget();
		}

		/// <summary>
		/// Navigates to the first state page.
		/// </summary>
		private void NavBar_NavigateToFirstEntity(object sender, RoutedEventArgs e)
		{
			WindowVm.StatePageManager.FirstPage();
		}

		/// <summary>
		/// Navigates to the previous state page.
		/// </summary>
		private void NavBar_NavigateToPreviousEntity(object sender, RoutedEventArgs e)
		{
			WindowVm.StatePageManager.PreviousPage();
		}

		/// <summary>
		/// Navigates to the next state page.
		/// </summary>
		private void NavBar_NavigateToNextEntity(object sender, RoutedEventArgs e)
		{
			WindowVm.StatePageManager.NextPage();
		}

		/// <summary>
		/// Navigates to the last state page.
		/// </summary>
		private void NavBar_NavigateToLastEntity(object sender, RoutedEventArgs e)
		{
			WindowVm.StatePageManager.LastPage();
		}

		/// <summary>
		/// Event handler for clcbStateFilings control.
		/// </summary>
		/// <param name="__">The method parameter.</param>
		private void ClcbStateFilings_ItemsSourceChanged(DependencyPropertyChangedEventArgs __)
		{
			// The combo's items are rebound whenever its source is replaced or opened, so enabled
			// states follow the current data.
			CheckableListComboBoxHelpers.UpdateClcbItemsIsEnabledBindings(clcbStateFilings);
		}

		/// <summary>
		/// This method performs verification of several checkBox members of the state filing.
		/// </summary>
		/// <param name="sender">The object that invokes the event.</param>
		/// <param name="e">The Event data that was changed.</param>
		private void ClcbStateFilings_DropDownOpened(object sender, EventArgs e)
		{
			CheckableListComboBoxHelpers.UpdateClcbItemsIsEnabledBindings(clcbStateFilings);
		}

		/// <summary>
		/// Represents the model that is a dependency object instance of this type.
		/// </summary>
		public class ViewModel : DependencyObject
		{
			/// <summary>
			/// This value represents the company information edit method.
			/// </summary>
			public static DependencyProperty IsCompanyContactEditableProperty = DependencyProperty.Register("IsCompanyContactEditable", typeof(bool), typeof(ViewModel), null, null);
			/// <summary>
			/// This value represents the company information can now be modified flag.
			/// </summary>
			public bool IsCompanyContactEditable
			{
				get { return (bool)GetValue(IsCompanyContactEditableProperty); }
				set { SetValue(IsCompanyContactEditableProperty, value); }
			}

			/// <summary>
			/// This value represents the company safe harbor codes dependency property.
			/// </summary>
			public static readonly DependencyProperty CompanySafeHarborCodesProperty =
				DependencyProperty.Register("CompanySafeHarborCodes", typeof(ObservableCollection<string>), typeof(ViewModel));
			/// <summary>
			/// This value represents the company safe harbor codes.
			/// </summary>
			public ObservableCollection<string> CompanySafeHarborCodes
			{
				get { return (ObservableCollection<string>)GetValue(CompanySafeHarborCodesProperty); }
				set { SetValue(CompanySafeHarborCodesProperty, value); }
			}

			/// <summary>
			/// This value represents the does foreign addresses exist existence for the value.
			/// </summary>
			public static readonly DependencyProperty DoForeignAddressesExistProperty =
				DependencyProperty.Register("DoForeignAddressesExist", typeof(bool), typeof(ViewModel));
			/// <summary>
			/// This value represents the does forgeign addresses exist state.
			/// </summary>
			public bool DoForeignAddressesExist
			{
				get { return (bool)GetValue(DoForeignAddressesExistProperty); }
				set { SetValue(DoForeignAddressesExistProperty, value); }
			}

			/// <summary>
			/// This value represents the covered individuals dependency property.
			/// </summary>
			public static readonly DependencyProperty DoCoveredIndividualsExistProperty =
				DependencyProperty.Register("DoCoveredIndividualsExist", typeof(bool), typeof(ViewModel));
			/// <summary>
			/// This value represents the covered indiciduals existence value of this property.
			/// </summary>
			public bool DoCoveredIndividualsExist
			{
				get { return (bool)GetValue(DoCoveredIndividualsExistProperty); }
				set { SetValue(DoCoveredIndividualsExistProperty, value); }
			}

			/// <summary>
			/// Occurs when the do state exists changed.
			/// </summary>
			public event RoutedPropertyChangedEventHandler<bool?> DoStateReportingChanged;
			/// <summary>
			/// This value represents the do stat exists dependency property.
			/// </summary>
			public static DependencyProperty DoStateReportingProperty =
				DependencyProperty.Register("DoStateReporting", typeof(bool?), typeof(ViewModel), new PropertyMetadata(delegate (DependencyObject s, DependencyPropertyChangedEventArgs e)
				{
					if (s is ViewModel viewModel)
					{
						// Listeners run before the entity write below. CompanyUi's handler may set
						// DoStateReporting again, re-entering this callback.
						viewModel.DoStateReportingChanged?.Invoke(s, new RoutedPropertyChangedEventArgs<bool?>((bool?)e.OldValue, (bool?)e.NewValue));

						// Through the window singleton, every change reaches the company entity,
						// whichever view model instance raised it.
						PreparerWindow.Instance.Vm.CompanyVm.Entity.Set("DoStateReporting", viewModel.DoStateReporting);
					}
				}));

			/// <summary>
			/// This value represents the does stat exists property value.
			/// </summary>
			public bool? DoStateReporting
			{
				get { return (bool?)GetValue(DoStateReportingProperty); }
				set { SetValue(DoStateReportingProperty, value); }
			}

			/// <summary>
			/// This value represents the does stat exists changed event method.
			/// </summary>
			public static readonly RoutedEvent DoStateReportingChangedEvent
				= EventManager.RegisterRoutedEvent("DoStateReportingChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ViewModel));
		}

		/// <summary>
		/// Occurs to show the UI states.
		/// </summary>
		internal class UiStates
		{
			/// <summary>
			/// This value represents the manually changing state filing check checkbox.
			/// </summary>
			public bool ManuallyChangingStateFilingCheck { get; set; }
			/// <summary>
			/// This value represents the manually changing state rejection alert checkbox.
			/// </summary>
			public bool ManuallyChangingStateRejectionAlert { get; set; }

			/// <summary>
			/// This value represents the locker method for locking the calculation chain.
			/// </summary>
			private readonly object locker = new object();

			/// <summary>
			/// This value represents the current id of the element under inspection.
			/// </summary>
			public string ID { get; } = Guid.NewGuid().ToString();

			/// <summary>
			/// This method gets the ManuallyChangingStateFilingCheck and returns its boolean value on call.
			/// </summary>
			/// <returns>A boolean value that is true or false.</returns>
			internal bool GetManuallyChangingStateFilingCheck()
			{
				// All flag reads and writes go through one lock object.
				lock (locker)
				{
					return ManuallyChangingStateFilingCheck;
				}
			}

			/// <summary>
			/// This method performs a set of the current state for the value of the state filing check.
			/// </summary>
			/// <param name="newValue">A value that denotes if the value is new or not.</param>
			internal void SetManuallyChangingStateFilingCheck(bool newValue)
			{
				lock (locker)
				{
					ManuallyChangingStateFilingCheck = newValue;
				}
			}

			/// <summary>
			/// This code retrieves the state of the current rejection regarding its modification state.
			/// </summary>
			/// <returns>A boolean value that is true or false to determine the state of the current value.</returns>
			internal bool GetManuallyChangingStateRejectionAlert()
			{
				lock (locker)
				{
					return ManuallyChangingStateRejectionAlert;
				}
			}

			/// <summary>
			/// This method updates the value of the current Manual Change State to the new value requested from the original value.
			/// </summary>
			/// <param name="newValue">The new set value of the ManuallyChangingStateRejectionAlert value.</param>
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
