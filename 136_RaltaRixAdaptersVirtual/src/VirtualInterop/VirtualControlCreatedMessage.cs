using System;
using System.Runtime.InteropServices;
using Torrovio.Interop;
using Torrovio.Remoting;

namespace RaltaRix.Adapters.Virtual.VirtualInterop
{
    /// <summary>
    /// Sent through shared memory when a virtual control was created: the container creates the target
    /// of type TargetType for the control's virtual interface under its parent.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public class VirtualControlCreatedMessage
    {
        public IpcHandle ContainerHwnd;
        public IpcUri Uri;
        public IpcUri ParentUri;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
        public string TargetType;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
        public string VirtualInterfaceType;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string NativeType;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string NativeVersion;
    }
}
