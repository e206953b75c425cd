/*
 * Resolves FIRSTLASTFULLNAME from the first name, middle initial and last name, and falls back to
 * CompanyName or adds it.
 */
using System;
using Bratalin.NuForms.Interfaces.Payees;

namespace Bratalin.NuForms.Payees.W2EConsent
{
    public class FirstLastFullNameCalculator : IValueResolver<Entity, string>
    {
        public string ResolverName { get { return "FIRSTLASTFULLNAME"; } }

        public string GetValue(Entity dataSource, string expr)
        {
            var firstName = dataSource.GetType().GetValueAsNuFormFormattedString(dataSource, "FirstName");
            var middleName = dataSource.GetType().GetValueAsNuFormFormattedString(dataSource, "MiddleInitial");
            var lastName = dataSource.GetType().GetValueAsNuFormFormattedString(dataSource, "LastName");
            // Each part is followed by a space whether or not it is empty, so no middle initial
            // yields "Ann  Lee".
            var fullName = firstName + ' ' + middleName + ' ' + lastName;
            var orgName = dataSource.GetType().GetValueAsNuFormFormattedString(dataSource, "CompanyName");

            // An empty name trims from two spaces to "", and then the CompanyName value alone is
            // returned.
            if (fullName.Trim() == "")
            {
                return orgName;
            }
            else
            {
                if (orgName.Trim() == "")
                {
                    return fullName;
                }
                else
                {
                    // When a name and a company are both present, the name is on the first line
                    // and the company on the second.
                    return fullName + "\n" + orgName;
                }
            }
        }
    }
}
