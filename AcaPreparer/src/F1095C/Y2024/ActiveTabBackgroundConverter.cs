using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace AcaPreparer.F1095C.Y2024 {
  /// <summary>
  /// Used to convert the background color of the left or right tab, depending
  /// on what the active tab is.
  /// </summary>
  public class ActiveTabBackgroundConverter : IValueConverter {
    /// <summary>
    /// Converts the value.
    /// </summary>
    /// <param name="value"></param>
    /// <param name="targetType"></param>
    /// <param name="parameter"></param>
    /// <param name="culture"></param>
    /// <returns></returns>
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
      // Casts without a check, so a value that is not a FrameworkElement throws; a null value also
      // throws on the Tag access.
      if (((FrameworkElement)value).Tag != null && ((FrameworkElement)value).Tag.ToString() == "EMPLOYEE")
        return (Brush)Application.Current.FindResource("ActiveTabBackgroundEmployee");

      // Any element whose Tag is missing or is not exactly "EMPLOYEE" gets the covered-individual
      // brush, since the match is case-sensitive.
      return (Brush)Application.Current.FindResource("ActiveTabBackgroundCoveredIndividual");
    }
    /// <summary>
    /// Not Implemented
    /// </summary>
    /// <param name="value"></param>
    /// <param name="targetType"></param>
    /// <param name="parameter"></param>
    /// <param name="culture"></param>
    /// <returns></returns>
    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
      // Binding back is not supported, so this converter must only be used in one-way bindings.
      throw new NotImplementedException();
    }
  }
}
