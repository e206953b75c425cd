/*
 * Empty base class for entities, adding nothing beyond IEntity.
 */
using Bratalin.NuForms.Interfaces.Payees;

namespace Bratalin.NuForms.Payees
{
    public class Entity : IEntity
    {
    }
}
