using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace AcaSupport.Crypto {
	/// <summary>
	/// Reads files encrypted with AES (the company .eini): AES-256 in CBC mode with PKCS7 padding,
	/// the key being the SHA-256 hash of the key text (the program's /key) in UTF-8, the 16-byte IV
	/// the first bytes of the file unless given, the plain text UTF-8.
	/// </summary>
	public static class AESCrypto {
		public static string DecryptFile( string path, string key, byte[] iv ) {
			if ( string.IsNullOrEmpty( key ) )
				throw new ArgumentException( "No key to decrypt \"" + path + "\" with.", nameof( key ) );
			var data = File.ReadAllBytes( path );
			int offset = 0;
			if ( iv == null ) {
				if ( data.Length < 16 )
					throw new CryptographicException( "\"" + path + "\" is too short to be an encrypted file." );
				iv = new byte[ 16 ];
				Array.Copy( data, iv, 16 );
				offset = 16;
			}
			using ( var aes = Aes.Create() ) {
				aes.Key = SHA256.HashData( Encoding.UTF8.GetBytes( key ) );
				var plain = aes.DecryptCbc( new ReadOnlySpan<byte>( data, offset, data.Length - offset ), iv, PaddingMode.PKCS7 );
				return Encoding.UTF8.GetString( plain ).TrimStart( '\uFEFF' );
			}
		}
	}
}
