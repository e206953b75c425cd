/*
 * Form export binding adding a BindingType, which chooses how the value is produced, and an
 * optional ItemNumber that repeater bindings require as their row slot.
 */
using Bratalin.NuForms.Interfaces.Payees;

namespace Bratalin.NuForms.Payees
{
    public class PayeeToFormExportBinding : ExportBinding
    {
        public override string ToString()
        {
            return $"FieldName = {BindTo}, SourceClassName = {ClassName}, PropertyExpr = {PropertyExpr}, BindingType = {BindingType}, ItemNumber = {ItemNumber}";
        }

        public PayeeToFormBindingType BindingType { get; set; }
        public int? ItemNumber { get; set; }
    }
}
