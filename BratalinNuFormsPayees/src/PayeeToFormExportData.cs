/*
 * Page counter shared by all payees within one export run.
 */
using Bratalin.NuForms.Interfaces.Payees;

namespace Bratalin.NuForms.Payees
{
    public class PayeeToFormExportData
    {
        public int CurrentPage { get; set; }
    }
}
