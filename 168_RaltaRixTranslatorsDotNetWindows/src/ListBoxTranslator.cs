/*
 * Serves broker requests for Windows Forms ListBox controls through two interfaces: the plain
 * list-box one, and an extended one with ranged item reads and selection by text. Every request
 * resolves the ObjectUri id through Broker and throws ArgumentNullException on "o" when the id
 * does not map to a ListBox. Item text always comes from each item's ToString, so the Ex methods
 * and GetItems agree. Simulated clicks scroll, select and then raise the click, in that order.
 * SubscribeToEvents forwards SelectedIndexChanged through ThrowEvent, including changes this class
 * makes itself.
 */
using System;
using System.Windows.Forms;

using Torrovio.Interop;
using Torrovio.Remoting;

using RaltaRix.Virtual.Interfaces;
using RaltaRix.Translators.DotNet.Virtual;

namespace RaltaRix.Translators.DotNet.WindowsForms {
	public class ListBoxTranslator : BaseControlTranslator, IVirtualListBox, IVirtualListControlEx {
		public ListBoxTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService) : base(virtualBroker, invokeManagementService) { }

		public override bool Supports(object o) {
			if (o == null) return false;

			if (o is ListBox) return true;      

			return false;
		}

		/// <summary>
		/// The value is two assembly-qualified names joined by a vertical bar, with the extended
		/// list interface first.
		/// </summary>
		public override string VirtualInterfaceTypeName(object o) { if (Supports(o)) return "RaltaRix.Virtual.Interfaces.IVirtualListControlEx, RaltaRix.Virtual.Interfaces|RaltaRix.Virtual.Interfaces.IVirtualListBox, RaltaRix.Virtual.Interfaces";
		return string.Empty; }

		public override string TargetTypeName(object o) {
			if (Supports(o)) return "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualListBoxEx, RaltaRix.Adapters.Virtual";
			return string.Empty;
		}

		#region IVirtualListBox Members		
		public virtual bool GetMultiSelect(ref ObjectUri o) {
			ListBox me = Broker.GetObjectFromId(o.Id) as ListBox;
			if ( me == null ) throw new ArgumentNullException("o");

			// Both multi-selection modes count as multi-select; One and None give false.
			if ( me.SelectionMode == SelectionMode.MultiSimple ) return true;
			if ( me.SelectionMode == SelectionMode.MultiExtended ) return true;

			return false;
		}

		public virtual int GetCount(ref ObjectUri o) {
			ListBox me = Broker.GetObjectFromId(o.Id) as ListBox;
			if ( me == null ) throw new ArgumentNullException("o");
			
			return me.Items.Count;
		}

		public virtual int[] GetSelectedIndices(ref ObjectUri o) {
			ListBox me = Broker.GetObjectFromId(o.Id) as ListBox;
			if ( me == null ) throw new ArgumentNullException("o");
			
			// Copies the selected indices in collection order into a plain array; with nothing
			// selected the result is empty.
			int[] indices = new int[me.SelectedIndices.Count];
			for (int cnt = 0; cnt < me.SelectedIndices.Count; cnt ++){
				indices[cnt] = me.SelectedIndices[cnt];
			}
			return indices;
		}

		public virtual void SetSelected(ref ObjectUri o, int index, bool value) {
			ListBox me = Broker.GetObjectFromId(o.Id) as ListBox;
			if (me == null) throw new ArgumentNullException("o");

			// If the index is bigger or equal to the number of items in the list box return.
			if (index >= me.Items.Count) return;
			
			// If the value is true
			if (value){
			// Select the index of the list box if it has not already been selected
				if (!me.SelectedIndices.Contains(index)){
					me.SelectedIndices.Add(index);
				}else{
					return;
				}
			}else{
			// Remove the item from the collection of selected items if the item has already been selected
				if (me.SelectedIndices.Contains(index)){
					me.SelectedIndices.Remove(index);
				}else{
					return;
				}
			}
		}

		public virtual void PerformClick(ref ObjectUri o, int index) {
			ListBox me = Broker.GetObjectFromId(o.Id) as ListBox;
			if (me == null) throw new ArgumentNullException("o");
			
			// The item is scrolled to and selected before the click is raised, so click handlers
			// already see it selected.
			EnsureVisible(ref o,  index);
			SetSelected(ref o, index, true);
			InvokeOnClick(me);
		}

		public virtual void PerformDoubleClick(ref ObjectUri o, int index) {
			ListBox me = Broker.GetObjectFromId(o.Id) as ListBox;
			if (me == null) throw new ArgumentNullException("o");
			
			EnsureVisible(ref o,index);
			SetSelected(ref o, index, true);
			InvokeOnDoubleClick(me);
		}

		public virtual void EnsureVisible(ref ObjectUri o, int index) {
			ListBox me = Broker.GetObjectFromId(o.Id) as ListBox;
			if (me == null) throw new ArgumentNullException("o");

			// Visibility is achieved by making index the top visible row.
			me.TopIndex = index;
		}

		public virtual string[] GetItems(ref ObjectUri o) {
			ListBox me = Broker.GetObjectFromId(o.Id) as ListBox;
			if (me == null) throw new ArgumentNullException("o");

			string[] items = new string[me.Items.Count];
			for (int i = 0; i < me.Items.Count; i ++)
				items[i] = me.Items[i].ToString();

			return items;
		}

		public virtual int GetSelectedIndex(ref ObjectUri o) {
			ListBox me = Broker.GetObjectFromId(o.Id) as ListBox;
			if (me == null) throw new ArgumentNullException("o");
			return me.SelectedIndex;
		}

		public virtual void SetSelectedIndex(ref ObjectUri o, int index) {
			ListBox me = Broker.GetObjectFromId(o.Id) as ListBox;
			if (me == null) throw new ArgumentNullException("o");
			me.SelectedIndex = index;
		}

		public virtual event VirtualEventDelegate SelectedIndexChanged { add { } remove { } }
		#endregion		
		
		#region IVirtualListControlEx Members		
		/// <summary>
		/// Delegates to GetCount so both interfaces report the same number.
		/// </summary>
		public int GetCountEx(ref ObjectUri o) { return GetCount(ref o); }

		public string[] GetItemsEx(ref ObjectUri o, int startIndex, int count) {
			// Takes a slice of the full item list: with 5 items, startIndex 2 and count 2 return
			// items 2 and 3. A range running past the end makes Array.Copy throw.
			string[] allItems = GetItems(ref o);
			string[] items = new string[count];
			System.Array.Copy(allItems, startIndex, items, 0, count);
			return items;
		}
				
		/// <summary>
		/// Gives the selected item's ToString text, or null when nothing is selected.
		/// </summary>
		public string GetSelectedItemEx(ref ObjectUri o) {
			ListBox me = Broker.GetObjectFromId(o.Id) as ListBox;
			if (me == null) throw new ArgumentNullException("o");

			object item = me.SelectedItem;
			if (item != null) return item.ToString();
			
			return null;
		}
		
		public void SetSelectedItemEx(ref ObjectUri o, string value) {
			ListBox me = Broker.GetObjectFromId(o.Id) as ListBox;
			if (me == null) throw new ArgumentNullException("o");

			// FindStringExact matches the whole item text without regard to case and returns -1
			// when nothing matches; for items "Red" and "Blue", the value "blue" gives index 1.
			int idx = me.FindStringExact(value);
			if (idx == -1) {
				ArgumentException e = new ArgumentException (string.Format("DotNet.WindowsForms.ListBoxTranslator.SetSelectedItemEx: Could not find item with the text {0}.", value));
				ScoutInterop.TraceException(TraceSource.TraceBrokerInterface, e);
				throw e;
			}
			
			me.SelectedIndex = idx;
		}
		#endregion

		public override void SubscribeToEvents(object o) {
			base.SubscribeToEvents(o);

			ListBox ctrl = o as ListBox;
			if (ctrl != null) {
				// This handler must be removed with UnSubscribeToEvents. A second subscribe
				// without an unsubscribe would forward each change twice.
				ctrl.SelectedIndexChanged += new EventHandler(OnSelectedIndexChanged);
			}
		}

		public override void UnSubscribeToEvents(object o) {
			base.UnSubscribeToEvents(o);

			ListBox ctrl = o as ListBox;
			if (ctrl != null) {
				ctrl.SelectedIndexChanged -= new EventHandler(OnSelectedIndexChanged);
			}
		}

		protected virtual void OnSelectedIndexChanged(object sender, System.EventArgs e) {
			ListBox me = sender as ListBox;
			if (me != null) {
				// Translates the control back into its ObjectUri, the same id callers pass to the
				// methods above.
				ObjectUri o = Broker.GetIdFromObject(me);
				ThrowEvent(o, "SelectedIndexChanged");          
			}
		}
	}
}
