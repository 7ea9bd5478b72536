/*
 * Scroll contract with no base interface: position, minimum and maximum are read per
 * ScrollOrientation, and four calls scroll by a line count.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace RaltaRix.Virtual.Interfaces
{
    [ComVisible(true)]
    [Guid("5F8A9B55-BEFB-4EB3-9DF3-9CB0959EBB86")]
    public interface IVirtualScrollableControl
    {
        void SetScrollPosition(ref ObjectUri o, ScrollOrientation nOrientation, int nPostion);
        int GetScrollPosition(ref ObjectUri o, ScrollOrientation nOrientation);
        void ScrollDown(ref ObjectUri o, int nLines);
        void ScrollUp(ref ObjectUri o, int nLines);
        void ScrollRight(ref ObjectUri o, int nLines);
        void ScrollLeft(ref ObjectUri o, int nLines);
        int GetScrollMaximum(ref ObjectUri o, ScrollOrientation nOrientation);
        int GetScrollMinimum(ref ObjectUri o, ScrollOrientation nOrientation);
        /// <summary>
        /// Returns a System.Drawing Rectangle; its parameter is named mObjectId but is the same
        /// ObjectUri as o elsewhere.
        /// </summary>
        Rectangle GetVisiblePanelRectangle(ref ObjectUri mObjectId);
    }
}
