/*
 * Moves a filing through the working, draft and history folders with FileSystemManager's static
 * methods. At each stage it checks that the database document is intact and that the audit file's
 * AefPath follows it. Reload brings the history copy back into the working folder.
 * AuditFile.Instance and the static settings are shared, so the calls are made in the order the
 * program makes them.
 */
using System;
using System.IO;
using Xunit;
using static AcaPreparer.FileSystemManager;

namespace AcaPreparer.Tests.CoreTests {
	/// <summary>The working folder, the company's draft folder and its history folders.</summary>
	[Collection( "Settings" )]
	public class FolderTests {
		/// <summary>
		/// A marker document, compared after each move to show the database content went along.
		/// </summary>
		const string Document = "<AcaDoc AufVersion=\"2.5\" />";
		readonly CoreFixture m_fixture;

		public FolderTests( CoreFixture fixture ) {
			m_fixture = fixture;
			// On Windows these are the parents of the draft and history folders; the '\' joins make them
			// siblings on Linux, so they are made here as Windows would have them.
			Directory.CreateDirectory( BratalinSettings.Locations.CompanyDraftFolder );
			Directory.CreateDirectory( BratalinSettings.Locations.MainHistoryFolder );
		}

		static string working( string name ) => GetPath( BratalinDataFolder.Working, name );

		[Fact]
		public void AFilingMovesFromWorkingToDraftToHistoryAndIsReloaded() {
			// A fresh instance, so no status left by another test leaks into the paths checked
			// here.
			AuditFile.Instance = CoreFixture.NewAuditFile();
			AcaFile.UpdateAcaFile( new AcaFile { Document = Document }, working( BratalinSettings.FileNames.DatabaseFileName ) );
			File.WriteAllText( working( BratalinSettings.FileNames.CompanyIniFileName ), "[COMPANY]\n" );

			// The draft save copies the database and the .eini and records the draft path in the
			// temporary audit file.
			SaveToDraftFolder();
			var draftDatabase = GetPath( BratalinDataFolder.Draft, BratalinSettings.FileNames.DatabaseFileName );
			Assert.Equal( Document, AcaFile.Load( draftDatabase ).Document );
			Assert.Equal( draftDatabase, AuditFileDLL.AuditFile.Load( BratalinSettings.Paths.TemporaryAuditFilePath ).CurrentStatus.AefPath );
			Assert.True( File.Exists( Path.Combine( BratalinSettings.Locations.CompanyDraftFolder, BratalinSettings.FileNames.CompanyEiniFileName ) ) );

			// The history save puts the database under a "1095-C_" folder in MainHistoryFolder,
			// records that path in the audit file at AuditFilePath and copies the audit file
			// beside it.
			SaveToHistoryFolder();
			var historyDatabase = AuditFile.Instance.CurrentStatus.AefPath;
			Assert.StartsWith( Path.Combine( BratalinSettings.Locations.MainHistoryFolder, "1095-C_" ), historyDatabase );
			Assert.Equal( Document, AcaFile.Load( historyDatabase ).Document );
			Assert.Equal( historyDatabase, AuditFileDLL.AuditFile.Load( BratalinSettings.Paths.AuditFilePath ).CurrentStatus.AefPath );
			Assert.True( File.Exists( Path.Combine( Path.GetDirectoryName( historyDatabase ), BratalinSettings.FileNames.AuditFileName ) ) );

			// Clearing empties the Draft root and removes the temporary audit file and the draft
			// .eini.
			ClearDraftFolder();
			Assert.Empty( Directory.GetFileSystemEntries( GetRootPath( BratalinDataFolder.Draft ) ) );
			Assert.False( File.Exists( BratalinSettings.Paths.TemporaryAuditFilePath ) );
			Assert.False( File.Exists( Path.Combine( BratalinSettings.Locations.CompanyDraftFolder, BratalinSettings.FileNames.CompanyEiniFileName ) ) );

			File.WriteAllText( working( "leftover.txt" ), "" );
			// Reload empties the working folder (the leftover goes), puts the database and .eini
			// back there and points AefPath at the working copy.
			Reload();
			Assert.False( File.Exists( working( "leftover.txt" ) ) );
			Assert.Equal( working( BratalinSettings.FileNames.DatabaseFileName ), AuditFile.Instance.CurrentStatus.AefPath );
			Assert.Equal( Document, AcaFile.Load( AuditFile.Instance.CurrentStatus.AefPath ).Document );
			Assert.True( File.Exists( working( BratalinSettings.FileNames.CompanyEiniFileName ) ) );
		}

		[Fact]
		public void ANewWorkingFolderTakesTheCompanyIniFromTheTempFolder() {
			var companyEini = working( BratalinSettings.FileNames.CompanyEiniFileName );
			// The temp folder may not exist yet in this run.
			Directory.CreateDirectory( BratalinSettings.Locations.BratalinTempFolder );
			File.Copy( companyEini, Path.Combine( BratalinSettings.Locations.BratalinTempFolder, BratalinSettings.FileNames.CompanyEiniFileName ), true );
			File.WriteAllText( working( "leftover.txt" ), "" );

			// Afterwards the working folder holds only the .eini copied from temp; the leftover
			// and the database are gone.
			SetUpNewWorkingFolder( true );
			Assert.Equal( new[] { companyEini }, Directory.GetFiles( GetRootPath( BratalinDataFolder.Working ) ) );
		}

		[Fact]
		public void AStartOverSetsTheAuditFileAside() {
			var path = Path.Combine( m_fixture.Folder, "Obscured.aaf" );
			File.WriteAllText( path, "" );
			ObscureAuditFile( path );
			Assert.False( File.Exists( path ) );
			// The file is renamed by appending ".StartOver" and a suffix, so a pattern match finds
			// it.
			var setAside = Directory.GetFiles( m_fixture.Folder, Path.GetFileName( path ) + ".StartOver*" );
			Assert.Single( setAside );
			// History has no root path of its own: GetRootPath rejects it.
			Assert.Throws<ArgumentOutOfRangeException>( () => GetRootPath( BratalinDataFolder.History ) );
		}
	}
}
