/*
 * A WPF user control that edits company-level data of a 1095-C document and binds to itself. Init
 * must run first: it reads the company from the window view model, replaces that view model's
 * company section, and fills a local ViewModel. While m_isInitializing is set, validation and
 * several handlers do nothing; the Loaded event clears it and runs the first Validate. Checkbox
 * handlers guard against conflicting data. When data depends on a choice being undone, they ask
 * for confirmation, then either clear that data or set the choice back. Most edits end by asking
 * ValidationManager to revalidate the company.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using AcaSupport;
using AcaSupport.Prototypes;
using AcaSupport.F1095C.Y2018;
using AcaPreparer.F1095C.Y2015;
using AcaPreparer.F1095C.Y2023;
using Company = AcaSupport.F1095C.Y2018.Company;
using Employee = AcaSupport.F1095C.Y2018.Employee;
using CoveredIndividual = AcaSupport.F1095C.Y2018.CoveredIndividual;

namespace AcaPreparer.F1095C.Y2018
{
    public partial class CompanyUi : IProcessStepUiNew
    {
        /// <summary>
        /// The document given to Init. The monthly helpers, the validation calls and the ALE
        /// members dialog all work on its Company.
        /// </summary>
        private AcaDoc m_acaDoc;
        public ViewModel Vm { get; set; }
        public PreparerWindow.ViewModel WindowVm { get; set; }
        /// <summary>
        /// Set from Init until UserControl_Loaded. While it is set, validation and the handlers
        /// that check it return early, so events raised while bindings are set up trigger no
        /// validation and no dialogs.
        /// </summary>
        private bool m_isInitializing;
        /// <summary>
        /// True only while the authoritative-transmittal fields are being cleared. It keeps the
        /// aggregated-group and 4980H alerts from appearing while that clearing runs.
        /// </summary>
        private bool m_isScrubbingAuthoritativeTransmittalInfo;
        /// <summary>
        /// Each prefix is joined to a value name to make one of 13 company keys. For example, "Jan"
        /// + "SafeHarbor" gives "JanSafeHarbor".
        /// </summary>
        List<string> monthValuePrefixes = new List<string> { "AllYear", "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec" };
        /// <summary>
        /// Reads the company from the window view model and casts it to the 2018 type. Every
        /// handler works on this instance.
        /// </summary>
        Company Company => (Company)WindowVm.CompanyVm.Company;

        /// <summary>
        /// Uses dependency properties so the XAML bindings update when Init assigns them.
        /// </summary>
        public class ViewModel : DependencyObject
        {
            public static DependencyProperty IsCompanyContactEditableProperty = DependencyProperty.Register("IsCompanyContactEditable", typeof(bool), typeof(ViewModel), null, null);
            public bool IsCompanyContactEditable
            {
                get { return (bool)GetValue(IsCompanyContactEditableProperty); }
                set { SetValue(IsCompanyContactEditableProperty, value); }
            }

            public static readonly DependencyProperty CompanySafeHarborCodesProperty = DependencyProperty
                                    .Register("CompanySafeHarborCodes",
                                    typeof(ObservableCollection<string>),
                                    typeof(ViewModel));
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
        }

        public CompanyUi()
        {
            InitializeComponent();
        }

        public void Init(AcaDoc acaDoc, PreparerWindow.ViewModel windowVm)
        {
            m_isInitializing = true;
            m_acaDoc = acaDoc;
            WindowVm = windowVm;
            // Read before CompanyVm is replaced. The windowVm passed in must therefore already
            // hold a company of the 2018 type.
            var company = Company;

            // EmployeeCount leaves out employees marked Deleted. For example, 12 employees with 2
            // deleted gives 10.
            WindowVm.CompanyVm = new PreparerWindow.ViewModel.CompanyViewModel
            {
                Company = company,
                ValidationErrors = company.PropertyValidationErrors,
                EmployeeCount = acaDoc.Company.Employees.Count(e => e.AcdStatus != AcdStatus.Deleted)
            };
            WindowVm.IsSideBarCollapsed = true;
            WindowVm.IsCoveredIndividualsEditingAvailable = false;

            Vm = new ViewModel();
            Vm.IsCompanyContactEditable = true;

            DataContext = this;
            // The control stays disabled until Init finishes. validate4980H returns while
            // IsEnabled is false, so no 4980H dialog can appear during setup.
            IsEnabled = false;

            // An employee counts as foreign when the country code is not null, not empty, and
            // neither "US" nor "USA". For example, "CA" makes this true.
            company.HasForeignAddresses = company.Employees.Any(e => 
            {
                var empCountryCode = ((Employee)e).CountryCode;
                return   empCountryCode != null 
                      && empCountryCode != "" 
                      && empCountryCode != "US" 
                      && empCountryCode != "USA";
            });
            Vm.DoForeignAddressesExist = company.Employees.Any(e => 
            {
                var countryCode = ((Employee)e).CountryCode;
                return   countryCode != "USA" 
                      && countryCode != "US" 
                      && countryCode != "" 
                      && countryCode != null;
            });

            // True when any employee is flagged employer-sponsored self-insured or has at least
            // one covered individual.
            Vm.DoCoveredIndividualsExist = company.Employees.Any(e => ((Employee) e).IsEmployerSponsoredSelfInsured 
                                                                      || e.CoveredIndividuals.Count > 0);

            // Puts an empty entry ahead of the global safe harbor codes so the dropdown can show
            // no selection.
            Vm.CompanySafeHarborCodes = createDropdownListWithEmptySelection(GlobalListManager.Instance.Lists["CompanySafeHarborCodes"]);
            // A null AreAllEmployeesIncluded counts as false, which leaves TotalNumberOfFormsFiled
            // unchanged.
            updateTotalNumberOfFormsField(company.AreAllEmployeesIncluded ?? false);
            IsEnabled = true;
        }

        public void InitUpdate(AcaDoc acaDoc, PreparerWindow.ViewModel windowVm)
        {
            // Works through the WindowVm stored by Init, not the windowVm argument, so it does
            // nothing if Init has not run.
            var companyVm = WindowVm?.CompanyVm;
            if (companyVm != null)
            {
                if (acaDoc?.Company?.Employees != null)
                {
                    updateEmployeeCount(acaDoc); 

                    updateAreAllEMployeesIncluded();
                }
            }
        }

        public void Cleanup()
        {
        }

        /// <summary>
        /// ALE member validation runs first. validate4980H can then open a dialog and, if the user
        /// confirms, run Validate again.
        /// </summary>
        public void Validate()
        {
            validateAleMembers();
            validate4980H();
        }

        public UserControl Control { get { return this; } }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            showAleMembers();
        }

        private void showAleMembers()
        {
            // A modal dialog owned by the main window. The ALE members are validated again after
            // it closes.
            var window = new OtherAleMembersWindow {Owner = PreparerWindow.Instance};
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

        public void SetFocus(EntityValidationError error)
        {
            // An error with an empty property name opens the ALE members dialog instead of
            // focusing a control.
            if (error.PropertyName == "")
            {
                showAleMembers();
                return;
            }

            // Searches all child elements for a Tag such as "PROP|Name;...". Entries are split on
            // ';' and fields on '|', and the first element whose PROP entry matches the error's
            // property name gets focus.
            var control = FindVisualChild.GetAllChildren(this).OfType<FrameworkElement>().Where(c =>
            {
                var tag = c.Tag;

                if (tag == null)
                    return false;

                foreach (var validation in tag.ToString().Split(";".ToCharArray()))
                {
                    var values = validation.Split("|".ToCharArray());

                    if (values.Length == 0)
                        return false;

                    if (values[0] != "PROP")
                        continue;

                    if (values[1] == error.PropertyName)
                        return true;
                }

                return false;
            }).FirstOrDefault();

            if (control != null)
                control.Focus();
        }

        public void SetStep(ProcessStep step)
        {
        }

        private void IsAggregatedAleGroupMemberCheckBoxNO_Checked(object sender, RoutedEventArgs e)
        {
            // Also runs on uncheck events, so it returns unless the box is now checked.
            if (!((CheckBox)sender).IsChecked.Value) return;

            AcaSupport.Prototypes.Company companyVm = WindowVm.CompanyVm.Company;

            // Warns only when ALE members or monthly aggregated-group flags exist, and not while
            // the authoritative-transmittal data is being cleared.
            if ((companyVm.AleMembers.Count > 0 || isAnyMonthlyChecked("AggregatedGroup")) && !m_isScrubbingAuthoritativeTransmittalInfo)
            {
                // ShowDialog returning true means the user agreed to discard the aggregated-group
                // data.
                if (new AggregatedGroupRejectionAlertWindow { Owner = PreparerWindow.Instance }.ShowDialog().Value)
                {
                    companyVm.AleMembers.Clear();
                    clearAllMonthlyCheckboxes("AggregatedGroup");

                    validateAleMembers();
                }
                else
                {
                    // When the user declines, setting the member flag back to true cancels the
                    // "No" choice.
                    companyVm.Set("IsAggregatedAleGroupMember", true);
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

        private void updateTotalNumberOfFormsField(bool allEmpsIncluded)
        {
            // The form count leaves out employees marked Deleted or New. For example, 10 employees
            // with 1 deleted and 2 new gives "7".
            if (allEmpsIncluded)
                Company.TotalNumberOfFormsFiled = (WindowVm.CompanyVm.Company.Employees.Count -
                                                   (WindowVm.CompanyVm.Company.Employees.Count(e =>
                                                        e.AcdStatus == AcdStatus.Deleted ||
                                                        e.AcdStatus == AcdStatus.New))
                                                  ).ToString();  
        }

        private void clearAllMonthlyCheckboxes(string valueName)
        {
            monthValuePrefixes.ForEach(p => {
                m_acaDoc.Company.Set(p + valueName, false);
            });
        }

        /// <summary>
        /// Callers pass null to clear the monthly employee counts and "" to clear the safe harbor
        /// codes.
        /// </summary>
        private void clearAllMonthlyValues(string valueName, object newValue)
        {
            monthValuePrefixes.ForEach(p => {
                m_acaDoc.Company.Set(p + valueName, newValue);
            });
        }

        private bool isAnyMonthlyChecked(string valueName)
        {
            // True if any of the 13 monthly flags for the name, all-year included, is set.
            return monthValuePrefixes.Any(p => m_acaDoc.Company.Get<bool>(p + valueName, true));
        }

        private bool isAnyMonthlyNotBlank(string valueName)
        {
            return monthValuePrefixes.Any(p => !string.IsNullOrEmpty(m_acaDoc.Company.Get<string>(p + valueName, true)));
        }

        private void IsAuthoritativeTransmittalCheckboxYES_Checked(object sender, RoutedEventArgs e)
        {
            if (!((CheckBox)sender).IsChecked.Value) return;
            Validate();
        }

        private void IsAuthoritativeTransmittalCheckboxNO_Checked(object sender, RoutedEventArgs e)
        {
            if (m_isInitializing) return;

            // The handler also runs when the box is unchecked. In that case it only revalidates.
            bool? checkboxValue = ((CheckBox)sender).IsChecked;
            if (!checkboxValue.Value)
            {
                Validate();
                return;
            }

            var company = Company;

            // Looks for any data that belongs to an authoritative transmittal. Only when such data
            // exists does choosing "No" need confirmation.
            if (company.TotalNumberOfFormsFiled != "" || 
                    company.IsAggregatedAleGroupMember.HasValue ||
                    company.AleMembers.Count > 0 ||
                    company.AreAllEmployeesIncluded.HasValue ||
                    company.HasCoeQualifyingOfferMethod ||
                    company.HasCoeQualifyingOfferMethodTransitionRelief ||
                    company.HasCoeSection4980HTransitionRelief ||
                    company.HasCoe98PctOfferMethod ||
                    isAnyMonthlyChecked("MinCovOffer") ||
                    isAnyMonthlyNotBlank("FullTimeEmpCount") ||
                    isAnyMonthlyNotBlank("TotalEmpCount") ||
                    isAnyMonthlyChecked("AggregatedGroup") ||
                    isAnyMonthlyNotBlank("SafeHarbor")
                )
            {
                if (new AuthoritativeTransmittalRejectionAlertWindow { Owner = PreparerWindow.Instance }.ShowDialog().Value)
                {
                    // Raised for the whole clearing so the aggregated-group and 4980H handlers
                    // don't show their own alerts in between.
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

                    validateCompanyData();

                    m_isScrubbingAuthoritativeTransmittalInfo = false;
                }
                else
                {
                    // When the user declines, the company goes back to being an authoritative
                    // transmittal.
                    company.IsAuthoritativeTransmittal = true;
                }
            }

            Validate();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            HelpIntegration.HookUiHelp(this, true);
            // Initialization ends here, after loading rather than in Init, so validation starts
            // only once the visual tree and its bindings exist.
            m_isInitializing = false;

            Validate();
        }

        private ObservableCollection<string> createDropdownListWithEmptySelection(ObservableCollection<string> items)
        {
            // For example, items ["A","B"] become ["","A","B"].
            var itemsList = new List<string> { "" };
            itemsList.AddRange(items);

            return new ObservableCollection<string>(itemsList);
        }

        private void Section4980HCheckbox_Checked(object sender, RoutedEventArgs e)
        {
            validate4980H();
            validateCompanyData();
        }

        private void validate4980H()
        {
            // This checkbox is checked on an entirely different tab (company vs section 4980H).
            // So sometimes this function is run before this tab is even visible.

            if (!IsEnabled) return;

            var company = Company;

            // Safe harbor codes are kept only with 4980H transition relief. If relief is off and
            // any monthly code is filled in, the user must either clear the codes or keep the
            // relief.
            if (!company.HasCoeSection4980HTransitionRelief && 
                    isAnyMonthlyNotBlank("SafeHarbor") && 
                    !m_isScrubbingAuthoritativeTransmittalInfo)
            {
                if (new Section4980HTransitionalReliefRejectionAlertWindow { Owner = PreparerWindow.Instance }.ShowDialog().Value)
                {
                    clearAllMonthlyValues("SafeHarbor", "");
                    Validate();
                    return;
                }

                // Declining turns the relief back on so the existing codes stay valid.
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

        private void MonthlyValueChangedHandler(object sender, RoutedEventArgs e)
        {
            // Runs the entity's syncretize handlers on the company before validating it.
            EntityDefManager.Instance.RunSyncretizeHandlers(m_acaDoc.Company);
            validateCompanyData();
        }

        private void IsSelfInsuredEmployerNO_Checked(object sender, RoutedEventArgs e)
        {
            if (!((CheckBox)sender).IsChecked.Value)
            {
                Validate();
                return;
            }

            var company = Company;

            // Only asks for confirmation when some employee has covered individuals or is flagged
            // self-insured.
            if (company.Employees.Any((Func<AcaSupport.Prototypes.Employee, bool>)
                (emp => // Note: Need to type cast the lambda.  Otherwise compiler complains about vagueness.
                {
                    var empCast = (Employee)emp;
                    return empCast.CoveredIndividuals.Any() || empCast.IsEmployerSponsoredSelfInsured;
                })))
            {
                if (new CoveredIndividualRejectionAlertWindow1 { Owner = PreparerWindow.Instance }.ShowDialog().Value)
                {
                    foreach (var employee in company.Employees)
                    {
                        ((Employee)employee).IsEmployerSponsoredSelfInsured = false;

                        // With change tracking on, covered individuals are marked Deleted rather
                        // than removed. Without it, they are removed from the list.
                        if (Entity.IsChangeTrackingEnabled)
                            foreach (var ind in employee.CoveredIndividuals)
                                ind.AcdStatus = AcdStatus.Deleted;
                        else
                            employee.CoveredIndividuals.Clear();
                    }

                    validateCompanyData();
                }
                else
                {
                    // Declining sets the company back to being a self-insured employer.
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

        private void updateAreAllEMployeesIncluded()
        {
            // Unless "Yes" is checked (including the unset state), the forms-filed total is
            // cleared. Otherwise it is recomputed from the employee list.
            if (!(chkAreAllEmployeesIncludedYES.IsChecked ?? false))
            {
                Company.TotalNumberOfFormsFiled = "";
            }
            else
            {
                updateTotalNumberOfFormsField(chkAreAllEmployeesIncludedYES.IsChecked ?? false);
            }

        validateCompanyData();
        }

        private void updateEmployeeCount(AcaDoc acaDoc)
        {
            WindowVm.CompanyVm.EmployeeCount =
                acaDoc.Company.Employees.Count(e => e.AcdStatus != AcdStatus.Deleted);

            // Refreshes txtEmployeeCount's text from its binding source so the new count appears
            // in the box.
            BindingExpression emplCountField = BindingOperations.GetBindingExpression(txtEmployeeCount, TextBox.TextProperty);
            emplCountField?.UpdateTarget();
        }
    }
}
