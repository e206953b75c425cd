using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace AcaPreparer
{
    /// <summary>
    /// Walks up from an element to its nearest ancestor of a type.
    /// </summary>
    public static class FindVisualTree
    {
        /// <summary>
        /// The nearest ancestor of type T, or null. An element that has no visual parent yet (such as an editor
        /// just placed in a grid cell) is followed through its logical parent.
        /// </summary>
        public static T GetVisualParent<T>(DependencyObject child) where T : DependencyObject
        {
            DependencyObject parent = child;
            do
            {
                var visualParent = parent is Visual || parent is Visual3D ? VisualTreeHelper.GetParent(parent) : null;
                parent = visualParent ?? LogicalTreeHelper.GetParent(parent);
            }
            while (parent != null && !(parent is T));
            return (T)parent;
        }

        public static T FindVisualParent<T>(this DependencyObject child) where T : DependencyObject
        {
            return GetVisualParent<T>(child);
        }
    }
}
