/*
 * Configures a PayeeToFormExporter for T99MiscEmployee: the payer, bindings and form definition go
 * straight to the base, together with four resolvers from the T99Misc namespace.
 */
using Bratalin.NuForms.Interfaces.Payees;
using Bratalin.NuForms.Payees.T99Misc;
using System.Collections.Generic;

namespace Bratalin.NuForms.Payees.T99Misc
{
    public class T99MiscEmployeeToFormExporter : PayeeToFormExporter<T99MiscEmployee>
    {
        /// <summary>
        /// New resolver instances are built for each exporter, in the order company address,
        /// employee address, TinType mark, name block.
        /// </summary>
        public T99MiscEmployeeToFormExporter(Payer payer, List<PayeeToFormExportBinding> bindings, FormDefinition formDef) : base(payer, bindings,
                                                                                         new List<IValueResolver<Entity, string>> { new CompanyCityStateZipCalculator(),
                                                                                         new EmployeeCityStateZipCalculator(),
                                                                                         new T99MiscTinTypeCalculator(),
                                                                                         new FirstLastFullNameCalculator() },
                                                                                                 formDef)
        {
        }
    }
}
