using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Navigation;
using AcaSupport;

namespace AcaPreparer
{
    /// <summary>
    /// The preparer wizard: it walks through the steps of the form series' flow (1095-C: the
    /// company, then the employees; 1095-B: the employees only), showing each step's UI, the step
    /// indicator, the tips bar and the sidebar with the errors that keep a step from going on. The
    /// step UI of a form series and year is the class its step's UiTypeNameTemplate names (e.g.
    /// AcaPreparer.F1095C.Y2023.EmployeeUi); one instance serves all of its steps.
    /// </summary>
    public partial class PreparerWindow : Window
    {
        /// <summary>
        /// The entities whose errors belong to a company page and those of an employee page.
        /// </summary>
        private static readonly string[] s_companyEntityNames = { "Company", "AleMember", "StateAleMemberInfo" };
        private static readonly string[] s_employeeEntityNames = { "Employee", "CoveredIndividual" };

        private readonly ProcessStepFlowBase m_flow;
        private readonly Dictionary<Type, IProcessStepUiNew> m_stepUis = new Dictionary<Type, IProcessStepUiNew>();
        private IProcessStepUiNew m_currentUi;

        /// <summary>
        /// The wizard window open now (the last one created).
        /// </summary>
        public static PreparerWindow Instance { get; set; }

        public ViewModel Vm { get; private set; }

        public AcaFile AcaFile { get; private set; }

        /// <summary>
        /// The document read from AcaFile, which the steps edit.
        /// </summary>
        public AcaDoc AcaDoc { get; private set; }

        /// <summary>
        /// True once the filing has been submitted; closing the wizard before that ends the
        /// program.
        /// </summary>
        public bool IsComplete { get; set; }

        /// <summary>
        /// Opens the company's document for the wizard; it starts at the first step when shown.
        /// </summary>
        public PreparerWindow(AcaFile acaFile, PreparerMode mode)
        {
            InitializeComponent();
            SetWindowIcon.Run(this);
            Instance = this;

            // Corrections compare every edit with the filed values.
            if (mode == PreparerMode.Correction)
                Entity.IsChangeTrackingEnabled = true;

            AcaFile = acaFile;
            AcaDoc = AcaDoc.Deserialize(acaFile.Document);
            Title = BratalinSettings.FormSeries.DisplayFormSetName;

            Vm = new ViewModel(this, mode == PreparerMode.Correction);
            // The step UIs read the company through CompanyVm from the start; the 1094-C company
            // step replaces it with its own, 1095-B has no company step.
            Vm.CompanyVm = new ViewModel.CompanyViewModel
            {
                Company = AcaDoc.Company,
                ValidationErrors = AcaDoc.Company.PropertyValidationErrors,
                EmployeeCount = AcaDoc.Company.Employees.Count(e => e.AcdStatus != AcdStatus.Deleted)
            };
            ListManager.Instance.CalculateLists(AcaDoc.Company);
            Vm.LoadStateFilings();
            Vm.SelectedEmployeeChanged += Vm_SelectedEmployeeChanged;

            m_flow = new ProcessStepFlow(BratalinSettings.FormSeries);
            stepIndicator.NumberOfSteps = m_flow.Sequence.Count;
            stepIndicator.StepClicked += StepIndicator_StepClicked;

            DataContext = this;

            // The tool windows are owned by this one, which takes its window handle.
            new WindowInteropHelper(this).EnsureHandle();
            Tooling.Init(this);
            Tooling.EmployeePropertiesWindow.Init(AcaDoc);
            TipRotator.Start();
        }

        /// <summary>
        /// The step at index in the flow; an index past its end gives the last step (1095-C has
        /// five steps, 1095-B four).
        /// </summary>
        public ProcessStep GetProcessStep(int index)
        {
            return m_flow.Sequence[Math.Min(index, m_flow.Sequence.Count - 1)];
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // A resumed session may have chosen the step before the window was shown.
            if (Vm.CurrentStep == null)
                Vm.CurrentStep = m_flow.Sequence[0];
        }

        /// <summary>
        /// Shows step (Vm.CurrentStep has changed): its UI is created and initialised the first
        /// time, updated when it comes back, and told the step.
        /// </summary>
        private void showStep(ProcessStep step)
        {
            var uiType = typeof(PreparerWindow).Assembly.GetType(string.Format(step.UiTypeNameTemplate, BratalinSettings.FormSeries.Letter, BratalinSettings.RunAsYear), true);
            IProcessStepUiNew ui;
            bool isNew = !m_stepUis.TryGetValue(uiType, out ui);
            if (isNew)
            {
                ui = (IProcessStepUiNew)Activator.CreateInstance(uiType);
                m_stepUis[uiType] = ui;
            }

            if (ui != m_currentUi)
            {
                // The employee grids take a while to build; the employee UI hides this window
                // once they have loaded.
                if (ui is IEmployeeEditor)
                    IndeterminateLoadingWindow.ShowLoading();

                if (isNew)
                    ui.Init(AcaDoc, Vm);
                else
                    ui.InitUpdate(AcaDoc, Vm);

                stepHost.Content = ui.Control;
                m_currentUi = ui;
                editMenu.IsEnabled = ui is IEmployeeEditor;
            }

            int index = m_flow.Sequence.IndexOf(step);
            stepScrollViewer.VerticalScrollBarVisibility = step.DoesUiNeedScrollBars ? ScrollBarVisibility.Auto : ScrollBarVisibility.Disabled;
            stepIndicator.CurrentStepIndex = step.StepIndex;
            backButton.IsEnabled = index > 0;
            nextButton.Content = index == m_flow.Sequence.Count - 1 ? "Finish" : "Next >";

            ui.SetStep(step);
            m_flow.HandleStepChanged(this);
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            m_currentUi.Validate();
            if (showStepErrors())
            {
                new CorrectErrorsWindow { Owner = this }.ShowDialog();
                return;
            }

            int index = m_flow.Sequence.IndexOf(Vm.CurrentStep);
            if (index < m_flow.Sequence.Count - 1)
                Vm.CurrentStep = m_flow.Sequence[index + 1];
            else
                finish();
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            int index = m_flow.Sequence.IndexOf(Vm.CurrentStep);
            if (index > 0)
                Vm.CurrentStep = m_flow.Sequence[index - 1];
        }

        /// <summary>
        /// The step indicator goes back to a step already passed.
        /// </summary>
        private void StepIndicator_StepClicked(int stepIndex)
        {
            if (stepIndex < Vm.CurrentStep.StepIndex)
                Vm.CurrentStep = GetProcessStep(stepIndex);
        }

        /// <summary>
        /// Lists in the sidebar the errors of the current page's entities that show at this step;
        /// true when there are any.
        /// </summary>
        private bool showStepErrors()
        {
            var step = Vm.CurrentStep;
            var entityNames = step.StepViewMode == PreparerPageType.Company ? s_companyEntityNames : s_employeeEntityNames;

            Vm.ValidationErrors.Clear();
            foreach (var error in AggregatedSummaryValidationErrors.Instance.Where(err => err.StepIndex <= step.StepIndex && entityNames.Contains(err.EntityName)))
                Vm.ValidationErrors.Add(error);

            if (Vm.ValidationErrors.Count == 0)
                return false;

            Vm.IsSideBarCollapsed = false;
            return true;
        }

        /// <summary>
        /// Next at the last step, once its page has no errors: the edited document goes back into
        /// AcaFile, and the print and e-file run starts with the options chosen (a correction files
        /// again what was filed, marked corrected). A correction that changes nothing has nothing to
        /// file: Return stays in the wizard, End Process closes it (and the program). A finished run
        /// hands over to the dashboard (in a test drive it ends); a failed e-file kept for later
        /// closes the program.
        /// </summary>
        private void finish()
        {
            if (Vm.IsCorrectionMode && AcaDoc.Company.AcdStatus == AcdStatus.Unchanged && AcaDoc.Company.Employees.All(e => e.AcdStatus == AcdStatus.Unchanged))
            {
                if (new NoCorrectionsDetectedWindow().ShowDialog(this))
                    Close();
                return;
            }
            AcaFile.Document = AcaDoc.Serialize(AcaDoc);

            var tree = AcaDecisionTree.Instance;
            bool didFileFederal = tree.DidEfileFederal || tree.DidPrintFederal, didFileEmployee = tree.DidEfileEmployee || tree.DidPrintEmployee;
            List<FilingForm> filingForms;
            bool isCdArchiveIncluded = false;
            if (Vm.IsCorrectionMode)
            {
                filingForms = PrintAndEfileOptionsDialog.GetFormsToGenerate(BratalinSettings.FormSeries, didFileFederal, didFileEmployee, tree.DidPrintEmployer);
            }
            else
            {
                var employees = AcaDoc.Company.Employees;
                var result = new PrintAndEfileOptionsDialog() { Owner = this }.ShowDialog(
                    employees.Count(emp => !emp.Get<bool>("IsElectronicOnly", true)),
                    employees.Count(emp => emp.Get<bool>("IsElectronicOnly", true)),
                    employees.Count(emp => emp.Has("DestinationState") && !string.IsNullOrEmpty(emp.Get<string>("DestinationState", true))),
                    tree.GetAreStateAdditionsPossible(employees));
                if (result == null)
                    return;

                tree.IsCompleteSelected = result.IsCompleteSelected;
                tree.IsEfileFederalSelected = result.IsEfileFedSelected || result.IsCompleteSelected;
                tree.IsPrintFederalSelected = result.IsPrintFedSelected;
                tree.IsEfileEmployeeSelected = result.IsCompleteSelected;
                tree.IsPrintEmployeeSelected = result.IsPrintEmployeeCopiesSelected;
                tree.IsPrintEmployerSelected = result.IsPrintEmployerCopySelected;
                // A complete filing e-files the states of the company's state pages not e-filed yet.
                foreach (var state in tree.EfileStateCodes)
                    tree.IsEfileStateSelected[state] = result.IsCompleteSelected && !tree.DidEfileState.GetValueOrDefault(state)
                        && AcaDoc.Company.StateAleMemberInfos.Any(s => s.Get<string>("StateCode") == state);
                filingForms = result.FormsToGenerate;
                isCdArchiveIncluded = result.IsCdArchiveSelected;
            }

            if (!SubmissionProcessor.Run(AcaFile, filingForms, AcaDoc, isCdArchiveIncluded, Vm.IsCorrectionMode && didFileFederal, Vm.IsCorrectionMode && didFileEmployee, tree.DidEfileState))
            {
                if (SuspendedSessionManager.SaveSuspendedSession)
                    Close();
                return;
            }

            IsComplete = true;
            if (!BratalinSettings.IsTestDrive)
            {
                AcaDecisionTree.Instance = new AcaDecisionTree(AuditFile.Instance, App.ShowServiceUnavailableWindow, ListManager.Instance.Lists["DestinationStates"]);
                App.ShowDashboardWindow(AcaFile, AcaDoc);
            }
            Close();
        }

        private void ValidationErrorsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var error = validationErrorsList.SelectedItem as EntityValidationError;
            if (error != null)
                m_currentUi.SetFocus(error);
        }

        private void EditMenu_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            (m_currentUi as IEmployeeEditor)?.HandleMenu(editMenu);
        }

        private void EditMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var editor = m_currentUi as IEmployeeEditor;
            if (editor == null)
                return;

            switch ((string)((MenuItem)sender).Tag)
            {
                case "AddEmployee": editor.AddEmployee(); break;
                case "AddMultipleEmployees": editor.AddMultipleEmployees(); break;
                case "RemoveSelectedEmployee": editor.RemoveSelectedEmployee(); break;
                case "RemoveMultipleEmployees": editor.RemoveMultipleEmployees(); break;
                case "AddCoveredIndividual": editor.AddCoveredIndividual(); break;
                case "AddMultipleCoveredIndividuals": editor.AddMultipleCoveredIndividuals(); break;
                case "RemoveSelectedCoveredIndividual": editor.RemoveSelectedCoveredIndividual(); break;
                case "RemoveMultipleCoveredIndividuals": editor.RemoveMultipleCoveredIndividuals(); break;
                case "Cut": editor.Cut(); break;
                case "Copy": editor.Copy(); break;
                case "Paste": editor.Paste(); break;
                case "Find": editor.Find(); break;
                case "FindAndReplace": editor.FindAndReplace(); break;
                case "Sort": editor.Sort(); break;
                case "ImportCsvFile": editor.ImportCsvFile(); break;
            }
        }

        /// <summary>
        /// Ctrl+C/V/X go to the employee editor; Ctrl+Shift+L and Ctrl+Shift+E show the log and
        /// the employee properties (Tooling), Ctrl+Shift+P the application state.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.Control && (e.Key == Key.C || e.Key == Key.V || e.Key == Key.X))
            {
                (m_currentUi as IEmployeeEditor)?.HandleControlKey(e.Key);
            }
            else if (Keyboard.Modifiers == (ModifierKeys.Control | ModifierKeys.Shift) && e.Key == Key.L)
            {
                Tooling.LogWindow.Show();
                e.Handled = true;
            }
            else if (Keyboard.Modifiers == (ModifierKeys.Control | ModifierKeys.Shift) && e.Key == Key.P)
            {
                App.ShowApplicationStateWindow();
                e.Handled = true;
            }
            else if (Keyboard.Modifiers == (ModifierKeys.Control | ModifierKeys.Shift) && e.Key == Key.E)
            {
                if (Vm.SelectedEmployee != null)
                    Tooling.EmployeePropertiesWindow.OnSelectedEmployeeChanged(Vm.SelectedEmployee.Employee);
                Tooling.EmployeePropertiesWindow.Show();
                e.Handled = true;
            }
        }

        private void Vm_SelectedEmployeeChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (Tooling.EmployeePropertiesWindow.IsVisible && Vm.SelectedEmployee != null)
                Tooling.EmployeePropertiesWindow.OnSelectedEmployeeChanged(Vm.SelectedEmployee.Employee);
        }

        private void PreviousTipButton_Click(object sender, RoutedEventArgs e)
        {
            TipRotator.GoBack();
        }

        private void NextTipButton_Click(object sender, RoutedEventArgs e)
        {
            TipRotator.GoNext();
        }

        private void TipHyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            HelpIntegration.OpenHyperlink(e.Uri.AbsoluteUri);
            e.Handled = true;
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            foreach (var ui in m_stepUis.Values)
                ui.Cleanup();

            // A finished wizard has handed over (to the dashboard); an unfinished one closed by
            // the user ends the program.
            if (!IsComplete)
                Application.Current.Shutdown();
        }
    }
}
