using System.ComponentModel.Design;

namespace RaltaRix.Controls.Design.Data
{
	/// <summary>
	/// The designer of a <see cref="RaltaRix.Controls.Data.TableView"/> component.
	/// </summary>
	public class TableViewDesigner : ComponentDesigner
	{
	}
}
