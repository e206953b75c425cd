/*
 * Two one-way WPF binding converters. The first enables a button only when an entity is selected
 * and a comma-separated roles string contains IsAuthoritativeTransmittal. The second turns a
 * boolean into a uniform 2-unit border or no border.
 */
using AcaSupport.F1095C.Y2023;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using System.Globalization;
using System;
using System.Windows;

namespace AcaPreparer.F1095C.Y2022
{
	public class OtherAleMemberButtonEnableConverter : IMultiValueConverter
	{
		public object Convert( object[] values, Type targetType, object parameter, CultureInfo culture )
		{
			// Bindings that have not resolved yet pass UnsetValue, and returning false keeps the
			// button disabled until both inputs are real.
			if ( values.Length < 2 || values[0] == DependencyProperty.UnsetValue || values[1] == DependencyProperty.UnsetValue )
				return false;

			bool? entitySelected = (bool?) values[0];
			string rolesString = values[1].ToString();

			// The match is exact per token, so spaces matter: "Admin,IsAuthoritativeTransmittal"
			// gives true, but "Admin, IsAuthoritativeTransmittal" gives false because the split
			// keeps the leading space.
			bool s = entitySelected.HasValue && entitySelected.Value &&
					 rolesString.Split( ",".ToCharArray() )
						 .Contains( "IsAuthoritativeTransmittal" );

			return s;
		}

		public object[] ConvertBack( object value, Type[] targetTypes, object parameter, CultureInfo culture )
		{
			throw new NotImplementedException();
		}
	}

	public class AleErrorsThicknessConverter : IValueConverter
	{
		public object Convert( object value, Type targetType, object parameter, CultureInfo culture )
		{
			// True gives a 2-unit border on all four sides; false gives zero thickness, which
			// hides the border entirely.
			if ( (bool) value )
				return new Thickness( 2, 2, 2, 2 );

			return new Thickness( 0 );
		}

		public object ConvertBack( object value, Type targetType, object parameter, CultureInfo culture )
		{
			throw new NotImplementedException();
		}
	}
}
