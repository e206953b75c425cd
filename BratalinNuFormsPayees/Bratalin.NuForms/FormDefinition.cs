using Bratalin.NuForms.Forms;
using System.Collections.Generic;

namespace Bratalin.NuForms
{
    /// <summary>
    /// The fields of one form, by name and data type.
    /// </summary>
    public class FormDefinition
    {
        public FormDefinition()
        {
            FormFieldDefinitions = new List<FormFieldDefinition>();
        }

        public string FormName { get; set; }
        public List<FormFieldDefinition> FormFieldDefinitions { get; set; }
    }
}
