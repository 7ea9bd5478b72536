/*
 * Base list contract: items come as strings, one selected index is read and set by position, and
 * SelectedIndexChanged carries IpcAsync.
 */
using System;
using System.Runtime.InteropServices;

namespace RaltaRix.Virtual.Interfaces
{
    [ComVisible(true)]
    [Guid("33912E16-7741-4306-BB6B-CBA6FE7EDFE1")]
    public interface IVirtualListControl : IVirtualControl
    {
        string[] GetItems(ref ObjectUri o);
        int GetSelectedIndex(ref ObjectUri o);
        void SetSelectedIndex(ref ObjectUri o, int index);

        [IpcAsync]
        event VirtualEventDelegate SelectedIndexChanged;
    }
}
