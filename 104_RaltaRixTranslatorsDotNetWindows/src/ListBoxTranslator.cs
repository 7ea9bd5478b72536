/*
 * Lets virtual clients drive a Windows Forms ListBox: each method resolves the ObjectUri id
 * through the broker to the live ListBox, then reads or changes its items, selection or scroll
 * position. The Ex methods build on the plain ones, with GetCountEx and GetItemsEx reusing
 * GetCount and GetItems. PerformClick and PerformDoubleClick chain EnsureVisible and SetSelected
 * before the click is invoked. Every method that looks up the control throws ArgumentNullException
 * when the id does not resolve to a ListBox. Selection changes are relayed back once
 * SubscribeToEvents has hooked SelectedIndexChanged.
 */
using System;
using Torrovio.Remoting;
using Torrovio.Interop;
using System.Windows.Forms;
using RaltaRix.Virtual.Interfaces;
using RaltaRix.Translators.DotNet.Virtual;

namespace RaltaRix.Translators.DotNet.WindowsForms
{
    /// <summary>
    /// Translator for the Windows Forms ListBox control.
    /// </summary>
    /// <remarks>Inherits ListControl</remarks>
    public class ListBoxTranslator : BaseControlTranslator, IVirtualListBox
    {
        #region constructor
        public ListBoxTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService)
            : base(virtualBroker, invokeManagementService)
        {
        }
        #endregion //constructor

        #region ITranslator overrides

        /// <summary>
        /// CheckedListBox derives from ListBox, so the type test accepts it as well.
        /// </summary>
        public override bool Supports(object o)
        {
            if (o == null)
            {
                return false;
            }
            if (o is ListBox)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The result holds two assembly-qualified names joined by a vertical bar, with the Ex
        /// interface placed before the plain one.
        /// </summary>
        public override string VirtualInterfaceTypeName(object o)
        {
            if (Supports(o))
            {
                // The first interface that this class supports is returned - if one exists.
                // IVirtualListControlEx inherits IVirtualListBox so it must come first.
                return "RaltaRix.Virtual.Interfaces.IVirtualListControlEx, RaltaRix.Virtual.Interfaces|RaltaRix.Virtual.Interfaces.IVirtualListBox, RaltaRix.Virtual.Interfaces";
            }
            return string.Empty;
        }

        public override string TargetTypeName(object o)
        {
            if (Supports(o))
            {
                // VirtualListBoxEx inherits VirtualListBox so the Ex version must be used.
                return @"RaltaRix.Adapters.Virtual.VirtualTargets.VirtualListBoxEx, RaltaRix.Adapters.Virtual"; 
            }
            return string.Empty;

        }
        #endregion // ITranslator overrides

        #region IVirtualListBox interface implementation

        #region IVirtualListBox methods

        /// <summary>
        /// The modes One and None give false; only the two multi-selection modes give true.
        /// </summary>
        public virtual bool GetMultiSelect(ref ObjectUri o)
        {
            ListBox ctrl = Broker.GetObjectFromId(o.Id) as ListBox;
            if (ctrl == null)
            {
                throw new ArgumentNullException("o");
            }
            if (ctrl.SelectionMode == SelectionMode.MultiSimple)
            {
                return true;
            }
            if (ctrl.SelectionMode == SelectionMode.MultiExtended)
            {
                return true;
            }
            return false;
        }

        public virtual int GetCount(ref ObjectUri o)
        {
            ListBox l = Broker.GetObjectFromId(o.Id) as ListBox;
            if (l == null)
            {
                throw new ArgumentNullException("o");
            }
            return l.Items.Count;
        }

        /// <summary>
        /// Copies the selected indices into a new array, keeping the collection's order; with
        /// nothing selected the array is empty.
        /// </summary>
        public virtual int[] GetSelectedIndices(ref ObjectUri o)
        {
            ListBox l = Broker.GetObjectFromId(o.Id) as ListBox;
            if (l == null)
            {
                throw new ArgumentNullException("o");
            }
            int[] items = new int[l.SelectedIndices.Count];
            for (int i = 0; i < l.SelectedIndices.Count; i++)
            {
                items[i] = l.SelectedIndices[i];
            }
            return items;
        }

        // Use this method to set the selection when the SelectionMode property is set to MultiSimple or MultiExtended.
        public virtual void SetSelected(ref ObjectUri o, int index, Boolean value)
        {
            ListBox ctrl = Broker.GetObjectFromId(o.Id) as ListBox;
            if (ctrl == null)
            {
                throw new ArgumentNullException("o");
            }
            // An index at or past the item count is ignored without error; with 5 items, index 5
            // does nothing.
            if (index >= ctrl.Items.Count)
            {
                return;
            }
            if (value)
            {
                // The Contains checks stop an already selected index from being added again and
                // skip removing one that is not selected.
                if (!ctrl.SelectedIndices.Contains(index))
                {
                    ctrl.SelectedIndices.Add(index);
                }
            }
            else
            {
                if (ctrl.SelectedIndices.Contains(index))
                {
                    ctrl.SelectedIndices.Remove(index);
                }
            }
        }

        // Performs a single click of the item at index.
        public virtual void PerformClick(ref ObjectUri o, int index)
        {
            ListBox ctrl = Broker.GetObjectFromId(o.Id) as ListBox;
            if (ctrl == null)
            {
                throw new ArgumentNullException("o");
            }
            // Scrolling, then selecting, then clicking leaves the item in view and selected before
            // the click routine runs.
            EnsureVisible(ref o, index);
            // Make sure the item is selected
            this.SetSelected(ref o, index, true);
            // Invoke OnClick internal routine
            InvokeOnClick(ctrl);
        }

        // Performs a double click of the item at index
        public virtual void PerformDoubleClick(ref ObjectUri o, int index)
        {
            ListBox ctrl = Broker.GetObjectFromId(o.Id) as ListBox;
            if (ctrl == null)
            {
                throw new ArgumentNullException("o");
            }
            // Same order as PerformClick, so the double click acts on a visible, selected item.
            EnsureVisible(ref o, index);
            // Make sure the item is selected
            this.SetSelected(ref o, index, true);
            // Invoke OnDoubleClick internal routine
            InvokeOnDoubleClick(ctrl);
        }

        // Forces scrollbar to move so item at specified index is visible
        public virtual void EnsureVisible(ref ObjectUri o, int index)
        {
            ListBox ctrl = Broker.GetObjectFromId(o.Id) as ListBox;
            if (ctrl == null)
            {
                throw new ArgumentNullException("o");
            }

            // Setting TopIndex scrolls so the item at index becomes the first visible row, as far
            // as the list allows.
            ctrl.TopIndex = index;
        }

        // Gets all the items in the list box
        public virtual string[] GetItems(ref ObjectUri o)
        {
            ListBox ctrl = Broker.GetObjectFromId(o.Id) as ListBox;
            if (ctrl == null)
            {
                throw new ArgumentNullException("o");
            }
            // Each item is converted with ToString, so the strings come from the item objects
            // themselves and not from any DisplayMember.
            string[] items = new string[ctrl.Items.Count];
            for (int i = 0; i < ctrl.Items.Count; i++)
            {
                items[i] = ctrl.Items[i].ToString();
            }
            return items;
        }

        public virtual int GetSelectedIndex(ref ObjectUri o)
        {
            ListBox ctrl = Broker.GetObjectFromId(o.Id) as ListBox;
            if (ctrl == null)
            {
                throw new ArgumentNullException("o");
            }

            // SelectedIndex is -1 when nothing is selected.
            return ctrl.SelectedIndex;
        }

        public virtual void SetSelectedIndex(ref ObjectUri o, int index)
        {
            ListBox ctrl = Broker.GetObjectFromId(o.Id) as ListBox;
            if (ctrl == null)
            {
                throw new ArgumentNullException("o");
            }

            // Passing -1 clears the selection, and an index outside the items makes the ListBox
            // throw.
            ctrl.SelectedIndex = index;
        }

        #endregion // IVirtualListBox methods

        #region IVirtualListBox events

        /// <summary>
        /// Both accessors are empty; clients learn of changes only through OnSelectedIndexChanged.
        /// </summary>
        public virtual event VirtualEventDelegate SelectedIndexChanged
        {
            add { }
            remove { }
        }

        #endregion // IVirtualListBox events

        #endregion // IVirtualListBox interface implementation

        #region IVirtualListBoxEx interface implementation

        #region IVirtualListBoxEx methods

        public int GetCountEx(ref ObjectUri o)
        {
            return GetCount(ref o);
        }

        // Gets a subset of the items in the list box
        public string[] GetItemsEx(ref ObjectUri o, int startIndex, int count)
        {
            // All items are fetched, then a window of them is copied out; with 10 items,
            // startIndex 2 and count 3 returns items 2, 3 and 4. If startIndex plus count passes
            // the item count, Array.Copy throws.
            string[] items = GetItems(ref o);

            string[] returnItems = new string[count];
            Array.Copy(items, startIndex, returnItems, 0, count);

            return returnItems;
        }

        public string GetSelectedItemEx(ref ObjectUri o)
        {
            ListBox ctrl = Broker.GetObjectFromId(o.Id) as ListBox;
            if (ctrl == null)
            {
                throw new ArgumentNullException("o");
            }
            // Returns null when no item is selected.
            object item = ctrl.SelectedItem;
            if (item != null)
            {
                return item.ToString();
            }
            return null;
        }

        // Set the selection to the item with the specified text.
        public void SetSelectedItemEx(ref ObjectUri o, String value)
        {
            ListBox ctrl = Broker.GetObjectFromId(o.Id) as ListBox;
            if (ctrl == null)
            {
                throw new ArgumentNullException("o");
            }
            // Find the index of the item here.  Faster than finding the item itself.
            int index = ctrl.FindStringExact(value);
            // FindStringExact matches the whole item text without regard to case and returns -1
            // when nothing matches; the miss is traced before the exception is thrown to the
            // caller.
            if (index == -1)
            {
                Exception ex = new ArgumentException(string.Format("DotNet.WindowsForms.ListBoxTranslator.SetSelectedItemEx: Could not find item with the text {0}.",value));
                ScoutInterop.TraceException(TraceSource.All, ex);
                throw ex;
            }
            ctrl.SelectedIndex = index;
        }

        #endregion // IVirtualListBoxEx methods

        #endregion // IVirtualListBoxEx interface implementation

        #region event subscription

        public override void SubscribeToEvents(object o)
        {
            base.SubscribeToEvents(o);

            ListBox l = o as ListBox;
            if(l != null)
            {
                // Hooked here so that selection changes from the user or from methods such as
                // SetSelected reach OnSelectedIndexChanged.
                l.SelectedIndexChanged +=new EventHandler(OnSelectedIndexChanged);
            }
        }

        public override void UnSubscribeToEvents(object o)
        {
            base.UnSubscribeToEvents(o);

            ListBox l = o as ListBox;
            if(l != null)
            {
                // Removal succeeds because a new delegate with the same target and method equals
                // the one added.
                l.SelectedIndexChanged -=new EventHandler(OnSelectedIndexChanged);
            }
        }

        protected virtual void OnSelectedIndexChanged(object sender, EventArgs e)
        {
            ListBox lbox = sender as ListBox;
            if(lbox != null)
            {
                // Tell clients that this SelectedIndexChanged event was fired
                ThrowEvent(Broker.GetIdFromObject(lbox), "SelectedIndexChanged");
            }
        }
        #endregion //event subscription
    }
}
