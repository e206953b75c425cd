/*
 * Payer entity that adds only company string properties to Entity: Ein, name, two address lines,
 * city, state, zip and zip extension.
 */
using Bratalin.NuForms.Interfaces.Payees;

namespace Bratalin.NuForms.Payees
{
    public class Payer : Entity, IPayer
    {
        public string CompanyEin { get; set; }
        public string CompanyName { get; set; }
        public string CompanyAddress1 { get; set; }
        public string CompanyAddress2 { get; set; }
        public string CompanyCity { get; set; }
        public string CompanyState { get; set; }
        public string CompanyZip { get; set; }
        public string CompanyZipExt { get; set; }

    }
}
