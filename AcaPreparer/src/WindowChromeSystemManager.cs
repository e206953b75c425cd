using System.Windows;

namespace AcaPreparer
{
    /// <summary>
    /// Gives a dialog a bare title bar: no icon and no minimize or maximize button. The window needs its
    /// handle, so callers run this from OnSourceInitialized.
    /// </summary>
    public static class WindowChromeSystemManager
    {
        private const int WS_MAXIMIZEBOX = 0x00010000;

        public static void RemoveAll(Window window)
        {
            window.RemoveIcon();
            window.DisableMinimizeButton();
            UIElementExtensions.ClearStyle(window, WS_MAXIMIZEBOX);
        }
    }
}
