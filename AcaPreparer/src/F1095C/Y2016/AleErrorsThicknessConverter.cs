/*
 * Turns a bool into a border thickness for WPF bindings: true gives a border of 2 on every side,
 * false gives none, and converting back throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace AcaPreparer.F1095C.Y2016
{
public class AleErrorsThicknessConverter : IValueConverter
{
	public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
	{
		if ((bool)value)
		{
			return new System.Windows.Thickness(2, 2, 2, 2);
		}
		else
		{
			return new System.Windows.Thickness(0);
		}
	}
	
	public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
	{
		throw new System.NotImplementedException();
	}
}
}
