/*
 * Opens a text box template's tooltip only when its bound Text property has a validation error.
 */
using System.Windows;
using System.Windows.Controls;

namespace AcaPreparer
{
	public partial class ValidatedTextBoxTemplate : ResourceDictionary
	{
		void OnToolTipOpening( object sender, ToolTipEventArgs e )
		{
			e.Handled = ValidatedControlTemplateHelper.SetupControlToolTip( sender as FrameworkElement, TextBox.TextProperty );
		}
	}
}
