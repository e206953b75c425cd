/*
 * Loads a config ini file into settings named "ConfigIni.<Name>" and can write single values back
 * to it. The constructor saves defaults, most of them empty and so not stored, and Load reads the
 * CONFIG, BRATALIN, REPORT and INFO sections. Several values drive other settings: Form and Year
 * trigger the form and year resolvers, while AppDir and CompanyDir feed
 * Locations.ApplicationFolder and CompanyFolder. FilePath records the loaded file, which SaveValue
 * writes to.
 */
using AcaSupport;
using System;
using System.Linq;

namespace AcaPreparer
{
    public static partial class BratalinSettings
    {
        public class ConfigIniFile : IniFileBase
        {
            public ConfigIniFile(String configIniPath)
                : base(configIniPath)
            {
                saveSetting("Form", "", "ConfigIni.default");
                saveSetting("Ein", "", "ConfigIni.default");
                saveSetting("CompanyDir", "", "ConfigIni.default");
                saveSetting("ImportFilePath", "", "ConfigIni.default");

                // The default year is non-zero, so saving it already runs setFilingAndRunAsYears
                // and sets Settings.FilingYear unless an audit file year exists.
                saveSetting("Year", 2014, "ConfigIni.default");
                saveSetting("AppDir", "", "ConfigIni.default");
                saveSetting("CommonAppDataDir", "", "ConfigIni.default");
                saveSetting("ProductName", "", "ConfigIni.default");
                saveSetting("ReportFile", "", "ConfigIni.default");
                saveSetting("CompanyIniFile", "", "ConfigIni.default");
            }

            public String Form
            {
                get
                {
                    return getSetting<String>("Form");
                }
            }
            public String ImportFilePath
            {
                get
                {
                    return getSetting<String>("ImportFilePath");
                }
            }
            public String Ein
            {
                get
                {
                    return getSetting<String>("Ein");
                }
            }
            public Int32 Year
            {
                get
                {
                    return getSetting<Int32>("Year");
                }
            }
            public DateTime StartDate
            {
                get
                {
                    return getSetting<DateTime>("StartDate");
                }
            }
            public DateTime EndDate
            {
                get
                {
                    return getSetting<DateTime>("EndDate");
                }
            }
            public String CompanyDirFolder
            {
                get
                {
                    return getSetting<String>("CompanyDir");
                }
            }
            public String AppDirFolder
            {
                get
                {
                    return getSetting<String>("AppDir");
                }
            }
            public String CommonAppDataDirFolder
            {
                get
                {
                    return getSetting<String>("CommonAppDataDir");
                }
            }
            public String ProductName
            {
                get
                {
                    return getSetting<String>("ProductName");
                }
            }
            public String ReportFile
            {
                get
                {
                    return getSetting<String>("ReportFile");
                }
            }
            public String CompanyIniFile
            {
                get
                {
                    return getSetting<String>("CompanyIniFile");
                }
            }

            public String FilePath
            {
                get;
                internal set;
            }

            public void Load(String configIniPath)
            {
                // Saving a non-empty Form runs setFormName, which throws if no form series has
                // that name.
                saveSetting("Form", GetValue(configIniPath, "CONFIG", "Form", ""), "");
                saveSetting("Ein", formatEin(GetValue(configIniPath, "CONFIG", "Company", null)), "");
                // Strips surrounding double quotes, so "\"C:\Co\"" becomes C:\Co; the setting name
                // contains "dir", so SaveSetting also expands any "%VAR%" in it.
                saveSetting("CompanyDir", GetValue(configIniPath, "CONFIG", "CompanyDir", null).Trim("\"".ToCharArray()), "");
                saveSetting("ImportFilePath", GetValue(configIniPath, "BRATALIN", "AufFile", "").ToUpper(), "");

                // year actually comes from audit file first
                var yearString = GetValue(configIniPath, "REPORT", "PeriodYear", "");
                // Without a PeriodYear entry the year stays at the current ConfigIni.Year, which
                // is the constructor's default or a value from an earlier load.
                var year = Year;

                var startDateString = GetValue(configIniPath, "REPORT", "PeriodStartDate", "");
                var endDateString = GetValue(configIniPath, "REPORT", "PeriodEndDate", "");

                if (yearString != "")
                {
                    // Int32.Parse throws FormatException for a non-numeric year.
                    year = Int32.Parse(yearString);
                    saveSetting("Year", year, "");
                }
                // Missing period dates default to January 1 and December 31 of that year;
                // DateTime.Parse uses the current culture.
                saveSetting("StartDate", (startDateString != "") ? DateTime.Parse(startDateString) : new DateTime(year, 1, 1), "");
                saveSetting("EndDate", (endDateString != "") ? DateTime.Parse(endDateString) : new DateTime(year, 12, 31), "");

                saveSetting("AppDir", GetValue(configIniPath, "INFO", "AppDir", null), "");
                saveSetting("CommonAppDataDir", GetValue(configIniPath, "INFO", "CommonAppDataDir", null), "");
                saveSetting("ProductName", GetValue(configIniPath, "CONFIG", "ProductName", null), "");
                saveSetting("ReportFile", GetValue(configIniPath, "CONFIG", "ReportFile", null), "");
                saveSetting("CompanyIniFile", GetValue(configIniPath, "BRATALIN", "CompanyIniFile", null), "");
                // Set last, so FilePath only changes once every read above has completed without
                // throwing.
                FilePath = configIniPath;
            }
            /// <summary>
            /// Reading is done by Load with an explicit path; this override is empty.
            /// </summary>
            protected override void InternalLoad(string configIniPath)
            {
            }

            private T getSetting<T>(String settingName)
            {
                return BratalinSettings.GetSetting<T>("ConfigIni." + settingName, null);
            }
            /// <summary>
            /// An empty changedBy is recorded as "ConfigIni", so every value from Load shows that
            /// source in its audit.
            /// </summary>
            private void saveSetting(String settingName, Object settingValue, String changedBy = "")
            {
                if (String.IsNullOrEmpty(changedBy))
                {
                    changedBy = "ConfigIni";
                }
                BratalinSettings.SaveSetting("ConfigIni." + settingName, settingValue, changedBy);
            }

            /// <summary>
            /// Example: "12-3456789" and "123456789" both give "12-3456789"; input shorter than two
            /// characters makes Substring throw ArgumentOutOfRangeException.
            /// </summary>
            private String formatEin(String ein)
            {
                ein = ein.Replace("-", "");
                return String.Format("{0}-{1}", ein.Substring(0, 2), ein.Substring(2));
            }

            /// <summary>
            /// Writes to the file last loaded; before Load, FilePath has not been set.
            /// </summary>
            public void SaveValue(String category, String name, String value)
            {
                this.SetValue(FilePath, category, name, value);
            }

        }
    }
}
