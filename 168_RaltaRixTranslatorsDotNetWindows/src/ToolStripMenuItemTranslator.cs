using System;
using System.Windows.Forms;
using RaltaRix.Virtual.Interfaces;
using RaltaRix.Translators.DotNet.Virtual;
using Torrovio.Interop;
using Torrovio.Remoting;
using System.Drawing;
using Translators.DotNet.Common.Utilities;

namespace RaltaRix.Translators.DotNet.WindowsForms
{
    public class ToolStripMenuItemTranslator : ToolStripDropDownItemTranslator
    {        

        #region constructor
        public ToolStripMenuItemTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService)
            : base(virtualBroker, invokeManagementService)
        {
        }
        #endregion

        public override bool Supports(object o)
        {
            if (o == null)
            {
                return false;
            }

            if (o is ToolStripMenuItem)
            {
                return true;
            }

            return false;
        }

        public override bool GetChecked(ref ObjectUri o)
        {
            ToolStripMenuItem control = Broker.GetObjectFromId(o.Id) as ToolStripMenuItem;
            if (control == null)
                throw new ArgumentNullException("o");
            return control.Checked;
        }

        public override void PerformClick(ref ObjectUri o)
        {
            ToolStripMenuItem control = Broker.GetObjectFromId(o.Id) as ToolStripMenuItem;
            if (control == null)
                throw new ArgumentNullException("o");

            // Pass the parent controls (the base MenuStripItem types) their version of the PerformClick before doing these steps.
            if (control.HasDropDownItems)
            {
                control.Select();
                base.PerformClick(ref o);
                control.ShowDropDown();
            }
            else
            {
                ToolStrip parent = control.Owner;
                if (parent == null || !control.Visible)
                {
                    base.PerformClick(ref o);
                    return;
                }

                // Select the control so that it is active.
                control.Select();

                // Determine the menu's position within the parent control.
                bool foundMenu = false;
                int yOffset = 0;
                foreach (ToolStripItem item in parent.Items)
                {
                    if (item.Visible)
                    {
                        if (item != control)
                            yOffset += item.Height;
                        else
                        {
                            foundMenu = true;
                            break;
                        }
                    }
                }

                if (!foundMenu)
                {
                    ScoutInterop.Trace(TraceSource.WindowsTranslators, TraceLevel.Warning, "ToolStripMenuItemTranslator.PerformClick: Failed to find the MenuItem to be clicked. {0}", control);
                    return;
                }

                // Compute a point in the center of the menu item.
                Rectangle menuBounds = control.Bounds;
                Point pointInMenu = parent.PointToScreen(new Point(menuBounds.X + menuBounds.Width / 2, menuBounds.Y + menuBounds.Height / 2));

                // Move the mouse to the calculated point in the menu.
                ScoutInterop.Trace(TraceSource.WindowsTranslators, TraceLevel.Medium, "ToolStripMenuItemTranslator.PerformClick: Move cursor to {0}", pointInMenu);
                Cursor.Position = pointInMenu;

                // Left click the mouse.
                MouseSimulator.ClickLeftMouseButton(1);
            }
        }

        public override void SubscribeToEvents(object o)
        {
            base.SubscribeToEvents(o);
            ToolStripMenuItem item = o as ToolStripMenuItem;
            if (item == null)
                return;
            item.CheckedChanged += new EventHandler(OnCheckedChanged);
            item.CheckStateChanged += new EventHandler(OnCheckStateChanged);
        }

        public override void UnSubscribeToEvents(object o)
        {
            base.UnSubscribeToEvents(o);
            ToolStripMenuItem item = o as ToolStripMenuItem;
            if (item == null)
                return;
            item.CheckedChanged -= new EventHandler(OnCheckedChanged);
            item.CheckStateChanged -= new EventHandler(OnCheckStateChanged);
        }

        #region event handlers

        public virtual void OnCheckedChanged(object sender, System.EventArgs e)
        {
            ToolStripMenuItem control = sender as ToolStripMenuItem;
            if (control != null)
                ThrowEvent(Broker.GetIdFromObject(control), "CheckedChanged");
        }

        public virtual void OnCheckStateChanged(object sender, System.EventArgs e)
        {
            ToolStripMenuItem control = sender as ToolStripMenuItem;
            if (control != null)
                ThrowEvent(Broker.GetIdFromObject(control), "CheckStateChanged");
        }

        #endregion
    }
}
