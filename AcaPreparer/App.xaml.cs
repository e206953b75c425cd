using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using AcaSupport;

namespace AcaPreparer
{
    /// <summary>
    /// The start of the program, run by the payroll program with
    /// "/cfg &lt;config.ini&gt; /v &lt;vendor code&gt; /key &lt;company ini key&gt; [/reg &lt;value&gt;]": the settings,
    /// the prerequisites, the filing's audit file and its year, the decision tree, the working
    /// folder and the company's document; then the dashboard for a company that has filed or
    /// printed copies, else the preparer wizard.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            BratalinSettings.Initialize();

            while (!PrerequisiteManager.Verify())
            {
                if (new PrerequisitesFailedWindow().ShowDialog(PrerequisiteManager.Prerequisite_Identifier, PrerequisiteManager.GetDownloadLink()) != true)
                {
                    Shutdown();
                    return;
                }
            }

            // The audit file's name holds the year and form, which config.ini gives until the
            // audit file is read.
            bool isNewFiling = !loadAuditFile();
            BratalinSettings.UpdateFromAuditFile(AuditFile.Instance);
            if (!checkYearAndDates())
            {
                Shutdown();
                return;
            }

            // The splash stays on top, so it comes after the year guards' dialogs.
            DashboardLoadingWindow.ShowLoading();

            // The entity classes and lists (ListManager.Instance) are those of the run-as year.
            EntityDefManager.RunAsYear = BratalinSettings.RunAsYear;
            AcaDecisionTree.Instance = new AcaDecisionTree(AuditFile.Instance, ShowServiceUnavailableWindow, ListManager.Instance.Lists["DestinationStates"]);

            // The last run ended in Start Over (StartOver.Run): its audit file is put aside and
            // the filing begins anew.
            if (!isNewFiling && AcaDecisionTree.Instance.IsStartOver())
            {
                FileSystemManager.ObscureAuditFile(BratalinSettings.Paths.AuditFilePath);
                AuditFile.Instance = newAuditFile();
                AcaDecisionTree.Instance.AuditFile = AuditFile.Instance;
                isNewFiling = true;
            }

            if (isNewFiling)
            {
                // The company files are copied into the working folder as into a folder, so it
                // must exist (on a first run it does not).
                Directory.CreateDirectory(BratalinSettings.Locations.WorkingCopyFolder);
                FileSystemManager.SetUpNewWorkingFolder(true);
            }
            else
                FileSystemManager.Reload();

            var companyIni = new CompanyIni(FileSystemManager.GetPath(FileSystemManager.BratalinDataFolder.Working, BratalinSettings.FileNames.CompanyEiniFileName));
            BratalinSettings.UpdateFromCompanyIni(companyIni);
            BratalinSettings.UpdateCompanyIniPathInConfigIni(companyIni);

            AcaFile acaFile;
            if (isNewFiling)
            {
                // The import ends with the importer's FinalizeImport; the company's own details
                // come from the company ini.
                var importer = BratalinSettings.FormSeries.Letter == "B" ? (AufImporterBase)new AcaSupport.F1095B.AufImporter() : new AcaSupport.F1095C.AufImporter();
                var importedDoc = importer.Import(BratalinSettings.ConfigIni.ImportFilePath, BratalinSettings.CommandLine.VendorCode);
                CompanyIni.UpdateCompanyEntity(importedDoc.Company);
                acaFile = AcaFile.CreateAcaFile(importedDoc);
            }
            else
                acaFile = AcaFile.Load(AuditFile.Instance.CurrentStatus.AefPath);

            if (!PromoManager.GetArePromosDisabled())
                PromoManager.Start();

            // An e-file the user chose to try again later (SubmissionProcessor) is resumed first;
            // else a company with copies goes to the dashboard, whose document is read here, under
            // the splash (the wizard reads its own from acaFile).
            bool isSuspendedSession = SuspendedSessionManager.DetectSuspendedSession();
            var dashboardDoc = !isSuspendedSession && AuditFile.Instance.CurrentStatus.Copies.Any() ? AcaDoc.Deserialize(acaFile.Document) : null;

            DashboardLoadingWindow.HideLoading();

            if (dashboardDoc != null)
                ShowDashboardWindow(acaFile, dashboardDoc);
            else
                ShowPreparerWindow(acaFile, PreparerMode.Filing, isSuspendedSession);
        }

        /// <summary>
        /// Loads the filing's audit file into AuditFile.Instance: the draft copy of an unfinished
        /// run (.taf, then the crash copy .caf) before the filed history (.aaf). False when there is
        /// none: a first filing, with a new audit file.
        /// </summary>
        private static bool loadAuditFile()
        {
            var path = new[] { BratalinSettings.Paths.TemporaryAuditFilePath, BratalinSettings.Paths.CrashAuditFilePath, BratalinSettings.Paths.AuditFilePath }
                .FirstOrDefault(File.Exists);
            if (path == null)
            {
                AuditFile.Instance = newAuditFile();
                return false;
            }

            Logger.Log("Loading audit file \"{0}\"...", path);
            AuditFile.Instance = AuditFileDLL.AuditFile.Load(path);
            return true;
        }

        private static AuditFileDLL.AuditFile newAuditFile()
        {
            var auditFile = new AuditFileDLL.AuditFile
            {
                FilingYear = BratalinSettings.ConfigIni.Year,
                FormType = BratalinSettings.ConfigIni.Form,
                FilingEin = BratalinSettings.ConfigIni.Ein,
                VendorCode = BratalinSettings.CommandLine.VendorCode
            };
            auditFile.Transactions.Add(new AuditFileDLL.Transaction());
            return auditFile;
        }

        /// <summary>
        /// The year guards: a year older than this version supports, or one whose forms are not
        /// approved yet (newer), runs as the nearest supported year only if the user goes on; a
        /// report period outside config.ini's year, or not a full year, is pointed out. False when
        /// the user closes the program.
        /// </summary>
        private static bool checkYearAndDates()
        {
            int year = BratalinSettings.FilingYear;
            if (year < SupportedYears.Instance.Min() && new FilingYearBlockedWindow().ShowDialog(year) != true)
                return false;
            if (year > SupportedYears.Instance.Max() && new PrintingYearBlockedWindow().ShowDialog(year) != true)
                return false;

            var config = BratalinSettings.ConfigIni;
            string formName = BratalinSettings.FormSeries.DisplayFormSetName;
            if (config.StartDate.Year != config.Year || config.EndDate.Year != config.Year)
                new YearDateMismatchWindow().ShowDialog(config.Year, config.StartDate, config.EndDate, formName);
            else if (config.StartDate != new DateTime(config.Year, 1, 1) || config.EndDate != new DateTime(config.Year, 12, 31))
                new DateNotAFullYearWindow().ShowDialog(config.StartDate, config.EndDate, formName);
            return true;
        }

        /// <summary>
        /// Opens the wizard on the company's document in the given mode (the decision tree files
        /// in the same mode). For a suspended session the wizard stays hidden while the session's
        /// e-file is resumed; it is shown again only if that does not finish.
        /// </summary>
        public static void ShowPreparerWindow(AcaFile acaFile, PreparerMode mode, bool isSuspendedSession)
        {
            AcaDecisionTree.Instance.Mode = (DecisionMode)Enum.Parse(typeof(DecisionMode), mode.ToString());
            var window = new PreparerWindow(acaFile, mode);
            setMainWindow(window);
            if (isSuspendedSession)
            {
                SuspendedSessionManager.CurrentlyUsingSuspendedSession = true;
                SuspendedSessionManager.LoadSuspendedSession(window);
            }
            else
            {
                window.Show();
            }
        }

        public static void ShowDashboardWindow(AcaFile acaFile, AcaDoc acaDoc)
        {
            var window = new DashboardWindow(acaFile, acaDoc);
            setMainWindow(window);
            window.Show();
        }

        /// <summary>
        /// The program ends when the window shown last (the dashboard or the wizard) is closed.
        /// </summary>
        private static void setMainWindow(Window window)
        {
            Current.MainWindow = window;
            Current.ShutdownMode = ShutdownMode.OnMainWindowClose;
        }

        /// <summary>
        /// The status service could not be reached (AcaDecisionTree).
        /// </summary>
        public static void ShowServiceUnavailableWindow()
        {
            // The splash (on top) would cover the message.
            DashboardLoadingWindow.HideLoading();
            new ServiceUnavailableWindow().ShowDialog();
        }

        /// <summary>
        /// The settings and the wizard's company (Ctrl+Shift+P); one window at a time.
        /// </summary>
        public static void ShowApplicationStateWindow()
        {
            if (ApplicationStateWindow.Instance == null)
                new ApplicationStateWindow().Show();
            else
                ApplicationStateWindow.Instance.Activate();
        }

        /// <summary>
        /// An error nothing handled: OK goes on in the open window; Cancel, or an error while no
        /// window is open (the start), ends the program.
        /// </summary>
        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            Logger.Error("Unhandled exception", e.Exception);
            DashboardLoadingWindow.HideLoading();
            e.Handled = true;
            if (new InternalErrorWindow(e.Exception).ShowDialog() != true || Windows.Count == 0)
                Shutdown(1);
        }
    }
}
