using Bratalin.NuForms.Interfaces.Payees;

namespace Bratalin.NuForms.Payees.T99EConsent
{
    public class LastFourCalculator : IValueResolver<Entity, string>
    {
        public string ResolverName { get { return "LASTFOUR"; } }

        /// <summary>
        /// Reads "Rin" (the payee's Tin); keeps the last four characters after trimming.
        /// </summary>
        public string GetValue(Entity dataSource, string expr)
        {
            var value = dataSource.GetType().GetValueAsNuFormFormattedString(dataSource, "Rin");
            value = value.Trim();

            // Values of four or fewer characters pass through unchanged.
            if (value.Length > 4)
            {
                value = value.Substring(value.Length - 4, 4);
            }
            return value;
        }
    }
}
