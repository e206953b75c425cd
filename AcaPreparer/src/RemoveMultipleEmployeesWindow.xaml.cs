using System;
using System.Linq;
using System.Windows;
using AcaSupport;
using AcaSupport.Prototypes;

namespace AcaPreparer
{
    /// <summary>
    /// Removes the employees the user selects from the company, with their rows in the wizard and
    /// their errors. Once filed records are tracked (corrections), only employees added in this
    /// session are listed: a filed one is reset for correction, one at a time, instead.
    /// </summary>
    public partial class RemoveMultipleEmployeesWindow : Window
    {
        private Company m_company;

        public RemoveMultipleEmployeesWindow()
        {
            InitializeComponent();
            SetWindowIcon.Run(this);
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            WindowChromeSystemManager.RemoveAll(this);
        }

        /// <summary>
        /// True when employees were removed.
        /// </summary>
        public bool ShowDialog(Company company)
        {
            m_company = company;
            entityList.ItemsSource = company.Employees.Where(e => !Entity.IsChangeTrackingEnabled || e.AcdStatus == AcdStatus.New).ToList();
            return ShowDialog() == true;
        }

        #region Button Handling
        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            var vm = PreparerWindow.Instance.Vm;
            foreach (var employee in entityList.SelectedItems.Cast<Employee>().ToList())
            {
                var employeeVm = vm.Employees.FirstOrDefault(evm => evm.Employee == employee);
                if (employeeVm != null)
                    vm.Employees.Remove(employeeVm);
                m_company.Employees.Remove(employee);

                ValidationManager.Instance.RemoveEntitySummaryErrors(employee.EntityId);
                foreach (var coveredIndividual in employee.CoveredIndividuals)
                    ValidationManager.Instance.RemoveEntitySummaryErrors(coveredIndividual.EntityId);
                SessionEdits.RemoveEmployee(employee);
            }
            if (vm.SelectedEmployee != null && !vm.Employees.Contains(vm.SelectedEmployee))
                vm.SelectedEmployee = vm.Employees.FirstOrDefault();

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
