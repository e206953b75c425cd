/*
 * Returns "X" when the Entity's TinType, lowercased, is exactly "x" or "1", and an empty string
 * otherwise; spaces are not trimmed, so " 1" gives "".
 */
using Bratalin.NuForms.Interfaces.Payees;
using Bratalin.NuForms.Payees.T99Int;

namespace Bratalin.NuForms.Payees.T99Int
{
    public class T99IntTinTypeCalculator : IValueResolver<Entity, string>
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
