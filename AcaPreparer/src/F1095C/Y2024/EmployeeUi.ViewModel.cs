/*
 * Holds the lookup lists an employee editor binds to, stored as WPF dependency properties on a
 * nested view model so that assigning a new collection notifies bindings. Only DestinationStates
 * is filled here: LoadDestinationStatesValues builds it from the shared lists in ListManager,
 * keeping just the states the window's checked state filings name. The enum names the steps the
 * editor can show.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using AcaSupport;
using AcaSupport.F1095C.Y2024;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace AcaPreparer.F1095C.Y2024 {
    /// <summary>
    /// Interaction logic for EmployeeUi.xaml
    /// </summary>
    public partial class EmployeeUi : UserControl, IProcessStepUiNew, IEmployeeEditor
    {
        #region ViewModel
        /// <summary>
        /// Derives from DependencyObject so each list can be a dependency property; values must be
        /// read and set on the thread that created the instance.
        /// </summary>
        public class ViewModel : DependencyObject {
            #region DependencyProperties
            /// <summary>
            /// Registered without metadata, so the value starts null until assigned. Replacing the
            /// whole collection raises a property change, while additions inside it are reported
            /// only through the ObservableCollection's own events.
            /// </summary>
            public static DependencyProperty StatesProperty = DependencyProperty.Register("States", typeof(ObservableCollection<string>), typeof(ViewModel), null, null);
            public ObservableCollection<string> States {
                get { return (ObservableCollection<string>)GetValue(StatesProperty); }
                set { SetValue(StatesProperty, value); }
            }

            public static DependencyProperty CountryCodesProperty = DependencyProperty.Register("CountryCodes", typeof(ObservableCollection<string>), typeof(ViewModel), null, null);
            public ObservableCollection<string> CountryCodes {
                get { return (ObservableCollection<string>)GetValue(CountryCodesProperty); }
                set { SetValue(CountryCodesProperty, value); }
            }

            public static DependencyProperty OfferOfCoverageCodesProperty = DependencyProperty.Register("OfferOfCoverageCodes", typeof(ObservableCollection<string>), typeof(ViewModel), null, null);
            public ObservableCollection<string> OfferOfCoverageCodes {
                get { return (ObservableCollection<string>)GetValue(OfferOfCoverageCodesProperty); }
                set { SetValue(OfferOfCoverageCodesProperty, value); }
            }

            /// <summary>
            /// Same pattern as the lists above, with the registration held in a readonly field so
            /// it cannot be replaced.
            /// </summary>
            public static readonly DependencyProperty SafeHarborCodesProperty = DependencyProperty.Register("SafeHarborCodes", typeof(ObservableCollection<string>), typeof(ViewModel));
            public ObservableCollection<string> SafeHarborCodes {
                get { return (ObservableCollection<string>)GetValue(SafeHarborCodesProperty); }
                set { SetValue(SafeHarborCodesProperty, value); }
            }

            public static readonly DependencyProperty MonthsProperty = DependencyProperty.Register("Months", typeof(ObservableCollection<string>), typeof(ViewModel));
            public ObservableCollection<string> Months {
                get { return (ObservableCollection<string>)GetValue(MonthsProperty); }
                set { SetValue(MonthsProperty, value); }
            }

            public static readonly DependencyProperty MonthNumbersProperty = DependencyProperty.Register("MonthNumbers", typeof(ObservableCollection<string>), typeof(ViewModel));
            public ObservableCollection<string> MonthNumbers {
                get { return (ObservableCollection<string>)GetValue(MonthNumbersProperty); }
                set { SetValue(MonthNumbersProperty, value); }
            }

            public static readonly DependencyProperty DestinationStatesProperty = DependencyProperty.Register("DestinationStates", typeof(ObservableCollection<DestinationStateData>), typeof(ViewModel));
            public ObservableCollection<DestinationStateData> DestinationStates {
                get { return (ObservableCollection<DestinationStateData>)GetValue(DestinationStatesProperty); }
                set { SetValue(DestinationStatesProperty, value); }
            }
            #endregion
            
            /// <summary>
            /// Needs windowVm and its StateFilings to be non-null. A destination state is kept only
            /// if some filing is checked (IsChecked == true, so null counts as unchecked) and its
            /// code matches ignoring case; for example, filings CA checked and NJ unchecked keep
            /// only CA.
            /// </summary>
            public void LoadDestinationStatesValues(PreparerWindow.ViewModel windowVm) {
                // The collection constructor enumerates the filter once, so later changes to
                // StateFilings or their check marks need another call before DestinationStates
                // reflects them.
                DestinationStates = new ObservableCollection<DestinationStateData>(
                    DestinationStateData.GetDestinationStateDatas(
                        ListManager.Instance.Lists["DestinationStates"],
                        ListManager.Instance.Lists["DestinationStateNames"],
                        ListManager.Instance.Lists["DestinationStateDisplayNames"],
                        null)
                    .Where((DestinationStateData dsd) => (windowVm.StateFilings.Any(sf => sf.IsChecked == true && sf.DestinationStateCode.Equals(dsd.DestinationStateCode, StringComparison.InvariantCultureIgnoreCase)))));
            }
        }
        #endregion

        /// <summary>
        /// Declared order gives ContactInfo the underlying value 0 through Coverage at 3.
        /// </summary>
        public enum StepModes { ContactInfo, CoveredIndividuals, ElectronicDelivery, Coverage }
    }
}
