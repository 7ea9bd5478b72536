/*
 * Drives Windows Forms ListView controls for the broker through the virtual list-view interface.
 * It reports view mode, columns, items, sub-item texts and selection, and it simulates item
 * clicks, double clicks, right clicks, context menus and activation. Each request resolves its
 * ObjectUri through Broker; an id that is not a ListView throws ArgumentNullException on "o",
 * except in SetView, which ignores it. Item-based calls go through GetListViewItem, which rejects
 * indices outside the item list. The overridden OnClick and OnDoubleClick, plus the subscribed
 * SelectedIndexChanged and ItemActivate handlers, turn real control events into broker events
 * through ThrowEvent.
 */
using System;
using System.Windows.Forms;
using System.Reflection;

using Torrovio.Interop;
using Torrovio.Remoting;

using RaltaRix.Virtual.Interfaces;
using RaltaRix.Adapters.DotNet.Interfaces;
using RaltaRix.Translators.DotNet.Virtual;

namespace RaltaRix.Translators.DotNet.WindowsForms {
	public class ListViewTranslator : BaseControlTranslator, IVirtualListView {
		public ListViewTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService) : base(virtualBroker, invokeManagementService) { }

		public override bool Supports(object o) {
			if (o == null) return false;

			if (o is ListView) return true;
	
			return false;
		}

		public override string VirtualInterfaceTypeName(object o) { if (Supports(o)) return "RaltaRix.Virtual.Interfaces.IVirtualListView, RaltaRix.Virtual.Interfaces";
		return string.Empty; }

		public override string TargetTypeName(object o) {
			if (Supports(o)) return "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualListView, RaltaRix.Adapters.Virtual";
			return string.Empty;
		}

		#region IVirtualListView Members		
		public virtual bool IsMultiSelect(ref ObjectUri o) {
			ListView me = Broker.GetObjectFromId(o.Id) as ListView;
			if ( me == null ) throw new ArgumentNullException("o");

			return me.MultiSelect;
		}

		public virtual ListViewView GetView(ref ObjectUri o) {
			ListView me = Broker.GetObjectFromId(o.Id) as ListView;
			if (me == null) throw new ArgumentNullException("o");

			// The control's View is translated through ToListViewView; a value with no counterpart
			// there throws ArgumentException.
			return ToListViewView(me.View);
		}

		public virtual void SetView(ref ObjectUri o, ListViewView view) {
			ListView me = Broker.GetObjectFromId(o.Id) as ListView;
			if (me != null) me.View = ToWinFormsView(view);
		}

		public virtual int GetItemCount(ref ObjectUri o) {
			ListView me = Broker.GetObjectFromId(o.Id) as ListView;
			if (me == null) throw new ArgumentNullException("o");
			
			return me.Items.Count;
		}

		public virtual string[] GetColumns(ref ObjectUri o) {
			ListView me = Broker.GetObjectFromId(o.Id) as ListView;
			if (me == null) throw new ArgumentNullException("o");
			
			string[] cols = new string[me.Columns.Count];
			// Gives the column header texts in column order, or an empty array when there are no
			// columns.
			for(int cnt = 0; cnt < me.Columns.Count; cnt ++)
				cols[cnt] = me.Columns[cnt].Text;
			
			return cols;
		}
		
		public virtual bool ActivateSelectedItems(ref ObjectUri o) {
			ListView me = Broker.GetObjectFromId(o.Id) as ListView;
			if (me == null) throw new ArgumentNullException("o");
			
			// The lookup uses the runtime type, so a subclass's own protected OnItemActivate is
			// found. Calling it raises ItemActivate, which OnItemActivate below forwards as
			// "ItemsActivated" when the control is subscribed. The method returns true once the
			// call completes.
			MethodInfo onItemActivate = me.GetType().GetMethod ("OnItemActivate", BindingFlags.Instance | BindingFlags.NonPublic);
			if (onItemActivate == null) throw new System.ApplicationException("Control does not support OnItemActivate method");
				
			onItemActivate.Invoke(me, new Object[]{System.EventArgs.Empty});
			return true;
		}

		public virtual string GetItemText(ref ObjectUri o, int index) {
			ListView me = Broker.GetObjectFromId(o.Id) as ListView;
			if (me == null) throw new ArgumentNullException("o");

			// Indexes Items directly rather than through GetListViewItem, so an out-of-range index
			// surfaces as the collection's own exception.
			ListViewItem item = me.Items[index];
			if (item != null)
				return item.Text;
			else
				return string.Empty;
		}

		public virtual string[] GetSubItemText(ref ObjectUri o, int index) {
			ListView me = Broker.GetObjectFromId(o.Id) as ListView;
			if (me == null) throw new ArgumentNullException("o");

			ListViewItem item = GetListViewItem(me, index);

			// Returns one entry per sub-item. In WinForms the first sub-item is the item itself,
			// so an item "File" with sub-items "12 KB" and "Doc" gives "File", "12 KB", "Doc".
			string[] items = new string[item.SubItems.Count];
			for (int i = 0; i < item.SubItems.Count; i ++)
				items[i] = item.SubItems[i].Text;

			return items;
		}

		public virtual bool IsItemSelected(ref ObjectUri o, int index) {
			ListView me = Broker.GetObjectFromId(o.Id) as ListView;
			if (me == null) throw new ArgumentNullException("o");

			ListViewItem lvItem = GetListViewItem(me, index);

			return lvItem.Selected;
		}
		
		public virtual void EnsureVisible(ref ObjectUri o, int index) {
			ListView me = Broker.GetObjectFromId(o.Id) as ListView;
			if (me == null) throw new ArgumentNullException("o");

			me.EnsureVisible(index);
		}

		public virtual void ClickItem(ref ObjectUri o, int index) {
			ListView me = Broker.GetObjectFromId(o.Id) as ListView;
			if (me == null) throw new ArgumentNullException("o");

			ListViewItem lvItem = GetListViewItem(me, index);
			
			// The item is scrolled into view and selected before InvokeOnClick, so handlers
			// reading the selection see this item.
			lvItem.EnsureVisible();
			lvItem.Selected = true;
			InvokeOnClick(me);
		}

		public virtual void DoubleClickItem(ref ObjectUri o, int index) {
			ListView me = Broker.GetObjectFromId(o.Id) as ListView;
			if (me == null) throw new ArgumentNullException("o");

			ListViewItem lvItem = GetListViewItem(me, index);
			
			lvItem.EnsureVisible();
			lvItem.Selected = true;
			InvokeOnDoubleClick(me);
		}

		/// <summary>
		/// The simulated right click lands at the item's Position, the upper-left corner of the
		/// item, with a click count of one.
		/// </summary>
		public virtual void RightClickItem(ref ObjectUri o, int index) {
			ListView me = Broker.GetObjectFromId(o.Id) as ListView;
			if (me == null) throw new ArgumentNullException("o"); 
			
			// Get the list view item
			ListViewItem lvItem = GetListViewItem(me, index);
		
			// Make sure the item is visible and selected
			lvItem.EnsureVisible();
			lvItem.Selected  = true;

			// Invoke the on mouse click event
			OnPerformMouseClick (me, MouseButtons.Right, 1, lvItem.Position.X, lvItem.Position.Y);
		}

		public override void OnClick(object sender, System.EventArgs e) {
			base.OnClick (sender, e);
			if (sender == null) throw new ArgumentNullException("sender");
			ListView lv = sender as ListView;
			if (lv == null) throw new ApplicationException("sender is not a ListView");
			if (lv.SelectedIndices.Count == 0)  return;

			// Only the first selected index is reported: with SelectedIndices holding 4 then 7,
			// "ItemClicked" carries 4. With nothing selected, nothing is raised.
			ThrowEvent(Broker.GetIdFromObject(lv), "ItemClicked", lv.SelectedIndices [0]);
		}
		
		public override void OnDoubleClick(object sender, System.EventArgs e) {
			base.OnDoubleClick (sender, e);
			if (sender == null) throw new ArgumentNullException("sender");
			ListView lv = sender as ListView;
			if (lv == null) throw new ApplicationException("sender is not a ListView");
			if (lv.SelectedIndices.Count == 0)  return;
			
			// Reports the first selected index as "ItemDoubleClicked", following the same rules as
			// OnClick.
			ThrowEvent(Broker.GetIdFromObject(lv), "ItemDoubleClicked", lv.SelectedIndices [0]);
		}

		public virtual void ShowItemContextMenu(ref ObjectUri o, int index) {
			ListView me = Broker.GetObjectFromId(o.Id) as ListView;
			if (me == null) throw new ArgumentNullException("o"); 
			
			// Get the list view item
			ListViewItem lvItem = GetListViewItem(me, index);
		
			// Make sure the item is visible and selected
			lvItem.EnsureVisible();
			lvItem.Selected  = true;

			// Invoke the on show context menu event
			OnShowContextMenu (me, lvItem.Position.X, lvItem.Position.Y);
		}
		
		public virtual void SetSelected(ref ObjectUri o, int index, bool value) {          
			ListView me = Broker.GetObjectFromId(o.Id) as ListView;
			if (me == null) throw new ArgumentNullException("o");

			ListViewItem lvItem = GetListViewItem(me, index);

			// Only this item's Selected flag is set directly; when MultiSelect is false, selecting
			// it deselects any other item.
			lvItem.Selected = value;
		}
		
		/// <summary>
		/// These accessors store no handlers; the names "ItemClicked", "ItemDoubleClicked" and
		/// "ItemsActivated" are raised through ThrowEvent instead.
		/// </summary>
		public virtual event VirtualListViewEventDelegate ItemClicked { add { } remove { } }
				
		public virtual event VirtualListViewEventDelegate ItemDoubleClicked { add { } remove { } }
		
		public virtual event VirtualListViewEventDelegate ItemSelected { add { } remove { } }
		
		public virtual event VirtualEventDelegate ItemsActivated { add { } remove { } }
		
		public virtual event VirtualEventDelegate ListContentsChanged { add { } remove { } }
		#endregion

		#region IVirtualListControl Members
		public virtual string[] GetItems(ref ObjectUri o) {
			ListView me = Broker.GetObjectFromId(o.Id) as ListView;
			if (me == null) throw new ArgumentNullException("o");

			string[] items = new string[me.Items.Count];
			// Returns only each item's main text; sub-item columns are available through
			// GetSubItemText.
			for (int i = 0; i < me.Items.Count; i ++)
				items[i] = me.Items[i].Text;

			return items;
		}

		public virtual int GetSelectedIndex(ref ObjectUri o) {
			ListView me = Broker.GetObjectFromId(o.Id) as ListView;
			if (me == null) throw new ArgumentNullException("o");
			// Returns -1 when nothing is selected; otherwise the first entry of SelectedIndices.
			if (me.SelectedItems.Count == 0) return -1;

			return me.SelectedIndices[0];
		}

		public virtual void SetSelectedIndex(ref ObjectUri o, int index) {
			ListView me = Broker.GetObjectFromId(o.Id) as ListView;
			if (me == null) throw new ArgumentNullException("o");

			// Clearing first leaves exactly one item selected, even when MultiSelect is true.
			me.SelectedItems.Clear();
			me.SelectedIndices.Add(index);
		}

		public virtual event VirtualEventDelegate SelectedIndexChanged { add { } remove { } }
		#endregion

		public override void SubscribeToEvents(object o) {
			base.SubscribeToEvents(o);

			ListView ctrl = o as ListView;
			if (ctrl != null) {
				ctrl.SelectedIndexChanged += new EventHandler(OnSelectedIndexChanged);
				// Both handlers must be detached by UnSubscribeToEvents; each extra subscribe
				// without an unsubscribe doubles the forwarded events.
				ctrl.ItemActivate += new EventHandler(OnItemActivate); 
			}
		}

		public override void UnSubscribeToEvents(object o) {
			base.UnSubscribeToEvents(o);

			ListView ctrl = o as ListView;
			if (ctrl != null) {
				ctrl.SelectedIndexChanged -= new EventHandler(OnSelectedIndexChanged);
				ctrl.ItemActivate -= new EventHandler(OnItemActivate); 
			}
		}

		protected virtual void OnSelectedIndexChanged(object sender, System.EventArgs e) {
			ListView me = sender as ListView;

			if (me != null) {
				ObjectUri o = Broker.GetIdFromObject(me);
				ThrowEvent(o, "SelectedIndexChanged");
			}
		}

		protected virtual void OnItemActivate(object sender, System.EventArgs e) {			
			ListView me = sender as ListView;

			if (me != null) {
				ObjectUri o = Broker.GetIdFromObject(me);
				// Raised both for real activation and for ActivateSelectedItems, whose reflected
				// call triggers the same ItemActivate event.
				ThrowEvent(o, "ItemsActivated");
			}
		}

		#region Private Methods
		private ListViewItem GetListViewItem(ListView listView, int index) {
			// Valid indices run from 0 to Count - 1; with 3 items, an index of 3 or -1 throws an
			// ApplicationException that names the index.
			if (index < 0 || index >= listView.Items.Count) 
				throw new ApplicationException("No ListViewItem at index: " + index.ToString());
			return listView.Items[index];
		}

		private System.Windows.Forms.View ToWinFormsView(ListViewView view) {
			// Every ListViewView value maps one-to-one onto the WinForms View of the same name;
			// anything else throws ArgumentException.
			switch(view){
				case ListViewView.Details :
				return System.Windows.Forms.View.Details;
				case ListViewView.LargeIcon:
				return System.Windows.Forms.View.LargeIcon;
				case ListViewView.List:
				return System.Windows.Forms.View.List;
				case ListViewView.SmallIcon:
				return System.Windows.Forms.View.SmallIcon;
				case ListViewView.Tile:
				return System.Windows.Forms.View.Tile;
				default:
				throw new ArgumentException("Unknown ListViewView type");
			}
		}

		private ListViewView ToListViewView(System.Windows.Forms.View view) {
			// Inverse of ToWinFormsView and used by GetView; a WinForms value outside these five
			// throws.
			switch(view){
				case System.Windows.Forms.View.Details  :
				return ListViewView.Details;
				case System.Windows.Forms.View.LargeIcon :
				return ListViewView.LargeIcon;
				case System.Windows.Forms.View.List :
				return ListViewView.List;
				case System.Windows.Forms.View.SmallIcon :
				return ListViewView.SmallIcon;
				case System.Windows.Forms.View.Tile :
				return ListViewView.Tile;
				default :
				throw new ArgumentException("Unknown View type");
			}
		}
		#endregion
	}
}
