using DataGridSharedTypes;

namespace RaltaRix.Adapters.DataGrid
{
	/// <summary>
	/// Interface implemented by the dotnet DataGrid Partner to handle checkbox
	/// control functions.
	/// </summary>
	public interface IDataGridCheckBoxTarget
	{
		/// <summary>
		/// Check or uncheck the check box for the given row (if the column is not 
		/// disabled for the row)
		/// </summary>
		/// <param name="row"></param>
		/// <param name="check"></param>
		void Check(int row, bool check);
		/// <summary>
		/// Returns flag whether the check box cell is checked for the given row
		/// </summary>
		/// <param name="row"></param>
		/// <returns></returns>
		bool IsChecked(int row);
	}
}
