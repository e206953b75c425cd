using Telerik.Windows.Controls;

namespace AcaPreparer.Y2022
{
    /// <summary>
    /// The grid of the 2022 employee steps (1095-B and 1095-C): the employee and covered-individual grids.
    /// </summary>
    public class MyGrid : RadGridView
    {
    }
}
