using Telerik.Windows.Controls;

namespace AcaPreparer.Y2015
{
	/// <summary>
	/// The grid of the 2015 employee and covered-individual pages (the XAML's y2015:MyGrid).
	/// </summary>
	public class MyGrid : RadGridView
	{
	}
}
