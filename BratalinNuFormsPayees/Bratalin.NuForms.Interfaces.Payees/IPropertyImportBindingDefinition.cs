namespace Bratalin.NuForms.Interfaces.Payees
{
    /// <summary>
    /// Binds a source field to a property path on the named class.
    /// </summary>
    public interface IPropertyImportBindingDefinition<T>
    {
        string ClassName { get; }
        string PropertyExpr { get; }
        T BindTo { get; }
    }
}
