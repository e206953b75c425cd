/*
 * Multi-value converters that produce a border brush for a validated ComboBox/RadComboBox or
 * TextBox/RadMaskedTextInput. Each hands its four static brushes to
 * ConverterHelpers.GetValidatedErrorBindingBrush, together with a standard/Telerik control type
 * pair and the matching value properties. All the work is done through the multi-value Convert, so
 * they must be used in a MultiBinding; the single-value members and both ConvertBack methods
 * throw.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Telerik.Windows.Controls;

namespace AcaPreparer
{
    public class ValidationErrorToComboboxBorderBrushConverter2 : IValueConverter, IMultiValueConverter
    {
        /// <summary>
        /// DefaultBrush and ReadonlyBrush are parsed from the same colour string, so default and
        /// read-only borders look identical.
        /// </summary>
        public static readonly Brush DefaultBrush = (SolidColorBrush)new BrushConverter().ConvertFromString("#FFABADB3");
        /// <summary>
        /// ErrorBrush and CorrectionBrush are null, and null is what the helper receives for the
        /// error and correction cases.
        /// </summary>
        public static readonly Brush ErrorBrush = null;
        public static readonly Brush ReadonlyBrush = (SolidColorBrush)new BrushConverter().ConvertFromString("#FFABADB3");
        public static readonly Brush CorrectionBrush = null;

        /// <summary>
        /// Throws, so binding this converter through a plain Binding fails.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Both control types are checked against Selector.SelectedItemProperty, and
            // ElementPart.Border asks the helper for the border brush.
            return ConverterHelpers.GetValidatedErrorBindingBrush(values, parameter, DefaultBrush, ErrorBrush, ReadonlyBrush, CorrectionBrush, typeof(ComboBox), typeof(RadComboBox), System.Windows.Controls.Primitives.Selector.SelectedItemProperty, System.Windows.Controls.Primitives.Selector.SelectedItemProperty, ConverterHelpers.ElementPart.Border);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class ValidationErrorToTextboxBorderBrushConverter2 : IValueConverter, IMultiValueConverter
    {
        /// <summary>
        /// Same brush values as the combo box converter, so both control families show the same
        /// default and read-only borders.
        /// </summary>
        public static readonly Brush DefaultBrush = (SolidColorBrush)new BrushConverter().ConvertFromString("#FFABADB3");
        public static readonly Brush ErrorBrush = null;
        public static readonly Brush ReadonlyBrush = (SolidColorBrush)new BrushConverter().ConvertFromString("#FFABADB3");
        public static readonly Brush CorrectionBrush = null;

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The standard TextBox is paired with TextBox.TextProperty and RadMaskedTextInput with
            // RadMaskedInputBase.TextProperty, so each control's text is read through its own
            // property.
            return ConverterHelpers.GetValidatedErrorBindingBrush(values, parameter, DefaultBrush, ErrorBrush, ReadonlyBrush, CorrectionBrush, typeof(TextBox), typeof(RadMaskedTextInput), TextBox.TextProperty, RadMaskedInputBase.TextProperty, ConverterHelpers.ElementPart.Border);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
