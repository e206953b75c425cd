using Telerik.Windows.Controls;

namespace AcaPreparer.Y2018
{
    /// <summary>
    /// The employee and covered-individual grid of the 2018 employee steps (1095-B and 1095-C).
    /// </summary>
    public class MyGrid : RadGridView
    {
    }
}
