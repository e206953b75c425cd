/*
 * Returns the split name (first name, middle initial and last name joined by spaces), the Name
 * property, or both on two lines, depending on which is blank.
 */
using Bratalin.NuForms.Interfaces.Payees;
using Bratalin.NuForms.Payees.T99Int;

namespace Bratalin.NuForms.Payees.T99Int
{
    public class FirstLastFullNameCalculator : IValueResolver<Entity, string>
    {
        public string ResolverName => "FIRSTLASTFULLNAME";

        public string GetValue(Entity dataSource, string expr)
        {
            string firstName = dataSource.GetType().GetValueAsNuFormFormattedString(dataSource, "FirstName");
            string middleInitial = dataSource.GetType().GetValueAsNuFormFormattedString(dataSource, "MiddleInitial");
            string lastName = dataSource.GetType().GetValueAsNuFormFormattedString(dataSource, "LastName");
            // Not trimmed: an empty middle initial leaves "Ann  Lee" with two spaces.
            string firstLast = firstName + " " + middleInitial + " " + lastName;

            string fullName = dataSource.GetType().GetValueAsNuFormFormattedString(dataSource, "Name");

            // Three empty parts give "  ", which is blank after Trim, so Name is returned even if
            // it is also empty.
            if (firstLast.Trim() == "")
            {
                return fullName;
            }
            else if (fullName.Trim() == "")
            {
                return firstLast;
            }
            else
            {
                return firstLast + "\n" + fullName;
            }

        }
    }
}
