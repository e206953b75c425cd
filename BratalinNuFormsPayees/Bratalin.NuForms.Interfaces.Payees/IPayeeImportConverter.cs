namespace Bratalin.NuForms.Interfaces.Payees
{
    /// <summary>
    /// Converts a data object into a payee through import bindings.
    /// </summary>
    public interface IPayeeImportConverter<TPayee, TDataObject, TDefinitions, TDefinition, T>
        where TPayee : IPayee, new()
        where TDataObject : IDataObject
        where TDefinitions : IPropertyImportBindingDefinitions<TDefinition, T>
        where TDefinition : IPropertyImportBindingDefinition<T>
    {
        void ConvertOtherValues(TPayee payee, TDataObject importData, TDefinitions propertySources);
    }
}
