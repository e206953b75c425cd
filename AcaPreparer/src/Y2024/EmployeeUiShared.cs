using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Threading;
using AcaSupport;
using AcaSupport.Prototypes;
using Telerik.Windows.Controls;
using static AcaPreparer.PreparerWindow.ViewModel;

namespace AcaPreparer.Y2024
{
	/// <summary>
	/// What the 2024 employee steps (1095-B and 1095-C) share: the covered-individual list of the
	/// selected employee, writing a column value to an employee, and the employee's own
	/// covered-individual row. It works on the preparer window's view model.
	/// </summary>
	public class EmployeeUiShared
	{
		// The employee's own covered-individual row shows these employee fields.
		private static readonly string[] s_fieldsFromEmployee = { "FirstName", "MiddleName", "LastName", "Suffix", "Ssn", "Dob" };

		private static PreparerWindow.ViewModel WindowVm => PreparerWindow.Instance.Vm;

		/// <summary>
		/// Refills WindowVm.CoveredIndividuals from the selected employee (removed rows left out) and
		/// selects the first one, or keeps the selected one when asked and it is still listed.
		/// </summary>
		public static void ResetCoveredIndividuals(bool keepSelection = false)
		{
			var windowVm = WindowVm;
			var selected = windowVm.SelectedCoveredIndividual;
			var shown = windowVm.CoveredIndividuals ?? (windowVm.CoveredIndividuals = new ObservableCollection<CoveredIndividualViewModel>());
			var previous = shown.ToList();

			shown.Clear();
			if (windowVm.SelectedEmployee != null)
			{
				foreach (var ci in windowVm.SelectedEmployee.Employee.CoveredIndividuals.Where(c => c.AcdStatus != AcdStatus.Removed && c.AcdStatus != AcdStatus.ToBeRemoved))
					shown.Add(previous.FirstOrDefault(vm => vm.CoveredIndividual == ci) ?? CreateCoveredIndividualVm(ci));
			}

			windowVm.HasCoveredIndividuals = shown.Any(vm => vm.CoveredIndividual.AcdStatus != AcdStatus.Deleted);
			windowVm.SelectedCoveredIndividual = keepSelection && selected != null && shown.Contains(selected) ? selected : shown.FirstOrDefault();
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
		/// Writes a grid column's value to the employee; a column that is not an employee field (the
		/// covered-individual count) is left alone.
		/// </summary>
		public static void SetEmployeeProperty(EmployeeViewModel employeeVm, string path, object value)
		{
			if (employeeVm == null || !employeeVm.Entity.Has(path))
				return;

			employeeVm.Entity.Set(path, value);
		}

		/// <summary>
		/// Flips a check-box column for every employee, to the opposite of the first employee's value.
		/// </summary>
		public static void SelectDeselectAll(string path)
		{
			var windowVm = WindowVm;
			if (windowVm.Employees.Count == 0)
				return;

			bool value = !windowVm.Employees[0].Entity.Get<bool>(path);
			foreach (var employeeVm in windowVm.Employees)
			{
				SetEmployeeProperty(employeeVm, path, value);
				// The self-insured column behaves as the entry tab's check box does.
				if (path == "IsEmployerSponsoredSelfInsured" && !Entity.IsChangeTrackingEnabled)
					ApplySpecialCoveredIndividualBehavior(employeeVm, value);
				ValidationManager.Instance.ValidateEmployeeData(windowVm.CompanyVm.Company, employeeVm.Employee);
			}
		}

		/// <summary>
		/// With true the employee is one of its own covered individuals (a row with IsEmployee set that
		/// shows the employee's name, SSN and birth date); with false that row is taken away.
		/// </summary>
		public static void ApplySpecialCoveredIndividualBehavior(EmployeeViewModel employeeVm, bool isEmployeeCovered)
		{
			var employee = employeeVm.Employee;
			if (isEmployeeCovered)
				AufImporterBase.SetupEmployeeSelfCoveredIndividual(employee);
			else
				foreach (var self in employee.CoveredIndividuals.Where(ci => ci.Get<bool>("IsEmployee")).ToList())
					employee.CoveredIndividuals.Remove(self);

			employeeVm.CoveredIndividualCount = employee.CoveredIndividuals.Count;
			if (employeeVm == WindowVm.SelectedEmployee)
				ResetCoveredIndividuals(false);
		}

		/// <summary>
		/// Subscribed to each employee's PropertyChanged: the employee's own covered-individual row
		/// follows its name, SSN and birth date.
		/// </summary>
		public static void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			var employee = sender as Employee;
			if (employee == null || !s_fieldsFromEmployee.Contains(e.PropertyName))
				return;

			foreach (var self in employee.CoveredIndividuals.Where(ci => ci.Get<bool>("IsEmployee")))
				EntityDefManager.Instance.RunSyncretizeHandlers(self);
		}

		/// <summary>
		/// A filed employee is not taken out under change tracking: it is marked deleted and stays listed.
		/// </summary>
		public static void RemoveEmployeeForCorrection(Employee employee)
		{
			employee.AcdStatus = AcdStatus.Deleted;
		}

		public static void RemoveCoveredIndividualForCorrection(CoveredIndividual coveredIndividual)
		{
			coveredIndividual.AcdStatus = AcdStatus.Deleted;
		}

		/// <summary>
		/// Notifies the selected employee's errors again, so that what shows its covered-individual
		/// error follows the latest validation.
		/// </summary>
		public static void ResetSelectedEmployeeHasCoveredIndividualErrors()
		{
			var employeeVm = WindowVm.SelectedEmployee;
			if (employeeVm != null)
				employeeVm.ValidationErrors = employeeVm.Employee.PropertyValidationErrors;
		}

		/// <summary>
		/// Runs the action and then scrolls the grid back to where it was.
		/// </summary>
		public static void PerformActionWhilePreservingScrollViewerOffsets(RadGridView grid, Action action)
		{
			var scrollViewer = grid.ChildrenOfType<ScrollViewer>().FirstOrDefault();
			double horizontalOffset = scrollViewer?.HorizontalOffset ?? 0;
			double verticalOffset = scrollViewer?.VerticalOffset ?? 0;

			action();

			if (scrollViewer != null)
				grid.Dispatcher.BeginInvoke(new Action(() =>
				{
					scrollViewer.ScrollToHorizontalOffset(horizontalOffset);
					scrollViewer.ScrollToVerticalOffset(verticalOffset);
				}), DispatcherPriority.Loaded);
		}
	}
}
