/*
 * Shows the dashboard window that lists the forms already filed or printed and lets the user pick
 * a next action. The constructor builds a ViewModel from the audit file status, the decision tree
 * and the settings, and binds the window to itself so XAML reaches it through Vm. NextButton_Click
 * branches on whichever option is selected: it hides this window, runs a wizard, dialog or
 * processor, then rebuilds the completed-actions list and shows the window again. The acaFile and
 * acaDoc fields are loaded only when first needed and kept for later actions. Key handlers manage
 * a hidden debug flag and a state-window shortcut.
 */
using AcaSupport;
using AcaSupport.Prototypes;
using AuditFileDLL;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace AcaPreparer
{
	/// <summary>
	/// Interaction logic for DashboardWindow.xaml
	/// </summary>
	public partial class DashboardWindow : Window
	{
		/// <summary>
		/// Set by each new instance, so it refers to the most recently constructed dashboard; the
		/// EACA branch uses it as the owner of its dialog.
		/// </summary>
		public static DashboardWindow Instance { get; set; }
		public ViewModel Vm { get; set; }

		/// <summary>
		/// May be null when the window opens. The EACA and Additional branches deserialize it from
		/// acaFile on first use and cache it here.
		/// </summary>
		AcaDoc acaDoc;
		/// <summary>
		/// May be null when the window opens. It is loaded from the audit file's AefPath on first
		/// use by the EACA, Additional or Corrections actions.
		/// </summary>
		AcaFile acaFile;
		public DashboardWindow(AcaFile acaFile = null, AcaDoc acaDoc = null)
		{
			InitializeComponent();

			this.acaFile = acaFile;
			this.acaDoc = acaDoc;

			Instance = this;

			SetWindowIcon.Run(this);


			// Flags that do not change while the window is open are computed here.
			// AreStateAdditionsPossible receives a null employee list when no document was passed
			// in.
			Vm = new ViewModel()
			{
				FormCompletedActions = new System.Collections.ObjectModel.ObservableCollection<ViewModel.FormCompletedAction>(),
				IsEacaAvailable = AuditFile.Instance.CurrentStatus.Copies.Any(c => c.Type == FilingType.EmployeeForm && c.Efiled),
				FormSeries = BratalinSettings.FormSeries,
				AreFedAdditionsPossible = !AcaDecisionTree.Instance.DidEfileFederal || AcaDecisionTree.Instance.CanReplaceEfileFederal,
				AreStateAdditionsPossible = AcaDecisionTree.Instance.GetAreStateAdditionsPossible(acaDoc?.Company?.Employees),
				AreCorrectionsEnabled = BratalinSettings.AreCorrectionsEnabled,
			};

			// Must run after Vm exists, because it fills Vm.FormCompletedActions in place.
			reloadCompletedActions();


			// Bindings resolve through this window, so XAML paths go through Vm.
			DataContext = this;
		}

		/// <summary>
		/// Rebuilds the list from AuditFile.Instance.CurrentStatus.Copies. Actions that may add
		/// copies call it again before the window is shown.
		/// </summary>
		private void reloadCompletedActions()
		{
			Vm.FormCompletedActions.Clear();
			foreach (var copy in AuditFile.Instance.CurrentStatus.Copies)
			{
				// CompletedDate prefers "eFiled" over "Printed" when both flags are set. It falls
				// back to "Unknown", followed by the copy date in month/day/year form.
				Vm.FormCompletedActions.Add(new ViewModel.FormCompletedAction()
				{
					CopyType = copy.Type,
					FormName = getCopyTypeFormName(copy.Type, copy.Identifier),
					CompletedDate = (copy.Efiled ? "eFiled " : copy.Printed ? "Printed " : "Unknown ") + copy.Date.ToString("MM/dd/yyyy")
				});
			}

			// Orders rows by type priority, highest number first: employer and state copies (3)
			// come first, then federal (2), then employee (1). Copies with the same priority keep
			// the order the comparer leaves them in.
			Vm.FormCompletedActions.Sort((item1, item2) =>
			{
				Func<FilingType, int> priorityValueForCopyType = (copyType) =>
				{
					if (copyType == FilingType.EmployeeForm)
					{
						return 1;
					}
					else if (copyType == FilingType.FedForm)
					{
						return 2;
					}
					else
					{
						return 3;
					}
				};

				var item1Number = priorityValueForCopyType(item1.CopyType);
				var item2Number = priorityValueForCopyType(item2.CopyType);

				// Comparing item2 to item1 reverses the order. For example, a FedForm (2) against
				// an EmployeeForm (1) returns -1, so the federal row sorts first.
				return item2Number.CompareTo(item1Number);
			});
		}

		/// <summary>
		/// Builds the display label from the copy type and the form series settings. Only state
		/// copies use identifier: a state identifier "NJ" gives "NJ " followed by
		/// DisplayFormSetName, and an empty identifier gives "Unknown State …".
		/// </summary>
		private string getCopyTypeFormName(AuditFileDLL.FilingType filingType, string identifier)
		{
			switch (filingType)
			{
				case FilingType.EmployeeForm:
					return "Employee " + BratalinSettings.FormSeries.ProperShortFormName;

				case FilingType.EmployerForm:
					return "Employer " + BratalinSettings.FormSeries.ProperShortFormName;

				case FilingType.FedForm:
					return "Federal " + BratalinSettings.FormSeries.DisplayFormSetName;

				case FilingType.StateForm:
					return (string.IsNullOrEmpty(identifier) ? "Unknown State" : identifier) + " " + BratalinSettings.FormSeries.DisplayFormSetName;

				default:
					return "Unexpected value";
			}
		}

		private void BackButton_Click(object sender, RoutedEventArgs e)
		{
		}

		/// <summary>
		/// Runs the action for the selected radio option. The options are checked in a fixed order
		/// (EACA wizard, reprint, additional, start over, corrections), and at most one branch
		/// runs.
		/// </summary>
		private void NextButton_Click(object sender, RoutedEventArgs e)
		{
			if (Vm.IsEacaWizardSelected)
			{
				// The wizard needs both some e-filing and an e-filed employee copy. If either is
				// missing, only the unavailable-password dialog is shown and the dashboard stays
				// visible.
				if (!AcaDecisionTree.Instance.AnyEfiled() || !AcaDecisionTree.Instance.DidEfileEmployee)
				{
					new PasswordLookupUnavailableWindow() { Owner = Instance }.ShowDialog();
				}
				else
				{
					Hide();

					string filePath = AuditFile.Instance.CurrentStatus.AefPath;

					// Find the first copy if any exists
					var copyAnyToFix = AuditFile.Instance.CurrentStatus.Copies.FirstOrDefault();

					// First, check if the eligibility copy was filed on December 1, 2016 or later. If eligibility copy is before December 1, 2016, don't check for issue.
					DateTime wedneseday = DateTime.Parse("12/1/2016");

					// Second, check if the eligibility copy was filled on or before January 9, 2017. If eligibility copy is after Jan 9 2017, don't check for issue.
					DateTime monday = DateTime.Parse("1/9/2017");

					// This "emergency fix" is valid if the eligibility copy is between December 1, 2016 and January 9, 2017.
					DateTime dateToFix = copyAnyToFix?.Date ?? monday;

					// With no copies, dateToFix falls back to the upper bound, so the range check
					// passes and the repair still runs.
					if (wedneseday <= dateToFix && dateToFix <= monday)
					{
						Logger.Log("Detected audit file that may contain \"bratalin\" passwords for employee fields. Fixing...", filePath);

						// The file and document are loaded lazily, so a document passed to the
						// constructor is repaired in place without being reloaded.
						if (acaFile == null)
						{
							Logger.Log("Loading database file \"{0}\"...", filePath);
							acaFile = AcaFile.Load(filePath);
						}

						if (acaDoc == null)
						{
							Logger.Log("Deserializing document...");
							acaDoc = AcaDoc.Deserialize(acaFile.Document);
						}

						// Matches on the raw stored password value. The same query is rerun after
						// regeneration to confirm that no employee still has it.
						List<Employee> employeesWithBadPassword = acaDoc.Company.Employees
							.Where(emp => emp.Get<string>("Password", true) == "bratalin").ToList();

						if (employeesWithBadPassword.Count == 0)
						{
							Logger.Log("No employee fields are affected.");
						}
						else
						{
							Logger.Log("{0} employee fields are affected.", employeesWithBadPassword.Count);

							Logger.Log("Recreating passwords for affected employees...");
							// Regenerates passwords only for the affected employees, seeded with
							// the first copy's Afid as a string.
							PasswordGenerator.UpdateSelectedEmps(employeesWithBadPassword, copyAnyToFix.Afid.ToString());

							List<Employee> remainingEmployeesWithBadPassword = acaDoc.Company.Employees
								.Where(emp => emp.Get<string>("Password", true) == "bratalin").ToList();

							// The audit file is backed up and rewritten only when the recheck
							// finds no remaining matches. A failed fix leaves the file untouched
							// and is only logged.
							if (remainingEmployeesWithBadPassword.Count > 0)
							{
								Logger.Log("Fix failed: {0} employee fields are still affected after attempting the fix!", remainingEmployeesWithBadPassword.Count);
							}
							else
							{
								Logger.Log("Fix successful.");

								// Determine name for backup (eg, if filePath == "misc/SOS-ACA-D-423535ADE9A817F4FBA9B9FF3BDCD644.AEF", then backupFilePath == "misc/SOS-ACA-D-423535ADE9A817F4FBA9B9FF3BDCD644.WRONG.AEF"
								string backupFilePath = Path.Combine(Path.GetDirectoryName(filePath), String.Format("{0}.WRONG{1}", Path.GetFileNameWithoutExtension(filePath), Path.GetExtension(filePath)));

								Logger.Log("Backing up audit file with wrong employee passwords to \"{0}\"...", backupFilePath);
								// The copy overwrites any earlier backup and is made before the
								// audit file is replaced, so the unfixed contents survive the
								// save.
								File.Copy(filePath, backupFilePath, true);

								Logger.Log("Saving fixed audit file to \"{0}\"...", filePath);
								AcaFile.UpdateAcaFile(AcaFile.CreateAcaFile(acaDoc), filePath);

								Logger.Log("Fixed audit file saved successfully.", filePath);
							}
						}
					}

					// Runs with the audit file path whether or not a repair happened. The list is
					// then reloaded, because the wizard may add copies.
					EacaWizard.Run(filePath, true);
					reloadCompletedActions();
					show();
				}
			}
			else if (Vm.IsReprintSelected)
			{
				Hide();

				// Reprint receives the cached document, which may still be null if no earlier
				// action loaded it.
				var window = new ReprintWindow(acaDoc);
				window.ShowDialog();

				reloadCompletedActions();

				show();
			}
			else if (Vm.IsAdditionalSelected)
			{
				// Shows the all-complete dialog and reports true when neither federal nor state
				// additions remain, so the caller can stop without hiding the window.
				Func<bool, bool> showAllCopiesCompleteWindowIfNeeded = (stateAdditionsPossible) =>
				{
					if (!AcaDecisionTree.Instance.CanFileAdditional && !stateAdditionsPossible)
					{
						// All copies complete
						new AllCopiesCompleteWindow() { Owner = this }.ShowDialog();
						return true;
					}

					return false;
				};

				// This first check may receive a null employee list before the document is loaded.
				// It lets a finished return exit without loading the file.
				bool areStateAdditionsPossible = AcaDecisionTree.Instance.GetAreStateAdditionsPossible(acaDoc?.Company?.Employees);

				if (showAllCopiesCompleteWindowIfNeeded(areStateAdditionsPossible))
				{
					return;
				}

				Hide();

				string filePath = AuditFile.Instance.CurrentStatus.AefPath;

				if (acaFile == null)
				{
					Logger.Log("Loading database file \"{0}\"...", filePath);
					acaFile = AcaFile.Load(filePath);
				}

				if (acaDoc == null)
				{
					Logger.Log("Deserializing document...");
					acaDoc = AcaDoc.Deserialize(acaFile.Document);
				}

				// Rechecked with the real employee list after loading, because the first answer
				// may have been computed without employees.
				areStateAdditionsPossible = AcaDecisionTree.Instance.GetAreStateAdditionsPossible(acaDoc?.Company?.Employees);

				if (showAllCopiesCompleteWindowIfNeeded(areStateAdditionsPossible))
				{
					return;
				}

				// numPaper and numEfile split employees on the same flag, so together they always
				// equal the employee count.
				int numPaper = acaDoc.Company.Employees.Count(emp => !emp.Get<bool>("IsElectronicOnly", true));
				int numEfile = acaDoc.Company.Employees.Count(emp => emp.Get<bool>("IsElectronicOnly", true));
				int numDestinationState = acaDoc.Company.Employees.Count(emp => emp.Has("DestinationState") && !string.IsNullOrEmpty(emp.Get<string>("DestinationState", true)));

				PrintAndEfileOptionsDialog.Result result = new PrintAndEfileOptionsDialog() { Owner = this }.ShowDialog(numPaper, numEfile, numDestinationState, areStateAdditionsPossible);
				// A null result means the dialog was cancelled. Nothing is changed, but the list
				// is still reloaded and the window shown again.
				if (result != null)
				{
					AcaDecisionTree.Instance.IsCompleteSelected = result.IsCompleteSelected;
					// Choosing the complete option also implies federal and employee e-filing,
					// whatever the separate e-file checkbox says.
					AcaDecisionTree.Instance.IsEfileFederalSelected = result.IsEfileFedSelected || result.IsCompleteSelected;
					AcaDecisionTree.Instance.IsPrintFederalSelected = result.IsPrintFedSelected;
					AcaDecisionTree.Instance.IsEfileEmployeeSelected = result.IsCompleteSelected;
					AcaDecisionTree.Instance.IsPrintEmployeeSelected = result.IsPrintEmployeeCopiesSelected;
					AcaDecisionTree.Instance.IsPrintEmployerSelected = result.IsPrintEmployerCopySelected;
					foreach (var state in AcaDecisionTree.Instance.EfileStateCodes)
					{
						// A state is selected only when all of these hold: complete was chosen;
						// the state is not already e-filed; the state either appears in neither
						// the can-e-file nor the can-replace map, or one of those maps marks it
						// true; and it appears in StateAleMemberInfos.
						AcaDecisionTree.Instance.IsEfileStateSelected[state] = result.IsCompleteSelected
							&& (!AcaDecisionTree.Instance.DidEfileState.ContainsKey(state) || !AcaDecisionTree.Instance.DidEfileState[state])
							// we can efile the state or we can replace an efiled state
							&& ((!AcaDecisionTree.Instance.CanEfileState.ContainsKey(state)
								&& !AcaDecisionTree.Instance.CanReplaceEfileState.ContainsKey(state))
								|| ((AcaDecisionTree.Instance.CanEfileState.ContainsKey(state)
									&& AcaDecisionTree.Instance.CanEfileState[state])
									|| (AcaDecisionTree.Instance.CanReplaceEfileState.ContainsKey(state)
										&& AcaDecisionTree.Instance.CanReplaceEfileState[state])))
							// the state must be in the list of ale member info
							&& acaDoc.Company.StateAleMemberInfos.Any(s => s.Get("StateCode").Equals(state));
					}

					AcaDecisionTree.Instance.Mode = DecisionMode.Additional;
					// The mode is recorded both in the decision tree and in the audit file
					// dictionary for this run.
					AuditFile.Instance.Dictionary["PREPARERMODE"] = PreparerMode.Additional.ToString();

					// The loop walks a snapshot from ToList, so removing employees from the live
					// collection does not disturb it. Each SSN is stripped of dashes and spaces
					// first: "123-45-6789" becomes "123456789".
					foreach (Employee employee in acaDoc.Company.Employees.ToList())
					{
						string empSSN = employee.Get<string>("Ssn", true).Replace("-","").Trim();
						EmployeeRegistry.EnsureEmployeeExists(acaDoc.Company, empSSN);

						// Remove all employees and covered individuals that have the ToBeRemoved flag
						if (employee.AcdStatus == AcdStatus.ToBeRemoved)
						{
							acaDoc.Company.Employees.Remove(employee);
						}
						else
						{
							employee.AcdStatus = AcdStatus.Unchanged;
						}

						// Covered individuals are handled the same way, also through a snapshot.
						// This runs even for an employee just removed, which only affects that
						// detached record.
						foreach (CoveredIndividual covered in employee.CoveredIndividuals.ToList())
						{
							// Remove all employees and covered individuals that have the ToBeRemoved flag
							if (covered.AcdStatus == AcdStatus.ToBeRemoved)
							{
								employee.CoveredIndividuals.Remove(covered);
							}
							else
							{
								covered.AcdStatus = AcdStatus.Unchanged;
							}
						}
					}

					Logger.Log("IsChangeTrackingEnabled " + Entity.IsChangeTrackingEnabled.ToString());

					// Disable ChangeTracking for all employees, re-filing of IRS data checks for changes when checking eligibility
					if (Entity.IsChangeTrackingEnabled == true)
					{
						Entity.IsChangeTrackingEnabled = false;
						Logger.Log("Disabling ChangeTracking since we are in IsAdditional Mode");
					}

					// Set after the removals, so the total excludes employees marked ToBeRemoved.
					acaDoc.Company.Set("TotalNumberOfFormsFiled", acaDoc.Company.Employees.Count.ToString());

					// Hands the cached file, the updated document and the dialog's form choices to
					// the processor. The state override dictionary is empty.
					SubmissionProcessor.Run(acaFile, result.FormsToGenerate, acaDoc, result.IsCdArchiveSelected, false, false, new Dictionary<string, bool>());
				}

				reloadCompletedActions();
				show();
			}
            else if (Vm.IsStartOverSelected)
            {
				// The window is not hidden for this action, so only the list is refreshed
				// afterward.
				StartOver.Run();
                reloadCompletedActions();
            }
            else if (Vm.IsCorrectionsSelected)
            {
				string filePath = AuditFile.Instance.CurrentStatus.AefPath;
				// Stops with an error box before loading when the audit database file is absent.
				if (!File.Exists(filePath))
				{
					MessageBox.Show(string.Format("Database missing from {0}.  For assistance contact support at 555-555-0100.", filePath), "Database Missing", MessageBoxButton.OK, MessageBoxImage.Error);
					return;
				}

				if (acaFile == null)
				{
					Logger.Log("Loading database file \"{0}\"...", filePath);
					acaFile = AcaFile.Load(filePath);
				}

				// Control moves to the preparer window in correction mode, and this dashboard
				// closes instead of being shown again.
				App.ShowPreparerWindow(acaFile, PreparerMode.Correction, false);
				Close();
            }
		}
		/// <summary>
		/// Setting Topmost to true and then false brings the re-shown window to the front without
		/// leaving it pinned above other windows.
		/// </summary>
		private void show()
		{
			Show();
			Topmost = true;
			Topmost = false;
		}

		private void CloseButton_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void HelpButton_Click(object sender, RoutedEventArgs e)
		{
		}

        /// <summary>
        /// Runs the external audit tool with the config path, vendor code, encryption key and audit
        /// file path. The dashboard stays hidden until the tool exits.
        /// </summary>
        private void ViewPastActionsButton_Click(object sender, RoutedEventArgs e)
        {
            Hide();

            Process process = new Process();
            process.StartInfo.Arguments = string.Format("/cfg \"{0}\" /v {1} /key {2} /aaf \"{3}\"", BratalinSettings.Paths.ConfigIniFilePath, BratalinSettings.CommandLine.VendorCode, BratalinSettings.CommandLine.EncryptionKey, BratalinSettings.Paths.AuditFilePath);
            process.StartInfo.WorkingDirectory = BratalinSettings.Locations.ApplicationFolder;
            process.StartInfo.FileName = "audittool.exe";

            Logger.Log("Starting audit tool...");
            Logger.Log("    {0}", process.StartInfo.FileName);
            // Logs the same argument string as the one passed to the process, but with the key
            // replaced by asterisks.
            Logger.Log("    {0}", string.Format("/cfg \"{0}\" /v {1} /key {2} /aaf \"{3}\"", BratalinSettings.Paths.ConfigIniFilePath, BratalinSettings.CommandLine.VendorCode, "********", BratalinSettings.Paths.AuditFilePath));

            process.Start();
            // WaitForExit blocks the UI thread, so the hidden dashboard cannot be used until the
            // tool closes.
            process.WaitForExit();

            show();
        }

        private void ViewInstructionsButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The file name is built from the vendor code in the application folder; vendor
                // code "AB" gives "RETURNLATER_AB.PDF".
                string instructionsPath = Path.Combine(BratalinSettings.Locations.ApplicationFolder, string.Format("RETURNLATER_{0}.PDF", BratalinSettings.CommandLine.VendorCode));

                Logger.Log("Loading instructions document {0}...", instructionsPath);
                // Shell execute opens the PDF with the system's registered viewer. A missing file
                // or viewer ends up in the catch block.
                Process.Start(new ProcessStartInfo(instructionsPath) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                Logger.Error("Error loading instructions document", ex);
                MessageBox.Show("Unable to show instructions document", "Show Instructions", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

		/// <summary>
		/// Dependency properties let bindings see changes made after construction, such as the
		/// selection flags and the debug flag. FormSeries is a plain property and sends no change
		/// notice.
		/// </summary>
		public class ViewModel : DependencyObject
		{
			public static readonly DependencyProperty FormCompletedActionsProperty =
				DependencyProperty.Register("FormCompletedActions", typeof(System.Collections.ObjectModel.ObservableCollection<ViewModel.FormCompletedAction>),
					typeof(ViewModel));

			public static readonly DependencyProperty IsEacaAvailableProperty =
				DependencyProperty.Register("IsEacaAvailable", typeof(bool), typeof(ViewModel));

			public static readonly DependencyProperty IsReprintSelectedProperty =
				DependencyProperty.Register("IsReprintSelected", typeof(bool), typeof(ViewModel));

			public static readonly DependencyProperty IsAdditionalSelectedProperty =
				DependencyProperty.Register("IsAdditionalSelected", typeof(bool), typeof(ViewModel));

			public static readonly DependencyProperty IsCorrectionsSelectedProperty =
				DependencyProperty.Register("IsCorrectionsSelected", typeof(bool), typeof(ViewModel));

			public static readonly DependencyProperty IsStartOverSelectedProperty =
				DependencyProperty.Register("IsStartOverSelected", typeof(bool), typeof(ViewModel));

			public static readonly DependencyProperty IsEacaWizardSelectedProperty =
				DependencyProperty.Register("IsEacaWizardSelected", typeof(bool), typeof(ViewModel));

			public static readonly DependencyProperty AreCorrectionsEnabledProperty =
				DependencyProperty.Register("AreCorrectionsEnabled", typeof(bool), typeof(ViewModel));

			public static readonly DependencyProperty AreStateAdditionsPossibleProperty =
				DependencyProperty.Register("AreStateAdditionsPossible", typeof(bool), typeof(ViewModel));

			public static readonly DependencyProperty AreFedAdditionsPossibleProperty =
				DependencyProperty.Register("AreFedAdditionsPossible", typeof(bool), typeof(ViewModel));

			public static readonly DependencyProperty IsDebugCommandPressedProperty =
				DependencyProperty.Register("IsDebugCommandPressed", typeof(bool), typeof(ViewModel));

			public FormSeries FormSeries { get; set; }

			public System.Collections.ObjectModel.ObservableCollection<FormCompletedAction> FormCompletedActions { get { return (System.Collections.ObjectModel.ObservableCollection<FormCompletedAction>)GetValue(FormCompletedActionsProperty); } set { SetValue(FormCompletedActionsProperty, value); } }

			public bool IsEacaAvailable { get { return (bool)GetValue(IsEacaAvailableProperty); } set { SetValue(IsEacaAvailableProperty, value); } }

			public bool IsReprintSelected { get { return (bool)GetValue(IsReprintSelectedProperty); } set { SetValue(IsReprintSelectedProperty, value); } }

			public bool IsAdditionalSelected { get { return (bool)GetValue(IsAdditionalSelectedProperty); } set { SetValue(IsAdditionalSelectedProperty, value); } }

			public bool IsCorrectionsSelected { get { return (bool)GetValue(IsCorrectionsSelectedProperty); } set { SetValue(IsCorrectionsSelectedProperty, value); } }

			public bool IsStartOverSelected { get { return (bool)GetValue(IsStartOverSelectedProperty); } set { SetValue(IsStartOverSelectedProperty, value); } }

			public bool IsEacaWizardSelected { get { return (bool)GetValue(IsEacaWizardSelectedProperty); } set { SetValue(IsEacaWizardSelectedProperty, value); } }

			public bool AreCorrectionsEnabled { get { return (bool)GetValue(AreCorrectionsEnabledProperty); } set { SetValue(AreCorrectionsEnabledProperty, value); } }

			public bool AreStateAdditionsPossible { get { return (bool)GetValue(AreStateAdditionsPossibleProperty); } set { SetValue(AreStateAdditionsPossibleProperty, value); } }

			public bool AreFedAdditionsPossible { get { return (bool)GetValue(AreFedAdditionsPossibleProperty); } set { SetValue(AreFedAdditionsPossibleProperty, value); } }

			public bool IsDebugCommandPressed
			{
				get { return (bool)GetValue(IsDebugCommandPressedProperty); }
				set { SetValue(IsDebugCommandPressedProperty, value); }
			}

			/// <summary>
			/// One row of the completed-actions list. CompletedDate holds text ready for display,
			/// not a date.
			/// </summary>
			public class FormCompletedAction
			{
				public FilingType CopyType { get; set; }

				public string FormName { get; set; }

				public string CompletedDate { get; set; }
			}
		}

		/// <summary>
		/// The hotkey is Ctrl+Shift plus the key above Tab. It is read from the Keyboard state, not
		/// from e.Key, so the modifiers may be pressed in any order.
		/// </summary>
		private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			// Pressing the key directly above the tab key, when pressing the control key and shift

			var isHotKey = (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control
				&& (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift
				&& Keyboard.IsKeyDown(Key.Oem3);

			if (isHotKey)
			{
				updateIsDebugCommandPressed(true);
			}
		}

		/// <summary>
		/// Ctrl+Shift+P on key release opens the application state window and marks the key
		/// handled. Every key release then clears the debug flag.
		/// </summary>
		private void Window_PreviewKeyUp(object sender, KeyEventArgs e)
		{
			if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control
				&& (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift
				&& e.Key == Key.P)
			{
				App.ShowApplicationStateWindow();
				e.Handled = true;
			}

			updateIsDebugCommandPressed(false);
		}

		/// <summary>
		/// Clears the flag when focus leaves, so it does not stay set after a key is released
		/// outside the window.
		/// </summary>
		private void Window_Deactivated(object sender, EventArgs e)
		{
			updateIsDebugCommandPressed(false);
		}

		private void RadioButtons_OptionChanged(object sender, RoutedEventArgs e)
		{
			updateIsDebugCommandPressed(false);
		}

		/// <summary>
		/// Only the case where Corrections is not selected changes the flag, and that case clears
		/// it whatever enable is. When Corrections is selected, the flag keeps its current value.
		/// </summary>
		private void updateIsDebugCommandPressed(bool enable = false)
		{
			// Don't use IsDebugCommandPressed unless Corrections are selected.
			if (!Vm.IsCorrectionsSelected)
			{
				Vm.IsDebugCommandPressed = false;
				return;
			}
		}
	}
}
