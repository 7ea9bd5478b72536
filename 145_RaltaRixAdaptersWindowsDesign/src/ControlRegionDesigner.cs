using System;
using System.Drawing;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters.Windows.Targets;

namespace RaltaRix.Adapters.Windows.Design
{
	/// <summary>
	/// Designer for the regions of a control (the days of a calendar and the like). Regions are added from the
	/// control region editor of their control, not by pointing at them; the control finds them by their rectangle.
	/// </summary>
	public class ControlRegionDesigner : InterrogationTargetDesigner
	{
		public override Type GetControlType()
		{
			return typeof(RaltaRix.Adapters.Windows.Controls.ControlRegion);
		}

		/// <summary>A region is not picked by pointing at it.</summary>
		public override IInterrogationTargetDesigner GetDesignerAtPoint(Point pt, string mode)
		{
			return null;
		}

		/// <summary>Flashes the region's frame as a window designer flashes its window.</summary>
		public override void FlashHighlight()
		{
			for (int i = 0; i < 10; i++)
			{
				System.Threading.Thread.Sleep(100);
				Invert();
				System.Threading.Thread.Sleep(100);
				Invert();
			}
		}

		/// <summary>The region's rectangle is kept relative to its control's window.</summary>
		protected override void Invert()
		{
			ControlRegion region = (ControlRegion)Target;
			InterrogationHelper.Invert(region.Parent.Handle, region.Rectangle);
		}

		protected override bool AllowSelection(string mode)
		{
			return false;
		}
	}
}
