/*
 * Exposes a Windows Forms ListView to remote callers through the IVirtualListView contract. Each
 * operation takes an ObjectUri and resolves its Id to the live control through the broker. It then
 * reads or changes that control. Most operations throw ArgumentNullException naming "o" when the
 * Id does not resolve to a ListView. Item actions such as clicks and context menus first scroll
 * the item into view and select it, then pass to base-class helpers that simulate the input.
 * Changes in the other direction are reported by name through ThrowEvent, from handlers that
 * SubscribeToEvents attaches and UnSubscribeToEvents detaches again for the same control.
 */
namespace RaltaRix.Translators.DotNet.WindowsForms 
{
	using System;
	using System.Reflection;
	using System.Windows.Forms;

	using Torrovio.Remoting;
	using Torrovio.Interop;
	using RaltaRix.Virtual.Interfaces;
	using RaltaRix.Translators.DotNet.Virtual;

	/// <summary>
	/// Relies on BaseControlTranslator for Broker and for the InvokeOnClick, InvokeOnDoubleClick,
	/// OnPerformMouseClick, OnShowContextMenu and ThrowEvent helpers used below.
	/// </summary>
	public class ListViewTranslator : BaseControlTranslator, IVirtualListView
	{
        #region operations
        public ListViewTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService)
            : base(virtualBroker, invokeManagementService)
        {}

        /// <summary>
        /// Accepts any ListView, including subclasses because the test uses `is`. Null is rejected
        /// before the type test.
        /// </summary>
        public override bool Supports(object o)
		{
			if (o == null)
				return false;

			if (o is ListView)
				return true;
			
			return false;
		}

        /// <summary>
        /// Returns the assembly-qualified name of the contract for supported objects, and an empty
        /// string for anything Supports rejects.
        /// </summary>
        public override string  VirtualInterfaceTypeName(object o)
        {
			if (Supports(o))
				return "RaltaRix.Virtual.Interfaces.IVirtualListView, RaltaRix.Virtual.Interfaces";

			return String.Empty;
		}

		/// <summary>
		/// Follows the same pattern as VirtualInterfaceTypeName, but names the target type for this
		/// control.
		/// </summary>
		public override String TargetTypeName(Object o)
		{
			if (Supports(o))
                return "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualListView, RaltaRix.Adapters.Virtual";

			return String.Empty;
		}

        public virtual Boolean IsMultiSelect(ref ObjectUri o)
        {
            // The `as` cast yields null when the resolved object is not a ListView, and that case
            // is reported as an invalid "o".
            ListView target = Broker.GetObjectFromId(o.Id) as ListView;
            if (target == null)
                throw new ArgumentNullException("o");

            return target.MultiSelect;            
        }

        public virtual ListViewView GetView(ref ObjectUri o)
        {
            ListView target = Broker.GetObjectFromId(o.Id) as ListView;
            if (target == null)
                throw new ArgumentNullException("o");

            // Translates the WinForms View value into the contract's ListViewView, so callers
            // receive no WinForms type. An unmapped value throws ArgumentException.
            return ToListViewView(target.View);
        }

        public virtual void SetView(ref ObjectUri o, ListViewView view)
        {
            ListView target = Broker.GetObjectFromId(o.Id) as ListView;
            // Unlike the getters, this ignores an Id that does not resolve to a ListView. An
            // unmapped view throws inside ToWinFormsView before anything is assigned.
            if (target != null)
                target.View = ToWinFormsView(view);
        }

        public virtual int GetItemCount(ref ObjectUri o)
        {
            ListView target = Broker.GetObjectFromId(o.Id) as ListView;
            if (target == null)
                throw new ArgumentNullException("o");

            return target.Items.Count;
        }
        
        public virtual String[] GetColumns(ref ObjectUri o)
        {
            ListView target = Broker.GetObjectFromId(o.Id) as ListView;
            if (target == null)
                throw new ArgumentNullException("o");

			// Holds one entry per column header, in Columns collection order. A list with no
			// columns yields an empty array, not null.
			String[] items = new String[target.Columns.Count];
			for (int curItem = 0; curItem < target.Columns.Count; curItem++)
				items[curItem] = target.Columns[curItem].Text;
            return items;
        }

        public virtual Boolean ActivateSelectedItems(ref ObjectUri o)
        {
            ListView target = Broker.GetObjectFromId(o.Id) as ListView;
            if (target == null)
                throw new ArgumentNullException("o");

			Type targetType = target.GetType();
		    // OnItemActivate is protected on ListView, so it is found through reflection on the
		    // runtime type. Invoking it raises ItemActivate as a user activation would, and
		    // OnItemActivate below can then report ItemsActivated for a subscribed control.
		    MethodInfo methodInfo = targetType.GetMethod("OnItemActivate", BindingFlags.NonPublic | BindingFlags.Instance);
			if (methodInfo == null)
                throw new ApplicationException("Control does not support OnItemActivate method");

            // Reflection's Invoke wraps any exception thrown inside the called method in a
            // TargetInvocationException. The method returns true whenever the invocation
            // completes.
            methodInfo.Invoke(target, new object[] {EventArgs.Empty});

            return true;
        }

        public virtual String GetItemText(ref ObjectUri o, int index)
        {
            ListView target = Broker.GetObjectFromId(o.Id) as ListView;
            if (target == null)
                throw new ArgumentNullException("o");

            // Indexes Items directly instead of going through GetListViewItem. An out-of-range
            // index therefore surfaces the collection's own exception, not the
            // ApplicationException used by the other item operations.
            ListViewItem listViewItem = target.Items[index];
            if (listViewItem != null)
                return listViewItem.Text;
            else
                return String.Empty;
        }

        public virtual String[] GetSubItemText(ref ObjectUri o, int index)
        {
            ListView target = Broker.GetObjectFromId(o.Id) as ListView;
            if (target == null)
                throw new ArgumentNullException("o");
			
			// In WinForms, SubItems[0] is the item itself, so entry 0 repeats the item's text and
			// entry n is column n. For example, item "A" with sub-items "B" and "C" yields
			// ["A","B","C"].
			ListViewItem listViewItem = GetListViewItem(target, index);
			String[] items = new String[listViewItem.SubItems.Count];
			for (int curItem = 0; curItem < listViewItem.SubItems.Count; curItem++)
				items[curItem] = listViewItem.SubItems[curItem].Text;
            return items;			
        }

        public virtual Boolean IsItemSelected(ref ObjectUri o, int index)
        {
            ListView target = Broker.GetObjectFromId(o.Id) as ListView;
            if (target == null)
                throw new ArgumentNullException("o");

			ListViewItem listViewItem = GetListViewItem(target, index);
            return listViewItem.Selected;
        }

        public virtual void EnsureVisible(ref ObjectUri o, int index)
        {
            ListView target = Broker.GetObjectFromId(o.Id) as ListView;
            if (target == null)
                throw new ArgumentNullException("o");

			// Passes the index straight to ListView.EnsureVisible, without the range check that
			// GetListViewItem applies.
			target.EnsureVisible(index);
        }

        public virtual void ClickItem(ref ObjectUri o, int index)
        {
            ListView target = Broker.GetObjectFromId(o.Id) as ListView;
            if (target == null)
                throw new ArgumentNullException("o");

            ListViewItem listViewItem = GetListViewItem(target, index);
            
			// The item is scrolled into view and selected before the click is simulated, so any
			// handler run by the click finds it selected.
			listViewItem.EnsureVisible();
			listViewItem.Selected = true;
            InvokeOnClick(target);
        }

        public virtual void ClickSubItem(ref ObjectUri o, int index, int columnIndex)
        {
            ListView target = Broker.GetObjectFromId(o.Id) as ListView;
            if (target == null)
                throw new ArgumentNullException("o");

            ListViewItem listViewItem = GetListViewItem(target, index);
            // Valid column indexes run from 0, the item's own cell, to SubItems.Count - 1. A
            // column past the item's last sub-item is rejected even when the list shows that
            // column.
            if (columnIndex < 0 || columnIndex >= listViewItem.SubItems.Count)
                throw new ArgumentOutOfRangeException("columnIndex");

			listViewItem.EnsureVisible();
			listViewItem.Selected = true;
            System.Drawing.Rectangle bounds = listViewItem.SubItems[columnIndex].Bounds;
            // Clicks the centre of the sub-item's bounds, halving with integer division. For
            // example, X=100, Width=50, Y=20, Height=17 gives the point (125, 28).
            OnPerformMouseClick(target, MouseButtons.Left, 1, bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2);
        }

        public virtual void DoubleClickItem(ref ObjectUri o, int index)
        {
			ListView target = Broker.GetObjectFromId(o.Id) as ListView;
            if (target == null)
                throw new ArgumentNullException("o");

            ListViewItem listViewItem = GetListViewItem(target, index);
            
			listViewItem.EnsureVisible();
			listViewItem.Selected = true;
            InvokeOnDoubleClick(target);
        }

        public virtual void RightClickItem(ref ObjectUri o, int index)
        {
            ListView target = Broker.GetObjectFromId(o.Id) as ListView;
            if (target == null)
                throw new ArgumentNullException("o");

            ListViewItem listViewItem = GetListViewItem(target, index);
            
			listViewItem.EnsureVisible();
			listViewItem.Selected = true;
    		// Right-clicks at Position, the item's top-left corner, not at the centre used by
    		// ClickSubItem.
    		OnPerformMouseClick(target, MouseButtons.Right, 1, listViewItem.Position.X, listViewItem.Position.Y);
        }

        public override void OnClick(Object sender, System.EventArgs e)
        {
            // The base handler runs first. The click is then reported as ItemClicked with the
            // first entry of SelectedIndices, and a click with nothing selected reports nothing.
            base.OnClick(sender, e);

            if (sender == null)
                throw new ArgumentNullException("sender");

            ListView target = sender as ListView;
            if (target == null)
                throw new ApplicationException("sender is not a ListView");

            if (target.SelectedIndices.Count == 0)
                return;

			ThrowEvent(Broker.GetIdFromObject(target), "ItemClicked", target.SelectedIndices[0]);
		}

        public override void OnDoubleClick(Object sender, System.EventArgs e)
        {
            // Mirrors OnClick but reports ItemDoubleClicked. An empty selection again reports
            // nothing.
            base.OnDoubleClick(sender, e);

            if (sender == null)
                throw new ArgumentNullException("sender");

            ListView target = sender as ListView;
            if (target == null)
                throw new ApplicationException("sender is not a ListView");

            if (target.SelectedIndices.Count == 0)
                return;

			ThrowEvent(Broker.GetIdFromObject(target), "ItemDoubleClicked", target.SelectedIndices[0]);		
		}

        public virtual void ShowItemContextMenu(ref ObjectUri o, int index)
        {
            ListView target = Broker.GetObjectFromId(o.Id) as ListView;
            if (target == null)
                throw new ArgumentNullException("o");
            ListViewItem listViewItem = GetListViewItem(target, index);
            
			listViewItem.EnsureVisible();
			listViewItem.Selected = true;

			// Opens the menu at the item's top-left Position, after scrolling to the item and
			// selecting it so that the menu relates to that item.
			OnShowContextMenu(target, listViewItem.Position.X, listViewItem.Position.Y);
		}

		#endregion

		/// <summary>
		/// Changes only this item's selection state and leaves every other item's state to the
		/// control. The index is range-checked by GetListViewItem.
		/// </summary>
		public virtual void SetSelected(ref ObjectUri o, int index, bool value) 
        {
			ListView target = Broker.GetObjectFromId(o.Id) as ListView;
            if (target == null)
                throw new ArgumentNullException("o");

            ListViewItem listViewItem = GetListViewItem(target, index);
			listViewItem.Selected = value;
		}

        #region events
        /// <summary>
        /// These accessors keep no handlers. The control's changes are reported instead by passing
        /// the matching event name to ThrowEvent in the handlers further down.
        /// </summary>
        public virtual event VirtualListViewEventDelegate ItemClicked
		{
			add
			{}
			remove
			{}
		}

		public virtual event VirtualListViewEventDelegate ItemDoubleClicked
		{
			add
			{}
			remove
			{}
		}

		public virtual event VirtualListViewEventDelegate ItemSelected
		{
			add
			{}
			remove
			{}
		}

		public virtual event VirtualEventDelegate ItemsActivated
		{
			add
			{}
			remove
			{}
		}

		public virtual event VirtualEventDelegate ListContentsChanged
		{
			add
			{}
			remove
			{}
		}
        
        /// <summary>
        /// Collects each item's main text only. Column text comes from GetSubItemText.
        /// </summary>
        public virtual String[] GetItems(ref ObjectUri o)
        {
            ListView target = Broker.GetObjectFromId(o.Id) as ListView;
            if (target == null)
                throw new ArgumentNullException("o");

            String[] items = new String[target.Items.Count];
            for (int curItem = 0; curItem < target.Items.Count; curItem++)
                items[curItem] = target.Items[curItem].Text;
			return items;
        }

        /// <summary>
        /// Current selected index.
        /// </summary>
        /// <returns>
        /// selected index if selection exists, else -1
        /// </returns>
        public virtual int GetSelectedIndex(ref ObjectUri o)
        {
            ListView target = Broker.GetObjectFromId(o.Id) as ListView;
            if (target == null)
                throw new ArgumentNullException("o");

            // SelectedItems is checked before indexing SelectedIndices, because SelectedIndices[0]
            // would fail when nothing is selected.
            return target.SelectedItems.Count > 0 ? target.SelectedIndices[0] : -1;
        }

        /// <summary>
        /// Select the item in the 'virtual' item list by its index.
        /// </summary>
        public virtual void SetSelectedIndex(ref ObjectUri o, int index)
        {
            ListView target = Broker.GetObjectFromId(o.Id) as ListView;
            if (target == null)
                throw new ArgumentNullException("o");

            // Clearing SelectedItems deselects every item, so after the Add the given index is the
            // only selection, even when MultiSelect is on.
            target.SelectedItems.Clear();
            target.SelectedIndices.Add(index);
        }

        /// <summary>
        /// Like the events above, this keeps no handlers. OnSelectedIndexChanged below reports the
        /// change under this event's name.
        /// </summary>
        public virtual event VirtualEventDelegate SelectedIndexChanged
		{
			add{}
			remove{}
		}

        #endregion
        #region subsciptions

        /// <summary>
        /// Calls the base subscription first and then adds the ListView-specific handlers. Objects
        /// that are not a ListView get only the base handlers.
        /// </summary>
        public override void SubscribeToEvents(Object o)
        {
            base.SubscribeToEvents(o);
            
            ListView target = o as ListView;
            if (target != null)
            {
                target.SelectedIndexChanged += new EventHandler(OnSelectedIndexChanged);
                target.ItemActivate += new EventHandler(OnItemActivate);
            } 
        }
       
        public override void UnSubscribeToEvents(Object o)
        {
            base.UnSubscribeToEvents(o);
            
            ListView target = o as ListView;
            if (target != null)
            {
                // Removal works with a fresh delegate, because delegates for the same instance
                // method on the same target compare equal.
                target.SelectedIndexChanged -= new EventHandler(OnSelectedIndexChanged);
                target.ItemActivate -= new EventHandler(OnItemActivate);
            } 
        }
        
        /// <summary>
        /// Reports every selection change with no arguments, so a receiver must query
        /// GetSelectedIndex to learn the new state.
        /// </summary>
        protected virtual void OnSelectedIndexChanged(object sender, System.EventArgs e)
        {
            ListView target = sender as ListView;
            if (target != null)
                ThrowEvent(Broker.GetIdFromObject(target), "SelectedIndexChanged");
        }

        /// <summary>
        /// Runs after a user activation and after ActivateSelectedItems. It reports ItemsActivated
        /// without any item indexes.
        /// </summary>
        protected virtual void OnItemActivate(object sender, System.EventArgs e)
        {
            ListView target = sender as ListView;
            if (target != null)
                ThrowEvent(Broker.GetIdFromObject(target), "ItemsActivated");
        }

        #endregion

        #region private methods

        /// <summary>
        /// Shared bounds check for the item operations. Any index outside 0 to Count - 1, including
        /// every index on an empty list, throws ApplicationException carrying the bad index.
        /// </summary>
        private ListViewItem GetListViewItem(ListView listView, int index)
		{
			if (index < 0 || index >= listView.Items.Count)
				throw new ApplicationException("No ListViewItem at index: " + index);
			return listView.Items[index];
		}

        /// <summary>
        /// Maps the five contract views one-to-one onto WinForms views. Values outside the named
        /// members throw ArgumentException.
        /// </summary>
        private View ToWinFormsView(ListViewView view)
        {
            switch (view)
            {
                case ListViewView.SmallIcon:
                    return View.SmallIcon;
                case ListViewView.LargeIcon:
                    return View.LargeIcon;
                case ListViewView.Details:
                    return View.Details;
                case ListViewView.List:
                    return View.List;
                case ListViewView.Tile:
                    return View.Tile;
                default:
                    throw new ArgumentException("Unknown ListViewView type");
            }
        }

        /// <summary>
        /// Inverse of ToWinFormsView. The default branch only catches values outside the enum's
        /// named members.
        /// </summary>
        private ListViewView ToListViewView(View view)
        {
            switch (view)
            {
                case View.SmallIcon:
                    return ListViewView.SmallIcon;
                case View.LargeIcon:
                    return ListViewView.LargeIcon;
                case View.Details:
                    return ListViewView.Details;
                case View.List:
                    return ListViewView.List;
                case View.Tile:
                    return ListViewView.Tile;
                default:
                    throw new ArgumentException("Unknown View type");
            }
        }

        #endregion
    }
}
