/*
 * Enables a button through a multi-binding. It returns true only when the first value is true and
 * the second value's comma-separated text includes the exact entry "IsAuthoritativeTransmittal".
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace AcaPreparer.F1095C.Y2021
{
    public class OtherAleMemberButtonEnableConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Fewer than two values, or an unset value while bindings are still resolving, yields
            // false.
            if (values.Length < 2 || values[0] == DependencyProperty.UnsetValue ||
                values[1] == DependencyProperty.UnsetValue) return false;

            var isSelfInsured = (bool?)values[0];
            // For example, "IsSelfInsured,IsAuthoritativeTransmittal" matches, but "IsSelfInsured,
            // IsAuthoritativeTransmittal" does not, because the leading space is kept.
            var isSelfOrOtherInsured = values[1].ToString();
            return (isSelfInsured.HasValue && isSelfInsured.Value)
                   && (isSelfOrOtherInsured.Split(",".ToCharArray()).Contains("IsAuthoritativeTransmittal"));
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
