/*
 * Sets up the PayeeToFormExporter for T99KEmployee, passing the payer, bindings and form
 * definition to the base with eight resolvers: the two address lines, the TinType mark, the
 * PayerEntityType P and E marks, the ReportTransactionType C and T marks, and the name block.
 */
using Bratalin.NuForms.Interfaces.Payees;
using Bratalin.NuForms.Payees.T99K;
using Bratalin.NuForms.Payees.T99Nec;
using System.Collections.Generic;

namespace Bratalin.NuForms.Payees.T99K
{
    public class T99KEmployeeToFormExporter : PayeeToFormExporter<T99KEmployee>
    {
        /// <summary>
        /// T99Nec is imported, yet these unqualified names bind to the T99K classes, because the
        /// enclosing namespace is searched before the file's using directives.
        /// </summary>
        public T99KEmployeeToFormExporter(Payer payer, List<PayeeToFormExportBinding> bindings, FormDefinition formDef) : base(payer, bindings,
                                                                                         new List<IValueResolver<Entity, string>> { new CompanyCityStateZipCalculator(),
                                                                                         new EmployeeCityStateZipCalculator(),
                                                                                         new T99KTinTypeCalculator(),
                                                                                         new T99KPSETypeCalculatorP(),
                                                                                         new T99KPSETypeCalculatorE(),
                                                                                         new T99KTransactionTypeCalculatorC(),
                                                                                         new T99KTransactionTypeCalculatorT(),
                                                                                         new FirstLastFullNameCalculator()},
                                                                                                 formDef)
        {
        }
    }
}
