using System.ComponentModel;

namespace RaltaRix.Adapters.OracleForms6.Controls
{
	/// <summary>
	/// A grid (multi-record block) of an Oracle Forms 6 form.
	/// Written for OracleForms6GridDesigner, which names this type as the control it creates; the first commit has no class of this
	/// name. It adds nothing to RaltaRix.Adapters.Controls.Grid.
	/// </summary>
	[DesignerCategory("Code")]
	[ToolboxItem(false)]
	public class Grid : RaltaRix.Adapters.Controls.Grid
	{
	}
}
