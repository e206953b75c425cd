/*
 * Fills a validated control's tooltip from an entity's validation errors when the tooltip is about
 * to open. The helper follows the templated parent's binding for the given property to its source
 * Entity and property name, then takes the first error for that property.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace AcaPreparer
{
	public static class ValidatedControlTemplateHelper
	{
		/// <summary>
		/// The return value becomes ToolTipEventArgs.Handled, so returning true whenever a lookup
		/// step finds nothing suppresses the tooltip.
		/// </summary>
		public static bool SetupControlToolTip( FrameworkElement element, DependencyProperty property )
		{
			if ( element == null )
				return true;

			var bindingExpression =
				(( element.TemplatedParent as FrameworkElement) ).GetBindingExpression( property );
			if ( bindingExpression == null )
				return true;

			var propertyName = bindingExpression.ResolvedSourcePropertyName;
			if ( string.IsNullOrEmpty( propertyName ) )
				return true;

			var entity = bindingExpression.ResolvedSource as AcaSupport.Entity;
			if ( entity == null )
				return true;

			var errors = entity.PropertyValidationErrors.Where( err => err.PropertyName == propertyName ).ToList();
			if ( errors.Count == 0 )
				return true;

			(element.ToolTip as TextBlock).Text = errors[ 0 ].HoverText;
			return false;
		}
	}

	public partial class ValidatedCheckBoxTemplate : ResourceDictionary
	{
		void OnToolTipOpening( object sender, ToolTipEventArgs e )
		{
			e.Handled = ValidatedControlTemplateHelper.SetupControlToolTip( sender as FrameworkElement, System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty );
		}
	}
}
