/*
 * Extends IVirtualTabStrip with per-tab queries by index; CloseTab returns a bool result.
 */
using System;
using System.Runtime.InteropServices;

namespace RaltaRix.Virtual.Interfaces
{
    [ComVisible(true)]
    [Guid("CD5D868D-883E-4DC7-A4B4-064E7F918701")]
    public interface IVirtualTabStripEx : IVirtualTabStrip
    {
        bool TabContainsIcon(ref ObjectUri o, int tabIndex);

        bool CloseTab(ref ObjectUri o, int tabIndex);
    }
}
