/*
 * Window-level target that is also a logical container. It reports whether it is minimized or
 * maximized, and it can close, move and resize itself and refresh its menu items. It can also
 * reach the form below it, the form above it, and the active form for a prototype.
 */
using System;
using System.ComponentModel;

namespace RaltaRix.Adapters.Targets
{
    /// <summary>
    /// Interface for FormTarget and IE TabSet
    /// </summary>
    public interface IFormBaseTarget : IControlTarget, ILogicalContainer
    {
        bool IsMinimized { get; }
        bool IsMaximized { get; }
        void Close();
        void Maximize();
        void Minimize();
        void Restore();
        /// <summary>
        /// Move takes top before left and Resize takes width before height; MoveAndResize takes all
        /// four in that same order.
        /// </summary>
        void Move(int new_top, int new_left);
        void Resize(int new_width, int new_height);
        void MoveAndResize(int new_top, int new_left, int new_width, int new_height);
        IMenuItemTarget[] RefreshMenuItems();
        IFormBaseTarget GetFormBelow();
        IFormBaseTarget GetFormAbove();
        IFormBaseTarget GetActiveForm(ICloneableControl prototype);

        event EventHandler Activated;
        /// <summary>
        /// Closing is a CancelEventHandler, so its handlers receive a Cancel flag.
        /// </summary>
        event CancelEventHandler Closing;
        event EventHandler Deactivated;
        event EventHandler GotForeground;
        event EventHandler LostForeground;
        event FormLostFocusEventHandler FormLostFocus;
    }
}
