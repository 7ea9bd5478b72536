using System;

namespace RaltaRix.Adapters.Windows.Design
{
	/// <summary>
	/// Designer for list box windows.
	/// </summary>
	public class ListBoxDesigner : WindowDesigner
	{
		public override Type GetControlType()
		{
			return typeof(RaltaRix.Adapters.Controls.ListBox);
		}
	}
}
