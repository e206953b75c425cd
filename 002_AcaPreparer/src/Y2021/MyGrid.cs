using Telerik.Windows.Controls;

namespace AcaPreparer.Y2021
{
    /// <summary>
    /// The grid of the 2021 employee steps (1095-B and 1095-C): the employee and covered-individual grids.
    /// </summary>
    public class MyGrid : RadGridView
    {
    }
}
