/*
 * Adds reading of a tree node's checked state as an integer, either from the whole view using a
 * native node handle or directly from a node object.
 */
namespace RaltaRix.Adapters.Targets
{
	using System;

	/// <summary>
	/// Interface that provides programmatic access to a checkable TreeNode framework node.
	/// </summary>
	[NormalizedEventsNameAttribute("Tree View Checked")]
	public interface ITreeViewCheckedTarget
		: ITreeViewTarget
	{
        #region Methods
        int GetNodeCheckedState( IntPtr nodeHandle );
        #endregion
	}

	public interface ITreeViewCheckedTargetNode
		: ITreeViewTargetNode
	{
        int GetNodeCheckedState();
	}
}
