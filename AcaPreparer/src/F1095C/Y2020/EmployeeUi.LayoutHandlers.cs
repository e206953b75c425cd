/*
 * Attaches the employee form's event handlers, both to its named controls and to menus, headers,
 * text boxes, combo boxes and links passed in by the caller. ConnectLayoutHandlers wires the fixed
 * controls, and each other Connect method points the controls it is given at the class's handler
 * methods. Several controls share one handler, so changing such a handler changes the behaviour of
 * every control wired to it here. Every method only subscribes with +=, so calling one twice for
 * the same control makes its handlers run twice per event.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;

namespace AcaPreparer.F1095C.Y2020
{
	public partial class EmployeeUi
	{
		#region LAYOUT EVENT HANDLERS

		/// <summary>
		/// Wires the named controls of the form; running it a second time on the same instance
		/// would double every subscription.
		/// </summary>
		private void ConnectLayoutHandlers()
		{
			Loaded += mainControl_Loaded;

			tabControl.SelectionChanged += TabControl_TabChanged;
			employeeEntryTab.Loaded += EmployeeEntryTab_Loaded;

			ssnTextbox.LostFocus += SsnTextbox_LostFocus;
			// Employee ID and group ID share the generic employee text box handler, which
			// ConnectEmployeeTextbox and ConnectEmployeeChangeCombobox also attach, while the SSN
			// box has its own.
			employeeIdTextbox.LostFocus += DefaultEmployeeTextbox_LostFocus;
			groupIdTextbox.LostFocus += DefaultEmployeeTextbox_LostFocus;

			// Checked and Unchecked are separate events, so both are needed to react when the box
			// is cleared as well as when it is set.
			selfInsuredCheckBox.Checked += SelfInsuredCheckBox_Checked;
			selfInsuredCheckBox.Unchecked += SelfInsuredCheckBox_Unchecked;

			cboEmployeeEntry_PlanStartMonth.SelectionChanged += DefaultEmployeeCombobox_SelectionChanged;

			clcbEmployeeEntry_DestinationStates.ItemsSourceChanged += ClcbEmployeeEntry_DestinationStates_ItemsSourceChanged;
			clcbEmployeeEntry_DestinationStates.DropDownOpened += ClcbEmployeeEntry_DestinationStates_DropDownOpened;
			clcbEmployeeEntry_DestinationStates.DropDownClosed += ClcbEmployeeEntry_DestinationStates_DropDownClosed;

			// Selector.SelectedEvent is an attached routed event rather than a CLR event on the
			// tab, so it can only be subscribed through AddHandler.
			coveredIndividualsTab.AddHandler(Selector.SelectedEvent,
				new RoutedEventHandler(coveredIndividualsTab_Selected));
		}

		/// <summary>
		/// The column menu reacts to ContextMenuOpening, whereas the row menus below react to
		/// Opened.
		/// </summary>
		private void ConnectEmployeeColumnContextMenu(ContextMenu menu, MenuItem cut, MenuItem copy,
			MenuItem paste, MenuItem find, MenuItem sort, MenuItem importCsvFile, MenuItem selectDeselectAll)
		{
			menu.ContextMenuOpening += EmployeeColumnContextMenu_ContextMenuOpening;
			cut.Click += EmployeeColumnCut_Click;
			copy.Click += EmployeeColumnCopy_Click;
			paste.Click += EmployeeColumnPaste_Click;
			find.Click += EmployeeColumnFind_Click;
			sort.Click += EmployeeColumnSort_Click;
			importCsvFile.Click += EmployeeColumnImportCsvFile_Click;
			selectDeselectAll.Click += EmployeeColumnSelectDeselectAll_Click;
		}

		private void ConnectEmployeeRowContextMenu(ContextMenu menu, MenuItem insert, MenuItem insertMultiple,
			MenuItem delete, MenuItem deleteMultiple)
		{
			menu.Opened += EmployeeRowContextMenu_Opened;
			insert.Click += EmployeeRowInsert_Click;
			insertMultiple.Click += EmployeeRowInsertMultiple_Click;
			delete.Click += EmployeeRowDelete_Click;
			deleteMultiple.Click += EmployeeRowDeleteMultiple_Click;
		}

		private void ConnectCoveredIndividualColumnContextMenu(ContextMenu menu, MenuItem cut, MenuItem copy,
			MenuItem paste, MenuItem selectDeselectAll)
		{
			menu.ContextMenuOpening += CoveredIndividualColumnContextMenu_ContextMenuOpening;
			cut.Click += CoveredIndividualColumnCut_Click;
			copy.Click += CoveredIndividualColumnCopy_Click;
			paste.Click += CoveredIndividualColumnPaste_Click;
			selectDeselectAll.Click += CoveredIndividualColumnSelectDeselectAll;
		}

		private void ConnectCoveredIndividualRowContextMenu(ContextMenu menu, MenuItem cut, MenuItem copy,
			MenuItem paste, MenuItem insert, MenuItem addMultiple, MenuItem delete, MenuItem deleteMultiple)
		{
			menu.Opened += CoveredIndividualRowContextMenu_Opened;
			cut.Click += CoveredIndividualRowCut_Click;
			copy.Click += CoveredIndividualRowCopy_Click;
			paste.Click += CoveredIndividualRowPaste_Click;
			insert.Click += CoveredIndividualRowInsert_Click;
			addMultiple.Click += CoveredIndividualRowAddMultiple_Click;
			delete.Click += CoveredIndividualRowDelete_Click;
			deleteMultiple.Click += CoveredIndividualRowDeleteMultiple_Click;
		}

		private void ConnectEmployeeHeader(Label header)
		{
			header.MouseLeftButtonUp += EmployeeHeader_Click;
			// Right-clicking the header runs the same opening handler as the column menu.
			header.ContextMenuOpening += EmployeeColumnContextMenu_ContextMenuOpening;
		}

		private void ConnectCoveredIndividualHeader(Label header)
		{
			header.MouseLeftButtonUp += CoveredIndividualHeader_Click;
			header.ContextMenuOpening += CoveredIndividualColumnContextMenu_ContextMenuOpening;
		}

		private void ConnectEmployeeTextbox(TextBox textbox)
		{
			textbox.LostFocus += DefaultEmployeeTextbox_LostFocus;
		}

		private void ConnectEmployeeCombobox(ComboBox combobox)
		{
			combobox.SelectionChanged += DefaultEmployeeCombobox_SelectionChanged;
		}

		/// <summary>
		/// Sends SelectionChanged to the text box LostFocus handler, so picking an item follows the
		/// same path as leaving an employee text box; this compiles because that handler's
		/// signature fits both delegate types.
		/// </summary>
		private void ConnectEmployeeChangeCombobox(ComboBox combobox)
		{
			combobox.SelectionChanged += DefaultEmployeeTextbox_LostFocus;
		}

		private void ConnectZipCodeTextbox(TextBox textbox)
		{
			textbox.LostFocus += ZipCodeTextBox_LostFocus;
		}

		private void ConnectLinks(Hyperlink addCoveredIndividualLink, Hyperlink jumpToCompanyInfoLink)
		{
			addCoveredIndividualLink.Click += AddCoveredIndividualLink_Click;
			jumpToCompanyInfoLink.Click += JumpToCompanyInfoLink_Click;
		}

		#endregion
	}
}
