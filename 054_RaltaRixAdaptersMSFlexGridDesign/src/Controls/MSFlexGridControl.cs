using System.ComponentModel;

namespace RaltaRix.Adapters.MSFlexGrid.Controls
{
	/// <summary>
	/// A Microsoft flex grid (MSFlexGrid).
	/// Written for MSFlexGridDesigner, which names this type as the control it creates; the first commit has no class of this
	/// name. It adds nothing to RaltaRix.Adapters.Controls.Grid.
	/// </summary>
	[DesignerCategory("Code")]
	[ToolboxItem(false)]
	public class MSFlexGridControl : RaltaRix.Adapters.Controls.Grid
	{
	}
}
