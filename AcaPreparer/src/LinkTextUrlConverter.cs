/*
 * Compares two bound strings, values[0] and values[1], and returns a Visibility or a string
 * depending on the target type and a three-way boolean parameter. True hides on a match and
 * otherwise shows or returns the second string. A missing parameter hides on a match and shows
 * only when both strings are non-empty. False always follows the first string.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace AcaPreparer
{
	public class LinkTextUrlConverter : IValueConverter, IMultiValueConverter
	{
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
			// The values array must hold at least two entries; the casts yield null for anything
			// that is not a string.
			var itemOrUrl = values[0] as string;
			var compare = values[1] as string;
			// A null parameter selects the third mode and UnsetValue counts as false. Anything
			// else goes through Convert.ToBoolean, so the string "True" works.
			bool? collapsedIfMatch = parameter != null ? parameter != DependencyProperty.UnsetValue && System.Convert.ToBoolean(parameter) : default(bool?);
			// An empty first string never counts as a match, even when the second is also empty.
			// For example, ("a", "a") with no parameter and a Visibility target gives Collapsed.
			if (!string.IsNullOrEmpty(itemOrUrl) && itemOrUrl == compare)
			{
				if (collapsedIfMatch == true)
				{
					if (targetType == typeof(Visibility))
						return Visibility.Collapsed;
					return null;
				}
				else if (collapsedIfMatch == null)
				{
					if (targetType == typeof(Visibility))
						return Visibility.Collapsed;
					return null;
				}
			}
			else // itemOrUrl != compare
			{
				if (collapsedIfMatch == true)
				{
					if (targetType == typeof(Visibility))
						return string.IsNullOrEmpty(compare) ? Visibility.Collapsed : Visibility.Visible;
					// For example, ("a", "b") with parameter true gives Visible for a Visibility
					// target and "b" for any other target.
					return compare;
				}
				else if (collapsedIfMatch == null)
				{
					if (targetType == typeof(Visibility))
						return string.IsNullOrEmpty(itemOrUrl) || string.IsNullOrEmpty(compare) ? Visibility.Collapsed : Visibility.Visible;
					return null;
				}
			}

			// this is what we do if collapsedIfMatch == false
			if (targetType == typeof(Visibility))
				return string.IsNullOrEmpty(itemOrUrl) ? Visibility.Collapsed : Visibility.Visible;
			// Only reached when the parameter is false, whether or not the strings match.
			return itemOrUrl;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
