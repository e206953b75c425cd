/*
 * Enumerable set of export bindings; it adds no members, so callers can only iterate its
 * definitions.
 */
using System.Collections.Generic;

namespace Bratalin.NuForms.Interfaces.Payees
{
    public interface IPropertyExportBindingDefinitions<TDefinition, T> : IEnumerable<TDefinition>
        where TDefinition : IPropertyExportBindingDefinition<T>
    {
    }
}
