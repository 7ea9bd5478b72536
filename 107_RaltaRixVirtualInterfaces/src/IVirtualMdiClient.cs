/*
 * Arranges child windows with three void calls: horizontal tiling, vertical tiling or cascading.
 */
using System;
using System.Runtime.InteropServices;

namespace RaltaRix.Virtual.Interfaces
{
    [ComVisible(true)]
    [Guid("C01F3667-BC40-4845-B435-C435142F0F53")]
    public interface IVirtualMdiClient : IVirtualControl
    {
        void TileChildrenHorizontally(ref ObjectUri o);
        void TileChildrenVertically(ref ObjectUri o);
        void CascadeChildren(ref ObjectUri o);
    }
}
