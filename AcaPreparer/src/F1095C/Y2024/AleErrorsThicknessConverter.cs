/*
 * Turns a boolean binding value into a border thickness: two units on every side when true, none
 * when false.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace AcaPreparer.F1095C.Y2024
{
    public class AleErrorsThicknessConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The unboxing cast throws if the bound value is null or not a bool.
            if ((bool)value)
            {
                return new Thickness(2, 2, 2, 2);
            }
            else
            {
                return new Thickness(0);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
