using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using AcaSupport;
using AuditFileDLL;

namespace AcaPreparer
{
    /// <summary>
    /// The dashboard's reprint: one of the copies printed or filed before is printed again from
    /// the forms its copy keeps in the audit file (a reprint package run through the viewer).
    /// </summary>
    public partial class ReprintWindow : Window
    {
        private AcaDoc m_acaDoc;

        /// <summary>
        /// acaDoc may be null (the dashboard loads the document only when a job needs it); it is
        /// then read from the audit file's database when the reprint runs.
        /// </summary>
        public ReprintWindow(AcaDoc acaDoc)
        {
            InitializeComponent();
            SetWindowIcon.Run(this);
            m_acaDoc = acaDoc;

            federalRadio.IsEnabled = federalRecordsRadio.IsEnabled = hasHistory(FilingType.Federal, null);
            employeeRadio.IsEnabled = hasHistory(FilingType.Employee, AuditFileDLL.FormType.AdHoc1095B);
            employeeNoticeRadio.IsEnabled = hasHistory(FilingType.Employee, AuditFileDLL.FormType.AdHocBratalin);
            employerRadio.IsEnabled = hasHistory(FilingType.Employer, null);
        }

        /// <summary>
        /// Whether the copy of that type keeps forms (of that form type) to reprint.
        /// </summary>
        private static bool hasHistory(FilingType type, AuditFileDLL.FormType? formType)
        {
            return AuditFile.Instance.CurrentStatus.Copies.Any(c => c.Type == type && c.Histories.Any(h => formType == null || h.Type == formType));
        }

        private void ReprintButton_Click(object sender, RoutedEventArgs e)
        {
            var tree = AcaDecisionTree.Instance;
            tree.Mode = DecisionMode.Reprint;
            tree.IsCompleteSelected = false;
            tree.IsEfileFederalSelected = false;
            tree.IsEfileEmployeeSelected = false;
            tree.IsPrintEmployeeCustomSelected = false;
            tree.IsPrintFederalSelected = federalRadio.IsChecked == true;
            tree.IsPrintFederalWatermarkedSelected = federalRecordsRadio.IsChecked == true;
            tree.IsPrintEmployeeSelected = employeeRadio.IsChecked == true;
            tree.IsPrintEmployeeNoticeSelected = employeeNoticeRadio.IsChecked == true;
            tree.IsPrintEmployerSelected = employerRadio.IsChecked == true;
            if (!tree.IsPrintFederalSelected && !tree.IsPrintFederalWatermarkedSelected && !tree.IsPrintEmployeeSelected
                && !tree.IsPrintEmployeeNoticeSelected && !tree.IsPrintEmployerSelected)
            {
                return;
            }

            if (m_acaDoc == null)
            {
                string filePath = AuditFile.Instance.CurrentStatus.AefPath;
                Logger.Log("Loading database file \"{0}\"...", filePath);
                m_acaDoc = AcaDoc.Deserialize(AcaFile.Load(filePath).Document);
            }

            // The forms come from the copy's history, so none is generated.
            Hide();
            SubmissionProcessor.Run(AcaFile.CreateAcaFile(m_acaDoc), new List<FilingForm>(), m_acaDoc, false, false, false, new Dictionary<string, bool>());
            Close();
        }
    }
}
