/*
 * Reads an Entity's CompanyCity, CompanyState, CompanyZip and CompanyZipExt by property name and
 * formats them as a single address line.
 */
using Bratalin.NuForms.Interfaces.Payees;
using Bratalin.NuForms.Payees.T99Misc;

namespace Bratalin.NuForms.Payees.T99Misc
{
    public class CompanyCityStateZipCalculator : IValueResolver<Entity, string>
    {
        public string ResolverName => "COMPANYCITYSTATEZIP";

        public string GetValue(Entity dataSource, string expr)
        {
            string zip = dataSource.GetType().GetValueAsNuFormFormattedString(dataSource, "CompanyZip");
            string zipExt = dataSource.GetType().GetValueAsNuFormFormattedString(dataSource, "CompanyZipExt");
            // The hyphenated extension is added only when CompanyZipExt is non-empty, giving
            // "62701-1234" or just "62701".
            if (zipExt != "")
            {
                zip += "-";
                zip += zipExt;
            }
            string city = dataSource.GetType().GetValueAsNuFormFormattedString(dataSource, "CompanyCity");
            string state = dataSource.GetType().GetValueAsNuFormFormattedString(dataSource, "CompanyState");
            // A comma appears only if city and state are both non-empty; two spaces always precede
            // the ZIP, even an empty one.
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
