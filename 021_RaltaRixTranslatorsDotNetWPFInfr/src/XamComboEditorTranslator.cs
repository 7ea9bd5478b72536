/*
 * Makes an editable WPF combo control visible as a virtual combo box and list, working entirely
 * through reflection on the live control. The control is recognised only by its exact full type
 * name, so no compile-time reference to the control's assembly is needed. Each operation first
 * turns the ObjectUri into the live object through the broker (VerifyXamComboEditor). It then
 * reads or writes SelectedItem, SelectedIndex or the ItemsProvider.Items list (GetXamComboItems),
 * matching items by their DisplayText or ToString. SubscribeToEvents hooks the control's
 * SelectionChanged event, and each change is raised again to the virtual layer as
 * "SelectedIndexChanged" for the control's broker id.
 */
using System;
using System.Collections;
using System.Reflection;

using Torrovio.Interop;

using RaltaRix.Adapters.DotNet.Interfaces;
using RaltaRix.Virtual.Interfaces;
using RaltaRix.Translators.DotNet.Virtual;
using RaltaRix.Translators.DotNet.WPF;

using Translators.DotNet.Common;

namespace RaltaRix.Translators.DotNet.WPF.Infragistics
{
    public class XamComboEditorTranslator : WPFItemsControlTranslator, IWPFComboBox, IVirtualListControlEx
    {
        /// <summary>
        /// Format string whose first argument is the method name and second is what could not be
        /// read.
        /// </summary>
        private const string LOG_MESSAGE = "XamComboEditorTranslator.{0}: Failed to get {1}";
        private const string XAM_COMBO_EDITOR_TYPE_NAME = "Infragistics.Windows.Editors.XamComboEditor";

        public XamComboEditorTranslator(CVirtualBroker virtualBroker, Torrovio.Remoting.IInvokeManagementService invokeManagementService)
            : base(virtualBroker, invokeManagementService) { }

        /// <summary>
        /// Compares the exact runtime type name, so a subclass of the control is not accepted. Each
        /// positive match also writes a debug trace.
        /// </summary>
        public override bool Supports(Object o)
        {
            if (o == null)
                return false;

            if (o.GetType().ToString() == XAM_COMBO_EDITOR_TYPE_NAME)
            {
                ScoutInterop.Trace(TraceSources.Debug, TraceLevel.Info, "XamComboEditorTranslator.Supports " + XAM_COMBO_EDITOR_TYPE_NAME);
                return true;
            }
            return false;
        }

        /// <summary>
        /// The virtual type to use for this control
        /// </summary>
        /// <param name="o">The control to support</param>
        /// <returns>The virtual type to use to create a virtual model of this control</returns>
        public override string VirtualInterfaceTypeName(Object o)
        {
            // Assembly-qualified name of the virtual interface, resolved by type-name lookup; an
            // unsupported object gets an empty string.
            if (Supports(o))
                return "RaltaRix.Adapters.DotNet.Interfaces.IWPFComboBox, RaltaRix.Adapters.DotNet.Interfaces";

            return string.Empty;
        }

        /// <summary>
        /// The type of object to use to hold virtual information for this control
        /// </summary>
        /// <param name="o">The control to support</param>
        /// <returns>The type to use to hold virtual control information for this control</returns>
        public override string TargetTypeName(Object o)
        {
            if(Supports(o))
                return "RaltaRix.Adapters.DotNet.WPF.ComboBox, RaltaRix.Adapters.DotNet";

            return string.Empty;
        }

        /// <summary>
        /// The text comes from the selected item's DisplayText, not from the item's ToString. An
        /// empty string is returned when nothing is selected, when either property cannot be read,
        /// or when DisplayText is null. A non-string DisplayText would fail at the cast.
        /// </summary>
        public override string GetText(ref ObjectUri o)
        {
            object xamComboEditor = VerifyXamComboEditor(o, "GetText");

            object selectedItem;
            if (!Utilities.GetProperty(xamComboEditor, null, "SelectedItem", out selectedItem, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public, null, null) || (selectedItem == null))
            {
                ScoutInterop.Trace(TraceSources.Debug, TraceLevel.Error, LOG_MESSAGE, "GetText", "'SelectedItem'");
                return string.Empty;
            }

            object displayText;
            if (!Utilities.GetProperty(selectedItem, null, "DisplayText", out displayText, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public, null, null))
            {
                ScoutInterop.Trace(TraceSources.Debug, TraceLevel.Error, LOG_MESSAGE, "GetText", "'DisplayText'");
                return string.Empty;
            }

            if (displayText == null)
                return string.Empty;

            return (string)displayText;
        }

        /// <summary>
        /// Selects the first item whose DisplayText equals the value under string.Compare, which is
        /// case-sensitive and culture-aware. Items without a readable DisplayText are skipped. If
        /// nothing matches, the selection is left as it was and only a trace is written.
        /// </summary>
        public override void SetText(ref ObjectUri o, string value)
        {
            object xamComboEditor = VerifyXamComboEditor(o, "SetText");

            IList items;
            if (!GetXamComboItems(xamComboEditor, out items))
                return;

            foreach (object item in items)
            {
                object displayText;
                if (!Utilities.GetProperty(item, null, "DisplayText", out displayText, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public, null, null) || (displayText == null))
                {
                    ScoutInterop.Trace(TraceSources.Debug, TraceLevel.Error, LOG_MESSAGE, "SetText", "'DisplayText'");
                    continue;
                }

                string sDisplayText = (string)displayText;

                if (string.Compare(sDisplayText, value) == 0) // found
                {
                    if (!Utilities.SetProperty(xamComboEditor, item, null, "SelectedItem"))
                        ScoutInterop.Trace(TraceSources.Debug, TraceLevel.Error, "XamComboEditorTranslator.SetText: Failed to set 'SelectedItem'");
                    // Returns after the first match, so a later item with the same text is never
                    // selected.
                    return;
                }
            }

            ScoutInterop.Trace(TraceSources.Debug, TraceLevel.Error, LOG_MESSAGE, "SetText", "'DisplayText' property with value " + value);
        }

        /// <summary>
        /// Returns -1 when the items list cannot be reached, which keeps a failure apart from an
        /// empty list (0).
        /// </summary>
        public int GetCount(ref ObjectUri o)
        {
            object xamComboEditor = VerifyXamComboEditor(o, "GetCount");
            IList items;
            if (GetXamComboItems(xamComboEditor, out items))
                return items.Count;

            return -1; // failed
        }

        public int GetCountEx(ref ObjectUri o)
        {
            return GetCount(ref o);
        }

        /// <summary>
        /// Returns one string per item, in list order. Items whose DisplayText cannot be read are
        /// left out, so the array can be shorter than GetCount and its indices can then differ from
        /// item indices. A null DisplayText becomes an empty string, so that item keeps its place.
        /// </summary>
        public string[] GetItems(ref ObjectUri o)
        {
            object xamComboEditor = VerifyXamComboEditor(o, "GetItems");
            IList items;
            if (!GetXamComboItems(xamComboEditor, out items))
                return new string[0];

            ArrayList arrayList = new ArrayList();
            foreach (object item in items)
            {
                object displayText;
                if (!Utilities.GetProperty(item, null, "DisplayText", out displayText, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public, null, null))
                {
                    ScoutInterop.Trace(TraceSources.Debug, TraceLevel.Error, LOG_MESSAGE, "GetItems", "'DisplayText'");
                    continue;
                }

                if (displayText == null)
                    arrayList.Add(string.Empty);
                else
                    arrayList.Add((string)displayText);
            }

            string[] itemArray = new string[arrayList.Count];
            arrayList.CopyTo(itemArray);
            return itemArray;
        }


        /// <summary>
        /// The result always has exactly count slots. Array.Copy checks the range before copying
        /// anything. If startIndex + count runs past the items, the exception is only traced and
        /// every slot stays null. Example: with 3 items, startIndex 2 and count 2 gives 2 + 2 &gt;
        /// 3, so the result is { null, null }.
        /// </summary>
        public string[] GetItemsEx(ref ObjectUri o, Int32 startIndex, Int32 count)
        {
            string[] items = new string[count];

            try { Array.Copy(GetItems(ref o), startIndex, items, 0, count); }
            catch (Exception e) { ScoutInterop.TraceException(TraceSources.Debug, e); }

            return items;
        }

        /// <summary>
        /// The property value is unboxed straight to int. The result is -1 when the property cannot
        /// be read or is null.
        /// </summary>
        public int GetSelectedIndex(ref ObjectUri o)
        {
            object xamComboEditor = VerifyXamComboEditor(o, "GetSelectedIndex");
            object selectedIndex;
            if (!Utilities.GetProperty(xamComboEditor, null, "SelectedIndex", out selectedIndex, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public, null, null) || (selectedIndex == null))
            {
                ScoutInterop.Trace(TraceSources.Debug, TraceLevel.Error, LOG_MESSAGE, "GetSelectedIndex", "'SelectedIndex'");
                return -1;
            }

            return (int)selectedIndex;
        }

        public void SetSelectedIndex(ref ObjectUri o, int index)
        {
            object xamComboEditor = VerifyXamComboEditor(o, "SetSelectedIndex");
            // The index is passed as given, with no range check here; the control's own setter
            // decides what an out-of-range index does.
            if (!Utilities.SetProperty(xamComboEditor, index, null, "SelectedIndex"))
                ScoutInterop.Trace(TraceSources.Debug, TraceLevel.Error, "XamComboEditorTranslator.SetSelectedIndex: Failed to set 'SelectedIndex'");
        }

        /// <summary>
        /// The accessors keep no subscribers. Notifications instead reach the virtual layer through
        /// ThrowEvent in OnSelectionChanged, using this event's name.
        /// </summary>
        virtual public event VirtualEventDelegate SelectedIndexChanged
        {
            add { }
            remove { }
        }

        /// <summary>
        /// Unlike GetText, this returns the selected item's ToString, not its DisplayText. It gives
        /// an empty string when nothing is selected.
        /// </summary>
        public string GetSelectedItemEx(ref ObjectUri o)
        {
            object xamComboEditor = VerifyXamComboEditor(o, "GetSelectedItemsEx");
            if (xamComboEditor == null)
                throw new ArgumentNullException("o");

            object selectedItem;
            if (!Utilities.GetProperty(xamComboEditor, null, "SelectedItem", out selectedItem, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public, null, null) || (selectedItem == null))
            {
                ScoutInterop.Trace(TraceSources.Debug, TraceLevel.Error, LOG_MESSAGE, "GetSelectedItemsEx", "'SelectedItem'");
                return string.Empty;
            }

            return selectedItem.ToString();
        }

        /// <summary>
        /// Compares each item's ToString with the value using ordinal equality. Matching does not
        /// stop at the first hit, so when several items match, SelectedItem is set once for each
        /// and the last one in list order stays selected. If the items list cannot be reached,
        /// nothing changes.
        /// </summary>
        public void SetSelectedItemEx(ref ObjectUri o, string value)
        {
            object xamComboEditor = VerifyXamComboEditor(o, "SetSelectedItemEx");
            if (xamComboEditor == null)
                throw new ArgumentNullException("o");

            IList items;
            if (GetXamComboItems(xamComboEditor, out items))
            {
                foreach (object item in items)
                {
                    if (item.ToString().Equals(value))
                        Utilities.SetProperty(xamComboEditor, item, null, "SelectedItem");
                }
            }
        }

        /// <summary>
        /// The base subscriptions are made first; the selection hook is added only for the exact
        /// control type.
        /// </summary>
        override public void SubscribeToEvents(object o)
        {
            // Subscribe to base events
            base.SubscribeToEvents(o);

            // Subscribe to an event handler in this class
            if (o != null)
            {
                if (o.GetType().ToString().Equals(XAM_COMBO_EDITOR_TYPE_NAME))
                {
                    EventInfo selectionChangedEvent = o.GetType().GetEvent("SelectionChanged");
                    if (selectionChangedEvent == null)
                    {
                        ScoutInterop.Trace(TraceSources.Debug, TraceLevel.Error, LOG_MESSAGE, "SubscribeToEvents", "'SelectionChanged', event will not fire");
                        return;
                    }

                    // OnSelectionChanged takes (object, EventArgs), so the event's own handler
                    // type is built from it with Delegate.CreateDelegate. This works as long as
                    // the event's argument type derives from EventArgs.
                    Action<object, EventArgs> handler = OnSelectionChanged;
                    Delegate convertedHandler = Delegate.CreateDelegate(selectionChangedEvent.EventHandlerType, handler.Target, handler.Method);
                    if (convertedHandler == null)
                    {
                        ScoutInterop.Trace(TraceSources.Debug, TraceLevel.Error, LOG_MESSAGE, "SubscribeToEvents", "converted event handler, event will not fire");
                        return;
                    }

                    selectionChangedEvent.AddEventHandler(o, convertedHandler);
                }
            }
        }

        /// <summary>
        /// A new delegate is built here rather than the stored one reused. This works because
        /// delegates with the same target and method compare equal, so RemoveEventHandler finds the
        /// one added in SubscribeToEvents.
        /// </summary>
        override public void UnSubscribeToEvents(object o)
        {
            // UnSubscribe from base events
            base.UnSubscribeToEvents(o);

            // UnSubscribe from an event handler in this class
            if (o != null)
            {
                if (o.GetType().ToString().Equals(XAM_COMBO_EDITOR_TYPE_NAME))
                {
                    EventInfo selectionChangedEvent = o.GetType().GetEvent("SelectionChanged");
                    if (selectionChangedEvent != null)
                    {
                        Action<object, EventArgs> handler = OnSelectionChanged;
                        Delegate convertedHandler = Delegate.CreateDelegate(selectionChangedEvent.EventHandlerType, handler.Target, handler.Method);
                        if (convertedHandler != null)
                            selectionChangedEvent.RemoveEventHandler(o, convertedHandler);
                    }
                }
            }
        }

        /// <summary>
        /// Any exception is traced and swallowed, so a failure in the virtual layer never reaches
        /// the control's own event dispatch.
        /// </summary>
        private void OnSelectionChanged(object sender, System.EventArgs e)
        {
            try
            {
                if (sender != null)
                {
                    if (sender.GetType().ToString().Equals(XAM_COMBO_EDITOR_TYPE_NAME))
                        ThrowEvent(Broker.GetObjectId(sender), "SelectedIndexChanged");
                }
            }
            catch (Exception ex)
            {
                ScoutInterop.TraceException(TraceSources.Debug, ex);
            }
        }

        /// <summary>
        /// Resolves the id through the broker and throws ArgumentNullException("o") when the id is
        /// unknown, so callers can use the result without a null check. The object's type is not
        /// checked here.
        /// </summary>
        private object VerifyXamComboEditor(ObjectUri o, string methodName)
        {
            object xamComboEditor = Broker.GetObjectFromId(o.Id);
            if (xamComboEditor == null)
            {
                ScoutInterop.Trace(TraceSources.Debug, TraceLevel.Normal, LOG_MESSAGE, methodName, "XamComboEditor");
                throw new ArgumentNullException("o");
            }

            return xamComboEditor;
        }

        /// <summary>
        /// Reads ItemsProvider, then its Items, and requires the result to be an IList. Any missing
        /// or null step, or a non-IList value, gives false with a trace, and items is then null. On
        /// true, items is the control's live list, not a copy.
        /// </summary>
        private bool GetXamComboItems(object comboEditor, out IList items)
        {
            object itemsProvider;
            if (!Utilities.GetProperty(comboEditor, null, "ItemsProvider", out itemsProvider, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public, null, null) || (itemsProvider == null))
            {
                ScoutInterop.Trace(TraceSources.Debug, TraceLevel.Error, LOG_MESSAGE, "GetXamComboItems", "'ItemsProvider'");
                items = null;
                return false;
            }

            object iItems;
            if (!Utilities.GetProperty(itemsProvider, null, "Items", out iItems, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public, null, null) || (iItems == null))
            {
                ScoutInterop.Trace(TraceSources.Debug, TraceLevel.Error, LOG_MESSAGE, "GetXamComboItems", "'Items'");
                items = null;
                return false;
            }

            items = iItems as IList;
            if (items == null)
            {
                ScoutInterop.Trace(TraceSources.Debug, TraceLevel.Error, LOG_MESSAGE, "GetXamComboItems", "Items as IList");
                return false;
            }

            return true;
        }
    }
}
