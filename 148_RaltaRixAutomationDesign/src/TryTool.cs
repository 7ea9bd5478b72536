/*
 * Inserts a try block onto an execution link. As the mouse moves, the links the block would catch
 * are painted red, and a click creates the block and splices it into the picked link.
 * mHighlightedLinks holds the painted set between mouse events.
 */
using System.Drawing;
using System.Windows.Forms;

using Northwoods.Go;

using RaltaRix.Automation.Design;
using RaltaRix.Design;
using RaltaRix.Automation.Design.ConnectionBlocks;

namespace RaltaRix.Automation.Design
{
	/// <summary>
	/// Tool that inserts a try block onto an execution link.
	/// </summary>
	public class TryTool : AutomationTool
	{  
		System.Collections.Generic.List<AutomationLink> mHighlightedLinks = new System.Collections.Generic.List<AutomationLink>();

		public TryTool(GoView view) 
			: base(view)		
		{
		}

		private void UnhighlightLinks()
		{
			foreach (AutomationLink link in mHighlightedLinks)
			{
				// Each link gets its normal style back before the list is cleared, or it would
				// stay red.
				link.SetLineStyle();
				link.Highlight = false;
			}
			mHighlightedLinks.Clear();
		}

		public override void Start()
		{
			View.Cursor = new Cursor(GetType(), @"Images.Try.cur");
		}

		public override void DoMouseMove()
		{
			AutomationLink link = View.PickObject(true,false,LastInput.DocPoint,false) as AutomationLink;
			if (link == null || link.ExecutionLink == false)
			{
				UnhighlightLinks();
				return;
			}

			UnhighlightLinks();
			// Links already caught from the source node are shown; if there are none, only the
			// hovered link is shown.
			mHighlightedLinks.AddRange(TryBlock.GetCaughtLinks(link.SourcePort.ParentNode as IGoNode));
			if (mHighlightedLinks.Count == 0)
				mHighlightedLinks.Add(link);

			foreach (AutomationLink l in mHighlightedLinks)
			{
				l.SetTempLinkColor(Color.Red);
				l.Highlight = true;
			}			
		}

		public override void DoMouseDown()
		{
			AutomationLink link = View.PickObject(true,false,LastInput.DocPoint,false) as AutomationLink;

			// The block is created and added at the click point even when no link is under the
			// pointer.
			System.ComponentModel.IComponent i = AutomationView.DesignerHost.CreateComponent(typeof(TryHost));
			ComponentIdentity id = ExtendedProperty.GetUniqueId(i);			
			TryBlock tryBlock = (TryBlock)AutomationView.AddComponentToDocument(i,id,typeof(TryHost),new System.Reflection.MemberInfo[]{},"",LastInput.ViewPoint,false);

			//test to see whether there is a caught link
			if (link != null && link.ExecutionLink) 
			{				
				UnhighlightLinks();

				link.InsertBlock(tryBlock);
				tryBlock.HighlightLinks();
				
			}
			// A single click always ends the tool.
			StopTool();
		}
	}
}
