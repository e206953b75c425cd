/*
 * Edits employee records and their covered individuals through two employee grids, a
 * covered-individuals grid and a tab control, and keeps several collections in step with each
 * edit: the company entity's lists, the window view-model's lists and selection, session edit
 * tracking and validation results. SetStep maps each employee-info step to a StepMode, which
 * reapplies field highlights, and to a tab and grid column. Moving from the electronic delivery
 * step to the coverage step also offers to clear employee-share and January-one-age values that
 * conflict with the entered offer codes. With change tracking on, records that were not added in
 * this session go to correction helpers instead of being deleted outright. SetFocus turns a
 * validation error into a selected employee, tab, focused control and visible grid column.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using AcaPreparer.F1095C.Y2025;
using AcaPreparer.Y2025;
using AcaSupport;
using AcaSupport.F1095C.Y2025;
using Telerik.Windows.Controls;
using PreparerWindow = AcaPreparer.PreparerWindow;
using Prototypes = AcaSupport.Prototypes;

namespace AcaPreparer.F1095C.Y2025
{
	/// <summary>
	/// Interaction logic for EmployeeUi.xaml
	/// </summary>
	public partial class EmployeeUi : UserControl, IProcessStepUiNew, IEmployeeEditor
	{
		/// <summary>
		/// Each of the four recognised steps sets StepMode, picks a tab and scrolls the selected
		/// employee's row to the column for that step. Any other step does nothing, and the scroll
		/// is skipped when no employee is selected.
		/// </summary>
		public void SetStep(ProcessStep step)
		{
			if (step == ProcessStepFlow.EmployeeInfoContactInfoStep)
			{
				StepMode = StepModes.ContactInfo;
				tabControl.SelectedItem = employeeEntryTab;
				var selectedEmployee = leftGrid.SelectedItem;
				if (selectedEmployee != null)
					leftGrid.ScrollIntoView(selectedEmployee, ssnColumn);
			}
			else if (step == ProcessStepFlow.EmployeeInfoCoveredIndividualsStep)
			{
				StepMode = StepModes.CoveredIndividuals;
				tabControl.SelectedItem = coveredIndividualsTab;
				var selectedEmployee = leftGrid.SelectedItem;
				if (selectedEmployee != null)
					leftGrid.ScrollIntoView(selectedEmployee, coveredIndividualsColumn);
			}
			else if (step == ProcessStepFlow.EmployeeInfoElectronicDeliveryStep)
			{
				StepMode = StepModes.ElectronicDelivery;
				tabControl.SelectedItem = employeeEntryTab;
				var selectedEmployee = leftGrid.SelectedItem;
				if (selectedEmployee != null)
					leftGrid.ScrollIntoView(selectedEmployee, emailAddressColumn);
			}
			else if (step == ProcessStepFlow.EmployeeInfoCoverageStep)
			{
				// The old mode is read before the assignment below overwrites it. The cleanup then
				// runs only on the move from ElectronicDelivery to Coverage, not on every entry to
				// Coverage.
				var originalStepMode = StepMode;
				StepMode = StepModes.Coverage;
				tabControl.SelectedItem = employeeEntryTab;

				if (originalStepMode == StepModes.ElectronicDelivery) //clear the employee share if offer is 1A, 1F, 1G, 1H or 1I
				{
					var g1reqdOffers = new List<string> { "1A", "1F", "1G", "1H", "1I" };
					// Property names are built by prefixing these entries, e.g. "Mar" + "Offer"
					// gives "MarOffer", and "AllYear" + "EmpShare" gives "AllYearEmpShare".
					var months = new List<string> { "AllYear", "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec" };
					// One employee can add several (employee, month) pairs here, one for each
					// month that qualifies.
					var employeesThatHaveOfferOf1AfFGhfIaAndEmployeeShare = new List<Tuple<Employee, string>>();
					foreach (var employeeVM in WindowVm.Employees)
					{
						foreach (var month in months)
						{
							var offerProperty = employeeVM.Employee.Get<string>(month + "Offer");
							if (!g1reqdOffers.Contains<object>(offerProperty))
								continue;

							// For a single month, a pair is recorded only if that same month's
							// share is filled in.
							if (month != "AllYear")
							{
								if (string.IsNullOrEmpty(employeeVM.Employee.Get<string>(month + "EmpShare")))
									continue;
							}
							else
							{
								// For the AllYear offer, any non-empty share among all 13 fields
								// counts. For example, AllYearOffer "1A" with MarEmpShare "12.50"
								// records ("AllYear"), which later clears all 13 shares.
								bool shareInPart3FieldIs2C = false;
								foreach (var month1 in months)
								{
									if (!string.IsNullOrEmpty(employeeVM.Employee.Get<string>(month1 + "EmpShare")))
									{
										shareInPart3FieldIs2C = true;
										break;
									}
								}

								if (!shareInPart3FieldIs2C)
									continue;
							}

							employeesThatHaveOfferOf1AfFGhfIaAndEmployeeShare.Add(new Tuple<Employee, string>((Employee)employeeVM.Employee, month));
						}
					}
					
					if (employeesThatHaveOfferOf1AfFGhfIaAndEmployeeShare.Any()) //show modal, if ok then update 
					{
						var attentionWindow = new EmployeeShareRejectionAlertWindow() { Owner = PreparerWindow.Instance };
						var okay = attentionWindow.ShowDialog().Value;
						// Shares change only when the dialog returns true; any other answer leaves
						// the data as entered.
						if (okay)
						{
							foreach (var tuple in employeesThatHaveOfferOf1AfFGhfIaAndEmployeeShare)
							{
								// An AllYear pair clears every share field, monthly ones included.
								// A month pair clears only its own field.
								if (tuple.Item2 == "AllYear")
								{
									foreach (var month in months)
									{
										tuple.Item1.Set(month + "EmpShare", "");
									}
									continue;
								}

								tuple.Item1.Set(tuple.Item2 + "EmpShare", ""); //just clear out the empShare for the corresponding month
							}
							
							// Distinct ensures an employee that produced several pairs is
							// revalidated only once.
							foreach (var employee in employeesThatHaveOfferOf1AfFGhfIaAndEmployeeShare.Select(em => em.Item1).Distinct())
							{
								ValidationManager.Instance.ValidateEmployeeData(WindowVm.CompanyVm.Company, employee);
							}
						}
					}

					// This second list is wider than the share list above: it runs from 1A through
					// 1K.
					var offerCodesThatRequireAgeToBeBlank = new List<string>
					{
						"1A",
						"1B",
						"1C",
						"1D",
						"1E",
						"1F",
						"1G",
						"1H",
						"1I",
						"1J",
						"1K"
					};

					// An employee matches when JanOneAge is not "" and either AllYearOffer is in
					// the list or all twelve monthly offers are. For example, an empty
					// AllYearOffer with Jan–Nov "1E" and Dec "" does not match. The query is
					// deferred, so it is evaluated again by Any and by the foreach below.
					IEnumerable<PreparerWindow.ViewModel.EmployeeViewModel> employeesThatViolateOfferCode3Point3Point1 = WindowVm.Employees.Where(emp =>
						emp.Employee.Get<string>("JanOneAge") != "" && (offerCodesThatRequireAgeToBeBlank.Contains<object>(emp.Employee.Get<string>("AllYearOffer")) ||
						                                                (offerCodesThatRequireAgeToBeBlank.Contains<object>(emp.Employee.Get<string>("JanOffer")) && emp.Employee.Get<string>("JanOffer") != "" &&
						                                                 offerCodesThatRequireAgeToBeBlank.Contains<object>(emp.Employee.Get<string>("FebOffer")) && emp.Employee.Get<string>("FebOffer") != "" &&
						                                                 offerCodesThatRequireAgeToBeBlank.Contains<object>(emp.Employee.Get<string>("MarOffer")) && emp.Employee.Get<string>("MarOffer") != "" &&
						                                                 offerCodesThatRequireAgeToBeBlank.Contains<object>(emp.Employee.Get<string>("AprOffer")) && emp.Employee.Get<string>("AprOffer") != "" &&
						                                                 offerCodesThatRequireAgeToBeBlank.Contains<object>(emp.Employee.Get<string>("MayOffer")) && emp.Employee.Get<string>("MayOffer") != "" &&
						                                                 offerCodesThatRequireAgeToBeBlank.Contains<object>(emp.Employee.Get<string>("JunOffer")) && emp.Employee.Get<string>("JunOffer") != "" &&
						                                                 offerCodesThatRequireAgeToBeBlank.Contains<object>(emp.Employee.Get<string>("JulOffer")) && emp.Employee.Get<string>("JulOffer") != "" &&
						                                                 offerCodesThatRequireAgeToBeBlank.Contains<object>(emp.Employee.Get<string>("AugOffer")) && emp.Employee.Get<string>("AugOffer") != "" &&
						                                                 offerCodesThatRequireAgeToBeBlank.Contains<object>(emp.Employee.Get<string>("SepOffer")) && emp.Employee.Get<string>("SepOffer") != "" &&
						                                                 offerCodesThatRequireAgeToBeBlank.Contains<object>(emp.Employee.Get<string>("OctOffer")) && emp.Employee.Get<string>("OctOffer") != "" &&
						                                                 offerCodesThatRequireAgeToBeBlank.Contains<object>(emp.Employee.Get<string>("NovOffer")) && emp.Employee.Get<string>("NovOffer") != "" &&
						                                                 offerCodesThatRequireAgeToBeBlank.Contains<object>(emp.Employee.Get<string>("DecOffer")) && emp.Employee.Get<string>("DecOffer") != "")));

					if (employeesThatViolateOfferCode3Point3Point1.Any())
					{
						var attentionWindow = new AcaPreparer.Versioned.F1095C.Y2023.Ui.Dialogs.EmployeeJanOneAgeRejectionAlertWindow() { Owner = PreparerWindow.Instance };
						var okay = attentionWindow.ShowDialog().Value;
						// JanOneAge is cleared, and the employee revalidated, only after the user
						// confirms.
						if (okay)
						{
							foreach (var employee in employeesThatViolateOfferCode3Point3Point1)
							{
								employee.Employee.Set("JanOneAge", "");
								ValidationManager.Instance.ValidateEmployeeData(WindowVm.CompanyVm.Company, employee.Employee);
							}
						}
					}
				}

				// This runs on every entry to the coverage step, whether or not either cleanup
				// above ran.
				EmployeeUiShared.ResetCoveredIndividuals(false);
			}
		}

		public void Validate()
		{
			//always validate employee first, then company data
			ValidationManager.Instance.ValidateAllEmployees(m_acaDoc.Company);
			ValidationManager.Instance.ValidateCompanyData(m_acaDoc.Company);
		}

		/// <summary>
		/// Applies the handlers registered with EntityDefManager to a newly added employee;
		/// addExistingEmployee calls it only after the view-model is in the list and selected.
		/// </summary>
		private void runEmployeeSyncretize(Prototypes.Employee employee)
		{
			EntityDefManager.Instance.RunSyncretizeHandlers(employee);
		}

		public void SetFocus(EntityValidationError error)
		{
			// The employee is found by EntityId; SingleOrDefault throws if two view-models share
			// an id. An unknown id returns without changing anything.
			PreparerWindow.ViewModel.EmployeeViewModel errorEmployee = WindowVm.Employees.Where(e => e.Employee.EntityId == error.EntityId).SingleOrDefault();
			if (errorEmployee == null)
				return;

			setToRowSelectionMode();
			WindowVm.SelectedEmployee = errorEmployee;

			// An error with an empty property name only switches to the covered individuals tab.
			// No control is focused and no column is scrolled.
			if (error.PropertyName == "")
			{
				tabControl.SelectedItem = coveredIndividualsTab;
				return;
			}

			// A control's Tag holds entries separated by ';', and each entry is split on '|'. A
			// control matches when an entry's first part is "PROP" and its second part equals the
			// error's property name, e.g. Tag "PROP|Ssn" matches property "Ssn". The first match
			// in visual-tree order is focused.
			var element = FindVisualChild.GetAllChildren(this).OfType<FrameworkElement>()
				.Where(c =>
				{
					var tag = c.Tag;
					if (tag == null)
						return false;
					var tagStringParts = tag.ToString().Split(";".ToCharArray());
					foreach (var property in tagStringParts)
					{
						var parts = property.Split("|".ToCharArray());
						if (parts.Length == 0)
							return false;

						if (parts[0] == "PROP")
						{
							if (parts[1] == error.PropertyName)
								return true;
						}
					}
				
					return false;
				}).FirstOrDefault();
			if (element != null)
				element.Focus();

			// Errors on the Employee entity open the entry tab; errors on any other entity open
			// the covered individuals tab.
			if (error.EntityName == "Employee")
			{
				tabControl.SelectedItem = employeeEntryTab;
			}
			else
			{
				tabControl.SelectedItem = coveredIndividualsTab;
			}

			setFocusColumn(errorEmployee, error);
		}

		/// <summary>
		/// The left grid is searched before the right. The first column whose bound path equals the
		/// property name is scrolled into view, and if none matches, nothing scrolls.
		/// </summary>
		private void setFocusColumn(PreparerWindow.ViewModel.EmployeeViewModel employee, EntityValidationError error)
		{
			foreach (var column in leftGrid.Columns.OfType<GridViewBoundColumnBase>())
			{
				if (RadGridViewUtility.GetColumnPath(column) == error.PropertyName)
				{
					leftGrid.ScrollIntoView(employee, column);
					return;
				}
			}
			foreach (GridViewBoundColumnBase column in rightGrid.Columns.OfType<GridViewBoundColumnBase>())
			{
				if (RadGridViewUtility.GetColumnPath(column) == error.PropertyName)
				{
					rightGrid.ScrollIntoView(employee, column);
					return;
				}
			}
		}

		private void AddCoveredIndividualLink_Click(object sender, RoutedEventArgs e)
		{
			AddCoveredIndividual();
		}

		private void JumpToCompanyInfoLink_Click(object sender, RoutedEventArgs e)
		{
			// The window's validation errors are cleared before the current step changes to
			// company info.
			WindowVm.ValidationErrors.Clear();
			PreparerWindow.Instance.Vm.CurrentStep = ProcessStepFlow.CompanyInfoStep;
		}

		private void AddCoveredIndividualMenuItem_Click(object sender, RoutedEventArgs e)
		{
			AddCoveredIndividual();
		}

		public void AddEmployee()
		{
			// A new employee goes through addEmployee, then addExistingEmployee, then
			// finishAddEmployee, which scrolls to the row, opens the entry tab and focuses the SSN
			// box.
			finishAddEmployee(addEmployee());
		}

		public void AddExistingEmployee(Prototypes.Employee employee)
		{
			finishAddEmployee(addExistingEmployee((Employee)employee));
		}

		private void finishAddEmployee(PreparerWindow.ViewModel.EmployeeViewModel employeeVm)
		{
			leftGrid.ScrollIntoView(employeeVm);
			tabControl.SelectedItem = employeeEntryTab;
			ssnTextbox.Focus();
		}

		private PreparerWindow.ViewModel.EmployeeViewModel addEmployee()
		{
			var newEmployee = new Employee();
			// "US" is applied only if the Employee constructor left CountryCode empty.
			if (string.IsNullOrEmpty(newEmployee.CountryCode))
				newEmployee.CountryCode = "US";
			return addExistingEmployee(newEmployee);
		}

		private PreparerWindow.ViewModel.EmployeeViewModel addExistingEmployee(Employee employee)
		{
			// Marking the employee ServerAdded makes RemoveSelectedEmployee later take the plain
			// removal path for it rather than the correction path.
			if (Entity.IsChangeTrackingEnabled)
				employee.AcdStatus = AcdStatus.ServerAdded;
			WindowVm.CompanyVm.Company.Employees.Add(employee);

			// The count starts from any covered individuals the employee already carries.
			var employeeVm = new PreparerWindow.ViewModel.EmployeeViewModel
			{
				Employee = employee,
				HighlightedProperties = new ObservableCollection<string>(),
				CoveredIndividualCount = employee.CoveredIndividuals.Count,
				ValidationErrors = employee.PropertyValidationErrors,
			};
			subscribeToEvents(employeeVm);

			WindowVm.Employees.Add(employeeVm);
			WindowVm.SelectedEmployee = employeeVm;

			runEmployeeSyncretize(employeeVm.Employee);

			SessionEdits.AddEmployee(employeeVm.Employee);

			return employeeVm;
		}

		public void AddCoveredIndividual()
		{
			addCoveredIndividual();
		}

		private PreparerWindow.ViewModel.CoveredIndividualViewModel addCoveredIndividual()
		{
			var newCoveredIndividual = new CoveredIndividual();
			if (Entity.IsChangeTrackingEnabled)
				newCoveredIndividual.AcdStatus = AcdStatus.ServerAdded;

			// This requires a selected employee. The new individual goes into both the entity's
			// list and the view-model list, and the count and HasCoveredIndividuals are kept in
			// step.
			WindowVm.SelectedEmployee.Employee.CoveredIndividuals.Add(newCoveredIndividual);
			var coveredIndividualVm = EmployeeUiShared.CreateCoveredIndividualVm(newCoveredIndividual);

			WindowVm.CoveredIndividuals.Add(coveredIndividualVm);
			WindowVm.SelectedCoveredIndividual = coveredIndividualVm;
			WindowVm.SelectedEmployee.CoveredIndividualCount++;
			WindowVm.HasCoveredIndividuals = true;

			// The new individual is validated first, and then its employee.
			ValidationManager.Instance.ValidateCoveredIndividualData(WindowVm.CompanyVm.Company, WindowVm.SelectedEmployee.Employee, newCoveredIndividual);
			ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);

			return coveredIndividualVm;
		}

		public void RemoveSelectedEmployee()
		{
			if (WindowVm.SelectedEmployee == null)
				return;

			var employee = WindowVm.SelectedEmployee;

			// In correction mode, an employee not added this session is never removed. If the
			// dialog returns true, all 13 shares are cleared and AllYearOffer becomes "1H"; either
			// way, the method stops here.
			if (WindowVm.IsCorrectionMode && employee.Entity.AcdStatus != AcdStatus.ServerAdded)
			{
				var denied = new RemoveEmployeeDeniedCorrections().ShowDialog(PreparerWindow.Instance).Value; //this is our messagebox
			
				if (denied)
				{
					((Employee)employee.Entity).AllYearEmpShare = "";
					((Employee)employee.Entity).JanEmpShare = "";
					((Employee)employee.Entity).FebEmpShare = "";
					((Employee)employee.Entity).MarEmpShare = "";
					((Employee)employee.Entity).AprEmpShare = "";
					((Employee)employee.Entity).MayEmpShare = "";
					((Employee)employee.Entity).JunEmpShare = "";
					((Employee)employee.Entity).JulEmpShare = "";
					((Employee)employee.Entity).AugEmpShare = "";
					((Employee)employee.Entity).SepEmpShare = "";
					((Employee)employee.Entity).OctEmpShare = "";
					((Employee)employee.Entity).NovEmpShare = "";
					((Employee)employee.Entity).DecEmpShare = "";
					((Employee)employee.Entity).AllYearOffer = "1H";
				}

				return;
			}

			PreparerWindow.ViewModel.EmployeeViewModel nextSelectedEmployee = null;
			// Both grids drop any pending cell edit before the row goes away.
			leftGrid.CancelEdit();
			rightGrid.CancelEdit();

			//if we're in correction mode, just force the employee to be deleted
			if (Entity.IsChangeTrackingEnabled && employee.Employee.AcdStatus != AcdStatus.ServerAdded)
			{
				// The flag is true only while the correction helper runs. The employee stays in
				// the lists and stays selected.
				m_isResettingSelectedEmployee = true;
				EmployeeUiShared.RemoveEmployeeForCorrection(employee.Employee);
				m_isResettingSelectedEmployee = false;
				nextSelectedEmployee = employee;
				
			}
			else
			{
				//regular non-correction mode remove
				int employeeIndex = WindowVm.Employees.IndexOf(employee);
				WindowVm.Employees.Remove(employee);
				ObservableCollection<Prototypes.Employee> employees = ((Prototypes.Company)WindowVm.SelectedEmployee.Employee.Company).Employees;
				employees.Remove(employee.Employee);
				if (employeeIndex >= employees.Count)
				{
					employeeIndex--;
				}
				if (employeeIndex >= 0)
				{
					nextSelectedEmployee = WindowVm.Employees[employeeIndex];
				}
				else
				{
					nextSelectedEmployee = null;
				}
			}


			//remove all employee errors
			AggregatedSummaryValidationErrors.Instance.RemoveAll(e => e.EntityId == employee.Entity.EntityId);


			SessionEdits.RemoveEmployee(employee.Employee);

			EmployeeUiShared.ResetCoveredIndividuals(false);

			// A null next employee leaves the current selection as it is.
			if (nextSelectedEmployee != null)
			{
				WindowVm.SelectedEmployee = nextSelectedEmployee;
			}
		}

		public void RemoveSelectedCoveredIndividual()
		{
			// Nothing happens when no individual is selected or the selected one is already marked
			// deleted.
			if (WindowVm.SelectedCoveredIndividual == null
				|| WindowVm.SelectedCoveredIndividual.CoveredIndividual.AcdStatus == AcdStatus.ServerDeleted
				|| WindowVm.SelectedCoveredIndividual.CoveredIndividual.AcdStatus == AcdStatus.ServerAddedAndDeleted)
			{
				return;
			}
			PreparerWindow.ViewModel.CoveredIndividualViewModel coveredIndividual = WindowVm.SelectedCoveredIndividual;

			//remove all covered individual errors
			AggregatedSummaryValidationErrors.Instance.RemoveAll(e => e.EntityId == coveredIndividual.Entity.EntityId);

			PreparerWindow.ViewModel.CoveredIndividualViewModel nextSelectedCoveredIndividual = null;
			coveredIndividualsGrid.CancelEdit();
			// The position is counted among active individuals only; rows marked deleted are
			// skipped.
			int index = WindowVm.CoveredIndividuals
				.Where(i => i.CoveredIndividual.AcdStatus != AcdStatus.ServerDeleted
					&& i.CoveredIndividual.AcdStatus != AcdStatus.ServerAddedAndDeleted)
				.FindIndex(i => i == coveredIndividual);

			// On the correction path the individual stays in the list and is handed to the
			// correction helper.
			if (Entity.IsChangeTrackingEnabled && coveredIndividual.CoveredIndividual.AcdStatus != AcdStatus.ServerAdded)
			{
				EmployeeUiShared.RemoveCoveredIndividualForCorrection(coveredIndividual.CoveredIndividual);
				nextSelectedCoveredIndividual = coveredIndividual;
			}
			else
			{
				// On the plain path the selection is cleared first, and then the individual is
				// removed from both lists. HasCoveredIndividuals drops to false when the count
				// reaches zero.
				WindowVm.SelectedCoveredIndividual = null;
				WindowVm.CoveredIndividuals.Remove(coveredIndividual);
				WindowVm.SelectedEmployee.Employee.CoveredIndividuals.Remove(coveredIndividual.CoveredIndividual);
				WindowVm.SelectedEmployee.CoveredIndividualCount--;
				if (WindowVm.SelectedEmployee.CoveredIndividualCount == 0)
					WindowVm.HasCoveredIndividuals = false;
				if (index < WindowVm.CoveredIndividuals.Count)
				{
					nextSelectedCoveredIndividual = WindowVm.CoveredIndividuals[index];
				}
				else
				{
					if (WindowVm.CoveredIndividuals.Count > 0)
						nextSelectedCoveredIndividual = WindowVm.CoveredIndividuals[WindowVm.CoveredIndividuals.Count - 1];
				}
			}
			// This recomputation overrides the tentative choice above, so the next selection is
			// always an active row. For example, with active A, B and C, removing C at index 2
			// leaves 2 active rows; 2 is not less than 2, so B is chosen.
			var activeIndividuals = WindowVm.CoveredIndividuals.Where(i => i.CoveredIndividual.AcdStatus != AcdStatus.ServerDeleted
				&& i.CoveredIndividual.AcdStatus != AcdStatus.ServerAddedAndDeleted);
			int activeCount = activeIndividuals.Count();

			if (index > -1 && index < activeCount)
			{
				nextSelectedCoveredIndividual = activeIndividuals.ElementAt(index);
			}
			else
			{
				if (activeCount > 0)
				{
					nextSelectedCoveredIndividual = activeIndividuals.ElementAt(activeCount - 1);
				}
			}

			ValidationManager.Instance.ValidateAllCoveredIndividuals(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);
			// The choice is applied only if that view-model is still in the list.
			if (nextSelectedCoveredIndividual != null && WindowVm.CoveredIndividuals.IndexOf(nextSelectedCoveredIndividual) > -1)
			{
				WindowVm.SelectedCoveredIndividual = nextSelectedCoveredIndividual;
			}

			// The reset is passed to the helper as a delegate together with the grid. Its argument
			// is true only when a next individual was found.
			EmployeeUiShared.PerformActionWhilePreservingScrollViewerOffsets(coveredIndividualsGrid, delegate
			{
				EmployeeUiShared.ResetCoveredIndividuals(nextSelectedCoveredIndividual != null);
			});
		}

		public StepModes StepMode
		{
			get
			{
				return m_stepMode;
			}
			// The mode is stored before the switch, so an unknown value has already been saved
			// when ArgumentOutOfRangeException is thrown. Each known mode sets its own highlight
			// keyword.
			set
			{
				m_stepMode = value;
				switch (value)
				{
					case StepModes.ContactInfo:
						setHighlights("CONTACTINFO");
						break;
					case StepModes.CoveredIndividuals:
						setHighlights("COVEREDINDIVIDUALS");
						break;
					case StepModes.ElectronicDelivery:
						setHighlights("ELECTRONICDELIVERY");
						break;
					case StepModes.Coverage:
						setHighlights("COVERAGE");
						break;
					default:
						throw new ArgumentOutOfRangeException(nameof(value));
				}
			}
		}
	}
}
