/*
 * Loads the two interop assemblies reflectively and binds their static methods, so the shim can
 * trace and can ask the broker where files live. Initialize must run first. It records the product
 * path and the broker assembly name, loads the IPC and Scout interop assemblies, and calls their
 * Initialize methods. Trace, GetFileLocation and DotNetBrokerFileNameAndReferences then use the
 * cached MethodInfo and enum types. Every member is static, so this state is shared by the whole
 * process. Each lookup is retried until it succeeds, which lets Trace and GetFileLocation be
 * called before the assemblies are loaded.
 */
using System;
using Translators.DotNet.Common;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace RaltaRix.Translators
{
    internal static class Interop
    {
        private const string ClassName = "Interop";

        // Guards against initializing more than once
        private static bool sInitialized;

        /// <summary>
        /// Set by Initialize according to the file name of each loaded path. These stay null when a
        /// name never matches, and then Trace and GetFileLocation skip their reflective calls.
        /// </summary>
        private static Assembly sScoutInteropAssembly;
        private static Assembly sIpcInteropAssembly;
        /// <summary>
        /// Enum types from the Scout assembly. ScoutInit fills them, and Trace needs them to build
        /// the arguments for the reflective call.
        /// </summary>
        private static Type sTraceLevelEnumType;
        private static Type sTraceSourceEnumType;

        // Imported methods
        private static MethodInfo sScoutInitMethod;
        private static MethodInfo sTraceMethod;
        private static MethodInfo sRpcInteropInitMethod;
        private static MethodInfo sGetFileLocationTFMMethod;

        // Torrovio assemblies
        private static string sDotNetBrokerAssemblyName;
        /// <summary>
        /// Computed once on first read and then cached, so it reflects the broker's answer at that
        /// moment.
        /// </summary>
        private static string[] sDotNetBrokerFullyQualifiedNameAndReferences;
        private static string sProductPath;

        // Torrovio's AssemblyResolver
        private static object sAssemblyResolution;

        public static string ProductPath
        {
            get { return sProductPath; }
        }

        public static string[] DotNetBrokerFileNameAndReferences
        {
            get
            {
                // Depends on ProductPath and sDotNetBrokerAssemblyName, so Initialize must have
                // run first. The broker may return "refA.dll;refB.dll;broker.dll", which splits
                // into three paths with the broker last. With no answer, the result is the single
                // path of ProductPath joined with the assembly name.
                if (sDotNetBrokerFullyQualifiedNameAndReferences == null)
                {
                    // First determine if the imageName comes in the form "imageName.dll;ref1.dll;ref2.dll"
                    string location = GetFileLocation(sDotNetBrokerAssemblyName);
                    if (String.IsNullOrEmpty(location))
                        sDotNetBrokerFullyQualifiedNameAndReferences = new string[] { Path.Combine(ProductPath, sDotNetBrokerAssemblyName) };
                    else
                        sDotNetBrokerFullyQualifiedNameAndReferences = location.Split(';');
                }

                return sDotNetBrokerFullyQualifiedNameAndReferences;
            }
        }

        /// <summary>
        /// Publish a function to allow the .NET interop assemblies to initialize.
        /// </summary>
        public static bool Initialize(string basePathAndAssemblies, string dotNetBrokerAssemblyName)
        {
            string method = ClassName + ".Initialize";

            // Set before any loading, so every later call returns true at once without reloading.
            if (sInitialized)
            {
                Trace(TraceLevel.Info, method, "Already initialized");
                return true;
            }
            sInitialized = true;

            // parts[0] will be the base application install location, followed by the two interop assembly locations
            string[] parts = basePathAndAssemblies.Split(';');

            // Store the application base installation directory
            sProductPath = parts[0];
            sDotNetBrokerAssemblyName = dotNetBrokerAssemblyName;

            Assembly loadedAssembly;
            bool result = true;
            int numInteropAssembliesLoaded = 0;
            // Every path after the base is loaded, but only the two known file names are recorded
            // and initialized. A failed load clears result, but the loop still tries the remaining
            // paths.
            for (int i = 1; i < parts.Length; ++i)
            {
                if (CheckLoad(parts[i], out loadedAssembly))
                {
                    // Until the Scout assembly is loaded, trace output from this branch reaches
                    // only System.Diagnostics.Trace.
                    if (Path.GetFileName(parts[i]).Equals("Torrovio.IPC.Interop.dll", StringComparison.InvariantCultureIgnoreCase))
                    {
                        sIpcInteropAssembly = loadedAssembly;
                        numInteropAssembliesLoaded++;
                        result &= RpcInteropInit();
                    }
                    else if (Path.GetFileName(parts[i]).Equals("Torrovio.Scout.Interop.dll", StringComparison.InvariantCultureIgnoreCase))
                    {
                        sScoutInteropAssembly = loadedAssembly;
                        numInteropAssembliesLoaded++;
                        result &= ScoutInit();
                    }
                }
                else
                {
                    // We must be able to load both interop assemblies, as we'll use them shortly
                    result = false;
                }
            }

            // make sure that both of the interop assemblies were loaded
            if (result && numInteropAssembliesLoaded != 2)
            {
                result = false;
                Trace(TraceLevel.Error, method, "One of Torrovio.IPC.Interop.dll or Torrovio.Scout.Interop.dll was not specified in the list of assemblies to pre-load");
            }

            if (result)
                Trace(TraceLevel.Info, method, "Completed with no errors");
            else
                Trace(TraceLevel.Error, method, "Completed with errors.  See previous tracing for details");
            return result;
        }

        /// <summary>
        /// Trace to System.Diagnostics.Trace and, once the Scout interop is loaded, to its tracing as well
        /// </summary>
        public static void Trace(TraceLevel traceLevel, string method, string message)
        {
            // Write to System.Diagnostics.Trace
            string prefix = traceLevel == TraceLevel.Error ? "[ERROR] " : "";
            // This write always happens, so traces are visible even before the Scout interop is
            // available.
            System.Diagnostics.Trace.WriteLine(prefix + method + ": " + message);

            // GetMethod returns null while the Scout assembly is unloaded, so the lookup is
            // repeated on each call until it succeeds.
            if (sTraceMethod == null)
                sTraceMethod = GetMethod(sScoutInteropAssembly, "Torrovio.Interop.ScoutInterop", "Trace");

            if (sTraceMethod != null)
            {
                // Maps this enum onto the Scout enum by field name: Error to "Error" and
                // everything else to "Info". The message goes out with source "External" and an
                // empty argument array.
                object traceLevelParam = traceLevel == TraceLevel.Error ? sTraceLevelEnumType.GetField("Error").GetValue(null) : sTraceLevelEnumType.GetField("Info").GetValue(null);
                string msg = method + ": " + message;
                sTraceMethod.Invoke(null, new object[4] { sTraceSourceEnumType.GetField("External").GetValue(null), traceLevelParam, msg, new object[0] });
            }
        }

        /// <summary>
        /// Retrieve file paths from the broker using RpcInterop
        /// </summary>
        public static string GetFileLocation(string imageName)
        {
            // Returns null when the IPC assembly is not loaded or lacks the method, and callers
            // treat null or empty as "not found". A non-string return value also becomes null
            // because of the as-cast.
            if (sGetFileLocationTFMMethod == null)
                sGetFileLocationTFMMethod = GetMethod(sIpcInteropAssembly, "Torrovio.Interop.RpcInterop", "GetFileLocationTFM");

            if (sGetFileLocationTFMMethod != null)
                return sGetFileLocationTFMMethod.Invoke(null, new object[2] { imageName, Constants.TFM_NETFRAMEWORK }) as string;
            else
                return null;
        }

        /// <summary>
        /// Subscribe to assembly resolution using the Torrovio resolver
        /// </summary>
        public static bool SubscribeToAssemblyResolution(ResolveEventHandler resolveEventHandler)
        {
            string method = ClassName + ".SubscribeToAssemblyResolution";

            bool result = false;

            if (resolveEventHandler == null)
            {
                Trace(TraceLevel.Error, method, "resolveEventHandler is null");
                return false;
            }

            // A non-null resolver instance means this path already ran, so the handler is not
            // passed a second time.
            if (sAssemblyResolution != null)
            {
                Trace(TraceLevel.Info, method, "Already subscribed");
                return true;
            }

            try
            {
                // Same lookup order as for the broker: ask the broker first, then fall back to the
                // product directory.
                string sourceLocation = GetFileLocation("Torrovio.Translators.DotNet.AssemblyResolver.v40.dll");
                if (String.IsNullOrEmpty(sourceLocation))
                    sourceLocation = Path.Combine(ProductPath, "Torrovio.Translators.DotNet.AssemblyResolver.v40.dll");
                Trace(TraceLevel.Info, method, "Found assembly resolver at " + sourceLocation);

                Assembly assem = Assembly.LoadFrom(sourceLocation);
                if (assem != null)
                {
                    if (assem.GetType("Torrovio.Translators.DotNet.AssemblyResolver.v40.AssemblyResolver") != null)
                    {
                        sAssemblyResolution = assem.CreateInstance("Torrovio.Translators.DotNet.AssemblyResolver.v40.AssemblyResolver");
                        // Binds by name on the created instance and invokes it with the caller's
                        // handler.
                        MethodInfo assemblyResolution = sAssemblyResolution.GetType().GetMethod("SubscribeToAssemblyResolution");
                        if (assemblyResolution != null)
                        {
                            assemblyResolution.Invoke(sAssemblyResolution, new object[1] { resolveEventHandler });
                            result = true;
                        }
                        else
                            Trace(TraceLevel.Error, method, "Method SubscribeToAssemblyResolution could not be found");
                    }
                    else
                        Trace(TraceLevel.Error, method, "Type Torrovio.Translators.DotNet.AssemblyResolver.v40.AssemblyResolver could not be found");
                }
                else
                    Trace(TraceLevel.Error, method, "Assembly could not be loaded from " + sourceLocation);
            }
            catch (Exception ex)
            {
                Trace(TraceLevel.Error, method, $"{ex.GetType()} ({ex.Message}) while attempting to subscribe to assembly resolution using the v40 Torrovio resolver");
            }

            return result;
        }

        /// <summary>
        /// Load a referenced assembly list with the last element being the actual target to load
        /// </summary>
        public static Assembly LoadReferencesAndAssembly(string referencesAndAssemblyUnsplit)
        {
            string method = ClassName + ".LoadReferencesAndAssembly";

            if (String.IsNullOrEmpty(referencesAndAssemblyUnsplit))
            {
                Trace(TraceLevel.Error, method, "null or empty parameter " + referencesAndAssemblyUnsplit);
                return null;

            }

            // split the unsplit string types with the final element being the assembly we wish to load, all other being referenced assemblies
            string[] parts = referencesAndAssemblyUnsplit.Split(';');

            return LoadReferencesAndAssembly(parts);
        }

        /// <summary>
        /// Load a referenced assembly list with the last element being the actual target to load
        /// </summary>
        public static Assembly LoadReferencesAndAssembly(string[] referencesAndAssembly)
        {
            string method = ClassName + ".LoadReferencesAndAssembly";

            // A null array returns null. An empty array skips the loop and also returns null.
            if (referencesAndAssembly == null)
            {
                Trace(TraceLevel.Error, method, $"null parameter {referencesAndAssembly}");
                return null;
            }

            // load each referenced assembly first, then the target assembly
            Assembly loadedAssembly = null;

            // Loading runs in array order, so each reference is already loaded before the target.
            // LoadFrom exceptions are not caught here and reach the caller.
            for (int i = 0; i < referencesAndAssembly.Length; ++i)
            {
                string fileName = referencesAndAssembly[i];

                // last argument is the actual assembly we wish to retrieve reference to
                if ((i + 1) == referencesAndAssembly.Length)
                {
                    Trace(TraceLevel.Info, method, "Loading assembly " + fileName);
                    loadedAssembly = Assembly.LoadFrom(fileName);
                }
                else
                {
                    Trace(TraceLevel.Info, method, "Loading referenced assembly " + fileName);
                    // Only the side effect of loading is wanted; the returned assembly is
                    // discarded.
                    _ = Assembly.LoadFrom(fileName);
                }
            }

            return loadedAssembly;
        }

        /// <summary>
        /// Wraps LoadFrom so a bad path yields false plus a trace instead of an exception. This
        /// lets Initialize continue with the remaining paths.
        /// </summary>
        private static bool CheckLoad(string assemblyName, out Assembly loadedAssembly)
        {
            string method = ClassName + ".CheckLoad";
            loadedAssembly = null;
            try
            {
                loadedAssembly = Assembly.LoadFrom(assemblyName);
                if (loadedAssembly == null)
                    Trace(TraceLevel.Error, method, "Assembly " + assemblyName + " did not load");
                else
                    Trace(TraceLevel.Info, method, "Assembly " + assemblyName + " loaded");
            }
            catch (Exception ex)
            {
                Trace(TraceLevel.Error, method, $"{ex.GetType()} while loading {assemblyName}: {ex.Message}");

            }

            return loadedAssembly != null;
        }

        private static bool ScoutInit()
        {
            bool result = false;

            if (sScoutInitMethod == null)
                sScoutInitMethod = GetMethod(sScoutInteropAssembly, "Torrovio.Interop.ScoutInterop", "Initialize");

            if (sScoutInitMethod != null)
            {
                // The single argument is null because new object[1] leaves its element unset.
                sScoutInitMethod.Invoke(null, new object[1]);

                // cache the two weirdo enums we need
                sTraceLevelEnumType = GetEnum(sScoutInteropAssembly, "Torrovio.Interop.TraceLevel");
                sTraceSourceEnumType = GetEnum(sScoutInteropAssembly, "Torrovio.Interop.TraceSource");
                result = true;
            }

            return result;
        }

        private static bool RpcInteropInit()
        {
            bool result = false;

            if (sRpcInteropInitMethod == null)
                sRpcInteropInitMethod = GetMethod(sIpcInteropAssembly, "Torrovio.Interop.RpcInterop", "Initialize");

            if (sRpcInteropInitMethod != null)
            {
                // RpcInterop.Initialize receives a fixed placeholder string as its one argument.
                sRpcInteropInitMethod.Invoke(null, new object[1] { "dummy_path" });
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Only public static methods bind. A missing assembly or type yields null instead of an
        /// exception, because throwOnError is false.
        /// </summary>
        private static MethodInfo GetMethod(Assembly assembly, string typeName, string methodName)
        {
            if (assembly != null)
            {
                Type type = assembly.GetType(typeName, false);
                if (type != null)
                    return type.GetMethod(methodName, BindingFlags.Public | BindingFlags.Static);
            }
            return null;
        }

        private static Type GetEnum(Assembly assembly, string enumTypeName)
        {
            if (assembly != null)
                return assembly.GetType(enumTypeName);

            return null;
        }
    }
}
