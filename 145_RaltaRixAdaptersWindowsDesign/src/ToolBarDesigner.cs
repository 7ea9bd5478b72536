using System;

namespace RaltaRix.Adapters.Windows.Design
{
	/// <summary>
	/// Designer for tool bar windows.
	/// </summary>
	public class ToolBarDesigner : WindowDesigner
	{
		public override Type GetControlType()
		{
			return typeof(RaltaRix.Adapters.Controls.ToolBar);
		}
	}
}
