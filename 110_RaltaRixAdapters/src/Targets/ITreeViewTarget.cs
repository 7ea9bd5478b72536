/*
 * Exposes a tree view and its nodes. The view gives access to its root node list, the selected
 * node, bulk expand and collapse operations, and click and selection events. Each node exposes its
 * path, state, children and parent. A node can be expanded, clicked, selected or checked, and can
 * return per-column values.
 */
namespace RaltaRix.Adapters.Targets
{
	using System;
	using System.Collections;
	using System.Collections.Generic;

	/// <summary>
	/// Interface that provides programmatic access to a TreeView framework node.
	/// </summary>
	[NormalizedEventsNameAttribute("Tree View")]
	public interface ITreeViewTarget
		: IControlTarget
	{
		/// <summary>
		/// ListType marks the untyped IList as holding ITreeViewTargetNode items; the node-level
		/// Nodes list below uses the same marker.
		/// </summary>
		[RaltaRix.Design.ListType( typeof( ITreeViewTargetNode ) )]
		IList Nodes{ get; }
		ITreeViewTargetNode SelectedNode{ get; }
		#region Methods
		void CollapseAll();
		void ExpandAll();
		void ExpandAllSync( int timeout );
        /// <summary>
        /// The view-level CheckNode picks its node by native handle and returns nothing, while the
        /// node-level CheckNode acts on itself and returns a bool.
        /// </summary>
        void CheckNode( IntPtr nodeHandle );
        #endregion
        #region Events
        event TreeViewTargetEventHandler NodeClicked;
        event TreeViewTargetEventHandler NodeDoubleClicked;
        event TreeViewTargetEventHandler NodeSelected;
		#endregion
	}

	public interface ITreeViewTargetNode
    {
        string[] FullPath { get; }
        bool IsExpanded { get; }
        bool IsSelected { get; }
        [RaltaRix.Design.ListType( typeof( ITreeViewTargetNode ) )]
        IList Nodes { get; }
        ITreeViewTargetNode Parent { get; }
        string Text { get; }

        void Collapse();
		void CollapseAll();
		void EnsureVisible();
		void Expand();
		void Expand( int timeout );
		void ExpandAll();
		void ExpandAllSync( int timeout );
		void PerformClick();
		void PerformDoubleClick();
		void PerformClick( int x, int y );
		void PerformDoubleClick( int x, int y );
		void ShowContextMenu();
		void Select();
		void PerformRightClick();
		bool CheckNode();

        /// <summary>
        /// A column value can be read either by column index or by column name.
        /// </summary>
        string GetValue( int column );
        string GetValue( string columnName );
	}
}
