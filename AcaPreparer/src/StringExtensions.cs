namespace AcaPreparer
{
    public static class StringExtensions
    {
        /// <summary>
        /// Whether the text is neither null nor empty.
        /// </summary>
        public static bool HasValue(this string text)
        {
            return !string.IsNullOrEmpty(text);
        }

        /// <summary>
        /// The format with its placeholders filled ("{0}State{1}".WithParams("JanTotalEmpCount", "NJ")
        /// gives "JanTotalEmpCountStateNJ"); string.Format.
        /// </summary>
        public static string WithParams(this string format, params object[] args)
        {
            return string.Format(format, args);
        }
    }
}
