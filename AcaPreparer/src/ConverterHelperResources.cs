/*
 * Resolves the brush for one part of a control from a brush type (default, error, correction,
 * read-only, disabled) and a control type. GetBrushOrDefault keeps a brush the caller supplies and
 * calls GetDefaultBrush only when that brush is null. GetDefaultBrush picks a resource key from
 * the element part, the brush type and sometimes the control type, then looks it up with
 * TryFindResource. If the lookup finds nothing, or finds something that is not a Brush, it returns
 * a fixed built-in brush instead. The class derives from FrameworkElement so that TryFindResource
 * is available.
 */
using System;
using System.Windows;

namespace AcaPreparer
{
  /// <summary>
  /// Contains converter helper resources for all windows.
  /// </summary>
  public class ConverterHelperResources : FrameworkElement
  {
    /// <summary>
    /// A non-null brush always wins over the lookup. For example, a converter given no error brush
    /// gets the Error brush that GetDefaultBrush resolves for the same part and control type.
    /// </summary>
    public System.Windows.Media.Brush GetBrushOrDefault(ConverterHelpers.BrushType type, ConverterHelpers.ElementPart part, Type controlType, System.Windows.Media.Brush brush)
    {
      return brush ?? GetDefaultBrush(type, part, controlType);
    }

    /// <summary>
    /// Lookup order is part first, then type. A combination with no case of its own falls through
    /// to that part's Default key.
    /// </summary>
    public System.Windows.Media.Brush GetDefaultBrush(ConverterHelpers.BrushType type, ConverterHelpers.ElementPart part, Type controlType)
    {
      switch (part)
      {
        case ConverterHelpers.ElementPart.Background:
          switch (type)
          {
            case ConverterHelpers.BrushType.Error:
              return TryFindResource("ErrorBackgroundBrush") as System.Windows.Media.Brush ?? System.Windows.Media.Brushes.Pink;
            case ConverterHelpers.BrushType.ReadOnly:
            // Read-only and disabled controls share one background key. For the Border and
            // Foreground parts, ReadOnly falls through to the default case instead.
            case ConverterHelpers.BrushType.Disabled:
              return TryFindResource("DisabledBackgroundBrush") as System.Windows.Media.Brush ?? System.Windows.Media.Brushes.LightGray;
            default:
              // ComboBox gets its own background key. Every other control type uses the normal
              // key, and both fall back to white.
              return (controlType == typeof(System.Windows.Controls.ComboBox) ?
                        TryFindResource("ComboBoxBackgroundBrush") as System.Windows.Media.Brush :
                        TryFindResource("NormalBackgroundBrush") as System.Windows.Media.Brush)
                        ?? System.Windows.Media.Brushes.White;
          }
        case ConverterHelpers.ElementPart.Foreground:
          switch (type)
          {
            // Foreground only separates Disabled. Error, Correction and ReadOnly all get the
            // normal foreground.
            case ConverterHelpers.BrushType.Disabled:
              return TryFindResource("DisabledForegroundBrush") as System.Windows.Media.Brush ?? System.Windows.Media.Brushes.Gray;
            default:
              return TryFindResource("NormalForegroundBrush") as System.Windows.Media.Brush ?? System.Windows.Media.Brushes.Black;
          }
        case ConverterHelpers.ElementPart.Border:
          switch (type)
          {
            case ConverterHelpers.BrushType.Error:
              return TryFindResource("ErrorBorderBrush") as System.Windows.Media.Brush ?? System.Windows.Media.Brushes.Red;
            case ConverterHelpers.BrushType.Correction:
              // When the resource is missing, BrushConverter builds the fallback from a fixed ARGB
              // hex string.
              return TryFindResource("CompanyCorrectedBorderBrush") as System.Windows.Media.Brush ??
                     new System.Windows.Media.BrushConverter().ConvertFromString("#FFFF8B00") as System.Windows.Media.SolidColorBrush;
            case ConverterHelpers.BrushType.Disabled:
              return TryFindResource("DisabledBorderBrush") as System.Windows.Media.Brush ??
                     new System.Windows.Media.BrushConverter().ConvertFromString("#FFC4C4C4") as System.Windows.Media.SolidColorBrush;
            default:
              // ComboBox and TextBox share one border key, while all other control types use the
              // normal border key.
              return (controlType == typeof(System.Windows.Controls.ComboBox) || controlType == typeof(System.Windows.Controls.TextBox) ?
                            TryFindResource("ComboBoxBorderBrush") as System.Windows.Media.Brush :
                            TryFindResource("NormalBorderBrush") as System.Windows.Media.Brush) ??
                     new System.Windows.Media.BrushConverter().ConvertFromString("#FF707070") as System.Windows.Media.SolidColorBrush;
          }
      }
      // Reached only for an ElementPart value outside the three named parts, such as a cast
      // integer, so the caller then gets null.
      return null;
    }
  }
}
