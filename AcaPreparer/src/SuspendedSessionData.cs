/*
 * A plain property bag with no logic: submission flags, which federal, employee and employer
 * output options are selected, whether a CD archive is included, and a list of filing forms.
 */
using System.Collections.Generic;

using AcaSupport;

namespace AcaPreparer
{
	public class SuspendedSessionData
	{
		public bool IsCdArchiveIncluded { get; set; }

		public bool IsFedSubmitted { get; set; }
		public bool IsEmpSubmitted { get; set; }

		public List<FilingForm> FilingForms { get; set; }

		public bool IsCompleteSelected { get; set; }
		public bool IsEfileFederalSelected { get; set; }
		public bool IsPrintFederalSelected { get; set; }
		public bool IsEfileEmployeeSelected { get; set; }
		public bool IsPrintEmployeeSelected { get; set; }
		public bool IsPrintEmployerSelected { get; set; }
	}
}
