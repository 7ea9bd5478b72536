/*
 * Holds the collapsed state for a collapse handle drawn from code and leaves the painting to
 * subclasses. A click flips the state through SetCollapsedState when the view allows resizing.
 * SetCollapsedState raises Collapsed or Expanded and lets a handler cancel the change. Mouse enter
 * and leave track hover for painting.
 */
using Northwoods.Go;
using System;
using System.Drawing;

namespace RaltaRix.Automation.Design.ConnectionBlocks
{
    /// <summary>
    /// A base class to collapsable node collapse handles created from code.
    /// </summary>
    public abstract class CustomCollapseHandle : GoObject, IMouseEnterLeave, IStyleable
    {
        private bool mMouseInObject;

        protected CustomCollapseHandle() : base() { }

        public bool IsCollapsed { get; private set; }

        public event System.ComponentModel.CancelEventHandler Collapsed;

        public event System.ComponentModel.CancelEventHandler Expanded;

        public abstract void UpdateStyle();

        public abstract void ResetSize();

        /// <summary>
        /// Does nothing when the state is unchanged. The new state is set before the event fires,
        /// so handlers see it. A cancel restores the previous value and skips the repaint. Example:
        /// on an expanded handle, SetCollapsedState(true) raises Collapsed, and if a handler sets
        /// Cancel, IsCollapsed returns to false.
        /// </summary>
        public void SetCollapsedState(bool collapsed)
        {
            if (collapsed == IsCollapsed)
                return;

            IsCollapsed = collapsed;

            if (IsCollapsed)
            {
                var ce = new System.ComponentModel.CancelEventArgs(false);

                if (Collapsed != null)
                {
                    Collapsed(this, ce);
                    if (ce.Cancel)
                    {
                        IsCollapsed = !collapsed;
                        return;
                    }
                }
            }
            else
            {
                var ce = new System.ComponentModel.CancelEventArgs(false);

                if (Expanded != null)
                {
                    Expanded(this, ce);
                    if (ce.Cancel)
                    {
                        IsCollapsed = !collapsed;
                        return;
                    }
                }
            }

            InvalidateViews();
        }

        /// <summary>
        /// Collapse or expand the block when handle is clicked so long as the resize action is allowed.
        /// </summary>
        /// <param name="evt"></param>
        /// <param name="view"></param>
        /// <returns></returns>
        public override bool OnSingleClick(GoInputEventArgs evt, GoView view)
        {
            if (view == null)
                throw new ArgumentNullException("view");

            // When the view disallows resizing, the click is reported as unhandled and the state
            // stays as it is.
            if (!view.CanResizeObjects())
                return false;

            SetCollapsedState(!IsCollapsed);

            return base.OnSingleClick(evt, view);
        }

        public override void Paint(Graphics g, GoView view)
        {
            // Passes the current state and the hover flag to PaintHandle. OnMouseEnter and
            // OnMouseLeave set that flag and both invalidate the views, so the hover look is
            // redrawn.
            PaintHandle(g, view, IsCollapsed, mMouseInObject);
        }

        protected abstract void PaintHandle(Graphics g, GoView view, bool isCollapsed, bool mouseInObject);

        #region IMouseEnterLeave Members

        public void OnMouseEnter()
        {
            mMouseInObject = true;
            InvalidateViews();
        }

        public void OnMouseLeave(object enteringObject)
        {
            mMouseInObject = false;
            InvalidateViews();
        }

        #endregion
    }
}
