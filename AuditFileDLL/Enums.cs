using System;

namespace AuditFileDLL
{
	/// <summary>
	/// Where a filing goes, and so which copy it leaves in the status. The dashboard uses the *Form
	/// names and the decision tree the short ones; each short name is the same value as its *Form name.
	/// </summary>
	public enum FilingType
	{
		FedForm,
		EmployeeForm,
		EmployerForm,
		StateForm,
		Federal = FedForm,
		Employee = EmployeeForm,
		Employer = EmployerForm,
		State = StateForm
	}

	/// <summary>
	/// How the viewer renders a form: a form-like 1095 page, a PDF, or a page of the program's own.
	/// </summary>
	public enum FormType
	{
		AdHoc1095B,
		AdHocPdf,
		AdHocBratalin
	}

	/// <summary>
	/// What the viewer does with a form: skip its validation, and count it as part of the filing.
	/// </summary>
	[Flags]
	public enum FormFlags
	{
		SkipsValidation = 1,
		Filed = 2
	}
}
