using System.ComponentModel;

namespace RaltaRix.Adapters.OracleForms6.Controls
{
	/// <summary>
	/// A button of an Oracle Forms 6 toolbar.
	/// OracleForms6ToolbarButtonDesigner names this type as the control it creates. It adds nothing to RaltaRix.Adapters.Controls.Button.
	/// </summary>
	[DesignerCategory("Code")]
	[ToolboxItem(false)]
	public class ToolbarButton : RaltaRix.Adapters.Controls.Button
	{
	}
}
