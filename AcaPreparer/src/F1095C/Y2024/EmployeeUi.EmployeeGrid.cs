/*
 * Code-behind for the two employee grids, leftGrid and rightGrid, and the tab control around them.
 * It follows tab and cell selection, marks the property being edited and the highlighted
 * properties on each EmployeeViewModel, and keeps WindowVm.Employees and the company's Employees
 * list in the same order when sorting. It also offers column cut, copy, paste, find, replace, sort
 * and CSV import, plus row copy and cut. Column actions read the first column in
 * EmployeeGridColumnManager.Selector.SelectedColumns, map it to a property path with
 * RadGridViewUtility.GetColumnPath, and write through EmployeeUiShared.SetEmployeeProperty. The
 * flags m_isResettingSelectedEmployee and m_isResettingSelectionUnit stop handlers from reacting
 * to selection changes this code makes itself.
 */
using AcaPreparer;
using AcaPreparer.Y2024;
using AcaSupport;
using AcaSupport.F1095C.Y2024;
using Telerik.Windows.Controls.GridView;
using GridViewColumn = Telerik.Windows.Controls.GridViewColumn;
using static AcaPreparer.PreparerWindow;
using static AcaPreparer.PreparerWindow.ViewModel;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using Telerik.Windows.Controls;
using System.Text.RegularExpressions;
using System.IO;
using AcaSupport.Prototypes;

namespace AcaPreparer.F1095C.Y2024
{
	/// <summary>
	/// Interaction logic for EmployeeUi.xaml
	/// </summary>
	public partial class EmployeeUi : UserControl, IProcessStepUiNew, IEmployeeEditor
	{
		/// <summary>
		/// Gathers the property names of every column in both grids whose ColumnCategory equals
		/// columnCategory, then gives every employee exactly that set of highlighted properties.
		/// The cast chain reads category and path from eight column types.
		/// </summary>
		private void setHighlights(string columnCategory)
		{

			List<string> properties = new List<string>();

			#region columns

			Action<RadGridView> loop = (grid) =>
			{
				foreach (GridViewColumn col in grid.Columns)
				{
					string category = "";
					string propertyName = "";

					var dmb = col as MyGridViewCheckBoxColumn;
					if (dmb != null)
					{
						category = dmb.ColumnCategory;
						propertyName = dmb.DataMemberBinding.Path.Path;
					}
					else
					{
						var cb = col as MyGridViewCheckableListComboBoxColumn;
						if (cb != null)
						{
							category = cb.ColumnCategory;
							propertyName = cb.DataMemberBinding.Path.Path;
						}
						else
						{
							var ooo = col as MyGridViewComboBoxColumn;
							if (ooo != null)
							{
								category = ooo.ColumnCategory;
								propertyName = ooo.DataMemberBinding.Path.Path;
							}
							else
							{
								var b = col as MyGridViewDataColumn;
								if (b != null)
								{
									category = b.ColumnCategory;
									propertyName = b.DataMemberBinding.Path.Path;
								}
								else
								{
									var b2 = col as MyGridViewDataColumn2;
									if (b2 != null)
									{
										category = b2.ColumnCategory;
										propertyName = b2.DataMemberBinding.Path.Path;
									}
									else
									{
										var formattedSsnCol = col as SsnDataColumn;
										if (formattedSsnCol != null)
										{
											category = formattedSsnCol.ColumnCategory;
											propertyName = formattedSsnCol.DataMemberBinding.Path.Path;
										}
										else
										{
											var zipCodeCol = col as ZipCodeDataColumn;
											if (zipCodeCol != null)
											{
												category = zipCodeCol.ColumnCategory;
												propertyName = zipCodeCol.DataMemberBinding.Path.Path;
											}
											else
											{
												var empShareCol = col as EmpShareDataColumn;
												if (empShareCol != null)
												{
													category = empShareCol.ColumnCategory;
													propertyName = empShareCol.DataMemberBinding.Path.Path;
												}
											}
										}
									}
								}
							}
						}
					}


					if (category != columnCategory)
					{
						continue;
					}

					// Keeps only the segment after the last dot, e.g. "Entity.Ssn" gives "Ssn". A
					// path with no dot gives -1 here, and pos + 1 = 0 keeps the whole name.
					var pos = propertyName.LastIndexOf(".");
					properties.Add(propertyName.Substring(pos + 1));
				}
			};

			#endregion

			// Both grids feed one list, so the result covers the whole row split across the two
			// grids.
			loop(leftGrid);
			loop(rightGrid);

			foreach (var evm in WindowVm.Employees)
			{
				// Clearing first drops highlights left over from an earlier category.
				evm.HighlightedProperties.Clear();
				foreach (var pname in properties)
				{
					evm.HighlightedProperties.Add(pname);
				}
			}
		}

		/// <summary>
		/// Tab changes re-validate the selected employee and switch covered-individual editing on
		/// or off. The early returns skip events raised during the selected-employee reset and
		/// events whose items are not TabItems, such as SelectionChanged bubbling up from controls
		/// inside the tabs.
		/// </summary>
		private void TabControl_TabChanged(object sender, SelectionChangedEventArgs e)
		{
			if (m_isResettingSelectedEmployee)
			{
				return;
			}


			if (e.AddedItems.Count == 0 && e.RemovedItems.Count == 0)
			{
				return;
			}

			if (e.AddedItems.Count > 0 && !(e.AddedItems[0] is TabItem))
			{
				return;
			}

			if (e.RemovedItems.Count > 0 && !(e.RemovedItems[0] is TabItem))
			{
				return;
			}

			var tabControl = (TabControl)sender;

			validateSelectedEmployee();

			// Covered-individual editing is available only while the covered individuals tab is
			// the one selected.
			WindowVm.IsCoveredIndividualsEditingAvailable = (tabControl.SelectedItem == coveredIndividualsTab);

			EmployeeUiShared.ResetCoveredIndividuals(false);
		}

		private void AddEmployeeButton_Click(object sender, RoutedEventArgs e)
		{
			AddEmployee();
		}

		private void RemoveEmployeeButton_Click(object sender, RoutedEventArgs e)
		{
			RemoveSelectedEmployee();
		}

		private void AddCoveredIndividualButton_Click(object sender, RoutedEventArgs e)
		{
			AddCoveredIndividual();
		}

		private void RemoveSelectedCoveredIndividualButton_Click(object sender, RoutedEventArgs e)
		{
			RemoveSelectedCoveredIndividual();
		}

		/// <summary>
		/// The employee whose cells were removed is the old one and the employee whose cells were
		/// added is the new one. The old one is syncretized when selection leaves it, and then the
		/// new one becomes WindowVm.SelectedEmployee. The method returns early during column
		/// selection or either reset, because the changes it makes would raise this event again.
		/// </summary>
		private void employeeGrids_SelectedCellsChanged(object sender, GridViewSelectedCellsChangedEventArgs e)
		{
			if (EmployeeGridColumnManager.Selector.IsSelectingColumn)
			{
				return;
			}

			if (m_isResettingSelectionUnit)
			{
				return;
			}

			if (m_isResettingSelectedEmployee)
			{
				return;
			}

			// Any cell selection cancels a column selection, so the column edit menus are
			// re-evaluated at the end.
			EmployeeGridColumnManager.Selector.SelectedColumns.Clear();
			WindowVm.IsColumnSelected = false;

			EmployeeViewModel vmNew = null;
			EmployeeViewModel vmOld = null;

			if (e.RemovedCells.Count > 0 && e.RemovedCells[0] != null)
			{
				vmOld = (EmployeeViewModel)e.RemovedCells[0].Item;
			}

			if (e.AddedCells.Count > 0)
			{
				vmNew = (EmployeeViewModel)e.AddedCells[0].Item;
			}

			// The old employee is syncretized only if it is still in the list, the selection
			// really moved to another row, it was not already handled as the previous selection,
			// and its status is not UNT.
			if (vmOld != null && WindowVm.Employees.Contains(vmOld) && vmNew != vmOld && vmOld != m_previouslySelectedEmployee)
			{
				if (vmOld.Employee.AcdStatus != AcdStatus.UNT)
				{
					runEmployeeSyncretize(vmOld.Employee);
				}
			}

			m_previouslySelectedEmployee = vmOld;

			// Held true while selection mode and SelectedEmployee change, so the events those
			// changes raise return at once here and in TabControl_TabChanged.
			m_isResettingSelectedEmployee = true;

			// When either grid had to be switched back to single full-row selection,
			// SelectedEmployee is first set to null, so the next line always assigns it from null.
			if (!setToRowSelectionMode())
			{
				WindowVm.SelectedEmployee = null;
			}

			WindowVm.SelectedEmployee = vmNew;


			// set to null then back to 'this' because, when the data control reverts the
			// selected row to the initial selection, my DataContext is used and then
			// switching it back to null.
			employeeEntryTab.DataContext = null;
			employeeEntryTab.DataContext = this;

			m_isResettingSelectedEmployee = false;

			EmployeeUiShared.ResetCoveredIndividuals(false);

			EmployeeGridColumnManager.EvaluateEditMenus();
		}

		/// <summary>
		/// Returns true when both grids already use single full-row selection. Otherwise it
		/// switches the grid or grids that differ and returns false. The reset flag is held during
		/// each switch so the selection events it raises are ignored.
		/// </summary>
		private bool setToRowSelectionMode()
		{
			bool result = true;

			if (leftGrid.SelectionUnit != GridViewSelectionUnit.FullRow || leftGrid.SelectionMode != System.Windows.Controls.SelectionMode.Single)
			{
				m_isResettingSelectionUnit = true;
				leftGrid.SelectionUnit = GridViewSelectionUnit.FullRow;
				leftGrid.SelectionMode = System.Windows.Controls.SelectionMode.Single;
				m_isResettingSelectionUnit = false;
				result = false;
			}

			if (rightGrid.SelectionUnit != GridViewSelectionUnit.FullRow || rightGrid.SelectionMode != System.Windows.Controls.SelectionMode.Single)
			{
				m_isResettingSelectionUnit = true;
				rightGrid.SelectionUnit = GridViewSelectionUnit.FullRow;
				rightGrid.SelectionMode = System.Windows.Controls.SelectionMode.Single;
				m_isResettingSelectionUnit = false;
				result = false;
			}

			return result;
		}

		/// <summary>
		/// Entering edit mode restores row selection, records the edited property and drops any
		/// covered-individual column selection. Unlike the right grid, it also marks the left grid
		/// as editing until CellEditEnded.
		/// </summary>
		private void leftGrid_BeginningEdit(object sender, GridViewBeginningEditRoutedEventArgs e)
		{
			setToRowSelectionMode();

			setEditingProperty(e.Cell.DataColumn.DataMemberBinding.Path.Path);

			CoveredIndividualGridColumnManager.Selector.SelectedColumns.Clear();

			m_isLeftGridInEditMode = true;
		}

		/// <summary>
		/// At most one employee carries an EditingProperty: all are cleared first, then only the
		/// selected employee gets the last path segment. With no selected employee, all simply stay
		/// cleared.
		/// </summary>
		private void setEditingProperty(string propertyName)
		{
			clearEditingProperty();

			var pos = propertyName.LastIndexOf(".");
			propertyName = propertyName.Substring(pos + 1);

			if (WindowVm.SelectedEmployee != null)
			{
				WindowVm.SelectedEmployee.EditingProperty = propertyName;
			}
		}

		private void clearEditingProperty()
		{
			// Matches are copied to a list before they are changed.
			var list = (WindowVm.Employees.Where(evm => !string.IsNullOrEmpty(evm.EditingProperty))).ToList();
			list.ForEach(evm => evm.EditingProperty = "");
		}


		private void leftGrid_CellEditEnded(object sender, GridViewCellEditEndedEventArgs e)
		{
			clearEditingProperty();

			m_isLeftGridInEditMode = false;
		}

		private void rightGrid_BeginningEdit(object sender, GridViewBeginningEditRoutedEventArgs e)
		{
			setToRowSelectionMode();

			setEditingProperty(e.Cell.DataColumn.DataMemberBinding.Path.Path);

			CoveredIndividualGridColumnManager.Selector.SelectedColumns.Clear();
		}


		private void rightGrid_CellEditEnded(object sender, GridViewCellEditEndedEventArgs e)
		{
			clearEditingProperty();
		}


		/// <summary>
		/// Sorts all employees by one property and writes the new order back to both the view-model
		/// collection and the company model. Each call on the same property flips direction: first
		/// ascending, then descending, then ascending again. Directions are remembered per property
		/// in m_employeeSortDirections.
		/// </summary>
		private void sort(string propertyName, Dictionary<string, bool> sortDirections)
		{
			bool isAscending = true;
			if (m_employeeSortDirections.ContainsKey(propertyName))
			{
				isAscending = !m_employeeSortDirections[propertyName];
			}

			m_employeeSortDirections[propertyName] = isAscending;


			var list = WindowVm.Employees.ToList();

			// create our own sort here since the propertyName could be "CoveredIndividualCount" 
			// or "Entity.<property name>"
			list.Sort((x, y) =>
			{
				// The two count properties are compared as numbers. Descending order negates the
				// ascending result.
				if (propertyName == "CoveredIndividualCount")
				{
					if (isAscending)
					{
						return x.CoveredIndividualCount.CompareTo(y.CoveredIndividualCount);
					}
					else
					{
						return -x.CoveredIndividualCount.CompareTo(y.CoveredIndividualCount);
					}
				}
				else if (propertyName == "CoveredIndividualVisibleCount")
				{
					if (isAscending)
					{
						return x.CoveredIndividualVisibleCount.CompareTo(y.CoveredIndividualVisibleCount);
					}
					else
					{
						return -x.CoveredIndividualVisibleCount.CompareTo(y.CoveredIndividualVisibleCount);
					}
				}
				else
				{
					// Other properties are compared as strings in the current culture, so numbers
					// stored as text order by text, e.g. "10" before "9"; a null value sorts first.
					var xValue = x.Entity.Get<string>(propertyName, true);
					var yValue = y.Entity.Get<string>(propertyName, true);

					if (isAscending)
					{
						return String.Compare(xValue, yValue);
					}
					else
					{
						return -String.Compare(xValue, yValue);
					}
				}
			});

			// The observable collection is refilled in place rather than replaced, and the
			// company's Employees are rebuilt in the same order so the model matches the grid.
			WindowVm.Employees.Clear();
			foreach (var vm in list)
			{
				WindowVm.Employees.Add(vm);
			}

			var com = WindowVm.CompanyVm.Company;
			com.Employees.Clear();
			foreach (var vm in list)
			{
				com.Employees.Add(vm.Employee);
			}
		}

		private void EmployeeHeader_Click(object sender, MouseButtonEventArgs e)
		{
			EmployeeGridColumnManager.OnColumnHeaderClick((GridViewHeaderCell)((Label)sender).Parent);
		}

		private void EmployeeColumnCut_Click(object sender, RoutedEventArgs e)
		{
			employeeColumnCut();
		}
		/// <summary>
		/// Copies the selected column to the clipboard, then blanks that column for every row
		/// except UNT rows and re-validates each blanked employee. UNT rows are copied but keep
		/// their values.
		/// </summary>
		private void employeeColumnCut()
		{
			employeeColumnCopy();

			var path = RadGridViewUtility.GetColumnPath(EmployeeGridColumnManager.Selector.SelectedColumns[0]);
			var vms = ((RadGridView)EmployeeGridColumnManager.Selector.SelectedColumns[0].DataControl).Items.Cast<EmployeeViewModel>();

			foreach (var item in vms)
			{
				if (item.Entity.AcdStatus == AcdStatus.UNT)
				{
					continue;
				}

				EmployeeUiShared.SetEmployeeProperty(item, path, "");
				ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, item.Employee);
			}
		}

		/// <summary>
		/// Writes one clipboard line per grid row, in the grid's Items order. A null value becomes
		/// an empty line. Each line ends with a line break, so the text also ends with one.
		/// </summary>
		private void employeeColumnCopy()
		{
			var path = RadGridViewUtility.GetColumnPath(EmployeeGridColumnManager.Selector.SelectedColumns[0]);

			var grid = (RadGridView)EmployeeGridColumnManager.Selector.SelectedColumns[0].DataControl;

			StringBuilder sb = new StringBuilder();
			foreach (var item in grid.Items.Cast<EmployeeViewModel>())
			{
				sb.AppendLine((item.Entity.Get(path) ?? "").ToString());
			}

			Clipboard.SetDataObject(sb.ToString());
		}

		private void EmployeeColumnCopy_Click(object sender, RoutedEventArgs e)
		{
			employeeColumnCopy();
		}

		private void EmployeeColumnPaste_Click(object sender, RoutedEventArgs e)
		{
			employeeColumnPaste();
		}
		private void employeeColumnPaste()
		{
			var path = RadGridViewUtility.GetColumnPath(EmployeeGridColumnManager.Selector.SelectedColumns[0]);

			var grid = (RadGridView)EmployeeGridColumnManager.Selector.SelectedColumns[0].DataControl;

			// Carriage returns are dropped before splitting on line feeds. Text copied from three
			// rows, "a\r\nb\r\nc\r\n", gives ["a", "b", "c", ""], and the trailing empty entry
			// blanks the fourth row if there is one.
			var lines = Clipboard.GetText().Replace("\r", "").Split("\n".ToCharArray()).ToList();

			if (lines.Count == 0)
			{
				return;
			}

			// i moves forward for every row, so pasted lines line up with the grid rows as copy
			// writes them; UNT rows use up their line but keep their values.
			int i = 0;
			foreach (var item in grid.Items.Cast<EmployeeViewModel>())
			{
				if (item.Entity.AcdStatus == AcdStatus.UNT)
				{
					i++;
					continue;
				}

				// Rows beyond the last pasted line are cleared.
				if (i >= lines.Count)
				{
					// we need to clear all the rest.
					EmployeeUiShared.SetEmployeeProperty(item, path, "");
				}
				else
				{
					EmployeeUiShared.SetEmployeeProperty(item, path, lines[i++]);
				}
				// Each pasted row runs syncretize handlers before validation, so validation sees
				// the derived values.
				EntityDefManager.Instance.RunSyncretizeHandlers(item.Employee);
				ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, item.Employee);
			}
		}

		private void EmployeeColumnFind_Click(object sender, RoutedEventArgs e)
		{
			columnFind();
		}
		/// <summary>
		/// Only one find dialog is open at a time; m_findDialog is released when it closes. This
		/// opens the dialog with false; columnFindAndReplace opens the same dialog with true. Both
		/// get findText and replaceText as callbacks.
		/// </summary>
		private void columnFind()
		{
			if (m_findDialog != null)
			{
				return;
			}

			var dlg = new FindDialog();
			dlg.Owner = PreparerWindow.Instance;
			m_findDialog = dlg;
			dlg.Closed += (s, e2) => { m_findDialog = null; };
			dlg.Show(false, findText, replaceText);
		}

		/// <summary>
		/// Null texts become empty strings before matching.
		/// </summary>
		private void replaceText(string findText, string replaceText, bool matchCase, bool matchEntireCellContents, bool isReplaceAllSelected)
		{
			findText = findText ?? "";
			replaceText = replaceText ?? "";

			// Replace All acts on every employee but UNT rows in the first selected column. A single
			// replace acts only on the last match that findText found.
			if (isReplaceAllSelected)
			{
				if (EmployeeGridColumnManager.Selector.SelectedColumns.Count == 0)
				{
					return;
				}
				// Replace All also sets the search column, so a later single replace or find uses
				// this column.
				m_lastSearchColumn = EmployeeGridColumnManager.Selector.SelectedColumns[0];

				var path = RadGridViewUtility.GetColumnPath(m_lastSearchColumn);

				foreach (var evm in WindowVm.Employees)
				{
					if (evm.Entity.AcdStatus == AcdStatus.UNT)
					{
						continue;
					}
					var value = evm.Entity.Get<string>(path, true);

					EmployeeUiShared.SetEmployeeProperty(evm, path, executeReplace(value, findText, replaceText, matchCase, matchEntireCellContents));
				}
			}
			else
			{
				if (m_lastSearchColumn == null)
				{
					return;
				}

				if (m_lastFoundEntity == null)
				{
					return;
				}

				var path = RadGridViewUtility.GetColumnPath(m_lastSearchColumn);
				var value = m_lastFoundEntity.Get<string>(path, true);

				EmployeeUiShared.SetEmployeeProperty(EmployeeUiShared.GetEmployeeVm((AcaSupport.F1095C.Y2024.Employee)m_lastFoundEntity), path, executeReplace(value, findText, replaceText, matchCase, matchEntireCellContents));
			}
		}

		/// <summary>
		/// Gives the new cell value. In whole-cell mode the value is replaced only when it equals
		/// findText. Otherwise every occurrence is replaced. A null or empty value, or an empty
		/// findText (which String.Replace rejects), comes back unchanged.
		/// </summary>
		private string executeReplace(string value, string findText, string replaceText, bool matchCase, bool matchEntireCellContents)
		{
			if (matchEntireCellContents)
			{
				if (matchCase)
				{
					return (findText == value ? replaceText : value);
				}
				else
				{
					return String.Equals(findText, value, StringComparison.CurrentCultureIgnoreCase) ? replaceText : value;
				}
			}
			else
			{
				if (string.IsNullOrEmpty(value) || findText.Length == 0)
				{
					return value;
				}
				if (matchCase)
				{
					return value.Replace(findText, replaceText);
				}
				// Ignoring case needs Regex: the pattern is escaped and "$" is doubled, so both
				// texts are literal. Finding "ABC" in "Abc abc" with replacement "x$1" gives "x$1
				// x$1".
				return Regex.Replace(value, Regex.Escape(findText), replaceText.Replace("$", "$$"), RegexOptions.IgnoreCase);
			}
		}

		/// <summary>
		/// Finds the next employee after the last match whose value in the search column matches,
		/// wrapping to the top, then selects it and opens that cell for editing.
		/// </summary>
		private void findText(string findText, bool matchCase, bool matchEntireCellContents)
		{
			// Selecting a different column restarts the search from the top of that column.
			if (EmployeeGridColumnManager.Selector.SelectedColumns.Count != 0)
			{
				if (m_lastSearchColumn != EmployeeGridColumnManager.Selector.SelectedColumns[0])
				{
					m_lastFoundEntity = null;
				}
				m_lastSearchColumn = EmployeeGridColumnManager.Selector.SelectedColumns[0];
			}

			if (m_lastSearchColumn == null)
			{
				return;
			}

			// With 5 employees and the last match at index 3, the start is 4 and the order is [4,
			// 0, 1, 2, 3]. If the last match was at index 4, the start wraps to 0. With no
			// previous match, or one no longer in the list, IndexOf gives -1 and the search starts
			// at 0.
			int indexToStart = -1;

			var path = RadGridViewUtility.GetColumnPath(m_lastSearchColumn);
			if (m_lastFoundEntity != null)
			{
				var evmSelected = WindowVm.Employees.Where(vm => vm.Entity == m_lastFoundEntity).SingleOrDefault();
				indexToStart = WindowVm.Employees.IndexOf(evmSelected);
			}

			indexToStart++;
			if (indexToStart >= WindowVm.Employees.Count)
			{
				indexToStart = 0;
			}

			var list = Enumerable.Range(indexToStart, WindowVm.Employees.Count - indexToStart).ToList();
			if (indexToStart > 0)
			{
				list.AddRange(Enumerable.Range(0, indexToStart));
			}

			foreach (var idx in list)
			{
				var evm = WindowVm.Employees[idx];
				var value = evm.Entity.Get<string>(path, true);

				if (getIsSearchMatch(value, findText, matchCase, matchEntireCellContents))
				{
					// The match is stored so the next find starts after it and a single replace
					// acts on it.
					m_lastFoundEntity = evm.Entity;
					setSelectedEmployee(evm);
					var grid = (RadGridView)m_lastSearchColumn.DataControl;
					grid.CurrentCellInfo = new GridViewCellInfo(evm, m_lastSearchColumn);
					grid.BeginEdit();
					break;
				}
			}
		}

		/// <summary>
		/// In whole-cell mode the whole value must equal the text. Otherwise the text must appear
		/// inside the value, and a null value never matches. Ignoring case uses
		/// CurrentCultureIgnoreCase for whole cells but lower-casing both sides for partial
		/// matches.
		/// </summary>
		private bool getIsSearchMatch(string value, string text, bool matchCase, bool matchEntireCellContents)
		{
			if (matchEntireCellContents)
			{
				if (matchCase)
				{
					return (text == value);
				}
				else
				{
					return string.Equals(text, value, StringComparison.CurrentCultureIgnoreCase);
				}
			}
			else
			{
				if (value == null)
				{
					return false;
				}
				if (matchCase)
				{
					return value.Contains(text);

				}

				return value.ToLower().Contains(text.ToLower());
			}
		}

		private void EmployeeColumnSort_Click(object sender, RoutedEventArgs e)
		{
			employeeColumnSort();
		}
		private void employeeColumnSort()
		{
			var path = RadGridViewUtility.GetColumnPath(EmployeeGridColumnManager.Selector.SelectedColumns[0]);

			sort(path, m_employeeSortDirections);
		}

		private void EmployeeColumnImportCsvFile_Click(object sender, RoutedEventArgs e)
		{
			columnImportCsvFile();
		}
		/// <summary>
		/// Imports values for the selected column from a comma-separated file. Field 0 is an SSN
		/// and field 1 is the value, and lines with fewer than two fields are skipped. Everything
		/// is checked before anything is written, so a cancelled error dialog or an exception
		/// leaves all employees unchanged.
		/// </summary>
		private void columnImportCsvFile()
		{
			var dlg = new Microsoft.Win32.OpenFileDialog();
			dlg.Filter = "All Files|*.*";
			dlg.Title = "Select Import File";
			var result = dlg.ShowDialog(PreparerWindow.Instance);
			if (result == null || !result.Value)
			{
				return;
			}
			try
			{

				var lines = File.ReadAllLines(dlg.FileName);
				var path = RadGridViewUtility.GetColumnPath(EmployeeGridColumnManager.Selector.SelectedColumns[0]);

				// temporarily store the results and errors to see if any exist.
				var pvm = new Dictionary<EmployeeViewModel, string>();
				var errors = new Dictionary<string, string>();


				// Unmatched lines before the first matched SSN are skipped, so a heading line such
				// as "SSN,Value" is ignored. After the first match, every unmatched SSN is listed
				// as an error.
				bool isFirst = true;
				// build up good values and bad values
				foreach (var line in lines)
				{
					var lineValues = line.Split(",".ToCharArray());

					if (lineValues.Length < 2)
					{
						continue;
					}

					var ssn = lineValues[0].Replace("-", "");

					// SSNs are compared with dashes removed on both sides. SingleOrDefault throws
					// when two employees share an SSN, and the catch below then ends the import
					// with no change and shows the error.
					var evm = WindowVm.Employees.Where(vm => AsEmployee(vm.Employee).Ssn != null && AsEmployee(vm.Employee).Ssn.Replace("-", "") == ssn).SingleOrDefault();

					if (evm == null)
					{
						if (isFirst)
						{
							continue;
						}

						errors[ssn] = lineValues[1];
					}
					else
					{
						// If the file lists one employee twice, the later line's value wins; the
						// same holds for repeated SSNs among the errors.
						pvm[evm] = (string)AcaSupport.ValueCoercion.Coerce(lineValues[1], typeof(string));
						isFirst = false;
					}
				}

				if (errors.Count > 0)
				{
					var dlg2 = new ImportCsvFileErrorsWindow();
					dlg2.Owner = PreparerWindow.Instance;
					var result2 = dlg2.ShowDialog(errors);
					// The user can view the unmatched lines and either cancel the whole import or
					// go on with the matched ones.
					if (!result2)
					{
						return;
					}
				}

				// now do the real work.
				foreach (var kv in pvm)
				{
					EmployeeUiShared.SetEmployeeProperty(kv.Key, path, kv.Value);
					EntityDefManager.Instance.RunSyncretizeHandlers(kv.Key.Employee);
					ValidationManager.Instance.ValidateEmployeeData(WindowVm.CompanyVm.Company, kv.Key.Employee);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "Import File", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		#region column shortcut menu
		/// <summary>
		/// The header menu opens only when the sender is a Label and the column manager accepts the
		/// header. Otherwise the event is marked handled, which stops the menu from opening.
		/// </summary>
		private void EmployeeColumnContextMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			var lblHeader = sender as Label;
			if (lblHeader == null)
			{
				e.Handled = true;
				return;
			}
			if (!EmployeeGridColumnManager.OnContextMenuOpening((GridViewHeaderCell)lblHeader.Parent, lblHeader.ContextMenu, lblHeader.Content.ToString()))
			{
				e.Handled = true;
			}
		}

		private void EmployeeColumnFindAndReplace_Click(object sender, RoutedEventArgs e)
		{
			columnFindAndReplace();
		}
		private void columnFindAndReplace()
		{
			if (m_findDialog != null)
			{
				return;
			}

			var dlg = new FindDialog();
			dlg.Owner = PreparerWindow.Instance;
			m_findDialog = dlg;
			dlg.Closed += (s, e2) => { m_findDialog = null; };
			dlg.Show(true, findText, replaceText);
		}
		#endregion

		/// <summary>
		/// Ctrl+C, Ctrl+V and Ctrl+X act only when a grid cell has focus or a column is selected in
		/// either the employee grid or the covered-individual grid. Other keys do nothing.
		/// </summary>
		public void HandleControlKey(Key key)
		{
			if (Keyboard.FocusedElement.GetType() != typeof(GridViewCell) &&
				EmployeeGridColumnManager.Selector.SelectedColumns.Count == 0 && CoveredIndividualGridColumnManager.Selector.SelectedColumns.Count == 0)
			{
				return;
			}


			switch (key)
			{
				case Key.C:
					Copy();
					break;
				case Key.V:
					Paste();
					break;
				case Key.X:
					Cut();
					break;
			}
		}

		private void EmployeeRowCut_Click(object sender, RoutedEventArgs e)
		{
			employeeRowCut();
		}
		/// <summary>
		/// Copies the selected employee row, then clears its covered individuals and data. Rows
		/// with UNT status are neither copied nor cleared.
		/// </summary>
		private void employeeRowCut()
		{
			var employee = AsEmployee(((EmployeeViewModel)leftGrid.SelectedItem).Employee);
			if (employee == null)
			{
				return;
			}

			if (employee.AcdStatus == AcdStatus.UNT)
			{
				return;
			}

			employeeRowCopy();

			employee.CoveredIndividuals.Clear();

			employee.ClearData();
		}

		private void EmployeeRowCopy_Click(object sender, RoutedEventArgs e)
		{
			employeeRowCopy();
		}

		/// <summary>
		/// Builds one tab-separated line: the left grid's columns except its first, then every
		/// right-grid column. Each value, with null as empty, is followed by a tab, so the text
		/// ends with a tab and has no line break.
		/// </summary>
		private void employeeRowCopy()
		{
			var employee = ((EmployeeViewModel)leftGrid.SelectedItem).Entity;

			if (employee == null)
			{
				return;
			}

			var sb = new StringBuilder();

			bool isFirst = false;
			foreach (var col in leftGrid.Columns)
			{
				if (!isFirst)
				{
					isFirst = true;
					continue;
				}

				var path = RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)col);
				var o = employee.Get(path);

				if (o == null)
				{
					o = "";
				}

				sb.Append(o);
				sb.Append("\t");
			}

			foreach (var col in rightGrid.Columns)
			{
				var path = RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)col);
				var o = employee.Get(path);

				if (o == null)
				{
					o = "";
				}

				sb.Append(o);
				sb.Append("\t");
			}

			Clipboard.SetDataObject(sb.ToString());
		}

		private void EmployeeRowPaste_Click(object sender, RoutedEventArgs e)
		{
			employeeRowPaste();
		}
	}
}
