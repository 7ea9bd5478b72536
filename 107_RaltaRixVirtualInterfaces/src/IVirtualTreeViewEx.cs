/*
 * Extends the tree view contract with only CheckNode, declared with the same signature as in
 * IVirtualTreeViewChecked.
 */
namespace RaltaRix.Virtual.Interfaces
{
	using System.Runtime.InteropServices;

	[GuidAttribute("2FB5E096-1483-4DDB-8ED6-DC0C1C50246C")]
	public interface IVirtualTreeViewEx : IVirtualTreeView, IVirtualControl
	{
		void CheckNode(ref ObjectUri o, ref TreeNodeId nodeId);
	}
}
