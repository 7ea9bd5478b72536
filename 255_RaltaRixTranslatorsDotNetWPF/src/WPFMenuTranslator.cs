/*
 * Exposes a WPF Menu to the virtual layer and registers its whole item tree with the broker. When
 * SubscribeToEvents is called for a Menu, the translator finds the top-level window handle. It
 * then walks every nested item depth-first. For each item not yet reported, it sends a
 * control-created notification linking the item to its parent's uri, subscribes the item's events
 * and associates it with that window. Nested Menus are handled by this instance and MenuItems by
 * an owned WPFMenuItemTranslator. UnSubscribeToEvents walks the same tree to detach the item
 * handlers.
 */
using System;
using System.Collections;
using System.Windows;
using Torrovio.Remoting;
using Torrovio.Interop;
using RaltaRix.Adapters.DotNet.Interfaces;
using RaltaRix.Virtual.Interfaces;
using RaltaRix.Translators.DotNet.Virtual;
using RaltaRix.Translators.DotNet.WPF.Utilities;
using System.Windows.Controls;

namespace RaltaRix.Translators.DotNet.WPF
{
    using TraceLevel = Torrovio.Interop.TraceLevel;
    /// <summary>
    /// Implements a translator for objects implementing IWPFMenu
    /// </summary>
    public class WPFMenuTranslator : WPFFrameworkElementTranslator, IVirtualMenuBar, IWPFMenu
    {
        public WPFMenuTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService)
            : base(virtualBroker, invokeManagementService) 
        {
            // The item translator is built once from the same broker and invoke service, so its
            // ids come from the same broker as this one's.
            mWPFMenuItemTranslator = new WPFMenuItemTranslator(virtualBroker, invokeManagementService);
        }
        /// <summary>
        /// Only Menu instances are supported; MenuItems go to mWPFMenuItemTranslator.
        /// </summary>
        public override bool Supports(object o)
        {
            if (o == null) return false;
            if (o is System.Windows.Controls.Menu)
                return true;
            return false;
        }
        public override string VirtualInterfaceTypeName(object o)
        {
            if (Supports(o))
                return "RaltaRix.Adapters.DotNet.Interfaces.IWPFMenu, RaltaRix.Adapters.DotNet.Interfaces";
            else
                return string.Empty;
        }
        public override string TargetTypeName(object o)
        {
            if (Supports(o))
                return "RaltaRix.Adapters.DotNet.WPF.Menu, RaltaRix.Adapters.DotNet";
            else
                return string.Empty;
        }

        public virtual void PerformClick(ref ObjectUri o, string path)
        {
            throw new NotImplementedException();
        }

        #region eventing

        public override void SubscribeToEvents(object o)
        {
            base.SubscribeToEvents(o);
            
            Menu menu = o as Menu;
            if (menu != null)
            {
                // The id is needed first, because the window handle is looked up by object id
                // rather than by the Menu itself.
                ulong id = Broker.GetObjectId(menu);
                IntPtr hwnd = Broker.GetTopLevelHwndForObject(id);
                // The Menu itself gets only base subscriptions; all per-item work happens in this
                // tree walk.
                CreateMenuItems(hwnd, menu);
            }
        }

        /// <summary>
        /// Walks the top-level items directly; UnSubscribeToChildControlEvents recurses into deeper
        /// levels.
        /// </summary>
        public override void UnSubscribeToEvents(object o)
        {
            base.UnSubscribeToEvents(o);
            Menu menu = o as Menu;
            if (menu != null)
            {
                IList children = menu.Items;

                foreach (object menuItem in children)
                    UnSubscribeToChildControlEvents(menuItem);
            }
        }
        #endregion

        #region private helpers
        /// <summary>
        /// Objects that are not ItemsControls end the recursion, so leaf items and plain data
        /// objects add no further levels.
        /// </summary>
        private void CreateMenuItems(IntPtr hwnd, object menuObj)
        {
            ItemsControl menu = menuObj as ItemsControl;
            if (menu == null)
                return;

            // Each child is reported with menuObj as its parent before its own children are
            // visited, so a parent is always announced before its descendants.
            foreach (object child in menu.Items)
            {
                CreateChild(hwnd, menuObj, child);
                CreateMenuItems(hwnd, child);
            }
        }

        /// <summary>
        /// Builds the parent uri from process, broker, translator and object ids, then announces
        /// the child under it.
        /// </summary>
        private void CreateChild(IntPtr hwnd, object menu, object menuItem)
        {
            ulong parId = Broker.GetObjectId(menu);
            CVirtualControlTranslator parTranslator = GetItemTranslator(menu);
            // When the parent has no Menu or MenuItem translator, the child is skipped silently
            // and no trace is written.
            if (parTranslator != null)
            {
                ulong parTranId = Broker.GetTranslatorId(parTranslator);
                IpcUri parUri = new IpcUri(Broker.ProcessId, Broker.BrokerId, parTranId, parId);

				// Items the broker has already reported are skipped, so running the walk again
				// causes no duplicate notifications or double subscriptions.
				if (!Broker.AdapterNotified(menuItem))
				{
					// Items that are neither Menu nor MenuItem get no translator and end up in the
					// error trace below.
					CVirtualControlTranslator menuItemTranslator = GetItemTranslator(menuItem);
					if (menuItemTranslator != null)
					{
						ulong menuTranId = Broker.GetTranslatorId(menuItemTranslator);
						ulong svdiId = Broker.GetObjectId(menuItem);
						IpcUri svdiUri = new IpcUri(Broker.ProcessId, Broker.BrokerId, menuTranId, svdiId);

						// The notification carries the type names from the chosen translator plus
						// the item's runtime type name and version.
						Broker.SendControlCreatedNotification(hwnd, svdiUri, parUri,
							 menuItemTranslator.VirtualInterfaceTypeName(menuItem),
							 menuItemTranslator.TargetTypeName(menuItem),
							 TypeHelper.GetTypeName(menuItem),
							 TypeHelper.GetVersion(menuItem));

						// subscribe to child events
						menuItemTranslator.SubscribeToEvents(menuItem);

						// associate the control with the hwnd also
						Broker.AssociateControlWithHwnd(svdiUri, hwnd);
					}
					else
						ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error,
							"WPFMenuTranslator.CreateChild(): [{0}] gets NULL translator", menuItem);
				}
            }
        }

        /// <summary>
        /// Chooses by runtime type: this for a Menu, the item translator for a MenuItem, and null
        /// otherwise.
        /// </summary>
        private CVirtualControlTranslator GetItemTranslator(object item)
        {
            if (Supports(item))
            {
                return this;
            }
            else if (mWPFMenuItemTranslator.Supports(item))
            {
                return mWPFMenuItemTranslator;
            }
            else
                return null;
        }


        /// <summary>
        /// Detaches the item's own handlers before descending, and recurses into any ItemsControl,
        /// even when that item has no translator.
        /// </summary>
        private void UnSubscribeToChildControlEvents(object menuItem)
        {
            CVirtualControlTranslator menuItemTranslator = this.GetItemTranslator(menuItem);
            if (menuItemTranslator != null)
            {
                menuItemTranslator.UnSubscribeToEvents(menuItem);
            }

            ItemsControl itemsControl = menuItem as ItemsControl;
            if (itemsControl != null)
            {
                foreach (object child in itemsControl.Items)
                    UnSubscribeToChildControlEvents(child);
            }
        }
        #endregion
        /// <summary>
        /// Owned by this translator and used for every MenuItem in the tree.
        /// </summary>
        protected readonly WPFMenuItemTranslator mWPFMenuItemTranslator;
    }
}
