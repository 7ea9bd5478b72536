/*
 * Presents a Windows Forms ToolStripComboBox as a virtual combo box. On top of the item behaviour
 * inherited from ToolStripItemTranslator, it reads the item count, the item texts and the selected
 * index, and it can set the selected index. When the broker subscribes it to an object, it also
 * listens to the combo box's own SelectedIndexChanged and forwards it through ThrowEvent under the
 * same name.
 */
using System;
using System.Windows.Forms;

using Torrovio.Remoting;
using RaltaRix.Virtual.Interfaces;
using RaltaRix.Translators.DotNet.Virtual;
using RaltaRix.Translators.DotNet.WindowsForms;

namespace RaltaRix.Translators.DotNet.WindowsForms
{
    public class ToolStripComboBoxTranslator : ToolStripItemTranslator, IVirtualComboBox
    {
        #region Class [Public] -- Methods

        public ToolStripComboBoxTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService)
            : base(virtualBroker, invokeManagementService)
        { }

        public override bool Supports(object o)
        {
            if (o == null) return false;
            if (o is ToolStripComboBox) return true;

            return false;
        }

        public override string VirtualInterfaceTypeName(object o)
        {
            if (Supports(o))
                return "RaltaRix.Virtual.Interfaces.IVirtualComboBox,RaltaRix.Virtual.Interfaces";

            return string.Empty;
        }

        public override string TargetTypeName(object o)
        {
            if (Supports(o))
                return "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualComboBox, RaltaRix.Adapters.Virtual";

            return string.Empty;
        }

        #endregion

        #region Class [Public] -- Implementation of IVirtualComboBox

        public virtual int GetCount(ref ObjectUri o)
        {
            // An Id that does not resolve to a ToolStripComboBox throws ArgumentNullException
            // naming o, as in the other getters.
            ToolStripComboBox pComboBox = Broker.GetObjectFromId(o.Id) as ToolStripComboBox;
            if (pComboBox == null) throw new ArgumentNullException("o");

            return pComboBox.Items.Count;
        }

        public virtual string[] GetItems(ref ObjectUri o)
        {
            ToolStripComboBox pComboBox = Broker.GetObjectFromId(o.Id) as ToolStripComboBox;
            if (pComboBox == null) throw new ArgumentNullException("o");

            // Each item is turned into text with ToString, keeping the collection order; an empty
            // combo box gives an empty array.
            string[] result = new string[pComboBox.Items.Count];
            for (int i = 0; i < pComboBox.Items.Count; ++i)
                result[i] = pComboBox.Items[i].ToString();

            return result;
        }

        public virtual int GetSelectedIndex(ref ObjectUri o)
        {
            ToolStripComboBox pComboBox = Broker.GetObjectFromId(o.Id) as ToolStripComboBox;
            if (pComboBox == null) throw new ArgumentNullException("o");

            // Returns -1 when nothing is selected.
            return pComboBox.SelectedIndex;
        }

        /// <summary>
        /// Unlike the getters, an Id that does not resolve does nothing here. Windows Forms accepts
        /// -1 to clear the selection and throws ArgumentOutOfRangeException for values below -1 or
        /// at or above Items.Count.
        /// </summary>
        public virtual void SetSelectedIndex(ref ObjectUri o, int index)
        {
            ToolStripComboBox pComboBox = Broker.GetObjectFromId(o.Id) as ToolStripComboBox;
            if (pComboBox != null) pComboBox.SelectedIndex = index;
        }

        /// <summary>
        /// The accessors store nothing, so handlers attached through this event are never called;
        /// changes reach listeners only through ThrowEvent in OnSelectedIndexChanged.
        /// </summary>
        public virtual event VirtualEventDelegate SelectedIndexChanged
        {
            add { }
            remove { }
        }
        #endregion

        #region Class [Public] -- Overrides of ToolStripItemTranslator methods

        public override void SubscribeToEvents(object o)
        {
            // The base subscription runs first, so the inherited item events stay wired alongside
            // the combo-specific one.
            base.SubscribeToEvents(o);
            ToolStripComboBox c = o as ToolStripComboBox;
            if (c != null)
            {
                c.SelectedIndexChanged += new EventHandler(OnSelectedIndexChanged);
            }
        }

        public override void UnSubscribeToEvents(object o)
        {
            base.UnSubscribeToEvents(o);
            ToolStripComboBox c = o as ToolStripComboBox;
            if (c != null)
            {
                // A new delegate for the same instance method compares equal to the one added
                // earlier, so this removes the handler attached in SubscribeToEvents.
                c.SelectedIndexChanged -= new EventHandler(OnSelectedIndexChanged);
            }
        }

        #endregion

        #region Class [Protected] -- Protected virtual methods

        protected virtual void OnSelectedIndexChanged(object sender, EventArgs e)
        {
            ToolStripComboBox comboBox = sender as ToolStripComboBox;
            if (comboBox != null)
            {
                // Converts the sender back to its broker Id so the event is reported against the
                // same object that callers address by ObjectUri.
                ThrowEvent(Broker.GetIdFromObject(comboBox), "SelectedIndexChanged");
            }
        }

        #endregion
    }
}
