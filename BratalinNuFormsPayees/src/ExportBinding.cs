/*
 * One export binding: a source class name, a property expression read from the source, and the
 * target BindTo, all three listed by ToString.
 */
using Bratalin.NuForms.Interfaces.Payees;

namespace Bratalin.NuForms.Payees
{
    public class ExportBinding : IPropertyExportBindingDefinition<string>
    {
        public override string ToString()
        {
            return $"SourceClassName = {ClassName}, PropertyExpr = {PropertyExpr}, BindTo = {BindTo}";
        }

        public string ClassName { get; set; }
        public string PropertyExpr { get; set; }
        public string BindTo { get; set; }
    }
}
