/*
 * Keeps the program's settings in one in-memory list of named values with a change history, and
 * derives folder, file-name and file-path settings from expressions attached to properties.
 * SaveSetting is the single write path: after storing a changed value it runs any resolver
 * registered for that exact name, then recomputes every calculated path, and each recomputed path
 * is saved again, so changes cascade until no value differs. Initialize fills the store in a fixed
 * order, since each ini file's path is calculated from settings supplied by earlier sources.
 */
using AcaSupport;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;



namespace AcaPreparer
{
    public static partial class BratalinSettings
    {
        /// <summary>
        /// Builds one line per setting, sorted by name: "Name=Value (source)", where source is the
        /// newest audit's ChangedBy, followed by each older audit, newest first, on its own
        /// indented line as "[value (source)]".
        /// </summary>
        public static String DumpToString()
        {
            String ret = "";
            foreach (Setting setting in m_settings.OrderBy(s => s.SettingName.ToString()).ToList())
            {
                ret += setting.ToString();
                // False means the newest audit has not been written yet; it contributes only its
                // source, because setting.ToString already printed the current value.
                Boolean isFirst = false;
                foreach (var audit in setting.SettingAudits.OrderByDescending(a => a.Timestamp))
                {
                    if (isFirst)
                    {
                        ret += "\r\n";
                        ret += "    [";
                        ret += audit.Value?.ToString();
                        ret += " (";
                        ret += audit.ChangedBy;
                        ret += ")]";
                    }
                    else
                    {
                        ret += " (";
                        ret += audit.ChangedBy;
                        ret += ")";
                        isFirst = true;
                    }
                }
                ret += "\r\n";
            }
            return ret;
        }
        public static void Initialize()
        {
            // Captures the logging flag as it stands before SetDefaults saves it as false.
            m_isPhase1LoggingEnabled = BratalinSettings.IsLoggingEnabled;
            // While this flag is set, setLogging only records the wanted logging state in
            // m_isPhase2LoggingEnabled, and analyzeExpression logs each step.
            m_isInitializing = true;

            // load defaults
            SetDefaults();

            // load app settings
            AppSettings.Load();

            // initialize settings

            SaveSetting("Paths.APPLICATIONLOGFILE", Path.Combine(Path.GetTempPath(), String.Format("BratalinACA.{0}.log", Environment.UserName)), "app.default");

            // Registers the constant built-in values; each registration is a SaveSetting and so
            // already recalculates every path with whatever inputs exist so far.
            Locations.SetDefaults();
            FileNames.SetDefaults();
            Paths.SetDefaults();

            CommandLine.SetDefaults();
            // Supplies CommandLine.ConfigIniPath, from which Paths.ConfigIniFilePath is calculated
            // for the check that follows.
            CommandLine.Load();

            // The order of the three ini loads matters: the config ini provides ConfigIni.AppDir,
            // which makes the install ini path resolvable, and the install ini provides the local
            // data folder from which the settings ini path is built. CheckPathExists throws if a
            // path is still unresolved or its file is missing.
            CheckPathExists("ConfigIniFilePath");
            // The constructor saves the config ini defaults, including a non-zero year that
            // already sets Settings.FilingYear through the "ConfigIni.Year" resolver.
            ConfigIni = new ConfigIniFile("");
            ConfigIni.Load(Paths.ConfigIniFilePath);

            CheckPathExists("InstallIniFilePath");
            InstallIni = new InstallIniFile("");
            InstallIni.Load(Paths.InstallIniFilePath);

            CheckPathExists("SettingsIniFilePath");
            SettingsIni = new SettingsIniFile("");
            SettingsIni.Load(Paths.SettingsIniFilePath);


            // Loading the app config again after the ini files lets its entries replace any values
            // the ini files saved under the same names, since the later save wins.
            AppSettings.Load();

            // From here on setLogging applies logging changes directly instead of only recording
            // them.
            m_isInitializing = false;

            // Logging is switched on only now. The comment explains this is so the BRATALINTEMP
            // folder does not resolve to a legacy directory.
            SetIsLoggingEnabled(m_isPhase2LoggingEnabled, "Phase2"); // do this after we've got all of our settings initialized so that the BRATALINTEMP variable doesn't resolve to a legacy directory (during a transition)
        }

        private static void dumpSettingsToLog()
        {
            Logger.Log(DumpToString());
        }

        // checks to see if the given path is an existing file
        public static void CheckPathExists(String pathName)
        {
            // pathName must name a public static property of Paths; any other name leaves info
            // null and the next line throws NullReferenceException.
            PropertyInfo info = typeof(Paths).GetProperty(pathName);
            var path = (String)info.GetValue(null);
            // A null or empty path means the expression could not be resolved, for example because
            // one of its input settings is missing.
            if (!String.IsNullOrEmpty(path) && File.Exists(path))
            {
                return;
            }

            var message = String.Format("Named path \"{0}\" does not exist.  Resolved filesystem path to be \"{1}\".", pathName, path);


            // Appending the expression shows which inputs the path is built from, such as
            // "$APPLICATION$/$INSTALLINI".
            var pathCalculatorAttribute = info.GetCustomAttribute<CalculatedPathAttribute>();
            if (pathCalculatorAttribute != null)
            {
                message += String.Format("  Path is defined as \"{0}\".", pathCalculatorAttribute.PathCalculator);
            }

            throw new Exception(message);
        }

        public static void UpdateFromCompanyIni(CompanyIni companyIni)
        {
            // Changing Settings.IsTestDrive also changes FileNames.TASKXML, because the path
            // recalculation inside SaveSetting re-evaluates its conditional expression.
            SaveSetting("Settings.IsTestDrive", companyIni.IsTestDrive, "CompanyIni : " + companyIni.FilePath);
            SaveSetting("Settings.TestDriveMax", companyIni.TestDriveMax, "CompanyIni : " + companyIni.FilePath);
        }
        public static void UpdateCompanyIniPathInConfigIni(CompanyIni companyIni)
        {
            // Writes the company ini location into the config ini file at ConfigIni.FilePath.
            // FileNames.CompanyIniFileName is built from FormSeriesLetter and Settings.FilingYear,
            // so the name written reflects the form and year current at the time of the call.
            ConfigIni.SaveValue("BRATALIN", "CompanyIniFile", Path.Combine(Path.GetDirectoryName(companyIni.FilePath), FileNames.CompanyIniFileName));
        }

        public static void UpdateFromAuditFile(AuditFileDLL.AuditFile auditFile)
        {
            // Both names have resolvers, so these saves pick the filing year and form again; audit
            // file values take priority over the config ini's.
            SaveSetting("AuditFile.FilingYear", auditFile.FilingYear, "AuditFile");
            SaveSetting("AuditFile.FormType", auditFile.FormType, "AuditFile");
        }

        public static T GetSetting<T>(String settingName, Object defaultValue = null)
        {
            // A name with a dot must match exactly; a name without one is compared with the part
            // after the first dot of each stored name, up to any second dot. Example:
            // "SignalFormName" finds "Settings.SignalFormName", but "FilingYear" would match both
            // "Settings.FilingYear" and "AuditFile.FilingYear" and SingleOrDefault would throw
            // InvalidOperationException, so names shared across sections must be qualified.
            var setting = m_settings.SingleOrDefault(s => (settingName.Contains(".") ? s.SettingName == settingName : s.SettingName.Split(".".ToCharArray())[1] == settingName));
            if (setting == null)
            {
                // A missing setting returns defaultValue, cast directly to T, when one is given,
                // otherwise ValueCoercion's default for T.
                if (defaultValue != null)
                {
                    return (T)defaultValue;
                }

                return (T)ValueCoercion.GetDefaultValue(typeof(T));
            }
            else
            {
                // Stored values keep the type they were saved with (bool, int, string), so reads
                // convert through ValueCoercion; this lets an int such as Settings.FilingYear be
                // read as a string inside path expressions.
                return (T)ValueCoercion.Coerce(setting.Value, typeof(T));
            }
        }
        public static Boolean DoesSettingExist(String settingName)
        {
            // Uses the same name matching as GetSetting but with Any, so a short name matching
            // several settings returns true instead of throwing.
            return m_settings.Any(s => (settingName.Contains(".") ? s.SettingName == settingName : s.SettingName.Split(".".ToCharArray())[1] == settingName));
        }
        public static void SaveSetting(String settingName, Object value, String changedBy)
        {
            // Null and empty strings are never stored, and a later empty value cannot clear an
            // existing setting; this is why the many "" defaults elsewhere add no entry.
            if (value == null ||
                (value is string && String.IsNullOrEmpty((string)value)))
            {
                return;
            }

            // SingleOrDefault throws if the list holds the same name twice; the branch below adds
            // a setting only when no match exists.
            var setting = m_settings.Where(s => s.SettingName == settingName).SingleOrDefault();
            try
            {
                string settingNameLower = settingName.ToLower();
                // Any name containing "file" or "dir" in any case, such as "ConfigIni.CompanyDir",
                // has "%VAR%" references expanded before storing; other names keep the text as
                // given.
                if (settingNameLower.Contains("file") || settingNameLower.Contains("dir"))
                {
                    string pathVal = value as string;
                    if (pathVal != null && pathVal.Contains('%'))
                    {
                        pathVal = Environment.ExpandEnvironmentVariables(pathVal);
                        value = pathVal;
                    }
                }
            }
            catch { } // try to protect against legacy ACA PDFArchive setting

            // Secret names are logged as "********" instead of their value.
            Boolean isSecret = isSecretSetting(settingName);

            if (setting == null)
            {
                m_settings.Add(new Setting()
                {
                    SettingName = settingName,
                    Value = value,
                    SettingAudits = new List<Setting.SettingAudit>()
                        {
                            new Setting.SettingAudit()
                            {
                                Value = value,
                                ChangedBy = changedBy
                            }
                        }
                });

                Logger.Log("Saving new setting \"{0}\" as \"{1}\" ({2})", settingName, isSecret ? "********" : value, changedBy);
            }
            else
            {
                // An unchanged value ends the call here, before the resolvers and the path
                // recalculation; this is what ends the cascade of nested SaveSetting calls once
                // recalculated values stop changing. Equals is type-sensitive, so an int 5 and a
                // string "5" count as different.
                if (setting.Value.Equals(value))
                {
                    return;
                }

                Object oldValue = setting.Value;
                if (oldValue == null)
                {
                    oldValue = "NULL";
                }
                else
                {
                    oldValue = setting.Value.ToString();
                }
                setting.Value = value;

                // Audits are appended, so the list runs oldest to newest and its first entry is
                // the value the setting was created with.
                setting.SettingAudits.Add(new Setting.SettingAudit()
                {
                    Value = value,
                    ChangedBy = changedBy
                });
                Logger.Log("Changing setting \"{0}\" from \"{1}\" to \"{2}\" ({3})", settingName, isSecret ? "********" : oldValue, isSecret ? "********" : value, changedBy);
            }

            // Resolvers run before the path recalculation, so settings they derive, such as
            // Settings.SignalFormName, are in place when the expressions are evaluated.
            resolveManagedVariables(settingName, changedBy);

            // Recalculates every calculated path after each stored change, not only those that use
            // this setting.
            calculateAllPaths(changedBy);
        }

        private static Boolean isSecretSetting(String settingName)
        {
            // Example: "CommandLine.EncryptionKey" and "x.encryptionkey" both count as secret.
            return settingName.EndsWith("EncryptionKey", StringComparison.OrdinalIgnoreCase);
        }

        private static void resolveManagedVariables(string settingName, string changedBy)
        {
            // Resolvers are keyed by the full stored name, so only saves to exactly names such as
            // "SettingsIni.EnableLogging" or "ConfigIni.Year" trigger them.
            if (!m_managedVariableResolvers.ContainsKey(settingName))
            {
                return;
            }
            m_managedVariableResolvers[settingName].Invoke(changedBy);
        }

        private static Boolean m_isPhase1LoggingEnabled = false;
        /// <summary>
        /// Logging state wanted once Initialize finishes; setLogging writes it while
        /// m_isInitializing is true and Initialize applies it at the end.
        /// </summary>
        private static Boolean m_isPhase2LoggingEnabled = false;
        /// <summary>
        /// True only inside Initialize; it puts setLogging into deferred mode and turns on step
        /// logging in analyzeExpression.
        /// </summary>
        private static Boolean m_isInitializing = false;
        /// <summary>
        /// The whole store; SaveSetting keeps each name unique within it.
        /// </summary>
        private static List<Setting> m_settings = new List<Setting>();

        /// <summary>
        /// One named setting: Value is the current value and SettingAudits lists each value it was
        /// created or changed to, with the source that set it.
        /// </summary>
        public class Setting
        {
            public String SettingName
            {
                get;
                set;
            }
            public Object Value
            {
                get;
                set;
            }
            public List<SettingAudit> SettingAudits
            {
                get;
                set;
            }

            public class SettingAudit
            {
                public Object Value
                {
                    get;
                    set;
                }
                public String ChangedBy
                {
                    get;
                    set;
                }
                public DateTime Timestamp
                {
                    get;
                    private set;
                }

                public SettingAudit()
                {
                    // Local time taken at construction; the private setter keeps it fixed
                    // afterwards.
                    Timestamp = DateTime.Now;
                }
            }

            public override string ToString()
            {
                // Value's own ToString is used, so a bool prints as "True".
                return String.Format("{0}={1}", SettingName, Value);
            }
        }

        /// <summary>
        /// One piece of a path expression: literal text when ValueIsStatic, otherwise a variable or
        /// conditional with its dollar signs removed.
        /// </summary>
        private class ExprAtom
        {
            public Boolean ValueIsStatic { get; set; }

            public String Value { get; set; }
        }

        /// <summary>
        /// Marks a property whose setting calculatePaths computes from this expression. The
        /// expression is split on "/", each piece is evaluated, and the pieces are joined with "\".
        /// Inside a piece, text outside dollar signs is literal, "$Name$" reads a setting (a
        /// closing "$" at the end may be left out), and "$Flag?a:b" picks a or b from a boolean
        /// setting.
        /// </summary>
        public class CalculatedPathAttribute : Attribute
        {
            public String PathCalculator
            {
                get;
                set;
            }

            public CalculatedPathAttribute(String pathCalculator)
            {
                PathCalculator = pathCalculator;
            }
        }

        /// <summary>
        /// Marks a property whose getter value RegisterBuiltIns stores once as a setting, instead
        /// of calculating it from an expression.
        /// </summary>
        public class BuiltInPathAttribute : Attribute
        { }

        /// <summary>
        /// Folder settings, stored as "Locations.&lt;NAME&gt;", where NAME is the property name
        /// without "Folder", in upper case; TempFolder becomes "Locations.TEMP", the name "$TEMP$"
        /// refers to.
        /// </summary>
        public static class Locations
        {
            public static void SetDefaults()
            {
                // A null instance selects static properties; "Folder" is the text stripped from
                // each property name.
                RegisterBuiltIns(typeof(Locations), null, "Folder");
            }

            #region Built Ins

            [BuiltInPath]
            public static String ExecutableFolder
            {
                get
                {
                    // Stored as "Locations.EXECUTABLE", which ExternalResourceFolder reads through
                    // "$EXECUTABLE$".
                    return Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                }
            }
            [BuiltInPath]
            public static String TempFolder
            {
                get
                {
                    // Path.GetTempPath returns a path ending in a separator, so when it starts an
                    // expression calculatePaths adds no second backslash.
                    return Path.GetTempPath(); // may be legacy directory for development; otherwise, should be newer directory
                }
            }

            #endregion

            #region Calculated

            [CalculatedPath("$ConfigIni.AppDir")]
            public static String ApplicationFolder
            {
                get
                {
                    // Until ConfigIni.AppDir is stored no "Locations.APPLICATION" entry exists,
                    // and the getter falls back to the default for String.
                    return GetSetting<String>("APPLICATION", null);
                }
            }

            /// <summary>
            /// Example: with "Locations.TEMP" = "C:\Temp\", the pieces "$TEMP$" and "BratalinTemp"
            /// join to "C:\Temp\BratalinTemp", with no doubled backslash because the first piece
            /// already ends in one.
            /// </summary>
            [CalculatedPath("$TEMP$/BratalinTemp")]
            public static String BratalinTempFolder
            {
                get
                {
                    return GetSetting<String>("BRATALINTEMP", null);
                }
            }

            [CalculatedPath("$BRATALINTEMP$/ACAPreparer")]
            public static String AcaPreparerTempFolder
            {
                get
                {
                    return GetSetting<String>("ACAPREPARERTEMP", null);
                }
            }

            [CalculatedPath("$ConfigIni.CompanyDir")]
            public static String CompanyFolder
            {
                get
                {
                    return GetSetting<String>("COMPANY", null);
                }
            }
            
            [CalculatedPath("$EXECUTABLE$/extern")]
            public static String ExternalResourceFolder
            {
                get
                {
                    return GetSetting<String>("EXTERNALRESOURCE", null);
                }
            }
            
            [CalculatedPath("$COMPANY$/Drafts")]
            public static String CompanyDraftFolder
            {
                get
                {
                    return GetSetting<String>("COMPANYDRAFT", null);
                }
            }
            [CalculatedPath("$COMPANY$/Histories")]
            public static String MainHistoryFolder
            {
                get
                {
                    return GetSetting<String>("MAINHISTORY", null);
                }
            }
            /// <summary>
            /// $DATABASEFOLDER has no closing dollar sign; getExprAtoms still reads it as a
            /// variable, here FileNames.DATABASEFOLDER.
            /// </summary>
            [CalculatedPath("$ACAPREPARERTEMP$/$DATABASEFOLDER")]
            public static String WorkingCopyFolder
            {
                get
                {
                    return GetSetting<String>("WORKINGCOPY", null);
                }
            }
            /// <summary>
            /// The value exists only once both COMPANYDRAFT and DATABASEFOLDER resolve; one blank
            /// piece skips the whole path.
            /// </summary>
            [CalculatedPath("$COMPANYDRAFT$/$DATABASEFOLDER")]
            public static String CompanyDraftDatabaseFolder
            {
                get
                {
                    return GetSetting<String>("COMPANYDRAFTDATABASE", null);
                }
            }

            /// <summary>
            /// The name contains a dot, so GetSetting matches
            /// "InstallIni.CommonApplicationDataPath" exactly.
            /// </summary>
            [CalculatedPath("$InstallIni.CommonApplicationDataPath$")]
            public static String CommonAppDataFolder
            {
                get
                {
                    return GetSetting<String>("COMMONAPPDATA", null);
                }
            }

            [CalculatedPath("$InstallIni.LocalApplicationDataPath$")]
            public static String LocalAppDataFolder
            {
                get
                {
                    return GetSetting<String>("LOCALAPPDATA", null);
                }
            }
            #endregion
        }

        /// <summary>
        /// File-name settings, stored as "FileNames.&lt;NAME&gt;" with "FileName" stripped. Names
        /// are cut at the last "FileName", so DatabaseFolderFileName becomes "DATABASEFOLDER", not
        /// "DATABASE".
        /// </summary>
        public static class FileNames
        {
            public static void SetDefaults()
            {
                RegisterBuiltIns(typeof(FileNames), null, "FileName");
            }


            #region Final
            /// <summary>
            /// Needs Settings.SignalFormName and Settings.FilingYear; setFormName saves the form
            /// name, so the entry appears once a form is known. Example: form "F" and year N give
            /// "AUDITFILE_F_N".
            /// </summary>
            [CalculatedPath("AUDITFILE_$SignalFormName$_$Settings.FilingYear$")]
            public static String DatabaseFolderFileName
            {
                get
                {
                    return GetSetting<String>("DATABASEFOLDER", null);
                }
            }
            [CalculatedPath("$SignalFormName$_$Settings.FilingYear$.eaca")]
            public static String DatabaseFileName
            {
                get
                {
                    return GetSetting<String>("DATABASE", null);
                }
            }
            [CalculatedPath("AuditFile_ACA$FormSeriesLetter$_$Settings.FilingYear$.aaf")]
            public static String AuditFileName
            {
                get
                {
                    return GetSetting<String>("AUDIT", null);
                }
            }
            [CalculatedPath("AuditFile_ACA$FormSeriesLetter$_$Settings.FilingYear$.caf")]
            public static String CrashAuditFileName
            {
                get
                {
                    return GetSetting<String>("CRASHAUDIT", null);
                }
            }
            [CalculatedPath("AuditFile_ACA$FormSeriesLetter$_$Settings.FilingYear$.taf")]
            public static String TemporaryAuditFileName
            {
                get
                {
                    return GetSetting<String>("TEMPORARYAUDIT", null);
                }
            }
            #endregion

            #region Built Ins

            [BuiltInPath]
            public static String HeaderFileName
            {
                get
                {
                    return "header.xml";
                }
            }
            /// <summary>
            /// A conditional without a closing dollar sign: IsTestDrive resolves to
            /// Settings.IsTestDrive, true selects "testdrivetasklist.xml" and false "task.xml".
            /// SetDefaults saves IsTestDrive as false, so the value is "task.xml" until that flag
            /// changes.
            /// </summary>
            [CalculatedPath("$IsTestDrive?testdrivetasklist.xml:task.xml")]
            public static String TaskXmlFileName
            {
                get
                {
                    return GetSetting<String>("TASKXML", null);
                }
            }
            [BuiltInPath]
            public static String CustomHistoryFileName
            {
                get
                {
                    return "custom.xml";
                }
            }
            
            [CalculatedPath("Company_ACA$FormSeriesLetter$_$Settings.FilingYear$.eini")]
            public static String CompanyEiniFileName
            {
                get
                {
                    return GetSetting<String>("COMPANYEINI", null);
                }
            }
            [CalculatedPath("Company_ACA$FormSeriesLetter$_$Settings.FilingYear$.ini")]
            public static String CompanyIniFileName
            {
                get
                {
                    return GetSetting<String>("COMPANYINI", null);
                }
            }
            
            [CalculatedPath("e1095-$FormSeriesLetter$Config.ini")]
            public static String EacaWizardConfigFileName
            {
                get
                {
                    return GetSetting<String>("EACAWIZARDCONFIG", null);
                }
            }
            
            [BuiltInPath]
            public static String InstallIniFileName
            {
                get
                {
                    return "install.ini";
                }
            }
            [BuiltInPath]
            public static String PricingBinFileName
            {
                get
                {
                    return "pricing.bin";
                }
            }
            [BuiltInPath]
            public static String ResponseIniFileName
            {
                get
                {
                    return "response.ini";
                }
            }
            [BuiltInPath]
            public static String AcaLogFileName
            {
                get
                {
                    // Contains the user name, so each user gets a distinct log file name.
                    return String.Format("BratalinACA.{0}.log", Environment.UserName);
                }
            }
            [BuiltInPath]
            public static String AcaBootLogFileName
            {
                get
                {
                    return "BratalinACABoot.log";
                }
            }
            [BuiltInPath]
            public static String BratalinFormsLogFileName
            {
                get
                {
                    return "aatrixforms.log";
                }
            }
            [BuiltInPath]
            public static String CompanySetupExeFileName
            {
                get
                {
                    return "companysetup.exe";
                }
            }
            [BuiltInPath]
            public static String SettingsIniFileName
            {
                get
                {
                    return "settings.ini";
                }
            }
            [BuiltInPath]
            public static String EacaWizardFileName
            {
                get
                {
                    return "w2emailwizard.exe";
                }
            }
            [BuiltInPath]
            public static String TipsFileName
            {
                get
                {
                    return "faq.dat";
                }
            }
            [BuiltInPath]
            public static String HelpFileName
            {
                get
                {
                    return "acahelp.dat";
                }
            }
            [BuiltInPath]
            public static String ErrorReportFileName
            {
                get
                {
                    return "errorreport.zip";
                }
            }
            
            #endregion
        }

        /// <summary>
        /// File-path settings, stored as "Paths.&lt;NAME&gt;" with "Path" stripped, so
        /// ConfigIniFilePath becomes "Paths.CONFIGINIFILE"; CheckPathExists reads these by property
        /// name.
        /// </summary>
        public static class Paths
        {
            public static void SetDefaults()
            {
                RegisterBuiltIns(typeof(Paths), null, "Path");
            }

            #region Final
            /// <summary>
            /// A single piece holding the command line value, so the config ini path is exactly
            /// what "/cfg" supplied.
            /// </summary>
            [CalculatedPath("$CommandLine.ConfigIniPath")]
            public static String ConfigIniFilePath
            {
                get
                {
                    return GetSetting<String>("CONFIGINIFILE", null);
                }
            }
            /// <summary>
            /// Needs Locations.APPLICATION, which exists only once the config ini's AppDir is
            /// stored; $INSTALLINI is FileNames.INSTALLINI.
            /// </summary>
            [CalculatedPath("$APPLICATION$/$INSTALLINI")]
            public static String InstallIniFilePath
            {
                get
                {
                    return GetSetting<String>("INSTALLINIFILE", null);
                }
            }
            [CalculatedPath("$APPLICATION$/$PRICINGBIN")]
            public static String PricingBinFilePath
            {
                get
                {
                    return GetSetting<String>("PRICINGBINFILE", null);
                }
            }
            [CalculatedPath("$COMPANYDRAFT$/$CRASHAUDIT")]
            public static String CrashAuditFilePath
            {
                get
                {
                    return GetSetting<String>("CRASHAUDITFILE", null);
                }
            }
            [CalculatedPath("$MAINHISTORY$/$AUDIT")]
            public static String AuditFilePath
            {
                get
                {
                    return GetSetting<String>("AUDITFILE", null);
                }
            }
            [CalculatedPath("$COMPANYDRAFT$/$TEMPORARYAUDIT")]
            public static String TemporaryAuditFilePath
            {
                get
                {
                    return GetSetting<String>("TEMPORARYAUDITFILE", null);
                }
            }
            [CalculatedPath("$BRATALINTEMP$/$RESPONSEINI")]
            public static String ResponseFilePath
            {
                get
                {
                    return GetSetting<String>("RESPONSEFILE", null);
                }
            }
            /// <summary>
            /// Initialize seeds "Paths.APPLICATIONLOGFILE" in the temp folder; once
            /// Locations.COMMONAPPDATA resolves, the recalculation replaces it with this location.
            /// </summary>
            [CalculatedPath("$COMMONAPPDATA$/$ACALOG")]
            public static String ApplicationLogFilePath
            {
                get
                {
                    return GetSetting<String>("APPLICATIONLOGFILE", null);
                }
            }
            [CalculatedPath("$COMMONAPPDATA$/$ACABOOTLOG")]
            public static String ApplicationBootLogFilePath
            {
                get
                {
                    return GetSetting<String>("APPLICATIONBOOTLOGFILE", null);
                }
            }
            [CalculatedPath("$COMMONAPPDATA$/$BRATALINFORMSLOG")]
            public static String BratalinFormsLogFilePath
            {
                get
                {
                    return GetSetting<String>("BRATALINFORMSLOGFILE", null);
                }
            }
            
            [CalculatedPath("$APPLICATION$/$COMPANYSETUPEXE")]
            public static String CompanySetupExeFilePath
            {
                get
                {
                    return GetSetting<String>("COMPANYSETUPEXEFILE", null);
                }
            }
            
            /// <summary>
            /// After InstallIniFile's constructor this points into the plain local data folder; its
            /// Load then moves it under AppSubDir or the configured folder.
            /// </summary>
            [CalculatedPath("$LOCALAPPDATA$/$SETTINGSINI")]
            public static String SettingsIniFilePath
            {
                get
                {
                    return GetSetting<String>("SETTINGSINIFILE", null);
                }
            }
            
            [CalculatedPath("$APPLICATION$/$EACAWIZARD")]
            public static String EacaWizardFilePath
            {
                get
                {
                    return GetSetting<String>("EACAWIZARDFILE", null);
                }
            }
            [CalculatedPath("$APPLICATION$/$TIPS")]
            public static String TipsFilePath
            {
                get
                {
                    return GetSetting<String>("TIPSFILE", null);
                }
            }
            [CalculatedPath("$APPLICATION$/$HELP")]
            public static String HelpFilePath
            {
                get
                {
                    return GetSetting<String>("HELPFILE", null);
                }
            }
            [CalculatedPath("$APPLICATION$/$ERRORREPORT")]
            public static String ErrorReportFilePath
            {
                get
                {
                    return GetSetting<String>("ERRORREPORTFILE", null);
                }
            }

            #endregion
        }

        #region Final

        public static int FilingYear
        {
            // Starts as the current year from SetDefaults; setFilingAndRunAsYears replaces it once
            // a config ini or audit file year is saved.
            get { return GetSetting<int>("Settings.FilingYear", null); }
        }
        public static int RunAsYear
        {
            // Equals FilingYear unless that year is missing from SupportedYears.Instance, in which
            // case it is the largest supported year.
            get { return GetSetting<int>("Settings.RunAsYear", null); }
        }

        public static bool IsLoggingEnabled
        {
            get { return GetSetting<bool>("Settings.IsLoggingEnabled", null); }
        }
        public static bool VerboseLogging
        {
            get { return GetSetting<bool>("Settings.VerboseLogging", null); }
        }

        public static void SetIsLoggingEnabled(Boolean isEnabled, String changedBy)
        {
            // Initialize calls this last, with the logging state setLogging recorded while
            // settings were still loading.
            SaveSetting("Settings.IsLoggingEnabled", isEnabled, changedBy);
        }

        public static Boolean IsTestDrive
        {
            get { return GetSetting<Boolean>("Settings.IsTestDrive", null); }
        }
        /// <summary>
        /// Assigned by Initialize, each just before its Load call.
        /// </summary>
        public static ConfigIniFile ConfigIni { get; set; }
        public static SettingsIniFile SettingsIni { get; set; }
        public static InstallIniFile InstallIni { get; set; }

        public static String VendorApp { get; set; }
        public static Boolean IsInteractive { get; set; }

        public static Boolean AreCorrectionsEnabled { get; set; } = true;
        #endregion

        #region Draft

        public static FormSeries FormSeries { get; set; }

        public static Int32 TestDriveMax
        {
            get
            {
                return GetSetting<int>("Settings.TestDriveMax", null);
            }
        }

        public static Boolean UseExternalResources { get; set; }


        #endregion


        public static void SetDefaults()
        {
            // The year defaults come from the local clock and are replaced when a config ini or
            // audit file year arrives.
            SaveSetting("Settings.FilingYear", DateTime.Now.Year, "app.default");
            SaveSetting("Settings.RunAsYear", DateTime.Now.Year, "app.default");

            SaveSetting("Settings.IsLoggingEnabled", false, "app.default"); // turned off initially; turned on after we've gathered all paths so that the ATRIXTEMP folder will resolve to the correct path
            SaveSetting("Settings.VerboseLogging", false, "app.default");

            SaveSetting("Settings.IsTestDrive", false, "app.default");

            VendorApp = "";
            IsInteractive = false;
            FormSeries = null;
            UseExternalResources = false;
        }

        /// <summary>
        /// Maps a full setting name to an action SaveSetting runs after that setting is created or
        /// changed. Both year sources share one action and both form sources another, and each
        /// action reads both of its sources again, so the result does not depend on which source
        /// changed last.
        /// </summary>
        private static Dictionary<String, Action<String>> m_managedVariableResolvers = new Dictionary<String, Action<String>>()
        {
            { "SettingsIni.EnableLogging",      (changedBy => 
                {
                    setLogging(changedBy);
                })},
            { "SettingsIni.LoggerCategories",   (changedBy => 
                {
                    setLoggingCategories(changedBy);
                })},
            
            { "AuditFile.FilingYear",           (changedBy => { 
                setFilingAndRunAsYears(changedBy); 
            }) },
            { "ConfigIni.Year",                 (changedBy => { 
                setFilingAndRunAsYears(changedBy); 
            }) },

            { "AuditFile.FormType",             (changedBy => { 
                setFormName(changedBy);
            }) },
            { "ConfigIni.Form",                 (changedBy => { 
                setFormName(changedBy);
            }) }
        };

        /// <summary>
        /// Splits on commas without trimming, so "A, B" gives "A" and " B". The cast throws
        /// InvalidCastException if Logger.Implementation is not a LoggerImplementation.
        /// </summary>
        private static void setLoggingCategories(String changedBy)
        {
            var loggerCategories = "";
            if (DoesSettingExist("SettingsIni.LoggerCategories"))
            {
                loggerCategories = GetSetting<String>("SettingsIni.LoggerCategories", null);
            }
            if (!String.IsNullOrEmpty(loggerCategories))
            {
                ((LoggerImplementation)Logger.Implementation).LoggerCategories = loggerCategories.Split(",".ToCharArray()).ToList();
            }
        }
        private static void setFormName(String changedBy)
        {
            Logger.Log("Setting form name...");
            var auditFileFormName = "";
            if (DoesSettingExist("AuditFile.FormType"))
            {
                auditFileFormName = GetSetting<String>("AuditFile.FormType", null);
            }
            var configIniFormName = "";
            if (DoesSettingExist("ConfigIni.Form"))
            {
                configIniFormName = GetSetting<String>("ConfigIni.Form", null);
            }

            // The audit file form wins; the config ini form is used only when the audit file gave
            // none.
            var useFormName = auditFileFormName;
            if (String.IsNullOrEmpty(useFormName))
            {
                useFormName = configIniFormName;
            }
            if (useFormName == "")
            {
                return;
            }

            Logger.Log("Using {0} as the form name...", useFormName);

            // Single throws InvalidOperationException unless exactly one form series has this
            // SignalFormName, so an unknown form name makes the save that triggered this resolver
            // throw.
            FormSeries = FormSeries.All.Where(fs => fs.SignalFormName == useFormName).Single();

            // These two saves make the FileNames expressions that use $SignalFormName$ and
            // $FormSeriesLetter$ resolvable.
            SaveSetting("Settings.SignalFormName", useFormName, changedBy);
            SaveSetting("Settings.FormSeriesLetter", FormSeries.Letter, changedBy);
        }
        private static void setFilingAndRunAsYears(String changedBy)
        {
            var auditFileYear = 0;
            if (DoesSettingExist("AuditFile.FilingYear"))
            {
                auditFileYear = GetSetting<int>("AuditFile.FilingYear", null);
            }
            var configIniYear = 0;
            if (DoesSettingExist("ConfigIni.Year"))
            {
                configIniYear = GetSetting<int>("ConfigIni.Year", null);
            }

            // Zero stands for no year: the audit file year wins, then the config ini year; with
            // neither, both settings are left as they are.
            var useYear = auditFileYear;
            if (useYear == 0)
            {
                useYear = configIniYear;
            }
            if (useYear == 0)
            {
                return;
            }

            SaveSetting("Settings.FilingYear", useYear, changedBy);
            SaveSetting("Settings.RunAsYear", useYear, changedBy);

            // If the chosen year is supported, the save below repeats RunAsYear and returns early
            // as unchanged; if not, FilingYear keeps the year while RunAsYear becomes
            // SupportedYears.Instance.Max().
            var supportedYears = SupportedYears.Instance;
            if (!supportedYears.Contains(useYear))
            {
                useYear = supportedYears.Max();
            }
            SaveSetting("Settings.RunAsYear", useYear, changedBy);
        }
        private static void setLogging(String changedBy)
        {
            // Logging is on if either the app config's "Settings.IsLoggingEnabled" or the settings
            // ini's EnableLogging is true.
            var isLoggingEnabled = BratalinSettings.AppSettings.IsLoggingEnabled;
            if (!isLoggingEnabled && DoesSettingExist("SettingsIni.EnableLogging"))
            {
                isLoggingEnabled = GetSetting<Boolean>("SettingsIni.EnableLogging", null);
            }

            // During Initialize the result is only recorded in m_isPhase2LoggingEnabled and
            // applied when Initialize finishes.
            if (m_isInitializing)
            {
                m_isPhase2LoggingEnabled = isLoggingEnabled;
                return;
            }

            SaveSetting("Settings.IsLoggingEnabled", isLoggingEnabled, changedBy);
            LoggerImplementation.EnableLogging = isLoggingEnabled;
        }

        private static void calculateAllPaths(String changedBy)
        {
            // Runs Locations, then FileNames, then Paths, so in one pass the paths see the folders
            // and file names computed just before them.
            calculatePaths("Locations",     changedBy,  "Folder");
            calculatePaths("FileNames",     changedBy,  "FileName");
            calculatePaths("Paths",         changedBy,  "Path");
        }

        private static void calculatePaths(String sectionName, String changedBy, String ignoreTextInName)
        {
            // Takes only public static properties carrying CalculatedPathAttribute; the nested
            // type is looked up by name, so sectionName must match the class name exactly.
            // Reflection promises no property order, but each changed save recalculates again, so
            // dependent paths settle in later passes.
            var paths = Assembly.GetExecutingAssembly().GetType("AcaPreparer.BratalinSettings").GetNestedType(sectionName)
                         .GetProperties(BindingFlags.Static | BindingFlags.Public)
                         .Where(p => p.GetCustomAttributes<CalculatedPathAttribute>().Count() > 0)
                         .Select(p => new
                         {
                             Name = p.Name,
                             Path = p.GetCustomAttribute<CalculatedPathAttribute>().PathCalculator
                         }).ToList();
            foreach (var path in paths)
            {
                String pathString = "";
                // Example: "$COMPANY$/Drafts" with "Locations.COMPANY" = "C:\Co" gives the pieces
                // "C:\Co" and "Drafts", joined to "C:\Co\Drafts".
                var pathParts = path.Path.Split("/".ToCharArray());
                var tempString = "";
                foreach (var part in pathParts)
                {
                    var value = analyzeExpression(part);
                    // Any blank piece makes the whole path unresolvable.
                    if (value == "")
                    {
                        tempString = "";
                        break;
                    }

                    // A separator goes only between pieces, and only if the text so far does not
                    // already end with one.
                    if (tempString != "" && !tempString.EndsWith("\\"))
                    {
                        tempString += "\\";
                    }
                    tempString += value;
                }
                if (tempString == "")
                {
                    // An unresolved path is not saved, so a value stored earlier stays until its
                    // inputs resolve again.
                    continue;
                }
                pathString = tempString;

                var pathPropertyName = getPathPropertyName(ignoreTextInName, path.Name);
                // The stored name is the section plus the stripped property name, such as
                // "Paths.CONFIGINIFILE".
                SaveSetting(sectionName + "." + pathPropertyName, pathString, changedBy);
            }
        }
        private static String getPathPropertyName(String ignoreTextInName, String propertyName)
        {
            // Cuts at the last occurrence and drops everything from there on, then upper-cases:
            // "CompanyDraftDatabaseFolder" with "Folder" gives "COMPANYDRAFTDATABASE"; a name
            // without the text is only upper-cased.
            var index = propertyName.LastIndexOf(ignoreTextInName);
            if (index > -1)
            {
                propertyName = propertyName.Substring(0, index);
            }
            propertyName = propertyName.ToUpper();
            return propertyName;
        }

        /* path expressions can contain either static text, embedded variables, or conditionals.
         * embedded variables can refer to other path specifications using the $VariableName$ notation.  
         * strings not preceeded by dollar-signs are static text.
         * conditionals are delineated as $a?b:c$ where 'a' refers to a boolean setting that selects 'b' when true and 'c' otherwise.
         */
        private static String analyzeExpression(String expr)
        {
            if (m_isInitializing)
            {
                Logger.Log("Analyzing path expression:  \"{0}\"...", expr);
            }
            var atoms = getExprAtoms(expr);
            String ret = "";
            foreach (var atom in atoms)
            {
                if (m_isInitializing)
                {
                    Logger.Log("Analyzing path atom:  \"{0}\"...", atom.Value);
                }
                var value = "";
                if (atom.ValueIsStatic)
                {
                    value = atom.Value;
                }
                else
                {
                    var exprVariable = atom.Value;
                    if (exprVariable.Contains("?"))
                    {
                        // Splitting on both '?' and ':' gives the flag name, the text for true and
                        // the text for false; a missing flag setting stops evaluating the piece.
                        var exprs = exprVariable.Split(new char[] { '?', ':' });
                        if (!DoesSettingExist(exprs[0]))
                        {
                            value = "";
                            break;
                        }

                        if (GetSetting<Boolean>(exprs[0], null))
                        {
                            value = exprs[1];
                        }
                        else
                        {
                            value = exprs[2];
                        }
                    }
                    else
                    {
                        // A missing variable clears the result, so the piece, and with it the
                        // whole path, is skipped.
                        if (!DoesSettingExist(exprVariable))
                            { ret = ""; break; }

                        value = GetSetting<String>(exprVariable, null);
                    }

                }

                // A blank atom, static or from a setting, makes the whole piece blank.
                if (string.IsNullOrEmpty(value))
                {
                    if (m_isInitializing)
                    {
                        Logger.Log("Value is blank");
                    }

                    return "";
                }
                ret += value;
            }
            if (m_isInitializing)
            {
                Logger.Log("Value is \"{0}\"", ret);
            }
            return ret;
        }

        /// <summary>
        /// A "$" opens a variable that runs to the next "$"; other text is static. Example:
        /// "AUDITFILE_$SignalFormName$_x" gives static "AUDITFILE_", variable "SignalFormName" and
        /// static "_x". A variable still open at the end is kept, so "$INSTALLINI" gives variable
        /// "INSTALLINI".
        /// </summary>
        private static List<ExprAtom> getExprAtoms(String expr)
        {
            List<ExprAtom> ret = new List<ExprAtom>();

            String current = "";
            Char valueType = '\0';

            // Trims valueType from both ends; for static text valueType is '\0', so nothing
            // visible is removed.
            Action addCurrent = () =>
            {
                if (current != "")
                {
                    ret.Add(new ExprAtom()
                    {
                        Value = current.Trim(valueType),    // remove the dollar-signs
                        ValueIsStatic = !current.StartsWith("$")    // strings not preceeded by dollar-signs are static text
                    });
                    current = "";
                }
            };

            foreach (var c in expr)
            {
                if (valueType != '\0')
                {
                    current += c;
                    if (c == valueType)
                    {
                        addCurrent();
                        // The closing dollar sign ends the variable; the next character starts
                        // static text again.
                        valueType = '\0';
                    }
                }
                else
                {
                    if (c == '$')
                    {
                        addCurrent();
                        valueType = '$';
                        // The variable atom starts with its "$" so addCurrent can tell it apart
                        // from static text.
                        current = c.ToString();
                    }
                    else
                    {
                        current += c;
                    }
                }
            }
            // Flushes the last atom, including a variable with no closing dollar sign.
            addCurrent();

            return ret;
        }

        /// <summary>
        /// Stores the getter value of each property marked BuiltInPath as
        /// "&lt;TypeName&gt;.&lt;NAME&gt;", with ignoreTextInName stripped as in calculatePaths;
        /// FileNames.HeaderFileName becomes "FileNames.HEADER". A non-null instance switches to
        /// public instance properties read from that object. A getter returning null or "" stores
        /// nothing.
        /// </summary>
        public static void RegisterBuiltIns(Type type, Object instance, String ignoreTextInName)
        {
            List<PropertyInfo> builtInPropertyInfos = null;
            if (instance != null)
            {
                builtInPropertyInfos = type.GetProperties(BindingFlags.Instance | BindingFlags.Public)
                                        .Where(p => p.GetCustomAttributes<BuiltInPathAttribute>().Count() > 0)
                                        .ToList();
            }
            else
            {
                builtInPropertyInfos = type.GetProperties(BindingFlags.Static | BindingFlags.Public)
                                        .Where(p => p.GetCustomAttributes<BuiltInPathAttribute>().Count() > 0)
                                        .ToList();
            }

            foreach(var info in builtInPropertyInfos)
            {
                var pathPropertyName = getPathPropertyName(ignoreTextInName, info.Name);
                SaveSetting(type.Name + "." + pathPropertyName, info.GetValue(instance), type.Name + ".default");
            }
        }
    }
}
