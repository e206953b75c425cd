using System;
using System.Linq;
using System.Windows;
using AcaSupport;
using AcaSupport.Prototypes;

namespace AcaPreparer
{
    /// <summary>
    /// Removes the covered individuals the user selects from an employee, with their errors, and
    /// revalidates the employee; the step UI then rebuilds its covered individual rows. Once filed
    /// records are tracked (corrections), only those added in this session are listed: a filed one
    /// is reset for correction, one at a time, instead.
    /// </summary>
    public partial class RemoveMultipleCoveredIndividualsWindow : Window
    {
        private Company m_company;
        private Employee m_employee;

        public RemoveMultipleCoveredIndividualsWindow()
        {
            InitializeComponent();
            SetWindowIcon.Run(this);
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            WindowChromeSystemManager.RemoveAll(this);
        }

        /// <summary>
        /// True when covered individuals were removed.
        /// </summary>
        public bool ShowDialog(Company company, Employee employee)
        {
            m_company = company;
            m_employee = employee;
            entityList.ItemsSource = employee.CoveredIndividuals.Where(ci => !Entity.IsChangeTrackingEnabled || ci.AcdStatus == AcdStatus.New).ToList();
            return ShowDialog() == true;
        }

        #region Button Handling
        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            foreach (var coveredIndividual in entityList.SelectedItems.Cast<CoveredIndividual>().ToList())
            {
                m_employee.CoveredIndividuals.Remove(coveredIndividual);
                ValidationManager.Instance.RemoveEntitySummaryErrors(coveredIndividual.EntityId);
            }

            // The row's count is kept by the step UIs as they add and remove.
            var vm = PreparerWindow.Instance.Vm;
            var employeeVm = vm.Employees.FirstOrDefault(evm => evm.Employee == m_employee);
            if (employeeVm != null)
            {
                employeeVm.CoveredIndividualCount = m_employee.CoveredIndividuals.Count;
                if (vm.SelectedEmployee == employeeVm)
                    vm.HasCoveredIndividuals = m_employee.CoveredIndividuals.Count > 0;
            }
            ValidationManager.Instance.ValidateEmployeeData(m_company, m_employee);

            DialogResult = entityList.SelectedItems.Count > 0;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
        #endregion
    }
}
