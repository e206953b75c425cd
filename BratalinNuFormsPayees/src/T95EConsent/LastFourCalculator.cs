/*
 * Resolves LASTFOUR by reading the payee's Tin, trimming it, and keeping only its last four
 * characters.
 */
using Bratalin.NuForms.Interfaces.Payees;

namespace Bratalin.NuForms.Payees.T95EConsent
{
    public class LastFourCalculator : IValueResolver<Entity, string>
    {
        public string ResolverName { get { return "LASTFOUR"; } }

        public string GetValue(Entity dataSource, string expr)
        {
            var value = dataSource.GetType().GetValueAsNuFormFormattedString(dataSource, "Tin");
            value = value.Trim();

            // Four characters or fewer pass through whole: "123-45-6789" gives "6789", while "12"
            // stays "12".
            if (value.Length > 4)
            {
                value = value.Substring(value.Length - 4, 4);
            }
            return value;
        }
    }
}
