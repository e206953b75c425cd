using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace AcaPreparer
{
    /// <summary>
    /// True when the bound value matches the converter parameter: equal, or with the same text, so
    /// that true matches "True" and an enum value its name.
    /// </summary>
    public class ValueMatchToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return IsMatch(value, parameter);
        }

        /// <summary>
        /// A box that is checked sets the value it stands for (a Yes/No pair of check boxes bound
        /// to one answer); unchecking it leaves the answer unset.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is bool) || !(bool)value)
                return null;
            Type type = Nullable.GetUnderlyingType(targetType) ?? targetType;
            return type == typeof(object) || type.IsInstanceOfType(parameter) ? parameter : System.Convert.ChangeType(parameter, type, CultureInfo.InvariantCulture);
        }

        public static bool IsMatch(object value, object parameter)
        {
            return Equals(value, parameter) || (value != null && parameter != null && value.ToString() == parameter.ToString());
        }
    }

    /// <summary>
    /// Visible when the bound value matches the converter parameter (as ValueMatchToBooleanConverter
    /// matches), collapsed otherwise.
    /// </summary>
    public class ValueMatchToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ValueMatchToBooleanConverter.IsMatch(value, parameter) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
