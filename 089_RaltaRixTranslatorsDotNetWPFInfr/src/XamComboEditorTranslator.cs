/*
 * Adapts an Infragistics XamComboEditor to the combo-box virtual interface. Each operation
 * resolves the ObjectUri to the live editor through VerifyXamComboEditor, which throws for an
 * unknown id, then reads or writes properties by reflection. Item lists come from
 * GetXamComboItems, which walks ItemsProvider.Items. Text lookups match on each item's
 * DisplayText, while the selected-item Ex methods use ToString. Failed reads are traced as
 * warnings and answered with an empty string, an empty array or -1, and subscribing wires the
 * editor's SelectionChanged to OnSelectionChanged, which reports it as SelectedIndexChanged.
 */
using System;
using Torrovio.Remoting;
using RaltaRix.Adapters.DotNet.Interfaces;
using RaltaRix.Virtual.Interfaces;
using System.Reflection;
using System.Collections;
using RaltaRix.Translators.DotNet.Virtual;
using global::Translators.DotNet.Common;
using Torrovio.Interop;

namespace RaltaRix.Translators.DotNet.WPF.Infragistics
{
    using TraceLevel = Torrovio.Interop.TraceLevel;
    using Utilities = global::Translators.DotNet.Common.Utilities;
    public class XamComboEditorTranslator : WPFItemsControlTranslator, IWPFComboBox
    {
        #region Member
        /// <summary>
        /// Two slots: the method name and what could not be read, for example GetText and
        /// 'SelectedItem'.
        /// </summary>
        private const string LOG_MESSAGE = "XamComboEditorTranslator.{0}: Failed to get {1}";
        /// <summary>
        /// Matched exactly against Type.ToString(), so derived editor types are not supported.
        /// </summary>
        private const string XAM_COMBO_EDITOR_TYPE_NAME = "Infragistics.Windows.Editors.XamComboEditor";

        #endregion

        public XamComboEditorTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService)
            : base(virtualBroker, invokeManagementService)
        {
        }

        /// <summary>
        /// This method returns true if the object can be translated with this translator
        /// </summary>
        /// <param name="o">.NET target object</param>
        /// <returns></returns>
        public override bool Supports(object o)
        {
            if (o == null)
            {
                return false;
            }
            if (o.GetType().ToString() == XAM_COMBO_EDITOR_TYPE_NAME)
            {
                // Logged at Info for every accepted object. The type-name methods below re-run
                // Supports, so their calls are logged too.
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, "XamComboEditorTranslator.Supports {0}", XAM_COMBO_EDITOR_TYPE_NAME);
                return true;
            }
            return false;
        }

        /// <summary>
        /// This method returns the Virtual type name
        /// </summary>
        /// <returns>instance of translator class</returns> 
        public override string VirtualInterfaceTypeName(Object o)
        {
            // Unsupported objects, null included, yield an empty name instead of an exception.
            if (!Supports(o)) return string.Empty;
            return "RaltaRix.Adapters.DotNet.Interfaces.IWPFComboBox, RaltaRix.Adapters.DotNet.Interfaces";
        }

        /// <summary>
        /// This method returns the target type name
        /// </summary>
        /// <returns>instance of translator class</returns> 
        public override string TargetTypeName(Object o)
        {
            if (!Supports(o)) return string.Empty;
            return "RaltaRix.Adapters.DotNet.WPF.ComboBox, RaltaRix.Adapters.DotNet";
        }

        /// <summary>
        /// This method returns the text of the target object
        /// </summary>
        /// <param name="o">Object to retrieve text from</param>
        /// <returns>value of the property hado.text</returns>
        public override string GetText(ref ObjectUri o)
        {
            object comboEditor = VerifyXamComboEditor(o, "GetText");

            object retVal;
            // A failed read and an empty selection are treated alike: both are traced and return
            // empty text.
            if (!Utilities.GetProperty(comboEditor, null, "SelectedItem", out retVal) || (retVal == null))
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "GetText", "'SelectedItem'");
                return string.Empty;
            }

            object val;
            // DisplayText is read from the selected item object, not from the editor, so it is the
            // same text that SetText compares against.
            if (!Utilities.GetProperty(retVal, null, "DisplayText", out val))
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "GetText", "'DisplayText'");
                return string.Empty;
            }
            if (val == null)
            {
                return string.Empty;
            }
            // A direct cast, so a DisplayText that is not a string throws InvalidCastException to
            // the caller.
            return (string)val;
        }

        /// <summary>
        ///  method to set the text of the "SelectedValue" property
        /// </summary>
        /// <param name="o">Object to set text to</param>
        /// <param name="value">string: the value to apply to hado.text</param>
        /// <returns>void</returns>
        public override void SetText(ref ObjectUri o, string value)
        {
            object comboEditor = VerifyXamComboEditor(o, "SetText");
            IList lko = null;
            // Without a readable item list there is nothing to match, so the method returns
            // silently. GetXamComboItems has already traced the reason.
            if (!GetXamComboItems(comboEditor, out lko))
            {
                return;
            }
            foreach (object o1 in lko)
            {
                object val;
                if (!Utilities.GetProperty(o1, null, "DisplayText", out val) || (val == null))
                {
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "SetText", "'DisplayText'");
                    continue;
                }
                // String.Compare here is case-sensitive and culture-aware. For example, value
                // "apple" does not select an item displayed as "Apple".
                if (String.Compare((string)val, value) == 0)
                {
                    if (!Utilities.SetProperty(comboEditor, o1, null, "SelectedItem")) 
                    {
                        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "XamComboEditorTranslator.SetText: Failed to set 'SelectedItem'");
                    }
                    // Returns at the first match even when setting failed, so a later item with
                    // the same DisplayText is never tried.
                    return;
                }
            }
            // Reached only when no item's DisplayText equals value, and the selection stays as it
            // was.
            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "SetText", "'DisplayText' property with value " + value);
        }

        /// <summary>
        /// returns the count of the number of elements in the combobox
        /// </summary>
        /// <param name="o">Object</param>
        /// <returns>int: the count of the elements in the combo box</returns>
        public int GetCount(ref ObjectUri o)
        {
            object comboEditor = VerifyXamComboEditor(o, "GetCount");
            IList lko = null;
            // -1 marks an item list that could not be read, while an empty list gives 0.
            if (GetXamComboItems(comboEditor, out lko)) 
            {
                return lko.Count;
            }
            return -1;
        }

        /// <summary>
        /// returns the count of the number of elements in the combobox
        /// </summary>
        /// <param name="o">Object</param>
        /// <returns>int: the count of the elements in the combo box</returns>
        public int GetCountEx(ref ObjectUri o)
        {
            // A separate entry point that returns exactly what GetCount returns.
            return GetCount(ref o);
        }

        /// <summary>
        /// This method returns the elements of the combobox
        /// </summary>
        /// <param name="o">Object: Combobox</param>
        /// <returns>string[]:elements in the combobox</returns>
        public string[] GetItems(ref ObjectUri o)
        {
            object comboEditor = VerifyXamComboEditor(o, "GetItems");
            IList lko = null;
            if (!GetXamComboItems(comboEditor, out lko)) {
                return new string[0];
            }
            ArrayList arItems = new ArrayList();
            foreach (object li1 in lko)
            {
                object val;
                // Items whose DisplayText cannot be read are dropped. The array can then be
                // shorter than GetCount, and its indexes need not line up with SelectedIndex. A
                // null DisplayText keeps its slot as an empty string.
                if (!Utilities.GetProperty(li1, null, "DisplayText", out val))
                {
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "GetItems", "'DisplayText'");
                    continue;
                }
                if (val == null) 
                {
                    arItems.Add(string.Empty);
                    continue;
                }
                arItems.Add((string)val);
            }
            string[] items = new string[arItems.Count];
            arItems.CopyTo(items);
            return items;
        }


        /// <summary>
        ///  This method returns the elements of the combobox
        /// </summary>
        /// <param name="o">Object:combobox</param>
        /// <param name="startIndex">int:start index of array</param>
        /// <param name="count">int:number of elements</param>
        /// <returns>string[]:array of elements in the combobox</returns>
        public string[] GetItemsEx(ref ObjectUri o, int startIndex, int count)
        {
            // Returns a window of GetItems: items {A,B,C,D,E} with startIndex 1 and count 3 give
            // {B,C,D}. If the window runs past the end, Array.Copy throws before copying, the
            // exception is traced, and an array of count nulls is returned.
            string[] items = new string[count];
            try
            {
                Array.Copy(GetItems(ref o), startIndex, items, 0, count);
            }
            catch (Exception ex)
            {
                ScoutInterop.TraceException(TraceSource.Framework, ex);
            }
            return items;
        }

        /// <summary>
        /// This method retrieves the index of the selected item
        /// </summary>
        /// <param name="o"> Object :combobox</param>
        /// <returns>int: the index of the selected item</returns>
        public int GetSelectedIndex(ref ObjectUri o)
        {
            object comboEditor = VerifyXamComboEditor(o, "GetSelectedIndex");
            object retVal;
            // A SelectedIndex that is unreadable or null makes the method return -1.
            if (!Utilities.GetProperty(comboEditor, null, "SelectedIndex", out retVal) || (retVal == null))
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "GetSelectedIndex", "'SelectedIndex'");
                return -1;
            }
            // An unboxing cast, which relies on SelectedIndex holding an int.
            return (int)retVal;
        }

        /// <summary>
        /// This method sets the index of the seleced item.
        /// </summary>
        /// <param name="o">Object :combobox</param>
        /// <param name="index"> new index of the selected item</param>
        public void SetSelectedIndex(ref ObjectUri o, int index)
        {
            object comboEditor = VerifyXamComboEditor(o, "SetSelectedIndex");
            // The index is passed on unchecked, so range handling is left to the property setter,
            // and a failed set is only traced.
            if (!Utilities.SetProperty(comboEditor, index, null, "SelectedIndex"))
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "XamComboEditorTranslator.SetSelectedIndex: Failed to set 'SelectedIndex'");
            }
        }

        /// <summary>
        /// Event raised when selected index changed
        /// </summary>
        public virtual event VirtualEventDelegate SelectedIndexChanged
        {
            // Both accessors are empty, so handlers attached here are discarded. The change is
            // reported instead by passing this event's name to ThrowEvent in OnSelectionChanged.
            add
            {
            }
            remove
            {
            }
        }
        
        /// <summary>
	    /// This method returns the current selected item of the control.
	    /// </summary>
	    /// <param name="o">Object : combobox</param>
	    /// <returns>The selected item as string</returns>
	    public string GetSelectedItemEx(ref ObjectUri o)
	    {
            object comboEditor = VerifyXamComboEditor(o, "GetSelectedItemsEx");
            if (comboEditor == null)
            {
                throw (new ArgumentNullException("o"));
            }

            object retVal;
            // Returns the selected item's ToString() text, which can differ from the DisplayText
            // that GetText returns.
            if (!Utilities.GetProperty(comboEditor, null, "SelectedItem", out retVal) || (retVal == null))
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "GetSelectedItemsEx", "'SelectedItem'");
                return string.Empty;
            }
            return retVal.ToString();
	    }

	    /// <summary>
	    /// This method sets the selected item of the control to the item matching the given value.
	    /// </summary>
	    /// <param name="o">Target object</param>
        /// <param name="value">Text of the item to select</param>
        public void SetSelectedItemEx(ref ObjectUri o, string value)
        {
            object comboEditor = VerifyXamComboEditor(o, "SetSelectedItemEx"); 
            if (comboEditor == null)
            {
                throw (new ArgumentNullException("o"));
            }

            IList lko = null;
            if (GetXamComboItems(comboEditor, out lko))
            {
                // Every item whose ToString() equals value is assigned in turn, so with duplicates
                // the last match ends up selected. No match leaves the selection unchanged, and a
                // failed set is not traced.
                foreach (object ol1 in lko)
                {
                    if (ol1.ToString().Equals(value))
                    {
                        Utilities.SetProperty(comboEditor, ol1, null, "SelectedItem");
                    }
                }
            }
        }

        /// <summary>
        /// This method subscribes to any events that this translator supports.
        /// </summary>
        /// <param name="o">Object to scrape events from</param>
        public override void SubscribeToEvents(Object o)
        {
            base.SubscribeToEvents(o);
            // The event is wired only when o is exactly a XamComboEditor; other objects get the
            // base subscriptions alone.
            if (o != null && o.GetType().ToString().Equals(XAM_COMBO_EDITOR_TYPE_NAME))
            {
                EventInfo pi = o.GetType().GetEvent("SelectionChanged");
                if (pi != null)
                {
                    Action<object, EventArgs> handler = OnSelectionChanged;

                    // Rebinds the object/EventArgs handler to the event's own delegate type so
                    // reflection can attach it.
                    Delegate del = Delegate.CreateDelegate
                    (
                        pi.EventHandlerType,
                        handler.Target,
                        handler.Method
                    );

                    if (del == null)
                    {
                        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "SubscribeToEvents", "converted event handler, event will not fire");
                        return;
                    }
                    pi.AddEventHandler(o, del);
                    return;
                }
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "SubscribeToEvents", "'SelectionChanged', event will not fire");
            }
        }

        /// <summary>
        /// This method unsubscribes to any events that this translator supports.
        /// </summary>
        /// <param name="o">Object that events are being scraped from</param>
        public override void UnSubscribeToEvents(Object o)
        {
            base.UnSubscribeToEvents(o);
            if (o != null && o.GetType().ToString().Equals(XAM_COMBO_EDITOR_TYPE_NAME))
            {
                EventInfo pi = o.GetType().GetEvent("SelectionChanged");
                if (pi != null)
                {
                    Action<object, EventArgs> handler = OnSelectionChanged;

                    // The same target and method make this delegate equal to the one attached
                    // earlier, so the removal finds it.
                    Delegate del = Delegate.CreateDelegate
                    (
                        pi.EventHandlerType,
                        handler.Target,
                        handler.Method
                    );

                    if (del != null)
                    {
                        pi.RemoveEventHandler(o, del);
                    }
                }
            }
        }

        private void OnSelectionChanged(object sender, EventArgs e)
        {
            try
            {
                if (sender != null && sender.GetType().ToString().Equals("Infragistics.Windows.Editors.XamComboEditor"))
                {
                    // The control's SelectionChanged is surfaced under the virtual name
                    // SelectedIndexChanged. Exceptions are traced so none returns into the
                    // control's event dispatch.
                    ThrowEvent(Broker.GetObjectId(sender), "SelectedIndexChanged");
                }
            }
            catch (Exception ex)
            {
                ScoutInterop.TraceException(TraceSource.Framework, ex);
            }
        }

        #region Helpers

        private object VerifyXamComboEditor(ObjectUri o, string methodName)
        {
            // Every public accessor goes through here first, so an unknown id always surfaces as
            // ArgumentNullException for o rather than as a null result.
            object comboEditor = Broker.GetObjectFromId(o.Id);
            if (comboEditor == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, LOG_MESSAGE, methodName, "XamComboEditor");
                throw new ArgumentNullException("o");
            }
            return comboEditor;
        }

        private bool GetXamComboItems(object comboEditor, out IList items)
        {
            object retVal;
            // Items are read from the editor's ItemsProvider, then from its Items collection. A
            // missing provider, a missing collection or a collection that is not an IList each
            // fails with a trace and a null list.
            if (!Utilities.GetProperty(comboEditor, null, "ItemsProvider", out retVal) || (retVal == null))
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "GetXamComboItems", "'ItemsProvider'");
                items = null;
                return false;
            }

            object obj;
            if (!Utilities.GetProperty(retVal, null, "Items", out obj) || (obj == null))
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "GetXamComboItems", "'Items'");
                items = null;
                return false;
            }

            items = obj as IList;
            if (items == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "GetXamComboItems", "Items as IList");
                return false;
            }

            return true;
        }

        #endregion
    }
}
