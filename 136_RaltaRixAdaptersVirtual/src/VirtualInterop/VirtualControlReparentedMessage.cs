using System;
using System.Runtime.InteropServices;
using Torrovio.Remoting;

namespace RaltaRix.Adapters.Virtual.VirtualInterop
{
    /// <summary>
    /// Sent through shared memory when a virtual control moved under another parent.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class VirtualControlReparentedMessage
    {
        public IpcUri Uri;
        public IpcUri NewParentUri;
    }
}
