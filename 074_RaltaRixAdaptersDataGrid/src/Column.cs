using System.Drawing;
using System.Windows.Forms;

namespace RaltaRix.Adapters.DataGrid
{
	/// <summary>
	/// Base class of the DataGrid's typed columns (TextBoxColumn, ListBoxColumn, RadioButtonColumn): a child of
	/// the grid, whose target each column narrows to its own kind through GetAllowedTargetType.
	/// Written for those columns, which derive from it; the first commit has no class of this name.
	/// </summary>
	[ToolboxBitmap(typeof(Panel))]
	public class Column : DataGridChild
	{
	}
}
