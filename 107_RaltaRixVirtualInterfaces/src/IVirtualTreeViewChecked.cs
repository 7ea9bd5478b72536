/*
 * Extends the tree view contract with checking a node and reading its checked state as an int.
 */
namespace RaltaRix.Virtual.Interfaces
{
	using System.Runtime.InteropServices;

	[GuidAttribute("38581C55-83A0-48A0-AADE-72EB0EE34885")]
	public interface IVirtualTreeViewChecked : IVirtualTreeView, IVirtualControl
	{
		void CheckNode(ref ObjectUri o, ref TreeNodeId nodeId);
		int GetNodeCheckedState(ref ObjectUri o, ref TreeNodeId nodeId);
	}
}
