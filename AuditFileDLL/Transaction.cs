using System;

namespace AuditFileDLL
{
	/// <summary>
	/// One run of the program against the audit file. Completed is set, and the package it filed kept,
	/// when the run finishes; the last transaction is the open one.
	/// </summary>
	public class Transaction
	{
		public enum ActionType
		{
			None,
			BuildFiling,
			BuildCorrection,
			Reprint,
			StartOver
		}

		public ActionType Action { get; set; }
		public DateTime? Completed { get; set; }
		public decimal InvoiceTotal { get; set; }
		public Package Package { get; set; }
	}
}
