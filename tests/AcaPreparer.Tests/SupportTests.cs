/*
 * Covers small AcaSupport helpers: ValueCoercion turning text into typed values, AESCrypto reading
 * the encrypted company ini, the Ini reader and writer, and FileBackup. Each test works in its own
 * temporary folder, which the constructor creates and Dispose deletes along with everything in it.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using AcaSupport;
using AcaSupport.Crypto;
using Xunit;

namespace AcaPreparer.Tests {
	/// <summary>Value coercion, the company .eini, ini files and file backups.</summary>
	public class SupportTests : IDisposable {
		/// <summary>
		/// The GUID in the name keeps separate runs and test instances from sharing a folder.
		/// </summary>
		readonly string m_folder = Path.Combine( Path.GetTempPath(), "AcaSupportTests." + Guid.NewGuid().ToString( "N" ) );

		public SupportTests() {
			Directory.CreateDirectory( m_folder );
		}

		public void Dispose() {
			Directory.Delete( m_folder, true );
		}

		[Fact]
		public void CoercesSettingsAndFieldValues() {
			// "Y" is read as true, and " no " is trimmed and read as false.
			Assert.Equal( true, ValueCoercion.Coerce( "Y", typeof( bool ) ) );
			Assert.Equal( false, ValueCoercion.Coerce( " no ", typeof( bool ) ) );
			Assert.Equal( 2023, ValueCoercion.Coerce( "2023", typeof( int ) ) );
			Assert.Equal( "2023", ValueCoercion.Coerce( 2023, typeof( string ) ) );
			// For a nullable target, month/day/year text is parsed into the underlying DateTime.
			Assert.Equal( new DateTime( 2023, 12, 31 ), ValueCoercion.Coerce( "12/31/2023", typeof( DateTime? ) ) );
			// Enum names match regardless of case: "changed" gives AcdStatus.Changed.
			Assert.Equal( AcdStatus.Changed, ValueCoercion.Coerce( "changed", typeof( AcdStatus ) ) );
			// Empty text gives null for a nullable target, null for a non-nullable int gives its
			// default 0, and text that is not a boolean throws FormatException.
			Assert.Null( ValueCoercion.Coerce( "", typeof( bool? ) ) );
			Assert.Equal( 0, ValueCoercion.Coerce( null, typeof( int ) ) );
			Assert.Throws<FormatException>( () => ValueCoercion.Coerce( "maybe", typeof( bool ) ) );
		}

		[Fact]
		public void DecryptsTheCompanyIniWithTheKey() {
			var path = Path.Combine( m_folder, "Company.eini" );
			var text = "[COMPANY]\r\nCompanyName=Acme\r\n";
			using ( var aes = Aes.Create() ) {
				// The key is the SHA-256 of the UTF-8 passphrase, 32 bytes, so the cipher is
				// AES-256.
				aes.Key = SHA256.HashData( Encoding.UTF8.GetBytes( "test key" ) );
				aes.GenerateIV();
				var cipher = aes.EncryptCbc( Encoding.UTF8.GetBytes( text ), aes.IV, PaddingMode.PKCS7 );
				// File layout: the random 16-byte IV first, then the CBC ciphertext with PKCS7
				// padding, so DecryptFile must take the IV from the front of the file.
				File.WriteAllBytes( path, Concat( aes.IV, cipher ) );
			}
			Assert.Equal( text, AESCrypto.DecryptFile( path, "test key", null ) );
			// A wrong passphrase may fail with any CryptographicException subtype, and an empty
			// passphrase must throw ArgumentException.
			Assert.ThrowsAny<CryptographicException>( () => AESCrypto.DecryptFile( path, "other key", null ) );
			Assert.Throws<ArgumentException>( () => AESCrypto.DecryptFile( path, "", null ) );
		}

		/// <summary>
		/// Returns a new array holding a followed by b.
		/// </summary>
		static byte[] Concat( byte[] a, byte[] b ) {
			var all = new byte[ a.Length + b.Length ];
			a.CopyTo( all, 0 );
			b.CopyTo( all, a.Length );
			return all;
		}

		[Fact]
		public void WritesReadsAndRemovesIniValues() {
			var path = Path.Combine( m_folder, "sub", "config.ini" );
			var ini = new AcaSupport.Ini( path );
			ini.WriteValue( "CONFIG", "TaskFile", "a.txt" );
			// Section names may be given with or without brackets and in any case: all three
			// CONFIG writes land in one [CONFIG] section, and the missing "sub" folder is created
			// for the file.
			ini.WriteValue( "[BRATALIN]", "CompanyIniFile", "c.ini" );
			ini.WriteValue( "config", "taskfile", "b.txt" );
			ini.WriteValue( "CONFIG", "Form", "ACA1095C" );
			// The second TaskFile write replaces the earlier line in place and takes the new key's
			// spelling, so taskfile=b.txt still comes before Form.
			Assert.Equal( new[] { "[CONFIG]", "taskfile=b.txt", "Form=ACA1095C", "[BRATALIN]", "CompanyIniFile=c.ini" }, File.ReadAllLines( path ) );
			Assert.Equal( "c.ini", ini.GetValue( path, "bratalin", "COMPANYINIFILE", null ) );
			Assert.Null( ini.GetValue( path, "CONFIG", "Missing", null ) );
			// A file that does not exist gives the supplied default rather than an error.
			Assert.Equal( "x", ini.GetValue( Path.Combine( m_folder, "none.ini" ), "CONFIG", "Form", "x" ) );
			// Removal also matches the key case-insensitively, and it leaves the rest of the
			// section in place.
			ini.RemoveSetting( path, "CONFIG", "TaskFile" );
			Assert.Null( ini.GetValue( path, "CONFIG", "TaskFile", null ) );
			Assert.Equal( "ACA1095C", ini.GetValue( path, "CONFIG", "Form", null ) );
		}

		[Fact]
		public void BacksUpWhatACopyReplaces() {
			var src = Path.Combine( m_folder, "aca.dat" );
			File.WriteAllText( src, "one" );
			// The first copy needs no backup because the destination does not exist yet.
			FileBackup.CopyFile( src, src + ".bak" );
			File.WriteAllText( src, "two" );
			// With overwrite false, the existing destination is kept as a .old file before the new
			// copy is written, so .bak holds "two" and .bak.old holds "one".
			FileBackup.CopyFile( src, src + ".bak", false );
			Assert.Equal( "two", File.ReadAllText( src + ".bak" ) );
			Assert.Equal( "one", File.ReadAllText( src + ".bak.old" ) );
			// A destination ending in a separator is a folder: the file is copied into it under
			// its own name, and the folder is created.
			var folder = Path.Combine( m_folder, "drafts" ) + Path.DirectorySeparatorChar;
			FileBackup.CopyFile( src, folder, overwrite: true );
			// With overwrite true, the second copy simply replaces the first and no .old file
			// appears.
			FileBackup.CopyFile( src, folder, overwrite: true );
			Assert.Equal( "two", File.ReadAllText( Path.Combine( folder, "aca.dat" ) ) );
			Assert.False( File.Exists( Path.Combine( folder, "aca.dat.old" ) ) );
			// A missing source throws FileNotFoundException and leaves the existing destination
			// untouched.
			Assert.Throws<FileNotFoundException>( () => FileBackup.CopyFile( Path.Combine( m_folder, "none" ), src + ".bak" ) );
			Assert.Equal( "two", File.ReadAllText( src + ".bak" ) );
		}
	}
}
