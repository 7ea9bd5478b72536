/*
 * Adds a PerformClick overload that takes a menu path string.
 */
using System;
using System.Runtime.InteropServices;

namespace RaltaRix.Virtual.Interfaces
{
    [ComVisible(true)]
    [Guid("38446B48-3D8D-4EFE-9966-B647DC85C920")]
    public interface IVirtualMenuBar : IVirtualControl
    {
        void PerformClick(ref ObjectUri o, string path);
    }
}
