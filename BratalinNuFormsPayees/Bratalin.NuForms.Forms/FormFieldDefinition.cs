using System;

namespace Bratalin.NuForms.Forms
{
    /// <summary>
    /// One field of a form definition; DataType (string, decimal or bool) decides how values are
    /// written.
    /// </summary>
    public class FormFieldDefinition
    {
        public string FieldName { get; set; }
        public Type DataType { get; set; }
    }
}
