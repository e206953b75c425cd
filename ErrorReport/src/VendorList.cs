/*
 * Carries a settable array of vendor code strings.
 */
namespace ErrorReport
{
    class VendorList
    {
        /// <summary>
        /// Starts null; nothing here checks length, duplicates or contents.
        /// </summary>
        public string[] VendorCodes { get; set; }

    }
}
