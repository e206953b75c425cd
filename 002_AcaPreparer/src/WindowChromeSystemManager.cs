using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace AcaPreparer
{
    /// <summary>
    /// Gives a dialog a bare title bar: no icon and no minimize or maximize button. The window needs its
    /// handle, so callers run this from OnSourceInitialized.
    /// </summary>
    public static class WindowChromeSystemManager
    {
        private const int GWL_STYLE = -16;
        private const int WS_MAXIMIZEBOX = 0x00010000;

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hwnd, int index);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hwnd, int index, int newStyle);

        public static void RemoveAll(Window window)
        {
            window.RemoveIcon();
            window.DisableMinimizeButton();
            IntPtr hwnd = new WindowInteropHelper(window).Handle;
            SetWindowLong(hwnd, GWL_STYLE, GetWindowLong(hwnd, GWL_STYLE) & ~WS_MAXIMIZEBOX);
        }
    }
}
