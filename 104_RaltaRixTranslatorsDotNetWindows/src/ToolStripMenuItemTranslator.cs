/*
 * Specialises the drop-down item translator for ToolStripMenuItem. It adds the Checked state, two
 * extra forwarded events, and a PerformClick that either opens a submenu or clicks the item with
 * the real mouse. Submenu items are selected, clicked through the base translator, and then have
 * their drop-down shown. Leaf items on a visible owner strip get the cursor moved to their centre
 * and a simulated left click. Subscription and unsubscription run the base version first and then
 * add or remove CheckedChanged and CheckStateChanged.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using RaltaRix.Translators.DotNet.Virtual;
using RaltaRix.Virtual.Interfaces;
using Torrovio.Interop;
using Torrovio.Remoting;

namespace RaltaRix.Translators.DotNet.WindowsForms
{
    /// <summary>
    /// Base wrapper for ToolStripMenuItem.
    /// </summary>
    public class ToolStripMenuItemTranslator : ToolStripDropDownItemTranslator
    {
        /// <summary>
        /// Default constructor for ToolStripMenuItemTranslator
        /// </summary>
        public ToolStripMenuItemTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService) : base(virtualBroker, invokeManagementService)
        {
        }

        /// <summary>
        /// Indicates whether the wrapper supports the requested object type.
        /// </summary>
        /// <param name="o">The requested object type.</param>
        /// <returns>True if the object type is supported; otherwise, false.</returns>
        public override bool Supports(object o)
        {
            // Only ToolStripMenuItem and its subclasses are accepted; null is rejected first.
            if (o == null) return false;
            if (o is System.Windows.Forms.ToolStripMenuItem) return true;
            return false;
        }

        /// <summary>
        /// Determines whether a ToolStripMenuItem is selected.
        /// </summary>
        /// <param name="o">The object.</param>
        /// <returns><b>true</b> if selected; otherwise, <b>false</b>.</returns>
        public override bool GetChecked(ref ObjectUri o)
        {
            // Checked is read directly. An id that does not resolve to a ToolStripMenuItem throws
            // ArgumentNullException for o, even when it resolves to some other ToolStripItem.
            ToolStripMenuItem castItem = Broker.GetObjectFromId(o.Id) as ToolStripMenuItem;
            if (castItem == null) throw new System.ArgumentNullException("o");
            return castItem.Checked;
        }

        /// <summary>
        /// Perform the object 'Click'.
        /// </summary>
        /// <param name="o">The MenuItem object.</param>
        public override void PerformClick(ref ObjectUri o)
        {
            var mi = Broker.GetObjectFromId(o.Id) as ToolStripMenuItem;
            if (mi == null) throw new System.ArgumentNullException("o");

            // Sub-menu items are opened by selecting them, standard MenuItems get clicked:
            if (mi.HasDropDownItems)
            {
                // The order matters: the item is selected first, then clicked through the base
                // translator (which may run asynchronously), and then ShowDropDown opens its
                // drop-down so the child items are displayed.
                mi.Select();
                base.PerformClick(ref o);
                mi.ShowDropDown();
            }
            else
            {
                ToolStrip ownerStrip = mi.Owner;

                // Without an owner strip there is no control to convert coordinates through, and a
                // hidden item cannot be hit by the mouse. Both cases therefore fall back to the
                // base translator's programmatic click.
                if ((ownerStrip == null) || !mi.Visible)
                {
                    base.PerformClick(ref o);
                    return;
                }

                // Sets focus to the MenuStrip (above the selection below)?
                mi.Select();

                // The loop below walks the owner's items in order. isVisible becomes true only
                // when mi itself is reached among the visible items, and the loop stops there.
                bool isVisible = false; // Is the menu item visible?
                int MenuY = 0;

                // Sum the heights of the visible items above this one:
                foreach (ToolStripItem tsi in ownerStrip.Items)
                {
                    if (tsi.Visible)
                    {
                        if (tsi != mi)
                        {
                            MenuY += tsi.Height;
                        }
                        else
                        {
                            isVisible = true;
                            break;
                        }
                    }
                }

                // If mi was not reached among the owner's visible Items, nothing is clicked and
                // only a warning is traced.
                if (!isVisible)
                {
                    ScoutInterop.Trace(Torrovio.Interop.TraceSource.Framework, Torrovio.Interop.TraceLevel.Warning,
                        "ToolStripMenuItemTranslator.PerformClick: Failed to find the MenuItem to be clicked. {0}",
                        mi);
                    return;
                }

                // The click point is the centre of the item's Bounds, converted from owner-strip
                // client coordinates to the screen. For example, Bounds (0,24,120,22) gives client
                // point (60,35), which a strip whose client origin is at screen (300,150) maps to
                // (360,185). Integer division rounds odd sizes down.
                Rectangle boundsRect = mi.Bounds;
                Point p = ownerStrip.PointToScreen(new Point(
                    boundsRect.X + boundsRect.Width / 2,
                    boundsRect.Y + boundsRect.Height / 2));

                ScoutInterop.Trace(Torrovio.Interop.TraceSource.Framework, Torrovio.Interop.TraceLevel.Verbose,
                    "ToolStripMenuItemTranslator.PerformClick: Move cursor to {0}", p);

                // Click:
                Cursor.Position = p;
                // This is a real cursor move and mouse click, so it reaches whatever window is on
                // top at that point. It runs on the calling thread, and this branch never consults
                // the broker's async setting.
                global::Translators.DotNet.Common.Utilities.MouseSimulator.ClickLeftMouseButton(1);
            }
        }

        /// <summary>
        /// Subscribe to the relevant events for this component. Only implement for
        /// wrappers that support eventing. When events are raised, notify CAst by call
        /// broker.ThrowEvent().
        /// </summary>
        /// <param name="o">The object to subscribe to. 
        /// This object will always be of a type supported by the Wrapper.</param>
        public override void SubscribeToEvents(object o)
        {
            // The base subscription runs first; the check handlers are attached only when o is a
            // ToolStripMenuItem.
            base.SubscribeToEvents(o);

            ToolStripMenuItem item = o as ToolStripMenuItem;
            if (item == null) return;

            item.CheckedChanged += new EventHandler(this.OnCheckedChanged);
            item.CheckStateChanged +=new EventHandler(OnCheckStateChanged);
        }

        /// <summary>
        /// Unsubscribe from the relevant events for this component.
        /// </summary>
        /// <param name="o">The object to unsubscribe from.</param>
        public override void UnSubscribeToEvents(object o)
        {
            base.UnSubscribeToEvents(o);

            ToolStripMenuItem item = o as ToolStripMenuItem;
            if (item == null) return;

            // These handlers are removed after the base ones, mirroring subscription. The fresh
            // delegates match the attached ones because they share target and method.
            item.CheckedChanged -= new EventHandler(this.OnCheckedChanged);
            item.CheckStateChanged -= new EventHandler(OnCheckStateChanged);
        }

        /// <summary>
        /// Occurs when the Checked property value changes.
        /// </summary>
        public virtual void OnCheckedChanged(object sender, EventArgs e)
        {
            // OnCheckedChanged and OnCheckStateChanged are public virtual, so subclasses can
            // change the reporting. Each forwards a single event name with the sender's broker id.
            ToolStripMenuItem menuItem = sender as ToolStripMenuItem;
            if (menuItem != null)
            {
                ThrowEvent(Broker.GetIdFromObject(menuItem), "CheckedChanged");
            }
        }

        /// <summary>
        /// Occurs when the CheckState property value changes.
        /// </summary>
        public virtual void OnCheckStateChanged(object sender, EventArgs e)
        {
            ToolStripMenuItem item = sender as ToolStripMenuItem;
            if (item != null)
            {
                ThrowEvent(Broker.GetIdFromObject(item), "CheckStateChanged");
            }
        }
    }
}
