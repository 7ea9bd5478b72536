using System.ComponentModel;

namespace RaltaRix.Adapters.Remedy.Controls
{
	/// <summary>
	/// A radio button of a BMC Remedy form.
	/// RemedyRadioButtonDesigner names this type as the control it creates. It adds nothing to RaltaRix.Adapters.Controls.RadioButton.
	/// </summary>
	[DesignerCategory("Code")]
	[ToolboxItem(false)]
	public class RemedyRadioButton : RaltaRix.Adapters.Controls.RadioButton
	{
	}
}
