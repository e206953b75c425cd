/*
 * Handles user edits in the employee and covered-individual editor: field edits, whole-column
 * checkbox toggles, bulk add and remove dialogs, self-insured checkbox changes and the
 * destination-states combo box. Most handlers finish by revalidating the selected employee or
 * covered individual through ValidationManager, so shown errors keep up with each edit.
 * setSelectedEmployee raises the shared flag m_isResettingSelectedEmployee while it switches the
 * selection in code, and the revalidate and self-insured handlers return early while that flag is
 * set. Covered individuals are removed in one way throughout: with change tracking on they are
 * marked Deleted, otherwise the collection is cleared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using AcaSupport;
using AcaSupport.F1095C.Y2020;
using AcaSupport.Prototypes;
using AcaPreparer.Y2020;
using WpfCollectionSelectors.Support.CustomControls;
using AcaPreparer.F1095C.Y2023;



namespace AcaPreparer.F1095C.Y2020
{
	public partial class EmployeeUi: UserControl, IProcessStepUiNew, IEmployeeEditor
	{
	#region event handling

		//-----------------------------------------------------------------
		void validateSelectedCoveredIndividual()
		{
			// The covered individual is validated first, then its employee, and both calls run
			// only when a covered individual is selected.
			if (WindowVm.SelectedCoveredIndividual != null) 
			{
				ValidationManager.Instance.ValidateCoveredIndividualData(WindowVm.CompanyVm.Company, WindowVm.SelectedEmployee.Employee, WindowVm.SelectedCoveredIndividual.CoveredIndividual);
				ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);
			}
			// This reset runs even with no covered individual selected.
			EmployeeUiShared.ResetSelectedEmployeeHasCoveredIndividualErrors();
		}

		void mainControl_Loaded(object sender, RoutedEventArgs e)
		{
			HelpIntegration.HookUiHelp(this, true);
		}


		//-----------------------------------------------------------------
		void EmployeeColumnSelectDeselectAll_Click(object sender, RoutedEventArgs e)
		{
			// Only the first selected column is used, so the handler expects a column to be
			// selected.
			string columnName = RadGridViewUtility.GetColumnPath(EmployeeGridColumnManager.Selector.SelectedColumns[0]);
			bool warnEmployerSelfInsured = false;
			// The first employee's current value stands for the whole column. The warning appears
			// only when that value is true for the self-insured column.
			if (columnName == "IsEmployerSponsoredSelfInsured" && (bool)PreparerWindow.Instance.Vm.Employees[0].Entity.Get(columnName))
			{
				var dialogResult = new CoveredIndividualRejectionAlertWindow4
				{
					Owner = PreparerWindow.Instance
				}.ShowDialog();
				if (!dialogResult.HasValue || !dialogResult.Value)
				{
					// If the dialog is cancelled or closed, nothing in the column is changed.
					return;
				}
				// Set only after confirmation, so covered individuals are cleared only after the
				// column change has been accepted.
				warnEmployerSelfInsured = true;
			}
			
			EmployeeUiShared.SelectDeselectAll(columnName);
			
			if (warnEmployerSelfInsured)
			{
				foreach (var employeeVm in WindowVm.Employees)
				{
					// With change tracking on, rows are marked Deleted rather than removed so the
					// deletion can be tracked. Otherwise the list is emptied outright.
					if (Entity.IsChangeTrackingEnabled)
						foreach (var coveredIndividual in employeeVm.Employee.CoveredIndividuals)
							coveredIndividual.AcdStatus = AcdStatus.Deleted;
					else
						employeeVm.Employee.CoveredIndividuals.Clear();
					// The per-employee count is zeroed by hand because the view model count does
					// not follow the cleared collection here.
					employeeVm.CoveredIndividualCount = 0;
				}
				EmployeeUiShared.ResetCoveredIndividuals(false);
				WindowVm.HasCoveredIndividuals = false;
			}
		}

		void CoveredIndividualColumnSelectDeselectAll(object sender, RoutedEventArgs e)
		{
			string columnName = RadGridViewUtility.GetColumnPath(CoveredIndividualGridColumnManager.Selector.SelectedColumns[0]);
			// The first row's value sets the new value for every row. If row 0 is true, every row
			// becomes false, whatever the other rows held. The bool cast expects a non-null
			// boolean value in that column.
			var clickedCellVal = WindowVm.CoveredIndividuals[0].Entity.Get(columnName);
			foreach (var coveredIndividualVm in WindowVm.CoveredIndividuals)
			{
				coveredIndividualVm.Entity.Set(columnName, !(bool)clickedCellVal);
				// Each covered individual is validated against the company and the selected
				// employee as soon as its value changes.
				ValidationManager.Instance.ValidateCoveredIndividualData(PreparerWindow.Instance.Vm.CompanyVm.Company, PreparerWindow.Instance.Vm.SelectedEmployee.Employee, coveredIndividualVm.CoveredIndividual);
			}
			// The employee is revalidated after all rows have changed, then the flag for
			// covered-individual errors is reset.
			validateSelectedEmployee();
			EmployeeUiShared.ResetSelectedEmployeeHasCoveredIndividualErrors();
		}

		
		//-----------------------------------------------------------------
		void SsnTextbox_LostFocus(object sender, RoutedEventArgs e)
        {
			var tb = (TextBox)sender;
			// The SSN is normalized before validation, so the validator sees the dashed form
			// whenever the input is nine digits.
			tb.Text = formatSsn(tb.Text);
			validateSelectedEmployee();
		}

		
		//-----------------------------------------------------------------
		void validateSelectedEmployee()
        {
			// With no employee selected there is nothing to validate, so the call does nothing.
			if (WindowVm.SelectedEmployee == null)
				return;
			ValidationManager.Instance.ValidateEmployeeData(WindowVm.CompanyVm.Company, WindowVm.SelectedEmployee.Employee);
		}

		
		//-----------------------------------------------------------------
		string formatSsn(string ssn)
        {
			// Surrounding spaces and all dashes are removed before the nine-digit check, so "
			// 123-45-6789 " and "123456789" both pass.
			string res = ssn.Trim().Replace("-","");
			// Anything other than exactly nine digits is returned unchanged, including its
			// original spacing.
			if (!Regex.IsMatch(res, "^[0-9]{9}$"))
				return ssn;
			//else...
			res = res.Substring(0, 3) + "-" + res.Substring(3, 2) + "-" + res.Substring(5);
			// Example: "123456789" becomes "123" + "-" + "45" + "-" + "6789" = "123-45-6789".
			return res;
		}


		//-----------------------------------------------------------------
		void EmpShareTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
			var tb = (TextBox)sender;
			tb.Text = formatDollars(tb.Text);
			validateSelectedEmployee();
		}

		
		//-----------------------------------------------------------------
		string formatDollars(string text)
        {
			// Empty or unparsable text is returned trimmed but otherwise as typed, so validation
			// can flag it.
			string val = text.Trim();
			if (val == "")
				return val;
			//else...
			decimal num;
			// Parsing uses the current culture's number format.
			if (!decimal.TryParse(val, out num))
				return val;
			//else...
			num = decimal.Truncate(num * 100) * 0.01M;
			// The value is truncated toward zero to whole cents, not rounded: "12.349" gives
			// 1234.9, then 1234, then "12.34". "5" becomes "5.00", because decimal multiplication
			// keeps the two decimal places of 0.01M. "-1.239" becomes "-1.23".
			return num.ToString();
        }


		//-----------------------------------------------------------------
		void ZipCodeTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
			var tb = (TextBox)sender;
			// Zip formatting is handled by the zip column type, so the grid and this text box
			// format zip codes the same way.
			tb.Text = ZipCodeDataColumn.FormatZipCode(tb.Text);
			validateSelectedEmployee();
		}

		
		//-----------------------------------------------------------------
		void CoveredIndividualsGrid_ToolTipOpening(object sender, ToolTipEventArgs e)
		{
			// The tooltip is suppressed by default and shown only when a matching error has hover
			// text.
			e.Handled = true;
			var fElem = (FrameworkElement)sender;
			var cell = (GridViewCell)fElem.TemplatedParent;
			var ciVm = (PreparerWindow.ViewModel.EntityViewModel) cell.DataContext;
			if (ciVm == null)
			{
				// A single space replaces any earlier tooltip, so an error message from before
				// does not linger.
				fElem.ToolTip = " ";
				return;
			}
			//else...
			var column = cell.DataColumn;
			string property = RadGridViewUtility.GetColumnPath(column);
			// Only errors for this cell's property from the current step or an earlier one count,
			// so errors from later steps stay hidden. The first match wins.
			var err = ciVm.ValidationErrors.FirstOrDefault(
				err_ => err_.PropertyName == property
						&& err_.StepIndex <= PreparerWindow.Instance.Vm.CurrentStep.StepIndex);
			if (err == null)
			{
				fElem.ToolTip = " ";
				return;
			}
			//else...
			if (!string.IsNullOrEmpty(err.HoverText))
			{
				// Setting Handled back to false lets WPF open the tooltip with the error's hover
				// text.
				e.Handled = false;
				fElem.ToolTip = err.HoverText;
			}
		}

		
		//-----------------------------------------------------------------
		void coveredIndividualsGrid_BeginningEdit(object sender, GridViewBeginningEditRoutedEventArgs e)
		{
			EmployeeGridColumnManager.Selector.SelectedColumns.Clear(); //hack. required because Selector not getting reset properly in gridView_SelectionChanged due to suspected race condition
			var ciVm = (PreparerWindow.ViewModel.CoveredIndividualViewModel)((FrameworkElement)e.Cell).DataContext;
			// A covered individual that is the employee gets its identity fields from the employee
			// record, so editing them in this grid is cancelled.
			if (coveredIndividual(ciVm.CoveredIndividual).IsEmployee)
			{
				var coluumn = e.Cell.DataColumn;
				string data_index = RadGridViewUtility.GetColumnPath(coluumn);
				if (data_index == "Ssn" || data_index == "Dob" || data_index == "FirstName" || data_index == "MiddleName" || data_index == "LastName" || data_index == "Suffix")
				{
					e.Cancel = true;
					return;
				}
			}
		}

		
		//-----------------------------------------------------------------
		void DefaultEmployeeTextbox_LostFocus(object sender, RoutedEventArgs e)
		{
			validateSelectedEmployee();
		}

		
		//-----------------------------------------------------------------
		void DefaultEmployeeCombobox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			validateSelectedEmployee();
		}

		
	#endregion


		//-----------------------------------------------------------------
		void EmployeeControl_Revalidate(object sender, RoutedEventArgs e)
		{
			// Selection changes made in code fire this event too. Validation is skipped until
			// setSelectedEmployee has finished.
			if (m_isResettingSelectedEmployee)
				return;
			validateSelectedEmployee();
		}

		
		//-----------------------------------------------------------------
		void EmployeeRowDeleteMultiple_Click(object sender, RoutedEventArgs e)
		{
			RemoveMultipleEmployees();
		}
		
		
		//-----------------------------------------------------------------
		public void HandleMenu(MenuItem menu)
		{
		}

		
		//-----------------------------------------------------------------
		public void RemoveMultipleEmployees()
		{
			// Bulk removal does nothing in correction mode.
			if (WindowVm.IsCorrectionMode)
				return;
			new RemoveMultipleEmployeesWindow
			{
				Owner = PreparerWindow.Instance
			}.ShowDialog(m_acaDoc.Company);
			var tempDataContext = leftGrid.DataContext;
			// Clearing and restoring the DataContext of both grids makes them rebind after the
			// dialog has changed the employee list.
			leftGrid.DataContext = null; //cheap hack to force Telerik to recompute the grid view definition
			leftGrid.DataContext = tempDataContext;
			rightGrid.DataContext = null;
			rightGrid.DataContext = tempDataContext;
		}

		
		//-----------------------------------------------------------------
		public void RemoveMultipleCoveredIndividuals()
		{
			// The same guard is in RemoveMultipleEmployees and in the row-delete click handler below.
			if (WindowVm.IsCorrectionMode) //if is correction, is business logic error, but do nothing in release build since ui does not allow during correction mode
				return;
			new RemoveMultipleCoveredIndividualsWindow
			{
				// Removal happens inside the dialog, which gets the company and the selected
				// employee, so a selected employee is needed.
				Owner = PreparerWindow.Instance
			}.ShowDialog(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);
			//note: we intentionally do not reset here
			EmployeeUiShared.ResetCoveredIndividuals(false);
		}

		
		//-----------------------------------------------------------------
		void CoveredIndividualRowDeleteMultiple_Click(object sender, RoutedEventArgs e)
		{
			if (WindowVm.IsCorrectionMode)
				return;
			new RemoveMultipleCoveredIndividualsWindow
			{
				Owner = PreparerWindow.Instance
			}.ShowDialog(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);
			//note: we intentionally do not reset here
			EmployeeUiShared.ResetCoveredIndividuals(false);
		}

		
		//-----------------------------------------------------------------
		void EmployeeRowInsertMultiple_Click(object sender, RoutedEventArgs e)
		{
			AddMultipleEmployees();
		}
		
		
		//-----------------------------------------------------------------
		public void AddMultipleEmployees()
		{
			int count = 0;
			// The dialog returns false when cancelled. On OK it puts the number of employees to
			// add into count.
			if (!new AddMultipleEmployeesWindow
			{
				Owner = PreparerWindow.Instance
			}.ShowDialog(ref count))
			{
				return;
			}
			
			PreparerWindow.ViewModel.EmployeeViewModel firstAddedEmployee = null;
			for (int i = 0; i < count; i++)
			{
				// The first view model created is kept so the grid can scroll to the start of the
				// new block.
				var employee = addEmployee();
				if (i == 0)
				{
					firstAddedEmployee = employee;
				}
			}
			
			leftGrid.ScrollIntoView(firstAddedEmployee);
			// The entry tab is brought forward and the SSN box focused so the user can start
			// typing into the new record.
			tabControl.SelectedItem = employeeEntryTab;
			ssnTextbox.Focus(); //give the location cursor experience
		}

		
		//-----------------------------------------------------------------
		public void AddMultipleCoveredIndividuals()
		{
			int count = 0;
			if (!new AddMultipleCoveredIndividualsWindow
			{
				Owner = PreparerWindow.Instance
			}.ShowDialog(ref count))
			{
				return;
			}
			
			PreparerWindow.ViewModel.CoveredIndividualViewModel firstAddedCoveredIndividual = null;
			for (int i = 0; i < count; i++)
			{
				// The first new row is kept as the scroll target, as in AddMultipleEmployees.
				var convIndividual = addCoveredIndividual();
				if (i == 0)
				{
					firstAddedCoveredIndividual = convIndividual;
				}
			}
			
			coveredIndividualsGrid.ScrollIntoView(firstAddedCoveredIndividual);
			tabControl.SelectedItem = coveredIndividualsTab;
		}

		
		//-----------------------------------------------------------------
		void CoveredIndividualRowAddMultiple_Click(object sender, RoutedEventArgs e)
		{
			AddMultipleCoveredIndividuals();
		}
		
		
		//-----------------------------------------------------------------
		void setSelectedEmployee(PreparerWindow.ViewModel.EmployeeViewModel employeeVm)
		{
			// The earlier flag value is saved and put back rather than cleared, so a nested call
			// leaves an outer reset still flagged.
			var oldVal = m_isResettingSelectedEmployee;
			m_isResettingSelectedEmployee = true;
			leftGrid.SelectedItem = employeeVm;
			WindowVm.SelectedEmployee = employeeVm;
			// Covered individuals are reloaded for the new employee while the flag still holds off
			// revalidation.
			EmployeeUiShared.ResetCoveredIndividuals(false);
			m_isResettingSelectedEmployee = oldVal;
		}

		
		private void SelfInsuredCheckBox_Checked(object sender, RoutedEventArgs e)
		{
			if (m_isResettingSelectedEmployee)
				return;
			// Without change tracking, the special covered-individual handling for self-insured
			// employees is applied directly.
			if (!Entity.IsChangeTrackingEnabled)
				EmployeeUiShared.ApplySpecialCoveredIndividualBehavior(WindowVm.SelectedEmployee, true);

			validateSelectedEmployee();
		}

		private void SelfInsuredCheckBox_Unchecked(object sender, RoutedEventArgs e)
		{
			if (m_isResettingSelectedEmployee)
				return;
			// The warning is needed only when a live covered individual has an SSN other than the
			// employee's. SSNs are compared with dashes removed and null taken as empty, and
			// Deleted or Inserted rows are ignored.
			if (WindowVm.SelectedEmployee.Employee.CoveredIndividuals.Any(ci => (coveredIndividual(ci).Ssn ?? "").Replace("-", "") != (employee(WindowVm.SelectedEmployee.Employee).Ssn ?? "").Replace("-", "") && ci.AcdStatus != AcdStatus.Deleted && ci.AcdStatus != AcdStatus.Inserted))
			{
				var dialogResult = new CoveredIndividualRejectionAlertWindow3
				{
					Owner = PreparerWindow.Instance
				}.ShowDialog();
				//if not confirmed, revert
				if (dialogResult == true)
				{
					// On confirmation all covered individuals go, by the same Deleted-or-clear
					// rule used for the column toggle, and the counts, window flag and
					// covered-individual list are reset to match.
					if (Entity.IsChangeTrackingEnabled)
						foreach (var ci1 in WindowVm.SelectedEmployee.Employee.CoveredIndividuals)
							ci1.AcdStatus = AcdStatus.Deleted;
					else
						WindowVm.SelectedEmployee.Employee.CoveredIndividuals.Clear();
					WindowVm.SelectedEmployee.CoveredIndividualCount = 0;
					PreparerWindow.Instance.Vm.HasCoveredIndividuals = false;
					WindowVm.CoveredIndividuals.Clear();
					EmployeeUiShared.ResetCoveredIndividuals(false);
				}
				else
				{
					// Declining puts the self-insured flag back on the employee, which undoes the
					// uncheck.
					employee(WindowVm.SelectedEmployee.Employee).IsEmployerSponsoredSelfInsured = true;
				}
			}
			else
			{
				if (!Entity.IsChangeTrackingEnabled)
					EmployeeUiShared.ApplySpecialCoveredIndividualBehavior(WindowVm.SelectedEmployee, false);
			}

			// Validation runs on every path after the flag or the covered individuals change.
			validateSelectedEmployee();
		}

		
		//-----------------------------------------------------------------
		void handleEmployeeEntryDestinationStatesChecksChanged(object sender, CheckableListComboBox.ChecksChangedEventArgs e)
		{
			// Changes are taken only while the drop-down is open, so loading the control in code
			// does not write to the entity.
			if (WindowVm?.SelectedEmployee?.Entity == null || !clcbEmployeeEntry_DestinationStates.IsDropDownOpen)
				return;
            // The whole checked list is saved as a comma-separated string before the per-item
            // session edits are recorded.
            WindowVm.SelectedEmployee.Entity.Set("DestinationState", clcbEmployeeEntry_DestinationStates.GetSaveString(ListComboBoxItemData.SaveDataStyles.CommaSeparatedList));
            foreach (var checkIc in e.CheckItems)
			{
				// Each changed item becomes an add or a remove in the session edits, based on its
				// new check state, and DestinationState is revalidated after each one.
				if (checkIc.NewValue == true)
					SessionEdits.AddEmployeeDestinationState(WindowVm.SelectedEmployee.Entity, ((DestinationStateData)checkIc.CheckItem).DestinationStateCode);
				else
					SessionEdits.RemoveEmployeeDestinationState(WindowVm.SelectedEmployee.Entity, ((DestinationStateData)checkIc.CheckItem).DestinationStateCode);
				ValidationManager.Instance.ValidateSpecificEmployeeData("DestinationState", PreparerWindow.Instance.Vm.CompanyVm.Company, (AcaSupport.F1095C.Y2020.Employee)WindowVm.SelectedEmployee.Entity, true);
			}
		}

		
		//-----------------------------------------------------------------
		void ClcbEmployeeEntry_DestinationStates_ItemsSourceChanged(DependencyPropertyChangedEventArgs obj)
		{
			CheckableListComboBoxHelpers.UpdateClcbItemsIsEnabledBindings(clcbEmployeeEntry_DestinationStates);
		}

		
		//-----------------------------------------------------------------
		void ClcbEmployeeEntry_DestinationStates_DropDownOpened(object sender, EventArgs e)
		{
			// 9/4/2018 FB 2128 - Ensure that the CheckableListComboBoxItemData wrappers around the DestinationStateData items have
			//   their 'IsEnabled' properties setup. The CheckableListComboBoxItemData class isn't a dependency object, and so the
			//   bindings for the IsEnabled property don't seem to work reliably. The workaround is to explicitly update the
			//   IsEnabled property just before the control gets opened.
			CheckableListComboBoxHelpers.UpdateClcbItemsIsEnabledBindings(clcbEmployeeEntry_DestinationStates);

			// 9/4/2018 FB 2128 - For checkable list combo boxes using the 'WhenCheckChanged'
			//   setting for their RefreshListSelectionsTo property, we need to ensure that the ChecksChanged event is only
			//   hooked up when the drop down is open, to ensure we don't try to adjust underlying object properties that
			//   are bound to the control while the control is still being set up.
			clcbEmployeeEntry_DestinationStates.ChecksChanged -= handleEmployeeEntryDestinationStatesChecksChanged;
			// Removing before adding keeps a single subscription even if the drop-down opens twice
			// without closing.
			clcbEmployeeEntry_DestinationStates.ChecksChanged += handleEmployeeEntryDestinationStatesChecksChanged;
		}
		
		
		//-----------------------------------------------------------------
		void ClcbEmployeeEntry_DestinationStates_DropDownClosed(object sender, EventArgs e)
		{
			// Unsubscribing on close means programmatic reloads while closed never reach the
			// change handler.
			clcbEmployeeEntry_DestinationStates.ChecksChanged -= handleEmployeeEntryDestinationStatesChecksChanged;
		}


		//-----------------------------------------------------------------
		void updateEmployeeEntryDestinationStatesControl()
		{
			if (WindowVm?.SelectedEmployee?.Entity == null)
				return;
			// The combo box is reset, then filled from the employee's stored comma-separated
			// value.
			var destStatesCsv = (string) WindowVm.SelectedEmployee.Entity.Get("DestinationState");
			clcbEmployeeEntry_DestinationStates.ResetEntries();
			// 4/22/2019 FB 2755 - Fix up the is-enabled status of the list entries in the csv-based combo box
			clcbEmployeeEntry_DestinationStates.TryLoadFromSaveString(destStatesCsv, ListComboBoxItemData.SaveDataStyles.CommaSeparatedList, (ListManager.Instance.Lists["DestinationStates"] as IEnumerable<string>).ToDictionary(d => d, d => DecisionTreeToStateControlEnabledStatusHelpers.GetCanEnableStateControl(d)));
        }


		//-----------------------------------------------------------------
		void EmployeeEntryTab_Loaded(object sender, RoutedEventArgs e)
		{
			// 4/22/2019 FB 2755 - For performance, now fully load the CLCB control considering is-enabled status logic on tab load
			var selectedEmployee = WindowVm?.SelectedEmployee?.Entity;
			// The tab can load before an employee is selected. In that case the combo box is left
			// as it is.
			if (selectedEmployee == null)
				return;
			// Unlike updateEmployeeEntryDestinationStatesControl, this uses LoadFromSaveString
			// without resetting entries first.
			clcbEmployeeEntry_DestinationStates
				.LoadFromSaveString((string)selectedEmployee.Get("DestinationState"),
					ListComboBoxItemData.SaveDataStyles.CommaSeparatedList,
					(ListManager.Instance.Lists["DestinationStates"] as IEnumerable<string>)
					.ToDictionary(d => d, d => DecisionTreeToStateControlEnabledStatusHelpers.GetCanEnableStateControl(d)));
		}
	}// class

}// namespace
