/*
 * Extends Payee with two decimal amounts, NecFederalWithheld and NecNonemployee.
 */
using Bratalin.NuForms.Payees;

namespace Bratalin.NuForms.Payees.W2EConsent
{
    public class W2EConsentEmployee : Payee
    {
        public decimal NecFederalWithheld { get; set; }
        public decimal NecNonemployee { get; set; }
    }
}
