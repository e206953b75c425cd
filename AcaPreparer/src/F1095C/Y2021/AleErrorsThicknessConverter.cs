/*
 * Turns a bool into a border thickness: true gives 2 on every side, false gives none.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace AcaPreparer.F1095C.Y2021
{
    public class AleErrorsThicknessConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unboxing throws if the value is null or not a bool.
            if ((bool)value) return new Thickness(2, 2, 2, 2);
            else return new Thickness(0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
