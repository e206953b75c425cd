using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace AcaSupport {
	/// <summary>
	/// An AUF import file (.acaup) as read, before anything is made of it.
	/// </summary>
	/// <remarks>
	/// Text, one record a line, fields separated by tabs; blank lines and lines starting with ';'
	/// are skipped. The first field names the record:
	/// <code>
	/// VER   version        the file's AUF version (AcaDoc.AufVersion)
	/// CMP#  tag tag ...    field tags of the CMP lines that follow (likewise EMP#, ECV#, ECI#)
	/// CMP   value ...      the company
	/// EMP   value ...      an employee (form recipient)
	/// ECV   value ...      coverage of the employee above: offer, share, safe harbor ...
	/// ECI   value ...      an individual covered under the employee above
	/// </code>
	/// A value belongs to the tag at the same position. Tags are the entity property names
	/// (e.g. Ssn, FirstName, AllYearOffer). A "Month" tag (1-12, Jan-Dec, or 0/All/AllYear for all
	/// year) puts the line's other tags under that month: Month=Mar, Offer=1E sets MarOffer.
	/// A company tag "&lt;name&gt;State&lt;code&gt;" (JanTotalEmpCountStateNJ) is the value of that
	/// state's info. Older files lack newer tags; their fields keep their defaults.
	/// </remarks>
	public class AufFile {
		/// <summary>The version in the VER line; 0 when there is none.</summary>
		public decimal AufVersion { get; private set; }
		/// <summary>The field tags of each record type ("CMP", "EMP", "ECV", "ECI").</summary>
		public Dictionary<string, List<string>> FieldTags { get; private set; } = new Dictionary<string, List<string>>();
		/// <summary>The data lines in file order, each its record type followed by its values.</summary>
		public List<List<string>> LineFields { get; private set; } = new List<List<string>>();

		public static AufFile Load( string path ) {
			return Parse( File.ReadAllText( path ) );
		}

		public static AufFile Parse( string text ) {
			var file = new AufFile();
			int lineNumber = 0;
			foreach ( var rawLine in text.Split( '\n' ) ) {
				lineNumber++;
				var line = rawLine.TrimEnd( '\r' );
				if ( line.Trim().Length == 0 || line.StartsWith( ";" ) )
					continue;
				var fields = line.Split( '\t' ).Select( f => f.Trim() ).ToList();
				var type = fields[ 0 ].ToUpperInvariant();
				if ( type == "VER" ) {
					file.AufVersion = decimal.Parse( fields.ElementAtOrDefault( 1 ) ?? "0", CultureInfo.InvariantCulture );
				} else if ( type.EndsWith( "#" ) ) {
					file.FieldTags[ type.TrimEnd( '#' ) ] = fields.Skip( 1 ).ToList();
				} else if ( type == "CMP" || type == "EMP" || type == "ECV" || type == "ECI" ) {
					fields[ 0 ] = type;
					file.LineFields.Add( fields );
				} else {
					throw new FormatException( "AUF line " + lineNumber + ": unknown record \"" + fields[ 0 ] + "\"." );
				}
			}
			return file;
		}

		/// <summary>
		/// The (property name, value) pairs of a data line: its values under their tags, month tags
		/// applied. Empty values are left out (the field keeps its default).
		/// </summary>
		public List<KeyValuePair<string, string>> GetFieldValues( List<string> line ) {
			List<string> tags;
			if ( !FieldTags.TryGetValue( line[ 0 ], out tags ) )
				throw new FormatException( "The AUF file has no " + line[ 0 ] + "# line naming the fields of its " + line[ 0 ] + " lines." );
			var values = new List<KeyValuePair<string, string>>();
			string month = null;
			for ( int i = 0; i < tags.Count && i + 1 < line.Count; i++ ) {
				if ( line[ i + 1 ].Length == 0 )
					continue;
				if ( tags[ i ].Equals( "Month", StringComparison.OrdinalIgnoreCase ) )
					month = GetMonthPrefix( line[ i + 1 ] );
				else
					values.Add( new KeyValuePair<string, string>( tags[ i ], line[ i + 1 ] ) );
			}
			if ( month != null )
				values = values.Select( v => new KeyValuePair<string, string>( month + v.Key, v.Value ) ).ToList();
			return values;
		}

		/// <summary>"Jan".."Dec" or "AllYear" for a month given as 1-12, a name or 0/All/AllYear.</summary>
		internal static string GetMonthPrefix( string month ) {
			int number;
			if ( int.TryParse( month, out number ) && number >= 0 && number <= 12 )
				return AcaSupportConstants.PropTags.MonthPrefixes[ number ];
			if ( month.StartsWith( "All", StringComparison.OrdinalIgnoreCase ) )
				return "AllYear";
			var prefix = AcaSupportConstants.PropTags.MonthPrefixes.FirstOrDefault( m => month.StartsWith( m, StringComparison.OrdinalIgnoreCase ) );
			if ( prefix == null )
				throw new FormatException( "Not a month: \"" + month + "\"." );
			return prefix;
		}
	}
}
