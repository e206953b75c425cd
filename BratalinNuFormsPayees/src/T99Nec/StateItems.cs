/*
 * A named List<StateItem> subclass; it declares no members of its own.
 */
using System.Collections.Generic;

namespace Bratalin.NuForms.Payees.T99Nec
{
    public class StateItems : List<StateItem>
    {
        
    }   
}
