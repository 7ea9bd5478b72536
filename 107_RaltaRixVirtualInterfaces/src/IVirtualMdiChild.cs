/*
 * Window-state contract for a child form: minimize, maximize, restore, close, move, resize, form
 * ordering queries and IpcAsync activation events.
 */
using System;
using System.Runtime.InteropServices;

namespace RaltaRix.Virtual.Interfaces
{
    [ComVisible(true)]
    [Guid("BF1DDFD6-63B6-4a70-B9AA-F03BCB7D4DF0")]
    public interface IVirtualMdiChild : IVirtualControl
    {
        bool IsMinimized(ref ObjectUri o);
        bool IsMaximized(ref ObjectUri o);
        void Close(ref ObjectUri o);
        void Maximize(ref ObjectUri o);
        void Minimize(ref ObjectUri o);
        void Restore(ref ObjectUri o);
        void Move(ref ObjectUri o, int x, int y);
        void Resize(ref ObjectUri o, int width, int height);
        /// <summary>
        /// Takes x, y, width and height together in one call.
        /// </summary>
        void MoveAndResize(ref ObjectUri o, int x, int y, int width, int height);
        /// <summary>
        /// These return ObjectUri values, which can be passed straight back as the o argument of
        /// any member here.
        /// </summary>
        ObjectUri GetFormAbove(ref ObjectUri o);
        ObjectUri GetFormBelow(ref ObjectUri o);
        ObjectUri GetActiveForm(ref ObjectUri o);

        [IpcAsync]
        event VirtualEventDelegate Activated;
        [IpcAsync]
        event VirtualEventDelegate Closing;
        [IpcAsync]
        event VirtualEventDelegate Deactivated;
    }
}
