/*
 * Exports T99EConsentEmployee records to a form through the base exporter with this namespace's
 * FIRSTLASTFULLNAME and LASTFOUR resolvers. Here LASTFOUR reads Rin instead of Tin.
 */
using System.Collections.Generic;
using Bratalin.NuForms.Forms;
using Bratalin.NuForms.Interfaces.Payees;

namespace Bratalin.NuForms.Payees.T99EConsent
{
    public class T99EConsentEmployeeToFormExporter : PayeeToFormExporter<T99EConsentEmployee>
    {
		public T99EConsentEmployeeToFormExporter(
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
