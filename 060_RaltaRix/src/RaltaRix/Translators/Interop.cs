/*
 * Loads the two interop assemblies shared with the native side and reaches them only through
 * reflection, caching the types and methods it finds in static fields. Initialize must run first.
 * It records the product path, loads each listed assembly, and lets ScoutInit and RpcInteropInit
 * call the native-side initializers. After that, Trace forwards messages to the Scout trace and
 * GetFileLocation asks the IPC interop where a file lives. DotNetBrokerFileNameAndReferences and
 * the two LoadReferencesAndAssembly overloads turn such ';' lists into loaded assemblies, always
 * loading the references before the final assembly. All of this state is process-wide static and
 * is set once.
 */
using Translators.DotNet.Common;

namespace RaltaRix.Translators
{
    using System;
    using System.IO;
    using System.Reflection;

    /// <summary>
    /// Static class used to make calls to the interop assemblies that are shared with the C++ code.
    /// </summary>
    internal static class Interop
    {
        private const string ClassName = "Interop";
        /// <summary>
        /// Set at the very start of the first Initialize call, before any loading, so every later
        /// call returns true at once whatever the first call's outcome was.
        /// </summary>
        private static bool sInitialized = false;
        /// <summary>
        /// Null until Initialize loads the Scout interop, and cleared again when its initializer
        /// throws; while it is null, Trace writes only to System.Diagnostics.Trace.
        /// </summary>
        private static Assembly sScoutInteropAssembly;
        /// <summary>
        /// Null until Initialize loads the IPC interop; while it is null, GetFileLocation returns
        /// null and every lookup falls back to the product path.
        /// </summary>
        private static Assembly sIpcInteropAssembly;
        /// <summary>
        /// Read from the Scout assembly only after its initializer succeeds; Trace reads named
        /// fields from these types to build its enum arguments.
        /// </summary>
        private static Type sTraceLevelEnumType;
        private static Type sTraceSourceEnumType;
        /// <summary>
        /// The MethodInfo fields are cached on the first successful lookup; a null result is looked
        /// up again on the next call, so a late-loaded assembly is still picked up.
        /// </summary>
        private static MethodInfo sScoutInitMethod;
        private static MethodInfo sTraceMethod;
        private static MethodInfo sRpcInteropInitMethod;
        private static MethodInfo sGetFileLocationTFMMethod;
        /// <summary>
        /// The broker file name given to Initialize, used both as the key for the IPC lookup and as
        /// the default file name under the product path.
        /// </summary>
        private static string sDotNetBrokerAssemblyName;
        /// <summary>
        /// Filled on the first read of DotNetBrokerFileNameAndReferences and returned unchanged
        /// after that.
        /// </summary>
        private static string[] sDotNetBrokerFullyQualifiedNameAndReferences;
        /// <summary>
        /// The first ';' item of the Initialize argument; it is never loaded as an assembly.
        /// </summary>
        private static string sProductPath;
        /// <summary>
        /// The AssemblyResolver instance; non-null means a previous SubscribeToAssemblyResolution
        /// call got as far as creating it.
        /// </summary>
        private static object sAssemblyResolution;

        /// <summary>
        /// Gets the path to the base application
        /// </summary>
        /// <value>
        /// The product path.
        /// </value>
        public static string ProductPath
        {
            get { return sProductPath; }
        }

        /// <summary>
        /// Gets an array of partial or fully qualified file names of the .NET broker including referenced assembly and
        /// helper assemblies that the broker needs in addition to its own assembly for this framework version.  This is
        /// useful in terms of achieving consistency in the location of files using the installer as the source of truth.
        /// </summary>
        public static string[] DotNetBrokerFileNameAndReferences
        {
            get
            {
                // Computed once. It must be read after Initialize, which sets both the broker name
                // and ProductPath used below.
                if (sDotNetBrokerFullyQualifiedNameAndReferences == null)
                {
                    // ask the c++ interop for the location
                    string referenceList = GetFileLocation(sDotNetBrokerAssemblyName);
                    // A listed value such as "{app}\ref.dll;{app}\broker.dll" becomes two entries
                    // with the broker last, as LoadReferencesAndAssembly expects. A null or empty
                    // value becomes the single entry {ProductPath}\{broker name}.
                    if (string.IsNullOrEmpty(referenceList))
                    {
                        // it's not listed, so return the default location only
                        sDotNetBrokerFullyQualifiedNameAndReferences = new string[] { Path.Combine(ProductPath, sDotNetBrokerAssemblyName) };
                    }
                    else
                    {
                        // this file was listed in a referenceList, so that is the list that will be used
                        sDotNetBrokerFullyQualifiedNameAndReferences = referenceList.Split(new char[] { ';' });
                    }
                }

                return sDotNetBrokerFullyQualifiedNameAndReferences;
            }
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        /// <param name="basePathAndAssemblies">The fully qualified assemblies to pre-load in the form
        /// <c>{app-path}\;{app-path}\IPC.Interop.dll;{app-path}\Scout.Interop.dll</c>.
        /// NOTE: The trailing backslash is needed on the IPC assembly so RpcInterop can obtain the IPC.Interop.dll path from
        /// this parameter.
        /// </param>
        /// <param name="dotNetBrokerAssemblyName">Name of the dot net broker assembly to pull location of from the C++ IPC interop.</param>
        /// <returns>
        ///   <c>true</c> if the method succeeded without encountering exceptions; otherwise, <c>false</c>.
        /// </returns>
        public static bool Initialize(string basePathAndAssemblies, string dotNetBrokerAssemblyName)
        {
            string method = "Interop.Initialize";

            // this method can only be run once
            if (sInitialized)
            {
                // A repeat call reports success without reloading or reinitializing anything.
                Trace(TraceLevel.Info, method, "Already initialized");
                return true;
            }

            sInitialized = true;
            // Entry 0 is the product path. For
            // "{app}\;{app}\Torrovio.IPC.Interop.dll;{app}\Torrovio.Scout.Interop.dll" the loop
            // below visits indexes 1 and 2, and ProductPath becomes "{app}\". An empty string
            // yields only entry 0, so nothing is loaded and the count check fails.
            string[] split = basePathAndAssemblies.Split(new char[] { ';' });
            sProductPath = split[0];
            sDotNetBrokerAssemblyName = dotNetBrokerAssemblyName;
            bool success = true;
            int numberOfAssembliesLoaded = 0;

            // Any exception during loading assemblies will result in a failed Initialize
            for (int i = 1; i < split.Length; i++)
            {
                Assembly assembly;
                // Every listed entry is loaded, including extras such as a resolver assembly. Only
                // the two interop files are counted and initialized, but a load failure of any
                // entry fails the whole call.
                bool loaded = CheckLoad(split[i], out assembly);

                if (loaded)
                {
                    // Matched by file name alone, ignoring case and directory.
                    if (Path.GetFileName(split[i]).Equals("Torrovio.IPC.Interop.dll", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // get the references to the types used in Rpc Interop
                        sIpcInteropAssembly = assembly;
                        numberOfAssembliesLoaded++;
                        // The &= keeps an earlier failure while still running this initializer.
                        success &= RpcInteropInit();
                    }
                    else if (Path.GetFileName(split[i]).Equals("Torrovio.Scout.Interop.dll", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // get the references to the types used in Scout Interop
                        sScoutInteropAssembly = assembly;
                        numberOfAssembliesLoaded++;
                        // ScoutInit also fetches the trace enum types, so Trace reaches the Scout
                        // side only from this point on.
                        success &= ScoutInit();
                    }
                }
                else
                {
                    // one of the assemblies didn't load, which will affect the success of the overall Initialize call
                    success = false;
                }
            }

            // Both interop files must have matched. With only one of them listed, every load can
            // succeed while one interop stays unset, so the call still fails.
            if ((success) && (numberOfAssembliesLoaded != 2))
            {
                // still no success, as both expected dll's were not specified and ScoutInterop and IPCInterop wont get set and this is 
                // not an error during assembly load
                success = false;
                Trace(TraceLevel.Error, method, "One of Torrovio.IPC.Interop.dll or Torrovio.Scout.Interop.dll was not specified in the list of assemblies to pre-load");
            }

            if (success)
            {
                Trace(TraceLevel.Info, method, "Completed with no errors");
            }
            else
            {
                Trace(TraceLevel.Error, method, "Completed with errors.  See previous tracing for details");
            }

            return success;
        }

        /// <summary>
        /// Traces the specified level, method, and message through the debugging window and the
        /// host trace window.
        /// </summary>
        /// <param name="traceLevel">The level of the trace.</param>
        /// <param name="method">Name of the method doing the tracing.</param>
        /// <param name="message">The message.</param>
        public static void Trace(TraceLevel traceLevel, string method, string message)
        {
            // Only Error gets the prefix; Info writes the bare "method: message".
            string prefix = (traceLevel == TraceLevel.Error ? "[ERROR] " : "");

            // Always written to the debugging output, whether or not the Scout trace is available.
            System.Diagnostics.Trace.WriteLine(prefix + method + ": " + message);

            // Looked up lazily. While the Scout assembly is null, GetMethod yields null and the
            // next call tries again.
            if (sTraceMethod == null)
            {
                sTraceMethod = GetMethod(sScoutInteropAssembly, "Torrovio.Interop.ScoutInterop", "Trace");
            }

            // Enum arguments are read by field name from the Scout enum types. Error maps to Error
            // and every other level maps to Info. The source is always External, and an empty
            // object array fills the last parameter.
            if (sTraceMethod != null)
            {
                // make the appropriate enum arguments for the scout trace
                object level = (traceLevel == TraceLevel.Error ? sTraceLevelEnumType.GetField("Error").GetValue(null) : sTraceLevelEnumType.GetField("Info").GetValue(null));

                string fullMessage = method + ": " + message;
                sTraceMethod.Invoke(
                    null,
                    new object[]
                        {
                            sTraceSourceEnumType.GetField("External").GetValue(null),
                            level,
                            fullMessage,
                            new object[] { }
                        });
            }
        }

        /// <summary>
        /// Gets the file location by calling <c>Torrovio.Interop.RpcInterop.GetFileLocationTFM</c>.
        /// </summary>
        /// <param name="imageName">Name of the image.</param>
        /// <returns>A fully qualified file name or partial (like relative) file name in the identified image.</returns>
        public static string GetFileLocation(string imageName)
        {
            // Cached after the first successful lookup, as with the other reflected methods.
            if (sGetFileLocationTFMMethod == null)
            {
                sGetFileLocationTFMMethod = GetMethod(sIpcInteropAssembly, "Torrovio.Interop.RpcInterop", "GetFileLocationTFM");
            }

            // Returns null when the IPC interop is not loaded, lacks the method, or returns a
            // non-string. Callers treat null or empty as "not listed".
            if (sGetFileLocationTFMMethod != null)
            {
                // Every lookup passes the framework TFM constant, so the native side answers for
                // this framework's file set.
                return sGetFileLocationTFMMethod.Invoke(
                    null,
                    new object[] { imageName, Constants.TFM_NETFRAMEWORK }) as string;
            }

            return null;
        }

        /// <summary>
        /// Drives the call to <c>AssemblyResolver.SubscribeToAssemblyResolution</c>.
        /// </summary>
        /// <param name="resolveEventHandler">The resolve event handler.</param>
        /// <returns>A Boolean value whether the method succeeded.</returns>
        public static bool SubscribeToAssemblyResolution(ResolveEventHandler resolveEventHandler)
        {
            string method = "Interop.SubscribeToAssemblyResolution";
            bool success = false;

            // A null handler is rejected before anything is loaded.
            if (resolveEventHandler == null)
            {
                Trace(TraceLevel.Error, method, "resolveEventHandler is null");
                return false;
            }

            // Once a resolver instance exists, later calls return true without subscribing again.
            if (sAssemblyResolution != null)
            {
                Trace(TraceLevel.Info, method, "Already subscribed");
                return true;
            }

            try
            {
                // ask the c++ interop for the location
                string fullyQualifiedAssemblyResolverFileName = GetFileLocation("Torrovio.Translators.DotNet.AssemblyResolver.v40.dll");
                // Not listed by the IPC interop, so the resolver is expected directly in the
                // product path.
                if (string.IsNullOrEmpty(fullyQualifiedAssemblyResolverFileName))
                {
                    fullyQualifiedAssemblyResolverFileName = Path.Combine(ProductPath, "Torrovio.Translators.DotNet.AssemblyResolver.v40.dll");
                }

                Trace(TraceLevel.Info, method, "Found assembly resolver at " + fullyQualifiedAssemblyResolverFileName);
                // A LoadFrom failure throws into the catch below, which traces it and returns
                // false.
                Assembly assembly = Assembly.LoadFrom(fullyQualifiedAssemblyResolverFileName);
                if (assembly != null)
                {
                    if (assembly.GetType("Torrovio.Translators.DotNet.AssemblyResolver.v40.AssemblyResolver") != null)
                    {
                        // The instance is stored before the method lookup, so even when that
                        // lookup fails the next call takes the already-subscribed branch.
                        sAssemblyResolution = assembly.CreateInstance("Torrovio.Translators.DotNet.AssemblyResolver.v40.AssemblyResolver");
                        MethodInfo method2 = sAssemblyResolution.GetType().GetMethod("SubscribeToAssemblyResolution");
                        if (method2 != null)
                        {
                            // Invoked reflectively with the handler as its only argument; success
                            // is reported only after it returns.
                            method2.Invoke(
                                sAssemblyResolution,
                                new object[] { resolveEventHandler });
                            success = true;
                        }
                        else
                        {
                            Trace(
                                TraceLevel.Error,
                                method,
                                "Method SubscribeToAssemblyResolution could not be found");
                        }
                    }
                    else
                    {
                        Trace(
                            TraceLevel.Error,
                            method,
                            "Type Torrovio.Translators.DotNet.AssemblyResolver.v40.AssemblyResolver could not be found");
                    }
                }
                else
                {
                    Trace(
                        TraceLevel.Error,
                        method,
                        "Assembly could not be loaded from " + fullyQualifiedAssemblyResolverFileName);
                }
            }
            catch (Exception ex)
            {
                Trace(
                    TraceLevel.Error,
                    method,
                    string.Format("{0} ({1}) while attempting to subscribe to assembly resolution using the v40 Torrovio resolver", ex.GetType(), ex.Message));
            }

            return success;
        }

        /// <summary>
        /// Loads the assembly and all reference assemblies given the list of assemblies in <paramref name="referencesAndAssemblyUnsplit"/>.  The
        /// assembly being served up must be the last assembly in the list.  Essentially this is a split on ';' and a call to
        /// <see cref="LoadReferencesAndAssembly(string[])"/>.
        /// </summary>
        /// <param name="referencesAndAssemblyUnsplit">The fully qualified references and assembly (in that order) to load
        /// in the form {product_path}\referencelist1.dll;{product_path}\reference2.dll;{product_path}\assembly.dll</param>
        /// <returns>The reference to the assembly, or null if the parameter is null or empty.</returns>
        public static Assembly LoadReferencesAndAssembly(string referencesAndAssemblyUnsplit)
        {
            string method = "Interop.LoadReferencesAndAssembly";
            // Null or empty input is traced and yields null without touching the loader.
            if (string.IsNullOrEmpty(referencesAndAssemblyUnsplit))
            {
                Trace(TraceLevel.Error, method, "null or empty parameter " + referencesAndAssemblyUnsplit);
                return null;
            }

            // For "{p}\r1.dll;{p}\a.dll" the array overload loads r1.dll and then loads and
            // returns a.dll.
            string[] split = referencesAndAssemblyUnsplit.Split(new char[] { ';' });
            return LoadReferencesAndAssembly(split);
        }

        /// <summary>
        /// Loads the assembly and all reference assemblies given the list of assemblies in <paramref name="referencesAndAssembly"/>.  The
        /// assembly being served up must be the last assembly in the list.
        /// </summary>
        /// <param name="referencesAndAssembly">The fully qualified references and assembly (in that order) to load in the form
        /// {product_path}\referencelist1.dll;{product_path}\reference2.dll;{product_path}\assembly.dll</param>
        /// <returns>The reference to the assembly, or null if the parameter is null.</returns>
        public static Assembly LoadReferencesAndAssembly(string[] referencesAndAssembly)
        {
            string method = "Interop.LoadReferencesAndAssembly";
            // A null array is traced and yields null.
            if (referencesAndAssembly == null)
            {
                Trace(TraceLevel.Error, method, string.Format("null parameter {0}", referencesAndAssembly));
                return null;
            }

            Assembly assembly = null;
            // References load in list order before the last entry, which is the only assembly
            // returned. An empty array returns null. A LoadFrom failure is not caught here and
            // throws to the caller.
            for (int i = 0; i < referencesAndAssembly.Length; i++)
            {
                string fullyQualifiedReferenceFileName = referencesAndAssembly[i];
                if (i + 1 == referencesAndAssembly.Length)
                {
                    Trace(TraceLevel.Info, method, "Loading assembly " + fullyQualifiedReferenceFileName);
                    assembly = Assembly.LoadFrom(fullyQualifiedReferenceFileName);
                }
                else
                {
                    Trace(TraceLevel.Info, method, "Loading referenced assembly " + fullyQualifiedReferenceFileName);
                    // The result is discarded; the call is made only so the reference is already
                    // loaded.
                    Assembly.LoadFrom(fullyQualifiedReferenceFileName);
                }
            }

            return assembly;
        }

        /// <summary>
        /// Checks whether the specified assembly name can be loaded using the <c>Assembly.LoadFrom</c> method.
        /// </summary>
        /// <param name="assemblyName">Name of the assembly.</param>
        /// <param name="loadedAssembly">The loaded assembly.</param>
        /// <returns>true if load succeeded</returns>
        private static bool CheckLoad(string assemblyName, out Assembly loadedAssembly)
        {
            string method = "Interop.CheckLoad";
            // Preset so that the out value is null on every failure path.
            loadedAssembly = null;

            try
            {
                loadedAssembly = Assembly.LoadFrom(assemblyName);
                if (loadedAssembly == null)
                {
                    Trace(
                        TraceLevel.Error,
                        method,
                        "Assembly " + assemblyName + " did not load");
                }
                else
                {
                    Trace(
                        TraceLevel.Info,
                        method,
                        "Assembly " + assemblyName + " loaded");
                }
            }
            catch (Exception ex)
            {
                // Exceptions are traced, not rethrown, so a missing or bad file becomes a false
                // return.
                Trace(
                    TraceLevel.Error,
                    method,
                    string.Format("{0} while loading {1}: {2}", ex.GetType(), assemblyName, ex.Message));
            }

            return (loadedAssembly != null);
        }

        /// <summary>
        /// Makes the initialize call to the scout interop via reflection.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if the Scout initialization succeeded.
        /// </returns>
        private static bool ScoutInit()
        {
            bool success = false;

            // Looked up lazily from the Scout assembly set by Initialize.
            if (sScoutInitMethod == null)
            {
                sScoutInitMethod = GetMethod(sScoutInteropAssembly, "Torrovio.Interop.ScoutInterop", "Initialize");
            }

            if (sScoutInitMethod != null)
            {
                // after invoking the method, the sTraceSourceEnumType is set and now available for the trace method.  we
                // don't need a result from this call - it is a void method and will throw an exception on error which will
                // then result in our returning false.
                try
                {
                    // Invoked with one null argument. The void method signals failure only by
                    // throwing.
                    sScoutInitMethod.Invoke(null, new object[] { null });
                }
                catch (Exception ex)
                {
                    // scout is not usable, so tracing falls back to the debugging window only
                    sScoutInteropAssembly = null;
                    System.Diagnostics.Trace.WriteLine("[ERROR] Interop.ScoutInit: " + ex.GetType() + " (" + ex.Message + ")");
                    return false;
                }

                // Fetched only after the initializer succeeded. Once Trace finds the Scout Trace
                // method, it depends on both of these being non-null.
                sTraceLevelEnumType = GetEnum(sScoutInteropAssembly, "Torrovio.Interop.TraceLevel");
                sTraceSourceEnumType = GetEnum(sScoutInteropAssembly, "Torrovio.Interop.TraceSource");
                success = true;
            }

            return success;
        }

        /// <summary>
        /// Makes the initialize call to the IPC interop via reflection.
        /// </summary>
        /// <returns>
        /// <c>true</c> if the Rpc initialization succeeded.
        /// </returns>
        private static bool RpcInteropInit()
        {
            bool success = false;

            if (sRpcInteropInitMethod == null)
            {
                sRpcInteropInitMethod = GetMethod(sIpcInteropAssembly, "Torrovio.Interop.RpcInterop", "Initialize");
            }

            if (sRpcInteropInitMethod != null)
            {
                // After invoking the method, we don't need a result from this call - it is a void method and will
                // throw an exception on error which will then result in our returning false
                try
                {
                    // The initializer takes one string argument. It reports failure only by an
                    // exception, which is traced and turned into false.
                    sRpcInteropInitMethod.Invoke(null, new object[] { "dummy_path" });
                }
                catch (Exception ex)
                {
                    Trace(TraceLevel.Error, "Interop.RpcInteropInit", ex.GetType() + " (" + ex.Message + ")");
                    return false;
                }
                success = true;
            }

            return success;
        }

        /// <summary>
        /// Returns the public static method named, or null when the assembly is null, the type is
        /// missing (GetType is told not to throw), or no such method exists.
        /// </summary>
        private static MethodInfo GetMethod(Assembly assembly, string typeName, string methodName)
        {
            if (assembly != null)
            {
                Type type = assembly.GetType(typeName, false);
                if (type != null)
                {
                    return type.GetMethod(methodName, BindingFlags.Static | BindingFlags.Public);
                }
            }

            return null;
        }

        /// <summary>
        /// Returns null for a null assembly or a missing type.
        /// </summary>
        private static Type GetEnum(Assembly assembly, string enumTypeName)
        {
            if (assembly != null)
            {
                return assembly.GetType(enumTypeName);
            }

            return null;
        }
    }
}
