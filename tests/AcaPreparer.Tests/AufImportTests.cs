/*
 * Checks the reading half of the AUF import on fixed text. AufFile.Parse turns tab-separated lines
 * into records whose first field is the record type, and the header lines ending in # give each
 * type's tag names. GetFieldValues and the importer's preprocessing then work on those records,
 * and the static SSN and date formatters are tested on their own.
 */
using System;
using System.Linq;
using AcaSupport;
using AcaSupport.F1095C;
using Xunit;

namespace AcaPreparer.Tests {
	/// <summary>The AUF reading half of the import (the entities themselves need WPF).</summary>
	public class AufImportTests {
		/// <summary>
		/// The CMP line ends in \r\n, yet its last value still reads as 40. The second EMP has no
		/// ECV or ECI lines after it.
		/// </summary>
		const string Sample =
			"VER\t1.2\n" +
			"; a comment\n" +
			"CMP#\tEin\tCompanyName\tJanTotalEmpCountStateNJ\n" +
			"EMP#\tSsn\tFirstName\tLastName\n" +
			"ECV#\tMonth\tOffer\tEmpShare\n" +
			"ECI#\tFirstName\tDob\n" +
			"CMP\t12-3456789\tAcme\t40\r\n" +
			"EMP\t123456789\tAnn\tLee\n" +
			"ECV\tMar\t1E\t\n" +
			"ECV\t0\t1H\t95.00\n" +
			"ECI\tBo\t20100102\n" +
			"EMP\t987654321\tCy\tDo\n";

		[Fact]
		public void ReadsRecordsWithTheirTagsAndMonths() {
			var file = AufFile.Parse( Sample );
			Assert.Equal( 1.2m, file.AufVersion );
			Assert.Equal( new[] { "CMP", "EMP", "ECV", "ECV", "ECI", "EMP" }, file.LineFields.Select( l => l[ 0 ] ) );
			var company = file.GetFieldValues( file.LineFields[ 0 ] );
			Assert.Contains( company, v => v.Key == "JanTotalEmpCountStateNJ" && v.Value == "40" );
			// A Month puts the other tags under that month; an empty value is left out.
			Assert.Equal( new[] { "MarOffer" }, file.GetFieldValues( file.LineFields[ 2 ] ).Select( v => v.Key ) );
			// A Month of 0 gives the AllYear prefix, and the Month tag itself yields no key.
			Assert.Equal( new[] { "AllYearOffer", "AllYearEmpShare" }, file.GetFieldValues( file.LineFields[ 3 ] ).Select( v => v.Key ) );
		}

		[Fact]
		public void RejectsUnknownRecordsAndLinesWithoutTags() {
			Assert.Throws<FormatException>( () => AufFile.Parse( "XYZ\t1\n" ) );
			// EMP is a known type, so parsing passes, but with no EMP# header its values have no
			// tags.
			var file = AufFile.Parse( "EMP\t123456789\n" );
			Assert.Throws<FormatException>( () => file.GetFieldValues( file.LineFields[ 0 ] ) );
			Assert.Throws<FormatException>( () => AufFile.GetMonthPrefix( "13" ) );
		}

		[Fact]
		public void Mas026DropsEmployeesWithoutCoverageLines() {
			var file = AufFile.Parse( Sample );
			new AufImporter().PreprocessAufLines( file.LineFields, "XYZ001" );
			Assert.Equal( 6, file.LineFields.Count );
			new AufImporter().PreprocessAufLines( file.LineFields, "MAS026" );
			// MAS026 drops the second employee, who has no ECV lines; any other code keeps all
			// six.
			Assert.Equal( new[] { "CMP", "EMP", "ECV", "ECV", "ECI" }, file.LineFields.Select( l => l[ 0 ] ) );
			Assert.Equal( "123456789", file.LineFields[ 1 ][ 1 ] );
		}

		/// <summary>
		/// Nine digits, spaces removed, get dashes; any other count or a letter comes back
		/// unchanged.
		/// </summary>
		[Theory]
		[InlineData( "123456789", "123-45-6789" )]
		[InlineData( "123 45 6789", "123-45-6789" )]
		[InlineData( "12345678", "12345678" )]
		[InlineData( "12345678A", "12345678A" )]
		public void NormalizesSsns( string ssn, string expected ) {
			Assert.Equal( expected, AufImporterBase.FormatSsn( ssn ) );
		}

		/// <summary>
		/// Each readable form becomes MM/dd/yyyy; 02/30 is no real date and comes back as given.
		/// </summary>
		[Theory]
		[InlineData( "20100102", "01/02/2010" )]
		[InlineData( "2010-01-02", "01/02/2010" )]
		[InlineData( "1/2/2010", "01/02/2010" )]
		[InlineData( "02/30/2010", "02/30/2010" )]
		public void NormalizesBirthDates( string date, string expected ) {
			Assert.Equal( expected, AufImporterBase.FormatDate( date ) );
		}
	}
}
