/*
 * Loads a native WinHLLAPI proxy library that matches the process bitness and exposes each of its
 * exports as a static managed method. Every public method first calls WinHllapiInteropIsReady,
 * which on first use loads the DLL under a lock, binds each export to a delegate and only then
 * sets the shared ready flag. If anything in that sequence throws, the error is logged, the flag
 * stays false and the caller gets InvalidOperationException, so native code is never reached
 * through a partial set of bindings. The library handle and delegates live in static fields shared
 * by every caller.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Torrovio.Interop;
using RaltaRix.Diagnostics;

namespace Torrovio.WinHllapi.Interop
{
    public static class WinHllapiInterop
    {
        /// <summary>
        /// Guards the load in WinHllapiInteropIsReady; the lock is taken only while the ready flag
        /// is still false, so calls after a successful load do not contend on it.
        /// </summary>
        private static readonly object sSyncLock = new object();
        /// <summary>
        /// True when pointers are 8 bytes, meaning the process runs as 64-bit; for example
        /// IntPtr.Size 8 gives true and selects RALTARIX_WINHLLAPI_64, while 4 gives false and
        /// selects the x32 name.
        /// </summary>
        private static readonly bool sIs64Bit = !(IntPtr.Size == 4);
        /// <summary>
        /// Set to true only after every export below has been resolved; it stays false after a
        /// failed attempt, so each later call retries the full load.
        /// </summary>
        private static bool sInteropIsReady = false;

        /// <summary>
        /// Handle to the loaded native library, written by LoadHllapiDll through its out parameter
        /// and read when the exports are resolved.
        /// </summary>
        private static UnmanagedLibrary sWinHllapiLibrary;
        /// <summary>
        /// The three WinHLLAPI delegates all bind the same export and differ only in how the data
        /// argument is marshaled: string, StringBuilder or raw IntPtr.
        /// </summary>
        private static WinHLLAPIDelegate sWinHllapiDelegate;
        private static WinHLLAPIDelegate_SB sWinHllapiDelegate_SB;
        private static WinHLLAPIDelegate_Ptr sWinHllapiDelegate_Ptr;

        private static InitializeWinHLLAPIDelegate sInitializeWinHllapiDelegate;
        private static IsWinHLLAPIInitializedDelegate sIsWinHllapiInitializedDelegate;

        private static WinHLLAPIStartupDelegate sWinHllapiStartupDelegate;
        private static WinHLLAPICleanupDelegate sWinHllapiCleanupDelegate;

        /// <summary>
        /// Likewise, the three async delegates share the WinHLLAPIAsync export and differ only in
        /// the type of the data argument.
        /// </summary>
        private static WinHLLAPIAsyncDelegate sWinHllapiAsyncDelegate;
        private static WinHLLAPIAsyncDelegate_SB sWinHllapiAsyncDelegate_SB;
        private static WinHLLAPIAsyncDelegate_Ptr sWinHllapiAsyncDelegate_Ptr;

        private static WinHLLAPICancelAsyncRequestDelegate sWinHllapiCancelAsyncRequestDelegate;
        private static WinHLLAPICancelBlockingCallDelegate sWinHllapiCancelBlockingCallDelegate;
        private static WinHLLAPIIsBlockingDelegate sWinHllapiIsBlockingDelegate;
        private static WinHLLAPIUnloadDelegate sWinHllapiUnloadDelegate;
        private static SetHLLAPIProcNameDelegate sSetHllapiProcNameDelegate;
        private static SetAPITypeDelegate sSetApiTypeDelegate;
        private static WinHLLAPICloseWorkStationDelegate sWinHllapiCloseWorkStationDelegate;
        private static WinHLLAPIWorkStationWindowNameDelegate sWinHllapiWorkStationWindowNameDelegate;
        private static WinHLLAPIOpenWorkStationExplicitDelegate sWinHllapiOpenWorkStationExplicitDelegate;

        /// <summary>
        /// File names of the proxy library for each bitness; the one chosen is used both to look up
        /// its location and to load it.
        /// </summary>
        private const string RALTARIX_WINHLLAPI_32 = "RaltaRix.WinHllapi.x32.dll";
        private const string RALTARIX_WINHLLAPI_64 = "RaltaRix.WinHllapi.x64.dll";

        /// <summary>
        /// Finds the directory holding the proxy DLL and loads it into sWinHllapiLibrary. The RPC
        /// service is asked first; if it returns null or an empty string, the directory comes from
        /// a machine-level environment variable instead. The method is public and can be called
        /// directly, but WinHllapiInteropIsReady also calls it on each load attempt, and exceptions
        /// raised here propagate to whichever caller invoked it.
        /// </summary>
        public static void LoadHllapiDll()
        {
            // RpcInterop is initialized on every call, before GetFileLocation asks it for the
            // path.
            RpcInterop.Initialize("DummyString");

            string winHllapiDllFileName = sIs64Bit ? RALTARIX_WINHLLAPI_64 : RALTARIX_WINHLLAPI_32;

            // Attempt to get the DLL location from the RPC service first
            string dllLocation = RpcInterop.GetFileLocation(winHllapiDllFileName);

            // Failing that, attempt to load DLL from certain env var.
            if (String.IsNullOrEmpty(dllLocation))
            {
                // Only the machine scope is read, so a user-level or process-level variable of the
                // same name is ignored.
                dllLocation = Environment.GetEnvironmentVariable("TORROVIO_PRODUCT_RUNTIME3", EnvironmentVariableTarget.Machine);
                // If the variable is unset, the null value makes Path.Combine throw
                // ArgumentNullException, and the load stops here.
                dllLocation = System.IO.Path.Combine(dllLocation, winHllapiDllFileName);
            }

            // Only the directory part of the location is kept, and the file name is supplied again
            // separately; for a location such as dir\RaltaRix.WinHllapi.x32.dll the loader gets
            // dir and RaltaRix.WinHllapi.x32.dll.
            string dllPath = System.IO.Path.GetDirectoryName(dllLocation);

            // The loaded library comes back through the out parameter into the shared static
            // field, replacing any value from an earlier attempt.
            UnmanagedLibrary.LoadNativeLibrary(dllPath, winHllapiDllFileName, out sWinHllapiLibrary);
        }

        /// <summary>
        /// Returns whether all native entry points are bound, loading them on first use. When the
        /// flag is already true it returns at once; otherwise it loads the DLL and resolves every
        /// export under sSyncLock, and any exception is logged rather than thrown, so the caller
        /// only sees false.
        /// </summary>
        private static bool WinHllapiInteropIsReady()
        {
            if (!sInteropIsReady)
            {
                lock (sSyncLock)
                {
                    try
                    {
                        // The DLL is loaded again on every attempt, including retries after an
                        // earlier failure.
                        LoadHllapiDll();

                        // If any lookup in this sequence throws, the remaining ones are skipped
                        // and sInteropIsReady is not set, so a partial set of delegates never
                        // counts as ready.
                        sWinHllapiDelegate = sWinHllapiLibrary.GetUnmanagedFunction<WinHLLAPIDelegate>("WinHLLAPI");
                        sWinHllapiDelegate_SB = sWinHllapiLibrary.GetUnmanagedFunction<WinHLLAPIDelegate_SB>("WinHLLAPI");
                        sWinHllapiDelegate_Ptr = sWinHllapiLibrary.GetUnmanagedFunction<WinHLLAPIDelegate_Ptr>("WinHLLAPI");

                        sInitializeWinHllapiDelegate = sWinHllapiLibrary.GetUnmanagedFunction<InitializeWinHLLAPIDelegate>("InitializeWinHLLAPI");

                        sWinHllapiStartupDelegate = sWinHllapiLibrary.GetUnmanagedFunction<WinHLLAPIStartupDelegate>("WinHLLAPIStartup");
                        sWinHllapiCleanupDelegate = sWinHllapiLibrary.GetUnmanagedFunction<WinHLLAPICleanupDelegate>("WinHLLAPICleanup");

                        sIsWinHllapiInitializedDelegate = sWinHllapiLibrary.GetUnmanagedFunction<IsWinHLLAPIInitializedDelegate>("IsWinHLLAPIInitialized");

                        sWinHllapiAsyncDelegate = sWinHllapiLibrary.GetUnmanagedFunction<WinHLLAPIAsyncDelegate>("WinHLLAPIAsync");
                        sWinHllapiAsyncDelegate_SB = sWinHllapiLibrary.GetUnmanagedFunction<WinHLLAPIAsyncDelegate_SB>("WinHLLAPIAsync");
                        sWinHllapiAsyncDelegate_Ptr = sWinHllapiLibrary.GetUnmanagedFunction<WinHLLAPIAsyncDelegate_Ptr>("WinHLLAPIAsync");

                        sWinHllapiCancelAsyncRequestDelegate = sWinHllapiLibrary.GetUnmanagedFunction<WinHLLAPICancelAsyncRequestDelegate>("WinHLLAPICancelAsyncRequest");
                        sWinHllapiCancelBlockingCallDelegate = sWinHllapiLibrary.GetUnmanagedFunction<WinHLLAPICancelBlockingCallDelegate>("WinHLLAPICancelBlockingCall");

                        sWinHllapiIsBlockingDelegate = sWinHllapiLibrary.GetUnmanagedFunction<WinHLLAPIIsBlockingDelegate>("WinHLLAPIIsBlocking");

                        sWinHllapiUnloadDelegate = sWinHllapiLibrary.GetUnmanagedFunction<WinHLLAPIUnloadDelegate>("WinHLLAPIUnload");
                        sSetHllapiProcNameDelegate = sWinHllapiLibrary.GetUnmanagedFunction<SetHLLAPIProcNameDelegate>("SetHLLAPIProcName");
                        sSetApiTypeDelegate = sWinHllapiLibrary.GetUnmanagedFunction<SetAPITypeDelegate>("SetAPIType");

                        sWinHllapiOpenWorkStationExplicitDelegate = sWinHllapiLibrary.GetUnmanagedFunction<WinHLLAPIOpenWorkStationExplicitDelegate>("WinHLLAPIOpenWorkStationExplicit");
                        sWinHllapiCloseWorkStationDelegate = sWinHllapiLibrary.GetUnmanagedFunction<WinHLLAPICloseWorkStationDelegate>("WinHLLAPICloseWorkStation");
                        sWinHllapiWorkStationWindowNameDelegate = sWinHllapiLibrary.GetUnmanagedFunction<WinHLLAPIWorkStationWindowNameDelegate>("WinHLLAPIWorkStationWindowName");

                        // Reached only when every lookup above completed without throwing; from
                        // now on all public methods skip the lock and go straight to the bound
                        // delegates.
                        sInteropIsReady = true;
                    }
                    catch (Exception e)
                    {
                        // Marshal.GetLastWin32Error reports the error code recorded by the most
                        // recent native call made with SetLastError, and it is logged with the
                        // method name as context for the failure.
                        Diagnostic.TraceError(TraceCategory.TEXT, "WinHllapiInteropIsReady" + " - Exception thrown while getting WinHLLAPI functions. Error: " + System.Runtime.InteropServices.Marshal.GetLastWin32Error());
                        // The exception is published and then swallowed, so
                        // WinHllapiInteropIsReady returns false and the public caller throws
                        // InvalidOperationException instead.
                        Diagnostic.PublishException(e, null);
                    }
                }
            }

            return sInteropIsReady;
        }

        #region Methods

        /// <summary>
        /// Sends one HLLAPI request with its data as a read-only string. lpwFunction, lpwLength and
        /// lpwReturnCode are passed by reference so the native side can update them, and the short
        /// from the native call is returned unchanged. Throws InvalidOperationException when the
        /// library could not be loaded.
        /// </summary>
        public static short WinHLLAPI(ref short lpwFunction, string lpString, ref short lpwLength, ref short lpwReturnCode)
        {
            if (WinHllapiInteropIsReady())
            {
                return WinHllapiInterop.sWinHllapiDelegate(ref lpwFunction, lpString, ref lpwLength, ref lpwReturnCode);
            }

            throw new InvalidOperationException("WinHLLAPI: Function was not called because interop is not correctly set up.");
        }

        /// <summary>
        /// Same request, but lpString is a StringBuilder, so the marshaler hands native code a
        /// writable buffer of the builder's capacity and copies the text back afterwards; the
        /// capacity should cover lpwLength.
        /// </summary>
        public static short WinHLLAPI(ref short lpwFunction, StringBuilder lpString, ref short lpwLength, ref short lpwReturnCode)
        {
            if (WinHllapiInteropIsReady())
            {
                return WinHllapiInterop.sWinHllapiDelegate_SB(ref lpwFunction, lpString, ref lpwLength, ref lpwReturnCode);
            }

            throw new InvalidOperationException("WinHLLAPI: Function was not called because interop is not correctly set up.");
        }

        /// <summary>
        /// Same request with the data passed as a raw pointer; no marshaling of the data happens,
        /// and the caller owns the memory and must keep it allocated for the duration of the call.
        /// </summary>
        public static short WinHLLAPI(ref short lpwFunction, IntPtr lpString, ref short lpwLength, ref short lpwReturnCode)
        {
            if (WinHllapiInteropIsReady())
            {
                return WinHllapiInterop.sWinHllapiDelegate_Ptr(ref lpwFunction, lpString, ref lpwLength, ref lpwReturnCode);
            }

            throw new InvalidOperationException("WinHLLAPI: Function was not called because interop is not correctly set up.");
        }

        /// <summary>
        /// Passes a library file name to the native InitializeWinHLLAPI and returns its bool
        /// result; like every wrapper here, it first makes sure the proxy DLL itself is loaded.
        /// </summary>
        public static bool InitializeWinHLLAPI(string lpLibFileName)
        {
            if (WinHllapiInteropIsReady())
            {
                return sInitializeWinHllapiDelegate(lpLibFileName);
            }

            throw new InvalidOperationException("InitializeWinHLLAPI: Function was not called because interop is not correctly set up.");
        }

        /// <summary>
        /// lpData is passed by reference, so the native startup can fill the structure in place;
        /// the int result is returned as is.
        /// </summary>
        public static int WinHLLAPIStartup(short wVersionRequired, ref LPWHLLAPIDATA lpData)
        {
            if (WinHllapiInteropIsReady())
            {
                return sWinHllapiStartupDelegate(wVersionRequired, ref lpData);
            }

            throw new InvalidOperationException("WinHLLAPIStartup: Function was not called because interop is not correctly set up.");
        }

        public static bool WinHLLAPICleanup()
        {
            if (WinHllapiInteropIsReady())
            {
                return sWinHllapiCleanupDelegate();
            }

            throw new InvalidOperationException("WinHLLAPICleanup: Function was not called because interop is not correctly set up.");
        }

        public static bool IsWinHLLAPIInitialized()
        {
            if (WinHllapiInteropIsReady())
            {
                return sIsWinHllapiInitializedDelegate();
            }

            throw new InvalidOperationException("IsWinHLLAPIInitialized: Function was not called because interop is not correctly set up.");
        }

        /// <summary>
        /// Asynchronous counterpart of WinHLLAPI that also takes a window handle and returns an
        /// IntPtr from the native call; this string variant marshals lpString one way, so text
        /// written by native code is not seen.
        /// </summary>
        public static IntPtr WinHLLAPIAsync(IntPtr hWnd, ref short lpwFunction, string lpString, ref short lpwLength, ref short lpwReturnCode)
        {
            if (WinHllapiInteropIsReady())
            {
                return sWinHllapiAsyncDelegate(hWnd, ref lpwFunction, lpString, ref lpwLength, ref lpwReturnCode);
            }

            throw new InvalidOperationException("WinHLLAPIAsync: Function was not called because interop is not correctly set up.");
        }

        public static IntPtr WinHLLAPIAsync(IntPtr hWnd, ref short lpwFunction, StringBuilder lpString, ref short lpwLength, ref short lpwReturnCode)
        {
            if (WinHllapiInteropIsReady())
            {
                return sWinHllapiAsyncDelegate_SB(hWnd, ref lpwFunction, lpString, ref lpwLength, ref lpwReturnCode);
            }

            throw new InvalidOperationException("WinHLLAPIAsync: Function was not called because interop is not correctly set up.");
        }

        public static IntPtr WinHLLAPIAsync(IntPtr hWnd, ref short lpwFunction, IntPtr lpString, ref short lpwLength, ref short lpwReturnCode)
        {
            if (WinHllapiInteropIsReady())
            {
                return sWinHllapiAsyncDelegate_Ptr(hWnd, ref lpwFunction, lpString, ref lpwLength, ref lpwReturnCode);
            }

            throw new InvalidOperationException("WinHLLAPIAsync: Function was not called because interop is not correctly set up.");
        }

        /// <summary>
        /// Takes an IntPtr task handle, the type WinHLLAPIAsync returns, plus the function number,
        /// and returns the native int result.
        /// </summary>
        public static int WinHLLAPICancelAsyncRequest(IntPtr hAsyncTaskID, short wFunction)
        {
            if (WinHllapiInteropIsReady())
            {
                return sWinHllapiCancelAsyncRequestDelegate(hAsyncTaskID, wFunction);
            }

            throw new InvalidOperationException("WinHLLAPICancelAsyncRequest: Function was not called because interop is not correctly set up.");
        }

        public static int WinHLLAPICancelBlockingCall()
        {
            if (WinHllapiInteropIsReady())
            {
                return sWinHllapiCancelBlockingCallDelegate();
            }

            throw new InvalidOperationException("WinHLLAPICancelBlockingCall: Function was not called because interop is not correctly set up.");
        }

        public static bool WinHLLAPIIsBlocking()
        {
            if (WinHllapiInteropIsReady())
            {
                return sWinHllapiIsBlockingDelegate();
            }

            throw new InvalidOperationException("WinHLLAPIIsBlocking: Function was not called because interop is not correctly set up.");
        }

        /// <summary>
        /// Calls the native unload export; the static delegates and sInteropIsReady are left as
        /// they are, so later wrappers still call through the same bindings.
        /// </summary>
        public static bool WinHLLAPIUnload()
        {
            if (WinHllapiInteropIsReady())
            {
                return sWinHllapiUnloadDelegate();
            }

            throw new InvalidOperationException("WinHLLAPIUnload: Function was not called because interop is not correctly set up.");
        }

        /// <summary>
        /// The name goes to native code as an ANSI string; the native function returns nothing, so
        /// the wrapper only throws when the library is not ready.
        /// </summary>
        public static void SetHLLAPIProcName(string lpProcName)
        {
            if (WinHllapiInteropIsReady())
            {
                sSetHllapiProcNameDelegate(lpProcName);
                return;
            }

            throw new InvalidOperationException("SetHLLAPIProcName: Function was not called because interop is not correctly set up.");
        }

        public static void SetAPIType(short apiType)
        {
            if (WinHllapiInteropIsReady())
            {
                sSetApiTypeDelegate(apiType);
                return;
            }

            throw new InvalidOperationException("SetAPIType: Function was not called because interop is not correctly set up.");
        }

        /// <summary>
        /// Fills windowName with the name for the given workstationKind; length is passed
        /// separately from the buffer, so the builder's capacity should be at least length
        /// characters.
        /// </summary>
        public static bool WinHLLAPIWorkStationWindowName(uint workstationKind, StringBuilder windowName, uint length)
        {
            if (WinHllapiInteropIsReady())
            {
                return sWinHllapiWorkStationWindowNameDelegate(workstationKind, windowName, length);
            }

            throw new InvalidOperationException("WinHLLAPIWorkStationWindowName: Function was not called because interop is not correctly set up.");
        }

        /// <summary>
        /// lpArgs and lpWindowName go to native code as ANSI strings, and bShowWindow as a 4-byte
        /// Win32 BOOL; the int result is passed through unchanged.
        /// </summary>
        public static int WinHLLAPIOpenWorkStationExplicit(int shortId, string lpArgs, string lpWindowName, bool bShowWindow)
        {
            if (WinHllapiInteropIsReady())
            {
                return sWinHllapiOpenWorkStationExplicitDelegate(shortId, lpArgs, lpWindowName, bShowWindow);
            }

            throw new InvalidOperationException("WinHLLAPIOpenWorkStationExplicit: Function was not called because interop is not correctly set up.");
        }

        public static int WinHLLAPICloseWorkStation(int shortId)
        {
            if (WinHllapiInteropIsReady())
            {
                return sWinHllapiCloseWorkStationDelegate(shortId);
            }

            throw new InvalidOperationException("WinHLLAPICloseWorkStation: Function was not called because interop is not correctly set up.");
        }

        #endregion

        #region Delegates
        /// <summary>
        /// Every delegate here uses the platform's default calling convention and SetLastError, so
        /// Marshal.GetLastWin32Error reflects the last call made through them. LPTStr means the
        /// character width of the file name follows the platform's string type rather than being
        /// fixed to ANSI.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Winapi, SetLastError = true)]
        private delegate bool InitializeWinHLLAPIDelegate([MarshalAs(UnmanagedType.LPTStr)] String lpLibFileName);

        [UnmanagedFunctionPointer(CallingConvention.Winapi, SetLastError = true)]
        private delegate bool IsWinHLLAPIInitializedDelegate();

        /// <summary>
        /// U2 sends the Int16 as an unsigned 16-bit value with the same bits, so -1 arrives as
        /// 65535.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Winapi, SetLastError = true)]
        private delegate void SetAPITypeDelegate([MarshalAs(UnmanagedType.U2)] Int16 apiType);

        [UnmanagedFunctionPointer(CallingConvention.Winapi, SetLastError = true)]
        private delegate void SetHLLAPIProcNameDelegate([MarshalAs(UnmanagedType.LPStr)] string lpProcName);

        [UnmanagedFunctionPointer(CallingConvention.Winapi, SetLastError = true)]
        private delegate IntPtr WinHLLAPIAsyncDelegate(IntPtr hWnd, [MarshalAs(UnmanagedType.U2)] ref Int16 lpwFunction,
            [MarshalAs(UnmanagedType.LPStr)] string lpString, [MarshalAs(UnmanagedType.U2)] ref Int16 lpwLength,
            [MarshalAs(UnmanagedType.U2)] ref Int16 lpwReturnCode);

        [UnmanagedFunctionPointer(CallingConvention.Winapi, SetLastError = true)]
        private delegate IntPtr WinHLLAPIAsyncDelegate_Ptr(IntPtr hWnd, [MarshalAs(UnmanagedType.U2)] ref Int16 lpwFunction,
            IntPtr lpString, [MarshalAs(UnmanagedType.U2)] ref Int16 lpwLength,
            [MarshalAs(UnmanagedType.U2)] ref Int16 lpwReturnCode);

        [UnmanagedFunctionPointer(CallingConvention.Winapi, SetLastError = true)]
        private delegate IntPtr WinHLLAPIAsyncDelegate_SB(IntPtr hWnd, [MarshalAs(UnmanagedType.U2)] ref Int16 lpwFunction,
            [MarshalAs(UnmanagedType.LPStr)] StringBuilder lpString, [MarshalAs(UnmanagedType.U2)] ref Int16 lpwLength,
            [MarshalAs(UnmanagedType.U2)] ref Int16 lpwReturnCode);

        [UnmanagedFunctionPointer(CallingConvention.Winapi, SetLastError = true)]
        private delegate int WinHLLAPICancelAsyncRequestDelegate(IntPtr hAsyncTaskID, [MarshalAs(UnmanagedType.U2)] Int16 wFunction);

        [UnmanagedFunctionPointer(CallingConvention.Winapi, SetLastError = true)]
        private delegate int WinHLLAPICancelBlockingCallDelegate();

        [UnmanagedFunctionPointer(CallingConvention.Winapi, SetLastError = true)]
        private delegate bool WinHLLAPICleanupDelegate();

        [UnmanagedFunctionPointer(CallingConvention.Winapi, SetLastError = true)]
        private delegate int WinHLLAPICloseWorkStationDelegate([MarshalAs(UnmanagedType.I4)] int shortId);

        /// <summary>
        /// The string form of the data is copied to an ANSI buffer for the call only; the _SB and
        /// _Ptr forms below are the ones through which native writes come back.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Winapi, SetLastError = true)]
        private delegate Int16 WinHLLAPIDelegate([MarshalAs(UnmanagedType.U2)] ref Int16 lpwFunction,
            [MarshalAs(UnmanagedType.LPStr)] string lpString, [MarshalAs(UnmanagedType.U2)] ref Int16 lpwLength,
            [MarshalAs(UnmanagedType.U2)] ref Int16 lpwReturnCode);

        [UnmanagedFunctionPointer(CallingConvention.Winapi, SetLastError = true)]
        private delegate Int16 WinHLLAPIDelegate_Ptr([MarshalAs(UnmanagedType.U2)] ref Int16 lpwFunction, IntPtr lpString,
            [MarshalAs(UnmanagedType.U2)] ref Int16 lpwLength, [MarshalAs(UnmanagedType.U2)] ref Int16 lpwReturnCode);

        [UnmanagedFunctionPointer(CallingConvention.Winapi, SetLastError = true)]
        private delegate Int16 WinHLLAPIDelegate_SB([MarshalAs(UnmanagedType.U2)] ref Int16 lpwFunction,
            [MarshalAs(UnmanagedType.LPStr)] StringBuilder lpString, [MarshalAs(UnmanagedType.U2)] ref Int16 lpwLength,
            [MarshalAs(UnmanagedType.U2)] ref Int16 lpwReturnCode);

        [UnmanagedFunctionPointer(CallingConvention.Winapi, SetLastError = true)]
        private delegate bool WinHLLAPIIsBlockingDelegate();

        /// <summary>
        /// A bool marshaled as UnmanagedType.Bool becomes a 4-byte value, 1 for true and 0 for
        /// false.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Winapi, SetLastError = true)]
        private delegate int WinHLLAPIOpenWorkStationExplicitDelegate([MarshalAs(UnmanagedType.I4)] int shortId,
            [MarshalAs(UnmanagedType.LPStr)] String lpArgs,
            [MarshalAs(UnmanagedType.LPStr)] String lpWindowName,
            [MarshalAs(UnmanagedType.Bool)] bool bShowWindow);

        /// <summary>
        /// The structure crosses by reference, so the native side reads and writes it in place, and
        /// the managed copy reflects any change after the call.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Winapi, SetLastError = true)]
        private delegate int WinHLLAPIStartupDelegate(Int16 wVersionRequired, ref LPWHLLAPIDATA lpData);

        [UnmanagedFunctionPointer(CallingConvention.Winapi, SetLastError = true)]
        private delegate bool WinHLLAPIUnloadDelegate();

        /// <summary>
        /// The two uint values are marshaled as 4-byte unsigned integers, and windowName is a
        /// writable buffer whose contents are copied back after the call.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Winapi, SetLastError = true)]
        private delegate bool WinHLLAPIWorkStationWindowNameDelegate([MarshalAs(UnmanagedType.U4)] uint workstationKind,
            StringBuilder windowName, [MarshalAs(UnmanagedType.U4)] uint length);

        #endregion
    }
}
