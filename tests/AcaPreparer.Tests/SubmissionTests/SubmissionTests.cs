/*
 * Checks three submission steps using code that needs no windows: sending an e-file, keeping and
 * resuming a suspended session, and storing the audit file with the support service. The e-file
 * test puts a database and a header into the working folder, calls the private _efile step by
 * reflection, then unpacks what reached the client's outbox. The session test saves the working
 * folder to drafts, writes a session file, reads it back and then corrupts it. Tests in the
 * "Settings" collection share CoreFixture, and xUnit does not run them in parallel with each
 * other.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using AcaPreparer.Tests.CoreTests;
using AcaSupport;
using Xunit;

namespace AcaPreparer.Tests.SubmissionTests {
	/// <summary>
	/// The print and e-file run. SubmissionProcessor.Run and the resume start from windows and the document's
	/// entities (WPF), which can't run here: the parts around them are tested. The e-file hands the header and
	/// the transport zip to the cloud client (its stand-in keeps them in its outbox beside config.ini); a failed
	/// or cancelled e-file can be kept as a suspended session; the audit file goes to the support service.
	/// </summary>
	[Collection( "Settings" )]
	public class SubmissionTests {
		/// <summary>
		/// Shared fixture that supplies the config.ini location and the folder the services write
		/// under.
		/// </summary>
		readonly CoreFixture m_fixture;

		public SubmissionTests( CoreFixture fixture ) {
			m_fixture = fixture;
			// Each test starts with the company draft folder present; the suspended-session test
			// saves into it.
			Directory.CreateDirectory( BratalinSettings.Locations.CompanyDraftFolder );
		}

		/// <summary>
		/// Maps a file name to its full path in the working data folder, where the e-file and the
		/// session save find their input.
		/// </summary>
		static string working( string name ) => FileSystemManager.GetPath( FileSystemManager.BratalinDataFolder.Working, name );

		[Fact]
		public void TheEfileSendsTheHeaderAndTheDatabaseInATransportZipWithItsManifest() {
			const string document = "<AcaDoc AufVersion=\"2.5\" />";
			AcaFile.UpdateAcaFile( new AcaFile { Document = document }, working( BratalinSettings.FileNames.DatabaseFileName ) );
			EfileHeaderWriter.Run( new EfileHeader { VendorCode = "VEND01", TaxpayerEin = CoreFixture.Ein, FilingDescription = "1094-C/1095-C",
				FilingFirstDate = new DateTime( 2023, 1, 1 ), FilingLastDate = new DateTime( 2023, 12, 31 ), EfileOption = 15, Filename = "x", Forms = new List<string>() } );

			// _efile has two out parameters, which reflection returns in this array: args[0] names
			// the outbox subfolder of this send, and args[1] is a decimal that must come back as
			// zero here.
			var args = new object[ 2 ];
			bool efiled = (bool)typeof( SubmissionProcessor ).GetMethod( "_efile", BindingFlags.NonPublic | BindingFlags.Static ).Invoke( null, args );

			Assert.True( efiled );
			Assert.Equal( 0m, args[ 1 ] );
			// The client keeps each send in its own subfolder of SkyClientOutbox beside
			// config.ini, named by the first out value.
			var sent = Path.Combine( Path.GetDirectoryName( m_fixture.ConfigIniPath ), "SkyClientOutbox", (string)args[ 0 ] );
			// The header must reach the client unchanged from the header.xml that
			// EfileHeaderWriter wrote into the working folder.
			Assert.Equal( File.ReadAllText( working( "header.xml" ) ), File.ReadAllText( Path.Combine( sent, "header.xml" ) ) );
			using ( var transport = ZipFile.OpenRead( Path.Combine( sent, "transport.zip" ) ) ) {
				// The transport zip holds exactly two entries, a nested File_1.zip and
				// Manifest.xml; sorting the names makes the check ignore entry order.
				Assert.Equal( new[] { "File_1.zip", "Manifest.xml" }, transport.Entries.Select( e => e.FullName ).OrderBy( n => n ) );
				var manifest = XElement.Load( transport.GetEntry( "Manifest.xml" ).Open() );
				// The manifest names the database file as f1 under the File_1.zip element; Trim
				// allows whitespace around the name.
				Assert.Equal( BratalinSettings.FileNames.DatabaseFileName, manifest.Element( "File_1.zip" ).Element( "f1" ).Value.Trim() );
				// The inner zip is read straight from the entry stream and must hold only the
				// database, whose text equals the document saved above.
				using ( var payload = new ZipArchive( transport.GetEntry( "File_1.zip" ).Open() ) ) {
					var database = Assert.Single( payload.Entries );
					Assert.Equal( BratalinSettings.FileNames.DatabaseFileName, database.FullName );
					Assert.Equal( document, new StreamReader( database.Open() ).ReadToEnd() );
				}
			}
		}

		[Fact]
		public void ASuspendedSessionIsKeptInTheDraftFolderAndFoundOnlyWithTheAuditFileFlag() {
			// As SubmissionProcessor keeps a failed e-file for later: the working folder goes to the draft folder,
			// the audit file is flagged, and the session file is written beside the draft database.
			AuditFile.Instance = CoreFixture.NewAuditFile();
			// A database and a company ini in the working folder give the session save something
			// to carry into the drafts.
			AcaFile.UpdateAcaFile( new AcaFile { Document = "<AcaDoc AufVersion=\"2.5\" />" }, working( BratalinSettings.FileNames.DatabaseFileName ) );
			File.WriteAllText( working( BratalinSettings.FileNames.CompanyIniFileName ), "[COMPANY]\n" );
			FileSystemManager.SaveToSuspendedSessionToDraftFolder();
			var form = new FilingForm { FilingFormType = FilingFormType.Employee, Description = "Form 1095-C (employee copy)",
				LogicalForm = new LogicalForm { FormType = AcaSupport.FormType.FormLike, ShortFormName = "1095-C", IsPrimary = true }, FormPageNames = { "1095-C_EMPLOYEE", "1095-C_PAGE_2_EMPLOYEE" } };
			// The session data holds one employee form with two page names plus the selected
			// options, so the round trip covers nested objects and lists.
			Assert.True( SuspendedSessionManager.CreateSuspendedSession( new SuspendedSessionData {
				IsCdArchiveIncluded = true, IsEmpSubmitted = true, FilingForms = new List<FilingForm> { form }, IsCompleteSelected = true, IsEfileEmployeeSelected = true } ) );

			// The session file must sit in the same folder as the audit file's AefPath, that is,
			// beside the draft database.
			Assert.Equal( Path.GetDirectoryName( AuditFile.Instance.CurrentStatus.AefPath ), Path.GetDirectoryName( SuspendedSessionManager.SuspendedSessionFilePath ) );
			// The flag is read from a fresh load of the temporary audit file, so the save must
			// have written it to disk and not only to AuditFile.Instance.
			Assert.True( AuditFileDLL.AuditFile.Load( BratalinSettings.Paths.TemporaryAuditFilePath ).SuspendedSession );
			Assert.True( SuspendedSessionManager.DetectSuspendedSession() );
			// Clearing the in-memory flag hides the session even though the session file is still
			// present.
			AuditFile.Instance.SuspendedSession = false;
			Assert.False( SuspendedSessionManager.DetectSuspendedSession() );

			var data = SuspendedSessionManager.DeserializeSuspendedSession();
			// Flags that were never set, IsFedSubmitted and IsEfileFederalSelected, come back
			// false.
			Assert.Equal( ( true, false, true, true, true, false ), ( data.IsCdArchiveIncluded, data.IsFedSubmitted, data.IsEmpSubmitted, data.IsCompleteSelected, data.IsEfileEmployeeSelected, data.IsEfileFederalSelected ) );
			var read = Assert.Single( data.FilingForms );
			Assert.Equal( ( FilingFormType.Employee, AcaSupport.FormType.FormLike, "1095-C", true ), ( read.FilingFormType, read.LogicalForm.FormType, read.LogicalForm.ShortFormName, read.LogicalForm.IsPrimary ) );
			Assert.Equal( form.FormPageNames, read.FormPageNames );

			// A session file that is not valid JSON makes DeserializeSuspendedSession return null
			// rather than throw.
			File.WriteAllText( SuspendedSessionManager.SuspendedSessionFilePath, "{ not json" );
			Assert.Null( SuspendedSessionManager.DeserializeSuspendedSession() );
			File.Delete( SuspendedSessionManager.SuspendedSessionFilePath );
			Assert.False( SuspendedSessionManager.DetectSuspendedSession() );
		}

		[Fact]
		public void TheAuditFileIsStoredWithTheSupportService() {
			const string content = "<AuditFile>filed</AuditFile>";
			string output = null;
			// The key, EIN, form code, year and an MD5 of the content are sent along with the
			// content; the service fills output with the name the file was stored under.
			new com.bratalin.w2status.SupportServices().StoreAuditFile( "SUPPORT-SERVICE-KEY-PLACEHOLDER", CoreFixture.Ein, "ACA1095C", "2023", Hash.CreateMD5( content ), content, ref output );

			// The stored file lies in the fixture folder's store subfolder and holds the content
			// exactly as sent.
			Assert.Equal( content, File.ReadAllText( Path.Combine( m_fixture.Folder, "store", output ) ) );
			// A call with an empty key and the hash of different text must throw.
			Assert.ThrowsAny<Exception>( () => new com.bratalin.w2status.SupportServices().StoreAuditFile( "", CoreFixture.Ein, "ACA1095C", "2023", Hash.CreateMD5( "other" ), content, ref output ) );
		}
	}
}
