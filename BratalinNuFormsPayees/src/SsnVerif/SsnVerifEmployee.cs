/*
 * Extends Payee with two decimal amounts, NecFederalWithheld and NecNonemployee.
 */
using Bratalin.NuForms.Payees;

namespace Bratalin.NuForms.Payees.SsnVerif
{
    public class SsnVerifEmployee : Payee
    {
        public decimal NecFederalWithheld { get; set; }
        public decimal NecNonemployee { get; set; }
    }
}
