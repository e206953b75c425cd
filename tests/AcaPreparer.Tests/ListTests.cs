/*
 * Reads the embedded list resources through ResourceOrigin and ListManager.Parse, year by year,
 * and checks the lists the drop-downs use. Parse takes "[Name]" headers followed by items. An item
 * may carry a condition after " ? ". Lines starting with '#' and blank lines are skipped. The
 * parsed lists come out in file order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AcaSupport;
using Xunit;

namespace AcaPreparer.Tests {
	/// <summary>
	/// The list data behind the drop-downs, read as the list managers read it (CalculateLists
	/// itself takes a company, a WPF type, so it cannot run here).
	/// </summary>
	public class ListTests {
		/// <summary>
		/// Year 0 is used for the global lists, which do not vary by year.
		/// </summary>
		static Dictionary<string, List<KeyValuePair<string, string>>> read( string name, int year ) {
			var text = new ResourceOrigin( ResourceOrigin.ResourceOriginTypes.EmbeddedResource, name, null, year ).ReadText();
			return ListManager.Parse( text ).ToDictionary( l => l.Key, l => l.Value );
		}

		static IEnumerable<string> items( List<KeyValuePair<string, string>> list ) {
			return list.Select( i => i.Key );
		}

		/// <summary>
		/// DC and NJ in 2019; CA and RI are added from 2020.
		/// </summary>
		[Theory]
		[InlineData( 2019, "DC,NJ" )]
		[InlineData( 2020, "CA,DC,NJ,RI" )]
		[InlineData( 2021, "CA,DC,NJ,RI" )]
		[InlineData( 2022, "CA,DC,NJ,RI" )]
		[InlineData( 2023, "CA,DC,NJ,RI" )]
		public void EachYearHasTheListsTheFormsRead( int year, string destinationStates ) {
			var lists = read( "yearlylistfunctions", year );
			Assert.Equal( destinationStates.Split( ',' ), items( lists[ "DestinationStates" ] ) );
			// The three destination lists are read side by side.
			Assert.Equal( lists[ "DestinationStates" ].Count, lists[ "DestinationStateNames" ].Count );
			Assert.Equal( lists[ "DestinationStates" ].Count, lists[ "DestinationStateDisplayNames" ].Count );
			Assert.Contains( "1H", items( lists[ "OfferOfCoverageCodes" ] ) );
			// 1G is offered only to a self-insured employer.
			Assert.Equal( "IsSelfInsuredEmployer", lists[ "OfferOfCoverageCodes" ].Single( i => i.Key == "1G" ).Value );
			// Policy origin code G is present from 2020 onward only.
			Assert.Equal( year >= 2020, items( lists[ "PolicyOriginCodes" ] ).Contains( "G" ) );
		}

		[Fact]
		public void AYearWithoutDataSaysSo() {
			// Asking for a year with no data throws.
			Assert.Throws<InvalidOperationException>( () => read( "yearlylistfunctions", 2014 ) );
		}

		[Fact]
		public void GlobalListsHoldTheCodes() {
			var lists = read( "globallists", 0 );
			Assert.Contains( "NY", items( lists[ "States" ] ) );
			var codes = items( lists[ "CountryCodes" ] ).ToList();
			Assert.Equal( codes.Count, lists[ "CountryNames" ].Count );
			// Names line up with codes by index, so CA maps to Canada.
			Assert.Equal( "Canada", lists[ "CountryNames" ][ codes.IndexOf( "CA" ) ].Key );
			Assert.Equal( new[] { "A", "B" }, items( lists[ "CompanySafeHarborCodes" ] ) );
			Assert.Contains( "2H", items( lists[ "EmployeeSafeHarborCodes" ] ) );
			Assert.Equal( "00", items( lists[ "MonthNumbers" ] ).First() );
		}

		[Fact]
		public void ParsesListsConditionsAndRejectsStrayItems() {
			var lists = ListManager.Parse( "# c\n[A]\nx\n1G ? IsSelfInsuredEmployer\n\n[B]\n" );
			Assert.Equal( new[] { "A", "B" }, lists.Select( l => l.Key ) );
			// An item without a condition has a null value, and the empty list B is still
			// returned.
			Assert.Equal( new KeyValuePair<string, string>( "1G", "IsSelfInsuredEmployer" ), lists[ 0 ].Value[ 1 ] );
			Assert.Null( lists[ 0 ].Value[ 0 ].Value );
			// An item before any header is rejected.
			Assert.Throws<FormatException>( () => ListManager.Parse( "x\n[A]\n" ) );
		}
	}
}
