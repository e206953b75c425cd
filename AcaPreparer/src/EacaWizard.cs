using System.Diagnostics;
using System.IO;
using AcaSupport;

namespace AcaPreparer
{
    /// <summary>
    /// Starts the e-ACA wizard (w2emailwizard.exe in the application folder), an outside program: it
    /// delivers the employees' forms electronically, each opened with the employee's password, or, for
    /// a password lookup, shows the employees' passwords. It reads the database named in its config
    /// file (e1095-B|CConfig.ini, written beside the database) and is waited for.
    /// </summary>
    public static class EacaWizard
    {
        public static void Run(string aefPath, bool isPasswordLookup)
        {
            var wizardPath = BratalinSettings.Paths.EacaWizardFilePath;
            if (!File.Exists(wizardPath))
            {
                Logger.Log("The e-ACA wizard \"{0}\" is not installed.", wizardPath);
                return;
            }

            var wizardConfigPath = Path.Combine(Path.GetDirectoryName(aefPath), BratalinSettings.FileNames.EacaWizardConfigFileName);
            var wizardConfig = new AcaSupport.Ini(wizardConfigPath);
            wizardConfig.WriteValue("CONFIG", "DatabaseFile", aefPath);
            wizardConfig.WriteValue("CONFIG", "Mode", isPasswordLookup ? "PasswordLookup" : "Deliver");
            wizardConfig.WriteValue("CONFIG", "ConfigFile", BratalinSettings.Paths.ConfigIniFilePath);

            Logger.Log("Starting e-ACA wizard \"{0}\" for \"{1}\"...", wizardPath, aefPath);
            using (var wizard = Process.Start(new ProcessStartInfo(wizardPath)
            {
                Arguments = string.Format("/cfg \"{0}\" /v {1} /key {2}", wizardConfigPath, BratalinSettings.CommandLine.VendorCode, BratalinSettings.CommandLine.EncryptionKey),
                WorkingDirectory = BratalinSettings.Locations.ApplicationFolder
            }))
            {
                wizard.WaitForExit();
            }
        }
    }
}
