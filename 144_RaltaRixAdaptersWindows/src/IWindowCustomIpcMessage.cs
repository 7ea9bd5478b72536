/*
 * Exposes the window handle that a custom IPC message belongs to.
 */
using Torrovio.Interop;
using System;

namespace RaltaRix.Adapters.Windows
{
    public interface IWindowCustomIpcMessage
    {
        IntPtr WindowHandle { get; }
    }
}
