/*
 * Adds scrolling to VirtualGrid through the broker's scrollable-control interface. Initialize
 * caches that interface from the virtual controls. Every scroll property and method then forwards
 * to it with this target's object id, and positions and limits also pass a ScrollOrientation that
 * picks the horizontal or vertical bar. Nothing is cached between calls, so each read is a fresh
 * broker call.
 */
using System.ComponentModel;
using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Adapters.Virtual.VirtualTargets;
using RaltaRix.Virtual.Interfaces;
using Torrovio.Remoting;

namespace RaltaRix.Adapters.SAP.Targets
{
    /// <summary>
    /// Represents an SAP Grid target.
    /// </summary>
    [Designer("RaltaRix.Adapters.SAP.Design.SapGridDesigner,RaltaRix.Adapters.SAP.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
    public class SapGridTarget : VirtualGrid, IScrollableControlTarget
    {
        /// <summary>
        /// This field stays null until Initialize, so any scroll member used earlier fails on it.
        /// </summary>
        private IVirtualScrollableControl mVirtualScrollable;

        public override void Initialize(IpcUri uri, object[] virtualControls, IVirtualControlContainer container)
        {
            // The interface is set before base.Initialize runs, and the cast throws if the control
            // from GetIVirtualControl lacks IVirtualScrollableControl.
            mVirtualScrollable = (IVirtualScrollableControl)VirtualControl.GetIVirtualControl(virtualControls);
            // mObjectId is inherited from the base class and is passed by ref in every forwarding
            // call in this class.
            base.Initialize(uri, virtualControls, container);
        }

        ///<summary>
        /// Horizontal scroll position	Returns the current horizontal scroll position.
        /// Returns Integer. If a scroll bar does not exist, an error is raised.
        /// On return, the scroll bar is at this item number.
        ///</summary>
        public int HScrollPosition { get { return mVirtualScrollable.GetScrollPosition(ref mObjectId, ScrollOrientation.Horizontal); } set { mVirtualScrollable.SetScrollPosition(ref mObjectId, ScrollOrientation.Horizontal, value); } }

        ///<summary>
        /// Vertical scroll position	Returns the current vertical scroll position.
        /// Returns Integer. If a scroll bar does not exist, an error is raised.
        /// On return, the scroll bar is at this item number.
        ///</summary>
        public int VScrollPosition { get { return mVirtualScrollable.GetScrollPosition(ref mObjectId, ScrollOrientation.Vertical); } set { mVirtualScrollable.SetScrollPosition(ref mObjectId, ScrollOrientation.Vertical, value); } }

        ///<summary>	Returns the highest item number for a horizontal scroll bar.
        ///</summary>
        public int HScrollMaximum { get { return mVirtualScrollable.GetScrollMaximum(ref mObjectId, ScrollOrientation.Horizontal); }}

        ///<summary>	Returns the highest item number for a vertical scroll bar.
        ///</summary>
        public int VScrollMaximum { get { return mVirtualScrollable.GetScrollMaximum(ref mObjectId, ScrollOrientation.Vertical); }}

         ///<summary>	Returns the lowest item number for a horizontal scroll bar.
         ///</summary>
        public int HScrollMinimum { get { return mVirtualScrollable.GetScrollMinimum(ref mObjectId, ScrollOrientation.Horizontal); }}

        ///<summary>	Returns the lowest item number for a vertical scroll bar.
        ///</summary>
        public int VScrollMinimum { get { return mVirtualScrollable.GetScrollMinimum(ref mObjectId, ScrollOrientation.Vertical); }}
        
        ///<summary>	Returns the rectangle that is currently visible in window
        ///</summary>
        public System.Drawing.Rectangle VisiblePanelRectangle { get { return mVirtualScrollable.GetVisiblePanelRectangle(ref mObjectId); } }

        /// <summary>
        /// Scrolld down "nLines" on this window.	
        /// returns nothing, no scroll bars return error
        /// </summary>
        public void ScrollDown(int nLines)
        {
            // The line count goes to the broker unchanged, with no check against the scroll
            // minimum or maximum here, so negative or oversized counts arrive as given.
            mVirtualScrollable.ScrollDown(ref mObjectId, nLines);
        }

        /// <summary>
        /// scrolls up "nLines" on this window	
        /// returns nothing, no scroll bars return error
        /// </summary>
        public void ScrollUp(int nLines) 
        {
            // This is the same forwarding as ScrollDown, and only the broker method differs.
            mVirtualScrollable.ScrollUp(ref mObjectId, nLines);
        }

        /// <summary>
        /// scrolls right "nLines" on this window	
        /// returns nothing, no scroll bars return errors
        /// </summary>
        public void ScrollRight(int nLines) 
        {
            // nLines is forwarded unchanged, just as in the vertical scroll methods.
            mVirtualScrollable.ScrollRight(ref mObjectId, nLines);
        }
        
        /// <summary>
        /// scrolls left "nLines" on this window	
        /// returns nothing, no scroll bars return errors
        /// </summary>
        public void ScrollLeft(int nLines)
        {
            // Setting HScrollPosition or VScrollPosition jumps to an absolute position, whereas
            // these methods move by a count.
            mVirtualScrollable.ScrollLeft(ref mObjectId, nLines);
        }
    }
}
