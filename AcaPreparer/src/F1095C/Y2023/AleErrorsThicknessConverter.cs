/*
 * Turns a bound boolean into a border thickness: true gives a uniform 2-unit thickness and false
 * gives none, and converting back is not supported.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace AcaPreparer.F1095C.Y2023 {
  public class AleErrorsThicknessConverter : IValueConverter {
    /// <summary>
    /// Converts the value.
    /// </summary>
    /// <param name="value"></param>
    /// <param name="targetType"></param>
    /// <param name="parameter"></param>
    /// <param name="culture"></param>
    /// <returns></returns>
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
      // The cast throws if the bound value is null or not a bool, so the source must always supply
      // a bool.
      if ((bool)value) {
        return new Thickness(2, 2, 2, 2);
      }
      else {
        return new Thickness(0);
      }
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
      throw new NotImplementedException();
    }
  }
}
