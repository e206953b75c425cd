using AcaSupport;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Reflection;

namespace AcaPreparer
{
    public static partial class BratalinSettings
    {
        /// <summary>
        /// Copies every app config appSettings entry into Settings. Keys with no dot, or that start
        /// with "Settings.", go to the BratalinSettings property of the same name. All other keys
        /// are stored in the settings store unchanged.
        /// </summary>
        public static class AppSettings
        {
            public static Dictionary<String, String> Settings { get; set; }

            public static void Load()
            {
                Settings = new Dictionary<String, String>();
                foreach (var key in ConfigurationManager.AppSettings.AllKeys)
                {
                    var value = ConfigurationManager.AppSettings[key];
                    Settings[key] = value;

                    // A key with no dot or with "Settings." must name a public static property of
                    // BratalinSettings. Otherwise property is null and the load throws
                    // NullReferenceException.
                    if (!key.Contains(".") || key.StartsWith("Settings."))
                    {
                        var propertyName = key.Replace("Settings.", "");
                        var property = typeof(BratalinSettings).GetProperty(
                            propertyName, BindingFlags.Static | BindingFlags.Public);

                        // A read-only property is set through its stored "Settings.X" value. A
                        // writable property is assigned directly and does not go through the
                        // store.
                        if (property.SetMethod == null)
                        {
                            /* setting is read-only, save it separately (do not overwrite saved settings)*/
                            SaveSetting("Settings." + propertyName, ValueCoercion.Coerce(value, property.PropertyType), "AppSettings");
                        }
                        else
                        {
                            property.SetValue(null, ValueCoercion.Coerce(value, property.PropertyType));
                        }

                    }
                    else
                    {
                        SaveSetting(key, value, "AppSettings");
                    }
                }
            }

            // all settings that used to be in Bratalin.AppSettings class, now included here for compatibility
            
            
            public static Boolean IsLoggingEnabled
            {
                get
                {
                    // Boolean.Parse throws FormatException for any text other than true or false,
                    // in any case.
                    return (Settings.ContainsKey("Settings.IsLoggingEnabled") && Boolean.Parse(Settings["Settings.IsLoggingEnabled"]));
                }
            }
            public static Boolean VerboseLogging
            {
                get
                {
                    return (Settings.ContainsKey("Settings.VerboseLogging") && Boolean.Parse(Settings["Settings.VerboseLogging"]));
                }
            }
            
            public static Boolean AreCorrectionsEnabled
            {
                get
                {
                    // True unless the key is present and says false.
                    return (!Settings.ContainsKey("Settings.AreCorrectionsEnabled") || (Settings.ContainsKey("Settings.AreCorrectionsEnabled") && Boolean.Parse(Settings["Settings.AreCorrectionsEnabled"])));
                }
            }
        }
    }
}
