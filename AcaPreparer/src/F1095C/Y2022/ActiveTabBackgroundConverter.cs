/*
 * Chooses a tab background brush from application resources. An element whose Tag text is exactly
 * "EMPLOYEE" gets the employee brush, and any other element, including one with a null Tag, gets
 * the covered-individual brush. Converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace AcaPreparer.F1095C.Y2022
{
    public class ActiveTabBackgroundConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The bound value must be a FrameworkElement, or the cast throws.
            if (((FrameworkElement)value).Tag != null && ((FrameworkElement)value).Tag.ToString() == "EMPLOYEE")
            {
                return (Brush)Application.Current.FindResource("ActiveTabBackgroundEmployee");
            }
            else
            {
                return (Brush)Application.Current.FindResource("ActiveTabBackgroundCoveredIndividual");
            }
            
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
