using System;

namespace RaltaRix.Adapters.Windows.Design
{
	/// <summary>
	/// Designer for the items of a context menu; they are captured from the context menu item editor and matched as
	/// menu items are.
	/// </summary>
	public class ContextMenuItemDesigner : MenuItemDesigner
	{
		public override Type GetControlType()
		{
			return typeof(RaltaRix.Adapters.Controls.ContextMenuItem);
		}
	}
}
