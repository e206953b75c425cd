/*
 * Turns an Entity's City, State, Zip and ZipExt properties into one line of the form "City, ST
 * ZIP-EXT", with two spaces before the ZIP.
 */
using Bratalin.NuForms.Interfaces.Payees;
using Bratalin.NuForms.Payees.T99K;

namespace Bratalin.NuForms.Payees.T99K
{
    public class EmployeeCityStateZipCalculator : IValueResolver<Entity, string>
    {
        public string ResolverName => "EMPLOYEECITYSTATEZIP";

        public string GetValue(Entity dataSource, string expr)
        {
            string zip = dataSource.GetType().GetValueAsNuFormFormattedString(dataSource, "Zip");
            string zipExt = dataSource.GetType().GetValueAsNuFormFormattedString(dataSource, "ZipExt");
            // An empty ZipExt leaves the ZIP alone, with no hyphen.
            if (zipExt != "")
            {
                zip += "-";
                zip += zipExt;
            }
            string city = dataSource.GetType().GetValueAsNuFormFormattedString(dataSource, "City");
            string state = dataSource.GetType().GetValueAsNuFormFormattedString(dataSource, "State");
            // Exact comparisons with "" decide the comma, so whitespace-only parts count as
            // present.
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
