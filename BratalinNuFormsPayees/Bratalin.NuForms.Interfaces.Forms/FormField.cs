namespace Bratalin.NuForms.Interfaces.Forms
{
    /// <summary>
    /// One field value on a page; ItemNumber tells rows of the same field apart.
    /// </summary>
    public class FormField
    {
        public string FieldName { get; set; }
        public int ItemNumber { get; set; }
        public string Value { get; set; }
    }
}
