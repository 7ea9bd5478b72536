/*
 * Loads a native utilities library that matches the process bitness and exposes four window
 * lookups that forward to its exports through delegates. Initialize must run first: it picks the
 * 32- or 64-bit module name, takes the first folder in a semicolon-separated search path that
 * holds that file, loads it and binds each export to a static delegate. Under the lock, Initialize
 * does nothing once the flag is set. Shutdown disposes the library and clears the flag, so a later
 * Initialize loads it again.
 */
using System;
using Torrovio.Interop;
using System.Runtime.InteropServices;
using System.Reflection;
using System.IO;

namespace Torrovio.Interop
{
    /// <summary>
    /// Interop wrapper for the native Torrovio.Utilities library.
    /// </summary>
    public class UtilitiesInterop
    {
        public const string UTILITIES_MODULE_NAME32 = "Torrovio.Utilities.x32.dll";
        public const string UTILITIES_MODULE_NAME64 = "Torrovio.Utilities.x64.dll";

        // ==============================================
        // Private vars
        // ==============================================

        private static readonly object sSyncLock = new object();

        /// <summary>
        /// Filled by LoadNativeLibrary in Initialize and released in Shutdown.
        /// </summary>
        private static UnmanagedLibrary sUtilitiesLibrary = null;

        /// <summary>
        /// Set only after all four exports are bound, so a throw partway through leaves it false
        /// and the next Initialize retries.
        /// </summary>
        private static bool sInitialized = false;

        private static bool sIs64Bit = false;

        // ==============================================
        // Delegates
        // ==============================================
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate IntPtr GetMainWindowDelegate([In] uint pid);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate IntPtr GetVisibleMainWindowDelegate([In] uint pid);

        /// <summary>
        /// The title is marshalled as a null-terminated UTF-16 string.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate IntPtr GetWindowByTitleDelegate([In] uint pid, [In, MarshalAs(UnmanagedType.LPWStr)] string windowTitle);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate IntPtr GetThreadWindowDelegate([In] uint tid);


        // ==============================================
        // Delegate instances
        // ==============================================
        private static GetMainWindowDelegate sGetMainWindow;

        private static GetVisibleMainWindowDelegate sGetVisibleMainWindow;

        private static GetWindowByTitleDelegate sGetWindowByTitle;

        private static GetThreadWindowDelegate sGetThreadWindow;

        private UtilitiesInterop()
        {

        }

        public static bool IsInitialized
        {
            get
            {
                return sInitialized;
            }
        }

        public static void Initialize(string searchPath)
        {
            lock (sSyncLock)
            {
                if (!sInitialized)
                {
                    // A null or empty path is rejected before any loading, even though the
                    // assembly folder could serve as a fallback.
                    if (string.IsNullOrEmpty(searchPath))
                    {
                        throw new ArgumentNullException("searchPath");
                    }

                    // Check if we are 64 or 32 bit:
                    if (IntPtr.Size == 4)
                    {
                        sIs64Bit = false;
                    }
                    else
                    {
                        sIs64Bit = true;
                    }

                    // IntPtr.Size of 8 selects the x64 module name and 4 selects x32.
                    string moduleName = sIs64Bit ? UTILITIES_MODULE_NAME64 : UTILITIES_MODULE_NAME32;
                    // For example, with "C:\a;C:\b" and the module only in C:\b, this yields
                    // "C:\b"; if no entry holds the file, folder is null.
                    string folder = Array.Find(searchPath.Split(';'), f => File.Exists(Path.Combine(f, moduleName)));
                    // With no matching folder, the directory of the executing assembly is searched
                    // instead.
                    UnmanagedLibrary.LoadNativeLibrary(folder ?? Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), moduleName, out sUtilitiesLibrary);

                    // Each string must match the native export name exactly.
                    sGetMainWindow = sUtilitiesLibrary.GetUnmanagedFunction<GetMainWindowDelegate>("GetMainWindow");
                    sGetVisibleMainWindow = sUtilitiesLibrary.GetUnmanagedFunction<GetVisibleMainWindowDelegate>("GetVisibleMainWindow");
                    sGetWindowByTitle = sUtilitiesLibrary.GetUnmanagedFunction<GetWindowByTitleDelegate>("GetWindowByTitle");    
                    sGetThreadWindow = sUtilitiesLibrary.GetUnmanagedFunction<GetThreadWindowDelegate>("GetThreadWindow");

                    sInitialized = true;
                }
            }
        }

        public static void Shutdown()
        {
            // This runs outside the lock and needs a prior successful Initialize; otherwise
            // sUtilitiesLibrary is null.
            sUtilitiesLibrary.Dispose();
            sUtilitiesLibrary = null;
            sInitialized = false;
        }

        public static IntPtr GetMainWindow(uint processId)
        {
            // The wrappers call the bound delegates directly, so they need Initialize to have run
            // first.
            return sGetMainWindow(processId);
        }

        public static IntPtr GetVisibleMainWindow(uint processId)
        {
            return sGetVisibleMainWindow(processId);
        }

        public static IntPtr GetWindowByTitle(uint processId, String windowTitle)
        {
            return sGetWindowByTitle(processId, windowTitle);
        }

        public static IntPtr GetThreadWindow(uint threadId)
        {
            return sGetThreadWindow(threadId);
        }
    
    }
}
