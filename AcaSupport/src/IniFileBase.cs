using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace AcaSupport {
	/// <summary>
	/// Reads and writes INI files ([section] lines, key=value lines, ';' comments). Sections and
	/// keys are matched ignoring case; a section may be given with or without its brackets.
	/// </summary>
	public abstract class IniFileBase {
		static readonly Encoding s_encoding = Encoding.Latin1;

		protected IniFileBase( string path ) {
			InternalLoad( path );
		}

		/// <summary>Reads the file's values into the derived settings; called on construction.</summary>
		protected virtual void InternalLoad( string path ) {
		}

		/// <summary>The value of key in section, or defaultValue when the file, section or key is missing.</summary>
		public string GetValue( string path, string section, string key, string defaultValue ) {
			if ( !File.Exists( path ) )
				return defaultValue;
			var lines = File.ReadAllLines( path, s_encoding );
			int index = findKey( lines, section, key, out _ );
			return index < 0 ? defaultValue : lines[ index ].Substring( lines[ index ].IndexOf( '=' ) + 1 ).Trim();
		}

		/// <summary>Sets key in section to value, adding the section, the key or the file as needed.</summary>
		public void SetValue( string path, string section, string key, string value ) {
			var lines = File.Exists( path ) ? File.ReadAllLines( path, s_encoding ).ToList() : new List<string>();
			int sectionEnd;
			int index = findKey( lines, section, key, out sectionEnd );
			var line = key + "=" + value;
			if ( index >= 0 ) {
				lines[ index ] = line;
			} else if ( sectionEnd >= 0 ) {
				lines.Insert( sectionEnd, line );
			} else {
				lines.Add( "[" + trimSection( section ) + "]" );
				lines.Add( line );
			}
			write( path, lines );
		}

		/// <summary>Removes key from section; nothing happens when it is not there.</summary>
		public void RemoveSetting( string path, string section, string key ) {
			if ( !File.Exists( path ) )
				return;
			var lines = File.ReadAllLines( path, s_encoding ).ToList();
			int index = findKey( lines, section, key, out _ );
			if ( index < 0 )
				return;
			lines.RemoveAt( index );
			write( path, lines );
		}

		static void write( string path, List<string> lines ) {
			var folder = Path.GetDirectoryName( Path.GetFullPath( path ) );
			Directory.CreateDirectory( folder );
			File.WriteAllLines( path, lines, s_encoding );
		}

		static string trimSection( string section ) {
			return section.Trim().TrimStart( '[' ).TrimEnd( ']' ).Trim();
		}

		/// <summary>
		/// The line of the key, or -1. sectionEnd is where a new key of the section goes (after its
		/// last value line), or -1 when there is no such section.
		/// </summary>
		static int findKey( IList<string> lines, string section, string key, out int sectionEnd ) {
			section = trimSection( section );
			sectionEnd = -1;
			bool inSection = false;
			for ( int i = 0; i < lines.Count; i++ ) {
				var line = lines[ i ].Trim();
				if ( line.StartsWith( "[" ) && line.EndsWith( "]" ) ) {
					if ( inSection )
						return -1;
					inSection = string.Equals( trimSection( line ), section, StringComparison.OrdinalIgnoreCase );
					if ( inSection )
						sectionEnd = i + 1;
					continue;
				}
				if ( !inSection || line.Length == 0 || line.StartsWith( ";" ) )
					continue;
				int eq = line.IndexOf( '=' );
				if ( eq > 0 && string.Equals( line.Substring( 0, eq ).Trim(), key, StringComparison.OrdinalIgnoreCase ) )
					return i;
				sectionEnd = i + 1;
			}
			return -1;
		}
	}

	/// <summary>
	/// One INI file to write values into.
	/// </summary>
	public class Ini:IniFileBase {
		readonly string m_path;

		public Ini( string path )
			: base( path ) {
			m_path = path;
		}

		public void WriteValue( string section, string key, string value ) {
			SetValue( m_path, section, key, value );
		}
	}
}
