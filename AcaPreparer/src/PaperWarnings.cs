using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace AcaPreparer
{
    /// <summary>
    /// The vendor's notes on the paper a form is printed on, which the viewer shows with the form.
    /// They are read from paperwarnings.dat in the application folder, one line per vendor and form:
    /// "vendorCode TAB formName TAB paperWarning TAB specialPaper"; the vendor code "*" stands for
    /// every vendor that has no line of its own for the form. No file or no line means no note (null).
    /// </summary>
    public class PaperWarnings
    {
        public const string FileName = "paperwarnings.dat";

        private List<string[]> m_entries;

        public string Lookup(string vendorCode, string formName)
        {
            return find(vendorCode, formName)?.ElementAtOrDefault(2);
        }

        public string SpecialPaperLookup(string vendorCode, string formName)
        {
            return find(vendorCode, formName)?.ElementAtOrDefault(3);
        }

        private string[] find(string vendorCode, string formName)
        {
            if (m_entries == null)
            {
                var path = Path.Combine(BratalinSettings.Locations.ApplicationFolder, FileName);
                m_entries = File.Exists(path)
                    ? File.ReadAllLines(path).Select(l => l.Split('\t')).Where(f => f.Length >= 3).ToList()
                    : new List<string[]>();
            }
            return m_entries.FirstOrDefault(f => f[0] == vendorCode && f[1] == formName)
                ?? m_entries.FirstOrDefault(f => f[0] == "*" && f[1] == formName);
        }
    }
}
