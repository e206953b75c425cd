using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Linq;

namespace AuditFileDLL
{
	/// <summary>
	/// The filing history of one filer, form and year: what has been filed (CurrentStatus), what is
	/// being built (CurrentPackage) and the runs so far (Transactions). It is kept as an XML file
	/// (.aaf, with .caf and .taf copies).
	/// </summary>
	public class AuditFile
	{
		private static readonly DataContractSerializer serializer = new DataContractSerializer(typeof(AuditFile));

		public int FilingYear { get; set; }
		public string FormType { get; set; }
		public string FilingEin { get; set; }
		public string VendorCode { get; set; }
		public bool StartOver { get; set; }
		public bool SuspendedSession { get; set; }
		public Dictionary<string, string> Dictionary { get; set; } = new Dictionary<string, string>();
		public Status CurrentStatus { get; set; } = new Status();
		public Package CurrentPackage { get; set; } = new Package();
		public List<Transaction> Transactions { get; set; } = new List<Transaction>();

		/// <summary>
		/// The file name this audit file was loaded from, in upper case (so its extension tells an
		/// .AAF from a .CAF or .TAF copy); null for one that was not loaded.
		/// </summary>
		public string FileNameOpenedAs { get; private set; }

		/// <summary>
		/// The open transaction: the last one. There must be one.
		/// </summary>
		public Transaction CurrentTransaction
		{
			get { return Transactions.Last(); }
		}

		public static AuditFile Load(string path)
		{
			using (var stream = File.OpenRead(path))
			{
				var auditFile = (AuditFile)serializer.ReadObject(stream);
				auditFile.FileNameOpenedAs = Path.GetFileName(path).ToUpperInvariant();
				return auditFile;
			}
		}

		public void Save(string path)
		{
			using (var writer = XmlWriter.Create(path, new XmlWriterSettings { Indent = true }))
			{
				serializer.WriteObject(writer, this);
			}
		}

		/// <summary>
		/// Empties the package; the path of the database it is built from stays.
		/// </summary>
		public void ClearCurrentPackage()
		{
			CurrentPackage = new Package { AefPath = CurrentPackage.AefPath };
		}

		/// <summary>
		/// Closes the open transaction with the package it filed and opens a fresh one.
		/// </summary>
		public void CompleteCurrentTransaction()
		{
			CurrentTransaction.Completed = DateTime.Now;
			CurrentTransaction.Package = CurrentPackage;
			Transactions.Add(new Transaction());
			ClearCurrentPackage();
		}

		/// <summary>
		/// Records the package's e-file: each e-filed filing's copy is marked e-filed under the filing
		/// id, and can be replaced until the status service says otherwise.
		/// </summary>
		public void UpdateEfileStatus(bool efiled, int afid, decimal invoiceTotal)
		{
			CurrentTransaction.InvoiceTotal = invoiceTotal;
			if (!efiled)
			{
				return;
			}

			foreach (var filing in CurrentPackage.Filings.Where(f => f.Efiled))
			{
				var copy = recordFiling(filing);
				copy.Efiled = true;
				copy.Replaceable = true;
				copy.Afid = afid;
			}
		}

		/// <summary>
		/// Writes the package for the forms viewer: a Filing element per filing, holding a Task per
		/// form with Done="false". The viewer sets Done="true" on each form it has finished.
		/// </summary>
		public void CreateViewerTaskList(string path)
		{
			new XDocument(new XElement("TaskList",
				CurrentPackage.Filings.Select(filing => new XElement("Filing",
					new XElement("Type", filing.Type),
					new XElement("Identifier", filing.Identifier),
					new XElement("Print", filing.Printed),
					new XElement("Efile", filing.Efiled),
					new XElement("Records", filing.Records),
					filing.Forms.Select(form => new XElement("Task",
						new XAttribute("Done", false),
						new XElement("FormName", form.FormName),
						new XElement("Description", form.Description),
						new XElement("ReportInputFile", form.ReportInputFile),
						new XElement("AufVersion", form.AufVersion),
						new XElement("Type", form.Type),
						new XElement("Flags", form.Flags),
						new XElement("PaperWarning", form.PaperWarning),
						new XElement("SpecialPaper", form.SpecialPaper))))))).Save(path);
		}

		/// <summary>
		/// Marks every task of the list done, as the viewer would, for a run that skips the viewer.
		/// </summary>
		public void HackTaskListForSkip(string path)
		{
			var taskList = XDocument.Load(path);
			foreach (var task in taskList.Descendants("Task"))
			{
				task.SetAttributeValue("Done", true);
			}
			taskList.Save(path);
		}

		/// <summary>
		/// Reads the task list back after the viewer. A filing with an unfinished form is neither
		/// printed nor e-filed; a printed one is recorded in its copy (a records copy is not). False
		/// when the list can't be read or is not this package's.
		/// </summary>
		public bool UpdateFromViewerTaskList(string path)
		{
			XDocument taskList;
			try
			{
				taskList = XDocument.Load(path);
			}
			catch (IOException)
			{
				return false;
			}
			catch (XmlException)
			{
				return false;
			}

			var tasksByFiling = taskList.Root.Elements("Filing").Select(f => f.Elements("Task").ToList()).ToList();
			if (tasksByFiling.Count != CurrentPackage.Filings.Count ||
				tasksByFiling.Where((tasks, i) => tasks.Count != CurrentPackage.Filings[i].Forms.Count).Any())
			{
				return false;
			}

			for (int i = 0; i < tasksByFiling.Count; i++)
			{
				var filing = CurrentPackage.Filings[i];
				if (tasksByFiling[i].Any(task => !(bool)task.Attribute("Done")))
				{
					filing.Efiled = false;
					filing.Printed = false;
				}
				else if (filing.Printed && !filing.Records)
				{
					recordFiling(filing).Printed = true;
				}
			}
			return true;
		}

		/// <summary>
		/// Asks the status service at url (the form of an ASMX service's HTTP POST binding:
		/// url/GetFilingStatus) for the copies it knows of this filer, form and year, and takes their
		/// e-file state. Throws when the service can't be reached or fails.
		/// </summary>
		public void UpdateStatusFromWeb(string url)
		{
			var request = new HttpRequestMessage(HttpMethod.Post, url.TrimEnd('/') + "/GetFilingStatus")
			{
				Content = new FormUrlEncodedContent(new Dictionary<string, string>
				{
					{ "ein", FilingEin },
					{ "formType", FormType },
					{ "year", FilingYear.ToString() }
				})
			};

			using (var client = new HttpClient())
			using (var response = client.Send(request))
			{
				response.EnsureSuccessStatusCode();
				var filingStatus = XDocument.Load(response.Content.ReadAsStream());
				foreach (var known in filingStatus.Root.Elements("Copy"))
				{
					var copy = CurrentStatus.GetCopy(Enum.Parse<FilingType>((string)known.Element("Type")), (string)known.Element("Identifier"));
					copy.Efiled = (bool)known.Element("Efiled");
					copy.Replaceable = (bool)known.Element("Replaceable");
					copy.Afid = (int)known.Element("Afid");
					if (copy.Date == default(DateTime))
					{
						copy.Date = (DateTime)known.Element("Date");
					}
				}
			}
		}

		/// <summary>
		/// Puts a filing's date and forms into its copy; a form replaces the history of the same name.
		/// </summary>
		private Copy recordFiling(Filing filing)
		{
			var copy = CurrentStatus.GetCopy(filing.Type, filing.Identifier);
			copy.Date = filing.Date;
			foreach (var form in filing.Forms)
			{
				copy.Histories.RemoveAll(h => h.FormName == form.FormName);
				copy.Histories.Add(new History
				{
					FormName = form.FormName,
					Description = form.Description,
					ReportInputFile = form.ReportInputFile,
					AufVersion = form.AufVersion,
					Type = form.Type,
					Flags = form.Flags
				});
			}
			return copy;
		}
	}
}
