/*
 * StateItems is a plain List of StateItem with nothing added.
 */
using System.Collections.Generic;

namespace Bratalin.NuForms.Payees.T99Misc
{
    public class StateItems : List<StateItem>
    {
        
    }   
}
