// Telerik grid stand-in (see GridView.cs): event arguments, the editor types the callers test for, the
// visual-tree extensions, and the namespaces the callers import without using anything from them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Telerik.Windows.Controls.GridView;

namespace Telerik.Windows
{
    public class RadRoutedEventArgs : RoutedEventArgs { }
}

namespace Telerik.Windows.Controls
{
    public class GridViewBeginningEditRoutedEventArgs : RadRoutedEventArgs
    {
        public GridViewBeginningEditRoutedEventArgs(GridViewCell cell) => Cell = cell;

        public GridViewCell Cell { get; }

        public bool Cancel { get; set; }
    }

    public class GridViewCellEditEndedEventArgs : RadRoutedEventArgs { }

    public class GridViewPreparingCellForEditEventArgs : EventArgs
    {
        public GridViewPreparingCellForEditEventArgs(GridViewColumn column, FrameworkElement editingElement, GridViewRowItem row)
        {
            Column = column;
            EditingElement = editingElement;
            Row = row;
        }

        public GridViewColumn Column { get; }

        public FrameworkElement EditingElement { get; }

        public GridViewRowItem Row { get; }

        public bool Cancel { get; set; }
    }

    public class RadComboBox : ComboBox { }

    public class RadComboBoxItem : ComboBoxItem { }

    /// <summary>
    /// The callers only test elements for these types and read the Text property; nothing creates one.
    /// </summary>
    public class RadMaskedInputBase : Control
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(RadMaskedInputBase),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
    }

    public class RadMaskedTextInput : RadMaskedInputBase { }

    public static class ChildrenOfTypeExtensions
    {
        /// <summary>
        /// Every visual descendant of the type, depth first.
        /// </summary>
        public static IEnumerable<T> ChildrenOfType<T>(this DependencyObject element)
        {
            if (!(element is Visual || element is Visual3D))
                yield break;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                var child = VisualTreeHelper.GetChild(element, i);
                if (child is T match)
                    yield return match;
                foreach (var descendant in child.ChildrenOfType<T>())
                    yield return descendant;
            }
        }

        public static T FindChildByType<T>(this DependencyObject element) where T : DependencyObject
        {
            return element.ChildrenOfType<T>().FirstOrDefault();
        }
    }

    public static class ParentOfTypeExtensions
    {
        public static T ParentOfType<T>(this DependencyObject element) where T : DependencyObject
        {
            return element.GetVisualParent<T>();
        }

        /// <summary>
        /// The nearest ancestor of the type. Where an element has no visual parent, its logical parent is taken.
        /// </summary>
        public static T GetVisualParent<T>(this DependencyObject element) where T : DependencyObject
        {
            for (var parent = GetParent(element); parent != null; parent = GetParent(parent))
                if (parent is T match)
                    return match;
            return null;
        }

        private static DependencyObject GetParent(DependencyObject element)
        {
            var parent = element is Visual || element is Visual3D ? VisualTreeHelper.GetParent(element) : null;
            return parent ?? LogicalTreeHelper.GetParent(element);
        }
    }
}

// Namespaces the callers import; nothing of them is used.
namespace Telerik.Windows.Controls.Input
{
    public static class InputNamespace { }
}

namespace Telerik.Windows.Controls.Data.PropertyGrid
{
    public static class PropertyGridNamespace { }
}

namespace Telerik.Windows.Controls.GridView.Cells
{
    public static class CellsNamespace { }
}
