/*
 * Extends the grid target to hierarchical grids. Every cell, row and column operation takes a path
 * string that names a tree level as well as its indices. The selected row and column are reported
 * as paths. Click, double-click and selection events report the row, column and path in
 * TreeGridEventArgs.
 */
namespace RaltaRix.Adapters.Targets
{
	/// <summary>
	/// Interface that provides programmatic access to a TreeGrid framework object.
	/// </summary>
	[NormalizedEventsNameAttribute("Tree Grid")]
	public interface ITreeGridTarget : IGridTarget
	{
		#region Properties
		string SelectedRowPath{ get; }
		string SelectedColumnPath { get; }
		#endregion

		#region Methods
		/// <summary>
		/// Each method pairs its numbers with a path string, matching the Path carried by
		/// TreeGridEventArgs for the events below.
		/// </summary>
		int GetRowCount(string path);
		int GetColumnCount(string path);
		string GetCellValue(int row, int column, string path);
		string GetColumnHeader(int column, string path);
		int GetColumnIndexByHeader(string header, string path);
		void SetCellValue(int row, int column, string value, string path);
		void ClickCell(int row, int column, string path);
		void DoubleClickCell(int row, int column, string path);
		void RightClickCell(int row, int column, string path);
		void SelectCell(int row, int column, string path);
		void SelectRow(int row, bool value, string path);
		void SelectColumn(int column, bool value, string path);
		void EnsureVisible(int row, int column, string path);
		void PerformClick(string menuItem);
		#endregion

		#region Events
        event TreeGridTargetEventHandler TreeGridCellClicked;
        event TreeGridTargetEventHandler TreeGridCellDoubleClicked;
        event TreeGridTargetEventHandler TreeGridCellSelected;
		#endregion
	}

	/// <summary>
	/// Does not inherit from ITreeGridTarget, so a target supports check-box cells only if it
	/// implements this interface separately.
	/// </summary>
	public interface ITreeGridCellCheckBoxTarget
	{
		bool GetChecked(int row, int column, string path);
		void SetChecked(int row, int column, bool value, string path);
	}
}
