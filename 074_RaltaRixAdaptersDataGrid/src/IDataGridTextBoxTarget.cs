using System;
using DataGridSharedTypes;
using System.Windows.Forms;

namespace RaltaRix.Adapters.DataGrid
{
	/// <summary>
	/// Interface implemented by the dotnet DataGrid Partner to handle TextBox functions
	/// </summary>
	public interface IDataGridTextBoxTarget
	{
		/// <summary>
		/// Returns the TextBox Text String for the specified row
		/// </summary>
		/// <param name="row"></param>
		/// <returns></returns>
		string GetText(int row);

		/// <summary>
		/// Returns the TextBox Text String for the specified row
		/// </summary>
		/// <param name="row"></param>
		/// <param name="length"></param>
		/// <returns></returns>
		string GetText(int row, int length);

		/// <summary>
		/// Sets the value of the TextBox in the specified row
		/// </summary>
		/// <param name="value"></param>
		/// <param name="row"></param>
		void SetText(int row, string value);
	}
}
