/*
 * Holds the lookup lists that the employee editor's controls bind to, as dependency properties on
 * a nested ViewModel, so bindings see each replaced collection. Most lists are set from outside.
 * DestinationStates is built by LoadDestinationStatesValues from the shared ListManager lists,
 * filtered to the state filings checked on the preparer window's view model.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using AcaSupport;
using AcaSupport.Prototypes;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Input;
using Telerik.Windows.Controls.GridView;

namespace AcaPreparer.F1095C.Y2020
{
    /// <summary>
    /// Interaction logic for EmployeeUi.xaml
    /// </summary>
    public partial class EmployeeUi : UserControl, IProcessStepUiNew, IEmployeeEditor
    {
        public enum StepModes
        {
            ContactInfo,
            CoveredIndividuals,
            ElectronicDelivery,
            Coverage
        }

        #region Dependency Properties

        /// <summary>
        /// A DependencyObject, so WPF bindings get change notification from SetValue without
        /// INotifyPropertyChanged.
        /// </summary>
        public class ViewModel : DependencyObject
        {
            /// <summary>
            /// The registered name "States" is what XAML bindings use, so it must match the wrapper
            /// property's name.
            /// </summary>
            public static DependencyProperty StatesProperty =
            DependencyProperty.Register("States", typeof(ObservableCollection<string>), typeof(ViewModel));
            /// <summary>
            /// WPF sets dependency properties from XAML and bindings through SetValue directly,
            /// skipping this wrapper, so any logic added to the getter or setter would not run for
            /// those updates.
            /// </summary>
            public ObservableCollection<string> States
            {
                get
                {
                    return (ObservableCollection<string>)GetValue(StatesProperty);
                }
                set
                {
                    SetValue(StatesProperty, value);
                }
            }

            public static DependencyProperty CountryCodesProperty =
            DependencyProperty.Register("CountryCodes", typeof(ObservableCollection<string>), typeof(ViewModel));
            public ObservableCollection<string> CountryCodes
            {
                get
                {
                    return (ObservableCollection<string>)GetValue(CountryCodesProperty);
                }
                set
                {
                    SetValue(CountryCodesProperty, value);
                }
            }

            public static DependencyProperty OfferOfCoverageCodesProperty =
            DependencyProperty.Register("OfferOfCoverageCodes", typeof(ObservableCollection<string>), typeof(ViewModel));
            public ObservableCollection<string> OfferOfCoverageCodes
            {
                get
                {
                    return (ObservableCollection<string>)GetValue(OfferOfCoverageCodesProperty);
                }
                set
                {
                    SetValue(OfferOfCoverageCodesProperty, value);
                }
            }

            public static readonly DependencyProperty SafeHarborCodesProperty =
            DependencyProperty.Register("SafeHarborCodes", typeof(ObservableCollection<string>), typeof(ViewModel));
            public ObservableCollection<string> SafeHarborCodes
            {
                get
                {
                    return (ObservableCollection<string>)GetValue(SafeHarborCodesProperty);
                }
                set
                {
                    SetValue(SafeHarborCodesProperty, value);
                }
            }

            public static readonly DependencyProperty MonthsProperty =
            DependencyProperty.Register("Months", typeof(ObservableCollection<string>), typeof(ViewModel));
            public ObservableCollection<string> Months
            {
                get
                {
                    return (ObservableCollection<string>)GetValue(MonthsProperty);
                }
                set
                {
                    SetValue(MonthsProperty, value);
                }
            }

            /// <summary>
            /// Month numbers are held as strings, like the other code lists, not as integers.
            /// </summary>
            public static readonly DependencyProperty MonthNumbersProperty =
            DependencyProperty.Register("MonthNumbers", typeof(ObservableCollection<string>), typeof(ViewModel));

            public ObservableCollection<string> MonthNumbers
            {
                get
                {
                    return (ObservableCollection<string>)GetValue(MonthNumbersProperty);
                }
                set
                {
                    SetValue(MonthNumbersProperty, value);
                }
            }

            /// <summary>
            /// Only the instance replaced by LoadDestinationStatesValues reaches bindings here;
            /// items changed inside a DestinationStateData are not reported by this property.
            /// </summary>
            public static readonly DependencyProperty DestinationStatesProperty =
            DependencyProperty.Register("DestinationStates", typeof(ObservableCollection<DestinationStateData>), typeof(ViewModel));
            public ObservableCollection<DestinationStateData> DestinationStates
            {
                get
                {
                    return (ObservableCollection<DestinationStateData>)GetValue(DestinationStatesProperty);
                }
                set
                {
                    SetValue(DestinationStatesProperty, value);
                }
            }
            /// <summary>
            /// Needs windowVm.StateFilings to be set, and the ListManager must hold the three lists
            /// named here, which GetDestinationStateDatas combines into one DestinationStateData
            /// list. A filing whose IsChecked is null counts as unchecked. Codes are compared
            /// ignoring case, so a checked filing with code "ca" keeps a destination whose code is
            /// "CA". The whole collection is replaced rather than edited, so the SetValue change
            /// notification tells bound controls to reload.
            /// </summary>
            public void LoadDestinationStatesValues(PreparerWindow.ViewModel windowVm)
            {
                DestinationStates = new ObservableCollection<DestinationStateData>(
                    DestinationStateData.GetDestinationStateDatas(
                        ListManager.Instance.Lists["DestinationStates"],
                        ListManager.Instance.Lists["DestinationStateNames"],
                        ListManager.Instance.Lists["DestinationStateDisplayNames"])
                    .Where(dsd => windowVm.StateFilings.Any(sf =>
                        sf.IsChecked.GetValueOrDefault() &&
                        sf.DestinationStateCode.Equals(dsd.DestinationStateCode, StringComparison.InvariantCultureIgnoreCase))));
            }
        }
        #endregion
    }
}
