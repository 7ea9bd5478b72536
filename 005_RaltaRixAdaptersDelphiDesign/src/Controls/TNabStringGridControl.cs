using System.ComponentModel;

namespace RaltaRix.Adapters.Delphi.Controls
{
	/// <summary>
	/// A Delphi TNabStringGrid (a string grid).
	/// Written for TNabStringGridDesigner, which names this type as the control it creates; the first commit has no class of this
	/// name. It adds nothing to RaltaRix.Adapters.Controls.Grid.
	/// </summary>
	[DesignerCategory("Code")]
	[ToolboxItem(false)]
	public class TNabStringGridControl : RaltaRix.Adapters.Controls.Grid
	{
	}
}
