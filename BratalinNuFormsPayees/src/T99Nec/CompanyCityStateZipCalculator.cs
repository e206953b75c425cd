/*
 * Combines an Entity's CompanyCity, CompanyState, CompanyZip and CompanyZipExt, each read by
 * property name as a formatted string, into one address line.
 */
using Bratalin.NuForms.Interfaces.Payees;
using Bratalin.NuForms.Payees.T99Nec;

namespace Bratalin.NuForms.Payees.T99Nec
{
    public class CompanyCityStateZipCalculator : IValueResolver<Entity, string>
    {
        public string ResolverName => "COMPANYCITYSTATEZIP";

        public string GetValue(Entity dataSource, string expr)
        {
            string zip = dataSource.GetType().GetValueAsNuFormFormattedString(dataSource, "CompanyZip");
            string zipExt = dataSource.GetType().GetValueAsNuFormFormattedString(dataSource, "CompanyZipExt");
            // The extension follows a hyphen only when present, so "62701" and "1234" make
            // "62701-1234".
            if (zipExt != "")
            {
                zip += "-";
                zip += zipExt;
            }
            string city = dataSource.GetType().GetValueAsNuFormFormattedString(dataSource, "CompanyCity");
            string state = dataSource.GetType().GetValueAsNuFormFormattedString(dataSource, "CompanyState");
            // If either city or state is missing, the comma is dropped; an empty city and "IL"
            // give "IL  62701".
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
