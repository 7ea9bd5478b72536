/*
 * Declares the IDispatch-only COM contract that DotNetBrokerShim implements, giving each method a
 * fixed dispatch id and marshalling the three Initialize strings as BSTRs, and declares the
 * two-value TraceLevel that Interop.Trace maps onto the external tracer.
 */
using System;
using System.Runtime.InteropServices;

namespace RaltaRix.Translators
{
	/// <summary>
	/// Defines the communication between the C code and the broker - required for all items in 
	/// this assembly that are publicly available.
	/// </summary>
	[Guid("366B236B-0841-46d9-AD76-4A0EF40058D9"),
	InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface IDotNetBrokerShim
	{
		/// <summary>
		/// Late-bound callers invoke by these dispatch ids, so changing an id changes which method
		/// a caller reaches.
		/// </summary>
		[DispId(1)]
		int Initialize(int hResponseWnd, Int64 pfnRegisterHandler, 
			[In, MarshalAs(UnmanagedType.BStr)] string typeName, 
			[In, MarshalAs(UnmanagedType.BStr)] string path,
			[In, MarshalAs(UnmanagedType.BStr)] string dotNetBrokerAssemblyName);

		[DispId(2)]
		int CreateExtenderWindow(int hWnd, bool beforeAdapter);

		[DispId(3)]
		int DestroyWindow(int hWnd);
	}

	/// <summary>
	/// Defines the tracing level for an entry into the tracing for the .NET middleware
	/// </summary>
	public enum TraceLevel
	{
		/// <summary>
		/// Interop.Trace maps Info and Error to the external fields of the same names and prefixes
		/// Error text with "[ERROR] ".
		/// </summary>
		Info = 0, // Only traced with verbosity 9
		Error = 1 // Traced with verbosity 6, desktop/winform only
	}
}
