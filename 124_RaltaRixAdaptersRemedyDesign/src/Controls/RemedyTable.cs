using System.ComponentModel;

namespace RaltaRix.Adapters.Remedy.Controls
{
	/// <summary>
	/// A table field of a BMC Remedy form.
	/// RemedyTableDesigner names this type as the control it creates. It adds nothing to RaltaRix.Adapters.Controls.Grid.
	/// </summary>
	[DesignerCategory("Code")]
	[ToolboxItem(false)]
	public class RemedyTable : RaltaRix.Adapters.Controls.Grid
	{
	}
}
