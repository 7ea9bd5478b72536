/*
 * Loads interop assemblies by path and reaches their types only through reflection, caching the
 * assemblies, enum types and MethodInfo handles in static fields shared by every caller.
 * Initialize must run first: it records the product path and the broker file name, preloads the
 * listed files, and initializes the IPC and Scout interop assemblies that Trace and
 * GetFileLocation depend on. Before that, Trace writes only to System.Diagnostics.Trace and
 * GetFileLocation returns null, so callers fall back to paths under ProductPath.
 * LoadReferencesAndAssembly and the broker file list load a broker and its references from
 * wherever the IPC lookup points.
 */
using Translators.DotNet.Common;
using System;
using System.Reflection;
using System.IO;
using System.Diagnostics;

namespace RaltaRix.Translators
{
	/// <summary>
	/// This class provide information used by both the shim and service that is communicated
	/// to the broker during initialization
	/// </summary>
	internal static class Interop
	{
		const string ClassName = "Interop";

		/// <summary>
		/// Set at the start of the first Initialize call; every later call returns true without
		/// loading anything.
		/// </summary>
		static bool sInitialized;

		// Reflected types and values - we need Torrovio.Scout.Interop for tracing, Torrovio.IPC.Interop 
		// for some IPC utilities like GetFileLocation
		static Assembly sScoutInteropAssembly;
		/// <summary>
		/// Filled by Initialize once the IPC interop file loads; while it is null, GetMethod
		/// returns null and GetFileLocation returns null.
		/// </summary>
		static Assembly sIpcInteropAssembly;
		/// <summary>
		/// Enum types from the Scout assembly, set only after its Initialize runs; Trace reads
		/// their Error, Info and External fields.
		/// </summary>
		static System.Type sTraceLevelEnumType;
		static System.Type sTraceSourceEnumType;
		/// <summary>
		/// Each MethodInfo is looked up on first need and looked up again on later calls while it
		/// is still null.
		/// </summary>
		static MethodInfo sScoutInitMethod;
		static MethodInfo sTraceMethod;
		static MethodInfo sRpcInteropInitMethod;
		static MethodInfo sGetFileLocationTFMMethod;

		// Pass file names for broker those that are dynamically deployed
		static string sDotNetBrokerAssemblyName;
		/// <summary>
		/// Null until DotNetBrokerFileNameAndReferences first builds it; after that the same array
		/// is always returned.
		/// </summary>
		static string[] sDotNetBrokerFullyQualifiedNameAndReferences;

		// Set during initialize
		static string sProductPath;
		
		/// <summary>
		/// Resolver instance created by SubscribeToAssemblyResolution; when it is non-null, a
		/// subscription has already been made.
		/// </summary>
		static object sAssemblyResolution;

		// The product path used for the browser
		static public string ProductPath
		{
			// Element 0 of the string passed to Initialize; null before Initialize runs.
			get { return sProductPath; }
		}

		// The array of either the fully qualified path containing, and possibly references to, 
		// the .NET broker file name, resolving this on the first call
		// In the case of dynamic upgrade files, references to possibly updated TorrovioInterop need
		// to be used
		static public string[] DotNetBrokerFileNameAndReferences
		{
			get
			{
				if (sDotNetBrokerFullyQualifiedNameAndReferences == null)
				{
					// A null or empty lookup falls back to a single path: ProductPath "C:\P" with
					// name "B.dll" gives { "C:\P\B.dll" }, while a lookup of "r1.dll;B.dll" gives
					// { "r1.dll", "B.dll" } with the broker last.
					string fileLocation = GetFileLocation(sDotNetBrokerAssemblyName);
					if (String.IsNullOrEmpty(fileLocation))
					{
						sDotNetBrokerFullyQualifiedNameAndReferences = new string[1] { Path.Combine(ProductPath, sDotNetBrokerAssemblyName) };
					}
					else
					{
						sDotNetBrokerFullyQualifiedNameAndReferences = fileLocation.Split(';');
					}
				}
				return sDotNetBrokerFullyQualifiedNameAndReferences;
			}
		}

		/// <summary>
		/// Performs initialization work for the interop methods
		/// </summary>
		/// <param name="basePathAndAssemblies">The base path at element 0, followed by the assemblies to preload,
		/// separated by semicolons.  Torrovio.IPC.Interop.dll and Torrovio.Scout.Interop.dll must both be in the list,
		/// and are initialized once loaded; the files are preloaded in the order provided</param>
		/// <param name="dotNetBrokerAssemblyName">then name of the .NET broker implementation assembly to use
		/// for this middleware module: one of Agent, Appender or Extender</param>
		static public bool Initialize(string basePathAndAssemblies, string dotNetBrokerAssemblyName)
		{
			const string MethodName = ClassName + ".Initialize";

			if (sInitialized)
			{
				Trace(TraceLevel.Info, MethodName, "Already initialized");
				return true;
			}
			sInitialized = true;

			// Return value stores whether Initialize succeeded, or failed
			bool result = true;

			// basePathAndAssemblies are split into sections that are then passed to CheckLoad
			string[] paths = basePathAndAssemblies.Split(';');

			// Save first element into product path
			sProductPath = paths[0];
			sDotNetBrokerAssemblyName = dotNetBrokerAssemblyName;

			// number of scout and ipc assemblies
			int scoutIpcCount = 0;

			// Load assemblies that were passed, and pass back the results
			for (int i = 1; i < paths.Length; ++i)
			{
				Assembly assembly;
				// Every entry after index 0 is loaded in order; a failure clears result, but the
				// loop continues so each file is attempted and traced.
				bool couldLoad = CheckLoad(paths[i], out assembly);
				if (couldLoad)
				{
					// If Torrovio.IPC.Interop.dll or Torrovio.Scout.Interop.dll was the load, then perform initialize
					if (Path.GetFileName(paths[i]).Equals("Torrovio.IPC.Interop.dll", StringComparison.InvariantCultureIgnoreCase))
					{
						// Stored before RpcInteropInit, which finds its Initialize method through
						// this field.
						sIpcInteropAssembly = assembly;
						++scoutIpcCount;
						result &= RpcInteropInit();
					}
					else if (Path.GetFileName(paths[i]).Equals("Torrovio.Scout.Interop.dll", StringComparison.InvariantCultureIgnoreCase))
					{
						// Stored before ScoutInit so that it can find Initialize and the enum
						// types; from then on Trace also routes through the Scout tracer.
						sScoutInteropAssembly = assembly;
						++scoutIpcCount;
						result &= ScoutInit();
					}
				}
				else
				{
					result = false;
				}
			}

			// Setting result to false at this point, because the provided assemblies did not
			// satisfy requirements
			if (result && scoutIpcCount != 2)
			{
				// For example, a list naming only the Scout file loads without error but counts 1,
				// so result becomes false here.
				result = false;
				Trace(TraceLevel.Error, MethodName,
					"One of Torrovio.IPC.Interop.dll or Torrovio.Scout.Interop.dll was not specified in the list of assemblies to pre-load");
			}

			if (result)
			{
				Trace(TraceLevel.Info, MethodName, "Completed with no errors");
			}
			else
			{
				Trace(TraceLevel.Error, MethodName, "Completed with errors.  See previous tracing for details");
			}

			return result;
		}


		// Traces both via System.Diagnostics.Trace and, once available, via the Scout interop tracing
		static public void Trace(TraceLevel traceLevel, string method, string message)
		{
			// Errors are prefixed so they stand out
			string typeText = (traceLevel == TraceLevel.Error) ? "[ERROR] " : "";

			// For now, do a TraceWriteLine of this information
			System.Diagnostics.Trace.WriteLine(typeText + method + ": " + message);

			// First, find the tracing method if we haven't already
			if (sTraceMethod == null)
			{
				// Looked up again on each call until the Scout assembly is loaded; before that,
				// GetMethod receives a null assembly and returns null.
				sTraceMethod = GetMethod(sScoutInteropAssembly, "Torrovio.Interop.ScoutInterop", "Trace");
			}

			if (sTraceMethod != null)
			{
				// Convert traceLevel and source to an external source enum
				object externalLevel = (traceLevel == TraceLevel.Error) ? sTraceLevelEnumType.GetField("Error").GetValue(null) :
					sTraceLevelEnumType.GetField("Info").GetValue(null);
				string description = method + ": " + message;

				// The level and the External source are read as static enum fields by name, and
				// the message is passed with an empty argument array.
				sTraceMethod.Invoke(null, new object[] { sTraceSourceEnumType.GetField("External").GetValue(null), externalLevel, description, new object[0] });
			}
		}

		/// <summary>
		/// Returns the location of the passed dll name
		/// </summary>
		/// <param name="imageName">the image name of the dll to locate</param>
		/// <returns>Returns the full path to the runtime dll, if found with the desired name in the DotNetBroker directory, or in one of the fallback directories
		///  defined with desktop version suffixes.  If a match is not found, then null is returned</returns>
		static public string GetFileLocation(string imageName)
		{
			if (sGetFileLocationTFMMethod == null)
			{
				// Found only once the IPC assembly is loaded; before Initialize this stays null
				// and the method returns null.
				sGetFileLocationTFMMethod = Interop.GetMethod(sIpcInteropAssembly, "Torrovio.Interop.RpcInterop", "GetFileLocationTFM");
			}

			if (sGetFileLocationTFMMethod != null)
			{
				// Passes the file name with the target framework constant; "as string" turns any
				// non-string result into null, which callers treat as not found.
				return sGetFileLocationTFMMethod.Invoke(null, new object[] { imageName, Constants.TFM_NETFRAMEWORK }) as string;
			}

			// This library is missing, so GetFileLocation doesn't even exist - difficult exception to hit.  This is virtually impossible, and so if it happens, there
			// are larger problems
			return null;
		}


		/// <summary>
		/// Subscribes to the assembly resolution via the Torrovio resolver, allowing subsequent loading of any versions
		/// of Common.Logging, Quartz, or any other assembly used by the application that was locally deployed with the
		/// middleware.  Note that if used, this should be the first assembly subscribed for resolution so that it
		/// is called after the last delegate.  If there is an error, the calls still succeed and location properties
		/// will be consulted.  Errors are traced via RaltaRix WriteLine
		/// </summary>
		/// <param name="resolveEventHandler">the method/delegate to subscribe to assembly resolution</param>
		/// <returns>true if subscribed, otherwise false</returns>
		static public bool SubscribeToAssemblyResolution(ResolveEventHandler resolveEventHandler)
		{
			const string MethodName = ClassName + ".SubscribeToAssemblyResolution";
			bool result = false;

			if (resolveEventHandler == null)
			{
				Trace(TraceLevel.Error, MethodName, "resolveEventHandler is null");
				return false;
			}

			// Only one resolver is created; a second call reports success without passing on the
			// new handler.
			if (sAssemblyResolution != null)
			{
				Trace(TraceLevel.Info, MethodName, "Already subscribed");
				return true;
			}

			try
			{
				string assemblyPath =
					GetFileLocation("Torrovio.Translators.DotNet.AssemblyResolver.v40.dll");
				// Uses the same lookup-then-ProductPath fallback as the broker file list.
				if (String.IsNullOrEmpty(assemblyPath))
				{
					assemblyPath = Path.Combine(ProductPath, "Torrovio.Translators.DotNet.AssemblyResolver.v40.dll");
				}

				Trace(TraceLevel.Info, MethodName, "Found assembly resolver at " + assemblyPath);
				Assembly assemblyResolver = Assembly.LoadFrom(assemblyPath);
				if (assemblyResolver != null)
				{
					if (assemblyResolver.GetType("Torrovio.Translators.DotNet.AssemblyResolver.v40.AssemblyResolver") != null)
					{
						sAssemblyResolution = assemblyResolver.CreateInstance("Torrovio.Translators.DotNet.AssemblyResolver.v40.AssemblyResolver");
						MethodInfo subscribe = sAssemblyResolution.GetType().GetMethod("SubscribeToAssemblyResolution");
						if (subscribe != null)
						{
							// The caller's handler is handed to the resolver's own subscribe
							// method; only this path returns true.
							subscribe.Invoke(sAssemblyResolution, new object[] { resolveEventHandler });
							result = true;
						}
						else
						{
							Trace(TraceLevel.Error, MethodName, "Method SubscribeToAssemblyResolution could not be found");
						}
					}
					else
					{
						Trace(TraceLevel.Error, MethodName, "Type Torrovio.Translators.DotNet.AssemblyResolver.v40.AssemblyResolver could not be found");
					}
				}
				else
				{
					Trace(TraceLevel.Error, MethodName, "Assembly could not be loaded from " + assemblyPath);
				}
			}
			catch (Exception ex)
			{
				// Load and reflection failures are traced and reported as false rather than
				// thrown.
				Trace(TraceLevel.Error, MethodName, $"{ex.GetType()} ({ex.Message}) while attempting to subscribe to assembly resolution using the v40 Torrovio resolver");
			}
			return result;
		}

		/// <summary>
		/// Loads the references first, and then the final assembly in the passed split
		/// </summary>
		/// <param name="referencesAndAssemblyUnsplit">the references and final assembly file contained in the 
		/// the string separated by semicolons</param>
		/// <returns>the fully loaded assembly, or null if an error occurs</returns>
		public static Assembly LoadReferencesAndAssembly(string referencesAndAssemblyUnsplit)
		{
			const string MethodName = "Interop.LoadReferencesAndAssembly";

			if (String.IsNullOrEmpty(referencesAndAssemblyUnsplit))
			{
				Trace(TraceLevel.Error, MethodName, "null or empty parameter " + referencesAndAssemblyUnsplit);
				return null;
			}

			// For example, "a.dll;b.dll" loads a.dll as a reference and returns the assembly from
			// b.dll.
			string[] split = referencesAndAssemblyUnsplit.Split(';');
			return LoadReferencesAndAssembly(split);
		}

		/// <summary>
		/// Loads the references first, and then the final assembly in the passed split
		/// </summary>
		/// <param name="referencesAndAssembly">the array of file names, starting with any references
		/// and then ending with the primary file to load</param>
		/// <returns>the fully loaded assembly, or null if an error occurs</returns>
		public static Assembly LoadReferencesAndAssembly(string[] referencesAndAssembly)
		{
			const string MethodName = "Interop.LoadReferencesAndAssembly";

			if (referencesAndAssembly == null)
			{
				Trace(TraceLevel.Error, MethodName, $"null parameter {referencesAndAssembly}");
				return null;
			}

			Assembly result = null;

			for (int i = 0; i < referencesAndAssembly.Length; ++i)
			{
				string fileName = referencesAndAssembly[i];
				// Every element except the last is loaded only so that it is already present when
				// the final assembly needs it; the last element's Assembly is returned, an empty
				// array returns null, and LoadFrom exceptions are not caught here.
				if (i + 1 == referencesAndAssembly.Length)
				{
					Trace(TraceLevel.Info, MethodName, "Loading assembly " + fileName);
					result = Assembly.LoadFrom(fileName);
				}
				else
				{
					Trace(TraceLevel.Info, MethodName, "Loading referenced assembly " + fileName);
					Assembly.LoadFrom(fileName);
				}
			}

			return result;
		}

		/// <summary>
		/// Loads one file with LoadFrom and reports the outcome as a bool; exceptions such as a
		/// missing file are traced and become false, with loadedAssembly left null.
		/// </summary>
		static bool CheckLoad(string assemblyName, out Assembly loadedAssembly)
		{
			const string MethodName = ClassName + ".CheckLoad";

			loadedAssembly = null;
			try
			{
				loadedAssembly = Assembly.LoadFrom(assemblyName);
				if (loadedAssembly == null)
				{
					Trace(TraceLevel.Error, MethodName, "Assembly " + assemblyName + " did not load");
				}
				else
				{
					Trace(TraceLevel.Info, MethodName, "Assembly " + assemblyName + " loaded");
				}
			}
			catch (Exception ex)
			{
				Trace(TraceLevel.Error, MethodName, $"{ex.GetType()} while loading {assemblyName}: {ex.Message}");

			}
			return (loadedAssembly != null);
		}

		/// <summary>
		/// Calls ScoutInitialize with null for the Flat Cache Path
		/// </summary>
		/// <returns>True if controlled Initialize is called with no exceptions</returns>
		static bool ScoutInit()
		{
			// Return value states whether reflection resulted in a call to Initialize that completed with no exceptions
			bool result = false;

			// First find the single parameter initialize, where null is the flat cache path
			if (sScoutInitMethod == null)
			{
				sScoutInitMethod = GetMethod(sScoutInteropAssembly, "Torrovio.Interop.ScoutInterop", "Initialize");
			}

			// bug-fix 35678
			if (sScoutInitMethod != null)
			{
				// Exceptions from this invoke are not caught here, so they propagate out of
				// Initialize.
				sScoutInitMethod.Invoke(null, new object[1] { null });

				// Now that Interop is loaded, we can also get the enum references
				sTraceLevelEnumType =
					GetEnum(sScoutInteropAssembly, "Torrovio.Interop.TraceLevel");
				sTraceSourceEnumType =
					GetEnum(sScoutInteropAssembly, "Torrovio.Interop.TraceSource");

				// True when Initialize was found and invoked, even if an enum type was not found.
				result = true;
			}

			return result;
		}

		/// <summary>
		/// Calls the static Torrovio.Interop.RpcInterop::Initialize.  This is used so that we do not complain
		/// about detecting broker changes when installing versions after 6.0.5
		/// </summary>
		/// <returns>True if Initialize was found and called</returns>
		static bool RpcInteropInit()
		{
			bool result = false;

			if (sRpcInteropInitMethod == null)
			{
				sRpcInteropInitMethod = GetMethod(sIpcInteropAssembly, "Torrovio.Interop.RpcInterop", "Initialize");
			}

			// If for some reason the Initialize is not found, could use an exception here, or handle silently
			if (sRpcInteropInitMethod != null)
			{
				// parameter not actually used, except for printing to an exception
				sRpcInteropInitMethod.Invoke(null, new object[] { "dummy_path" });
				// True only when the method was found and the call returned.
				result = true;
			}
			return result;
		}

		// Find the method for a type and method in this assembly, if the assembly and type are available
		static MethodInfo GetMethod(Assembly assembly, string typeName, string methodName)
		{
			if (assembly != null)
			{
				// GetType with throwOnError false yields null for an unknown type, and only public
				// static methods match, so an instance method with that name gives null.
				Type type = assembly.GetType(typeName, false);
				if (type != null)
				{
					return type.GetMethod(methodName, BindingFlags.Static | BindingFlags.Public);
				}
			}
			return null;
		}

		static System.Type GetEnum(Assembly assembly, string enumTypeName)
		{
			if (assembly != null)
			{
				// GetType without throwOnError returns null when the type is not found.
				return assembly.GetType(enumTypeName);
			}
			return null;
		}
	}
}
