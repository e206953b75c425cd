/*
 * Resolves FIRSTLASTFULLNAME from the first name, middle initial and last name alone; unlike the
 * other FIRSTLASTFULLNAME calculators, it reads no company value.
 */
using Bratalin.NuForms.Interfaces.Payees;

namespace Bratalin.NuForms.Payees.T99EConsent
{
    public class FirstLastFullNameCalculator : IValueResolver<Entity, string>
    {
        public string ResolverName { get { return "FIRSTLASTFULLNAME"; } }

        public string GetValue(Entity dataSource, string expr)
        {
            var firstName = dataSource.GetType().GetValueAsNuFormFormattedString(dataSource, "FirstName");
            var middleName = dataSource.GetType().GetValueAsNuFormFormattedString(dataSource, "MiddleInitial");
            var lastName = dataSource.GetType().GetValueAsNuFormFormattedString(dataSource, "LastName");
            // The result is not trimmed: with all three parts empty it is two spaces, and a
            // missing middle initial leaves a double space.
            var fullName = firstName + ' ' + middleName + ' ' + lastName;

            return fullName;
        }
    }
}
