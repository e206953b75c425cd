/*
 * Lowercases the Entity's TinType and returns "X" for "x" or "1"; every other value, such as "2"
 * or "", yields an empty string.
 */
using Bratalin.NuForms.Interfaces.Payees;
using Bratalin.NuForms.Payees.T99Misc;

namespace Bratalin.NuForms.Payees.T99Misc
{
    public class T99MiscTinTypeCalculator : IValueResolver<Entity, string>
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
