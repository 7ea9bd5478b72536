using System;

namespace RaltaRix.Adapters.Windows.Design
{
	/// <summary>
	/// Designer for rich edit windows.
	/// </summary>
	public class RichEditDesigner : WindowDesigner
	{
		public override Type GetControlType()
		{
			return typeof(RaltaRix.Adapters.Controls.RichTextBox);
		}
	}
}
