using System.Collections.Generic;

namespace Bratalin.NuForms.Interfaces.Forms
{
    /// <summary>
    /// One printed page and the field values written on it.
    /// </summary>
    public class FormPage
    {
        public FormPage()
        {
            FormFields = new List<FormField>();
        }

        public int PageNumber { get; set; }
        public IEnumerable<FormField> FormFields { get; set; }
    }
}
