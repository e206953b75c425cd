using Wpf = System.Windows.Controls;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using AcaSupport;
using AcaSupport.F1095C.Y2015;

using Prototypes = AcaSupport.Prototypes;
using AcaPreparer.F1095C.Y2023;
namespace AcaPreparer.F1095C.Y2015
{
    /// <summary>
    /// Interaction logic for CompanyUi.xaml
    /// </summary>
    public partial class CompanyUi : Wpf::UserControl, IProcessStepUiNew
    {
        public class ViewModel : DependencyObject
        {
            public static DependencyProperty IsCompanyContactEditableProperty = DependencyProperty.Register("IsCompanyContactEditable",
               typeof(bool),
               typeof(ViewModel));
            /// <summary>
            /// If this is true then the Company Contact First Name, Last Name, and Phone number are sent to dropdowns with editable 
            /// fields for some of the fields. 
            /// </summary>
            public bool IsCompanyContactEditable
            {
                get { return (bool)this.GetValue(IsCompanyContactEditableProperty); }
                set { this.SetValue(IsCompanyContactEditableProperty, value); }
            }
            public static readonly DependencyProperty CompanySafeHarborCodesProperty = DependencyProperty.Register("CompanySafeHarborCodes",
              typeof(ObservableCollection<string>),
              typeof(ViewModel));

            public ObservableCollection<string> CompanySafeHarborCodes
            {
                get { return (ObservableCollection<string>)this.GetValue(CompanySafeHarborCodesProperty); }
                set { this.SetValue(CompanySafeHarborCodesProperty, value); }
            }
            public static readonly DependencyProperty DoForeignAddressesExistProperty = DependencyProperty.Register("DoForeignAddressesExist",
             typeof(bool),
             typeof(ViewModel));

            public bool DoForeignAddressesExist
            {
                get { return (bool)this.GetValue(DoForeignAddressesExistProperty); }
                set { this.SetValue(DoForeignAddressesExistProperty, value); }
            }
            public static readonly DependencyProperty DoCoveredIndividualsExistProperty = DependencyProperty.Register("DoCoveredIndividualsExist",
           typeof(bool),
           typeof(ViewModel));

            public bool DoCoveredIndividualsExist
            {
                get { return (bool)this.GetValue(DoCoveredIndividualsExistProperty); }
                set { this.SetValue(DoCoveredIndividualsExistProperty, value); }
            }
        }


        private AcaDoc m_acaDoc;
        private bool m_isInitializing;
        private bool m_isScrubbingAuthoritativeTransmittalInfo = false;

        public CompanyUi()
        {
            InitializeComponent();
        }

        public ViewModel Vm { get; set; }
        public PreparerWindow.ViewModel WindowVm { get; set; }

        Company Company { get { return (Company)WindowVm.CompanyVm.Company; } }
        Employee GetEmployee(Prototypes.Employee employee)
        {
            return (Employee)employee;
        }
        CoveredIndividual GetCoveredIndividual(Prototypes.CoveredIndividual coveredIndividual)
        {
            return (CoveredIndividual)coveredIndividual;
        }
        /// <summary>
        /// A company has 12 month prefixes in every form where there are 12 monthly values.
        /// </summary>
        private List<string> monthValuePrefixes = new List<string>() { 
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
        /// Sets up the screen for one document. m_isInitializing stays true until
        /// UserControl_Loaded, so checkbox handlers fired by the first bindings skip validation and
        /// skip the alerts that clear data.
        /// </summary>
        public void Init(AcaDoc acaDoc, PreparerWindow.ViewModel windowVm)
        {
            m_isInitializing = true;

            m_acaDoc = acaDoc;
            WindowVm = windowVm;

            // Init ViewModel for WindowVm
            //
            var comp = Company;

            WindowVm.CompanyVm = new PreparerWindow.ViewModel.CompanyViewModel()
            {
                Company = comp,
                ValidationErrors = comp.PropertyValidationErrors,
                EmployeeCount = acaDoc.Company.Employees.Count(e => e.AcdStatus != AcdStatus.Deleted)
            };
            WindowVm.IsSideBarCollapsed = true;
            WindowVm.IsCoveredIndividualsEditingAvailable = false;

            // Init Vm for this content View
            //
            Vm = new ViewModel();
            Vm.IsCompanyContactEditable = true;

            // Bindings in the XAML resolve through the Vm and WindowVm properties of this control.
            this.DataContext = this;

            // The control stays disabled while the view models are built. validate4980H treats
            // IsEnabled == false as "still initializing" and returns, so the Safe Harbor prompt
            // cannot appear before line 156.
            this.IsEnabled = false;

            // Read in the flag for Foreign Addresses.
            comp.HasForeignAddresses = ((Prototypes.Company)comp).Employees.Any(e =>
            {
                var countryCode = GetEmployee(e).CountryCode;
                return countryCode != null && countryCode != "" && countryCode != "US" && countryCode != "USA";
            });
            Vm.DoForeignAddressesExist = ((Prototypes.Company)comp).Employees.Any(e =>
            {
                string countryCode = GetEmployee(e).CountryCode;
                return countryCode != "USA" && countryCode != "US" && countryCode != "" && countryCode != null;
            });
            // True when any employee is self-insured or has at least one covered individual, even
            // one marked Deleted, because this is a raw count.
            Vm.DoCoveredIndividualsExist = ((Prototypes.Company)comp).Employees.Any(e =>
            {
                return GetEmployee(e).IsEmployerSponsoredSelfInsured || e.CoveredIndividuals.Count > 0;
            });
            // The dropdown gets a copy of the global list with a blank entry in front, so the
            // shared list is not changed.
            Vm.CompanySafeHarborCodes = createDropdownListWithEmptySelection(GlobalListManager.Instance.Lists["CompanySafeHarborCodes"]);

            // A null AreAllEmployeesIncluded is read as false, and then the forms total is left as
            // loaded.
            updateTotalNumberOfFormsField(comp.AreAllEmployeesIncluded.GetValueOrDefault());
            this.IsEnabled = true;
        }


        /// <summary>
        /// Runs only after Init has created CompanyVm. Before that the call does nothing, so counts
        /// are not written into a view model that does not exist yet.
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
        public void Cleanup()
        {
        }

        /// <summary>
        /// ALE members are validated first, then the Section 4980H check. That check may prompt and
        /// clear Safe Harbor values before the final validation it triggers.
        /// </summary>
        public void Validate()
        {
            validateAleMembers();
            validate4980H();
        }

        public Wpf.UserControl Control
        {
            get { return this; }
        }

        /// <summary>
        /// Open the Other ALE Members window.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            showAleMembers();
        }

        private void showAleMembers()
        {
            var otherAleMembersWindow = new OtherAleMembersWindow();
            otherAleMembersWindow.Owner = PreparerWindow.Instance;
            otherAleMembersWindow.ShowDialog(m_acaDoc.Company);

            validateAleMembers();
        }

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
        /// An error with an empty PropertyName is treated as belonging to the Other ALE Members
        /// data, so that window is opened instead of focusing a field.
        /// </summary>
        public void SetFocus(EntityValidationError error)
        {
            if (error.PropertyName == "")
            {
                showAleMembers();
                return;
            }

            // Control Tags hold entries separated by ';', each written as "PROP|PropertyName".
            // Entries with another first part are skipped. Focus goes to the first control whose
            // property matches.
            var visualChild = FindVisualChild.GetAllChildren(this).OfType<FrameworkElement>().Where((FrameworkElement c) =>
            {
                object linkedProperty = c.Tag;
                if (linkedProperty == null)
                {
                    return false;
                }
                foreach (string property in linkedProperty.ToString().Split(";".ToCharArray()))
                {
                    string[] nameParts = property.Split("|".ToCharArray());
                    if (nameParts.Length == 0)
                    {
                        return false;
                    }
                    if (nameParts[0] != "PROP")
                    {
                        continue;
                    }
                    if (nameParts[1] == error.PropertyName)
                    {
                        return true;
                    }
                }
                return false;
            }).FirstOrDefault();
            visualChild?.Focus();
        }


        public void SetStep(ProcessStep step)
        {
        }

        private void IsAggregatedAleGroupMemberCheckBoxNO_Checked(object sender, RoutedEventArgs e)
        {
            if (!((Wpf::CheckBox)sender).IsChecked.Value)
            {
                return;
            }

            Prototypes.Company comp = WindowVm.CompanyVm.Company;

            // If there are ALE members that need to be deleted or a monthly checkbox is checked for 'AggregatedGroup', let user know that deleting AleMembers
            // will change some other fields.
            //
            //** Compare rows in excel ws. 'Authoritative Transmittal Rejection' line 177 plainly says to delete 
            //** other ale members whenever this checkbox is checked. 
            if ((comp.AleMembers.Count > 0 || isAnyMonthlyChecked("AggregatedGroup")) && !m_isScrubbingAuthoritativeTransmittalInfo)
            {
                // Confirming clears the ALE members and the AggregatedGroup row. Declining sets
                // the answer back to Yes, so the dependent data stays consistent with the
                // checkbox.
                if (new AggregatedGroupRejectionAlertWindow()
                {
                    Owner = PreparerWindow.Instance
                }.ShowDialog().Value)
                {
                    // Make changes to fields reliant on AleMembers.
                    comp.AleMembers.Clear();

                    // Clear related monthly value checkboxes (12 total)
                    clearAllMonthlyCheckboxes("AggregatedGroup");
                    validateAleMembers();
                }
                else
                {
                    // Reset 'IsAggregatedAleGroupMember'' checkbox to yes
                    comp.Set("IsAggregatedAleGroupMember", true);
                }
            }

            validateCompanyData();
        }

        /// <summary>
        /// Validate the Company entity and update the Validation UI. This 
        /// validation does include self-validation and cross-entity validation.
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
        /// Determine if whole company is being filed. If yes, turn on 
        /// 'TotalNumberOfFormsFiled'.
        /// </summary>
        /// <param name="allEmpsIncluded">Flag that is set if 'AreAllEmployeesIncluded' property is YES.</param>
        private void updateTotalNumberOfFormsField(bool allEmpsIncluded)
        {
            // When the flag is false, nothing is changed here. updateAreAllEMployeesIncluded
            // clears the field itself in that case.
            if (allEmpsIncluded)
            {
                // Counts employees that are neither Deleted nor Duplicate, stored as text.
                // Example: 10 employees, 2 Deleted, 1 Duplicate gives "7". EmployeeCount excludes
                // only Deleted rows, so the same data shows 8 there.
                Company.TotalNumberOfFormsFiled = (WindowVm.CompanyVm.Company.Employees.Count -
                WindowVm.CompanyVm.Company.Employees.Count((Prototypes.Employee e) =>
                {
                    return e.AcdStatus == AcdStatus.Deleted || e.AcdStatus == AcdStatus.Duplicate;
                })).ToString();
            }
        }

        /// <summary>
        /// Clears ALL of the 12 checkboxes and sets their value in the 'Company' entity to 'false'.
        /// </summary>
        /// <param name="valueName">The prefix</param>
        private void clearAllMonthlyCheckboxes(string valueName)
        {
            monthValuePrefixes.ForEach((p) =>
            {
                m_acaDoc.Company.Set(p + valueName, false);
            });
        }

        /// <summary>
        /// Clears ALL of the 12 monthly value fields and sets their value to 'false' or a blank string.
        /// </summary>
        /// <param name="valueName">The prefix</param>
        private void clearAllMonthlyValues(string valueName, object newValue)
        {
            monthValuePrefixes.ForEach(p => m_acaDoc.Company.Set(p + valueName, newValue));
        }

        /// <summary>
        /// Iterates through all checkboxes in a row where prefix user passes in matches and 
        /// returns if ANY of them are checked
        /// </summary>
        /// <param name="valueName">The prefix</param>
        /// <returns></returns>
        private bool isAnyMonthlyChecked(string valueName)
        {
            return monthValuePrefixes.Any((p) =>
            {
                return m_acaDoc.Company.Get<bool>(p + valueName, true);
            });
        }

        /// <summary>
        /// Iterates through all text fields in a row where prefix user passes in matches and 
        /// returns if ANY of them are populated.
        /// </summary>
        /// <param name="valueName">The prefix</param>
        /// <returns></returns>
        private bool isAnyMonthlyNotBlank(string valueName)
        {
            return monthValuePrefixes.Any(p => !string.IsNullOrEmpty(m_acaDoc.Company.Get<string>(p + valueName, true)));
        }


        private void IsAuthoritativeTransmittalCheckboxYES_Checked(object sender, RoutedEventArgs e)
        {
            if (!((Wpf::CheckBox)sender).IsChecked.Value)
            {
                return;
            }

            Validate();
        }

        private void IsAuthoritativeTransmittalCheckboxNO_Checked(object sender, RoutedEventArgs e)
        {
            if (m_isInitializing)
            {
                return;
            }

            // Unchecking only needs revalidation. The scrub below runs only when No becomes
            // checked.
            if (!((Wpf::CheckBox)sender).IsChecked.Value)
            {
                Validate();
                return;
            }

            Company comp = Company;
            //** Compare rows in excel ws. 'Authoritative Transmittal Rejection' lines 176-196 plainly says that info from 
            //** forms fields are to be scrubbed based on the state that authoritative transmittal is in.

            // If ANY forms fields (text fields, checkboxes, or dropdowns) are populated with information (even if it is in the code) then
            // alert and scrub the info from Authoritative Transmittal related fields.
            //
            // In this case, since info was scrubbed (either entered or populated, depending on condition) 
            // set the user adjustable checkbox to 'Yes'.
            //
            if ((comp.TotalNumberOfFormsFiled != ""
                || comp.IsAggregatedAleGroupMember != null
                || comp.AleMembers.Count > 0
                || comp.AreAllEmployeesIncluded != null
                || comp.HasCoeQualifyingOfferMethod
                || comp.HasCoeQualifyingOfferMethodTransitionRelief
                || comp.HasCoeSection4980HTransitionRelief
                || comp.HasCoe98PctOfferMethod
                || isAnyMonthlyChecked("MinCovOffer")
                || isAnyMonthlyNotBlank("FullTimeEmpCount")
                || isAnyMonthlyNotBlank("TotalEmpCount")
                || isAnyMonthlyChecked("AggregatedGroup")
                || isAnyMonthlyNotBlank("SafeHarbor")
                ))
            {
                if (new AuthoritativeTransmittalRejectionAlertWindow()
                {
                    Owner = PreparerWindow.Instance
                }.ShowDialog().Value)
                {
                    // If user says Ok, then scrub info and fix all related checkboxes/'condiitonally required' fields that'll be affected.
                    m_isScrubbingAuthoritativeTransmittalInfo = true;

                    comp.AleMembers.Clear();
                    comp.TotalNumberOfFormsFiled = "";
                    comp.IsAggregatedAleGroupMember = null;
                    comp.AreAllEmployeesIncluded = null;
                    comp.HasCoeQualifyingOfferMethod = false;
                    comp.HasCoeQualifyingOfferMethodTransitionRelief = false;
                    comp.HasCoeSection4980HTransitionRelief = false;
                    comp.HasCoe98PctOfferMethod = false;

                    // Clear related monthly value checkboxes (12 total)
                    clearAllMonthlyCheckboxes("AggregatedGroup");
                    clearAllMonthlyCheckboxes("MinCovOffer");

                    // Clear related tag values in 12 month value fields (3 different rows = 12 fields per row = 36 total).
                    clearAllMonthlyValues("FullTimeEmpCount", null);
                    clearAllMonthlyValues("TotalEmpCount", null);
                    clearAllMonthlyValues("SafeHarbor", "");

                    // Validate here, before leaving, because info has changed.
                    validateCompanyData();

                    // The flag is reset only after validation, so any handlers raised during that
                    // validation are also suppressed.
                    m_isScrubbingAuthoritativeTransmittalInfo = false;
                }
                else
                {
                    // If user answers 'No', then set Authoritative Transmittal Checkbox back 'Yes'.
                    comp.IsAuthoritativeTransmittal = true;
                }
            }

            Validate();
        }

        #region View Code
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            HelpIntegration.HookUiHelp(this, true);

            // From here on the handlers validate and may show alerts. Validation is run once now,
            // because it was skipped during Init.
            m_isInitializing = false;

            Validate();
        }

        /// <summary>
        /// Take in an observable collection and add an empty selection to the 
        /// first entry of the list.
        /// </summary>
        /// <param name="items">Observable collection with a bunch of items in a dropdown.</param>
        /// <returns></returns>
        private ObservableCollection<string> createDropdownListWithEmptySelection(ObservableCollection<string> items)
        {
            // Example: ["A","B"] becomes ["","A","B"]. The blank entry lets the user choose no
            // code.
            List<string> modifiableItems = new List<string>();
            modifiableItems.Add("");
            modifiableItems.AddRange(items);
            return new ObservableCollection<string>(modifiableItems);
        }

        private void Section4980HCheckbox_Checked(object sender, RoutedEventArgs e)
        {
            validate4980H();
            validateCompanyData();
        }

        /// <summary>
        /// This method creates an alert asking whether or not the 'Section 4980H' property
        /// of the Company entity should be true IF any of the Safe Harbor monthly values has 
        /// been populated.
        /// </summary>
        private void validate4980H()
        {
            // Don't fire if initialization has not yet finished
            if (!IsEnabled)
            {
                return;
            }

            var comp = Company;
            // If anything is entered in 1 or more safe harbor fields and 'Section4980' flag is not yet set, ask the user to
            // set it to true. If user says no, delete info in any slot with Safe Harbor values in it.
            if (!comp.HasCoeSection4980HTransitionRelief && isAnyMonthlyNotBlank("SafeHarbor") && !m_isScrubbingAuthoritativeTransmittalInfo)
            {
                if (new Section4980HTransitionalReliefRejectionAlertWindow()
                {
                    Owner = PreparerWindow.Instance
                }.ShowDialog().Value)
                {
                    // Confirming the alert removes all Safe Harbor entries. Otherwise the relief
                    // flag is turned on so that the entries remain valid.
                    clearAllMonthlyValues("SafeHarbor", "");
                    Validate();
                }
                else
                {
                    comp.HasCoeSection4980HTransitionRelief = true;
                }
            }
        }

        /// <summary>
        /// Validates the company data when a checkbox wired to this handler changes.
        /// </summary>
        private void DefaultCheckedHandler(object sender, RoutedEventArgs e)
        {
            validateCompanyData();
        }

        private void DefaultLostFocusHandler(object sender, RoutedEventArgs e)
        {
            validateCompanyData();
        }

        /// <summary>
        /// Validate a cell in a monthly row and all side-effects
        /// </summary>
        private void MonthlyValueChangedHandler(object sender, RoutedEventArgs e)
        {
            // Synchronize the entity
            EntityDefManager.Instance.RunSyncretizeHandlers(m_acaDoc.Company);

            validateCompanyData();
        }

        #endregion View Code

        private void IsSelfInsuredEmployerNO_Checked(object sender, RoutedEventArgs e)
        {
            if (!((Wpf::CheckBox)sender).IsChecked.Value)
            {
                Validate();
                return;
            }

            Company comp = Company;
            // Let user know that any CoveredIndividual entries are going to be deleted.
            if (((Prototypes.Company)comp).Employees.Any(emp =>
            {
                Employee empS = GetEmployee(emp);
                return empS.CoveredIndividuals.Any() || empS.IsEmployerSponsoredSelfInsured;
            }))
            {
                if (new CoveredIndividualRejectionAlertWindow1()
                {
                    Owner = PreparerWindow.Instance
                }.ShowDialog().Value)
                {

                    foreach (Employee employee in ((Prototypes.Company)comp).Employees)
                    {
                        employee.IsEmployerSponsoredSelfInsured = false;
                        // If change Tracking is on, set acd status to deleted for every covered individual.
                        if (Entity.IsChangeTrackingEnabled)
                        {
                            foreach (Prototypes.CoveredIndividual coveredIndividual in employee.CoveredIndividuals)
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
                    // Declining sets the self-insured answer back to Yes, which keeps the covered
                    // individual data valid.
                    comp.IsSelfInsuredEmployer = true;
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

        private void updateAreAllEMployeesIncluded()
        {
            // An unset checkbox counts as No, so the forms total is cleared.
            if (!chkAreAllEmployeesIncludedYES.IsChecked.GetValueOrDefault())
            {
                Company.TotalNumberOfFormsFiled = "";
            }
            else
            {
                updateTotalNumberOfFormsField(chkAreAllEmployeesIncludedYES.IsChecked.GetValueOrDefault());
            }

            validateCompanyData();
        }

        private void updateEmployeeCount(AcaDoc acaDoc)
        {
            WindowVm.CompanyVm.EmployeeCount = acaDoc.Company.Employees.Count(e => e.AcdStatus != AcdStatus.Deleted);

            // This forces the text box to re-read EmployeeCount after it is reassigned. If the
            // binding cannot be found, nothing happens.
            var binding = txtEmployeeCount.GetBindingExpression(TextBox.TextProperty);
            // Refresh the text box from the view model.
            binding?.UpdateTarget();
        }
    }

}
