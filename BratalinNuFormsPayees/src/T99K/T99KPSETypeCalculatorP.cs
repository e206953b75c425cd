/*
 * Returns "X" when PayerEntityType, lowercased, is "p" or "1", and "" otherwise; the E resolver
 * takes "e" or "2", so at most one of the pair is marked for any value.
 */
using Bratalin.NuForms.Interfaces.Payees;
using Bratalin.NuForms.Payees.T99K;

namespace Bratalin.NuForms.Payees.T99K
{
    public class T99KPSETypeCalculatorP : IValueResolver<Entity, string>
    {
        public string ResolverName => "PSETYPECALCP";

        public string GetValue(Entity dataSource, string expr)
        {
            string paymentSettlementEntityType = dataSource.GetType().GetValueAsNuFormFormattedString(dataSource, "PayerEntityType").ToLower();
            if (paymentSettlementEntityType == "p" || paymentSettlementEntityType == "1")
                return "X";
            else
                return "";
        }
    }
}
