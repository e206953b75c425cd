/*
 * Picks a tab background brush from application resources by the bound element's Tag. An element
 * tagged exactly "EMPLOYEE" gets the employee brush, and any other tag, or no tag, gets the
 * covered-individual brush.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace AcaPreparer.F1095C.Y2021
{
    public class ActiveTabBackgroundConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The bound value is cast straight to FrameworkElement. The Tag is compared as an
            // exact, case-sensitive string.
            if (((FrameworkElement)value).Tag != null && ((FrameworkElement)value).Tag.ToString() == "EMPLOYEE")
            {
                return (Brush)Application.Current.FindResource("ActiveTabBackgroundEmployee");
            }
            else
            {
                return (Brush)Application.Current.FindResource("ActiveTabBackgroundCoveredIndividual");
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
