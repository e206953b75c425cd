namespace Bratalin.NuForms.Interfaces.Payees
{
    /// <summary>
    /// The payer record printed on every page.
    /// </summary>
    public interface IPayer : IEntity
    {
    }
}
