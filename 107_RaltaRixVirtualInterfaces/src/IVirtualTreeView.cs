/*
 * Declares the COM-visible contract for inspecting and driving a tree view: querying node state
 * and text, expanding, collapsing, selecting, clicking, and events for clicks, selection and
 * structural changes. Nodes are named by TreeNodeId values passed by reference. GetSelectedNode
 * and GetChildren return such ids, so a caller can walk the tree downward by passing each returned
 * id back in.
 */
namespace RaltaRix.Virtual.Interfaces
{
	using System.Runtime.InteropServices;

	[GuidAttribute("50C4653B-1F12-4fd3-9116-8D877CC19974")]
	public interface IVirtualTreeView : IVirtualControl
	{
		bool IsNodeExpanded(ref ObjectUri o, ref TreeNodeId nodeId);
		bool IsNodeSelected(ref ObjectUri o, ref TreeNodeId nodeId);

		TreeNodeId GetSelectedNode(ref ObjectUri o);
		string GetNodeText(ref ObjectUri o, ref TreeNodeId nodeId);

		void Collapse(ref ObjectUri o, ref TreeNodeId nodeId);
		void EnsureVisible(ref ObjectUri o, ref TreeNodeId nodeId);
		void Expand(ref ObjectUri o, ref TreeNodeId nodeId);
		void PerformClick(ref ObjectUri o, ref TreeNodeId nodeId);
		void PerformDoubleClick(ref ObjectUri o, ref TreeNodeId nodeId);
		void PerformRightClick(ref ObjectUri o, ref TreeNodeId nodeId);
		void ShowContextMenu(ref ObjectUri o, ref TreeNodeId nodeId);
		void Select(ref ObjectUri o, ref TreeNodeId nodeId);
		TreeNodeId[] GetChildren(ref ObjectUri o, ref TreeNodeId nodeId);

		/// <summary>
		/// These variants take x and y coordinates along with the node.
		/// </summary>
		void PerformClickXY(ref ObjectUri o, ref TreeNodeId nodeId, int x, int y);
		void PerformDoubleClickXY(ref ObjectUri o, ref TreeNodeId nodeId, int x, int y);
		void PerformRightClickXY(ref ObjectUri o, ref TreeNodeId nodeId, int x, int y);

		event VirtualTreeEventDelegate NodeClicked;
		event VirtualTreeEventDelegate NodeDoubleClicked;
		event VirtualTreeEventDelegate NodeSelected;
		event VirtualTreeStructureEventDelegate NodeChildAdded;
		event VirtualTreeStructureEventDelegate NodeChildRemoved;
		event VirtualTreeStructureEventDelegate NodesChanged;
	}
}
