#pragma warning disable 1591

namespace AcaPreparer.F1095C.Y2023 {
    
    
    /// <summary>
    /// EmployeeUi
    /// </summary>
    public partial class EmployeeUi : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands")]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.mainControl = ((AcaPreparer.F1095C.Y2023.EmployeeUi)(target));
            this.mainControl.Loaded += new System.Windows.RoutedEventHandler(this.mainControl_Loaded);
            return;
            case 3:
            ((System.Windows.Controls.ContextMenu)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.EmployeeColumnContextMenu_ContextMenuOpening);
            return;
            case 4:
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.EmployeeColumnCut_Click);
            return;
            case 5:
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.EmployeeColumnCopy_Click);
            return;
            case 6:
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.EmployeeColumnPaste_Click);
            return;
            case 7:
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.EmployeeColumnFind_Click);
            return;
            case 8:
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.EmployeeColumnSort_Click);
            return;
            case 9:
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.EmployeeColumnImportCsvFile_Click);
            return;
            case 10:
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.EmployeeColumnSelectDeselectAll_Click);
            return;
            case 11:
            ((System.Windows.Controls.ContextMenu)(target)).Opened += new System.Windows.RoutedEventHandler(this.EmployeeRowContextMenu_Opened);
            return;
            case 12:
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.EmployeeRowInsert_Click);
            return;
            case 13:
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.EmployeeRowInsertMultiple_Click);
            return;
            case 14:
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.EmployeeRowDelete_Click);
            return;
            case 15:
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.EmployeeRowDeleteMultiple_Click);
            return;
            case 16:
            ((System.Windows.Controls.ContextMenu)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.CoveredIndividualColumnContextMenu_ContextMenuOpening);
            return;
            case 17:
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.CoveredIndividualColumnCut_Click);
            return;
            case 18:
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.CoveredIndividualColumnCopy_Click);
            return;
            case 19:
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.CoveredIndividualColumnPaste_Click);
            return;
            case 20:
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.CoveredIndividualColumnSelectDeselectAll);
            return;
            case 21:
            ((System.Windows.Controls.ContextMenu)(target)).Opened += new System.Windows.RoutedEventHandler(this.CoveredIndividualRowContextMenu_Opened);
            return;
            case 22:
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.CoveredIndividualRowCut_Click);
            return;
            case 23:
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.CoveredIndividualRowCopy_Click);
            return;
            case 24:
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.CoveredIndividualRowPaste_Click);
            return;
            case 25:
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.CoveredIndividualRowInsert_Click);
            return;
            case 26:
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.CoveredIndividualRowAddMultiple_Click);
            return;
            case 27:
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.CoveredIndividualRowDelete_Click);
            return;
            case 28:
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.CoveredIndividualRowDeleteMultiple_Click);
            return;
            case 29:
            this.leftGrid = ((AcaPreparer.Y2023.MyGrid)(target));
            return;
            case 30:
            this.ssnColumn = ((AcaPreparer.F1095C.Y2023.SsnDataColumn)(target));
            return;
            case 31:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.EmployeeHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.EmployeeColumnContextMenu_ContextMenuOpening);
            return;
            case 32:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.EmployeeHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.EmployeeColumnContextMenu_ContextMenuOpening);
            return;
            case 33:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.EmployeeHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.EmployeeColumnContextMenu_ContextMenuOpening);
            return;
            case 34:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.EmployeeHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.EmployeeColumnContextMenu_ContextMenuOpening);
            return;
            case 35:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.EmployeeHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.EmployeeColumnContextMenu_ContextMenuOpening);
            return;
            case 36:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.EmployeeHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.EmployeeColumnContextMenu_ContextMenuOpening);
            return;
            case 37:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.EmployeeHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.EmployeeColumnContextMenu_ContextMenuOpening);
            return;
            case 38:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.EmployeeHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.EmployeeColumnContextMenu_ContextMenuOpening);
            return;
            case 39:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.EmployeeHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.EmployeeColumnContextMenu_ContextMenuOpening);
            return;
            case 40:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.EmployeeHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.EmployeeColumnContextMenu_ContextMenuOpening);
            return;
            case 41:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.EmployeeHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.EmployeeColumnContextMenu_ContextMenuOpening);
            return;
            case 42:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.EmployeeHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.EmployeeColumnContextMenu_ContextMenuOpening);
            return;
            case 43:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.EmployeeHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.EmployeeColumnContextMenu_ContextMenuOpening);
            return;
            case 44:
            this.selfInsuredColumn = ((AcaPreparer.Y2023.MyGridViewCheckBoxColumn)(target));
            return;
            case 45:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.EmployeeHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.EmployeeColumnContextMenu_ContextMenuOpening);
            return;
            case 46:
            this.coveredIndividualsColumn = ((AcaPreparer.Y2023.MyGridViewHasChangedColumn)(target));
            return;
            case 47:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.EmployeeHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.EmployeeColumnContextMenu_ContextMenuOpening);
            return;
            case 48:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.EmployeeHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.EmployeeColumnContextMenu_ContextMenuOpening);
            return;
            case 49:
            this.emailAddressColumn = ((AcaPreparer.Y2023.MyGridViewDataColumn)(target));
            return;
            case 50:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.EmployeeHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.EmployeeColumnContextMenu_ContextMenuOpening);
            return;
            case 51:
            this.sortByColumn = ((AcaPreparer.Y2023.MyGridViewDataColumn)(target));
            return;
            case 52:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.EmployeeHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.EmployeeColumnContextMenu_ContextMenuOpening);
            return;
            case 53:
            this.employeeIdColumn = ((AcaPreparer.Y2023.MyGridViewDataColumn)(target));
            return;
            case 54:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.EmployeeHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.EmployeeColumnContextMenu_ContextMenuOpening);
            return;
            case 55:
            this.rightGrid = ((AcaPreparer.Y2023.MyGrid)(target));
            return;
            case 56:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.EmployeeHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.EmployeeColumnContextMenu_ContextMenuOpening);
            return;
            case 57:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.EmployeeHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.EmployeeColumnContextMenu_ContextMenuOpening);
            return;
            case 58:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.EmployeeHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.EmployeeColumnContextMenu_ContextMenuOpening);
            return;
            case 59:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.EmployeeHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.EmployeeColumnContextMenu_ContextMenuOpening);
            return;
            case 60:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.EmployeeHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.EmployeeColumnContextMenu_ContextMenuOpening);
            return;
            case 61:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.EmployeeHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.EmployeeColumnContextMenu_ContextMenuOpening);
            return;
            case 62:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.EmployeeHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.EmployeeColumnContextMenu_ContextMenuOpening);
            return;
            case 63:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.EmployeeHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.EmployeeColumnContextMenu_ContextMenuOpening);
            return;
            case 64:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.EmployeeHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.EmployeeColumnContextMenu_ContextMenuOpening);
            return;
            case 65:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.EmployeeHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.EmployeeColumnContextMenu_ContextMenuOpening);
            return;
            case 66:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.EmployeeHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.EmployeeColumnContextMenu_ContextMenuOpening);
            return;
            case 67:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.EmployeeHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.EmployeeColumnContextMenu_ContextMenuOpening);
            return;
            case 68:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.EmployeeHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.EmployeeColumnContextMenu_ContextMenuOpening);
            return;
            case 69:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.EmployeeHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.EmployeeColumnContextMenu_ContextMenuOpening);
            return;
            case 70:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.EmployeeHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.EmployeeColumnContextMenu_ContextMenuOpening);
            return;
            case 71:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.EmployeeHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.EmployeeColumnContextMenu_ContextMenuOpening);
            return;
            case 72:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.EmployeeHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.EmployeeColumnContextMenu_ContextMenuOpening);
            return;
            case 73:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.EmployeeHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.EmployeeColumnContextMenu_ContextMenuOpening);
            return;
            case 74:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.EmployeeHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.EmployeeColumnContextMenu_ContextMenuOpening);
            return;
            case 75:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.EmployeeHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.EmployeeColumnContextMenu_ContextMenuOpening);
            return;
            case 76:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.EmployeeHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.EmployeeColumnContextMenu_ContextMenuOpening);
            return;
            case 77:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.EmployeeHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.EmployeeColumnContextMenu_ContextMenuOpening);
            return;
            case 78:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.EmployeeHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.EmployeeColumnContextMenu_ContextMenuOpening);
            return;
            case 79:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.EmployeeHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.EmployeeColumnContextMenu_ContextMenuOpening);
            return;
            case 80:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.EmployeeHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.EmployeeColumnContextMenu_ContextMenuOpening);
            return;
            case 81:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.EmployeeHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.EmployeeColumnContextMenu_ContextMenuOpening);
            return;
            case 82:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.EmployeeHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.EmployeeColumnContextMenu_ContextMenuOpening);
            return;
            case 83:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.EmployeeHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.EmployeeColumnContextMenu_ContextMenuOpening);
            return;
            case 84:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.EmployeeHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.EmployeeColumnContextMenu_ContextMenuOpening);
            return;
            case 85:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.EmployeeHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.EmployeeColumnContextMenu_ContextMenuOpening);
            return;
            case 86:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.EmployeeHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.EmployeeColumnContextMenu_ContextMenuOpening);
            return;
            case 87:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.EmployeeHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.EmployeeColumnContextMenu_ContextMenuOpening);
            return;
            case 88:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.EmployeeHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.EmployeeColumnContextMenu_ContextMenuOpening);
            return;
            case 89:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.EmployeeHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.EmployeeColumnContextMenu_ContextMenuOpening);
            return;
            case 90:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.EmployeeHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.EmployeeColumnContextMenu_ContextMenuOpening);
            return;
            case 91:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.EmployeeHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.EmployeeColumnContextMenu_ContextMenuOpening);
            return;
            case 92:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.EmployeeHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.EmployeeColumnContextMenu_ContextMenuOpening);
            return;
            case 93:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.EmployeeHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.EmployeeColumnContextMenu_ContextMenuOpening);
            return;
            case 94:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.EmployeeHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.EmployeeColumnContextMenu_ContextMenuOpening);
            return;
            case 95:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.EmployeeHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.EmployeeColumnContextMenu_ContextMenuOpening);
            return;
            case 96:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.EmployeeHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.EmployeeColumnContextMenu_ContextMenuOpening);
            return;
            case 97:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.EmployeeHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.EmployeeColumnContextMenu_ContextMenuOpening);
            return;
            case 98:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.EmployeeHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.EmployeeColumnContextMenu_ContextMenuOpening);
            return;
            case 99:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.EmployeeHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.EmployeeColumnContextMenu_ContextMenuOpening);
            return;
            case 100:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.EmployeeHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.EmployeeColumnContextMenu_ContextMenuOpening);
            return;
            case 101:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.EmployeeHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.EmployeeColumnContextMenu_ContextMenuOpening);
            return;
            case 102:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.EmployeeHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.EmployeeColumnContextMenu_ContextMenuOpening);
            return;
            case 103:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.EmployeeHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.EmployeeColumnContextMenu_ContextMenuOpening);
            return;
            case 104:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.EmployeeHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.EmployeeColumnContextMenu_ContextMenuOpening);
            return;
            case 105:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.EmployeeHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.EmployeeColumnContextMenu_ContextMenuOpening);
            return;
            case 106:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.EmployeeHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.EmployeeColumnContextMenu_ContextMenuOpening);
            return;
            case 107:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.EmployeeHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.EmployeeColumnContextMenu_ContextMenuOpening);
            return;
            case 108:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.EmployeeHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.EmployeeColumnContextMenu_ContextMenuOpening);
            return;
            case 109:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.EmployeeHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.EmployeeColumnContextMenu_ContextMenuOpening);
            return;
            case 110:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.EmployeeHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.EmployeeColumnContextMenu_ContextMenuOpening);
            return;
            case 111:
            this.tabControl = ((System.Windows.Controls.TabControl)(target));
            this.tabControl.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.TabControl_TabChanged);
            return;
            case 112:
            this.employeeEntryTab = ((System.Windows.Controls.TabItem)(target));
            this.employeeEntryTab.Loaded += new System.Windows.RoutedEventHandler(this.EmployeeEntryTab_Loaded);
            return;
            case 114:
            this.ssnTextbox = ((System.Windows.Controls.TextBox)(target));
            this.ssnTextbox.LostFocus += new System.Windows.RoutedEventHandler(this.SsnTextbox_LostFocus);
            return;
            case 115:
            this.employeeIdLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 116:
            this.employeeIdTextbox = ((System.Windows.Controls.TextBox)(target));
            this.employeeIdTextbox.LostFocus += new System.Windows.RoutedEventHandler(this.DefaultEmployeeTextbox_LostFocus);
            return;
            case 117:
            this.groupIdLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 118:
            this.groupIdTextbox = ((System.Windows.Controls.TextBox)(target));
            this.groupIdTextbox.LostFocus += new System.Windows.RoutedEventHandler(this.DefaultEmployeeTextbox_LostFocus);
            return;
            case 119:
            this.selfInsuredCheckBox = ((System.Windows.Controls.CheckBox)(target));
            this.selfInsuredCheckBox.Checked += new System.Windows.RoutedEventHandler(this.SelfInsuredCheckBox_Checked);
            this.selfInsuredCheckBox.Unchecked += new System.Windows.RoutedEventHandler(this.SelfInsuredCheckBox_Unchecked);
            return;
            case 120:
            this.outerIndicator = ((System.Windows.Controls.Border)(target));
            return;
            case 121:
            this.txbCoveredIndCount = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 122:
            ((System.Windows.Controls.TextBox)(target)).LostFocus += new System.Windows.RoutedEventHandler(this.DefaultEmployeeTextbox_LostFocus);
            return;
            case 123:
            ((System.Windows.Controls.TextBox)(target)).LostFocus += new System.Windows.RoutedEventHandler(this.DefaultEmployeeTextbox_LostFocus);
            return;
            case 124:
            ((System.Windows.Controls.TextBox)(target)).LostFocus += new System.Windows.RoutedEventHandler(this.DefaultEmployeeTextbox_LostFocus);
            return;
            case 125:
            ((System.Windows.Controls.TextBox)(target)).LostFocus += new System.Windows.RoutedEventHandler(this.DefaultEmployeeTextbox_LostFocus);
            return;
            case 126:
            ((System.Windows.Controls.TextBox)(target)).LostFocus += new System.Windows.RoutedEventHandler(this.DefaultEmployeeTextbox_LostFocus);
            return;
            case 127:
            ((System.Windows.Controls.TextBox)(target)).LostFocus += new System.Windows.RoutedEventHandler(this.DefaultEmployeeTextbox_LostFocus);
            return;
            case 128:
            ((System.Windows.Controls.TextBox)(target)).LostFocus += new System.Windows.RoutedEventHandler(this.DefaultEmployeeTextbox_LostFocus);
            return;
            case 129:
            ((System.Windows.Controls.ComboBox)(target)).SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.DefaultEmployeeCombobox_SelectionChanged);
            return;
            case 130:
            ((System.Windows.Controls.TextBox)(target)).LostFocus += new System.Windows.RoutedEventHandler(this.DefaultEmployeeTextbox_LostFocus);
            return;
            case 131:
            ((System.Windows.Controls.TextBox)(target)).LostFocus += new System.Windows.RoutedEventHandler(this.DefaultEmployeeTextbox_LostFocus);
            return;
            case 132:
            ((System.Windows.Controls.TextBox)(target)).LostFocus += new System.Windows.RoutedEventHandler(this.ZipCodeTextBox_LostFocus);
            return;
            case 133:
            ((System.Windows.Controls.ComboBox)(target)).SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.DefaultEmployeeTextbox_LostFocus);
            return;
            case 134:
            ((System.Windows.Controls.TextBox)(target)).LostFocus += new System.Windows.RoutedEventHandler(this.DefaultEmployeeTextbox_LostFocus);
            return;
            case 135:
            ((System.Windows.Controls.TextBox)(target)).LostFocus += new System.Windows.RoutedEventHandler(this.DefaultEmployeeTextbox_LostFocus);
            return;
            case 136:
            this.cboEmployeeEntry_PlanStartMonth = ((System.Windows.Controls.ComboBox)(target));
            this.cboEmployeeEntry_PlanStartMonth.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.DefaultEmployeeCombobox_SelectionChanged);
            return;
            case 137:
            this.clcbEmployeeEntry_DestinationStates = ((WpfCollectionSelectors.Support.CustomControls.CheckableListComboBox)(target));
            this.clcbEmployeeEntry_DestinationStates.ItemsSourceChanged += new System.Action<System.Windows.DependencyPropertyChangedEventArgs>(this.ClcbEmployeeEntry_DestinationStates_ItemsSourceChanged);
            this.clcbEmployeeEntry_DestinationStates.DropDownOpened += new System.EventHandler(this.ClcbEmployeeEntry_DestinationStates_DropDownOpened);
            this.clcbEmployeeEntry_DestinationStates.DropDownClosed += new System.EventHandler(this.ClcbEmployeeEntry_DestinationStates_DropDownClosed);
            return;
            case 142:
            this.coveredIndividualsTab = ((System.Windows.Controls.TabItem)(target));
            this.coveredIndividualsTab.AddHandler(System.Windows.Controls.Primitives.Selector.SelectedEvent, new System.Windows.RoutedEventHandler(this.coveredIndividualsTab_Selected));
            return;
            case 143:
            this.coveredIndividualsGrid = ((AcaPreparer.Y2023.MyGrid)(target));
            return;
            case 144:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.CoveredIndividualHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.CoveredIndividualColumnContextMenu_ContextMenuOpening);
            return;
            case 145:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.CoveredIndividualHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.CoveredIndividualColumnContextMenu_ContextMenuOpening);
            return;
            case 146:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.CoveredIndividualHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.CoveredIndividualColumnContextMenu_ContextMenuOpening);
            return;
            case 147:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.CoveredIndividualHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.CoveredIndividualColumnContextMenu_ContextMenuOpening);
            return;
            case 148:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.CoveredIndividualHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.CoveredIndividualColumnContextMenu_ContextMenuOpening);
            return;
            case 149:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.CoveredIndividualHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.CoveredIndividualColumnContextMenu_ContextMenuOpening);
            return;
            case 150:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.CoveredIndividualHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.CoveredIndividualColumnContextMenu_ContextMenuOpening);
            return;
            case 151:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.CoveredIndividualHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.CoveredIndividualColumnContextMenu_ContextMenuOpening);
            return;
            case 152:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.CoveredIndividualHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.CoveredIndividualColumnContextMenu_ContextMenuOpening);
            return;
            case 153:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.CoveredIndividualHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.CoveredIndividualColumnContextMenu_ContextMenuOpening);
            return;
            case 154:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.CoveredIndividualHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.CoveredIndividualColumnContextMenu_ContextMenuOpening);
            return;
            case 155:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.CoveredIndividualHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.CoveredIndividualColumnContextMenu_ContextMenuOpening);
            return;
            case 156:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.CoveredIndividualHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.CoveredIndividualColumnContextMenu_ContextMenuOpening);
            return;
            case 157:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.CoveredIndividualHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.CoveredIndividualColumnContextMenu_ContextMenuOpening);
            return;
            case 158:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.CoveredIndividualHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.CoveredIndividualColumnContextMenu_ContextMenuOpening);
            return;
            case 159:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.CoveredIndividualHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.CoveredIndividualColumnContextMenu_ContextMenuOpening);
            return;
            case 160:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.CoveredIndividualHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.CoveredIndividualColumnContextMenu_ContextMenuOpening);
            return;
            case 161:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.CoveredIndividualHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.CoveredIndividualColumnContextMenu_ContextMenuOpening);
            return;
            case 162:
            ((System.Windows.Controls.Label)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.CoveredIndividualHeader_Click);
            ((System.Windows.Controls.Label)(target)).ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.CoveredIndividualColumnContextMenu_ContextMenuOpening);
            return;
            case 163:
            ((System.Windows.Documents.Hyperlink)(target)).Click += new System.Windows.RoutedEventHandler(this.AddCoveredIndividualLink_Click);
            return;
            case 164:
            ((System.Windows.Documents.Hyperlink)(target)).Click += new System.Windows.RoutedEventHandler(this.JumpToCompanyInfoLink_Click);
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
