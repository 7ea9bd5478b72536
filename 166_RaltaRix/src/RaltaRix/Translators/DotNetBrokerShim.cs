/*
 * Bridges a COM caller to a .NET broker object that is reached only through reflection. Initialize
 * sets up Interop, hooks AssemblyResolve, loads the broker assembly and its references, creates
 * the named type, caches its CreateExtenderWindow and DestroyWindow methods, and then calls the
 * broker's own Initialize. CreateExtenderWindow and DestroyWindow pass window handles to those
 * cached methods, but only after the UI and file permission checks pass. Every public entry point
 * returns 0 for success and -1 for failure. Initialize must run first, because the later calls
 * read the broker, method and path fields it fills.
 */
namespace RaltaRix.Translators
{
	#region using directives

	using System;
	using System.Diagnostics;
	using System.IO;
	using System.Reflection;
	using System.Runtime.InteropServices;
	using System.Security;
	using System.Security.Permissions;

	#endregion

	[Guid("20ED172A-9D55-4c92-A860-671EE6EF86ED")]
	[ClassInterface(ClassInterfaceType.None)]
	public class DotNetBrokerShim : IDotNetBrokerShim
	{
		#region constants

		private const string ClassName = "DotNetBrokerShim";

		#endregion

		#region Private member variables (only for performance since there is only one instance created per appdomain)

		/// <summary>
		/// Broker object created by Initialize from the requested type name; it stays null until
		/// that succeeds, and the window methods refuse to run while it is null.
		/// </summary>
		private object mBroker;
		/// <summary>
		/// Reflection handles for the broker's CreateExtenderWindow and DestroyWindow, looked up
		/// once by name so each window call needs only an Invoke.
		/// </summary>
		private MethodInfo mCreateExtenderWindow;
		private MethodInfo mDestroyWindow;
		/// <summary>
		/// Copy of Interop.ProductPath taken during Initialize; the file permission demand is made
		/// against this folder.
		/// </summary>
		private string mBrokerPath;

		// cached because this is a performance hit since it must gather the entire process
		private bool mIsInternetExplorerProcess;

		#endregion

		#region IDotNetBrokerShim

		/// <summary>
		/// Works in a fixed order: Interop first, so tracing and manifest lookups work, then the
		/// resolve hook, then the broker load, lookup and call. Any exception, including a broker
		/// Initialize whose parameters don't accept the three supplied values, ends in -1.
		/// </summary>
		public int Initialize(int hResponseWnd, long pfnRegisterHandler, string typeName, string paths, string dotNetBrokerAssemblyName)
		{
			const string methodName = ClassName + ".Initialize";
			try
			{
				// initialize the Torrovio Interop components
				if (!Interop.Initialize(paths, dotNetBrokerAssemblyName))
					return -1;

				// Hooked before the broker assembly loads, so references that normal probing
				// misses are looked up through the manifest and the product folder.
				AppDomain.CurrentDomain.AssemblyResolve += OnAssemblyResolution;
				Interop.Trace(TraceLevel.Info, methodName, "Subscribed to AppDomain AssemblyResolve directly");

				// load broker instance (assemblies have already been loaded by Interop)
				Interop.Trace(TraceLevel.Info, methodName, "Loading broker assembly and possible assemblies that it references");
				// The last entry is the broker itself and any earlier entries are its references,
				// which are loaded first, in list order.
				string[] fileNameAndReferences = Interop.DotNetBrokerFileNameAndReferences;
				Assembly brokerAssembly = Interop.LoadReferencesAndAssembly(fileNameAndReferences);
				if (brokerAssembly == null)
					return -1;

                Interop.Trace(TraceLevel.Info, methodName, "Creating instance of type " + typeName);
				// The second argument makes the type-name match case-insensitive; a name that
				// matches nothing returns null rather than throwing.
				mBroker = brokerAssembly.CreateInstance(typeName, true);
				if (mBroker == null)
					return -1;

				// get a MethodInfo object for the Initialize method that accepts TranslatorInfo
				Interop.Trace(TraceLevel.Info, methodName, "Locating methods on instance");
				// GetMethod by name alone throws AmbiguousMatchException if the broker overloads
				// the method; the catch below turns that into -1.
				MethodInfo initialize = mBroker.GetType().GetMethod("Initialize");
				if (initialize == null)
				{
					Interop.Trace(TraceLevel.Error, methodName, "Broker Initialize method not found");
					return -1;
				}
				mCreateExtenderWindow = mBroker.GetType().GetMethod("CreateExtenderWindow");
				if (mCreateExtenderWindow == null)
				{
					Interop.Trace(TraceLevel.Error, methodName, "Broker CreateExtenderWindow method not found");
					return -1;
				}
				mDestroyWindow = mBroker.GetType().GetMethod("DestroyWindow");
				if (mDestroyWindow == null)
				{
					Interop.Trace(TraceLevel.Error, methodName, "Broker DestroyWindow method not found");
					return -1;
				}

				mBrokerPath = Interop.ProductPath;
				// Read once here because IsIeProcess walks every module of the process; the cached
				// flag later decides whether HasCorrectFilePermissions demands anything.
				mIsInternetExplorerProcess = this.IsIeProcess;
				Interop.Trace(TraceLevel.Info, methodName, string.Format("IsIEProcess = {0}", mIsInternetExplorerProcess));

				// invoke the Initialize method passing hWnd and registration delegate
				initialize.Invoke(mBroker, new object[] { hResponseWnd, pfnRegisterHandler, Interop.ProductPath });
				Interop.Trace(TraceLevel.Info, methodName, "Broker Initialize method called");
			}
			catch (Exception ex)
			{
				// Writes the exception and every inner exception; when the broker's Initialize
				// fails, its own exception arrives as the inner exception of a
				// TargetInvocationException.
				TraceException(ex);
				return -1;
			}

			// OK
			return 0;
		}

		// this is only called if resolution of the Oneclick client fails
		private Assembly OnAssemblyResolution(object sender, ResolveEventArgs args)
		{
			const string methodName = ClassName + ".OnAssemblyResolution";
			try
			{
				// attempt to get the assembly name out of the ResolveEventArgs object
				AssemblyName an = new AssemblyName(args.Name);
				string dllName = an.Name + ".dll";

				// locate this assembly by name in the native image manifest
				string location = Interop.GetFileLocation(dllName);
				// The manifest value may itself be a ';' list of references followed by the
				// assembly, and LoadReferencesAndAssembly loads them in that order.
				if (!string.IsNullOrEmpty(location))
					return Interop.LoadReferencesAndAssembly(location);

				// if not found in the manifest, then try the application local folder
				string local = Path.Combine(Interop.ProductPath, dllName);
				if (File.Exists(local))
				{
					Interop.Trace(TraceLevel.Info, methodName, "Loading assembly from base application location: " + local);
					// LoadFile loads this exact path rather than probing for the name.
					return Assembly.LoadFile(local);
				}

				// could not locate by moniker or local - let the AppDomain attempt to resolve
				Interop.Trace(TraceLevel.Info, methodName, "Location for " + dllName + " not found.  Letting AppDomain resolve assembly");
			}
			catch (Exception ex)
			{
				// Failures are traced and swallowed, so the handler still returns null and never
				// throws into the runtime's resolve process.
				TraceException(ex);
                Interop.Trace(TraceLevel.Error, methodName, string.Format("ResolveEventArgs: {0}", args));
			}

			// returning null will allow the AppDomain to attempt resolution on its own
			return null;
		}

		/// <summary>
		/// Returns -1 when Initialize has not succeeded or either permission check fails; otherwise
		/// 0 or -1 follows the broker's bool result. Exceptions from the invoked broker method are
		/// not caught here and reach the caller.
		/// </summary>
		public int CreateExtenderWindow(int hwnd, bool beforeAdapter)
		{
			const string methodName = ClassName + ".CreateExtenderWindow";
			if (mBroker == null)
			{
				Interop.Trace(TraceLevel.Error, methodName, "Broker instance is null");
				return -1;
			}
			if (mCreateExtenderWindow == null)
			{
				Interop.Trace(TraceLevel.Error, methodName, "Broker CreateExtenderWindow method was not found");
				return -1;
			}

			// Both permission properties are evaluated again on every call; in an iexplore.exe or
			// mshta.exe process a missing zone permission makes the demand fail, which blocks
			// window creation.
			if (!HasCorrectUiPermission || !HasCorrectFilePermissions)
			{
				Interop.Trace(TraceLevel.Error, methodName, string.Format("hwnd={0:X08}, HasCorrectUiPermission={1}, HasCorrectFilePermissions={2}", hwnd, HasCorrectUiPermission, HasCorrectFilePermissions));
				return -1;
			}

			// The int handle is wrapped in an IntPtr to match the broker's handle parameter, and
			// the result must be a bool or the cast throws.
			bool ret = (bool)mCreateExtenderWindow.Invoke(mBroker, new object[] { new IntPtr(hwnd), beforeAdapter });
			if (!ret)
				return -1;

			// if ok
			return 0;
		}

		/// <summary>
		/// Uses the same null and permission guards as CreateExtenderWindow, but a failed
		/// permission check returns -1 without tracing.
		/// </summary>
		public int DestroyWindow(int hwnd)
		{
			const string methodName = ClassName + ".DestroyWindow";
			if (mBroker == null)
			{
				Interop.Trace(TraceLevel.Error, methodName, "Broker instance is null");
				return -1;
			}
			if (mDestroyWindow == null)
			{
				Interop.Trace(TraceLevel.Error, methodName, "Broker DestroyWindow method was not found");
				return -1;
			}

			if(!HasCorrectUiPermission || !HasCorrectFilePermissions)
				return -1;

			bool ret = (bool)mDestroyWindow.Invoke(mBroker, new object[] { new IntPtr(hwnd) });
			if (!ret)
				return -1;

			// If OK
			return 0;
		}
		#endregion

		#region private methods

		/// <summary>
		/// <para>Checks to see if IE is running in a restricted zone that will not allow us
		/// to open up our host to the .NET controls.  This lets us know if we can evaluate
		/// the UI permissions and serves as a way to 
		/// </para>
		/// <para>
		/// Where restricted sources cannot evalaute the .NET UI Permission, on systems with .NET 2.0 SP2,
		/// those systems can make calls to that method to check for the permission.
		/// </para>
		/// <para>
		/// On systems with .NET 2.0 RTM, the restricted site cannot evaluate that permission without
		/// throwing an invalid cast exception, which will not allow the broker to initialize, but does not normally
		/// get traced since it occurs outside of the domains that would normally capture the error (Oneclick application domain).
		/// Please see the following for details: 
		///  http://support.microsoft.com/default.aspx/kb/956711/en-us
		///  http://support.microsoft.com/default.aspx/kb/959943
		/// </para>
		/// <para>
		/// Launching correctly calls this method before it attempts to create the child control and
		/// launch it.  On .NET 2.0 SP2 systems, this will return the correct value and the .NET control 
		/// will initialize as expected and allow interaction between launching and the .NET control.
		/// </para>
		/// <para>
		/// On .NET 2.0 RTM systems, the restricted zone will result in an unmanaged exception thrown from
		/// System.Security.SecurityManager.CheckSetHelperIEHost(...) the evaluation will throw an invalid
		/// cast exception.  That will allow IE to render the view properly through the .NET host .aspx
		/// file, but launching will receive a failure from our shim & broker, and will not launch.
		/// </para>
		/// </summary>
		public bool HasCorrectFilePermissions
		{
			get
			{
				const string methodName = ClassName + ".HasCorrectFilePermissions";
				// Outside iexplore.exe and mshta.exe no demand is made and the result is always
				// true.
				if (!mIsInternetExplorerProcess)
					return true;
				try
				{
					// Demands read and path-discovery rights on the broker folder; a
					// SecurityException means the hosting zone lacks them, and any other exception
					// is also reported as false.
					FileIOPermission f = new FileIOPermission(FileIOPermissionAccess.Read | FileIOPermissionAccess.PathDiscovery, mBrokerPath);
					f.Demand();
				}
				catch (SecurityException ex)
				{
					Interop.Trace(TraceLevel.Error, methodName, "DotNetBrokerShim cannot run correctly: ");
					Interop.Trace(TraceLevel.Error, methodName, "  The 'File IO - Read, Path Disc.' permissions for '" + mBrokerPath + "' must be given to the Internet Zone that the hosted .NET control is run in.");
					Interop.Trace(TraceLevel.Error, methodName, "  " + ex.Message);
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

		public bool HasCorrectUiPermission
		{
			get
			{
				const string methodName = ClassName + ".HasCorrectUiPermission";
				// Demanded in every process, not only in the browser hosts that IsIeProcess
				// checks; any exception, not only a SecurityException, yields false.
				try
				{
					// call to ensure we have the correct UI permissions.
					UIPermission uip21 = new UIPermission(UIPermissionWindow.AllWindows);
					uip21.Demand();
				}
				catch (Exception ex)
				{
					Interop.Trace(TraceLevel.Error, methodName, "DotNetBrokerShim cannot run correctly: ");
					Interop.Trace(TraceLevel.Error, methodName, "  The 'Windowing - All Windows and Events' permission must be given to the Internet Zone that the hosted .NET control is run in.");
					Interop.Trace(TraceLevel.Error, methodName, "  " + ex.Message);
					return false;
				}
				return true;
			}
		}

		public bool IsIeProcess
		{
			get
			{
				// Lowercases the name of every module loaded in the current process and compares
				// it with iexplore.exe and mshta.exe, so case does not matter; this enumeration is
				// the costly step that Initialize caches.
				Process p = Process.GetCurrentProcess();
				foreach (ProcessModule pm in p.Modules)
				{
					string s = pm.ModuleName.ToLower();
					if ((string.Compare(s, "iexplore.exe") == 0) || (string.Compare(s, "mshta.exe") == 0))
						return true;
				}
				return false;
			}
		}

		private void TraceException(Exception ex)
		{
			const string methodName = ClassName + ".TraceException";
			// Numbers each exception along the InnerException chain, so the outermost is 1 and its
			// cause is 2.
			int exceptionCount = 1;
			Exception e = ex;
			while (e != null)
			{
				Interop.Trace(TraceLevel.Error, methodName, "--------------------------------------------------");
				Interop.Trace(TraceLevel.Error, methodName, string.Format("{0}.  Exception Information", exceptionCount));
				Interop.Trace(TraceLevel.Error, methodName, string.Format("Type:    {0}", e.GetType()));
				Interop.Trace(TraceLevel.Error, methodName, "Message: " + e.Message);
				Interop.Trace(TraceLevel.Error, methodName, "Stack Trace:");
				// An exception that was never thrown has a null StackTrace, which becomes a single
				// empty indented line; otherwise each frame is split onto its own trace line at
				// '\n'.
				string stack = e.StackTrace ?? string.Empty;
				string[] lines = stack.Split('\n');
				foreach (string s in lines)
					Interop.Trace(TraceLevel.Error, methodName, "   " + s);

				e = e.InnerException;
				exceptionCount++;
			}
		}

		#endregion
    }
}
