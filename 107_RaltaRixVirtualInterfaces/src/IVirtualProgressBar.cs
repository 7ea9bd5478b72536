/*
 * Integer value with readable minimum and maximum; only the value has a setter, and both events
 * carry IpcAsync.
 */
using System;
using System.Runtime.InteropServices;

namespace RaltaRix.Virtual.Interfaces
{
    [ComVisible(true)]
    [Guid("4277CB2C-E2CB-4970-B83C-2FED2A3D440D")]
    public interface IVirtualProgressBar : IVirtualControl
    {
        int GetMinimum(ref ObjectUri o);
        int GetMaximum(ref ObjectUri o);
        int GetValue(ref ObjectUri o);
        void SetValue(ref ObjectUri o, int value);

        [IpcAsync]
        event VirtualEventDelegate ValueChanged;
        [IpcAsync]
        event VirtualEventDelegate MaximumValueReached;
    }
}
