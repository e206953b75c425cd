/*
 * Handles clipboard, context menu, toolbar navigation and cell-edit behaviour for two employee
 * grids, leftGrid and rightGrid, whose columns are treated as one continuous row, and for the
 * covered individual grid of the selected employee. Cut, Copy and Paste choose a target by
 * checking, in order, an employee column selection, a covered individual column selection and
 * covered individual row selections. Column operations move one value per clipboard line, and row
 * operations move one tab-separated line per row. Covered individual column edits run syncretize
 * handlers and validation on each individual, then validate the employee. Two guard flags stop the
 * selection-change handler from reacting to selection changes it makes itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

using AcaSupport;

using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

using AcaPreparer.Y2021;
using static AcaPreparer.PreparerWindow.ViewModel;
using CoveredIndividual = AcaSupport.F1095C.Y2021.CoveredIndividual;
using GridViewColumn = Telerik.Windows.Controls.GridViewColumn;


namespace AcaPreparer.F1095C.Y2021
	{
  /// <summary>
  /// Interaction logic for EmployeeUi.xaml
  /// </summary>
	public partial class EmployeeUi : UserControl, IProcessStepUiNew, IEmployeeEditor
	{

    #region Employee Grid code


    /// <summary>
    /// Writes one tab-separated clipboard row across the selected employee's columns, first through
    /// leftGrid and then on into rightGrid. For example, with leftGrid columns [checkbox, A, B],
    /// rightGrid columns [C, D] and clipboard text "1\t2\t3", A=1, B=2 and C=3, and D is left
    /// unchanged.
    /// </summary>
    private void employeeRowPaste()
      {
      EmployeeViewModel selectedEmployeeVm = (EmployeeViewModel)this.leftGrid.SelectedItem;
      if (selectedEmployeeVm == null) return;
      // Void employees are never written to.
      if (selectedEmployeeVm.Entity.AcdStatus == AcdStatus.Void) return;

      // Only the first row's fields are used, split on tabs. Line endings and later rows are
      // dropped before splitting.
      List<string> values = Clipboard.GetText().Replace("\r", "").Split("\n".ToCharArray())[0].Split("\t".ToCharArray()).ToList();
      if (values.Count == 0) return;
      int index = 0;

      // The flag lets the loop pass over the first leftGrid column only. Every rightGrid column
      // takes a value.
      bool isFirstColumn = false;
      foreach (GridViewColumn column in leftGrid.Columns)
        {
        if (!isFirstColumn)
          {
          isFirstColumn = true;
          continue;   // skip the first column which has the selection checkbox
          }
        // Fewer values than columns is allowed. The remaining columns keep their current values.
        if (index >= values.Count) break;
        string columnPath = RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)column);
        EmployeeUiShared.SetEmployeeProperty(selectedEmployeeVm, columnPath, values[index++]);
        }

      // The index carries on from where leftGrid stopped, so the clipboard fields continue across
      // both grids in column order.
      foreach (GridViewColumn column in rightGrid.Columns)
        {
        if (index >= values.Count) return;
        string columnPath = RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)column);
        EmployeeUiShared.SetEmployeeProperty(selectedEmployeeVm, columnPath, values[index++]);
        }
      }


    private void EmployeeRowDelete_Click(object sender, RoutedEventArgs e)
      {
      this.RemoveSelectedEmployee();
      }


    private void EmployeeRowInsert_Click(object sender, RoutedEventArgs e)
      {
      this.AddEmployee();
      }


    #endregion  // Employee Grid code


    #region Copy Paste Command handling


    /// <summary>
    /// An employee column selection takes priority over a covered individual column selection, and
    /// both take priority over covered individual row selections. If none of these is present,
    /// nothing happens.
    /// </summary>
    public void Cut()
      {
      if (EmployeeGridColumnManager.Selector.SelectedColumns.Count > 0)
        this.employeeColumnCut();
      else if (CoveredIndividualGridColumnManager.Selector.SelectedColumns.Count > 0)
        this.coveredIndividualColumnCut();
      else if (this.coveredIndividualsGrid.SelectedItems.Count > 0)
        this.coveredIndividualRowCut();
      }

    public void Copy()
      {
      if (EmployeeGridColumnManager.Selector.SelectedColumns.Count > 0)
        this.employeeColumnCopy();
      else if (CoveredIndividualGridColumnManager.Selector.SelectedColumns.Count > 0)
        this.coveredIndividualColumnCopy();
      else if (this.coveredIndividualsGrid.SelectedItems.Count > 0)
        this.coveredIndividualRowCopy();
      }

    public void Paste()
      {
      if (EmployeeGridColumnManager.Selector.SelectedColumns.Count > 0)
        this.employeeColumnPaste();
      else if (CoveredIndividualGridColumnManager.Selector.SelectedColumns.Count > 0)
        this.coveredIndividualColumnPaste();
      else if (this.coveredIndividualsGrid.SelectedItems.Count > 0)
        this.coveredIndividualRowPaste();
      }

    /// <summary>
    /// Find, FindAndReplace and Sort act only when employee columns are selected. With no selection
    /// they do nothing.
    /// </summary>
    public void Find()
      {
      if (EmployeeGridColumnManager.Selector.SelectedColumns.Count > 0)
        columnFind();
      }

    public void FindAndReplace()
      {
      if (EmployeeGridColumnManager.Selector.SelectedColumns.Count > 0)
        columnFindAndReplace();
      }

    public void Sort()
      {
      if (EmployeeGridColumnManager.Selector.SelectedColumns.Count > 0)
        this.employeeColumnSort();
      }

    /// <summary>
    /// Runs on every call, whatever is currently selected.
    /// </summary>
    public void ImportCsvFile()
      {
      columnImportCsvFile();
      }


    #endregion  // Copy Paste Command handling


    /// <summary>
    /// Right-clicking a row number makes that row's employee the selected one before the menu is
    /// shown.
    /// </summary>
    private void EmployeeRowContextMenu_Opened(object sender, RoutedEventArgs e)
      {
      ContextMenu cm = (ContextMenu)sender;
      RowNumberPresenter srcControl = (RowNumberPresenter)cm.PlacementTarget;
      object item = ((GridViewCell)srcControl.Parent).ParentRow.Item;
      setSelectedEmployee((EmployeeViewModel)item);

      // In correction mode, the menu item whose header starts with "Remove Multiple" is disabled.
      if (this.WindowVm.IsCorrectionMode)
        {
        MenuItem removeAllCirOneItem = cm.Items.OfType<MenuItem>()
                                          .Where( m => m.Header.ToString().StartsWith("Remove Multiple") )
                                          .SingleOrDefault();
        removeAllCirOneItem.IsEnabled = false;
        }
      }


    #region covered individual grid code


    private void CoveredIndividualColumnCopy_Click(object sender, RoutedEventArgs e)
      {
      coveredIndividualColumnCopy();
      }

    /// <summary>
    /// Copies the first selected covered individual column of whichever grid owns it. Each value
    /// becomes its own line, and a null value gives an empty line.
    /// </summary>
    private void coveredIndividualColumnCopy()
      {
      // Only the first selected column is used, even if more are selected.
      string columnPath = RadGridViewUtility.GetColumnPath(CoveredIndividualGridColumnManager.Selector.SelectedColumns[0]);
      var data = ((GridViewColumn)CoveredIndividualGridColumnManager.Selector.SelectedColumns[0]).DataControl;
      RadGridView grid = (RadGridView)data;
      StringBuilder sb = new StringBuilder();
      // One line per grid item that paste writes, skipping disabled and Void rows as paste does,
      // so each line pastes back onto the row it came from.
      foreach (CoveredIndividualViewModel civm in grid.Items)
        {
        if (civm.Entity.GetIsDisabledField(columnPath) || civm.Entity.AcdStatus == AcaSupport.AcdStatus.Void) continue;
        sb.AppendLine(Convert.ToString(civm.Entity.Get(columnPath)));
        }
      // AppendLine ends every line with a line break. This leaves an extra empty field after the
      // split in column paste, as traced there.
      Clipboard.SetDataObject(sb.ToString());
      }


    private void CoveredIndividualColumnPaste_Click(object sender, RoutedEventArgs e)
      {
      coveredIndividualColumnPaste();
      }

    /// <summary>
    /// Pastes one clipboard line per eligible row of the grid that owns the first selected column,
    /// in grid order. Each write is followed by syncretize handlers and covered individual
    /// validation. The employee is validated once all rows are done.
    /// </summary>
    private void coveredIndividualColumnPaste()
      {
      string columnBindingPath = RadGridViewUtility.GetColumnPath(CoveredIndividualGridColumnManager.Selector.SelectedColumns[0]);
      var data = ((GridViewColumn)CoveredIndividualGridColumnManager.Selector.SelectedColumns[0]).DataControl;
      RadGridView grid = (RadGridView)data;

      // For example, "a\r\nb\r\nc\r\n" from column copy becomes ["a", "b", "c", ""]. With three
      // eligible rows, 4 >= 3 passes the check below, and the trailing empty value is never used.
      List<string> values = Clipboard.GetText()
                                     .Replace("\r", "")     // remove Windows-style CR (work with Unix-style LF)
                                     .Split("\n".ToCharArray()).ToList();
      if (values.Count == 0) return;

      var civmList = grid.Items.OfType<CoveredIndividualViewModel>();
      // The count leaves out Void rows, as the loop below skips them. The clipboard may hold more
      // values than are used; any extra values are ignored.
      if (values.Count < civmList.Where( ci => ci.Entity.GetIsDisabledField(columnBindingPath) == false && ci.Entity.AcdStatus != AcaSupport.AcdStatus.Void).Count() )
        {
        MessageBox.Show("The clipboard contains fewer items than the grid.  Unable to paste.", "Paste Clipboard",
                        MessageBoxButton.OK, MessageBoxImage.Hand);
        return;
        }

      int index = 0;
      foreach (CoveredIndividualViewModel civm in grid.Items)
        {
        if (!civm.Entity.GetIsDisabledField(columnBindingPath) &&
             civm.Entity.AcdStatus != AcaSupport.AcdStatus.Void)
          {
          // The index only advances on rows that are written, so disabled or Void rows do not
          // consume a clipboard line.
          civm.Entity.Set(columnBindingPath, values[index++]);
          // Syncretize handlers run before validation, so validation sees values derived from the
          // pasted one.
          EntityDefManager.Instance.RunSyncretizeHandlers(civm.CoveredIndividual);
          ValidationManager.Instance.ValidateCoveredIndividualData(WindowVm.CompanyVm.Company, WindowVm.SelectedEmployee.Employee, civm.CoveredIndividual);
          }
        }  // foreach (CoveredIndividualViewModel civm in grid.Items)

      // Validating the employee here is needed because covered individual data feeds
      // employee-level results. The error flag is then recomputed from the updated individuals.
      ValidationManager.Instance.ValidateEmployeeData(this.m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);
      EmployeeUiShared.ResetSelectedEmployeeHasCoveredIndividualErrors();
      }  // private void coveredIndividualColumnPaste()



    private void CoveredIndividualRowCut_Click(object sender, RoutedEventArgs e)
      {
      coveredIndividualRowCut();
      }

    /// <summary>
    /// Puts the selected rows on the clipboard first, then blanks them. The copy keeps every
    /// column, but the blanking touches only enabled fields of rows that are not Void. Unlike
    /// column cut, no syncretize or validation step runs here.
    /// </summary>
    private void coveredIndividualRowCut()
      {
      if (coveredIndividualsGrid.SelectedItems.Count == 0) return;
      coveredIndividualRowCopy();

      // Only the enabled (user input) properties are cleared.
      foreach (CoveredIndividualViewModel civm in coveredIndividualsGrid.SelectedItems)
        {
        if (civm.Entity.AcdStatus == AcaSupport.AcdStatus.Void) continue;

        bool isFirstColumn = false;
        foreach (GridViewColumn column in this.coveredIndividualsGrid.Columns)
          {
          if (!isFirstColumn)
            {
            isFirstColumn = true;
            continue;   // skip first column with row numbers
            }
          string columnBindingPath = RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)column);
          if (!civm.Entity.GetIsDisabledField(columnBindingPath))
            {
            // Each field is set to an empty string, not null.
            civm.Entity.Set(columnBindingPath, "");
            }
          }
        }  // foreach (CoveredIndividualViewModel civm in coveredIndividualsGrid.SelectedItems)
      }


    private void CoveredIndividualRowCopy_Click(object sender, RoutedEventArgs e)
      {
      coveredIndividualRowCopy();
      }

    /// <summary>
    /// Builds one line per selected row, ending in "\n", from every column except the first. Each
    /// cell is followed by a tab, so a row of cells A and B becomes "A\tB\t\n".
    /// </summary>
    private void coveredIndividualRowCopy()
      {
      StringBuilder sb = new StringBuilder();

      // Iterating the grid items preserves the natural order of the Covered Individuals.
      foreach (CoveredIndividualViewModel civm in coveredIndividualsGrid.Items)
        {
        // Selection order is ignored. Rows come out in grid order, whatever order they were
        // selected in.
        if (!coveredIndividualsGrid.SelectedItems.Contains(civm)) continue;

        bool isFirstColumn = false;
        foreach (GridViewColumn column in this.coveredIndividualsGrid.Columns)
          {
          if (!isFirstColumn)
            {
            isFirstColumn = true;
            continue;   // skip first column with row numbers
            }
          string columnBindingPath = RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)column);
          object cellProperty = civm.Entity.Get(columnBindingPath);
          if (cellProperty == null) cellProperty = "";      //Null values are not allowed for Excel paste
          sb.Append(cellProperty);
          // The trailing tab after the last cell leaves one extra empty field when the line is
          // split. Row paste drops it once it runs out of columns.
          sb.Append("\t");
          } // foreach (GridViewColumn column
        sb.Append("\n");
        }

      Clipboard.SetDataObject(sb.ToString());
      }


    private void CoveredIndividualRowPaste_Click(object sender, RoutedEventArgs e)
      {
      coveredIndividualRowPaste();
      }

    /// <summary>
    /// Pastes only the first clipboard line into the single SelectedItem of the covered individual
    /// grid. Any further lines and any other selected rows are ignored.
    /// </summary>
    private void coveredIndividualRowPaste()
      {
      List<string> rows = Clipboard.GetText()
                                   .Replace("\r", "")     // remove Windows-style CR (work with Unix-style LF)
                                   .Split("\n".ToCharArray()).ToList();
      if (rows.Count == 0) return;
      string row = rows[0];
      // Blank or whitespace-only first lines paste nothing. This keeps a paste from blanking every
      // field.
      if (string.IsNullOrWhiteSpace(row)) return;

      // The cast assumes a row is selected. Paste only dispatches here when SelectedItems is not
      // empty.
      CoveredIndividualViewModel civm = (CoveredIndividualViewModel)coveredIndividualsGrid.SelectedItem;
      if (civm.Entity.AcdStatus == AcaSupport.AcdStatus.Void) return;
      List<string> values = row.Split("\t".ToCharArray()).ToList();
      if (values.Count == 0) return;
      int index = 0;

      bool isFirstColumn = false;
      foreach (GridViewColumn column in coveredIndividualsGrid.Columns)
        {
        if (!isFirstColumn)
          {
          isFirstColumn = true;
          continue;   // skip the first column which has the selection checkbox
          }
        // Extra columns beyond the supplied values keep their old values. Extra values beyond the
        // columns are dropped.
        if (index >= values.Count) break;
        string columnBindingPath = RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)column);
        // Disabled fields use up a value without being set, so each value stays with its own
        // column.
        string value = values[index++];
        if (!civm.Entity.GetIsDisabledField(columnBindingPath))
          civm.Entity.Set(columnBindingPath, value);
        }
      }



    private void CoveredIndividualRowInsert_Click(object sender, RoutedEventArgs e)
      {
      this.AddCoveredIndividual();
      }



    private void CoveredIndividualRowDelete_Click(object sender, RoutedEventArgs e)
      {
      this.RemoveSelectedCoveredIndividual();
      }


    // Edit Mode allows for Column cut or covered individual cut (single/multiple rows)
    // Correct Mode only allows for covered individual cut - no associated system menus, so use context menu
    private void CoveredIndividualRowContextMenu_Opened(object sender, RoutedEventArgs e)
      {
      // Right-clicking a row number selects that row, unless it is already part of a multi-row
      // selection, which is then left as it is.
      ContextMenu cm = (ContextMenu)sender;
      RowNumberPresenter srcControl = (RowNumberPresenter)cm.PlacementTarget;
      object civm = ((GridViewCell)srcControl.Parent).ParentRow.Item;
      CoveredIndividualViewModel selectedCivm = (CoveredIndividualViewModel)civm;

      if (!coveredIndividualsGrid.SelectedItems.Contains(civm))
        coveredIndividualsGrid.SelectedItem = civm;

      var ci = (CoveredIndividual)selectedCivm.CoveredIndividual;

      MenuItem cutMenuItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(cm, "coveredIndividualCutMenuItem");
      // Cut, copy and paste are disabled on the row that represents the employee themself, and
      // enabled on every other row.
      cutMenuItem.IsEnabled = ! ci.IsEmployee;

      MenuItem copyMenuItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(cm, "coveredIndividualCopyMenuItem");
      copyMenuItem.IsEnabled = ! ci.IsEmployee;

      MenuItem pasteMenuItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(cm, "coveredIndividualPasteMenuItem");
      pasteMenuItem.IsEnabled = ! ci.IsEmployee;
      }


    private void CoveredIndividualColumnCut_Click(object sender, RoutedEventArgs e)
      {
      coveredIndividualColumnCut();
      }

    /// <summary>
    /// Copies the column first, so the clipboard holds the values before they are blanked. Only
    /// enabled, non-Void rows that are not the employee's own are blanked, and each blanked row is
    /// validated. The employee is then validated once.
    /// </summary>
    private void coveredIndividualColumnCut()
      {
      coveredIndividualColumnCopy();

      string columnBindingPath = RadGridViewUtility.GetColumnPath(CoveredIndividualGridColumnManager.Selector.SelectedColumns.First());
      var grd = (RadGridView)((GridViewColumn)(CoveredIndividualGridColumnManager.Selector.SelectedColumns.First())).DataControl;
      foreach (CoveredIndividualViewModel civm in grd.Items)
        {
        // Only the user input properties are available for cut.
        if (!((CoveredIndividual)civm.Entity).IsEmployee &&
            !civm.Entity.GetIsDisabledField(columnBindingPath) &&
            civm.Entity.AcdStatus != AcaSupport.AcdStatus.Void)
          {
          civm.Entity.Set(columnBindingPath, "");
          ValidationManager.Instance.ValidateCoveredIndividualData(WindowVm.CompanyVm.Company, WindowVm.SelectedEmployee.Employee, civm.CoveredIndividual);
          }
        }  // foreach (CoveredIndividualViewModel civm in grd.Items)
      ValidationManager.Instance.ValidateEmployeeData(this.m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);
      EmployeeUiShared.ResetSelectedEmployeeHasCoveredIndividualErrors();
      }  // private void coveredIndividualColumnCut()


    /// <summary>
    /// A click on the header label is handed to the column manager through the header cell that
    /// contains the label.
    /// </summary>
    private void CoveredIndividualHeader_Click(object sender, MouseButtonEventArgs e)
      {
      CoveredIndividualGridColumnManager.OnColumnHeaderClick((GridViewHeaderCell)((Label)sender).Parent);
      }


    //
    // Validation on selection change in covered individual grid:  This is needed since all
    // of the Covered Indivduals "Get" too much data from Employee:
    //  1. aggregating totals for read-only Line 16 fields and IsHasLengthOfService selection
    //  2. the "Monthly" columns in Correction Mode
    //  3. anything validating the employee (ErrorImages is one example) which in turn copies
    //     many error codes back into the Covered Individuals
    //
    private void CoveredIndividualsGrid_SelectedCellsChanged(object sender, GridViewSelectedCellsChangedEventArgs e)
      {
      // Returns early while a column is being selected, and while either guard flag shows that
      // this handler or setToRowSelectionMode2 is changing the selection. This stops re-entrant
      // events from undoing a column selection or repeating validation.
      if (CoveredIndividualGridColumnManager.Selector.IsSelectingColumn) return;
      if (m_isResettingSelectionUnit) return;
      if (m_isResettingSelectedCoveredIndividual) return;

      // Clear previously selected column names
      CoveredIndividualGridColumnManager.Selector.SelectedColumns.Clear();

      CoveredIndividualViewModel newCov = null;
      CoveredIndividualViewModel oldCov = null;
      // Only the first removed and first added cells are looked at. Their rows give the old and
      // new covered individual.
      if (e.RemovedCells.Count > 0 && e.RemovedCells[0] != null)
        {
        oldCov = (CoveredIndividualViewModel)e.RemovedCells[0].Item;
        }
      if (e.AddedCells.Count > 0)
        {
        newCov = (CoveredIndividualViewModel)e.AddedCells[0].Item;
        }

      // The row being left is only validated if it is still in the list, is truly being left, and
      // was not already handled as the previous event's old row. This avoids validating a deleted
      // individual or validating one twice.
      if (oldCov != null &&
          WindowVm.CoveredIndividuals.Contains(oldCov) &&
          newCov != oldCov &&
          oldCov != m_previouslySelectedCoveredIndividual)
        {
        EntityDefManager.Instance.RunSyncretizeHandlers(oldCov.CoveredIndividual);
        ValidationManager.Instance.ValidateCoveredIndividualData(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee, oldCov.CoveredIndividual);
        ValidationManager.Instance.ValidateEmployeeData(m_acaDoc.Company, WindowVm.SelectedEmployee.Employee);
        }
      // The old row is stored even when it was not validated, so the next event compares against
      // it.
      m_previouslySelectedCoveredIndividual = oldCov;

      // The flag stays set until after SelectedCoveredIndividual is assigned, so events raised by
      // these changes return early above.
      m_isResettingSelectedCoveredIndividual = true;

      // Tell C.I.Grid to switch back to row selection.
      if (!setToRowSelectionMode2())
        WindowVm.SelectedCoveredIndividual = null;      // Force a change notification (see WindowViewModel.SelectedCoveredIndividual)

      // This can be null when no cell was added, which clears the view model selection.
      WindowVm.SelectedCoveredIndividual = newCov;

      m_isResettingSelectedCoveredIndividual = false;
      }


    /// <summary>
    /// Puts the covered individual grid back into full-row selection under the
    /// m_isResettingSelectionUnit guard. Returns false when it changed the unit or mode, and true
    /// when it left them alone.
    /// </summary>
    bool setToRowSelectionMode2()
      {
      bool unitAndModeUnchanged = true;
      if (this.coveredIndividualsGrid.SelectionUnit != GridViewSelectionUnit.FullRow ||
          this.coveredIndividualsGrid.SelectionMode != SelectionMode.Single)
        {
        m_isResettingSelectionUnit = true;
        this.coveredIndividualsGrid.SelectionUnit = GridViewSelectionUnit.FullRow;
        this.coveredIndividualsGrid.SelectionMode = SelectionMode.Extended;
        m_isResettingSelectionUnit = false;
        unitAndModeUnchanged = false;
        }
      return unitAndModeUnchanged;
      }


    /// <summary>
    /// Right-clicking a header that is not already selected selects that column first, so the menu
    /// always acts on the clicked column.
    /// </summary>
    private void CoveredIndividualColumnContextMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e)
      {
      Label srcControl = (Label)sender;
      GridViewBoundColumnBase column = ((GridViewHeaderCell)srcControl.Parent).DataColumn;
      if (!CoveredIndividualGridColumnManager.Selector.SelectedColumns.Contains(column))
        {
        CoveredIndividualGridColumnManager.OnColumnHeaderClick((GridViewHeaderCell)srcControl.Parent);
        }

      MenuItem selectDeselectMenuItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(srcControl.ContextMenu, "coveredIndividualSelectDeselectMenuItem");
      // The select/deselect item is shown only for bool columns. The type is taken from the first
      // covered individual's value, and with no rows, or a null value there, the item is hidden.
      if (WindowVm.CoveredIndividuals.Count == 0)
        {
        selectDeselectMenuItem.Visibility = Visibility.Collapsed;
        }
      else
        {
        string columnPath = RadGridViewUtility.GetColumnPath(column);
        object value = WindowVm.CoveredIndividuals[0].Entity.Get(columnPath);
        if (value == null || value.GetType() != typeof(bool))
          {
          selectDeselectMenuItem.Visibility = Visibility.Collapsed;
          }
        else
          {
          selectDeselectMenuItem.Visibility = Visibility.Visible;
          }
        }
      }


    #endregion // covered individual grid code

    #region Nav Buttons on Toolbar

    /// <summary>
    /// Each navigation button does nothing when no employee is selected or the list is empty. After
    /// moving, it scrolls leftGrid so the new selection is visible.
    /// </summary>
    private void FirstEmployeeButton_Click(object sender, System.Windows.RoutedEventArgs e)
      {
      if (this.WindowVm.SelectedEmployee == null || this.WindowVm.Employees.Count == 0) return;
      this.WindowVm.SelectedEmployee = this.WindowVm.Employees[0];
      this.leftGrid.ScrollIntoView(this.WindowVm.SelectedEmployee);
      }

    private void PrevEmployeeButton_Click(object sender, System.Windows.RoutedEventArgs e)
      {
      if (this.WindowVm.SelectedEmployee == null || this.WindowVm.Employees.Count == 0) return;
      int index = this.WindowVm.Employees.IndexOf(this.WindowVm.SelectedEmployee);
      // Previous stops at the first employee, and Next stops at the last, so neither wraps around.
      if (index == 0) return;
      this.WindowVm.SelectedEmployee = this.WindowVm.Employees[index-1];
      this.leftGrid.ScrollIntoView(this.WindowVm.SelectedEmployee);
      }

    private void NextEmployeeButton_Click(object sender, System.Windows.RoutedEventArgs e)
      {
      if (this.WindowVm.SelectedEmployee == null || this.WindowVm.Employees.Count == 0) return;
      int index = this.WindowVm.Employees.IndexOf(this.WindowVm.SelectedEmployee);
      if (index == this.WindowVm.Employees.Count-1) return;
      this.WindowVm.SelectedEmployee = this.WindowVm.Employees[index+1];
      this.leftGrid.ScrollIntoView(this.WindowVm.SelectedEmployee);
      }

    private void LastEmployeeButton_Click(object sender, System.Windows.RoutedEventArgs e)
      {
      if (this.WindowVm.SelectedEmployee == null || this.WindowVm.Employees.Count == 0) return;
      this.WindowVm.SelectedEmployee = this.WindowVm.Employees[this.WindowVm.Employees.Count - 1];
      this.leftGrid.ScrollIntoView(this.WindowVm.SelectedEmployee);
      }

    #endregion


		/// <summary>
		/// Blocks every Ctrl+key shortcut except select all, copy, paste, cut and undo by marking
		/// it handled before the grid sees it. Keys pressed without Ctrl are never touched.
		/// </summary>
		private void grid_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if ((Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.Control)
				return;
			switch (e.Key)
			{
				case Key.A: // select all
				case Key.C: // copy
				case Key.V: // paste
				case Key.X: // cut
				case Key.Z: // undo
					return;
				default:
					e.Handled = true;
					return;
			}
		}

		// This event fires whenever a row is putInEditMode, ie, whenever the
		// grid is entered

		private void grid_PreparingCellForEdit(object sender, GridViewPreparingCellForEditEventArgs e)
		{
			// A cell counts as an error cell when its background is the same object as one of the
			// two error brush resources. The check compares references, not colours.
			bool isErrCell = false;

			// Don't allow number formatting issues to result in a disabled grid entry
			// There is a downstream handler to prevent non-numeric data from entered elsewhere
			var parent = ParentOfTypeExtensions.ParentOfType<GridViewCell>(e.EditingElement);
			if (parent != null)
      {
			// Edits on Void rows are cancelled and the cell is taken out of edit mode.
			if (((EntityViewModel) parent.DataContext).Entity.AcdStatus == AcdStatus.Void)
				{
				e.Cancel = true;
				parent.IsInEditMode = false;
				return;
				}
			var boxBGBrush = (Brush)((Control)parent).Background;
			isErrCell = (null != boxBGBrush) &&
						 ((boxBGBrush == TryFindResource("ErrorBackgroundBrush"))
					|| (boxBGBrush == TryFindResource("HighlightedErrorBackgroundBrush")));
			}

			e.EditingElement.SnapsToDevicePixels = true;

			// Each prepare method returns at once unless the editing element is its control type,
			// so only one of them changes the cell. The order of the three calls does not matter.
			_prepareCheckBoxCell(e, e.EditingElement as CheckBox, parent, isErrCell);
			_prepareTextBoxCell(e, e.EditingElement as TextBox, parent, isErrCell);
			_prepareComboBoxCell(e, e.EditingElement as ComboBox, parent, isErrCell);
		}


		private void _prepareTextBoxCell(GridViewPreparingCellForEditEventArgs e, TextBox textBox, GridViewCell parent, bool isErrCell)
		{
			if (null == textBox) return;
			// The editor gets the cell's row view model as its DataContext, so the forced property
			// change and bindings target the same entity.
			textBox.DataContext = ((FrameworkElement)parent).DataContext;

			// Hack:  Without this code, the cell border containing the red highlight
			// will not update until the user forces the view to update - go into the
			// cell and enter a character.  By forcing the notification event, the red
			// highlight appears/disappears like it should.

			if (isErrCell)
			{
				((EntityViewModel)((FrameworkElement)e.Row).DataContext).Entity.FireForcePropertyChanged(
					RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)parent.Column),
					textBox.Text);
			}

			string gridColumnBindingPath = RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)e.Column);
			textBox.Padding = new Thickness(1, 4, 0, 0);
			// Columns formatted as "0.00" are right-aligned, and all other columns are
			// left-aligned.
			textBox.TextAlignment = ((GridViewBoundColumnBase)e.Column).DataFormatString == "0.00" ? TextAlignment.Right : TextAlignment.Left;
			textBox.FontWeight = FontWeights.Normal;

			// When the text box loses focus, the employee is validated if the column belongs to
			// leftGrid or rightGrid. Otherwise the covered individual is validated.
			textBox.LostFocus += (object s2, RoutedEventArgs e2) =>
			{
				RadGridView grid = (RadGridView)e.Column.DataControl;
				if (grid == this.leftGrid || grid == this.rightGrid)
				{
					validateSelectedEmployee();
				}
				else
				{
					validateSelectedCoveredIndividual();
				}
			};
		}


		private void _prepareComboBoxCell(GridViewPreparingCellForEditEventArgs e, ComboBox comboBox, GridViewCell parent, bool isErrCell)
		{
			if (null == comboBox) return;

			comboBox.DataContext = ((FrameworkElement)parent).DataContext;

			if (isErrCell)
			{
				((EntityViewModel)((FrameworkElement)e.Row).DataContext).Entity.FireForcePropertyChanged(
					RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)parent.Column),
					comboBox.SelectedValue);
			}

			comboBox.Padding = new Thickness(8, 2, 0, 0);
			comboBox.FontWeight = FontWeights.Normal;

			// Validation runs on every selection change, not on focus loss as in the text box
			// case. Its target is chosen by owning grid as there.
			comboBox.SelectionChanged += (object s2, SelectionChangedEventArgs e2) =>
			{
				RadGridView grid = (RadGridView)e.Column.DataControl;
				if (grid == this.leftGrid || grid == this.rightGrid)
				{
					validateSelectedEmployee();
				}
				else
				{
					validateSelectedCoveredIndividual();
				}
      };

			string fieldName = RadGridViewUtility.GetColumnPath(((GridViewCell)parent).DataColumn);
			// Only the CountryCode column gets this item template: the code in a 20-unit-wide
			// block, then " - ", then the text that CountryCodeToCountryNameConverter makes from
			// the same code.
			if (fieldName == "CountryCode")
			{
				FrameworkElementFactory panelElement = new FrameworkElementFactory(typeof(StackPanel));
				panelElement.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
				FrameworkElementFactory txtCode = new FrameworkElementFactory(typeof(TextBlock));
				txtCode.SetValue(TextBlock.WidthProperty, 20.0);
				txtCode.SetBinding(TextBlock.TextProperty, new Binding());
				panelElement.AppendChild(txtCode);
				FrameworkElementFactory txtDash = new FrameworkElementFactory(typeof(TextBlock));
				txtDash.SetValue(TextBlock.TextProperty, " - ");
				panelElement.AppendChild(txtDash);
				FrameworkElementFactory txtDesc = new FrameworkElementFactory(typeof(TextBlock));
				Binding b = new Binding();
				b.Converter = new CountryCodeToCountryNameConverter();
				txtDesc.SetBinding(TextBlock.TextProperty, b);
				panelElement.AppendChild(txtDesc);
				DataTemplate dt = new DataTemplate();
				dt.VisualTree = panelElement;
				comboBox.ItemTemplate = dt;
			}
		}        

		/// <summary>
		/// Sizes and centres the checkbox, lets only the box under the mouse stay in edit mode, and
		/// binds IsChecked so each toggle reaches the entity straight away.
		/// </summary>
		private void _prepareCheckBoxCell(GridViewPreparingCellForEditEventArgs e, CheckBox checkBox, GridViewCell parent, bool isErrCell)
		{
			if (null == checkBox) return;

			checkBox.DataContext = ((FrameworkElement)parent).DataContext;
			checkBox.Margin = new Thickness(1.2, 0, 0, 0);
			checkBox.Width = 14.4;
			checkBox.HorizontalAlignment = HorizontalAlignment.Center;
			checkBox.VerticalAlignment = VerticalAlignment.Stretch;

			// Only the checkbox under the mouse enters edit mode; a grid-wide switch into edit mode
			// (a tab change) is cancelled for the others.
			bool isMouseOver = checkBox.GetIsMouseOverElement(new Thickness(0, 0, -0.4, 0));

			if (isErrCell)
			{
				// On an error cell the click that started the edit is otherwise lost: once rendering
				// is done an unchanged value is toggled and pushed to the source, and a forced
				// property change makes the error highlight be worked out again.
				var oldValue = checkBox.IsChecked.Value;
				this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new Action(() =>
				{
					if (isMouseOver && checkBox.IsChecked == oldValue)
					{
						checkBox.IsChecked = !checkBox.IsChecked;
						checkBox.GetBindingExpression(CheckBox.IsCheckedProperty)?.UpdateSource();
					}
					((EntityViewModel)e.Row.DataContext).Entity.FireForcePropertyChanged(
						RadGridViewUtility.GetColumnPath((GridViewBoundColumnBase)parent.Column),
						checkBox.IsChecked);
				}));
			}

			// Cancelling here means keyboard or tab-driven edit entry on a checkbox cell ends
			// without editing.
			if (!isMouseOver) e.Cancel = true;

			// The 1 key and the X key toggle the box as an extra way to do it from the keyboard.
			checkBox.KeyUp += (object s2, KeyEventArgs e2) =>
			{
				if (e2.Key == Key.D1 || e2.Key == Key.X)
				{
					checkBox.IsChecked = !(checkBox.IsChecked.Value);
				}
			};

			// UpdateSourceTrigger.PropertyChanged writes every toggle to the entity at once,
			// instead of waiting for the editor to lose focus.
			checkBox.SetBinding(CheckBox.IsCheckedProperty, new Binding(((GridViewBoundColumnBase)e.Column).DataMemberBinding.Path.Path) { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });

			// Validation only runs when the box becomes checked. Unchecking does not trigger it
			// here. The target is chosen by owning grid, as in the other editors.
			checkBox.Checked += (object s2, RoutedEventArgs e2) =>
			{
				RadGridView grid = (RadGridView)e.Column.DataControl;
				if (grid == this.leftGrid || grid == this.rightGrid)
				{
					validateSelectedEmployee();
				}
				else
				{
					validateSelectedCoveredIndividual();
				}
			};
		}
  }   // public partial class EmployeeUi
}  // namespace AcaPreparer.F1095C.Y2021
