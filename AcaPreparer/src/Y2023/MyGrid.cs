using Telerik.Windows.Controls;

namespace AcaPreparer.Y2023
{
    /// <summary>
    /// The grid of the 2023 employee steps (the employee grids and the covered individuals grid);
    /// their XAML names it, the step code uses it as the RadGridView it is.
    /// </summary>
    public class MyGrid : RadGridView
    {
    }
}
