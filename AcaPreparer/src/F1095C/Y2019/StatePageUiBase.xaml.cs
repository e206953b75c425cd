using System;
using System.Linq;
using System.Windows;
using AcaSupport;
using AcaSupport.F1095C.Y2019;
using AcaSupport.Prototypes;
using static AcaPreparer.PreparerWindow;
using Telerik.Windows.Controls;
using Telerik.Windows.Data;

namespace AcaPreparer.F1095C.Y2019
{
    using Company = AcaSupport.F1095C.Y2019.Company;
    
    /// <summary>
    /// Interaction logic for StatePageUiBase.xaml
    /// </summary>
    public partial class StatePageUiBase : IStatePageUiNew, IPageSortHelper
    {
        #region Fields and Properties

        public PreparerWindow.ViewModel WindowVm { get; set; }
        public StatePageUiViewModel Vm { get; set; }

        public string PageName => Vm.StateDisplayName;
        
        public event Action<bool, string> MonthlyValueChanged;

        private bool m_isInitializing;
        #endregion Fields and Properties

        #region Methods

        /// <summary>
        /// Property names shared by the company entity and the state entity; the same list drives
        /// the copy from federal and the tag rewriting, so a name added here affects both.
        /// </summary>
        private string[] copyableValuesFromFederal = { "AllYearFullTimeEmpCount", "AllYearTotalEmpCount", "JanFullTimeEmpCount", "JanTotalEmpCount", "FebFullTimeEmpCount", "FebTotalEmpCount", "MarFullTimeEmpCount",
                                                       "MarTotalEmpCount", "AprFullTimeEmpCount","AprTotalEmpCount", "MayFullTimeEmpCount","MayTotalEmpCount", "JunFullTimeEmpCount","JunTotalEmpCount",
                                                       "JulFullTimeEmpCount", "JulTotalEmpCount","AugFullTimeEmpCount","AugTotalEmpCount","SepFullTimeEmpCount","SepTotalEmpCount","OctFullTimeEmpCount",
                                                       "OctTotalEmpCount", "NovFullTimeEmpCount","NovTotalEmpCount","DecFullTimeEmpCount", "DecTotalEmpCount"};

        private Company MyCompany()
        {
            return (Company)WindowVm.CompanyVm.Company;
        }

        public StatePageUiBase(StatePageUiViewModel vm)
        {
            InitializeComponent();
            Vm = vm;
            
            // Runs in the constructor once the view model is set, because the tags need
            // Vm.StateCode before any binding or help lookup reads them.
            PreparePropertyTags();
        }

        public void Init(PreparerWindow.ViewModel windowVm)
        {
            m_isInitializing = true;

            IsEnabled = false;
            WindowVm = windowVm;
            Company company = MyCompany();
            DataContext = this;
            
            IsEnabled = true;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            HelpIntegration.HookUiHelp(this, true);

            Loaded -= Page_Loaded;
        }

        #endregion Methods

        private void TextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            Vm.HasChanged = true;
        }

        // When there's an update to the monthly values on the page, call a handler on the main window
        // so that other pages (files) that display (but don't allow editing of) those values can update them to reflect 
        // the latest values. 
        private void MonthlyValueChangedHandler(object sender, RoutedEventArgs e)
        {
            // False marks a state page as the source, and the state code says which one changed.
            MonthlyValueChanged?.Invoke(false, Vm.StateCode);
        }

        private void btnCopyValuesFromFederal_Click(object sender, RoutedEventArgs e)
        {
            // Any missing link in the chain makes the copy a silent no-op rather than throwing.
            if (this.Vm == null || Vm.Entity == null || this.WindowVm == null || this.WindowVm.CompanyVm == null ||
                this.WindowVm.CompanyVm.Entity == null)
                return;


            foreach (string sField in this.copyableValuesFromFederal)
            {
                // Copies raw values by name; values already on the state entity are overwritten
                // without prompting.
                Vm.Entity.Set(sField, this.WindowVm.CompanyVm.Entity.Get(sField));
            }

            // SingleOrDefault throws if two member infos share this state code, and yields null if
            // none match; null is passed on to validation unchanged.
            var stateMemberInfo = this.WindowVm.CompanyVm.Company.StateAleMemberInfos.SingleOrDefault(s => s.Get("StateCode").Equals(Vm.StateCode));
            // Revalidates right after the copy so the state's errors reflect the copied figures.
            AcaSupport.ValidationManager.Instance.ValidateStateAleMemberInfoData(this.WindowVm.CompanyVm.Company, stateMemberInfo);
        }

        /// <summary>
        /// Finds all UI elements on this page that have "Tag" properties and updates the tags replacing "CA" (for instance) with
        /// the correct state code. This is necessary because the pages are just a ".xaml" file that is reused for each state, 
        /// so they can't have hard-coded state codes in them.
        /// </summary>
        public void PreparePropertyTags()
        {
            foreach (var child in FindVisualChild.GetAllChildren(this).OfType<FrameworkElement>())
            {
                var tagValue = child.Tag;
                if( tagValue == null)
                    continue;
                // A tag holds entries separated by ';', each with fields split by '|'; only
                // "PROP|name..." entries naming a copyable field are rewritten.
                string[] tags = tagValue.ToString().Split(";".ToCharArray());

                bool replaced = false;
                for (int i = 0; i < tags.Length; i++)
                {
                    var split = tags[i].Split("|".ToCharArray());
                    if (split.Length == 0)
                        continue;
                    // An entry with no '|' stays one element, so it fails this check before
                    // split[1] is read.
                    if (split[0] != "PROP")
                        continue;
                    if (!this.copyableValuesFromFederal.Contains(split[1], StringComparer.InvariantCultureIgnoreCase))
                        continue;
                    // For example, with state code NJ, "PROP|JanTotalEmpCount" becomes
                    // "PROP|JanTotalEmpCountStateNJ"; the matching ignores case, so
                    // "jantotalempcount" also matches.
                    split[1] = split[1] + "State" + this.Vm.StateCode;
                    tags[i] = string.Join("|", split);
                    replaced = true;

                }

                // Tags with nothing rewritten are left as they were, not rebuilt.
                if (!replaced)
                    continue;
                tagValue = string.Join(";", tags);
                child.Tag = tagValue;
            }
        }
    }
}
