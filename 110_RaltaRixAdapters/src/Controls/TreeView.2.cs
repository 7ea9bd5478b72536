using System;
using System.Xml.Serialization;
using RaltaRix.Adapters.Targets;
using RaltaRix.Diagnostics;
using RaltaRix.TypeManagement;

namespace RaltaRix.Adapters.Controls
{
    public class TreeNode
    {

        private TreeView mView;
        private ITreeViewTargetNode mNode;

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TreeNode"/> class.
        /// </summary>
        /// <param name="view">The TreeView that this node is displayed in.</param>
        /// <param name="node">The target node.</param>
        /// <remarks>
        /// Do not construct these explicitly.  
        /// </remarks>
        public TreeNode(TreeView view, ITreeViewTargetNode node)
        {
            mView = view;
            mNode = node;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the path to the node.
        /// </summary>        
        [MemberVisibility(MemberVisibilityLevel.Internal)]
        public virtual string FullPath
        {
            get
            {
                mView.VerifyTreeViewTarget();
                return string.Join(mView.PathSeparator.ToString(), mNode.FullPath);
            }
        }


        /// <summary>
        /// Gets a value indicating whether this node is expanded.
        /// </summary>
        /// <value>If the <see cref="TreeNode"/> is expanded, this property returns true. If not, this property returns false.</value>
        [MemberVisibility(MemberVisibilityLevel.Internal)]
        public virtual bool IsExpanded
        {
            get
            {
                mView.VerifyTreeViewTarget();
                return mNode.IsExpanded;
            }
        }





        /// <summary>
        /// Gets a value indicating whether the <see cref="TreeNode"/> is in the selected state.
        /// </summary>
        /// <value></value>
        [MemberVisibility(MemberVisibilityLevel.Internal)]
        public virtual bool IsSelected
        {
            get
            {
                mView.VerifyTreeViewTarget();
                return mNode.IsSelected;
            }
        }

		/// <summary>
		/// Gets the TreeNode's child or descendant nodes.
		/// </summary>
		/// <value></value>
		[MemberVisibility(MemberVisibilityLevel.PublicOptional)]
        public virtual TreeNode[] Nodes
        {
            get
            {
				mView.VerifyTreeViewTarget();
                return mView.CreateNodeArray(mNode.Nodes);
            }
        }

		/// <summary>
		/// Gets the parent tree node of the current node.
		/// </summary>
		/// <value>
		/// A <see cref="TreeNode"/> representing the parent of the current node.
		/// </value>
		[MemberVisibility(MemberVisibilityLevel.Internal)]
        public virtual TreeNode Parent
        {
            get
            {
                mView.VerifyTreeViewTarget();
                return new TreeNode(mView, mNode.Parent);
            }
        }

        /// <summary>
        /// Gets current TreeNode's label.
        /// </summary>
        /// <value></value>
        /// <returns>The text displayed in the tree node. If this node is unnamed, this property returns an empty string.</returns>
        [MemberVisibility(MemberVisibilityLevel.PublicOptional)]
        public virtual string Text
        {
            get
            {
                mView.VerifyTreeViewTarget();
                return mNode.Text;
            }
        }

        /// <summary>
        /// Gets the number of child nodes assigned to this node.
        /// </summary>
        /// <value>The number of nodes assigned to the <see cref="TreeNode.Nodes"/> collection.</value>
        [MemberVisibility(MemberVisibilityLevel.Internal)]
        public virtual int Count
        {
            get { return Nodes.Length; }
        }

        /// <summary>
        /// Gets a value indicating whether the node has child tree nodes.
        /// </summary>
        /// <value>This property returns true if this node has child tree nodes; otherwise false.</value>
        [MemberVisibility(MemberVisibilityLevel.Internal)]
        public virtual bool HasChildren
        {
            get { return (Count > 0); }
        }

        #endregion
        #region Methods

        /// <summary>
        /// Collapses current TreeNode.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Internal)]
        public virtual void Collapse()
        {
            mView.VerifyTreeViewTarget();
            mNode.Collapse();
        }

        /// <summary>
        /// Collapses the TreeNode and all its child nodes.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Internal)]
        public virtual void CollapseAll()
        {
            mView.VerifyTreeViewTarget();
            mNode.CollapseAll();
        }
        /// <summary>
        /// Ensures that the current node is visible.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Internal)]
        public virtual void EnsureVisible()
        {
            mView.VerifyTreeViewTarget();
            mNode.EnsureVisible();
        }
        /// <summary>
        /// Expands the current node.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Internal)]
        public virtual void Expand()
        {
            mView.VerifyTreeViewTarget();
            mNode.Expand();
        }

        /// <summary>
        /// Expands the current node and waits for the timeout if expansion was triggered.
        /// </summary>
        /// <param name="timeout">The amount of time to wait in milliseconds if expansion was triggered.</param>
        [MemberVisibility(MemberVisibilityLevel.Internal)]
        public virtual void Expand(int timeout)
        {
            mView.VerifyTreeViewTarget();
            mNode.Expand(timeout);
        }

        /// <summary>
        /// Expands the current node and all its child nodes.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Internal)]
        public virtual void ExpandAll()
        {
            mView.VerifyTreeViewTarget();
            mNode.ExpandAll();
        }

   		/// <summary>
		/// Directs the control to expand the current node (and all descendants) and wait no longer than the specified amount of time for the expansion operation to complete.
		/// </summary>
		/// <param name="timeout">Number of milliseconds to wait for the current node expansion to complete.</param>
        [MemberVisibility(MemberVisibilityLevel.Internal)]
        public virtual void ExpandAll(int timeout)
        {
            mView.VerifyTreeViewTarget();
            mNode.ExpandAllSync(timeout);
        }


        /// <summary>
        /// Raises the Click event on the associated <see cref="TreeNode"/>.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Internal)]
        public virtual void PerformClick()
        {
            mView.VerifyTreeViewTarget();
            mNode.PerformClick();
        }

        /// <summary>
        /// Raises the DoubleClick event on the associated <see cref="TreeNode"/>.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Internal)]
        public virtual void PerformDoubleClick()
        {
            mView.VerifyTreeViewTarget();
            mNode.PerformDoubleClick();
        }

        /// <summary>
        /// Issues a left-click mouse command on the visual representation of the associated <see cref="TreeNode"/>
        /// </summary>
        /// <param name="x">The x coordinate of the <see cref="TreeView"/> to be clicked</param>
        /// <param name="y">The y coordinate of the <see cref="TreeView"/> to be clicked</param>
        [MemberVisibility(MemberVisibilityLevel.Internal)]
        public virtual void PerformClick(int x, int y)
        {
            mView.VerifyTreeViewTarget();
            mNode.PerformClick(x, y);
        }

        /// <summary>
        /// Issues a left-click double-click mouse command on the visual representation of the associated <see cref="TreeNode"/>
        /// </summary>
        /// <param name="x">The x coordinate of the <see cref="TreeView"/> to be clicked</param>
        /// <param name="y">The y coordinate of the <see cref="TreeView"/> to be clicked</param>
        [MemberVisibility(MemberVisibilityLevel.Internal)]
        public virtual void PerformDoubleClick(int x, int y)
        {
            mView.VerifyTreeViewTarget();
            mNode.PerformDoubleClick(x, y);
        }

        /// <summary>
        /// Selects this node.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.PublicOptional)]
        public virtual void Select()
        {
            mView.VerifyTreeViewTarget();
            mNode.Select();
        }

        /// <summary>
        /// Shows the Context Menu of this node.
        /// </summary>
        public virtual void ShowContextMenu()
        {
            mView.VerifyTreeViewTarget();
            mNode.ShowContextMenu();
        }

        /// <summary>
        /// Performs a right-click on the associated <see cref="TreeNode"/>.
        /// </summary>
        public virtual void PerformRightClick()
        {
            mView.VerifyTreeViewTarget();
            mNode.PerformRightClick();
        }




		/// <summary>
		/// Toggles the expansion state of the node. (i.e., Expanded or Collapsed).
		/// </summary>
		[MemberVisibility(MemberVisibilityLevel.Internal)]
		public virtual void Toggle()
		{
			if (IsExpanded)
			{
				Collapse();
			}
			else
			{
				Expand();
			}
		}

		/// <summary>
		/// Converts the current value of this instance to its equivalent <see cref="String"/> representation.  
		/// <para>(Overrides <see cref="Object.ToString()"/>.)</para>
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
            mView.VerifyTreeViewTarget();
            return mNode.Text;
		}
		#endregion

        #region Check Methods


        public virtual bool CheckNode()
        {
            mNode.CheckNode();
            return true;
        }

        public virtual int GetNodeCheckedState()
        {
            // This will only work if the node is a checked node. 
            ITreeViewCheckedTargetNode node = mNode as ITreeViewCheckedTargetNode;
            return node == null ? -1 : node.GetNodeCheckedState();
        }

        #endregion

        #region Column-based

        /// <summary>
        /// Returns the node's secondary value identified by column index.
        /// </summary>
        /// <param name="column">The secondary column that a value is requested for.</param>
        /// <returns>The value for the node in the secondary column identified.</returns>
        public string GetValue(int column)
        {
            mView.VerifyTreeViewTarget();
            return mNode.GetValue(column);
        }

        /// <summary>
        /// Returns the column node value identified by column name.
        /// </summary>
        /// <param name="columnName">The name of the secondary column to get the value for.</param>
        /// <returns>The value for the node in the secondary column identified.</returns>
        public string GetValue(string columnName)
        {
            mView.VerifyTreeViewTarget();
            return mNode.GetValue(columnName);
        }

        #endregion

    }

    /// <summary>
    /// Provides data for events related to a <see cref="TreeView"/> instance.
    /// </summary>
    /// <seealso cref="TreeNode"/>
    /// <seealso cref="TreeView"/>
    public class TreeViewEventArgs : EventArgs
    {
        private TreeNode mNode;

        /// <summary>
        /// Initializes a new instance of the <see cref="TreeViewEventArgs"/> class.
        /// </summary>
        /// <param name="node">The tree view node affected by the event.</param>
        public TreeViewEventArgs(TreeNode node)
        {
            mNode = node;
        }

        /// <summary>
        /// Gets the tree view node affected by the event.
        /// </summary>
        public TreeNode Node
        {
            get { return mNode; }
        }
    }
}
