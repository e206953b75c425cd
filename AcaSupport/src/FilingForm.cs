using System.Collections.Generic;

namespace AcaSupport {
	/// <summary>Whom a form of a filing goes to.</summary>
	public enum FilingFormType {
		ALE,
		Employee,
		Employer,
		Federal,
	}

	/// <summary>How a form is produced.</summary>
	public enum FormType {
		/// <summary>The electronic transmission to the IRS (1094 with its 1095s).</summary>
		AcaTransmission,
		/// <summary>A form printed by the forms viewer.</summary>
		Bratalin,
		/// <summary>A printout laid out like the form.</summary>
		FormLike,
		/// <summary>The set of recipient forms.</summary>
		FormSet,
		/// <summary>A PDF document.</summary>
		Pdf,
	}

	/// <summary>A form of a form series as the program offers it.</summary>
	public class LogicalForm {
		public FormType FormType { get; set; }
		/// <summary>Short name, e.g. "1095-C".</summary>
		public string ShortFormName { get; set; }
		/// <summary>Name shown to the user, e.g. "Form 1095-C".</summary>
		public string DisplayFormName { get; set; }
		/// <summary>The main form of its kind (as opposed to an extra copy or a worksheet).</summary>
		public bool IsPrimary { get; set; }
	}

	/// <summary>A form that is part of a filing: which form, for whom, and its pages' names.</summary>
	public class FilingForm {
		public FilingFormType FilingFormType { get; set; }
		public LogicalForm LogicalForm { get; set; }
		public string Description { get; set; }
		/// <summary>Names of the form's pages as the forms viewer knows them; the first names the form.</summary>
		public List<string> FormPageNames { get; set; } = new List<string>();
	}

	/// <summary>
	/// One of the ACA form series: 1094-B/1095-B or 1094-C/1095-C.
	/// </summary>
	public class FormSeries {
		public static IEnumerable<FormSeries> All { get; } = new[] { create( "B" ), create( "C" ) };

		/// <summary>"B" or "C".</summary>
		public string Letter { get; private set; }
		/// <summary>The form name the audit file and config.ini give (e.g. "ACA1095C").</summary>
		public string SignalFormName { get; private set; }
		/// <summary>E.g. "1095-C".</summary>
		public string ProperShortFormName { get; private set; }
		/// <summary>E.g. "1094-C/1095-C".</summary>
		public string DisplayFormSetName { get; private set; }
		public IEnumerable<LogicalForm> Forms { get; private set; }

		static FormSeries create( string letter ) {
			return new FormSeries {
				Letter = letter,
				SignalFormName = "ACA1095" + letter,
				ProperShortFormName = "1095-" + letter,
				DisplayFormSetName = "1094-" + letter + "/1095-" + letter,
				Forms = new[] {
					new LogicalForm { FormType = FormType.AcaTransmission, ShortFormName = "1094-" + letter, DisplayFormName = "Form 1094-" + letter, IsPrimary = true },
					new LogicalForm { FormType = FormType.FormSet, ShortFormName = "1095-" + letter, DisplayFormName = "Form 1095-" + letter, IsPrimary = true },
				},
			};
		}
	}
}
