/*
 * Exposes Windows Forms ToolStrip controls and their items to the virtual broker as
 * IVirtualToolBar objects. When a strip is subscribed, each existing item and each later-added
 * item goes through CreateChild. CreateChild works out the parent's object and translator ids,
 * finds the parent's top-level window handle, and sends a control-created notification using the
 * most specific item translator from the dictionary passed to StoreItemTranslators. Drop-down
 * items go to CreateMenu instead, which registers them and recurses into their menu-item children.
 * Removing an item, or destroying the strip's handle, unsubscribes the item translators and drops
 * the items from the broker.
 */
#region Using Directives


using System;
using System.Collections.Generic;
using Torrovio.Remoting;
using RaltaRix.Virtual.Interfaces;
using System.Windows.Forms;
using Torrovio.Interop;
using RaltaRix.Translators.DotNet.Virtual;

#endregion

namespace RaltaRix.Translators.DotNet.WindowsForms
{
    /// <summary>
    /// Handles whole strips itself and hands each contained item to one of the item translators
    /// held in mItemTranslators.
    /// </summary>
    public class ToolStripTranslator : BaseControlTranslator, IVirtualToolBar
    {
        #region Construction and Destruction

        public ToolStripTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService)
            : base(virtualBroker, invokeManagementService) { }

        #endregion

        /// <summary>
        /// Keeps the caller's dictionary by reference. This must run before any item is created,
        /// because GetItemTranslator indexes the dictionary directly for every StripItemTranslator
        /// key it queries, and a missing key throws.
        /// </summary>
        internal void StoreItemTranslators(Dictionary<WinFormsTranslator.StripItemTranslator, CVirtualControlTranslator> itemTranslators)
        {
            mItemTranslators = itemTranslators;
        }

        /// <summary>
        /// Accepts any ToolStrip and any ToolStripItem except progress bars and separators. Those
        /// two are traced as unsupported, and null or any other object gives false.
        /// </summary>
        public override bool Supports(object o)
        {
            if (o == null)
                return false;

            // see if the object is a ToolStrip; in that case, we support it
            if (o is System.Windows.Forms.ToolStrip)
                return true;

            // else, see if it is a child ToolStrip
            if (o is System.Windows.Forms.ToolStripItem)
            {
                // Progress bars and separators are checked before the general item case, so they
                // are rejected even though they are ToolStripItems.
                if (o is System.Windows.Forms.ToolStripProgressBar || o is System.Windows.Forms.ToolStripSeparator)
                {
                    ScoutInterop.Trace(TraceSource.All, TraceLevel.Warning, String.Format("{0}.{1} Item is not supported: {2}", nameof(ToolStripTranslator), nameof(Supports), o));
                    return false;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Both type-name methods return an assembly-qualified name only for objects that Supports
        /// accepts, and an empty string for everything else.
        /// </summary>
        public override string VirtualInterfaceTypeName(object o)
        {
            if (Supports(o))
                return "RaltaRix.Virtual.Interfaces.IVirtualToolBar,RaltaRix.Virtual.Interfaces";

            return string.Empty;

        }

        public override string TargetTypeName(object o)
        {
            if (Supports(o))
                return "RaltaRix.Adapters.DotNet.WindowsForms.ToolStrip, RaltaRix.Adapters.DotNet";

            return string.Empty;

        }

        #region IVirtualToolBar Members

        /// <summary>
        /// Resolves the strip from the URI's id and reports its top-level item count as the group
        /// count.
        /// </summary>
        public virtual int GetGroupCount(ref ObjectUri o)
        {
            ToolStrip c = Broker.GetObjectFromId(o.Id) as ToolStrip;
            // An id that does not resolve to a ToolStrip, including the id of a single item, ends
            // in an exception here.
            if (c == null)
                throw new ArgumentNullException("o");

            return c.Items.Count;
        }

        /// <summary>
        /// Acts on the first top-level item whose text equals buttonText exactly, using an ordinal,
        /// case-sensitive String.Equals. A drop-down item only has its drop-down opened, while any
        /// other item is clicked. Entries nested inside drop-downs are not searched.
        /// </summary>
        public virtual void PerformClick(ref ObjectUri o, String buttonText)
        {
            ToolStrip c = Broker.GetObjectFromId(o.Id) as ToolStrip;
            if (c == null)
                throw new ArgumentNullException("o");

            foreach (ToolStripItem item in c.Items)
            {
                if (item.Text != null && item.Text.Equals(buttonText))
                {
                    ToolStripDropDownItem pullDownItem = item as ToolStripDropDownItem;
                    if (pullDownItem != null)
                    {
                        pullDownItem.ShowDropDown();
                        return;
                    }
                    item.PerformClick();
                    return;
                }
            }

            // Reached only when no top-level item matched. Nothing is clicked and only a status
            // trace records it.
            ScoutInterop.Trace(TraceSource.All, TraceLevel.Status, "ToolStripTranslator.PerformClick: Failed to find a ToolStripItem with text " + buttonText);
        }

        /// <summary>
        /// Always throws. Opening a drop-down is done through PerformClick instead.
        /// </summary>
        public virtual void ShowDropDownMenu(ref ObjectUri o, String buttonText)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region CVirtualControlTranslator Members

        /// <summary>
        /// After the base subscription, this registers the items already on the strip and then
        /// hooks item add, item remove and visibility events, so later changes reach CreateChild
        /// and RemoveChild.
        /// </summary>
        public override void SubscribeToEvents(object o)
        {
            base.SubscribeToEvents(o);

            ToolStrip c = o as ToolStrip;
            if (c != null)
            {
                // An empty strip skips the initial pass, and its items arrive later through
                // ItemAdded.
                if (c.Items.Count > 0)
                {
                    UpdateItems(c);
                }
                c.ItemAdded += new ToolStripItemEventHandler(toolStrip_ItemAdded);
                c.ItemRemoved += new ToolStripItemEventHandler(toolStrip_ItemRemoved);
                // A visibility change reruns UpdateItems for the whole strip. Items the broker
                // already knows are not registered again; only their drop-down children are
                // revisited in CreateChild.
                c.VisibleChanged += new EventHandler(toolStrip_DockChanged);
            }
        }

        /// <summary>
        /// Delegates built from the same method and target compare equal, so these new instances
        /// detach the ones added in SubscribeToEvents.
        /// </summary>
        public override void UnSubscribeToEvents(object o)
        {
            base.UnSubscribeToEvents(o);

            ToolStrip c = o as ToolStrip;
            if (c != null)
            {
                c.ItemAdded -= new ToolStripItemEventHandler(toolStrip_ItemAdded);
                c.ItemRemoved -= new ToolStripItemEventHandler(toolStrip_ItemRemoved);
                c.VisibleChanged -= new EventHandler(toolStrip_DockChanged);
            }
        }

        private void UpdateItems(ToolStrip toolStrip)
        {
            // The items are copied into an array first, so the loop does not enumerate the live
            // Items collection while CreateChild does its work.
            ToolStripItem[] items = new ToolStripItem[toolStrip.Items.Count];
            toolStrip.Items.CopyTo(items, 0);

            foreach (ToolStripItem item in items)
            {
                CreateChild(toolStrip, item);
            }
        }

        void toolStrip_DockChanged(object sender, EventArgs e)
        {
            ToolStrip toolStrip = (ToolStrip)sender;

            ScoutInterop.Trace(TraceSource.All, TraceLevel.Warning, String.Format("{0}: DockChanged. UpdateItems for {1}", nameof(ToolStripTranslator), toolStrip.GetType()));
            UpdateItems(toolStrip);
        }

        void toolStrip_ItemAdded(object sender, ToolStripItemEventArgs e)
        {
            ToolStrip toolStrip = (ToolStrip)sender;

            ScoutInterop.Trace(TraceSource.All, TraceLevel.Warning, String.Format("{0}: ItemAdded to {1}, CreateChild [{2}]",
                nameof(ToolStripTranslator), toolStrip.GetType(), e.Item));
            CreateChild(toolStrip, e.Item);
        }

        void toolStrip_ItemRemoved(object sender, ToolStripItemEventArgs e)
        {
            ToolStrip toolStrip = (ToolStrip)sender;

            ScoutInterop.Trace(TraceSource.All, TraceLevel.Warning, string.Format("{0}: ItemRemoved from {1}, RemoveChild [{2}]",
                nameof(ToolStripTranslator), toolStrip.GetType(), e.Item));
            RemoveChild(toolStrip, e.Item);
        }

        private void CreateChild(ToolStrip strip, ToolStripItem item)
        {
            // The lock on this translator keeps the initial, item-added and visibility-triggered
            // passes from interleaving their broker registrations.
            lock (createChildLock)
            {
                ScoutInterop.Trace(TraceSource.All, TraceLevel.Warning, String.Format("{0}.{1}: {2} [{3}] on {4} [{5}]",
                    nameof(ToolStripTranslator), nameof(CreateChild), item.GetType(), item, strip.GetType(), strip));

                // get back the parent menu item ID and its translator ID
                ulong parentId;
                ulong parentTranslatorId;
                // For a drop-down strip this gives its owner item's ids. For any other strip it
                // gives the strip's own ids.
                GetParentMenuItemIds(strip, out parentId, out parentTranslatorId);

                // retrieve the hwnd associated with the parent menu item.  This is a top level hwnd typically but it could be anything
                IntPtr parentHwnd = Broker.GetTopLevelHwndForObject(parentId);

                // Without a window handle no notification can be addressed, so the item is
                // skipped. A later ItemAdded or visibility change calls CreateChild again.
                if (parentHwnd == IntPtr.Zero)
                {
                    ScoutInterop.Trace(TraceSource.All, TraceLevel.Info, string.Format("{0}.{1}: Unable to create [{2}] parentHwnd is 0",
                        nameof(ToolStripTranslator), nameof(CreateChild), item));
                    return;
                }

                // construct the URI of the the parent
                IpcUri parentUri = new IpcUri(Broker.ProcessId, Broker.BrokerId, parentTranslatorId, parentId);

                // A new item is announced once. For an item the broker already holds, only its
                // drop-down children are revisited.
                if (!Broker.ContainsObject(item))
                {
                    ScoutInterop.Trace(TraceSource.All, TraceLevel.Warning, String.Format("{0}.{1}: [{2}] has not been seen before, create it now",
                        nameof(ToolStripTranslator), nameof(CreateChild), item));

                    // Drop-down items take the CreateMenu path so that their whole submenu tree is
                    // registered, not just the item itself.
                    if (item is ToolStripDropDownItem)
                    {
                        CreateMenu(item as ToolStripDropDownItem, parentUri, parentHwnd);
                        return;
                    }

                    // get the most specific translator
                    CVirtualControlTranslator translator = GetItemTranslator(item);
                    if (translator != null)
                    {
                        ulong translatorId = Broker.GetTranslatorId(translator);
                        ulong objectId = Broker.GetObjectId(item);
                        IpcUri childUri = new IpcUri(Broker.ProcessId, Broker.BrokerId, translatorId, objectId);

                        // The steps run in a fixed order: the creation notification is sent first,
                        // then the translator hooks the item's events, and finally the child URI
                        // is tied to the same window handle as the parent.
                        Broker.SendControlCreatedNotification(parentHwnd, childUri, parentUri,
                            translator.VirtualInterfaceTypeName(item), translator.TargetTypeName(item), Virtual.TypeHelper.GetTypeName(item), Virtual.TypeHelper.GetVersion(item));

                        translator.SubscribeToEvents(item);
                        Broker.AssociateControlWithHwnd(childUri, parentHwnd);
                    }
                    else
                    {
                        // If no item translator supports the item, it is never registered with the
                        // broker, so every later pass treats it as new again.
                        ScoutInterop.Trace(TraceSource.All, TraceLevel.Info, string.Format("{0}.{1}: [{2}] gets NULL translator",
                            nameof(ToolStripTranslator), nameof(CreateChild), item));
                    }
                }
                else
                {
                    // A known item that is not a drop-down needs nothing more. A known drop-down
                    // item goes back through CreateMenu so that menu items added under it since
                    // the first pass are registered.
                    ScoutInterop.Trace(TraceSource.All, TraceLevel.Warning, String.Format("{0}.{1}: [{2}] has been seen before but maybe it has children",
                        nameof(ToolStripTranslator), nameof(CreateChild), item));

                    if (item is ToolStripDropDownItem)
                        CreateMenu(item as ToolStripDropDownItem, parentUri, parentHwnd);
                }
            }
        }

        /// <summary>
        /// The parent is the drop-down's owner item when the strip is a ToolStripDropDown with an
        /// owner whose id is not 0. Otherwise the parent is the strip itself. The translator id
        /// comes from GetSpecificTranslator and falls back to this translator's id when that lookup
        /// gives none or 0. For example, a drop-down opened from a menu item gets that item's
        /// object id, together with the id of whichever item translator supports it.
        /// </summary>
        void GetParentMenuItemIds(ToolStrip strip, out ulong parentId, out ulong parentTranslatorId)
        {
            Object parent = null;

            parentId = 0;
            ToolStripDropDown drop = strip as ToolStripDropDown;
            if (drop != null)
            {
                ToolStripItem ownerItem = drop.OwnerItem;
                if (ownerItem != null)
                {
                    parentId = Broker.GetObjectId(ownerItem);
                    parent = ownerItem;
                    ScoutInterop.Trace(TraceSource.All, TraceLevel.Status, string.Format("{0}.{1}: Using ToolStripDropDown OwnerItem {2} [{3}] to get parent ID",
                        nameof(ToolStripTranslator), nameof(GetParentMenuItemIds), ownerItem.GetType(), ownerItem));
                }
            }

            // An object id of 0 is treated as unresolved, so the owner item's id is replaced by
            // the strip's own id.
            if (parentId == 0)
            {
                parentId = Broker.GetObjectId(strip);
                parent = strip;
            }

            parentTranslatorId = 0;
            if (parent != null)
            {
                CVirtualControlTranslator specialTranslator = GetSpecificTranslator(parent);
                if (specialTranslator != null)
                {
                    parentTranslatorId = Broker.GetTranslatorId(specialTranslator);
                }
            }

            // it might be null in several cases
            if (parentTranslatorId == 0)
                parentTranslatorId = Broker.GetTranslatorId(this);
        }

        /// <summary>
        /// Only items that the broker holds and that some item translator supports are unsubscribed
        /// and removed. The drop-down children of a removed item are not walked here.
        /// </summary>
        void RemoveChild(ToolStrip strip, ToolStripItem item)
        {
            ScoutInterop.Trace(TraceSource.All, TraceLevel.Warning, String.Format("{0}.{1}: {2} [{3}] on {4} [{5}]",
                nameof(ToolStripTranslator), nameof(RemoveChild), item.GetType(), item, strip.GetType(), strip));

            if (Broker.ContainsObject(item))
            {
                CVirtualControlTranslator translator = GetItemTranslator(item);
                if (translator != null)
                {
                    translator.UnSubscribeToEvents(item);
                    Broker.RemoveObject(item);
                }
            }
        }

        /// <summary>
        /// Registers a drop-down item, or rebuilds its URI if the broker already knows it. It then
        /// recurses into the item's ToolStripMenuItem children with this item's URI as their
        /// parent, so the menu tree is mirrored depth-first under the one window handle. If no item
        /// translator matches, neither the item nor any of its children are registered.
        /// </summary>
        private void CreateMenu(ToolStripDropDownItem item, IpcUri parentUri, IntPtr parentHwnd)
        {
            // The handle is formatted through ToInt32 as eight hex digits.
            ScoutInterop.Trace(TraceSource.All, TraceLevel.Warning, String.Format("{0}.{1}: {2} [{3}] with parent uri={4} HWND:{5:X8}",
                nameof(ToolStripTranslator), nameof(CreateMenu), item.GetType(), item, parentUri, parentHwnd.ToInt32()));
            IpcUri uri;

            if (!Broker.ContainsObject(item))
            {
                ScoutInterop.Trace(TraceSource.All, TraceLevel.Warning, String.Format("{0}.{1}: [{2}] has not been seen before, create it now",
                    nameof(ToolStripTranslator), nameof(CreateMenu), item));

                CVirtualControlTranslator translator = GetItemTranslator(item);
                if (translator != null)
                {
                    ulong translatorId = Broker.GetTranslatorId(translator);
                    ulong objectId = Broker.GetObjectId(item);
                    uri = new IpcUri(Broker.ProcessId, Broker.BrokerId, translatorId, objectId);

                    Broker.SendControlCreatedNotification(parentHwnd, uri, parentUri,
                        translator.VirtualInterfaceTypeName(item), translator.TargetTypeName(item), Virtual.TypeHelper.GetTypeName(item), Virtual.TypeHelper.GetVersion(item));

                    translator.SubscribeToEvents(item);
                    Broker.AssociateControlWithHwnd(uri, parentHwnd);
                }
                else
                {
                    ScoutInterop.Trace(TraceSource.All, TraceLevel.Info, string.Format("{0}.{1}: {2} gets NULL translator",
                        nameof(ToolStripTranslator), nameof(CreateMenu), item));
                    return;
                }
            }
            else
            {
                ScoutInterop.Trace(TraceSource.All, TraceLevel.Warning, String.Format("{0}.{1}: [{2}] has been seen before but maybe it has children",
                    nameof(ToolStripTranslator), nameof(CreateMenu), item));

                // The URI is rebuilt from the same translator and object ids the broker already
                // holds, so the children get the same parent URI as on the first pass.
                CVirtualControlTranslator translator = GetItemTranslator(item);

                if (translator != null)
                {
                    ulong translatorId = Broker.GetTranslatorId(translator);
                    ulong objectId = Broker.GetObjectId(item);
                    uri = new IpcUri(Broker.ProcessId, Broker.BrokerId, translatorId, objectId);
                }
                else
                {
                    ScoutInterop.Trace(TraceSource.All, TraceLevel.Info, string.Format("{0}.{1}: {2} gets NULL translator",
                        nameof(ToolStripTranslator), nameof(CreateMenu), item));
                    return;
                }
            }

            ScoutInterop.Trace(TraceSource.All, TraceLevel.Warning, String.Format("{0}.{1}: {2} has {3} DropDownItems to be created",
                nameof(ToolStripTranslator), nameof(CreateMenu), item, item.DropDownItems.Count));

            // Only ToolStripMenuItem entries recurse. Other drop-down entries, such as text boxes
            // or separators inside a menu, are not registered here.
            foreach (ToolStripItem subitem in item.DropDownItems)
            {
                if (subitem is ToolStripMenuItem)
                    CreateMenu((ToolStripMenuItem)subitem, uri, parentHwnd);
            }

            ScoutInterop.Trace(TraceSource.All, TraceLevel.Warning, String.Format("{0}.{1}: Finished creating DropDownItems for {2}",
                nameof(ToolStripTranslator), nameof(CreateMenu), item));
        }

        /// <summary>
        /// Each top-level item is unregistered before the base handler runs.
        /// </summary>
        public override void OnHandleDestroyed(object sender, EventArgs e)
        {
            ToolStrip toolStrip = sender as ToolStrip;

            foreach (ToolStripItem item in toolStrip.Items)
            {
                RemoveChild(toolStrip, item);
            }

            base.OnHandleDestroyed(sender, e);
        }
        #endregion

        #region Variables
            /// <summary>
            /// Filled by StoreItemTranslators, and read on every item lookup.
            /// </summary>
            protected Dictionary<WinFormsTranslator.StripItemTranslator, CVirtualControlTranslator> mItemTranslators = null;

            /// <summary>
            /// Serialises CreateChild calls made on this translator instance.
            /// </summary>
            private object createChildLock = new object();
        #endregion

        /// <summary>
        /// Asks each item translator in a fixed order and returns the first one that supports the
        /// object. When more than one translator would accept an object, the one asked earlier
        /// wins, and the general Item translator is asked last. Returns null when none match.
        /// </summary>
        private CVirtualControlTranslator GetItemTranslator(object item)
        {
            if(mItemTranslators[WinFormsTranslator.StripItemTranslator.TextBox].Supports(item))
            {
                return mItemTranslators[WinFormsTranslator.StripItemTranslator.TextBox];
            }
            else if (mItemTranslators[WinFormsTranslator.StripItemTranslator.ComboBox].Supports(item))
            {
                return mItemTranslators[WinFormsTranslator.StripItemTranslator.ComboBox];
            }
            else if (mItemTranslators[WinFormsTranslator.StripItemTranslator.DropDownButton].Supports(item))
            {
                return mItemTranslators[WinFormsTranslator.StripItemTranslator.DropDownButton];
            }
            else if (mItemTranslators[WinFormsTranslator.StripItemTranslator.SplitButton].Supports(item))
            {
                return mItemTranslators[WinFormsTranslator.StripItemTranslator.SplitButton];
            }
            else if (mItemTranslators[WinFormsTranslator.StripItemTranslator.MenuItem].Supports(item))
            {
                return mItemTranslators[WinFormsTranslator.StripItemTranslator.MenuItem];
            }
            else if (mItemTranslators[WinFormsTranslator.StripItemTranslator.Label].Supports(item))
            {
                return mItemTranslators[WinFormsTranslator.StripItemTranslator.Label];
            }
            else if (mItemTranslators[WinFormsTranslator.StripItemTranslator.Button].Supports(item))
            {
                return mItemTranslators[WinFormsTranslator.StripItemTranslator.Button];
            }
            else if (mItemTranslators[WinFormsTranslator.StripItemTranslator.DropDownItem].Supports(item))
            {
                return mItemTranslators[WinFormsTranslator.StripItemTranslator.DropDownItem];
            }
            else if (mItemTranslators[WinFormsTranslator.StripItemTranslator.Item].Supports(item))
            {
                return mItemTranslators[WinFormsTranslator.StripItemTranslator.Item];
            }

            return null;
        }

        /// <summary>
        /// Any ToolStrip, drop-downs included, maps to this translator, so a strip used as a parent
        /// carries the toolbar translator's id. Items use the ordered item lookup.
        /// </summary>
        public CVirtualControlTranslator GetSpecificTranslator(Object o)
        {
            //*Case handled here: We should always return the Toolbar parent itself so that the parenthwnd gets set properly
            if (o is ToolStrip)
                return this;

            return GetItemTranslator(o);
        }
    }
}
