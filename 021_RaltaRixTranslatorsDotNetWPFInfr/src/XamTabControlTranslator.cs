/*
 * Specializes the WPF tab control translator for the Infragistics XamTabControl, matched by exact
 * runtime type name, while reading and writing it through the standard WPF TabControl API it
 * derives from. Tab texts and the selected index are read through base.GetUIElement<TabControl> on
 * the ObjectUri. Subscription hooks SelectionChanged so that selection changes on the control
 * itself, and not on its children, are raised as SelectedIndexChanged through the broker.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using Torrovio.Interop;
using Torrovio.Remoting;
using RaltaRix.Virtual.Interfaces;
using RaltaRix.Translators.DotNet.Virtual;
using RaltaRix.Translators.DotNet.WPF.Utilities;

namespace RaltaRix.Translators.DotNet.WPF.Infragistics
{
    public class XamTabControlTranslator : WPFTabControlTranslator
    {
        #region Constant Variables
        private readonly string LOG_MESSAGE = "InfragisticsXamTabControlTranslator.{0}: Failed to get {1}";
        /// <summary>
        /// Compared against the runtime type's full name, so only this exact class is supported,
        /// not subclasses.
        /// </summary>
        private readonly string mXamTabControlTypeName = "Infragistics.Windows.Controls.XamTabControl";
        #endregion

        public XamTabControlTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService)
            : base(virtualBroker, invokeManagementService)
        {
        }

        #region CVirtualControlTranslator Members

        /// <summary>
        /// DO NOT PERFORM REGISTRY ACCESS, OR ANY ACTIONS ON THE OSFT
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        public override bool Supports(object o)
        {
            if (o == null)
                return false;

            // Exact string match with no inheritance check; null was already rejected above.
            if (o.GetType().ToString() == this.mXamTabControlTypeName)
            {
                return true;
            }

            return false;
        }

        public override string VirtualInterfaceTypeName(object o)
        {
            if (this.Supports(o))
                return "RaltaRix.Adapters.DotNet.Interfaces.IWPFTabControl, RaltaRix.Adapters.DotNet.Interfaces";

            return string.Empty;
        }

        public override string TargetTypeName(object o)
        {
            if (this.Supports(o))
                return "RaltaRix.Adapters.DotNet.WPF.TabControl, RaltaRix.Adapters.DotNet";

            return string.Empty;
        }
        #endregion

        #region IVirtualTabStrip Members
        /// <summary>
        /// Returns an array of tabs.
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        public override System.String[] GetTabs(ref ObjectUri o)
        {
            // Every accessor resolves the control the same way, and a null result is traced and
            // thrown as ArgumentNullException.
            TabControl tabsControl = base.GetUIElement<TabControl>(o);
            if (tabsControl == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, Torrovio.Interop.TraceLevel.Error, LOG_MESSAGE, "GetTabs", "TabControl");
                throw new ArgumentNullException("o");
            }

            // The array is sized by the item count, so it has one slot per item even if some
            // cannot be read.
            int length = tabsControl.Items.Count;
            string[] tabTextArray = new string[length];

            for (int i = 0; i < length; i++)
            {
                // ContainerFromIndex returns null for containers not yet generated, and those
                // slots stay null in the result.
                TabItem item = tabsControl.ItemContainerGenerator.ContainerFromIndex(i) as TabItem;
                if (item != null)
                    tabTextArray[i] = TextHelper.GetPrimaryTextFromItem(tabsControl, item.Header);
            }
            return tabTextArray;
        }

        /// <summary>
        /// Retrieves the index of the selected tab.
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        public override int GetSelectedIndex(ref ObjectUri o)
        {
            TabControl tabControl = base.GetUIElement<TabControl>(o);
            if (tabControl == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, Torrovio.Interop.TraceLevel.Error, LOG_MESSAGE, "GetSelectedIndex", "TabControl");
                throw new ArgumentNullException("o");
            }

            // Returns WPF's SelectedIndex directly, which is -1 when no tab is selected.
            int tabIndex = tabControl.SelectedIndex;
            return tabIndex;
        }

        /// <summary>
        /// Sets the index of the selected tab.
        /// </summary>
        /// <param name="o"></param>
        /// <param name="value"></param>
        public override void SetSelectedIndex(ref ObjectUri o, int value)
        {
            TabControl tabControl = base.GetUIElement<TabControl>(o);
            if (tabControl == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, Torrovio.Interop.TraceLevel.Error, LOG_MESSAGE, "SetSelectedIndex", "TabControl");
                throw new ArgumentNullException("o");
            }
            
            // The value is handed straight to WPF with no range check here.
            tabControl.SelectedIndex = value;
        }

        /// <summary>
        /// Subscribes to the selection index changed event.
        /// </summary>
        /// <param name="o"></param>
        public override void SubscribeToEvents(object o)
        {
            // The base subscriptions run first; a non-TabControl object then throws.
            base.SubscribeToEvents(o);

            // add the event to raise the "SelectedIndexChanged" event.
            TabControl tabControl = (o as TabControl);
            if (tabControl == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, Torrovio.Interop.TraceLevel.Error, LOG_MESSAGE, "SubscribeToEvents", "TabControl");
                throw new ArgumentNullException("o");
            }

            // The handler is an instance method, so the matching -= in UnSubscribeToEvents removes
            // exactly this subscription.
            tabControl.SelectionChanged += OnSelectionChanged;
        }

        /// <summary>
        /// Unsubscribes to the selection index changed event.
        /// </summary>
        /// <param name="o"></param>
        public override void UnSubscribeToEvents(object o)
        {
            base.UnSubscribeToEvents(o);

            // remove the event to raise the "SelectedIndexChanged" event.
            TabControl tabControl = (o as TabControl);
            if (tabControl == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, Torrovio.Interop.TraceLevel.Error, LOG_MESSAGE, "UnSubscribeToEvents", "TabControl");
                throw new ArgumentNullException("o");
            }

            // Detaches the handler added in SubscribeToEvents; after the base call, a
            // non-TabControl object throws just as it does on subscribe.
            tabControl.SelectionChanged -= OnSelectionChanged;
        }

        /// <summary>
        /// The event called when the selected tab index changes.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Verify that only the events that are on the control cause events to be fired in the OSFT. 
            // This ensures that the events from the child controls do not make it into the scout object.
            if (!this.Supports(e.OriginalSource))
                return;

            // The sender is the control the handler was attached to, and the broker maps it back
            // to its id before raising SelectedIndexChanged.
            this.ThrowEvent(this.Broker.GetIdFromObject(sender), "SelectedIndexChanged");
        }
        #endregion
    }
}
