using Telerik.Windows.Controls;

namespace AcaPreparer.Y2025
{
	/// <summary>
	/// The grid of the 2025 employee steps (employees and covered individuals).
	/// </summary>
	public class MyGrid : RadGridView
	{
	}
}
