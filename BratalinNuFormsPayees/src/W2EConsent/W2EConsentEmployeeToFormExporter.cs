/*
 * Exports W2EConsentEmployee records to a form through the base exporter, forwarding the payer,
 * bindings and form definition. Its resolvers are this namespace's FIRSTLASTFULLNAME and LASTFOUR.
 */
using System.Collections.Generic;
using Bratalin.NuForms.Forms;
using Bratalin.NuForms.Interfaces.Payees;

namespace Bratalin.NuForms.Payees.W2EConsent
{
    public class W2EConsentEmployeeToFormExporter : PayeeToFormExporter<W2EConsentEmployee>
    {
		public W2EConsentEmployeeToFormExporter(
			Payer payer, 
			List<PayeeToFormExportBinding> bindings, 
			FormDefinition formDef)
			: base(
				payer,
				bindings,
				new List<IValueResolver<Entity, string>>
               {
				   new FirstLastFullNameCalculator(),
				   new LastFourCalculator()
               },
				formDef)
		{
		}
    }
}
