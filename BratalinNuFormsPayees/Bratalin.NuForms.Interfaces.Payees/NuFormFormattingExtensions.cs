using System;
using System.Reflection;

namespace Bratalin.NuForms.Interfaces.Payees
{
    /// <summary>
    /// Reads and writes property values as the strings of NuForm data. A read never gives null:
    /// a missing property or a null value reads as "".
    /// </summary>
    public static class NuFormFormattingExtensions
    {
        public static string GetValueAsNuFormFormattedString(this Type type, object instance, string propertyName)
        {
            return type.GetProperty(propertyName).GetValueAsNuFormFormattedString(instance);
        }

        /// <summary>
        /// Values are not reshaped: a decimal reads as decimal.Parse reads it back, a bool as
        /// "True" or "False".
        /// </summary>
        public static string GetValueAsNuFormFormattedString(this PropertyInfo property, object instance)
        {
            if (property == null)
            {
                return "";
            }
            return Convert.ToString(property.GetValue(instance, null));
        }

        /// <summary>
        /// Converts the string to the property's type (nullable and enum types included) and sets
        /// it. A blank value leaves a non-text property unset, so decimals stay at zero.
        /// </summary>
        public static void SetValueFromStringImportSource(this PropertyInfo property, object instance, string value)
        {
            Type type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            if (string.IsNullOrWhiteSpace(value) && type != typeof(string))
            {
                return;
            }
            property.SetValue(instance, type.IsEnum ? Enum.Parse(type, value, true) : Convert.ChangeType(value, type), null);
        }
    }
}
