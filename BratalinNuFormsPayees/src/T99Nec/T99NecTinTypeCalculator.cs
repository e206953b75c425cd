/*
 * Gives "X" when TinType lowercases to "x" or "1", and "" otherwise; the resolver name TINTYPECALC
 * is shared with the TinType resolvers of T99Int, T99K and T99Misc.
 */
using Bratalin.NuForms.Interfaces.Payees;
using Bratalin.NuForms.Payees.T99Nec;

namespace Bratalin.NuForms.Payees.T99Nec
{
    public class T99NecTinTypeCalculator : IValueResolver<Entity, string>
    {
        public string ResolverName => "TINTYPECALC";

        public string GetValue(Entity dataSource, string expr)
        {
            string tinType = dataSource.GetType().GetValueAsNuFormFormattedString(dataSource, "TinType").ToLower();
            if (tinType == "x" || tinType == "1")
                return "X";
            else
                return ""; 
        }
    }
}
