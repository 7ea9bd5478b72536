/*
 * Declares a dispatch-only COM callback interface with two parameterless notifications, invoked
 * late-bound through IDispatch by the DispId numbers below.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace SessionLib
{
	[ComImport]
	[Guid("1CFA4CF0-5CF2-11D4-8033-006097CEB7E0")]
	[TypeLibType(TypeLibTypeFlags.FDispatchable)]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface IHapiNotifyClient
	{
		/// <summary>
		/// Callers resolve members by DispId, so renumbering breaks calls from the COM side.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		[DispId(1)]
		void GotDriftCloseDown();

		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		[DispId(2)]
		void GotSessionDeleted();
	}
}
