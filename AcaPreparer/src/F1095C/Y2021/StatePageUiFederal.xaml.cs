/*
 * Backs the federal page among the state pages. Init stores the window view model, gives the page
 * a fresh, empty StatePageUiViewModel and rebinds the page to itself. Monthly value edits raise
 * MonthlyValueChanged with true and "Federal". State pages raise the same event with false and
 * their state code, so listeners can tell the two kinds of page apart.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using AcaPreparer;
using AcaPreparer.F1095C.Y2021;
using AcaSupport;
using AcaSupport.F1095C.Y2021;
using AcaSupport.Prototypes;
using System.Windows;
using System.Windows.Controls;
using AcaPreparer;
using AcaPreparer.F1095C.Y2021;
using AcaSupport;
using AcaSupport.Prototypes;
using Company = AcaSupport.F1095C.Y2021.Company;

namespace AcaPreparer.F1095C.Y2021
{
    public partial class StatePageUiFederal : Page, IStatePageUiNew
    {
        public PreparerWindow.ViewModel WindowVm { get; set; }
        private bool m_isInitializing;

        private Company Company { get { return (Company)this.WindowVm.CompanyVm.Company; } }

        public StatePageUiViewModel Vm { get; set; }

        public event Action<bool, string> MonthlyValueChanged;

        public StatePageUiFederal()
        {
            InitializeComponent();
        }

        public void Init(PreparerWindow.ViewModel windowVm)
        {
            m_isInitializing = true;
            WindowVm = windowVm;

            var company = Company;

            IsEnabled = false;
            Vm = new StatePageUiViewModel();
            // Clearing DataContext before setting it again forces every binding to re-evaluate.
            // This matters when the page is already its own DataContext, because assigning the
            // same reference raises no change.
            this.DataContext = null;
            this.DataContext = this;
            this.IsEnabled = true;

        }

        private void MonthlyValueChangedHandler(object sender, RoutedEventArgs e)
        {
            if (MonthlyValueChanged != null)
            {
                MonthlyValueChanged(true, "Federal");
            }
        }


        private void Page_Loaded(object sender, RoutedEventArgs e)
        {

            HelpIntegration.HookUiHelp(this, true);
            // Unsubscribing makes the help hookup run only on the first Loaded, even if the page
            // is loaded again later.
            this.Loaded -= Page_Loaded;

        }

        public override string ToString()
        {
            return "Federal";
        }
    }
}
