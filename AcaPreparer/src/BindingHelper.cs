/*
 * Pushes the current values of bindings whose update trigger is Explicit back to their sources, on
 * the given object and then recursively on every visual descendant.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace AcaPreparer
{
	public static class BindingHelper
	{
		public static void UpdateBindingSources(DependencyObject obj, params DependencyProperty[] properties)
		{
			if (obj == null)
			{
				return;
			}

			// A null or empty property list selects every property that has a local value and is
			// data-bound, as found by EnumerateDependencyProperties.
			bool allProperties = properties == null || properties.Length == 0;
			
			foreach (BindingExpression be in (allProperties ? obj.EnumerateDependencyProperties() : properties)
				.Where(p => { Binding b = BindingOperations.GetBinding(obj, p); return b != null && b.UpdateSourceTrigger == UpdateSourceTrigger.Explicit; })
				.Select(p => BindingOperations.GetBindingExpression(obj, p))
				.Where(be => be != null))
			{
				be.UpdateSource();
				// Reading the source back right after writing it shows any change the source made
				// to the value on write.
				be.UpdateTarget();
			}

			int count = VisualTreeHelper.GetChildrenCount(obj);

			for (int i = 0; i < count; ++i)
			{
				DependencyObject child = VisualTreeHelper.GetChild(obj, i);
				// Passing null keeps the all-properties mode for children; otherwise each
				// descendant is checked for the same explicit list.
				UpdateBindingSources(child, allProperties ? null : properties);
			}
		}

		public static void UpdateAllSources(this Control w)
		{
			UpdateBindingSources(w);
		}
	}
}
