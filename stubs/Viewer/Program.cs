// Stand-in for the forms viewer (viewer.exe), an outside program that renders, prints and e-files the forms; it
// is not rebuilt and this one renders nothing. SubmissionProcessor runs it as
//   viewer.exe /GO /v <vendor> /cfg "<config.ini>" /key <key> [/reg <reg>]
// It reads the task list named in config.ini [CONFIG] TaskFile, reads each task's form data (ReportInputFile, as
// CreatingDatabaseWindow writes it), reports the form and its records, and marks the task done (Done="true").
// A task whose form data can't be read stays not done, so its filing counts as neither printed nor e-filed.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Viewer
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			int cfg = Array.IndexOf(args, "/cfg");
			if (cfg < 0 || cfg + 1 >= args.Length)
			{
				Console.Error.WriteLine("usage: viewer /GO /v <vendor> /cfg <config.ini> /key <key> [/reg <reg>]");
				return 2;
			}

			string section = "", taskFile = null;
			foreach (var line in File.ReadAllLines(args[cfg + 1]).Select(l => l.Trim()))
			{
				if (line.StartsWith("["))
					section = line.Trim('[', ']');
				else if (section.Equals("CONFIG", StringComparison.OrdinalIgnoreCase) && line.StartsWith("TaskFile=", StringComparison.OrdinalIgnoreCase))
					taskFile = line.Substring("TaskFile=".Length).Trim('"');
			}
			if (string.IsNullOrEmpty(taskFile))
			{
				Console.Error.WriteLine("config.ini names no [CONFIG] TaskFile");
				return 1;
			}

			var taskList = XDocument.Load(taskFile);
			foreach (var filing in taskList.Root.Elements("Filing"))
			{
				Console.WriteLine("{0} {1} (print: {2}, e-file: {3})", (string)filing.Element("Type"), (string)filing.Element("Identifier"), (string)filing.Element("Print"), (string)filing.Element("Efile"));
				foreach (var task in filing.Elements("Task"))
				{
					var formName = (string)task.Element("FormName");
					try
					{
						var data = XDocument.Load((string)task.Element("ReportInputFile")).Root;
						Console.WriteLine("  {0}: {1} employee record(s){2}{3}", formName, data.Elements("Employee").Count(),
							(string)data.Attribute("Corrected") == "true" ? ", corrected" : "", (string)data.Attribute("TestDrive") == "true" ? ", test drive" : "");
						task.SetAttributeValue("Done", true);
					}
					catch (Exception ex)
					{
						Console.WriteLine("  {0}: not done, its form data can't be read: {1}", formName, ex.Message);
					}
				}
			}
			taskList.Save(taskFile);
			return 0;
		}
	}
}
