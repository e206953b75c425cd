/*
 * Names List<StateItem> as its own type; all of its behaviour comes from List.
 */
using System.Collections.Generic;

namespace Bratalin.NuForms.Payees.T99K
{
    public class StateItems : List<StateItem>
    {
        
    }   
}
