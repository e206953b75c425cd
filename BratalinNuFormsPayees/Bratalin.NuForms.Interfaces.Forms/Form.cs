using System.Collections.Generic;

namespace Bratalin.NuForms.Interfaces.Forms
{
    /// <summary>
    /// A filled form: its pages in the order they were written.
    /// </summary>
    public class Form
    {
        public Form()
        {
            FormPages = new List<FormPage>();
        }

        public string FormName { get; set; }
        public IEnumerable<FormPage> FormPages { get; set; }
    }
}
