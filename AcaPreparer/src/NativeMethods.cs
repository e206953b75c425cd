/*
 * Checks whether a native library file exists and can be loaded into the current process, through
 * kernel32 imports. IsLibraryLoadable turns off the system error dialogs around LoadLibrary, puts
 * the error mode back, logs the outcome and releases the handle in a finally block.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using AcaSupport;

namespace AcaPreparer
{
    internal static class NativeMethods
    {
        [DllImport("kernel32.dll")]
        public static extern IntPtr LoadLibrary(string dllToLoad);

        [DllImport("kernel32.dll")]
        public static extern IntPtr GetProcAddress(IntPtr hModule, string procedureName);

        [DllImport("kernel32.dll")]
        public static extern bool FreeLibrary(IntPtr hModule);

        [DllImport("kernel32.dll")]
        public static extern ErrorModes SetErrorMode(ErrorModes uMode);

        [Flags]
        public enum ErrorModes : uint
        {
            SYSTEM_DEFAULT = 0x0,
            SEM_FAILCRITICALERRORS = 0x0001,
            SEM_NOGPFAULTERRORBOX = 0x0002,
            SEM_NOALIGNMENTFAULTEXCEPT = 0x0004,
            SEM_NOOPENFILEERRORBOX = 0x8000,
        }

        /// <summary>
        /// With these flags Windows shows no critical-error, fault or file-open message box during
        /// the load attempt, so a failed load comes back as a zero handle rather than waiting on a
        /// dialog.
        /// </summary>
        private const ErrorModes NewErrorMode = ErrorModes.SEM_FAILCRITICALERRORS |
                                                ErrorModes.SEM_NOGPFAULTERRORBOX |
                                                ErrorModes.SEM_NOOPENFILEERRORBOX;

        /// <summary>
        /// Returns true only when the file exists and LoadLibrary gives a non-zero handle; the
        /// library is freed before returning, so the call only probes and keeps nothing loaded.
        /// </summary>
        public static bool IsLibraryLoadable(string libraryName)
        {
            if (!System.IO.File.Exists(libraryName))
            {
                Logger.Log(libraryName + " could not be found.");
                return false;
            }

            // SetErrorMode returns the previous mode, which is kept so it can be set again once
            // the load has been tried.
            var originalErrorMode = NativeMethods.SetErrorMode(NewErrorMode);
            var restoredOriginalErrorMode = NativeMethods.SetErrorMode(originalErrorMode | NewErrorMode);

            var dllHandle = NativeMethods.LoadLibrary(libraryName);

            try
            {
                NativeMethods.SetErrorMode(originalErrorMode);
                if (dllHandle == IntPtr.Zero)
                {
                    Logger.Log(libraryName + " could not be loaded.");
                    return false;
                }
                Logger.Log(libraryName + " was loaded.");

            }
            finally
            {
                // The finally block runs on both the success and the failure return.
                NativeMethods.FreeLibrary(dllHandle);
                Logger.Log(libraryName + " was freed.");
            };

            return true;
        }
    }
}
