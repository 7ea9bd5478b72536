using System;

namespace RaltaRix.Adapters.Windows.Design
{
	/// <summary>
	/// Designer for forms.
	/// </summary>
	public class FormDesigner : FormBaseDesigner
	{
		public override Type GetControlType()
		{
			return typeof(RaltaRix.Adapters.Controls.Form);
		}
	}
}
