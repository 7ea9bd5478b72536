/*
 * Presents any Windows Forms ToolStripDropDownItem as a virtual menu item. It resolves the
 * ObjectUri through the broker to read the item's text as a path. The checked state and its change
 * events are reported as constants or left unwired, and event subscription adds nothing beyond
 * ToolStripItemTranslator.
 */
using System;
using System.Windows.Forms;

using Torrovio.Remoting;
using RaltaRix.Virtual.Interfaces;
using RaltaRix.Translators.DotNet.Virtual;
using RaltaRix.Translators.DotNet.WindowsForms;

namespace RaltaRix.Translators.DotNet.WindowsForms
{
    public class ToolStripDropDownItemTranslator : ToolStripItemTranslator, IVirtualMenuItem
    {
        #region Class [Public] -- Methods
        public ToolStripDropDownItemTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService)
            : base(virtualBroker, invokeManagementService) { }

        /// <summary>
        /// Accepts ToolStripDropDownItem and every subclass, such as ToolStripMenuItem and
        /// ToolStripDropDownButton.
        /// </summary>
        public override bool Supports(object o)
        {
            if (o == null) return false;
            if (o is ToolStripDropDownItem) return true;

            return false;
        }

        public override string VirtualInterfaceTypeName(object o)
        {
            if (Supports(o))
                return "RaltaRix.Virtual.Interfaces.IVirtualMenuItem,RaltaRix.Virtual.Interfaces";

            return string.Empty;
        }

        public override string TargetTypeName(object o)
        {
            if (Supports(o))
                return "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualMenuItem, RaltaRix.Adapters.Virtual";

            return string.Empty;
        }

        #endregion

        #region Class [Public] -- Implementation of IVirtualMenuItem

        /// <summary>
        /// Throws ArgumentNullException naming o when the Id does not resolve to a
        /// ToolStripDropDownItem.
        /// </summary>
        public virtual string GetPath(ref ObjectUri o)
        {
            ToolStripDropDownItem pMenuItem = Broker.GetObjectFromId(o.Id) as ToolStripDropDownItem;
            if (pMenuItem == null) throw new ArgumentNullException("o");

            // The path is only the separator followed by the item's own text, with no parent
            // items: an item with the text "File" gives "../File".
            const string pathSeparator = "../";
            return pathSeparator + pMenuItem.Text;
        }

        /// <summary>
        /// Always false, with no broker lookup.
        /// </summary>
        public virtual bool GetChecked(ref ObjectUri o)
        {
            return false;
        }

        /// <summary>
        /// Both events have empty accessors, so handlers passed to add are not kept and are never
        /// called by this class.
        /// </summary>
        public virtual event VirtualEventDelegate CheckedChanged
        {
            add { }
            remove { }
        }

        public virtual event VirtualEventDelegate CheckStateChanged
        {
            add { }
            remove { }
        }

        #endregion

        #region Class [Public] -- Overrides of ToolStripItemTranslator methods

        /// <summary>
        /// Only the base subscription does any work here; the cast result is not used for any
        /// further wiring.
        /// </summary>
        public override void SubscribeToEvents(object o)
        {
            base.SubscribeToEvents(o);
            ToolStripDropDownItem c = o as ToolStripDropDownItem;
        }

        public override void UnSubscribeToEvents(object o)
        {
            base.UnSubscribeToEvents(o);
            ToolStripDropDownItem c = o as ToolStripDropDownItem;
        }

        #endregion
    }
}
