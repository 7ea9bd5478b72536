/*
 * Reads and sets a DateTime value; unlike most events here, ValueChanged carries no IpcAsync
 * marker.
 */
using System;
using System.Runtime.InteropServices;

namespace RaltaRix.Virtual.Interfaces
{
    [ComVisible(true)]
    [Guid("D53A0023-444C-4303-9DAF-0D7E54CADDBD")]
    public interface IVirtualDateTimePicker : IVirtualControl
    {
        DateTime GetValue(ref ObjectUri o);
        void SetValue(ref ObjectUri o, DateTime value);
        event VirtualEventDelegate ValueChanged;
    }
}
