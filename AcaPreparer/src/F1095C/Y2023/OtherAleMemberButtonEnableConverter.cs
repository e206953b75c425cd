/*
 * Decides whether a control is enabled from two bound values, a nullable flag and a
 * comma-separated list, returning true only when the flag is true and the list holds the exact
 * token IsAuthoritativeTransmittal.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace AcaPreparer.F1095C.Y2023 {
  public class OtherAleMemberButtonEnableConverter : IMultiValueConverter {

    /// <summary>
    /// Converts the value.
    /// </summary>
    /// <param name="values"></param>
    /// <param name="targetType"></param>
    /// <param name="parameter"></param>
    /// <param name="culture"></param>
    /// <returns></returns>
    public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
      // Returns false while either binding is unresolved or fewer than two values arrive, so the
      // control stays disabled until both sources exist.
      if (values.Length < 2 || values[0] == DependencyProperty.UnsetValue || values[1] == DependencyProperty.UnsetValue) return false;

      bool? ailForState = (bool?)values[0];
      string aleMemberInfoAlreadyAdded = values[1].ToString();
      // Tokens are compared exactly after splitting on commas, so "A, IsAuthoritativeTransmittal"
      // gives false because of the leading space.
      return ailForState.HasValue && ailForState.Value && aleMemberInfoAlreadyAdded.Split(",".ToCharArray()).Contains("IsAuthoritativeTransmittal");
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture) {
      throw new NotImplementedException();
    }
  }
}
