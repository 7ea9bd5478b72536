/*
 * Adds path-qualified reading and writing of a cell's checked state, addressed by row, column and
 * path as in the tree grid.
 */
namespace RaltaRix.Virtual.Interfaces
{
    using System.Runtime.InteropServices;

	[GuidAttribute("F8898BC5-0270-4C16-A404-D6D9FFA7099C")]
	public interface IVirtualTreeGridCellCheckBox : IVirtualGridCellCheckBox, IVirtualControl
	{
		bool GetCheckedPath(ref ObjectUri o, int row, int column, string path);
		void SetCheckedPath(ref ObjectUri o, int row, int column, bool value, string path);
	}
}
