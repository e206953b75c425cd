/*
 * Resolves the program's shared data folders from the [MAIN] section of an install ini file into
 * settings named "InstallIni.<Name>". The constructor seeds both folders with the operating
 * system's special folders; Load then replaces them, taking either an explicit folder with
 * environment variables expanded or the special folder joined with AppSubDir.
 * Locations.CommonAppDataFolder and LocalAppDataFolder read these values through their path
 * expressions, and the settings ini path is in turn built from the local one.
 */
using AcaSupport;
using System;
using System.IO;

namespace AcaPreparer
{
    public static partial class BratalinSettings
    {
        public class InstallIniFile : IniFileBase
        {
            public InstallIniFile(String installIniPath) : base(installIniPath) 
            {
                // SaveSetting drops empty strings, so this default stores nothing; only the two
                // folder defaults create entries.
                saveSetting("AppSubDir", "", "InstallIni.default");
                saveSetting("CommonApplicationDataPath", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "InstallIni.default");
                saveSetting("LocalApplicationDataPath", Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "InstallIni.default");
            }

            public String AppSubDir
            {
                get
                {
                    return getSetting<String>("AppSubDir");
                }
            }
            public String LocalApplicationDataPath
            {
                get
                {
                    return getSetting<String>("LocalApplicationDataPath");
                }
            }
            public String CommonApplicationDataPath
            {
                get
                {
                    return getSetting<String>("CommonApplicationDataPath");
                }
            }


            public void Load(String path)
            {
                // AppSubDir is saved first because both fallbacks below append it to a special
                // folder.
                saveSetting("AppSubDir", GetValue(path, "MAIN", "AppSubDir", null), "");
                

                var commonAppDataPath = GetValue(path, "MAIN", "CommonAppDataDir", null);
                if (String.IsNullOrEmpty(commonAppDataPath))
                {
                    commonAppDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), AppSubDir);
                }
                else
                {
                    // SaveSetting only expands "%" variables for names containing "file" or "dir",
                    // which "CommonApplicationDataPath" lacks, so the expansion has to happen
                    // here.
                    commonAppDataPath = Environment.ExpandEnvironmentVariables(commonAppDataPath);
                }
                saveSetting("CommonApplicationDataPath", commonAppDataPath);


                var localAppDataPath = GetValue(path, "MAIN", "LocalAppDataDir", null);
                if (String.IsNullOrEmpty(localAppDataPath))
                {
                    localAppDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), AppSubDir);
                }
                else
                {
                    localAppDataPath = Environment.ExpandEnvironmentVariables(localAppDataPath);
                }
                saveSetting("LocalApplicationDataPath", localAppDataPath);
            }

            /// <summary>
            /// Reading happens in Load, which takes the path as an argument; this override does
            /// nothing.
            /// </summary>
            protected override void InternalLoad(string path)
            {
            }

            #region Helpers

            /// <summary>
            /// Returns defaultValue whenever GetValue, asked with a null default, yields null.
            /// </summary>
            private String getValue(String path, String category, String name, String defaultValue)
            {
                var value = GetValue(path, category, name, null);
                if (value == null)
                {
                    value = defaultValue;
                }
                return value;
            }

            #endregion



            private T getSetting<T>(String settingName)
            {
                return BratalinSettings.GetSetting<T>("InstallIni." + settingName, null);
            }
            /// <summary>
            /// Static, so the constructor's defaults go through the same "InstallIni." prefix; an
            /// empty changedBy is recorded as "InstallIni".
            /// </summary>
            private static void saveSetting(String settingName, Object settingValue, String changedBy = "")
            {
                if (String.IsNullOrEmpty(changedBy))
                {
                    changedBy = "InstallIni";
                }
                BratalinSettings.SaveSetting("InstallIni." + settingName, settingValue, changedBy);
            }
        }
    }
}
