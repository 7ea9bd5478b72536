// The COM connection-point interfaces (ocidl.h) that ConnectionPointCookie calls,
// declared with PreserveSig so that its callers read the HRESULTs they test.
using System;
using System.Runtime.InteropServices;

namespace RaltaRix.Adapters.Web.NativeInterfaces
{
	[ComImport, Guid("B196B284-BAB4-101A-B69C-00AA00341D07"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IConnectionPointContainer
	{
		[PreserveSig]
		int EnumConnectionPoints([MarshalAs(UnmanagedType.IUnknown)] out object ppEnum);

		[PreserveSig]
		int FindConnectionPoint([In] ref Guid riid, [MarshalAs(UnmanagedType.Interface)] out IConnectionPoint ppCP);
	}

	[ComImport, Guid("B196B286-BAB4-101A-B69C-00AA00341D07"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IConnectionPoint
	{
		[PreserveSig]
		int GetConnectionInterface(out Guid pIID);

		[PreserveSig]
		int GetConnectionPointContainer([MarshalAs(UnmanagedType.Interface)] out IConnectionPointContainer ppCPC);

		[PreserveSig]
		int Advise([In, MarshalAs(UnmanagedType.Interface)] object pUnkSink, ref int pdwCookie);

		[PreserveSig]
		int Unadvise([In] int dwCookie);

		[PreserveSig]
		int EnumConnections([MarshalAs(UnmanagedType.IUnknown)] out object ppEnum);
	}
}
