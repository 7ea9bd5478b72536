using System;

namespace RaltaRix.Adapters.Windows.Design
{
	/// <summary>
	/// Designer for text box windows.
	/// </summary>
	public class TextBoxDesigner : WindowDesigner
	{
		public override Type GetControlType()
		{
			return typeof(RaltaRix.Adapters.Controls.TextBox);
		}
	}
}
