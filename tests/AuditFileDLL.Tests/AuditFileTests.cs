/*
 * Exercises AuditFile: saving and loading, closing a transaction, the viewer task list that
 * reports which printed or e-filed forms finished, recording an e-file result, and reading status
 * back from the web service. Most tests start from withPackage and write a task list with
 * CreateViewerTaskList. They then mark tasks done, either by editing the XML or with
 * HackTaskListForSkip, and call UpdateFromViewerTaskList to fold the results into
 * CurrentStatus.Copies. The status test starts the service on a free loopback port. Each instance
 * owns a fresh temporary folder, deleted with its contents on Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Xml.Linq;
using AuditFileDLL;
using Xunit;

namespace AuditFileDLL.Tests
{
	public class AuditFileTests : IDisposable
	{
		private readonly string folder = Directory.CreateTempSubdirectory("auditfile").FullName;

		public void Dispose()
		{
			Directory.Delete(folder, true);
		}

		/// <summary>
		/// Builds a form whose report input file is its name plus .dat, flagged as both skipping
		/// validation and filed, so the flags' round trip can be checked.
		/// </summary>
		private static Form form(string name, AuditFileDLL.FormType type)
		{
			return new Form { FormName = name, Type = type, ReportInputFile = name + ".dat", Flags = FormFlags.SkipsValidation | FormFlags.Filed };
		}

		// A package as the decision tree builds it: federal printed, employee e-filed, one state.
		private static AuditFile withPackage()
		{
			// A transaction is added first; the current package is then cleared and filled, and
			// the current transaction's action is set.
			var auditFile = new AuditFile { FilingYear = 2024, FormType = "1095C", FilingEin = "123456789" };
			auditFile.Transactions.Add(new Transaction());
			auditFile.ClearCurrentPackage();
			auditFile.CurrentTransaction.Action = Transaction.ActionType.BuildFiling;
			// Filing order matters to the indexes used below: federal (printed, two forms),
			// employee (e-filed, one form), state NJ (e-filed, no forms).
			auditFile.CurrentPackage.Filings.Add(new Filing { Type = FilingType.Federal, Printed = true, Date = new DateTime(2025, 1, 20) });
			auditFile.CurrentPackage.Filings[0].Forms.AddRange(new[] { form("1094C", AuditFileDLL.FormType.AdHocBratalin), form("1095C", AuditFileDLL.FormType.AdHoc1095B) });
			auditFile.CurrentPackage.Filings.Add(new Filing { Type = FilingType.Employee, Efiled = true, Date = new DateTime(2025, 1, 21) });
			auditFile.CurrentPackage.Filings[1].Forms.Add(form("1095C", AuditFileDLL.FormType.AdHoc1095B));
			auditFile.CurrentPackage.Filings.Add(new Filing { Type = FilingType.State, Identifier = "NJ", Efiled = true });
			return auditFile;
		}

		/// <summary>
		/// Sets Done to true on every Task of the filingIndex-th Filing element under the root,
		/// counted in document order, and saves the file in place.
		/// </summary>
		private void markDone(string taskListPath, int filingIndex)
		{
			var taskList = XDocument.Load(taskListPath);
			foreach (var task in taskList.Root.Elements("Filing").ElementAt(filingIndex).Elements("Task"))
			{
				task.SetAttributeValue("Done", true);
			}
			taskList.Save(taskListPath);
		}

		[Fact]
		public void SavedAuditFileLoadsBack()
		{
			var auditFile = withPackage();
			auditFile.VendorCode = "ABC001";
			auditFile.SuspendedSession = true;
			auditFile.Dictionary["PREPARERMODE"] = "Additional";
			auditFile.CurrentStatus.AefPath = "aca.eaca";
			auditFile.CurrentPackage.StateEmployeeCounts = new Dictionary<string, int> { { "NJ", 3 } };
			auditFile.CurrentStatus.Copies.Add(new Copy { Type = FilingType.StateForm, Identifier = "CA", Printed = true, Afid = 42 });
			auditFile.CurrentStatus.Copies[0].Histories.Add(new History { FormName = "1095C", Type = AuditFileDLL.FormType.AdHoc1095B });
			var path = Path.Combine(folder, "AuditFile_ACAC_2024.aaf");

			auditFile.Save(path);
			var loaded = AuditFile.Load(path);

			// FileNameOpenedAs keeps only the file name, upper-cased.
			Assert.Equal("AUDITFILE_ACAC_2024.AAF", loaded.FileNameOpenedAs);
			Assert.Equal((2024, "1095C", "123456789", "ABC001", true), (loaded.FilingYear, loaded.FormType, loaded.FilingEin, loaded.VendorCode, loaded.SuspendedSession));
			Assert.Equal("Additional", loaded.Dictionary["PREPARERMODE"]);
			Assert.Equal("aca.eaca", loaded.CurrentStatus.AefPath);
			// The copy was saved with FilingType.StateForm but is found by comparing with
			// FilingType.State, so the loaded value must equal State.
			var copy = loaded.CurrentStatus.Copies.Single(c => c.Type == FilingType.State);
			Assert.Equal(("CA", true, 42), (copy.Identifier, copy.Printed, copy.Afid));
			Assert.Equal(AuditFileDLL.FormType.AdHoc1095B, copy.Histories.Single().Type);
			Assert.Equal(3, loaded.CurrentPackage.StateEmployeeCounts["NJ"]);
			// The form counts per filing, 2, 1 and 0, show that the nested lists and their order
			// survive the round trip.
			Assert.Equal(new[] { 2, 1, 0 }, loaded.CurrentPackage.Filings.Select(f => f.Forms.Count));
			Assert.Equal(FormFlags.SkipsValidation | FormFlags.Filed, loaded.CurrentPackage.Filings[0].Forms[0].Flags);
			Assert.Equal(Transaction.ActionType.BuildFiling, loaded.CurrentTransaction.Action);
		}

		[Fact]
		public void CompletedTransactionKeepsItsPackageAndANewOneOpens()
		{
			var auditFile = withPackage();
			auditFile.CurrentPackage.AefPath = "aca.eaca";

			// Completing stamps the current transaction as Completed, keeping its package, and
			// opens a second transaction with action None and an empty package that still carries
			// the AefPath.
			auditFile.CompleteCurrentTransaction();

			Assert.Equal(2, auditFile.Transactions.Count);
			Assert.NotNull(auditFile.Transactions[0].Completed);
			Assert.Equal(3, auditFile.Transactions[0].Package.Filings.Count);
			Assert.Equal(Transaction.ActionType.None, auditFile.CurrentTransaction.Action);
			Assert.Empty(auditFile.CurrentPackage.Filings);
			Assert.Equal("aca.eaca", auditFile.CurrentPackage.AefPath);
		}

		[Fact]
		public void ViewerTaskListKeepsOnlyTheFinishedFilings()
		{
			var auditFile = withPackage();
			var path = Path.Combine(folder, "task.xml");
			auditFile.CreateViewerTaskList(path);

			// Only the federal filing's tasks are marked done.
			markDone(path, 0);

			// The update succeeds even though the employee filing then loses its Efiled mark; the
			// package still counts as e-fileable.
			Assert.True(auditFile.UpdateFromViewerTaskList(path));
			Assert.True(auditFile.CurrentPackage.AnyPrintedSuccessfully);
			// The employee form was left unfinished; the state filing has no form to finish.
			Assert.False(auditFile.CurrentPackage.Filings[1].Efiled);
			Assert.True(auditFile.CurrentPackage.IsEfileable);
			// Only the finished printed filing yields a copy: federal, printed and not e-filed,
			// with one history per form in package order.
			var federal = auditFile.CurrentStatus.Copies.Single();
			Assert.Equal((FilingType.Federal, true, false), (federal.Type, federal.Printed, federal.Efiled));
			Assert.Equal(new[] { "1094C", "1095C" }, federal.Histories.Select(h => h.FormName));
		}

		[Fact]
		public void SkippedViewerFinishesEveryTask()
		{
			var auditFile = withPackage();
			var path = Path.Combine(folder, "task.xml");
			auditFile.CreateViewerTaskList(path);

			// HackTaskListForSkip marks the whole list done, so the employee filing keeps Efiled
			// and the single copy is the printed federal one.
			auditFile.HackTaskListForSkip(path);

			Assert.True(auditFile.UpdateFromViewerTaskList(path));
			Assert.True(auditFile.CurrentPackage.Filings[1].Efiled);
			Assert.True(auditFile.CurrentStatus.Copies.Single().Printed);
		}

		[Fact]
		public void TaskListThatIsMissingOrOfAnotherPackageFails()
		{
			var auditFile = withPackage();
			var path = Path.Combine(folder, "task.xml");
			// With no task list on disk, the update returns false.
			Assert.False(auditFile.UpdateFromViewerTaskList(path));

			auditFile.CreateViewerTaskList(path);
			// Removing a form after the list was written leaves the list describing a different
			// package, so the update rejects it.
			auditFile.CurrentPackage.Filings[0].Forms.RemoveAt(0);

			Assert.False(auditFile.UpdateFromViewerTaskList(path));
		}

		[Fact]
		public void ReprintKeepsTheCopysOtherForms()
		{
			var auditFile = withPackage();
			var path = Path.Combine(folder, "task.xml");
			auditFile.CreateViewerTaskList(path);
			auditFile.HackTaskListForSkip(path);
			auditFile.UpdateFromViewerTaskList(path);
			// Second round: a fresh package reprints only the 1095C form, built from the copy's
			// existing history.
			auditFile.ClearCurrentPackage();
			var reprint = new Filing { Type = FilingType.Federal, Printed = true };
			reprint.Forms.Add(new Form(auditFile.CurrentStatus.Copies[0].Histories[1]));
			auditFile.CurrentPackage.Filings.Add(reprint);
			auditFile.CreateViewerTaskList(path);
			auditFile.HackTaskListForSkip(path);

			Assert.True(auditFile.UpdateFromViewerTaskList(path));

			// The copy still lists each form once: the reprint neither drops 1094C nor adds a
			// second 1095C. Order makes the check independent of history order.
			Assert.Equal(new[] { "1094C", "1095C" }, auditFile.CurrentStatus.Copies[0].Histories.Select(h => h.FormName).Order());
		}

		[Fact]
		public void EfileResultMarksTheEfiledCopies()
		{
			var auditFile = withPackage();

			// Records a successful e-file with AFID 12345 and an invoice total of 9.5.
			auditFile.UpdateEfileStatus(true, 12345, 9.5m);

			Assert.Equal(9.5m, auditFile.CurrentTransaction.InvoiceTotal);
			var efiled = auditFile.CurrentStatus.Copies;
			// Only filings marked Efiled get copies, in package order: employee, then state. The
			// printed federal filing gets none here.
			Assert.Equal(new[] { FilingType.Employee, FilingType.State }, efiled.Select(c => c.Type));
			// Each e-filed copy is Efiled and Replaceable, carries the given AFID, keeps its
			// filing's identifier and takes its filing's date.
			Assert.All(efiled, c => Assert.Equal((true, true, 12345), (c.Efiled, c.Replaceable, c.Afid)));
			Assert.Equal("NJ", efiled[1].Identifier);
			Assert.Equal(new DateTime(2025, 1, 21), efiled[0].Date);
		}

		/// <summary>
		/// Binds a listener to port 0 so the system picks a free loopback port, then stops it and
		/// returns the port number.
		/// </summary>
		private static int freePort()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		[Fact]
		public async System.Threading.Tasks.Task StatusComesFromTheService()
		{
			var url = $"http://127.0.0.1:{freePort()}/supportservices.asmx";
			// GetLeftPart(Authority) cuts off the path, so the service is given scheme, host and
			// port only, while requests still go to the full .asmx URL.
			await using var service = W2StatusService.Program.Build(new[] { "--urls", new Uri(url).GetLeftPart(UriPartial.Authority) });
			await service.StartAsync();
			using (var client = new HttpClient())
			{
				// Records two filings with the service under AFID 777: the employee filing not
				// replaceable, the NJ state filing replaceable.
				foreach (var (type, identifier, replaceable) in new[] { ("Employee", "", "false"), ("State", "NJ", "true") })
				{
					(await client.PostAsync(url + "/RecordFiling", new FormUrlEncodedContent(new Dictionary<string, string>
					{
						{ "ein", "123456789" }, { "formType", "1095C" }, { "year", "2024" },
						{ "type", type }, { "identifier", identifier }, { "afid", "777" }, { "replaceable", replaceable }
					}))).EnsureSuccessStatusCode();
				}
			}
			var auditFile = withPackage();
			// UpdateEfileStatus marks both e-filed copies replaceable with AFID 777, so the
			// employee copy's false below can only come from the service.
			auditFile.UpdateEfileStatus(true, 777, 0m);

			auditFile.UpdateStatusFromWeb(url);

			var employee = auditFile.CurrentStatus.Copies.Single(c => c.Type == FilingType.EmployeeForm);
			Assert.False(employee.Replaceable);
			Assert.True(auditFile.CurrentStatus.Copies.Single(c => c.Identifier == "NJ").Replaceable);
			await service.StopAsync();
		}

		[Fact]
		public void UnreachableServiceThrows()
		{
			var auditFile = withPackage();

			// When no service answers on the port, the failure reaches the caller as an
			// HttpRequestException or a subclass of it.
			Assert.ThrowsAny<HttpRequestException>(() => auditFile.UpdateStatusFromWeb($"http://127.0.0.1:{freePort()}/supportservices.asmx"));
		}
	}
}
