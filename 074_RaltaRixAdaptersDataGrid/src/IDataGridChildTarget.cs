using DataGridSharedTypes;
using System.Windows.Forms;

namespace RaltaRix.Adapters.DataGrid
{
	/// <summary>
	/// Interface implemented by the dotnet DataGrid Partner to handle children
	/// functions
	/// </summary>
	public interface IDataGridChildTarget
	{
		/// <summary>
		/// Get the control value for the given row; takes into account the display
		/// format for the control
		/// </summary>
		/// <param name="row"></param>
		/// <returns></returns>
		string GetValue(int row);
	}
}
