/*
 * Fetches promotion data in the background and decides whether a promo dialog should be shown. The
 * static constructor reads taxpayer and preparer details from the company INI once. Start then
 * runs a task that POSTs a Base64-encoded key=value request built from those details, decodes the
 * Base64 reply, parses an enrollment header and pipe-separated promo lines, and downloads each
 * promo image to a temp file. It retries every five seconds until one round succeeds or Stop
 * clears the running flag. Results go to PromoData, and dismissal and disable state live in the
 * settings INI.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

using AcaSupport;
using Bratalin.Environment;

using Ini;
using AcaPreparer.Properties;


namespace AcaPreparer
{
	/// <summary>
	/// Singleton class.
	/// </summary>
	public static class PromoManager
	{
		#region Public Data Members
		/// <summary>
		/// Replaced by a new object at the start of every response parse, so a caller holding an
		/// earlier reference keeps the old data. It starts as an empty list, so Promos.Count can be
		/// read before any download.
		/// </summary>
		public static PromoData PromoData { get; set; }
		#endregion

		#region Private Data Members
		/// <summary>
		/// Shared between callers and the background task. Start sets it, Stop clears it, and the
		/// task clears it when it exits early; the retry loop and downloadPromos poll it to stop.
		/// </summary>
		private static bool m_isRunning = false;
		/// <summary>
		/// Set only when a whole download-and-parse round succeeds. It ends the retry loop and lets
		/// GetShowPromoDialog treat an empty promo list as final.
		/// </summary>
		private static bool m_isDownloadComplete = false;
		/// <summary>
		/// Stays false if reading the INI throws, and in that case runThread returns at once
		/// without contacting the server.
		/// </summary>
		private static bool m_isEnrollmentDataLoaded = false;
		/// <summary>
		/// Kept so Restart can wait for the running task to finish before starting a new one.
		/// </summary>
		private static Task m_task = null;
		private static PromoManagerEnrollmentData m_enrollmentData = new PromoManagerEnrollmentData();
		#endregion

		#region Constructor
		static PromoManager()
		{
			// Gives Promos a non-null empty list before any download, so GetShowPromoDialog can
			// read the count safely.
			PromoData = new PromoData() { Promos = new List<PromoQuartet>() };

			try
			{
				// loadEnrollmentData already catches and logs its own exceptions. This outer catch
				// also stops a failure from escaping the static constructor, which would make
				// every later use of the class throw.
				loadEnrollmentData();
			}
			catch { }
		}
		#endregion

		#region Private Methods

		private static void loadEnrollmentData()
		{
			try
			{
				Logger.Log("[PromoManager::loadEnrollmentData] Loading enrollment data from COMPANY.INI file...");

				Logger.Log("[PromoManager::loadEnrollmentData] Loading COMPANY values...");
				// Taxpayer fields come from the company INI in the working data folder, except the
				// EIN, which is read from the config INI.
				var ini = new CompanyIni(FileSystemManager.GetPath(FileSystemManager.BratalinDataFolder.Working, BratalinSettings.FileNames.CompanyEiniFileName));
				m_enrollmentData.TaxpayerEin = BratalinSettings.ConfigIni.Ein;
				m_enrollmentData.TaxpayerAddress1 = ini.AddressLine1;
				m_enrollmentData.TaxpayerAddress2 = ini.AddressLine2;
				m_enrollmentData.TaxpayerCity = ini.City;
				m_enrollmentData.TaxpayerState = ini.State;
				m_enrollmentData.TaxpayerZip = ini.Zip;
				m_enrollmentData.TaxpayerCompanyName = ini.CompanyName;
				m_enrollmentData.TaxpayerEmail = ini.ContactEmail;
				m_enrollmentData.TaxpayerContactName = ini.ContactName;
				m_enrollmentData.TaxpayerPhone = ini.ContactPhone;

				m_enrollmentData.PreparerEin = ini.PreparerEin;
				// An empty preparer EIN means no separate preparer block. Every preparer field is
				// then copied from the taxpayer, so the request always carries a preparer EIN
				// whenever a taxpayer EIN exists.
				if (string.IsNullOrEmpty(m_enrollmentData.PreparerEin))
				{
					Logger.Log("[PromoManager::loadEnrollmentData] Preparer values not found.  Using taxpayer info for preparer...");

					m_enrollmentData.PreparerEin = m_enrollmentData.TaxpayerEin;
					m_enrollmentData.PreparerAddress1 = m_enrollmentData.TaxpayerAddress1;
					m_enrollmentData.PreparerAddress2 = m_enrollmentData.TaxpayerAddress2;
					m_enrollmentData.PreparerCity = m_enrollmentData.TaxpayerCity;
					m_enrollmentData.PreparerState = m_enrollmentData.TaxpayerState;
					m_enrollmentData.PreparerZip = m_enrollmentData.TaxpayerZip;
					m_enrollmentData.PreparerCompanyName = m_enrollmentData.TaxpayerCompanyName;
					m_enrollmentData.PreparerContactName = m_enrollmentData.TaxpayerContactName;
					m_enrollmentData.PreparerEmail = m_enrollmentData.TaxpayerEmail;
					m_enrollmentData.PreparerPhone = m_enrollmentData.TaxpayerPhone;
				}
				else
				{
					Logger.Log("[PromoManager::loadEnrollmentData] Preparer values found.");

					m_enrollmentData.PreparerAddress1 = ini.PreparerAddress1;
					m_enrollmentData.PreparerAddress2 = ini.PreparerAddress2;
					m_enrollmentData.PreparerCity = ini.PreparerCity;
					m_enrollmentData.PreparerState = ini.PreparerState;
					m_enrollmentData.PreparerZip = ini.PreparerZip;
					m_enrollmentData.PreparerCompanyName = ini.PreparerCompanyName;
					m_enrollmentData.PreparerContactName = ini.PreparerContactName;
					m_enrollmentData.PreparerEmail = ini.PreparerEmail;
					m_enrollmentData.PreparerPhone = ini.PreparerPhone;
				}

				m_enrollmentData.VendorCode = BratalinSettings.CommandLine.VendorCode;
				m_enrollmentData.IsThirdParty = !string.IsNullOrEmpty(m_enrollmentData.PreparerEin);

				m_enrollmentData.CustomerNumber = ini.CustomerNumber;

				Logger.Log("[PromoManager::loadEnrollmentData]   PreparerEin = {0}", m_enrollmentData.PreparerEin);
				Logger.Log("[PromoManager::loadEnrollmentData]   PreparerAddress1 = {0}", m_enrollmentData.PreparerAddress1);
				Logger.Log("[PromoManager::loadEnrollmentData]   PreparerAddress2 = {0}", m_enrollmentData.PreparerAddress2);
				Logger.Log("[PromoManager::loadEnrollmentData]   PreparerCity = {0}", m_enrollmentData.PreparerCity);
				Logger.Log("[PromoManager::loadEnrollmentData]   PreparerState = {0}", m_enrollmentData.PreparerState);
				Logger.Log("[PromoManager::loadEnrollmentData]   PreparerZip = {0}", m_enrollmentData.PreparerZip);
				Logger.Log("[PromoManager::loadEnrollmentData]   PreparerCompanyName = {0}", m_enrollmentData.PreparerCompanyName);
				Logger.Log("[PromoManager::loadEnrollmentData]   PreparerContactName = {0}", m_enrollmentData.PreparerContactName);
				Logger.Log("[PromoManager::loadEnrollmentData]   PreparerEmail = {0}", m_enrollmentData.PreparerEmail);
				Logger.Log("[PromoManager::loadEnrollmentData]   PreparerPhone = {0}", m_enrollmentData.PreparerPhone);
				Logger.Log("[PromoManager::loadEnrollmentData]   TaxpayerEin = {0}", m_enrollmentData.TaxpayerEin);
				Logger.Log("[PromoManager::loadEnrollmentData]   TaxpayerAddress1 = {0}", m_enrollmentData.TaxpayerAddress1);
				Logger.Log("[PromoManager::loadEnrollmentData]   TaxpayerAddress2 = {0}", m_enrollmentData.TaxpayerAddress2);
				Logger.Log("[PromoManager::loadEnrollmentData]   TaxpayerCity = {0}", m_enrollmentData.TaxpayerCity);
				Logger.Log("[PromoManager::loadEnrollmentData]   TaxpayerState = {0}", m_enrollmentData.TaxpayerState);
				Logger.Log("[PromoManager::loadEnrollmentData]   TaxpayerZip = {0}", m_enrollmentData.TaxpayerZip);
				Logger.Log("[PromoManager::loadEnrollmentData]   TaxpayerCompanyName = {0}", m_enrollmentData.TaxpayerCompanyName);
				Logger.Log("[PromoManager::loadEnrollmentData]   TaxpayerContactName = {0}", m_enrollmentData.TaxpayerContactName);
				Logger.Log("[PromoManager::loadEnrollmentData]   TaxpayerEmail = {0}", m_enrollmentData.TaxpayerEmail);
				Logger.Log("[PromoManager::loadEnrollmentData]   TaxpayerPhone = {0}", m_enrollmentData.TaxpayerPhone);

				// Reached only if every read above succeeded. Any exception skips this line and
				// leaves the flag false.
				m_isEnrollmentDataLoaded = true;
			}
			catch (Exception e)
			{
				Logger.Error("[PromoManager::loadEnrollmentData]   Error loading enrollment data: ", e);
			}
		}

		/// <summary>
		/// Run the background thread, contacting the Stats system
		/// to get current promotions.
		/// </summary>
		public static void Start()
		{
			// A second Start while the task is running is ignored, so only one task polls at a
			// time.
			if (m_isRunning)
			{
				return;
			}

			Logger.Log("[PromoManager::Start] Starting background thread.");
			m_isRunning = true;
			// The task is created and then started separately, so m_task is assigned before the
			// work begins and Restart can always wait on it.
			m_task = new Task(() => runThread());
			m_task.Start();
		}

		/// <summary>
		/// External requestor has determined that the thread should stop running.
		/// </summary>
		public static void Stop()
		{
			Logger.Log("[PromoManager::Stop] Stopping background thread.");
			// Only clears the flag and does not wait. A request already in flight runs to the end,
			// and downloadPromos then discards its result.
			m_isRunning = false;
		}

		/// <summary>
		/// External requestor has determined that the thread should restart running.
		/// </summary>
		public static void Restart()
		{
			if (m_isRunning)
			{
				Logger.Log("[PromoManager::Restart] Background thread is already running...");
				Stop();
				// Polls every 100 ms until the old task has left its loop. Without this wait,
				// Start could see m_isRunning still false-but-finishing and two tasks could
				// overlap.
				while (m_task != null && !m_task.IsCompleted)
				{
					System.Threading.Thread.Sleep(100);
				}
			}

			Logger.Log("[PromoManager::Restart] Background thread is stopped.");

			// Clear the download-complete flag to get us the data we need again.
			m_isDownloadComplete = false;

			Logger.Log("[PromoManager::Restart] Restarting background thread.");
			// Without the reset above, the new task's loop condition would already be false after
			// an earlier success, and it would exit without downloading again.
			Start();
		}

		/// <summary>
		/// Self-pinging thread that contacts the Stats system every 5 seconds.
		/// </summary>
		private static void runThread()
		{
			// Resetting m_isRunning here lets a later Start or Restart launch a new task once
			// promos are re-enabled or a dismissal lapses.
			if (GetArePromosDisabled() ||
				GetIsDismissed() ||
				!m_isEnrollmentDataLoaded)
			{
				m_isRunning = false;
				return;
			}

			while (!m_isDownloadComplete && m_isRunning)
			{
				// Each pass is one full request, parse and image-download round. A failure of any
				// kind waits five seconds and tries again until Stop is called.
				m_isDownloadComplete = downloadPromos();
				if (!m_isDownloadComplete && m_isRunning)
				{
					System.Threading.Thread.Sleep(5000);
				}
			}

			Logger.Log("[PromoManager::BackgroundThread] Background thread stopped.");
		}

		/// <summary>
		/// Downloads the Promo data.
		/// </summary>
		private static bool downloadPromos()
		{
			try
			{
				Logger.Log("[PromoManager::downloadPromos] Creating send data....");
				string data = createSendData();

				// getEfileStatUrl guarantees a trailing slash for a configured URL, so the page
				// name from resources is simply appended.
				string url = getEfileStatUrl() + Resources.GetEfileStatsPage;

				Logger.Log("[PromoManager::downloadPromos] Calling GetStats...");
				string downloadData = "";
				// A response that is not valid Base64 throws while decoding inside getStats. That
				// exception reaches the catch below and counts as a failed attempt.
				bool valid = getStats(url, data, out downloadData);

				// Checked after the network call so a Stop issued during the request discards the
				// reply. In that case PromoData is not replaced.
				if (!m_isRunning)
				{
					Logger.Log("[PromoManager::downloadPromos] Cancelled.");
					return false;
				}

				if (valid)
				{
					valid = processResponse(downloadData);
					if (valid)
					{
						Logger.Log("[PromoManager::downloadPromos] Download completed.");
						return true;
					}
					else
					{
						Logger.Log("[PromoManager::downloadPromos] Download happened, but data was bad.");
						return false;
					}
				}
				else
				{
					Logger.Log("[PromoManager::downloadPromos] Download failed (1).");
					return false;
				}
			}
			catch
			{
				Logger.Log("[PromoManager::downloadPromos] Download failed (2).");
				return false;
			}
		}

		/// <summary>
		/// Creates the outgoing string to request data from the endpoint.
		/// </summary>
		/// <returns></returns>
		private static string createSendData()
		{
			// Additional data - if available
			string additionalData = "";
			// The customer number is sent only for these three vendor codes; every other vendor
			// sends an empty additionaldata value.
			if (m_enrollmentData.VendorCode == "ABR036" ||
				m_enrollmentData.VendorCode == "PTW008" ||
				m_enrollmentData.VendorCode == "SIP037")
			{
				additionalData = m_enrollmentData.CustomerNumber;
			}

			// Request string
			string s = "tein=" + m_enrollmentData.TaxpayerEin +
					   "\npein=" + m_enrollmentData.PreparerEin +
					   "\nvendor=" + m_enrollmentData.VendorCode +
					   "\nformname=" + BratalinSettings.FormSeries.SignalFormName +
					   "\nosversion=" + OperatingSystemVersion.OsVersionNumber.ToString(3) +
					   "\ndotnetversion=" + DotNetVersion.ShortDisplayVersion +
					   "\nadditionaldata=" + additionalData;
			// The result is newline-separated key=value lines, for example tein=, pein=, vendor=,
			// formname=, osversion=, dotnetversion=, additionaldata= and debugmode=, all
			// Base64-encoded together as one string.
			s += "\n";
			s += "debugmode=DEBUG_MODE_KEY_PLACEHOLDER";

			Logger.Log("[PromoManager::createSendData] Unencrypted request string = {0}.", s);

			return encodeBase64(s);
		}

		/// <summary>
		/// Calls the endpoint, passing through the request string, returning the received
		/// data in the out parameter.
		/// </summary>
		/// <param name="url"></param>
		/// <param name="sendData"></param>
		/// <param name="data"></param>
		/// <returns></returns>
		private static bool getStats(string url, string sendData, out string data)
		{
			// The out value starts empty, so callers see an empty string on every false return.
			data = "";

			Logger.Log("[PromoManager::getStats] POSTing to {0}...", url);
			Logger.Log("[PromoManager::getStats]   PostData: {0}", sendData);


			string responseData = "";
			try
			{
				using (WebClient wc = new WebClient())
				{
					// The body is sent as the raw Base64 string, not as form fields, even though
					// the content type names form encoding.
					wc.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
					responseData = wc.UploadString(url, sendData);
				}
			}
			catch (Exception e)
			{
				Logger.Error("[PromoManager::getStats] Failed to connect", e);
				return false;
			}

			Logger.Log("[PromoManager::getStats] Response: {0}", responseData);

			// An empty body counts as a failure, so the loop retries rather than parsing nothing.
			if (string.IsNullOrEmpty(responseData))
			{
				return false;
			}

			string downloadData = decodeBase64(responseData);
			Logger.Log("[PromoManager::getStats] Decoded response: {0}", downloadData);
			data = downloadData;

			return true;
		}

		/// <summary>
		/// Takes the decoded text string that was returned, and
		/// sets the PromoData items.
		/// </summary>
		/// <param name="downloadData"></param>
		private static bool processResponse(string downloadData)
		{
			// The old PromoData is replaced before parsing. A bad header therefore leaves both
			// flags false and an empty promo list, and the method returns false.
			PromoData = new PromoData() { IsPEnrolled = false, IsTEnrolled = false, Promos = new List<PromoQuartet>() };

			// Splitting on newline alone means a trailing newline yields a final empty line. That
			// line has one field and is skipped as too short.
			string[] lines = downloadData.Split("\n".ToCharArray());
			for (int i = 0; i < lines.Length; ++i)
			{
				string line = lines[i];
				if (i == 0)
				{
					// Parse initial "header" line with enrollment flags.
					string[] flags = line.Split(",".ToCharArray());

					// There should be 2 items, otherwise there's a problem...
					if (flags.Length < 2)
					{
						Logger.Log("[PromoManager::parseDownloadData] Initial field count too small.  Exiting prematurely.");
						return false;
					}

					Logger.Log("[PromoManager::parseDownloadData] IsPreparerEnrolled = {0}", flags[0]);
					Logger.Log("[PromoManager::parseDownloadData] IsTaxpayerEnrolled = {0}", flags[1]);

					// The comparison ignores case, so "true" and "TRUE" both set the flag; any
					// other text, such as "yes", gives false.
					PromoData.IsPEnrolled = flags[0].ToUpper() == "TRUE";
					PromoData.IsTEnrolled = flags[1].ToUpper() == "TRUE";
				}
				else
				{
					// Parse Promo/Advert list.
					string[] fields = line.Split("|".ToCharArray());

					// There should be 4 items, otherwise there's a problem...
					if (fields.Length < 4)
					{
						// A short line is skipped without failing the whole response. Fields past
						// the fourth are ignored.
						Logger.Log("[PromoManager::parseDownloadData] Promo field count too small.  Skipping promo...");
						continue;
					}

					Logger.Log("[PromoManager::parseDownloadData] Promo[{0}].PromoCode = {1}", i - 1, fields[0]);
					Logger.Log("[PromoManager::parseDownloadData] Promo[{0}].PromoDesc = {1}", i - 1, fields[1]);
					Logger.Log("[PromoManager::parseDownloadData] Promo[{0}].PromoImageUrl = {1}", i - 1, fields[2]);
					Logger.Log("[PromoManager::parseDownloadData] Promo[{0}].PromoTarget = {1}", i - 1, fields[3]);

					Logger.Log("[PromoManager::parseDownloadData] Downloading promo image...");
					string imagePath = "";
					// Images are downloaded one by one on the background thread, so parsing takes
					// as long as all the downloads together.
					bool imageDownloaded = downloadImage(fields[2], out imagePath);
					// A promo whose image fails the URL check or fails to download is dropped from
					// the list.
					if (imageDownloaded)
					{
						Logger.Log("[PromoManager::parseDownloadData] Image file downloaded, adding to list of promos...");
						PromoData.Promos.Add(new PromoQuartet()
						{
							PromoCode = fields[0],
							PromoDescription = fields[1],
							PromoImageUrl = fields[2],
							PromoTarget = fields[3],
							PromoImagePath = imagePath
						});
					}
				}
			}

			// True even if no promo survived. GetShowPromoDialog then sees a finished download
			// with zero promos and returns false.
			return true;
		}

		/// <summary>
		/// Validates that a URL is safe to download from. Allows HTTPS connections to Bratalin domains
		/// and HTTP connections to specific internal IP addresses.
		/// </summary>
		/// <param name="urlPath">The URL to validate</param>
		/// <returns>True if the URL is safe to download from, false otherwise</returns>
		private static bool IsUrlSafe(string urlPath)
		{
			if (string.IsNullOrEmpty(urlPath))
			{
				Logger.Log("[PromoManager::IsUrlSafe] URL is null or empty.");
				return false;
			}

			Uri uri;
			// Requiring an absolute URI rejects relative paths before any scheme or host is looked
			// at.
			if (!Uri.TryCreate(urlPath, UriKind.Absolute, out uri))
			{
				Logger.Log("[PromoManager::IsUrlSafe] URL is malformed: {0}", urlPath);
				return false;
			}

			// Allow HTTPS connections to the allowlisted hosts
			if (uri.Scheme == Uri.UriSchemeHttps)
			{
				// The host is lowercased so the allowlist match ignores letter case.
				string host = uri.Host.ToLowerInvariant();

				if (host == "s3.amazonaws.com")
				{
					Logger.Log("[PromoManager::IsUrlSafe] URL is safe (s3.amazonaws.com): {0}", urlPath);
					return true;
				}

				// Matching the whole name or a ".bratalin.com" suffix keeps hosts such as
				// "xbratalin.com" out. Only the end of the name is compared, so
				// "bratalin.com.other.net" also fails.
				if (host == "bratalin.com" || host.EndsWith(".bratalin.com"))
				{
					Logger.Log("[PromoManager::IsUrlSafe] URL is safe (bratalin.com domain): {0}", urlPath);
					return true;
				}

				Logger.Log("[PromoManager::IsUrlSafe] HTTPS URL not in allowlist: {0}", urlPath);
				return false;
			}

			// Allow HTTP connections to internal IP addresses
			if (uri.Scheme == Uri.UriSchemeHttp)
			{
				IPAddress ipAddress;
				// Under plain HTTP only a numeric IP literal is accepted; a host name is rejected
				// even if it would resolve to an allowed address.
				if (!IPAddress.TryParse(uri.Host, out ipAddress))
				{
					Logger.Log("[PromoManager::IsUrlSafe] HTTP URL host is not an IP address: {0}", urlPath);
					return false;
				}

				// Only IPv4 addresses in the 10.1.32.0/23 range are allowed
				byte[] addressBytes = ipAddress.GetAddressBytes();
				// A four-byte check means IPv6 addresses, which have 16 bytes, always fall through
				// to rejection.
				if (addressBytes.Length == 4 && addressBytes[0] == 10 && addressBytes[1] == 1)
				{
					if (addressBytes[2] == 32 || addressBytes[2] == 33)
					{
						Logger.Log("[PromoManager::IsUrlSafe] URL is safe (internal IP in 10.1.32.0/23 range): {0}", urlPath);
						return true;
					}
				}

				Logger.Log("[PromoManager::IsUrlSafe] HTTP URL IP address not in allowlist: {0}", urlPath);
				return false;
			}   // if scheme=Http

			// Disallow all other URL schemes
			Logger.Log("[PromoManager::IsUrlSafe] URL scheme is not HTTP or HTTPS: {0}", urlPath);
			// Any other scheme, such as file or ftp, is rejected.
			return false;
		}   // func IsUrlSafe()

		/// <summary>
		/// Downloads the image to a temporary file (*.PROMO.bmp).
		/// The file has a random name.
		/// It's always BMP (original format).
		/// </summary>
		/// <param name="urlPath"></param>
		/// <param name="localPath"></param>
		/// <returns></returns>
		private static bool downloadImage(string urlPath, out string localPath)
		{
			// Empty on the early returns. After the path is built it holds that path even when
			// false is returned, so callers must check the return value first.
			localPath = "";

			Logger.Log("[PromoManager::downloadImage] Downloading promo image...");

			// Check if the incoming URL is validly entered.
			if (String.IsNullOrEmpty(urlPath))
			{
				Logger.Log("[PromoManager::downloadImage] ImageUrl is empty, skipping promo image.");
				return false;
			}

			// SECURITY: Validate the URL path before any further processing
			if (!IsUrlSafe(urlPath))
			{
				Logger.Log("[PromoManager::downloadImage] URL failed security validation, skipping promo image: {0}", urlPath);
				return false;
			}

			// Randomize a temp file name.
			localPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + ".promo.bmp");
			Logger.Log("[PromoManager::downloadImage] Local path will be \"{0}\".", localPath);

			Logger.Log("[PromoManager::downloadImage] Downloading image from \"{0}\"...", urlPath);
			var webClient = new WebClient();
			try
			{
				webClient.DownloadFile(urlPath, localPath);
			}
			catch (Exception e)
			{
				Logger.Error("[PromoManager::downloadImage] Downloading promo image failed.", e);
				return false;
			}

			// Check for the image file.
			// If the image file isn't there, we'll skip promo.
			if (!File.Exists(localPath))
			{
				Logger.Log("[PromoManager::downloadImage] Downloading image success, but promo image not found.");
				return false;
			}

			Logger.Log("[PromoManager::downloadImage] Download complete.");
			return true;
		}

		#region Helpers That Determine Whether Dialog Should be Displayed
		public static void ClearIsDismissed()
		{
			Logger.Log("[PromoManager::ClearIsDismissed] Clearing dismissal...");
			setIsDismissed(false);
		}

		public static bool GetIsDismissed()
		{
			Logger.Log("[PromoManager::GetIsDismissed] Retrieving dismissal flag from CONFIG.ini...");
			// Not dismissed at all is the fast path and reads no date.
			if (!BratalinSettings.SettingsIni.PromosDismissed)
			{
				Logger.Log("[PromoManager::GetIsDismissed] Not dismissed.");
				return false;
			}

			Logger.Log("[PromoManager::GetIsDismissed] Dismissed set to TRUE; checking dismissal date...");
			// A dismissal with no stored date is treated as not dismissed. The stored Y flag is
			// left as it is.
			if (!BratalinSettings.SettingsIni.PromosDismissedDate.HasValue)
			{
				Logger.Log("[PromoManager::GetIsDismissed] Dismissal data not set; returning not dismissed.");
				return false;
			}

			// The dismissal lasts 30 days from the stored date. For example, a date stored 10 days
			// ago is still active, and one stored 31 days ago has lapsed.
			DateTime date = BratalinSettings.SettingsIni.PromosDismissedDate.Value.AddDays(30);
			if (DateTime.Now < date)
			{
				Logger.Log("[PromoManager::GetIsDismissed] Dismissal is still active.");
				return true;
			}

			// At this point, the dismissal should no longer be active.
			Logger.Log("[PromoManager::GetIsDismissed] Dismissal is no longer active; clearing dismissal...");
			// A lapsed dismissal is cleared in the INI here, so this getter can write the settings
			// file as a side effect.
			ClearIsDismissed();
			return false;
		}

		public static void SetIsDismissed()
		{
			Logger.Log("[PromoManager::SetIsDismissed] Setting dismissal...");
			setIsDismissed(true);
		}

		private static void setIsDismissed(bool isDismissed)
		{
			var iniFile = new IniFile(BratalinSettings.Paths.SettingsIniFilePath);
			// Both values go to the ViewerSettings section: Y or N for the flag, and the current
			// date as MM/dd/yy when dismissing. Clearing writes an empty date.
			iniFile.IniWriteValue("ViewerSettings", "PromosDismissed", isDismissed ? "Y" : "N");
			if (isDismissed)
			{
				iniFile.IniWriteValue("ViewerSettings", "PromosDismissedDate", DateTime.Now.ToString("MM/dd/yy"));
			}
			else
			{
				iniFile.IniWriteValue("ViewerSettings", "PromosDismissedDate", "");
			}
		}

		public static bool GetShowPromoDialog()
		{
			Logger.Log("[PromoManager] Checking whether to show Promo dialog");

			if (GetArePromosDisabled())
			{
				Logger.Log("[PromoManager] Promos are disabled, so do not show Promo dialog");
				return false;
			}

			if (GetIsDismissed())
			{
				Logger.Log("[PromoManager] Promos are dismissed, so do not show Promo dialog");
				return false;
			}

			// Before the first successful download this check is skipped, so the method returns
			// true while promos are still pending.
			if (m_isDownloadComplete && PromoData.Promos.Count <= 0)
			{
				Logger.Log("[PromoManager] No promos available, so Promo data invalid");
				return false;
			}

			Logger.Log("[PromoManager] All conditions satisfied to show Promo dialog");
			return true;
		}

		public static bool GetArePromosDisabled()
		{
			return BratalinSettings.SettingsIni.DisablePromos;
		}

		#endregion

		/// <summary>
		/// Gets the EFile Stats page.
		/// </summary>
		/// <returns></returns>
		private static string getEfileStatUrl()
		{
			string url = BratalinSettings.SettingsIni.EfileStatService;
			if (String.IsNullOrEmpty(url))
			{
				url = Resources.DefaultEfileStatsServiceUrl;
			}
			else
			{
				if (!url.StartsWith("http"))
				{
					url = "https://" + url;
				}
				if (!url.EndsWith("/"))
				{
					url += "/";
				}
			}
			return url;
		}

		private static bool getIsTestMode()
		{
			return BratalinSettings.SettingsIni.IsTestMode;
		}

		#endregion

		#region Encoding/Decoding Methods

		private static string decodeBase64(string value)
		{
			// Uses the same Encoding.Default as encodeBase64, so the request and reply bytes both
			// follow the machine's default text encoding.
			return Encoding.Default.GetString(Convert.FromBase64String(value));
		}

		private static string encodeBase64(string value)
		{
			return Convert.ToBase64String(Encoding.Default.GetBytes(value));
		}

		#endregion

	}
}
