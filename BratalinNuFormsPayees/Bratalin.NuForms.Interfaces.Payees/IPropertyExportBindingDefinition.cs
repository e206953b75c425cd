namespace Bratalin.NuForms.Interfaces.Payees
{
    /// <summary>
    /// Binds a property expression on the named class to a target field.
    /// </summary>
    public interface IPropertyExportBindingDefinition<T>
    {
        string ClassName { get; }
        string PropertyExpr { get; }
        T BindTo { get; }
    }
}
