/*
 * Exposes the bar control named by BAR_CLASS to the virtual-control broker as a toolbar, reading
 * its items only through reflection. Subscribing registers each item with the broker as a child
 * control, using the button-item translator before the general item translator, and sends a
 * creation notification tied to the bar's top-level window. Unsubscribing and handle destruction
 * walk the same item list to detach or release the items. Clicks are routed by matching item text
 * and invoking the item's click-raising method. All item access goes through GetItemsOnTheBar,
 * which traces and returns false when Items cannot be read as an IList.
 */
using System;
using System.Collections;
using System.Reflection;
using RaltaRix.Translators.DotNet.Virtual;
using RaltaRix.Translators.DotNet.WindowsForms;
using RaltaRix.Virtual.Interfaces;
using Torrovio.Interop;
using Torrovio.Remoting;

namespace RaltaRix.Translators.DotNet.DevComponents
{
    using TraceLevel = Torrovio.Interop.TraceLevel;
    /// <summary>
    /// One translator per item kind is built in the constructor and reused for every bar this
    /// instance handles.
    /// </summary>
    public class BarTranslator : BaseControlTranslator, IVirtualToolBar
    {
        private const string TRANSLATOR = "BarTranslator";
        private const string LOG_MESSAGE_FAILED_TO_GET = "BarTranslator.{0}: Failed to get {1}";
        private const string BAR_CLASS = "DevComponents.DotNetBar.Bar";
        private const string BUTTON_ITEM_CLASS = "DevComponents.DotNetBar.ButtonItem";
        protected readonly ButtonItemTranslator mButtonItemTranslator;
        protected readonly BaseItemTranslator mBaseItemTranslator;

        public BarTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService) : base(virtualBroker, invokeManagementService)
        {
            mBaseItemTranslator = new BaseItemTranslator(virtualBroker, invokeManagementService);
            mButtonItemTranslator = new ButtonItemTranslator(virtualBroker, invokeManagementService);
        }

        //IVirtualControlTranslator
        public override bool Supports(object o)
        {
            if (o == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "BarTranslator.Supports: o is null");
                return false;
            }

            // The match is on the exact full type name, so a type derived from the bar class
            // reports a different name and is rejected.
            if (o.GetType().ToString().Equals(BAR_CLASS))
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "BarTranslator.Supports: {0} in {1}", o.GetType(), o.GetType().Module.Name);
                return true;
            }

            return false;
        }

        public override string VirtualInterfaceTypeName(object o)
        {
            // These assembly-qualified names tell the broker which interface and target to use;
            // objects that are not bars get an empty string.
            if (Supports(o))
                return "RaltaRix.Virtual.Interfaces.IVirtualToolBar,RaltaRix.Virtual.Interfaces";

            return string.Empty;
        }

        public override string TargetTypeName(object o)
        {
            if (Supports(o))
                return "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualToolBar, RaltaRix.Adapters.Virtual";

            return string.Empty;
        }

        //IVirtualToolBar
        public int GetGroupCount(ref ObjectUri o)
        {
            // Each entry in Items counts as one group, whatever its kind. An unknown id or an
            // unreadable Items list yields 0 instead of throwing.
            var bar = Broker.GetObjectFromId(o.Id);
            IList items;
            if (bar == null || !GetItemsOnTheBar(bar, out items))
                return 0;

            return items.Count;
        }

        public void PerformClick(ref ObjectUri o, string buttonText)
        {
            // VerifyBar throws ArgumentNullException when the id does not resolve to an object.
            var bar = VerifyBar(o, "PerformClick");
            if (bar == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE_FAILED_TO_GET, "PerformClick", "'Bar'");
                return;
            }

            var fClicked = false;
            IList items;
            if (GetItemsOnTheBar(bar, out items))
            {
                // The loop does not stop after a match, so every item whose Text equals buttonText
                // is clicked; two items both labelled "Save" are both raised.
                for (var i = 0; i < items.Count; i++)
                {
                    // OK, see if this button has the same text that we're looking for
                    object objText;
                    // Items whose Text cannot be read or is null are traced and skipped, and the
                    // loop continues. The match uses object.Equals, so it is an exact,
                    // case-sensitive string comparison.
                    if (!global::Translators.DotNet.Common.Utilities.GetProperty(items[i], null, "Text", out objText, BindingFlags.Instance | BindingFlags.Public | BindingFlags.Static, null, null) || objText == null)
                        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE_FAILED_TO_GET, "PerformClick", "'Text'");
                    else
                    {
                        // Is this the button?
                        if (objText.Equals(buttonText))
                        {
                            // Yes, tell it to Click
                            object returnValue;
                            // The empty Type array selects the parameterless RaiseClick overload.
                            // fClicked is set only when the invocation reports success.
                            if (global::Translators.DotNet.Common.Utilities.InvokeOverloadedMethod(items[i], null, "RaiseClick", new Type[0], out returnValue))
                                fClicked = true;
                        }
                    }
                }
            }

            // If we didn't click, log a message about it
            if (!fClicked)
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, "BarTranslator.PerformClick: no item found to click");
        }

        public void ShowDropDownMenu(ref ObjectUri o, string buttonText)
        {
            // Drop-down menus are not handled by this translator, so every call throws.
            throw new NotSupportedException();
        }

        public override void OnHandleDestroyed(object sender, EventArgs e)
        {
            try
            {
                IList items;
                // sender is the bar whose handle is being destroyed; its items are released before
                // the base handling runs.
                if (GetItemsOnTheBar(sender, out items))
                {
                    // Remove any items children on the bar
                    for (var i = 0; i < items.Count; i++)
                    {
                        // Dereference this control otherwise calling CheckAndRemoveObject below will not remove the object because the main form is still holding a reference
                        Broker.DereferenceControlObjects(items[i]);

                        // Now, Remove this Object from the collection if it's unnecessary
                        Broker.RemoveObject(items[i]);
                    }
                }

                // Any exception from releasing items or from the base handler is traced and
                // swallowed, so handle destruction never propagates an error.
                base.OnHandleDestroyed(sender, e);
            }

            catch (Exception ex)
            {
                ScoutInterop.TraceException(TraceSource.Framework, ex);
            }
        }

        //CVirtualControlTranslator
        public override void SubscribeToEvents(object o)
        {
            // Base subscription runs before the type check, so it has already happened when o is
            // rejected below.
            base.SubscribeToEvents(o);

            if (o == null || !o.GetType().ToString().Equals(BAR_CLASS))
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, LOG_MESSAGE_FAILED_TO_GET, "SubscribeToEvents", o);
                // Both null and non-bar input end here with ArgumentNullException after a verbose
                // trace.
                throw new ArgumentNullException("o");
            }

            // Now run through all items
            IList items;
            // Without a readable Items list the bar itself stays subscribed but no child controls
            // are created.
            if (!GetItemsOnTheBar(o, out items))
                return;

            // Now generate CVirtualControls for each child control
            foreach (var item in items)
                CreateChild(o, item);
        }

        public override void UnSubscribeToEvents(object o)
        {
            base.UnSubscribeToEvents(o);

            if (o == null || !o.GetType().ToString().Equals(BAR_CLASS))
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, LOG_MESSAGE_FAILED_TO_GET, "UnSubscribeToEvents", o);
                throw new ArgumentNullException("o");
            }

            IList items;
            if (!GetItemsOnTheBar(o, out items))
                return;

            foreach (var item in items)
                UnSubscribeToChildControlEvents(item);
        }

        //private
        private void CreateChild(object bar, object item)
        {
            // The bar's object id, translator id and top-level window are looked up for every
            // item. The IpcUri built from them identifies the bar as the parent in the
            // notification.
            var barObjectId = Broker.GetObjectId(bar);
            var barTranslatorId = Broker.GetTranslatorId(this);
            var barHwnd = Broker.GetTopLevelHwndForObject(barObjectId);
            var barIpc = new IpcUri(Broker.ProcessId, Broker.BrokerId, barTranslatorId, barObjectId);

            // Items the broker already holds are skipped, so subscribing the same bar twice does
            // not send duplicate created notifications.
            if (!Broker.ContainsObject(item))
            {
                var itemTranslator = GetItemTranslator(item);
                // Items that no translator supports are left unregistered without a trace.
                if (itemTranslator != null)
                {
                    var itemTranslatorId = Broker.GetTranslatorId(itemTranslator);
                    var itemObjectId = Broker.GetObjectId(item);
                    var itemIpc = new IpcUri(Broker.ProcessId, Broker.BrokerId, itemTranslatorId, itemObjectId);
                    // The steps run in this order: notify creation first, then let the item
                    // translator subscribe to the item's events, then associate the item with the
                    // bar's window.
                    Broker.SendControlCreatedNotification(barHwnd, itemIpc, barIpc, itemTranslator.VirtualInterfaceTypeName(item),
                                                  itemTranslator.TargetTypeName(item), TypeHelper.GetTypeName(item), 
                                                  TypeHelper.GetVersion(item));
                    itemTranslator.SubscribeToEvents(item);
                    Broker.AssociateControlWithHwnd(itemIpc, barHwnd);
                }
            }
        }

        private CVirtualControlTranslator GetItemTranslator(object item)
        {
            // The order of checks decides ownership: an item accepted by both translators is
            // handled as a button item.
            if (mButtonItemTranslator.Supports(item))
                return mButtonItemTranslator;

            if (mBaseItemTranslator.Supports(item))
                return mBaseItemTranslator;

            return null;
        }

        /// <summary>
        /// Returns true only when Items is non-null and implements IList; on false, items is null.
        /// </summary>
        private bool GetItemsOnTheBar(object bar, out IList items)
        {
            object objItems;
            if (!global::Translators.DotNet.Common.Utilities.GetProperty(bar, null, "Items", out objItems, BindingFlags.Instance | BindingFlags.Public | BindingFlags.Static, null, null) || objItems == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE_FAILED_TO_GET, "GetItemsOnTheBar", "'Items'");
                items = null;
                return false;
            }

            // The as cast rejects a collection that is only enumerable and does not implement
            // IList.
            items = objItems as IList;
            if (items == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE_FAILED_TO_GET, "GetItemsOnTheBar", "Items as IList");
                return false;
            }
            
            return true;
        }

        private object VerifyBar(ObjectUri o, string methodName)
        {
            // Only resolves the broker id to a live object; the object's type is not checked here.
            var obj = Broker.GetObjectFromId(o.Id);
            if (obj == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, LOG_MESSAGE_FAILED_TO_GET, methodName, BAR_CLASS);
                throw new ArgumentNullException("o");
            }
            return obj;
        }

        private void UnSubscribeToChildControlEvents(object item)
        {
            var objTranslator = GetItemTranslator(item);
            // Items with no matching translator are skipped by the null-conditional call.
            objTranslator?.UnSubscribeToEvents(item);
        }
    }
}
