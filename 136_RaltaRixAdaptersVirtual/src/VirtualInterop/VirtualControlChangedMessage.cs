using System;
using System.Runtime.InteropServices;
using Torrovio.Remoting;

namespace RaltaRix.Adapters.Virtual.VirtualInterop
{
    /// <summary>
    /// Sent through shared memory when a virtual control changed so that its target must be read again.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class VirtualControlChangedMessage
    {
        public IpcUri Uri;
    }
}
