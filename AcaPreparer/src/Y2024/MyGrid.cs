using Telerik.Windows.Controls;

namespace AcaPreparer.Y2024
{
	/// <summary>
	/// The grid of the 2024 employee steps (employees and covered individuals).
	/// </summary>
	public class MyGrid : RadGridView
	{
	}
}
