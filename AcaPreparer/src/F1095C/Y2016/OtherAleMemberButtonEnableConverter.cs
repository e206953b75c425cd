/*
 * Multi-binding converter that gives true only when the first value is a nullable bool set to true
 * and the text of the second value, split on commas, has an entry exactly
 * "IsAuthoritativeTransmittal". Converting back throws.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace AcaPreparer.F1095C.Y2016
{
public class OtherAleMemberButtonEnableConverter : IMultiValueConverter
{
	public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
	{
		bool? isAuthoritativeTransmittal = (bool?)values[0];
		string propertyOverridesString = values[1].ToString();

		return isAuthoritativeTransmittal.HasValue && isAuthoritativeTransmittal.Value && propertyOverridesString.Split(",".ToCharArray()).Contains("IsAuthoritativeTransmittal");
	}

	public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
	{
		throw new System.NotImplementedException();
	}
}

}
