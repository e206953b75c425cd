/*
 * Returns "X" when the Entity's PayerEntityType, lowercased, is "e" or "2", and "" otherwise; its
 * P counterpart accepts "p" or "1", so no single value marks both.
 */
using Bratalin.NuForms.Interfaces.Payees;
using Bratalin.NuForms.Payees.T99K;

namespace Bratalin.NuForms.Payees.T99K
{
    public class T99KPSETypeCalculatorE : IValueResolver<Entity, string>
    {
        public string ResolverName => "PSETYPECALCE";

        public string GetValue(Entity dataSource, string expr)
        {
            string paymentSettlementEntityType = dataSource.GetType().GetValueAsNuFormFormattedString(dataSource, "PayerEntityType").ToLower();
            if (paymentSettlementEntityType == "e" || paymentSettlementEntityType == "2")
                return "X";
            else
                return "";
        }
    }
}
