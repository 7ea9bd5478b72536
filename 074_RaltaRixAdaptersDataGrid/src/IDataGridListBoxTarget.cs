using DataGridSharedTypes;
using System.Windows.Forms;

namespace RaltaRix.Adapters.DataGrid
{
	/// <summary>
	/// Interface implemented by the dotnet DataGrid Partner to handle ListBox functions
	/// </summary>
	public interface IDataGridListBoxTarget
	{
		/// <summary>
		/// Returns the number of items in the list
		/// </summary>
		int Count { get; }
		/// <summary>
		/// Get and set the selected item in the list
		/// </summary>
		int SelectedIndex { get; set; }

		/// <summary>
		/// Get the item displayed at the given index from the list
		/// </summary>
		/// <param name="row"></param>
		/// <returns></returns>
		string GetDisplayValue(int row);

		/// <summary>
		/// Give a delimited list of the items in the list
		/// </summary>
		/// <returns></returns>
		string DescribeData();

		/// <summary>
		/// Set the list item by matching a string
		/// </summary>
		/// <param name="strSearchValue"></param>
		/// <returns></returns>
		int SelectItemByText(string strSearchValue);
	}
}
