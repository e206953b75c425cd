using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Bratalin.NuForms
{
    /// <summary>
    /// Reads NuForm text data: a header line naming the file type, NAME=VALUE field definitions,
    /// then sections, each opened by a "[NAME]" line and holding '|'-separated lines. Blank lines
    /// are skipped.
    /// </summary>
    public class NuFormDataReader
    {
        public void ParseFileData(string text, string fileHeader, out Dictionary<string, string> fieldDefs, out Dictionary<string, List<List<string>>> sectionData)
        {
            fieldDefs = new Dictionary<string, string>();
            sectionData = new Dictionary<string, List<List<string>>>();
            List<string> lines = text.Split('\n').Select(l => l.Trim()).Where(l => l != "").ToList();

            if (lines.Count == 0 || lines[0] != fileHeader)
            {
                throw new InvalidDataException($"The file is not a {fileHeader} file.");
            }

            List<List<string>> section = null;
            foreach (string line in lines.Skip(1))
            {
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    // A section named twice continues where it left off.
                    string name = line.Substring(1, line.Length - 2).Trim();
                    if (!sectionData.TryGetValue(name, out section))
                    {
                        section = new List<List<string>>();
                        sectionData.Add(name, section);
                    }
                }
                else if (section != null)
                {
                    section.Add(line.Split('|').ToList());
                }
                else if (line.Contains("="))
                {
                    fieldDefs[line.Substring(0, line.IndexOf('=')).Trim()] = line.Substring(line.IndexOf('=') + 1).Trim();
                }
            }
        }

        /// <summary>
        /// Gives the trimmed column, or null when it is blank or missing.
        /// </summary>
        public string GetLineField_String(List<string> line, int index)
        {
            if (index >= line.Count || line[index].Trim() == "")
            {
                return null;
            }
            return line[index].Trim();
        }
    }
}
