// Stand-in for the e-ACA wizard (w2emailwizard.exe), the employees' password and electronic delivery wizard,
// which can't be had. EacaWizard.Run starts it with "/cfg <e1095-{B|C}Config.ini> /v <vendor> /key <key>" and
// waits for it. It reads the ini's [CONFIG] DatabaseFile (the .eaca: the AcaDoc XML) and Mode:
//   PasswordLookup: lists each employee (name, last four of the SSN) with the password the filing gave.
//   Deliver: writes, for each employee with an electronic-only copy, the delivery to the employee's e-mail
//            address as a .eml file in EacaOutbox beside the database (the form and year; not the password),
//            and says how many. It sends nothing anywhere.
// Then it waits for Enter.
// Build it into the program's folder: dotnet build stubs/EacaWizard -o <program folder>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace EacaWizard
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			int cfg = Array.FindIndex(args, a => a.Equals("/cfg", StringComparison.OrdinalIgnoreCase));
			if (cfg < 0 || cfg + 1 >= args.Length)
			{
				Console.Error.WriteLine("usage: w2emailwizard /cfg <e1095-{B|C}Config.ini> /v <vendor> /key <key>");
				return 2;
			}

			string section = "";
			var config = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			foreach (var line in File.ReadAllLines(args[cfg + 1], System.Text.Encoding.Latin1).Select(l => l.Trim()))
			{
				if (line.StartsWith("["))
					section = line.Trim('[', ']').Trim();
				else if (section.Equals("CONFIG", StringComparison.OrdinalIgnoreCase) && line.IndexOf('=') > 0)
					config[line.Substring(0, line.IndexOf('=')).Trim()] = line.Substring(line.IndexOf('=') + 1).Trim();
			}
			config.TryGetValue("DatabaseFile", out var databaseFile);
			config.TryGetValue("Mode", out var mode);
			if (string.IsNullOrEmpty(databaseFile))
			{
				Console.Error.WriteLine("The ini names no [CONFIG] DatabaseFile");
				return 1;
			}

			// <AcaDoc><Entity Type="AcaSupport.F1095C.Y2023.Company" ...><Field Name Value/>...<Employees><Entity ...>
			var company = XElement.Load(databaseFile).Element("Entity");
			var type = Regex.Match((string)company.Attribute("Type"), @"\.F1095([BC])\.Y(\d{4})\.");
			string form = "Form 1095-" + type.Groups[1].Value, year = type.Groups[2].Value;
			Func<XElement, string, string> field = (entity, name) => (string)entity.Elements("Field").FirstOrDefault(f => (string)f.Attribute("Name") == name)?.Attribute("Value") ?? "";
			var employees = company.Element("Employees")?.Elements("Entity").ToList() ?? new List<XElement>();
			Console.WriteLine("{0} {1}, {2}: {3} employee(s)", year, form, field(company, "CompanyName"), employees.Count);

			if (string.Equals(mode, "PasswordLookup", StringComparison.OrdinalIgnoreCase))
			{
				foreach (var employee in employees)
				{
					var ssn = new string(field(employee, "Ssn").Where(char.IsDigit).ToArray());
					Console.WriteLine("  {0} {1} (SSN ending {2}): {3}", field(employee, "FirstName"), field(employee, "LastName"), ssn.Substring(Math.Max(0, ssn.Length - 4)),
						field(employee, "Password") == "" ? "no password yet" : field(employee, "Password"));
				}
			}
			else if (string.Equals(mode, "Deliver", StringComparison.OrdinalIgnoreCase))
			{
				var outbox = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(databaseFile)), "EacaOutbox");
				int delivered = 0;
				foreach (var employee in employees.Where(e => field(e, "IsElectronicOnly").Equals("True", StringComparison.OrdinalIgnoreCase)))
				{
					string name = field(employee, "FirstName") + " " + field(employee, "LastName"), email = field(employee, "EmailAddress");
					if (email == "")
					{
						Console.WriteLine("  {0}: no e-mail address, not delivered", name);
						continue;
					}
					Directory.CreateDirectory(outbox);
					var eml = Path.Combine(outbox, (string)employee.Attribute("EntityId") + ".eml");
					File.WriteAllText(eml, string.Format("To: {0} <{1}>\r\nSubject: Your {2} {3}\r\nDate: {4:R}\r\nContent-Type: text/plain; charset=utf-8\r\n\r\n" +
						"Dear {0},\r\n\r\nYour {2} {3} from {5} is ready. It opens with the password your employer gives you.\r\n", name, email, year, form, DateTime.UtcNow, field(company, "CompanyName")));
					Console.WriteLine("  {0}: delivered to {1} ({2})", name, email, eml);
					delivered++;
				}
				Console.WriteLine("{0} electronic-only copy(ies) delivered to {1}", delivered, outbox);
			}
			else
			{
				Console.Error.WriteLine("Unknown [CONFIG] Mode \"{0}\"", mode);
				return 1;
			}

			Console.WriteLine();
			Console.WriteLine("Press Enter to close.");
			Console.ReadLine();
			return 0;
		}
	}
}
