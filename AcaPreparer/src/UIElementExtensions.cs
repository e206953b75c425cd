/*
 * Changes a WPF window's native title bar through user32: reading and rewriting its style bits,
 * clearing its icons and redrawing the frame, plus a small routed-event helper. The window calls
 * need its native handle, which WindowInteropHelper returns only once the window's source exists,
 * so callers run them from OnSourceInitialized.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace AcaPreparer
{
    public static class UIElementExtensions
    {
        private const int GWL_STYLE = -16;
        private const int GWL_EXSTYLE = -20;
        private const int WS_MINIMIZEBOX = 0x00020000;
        private const int WS_EX_DLGMODALFRAME = 0x00000001;
        private const int WM_SETICON = 0x0080;
        private const uint SWP_NOSIZE = 0x0001, SWP_NOMOVE = 0x0002, SWP_NOZORDER = 0x0004, SWP_FRAMECHANGED = 0x0020;

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hwnd, int index);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hwnd, int index, int newStyle);

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern bool SetWindowPos(IntPtr hwnd, IntPtr hwndInsertAfter, int x, int y, int width, int height, uint flags);

        /// <summary>
        /// Adds a handler for a routed event, such as CheckBox.CheckedEvent.
        /// </summary>
        public static void AttachEvent(this UIElement element, RoutedEvent routedEvent, RoutedEventHandler handler)
        {
            element.AddHandler(routedEvent, handler);
        }

        /// <summary>
        /// Takes the icon off the window's title bar. The window needs its handle (from OnSourceInitialized on).
        /// </summary>
        public static void RemoveIcon(this Window window)
        {
            IntPtr hwnd = new WindowInteropHelper(window).Handle;
            // The dialog-modal-frame extended style, together with clearing both icons below, is
            // what takes the icon off the title bar.
            SetWindowLong(hwnd, GWL_EXSTYLE, GetWindowLong(hwnd, GWL_EXSTYLE) | WS_EX_DLGMODALFRAME);
            // wParam 0 clears the small icon and 1 the big one, so both sends are needed.
            SendMessage(hwnd, WM_SETICON, new IntPtr(0), IntPtr.Zero);
            SendMessage(hwnd, WM_SETICON, new IntPtr(1), IntPtr.Zero);
            // Windows applies a changed frame style only on SWP_FRAMECHANGED; the other flags keep
            // the window's position, size and z-order.
            SetWindowPos(hwnd, IntPtr.Zero, 0, 0, 0, 0, SWP_NOMOVE | SWP_NOSIZE | SWP_NOZORDER | SWP_FRAMECHANGED);
        }

        public static void DisableMinimizeButton(this Window window)
        {
            ClearStyle(window, WS_MINIMIZEBOX);
        }

        /// <summary>
        /// Takes the style bits off the window's style (it needs its handle).
        /// </summary>
        internal static void ClearStyle(Window window, int styleBits)
        {
            IntPtr hwnd = new WindowInteropHelper(window).Handle;
            // Read, mask, write: ANDing with the complement clears only styleBits, so passing
            // WS_MINIMIZEBOX leaves every other style bit as it was.
            SetWindowLong(hwnd, GWL_STYLE, GetWindowLong(hwnd, GWL_STYLE) & ~styleBits);
        }
    }
}
