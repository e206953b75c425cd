/*
 * Drives the company step of the preparer window. Init takes the company from the window view
 * model, sets up this control's dependency-property view model, and keeps the control disabled
 * until setup ends. After that, checkbox and lost-focus handlers rerun company validation through
 * ValidationManager. Several NO answers first show a rejection dialog: accepting it clears the
 * dependent company data, and declining it sets the flag back to true. m_isInitializing makes
 * validation do nothing until Loaded, and monthly fields are named by a prefix plus a value name.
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
using AcaSupport.F1095C.Y2016;
using AcaPreparer.F1095C.Y2023;
using AcaPreparer.F1095C.Y2015;

namespace AcaPreparer.F1095C.Y2016
{
public partial class CompanyUi : UserControl, IProcessStepUiNew
{
	/// <summary>
	/// Replaced on every Init; DataContext is the control itself, so bindings reach this as Vm.
	/// </summary>
	public ViewModel Vm {get; set;}
	public PreparerWindow.ViewModel WindowVm {get; set;}

	/// <summary>
	/// Dependency properties, so WPF bindings are notified of changes without
	/// INotifyPropertyChanged.
	/// </summary>
	public class ViewModel : DependencyObject {
		/// <summary>
		/// Registered with null metadata, so it stays false until Init sets it to true.
		/// </summary>
		public static DependencyProperty IsCompanyContactEditableProperty = DependencyProperty.Register("IsCompanyContactEditable", typeof(Boolean), typeof(CompanyUi.ViewModel), null);

		public bool IsCompanyContactEditable {
			get { return (bool)GetValue(IsCompanyContactEditableProperty); }
			set { SetValue(IsCompanyContactEditableProperty, value); }
		}

		public static readonly DependencyProperty CompanySafeHarborCodesProperty = DependencyProperty.Register("CompanySafeHarborCodes", typeof(ObservableCollection<string>), typeof(CompanyUi.ViewModel));
		public ObservableCollection<string> CompanySafeHarborCodes {
			get { return (ObservableCollection<string>)GetValue(CompanySafeHarborCodesProperty); }
			set { SetValue(CompanySafeHarborCodesProperty, value); }
		}

		public static readonly DependencyProperty DoForeignAddressesExistProperty = DependencyProperty.Register("DoForeignAddressesExist", typeof(bool), typeof(CompanyUi.ViewModel));
		public bool DoForeignAddressesExist {
			get { return (bool)GetValue(DoForeignAddressesExistProperty); }
			set { SetValue(DoForeignAddressesExistProperty, value); }
		}

		public static readonly DependencyProperty DoCoveredIndividualsExistProperty = DependencyProperty.Register("DoCoveredIndividualsExist", typeof(bool), typeof(CompanyUi.ViewModel));
		public bool DoCoveredIndividualsExist {
			get { return (bool)GetValue(DoCoveredIndividualsExistProperty); }
			set { SetValue(DoCoveredIndividualsExistProperty, value); }
		}
	}
}

public partial class CompanyUi {
	private AcaDoc m_acaDoc;
	/// <summary>
	/// True from the start of Init until UserControl_Loaded; during that time validateAleMembers,
	/// validateCompanyData, the transmittal NO handler and AreAllEmployeesIncluded_CheckChanged
	/// return early, so events raised while bindings load do nothing.
	/// </summary>
	private bool m_isInitializing;
	/// <summary>
	/// Set only while the authoritative-transmittal data is being cleared, so the aggregated-group
	/// and 4980H checks skip their own dialogs during those changes.
	/// </summary>
	private bool m_isScrubbingAuthoritativeTransmittalInfo;

	/// <summary>
	/// Casts to the 2016 company type, so the window view model must already hold a 2016 company.
	/// </summary>
	private AcaSupport.F1095C.Y2016.Company GetCompany() { return (AcaSupport.F1095C.Y2016.Company) WindowVm.CompanyVm.Company; }
	private AcaSupport.F1095C.Y2016.Employee AsEmployee(AcaSupport.Prototypes.Employee employee) { return (AcaSupport.F1095C.Y2016.Employee) employee; }
	private AcaSupport.F1095C.Y2016.CoveredIndividual AsCoveredIndividual(AcaSupport.Prototypes.CoveredIndividual coveredIndividual) { return (AcaSupport.F1095C.Y2016.CoveredIndividual) coveredIndividual; }

	/// <summary>
	/// AllYear comes first, so the all-year value is handled with the twelve months; "Jan" plus
	/// "AggregatedGroup" gives the property name "JanAggregatedGroup".
	/// </summary>
	private List<string> monthValuePrefixes = new List<string> {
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
		"Dec",
	};

	public CompanyUi() {
		InitializeComponent();
	}

	/// <summary>
	/// GetCompany reads WindowVm.CompanyVm before it is replaced below, so the caller must pass a
	/// window view model that already holds this company.
	/// </summary>
	public void Init(AcaDoc acaDoc, PreparerWindow.ViewModel windowVm) {
		m_isInitializing = true;
		m_acaDoc = acaDoc;
		this.WindowVm = windowVm;

		var company = GetCompany();

		// Counts every employee whose status is not DELETED; for example, 10 employees with 2
		// DELETED gives 8.
		WindowVm.CompanyVm = new PreparerWindow.ViewModel.CompanyViewModel {
			Company = company,
			ValidationErrors = company.PropertyValidationErrors,
			EmployeeCount = acaDoc.Company.Employees.Count( e => e.AcdStatus != AcdStatus.DELETED),
		};

		WindowVm.IsSideBarCollapsed = true;
		WindowVm.IsCoveredIndividualsEditingAvailable = false;

		this.Vm = new CompanyUi.ViewModel();
		this.Vm.IsCompanyContactEditable = true;
		this.DataContext = this;
		// validate4980H returns while IsEnabled is false, so property changes made during setup
		// can't open its dialog.
		this.IsEnabled = false;

		// A foreign address is any country code that is not null, empty, "US" or "USA"; for
		// example, "CA" counts and "US" does not.
		company.HasForeignAddresses = company.Employees.Any(e => {
			var countryCode = AsEmployee(e).CountryCode;
			return countryCode != null && countryCode != "" && countryCode != "US" && countryCode != "USA";
		});

		Vm.DoForeignAddressesExist = company.Employees.Any(e => AsEmployee(e).CountryCode != "USA" && AsEmployee(e).CountryCode != "US" &&
			AsEmployee(e).CountryCode != "" && AsEmployee(e).CountryCode != null);

		// True when any employee is flagged employer-sponsored self-insured or has at least one
		// covered individual.
		Vm.DoCoveredIndividualsExist = company.Employees.Any(e => AsEmployee(e).IsEmployerSponsoredSelfInsured || e.CoveredIndividuals.Count > 0);
		// The leading empty entry lets the user choose no safe harbor code.
		Vm.CompanySafeHarborCodes = createDropdownListWithEmptySelection(GlobalListManager.Instance.Lists["CompanySafeHarborCodes"]);

		// A null AreAllEmployeesIncluded reads as false, which leaves the total untouched.
		updateTotalNumberOfFormsField(company.AreAllEmployeesIncluded.GetValueOrDefault());
		this.IsEnabled = true;
	}

	public void InitUpdate(AcaDoc acaDoc, PreparerWindow.ViewModel windowVm) {
		// Works only after Init has filled WindowVm.CompanyVm and when the document has an
		// employee list.
		if (WindowVm?.CompanyVm != null && acaDoc?.Company?.Employees != null) {
			updateEmployeeCount(acaDoc);
			updateAreAllEMployeesIncluded();
		}
	}

	public void Cleanup() {}

	/// <summary>
	/// Validates ALE members first, then runs the 4980H check, which can open a dialog.
	/// </summary>
	public void Validate() {
		validateAleMembers();
		validate4980H();
	}

	public UserControl Control {
		get { return this; }
	}

	private void Button_Click(object sender, RoutedEventArgs e) {
		showAleMembers();
	}

	private void showAleMembers() {
		var aleMembersWindow = new OtherAleMembersWindow();
		aleMembersWindow.Owner = PreparerWindow.Instance;
		// The dialog edits the company's ALE member list, and the members are revalidated once it
		// closes.
		aleMembersWindow.ShowDialog(m_acaDoc.Company);

		validateAleMembers();
	}

	private void validateAleMembers() {
		if (m_isInitializing) {
			return;
		}
		ValidationManager.Instance.ValidateAllAleMembers(m_acaDoc.Company);
		ValidationManager.Instance.ValidateCompanyData(m_acaDoc.Company);
	}

	/// <summary>
	/// This method is intended to set keyboard focus on UI element that is assigned to a validation error.
	/// The way it works is that it gets all the children of the current UI pane, finds the ones that are assigned to the <paramref name="error"/> in their Tag,
	/// and finds the one that has the same property name in its Tag. That UI element gets focus
	/// </summary>
	public void SetFocus(EntityValidationError error) {
		// An error with an empty property name has no field here to focus, so the ALE members
		// window opens instead.
		if (error.PropertyName == "") {
			showAleMembers();
			return;
		}

		FrameworkElement child = FindVisualChild.GetAllChildren(this)
			.OfType<FrameworkElement>().Where(
				c => {
					object tag = c.Tag;
					if (tag == null) {
						return false;
					}
					// A tag holds entries split by ';', each with fields split by '|'; for
					// example, "PROP|TotalNumberOfFormsFiled" matches an error whose PropertyName
					// is TotalNumberOfFormsFiled.
					foreach (string tagEntry in tag.ToString().Split(";".ToCharArray())) {
						string[] tagFields = tagEntry.Split("|".ToCharArray());
						if (tagFields.Length == 0) {
							return false;
						}
						if (tagFields[0] == "PROP" && tagFields[1] == error.PropertyName) {
							return true;
						}
					}
					return false;
				})
			.FirstOrDefault();

		if (child != null) {
			child.Focus();
		}
	}

	public void SetStep(ProcessStep step) {}

	private void IsAggregatedAleGroupMemberCheckBoxNO_Checked (object sender, RoutedEventArgs e) {
		// Unchecking also raises this handler, and only a checked NO goes further.
		if (((CheckBox)sender).IsChecked != true) return;

		var company = WindowVm.CompanyVm.Company;
		// Warns only when there is aggregated-group data to lose and the authoritative-transmittal
		// clearing is not already running.
		if ((company.AleMembers.Count > 0 || isAnyMonthlyChecked("AggregatedGroup")) && !m_isScrubbingAuthoritativeTransmittalInfo) {
			var ageWindow = new AggregatedGroupRejectionAlertWindow { Owner = PreparerWindow.Instance };
			// A true result means the user accepted losing the ALE members and the monthly
			// aggregated-group flags.
			if (ageWindow.ShowDialog().Value) {
				company.AleMembers.Clear();
				clearAllMonthlyCheckboxes("AggregatedGroup");
				
				validateAleMembers();
			}
			else {
				// Declining sets the property back to true, which undoes the NO choice.
				company.Set("IsAggregatedAleGroupMember", true);
			}
		}
		validateCompanyData();
	}

	private void validateCompanyData() {
		if (m_isInitializing) {
			return;
		}
		ValidationManager.Instance.ValidateCompanyData(m_acaDoc.Company);
	}

	/// <summary>
	/// Writes only when all employees are included: the employee count minus those DELETED or
	/// PROCESSED_DELETE, stored as text; for example, 12 employees with 1 DELETED and 2
	/// PROCESSED_DELETE gives "9".
	/// </summary>
	private void updateTotalNumberOfFormsField(bool allEmpsIncluded) {
		if (allEmpsIncluded) {
			GetCompany().TotalNumberOfFormsFiled = (WindowVm.CompanyVm.Company.Employees.Count -
					WindowVm.CompanyVm.Company.Employees.Count(e => e.AcdStatus == AcdStatus.DELETED || e.AcdStatus == AcdStatus.PROCESSED_DELETE))
				.ToString();
		}
	}

	private void clearAllMonthlyCheckboxes(string valueName) {
		// Sets 13 properties, the all-year one and each month, to false.
		monthValuePrefixes.ForEach( p => m_acaDoc.Company.Set( p + valueName, false));
	}

	private void clearAllMonthlyValues(string valueName, object newValue) {
		monthValuePrefixes.ForEach( p => m_acaDoc.Company.Set( p + valueName, newValue));
	}

	private bool isAnyMonthlyChecked(string valueName) {
		return monthValuePrefixes.Any(p => m_acaDoc.Company.Get<bool>(p + valueName, true));
	}

	private bool isAnyMonthlyNotBlank(string valueName) {
		// Blank means null or an empty string, so both reset values below read as blank.
		return monthValuePrefixes.Any(p => !string.IsNullOrEmpty(m_acaDoc.Company.Get<string>(p + valueName, true)));
	}

	private void IsAuthoritativeTransmittalCheckboxYES_Checked(object sender, RoutedEventArgs e) {
		if (!((CheckBox)sender).IsChecked.Value) {
			return;
		}
		this.Validate();
	}

	private void IsAuthoritativeTransmittalCheckboxNO_Checked (object sender, RoutedEventArgs e) {
		// Ignored during initialization, so not even validation runs.
		if (m_isInitializing) return;
		// Unchecking NO only revalidates.
		if (((CheckBox)sender).IsChecked != true) {
			this.Validate();
			return;
		}

		var company = GetCompany();

		// Any leftover transmittal data raises the warning; for example, a single safe harbor code
		// in March is enough.
		var shouldGiveRejectionWarning =
			company.TotalNumberOfFormsFiled != "" ||
			company.IsAggregatedAleGroupMember != null ||
			company.AleMembers.Count > 0 ||
			company.AreAllEmployeesIncluded != null ||
			company.HasCoeQualifyingOfferMethod ||
			company.HasCoeQualifyingOfferMethodTransitionRelief ||
			company.HasCoeSection4980HTransitionRelief ||
			company.HasCoe98PctOfferMethod ||
			isAnyMonthlyChecked("MinCovOffer") ||
			isAnyMonthlyNotBlank("FullTimeEmpCount") ||
			isAnyMonthlyNotBlank("TotalEmpCount") ||
			isAnyMonthlyChecked("AggregatedGroup") ||
			isAnyMonthlyNotBlank("SafeHarbor");
		if (shouldGiveRejectionWarning) {
			var ageWindow = new AuthoritativeTransmittalRejectionAlertWindow { Owner = PreparerWindow.Instance };
			var rejectedChanges = ageWindow.ShowDialog();

			if (rejectedChanges.Value) {
				// Held for the whole clearing step so the aggregated-group and 4980H checks skip
				// their dialogs while values are reset.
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

				// Count fields go back to null and safe harbor codes to an empty string;
				// isAnyMonthlyNotBlank treats both as blank.
				clearAllMonthlyValues("FullTimeEmpCount", null);
				clearAllMonthlyValues("TotalEmpCount", null);
				clearAllMonthlyValues("SafeHarbor", "");

				validateCompanyData();
				m_isScrubbingAuthoritativeTransmittalInfo = false;
			}
			else {
				// Declining sets the transmittal back to YES.
				company.IsAuthoritativeTransmittal = true;
			}
		}
		// Runs on every path, whether or not the warning was shown.
		this.Validate();
	}

	/// <summary>
	/// Loaded ends initialization, so this is the first validation that takes effect.
	/// </summary>
	private void UserControl_Loaded(object sender, RoutedEventArgs e) {
		HelpIntegration.HookUiHelp(this, true);
		m_isInitializing = false;
		Validate();
	}

	private ObservableCollection<string> createDropdownListWithEmptySelection(ObservableCollection<string> items) {
		var updatedItemList = new List<string> {""};
		updatedItemList.AddRange(items);
		return new ObservableCollection<string>(updatedItemList);
	}

	private void Section4980HCheckbox_Checked(object sender, RoutedEventArgs e) {
		validate4980H();
		validateCompanyData();
	}

	private void validate4980H() {
		if (!IsEnabled) {
			return;
		}
		var company = GetCompany();

		// Turning relief off while any month has a safe harbor code asks whether to clear all the
		// codes; declining turns relief back on.
		if (!company.HasCoeSection4980HTransitionRelief && isAnyMonthlyNotBlank("SafeHarbor") && !m_isScrubbingAuthoritativeTransmittalInfo) {
			var ageWindow = new Section4980HTransitionalReliefRejectionAlertWindow { Owner = PreparerWindow.Instance };
			if (ageWindow.ShowDialog().Value) {
				clearAllMonthlyValues("SafeHarbor", "");
				// Validate calls this method again, but the codes are now blank, so the dialog
				// does not show a second time.
				this.Validate();
			}
			else {
				company.HasCoeSection4980HTransitionRelief = true;
			}
		}
	}

	private void DefaultCheckedHandler(object sender, RoutedEventArgs e) {
		validateCompanyData();
	}

	private void DefaultLostFocusHandler(object sender, RoutedEventArgs e) {
		validateCompanyData();
	}

#region dropdown-based CompanyUI setter events
	private void MonthlyValueChangedHandler(object sender, RoutedEventArgs e) {
		var c = m_acaDoc.Company;
		// Runs EntityDefManager's syncretize handlers on the company before validating it.
		EntityDefManager.Instance.RunSyncretizeHandlers(c);
		this.validateCompanyData();
	}
#endregion

	private void IsSelfInsuredEmployerNO_Checked(object sender, RoutedEventArgs e) {
		if (((CheckBox)sender).IsChecked != true) {
			Validate();
			return;
		}

		var company = GetCompany();

		bool areThereCoveredIndividuals = company.Employees.Any(emp => {
			var employee = AsEmployee(emp);
			// True when any employee has covered individuals or is flagged employer-sponsored
			// self-insured.
			return employee.CoveredIndividuals.Any() || employee.IsEmployerSponsoredSelfInsured;
		});

		if (areThereCoveredIndividuals) {
			var warningSelfInsuredAtCompanyLevel = new CoveredIndividualRejectionAlertWindow1 { Owner = PreparerWindow.Instance };

			if (warningSelfInsuredAtCompanyLevel.ShowDialog().Value) {
				foreach (var e2 in company.Employees) {
					AsEmployee(e2).IsEmployerSponsoredSelfInsured = false;
					// With change tracking on, covered individuals are marked DELETED and kept;
					// with it off, the lists are emptied.
					if (Entity.IsChangeTrackingEnabled) {
						foreach (var c in e2.CoveredIndividuals) {
							c.AcdStatus = AcdStatus.DELETED;
						}
					}
					else {
						e2.CoveredIndividuals.Clear();
					}
				}
				validateCompanyData();
			}
			else {
				// Declining sets self-insured back to YES.
				company.IsSelfInsuredEmployer = true;
			}
		}

		Validate();
	}

	private void AreAllEmployeesIncluded_CheckChanged(object sender, RoutedEventArgs e) {
		if (m_isInitializing) return;
		updateAreAllEMployeesIncluded();
	}

	private void updateAreAllEMployeesIncluded() {
		// if set to NO we want to clear out any value that was set for TotalNumberOfForms as that field is no longer relevant once the NO value is selected
		if (!chkAreAllEmployeesIncludedYES.IsChecked.GetValueOrDefault()) {
			GetCompany().TotalNumberOfFormsFiled = "";
		}
		else {
			updateTotalNumberOfFormsField(chkAreAllEmployeesIncludedYES.IsChecked.GetValueOrDefault());
		}
		validateCompanyData();
	}

	private void updateEmployeeCount(AcaDoc acaDoc) {
		WindowVm.CompanyVm.EmployeeCount = acaDoc.Company.Employees.Count( e => e.AcdStatus != AcdStatus.DELETED);
		// After the count changes, UpdateTarget reloads txtEmployeeCount's Text from its binding;
		// nothing happens if the box has no Text binding.
		var bindingExpression = BindingOperations.GetBindingExpression((DependencyObject) txtEmployeeCount, TextBox.TextProperty);
		if (bindingExpression != null) bindingExpression.UpdateTarget();
	}
}
}
