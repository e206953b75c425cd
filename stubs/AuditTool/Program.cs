// Stand-in for the maker's audit tool (audittool.exe), which can't be had. The dashboard's "View
// past actions" starts it with "/cfg <config.ini> /v <vendor> /key <key> /aaf <audit file>" and waits
// for it; this one lists what the audit file holds (the copies filed or printed, and each run with the
// filings of its package) and waits for Enter.
// Build it into the program's folder: dotnet build stubs/AuditTool -o <program folder>
using System;
using System.Linq;
using AuditFileDLL;

namespace AuditTool
{
	public class Program
	{
		public static int Main(string[] args)
		{
			int index = Array.FindIndex(args, a => a.Equals("/aaf", StringComparison.OrdinalIgnoreCase));
			if (index < 0 || index + 1 >= args.Length)
			{
				Console.Error.WriteLine("Usage: audittool /cfg <config.ini> /v <vendor> /key <key> /aaf <audit file>");
				return 2;
			}

			var auditFile = AuditFile.Load(args[index + 1]);
			Console.WriteLine("{0} {1}, EIN {2}", auditFile.FormType, auditFile.FilingYear, auditFile.FilingEin);

			Console.WriteLine();
			Console.WriteLine("Copies:");
			foreach (var copy in auditFile.CurrentStatus.Copies)
			{
				Console.WriteLine("  {0} {1}: {2}{3} {4:MM/dd/yyyy}{5}", copy.Type, copy.Identifier,
					copy.Efiled ? "e-filed" : "", copy.Printed ? (copy.Efiled ? ", printed" : "printed") : "",
					copy.Date, copy.Afid != 0 ? " (filing " + copy.Afid + ")" : "");
			}

			Console.WriteLine();
			Console.WriteLine("Runs:");
			foreach (var transaction in auditFile.Transactions.Where(t => t.Completed != null || t.Action != Transaction.ActionType.None))
			{
				Console.WriteLine("  {0} {1:MM/dd/yyyy HH:mm}{2}", transaction.Action, transaction.Completed,
					transaction.InvoiceTotal != 0 ? string.Format(", invoice {0:0.00}", transaction.InvoiceTotal) : "");
				foreach (var filing in transaction.Package?.Filings ?? Enumerable.Empty<Filing>())
				{
					Console.WriteLine("    {0} {1}: {2} form(s){3}{4}", filing.Type, filing.Identifier, filing.Forms.Count,
						filing.Efiled ? ", e-filed" : "", filing.Printed ? ", printed" : "");
				}
			}

			Console.WriteLine();
			Console.WriteLine("Press Enter to close.");
			Console.ReadLine();
			return 0;
		}
	}
}
