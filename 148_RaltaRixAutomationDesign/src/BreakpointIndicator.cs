/*
 * Draws a breakpoint marker on an automation link and offers a context menu to enable, disable or
 * remove it. The breakpoint service and the owning automation come from the link's services. The
 * automation's unique id and the link's part id together identify the breakpoint in every service
 * call. The marker is a fixed 15 by 15 circle, red when active and with a white centre when
 * disabled, and PositionBreakpoint centres it on the link's midpoint.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using RaltaRix;

using RaltaRix.TypeManagement;
using RaltaRix.Design;
using RaltaRix.Automation;
using RaltaRix.Automation.Debugging;
using RaltaRix.Automation.Design.Services;
using RaltaRix.Utils;

using Northwoods.Go;

namespace RaltaRix.Automation.Design
{
	/// <summary>
	/// The indicator cannot be selected, moved, or used to drag its node; it only paints and
	/// supplies a menu.
	/// </summary>
	public class BreakpointIndicator : GoObject, IContextMenuProvider, IChangeNotificationStatus, IDisposable
    {
        #region Properties
        BreakpointStyle mStyle = BreakpointStyle.None;
        AutomationLink mLink;
        IBreakpointService mBreakpointService;
        IDesignComponent mAutomator;

		public BreakpointStyle Style
        {
            get
            {
                return mStyle;
            }
            set
            {
                // Setting the same value returns early, so views are invalidated only on a real
                // change.
                if (mStyle == value)
                    return;

                mStyle = value;
                InvalidateViews();
            }
        }

		#endregion

        #region Construction
        public BreakpointIndicator(AutomationLink link)
		{
			mLink = link ?? throw new ArgumentNullException("link");
            // A missing breakpoint service is tolerated, and the menu handlers then only update
            // Style. A missing automator is not, because its id is needed for every breakpoint
            // call.
            mBreakpointService = link.GetService(typeof(IBreakpointService)) as IBreakpointService;
            mAutomator = link.GetService<IAutomationDesigner>()?.Automator;
			
			if (mAutomator == null)
				throw new ApplicationException("Unable to resolve automation for link.");

			Size = new SizeF((float)15, (float)15);
			this.DragsNode = false;
			this.Movable = false;
			this.Selectable = false;
		}

        public void Dispose()
        {
            mLink = null;
            mBreakpointService = null;
            mAutomator = null;
        }
        #endregion

        #region IChangeNotificationStatus
        /// <summary>
        /// Always returns true for this indicator.
        /// </summary>
        public bool SuppressChangeEvents
        {
            get
            {
                return true;
            }
        }
        #endregion

        #region IContextMenuProvider Members

        public GoContextMenuStrip GetMenu(AutomationDesignerControl view)
        {
            GoContextMenuStrip cm = new GoContextMenuStrip(view);
            // Active offers Disable, Disabled offers Enable and None offers neither; Remove is
            // always offered.
            if (mStyle == BreakpointStyle.Active)
            {
                ToolStripMenuItem dbp = new ToolStripMenuItem("Disable Breakpoint", null, this.DisableItem_Clicked);
                cm.Add(dbp);
            }
            else if (mStyle == BreakpointStyle.Disabled)
            {
                ToolStripMenuItem ebp = new ToolStripMenuItem("Enable Breakpoint", null, this.EnableItem_Clicked);
                cm.Add(ebp);
            }
            ToolStripMenuItem rbp = new ToolStripMenuItem("Remove Breakpoint", null, this.Delete_Clicked);
            cm.Add(rbp);
            return cm;
        }
        #endregion

        #region GoObject members
        public override void Paint(Graphics g, GoView view)
		{
			// Draw it as it should be
			g.FillEllipse(Brushes.Red, Bounds);
			g.DrawEllipse(Pens.White, Bounds);

            if (Style == BreakpointStyle.Disabled)
            {
                // Inset by 2 on each side: with the 15 by 15 size this leaves an 11 by 11 white
                // disc inside the red ring.
                g.FillEllipse(Brushes.White, Bounds.X + 2, Bounds.Y + 2, Bounds.Width - 4, Bounds.Height - 4);
            }
		}

        public void OnShow()
        {

        }

        public void PositionBreakpoint()
        {
            PointF loc = mLink.GetMidPoint();
            // An empty midpoint leaves the marker where it was. Otherwise its top-left is offset
            // by half its size; for example, a midpoint of (100, 40) gives (92.5, 32.5).
            if (loc != PointF.Empty)
            {
                this.Location = new PointF(loc.X - Width / 2, loc.Y - Height / 2);
            }
        }
		#endregion

        #region Event handlers
        private void DisableItem_Clicked(object sender, EventArgs e)
        {
            mBreakpointService?.DisableBreakpoint(mAutomator.UniqueId, mLink.PartID);
            Style = BreakpointStyle.Disabled;
        }
        private void EnableItem_Clicked(object sender, EventArgs e)
        {
            mBreakpointService?.EnableBreakpoint(mAutomator.UniqueId, mLink.PartID);
            Style = BreakpointStyle.Active;
        }
        private void Delete_Clicked(object sender, EventArgs e)
        {
            // Removal only calls the service; Style is left as it was.
            mBreakpointService?.RemoveBreakpoint(mAutomator.UniqueId, mLink.PartID);
        }
		#endregion
	}
}
