namespace Bratalin.NuForms.Interfaces.Payees
{
    /// <summary>
    /// A payee record; it is an entity, so the exporters can read it as their data source.
    /// </summary>
    public interface IPayee : IEntity
    {
    }
}
