/*
 * Enumerable set of import bindings; it adds no members, so callers can only iterate its
 * definitions.
 */
using System.Collections.Generic;

namespace Bratalin.NuForms.Interfaces.Payees
{
    public interface IPropertyImportBindingDefinitions<TDefinition, T> : IEnumerable<TDefinition>
        where TDefinition : IPropertyImportBindingDefinition<T>
    {
    }
}
