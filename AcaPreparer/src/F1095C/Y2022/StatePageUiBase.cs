/*
 * Shows one state's page, bound to itself so XAML can reach both its state view model and the
 * window view model. The constructor needs the view model first, because it rewrites PROP tags of
 * the employee count fields to state-specific names built from Vm.StateCode. Init must run before
 * the copy button does anything, since the button returns early without the window's company
 * entity. The button copies the federal counts into the state entity by name and then validates
 * the state's member info. Text edits set HasChanged, and monthly edits raise MonthlyValueChanged
 * with false and the state code.
 */
using System;
using System.Linq;
using AcaSupport.Prototypes;
using AcaSupport;
using AcaSupport.F1095C.Y2022;
using System.Windows;
using System.Windows.Controls;
using AcaPreparer.Controls;
using Telerik.Windows.Controls.Data.PropertyGrid;
using System.Windows.Controls.Primitives;

namespace AcaPreparer.F1095C.Y2022
{
    public partial class StatePageUiBase : Page, IStatePageUiNew, IPageSortHelper
    {
        private bool m_isInitializing;

        private AcaSupport.F1095C.Y2022.Company GetCompany()
        {
            // The cast throws if the company is a non-null object of another type.
            return (AcaSupport.F1095C.Y2022.Company)WindowVm.CompanyVm.Company;
        }

        public PreparerWindow.ViewModel WindowVm { get; set; }

        public StatePageUiViewModel Vm { get; set; }

        /// <summary>
        /// The page's displayed name is the state's display name from Vm.
        /// </summary>
        public string PageName
        {
            get { return Vm.StateDisplayName; }
        }

        public event Action<bool, string> MonthlyValueChanged;

        public StatePageUiBase(StatePageUiViewModel vm)
        {
            // InitializeComponent comes first so the child elements exist when their tags are
            // rewritten.
            InitializeComponent();
            this.Vm = vm;
            PreparePropertyTags();
        }

        public void Init(PreparerWindow.ViewModel windowVm)
        {
            m_isInitializing = true;
            // The page stays disabled while its window view model and DataContext are being set.
            this.IsEnabled = false;
            WindowVm = windowVm;
            // The returned company is not kept, but the call still throws if CompanyVm is null or
            // holds a company of another type, ending Init before DataContext is set.
            GetCompany();

            this.DataContext = this;

            this.IsEnabled = true;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            HelpIntegration.HookUiHelp(this, true);
            // Unsubscribing makes the help hook run on the first load only.
            this.Loaded -= Page_Loaded;
        }

        private void TextBox_TextChanged(object sender, EventArgs e)
        {
            this.Vm.HasChanged = true;
        }
        /// <summary>
        /// Twenty-six property names: the all-year pair plus a full-time and a total count for each
        /// of twelve months. They drive both the copy from federal values and the tag rewriting.
        /// </summary>
        string[] copyableValuesFromFederal = new string[] {"AllYearFullTimeEmpCount",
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
                                                                "DecTotalEmpCount"};


        private void MonthlyValueChangedHandler(object sender, RoutedEventArgs e)
        {
            this.MonthlyValueChanged?.Invoke(false, Vm.StateCode);
        }

        private void btnCopyValuesFromFederal_Click(object sender, RoutedEventArgs e)
        {
            if (Vm?.Entity == null || WindowVm?.CompanyVm?.Entity == null)
            {
                return;
            }

            //Populate fields
            foreach (var copyableValue in copyableValuesFromFederal)
            {
                // Each value is read and written under the same name, without the State suffix
                // used in tags.
                Vm.Entity.Set(copyableValue, WindowVm.CompanyVm.Entity.Get(copyableValue));
            }

            //validate
            var aleMemberInfo = WindowVm.CompanyVm.Company.StateAleMemberInfos.SingleOrDefault(s => s.Get("StateCode").Equals(Vm.StateCode));
            // SingleOrDefault gives null when no member info has this state code and throws if
            // several do; the result reaches the validator unchanged.
            ValidationManager.Instance.ValidateStateAleMemberInfoData(WindowVm.CompanyVm.Company, aleMemberInfo);
        }

        /// <summary>
        /// Tags hold entries separated by semicolons, each split on pipes. An entry whose first
        /// part is PROP and whose second part matches a copyable name, ignoring case, gets State
        /// plus the state code appended. With state code CA, "PROP|JanTotalEmpCount;X|y" becomes
        /// "PROP|JanTotalEmpCountStateCA;X|y". A renamed entry no longer matches, so calling this
        /// again changes nothing.
        /// </summary>
        public void PreparePropertyTags()
        {
            foreach (var item in this.GetAllChildren().OfType<FrameworkElement>())
            {
                var tag = item.Tag;

                if (tag == null)
                    continue;

                var tags = tag.ToString().Split(";".ToCharArray());

                var didModification = false;
                for (var i = 0; i < tags.Length; i++)
                {
                    var subtags = tags[i].Split("|".ToCharArray());

                    if ((subtags.Length <= 0) || (subtags[0] != "PROP"))
                        continue;

                    if (copyableValuesFromFederal.Contains(subtags[1], StringComparer.InvariantCultureIgnoreCase))
                    {
                        subtags[1] += $"State{Vm.StateCode}";
                        tags[i] = string.Join("|", subtags);
                        didModification = true;
                    }
                }

                // Only changed tags are written back, leaving other elements' Tag objects as they
                // were.
                if (didModification)
                {
                    tag = string.Join(";", tags);
                    item.Tag = tag;
                }
            }
        }
    }
}
