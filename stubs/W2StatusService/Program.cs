// Stand-in for the maker's status web service (settings.ini [DEBUG] W2StatusServerAddress), which
// can't be had. It answers the audit file's status refresh, url/GetFilingStatus, with the e-filed
// copies it knows of a filer (ein, formType, year), and learns them through url/RecordFiling (type,
// identifier, afid, replaceable), which the e-file stand-in posts. It keeps them in memory only.
// It also stands in for the support service's url/StoreAuditFile (key, ein, formType, year, md5, content: the
// audit file is kept in the store folder when its MD5 matches; the answer is the stored file's name) and the
// registration service's url/sendTestEmail (regcode, ein, password, email: the test drive's e-mail is written to
// the store folder as a .eml file instead of being sent). Store folder: --store <folder> (default: a temp folder).
// Run: dotnet run --project stubs/W2StatusService -- --urls http://127.0.0.1:5080 [--store <folder>]
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace W2StatusService
{
	public class Program
	{
		private record KnownCopy(string Type, string Identifier, string Afid, bool Replaceable, DateTime Date);

		public static void Main(string[] args)
		{
			Build(args).Run();
		}

		public static WebApplication Build(string[] args)
		{
			var app = WebApplication.Create(args);
			var copiesByFiler = new ConcurrentDictionary<string, ConcurrentDictionary<string, KnownCopy>>();
			var store = Directory.CreateDirectory(app.Configuration["store"] ?? Path.Combine(Path.GetTempPath(), "W2StatusService")).FullName;

			// Any service path works: only the last segment names the call.
			app.MapPost("/{**path}", async (HttpRequest request) =>
			{
				var form = await request.ReadFormAsync();
				var copies = copiesByFiler.GetOrAdd($"{form["ein"]}|{form["formType"]}|{form["year"]}",
					_ => new ConcurrentDictionary<string, KnownCopy>());

				switch (request.Path.Value.Split('/').Last())
				{
					case "RecordFiling":
						copies[$"{form["type"]}|{form["identifier"]}"] = new KnownCopy(
							form["type"], form["identifier"], form["afid"], form["replaceable"] != "false", DateTime.Now);
						return Results.Ok();
					case "GetFilingStatus":
						return Results.Text(new XElement("FilingStatus", copies.Values.Select(c => new XElement("Copy",
							new XElement("Type", c.Type),
							new XElement("Identifier", c.Identifier),
							new XElement("Efiled", true),
							new XElement("Replaceable", c.Replaceable),
							new XElement("Afid", c.Afid),
							new XElement("Date", c.Date)))).ToString(), "text/xml");
					case "StoreAuditFile":
						var md5 = Convert.ToHexString(MD5.HashData(Encoding.ASCII.GetBytes(form["content"].ToString())));
						if (md5 != form["md5"])
							return Results.BadRequest("The audit file's MD5 does not match.");
						var name = $"{form["ein"]}_{form["formType"]}_{form["year"]}_{DateTime.Now:yyyyMMddHHmmssfff}.aaf";
						File.WriteAllText(Path.Combine(store, name), form["content"]);
						return Results.Text(new XElement("string", name).ToString(), "text/xml");
					case "sendTestEmail":
						File.WriteAllText(Path.Combine(store, $"testemail_{DateTime.Now:yyyyMMddHHmmssfff}.eml"),
							$"To: {form["email"]}\r\nSubject: Your e-file test drive\r\n\r\nThis is the e-mail an employee receives when the employer "
							+ $"(EIN {form["ein"]}) delivers Form 1095 electronically; the form opens with the password you chose.\r\n");
						return Results.Text(new XElement("string", "sent").ToString(), "text/xml");
					default:
						return Results.NotFound();
				}
			});
			return app;
		}
	}
}
