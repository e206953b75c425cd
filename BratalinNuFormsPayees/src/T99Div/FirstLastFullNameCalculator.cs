/*
 * Resolves FIRSTLASTFULLNAME: it joins the first name, middle initial and last name, then returns
 * that name, the Name value, or both.
 */
using System;
using Bratalin.NuForms.Interfaces.Payees;

namespace Bratalin.NuForms.Payees.T99Div
{
    public class FirstLastFullNameCalculator : IValueResolver<Entity, string>
    {
        public string ResolverName { get { return "FIRSTLASTFULLNAME"; } }

        public string GetValue(Entity dataSource, string expr)
        {
            var firstName = dataSource.GetType().GetValueAsNuFormFormattedString(dataSource, "FirstName");
            var middleName = dataSource.GetType().GetValueAsNuFormFormattedString(dataSource, "MiddleInitial");
            var lastName = dataSource.GetType().GetValueAsNuFormFormattedString(dataSource, "LastName");
            // Empty parts keep their separating spaces, so first "Ann" and last "Lee" with no
            // middle initial give "Ann  Lee".
            var fullName = firstName + ' ' + middleName + ' ' + lastName;
            // The organization text is read from the Name property here, not from CompanyName.
            var orgName = dataSource.GetType().GetValueAsNuFormFormattedString(dataSource, "Name");

            // A name with no parts is two spaces; Trim reduces it to "", so the Name value is
            // returned as it was read.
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
                    // When both exist, the name and the organization are split across two lines.
                    return fullName + "\n" + orgName;
                }
            }
        }
    }
}
