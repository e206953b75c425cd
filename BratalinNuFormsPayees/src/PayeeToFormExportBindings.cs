/*
 * A plain list of PayeeToFormExportBinding items behind the export binding definitions interface.
 */
using Bratalin.NuForms.Interfaces.Payees;
using System.Collections.Generic;

namespace Bratalin.NuForms.Payees
{
    public class PayeeToFormExportBindings : List<PayeeToFormExportBinding>, IPropertyExportBindingDefinitions<PayeeToFormExportBinding, string>
    {
    }
}
