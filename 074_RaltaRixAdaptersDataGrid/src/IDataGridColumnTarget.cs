using DataGridSharedTypes;

namespace RaltaRix.Adapters.DataGrid
{
	/// <summary>
	/// Interface implemented by the dotnet DataGrid Partner to handle column functions
	/// </summary>
	public interface IDataGridColumnTarget
	{
		/// <summary>
		/// Get the column value for the given row
		/// </summary>
		/// <param name="row"></param>
		/// <returns></returns>
		string GetValue(int row);
		/// <summary>
		/// Set the column value for the given row
		/// </summary>
		/// <param name="row"></param>
		/// <param name="value"></param>
		void SetValue(int row, string value);
	}
}
