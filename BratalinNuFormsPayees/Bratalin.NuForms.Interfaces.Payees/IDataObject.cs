namespace Bratalin.NuForms.Interfaces.Payees
{
    /// <summary>
    /// The outside record a payee is imported from or exported to; a value resolver reads it.
    /// </summary>
    public interface IDataObject
    {
    }
}
