/*
 * The federal counterpart of the state pages. It has no per-state Tag rewriting: Init gives it a
 * fresh, empty view model, and monthly edits raise MonthlyValueChanged with true and "Federal".
 * ToString returns "Federal" wherever the page is shown as text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using AcaSupport;

namespace AcaPreparer.F1095C.Y2020
{
    public partial class StatePageUiFederal : Page, IStatePageUiNew
    {
        #region Props
        private bool m_isInitializing = false;

        private AcaSupport.F1095C.Y2020.Company CompanyVm => (AcaSupport.F1095C.Y2020.Company)WindowVm.CompanyVm.Company;

        public PreparerWindow.ViewModel WindowVm { get; set; }
        public StatePageUiViewModel Vm { get; set; }

        public event Action<bool, string> MonthlyValueChanged;
        #endregion

        public StatePageUiFederal()
        {
            InitializeComponent();
        }
        public void Init(PreparerWindow.ViewModel windowVm)
        {
            m_isInitializing = true;
            WindowVm = windowVm;
            var company = CompanyVm;
            this.IsEnabled = false;
            Vm = new StatePageUiViewModel();
            // Setting null first makes every binding re-evaluate against the new Vm, even when
            // DataContext already held this page.
            this.DataContext = null;
            this.DataContext = this;
            this.IsEnabled = true;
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

        public override string ToString()
        {
            return "Federal";
        }
    }
}
