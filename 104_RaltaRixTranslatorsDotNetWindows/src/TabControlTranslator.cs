/*
 * Connects a Windows Forms TabControl to the virtual tab strip interface. A caller holding only an
 * ObjectUri can read the tab captions, read or change the selected tab, and be told when the
 * selection changes. Each interface method first resolves o.Id to the live control through the
 * broker. Events flow the other way: SubscribeToEvents hooks the control, and the handler maps it
 * back to its id and raises a named event through ThrowEvent.
 */
using RaltaRix.Virtual.Interfaces;
using Torrovio.Remoting;
using System;
using System.Windows.Forms;
using RaltaRix.Translators.DotNet.Virtual;

namespace RaltaRix.Translators.DotNet.WindowsForms
{
    /// <summary>
    /// Handles only TabControl instances, as decided by Supports; the type-name methods and all
    /// interface members key off that check.
    /// </summary>
    public class TabControlTranslator : BaseControlTranslator, IVirtualTabStrip
    {
        #region Virtual Object Methods (and others used widely)

        /// <summary>
        /// Initializes a new instance of the <see cref="TabControlTranslator"/> class.
        /// </summary>
        /// <param name="virtualBroker">The virtual broker.</param>
        /// <param name="invokeManagementService">The invoke management service.</param>
        public TabControlTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService)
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
            // The null check and the type test both give false for null; any other object that is
            // not a TabControl is also rejected.
            if (o == null) return false;

            if (o is TabControl) return true;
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
                // An assembly-qualified name in "Type,Assembly" form, the form Type.GetType
                // accepts; an unsupported object gets an empty string rather than null.
                return "RaltaRix.Virtual.Interfaces.IVirtualTabStrip,RaltaRix.Virtual.Interfaces";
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
                // Same gate as above, naming the concrete virtual target type that stands for a
                // tab control.
                return "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualTabStrip, RaltaRix.Adapters.Virtual";
            }
            return string.Empty;
        }

        #endregion

        #region IVirtualTabStrip Members

        /// <summary>
        /// Gets the tabs.
        /// </summary>
        /// <param name="o">The o.</param>
        /// <returns></returns>
        public virtual string[] GetTabs(ref ObjectUri o)
        {
            // A missing id and an object of another type both leave c null, and the getter then
            // throws ArgumentNullException naming "o", so callers cannot tell these two cases
            // apart.
            var c = this.Broker.GetObjectFromId(o.Id) as TabControl;
            if (c == null) throw new ArgumentNullException("o");

            // The array is sized from TabCount and filled in tab order, so tabs "General" and
            // "Advanced" give ["General", "Advanced"]; a control with no tabs gives an empty
            // array, not null.
            var tabs = new string[c.TabCount];
            for (var i = 0; i < c.TabCount; i++)
            {
                tabs[i] = c.TabPages[i].Text;
            }

            return tabs;
        }

        /// <summary>
        /// Gets the index of the selected.
        /// </summary>
        /// <param name="o">The o.</param>
        /// <returns></returns>
        public virtual int GetSelectedIndex(ref ObjectUri o)
        {
            var c = this.Broker.GetObjectFromId(o.Id) as TabControl;
            if (c == null) throw new ArgumentNullException("o");

            // Passed through unchanged, so -1 comes back when no tab is selected.
            return c.SelectedIndex;
        }

        /// <summary>
        /// Sets the index of the selected.
        /// </summary>
        /// <param name="o">The o.</param>
        /// <param name="value">The index.</param>
        public virtual void SetSelectedIndex(ref ObjectUri o, int value)
        {
            // Unlike the getters, a failed lookup here is silently ignored and nothing is set.
            var c = this.Broker.GetObjectFromId(o.Id) as TabControl;
            if (c != null)
            {
                // The value goes to the control without range checking here, so the control's own
                // rules on valid indexes apply.
                c.SelectedIndex = value;
            }
        }

        /// <summary>
        /// Occurs when [selected index changed].
        /// </summary>
        public virtual event VirtualEventDelegate SelectedIndexChanged
        {
            // The accessors keep no handlers; selection changes reach callers through ThrowEvent
            // in OnSelectedIndexChanged instead.
            add {;}
            remove {;}
        }

        #endregion

        #region SubscribeEvents/UnsubscribeEvents

        /// <summary>
        /// Subscribes to events.
        /// </summary>
        /// <param name="o">The o.</param>
        public override void SubscribeToEvents(object o)
        {
            // The base subscription runs first, then the tab-specific hook is added on top of it.
            base.SubscribeToEvents(o);

            var c = o as TabControl;
            if (c != null)
            {
                // Each call adds one more delegate, so subscribing the same control twice makes
                // every change raise the event twice until it is unsubscribed twice.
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
            var c = o as TabControl;
            if (c != null)
            {
                // Mirrors the subscription, so the two calls must be paired for the same control.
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
            var c = sender as TabControl;
            if (c != null)
            {
                // The sender is mapped back to its broker id, and that id is sent along with the
                // event name as a string.
                this.ThrowEvent(this.Broker.GetIdFromObject(c), "SelectedIndexChanged");
            }
        }

        #endregion
    }
}
