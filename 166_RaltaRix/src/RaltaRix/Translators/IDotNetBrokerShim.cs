/*
 * Declares the IDispatch COM contract for the shim, with fixed dispatch ids 1 to 3, plus the
 * two-level TraceLevel used by Interop.Trace.
 */
namespace RaltaRix.Translators
{
	using System.Runtime.InteropServices;

	[Guid("366B236B-0841-46d9-AD76-4A0EF40058D9")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface IDotNetBrokerShim
	{
		[DispId(1)]
		int Initialize(int hResponseWnd, long pfnRegisterHandler, string typeName, string path, string dotNetBrokerAssemblyName);

		[DispId(2)]
		int CreateExtenderWindow(int hWnd, bool beforeAdapter);

		[DispId(3)]
		int DestroyWindow(int hWnd);
    }

    public enum TraceLevel
    {
        Info,
        Error,
    }
}
