using AcaPreparer.Client;
using AcaPreparer.Common;
using AcaPreparer.Misc;
using Microsoft.Win32;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using WpfCollectionSelectors.Support.CustomControls;
using Telerik.Windows.Controls.GridView;
using System.ComponentModel;
using System.CodeDom.Compiler;
using System.Diagnostics;
using AcaPreparer.Y2021;
using System.Runtime.CompilerServices;
using System.Windows.Documents;
using System.Xml.XPath;
using System.Configuration.Assemblies;
using System.Security.Cryptography;

namespace AcaPreparer.F1095C.Y2021
{
    public partial class EmployeeUi : IComponentConnector
    {

        #region IComponentConnector
        /// <summary>
        /// Connects the named elements of the layout and their event handlers.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    mainControl = (EmployeeUi)target;
                    mainControl.Loaded += new RoutedEventHandler(mainControl_Loaded);
                    break;

                case 3:
                    ((ContextMenu)target).ContextMenuOpening += new ContextMenuEventHandler(EmployeeColumnContextMenu_ContextMenuOpening);
                    break;

                case 4:
                    ((MenuItem)target).Click += new RoutedEventHandler(EmployeeColumnCut_Click);
                    break;

                case 5:
                    ((MenuItem)target).Click += new RoutedEventHandler(EmployeeColumnCopy_Click);
                    break;

                case 6:
                    ((MenuItem)target).Click += new RoutedEventHandler(EmployeeColumnPaste_Click);
                    break;

                case 7:
                    ((MenuItem)target).Click += new RoutedEventHandler(EmployeeColumnFind_Click);
                    break;

                case 8:
                    ((MenuItem)target).Click += new RoutedEventHandler(EmployeeColumnSort_Click);
                    break;

                case 9:
                    ((MenuItem)target).Click += new RoutedEventHandler(EmployeeColumnImportCsvFile_Click);
                    break;

                case 10:
                    ((MenuItem)target).Click += new RoutedEventHandler(EmployeeColumnSelectDeselectAll_Click);
                    break;

                case 11:
                    ((ContextMenu)target).Opened += new RoutedEventHandler(EmployeeRowContextMenu_Opened);
                    break;

                case 12:
                    ((MenuItem)target).Click += new RoutedEventHandler(EmployeeRowInsert_Click);
                    break;

                case 13:
                    ((MenuItem)target).Click += new RoutedEventHandler(EmployeeRowInsertMultiple_Click);
                    break;

                case 14:
                    ((MenuItem)target).Click += new RoutedEventHandler(EmployeeRowDelete_Click);
                    break;

                case 15:
                    ((MenuItem)target).Click += new RoutedEventHandler(EmployeeRowDeleteMultiple_Click);
                    break;

                case 16:
                    ((ContextMenu)target).ContextMenuOpening += new ContextMenuEventHandler(CoveredIndividualColumnContextMenu_ContextMenuOpening);
                    break;

                case 17:
                    ((MenuItem)target).Click += new RoutedEventHandler(CoveredIndividualColumnCut_Click);
                    break;

                case 18:
                    ((MenuItem)target).Click += new RoutedEventHandler(CoveredIndividualColumnCopy_Click);
                    break;

                case 19:
                    ((MenuItem)target).Click += new RoutedEventHandler(CoveredIndividualColumnPaste_Click);
                    break;

                case 20:
                    ((MenuItem)target).Click += new RoutedEventHandler(CoveredIndividualColumnSelectDeselectAll);
                    break;

                case 21:
                    ((ContextMenu)target).Opened += new RoutedEventHandler(CoveredIndividualRowContextMenu_Opened);
                    break;

                case 22:
                    ((MenuItem)target).Click += new RoutedEventHandler(CoveredIndividualRowCut_Click);
                    break;

                case 23:
                    ((MenuItem)target).Click += new RoutedEventHandler(CoveredIndividualRowCopy_Click);
                    break;

                case 24:
                    ((MenuItem)target).Click += new RoutedEventHandler(CoveredIndividualRowPaste_Click);
                    break;

                case 25:
                    ((MenuItem)target).Click += new RoutedEventHandler(CoveredIndividualRowInsert_Click);
                    break;

                case 26:
                    ((MenuItem)target).Click += new RoutedEventHandler(CoveredIndividualRowAddMultiple_Click);
                    break;

                case 27:
                    ((MenuItem)target).Click += new RoutedEventHandler(CoveredIndividualRowDelete_Click);
                    break;

                case 28:
                    ((MenuItem)target).Click += new RoutedEventHandler(CoveredIndividualRowDeleteMultiple_Click);
                    break;

                case 29:
                    leftGrid = (MyGrid)target;
                    break;

                case 30:
                    ssnColumn = (SsnDataColumn)target;
                    break;

                case 31:
                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(EmployeeHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(EmployeeColumnContextMenu_ContextMenuOpening);
                    break;

                case 32:
                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(EmployeeHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(EmployeeColumnContextMenu_ContextMenuOpening);
                    break;

                case 33:
                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(EmployeeHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(EmployeeColumnContextMenu_ContextMenuOpening);
                    break;

                case 34:
                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(EmployeeHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(EmployeeColumnContextMenu_ContextMenuOpening);
                    break;

                case 35:
                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(EmployeeHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(EmployeeColumnContextMenu_ContextMenuOpening);
                    break;

                case 36:
                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(EmployeeHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(EmployeeColumnContextMenu_ContextMenuOpening);
                    break;

                case 37:
                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(EmployeeHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(EmployeeColumnContextMenu_ContextMenuOpening);
                    break;

                case 38:
                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(EmployeeHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(EmployeeColumnContextMenu_ContextMenuOpening);
                    break;

                case 39:
                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(EmployeeHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(EmployeeColumnContextMenu_ContextMenuOpening);
                    break;

                case 40:
                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(EmployeeHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(EmployeeColumnContextMenu_ContextMenuOpening);
                    break;

                case 41:
                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(EmployeeHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(EmployeeColumnContextMenu_ContextMenuOpening);
                    break;

                case 42:
                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(EmployeeHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(EmployeeColumnContextMenu_ContextMenuOpening);
                    break;

                case 43:
                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(EmployeeHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(EmployeeColumnContextMenu_ContextMenuOpening);
                    break;

                case 44:
                    selfInsuredColumn = (MyGridViewCheckBoxColumn)target;
                    break;

                case 45:
                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(EmployeeHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(EmployeeColumnContextMenu_ContextMenuOpening);
                    break;

                case 46:
                    coveredIndividualsColumn = (MyGridViewHasChangedColumn)target;
                    break;

                case 47:
                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(EmployeeHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(EmployeeColumnContextMenu_ContextMenuOpening);
                    break;

                case 48:
                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(EmployeeHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(EmployeeColumnContextMenu_ContextMenuOpening);
                    break;

                case 49:
                    emailAddressColumn = (MyGridViewDataColumn)target;
                    break;

                case 50:
                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(EmployeeHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(EmployeeColumnContextMenu_ContextMenuOpening);
                    break;

                case 51:
                    sortByColumn = (MyGridViewDataColumn)target;
                    break;

                case 52:
                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(EmployeeHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(EmployeeColumnContextMenu_ContextMenuOpening);
                    break;

                case 53:
                    employeeIdColumn = (MyGridViewDataColumn)target;
                    break;

                case 54:
                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(EmployeeHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(EmployeeColumnContextMenu_ContextMenuOpening);
                    break;

                case 55:
                    rightGrid = (MyGrid)target;
                    break;

                case 56:
                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(EmployeeHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(EmployeeColumnContextMenu_ContextMenuOpening);
                    break;

                case 57:
                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(EmployeeHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(EmployeeColumnContextMenu_ContextMenuOpening);
                    break;

                case 58:
                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(EmployeeHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(EmployeeColumnContextMenu_ContextMenuOpening);
                    break;

                case 59:
                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(EmployeeHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(EmployeeColumnContextMenu_ContextMenuOpening);
                    break;

                case 60:
                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(EmployeeHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(EmployeeColumnContextMenu_ContextMenuOpening);
                    break;

                case 61:
                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(EmployeeHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(EmployeeColumnContextMenu_ContextMenuOpening);
                    break;

                case 62:
                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(EmployeeHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(EmployeeColumnContextMenu_ContextMenuOpening);
                    break;

                case 63:
                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(EmployeeHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(EmployeeColumnContextMenu_ContextMenuOpening);
                    break;

                case 64:
                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(EmployeeHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(EmployeeColumnContextMenu_ContextMenuOpening);
                    break;

                case 65:
                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(EmployeeHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(EmployeeColumnContextMenu_ContextMenuOpening);
                    break;

                case 66:
                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(EmployeeHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(EmployeeColumnContextMenu_ContextMenuOpening);
                    break;

                case 67:
                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(EmployeeHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(EmployeeColumnContextMenu_ContextMenuOpening);
                    break;

                case 68:
                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(EmployeeHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(EmployeeColumnContextMenu_ContextMenuOpening);
                    break;

                case 69:
                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(EmployeeHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(EmployeeColumnContextMenu_ContextMenuOpening);
                    break;

                case 70:
                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(EmployeeHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(EmployeeColumnContextMenu_ContextMenuOpening);
                    break;

                case 71:
                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(EmployeeHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(EmployeeColumnContextMenu_ContextMenuOpening);
                    break;

                case 72:
                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(EmployeeHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(EmployeeColumnContextMenu_ContextMenuOpening);
                    break;

                case 73:
                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(EmployeeHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(EmployeeColumnContextMenu_ContextMenuOpening);
                    break;

                case 74:
                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(EmployeeHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(EmployeeColumnContextMenu_ContextMenuOpening);
                    break;

                case 75:
                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(EmployeeHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(EmployeeColumnContextMenu_ContextMenuOpening);
                    break;

                case 76:
                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(EmployeeHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(EmployeeColumnContextMenu_ContextMenuOpening);
                    break;

                case 77:
                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(EmployeeHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(EmployeeColumnContextMenu_ContextMenuOpening);
                    break;

                case 78:
                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(EmployeeHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(EmployeeColumnContextMenu_ContextMenuOpening);
                    break;

                case 79:
                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(EmployeeHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(EmployeeColumnContextMenu_ContextMenuOpening);
                    break;

                case 80:
                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(EmployeeHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(EmployeeColumnContextMenu_ContextMenuOpening);
                    break;

                case 81:
                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(EmployeeHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(EmployeeColumnContextMenu_ContextMenuOpening);
                    break;

                case 82:
                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(EmployeeHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(EmployeeColumnContextMenu_ContextMenuOpening);
                    break;

                case 83:
                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(EmployeeHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(EmployeeColumnContextMenu_ContextMenuOpening);
                    break;

                case 84:
                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(EmployeeHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(EmployeeColumnContextMenu_ContextMenuOpening);
                    break;

                case 85:
                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(EmployeeHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(EmployeeColumnContextMenu_ContextMenuOpening);
                    break;

                case 86:
                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(EmployeeHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(EmployeeColumnContextMenu_ContextMenuOpening);
                    break;

                case 87:
                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(EmployeeHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(EmployeeColumnContextMenu_ContextMenuOpening);
                    break;

                case 88:
                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(EmployeeHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(EmployeeColumnContextMenu_ContextMenuOpening);
                    break;

                case 89:
                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(EmployeeHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(EmployeeColumnContextMenu_ContextMenuOpening);
                    break;

                case 90:
                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(EmployeeHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(EmployeeColumnContextMenu_ContextMenuOpening);
                    break;

                case 91:
                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(EmployeeHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(EmployeeColumnContextMenu_ContextMenuOpening);
                    break;

                case 92:
                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(EmployeeHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(EmployeeColumnContextMenu_ContextMenuOpening);
                    break;

                case 93:
                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(EmployeeHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(EmployeeColumnContextMenu_ContextMenuOpening);
                    break;

                case 94:
                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(EmployeeHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(EmployeeColumnContextMenu_ContextMenuOpening);
                    break;

                case 95:
                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(EmployeeHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(EmployeeColumnContextMenu_ContextMenuOpening);
                    break;

                case 96:
                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(EmployeeHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(EmployeeColumnContextMenu_ContextMenuOpening);
                    break;

                case 97:
                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(EmployeeHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(EmployeeColumnContextMenu_ContextMenuOpening);
                    break;

                case 98:
                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(EmployeeHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(EmployeeColumnContextMenu_ContextMenuOpening);
                    break;

                case 99:
                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(EmployeeHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(EmployeeColumnContextMenu_ContextMenuOpening);
                    break;

                case 100:
                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(EmployeeHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(EmployeeColumnContextMenu_ContextMenuOpening);
                    break;

                case 101:
                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(EmployeeHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(EmployeeColumnContextMenu_ContextMenuOpening);
                    break;

                case 102:
                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(EmployeeHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(EmployeeColumnContextMenu_ContextMenuOpening);
                    break;

                case 103:
                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(EmployeeHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(EmployeeColumnContextMenu_ContextMenuOpening);
                    break;
                case 104:

                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(EmployeeHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(EmployeeColumnContextMenu_ContextMenuOpening);
                    break;

                case 105:
                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(EmployeeHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(EmployeeColumnContextMenu_ContextMenuOpening);
                    break;

                case 106:
                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(EmployeeHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(EmployeeColumnContextMenu_ContextMenuOpening);
                    break;

                case 107:
                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(EmployeeHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(EmployeeColumnContextMenu_ContextMenuOpening);
                    break;

                case 108:
                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(EmployeeHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(EmployeeColumnContextMenu_ContextMenuOpening);
                    break;

                case 109:
                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(EmployeeHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(EmployeeColumnContextMenu_ContextMenuOpening);
                    break;

                case 110:
                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(EmployeeHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(EmployeeColumnContextMenu_ContextMenuOpening);
                    break;

                case 111:
                    tabControl = (TabControl)target;
                    tabControl.SelectionChanged += new SelectionChangedEventHandler(TabControl_TabChanged);
                    break;

                case 112:
                    employeeEntryTab = (TabItem)target;
                    employeeEntryTab.Loaded += new RoutedEventHandler(EmployeeEntryTab_Loaded);
                    break;

                case 114:
                    ssnTextbox = (TextBox)target;
                    ssnTextbox.LostFocus += new RoutedEventHandler(SsnTextbox_LostFocus);
                    break;

                case 115:
                    employeeIdLabel = (TextBlock)target;
                    break;

                case 116:
                    employeeIdTextbox = (TextBox)target;
                    employeeIdTextbox.LostFocus += new RoutedEventHandler(DefaultEmployeeTextbox_LostFocus);
                    break;

                case 117:
                    groupIdLabel = (TextBlock)target;
                    break;

                case 118:
                    groupIdTextbox = (TextBox)target;
                    groupIdTextbox.LostFocus += new RoutedEventHandler(DefaultEmployeeTextbox_LostFocus);
                    break;

                case 119:
                    selfInsuredCheckBox = (CheckBox)target;
                    selfInsuredCheckBox.Checked += new RoutedEventHandler(SelfInsuredCheckBox_Checked);
                    selfInsuredCheckBox.Unchecked += new RoutedEventHandler(SelfInsuredCheckBox_Unchecked);
                    break;

                case 120:
                    outerIndicator = (Border)target;
                    break;

                case 121:
                    txbCoveredIndCount = (TextBlock)target;
                    break;

                case 122:
                    ((TextBox)target).LostFocus += new RoutedEventHandler(DefaultEmployeeTextbox_LostFocus);
                    break;

                case 123:
                    ((TextBox)target).LostFocus += new RoutedEventHandler(DefaultEmployeeTextbox_LostFocus);
                    break;

                case 124:
                    ((TextBox)target).LostFocus += new RoutedEventHandler(DefaultEmployeeTextbox_LostFocus);
                    break;

                case 125:
                    ((TextBox)target).LostFocus += new RoutedEventHandler(DefaultEmployeeTextbox_LostFocus);
                    break;

                case 126:
                    ((TextBox)target).LostFocus += new RoutedEventHandler(DefaultEmployeeTextbox_LostFocus);
                    break;

                case 127:
                    ((TextBox)target).LostFocus += new RoutedEventHandler(DefaultEmployeeTextbox_LostFocus);
                    break;

                case 128:
                    ((TextBox)target).LostFocus += new RoutedEventHandler(DefaultEmployeeTextbox_LostFocus);
                    break;

                case 129:
                    ((ComboBox)target).SelectionChanged += new SelectionChangedEventHandler(DefaultEmployeeCombobox_SelectionChanged);
                    break;

                case 130:
                    ((TextBox)target).LostFocus += new RoutedEventHandler(DefaultEmployeeTextbox_LostFocus);
                    break;

                case 131:
                    ((TextBox)target).LostFocus += new RoutedEventHandler(DefaultEmployeeTextbox_LostFocus); 
                    break;

                case 132:
                    ((TextBox)target).LostFocus += new RoutedEventHandler(ZipCodeTextBox_LostFocus);
                    break;

                case 133:
                    ((ComboBox)target).SelectionChanged += new SelectionChangedEventHandler(DefaultEmployeeTextbox_LostFocus);
                    break;

                case 134:
                    ((TextBox)target).LostFocus += new RoutedEventHandler(DefaultEmployeeTextbox_LostFocus);
                    break;

                case 135:
                    ((TextBox)target).LostFocus += new RoutedEventHandler(DefaultEmployeeTextbox_LostFocus);
                    break;

                case 136:
                    cboEmployeeEntry_PlanStartMonth = (ComboBox)target;
                    cboEmployeeEntry_PlanStartMonth.SelectionChanged += new SelectionChangedEventHandler(DefaultEmployeeCombobox_SelectionChanged);
                    break;

                case 137:
                    clcbEmployeeEntry_DestinationStates = (CheckableListComboBox)target;
                    clcbEmployeeEntry_DestinationStates.ItemsSourceChanged += new Action<DependencyPropertyChangedEventArgs>(this.ClcbEmployeeEntry_DestinationStates_ItemsSourceChanged);
                    clcbEmployeeEntry_DestinationStates.DropDownOpened += new EventHandler(this.ClcbEmployeeEntry_DestinationStates_DropDownOpened);
                    clcbEmployeeEntry_DestinationStates.DropDownClosed += new EventHandler(this.ClcbEmployeeEntry_DestinationStates_DropDownClosed);
                    break;                     

                case 142:
                    coveredIndividualsTab = (TabItem)target;
                    coveredIndividualsTab.AddHandler(Selector.SelectedEvent, new RoutedEventHandler(coveredIndividualsTab_Selected));
                    break;

                case 143:
                    coveredIndividualsGrid = (MyGrid)target;
                    break;

                case 144:
                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(CoveredIndividualHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(CoveredIndividualColumnContextMenu_ContextMenuOpening);
                    break;

                case 145:
                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(CoveredIndividualHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(CoveredIndividualColumnContextMenu_ContextMenuOpening);
                    break;

                case 146:
                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(CoveredIndividualHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(CoveredIndividualColumnContextMenu_ContextMenuOpening);
                    break;

                case 147:
                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(CoveredIndividualHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(CoveredIndividualColumnContextMenu_ContextMenuOpening);
                    break;

                case 148:
                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(CoveredIndividualHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(CoveredIndividualColumnContextMenu_ContextMenuOpening);
                    break;

                case 149:
                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(CoveredIndividualHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(CoveredIndividualColumnContextMenu_ContextMenuOpening);
                    break;

                case 150:
                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(CoveredIndividualHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(CoveredIndividualColumnContextMenu_ContextMenuOpening);
                    break;

                case 151:
                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(CoveredIndividualHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(CoveredIndividualColumnContextMenu_ContextMenuOpening);
                    break;

                case 152:
                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(CoveredIndividualHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(CoveredIndividualColumnContextMenu_ContextMenuOpening);
                    break;

                case 153:
                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(CoveredIndividualHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(CoveredIndividualColumnContextMenu_ContextMenuOpening);
                    break;

                case 154:
                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(CoveredIndividualHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(CoveredIndividualColumnContextMenu_ContextMenuOpening);
                    break;

                case 155:
                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(CoveredIndividualHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(CoveredIndividualColumnContextMenu_ContextMenuOpening);
                    break;

                case 156:
                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(CoveredIndividualHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(CoveredIndividualColumnContextMenu_ContextMenuOpening);
                    break;

                case 157:
                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(CoveredIndividualHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(CoveredIndividualColumnContextMenu_ContextMenuOpening);
                    break;

                case 158:
                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(CoveredIndividualHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(CoveredIndividualColumnContextMenu_ContextMenuOpening);
                    break;

                case 159:
                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(CoveredIndividualHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(CoveredIndividualColumnContextMenu_ContextMenuOpening);
                    break;

                case 160:
                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(CoveredIndividualHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(CoveredIndividualColumnContextMenu_ContextMenuOpening);
                    break;

                case 161:
                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(CoveredIndividualHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(CoveredIndividualColumnContextMenu_ContextMenuOpening);
                    break;

                case 162:
                    ((Label)target).MouseLeftButtonUp += new MouseButtonEventHandler(CoveredIndividualHeader_Click);
                    ((Label)target).ContextMenuOpening += new ContextMenuEventHandler(CoveredIndividualColumnContextMenu_ContextMenuOpening);
                    break;

                case 163:
                    ((Hyperlink)target).Click += new RoutedEventHandler(AddCoveredIndividualLink_Click);
                    break;

                case 164:
                    ((Hyperlink)target).Click += new RoutedEventHandler(JumpToCompanyInfoLink_Click);
                    break;

                default:
                    _contentLoaded = true;
                    break;
            }
        }

        #endregion
    }
}
