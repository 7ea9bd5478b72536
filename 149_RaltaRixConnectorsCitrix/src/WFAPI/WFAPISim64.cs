/*
 * Declares the simulator library with the same 64-bit signatures as WFAPI64: UInt64 handles,
 * session ids, timeouts and sizes, and ANSI strings. The WFAPI facade routes here when pointers
 * are 8 bytes and WFAPIX.RunLocal is true, so these calls can run with no real session server. Any
 * signature change in WFAPI64 has to be repeated here, because the facade passes the same
 * arguments to both without conversion.
 */
using System;
using System.Runtime.InteropServices;


namespace RaltaRix.Connectors.Citrix.WFAPI
{
	#region WFAPI64

	public class WFAPISim64 : WFAPIInteropBase
	{
		#region WFAPI

		/// <summary>
		/// As in WFAPI64, the server name is explicitly marshalled as an ANSI string pointer.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("Torrovio.WfApi.Simulator.x64.dll", CharSet=System.Runtime.InteropServices.CharSet.Ansi)]
		public static extern UInt64 WFOpenServerA([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)] string pServerName);
      
		[System.Runtime.InteropServices.DllImport("Torrovio.WfApi.Simulator.x64.dll", CharSet=System.Runtime.InteropServices.CharSet.Ansi)]
		public static extern void WFCloseServer(UInt64 hServer);
     
		// NOTE: pBuffer is an array of size pBytesReturned
		[System.Runtime.InteropServices.DllImport("Torrovio.WfApi.Simulator.x64.dll", CharSet=System.Runtime.InteropServices.CharSet.Ansi)]
		public static extern bool WFQuerySessionInformationA(UInt64 hServer, UInt64 SessionId, WF_INFO_CLASS WFInfoClass, ref IntPtr ppBuffer, ref UInt64 pBytesReturned);

		[System.Runtime.InteropServices.DllImport("Torrovio.WfApi.Simulator.x64.dll", CharSet=System.Runtime.InteropServices.CharSet.Ansi)]
		public static extern void WFFreeMemory(IntPtr pMemory);
    
		[System.Runtime.InteropServices.DllImport("Torrovio.WfApi.Simulator.x64.dll", CharSet=System.Runtime.InteropServices.CharSet.Ansi)]
		public static extern UInt64 WFVirtualChannelOpen(UInt64 hServer, UInt64 SessionId, string pVirtualName);

		[System.Runtime.InteropServices.DllImport("Torrovio.WfApi.Simulator.x64.dll", CharSet=System.Runtime.InteropServices.CharSet.Ansi)]
		public static extern bool WFVirtualChannelClose(UInt64 hChannelHandle);
				
		/// <summary>
		/// Reads into a caller-supplied buffer of BufferSize bytes and reports the count as UInt64.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("Torrovio.WfApi.Simulator.x64.dll", CharSet=System.Runtime.InteropServices.CharSet.Ansi)]
		public static extern bool WFVirtualChannelRead(UInt64 hChannelHandle, UInt64 timeOut, IntPtr ppBuffer, UInt64 BufferSize, out UInt64 pBytesRead);
			
		[System.Runtime.InteropServices.DllImport("Torrovio.WfApi.Simulator.x64.dll", CharSet=System.Runtime.InteropServices.CharSet.Ansi)]
		public static extern bool WFVirtualChannelWrite(UInt64 hChannelHandle, IntPtr  pBuffer, UInt64 Length, out UInt64 pBytesWritten);

		#endregion
	}

	#endregion
}
