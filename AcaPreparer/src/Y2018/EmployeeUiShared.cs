using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Threading;
using AcaSupport;
using Telerik.Windows.Controls;
using static AcaPreparer.PreparerWindow.ViewModel;

namespace AcaPreparer.Y2018
{
    /// <summary>
    /// What the 1095-B and 1095-C employee steps do alike with the window's view model: the
    /// selected employee's covered individuals list, values set by name (paste, import, replace),
    /// the employee's own covered-individual row of a self-insured employee, and removals under
    /// change tracking. The 2019 and 2020 steps use these members through their own year's class.
    /// </summary>
    public class EmployeeUiShared
    {
        protected EmployeeUiShared()
        {
        }

        private static PreparerWindow.ViewModel WindowVm => PreparerWindow.Instance.Vm;

        /// <summary>
        /// Rebuilds WindowVm.CoveredIndividuals from the selected employee (every covered
        /// individual but those whose deletion has been filed), with the counts and flags that
        /// follow it. keepSelection keeps the selected covered individual when it is still listed.
        /// </summary>
        public static void ResetCoveredIndividuals(bool keepSelection = false)
        {
            var windowVm = WindowVm;
            var employeeVm = windowVm.SelectedEmployee;
            var selected = keepSelection ? windowVm.SelectedCoveredIndividual : null;
            var current = windowVm.CoveredIndividuals ?? new ObservableCollection<CoveredIndividualViewModel>();

            var list = new ObservableCollection<CoveredIndividualViewModel>();
            if (employeeVm?.Employee != null)
            {
                foreach (var ci in employeeVm.Employee.CoveredIndividuals.Where(ci => ci.AcdStatus != AcdStatus.ToBeRemoved))
                    list.Add(current.FirstOrDefault(vm => vm.CoveredIndividual == ci) ?? CreateCoveredIndividualVm(ci));

                employeeVm.CoveredIndividualCount = employeeVm.Employee.CoveredIndividuals.Count(ci => ci.AcdStatus != AcdStatus.Deleted && ci.AcdStatus != AcdStatus.ToBeRemoved);
            }

            windowVm.CoveredIndividuals = list;
            windowVm.HasCoveredIndividuals = list.Any(vm => vm.CoveredIndividual.AcdStatus != AcdStatus.Deleted);
            windowVm.SelectedCoveredIndividual = selected != null && list.Contains(selected) ? selected : null;
        }

        public static CoveredIndividualViewModel CreateCoveredIndividualVm(AcaSupport.Prototypes.CoveredIndividual coveredIndividual)
        {
            return new CoveredIndividualViewModel
            {
                CoveredIndividual = coveredIndividual,
                ValidationErrors = coveredIndividual.PropertyValidationErrors
            };
        }

        public static EmployeeViewModel GetEmployeeVm(AcaSupport.Prototypes.Employee employee)
        {
            return WindowVm.Employees.FirstOrDefault(vm => vm.Employee == employee);
        }

        /// <summary>
        /// Sets an employee's field from text (a pasted, imported or replaced value), converted to
        /// the field's type. A field the employee shows but may not edit, and text that is no value
        /// of the field's type (e.g. "maybe" for a yes/no column), leave the field as it is.
        /// </summary>
        public static void SetEmployeeProperty(EmployeeViewModel employeeVm, string path, string value)
        {
            if (employeeVm?.Employee == null || employeeVm.Employee.GetIsDisabledField(path))
                return;

            try
            {
                employeeVm.Employee.Set(path, value);
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException)
            {
                Logger.Log("\"{0}\" is no value for {1}; it is not set.", value, path);
            }
        }

        /// <summary>
        /// The selected employee's error "its covered individuals have errors" follows the covered
        /// individuals' errors as they are now (the employee is validated again).
        /// </summary>
        public static void ResetSelectedEmployeeHasCoveredIndividualErrors()
        {
            var employeeVm = WindowVm.SelectedEmployee;
            if (employeeVm?.Employee != null)
                ValidationManager.Instance.ValidateEmployeeData(WindowVm.CompanyVm.Company, employeeVm.Employee);
        }

        /// <summary>
        /// An employee's field changed: its own covered-individual row takes the employee's name,
        /// SSN and birth date again.
        /// </summary>
        public static void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var employee = sender as AcaSupport.Prototypes.Employee;
            if (employee == null)
                return;

            foreach (var self in employee.CoveredIndividuals.Where(ci => ci.Get<bool>("IsEmployee")))
                EntityDefManager.Instance.RunSyncretizeHandlers(self);
        }

        /// <summary>
        /// A self-insured employee is one of the individuals covered: with isSelfInsured the
        /// employee's own row is added (or marked as the employee's) as the first covered
        /// individual; without, that row is taken away.
        /// </summary>
        public static void ApplySpecialCoveredIndividualBehavior(EmployeeViewModel employeeVm, bool isSelfInsured)
        {
            if (employeeVm?.Employee == null)
                return;

            var employee = employeeVm.Employee;
            if (isSelfInsured)
            {
                AufImporterBase.SetupEmployeeSelfCoveredIndividual(employee);
            }
            else
            {
                foreach (var self in employee.CoveredIndividuals.Where(ci => ci.Get<bool>("IsEmployee")).ToList())
                    employee.CoveredIndividuals.Remove(self);
            }

            employeeVm.CoveredIndividualCount = employee.CoveredIndividuals.Count(ci => ci.AcdStatus != AcdStatus.Deleted && ci.AcdStatus != AcdStatus.ToBeRemoved);
            if (WindowVm.SelectedEmployee == employeeVm)
                ResetCoveredIndividuals();
        }

        /// <summary>
        /// Sets a yes/no field of every employee still filed to the opposite of the first
        /// employee's value. Setting self-insured on gives each employee its own covered-individual
        /// row (outside corrections, as the check box does).
        /// </summary>
        public static void SelectDeselectAll(string path)
        {
            var windowVm = WindowVm;
            if (windowVm.Employees.Count == 0)
                return;

            bool value = !windowVm.Employees[0].Entity.Get<bool>(path);
            foreach (var employeeVm in windowVm.Employees.Where(vm => vm.Entity.AcdStatus != AcdStatus.Deleted && !vm.Entity.GetIsDisabledField(path)))
            {
                employeeVm.Entity.Set(path, value);
                if (value && path == "IsEmployerSponsoredSelfInsured" && !Entity.IsChangeTrackingEnabled)
                    ApplySpecialCoveredIndividualBehavior(employeeVm, true);
                ValidationManager.Instance.ValidateEmployeeData(windowVm.CompanyVm.Company, employeeVm.Employee);
            }

            ResetCoveredIndividuals();
        }

        /// <summary>
        /// Removes a filed employee in a correction: it stays listed, marked deleted, so that the
        /// correction files its deletion.
        /// </summary>
        public static void RemoveEmployeeForCorrection(AcaSupport.Prototypes.Employee employee)
        {
            employee.AcdStatus = AcdStatus.Deleted;
        }

        /// <summary>
        /// Removes a filed covered individual in a correction: it stays listed, marked deleted,
        /// and its employee counts as corrected.
        /// </summary>
        public static void RemoveCoveredIndividualForCorrection(AcaSupport.Prototypes.CoveredIndividual coveredIndividual)
        {
            coveredIndividual.AcdStatus = AcdStatus.Deleted;

            var employee = WindowVm.SelectedEmployee?.Employee;
            if (employee == null || !employee.CoveredIndividuals.Contains(coveredIndividual))
                employee = WindowVm.CompanyVm.Company.Employees.FirstOrDefault(e => e.CoveredIndividuals.Contains(coveredIndividual));
            if (employee == null)
                return;

            employee.HaveCoveredIndividualsChanged = true;
            Entity.RecalcAcdStatus(employee.GetType(), employee, WindowVm.CompanyVm.Company, false);
        }

        /// <summary>
        /// Runs action (which rebuilds the grid's rows) and then scrolls the grid back to where it
        /// was, once the rows have been laid out.
        /// </summary>
        public static void PerformActionWhilePreservingScrollViewerOffsets(RadGridView grid, Action action)
        {
            var viewer = grid?.ChildrenOfType<ScrollViewer>().FirstOrDefault();
            if (viewer == null)
            {
                action();
                return;
            }

            double vertical = viewer.VerticalOffset, horizontal = viewer.HorizontalOffset;
            action();
            grid.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() =>
            {
                viewer.ScrollToVerticalOffset(vertical);
                viewer.ScrollToHorizontalOffset(horizontal);
            }));
        }
    }
}
