/*
 * Shows the federal page, which has no state code. Init stores the window view model, gives the
 * page a new empty StatePageUiViewModel and binds the page to itself. Monthly edits raise
 * MonthlyValueChanged with true and "Federal", and the page names itself "Federal".
 */
using System;
using AcaSupport.F1095C.Y2022;
using System.Windows;
using AcaPreparer.Controls;
using System.Windows.Controls;
using Telerik.Windows.Controls.Data.PropertyGrid;
using System.Windows.Controls.Primitives;

namespace AcaPreparer.F1095C.Y2022 {
    public partial class StatePageUiFederal : Page, IStatePageUiNew
    {
        private bool m_isInitializing;

        private AcaSupport.F1095C.Y2022.Company GetCompany() {
            return (AcaSupport.F1095C.Y2022.Company)WindowVm.CompanyVm.Company;
        }

        public PreparerWindow.ViewModel WindowVm { get; set; }

        public StatePageUiViewModel Vm { get; set; }

        public event Action<bool, string> MonthlyValueChanged;
       
        public StatePageUiFederal() {
            InitializeComponent();
        }

        public void Init(PreparerWindow.ViewModel windowVm) {
            m_isInitializing = true;
            WindowVm = windowVm;
            GetCompany();

            this.IsEnabled = false;
            Vm = new StatePageUiViewModel();
            // Clearing DataContext before setting it to this makes bindings pick up the new Vm
            // even when DataContext already was this page, since setting the same value raises no
            // change.
            this.DataContext = null;
            this.DataContext = this;
            this.IsEnabled = true;
        }

        private void MonthlyValueChangedHandler(object sender, RoutedEventArgs e)
        {
            this.MonthlyValueChanged?.Invoke(true, "Federal");
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            HelpIntegration.HookUiHelp(this, true);
            this.Loaded -= Page_Loaded;
        }

        public override string ToString() {
            return "Federal";
        }
    }
}
