/*
 * Lazily yields each dependency property that has a local value on the element and is data-bound.
 * BindingHelper looks up bindings on these properties when no explicit list is given.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace AcaPreparer
{
	public static class DependencyObjectExtensions
	{
		public static IEnumerable<DependencyProperty> EnumerateDependencyProperties(this DependencyObject element)
		{
			LocalValueEnumerator lve = element.GetLocalValueEnumerator();

			while (lve.MoveNext())
			{
				LocalValueEntry entry = lve.Current;

				if (System.Windows.Data.BindingOperations.IsDataBound(element, entry.Property))
				{
					yield return entry.Property;
				}
			}
		}
	}
}
