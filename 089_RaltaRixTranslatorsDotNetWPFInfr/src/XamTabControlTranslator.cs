/*
 * Exposes an Infragistics XamTabControl as a tab control, reusing the WPF tab control handling of
 * its base translator once the exact type name matches. Each accessor resolves the live control as
 * a TabControl through GetUIElement and throws ArgumentNullException when that fails. Tab names
 * come from each generated TabItem's header, selection is read and written through SelectedIndex,
 * and SelectionChanged is forwarded to the broker as SelectedIndexChanged.
 */
#region -- using statements --

using System;
using RaltaRix.Translators.DotNet.WPF.Utilities;
using RaltaRix.Adapters.DotNet.Interfaces;
using RaltaRix.Virtual.Interfaces;
using RaltaRix.Translators.DotNet.Virtual;

using System.Windows;
using System.Windows.Controls;
using Torrovio.Remoting;
using Torrovio.Interop;

#endregion

namespace RaltaRix.Translators.DotNet.WPF.Infragistics
{
	public class XamTabControlTranslator : WPFTabControlTranslator, IWPFTabControl
	{
        #region Infragistics Constants

        private readonly string LOG_MESSAGE = "InfragisticsXamTabControlTranslator.{0}: Failed to get {1}";
        private readonly string mXamTabControlTypeName = "Infragistics.Windows.Controls.XamTabControl";

        #endregion

        #region Constructor

        public XamTabControlTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService) : base(virtualBroker, invokeManagementService) { }

        #endregion

        #region IVirtualControlTranslator

        /// <summary>
        /// Matches only the exact runtime type name, so subclasses of the control are not
        /// supported.
        /// </summary>
        public override bool Supports(object o)
		{
			if (o == null)
				return false;

			if (o.GetType().ToString() == mXamTabControlTypeName)
				return true;

			return false;
		}

        public override string VirtualInterfaceTypeName(object o)
        {
            if (Supports(o))
                return "RaltaRix.Adapters.DotNet.Interfaces.IWPFTabControl, RaltaRix.Adapters.DotNet.Interfaces";

            return string.Empty;
        }

        public override string TargetTypeName(object o)
        {
            if (Supports(o))
                return "RaltaRix.Adapters.DotNet.WPF.TabControl, RaltaRix.Adapters.DotNet";

            return string.Empty;
        }

        /// <summary>
        /// Returns one entry per item in item order. ContainerFromIndex returns null for items
        /// whose container has not been generated yet, and those slots stay null: with three items
        /// and only the first two generated, the result is name0, name1, null.
        /// </summary>
        public override string[] GetTabs(ref ObjectUri o)
        {
            var element = this.GetUIElement<TabControl>(o);
            if (element == null)
            {
                ScoutInterop.Trace(Torrovio.Interop.TraceSource.Broker, Torrovio.Interop.TraceLevel.Info, LOG_MESSAGE, "GetTabs", "TabControl");
                throw new ArgumentNullException("o");
            }

            int size = element.Items.Count;
            var tabs = new string[size];

            for (int index = 0; index < size; index++)
            {
                TabItem tabitem = element.ItemContainerGenerator.ContainerFromIndex(index) as TabItem;

                if (tabitem != null)
                    tabs[index] = TextHelper.GetPrimaryTextFromItem(element, tabitem.Header);
            }
            return tabs;
        }

        public override int GetSelectedIndex(ref ObjectUri o)
        {
            var element = this.GetUIElement<TabControl>(o);
            if (element == null)
            {
                ScoutInterop.Trace(Torrovio.Interop.TraceSource.Broker, Torrovio.Interop.TraceLevel.Info, LOG_MESSAGE, "GetSelectedIndex", "TabControl");
                throw new ArgumentNullException("o");
            }

            // WPF reports -1 when no tab is selected.
            int _item = element.SelectedIndex;
            return _item;
        }

        public override void SetSelectedIndex(ref ObjectUri o, int value)
        {
            var element = this.GetUIElement<TabControl>(o);
            if (element == null)
            {
                ScoutInterop.Trace(Torrovio.Interop.TraceSource.Broker, Torrovio.Interop.TraceLevel.Info, LOG_MESSAGE, "SetSelectedIndex", "TabControl");
                throw new ArgumentNullException("o");
            }

            // The value is handed to WPF as given; no range check is done here.
            element.SelectedIndex = value;
        }

        #region IVirtualEventing

        /// <summary>
        /// Throws ArgumentNullException when the object is not a TabControl, after the base
        /// subscription has already run.
        /// </summary>
        public override void SubscribeToEvents(object o)
        {
            base.SubscribeToEvents(o);

            var firstTabControl = o as TabControl;
            if (firstTabControl == null)
            {
                ScoutInterop.Trace(Torrovio.Interop.TraceSource.Broker, Torrovio.Interop.TraceLevel.Info, LOG_MESSAGE, "SubscribeToEvents", "TabControl");
                throw new ArgumentNullException("o");
            }

            firstTabControl.SelectionChanged += OnSelectionChanged;
        }

        public override void UnSubscribeToEvents(object o)
        {
            base.UnSubscribeToEvents(o);

            var firstTabControl = o as TabControl;
            if (firstTabControl == null)
            {
                ScoutInterop.Trace(Torrovio.Interop.TraceSource.Broker, Torrovio.Interop.TraceLevel.Info, LOG_MESSAGE, "UnSubscribeToEvents", "TabControl");
                throw new ArgumentNullException("o");
            }

            firstTabControl.SelectionChanged -= OnSelectionChanged;
        }

        /// <summary>
        /// SelectionChanged is a routed event that bubbles, so selections inside nested selectors,
        /// such as a list within a tab, also arrive here; checking OriginalSource with Supports
        /// keeps only changes raised by the tab control itself, and the id comes from the sender
        /// the handler was attached to.
        /// </summary>
        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Supports(e.OriginalSource))
                ThrowEvent(Broker.GetIdFromObject(sender), "SelectedIndexChanged");
        }

        #endregion

        #endregion
    }
}
