/*
 * Declares the COM-visible contract for driving a tree-structured grid: counting rows and columns,
 * reading and writing cells, selecting, clicking and scrolling, and events raised when a cell is
 * clicked, double-clicked or selected. Nearly every member takes an ObjectUri by reference first
 * and a path string last. Because the ObjectUri is passed by ref, callers must hand in a variable,
 * and the implementer may replace it.
 */
namespace RaltaRix.Virtual.Interfaces
{
    using System.Runtime.InteropServices;
    
	/// <summary>
	/// This GUID is the fixed COM identity of the interface, and clients bound to it depend on it
	/// staying unchanged.
	/// </summary>
	[GuidAttribute("C8D0A376-22F7-4109-BA21-4B581248575B")]
	public interface IVirtualTreeGrid : IVirtualGrid, IVirtualControl
	{
		int GetRowCount(ref ObjectUri o, string path);
		int GetColumnCount(ref ObjectUri o, string path);

		string GetSelectedRowPath(ref ObjectUri o);
		string GetSelectedColumnPath(ref ObjectUri o);

		string GetCellValue(ref ObjectUri o, int row, int column, string path);
		string GetColumnHeader(ref ObjectUri o, int column, string path);

		int GetColumnIndexByHeader(ref ObjectUri o, string header, string path);

		void SetCellValue(ref ObjectUri o, int row, int column, string value, string path);
		void ClickCell(ref ObjectUri o, int row, int column, string path);
		void RightClickCell(ref ObjectUri o, int row, int column, string path);
		void DoubleClickCell(ref ObjectUri o, int row, int column, string path);
		void SelectCell(ref ObjectUri o, int row, int column, string path);
        void SelectRow(ref ObjectUri o, int row, bool value, string path);
        void SelectColumn(ref ObjectUri o, int column, bool value, string path);
        void EnsureVisible(ref ObjectUri o, int row, int column, string path);
        void PerformClick(ref ObjectUri o, string menuItem);
		

		event VirtualTreeGridCellEventDelegate TreeGridCellClicked;
        event VirtualTreeGridCellEventDelegate TreeGridCellDoubleClicked;
		event VirtualTreeGridCellEventDelegate TreeGridCellSelected;
	}
}
