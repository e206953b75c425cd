/*
 * A plain list of ExportBinding items behind the export binding definitions interface.
 */
using Bratalin.NuForms.Interfaces.Payees;
using System.Collections.Generic;

namespace Bratalin.NuForms.Payees
{
    public class ExportBindings : List<ExportBinding>, IPropertyExportBindingDefinitions<ExportBinding, string>
    {
    }
}
