/*
 * Backs a company page: Init takes the company from the window view model, builds fresh view
 * models around it, derives flags and counts from the employee list, and keeps the control
 * disabled meanwhile. Validation stays suppressed until the Loaded event clears m_isInitializing;
 * after that, the checkbox, focus and monthly-value handlers re-run the shared ValidationManager
 * checks. Several NO answers are guarded by confirmation dialogs: if dependent data exists,
 * confirming clears it and cancelling sets the answer back to yes. Monthly fields are reached by
 * name, as a month prefix plus a value name, through the company's Get and Set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Mail;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;

using AcaSupport;
using AcaSupport.F1095C.Y2017;
using AcaSupport.Prototypes;
using static AcaSupport.GlobalListManager;
using AcaPreparer.F1095C.Y2023;
using AcaPreparer.F1095C.Y2015;

namespace AcaPreparer.F1095C.Y2017
{
    using Company = AcaSupport.F1095C.Y2017.Company;
    using Employee = AcaSupport.F1095C.Y2017.Employee;
    using CoveredIndividual = AcaSupport.F1095C.Y2017.CoveredIndividual;

    public partial class CompanyUi : UserControl, IProcessStepUiNew
    {
        #region Private Members

        private AcaDoc m_acaDoc;
        /// <summary>
        /// m_isInitializing is set in Init and cleared only in UserControl_Loaded, so validation
        /// calls in between are skipped. m_isScrubbingAuthoritativeTransmittalInfo is true only
        /// while the authoritative-transmittal answer is clearing fields, and it stops the
        /// aggregated-group and 4980H handlers from raising their own dialogs during that clearing.
        /// </summary>
        private bool m_isInitializing = false, m_isScrubbingAuthoritativeTransmittalInfo = false;

        /// <summary>
        /// Reads the company from the window view model, so it depends on WindowVm having been set
        /// first.
        /// </summary>
        private Company GetCompany()
        {
            return (Company)WindowVm.CompanyVm.Company;
        }
        private Employee AsEmployee(AcaSupport.Prototypes.Employee employee)
        {
            return (Employee)employee;
        }
        private CoveredIndividual AsCoveredIndividual(AcaSupport.Prototypes.CoveredIndividual coveredIndividual)
        {
            return (CoveredIndividual)coveredIndividual;
        }

        #endregion


        #region Public Properties

        public ViewModel Vm { get; set; }
        public PreparerWindow.ViewModel WindowVm { get; set; }

        #endregion


        /// <summary>
        /// Thirteen prefixes, one for the all-year column and one per month. Each is joined with a
        /// value name to form a property key, e.g. "Jan" + "AggregatedGroup" gives
        /// "JanAggregatedGroup".
        /// </summary>
        private List<string> monthValuePrefixes = new List<string>() { "AllYear", "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec" };


        public CompanyUi()
        {
            InitializeComponent();
        }

        public void Init(AcaDoc acaDoc, PreparerWindow.ViewModel windowVm)
        {
            m_isInitializing = true;

            m_acaDoc = acaDoc;
            WindowVm = windowVm;

            // The company is read from the window's current CompanyVm before that view model is
            // replaced below, so the new CompanyVm wraps the same company object.
            AcaSupport.F1095C.Y2017.Company company = GetCompany();
            
            WindowVm.CompanyVm = new PreparerWindow.ViewModel.CompanyViewModel()
            {
                Company = company,
                ValidationErrors = company.PropertyValidationErrors,
                EmployeeCount = acaDoc.Company.Employees.Count((e) => e.AcdStatus != AcdStatus.RecycleBin),
            };


            WindowVm.IsSideBarCollapsed = true;
            WindowVm.IsCoveredIndividualsEditingAvailable = false;

            Vm = new ViewModel();
            Vm.IsCompanyContactEditable = true;

            // Makes the control itself the binding source, so its Vm and WindowVm properties are
            // reachable from bindings.
            DataContext = this;

            // While disabled, validate4980H returns at once, so checkbox events raised during
            // setup cannot open its dialog.
            IsEnabled = false;

            // An employee counts as foreign when the country code is neither null, empty, "US" nor
            // "USA". For example, "CA" makes the flag true, while "US" or a blank code does not.
            company.HasForeignAddresses = company.Employees
                .Any(e => { var c = AsEmployee(e).CountryCode;  return c != null && c != "" && c != "US" && c != "USA"; });

            // Uses the same foreign-address test as above, but stores the result on the page view
            // model instead of the company.
            Vm.DoForeignAddressesExist = company.Employees.Any(e => AsEmployee(e).CountryCode != "USA" && AsEmployee(e).CountryCode != "US" && AsEmployee(e).CountryCode != "" && AsEmployee(e).CountryCode != null);

            // True when any employee is marked self-insured or already has covered individuals.
            Vm.DoCoveredIndividualsExist = company.Employees.Any( e => AsEmployee(e).IsEmployerSponsoredSelfInsured || e.CoveredIndividuals.Count > 0 );

            // =====

            Vm.CompanySafeHarborCodes =  createDropdownListWithEmptySelection(GlobalListManager.Instance.Lists["CompanySafeHarborCodes"]);

            // A null AreAllEmployeesIncluded counts as false here, and in that case the stored
            // form total is left unchanged.
            updateTotalNumberOfFormsField(company.AreAllEmployeesIncluded.GetValueOrDefault());

            IsEnabled = true;
        }

        /// <summary>
        /// Refreshes the employee count and forms total when the page is shown again. It only does
        /// so when the page was initialised earlier and the document has an employee list. The
        /// windowVm argument is not read; the stored WindowVm is used instead.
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
        /// Runs the ALE member checks first, then the 4980H check. The 4980H check may open a
        /// dialog.
        /// </summary>
        public void Validate()
        {
            validateAleMembers();
            validate4980H();
        }

        public UserControl Control
        {
            get { return this; }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            showAleMembers();
        }

        /// <summary>
        /// Opens the other-ALE-members dialog modally on the document's company, then revalidates
        /// once the dialog has closed.
        /// </summary>
        private void showAleMembers()
        {
            var w = new OtherAleMembersWindow()
            {
                Owner = PreparerWindow.Instance
            };
            
            w.ShowDialog((Company)m_acaDoc.Company);

            validateAleMembers();
        }

        /// <summary>
        /// ValidateCompanyData runs right after the member check, so company-level errors reflect
        /// the updated member list.
        /// </summary>
        private void validateAleMembers()
        {
            if (m_isInitializing)
                return;

            ValidationManager.Instance.ValidateAllAleMembers(m_acaDoc.Company);
            ValidationManager.Instance.ValidateCompanyData(m_acaDoc.Company);
        }

        //=============
        // Protocol Bar

        public void SetFocus(EntityValidationError error)
        {
            // An error with no property name is treated as belonging to the ALE member list, so
            // the members dialog opens instead of focusing a field.
            if (error.PropertyName == "")
            {
                showAleMembers();
                return;
            }

            // A control is matched through its Tag, which holds ';'-separated entries of the form
            // "PROP|Name". For example, with Tag "PROP|Ein;PROP|Name" and error property "Name",
            // the second entry matches. The first match in tree order gets focus; if none matches,
            // nothing happens.
            var field = FindVisualChild.GetAllChildren(this)
                .OfType<FrameworkElement>()
                .Where(
                c =>
                {
                    var tag = c.Tag;

                    if (tag == null)
                        return false;

                    var errorStrings = tag.ToString().Split(";".ToCharArray());

                    foreach (var s in errorStrings)
                    {
                        var details = s.Split("|".ToCharArray());

                        if (details.Length == 0)
                            return false;

                        if (details[0] == "PROP" && details[1] == error.PropertyName)
                            return true;
                    }

                    return false;
                }
                ).FirstOrDefault();

            if (field != null)
                field.Focus();
        }

        public void SetStep(ProcessStep step)
        {
        }
        
        //
        //==============
        //

        private void IsAggregatedAleGroupMemberCheckBoxNO_Checked(object sender, RoutedEventArgs e)
        {
            // Runs only when NO becomes checked; the unchecked transition is ignored.
            if (!((CheckBox)sender).IsChecked.Value)
                return;

            var c = GetCompany();

            // Asks for confirmation only when there is something to lose, either listed members or
            // any month flagged as aggregated, and not while the authoritative-transmittal
            // clearing is in progress.
            if ((c.AleMembers.Count > 0 || isAnyMonthlyChecked("AggregatedGroup"))
                && m_isScrubbingAuthoritativeTransmittalInfo == false)
            {
                // Delete the members list if the user clicks OK

                var w = new AggregatedGroupRejectionAlertWindow()
                {
                    Owner = PreparerWindow.Instance
                };

                if ((bool)w.ShowDialog())
                {
                    c.AleMembers.Clear();
                    clearAllMonthlyCheckboxes("AggregatedGroup");
                    validateAleMembers(); // To clear the validation error
                }
                else
                {
                    // Cancelling puts the answer back to yes, so the members and monthly flags
                    // stay consistent with it.
                    c.Set("IsAggregatedAleGroupMember", true);
                }
            }

            // Company data is revalidated on every path, including when no dialog was shown.
            validateCompanyData();
        }

        private void validateCompanyData()
        {
            if (m_isInitializing) return;
            ValidationManager.Instance.ValidateCompanyData(m_acaDoc.Company);
        }

        /// <summary>
        /// Counts employees that are neither in the recycle bin nor Office_DEPRECATED. For example,
        /// 10 employees with 2 recycled and 1 deprecated give "7", while the employee count field,
        /// which excludes only recycled ones, shows 8. Nothing is written when allEmpsIncluded is
        /// false.
        /// </summary>
        private void updateTotalNumberOfFormsField( bool allEmpsIncluded )
        {
            if (allEmpsIncluded)
            {
                GetCompany().TotalNumberOfFormsFiled = (WindowVm.CompanyVm.Company.Employees.Count 
                    - WindowVm.CompanyVm.Company.Employees.Count(e => e.AcdStatus == AcdStatus.RecycleBin || e.AcdStatus == AcdStatus.Office_DEPRECATED))
                    .ToString();
            }
        }

        private void clearAllMonthlyCheckboxes(string valueName)
        {
            monthValuePrefixes.ForEach(p => m_acaDoc.Company.Set(p + valueName, false));
        }

        private void clearAllMonthlyValues(string valueName, object newValue)
        {
            monthValuePrefixes.ForEach(p => m_acaDoc.Company.Set(p + valueName, newValue));
        }

        private bool isAnyMonthlyChecked(string valueName)
        {
            return monthValuePrefixes.Any(p => m_acaDoc.Company.Get<bool>(p + valueName, true));
        }

        private bool isAnyMonthlyNotBlank(string valueName)
        {
            // Treats both null and "" as blank, which is why clearing may write either value.
            return monthValuePrefixes.Any(p => !string.IsNullOrEmpty(m_acaDoc.Company.Get<string>(p + valueName, true)));
        }

        private void IsAuthoritativeTransmittalCheckboxYES_Checked(object sender, RoutedEventArgs e)
        {
            // Runs only when YES becomes checked; the unchecked transition does nothing here.
            if (((CheckBox)sender).IsChecked == false)
                return;

            Validate();
        }

        private void IsAuthoritativeTransmittalCheckboxNO_Checked(object sender, RoutedEventArgs e)
        {
            // Ignores changes during setup, so loading a saved NO does not prompt.
            if (m_isInitializing)
                return;

            if (((CheckBox)sender).IsChecked == false)
            {
                Validate();
                return;
            }

            var c = GetCompany();

            // These are the company-level answers cleared below. Any one of them that is filled in
            // (non-empty total, non-null yes/no answers, members, a set COE flag, or any monthly
            // value) triggers the confirmation.
            if (c.TotalNumberOfFormsFiled != "" 
                || c.IsAggregatedAleGroupMember != null 
                || c.AleMembers.Count > 0 
                || c.AreAllEmployeesIncluded != null  
                || c.HasCoeQualifyingOfferMethod || c.HasCoeQualifyingOfferMethodTransitionRelief || c.HasCoeSection4980HTransitionRelief || c.HasCoe98PctOfferMethod
                || isAnyMonthlyChecked("MinCovOffer")
                || isAnyMonthlyNotBlank("FullTimeEmpCount") || isAnyMonthlyNotBlank("TotalEmpCount") || isAnyMonthlyChecked("AggregatedGroup") || isAnyMonthlyNotBlank("SafeHarbor"))
            {
                var w = new AuthoritativeTransmittalRejectionAlertWindow()
                {
                    Owner = PreparerWindow.Instance
                };

                if ((bool)w.ShowDialog())
                {
                    // Raised before the fields change, so the NO handler of the aggregated group
                    // and validate4980H skip their dialogs while the values are cleared.
                    m_isScrubbingAuthoritativeTransmittalInfo = true;
	                c.AleMembers.Clear();
                    c.TotalNumberOfFormsFiled = "";
                    c.IsAggregatedAleGroupMember = null;
                    c.AreAllEmployeesIncluded = null;
                    c.HasCoeQualifyingOfferMethod = false;
                    c.HasCoeQualifyingOfferMethodTransitionRelief = false;
                    c.HasCoeSection4980HTransitionRelief = false;
                    c.HasCoe98PctOfferMethod = false;

                    clearAllMonthlyCheckboxes("AggregatedGroup");
                    clearAllMonthlyCheckboxes("MinCovOffer");
                    // Employee counts are cleared to null while safe harbor codes are cleared to
                    // the empty string; isAnyMonthlyNotBlank treats both as blank.
                    clearAllMonthlyValues("FullTimeEmpCount", null);
                    clearAllMonthlyValues("TotalEmpCount", null);
                    clearAllMonthlyValues("SafeHarbor", "");

                    validateCompanyData();

                    m_isScrubbingAuthoritativeTransmittalInfo = false;
                }
                else
                    c.IsAuthoritativeTransmittal = true;
            }

            Validate();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Clearing the flag here, after help is hooked, is what turns on validation for the
            // page; the Validate call that follows is the first one that does any work.
            HelpIntegration.HookUiHelp(this, true);
            m_isInitializing = false;

            Validate();
        }

        /// <summary>
        /// Copies the items behind a leading empty string, e.g. ["A","B"] becomes ["","A","B"]. The
        /// source collection is not modified.
        /// </summary>
        private ObservableCollection<String> createDropdownListWithEmptySelection(ObservableCollection<String> items)
        {
            // Add an extra empty item so we can display a blank value when the user has not yet chosen
            // an appropriate value from among the predefined list
            List<string> temp = new List<string>() { "" };
            temp.AddRange(items);

            return new ObservableCollection<string>(temp);
        }

        private void Section4980HCheckbox_Checked(object sender, RoutedEventArgs e)
        {
            validate4980H();
            validateCompanyData();
        }

        private void validate4980H()
        {
            // Skipped while the control is disabled during Init.
            if (!IsEnabled)
                return;

            var c = GetCompany();
            
            // Monthly safe harbor codes are only kept when transition relief is claimed. If relief
            // is off and any code is set, the user must either clear the codes or turn relief back
            // on.
            if( c.HasCoeSection4980HTransitionRelief == false &&
                isAnyMonthlyNotBlank("SafeHarbor") &&
                m_isScrubbingAuthoritativeTransmittalInfo == false )
            {
                var w = new Section4980HTransitionalReliefRejectionAlertWindow()
                {
                    Owner = PreparerWindow.Instance
                };

                if ((bool)w.ShowDialog())
                {
                    clearAllMonthlyValues("SafeHarbor", "");
                    // This Validate call runs validate4980H again, but the codes are now blank, so
                    // the dialog does not reopen.
                    Validate();
                }
                else
                    c.HasCoeSection4980HTransitionRelief = true;
            }
        }

        private void DefaultCheckedHandler(object sender, RoutedEventArgs e)
        {
            validateCompanyData();
        }

        private void DefaultLostFocusHandler( object sender, RoutedEventArgs e )
        {
            validateCompanyData();
        }

        /// <summary>
        /// Runs the entity's syncretize handlers before validating, so validation sees any values
        /// derived from the monthly change.
        /// </summary>
        private void MonthlyValueChangedHandler(object sender, RoutedEventArgs e)
        {
            EntityDefManager.Instance.RunSyncretizeHandlers(m_acaDoc.Company);
            validateCompanyData();
        }

        private void IsSelfInsuredEmployerNO_Checked(object sender, RoutedEventArgs e)
        {
            if (((CheckBox)sender).IsChecked == false)
            {
                Validate();
                return;
            }

            var c = GetCompany();

            // Prompts when any employee has covered individuals, counting every entry in the
            // collection whatever its status, or is flagged self-insured.
            if (c.Employees
                    .Any( (emp) => AsEmployee(emp).CoveredIndividuals.Any() || AsEmployee(emp).IsEmployerSponsoredSelfInsured ) )
            {
                var w = new CoveredIndividualRejectionAlertWindow1()
                {
                    Owner = PreparerWindow.Instance
                };

                if ((bool)w.ShowDialog())
                {
                    foreach (Employee emp in c.Employees)
                    {
                        emp.IsEmployerSponsoredSelfInsured = false;

                        // With change tracking on, covered individuals stay in the collection and
                        // are marked as recycled; otherwise they are removed outright.
                        if (Entity.IsChangeTrackingEnabled)
                        {
                            foreach (var covInd in emp.CoveredIndividuals)
                            {
                                covInd.AcdStatus = AcdStatus.RecycleBin;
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
                    c.IsSelfInsuredEmployer = true;
            }

            Validate();
        }

        private void AreAllEmployeesIncluded_CheckChanged( object sender, RoutedEventArgs e ) 
        {
            if (m_isInitializing)
                return;

            updateAreAllEMployeesIncluded();
        }


        /// <summary>
        /// Reads the YES checkbox directly; unchecked or indeterminate both clear the total.
        /// Otherwise the total is recomputed from the employee list, as in Init.
        /// </summary>
        private void updateAreAllEMployeesIncluded() 
        {
            // Clear the total number of forms filed unless "All Applicable Employees Are Included" is set to Yes
            if (!chkAreAllEmployeesIncludedYES.IsChecked.GetValueOrDefault() )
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
        /// Refreshes only the text box from its source, because the count is display data and
        /// nothing in the model changed.
        /// </summary>
        private void updateEmployeeCount(AcaDoc acaDoc)
        {
            // Get the count off employees that do NOT have a recycle status
            WindowVm.CompanyVm.EmployeeCount = acaDoc.Company.Employees.Count((e) => e.AcdStatus != AcdStatus.RecycleBin);

            // Only update the binding because we're not causing changes to the model
            BindingOperations.GetBindingExpression
                (txtEmployeeCount, TextBox.TextProperty )?.UpdateTarget();
        }

        /// <summary>
        /// Page-level state held as dependency properties so bindings update when Init or the
        /// handlers assign them.
        /// </summary>
        public class ViewModel : DependencyObject
        {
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

            public static DependencyProperty IsCompanyContactEditableProperty =
                DependencyProperty.Register("IsCompanyContactEditable", typeof(bool), typeof(ViewModel), null, null);

            public static readonly DependencyProperty CompanySafeHarborCodesProperty =
                DependencyProperty.Register("CompanySafeHarborCodes", typeof(ObservableCollection<string>), typeof(ViewModel));

            public static readonly DependencyProperty DoForeignAddressesExistProperty =
                DependencyProperty.Register("DoForeignAddressesExist", typeof(bool), typeof(ViewModel));

            public static readonly DependencyProperty DoCoveredIndividualsExistProperty =
                DependencyProperty.Register("DoCoveredIndividualsExist", typeof(bool), typeof(ViewModel));
        }
    }
}
