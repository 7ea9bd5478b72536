/*
 * Maps any Windows Forms ToolStripDropDownItem onto the virtual menu item interface, exposing a
 * path built from the item's text, a checked state, and two checked-state events. It derives from
 * the tool strip item translator and adds no event hooks of its own, so its subscription overrides
 * only call the base. The drop-down button translator derives from this class and inherits these
 * members.
 */
using RaltaRix.Virtual.Interfaces;
using Torrovio.Remoting;
using System;
using System.Windows.Forms;
using RaltaRix.Translators.DotNet.Virtual;

namespace RaltaRix.Translators.DotNet.WindowsForms
{
    /// <summary>
    /// Serves as the base for more specific drop-down translators, which narrow Supports and
    /// replace the type names.
    /// </summary>
    public class ToolStripDropDownItemTranslator : ToolStripItemTranslator,
        IVirtualMenuItem
    {
        #region Virtual Object Methods (and others used widely)

        /// <summary>
        /// Initializes a new instance of the <see cref="ToolStripDropDownItemTranslator"/> class.
        /// </summary>
        /// <param name="virtualBroker">The virtual broker.</param>
        /// <param name="invokeManagementService">The invoke management service.</param>
        public ToolStripDropDownItemTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService)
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
            // Accepts every ToolStripDropDownItem, including subclasses such as drop-down buttons
            // and menu items.
            if (o == null) return false;

            if (o is ToolStripDropDownItem) return true;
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
                // An assembly-qualified "Type,Assembly" name for the virtual menu item interface;
                // an empty string means unsupported.
                return "RaltaRix.Virtual.Interfaces.IVirtualMenuItem,RaltaRix.Virtual.Interfaces";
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
                // Names the virtual menu item target type.
                return "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualMenuItem, RaltaRix.Adapters.Virtual";
            }
            return string.Empty;
        }

        #endregion

        #region IVirtualMenuItem Members
        /// <summary>
        /// Gets the path.
        /// </summary>
        /// <param name="o">The o.</param>
        /// <returns></returns>
        public virtual string GetPath(ref ObjectUri o)
        {
            // An unknown id or an object of another type throws ArgumentNullException naming "o".
            var c = this.Broker.GetObjectFromId(o.Id) as ToolStripDropDownItem;
            if (c == null) throw new ArgumentNullException("o");

            // The path is this fixed prefix plus the item's own Text, so an item captioned "File"
            // gives "../File"; no parent items are walked.
            var buffer = "../";
            return buffer + c.Text;
        }

        /// <summary>
        /// Gets the checked.
        /// </summary>
        /// <param name="o">The o.</param>
        /// <returns></returns>
        public virtual bool GetChecked(ref ObjectUri o)
        {
            // Returns false for every call without resolving o, so an unknown id does not throw
            // here, unlike GetPath.
            return false;
        }

        /// <summary>
        /// Occurs when [checked changed].
        /// </summary>
        public virtual event VirtualEventDelegate CheckedChanged
        {
            // The accessors keep no handlers, and no code in this class raises this event.
            add {; }
            remove {; }
        }

        /// <summary>
        /// Occurs when [check state changed].
        /// </summary>
        public virtual event VirtualEventDelegate CheckStateChanged
        {
            // Same as CheckedChanged: handlers are dropped and the event is never raised from
            // here.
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
            // Only the base subscription runs, so no checked-state change on the item is
            // forwarded.
            base.SubscribeToEvents(o);
        }

        /// <summary>
        /// Unsubscribes to events.
        /// </summary>
        /// <param name="o">The o.</param>
        public override void UnSubscribeToEvents(object o)
        {
            // Mirrors SubscribeToEvents and removes only what the base added.
            base.UnSubscribeToEvents(o);
        }

        #endregion

    }
}
