namespace Bratalin.NuForms.Interfaces.Payees
{
    /// <summary>
    /// Gives the string value that expr selects in dataSource. Exporters pick a resolver by its
    /// ResolverName.
    /// </summary>
    public interface IValueResolver<TSource, TExpr>
    {
        string ResolverName { get; }

        string GetValue(TSource dataSource, TExpr expr);
    }
}
