using System;
using System.Runtime.InteropServices;
using Torrovio.Remoting;

namespace RaltaRix.Adapters.Virtual.VirtualInterop
{
    /// <summary>
    /// Sent through shared memory when the control at OldUri was replaced by the one at NewUri.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class VirtualControlReplacedMessage
    {
        public IpcUri OldUri;
        public IpcUri NewUri;
    }
}
