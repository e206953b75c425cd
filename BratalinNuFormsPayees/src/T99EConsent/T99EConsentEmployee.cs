/*
 * Adds no members to Payee; it is the T99EConsent exporter's payee type.
 */
using Bratalin.NuForms.Payees;

namespace Bratalin.NuForms.Payees.T99EConsent
{
    public class T99EConsentEmployee : Payee
    {
    }
}
