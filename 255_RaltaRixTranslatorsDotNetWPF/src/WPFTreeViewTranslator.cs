/*
 * Exposes a WPF TreeView to the virtual tree interface: each node is addressed by a TreeNodeId
 * whose Id the broker maps to the item object, and each operation turns that id back into the item
 * and its TreeViewItem container. WPF only creates containers for generated items, so most
 * operations first call EnsureVisible, which expands the tree through non-public TreeView methods
 * reached by reflection. Only then does GetItemContainer search for the container. Clicks are
 * simulated by raising routed mouse events directly on the container. On unsubscribe, every item
 * registered with the broker is removed, recursing through nested TreeViewItems.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MouseButton = System.Windows.Input.MouseButton;
using System.Windows.Media.Animation;
using System.Windows.Media.TextFormatting;
using RaltaRix.Adapters.DotNet.Interfaces;
using RaltaRix.Translators.DotNet.Virtual;
using RaltaRix.Translators.DotNet.WPF.Utilities;
using RaltaRix.Virtual.Interfaces;
using Torrovio.Remoting;
using System.Reflection;
using Torrovio.Interop;

namespace RaltaRix.Translators.DotNet.WPF
{
    using TraceLevel = Torrovio.Interop.TraceLevel;
	/// <summary>
	/// Summary description for WPFTreeViewTranslator.
	/// </summary>
	public class WPFTreeViewTranslator : WPFItemsControlTranslator,IWPFTreeView
	{
		public WPFTreeViewTranslator( CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService ) : base( virtualBroker, invokeManagementService )
		{
		}

		/// <summary>
		/// Accepts TreeView and any subclass; null and every other type are rejected, and the two
		/// name methods below rely on this check.
		/// </summary>
		public override bool Supports( object o )
		{		
			if( o == null )
			{
				return false;
			}			

			if( o is TreeView )
			{
				return true;
			}               
			
			return false;	
        }

		/// <summary>
		/// Returns an assembly-qualified interface name for supported objects and an empty string
		/// for anything else, so callers can test for empty instead of catching.
		/// </summary>
		public override string VirtualInterfaceTypeName( object o )
		{
			if( Supports( o))
			{
				return "RaltaRix.Adapters.DotNet.Interfaces.IWPFTreeView, RaltaRix.Adapters.DotNet.Interfaces";
			}

            return string.Empty;
        }

        /// <summary>
        /// Same contract as VirtualInterfaceTypeName, but yields the target type name paired with
        /// that interface.
        /// </summary>
        public override string TargetTypeName(object o)
		{    
			if (Supports(o))
			{    
				return "RaltaRix.Adapters.DotNet.WPF.TreeView, RaltaRix.Adapters.DotNet";
			}
            return string.Empty;
        }

        #region IVirtualTreeView Members

        public virtual event VirtualTreeStructureEventDelegate NodeChildAdded
        {
            add
            {
            }
            remove
            {
            }
        }

        public virtual event VirtualTreeStructureEventDelegate NodeChildRemoved
        {
            add
            {
            }
            remove
            {
            }
        }

        public virtual event VirtualTreeStructureEventDelegate NodesChanged
        {
            add
            {
            }
            remove
            {
            }
        }

        public virtual event VirtualTreeEventDelegate NodeClicked
        {
            add
            {
            }
            remove
            {
            }
        }

        public virtual event VirtualTreeEventDelegate NodeDoubleClicked
        {
            add
            {
            }
            remove
            {
            }
        }

        public virtual event VirtualTreeEventDelegate NodeSelected
        {
            add
            {
            }
            remove
            {
            }
        }

        /// <summary>
        /// Resolves the node, makes sure its container exists, then clears IsExpanded; an unknown
        /// id or a container that still can't be found leaves the tree unchanged.
        /// </summary>
        public virtual void Collapse(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            TreeView tv = this.GetUIElement<TreeView>(o);
            if (tv == null)
            {
                throw new System.ArgumentNullException(@"o");
            }

            object objItem = this.Broker.GetObjectFromId(nodeId.Id);
            if (objItem != null)
            {
                // Runs before the container lookup because a collapsed ancestor may not have
                // generated the node's container yet.
                this.EnsureVisible(ref o, ref nodeId);

                TreeViewItem item = GetItemContainer(tv, objItem);
                if (item != null)
                {
                    item.IsExpanded = false;
                }
            }
        }

        /// <summary>
        /// Two paths: a node that is already a TreeViewItem is scrolled into view at once; a data
        /// item has no container until its ancestors are expanded, so the subtree of the first item
        /// is expanded and the container is searched for afterwards.
        /// </summary>
        public virtual void EnsureVisible(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            TreeView tv = this.GetUIElement<TreeView>(o);
            if (tv == null)
            {
                throw new System.ArgumentNullException(@"o");
            }

            object objItem = this.Broker.GetObjectFromId(nodeId.Id);
            TreeViewItem item = objItem as TreeViewItem;
            if (item != null)
            {
                item.BringIntoView();
            }
            else
            {
                // container isn't created until node expanded - need to expand down to that node.
                object root = null;
                TreeViewItem rootContainer = null;
                // GetFirstItem reports whether the tree has a first item; with an empty tree
                // nothing is expanded and the method returns quietly.
                if (GetFirstItem(tv, ref root, ref rootContainer))
                {
                    //need to expand this node as there maybe unexpanded child nodes that need to be expanded
                    ExpandSubtree(tv, rootContainer);

                    item = GetItemContainer(tv, objItem);
                    if (item != null)
                    {
                        item.BringIntoView();
                    }
                }
            }
        }

        /// <summary>
        /// Non-public TreeView members are looked up once per type load; every reflective helper
        /// below depends on them resolving on the running WPF version.
        /// </summary>
        private static readonly System.Reflection.MethodInfo miGetFirstItem = typeof(TreeView).GetMethod("GetFirstItem", 
            System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        private static readonly System.Reflection.MethodInfo miFindParent = typeof(TreeView).GetMethod("FindParent", 
            System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
        private static readonly System.Reflection.MethodInfo miExpandSubtree = typeof(TreeView).GetMethod("ExpandSubtree", 
            System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);

        /// <summary>
        /// The arguments are packed into an array because MethodInfo.Invoke writes ref/out results
        /// back into that array; the values are read back from args[0] and args[1] after the call.
        /// </summary>
        protected static bool GetFirstItem(TreeView tree, ref object item, ref TreeViewItem container)
        {
            object[] args = new object[] { item, container };
            bool found = Convert.ToBoolean(miGetFirstItem.Invoke(tree, args));
            item = args[0];
            container = args[1] as TreeViewItem;
            return found;
        }

        /// <summary>
        /// Invokes the non-public ExpandSubtree on the given container and converts the boxed
        /// return value to bool.
        /// </summary>
        protected static bool ExpandSubtree(TreeView tree, TreeViewItem container)
        {
            return Convert.ToBoolean(miExpandSubtree.Invoke(tree, new object[] { container }));
        }

        /// <summary>
        /// A TreeViewItem is its own container and null has none, so both return at once; any other
        /// object is treated as a data item and searched for from the tree root.
        /// </summary>
        private static TreeViewItem GetItemContainer(TreeView tv, object objItem)
        {
            TreeViewItem item = objItem as TreeViewItem;
            if (item != null || objItem == null)
            {
                return item;
            }
            return FindItemContainer(tv, tv, objItem);
        }

        /// <summary>
        /// Depth-first search over generated containers. Items without a container are skipped, so
        /// unexpanded branches are not searched. Example: roots A and B, target C under B; A
        /// doesn't match, is expanded and searched with no result; B is then expanded and searched,
        /// and C's container is returned.
        /// </summary>
        private static TreeViewItem FindItemContainer(TreeView tv, ItemsControl parent, object objItem)
        {
            foreach (object child in parent.Items)
            {
                TreeViewItem container = parent.ItemContainerGenerator.ContainerFromItem(child) as TreeViewItem;
                if (container == null)
                {
                    continue;
                }
                // Matches by object.Equals, so a data type that overrides Equals can match an
                // equal but different instance.
                if (object.Equals(child, objItem))
                {
                    return container;
                }
                // Expansion happens only at the top level; deeper levels rely on ExpandSubtree
                // having already generated their containers.
                if (object.ReferenceEquals(parent, tv))
                {
                    //need to expand this node as there maybe unexpanded child nodes that need to be expanded
                    ExpandSubtree(tv, container);
                }
                TreeViewItem found = FindItemContainer(tv, container, objItem);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        public void Expand(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            TreeView tv = this.GetUIElement<TreeView>(o);
            if (tv == null)
            {
                throw new System.ArgumentNullException(@"o");
            }

            object objItem = this.Broker.GetObjectFromId(nodeId.Id);
            if (objItem != null)
            {
                this.EnsureVisible(ref o, ref nodeId);

                TreeViewItem item = GetItemContainer(tv, objItem);
                if (item != null)
                {
                    item.IsExpanded = true;
                }
            }
        }

        /// <summary>
        /// Id 0 stands for the root, so the tree's own Items are returned; GetSelectedNode also
        /// uses 0 for "nothing selected". Otherwise the node's container's Items are listed, and a
        /// node whose container can't be found yields an empty array rather than null.
        /// </summary>
        public TreeNodeId[] GetChildren(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            TreeView tv = this.GetUIElement<TreeView>(o);
            if (tv == null)
            {
                throw new System.ArgumentNullException(@"o");
            }

            TreeNodeId[] ids;

            // determine if this potentially the root node
            if (nodeId.Id == 0)
            {
                int items = tv.Items.Count;
                ids = new TreeNodeId[items];
                for (int i = 0; i < items; i++)
                {
                    // GetObjectId is called for every child, so listing children is also how child
                    // ids become available for later calls.
                    ulong id = this.Broker.GetObjectId(tv.Items[i]);
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "WPFTreeViewTranslator.GetChildren: Save root {0} with id {1}", tv.Items[i], id);
                    TreeNodeId childId = new RaltaRix.Virtual.Interfaces.TreeNodeId(id);
                    ids[i] = childId;
                }
            }
            else
            {
                TreeViewItem item = GetItemContainer(tv, this.Broker.GetObjectFromId(nodeId.Id));
                if (item != null)
                {
                    int items = item.Items.Count;
                    ids = new TreeNodeId[items];
                    for (int i = 0; i < items; i++)
                    {
                        ulong id = this.Broker.GetObjectId(item.Items[i]);
                        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "WPFTreeViewTranslator.GetChildren: Save item {0} with id {1}", item.Items[i], id);
                        TreeNodeId childId = new RaltaRix.Virtual.Interfaces.TreeNodeId(id);
                        ids[i] = childId;
                    }
                }
                else
                {
                    ids = new TreeNodeId[0];
                }
            }

            return ids;
        }

        /// <summary>
        /// Returns an empty string when the id is unknown or no text is found, never null from its
        /// own code paths.
        /// </summary>
        public string GetNodeText(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            TreeView tv = this.GetUIElement<TreeView>(o);
            if (tv == null)
            {
                throw new System.ArgumentNullException(@"o");
            }

            string text = string.Empty;

            object objItem = this.Broker.GetObjectFromId(nodeId.Id);
            if (objItem != null)
            {
                // maybe this is a custom object which is a TreeViewItem's DataContext
                text = TextHelper.GetPrimaryTextFromItem(tv,objItem);

                // The visual fallback applies only when the node object is itself a TreeViewItem;
                // a data item with no primary text gives an empty string.
                if( string.IsNullOrEmpty(text) )
                {
                    // this is a tree view item
                    this.EnsureVisible(ref o, ref nodeId);
                    TreeViewItem item = objItem as TreeViewItem;
                    if (item != null)
                    {
                        text = TextHelper.GetTextFromFirstTextBlock(item);
                    }           
                }
             
            }

            return text;
        }

        /// <summary>
        /// A TreeNodeId of 0 means no selection. Otherwise the selected item's id comes from the
        /// broker, so it matches ids handed out by GetChildren for the same object.
        /// </summary>
        public TreeNodeId GetSelectedNode(ref ObjectUri o)
        {
            TreeView tv = this.GetUIElement<TreeView>(o);
            if (tv == null)
            {
                throw new System.ArgumentNullException(@"o");
            }

            if (tv.SelectedItem == null)
            {
                // No node is currently selected.
                return new TreeNodeId(0);
            }

            ulong id = Broker.GetObjectId(tv.SelectedItem);
            return new TreeNodeId(id);
        }        

        /// <summary>
        /// Reads IsExpanded only from an object that is itself a TreeViewItem; for a data item no
        /// container is looked up and false is returned.
        /// </summary>
        public bool IsNodeExpanded(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            TreeView tv = this.GetUIElement<TreeView>(o);
            if (tv == null)
            {
                throw new System.ArgumentNullException(@"o");
            }

            object objItem = this.Broker.GetObjectFromId(nodeId.Id);
            if (objItem != null)
            {
                this.EnsureVisible(ref o, ref nodeId);
                TreeViewItem item = objItem as TreeViewItem;
                if (item != null)
                {
                    return item.IsExpanded;
                }
            }

            return false;
        }

        public bool IsNodeSelected(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            TreeView tv = this.GetUIElement<TreeView>(o);
            if (tv == null)
            {
                throw new System.ArgumentNullException(@"o");
            }

            // Unlike IsNodeExpanded, this resolves the container through GetItemContainer, so
            // data-bound items report their real selection state.
            object objItem = Broker.GetObjectFromId(nodeId.Id);
            if (objItem != null)
            {
                this.EnsureVisible(ref o, ref nodeId);
                TreeViewItem item = GetItemContainer(tv, objItem);
                if (item != null)
                {
                    return item.IsSelected;
                }
            }

            return false;
        }

        /// <summary>
        /// The click is a synthetic MouseDown routed event with timestamp 100 raised on the
        /// container, so it reaches WPF handlers without going through real mouse input or the
        /// cursor position.
        /// </summary>
        public void PerformClick(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            TreeView tv = this.GetUIElement<TreeView>(o);
            if (tv == null)
            {
                throw new System.ArgumentNullException(@"o");
            }

            this.EnsureVisible(ref o, ref nodeId);

            object objItem = this.Broker.GetObjectFromId(nodeId.Id);
            if (objItem != null)
            {
                this.EnsureVisible(ref o, ref nodeId);
                TreeViewItem item = GetItemContainer(tv, objItem);
                if (item != null)
                {
                    MouseButtonEventArgs mbea = new MouseButtonEventArgs( Mouse.PrimaryDevice, 100, MouseButton.Left );
                    mbea.RoutedEvent = UIElement.MouseDownEvent;
                    item.RaiseEvent( mbea );
                }
            }
        }

        public void PerformClickXY(ref ObjectUri o, ref TreeNodeId nodeId, int x, int y)
        {
            throw new NotImplementedException();
        }

        public virtual void PerformMenuClick(ref ObjectUri o, string menuItem)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Raises TreeViewItem.MouseDoubleClickEvent on the container directly, with the same
        /// synthetic left-button arguments used for a single click.
        /// </summary>
        public void PerformDoubleClick(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            TreeView tv = this.GetUIElement<TreeView>(o);
            if (tv == null)
            {
                throw new System.ArgumentNullException(@"o");
            }

            this.EnsureVisible(ref o, ref nodeId);

            object objItem = this.Broker.GetObjectFromId(nodeId.Id);
            if (objItem != null)
            {
                this.EnsureVisible(ref o, ref nodeId);
                TreeViewItem item = GetItemContainer(tv, objItem);
                if (item != null)
                {
                    MouseButtonEventArgs mbea = new MouseButtonEventArgs(Mouse.PrimaryDevice, 100, MouseButton.Left);
                    mbea.RoutedEvent = TreeViewItem.MouseDoubleClickEvent;
                    item.RaiseEvent(mbea);
                }
            }
        }

        public void PerformDoubleClickXY(ref ObjectUri o, ref TreeNodeId nodeId, int x, int y)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// Same as PerformClick but with MouseButton.Right, so handlers that check ChangedButton
        /// see a right click.
        /// </summary>
        public void PerformRightClick(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            TreeView tv = this.GetUIElement<TreeView>(o);
            if (tv == null)
            {
                throw new System.ArgumentNullException(@"o");
            }

            this.EnsureVisible(ref o, ref nodeId);

            object objItem = this.Broker.GetObjectFromId(nodeId.Id);
            if (objItem != null)
            {
                this.EnsureVisible(ref o, ref nodeId);
                TreeViewItem item = GetItemContainer(tv, objItem);
                if (item != null)
                {
                    //simulate a right click
                    MouseButtonEventArgs e = new MouseButtonEventArgs(Mouse.PrimaryDevice, 100, MouseButton.Right);
                    e.RoutedEvent = UIElement.MouseDownEvent;
                    item.RaiseEvent(e);                                      
                }
            }
        }

        public void PerformRightClickXY(ref ObjectUri o, ref TreeNodeId nodeId, int x, int y)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Setting IsSelected updates the TreeView's SelectedItem; UpdateLayout then forces a
        /// synchronous layout pass so the new state is applied before the call returns.
        /// </summary>
        public void Select(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            TreeView tv = this.GetUIElement<TreeView>(o);
            if (tv == null)
            {
                throw new System.ArgumentNullException(@"o");
            }

            object objItem = this.Broker.GetObjectFromId(nodeId.Id);
            if (objItem != null)
            {
                this.EnsureVisible(ref o, ref nodeId);
                TreeViewItem item = GetItemContainer(tv, objItem);
                if (item != null)
                {
                    item.IsSelected = true;
                    tv.UpdateLayout();
                }
            }
        }

        public void ShowContextMenu(ref ObjectUri o, ref TreeNodeId nodeId)
        {
            throw new NotImplementedException();
        }

        #endregion

        /// <summary>
        /// The base subscription runs before the type check, so a non-TreeView argument is still
        /// passed to the base before the exception is thrown.
        /// </summary>
        public override void SubscribeToEvents( object o )
        {         
            base.SubscribeToEvents(o);

            TreeView t = o as TreeView;
            if (t == null)
            {
                throw new System.ArgumentNullException(@"o");
            }
        }

        /// <summary>
        /// The base unsubscribe runs first; the broker entries for every item are then removed, and
        /// any failure during that cleanup is traced and swallowed, never rethrown.
        /// </summary>
        public override void UnSubscribeToEvents(object o)
        {
            base.UnSubscribeToEvents(o);

            TreeView t = o as TreeView;
            if (t == null)
            {
                throw new System.ArgumentNullException(@"o");
            }

            try
            {
                // Count is read once; the loop assumes the Items collection doesn't change while
                // broker entries are removed.
                int count = t.Items.Count;
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "WPFTreeViewTranslator.UnSubscribeToEvents: {0} has {1} children to clean", t, count);
                for (int i = 0; i < count; i++)
                {
                    this.Broker.RemoveObject(t.Items[i], false);

                    TreeViewItem item = t.Items[i] as TreeViewItem;
                    if (item != null)
                    {
                        this.CleanTreeViewItemChildren(item);
                    }
                }
            }
            catch (Exception ex)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, 
                    "WPFTreeViewTranslator.UnSubscribeToEvents: Exception cleaning children of {0}", t);
                ScoutInterop.TraceException(TraceSource.Framework, ex);
            }                                               
        }

        /// <summary>
        /// Recurses only through children that are themselves TreeViewItems; children of plain data
        /// items are not visited, so only their own broker entry is removed at the level above.
        /// </summary>
        private void CleanTreeViewItemChildren(TreeViewItem item)
        {
            int count = item.Items.Count;
            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "WPFTreeViewTranslator.CleanTreeViewItemChildren: {0} has {1} children to clean", item, count);
            for (int i = 0; i < count; i++)
            {
                this.Broker.RemoveObject(item.Items[i], false);

                TreeViewItem tvi = item.Items[i] as TreeViewItem;
                if (tvi != null)
                {
                    CleanTreeViewItemChildren(tvi);
                }
            }
        }

        public virtual void ExpandSync(ref ObjectUri o, ref TreeNodeId nodeId, string buttonText)
        {
            throw new NotImplementedException();
        }

        public virtual int GetColumnCount(ref ObjectUri o)
        {
            throw new NotImplementedException();
        }

        public virtual string GetColumnHeader(ref ObjectUri o, int nColumnIndex)
        {
            throw new NotImplementedException();
        }

        public virtual int GetColumnIndexByHeader(ref ObjectUri o, string columnName)
        {
            throw new NotImplementedException();
        }
    }
}
