/*
 * Saves a session's filing choices as JSON in the draft data folder and later restores them to
 * rerun submission. The path pieces are built lazily and cached in static fields.
 * DetectSuspendedSession reports a session only when the file exists and the audit-file flag is
 * set. LoadSuspendedSession reads the file through DeserializeSuspendedSession, copies the saved
 * choices into the shared decision tree, and reruns submission. Only when submission succeeds does
 * it call RemoveSuspendedSession, which clears the flag and deletes the file.
 * CreateSuspendedSession writes the file, and the static flags carry state between these steps and
 * the rest of the program.
 */
using AcaSupport;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json;

namespace AcaPreparer
{
    public static class SuspendedSessionManager
    {
        /// <summary>
        /// Each of these three fields is filled by its getter the first time it is read as null or
        /// empty, and the cached value is returned after that.
        /// </summary>
        private static string _suspendedSessionFolder;
        private static string _suspendedSessionFileName;
        private static string _suspendedSessionPath;
        /// <summary>
        /// LoadSuspendedSession clears this flag on success and on the failure branch where the
        /// session is not saved again; it stays true when SaveSuspendedSession is set.
        /// </summary>
        public static bool CurrentlyUsingSuspendedSession { get; set; }
        /// <summary>
        /// Read after a failed rerun to choose between closing the window (session kept) and
        /// reopening the wizard.
        /// </summary>
        public static bool SaveSuspendedSession { get; set; }

        public static bool IsCdArchiveIncluded { get; set; }

        public static bool IsFedSubmitted { get; set; }

        public static bool IsEmpSubmitted { get; set; }

        public static List<FilingForm> FilingForms { get; set; }

        public static string SuspendedSessionFolder
        {
            get
            {
                if (string.IsNullOrEmpty(_suspendedSessionFolder))
                {
                    _suspendedSessionFolder = FileSystemManager.GetRootPath(FileSystemManager.BratalinDataFolder.Draft);
                }
                return _suspendedSessionFolder;
            }
        }

        public static string SuspendedSessionFileName
        {
            get
            {
                if (string.IsNullOrEmpty(_suspendedSessionFileName))
                {
                    _suspendedSessionFileName = "SuspendedSessionData.sss";
                }
                return _suspendedSessionFileName;
            }
        }

        public static string SuspendedSessionFilePath
        {
            get
            {
                if (string.IsNullOrEmpty(_suspendedSessionPath))
                {
                    // Reading this builds both parts first, so the path is the draft root path
                    // joined with SuspendedSessionData.sss.
                    _suspendedSessionPath = Path.Combine(SuspendedSessionFolder, SuspendedSessionFileName);
                }

                return _suspendedSessionPath;
            }
        }

        /// <summary>
        /// Restores the saved selections and reruns submission. Returns true only when submission
        /// finishes; only then are the file and flag removed. A null or unreadable file shows an
        /// error and then the wizard, and returns false.
        /// </summary>
        public static bool LoadSuspendedSession(PreparerWindow preparerWindow)
        {
            SuspendedSessionData data = DeserializeSuspendedSession();

            if (data == null)
            {
                Logger.Log("Suspended Session is either missing or corrupted");
                MessageBox.Show("Could not load the suspended session", "Failed to Load Suspended Session", MessageBoxButton.OK, MessageBoxImage.Error);
                preparerWindow.Show();
                return false;
            }

            // The six saved selections overwrite the current values on the shared AcaDecisionTree
            // instance before submission is rerun.
            AcaDecisionTree.Instance.IsCompleteSelected = data.IsCompleteSelected;
            AcaDecisionTree.Instance.IsEfileFederalSelected = data.IsEfileFederalSelected;
            AcaDecisionTree.Instance.IsPrintFederalSelected = data.IsPrintFederalSelected;
            AcaDecisionTree.Instance.IsEfileEmployeeSelected = data.IsEfileEmployeeSelected;
            AcaDecisionTree.Instance.IsPrintEmployeeSelected = data.IsPrintEmployeeSelected;
            AcaDecisionTree.Instance.IsPrintEmployerSelected = data.IsPrintEmployerSelected;

            // The saved forms and the submitted and archive flags come from the file, while the
            // ACA file and document come from the open preparer window; the last argument is
            // passed as null.
            if (SubmissionProcessor.RunForSuspendedSession(
                    preparerWindow.AcaFile,
                    data.FilingForms,
                    preparerWindow.AcaDoc,
                    data.IsCdArchiveIncluded,
                    data.IsFedSubmitted,
                    data.IsEmpSubmitted,
                    null))
            {
                preparerWindow.IsComplete = true;
                // Outside test drive, the decision tree is replaced with a fresh instance and the
                // dashboard is shown before the preparer window closes; in test drive the window
                // only closes.
                if (!BratalinSettings.IsTestDrive)
                {
                    AcaDecisionTree.Instance = new AcaDecisionTree(
                        AuditFile.Instance,
                        App.ShowServiceUnavailableWindow,
                        ListManager.Instance.Lists["DestinationStates"]);
                    App.ShowDashboardWindow(preparerWindow.AcaFile, preparerWindow.AcaDoc);
                }
                preparerWindow.Close();
                // Cleanup runs after the window closes; if the delete fails,
                // RemoveSuspendedSession shows an error, but this method still returns true.
                RemoveSuspendedSession();
                CurrentlyUsingSuspendedSession = false;
                Logger.Log("Suspended Session load succeeded");
                return true;
            }
            else
            {
                // When SaveSuspendedSession is set, the window closes and
                // CurrentlyUsingSuspendedSession stays true; otherwise the wizard reopens at
                // process step 4 and the flag is cleared.
                if (SaveSuspendedSession)
                {
                    preparerWindow.Close();
                    Logger.Log("Suspended Session loaded, but process was closed out before finishing and user chose to save the session again");
                }
                else
                {
                    preparerWindow.Vm.CurrentStep = preparerWindow.GetProcessStep(4);
                    preparerWindow.Visibility = Visibility.Visible;
                    preparerWindow.Show();
                    Logger.Log("Suspended Session loaded, but the process was closed before finishing and user chose not to save session again");
                    CurrentlyUsingSuspendedSession = false;
                }
                return false;
            }
        }

        /// <summary>
        /// Check if the file exists and the suspended session setting is on; if so, then suspended session was used previously
        /// </summary>
        public static bool DetectSuspendedSession()
        {
            // Both conditions are needed: a file without the audit flag, or the flag without the
            // file, counts as no session, and both values are logged.
            if (File.Exists(SuspendedSessionFilePath) && AuditFile.Instance.SuspendedSession)
            {
                return true;
            }
            else
            {
                Logger.Log($"Suspended Session file found: {File.Exists(SuspendedSessionFilePath)} | SuspendedSession setting value: {AuditFile.Instance.SuspendedSession}");
                return false;
            }
        }

        public static string ReadSuspendedSessionFile()
        {
            // ReadAllText throws when the file is missing; DeserializeSuspendedSession catches
            // that and returns null.
            string jsonContents = File.ReadAllText(SuspendedSessionFilePath);
            return jsonContents;
        }

        public static bool CreateSuspendedSession(SuspendedSessionData data)
        {
            try
            {
                // CreateText overwrites any existing file, so a new save replaces the earlier
                // session; any write error is logged and reported as false instead of thrown.
                using (StreamWriter writer = File.CreateText(SuspendedSessionFilePath))
                {
                    string jsonStr = JsonConvert.SerializeObject(data);
                    writer.WriteLine(jsonStr);
                }

                Logger.Log($"Successfully wrote to file at \"{SuspendedSessionFilePath}\"");
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error($"Could not write to file at \"{SuspendedSessionFilePath}\"", ex);
                return false;
            }
        }

        public static SuspendedSessionData DeserializeSuspendedSession()
        {
            try
            {
                string jsonStr = ReadSuspendedSessionFile();

                // An empty file returns null, which LoadSuspendedSession treats the same as a
                // missing or corrupted session.
                if (string.IsNullOrEmpty(jsonStr))
                {
                    return null;
                }

                SuspendedSessionData data = JsonConvert.DeserializeObject<SuspendedSessionData>(jsonStr);
                return data;
            }
            catch (FileNotFoundException ex)
            {
                Logger.Error($"Could not find file at \"{SuspendedSessionFilePath}\"", ex);
                return null;
            }
            catch (Exception ex)
            {
                Logger.Error($"An error occurred while trying to read or deserialize contents of file located at \"{SuspendedSessionFilePath}\"", ex);
                return null;
            }
        }

        public static void RemoveSuspendedSession()
        {
            try
            {
                // The audit flag is cleared before the delete, so it stays false even if
                // File.Delete throws; any exception is logged and shown to the user but not
                // rethrown.
                AuditFile.Instance.SuspendedSession = false;
                File.Delete(SuspendedSessionFilePath);
                Logger.Log($"Successfully removed suspended session and file at \"{SuspendedSessionFilePath}\"");
            }
            catch (Exception ex)
            {
                Logger.Error($"Couldn't find file at \"{SuspendedSessionFilePath}\"", ex);
                MessageBox.Show($"Couldn't find file at \"{SuspendedSessionFilePath}\"", "File Not Found", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
