using System;
using System.Globalization;
using System.Windows.Data;
using ListIds = AcaSupport.AcaSupportConstants.ListIds;

namespace AcaSupport {
	/// <summary>
	/// Shows a country code as the country's name (the global CountryCodes and CountryNames
	/// lists); a code not in the list is shown as it is.
	/// </summary>
	public class CountryCodeToCountryNameConverter:IValueConverter {
		public object Convert( object value, Type targetType, object parameter, CultureInfo culture ) {
			return GetCountryName( value as string );
		}

		public object ConvertBack( object value, Type targetType, object parameter, CultureInfo culture ) {
			throw new NotSupportedException();
		}

		internal static string GetCountryName( string code ) {
			if ( string.IsNullOrEmpty( code ) )
				return "";
			var lists = GlobalListManager.Instance.Lists;
			int index = lists[ ListIds.CountryCodes ].IndexOf( code.Trim().ToUpperInvariant() );
			return index < 0 ? code : lists[ ListIds.CountryNames ][ index ];
		}
	}
}
