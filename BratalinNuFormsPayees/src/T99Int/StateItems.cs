/*
 * A List of StateItem under its own type name, adding no members.
 */
using System.Collections.Generic;

namespace Bratalin.NuForms.Payees.T99Int
{
    public class StateItems : List<StateItem>
    {
        
    }   
}
