using System.Drawing;
using Northwoods.Go;

namespace RaltaRix.Automation.Design
{
	/// <summary>
	/// A flash overlay drawn over the connection blocks the autopilot selected: a filled rectangle of the theme's
	/// overlay colour over the given bounds, not selectable and not saved with the document.
	/// </summary>
	public class AutopilotSelectionOverlay : GoRectangle
	{
		public AutopilotSelectionOverlay(RectangleF bounds, Color color)
		{
			Bounds = bounds;
			Pen = null;
			Brush = new SolidBrush(color);
			Selectable = false;
		}
	}
}
