using System.ComponentModel;

namespace RaltaRix.Adapters.MSFlexGrid.Controls
{
	/// <summary>
	/// A Microsoft flex grid (MSFlexGrid).
	/// MSFlexGridDesigner names this type as the control it creates. It adds nothing to RaltaRix.Adapters.Controls.Grid.
	/// </summary>
	[DesignerCategory("Code")]
	[ToolboxItem(false)]
	public class MSFlexGridControl : RaltaRix.Adapters.Controls.Grid
	{
	}
}
