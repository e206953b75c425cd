using System.Windows;
using Telerik.Windows.Controls;

namespace AcaPreparer
{
    /// <summary>
    /// Walks up from an element to its nearest ancestor of a type.
    /// </summary>
    public static class FindVisualTree
    {
        /// <summary>
        /// The nearest ancestor of type T, or null: the grid library's GetVisualParent, which follows an element
        /// that has no visual parent yet (such as an editor just placed in a grid cell) through its logical parent.
        /// </summary>
        public static T GetVisualParent<T>(DependencyObject child) where T : DependencyObject
        {
            return child.GetVisualParent<T>();
        }

        public static T FindVisualParent<T>(this DependencyObject child) where T : DependencyObject
        {
            return GetVisualParent<T>(child);
        }
    }
}
