namespace AcaPreparer.Properties
{
    /// <summary>
    /// The program's text resources. The promotions service's default address is a setting
    /// (app.config "Resources.DefaultEfileStatsServiceUrl"), so it can point at this machine.
    /// </summary>
    public static class Resources
    {
        public static string DefaultEfileStatsServiceUrl => BratalinSettings.GetSetting<string>("Resources.DefaultEfileStatsServiceUrl");

        public static string GetEfileStatsPage => "GetEfileStats.aspx";

        /// <summary>The export password (app.config "Resources.ExportKey"); none ships, so no password is accepted until one is set.</summary>
        public static string ExportKey => BratalinSettings.GetSetting<string>("Resources.ExportKey");
    }
}
