/*
 * Looks up the Ssn value for a bound entity id in a WPF multi-binding. The first value supplies a
 * list of records and the second the id. The first record whose EntityId matches the id as a
 * string gives its Ssn; when nothing matches, an empty string is returned. The single-value
 * members only throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AcaSupport;
using System.Windows.Data;
using System.Globalization;
using System.Windows;

namespace AcaPreparer
{
    public class EntityIdToSsnConverter:IMultiValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // UnsetValue appears while the list binding has not yet resolved, and an empty string
            // keeps the cell blank.
            if(values[0] == DependencyProperty.UnsetValue)
            {
                return "";
            }
            var v = (from e in (List<dynamic>)values[0] where e.EntityId == values[1].ToString() select e).FirstOrDefault();
            if(v == null)
            {
                return "";
            }
            return v.Ssn;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
