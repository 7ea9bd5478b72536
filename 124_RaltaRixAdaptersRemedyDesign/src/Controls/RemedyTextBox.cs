using System.ComponentModel;

namespace RaltaRix.Adapters.Remedy.Controls
{
	/// <summary>
	/// A text field of a BMC Remedy form.
	/// RemedyTextBoxDesigner names this type as the control it creates. It adds nothing to RaltaRix.Adapters.Controls.TextBox.
	/// </summary>
	[DesignerCategory("Code")]
	[ToolboxItem(false)]
	public class RemedyTextBox : RaltaRix.Adapters.Controls.TextBox
	{
	}
}
