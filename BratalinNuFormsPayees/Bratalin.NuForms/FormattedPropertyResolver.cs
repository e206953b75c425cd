using Bratalin.NuForms.Interfaces.Payees;

namespace Bratalin.NuForms
{
    /// <summary>
    /// Reads the property that expr names, as a formatted string. Its ResolverName is "", the
    /// name that plain field bindings look up.
    /// </summary>
    public class FormattedPropertyResolver<T> : IValueResolver<T, string>
        where T : IEntity
    {
        public string ResolverName => "";

        public string GetValue(T dataSource, string expr)
        {
            return dataSource.GetType().GetValueAsNuFormFormattedString(dataSource, expr);
        }
    }
}
