/*
 * Keeps per-AppDomain static state for loading the interop assemblies named in a ';'-separated
 * list, and offers reflection-based tracing, manifest file lookup and assembly loading to the
 * shim. Initialize must run first: it records the product path from the list's first entry, loads
 * the rest, and initializes the ScoutInterop and RpcInterop types whose methods Trace and
 * GetFileLocation later call. Until those assemblies are loaded, Trace writes only to
 * System.Diagnostics.Trace and GetFileLocation returns null, so callers fall back to paths under
 * ProductPath. MethodInfo objects are cached in static fields once found.
 */
namespace RaltaRix.Translators
{
    #region using directives

    using System;
    using System.IO;
    using System.Reflection;
    using System.Security;
    using System.Security.Policy;
    using System.Security.Permissions;
    using System.Diagnostics;

    #endregion

    /// <summary>
    /// <para>Starting multi-product method of loading assemblies.  Initializes access to Scout & RPC Interop objects for logging.</para>
    /// <para>This Interop Base Path String is passed in from the calling shim.  The entries must be separated by a ';' character.
    /// The first entry is the product path, immediately followed by the initialization assemblies needed by the shims and brokers.</para>
    /// </summary>
    internal static class Interop
    {
        private const string ClassName = "Interop";

        #region static members

        /// <summary>
        /// Set by the first Initialize call before any loading starts, so every later call in the
        /// AppDomain takes the early return however the first call ended.
        /// </summary>
        private static bool sInitialized;

        /// <summary>
        /// Each stays null until Initialize loads the matching file name, and the reflection
        /// lookups below return null until then.
        /// </summary>
        private static Assembly sScoutInteropAssembly;
        private static Assembly sIpcInteropAssembly;

        // cache so that if files are moved in a the manifest after client launch, there would be no problem with calling
        // ScoutInterop or RpcInterop.  And we do not need to re-initialize those.
        private static MethodInfo sScoutInitMethod;
        private static MethodInfo sTraceMethod;
        private static MethodInfo sRpcInteropInitMethod;
        /// <summary>
        /// Resolved lazily by GetFileLocation and kept once found; while the IPC interop assembly
        /// is not loaded, the lookup is tried again on each call.
        /// </summary>
        private static MethodInfo sGetFileLocationTFMMethod;
        private static string sDotNetBrokerAssemblyName;
        /// <summary>
        /// Built lazily; the last entry is the broker assembly path and the earlier entries are its
        /// references.
        /// </summary>
        private static string[] sDotNetBrokerFullyQualifiedNameAndReferences;
        private static string sProductPath;
        /// <summary>
        /// Resolver instance created by SubscribeToAssemblyResolution; once it is stored, later
        /// calls to that method return true at once.
        /// </summary>
        private static object sAssemblyResolution;

        /// <summary>
        /// Set by ScoutInit; Trace reads their Error, Info and External fields to build the
        /// arguments for ScoutInterop.Trace.
        /// </summary>
        private static Type sTraceLevelEnumType;
        private static Type sTraceSourceEnumType;

        #endregion

        #region Properties

        public static string ProductPath
        {
            get { return sProductPath; }
        }

        public static string[] DotNetBrokerFileNameAndReferences
        {
            get
            {
                // On first use the manifest entry for the broker name may be a ';' list ending
                // with the broker, e.g. "Refs.dll;Broker.dll" gives two entries, while a missing
                // entry gives the single path ProductPath plus the name.
                if (sDotNetBrokerFullyQualifiedNameAndReferences == null)
                {
                    string dotNetBrokerAssemblyNameFullLocation = GetFileLocation(sDotNetBrokerAssemblyName);
                    if (string.IsNullOrEmpty(dotNetBrokerAssemblyNameFullLocation))
                        sDotNetBrokerFullyQualifiedNameAndReferences = new[] { Path.Combine(ProductPath, sDotNetBrokerAssemblyName) };
                    else
                    {
                        sDotNetBrokerFullyQualifiedNameAndReferences = dotNetBrokerAssemblyNameFullLocation.Split(';');
                    }
                }

                // OK
                return sDotNetBrokerFullyQualifiedNameAndReferences;
            }
        }

        #endregion

        #region Initialize & Tracing

        /// <summary>
        /// For a list such as "base;A.dll;B.dll", "base" becomes ProductPath and each later entry
        /// is loaded. Returns true only if every load and init succeeded and both interop files
        /// were seen.
        /// </summary>
        public static bool Initialize(string basePathAndAssemblies, string dotNetBrokerAssemblyName)
        {
            const string methodName = ClassName + ".Initialize";

            // only once per appdomain
            if (sInitialized)
            {
                Trace(TraceLevel.Info, methodName, "Already initialized");
                return true;
            }
            sInitialized = true;

            string[] divided = basePathAndAssemblies.Split(';');
            sProductPath = divided[0];
            sDotNetBrokerAssemblyName = dotNetBrokerAssemblyName;

            bool success = true;
            int assembliesLoaded = 0;

            // Loading goes on after a failure, so every listed assembly is tried and traced;
            // success only records that something went wrong.
            for (int i = 1; i < divided.Length; i++)
            {
                Assembly loadedAssembly;
                bool ok = CheckLoad(divided[i], out loadedAssembly);
           
                if (ok)
                {
                    // Only these two file names count toward assembliesLoaded; other entries are
                    // loaded but change the result only if their load fails.
                    if (Path.GetFileName(divided[i]).Equals("Torrovio.IPC.Interop.dll", StringComparison.InvariantCultureIgnoreCase))
                    {
                        sIpcInteropAssembly = loadedAssembly;
                        assembliesLoaded++;
                        // Each interop type is initialized as soon as its file loads, in list
                        // order.
                        success &= RpcInteropInit();
                    }
                    else if (Path.GetFileName(divided[i]).Equals("Torrovio.Scout.Interop.dll", StringComparison.InvariantCultureIgnoreCase))
                    {
                        sScoutInteropAssembly = loadedAssembly;
                        assembliesLoaded++;
                        success &= ScoutInit();
                    }
                }
                // fail on initialization issue
                else 
                    success = false;
            }

            // Exactly two counted loads are required, so a list missing either interop file fails,
            // and a list naming one interop file twice counts it twice.
            if (success && assembliesLoaded != 2)
            {
                success = false;
                Trace(TraceLevel.Error, methodName, "One of Torrovio.IPC.Interop.dll or Torrovio.Scout.Interop.dll was not specified in the list of assemblies to pre-load");
            }

            if (success)
                Trace(TraceLevel.Info, methodName, "Completed with no errors");
            else
                Trace(TraceLevel.Error, methodName, "Completed with errors.  See previous tracing for details");

            return success;
        }

        public static void Trace(TraceLevel traceLevel, string method, string message)
        {
            // Every message goes to System.Diagnostics.Trace first, with an "[ERROR] " prefix for
            // errors, so output exists even before the Scout interop assembly loads.
            string tabError = traceLevel == TraceLevel.Error ? "[ERROR] " : "";
            System.Diagnostics.Trace.WriteLine(tabError + method + ": " + message);

            // Looked up on each call until the Scout interop assembly is available, then cached;
            // after that, each message is also sent as an External-source trace with an empty
            // argument array.
            if (sTraceMethod == null)
                sTraceMethod = GetMethod(sScoutInteropAssembly, "Torrovio.Interop.ScoutInterop", "Trace");
            if (sTraceMethod != null)
            {
                object level = traceLevel == TraceLevel.Error ? sTraceLevelEnumType.GetField("Error").GetValue(null) : sTraceLevelEnumType.GetField("Info").GetValue(null);
                string traceMessage = method + ": " + message;
                sTraceMethod.Invoke(null, new object[] { sTraceSourceEnumType.GetField("External").GetValue(null), level, traceMessage, new object[0] });
            }
        }

        public static string GetFileLocation(string imageName)
        {
            if (sGetFileLocationTFMMethod == null)
                sGetFileLocationTFMMethod = GetMethod(sIpcInteropAssembly, "Torrovio.Interop.RpcInterop", "GetFileLocationTFM");
            // Before the IPC interop assembly is loaded, or if the call returns a non-string, the
            // result is null and callers fall back to ProductPath.
            if (sGetFileLocationTFMMethod != null)
                return sGetFileLocationTFMMethod.Invoke(
                    null,
                    new object[] { 
                        imageName, 
                        global::Translators.DotNet.Common.Constants.TFM_NETFRAMEWORK 
                    }) as string;
            // No manisfest location, or unable to get product location and not initialized yet
            return null;
        }

        #endregion

        #region public methods

        /// <summary>
        /// Loads the v40 resolver from its manifest location, or from ProductPath when none is
        /// found, creates its AssemblyResolver and passes the handler to that object's
        /// SubscribeToAssemblyResolution. Failures are traced and reported as false rather than
        /// thrown.
        /// </summary>
        public static bool SubscribeToAssemblyResolution(ResolveEventHandler resolveEventHandler)
        {
            const string methodName = ClassName + ".SubscribeToAssemblyResolution";
            bool ret = false;

            if(resolveEventHandler == null)
            {
                Trace(TraceLevel.Error, methodName, "resolveEventHandler is null");
                return false;
            }

            if (sAssemblyResolution != null)
            {
                Trace(TraceLevel.Info, methodName, "Already subscribed");
                return true;
            }

            try
            {
                string assemblyResolutionFileLocation = GetFileLocation("Torrovio.Translators.DotNet.AssemblyResolver.v40.dll");
                // provide a fallback position if the manifest location could not be found
                if (string.IsNullOrEmpty(assemblyResolutionFileLocation))
                {
                    assemblyResolutionFileLocation = Path.Combine(ProductPath, "Torrovio.Translators.DotNet.AssemblyResolver.v40.dll");
                }
                Trace(TraceLevel.Info, methodName, "Found assembly resolver at " + assemblyResolutionFileLocation);
                Assembly loadAssemblyResolver = Assembly.LoadFrom(assemblyResolutionFileLocation);
                if (loadAssemblyResolver != null)
                {
                    if (loadAssemblyResolver.GetType("Torrovio.Translators.DotNet.AssemblyResolver.v40.AssemblyResolver") != null)
                    {
                        sAssemblyResolution = loadAssemblyResolver.CreateInstance("Torrovio.Translators.DotNet.AssemblyResolver.v40.AssemblyResolver");
                        MethodInfo subscribe = sAssemblyResolution.GetType().GetMethod("SubscribeToAssemblyResolution");
                        if (subscribe != null)
                        {
                            subscribe.Invoke(sAssemblyResolution, new object[] { resolveEventHandler });
                            ret = true;
                        }
                        else
                        {
                            Trace(TraceLevel.Error, methodName, "Method SubscribeToAssemblyResolution could not be found");
                        }
                    }
                    else
                    {
                        Trace(TraceLevel.Error, methodName, "Type Torrovio.Translators.DotNet.AssemblyResolver.v40.AssemblyResolver could not be found");
                    }
                }
                else
                {
                    Trace(TraceLevel.Error, methodName, "Assembly could not be loaded from " + assemblyResolutionFileLocation);
                }
            }
            catch(Exception ex)
            {
                Trace(TraceLevel.Error, methodName, string.Format("{0} ({1}) while attempting to subscribe to assembly resolution using the v40 Torrovio resolver", ex.GetType(), ex.Message));
            }

            return ret;
        }

        /// <summary>
        /// Splits a ';' list and hands it to the array overload; an empty or null string is traced
        /// and returns null.
        /// </summary>
        public static Assembly LoadReferencesAndAssembly(string referencesAndAssemblyUnsplit)
        {
            const string methodName = ClassName + ".LoadReferencesAndAssembly";

            if(string.IsNullOrEmpty(referencesAndAssemblyUnsplit))
            {
                Trace(TraceLevel.Error, methodName, "null or empty parameter "+referencesAndAssemblyUnsplit);
                return null;
            }

            string[] referencesAndAssembly = referencesAndAssemblyUnsplit.Split(';');
            return LoadReferencesAndAssembly(referencesAndAssembly);
        }

        /// <summary>
        /// Loads entries in order and returns only the last, treating earlier ones as references:
        /// for ["A.dll", "B.dll"] it loads A.dll, then returns B.dll. An empty array returns null,
        /// and load exceptions are not caught here.
        /// </summary>
        public static Assembly LoadReferencesAndAssembly(string[] referencesAndAssembly)
        {
            const string methodName = ClassName + ".LoadReferencesAndAssembly";
            if(referencesAndAssembly == null)
            {
                Trace(TraceLevel.Error, methodName, string.Format("null parameter {0}", referencesAndAssembly));
                return null;
            }

            Assembly ret = null;
			
            for (int i = 0; i < referencesAndAssembly.Length; i++)
            {
                string assemblyName = referencesAndAssembly[i];
                if (i + 1 == referencesAndAssembly.Length)
                {
                    Trace(TraceLevel.Info, methodName, "Loading assembly " + assemblyName);
                    ret = Assembly.LoadFrom(assemblyName);
                }
                else
                {
                    Trace(TraceLevel.Info, methodName, "Loading referenced assembly " + assemblyName);
                    Assembly.LoadFrom(assemblyName);
                }
            }

            return ret;
        }

        #endregion

        #region private methods

        /// <summary>
        /// Turns any load exception into a traced error and a false result, with loadedAssembly
        /// left null.
        /// </summary>
        private static bool CheckLoad(string assemblyName, out Assembly loadedAssembly)
        {
            const string methodName = ClassName + ".CheckLoad";

            loadedAssembly = null;
            try
            {
				loadedAssembly = Assembly.LoadFrom(assemblyName);
                if (loadedAssembly == null)
                    Trace(TraceLevel.Error, methodName, "Assembly " + assemblyName + " did not load");
                else
                    Trace(TraceLevel.Info, methodName, "Assembly " + assemblyName + " loaded");
            }
			catch (Exception ex)
            {
                Trace(TraceLevel.Error, methodName, string.Format("{0} while loading {1}: {2}", ex.GetType(), assemblyName, ex.Message));
            }

            return loadedAssembly != null;
        }

        private static bool ScoutInit()
        {
            bool ret = false;
            if (sScoutInitMethod == null)
                sScoutInitMethod = GetMethod(sScoutInteropAssembly, "Torrovio.Interop.ScoutInterop", "Initialize");
            if (sScoutInitMethod != null)
            {
                // The one-element array passes a single null argument; the enum types that Trace
                // relies on are read only after this call returns.
                sScoutInitMethod.Invoke(null, new object[1]);
                sTraceLevelEnumType = GetEnum(sScoutInteropAssembly, "Torrovio.Interop.TraceLevel");
                sTraceSourceEnumType = GetEnum(sScoutInteropAssembly, "Torrovio.Interop.TraceSource");
                ret = true;
            }
            return ret;
        }

        private static bool RpcInteropInit()
        {
            bool ret = false;
            // Returns false only when the static Initialize method cannot be found; an exception
            // from the call itself propagates out of Interop.Initialize.
            if (sRpcInteropInitMethod == null)
                sRpcInteropInitMethod = GetMethod(sIpcInteropAssembly, "Torrovio.Interop.RpcInterop", "Initialize");
            if (sRpcInteropInitMethod != null)
            {
                sRpcInteropInitMethod.Invoke(null, new object[] { "dummy_path" });
                ret = true;
            }
            return ret;
        }

        /// <summary>
        /// Finds only public static methods and returns null while the assembly is not loaded or
        /// the type is missing, which lets Trace and GetFileLocation try again later.
        /// </summary>
        private static MethodInfo GetMethod(Assembly assembly, string typeName, string methodName)
        {
            if (assembly != null)
            {
                Type t = assembly.GetType(typeName, false);
                if (t != null)
                {
                    return t.GetMethod(methodName, BindingFlags.Static | BindingFlags.Public);
                }
            }
            return null;
        }

        private static Type GetEnum(Assembly assembly, string enumTypeName)
        {
            if (assembly != null)
            {
                // GetType with just a name returns null rather than throwing when the enum is
                // missing.
                return assembly.GetType(enumTypeName);
            }

            return null;
        }
        #endregion
    }
}
