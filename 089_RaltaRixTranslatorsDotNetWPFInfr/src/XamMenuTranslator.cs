/*
 * Presents an XamMenu to the broker as a toolbar whose buttons are the menu's Items, recognising
 * the menu by its exact runtime type name. Subscribing walks Items and registers as a virtual
 * child each item the embedded WPFButtonTranslator supports, announcing it to the broker and
 * subscribing it through that translator. Unsubscribing walks Items again and undoes those item
 * subscriptions. PerformClick finds items by their Content and calls their non-public OnClick
 * method.
 */
using System;
using System.Windows.Controls;
using System.Collections;
using System.Reflection;
using Torrovio.Interop;

using Translator = Translators.DotNet.Common.Utilities;
using RaltaRix.Adapters.DotNet.Interfaces;
using RaltaRix.Adapters.DotNet.Interfaces.WPF;
using RaltaRix.Translators.DotNet.Virtual;
using RaltaRix.Translators.DotNet.WPF;
using System.Windows;
using System.Collections.Generic;

namespace RaltaRix.Translators.DotNet.WPF.Infragistics
{
	public class XamMenuTranslator : WPFToolBarTranslator, IWPFToolBar
	{
		private const string TRANSLATOR = "Infragistics XamMenuTranslator";

		private const string LOG_MESSAGE_FAILED_TO_GET = TRANSLATOR + ".{0}: Failed to get {1}";
		private const string XAMMENU_CLASS = "Infragistics.Controls.Menus.XamMenu";

		/// <summary>
		/// A single button translator, built with the same broker and invoke service, is shared by
		/// every menu item for support checks, child creation and unsubscription.
		/// </summary>
		WPFButtonTranslator mButtonTranslator;



		public XamMenuTranslator(CVirtualBroker virtualBroker, Torrovio.Remoting.IInvokeManagementService invokeManagementService)
			: base(virtualBroker, invokeManagementService)
		{
			mButtonTranslator = new WPFButtonTranslator(virtualBroker, invokeManagementService);
		}

		#region Cvirtualcontroltranslator overriden methods

		/// <summary>
		/// Matches only the exact type name. A match is traced at Info level with the type and its
		/// module name.
		/// </summary>
		public override bool Supports(object o)
		{
			if (o == null)
			{
				ScoutInterop.Trace(TraceSource.Translators, TraceLevel.Info, TRANSLATOR + ".Supports: o is null");
				return false;
			}

			if (o.GetType().ToString() == XAMMENU_CLASS)
			{
				ScoutInterop.Trace(TraceSource.Translators, TraceLevel.Info, TRANSLATOR + ".Supports: {0} in {1}",
														o.GetType(), o.GetType().Module.Name);
				return true;
			}
			else
			{
				return false;
			}
		}

		public override string VirtualInterfaceTypeName(object o)
		{
			if (Supports(o))
			{
				return "RaltaRix.Adapters.DotNet.Interfaces.IWPFToolBar, RaltaRix.Adapters.DotNet.Interfaces";
			}
			else
			{
				return string.Empty;
			}
		}

		public override string TargetTypeName(object o)
		{
			if (Supports(o))
			{
				return "RaltaRix.Adapters.DotNet.WPF.ToolBar, RaltaRix.Adapters.DotNet";
			}
			else
			{
				return string.Empty;
			}
		}
		/// <summary>
		/// Counts the top-level Items. An unresolved id or an unreadable Items property yields 0,
		/// not -1, and no exception is raised here.
		/// </summary>
		public int GetGroupCount(ref RaltaRix.Virtual.Interfaces.ObjectUri o)
		{
			object xamMenu = base.Broker.GetObjectFromId(o.Id);
			IList xamMenuItems;
			if (xamMenu == null || !GetXamMenuItems(xamMenu, out xamMenuItems))
			{
				return 0;
			}
			return xamMenuItems.Count;
		}

		public override void PerformClick(ref RaltaRix.Virtual.Interfaces.ObjectUri o, string buttonText)
		{
			object xamMenu = VerifyInfragisticsXamMenu(o, "PerformClick");
			if (xamMenu == null)
			{
				ScoutInterop.Trace(TraceSource.Translators, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, "PerformClick", "'XamMenu'");
				return;
			}

			// The loop does not stop at the first match: every item whose Content equals
			// buttonText gets OnClick invoked, and clickOccurred records whether at least one
			// invocation succeeded.
			bool clickOccurred = false;
			IList xamMenuItems;
			if (GetXamMenuItems(xamMenu, out xamMenuItems))
			{
				// Loop through all the xamMenuItems to find a match for the buttonText
				for (int i = 0; i < xamMenuItems.Count; ++i)
				{
					// Get the content of the button
					object buttonContent;
					if (!Translator.GetProperty(xamMenuItems[i], null, "Content", out buttonContent) || buttonContent == null)
					{
						ScoutInterop.Trace(TraceSource.Translators, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, "PerformClick", "'Content'");
						continue;
					}

					// Check if this content matches the text passed in
					object methodObj;
					// Equals is called on the content object, so content of another type matches
					// only if its own Equals treats the string as equal. OnClick is reached with
					// non-public instance binding.
					if (buttonContent.Equals(buttonText) &&
						Translator.InvokeMethod(xamMenuItems[i], null, "OnClick", out methodObj, BindingFlags.NonPublic | BindingFlags.Instance))
					{
						// We found a match, let's call the click method
						clickOccurred = true;
					}
				}
			}

			if (!clickOccurred)
			{
				ScoutInterop.Trace(TraceSource.Translators, TraceLevel.Warning,
					TRANSLATOR + ".PerformClick: no item found to click");
			}
		}

		/// <summary>
		/// The base subscription runs first, then each entry in Items is passed to CreateChild.
		/// When Items cannot be read, only the base subscription happens.
		/// </summary>
		public override void SubscribeToEvents(object o)
		{
			base.SubscribeToEvents(o);

			if ((o == null) && !(o.GetType().ToString().Equals(XAMMENU_CLASS)))
			{
				ScoutInterop.Trace(TraceSource.Translators, TraceLevel.Error, LOG_MESSAGE_FAILED_TO_GET,
					"SubscribeToEvents", o);

				throw new ArgumentNullException("o");
			}

			// get the items collection from the xamMenu
			IList xamMenuItems;
			if (!GetXamMenuItems(o, out xamMenuItems))
			{
				return;
			}

			// iterate the items collection and create accessible children
			foreach (object item in xamMenuItems)
			{
				CreateChild(o, item);
			}
		}

		/// <summary>
		/// Throws ArgumentNullException both for null and for any object whose type name is not the
		/// XamMenu class, after the base unsubscription has already run.
		/// </summary>
		public override void UnSubscribeToEvents(object o)
		{
			base.UnSubscribeToEvents(o);


			if (o == null || !(o.GetType().ToString().Equals(XAMMENU_CLASS)))
			{
				ScoutInterop.Trace(TraceSource.Translators, TraceLevel.Error, LOG_MESSAGE_FAILED_TO_GET,
					"UnSubscribeToEvents", o);

				throw new ArgumentNullException("o");
			}

			// get the items collection from the xamMenu
			IList xamMenuItems;
			if (!GetXamMenuItems(o, out xamMenuItems))
			{
				return;
			}

			// iterate the items collection and unsubscribe the children
			foreach (object item in xamMenuItems)
			{
				UnSubscribeToChildControlEvents(item);
			}
		}
		#endregion

		#region helper methods
		/// <summary>
		/// Registers one menu item with the broker as a child of the menu. It builds IpcUri values
		/// for the menu and the item from the broker's process, broker, translator and object ids.
		/// Only when the broker does not already contain the item does it send a control-created
		/// notification under the menu's top-level window, subscribe the item through its
		/// translator and associate the item with that window.
		/// </summary>
		private void CreateChild(object xamMenu, object item)
		{
			ulong xamMenuVirtualId = base.Broker.GetObjectId(xamMenu);//broker controlid
			ulong parentTranslatorId = base.Broker.GetTranslatorId(this);
			IntPtr hwndParent = base.Broker.GetTopLevelHwndForObject(xamMenuVirtualId);
			Torrovio.Remoting.IpcUri xamMenuUri = new Torrovio.Remoting.IpcUri(base.Broker.ProcessId, base.Broker.BrokerId, parentTranslatorId, xamMenuVirtualId);

			// only create the virtual child if it doesn't already exist
			if (!base.Broker.ContainsObject(item))
			{
				CVirtualControlTranslator translator = GetItemTranslator(item);
				if (translator != null)
				{
					ulong itemTranslatorId = base.Broker.GetTranslatorId(translator);
					ulong itemVirtualId = base.Broker.GetObjectId(item);
					global::Torrovio.Remoting.IpcUri buttonUri = new Torrovio.Remoting.IpcUri(base.Broker.ProcessId, base.Broker.BrokerId, itemTranslatorId, itemVirtualId);

					base.Broker.SendControlCreatedNotification(hwndParent, buttonUri, xamMenuUri, translator.VirtualInterfaceTypeName(item), translator.TargetTypeName(item), TypeHelper.GetTypeName(xamMenu), TypeHelper.GetVersion(xamMenu));
					translator.SubscribeToEvents(item);
					base.Broker.AssociateControlWithHwnd(buttonUri, hwndParent);
				}
			}
		}

		/// <summary>
		/// Only items the button translator supports get a translator. Others return null and are
		/// skipped by both CreateChild and UnSubscribeToChildControlEvents.
		/// </summary>
		private CVirtualControlTranslator GetItemTranslator(object item)
		{
			if (mButtonTranslator.Supports(item))
			{
				return mButtonTranslator;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Items must be readable and must implement IList. On either failure items is null and
		/// false is returned, so callers test the result before using items.
		/// </summary>
		private bool GetXamMenuItems(object xamMenu, out IList items)
		{
			// get the XamMenu.Items property
			object itemsObj;
			if (!Translator.GetProperty(xamMenu, null, "Items", out itemsObj) || itemsObj == null)
			{
				ScoutInterop.Trace(TraceSource.Translators, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, "GetXamMenuItems", "'Items'");
				items = null;
				return false;
			}

			// get the items collection
			items = itemsObj as IList;
			if (items == null)
			{
				ScoutInterop.Trace(TraceSource.Translators, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, "GetXamMenuItems", "Items as IList");
				return false;
			}

			return true;
		}

		/// <summary>
		/// Throws ArgumentNullException for an id the broker cannot resolve, after an Error trace
		/// naming the calling method and the XamMenu class.
		/// </summary>
		private object VerifyInfragisticsXamMenu(RaltaRix.Virtual.Interfaces.ObjectUri o, string methodName)
		{
			object xamMenu = base.Broker.GetObjectFromId(o.Id);
			if (xamMenu == null)
			{
				ScoutInterop.Trace(TraceSource.Translators, TraceLevel.Error, LOG_MESSAGE_FAILED_TO_GET, methodName, XAMMENU_CLASS);
				throw new ArgumentNullException("o");
			}

			return xamMenu;
		}

		private void UnSubscribeToChildControlEvents(object item)
		{
			CVirtualControlTranslator translator = GetItemTranslator(item);
			if (translator != null)
			{
				translator.UnSubscribeToEvents(item);
			}
		}
		#endregion


	}
}
