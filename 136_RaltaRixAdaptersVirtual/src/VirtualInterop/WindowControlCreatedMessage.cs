/*
 * Value type carrying the handles of a newly created window control and its container, plus the
 * parent's URI, with a ToString for readable logging.
 */
using System;
using Torrovio.Interop;
using Torrovio.Remoting;
using RaltaRix.Adapters.Windows;
using RaltaRix.Interop.External.Windows;

namespace RaltaRix.Adapters.Virtual.VirtualInterop
{
    public struct WindowControlCreatedMessage
    {
        public IpcHandle ContainerHwnd;
        public IpcHandle ControlHwnd;
        public IpcUri ParentUri;

        public override string ToString()
        {
            // Both handles are converted to IntPtr and formatted by WindowHelper; ParentUri is
            // formatted by its own ToString.
            return String.Format("WindowControlCreate: Container: {0}, Control: {1}, Parent uri: {2}", WindowHelper.HwndToString(ContainerHwnd.ToIntPtr()), WindowHelper.HwndToString(ControlHwnd.ToIntPtr()), ParentUri);
        }
    }
}
