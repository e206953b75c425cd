using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace AcaPreparer.F1095C.Y2015
{
/// <summary>
/// Picks the tab background brush for a nav button; the element passed as value must be a
/// FrameworkElement or the cast throws.
/// </summary>
public class ActiveTabBackgroundConverter : IValueConverter
{
	public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
	{
		// If there is a tag then this is an employee nav button, so we'll determine the resource based on whether or not the 
		// employee tag is present. Otherwise, it's a covered individual nav button.
		if (((FrameworkElement)value).Tag != null && ((FrameworkElement)value).Tag.ToString().Equals("EMPLOYEE"))
		{
			return (System.Windows.Media.Brush)Application.Current.FindResource("ActiveTabBackgroundEmployee");
		}
		else
		{
			return (System.Windows.Media.Brush)Application.Current.FindResource("ActiveTabBackgroundCoveredIndividual");
		}
	}
	
	/// <summary>
	/// One-way converter; binding back to the source is not supported.
	/// </summary>
	public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
	{
		throw new System.NotImplementedException();
	}
}
}
