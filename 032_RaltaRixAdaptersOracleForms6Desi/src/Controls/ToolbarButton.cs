using System.ComponentModel;

namespace RaltaRix.Adapters.OracleForms6.Controls
{
	/// <summary>
	/// A button of an Oracle Forms 6 toolbar.
	/// Written for OracleForms6ToolbarButtonDesigner, which names this type as the control it creates; the first commit has no class of this
	/// name. It adds nothing to RaltaRix.Adapters.Controls.Button.
	/// </summary>
	[DesignerCategory("Code")]
	[ToolboxItem(false)]
	public class ToolbarButton : RaltaRix.Adapters.Controls.Button
	{
	}
}
