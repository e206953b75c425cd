using System.IO;
using Xunit;

namespace AcaPreparer.Tests.CoreTests {
	/// <summary>The MD5 sent with an audit file to the support service.</summary>
	public class HashTests {
		[Fact]
		public void AnAuditFileIsHashedAsUpperCaseHexOfItsText() {
			var path = Path.Combine( Path.GetTempPath(), "AcaHashTests." + System.Guid.NewGuid().ToString( "N" ) + ".aaf" );
			try {
				File.WriteAllText( path, "abc" );
				Assert.Equal( "900150983CD24FB0D6963F7D28E17F72", Hash.CreateMD5( new System.Uri( path ) ) );
			} finally {
				File.Delete( path );
			}
			// Text outside ASCII is hashed as '?'.
			Assert.Equal( Hash.CreateMD5( "caf?" ), Hash.CreateMD5( "café" ) );
		}
	}
}
