/*
 * Connects a Windows Forms ToolStripComboBox to the virtual combo box interface, so a remote
 * caller can count and list items, read and set the selected index, and be told when the selection
 * changes. Each member resolves o.Id to the live item through the broker. Getters throw if that
 * fails and the setter ignores it. SubscribeToEvents hooks the item's selection event, and the
 * handler forwards it by id and name through ThrowEvent.
 */
using RaltaRix.Virtual.Interfaces;
using Torrovio.Remoting;
using System;
using System.Windows.Forms;
using RaltaRix.Translators.DotNet.Virtual;

namespace RaltaRix.Translators.DotNet.WindowsForms
{
    /// <summary>
    /// Derives from the tool strip item translator, since a ToolStripComboBox lives on a tool strip
    /// rather than being a standalone Control.
    /// </summary>
    public class ToolStripComboBoxTranslator : ToolStripItemTranslator,
        IVirtualComboBox
    {
        #region Virtual Object Methods (and others used widely)

        /// <summary>
        /// Initializes a new instance of the <see cref="ToolStripComboBoxTranslator"/> class.
        /// </summary>
        /// <param name="virtualBroker">The virtual broker.</param>
        /// <param name="invokeManagementService">The invoke management service.</param>
        public ToolStripComboBoxTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService)
            : base(virtualBroker, invokeManagementService)
        {
        }

        /// <summary>
        /// Determines whether the specified object is supported.
        /// </summary>
        /// <param name="o">The object.</param>
        /// <returns>
        /// 	<c>true</c> if the specified object is supported; otherwise, <c>false</c>.
        /// </returns>
        public override bool Supports(object o)
        {
            // Null and anything that is not a ToolStripComboBox are rejected, which also makes
            // both type-name methods return empty strings.
            if (o == null) return false;

            if (o is ToolStripComboBox) return true;
            return false;
        }

        /// <summary>
        /// Virtuals the interface type name.
        /// </summary>
        /// <param name="o">The object.</param>
        /// <returns></returns>
        public override string VirtualInterfaceTypeName(object o)
        {
            if (Supports(o))
            {
                // An assembly-qualified "Type,Assembly" name for the virtual combo box interface.
                return "RaltaRix.Virtual.Interfaces.IVirtualComboBox,RaltaRix.Virtual.Interfaces";
            }
            return string.Empty;
        }

        /// <summary>
        /// Targets the name of the type.
        /// </summary>
        /// <param name="o">The object.</param>
        /// <returns></returns>
        public override string TargetTypeName(object o)
        {
            if (Supports(o))
            {
                // Names the concrete virtual combo box target type.
                return "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualComboBox, RaltaRix.Adapters.Virtual";
            }
            return string.Empty;
        }
        #endregion

        #region IVirtualListControl Members

        /// <summary>
        /// Gets the number of items.
        /// </summary>
        /// <param name="o">The o.</param>
        /// <returns></returns>
        public virtual int GetCount(ref ObjectUri o)
        {
            // An unknown id or an object of another type throws ArgumentNullException naming "o",
            // the rule shared by every getter here.
            var c = this.Broker.GetObjectFromId(o.Id) as ToolStripComboBox;
            if (c == null) throw new ArgumentNullException("o");

            // Always equal to the length of the array GetItems would return at the same moment.
            return c.Items.Count;
        }

        /// <summary>
        /// Gets the items.
        /// </summary>
        /// <param name="o">The o.</param>
        /// <returns></returns>
        public virtual string[] GetItems(ref ObjectUri o)
        {
            var c = this.Broker.GetObjectFromId(o.Id) as ToolStripComboBox;
            if (c == null) throw new ArgumentNullException("o");

            // Each item is turned into text with ToString, so items 3 and "x" give ["3", "x"]; an
            // empty list gives an empty array.
            var items = new string[c.Items.Count];
            for (var i = 0; i < c.Items.Count; i++)
            {
                items[i] = c.Items[i].ToString();
            }
            return items;
        }

        /// <summary>
        /// Gets the index of the selected.
        /// </summary>
        /// <param name="o">The o.</param>
        /// <returns></returns>
        public virtual int GetSelectedIndex(ref ObjectUri o)
        {
            var c = this.Broker.GetObjectFromId(o.Id) as ToolStripComboBox;
            if (c == null) throw new ArgumentNullException("o");

            // Passed through unchanged, so -1 means no item is selected.
            return c.SelectedIndex;
        }

        /// <summary>
        /// Sets the index of the selected.
        /// </summary>
        /// <param name="o">The o.</param>
        /// <param name="index">The index.</param>
        public virtual void SetSelectedIndex(ref ObjectUri o, int index)
        {
            // A failed lookup makes this a silent no-op instead of an error.
            var c = this.Broker.GetObjectFromId(o.Id) as ToolStripComboBox;
            if (c != null)
            {
                // The index goes to the control unchecked, so any range rule is the control's own.
                c.SelectedIndex = index;
            }
        }

        /// <summary>
        /// Occurs when [selected index changed].
        /// </summary>
        public virtual event VirtualEventDelegate SelectedIndexChanged
        {
            // Handlers added through the interface are not kept; selection changes are sent
            // through ThrowEvent in OnSelectedIndexChanged instead.
            add {; }
            remove {; }
        }
        #endregion

        #region SubscribeEvents/UnsubscribeEvents

        /// <summary>
        /// Subscribes to events.
        /// </summary>
        /// <param name="o">The o.</param>
        public override void SubscribeToEvents(object o)
        {
            // Runs the base subscription before adding the selection hook.
            base.SubscribeToEvents(o);

            var c = o as ToolStripComboBox;
            if (c != null)
            {
                // Adding the same handler twice would make each change raise two events, so
                // subscription and unsubscription must stay paired.
                c.SelectedIndexChanged += OnSelectedIndexChanged;
            }
        }

        /// <summary>
        /// Unsubscribes to events.
        /// </summary>
        /// <param name="o">The o.</param>
        public override void UnSubscribeToEvents(object o)
        {
            base.UnSubscribeToEvents(o);
            var c = o as ToolStripComboBox;
            if (c != null)
            {
                // Removes exactly the delegate added in SubscribeToEvents.
                c.SelectedIndexChanged -= OnSelectedIndexChanged;
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Called when [selected index changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected virtual void OnSelectedIndexChanged(object sender, EventArgs e)
        {
            var c = sender as ToolStripComboBox;
            if (c != null)
            {
                // Maps the sender back to its broker id and raises the event under the name
                // "SelectedIndexChanged".
                this.ThrowEvent(this.Broker.GetIdFromObject(c), "SelectedIndexChanged");
            }
        }

        #endregion
    }
}
