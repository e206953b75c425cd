/*
 * Holds the employee editor's pick lists as dependency properties so XAML can bind to them and see
 * each reassignment. The destination state list is built from the shared list manager and keeps
 * only the states whose filing is checked in the window view model. StepModes names the editor's
 * steps.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using AcaPreparer;
using AcaSupport;
using AcaSupport.F1095C.Y2021;
using AcaSupport.Prototypes;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace AcaPreparer.F1095C.Y2021
{
    public partial class EmployeeUi : UserControl, IProcessStepUiNew, IEmployeeEditor
    {
        /// <summary>
        /// Deriving from DependencyObject lets the WPF property system notify bindings when a
        /// property changes. Every property here is registered without metadata, so it reads null
        /// until it is assigned.
        /// </summary>
        public class ViewModel : DependencyObject
        {
            /// <summary>
            /// The registered name must match the CLR wrapper's name, because XAML bindings resolve
            /// the property by that name.
            /// </summary>
            public static DependencyProperty StatesProperty = DependencyProperty.Register("States", typeof(ObservableCollection<String>), typeof(ViewModel));
            public static DependencyProperty CountryCodesProperty = DependencyProperty.Register("CountryCodes", typeof(ObservableCollection<String>), typeof(ViewModel));
            public static DependencyProperty OfferOfCoverageCodesProperty = DependencyProperty.Register("OfferOfCoverageCodes", typeof(ObservableCollection<String>), typeof(ViewModel));
            public static readonly DependencyProperty SafeHarborCodesProperty =
                               DependencyProperty.Register("SafeHarborCodes",
                                                                                                       typeof(ObservableCollection<String>),
                                                                                                       typeof(ViewModel));
            public static readonly DependencyProperty MonthsProperty =
                               DependencyProperty.Register("Months",
                                                                                                       typeof(ObservableCollection<String>),
                                                                                                       typeof(ViewModel));
            public static readonly DependencyProperty MonthNumbersProperty =
                               DependencyProperty.Register("MonthNumbers",
                                                                                                       typeof(ObservableCollection<String>),
                                                                                                       typeof(ViewModel));
            public static readonly DependencyProperty DestinationStatesProperty =
                               DependencyProperty.Register("DestinationStates",
                                                                                                       typeof(ObservableCollection<DestinationStateData>),
                                                                                                       typeof(ViewModel));

            /// <summary>
            /// The wrappers only forward to GetValue/SetValue, and bindings set values without
            /// calling them. Logic added inside a wrapper would not run when a change comes from
            /// XAML.
            /// </summary>
            public ObservableCollection<String> States
            {
                get { return (ObservableCollection<String>)GetValue(StatesProperty); }
                set { SetValue(StatesProperty, value); }
            }

            public ObservableCollection<String> CountryCodes
            {
                get { return (ObservableCollection<String>)GetValue(CountryCodesProperty); }
                set { SetValue(CountryCodesProperty, value); }
            }

            public ObservableCollection<String> OfferOfCoverageCodes
            {
                get { return (ObservableCollection<String>)GetValue(OfferOfCoverageCodesProperty); }
                set { SetValue(OfferOfCoverageCodesProperty, value); }
            }

            public ObservableCollection<String> SafeHarborCodes
            {
                get { return (ObservableCollection<String>)GetValue(SafeHarborCodesProperty); }
                set { SetValue(SafeHarborCodesProperty, value); }
            }

            public ObservableCollection<String> Months
            {
                get { return (ObservableCollection<String>)GetValue(MonthsProperty); }
                set { SetValue(MonthsProperty, value); }
            }

            public ObservableCollection<String> MonthNumbers
            {
                get { return (ObservableCollection<String>)GetValue(MonthNumbersProperty); }
                set { SetValue(MonthNumbersProperty, value); }
            }

            public ObservableCollection<DestinationStateData> DestinationStates
            {
                get { return (ObservableCollection<DestinationStateData>)GetValue(DestinationStatesProperty); }
                set { SetValue(DestinationStatesProperty, value); }
            }

            /// <summary>
            /// Builds DestinationStateData entries from three list-manager lists, passing null as
            /// the fourth argument. It keeps an entry only if some state filing is checked and has
            /// the same code, ignoring case. A null IsChecked counts as unchecked. For example,
            /// with filings CA checked and NJ unchecked, only the CA entry survives. The filter
            /// runs immediately while the collection is built, so later filing changes need another
            /// call. The whole collection is replaced, so bindings receive a new instance rather
            /// than item-change notifications.
            /// </summary>
            public void LoadDestinationStatesValues(PreparerWindow.ViewModel windowVm)
            {
                DestinationStates = new ObservableCollection<DestinationStateData>(
                    DestinationStateData.GetDestinationStateDatas(
                        AcaSupport.ListManager.Instance.Lists["DestinationStates"],
                        AcaSupport.ListManager.Instance.Lists["DestinationStateNames"],
                        AcaSupport.ListManager.Instance.Lists["DestinationStateDisplayNames"],
                        null
                    ).Where(
                        dsd => windowVm.StateFilings.Any(
                            sf => (sf.IsChecked ?? false) && sf.DestinationStateCode.Equals(dsd.DestinationStateCode, StringComparison.InvariantCultureIgnoreCase)
                        )
                    ));
            }
        }

        /// <summary>
        /// The four steps have the underlying values 0 to 3 in this order, so reordering them
        /// changes any stored or compared numeric value.
        /// </summary>
        public enum StepModes { ContactInfo, CoveredIndividuals, ElectronicDelivery, Coverage }
    }
}
