using System;

namespace RaltaRix.Adapters.Windows.Design
{
	/// <summary>
	/// Designer for check box windows.
	/// </summary>
	public class CheckBoxDesigner : WindowDesigner
	{
		public override Type GetControlType()
		{
			return typeof(RaltaRix.Adapters.Controls.CheckBox);
		}
	}
}
