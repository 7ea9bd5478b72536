using System;

namespace RaltaRix.Adapters.Windows.Design
{
	/// <summary>
	/// Designer for list view windows.
	/// </summary>
	public class ListViewDesigner : WindowDesigner
	{
		public override Type GetControlType()
		{
			return typeof(RaltaRix.Adapters.Controls.ListView);
		}
	}
}
