/*
 * Exports T95EConsentEmployee records to a form through the base exporter, forwarding the payer,
 * bindings and form definition. The resolvers it adds are the FIRSTLASTFULLNAME and LASTFOUR
 * classes from this namespace.
 */
using System.Collections.Generic;
using Bratalin.NuForms.Forms;
using Bratalin.NuForms.Interfaces.Payees;

namespace Bratalin.NuForms.Payees.T95EConsent
{
    public class T95EConsentEmployeeToFormExporter : PayeeToFormExporter<T95EConsentEmployee>
    {
		public T95EConsentEmployeeToFormExporter(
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
