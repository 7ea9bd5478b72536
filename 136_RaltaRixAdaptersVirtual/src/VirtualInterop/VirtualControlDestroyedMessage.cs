using System;
using System.Runtime.InteropServices;
using Torrovio.Interop;
using Torrovio.Remoting;

namespace RaltaRix.Adapters.Virtual.VirtualInterop
{
    /// <summary>
    /// Sent through shared memory when a virtual control was destroyed: the container destroys its target.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class VirtualControlDestroyedMessage
    {
        public IpcHandle ContainerHwnd;
        public IpcUri Uri;
    }
}
