/*
 * Exposes a DevExpress DockedBarControl as a virtual toolbar. It walks the bar's Bar.ItemLinks by
 * reflection into a flat list of bar items, descending into sub-menus and drop-down buttons. When
 * events are subscribed, each item not yet known to the broker is announced as a child control
 * under its owning item or the bar. It is handed to a child translator for buttons, edit items or
 * plain bar items. Clicks work either by caption, by invoking PerformClick on matching items, or
 * by a point, which is mapped to a link and given OnLinkClick. All access to DevExpress members
 * goes through Utilities reflection helpers, so a missing member is traced and treated as failure
 * rather than a compile-time dependency.
 */
using RaltaRix.Translators.DotNet.Virtual;
using RaltaRix.Translators.DotNet.WindowsForms;
using RaltaRix.Virtual.Interfaces;
using Torrovio.Interop;
using Torrovio.Remoting;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Translators.DotNet.Common;

namespace RaltaRix.Translators.DotNet.DevExpress
{
    using TraceLevel = Torrovio.Interop.TraceLevel;

    /// <summary>
    /// Provides an implementation of a DevExpress-specific translator.
    /// Note: in some cases having a 'mixin' translator that just extends a base class (like CBaseControlTranslator) will suffice.
    /// But, if you need to really overwrite methods on other translators (like DirectShow for example), then using a translator
    /// of this type should be used.
    /// </summary>
    public class DockedBarControlTranslator : BaseControlTranslator, IVirtualToolBar
    {
        #region Constants

        /// <summary>
        /// Prefix for trace messages. LOG_MESSAGE_FAILED_TO_GET expects the method name as {0} and
        /// the missing member as {1}.
        /// </summary>
        private const string TRANSLATOR = "DockedBarControlTranslator";
        private const string LOG_MESSAGE_FAILED_TO_GET = TRANSLATOR + ".{0}: Failed to get {1}";
        /// <summary>
        /// Compared with the object's exact full type name, so only that class matches and
        /// subclasses do not.
        /// </summary>
        private const string DOCKED_BAR_CLASS = "DevExpress.XtraBars.Controls.DockedBarControl";

        /// <summary>
        /// Items of this exact type carry their own ItemLinks and are expanded recursively when the
        /// bar is flattened.
        /// </summary>
        private const string BAR_SUB_ITEM_CLASS = "DevExpress.XtraBars.BarSubItem";

        #endregion

        /// <summary>
        /// Child translators for the bar's items. GetItemTranslator asks them in the order button,
        /// edit, plain item, so the more specific translators take precedence.
        /// </summary>
        protected readonly BarButtonItemTranslator mBarButtonItemTranslator;
        protected readonly BarEditItemTranslator mBarEditItemTranslator;
        protected readonly BarItemTranslator mBarItemTranslator;
        /// <summary>
        /// Lazily resolved by GetBarItemType and cached for the life of the translator.
        /// </summary>
        private Type mBarItemType;

        #region Constructors

        /// <summary>
        /// The item translators share this translator's broker and invoke management service, so
        /// items they handle are registered with the same broker as the bar.
        /// </summary>
        public DockedBarControlTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService) :
            base(virtualBroker, invokeManagementService)
        {
            // Initialize Child Translators
            mBarButtonItemTranslator = new BarButtonItemTranslator(virtualBroker, invokeManagementService);
            mBarEditItemTranslator = new BarEditItemTranslator(virtualBroker, invokeManagementService);
            mBarItemTranslator = new BarItemTranslator(virtualBroker, invokeManagementService);
        }

        #endregion

        #region IBarControl

        #region BaseAdapter Overrides

        /// <summary>
        /// Matches only on the exact full type name and logs the type and its module at Info level
        /// whenever it accepts.
        /// </summary>
        public override bool Supports(object o)
        {
            if (o.GetType().FullName.Equals(DOCKED_BAR_CLASS))
            {
                ScoutInterop.Trace(TraceSource.External, TraceLevel.Info, "DockedBarControlTranslator.Supports: {0} in {1}", o.GetType(), o.GetType().Module.Name);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the assembly-qualified interface name as a string, or an empty string for
        /// unsupported objects, so callers can tell a non-match apart.
        /// </summary>
        public override string VirtualInterfaceTypeName(object o)
        {
            if (Supports(o))
            {
                return "RaltaRix.Virtual.Interfaces.IVirtualToolBar,RaltaRix.Virtual.Interfaces";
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
                return "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualToolBar, RaltaRix.Adapters.Virtual";
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// After the base subscription, every item on the bar, including nested menu items, is
        /// announced and subscribed through CreateChild. If the object is not a docked bar, or its
        /// items cannot be read or it has none, only the base subscription happens.
        /// </summary>
        public override void SubscribeToEvents(object o)
        {
            // Must have the base call
            base.SubscribeToEvents(o);

            // Get all items on the toolbar and hook up their events too
            if (o == null || !o.GetType().FullName.Equals(DOCKED_BAR_CLASS))
            {
                ScoutInterop.Trace(TraceSource.External, TraceLevel.Error, LOG_MESSAGE_FAILED_TO_GET, "SubscribeToEvents",
                    o != null ? o : "");
                return;
            }
            IList items = null;
            // GetItemsOnTheBar returns false with a null list on any reflection failure or when
            // ItemLinks is empty, so nothing is created in those cases.
            if (!this.GetItemsOnTheBar(o, out items) || items == null)
            {
                return;
            }

            foreach (object item in items)
            {
                // An item's parent is the OwnerItem of its first link, and a null owner means it
                // sits directly on the bar. GetParent throws when the item has no Links, and that
                // exception leaves this loop. Items arrive parent-first from AddItemsRecursive, so
                // a sub-menu is passed to CreateChild before its entries.
                object parent = this.GetParent(item);
                if (parent == null)
                {
                    parent = o;
                }
                CreateChild(parent, item);
            }
        }

        public override void UnSubscribeToEvents(object o)
        {
            // Must have the base call
            base.UnSubscribeToEvents(o);
        }

        #endregion

        #region IVirtualToolBar
        /// <summary>
        /// Counts the flattened list, so nested sub-menu and drop-down entries are included. For
        /// example, a bar with a sub-menu holding two entries plus one button gives 4, not 2. The
        /// count is 0 when the bar cannot be read or has no links.
        /// </summary>
        public int GetGroupCount(ref ObjectUri o)
        {
            IList items = null;
            if (!this.GetItemsOnTheBar(Broker.GetObjectFromId(o.Id), out items))
            {
                return 0;
            }
            return items.Count;
        }

        /// <summary>
        /// Compares each item's Caption with buttonText using object Equals, so the match is exact
        /// and case-sensitive. The loop does not stop at a match, so every item with that caption
        /// receives PerformClick. Items without a Caption are skipped with a warning.
        /// </summary>
        public void PerformClick(ref ObjectUri o, string buttonText)
        {
            object dockedBarCtrl = VerifyBar(o, "PerformClick");
            bool clicked = false;
            IList list = null;

            if (this.GetItemsOnTheBar(dockedBarCtrl, out list))
            {
                for (int index = 0; index < list.Count; index++)
                {
                    object possibleButtonItem = null;
                    if (!global::Translators.DotNet.Common.Utilities.GetProperty(list[index], null, "Caption", out possibleButtonItem, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public, null, null) || possibleButtonItem == null)
                    {
                        ScoutInterop.Trace(TraceSource.External, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, "PerformClick", "'Text'");
                        continue;
                    }

                    if (possibleButtonItem.Equals(buttonText))
                    {
                        object res;
                        // PerformClick is looked up as the parameterless overload. clicked is set
                        // only when that invocation succeeds, so a failed invoke also ends in the
                        // warning below.
                        if (global::Translators.DotNet.Common.Utilities.InvokeOverloadedMethod(list[index], null, "PerformClick", new Type[0], out res))
                        {
                            clicked = true;
                        }
                    }
                }

            }
            if (!clicked)
            {
                ScoutInterop.Trace(TraceSource.External, TraceLevel.Warning, TRANSLATOR + ".PerformClick: no item found to click");
            }
        }

        public virtual void ShowDropDownMenu(ref ObjectUri o, string buttonText)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region IChildControl

        #region IChildControl

        /// <summary>
        /// x and y are client coordinates of the bar. The link under them is found by
        /// GetBarItemFromPoint and clicked through its non-public OnLinkClick. Misses and failures
        /// are traced and return without throwing.
        /// </summary>
        public override void PerformClickXY(ref ObjectUri o, int x, int y)
        {
            object dockedBarCtrl = VerifyBar(o, "PerformClickXY");
            object barItem = null;
            if (!GetBarItemFromPoint(dockedBarCtrl, x, y, out barItem) || barItem == null)
            {
                ScoutInterop.Trace(TraceSource.External, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, "PerformClickXY", "'BarItem'");
                return;
            }
            object res = null;
            // GetLinkByPoint returns a link rather than the item, so the click is raised on that
            // link instance.
            if (!global::Translators.DotNet.Common.Utilities.InvokeMethod(barItem, null, "OnLinkClick", out res, BindingFlags.Instance | BindingFlags.NonPublic))
            {
                ScoutInterop.Trace(TraceSource.External, TraceLevel.Warning, TRANSLATOR + ".PerformClickXY: no item found to click");
                return;
            }
        }

        /// <summary>
        /// Returns true whenever GetLinkByPoint could be invoked, even if it found nothing, so
        /// callers must also check barItem for null. The bounds check uses client coordinates,
        /// while the lookup uses the same point converted to screen coordinates.
        /// </summary>
        private bool GetBarItemFromPoint(object barObj, int x, int y, out object barItem)
        {
            barItem = null;
            object bounds = null;
            if (!global::Translators.DotNet.Common.Utilities.GetProperty(barObj, null, "ClientRectangle", out bounds, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public, null, null) || bounds == null)
            {
                ScoutInterop.Trace(TraceSource.External, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, "GetBarItemFromPoint", "'Bounds'");
                return false;
            }
            Rectangle barRect = (Rectangle)bounds;

            Control c = barObj as Control;
            // Converts the point before the bounds check because GetLinkByPoint is given screen
            // coordinates. For example, client point (10, 5) on a bar whose client area starts at
            // screen (300, 200) becomes (310, 205).
            Point screenCoords = c.PointToScreen(new Point(x,y));

            // Rectangle.Contains includes the left and top edges but excludes the right and bottom
            // ones. On a 200 by 24 client area, x = 199 is accepted and x = 200 is rejected.
            if (!barRect.Contains(x, y))
            {
                string s = string.Format("{0}.GetBarItemFromPoint: X or Y is out of bounds. X: {1}, Y: {2}", TRANSLATOR, x, y);
                ScoutInterop.Trace(TraceSource.External, TraceLevel.Error, s);
                return false;
            }
            if (!global::Translators.DotNet.Common.Utilities.InvokeOverloadedMethod(barObj, new object[]{ screenCoords }, "GetLinkByPoint", new Type[] { screenCoords.GetType() }, out barItem))
            {
                ScoutInterop.Trace(TraceSource.External, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, "GetBarItemFromPoint", "'GetLinkByPoint'");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Announces item as a child of bar. The parent URI uses this translator's id and the child
        /// URI uses the item's own translator id, both on the same process and broker. The
        /// top-level window handle is taken from the parent.
        /// </summary>
        private void CreateChild(object bar, object item)
        {
            ulong myParentObjId = Broker.GetObjectId(bar);
            ulong parentTranslatorID = Broker.GetTranslatorId(this);
            IntPtr hwnd = Broker.GetTopLevelHwndForObject(myParentObjId);

            IpcUri parentUri = new IpcUri(Broker.ProcessId, Broker.BrokerId, parentTranslatorID, myParentObjId);

            // Items the broker already holds are skipped, so repeated subscription does not
            // announce them twice. Items no translator supports are skipped silently.
            if (!Broker.ContainsObject(item))
            {
                CVirtualControlTranslator translator = GetItemTranslator(item);
                if (translator != null)
                {
                    ulong translatorID = Broker.GetTranslatorId(translator);
                    ulong childObjId = Broker.GetObjectId(item);

                    IpcUri childUri = new IpcUri(Broker.ProcessId, Broker.BrokerId, translatorID, childObjId);

                    // The notification carries the item's interface and target type names from its
                    // own translator, plus its runtime type name and version.
                    Broker.SendControlCreatedNotification(hwnd, childUri, parentUri, translator.VirtualInterfaceTypeName(item),
                        translator.TargetTypeName(item), TypeHelper.GetTypeName(item),
                        TypeHelper.GetVersion(item));

                    // The child's own events are hooked up right after it is announced, and only
                    // then is it associated with the window.
                    translator.SubscribeToEvents(item);

                    Broker.AssociateControlWithHwnd(childUri, hwnd);
                }
            }
        }

        /// <summary>
        /// Returns the first of the button, edit and plain item translators that supports the item,
        /// or null.
        /// </summary>
        private CVirtualControlTranslator GetItemTranslator(object item)
        {
            ScoutInterop.Trace(TraceSource.External, TraceLevel.Verbose, TRANSLATOR + ".GetItemTranslator.Supports:" + item.GetType().FullName);

            if (mBarButtonItemTranslator.Supports(item))
            {
                return mBarButtonItemTranslator;
            }
            else if (mBarEditItemTranslator.Supports(item))
            {
                return mBarEditItemTranslator;
            }
            else if (mBarItemTranslator.Supports(item))
            {
                return mBarItemTranslator;
            }

            return null;
        }

        /// <summary>
        /// Flattens the bar into items by reading Bar, then Bar.ItemLinks, then each link's Item,
        /// expanding each one with AddItemsRecursive. Any failure, or an empty ItemLinks, sets
        /// items to null and returns false, discarding anything already collected. Callers
        /// therefore get either the whole list or nothing.
        /// </summary>
        private bool GetItemsOnTheBar(object docBar, out IList items)
        {
            items = new List<object>();

            object barObj = null;
            if (!global::Translators.DotNet.Common.Utilities.GetProperty(docBar, null, "Bar", out barObj, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public, null, null) || barObj == null)
            {
                items = null;
                ScoutInterop.Trace(TraceSource.External, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, "GetItemsOnTheBar", "'Bar'");
                return false;
            }

            object dockInfoVal = null;
            if (!global::Translators.DotNet.Common.Utilities.GetProperty(barObj, null, "ItemLinks", out dockInfoVal, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public, null, null) || dockInfoVal == null)
            {
                items = null;
                ScoutInterop.Trace(TraceSource.External, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, "GetItemsOnTheBar", "'ItemLinks'");
                return false;
            }
            IList bLinks = dockInfoVal as IList;
            if (bLinks == null)
            {
                items = null;
                ScoutInterop.Trace(TraceSource.External, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, "GetItemsOnTheBar", "ItemLinks as IList");
                return false;
            }
            // An empty bar is reported as failure without a trace, which callers handle the same
            // way as a reflection failure.
            if (bLinks.Count == 0)
            {
                items = null;
                return false;
            }

            foreach (var link in bLinks)
            {
                object barItemObj = null;
                BindingFlags flags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public;
                // GetBarItemType is passed with the flags when reading Item.
                if (!global::Translators.DotNet.Common.Utilities.GetProperty(link, null, "Item", out barItemObj, flags, this.GetBarItemType(), null) || barItemObj == null)
                {
                    items = null;
                    ScoutInterop.Trace(TraceSource.External, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, "GetItemsOnTheBar", "'Item'");
                    return false;
                }
                AddItemsRecursive(barItemObj, items);
            }

            return true;
        }

        /// <summary>
        /// Builds a pre-order list: an item is added before anything nested under it. For example,
        /// links [File (BarSubItem with Open, Save), Print] produce [File, Open, Save, Print].
        /// </summary>
        private void AddItemsRecursive(object item, IList items)
        {
            items.Add(item);

            // Only exact type names are expanded. Other item types, including subclasses of these
            // two, stay as single entries.
            if (item.GetType().FullName.Equals(BAR_SUB_ITEM_CLASS))
            {
                AddBarSubItem(item, items);
            }
            // This assumes it is a dropdown menu button
            else if (item.GetType().FullName.Equals("DevExpress.XtraBars.BarButtonItem"))
            {
                AddBarButtonItem(item, items);
            }
        }

        /// <summary>
        /// Adds every item under a sub-menu's ItemLinks, recursing into deeper levels. A link whose
        /// Item cannot be read ends the expansion of this sub-menu, but items already added stay in
        /// the list.
        /// </summary>
        private void AddBarSubItem(object item, IList items)
        {
            object dockInfoVal = null;
            if (!global::Translators.DotNet.Common.Utilities.GetProperty(item, null, "ItemLinks", out dockInfoVal, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public, null, null) || dockInfoVal == null)
            {
                ScoutInterop.Trace(TraceSource.External, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, "AddBarSubItem", "'ItemLinks'");
                return;
            }

            IList bLinks = dockInfoVal as IList;
            if (bLinks.Count > 0)
            {
                foreach (var link in bLinks)
                {
                    object barItemObj = null;
                    BindingFlags flags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public;
                    if (!global::Translators.DotNet.Common.Utilities.GetProperty(link, null, "Item", out barItemObj, flags, this.GetBarItemType(), null) || barItemObj == null)
                    {
                        ScoutInterop.Trace(TraceSource.External, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, "AddBarSubItem", "'Item'");
                        return;
                    }
                    AddItemsRecursive(barItemObj, items);
                }
            }
        }

        /// <summary>
        /// Expands a button only when its ButtonStyle's text is "DropDown". The entries come from
        /// its DropDownControl's ItemLinks, recursing as for sub-menus. Any missing member stops
        /// expansion of this button without failing the surrounding walk.
        /// </summary>
        private void AddBarButtonItem(object item, IList items)
        {
            object barStyle = null;
            if (!global::Translators.DotNet.Common.Utilities.GetProperty(item, null, "ButtonStyle", out barStyle, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public, null, null) || barStyle == null)
            {
                ScoutInterop.Trace(TraceSource.External, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, "AddBarButtonItem", "'ButtonStyle'");
                return;
            }
            if (barStyle.ToString().Equals("DropDown"))
            {
                object dropDown = null;
                if (!global::Translators.DotNet.Common.Utilities.GetProperty(item, null, "DropDownControl", out dropDown, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public, null, null) || dropDown == null)
                {
                    ScoutInterop.Trace(TraceSource.External, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, "AddBarButtonItem", "'DropDownControl'");
                    return;
                }
                object dockInfoVal = null;
                if (!global::Translators.DotNet.Common.Utilities.GetProperty(dropDown, null, "ItemLinks", out dockInfoVal, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public, null, null) || dockInfoVal == null)
                {
                    ScoutInterop.Trace(TraceSource.External, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, "AddBarButtonItem", "'ItemLinks'");
                    return;
                }
                var bLinks = dockInfoVal as IList;
                if (bLinks.Count > 0)
                {
                    foreach (var link in bLinks)
                    {
                        object barItemObj = null;
                        BindingFlags flags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public;
                        if (!global::Translators.DotNet.Common.Utilities.GetProperty(link, null, "Item", out barItemObj, flags, this.GetBarItemType(), null) || barItemObj == null)
                        {
                            ScoutInterop.Trace(TraceSource.External, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, "AddBarButtonItem", "'Item'");
                            return;
                        }
                        AddItemsRecursive(barItemObj, items);
                    }
                }
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Resolves the URI to the live bar through the broker and throws ArgumentNullException
        /// when the id is unknown. PerformClick and PerformClickXY call it before doing anything
        /// else.
        /// </summary>
        private object VerifyBar(ObjectUri o, string methodName)
        {
            object dockedBarCtrl = Broker.GetObjectFromId(o.Id);
            if (dockedBarCtrl == null)
            {
                ScoutInterop.Trace(TraceSource.External, TraceLevel.Error, LOG_MESSAGE_FAILED_TO_GET, methodName, DOCKED_BAR_CLASS);
                throw new ArgumentNullException("o");
            }
            return dockedBarCtrl;
        }

        /// <summary>
        /// Found by creating a BarItem through DevExpressUtilities.GetInstance with nonPublic set,
        /// so it follows whichever DevExpress assembly is loaded. GetInstance throws
        /// DllNotFoundException when none is. After the first successful call the cached type is
        /// returned.
        /// </summary>
        private Type GetBarItemType()
        {
            if (mBarItemType == null)
            {
                object instance = DevExpressUtilities.GetInstance("DevExpress.XtraBars.BarItem", true);
                mBarItemType = instance.GetType();
            }
            return mBarItemType;
        }

        /// <summary>
        /// Reads OwnerItem from the item's first link only, so an item linked in several places is
        /// placed under its first owner. Throws ArgumentNullException when Links is missing or
        /// empty, but a missing OwnerItem is only traced and returns null.
        /// </summary>
        private object GetParent(object item)
        {
            object parent = null;
            object val = null;
            if (!global::Translators.DotNet.Common.Utilities.GetProperty(item, null, "Links", out val, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public, null, null) || val == null)
            {
                ScoutInterop.Trace(TraceSource.External, TraceLevel.Error, LOG_MESSAGE_FAILED_TO_GET, "GetParent", "Links");
                throw new ArgumentNullException("o");
            }
            IList links = val as IList;
            if (links == null || links.Count == 0)
            {
                ScoutInterop.Trace(TraceSource.External, TraceLevel.Error, LOG_MESSAGE_FAILED_TO_GET, "GetParent", "Links as List");
                throw new ArgumentNullException("o");
            }
            if (!global::Translators.DotNet.Common.Utilities.GetProperty(links[0], null, "OwnerItem", out parent, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public, null, null) || parent == null)
            {
                ScoutInterop.Trace(TraceSource.External, TraceLevel.Error, LOG_MESSAGE_FAILED_TO_GET, "GetParent", "OwnerItem");
            }

            // A null result tells SubscribeToEvents to use the bar itself as the parent.
            return parent;
        }

        #endregion

        #endregion

        #endregion
    }
}
