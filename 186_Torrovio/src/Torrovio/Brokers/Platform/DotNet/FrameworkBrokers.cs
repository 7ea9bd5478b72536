/*
 * Finds out which .NET UI frameworks (WinForms, WPF) a process uses, loads a broker assembly for
 * each, and routes window and control queries to those brokers. Initialize either loads the
 * frameworks named in advanced configuration or, when none are named, watches assembly loads and
 * maps known framework assembly names to a framework. LoadFramework resolves the broker DLL, reads
 * its DotNetFrameworkBrokerAttribute and calls the named static factory. It then stores the broker
 * keyed by framework, registers the broker's translators and raises FrameworkBrokerCreated.
 * Initialize must run first, because LoadFramework and the configuration lookup use the platform
 * broker it stores.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using Torrovio.Interop;
using TraceLevel = Torrovio.Interop.TraceLevel;

using RaltaRix.Translators;


namespace Torrovio.Brokers.Platform.DotNet
{
    class FrameworkBrokers
    {
        public event FrameworkBrokerCreatedDelegate FrameworkBrokerCreated;
        /// <summary>
        /// Builds a new array on each call, so callers can iterate it while brokers are being
        /// added.
        /// </summary>
        public IFrameworkBroker[] AllFrameworkBrokers
        {
            get
            {
                var allFrameworkBrokers = new List<IFrameworkBroker>(mFrameworkBrokers.Values);
                return allFrameworkBrokers.ToArray();
            }
        }

        #region Private Properties
        /// <summary>
        /// Filled on first access while empty. Each name with and without the .ni suffix maps to
        /// the same framework, so either form of a loaded assembly selects the same broker.
        /// </summary>
        private Dictionary<string, DotNetUiFramework> FrameworkAssemblies
        {
            get
            {
                if (mFrameworkAssemblies.Count == 0)
                {
                    mFrameworkAssemblies["System.Windows.Forms"] = DotNetUiFramework.WinForms;
                    mFrameworkAssemblies["System.Windows.Forms.ni"] = DotNetUiFramework.WinForms;
                    mFrameworkAssemblies["PresentationCore"] = DotNetUiFramework.Wpf;
                    mFrameworkAssemblies["PresentationCore.ni"] = DotNetUiFramework.Wpf;
                    mFrameworkAssemblies["PresentationFramework"] = DotNetUiFramework.Wpf;
                    mFrameworkAssemblies["PresentationFramework.ni"] = DotNetUiFramework.Wpf;
                    mFrameworkAssemblies["PresentationNative_v0400"] = DotNetUiFramework.Wpf;
                }
                return mFrameworkAssemblies;
            }
        }
        #endregion

        #region Private Fields
        private Dictionary<string, DotNetUiFramework> mFrameworkAssemblies = new Dictionary<string, DotNetUiFramework>();
        /// <summary>
        /// Holds at most one broker per framework, because LoadFramework returns early for a
        /// framework that is already a key here.
        /// </summary>
        private Dictionary<DotNetUiFramework, IFrameworkBroker> mFrameworkBrokers = new Dictionary<DotNetUiFramework, IFrameworkBroker>();
        private IPlatformBroker mPlatformBroker;
        #endregion

        #region Public Methods
        public void Initialize(IPlatformBroker platformBroker)
        {
            String MethodName = "FrameworkBrokers.Initialize";
            mPlatformBroker = platformBroker;

            //
            // Load known .NET UI framework brokers
            //
            List<DotNetUiFramework> frameworks = GetConfiguredFrameworks();

            if (frameworks.Count == 0)
            {
                // The handler is attached before the already-loaded assemblies are scanned, so an
                // assembly that loads during the scan is still seen. If it is seen twice,
                // LoadFramework skips the repeat.
                AppDomain.CurrentDomain.AssemblyLoad += new AssemblyLoadEventHandler(CurrentDomain_AssemblyLoad);
                LoadBrokersForExistingAssemblies();
            }
            else
            {
                // With a configured list, those frameworks are loaded up front and later assembly
                // loads are not watched.
                foreach (var fw in frameworks)
                {
                    LoadFramework(fw);
                }
            }

            ScoutInterop.Trace(TraceSource.Windows, TraceLevel.Verbose,
                   $"{MethodName}: Initialized");

        }

        /// <summary>
        /// Returns null, and traces an error, when no broker has been loaded for the framework.
        /// </summary>
        public IFrameworkBroker GetFrameworkBroker(DotNetUiFramework uiFramework)
        {
            String MethodName = "FrameworkBrokers.GetFrameworkBroker";
            if (mFrameworkBrokers.ContainsKey(uiFramework))
            {
                return mFrameworkBrokers[uiFramework];
            }

            ScoutInterop.Trace(TraceSource.Windows, TraceLevel.Error,
                    $"{MethodName}: No {nameof(IFrameworkBroker)} loaded for {uiFramework}");

            return null;
        }

        /// <summary>
        /// Asks each broker in turn and returns the first one that claims the window, or null when
        /// none does.
        /// </summary>
        public IFrameworkBroker GetFrameworkBrokerForWindow(IntPtr hwnd, string className)
        {
            foreach (var frameworkBroker in mFrameworkBrokers.Values)
            {
                if (frameworkBroker.IsFrameworkWindow(hwnd, className))
                {
                    return frameworkBroker;
                }
            }

            return null;
        }

        /// <summary>
        /// Stops at the first broker that reports it untracked the object. False means no broker
        /// tracked it.
        /// </summary>
        public bool UntrackControl(object o)
        { 
            foreach (var frameworkBroker in mFrameworkBrokers.Values)
            {
                if (frameworkBroker.UntrackControl(o))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A zero handle from a broker means that broker does not know the object, so the search
        /// goes on. Zero is returned when no broker knows it.
        /// </summary>
        public IntPtr GetTopLevelHwndForObject(ulong objectId)
        {
            foreach (var frameworkBroker in mFrameworkBrokers.Values)
            {
                var hwnd = frameworkBroker.GetTopLevelHwndForObject(objectId);
                if (IntPtr.Zero != hwnd)
                    return hwnd;
            }
            return IntPtr.Zero;
        }
        #endregion

        #region Private Methods
        private void LoadBrokersForExistingAssemblies()
        {
            String MethodName = "FrameworkBrokers.LoadBrokersForExistingAssemblies";
             
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            foreach (Assembly a in assemblies)
            {
                ScoutInterop.Trace(TraceSource.Windows, TraceLevel.Verbose,
                   $"{MethodName}: Examining already-loaded {a}");
                CheckAssembly(a);
            }
        }

        private void CurrentDomain_AssemblyLoad(object sender, AssemblyLoadEventArgs args)
        {
            string methodName = "FrameworkBrokers.CurrentDomain_AssemblyLoad";
            ScoutInterop.Trace(TraceSource.Windows, TraceLevel.Verbose,
                               $"{methodName}: Assembly {args.LoadedAssembly} loaded");
            CheckAssembly(args.LoadedAssembly);
        }

        private void CheckAssembly(Assembly assembly)
        {
            // Matches on the assembly's simple name only, so version and culture play no part.
            // Names missing from FrameworkAssemblies are ignored.
            string assemblyName = assembly.GetName().Name;
            if (FrameworkAssemblies.ContainsKey(assemblyName))
            {
                LoadFramework(FrameworkAssemblies[assemblyName]);
            }
        }

        private void LoadFramework(DotNetUiFramework framework)
        {
            string methodName = "FrameworkBrokers.LoadFramework";

            if (mFrameworkBrokers.ContainsKey(framework))
            {
                ScoutInterop.Trace(TraceSource.Windows, TraceLevel.Info,
                       $"{methodName}: Framework {framework} is already loaded.  Skipping load");
                return;
            }

            String assemblyNameOnly = null;
            switch (framework)
            {
                case DotNetUiFramework.WinForms:
                    assemblyNameOnly = WINFORMS_BROKER_NAME;
                    break;
                case DotNetUiFramework.Wpf:
                    assemblyNameOnly = WPF_BROKER_NAME;
                    break;
                default:
                    ScoutInterop.Trace(TraceSource.Windows, TraceLevel.Error,
                       $"{methodName}: Unknown DotNetUiFramework {framework}");
                    break;
            }

            if (assemblyNameOnly != null)
            {
                // GetFileLocation can return several semicolon-separated paths. Each is loaded in
                // order, and the last one loaded is the assembly examined below. An empty result
                // leaves assembly null and leads to the not-found trace.
                string fullAssemblyPathName = GetFileLocation(assemblyNameOnly);
                string[] split = string.IsNullOrEmpty(fullAssemblyPathName) ? new string[0] : fullAssemblyPathName.Split(';');
                Assembly assembly = null;
                foreach (string path in split)
                {
                    assembly = Assembly.LoadFrom(path);
                    ScoutInterop.Trace(TraceSource.Windows, TraceLevel.Warning,
                            methodName + ": Loading " + path);
                }
                if (assembly != null)
                {
                    object[] attributes = assembly.GetCustomAttributes(typeof(DotNetFrameworkBrokerAttribute), false);
                    // Only the first DotNetFrameworkBrokerAttribute on the assembly is used. Its
                    // TypeName must be a full type name that the assembly resolves, and its
                    // MethodName must name a public method of that type.
                    if (attributes != null && attributes.Length > 0 && attributes[0] is DotNetFrameworkBrokerAttribute)
                    {
                        DotNetFrameworkBrokerAttribute dotNetFrameworkBrokerAttribute = attributes[0] as DotNetFrameworkBrokerAttribute;
                        Type type = assembly.GetType(dotNetFrameworkBrokerAttribute.TypeName);
                        if (type != null)
                        {
                            MethodInfo getFrameworkBrokerMethodInfo = type.GetMethod(dotNetFrameworkBrokerAttribute.MethodName);
                            if (getFrameworkBrokerMethodInfo != null)
                            {
                                // The factory is invoked with no target and an empty argument
                                // array, so it must be a static method without parameters. A
                                // result that is not an IFrameworkBroker is handled the same as
                                // null.
                                var frameworkBroker = getFrameworkBrokerMethodInfo.Invoke(null, new Type[] { }) as IFrameworkBroker;
                                if (frameworkBroker != null)
                                {
                                    ScoutInterop.Trace(TraceSource.Windows, TraceLevel.Warning,
                                           $"{methodName}: Obtained {nameof(IFrameworkBroker)} for {frameworkBroker.Name}");

                                    // The broker is stored before its translators are registered
                                    // and before the event fires, so FrameworkBrokerCreated
                                    // handlers can already find it through GetFrameworkBroker.
                                    mFrameworkBrokers[framework] = frameworkBroker;

                                    mPlatformBroker.TranslatorManager.AddConfiguredTranslators(frameworkBroker.ConfiguredTranslators);
                                    FrameworkBrokerCreated?.Invoke(frameworkBroker);
                                }
                                else
                                {
                                    ScoutInterop.Trace(TraceSource.Windows, TraceLevel.Error,
                                           $"{methodName}: Method {dotNetFrameworkBrokerAttribute.TypeName}.{dotNetFrameworkBrokerAttribute.MethodName} returned null");
                                }
                            }
                            else
                            {
                                ScoutInterop.Trace(TraceSource.Windows, TraceLevel.Error,
                                       $"{methodName}: Method {dotNetFrameworkBrokerAttribute.TypeName}.{dotNetFrameworkBrokerAttribute.MethodName} not found in assembly {fullAssemblyPathName}");
                            }
                        }
                        else
                        {
                            ScoutInterop.Trace(TraceSource.Windows, TraceLevel.Error,
                                   $"{methodName}: Type {dotNetFrameworkBrokerAttribute.TypeName} not found in assembly {fullAssemblyPathName}");
                        }
                    }
                    else
                    {
                        ScoutInterop.Trace(TraceSource.Windows, TraceLevel.Error,
                               $"{methodName}: {nameof(DotNetFrameworkBrokerAttribute)} not found in assembly {fullAssemblyPathName}");
                    }
                }
                else
                {
                    ScoutInterop.Trace(TraceSource.Windows, TraceLevel.Error,
                           methodName + ": Assembly " + fullAssemblyPathName + " not found");
                }
            }
        }

        private string GetFileLocation(String assemblyNameOnly)
        {
            return RpcInterop.GetFileLocationTFM(assemblyNameOnly, "net10.0-windows");
        }

        private List<DotNetUiFramework> GetConfiguredFrameworks()
        {
            var frameworks = new List<DotNetUiFramework>();

            // Frameworks come from the XrayDotNetFrameworks advanced setting as a comma-separated
            // list. Entries are matched exactly and case-sensitively with no trimming, and unknown
            // entries are dropped. For example, "Wpf,WinForms" yields Wpf then WinForms, while
            // "Wpf, WinForms" yields only Wpf because the second entry is " WinForms". Missing
            // configuration gives an empty list, which makes Initialize watch assembly loads
            // instead.
            if (global::Translators.DotNet.Common.AdvancedConfigurationHelper.GetAdvancedConfigJson(mPlatformBroker.VirtualBroker.ReponseWindowHandle, out var advConfig))
            {
                if (global::Translators.DotNet.Common.AdvancedConfigurationHelper.ParseStringConfiguration(advConfig, "XrayDotNetFrameworks", out var frameworkListString))
                {
                    var frameworkList = frameworkListString.Split(',');
                    foreach( var fw in  frameworkList)
                    {
                        if (fw == "Wpf")
                            frameworks.Add(DotNetUiFramework.Wpf);
                        else if (fw == "WinForms")
                            frameworks.Add(DotNetUiFramework.WinForms);
                    }
                }
            }

            return frameworks;
        }
        #endregion

        #region Private Constants
        private const String WINFORMS_BROKER_NAME = "Torrovio.Brokers.Framework.DotNetWinforms.v100.dll";
        private const String  WPF_BROKER_NAME = "Torrovio.Brokers.Framework.DotNetWpf.v100.dll";
        private const String ClassName = "FrameworkBrokers";
        #endregion
        public delegate void FrameworkBrokerCreatedDelegate(IFrameworkBroker frameworkBroker);
    }
}
