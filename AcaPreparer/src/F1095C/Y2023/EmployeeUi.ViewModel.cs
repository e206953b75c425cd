/*
 * Holds the lookup lists that the employee editor binds to, as dependency properties on a nested
 * ViewModel, along with an enum of editor step modes. LoadDestinationStatesValues builds the
 * destination-state choices from three ListManager lists. It then narrows them to the states the
 * user has checked for filing in the window view model, so StateFilings must be filled before it
 * runs. A converter in the same file picks a tab background brush from the Tag of the element it
 * receives.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using AcaSupport;
using AcaSupport.F1095C.Y2023;
using Telerik.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using static AcaPreparer.PreparerWindow;
using static AcaPreparer.PreparerWindow.ViewModel;
using static AcaSupport.AcaSupportConstants;
using static AcaSupport.AcaSupportConstants.Codes;
using static AcaSupport.AcaSupportConstants.ListIds;
using static AcaSupport.AcaSupportConstants.Text;
using static AcaSupport.ListManager;

namespace AcaPreparer.F1095C.Y2023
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

		/// <summary>
		/// Deriving from DependencyObject lets each property raise WPF change notifications through
		/// SetValue without INotifyPropertyChanged. It also ties instances to the thread that
		/// created them, so it must be read and written on the UI thread.
		/// </summary>
		public class ViewModel : DependencyObject
		{
			/// <summary>
			/// These three are registered with null metadata, so they default to null, and bound
			/// lists stay empty until a caller assigns a collection.
			/// </summary>
			public static DependencyProperty StatesProperty = DependencyProperty.Register("States", typeof( ObservableCollection<string> ), typeof( ViewModel ), null);
			public static DependencyProperty CountryCodesProperty = DependencyProperty.Register("CountryCodes", typeof( ObservableCollection<string> ), typeof( ViewModel ), null);
			public static DependencyProperty OfferOfCoverageCodesProperty = DependencyProperty.Register("OfferOfCoverageCodes", typeof( ObservableCollection<string> ), typeof( ViewModel ), null);

			public ObservableCollection<string> States
			{
				get { return (ObservableCollection<string>) GetValue(StatesProperty); }
				set { SetValue(StatesProperty, value); }
			}

			public ObservableCollection<string> CountryCodes
			{
				get { return (ObservableCollection<string>) GetValue(CountryCodesProperty); }
				set { SetValue(CountryCodesProperty, value); }
			}

			public ObservableCollection<string> OfferOfCoverageCodes
			{
				get { return (ObservableCollection<string>) GetValue(OfferOfCoverageCodesProperty); }
				set { SetValue(OfferOfCoverageCodesProperty, value); }
			}

			/// <summary>
			/// This property is registered without metadata, which likewise defaults to null.
			/// </summary>
			public static readonly DependencyProperty SafeHarborCodesProperty =
				DependencyProperty.Register(nameof(SafeHarborCodes), typeof(ObservableCollection<string>), typeof(ViewModel));

			public ObservableCollection<string> SafeHarborCodes
			{
				get => (ObservableCollection<string>)GetValue(SafeHarborCodesProperty);
				set => SetValue(SafeHarborCodesProperty, value);
			}

			public static readonly DependencyProperty MonthsProperty =
				DependencyProperty.Register(nameof(Months), typeof(ObservableCollection<string>), typeof(ViewModel));

			public ObservableCollection<string> Months
			{
				get => (ObservableCollection<string>)GetValue(MonthsProperty);
				set => SetValue(MonthsProperty, value);
			}

			public static readonly DependencyProperty MonthNumbersProperty =
				DependencyProperty.Register(nameof(MonthNumbers), typeof(ObservableCollection<string>), typeof(ViewModel));

			public ObservableCollection<string> MonthNumbers
			{
				get => (ObservableCollection<string>)GetValue(MonthNumbersProperty);
				set => SetValue(MonthNumbersProperty, value);
			}
			public static readonly DependencyProperty DestinationStatesProperty =
				DependencyProperty.Register(nameof(DestinationStates), typeof(ObservableCollection<DestinationStateData>), typeof(ViewModel));

			public ObservableCollection<DestinationStateData> DestinationStates
			{
				get => (ObservableCollection<DestinationStateData>)GetValue(DestinationStatesProperty);
				set => SetValue(DestinationStatesProperty, value);
			}

			/// <summary>
			/// Assigning a new collection rather than editing the old one makes the property
			/// change, so every binding picks up the new list.
			/// </summary>
			public void LoadDestinationStatesValues(PreparerWindow.ViewModel windowVm)
			{
				// The three named lists are handed together to GetDestinationStateDatas, with null
				// as the fourth argument. A state survives the filter only if some filing has
				// IsChecked true and the same state code, compared without regard to case. For
				// example, with filings CA checked and NJ unchecked, only the CA entry remains. A
				// null IsChecked counts as unchecked.
				DestinationStates = new ObservableCollection<DestinationStateData>(DestinationStateData
					.GetDestinationStateDatas(ListManager.Instance.Lists["DestinationStates"], ListManager.Instance.Lists["DestinationStateNames"], ListManager.Instance.Lists["DestinationStateDisplayNames"], null)
					.Where(dsd => windowVm.StateFilings.Any(sf => sf.IsChecked.GetValueOrDefault() && sf.DestinationStateCode.Equals(dsd.DestinationStateCode, StringComparison.InvariantCultureIgnoreCase))));
			}
		}
	}
	
	/// <summary>
	/// The binding source is the element itself, not its Tag. Only a Tag whose text is exactly
	/// "EMPLOYEE" (case-sensitive) selects the employee brush. A null or any other Tag falls back
	/// to the covered-individual brush. FindResource throws if the resource key is absent from
	/// application resources.
	/// </summary>
	public class ActiveTabBackgroundConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (((FrameworkElement) value).Tag != null && ((FrameworkElement) value).Tag.ToString() == "EMPLOYEE")
				return (Brush) Application.Current.FindResource("ActiveTabBackgroundEmployee");
			else
				return (Brush) Application.Current.FindResource("ActiveTabBackgroundCoveredIndividual");
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
