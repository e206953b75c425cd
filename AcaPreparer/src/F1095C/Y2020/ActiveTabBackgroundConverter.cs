/*
 * Picks the active-tab background resource for a bound element. An element whose Tag text is
 * exactly "EMPLOYEE" gets the employee resource, and any other element, including one with no Tag,
 * gets the covered-individual resource.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace AcaPreparer.F1095C.Y2020
{
    public class ActiveTabBackgroundConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The bound value must be a FrameworkElement, or the cast throws.
            if (((FrameworkElement)value).Tag != null && ((FrameworkElement)value).Tag.ToString() == "EMPLOYEE")
                return Application.Current.FindResource("ActiveTabBackgroundEmployee");
            return Application.Current.FindResource("ActiveTabBackgroundCoveredIndividual");
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
