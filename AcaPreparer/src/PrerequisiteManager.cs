/*
 * Makes sure a native prerequisite can be used by the current process, with Verify trying three
 * paths in turn: probe the checker DLL; run a local installer and probe again; or download the
 * installer, run it, restore the directory and probe again. Static fields carry state between the
 * steps: Verify records the starting working directory, Download may change the working directory
 * and the installer's name, and Install runs whatever name _exeName holds. Relative file names
 * everywhere resolve against the current directory, so Verify restores it in a finally block.
 * Process bitness picks the x86 or x64 file names and download link.
 */
using System;
using System.Diagnostics;
using System.IO;
using AcaSupport;

namespace AcaPreparer
{
    public static class PrerequisiteManager
    {
        /// <summary>
        /// If TEMP is unset this is null, Path.Combine in Download throws inside its catch, and the
        /// download is reported as failed.
        /// </summary>
        static readonly string _tempDirectory = Environment.GetEnvironmentVariable("TEMP");
        public const string PreReqCheck_DllName = "PreReqCheck140";

        public const string Prerequisite_ExeName = "vc_redist";
        public const string Prerequisite_ExeArgs = "/install /passive /norestart";
        
        public const string Prerequisite_Identifier = @"Microsoft Visual C++ Redistributable for Visual Studio 2015-2019";
        public const string Prerequisite_x86_DownloadUrl = @"https://aka.ms/vs/16/release/vc_redist.x86.exe";
        public const string Prerequisite_x64_DownloadUrl = @"https://aka.ms/vs/16/release/vc_redist.x64.exe";

        /// <summary>
        /// Set at the start of each Verify; Download and RestoreCurrentDirectory read it, so they
        /// depend on Verify having run first.
        /// </summary>
        static string _originalCurrentDirectory;
        /// <summary>
        /// Verify resets it to null so Install falls back to the default name; Download replaces it
        /// with the name it actually produced, such as "vc_redist.x64 (1).exe", which the next
        /// Install then runs.
        /// </summary>
        static string _exeName;

        public static bool Verify()
        {
            _originalCurrentDirectory = Environment.CurrentDirectory;
            _exeName = null;
            
            Logger.Log($"Verifying {(Environment.Is64BitProcess ? 64 : 32)}-bit prerequisite: {Prerequisite_Identifier}");

            // The && chains short-circuit, so each later path runs only when the earlier ones
            // failed. In the last path RestoreCurrentDirectory sits between Install and Load
            // because Download may leave the working directory at TEMP, where the installer was
            // renamed, while Load looks for the checker DLL in the original directory.
            try
            {
                if (Load())
                {
                    Logger.Log("Prerequisite is already installed and has been loaded successfully.");

                    return true;
                }
                else if (Install() &&
                    Load())
                {
                    Logger.Log("Prerequisite has been installed and loaded successfully.");

                    return true;
                }
                else if (Download() &&
                    Install() &&
                    RestoreCurrentDirectory() &&
                    Load())
                {
                    Logger.Log("Prerequisite has been downloaded, installed and loaded successfully.");

                    return true;
                }
                else
                {
                    Logger.Log("Prerequisite has failed to download, install or load.");

                    return false;
                }
            }
            finally
            {
                // Puts the directory back even when a step throws, for example if Process.Start
                // fails.
                Environment.CurrentDirectory = _originalCurrentDirectory;
            }
        }

        /// <summary>
        /// Always returns true so it can act as a side-effect step inside the &amp;&amp; chain in
        /// Verify.
        /// </summary>
        private static bool RestoreCurrentDirectory()
        {
            Environment.CurrentDirectory = _originalCurrentDirectory;
            return true;
        }

        /// <summary>
        /// Looks in the current directory for the checker DLL that matches the bitness, e.g.
        /// "PreReqCheck140_x64.dll" in a 64-bit process, and counts the prerequisite present only
        /// if that DLL loads.
        /// </summary>
        public static bool Load()
        {
            var x64Suffix = (Environment.Is64BitProcess ? "_x64" : "_x86");
            var dllName = $"{PreReqCheck_DllName}{x64Suffix}.dll";
            
            Logger.Log($"Loading prerequisite checker library {dllName} ...");

            if (!File.Exists(dllName))
            {
                Logger.Log("Could not find prerequisite checker library.");

                return false;
            }

            return NativeMethods.IsLibraryLoadable(dllName);
        }

        public static bool Install()
        {
            var x64Suffix = (Environment.Is64BitProcess ? ".x64" : ".x86");
            // A name already set by Download is kept, so after a download the renamed file is the
            // one that runs.
            if (String.IsNullOrEmpty(_exeName))
                _exeName = $"{Prerequisite_ExeName}{x64Suffix}.exe";

            Logger.Log($"Checking for prerequisite installer at \"{Path.Combine(Environment.CurrentDirectory, _exeName)}\" for installation ...");

            if (!File.Exists(_exeName))
            {
                Logger.Log("Could not find prerequisite installer.");

                return false;
            }

            Logger.Log($"Executing prerequisite installer: {_exeName} {Prerequisite_ExeArgs}");

            Process process = new Process();
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.FileName = _exeName;
            process.StartInfo.Arguments = Prerequisite_ExeArgs;
            process.Start();
            // Blocks until the installer ends; only exit code 0 counts as success.
            process.WaitForExit();

            Logger.Log($"Prerequisite installer returned exit code {process.ExitCode}");

            return process.ExitCode == 0;
        }

        /// <summary>
        /// Downloads to TEMP under a non-executable extension and tries to move the file to the
        /// original directory as a placeholder. It then renames the file to an .exe in whichever
        /// directory is now current. Returns false if the download or the rename fails.
        /// </summary>
        public static bool Download()
        {
            var x64Suffix = (Environment.Is64BitProcess ? ".x64" : ".x86");
            _exeName = $"{Prerequisite_ExeName}{x64Suffix}.exe";

            // NB: extension aapdownload used to prevent FF/Chrome blocking download for being an archative+executable file type.
            var tempName = $"{Prerequisite_ExeName}{x64Suffix}.aapdownload";

            var count = 0;
            var tempPath = "";

            try
            {
                // Picks a name free in the current directory: if "vc_redist.x64.aapdownload"
                // exists it tries "vc_redist.x64 (1).aapdownload", then "(2)", and so on.
                while (File.Exists(tempName))
                {
                    tempName = $"{Prerequisite_ExeName}{x64Suffix} ({++count}).aapdownload";
                }

                tempPath = Path.Combine(_tempDirectory, tempName);

                using (var client = new System.Net.WebClient())
                {
                    // Any exception here, from the download or earlier, is swallowed; the
                    // existence check below decides the outcome.
                    client.DownloadFile(GetDownloadLink(), tempPath);
                }
            }
            catch
            {
                // failure to download indicated by file not existing.
            }

            if (!File.Exists(tempPath))
                return false;

            // Try to relocate the placeholder (aapdownload) file to the AAPDATA directory.
            // This is what we will ask the user to delete if they decide to abort installation
            // at the prerequisite processing step.
            var relocated = false;
            try
            {
                var placeholderPath = Path.Combine(_originalCurrentDirectory, tempName);
                File.Move(tempPath, placeholderPath);
                relocated |= File.Exists(placeholderPath);
            }
            catch
            {
                // failure here does not matter. we just won't move the placeholder.
            }

            // Where the file ended up sets the current directory, so the relative tempName in the
            // later File.Move points at the file either way.
            if (relocated)
            {
                // This assures CWD is not set to temp data directory, which prevents File.Move from succeeding (probably C# bug).
                Environment.CurrentDirectory = _originalCurrentDirectory;
            }
            else
            {
                // this assures that CWD is set for the File.Move call below, so that it can succeed.
                Environment.CurrentDirectory = _tempDirectory;
            }

            // Delete original prerequisite exe, if it exists.
            try
            {
                if (File.Exists(_exeName))
                    File.Delete(_exeName);
            }
            catch { }

            count = 0;
            // If the old exe could not be deleted, the same numbering gives the new exe a free
            // name, e.g. "vc_redist.x86 (1).exe".
            while (File.Exists(_exeName))
            {
                _exeName = $"{Prerequisite_ExeName}{x64Suffix} ({++count}).exe";
            }

            // Rename our `aapdownload` file into an exe that we can use to launch the prerequisite installer.
            try
            {
                // Both names are relative and resolve against the current directory set above.
                File.Move(tempName, _exeName);
            }
            catch (Exception exc)
            {
                Logger.Log("Prerequisite installer download failed to rename to an exe and cannot be run: ", exc.Message);
                File.Delete(tempName);
                return false;
            }

            Logger.Log($"Prerequisite installer downloaded to \"{Path.Combine(Environment.CurrentDirectory, _exeName)}\".");
            
            return true;
        }

        public static string GetDownloadLink()
        {
            // The link follows process bitness, matching the suffix used in the file names.
            if (!Environment.Is64BitProcess)
                return Prerequisite_x86_DownloadUrl;
            else
                return Prerequisite_x64_DownloadUrl;
        }
    }
}
