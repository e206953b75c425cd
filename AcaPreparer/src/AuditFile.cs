/*
 * Holds one shared audit file instance for the preparer to access.
 */
using AuditFileDLL;


namespace AcaPreparer
{
	public class AuditFile
	{
		//static fields
		public static AuditFileDLL.AuditFile Instance { get; set; }
	}
}
