/*
 * Returns "X" when ReportTransactionType, lowercased, is "c" or "1", and "" otherwise; the T
 * resolver takes "t" or "2", so a value such as "3" marks neither.
 */
using Bratalin.NuForms.Interfaces.Payees;
using Bratalin.NuForms.Payees.T99K;

namespace Bratalin.NuForms.Payees.T99K
{
    public class T99KTransactionTypeCalculatorC : IValueResolver<Entity, string>
    {
        public string ResolverName => "TRANSTYPECALCC";

        public string GetValue(Entity dataSource, string expr)
        {
            string reportTransactionType = dataSource.GetType().GetValueAsNuFormFormattedString(dataSource, "ReportTransactionType").ToLower();
            if (reportTransactionType == "c" || reportTransactionType == "1")
                return "X";
            else
                return "";
        }
    }
}
