/*
 * Extends IVirtualControl with a UInt64 window handle, next to the int handle that GetWindowHandle
 * returns.
 */
using System;
using System.Runtime.InteropServices;

namespace RaltaRix.Virtual.Interfaces
{
    [ComVisible(true)]
    [Guid("41496A76-6572-433d-A387-397B0E795751")]
    public interface IVirtualControlWindowHost : IVirtualControl
    {
        UInt64 GetWindowHwnd(ref ObjectUri o);
    }
}
