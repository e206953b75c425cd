namespace AcaPreparer
{
    /// <summary>
    /// Manages the path to the root folder for AUF definitions
    /// </summary>
    public static class AufDefinitionPath
    {
        private static string m_aufDefinitionPath;

        public static string Value
        {
            // Falls back to the demo folder under Program Files (x86) whenever no path has been
            // set.
            get => m_aufDefinitionPath ?? "C:\\Program Files (x86)\\Bratalin Software\\Bratalin Forms\\Demo";
        }
    }
}
