using System;
using System.IO;
using System.Threading;
using Xunit;

namespace AcaPreparer.Tests.CoreTests {
	/// <summary>Promotions fetched from the stand-in service, parsed, and dismissed in settings.ini.</summary>
	[Collection( "Settings" )]
	public class PromoTests {
		readonly CoreFixture m_fixture;

		public PromoTests( CoreFixture fixture ) {
			m_fixture = fixture;
		}

		static void reloadSettingsIni() {
			BratalinSettings.SettingsIni.Load( BratalinSettings.Paths.SettingsIniFilePath );
		}

		[Fact]
		public void PromotionsAreFetchedForTheFilerAndParsed() {
			File.WriteAllText( m_fixture.PromoDataPath, "enrolled|" + CoreFixture.PreparerEin + "\n"
				+ "promo|ACA1095C|SPRING|Spring offer|http://127.0.0.1/spring.bmp|https://offers.example/spring\n" );
			m_fixture.WriteSettingsIni();
			PromoManager.PromoData = new PromoData();
			PromoManager.Restart();
			for ( int i = 0; i < 100 && PromoManager.PromoData.Promos == null; i++ )
				Thread.Sleep( 100 );
			PromoManager.Stop();

			// The service enrolls the preparer the company ini names, not the taxpayer.
			Assert.True( PromoManager.PromoData.IsPEnrolled );
			Assert.False( PromoManager.PromoData.IsTEnrolled );
			// The promotion's image is on no allowed host, so the promotion is left out and there is nothing to show.
			Assert.Empty( PromoManager.PromoData.Promos );
			Assert.False( PromoManager.GetShowPromoDialog() );
		}

		[Fact]
		public void ADismissalHoldsForThirtyDays() {
			try {
				PromoManager.SetIsDismissed();
				reloadSettingsIni();
				Assert.True( PromoManager.GetIsDismissed() );
				Assert.False( PromoManager.GetShowPromoDialog() );

				new Ini.IniFile( BratalinSettings.Paths.SettingsIniFilePath ).IniWriteValue( "ViewerSettings", "PromosDismissedDate", DateTime.Now.AddDays( -31 ).ToString( "MM/dd/yy" ) );
				reloadSettingsIni();
				Assert.False( PromoManager.GetIsDismissed() );
				Assert.Contains( "PromosDismissed=N", File.ReadAllLines( BratalinSettings.Paths.SettingsIniFilePath ) );
			} finally {
				m_fixture.WriteSettingsIni();
			}
		}

		[Fact]
		public void DisabledPromotionsAreNotShown() {
			try {
				m_fixture.WriteSettingsIni( "DisablePromos=Y" );
				Assert.True( PromoManager.GetArePromosDisabled() );
				Assert.False( PromoManager.GetShowPromoDialog() );
			} finally {
				m_fixture.WriteSettingsIni();
			}
		}
	}
}
