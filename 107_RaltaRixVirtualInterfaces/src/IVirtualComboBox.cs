/*
 * Adds only an item count to the list control contract; items and selection come from
 * IVirtualListControl.
 */
using System;
using System.Runtime.InteropServices;

namespace RaltaRix.Virtual.Interfaces
{
    [ComVisible(true)]
    [Guid("DE07E4C0-268E-4ce6-80A8-75FF22EA6CB8")]
    public interface IVirtualComboBox : IVirtualListControl
    {
        int GetCount(ref ObjectUri o);
    }
}
