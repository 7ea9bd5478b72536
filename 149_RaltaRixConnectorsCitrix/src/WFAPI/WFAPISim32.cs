/*
 * Declares the simulator library with the same 32-bit signatures as WFAPI32: int handles, session
 * ids, timeouts and sizes, and ANSI strings. The WFAPI facade routes here when pointers are 4
 * bytes and WFAPIX.RunLocal is true, so these calls can run with no real session server. The
 * signatures must stay identical to WFAPI32, because the facade applies the same conversions to
 * both.
 */
using System;
using System.Runtime.InteropServices;


namespace RaltaRix.Connectors.Citrix.WFAPI
{
	#region WFAPI32

	public class WFAPISim32 : WFAPIInteropBase
	{
		#region WFAPI

		/// <summary>
		/// Returns an int server handle, which the facade widens to UInt64.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("Torrovio.WfApi.Simulator.x32.dll", CharSet=System.Runtime.InteropServices.CharSet.Ansi)]
		public static extern int WFOpenServerA(string pServerName);
      
		[System.Runtime.InteropServices.DllImport("Torrovio.WfApi.Simulator.x32.dll", CharSet=System.Runtime.InteropServices.CharSet.Ansi)]
		public static extern void WFCloseServer(int hServer);
     
		// NOTE: pBuffer is an array of size pBytesReturned
		[System.Runtime.InteropServices.DllImport("Torrovio.WfApi.Simulator.x32.dll", CharSet=System.Runtime.InteropServices.CharSet.Ansi)]
		public static extern bool WFQuerySessionInformationA(int hServer, int SessionId, WF_INFO_CLASS WFInfoClass, ref IntPtr ppBuffer, ref int pBytesReturned);
    
		[System.Runtime.InteropServices.DllImport("Torrovio.WfApi.Simulator.x32.dll", CharSet=System.Runtime.InteropServices.CharSet.Ansi)]
		public static extern void WFFreeMemory(IntPtr pMemory);

		[System.Runtime.InteropServices.DllImport("Torrovio.WfApi.Simulator.x32.dll", CharSet=System.Runtime.InteropServices.CharSet.Ansi)]
		public static extern int WFVirtualChannelOpen(int hServer, int SessionId, string pVirtualName);

		[System.Runtime.InteropServices.DllImport("Torrovio.WfApi.Simulator.x32.dll", CharSet=System.Runtime.InteropServices.CharSet.Ansi)]
		public static extern bool WFVirtualChannelClose(int hChannelHandle);
			
		/// <summary>
		/// The bytes read come back through an int, which the facade widens to UInt64 for its
		/// callers.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("Torrovio.WfApi.Simulator.x32.dll", CharSet=System.Runtime.InteropServices.CharSet.Ansi)]
		public static extern bool WFVirtualChannelRead(int hChannelHandle, int timeOut, IntPtr ppBuffer, int BufferSize, out int pBytesRead);
			
		[System.Runtime.InteropServices.DllImport("Torrovio.WfApi.Simulator.x32.dll", CharSet=System.Runtime.InteropServices.CharSet.Ansi)]
		public static extern bool WFVirtualChannelWrite(int hChannelHandle, IntPtr  pBuffer, int Length, out int pBytesWritten);
			
		#endregion
	}
	#endregion
}
