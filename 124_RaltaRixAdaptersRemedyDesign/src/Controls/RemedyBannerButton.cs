using System.ComponentModel;

namespace RaltaRix.Adapters.Remedy.Controls
{
	/// <summary>
	/// A button of a BMC Remedy form's banner.
	/// RemedyBannerButtonDesigner names this type as the control it creates. It adds nothing to RaltaRix.Adapters.Controls.Button.
	/// </summary>
	[DesignerCategory("Code")]
	[ToolboxItem(false)]
	public class RemedyBannerButton : RaltaRix.Adapters.Controls.Button
	{
	}
}
