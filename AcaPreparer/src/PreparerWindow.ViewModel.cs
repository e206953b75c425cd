using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using AcaSupport;
using AcaSupport.Prototypes;
using WpfCollectionSelectors.Support.CustomControls;

namespace AcaPreparer
{
    public partial class PreparerWindow
    {
        /// <summary>
        /// The wizard's state, shared by the step UIs (bound from their XAML as WindowVm.*): the
        /// company, the employees and covered individuals with the selected ones, the current step,
        /// the state filings, the validation errors of the sidebar, the menu flags and the tip.
        /// </summary>
        public class ViewModel : DependencyObject
        {
            public static readonly DependencyProperty SelectedEmployeeProperty = DependencyProperty.Register(nameof(SelectedEmployee), typeof(EmployeeViewModel), typeof(ViewModel),
                new PropertyMetadata((d, e) => ((ViewModel)d).SelectedEmployeeChanged?.Invoke(d, e)));
            public static readonly DependencyProperty SelectedCoveredIndividualProperty = DependencyProperty.Register(nameof(SelectedCoveredIndividual), typeof(CoveredIndividualViewModel), typeof(ViewModel));
            public static readonly DependencyProperty CompanyVmProperty = DependencyProperty.Register(nameof(CompanyVm), typeof(CompanyViewModel), typeof(ViewModel));
            public static readonly DependencyProperty EmployeesProperty = DependencyProperty.Register(nameof(Employees), typeof(ObservableCollection<EmployeeViewModel>), typeof(ViewModel));
            public static readonly DependencyProperty CoveredIndividualsProperty = DependencyProperty.Register(nameof(CoveredIndividuals), typeof(ObservableCollection<CoveredIndividualViewModel>), typeof(ViewModel));
            public static readonly DependencyProperty CurrentStepProperty = DependencyProperty.Register(nameof(CurrentStep), typeof(ProcessStep), typeof(ViewModel),
                new PropertyMetadata((d, e) => ((ViewModel)d).m_window.showStep((ProcessStep)e.NewValue)));
            public static readonly DependencyProperty HasCoveredIndividualsProperty = DependencyProperty.Register(nameof(HasCoveredIndividuals), typeof(bool), typeof(ViewModel));
            public static readonly DependencyProperty IsColumnSelectedProperty = DependencyProperty.Register(nameof(IsColumnSelected), typeof(bool), typeof(ViewModel));
            public static readonly DependencyProperty IsCoveredIndividualsEditingAvailableProperty = DependencyProperty.Register(nameof(IsCoveredIndividualsEditingAvailable), typeof(bool), typeof(ViewModel));
            public static readonly DependencyProperty IsMetaEditEnabledProperty = DependencyProperty.Register(nameof(IsMetaEditEnabled), typeof(bool), typeof(ViewModel));
            public static readonly DependencyProperty IsSideBarCollapsedProperty = DependencyProperty.Register(nameof(IsSideBarCollapsed), typeof(bool), typeof(ViewModel));
            public static readonly DependencyProperty CurrentTipProperty = DependencyProperty.Register(nameof(CurrentTip), typeof(string), typeof(ViewModel));
            public static readonly DependencyProperty CurrentTipUrlProperty = DependencyProperty.Register(nameof(CurrentTipUrl), typeof(string), typeof(ViewModel));

            private readonly PreparerWindow m_window;
            private readonly Dictionary<DestinationStateData, bool?> m_stateFilingChecks = new Dictionary<DestinationStateData, bool?>();

            public ViewModel(PreparerWindow window, bool isCorrectionMode)
            {
                m_window = window;
                IsCorrectionMode = isCorrectionMode;
                Employees = new ObservableCollection<EmployeeViewModel>();
                CoveredIndividuals = new ObservableCollection<CoveredIndividualViewModel>();
                StatePageManager = new StatePageManager();
                StateFilings = new ObservableCollection<DestinationStateData>();
                ValidationErrors = new ObservableCollection<EntityValidationError>();
            }

            /// <summary>
            /// Raised when SelectedEmployee changes.
            /// </summary>
            public event DependencyPropertyChangedEventHandler SelectedEmployeeChanged;

            /// <summary>
            /// Raised when the check of a StateFilings entry changes; the entry is the sender.
            /// </summary>
            public event RoutedPropertyChangedEventHandler<bool?> StateFilingsCheckChanged;

            public EmployeeViewModel SelectedEmployee { get => (EmployeeViewModel)GetValue(SelectedEmployeeProperty); set => SetValue(SelectedEmployeeProperty, value); }

            public CoveredIndividualViewModel SelectedCoveredIndividual { get => (CoveredIndividualViewModel)GetValue(SelectedCoveredIndividualProperty); set => SetValue(SelectedCoveredIndividualProperty, value); }

            public CompanyViewModel CompanyVm { get => (CompanyViewModel)GetValue(CompanyVmProperty); set => SetValue(CompanyVmProperty, value); }

            public ObservableCollection<EmployeeViewModel> Employees { get => (ObservableCollection<EmployeeViewModel>)GetValue(EmployeesProperty); set => SetValue(EmployeesProperty, value); }

            public ObservableCollection<CoveredIndividualViewModel> CoveredIndividuals { get => (ObservableCollection<CoveredIndividualViewModel>)GetValue(CoveredIndividualsProperty); set => SetValue(CoveredIndividualsProperty, value); }

            /// <summary>
            /// Setting it shows the step (PreparerWindow creates or switches the step UI).
            /// </summary>
            public ProcessStep CurrentStep { get => (ProcessStep)GetValue(CurrentStepProperty); set => SetValue(CurrentStepProperty, value); }

            public StatePageManager StatePageManager { get; private set; }

            /// <summary>
            /// The destination states of the year to pick from ("All" first), for the company
            /// step's state filings.
            /// </summary>
            public ObservableCollection<DestinationStateData> StateFilings { get; private set; }

            /// <summary>
            /// The errors listed in the sidebar: those of the current page that stopped the wizard
            /// from going on.
            /// </summary>
            public ObservableCollection<EntityValidationError> ValidationErrors { get; private set; }

            public bool IsCorrectionMode { get; private set; }

            public bool HasCoveredIndividuals { get => (bool)GetValue(HasCoveredIndividualsProperty); set => SetValue(HasCoveredIndividualsProperty, value); }

            public bool IsColumnSelected { get => (bool)GetValue(IsColumnSelectedProperty); set => SetValue(IsColumnSelectedProperty, value); }

            public bool IsCoveredIndividualsEditingAvailable { get => (bool)GetValue(IsCoveredIndividualsEditingAvailableProperty); set => SetValue(IsCoveredIndividualsEditingAvailableProperty, value); }

            public bool IsMetaEditEnabled { get => (bool)GetValue(IsMetaEditEnabledProperty); set => SetValue(IsMetaEditEnabledProperty, value); }

            public bool IsSideBarCollapsed { get => (bool)GetValue(IsSideBarCollapsedProperty); set => SetValue(IsSideBarCollapsedProperty, value); }

            public string CurrentTip { get => (string)GetValue(CurrentTipProperty); set => SetValue(CurrentTipProperty, value); }

            public string CurrentTipUrl { get => (string)GetValue(CurrentTipUrlProperty); set => SetValue(CurrentTipUrlProperty, value); }

            /// <summary>
            /// Fills StateFilings from the year's destination state lists, with a check-scope entry
            /// that checks or clears them all.
            /// </summary>
            internal void LoadStateFilings()
            {
                var lists = ListManager.Instance.Lists;
                StateFilings.Add(new DestinationStateData { DestinationStateCode = "", DestinationStateDisplayName = "All", IsCheckScope = true });
                foreach (var data in DestinationStateData.GetDestinationStateDatas(lists["DestinationStates"], lists["DestinationStateNames"], lists["DestinationStateDisplayNames"]))
                    StateFilings.Add(data);

                var isChecked = DependencyPropertyDescriptor.FromProperty(ListComboBoxItemData.IsCheckedProperty, typeof(DestinationStateData));
                foreach (var data in StateFilings)
                {
                    m_stateFilingChecks[data] = data.IsChecked;
                    isChecked.AddValueChanged(data, onStateFilingCheckChanged);
                }
            }

            private void onStateFilingCheckChanged(object sender, EventArgs e)
            {
                var data = (DestinationStateData)sender;
                var oldValue = m_stateFilingChecks[data];
                m_stateFilingChecks[data] = data.IsChecked;
                StateFilingsCheckChanged?.Invoke(data, new RoutedPropertyChangedEventArgs<bool?>(oldValue, data.IsChecked));
            }

            /// <summary>
            /// The view model of one entity. Its values are kept by name (HandleGet/HandleSet) and
            /// every change is notified, so grid cells and bindings follow it.
            /// </summary>
            public class EntityViewModel : INotifyPropertyChanged
            {
                private readonly Dictionary<string, object> m_values = new Dictionary<string, object>();

                public event PropertyChangedEventHandler PropertyChanged;

                /// <summary>
                /// The entity shown: the employee, covered individual, company or state info.
                /// </summary>
                public virtual Entity Entity
                {
                    get { return null; }
                }

                /// <summary>
                /// The entity's validation errors (its PropertyValidationErrors).
                /// </summary>
                public ObservableCollection<EntityValidationError> ValidationErrors
                {
                    get => HandleGet(nameof(ValidationErrors), null);
                    set => HandleSet(nameof(ValidationErrors), typeof(Entity), value);
                }

                /// <summary>
                /// The value kept under name, or defaultValue when none was set.
                /// </summary>
                protected dynamic HandleGet(string name, object defaultValue)
                {
                    object value;
                    return m_values.TryGetValue(name, out value) ? value : defaultValue;
                }

                /// <summary>
                /// Keeps value under name and notifies it; a value of entityType is the entity
                /// itself, so Entity is notified too.
                /// </summary>
                protected void HandleSet(string name, Type entityType, object value)
                {
                    m_values[name] = value;
                    OnPropertyChanged(name);
                    if (entityType.IsInstanceOfType(value))
                        OnPropertyChanged(nameof(Entity));
                }

                protected void OnPropertyChanged(string name)
                {
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
                }
            }

            public class EmployeeViewModel : EntityViewModel
            {
                public override Entity Entity => Employee;

                public Employee Employee
                {
                    get => HandleGet(nameof(Employee), null);
                    set => HandleSet(nameof(Employee), typeof(Employee), value);
                }

                /// <summary>
                /// The employee's covered individuals as the grid counts them (kept by the step UI).
                /// </summary>
                public int CoveredIndividualCount
                {
                    get => HandleGet(nameof(CoveredIndividualCount), 0);
                    set
                    {
                        HandleSet(nameof(CoveredIndividualCount), typeof(Employee), value);
                        OnPropertyChanged(nameof(CoveredIndividualVisibleCount));
                    }
                }

                /// <summary>
                /// The covered individuals still filed (neither deleted nor to be removed).
                /// </summary>
                public int CoveredIndividualVisibleCount
                {
                    get { return Employee == null ? 0 : Employee.CoveredIndividuals.Count(ci => ci.AcdStatus != AcdStatus.Deleted && ci.AcdStatus != AcdStatus.ToBeRemoved); }
                }

                /// <summary>
                /// The count when the step opened.
                /// </summary>
                public int CoveredIndividualOriginalCount
                {
                    get => HandleGet(nameof(CoveredIndividualOriginalCount), 0);
                    set => HandleSet(nameof(CoveredIndividualOriginalCount), typeof(Employee), value);
                }

                public ObservableCollection<string> HighlightedProperties
                {
                    get => HandleGet(nameof(HighlightedProperties), null);
                    set => HandleSet(nameof(HighlightedProperties), typeof(Employee), value);
                }

                /// <summary>
                /// The property whose cell is being edited; "" when none.
                /// </summary>
                public string EditingProperty
                {
                    get => HandleGet(nameof(EditingProperty), null);
                    set => HandleSet(nameof(EditingProperty), typeof(Employee), value);
                }
            }

            public class CoveredIndividualViewModel : EntityViewModel
            {
                public override Entity Entity => CoveredIndividual;

                public CoveredIndividual CoveredIndividual
                {
                    get => HandleGet(nameof(CoveredIndividual), null);
                    set => HandleSet(nameof(CoveredIndividual), typeof(CoveredIndividual), value);
                }
            }

            public class CompanyViewModel : EntityViewModel
            {
                public CompanyViewModel()
                {
                    StatePageUiViewModels = new ObservableCollection<StatePageUiViewModel>();
                }

                public override Entity Entity => Company;

                public Company Company
                {
                    get => HandleGet(nameof(Company), null);
                    set => HandleSet(nameof(Company), typeof(Company), value);
                }

                /// <summary>
                /// The employees filed (not deleted), as the company step shows them.
                /// </summary>
                public int EmployeeCount
                {
                    get => HandleGet(nameof(EmployeeCount), 0);
                    set => HandleSet(nameof(EmployeeCount), typeof(Company), value);
                }

                /// <summary>
                /// The view models of the state pages, one per state, kept while pages are rebuilt.
                /// </summary>
                public ObservableCollection<StatePageUiViewModel> StatePageUiViewModels { get; private set; }
            }
        }
    }
}
