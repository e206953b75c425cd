/*
 * Marks "X" for a TinType of "x", "X" or "1" after lowercasing, and returns "" for any other
 * value, including an empty one.
 */
using Bratalin.NuForms.Interfaces.Payees;
using Bratalin.NuForms.Payees.T99K;

namespace Bratalin.NuForms.Payees.T99K
{
    public class T99KTinTypeCalculator : IValueResolver<Entity, string>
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
