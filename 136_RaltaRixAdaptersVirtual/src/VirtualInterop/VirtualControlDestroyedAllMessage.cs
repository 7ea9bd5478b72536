using System;
using System.Runtime.InteropServices;
using Torrovio.Interop;

namespace RaltaRix.Adapters.Virtual.VirtualInterop
{
    /// <summary>
    /// Sent through shared memory when all virtual controls of a container window were destroyed.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class VirtualControlDestroyedAllMessage
    {
        public IpcHandle ContainerHwnd;
    }
}
