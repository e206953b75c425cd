/*
 * Exports T99DivEmployee records to a form through the base exporter with four resolvers. They are
 * CompanyCityStateZipCalculator, EmployeeCityStateZipCalculator, TINTYPECALC, and this namespace's
 * FIRSTLASTFULLNAME, which falls back to Name.
 */
using System.Collections.Generic;
using Bratalin.NuForms.Forms;
using Bratalin.NuForms.Interfaces.Payees;

namespace Bratalin.NuForms.Payees.T99Div
{
    public class T99DivEmployeeToFormExporter : PayeeToFormExporter<T99DivEmployee>
    {
		public T99DivEmployeeToFormExporter(Payer payer, List<PayeeToFormExportBinding> bindings, FormDefinition formDef)
			: base(
				payer,
				bindings,
				new List<IValueResolver<Entity, string>>
               {
                   new CompanyCityStateZipCalculator(), 
                   new EmployeeCityStateZipCalculator(),
                   new T99DivTinTypeCalculator(),
				   new FirstLastFullNameCalculator()
               },
				formDef)
		{
		}
    }
}
