/*
 * Writes a company .eini with CoreFixture.WriteCompanyIni, reads it back with CompanyIni, and
 * checks the values read. It also checks how BratalinSettings.UpdateFromCompanyIni turns the
 * test-drive value into IsTestDrive, TestDriveMax and the task list name. The Settings collection
 * keeps these tests from running in parallel with the others in that collection, since they change
 * static settings.
 */
using System.IO;
using Xunit;
using static AcaPreparer.Tests.CoreTests.CoreFixture;

namespace AcaPreparer.Tests.CoreTests {
	/// <summary>The company .eini: decrypted with the /key, read, and its test-drive rule applied to the settings.</summary>
	[Collection( "Settings" )]
	public class CompanyIniTests {
		readonly CoreFixture m_fixture;

		public CompanyIniTests( CoreFixture fixture ) {
			m_fixture = fixture;
		}

		/// <summary>
		/// Every test writes the same file name, so each read overwrites the previous test's file.
		/// </summary>
		CompanyIni read( string testDrive, string country = "US" ) {
			var path = Path.Combine( m_fixture.Folder, "Company_ACAC_2023.eini" );
			WriteCompanyIni( path, testDrive, country );
			return new CompanyIni( path );
		}

		[Fact]
		public void TheCompanyIniIsReadAndItsTestDriveLimitApplied() {
			var companyIni = read( "Limited" );
			Assert.Equal( "Acme Health", companyIni.CompanyName );
			Assert.Equal( "IL", companyIni.State );
			Assert.Equal( PreparerEin, companyIni.PreparerEin );
			Assert.Equal( "C42", companyIni.CustomerNumber );
			Assert.Equal( "XXX-XX-", companyIni.SsnMask );

			// Limited keeps the test drive on, caps it at 25 and picks the test-drive task list.
			BratalinSettings.UpdateFromCompanyIni( companyIni );
			Assert.True( BratalinSettings.IsTestDrive );
			Assert.Equal( 25, BratalinSettings.TestDriveMax );
			Assert.Equal( "testdrivetasklist.xml", BratalinSettings.FileNames.TaskXmlFileName );
		}

		[Theory]
		[InlineData( "No", false, -1, "task.xml" )]
		[InlineData( "Full", true, -1, "testdrivetasklist.xml" )]
		[InlineData( null, true, -1, "testdrivetasklist.xml" )]
		public void OnlyNoEndsTheTestDriveAndOnlyLimitedCapsIt( string testDrive, bool isTestDrive, int max, string taskList ) {
			BratalinSettings.UpdateFromCompanyIni( read( testDrive ) );
			Assert.Equal( isTestDrive, BratalinSettings.IsTestDrive );
			Assert.Equal( max, BratalinSettings.TestDriveMax );
			Assert.Equal( taskList, BratalinSettings.FileNames.TaskXmlFileName );
		}

		[Fact]
		public void AnIniWithoutACompanyNameIsRefused() {
			var path = Path.Combine( m_fixture.Folder, "Company_ACAC_2023.eini" );
			WriteCompanyIni( path, "No", companyName: null );
			var error = Assert.Throws<System.Exception>( () => new CompanyIni( path ) );
			Assert.Contains( "missing CompanyName", error.Message );
		}

		[Fact]
		public void AForeignCompanyKeepsStateAndZipAsForeignOnes() {
			// A country other than US leaves State empty and moves the state and zip into the
			// foreign fields.
			var companyIni = read( "No", "CA" );
			Assert.Equal( "", companyIni.State );
			Assert.Equal( "IL", companyIni.ForeignState );
			Assert.Equal( "62701", companyIni.ForeignZip );
		}
	}
}
