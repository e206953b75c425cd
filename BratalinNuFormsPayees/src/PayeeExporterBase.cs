/*
 * Template for exporting a list of payees into one result. ExportPayees calls PrepareForExport
 * once to create the working data and the result, then ExportPayee for each payee in list order
 * with both, then FinishExport, and returns the result. The constructor splits the bindings: those
 * with a null ClassName become PayerBindings, the rest PayeeBindings.
 */
using Bratalin.NuForms.Interfaces.Payees;
using System.Collections.Generic;
using System.Linq;

namespace Bratalin.NuForms.Payees
{
    public abstract class PayeeExporterBase<T1,T2,T3,T4,T5>
        where T1:IPayee
        where T2:IPropertyExportBindingDefinition<T3>
    {
        protected Payer Payer { get; set; }
        protected List<T2> PayerBindings { get; set; }
        protected List<T2> PayeeBindings { get; set; }
        /// <summary>
        /// Starts with a FormattedPropertyResolver, and the constructor appends the given resolvers
        /// after it, so that one always comes first.
        /// </summary>
        protected List<IValueResolver<Entity, string>> PropertyResolvers = new List<IValueResolver<Entity, string>>()
        {
            new FormattedPropertyResolver<Entity>()
        };

        public PayeeExporterBase(
            Payer payer, 
            List<T2> bindings,
            List<IValueResolver<Entity, string>> propertyResolvers)
        {
            Payer = payer;
            // Each binding lands in exactly one of the two lists, keeping its original order.
            PayerBindings = bindings.Where(b => b.ClassName == null).ToList();
            PayeeBindings = bindings.Where(b => b.ClassName != null).ToList();
            PropertyResolvers.AddRange(propertyResolvers);
        }

        /// <summary>
        /// Populates a Form and FormExportData object
        /// </summary>
        /// <param name="exportData"></param>
        /// <param name="result"></param>
        protected abstract void PrepareForExport(out T4 exportData, out T5 result);

        protected abstract void ExportPayee(T1 payee, T4 exportData, T5 result);

        protected abstract void FinishExport(T5 result);

        public T5 ExportPayees(List<T1> dataSource)
        {
            T4 exportData;
            T5 result;

            PrepareForExport(out exportData, out result);

            foreach (var p in dataSource)
            {
                ExportPayee(p, exportData, result);
            }

            FinishExport(result);

            return result;
        }
    }
}
