/*
 * Lists three kinds of binding between payee data and a form.
 */
namespace Bratalin.NuForms.Payees
{
    public enum PayeeToFormBindingType
    {
        Field,
        Calculation,
        Repeater
    }
}
