using System;
using System.Collections.Generic;
using System.Linq;

namespace AuditFileDLL
{
	/// <summary>
	/// What has been filed so far: one copy per destination (federal, employee, employer, each state).
	/// </summary>
	public class Status
	{
		public string AefPath { get; set; }
		public List<Copy> Copies { get; set; } = new List<Copy>();

		/// <summary>
		/// The copy for a destination, added when there is none yet. A missing identifier and an
		/// empty one are the same.
		/// </summary>
		internal Copy GetCopy(FilingType type, string identifier)
		{
			var copy = Copies.FirstOrDefault(c => c.Type == type && (c.Identifier ?? "") == (identifier ?? ""));
			if (copy == null)
			{
				copy = new Copy { Type = type, Identifier = identifier };
				Copies.Add(copy);
			}
			return copy;
		}
	}

	/// <summary>
	/// One destination's filing record. Identifier is the state code of a state copy. Replaceable says
	/// an e-file can still be replaced (the status service clears it once the e-file is processed).
	/// Histories are the forms last printed or filed for it, one per form name, kept for reprints.
	/// </summary>
	public class Copy
	{
		public FilingType Type { get; set; }
		public string Identifier { get; set; }
		public bool Efiled { get; set; }
		public bool Printed { get; set; }
		public bool Replaceable { get; set; }
		public DateTime Date { get; set; }
		public int Afid { get; set; }
		public List<History> Histories { get; set; } = new List<History>();
	}

	/// <summary>
	/// A form as it was printed or filed, with what the viewer needs to print it again.
	/// </summary>
	public class History
	{
		public string FormName { get; set; }
		public string Description { get; set; }
		public string ReportInputFile { get; set; }
		public decimal AufVersion { get; set; }
		public FormType Type { get; set; }
		public FormFlags Flags { get; set; }
	}
}
