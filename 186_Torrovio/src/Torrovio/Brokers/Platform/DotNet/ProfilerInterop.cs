/*
 * Loads the native profiler library that matches the process bitness and makes its GetMethodData
 * export callable from managed code. Initialize loads the library and binds the export once, under
 * a lock. GetMethodData may be called only after that. Shutdown releases the library and clears
 * the initialized flag, so Initialize can load it again.
 */
using System;
using System.Runtime.InteropServices;
using System.Reflection;

using Torrovio.Interop;

namespace Torrovio.Brokers.Platform.DotNet
{
    public static class ProfilerInterop
    {
        #region Static Fields
        private static readonly object sSyncLock = new object();
        private static bool sInitialized = false;
        private static bool sIs64Bit = false;
        private static UnmanagedLibrary sNativeLibrary = null;

        #endregion

        #region Constants

        public const string PROFILER_MODULE_NAME32 = "Torrovio.Profiler.DotNet.x32.dll";
        public const string PROFILER_MODULE_NAME64 = "Torrovio.Profiler.DotNet.x64.dll";

        #endregion

        #region For DLLImports
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate ulong GetMethodDataDelegate(uint identifier);
        private static GetMethodDataDelegate sGetMethodData;
        #endregion

        #region Static Properties

        public static bool IsInitialized
        {
            get { return sInitialized; }
        }

        #endregion

        #region Static Public Methods

        public static void Initialize(String searchPath)
        {
            lock (sSyncLock)
            {
                if (!sInitialized)
                {
                    // A 4-byte pointer means a 32-bit process, which selects the x32 module; any
                    // other pointer size selects the x64 module.
                    if (IntPtr.Size == 4)
                    {
                        sIs64Bit = false;
                    }
                    else
                    {
                        sIs64Bit = true;
                    }

                    
                    Assembly assembly = Assembly.GetExecutingAssembly();
                    UnmanagedLibrary.LoadNativeLibrary(
                        assembly,
                        sIs64Bit ? PROFILER_MODULE_NAME64 : PROFILER_MODULE_NAME32, out sNativeLibrary
                    );


                    // The delegate is declared Cdecl, so the export must use that calling
                    // convention, take a 32-bit identifier and return a 64-bit value.
                    sGetMethodData = sNativeLibrary.GetUnmanagedFunction<GetMethodDataDelegate>("GetMethodData");

                    sInitialized = true;
                }
            }
        }

        public static void Shutdown()
        {
            sNativeLibrary.Dispose();
            sNativeLibrary = null;
            sInitialized = false;
        }

        public static bool Is64Bit()
        {
            return sIs64Bit;
        }

        #endregion
        #region Delegate functions
        /// <summary>
        /// Convert.ToUInt32 throws OverflowException when the enum's value is negative or above
        /// uint.MaxValue, so every identifier must fit in an unsigned 32-bit value.
        /// </summary>
        public static ulong GetMethodData(Enum identifier)
        {
            ulong methodData = sGetMethodData(Convert.ToUInt32(identifier));
            return methodData;
        }
        #endregion
    }
}
