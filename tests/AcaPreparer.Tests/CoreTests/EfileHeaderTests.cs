/*
 * Writes header.xml into the working folder through EfileHeaderWriter.Run from an EfileHeader
 * filled by hand, then reads it back. write() checks the Vendor and Sender elements and gathers
 * the Filing's ExtendedData entries by name. Each test sets PromoManager.PromoData first, because
 * the header takes its promo code from there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace AcaPreparer.Tests.CoreTests {
	/// <summary>
	/// header.xml. EfileHeaderBuilder.Run starts from the document's Company, a WPF DependencyObject that can't
	/// be made here: the company ini it reads is tested in CompanyIniTests, the header it hands on is written here.
	/// </summary>
	[Collection( "Settings" )]
	public class EfileHeaderTests {
		/// <summary>
		/// The fixture is taken only so the collection's settings and working folder exist before
		/// Run writes there.
		/// </summary>
		public EfileHeaderTests( CoreFixture fixture ) {
		}

		/// <summary>
		/// Filename carries a folder; only the file name reaches the XML.
		/// </summary>
		static EfileHeader newHeader() {
			return new EfileHeader {
				VendorCode = "VEND01", TaxpayerName = "Acme Health", TaxpayerEin = CoreFixture.Ein, SenderEin = CoreFixture.PreparerEin,
				FilingDescription = "1094-C/1095-C", FilingFirstDate = new DateTime( 2023, 1, 1 ), FilingLastDate = new DateTime( 2023, 12, 31 ),
				EfileOption = 5, EmpCount = 10, EfileEmpCount = 8, SsnMask = "XXX-XX-", Filename = "/x/ACA1095C_2023.zip",
				Forms = new List<string> { "1094-C_FORM", "1095-C_FORM" }
			};
		}

		static Dictionary<string, string> write( EfileHeader header ) {
			EfileHeaderWriter.Run( header );
			var batch = XElement.Load( FileSystemManager.GetPath( FileSystemManager.BratalinDataFolder.Working, "header.xml" ) );
			var filing = batch.Element( "Filings" ).Element( "Filing" );
			Assert.Equal( "VEND01", (string)batch.Element( "Vendor" ).Element( "VendorCode" ) );
			Assert.Equal( CoreFixture.PreparerEin, (string)batch.Element( "Sender" ).Element( "SenderEIN" ) );
			// Entries sharing a name are joined with commas, so the two FORM entries become
			// "1094-C_FORM,1095-C_FORM".
			return filing.Elements( "ExtendedData" ).GroupBy( e => (string)e.Element( "ExtendedName" ) )
				.ToDictionary( g => g.Key, g => string.Join( ",", g.Select( e => (string)e.Element( "ExtendedValue" ) ) ) );
		}

		[Fact]
		public void TheHeaderIsWrittenAsHeaderXmlInTheWorkingFolder() {
			// The first promotion's code is written as PROMOCODE.
			PromoManager.PromoData = new PromoData { Promos = new List<PromoQuartet> { new PromoQuartet { PromoCode = "SPRING" } } };
			var header = newHeader();
			header.IsCorrectionMode = true;
			// Each state count key gets "_EMPCOUNT" appended: NJ becomes NJ_EMPCOUNT=3 and
			// NJ_ADDED becomes NJ_ADDED_EMPCOUNT=1.
			header.StateEmpCounts = new Dictionary<string, int> { { "NJ", 3 }, { "NJ_ADDED", 1 } };
			var extended = write( header );

			Assert.Equal( "1094-C_FORM,1095-C_FORM", extended[ "FORM" ] );
			Assert.Equal( ( "5", "10", "8", "XXX-XX-" ), ( extended[ "EFILEOPTION" ], extended[ "EMPCOUNT" ], extended[ "EFILE_EMPCOUNT" ], extended[ "SSNMASK" ] ) );
			Assert.Equal( "SPRING", extended[ "PROMOCODE" ] );
			Assert.Equal( ( "1", "3", "1" ), ( extended[ "CORRECTION_MODE" ], extended[ "NJ_EMPCOUNT" ], extended[ "NJ_ADDED_EMPCOUNT" ] ) );
			var filing = XElement.Load( FileSystemManager.GetPath( FileSystemManager.BratalinDataFolder.Working, "header.xml" ) ).Element( "Filings" ).Element( "Filing" );
			// The last date is written as MM/dd/yyyy and the file name without its folder.
			Assert.Equal( ( "12/31/2023", CoreFixture.Ein, "ACA1095C_2023.zip" ),
				( (string)filing.Element( "FilingLastDate" ), (string)filing.Element( "TaxPayer" ).Element( "TaxPayerEIN" ), (string)filing.Element( "Files" ).Element( "File" ).Element( "FileName" ) ) );
		}

		[Fact]
		public void AFirstFilingHasNoCorrectionOrStateEntries() {
			// With no promotions, no correction mode and no state counts, none of those entries
			// appear.
			PromoManager.PromoData = new PromoData { Promos = new List<PromoQuartet>() };
			var header = newHeader();
			header.StateEmpCounts = new Dictionary<string, int>();
			var extended = write( header );
			// The fixed entries (flags, employee counts, CD, SSN masks) and the forms; nothing else.
			Assert.Equal( 19, extended.Count );
			// The flag is written as "0" when the header does not set it.
			Assert.Equal( "0", extended[ "AUTOENROLLTAXPAYER" ] );
		}
	}
}
