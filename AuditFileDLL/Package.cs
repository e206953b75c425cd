using System;
using System.Collections.Generic;
using System.Linq;

namespace AuditFileDLL
{
	/// <summary>
	/// The filings being built in the current transaction. After UpdateFromViewerTaskList a filing
	/// keeps its Efiled and Printed flags only if the viewer finished all of its forms.
	/// </summary>
	public class Package
	{
		public string AefPath { get; set; }
		public string BuilderVersion { get; set; }
		public decimal AufVersion { get; set; }
		public int FilingChoice { get; set; }
		public int EmployeeCount { get; set; }
		public int CorrectedCount { get; set; }
		public int AddedCount { get; set; }
		public int DeletedCount { get; set; }
		public Dictionary<string, int> StateEmployeeCounts { get; set; }
		public List<Filing> Filings { get; set; } = new List<Filing>();

		public bool IsEfileable
		{
			get { return Filings.Any(f => f.Efiled); }
		}

		public bool AnyPrintedSuccessfully
		{
			get { return Filings.Any(f => f.Printed); }
		}
	}

	/// <summary>
	/// One destination's part of a package. Records marks a watermarked copy for the filer's records.
	/// </summary>
	public class Filing
	{
		public FilingType Type { get; set; }
		public string Identifier { get; set; }
		public bool Efiled { get; set; }
		public bool Printed { get; set; }
		public bool Records { get; set; }
		public DateTime Date { get; set; }
		public int EmployeeCount { get; set; }
		public int CorrectedCount { get; set; }
		public List<Form> Forms { get; set; } = new List<Form>();
	}

	/// <summary>
	/// A form of a filing, as the viewer gets it in the task list. PaperWarning and SpecialPaper are the
	/// vendor's notes on the paper to print it on.
	/// </summary>
	public class Form
	{
		public Form()
		{
		}

		public Form(History history)
		{
			FormName = history.FormName;
			Description = history.Description;
			ReportInputFile = history.ReportInputFile;
			AufVersion = history.AufVersion;
			Type = history.Type;
			Flags = history.Flags;
		}

		public string Description { get; set; }
		public string FormName { get; set; }
		public string ReportInputFile { get; set; }
		public decimal AufVersion { get; set; }
		public FormType Type { get; set; }
		public FormFlags Flags { get; set; }
		public string PaperWarning { get; set; }
		public string SpecialPaper { get; set; }
	}
}
