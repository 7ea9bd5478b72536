/*
 * Maps an Infragistics XamMultiColumnComboEditor onto the IWPFComboBox virtual interface. It
 * recognises the control by its exact type name and reaches all of the control's members through
 * reflection, without referring to the control's type at compile time. Each call arrives with an
 * ObjectUri, which VerifyXamMultiColumnComboEditor turns into the live control through the broker,
 * throwing when the id no longer resolves. Item count, selected index and drop-down state are read
 * or written through the Items, SelectedIndex and IsDropDownOpen properties, while every
 * text-based member only traces a warning and then returns an empty result or throws.
 * SubscribeToEvents hooks the control's SelectionChanged event to OnSelectionChanged, which
 * forwards it under the name SelectedIndexChanged, and UnSubscribeToEvents removes that same
 * handler.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using Torrovio.Interop;
using RaltaRix.Adapters.DotNet.Interfaces;
using RaltaRix.Translators.DotNet.Virtual;
using RaltaRix.Translators.DotNet.WPF.Translators;
using Torrovio.Remoting;
using RaltaRix.Virtual.Interfaces;

namespace RaltaRix.Translators.DotNet.WPF.Infragistics
{
    using TraceLevel = Torrovio.Interop.TraceLevel;
    /// <summary>
    /// The translator for the Infragistics XamMultiColumnComboEditor Control.
    /// </summary>
    /// <remarks>
    /// This control is a combobox control that allows for more than one column
    /// to display in the drop-down.
    /// </remarks>
    public class XamMultiColumnComboEditorTranslator : WPFControlTranslator, IWPFComboBox
    {              
        #region Constants & Fields

        /// <summary>
        /// Format for warnings, where {0} takes the calling method's name and {1} names what could
        /// not be read, for example 'SelectedIndex'.
        /// </summary>
        private const string LOG_MESSAGE = "Infragistics XamMultiColumnComboEditorTranslator.{0}: Failed to get {1}";

        /// <summary>
        /// Compared against GetType().ToString(), which gives the full name of a non-generic type,
        /// so only this exact type matches and types derived from the editor are not recognised.
        /// </summary>
        private const string XAMMULTICOLUMNCOMBOEDITOR_TYPENAME = "Infragistics.Controls.Editors.XamMultiColumnComboEditor";

        #endregion

        #region Constructors

         /// <summary>
        /// Initializes a new instance of the <see cref="XamMultiColumnComboEditorTranslator"/> class.
        /// </summary>
        /// <param name="virtualBroker"><see cref="RaltaRix.Translators.DotNet.Virtual.CVirtualBroker"/></param>
        /// <param name="invokeManagementService"><see cref="Torrovio.Remoting.IInvokeManagementService"/></param>
        public XamMultiColumnComboEditorTranslator(CVirtualBroker virtualBroker, Torrovio.Remoting.IInvokeManagementService invokeManagementService)
            : base(virtualBroker, invokeManagementService)
        {           
        }

        #endregion

        #region IDynamicTranslator Implementation

        /// <seealso cref="CVirtualControlTranslator.Supports"/>
        public override bool Supports(object o)
        {
            // A null object is never supported, and returning here keeps GetType from being called
            // on null.
            if (o == null)
            {
                return false;
            }
            if (o.GetType().ToString() == XAMMULTICOLUMNCOMBOEDITOR_TYPENAME)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, "XamMultiColumnComboEditorTranslator.Supports: {0} in {1}", o.GetType(), o.GetType().Module.Name);
                return true;
            }
            return false;
        }

        /// <seealso cref="CVirtualControlTranslator.VirtualInterfaceTypeName"/>
        public override string VirtualInterfaceTypeName(object o)
        {
            // Both type-name methods gate on Supports, so they return assembly-qualified names
            // only for the editor and an empty string for any other object.
            if (Supports(o))
            {
                return "RaltaRix.Adapters.DotNet.Interfaces.IWPFComboBox, RaltaRix.Adapters.DotNet.Interfaces";
            }
            return string.Empty;
        }

        /// <seealso cref="CVirtualControlTranslator.TargetTypeName"/>
        public override string TargetTypeName(object o)
        {
            if (Supports(o))
            {
                return "RaltaRix.Adapters.DotNet.WPF.ComboBox, RaltaRix.Adapters.DotNet";
            }
            return string.Empty;
        }

        #endregion

        #region IVirtualComboBox Implementation

        /// <seealso cref="IVirtualComboBox.GetText"/>
        public override string GetText(ref ObjectUri o)
        {
            // Always returns an empty string without touching the control, and traces the warning
            // on every call.
            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE,
                            "GetText", "This method is implemented to return an empty string as the control takes a list of custom objects and reflects over it to decide what to populate for the list. " 
                                        + "When the combo box is closed it's a TextBox so GetText can be worked around.");
            
            return string.Empty;
        }

        /// <seealso cref="IVirtualComboBox.SetText"/>
        public override void SetText(ref ObjectUri o, string value)
        {
            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE,
                            "SetText", "This method is implemented to return an empty string as the control takes a list of custom objects and reflects over it to decide what to populate for the list. "
                                        + "When the combo box is closed it's a TextBox so GetText can be worked around.");
            // Always throws after tracing, so callers cannot set text on this control through the
            // translator.
            throw new System.NotImplementedException();
        }

        /// <seealso cref="IVirtualComboBox.GetCount" />
        public int GetCount(ref ObjectUri o)
        {
            // Throws ArgumentNullException when the id no longer resolves, so the -1 returned
            // below covers only a missing, null or non-IList Items property, never a missing
            // control.
            object comboEditor = this.VerifyXamMultiColumnComboEditor(o, "GetCount");
            IList items;
            if (this.GetXamMultiColumnComboItems(comboEditor, out items))
            {
                // Counts the raw bound objects in Items, whatever their type; three data objects
                // give 3 even though GetItems returns no strings for them.
                return items.Count;
            }
            return -1;
        }
        
        /// <seealso cref="IVirtualComboBox.GetItems" />
	    public System.String[] GetItems(ref ObjectUri o)
	    {
            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE
						, "GetItems", "This method is implemented to return a list of empty string as the control takes a list of custom objects and reflects over it to decide what to populate for the list.");
            
            // Always an empty array, independent of the count that GetCount reports.
            return new System.String[0];
	    }

        /// <seealso cref="IVirtualComboBox.GetSelectedIndex" />
	    public int GetSelectedIndex(ref ObjectUri o)
	    {
            object comboEditor = this.VerifyXamMultiColumnComboEditor(o, "GetSelectedIndex");

	        object result;
	        // SelectedIndex is read by name through reflection, and a failed lookup and a null
	        // value both map to -1.
	        if (!global::Translators.DotNet.Common.Utilities.GetProperty(comboEditor, null, "SelectedIndex", out result,
                    BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static, null, null) || result == null)
	        {
	            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE
						, "GetSelectedIndex", "'SelectedIndex'");
	            return -1;
	        }
	        
	        // Unboxing requires the property value to be a boxed Int32; a value of any other type
	        // raises InvalidCastException here.
	        return (Int32)result;
	    }

        /// <seealso cref="IVirtualComboBox.SetSelectedIndex" />
	    public void SetSelectedIndex(ref ObjectUri o, int index)
	    {
            object comboEditor = this.VerifyXamMultiColumnComboEditor(o, "SetSelectedIndex");
	        // The bounds check uses the live item count. With 3 items, indexes 0 to 2 are set and
	        // 3 or -1 are rejected. When GetCount returns -1, every index is rejected, because
	        // index >= -1 holds for any non-negative index.
	        if (index < 0 || index >= this.GetCount(ref o))
	        {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "XamComboEditorTranslator.SetSelectedIndex: Failed to set 'SelectedIndex' Index not in range");
                return;
	        }

            // A failure is only traced, so the caller gets no signal that the selection was left
            // unchanged.
            if (!global::Translators.DotNet.Common.Utilities.SetProperty(comboEditor, index, null, "SelectedIndex"))
	        {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "XamComboEditorTranslator.SetSelectedIndex: Failed to set 'SelectedIndex'");
	        }
	    }

        /// <seealso cref="IVirtualComboBox.GetItemContent" />
	    public System.String[] GetItemContent(ref ObjectUri o, int index)
	    {
            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE
						, "GetItemContent", "This method is implemented to return a list of empty string as the control takes a list of custom objects and reflects over it to decide what to populate for the list.");
            
            return new System.String[0];
	    }

        /// <seealso cref="IVirtualComboBox.Open" />
	    public void Open(ref ObjectUri o)
	    {
            object comboEditor = this.VerifyXamMultiColumnComboEditor(o, "Open");
            // Opening sets IsDropDownOpen to true by reflection, and Close sets the same property
            // to false, so both depend on that property name existing on the control.
            if (!global::Translators.DotNet.Common.Utilities.SetProperty(comboEditor, true, null, "IsDropDownOpen"))
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "XamComboEditorTranslator.Open: Failed to set 'IsDropDownOpen'");
            }            
        }

        /// <seealso cref="IVirtualComboBox.Close" />
	    public void Close(ref ObjectUri o)
        {
            object comboEditor = this.VerifyXamMultiColumnComboEditor(o, "Close");
            if (!global::Translators.DotNet.Common.Utilities.SetProperty(comboEditor, false, null, "IsDropDownOpen"))
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "XamComboEditorTranslator.Close: Failed to set 'IsDropDownOpen'");
            }
        }

        /// <seealso cref="IVirtualComboBox.SelectedIndexChanged" />
        public event VirtualEventDelegate SelectedIndexChanged
        {
            // Handlers added here are discarded; notification goes out instead through ThrowEvent
            // in OnSelectionChanged, which names the event by string.
            add { }
            remove { }
        }

        #endregion

        #region IVirtualListControlEx Implementation
        /// <seealso cref="IVirtualListControlEx.GetCountEx" />
        public int GetCountEx(ref ObjectUri o)
        {
            // Gives the same result as GetCount, including -1 when Items cannot be read.
            return this.GetCount(ref o);
        }

        /// <seealso cref="IVirtualListControlEx.GetItemsEx" />	    
	    public System.String[] GetItemsEx(ref ObjectUri o, int startIndex, int count)
	    {
            // startIndex and count are ignored, and the result is always empty.
            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE
						, "GetItemsEx", "This method is implemented to return a list of empty string as the control takes a list of custom objects and reflects over it to decide what to populate for the list.");
            
            return new System.String[0];            
	    }

        /// <seealso cref="IVirtualListControlEx.GetSelectedItemEx" />
	    public System.String GetSelectedItemEx(ref ObjectUri o)
	    {
            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE
						, "GetSelectedItemEx", "This method is implemented to return an empty string as the control takes a list of custom objects and reflects over it to decide what to populate for the list.");
            
            // Always empty, whatever item is selected.
            return "";            
	    }

        /// <seealso cref="IVirtualListControlEx.SetSelectedItemEx" />
        public void SetSelectedItemEx(ref ObjectUri o, String value)
	    {
            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE
						, "SetSelectedItemEx", "This method is implemented to throw not implemented exception as the control takes a list of custom objects and reflects over it to decide what to populate for the list.");
            // Always throws after tracing.
            throw new System.NotImplementedException();                
	    }
        #endregion

        public override void SubscribeToEvents(object o)
        {
          // Base subscriptions are set up first, and the SelectionChanged hook is then added only
          // for the exact editor type.
          base.SubscribeToEvents(o);

          if (o != null && o.GetType().ToString().Equals(XAMMULTICOLUMNCOMBOEDITOR_TYPENAME))
          {
            // The event is looked up by name, so its delegate type is not needed at compile time;
            // if the type has no such public event, only a warning is traced and nothing is
            // hooked.
            EventInfo eventInfo = o.GetType().GetEvent("SelectionChanged");
            if (eventInfo == null)
            {
              ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE
                            , "SubscribeToEvents", "'SelectionChanged', event will not fire");
              return;
            }

            Action<System.Object, EventArgs> handler = this.OnSelectionChanged;
            // OnSelectionChanged takes (object, EventArgs), and CreateDelegate rebinds it to the
            // event's own handler type. This works when that type's parameters can be passed to
            // these, such as a sender and an argument derived from EventArgs.
            Delegate target = Delegate.CreateDelegate(eventInfo.EventHandlerType, handler.Target, handler.Method);
            if (target == null)
            {
              ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE
                        , "SubscribeToEvents", "converted event handler, event will not fire");
              return;
            }

            eventInfo.AddEventHandler(o, target);
          }
        }

        public override void UnSubscribeToEvents(object o)
        {
          base.UnSubscribeToEvents(o);

          if (o != null && o.GetType().ToString().Equals(XAMMULTICOLUMNCOMBOEDITOR_TYPENAME))
          {
            EventInfo type = o.GetType().GetEvent("SelectionChanged");
            if (type != null)
            {
              // A new delegate built from the same target and method compares equal to the one
              // added in SubscribeToEvents, which lets RemoveEventHandler find and remove it.
              Action<object, EventArgs> action = new Action<object, EventArgs>(this.OnSelectionChanged);
              Delegate handler = Delegate.CreateDelegate(type.EventHandlerType, action.Target, action.Method);
              if (handler != null)
              {
                type.RemoveEventHandler(o, handler);
              }
            }
          }
        }

        #region Private Methods
        /// <summary>
        /// Reads the editor's Items property and requires it to implement IList. On any failure,
        /// items is set to null and false is returned, after tracing which step failed.
        /// </summary>
        private bool GetXamMultiColumnComboItems(object comboEditor, out IList items)
        {
            object result;
            if (!global::Translators.DotNet.Common.Utilities.GetProperty(comboEditor, null, "Items", out result,
                                     BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static, null, null) || result == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE
                            , "GetXamMultiColumnComboItems", "'Items'");
                items = null;
                return false;
            }

            // as yields null for a value that is not an IList, such as a plain IEnumerable, and
            // that case is treated as failure rather than enumerated.
            items = result as IList;
            if (items == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE
                            , "GetXamMultiColumnComboItems", "Items as IList");
                return false;
            }
            return true;
        }

        private object VerifyXamMultiColumnComboEditor(ObjectUri o, string methodName)
        {
            // Resolves the id through the broker and reports a null result as an
            // ArgumentNullException on o, so callers receive either a non-null control or an
            // exception.
            object comboEditor = this.Broker.GetObjectFromId(o.Id);
            if (comboEditor == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, "XamMultiColumnComboEditorTranslator.{0}: Failed to get {1}"
                            , methodName, "XamMultiColumnComboEditor");
                throw new ArgumentNullException("o");
            }
            return comboEditor;
        }
        
        private void OnSelectionChanged(object sender, EventArgs e)
        {
            // Every exception raised while handling the event is traced and swallowed here instead
            // of propagating into the control's event dispatch.
            try
            {
                if (sender != null && sender.GetType().ToString().Equals(XAMMULTICOLUMNCOMBOEDITOR_TYPENAME))
                {
                    object selectedItem;
                    // The selected item is read only to decide whether to notify; its value is
                    // never sent.
                    if (!global::Translators.DotNet.Common.Utilities.GetProperty(sender, null, "SelectedItem", out selectedItem,
                                     BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static, null, null))
                    {
                        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE
                            , "OnSelectionChanged", "'SelectedItem'");
                        return;
                    }

                    // A change to no selection (a null SelectedItem) raises nothing, and any
                    // non-null selection forwards SelectedIndexChanged with the sender's broker
                    // id.
                    if (selectedItem != null)
                    {
                      this.ThrowEvent(this.Broker.GetObjectId(sender), "SelectedIndexChanged");
                    }
                }
            }
            catch(Exception ex)
            {
                ScoutInterop.TraceException(TraceSource.Framework, ex);
            }
        }
        #endregion
    }
}
