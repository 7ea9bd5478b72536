using DataGridSharedTypes;

namespace RaltaRix.Adapters.DataGrid
{
	/// <summary>
	/// Interface implemented by the dotnet DataGrid Partner to handle radiobutton
	/// control functions.
	/// </summary>
	public interface IDataGridRadioButtonTarget
	{
		/// <summary>
		/// Select radio button by value
		/// </summary>
		void SelectItemByText(int row,string strText);

		/// <summary>
		/// Select radio button by value
		/// </summary>
		void SelectItemByName(int row,string strName);

		/// <summary>
		/// Get selected value
		/// </summary>
		string SelectedItem(int row);

		/// <summary>
		/// Get selected index
		/// </summary>
		int SelectedIndex(int row);
	}
}
