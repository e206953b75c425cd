/*
 * Resolves FIRSTLASTFULLNAME: it joins the first name, middle initial and last name, then returns
 * that name, the CompanyName value, or both.
 */
using System;
using Bratalin.NuForms.Interfaces.Payees;

namespace Bratalin.NuForms.Payees.SsnVerif
{
    public class FirstLastFullNameCalculator : IValueResolver<Entity, string>
    {
        public string ResolverName { get { return "FIRSTLASTFULLNAME"; } }

        public string GetValue(Entity dataSource, string expr)
        {
            var firstName = dataSource.GetType().GetValueAsNuFormFormattedString(dataSource, "FirstName");
            var middleName = dataSource.GetType().GetValueAsNuFormFormattedString(dataSource, "MiddleInitial");
            var lastName = dataSource.GetType().GetValueAsNuFormFormattedString(dataSource, "LastName");
            // Parts are joined with spaces even when a part is empty, so a payee with no middle
            // initial gives "Ann  Lee".
            var fullName = firstName + ' ' + middleName + ' ' + lastName;
            var orgName = dataSource.GetType().GetValueAsNuFormFormattedString(dataSource, "CompanyName");

            // When all three parts are empty, only the two joining spaces are left; Trim turns
            // them into "", so only the company name is returned.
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
                    // When both are present, the name comes first and the company follows on the
                    // next line.
                    return fullName + "\n" + orgName;
                }
            }
        }
    }
}
