/*
 * Resolves FIRSTLASTFULLNAME from the first name, middle initial and last name, and falls back to
 * CompanyName or adds it.
 */
using System;
using Bratalin.NuForms.Interfaces.Payees;

namespace Bratalin.NuForms.Payees.T95EConsent
{
    public class FirstLastFullNameCalculator : IValueResolver<Entity, string>
    {
        public string ResolverName { get { return "FIRSTLASTFULLNAME"; } }

        public string GetValue(Entity dataSource, string expr)
        {
            var firstName = dataSource.GetType().GetValueAsNuFormFormattedString(dataSource, "FirstName");
            var middleName = dataSource.GetType().GetValueAsNuFormFormattedString(dataSource, "MiddleInitial");
            var lastName = dataSource.GetType().GetValueAsNuFormFormattedString(dataSource, "LastName");
            // Empty parts still get their joining space, so a missing middle initial leaves a
            // double space, as in "Ann  Lee".
            var fullName = firstName + ' ' + middleName + ' ' + lastName;
            var orgName = dataSource.GetType().GetValueAsNuFormFormattedString(dataSource, "CompanyName");

            // With no name parts the string is two spaces, which trims to "", and the CompanyName
            // value is returned untouched.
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
                    // With both a name and a company, the result has two lines: the name, then the
                    // company.
                    return fullName + "\n" + orgName;
                }
            }
        }
    }
}
