/*
 * Picks a tab's background brush from the application's resources by reading the bound element's
 * Tag. It converts one way only.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace AcaPreparer.F1095C.Y2017
{
    public class ActiveTabBackgroundConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var tab = (FrameworkElement)value;
            // Only the exact Tag text "EMPLOYEE" selects the employee brush. A null Tag or any
            // other value falls through to the covered-individual brush.
            if (tab.Tag != null && tab.Tag.ToString() == "EMPLOYEE")
                return (Brush)Application.Current.FindResource("ActiveTabBackgroundEmployee");
            return (Brush)Application.Current.FindResource("ActiveTabBackgroundCoveredIndividual");
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
