/*
 * Configures the PayeeToFormExporter for T99NecEmployee, handing the payer, bindings and form
 * definition to the base together with four resolvers from the T99Nec namespace.
 */
using Bratalin.NuForms.Interfaces.Payees;
using Bratalin.NuForms.Payees.T99Nec;
using System.Collections.Generic;

namespace Bratalin.NuForms.Payees.T99Nec
{
    public class T99NecEmployeeToFormExporter : PayeeToFormExporter<T99NecEmployee>
    {
        /// <summary>
        /// The list is built anew for each exporter: company address, employee address, TinType
        /// mark, then the name block; the TinType resolver here is the T99Nec one.
        /// </summary>
        public T99NecEmployeeToFormExporter(Payer payer, List<PayeeToFormExportBinding> bindings, FormDefinition formDef) : base(payer, bindings,
                                                                                         new List<IValueResolver<Entity, string>> { new CompanyCityStateZipCalculator(),
                                                                                         new EmployeeCityStateZipCalculator(),
                                                                                                 new T99NecTinTypeCalculator(),
                                                                                         new FirstLastFullNameCalculator()},
                                                                                                 formDef)
        {
        }
    }
}
