using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using AcaSupport;

namespace AcaPreparer
{
    /// <summary>
    /// Opens the program's help in the browser. The help file (BratalinSettings.Paths.HelpFilePath,
    /// acahelp.dat beside the program) holds one topic a line, "id&lt;TAB&gt;url"; a topic it does
    /// not hold opens the "Default" line.
    /// </summary>
    public static class HelpIntegration
    {
        public const string DefaultId = "Default";

        /// <summary>
        /// F1 within element opens the topic named by its class ("CompanyUi", "EmployeeUi",
        /// "StatePageUiBase" ...). With handled, the key stops there, so an enclosing hooked
        /// element does not open its topic too.
        /// </summary>
        public static void HookUiHelp(UIElement element, bool handled = false)
        {
            element.KeyDown += (sender, e) =>
            {
                if (e.Key != Key.F1)
                    return;
                OpenIdUrl(element.GetType().Name);
                if (handled)
                    e.Handled = true;
            };
        }

        /// <summary>
        /// Opens the help topic id.
        /// </summary>
        public static void OpenIdUrl(string id)
        {
            var path = BratalinSettings.Paths.HelpFilePath;
            if (!File.Exists(path))
            {
                Logger.Log("Help: no help file {0}.", path);
                return;
            }
            var topics = File.ReadAllLines(path)
                .Select(line => line.Split('\t'))
                .Where(fields => fields.Length > 1)
                .ToLookup(fields => fields[0].Trim(), fields => fields[1].Trim(), StringComparer.OrdinalIgnoreCase);

            var url = topics[id ?? ""].Concat(topics[DefaultId]).FirstOrDefault();
            if (url != null)
                OpenHyperlink(url);
            else
                Logger.Log("Help: no topic {0} in {1}.", id, path);
        }

        /// <summary>
        /// Opens url with the program the system has for it (the browser for a web address).
        /// </summary>
        public static void OpenHyperlink(string url)
        {
            if (string.IsNullOrEmpty(url))
                return;
            try
            {
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                Logger.Error("Help: could not open " + url, ex);
            }
        }
    }
}
