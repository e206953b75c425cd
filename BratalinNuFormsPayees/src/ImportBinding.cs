/*
 * One import binding: a class name, a slash-separated property path on the payee, and the source
 * key BindTo; ToString labels the path PropertyName.
 */
using Bratalin.NuForms.Interfaces.Payees;

namespace Bratalin.NuForms.Payees
{
    public class ImportBinding : IPropertyImportBindingDefinition<string>
    {
        public override string ToString()
        {
            return $"ClassName = {ClassName}, PropertyName = {PropertyExpr}, BindTo = {BindTo}";
        }

        public string ClassName { get; set; }
        public string PropertyExpr { get; set; }
        public string BindTo { get; set; }
    }
}
