/*
 * Builds the choices for a filing run from counts the caller passes in, and returns them as a
 * Result, or null when cancelled. ShowDialog(...) stores the paper count and whether states are to
 * be filed before the window opens, because OkButton_Click reads both to decide which
 * confirmations to ask for before accepting. GetFormsToGenerate turns three flags (federal,
 * employee, employer) into the list of forms and their page names. The preparer window also calls
 * it directly for corrections, without showing the dialog.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using AcaSupport;

namespace AcaPreparer
{
    /// <summary>
    /// Asks what a filing run does: eFile everything (the COMPLETE eFiling Service: the federal forms,
    /// the employees' electronic copies and the states) or the federal forms only, and which copies to
    /// print. The result also names the forms to generate for those choices.
    /// </summary>
    public partial class PrintAndEfileOptionsDialog : Window
    {
        /// <summary>
        /// The choices read from the controls after OK; IsCdArchiveSelected and FormsToGenerate are
        /// worked out from them rather than read from a single control.
        /// </summary>
        public class Result
        {
            public bool IsCompleteSelected { get; set; }
            public bool IsEfileFedSelected { get; set; }
            public bool IsPrintFedSelected { get; set; }
            public bool IsPrintEmployeeCopiesSelected { get; set; }
            public bool IsPrintEmployerCopySelected { get; set; }
            public bool IsCdArchiveSelected { get; set; }
            public List<FilingForm> FormsToGenerate { get; set; }
        }

        /// <summary>
        /// Zero means no employee gets a paper copy, which makes OkButton_Click ask before printing
        /// employee copies.
        /// </summary>
        private int m_numPaper;
        /// <summary>
        /// True only when at least one employee has a destination state and the caller says a state
        /// is left to eFile; it also adds the state clause to the COMPLETE text.
        /// </summary>
        private bool m_areStatesFiled;

        public PrintAndEfileOptionsDialog()
        {
            InitializeComponent();
            SetWindowIcon.Run(this);
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            WindowChromeSystemManager.RemoveAll(this);
        }

        /// <summary>
        /// numPaper and numEfile count the employees who get a paper or an electronic copy,
        /// numDestinationState those with a destination state; areStateAdditionsPossible tells whether
        /// a state is left to eFile. Null when cancelled.
        /// </summary>
        public Result ShowDialog(int numPaper, int numEfile, int numDestinationState, bool areStateAdditionsPossible)
        {
            var formSeries = BratalinSettings.FormSeries;
            string companyForm = "1094-" + formSeries.Letter, employeeForm = formSeries.ProperShortFormName;
            m_numPaper = numPaper;
            m_areStatesFiled = numDestinationState > 0 && areStateAdditionsPossible;

            // The plural is built by hand: numEfile 1 gives "copy" and 3 gives "copies"; with
            // numDestinationState 2 the clause reads " and eFile the state forms of 2 employees".
            // OkButton_Click later cuts this text at its first colon to name the service.
            completeTextBlock.Text = string.Format("COMPLETE eFiling Service: eFile Forms {0} and {1}, deliver {2} employee cop{3} electronically{4}",
                companyForm, employeeForm, numEfile, numEfile == 1 ? "y" : "ies",
                m_areStatesFiled ? string.Format(" and eFile the state forms of {0} employee{1}", numDestinationState, numDestinationState == 1 ? "" : "s") : "");
            efileFedTextBlock.Text = string.Format("eFile Forms {0} and {1} with the IRS only", companyForm, employeeForm);
            printFedTextBlock.Text = string.Format("Print the federal Forms {0} and {1}", companyForm, employeeForm);
            printEmployeeTextBlock.Text = string.Format("Print {0} paper employee cop{1} of Form {2}", numPaper, numPaper == 1 ? "y" : "ies", employeeForm);
            printEmployerTextBlock.Text = string.Format("Print the employer's copy of Forms {0}", employeeForm);
            // An additional filing (copies filed before) offers only the eFiling the decision tree allows.
            bool isFirstFiling = AuditFile.Instance.CurrentStatus.Copies.Count == 0;
            // A Complete option that is disabled here also keeps OkButton_Click from showing the
            // federal-only state alert.
            completeRadioButton.IsEnabled = isFirstFiling || AcaDecisionTree.Instance.CanEfileAdditionalComplete;
            efileFedRadioButton.IsEnabled = isFirstFiling || AcaDecisionTree.Instance.CanEfileAdditionalFederal;
            cdArchiveCheckBox.IsChecked = BratalinSettings.SettingsIni.PDFArchive;
            cdArchiveCheckBox.Visibility = BratalinSettings.SettingsIni.DisplayPDFArchiveOption ? Visibility.Visible : Visibility.Collapsed;

            // The base ShowDialog returns a nullable bool; Cancel sets false, and closing the
            // window any other way is treated the same, so the caller gets null.
            if (ShowDialog() != true)
            {
                return null;
            }

            var result = new Result
            {
                IsCompleteSelected = completeRadioButton.IsChecked == true,
                IsEfileFedSelected = efileFedRadioButton.IsChecked == true,
                IsPrintFedSelected = printFedCheckBox.IsChecked == true,
                IsPrintEmployeeCopiesSelected = printEmployeeCheckBox.IsChecked == true,
                IsPrintEmployerCopySelected = printEmployerCheckBox.IsChecked == true
            };
            // The CD archive is only kept with an eFiling choice; a checked box with print-only
            // choices gives false.
            result.IsCdArchiveSelected = cdArchiveCheckBox.IsChecked == true && (result.IsCompleteSelected || result.IsEfileFedSelected);
            // Federal forms go with Complete, federal eFile or federal printing; employee copies
            // go with Complete, which delivers them electronically, or with printing them. For
            // example, printing only the employer's copy yields a single form.
            result.FormsToGenerate = GetFormsToGenerate(formSeries,
                result.IsCompleteSelected || result.IsEfileFedSelected || result.IsPrintFedSelected,
                result.IsCompleteSelected || result.IsPrintEmployeeCopiesSelected,
                result.IsPrintEmployerCopySelected);
            return result;
        }

        /// <summary>
        /// The forms of each filing, named as the forms viewer knows their pages: the federal
        /// transmittal and returns, the employee copy with its notice, the employer's copy.
        /// </summary>
        public static List<FilingForm> GetFormsToGenerate(FormSeries formSeries, bool federal, bool employee, bool employer)
        {
            string companyForm = "1094-" + formSeries.Letter, employeeForm = formSeries.ProperShortFormName;
            // A local factory, so every form gets DisplayFormName "Form " plus its short name and
            // its own copy of the page list.
            Func<FilingFormType, FormType, string, bool, string, string[], FilingForm> form = (filingFormType, formType, shortFormName, isPrimary, description, pages) =>
                new FilingForm
                {
                    FilingFormType = filingFormType,
                    LogicalForm = new LogicalForm { FormType = formType, ShortFormName = shortFormName, DisplayFormName = "Form " + shortFormName, IsPrimary = isPrimary },
                    Description = description,
                    FormPageNames = new List<string>(pages)
                };

            var forms = new List<FilingForm>();
            if (federal)
            {
                // Series C has a three-page transmittal (1094-C_FORM, 1094-C_PAGE_2,
                // 1094-C_PAGE_3); any other series gets the _FORM page only.
                forms.Add(form(FilingFormType.Federal, FormType.FormLike, companyForm, true, "Form " + companyForm + " (IRS copy)",
                    formSeries.Letter == "C" ? new[] { companyForm + "_FORM", companyForm + "_PAGE_2", companyForm + "_PAGE_3" } : new[] { companyForm + "_FORM" }));
                forms.Add(form(FilingFormType.Federal, FormType.FormLike, employeeForm, true, "Form " + employeeForm + " (IRS copy)",
                    new[] { employeeForm + "_FORM", employeeForm + "_PAGE_2" }));
            }
            if (employee)
            {
                forms.Add(form(FilingFormType.Employee, FormType.FormLike, employeeForm, true, "Form " + employeeForm + " (employee copy)",
                    new[] { employeeForm + "_EMPLOYEE", employeeForm + "_PAGE_2_EMPLOYEE" }));
                // The notice is the one entry that is not primary and uses FormType.Bratalin
                // instead of FormLike.
                forms.Add(form(FilingFormType.Employee, FormType.Bratalin, employeeForm, false, "Employee notice",
                    new[] { employeeForm + "_NOTICE" }));
            }
            if (employer)
            {
                forms.Add(form(FilingFormType.Employer, FormType.FormLike, employeeForm, true, "Form " + employeeForm + " (employer copy)",
                    new[] { employeeForm + "_EMPLOYER", employeeForm + "_PAGE_2_EMPLOYER" }));
            }
            // Forms are listed as federal, then employee, then employer; with all three flags
            // false the list is empty.
            return forms;
        }

        /// <summary>
        /// Printing employee copies when every employee is electronic only, or eFiling the federal
        /// forms alone while states are to be filed and COMPLETE is offered, is confirmed first.
        /// </summary>
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // Returning without setting DialogResult keeps this dialog open, so declining the
            // warning lets the user change the choices.
            if (printEmployeeCheckBox.IsChecked == true && m_numPaper == 0
                && new AllEmployeesElectronicOnlyWarningWindow() { Owner = this }.ShowDialog() != true)
            {
                return;
            }

            // The alert is shown only when states would be filed and Complete can still be chosen
            // instead.
            if (efileFedRadioButton.IsChecked == true && m_areStatesFiled && completeRadioButton.IsEnabled)
            {
                // The text before the first colon, "COMPLETE eFiling Service", names the service
                // in the alert.
                switch (new StateFilingFedOnlyAlertWindow(this).ShowDialog(completeTextBlock.Text.Split(':')[0], BratalinSettings.FormSeries.ProperShortFormName, "1094-" + BratalinSettings.FormSeries.Letter))
                {
                    case MessageBoxResult.Yes:
                        // Yes switches to the complete filing before accepting; No accepts the
                        // federal-only choice as it is.
                        completeRadioButton.IsChecked = true;
                        break;
                    case MessageBoxResult.No:
                        break;
                    default:
                        // Any other answer, such as closing the alert, leaves this dialog open
                        // with its choices unchanged.
                        return;
                }
            }

            DialogResult = true;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
