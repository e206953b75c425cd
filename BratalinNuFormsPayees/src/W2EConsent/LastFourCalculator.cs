/*
 * Resolves LASTFOUR by reading the payee's Tin, trimming it, and keeping just its last four
 * characters.
 */
using Bratalin.NuForms.Interfaces.Payees;

namespace Bratalin.NuForms.Payees.W2EConsent
{
    public class LastFourCalculator : IValueResolver<Entity, string>
    {
        public string ResolverName { get { return "LASTFOUR"; } }

        public string GetValue(Entity dataSource, string expr)
        {
            var value = dataSource.GetType().GetValueAsNuFormFormattedString(dataSource, "Tin");
            value = value.Trim();

            // Shorter values are kept whole: "987654321" gives "4321", but "123" stays "123".
            if (value.Length > 4)
            {
                value = value.Substring(value.Length - 4, 4);
            }
            return value;
        }
    }
}
