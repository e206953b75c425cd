/*
 * Drives the final submission of a prepared ACA document: it saves the document, generates forms
 * (unless a key chord skips it), fills the decision-tree package and hands a task list to
 * viewer.exe. It then reads the viewer's results back through AuditFile. Depending on that result,
 * it shows a test-drive dialog, e-files through SkyClient, or accepts a printed package, and then
 * finalizes by saving aca.dat, archiving folders, making a backup and uploading the audit file.
 * RunForSuspendedSession repeats only the e-file and finalization steps. _efile zips aca.dat with
 * a manifest into a temporary transport file; if e-filing fails, it asks whether to save a
 * suspended session built from SuspendedSessionManager's static properties, which Run fills just
 * before calling it. All steps share the AuditFile.Instance and AcaDecisionTree.Instance
 * singletons.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;

namespace AcaPreparer
{
    public static class SubmissionProcessor
    {
        /// <summary>
        /// Returns true only after a test-drive run or after an e-filed or printed package has been
        /// finalized. It returns false when the form dialog returns null, the task list cannot be
        /// read back, e-filing fails, or the package is neither e-fileable nor printed.
        /// </summary>
        public static bool Run(AcaFile acaFile, List<AcaSupport.FilingForm> filingForms, AcaSupport.AcaDoc acaDoc, bool isCdArchiveIncluded, bool isFedSubmitted, bool isEmpSubmitted, Dictionary<string, bool> areStatesSubmitted)
        {
            // Update aca.dat
            AcaFile.UpdateAcaFile(
                    new AcaFile() { Document = AcaSupport.AcaDoc.Serialize(acaDoc) },
                    FileSystemManager.GetPath(FileSystemManager.BratalinDataFolder.Working, BratalinSettings.FileNames.DatabaseFileName)
            );

            Dictionary<AcaSupport.FilingForm, string> menuItemByFilingForm = null;
            // Skipping needs Ctrl and Shift held together with the Oem3 key at the moment Run
            // reads the keyboard; it also later bypasses the viewer, the crash audit save and the
            // draft copy.
            var skipFormGeneration = (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control &&
                                     (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift &&
                                     Keyboard.IsKeyDown(Key.Oem3);

            var taskListPath = FileSystemManager.GetPath(
                    FileSystemManager.BratalinDataFolder.Working,
                    BratalinSettings.FileNames.TaskXmlFileName
            );

            if (skipFormGeneration)
            {
                AcaSupport.Logger.Log("Skipping form gen...");

                // Every form maps to an empty menu item; a form listed twice would make
                // ToDictionary throw.
                menuItemByFilingForm = filingForms.ToDictionary(k => k, v => "");
            }
            else
            {
                // Generate forms.
                AcaSupport.Logger.Log("Generating forms...");
                // A null result ends Run with false; by then only aca.dat has been written.
                menuItemByFilingForm = new CreatingDatabaseWindow().ShowDialog(filingForms, acaDoc, "", isFedSubmitted, isEmpSubmitted);

                if (menuItemByFilingForm == null)
                {
                    return false;
                }
            }

            // Logs every form passed in, not only those the dialog returned.
            foreach (var form in filingForms)
            {
                AcaSupport.Logger.Log("Form generated: {0}.", form.LogicalForm.DisplayFormName.ToUpper());
            }

            // Populate the package.
            AcaDecisionTree.Instance.PopulatePackage(
                    System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).FileVersion,
                    acaDoc.AufVersion,
                    menuItemByFilingForm,
                    acaDoc.Company.Employees.Count,
                    acaDoc.Company.Employees.Count(e => e.AcdStatus == AcaSupport.AcdStatus.PendingEpo),
                    acaDoc.Company.Employees.Count(e => e.AcdStatus == AcaSupport.AcdStatus.PrintPending),
                    acaDoc.Company.Employees.Count(e => e.AcdStatus == AcaSupport.AcdStatus.EpoRejected),
                    acaDoc.Company.StateAleMemberInfos.ToDictionary(k => (string)k.Get("StateCode").ToString(), k => acaDoc.Company.Employees.Count(e => e.Get("DestinationState").ToString().Contains(k.Get("StateCode").ToString())))
            );

            // The state dictionary given to PopulatePackage counts, for each state code, the
            // employees whose DestinationState contains that code as a substring, so a destination
            // of "NJ,NY" counts for both NJ and NY; a repeated state code would make ToDictionary
            // throw.
            var localIni = new AcaSupport.Ini(BratalinSettings.Paths.ConfigIniFilePath);
            AcaSupport.Logger.Log("Creating viewer task list \"{0}\"...", taskListPath);

            // Removes any task list from an earlier run before a new one is created at the same
            // path.
            FileSystemManager.DeleteFile(taskListPath);
            AuditFile.Instance.CreateViewerTaskList(taskListPath);

            // The viewer is started with /cfg pointing at this same ini file, so the TaskFile
            // entry tells it where the task list is.
            localIni.WriteValue("CONFIG", "TaskFile", taskListPath);

            if (skipFormGeneration == false)
            {
                // Test-drive runs skip the crash audit save and the draft-folder copy.
                if (BratalinSettings.IsTestDrive == false)
                {
                    AcaSupport.Logger.Log("Saving crash audit file to \"{0}\"...", BratalinSettings.Paths.CrashAuditFilePath);

                    AuditFile.Instance.Save(BratalinSettings.Paths.CrashAuditFilePath);

                    FileSystemManager.SaveToDraftFolder();
                }

                string viewerArgs = string.Format("/GO /v {0} /cfg \"{1}\" /key {2}",
                        BratalinSettings.CommandLine.VendorCode,
                        BratalinSettings.Paths.ConfigIniFilePath,
                        BratalinSettings.CommandLine.EncryptionKey
                );

                // /reg is appended only when a registration value was given on the command line.
                if (string.IsNullOrEmpty(BratalinSettings.CommandLine.RegValue) == false)
                {
                    viewerArgs += string.Format(" /reg {0}",
                            BratalinSettings.CommandLine.RegValue
                    );
                }

                var viewerProc = new Process()
                {
                    StartInfo =
                    {
                        Arguments = viewerArgs,
                        WorkingDirectory = BratalinSettings.Locations.ApplicationFolder,
                        FileName = "viewer.exe",
                        WindowStyle = ProcessWindowStyle.Maximized,
                    }
                };

                AcaSupport.Logger.Log("Starting viewer...");
                AcaSupport.Logger.Log("    {0}", viewerProc.StartInfo.FileName);
                // The encryption key is masked in the log; the empty check is needed because
                // String.Replace throws on an empty search string.
                AcaSupport.Logger.Log("    {0}", string.IsNullOrEmpty(BratalinSettings.CommandLine.EncryptionKey)
                        ? viewerProc.StartInfo.Arguments
                        : viewerProc.StartInfo.Arguments.Replace(BratalinSettings.CommandLine.EncryptionKey, "****"));

                viewerProc.Start();
                // Blocks until the viewer exits, because the task list is read back right after
                // and must hold the viewer's results.
                viewerProc.WaitForExit();
            }
            else
            {
                AcaSupport.Logger.Log("Hacking task list for skip...");
                // In skip mode the task list is changed here instead of by the viewer, so the
                // read-back below still has input.
                AuditFile.Instance.HackTaskListForSkip(taskListPath);
            }

            // A task list that cannot be applied discards the current package and aborts with
            // false.
            if (AuditFile.Instance.UpdateFromViewerTaskList(taskListPath) == false)
            {
                AuditFile.Instance.ClearCurrentPackage();

                return false;
            }

            // Test-drive mode only shows the dialog, passing true when either e-file option is
            // selected, and returns true without e-filing, the second aca.dat save or the audit
            // upload.
            if (BratalinSettings.IsTestDrive)
            {
                if (AcaDecisionTree.Instance.IsEfileFederalSelected || AcaDecisionTree.Instance.IsEfileEmployeeSelected)
                {
                    new EfileTestDriveWindow() { Owner = PreparerWindow.Instance }.ShowDialog(true);
                }
                else
                {
                    new EfileTestDriveWindow() { Owner = PreparerWindow.Instance }.ShowDialog(false);
                }

                return true;
            }

            bool toContinue = false;

            AcaSupport.Logger.Log("Checking if current package is efileable...");

            if (AuditFile.Instance.CurrentPackage.IsEfileable)
            {
                AcaSupport.Logger.Log("Current package is efileable.");
                // Takes the first page name of each non-ALE primary form; each such form must have
                // at least one page name.
                var formPageNames = menuItemByFilingForm.Keys.Where(f => f.FilingFormType != AcaSupport.FilingFormType.ALE && f.LogicalForm.IsPrimary).Select(f => f.FormPageNames[0]).ToList();
                // Employee e-file wins: with both options selected fedId is 15, with only federal
                // it is 1, with neither it is 0.
                int        fedId     = AcaDecisionTree.Instance.IsEfileEmployeeSelected ? 15 : AcaDecisionTree.Instance.IsEfileFederalSelected ? 1 : 0;

                // Create header
                string     payloadFile = AuditFile.Instance.CurrentStatus.AefPath;
                EfileHeader header     = AcaPreparer.EfileHeaderBuilder.Run(acaDoc, fedId, payloadFile, formPageNames, isCdArchiveIncluded, AcaSupport.Entity.IsChangeTrackingEnabled, AcaDecisionTree.Instance.IsCompleteSelected);

                AcaSupport.Logger.Log("Creating efile header...");

                EfileHeaderWriter.Run(header);

                AcaSupport.Logger.Log("Writing audit file to \"{0}\"...", BratalinSettings.Paths.CrashAuditFilePath);

                // The audit file is saved again after the header is written and before e-filing
                // starts.
                AuditFile.Instance.Save(BratalinSettings.Paths.CrashAuditFilePath);

                string      afid         = "";
                decimal     invoiceTotal = 0.0m;
                AcaSupport.Logger.Log("Beginning efile process...");

                // These statics are set before _efile so that SaveSuspendedSession can store them
                // if e-filing fails and the user chooses to retry later.
                SuspendedSessionManager.IsCdArchiveIncluded = isCdArchiveIncluded;
                SuspendedSessionManager.IsFedSubmitted = isFedSubmitted;
                SuspendedSessionManager.IsEmpSubmitted = isEmpSubmitted;
                SuspendedSessionManager.FilingForms = filingForms;
                if (!_efile(out afid, out invoiceTotal))
                {
                    return false;
                }

                AcaSupport.Logger.Log("Updating audit file efile status...");
                // _efile returned true, so afid is not empty; Convert.ToInt32 still throws if it
                // is not numeric.
                AuditFile.Instance.UpdateEfileStatus(true, Convert.ToInt32(afid), invoiceTotal);
                AcaSupport.PasswordGenerator.UpdateAcaDoc(acaDoc, afid);

                AcaSupport.Logger.Log("Updating passwords...");

                toContinue = true;
            }
            else if (AuditFile.Instance.CurrentPackage.AnyPrintedSuccessfully)
            {
                AcaSupport.Logger.Log("Current package is printed successfully.");

                toContinue = true;
            }
            else
            {
                AcaSupport.Logger.Log("Current package is neither printed successfully not efileable.");
            }

            if (toContinue)
            {
                // Finalization: close the transaction, clear PREPARERMODE and update the registry.
                // aca.dat is then re-serialized, so it picks up the changes made by
                // PasswordGenerator.UpdateAcaDoc.
                AuditFile.Instance.CompleteCurrentTransaction();
                AuditFile.Instance.Dictionary["PREPARERMODE"] = "";

                AcaSupport.Prototypes.EmployeeRegistry.Update(acaDoc.Company);

                // Save aca.dat one more time
                acaFile.Document = AcaSupport.AcaDoc.Serialize(acaDoc);
                AcaFile.UpdateAcaFile(
                        acaFile,
                        FileSystemManager.GetPath(FileSystemManager.BratalinDataFolder.Working, BratalinSettings.FileNames.DatabaseFileName)
                );

                // The working files are copied to history before the draft folder is cleared.
                FileSystemManager.SaveToHistoryFolder();
                FileSystemManager.ClearDraftFolder();

                string refDbFile = FileSystemManager.GetPath(FileSystemManager.BratalinDataFolder.Working, BratalinSettings.FileNames.DatabaseFileName);
                AcaSupport.FileBackup.CopyFile(refDbFile, refDbFile + ".bak", false);

                // Upload failures are only logged; Run still returns true.
                try
                {
                    AcaSupport.Logger.Log("Uploading audit file...");

                    string aufContent = System.IO.File.ReadAllText(BratalinSettings.Paths.AuditFilePath);
                    var supportService = new com.bratalin.w2status.SupportServices();

                    string output = "";
                    // The MD5 of the audit text is sent along with the text itself.
                    supportService.StoreAuditFile("SUPPORT-SERVICE-KEY-PLACEHOLDER", AuditFile.Instance.FilingEin, AuditFile.Instance.FormType, AuditFile.Instance.FilingYear.ToString(), Hash.CreateMD5(aufContent), aufContent, ref output);

                    AcaSupport.Logger.Log("Success uploading audit file: {0}", output);
                }
                catch (Exception ex)
                {
                    AcaSupport.Logger.Log("Failed to upload audit file: {0}", ex.Message);
                }

                // Employee e-filing goes on to EacaWizard with the just-saved aca.dat.
                if (AcaDecisionTree.Instance.IsEfileEmployeeSelected)
                {
                    EacaWizard.Run(FileSystemManager.GetPath(FileSystemManager.BratalinDataFolder.Working, BratalinSettings.FileNames.DatabaseFileName), false);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Resumes at the e-file step. It reuses the existing header file and audit state, and does
        /// not save aca.dat first, generate forms, run the viewer or set the
        /// SuspendedSessionManager statics. If e-filing fails here, a saved session takes whatever
        /// values those statics hold.
        /// </summary>
        public static bool RunForSuspendedSession(AcaFile acaFile, List<AcaSupport.FilingForm> filingForms, AcaSupport.AcaDoc acaDoc, bool isCdArchiveIncluded, bool isFedSubmitted, bool isEmpSubmitted, Dictionary<string, bool> areStatesSubmitted)
        {
            AcaSupport.Logger.Log("Beginning efile process...");

            string      afid         = "";
            decimal     invoiceTotal = 0.0m;
            if (!_efile(out afid, out invoiceTotal))
            {
                return false;
            }

            AcaSupport.Logger.Log("Updating audit file efile status...");
            AuditFile.Instance.UpdateEfileStatus(true, Convert.ToInt32(afid), invoiceTotal);
            AcaSupport.PasswordGenerator.UpdateAcaDoc(acaDoc, afid);

            AcaSupport.Logger.Log("Updating passwords...");
            // Once e-filing succeeds, finalization runs directly, with no e-fileable or printed
            // check.
            AuditFile.Instance.CompleteCurrentTransaction();
            AuditFile.Instance.Dictionary["PREPARERMODE"] = "";

            AcaSupport.Prototypes.EmployeeRegistry.Update(acaDoc.Company);

            // Save aca.dat one more time
            acaFile.Document = AcaSupport.AcaDoc.Serialize(acaDoc);
            AcaFile.UpdateAcaFile(
                    acaFile,
                    FileSystemManager.GetPath(FileSystemManager.BratalinDataFolder.Working, BratalinSettings.FileNames.DatabaseFileName)
            );

            FileSystemManager.SaveToHistoryFolder();
            FileSystemManager.ClearDraftFolder();

            string refDbFile = FileSystemManager.GetPath(FileSystemManager.BratalinDataFolder.Working, BratalinSettings.FileNames.DatabaseFileName);
            // Keeps a .bak copy of aca.dat next to the working file.
            AcaSupport.FileBackup.CopyFile(refDbFile, refDbFile + ".bak", false);

            // As in Run, an upload failure is logged and does not change the result.
            try
            {
                AcaSupport.Logger.Log("Uploading audit file...");

                string aufContent = System.IO.File.ReadAllText(BratalinSettings.Paths.AuditFilePath);
                var supportService = new com.bratalin.w2status.SupportServices();

                string output = "";
                supportService.StoreAuditFile("SUPPORT-SERVICE-KEY-PLACEHOLDER", AuditFile.Instance.FilingEin, AuditFile.Instance.FormType, AuditFile.Instance.FilingYear.ToString(), Hash.CreateMD5(aufContent), aufContent, ref output);

                AcaSupport.Logger.Log("Success uploading audit file: {0}", output);
            }
            catch (Exception ex)
            {
                AcaSupport.Logger.Log("Failed to upload audit file: {0}", ex.Message);
            }

            if (AcaDecisionTree.Instance.IsEfileEmployeeSelected)
            {
                EacaWizard.Run(FileSystemManager.GetPath(FileSystemManager.BratalinDataFolder.Working, BratalinSettings.FileNames.DatabaseFileName), false);
            }

            return true;
        }

        /// <summary>
        /// Returns true only when SkyClient returns a non-empty afid. An empty afid or any
        /// exception logs the problem, asks the user about saving a suspended session and returns
        /// false. The transport zip gets a fresh GUID name in the temp folder and is deleted in
        /// finally either way.
        /// </summary>
        private static bool _efile(out string afid, out decimal invoiceAmount)
        {
            afid = "";
            invoiceAmount = 0.0m;
            string transportPath = Path.Combine(Path.GetTempPath(), System.Guid.NewGuid().ToString() + ".zip");
            try
            {
                _setupTransportFile(transportPath, FileSystemManager.GetPath(FileSystemManager.BratalinDataFolder.Working, BratalinSettings.FileNames.DatabaseFileName));

                var clientSettings = new Bratalin.Efile.Cloud.SkyClientApi.ClientSettings(
                        new Bratalin.Efile.Cloud.SkyClientApi.Action<string>(_log),
                        BratalinSettings.Paths.ConfigIniFilePath,
                        BratalinSettings.Paths.ResponseFilePath,
                        BratalinSettings.CommandLine.VendorCode,
                        FileSystemManager.GetPath(FileSystemManager.BratalinDataFolder.Working, BratalinSettings.FileNames.HeaderFileName),
                        transportPath,
                        BratalinSettings.CommandLine.EncryptionKey
                );

                AcaSupport.Logger.Log("Launching SkyClient...");
                Bratalin.Efile.Cloud.SkyClientApi.Launcher.RunSkyClient(clientSettings, ref afid, ref invoiceAmount);
                // Reset runs only when RunSkyClient returns without throwing.
                Bratalin.Efile.Cloud.SkyClientApi.BackgroundThread.Instance.Reset();

                if (string.IsNullOrEmpty(afid))
                {
                    AskUserIfTheyWantToSaveSession();
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                AcaSupport.Logger.Log($"An error ocurred: {ex.Message}");
                AskUserIfTheyWantToSaveSession();
                return false;
            }
            finally
            {
                if (File.Exists(transportPath))
                {
                    // A failed delete is swallowed by _attempt so that it cannot replace the
                    // method's result.
                    _attempt(() => File.Delete(transportPath));
                }
            }
        }

        /// <summary>
        /// Yes stores a suspended session and No removes any existing one; the box offers only
        /// these two buttons.
        /// </summary>
        private static void AskUserIfTheyWantToSaveSession()
        {
            var result = System.Windows.Forms.MessageBox.Show("eFile process was cancelled or failed.  Do you want to try again later?", "Closing",
                System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Warning);

            if (result == System.Windows.Forms.DialogResult.Yes)
            {
                AcaSupport.Logger.Log("User chose to save session");
                SaveSuspendedSession();
            }
            else if (result == System.Windows.Forms.DialogResult.No)
            {
                AcaSupport.Logger.Log("User chose to NOT save session");
                SuspendedSessionManager.RemoveSuspendedSession();
            }
        }

        /// <summary>
        /// Copies the working files to the draft folder, then writes session data that combines
        /// SuspendedSessionManager's statics with the current decision-tree selections. Any
        /// failure, including a false return from CreateSuspendedSession, shows an error box and
        /// leaves SaveSuspendedSession false.
        /// </summary>
        private static void SaveSuspendedSession()
        {
            try
            {
                AcaSupport.Logger.Log("Saving session file for later use");

                FileSystemManager.SaveToSuspendedSessionToDraftFolder();

                var sessionWriteSuccess = SuspendedSessionManager.CreateSuspendedSession(new SuspendedSessionData
                {
                    IsCdArchiveIncluded = SuspendedSessionManager.IsCdArchiveIncluded,
                    IsFedSubmitted = SuspendedSessionManager.IsFedSubmitted,
                    IsEmpSubmitted = SuspendedSessionManager.IsEmpSubmitted,
                    FilingForms = SuspendedSessionManager.FilingForms,
                    IsCompleteSelected = AcaDecisionTree.Instance.IsCompleteSelected,
                    IsEfileFederalSelected = AcaDecisionTree.Instance.IsEfileFederalSelected,
                    IsPrintFederalSelected = AcaDecisionTree.Instance.IsPrintFederalSelected,
                    IsEfileEmployeeSelected = AcaDecisionTree.Instance.IsEfileEmployeeSelected,
                    IsPrintEmployeeSelected = AcaDecisionTree.Instance.IsPrintEmployeeSelected,
                    IsPrintEmployerSelected = AcaDecisionTree.Instance.IsPrintEmployerSelected,
                });
                if (!sessionWriteSuccess)
                {
                    throw new Exception("Could not write to file");
                }

                SuspendedSessionManager.SaveSuspendedSession = true;
                AcaSupport.Logger.Log($"Session file created successfully (Written to {SuspendedSessionManager.SuspendedSessionFilePath})");
            }
            catch (Exception ex)
            {
                AcaSupport.Logger.Error("An error occurred while trying to write to the suspended session file", ex);

                MessageBox.Show("An error occurred while trying to write to the suspended session file", "Error", MessageBoxButton.OK, MessageBoxImage.Error);

                SuspendedSessionManager.SaveSuspendedSession = false;
            }
        }

        /// <summary>
        /// Builds the transport archive: an outer zip holding File_1.zip, a nested zip that
        /// contains the payload under its bare file name, and Manifest.xml, which names that
        /// payload. The temporary nested zip and manifest files are deleted in finally.
        /// </summary>
        private static void _setupTransportFile(string transportPath, string payloadPath)
        {
            AcaSupport.Logger.Log("Clearing temporary transport file...");
            if (File.Exists(transportPath))
            {
                // Clears any existing file so that ZipFile.Create starts a new archive.
                File.Delete(transportPath);
            }

            AcaSupport.Logger.Log("Creating temporary transport file...");
            var zip = ICSharpCode.SharpZipLib.Zip.ZipFile.Create(transportPath);
            ICSharpCode.SharpZipLib.Zip.ZipFile fileZip = null;
            string tempFile1Location = "";
            string tempManifestLocation = "";
            try
            {
                // Any File_1.zip entry found in the outer archive is copied out to the temporary
                // file first.
                var file1Entry = zip.GetEntry("File_1.zip");
                tempFile1Location = Path.Combine(Path.GetTempPath(), System.Guid.NewGuid().ToString() + ".tmp");
                tempManifestLocation = _getManifestFile(Path.GetFileName(payloadPath));

                using (FileStream nestedZipFileStream = File.Create(tempFile1Location))
                {
                    if (file1Entry != null)
                    {
                        using (Stream inputStream = zip.GetInputStream(file1Entry))
                        {
                            byte[] buffer = new byte[4096];
                            ICSharpCode.SharpZipLib.Core.StreamUtils.Copy(inputStream, nestedZipFileStream, buffer);
                            nestedZipFileStream.Flush();
                        }
                    }
                }
                
                // Create starts a new archive at the temporary path, and the payload is added
                // under its file name without a directory, matching the manifest's f1 value.
                fileZip = ICSharpCode.SharpZipLib.Zip.ZipFile.Create(tempFile1Location);
                fileZip.BeginUpdate();
                fileZip.Add(payloadPath, Path.GetFileName(payloadPath));
                fileZip.CommitUpdate();
                fileZip.Close();

                // Both entries are added in one update and written by CommitUpdate.
                zip.BeginUpdate();
                zip.Add(tempFile1Location, "File_1.zip");
                zip.Add(tempManifestLocation, "Manifest.xml");
                zip.CommitUpdate();
                zip.Close();
            }
            finally
            {
                // Cleanup runs even after an exception; each delete or close goes through
                // _attempt, so a second Close on an already closed archive cannot throw out of
                // finally.
                if (File.Exists(tempFile1Location))
                {
                    _attempt(() => File.Delete(tempFile1Location));
                }
                if (File.Exists(tempManifestLocation))
                {
                    _attempt(() => File.Delete(tempManifestLocation));
                }
                if (zip != null)
                {
                    _attempt(() => zip.Close());
                }
                if (fileZip != null)
                {
                    _attempt(() => fileZip.Close());
                }
            }
        }

        /// <summary>
        /// For a payload named x.dat, the text is a Manifest element containing File_1.zip and then
        /// f1, with x.dat on its own line inside f1. It is written to a new GUID-named .tmp file in
        /// the temp folder, which _setupTransportFile deletes.
        /// </summary>
        private static string _getManifestFile(string payloadFileName)
        {
            string manifest = string.Format(@"<Manifest>
	<File_1.zip>
		<f1>
		{0}
		</f1>
	</File_1.zip>
</Manifest>
", payloadFileName);

            string manifestLocation = Path.Combine(Path.GetTempPath(), System.Guid.NewGuid().ToString() + ".tmp");
            System.IO.File.WriteAllText(manifestLocation, manifest);

            return manifestLocation;
        }

        /// <summary>
        /// Runs an action and reports success as a bool, turning any exception into false; the
        /// callers in this class ignore the result.
        /// </summary>
        private static bool _attempt(Action action)
        {
            try
            {
                action();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Matches SkyClient's Action&lt;string&gt; callback so that its messages go to the
        /// preparer log.
        /// </summary>
        private static void _log(string text)
        {
            AcaSupport.Logger.Log(text);
        }
    }
}
