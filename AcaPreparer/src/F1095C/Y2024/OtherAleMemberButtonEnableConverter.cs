/*
 * Enables a control only when two bound values agree: a nullable flag that is true, and a
 * comma-separated text containing the exact entry IsAuthoritativeTransmittal.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace AcaPreparer.F1095C.Y2024
{
    public class OtherAleMemberButtonEnableConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Returns false while fewer than two values arrive or either binding is still unset.
            if (values.Length < 2 || values[0] == DependencyProperty.UnsetValue || values[1] == DependencyProperty.UnsetValue)
                return false;

            bool? isAuthoritativeTransmittal = (bool?)values[0];
            string iFFtString = values[1].ToString();

            // Split does not trim, so "A, IsAuthoritativeTransmittal" gives "
            // IsAuthoritativeTransmittal", which does not match.
            return isAuthoritativeTransmittal.HasValue && isAuthoritativeTransmittal.Value
                    && iFFtString.Split(",".ToCharArray()).Contains("IsAuthoritativeTransmittal");
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
