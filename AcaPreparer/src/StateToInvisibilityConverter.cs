/*
 * Hides an element when any state in the bound comma-separated string appears in the
 * comma-separated converter parameter, and shows it otherwise. A null value also hides it.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Linq;
using System.Globalization;

namespace AcaPreparer
{
    public class StateToInvisibilityConverter: IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return Visibility.Collapsed;
            }
            var states = ((string)value).Split(",".ToCharArray()).ToList();
            var mustContainStates = parameter.ToString().Split(",".ToCharArray()).ToList();
            // Example: the value "Open,Filed" with the parameter "Filed,Void" shares Filed, so the
            // result is Collapsed.
            if(states.Where(s=>mustContainStates.Contains(s)).Any())
            {
                return Visibility.Collapsed;
            }
            return Visibility.Visible;
            
        }
        
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
