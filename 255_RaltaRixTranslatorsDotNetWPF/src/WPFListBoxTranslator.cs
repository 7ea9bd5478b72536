/*
 * Drives a WPF ListBox for the virtual list box interfaces: counting, reading item texts, reading
 * and changing the selection, and simulating clicks on items. Index-based actions call
 * EnsureVisible first so the item's ListBoxItem container gets generated, then act on that
 * container. If the container is still missing, they do nothing. Item text comes from GetItemText,
 * which can scroll the list itself when an item's text is only available from its rendered
 * container. Selection changes are reported by hooking SelectionChanged and raising the virtual
 * SelectedIndexChanged through ThrowEvent.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MouseButton = System.Windows.Input.MouseButton;
using RaltaRix.Adapters.DotNet.Interfaces;
using RaltaRix.Translators.DotNet.WPF.Utilities;
using RaltaRix.Virtual.Interfaces;
using Torrovio.Interop;
using Torrovio.Remoting;
using RaltaRix.Translators.DotNet.Virtual;

namespace RaltaRix.Translators.DotNet.WPF
{
    public class WPFListBoxTranslator : WPFItemsControlTranslator, IWPFListBox, IVirtualListBox
    {
        public WPFListBoxTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService)
            : base(virtualBroker, invokeManagementService)
        {
        }

        public override Boolean Supports(Object o)
        {
            if (o == null) return false;

            if (o is ListBox) return true;

            return false;
        }

        public override String VirtualInterfaceTypeName(Object o)
        {
            if (this.Supports(o)) return (@"RaltaRix.Adapters.DotNet.Interfaces.IWPFListBox, RaltaRix.Adapters.DotNet.Interfaces");
            return String.Empty;
        }

        public override String TargetTypeName(Object o)
        {
            if (this.Supports(o)) return (@"RaltaRix.Adapters.DotNet.WPF.ListBox, RaltaRix.Adapters.DotNet");
            return String.Empty;
        }

        /// <summary>
        /// An existing container is brought into view directly. Otherwise ScrollIntoView on the
        /// data item asks the list to scroll to it, which is how a virtualized item gets a
        /// container. On that path the index must be valid for Items, because the indexer is used.
        /// </summary>
        public virtual void EnsureVisible(ref ObjectUri o, Int32 index)
        {
            ListBox listBox = this.GetUIElement<ListBox>(o);
            if (listBox == null) throw (new ArgumentNullException("o"));

            ListBoxItem lbi = listBox.ItemContainerGenerator.ContainerFromIndex(index) as ListBoxItem;
            if (lbi != null)
                lbi.BringIntoView();
            else
                listBox.ScrollIntoView(listBox.Items[index]);
        }

        public virtual Int32 GetCount(ref ObjectUri o)
        {
            ListBox listBox = this.GetUIElement<ListBox>(o);
            if (listBox == null) throw (new ArgumentNullException("o"));
            return (listBox.Items.Count);
        }

        public virtual Boolean GetMultiSelect(ref ObjectUri o)
        {
            ListBox listBox = this.GetUIElement<ListBox>(o);
            if (listBox == null) throw (new ArgumentNullException("o"));
            // Both Multiple and Extended selection modes count as multi-select.
            return (listBox.SelectionMode != SelectionMode.Single);
        }

        public virtual Int32[] GetSelectedIndices(ref ObjectUri o)
        {
            ListBox listBox = this.GetUIElement<ListBox>(o);
            if (listBox == null) throw (new ArgumentNullException("o"));

            Int32 selectionCount = listBox.SelectedItems.Count;
            Int32[] selectedIndices = new Int32[selectionCount];

            // Indices follow the order of SelectedItems, not list order. IndexOf returns the first
            // match, so equal items share an index: with items a, b, a and only the last one
            // selected, the result is {0}.
            for (Int32 i = 0; i < selectionCount; i++)
            {
                var item = listBox.SelectedItems[i];
                selectedIndices[i] = listBox.Items.IndexOf(item);
            }
            return (selectedIndices);
        }

        public virtual void PerformClick(ref ObjectUri o, Int32 index)
        {
            ListBox listBox = this.GetUIElement<ListBox>(o);
            if (listBox == null) throw (new ArgumentNullException("o"));

            EnsureVisible(ref o, index);

            ListBoxItem lbi = listBox.ItemContainerGenerator.ContainerFromIndex(index) as ListBoxItem;
            if (lbi != null)
            {
                // The args carry a fixed timestamp of 100 and are raised as MouseDown on the item
                // container only. If no container exists after EnsureVisible, nothing is raised.
                MouseButtonEventArgs mouseClickEventArgs = new MouseButtonEventArgs(Mouse.PrimaryDevice, 100, MouseButton.Left);
                mouseClickEventArgs.RoutedEvent = UIElement.MouseDownEvent;
                lbi.RaiseEvent(mouseClickEventArgs);
            }
        }

        public virtual void PerformDoubleClick(ref ObjectUri o, Int32 index)
        {
            ListBox listBox = this.GetUIElement<ListBox>(o);
            if (listBox == null) throw (new ArgumentNullException("o"));

            EnsureVisible(ref o, index);

            ListBoxItem lbi = listBox.ItemContainerGenerator.ContainerFromIndex(index) as ListBoxItem;
            if (lbi != null)
            {
                // The item is selected first, then MouseDoubleClick is raised on the container.
                // That event uses direct routing in WPF, so only handlers attached to the
                // ListBoxItem itself receive it.
                lbi.IsSelected = true;

                MouseButtonEventArgs mouseClickEventArgs = new MouseButtonEventArgs(Mouse.PrimaryDevice, 100, MouseButton.Left);
                mouseClickEventArgs.RoutedEvent = Control.MouseDoubleClickEvent;
                lbi.RaiseEvent(mouseClickEventArgs);
            }
        }

        public virtual void SetSelected(ref ObjectUri o, Int32 index, Boolean value)
        {
            ListBox listBox = this.GetUIElement<ListBox>(o);
            if (listBox == null) throw (new ArgumentNullException("o"));

            EnsureVisible(ref o, index);

            ListBoxItem lbi = listBox.ItemContainerGenerator.ContainerFromIndex(index) as ListBoxItem;
            if (lbi != null)
            {
                // Setting IsSelected on a container follows the list's SelectionMode, so in single
                // mode selecting one item deselects the previous one. A missing container makes
                // the call a silent no-op.
                lbi.IsSelected = value;
            }
        }

        /// <summary>
        /// The accessors store nothing, so subscribers are not tracked here; the notification goes
        /// out through ThrowEvent in OnSelectionChanged instead.
        /// </summary>
        public virtual event VirtualEventDelegate SelectedIndexChanged
        {
            // This Virtual event is handled in the SelectionChanged event below
            add { }
            remove { }
        }

        public virtual String[] GetItems(ref ObjectUri o)
        {
            ListBox listBox = this.GetUIElement<ListBox>(o);
            if (listBox == null) throw (new ArgumentNullException("o"));

            String[] items = new String[listBox.Items.Count];
            for (Int32 i = 0; i < listBox.Items.Count; i++)
            {
                String value = String.Empty;
                object item = listBox.Items[i];
                if (item != null)
                {
                    // Null items become empty strings. Other items go through GetItemText, which
                    // may return null or an empty string and may scroll the list while resolving
                    // text.
                    value = this.GetItemText(listBox, item, o);
                }
                items[i] = value;
            }
            return (items);
        }

        public virtual Int32 GetSelectedIndex(ref ObjectUri o)
        {
            ListBox listBox = this.GetUIElement<ListBox>(o);
            if (listBox == null) throw (new ArgumentNullException("o"));
            return (listBox.SelectedIndex);
        }

        public virtual void SetSelectedIndex(ref ObjectUri o, Int32 index)
        {
            ListBox listBox = this.GetUIElement<ListBox>(o);
            if (listBox == null) throw (new ArgumentNullException("o"));
            // Assigning -1 clears the selection.
            listBox.SelectedIndex = index;
        }

        public Int32 GetCountEx(ref ObjectUri o)
        {
            return this.GetCount(ref o);
        }

        public String[] GetItemsEx(ref ObjectUri o, Int32 startIndex, Int32 count)
        {
            var items = this.GetItems(ref o);
            var segment = new String[count];
            // Copies a window out of the full item list: with ten items, startIndex 2 and count 3
            // gives items 2, 3 and 4. Array.Copy throws if the window runs past the end of the
            // list.
            Array.Copy(items, startIndex, segment, 0, count);
            return (segment);
        }

        public String GetSelectedItemEx(ref ObjectUri o)
        {
            ListBox listBox = this.GetUIElement<ListBox>(o);
            if (listBox == null) throw (new ArgumentNullException("o"));

            Object currentItem = listBox.SelectedItem;
            // No selection returns null. A selected item with no resolvable text can also give
            // null or an empty string.
            if (currentItem == null)
                return (null);
            else 
                return (this.GetItemText(listBox, currentItem, o));
        }

        public void SetSelectedItemEx(ref ObjectUri o, String value)
        {
            ListBox listBox = this.GetUIElement<ListBox>(o);
            if (listBox == null) throw (new ArgumentNullException("o"));

            ItemCollection items = listBox.Items;
            foreach (object item in items)
            {
                if (item != null)
                {
                    String linkText = GetItemText(listBox, item, o);
                    // Matching is ordinal and case-sensitive, and the first item with equal text
                    // wins, so duplicate texts always select the earliest one.
                    if (value.Equals(linkText, StringComparison.Ordinal))
                    {
                        // Select by index rather than by item
                        Int32 index = listBox.Items.IndexOf(item);
                        listBox.SelectedIndex = index;
                        EnsureVisible(ref o, index);
                        return;
                    }
                }
            }

            // When nothing matches, the error is traced and then thrown as an ArgumentException,
            // unlike the context-menu lookups, which return false.
            ArgumentException ex = new ArgumentException( String.Format("DotNet.WPF.WPFListBoxTranslator.SetSelectedItemEx: Could not find item with the text {0}.", value) );
            ScoutInterop.TraceException(TraceSource.Framework, ex);
            throw (ex);
        }

        public override void SubscribeToEvents(Object o)
        {
            base.SubscribeToEvents(o);

            // Register for selection changed events so we can convert them to a VirtualEvent
            ListBox listBox = o as ListBox;
            // By the time a non-ListBox argument is rejected here, the base subscriptions have
            // already run.
            if (listBox == null) throw (new ArgumentNullException("o"));
            listBox.SelectionChanged += OnSelectionChanged;
        }

        public override void UnSubscribeToEvents(Object o)
        {
            base.UnSubscribeToEvents(o);

            // Deregister for selection changed events
            ListBox listBox = o as ListBox;
            if (listBox == null) throw (new ArgumentNullException("o"));
            listBox.SelectionChanged -= OnSelectionChanged;
        }

        public virtual void OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // SelectionChanged bubbles, so selectors nested inside items also reach this handler.
            // Only changes whose original source is a ListBox raise SelectedIndexChanged, and the
            // id is taken from sender, the list that was hooked.
            if (this.Supports(e.OriginalSource))
            {
                this.ThrowEvent(this.Broker.GetIdFromObject(sender), "SelectedIndexChanged");
            }
        }

        private String GetItemText(ListBox lstBox, object item, ObjectUri o)
        {
            // String items are their own text. Other items try the primary text first. If that is
            // null or empty, the list is scrolled to the item so its container exists, and the
            // first TextBlock in the container is read. If no container is found, the null or
            // empty primary text is returned. The ObjectUri here is a local copy, passed by ref to
            // EnsureVisible.
            if (item is String simpleText) return (simpleText);

            String linkText = TextHelper.GetPrimaryTextFromItem(lstBox, item);
            if (String.IsNullOrEmpty(linkText))
            {
                EnsureVisible(ref o, lstBox.Items.IndexOf(item));
                if (lstBox.ItemContainerGenerator.ContainerFromItem(item) is ListBoxItem lbi)
                {
                    linkText = TextHelper.GetTextFromFirstTextBlock(lbi);
                }
            }

            return (linkText);
        }
    }
}
