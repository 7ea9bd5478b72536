/*
 * Extends IVirtualPanel with one call that invokes a menu item named by a string.
 */
using System;
using System.Runtime.InteropServices;

namespace RaltaRix.Virtual.Interfaces
{
    [ComVisible(true)]
    [Guid("3C82F5F8-3F89-4227-A0D5-CC6F319F6EAD")]
    public interface IVirtualContextMenuPanel : IVirtualPanel
    {
        void InvokeMenuItem(ref ObjectUri o, string menu);
    }
}
