using System.ComponentModel;

namespace RaltaRix.Adapters.Remedy.Controls
{
	/// <summary>
	/// A drop-down list of a BMC Remedy form.
	/// RemedyDropDownListDesigner names this type as the control it creates. It adds nothing to RaltaRix.Adapters.Controls.ComboBox.
	/// </summary>
	[DesignerCategory("Code")]
	[ToolboxItem(false)]
	public class RemedyDropDownList : RaltaRix.Adapters.Controls.ComboBox
	{
	}
}
