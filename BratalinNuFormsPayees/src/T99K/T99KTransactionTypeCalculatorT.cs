/*
 * Returns "X" when ReportTransactionType, lowercased, is "t" or "2", and "" otherwise; together
 * with the C resolver, which takes "c" or "1", at most one of the two is marked.
 */
using Bratalin.NuForms.Interfaces.Payees;
using Bratalin.NuForms.Payees.T99K;

namespace Bratalin.NuForms.Payees.T99K
{
    public class T99KTransactionTypeCalculatorT : IValueResolver<Entity, string>
    {
        public string ResolverName => "TRANSTYPECALCT";

        public string GetValue(Entity dataSource, string expr)
        {
            string reportTransactionType = dataSource.GetType().GetValueAsNuFormFormattedString(dataSource, "ReportTransactionType").ToLower();
            if (reportTransactionType == "t" || reportTransactionType == "2")
                return "X";
            else
                return "";
        }
    }
}
