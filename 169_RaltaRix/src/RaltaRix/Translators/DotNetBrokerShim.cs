/*
 * Gives native callers one COM-visible shim through an exported entry point, then drives a broker
 * object through Initialize, CreateExtenderWindow and DestroyWindow. Initialize prepares Interop
 * with the preload list, hooks assembly resolution, loads the broker assembly, creates the broker
 * by type name and caches its window methods through reflection before calling the broker's own
 * Initialize. The later window calls forward through those cached MethodInfo handles, so they
 * return -1 until Initialize has succeeded. Every result reaches the caller as 0 or -1, with the
 * details sent to Interop.Trace.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace RaltaRix.Translators
{
	// This class is the object which is created directly by the COM
	// code (VBA).
	[Guid("20ED172A-9D55-4c92-A860-671EE6EF86ED"),
	ClassInterface(ClassInterfaceType.None)]
	public class DotNetBrokerShim : IDotNetBrokerShim
	{
		/// <summary>
		/// Prefix for the MethodName strings that each member passes to Interop.Trace.
		/// </summary>
		const string ClassName = "DotNetBrokerShim";

		/// <summary>
		/// Broker created by type name in Initialize; it is null until then, and both window
		/// methods return -1 while it is null.
		/// </summary>
		private object mBroker;
		/// <summary>
		/// Reflection handle for the broker's public CreateExtenderWindow, looked up once in
		/// Initialize and invoked on every window creation.
		/// </summary>
		MethodInfo mCreateExtenderWindow = null;
		/// <summary>
		/// Reflection handle for the broker's DestroyWindow, cached the same way as
		/// mCreateExtenderWindow.
		/// </summary>
		MethodInfo mDestroyWindow = null;

		// The product path is stored so it can be passed in the createExtenderWindow call
		// If there are issues, set by localizing the call to get Torrovio.Interop.RpcInterop::ProductPath as in the Extender
		private string mBrokerPath = null;
		// Information about the calling process - whether the .NET middleware module is part of an IE (or IE tab)
		// process or an mshta.exe process
		private bool mIsInternetExplorerProcess;

		// Exported methods
		[UnmanagedCallersOnly(EntryPoint =
			"Translators_DotNet_v2_DotNetBrokerShim_CreateInstance")]
		static public void CreateInstance(IntPtr instance)
		{
			// Only the first call builds the object, and later calls hand back the same pointer,
			// so the process holds a single shim.
			if (sInstance == null)
			{
				sInstance = new DotNetBrokerShim();

				// The IUnknown pointer is cached so that every caller receives the same interface
				// for the one managed instance.
				spInstance = Marshal.GetIUnknownForObject(sInstance);
			}

			// instance must point to writable memory that can hold one pointer; the cached
			// IUnknown is written there as the out value.
			Marshal.WriteIntPtr(instance, spInstance);
		}
		/// <summary>
		/// Singleton and its IUnknown pointer, shared by all callers of CreateInstance.
		/// </summary>
		static DotNetBrokerShim sInstance = null;
		static IntPtr spInstance;

		/// <summary>
		/// Loads the desired broker from a passed assembly name
		/// </summary>
		/// <param name="hResponseWnd">Response window</param>
		/// <param name="pfnRegisterHandler">Register handler, passed on to the broker</param>
		/// <param name="typeName">The full type name of the HTML broker to create</param>
		/// <param name="paths">Assemblies to preload, split by semi colon with the product
		/// path as element 0</param>
		/// <param name="dotNetBrokerAssemblyName">the name of the .dll implementing
		/// the .NET broker for this middleware module.  This is one of Agent, Appender,
		/// or Extender, and for non-dynamic deployments will be in the same path as the
		/// .NET Broker</param>
		/// <returns>0 if broker is initialized okay, otherwise -1</returns>
		public int Initialize(int hResponseWnd, Int64 pfnRegisterHandler, string typeName, string paths, string dotNetBrokerAssemblyName)
		{
			const string MethodName = ClassName + ".Initialize";

			// Any exception from loading, reflection or the broker's own Initialize is caught
			// below, traced with its inner chain, and returned as -1.
			try
			{
				// First, preload any necessary assemblies, as well as preparing the Interop
				// class for future calls
				if (!Interop.Initialize(paths, dotNetBrokerAssemblyName))
				{
					// Interop.Initialize fails when a preload file cannot load or when the IPC and
					// Scout interop assemblies are not both present; if it fails, nothing else is
					// attempted.
					return -1;
				}

				// Next, subscribe for assembly resolution.  This is needed so that
				// locally deployed assembly versions are loaded.
				AppDomain.CurrentDomain.AssemblyResolve += OnAssemblyResolution;
				Interop.Trace(TraceLevel.Info, MethodName, "Subscribed to AppDomain AssemblyResolve directly");

				// Next, we load the assembly to spawn the broker.  This will work if this Shim has the
				// locally deployed version of the broker or if the shim is in the DotNetBroker directory.
				// If the Shim does not have the broker, then ResolveAssembly will be called shortly
				// by the loading.
				Interop.Trace(TraceLevel.Info, MethodName, "Loading broker assembly and possible assemblies that it references");
				// The last element of the array is the broker assembly and the earlier ones are
				// references loaded first; the array comes from the file-location lookup, or falls
				// back to ProductPath joined with the broker file name.
				Assembly brokerAssembly = Interop.LoadReferencesAndAssembly(Interop.DotNetBrokerFileNameAndReferences);
				if (brokerAssembly == null)
				{
					return -1;
				}

				// After preloading the assemblies, create the broker instance
				Interop.Trace(TraceLevel.Info, MethodName, "Creating instance of type " + typeName);
				// With ignoreCase true the type name matches case-insensitively, and the type
				// needs a public parameterless constructor; a type that is not found yields null
				// rather than an exception.
				mBroker = brokerAssembly.CreateInstance(typeName, true);
				if (mBroker == null)
				{
					return -1;
				}

				// Search for the three exposed methods we need to call in subsequent Shim calls
				Interop.Trace(TraceLevel.Info, MethodName, "Locating methods on instance");

				// GetMethod by name alone matches any public method; if the name were overloaded
				// it would throw AmbiguousMatchException, which the catch below turns into -1.
				MethodInfo methodInitialize = mBroker.GetType().GetMethod("Initialize");
				if (methodInitialize == null)
				{
					Interop.Trace(TraceLevel.Error, MethodName, "Broker Initialize method not found");
					return -1;
				}

				mCreateExtenderWindow = mBroker.GetType().GetMethod("CreateExtenderWindow");
				if (mCreateExtenderWindow == null)
				{
					Interop.Trace(TraceLevel.Error, MethodName, "Broker CreateExtenderWindow method not found");
					return -1;
				}

				mDestroyWindow = mBroker.GetType().GetMethod("DestroyWindow");
				if (mDestroyWindow == null)
				{
					Interop.Trace(TraceLevel.Error, MethodName, "Broker DestroyWindow method not found");
					return -1;
				}

				// Store path and process type;
				mBrokerPath = Interop.ProductPath;
				// Computed here by scanning the process modules and kept in the field; only
				// HasCorrectFilePermissions reads it.
				mIsInternetExplorerProcess = IsIeProcess;
				Interop.Trace(TraceLevel.Info, MethodName, $"IsIEProcess = {mIsInternetExplorerProcess}");

				// Called only after all three methods are known to exist, with the response window
				// handle, the register handler pointer and the product path; its return value is
				// ignored.
				methodInitialize.Invoke(mBroker, new object[] { hResponseWnd, pfnRegisterHandler, Interop.ProductPath });
				Interop.Trace(TraceLevel.Info, MethodName, "Broker Initialize method called");
			}
			catch (Exception ex)
			{
				// Exceptions raised inside an invoked broker method arrive wrapped in
				// TargetInvocationException, so TraceException also walks InnerException to log
				// the broker's own error.
				TraceException(ex);
				return -1;
			}

			return 0;
		}

		/// <summary>
		/// Handles Assembly resolution for any instantiation of assemblies in this domain.  This is
		/// needed to handle instantiation for a locally deployed broker
		/// </summary>
		/// <param name="sender">The AppDomain instance</param>
		/// <param name="args">The assembly name to resolve</param>
		/// <returns>The loaded assembly for the resolution</returns>
		private Assembly OnAssemblyResolution(object sender, ResolveEventArgs args)
		{
			const string MethodName = ClassName + ".OnAssemblyResolution";
			try
			{
				AssemblyName name = new AssemblyName(args.Name);
				string imageName = name.Name + ".dll";

				// Check the GetFileLocationTFM (same as GetFileLocation) method of the Torrovio interop for a
				// directory
				string dotNetPath = Interop.GetFileLocation(imageName);
				if (!string.IsNullOrEmpty(dotNetPath))
				{
					return Interop.LoadReferencesAndAssembly(dotNetPath);
				}

				// Next, use the Product path default
				string productPath = Path.Combine(Interop.ProductPath, imageName);
				// Fallback to a file of the same name directly under the product path; LoadFile
				// loads that exact path.
				if (File.Exists(productPath))
				{
					Interop.Trace(TraceLevel.Info, MethodName, "Loading assembly from base application location: " + productPath);
					return Assembly.LoadFile(productPath);
				}

				Interop.Trace(TraceLevel.Info, MethodName, 
					"Location for " + imageName + " not found.  Letting AppDomain resolve assembly");
				// Returning null lets other resolvers, or the default load failure, take over.
				return null;
			}
			catch (Exception ex)
			{
				// Exceptions are swallowed so the resolution event never throws back into the
				// loader, and the event arguments are traced for diagnosis.
				TraceException(ex);
				Interop.Trace(TraceLevel.Error, MethodName, $"ResolveEventArgs: {args}");
				return null;
			}
		}


		// CreateExtenderWindow
		public int CreateExtenderWindow(int hwnd, bool beforeAdapter)
		{
			const string MethodName = ClassName + ".CreateExtenderWindow";
			// Both null checks guard against calls made before a successful Initialize.
			if (mBroker == null)
			{
				Interop.Trace(TraceLevel.Error, MethodName, "Broker instance is null");
				return -1;
			}

			if (mCreateExtenderWindow == null)
			{
				Interop.Trace(TraceLevel.Error, MethodName, "Broker CreateExtenderWindow method was not found");
				return -1;
			}

			// Only a false from either property rejects the call, and the trace then shows both
			// flags together with the handle.
			if (!HasCorrectUiPermission || !HasCorrectFilePermissions)
			{
				// X08 writes the handle as eight uppercase hex digits; for example, 255 becomes
				// 000000FF.
				Interop.Trace(TraceLevel.Error, MethodName, $"hwnd={hwnd:X08}, HasCorrectUiPermission={HasCorrectUiPermission}, HasCorrectFilePermissions={HasCorrectFilePermissions}");
				return -1;
			}

			// The int handle is widened to IntPtr for the broker, and the result is unboxed as
			// bool, so the broker method must return bool; exceptions from the call are not caught
			// here and propagate to the caller.
			bool worked = (bool)mCreateExtenderWindow.Invoke(mBroker, new object[] { new IntPtr(hwnd), beforeAdapter });
			if (!worked)
			{
				return -1;
			}

			return 0;
		}

		// DestroyWindow
		public int DestroyWindow(int hwnd)
		{
			const string MethodName = ClassName + ".DestroyWindow";
			if (mBroker == null)
			{
				Interop.Trace(TraceLevel.Error, MethodName, "Broker instance is null");
				return -1;
			}

			if (mDestroyWindow == null)
			{
				Interop.Trace(TraceLevel.Error, MethodName, "Broker DestroyWindow method was not found");
				return -1;
			}

			// Unlike CreateExtenderWindow, a rejection here is returned without tracing.
			if (!HasCorrectUiPermission || !HasCorrectFilePermissions)
			{
				return -1;
			}

			// Same contract as CreateExtenderWindow: the handle becomes an IntPtr, a false result
			// maps to -1, and exceptions propagate.
			bool worked = (bool)mDestroyWindow.Invoke(mBroker, new object[] { new IntPtr(hwnd) });
			if (!worked)
			{
				return -1;
			}

			return 0;
		}


		/// <summary>
		/// Checks that the .NET middleware routines, invoked from IE, have file read/write and file dialog rights
		/// </summary>
		public bool HasCorrectFilePermissions
		{
			// Both branches return true, so the result never depends on
			// mIsInternetExplorerProcess.
			get
			{
				const string MethodName = ClassName + ".HasCorrectFilePermissions";

				// For the Extender or DotNetPlugin, IE must be in a low (or below) security context.
				if (mIsInternetExplorerProcess)
				{
					return true;
				}

				// Always return that we have correct permissions, because we didn't like the old way of testing the
				// UI via FileDialogPermissions, which often closed the connect against our wishes.
				// Particularly when registering via the Windows dynamic client
				return true;
			}
		}

		/// <summary>
		/// Checks that the .NET middleware routines, invoked from IE or MSHTA, have UI rights
		/// </summary>
		public bool HasCorrectUiPermission
		{
			// Returns true unconditionally, so the window methods never reject a call on this
			// check.
			get
			{
				const string MethodName = ClassName + ".HasCorrectUiPermission";

				// Always return that we have correct permissions, because we didn't like the old way of testing the
				// UI via WindowInputPermissions, which often closed the connect against our wishes.
				// Particularly when registering via the Windows dynamic client
				return true;
			}
		}

		/// <summary>
		/// Determines whether the DllMain is invoked within an IE or MSHTA process, by looking for
		/// iexplore.exe or mshta.exe among the modules of the current process.
		/// </summary>
		public bool IsIeProcess
		{
			// Enumerates the current process modules every time it is read; Initialize reads it
			// once and keeps the answer.
			get
			{
				// bugfix 27039: This code has been returning "false" negatives when used in IE
				// processes. This occurs because certain builds of IE include a copy of
				// mshtml.dll ("IE DOM") without exposing them via EnumProcessModules. (These
				// builds are distributed by various Microsoft channels, including Windows Update.)
				// This could occur because the module header was stripped, in which case certain
				// exported functions from the module will be missing, as well as certain module
				// flags. We're using the exe filename instead since that is a more highly
				// reliable way of making the determination.
				foreach (ProcessModule processModule in Process.GetCurrentProcess().Modules)
				{
					// Names are lowercased and then compared exactly, so "IEXPLORE.EXE" also
					// matches; any other host name returns false.
					string moduleName = processModule.ModuleName.ToLower();

					if (string.Compare(moduleName, "iexplore.exe") == 0 ||
						string.Compare(moduleName, "mshta.exe") == 0)
					{
						return true;
					}
				}
				return false;
			}
		}


		/// <summary>
		/// Helper routine to trace an exception
		/// </summary>
		/// <param name="ex">Exception to trace</param>
		private void TraceException(Exception ex)
		{
			const string MethodName = ClassName + ".TraceException";

			// Trace helpful information
			int i = 1;
			// Walks the exception and then each InnerException, numbering them from 1, so a
			// wrapped reflection failure logs as 1 (TargetInvocationException) and then 2 (the
			// broker's exception).
			for (Exception e = ex; e != null; e = e.InnerException, ++i)
			{
				Interop.Trace(TraceLevel.Error, MethodName, "--------------------------------------------------");
				Interop.Trace(TraceLevel.Error, MethodName, $"{i}.  Exception Information");
				Interop.Trace(TraceLevel.Error, MethodName, $"Type:    {e.GetType()}");
				Interop.Trace(TraceLevel.Error, MethodName, "Message: " + e.Message);
				Interop.Trace(TraceLevel.Error, MethodName, "Stack Trace:");
				// StackTrace is null for an exception that was never thrown, so it becomes an
				// empty string; each line is then traced with an indent.
				string[] frames = (e.StackTrace ?? string.Empty).Split('\n');
				foreach (string frame in frames)
				{
					Interop.Trace(TraceLevel.Error, MethodName, "   " + frame);
				}
			}
		}
	}
}
