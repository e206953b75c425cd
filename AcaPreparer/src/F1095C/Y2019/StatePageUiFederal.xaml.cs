using System;
using System.Windows;
using AcaSupport.F1095C.Y2019;
using AcaSupport.Prototypes;
using static AcaPreparer.PreparerWindow;
using Telerik.Windows.Controls;

namespace AcaPreparer.F1095C.Y2019
{
    using Company = AcaSupport.F1095C.Y2019.Company;

    /// <summary>
    /// Interaction logic for StatePageUiFederal.xaml
    /// </summary>
    public partial class StatePageUiFederal : IStatePageUiNew
    {
        public PreparerWindow.ViewModel WindowVm { get; set; }
        public StatePageUiViewModel Vm { get; set; }

        /// <summary>
        /// Raised with true and "Federal" from the federal page; state pages raise false with their
        /// state code, so listeners can tell the source apart.
        /// </summary>
        public event Action<bool, string> MonthlyValueChanged;

        private bool m_isInitializing;

        private Company MyCompany()
        {
            return (Company)WindowVm.CompanyVm.Company;
        }

        public StatePageUiFederal()
        {
            InitializeComponent();
        }
        
        public void Init(PreparerWindow.ViewModel windowVm)
        {
            m_isInitializing = true;
            WindowVm = windowVm;
            Company company = MyCompany();
            // Disabled while the view model is created and re-enabled once it is in place, so no
            // edits arrive half-initialized.
            this.IsEnabled = false;

            Vm = new StatePageUiViewModel();
            DataContext = null;
            DataContext = this;

            this.IsEnabled = true;
        }

        // When there's an update to the monthly values on the federal page, call a handler on the main window
        // so that other pages (specifically, state pages) that display (but don't allow editing of) those values
        // can update them to reflect the latest values.
        private void MonthlyValueChangedHandler(object sender, RoutedEventArgs e)
        {
            MonthlyValueChanged?.Invoke(true, "Federal");
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Help hooks are attached once; unsubscribing below keeps later Loaded events, such as
            // re-showing the page, from hooking again.
            HelpIntegration.HookUiHelp(this, true);

            Loaded -= Page_Loaded;
        }

        /// <summary>
        /// Used as the display text wherever this page is listed, so it stays "Federal" rather than
        /// the type name.
        /// </summary>
        public override string ToString()
        {
            return "Federal";
        }
    }
}
