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
    }
}
