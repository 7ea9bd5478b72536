/*
 * Tabs come back as strings; the selected tab is read and set by integer index, and the change
 * event carries IpcAsync.
 */
using System;
using System.Runtime.InteropServices;

namespace RaltaRix.Virtual.Interfaces
{
    [ComVisible(true)]
    [Guid("9EF3872A-79B1-428f-88B8-3D8F7F994B32")]
    public interface IVirtualTabStrip : IVirtualControl
    {
        string[] GetTabs(ref ObjectUri o);
        int GetSelectedIndex(ref ObjectUri o);
        void SetSelectedIndex(ref ObjectUri o, int value);

        [IpcAsync]
        event VirtualEventDelegate SelectedIndexChanged;
    }
}
