using System;

namespace RaltaRix.Adapters.Windows.Design
{
	/// <summary>
	/// Designer for tab control windows.
	/// </summary>
	public class TabStripDesigner : WindowDesigner
	{
		public override Type GetControlType()
		{
			return typeof(RaltaRix.Adapters.Controls.TabStrip);
		}
	}
}
