/*
 * Lets the automation broker treat a XamMenu control as a toolbar whose buttons are the menu's
 * top-level entries. It recognises the control by its exact runtime type name, reports the toolbar
 * interface and adapter type names for it, and reaches its entries through the public Items
 * property by reflection. SubscribeToEvents walks those entries and, for each one the button
 * translator accepts and the broker does not yet hold, sends a control-created notification naming
 * the menu as parent and then subscribes the entry. UnSubscribeToEvents walks the same list to
 * release the entries, and PerformClick and GetGroupCount resolve the menu from an ObjectUri id
 * before reading that list.
 */
namespace RaltaRix.Translators.DotNet.WPF.Infragistics
{
    using System;
    using System.Collections;
    using System.Reflection;
    using System.Windows;

    using Torrovio.Interop;
    using RaltaRix.Adapters.DotNet.Interfaces;
    using RaltaRix.Translators.DotNet.Virtual;
    using RaltaRix.Virtual.Interfaces;
    using global::Translators.DotNet.Common;
    using Torrovio.Remoting;
    


    /// <summary>
    /// Inherits toolbar behaviour from WPFToolBarTranslator and overrides recognition, type naming,
    /// clicking and event wiring so that menu entries stand in for toolbar buttons.
    /// </summary>
    public class XamMenuTranslator : WPFToolBarTranslator, IWPFToolBar
    {
        #region XamMenu Support

        /// <summary>
        /// Prefix for the trace lines written by Supports.
        /// </summary>
        private const string TRANSLATOR = "Infragistics XamMenuTranslator";

        /// <summary>
        /// Format string for failure traces: {0} takes the calling method's name and {1} the thing
        /// that could not be obtained.
        /// </summary>
        private const string LOG_MESSAGE_FAILED_TO_GET = "Infragistics XamMenuTranslator.{0}: Failed to get {1}";

        /// <summary>
        /// Compared with Type.ToString(), which gives the namespace-qualified name without the
        /// assembly, so a subclass of the menu has a different name and is not matched.
        /// </summary>
        private const string XAMMENU_CLASS = "Infragistics.Controls.Menus.XamMenu";

        /// <summary>Initializes a new instance of the XamMenuTranslator class.</summary>
        /// <param name="virtualBroker">The virtual broker.</param>
        /// <param name="invokeManagementService">The invoke management service.</param>
        public XamMenuTranslator(
            CVirtualBroker virtualBroker,
            IInvokeManagementService invokeManagementService) : base(virtualBroker, invokeManagementService)
        {
            // One button translator per menu translator; GetItemTranslator returns this same
            // instance for every entry.
            mButtonTranslator = new WPFButtonTranslator(virtualBroker, invokeManagementService);
        }

        /// <summary>Support the "Infragistics.Controls.Menus.XamMenu" ToolBar.</summary>
        /// <param name="o">The o.</param>
        /// <returns></returns>
        public override bool Supports(object o)
        {
            // A null object is reported as unsupported instead of throwing.
            if (o == null)
            {
                ScoutInterop.Trace(TraceSource.All, TraceLevel.Info, TRANSLATOR + ".Supports: o is null");
                return false;
            }

            // Matching by name string lets the check work without a compile-time reference to the
            // control's type.
            if (o.GetType().ToString() == XAMMENU_CLASS)
            {
                ScoutInterop.Trace(TraceSource.All, TraceLevel.Info, string.Format("{0}.Supports: {1} in {2}", TRANSLATOR, o.GetType(), o.GetType().Module.Name));
                return true;
            }

            return false;
        }

        /// <summary>The virtual interface type name.</summary>
        /// <param name="o">The o.</param>
        /// <returns></returns>
        public override string VirtualInterfaceTypeName(object o)
        {
            // Both type-name methods answer only for objects Supports accepts; anything else gets
            // an empty string.
            if (Supports(o))
            {
                // Assembly-qualified name of the interface the client uses to talk to this
                // control.
                return "RaltaRix.Adapters.DotNet.Interfaces.IWPFToolBar, RaltaRix.Adapters.DotNet.Interfaces";
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>The target type name.</summary>
        /// <param name="o">The o.</param>
        /// <returns></returns>
        public override string TargetTypeName(object o)
        {
            if (Supports(o))
            {
                // The menu is exposed through the generic WPF toolbar adapter, so the client
                // handles it like any other toolbar.
                return "RaltaRix.Adapters.DotNet.WPF.ToolBar, RaltaRix.Adapters.DotNet";
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>Gets the group count.</summary>
        /// <param name="o">The o.</param>
        /// <returns></returns>
        public int GetGroupCount(ref ObjectUri o)
        {
            //try to get Items
            object xamMenu = this.Broker.GetObjectFromId(o.Id);
            IList items;
            // An unknown id, or an Items value that is missing or not an IList, yields 0 instead
            // of an error. Each top-level entry counts as one group, e.g. a menu with File, Edit
            // and View entries returns 3.
            if (xamMenu == null || !GetXamMenuItems(xamMenu, out items))
            {
                return 0;
            }

            return items.Count;
        }

        /// <summary>Performs the click.</summary>
        /// <param name="o">The o.</param>
        /// <param name="buttonText">The button text.</param>
        public override void PerformClick(ref ObjectUri o, string buttonText)
        {
            //verify input params
            object xamMenu = VerifyInfragisticsXamMenu(o, "PerformClick");
            if (xamMenu == null)
            {
                ScoutInterop.Trace(TraceSource.All, TraceLevel.Error, LOG_MESSAGE_FAILED_TO_GET, "PerformClick", "'XamMenu'");
                return;
            }

            //try to get Items
            bool invokeOccured = false;
            IList items;
            if (GetXamMenuItems(xamMenu, out items))
            {
                //computing xamMenuItem.Content == buttonText
                object menuItemContent;
                // Only this top-level Items list is scanned; entries nested in submenus are never
                // searched.
                for (int i = 0; i < items.Count; ++i)
                {
                    //try to get Content
                    if (!Utilities.GetProperty(items[i], null, "Content", out menuItemContent, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public, null, null) || menuItemContent == null)
                    {
                        // An entry with no readable or a null Content is traced and skipped; the
                        // scan goes on with the next entry.
                        ScoutInterop.Trace(TraceSource.All, TraceLevel.Error, LOG_MESSAGE_FAILED_TO_GET, "PerformClick", "'Content'");
                        continue;
                    }
                    else
                    {
                        object invokeReturn;
                        // Content is compared with object.Equals against the string, so only an
                        // entry whose Content is a string equal to buttonText matches; an entry
                        // holding a TextBlock or other element never does. OnClick is non-public,
                        // hence the NonPublic binding flag.
                        if (menuItemContent.Equals(buttonText) && Utilities.InvokeMethod(items[i], null, "OnClick", out invokeReturn, BindingFlags.Instance | BindingFlags.NonPublic))
                        {
                            invokeOccured = true;
                            // The loop keeps going after a successful click, so every entry with
                            // that text is clicked, not just the first.
                            continue;
                        }
                    }
                }
            }

            // Also reached when Items could not be read; the method only traces and returns, so
            // the caller gets no error.
            if (!invokeOccured)
            {
                ScoutInterop.Trace(TraceSource.All, TraceLevel.Error, "Infragistics XamMenuTranslator.PerformClick: no item found to click");
                return;
            }
        }

        /// <summary>Subscribes to an XamMenu's events to receive event notifications.</summary>
        /// <param name="o">The o.</param>
        public override void SubscribeToEvents(object o)
        {
            // The base class subscribes first, before the object is checked here.
            base.SubscribeToEvents(o);

            //verify that the object is not null and is a ToolBar
            if ((o == null) && (!o.GetType().ToString().Equals(XAMMENU_CLASS)))
            {
                ScoutInterop.Trace(TraceSource.All, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, "SubscribeToEvents", o);
                throw new ArgumentNullException("o");
            }

            //try to get items
            IList items;
            // If Items cannot be read, only the base subscription stays in place.
            if (!GetXamMenuItems(o, out items))
            {
                return;
            }

            //for every child, subscribe
            foreach (object item in items)
            {
                // CreateChild skips entries the broker already holds, so a repeated call does not
                // announce the same entry twice.
                CreateChild(o, item);
            }
        }

        /// <summary>Unsubscribes to an XamMenu's events to receive no more event notifications.</summary>
        /// <param name="o">The o.</param>
        public override void UnSubscribeToEvents(object o)
        {
            // The base class unsubscribes before the type check below runs.
            base.UnSubscribeToEvents(o);

            //verify o is indeed an XamMenu
            if ((o == null) || (!o.GetType().ToString().Equals(XAMMENU_CLASS)))
            {
                // A null or wrong-typed object is an exception here, raised after the base class
                // has already unsubscribed.
                ScoutInterop.Trace(TraceSource.All, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, "UnSubscribeToEvents", o);
                throw new ArgumentNullException("o");
            }

            //try to get items
            IList items;
            if (!GetXamMenuItems(o, out items))
            {
                return;
            }

            //UnSub as each item
            foreach (object item in items)
            {
                // Entries the button translator rejects were never subscribed by CreateChild and
                // are passed over here as well.
                UnSubscribeToChildControlEvents(item);
            }
        }

        /// <summary>Creates the child virtual objects (control translator only).</summary>
        /// <param name="xamMenu">The XamMenu.</param>
        /// <param name="item">The child item.</param>
        private void CreateChild(object xamMenu, object item)
        {
            //get toolbar's id
            ulong xamMenuId = this.Broker.GetObjectId(xamMenu); //cannot be computed at ctor time
            // The menu's translator id and top-level window are gathered to build the parent URI
            // that the child notification refers to.
            ulong xamMenuTranslatorId = this.Broker.GetTranslatorId(this);
            IntPtr topLeveHwnd = this.Broker.GetTopLevelHwndForObject(xamMenuId);
            // A URI combines process id, broker id, translator id and object id; the child URI
            // below has the same layout with the entry's translator and object ids.
            IpcUri xamMenuUri = new IpcUri(this.Broker.ProcessId, this.Broker.BrokerId, xamMenuTranslatorId, xamMenuId);

            //do not send a VCC if we have it
            if (!this.Broker.ContainsObject(item))
            {
                // Only entries some translator accepts become children; any other entry gets
                // neither a notification nor a subscription.
                CVirtualControlTranslator itemTranslator = GetItemTranslator(item);
                if (itemTranslator != null)
                {
                    //create child uri
                    ulong childTranslatorId = this.Broker.GetTranslatorId(itemTranslator);
                    ulong childId = this.Broker.GetObjectId(item);
                    IpcUri childUri = new IpcUri(this.Broker.ProcessId, this.Broker.BrokerId, childTranslatorId, childId);

                    // Announces the child with its URI, its parent's URI and the interface and
                    // adapter names from the entry's translator; the type name and version passed
                    // are those of the menu, not of the entry.
                    this.Broker.SendControlCreatedNotification(
                        topLeveHwnd,
                        childUri,
                        xamMenuUri,
                        itemTranslator.VirtualInterfaceTypeName(item),
                        itemTranslator.TargetTypeName(item),
                        TypeHelper.GetTypeName(xamMenu),
                        TypeHelper.GetVersion(xamMenu)
                        );

                    //Subscribe to ToolBarItem
                    itemTranslator.SubscribeToEvents(item);

                    //Associate child hwnd to MainWindow's Hwnd.
                    this.Broker.AssociateControlWithHwnd(childUri, topLeveHwnd);
                }
            }
        }

        /// <summary>
        /// Only button-like entries are handled: returns the shared button translator when it
        /// accepts the item, else null, which callers treat as an entry to ignore.
        /// </summary>
        private CVirtualControlTranslator GetItemTranslator(object item)
        {
            if (mButtonTranslator.Supports(item))
            {
                return mButtonTranslator;
            }

            return null;
        }

        /// <summary>Try to get the Items property of the XamMenu.</summary>
        /// <param name="xamMenu">The XamMenu.</param>
        /// <param name="items">The items property returned as an IList.</param>
        /// <returns>true if the Items property was found and converted to an IList.</returns>
        private bool GetXamMenuItems(object xamMenu, out IList items)
        {
            //try to get Items
            object xamMenuItems;
            // Items is looked up among public instance or static members; a missing property, a
            // failed read and a null value are all handled the same way.
            if (!Utilities.GetProperty(xamMenu, null, "Items", out xamMenuItems, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public, null, null) || xamMenuItems == null)
            {
                ScoutInterop.Trace(TraceSource.All, TraceLevel.Error, LOG_MESSAGE_FAILED_TO_GET, "GetXamMenuItems", "'Items'");
                items = null;
                return false;
            }

            //try to cast Items to an IList
            items = (xamMenuItems as IList);
            // The value must implement the non-generic IList so callers can use Count and
            // indexing; a collection that is only IEnumerable fails here.
            if (items == null)
            {
                ScoutInterop.Trace(TraceSource.All, TraceLevel.Error, LOG_MESSAGE_FAILED_TO_GET, "GetXamMenuItems", "Items as IList");
                return false;
            }

            return true;
        }
      
        /// <summary>Verifies the o is indeed an XamMenu.</summary>
        /// <param name="o">The o.</param>
        /// <param name="methodName">Name of the method.</param>
        /// <returns>An Control object if o is indeed an XamMenu.</returns>
        private object VerifyInfragisticsXamMenu(ObjectUri o, string methodName)
        {
            //Verify Infragistics XamMenu
            object xamMenu = this.Broker.GetObjectFromId(o.Id);

            // An id the broker cannot map to an object raises ArgumentNullException, so callers
            // get an exception, never a null return.
            if (xamMenu == null)
            {
                ScoutInterop.Trace(TraceSource.All, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, methodName, XAMMENU_CLASS);
                throw new ArgumentNullException("o");
            }
            
            return xamMenu;
        }


        /// <summary>
        /// Undoes CreateChild's subscription step, choosing the translator by the same rule.
        /// </summary>
        private void UnSubscribeToChildControlEvents(object item)
        {
            CVirtualControlTranslator itemTranslator = GetItemTranslator(item);
            if (itemTranslator != null)
            {
                itemTranslator.UnSubscribeToEvents(item);
            }
        }

        /// <summary>
        /// Assigned in the constructor and never replaced in this class.
        /// </summary>
        private WPFButtonTranslator mButtonTranslator;

        #endregion
    }
}
