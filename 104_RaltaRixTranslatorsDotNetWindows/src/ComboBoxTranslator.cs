/*
 * Exposes a Windows Forms ComboBox to remote callers as both a virtual combo box and an extended
 * list control. Callers pass an ObjectUri whose Id the broker maps back to the live control. Item
 * text is read through each item's ToString, and the extended methods build paging and text-based
 * selection on top of the basic getters. SubscribeToEvents hooks SelectedIndexChanged so that
 * selection changes are forwarded by name through ThrowEvent. UnSubscribeToEvents with the same
 * control detaches them.
 */
using System;
using System.Windows.Forms;
using Torrovio.Interop;
using RaltaRix.Virtual.Interfaces;
using Torrovio.Remoting;

namespace RaltaRix.Translators.DotNet.WindowsForms
{
    public class ComboBoxTranslator : BaseControlTranslator, IVirtualComboBox, IVirtualListControlEx
    {
        public ComboBoxTranslator(Virtual.CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService) : base(virtualBroker, invokeManagementService)
        { }

        public override bool Supports(object o)
        {
            if (o == null)
                return false;

            if (o is ComboBox)
                return true;

            return false;
        }

        public override string VirtualInterfaceTypeName(object o)
        {
            if (this.Supports(o))
            {
                // Both interface names are returned in one string joined by "|", because this
                // translator implements both.
                return "RaltaRix.Virtual.Interfaces.IVirtualListControlEx, RaltaRix.Virtual.Interfaces" + "|" + "RaltaRix.Virtual.Interfaces.IVirtualComboBox, RaltaRix.Virtual.Interfaces";
            }
            else
            {
                return string.Empty;
            }
        }

        public override string TargetTypeName(object o)
        {
            if (this.Supports(o)) {
                return "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualComboBoxEx, RaltaRix.Adapters.Virtual";
            } else {
                return string.Empty;
            }
        }

        /// <summary>
        /// The getters throw ArgumentNullException naming o when the Id does not resolve to a
        /// ComboBox.
        /// </summary>
        public virtual int GetCount(ref ObjectUri o)
        {
            ComboBox control = Broker.GetObjectFromId(o.Id) as ComboBox;
            
            if (control == null)
                throw new ArgumentNullException("o");

            return control.Items.Count;
        }

        public virtual string[] GetItems(ref ObjectUri o)
        {
            ComboBox control = Broker.GetObjectFromId(o.Id) as ComboBox;

            if (control == null)
                throw new ArgumentNullException("o");

            // The result is a snapshot of each item's ToString text. For three items it is a
            // three-element array, and later list changes are not reflected in it.
            string[] items = new string[control.Items.Count];

            for (int i = 0; i < control.Items.Count; i++)
            {
                items[i] = control.Items[i].ToString();
            }

            return items;
        }

        public virtual int GetSelectedIndex(ref ObjectUri o)
        {
            ComboBox control = Broker.GetObjectFromId(o.Id) as ComboBox;

            if (control == null)
                throw new ArgumentNullException("o");

            return control.SelectedIndex;
        }

        /// <summary>
        /// No-op for an unresolved Id. Otherwise the index must lie in -1..Count-1, since -1 clears
        /// the selection and any other value out of range makes the ComboBox throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public virtual void SetSelectedIndex(ref ObjectUri o, int index)
        {
            ComboBox control = Broker.GetObjectFromId(o.Id) as ComboBox;

            if (control != null)
                control.SelectedIndex = index;
        }

        public virtual event VirtualEventDelegate SelectedIndexChanged
        {
            add
            {

            }
            remove
            {

            }
        }

        public int GetCountEx(ref ObjectUri o)
        {
            return this.GetCount(ref o);
        }

        /// <summary>
        /// Copies a window of the full item list. With five items, startIndex 1 and count 3, the
        /// result holds items 1, 2 and 3. A window reaching past the end makes Array.Copy throw, as
        /// does a negative start or count.
        /// </summary>
        public string[] GetItemsEx(ref ObjectUri o, int startIndex, int count)
        {
            string[] items = GetItems(ref o);

            string[] selectedItems = new string[count];
            Array.Copy(items, startIndex, selectedItems, 0, count);

            return selectedItems;
        }

        /// <summary>
        /// Returns null when nothing is selected, otherwise the selected item's text.
        /// </summary>
        public string GetSelectedItemEx(ref ObjectUri o)
        {
            ComboBox control = Broker.GetObjectFromId(o.Id) as ComboBox;
            
            if (control == null)
                throw new ArgumentNullException("o");

            object value = control.SelectedItem;

            if (value == null)
                return null;

            return value.ToString();
        }

        public void SetSelectedItemEx(ref ObjectUri o, string value)
        {
            ComboBox control = Broker.GetObjectFromId(o.Id) as ComboBox;

            if (control == null)
                throw new ArgumentNullException("o");

            // FindStringExact matches whole item text without regard to case and returns the first
            // match, or -1.
            int index = control.FindStringExact(value);

            if (index == -1)
            {
                // The failure is traced before it is thrown, so it is recorded even if the caller
                // swallows it.
                ArgumentException ex = new ArgumentException(string.Format("DotNet.WindowsForms.ComboBoxTranslator.SetSelectedItemEx: " +
                    "Could not find item with the text {0}.", value));

                ScoutInterop.TraceException(Torrovio.Interop.ScoutInterop.trcSourceMask, ex);
                throw ex;
            }

            control.SelectedIndex = index;
        }

        /// <summary>
        /// The base handlers are attached first, then the selection event. Repeated calls attach
        /// duplicates.
        /// </summary>
        public override void SubscribeToEvents(object o)
        {
            base.SubscribeToEvents(o);

            ComboBox control = o as ComboBox;

            if (control != null)
            {
                control.SelectedIndexChanged += new EventHandler(OnSelectedIndexChanged);
            }
        }

        public override void UnSubscribeToEvents(object o)
        {
            base.UnSubscribeToEvents(o);

            ComboBox control = o as ComboBox;

            if (control != null)
            {
                control.SelectedIndexChanged -= new EventHandler(OnSelectedIndexChanged);
            }
        }

        /// <summary>
        /// Events from a sender that is not a ComboBox are ignored.
        /// </summary>
        protected virtual void OnSelectedIndexChanged(object sender, EventArgs e)
        {
            ComboBox control = sender as ComboBox;

            if (control != null)
                this.ThrowEvent(Broker.GetIdFromObject(control), "SelectedIndexChanged");
        }
    }
}
