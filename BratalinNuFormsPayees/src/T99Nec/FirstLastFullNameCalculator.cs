/*
 * Picks the name text for an Entity: the split name from FirstName, MiddleInitial and LastName,
 * the Name property, or both separated by a line break.
 */
using Bratalin.NuForms.Interfaces.Payees;
using Bratalin.NuForms.Payees.T99Nec;

namespace Bratalin.NuForms.Payees.T99Nec
{
    public class FirstLastFullNameCalculator : IValueResolver<Entity, string>
    {
        public string ResolverName => "FIRSTLASTFULLNAME";

        public string GetValue(Entity dataSource, string expr)
        {
            string firstName = dataSource.GetType().GetValueAsNuFormFormattedString(dataSource, "FirstName");
            string middleInitial = dataSource.GetType().GetValueAsNuFormFormattedString(dataSource, "MiddleInitial");
            string lastName = dataSource.GetType().GetValueAsNuFormFormattedString(dataSource, "LastName");
            // Spaces are inserted unconditionally and never trimmed from the result, so missing
            // parts leave extra spaces.
            string firstLast = firstName + " " + middleInitial + " " + lastName;

            string fullName = dataSource.GetType().GetValueAsNuFormFormattedString(dataSource, "Name");

            // All three parts empty make "  ", which counts as blank, so Name is returned.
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
