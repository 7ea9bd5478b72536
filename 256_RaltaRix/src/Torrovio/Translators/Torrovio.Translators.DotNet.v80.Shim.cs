/*
 * Exposes a COM IDispatch object that native code gets through CreateInstance and then drives
 * through IDotNetBrokerShim. Initialize must run first. It sets up the interop layer, hooks
 * assembly resolution, loads the broker assembly with its references, and obtains the broker's
 * IFrameworkEvents. Window and method notifications then go to that broker, returning 0 on success
 * and -1 on any failure. Exceptions are never allowed to cross the COM boundary: they are traced
 * together with their inner exceptions and turned into -1 or an empty return.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using RaltaRix.Translators;

namespace Torrovio.Translators
{
    /// <summary>
    /// Dispatch IDs fix the member identities that late-bound callers use. Every int return follows
    /// the same convention: 0 for success, -1 for failure.
    /// </summary>
    [Guid("366B236B-0841-46d9-AD76-4A0EF40058D9")]
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDotNetBrokerShim
    {
        [DispId(1)] int Initialize(int hResponseWnd, Int64 pfnRegisterHandler, string typeName, string path, string dotNetBrokerAssemblyName);
        [DispId(2)] int CreateExtenderWindow(int hWnd, Boolean beforeAdapter);
        [DispId(3)] int DestroyWindow(int hWnd);
        [DispId(4)] void MethodCalledNotification(int dotNetUiFramework, int dotNetMethod);
    }

    [Guid("20ED172A-9D55-4c92-A860-671EE6EF86ED")]
    [ClassInterface(ClassInterfaceType.None)]
    public class DotNetBrokerShim : IDotNetBrokerShim
    {
        private const string ClassName = "DotNetBrokerShim";

        private string mBrokerPath;
        private bool mIsInternetExplorerProcess;
        private IFrameworkEvents mFrameworkEvents;

        #region Singleton related

        /// <summary>
        /// The single instance and its IUnknown pointer. The static pointer holds the reference for
        /// the life of the process.
        /// </summary>
        static DotNetBrokerShim sInstance;
        static IntPtr spInstance;

        [UnmanagedCallersOnlyAttribute]
        public static void CreateInstance(IntPtr instance)
        {
            if (sInstance == null)
            {
                sInstance = new DotNetBrokerShim();
                spInstance = Marshal.GetIUnknownForObject(sInstance);
            }
            Marshal.WriteIntPtr(instance, spInstance);
        }

        #endregion

        #region IDotNetBrokerShim implementation

        public int Initialize(int hResponseWnd, Int64 pfnRegisterHandler, string typeName, string paths, string dotNetBrokerAssemblyName)
        {
            string method = ClassName + ".Initialize";

            try
            {
                // Runs first because everything after it depends on the IPC interop for file
                // locations and on the Scout interop for tracing.
                if (!Interop.Initialize(paths, dotNetBrokerAssemblyName))
                    return -1;

                // The hook is installed before the broker is loaded, so any references the broker
                // cannot find are resolved through OnAssemblyResolution.
                AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(OnAssemblyResolution);
                Interop.Trace(TraceLevel.Info, method, "Subscribed to AppDomain AssemblyResolve directly");

                // Next, load the broker assembly and all of its references
                Interop.Trace(TraceLevel.Info, method, "Loading broker assembly and possible assemblies that it references");
                Assembly brokerAssembly = Interop.LoadReferencesAndAssembly(Interop.DotNetBrokerFileNameAndReferences);
                if (brokerAssembly == null)
                    return -1;

                // Now instantiate an instance of the managed broker plugin
                Interop.Trace(TraceLevel.Info, method, "Getting reference to IFrameworkEvents");

                // typeName must name a type in the broker assembly that has a public static
                // GetBroker method.
                Type brokerEventType = brokerAssembly.GetType(typeName);
                if (brokerEventType == null)
                {
                    Interop.Trace(TraceLevel.Error, method, "Unable to find type " + typeName);
                    return -1;
                }

                MethodInfo brokerGetBroker = brokerEventType.GetMethod("GetBroker", BindingFlags.Static | BindingFlags.Public);
                if (brokerGetBroker == null)
                {
                    Interop.Trace(TraceLevel.Error, method, "Unable to find method GetBroker on type " + typeName);
                    return -1;
                }

                // GetBroker receives the response window handle, the register-handler pointer and
                // the product path, in that order, and must return an IFrameworkEvents.
                object brokerInstance = brokerGetBroker.Invoke(null, new object[] { hResponseWnd, pfnRegisterHandler, Interop.ProductPath });
                if (brokerInstance is IFrameworkEvents)
                    mFrameworkEvents = brokerInstance as IFrameworkEvents;
                else
                {
                    Interop.Trace(TraceLevel.Error, method, "GetBroker returned an object not of type IFrameworkEvents");
                    return -1;
                }

                // keep path for later
                mBrokerPath = Interop.ProductPath;

                // Determine if we're hosted inside IE for later use
                mIsInternetExplorerProcess = IsIeProcess;
                Interop.Trace(TraceLevel.Info, method, $"IsIEProcess = {mIsInternetExplorerProcess}");

                Interop.Trace(TraceLevel.Info, method, "IFrameworkEvents reference obtained from .NET broker");

                return 0;
            }
            catch (Exception ex)
            {
                TraceException(ex);
            }

            return -1;
        }

        #endregion // IDotNetBrokerShim implementation

        /// <summary>
        /// Called when .NET is attempting to locate a referenced assembly.  The .NET broker is asked
        /// where the assembly is located first; otherwise the base application location is checked.
        /// </summary>
        private Assembly OnAssemblyResolution(object sender, ResolveEventArgs args)
        {
            string method = ClassName + ".OnAssemblyResolution";
            AssemblyName resolveName = new AssemblyName(args.Name);

            // resolveName.Name has no file extension - add it
            string searchItem = resolveName.Name + ".dll";

            // First, ask .NET broker
            string brokerLocations = Interop.GetFileLocation(searchItem);

            // We have valid location(s) returned from .NET broker.  It might contain multiple locations
            if (!String.IsNullOrEmpty(brokerLocations))
                return Interop.LoadReferencesAndAssembly(brokerLocations);

            // Otherwise, check the product location
            string file = Path.Combine(Interop.ProductPath, searchItem);
            if (File.Exists(file))
            {
                Interop.Trace(TraceLevel.Info, method, "Loading assembly from base application location: " + file);
                // LoadFile is used here, whereas broker answers go through LoadFrom inside
                // LoadReferencesAndAssembly.
                return Assembly.LoadFile(file);
            }

            // Done
            Interop.Trace(TraceLevel.Info, method, "Location for " + searchItem + " not found.  Letting AppDomain resolve assembly");
            return null;
        }

        /// <summary>
        /// Always returns true, so the checks that use it never reject a call.
        /// </summary>
        public Boolean HasCorrectFilePermissions
        {
            get
            {
                const string method = ClassName + ".HasCorrectFilePermissions";

                return true;
            }
        }

        public Boolean HasCorrectUiPermission
        {
            get
            {
                const string method = ClassName + ".HasCorrectUiPermission";

                return true;
            }
        }

        public int CreateExtenderWindow(int hwnd, Boolean beforeAdapter)
        {
            string method = ClassName + ".CreateExtenderWindow";
            bool bResult = false;
            try
            {
                // Initialize failed or was never called, so there is no broker to notify.
                if (mFrameworkEvents == null)
                {
                    Interop.Trace(TraceLevel.Error, method, "IFrameworkEvents reference is null");
                    return -1;
                }

                if (!HasCorrectUiPermission || !HasCorrectFilePermissions)
                {
                    // The handle is shown as eight hexadecimal digits, for example 0x1A2B becomes
                    // 00001A2B.
                    Interop.Trace(TraceLevel.Error, method, string.Format("hwnd={0}, HasCorrectUiPermission={1}, HasCorrectFilePermissions={2}", hwnd.ToString("X08"),
                        HasCorrectUiPermission, HasCorrectFilePermissions));
                    return -1;
                }
                bResult = mFrameworkEvents.WindowCreatedNotification(new System.IntPtr(hwnd), beforeAdapter);
            }
            catch (Exception ex)
            {
                TraceException(ex);
            }

            // Only a true result from the broker gives 0. An exception leaves bResult false, which
            // gives -1.
            return bResult == false ? -1 : 0;
        }

        public int DestroyWindow(int hwnd)
        {
            string method = ClassName + ".DestroyWindow";

            bool bResult = false;
            try
            {
                if (mFrameworkEvents == null)
                {
                    Interop.Trace(TraceLevel.Error, method, "IFrameworkEvents reference is null");
                    return -1;
                }

                // Same checks as CreateExtenderWindow, but this path returns -1 without tracing.
                if (!HasCorrectUiPermission || !HasCorrectFilePermissions)
                    return -1;

                bResult = mFrameworkEvents.WindowDestroyedNotification(new System.IntPtr(hwnd));
            }
            catch (Exception ex)
            {
                TraceException(ex);
            }

            return bResult == false ? -1 : 0;
        }

        public void MethodCalledNotification(int dotNetUiFramework, int dotNetMethod)
        {
            string method = ClassName + ".MethodCalledNotification";

            try
            {
                if (mFrameworkEvents == null)
                {
                    Interop.Trace(TraceLevel.Error, method, "IFrameworkEvents reference is null");
                    return;
                }

                // Casting an int to an enum does not validate it. For example, 2 becomes Wpf and 9
                // becomes SuspendLayout, while an undefined value such as 42 is passed through
                // unchanged.
                DotNetUiFramework uiFramework = (DotNetUiFramework)dotNetUiFramework;
                DotNetMethod eMethod = (DotNetMethod)dotNetMethod;

                mFrameworkEvents.MethodCalledNotification(
                    (DotNetUiFramework)dotNetUiFramework,
                    (DotNetMethod)dotNetMethod);
            }
            catch (Exception ex)
            {
                TraceException(ex);
            }
        }

        /// <summary>
        /// Scans every module loaded in the current process, including its main executable, for the
        /// names iexplore.exe or mshta.exe, compared in lower case.
        /// </summary>
        public Boolean IsIeProcess
        {
            get
            {
                var currentProcess = System.Diagnostics.Process.GetCurrentProcess();
                foreach (System.Diagnostics.ProcessModule module in currentProcess.Modules)
                {
                    string lowerModule = module.ModuleName.ToLower();
                    if (String.Compare(lowerModule, "iexplore.exe") == 0 ||
                        String.Compare(lowerModule, "mshta.exe") == 0)
                        return true;
                }

                return false;
            }
        }

        private void TraceException(Exception ex)
        {
            const string method = ClassName + ".TraceException";

            // Trace the original exception first
            int level = 1;
            var e = ex;
            while (e != null)
            {
                Interop.Trace(TraceLevel.Error, method, "--------------------------------------------------");
                Interop.Trace(TraceLevel.Error, method, $"{level}.  Exception Information");
                Interop.Trace(TraceLevel.Error, method, $"Type:    {e.GetType()}");
                Interop.Trace(TraceLevel.Error, method, "Message: " + e.Message);
                Interop.Trace(TraceLevel.Error, method, "Stack Trace:");
                // A missing stack trace becomes a single empty line instead of a null dereference.
                string stackTrace = e.StackTrace ?? "";
                string[] stackTraceLines = stackTrace.Split('\n');
                foreach (string line in stackTraceLines)
                    Interop.Trace(TraceLevel.Error, method, "   " + line);

                e = e.InnerException;
                ++level;
            }
        }
    }
}
