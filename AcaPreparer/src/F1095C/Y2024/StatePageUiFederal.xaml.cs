/*
 * Backs the federal counterpart of the state pages. It takes no constructor argument, creates a
 * fresh StatePageUiViewModel in Init and binds the page to itself, and reports monthly edits
 * through MonthlyValueChanged with true and the fixed name Federal, where state pages pass false
 * and their state code.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using AcaSupport;
using AcaSupport.F1095C.Y2024;

namespace AcaPreparer.F1095C.Y2024 {
    /// <summary>
    /// Interaction logic for StatePageUiFederal.xaml
    /// </summary>
    public partial class StatePageUiFederal : Page, IStatePageUiNew {
        private AcaSupport.F1095C.Y2024.Company Company => (AcaSupport.F1095C.Y2024.Company)WindowVm.CompanyVm.Company;
        public PreparerWindow.ViewModel WindowVm { get; set; }
        bool m_isInitializing = false;

        public StatePageUiViewModel Vm { get; set; } = null;
        public event Action<bool, string> MonthlyValueChanged;

        /// <summary>
        /// Constructor
        /// </summary>
        public StatePageUiFederal() {
            InitializeComponent();
        }
        
        /// <summary>
        /// Initializes this step's controls
        /// </summary>
        /// <param name="windowVm"></param>
        public void Init(PreparerWindow.ViewModel windowVm) {
            m_isInitializing = true;
            this.WindowVm = windowVm;
            var company = (AcaSupport.F1095C.Y2024.Company)Company;

            this.IsEnabled = false;
            // Each Init call replaces Vm, so any earlier view model is dropped.
            this.Vm = new StatePageUiViewModel();
            // Clearing DataContext before setting it again forces bindings to re-evaluate, since
            // assigning the same object a second time raises no change.
            this.DataContext = null;
            this.DataContext = this;
            this.IsEnabled = true;
        }

        private void MonthlyValueChangedHandler(object sender, RoutedEventArgs e) {
            MonthlyValueChanged?.Invoke(true, "Federal");
        }

        /// <summary>
        /// Called when the page is loaded (after InitializeComponent).
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Page_Loaded(object sender, RoutedEventArgs e) {
            HelpIntegration.HookUiHelp(this, true);
            Loaded -= Page_Loaded;
        }

        /// <summary>
        /// Returns the fixed name Federal, so showing the page as text gives that name instead of
        /// the type name.
        /// </summary>
        public override string ToString() {
            return "Federal";
        }
    }
}
