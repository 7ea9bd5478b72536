using System.ComponentModel;

namespace RaltaRix.Adapters.MSHFlexGrid.Controls
{
	/// <summary>
	/// A Microsoft hierarchical flex grid (MSHFlexGrid).
	/// MSHFlexGridDesigner names this type as the control it creates. It adds nothing to RaltaRix.Adapters.Controls.Grid.
	/// </summary>
	[DesignerCategory("Code")]
	[ToolboxItem(false)]
	public class MSHFlexGridControl : RaltaRix.Adapters.Controls.Grid
	{
	}
}
