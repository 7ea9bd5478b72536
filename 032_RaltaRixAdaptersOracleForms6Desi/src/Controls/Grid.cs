using System.ComponentModel;

namespace RaltaRix.Adapters.OracleForms6.Controls
{
	/// <summary>
	/// A grid (multi-record block) of an Oracle Forms 6 form.
	/// OracleForms6GridDesigner names this type as the control it creates. It adds nothing to RaltaRix.Adapters.Controls.Grid.
	/// </summary>
	[DesignerCategory("Code")]
	[ToolboxItem(false)]
	public class Grid : RaltaRix.Adapters.Controls.Grid
	{
	}
}
