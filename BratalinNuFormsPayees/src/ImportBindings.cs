/*
 * A plain list of ImportBinding items behind the import binding definitions interface.
 */
using Bratalin.NuForms.Interfaces.Payees;
using System.Collections.Generic;

namespace Bratalin.NuForms.Payees
{
    public class ImportBindings : List<ImportBinding>, IPropertyImportBindingDefinitions<ImportBinding, string>
    {
    }
}
