/*
 * Shows one state's copy of the company's monthly employee counts. When the page is built,
 * PreparePropertyTags rewrites control Tags so their "PROP|name" entries point at state-specific
 * property names ending in "State" plus the state code. Init must be called to set WindowVm before
 * CompanyVm or the copy button is used. The copy button copies the federal counts into the state
 * entity and then revalidates that state's ALE member info. Edits set Vm.HasChanged, and monthly
 * edits raise MonthlyValueChanged with false and the state code.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using AcaSupport;
using AcaSupport.Prototypes;

namespace AcaPreparer.F1095C.Y2020
{
    /// <summary>
    /// Interaction logic for StatePageUiBase.xaml
    /// </summary>
    public partial class StatePageUiBase : Page, IStatePageUiNew, AcaSupport.IPageSortHelper
    {
        #region Props
        /// <summary>
        /// Serves both as the list of properties the copy button transfers and as the filter for
        /// which Tag properties get a state suffix.
        /// </summary>
        readonly string[] copyableValuesFromFederal = new[]
        {
            "AllYearFullTimeEmpCount", "AllYearTotalEmpCount", "JanFullTimeEmpCount", "JanTotalEmpCount", "FebFullTimeEmpCount", "FebTotalEmpCount",
            "MarFullTimeEmpCount", "MarTotalEmpCount", "AprFullTimeEmpCount", "AprTotalEmpCount", "MayFullTimeEmpCount", "MayTotalEmpCount", "JunFullTimeEmpCount",
            "JunTotalEmpCount", "JulFullTimeEmpCount", "JulTotalEmpCount", "AugFullTimeEmpCount", "AugTotalEmpCount", "SepFullTimeEmpCount", "SepTotalEmpCount",
            "OctFullTimeEmpCount", "OctTotalEmpCount", "NovFullTimeEmpCount", "NovTotalEmpCount", "DecFullTimeEmpCount", "DecTotalEmpCount"
        };
        private bool m_isInitializing = false;
        /// <summary>
        /// Casts on every read, so it throws if WindowVm is unset or its company is not the Y2020
        /// company type.
        /// </summary>
        private AcaSupport.F1095C.Y2020.Company CompanyVm => (AcaSupport.F1095C.Y2020.Company)WindowVm.CompanyVm.Company;
        public PreparerWindow.ViewModel WindowVm { get; set; }
        public StatePageUiViewModel Vm { get; set; }

        public string PageName => Vm.StateDisplayName;
        #endregion
        public event Action<bool, string> MonthlyValueChanged;
        /// <summary>
        /// Vm must be assigned before PreparePropertyTags, which reads Vm.StateCode, and
        /// InitializeComponent must run first so the tagged elements exist.
        /// </summary>
        public StatePageUiBase(StatePageUiViewModel vm)
        {
            InitializeComponent();
            Vm = vm;
            PreparePropertyTags();
        }
        public void Init(PreparerWindow.ViewModel windowVm)
        {
            m_isInitializing = true;
            this.IsEnabled = false;
            WindowVm = windowVm;
            // Reading CompanyVm here makes a wrong company type fail during Init rather than
            // later.
            var company = CompanyVm;

            // Bindings resolve against this page, so their paths start from Vm or WindowVm.
            this.DataContext = this;
            this.IsEnabled = true;
        }
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            HelpIntegration.HookUiHelp(this, true);
            // Unsubscribing keeps the help hook from being added again if the page is loaded more
            // than once.
            Loaded -= Page_Loaded;
        }
        
        #region TextBox EventHandler
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            Vm.HasChanged = true;
        }
        #endregion

        private void MonthlyValueChangedHandler(object sender, RoutedEventArgs e)
        {
            // false marks the sender as a state page rather than the federal page.
            MonthlyValueChanged?.Invoke(false, Vm.StateCode);
        }

        private void btnCopyValuesFromFederal_Click(object sender, RoutedEventArgs e)
        {
            if(Vm?.Entity == null || WindowVm?.CompanyVm?.Entity == null)
                return;

            foreach (var property in copyableValuesFromFederal)
            {
                // Gets and sets under the same name, without the state suffix used in the Tags.
                Vm.Entity.Set(property, WindowVm.CompanyVm.Entity.Get(property));
            }

            // SingleOrDefault throws if two entries share this state code, and passes null to
            // validation if none match.
            StateAleMemberInfo stateAleMemberInfo = WindowVm.CompanyVm.Company.StateAleMemberInfos.SingleOrDefault(s => s.Get("StateCode").Equals(Vm.StateCode));

            ValidationManager.Instance.ValidateStateAleMemberInfoData(WindowVm.CompanyVm.Company, stateAleMemberInfo);
        }

        ///<devdoc>Due to the large number of controls to be handled in this UI, each with many properties, with their values being needed per state, Tags are used to allow things to
        ///work without naming conflicts and to be universally bound (copied & pasted across controls/pages).
        ///</devdoc>
        public void PreparePropertyTags()
        {
            var allElements = FindVisualChild.GetAllChildren(this).OfType<FrameworkElement>();
            foreach (var element in allElements)
            {
                object tag = element.Tag;
                if (tag != null)
                {
                    // A Tag is split into entries on ';', and each entry into name and value on
                    // '|'. An entry named "PROP" needs a '|' after it, or the index into
                    // nameAndVal throws.
                    var tagParts = tag.ToString().Split(";".ToCharArray());
                    bool hasTagChanged = false;
                    for (int i = 0; i < tagParts.Length; i++)
                    {
                        var nameAndVal = tagParts[i].Split("|".ToCharArray());
                        if (!(nameAndVal[0] != "PROP" || !copyableValuesFromFederal.Contains(nameAndVal[1], StringComparer.InvariantCultureIgnoreCase)))
                        {
                            // For example, with StateCode "NY" the Tag "PROP|JanTotalEmpCount;X|Y"
                            // becomes "PROP|JanTotalEmpCountStateNY;X|Y". The match ignores case,
                            // but the suffix is added to the text as written.
                            nameAndVal[1] += $"State{Vm.StateCode}";
                            tagParts[i] = string.Join("|", nameAndVal);
                            hasTagChanged = true;
                        }
                    }
                    // Tags are only written back when an entry changed, so Tags without copyable
                    // properties are left as they were.
                    if (hasTagChanged)
                    {
                        tag = string.Join(";", tagParts);
                        element.Tag = tag;
                    }
                }
            }
        }
    }
}
