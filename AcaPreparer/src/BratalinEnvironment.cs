using System;

namespace Bratalin.Environment
{
    /// <summary>
    /// The version of the operating system the program runs on, as the promotions service gets it.
    /// </summary>
    public static class OperatingSystemVersion
    {
        public static Version OsVersionNumber => System.Environment.OSVersion.Version;
    }

    /// <summary>
    /// The version of the .NET runtime the program runs on, major.minor (e.g. "10.0").
    /// </summary>
    public static class DotNetVersion
    {
        public static string ShortDisplayVersion => System.Environment.Version.ToString(2);
    }
}
