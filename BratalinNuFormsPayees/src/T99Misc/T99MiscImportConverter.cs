/*
 * Binds PayeeImportConverter to T99MiscEmployee while leaving the resolver, data object and
 * binding-definition types open under these constraints; being abstract, it is used only through
 * subclasses.
 */
using Bratalin.NuForms.Interfaces.Payees;
using Bratalin.NuForms.Payees;

namespace Bratalin.NuForms.Payees.T99Misc
{
    public abstract class T99MiscImportConverter<T2,T3,T4, T5, T6> : PayeeImportConverter<T99MiscEmployee, T2,T3,T4, T5, T6>
        where T2 : IValueResolver<T3, T6>,new()
        where T3 : IDataObject
        where T4 : IPropertyImportBindingDefinitions<T5, T6>
        where T5 : IPropertyImportBindingDefinition<T6>
    {
        protected T99MiscImportConverter()
        {
        }
    }
}
