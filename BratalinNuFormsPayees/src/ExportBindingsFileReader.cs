/*
 * Turns bindings text into an ExportBindings list: Load reads a whole file and hands its text to
 * Parse, which lets the inherited ParseFileData split it into sections of field lists, passing the
 * string "NUFORM PAYEE EXPORT BINDINGS", then builds one ExportBinding per line of the BINDINGS
 * section.
 */
using Bratalin.NuForms.Payees;
using System.Collections.Generic;
using System.IO;

namespace Bratalin.NuForms.Payees
{
    public class ExportBindingsFileReader : NuFormDataReader
    {
        /// <summary>
        /// Column indexes within one section line: class name first, property expression second,
        /// bind target third.
        /// </summary>
        private readonly int FIELD_CLASSNAME = 0;
        private readonly int FIELD_PROPERTYNAME = 1;
        private readonly int FIELD_FIELDNAME = 2;

        public ExportBindings Load(string path)
        {
            return Parse(System.IO.File.ReadAllText(path));
        }

        public ExportBindings Parse(string text)
        {
            ExportBindings rv = new ExportBindings();

            Dictionary<string, string> fieldDefs = null;
            Dictionary<string, List<List<string>>> sectionData = null;

            ParseFileData(text, "NUFORM PAYEE EXPORT BINDINGS", out fieldDefs, out sectionData);

            foreach (string section in sectionData.Keys)
            {
                foreach (var sectionLine in sectionData[section])
                {
                    // Lines from any other section are skipped.
                    if (section == "BINDINGS")
                    {
                        rv.Add(new ExportBinding()
                        {
                            ClassName = GetLineField_String(sectionLine, FIELD_CLASSNAME),
                            PropertyExpr = GetLineField_String(sectionLine, FIELD_PROPERTYNAME),
                            BindTo = GetLineField_String(sectionLine, FIELD_FIELDNAME),
                        });
                    }
                }
            }

            return rv;
        }
    }
}
