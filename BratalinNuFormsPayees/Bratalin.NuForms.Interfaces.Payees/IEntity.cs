namespace Bratalin.NuForms.Interfaces.Payees
{
    /// <summary>
    /// Marker for records the exporters read by reflection.
    /// </summary>
    public interface IEntity
    {
    }
}
