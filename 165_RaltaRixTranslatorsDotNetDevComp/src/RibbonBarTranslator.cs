/*
 * Exposes a DevComponents RibbonBar as a virtual toolbar, recognised only by its full type name
 * and driven through reflection. Callers address the bar by an ObjectUri whose Id the broker maps
 * back to the live object, and every operation reads the bar's Items list through
 * GetRibbonBarItems. Subscribing to a bar also announces each of its items to the broker as a
 * child control, using the translator picked by GetItemTranslator. Unsubscribing and handle
 * destruction walk the same list to detach or drop those items. Most read failures are traced and
 * turned into neutral results, such as 0 or a skipped item, rather than exceptions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using RaltaRix;
using RaltaRix.Translators.DotNet.WindowsForms;
using RaltaRix.Translators.DotNet.Virtual;
using RaltaRix.Virtual.Interfaces;
using Torrovio.Interop;
using Torrovio.Remoting;
using Common = Translators.DotNet.Common;

namespace RaltaRix.Translators.DotNet.DevComponents
{
    using Common = global::Translators.DotNet.Common;
    using TraceLevel = Torrovio.Interop.TraceLevel;
    public class RibbonBarTranslator :
        BaseControlTranslator, IVirtualToolBar
    {
        #region Contstants
        const string TRANSLATOR = "DevComponents RibbonBarTranslator";
        /// <summary>
        /// Format string for traces: {0} is the calling method and {1} names what could not be
        /// read.
        /// </summary>
        const string LOG_MESSAGE_FAILED_TO_GET = "DevComponents RibbonBarTranslator.{0}: Failed to get {1}";
        /// <summary>
        /// Compared exactly with Type.ToString(), which gives the namespace-qualified name, so
        /// subclasses of the ribbon bar type are not accepted.
        /// </summary>
        const string RIBBON_BAR = "DevComponents.DotNetBar.RibbonBar";
        const string BUTTON_ITEM = "DevComponents.DotNetBar.ButtonItem";
        const TraceSource TRACE_SOURCE = unchecked((TraceSource)int.MinValue);
        const TraceLevel LOG_LEVEL_ERROR = (TraceLevel)10;
        const TraceLevel LOG_LEVEL_WARNING = (TraceLevel)20;
        const TraceLevel LOG_LEVEL_INFO = (TraceLevel)30;
        #endregion
        #region Members
        /// <summary>
        /// Child translators for the bar's items. Both are created in the constructor and shared by
        /// every bar this translator handles.
        /// </summary>
        protected readonly ButtonItemTranslator mButtonItemTranslator;
        protected readonly BaseItemTranslator mBaseItemTranslator;
        #endregion

        #region Constructor
        public RibbonBarTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService)
            : base(virtualBroker, invokeManagementService)
        {
            this.mBaseItemTranslator = new BaseItemTranslator(virtualBroker, invokeManagementService);
            this.mButtonItemTranslator = new ButtonItemTranslator(virtualBroker, invokeManagementService);
        }
        #endregion

        #region Implementations

        public override bool Supports(object o)
        {
            // A null object is rejected with a trace instead of an exception, so callers can probe
            // any object.
            if (o == null)
            {
                ScoutInterop.Trace(TRACE_SOURCE, LOG_LEVEL_INFO, "DevComponents RibbonBarTranslator.Supports: o is null");
                return false;
            }

            if (o.GetType().ToString().Equals(RIBBON_BAR))
            {
                ScoutInterop.Trace(TRACE_SOURCE, LOG_LEVEL_INFO, String.Format("{0}.Supports: {1} in {2}", TRANSLATOR, o.GetType(), o.GetType().Module.Name));
                return true;
            }

            return false;
        }

        public override string VirtualInterfaceTypeName(object o)
        {
            // The name is returned only for supported objects; any other object yields an empty
            // string.
            return this.Supports(o) ? "RaltaRix.Virtual.Interfaces.IVirtualToolBar,RaltaRix.Virtual.Interfaces" : String.Empty;
        }

        public override string TargetTypeName(object o)
        {
            return this.Supports(o) ? "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualToolBar, RaltaRix.Adapters.Virtual" : String.Empty;
        }

        /// <summary>
        /// Counts every entry in the bar's Items list. An unknown id or an unreadable Items
        /// property yields 0 rather than an exception.
        /// </summary>
        public int GetGroupCount(ref ObjectUri o)
        {
            object bar = Broker.GetObjectFromId(o.Id);
            IList items;
            return bar == null || !this.GetRibbonBarItems(bar, out items) ?
                0 :
                items.Count;
        }
        
        public void PerformClick(ref ObjectUri o, string buttonText)
        {
            object bar = this.VerifyDevComponentsRibbonBar(o, "PerformClick");
            if (bar == null)
            {
                ScoutInterop.Trace(TRACE_SOURCE, LOG_LEVEL_WARNING, LOG_MESSAGE_FAILED_TO_GET, "PerformClick", "'RibbonBar'");
                return;
            }

            // Every item whose Text equals buttonText is clicked, not just the first: two items
            // both labelled "Save" are both clicked. The clicked flag only records whether at
            // least one click succeeded.
            bool clicked = false;
            IList barItems;
            if (this.GetRibbonBarItems(bar, out barItems))
            {
                for (int i = 0; i < barItems.Count; i++)
                {
                    object text;
                    // Items whose Text cannot be read or is null are traced and skipped, and the
                    // loop continues with the next item.
                    if (!Common.Utilities.GetProperty(barItems[i], null, "Text", out text) || text == null)
                        ScoutInterop.Trace(TRACE_SOURCE, LOG_LEVEL_WARNING, LOG_MESSAGE_FAILED_TO_GET, "PerformClick", "'Text'");
                    else
                    {
                        object dummy;
                        // When Text is a string, Equals is an exact, case-sensitive comparison.
                        // RaiseClick is invoked through reflection with no arguments, and its
                        // return value is discarded.
                        if (text.Equals(buttonText) && Common.Utilities.InvokeOverloadedMethod(barItems[i], null, "RaiseClick", new Type[] { }, out dummy))
                            clicked = true;
                    }
                }
            }

            if (!clicked)
                ScoutInterop.Trace(TRACE_SOURCE, LOG_LEVEL_WARNING, "DevComponents RibbonBarTranslator.PerformClick: no item found to click");
        }

        public void ShowDropDownMenu(ref ObjectUri o, string buttonText)
        {
            throw new NotSupportedException();
        }

        public override void OnHandleDestroyed(object sender, EventArgs e)
        {
            // Items are dereferenced and removed from the broker before the base handler runs. Any
            // exception is traced and swallowed, so none propagates out of this event handler.
            try
            {
                IList barItems;
                if (this.GetRibbonBarItems(sender, out barItems))
                {
                    for (int i = 0; i < barItems.Count; i++)
                    {
                        Broker.DereferenceControlObjects(barItems[i]);
                        Broker.RemoveObject(barItems[i]);
                    }
                }

                base.OnHandleDestroyed(sender, e);
            }
            catch (Exception ex)
            {
                ScoutInterop.TraceException(TRACE_SOURCE, ex);
            }
        }

        public override void SubscribeToEvents(object o)
        {
            // The base subscription runs first. After that, only an object with the exact ribbon
            // bar type name is accepted; anything else is traced and raises an exception.
            base.SubscribeToEvents(o);
            if (o == null || !o.GetType().ToString().Equals(RIBBON_BAR))
            {
                ScoutInterop.Trace(TRACE_SOURCE, LOG_LEVEL_ERROR, LOG_MESSAGE_FAILED_TO_GET, "SubscribeToEvents", o);
                throw new ArgumentNullException("o");
            }

            IList barItems;
            // A bar whose Items cannot be read gets no children announced.
            if (!this.GetRibbonBarItems(o, out barItems))
                return;

            foreach (var item in barItems)
                this.CreateChild(o, item);
        }

        public override void UnSubscribeToEvents(object o)
        {
            base.UnSubscribeToEvents(o);
            if (o == null || !o.GetType().ToString().Equals(RIBBON_BAR))
            {
                ScoutInterop.Trace(TRACE_SOURCE, LOG_LEVEL_ERROR, LOG_MESSAGE_FAILED_TO_GET, "UnSubscribeToEvents", o);
                throw new ArgumentNullException("o");
            }

            IList barItems;
            if (!this.GetRibbonBarItems(o, out barItems))
                return;

            foreach (var item in barItems)
                this.UnSubscribeToChildControlEvents(item);
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Resolves the broker id to the live bar. An unknown id is traced and thrown, so callers
        /// never receive null.
        /// </summary>
        private object VerifyDevComponentsRibbonBar(ObjectUri o, string methodName)
        {
            object bar = Broker.GetObjectFromId(o.Id);
            if (bar == null)
            {
                ScoutInterop.Trace(TRACE_SOURCE, LOG_LEVEL_ERROR, LOG_MESSAGE_FAILED_TO_GET, methodName, RIBBON_BAR);
                throw new ArgumentNullException("o");
            }

            return bar;
        }

        private void CreateChild(object bar, object item)
        {
            // The parent URI is built from the bar's own translator and object ids and is sent as
            // the parent in the item's creation notification. The bar's top-level window handle is
            // the one the item is later associated with.
            UInt64 parentObjectId = Broker.GetObjectId(bar);
            UInt64 parentTranslatorId = Broker.GetTranslatorId(this);
            IntPtr hwnd = Broker.GetTopLevelHwndForObject(parentObjectId);
            IpcUri childUri = new IpcUri(Broker.ProcessId, Broker.BrokerId, parentTranslatorId, parentObjectId);

            // Items the broker already contains are skipped, as are items that no child translator
            // accepts.
            if (!Broker.ContainsObject(item))
            {
                var translator = this.GetItemTranslator(item);
                if (translator != null)
                {
                    UInt64 translatorId = Broker.GetTranslatorId(translator);
                    UInt64 objectId = Broker.GetObjectId(item);

                    IpcUri uri = new IpcUri(Broker.ProcessId, Broker.BrokerId, translatorId, objectId);
                    // The notification carries the item's virtual interface and target type names
                    // from its translator, plus its runtime type name and version from TypeHelper.
                    Broker.SendControlCreatedNotification(hwnd, uri, childUri, translator.VirtualInterfaceTypeName(item), translator.TargetTypeName(item), RaltaRix.Translators.DotNet.Virtual.TypeHelper.GetTypeName(item), RaltaRix.Translators.DotNet.Virtual.TypeHelper.GetVersion(item));
                    translator.SubscribeToEvents(item);

                    Broker.AssociateControlWithHwnd(uri, hwnd);
                }
            }
        }

        private CVirtualControlTranslator GetItemTranslator(object item)
        {
            // The button translator is tried before the generic item translator, so an item both
            // accept is treated as a button. Reordering these checks changes which translator an
            // item gets.
            if (this.mButtonItemTranslator.Supports(item))
                return this.mButtonItemTranslator;

            if (this.mBaseItemTranslator.Supports(item))
                return this.mBaseItemTranslator;

            return null;
        }

        private bool GetRibbonBarItems(object bar, out IList items)
        {
            object dreIList;
            // Returns true only with a non-null IList. On false, items is always null, whether
            // Items was unreadable, null, or not an IList (for example, a plain IEnumerable).
            if (!Common.Utilities.GetProperty(bar, null, "Items", out dreIList) || dreIList == null)
            {
                ScoutInterop.Trace(TRACE_SOURCE, LOG_LEVEL_WARNING, LOG_MESSAGE_FAILED_TO_GET, "GetRibbonBarItems", "'Items'");
                items = null;
                return false;
            }

            items = dreIList as IList;
            if (items == null)
            {
                ScoutInterop.Trace(TRACE_SOURCE, LOG_LEVEL_WARNING, LOG_MESSAGE_FAILED_TO_GET, "GetRibbonBarItems", "Items as IList");
                return false;
            }

            return true;
        }

        private void UnSubscribeToChildControlEvents(object item)
        {
            // Uses the same translator choice as CreateChild, so each item is unsubscribed by the
            // translator type that would subscribe it. Items with no matching translator are
            // skipped.
            var translator = this.GetItemTranslator(item);
            if (translator != null)
                translator.UnSubscribeToEvents(item);
        }
        #endregion
    }
}
