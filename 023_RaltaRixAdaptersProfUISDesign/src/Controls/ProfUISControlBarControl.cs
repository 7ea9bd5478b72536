using System.ComponentModel;

namespace RaltaRix.Adapters.ProfUIS.Controls
{
	/// <summary>
	/// A Prof-UIS control bar window. The designer says only that its control type inherits from RaltaRix.Adapters.Control.
	/// Written for ProfUISControlBarDesigner, which names this type as the control it creates; the first commit has no class of this
	/// name. It adds nothing to RaltaRix.Adapters.Controls.Control.
	/// </summary>
	[DesignerCategory("Code")]
	[ToolboxItem(false)]
	public class ProfUISControlBarControl : RaltaRix.Adapters.Controls.Control
	{
	}
}
