/*
 * Backs a per-state page showing full-time and total employee counts for the year and each month.
 * At construction it rewrites the tags of its visual children, adding State and the state code to
 * count property names so they differ from the federal ones. Init must follow construction to set
 * the window view model and bind the page to itself. A copy button pulls the federal counts into
 * the state entity and revalidates the matching state member info. Text edits mark the view model
 * changed, and monthly edits raise MonthlyValueChanged with false and the state code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using AcaSupport;
using AcaSupport.F1095C.Y2025;
using AcaSupport.Prototypes;
using Company = AcaSupport.F1095C.Y2025.Company;

namespace AcaPreparer.F1095C.Y2025
{

    public partial class StatePageUiBase : Page, IStatePageUiNew, IPageSortHelper
    {
        bool m_isInitializing = false;

        public PreparerWindow.ViewModel WindowVm { get; set; }
        public StatePageUiViewModel Vm { get; set; }
        public string PageName { get { return Vm.StateDisplayName; } }

        /// <summary>
        /// The cast throws if the company view model holds a Company of another type.
        /// </summary>
        Company GetCompany() => (Company)WindowVm.CompanyVm.Company;
        public event Action<bool, string> MonthlyValueChanged;

        /// <summary>
        /// Property names shared by the federal company entity and the state entity. This list
        /// drives both the copy button and the tag rewriting.
        /// </summary>
        readonly string [] copyableValuesFromFederal = {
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

        /// <summary>
        /// PreparePropertyTags runs after InitializeComponent so the children exist, and after Vm
        /// is set because it reads Vm.StateCode.
        /// </summary>
        public StatePageUiBase(StatePageUiViewModel vm)
        {
            InitializeComponent();
            Vm = vm;
            PreparePropertyTags();
        }

        #region IProcessStepUi Members

        /// <summary>
        /// Disables the page while the window view model is stored, then binds the page to itself
        /// so XAML paths reach WindowVm and Vm.
        /// </summary>
        public void Init(PreparerWindow.ViewModel windowVm)
        {
            m_isInitializing = true;
            IsEnabled = false;
            WindowVm = windowVm;
            GetCompany();
            DataContext = this;
            IsEnabled = true;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            HelpIntegration.HookUiHelp(this, true);
            // Unsubscribes after the first load, so help is hooked once even if the page is loaded
            // again.
            Loaded -= Page_Loaded;
        }
        #endregion

        #region Event Handlers

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            Vm.HasChanged = true;
        }

        private void MonthlyValueChangedHandler(object sender, RoutedEventArgs e)
        {
            // Passes false to mark a state page as the source; the federal page passes true and
            // Federal.
            MonthlyValueChanged?.Invoke(false, Vm.StateCode);
        }

        #endregion

        private void btnCopyValuesFromFederal_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing unless both the state entity and the federal company entity exist.
            if (this.Vm?.Entity == null || this.WindowVm?.CompanyVm?.Entity == null) return;

            foreach (var prop in this.copyableValuesFromFederal)
            {
                // Copies each count by name from the federal entity, overwriting whatever the
                // state entity held.
                this.Vm.Entity.Set(prop, this.WindowVm.CompanyVm.Entity.Get(prop));
            }

            // SingleOrDefault throws if two infos share this state code; if none matches, null is
            // passed to validation.
            var stateAleMemberInfo = this.WindowVm.CompanyVm.Company.StateAleMemberInfos
                .SingleOrDefault(s => s.Get("StateCode").Equals(this.Vm.StateCode));

            ValidationManager.Instance.ValidateStateAleMemberInfoData(this.WindowVm.CompanyVm.Company, stateAleMemberInfo);
        }

        public void PreparePropertyTags()
        {
            // This appends State{code} to any property tags that need a State code to be unique from the corresponding Federal property.

            List<FrameworkElement> allFrameworkElementChildren = FindVisualChild.GetAllChildren(this).OfType<FrameworkElement>().ToList();

            foreach (var child in allFrameworkElementChildren)
            {
                object tagObj = child.Tag;

                if (tagObj != null)
                {
                    // A tag holds entries separated by semicolons, each split on "|" into parts.
                    // For example, PROP|JanTotalEmpCount on a page with state code CA becomes
                    // PROP|JanTotalEmpCountStateCA.
                    var tagPropStrings = tagObj.ToString().Split(";".ToCharArray());
                    bool isDirty = false;
                    for (int i = 0; i < tagPropStrings.Length; i++)
                    {
                        string[] tagParts = tagPropStrings[i].Split("|".ToCharArray());

                        // The name is matched ignoring case, and any parts after it are kept
                        // unchanged when the entry is rejoined.
                        if (tagParts.Length >= 1
                            && tagParts[0] == "PROP"
                            && copyableValuesFromFederal.Contains(tagParts[1], StringComparer.InvariantCultureIgnoreCase))
                        {
                            tagParts[1] += "State" + this.Vm.StateCode;
                            tagPropStrings[i] = string.Join("|", tagParts);
                            isDirty = true;
                        }
                    }

                    // The tag is written back only when an entry changed, so other elements keep
                    // their original tag object.
                    if (isDirty)
                    {
                        tagObj = String.Join(";", tagPropStrings);
                        child.Tag = tagObj;
                    }
                }
            }
        }
    }
}
