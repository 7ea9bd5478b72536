/*
 * Adapts a tree view reached through an IPC proxy of IVirtualTreeView to the ITreeViewTarget
 * interface. InitializeVirtual must run first. It builds the object id and the proxy, and then
 * SubscribeToEvents copies the whole remote node tree into local VirtualTreeNode objects. It also
 * listens for child-added and child-removed notifications to keep that local copy in sync.
 * Selection lookups and click events find nodes by TreeNodeId in this cached tree. The click,
 * double-click and select events hook the proxy lazily, only while at least one local handler
 * exists. VirtualTreeNode sends every query and action to the proxy using the tree's object id and
 * its own node id, and it loads its children recursively when constructed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Resources;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Reflection.Emit;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Adapters.Targets;
using RaltaRix.Collections;
using RaltaRix.Diagnostics;
using RaltaRix;
using RaltaRix.Design;
using RaltaRix.Virtual.Interfaces;
using RaltaRix.TypeManagement;
using Torrovio.Remoting;

namespace RaltaRix.Adapters.RENDABEX.Targets
{
	/// <summary>
	/// Represents a virtual tree view control target.
	/// </summary>
	/// <remarks>
	/// Only implements a minimum number of target members.
	/// </remarks>
	[Designer("RaltaRix.Adapters.RENDABEX.Design.RENDABEXTreeListDesigner,RaltaRix.Adapters.RENDABEX.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
	public class RENDABEXTreeListTarget  : VirtualControlContainer, ITreeViewTarget
	{
		/// <summary>
		/// Passed by ref to every proxy call to identify this tree. It is set by InitializeVirtual.
		/// </summary>
		protected RaltaRix.Virtual.Interfaces.ObjectUri mObjectId;
		private IVirtualTreeView mVirtualTreeView;
		/// <summary>
		/// Prevents a second subscription and a second snapshot of the nodes.
		/// </summary>
		private bool mTreeViewEventsSubscribed;
		/// <summary>
		/// Top-level nodes. This stays null until SubscribeToEvents runs, so Nodes, CollapseAll,
		/// ExpandAll and node lookups need InitializeVirtual to have run first.
		/// </summary>
		private IList mNodes;
		protected List<ITarget> mTargets = new List<ITarget>();

		[MemberVisibility(MemberVisibilityLevel.DesignTime)]
		public void InitializeVirtual()
		{
			// The order matters: the object id and the proxy must exist before SubscribeToEvents,
			// which queries the children straight away.
			mObjectId = new ObjectUri(mUri.ObjectId);
			mVirtualTreeView = RaltaRixIPCProxy.CreateProxy<IVirtualTreeView>(mUri, mContainerHelper.InvokeManager, true, false);
			if (mVirtualTreeView == null)
			{
				// Throwing here stops initialization before any events are hooked or nodes loaded.
				throw new Exception("Virtual TreeView interface not implemented by broker");
			}
			SubscribeToEvents();
		}

		#region Virtual interface
		[Description("Gets the name of the control that is assigned in its application.")]
		[DisplayName("(Name)")]
		[ReadOnly(true)]
		public override string Name
		{
			// Name and NativeControlName make the same GetName call, so the name match rule
			// compares the value shown as (Name).
			get { return mVirtualTreeView.GetName(ref mObjectId); }
		}
		[Description("Gets the name of the control that is assigned in its application.")]
		[DisplayName("(NativeControlName)")]
		[ReadOnly(true)]
		public string NativeControlName
		{
			get { return mVirtualTreeView.GetName(ref mObjectId); }
		}


		public void SubscribeToEvents()
		{
			if (!mTreeViewEventsSubscribed)
			{
				// Nodes are loaded before the handlers are attached, so the added and removed
				// handlers always find mNodes set.
				RefreshNodes();
				mVirtualTreeView.NodeChildAdded += new VirtualTreeStructureEventDelegate (NodeChildAddedEventHandler);
				mVirtualTreeView.NodeChildRemoved += new VirtualTreeStructureEventDelegate (NodeChildRemovedEventHandler);
				mTreeViewEventsSubscribed = true;
			}
		}
		#endregion

		#region ITreeViewTarget Implementation
		/// <summary>
		/// Keys of the events currently hooked on the proxy. The add accessors keep each key in the
		/// list at most once.
		/// </summary>
		private readonly List<object> mSubscribedEvents = new List<object>();
		
		[Description("Gets the collection of tree nodes that are contained in the tree view control. ")]
		public IList Nodes 
		{
			get { return mNodes; }
		}
		[Description("Gets or sets the tree node that is currently selected in the tree view control.")]
		public ITreeViewTargetNode SelectedNode 
		{
			get
			{
				TreeNodeId selectedId = mVirtualTreeView.GetSelectedNode(ref mObjectId);
				// Id 0 means nothing is selected. The same 0 stands for the root parent in
				// RefreshNodes.
				if (selectedId.Id == 0)
				{
					return null;
				}
				// This can still return null if the selected id is not in the cached tree.
				return GetNode(selectedId);
			}
		}

		[Description("Collapses all the tree nodes in the tree view control.")]
		public void CollapseAll() 
		{
			// Each top-level node collapses its descendants before itself; see
			// VirtualTreeNode.CollapseAll.
			foreach(VirtualTreeNode node in mNodes)
			{
				node.CollapseAll();
			}
		}

		[Description("Expands all the tree nodes in the tree view control.")]
		public void ExpandAll() 
		{
			foreach(VirtualTreeNode node in mNodes)
			{
				node.ExpandAll();
			}
		}

		public void ExpandAllSync(int nTimeOut) 
		{
			throw new NotImplementedException();
		}
		public void CheckNode(IntPtr nodeHandle)
		{
			throw new NotImplementedException();
		}
		public event TreeViewTargetEventHandler NodeClicked
		{
			add
			{
				// The local handler is always recorded, but the proxy is hooked only on the first
				// add, however many handlers follow.
				AddEventHandler(NodeClickedEvent, value);
				if (!this.SubscribedEvents.Contains(NodeClickedEvent))
				{
					mVirtualTreeView.NodeClicked += NodeClickedEventHandler;
					this.SubscribedEvents.Add(NodeClickedEvent);
				}
			}
			remove
			{
				RemoveEventHandler(NodeClickedEvent, value);
				// The proxy is unhooked only when the last local handler is gone. While the target
				// is being destroyed, the proxy call is skipped but the key is still removed, so a
				// later add hooks the proxy again.
				if (this.SubscribedEvents.Contains(NodeClickedEvent) && Events[NodeClickedEvent] == null)
				{
					if (!IsDestroying)
					{
						mVirtualTreeView.NodeClicked -= NodeClickedEventHandler;
					}
					this.SubscribedEvents.Remove(NodeClickedEvent);
				}
			}
		}
		public event TreeViewTargetEventHandler NodeDoubleClicked
		{
			add
			{
				AddEventHandler(NodeDoubleClickedEvent, value);
				if (!this.SubscribedEvents.Contains(NodeDoubleClickedEvent))
				{
					mVirtualTreeView.NodeDoubleClicked += NodeDoubleClickedEventHandler;
					this.SubscribedEvents.Add(NodeDoubleClickedEvent);
				}
			}
			remove
			{
				RemoveEventHandler(NodeDoubleClickedEvent, value);
				if (this.SubscribedEvents.Contains(NodeDoubleClickedEvent) && Events[NodeDoubleClickedEvent] == null)
				{
					if (!IsDestroying)
					{
						mVirtualTreeView.NodeDoubleClicked -= NodeDoubleClickedEventHandler;
					}
					this.SubscribedEvents.Remove(NodeDoubleClickedEvent);
				}
			}
		}
		public event TreeViewTargetEventHandler NodeSelected
		{
			add
			{
				AddEventHandler(NodeSelectedEvent, value);
				if (!this.SubscribedEvents.Contains(NodeSelectedEvent))
				{
					mVirtualTreeView.NodeSelected += NodeSelectedEventHandler;
					this.SubscribedEvents.Add(NodeSelectedEvent);
				}
			}
			remove
			{
				RemoveEventHandler(NodeSelectedEvent, value);
				if (this.SubscribedEvents.Contains(NodeSelectedEvent) && Events[NodeSelectedEvent] == null)
				{
					if (!IsDestroying)
					{
						mVirtualTreeView.NodeSelected -= NodeSelectedEventHandler;
					}
					this.SubscribedEvents.Remove(NodeSelectedEvent);
				}
			}
        }
		#endregion

		#region Internals

		private void RefreshNodes()
		{
			// Passing id 0 as the parent asks the proxy for the top-level nodes.
			TreeNodeId nullId = new TreeNodeId(0);
			TreeNodeId[] childIds = mVirtualTreeView.GetChildren(ref mObjectId, ref nullId);
			// Replaces the list entirely. Each VirtualTreeNode constructor loads its own children
			// recursively, so this one call fetches the whole tree with one GetChildren per node.
			mNodes = new List<VirtualTreeNode>(childIds.Length);
			foreach (TreeNodeId id in childIds)
			{
				mNodes.Add(new VirtualTreeNode (null, mVirtualTreeView, mObjectId, id));
			}
		}
		private VirtualTreeNode GetNode(TreeNodeId id)
		{
			// Depth-first search in list order; the first node whose id matches wins, and null
			// means the id is not cached.
			foreach(VirtualTreeNode node in mNodes)
			{
				VirtualTreeNode foundNode = node.GetNode(id);
				if (foundNode != null)
				{
					return foundNode;
				}
			}
			return null;
		}
		#endregion

		#region Events
		private bool NodeClickedEventHandler(ref TreeNodeId nodeId)
		{
			// If the id is unknown, GetNode returns null and the event args carry a null node.
			FireEvent(NodeClickedEvent, new TreeViewTargetEventArgs (GetNode(nodeId)));
			return false;
		}
		private bool NodeDoubleClickedEventHandler(ref TreeNodeId nodeId)
		{
			FireEvent(NodeDoubleClickedEvent, new TreeViewTargetEventArgs (GetNode(nodeId)));
			return false;
		}
		private bool NodeSelectedEventHandler(ref TreeNodeId nodeId)
		{
			FireEvent(NodeSelectedEvent, new TreeViewTargetEventArgs (GetNode(nodeId)));
			return false;
		}
		private bool NodeChildAddedEventHandler(ref TreeNodeId nodeId, ref TreeNodeId parentId)
		{
			// An unknown parent id puts the new node at the top level. For example, parentId 0
			// matches no cached node unless one has id 0, so the child is added to mNodes.
			VirtualTreeNode parent = GetNode(parentId);
			Diagnostic.TraceVerbose(string.Format("VirtualTreeView.NodeChildAddedEventHandler: parentId={0}, nodeId={1}, mObjectId={2}", parentId.Id, nodeId.Id, mObjectId.Id));
			if (parent != null)
			{
				// The new node's constructor fetches any children it already has.
				parent.Nodes.Add (new VirtualTreeNode (parent, mVirtualTreeView, mObjectId, nodeId));
			}
			else
			{
				mNodes.Add (new VirtualTreeNode(null, mVirtualTreeView, mObjectId, nodeId));
			}
			return false;
		}
		private bool NodeChildRemovedEventHandler(ref TreeNodeId nodeId, ref TreeNodeId parentId)
		{
			// The node is found by its own id; parentId is used only in the trace. The node is
			// then removed from whichever list holds it: its parent's or the top level.
			VirtualTreeNode node = GetNode(nodeId);
			Diagnostic.TraceVerbose(string.Format("VirtualTreeView.NodeChildRemovedEventHandler: parentId={0} nodeId={1}", parentId.Id, nodeId.Id));
			if (node != null)
			{
				VirtualTreeNode parent = node.Parent as VirtualTreeNode;
				if (parent != null)
				{
					parent.Nodes.Remove(node);
				}
				else
				{
					Nodes.Remove(node);
				}
			}
			else
			{
				Diagnostic.TraceVerbose("VirtualTreeView.NodeChildRemovedEventHandler: node == null");
			}
			return false;
		}
		/// <summary>
		/// The "NodeClicked" event's key. 
		/// </summary>
		protected static readonly object NodeClickedEvent = new object();/// <summary>
		/// The "NodeDoubleClicked" event's key. 
		/// </summary>
		protected static readonly object NodeDoubleClickedEvent = new object();/// <summary>
		/// The "NodeSelected" event's key. 
		/// </summary>
		protected static readonly object NodeSelectedEvent = new object();
		
		#region Event Log
		/// <summary>
		/// The target's list of subscribed events.
		/// </summary>
		protected List<object> SubscribedEvents
		{
			get { return mSubscribedEvents; }
		}
		/// <summary>
		/// Logs a target event.
		/// </summary>
		/// <param name="eventName">The name of the event as it exists on the <see cref="RENDABEXTreeListTarget"/>.</param>
		/// <param name="details">Additional event details provided from the native Windows application.</param>
		[Conditional("DEBUG")]
		protected void LogEvent(string eventName, object[] details)
		{
            string controlName = "";
			if (Control != null)
			{
				controlName = Control.Site.Name;
			}
            string eventDetails = "";
            if (details != null && details.Length > 0)
			{
				// For example, details { 1, "a" } build " ( 1, a )". Because of the Conditional
				// attribute, calls to this method exist only in DEBUG builds.
				eventDetails = " (";
				for (int i = 0; i < details.Length; ++i)
				{
					if (i > 0)
					{
						eventDetails += ",";
					}
					eventDetails += " "+ details[i];
				}
				eventDetails += " )";
			}
		}
		#endregion

        #endregion
    }

	public class VirtualTreeNode : ITreeViewTargetNode
	{
		private IList mNodes;
		/// <summary>
		/// Null for top-level nodes, which ends the recursion in FullPath.
		/// </summary>
		private readonly VirtualTreeNode mParent;
		/// <summary>
		/// This is the tree's object id, not the parent node's. It is passed by ref with mId to
		/// every proxy call.
		/// </summary>
		private ObjectUri mParentId;
		private IVirtualTreeView mTreeView;
		private TreeNodeId mId;
		public VirtualTreeNode(VirtualTreeNode parent, IVirtualTreeView treeView, ObjectUri treeViewId, TreeNodeId id)
		{
			mParent = parent;
			mTreeView = treeView;
			mParentId = treeViewId;
			mId = id;
			// Construction builds the whole subtree, so creating a node costs one remote
			// GetChildren call for each descendant.
			RefreshNodes();
		}
		public VirtualTreeNode GetNode(TreeNodeId id)
		{
			// Nodes match on Id alone; the first match in a depth-first walk is returned.
			if (id.Id == mId.Id)
			{
				return this;
			}
			foreach(VirtualTreeNode node in mNodes)
			{
				if (node.GetNode(id) != null)
				{
					return node.GetNode(id);
				}
			}
			return null;
		}
		public void RefreshNodes()
		{
			TreeNodeId[] childIds = mTreeView.GetChildren(ref mParentId, ref mId);
			mNodes = new List<VirtualTreeNode>(childIds.Length);
			foreach (TreeNodeId id in childIds)
			{
				// A child whose id equals this node's own id is skipped, so a node listed as its
				// own child cannot cause endless recursion.
				if (id.Id != mId.Id)
				{
					mNodes.Add(new VirtualTreeNode (this, mTreeView, mParentId, id));
				}
			}
		}

		public string[] FullPath
		{
			get
			{
				// Paths are built from the root down. For example, a root "A" with a child "B"
				// gives B.FullPath = ["A", "B"].
				if (Parent == null)
				{
					return new string[] { Text };
				}
				List<String> parent = new List<string>(Parent.FullPath);
				parent.Add(Text);
				return parent.ToArray();
					
			
			}
		}
		public bool IsExpanded
		{
			get
			{
				return mTreeView.IsNodeExpanded(ref mParentId, ref mId);
			}
		}
		public bool IsSelected
		{
			get
			{
				return mTreeView.IsNodeSelected(ref mParentId, ref mId);
			}
		}
		public IList Nodes
		{
			get { return mNodes; }
		}
		public ITreeViewTargetNode Parent
		{
			get { return mParent; }
		}
		public string Text
		{
			get
			{
				return mTreeView.GetNodeText(ref mParentId, ref mId);
			}
		}
		public void Collapse()
		{
			mTreeView.Collapse (ref mParentId, ref mId);
		}
		public void CollapseAll()
		{
			// Descendants are collapsed first, deepest first, and then this node.
			foreach (VirtualTreeNode node in Nodes)
			{
				node.CollapseAll();
			}
			Collapse();
		}
		public void EnsureVisible()
		{
			mTreeView.EnsureVisible (ref mParentId, ref mId);
		}
		public void Expand()
		{
			mTreeView.Expand (ref mParentId, ref mId);
		}
        public void Expand(int nTimeOut)
        {
            throw new NotImplementedException();
        }
		public void ExpandAll()
		{
			// Children are expanded before this node itself, the reverse of how they appear on
			// screen.
			foreach (VirtualTreeNode node in Nodes)
			{
				node.ExpandAll();
			}
			Expand();
		}
		public void ExpandAllSync(int nTimeOut) 
		{
			throw new NotImplementedException();
		}
		public void PerformClick()
		{
			mTreeView.PerformClick (ref mParentId, ref mId);
		}
		public void PerformDoubleClick()
		{
			mTreeView.PerformDoubleClick (ref mParentId, ref mId);
		}
		public void Select()
		{
			mTreeView.Select (ref mParentId, ref mId);
		}
		public void PerformRightClick()
		{
			mTreeView.PerformRightClick(ref mParentId, ref mId);
		}
		public bool CheckNode()
		{
			throw new NotImplementedException();
		}
		public void ShowContextMenu()
		{
			mTreeView.ShowContextMenu (ref mParentId, ref mId);
		}
        public void PerformClick(int x, int y)
		{
			throw new NotImplementedException();
		}
		public void PerformDoubleClick(int x, int y)
		{
			throw new NotImplementedException();
		}
        public string GetValue(int column)
		{
			throw new NotImplementedException();
		}
        public string GetValue(string columnName)
		{
			throw new NotImplementedException();

		}
    }

}
