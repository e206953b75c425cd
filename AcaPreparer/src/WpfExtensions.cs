/*
 * Helpers that force a WPF layout pass to finish at once and test whether the mouse lies inside an
 * element. GetIsMouseOverElement refreshes the parent and the element so the offset and actual
 * size are current, then checks the mouse position in the parent's coordinates against the
 * element's rectangle.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace AcaPreparer
{
    public static class WpfExtensions
    {
        public static void RefreshLayout(this UIElement @this, bool updateVisualLayer = false)
        {
            @this.InvalidateArrange();
            @this.InvalidateMeasure();
            if (updateVisualLayer)
            {
                @this.InvalidateVisual();
            }
            @this.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            @this.UpdateLayout();

            // Flush the Rendering
            @this.Dispatcher.Invoke(() => { }, System.Windows.Threading.DispatcherPriority.Render);
        }

        public static bool GetIsMouseOverElement(this FrameworkElement @this, Thickness adjustment = new Thickness(), UIElement parent = null)
        {
            if (@this != null)
            {
                if (parent == null)
                {
                    parent = (UIElement)VisualTreeHelper.GetParent(@this);
                }

                if (parent != null)
                {
                    RefreshLayout(parent);
                    RefreshLayout(@this);

                    Point mousePos = Mouse.GetPosition(parent);
                    Vector offset = VisualTreeHelper.GetOffset(@this);

                    // Right and Bottom enlarge the size rather than move an edge. With offset 100,
                    // width 50, Left -5 and Right 10, the rectangle covers 95 to 155 instead of
                    // 100 to 150.
                    Rect controlRect = new Rect(
                        offset.X + adjustment.Left,
                        offset.Y + adjustment.Top,
                        @this.ActualWidth + adjustment.Right,
                        @this.ActualHeight + adjustment.Bottom
                        );

                    return controlRect.Contains(mousePos);
                }
            }
            return false;
        }
    }
}
