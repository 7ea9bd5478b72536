using System;
using System.Runtime.InteropServices;
using Torrovio.Remoting;

namespace RaltaRix.Adapters.Virtual.VirtualInterop
{
    /// <summary>
    /// Sent through shared memory when a virtual control raised an event whose JSON arguments fit the
    /// message (up to JsonArgsSize - 1 characters); larger ones go in a VirtualControlRaiseEventDynamicMessage.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public class VirtualControlRaiseEventMessage
    {
        public const int JsonArgsSize = 512;

        public IpcUri Uri;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string EventName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = JsonArgsSize)]
        public string JsonArgs;
    }
}
