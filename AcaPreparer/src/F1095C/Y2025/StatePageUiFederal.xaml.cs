/*
 * Backs the federal page shown alongside the state pages. Init stores the window view model,
 * creates a fresh StatePageUiViewModel and binds the page to itself. Monthly edits raise
 * MonthlyValueChanged with true and Federal.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using AcaSupport.F1095C.Y2025;

namespace AcaPreparer.F1095C.Y2025
{

    public partial class StatePageUiFederal : Page, IStatePageUiNew
    {
        bool m_isInitializing = false;

        public PreparerWindow.ViewModel WindowVm { get; set; }
        public StatePageUiViewModel Vm { get; set; }

        Company GetCompany() => (Company)WindowVm.CompanyVm.Company;

        public event Action<bool, string> MonthlyValueChanged;

        public StatePageUiFederal()
        {
            InitializeComponent();
        }

        public void Init(PreparerWindow.ViewModel windowVm)
        {
            m_isInitializing = true;
            WindowVm = windowVm;
            GetCompany();
            IsEnabled = false;
            Vm = new StatePageUiViewModel();
            // The data context is set after Vm is assigned, as Vm raises no change notification.
            DataContext = null;
            DataContext = this;
            IsEnabled = true;
        }

        private void MonthlyValueChangedHandler(object sender, RoutedEventArgs e)
        {
            MonthlyValueChanged?.Invoke(true, "Federal");
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            HelpIntegration.HookUiHelp(this, true);
            Loaded -= Page_Loaded;
        }

        /// <summary>
        /// Returns the same text, Federal, that is passed with MonthlyValueChanged.
        /// </summary>
        public override string ToString()
        {
            return "Federal";
        }
    }
}
