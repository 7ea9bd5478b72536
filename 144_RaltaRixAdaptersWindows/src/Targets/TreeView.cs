/*
 * Drives a Win32 tree view by sending it messages. Items are identified only by their native
 * handles, and every text, state, parent or child is read again each time it is asked for.
 * TreeView holds all the messaging. TreeViewNode stores just the view and one handle and hands
 * every read and action back to it, so a node keeps no cached state. Data passed by pointer goes
 * through a SharedMemory block made for Process.Pid, which is filled, sent and then read back.
 * WM_NOTIFY selection changes and hit-tested mouse-ups become node events.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Torrovio.Interop;
using Torrovio.Memory;
using RaltaRix.Adapters.Targets;
using RaltaRix.Interop.External.Windows;

namespace RaltaRix.Adapters.Windows.Targets
{
	/// <summary>
	/// Target of a Win32 tree view (SysTreeView32). The items are walked with the tree view messages; their texts and
	/// rectangles are answered by the broker in the process (WM_OS_GETTVITEXT, WM_OS_GETTVIRECT, WM_OS_TVHITTEST).
	/// </summary>
	[ToolboxBitmap(typeof(System.Windows.Forms.TreeView))]
	[Designer("RaltaRix.Adapters.Windows.Design.TreeViewDesigner,RaltaRix.Adapters.Windows.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
	public class TreeView : Control, ITreeViewTarget
	{
		/// <summary>
		/// Win32 tree view messages, expand codes, next-item relations, item state bits and TVITEM
		/// mask flags, passed to SendMessage below.
		/// </summary>
		internal const int TVM_EXPAND = 0x1102;
		internal const int TVM_GETNEXTITEM = 0x110A;
		internal const int TVM_SELECTITEM = 0x110B;
		internal const int TVM_ENSUREVISIBLE = 0x1114;
		internal const int TVM_GETITEMSTATE = 0x1127;
		internal const int TVM_SETITEMW = 0x113F;
		internal const int TVE_COLLAPSE = 0x0001;
		internal const int TVE_EXPAND = 0x0002;
		internal const int TVGN_ROOT = 0x0000;
		internal const int TVGN_NEXT = 0x0001;
		internal const int TVGN_PARENT = 0x0003;
		internal const int TVGN_CHILD = 0x0004;
		internal const int TVGN_CARET = 0x0009;
		internal const int TVIS_SELECTED = 0x0002;
		internal const int TVIS_EXPANDED = 0x0020;
		internal const int TVIS_STATEIMAGEMASK = 0xF000;
		internal const int TVIF_STATE = 0x0008;
		internal const int TVIF_HANDLE = 0x0010;
		/// <summary>
		/// The ANSI and Unicode forms of the selection-changed notification; both are handled
		/// because either may arrive.
		/// </summary>
		private const int TVN_SELCHANGEDA = -402;
		private const int TVN_SELCHANGEDW = -451;

		protected static readonly object NodeClickedEvent = new object();
		protected static readonly object NodeDoubleClickedEvent = new object();
		protected static readonly object NodeSelectedEvent = new object();

		/// <summary>
		/// Sequential layout keeps these fields in native order so that the structure copied to and
		/// from shared memory lines up with what the window reads and writes.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private struct TVHITTESTINFO
		{
			public POINT pt;
			public uint flags;
			public IntPtr hItem;
		}

		[StructLayout(LayoutKind.Sequential)]
		private struct TVITEM
		{
			public int mask;
			public IntPtr hItem;
			public int state;
			public int stateMask;
			public IntPtr pszText;
			public int cchTextMax;
			public int iImage;
			public int iSelectedImage;
			public int cChildren;
			public IntPtr lParam;
		}

		/// <summary>The root items of the tree.</summary>
		public IList Nodes
		{
			get { return GetNodes(null); }
		}

		/// <summary>The selected item, or null.</summary>
		public ITreeViewTargetNode SelectedNode
		{
			// TVGN_CARET with no start item asks for the selected item; when nothing is selected
			// the zero handle becomes null.
			get { return NodeFor(GetNextItem(TVGN_CARET, IntPtr.Zero)); }
		}

		public void CollapseAll()
		{
			foreach (TreeViewNode node in Nodes)
				node.CollapseAll();
		}

		public void ExpandAll()
		{
			foreach (TreeViewNode node in Nodes)
				node.ExpandAll();
		}

		public void ExpandAllSync(int timeout)
		{
			foreach (TreeViewNode node in Nodes)
				node.ExpandAllSync(timeout);
		}

		/// <summary>Checks the item's check box (state image 2 of a tree view with check boxes).</summary>
		public void CheckNode(IntPtr nodeHandle)
		{
			// The state image index lives in the bits covered by TVIS_STATEIMAGEMASK: 2 << 12 =
			// 0x2000, which lies within 0xF000. The HANDLE and STATE mask bits tell the tree view
			// which item to change and that only those state bits change.
			TVITEM item = new TVITEM { mask = TVIF_HANDLE | TVIF_STATE, hItem = nodeHandle, state = 2 << 12, stateMask = TVIS_STATEIMAGEMASK };
			using (SharedMemory memory = new SharedMemory(item, Process.Pid))
			{
				memory.FreeAllOnDispose = true;
				SendMessage(TVM_SETITEMW, IntPtr.Zero, memory.Handle);
			}
		}

		public event TreeViewTargetEventHandler NodeClicked
		{
			add => AttachWindowAndAddEventHandler(NodeClickedEvent, value);
			remove => RemoveEventHandler(NodeClickedEvent, value);
		}

		public event TreeViewTargetEventHandler NodeDoubleClicked
		{
			add => AttachWindowAndAddEventHandler(NodeDoubleClickedEvent, value);
			remove => RemoveEventHandler(NodeDoubleClickedEvent, value);
		}

		public event TreeViewTargetEventHandler NodeSelected
		{
			add => AttachWindowAndAddEventHandler(NodeSelectedEvent, value);
			remove => RemoveEventHandler(NodeSelectedEvent, value);
		}

		/// <summary>The items under <paramref name="parent"/> (the root items for null), in their order.</summary>
		internal IList GetNodes(TreeViewNode parent)
		{
			ArrayList nodes = new ArrayList();
			// Enumeration starts at the first root or the first child, then follows TVGN_NEXT
			// siblings until the zero handle; an item with no children gives an empty list.
			IntPtr item = parent == null ? GetNextItem(TVGN_ROOT, IntPtr.Zero) : GetNextItem(TVGN_CHILD, parent.Handle);
			while (item != IntPtr.Zero)
			{
				nodes.Add(new TreeViewNode(this, item));
				item = GetNextItem(TVGN_NEXT, item);
			}
			return nodes;
		}

		internal IntPtr GetNextItem(int flag, IntPtr item)
		{
			return SendMessage(TVM_GETNEXTITEM, new IntPtr(flag), item);
		}

		internal TreeViewNode NodeFor(IntPtr item)
		{
			return item == IntPtr.Zero ? null : new TreeViewNode(this, item);
		}

		internal int GetItemState(IntPtr item, int mask)
		{
			// Only the asked-for bits are kept: with mask TVIS_EXPANDED (0x20) the result is 0x20
			// or 0.
			return SendMessage(TVM_GETITEMSTATE, item, new IntPtr(mask)).ToInt32() & mask;
		}

		internal string GetItemText(IntPtr item)
		{
			bool isUnicode = CreationCharacterSet == WindowCharacterSet.Unicode;
			// The Unicode buffer is twice the ANSI size for the same character count, at two bytes
			// a character.
			using (SharedMemory memory = new SharedMemory(isUnicode ? 522 : 261, Process.Pid))
			{
				memory.FreeAllOnDispose = true;
				// The buffer is zeroed before the message so that a short or partial write still
				// reads back as a terminated string.
				memory.Clear();
				// A zero reply from the broker is treated as no text and gives an empty string.
				if (SendMessage(BrokersInterop.WM_OS_GETTVITEXT, item, memory.Handle) == IntPtr.Zero)
					return string.Empty;
				return isUnicode ? memory.ReadStringUnicode() : memory.ReadStringAnsi();
			}
		}

		/// <summary>The item's rectangle in the tree view's client co-ordinates.</summary>
		internal Rectangle GetItemRectangle(IntPtr item)
		{
			// The item is scrolled into view first, so the rectangle returned lies in the visible
			// client area and can be clicked.
			SendMessage(TVM_ENSUREVISIBLE, IntPtr.Zero, item);
			RECT rect = new RECT();
			using (SharedMemory memory = new SharedMemory(rect, Process.Pid))
			{
				memory.FreeAllOnDispose = true;
				SendMessage(BrokersInterop.WM_OS_GETTVIRECT, item, memory.Handle);
				rect = (RECT)memory.ReadStructure(typeof(RECT));
			}
			return Rectangle.FromLTRB(rect.Left, rect.Top, rect.Right, rect.Bottom);
		}

		public override void OnWindowsMessageReceived(WindowsMessageEventArgs args)
		{
			if (ShouldProcessMessages && args.WindowsMessage.Msg == (int)RaltaRix.Interop.External.Windows.WindowMessages.WM_NOTIFY)
			{
				NMHDR nmhdr = (NMHDR)args.WindowsMessage.LParam;
				// The node is read from the current selection rather than from the notification,
				// and no event is raised when nothing is selected.
				if (nmhdr.code == TVN_SELCHANGEDA || nmhdr.code == TVN_SELCHANGEDW)
				{
					ITreeViewTargetNode node = SelectedNode;
					if (node != null)
						FireEvent(NodeSelectedEvent, new TreeViewTargetEventArgs(node));
				}
			}
			// The base handler always runs, whether or not the message was a tree view
			// notification.
			base.OnWindowsMessageReceived(args);
		}

		/// <summary>Raises NodeClicked or NodeDoubleClicked for the item under the mouse.</summary>
		protected override bool OnMouseUp(MouseEventArgs args)
		{
			// The mouse position is hit-tested in the tree view's client co-ordinates, and the
			// filled structure is read back to get the item under it.
			TVHITTESTINFO hit = new TVHITTESTINFO { pt = new POINT { x = args.X, y = args.Y } };
			using (SharedMemory memory = new SharedMemory(hit, Process.Pid))
			{
				memory.FreeAllOnDispose = true;
				SendMessage(BrokersInterop.WM_OS_TVHITTEST, 0, memory.Handle);
				hit = (TVHITTESTINFO)memory.ReadStructure(typeof(TVHITTESTINFO));
			}

			TreeViewNode node = NodeFor(hit.hItem);
			if (node != null)
				FireEvent(args.Clicks == 2 ? NodeDoubleClickedEvent : NodeClickedEvent, new TreeViewTargetEventArgs(node));

			return base.OnMouseUp(args);
		}
	}

	/// <summary>
	/// An item of a Win32 tree view, read from the tree view each time it is asked.
	/// </summary>
	public class TreeViewNode : ITreeViewTargetNode
	{
		private readonly TreeView mView;
		private readonly IntPtr mHandle;

		public TreeViewNode(TreeView view, IntPtr handle)
		{
			mView = view;
			mHandle = handle;
		}

		public IntPtr Handle
		{
			get { return mHandle; }
		}

		public string Text
		{
			get { return mView.GetItemText(mHandle); }
		}

		/// <summary>The texts of the item's ancestors and the item, from the root down.</summary>
		public string[] FullPath
		{
			get
			{
				ArrayList path = new ArrayList();
				// The walk ends when the parent relation returns the zero handle and NodeFor gives
				// null; for item B under root A the path is ["A", "B"].
				for (TreeViewNode node = this; node != null; node = (TreeViewNode)node.Parent)
					path.Insert(0, node.Text);
				return (string[])path.ToArray(typeof(string));
			}
		}

		public bool IsExpanded
		{
			get { return mView.GetItemState(mHandle, TreeView.TVIS_EXPANDED) != 0; }
		}

		public bool IsSelected
		{
			get { return mView.GetItemState(mHandle, TreeView.TVIS_SELECTED) != 0; }
		}

		public IList Nodes
		{
			get { return mView.GetNodes(this); }
		}

		public ITreeViewTargetNode Parent
		{
			get { return mView.NodeFor(mView.GetNextItem(TreeView.TVGN_PARENT, mHandle)); }
		}

		public void Collapse()
		{
			mView.SendMessage(TreeView.TVM_EXPAND, new IntPtr(TreeView.TVE_COLLAPSE), mHandle);
		}

		public void CollapseAll()
		{
			// Children are collapsed before the item itself, depth first.
			foreach (TreeViewNode node in Nodes)
				node.CollapseAll();
			Collapse();
		}

		public void EnsureVisible()
		{
			mView.SendMessage(TreeView.TVM_ENSUREVISIBLE, IntPtr.Zero, mHandle);
		}

		public void Expand()
		{
			mView.SendMessage(TreeView.TVM_EXPAND, new IntPtr(TreeView.TVE_EXPAND), mHandle);
		}

		/// <summary>Expands the item and waits until it shows as expanded, at most <paramref name="timeout"/> ms.</summary>
		public void Expand(int timeout)
		{
			Expand();
			DateTime end = DateTime.Now.AddMilliseconds(timeout);
			// The state is polled every 50 ms; when the timeout passes the method returns quietly,
			// even if the item is still not expanded.
			while (!IsExpanded && DateTime.Now < end)
				System.Threading.Thread.Sleep(50);
		}

		public void ExpandAll()
		{
			// The item is expanded before its children are listed, so children read afterwards
			// reflect the expanded state.
			Expand();
			foreach (TreeViewNode node in Nodes)
				node.ExpandAll();
		}

		public void ExpandAllSync(int timeout)
		{
			Expand(timeout);
			foreach (TreeViewNode node in Nodes)
				node.ExpandAllSync(timeout);
		}

		public void PerformClick()
		{
			Point center = Center();
			mView.PerformClick(center.X, center.Y);
		}

		public void PerformDoubleClick()
		{
			Point center = Center();
			mView.PerformDoubleClick(center.X, center.Y);
		}

		public void PerformClick(int x, int y)
		{
			Rectangle rect = mView.GetItemRectangle(mHandle);
			// The offsets are relative to the item's top-left corner, not to the tree view.
			mView.PerformClick(rect.Left + x, rect.Top + y);
		}

		public void PerformDoubleClick(int x, int y)
		{
			Rectangle rect = mView.GetItemRectangle(mHandle);
			mView.PerformDoubleClick(rect.Left + x, rect.Top + y);
		}

		public void PerformRightClick()
		{
			Point center = Center();
			mView.PerformRightClick(center.X, center.Y);
		}

		public void ShowContextMenu()
		{
			Point center = Center();
			mView.ShowContextMenu(center.X, center.Y);
		}

		public void Select()
		{
			mView.SendMessage(TreeView.TVM_SELECTITEM, new IntPtr(TreeView.TVGN_CARET), mHandle);
		}

		/// <summary>Checks the item's check box; false if the tree view shows no check box for it.</summary>
		public bool CheckNode()
		{
			// Zero state image bits mean the item shows no check box, so nothing is sent and false
			// is returned.
			if (mView.GetItemState(mHandle, TreeView.TVIS_STATEIMAGEMASK) == 0)
				return false;
			mView.CheckNode(mHandle);
			return true;
		}

		/// <summary>A Win32 tree view has one column: the item's text.</summary>
		public string GetValue(int column)
		{
			// Only column 0 exists; any other index throws.
			if (column != 0)
				throw new ArgumentOutOfRangeException("column", "A tree view item has one column.");
			return Text;
		}

		public string GetValue(string columnName)
		{
			// The column name is ignored, and the item's text is always returned.
			return Text;
		}

		public override string ToString()
		{
			return Text;
		}

		private Point Center()
		{
			Rectangle rect = mView.GetItemRectangle(mHandle);
			// For a rectangle from (10,20) to (110,36), the width is 100 and the height 16, so the
			// centre is (60,28); integer division rounds odd sizes down.
			return new Point(rect.Left + rect.Width / 2, rect.Top + rect.Height / 2);
		}
	}
}
