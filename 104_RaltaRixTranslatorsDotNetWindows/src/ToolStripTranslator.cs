/*
 * Mirrors a Windows Forms ToolStrip and its items into the broker so that remote clients see each
 * item as its own virtual control. SubscribeToEvents registers the items already present and then
 * follows ItemAdded, ItemRemoved and VisibleChanged. CreateChild and CreateMenu work out a parent
 * URI and top-level window handle, send a control-created notification for each new item, and walk
 * drop-down items recursively. Each item's translator is chosen from the mItemTranslators
 * dictionary, so StoreItemTranslators must run before any item is created or removed. A single
 * lock serialises child creation.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using RaltaRix.Virtual.Interfaces;
using RaltaRix.Translators.DotNet.Virtual;
using static RaltaRix.Translators.DotNet.WindowsForms.WinFormsTranslator;
using Torrovio.Interop;
using Torrovio.Remoting;

namespace RaltaRix.Translators.DotNet.WindowsForms
{
    using TraceLevel = Torrovio.Interop.TraceLevel;
    /// <summary>
    /// Serves both the strip itself (IVirtualToolBar calls) and, through GetSpecificTranslator, the
    /// choice of translator for the items on it.
    /// </summary>
    public class ToolStripTranslator : BaseControlTranslator, IVirtualToolBar
    {
        /// <summary>
        /// Keyed by item kind; GetItemTranslator indexes it directly, so every key it asks for must
        /// be present or the lookup throws KeyNotFoundException.
        /// </summary>
        protected Dictionary<StripItemTranslator, CVirtualControlTranslator> mItemTranslators;
        
        /// <summary>
        /// Shared by all CreateChild calls on this translator so that two events cannot register
        /// the same item at the same time.
        /// </summary>
        private object createChildLock = new object ();

        //
        // Constructors
        //
        public ToolStripTranslator(
            CVirtualBroker virtualBroker,
            IInvokeManagementService invokeManagementService)
            : base(virtualBroker, invokeManagementService)
        {
        }

        // Hook item translators 
        internal void StoreItemTranslators( Dictionary<StripItemTranslator, CVirtualControlTranslator> itemTranslators ) {
            // Stores the caller's dictionary itself, so later changes to it are seen here.
            this.mItemTranslators = itemTranslators;
        }

        #region CVirtualControlTranslator overrides
        /// <summary>
        /// Does the translator support the given object
        /// </summary>
        /// <param name="o">The object to test with the translator (an instance of System.Object)</param>
        /// <returns>true if the translator supports the object, otherwise false</returns>
        public override bool Supports( object o )
        {
            bool rValue = false;

            if (o == null)
            {
                return false;
            }

            if (o != null)
            {
                // ToolStripDropDown derives from ToolStrip, so drop-down menus are supported as
                // strips too.
                if (o is ToolStrip)
                {
                    rValue = true;
                }
                else if (o is ToolStripItem)
                {
                    // Progress bars and separators are the only item kinds refused; they are
                    // traced and Supports stays false.
                    if (o is ToolStripProgressBar || o is ToolStripSeparator)
                    {
                        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "{0}.{1} Item is not supported: {2}", "ToolStripTranslator", "Supports", o);
                    }
                    else
                    {
                        rValue = true;
                    }
                }
            }

            return rValue;
        }

        /// <summary>
        /// The Fully qualified type name of the virtual interface supported by the translator.
        /// This type should implement the IVirtualControl interface.
        /// e.g "RaltaRix.Virtual.Interfaces.IVirtualButton, RaltaRix.Virtual.Interfaces"
        /// </summary>
        /// <param name="o">The object to test with the translator (an instance of System.Object)</param>
        /// <returns>as above</returns>
        public override string VirtualInterfaceTypeName( object o )
        {
            if( Supports(o) )
            {
                return "RaltaRix.Virtual.Interfaces.IVirtualToolBar,RaltaRix.Virtual.Interfaces";
            }
            return String.Empty;
        }

        /// <summary>
        /// The Fully qualified type name of the implementation of the virtual interface supported by the translator.
        /// This type should derive from IVirtualControl and also implement the interface returned in VirtualInterfaceTypeName
        /// e.g For the CVirtualButton translator, given IVirtualButton, a typical value would be:
        /// "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualButton, RaltaRix.Adapters.Virtual"
        /// </summary>
        /// <param name="o">The object to test with the translator (an instance of System.Object)</param>
        /// <returns>as above</returns>
        public override string TargetTypeName( object o )
        {
            if( Supports(o) )
            {
                // Unlike the item translators, the target is a Windows Forms specific adapter type
                // rather than a generic virtual target.
                return "RaltaRix.Adapters.DotNet.WindowsForms.ToolStrip, RaltaRix.Adapters.DotNet";
            }
            return String.Empty;
        }

        #endregion

        #region IVirtualToolStrip
        /// <summary>
        /// Retrieve the number of secions or groups in the menubar
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        public virtual int GetGroupCount(ref ObjectUri o)
        {
            // The URI must resolve to a ToolStrip itself; an item Id fails the as cast and throws.
            object target = Broker.GetObjectFromId(o.Id);
            ToolStrip toolStrip = target as ToolStrip;
            if ( toolStrip == null )
            {
                throw new ArgumentNullException("o");
            }

            // Every item counts as a group, separators included, e.g. three buttons and one
            // separator give 4.
            return toolStrip.Items.Count;
        }

        /// <summary>
        /// Click a button on the ToolStrip
        /// </summary>
        /// <param name="o"></param>
        /// <param name="buttonText"></param>
        public virtual void PerformClick(ref ObjectUri o, string buttonText)
        {
            object target = Broker.GetObjectFromId(o.Id);
            ToolStrip toolStrip = target as ToolStrip;
            if ( toolStrip == null )
            {
                throw new ArgumentNullException("o");
            }

            // Only top-level items are searched; items inside drop-downs are not matched.
            foreach (ToolStripItem item in toolStrip.Items)
            {
                // string.Equals is an exact, case-sensitive match, and a null buttonText never
                // matches, so it ends in the trace below.
                if (item.Text != null && item.Text.Equals(buttonText))
                {
                    ToolStripDropDownItem dropDownItem = item as ToolStripDropDownItem;
                    if( dropDownItem != null )
                    {
                        // Drop-down items are opened rather than clicked, so their menu shows
                        // instead of only the button action firing.
                        dropDownItem.ShowDropDown();
                    }
                    else
                    {
                        item.PerformClick();
                    }
                    // Stops at the first match, so when two items share a text only the earlier
                    // one is acted on.
                    return;
                }
            }
            // A missing item is only traced at Info level; the caller gets no exception.
            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, "{0}.{1}: Failed to find a ToolStripItem with text {2}", "ToolStripTranslator", "PerformClick", buttonText);
        }

        /// <summary>
        /// Shows a drop down menu given the text of the button as displayed
        /// </summary>
        /// <param name="o"></param>
        /// <param name="buttonText"></param>
        public virtual void ShowDropDownMenu(ref ObjectUri o, string buttonText)
        {
            throw new NotSupportedException( "ToolStripTranslator.ShowDropDownMenu is not supported" );
        }

        #endregion

        //
        // protected virtual functions
        //
        #region Event Handling
        public override void SubscribeToEvents( object o )
        {
            // Base subscription runs first so the strip's own control handling is set up before
            // its items are mirrored.
            base.SubscribeToEvents(o);

            ToolStrip toolStrip = o as ToolStrip;
            if( toolStrip != null )
            {
                if( toolStrip.Items.Count > 0 )
                {
                    // Items that already exist are registered before the handlers are attached, as
                    // ItemAdded only reports later additions.
                    UpdateItems( toolStrip );
                }
                toolStrip.ItemAdded += new ToolStripItemEventHandler(toolStrip_ItemAdded);
                toolStrip.ItemRemoved += new ToolStripItemEventHandler(toolStrip_ItemRemoved);
                // VisibleChanged is wired to toolStrip_DockChanged, so each visibility change
                // re-runs UpdateItems.
                toolStrip.VisibleChanged += new EventHandler( toolStrip_DockChanged );
            }
        }

        public override void UnSubscribeToEvents( object o )
        {
            base.UnSubscribeToEvents(o);

            ToolStrip toolStrip = o as ToolStrip;
            if( toolStrip != null )
            {
                // Removal works with a new delegate because delegates compare equal by target and
                // method, matching the one added in SubscribeToEvents.
                toolStrip.ItemAdded -= new ToolStripItemEventHandler(toolStrip_ItemAdded);
                toolStrip.ItemRemoved -= new ToolStripItemEventHandler(toolStrip_ItemRemoved);
                toolStrip.VisibleChanged -= new EventHandler( toolStrip_DockChanged );
            }
        }

        private void UpdateItems( ToolStrip toolStrip )
        {
            ToolStripItem[] menuItems = new ToolStripItem[toolStrip.Items.Count];
            // Iterating a copy keeps the loop valid even if the Items collection changes while
            // CreateChild runs.
            toolStrip.Items.CopyTo( menuItems, 0 );

            foreach (ToolStripItem item in menuItems)
            {
                CreateChild( toolStrip, item );
            }
        }

        private void toolStrip_DockChanged( object sender, EventArgs e )
        {
            ToolStrip toolStrip = (ToolStrip)sender;

            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "{0}: DockChanged. UpdateItems for {1}", "ToolStripTranslator", toolStrip.GetType() );

            // Items already known to the broker are skipped by CreateChild, apart from re-walking
            // drop-down children, so repeated calls do not register them twice.
            UpdateItems( toolStrip );
        }

        private void toolStrip_ItemAdded(object sender, ToolStripItemEventArgs e)
        {
            ToolStrip toolStrip = (ToolStrip)sender;

            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "{0}: ItemAdded to {1}, CreateChild [{2}]", "ToolStripTranslator", toolStrip.GetType(), e.Item);

            CreateChild( toolStrip, e.Item );
        }

        private void toolStrip_ItemRemoved(object sender, ToolStripItemEventArgs e)
        {
            ToolStrip toolStrip = (ToolStrip)sender;

            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "{0}: ItemRemoved from {1}, RemoveChild [{2}]", "ToolStripTranslator", toolStrip.GetType(), e.Item);

            RemoveChild( toolStrip, e.Item );
        }

        private void CreateChild( ToolStrip strip, ToolStripItem item )
        {
            // Everything below, including the broker lookups and notifications, runs under the
            // lock.
            lock( createChildLock ) 
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "{0}.{1}: {2} [{3}] on {4} [{5}]", "ToolStripTranslator", "CreateChild", item.GetType(), item, strip.GetType(), strip);

                ulong parentId, parentTransId;
                // For a drop-down strip the parent is its owning menu item; otherwise it is the
                // strip.
                GetParentMenuItemIds(strip, out parentId, out parentTransId );

                IntPtr hwnd = Broker.GetTopLevelHwndForObject(parentId);
                // Without a top-level window there is nothing to attach the item to, so it is
                // skipped with a warning and not retried until a later event.
                if( hwnd == IntPtr.Zero )
                {
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "{0}.{1}: Unable to create [{2}] parentHwnd is 0", "ToolStripTranslator", "CreateChild", item);
                    return;
                }

                IpcUri parentUri = new IpcUri( Broker.ProcessId, Broker.BrokerId, parentTransId, parentId );
                
                // Known items are not announced again; the else branch only descends into
                // drop-down children that may be new.
                if( !Broker.ContainsObject(item) )
                {
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "{0}.{1}: [{2}] has not been seen before, create it now", "ToolStripTranslator", "CreateChild", item);

                    if (item is ToolStripDropDownItem)
                    {
                        // Drop-down items go through CreateMenu so their sub-items are created
                        // under them as well.
                        CreateMenu((ToolStripDropDownItem)item, parentUri, hwnd);
                    }
                    else
                    {
                        CVirtualControlTranslator trans = GetItemTranslator(item);
                        if (trans != null)
                        {
                            ulong tId = Broker.GetTranslatorId(trans);
                            ulong objId = Broker.GetObjectId(item);
                            // The URI ties process, broker, translator and object together, so the
                            // remote side can route later calls to the right translator.
                            IpcUri uri = new IpcUri(Broker.ProcessId, Broker.BrokerId, tId, objId);

                            // Notification is sent before events are subscribed and the handle
                            // associated; the type names come from the same translator that will
                            // serve the item.
                            Broker.SendControlCreatedNotification(hwnd, uri, parentUri, trans.VirtualInterfaceTypeName(item), trans.TargetTypeName(item), TypeHelper.GetTypeName(item), TypeHelper.GetVersion(item));

                            trans.SubscribeToEvents(item);
                            Broker.AssociateControlWithHwnd(uri, hwnd);
                        }
                        else
                        {
                            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "{0}.{1}: [{2}] gets NULL translator", "ToolStripTranslator", "CreateChild", item);
                        }
                    }
                }
                else
                {
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "{0}.{1}: [{2}] has been seen before but maybe it has children", "ToolStripTranslator", "CreateChild", item);

                    // An item seen before may have gained sub-items since, so CreateMenu walks it
                    // again; CreateMenu itself skips re-announcing it.
                    if (item is ToolStripDropDownItem)
                    {
                        CreateMenu((ToolStripDropDownItem)item, parentUri, hwnd);
                    }
                }
            }
        }

        /// <summary>
        /// Produces the object Id and translator Id of the parent under which items of this strip
        /// are registered. Example: for a drop-down opened by a File menu item the parent is that
        /// File item and its translator; for a plain ToolStrip it is the strip and this translator.
        /// </summary>
        private void GetParentMenuItemIds(ToolStrip strip, out ulong parentId, out ulong parentTranslatorId)
        {
            object parent = null;
            parentId = 0;

            ToolStripDropDown dropDown = strip as ToolStripDropDown;
            if( dropDown != null )
            {
                ToolStripItem item = dropDown.OwnerItem;
                if( item != null )
                {
                    parentId = Broker.GetObjectId( item );
                    parent = item;
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, "{0}.{1}: Using ToolStripDropDown OwnerItem {2} [{3}] to get parent ID", "ToolStripTranslator", "GetParentMenuItemIds", item.GetType(), item );
                }
            }

            // An Id of 0 is treated as "no parent found", so a drop-down without an owner falls
            // back to the strip itself.
            if( parentId == 0 )
            {
                parentId = Broker.GetObjectId( strip );
                parent = strip;
            }

            parentTranslatorId = 0;
            if( parent != null )
            {
                // find the correct in the mItemTranslators list
                CVirtualControlTranslator trans = GetSpecificTranslator( parent );
                // GetSpecificTranslator returns this translator for strips and an item translator
                // for items, so the parent URI names whichever one serves the parent.
                if( trans != null )
                {
                    parentTranslatorId = Broker.GetTranslatorId( trans );
                }
            }

            if( parentTranslatorId == 0)
            {
                // When no matching translator is found the strip's translator is used, so the
                // parent URI always carries a translator Id.
                parentTranslatorId = Broker.GetTranslatorId( this );
            }
        }

        private void RemoveChild( ToolStrip strip, ToolStripItem item )
        {
            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "{0}.{1}: {2} [{3}] on {4} [{5}]", "ToolStripTranslator", "RemoveChild", item.GetType(), item, strip.GetType(), strip);

            // Items the broker never saw are ignored, so removing an item twice is harmless.
            if (Broker.ContainsObject(item))
            {
                CVirtualControlTranslator trans = GetItemTranslator(item);

                if (trans != null)
                {
                    trans.UnSubscribeToEvents(item);
                    // Events are detached before the broker forgets the item, while its translator
                    // can still be looked up.
                    Broker.RemoveObject(item);
                }
            }
        }

        /// <summary>
        /// Registers a drop-down item and then its ToolStripMenuItem sub-items depth first, each
        /// with the item above it as parent. Example: File containing Recent containing A and B
        /// gives File under parentUri, Recent under File's URI, then A and B under Recent's URI,
        /// all tied to the same top-level handle.
        /// </summary>
        private void CreateMenu( ToolStripDropDownItem item, IpcUri parentUri, IntPtr parentHwnd )
        {
            // ToInt32 on the handle throws OverflowException in a 64-bit process when the value
            // exceeds 32 bits.
            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "{0}.{1}: {2} [{3}] with parent uri={4} HWND:{5:X8}", "ToolStripTranslator", "CreateMenu", item.GetType(), item, parentUri, parentHwnd.ToInt32());

            IpcUri uri;

            if (!Broker.ContainsObject(item))
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "{0}.{1}: [{2}] has not been seen before, create it now", "ToolStripTranslator", "CreateMenu", item);

                CVirtualControlTranslator trans = GetItemTranslator(item);
                if (trans != null)
                {
                    ulong tId = Broker.GetTranslatorId(trans);
                    ulong objId = Broker.GetObjectId(item);
                    uri = new IpcUri(Broker.ProcessId, Broker.BrokerId, tId, objId);

                    Broker.SendControlCreatedNotification( parentHwnd, uri, parentUri, trans.VirtualInterfaceTypeName(item), trans.TargetTypeName(item), TypeHelper.GetTypeName(item), TypeHelper.GetVersion(item));

                    trans.SubscribeToEvents(item);
                    Broker.AssociateControlWithHwnd(uri, parentHwnd);
                }
                else
                {
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "{0}.{1}: {2} gets NULL translator", "ToolStripTranslator", "CreateMenu", item);
                    // Without a translator no URI can be built, so neither this item nor its
                    // sub-items are created.
                    return;
                }
            }
            else
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "{0}.{1}: [{2}] has been seen before but maybe it has children", "ToolStripTranslator", "CreateMenu", item);

                CVirtualControlTranslator trans = GetItemTranslator(item);
                if (trans != null)
                {
                    ulong tId = Broker.GetTranslatorId(trans);
                    ulong objId = Broker.GetObjectId(item);
                    // The URI is rebuilt for a known item only so it can serve as the parent URI
                    // of its sub-items; no notification is sent again.
                    uri = new IpcUri(Broker.ProcessId, Broker.BrokerId, tId, objId);
                }
                else
                {
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "{0}.{1}: {2} gets NULL translator", "ToolStripTranslator", "CreateMenu", item);
                    return;
                }
            }

            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "{0}.{1}: {2} has {3} DropDownItems to be created", "ToolStripTranslator", "CreateMenu", item, item.DropDownItems.Count);
            foreach (ToolStripItem subItem in item.DropDownItems )
            {
                // Only ToolStripMenuItem sub-items are descended into; other kinds inside a
                // drop-down are not created here.
                if (subItem is ToolStripMenuItem)
                {
                    // The top-level handle, not a per-menu handle, is passed down, so every level
                    // is associated with the same window.
                    CreateMenu((ToolStripMenuItem)subItem, uri, parentHwnd);
                }
            }
            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "{0}.{1}: Finished creating DropDownItems for {2}", "ToolStripTranslator", "CreateMenu", item);
        }

        /// <summary>
        /// Overrides OnHandleDestroyed
        /// </summary>
        /// <param name="sender">sender window</param>
        /// <param name="e">event args</param>
        public override void OnHandleDestroyed( object sender, EventArgs e )
        {
            // The sender is expected to be a ToolStrip; another sender leaves ms null and the loop
            // throws.
            ToolStrip ms = (sender as ToolStrip);

            // Only direct items are removed; sub-items of drop-downs are not visited here.
            foreach( ToolStripItem item in ms.Items )
            {
                RemoveChild( ms, item );
            }

            // Items are removed before the base handling so their translators can still be reached
            // while the strip's own cleanup runs.
            base.OnHandleDestroyed(sender, e);
        }

        /// <summary>
        /// Returns the first translator whose Supports accepts the item, so order matters: specific
        /// kinds such as TextBox and ComboBox come before the general DropDownItem and Item
        /// entries, which would also accept them. Returns null when none applies.
        /// </summary>
        private CVirtualControlTranslator GetItemTranslator(object item)
        {
            if (mItemTranslators[StripItemTranslator.TextBox].Supports(item))
            {
                return mItemTranslators[StripItemTranslator.TextBox];
            }
            if (mItemTranslators[StripItemTranslator.ComboBox].Supports(item))
            {
                return mItemTranslators[StripItemTranslator.ComboBox];
            }
            if (mItemTranslators[StripItemTranslator.DropDownButton].Supports(item))
            {
                return mItemTranslators[StripItemTranslator.DropDownButton];
            }
            if (mItemTranslators[StripItemTranslator.SplitButton].Supports(item))
            {
                return mItemTranslators[StripItemTranslator.SplitButton];
            }
            if (mItemTranslators[StripItemTranslator.MenuItem].Supports(item))
            {
                return mItemTranslators[StripItemTranslator.MenuItem];
            }
            if (mItemTranslators[StripItemTranslator.Label].Supports(item))
            {
                return mItemTranslators[StripItemTranslator.Label];
            }
            if (mItemTranslators[StripItemTranslator.Button].Supports(item))
            {
                return mItemTranslators[StripItemTranslator.Button];
            }
            if( mItemTranslators[StripItemTranslator.DropDownItem].Supports(item) )
            {
                return mItemTranslators[StripItemTranslator.DropDownItem];
            }
            if( mItemTranslators[StripItemTranslator.Item].Supports(item) )
            {
                return mItemTranslators[StripItemTranslator.Item];
            }

            return null;
        }

        public CVirtualControlTranslator GetSpecificTranslator( object o )
        {
            if( o is ToolStrip ) 
            {
                // Strips are served by this translator; every other object is matched against the
                // item translators.
                return this;
            }
            return GetItemTranslator(o);
        }
        #endregion

    }
}
