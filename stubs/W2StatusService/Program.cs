// Stand-in for the maker's status web service (settings.ini [DEBUG] W2StatusServerAddress), which
// can't be had. It answers the audit file's status refresh, url/GetFilingStatus, with the e-filed
// copies it knows of a filer (ein, formType, year), and learns them through url/RecordFiling (type,
// identifier, afid, replaceable), which the e-file stand-in posts. It keeps them in memory only.
// Run: dotnet run --project stubs/W2StatusService -- --urls http://127.0.0.1:5080
using System;
using System.Collections.Concurrent;
using System.Linq;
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
					default:
						return Results.NotFound();
				}
			});
			return app;
		}
	}
}
