/*
 * COM-visible entry point that the native side calls through IDotNetBrokerShim. Initialize sets up
 * Interop, hooks assembly resolution, loads the broker assembly and gets an IFrameworkEvents
 * object from the broker type's static GetBroker method. The window and method notifications
 * forward to that object, and each one fails or does nothing while it is still null, so Initialize
 * must succeed first. Window notifications also demand UI permission and, only inside iexplore or
 * mshta hosts, read permission on the product path. Every exception is caught and traced with its
 * inner chain, and callers get 0 for success and -1 for failure.
 */
namespace Torrovio.Translators
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Security;
    using System.Security.Permissions;

    using global::RaltaRix.Translators;

    using TraceLevel = global::RaltaRix.Translators.TraceLevel;

    /// <summary>
    /// .NET shim that is called by the adapter for Scout.
    /// </summary>
    [GuidAttribute("20ED172A-9D55-4c92-A860-671EE6EF86ED")]
    [ClassInterfaceAttribute(ClassInterfaceType.None)]
    public class DotNetBrokerShim : IDotNetBrokerShim
    {
        /********************** Module Variables **********************/
        private const string ClassName = "DotNetBrokerShim";

        // Keeping reference to the broker via the interface defines the contract between the two AppDomains
        private string mBrokerPath;
        /// <summary>
        /// Set once during a successful Initialize by scanning the process modules; it decides
        /// whether HasCorrectFilePermissions demands anything.
        /// </summary>
        private bool mIsInternetExplorerProcess;
        /// <summary>
        /// Null until Initialize completes; every notification method checks it first.
        /// </summary>
        private IFrameworkEvents mFrameworkEvents;

        /********************** Methods **********************/

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        /// <param name="hResponseWnd">The window handle that will receive messages from the C++ interop.</param>
        /// <param name="pfnRegisterHandler">The limited-privilege delegate (function pointer) the broker calls to register a message handler.</param>
        /// <param name="typeName">Name of the type used to obtain a translator from the .NET broker.</param>
        /// <param name="paths">
        /// The paths where all assemblies the shim needs can be found in ';' delimited form.
        /// First item is the product path.  Succeeding items should be Scout.Interop.dll, IPC.Interop.dll and any other assemblies that are needed prior to
        /// the initialization of the child AppDomain, such as an assembly containing the AssemblyResolver.
        /// </param>
        /// <param name="dotNetBrokerAssemblyName">Name of the dot net broker assembly to obtain location and potential references for from the C++ interop.</param>
        /// <returns>0 on success; nonzero on failure</returns>
        public int Initialize(
            int hResponseWnd,
            long pfnRegisterHandler,
            string typeName,
            string paths,
            string dotNetBrokerAssemblyName)
        {
            string method = "DotNetBrokerShim.Initialize";

            try
            {
                // Interop must be ready first, because both the resolve handler and the broker
                // file list ask the IPC interop for file locations. A failed Interop.Initialize
                // has already traced its reasons.
                if (!Interop.Initialize(paths, dotNetBrokerAssemblyName))
                {
                    return -1;
                }

                // subscribe to the assembly resolution
                AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(OnAssemblyResolution);
                // The handler is added before the broker is loaded below, so it can supply
                // assemblies the broker needs when the runtime cannot find them.
                Interop.Trace(TraceLevel.Info, method, "Subscribed to AppDomain AssemblyResolve directly");
                Interop.Trace(TraceLevel.Info, method, "Loading broker assembly and possible assemblies that it references");

                // load the broker assemblies - any references in the list are also loaded
                Assembly assembly = Interop.LoadReferencesAndAssembly(Interop.DotNetBrokerFileNameAndReferences);
                // A load failure throws into the catch below rather than returning null.
                if (assembly == null)
                {
                    return -1;
                }

                // find the broker type
                Interop.Trace(TraceLevel.Info, method, "Getting reference to IFrameworkEvents");
                // Assembly.GetType needs the namespace-qualified name, and returns null when the
                // type is not in the broker assembly.
                Type brokerType = assembly.GetType(typeName);
                if (brokerType == null)
                {
                    Interop.Trace(TraceLevel.Error, method, "Unable to find type " + typeName);
                    return -1;
                }

                // get the broker and cast it to the RPC interface for the type
                MethodInfo getBrokerInfo = brokerType.GetMethod("GetBroker", BindingFlags.Static | BindingFlags.Public);
                if (getBrokerInfo == null)
                {
                    Interop.Trace(TraceLevel.Error, method, "Unable to find method GetBroker on type " + typeName);
                    return -1;
                }

                // GetBroker receives the response window, the register-handler pointer and the
                // product path, in that order. Arguments that do not fit its signature throw into
                // the catch.
                object broker = getBrokerInfo.Invoke(null, new object[] { hResponseWnd, pfnRegisterHandler, Interop.ProductPath });
                // Any other result, including null, fails initialization.
                if (broker is IFrameworkEvents)
                {
                    mFrameworkEvents = broker as IFrameworkEvents;
                }
                else
                {
                    Interop.Trace(TraceLevel.Error, method, "GetBroker returned an object not of type IFrameworkEvents");
                    return -1;
                }

                // Both values are fixed here for the life of the shim. The product path is what
                // the IE file demand checks, and the host scan is done only this once.
                this.mBrokerPath = Interop.ProductPath;
                mIsInternetExplorerProcess = IsIeProcess;
                Interop.Trace(TraceLevel.Info, method, string.Format("IsIEProcess = {0}", mIsInternetExplorerProcess));
                Interop.Trace(TraceLevel.Info, method, "IFrameworkEvents reference obtained from .NET broker");
                return 0;
            }
            catch (Exception ex)
            {
                this.TraceException(ex);
            }

            // Reached only after an exception has been caught and traced.
            return -1;
        }

        /// <summary>
        /// Called when the AppDomain wants to do assembly resolution.  Assemblies listed by the C++ interop are loaded
        /// first, then assemblies found in the product path.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="args">The assembly to be resolved.</param>
        /// <returns>An assembly or null.</returns>
        private Assembly OnAssemblyResolution(object sender, ResolveEventArgs args)
        {
            string method = "DotNetBrokerShim.OnAssemblyResolution";
            AssemblyName assemblyName = new AssemblyName(args.Name);

            string imageName = assemblyName.Name + ".dll";
            // A non-empty answer is a ';' list whose last entry is the requested assembly, and it
            // takes precedence over the product path.
            string hiddenFileNameList = Interop.GetFileLocation(imageName);

            // check for files hidden in the framework via a file name list
            if (!string.IsNullOrEmpty(hiddenFileNameList))
            {
                return Interop.LoadReferencesAndAssembly(hiddenFileNameList);
            }

            // not hidden, let's see if it's in the product path
            string file = Path.Combine(Interop.ProductPath, imageName);
            if (File.Exists(file))
            {
                Interop.Trace(TraceLevel.Info, method, "Loading assembly from base application location: " + file);
                // LoadFile loads exactly this file.
                return Assembly.LoadFile(file);
            }

            Interop.Trace(TraceLevel.Info, method, "Location for " + imageName + " not found.  Letting AppDomain resolve assembly");
            // Returning null leaves resolution to the runtime, which fails the load if nothing
            // else supplies the assembly.
            return null;
        }

        #region IDotNetBrokerShim Members

        /// <summary>
        /// Creates the extender window that will be used to fire low-level events from that window handle to the
        /// IFrameworkEvents instance retrieved from the .NET broker.
        /// </summary>
        /// <param name="hwnd">The hwnd of the window that will be translated.</param>
        /// <param name="beforeAdapter">if set to <c>true</c> [before adapter].</param>
        /// <returns>0 on success; -1 on failure</returns>
        public int CreateExtenderWindow(int hwnd, bool beforeAdapter)
        {
            string method = "DotNetBrokerShim.CreateExtenderWindow";
            bool success = false;

            try
            {
                // If this object does not exist, the broker was not created - error.
                if (mFrameworkEvents == null)
                {
                    Interop.Trace(TraceLevel.Error, method, "IFrameworkEvents reference is null");
                    return -1;
                }

                // UI permission required for all Initialize calls, and file permission for IE process
                if (!this.HasCorrectUiPermission || !this.HasCorrectFilePermissions)
                {
                    // The properties are read again to build this message, so their demands and
                    // their own error traces run a second time. The handle is printed as eight hex
                    // digits: 255 appears as 000000FF.
                    Interop.Trace(
                        TraceLevel.Error,
                        method,
                        string.Format(
                            "hwnd={0:X08}, HasCorrectUiPermission={1}, HasCorrectFilePermissions={2}",
                            hwnd,
                            HasCorrectUiPermission,
                            HasCorrectFilePermissions));
                    return -1;
                }

                // The int handle is widened to IntPtr, and the broker's bool result sets the
                // return code.
                success = mFrameworkEvents.WindowCreatedNotification(new IntPtr(hwnd), beforeAdapter);
            }
            catch (Exception ex)
            {
                TraceException(ex);
            }

            // An exception leaves success false, so it also returns -1.
            return (success ? 0 : -1);
        }

        /// <summary>
        /// Destroys the extender created for <paramref name="hwnd"/>.
        /// </summary>
        /// <param name="hwnd">The hwnd of the window that will be translated.</param>
        /// <returns>0 on success; -1 on failure</returns>
        public int DestroyWindow(int hwnd)
        {
            string method = "DotNetBrokerShim.DestroyWindow";
            bool success = false;

            try
            {
                if (mFrameworkEvents == null)
                {
                    Interop.Trace(TraceLevel.Error, method, "IFrameworkEvents reference is null");
                    return -1;
                }

                // permission required for all demand targets
                if (!this.HasCorrectUiPermission || !this.HasCorrectFilePermissions)
                {
                    // Fails without a trace of its own, since the failing property has already
                    // traced why.
                    return -1;
                }

                success = mFrameworkEvents.WindowDestroyedNotification(new IntPtr(hwnd));                
            }
            catch (Exception ex)
            {
                TraceException(ex);
            }

            return (success ? 0 : -1);
        }

        /// <summary>
        /// Methods the called notification.
        /// </summary>
        /// <param name="dotNetUiFramework">The .NET UI framework.</param>
        /// <param name="dotNetMethod">The .NET method.</param>
        public void MethodCalledNotification(int dotNetUiFramework, int dotNetMethod)
        {
            string method = "DotNetBrokerShim.MethodCalledNotification";

            try
            {
                if (mFrameworkEvents == null)
                {
                    Interop.Trace(TraceLevel.Error, method, "IFrameworkEvents reference is null");
                    return;
                }

                // Plain casts with no range check. For example, 2 becomes Wpf, and a value with no
                // named member is forwarded unchanged.
                DotNetUiFramework framework = (DotNetUiFramework)dotNetUiFramework;
                DotNetMethod methodCalled = (DotNetMethod)dotNetMethod;
                mFrameworkEvents.MethodCalledNotification(framework, methodCalled);
            }
            catch (Exception ex)
            {
                TraceException(ex);
            }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets a value indicating whether this instance has correct file permissions.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has correct file permissions; otherwise, <c>false</c>.
        /// </value>
        public bool HasCorrectFilePermissions
        {
            get
            {
                string method = "DotNetBrokerShim.HasCorrectFilePermissions";

                // only IE needs to be demanded, all others get expected permissions in the file system
                if (!mIsInternetExplorerProcess)
                {
                    return true;
                }

                try
                {
                    // Demands read and path-discovery access to mBrokerPath, which is the product
                    // path. A SecurityException means the hosting zone lacks that access and is
                    // traced with guidance text.
                    FileIOPermission demand = new FileIOPermission(
                        FileIOPermissionAccess.Read | FileIOPermissionAccess.PathDiscovery,
                        mBrokerPath);
                    demand.Demand();
                }
                catch (SecurityException ex)
                {
                    Interop.Trace(TraceLevel.Error, method, "DotNetBrokerShim cannot run correctly: ");
                    Interop.Trace(TraceLevel.Error, method, "  The 'File IO - Read, Path Disc.' permissions for '" + mBrokerPath + "' must be given to the Internet Zone that the hosted .NET control is run in.");
                    Interop.Trace(TraceLevel.Error, method, "  " + ex.Message);
                    return false;
                }
                catch (Exception ex)
                {
                    TraceException(ex);
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has correct user interface permission to create windows.
        /// </summary>
        public bool HasCorrectUiPermission
        {
            get
            {
                string method = "DotNetBrokerShim.HasCorrectUiPermission";
                try
                {
                    // Demands the all-windows UI permission. Any exception, not only a security
                    // one, makes this false.
                    UIPermission demand = new UIPermission(UIPermissionWindow.AllWindows);
                    demand.Demand();
                }
                catch (Exception ex)
                {
                    Interop.Trace(TraceLevel.Error, method, "DotNetBrokerShim cannot run correctly: ");
                    Interop.Trace(TraceLevel.Error, method, "  The 'Windowing - All Windows and Events' permission must be given to the Internet Zone that the hosted .NET control is run in.");
                    Interop.Trace(TraceLevel.Error, method, "  " + ex.Message);
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the assembly is hosted in an ActiveX control in the Internet Explorer process.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is i internet explorer process; otherwise, <c>false</c>.
        /// </value>
        public bool IsIeProcess
        {
            get
            {
                // Enumerates every module loaded in the current process and matches on the module
                // file name only.
                ProcessModuleCollection processModules = Process.GetCurrentProcess().Modules;
                foreach (ProcessModule pm in processModules)
                {
                    // Lowercased first so the case-sensitive comparisons below also match names
                    // such as IEXPLORE.EXE.
                    string moduleName = pm.ModuleName.ToLower();
                    if (string.Compare(moduleName, "iexplore.exe") == 0 ||
                        string.Compare(moduleName, "mshta.exe") == 0)           // .hta files are hosted the same way and share the same security restrictions.
                    {
                        // assembly is using explorer as its host
                        return true;
                    }
                }

                return false;
            }
        }
        #endregion

        private void TraceException(Exception ex)
        {
            string method = "DotNetBrokerShim.TraceException";
            // Walks the exception and its InnerException chain, numbering each block from 1. An
            // exception with one inner exception produces blocks 1 and 2.
            int exceptionLevel = 1;
            Exception nextEx = ex;
            while (nextEx != null)
            {
                Interop.Trace(TraceLevel.Error, method, "--------------------------------------------------");
                Interop.Trace(TraceLevel.Error, method, string.Format("{0}.  Exception Information", exceptionLevel));
                Interop.Trace(TraceLevel.Error, method, string.Format("Type:    {0}", nextEx.GetType()));
                Interop.Trace(TraceLevel.Error, method, "Message: " + nextEx.Message);

                Interop.Trace(TraceLevel.Error, method, "Stack Trace:");
                // A null stack trace becomes empty, which yields a single blank indented line.
                string stackTrace = nextEx.StackTrace ?? string.Empty;
                // Split on '\n' only, so any '\r' stays at the end of each traced line.
                string[] trace = stackTrace.Split(new char[] { '\n' });
                foreach (string stack in trace)
                {
                    Interop.Trace(TraceLevel.Error, method, "   " + stack);
                }

                nextEx = nextEx.InnerException;
                exceptionLevel += 1;
            }
        }
    }
}
