/*
 * Exports SsnVerifEmployee records to a form through the base exporter. It forwards the payer,
 * bindings and form definition, and passes a resolver list holding just this namespace's
 * FIRSTLASTFULLNAME calculator.
 */
using System.Collections.Generic;
using Bratalin.NuForms.Forms;
using Bratalin.NuForms.Interfaces.Payees;

namespace Bratalin.NuForms.Payees.SsnVerif
{
    public class SsnVerifEmployeeToFormExporter : PayeeToFormExporter<SsnVerifEmployee>
    {
		public SsnVerifEmployeeToFormExporter(
			Payer payer, 
			List<PayeeToFormExportBinding> bindings, 
			FormDefinition formDef)
			: base(
				payer,
				bindings,
				new List<IValueResolver<Entity, string>>
               {
				   new FirstLastFullNameCalculator()
               },
				formDef)
		{
		}
    }
}
