using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using AcaPreparer;
using AcaPreparer.F1095C.Y2021;
using AcaSupport;
using AcaSupport.F1095C.Y2021;
using AcaSupport.Prototypes;
using Company = AcaSupport.F1095C.Y2021.Company;
using StateAleMemberInfo = AcaSupport.Prototypes.StateAleMemberInfo;

namespace AcaPreparer.F1095C.Y2021
{
    public partial class StatePageUiBase : Page, IStatePageUiNew, IPageSortHelper
    {
        /// <summary>
        /// Set during Init but never cleared or read in this class.
        /// </summary>
        private bool m_isInitializing;

        private Company Company { get { return (Company)this.WindowVm.CompanyVm.Company; } }

        public PreparerWindow.ViewModel WindowVm { get; set; }
        public StatePageUiViewModel Vm { get; set; }
        
        public string PageName { get { return Vm.StateDisplayName; } }

        public event Action<bool, string> MonthlyValueChanged;

        /// <summary>
        /// Federal count properties that can be copied onto a state page. PreparePropertyTags also
        /// uses this list to decide which tagged properties get the state suffix, so adding a name
        /// here changes both the copy and the tagging.
        /// </summary>
        private String[] copyableValuesFromFederal = new string[] { 
            "AllYearFullTimeEmpCount",
            "AllYearTotalEmpCount",
            "JanFullTimeEmpCount",
            "JanTotalEmpCount",
            "FebFullTimeEmpCount",
            "FebTotalEmpCount",
            "MarFullTimeEmpCount",
            "MarTotalEmpCount",
            "AprFullTimeEmpCount",
            "AprTotalEmpCount",
            "MayFullTimeEmpCount",
            "MayTotalEmpCount",
            "JunFullTimeEmpCount",
            "JunTotalEmpCount",
            "JulFullTimeEmpCount",
            "JulTotalEmpCount",
            "AugFullTimeEmpCount",
            "AugTotalEmpCount",
            "SepFullTimeEmpCount",
            "SepTotalEmpCount",
            "OctFullTimeEmpCount",
            "OctTotalEmpCount",
            "NovFullTimeEmpCount",
            "NovTotalEmpCount",
            "DecFullTimeEmpCount",
            "DecTotalEmpCount"
        };

        public StatePageUiBase(StatePageUiViewModel vm)
        {
            InitializeComponent();
            Vm = vm;
            // Must come after Vm is set, because the rewritten tags append Vm.StateCode.
            PreparePropertyTags();
        }

        public void Init(PreparerWindow.ViewModel windowVm)
        {
            // Disables the page while WindowVm and DataContext are being assigned, so controls
            // cannot react before their bindings have a context.
            m_isInitializing = true;
            this.IsEnabled = false;
            WindowVm = windowVm;

            var company = Company;

            // Bindings point at this page, so XAML paths start with Vm or WindowVm.
            DataContext = this;
            this.IsEnabled = true;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            HelpIntegration.HookUiHelp(this, true);
            // Unhooked after the first load, so help is attached only once even if the page is
            // loaded again.
            this.Loaded -= Page_Loaded;
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            Vm.HasChanged = true;
        }

        private void MonthlyValueChangedHandler(object sender, RoutedEventArgs e)
        {
            if (MonthlyValueChanged != null)
            {
                MonthlyValueChanged(false, Vm.StateCode);
            }
        }

        private void btnCopyValuesFromFederal_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing unless both the state entity and the federal company entity exist, so a
            // half-initialized page cannot copy partial data.
            if (Vm?.Entity == null || WindowVm?.CompanyVm?.Entity == null)
                return;

            // Each value is copied by the same property name between the company entity and the
            // state entity, for example "JanTotalEmpCount".
            foreach (string propName in copyableValuesFromFederal)
                Vm.Entity.Set(propName, WindowVm.CompanyVm.Entity.Get(propName));

            // SingleOrDefault throws if two member infos share this state code, and gives null if
            // none match. Matching uses Equals, so it is case-sensitive, unlike the state matching
            // in the employee editor.
            StateAleMemberInfo stateAleInfo = WindowVm.CompanyVm.Company.StateAleMemberInfos.SingleOrDefault(s => s.Get("StateCode").Equals(Vm.StateCode));
            // Revalidates after the copy so error highlights reflect the new counts.
            ValidationManager.Instance.ValidateStateAleMemberInfoData(WindowVm.CompanyVm.Company, stateAleInfo);
        }

        /**
         * Because we cannot tag the Bindings, we can not reuse XAML for
         * the state pages the way we would like. To get around it we can programmatically add the state code to the paths at runtime.
         * The UI element's Tag will have PROP tags in where we add a seperator (;) and append some text.  We know that the only ones that
         * we do this with are the ones stored in the copyableValuesFromFederal array.  When binding the XAML the UI element linked to the
         * correct state context will use the Vm path with the correct state naming convention, and the federal page will refer to it's
         * context use no state code.
         */
        public void PreparePropertyTags()
        {
            // Walks every FrameworkElement in the page's visual tree. Elements not yet in the tree
            // at construction time are not rewritten.
            foreach (FrameworkElement obj in FindVisualChild.GetAllChildren(this).OfType<FrameworkElement>())
            {
                object obj2 = obj.Tag;
                if (obj2 != null)
                {
                    bool shouldChangeTag = false;
                    string source = obj2.ToString();
                    // A tag is a list of sections separated by ';', each section a list of fields
                    // separated by '|'. For example "PROP|JanTotalEmpCount" with state code "NY"
                    // becomes "PROP|JanTotalEmpCountStateNY".
                    string[] array = source.Split(";".ToCharArray());

                    for (int i = 0; i < array.Length; i++)
                    {
                        string[] array2 = array[i].Split("|".ToCharArray());

                        // The length check only rules out an empty split. A lone "PROP" section
                        // with no second field would make array2[1] throw.
                        if (array2.Length != 0 && array2[0] == "PROP")
                        {
                            // Matching ignores case, but the suffix is appended to the name
                            // exactly as written in the tag.
                            if (copyableValuesFromFederal.Contains(array2[1], StringComparer.InvariantCultureIgnoreCase))
                            {
                                array2[1] = array2[1] + "State" + this.Vm.StateCode;
                                array[i] = string.Join("|", array2);
                                shouldChangeTag = true;
                            }
                        }
                    }

                    // Only changed tags are written back, which leaves tags that are not strings
                    // as they were.
                    if (shouldChangeTag)
                    {
                        obj2 = string.Join(";", array);
                        obj.Tag = obj2;
                    }
                }
            }
        }
    }
}
