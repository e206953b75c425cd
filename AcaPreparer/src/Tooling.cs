/*
 * Holds shared windows; Init creates them owned by the given window and routes each Logger line
 * into the log window.
 */
using System.Windows;

namespace AcaPreparer
{
    public static class Tooling
    {
        public static LogWindow LogWindow { get; set; }

        public static EmployeePropertiesWindow EmployeePropertiesWindow { get; set; }

        public static void Init(Window window)
        {
            Tooling.LogWindow = new LogWindow();
            LogWindow = new LogWindow{Owner = window};
            EmployeePropertiesWindow = new EmployeePropertiesWindow{Owner = window};
            // LogWindow is read at each call, not captured once.
            AcaSupport.Logger.LineWritten = line => LogWindow.AddDebugLine(line);
        }
    }
}
