/*
 * Gives the rest of the connector a single set of WFAPI calls that picks one of four native
 * bindings at run time: the real or simulator library, chosen by WFAPIX.RunLocal, in the 32-bit or
 * 64-bit form, chosen by pointer size. The 64-bit bindings take the UInt64 handles and sizes as
 * they are. The 32-bit bindings need int arguments, so handles, session ids, timeouts and sizes
 * are narrowed, and counts coming back are widened to UInt64. Each method is a direct pass-through
 * apart from those conversions.
 */
using System;

namespace RaltaRix.Connectors.Citrix.WFAPI
{
	internal static class WFAPI
	{
		/// <summary>
		/// Set once when the type initializes: a pointer size of 8 selects the 64-bit bindings, and
		/// 4 selects the 32-bit ones.
		/// </summary>
		private static readonly bool mIs64Bit = (IntPtr.Size != 4);
		
		public static void WFCloseServer(UInt64 hServer)
		{
			if (mIs64Bit)
			{
				// RunLocal is read on every call, so switching it affects the next call without
				// any reinitialization.
				if (WFAPIX.RunLocal) WFAPISim64.WFCloseServer(hServer);
				else WFAPI64.WFCloseServer(hServer);
			}
			else 
			{
				if (WFAPIX.RunLocal) WFAPISim32.WFCloseServer((int)hServer);
				else WFAPI32.WFCloseServer((int)hServer);
			}
		}
		
		public static void WFFreeMemory(IntPtr pMemory)
		{
			if (mIs64Bit)
			{
				if (WFAPIX.RunLocal) WFAPISim64.WFFreeMemory(pMemory);
				else WFAPI64.WFFreeMemory(pMemory);
			}
			else
			{
				if (WFAPIX.RunLocal) WFAPISim32.WFFreeMemory(pMemory);
				else WFAPI32.WFFreeMemory(pMemory);
			}
		}

		public static UInt64 WFVirtualChannelOpen(UInt64 hServer, UInt64 SessionId, string pVirtualName)
		{
			UInt64 ret;

			if (mIs64Bit)
			{
				if (WFAPIX.RunLocal) ret = WFAPISim64.WFVirtualChannelOpen(hServer, SessionId, pVirtualName);
				else ret = WFAPI64.WFVirtualChannelOpen(hServer, SessionId, pVirtualName);
			}
			else
			{
				// The cast back to UInt64 sign-extends, so an int result of -1 becomes
				// 0xFFFFFFFFFFFFFFFF.
				if (WFAPIX.RunLocal)	ret = (UInt64)WFAPISim32.WFVirtualChannelOpen((int)hServer, (int)SessionId, pVirtualName);
				else ret = (UInt64)WFAPI32.WFVirtualChannelOpen((int)hServer, (int)SessionId, pVirtualName);
			}

			return ret;
		}
		
		public static bool WFVirtualChannelClose(UInt64 hChannelHandle)
		{
			bool ret = false;

			if (mIs64Bit)
			{
				if (WFAPIX.RunLocal) ret = WFAPISim64.WFVirtualChannelClose(hChannelHandle);
				else ret = WFAPI64.WFVirtualChannelClose(hChannelHandle);
			}
			else
			{
				if (WFAPIX.RunLocal) ret = WFAPISim32.WFVirtualChannelClose((int)hChannelHandle);
				else ret = WFAPI32.WFVirtualChannelClose((int)hChannelHandle);
			}

			return ret;
		}
		
		public static bool WFVirtualChannelRead(UInt64 hChannelHandle, UInt64 timeOut, IntPtr ppBuffer, UInt64 BufferSize, out UInt64 pBytesRead)
		{
			bool ret;
			if (mIs64Bit)
			{
				if (WFAPIX.RunLocal) ret = WFAPISim64.WFVirtualChannelRead(hChannelHandle, timeOut, ppBuffer, BufferSize, out pBytesRead);
				else ret = WFAPI64.WFVirtualChannelRead(hChannelHandle, timeOut, ppBuffer, BufferSize, out pBytesRead);
			}
			else
			{	
				// A temporary int is needed because an out int argument cannot bind directly to
				// the UInt64 out parameter.
				int tmpClient;
				if (WFAPIX.RunLocal)
				{
					ret = WFAPISim32.WFVirtualChannelRead((int)hChannelHandle, (int)timeOut, ppBuffer, (int)BufferSize, out tmpClient);
					pBytesRead = (UInt64)tmpClient;
				}
				else
				{
					ret = WFAPI32.WFVirtualChannelRead((int)hChannelHandle, (int)timeOut, ppBuffer, (int)BufferSize, out tmpClient);
					pBytesRead = (UInt64)tmpClient;
				}
			}
			return ret;
		}
		
		public static bool WFVirtualChannelWrite(UInt64 hChannelHandle, IntPtr pBuffer, UInt64 Length, out UInt64 pBytesWritten)
		{
			bool ret;

			if (mIs64Bit)
			{
				if (WFAPIX.RunLocal) ret = WFAPISim64.WFVirtualChannelWrite(hChannelHandle, pBuffer, Length, out pBytesWritten);
				else ret = WFAPI64.WFVirtualChannelWrite(hChannelHandle, pBuffer, Length, out pBytesWritten);
			}
			else
			{
				int tmpClient;
				if (WFAPIX.RunLocal)
				{
					ret = WFAPISim32.WFVirtualChannelWrite((int)hChannelHandle, pBuffer, (int)Length, out tmpClient);
					pBytesWritten = (UInt64)tmpClient;
				}
				else
				{
					ret = WFAPI32.WFVirtualChannelWrite((int)hChannelHandle, pBuffer, (int)Length, out tmpClient);
					pBytesWritten = (UInt64)tmpClient;
				}
			}

			return ret;
		}
		
		public static UInt64 WFOpenServerA(string pServerName)
		{
			UInt64 ret;

			if (mIs64Bit)
			{
				if (WFAPIX.RunLocal) ret = WFAPISim64.WFOpenServerA(pServerName);
				else ret = WFAPI64.WFOpenServerA(pServerName);
			}
			else
			{
				if (WFAPIX.RunLocal)	ret = (UInt64)WFAPISim32.WFOpenServerA(pServerName);
				else ret = (UInt64)WFAPI32.WFOpenServerA(pServerName);
			}

			return ret;
		}
		
		public static bool WFQuerySessionInformationA(UInt64 hServer, UInt64 SessionId, WFAPIInteropBase.WF_INFO_CLASS WFInfoClass, ref IntPtr ppBuffer, ref UInt64 pBytesReturned)
		{
			bool ret;

			if (mIs64Bit)
			{
				if (WFAPIX.RunLocal) ret = WFAPISim64.WFQuerySessionInformationA(hServer, SessionId, WFInfoClass, ref ppBuffer, ref pBytesReturned);
				else ret = WFAPI64.WFQuerySessionInformationA(hServer, SessionId, WFInfoClass, ref ppBuffer, ref pBytesReturned);
			}
			else
			{
				// The incoming byte count is narrowed into an int for the ref call, and the
				// updated value is copied back afterwards.
				int tmpBytes = (int)pBytesReturned;
				if (WFAPIX.RunLocal)
				{
					ret = WFAPISim32.WFQuerySessionInformationA((int)hServer, (int)SessionId, WFInfoClass, ref ppBuffer, ref tmpBytes);
					pBytesReturned = (UInt64)tmpBytes;
				}
				else
				{
					ret = WFAPI32.WFQuerySessionInformationA((int)hServer, (int)SessionId, WFInfoClass, ref ppBuffer, ref tmpBytes);
					pBytesReturned = (UInt64)tmpBytes;
				}
			}

			return ret;
		}
	}
}
