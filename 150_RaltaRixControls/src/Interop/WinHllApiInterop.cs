/*
 * Loads a native WinHLLAPI library that matches the process bitness the first time it is needed,
 * and exposes four of its exports as static methods. Each public wrapper first calls
 * WinHllapiInteropIsReady, which finds the dll, loads it and binds the four function pointers
 * under a lock. If that setup fails, the wrapper throws InvalidOperationException and native code
 * is never reached. Shutdown clears the ready flag and disposes the library, so the next wrapper
 * call loads and binds everything again. The library handle, the delegates and the ready flag are
 * static state shared by every caller in the process.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Security.Principal;
using Torrovio.Interop;
using RaltaRix.Diagnostics;

namespace RaltaRix.Controls.Interop
{
    public static class WinHllApiInterop
    {
        private static readonly object sSyncLock = new object();
        /// <summary>
        /// A pointer is 4 bytes in a 32-bit process and 8 in a 64-bit one, so any size other than 4
        /// selects the x64 dll.
        /// </summary>
        private static readonly bool sIs64Bit = IntPtr.Size == 4 ? false : true; 

        /// <summary>
        /// Holds the loaded native library; the four delegates below are bound from it and are
        /// usable only while it stays loaded.
        /// </summary>
        private static Torrovio.Interop.UnmanagedLibrary sWinHllapiLibrary = null;
        private static WinHLLAPIDelegate sWinHllapiDelegate = null;
        private static InitializeWinHLLAPIDelegate sInitializeWinHllapiDelegate = null;
        private static WinHLLAPIStartupDelegate sWinHllapiStartupDelegate = null;
        private static WinHLLAPICleanupDelegate sWinHllapiCleanupDelegate = null;

        // Use the 64-bit dll in a 64-bit process, else use the 32-bit dll.
        private const string RALTARIX_WINHLLAPI_32 = "RaltaRix.WinHllapi.x32.dll";
        private const string RALTARIX_WINHLLAPI_64 = "RaltaRix.WinHllapi.x64.dll";
        /// <summary>
        /// Set only after all four exports are bound; it is read without the lock as a fast path.
        /// </summary>
        private static bool sInteropIsReady = false;

        #region Initialization
        /// <summary>
        /// Resolves the full path of the bitness-specific dll and loads it into sWinHllapiLibrary;
        /// any exception propagates to WinHllapiInteropIsReady, which logs it.
        /// </summary>
        private static void LoadWinHllapiDll()
        {
            RpcInterop.Initialize("DummyString");

            // Get the path that contains the dll
            string dllName = sIs64Bit ? RALTARIX_WINHLLAPI_64 : RALTARIX_WINHLLAPI_32;
            // The lookup comes after RpcInterop.Initialize, so that call must stay first.
            string fileLocation = RpcInterop.GetFileLocation(dllName);

            // If empty, then something wrong during the setup. Try to do it on our own way
            if (string.IsNullOrEmpty(fileLocation))
            {
                // Fallback: the machine-level TORROVIO_PRODUCT_RUNTIME3 variable is taken as a
                // directory and the dll name is appended, e.g. directory D gives
                // D\RaltaRix.WinHllapi.x64.dll in a 64-bit process.
                fileLocation = Environment.GetEnvironmentVariable("TORROVIO_PRODUCT_RUNTIME3", EnvironmentVariableTarget.Machine);
                fileLocation = System.IO.Path.Combine(fileLocation, dllName);
            }
            // LoadNativeLibrary takes the directory and the file name separately, so the directory
            // part is split back out of the full path.
            string dir = System.IO.Path.GetDirectoryName(fileLocation);
            UnmanagedLibrary.LoadNativeLibrary(dir, dllName, out sWinHllapiLibrary);
        }

        /// <summary>
        /// Setup WinHLLAPI interop
        /// </summary>
        /// <returns>true if the interop is set up</returns>
        private static bool WinHllapiInteropIsReady()
        {
            if (sInteropIsReady)
            {
                return true;
            }
            else
            {
                // The lock serializes loading and binding, so only one thread at a time assigns
                // the static delegates and the flag.
                lock (sSyncLock)
                {
                    try
                    {
                        LoadWinHllapiDll();
                        // Each export is looked up by its exported name; if any lookup throws, the
                        // flag stays false and the next wrapper call repeats the whole setup.
                        sWinHllapiDelegate = sWinHllapiLibrary.GetUnmanagedFunction<WinHLLAPIDelegate>("WinHLLAPI");
                        sInitializeWinHllapiDelegate = sWinHllapiLibrary.GetUnmanagedFunction<InitializeWinHLLAPIDelegate>("InitializeWinHLLAPI");
                        sWinHllapiStartupDelegate = sWinHllapiLibrary.GetUnmanagedFunction<WinHLLAPIStartupDelegate>("WinHLLAPIStartup");
                        sWinHllapiCleanupDelegate = sWinHllapiLibrary.GetUnmanagedFunction<WinHLLAPICleanupDelegate>("WinHLLAPICleanup");

                        sInteropIsReady = true;
                    }
                    catch (Exception ex)
                    {
                        // Logs the last Win32 error code with the exception; the method then
                        // returns false and the calling wrapper throws.
                        Diagnostic.TraceError(TraceCategory.APPLICATION_FRAMEWORK,
                            $"{nameof(WinHllApiInterop)}: Exception thrown while setting up the WinHLLAPI interop. Error: {Marshal.GetLastWin32Error()}");
                        Diagnostic.PublishException(ex);
                    }
                }
            }

            return sInteropIsReady;
        }
        #endregion

        #region WinHLLAPI Functions
        /// <summary>
        /// Passes the function number, the string buffer, the length and the return code by
        /// reference to the native entry point and returns its result; native code may update the
        /// ref values.
        /// </summary>
        public static short WinHLLAPI(ref short lpwFunction, StringBuilder lpString, ref short lpwLength, ref short lpwReturnCode)
        {
            // The throw expression in the conditional means the delegate is invoked only when
            // setup succeeded.
            return WinHllapiInteropIsReady() ? sWinHllapiDelegate(ref lpwFunction, lpString, ref lpwLength, ref lpwReturnCode):
                throw new InvalidOperationException($"{nameof(WinHLLAPI)}: Function was not called because interop is not correctly set up.");
        }

        public static bool InitializeWinHLLAPI(string lpLibFileName)
        {
            return WinHllapiInteropIsReady() ? sInitializeWinHllapiDelegate(lpLibFileName) :
                throw new InvalidOperationException($"{nameof(InitializeWinHLLAPI)}: Function was not called because interop is not correctly set up.");
        }

        public static int WinHLLAPIStartup(short wVersionRequired, ref LPWHLLAPIDATA lpData)
        {
            return WinHllapiInteropIsReady() ? sWinHllapiStartupDelegate(wVersionRequired, ref lpData):
                throw new InvalidOperationException($"{nameof(WinHLLAPIStartup)}: Function was not called because interop is not correctly set up.");
        }

        public static bool WinHLLAPICleanup()
        {
            return WinHllapiInteropIsReady() ? sWinHllapiCleanupDelegate(): 
                throw new InvalidOperationException($"{nameof(WinHLLAPICleanup)}: Function was not called because interop is not correctly set up.");
        }
        #endregion

        /// <summary>
        /// Does nothing if setup never succeeded; otherwise the flag is cleared before the library
        /// is released, so the next wrapper call runs setup again.
        /// </summary>
        public static void Shutdown()
        {
            if (!sInteropIsReady)
                return;

            sInteropIsReady = false;
            sWinHllapiLibrary.Dispose();
            sWinHllapiLibrary = null;

        }

        #region Callbacks
        /// <summary>
        /// Winapi selects the platform default calling convention, and SetLastError lets
        /// Marshal.GetLastWin32Error read the native error; lpString is marshalled as an ANSI
        /// string buffer and each short as an unsigned 16-bit value.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Winapi, SetLastError = true)]
        private delegate short WinHLLAPIDelegate(
                    [MarshalAs(UnmanagedType.U2)]   ref short lpwFunction,
                    [MarshalAs(UnmanagedType.LPStr)]   StringBuilder lpString,
                    [MarshalAs(UnmanagedType.U2)]    ref short lpwLength,
                    [MarshalAs(UnmanagedType.U2)]    ref short lpwReturnCode
                    );
        
        /// <summary>
        /// LPTStr marshals the library file name as a platform-dependent character string.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Winapi, SetLastError = true)]
        private delegate bool InitializeWinHLLAPIDelegate(
                    [MarshalAs(UnmanagedType.LPTStr)]   string lpLibFileName);
        
        /// <summary>
        /// lpData is passed by reference so that the native startup call can fill the structure.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Winapi, SetLastError = true)]
        private delegate int WinHLLAPIStartupDelegate(
                    short wVersionRequired,
                    ref LPWHLLAPIDATA lpData
                    );

        [UnmanagedFunctionPointer(CallingConvention.Winapi, SetLastError = true)]
        private delegate bool WinHLLAPICleanupDelegate();

        #endregion
    }
}
