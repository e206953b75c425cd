// Stand-in for the maker's promotions/statistics service (settings.ini [DEBUG] EfileStatServiceUrl, or the
// app.config default), which can't be had. PromoManager posts the base64 of "key=value" lines (tein, pein,
// vendor, formname, ...); the answer is the base64 of "P,T" (is the preparer / the taxpayer enrolled) and one
// line "code|description|imageUrl|target" per promotion for that form. Both come from the data file it is
// started with (--data <file>), read on every request; its lines are
//   enrolled|<EIN>                                              an enrolled preparer or taxpayer
//   promo|<form name or *>|<code>|<description>|<image url>|<target>
// Run: dotnet run --project stubs/PromoStatsService -- --urls http://127.0.0.1:5081 --data promos.txt
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace PromoStatsService
{
	public class Program
	{
		public static void Main(string[] args)
		{
			Build(args).Run();
		}

		public static WebApplication Build(string[] args)
		{
			var app = WebApplication.Create(args);
			var dataPath = app.Configuration["data"];

			// Any page works: the program names it in its resources.
			app.MapPost("/{**page}", async (HttpRequest request) =>
			{
				var body = await new StreamReader(request.Body).ReadToEndAsync();
				var fields = Encoding.UTF8.GetString(Convert.FromBase64String(body)).Split('\n')
					.Select(l => l.Split('=', 2)).Where(kv => kv.Length == 2).ToDictionary(kv => kv[0], kv => kv[1]);
				var data = File.ReadAllLines(dataPath).Select(l => l.Split('|')).ToList();

				Func<string, bool> isEnrolled = ein => data.Any(d => d[0] == "enrolled" && d.Length > 1 && d[1] == ein);
				var answer = string.Join("\n", new[] { $"{isEnrolled(fields.GetValueOrDefault("pein"))},{isEnrolled(fields.GetValueOrDefault("tein"))}" }
					.Concat(data.Where(d => d[0] == "promo" && d.Length == 6 && (d[1] == "*" || d[1] == fields.GetValueOrDefault("formname")))
						.Select(d => string.Join("|", d.Skip(2)))));
				return Results.Text(Convert.ToBase64String(Encoding.UTF8.GetBytes(answer)));
			});
			return app;
		}
	}
}
