/*
 * Chooses between the split name (FirstName, MiddleInitial and LastName joined by single spaces)
 * and the Name property, returning both on two lines when neither is blank.
 */
using Bratalin.NuForms.Interfaces.Payees;
using Bratalin.NuForms.Payees.T99K;

namespace Bratalin.NuForms.Payees.T99K
{
    public class FirstLastFullNameCalculator : IValueResolver<Entity, string>
    {
        public string ResolverName => "FIRSTLASTFULLNAME";

        public string GetValue(Entity dataSource, string expr)
        {
            string firstName = dataSource.GetType().GetValueAsNuFormFormattedString(dataSource, "FirstName");
            string middleInitial = dataSource.GetType().GetValueAsNuFormFormattedString(dataSource, "MiddleInitial");
            string lastName = dataSource.GetType().GetValueAsNuFormFormattedString(dataSource, "LastName");
            // Kept untrimmed, so a lone last name is returned as "  Lee", with two leading spaces.
            string firstLast = firstName + " " + middleInitial + " " + lastName;

            string fullName = dataSource.GetType().GetValueAsNuFormFormattedString(dataSource, "Name");

            // Blankness is judged after Trim; if both are blank, Name is returned as it was read.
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
