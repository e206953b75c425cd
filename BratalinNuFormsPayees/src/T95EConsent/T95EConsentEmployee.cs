/*
 * Extends Payee with two decimal amounts, NecFederalWithheld and NecNonemployee.
 */
using Bratalin.NuForms.Payees;

namespace Bratalin.NuForms.Payees.T95EConsent
{
    public class T95EConsentEmployee : Payee
    {
        public decimal NecFederalWithheld { get; set; }
        public decimal NecNonemployee { get; set; }
    }
}
