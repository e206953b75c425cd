/*
 * Chooses a tab background brush from application resources by the bound element's Tag: "EMPLOYEE"
 * gives the employee brush and any other Tag, including none, gives the covered-individual brush.
 * Only the one-way direction is implemented.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace AcaPreparer.F1095B.Y2015
{
    public class ActiveTabBackgroundConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {            
            // The value must be a FrameworkElement. A null Tag skips the string comparison and
            // falls through to the covered-individual brush.
            if (((System.Windows.FrameworkElement)value).Tag != null 
                && ((System.Windows.FrameworkElement)value).Tag.ToString() == "EMPLOYEE")
            {
                return (Brush)Application.Current.FindResource("ActiveTabBackgroundEmployee"); ;
            }
            else
            {
                return (Brush)Application.Current.FindResource("ActiveTabBackgroundCoveredIndividual"); ;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
