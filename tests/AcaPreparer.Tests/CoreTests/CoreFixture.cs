using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace AcaPreparer.Tests.CoreTests {
	/// <summary>
	/// The settings store is static: every test that uses it is in this one collection, run one at a time.
	/// </summary>
	[CollectionDefinition( "Settings" )]
	public class SettingsCollection : ICollectionFixture<CoreFixture> {
	}

	/// <summary>
	/// A filing as the program starts on it: config.ini, install.ini and settings.ini made here, the
	/// command line "/cfg config.ini /v VEND01 /key ... /reg R1", an audit file of 1095-C 2023 and the
	/// company .eini in the working folder. The status and promotions stand-ins run on this machine.
	/// </summary>
	public class CoreFixture : IDisposable {
		public const string Key = "company key";
		public const string Ein = "12-3456789";
		public const string PreparerEin = "98-7654321";

		public readonly string Folder = Path.Combine( Path.GetTempPath(), "AcaCoreTests." + Guid.NewGuid().ToString( "N" ) );
		public readonly string W2StatusUrl = "http://127.0.0.1:" + freePort() + "/supportservices.asmx";
		public readonly string PromoUrl = "http://127.0.0.1:" + freePort() + "/";
		public readonly WebApplication W2Status;
		readonly WebApplication m_promos;

		public string AppDir => Path.Combine( Folder, "app" );
		public string CompanyDir => Path.Combine( Folder, "company" );
		public string LocalDir => Path.Combine( Folder, "local" );
		public string ConfigIniPath => Path.Combine( Folder, "config.ini" );
		public string PromoDataPath => Path.Combine( Folder, "promos.txt" );
		/// <summary>The code joins path parts with '\' (on Linux that makes one file name).</summary>
		public static string Joined( params string[] parts ) => string.Join( "\\", parts );

		public CoreFixture() {
			foreach ( var dir in new[] { AppDir, CompanyDir, LocalDir } )
				Directory.CreateDirectory( dir );
			File.WriteAllText( ConfigIniPath, "[CONFIG]\nForm=ACA1095C\nCompany=123456789\nCompanyDir=\"" + CompanyDir + "\"\nProductName=ACA Preparer\n"
				+ "[BRATALIN]\nAufFile=company.auf\n[REPORT]\nPeriodYear=2023\n[INFO]\nAppDir=" + AppDir + "\nCommonAppDataDir=" + LocalDir + "\n" );
			File.WriteAllText( Joined( AppDir, "install.ini" ), "[MAIN]\nAppSubDir=ACA\nCommonAppDataDir=" + LocalDir + "\nLocalAppDataDir=" + LocalDir + "\n" );
			WriteSettingsIni();
			File.WriteAllText( PromoDataPath, "enrolled|" + PreparerEin + "\n" );

			// The program reads Environment.GetCommandLineArgs(), here the test host's: the code's own
			// parser is handed the program's command line instead. On Linux a value starting with '/' is
			// taken for a flag, so config.ini is named by a relative path.
			var args = new[] { "/cfg", Path.GetRelativePath( Environment.CurrentDirectory, ConfigIniPath ), "/v", "VEND01", "/key", Key, "/reg", "R1" };
			var commandLine = typeof( BratalinSettings.CommandLine );
			var parsed = commandLine.GetMethod( "parseArgDict", BindingFlags.NonPublic | BindingFlags.Static ).Invoke( null, new object[] { args.ToList() } );
			commandLine.GetField( "m_argDict", BindingFlags.NonPublic | BindingFlags.Static ).SetValue( null, parsed );
			BratalinSettings.Initialize();
			// As an app.config "Locations.TEMP" entry would: the working folder goes under this test's folder.
			BratalinSettings.SaveSetting( "Locations.TEMP", Path.Combine( Folder, "temp" ) + Path.DirectorySeparatorChar, "test" );
			AuditFile.Instance = NewAuditFile();
			BratalinSettings.UpdateFromAuditFile( AuditFile.Instance );

			WriteCompanyIni( FileSystemManager.GetPath( FileSystemManager.BratalinDataFolder.Working, BratalinSettings.FileNames.CompanyEiniFileName ), "Limited" );
			// PromoManager reads the company ini once, when it is first used.
			System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor( typeof( PromoManager ).TypeHandle );

			W2Status = W2StatusService.Program.Build( new[] { "--urls", new Uri( W2StatusUrl ).GetLeftPart( UriPartial.Authority ), "--store", Path.Combine( Folder, "store" ) } );
			W2Status.StartAsync().Wait();
			m_promos = PromoStatsService.Program.Build( new[] { "--urls", PromoUrl.TrimEnd( '/' ), "--data", PromoDataPath } );
			m_promos.StartAsync().Wait();
		}

		public static AuditFileDLL.AuditFile NewAuditFile() {
			var auditFile = new AuditFileDLL.AuditFile { FilingYear = 2023, FormType = "ACA1095C", FilingEin = Ein, VendorCode = "VEND01" };
			auditFile.Transactions.Add( new AuditFileDLL.Transaction() );
			return auditFile;
		}

		/// <summary>Writes settings.ini with the stand-ins' addresses and the given [DEBUG] lines, and reloads it.</summary>
		public void WriteSettingsIni( params string[] debugLines ) {
			File.WriteAllText( Joined( LocalDir, "settings.ini" ), "[DEBUG]\nW2StatusServerAddress=" + W2StatusUrl + "\nEfileStatServiceUrl=" + PromoUrl + "\n"
				+ string.Concat( debugLines.Select( l => l + "\n" ) ) );
			BratalinSettings.SettingsIni?.Load( BratalinSettings.Paths.SettingsIniFilePath );
		}

		/// <summary>Writes a company .eini encrypted as the program's key reads it.</summary>
		public static void WriteCompanyIni( string path, string testDrive, string country = "US", string companyName = "Acme Health" ) {
			var text = "[COMPANY]\r\n" + ( companyName == null ? "" : "CompanyName=" + companyName + "\r\n" ) + "Address1=1 Main St\r\nCity=Springfield\r\nCountry=" + country + "\r\nState=IL\r\nZip=62701\r\n"
				+ "[CONTACT]\r\nFirstName=Pat\r\nLastName=Lee\r\nPhone=5551234567\r\n[PREPARER]\r\nEin=" + PreparerEin + "\r\n"
				+ "[COMPANY_SETUP]\r\n" + ( testDrive == null ? "" : "AcaTestDrive=" + testDrive + "\r\n" ) + "VendorCustomerID=C42\r\n[ACA]\r\nSsnMask=XXX-XX-\r\n";
			using ( var aes = Aes.Create() ) {
				aes.Key = SHA256.HashData( Encoding.UTF8.GetBytes( Key ) );
				File.WriteAllBytes( path, aes.IV.Concat( aes.EncryptCbc( Encoding.UTF8.GetBytes( text ), aes.IV, PaddingMode.PKCS7 ) ).ToArray() );
			}
		}

		static int freePort() {
			var listener = new TcpListener( IPAddress.Loopback, 0 );
			listener.Start();
			int port = ( (IPEndPoint)listener.LocalEndpoint ).Port;
			listener.Stop();
			return port;
		}

		public void Dispose() {
			W2Status.StopAsync().Wait();
			m_promos.StopAsync().Wait();
			Directory.Delete( Folder, true );
		}
	}
}
