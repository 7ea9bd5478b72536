using System;

namespace RaltaRix.Adapters.Windows.Design
{
	/// <summary>
	/// Designer for combo box windows.
	/// </summary>
	public class ComboBoxDesigner : WindowDesigner
	{
		public override Type GetControlType()
		{
			return typeof(RaltaRix.Adapters.Controls.ComboBox);
		}
	}
}
