using System.ComponentModel;

namespace RaltaRix.Adapters.Delphi.Controls
{
	/// <summary>
	/// A Delphi TNabStringGrid (a string grid).
	/// TNabStringGridDesigner names this type as the control it creates. It adds nothing to RaltaRix.Adapters.Controls.Grid.
	/// </summary>
	[DesignerCategory("Code")]
	[ToolboxItem(false)]
	public class TNabStringGridControl : RaltaRix.Adapters.Controls.Grid
	{
	}
}
