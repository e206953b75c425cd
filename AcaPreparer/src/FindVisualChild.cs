using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace AcaPreparer
{
    /// <summary>
    /// Walks down from an element to its descendants (FindVisualTree walks up).
    /// </summary>
    public static class FindVisualChild
    {
        /// <summary>
        /// The first descendant, depth first, that is a childType, or null.
        /// </summary>
        public static DependencyObject Run(Type childType, DependencyObject parent)
        {
            return GetAllChildren(parent).FirstOrDefault(childType.IsInstanceOfType);
        }

        /// <summary>
        /// Every descendant of parent, depth first, through the visual tree. An element with no
        /// visual children yet (its template is not applied) is followed through its logical
        /// children.
        /// </summary>
        public static IEnumerable<DependencyObject> GetAllChildren(this DependencyObject parent)
        {
            var isVisual = parent is Visual || parent is Visual3D;
            int count = isVisual ? VisualTreeHelper.GetChildrenCount(parent) : 0;
            var children = count > 0
                ? Enumerable.Range(0, count).Select(i => VisualTreeHelper.GetChild(parent, i))
                : LogicalTreeHelper.GetChildren(parent).OfType<DependencyObject>();

            foreach (var child in children)
            {
                yield return child;
                foreach (var descendant in GetAllChildren(child))
                    yield return descendant;
            }
        }
    }
}
