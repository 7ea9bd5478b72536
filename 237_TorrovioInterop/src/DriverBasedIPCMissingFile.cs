using System;
using Microsoft.Win32.SafeHandles;
using System.Runtime.InteropServices;

namespace Torrovio.Interop
{
   /// <summary>
   /// Callback for messages received over the driver based IPC channels
   /// </summary>
   public delegate void DriverBasedIPCCallbackDelegate( uint uiChannelId, IntPtr pUserObject, [In] IntPtr pMessageBuffer, [In] uint szMessageSize );
}
