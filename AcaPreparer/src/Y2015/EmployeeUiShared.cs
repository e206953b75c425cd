using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Threading;
using AcaSupport;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using static AcaPreparer.PreparerWindow.ViewModel;

namespace AcaPreparer.Y2015
{
	/// <summary>
	/// What the 1095-B and 1095-C employee pages of a year do alike: the covered individuals shown
	/// for the selected employee, the employee's own covered-individual row, the removals of a
	/// correction and the column-wide edits. They work on the wizard's view model
	/// (PreparerWindow.Instance.Vm).
	/// </summary>
	public class EmployeeUiShared
	{
		private static PreparerWindow.ViewModel WindowVm
		{
			get { return PreparerWindow.Instance.Vm; }
		}

		/// <summary>
		/// An employee's edit reaches the employee's own covered-individual row (its name, SSN and
		/// birth date come from the employee).
		/// </summary>
		public static void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			AcaSupport.Prototypes.Employee employee = sender as AcaSupport.Prototypes.Employee;
			if ((employee == null) || (e.PropertyName == nameof(Entity.AcdStatus)) || (e.PropertyName == nameof(employee.HaveCoveredIndividualsChanged)))
				return;

			foreach (AcaSupport.Prototypes.CoveredIndividual self in employee.CoveredIndividuals.Where(ci => ci.Get<bool>("IsEmployee")).ToList())
				EntityDefManager.Instance.RunSyncretizeHandlers(self);
		}

		public static CoveredIndividualViewModel CreateCoveredIndividualVm(AcaSupport.Prototypes.CoveredIndividual coveredIndividual)
		{
			return new CoveredIndividualViewModel()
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
		/// Shows the selected employee's covered individuals (those not removed) in the covered
		/// individuals grid. keepSelection keeps the selected covered individual when it is still
		/// shown; otherwise none is selected.
		/// </summary>
		public static void ResetCoveredIndividuals(bool keepSelection = false)
		{
			PreparerWindow.ViewModel windowVm = WindowVm;
			CoveredIndividualViewModel selected = windowVm.SelectedCoveredIndividual;

			ObservableCollection<CoveredIndividualViewModel> coveredIndividuals = new ObservableCollection<CoveredIndividualViewModel>();
			if (windowVm.SelectedEmployee != null)
			{
				foreach (AcaSupport.Prototypes.CoveredIndividual coveredIndividual in windowVm.SelectedEmployee.Employee.CoveredIndividuals.Where(isShown))
				{
					CoveredIndividualViewModel vm = windowVm.CoveredIndividuals?.FirstOrDefault(c => c.CoveredIndividual == coveredIndividual) ?? CreateCoveredIndividualVm(coveredIndividual);
					coveredIndividuals.Add(vm);
				}
			}

			windowVm.CoveredIndividuals = coveredIndividuals;
			windowVm.HasCoveredIndividuals = (coveredIndividuals.Count > 0);
			windowVm.SelectedCoveredIndividual = ((keepSelection && coveredIndividuals.Contains(selected)) ? selected : null);
		}

		/// <summary>
		/// Notifies the selected employee's validation errors and covered-individual count again,
		/// so its covered individuals cell shows the errors found on its covered individuals.
		/// </summary>
		public static void ResetSelectedEmployeeHasCoveredIndividualErrors()
		{
			EmployeeViewModel vm = WindowVm.SelectedEmployee;
			if (vm == null)
				return;

			vm.ValidationErrors = vm.Employee.PropertyValidationErrors;
			vm.CoveredIndividualCount = vm.CoveredIndividualCount;
		}

		/// <summary>
		/// With selfCovered, the employee gets (or keeps) the covered-individual row of its own,
		/// which takes its name, SSN and birth date; without, that row is taken away.
		/// </summary>
		public static void ApplySpecialCoveredIndividualBehavior(EmployeeViewModel employeeVm, bool selfCovered)
		{
			if (employeeVm == null)
				return;

			AcaSupport.Prototypes.Employee employee = employeeVm.Employee;
			if (selfCovered)
				AufImporterBase.SetupEmployeeSelfCoveredIndividual(employee);
			else
			{
				foreach (AcaSupport.Prototypes.CoveredIndividual self in employee.CoveredIndividuals.Where(ci => ci.Get<bool>("IsEmployee")).ToList())
					employee.CoveredIndividuals.Remove(self);
			}

			employeeVm.CoveredIndividualCount = employee.CoveredIndividuals.Count(isShown);
			if (employeeVm == WindowVm.SelectedEmployee)
				ResetCoveredIndividuals(true);
		}

		/// <summary>
		/// A filed employee removed during a correction stays in the lists, marked deleted, so the
		/// corrected filing deletes its form.
		/// </summary>
		public static void RemoveEmployeeForCorrection(AcaSupport.Prototypes.Employee employee)
		{
			employee.AcdStatus = AcdStatus.Deleted;
			employee.PropertyValidationErrors.Clear();
		}

		/// <summary>
		/// A filed covered individual removed during a correction stays with its employee, marked
		/// deleted, and is no longer shown.
		/// </summary>
		public static void RemoveCoveredIndividualForCorrection(AcaSupport.Prototypes.CoveredIndividual coveredIndividual)
		{
			coveredIndividual.AcdStatus = AcdStatus.Deleted;
			coveredIndividual.PropertyValidationErrors.Clear();

			EmployeeViewModel employeeVm = WindowVm.Employees.FirstOrDefault(vm => vm.Employee.CoveredIndividuals.Contains(coveredIndividual));
			if (employeeVm != null)
			{
				employeeVm.Employee.HaveCoveredIndividualsChanged = true;
				employeeVm.CoveredIndividualCount = employeeVm.Employee.CoveredIndividuals.Count(isShown);
			}
		}

		/// <summary>
		/// Writes a value into an employee's field (a paste, a replace or an import), converted to
		/// the field's type, and has the grids show it.
		/// </summary>
		public static void SetEmployeeProperty(EmployeeViewModel employeeVm, string propertyPath, object value)
		{
			Entity employee = employeeVm.Employee;
			employee.Set(propertyPath, value);
			employee.FireForcePropertyChanged(propertyPath, value);
		}

		/// <summary>
		/// Sets a check box column for every employee: all are checked unless the first one is, in
		/// which case all are cleared. Each employee is validated again.
		/// </summary>
		public static void SelectDeselectAll(string propertyPath)
		{
			PreparerWindow.ViewModel windowVm = WindowVm;
			if (windowVm.Employees.Count == 0)
				return;

			bool value = !windowVm.Employees[0].Entity.Get<bool>(propertyPath);
			foreach (EmployeeViewModel employeeVm in windowVm.Employees.Where(vm => vm.Employee.AcdStatus != AcdStatus.Deleted))
			{
				SetEmployeeProperty(employeeVm, propertyPath, value);
				ValidationManager.Instance.ValidateEmployeeData(windowVm.CompanyVm.Company, employeeVm.Employee);
			}
		}

		/// <summary>
		/// Runs action (which rebuilds the grid's rows) and scrolls the grid back to where it was.
		/// </summary>
		public static void PerformActionWhilePreservingScrollViewerOffsets(RadGridView grid, Action action)
		{
			GridViewScrollViewer scrollViewer = grid.ChildrenOfType<GridViewScrollViewer>().FirstOrDefault();
			if (scrollViewer == null)
			{
				action();
				return;
			}

			double horizontalOffset = scrollViewer.HorizontalOffset;
			double verticalOffset = scrollViewer.VerticalOffset;
			action();
			grid.Dispatcher.BeginInvoke(new Action(() =>
				{
					scrollViewer.ScrollToHorizontalOffset(horizontalOffset);
					scrollViewer.ScrollToVerticalOffset(verticalOffset);
				}), DispatcherPriority.Loaded);
		}

		private static bool isShown(AcaSupport.Prototypes.CoveredIndividual coveredIndividual)
		{
			AcdStatus status = coveredIndividual.AcdStatus;
			return (status != AcdStatus.Deleted) && (status != AcdStatus.ToBeRemoved) && (status != AcdStatus.Inactive) && (status != AcdStatus.PendingDelete);
		}
	}
}
