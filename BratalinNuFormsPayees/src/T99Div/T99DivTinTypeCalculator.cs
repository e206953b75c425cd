/*
 * Resolves TINTYPECALC to "X" when the payee's TinType is "x", "X" or "1", and to "" for any other
 * value.
 */
using System;
using Bratalin.NuForms.Interfaces.Payees;

namespace Bratalin.NuForms.Payees.T99Div
{
    public class T99DivTinTypeCalculator : IValueResolver<Entity, string>
    {
        public string ResolverName { get { return "TINTYPECALC"; } }

        public string GetValue(Entity dataSource, string expr)
        {
            // ToLower makes the check case-insensitive, so "X" and "x" match alike.
            var value = dataSource.GetType().GetValueAsNuFormFormattedString(dataSource, "TinType").ToLower();

            if (value == "x" || value == "1")
                return "X";

            return "";
        }
    }
}
