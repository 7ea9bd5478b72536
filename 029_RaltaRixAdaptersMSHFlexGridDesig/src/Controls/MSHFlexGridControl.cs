using System.ComponentModel;

namespace RaltaRix.Adapters.MSHFlexGrid.Controls
{
	/// <summary>
	/// A Microsoft hierarchical flex grid (MSHFlexGrid).
	/// Written for MSHFlexGridDesigner, which names this type as the control it creates; the first commit has no class of this
	/// name. It adds nothing to RaltaRix.Adapters.Controls.Grid.
	/// </summary>
	[DesignerCategory("Code")]
	[ToolboxItem(false)]
	public class MSHFlexGridControl : RaltaRix.Adapters.Controls.Grid
	{
	}
}
