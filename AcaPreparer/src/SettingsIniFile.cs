/*
 * Reads the DEBUG and ViewerSettings sections of the settings ini into settings named
 * "SettingsIni.<Name>" and exposes them as typed properties. A flag is true only when its text is
 * exactly "Y". Saving EnableLogging and LoggerCategories runs the logging resolvers in
 * BratalinSettings, so loading this file can switch logging and its categories.
 * RemoveSettingFromIni deletes an entry from the file at Paths.SettingsIniFilePath.
 */
using AcaSupport;
using System;

namespace AcaPreparer
{
    public static partial class BratalinSettings
    {
        public class SettingsIniFile : IniFileBase
        {
            public SettingsIniFile(String settingsIniPath)
                : base(settingsIniPath)
            { }

            /// <summary>
            /// SaveSetting drops null and empty strings, so EfileStatService,
            /// W2StatusServerAddress, PromosDismissedDate and LoggerCategories get no entry here
            /// and their getters fall back to the default for their type. Saving EnableLogging runs
            /// setLogging.
            /// </summary>
            public void SetDefaults()
            {
                saveSetting("EnableLogging", false, "");
                saveSetting("PDFArchive", true, "");
                saveSetting("DisplayPDFArchiveOption", true, "");
                saveSetting("DecryptFiles", false, "");
                saveSetting("RemoveTestDriveBanner", false, "");

                saveSetting("EfileStatService", "", "");
                saveSetting("W2StatusServerAddress", "", "");

                saveSetting("IsTestMode", false, "");

                saveSetting("DisablePromos", false, "");
                saveSetting("PromosDismissed", false, "");
                saveSetting("PromosDismissedDate", null, "");

                saveSetting("LoggerCategories", "", "");
            }

            public Boolean EnableLogging         
            {
                get
                {
                    return getSetting<Boolean>("EnableLogging");
                }
            }
            public Boolean PDFArchive            
            {
                get
                {
                    return getSetting<Boolean>("PDFArchive");
                }
            }
            public Boolean DisplayPDFArchiveOption {
                get
                {
                    return getSetting<Boolean>("DisplayPDFArchiveOption");
                }
            }
            public Boolean DecryptFiles          
            {
                get
                {
                    return getSetting<Boolean>("DecryptFiles");
                }
            }
            public Boolean RemoveTestDriveBanner {
                get
                {
                    return getSetting<Boolean>("RemoveTestDriveBanner");
                }
            }
            public String EfileStatService       
            {
                get
                {
                    return getSetting<String>("EfileStatService");
                }
            }
            public String W2StatusServerAddress 
            { 
                get
                {
                    return getSetting<String>("W2StatusServerAddress");
                }
            }
            /// <summary>
            /// The registration service, which sends the test drive's e-mail.
            /// </summary>
            public String RegcodeServerAddress
            {
                get
                {
                    return getSetting<String>("RegcodeServerAddress");
                }
            }
            public Boolean IsTestMode { 
                get
                {
                    return getSetting<Boolean>("IsTestMode");
                }
            }

            public Boolean DisablePromos { 
                get
                {
                    return getSetting<Boolean>("DisablePromos");
                }
            }
            public Boolean PromosDismissed { 
                get
                {
                    return getSetting<Boolean>("PromosDismissed");
                }
            }
            public DateTime? PromosDismissedDate { 
                get
                {
                    return getSetting<DateTime?>("PromosDismissedDate");
                }
            }

            public void Load(String path)
            {
                // The comparison is exact and case-sensitive, so "y" or "Yes" give false.
                saveSetting("EnableLogging", GetValue(path, "DEBUG", "EnableLogging", null) == "Y", "");
                // These two pass "Y" as GetValue's default, unlike the other flags, which pass
                // null.
                saveSetting("PDFArchive", GetValue(path, "DEBUG", "PDFArchive", "Y") == "Y", "");
                saveSetting("DisplayPDFArchiveOption", GetValue(path, "DEBUG", "DisplayPDFArchiveOption", "Y") == "Y", "");
                saveSetting("DecryptFiles", GetValue(path, "DEBUG", "DecryptFiles", null) == "Y", "");
                saveSetting("RemoveTestDriveBanner", GetValue(path, "DEBUG", "RemoveTestDriveBanner", null) == "Y", "");
                saveSetting("EfileStatService", GetValue(path, "DEBUG", "EfileStatServiceUrl", null), "");
                saveSetting("W2StatusServerAddress", GetValue(path, "DEBUG", "W2StatusServerAddress", "https://w2status.example/supportservices.asmx"), "");
                saveSetting("RegcodeServerAddress", GetValue(path, "DEBUG", "RegcodeServerAddress", "https://soapregcode.example/secureregcodeserver.asmx"), "");
                // The file key is "IsTest" while the setting is "IsTestMode".
                saveSetting("IsTestMode", GetValue(path, "DEBUG", "IsTest", null) == "Y", "");
                saveSetting("DisablePromos", GetValue(path, "DEBUG", "DisablePromos", null) == "Y", "");
                // PromoManager writes the dismissal and its date under [ViewerSettings].
                saveSetting("PromosDismissed", GetValue(path, "ViewerSettings", "PromosDismissed", null) == "Y", "");
                saveSetting("PromosDismissedDate", null, "");

                // These two have no property here and can only be read through GetSetting with
                // their full "SettingsIni." names.
                saveSetting("ThrowErrorOnCheckStatus", GetValue(path, "DEBUG", "ThrowErrorOnCheckStatus", null) == "Y", "");
                saveSetting("BypassCheckStatus", GetValue(path, "DEBUG", "BypassCheckStatus", null) == "Y", "");
                
                String dateString = GetValue(path, "ViewerSettings", "PromosDismissedDate", null);
                if (!String.IsNullOrEmpty(dateString))
                {
                    // DateTime.Parse uses the current culture and throws FormatException on text
                    // it cannot read.
                    saveSetting("PromosDismissedDate", DateTime.Parse(dateString), "");
                }

                var loggerCategories = GetValue(path, "DEBUG", "LoggerCategories", null);
                // Only a non-empty list is saved, which runs setLoggingCategories and splits the
                // list on commas.
                if (!String.IsNullOrEmpty(loggerCategories))
                {
                    saveSetting("LoggerCategories", loggerCategories, "");
                }
            }


            /// <summary>
            /// The caller passes the setting name first, while the base call takes category before
            /// name; the file used is always the calculated settings ini path, not the one passed
            /// to Load.
            /// </summary>
            public void RemoveSettingFromIni(String settingName, String category)
            {
                base.RemoveSetting(Paths.SettingsIniFilePath, category, settingName);
            }

            /// <summary>
            /// Reading is done by Load with an explicit path; this override is empty.
            /// </summary>
            protected override void InternalLoad(string path)
            {
            }

            private T getSetting<T>(String settingName)
            {
                return BratalinSettings.GetSetting<T>("SettingsIni." + settingName, null);
            }
            /// <summary>
            /// An empty changedBy is recorded as "SettingsIni", so every value from Load and
            /// SetDefaults shows that source in its audit.
            /// </summary>
            private void saveSetting(String settingName, Object settingValue, String changedBy = "")
            {
                if (String.IsNullOrEmpty(changedBy))
                {
                    changedBy = "SettingsIni";
                }
                BratalinSettings.SaveSetting("SettingsIni." + settingName, settingValue, changedBy);
            }
        }
    }
}
