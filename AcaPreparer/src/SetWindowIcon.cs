/*
 * Loads an icon from a vendor-specific DLL in the application folder and, if one is found, sets it
 * as a WPF window's icon. Run builds the DLL path and asks AuxiliaryGUIIcon.GetIconFromExe for
 * resource 128. That helper maps the file as a data file, loads the icon at a square size and
 * returns a managed copy, so the native handle can be destroyed straight away. Any failure leaves
 * the window's icon unchanged.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using Icon = System.Drawing.Icon;
using System.Runtime.InteropServices;
using System.Reflection;

namespace AcaPreparer
{
    public static class SetWindowIcon
    {
        [DllImport("gdi32.dll", SetLastError = true)]
        private static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// Every exception is swallowed, so a missing DLL, a missing resource or a bad vendor code
        /// leaves the window with the icon it already had.
        /// </summary>
        public static void Run(Window window)
        {
            try
            {
                // For vendor code AB the path is ApplicationFolder\vc_AB.dll; the "#" prefix makes
                // LoadImage treat 128 as an integer resource ID rather than a name.
                var icon = AuxiliaryGUIIcon.GetIconFromExe(
                        System.IO.Path.Combine(BratalinSettings.Locations.ApplicationFolder, "vc_" + BratalinSettings.CommandLine.VendorCode + ".dll")
                    , "#128"
                    );

                if (icon != null)
                {
                    // Int32Rect.Empty converts the whole icon, and FromEmptyOptions keeps the
                    // icon's own pixel size.
                    BitmapSource s = Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                    window.Icon = s;
                }
            }
            catch { }
        }

        public static class AuxiliaryGUIIcon
        {
            [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
            static extern string LoadString(IntPtr hinst, string lpszName);

            [DllImport("user32", CharSet = CharSet.Auto, SetLastError = true)]
            static extern IntPtr LoadImage(IntPtr hinst, string lpszName, uint uType, int cxDesired, int cyDesired, uint fuLoad);

            [DllImport("User32.dll", SetLastError = true)]
            static extern int DestroyIcon(IntPtr hIcon);

            [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            private static extern IntPtr LoadLibraryEx(string lpFileName, IntPtr hFile, LoadLibraryFlags dwFlags);

            private enum LoadLibraryFlags : uint
            {
                DONT_RESOLVE_DLL_REFERENCES = 0x00000001,
                LOAD_IGNORE_CODE_AUTHZ_LEVEL = 0x00000010,
                LOAD_LIBRARY_AS_DATAFILE = 0x00000002,
                LOAD_LIBRARY_AS_DATAFILE_EXCLUSIVE = 0x00000040,
                LOAD_LIBRARY_AS_IMAGE_RESOURCE = 0x00000020,
                LOAD_WITH_ALTERED_SEARCH_PATH = 0x00000008
            }

            /// <summary>
            /// Returns null when the module handle is zero, when LoadImage finds no icon, or when
            /// anything throws; a null path reads from the entry assembly's first module instead of
            /// a file.
            /// </summary>
            public static Icon GetIconFromExe(string path = null, string resId = "#32512", int size = 32)
            {
                try
                {
                    //load from current assembly if path is null
                    IntPtr hinst = path == null
                        ? Marshal.GetHINSTANCE(Assembly.GetEntryAssembly().GetModules()[0])
                        : LoadLibraryEx(path, IntPtr.Zero, LoadLibraryFlags.LOAD_LIBRARY_AS_DATAFILE);
                    if (hinst == IntPtr.Zero) return null;

                    // Type 1 requests an icon scaled to size by size pixels, 32×32 with the
                    // default argument.
                    var imgHandle = LoadImage(hinst, resId, 1, size, size, 0);
                    if (imgHandle != IntPtr.Zero)
                    {
                        try
                        {
                            return (Icon)Icon.FromHandle(imgHandle).Clone(); //cloned icon does not require DestroyIcon()
                        }
                        finally
                        {
                            // The finally block runs after Clone has produced the return value, so
                            // the native handle is released only once the managed copy exists.
                            DestroyIcon(imgHandle); //DestroyIcon only used in finally block!
                        }
                    }
                    return null;
                }
                catch
                {
                    return null;
                }
            }
        }
    }
}
