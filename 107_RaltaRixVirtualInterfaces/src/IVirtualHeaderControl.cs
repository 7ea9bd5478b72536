/*
 * Adds clicking a header, chosen by its integer column index, to IVirtualControl.
 */
using System;
using System.Runtime.InteropServices;

namespace RaltaRix.Virtual.Interfaces
{
    [ComVisible(true)]
    [Guid("4544DA53-4914-465F-9681-09AB9A853B65")]
    public interface IVirtualHeaderControl : IVirtualControl
    {
        void ClickHeader(ref ObjectUri o, int column);
    }
}
