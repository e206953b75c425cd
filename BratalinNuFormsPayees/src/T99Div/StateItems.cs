/*
 * Gives List<StateItem> its own type, used by T99DivEmployee.StateItems.
 */
using System.Collections.Generic;

namespace Bratalin.NuForms.Payees.T99Div
{
    public class StateItems : List<StateItem>
    {
    }
}
