using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using AcaSupport;
using AcaSupport.Prototypes;
using Telerik.Windows.Controls;
using static AcaPreparer.PreparerWindow.ViewModel;

namespace AcaPreparer.Y2023
{
    /// <summary>
    /// What the 2023 employee steps (1095-B and 1095-C) share: the covered individuals shown for the
    /// selected employee, the employee's own covered-individual row, setting a field from the grid
    /// tools and removal under change tracking. They work on PreparerWindow.Instance.Vm.
    /// </summary>
    public static class EmployeeUiShared
    {
        private static readonly HashSet<string> s_fieldsOnOwnRow = new HashSet<string> { "FirstName", "MiddleName", "LastName", "Suffix", "Ssn", "Dob" };

        private static PreparerWindow.ViewModel WindowVm => PreparerWindow.Instance.Vm;

        /// <summary>
        /// Shows the selected employee's covered individuals (view models of rows still shown are
        /// kept). With keepSelectedCoveredIndividual the selected one stays selected if it is still
        /// shown; otherwise none is selected.
        /// </summary>
        public static void ResetCoveredIndividuals(bool keepSelectedCoveredIndividual = false)
        {
            var coveredIndividualVms = WindowVm.CoveredIndividuals;
            var selected = WindowVm.SelectedCoveredIndividual;
            var previousVms = coveredIndividualVms.ToList();

            coveredIndividualVms.Clear();
            if (WindowVm.SelectedEmployee != null)
            {
                foreach (CoveredIndividual coveredIndividual in WindowVm.SelectedEmployee.Employee.CoveredIndividuals)
                    coveredIndividualVms.Add(previousVms.FirstOrDefault(vm => vm.CoveredIndividual == coveredIndividual) ?? CreateCoveredIndividualVm(coveredIndividual));
            }

            WindowVm.HasCoveredIndividuals = coveredIndividualVms.Count > 0;
            WindowVm.SelectedCoveredIndividual = keepSelectedCoveredIndividual && coveredIndividualVms.Contains(selected) ? selected : null;
        }

        public static CoveredIndividualViewModel CreateCoveredIndividualVm(CoveredIndividual coveredIndividual)
        {
            return new CoveredIndividualViewModel
            {
                CoveredIndividual = coveredIndividual,
                ValidationErrors = coveredIndividual.PropertyValidationErrors
            };
        }

        public static EmployeeViewModel GetEmployeeVm(Employee employee)
        {
            return WindowVm.Employees.FirstOrDefault(vm => vm.Employee == employee);
        }

        /// <summary>
        /// An employee enrolled in the coverage is a covered individual of his own (the row marked
        /// IsEmployee, first, showing his name, SSN and birth date); one who is not loses that row.
        /// </summary>
        public static void ApplySpecialCoveredIndividualBehavior(EmployeeViewModel employeeVm, bool isEmployeeCovered = true)
        {
            if (employeeVm == null)
                return;

            Employee employee = employeeVm.Employee;
            if (isEmployeeCovered)
            {
                AufImporterBase.SetupEmployeeSelfCoveredIndividual(employee);
            }
            else
            {
                foreach (CoveredIndividual ownRow in employee.CoveredIndividuals.Where(ci => ci.Get<bool>("IsEmployee")).ToList())
                    employee.CoveredIndividuals.Remove(ownRow);
            }

            employeeVm.CoveredIndividualCount = employee.CoveredIndividuals.Count;
            if (employeeVm == WindowVm.SelectedEmployee)
                ResetCoveredIndividuals(true);
        }

        /// <summary>
        /// An employee's PropertyChanged: his own covered-individual row follows his name, SSN and
        /// birth date.
        /// </summary>
        public static void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var employee = sender as Employee;
            if (employee == null || !s_fieldsOnOwnRow.Contains(e.PropertyName))
                return;

            foreach (CoveredIndividual ownRow in employee.CoveredIndividuals.Where(ci => ci.Get<bool>("IsEmployee")))
                EntityDefManager.Instance.RunSyncretizeHandlers(ownRow);
        }

        /// <summary>
        /// Sets an employee's field to a text the grid tools give (cut, paste, replace, import); a
        /// field the employee does not have (a count column) is left alone.
        /// </summary>
        public static void SetEmployeeProperty(EmployeeViewModel employeeVm, string propertyPath, string value)
        {
            if (employeeVm.Entity.Has(propertyPath) && !employeeVm.Entity.GetIsDisabledField(propertyPath))
                employeeVm.Entity.Set(propertyPath, value);
        }

        /// <summary>
        /// A filed employee is not taken out under change tracking: he is marked deleted (his form is
        /// voided) with his covered individuals, and stays in the list.
        /// </summary>
        public static void RemoveEmployeeForCorrection(Employee employee)
        {
            employee.AcdStatus = AcdStatus.Deleted;
            foreach (CoveredIndividual coveredIndividual in employee.CoveredIndividuals.Where(ci => ci.AcdStatus != AcdStatus.Deleted))
                coveredIndividual.AcdStatus = AcdStatus.Deleted;
        }

        /// <summary>
        /// A filed covered individual is not taken out under change tracking: it is marked deleted and
        /// stays in the list.
        /// </summary>
        public static void RemoveCoveredIndividualForCorrection(CoveredIndividual coveredIndividual)
        {
            coveredIndividual.AcdStatus = AcdStatus.Deleted;
        }

        /// <summary>
        /// The selected employee's covered-individuals cell is shown again, so it reflects the errors
        /// of his covered individuals as last validated.
        /// </summary>
        public static void ResetSelectedEmployeeHasCoveredIndividualErrors()
        {
            EmployeeViewModel employeeVm = WindowVm.SelectedEmployee;
            if (employeeVm != null)
                employeeVm.CoveredIndividualCount = employeeVm.CoveredIndividualCount;
        }

        /// <summary>
        /// Sets a check box column of every employee (not deleted) to the opposite of the first
        /// employee's value, and validates them.
        /// </summary>
        public static void SelectDeselectAll(string propertyPath)
        {
            if (WindowVm.Employees.Count == 0)
                return;

            bool value = !WindowVm.Employees[0].Entity.Get<bool>(propertyPath);
            foreach (EmployeeViewModel employeeVm in WindowVm.Employees.Where(vm => vm.Entity.AcdStatus != AcdStatus.Deleted))
            {
                employeeVm.Entity.Set(propertyPath, value);
                ValidationManager.Instance.ValidateEmployeeData(WindowVm.CompanyVm.Company, employeeVm.Employee);
            }
        }

        /// <summary>
        /// Runs action (which rebuilds the grid's rows) and scrolls the grid back to where it was.
        /// </summary>
        public static void PerformActionWhilePreservingScrollViewerOffsets(RadGridView grid, Action action)
        {
            ScrollViewer scrollViewer = grid.ChildrenOfType<ScrollViewer>().FirstOrDefault();
            double horizontalOffset = scrollViewer?.HorizontalOffset ?? 0;
            double verticalOffset = scrollViewer?.VerticalOffset ?? 0;

            action();

            if (scrollViewer != null)
            {
                scrollViewer.UpdateLayout();
                scrollViewer.ScrollToHorizontalOffset(horizontalOffset);
                scrollViewer.ScrollToVerticalOffset(verticalOffset);
            }
        }
    }
}
