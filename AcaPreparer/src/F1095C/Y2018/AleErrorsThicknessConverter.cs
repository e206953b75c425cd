/*
 * Turns a boolean into a border thickness: true gives a 2-unit border on every side and false
 * gives none. It converts one way only.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace AcaPreparer.F1095C.Y2018
{
    public class AleErrorsThicknessConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (bool)value ? new Thickness(2, 2, 2, 2) : new Thickness(0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
