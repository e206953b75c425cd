/*
 * Enables the other-ALE-members button from two bound values: a nullable member flag and a
 * comma-separated text. The result is true only when the flag is true and the text holds an exact
 * "IsAuthoritativeTransmittal" entry.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace AcaPreparer.F1095C.Y2018
{
    public class OtherAleMemberButtonEnableConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool? isAggregatedAleGroupMember = (bool?)values[0];
            var aggregatedGroup = values[1].ToString();
            
            // For example, true with "X,IsAuthoritativeTransmittal" gives true. A null flag, or an
            // entry with a leading space, gives false.
            return isAggregatedAleGroupMember == true && aggregatedGroup.Split(",".ToCharArray()).Contains("IsAuthoritativeTransmittal");
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
