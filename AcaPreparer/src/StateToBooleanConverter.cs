/*
 * Tests whether a comma-separated state string contains every state named in the converter
 * parameter. The parameter lists states joined by "+", optionally followed by "-true" or "-false"
 * to invert the answer.
 */
using System;
using System.Linq;
using System.Windows.Data;
using System.Globalization;
using System.Windows;

namespace AcaPreparer
{
    public class StateToBooleanConverter: IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return Visibility.Collapsed;
            }
            var states = ((string)value).Split(",".ToCharArray()).ToList();
            bool inverse = false;
            var visibilityStates = parameter.ToString();
            var index = visibilityStates.IndexOf("-");
            if (index > -1)
            {
                // bool.Parse accepts only true or false, ignoring case, and throws for any other
                // suffix.
                inverse = bool.Parse(visibilityStates.Substring(index + 1));
                visibilityStates = visibilityStates.Substring(0, index);
                
            }

            var mustContainStates = visibilityStates.Split("+".ToCharArray()).ToList();
            bool retValue = false;
            // Split always yields at least one entry, so the result is true only when every entry
            // is present. Example: the value "Open,Filed" with the parameter "Open+Filed-true"
            // matches both, and the answer inverts to false.
            foreach(var s in mustContainStates)
            {
                if(!states.Contains(s))
                {
                    retValue = false;
                    break;
                }
                retValue = true;
            }

            return inverse ? !retValue : retValue;
            
        }
        
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
