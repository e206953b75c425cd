/*
 * Checks what BratalinSettings holds after the fixture's start-up, how it follows an audit file of
 * another year and form, how a missing file is reported, and how the company ini path is written
 * into config.ini. The settings are static, so a test that changes them restores the fixture's
 * audit file in a finally block.
 */
using System;
using System.IO;
using System.Linq;
using AcaSupport;
using Xunit;
using static AcaPreparer.Tests.CoreTests.CoreFixture;

namespace AcaPreparer.Tests.CoreTests {
	/// <summary>Start-up settings: command line, config.ini, install.ini, settings.ini and the path templates.</summary>
	[Collection( "Settings" )]
	public class SettingsTests {
		readonly CoreFixture m_fixture;

		public SettingsTests( CoreFixture fixture ) {
			m_fixture = fixture;
		}

		[Fact]
		public void StartUpReadsTheCommandLineAndIniFilesAndResolvesThePaths() {
			// These come from the argument list the fixture fed to the parser, not from the test
			// host's command line.
			Assert.Equal( "VEND01", BratalinSettings.CommandLine.VendorCode );
			Assert.Equal( Key, BratalinSettings.CommandLine.EncryptionKey );
			Assert.Equal( "R1", BratalinSettings.CommandLine.RegValue );
			Assert.Equal( Ein, BratalinSettings.ConfigIni.Ein );
			Assert.Equal( new DateTime( 2023, 12, 31 ), BratalinSettings.ConfigIni.EndDate );
			Assert.Equal( m_fixture.W2StatusUrl, BratalinSettings.SettingsIni.W2StatusServerAddress );
			Assert.Equal( 2023, BratalinSettings.RunAsYear );
			// The letter follows the form in config.ini, ACA1095C.
			Assert.Equal( "C", BratalinSettings.FormSeries.Letter );

			// Paths are built with '\' joins, so Joined reproduces them on any platform.
			Assert.Equal( Joined( m_fixture.LocalDir, "settings.ini" ), BratalinSettings.Paths.SettingsIniFilePath );
			// The audit-file name is built from the series letter and the year.
			Assert.Equal( Joined( m_fixture.CompanyDir, "Histories", "AuditFile_ACAC_2023.aaf" ), BratalinSettings.Paths.AuditFilePath );
			Assert.Equal( Joined( m_fixture.CompanyDir, "Drafts", "AUDITFILE_ACA1095C_2023" ), BratalinSettings.Locations.CompanyDraftDatabaseFolder );
			// The fixture's TEMP location ends with a separator, and BratalinTemp is joined after
			// it with '\'.
			var bratalinTemp = Joined( Path.Combine( m_fixture.Folder, "temp" ) + Path.DirectorySeparatorChar, "BratalinTemp" );
			Assert.Equal( bratalinTemp, BratalinSettings.Locations.BratalinTempFolder );
			Assert.Equal( Joined( bratalinTemp, "ACAPreparer", "AUDITFILE_ACA1095C_2023" ), BratalinSettings.Locations.WorkingCopyFolder );
			Assert.Equal( Joined( bratalinTemp, "response.ini" ), BratalinSettings.Paths.ResponseFilePath );
		}

		[Fact]
		public void AYearWithoutEntityClassesRunsAsTheNewestSupportedYear() {
			try {
				// For 2013 the filing year is kept, but the run year becomes the newest supported
				// year, and the file name takes the B series.
				BratalinSettings.UpdateFromAuditFile( new AuditFileDLL.AuditFile { FilingYear = 2013, FormType = "ACA1095B" } );
				Assert.Equal( 2013, BratalinSettings.FilingYear );
				Assert.Equal( SupportedYears.Instance.Max(), BratalinSettings.RunAsYear );
				Assert.Equal( "AuditFile_ACAB_2013.aaf", BratalinSettings.FileNames.AuditFileName );
			} finally {
				// Restoring keeps the later tests in the collection on the 2023 C filing.
				BratalinSettings.UpdateFromAuditFile( AuditFile.Instance );
			}
			Assert.Equal( "AuditFile_ACAC_2023.aaf", BratalinSettings.FileNames.AuditFileName );
		}

		[Fact]
		public void AMissingIniFileIsReportedWithItsTemplate() {
			// No pricing bin file exists here, and the error quotes the path template rather than
			// the resolved path.
			var error = Assert.Throws<Exception>( () => BratalinSettings.CheckPathExists( "PricingBinFilePath" ) );
			Assert.Contains( "$APPLICATION$/$PRICINGBIN", error.Message );
			// settings.ini exists, so this passes without throwing.
			BratalinSettings.CheckPathExists( "SettingsIniFilePath" );
		}

		[Fact]
		public void TheCompanyIniPathIsWrittenIntoTheBratalinSectionOfConfigIni() {
			var companyIni = new CompanyIni( FileSystemManager.GetPath( FileSystemManager.BratalinDataFolder.Working, BratalinSettings.FileNames.CompanyEiniFileName ) );
			BratalinSettings.UpdateCompanyIniPathInConfigIni( companyIni );
			var lines = File.ReadAllLines( m_fixture.ConfigIniPath ).ToList();
			int section = lines.IndexOf( "[BRATALIN]" );
			// The entry is expected two lines after the section header, under the name
			// Company_ACAC_2023.ini in the working copy folder.
			Assert.Equal( "CompanyIniFile=" + Path.Combine( BratalinSettings.Locations.WorkingCopyFolder, "Company_ACAC_2023.ini" ), lines[ section + 2 ] );
			Assert.DoesNotContain( "[[BRATALIN]]", lines );
		}
	}
}
