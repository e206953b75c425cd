using System;
using System.Globalization;

namespace AcaSupport {
	/// <summary>
	/// Converts loosely typed values (ini text, settings, entity property values) to a requested type.
	/// </summary>
	public static class ValueCoercion {
		/// <summary>
		/// Converts value to type t. Null, DBNull and blank text become the type's default (null for
		/// reference and nullable types). Text for bool accepts true/false, y/n, yes/no, on/off, 1/0.
		/// </summary>
		public static object Coerce( this object value, Type t ) {
			if ( t == null || t == typeof( object ) )
				return value;
			if ( value == null || value is DBNull )
				return GetDefaultValue( t );
			if ( t.IsInstanceOfType( value ) )
				return value;
			var target = Nullable.GetUnderlyingType( t ) ?? t;
			if ( target == typeof( string ) )
				return Convert.ToString( value, CultureInfo.InvariantCulture );
			if ( value is string text ) {
				text = text.Trim();
				if ( text.Length == 0 )
					return GetDefaultValue( t );
				if ( target == typeof( bool ) )
					return parseBool( text );
				if ( target.IsEnum )
					return Enum.Parse( target, text, true );
				if ( target == typeof( DateTime ) )
					return DateTime.Parse( text, CultureInfo.InvariantCulture );
				if ( target == typeof( TimeSpan ) )
					return TimeSpan.Parse( text, CultureInfo.InvariantCulture );
				if ( target == typeof( Guid ) )
					return Guid.Parse( text );
				return Convert.ChangeType( text, target, CultureInfo.InvariantCulture );
			}
			if ( target.IsEnum )
				return Enum.ToObject( target, value );
			return Convert.ChangeType( value, target, CultureInfo.InvariantCulture );
		}

		/// <summary>
		/// The value a field of type t has before anything is assigned: null for reference and
		/// nullable types, the zero value for other value types.
		/// </summary>
		public static object GetDefaultValue( Type t ) {
			if ( t == null || !t.IsValueType || Nullable.GetUnderlyingType( t ) != null )
				return null;
			return Activator.CreateInstance( t );
		}

		static bool parseBool( string text ) {
			switch ( text.ToUpperInvariant() ) {
				case "TRUE": case "T": case "Y": case "YES": case "ON": case "1": case "-1": return true;
				case "FALSE": case "F": case "N": case "NO": case "OFF": case "0": return false;
			}
			throw new FormatException( "Not a boolean value: \"" + text + "\"" );
		}
	}
}
