using DataGridSharedTypes;
using System.Windows.Forms;

namespace RaltaRix.Adapters.DataGrid
{
	/// <summary>
	/// Interface implemented by the dotnet DataGrid Partner to handle combo list
	/// functions
	/// </summary>
	public interface IDataGridComboBoxTarget
	{
		/// <summary>
		/// Returns the number of items in the list
		/// </summary>
		int Count { get; }
		/// <summary>
		/// The index of the item selected
		/// </summary>
		int SelectedIndex { get; set; }

		/// <summary>
		/// Get the item displayed at the given index from the list
		/// </summary>
		/// <param name="row"></param>
		/// <returns></returns>
		string GetDisplayValue(int row);

		/// <summary>
		/// Set the item displayed at the given index in the list
		/// </summary>
		/// <param name="value"></param>
		/// <param name="row"></param>
		void SetDisplayValue(int row,string value);

		/// <summary>
		/// Give a delimited of the items in the list
		/// </summary>
		/// <returns></returns>
		string DescribeData();

		/// <summary>
		/// Set the list item by matching a string, return the selected index.
		/// </summary>
		/// <param name="strSearchValue"></param>
		/// <returns></returns>
		int SelectItemByText(string strSearchValue);

		/// <summary>
		/// Set the list item by matching an expression, return the selected index.
		/// </summary>
		/// <param name="strExpression"></param>
		/// <returns></returns>
		int SelectItemByExpression(string strExpression);

		/// <summary>
		/// Returns a calculated value from the underlying DataWindow if one is being used.
		/// </summary>
		/// <param name="strExpression"></param>
		/// <returns></returns>
		string DataWindowDescribe(string strExpression);
	}
}
