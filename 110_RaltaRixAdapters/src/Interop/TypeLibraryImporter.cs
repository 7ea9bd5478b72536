/*
 * Maps a live COM object to a managed Type. Type information comes from IProvideClassInfo, with
 * IDispatch as the fallback. From it the code finds the containing type library and resolves an
 * interop assembly by the library's name through the component site's ITypeResolutionService. When
 * no assembly resolves, the library is imported in a separate host process reached through
 * uniquely named events and the running object table. The result is the first type in the assembly
 * whose GUID equals the type info's. Failures in the COM queries are traced and turned into null,
 * while null arguments and a missing service throw.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Drawing.Design;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;
using System.Windows.Forms;
using Torrovio.Tlb.Interop;
using RaltaRix.Diagnostics;
using RaltaRix.Interop.External.COM;
using RaltaRix.Utils.Extensions;
using RaltaRix.Utils.Interop;
using INTERNAL_IMPORT = Torrovio.Tlb.Interop.Import;

namespace RaltaRix.Adapters.Interop
{
	/// <summary>
	/// Utility class that allows the type of a COM component to be determined.
	/// </summary>
	public class TypeLibraryImporter
	{
		/// <summary>
		/// Obtains the component type for the supplied object.
		/// </summary>
		/// <param name="o">The object to get the type for.</param>
		/// <returns>Null if the class info cannot be obtained or an instance of ITypeInfo that describes the family's type attributes.</returns>
		public static ITypeInfo? GetTypeInfoForObject(object o)
		{
			if ( o == null )
				throw new ArgumentNullException("o", "Object cannot be null.");

			ITypeInfo? info = null;

			try
			{
				// IProvideClassInfo is tried first; any exception is traced and swallowed, so the
				// IDispatch fallback still runs.
				if(o is IProvideClassInfo )
				{
					info = ((IProvideClassInfo)o).GetClassInfo();
				}
			}
			catch(Exception ex)
			{
				Diagnostic.TraceVerbose(TraceCategory.WEB, "TypeLibraryImporter.GetTypeInfoForObject() IProvideClassInfo.GetClassInfo threw " + ex.GetType().Name);
			}

			// The fallback runs only when the first path produced no type info; GetTypeInfo(0, 0)
			// asks for the object's only type info with the neutral locale.
			if ( info == null )
			{
				try
				{
					if ( o is IDispatch )
					{
						info = ((IDispatch)o).GetTypeInfo(0, 0);
					}
				}
				catch(Exception ex)
				{
					Diagnostic.TraceVerbose(TraceCategory.WEB, "TypeLibraryImporter.GetTypeInfoForObject() IDispatch.GetTypeInfo threw " + ex.GetType().Name);
				}
			}

			return info;
		}

		/// <summary>
		/// Obtains the component type for an IProvideClassInfo object.
		/// </summary>
		/// <param name="c">The current component.</param>
		/// <param name="o">The object to get the type for.</param>
		/// <returns>Null if the type cannot be determined or an instance of Type.</returns>
		/// <exception cref="OSErrorException">Thrown if the type cannot be obtained.</exception>
		public static Type? GetTypeForObject(IComponent c, object o)
		{
			if ( c == null )
				throw new ArgumentNullException("c", "Component cannot be null.");

			if ( o == null )
				throw new ArgumentNullException("o", "Object cannot be null.");

			Type? type = null;

			ITypeInfo? info = null;

			try
			{
				// This try also covers GetTypeForTypeInfo, including any type library import. If
				// class info was obtained but resolving it threw, info is already set, so the
				// IDispatch path below is not tried.
				if(o is IProvideClassInfo )
				{
					info = ((IProvideClassInfo)o).GetClassInfo();

					if (info != null)
					{
						type = GetTypeForTypeInfo(c, info);
					}
				}
			}
			catch(Exception ex)
			{
				Diagnostic.TraceVerbose(TraceCategory.ADAPTERS, "TypeLibraryImporter.GetTypeForObject IProvideClassInfo.GetClassInfo threw " + ex.GetType().FullName);
			}

			// Reached when no class info was obtained; type is still null here.
			if ( info == null )
			{
				try
				{
					if (o is IDispatch)
					{
						info = ((IDispatch)o).GetTypeInfo(0, 0);

						if (info != null)
						{
							type = GetTypeForTypeInfo(c, info);
						}
					}
				}
				catch(Exception ex)
				{
					Diagnostic.TraceVerbose(TraceCategory.ADAPTERS, "TypeLibraryImporter.GetTypeForObject IDispatch.GetTypeInfo threw " + ex.GetType().FullName);
				}
			}

			return type;
		}

		/// <summary>
		/// Obtains the component type for the supplied type information.
		/// </summary>
		/// <param name="c">The current component.</param>
		/// <param name="info">The type info. to get the type for.</param>
		/// <returns>Null if the type cannot be determined or an instance of Type.</returns>
		/// <exception cref="OSErrorException">Thrown if the type cannot be obtained.</exception>
		static Type? GetTypeForTypeInfo(IComponent? c, ITypeInfo? info)
		{
			if ( c == null )
				throw new ArgumentNullException("c", "Component cannot be null.");

			if ( info == null )
				throw new ArgumentNullException("info", "Type info cannot be null.");

			Type? type = null;
		
			int index;
			ITypeLib? lib;

			// Only the containing library is used; the type's index within it is not needed.
			info.GetContainingTypeLib(out lib, out index);
	
			if (lib != null )
			{
				var assembly = GetAssemblyForTypeLibrary(c, lib);

				if (assembly != null)
				{
					// Starts at IntPtr.Zero so the finally block releases the attribute block only
					// when GetTypeAttr actually filled it.
					var typeAttributePointer = IntPtr.Zero;
					try 
					{
						info.GetTypeAttr(out typeAttributePointer);

						// Copies the native TYPEATTR into a managed struct before release; only
						// its guid is used to identify the managed type.
						var typeAttributes =
							(System.Runtime.InteropServices.ComTypes.TYPEATTR)Marshal.PtrToStructure(typeAttributePointer, typeof(System.Runtime.InteropServices.ComTypes.TYPEATTR));
						type = FindTypeInAssembly(typeAttributes.guid, assembly);
						
					} 
					finally 
					{
						if (typeAttributePointer != IntPtr.Zero) 
						{
							// Every block obtained with GetTypeAttr must be returned through
							// ReleaseTypeAttr on the same ITypeInfo.
							info.ReleaseTypeAttr(typeAttributePointer);
						}
					}
				}
			}
	
			return type;
		}

		/// <summary>
		/// Gets an Assembly object for the specified type library.
		/// </summary>
		/// <param name="c">The current component.</param>
		/// <param name="lib">The type library to import.</param>
		/// <returns>An assembly that the supplied typelib defines.</returns>
		private static Assembly GetAssemblyForTypeLibrary(IComponent c, ITypeLib lib) 
		{
			if ( c == null )
				throw new ArgumentNullException("c", "Component cannot be null.");

			if ( lib == null )
				throw new ArgumentNullException("lib", "Type library cannot be null.");

			// The service comes from the component's site, so c must be sited.
			var typeResolutionService = c.Site.GetService(typeof(ITypeResolutionService)) as
				ITypeResolutionService;

			if ( typeResolutionService == null )
				throw new ServiceNotAvailableException(typeof(ITypeResolutionService));

			// The lookup uses the type library's own name as a simple assembly name.
			var assembly = ResolveAssembly(lib, typeResolutionService);

			// Ok, resolution came up empty.  Try to import the type library.
			if (assembly == null)
			{
				var references = default(string[]);
				var assemblyFile = default(string);

				// A fresh GUID per import makes the event names and the running-object name
				// unique, so concurrent imports do not meet each other's host.
				var uniqueId = Guid.NewGuid().ToString();

				var serverReadyEventName = "TorrovioTlbInteropServerReady-" + uniqueId;
				var serverShutdownEventName = "TorrovioTlbInteropServerShutdown-" + uniqueId;

				// The events are named, so any process that builds the same name from uniqueId
				// opens the same event; the host receives uniqueId as its only argument.
				using var serverReadyEvent = new EventWaitHandle(false, EventResetMode.ManualReset, serverReadyEventName);
				using var serverShutdownEvent = new EventWaitHandle(false, EventResetMode.ManualReset, serverShutdownEventName);

				using var process = new Process();
				try
				{
					// The host runs without a shell or window from the net48 folder under the
					// application path.
					process.StartInfo = new ProcessStartInfo()
					{
						FileName = PathEx.Combine(EnvironmentProperties.ApplicationPath, "net48\\Torrovio.Tlb.Interop.Host.exe"),
						Arguments = uniqueId,
						UseShellExecute = false,
						CreateNoWindow = true,
					};
					process.Start();

					// Waits up to 15 seconds for either the ready event or the host's exit.
					// WaitAny returns 0 for ready, 1 if the process ended first and
					// WaitHandle.WaitTimeout on timeout; only 0 goes on to the import.
					var waitHandles = new WaitHandle[] { serverReadyEvent, new ProcessWaitHandle(process) };
					var index = WaitHandle.WaitAny(waitHandles, TimeSpan.FromSeconds(15));

					if (index == 0)
					{
						using var runningObjectTable = new RunningObjectTable();

						var objectName = "TorrovioTlbInteropServer:" + uniqueId;
						// The importer is fetched from the running object table under a name built
						// from the same uniqueId.
						var @object = (INTERNAL_IMPORT.ITlbInterop)runningObjectTable.GetObject(objectName);

						// Fills assemblyFile and references; on any other path both stay null, and
						// the method returns the null lookup result.
						@object.CreateAssemblyFromTlb(lib, out assemblyFile, out references);
					}
				}
				finally
				{
					// Setting the shutdown event in finally signals the host on every path,
					// including timeouts and exceptions during the import.
					serverShutdownEvent.Set();
				}

				if (assemblyFile != null)
				{
					// The assembly is fetched by the name read from the generated file, then
					// referenced so later resolutions find it.
					var assemblyName = AssemblyName.GetAssemblyName(assemblyFile);
					assembly = typeResolutionService.GetAssembly(assemblyName);
					typeResolutionService.ReferenceAssembly(assemblyName);

					// We want to add in the references to our cache.
					if (references != null)
					{
						// Each dependency the import produced is referenced as well, so types
						// spanning them resolve later.
						foreach (string reference in references)
						{
							var name = AssemblyName.GetAssemblyName(reference);
							typeResolutionService.ReferenceAssembly(name);
						}
					}
				}
			}

			return assembly;
		}

		/// <summary>
		/// Obtains an assembly name for the supplied type library based on the type library name.
		/// </summary>
		/// <param name="lib">The type library to get the assembly name for.</param>
		/// <returns>An AssemblyName instance.</returns>
		internal static AssemblyName GetAssemblyNameForTypeLibrary(ITypeLib lib)
		{
			if(lib == null)
				throw new ArgumentNullException("lib");

			var baseName = GetBaseNameForTypeLibrary(lib);

			// The name carries only the library's base name, with no version or public key.
			return new AssemblyName(baseName);
		}
		
		/// <summary>
		/// Resolves the assembly for a specific type library.  Used design time to provide a richer
		/// type resolution infrastructure.
		/// </summary>
		/// <param name="lib">The type library to resolve.</param>
		/// <param name="typeResolutionService">The type resolution service used to look up the assembly.</param>
		/// <returns>The resolved assembly, or null if it cannot be found.</returns>
		private static Assembly ResolveAssembly(ITypeLib lib, ITypeResolutionService typeResolutionService)
		{
			var assemblyName = GetAssemblyNameForTypeLibrary(lib);
			// Passing false makes GetAssembly return null instead of throwing, which triggers the
			// import path in the caller.
			return typeResolutionService.GetAssembly(assemblyName, false);
		}

		/// <summary>
		/// Searches an assembly for a type with a given guid.
		/// </summary>
		/// <param name="guid">The GUID of the type.</param>
		/// <param name="assembly">The assembly to search.</param>
		/// <returns>The matching type, or null if none is found.</returns>
		private static Type? FindTypeInAssembly(Guid guid, Assembly assembly)
		{
			var type = default(Type);

			// The scan is linear and stops at the first type with a matching GUID.
			foreach(var current in assembly.GetTypes())
			{
				if (current.GUID == guid)
				{
					type = current;
					break;
				}
			}

			return type;
		}

		/// <summary>
		/// Obtains the base name for a supplied type library.
		/// </summary>
		/// <param name="lib">The type library to obtain the base name for.</param>
		/// <returns>The base name of the type library.</returns>
		static internal string GetBaseNameForTypeLibrary(ITypeLib lib)
		{
			if (lib == null)
				throw new ArgumentNullException("lib");

			string name, dohelp, helpFile;
			int id;

			// Index -1 asks for the documentation of the library itself rather than of one of its
			// types; only the name is used.
			lib.GetDocumentation(-1, out name, out dohelp, out id, out helpFile);

			return name;
		}

		/// <summary>
		/// Creates the instance of TypeLibraryImporter.
		/// </summary>
		public TypeLibraryImporter()
		{
			
		}
		
		/// <summary>
		/// Wraps the process handle as a WaitHandle, so WaitAny can wait on the host's exit
		/// alongside the ready event.
		/// </summary>
		private class ProcessWaitHandle : WaitHandle
		{
			private readonly Process process;

			public ProcessWaitHandle(Process process)
			{
				this.process = process;
				// ownsHandle is false, so disposing this wrapper leaves closing the handle to the
				// Process object.
				SafeWaitHandle = new Microsoft.Win32.SafeHandles.SafeWaitHandle(process.Handle, false);
			}
		}
	}
}
