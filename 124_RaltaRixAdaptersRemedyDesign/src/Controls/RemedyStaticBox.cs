using System.ComponentModel;

namespace RaltaRix.Adapters.Remedy.Controls
{
	/// <summary>
	/// A box of a BMC Remedy form, worked as a button, as its designer works it.
	/// RemedyStaticBoxDesigner names this type as the control it creates. It adds nothing to RaltaRix.Adapters.Controls.Button.
	/// </summary>
	[DesignerCategory("Code")]
	[ToolboxItem(false)]
	public class RemedyStaticBox : RaltaRix.Adapters.Controls.Button
	{
	}
}
