namespace Bratalin.NuForms.Interfaces.Payees
{
    /// <summary>
    /// Converts a payee into a data object through export bindings.
    /// </summary>
    public interface IPayeeExportConverter<TPayee, TDataObject, TDefinitions, TDefinition, T>
        where TPayee : IPayee, new()
        where TDataObject : IDataObject, new()
        where TDefinitions : IPropertyExportBindingDefinitions<TDefinition, T>
        where TDefinition : IPropertyExportBindingDefinition<T>
    {
    }
}
