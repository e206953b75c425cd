/*
 * Reads an Entity's City, State, Zip and ZipExt by property name and formats them as "City, ST
 * ZIP-EXT" on one line.
 */
using Bratalin.NuForms.Interfaces.Payees;
using Bratalin.NuForms.Payees.T99Misc;

namespace Bratalin.NuForms.Payees.T99Misc
{
    public class EmployeeCityStateZipCalculator : IValueResolver<Entity, string>
    {
        public string ResolverName => "EMPLOYEECITYSTATEZIP";

        public string GetValue(Entity dataSource, string expr)
        {
            string zip = dataSource.GetType().GetValueAsNuFormFormattedString(dataSource, "Zip");
            string zipExt = dataSource.GetType().GetValueAsNuFormFormattedString(dataSource, "ZipExt");
            // With an empty ZipExt no hyphen is written; an empty Zip with an extension gives
            // "-1234".
            if (zipExt != "")
            {
                zip += "-";
                zip += zipExt;
            }
            string city = dataSource.GetType().GetValueAsNuFormFormattedString(dataSource, "City");
            string state = dataSource.GetType().GetValueAsNuFormFormattedString(dataSource, "State");
            // When city or state is empty the other is used alone, as in "Springfield  62701".
            if (city != "" && state != "")
            {
                return city + ", " + state + "  " + zip;
            }
            else
            {
                return city + state + "  " + zip;
            }
        }
    }
}
