/*
 * Suspends painting of a WinForms control by sending WM_SETREDRAW with 0 on construction and
 * re-enables it with 1 on disposal. It can optionally invalidate the control and its children so
 * that changes made while locked get painted. The lock is taken only if the control exists and
 * already has a window handle. Otherwise both construction and Dispose do nothing, so wrapping
 * work in a using block is correct in either case.
 */
using System;
using System.Windows.Forms;
using RaltaRix.Interop.External.Windows;

namespace RaltaRix.Utils
{
    /// <summary>
    /// This class can be used to temporarily lock a control from repainting itself.
    /// It locks the control in its constructor and unlocks it again in it "Dispose()" method which
    /// makes this class especially suitable to be used with the "using" keyword.
    /// There is an additional parameter to specify whether you want the control to be redrawn or
    /// not. If so, the control and all its child controls are invalidated after the lock is
    /// released, so all invalidated regions are processed.
    /// </summary>
    public class ControlRedrawLock : IDisposable
    {
        private Control mControl = null;
        private bool mInvalidateAfterUnlock;
        /// <summary>
        /// Records whether the disable message was actually sent, so Dispose re-enables only a
        /// control it really locked.
        /// </summary>
        private bool mLockEnabled;

        /// <summary>
        /// Creates a lock for the expliclty specified control AND its child controls.
        /// The control will be invalidated after the lock is released to redraw the redrawn stuff.
        /// </summary>
        /// <param name="control">Control to lock.</param>
        public ControlRedrawLock(Control control) : this(control, true)
        {
        }

        /// <summary>
        /// Creates a lock for the expliclty specified control AND its child controls.
        /// <param name="control">Control to lock.</param>
        /// <param name="invalidateAfterUnlock">Whether to invalidate the control after the lock is released.</param>
        /// </summary>
        public ControlRedrawLock(Control control, bool invalidateAfterUnlock)
        {
            mControl = control;
            mInvalidateAfterUnlock = invalidateAfterUnlock;

            // Reading Handle on a control that has no handle would create one; testing
            // IsHandleCreated first avoids that side effect.
            if (mControl != null && mControl.IsHandleCreated)
            {
                User.SendMessage(mControl.Handle, WM.SETREDRAW, 0, IntPtr.Zero);

                mLockEnabled = true;
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Releases the lock from the control.
        /// </summary>
        public void Dispose()
        {
            if (mLockEnabled)
            {
                // Dispose does not clear mLockEnabled, so calling it twice sends the enable
                // message and invalidates twice.
                User.SendMessage(mControl.Handle, WM.SETREDRAW, (IntPtr)1, IntPtr.Zero);

                if (mInvalidateAfterUnlock)
                {
                    // Invalidate(true) also covers child controls. Without it, whatever changed
                    // while redraw was off could stay unpainted until something else repaints.
                    mControl.Invalidate(true);
                }
            }
        }

        #endregion
    }
}
