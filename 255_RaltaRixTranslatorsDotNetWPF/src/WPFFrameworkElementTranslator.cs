/*
 * Exposes a WPF FrameworkElement to the remote virtual layer. Each call takes an ObjectUri,
 * resolves it through GetUIElement to the live element, and throws ArgumentNullException when that
 * element cannot be resolved as a FrameworkElement. Sizes are read and written through DpiHelper,
 * with matching conversions in each direction. Context menu operations open the element's
 * ContextMenu, act on it and leave it closed. When the menu or item is missing they return false
 * with a trace rather than throwing. Subscription adds an Unloaded hook that drops unloaded
 * elements from the broker, and unsubscription removes that hook again.
 */
using System;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using RaltaRix.Adapters.DotNet.Interfaces;
using RaltaRix.Translators.DotNet.WPF.Utilities;
using RaltaRix.Virtual.Interfaces;
using Torrovio.Interop;
using Torrovio.Remoting;
using RaltaRix.Translators.DotNet.Virtual;

namespace RaltaRix.Translators.DotNet.WPF
{
    using TraceLevel = Torrovio.Interop.TraceLevel;
    /// <summary>
    /// Serves as the base for the ItemsControl, Label and ListBox translators, which narrow
    /// Supports and add their own members on top of these.
    /// </summary>
    public class WPFFrameworkElementTranslator : WPFUIElementTranslator, IWPFFrameworkElement
    {
        public WPFFrameworkElementTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService)
            : base(virtualBroker, invokeManagementService)
        {
        }

        /// <summary>
        /// Accepts any FrameworkElement, including every subclass, so more specific translators
        /// must override this to narrow the match; null is rejected.
        /// </summary>
        public override Boolean Supports(Object o)
        {
            if (o == null) return false;

            if (o is FrameworkElement) return true;

            return false;
        }

        public override String GetName(ref ObjectUri o)
        {
            FrameworkElement fe = this.GetUIElement<FrameworkElement>(o);
            if (fe == null) throw (new ArgumentNullException("o"));
            // An element whose Name is null or empty falls back to the name the base translator
            // derives, so a named element reports its Name and an unnamed one gets the base
            // result.
            String retVal = String.IsNullOrEmpty( fe.Name ) ? base.GetName(ref o) : fe.Name;
            return (retVal);
        }

        public override void ShowContextMenu(ref ObjectUri o)
        {
            FrameworkElement fe = this.GetUIElement<FrameworkElement>(o);

            if (fe == null) throw (new ArgumentNullException("o"));

            ContextMenu contextMenu = fe.ContextMenu;
            // Elements without a ContextMenu are left alone, and no opening event is raised for
            // them.
            if (contextMenu == null) return;
            // Invoking request contextMenu event handler by raising event to show popup
            ContextMenuEventArgs contextMenuEventArgs = FormatterServices.GetUninitializedObject(typeof(ContextMenuEventArgs)) as ContextMenuEventArgs;
            // GetUninitializedObject builds the args without running any constructor, so every
            // field starts at its default. Only the routed event and the source are filled in
            // before raising, so ContextMenuOpening handlers run and can prepare the menu before
            // it opens.
            if (contextMenuEventArgs != null)
            {
                contextMenuEventArgs.RoutedEvent = FrameworkElement.ContextMenuOpeningEvent;
                contextMenuEventArgs.Source = fe;
                fe.RaiseEvent(contextMenuEventArgs);
            }
            // The menu is opened even if a handler marked the opening event Handled, and it is
            // centred on the element rather than placed at a mouse position.
            contextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Center;
            contextMenu.PlacementTarget = fe;
            contextMenu.IsOpen = true;
        }

        public override Int32 GetWidth(ref ObjectUri o)
        {
            FrameworkElement fe = this.GetUIElement<FrameworkElement>(o);
            if (fe == null) throw (new ArgumentNullException("o"));
            // The value comes from DpiHelper rather than from ActualWidth directly; SetWidth runs
            // its input through the X-axis counterpart.
            return (DpiHelper.GetActualWidthInPixels(fe));
        }

        public override Int32 GetHeight(ref ObjectUri o)
        {
            FrameworkElement fe = this.GetUIElement<FrameworkElement>(o);
            if (fe == null) throw (new ArgumentNullException("o"));
            return (DpiHelper.GetActualHeightInPixels(fe));
        }

        public override void SetWidth(ref ObjectUri o, Int32 value)
        {
            FrameworkElement fe = this.GetUIElement<FrameworkElement>(o);
            if (fe == null) throw (new ArgumentNullException("o"));
            // Assigning Width sets the requested layout width; the width actually rendered still
            // comes from layout and can differ, for example when MinWidth or MaxWidth clamps it.
            fe.Width = DpiHelper.TransformPixelsToDpiX(fe, value);
        }

        public override void SetHeight(ref ObjectUri o, Int32 value)
        {
            FrameworkElement fe = this.GetUIElement<FrameworkElement>(o);
            if (fe == null) throw (new ArgumentNullException("o"));
            // Mirrors SetWidth but uses the Y-axis conversion, because horizontal and vertical DPI
            // are converted separately.
            fe.Height = DpiHelper.TransformPixelsToDpiY(fe, value);
        }

        public virtual Boolean ClickContextMenuByIndex(ref ObjectUri o, Int32 index)
        {
            FrameworkElement uiElement = this.GetUIElement<FrameworkElement>(o);
            if (uiElement == null) throw (new ArgumentNullException("o"));

            // Click the menu item at the given index
            ContextMenu contextMenu = uiElement.ContextMenu;
            // A missing menu is reported as false with an error trace, unlike a missing element,
            // which throws.
            if (contextMenu == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, "WPFFrameworkElementTranslator.ClickContextMenuByIndex: Failed to get ContextMenu for FrameworkElement ID {0}", o.Id);
                return false;
            }

            // The index is compared against Items.Count. For example, with three items index 3 is
            // rejected, and the trace reports the limit as 2.
            if (index >= contextMenu.Items.Count)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "WPFFrameworkElementTranslator.ClickContextMenuByIndex: Specified Index: {0} is above the limit: {1}", index, contextMenu.Items.Count - 1);
                return false;
            }

            // Get the item at the index and perform a click on it
            object firstItem = contextMenu.Items.GetItemAt(index);
            MenuItem firstMenuItem = firstItem as MenuItem;
            // Separators and other non-MenuItem entries cannot be clicked this way, so the call
            // fails with a trace naming the entry's type, or <null>.
            if (firstMenuItem == null) 
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "WPFFrameworkElementTranslator.ClickContextMenuByIndex: MenuItem # {0} is a {1}, so can't raise it's click event.", index, firstItem == null ? "<null>" : firstItem.GetType().ToString());
                return false;
            }
           
            // Bring the cotext menu up (in case it's not already up - this won't effect the action below)
            if (!contextMenu.IsOpen)
                contextMenu.IsOpen = true;

            // Raise click event on menu item
            firstMenuItem.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));

            // Hide the menu to return to the default state
            if (contextMenu.IsOpen)
                contextMenu.IsOpen = false;
            return true;
        }

        public virtual Boolean ClickContextMenuByText(ref ObjectUri o, String text)
        {
            FrameworkElement uiElement = this.GetUIElement<FrameworkElement>(o);
            if (uiElement == null) throw (new ArgumentNullException("o"));

            ContextMenu contextMenu = uiElement.ContextMenu;
            if (contextMenu == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, "WPFFrameworkElementTranslator.ClickContextMenuByText: Failed to get ContextMenu for FrameworkElement ID {0}", o.Id);
                return false;
            }

            // Bring the context menu up (in case it's not already up - this won't effect the action below)
            if (!contextMenu.IsOpen)
                contextMenu.IsOpen = true;

            // Items are checked in order, and the first MenuItem whose primary text equals the
            // argument, ignoring case, is clicked. Entries that are not MenuItems, such as
            // separators, are skipped. The menu is closed on both the match and the no-match path,
            // so it ends closed even if it was open before the call.
            foreach (var item in contextMenu.Items)
            {
                MenuItem menuItem = item as MenuItem;
                if (menuItem == null) continue;
                String textVal = TextHelper.GetPrimaryTextFromItem(contextMenu, menuItem);
                // A null text from TextHelper is skipped, and a null argument never equals
                // anything, so a null argument always ends on the not-found path.
                if (textVal != null && textVal.Equals(text, StringComparison.OrdinalIgnoreCase))
                {
                    // Raise click event on menu item
                    menuItem.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));

                    // Hide the menu to return to the default state
                    if (contextMenu.IsOpen)
                        contextMenu.IsOpen = false;
                    return true;
                }
            }

            // Hide the menu to return to the default state
            if (contextMenu.IsOpen)
                contextMenu.IsOpen = false;

            // Reaching this point means no item matched. The trace includes the item count, so an
            // empty menu shows up as 0.
            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "WPFFrameworkElementTranslator.ClickContextMenuByText: Failed to get MenuItem with Text {0}. ContextMenu has {1} Items.", text, contextMenu.Items.Count);
            return false;
        }

        public override void SubscribeToEvents(Object o)
        {
            // The base subscriptions always run first; only FrameworkElements get the Unloaded
            // hook.
            base.SubscribeToEvents(o);

            // Register for unloaded events so unloaded elements are removed from the broker
            if (!(o is FrameworkElement fe)) return;

            // Ignore state until xray is stopped to distinguish between app pulled from under translator and test ending
            // Also, as we aren't gonna have perfect state cleanup and this is a very minimal consequence, the standard behavior of this method should be maintained.
            ObjectUri uselessUri = default(ObjectUri);
            // GetXrayInUse takes a ref ObjectUri, so a default value is passed only to satisfy the
            // signature. While it returns true, Unloaded is not hooked, and elements unloaded
            // during that time stay in the broker.
            if (!this.GetXrayInUse(ref uselessUri))
            {
                fe.Unloaded += OnUnloaded;
            }
        }

        public override void UnSubscribeToEvents(Object o)
        {
            base.UnSubscribeToEvents(o);

            // Deregister for unloaded events
            if (!(o is FrameworkElement fe)) return;

            // The handler is removed unconditionally, even when SubscribeToEvents skipped the
            // hook; detaching a handler that was never attached has no effect.
            fe.Unloaded -= OnUnloaded;
        }

        protected void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Runs on each Unloaded of a hooked element and removes that element from the broker.
            // A later Unloaded for an element that is already removed takes the else branch and
            // only traces.
            if (this.Broker.ContainsObject(sender))
            {
                ulong objectId = this.Broker.GetObjectId(sender);
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "WPFFrameworkElementTranslator.OnUnloaded: ObjectId={0} Type={1}", objectId.ToString(), sender);
                this.Broker.RemoveObject(sender);
            }
            else
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "WPFFrameworkElementTranslator.OnUnloaded: {0} has already been cleaned up", sender);
            }
        }
    }
}
