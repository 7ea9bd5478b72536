/*
 * Exposes a WPF MenuItem to the virtual control layer. Each call passes an ObjectUri, which the
 * inherited GetUIElement resolves to the MenuItem; the methods then read its checked state or
 * header text, or click it. SubscribeToEvents attaches to the item's routed Click, Checked and
 * Unchecked events and forwards each one to the broker as a named event through ThrowEvent.
 * UnSubscribeToEvents takes the same object and detaches those handlers again.
 */
using System;
using System.Windows;
using Torrovio.Remoting;
using RaltaRix.Virtual.Interfaces;
using RaltaRix.Translators.DotNet.Virtual;
using RaltaRix.Translators.DotNet.WPF.Utilities;
using Button = System.Windows.Controls.Button;
using System.Windows.Controls;

namespace RaltaRix.Translators.DotNet.WPF
{
    /// <summary>
    /// Implements a translator for objects implementing IVirtualMenuItem
    /// </summary>
    public class WPFMenuItemTranslator : WPFFrameworkElementTranslator, IVirtualMenuItem
    {
		public WPFMenuItemTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService)
			: base(virtualBroker, invokeManagementService) { }
		/// <summary>
		/// Matches any MenuItem, including subclasses, and rejects null.
		/// </summary>
		public override bool Supports(object o)
		{
			if (o == null) return false;
			if (o is System.Windows.Controls.MenuItem)
				return true;
			return false;
		}
		/// <summary>
		/// Returns the assembly-qualified interface name for supported objects, and an empty string
		/// for anything else.
		/// </summary>
		public override string VirtualInterfaceTypeName(object o)
		{
			if (Supports(o))
				return "RaltaRix.Virtual.Interfaces.IVirtualMenuItem, RaltaRix.Virtual.Interfaces";
			else
				return string.Empty;
		}
		public override string TargetTypeName(object o)
		{
			if (Supports(o))
				return "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualMenuItem, RaltaRix.Adapters.Virtual";
			else
				return string.Empty;
		}

		/// <summary>
		/// The add and remove accessors are empty, so direct subscriptions are dropped; the change
		/// is reported by name through ThrowEvent in OnChecked instead.
		/// </summary>
		public event VirtualEventDelegate CheckedChanged
		{
			add { }
			remove { }
		}
		public event VirtualEventDelegate CheckStateChanged
		{
			add { }
			remove { }
		}

		/// <summary>
		/// Throws ArgumentNullException when the uri does not resolve to a MenuItem.
		/// </summary>
		public bool GetChecked(ref ObjectUri o)
		{
			MenuItem item = this.GetUIElement<System.Windows.Controls.MenuItem>(o);
			if (item == null) throw new ArgumentNullException("o");
			return item.IsChecked;
		}

		/// <summary>
		/// Prefixes the header text with "../", so a header "Open" gives "../Open"; an item with no
		/// header gives "../".
		/// </summary>
		public string GetPath(ref ObjectUri o)
		{
            string path = "../";
            return path + GetText(ref o);
		}

		public override string GetText(ref ObjectUri o)
		{
			MenuItem item = this.GetUIElement<System.Windows.Controls.MenuItem>(o);
			if (item == null) throw new ArgumentNullException("o");
            // A null Header yields an empty string rather than being passed to TextHelper.
            if (item.Header != null)
            {
                return TextHelper.GetPrimaryTextFromItem(item, item.Header);
            }
            else
            {
                return string.Empty;
            }
		}

		/// <summary>
		/// Clicks through ReflectionHelper with the resolved item, not through the UI.
		/// </summary>
		public override void PerformClick(ref ObjectUri o)
		{
			MenuItem item = this.GetUIElement<System.Windows.Controls.MenuItem>(o);
			if (item == null) throw new ArgumentNullException("o");
			Utilities.ReflectionHelper.MenuItemOnClick(item);
		}

        #region eventing

        public override void SubscribeToEvents(object o)
        {
            base.SubscribeToEvents(o);
            MenuItem item = o as System.Windows.Controls.MenuItem;
            if (item == null)
                throw new ArgumentNullException("o");

            // Click is a bubbling routed event, so a click on a nested item also runs this handler
            // on every subscribed ancestor MenuItem, each reporting with its own id.
            item.Click += new RoutedEventHandler(OnClick);         
            // Checked and Unchecked share one handler, because either direction is reported as the
            // same change.
            item.Checked += new RoutedEventHandler(OnChecked);
            item.Unchecked += new RoutedEventHandler(OnChecked);
        }

        /// <summary>
        /// Removing a newly built delegate works because delegates compare equal by target and
        /// method.
        /// </summary>
        public override void UnSubscribeToEvents(object o)
        {
            base.UnSubscribeToEvents(o);
            MenuItem item = o as System.Windows.Controls.MenuItem;
            if (item == null)
                throw new ArgumentNullException("o");

            item.Click -= new RoutedEventHandler(OnClick);
            item.Checked -= new RoutedEventHandler(OnChecked);
            item.Unchecked -= new RoutedEventHandler(OnChecked);
        }

        private void OnClick(object sender, RoutedEventArgs e)
        {
            base.ThrowEvent(this.Broker.GetIdFromObject(sender), "Click");
        }

        /// <summary>
        /// One toggle raises both CheckedChanged and CheckStateChanged for the same id.
        /// </summary>
        private void OnChecked(object sender, RoutedEventArgs e)
        {
            base.ThrowEvent(this.Broker.GetIdFromObject(sender), "CheckedChanged");
            base.ThrowEvent(this.Broker.GetIdFromObject(sender), "CheckStateChanged");
        }
		#endregion

	}
}
