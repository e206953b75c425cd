using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Input;
using AcaPreparer.Y2020;
using AcaSupport;
using AcaSupport.F1095C.Y2020;
using Microsoft.Win32;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace AcaPreparer.F1095C.Y2020 {
  using EmployeeViewModel = PreparerWindow.ViewModel.EmployeeViewModel;

  public partial class EmployeeUi : IProcessStepUiNew, IEmployeeEditor {
    #region Functions:Private

    /// <summary>
    /// This collects the last path segment of every column in either grid whose ColumnCategory
    /// equals the argument, then replaces each employee's HighlightedProperties with that list.
    /// Column types not listed keep an empty category, so they match only an empty category
    /// argument.
    /// </summary>
    private void setHighlights( String columnCategory ) {
      List<String> properties = new List<String>();
      Action<RadGridView> action =
          grid => {
            // Get the grid view column headers and...
            foreach ( GridViewColumn column in grid.Columns ) {
              String category = String.Empty, path = String.Empty;
              if ( column is MyGridViewCheckBoxColumn ) {
                MyGridViewCheckBoxColumn columnX = (MyGridViewCheckBoxColumn)column;
                category = columnX.ColumnCategory;
                path = columnX.DataMemberBinding.Path.Path;
              } else if ( column is MyGridViewCheckableListComboBoxColumn ) {
                MyGridViewCheckableListComboBoxColumn columnX = (MyGridViewCheckableListComboBoxColumn)column;
                category = columnX.ColumnCategory;
                path = columnX.DataMemberBinding.Path.Path;
              } else if ( column is MyGridViewComboBoxColumn ) {
                MyGridViewComboBoxColumn columnX = (MyGridViewComboBoxColumn)column;
                category = columnX.ColumnCategory;
                path = columnX.DataMemberBinding.Path.Path;
              } else if ( column is MyGridViewDataColumn ) {
                MyGridViewDataColumn columnX = (MyGridViewDataColumn)column;
                category = columnX.ColumnCategory;
                path = columnX.DataMemberBinding.Path.Path;
              } else if ( column is MyGridViewDataColumn2 ) {
                MyGridViewDataColumn2 columnX = (MyGridViewDataColumn2)column;
                category = columnX.ColumnCategory;
                path = columnX.DataMemberBinding.Path.Path;
              } else if ( column is SsnDataColumn ) {
                SsnDataColumn columnX = (SsnDataColumn)column;
                category = columnX.ColumnCategory;
                path = columnX.DataMemberBinding.Path.Path;
              } else if ( column is ZipCodeDataColumn ) {
                ZipCodeDataColumn columnX = (ZipCodeDataColumn)column;
                category = columnX.ColumnCategory;
                path = columnX.DataMemberBinding.Path.Path;
              } else if ( column is EmpShareDataColumn ) {
                EmpShareDataColumn columnX = (EmpShareDataColumn)column;
                category = columnX.ColumnCategory;
                path = columnX.DataMemberBinding.Path.Path;
              }
              if ( category != columnCategory ) {
                continue;
              }
              // With no dot, LastIndexOf gives -1 and the whole path is kept. For example,
              // "Employee.Ssn" becomes "Ssn".
              Int32 lastDotIndex = path.LastIndexOf( "." );
              properties.Add( path.Substring(
                  lastDotIndex + 1 ) );
            }
          };

      // And, add them to the properties list.
      action( leftGrid );
      action( rightGrid );

      // Finally, set each employee highlighted properties to equal what we just did.
      foreach ( EmployeeViewModel employee in WindowVm.Employees ) {
        // Reset.
        employee.HighlightedProperties.Clear();

        // Set.
        foreach ( String property in properties ) {
          employee.HighlightedProperties.Add( property );
        }
      }
    }

    private void TabControl_TabChanged( object sender, System.Windows.Controls.SelectionChangedEventArgs e ) {
      // Ignore the event while a different employee is being assigned.
      if ( m_isResettingSelectedEmployee ) {
        return;
      }

      // [TFS:131419]
      //
      // Sometimes, specifically when we had AltMatch's running, changing employees and having AltMatch makes its own
      // employee change, we get tab change events, where arguments are empty.  We need to be suspicious of incorrectly
      // setting modified flags when that happens.
      if ( e.AddedItems.Count == 0 && e.RemovedItems.Count == 0 ) {
        return;
      }
      // SelectionChanged bubbles up from nested selectors such as combo boxes inside the tabs.
      // Only events whose items are TabItems are real tab switches.
      if ( ( e.AddedItems.Count > 0 ) && !( e.AddedItems[0] is System.Windows.Controls.TabItem ) ) {
        return;
      }
      if ( ( e.RemovedItems.Count > 0 ) && !( e.RemovedItems[0] is System.Windows.Controls.TabItem ) ) {
        return;
      }

      System.Windows.Controls.TabControl tabCtrl = (System.Windows.Controls.TabControl)sender;
      validateSelectedEmployee();
      WindowVm.IsCoveredIndividualsEditingAvailable = tabCtrl.SelectedItem == coveredIndividualsTab;

      // [AG-P1579]: Trigger converting to/from coverage matching manual fields.
      EmployeeUiShared.ResetCoveredIndividuals( false );
    }

    private void AddEmployeeButton_Click( object sender, System.Windows.RoutedEventArgs e ) {
      AddEmployee();
    }

    private void RemoveEmployeeButton_Click( object sender, System.Windows.RoutedEventArgs e ) {
      RemoveSelectedEmployee();
    }

    private void AddCoveredIndividualButton_Click( object sender, System.Windows.RoutedEventArgs e ) {
      AddCoveredIndividual();
    }

    private void RemoveSelectedCoveredIndividualButton_Click( object sender, System.Windows.RoutedEventArgs e ) {
      RemoveSelectedCoveredIndividual();
    }

    private void employeeGrids_SelectedCellsChanged( object sender, GridViewSelectedCellsChangedEventArgs e ) {
      // If we're selecting a column, then we don't want to respond to cell changes, which would be the case as we click
      // the column header, which must change selected cells to deselect.
      if ( EmployeeGridColumnManager.Selector.IsSelectingColumn ) {
        return;
      }

      // Also return if we are resetting the selection unit.
      if ( m_isResettingSelectionUnit ) {
        return;
      }

      // Also return if m_selectedEmployee is being reset by the method setSelectedEmployee.
      if ( m_isResettingSelectedEmployee ) {
        return;
      }

      // A cell selection change clears any column selection.
      EmployeeGridColumnManager.Selector.SelectedColumns.Clear();
      WindowVm.IsColumnSelected = false;

      // Get the new selected cells.
      EmployeeViewModel selectedEmployee = null, deselectedEmployee = null;
      if ( ( e.RemovedCells.Count > 0 ) && ( e.RemovedCells[0] != null ) ) {
        deselectedEmployee = (EmployeeViewModel)e.RemovedCells[0].Item;
      }
      if ( e.AddedCells.Count > 0 ) {
        selectedEmployee = (EmployeeViewModel)e.AddedCells[0].Item;
      }

      // And sync/validate de-selected target.
      if ( ( deselectedEmployee != null ) && WindowVm.Employees.Contains( deselectedEmployee ) &&
          ReferenceEquals(
              selectedEmployee,
              deselectedEmployee ) == false &&
          !ReferenceEquals( deselectedEmployee, m_previouslySelectedEmployee ) &&
          ( deselectedEmployee.Employee.AcdStatus != AcdStatus.Delete ) ) {
        runEmployeeSyncretize( deselectedEmployee.Employee );
      }

      // Remember the previously selected employee.
      m_previouslySelectedEmployee = deselectedEmployee;

      // And set the selected employee.
      m_isResettingSelectedEmployee = true;
      // Changing the selection unit or mode can disturb the selection. SelectedEmployee is cleared
      // first so that setting it again raises a real change.
      if ( !setToRowSelectionMode() ) {
        WindowVm.SelectedEmployee = null;
      }
      WindowVm.SelectedEmployee = selectedEmployee;
      // Resetting DataContext to null and back forces the entry tab's bindings to re-read the
      // newly selected employee.
      employeeEntryTab.DataContext = null;
      employeeEntryTab.DataContext = this;
      m_isResettingSelectedEmployee = false;

      // Reset the covered individuals.
      EmployeeUiShared.ResetCoveredIndividuals( false );

      // Explicitly evaluate edit menus.
      EmployeeGridColumnManager.EvaluateEditMenus();
    }

    /// <summary>
    /// This returns false when either grid had to be switched back to Mixed unit and Single mode.
    /// The m_isResettingSelectionUnit flag suppresses the selection events raised by that switch.
    /// </summary>
    private Boolean setToRowSelectionMode() {
      Boolean isSelectionModeAndUnitAlreadyCorrect = true;

      // Get whether our left grid is not set to mixed selection unit and single selection mode.
      if ( ( leftGrid.SelectionUnit != GridViewSelectionUnit.Mixed ) || ( leftGrid.SelectionMode !=
          System.Windows.Controls.SelectionMode.Single ) ) {
        // Set selection mode.
        m_isResettingSelectionUnit = true;
        leftGrid.SelectionUnit = GridViewSelectionUnit.Mixed;
        leftGrid.SelectionMode = System.Windows.Controls.SelectionMode.Single;
        m_isResettingSelectionUnit = false;

        // Prepare to indicate that the selection mode and unit was not already correct.
        isSelectionModeAndUnitAlreadyCorrect = false;
      }

      // Get whether our right grid is not set to mixed selection unit and single selection mode.
      if ( ( rightGrid.SelectionUnit != GridViewSelectionUnit.Mixed ) || ( rightGrid.SelectionMode !=
          System.Windows.Controls.SelectionMode.Single ) ) {
        // Set selection mode.
        m_isResettingSelectionUnit = true;
        rightGrid.SelectionUnit = GridViewSelectionUnit.Mixed;
        rightGrid.SelectionMode = System.Windows.Controls.SelectionMode.Single;
        m_isResettingSelectionUnit = false;

        // Prepare to indicate that the selection mode and unit was not already correct.
        isSelectionModeAndUnitAlreadyCorrect = false;
      }

      return isSelectionModeAndUnitAlreadyCorrect;
    }

    private void leftGrid_BeginningEdit( object sender, GridViewBeginningEditRoutedEventArgs e ) {
      setToRowSelectionMode();

      // Get the edited column's property path.
      GridViewBoundColumnBase dataColumn = e.Cell.DataColumn;
      String propertyPath = dataColumn.DataMemberBinding.Path.Path;

      // Set the data context highlight element name.
      setEditingProperty( propertyPath );

      // Clear the column selection (bug 474).
      CoveredIndividualGridColumnManager.Selector.SelectedColumns.Clear();

      // [TFS:131419]
      //
      // Like we want to monitor the tab changes, we also want to monitor in-edit-mode change for the grid.
      m_isLeftGridInEditMode = true;
    }

    private void setEditingProperty( String propertyName ) {
      // Clear any editing property.
      clearEditingProperty();

      // Strip the entity name from the property name.
      Int32 lastDotIndex = propertyName.LastIndexOf( "." );
      // Only the segment after the last dot is stored, as in setHighlights. For example,
      // "Entity.FirstName" becomes "FirstName".
      propertyName = propertyName.Substring( lastDotIndex + 1 );

      // Set the selected employee's editing property.
      if ( WindowVm.SelectedEmployee != null ) {
        WindowVm.SelectedEmployee.EditingProperty = propertyName;
      }
    }

    private void clearEditingProperty() {
      // Clear it.
      WindowVm.Employees.Where( evm => !String.IsNullOrEmpty( evm.EditingProperty ) )
          .ToList()
          .ForEach(
              evm => {
                evm.EditingProperty = String.Empty;
              } );
    }

    private void leftGrid_CellEditEnded( object sender, GridViewCellEditEndedEventArgs e ) {
      clearEditingProperty();

      // [TFS:131419]
      //
      // Like we want to monitor the tab changes, we also want to monitor in-edit-mode change for the grid.
      m_isLeftGridInEditMode = false;

      return;
    }

    private void rightGrid_BeginningEdit( object sender, GridViewBeginningEditRoutedEventArgs e ) {
      setToRowSelectionMode();

      // Get the edited column's property path.
      GridViewBoundColumnBase dataColumn = e.Cell.DataColumn;
      String propertyPath = dataColumn.DataMemberBinding.Path.Path;

      // Set the data context highlight element name.
      setEditingProperty( propertyPath );

      // Clear the column selection (bug 474).
      CoveredIndividualGridColumnManager.Selector.SelectedColumns.Clear();
    }

    private void rightGrid_CellEditEnded( object sender, GridViewCellEditEndedEventArgs e ) {
      clearEditingProperty();
      return;
    }

    /// <summary>
    /// Each call on the same property flips its direction, and the first call is ascending. For
    /// example, sorting one column three times gives ascending, descending, then ascending. The
    /// sortDirections argument is not read; direction state lives in m_employeeSortDirections.
    /// </summary>
    private void sort( String propertyName, Dictionary<String, Boolean> sortDirections ) {
      // Invert the sort direction for the previous sort column.
      Boolean isAscending = true;
      if ( m_employeeSortDirections.ContainsKey( propertyName ) ) {
        isAscending = !m_employeeSortDirections[propertyName];
      }
      m_employeeSortDirections[propertyName] = isAscending;

      // And sort it.
      List<EmployeeViewModel> employees = WindowVm.Employees.ToList();
      // Sorts a snapshot and then rebuilds both the view-model list and the company's employee
      // list in the same order, so grid order and saved order stay aligned. String columns compare
      // via Entity.Get<String> and String.Compare, which orders a null value before any other;
      // CoveredIndividualCount and CoveredIndividualVisibleCount are compared numerically so that
      // 10 sorts after 9.
      employees.Sort(
          (x, y) =>
              propertyName == "CoveredIndividualCount" ? (isAscending ? x.CoveredIndividualCount.CompareTo( y.CoveredIndividualCount ) : -x.CoveredIndividualCount.CompareTo( y.CoveredIndividualCount )) : propertyName =="CoveredIndividualVisibleCount" ? (isAscending ? x.CoveredIndividualVisibleCount.CompareTo( y.CoveredIndividualVisibleCount ) : -x.CoveredIndividualVisibleCount.CompareTo( y.CoveredIndividualVisibleCount )) : (isAscending ? String.Compare( x.Entity.Get<String>( propertyName, true ), y.Entity.Get<String>( propertyName, true ) ) : - String.Compare( x.Entity.Get<String>( propertyName, true ), y.Entity.Get<String>( propertyName, true ) ) ) );

      // Then, set sort model entities.
      WindowVm.Employees.Clear();
      foreach ( var employee in employees ) {
        WindowVm.Employees.Add( employee );
      }
      AcaSupport.Prototypes.Company company = WindowVm.CompanyVm.Company;
      company.Employees.Clear();
      foreach ( var employee in employees ) {
        company.Employees.Add( employee.Employee );
      }
    }

    private void EmployeeHeader_Click( object sender, System.Windows.Input.MouseButtonEventArgs e ) {
      GridViewHeaderCell mgvhc = (GridViewHeaderCell)( (System.Windows.Controls.Label)sender ).Parent;
      EmployeeGridColumnManager.OnColumnHeaderClick( mgvhc );
    }

    private void EmployeeColumnCut_Click( object sender, System.Windows.RoutedEventArgs e ) {
      employeeColumnCut();
    }

    private void employeeColumnCut() {
      employeeColumnCopy();
      String propertyPath = RadGridViewUtility.GetColumnPath(
          (GridViewBoundColumnBase)EmployeeGridColumnManager.Selector.SelectedColumns[0] );
      // Cut copies first and then empties the column for rows not marked for delete. Unlike paste,
      // it validates but does not run syncretize handlers.
      RadGridView grid = (RadGridView)EmployeeGridColumnManager.Selector.SelectedColumns[0].DataControl;
      foreach ( EmployeeViewModel evm in grid.Items ) {
        if (evm.Entity.AcdStatus == AcdStatus.Delete)
          continue;
        EmployeeUiShared.SetEmployeeProperty( evm, propertyPath, String.Empty );
        ValidationManager.Instance.ValidateEmployeeData( m_acaDoc.Company, evm.Employee );
      }
    }

    private void employeeColumnCopy() {
      // Get the grid and columns path of interest.
      String propertyPath = RadGridViewUtility.GetColumnPath(
          (GridViewBoundColumnBase)EmployeeGridColumnManager.Selector.SelectedColumns[0] );
      RadGridView grid = (RadGridView)EmployeeGridColumnManager.Selector.SelectedColumns[0].DataControl;

      // Create a string of all column values.
      StringBuilder builder = new StringBuilder();
      // Rows marked for delete are skipped, as in cut and paste, so a column copied and then
      // pasted back lines up with the same rows.
      foreach ( EmployeeViewModel evm in grid.Items ) {
        if (evm.Entity.AcdStatus == AcdStatus.Delete)
          continue;
        builder.AppendLine( Convert.ToString( evm.Entity.Get( propertyPath ) ) );
      }

      // And write it to the clipboard.
      System.Windows.Clipboard.SetDataObject( builder.ToString() );
    }

    private void EmployeeColumnCopy_Click( object sender, System.Windows.RoutedEventArgs e ) {
      employeeColumnCopy();
    }

    private void EmployeeColumnPaste_Click( object sender, System.Windows.RoutedEventArgs e ) {
      employeeColumnPaste();
    }

    private void employeeColumnPaste() {
      // Get the grid and columns path of interest.
      String propertyPath = RadGridViewUtility.GetColumnPath(
          (GridViewBoundColumnBase)EmployeeGridColumnManager.Selector.SelectedColumns[0] );
      RadGridView grid = (RadGridView)EmployeeGridColumnManager.Selector.SelectedColumns[0].DataControl;

      // Get the clipboard.
      List<String> strings =
          System.Windows.Clipboard.GetText().Replace( "\r", "" ).Split( "\n".ToCharArray() ).ToList();
      // Split always returns at least one element, so this check does not catch an empty
      // clipboard; that case pastes one empty value.
      if ( strings.Count == 0 ) {
        return;
      }

      // Apply the column data row by row.
      Int32 stringIndex = 0;
      // Clipboard lines are matched to rows by position, and rows marked for delete are skipped
      // without using up a line. Rows beyond the last line are emptied, so pasting 3 lines into 5
      // live rows clears the last 2.
      foreach ( EmployeeViewModel evm in grid.Items ) {
        if (evm.Entity.AcdStatus == AcdStatus.Delete)
          continue;
        // If the string count doesn't sum to the row count, empty the cell.
        if ( stringIndex >= strings.Count ) {
          EmployeeUiShared.SetEmployeeProperty( evm, propertyPath, String.Empty );
        } else {
          EmployeeUiShared.SetEmployeeProperty( evm, propertyPath, strings[stringIndex++] );
        }

        // Simulate a normal set process to run syncretization.
        EntityDefManager.Instance.RunSyncretizeHandlers( evm.Employee );

        // And validate.
        ValidationManager.Instance.ValidateEmployeeData( m_acaDoc.Company, evm.Employee );
      }
    }

    private void EmployeeColumnFind_Click( object sender, System.Windows.RoutedEventArgs e ) {
      columnFind();
    }

    private void columnFind() {
      // Do not allow for multiple find dialogs.
      if ( m_findDialog != null ) {
        return;
      }

      // Show the column find dialog.
      FindDialog dlg = new FindDialog {
                                          Owner = PreparerWindow.Instance
                                      };
      // The dialog reference is released on close so that find or replace can open a new one. Only
      // one find dialog exists at a time.
      dlg.Closed += ( s, e2 ) => {
        m_findDialog = null;
      };
      m_findDialog = dlg;
      dlg.Show( false, findText, replaceText );
    }

    private void replaceText( String findText, String replaceText, Boolean matchCase,
        Boolean matchEntireCellContents, Boolean isReplaceAllSelected ) {
      findText = findText ?? String.Empty;
      replaceText = replaceText ?? String.Empty;

      if ( isReplaceAllSelected ) {
        // Replace all cases.
        if ( EmployeeGridColumnManager.Selector.SelectedColumns.Count == 0 ) {
          return;
        }
        m_lastSearchColumn = EmployeeGridColumnManager.Selector.SelectedColumns[0];
        String path = RadGridViewUtility.GetColumnPath( m_lastSearchColumn );
        // Replace-all runs over every employee not marked for delete, and it does not rerun
        // syncretize or validation, unlike paste and import.
        foreach ( EmployeeViewModel employee in WindowVm.Employees ) {
          if (employee.Entity.AcdStatus == AcdStatus.Delete)
            continue;
          String value = employee.Entity.Get<String>( path, true );
          EmployeeUiShared.SetEmployeeProperty(
              employee,
              path,
              executeReplace( value, findText, replaceText, matchCase, matchEntireCellContents ) );
        }
      } else {
        // Replace the last find occurrence.
        if ( m_lastSearchColumn == null ) {
          return;
        }
        // Single replace needs a prior find in this dialog session; otherwise there is nothing to
        // replace.
        if ( m_lastFoundEntity == null ) {
          return;
        }

        String path = RadGridViewUtility.GetColumnPath( m_lastSearchColumn );
        String value = m_lastFoundEntity.Get<String>( path, true );
        EmployeeUiShared.SetEmployeeProperty(
            EmployeeUiShared.GetEmployeeVm(
                (Employee)m_lastFoundEntity ),
            path,
            executeReplace( value, findText, replaceText, matchCase, matchEntireCellContents ) );
      }
    }

    private String executeReplace( String value, String findText, String replaceText, Boolean matchCase,
        Boolean matchEntireCellContents ) {
      if ( matchEntireCellContents ) {
        if ( matchCase ) {
          return value == findText ? replaceText : value;
        } else {
          return String.Equals(
              findText,
              value,
              StringComparison.CurrentCultureIgnoreCase ) ? replaceText : value;
        }
      }

      // Else, we match part of the cell. An empty cell or an empty find text is left as it is.
      if ( value == null || findText.Length == 0 ) {
        return value;
      }
      if ( matchCase ) {
        // String.Replace is ordinal and case-sensitive, matching the matchCase path of
        // getIsSearchMatch.
        return value.Replace( findText, replaceText );
      }
      // The find text is escaped so it matches literally, and "$" in the replacement is doubled so
      // it is not read as a group reference. For example, find "a.b" with replacement "$1" inserts
      // the literal "$1".
      return Regex.Replace( value, Regex.Escape( findText ), replaceText.Replace( "$", "$$" ),
                            RegexOptions.IgnoreCase );
    }

    private void findText( String findText, Boolean matchCase, Boolean matchEntireCellContents ) {
      // Whether this is the first search, grab and save the column to be used.
      if ( EmployeeGridColumnManager.Selector.SelectedColumns.Count != 0 ) {
        if ( m_lastSearchColumn != EmployeeGridColumnManager.Selector.SelectedColumns[0] ) {
          m_lastFoundEntity = null;
        }
        m_lastSearchColumn = EmployeeGridColumnManager.Selector.SelectedColumns[0];
      }
      if ( m_lastSearchColumn == null ) {
        return;
      }

      // Start from last found entity and iterate through to the end of the list.
      Int32 startingIndex = -1;
      String path = RadGridViewUtility.GetColumnPath( m_lastSearchColumn );
      if ( m_lastFoundEntity != null ) {
        // If the last found entity is no longer in the list, IndexOf gives -1 and the search
        // restarts from index 0.
        EmployeeViewModel vm = WindowVm.Employees.Where( vm2 => vm2.Entity == m_lastFoundEntity ).SingleOrDefault();
        startingIndex = WindowVm.Employees.IndexOf( vm );
      }
      startingIndex++;
      if ( startingIndex >= WindowVm.Employees.Count ) {
        startingIndex = 0;
      }
      List<Int32> indexes = Enumerable.Range(
          startingIndex,
          WindowVm.Employees.Count - startingIndex ).ToList();
      if ( startingIndex > 0 ) {
        indexes.AddRange( Enumerable.Range( 0, startingIndex ) );
      }
      foreach ( Int32 i in indexes ) {
        // Get the employee.
        EmployeeViewModel employee = WindowVm.Employees[i];
        String value = employee.Entity.Get<String>( path, true );

        // And search the column data for the next occurrence.
        if ( !getIsSearchMatch( value, findText, matchCase, matchEntireCellContents ) ) {
          continue;
        }
        m_lastFoundEntity = employee.Entity;

        // Set the employee to the found entity.
        setSelectedEmployee( employee );

        // And begin editing the cell of the found entity.
        RadGridView grid = (RadGridView)m_lastSearchColumn.DataControl;
        grid.CurrentCellInfo = new GridViewCellInfo( employee, m_lastSearchColumn );
        grid.BeginEdit();
        break;
      }
    }

    private Boolean getIsSearchMatch( String value, String text, Boolean matchCase, Boolean matchEntireCellContents ) {
      if ( matchEntireCellContents ) {
        if ( matchCase ) {
          return text == value;
        }
        return String.Equals( text, value, StringComparison.CurrentCultureIgnoreCase );
      }
      if ( value == null ) {
        return false;
      }
      if ( matchCase ) {
        return value.Contains( text );
      }
      // The case-insensitive partial match lowercases both sides, while the whole-cell match uses
      // a culture comparison. These two can differ for some culture-specific characters.
      return value.ToLower().Contains( text.ToLower() );
    }

    private void EmployeeColumnSort_Click( object sender, System.Windows.RoutedEventArgs e ) {
      employeeColumnSort();
    }

    private void employeeColumnSort() {
      // Get the column property.
      String propertyPath = RadGridViewUtility.GetColumnPath(
          (GridViewBoundColumnBase)EmployeeGridColumnManager.Selector.SelectedColumns[0] );

      // Sort the current employees.
      sort( propertyPath, m_employeeSortDirections );
    }

    private void EmployeeColumnImportCsvFile_Click( object sender, System.Windows.RoutedEventArgs e ) {
      columnImportCsvFile();
    }

    private void columnImportCsvFile() {
      // Prompt the user to browse to a file to import.
      OpenFileDialog openFileDlg = new OpenFileDialog {
                                                          Filter = "All Files|*.*",
                                                          Title = "Select Import File"
                                                      };
      Boolean? isDialogSet = openFileDlg.ShowDialog( PreparerWindow.Instance );
      if ( ( isDialogSet == null ) || ( isDialogSet == false ) ) {
        return;
      }

      // Read in the csv, expecting the following.
      // Ssn (as a string), column value (as a string).
      // No header lines.
      // Wrap the process in a try/catch.
      try {
        String[] lines = File.ReadAllLines( openFileDlg.FileName );
        String propertyPath = RadGridViewUtility.GetColumnPath(
            (GridViewBoundColumnBase)EmployeeGridColumnManager.Selector.SelectedColumns[0] );
        Dictionary<EmployeeViewModel, String> employeeViewModels = new Dictionary<EmployeeViewModel, String>();
        Dictionary<String, String> misSsns = new Dictionary<String, String>();
        // SSNs that match no employee are reported only after the first match. Leading lines that
        // match nothing are skipped silently, which lets a header row pass without a report.
        Boolean isFirstMatch = true;
        foreach ( String line in lines ) {
          // Parse the Ssn and the column value.
          String[] split = line.Split( ",".ToCharArray() );
          if ( split.Length < 2 ) {
            continue;
          }
          // Hyphens are removed from both sides, so "123-45-6789" and "123456789" match.
          // SingleOrDefault throws if two employees share an SSN, and the catch then
          // abandons the whole import.
          String ssn = split[0].Replace( "-", "" );

          // Get the employee with the Ssn.
          EmployeeViewModel evm = WindowVm.Employees.Where(
              vm => employee(vm.Employee).Ssn != null && employee(vm.Employee).Ssn.Replace( "-",
                                            "" ) == ssn )
              .SingleOrDefault();
          if ( evm == null ) {
            if ( !isFirstMatch ) {
              misSsns[ssn] = split[1];
            }
            continue;
          }

          // Import if we match.
          employeeViewModels[evm] = (String)ValueCoercion.Coerce( split[1], typeof( String ) );
          isFirstMatch = false;
        }

        // If we found Ssns that match no employee, show them to the user.
        if ( misSsns.Count > 0 ) {
          ImportCsvFileErrorsWindow win = new ImportCsvFileErrorsWindow {
                                                                            Owner = PreparerWindow.Instance
                                                                        };
          // Returning false from the errors window cancels the import, and nothing is written.
          if ( !win.ShowDialog( misSsns ) ) {
            return;
          }
        }

        // Set the employees and validate.
        foreach ( KeyValuePair<EmployeeViewModel, String> pair in employeeViewModels ) {
          EmployeeUiShared.SetEmployeeProperty( pair.Key, propertyPath, pair.Value );

          // Simulate a normal set process to run syncretization.
          EntityDefManager.Instance.RunSyncretizeHandlers( pair.Key.Employee );

          // And validate.
          ValidationManager.Instance.ValidateEmployeeData(
              WindowVm.CompanyVm.Company,
              pair.Key.Employee );
        }
      } catch ( Exception ex ) {
        System.Windows.MessageBox.Show( ex.Message, "Import File", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error );
      }
    }

    private void EmployeeColumnContextMenu_ContextMenuOpening( object sender,
        System.Windows.Controls.ContextMenuEventArgs e ) {
      // Context menus are allowed only from Label headers, and the column manager can veto the
      // menu for that header.
      if ( !( sender is System.Windows.Controls.Label control ) ) {
        e.Handled = true;
        return;
      }

      if ( !EmployeeGridColumnManager.OnContextMenuOpening(
          (GridViewHeaderCell)control.Parent,
          control.ContextMenu,
          control.Content.ToString() ) ) {
        e.Handled = true;
      }
    }

    private void EmployeeColumnFindAndReplace_Click( object sender, System.Windows.RoutedEventArgs e ) {
      columnFindAndReplace();
    }

    private void columnFindAndReplace() {
      // Do not allow for multiple find dialogs.
      if ( m_findDialog != null ) {
        return;
      }

      // Show the column find and replace dialog.
      FindDialog dlg = new FindDialog {
                                          Owner = PreparerWindow.Instance
                                      };
      dlg.Closed += ( s, e2 ) => {
        m_findDialog = null;
      };
      m_findDialog = dlg;
      dlg.Show( true, findText, replaceText );
    }

    #endregion

    #region Functions:Public:Interface:IUi

    public void HandleControlKey( Key key ) {
      // Control-key clipboard commands act only when a grid cell has focus or a column is selected
      // in either grid; otherwise the key is left alone.
      if ( ( Keyboard.FocusedElement.GetType() != typeof( GridViewCell ) )
          && ( EmployeeGridColumnManager.Selector.SelectedColumns.Count == 0 )
          && ( CoveredIndividualGridColumnManager.Selector.SelectedColumns.Count == 0 ) ) {
        return;
      }

      switch ( key ) {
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

    #region Functions:Protected:Generics

    private void EmployeeRowCut_Click( object sender, System.Windows.RoutedEventArgs e ) {
      employeeRowCut();
    }

    private void employeeRowCut() {
      Employee employee = ((EmployeeViewModel) leftGrid.SelectedItem).Employee as Employee;
      if( employee == null ){
        return;
      }
      if (employee.AcdStatus == AcdStatus.Delete)
        return;

      employeeRowCopy();

      // Clear any data.
      employee.CoveredIndividuals.Clear();
      employee.ClearData();
    }

    private void EmployeeRowCopy_Click( object sender, System.Windows.RoutedEventArgs e ) {
      employeeRowCopy();
    }

    private void employeeRowCopy() {
      // Get the employee entity.
      Entity employee = ( (EmployeeViewModel)leftGrid.SelectedItem ).Entity;
      if ( employee == null ) {
        return;
      }

      // Create a string of all column values.
      StringBuilder builder = new StringBuilder();
      // The flag is set on the first column so the first left-grid column is skipped. Every
      // right-grid column is included, and each value is followed by a tab, including the last
      // one.
      Boolean isFirstColumn = false;
      foreach ( GridViewColumn column in leftGrid.Columns ) {
        if ( !isFirstColumn ) {
          isFirstColumn = true;
        } else {
          String propertyPath = RadGridViewUtility.GetColumnPath( (GridViewBoundColumnBase)column );
          Object value = employee.Get( propertyPath );
          if ( value == null ) {
            value = String.Empty;
          }
          builder.Append( value );
          builder.Append( "\t" );
        }
      }
      foreach ( GridViewColumn column in rightGrid.Columns ) {
        String propertyPath = RadGridViewUtility.GetColumnPath( (GridViewBoundColumnBase)column );
        Object value = employee.Get( propertyPath );
        if ( value == null ) {
          value = String.Empty;
        }
        builder.Append( value );
        builder.Append( "\t" );
      }

      // And write it to the clipboard.
      System.Windows.Clipboard.SetDataObject( builder.ToString() );
    }

    private void EmployeeRowPaste_Click( object sender, System.Windows.RoutedEventArgs e ) {
      employeeRowPaste();
    }

    #endregion
  }
}
