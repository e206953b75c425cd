/*
 * Backs a per-state page whose controls bind to the state's full-year and monthly employee counts.
 * At construction the view model is stored and control Tags naming a copyable property get a state
 * suffix, so the page binds to state-specific fields; Init then attaches the window view model and
 * makes the page its own DataContext. A button copies the same counts from the company-level
 * entity into the state entity and revalidates that state's member info, and edits either mark the
 * view model changed or raise MonthlyValueChanged with the state code.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using AcaSupport;
using AcaSupport.Prototypes;
using AcaSupport.F1095C.Y2024;

namespace AcaPreparer.F1095C.Y2024 {
    /// <summary>
    /// Interaction logic for StatePageUiBase.xaml
    /// </summary>
    public partial class StatePageUiBase : Page, IStatePageUiNew, IPageSortHelper
    {
        /// <summary>
        /// Casts on every read and goes through WindowVm, which is set only in Init, so it fails if
        /// read before Init.
        /// </summary>
        private AcaSupport.F1095C.Y2024.Company Company => (AcaSupport.F1095C.Y2024.Company)WindowVm.CompanyVm.Company;
        public PreparerWindow.ViewModel WindowVm { get; set; }
        bool m_isInitializing = false;

        public StatePageUiViewModel Vm { get; set; } = null;
        public string PageName => Vm.StateDisplayName;
        public event Action<bool, string> MonthlyValueChanged;

        /// <summary>
        /// Base names shared by the company and state entities; PreparePropertyTags appends the
        /// state suffix to these same names when they appear in Tags.
        /// </summary>
        string[] copyableValuesFromFederal = new[]{
            "AllYearFullTimeEmpCount", "AllYearTotalEmpCount",
            "JanFullTimeEmpCount", "JanTotalEmpCount",
            "FebFullTimeEmpCount", "FebTotalEmpCount",
            "MarFullTimeEmpCount", "MarTotalEmpCount",
            "AprFullTimeEmpCount", "AprTotalEmpCount",
            "MayFullTimeEmpCount", "MayTotalEmpCount",
            "JunFullTimeEmpCount", "JunTotalEmpCount",
            "JulFullTimeEmpCount", "JulTotalEmpCount",
            "AugFullTimeEmpCount", "AugTotalEmpCount",
            "SepFullTimeEmpCount", "SepTotalEmpCount",
            "OctFullTimeEmpCount", "OctTotalEmpCount",
            "NovFullTimeEmpCount", "NovTotalEmpCount",
            "DecFullTimeEmpCount", "DecTotalEmpCount" };

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="vm"></param>
        public StatePageUiBase(StatePageUiViewModel vm) {
            InitializeComponent();
            this.Vm = vm;
            // Must follow InitializeComponent so the controls exist, and must follow setting Vm
            // because the tag rewrite reads Vm.StateCode.
            PreparePropertyTags();
        }
        
        /// <summary>
        /// Initializes this step's controls
        /// </summary>
        /// <param name="windowVm"></param>
        public void Init(PreparerWindow.ViewModel windowVm) {
            m_isInitializing = true;
            this.IsEnabled = false;

            this.WindowVm = windowVm;
            var company = (AcaSupport.F1095C.Y2024.Company)Company;

            // Bindings resolve against the page itself, reaching data through Vm and WindowVm.
            this.DataContext = this;
            this.IsEnabled = true;
        }

        /// <summary>
        /// Called when the page is loaded (after InitializeComponent).
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Page_Loaded(object sender, RoutedEventArgs e) {
            HelpIntegration.HookUiHelp(this, true);
            // Unsubscribing makes the help hook run only on the first Loaded event, even if the
            // page is loaded again.
            Loaded -= Page_Loaded;
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e) {
            Vm.HasChanged = true;
        }

        private void MonthlyValueChangedHandler(object sender, RoutedEventArgs e) {
            // Passes false with the state code; the federal page passes true with "Federal", so a
            // listener can tell the source apart.
            MonthlyValueChanged?.Invoke(false, Vm.StateCode);
        }

        private void btnCopyValuesFromFederal_Click(object sender, RoutedEventArgs e) {
            // Does nothing unless both the state entity and the company entity exist.
            if (Vm?.Entity == null || WindowVm?.CompanyVm?.Entity == null) return;
            
            foreach (string property in copyableValuesFromFederal) {
                // Copies by property name, reading each value from the company entity and writing
                // it under the same name on the state entity.
                Vm.Entity.Set(property, WindowVm.CompanyVm.Entity.Get(property));
            }

            // SingleOrDefault throws if two member infos share this state code and yields null if
            // none matches; that null is passed on to validation unchanged.
            var memberInfo = WindowVm.CompanyVm.Company.StateAleMemberInfos.SingleOrDefault(s => s.Get("StateCode").Equals(Vm.StateCode));
            ValidationManager.Instance.ValidateStateAleMemberInfoData(WindowVm.CompanyVm.Company, memberInfo);
        }

        #region Convenience Methods

        /// <summary>
        /// PreparePropertyTags
        /// </summary>
        public void PreparePropertyTags() {
            // Walks every visual descendant; a Tag holds entries separated by semicolons, and only
            // entries whose first bar-separated part is PROP are considered.
            foreach (FrameworkElement element in FindVisualChild.GetAllChildren(this).OfType<FrameworkElement>()) {
                object prop = element.Tag;

                if (prop != null) {
                    string[] props = prop.ToString().Split(";".ToCharArray());

                    bool toSet = false;
                    for (int i = 0; i < props.Length; i++) {
                        string[] splittedPropValue = props[i].Split("|".ToCharArray());

                        if (splittedPropValue.Length == 0 || splittedPropValue[0] != "PROP")
                            continue;

                        // Example: with StateCode NJ, PROP|JanTotalEmpCount becomes
                        // PROP|JanTotalEmpCountStateNJ. Matching ignores case, and a lone "PROP"
                        // entry with nothing after a bar throws on index 1.
                        if (copyableValuesFromFederal.Contains(splittedPropValue[1], StringComparer.InvariantCultureIgnoreCase)) {
                            splittedPropValue[1] += "State" + Vm.StateCode;
                            props[i] = string.Join("|", splittedPropValue);
                            toSet = true;
                        }
                    }

                    // Tag is rewritten only when some entry changed, so other Tags keep their
                    // original object and type.
                    if (toSet) {
                        prop = string.Join(";", props);
                        element.Tag = prop;
                    }
                }
            }
        }

        #endregion
    }
}
