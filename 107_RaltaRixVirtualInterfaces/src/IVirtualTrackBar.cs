/*
 * Same shape as IVirtualProgressBar: integer minimum and maximum with getters only, a settable
 * value and two IpcAsync events.
 */
using System;
using System.Runtime.InteropServices;

namespace RaltaRix.Virtual.Interfaces
{
    [ComVisible(true)]
    [Guid("E4D0A776-F874-47DF-BCE2-49C3CCE99F50")]
    public interface IVirtualTrackBar : IVirtualControl
    {
        int GetMinimum(ref ObjectUri o);
        int GetMaximum(ref ObjectUri o);
        int GetValue(ref ObjectUri o);
        void SetValue(ref ObjectUri o, int value);

        [IpcAsync]
        event VirtualEventDelegate ValueChanged;
        [IpcAsync]
        event VirtualEventDelegate SliderReleased;
    }
}
