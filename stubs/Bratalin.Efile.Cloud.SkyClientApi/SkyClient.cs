// Stand-in for the maker's e-file cloud client (Bratalin.Efile.Cloud.SkyClientApi), which can't be had.
// It takes the e-file header (header.xml) and the transport zip (File_1.zip with the database, and
// Manifest.xml), keeps both in a local outbox folder under a new filing id and answers that id; a header or
// zip it can't read is refused (no filing id). It sends nothing anywhere, charges nothing (invoice amount 0)
// and takes no payment. It reads the config.ini it is handed:
//   [SKYCLIENT] Outbox=<folder>              where filings are kept (default: SkyClientOutbox beside config.ini)
//   [SKYCLIENT] StatusServiceUrl=<url>       if set, each e-filed copy is posted to url/RecordFiling (the
//                                            status service stand-in), so the program's status refresh sees it
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Bratalin.Efile.Cloud.SkyClientApi
{
	/// <summary>The client's own delegate type for its log callback.</summary>
	public delegate void Action<T>(T arg);

	/// <summary>What one e-file run is given: where the header, the transport zip and the response go.</summary>
	public class ClientSettings
	{
		public ClientSettings(Action<string> log, string configIniPath, string responseFilePath, string vendorCode, string headerXmlPath, string transportZipPath, string encryptionKey)
		{
			Log = log;
			ConfigIniPath = configIniPath;
			ResponseFilePath = responseFilePath;
			VendorCode = vendorCode;
			HeaderXmlPath = headerXmlPath;
			TransportZipPath = transportZipPath;
			EncryptionKey = encryptionKey;
		}

		public Action<string> Log { get; private set; }
		public string ConfigIniPath { get; private set; }
		public string ResponseFilePath { get; private set; }
		public string VendorCode { get; private set; }
		public string HeaderXmlPath { get; private set; }
		public string TransportZipPath { get; private set; }
		public string EncryptionKey { get; private set; }
	}

	/// <summary>The submission the client is working on; Reset readies it for the next run.</summary>
	public class BackgroundThread
	{
		public static BackgroundThread Instance { get; } = new BackgroundThread();

		public ClientSettings Current { get; internal set; }

		public void Reset()
		{
			Current = null;
		}
	}

	public static class Launcher
	{
		/// <summary>
		/// Sends the filing: afid gets its filing id, or stays as it was when the filing is refused;
		/// invoiceAmount is what was charged (nothing).
		/// </summary>
		public static void RunSkyClient(ClientSettings settings, ref string afid, ref decimal invoiceAmount)
		{
			BackgroundThread.Instance.Current = settings;
			invoiceAmount = 0m;

			XDocument header;
			try
			{
				header = XDocument.Load(settings.HeaderXmlPath);
				using (var zip = ZipFile.OpenRead(settings.TransportZipPath))
				{
					if (zip.GetEntry("Manifest.xml") == null || zip.GetEntry("File_1.zip") == null)
					{
						throw new InvalidDataException("the transport file holds no Manifest.xml or File_1.zip");
					}
				}
			}
			catch (Exception ex)
			{
				settings.Log("SkyClient: filing refused: " + ex.Message);
				return;
			}

			var ini = readIni(settings.ConfigIniPath);
			var outbox = ini.GetValueOrDefault("SKYCLIENT.Outbox") ?? Path.Combine(Path.GetDirectoryName(Path.GetFullPath(settings.ConfigIniPath)), "SkyClientOutbox");
			Directory.CreateDirectory(outbox);
			int id = Directory.GetDirectories(outbox).Select(d => int.TryParse(Path.GetFileName(d), out int n) ? n : 0).DefaultIfEmpty(100000).Max() + 1;
			var folder = Directory.CreateDirectory(Path.Combine(outbox, id.ToString())).FullName;
			File.Copy(settings.HeaderXmlPath, Path.Combine(folder, "header.xml"));
			File.Copy(settings.TransportZipPath, Path.Combine(folder, "transport.zip"));
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(settings.ResponseFilePath)));
			File.WriteAllText(settings.ResponseFilePath, "[RESPONSE]\r\nAFID=" + id + "\r\nInvoiceAmount=0.00\r\n");
			afid = id.ToString();
			settings.Log("SkyClient: filing " + afid + " kept in " + folder);

			var statusUrl = ini.GetValueOrDefault("SKYCLIENT.StatusServiceUrl");
			if (!string.IsNullOrEmpty(statusUrl))
			{
				recordFilings(settings, header, statusUrl, afid);
			}
		}

		/// <summary>
		/// Posts the copies the header e-files: federal (EFILEOPTION 1), federal and employee (15), and a
		/// state copy per state employee count it carries.
		/// </summary>
		private static void recordFilings(ClientSettings settings, XDocument header, string statusUrl, string afid)
		{
			var filing = header.Root.Element("Filings").Element("Filing");
			var extended = filing.Elements("ExtendedData").GroupBy(e => (string)e.Element("ExtendedName")).ToDictionary(g => g.Key, g => (string)g.First().Element("ExtendedValue"));
			var copies = new List<KeyValuePair<string, string>>();
			if (extended.GetValueOrDefault("EFILEOPTION") == "1" || extended.GetValueOrDefault("EFILEOPTION") == "15")
			{
				copies.Add(new KeyValuePair<string, string>("FedForm", ""));
			}
			if (extended.GetValueOrDefault("EFILEOPTION") == "15")
			{
				copies.Add(new KeyValuePair<string, string>("EmployeeForm", ""));
			}
			copies.AddRange(extended.Keys.Select(k => Regex.Match(k, "^([A-Z]{2})_EMPCOUNT$")).Where(m => m.Success)
				.Select(m => new KeyValuePair<string, string>("StateForm", m.Groups[1].Value)));

			var formSet = (string)filing.Element("FilingDescription") ?? "";
			var fields = new Dictionary<string, string>
			{
				{ "ein", (string)filing.Element("TaxPayer").Element("TaxPayerEIN") },
				{ "formType", "ACA" + formSet.Split('/').Last().Replace("-", "") },
				{ "year", ((string)filing.Element("FilingFirstDate") ?? "").Split('/').Last() },
				{ "afid", afid },
				{ "replaceable", "true" }
			};
			try
			{
				using (var client = new HttpClient())
				{
					foreach (var copy in copies)
					{
						fields["type"] = copy.Key;
						fields["identifier"] = copy.Value;
						client.PostAsync(statusUrl.TrimEnd('/') + "/RecordFiling", new FormUrlEncodedContent(fields)).Result.EnsureSuccessStatusCode();
					}
				}
			}
			catch (Exception ex)
			{
				settings.Log("SkyClient: the status service was not told of filing " + afid + ": " + ex.Message);
			}
		}

		/// <summary>An ini file as "SECTION.Key" → value (%VAR% expanded).</summary>
		private static Dictionary<string, string> readIni(string path)
		{
			var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			string section = "";
			foreach (var line in File.Exists(path) ? File.ReadAllLines(path) : new string[0])
			{
				var text = line.Trim();
				if (text.StartsWith("[") && text.EndsWith("]"))
				{
					section = text.Substring(1, text.Length - 2);
				}
				else if (text.Contains('='))
				{
					values[section + "." + text.Substring(0, text.IndexOf('=')).Trim()] = Environment.ExpandEnvironmentVariables(text.Substring(text.IndexOf('=') + 1).Trim().Trim('"'));
				}
			}
			return values;
		}
	}
}
