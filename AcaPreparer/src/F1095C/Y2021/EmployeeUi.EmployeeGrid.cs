/*
 * Drives the employee grids of the editor: a left and a right RadGridView show the same employee
 * rows, and cell selection and editing in either one set the view model's selected employee and
 * editing property. When the user moves to another row, the employee they leave goes through a
 * sync step. Column header commands (cut, copy, paste, find, replace, sort, CSV import) act on the
 * first column in EmployeeGridColumnManager.Selector. They read values with the entity's Get and
 * write them with EmployeeUiShared.SetEmployeeProperty, using a column path, and most edits are
 * then validated. Row header commands copy or clear a whole employee row as tab-separated text.
 * The flags m_isResettingSelectedEmployee and m_isResettingSelectionUnit are raised around
 * programmatic changes so the handlers ignore the events those changes raise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using AcaSupport;
using AcaSupport.F1095C.Y2021;
using AcaSupport.Prototypes;

using AcaDoc = AcaSupport.AcaDoc;
using Employee = AcaSupport.F1095C.Y2021.Employee;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using System.Windows.Threading;
using System.IO;
using Microsoft.Win32;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Markup;

using AcaPreparer.Y2021;

namespace AcaPreparer.F1095C.Y2021
{
  using EmployeeViewModel = PreparerWindow.ViewModel.EmployeeViewModel;

  public partial class EmployeeUi : UserControl, IProcessStepUiNew, IEmployeeEditor
  {
    /// <summary>
    /// Collects the last path segment of each column in both grids whose ColumnCategory equals the
    /// argument, then makes that list the HighlightedProperties of every employee view model.
    /// </summary>
    private void setHighlights(string columnCategory)
    {
      var properties = new List<string>();

      Action<RadGridView> setProcessStep = grid =>
      {
        foreach (var column in grid.Columns)
        {
          // Columns of a type not tested below keep these initial values.
          var cat = "";
          var path = "";
          // Each custom column type exposes ColumnCategory and DataMemberBinding separately, so
          // the test and cast repeat per type; the first matching branch wins, which matters only
          // if one of these types derives from another.
          if (column is MyGridViewCheckBoxColumn)
          {
            var evmColumn = (MyGridViewCheckBoxColumn)column;
            cat = evmColumn.ColumnCategory;
            path = evmColumn.DataMemberBinding.Path.Path;
          }
          else if (column is MyGridViewCheckableListComboBoxColumn)
          {
            var evmColumn = (MyGridViewCheckableListComboBoxColumn)column;
            cat = evmColumn.ColumnCategory;
            path = evmColumn.DataMemberBinding.Path.Path;
          }
          else if (column is MyGridViewComboBoxColumn)
          {
            var evmColumn = (MyGridViewComboBoxColumn)column;
            cat = evmColumn.ColumnCategory;
            path = evmColumn.DataMemberBinding.Path.Path;
          }
          else if (column is MyGridViewDataColumn)
          {
            var evmColumn = (MyGridViewDataColumn)column;
            cat = evmColumn.ColumnCategory;
            path = evmColumn.DataMemberBinding.Path.Path;
          }
          else if (column is MyGridViewDataColumn2)
          {
            var evmColumn = (MyGridViewDataColumn2)column;
            cat = evmColumn.ColumnCategory;
            path = evmColumn.DataMemberBinding.Path.Path;
          }
          else if (column is SsnDataColumn)
          {
            var evmColumn = (SsnDataColumn)column;
            cat = evmColumn.ColumnCategory;
            path = evmColumn.DataMemberBinding.Path.Path;
          }
          else if (column is ZipCodeDataColumn)
          {
            var evmColumn = (ZipCodeDataColumn)column;
            cat = evmColumn.ColumnCategory;
            path = evmColumn.DataMemberBinding.Path.Path;
          }
          else if (column is EmpShareDataColumn)
          {
            var evmColumn = (EmpShareDataColumn)column;
            cat = evmColumn.ColumnCategory;
            path = evmColumn.DataMemberBinding.Path.Path;
          }

          if (cat != columnCategory) continue;

          // For a path such as "Employee.FirstName", LastIndexOf returns 8 and Substring(9) gives
          // "FirstName"; with no dot the index is -1 and the whole path is kept.
          var index = path.LastIndexOf(".");
          properties.Add(path.Substring(index + 1));
        }
      };

      setProcessStep(leftGrid);
      setProcessStep(rightGrid);

      // Each list is cleared first so highlights from an earlier category don't remain; a property
      // name appears twice if columns in both grids share the same last segment.
      foreach (var vm in WindowVm.Employees)
      {
        vm.HighlightedProperties.Clear();
        foreach (var item in properties)
        {
          vm.HighlightedProperties.Add(item);
        }
      }
    }

    /// <summary>
    /// SelectionChanged is a routed event that also bubbles up from nested selectors inside the
    /// tabs, so only events whose added or removed item is a TabItem are handled.
    /// </summary>
    private void TabControl_TabChanged(object sender, SelectionChangedEventArgs e)
    {
      // Ignored while the selected employee is being reset by employeeGrids_SelectedCellsChanged.
      if (m_isResettingSelectedEmployee) return;
      if (e.AddedItems.Count == 0 && e.RemovedItems.Count == 0) return;
      if (e.AddedItems.Count > 0 && !(e.AddedItems[0] is TabItem)) return;
      if (e.RemovedItems.Count > 0 && !(e.RemovedItems[0] is TabItem)) return;

      var tabControl = (TabControl)sender;
      // The selected employee is validated before the new tab takes effect, and covered individual
      // editing is enabled only while the covered individuals tab is the one selected.
      validateSelectedEmployee();
      WindowVm.IsCoveredIndividualsEditingAvailable = tabControl.SelectedItem == coveredIndividualsTab;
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
    /// Triggers when a person selects a cell (or more than one cell).
    /// </summary>
    private void employeeGrids_SelectedCellsChanged(object sender, GridViewSelectedCellsChangedEventArgs e)
    {
      // Cell selection changes raised while a column is being selected belong to that column
      // selection and must not clear it.
      if (EmployeeGridColumnManager.Selector.IsSelectingColumn) return;

      if (m_isResettingSelectionUnit) return;
      if (m_isResettingSelectedEmployee) return;

      // Picking a cell ends any column selection, so the column menus are re-evaluated at the end
      // of this handler.
      EmployeeGridColumnManager.Selector.SelectedColumns.Clear();
      WindowVm.IsColumnSelected = false;

      EmployeeViewModel newlySelectedEmployee = null;
      EmployeeViewModel previouslySelectedEmployee = null;

      if (e.RemovedCells.Count > 0 && e.RemovedCells[0] != null)
      {
        // Only the first removed and first added cell is read; both grids run in single selection
        // mode, so one row is involved.
        previouslySelectedEmployee = (EmployeeViewModel)e.RemovedCells[0].Item;
      }
      // When the user clicks on a row, keep track of what row is now selected.
      if (e.AddedCells.Count > 0)
      {
        newlySelectedEmployee = (EmployeeViewModel)e.AddedCells[0].Item;
      }

      // If the user selects another employee, we should do a sync up.
      if (previouslySelectedEmployee != null &&
        WindowVm.Employees.Contains(previouslySelectedEmployee))
      {
        // Last Minute Bug: If the employee didn't even get selected. Don't need to evaluate.
        if (newlySelectedEmployee != previouslySelectedEmployee
          && previouslySelectedEmployee != m_previouslySelectedEmployee
          && previouslySelectedEmployee.Employee.AcdStatus != AcdStatus.MarkedForDeletion)
        {
          // The employee being left is synced only when the user moved to a different row, it
          // wasn't already handled as the previous employee in the last event, and it isn't marked
          // for deletion; the Contains check skips employees already removed from the list.
          runEmployeeSyncretize(previouslySelectedEmployee.Employee);
        }
      }

      // Remembered so the next selection event doesn't sync the same employee a second time.
      m_previouslySelectedEmployee = previouslySelectedEmployee;

      // Raised so the selection and tab changes made below don't re-enter this handler or
      // TabControl_TabChanged.
      m_isResettingSelectedEmployee = true;
      // setToRowSelectionMode returns false when it had to change either grid, so isUnitChanged is
      // true exactly when a grid was switched.
      bool isUnitChanged = !setToRowSelectionMode();

      if (isUnitChanged)
      {
        // setToRowSelectionMode() changes the selection information,
        // but doesn't completely clear the selection information. This
        // line forces it to be cleared.
        WindowVm.SelectedEmployee = null;
      }

      WindowVm.SelectedEmployee = newlySelectedEmployee;
      // Setting DataContext to null and back forces every binding on the entry tab to read the
      // newly selected employee.
      employeeEntryTab.DataContext = null;
      employeeEntryTab.DataContext = this;

      m_isResettingSelectedEmployee = false;

      EmployeeUiShared.ResetCoveredIndividuals(false);

      EmployeeGridColumnManager.EvaluateEditMenus();
    }

    /// <summary>
    /// Puts both grids into Mixed unit and Single mode, returning true when both were already set
    /// that way and false when either one had to change.
    /// </summary>
    private bool setToRowSelectionMode()
    {
      bool setChanged = true;
      if (leftGrid.SelectionUnit != GridViewSelectionUnit.Mixed ||
        leftGrid.SelectionMode != SelectionMode.Single)
      {
        // We need to do this for each grid. Physically, they have two different
        // controls; however, the left and right grids hold data for the same
        // employee.
        //
        // If we didn't do this, there would be a lag in the application that
        // would make it seem un-responsive.
        m_isResettingSelectionUnit = true;
        // The flag raised just above makes employeeGrids_SelectedCellsChanged ignore the selection
        // events these two property changes raise.
        leftGrid.SelectionUnit = GridViewSelectionUnit.Mixed;
        leftGrid.SelectionMode = SelectionMode.Single;
        m_isResettingSelectionUnit = false;
        setChanged = false;
      }

      if (rightGrid.SelectionUnit != GridViewSelectionUnit.Mixed ||
        rightGrid.SelectionMode != SelectionMode.Single)
      {
        // We need to do this for each grid. Physically, they have two different
        // controls; however, the left and right grids hold data for the same
        // employee.
        //
        // If we didn't do this, there would be a lag in the application that
        // would make it seem un-responsive.
        m_isResettingSelectionUnit = true;
        // Same guard as for the left grid; each grid is a separate control, so each needs its own
        // switch.
        rightGrid.SelectionUnit = GridViewSelectionUnit.Mixed;
        rightGrid.SelectionMode = SelectionMode.Single;
        m_isResettingSelectionUnit = false;
        setChanged = false;
      }
      return setChanged;
    }

    /// <summary>
    /// Starting an edit returns the grid to row selection, marks the edited property on the
    /// selected employee and drops any covered individual column selection.
    /// </summary>
    private void leftGrid_BeginningEdit(object sender, GridViewBeginningEditRoutedEventArgs e)
    {
      setToRowSelectionMode();

      // The full binding path is reduced to its last segment by setEditingProperty.
      setEditingProperty(e.Cell.DataColumn.DataMemberBinding.Path.Path);

      CoveredIndividualGridColumnManager.Selector.SelectedColumns.Clear();

      // Stays true until leftGrid_CellEditEnded; the right grid keeps no such flag.
      m_isLeftGridInEditMode = true;
    }

    /// <summary>
    /// Clears the property on every employee first, so at most one employee, the selected one,
    /// carries a non-empty EditingProperty afterwards.
    /// </summary>
    private void setEditingProperty(string propertyName)
    {
      clearEditingProperty();

      // For "Employee.Ssn" the index is 8 and the result is "Ssn"; a path without a dot is kept
      // whole.
      var index = propertyName.LastIndexOf(".");
      propertyName = propertyName.Substring(index + 1);
      if (WindowVm.SelectedEmployee != null)
        WindowVm.SelectedEmployee.EditingProperty = propertyName;
    }

    /// <summary>
    /// The matches are copied with ToList before changing them, because ForEach is defined on List
    /// and not on the lazy Where result.
    /// </summary>
    private void clearEditingProperty()
    {
      // Clear EditingProperty of all employees. We don't care about
      // what other employees' EditingProperty values are.
      WindowVm.Employees.Where((evm) => !string.IsNullOrEmpty(evm.EditingProperty))
                        .ToList()
                        .ForEach((evm) => evm.EditingProperty = "");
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
    /// Toggles direction per property: the first sort on a name is ascending, and each later call
    /// on it flips the stored value, so a second click on "LastName" sorts descending.
    /// </summary>
    private void sort(string propertyName, Dictionary<string, bool> sortDirections)
    {
      var isAscending = true;
      if (m_employeeSortDirections.ContainsKey(propertyName))
        isAscending = !m_employeeSortDirections[propertyName];
      m_employeeSortDirections[propertyName] = isAscending;
      // The list is sorted as a copy and then written back; List.Sort isn't stable, so rows with
      // equal values may change their relative order.
      var evms = WindowVm.Employees.ToList();
      evms.Sort((x, y) =>
      {
        // The count columns compare as numbers. Every other column compares as a string from
        // Entity.Get, so "10" sorts before "9"; string.Compare orders a null value first.
        if (propertyName == "CoveredIndividualCount")
        {
          return isAscending
            ? x.CoveredIndividualCount.CompareTo(y.CoveredIndividualCount)
            : (-x.CoveredIndividualCount.CompareTo(y.CoveredIndividualCount));
        }
        if (propertyName == "CoveredIndividualVisibleCount")
        {
          return isAscending
            ? x.CoveredIndividualVisibleCount.CompareTo(y.CoveredIndividualVisibleCount)
            : (-x.CoveredIndividualVisibleCount.CompareTo(y.CoveredIndividualVisibleCount));
        }
        var xValue = x.Entity.Get<string>(propertyName, true);
        var yValue = y.Entity.Get<string>(propertyName, true);

        return isAscending ? string.Compare(xValue, yValue) : (-string.Compare(xValue, yValue));
      });

      // Clearing and re-adding the items makes the bound grids show the new order.
      WindowVm.Employees.Clear();
      foreach (var item in evms) WindowVm.Employees.Add(item);

      // The company's Employees list is rebuilt in the same order so it matches the grids.
      var company = WindowVm.CompanyVm.Company;
      company.Employees.Clear();
      foreach (var item in evms)
        company.Employees.Add(item.Employee);
    }




    #region Column Headers

    /// <summary>
    /// The header label's Parent is its GridViewHeaderCell; the cast throws if the label sits
    /// anywhere else.
    /// </summary>
    private void EmployeeHeader_Click(object sender, MouseButtonEventArgs e)
    {
      var label = (Label)sender;
      EmployeeGridColumnManager.OnColumnHeaderClick((GridViewHeaderCell)label.Parent);
    }

    private void EmployeeColumnCut_Click(object sender, RoutedEventArgs e)
    {
      employeeColumnCut();
    }

    /// <summary>
    /// Copies the selected column to the clipboard first, then blanks that column on each row not
    /// marked for deletion and validates the row.
    /// </summary>
    private void employeeColumnCut()
    {
      employeeColumnCopy();

      // Retain column so that we don't delete info from a column that was changed.
      var columnPath = RadGridViewUtility.GetColumnPath(EmployeeGridColumnManager.Selector.SelectedColumns[0]);

      // Rows come from the grid's Items, in the order the grid shows them.
      var radGrid = (RadGridView)EmployeeGridColumnManager.Selector.SelectedColumns[0].DataControl;
      foreach (EmployeeViewModel evm in radGrid.Items)
      {
        if (evm.Entity.AcdStatus == AcdStatus.MarkedForDeletion)
          continue; // No point in making inconsequential changes to MarkedForDeletion employee.

        EmployeeUiShared.SetEmployeeProperty(evm, columnPath, "");

        ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, evm.Employee);
      }
    }

    /// <summary>
    /// Writes one line per row not marked for deletion, with null written as an empty line, in the
    /// grid's item order.
    /// </summary>
    private void employeeColumnCopy()
    {
      var column = EmployeeGridColumnManager.Selector.SelectedColumns[0];
      var columnPath = RadGridViewUtility.GetColumnPath(column);
      var radGrid = (RadGridView)column.DataControl;

      var sb = new StringBuilder();
      foreach (EmployeeViewModel evm in radGrid.Items)
      {
        // Rows marked for deletion are skipped, as in cut and paste, so a column copied and then
        // pasted back lines up with the same rows.
        if (evm.Entity.AcdStatus == AcdStatus.MarkedForDeletion)
          continue;
        // AppendLine leaves a trailing newline, so pasting splits the text into one more piece
        // than there were rows; the extra empty piece is used only if the grid gains rows.
        sb.AppendLine((evm.Entity.Get(columnPath) ?? "").ToString());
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

    /// <summary>
    /// Pastes clipboard lines into the selected column in grid order: "a\r\nb" becomes ["a","b"]
    /// after removing "\r" and splitting, so the first two live rows get "a" and "b" and any
    /// further rows get "".
    /// </summary>
    private void employeeColumnPaste()
    {
      var column = EmployeeGridColumnManager.Selector.SelectedColumns[0];
      var columnPath = RadGridViewUtility.GetColumnPath(column);
      var radGrid = (RadGridView)column.DataControl;
      var clipboardStrings = Clipboard.GetText().Replace("\r", "").Split("\n".ToCharArray()).ToList();
      if (clipboardStrings.Count == 0) return;

      // The index advances only for rows not marked for deletion, so deleted rows use up no
      // clipboard lines.
      var index = 0;
      foreach (EmployeeViewModel evm in radGrid.Items)
      {
        if (evm.Entity.AcdStatus == AcdStatus.MarkedForDeletion)
          continue; // No point in making inconsequential changes to MarkedForDeletion employee.

        if (index >= clipboardStrings.Count)
        {
          EmployeeUiShared.SetEmployeeProperty(evm, columnPath, "");
        }
        else
        {
          EmployeeUiShared.SetEmployeeProperty(evm, columnPath, clipboardStrings[index++]);
        }
        // Each pasted row is synced and then validated.
        EntityDefManager.Instance.RunSyncretizeHandlers(evm.Employee);

        ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, evm.Employee);
      }
    }

    private void EmployeeColumnFind_Click(object sender, RoutedEventArgs e)
    {
      columnFind();
    }

    /// <summary>
    /// Opens the find dialog without a replace step, passing findText and replaceText as the
    /// callbacks it calls.
    /// </summary>
    private void columnFind()
    {
      if (m_findDialog != null)
      {
        // There can only be one.
        return;
      }
      var dlg = new FindDialog();
      dlg.Owner = PreparerWindow.Instance;
      dlg.Closed += (s, e2) =>
      {
        dlg = null;
      };
      // The first argument is the only difference from columnFindAndReplace.
      dlg.Show(false, findText, replaceText);
    }

    /// <summary>
    /// Replace-all rewrites the selected column on every employee not marked for deletion, setting
    /// the value even when nothing changed; otherwise only the cell last found by findText is
    /// rewritten. Null find or replace text is treated as "".
    /// </summary>
    private void replaceText(string findText, string replaceText, bool matchCase, bool matchEntireCellContents, bool isReplaceAllSelected)
    {
      findText = findText ?? "";
      replaceText = replaceText ?? "";

      if (isReplaceAllSelected)
      {
        if (EmployeeGridColumnManager.Selector.SelectedColumns.Count == 0)
        {
          return;
        }

        // Stored so a later single replace or find continues in this column.
        m_lastSearchColumn = EmployeeGridColumnManager.Selector.SelectedColumns[0];

        // Run through all the rows not marked for deletion in search of value.
        var columnPath = RadGridViewUtility.GetColumnPath(m_lastSearchColumn);
        foreach (EmployeeViewModel evm in WindowVm.Employees)
        {
          if (evm.Entity.AcdStatus == AcdStatus.MarkedForDeletion)
            continue;
          var value = evm.Entity.Get<string>(columnPath, true);
          var replacedValue = executeReplace(value, findText, replaceText, matchCase, matchEntireCellContents);

          EmployeeUiShared.SetEmployeeProperty(evm, columnPath, replacedValue);
        }
      }
      else
      {
        if (m_lastSearchColumn == null) return;
        if (m_lastFoundEntity == null) return;

        var columnPath = RadGridViewUtility.GetColumnPath(m_lastSearchColumn);
        var value = m_lastFoundEntity.Get<string>(columnPath, true);
        var replacedValue = executeReplace(value, findText, replaceText, matchCase, matchEntireCellContents);

        // The found entity is mapped back to its view model because SetEmployeeProperty takes the
        // view model.
        EmployeeUiShared.SetEmployeeProperty(EmployeeUiShared.GetEmployeeVm((Employee)m_lastFoundEntity), columnPath, replacedValue);
      }
    }

    /// <summary>
    /// In whole-cell mode the full value is swapped only on an exact or case-insensitive match, so
    /// a null value never matches "". Otherwise every occurrence is replaced, skipping a null value
    /// or empty search text, since string.Replace throws on an empty old value.
    /// </summary>
    private string executeReplace(string value, string findText, string replaceText, bool matchCase, bool matchEntireCellContents)
    {
      if (matchEntireCellContents)
      {
        if (matchCase)
        {
          if (findText == value) value = replaceText;
        }
        else
        {
          if (string.Equals(findText, value, StringComparison.CurrentCultureIgnoreCase))
            value = replaceText;
        }
      }
      else if (value != null && findText.Length > 0)
      {
        if (matchCase)
        {
          value = value.Replace(findText, replaceText);
        }
        else
        {
          // Regex.Escape makes the search text literal, and "$" is doubled because it starts
          // substitutions in a replacement, so a replace text of "$1" is inserted as "$1" and not
          // as a group.
          value = Regex.Replace(value, Regex.Escape(findText), replaceText.Replace("$", "$$"), RegexOptions.IgnoreCase);
        }
      }

      return value;
    }

    /// <summary>
    /// Finds the next matching cell after the last one found, wrapping around. With 5 employees and
    /// the last match at index 3, the order is 4, 0, 1, 2, 3; with no earlier match or a match at
    /// index 4 it is 0 to 4. The first match becomes current and opens for editing.
    /// </summary>
    private void findText(string findText, bool matchCase, bool matchEntireCellContents)
    {
      // Selecting a different column restarts the search from the top of that column.
      if (EmployeeGridColumnManager.Selector.SelectedColumns.Count != 0)
      {
        // Might as well start over if the user selects a new column.
        if (m_lastSearchColumn != EmployeeGridColumnManager.Selector.SelectedColumns[0])
          m_lastFoundEntity = null;
        m_lastSearchColumn = EmployeeGridColumnManager.Selector.SelectedColumns[0];
      }
      if (m_lastSearchColumn == null) return;

      int startIndex = -1;
      var columnPath = RadGridViewUtility.GetColumnPath(m_lastSearchColumn);

      if (m_lastFoundEntity != null)
      {
        // Essentially allow for continuing the query until the last searched cell is found.
        var searchedEvm = WindowVm.Employees.Where(vm => vm.Entity == m_lastFoundEntity).SingleOrDefault();
        // If the last found entity is no longer listed, IndexOf returns -1 and the search starts
        // from index 0.
        startIndex = WindowVm.Employees.IndexOf(searchedEvm);
      }

      // Skip the next employee which has already been searched. Start at the next employee.
      startIndex++;

      // Just a basic way to wrap around when the user is already back in the negative.
      if (startIndex >= WindowVm.Employees.Count)
        startIndex = 0;

      // Run through all the rows in search of value.
      var radGrid = (RadGridView)m_lastSearchColumn.DataControl;

      // First query is from where the last one left off until the end of the list.
      var list = Enumerable.Range(startIndex, WindowVm.Employees.Count - startIndex).ToList();

      // The second query will be from the beginning of the list.  Assuming that items before startIndex aren't used, but we must still use them.
      if (startIndex > 0)
        list.AddRange(Enumerable.Range(0, startIndex));

      // Run through all the rows in search of value.
      foreach (var index in list)
      {
        // Case of loop will start on a non-0 index. Also, the user may have changed the startIndex to a higher number.  Wrap around the list to cover index of 0 through startIndex.
        var evm = WindowVm.Employees[index];
        // Walks WindowVm.Employees, so rows marked for deletion are searched too, and the order
        // follows that list, not the grid.
        var value = evm.Entity.Get<string>(columnPath, true);
        if (getIsSearchMatch(value, findText, matchCase, matchEntireCellContents))
        {
          // Remembered so the next search starts after this row and a single replace knows which
          // cell to rewrite. When nothing matches, state and selection are left as they were.
          m_lastFoundEntity = evm.Entity;
          setSelectedEmployee(evm);
          var dataLocation = new GridViewCellInfo(evm, m_lastSearchColumn);
          radGrid.CurrentCellInfo = dataLocation;
          radGrid.BeginEdit();
          return;
        }
      }

    }

    /// <summary>
    /// Whole-cell mode compares the full value; partial mode never matches a null value and matches
    /// any other value when text is empty, because Contains("") is true. Case-insensitive partial
    /// matching lowers both strings with the current culture.
    /// </summary>
    private bool getIsSearchMatch(string value, string text, bool matchCase, bool matchEntireCellContents)
    {
      if (matchEntireCellContents)
      {
        if (matchCase)
        {
          return value == text;
        }
        return string.Equals(text, value, StringComparison.CurrentCultureIgnoreCase);
      }

      if (value == null) return false;
      if (matchCase)
      {
        return value.Contains(text);
      }
      return value.ToLower().Contains(text.ToLower());
    }

    private void EmployeeColumnSort_Click(object sender, RoutedEventArgs e)
    {
      employeeColumnSort();
    }

    /// <summary>
    /// Needs at least one selected column; the first one decides the sort property.
    /// </summary>
    private void employeeColumnSort()
    {
      var columnPath = RadGridViewUtility.GetColumnPath(EmployeeGridColumnManager.Selector.SelectedColumns[0]);
      sort(columnPath, m_employeeSortDirections);
    }

    private void EmployeeColumnImportCsvFile_Click(object sender, RoutedEventArgs e)
    {
      columnImportCsvFile();
    }

    /// <summary>
    /// Imports one column from a text file of lines such as "ssn,value": dashes are stripped from
    /// the SSN on both sides before matching, fields past the second are ignored, and quoted commas
    /// aren't handled. Nothing is applied until every line is read and any unmatched SSNs are
    /// accepted in the errors window.
    /// </summary>
    private void columnImportCsvFile()
    {
      var dialog = new OpenFileDialog();
      dialog.Filter = "All Files|*.*";
      dialog.Title = "Select Import File";
      var result = dialog.ShowDialog(PreparerWindow.Instance);
      if (result == null || !(bool)result) return;

      try
      {
        var lines = File.ReadAllLines(dialog.FileName);

        var columnPath = RadGridViewUtility.GetColumnPath(EmployeeGridColumnManager.Selector.SelectedColumns[0]);

        var evmToNewValues = new Dictionary<EmployeeViewModel, string>();
        var errorToNewValues = new Dictionary<string, string>();
        bool isHeaderLine = true;
        foreach (var line in lines)
        {
          var words = line.Split(",".ToCharArray());
          // Lines with no comma, blank lines included, are skipped.
          if (words.Length < 2) continue;

          var ssn = words[0].Replace("-", "");
          // SingleOrDefault throws when two employees share an SSN; the catch below shows that as
          // a message.
          var evm = WindowVm.Employees.Where(vm => ((Employee)vm.Employee).Ssn != null && ((Employee)vm.Employee).Ssn.Replace("-", "") == ssn).SingleOrDefault();
          if (evm == null)
          {
            // Ignoring the header line.
            if (!isHeaderLine)
            {
              errorToNewValues[ssn] = words[1];
            }
            continue;
          }
          object newValue = words[1].Coerce(typeof(string));
          // A later line for the same employee overwrites the earlier value.
          evmToNewValues[evm] = (string)newValue;
          isHeaderLine = false;
        }

        if (errorToNewValues.Count > 0)
        {
          var errorsDialog = new ImportCsvFileErrorsWindow() { Owner = PreparerWindow.Instance };
          // Declining the errors window cancels the whole import, matched rows included.
          if (!errorsDialog.ShowDialog(errorToNewValues))
          {
            return;
          }
        }

        // Each value is set, synced and validated per employee; an exception here leaves earlier
        // employees already changed.
        foreach (var keyValuePair in evmToNewValues)
        {
          EmployeeUiShared.SetEmployeeProperty(keyValuePair.Key, columnPath, keyValuePair.Value);

          EntityDefManager.Instance.RunSyncretizeHandlers(keyValuePair.Key.Employee);

          ValidationManager.Instance.ValidateEmployeeData(WindowVm.CompanyVm.Company, keyValuePair.Key.Employee);
        }
      }
      catch (Exception ex)
      {
        MessageBox.Show(ex.Message, "Import File", MessageBoxButton.OK, MessageBoxImage.Error);
      }
    }

    /// <summary>
    /// Setting Handled cancels the opening, so the menu doesn't show when the column manager
    /// reports an invalid state.
    /// </summary>
    private void EmployeeColumnContextMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e)
    {
      var label = sender as Label;
      if (label == null)
      {
        e.Handled = true;
        return;
      } // shouldn't happen

      var isMenuStateValid = EmployeeGridColumnManager.OnContextMenuOpening((GridViewHeaderCell)label.Parent, label.ContextMenu, label.Content.ToString());

      if (!isMenuStateValid)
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
        // There can only be one.
        return;
      }
      var dlg = new FindDialog();
      dlg.Owner = PreparerWindow.Instance;
      dlg.Closed += (s, e2) =>
      {
        dlg = null;
      };
      dlg.Show(true, findText, replaceText);
    }

    /// <summary>
    /// Acts only when focus is exactly a GridViewCell, not a derived type, or when a column is
    /// selected in either column manager; C, V and X map to copy, paste and cut, and other keys do
    /// nothing.
    /// </summary>
    public void HandleControlKey(System.Windows.Input.Key key) // per IProcessStepUi
    {
      var isCurrentCellInfoSelected = Keyboard.FocusedElement.GetType() == typeof(GridViewCell);
      if (!isCurrentCellInfoSelected && EmployeeGridColumnManager.Selector.SelectedColumns.Count == 0)
      {
        if (CoveredIndividualGridColumnManager.Selector.SelectedColumns.Count == 0)
        {
          return;
        }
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

    #endregion

    #region Row Headers

    private void EmployeeRowCut_Click(object sender, RoutedEventArgs e)
    {
      employeeRowCut();
    }

    /// <summary>
    /// Copies the selected row to the clipboard before clearing its covered individuals and data,
    /// so the clipboard keeps the old values; employees marked for deletion are left untouched.
    /// </summary>
    private void employeeRowCut()
    {
      var employee = (Employee)((EmployeeViewModel)leftGrid.SelectedItem).Employee;
      if (employee == null) return;
      if (employee.AcdStatus == AcdStatus.MarkedForDeletion)
        return; // No point in making inconsequential changes to MarkedForDeletion employee.
      employeeRowCopy();
      employee.CoveredIndividuals.Clear();
      employee.ClearData();
    }

    private void EmployeeRowCopy_Click(object sender, RoutedEventArgs e)
    {
      employeeRowCopy();
    }

    /// <summary>
    /// Writes the selected employee's values as one tab-separated line, left grid columns first and
    /// then right grid columns, each followed by a tab, with null values written empty.
    /// </summary>
    private void employeeRowCopy()
    {
      var employee = ((EmployeeViewModel)leftGrid.SelectedItem).Entity;
      if (employee == null) return;

      var sb = new StringBuilder();
      // isFirst starts false and turns true after the first left-grid column, so only that column
      // is skipped.
      bool isFirst = false; // Pass over first column since it's always SSN and pasting it over can create issues.
      foreach (var column in leftGrid.Columns)
      {
        if (!isFirst)
        {
          isFirst = true;
          continue;
        }
        // Each column is cast to GridViewBoundColumnBase to read its path; a column of another
        // type throws.
        var columnPath = RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)column);
        var value = employee.Get(columnPath);
        if (value == null) value = "";
        sb.Append(value);
        sb.Append("\t");
      }
      foreach (var column in rightGrid.Columns)
      {
        var columnPath = RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)column);
        var value = employee.Get(columnPath);
        if (value == null) value = "";
        sb.Append(value);
        sb.Append("\t");
      }
      Clipboard.SetDataObject(sb.ToString());
    }

    private void EmployeeRowPaste_Click(object sender, RoutedEventArgs e)
    {
      // Forwards the menu click to employeeRowPaste.
      employeeRowPaste();
    }


    #endregion
  }
}
