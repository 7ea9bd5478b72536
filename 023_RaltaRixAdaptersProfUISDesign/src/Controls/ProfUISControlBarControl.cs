using System.ComponentModel;

namespace RaltaRix.Adapters.ProfUIS.Controls
{
	/// <summary>
	/// A Prof-UIS control bar window. The designer says only that its control type inherits from RaltaRix.Adapters.Control.
	/// ProfUISControlBarDesigner names this type as the control it creates. It adds nothing to RaltaRix.Adapters.Controls.Control.
	/// </summary>
	[DesignerCategory("Code")]
	[ToolboxItem(false)]
	public class ProfUISControlBarControl : RaltaRix.Adapters.Controls.Control
	{
	}
}
