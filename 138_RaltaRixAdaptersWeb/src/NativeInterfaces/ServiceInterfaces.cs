using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace RaltaRix.Adapters.Web.NativeInterfaces
{
	/// <summary>COM's IServiceProvider: asks an mshtml object for a service (the window, the browser) by its id.</summary>
	[ComImport, Guid("6d5140c1-7436-11ce-8034-00aa006009fa"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IServiceProvider
	{
		void QueryService(ref Guid guidService, ref Guid riid, [MarshalAs(UnmanagedType.Interface)] out object ppvObject);
	}

	/// <summary>COM's IPersistStream: saves a document's source to a stream.</summary>
	[ComImport, Guid("00000109-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IPersistStream
	{
		void GetClassID(out Guid pClassID);
		[PreserveSig] int IsDirty();
		void Load(IStream pStm);
		void Save(IStream pStm, [MarshalAs(UnmanagedType.Bool)] bool fClearDirty);
		void GetSizeMax(out long pcbSize);
	}

	/// <summary>COM's IOleWindow: the window handle of an in-place object (an embedded control of a page).</summary>
	[ComImport, Guid("00000114-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IOleWindow
	{
		void GetWindow(out IntPtr phwnd);
		void ContextSensitiveHelp([MarshalAs(UnmanagedType.Bool)] bool fEnterMode);
	}
}
