/*
 * Configures a PayeeToFormExporter for T99IntEmployee by passing the payer, bindings and form
 * definition through to the base, along with four resolvers from the T99Int namespace.
 */
using Bratalin.NuForms.Interfaces.Payees;
using Bratalin.NuForms.Payees.T99Int;
using System.Collections.Generic;

namespace Bratalin.NuForms.Payees.T99Int
{
    public class T99IntEmployeeToFormExporter : PayeeToFormExporter<T99IntEmployee>
    {
        /// <summary>
        /// Resolver instances are created per exporter, in this order: company address, employee
        /// address, TinType mark, name block.
        /// </summary>
        public T99IntEmployeeToFormExporter(Payer payer, List<PayeeToFormExportBinding> bindings, FormDefinition formDef) : base(payer, bindings,
                                                                                         new List<IValueResolver<Entity, string>> { new CompanyCityStateZipCalculator(),
                                                                                         new EmployeeCityStateZipCalculator(), new T99IntTinTypeCalculator(),
                                                                                         new FirstLastFullNameCalculator()},
                                                                                                 formDef)
        {
        }
    }
}
