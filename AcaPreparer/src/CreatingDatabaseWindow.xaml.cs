using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System.Xml.Linq;
using AcaSupport;

namespace AcaPreparer
{
    /// <summary>
    /// Generates the data of each form of a filing from the document, one XML file per form, which the
    /// forms viewer reads (the task list names it as the form's ReportInputFile):
    /// <code>
    /// &lt;FormData FormName="1095-C_EMPLOYEE" Description="..." FilingFormType="Employee" Corrected="false" TestDrive="false"&gt;
    ///   &lt;Company&gt;&lt;Field Name="Ein" Value="..."/&gt;...&lt;AleMember&gt;...&lt;/AleMember&gt;&lt;/Company&gt;  (AleMember: 1094 forms)
    ///   &lt;Employee AcdStatus="Unchanged"&gt;&lt;Field .../&gt;...&lt;CoveredIndividual&gt;...&lt;/CoveredIndividual&gt;&lt;/Employee&gt;  (1095 forms)
    /// &lt;/FormData&gt;
    /// </code>
    /// Employee copies hold the employees who get a paper copy. In a test drive with a limit, only that
    /// many employees' forms are made.
    /// </summary>
    public partial class CreatingDatabaseWindow : Window
    {
        private List<FilingForm> m_filingForms;
        private AcaDoc m_acaDoc;
        private string m_folder;
        private bool m_isFedSubmitted;
        private bool m_isEmpSubmitted;
        private Dictionary<FilingForm, string> m_formDataPaths;
        private bool m_isClosed;

        public CreatingDatabaseWindow()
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
        /// Writes the forms into folder (the working folder when empty); isFedSubmitted and
        /// isEmpSubmitted mark the federal and the employee/employer forms as corrected ones. Returns the
        /// file of each form, or null when cancelled.
        /// </summary>
        public Dictionary<FilingForm, string> ShowDialog(List<FilingForm> filingForms, AcaDoc acaDoc, string folder, bool isFedSubmitted, bool isEmpSubmitted)
        {
            m_filingForms = filingForms;
            m_acaDoc = acaDoc;
            m_folder = folder;
            m_isFedSubmitted = isFedSubmitted;
            m_isEmpSubmitted = isEmpSubmitted;
            m_formDataPaths = new Dictionary<FilingForm, string>();
            progressBar.Maximum = Math.Max(1, filingForms.Count);

            return ShowDialog() == true ? m_formDataPaths : null;
        }

        /// <summary>
        /// The entities are the UI thread's, so the forms are made here one at a time, letting the
        /// window show its progress and take a Cancel between them.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            foreach (var filingForm in m_filingForms)
            {
                statusTextBlock.Text = "Creating " + filingForm.Description + "...";
                await Dispatcher.Yield(DispatcherPriority.Background);
                if (m_isClosed)
                {
                    return;
                }

                m_formDataPaths[filingForm] = writeFormData(filingForm);
                progressBar.Value++;
            }

            DialogResult = true;
        }

        private string writeFormData(FilingForm filingForm)
        {
            var company = m_acaDoc.Company;
            bool isCorrected = filingForm.FilingFormType == FilingFormType.Federal ? m_isFedSubmitted : m_isEmpSubmitted;
            var formData = new XElement("FormData",
                new XAttribute("FormName", filingForm.FormPageNames[0]),
                new XAttribute("Description", filingForm.Description ?? ""),
                new XAttribute("FilingFormType", filingForm.FilingFormType),
                new XAttribute("Corrected", isCorrected),
                new XAttribute("TestDrive", BratalinSettings.IsTestDrive));

            var companyRecord = record("Company", company);
            formData.Add(companyRecord);
            if (filingForm.LogicalForm.ShortFormName.StartsWith("1094"))
            {
                companyRecord.Add(company.AleMembers.Select(m => record("AleMember", m)));
            }
            else
            {
                IEnumerable<AcaSupport.Prototypes.Employee> employees = company.Employees;
                if (filingForm.FilingFormType == FilingFormType.Employee)
                {
                    employees = employees.Where(emp => !emp.Get<bool>("IsElectronicOnly", true));
                }
                if (BratalinSettings.IsTestDrive && BratalinSettings.TestDriveMax > 0)
                {
                    employees = employees.Take(BratalinSettings.TestDriveMax);
                }
                formData.Add(employees.Select(emp =>
                {
                    var employeeRecord = record("Employee", emp);
                    employeeRecord.Add(emp.CoveredIndividuals.Select(ci => record("CoveredIndividual", ci)));
                    return employeeRecord;
                }));
            }

            var folder = string.IsNullOrEmpty(m_folder) ? FileSystemManager.GetRootPath(FileSystemManager.BratalinDataFolder.Working) : m_folder;
            var path = Path.Combine(folder, filingForm.FormPageNames[0] + ".xml");
            formData.Save(path);
            Logger.Log("Form data of {0} written to \"{1}\".", filingForm.Description, path);
            return path;
        }

        private static XElement record(string name, Entity entity)
        {
            return new XElement(name,
                new XAttribute("AcdStatus", entity.AcdStatus),
                entity.Properties.Select(p => new XElement("Field",
                    new XAttribute("Name", p.PropertyName),
                    new XAttribute("Value", Convert.ToString((object)entity.Get(p.PropertyName), CultureInfo.InvariantCulture) ?? ""))));
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            m_isClosed = true;
        }
    }
}
