/*
 * Combines an Entity's City, State, Zip and ZipExt into one line, "City, ST  ZIP-EXT", with two
 * spaces before the ZIP.
 */
using Bratalin.NuForms.Interfaces.Payees;
using Bratalin.NuForms.Payees.T99Nec;

namespace Bratalin.NuForms.Payees.T99Nec
{
    public class EmployeeCityStateZipCalculator : IValueResolver<Entity, string>
    {
        public string ResolverName => "EMPLOYEECITYSTATEZIP";

        public string GetValue(Entity dataSource, string expr)
        {
            string zip = dataSource.GetType().GetValueAsNuFormFormattedString(dataSource, "Zip");
            string zipExt = dataSource.GetType().GetValueAsNuFormFormattedString(dataSource, "ZipExt");
            // ZipExt is appended after a hyphen only when it is non-empty.
            if (zipExt != "")
            {
                zip += "-";
                zip += zipExt;
            }
            string city = dataSource.GetType().GetValueAsNuFormFormattedString(dataSource, "City");
            string state = dataSource.GetType().GetValueAsNuFormFormattedString(dataSource, "State");
            // Unless both parts are present, the comma is left out and the parts run together; if
            // both are empty, "  " comes before the ZIP.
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
