/*
 * Value converters for the step indicator and validation display: one picks a cursor from a step's
 * position relative to the current step, and the others turn an AleMember's
 * PropertyValidationErrors into a highlight background or border brush, transparent when no error
 * matches. The converter parameter carries the step index and optional cursor name, or the
 * property name used to filter errors.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

using AcaSupport.Prototypes;

namespace AcaPreparer
{

    public class CurrentStepIndexToCursorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            //Return 'hand' if indicator is already visited

            int currentStepIndex = (int)value;
            // The parameter is "index" or "index|CursorName"; "2|No" yields index 2 and the
            // Cursors.No cursor, looked up by reflection, while a bare "2" falls back to Arrow.
            string[] p = parameter.ToString().Split('|');
            int indicatorIndex = int.Parse(p[0]);
            Cursor indicatorCursor = (p.Length > 1) ? typeof(Cursors).GetProperty(p[1], BindingFlags.Public | BindingFlags.Static).GetValue(null, null) as Cursor : Cursors.Arrow;

            // Steps before the current one are already visited and get a hand cursor: with current
            // index 3, indicators 0 to 2 show Hand, and 3 onward show the parameter's cursor.
            if (indicatorIndex < currentStepIndex)
                return Cursors.Hand;
            else
                return indicatorCursor;
        }
        /// <summary>
        /// These converters are one-way; ConvertBack throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) { throw new NotImplementedException(); }
    }

    public class AleMemberToBackgroundBrushConverter : IValueConverter, IMultiValueConverter
    {
        /// <summary>
        /// The stronger tint is the multi-binding's default error brush; the lighter one below is
        /// what the single-value Convert returns.
        /// </summary>
        private static readonly SolidColorBrush _errorBackgroundBrush = (SolidColorBrush)new BrushConverter().ConvertFromString("#80FF849B");
        private static readonly SolidColorBrush _lightErrorBackgroundBrush = (SolidColorBrush)new BrushConverter().ConvertFromString("#50FF849B");

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            AleMember aleMember = value as AleMember;
            // With no parameter any validation error counts; otherwise only errors whose
            // PropertyName equals the parameter's text.
            if (aleMember != null && ((parameter == null) ?
                    aleMember.PropertyValidationErrors :
                    aleMember.PropertyValidationErrors.Where(e => e.PropertyName == parameter.ToString())
                ).Any()
            )
                return _lightErrorBackgroundBrush;
            return Brushes.Transparent;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) { throw new NotImplementedException(); }

        /// <summary>
        /// values[0] is the member, optional values[1] the normal brush and optional values[2] the
        /// error brush; each may be a Brush or a string parsed by BrushConverter.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            AleMember aleMember = values[0] as AleMember;
            if (aleMember != null && ((parameter == null) ?
                    aleMember.PropertyValidationErrors :
                    aleMember.PropertyValidationErrors.Where(e => e.PropertyName == parameter.ToString())
                ).Any()
            )
            {
                // With three or more values, the third replaces the default error brush.
                if (values.Length > 2) return (values[2] as Brush) ?? new BrushConverter().ConvertFromString(values[2].ToString());
                return _errorBackgroundBrush;
            }
            // The normal brush applies when no error matches or the first value is not an
            // AleMember.
            if (values.Length > 1) return (values[1] as Brush) ?? new BrushConverter().ConvertFromString(values[1].ToString());
            return Brushes.Transparent;
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) { throw new NotImplementedException(); }
    }

    public class AleMemberToBorderBrushConverter : IValueConverter
    {
        private static readonly SolidColorBrush errorBorderBrush = (SolidColorBrush)new BrushConverter().ConvertFromString("#E1FF0000");

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            AleMember aleMember = value as AleMember;
            if (aleMember != null)
            {
                // Unlike the background converter, the parameter is always used as the filter, so
                // a property name must be supplied.
                if (aleMember.PropertyValidationErrors.Where(e => e.PropertyName == parameter.ToString()).Any())
                {
                    return errorBorderBrush;
                }
            }
            else
            {
                // A bound collection of validation errors is also accepted directly and filtered
                // the same way.
                var validationErrors = value as System.Collections.Generic.IEnumerable<AcaSupport.EntityValidationError>;
                if (validationErrors != null)
                {
                    if (validationErrors.Where(e => e.PropertyName == parameter.ToString()).Any())
                    {
                        return errorBorderBrush;
                    }
                }
            }

            // Also the result for null or any other input type.
            return Brushes.Transparent;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) { throw new NotImplementedException(); }
    }
}
