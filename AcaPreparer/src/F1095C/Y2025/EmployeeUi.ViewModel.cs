/*
 * Part of the employee editor, holding its step modes and a view model. The view model exposes
 * string collections as dependency properties for the editor's bindings. One method fills the
 * destination states from shared lists, keeping only states with a checked filing in the window. A
 * converter alongside picks a tab background resource from the Tag of the element it is given.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using AcaSupport;
using AcaSupport.F1095C.Y2025;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace AcaPreparer.F1095C.Y2025
{
    public partial class EmployeeUi : UserControl, IProcessStepUiNew, IEmployeeEditor
    {
        public enum StepModes
        {
            ContactInfo,
            CoveredIndividuals,
            ElectronicDelivery,
            Coverage,
        }

        #region ViewModels

        /// <summary>
        /// Derives from DependencyObject so that assigning a new collection notifies bindings.
        /// Changes inside a collection are reported by ObservableCollection itself.
        /// </summary>
        public class ViewModel : DependencyObject
        {

            /// <summary>
            /// Registered with no metadata, so the value stays null until a collection is assigned;
            /// the same holds for the properties below.
            /// </summary>
            public static DependencyProperty StatesProperty =
                DependencyProperty.Register("States", typeof(ObservableCollection<string>), typeof(ViewModel), null, null);
            public ObservableCollection<string> States
            {
                get { return (ObservableCollection<string>)GetValue(StatesProperty); }
                set { SetValue(StatesProperty, value); }
            }

            public static DependencyProperty CountryCodesProperty =
                DependencyProperty.Register("CountryCodes", typeof(ObservableCollection<string>), typeof(ViewModel), null, null);
            public ObservableCollection<string> CountryCodes
            {
                get { return (ObservableCollection<string>)GetValue(CountryCodesProperty); }
                set { SetValue(CountryCodesProperty, value); }
            }

            public static DependencyProperty OfferOfCoverageCodesProperty =
                DependencyProperty.Register("OfferOfCoverageCodes", typeof(ObservableCollection<string>), typeof(ViewModel), null, null);
            public ObservableCollection<string> OfferOfCoverageCodes
            {
                get { return (ObservableCollection<string>)GetValue(OfferOfCoverageCodesProperty); }
                set { SetValue(OfferOfCoverageCodesProperty, value); }
            }

            public static readonly DependencyProperty SafeHarborCodesProperty = DependencyProperty.Register(
                "SafeHarborCodes", typeof (ObservableCollection<string>), typeof (ViewModel));
            public ObservableCollection<string> SafeHarborCodes
            {
                get { return (ObservableCollection<string>) GetValue(SafeHarborCodesProperty); }
                set { SetValue(SafeHarborCodesProperty, value); }
            }

            public static readonly DependencyProperty MonthsProperty = DependencyProperty.Register(
                "Months", typeof (ObservableCollection<string>), typeof (ViewModel));
            public ObservableCollection<string> Months
            {
                get { return (ObservableCollection<string>) GetValue(MonthsProperty); }
                set { SetValue(MonthsProperty, value); }
            }

            public static readonly DependencyProperty MonthNumbersProperty = DependencyProperty.Register(
                "MonthNumbers", typeof (ObservableCollection<string>), typeof (ViewModel));
            public ObservableCollection<string> MonthNumbers
            {
                get { return (ObservableCollection<string>) GetValue(MonthNumbersProperty); }
                set { SetValue(MonthNumbersProperty, value); }
            }

            public static readonly DependencyProperty DestinationStatesProperty =
                DependencyProperty.Register("DestinationStates", typeof(ObservableCollection<DestinationStateData>),
                typeof(ViewModel));
            public ObservableCollection<DestinationStateData> DestinationStates
            {
                get { return (ObservableCollection<DestinationStateData>)GetValue(DestinationStatesProperty); }
                set { SetValue(DestinationStatesProperty, value); }
            }
            /// <summary>
            /// Builds state entries from three lists in ListManager: codes, names and display
            /// names. It keeps an entry only if a window state filing has the same code, ignoring
            /// case, and is checked. A filing whose IsChecked is null counts as unchecked. For
            /// example, a checked filing with code "ca" keeps the entry whose code is "CA".
            /// </summary>
            public void LoadDestinationStatesValues(PreparerWindow.ViewModel windowVm)
            {
                // Assigns a whole new collection rather than editing the old one, so bound
                // controls see a single property change.
                DestinationStates =
                    new ObservableCollection<DestinationStateData>(DestinationStateData.GetDestinationStateDatas(
                        ListManager.Instance.Lists["DestinationStates"],
                        ListManager.Instance.Lists["DestinationStateNames"], 
                        ListManager.Instance.Lists["DestinationStateDisplayNames"], null).Where(dsd =>
                            windowVm.StateFilings.Any(sf => (sf.IsChecked??false) && sf.DestinationStateCode.Equals(dsd.DestinationStateCode, StringComparison.InvariantCultureIgnoreCase))
                        ));
            }
        }
        #endregion
    }

    /// <summary>
    /// Chooses a background resource by the Tag on the bound element. Tag text exactly equal to
    /// EMPLOYEE gives the employee background; any other text, or no tag, gives the
    /// covered-individual one.
    /// </summary>
    public class ActiveTabBackgroundConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value is cast to FrameworkElement, so the binding must pass the element itself
            // and not its tag.
            if (((FrameworkElement)value).Tag != null
                && ((FrameworkElement)value).Tag.ToString() == "EMPLOYEE")
                return Application.Current.FindResource("ActiveTabBackgroundEmployee");

            return Application.Current.FindResource("ActiveTabBackgroundCoveredIndividual");
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
