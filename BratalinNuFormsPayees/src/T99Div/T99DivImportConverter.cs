/*
 * Fixes the payee type of PayeeImportConverter to T99DivEmployee and leaves the resolver, data
 * source, binding-definition and string-format types open. It adds no members, so subclasses
 * supply those type arguments.
 */
using Bratalin.NuForms.Interfaces.Payees;

namespace Bratalin.NuForms.Payees.T99Div
{
    public abstract class T99DivImportConverter<TValueResolver, TDataSource, TPropertyImportBindingDefinitions, TPropertyImportBindingDefinition, TStringFormat>:
        PayeeImportConverter<T99DivEmployee, TValueResolver, TDataSource, TPropertyImportBindingDefinitions, TPropertyImportBindingDefinition, TStringFormat>
        where TValueResolver : IValueResolver<TDataSource, TStringFormat>, new()
        where TDataSource : IDataObject
        where TPropertyImportBindingDefinitions : IPropertyImportBindingDefinitions<TPropertyImportBindingDefinition, TStringFormat>
        where TPropertyImportBindingDefinition : IPropertyImportBindingDefinition<TStringFormat>
    {
    }
}
