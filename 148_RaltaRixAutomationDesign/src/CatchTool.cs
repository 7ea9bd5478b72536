/*
 * Tool for placing a catch block on the canvas. While the mouse moves, it shows in red the
 * execution links the block would catch at the pointer, or just the hovered link if none are
 * returned. A click creates a CatchHost component and adds its block at the click point. It then
 * inserts the block into the clicked execution link, if there is one, and stops the tool.
 */
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Drawing2D;
using System.Reflection;
using Northwoods.Go;
using RaltaRix;
using RaltaRix.Design;
using RaltaRix.Automation.Design.ConnectionBlocks;
using RaltaRix.Utils;

namespace RaltaRix.Automation.Design
{
	public class CatchTool : AutomationTool
	{
        /// <summary>
        /// Links currently shown in red; each is restored to its line style and unhighlighted
        /// before the next highlight.
        /// </summary>
        private List<AutomationLink> mHighlightedLinks = new List<AutomationLink>();

		public CatchTool(GoView view) : base(view)
		{
			
		}

        void UnhighlightLinks()
        {
            foreach (AutomationLink link in mHighlightedLinks)
            {
                link.SetLineStyle();
                link.Highlight = false;
            }
            mHighlightedLinks.Clear();
        }

		public override void Start()
		{
			// The cursor is loaded from a manifest resource named relative to this tool type's
			// namespace.
			View.Cursor = new System.Windows.Forms.Cursor(this.GetType(), "Images.Catch.cur");
		}

        public override void DoMouseMove()
        {
            AutomationLink link = View.PickObject(true, false,
				LastInput.DocPoint, false) as AutomationLink;
            
            if (link == null || !link.ExecutionLink)
            {
                UnhighlightLinks();
                return;
            }

            UnhighlightLinks();
            mHighlightedLinks.AddRange(CatchBlock.GetCaughtLinks(link));

            if (mHighlightedLinks.Count == 0)
                mHighlightedLinks.Add(link);

            foreach (AutomationLink link2 in mHighlightedLinks)
            {
                link2.SetTempLinkColor(Color.Red);
                link2.Highlight = true;
            }
        }

		public override void DoMouseDown()
		{
			AutomationLink link = View.PickObject(true, false,
				LastInput.DocPoint, false) as AutomationLink;

			System.ComponentModel.IComponent newComp = AutomationView.DesignerHost.CreateComponent(typeof(CatchHost));
			ComponentIdentity ci = ExtendedProperty.GetUniqueId(newComp);
			CustomConnectionBlock newBlock = (CatchBlock)AutomationView.AddComponentToDocument(
				newComp, ci, typeof(TryHost), new MemberInfo[] {}, "",
				LastInput.ViewPoint, false);

			// Clicking empty space or a data link still adds the block, just without connecting
			// it.
			if (link != null && link.ExecutionLink)
				link.InsertBlock(newBlock);

			this.StopTool();
		}
	}
}
