/*
 * Declares a creatable COM class whose two notification methods have no managed body, so the
 * runtime forwards each call to the underlying COM object.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace SessionLib
{
	[ComImport]
	[Guid("E9415DFF-5E84-11D4-8035-006097CEB7E0")]
	[TypeLibType(TypeLibTypeFlags.FCanCreate)]
	[ClassInterface(ClassInterfaceType.None)]
	public class DriftSinkClass : IHapiNotifyClient, global::SessionLib.DriftSink
	{
		/// <summary>
		/// The DispId values mirror those in IHapiNotifyClient, so both routes reach the same COM
		/// member.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		[DispId(1)]
		public virtual extern void GotDriftCloseDown();

		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		[DispId(2)]
		public virtual extern void GotSessionDeleted();
	}
}
