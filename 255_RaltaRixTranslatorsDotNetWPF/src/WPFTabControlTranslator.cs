/*
 * Exposes a WPF TabControl through the virtual tab-strip interface. Each call resolves its
 * ObjectUri with GetUIElement. It then reads the tab headers through the item container generator,
 * or reads or writes SelectedIndex directly. SubscribeToEvents forwards SelectionChanged to the
 * broker as "SelectedIndexChanged", but only when the change started at a TabControl.
 */
using System;
using System.Windows.Controls;
using Torrovio.Remoting;
using RaltaRix.Adapters.DotNet.Interfaces;
using RaltaRix.Virtual.Interfaces;
using RaltaRix.Translators.DotNet.Virtual;
using RaltaRix.Translators.DotNet.WPF.Utilities;
using TabControl = System.Windows.Controls.TabControl;
using TabItem = System.Windows.Controls.TabItem;

namespace RaltaRix.Translators.DotNet.WPF
{
	/// <summary>
	/// Implements a translator for objects implementing IWPFTabControl.
	/// </summary>
	public class WPFTabControlTranslator : WPFFrameworkElementTranslator, IWPFTabControl, IVirtualTabStrip
	{
		public WPFTabControlTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService)
			: base(virtualBroker, invokeManagementService) { }
		/// <summary>
		/// Accepts only TabControl instances; null is rejected.
		/// </summary>
		public override bool Supports(object o)
		{
			if (o == null) return false;
			if (o is TabControl)
				return true;
			return false;
		}
		public override string VirtualInterfaceTypeName(object o)
		{
			if (Supports(o))
				return "RaltaRix.Adapters.DotNet.Interfaces.IWPFTabControl, RaltaRix.Adapters.DotNet.Interfaces";
			else
				return string.Empty;
		}
		public override string TargetTypeName(object o)
		{
			if (Supports(o))
				return "RaltaRix.Adapters.DotNet.WPF.TabControl, RaltaRix.Adapters.DotNet";
			else
				return string.Empty;
		}

		#region IVirtualTabStrip Interface

		/// <summary>
		/// Subscribers attached here are ignored; the change is reported through ThrowEvent in
		/// OnSelectionChanged.
		/// </summary>
		public event VirtualEventDelegate SelectedIndexChanged
		{
			add {}
			remove {}
		}

		/// <summary>
		/// Returns one slot per item, in item order.
		/// </summary>
		public virtual string[] GetTabs(ref ObjectUri o)
		{
			TabControl tabControlItem = this.GetUIElement<System.Windows.Controls.TabControl>(o);
			if (tabControlItem == null) throw new ArgumentNullException("o");

            int count = tabControlItem.Items.Count;
            string[] tabs = new string[count];

            for (int i = 0; i < count; i++)
            {
                // ContainerFromIndex returns null when no container has been generated or when it
                // is not a TabItem; that slot then stays null, so three tabs with no container for
                // the middle one give [text, null, text].
                TabItem item = tabControlItem.ItemContainerGenerator.ContainerFromIndex(i) as TabItem;

                if (item != null)
                {
                    // The header text is taken with the TabControl as the owning item.
                    tabs[i] = TextHelper.GetPrimaryTextFromItem(tabControlItem, item.Header);
                }
            }

			return tabs;
		}

		/// <summary>
		/// WPF uses -1 when no tab is selected.
		/// </summary>
		public virtual int GetSelectedIndex(ref ObjectUri o)
		{
			TabControl tabControlItem = this.GetUIElement<System.Windows.Controls.TabControl>(o);
			if (tabControlItem == null) throw new ArgumentNullException("o");
			return tabControlItem.SelectedIndex;
		}

		/// <summary>
		/// The value goes straight to the control.
		/// </summary>
		public virtual void SetSelectedIndex(ref ObjectUri o, int value)
		{
			TabControl tabControlItem = this.GetUIElement<System.Windows.Controls.TabControl>(o);
			if (tabControlItem == null) throw new ArgumentNullException("o");
			tabControlItem.SelectedIndex = value;
		}

		#endregion

        #region eventing

        /// <summary>
        /// The base subscriptions come first; a non-TabControl argument throws only after them.
        /// </summary>
        public override void SubscribeToEvents(object o)
        {
            base.SubscribeToEvents(o);
            TabControl item = o as System.Windows.Controls.TabControl;
            if (item == null)
                throw new ArgumentNullException("o");

            item.SelectionChanged += OnSelectionChanged;
        }

        public override void UnSubscribeToEvents(object o)
        {
            base.UnSubscribeToEvents(o);
            TabControl item = o as System.Windows.Controls.TabControl;
            if (item == null)
                throw new ArgumentNullException("o");

            item.SelectionChanged -= OnSelectionChanged;            
        }


        /// <summary>
        /// SelectionChanged bubbles up from Selectors inside tab content, such as a ComboBox;
        /// checking OriginalSource drops those and keeps changes that started at a TabControl.
        /// </summary>
        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Supports(e.OriginalSource))
            {
                // Reported under the id of the TabControl the handler is attached to, even when a
                // nested TabControl started the change.
                base.ThrowEvent(this.Broker.GetIdFromObject(sender), "SelectedIndexChanged");
            }
        }

        #endregion
    }
}
