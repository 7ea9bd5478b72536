/*
 * Exposes WinForms ToolStrip controls to a remote client through the broker and mirrors each strip
 * item as a child object there. When events are subscribed on a strip, its existing items are
 * announced, and its ItemAdded, ItemRemoved and VisibleChanged events keep the mirror in step.
 * CreateChild announces an ordinary item with its parent URI and top-level window handle.
 * CreateMenu does the same for drop-down items and then walks their menu-item children
 * recursively. Per-kind item translators come from the dictionary given to StoreItemTranslators,
 * which must run before any item is handled, because GetItemTranslator indexes it for every kind.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using RaltaRix.Translators.DotNet.Virtual;
using RaltaRix.Virtual.Interfaces;
using Torrovio.Interop;
using Torrovio.Remoting;

namespace RaltaRix.Translators.DotNet.WindowsForms
{
    /// <summary>
    /// Provides translated services around the .Net ToolStrip Control.
    /// </summary>
    /// <remarks>
    /// Clients wishing to register a translation for this control should implement a translator
    /// class as follows:
    /// <code>
    /// public class MYToolStripTranslator : ToolStripTranslator, IMyToolStrip
    /// {
    ///		public MYToolStripTranslator(CVirtualBroker virtualBroker,IInvokeManagementService invokeManagementService) : base(virtualBroker, invokeManagementService)
    ///		{
    ///		}
    /// }
    /// </code>
    /// </remarks>
    public class ToolStripTranslator : BaseControlTranslator, IVirtualToolBar
    {
        /// <summary>
        /// Serialises CreateChild, so the check for whether the broker already holds an item and
        /// the creation that follows never interleave between two callers.
        /// </summary>
        private Object createChildLock = new Object();

        /// <summary>
        /// Item translators keyed by item kind, filled only through StoreItemTranslators; every
        /// kind that GetItemTranslator asks for must be present, or the dictionary indexer throws
        /// KeyNotFoundException.
        /// </summary>
        protected Dictionary<WinFormsTranslator.StripItemTranslator, CVirtualControlTranslator> mItemTranslators;

        public ToolStripTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService) :
            base(virtualBroker, invokeManagementService)
        {
        }

        /// <summary>
        /// Keeps the caller's dictionary instance rather than a copy, so entries the caller adds
        /// later are seen here as well.
        /// </summary>
        internal void StoreItemTranslators(Dictionary<WinFormsTranslator.StripItemTranslator, CVirtualControlTranslator> itemTranslators)
        {
            mItemTranslators = itemTranslators;
        }

        #region ICPPControlTranslator Members

        /// <summary>
        /// Accepts a ToolStrip and most ToolStripItems: a ToolStripButton gives true, while a
        /// ToolStripProgressBar or ToolStripSeparator gives false with a verbose trace, and null or
        /// any other type gives false.
        /// </summary>
        public override bool Supports(Object o)
        {
            if(o == null)return false;

            if (o is ToolStrip) return true;
            if (o is ToolStripItem){
                if(o is ToolStripProgressBar || o is ToolStripSeparator){
                    ScoutInterop.Trace(TraceSource.DotNetObjectModel, TraceLevel.Verbose, String.Format("{0}.{1} Item is not supported: {2}",nameof(ToolStripTranslator),"Supports",o));
                    return false;
                }
                return true;
            }
            return false;
        }
        
        public override string VirtualInterfaceTypeName(object o)
        {
            if (!Supports(o)) return String.Empty;
            // Gives the interface's full type name followed by its assembly's simple name, the
            // same pair that goes into control-created notifications; unsupported objects get an
            // empty string.
            return (String.Format("{0},{1}", typeof(IVirtualToolBar), typeof(IVirtualToolBar).Assembly.GetName().Name));
        }

        public override string TargetTypeName(object o)
        {
            if (!Supports(o)) return String.Empty;
            // A fixed type name that is returned for every supported object, whether it is a strip
            // or an item.
            return "RaltaRix.Adapters.DotNet.WindowsForms.ToolStrip, RaltaRix.Adapters.DotNet";
        }

        #endregion

        #region IVirtualToolBar Members

        /// <summary>
        /// The id in the URI is resolved through the broker; when it does not map to a ToolStrip an
        /// ArgumentNullException is thrown. The count covers every top-level item, including
        /// separators and progress bars that Supports rejects.
        /// </summary>
        public virtual int GetGroupCount(ref ObjectUri o)
        {
            ToolStrip strip = Broker.GetObjectFromId(o.Id) as ToolStrip;
            if (strip == null) throw new ArgumentNullException("o");
            return strip.Items.Count;
        }

        /// <summary>
        /// Scans the top-level items in order and acts only on the first whose Text equals
        /// buttonText exactly (case-sensitive). A drop-down item has its menu opened rather than
        /// being clicked. When nothing matches, the call only traces and returns.
        /// </summary>
        public virtual void PerformClick(ref ObjectUri o, string buttonText)
        {
            ToolStrip strip = Broker.GetObjectFromId(o.Id) as ToolStrip;
            if (strip == null) throw new ArgumentNullException("o");

            foreach (var toolStripItem in strip.Items)
            {
                if (toolStripItem is ToolStripItem)
                {
                    var item = (ToolStripItem)toolStripItem;
                    // Items with null Text are skipped; a null buttonText never matches, because
                    // Equals with null returns false.
                    if (item.Text!=null && item.Text.Equals(buttonText))
                    {
                        var dd = item as ToolStripDropDownItem;
                        if (dd!=null)
                        {
                            dd.ShowDropDown();
                        }
                        else
                        {
                            item.PerformClick();
                        }
                        // Returning here stops at the first match, so later items with the same
                        // text are never clicked.
                        return;
                    }
                }
            }

            ScoutInterop.Trace(TraceSource.DotNetObjectModel, TraceLevel.Info, "ToolStripTranslator.PerformClick: Failed to find a ToolStripItem with text " + buttonText);
        }
        
        #endregion

        #region Events

        /// <summary>
        /// Base handling runs first. Items already on the strip are then announced, because
        /// ItemAdded fires only for items added after the handlers are attached.
        /// </summary>
        public override void SubscribeToEvents(object o)
        {
            base.SubscribeToEvents(o);
            ToolStrip strip = o as ToolStrip;
            if (strip != null)
            {
                if (strip.Items.Count > 0)
                {
                    UpdateItems(strip);
                }
                strip.ItemAdded += toolStrip_ItemAdded;
                strip.ItemRemoved += toolStrip_ItemRemoved;
                // A change in visibility re-runs UpdateItems on the whole strip, which also picks
                // up items that CreateChild skipped earlier while the strip had no top-level
                // window.
                strip.VisibleChanged += toolStrip_DockChanged;
            }
        }

        /// <summary>
        /// Only the handlers are detached here; mirrored items are removed by RemoveChild, for
        /// example from OnHandleDestroyed.
        /// </summary>
        public override void UnSubscribeToEvents(object o)
        {
            base.UnSubscribeToEvents(o);
            ToolStrip strip = o as ToolStrip;
            if (strip != null)
            {
                strip.ItemAdded -= toolStrip_ItemAdded;
                strip.ItemRemoved -= toolStrip_ItemRemoved;
                strip.VisibleChanged -= toolStrip_DockChanged;
            }
        }

        private void UpdateItems(ToolStrip toolStrip)
        {
            // Copies the items into an array first, so the loop works on a snapshot that stays
            // valid even if items are added or removed while children are being created.
            var items = new ToolStripItem[toolStrip.Items.Count];
            toolStrip.Items.CopyTo(items, 0);
            foreach (var item in items)
            {
                CreateChild(toolStrip, item);
            }
        }

        /// <summary>
        /// Re-announces every item. Items the broker already holds are skipped by CreateChild,
        /// except drop-down items, whose submenus are walked again.
        /// </summary>
        private void toolStrip_DockChanged(object sender, EventArgs e)
        {
            var toolStrip = (ToolStrip)sender;
            ScoutInterop.Trace(TraceSource.DotNetObjectModel, TraceLevel.Verbose,String.Format("{0}: DockChanged. UpdateItems for {1}", nameof(ToolStripTranslator), toolStrip.GetType()));
            UpdateItems(toolStrip);
        }

        private void toolStrip_ItemAdded(object sender, ToolStripItemEventArgs e)
        {
            var item = e.Item;
            var toolStrip = (ToolStrip)sender;
            ScoutInterop.Trace(TraceSource.DotNetObjectModel, TraceLevel.Verbose,String.Format("{0}: ItemAdded to {1}, CreateChild [{2}]",nameof(ToolStripTranslator), toolStrip.GetType(), e.Item));
            CreateChild(toolStrip, item);
        }

        private void toolStrip_ItemRemoved(object sender, ToolStripItemEventArgs e)
        {
            var item = e.Item;
            var toolStrip = (ToolStrip)sender;
            ScoutInterop.Trace(TraceSource.DotNetObjectModel, TraceLevel.Verbose,String.Format("{0}: ItemRemoved from {1}, RemoveChild [{2}]",nameof(ToolStripTranslator), toolStrip.GetType(),e.Item));
            RemoveChild(toolStrip, item);
        }


        #endregion

        #region Support methods

        /// <summary>
        /// Finds the parent ids and window, then either announces a new item or, for a known
        /// drop-down item, goes on to its submenu; known plain items are left alone.
        /// </summary>
        private void CreateChild(ToolStrip strip, ToolStripItem item)
        {
            lock (createChildLock)
            {
                ScoutInterop.Trace(TraceSource.DotNetObjectModel, TraceLevel.Verbose,
                    String.Format("{0}.{1}: {2} [{3}] on {4} [{5}]", nameof(ToolStripTranslator),
                        nameof(CreateChild), item.GetType(), item, strip.GetType(), strip));
                ulong parentId, parentTranslatorId;
                // For a drop-down the parent is its owner item when that yields an id, otherwise
                // the strip itself.
                GetParentMenuItemIds(strip, out parentId, out parentTranslatorId);

                IntPtr parentHwnd = base.Broker.GetTopLevelHwndForObject(parentId);
                // Without a top-level window nothing is sent and the item stays unknown to the
                // broker, so a later UpdateItems pass can create it.
                if (parentHwnd == IntPtr.Zero)
                {
                    ScoutInterop.Trace(TraceSource.DotNetObjectModel, TraceLevel.Warn,
                        String.Format("{0}.{1}: Unable to create [{2}] parentHwnd is 0",nameof(ToolStripTranslator), nameof(CreateChild), item));
                    return;
                }

                // The parent URI joins process, broker, parent translator and parent object ids;
                // children use it to attach under the right node.
                IpcUri parentUri = new IpcUri(Broker.ProcessId, Broker.BrokerId, parentTranslatorId, parentId);

                if (!Broker.ContainsObject(item))
                {
                    ScoutInterop.Trace(TraceSource.DotNetObjectModel, TraceLevel.Verbose,
                        String.Format("{0}.{1}: [{2}] has not been seen before, create it now",nameof(ToolStripTranslator), nameof(CreateChild), item));
                    // Drop-down items are announced by CreateMenu itself, which also handles their
                    // children, so this path returns at once.
                    if (item is ToolStripDropDownItem)
                    {
                        CreateMenu((ToolStripDropDownItem)item, parentUri, parentHwnd);
                        return;
                    }

                    //determine the translator to use & extract common info
                    CVirtualControlTranslator translator = GetItemTranslator(item);
                    if (translator != null)
                    {
                        ulong translatorId = Broker.GetTranslatorId(translator);
                        ulong id = Broker.GetObjectId(item);
                        IpcUri iputuri = new IpcUri(Broker.ProcessId, Broker.BrokerId, translatorId, id);


                        // Notification, subscription and window association run in that order;
                        // with a null translator the item is only traced and stays unregistered,
                        // so a later pass retries it.
                        Broker.SendControlCreatedNotification(parentHwnd,
                                                              iputuri,
                                                              parentUri,
                                                              translator.VirtualInterfaceTypeName(item),
                                                              translator.TargetTypeName(item),
                                                              TypeHelper.GetTypeName(item),
                                                              TypeHelper.GetVersion(item));
                        //now subcribe
                        translator.SubscribeToEvents(item);
                        // Associates the item's URI with the parent's top-level window handle,
                        // because an item has no window handle of its own.
                        Broker.AssociateControlWithHwnd(iputuri, parentHwnd);
                    }
                    else
                    {
                        ScoutInterop.Trace(TraceSource.DotNetObjectModel, TraceLevel.Warn,
                            String.Format("{0}.{1}: [{2}] gets NULL translator",nameof(ToolStripTranslator), nameof(CreateChild), item));
                    }
                }
                else
                {
                    ScoutInterop.Trace(TraceSource.DotNetObjectModel, TraceLevel.Verbose,
                       String.Format("{0}.{1}: [{2}] has been seen before but maybe it has children", nameof(ToolStripTranslator), nameof(CreateChild), item));
                    //it's been seen before, but may have a sub menu which hasn't been created yet...
                    if (item is ToolStripDropDownItem)
                    {
                        CreateMenu((ToolStripDropDownItem)item, parentUri, parentHwnd); //it will figure out what to do
                    }
                }
            }
        }

        /// <summary>
        /// Example: items on a submenu opened from a menu item get that item's object id as
        /// parentId and its own translator's id. A plain ToolStrip, or a drop-down without an
        /// owner, uses the strip's id and, since GetSpecificTranslator returns this for strips,
        /// this translator's id.
        /// </summary>
        private void GetParentMenuItemIds(ToolStrip strip, out ulong parentId, out ulong parentTranslatorId)
        {
            object parentObj = null;

            parentId = 0;

            ToolStripDropDown dropDown = strip as ToolStripDropDown;
            if (dropDown != null) //get parentID from the drop down
            {
                ToolStripItem ownerItem = dropDown.OwnerItem;
                if (ownerItem != null)
                {
                    parentId = Broker.GetObjectId(ownerItem);
                    parentObj = ownerItem;
                    ScoutInterop.Trace(TraceSource.DotNetObjectModel, TraceLevel.Info, String.Format("{0}.{1}: Using ToolStripDropDown OwnerItem {2} [{3}] to get parent ID", nameof(ToolStripTranslator), nameof(GetParentMenuItemIds), ownerItem.GetType(), ownerItem));
                }
            }

            // Zero means either there was no owner item or the broker returned 0 for it; in both
            // cases the strip itself becomes the parent.
            if (parentId == 0) //failed to get it from the ownerItem
            {
                parentId = Broker.GetObjectId(strip);
                parentObj = strip;
            }

            parentTranslatorId = 0;
            if (parentObj != null)//see if we can find a specific translator for the parent...
            {
                CVirtualControlTranslator parentTranslator = GetSpecificTranslator(parentObj);
                if (parentTranslator != null) parentTranslatorId = Broker.GetTranslatorId(parentTranslator);
            }

            // When no translator is found for the parent object, this strip translator's id is
            // used, so the parent URI never carries a translator id of 0.
            if (parentTranslatorId == 0) parentTranslatorId = Broker.GetTranslatorId(this); //fall back to this generic translator
        }


        /// <summary>
        /// Acts only on items the broker holds and that have a translator. It unsubscribes their
        /// events before removing them from the broker, so no event arrives for an object the
        /// broker no longer knows.
        /// </summary>
        private void RemoveChild(ToolStrip strip, ToolStripItem item)
        {
            ScoutInterop.Trace(TraceSource.DotNetObjectModel, TraceLevel.Verbose,
                String.Format("{0}.{1}: {2} [{3}] on {4} [{5}]", nameof(ToolStripTranslator),
                    nameof(RemoveChild), 
                    item.GetType(), item, strip.GetType(), strip));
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
        /// Announces the drop-down item itself if it is new, or otherwise rebuilds its URI from its
        /// translator and object id. Either way that URI becomes the parent for its child menu
        /// items. A null translator stops the walk, so the item's children are never reached.
        /// </summary>
        private void CreateMenu(ToolStripDropDownItem item, IpcUri parentUri, IntPtr parentHwnd)
        {
            ScoutInterop.Trace(TraceSource.DotNetObjectModel, TraceLevel.Verbose,
                String.Format("{0}.{1}: {2} [{3}] with parent uri={4} HWND:{5:X8}", nameof(ToolStripTranslator),
                    nameof(CreateMenu), 
                    item.GetType(), item, parentUri, parentHwnd.ToInt32()));
            IpcUri itemUri;
            if (!Broker.ContainsObject(item))
            {
                ScoutInterop.Trace(TraceSource.DotNetObjectModel, TraceLevel.Verbose,
                    String.Format("{0}.{1}: [{2}] has not been seen before, create it now", nameof(ToolStripTranslator), nameof(CreateMenu), item));
                //determine the translator to use & extract common info
                CVirtualControlTranslator translator = GetItemTranslator(item);
                if (translator != null)
                {
                    ulong translatorId = Broker.GetTranslatorId(translator);
                    ulong id = Broker.GetObjectId(item);
                    itemUri = new IpcUri(Broker.ProcessId, Broker.BrokerId, translatorId, id);

                    Broker.SendControlCreatedNotification(parentHwnd,
                                                          itemUri,
                                                          parentUri,
                                                          translator.VirtualInterfaceTypeName(item),
                                                          translator.TargetTypeName(item),
                                                          TypeHelper.GetTypeName(item),
                                                          TypeHelper.GetVersion(item));

                    //subscribe
                    translator.SubscribeToEvents(item);
                    Broker.AssociateControlWithHwnd(itemUri, parentHwnd);
                }
                else
                {
                    ScoutInterop.Trace(TraceSource.DotNetObjectModel, TraceLevel.Warn,
                        String.Format("{0}.{1}: {2} gets NULL translator", nameof(ToolStripTranslator), nameof(CreateMenu), item));
                    return;
                }
            }
            else
            {
                ScoutInterop.Trace(TraceSource.DotNetObjectModel, TraceLevel.Verbose,
                     String.Format("{0}.{1}: [{2}] has been seen before but maybe it has children", nameof(ToolStripTranslator), nameof(CreateMenu), item));
                //find out what the IpcUri was
                CVirtualControlTranslator translator = GetItemTranslator(item);
                if (translator != null)
                {
                    ulong translatorId = Broker.GetTranslatorId(translator);
                    ulong id = Broker.GetObjectId(item);
                    // The URI is rebuilt rather than stored, and it matches the one sent at
                    // creation as long as the translator and object ids stay the same.
                    itemUri = new IpcUri(Broker.ProcessId, Broker.BrokerId, translatorId, id);
                }
                else
                {
                    ScoutInterop.Trace(TraceSource.DotNetObjectModel, TraceLevel.Warn,
                        String.Format("{0}.{1}: {2} gets NULL translator", nameof(ToolStripTranslator), nameof(CreateMenu), item));
                    return;
                }

            }

            //now do the sub items....
            ScoutInterop.Trace(TraceSource.DotNetObjectModel, TraceLevel.Verbose,
                String.Format("{0}.{1}: {2} has {3} DropDownItems to be created", nameof(ToolStripTranslator),
                    nameof(CreateMenu), item, item.DropDownItems.Count));
            // Only ToolStripMenuItem children are recursed into; other entries in DropDownItems,
            // such as text boxes or separators, are not announced here. Every level shares the
            // top-level window handle passed down.
            foreach (ToolStripItem dropDownItem in item.DropDownItems)
            {
                if (dropDownItem is ToolStripMenuItem)//is menuItem
                {
                    CreateMenu((ToolStripMenuItem)dropDownItem, itemUri, parentHwnd);
                }
            }
            ScoutInterop.Trace(TraceSource.DotNetObjectModel, TraceLevel.Verbose,
                String.Format("{0}.{1}: Finished creating DropDownItems for {2}", nameof(ToolStripTranslator),
                    nameof(CreateMenu), item));
        }

        #endregion

        /// <summary>
        /// Removes every current item from the broker before the base handling runs. The sender is
        /// expected to be a ToolStrip.
        /// </summary>
        public override void OnHandleDestroyed(object sender, EventArgs e)
        {
            ToolStrip strip = sender as ToolStrip;
            foreach (ToolStripItem item in strip.Items)
            {
                RemoveChild(strip, item);
            }
            base.OnHandleDestroyed(sender, e);
        }

        /// <summary>
        /// Translators are tried in a fixed order, and the first whose Supports accepts the item
        /// wins, so more specific kinds are checked before DropDownItem and the general Item. The
        /// result is null when none accept.
        /// </summary>
        private CVirtualControlTranslator GetItemTranslator(object item)
        {
            if (mItemTranslators[WinFormsTranslator.StripItemTranslator.TextBox].Supports(item)) return mItemTranslators[WinFormsTranslator.StripItemTranslator.TextBox];
            if (mItemTranslators[WinFormsTranslator.StripItemTranslator.ComboBox].Supports(item)) return mItemTranslators[WinFormsTranslator.StripItemTranslator.ComboBox];
            if (mItemTranslators[WinFormsTranslator.StripItemTranslator.DropDownButton].Supports(item)) return mItemTranslators[WinFormsTranslator.StripItemTranslator.DropDownButton];
            if (mItemTranslators[WinFormsTranslator.StripItemTranslator.SplitButton].Supports(item)) return mItemTranslators[WinFormsTranslator.StripItemTranslator.SplitButton];
            if (mItemTranslators[WinFormsTranslator.StripItemTranslator.MenuItem].Supports(item)) return mItemTranslators[WinFormsTranslator.StripItemTranslator.MenuItem];
            if (mItemTranslators[WinFormsTranslator.StripItemTranslator.Label].Supports(item)) return mItemTranslators[WinFormsTranslator.StripItemTranslator.Label];
            if (mItemTranslators[WinFormsTranslator.StripItemTranslator.Button].Supports(item)) return mItemTranslators[WinFormsTranslator.StripItemTranslator.Button];
            if (mItemTranslators[WinFormsTranslator.StripItemTranslator.DropDownItem].Supports(item)) return mItemTranslators[WinFormsTranslator.StripItemTranslator.DropDownItem];
            if (mItemTranslators[WinFormsTranslator.StripItemTranslator.Item].Supports(item)) return mItemTranslators[WinFormsTranslator.StripItemTranslator.Item];

            return null;
        }

        /// <summary>
        /// Return the specific translator (i.e. not the generic IVirtual* translator, but the one for the item's own type) for a control
        /// </summary>
        /// <param name="o">The object needing a CVirtualControlTranslator translator</param>
        /// <returns>null if the control isn't supported</returns>
        public CVirtualControlTranslator GetSpecificTranslator(object o)
        {
            // Strips are handled by this translator itself; anything else goes through the item
            // lookup and may give null.
            if (o is ToolStrip) return this;

            return GetItemTranslator(o);
        }
    }
}
