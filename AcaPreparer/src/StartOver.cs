using System.Windows;

using AcaSupport;
using AcaPreparer.Properties;

namespace AcaPreparer
{
	public static class StartOver
	{
		#region Clicking the Start Over Button
		public static void Run()
		{
			#region No Import File - Nothing to Erase
			// We don't actually import the file anymore... we run off of the ACA file.
			// However, if the user has had filing success, the Decision Tree is not going to have pending.
			// Therefore, we use the ACA file path to determine whether there's anything to Erase.
			if (string.IsNullOrEmpty(BratalinSettings.ConfigIni.ImportFilePath))
			{
				// With no ACA file path nothing is cleared; only the informational window is
				// shown.
				var dlg = new StartingOverWindow()
				{
					Owner = DashboardWindow.Instance
				};
				dlg.ShowDialog();
				return;
			}
			#endregion

			#region Has Successful Filings... one or ALL
			if (AcaDecisionTree.Instance.AnyEfiled())
			{
				var dlg = new DeleteFilingWindow()
				{
					Owner = DashboardWindow.Instance
				};

				// We set the return to false if the user cancelled, or true if user processed a filing.
				// Therefore, if false (the default), we don't alert them that it's restarting.
				// Setting it to False would provide a blank pass-through; no need.
				dlg.ShowDialog();
				// The dialog result is not read, and Start Over ends here either way.
				return;
			}
			#endregion

			#region Has Printed/Mailed Copy Requiring User Confirmation
			if (AcaDecisionTree.Instance.ShowAllMailedDialog())
			{
				var dlg = new DistributedCopiesWindow()
				{
					Owner = DashboardWindow.Instance
				};
				var result = dlg.ShowDialog2();
				if (result == null)
				{
					// Cancel out of Start Over operation completely.
					// Exit out of the Start Over logic and return to the Dashboard.
					// Essentially, the user clicks Cancel and they learn what's going to happen...
					// and that's what they want... so nothing happens at this point.
					return;
				}

				// A false result falls through to clearing all status below.
				if (result == true)
				{
					// In this case, they're forced to return to the Dashboard, and nothing actually happens.
					new CopiesAlreadyDistributedWindow()
					{
						Owner = DashboardWindow.Instance
					}.ShowDialog();
					return;
				}

				// Clear ALL pending filings
				// Set information to indicate any ALL filings have been cleared.
			}
			#endregion

			// Clear ALL pending or None, but no filings processed... so just wipe the slate clean.
			AcaDecisionTree.Instance.ClearCurrentStatus();

			// The StartOver flag is persisted in the audit file before the process exits.
			var xmlAuditFile = AuditFile.Instance;
			xmlAuditFile.StartOver = true;
			xmlAuditFile.Save(BratalinSettings.Paths.AuditFilePath);

			// Exit code 4 ends the process immediately, so the audit file must be saved before
			// this line; nothing after it runs.
			System.Environment.Exit(4);
		}
		#endregion
	}
}
