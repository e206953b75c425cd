/*
 * Returns FirstName, MiddleInitial and LastName joined by spaces, the Name property, or the two on
 * separate lines, depending on which of them is blank.
 */
using Bratalin.NuForms.Interfaces.Payees;
using Bratalin.NuForms.Payees.T99Misc;

namespace Bratalin.NuForms.Payees.T99Misc
{
    public class FirstLastFullNameCalculator : IValueResolver<Entity, string>
    {
        public string ResolverName => "FIRSTLASTFULLNAME";

        public string GetValue(Entity dataSource, string expr)
        {
            string firstName = dataSource.GetType().GetValueAsNuFormFormattedString(dataSource, "FirstName");
            string middleInitial = dataSource.GetType().GetValueAsNuFormFormattedString(dataSource, "MiddleInitial");
            string lastName = dataSource.GetType().GetValueAsNuFormFormattedString(dataSource, "LastName");
            // The parts are separated by single spaces and never trimmed, so a missing middle
            // initial gives "Ann  Lee".
            string firstLast = firstName + " " + middleInitial + " " + lastName;

            string fullName = dataSource.GetType().GetValueAsNuFormFormattedString(dataSource, "Name");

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
                // When both are present, the split name comes first, then a "\n", then Name.
                return firstLast + "\n" + fullName;
            }

        }
    }
}
