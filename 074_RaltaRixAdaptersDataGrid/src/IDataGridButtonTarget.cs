using DataGridSharedTypes;

namespace RaltaRix.Adapters.DataGrid
{
	/// <summary>
	/// Interface implemented by the dotnet DataGrid Partner to handle button
	/// control functions.
	/// </summary>
	public interface IDataGridButtonTarget
	{
		/// <summary>
		/// Perform the action associated with clicking the button.
		/// </summary>
		void PerformButtonClick();
	}
}
