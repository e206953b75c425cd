/*
 * Reads process arguments of the form "/flag value" and republishes the values of cfg, v, key and
 * reg as settings named "CommandLine.<Name>" in the shared BratalinSettings store. The arguments
 * are parsed once, on first use, into a dictionary keyed by the lowercased flag without its slash.
 * Load runs SetDefaults and then saves each value; a flag that is absent yields null, which
 * SaveSetting ignores, so the getters then fall back to the default for their type.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace AcaPreparer
{
    public static partial class BratalinSettings
    {
        public static class CommandLine
        {
            public static void SetDefaults()
            {
                // SaveSetting drops empty strings, so none of these four calls adds an entry to
                // the store.
                saveSetting("ConfigIniPath", "", "CommandLine.default");
                saveSetting("VendorCode", "", "CommandLine.default");
                saveSetting("EncryptionKey", "", "CommandLine.default");
                saveSetting("RegValue", "", "CommandLine.default");
            }
            public static void Load()
            {
                SetDefaults();
                // An empty changedBy makes saveSetting record "CommandLine" as the source. Saving
                // ConfigIniPath lets the Paths.ConfigIniFilePath expression
                // "$CommandLine.ConfigIniPath" resolve.
                saveSetting("ConfigIniPath", getCommandLineValue("cfg"), "");
                saveSetting("VendorCode", getCommandLineValue("v"), "");
                saveSetting("EncryptionKey", getCommandLineValue("key"), "");
                saveSetting("RegValue", getCommandLineValue("reg"), "");
            }

            public static String ConfigIniPath
            {
                get { return getSetting<String>("ConfigIniPath"); }
            }
            public static String VendorCode
            {
                get { return getSetting<String>("VendorCode"); }
            }
            public static String EncryptionKey
            {
                get { return getSetting<String>("EncryptionKey"); }
            }
            public static String RegValue
            {
                get { return getSetting<String>("RegValue"); }
            }

            private static T getSetting<T>(String settingName)
            {
                // The prefixed name always contains a dot, so GetSetting matches it exactly
                // instead of by short name.
                return BratalinSettings.GetSetting<T>("CommandLine." + settingName, null);
            }
            private static void saveSetting(String settingName, Object settingValue, String changedBy = "")
            {
                if (String.IsNullOrEmpty(changedBy))
                {
                    changedBy = "CommandLine";
                }
                BratalinSettings.SaveSetting("CommandLine." + settingName, settingValue, changedBy);
            }

            #region Argument Collection

            private static Dictionary<String, String> m_argDict = null;

            private static Dictionary<String, String> ArgDict
            {
                get
                {
                    if (m_argDict == null)
                    {
                        // Skip(1) drops the executable path, which Environment.GetCommandLineArgs
                        // returns first. m_argDict is assigned only after a successful parse, so a
                        // parse that throws is tried again on the next access.
                        var args = Environment.GetCommandLineArgs().Skip(1).ToList();
                        if (args.Count == 0)
                        {
                            throw new Exception("Malformed command line.  No arguments specified.");
                        }

                        m_argDict = parseArgDict(args);
                    }
                    return m_argDict;
                }
            }
            private static String getCommandLineValue(String key)
            {
                // The key is lowercased because parseArgDict lowercases every flag, so "/CFG" and
                // "/cfg" are the same flag.
                if (!ArgDict.ContainsKey(key.ToLower()))
                {
                    return null;
                }

                return ArgDict[key.ToLower()];
            }

            /// <summary>
            /// Example: "/cfg a.ini /x /v AB" gives {cfg: "a.ini", x: "", v: "AB"}; a flag directly
            /// followed by another flag is stored as "". A repeated flag keeps its last value,
            /// values keep their case, and a flag that ends the list is not added because no value
            /// follows it.
            /// </summary>
            private static Dictionary<String, String> parseArgDict(List<String> args)
            {
                var ret = new Dictionary<String, String>();
                var currentFlag = "";
                foreach (var arg in args)
                {
                    if (arg.StartsWith("/"))
                    {
                        if (currentFlag != "")
                        {
                            ret[currentFlag] = "";
                        }
                        currentFlag = arg.Trim().ToLower().Substring(1);
                    }
                    else
                    {
                        if (currentFlag == "")
                        {
                            // A value with no pending flag, such as a first argument without "/",
                            // is rejected here.
                            throw new Exception(String.Format("Malformed command line.  Unexpected value \"{0}\".", arg));
                        }
                        ret[currentFlag] = arg;
                        currentFlag = "";
                    }
                }
                return ret;
            }

            #endregion
        }
    }
}
