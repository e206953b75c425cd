/*
 * Holds two XAML converters. The multi-value converter enables a button only when a relationship
 * is authoritative and its comma-separated list of cleared properties names
 * IsAuthoritativeTransmittal. The other converter turns a boolean error flag into a two-pixel
 * border or no border.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using AcaPreparer;
using AcaSupport;
using AcaSupport.F1095C.Y2025;
using AcaSupport.Prototypes;

namespace AcaPreparer.F1095C.Y2025
{
    public class OtherAleMemberButtonEnableConverter : System.Windows.Data.IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // values[0] == this relationship's IsAuthoritativeTransmittal
            // values[1] == the comma separated clear OtherAleMemberInfos
            //    ex "IsAuthoritativeTransmittal"
            if (values.Length < 2 || values[0] == DependencyProperty.UnsetValue || values[1] == DependencyProperty.UnsetValue)
            {
                // While either binding has not produced a value yet, the button stays disabled.
                return false;
            }

            bool? isAuth = (bool?)values[0];
            string clearProps = values[1].ToString();

            // Tokens are matched exactly and case-sensitively, with no trimming. For example, true
            // with "Foo,IsAuthoritativeTransmittal" gives true, true with "Foo,
            // IsAuthoritativeTransmittal" gives false, and null for the first value gives false.
            return isAuth.HasValue && isAuth.Value && clearProps.Split(",".ToCharArray()).Contains("IsAuthoritativeTransmittal");
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class AleErrorsThicknessConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a boxed bool. A null or any other type makes the cast throw.
            if ((bool)value)
            {
                return new Thickness(2, 2, 2, 2);
            }

            return new Thickness(0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
